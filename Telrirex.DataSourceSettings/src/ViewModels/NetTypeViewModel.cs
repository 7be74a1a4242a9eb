/*
 * Pairs a NavNetType with the text shown for it in a list.
 */
using System.Reflection;
using Telrirex.Data.Shared.Nav;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NetTypeViewModel
    {
        public NavNetType NetType { get; }

        public string DisplayName { get; }


        public NetTypeViewModel(NavNetType netType, string displayName)
        {
            NetType = netType;
            DisplayName = displayName;
        }


        /// <summary>
        /// Falls back to object.ToString, which gives the type name, when DisplayName is null or
        /// empty.
        /// </summary>
        public override string ToString() => string.IsNullOrEmpty(DisplayName) ? base.ToString() : DisplayName;
    }
}
