using System.Collections.Generic;
using System.Reflection;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Configuration.Console.ViewModels
{
    /// <summary>
    /// This is a view model for each group of check boxes in the data source user manager grid.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DataSourceUserPairingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string UserName
        {
            // Name, domain and group flag are passed through from the user, so each grid row shows
            // the user beside that user's check boxes.
            get { return User.Name; }
        }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        public string Domain
        {
            get { return User.Domain; }
        }

        /// <summary>
        /// Gets a value indicating whether this user is a group identity.
        /// </summary>
        public bool IsGroupIdentity
        {
            get { return User.IdentityType.Value == IdentityType.Group; }
        }

        /// <summary>
        /// Gets the data source user pairings.
        /// </summary>
        public IEnumerable<DataSourceUserPairingViewModel> DataSourceUserPairings { get; private set; }

        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        private UserViewModel User { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceUserPairingsViewModel"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="pairings">The pairings.</param>
        public DataSourceUserPairingsViewModel(UserViewModel user, IEnumerable<DataSourceUserPairingViewModel> pairings)
        {
            User = user;
            // The pairings hold one check box per data source, in the order of DataSources, so the
            // grid columns line up across rows.
            DataSourceUserPairings = pairings;
        }
    }
}
