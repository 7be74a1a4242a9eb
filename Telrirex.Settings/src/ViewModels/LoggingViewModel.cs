/*
 * Binds the Logging page's two controls straight to JetSettings, the on/off switch and the log
 * path, with a change notification after each write.
 */
using System.Reflection;
using TalbeTia;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The Logging page: whether the log is written, and to which folder.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class LoggingViewModel : PageViewModel
    {
        public LoggingViewModel() : base(StringResources.LoggingSettingsPageHeader, StringResources.LoggingCaption)
        {
        }

        public bool LoggingEnabled
        {
            get => JetSettings.Instance.LoggingEnabled;
            set
            {
                JetSettings.Instance.LoggingEnabled = value;
                OnPropertyChanged(nameof(LoggingEnabled));
            }
        }

        public string LogFilePath
        {
            get => JetSettings.Instance.LogFilePath;
            set
            {
                // The path is stored as given, with no check here that it exists or can be
                // written.
                JetSettings.Instance.LogFilePath = value;
                OnPropertyChanged(nameof(LogFilePath));
            }
        }
    }
}
