/*
 * Turns one TaskInfo into display strings and flags for a row in a task list. The constructor
 * fills every property once. Only Disabled, IsSelected and ToggleSwitchTooltip raise change
 * notifications, and each does so only when its value actually changes. Changing Disabled
 * recomputes the toggle tooltip, which also depends on IsRunning. The static GetColumnName and
 * GetColumnHeader translate between column captions and property names in both directions.
 */
using Telrirex.Framework;
using Telrirex.Scheduler.Interop.V1;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.Scheduler.ViewModels
{
	internal partial class TaskViewModel : ViewModelBase
	{
		private bool myIsSelected = false;
		private bool myIsDisabled = false;
		private string myToggleSwitchTooltip;

		public string Name { get; private set; }
		public string Recurrence { get; private set; }
		public string NextRunTime { get; private set; }
		public string LastRunTime { get; private set; }

		public bool Disabled
		{
			get { return myIsDisabled; }
			set
			{
				if ( myIsDisabled != value )
				{
					myIsDisabled = value;
					OnPropertyChanged(nameof(Disabled));
					SetToggleSwitchTooltip();
				}
			}
		}

		public string RunAsUsername { get; private set; }

		public bool IsSelected
		{
			get { return myIsSelected; }
			set
			{
				if ( myIsSelected != value )
				{
					myIsSelected = value;
					OnPropertyChanged(nameof(IsSelected));
				}
			}
		}

		public TaskStatus TaskStatus { get; private set; }

		public bool IsRunning { get; set; }

		public string ToggleSwitchTooltip
		{
			get { return myToggleSwitchTooltip; }
			set
			{
				if ( myToggleSwitchTooltip != value )
				{
					myToggleSwitchTooltip = value;
					OnPropertyChanged(nameof(ToggleSwitchTooltip));
				}
			}
		}

		public bool IsErrorLastTaskResult { get; private set; }
		public bool HasIdSwitch { get; private set; }
		/// <summary>
		/// Returns null for any caption it does not know. The enabled caption maps to the Disabled
		/// property.
		/// </summary>
		public static string GetColumnName(string header)
		{
			if ( header == StringResources.NameCaption ) return nameof(Name);
			if ( header == StringResources.RecurrenceCaption ) return nameof(Recurrence);
			if ( header == StringResources.NextRunCaption ) return nameof(NextRunTime);
			if ( header == StringResources.LastRunCaption ) return nameof(LastRunTime);
			if ( header == StringResources.EnabledCaption ) return nameof(Disabled);
			if ( header == StringResources.RunAsCaption ) return nameof(RunAsUsername);
			return null;
		}

		/// <summary>
		/// This is the inverse of GetColumnName, and unknown names give null.
		/// </summary>
		public static string GetColumnHeader(string name)
		{
			if ( name == nameof(Name) ) return StringResources.NameCaption;
			if ( name == nameof(Recurrence) ) return StringResources.RecurrenceCaption;
			if ( name == nameof(NextRunTime) ) return StringResources.NextRunCaption;
			if ( name == nameof(LastRunTime) ) return StringResources.LastRunCaption;
			if ( name == nameof(Disabled) ) return StringResources.EnabledCaption;
			if ( name == nameof(RunAsUsername) ) return StringResources.RunAsCaption;
			return null;
		}

		public TaskInfo TaskInfo { get; private set; }

		public TaskViewModel(TaskInfo info)
		{
			Name = info.Name;
			Recurrence = CreateRecurrenceString(info.TriggerInfo);
			// Run-once triggers show their start time, while every other trigger uses the next run
			// time the task reports.
			NextRunTime = info.TriggerInfo.Type == TriggerType.RunOnce 
                ? CreateNextRunTime(info.TriggerInfo.StartDateTime, info.TriggerInfo.Type) 
                : CreateNextRunTime(info.NextRunTime, info.TriggerInfo.Type);
			// DateTime.MinValue means no run is recorded and is shown as "-". Otherwise the short
			// date and the long time fill the two slots of the caption format.
			LastRunTime = ( info.LastRunTime == DateTime.MinValue )
                ? "-" 
                : string.Format(StringResources.ShortDateAtTimeMeridiem,info.LastRunTime.ToString("d"),info.LastRunTime.ToString("T"));
			// IsRunning is still false here, and the setter does nothing when the task is enabled.
			// The tooltip call at the end of the constructor therefore sets the right caption in
			// both cases.
			Disabled = info.Disabled;
			RunAsUsername = info.Username;
			TaskStatus = info.Status;
			TaskInfo = info;
			IsRunning = ( info.Status == TaskStatus.Running );
			// Any negative result code counts as an error, and zero or positive codes do not.
			IsErrorLastTaskResult = info.LastTaskResultCode < 0;
			AutoPilotCommand c = new AutoPilotCommand(info.Parameters);
			// True only when the parsed parameters carry an Id that is not empty or whitespace.
			HasIdSwitch = !string.IsNullOrWhiteSpace(c.Id);

			// Set the tooltip for the toggle switch here
			SetToggleSwitchTooltip();
		}

		/// <summary>
		/// Both monthly trigger kinds share one caption, and an unlisted type gives an empty
		/// string.
		/// </summary>
		private string CreateRecurrenceString(TaskTriggerInfo info)
		{
			switch ( info.Type )
			{
				case TriggerType.RunOnce:
					return StringResources.TaskOnceRecurrenceDisplayProperty;
				case TriggerType.RunDaily:
					return StringResources.TaskDailyRecurrenceDisplayProperty;
				case TriggerType.RunWeekly:
					return StringResources.TaskWeeklyRecurrenceDisplayProperty;
				case TriggerType.RunMonthly:
				case TriggerType.RunMonthlyDOW:
					return StringResources.TaskMonthlyRecurrenceDisplayProperty;
				case TriggerType.OnIdle:
					return StringResources.TaskOnIdleRecurrenceDisplayProperty;
				case TriggerType.OnSystemStart:
					return StringResources.TaskOnSystemStartRecurrenceDisplayProperty;
				case TriggerType.OnLogon:
					return StringResources.TaskOnLogonRecurrenceDisplayProperty;
				default: return String.Empty;
			}
		}

		/// <summary>
		/// Date-based triggers show the formatted time, or "-" for DateTime.MinValue. Event
		/// triggers return the Recurrence caption, so Recurrence must already be set, as the
		/// constructor ensures. For example, an OnLogon task shows the logon caption in both
		/// columns.
		/// </summary>
		private string CreateNextRunTime(DateTime nextRunTime, TriggerType triggerType)
		{
			switch ( triggerType )
			{
				case TriggerType.RunOnce:
				case TriggerType.RunDaily:
				case TriggerType.RunWeekly:
				case TriggerType.RunMonthly:
				case TriggerType.RunMonthlyDOW:
					if ( nextRunTime == DateTime.MinValue ) return "-";
					return string.Format(StringResources.ShortDateAtTimeMeridiem,nextRunTime.ToString("d"),nextRunTime.ToString("T"));
				case TriggerType.OnIdle:
				case TriggerType.OnSystemStart:
				case TriggerType.OnLogon:
					return Recurrence;
				default: return String.Empty;
			}
		}

		/// <summary>
		/// A running task always gets the locked caption. Otherwise an enabled task is offered the
		/// disable caption, and a disabled one the enable caption.
		/// </summary>
		private void SetToggleSwitchTooltip()
		{
			if ( IsRunning )
			{
				ToggleSwitchTooltip = StringResources.LockedWhileTaskIsRunningCaption;
			}
			else
			{
				if ( !Disabled ) ToggleSwitchTooltip = StringResources.DisableCaption;
				else ToggleSwitchTooltip = StringResources.EnableCaption;
			}
		}
	}
}
