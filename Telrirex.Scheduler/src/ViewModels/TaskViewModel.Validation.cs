using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex.Resources;

namespace Telrirex.Scheduler.ViewModels
{
	internal partial class TaskViewModel
	{
		/// <summary>
		/// A task name must not be blank, must hold none of the characters a task file name can't
		/// hold, and must not be one of existingTaskNames (ignoring case); null names none.
		/// </summary>
		public static bool TryValidateTaskName(string name, List<string> existingTaskNames, out string errorMessage)
		{
			errorMessage = null;

			if (string.IsNullOrWhiteSpace(name))
			{
				errorMessage = StringResources.BlankTaskNameMessage;
			}
			else if (name.Any(c => JetTaskScheduler.IllegalNameCharacters.Contains(c)))
			{
				errorMessage = StringResources.TaskCreationInvalidCharacterMessage;
			}
			else if (existingTaskNames != null && existingTaskNames.Contains(name, StringComparer.CurrentCultureIgnoreCase))
			{
				errorMessage = string.Format(StringResources.TaskAlreadyExistsMessage, name);
			}

			return errorMessage == null;
		}
	}
}
