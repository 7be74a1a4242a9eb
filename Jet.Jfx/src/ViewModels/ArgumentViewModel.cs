using System.Reflection;
using GartaDex;

namespace Telrirex.Jfx.ViewModels
{
	/// <summary>
	/// One argument of a function in the function wizard, as the text it has in the formula.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal class ArgumentViewModel : ViewModelBase
	{
		private object myValue;

		public object Value
		{
			get => myValue;
			set
			{
				if (!Equals(myValue, value))
				{
					myValue = value;
					OnPropertyChanged();
				}
			}
		}

		public LookupTypes LookupType { get; set; }

		/// <summary>
		/// Set when the wizard must not change the argument, e.g. the "what" argument of a lookup.
		/// </summary>
		public bool IsReadOnly { get; set; }

		public ArgumentViewModel(object value)
		{
			myValue = value;
		}
	}

	/// <summary>
	/// One value of a lookup list, with the text it shows.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal class LookupValueViewModel
	{
		public object Value { get; }

		public string DisplayValue { get; }

		public LookupValueViewModel(object value, string displayValue)
		{
			Value = value;
			DisplayValue = displayValue ?? string.Empty;
		}
	}
}
