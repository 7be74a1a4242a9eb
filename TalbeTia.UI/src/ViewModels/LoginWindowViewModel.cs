/*
 * Holds the data source name shown in the sign-in prompt, and the user id and password the user
 * types, raising change notifications for the two editable values.
 */
using System.Reflection;
using GartaDex;

namespace TalbeTia.UI.ViewModels
{
    /// <summary>
    /// The sign-in prompt for a data source: the user id and password typed for it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class LoginWindowViewModel : ViewModelBase
    {
        private string myUserId;
        private string myPassword;

        /// <summary>
        /// The fields are set directly, so no notifications fire while the prefilled values are
        /// taken in; the name cannot change afterwards.
        /// </summary>
        public LoginWindowViewModel(string dataSourceName, string userId, string password)
        {
            DataSourceName = dataSourceName;
            myUserId = userId;
            myPassword = password;
        }

        public string DataSourceName { get; }

        public string UserId
        {
            get => myUserId;
            set
            {
                myUserId = value;
                OnPropertyChanged();
            }
        }

        public string Password
        {
            get => myPassword;
            set
            {
                myPassword = value;
                OnPropertyChanged();
            }
        }
    }
}
