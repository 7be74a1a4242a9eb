/*
 * Represents one selectable user role for a SQL data source. It carries a display name and a
 * NavSqlUserRoleType, and exposes the stored user id and password as SettingViewModel objects.
 * Each setting is built on first read from Info and writes every edit back through its
 * ValueChanging handler.
 */
using Telrirex.Data.Shared.Nav;
using GartaDex;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavSqlUserRoleTypeViewModel : ViewModelBase
    {
        #region Fields
        private SettingViewModel<string> myUserName;
        private SettingViewModel<string> myPassword;
        #endregion

        #region Properties
        public string Name { get; private set; }
        public NavSqlUserRoleType UserRoleType { get; private set; }
        public SettingViewModel<string> UserName
        {
            get
            {
                // Built lazily, so the Info value and its shared scope are read when the setting
                // is first bound, not at construction.
                if (myUserName == null)
                {
                    myUserName = new SettingViewModel<string>()
                    {
                        Value = Info.NavUserId.Value,
                        IsShared = Info.NavUserId.Scope == SettingScope.Shared
                    };
                    myUserName.ValueChanging += delegate (object sender, ValueChangingEventArgs<string> e)
                    {
                        Info.NavUserId.Value = e.Value;
                    };
                }
                return myUserName;
            }
        }

        public SettingViewModel<string> Password
        {
            get
            {
                if (myPassword == null)
                {
                    myPassword = new SettingViewModel<string>()
                    {
                        Value = Info.NavPassword.Value,
                        IsShared = Info.NavPassword.Scope == SettingScope.Shared
                    };
                    // Password edits go to Info.NavPassword, which is separate from the Password
                    // setting that GetDatabases uses for server logins.
                    myPassword.ValueChanging += delegate (object sender, ValueChangingEventArgs<string> e)
                    {
                        Info.NavPassword.Value = e.Value;
                    };
                }
                return myPassword;
            }
        }

        /// <summary>
        /// Set once by the constructor. The setting getters dereference it, so a null info throws
        /// on the first read of UserName or Password, not at construction.
        /// </summary>
        private NavSqlDataSourceInfo Info { get; set; }
        #endregion

        #region Constructors
        public NavSqlUserRoleTypeViewModel(NavSqlDataSourceInfo info, string name, NavSqlUserRoleType userRoleType)
        {
            Info = info;
            Name = name;
            UserRoleType = userRoleType;
        }
        #endregion
    }
}
