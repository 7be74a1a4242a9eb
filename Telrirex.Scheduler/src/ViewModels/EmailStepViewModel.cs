/*
 * Holds the e-mail choices of a scheduled task and moves them between the page and an
 * AutoPilotCommand. InitializeTask fills the fields from an existing command and matches stored
 * range names against NamedRanges, so that list must be loaded first. BuildCommand writes the
 * fields back, turning each picked range into its name and the send method into one Smtp flag.
 * TryValidateErrorLogRecipients checks the error-log addresses on its own, and ClearNamedRanges
 * drops the picked ranges together with the list they came from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GartaDex;
using GartaDex.Resources;
using TalbeTia;
using TalbeTia.UI.ViewModels;
using Telrirex.Framework;
using Telrirex.Services.Shared.Models.Email;

namespace Telrirex.Scheduler.ViewModels
{
   /// <summary>
   /// How the scheduler's AutoPilot run sends its e-mail: through the mail client, or through the
   /// machine's SMTP or Microsoft 365 settings.
   /// </summary>
   internal enum EmailSendMethod
   {
      [ResourceKey("SchedulerEmailOutputTypeOutlookCaption")]
      Outlook,
      [ResourceKey("SchedulerEmailOutputTypeSmtpCaption")]
      Smtp,
      [ResourceKey("SchedulerEmailOutputTypeDoNotEmailCaption")]
      DoNotSend
   }

   /// <summary>
   /// Last wizard page: who gets the report (addresses, or the addresses held in named ranges),
   /// subject and body, and who gets the error log.
   /// </summary>
   internal class EmailStepViewModel : SchedulerStepViewModel
   {
      private EnumViewModel<EmailSendMethod> myEmailOutputType;
      private bool myHasNamedRanges;
      private string myEmailRecipients;
      private string myCcRecipients;
      private string myBccRecipients;
      private NamedRangeViewModel myEmailRange;
      private NamedRangeViewModel myCcRange;
      private NamedRangeViewModel myBccRange;
      private string mySubject;
      private string myBody;
      /// <summary>
      /// The report is attached unless a loaded task or the user turns this off.
      /// </summary>
      private bool myAttachReport = true;
      private bool myIsErrorLogRecipientChecked;
      private string myErrorLogRecipients;
      private bool myAttachErrorLog;

      public EmailStepViewModel(bool isSmtpValid, bool isM365Valid)
         : base(StringResources.EmailCaption, StringResources.EmailPageCaption, StringResources.EmailPageMessage)
      {
         // Sending through settings is offered only when the settings of the machine's method are complete.
         IsSmtpAvailable = JetSettings.Instance.EmailMethod == EmailConfiguration.EmailMethod.M365 ? isM365Valid : isSmtpValid;
         // The order matters: the default below and InitializeTask take Outlook as index 0 and
         // Smtp as index 1, so a choice appended after these two, such as the batch page's
         // DoNotSend, is reached only by setting EmailOutputType directly.
         EmailOutputTypes = new[] { EmailSendMethod.Outlook, EmailSendMethod.Smtp }.Select(m => new EnumViewModel<EmailSendMethod>(m)).ToList();
         // Defaults to Smtp when the settings for the machine's configured method are complete,
         // and to Outlook otherwise.
         myEmailOutputType = EmailOutputTypes[IsSmtpAvailable ? 1 : 0];
      }

      /// <summary>
      /// Fixed at construction; later changes to the settings don't update it.
      /// </summary>
      public bool IsSmtpAvailable { get; }

      public List<EnumViewModel<EmailSendMethod>> EmailOutputTypes { get; }

      public EnumViewModel<EmailSendMethod> EmailOutputType
      {
         get { return myEmailOutputType; }
         set { SetProperty(ref myEmailOutputType, value); }
      }

      public ObservableCollection<NamedRangeViewModel> NamedRanges { get; } = new ObservableCollection<NamedRangeViewModel>();

      public bool HasNamedRanges
      {
         get { return myHasNamedRanges; }
         set { SetProperty(ref myHasNamedRanges, value); }
      }

      public string EmailRecipients { get { return myEmailRecipients; } set { SetProperty(ref myEmailRecipients, value); } }
      public string CcRecipients { get { return myCcRecipients; } set { SetProperty(ref myCcRecipients, value); } }
      public string BccRecipients { get { return myBccRecipients; } set { SetProperty(ref myBccRecipients, value); } }
      public NamedRangeViewModel EmailRange { get { return myEmailRange; } set { SetProperty(ref myEmailRange, value); } }
      public NamedRangeViewModel CcRange { get { return myCcRange; } set { SetProperty(ref myCcRange, value); } }
      public NamedRangeViewModel BccRange { get { return myBccRange; } set { SetProperty(ref myBccRange, value); } }
      public string Subject { get { return mySubject; } set { SetProperty(ref mySubject, value); } }
      public string Body { get { return myBody; } set { SetProperty(ref myBody, value); } }
      public bool AttachReport { get { return myAttachReport; } set { SetProperty(ref myAttachReport, value); } }
      public bool IsErrorLogRecipientChecked { get { return myIsErrorLogRecipientChecked; } set { SetProperty(ref myIsErrorLogRecipientChecked, value); } }
      public string ErrorLogRecipients { get { return myErrorLogRecipients; } set { SetProperty(ref myErrorLogRecipients, value); } }
      public bool AttachErrorLog { get { return myAttachErrorLog; } set { SetProperty(ref myAttachErrorLog, value); } }

      /// <summary>
      /// The error log needs at least one recipient, and each of the ';'-separated ones must be an
      /// e-mail address.
      /// </summary>
      public static bool TryValidateErrorLogRecipients(string recipients, out string errorMessage)
      {
         var addresses = (recipients ?? string.Empty).Split(AutoPilotCommand.EmailSeparator).Select(a => a.Trim()).Where(a => a.Length > 0).ToList();

         errorMessage = addresses.Count == 0
            ? StringResources.ErrorLogRecipientsRequiredMessage
            : addresses.Where(a => !a.IsEmailAddress()).Select(a => string.Format(StringResources.InvalidEmailAddressMessage, a)).FirstOrDefault();

         return errorMessage == null;
      }

      public void ClearNamedRanges()
      {
         // The picks are dropped before the list, so none is left pointing at an entry the list no
         // longer holds.
         EmailRange = CcRange = BccRange = null;
         NamedRanges.Clear();
      }

      public override void BuildCommand(AutoPilotCommand command)
      {
         command.EmailList = EmailRecipients;
         command.EmailCcList = CcRecipients;
         command.EmailBccList = BccRecipients;
         command.EmailRange = EmailRange?.Name;
         command.EmailCcRange = CcRange?.Name;
         command.EmailBccRange = BccRange?.Name;
         command.EmailSubject = Subject;
         command.EmailBody = Body;
         // Only Smtp writes true; Outlook and any other choice both write false.
         command.EmailUsingSmtp = EmailOutputType.Value == EmailSendMethod.Smtp;
         command.AttachReportToEmail = AttachReport;
         // An unchecked box writes no error-log list and no attachment, whatever the fields still
         // hold; InitializeTask rebuilds the box from whether this list is non-empty.
         command.EmailErrorLogList = IsErrorLogRecipientChecked ? ErrorLogRecipients : null;
         command.AttachErrorLogToEmail = IsErrorLogRecipientChecked && AttachErrorLog;
      }

      public override void InitializeTask(AutoPilotCommand command, TaskInfo taskInfo)
      {
         EmailRecipients = command.EmailList;
         CcRecipients = command.EmailCcList;
         BccRecipients = command.EmailBccList;
         // Stored names are matched ignoring case under the current culture; a name not in
         // NamedRanges, or no name at all, leaves the pick null.
         EmailRange = NamedRanges.FirstOrDefault(n => string.Equals(n.Name, command.EmailRange, StringComparison.CurrentCultureIgnoreCase));
         CcRange = NamedRanges.FirstOrDefault(n => string.Equals(n.Name, command.EmailCcRange, StringComparison.CurrentCultureIgnoreCase));
         BccRange = NamedRanges.FirstOrDefault(n => string.Equals(n.Name, command.EmailBccRange, StringComparison.CurrentCultureIgnoreCase));
         Subject = command.EmailSubject;
         Body = command.EmailBody;
         // A command stores only the Smtp flag, so false always restores Outlook.
         EmailOutputType = EmailOutputTypes[command.EmailUsingSmtp ? 1 : 0];
         AttachReport = command.AttachReportToEmail;
         ErrorLogRecipients = command.EmailErrorLogList;
         // Checked exactly when the stored list is non-empty, which mirrors BuildCommand writing
         // the list only when the box is checked.
         IsErrorLogRecipientChecked = !string.IsNullOrEmpty(command.EmailErrorLogList);
         AttachErrorLog = command.AttachErrorLogToEmail;
      }
   }
}
