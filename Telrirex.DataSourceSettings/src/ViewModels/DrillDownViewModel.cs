/*
 * Holds a NAV RTC data source info that derived view models can read through the protected Info
 * property but cannot replace.
 */
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
  [Obfuscation(Exclude = true)]
  class DrilldownViewModel : ViewModelBase
  {
    protected NavRtcDataSourceInfo Info { get; private set; }

    public DrilldownViewModel(NavRtcDataSourceInfo info) : base()
    {
      Info = info;
    }
  }
}
