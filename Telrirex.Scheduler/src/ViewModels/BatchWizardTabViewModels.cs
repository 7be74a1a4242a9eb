using System;
using System.Collections.Generic;
using System.Linq;
using GartaDex.Resources;
using TalbeTia.UI.ViewModels;
using Telrirex.Framework;

namespace Telrirex.Scheduler.ViewModels
{
   /// <summary>
   /// Where the batch puts the file made for each item of the batch list.
   /// </summary>
   internal enum OutputFileOrganization
   {
      /// <summary>All files in the output folder.</summary>
      SingleFolder,
      /// <summary>One subfolder of the output folder for each batch item.</summary>
      FolderPerItem
   }

   /// <summary>
   /// One output format of the batch: the AutoPilot mode that produces the file.
   /// </summary>
   internal class OutputFormatViewModel
   {
      public OutputFormatViewModel(AutoPilotModes mode)
      {
         Mode = mode;
      }

      public AutoPilotModes Mode { get; }

      public string Name => Mode.ToString();

      public override string ToString() => Name;
   }

   /// <summary>
   /// Second page of the batch-report wizard: the output format, how the files are organized,
   /// hidden elements and logging.
   /// </summary>
   internal class OutputTabViewModel : StepViewModel
   {
      private OutputFormatViewModel myOutputFormat;
      private EnumViewModel<OutputFileOrganization> myOutputFileOrganizationType;
      private bool myRemoveHiddenElements;
      private bool myIsLoggingEnabled;

      public OutputTabViewModel()
         : base(StringResources.OutputCaption, string.Empty, StringResources.OutputCaption, string.Empty)
      {
         OutputFormats = Enum.GetValues(typeof(AutoPilotModes)).Cast<AutoPilotModes>().Select(m => new OutputFormatViewModel(m)).ToList();
         OutputFileOrganizationTypes = Enum.GetValues(typeof(OutputFileOrganization)).Cast<OutputFileOrganization>().Select(o => new EnumViewModel<OutputFileOrganization>(o)).ToList();
         myOutputFormat = OutputFormats.First(f => f.Mode == AutoPilotModes.Values);
         myOutputFileOrganizationType = OutputFileOrganizationTypes[0];
      }

      public List<OutputFormatViewModel> OutputFormats { get; }

      public List<EnumViewModel<OutputFileOrganization>> OutputFileOrganizationTypes { get; }

      public OutputFormatViewModel OutputFormat
      {
         get { return myOutputFormat; }
         set { if (myOutputFormat != value) { myOutputFormat = value; OnPropertyChanged(nameof(OutputFormat)); } }
      }

      public EnumViewModel<OutputFileOrganization> OutputFileOrganizationType
      {
         get { return myOutputFileOrganizationType; }
         set { if (myOutputFileOrganizationType != value) { myOutputFileOrganizationType = value; OnPropertyChanged(nameof(OutputFileOrganizationType)); } }
      }

      public bool RemoveHiddenElements
      {
         get { return myRemoveHiddenElements; }
         set { if (myRemoveHiddenElements != value) { myRemoveHiddenElements = value; OnPropertyChanged(nameof(RemoveHiddenElements)); } }
      }

      public bool IsLoggingEnabled
      {
         get { return myIsLoggingEnabled; }
         set { if (myIsLoggingEnabled != value) { myIsLoggingEnabled = value; OnPropertyChanged(nameof(IsLoggingEnabled)); } }
      }
   }

   /// <summary>
   /// The e-mail page of the scheduled-task wizard, with the batch's own choice of sending no
   /// e-mail, which it starts with.
   /// </summary>
   internal class EmailTabViewModel : EmailStepViewModel
   {
      public EmailTabViewModel(bool hasSmtpSettings)
         : base(hasSmtpSettings, hasSmtpSettings)
      {
         EmailOutputTypes.Add(new EnumViewModel<EmailSendMethod>(EmailSendMethod.DoNotSend));
         EmailOutputType = EmailOutputTypes.Last();
      }

      public string Recipients => EmailRecipients;
   }

   /// <summary>
   /// The options page of the scheduled-task wizard, where the batch picks the named range that
   /// takes each batch item and up to four more named ranges with the values passed to them.
   /// </summary>
   internal class OptionsTabViewModel : OptionsStepViewModel
   {
      private NamedRangeViewModel myBatchListRange;
      private NamedRangeViewModel myOption2Range;
      private NamedRangeViewModel myOption3Range;
      private NamedRangeViewModel myOption4Range;
      private NamedRangeViewModel myOption5Range;

      public NamedRangeViewModel BatchListRange { get { return myBatchListRange; } set { SetProperty(ref myBatchListRange, value); } }
      public NamedRangeViewModel Option2Range { get { return myOption2Range; } set { SetProperty(ref myOption2Range, value); } }
      public NamedRangeViewModel Option3Range { get { return myOption3Range; } set { SetProperty(ref myOption3Range, value); } }
      public NamedRangeViewModel Option4Range { get { return myOption4Range; } set { SetProperty(ref myOption4Range, value); } }
      public NamedRangeViewModel Option5Range { get { return myOption5Range; } set { SetProperty(ref myOption5Range, value); } }

      public new void ClearNamedRanges()
      {
         BatchListRange = Option2Range = Option3Range = Option4Range = Option5Range = null;
         base.ClearNamedRanges();
      }
   }
}
