/*
 * Runs the batch report wizard over five pages in a fixed order: definition, output, email, batch
 * list and options. MoveCommand steps through the pages. Next on the last page gathers every tab's
 * values into a ReportInfo and creates the report through Wizard, then raises ReportCreated. Named
 * ranges are read from the input workbook behind a progress window and pushed into three tabs;
 * they load once at startup and again when the user leaves the definition page with
 * ReloadNamedRanges set. CanAddItem caps batch list filters, including the non-default source and
 * company, below ten.
 */
using TalbeTia.UI.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Controls;
using TalbeTia.UI.ViewModels;
using Telrirex.Data;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

using JetExcel = Telrirex.Excel;

namespace Telrirex.Scheduler.ViewModels
{
	/// <summary>
	/// The scheduler user interface model for <see cref="BatchReportWizardWindow"/>.
	/// </summary>
	[Obfuscation(Exclude = true)]
	class BatchReportWizardViewModel : ViewModelBase
	{
		ObservableCollection<PageViewModel> myPages;
		PageViewModel myCurrentPage;
		Command myMoveCommand;
		string myActionCaption;
		bool myShowPrevious;

        public static IntPtr WindowHandle { get; set; }
        public ObservableCollection<PageViewModel> Pages => myPages ?? (myPages = new ObservableCollection<PageViewModel>());
		public PageViewModel CurrentPage
		{
			get => myCurrentPage;
			set
			{
				if (myCurrentPage != value)
				{
					// The reload flag is read from the page being left, before myCurrentPage is
					// replaced.
					var definitionTabModel = myCurrentPage as DefinitionTabViewModel;
					var reloadNamedRanges = definitionTabModel != null && definitionTabModel.ReloadNamedRanges;
                    myCurrentPage = value;
					// The index is derived from the page's position in Pages and drives
					// navigation, the Finish caption and the last-page check.
					CurrentIndex = Pages.IndexOf(myCurrentPage);
					OnPropertyChanged("CurrentPage");

					if (reloadNamedRanges)
					{
						LoadNames();
					}

					// Update recomputes the action caption and whether Previous is shown for the
					// new page.
					Update();
					
					OnPropertyChanged("ShowError");
					OnPropertyChanged("ShowInformationMessage");
				}
			}
		}

		public string ActionCaption
		{
			get { return myActionCaption; }
			set
			{
				if (myActionCaption != value)
				{
					myActionCaption = value;
					OnPropertyChanged("ActionCaption");
				}
			}
		}

		public bool ShowPrevious
		{
			get { return myShowPrevious; }
			set
			{
				if (myShowPrevious != value)
				{
					myShowPrevious = value;
					OnPropertyChanged("ShowPrevious");
				}
			}
		}

		public Command MoveCommand => myMoveCommand 
			?? (myMoveCommand = new Command(MoveStep, CanMoveStep));

		public bool ShowError
		{
			// True when the page reports an error, and always on the options page, where the area
			// shows an information message instead; the setter ignores the value.
			get => CurrentPage.ErrorIsVisible || ShowInformationMessage || CurrentPage is OptionsStepViewModel;
            set
			{
			}
		}

		public bool ShowInformationMessage
		{
			get => CurrentPage is OptionsStepViewModel;
		}

		int CurrentIndex { get; set; }

		DefinitionTabViewModel DefinitionTab { get; }
		OutputTabViewModel OutputTab { get; }
		EmailTabViewModel EmailTab { get; }
		OptionsTabViewModel OptionsTab { get; }
		BatchListTabViewModel BatchListTab { get; }

        public event EventHandler ReportCreated;

        public BatchReportWizardViewModel()
		{
			// Close any data sources left open from a previously run wizard.
			Framework.DataSourceManager.Instance.CloseAll();

			// Check whether SMTP server and email have been set in settings.
			var hasSmtpSettings = ValidateSmtpSettings();

			// BatchListTab receives the CanAddItem method, so its base class asks this wizard
			// before adding a filter.
			DefinitionTab = new DefinitionTabViewModel();
            OutputTab = new OutputTabViewModel();
			EmailTab = new EmailTabViewModel(hasSmtpSettings);
			BatchListTab = new BatchListTabViewModel(CanAddItem);
			OptionsTab = new OptionsTabViewModel();

			// The array order is the navigation order, and the last entry is the page on which
			// Next becomes Finish.
			Pages.AddRange(new StepViewModel[]
			{
				DefinitionTab,
                OutputTab,
                EmailTab,
                BatchListTab,
				OptionsTab
			});

			// Handle the special case where user had specified email send method but never
			// sets up SMTP server before starting the wizard.
			if (!hasSmtpSettings && EmailTab.EmailOutputType.Value == EmailSendMethod.Smtp)
				JetMessageBoxNoHeader.Show(StringResources.SmtpSettingsDoNotExistMessage, Framework.ExcelContext.Instance.Handle, JetDialogIcon.Warning);

			// Setting the first page also runs Update; no page is current yet, so no reload is
			// triggered and LoadNames is called explicitly.
			CurrentPage = DefinitionTab;
			LoadNames();

			// Subscribed after construction so that ErrorIsVisible changes on any page re-raise
			// ShowError.
			foreach (var page in Pages)
			{
				page.PropertyChanged += Page_PropertyChanged;
			}
		}

		void MoveStep(object param)
		{
			switch ((Direction)param)
			{
				case Direction.Previous:
					if (CurrentIndex > 0)
						CurrentPage = Pages[CurrentIndex - 1];

					break;
				// With five pages, Next at index 3 moves to index 4, and Next at index 4 creates
				// the report instead of moving.
				case Direction.Next:
					{
						// Moves to the next page.
						if (CurrentIndex < Pages.Count - 1)
							CurrentPage = Pages[CurrentIndex + 1];
						else if (CurrentIndex == Pages.Count - 1)
							this.CreateReport();
						break;
					}
			}
		}

		bool CanMoveStep(object param)
		{
			switch ((Direction)param)
			{
				case Direction.Previous: return CurrentIndex > 0;
				case Direction.Next: return CurrentIndex < this.Pages.Count;
				default: return false;
			}
		}

		void CreateReport()
		{
			var wizard = new Wizard(ExcelContext.Instance.Report);
			// InputLocation is split into file and folder, so C:\in\book.xlsx gives book.xlsx and
			// C:\in. Unset option ranges, table or field become empty strings.
			var report = new ReportInfo
			{
				BatchTemplateName = DefinitionTab.BatchTemplateName,
				InputFileName = Path.GetFileName(DefinitionTab.InputLocation),
				InputFolder = Path.GetDirectoryName(DefinitionTab.InputLocation),
				OutputFolder = DefinitionTab.OutputFolder,
				IsLoggingEnabled = OutputTab.IsLoggingEnabled,
				IsRemoveHiddenElements = OutputTab.RemoveHiddenElements,
				OutputFormat = OutputTab.OutputFormat,
				OutputFileOrganizationType = OutputTab.OutputFileOrganizationType,
				IsSendEmail = EmailTab.EmailOutputType.Value != EmailSendMethod.DoNotSend,
				IsAttachedReportToEmail = EmailTab.AttachReport,
				IsUseSMTPForEmail = EmailTab.EmailOutputType.Value == EmailSendMethod.Smtp,
				EmailRecipients = EmailTab.Recipients,
				EmailSubject = EmailTab.Subject,
				EmailBody = EmailTab.Body,
				OptionRange1 = OptionsTab.BatchListRange == null ? string.Empty : OptionsTab.BatchListRange.Name,
				OptionValue1 = OptionsTab.BatchListRange == null ? string.Empty : OptionsTab.BatchListRange.Value,
				OptionRange2 = OptionsTab.Option2Range == null ? string.Empty : OptionsTab.Option2Range.Name,
				OptionValue2 = OptionsTab.Option2Range == null ? string.Empty : OptionsTab.Option2Range.Value,
				OptionRange3 = OptionsTab.Option3Range == null ? string.Empty : OptionsTab.Option3Range.Name,
				OptionValue3 = OptionsTab.Option3Range == null ? string.Empty : OptionsTab.Option3Range.Value,
				OptionRange4 = OptionsTab.Option4Range == null ? string.Empty : OptionsTab.Option4Range.Name,
				OptionValue4 = OptionsTab.Option4Range == null ? string.Empty : OptionsTab.Option4Range.Value,
				OptionRange5 = OptionsTab.Option5Range == null ? string.Empty : OptionsTab.Option5Range.Name,
				OptionValue5 = OptionsTab.Option5Range == null ? string.Empty : OptionsTab.Option5Range.Value,
				BatchListTable = BatchListTab.Table == null ? string.Empty : BatchListTab.Table.Name,
				BatchListField = BatchListTab.Field == null ? string.Empty : BatchListTab.Field.Name
			};

			// A data source or company other than the default goes into the batch list too (each
			// takes one of the filter slots that CanAddItem counts).
			if (BatchListTab.DataSourceInfo != null && BatchListTab.DataSourceInfo != Telrirex.Framework.JetDataSourceSettings.DataSources.Default)
				report.SetDataSource(BatchListTab.DataSourceInfo.Name);
			// The comparison uses the default source's default company; when there is no default
			// source, it compares against null.
			if (BatchListTab.Company != Telrirex.Framework.JetDataSourceSettings.DataSources.Default?.DefaultCompany)
				report.Company = BatchListTab.Company;

			// Only valid string filters are written, each keyed by its selected field's
			// DropCaption.
			foreach (var filter in BatchListTab.ValidItems.OfType<StringFilterViewModel>())
				report.AddFilter(new ReportFilter(filter.SelectedField.DropCaption, filter.FilterValue, filter.IsReportOption));

			try
			{
				// ReportCreated and the foreground switch happen only if CreateReport does not
				// throw; errors are shown, not rethrown.
				wizard.CreateReport(report);
                // Invoke the event to refresh the Batch List tab.
                ReportCreated?.Invoke(this, EventArgs.Empty);
                // Set the window to the foreground.
                GartaDex.WinApi.SetForegroundWindow(ExcelContext.Instance.Handle);
            }
			catch (Exception ex)
			{
				ErrorHandler.ShowError(ex);
			}
		}

		void Update()
		{
			// The last page shows the Finish caption, and every other page shows Next.
			ActionCaption = CurrentIndex == Pages.Count - 1 ? StringResources.FinishCaption : StringResources.NextCaption;
			ShowPrevious = !(CurrentPage is DefinitionTabViewModel);
		}

		bool ValidateSmtpSettings()
		{
			// Both the SMTP server and the sender address must be non-blank.
			return !string.IsNullOrWhiteSpace(JetSettings.Instance.SmtpServer) && !string.IsNullOrWhiteSpace(JetSettings.Instance.SmtpFrom);
		}

        bool CanAddItem()
        {
            var filterCount = 0;
            // The count adds one for a non-default source, one for a non-default company, and one
            // per item. A non-default source with eight items gives 9 and allows another item;
            // with nine items it gives 10 and refuses.
            if (this.BatchListTab?.DataSourceInfo != Telrirex.Framework.JetDataSourceSettings.DataSources.Default)
            {
                filterCount++;
            }
            
            if (this.BatchListTab?.Company != Telrirex.Framework.JetDataSourceSettings.DataSources.Default?.DefaultCompany)
            {
                filterCount++;
            }

            // The null-conditional operators keep this from failing while BatchListTab is not yet
            // assigned.
            filterCount += this.BatchListTab?.Items.Count() ?? 0;
            
            return filterCount < 10;
        }

		#region LoadNames

		void LoadNames()
		{
			try
			{
				// BeginInvoke queues the work and returns immediately, so the finally block clears
				// ReloadNamedRanges before the names are actually loaded.
				var dispatcher = Application.Current.Dispatcher;
				dispatcher.BeginInvoke(new Action(() =>
				{
					ClearNamedRangeControls();
					SetNamedRangeControlEnabledState(false);

					// The progress window runs the load; exceptions reach the callback and are
					// shown, not thrown here.
					MultiThreadedProgressWindow.ShowWindow(StringResources.LoadingNamesMessage, LoadNamesWithoutProgressForm,
						exception => { ErrorHandler.ShowError(exception); }, ExcelContext.Instance.Handle);
				}));
			}
			finally
			{
				DefinitionTab.ReloadNamedRanges = false;
			}
		}

		void ClearNamedRangeControls()
		{
			DefinitionTab.ClearNamedRanges();
			OptionsTab.ClearNamedRanges();
			EmailTab.ClearNamedRanges();
		}

		/// <summary>
		/// A single flag enables or hides the named-range controls on all three tabs together.
		/// </summary>
		void SetNamedRangeControlEnabledState(bool hasNamedRanges)
		{
			DefinitionTab.IsNamedRangeControlEnabled = hasNamedRanges;
			OptionsTab.IsOptionsGridVisible = hasNamedRanges;
			EmailTab.HasNamedRanges = hasNamedRanges;
		}

		void LoadNamesWithoutProgressForm()
		{
			var hasNamedRange = LoadAllWorkbooksNames();
			SetNamedRangeControlEnabledState(hasNamedRange);
		}

		bool LoadAllWorkbooksNames()
		{

			// Keys ignore case under the current culture, so names that differ only in case
			// collapse to one entry.
			var nameFormulas = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

			// Validate input folder.
			if (File.Exists(DefinitionTab.InputLocation))
			{
				var fileLocation = DefinitionTab.InputLocation;
				// Paths starting with a tilde are skipped, which leaves the dictionary empty and
				// reports no names.
				if (!fileLocation.StartsWith("~"))
				{
					Program.GetNamedRangeNames(fileLocation, nameFormulas, false);
				}

				if (nameFormulas.Count > 0)
					LoadNamedRange(nameFormulas);
			}

			// A missing input file or a workbook with no names returns false and disables the
			// named-range controls.
			return nameFormulas.Count > 0;
		}

		void LoadNamedRange(Dictionary<string, string> nameFormulas)
		{
			foreach (var pair in nameFormulas)
			{
				var name = pair.Key;
				var formula = pair.Value;
				
				// Each name is added through Dispatcher.Invoke so the bound collections change on
				// the UI thread; one NamedRangeViewModel instance is shared by the options and
				// email tabs.
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					DefinitionTab.NamedRanges.Add(name);

                    var namedRangeViewModel = new NamedRangeViewModel(name, formula, false);
                    OptionsTab.NamedRanges.Add(namedRangeViewModel);
                    EmailTab.NamedRanges.Add(namedRangeViewModel);
                }));
            }
		}

		#endregion

		void Page_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only ErrorIsVisible changes affect the wizard's ShowError and ShowInformationMessage
			// values.
			if (e.PropertyName == "ErrorIsVisible")
			{
				OnPropertyChanged("ShowError");
				OnPropertyChanged("ShowInformationMessage");
			}
				
		}
	}
}
