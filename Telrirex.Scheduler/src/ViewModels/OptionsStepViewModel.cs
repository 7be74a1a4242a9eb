/*
 * Holds the parameter values and run options of a task and moves them between the page and an
 * AutoPilotCommand. NamedRanges must be filled before InitializeTask, which marks the names found
 * among the command's parameters. BuildCommand then rebuilds the whole parameter list from the
 * selected entries.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GartaDex.Resources;
using Telrirex.Framework;

namespace Telrirex.Scheduler.ViewModels
{
   /// <summary>
   /// Fourth wizard page: values passed to named ranges of the report (AutoPilot parameters),
   /// hidden elements, logging and background running.
   /// </summary>
   internal class OptionsStepViewModel : SchedulerStepViewModel
   {
      private bool myIsOptionsGridVisible;
      private bool myRemoveHiddenElements;
      private bool myLoggingEnabled;
      private string myLogFilePath;
      private bool myRunInBackground;

      public OptionsStepViewModel()
         : base(StringResources.OptionsCaption, StringResources.OptionsCaption, string.Empty)
      {
      }

      public ObservableCollection<NamedRangeViewModel> NamedRanges { get; } = new ObservableCollection<NamedRangeViewModel>();

      public bool IsOptionsGridVisible
      {
         get { return myIsOptionsGridVisible; }
         set { SetProperty(ref myIsOptionsGridVisible, value); }
      }

      public bool RemoveHiddenElements
      {
         get { return myRemoveHiddenElements; }
         set { SetProperty(ref myRemoveHiddenElements, value); }
      }

      public bool LoggingEnabled
      {
         get { return myLoggingEnabled; }
         set { SetProperty(ref myLoggingEnabled, value); }
      }

      public string LogFilePath
      {
         get { return myLogFilePath; }
         set { SetProperty(ref myLogFilePath, value); }
      }

      public bool RunInBackground
      {
         get { return myRunInBackground; }
         set { SetProperty(ref myRunInBackground, value); }
      }

      /// <summary>
      /// Only the list is emptied; the run options keep their values.
      /// </summary>
      public void ClearNamedRanges()
      {
         NamedRanges.Clear();
      }

      public override void BuildCommand(AutoPilotCommand command)
      {
         // Only selected names become parameters, as Name and Value pairs in list order. An
         // unselected name is left out even if it has a value, and a stored parameter whose name
         // isn't in NamedRanges is lost when the list is rebuilt.
         command.Parameters = new ParameterPairCollection(NamedRanges.Where(n => n.IsSelected)
            .Select(n => new KeyValuePair<string, string>(n.Name, n.Value)).ToArray());
         command.RemoveHiddenElements = RemoveHiddenElements;
         command.LoggingEnabled = LoggingEnabled;
         command.LogFilePath = LogFilePath;
         command.RunInBackground = RunInBackground;
      }

      /// <summary>
      /// Runs after the names are loaded: a name the task passes a value to is selected with it.
      /// </summary>
      public override void InitializeTask(AutoPilotCommand command, TaskInfo taskInfo)
      {
         foreach (var namedRange in NamedRanges)
         {
            // Names without a stored parameter keep their current selection and value; nothing is
            // cleared here.
            if (command.Parameters.Contains(namedRange.Name))
            {
               namedRange.IsSelected = true;
               namedRange.Value = command.Parameters[namedRange.Name].Value;
            }
         }
         // These options are copied as they are, whatever NamedRanges holds.
         RemoveHiddenElements = command.RemoveHiddenElements;
         LoggingEnabled = command.LoggingEnabled;
         LogFilePath = command.LogFilePath;
         RunInBackground = command.RunInBackground;
      }
   }
}
