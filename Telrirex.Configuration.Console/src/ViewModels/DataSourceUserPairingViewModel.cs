using System;
using System.Linq;
using System.Reflection;
using GartaDex;

namespace Telrirex.Configuration.Console.ViewModels
{
    /// <summary>
    /// This is a view model for each check box in the data source user manager grid.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DataSourceUserPairingViewModel : ViewModelBase
    {
        /// <summary>
        /// The backing field for the public CanUseDataSource property.
        /// </summary>
        private bool myCanUseDataSource;

        /// <summary>
        /// Gets or sets a value indicating whether this user can access the data source.
        /// </summary>
        public bool CanUseDataSource
        {
            get { return myCanUseDataSource; }
            set
            {
                // We do not want to act for nothing
                if (value != myCanUseDataSource)
                {
                    TelrirexLogger.Instance.Log();
                    
                    // The user does not currently have permission, but we are allowing it
                    if (value && DataSource.Users.All(u => u.Uuid != User.Uuid || u.IdentityType.Value != User.IdentityType.Value))
                    {
                        DataSource.Users.Add(User);
                        myCanUseDataSource = true;
                    }

                    // The user does have permission, but we are not allowing it
                    else if (DataSource.Users.Count > 1 || DataSource.IsShared)
                    {
                        if (DataSource.Users.Any(u => u.Uuid == User.Uuid && u.IdentityType.Value == User.IdentityType.Value))
                        {
                            // Only the first matching entry is removed; the Any check before it
                            // means a match is always found.
                            DataSource.Users.Remove(DataSource.Users.First(u => u.Uuid == User.Uuid && u.IdentityType.Value == User.IdentityType.Value));
                            myCanUseDataSource = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        private DataSourceViewModel DataSource { get; set; }

        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        private UserViewModel User { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceUserPairingViewModel"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="dataSource">The data source.</param>
        public DataSourceUserPairingViewModel(UserViewModel user, DataSourceViewModel dataSource)
        {
            DataSource = dataSource;
            User = user;
            // The initial state reads the current user list once; later outside changes to that
            // list do not update this flag.
            myCanUseDataSource = dataSource.Users.Any(u => u.Uuid == user.Uuid && u.IdentityType.Value == user.IdentityType.Value);
        }
    }
}
