/*
 * Holds one checkable calendar entry, either a weekday or a month, or a numbered item, and raises
 * a change notification only when IsChecked actually changes. One constructor takes full and
 * abbreviated names and starts unchecked. Another takes a name and a default check state. The
 * third uses the index as its name, so index 15 displays as 15.
 */
using System;
using System.ComponentModel;

using GartaDex;

namespace Telrirex.Scheduler.ViewModels
{
	/// <summary>
	/// The model for the calendar day of week/ month checboxes.
	/// </summary>
	public class CalendarItemViewModel : ViewModelBase
	{
		public string DisplayName { get; set; }
		public string AbbreviatedDisplayName { get; set; }

		public int Index { get; set; }
		
		bool myIsChecked;
		public bool IsChecked
		{
			get { return myIsChecked; }
			set
			{
				if (myIsChecked != value)
				{
					myIsChecked = value;
					OnPropertyChanged("IsChecked");
				}
			}
		}

		public CalendarItemViewModel(int index, string displayName, string abbreviatedDisplayName)
		{
			Index = index;
			DisplayName = displayName;
			AbbreviatedDisplayName = abbreviatedDisplayName;
			IsChecked = false;
		}

		public CalendarItemViewModel(int index, string displayName, bool isDefaultChecked)
		{
			Index = index;
			DisplayName = displayName;
			AbbreviatedDisplayName = string.Empty;
			IsChecked = isDefaultChecked;
		}

		public CalendarItemViewModel(int index, bool isDefaultChecked = false)
		{
			Index = index;
			DisplayName = index.ToString();
			AbbreviatedDisplayName = string.Empty;
			IsChecked = isDefaultChecked;
		}
	}
}
