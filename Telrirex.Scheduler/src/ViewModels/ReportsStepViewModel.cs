/*
 * Holds the input path, output path and AutoPilot mode of a task and moves them between the page
 * and an AutoPilotCommand.
 */
using System;
using System.IO;
using System.Linq;
using GartaDex.Resources;
using Telrirex.Framework;

namespace Telrirex.Scheduler.ViewModels
{
   /// <summary>
   /// Second wizard page: one report (a workbook file or address) or every workbook of a folder,
   /// where the output goes, and how AutoPilot produces it. A new input location asks the wizard
   /// to reload the named ranges when the page is left.
   /// </summary>
   internal class ReportsStepViewModel : SchedulerStepViewModel
   {
      private string myInputLocation;
      private string myOutputLocation;
      private bool myIsSingleReport;
      private AutoPilotModes myMode;

      public ReportsStepViewModel(string inputPath)
         : base(StringResources.ReportsCaption, StringResources.ReportsCaption, string.Empty)
      {
         myInputLocation = inputPath ?? string.Empty;
         myOutputLocation = string.Empty;
         // Anything that isn't an existing folder counts as a single report, including an empty or
         // missing path.
         myIsSingleReport = !Directory.Exists(myInputLocation);
         myMode = AutoPilotModes.Values;
      }

      public bool ReloadNamedRanges { get; set; }

      public string InputLocation
      {
         get { return myInputLocation; }
         set
         {
            // Null is stored as empty, so null and "" are the same value. The reload flag is
            // raised only when SetProperty reports a change, and this class never lowers it.
            if (SetProperty(ref myInputLocation, value ?? string.Empty))
            {
               ReloadNamedRanges = true;
            }
         }
      }

      public string OutputLocation
      {
         get { return myOutputLocation; }
         set { SetProperty(ref myOutputLocation, value ?? string.Empty); }
      }

      public bool IsSingleReport
      {
         get { return myIsSingleReport; }
         set
         {
            if (SetProperty(ref myIsSingleReport, value))
            {
               ReloadNamedRanges = true;
            }
         }
      }

      /// <summary>
      /// Every AutoPilotModes value is offered, in declaration order.
      /// </summary>
      public AutoPilotModes[] Modes { get; } = Enum.GetValues(typeof(AutoPilotModes)).Cast<AutoPilotModes>().ToArray();

      public AutoPilotModes Mode
      {
         get { return myMode; }
         set { SetProperty(ref myMode, value); }
      }

      public override void BuildCommand(AutoPilotCommand command)
      {
         command.InputPath = InputLocation;
         command.OutputPath = OutputLocation;
         command.Mode = Mode;
      }

      public override void InitializeTask(AutoPilotCommand command, TaskInfo taskInfo)
      {
         // The field is set before InputLocation and without its setter, so loading a task doesn't
         // raise the reload flag through IsSingleReport. The InputLocation setter still raises it
         // when the stored path differs from the current one, and the notification at the end
         // refreshes the view.
         myIsSingleReport = !Directory.Exists(command.InputPath);
         InputLocation = command.InputPath;
         OutputLocation = command.OutputPath;
         Mode = command.Mode;
         OnPropertyChanged(nameof(IsSingleReport));
      }
   }
}
