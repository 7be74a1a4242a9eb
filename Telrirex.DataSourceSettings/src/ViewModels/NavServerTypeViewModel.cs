/*
 * Pairs a NavServerType with its caption for the server type list.
 */
using System.Reflection;
using Telrirex.Data.Shared.Nav;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    class NavServerTypeViewModel
    {
        #region Properties

        public NavServerType ServerType { get; private set; }

        public string DisplayName { get; private set; }

        #endregion

        #region Ctors

        public NavServerTypeViewModel(NavServerType serverType, string displayName)
        {
            ServerType = serverType;
            DisplayName = displayName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Equality compares ServerType only, and requires the exact same runtime type, so two
        /// entries with different captions are still equal. CurrentServerType's change handler
        /// relies on this to tell a real switch from a reselection. GetHashCode uses the same
        /// field, which keeps it consistent with Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            var navServerType = (NavServerTypeViewModel)obj;
            return ServerType == navServerType.ServerType;
        }

        public override int GetHashCode()
        {
            return ServerType.GetHashCode();
        }

        #endregion
    }
}
