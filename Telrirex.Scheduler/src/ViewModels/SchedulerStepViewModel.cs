using Telrirex.Framework;

namespace Telrirex.Scheduler.ViewModels
{
   /// <summary>
   /// A page of the scheduled-task wizard: it reads its part of an existing task and writes its
   /// part of the AutoPilot command line.
   /// </summary>
   internal abstract class SchedulerStepViewModel : StepViewModel, IAutoPilotCommandBuilder
   {
      protected SchedulerStepViewModel(string name, string header, string subHeader)
         : base(name, string.Empty, header, subHeader)
      {
      }

      public abstract void BuildCommand(AutoPilotCommand command);

      public abstract void InitializeTask(AutoPilotCommand command, TaskInfo taskInfo);
   }

   /// <summary>
   /// A named range of the input workbook(s) with its value or formula; when selected, the
   /// Options page passes Value for it as an AutoPilot parameter.
   /// </summary>
   internal class NamedRangeViewModel : GartaDex.ViewModelBase
   {
      private string myValue;
      private bool myIsSelected;

      public NamedRangeViewModel(string name, string value, bool isSelected)
      {
         Name = name;
         myValue = value;
         myIsSelected = isSelected;
      }

      public string Name { get; }

      public string Value
      {
         get { return myValue; }
         set { if (myValue != value) { myValue = value; OnPropertyChanged(nameof(Value)); } }
      }

      public bool IsSelected
      {
         get { return myIsSelected; }
         set { if (myIsSelected != value) { myIsSelected = value; OnPropertyChanged(nameof(IsSelected)); } }
      }

      public override string ToString() => Name;
   }
}
