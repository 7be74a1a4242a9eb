/*
 * Backs an advanced NAV page where the user picks one of two key search algorithms, each offered
 * as a view model that pairs an enum value with its caption. The selection wrapper starts at the
 * entry matching the info's KeyAlgorithm and writes only the chosen enum value back to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
  [Obfuscation(Exclude = true)]
  class NavAdvancedViewModel : PageViewModel
  {
    SettingViewModel<NavKeyAlgorithmViewModel> myCurrentKeySearchAlgorithm;
    IEnumerable<NavKeyAlgorithmViewModel> myKeyAlgorithms;

    /// <summary>
    /// Built once per instance from a resource format string.
    /// </summary>
    public string CFrontTempFileDirectoryMessage { get; } = string.Format(StringResources.NonDefaultCFrontTempFilesDirectoryMessageV2, "Contoso");

    public IEnumerable<NavKeyAlgorithmViewModel> KeySearchAlgorithms
    {
      get
      {
        if (myKeyAlgorithms == null)
        {
          // The list is built once and reused, so the selected entry is always one of these
          // instances.
          var keyAlgorithms = new List<NavKeyAlgorithmViewModel>
          {
            new NavKeyAlgorithmViewModel(NavKeyAlgorithm.PrioritizeLeft, StringResources.PrioritizeLeftCaption),
            new NavKeyAlgorithmViewModel(NavKeyAlgorithm.PrioritizeMost, StringResources.PrioritizeMostCaption)
          };

          myKeyAlgorithms = keyAlgorithms;
        }

        return myKeyAlgorithms;
      }
    }

    public SettingViewModel<NavKeyAlgorithmViewModel> CurrentKeySearchAlgorithm
    {
      get
      {
        if (myCurrentKeySearchAlgorithm == null)
        {
          // For example, a stored PrioritizeMost selects the second entry. First throws
          // InvalidOperationException if the stored value matches neither entry.
          myCurrentKeySearchAlgorithm = new SettingViewModel<NavKeyAlgorithmViewModel>
          {
            Value = KeySearchAlgorithms.First(keyAlgorithm => keyAlgorithm.Algorithm == Info.KeyAlgorithm.Value),
            IsShared = Info.KeyAlgorithm.Scope == SettingScope.ShareWithAllDataSources
          };

          myCurrentKeySearchAlgorithm.ValueChanging += (sender, e) =>
          {
            Info.KeyAlgorithm.Value = e.Value.Algorithm;
          };
        }

        return myCurrentKeySearchAlgorithm;
      }
    }

    /// <summary>
    /// Protected so the C/FRONT subclass can cast it to its own info type.
    /// </summary>
    protected NavDataSourceInfoBase Info { get; set; }

    public NavAdvancedViewModel(NavDataSourceInfoBase info, string header, string caption): base(header, caption)
    {
      Info = info;
    }

  }
}
