/*
 * Runs a five-page wizard that creates a scheduled report task or edits an existing one. Both
 * constructors build the step view models in a fixed order, select the general page and load the
 * named ranges of the input workbook or workbooks, so the general, options and email pages can
 * list them. CreateTask checks the task name, the input and output locations, the schedule fields
 * and the error-log recipients. It then asks for Windows credentials, removes the old task when
 * editing, and registers a new TaskInfo whose parameters every page that implements
 * IAutoPilotCommandBuilder writes into. Named-range loading runs under a progress window, and
 * every change it makes to page collections goes through the owner window's dispatcher.
 */
#region Using
using Telrirex.Scheduler.Interop.V1;
using Telrirex.Scheduler.Forms;
using System;
using System.IO;
using Telrirex.Services.Shared.Models.Email;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Forms;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Controls;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Windows;
using Telrirex.Excel;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;
using ExcelUtility = GartaDex.ExcelUtility;
using Task = System.Threading.Tasks.Task;
#endregion Using

// ReSharper disable LocalizableElement
namespace Telrirex.Scheduler.ViewModels
{
   /// <summary>
   /// Holds the five wizard pages and turns their combined state into a task-scheduler entry;
   /// Dispose must be called to release the schedule page.
   /// </summary>
   internal class ScheduledTaskEditorViewModel : ViewModelBase, IDisposable
   {
      #region Members

      /// <summary>
      /// The order of items in Pages is the wizard's page order and also the order in which
      /// BuildAutoPilotCommand asks each page to write its part of the command.
      /// </summary>
      private ObservableCollection<PageViewModel> myPages;
      public ObservableCollection<PageViewModel> Pages
      {
         get { return myPages ?? (myPages = new ObservableCollection<PageViewModel>()); }
      }

      private PageViewModel myCurrentPage;
      public PageViewModel CurrentPage
      {
         get
         {
            return myCurrentPage;
         }
         set
         {
            // Assigning the page that is already current does nothing, so named ranges are not
            // reloaded twice.
            if (myCurrentPage != value)
            {
               // Check to see if the "default" location on the Reports step is about to change.  If so
               // clear out and reset the named ranges after the value has changed so that the correct account names
               // are loaded
               var previousStep = myCurrentPage as ReportsStepViewModel;
               // The flag is read from the page being left before the assignment below, because
               // after it myCurrentPage no longer points at the reports step; for example, leaving
               // the reports page with ReloadNamedRanges true triggers LoadNames once the new page
               // is set and announced.
               bool reloadNamedRanges = previousStep != null && previousStep.ReloadNamedRanges;

               // The first assignment after construction only clears IsInitialPageLoad; on every
               // later change, arriving at the general page clears that page's own IsInitialLoad
               // flag.
               if (IsInitialPageLoad)
               {
                  IsInitialPageLoad = false;
               }
               else
               {
                  GeneralStepViewModel currentStep = value as GeneralStepViewModel;

                  if (currentStep != null && currentStep.IsInitialLoad)
                  {
                     currentStep.IsInitialLoad = false;
                  }
               }

               myCurrentPage = value;
               OnPropertyChanged("CurrentPage");

               // LoadNames resets ReportsStep.ReloadNamedRanges to false in its finally block, so
               // the reload happens once for each change the reports page flags.
               if (reloadNamedRanges)
               {
                  LoadNames();
               }
            }
         }
      }

      public string TaskName { get { return GeneralStep.TaskName; } }

      private GeneralStepViewModel GeneralStep { get; }
      private ReportsStepViewModel ReportsStep { get; }
      private ScheduleStepViewModel ScheduleStep { get; }
      private EmailStepViewModel EmailStep { get; }
      private OptionsStepViewModel OptionsStep { get; }

      private Window Owner { get; }

      /// <summary>
      /// Each constructor sets this to true just before its first CurrentPage assignment, so that
      /// assignment does not touch GeneralStep.IsInitialLoad.
      /// </summary>
      private bool IsInitialPageLoad { get; set; }
      /// <summary>
      /// Null for a new task; CreateTask uses it to choose the default login and to remove the
      /// scheduler entry being replaced.
      /// </summary>
      private TaskInfo EditTask { get; set; }

      #endregion Members

      #region Construction


      /// <summary>
      /// New-task wizard: the general page starts with no name and the reports page starts from the
      /// given workbook path.
      /// </summary>
      public ScheduledTaskEditorViewModel(string activeWorkbookPath, Window owner)
      {
         Owner = owner;
         GeneralStep = new GeneralStepViewModel(null);
         ReportsStep = new ReportsStepViewModel(activeWorkbookPath);
         ScheduleStep = new ScheduleStepViewModel();
         OptionsStep = new OptionsStepViewModel();
         EmailStep = new EmailStepViewModel(ValidateSmtpSettings(), ValidateM365Settings());

         Pages.AddRange(new PageViewModel[] { GeneralStep, ReportsStep, ScheduleStep, OptionsStep, EmailStep });
         IsInitialPageLoad = true;

         // Make sure this is the last step executed because it takes a while to execute, and when returning back to the host
         // a lot of properties are updated, which can result in CurrentPage being updated
         CurrentPage = GeneralStep;

         LoadNames();
      }

      /// <summary>
      /// Edit wizard: the stored task's Parameters string is parsed back into an AutoPilotCommand,
      /// and every page restores its fields from it.
      /// </summary>
      public ScheduledTaskEditorViewModel(Window owner, TaskInfo editTask)
      {
         // Initialize with an existing task and enable editting
         Owner = owner;
         EditTask = editTask;
         var command = new AutoPilotCommand(EditTask.Parameters);
         // Both results are computed once and used both to set up the email page and to decide on
         // the warnings below.
         bool isSmtpValid = ValidateSmtpSettings();
         bool isM365Valid = ValidateM365Settings();
         GeneralStep = new GeneralStepViewModel(EditTask.Name);
         ReportsStep = new ReportsStepViewModel(command.InputPath);
         ScheduleStep = new ScheduleStepViewModel();
         OptionsStep = new OptionsStepViewModel();
         EmailStep = new EmailStepViewModel(isSmtpValid, isM365Valid);

         Pages.AddRange(new PageViewModel[] { GeneralStep, ReportsStep, ScheduleStep, OptionsStep, EmailStep });

         // Report step needs to be initialized first and loaded for the task name tooltip to be shown.
         ReportsStep.InitializeTask(command, EditTask);
         // Named ranges are loaded after the reports page has restored its input location and
         // before the general, options and email pages initialize from the command.
         LoadNames();
         GeneralStep.InitializeTask(command, EditTask);
         ScheduleStep.InitializeTask(command, EditTask);
         OptionsStep.InitializeTask(command, EditTask);
         EmailStep.InitializeTask(command, EditTask);

         // SMTP settings are required for this option, so warn the user that they can't use it if there are no settings
         // for their machine.
         if (!isSmtpValid && EmailStep.EmailOutputType.Value == EmailSendMethod.Smtp && JetSettings.Instance.EmailMethod == EmailConfiguration.EmailMethod.SMTP)
         {
            // Only one of the two warnings can appear, chosen by the configured EmailMethod; the
            // editor still opens after either one.
            JetMessageBoxNoHeader.Show(StringResources.SmtpSettingsDoNotExistMessage, Owner, JetDialogIcon.Error, null, null, null, JetDialogButtons.OK);
         }
         else if (!isM365Valid && EmailStep.EmailOutputType.Value == EmailSendMethod.Smtp && JetSettings.Instance.EmailMethod == EmailConfiguration.EmailMethod.M365)
         {
            JetMessageBoxNoHeader.Show(StringResources.M365SettingsDoNotExistMessage, owner, JetDialogIcon.Error, null, null, null, JetDialogButtons.OK);
         }

         // The pages' InitializeTask calls run before this flag is set, so the CurrentPage
         // assignment below is the one that consumes it.
         IsInitialPageLoad = true;
         // Make sure this is the last step executed because it takes a while to execute, and when returning back to the host
         // a lot of properties are updated, which can result in CurrentPage being updated
         CurrentPage = GeneralStep;
      }

      #endregion Construction

      #region Methods

      #region Public

      /// <summary>
      /// Validates the task and adds it to the task scheduler
      /// </summary>
      /// <returns>
      /// True if a task was created; otherwise false
      /// </returns>
      public bool CreateTask()
      {
         // Task name must be unique; however name may not change if the task currently exists
         string errorMessage;

         // The checks run in order and stop at the first failure; each failing check has already
         // shown its own message box, so the caller only sees false.
         if (!TaskViewModel.TryValidateTaskName(TaskName, null, out errorMessage))
         {
            JetMessageBoxNoHeader.Show(errorMessage, Owner, JetDialogIcon.Error);
            return false;
         }

         if (!ValidateLocations())
         {
            return false;
         }

         if (!ValidateScheduleStep())
         {
            return false;
         }

         // Recipients are validated only when the error-log option is checked, so an unchecked
         // option with invalid text still passes.
         var errorLogRecipients = EmailStep.ErrorLogRecipients;
         if (EmailStep.IsErrorLogRecipientChecked && !EmailStepViewModel.TryValidateErrorLogRecipients(errorLogRecipients, out errorMessage))
         {
            JetMessageBoxNoHeader.Show(errorMessage, Owner, JetDialogIcon.Error);
            return false;
         }

         // The login dialog is prefilled with the edited task's account, or with the current
         // Windows user and domain for a new task.
         string user = EditTask?.Username ?? Environment.UserName;
         string domain = EditTask?.Domain ?? Environment.UserDomainName;
         var windowsLoginForm = new WindowsLoginForm(user, domain);

         // Cancelling the dialog or entering a blank password returns false without any message.
         if (windowsLoginForm.ShowDialog() == DialogResult.OK && !String.IsNullOrWhiteSpace(windowsLoginForm.Password))
         {
            user = windowsLoginForm.TxtUserName;

            var taskScheduler = new JetTaskScheduler();

            // This is an edit, so delete the task
            if (EditTask != null && taskScheduler.GetTasks().Contains(EditTask))
            {
               taskScheduler.Remove(EditTask);
            }

            var taskName = GeneralStep.TaskName;
            var recurrenceType = ScheduleStep.Recurrence.Type;

            // When the monthly page is in day-of-week mode (ShowRbDaysOfMonthWeek false), the
            // trigger type becomes RunMonthlyDOW; for example, "second Tuesday of each month" is
            // stored as RunMonthlyDOW rather than RunMonthly.
            if (recurrenceType == TriggerType.RunMonthly && !ScheduleStep.ShowRbDaysOfMonthWeek)
            {
               // This is a relative date, so set the correct recurrence type
               recurrenceType = TriggerType.RunMonthlyDOW;
            }

            var triggerInfo = BuildTriggerInfo(recurrenceType, ScheduleStep.MinutesToWait);

            // This is a new task - so add it
            TaskInfo taskInfo = new TaskInfo(taskName, user)
            {
               Creator = windowsLoginForm.Username,
               Account = windowsLoginForm.Domain + @"\" + windowsLoginForm.Username,
               Parameters = BuildAutoPilotCommand(),
               Password = windowsLoginForm.Password,
               RunLoggedOff = GeneralStep.RunWhenLoggedOff,
               TriggerInfo = triggerInfo,
               Schedule = ScheduleStep.Recurrence.DisplayString,
               Status = TaskStatus.Ready,
               Disabled = false,
               NextRunTime = triggerInfo.StartDateTime
            };

            // Add failures are shown with no owner window and fall through to return false.
            try
            {
               taskScheduler.Add(taskInfo);
               return true;
            }
            catch (Exception e)
            {
               JetMessageBoxNoHeader.Show(e.Message, IntPtr.Zero, JetDialogIcon.Error);
            }
         }

         return false;
      }

      #endregion Public

      #region Private

      /// <summary>
      /// A path that does not exist passes both shape checks; only an existing item of the wrong
      /// kind is rejected, for example an existing folder as the output of a single report.
      /// </summary>
      private bool ValidateOutputPath()
      {
         if (String.IsNullOrEmpty(ReportsStep.OutputLocation))
         {
            JetMessageBoxNoHeader.Show(StringResources.BlankOutputPathMessage, Owner, JetDialogIcon.Error);
            return false;
         }

         if (ReportsStep.IsSingleReport)
         {
            if (Directory.Exists(ReportsStep.OutputLocation))
            {
               JetMessageBoxNoHeader.Show(StringResources.OutputPathMustBeAFileMessage, Owner, JetDialogIcon.Error);
               return false;
            }
         }
         else
         {
            if (File.Exists(ReportsStep.OutputLocation))
            {
               JetMessageBoxNoHeader.Show(StringResources.OutputPathMustBeAFolderMessage, Owner, JetDialogIcon.Error);
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// The first check only requires that the input exists as a folder, a file or a valid URL.
      /// The later checks match it to the mode: a single report needs a file or a URL, and a batch
      /// needs a folder and rejects URLs. For example, a batch pointed at an existing file passes
      /// the first check and fails the last one.
      /// </summary>
      private bool ValidateInputPath()
      {
         if (!Directory.Exists(ReportsStep.InputLocation)
            && !File.Exists(ReportsStep.InputLocation)
            && !ExcelUtility.IsValidURL(ReportsStep.InputLocation))
         {
            JetMessageBoxNoHeader.Show(String.Format(StringResources.InvalidInputPathMessage, ReportsStep.InputLocation), Owner, JetDialogIcon.Error);
            return false;
         }

         if (ReportsStep.IsSingleReport && !File.Exists(ReportsStep.InputLocation) && !ExcelUtility.IsValidURL(ReportsStep.InputLocation))
         {
            JetMessageBoxNoHeader.Show(StringResources.InputPathMustBeASingleReportMessage, Owner, JetDialogIcon.Error);
            return false;
         }
         else if (!ReportsStep.IsSingleReport && ExcelUtility.IsValidURL(ReportsStep.InputLocation))
         {
            JetMessageBoxNoHeader.Show(StringResources.InputPathMustBeASingleReportMessage, Owner, JetDialogIcon.Error);
            return false;
         }
         else if (!ReportsStep.IsSingleReport && !Directory.Exists(ReportsStep.InputLocation))
         {
            JetMessageBoxNoHeader.Show(StringResources.InputPathMustBeAFolderMessage, Owner, JetDialogIcon.Error);
            return false;
         }

         return true;
      }

      /// <summary>
      /// Single-report paths are compared as exact strings, so differences in case or separators
      /// make them count as different.
      /// </summary>
      private bool ValidateIOPathsAreNotEqual()
      {
         if (ReportsStep.IsSingleReport)
         {
            if (ReportsStep.InputLocation == ReportsStep.OutputLocation)
            {
               JetMessageBoxNoHeader.Show(StringResources.InputOutputFilesMustDifferMessage, Owner, JetDialogIcon.Error);
               return false;
            }
         }
         else
         {
            // A trailing backslash is added so that Path.GetDirectoryName returns the folder
            // itself: "C:\In" becomes "C:\In\" and yields "C:\In". Without it, "C:\In" and
            // "C:\Out" would both yield "C:\" and count as equal.
            string inputFolder = ReportsStep.InputLocation.EndsWith(@"\") ? ReportsStep.InputLocation : ReportsStep.InputLocation + @"\";
            string outputFolder = ReportsStep.OutputLocation.EndsWith(@"\") ? ReportsStep.OutputLocation : ReportsStep.OutputLocation + @"\";

            if (Path.GetDirectoryName(inputFolder) == Path.GetDirectoryName(outputFolder))
            {
               JetMessageBoxNoHeader.Show(StringResources.InputOutputFoldersMustDifferMessage, Owner, JetDialogIcon.Error);
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// The checks short-circuit, so only the first failing check shows a message.
      /// </summary>
      private bool ValidateLocations()
      {
         return ValidateInputPath()
            && ValidateOutputPath()
            && ValidateIOPathsAreNotEqual();
      }

      /// <summary>
      /// Every trigger field is filled whatever the trigger type, and the scheduler uses the ones
      /// that fit the type.
      /// </summary>
      private TaskTriggerInfo BuildTriggerInfo(TriggerType triggerType, int idleMinutes)
      {
         var triggerInfo = new TaskTriggerInfo();
         // Date and time strings are joined with a space and parsed with the current culture by
         // Convert.ToDateTime.
         triggerInfo.StartDateTime = Convert.ToDateTime($"{ScheduleStep.Date} {ScheduleStep.Time}");
         triggerInfo.Type = triggerType;
         triggerInfo.DaysInterval = ScheduleStep.DaysBetweenRuns;
         triggerInfo.Months = ScheduleStep.ConvertSelectedMonthsToCollection();
         triggerInfo.MonthDays = ScheduleStep.ConvertSelectDaysOfMonthToCollection();
         // Falls back to FirstWeek when no week of the month is chosen.
         triggerInfo.Weeks = ScheduleStep.WeekOfTheMonth?.Week ?? WeeksOfTheMonth.FirstWeek;
         triggerInfo.WeeksInterval = ScheduleStep.WeeksBetweenRuns;
         triggerInfo.WeekDays = ScheduleStep.AddDaysToWeeklySchedule();
         triggerInfo.IdleMinutes = idleMinutes;

         return triggerInfo;
      }

      /// <summary>
      /// All builder pages write into one shared command in Pages order, and its string form
      /// becomes TaskInfo.Parameters.
      /// </summary>
      private string BuildAutoPilotCommand()
      {
         var command = new AutoPilotCommand();

         foreach (var page in Pages)
         {
            IAutoPilotCommandBuilder builder = page as IAutoPilotCommandBuilder;

            if (builder != null)
            {
               builder.BuildCommand(command);
            }
         }

         return command.ToString();
      }

      /// <summary>
      /// Both the SMTP server and the sender address must be non-blank.
      /// </summary>
      private bool ValidateSmtpSettings()
      {
         bool smtpSettingsExist = !String.IsNullOrWhiteSpace(JetSettings.Instance.SmtpServer);
         bool smtpEmailExist = !String.IsNullOrWhiteSpace(JetSettings.Instance.SmtpFrom);

         return smtpSettingsExist && smtpEmailExist;
      }

      /// <summary>
      /// All four Microsoft 365 values must be non-blank.
      /// </summary>
      private bool ValidateM365Settings()
      {
         bool u365AccountIdExists = !String.IsNullOrWhiteSpace(JetSettings.Instance.M365AccountID);
         bool u365SenderEmailExists = !String.IsNullOrWhiteSpace(JetSettings.Instance.M365SenderEmail);
         bool u365ClientIDEmailExists = !String.IsNullOrWhiteSpace(JetSettings.Instance.M365ClientID);
         bool u365TenantIDEmailExists = !String.IsNullOrWhiteSpace(JetSettings.Instance.M365TenantID);

         return u365AccountIdExists && u365SenderEmailExists && u365ClientIDEmailExists && u365TenantIDEmailExists;
      }

      /// <summary>
      /// Validates for complete required fields on the Schedule page
      /// </summary>
      /// <returns>
      /// True if all required fields are complete and are legitimate values; otherwise false
      /// </returns>
      private bool ValidateScheduleStep()
      {
         // Only weekly and monthly schedules are checked here; other recurrence types always pass.
         // Every missing field is collected into one message box, so a weekly schedule with no
         // date and no time lists two lines.
         bool success = true;
         string messages = String.Empty;
         if (ScheduleStep.Recurrence.Type == TriggerType.RunWeekly)
         {
            if (String.IsNullOrEmpty(ScheduleStep.Date))
            {
               messages = AddToErrorList(messages, StringResources.DateCannotBeEmptyCaption);
               success = false;
            }

            if (String.IsNullOrEmpty(ScheduleStep.Time))
            {
               messages = AddToErrorList(messages, StringResources.TimeCannotBeEmptyCaption);
               success = false;
            }

            if (String.IsNullOrEmpty(ScheduleStep.SelectedDaysOfTheWeekDisplayValue))
            {
               messages = AddToErrorList(messages, StringResources.DaysCannotBeEmptyCaption);
               success = false;
            }
         }

         if (ScheduleStep.Recurrence.Type == TriggerType.RunMonthly)
         {
            if (String.IsNullOrEmpty(ScheduleStep.Date))
            {
               messages = AddToErrorList(messages, StringResources.DateCannotBeEmptyCaption);
               success = false;
            }

            if (String.IsNullOrEmpty(ScheduleStep.Time))
            {
               messages = AddToErrorList(messages, StringResources.TimeCannotBeEmptyCaption);
               success = false;
            }

            // Day-of-month mode requires selected month days, while day-of-week mode requires both
            // a week of the month and weekdays.
            if (ScheduleStep.ShowRbDaysOfMonthWeek && String.IsNullOrEmpty(ScheduleStep.SelectedDaysOfMonthDisplayValue))
            {
               messages = AddToErrorList(messages, StringResources.DaysOfMonthCannotBeEmptyCaption);
               success = false;
            }
            else if (!ScheduleStep.ShowRbDaysOfMonthWeek)
            {
               if (ScheduleStep.WeekOfTheMonth is null)
               {
                  messages = AddToErrorList(messages, StringResources.WeekOfMonthCannotBeEmptyCaption);
                  success = false;
               }

               if (String.IsNullOrEmpty(ScheduleStep.SelectedDaysOfTheWeekDisplayValue))
               {
                  messages = AddToErrorList(messages, StringResources.DaysCannotBeEmptyCaption);
                  success = false;
               }
            }
         }

         if (!String.IsNullOrEmpty(messages))
         {
            JetMessageBoxNoHeader.Show(messages, Owner, JetDialogIcon.Error);
         }

         return success;
      }

      /// <summary>
      /// Appends new string value to a string.  If the existing string if not empty, a new line is added before the appended value is added.  If the
      /// existing string is empty, just the appended value is returned
      /// </summary>
      /// <param name="list">
      /// Existing string of values
      /// </param>
      /// <param name="error">
      /// Value to append to the existing list
      /// </param>
      /// <returns>
      /// A concatenated list of the two parameters
      /// </returns>
      private string AddToErrorList(string list, string error)
      {
         // For example, ("", "A") gives "A", and ("A", "B") gives "A", Environment.NewLine and
         // "B".
         return list + (String.IsNullOrEmpty(list) ? error : (Environment.NewLine + error));
      }

      /// <summary>
      /// Clears and disables the named-range controls first, then reads names under a progress
      /// window that reports errors through ErrorHandler; the finally block resets the reload flag
      /// even if showing the window throws.
      /// </summary>
      private void LoadNames()
      {
         try
         {
            ClearNamedRangeControls();
            SetNamedRangeControlEnabledState(false);

            MultiThreadedProgressWindow.ShowWindow(
                     StringResources.LoadingNamesMessage,
                     LoadNamesWithoutProgressForm,
                     ex => { ErrorHandler.ShowError(ex); },
                     Owner);
         }
         finally
         {
            ReportsStep.ReloadNamedRanges = false;
         }
      }

      private void ClearNamedRangeControls()
      {
         // Invoke lets this run from any thread because the change is carried out on the owner
         // window's dispatcher.
         Owner.Dispatcher.Invoke((Action)(() =>
         {
            GeneralStep.ClearNamedRanges();
            OptionsStep.ClearNamedRanges();
            EmailStep.ClearNamedRanges();
         }));
      }

      private void SetNamedRangeControlEnabledState(bool hasNamedRanges)
      {
         Owner.Dispatcher.Invoke((Action)(() =>
         {
            GeneralStep.IsNamedRangeControlEnabled = hasNamedRanges;
            OptionsStep.IsOptionsGridVisible = hasNamedRanges;
            EmailStep.HasNamedRanges = hasNamedRanges;
         }));
      }

      /// <summary>
      /// A single report reads one workbook, while a batch merges names from every workbook in the
      /// folder; whether any name was found decides if the named-range controls are turned back on.
      /// </summary>
      private void LoadNamesWithoutProgressForm()
      {
         bool hasNamedRanges = ReportsStep.IsSingleReport
            ? LoadWorkbookNames(ReportsStep.InputLocation, new Dictionary<string, string>())
            : LoadAllWorkbooksNames();

         SetNamedRangeControlEnabledState(hasNamedRanges);
      }

      private bool LoadAllWorkbooksNames()
      {
         // This dictionary ignores case, so names that differ only in case across workbooks share
         // one key.
         var nameFormulas = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

         if (Directory.Exists(ReportsStep.InputLocation))
         {
            // Only *.xls* files directly in the folder are read, not subfolders; a missing folder
            // returns false with no message.
            foreach (var workbookPath in Directory.GetFiles(ReportsStep.InputLocation, "*.xls*", SearchOption.TopDirectoryOnly))
            {
               // Open Excel files, unless they are temporary Excel files
               if (!Path.GetFileName(workbookPath).StartsWith("~"))
               {
                  Program.GetNamedRangeNames(workbookPath, nameFormulas, false);
               }
            }

            if (nameFormulas.Count > 0)
            {
               LoadNamedRange(nameFormulas);
            }
         }

         return nameFormulas.Count > 0;
      }

      private bool LoadWorkbookNames(string workbookPath, Dictionary<string, string> nameFormulas)
      {
         Program.GetNamedRangeNames(workbookPath, nameFormulas, false);

         if (nameFormulas.Count > 0)
         {
            LoadNamedRange(nameFormulas);
         }

         return nameFormulas.Count > 0;
      }

      /// <summary>
      /// Each name is added in its own dispatcher call. The general page gets only the name, while
      /// the options and email pages share one NamedRangeViewModel instance.
      /// </summary>
      private void LoadNamedRange(Dictionary<string, string> nameFormulas)
      {
         foreach (var pair in nameFormulas)
         {
            var name = pair.Key;
            var formula = pair.Value;

            Owner.Dispatcher.Invoke((Action)(() =>
            {
               GeneralStep.NamedRanges.Add(name);
               var namedRange = new NamedRangeViewModel(name, formula, false);
               OptionsStep.NamedRanges.Add(namedRange);
               EmailStep.NamedRanges.Add(namedRange);
            }));
         }
      }

      #endregion Private

      #endregion Methods

      #region IDisposable Implementation

      /// <summary>
      /// ScheduleStep is the only page disposed here.
      /// </summary>
      public void Dispose()
      {
         ScheduleStep.Dispose();
      }

      #endregion IDisposable Implementation
   }
}
// ReSharper restore LocalizableElement
