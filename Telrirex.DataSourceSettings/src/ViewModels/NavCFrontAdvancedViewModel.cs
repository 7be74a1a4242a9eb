/*
 * Extends the NAV advanced page with a C/FRONT directory and a temporary files directory, both
 * read from and written to the info. The info is cast to NavCFrontDataSourceInfo, and the
 * constructor accepts only that type. Through IDataErrorInfo, a non-empty temporary files
 * directory is reported as invalid unless it exists and is a local path.
 */
using System.ComponentModel;
using System.IO;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
  [Obfuscation(Exclude = true)]
  class NavCFrontAdvancedViewModel : NavAdvancedViewModel, IDataErrorInfo
  {
    SettingViewModel<string> myCFrontDirectory;

    public SettingViewModel<string> CFrontDirectory
    {
      get
      {
        if (myCFrontDirectory == null)
        {
          myCFrontDirectory = new SettingViewModel<string>
          {
            Value = ((NavCFrontDataSourceInfo)Info).CFrontDirectory.Value,
            IsShared = ((NavCFrontDataSourceInfo)Info).CFrontDirectory.Scope == SettingScope.ShareWithAllDataSources
          };

          myCFrontDirectory.ValueChanging += (sender, e) =>
          {
            ((NavCFrontDataSourceInfo)Info).CFrontDirectory.Value = e.Value;
          };
        }

        return myCFrontDirectory;
      }
    }

    public string CFrontTempFilesDirectory
    {
      get => ((NavCFrontDataSourceInfo)Info).CFrontTempFilesDirectory.Value;
      set
      {
        ((NavCFrontDataSourceInfo)Info).CFrontTempFilesDirectory.Value = value;
        // Notifies on every assignment, which also makes the binding validate the new path again.
        OnPropertyChanged(nameof(CFrontTempFilesDirectory));
      }
    }

    /// <summary>
    /// The directory can be edited only when its setting is not shared with all data sources.
    /// </summary>
    public bool IsCFrontTempFilesDirectoryEnabled => ((NavCFrontDataSourceInfo)Info).CFrontTempFilesDirectory.Scope != SettingScope.ShareWithAllDataSources;

    public NavCFrontAdvancedViewModel(NavCFrontDataSourceInfo info, string header, string caption): base(info, header, caption)
    { 
    }

    public string Error { get; set; }

    public string this[string columnName]
    {
      get
      {
        // An empty directory is valid. A path that does not exist, or that FileUtility does not
        // treat as local, yields the message.
        if (columnName == "CFrontTempFilesDirectory" && !string.IsNullOrEmpty(CFrontTempFilesDirectory))
        {
          if (!Directory.Exists(CFrontTempFilesDirectory) || 
                !FileUtility.PathIsLocal(CFrontTempFilesDirectory))
          {
            // Error holds the result of the most recent check, and checking any other column
            // resets it to null.
            return Error = StringResources.InvalidCFrontTempFilesDirectoryMessage;
          } 
        }

        return Error = null;
      }
    }
  }
}
