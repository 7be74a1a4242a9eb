/*
 * Pairs a TriggerType with the caption shown for it, worked out once in the constructor, for use
 * as a selectable item.
 */
using Telrirex.Scheduler.Interop.V1;
using GartaDex.Resources;
using System;

namespace Telrirex.Scheduler.ViewModels
{
	public class TriggerTypeViewModel : GartaDex.ViewModelBase
	{
		public string DisplayString { get; private set; }

		internal TriggerType Type { get; private set; }

		internal TriggerTypeViewModel(TriggerType triggerType)
		{
			Type = triggerType;
			DisplayString = GetDisplayString();
		}

		private string GetDisplayString()
		{
			switch(Type)
			{
				case TriggerType.OnIdle:
					return StringResources.TaskOnIdleRecurrenceDisplayProperty;
				case TriggerType.OnLogon:
					return StringResources.TaskOnLogonRecurrenceDisplayProperty;
				case TriggerType.OnSystemStart:
					return StringResources.TaskOnSystemStartRecurrenceDisplayProperty;
				case TriggerType.RunDaily:
					return StringResources.TaskDailyRecurrenceDisplayProperty;
				case TriggerType.RunWeekly:
					return StringResources.TaskWeeklyRecurrenceDisplayProperty;
				// Both monthly kinds map to one caption, so the display text alone cannot tell
				// them apart.
				case TriggerType.RunMonthly:
				case TriggerType.RunMonthlyDOW:
					return StringResources.TaskMonthlyRecurrenceDisplayProperty;
				// RunOnce and any value not listed above share the once caption, so no type is
				// left without a caption.
				case TriggerType.RunOnce:
                default:
					return StringResources.TaskOnceRecurrenceDisplayProperty;
			}
		}
	}
}
