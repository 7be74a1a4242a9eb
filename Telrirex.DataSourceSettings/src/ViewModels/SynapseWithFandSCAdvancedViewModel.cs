using System.Reflection;
using Telrirex.Data.Shared.SynapseWithFandSC;

namespace Telrirex.DataSourceSettings.ViewModels
{
    /// <summary>
    /// The advanced page of a Synapse source: the ADO query options; it opens no window of its own.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class SynapseWithFandSCAdvancedViewModel : AdoAdvancedViewModel
    {
        public SynapseWithFandSCAdvancedViewModel(SynapseWithFandSCDataSourceInfo info, string header, string caption, bool supportsLiteralConfiguration, bool supportsNoLock)
            : base(info, header, caption, supportsLiteralConfiguration, supportsNoLock, null)
        {
        }
    }
}
