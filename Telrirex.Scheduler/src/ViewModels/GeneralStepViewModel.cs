/*
 * Holds the task name, the run-when-logged-off flag and the batch range, and moves them between
 * the page and an AutoPilotCommand or TaskInfo.
 */
using System.Collections.ObjectModel;
using GartaDex.Resources;
using Telrirex.Framework;

namespace Telrirex.Scheduler.ViewModels
{
   /// <summary>
   /// First wizard page: the task's name, whether it runs when the user is logged off, and the
   /// optional named range whose values run the report once each (batch range).
   /// </summary>
   internal class GeneralStepViewModel : SchedulerStepViewModel
   {
      private string myTaskName;
      private bool myRunWhenLoggedOff;
      private bool myIsNamedRangeControlEnabled;
      private string myBatchRange;

      public GeneralStepViewModel(string taskName)
         : base(StringResources.GeneralCaption, StringResources.GeneralCaption, string.Empty)
      {
         // A null name becomes empty; IsInitialLoad starts true, and nothing in this class clears
         // it.
         myTaskName = taskName ?? string.Empty;
         IsInitialLoad = true;
      }

      public bool IsInitialLoad { get; set; }

      public string TaskName
      {
         get { return myTaskName; }
         set { SetProperty(ref myTaskName, value); }
      }

      public bool RunWhenLoggedOff
      {
         get { return myRunWhenLoggedOff; }
         set { SetProperty(ref myRunWhenLoggedOff, value); }
      }

      /// <summary>
      /// Holds plain names, unlike the other pages' NamedRangeViewModel lists; ClearNamedRanges
      /// only empties this list and leaves BatchRange as it is.
      /// </summary>
      public ObservableCollection<string> NamedRanges { get; } = new ObservableCollection<string>();

      public bool IsNamedRangeControlEnabled
      {
         get { return myIsNamedRangeControlEnabled; }
         set { SetProperty(ref myIsNamedRangeControlEnabled, value); }
      }

      public string BatchRange
      {
         get { return myBatchRange; }
         set { SetProperty(ref myBatchRange, value); }
      }

      public void ClearNamedRanges()
      {
         NamedRanges.Clear();
      }

      public override void BuildCommand(AutoPilotCommand command)
      {
         // The task name becomes the command's Id. RunWhenLoggedOff is not written here, since it
         // belongs to the task and not to the command line.
         command.Id = TaskName;
         command.BatchRange = BatchRange;
      }

      public override void InitializeTask(AutoPilotCommand command, TaskInfo taskInfo)
      {
         // The flag comes from TaskInfo and the batch range from the command; TaskName keeps the
         // value given to the constructor.
         RunWhenLoggedOff = taskInfo.RunLoggedOff;
         BatchRange = command.BatchRange;
      }
   }
}
