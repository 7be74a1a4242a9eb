using GartaDex;
using GartaDex.Resources;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Forms;

namespace Telrirex.Scheduler.ViewModels
{
    /// <summary>
    /// Provides the <see cref="ViewModelBase">ViewModel</see> for the <i>Definition</i> author step of a task.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DefinitionTabViewModel : StepViewModel
    {
        private const string Input = "Input";
        private const string Output = "Output";

        /// <summary>
        /// Initializes a new instance of the DefinitionTabViewModel class.
        /// </summary>
        public DefinitionTabViewModel() : base(StringResources.DefinitionCaption, string.Empty, StringResources.DefinitionPageCaption, StringResources.DefinitionPageMessage)
        {
            // Starts true and is never cleared in this class, so other code must reset it once the
            // view has loaded.
            IsInitialLoad = true;
            BrowseForFolderCommand = new Command(p => Browse(p));
        }

        /// <summary>
        /// Handles opening a browse for file (in the case of Input) or folder dialog (in the case of Output).
        /// </summary>
        /// <param name="parameter"></param>
        private void Browse(object parameter)
        {
            // The command parameter must be the exact string "Input" or "Output"; a non-string,
            // null or any other value makes the command do nothing.
            if (parameter as string == Input)
                BrowseForInputFile();
            else if (parameter as string == Output)
                BrowseForFolder(parameter);
        }

        /// <summary>
        /// Handles setting the input file.
        /// </summary>
        private void BrowseForInputFile()
        {
            // Only the four Excel extensions are offered; the chosen full path goes to
            // InputLocation, and InputFileName is not set here.
            var dialog = new OpenFileDialog()
            {
                Filter = "Excel Files|*.xls;*.xlsx;*.xlsm;*.xlsb",
            };

            // On cancel InputLocation is left as it was, so ReloadNamedRanges is not raised.
            if (dialog.ShowDialog() == DialogResult.OK)
                InputLocation = dialog.FileName; 
        }

        /// <summary>
        /// Handles setting the local output folder.
        /// </summary>
        /// <param name="parameter"></param>
        private void BrowseForFolder(object parameter)
        {
            var dialog = new FolderBrowserDialog();

            // The parameter is checked again after the dialog closes, so a call with anything
            // other than "Output" shows the dialog but discards the selected path.
            if (dialog.ShowDialog() == DialogResult.OK && parameter as string != null && ((string)parameter) == Output)
                OutputFolder = dialog.SelectedPath;
        }

        private string myBatchTemplateName;

        /// <summary>
        /// Gets or sets the template name.
        /// </summary>
        public string BatchTemplateName
        {
            get { return myBatchTemplateName; }
            set
            {
                if (myBatchTemplateName != value)
                {
                    myBatchTemplateName = value;
                    OnPropertyChanged(nameof(BatchTemplateName));
                }
            }
        }

        private string myInputFileName;

        /// <summary>
        /// Gets or sets the input file name.
        /// </summary>
        public string InputFileName
        {
            get { return myInputFileName; }
            set
            {
                if (myInputFileName != value)
                {
                    myInputFileName = value;
                    OnPropertyChanged(nameof(InputFileName));
                }
            }
        }

        private string myInputLocation;

        /// <summary>
        /// Gets or sets the physical location of the input file.
        /// </summary>
        public string InputLocation
        {
            get { return myInputLocation; }
            set
            {
                if (myInputLocation != value)
                {
                    myInputLocation = value;
                    OnPropertyChanged(nameof(InputLocation));
                    // A new input file invalidates the named ranges read from the previous one;
                    // the flag is only raised here, never cleared, and stays set until other code
                    // resets it.
                    ReloadNamedRanges = true;
                }
            }
        }

        private string myOutputFolder;

        /// <summary>
        /// Gets or sets the output folder.
        /// </summary>
        public string OutputFolder
        {
            get { return myOutputFolder; }
            set
            {
                if (myOutputFolder != value)
                {
                    myOutputFolder = value;
                    OnPropertyChanged(nameof(OutputFolder));
                }
            }
        }

        /// <summary>
        /// Identifies whether the view is still in its initial load. 
        /// </summary>
        public bool IsInitialLoad { get; set; }

        /// <summary>
        /// Identifies whether to reload the named ranges in the input document. 
        /// </summary>
        public bool ReloadNamedRanges { get; set; }

        /// <summary>
        /// Gets or sets the Command for handling the browsing for a file or folder for input
        /// </summary>
        public Command BrowseForFolderCommand { get; private set; }

        private string mySelectedNamedRange;

        public string SelectedNamedRange
        {
            get { return mySelectedNamedRange; }
            set
            {
                if (mySelectedNamedRange != value)
                {
                    mySelectedNamedRange = value;
                    OnPropertyChanged(nameof(SelectedNamedRange));
                }
            }
        }

        public ObservableCollection<string> NamedRanges { get; } = new ObservableCollection<string>();

        private bool myIsNamedRangeControlEnabled;

        public bool IsNamedRangeControlEnabled
        {
            get { return myIsNamedRangeControlEnabled; }
            set
            {
                if (myIsNamedRangeControlEnabled != value)
                {
                    myIsNamedRangeControlEnabled = value;
                    OnPropertyChanged(nameof(IsNamedRangeControlEnabled));
                }
            }
        }

        public void ClearNamedRanges()
        {
            NamedRanges.Clear();
            // The selection is cleared along with the list so it cannot name a range that is no
            // longer among the choices.
            SelectedNamedRange = null;
        }
    }
}
