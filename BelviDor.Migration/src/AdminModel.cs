/*
 * Carries the settings for the first administrator, which InitializeDatabases reads when it
 * provisions that account in both the accounts store and the legacy database.
 */
namespace BelviDor.Migration {
    using Accounts.Core.DomainModels;

    public class AdminModel {
        public AuthenticationType AuthenticationType { get; set; }

        public string FullName { get; set; }

        public string LoginUsername { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public string O365Upn { get; set; }

        public string Email { get; set; }
    }
}
