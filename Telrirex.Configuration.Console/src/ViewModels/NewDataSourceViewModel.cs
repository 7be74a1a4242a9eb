/*
 * Holds the choices for a new data source: whether it is shared and, if not, which user from a
 * supplied list owns it. The constructor copies the users into an observable collection and builds
 * the nested add-data-source view model. Turning IsShared off may pick an owner by matching
 * AllUsers against the process's Windows account. Both setters raise change notifications only
 * when the value differs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using TalbeTia.UI.ViewModels;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;

namespace Telrirex.Configuration.Console.ViewModels
{
    [Obfuscation( Exclude = true )]
    internal class NewDataSourceViewModel : GartaDex.ViewModelBase
    {
        /// <summary>
        /// This starts false without an owner being picked, so the automatic owner fill happens
        /// only after IsShared is set true and then back to false.
        /// </summary>
        private bool myIsShared;

        private UserViewModel myCurrentUser;

        public AddNewDataSourceViewModel AddNewDataSourceViewModel { get; private set; }

        public bool IsShared
        {
            get
            {
                return myIsShared;
            }
            set
            {
                if( myIsShared != value )
                {
                    JetLogger.Instance.Log();

                    myIsShared = value;

                    // Switching to personal fills in the signed-in Windows user as owner only when
                    // no owner was picked, so an earlier choice is kept.
                    if( !myIsShared && CurrentUser == null )
                    {
                        AssignToCurrentUser();
                    }

                    // This is raised after any owner assignment, so bindings see CurrentUser
                    // change before IsShared.
                    OnPropertyChanged( nameof( IsShared ) );
                }
            }
        }

        public ObservableCollection<UserViewModel> AllUsers { get; private set; }

        public UserViewModel CurrentUser
        {
            get
            {
                return myCurrentUser;
            }
            set
            {
                if( myCurrentUser != value )
                {
                    myCurrentUser = value;
                    OnPropertyChanged( nameof( CurrentUser ) );
                }
            }
        }

        private Func<DataSourceServiceClient> Client { get; set; }

        public NewDataSourceViewModel( IEnumerable<UserViewModel> users )
        {
            // The users are copied, so later changes to the caller's sequence do not reach
            // AllUsers; a null sequence throws ArgumentNullException.
            AllUsers = new ObservableCollection<UserViewModel>( users );

            AddNewDataSourceViewModel = new AddNewDataSourceViewModel( true, (ActivationToken)null );
        }

        private void AssignToCurrentUser()
        {
            JetLogger.Instance.Log();

            // Name and domain are compared case-insensitively against the process's Windows
            // account; if no user in the list matches, CurrentUser stays null.
            CurrentUser = AllUsers.Where( user => user.Name.ToUpper().Equals( Environment.UserName.ToUpper() ) && user.Domain.ToUpper().Equals( Environment.UserDomainName.ToUpper() ) ).FirstOrDefault();
        }
    }
}
