/*
 * Moves legacy users and groups into the accounts store under the default tenant and links each
 * legacy row to its new account by Uuid. Migrate runs three steps in order. It clears shared
 * reports on group users, provisions the accounts, and re-stores passwords found on scheduled
 * tasks as salted secrets. It then saves the legacy context before the accounts unit of work.
 * Logger gathers progress text, so a failure message shows how far the run got.
 */
namespace BelviDor.Migration.Migrations.BelviDor {
    using System;
    using System.Data.Entity;
    using System.Linq;
    using System.Text;
    using Accounts.Core.DomainModels;
    using Accounts.Core.UnitOfWork;
    using Database.Entities;
    using Jet.Encryption;
    using Telrirex.Services;
    using GartaDex;

    public class _20_0_Upgrade : IDataMigration {
        IUnitOfWork AccountsUnitOfWork { get; }
        JetServiceEntities JetServiceEntities { get; }
        StringBuilder Logger { get; } = new StringBuilder();

        public _20_0_Upgrade(
            IUnitOfWork accountsUnitOfWork,
            JetServiceEntities jetServiceEntities
        ) {
            AccountsUnitOfWork = accountsUnitOfWork ?? throw new ArgumentNullException(nameof(accountsUnitOfWork));
            JetServiceEntities = jetServiceEntities ?? throw new ArgumentNullException(nameof(jetServiceEntities));
        }

        public string Name => nameof(_20_0_Upgrade);

        public MigrationResult Migrate() {
            try {
                ClearGroupUserSharedReports();
                MigrateAccounts();
                SetupUserCredentials();
                
                // None of the steps above calls SaveChanges or Complete, so both stores are
                // written only here, legacy context first.
                JetServiceEntities.SaveChanges();
                AccountsUnitOfWork.Complete();

                Logger.Append("Units of work saved.");

                return new MigrationResult(true, Logger.ToString());
            }
            catch (Exception x) {
                // Any exception becomes a failed result, with its message placed ahead of the
                // partial log, and that stops DataMigrationService from running later migrations.
                return new MigrationResult(false, x.Message + " :: " + Logger.ToString());
            }
        }

        void ClearGroupUserSharedReports() {
            foreach (UserEntity clearTarget in JetServiceEntities.UserEntities.Where(u => u.IsGroupUser)) {
                clearTarget.SharedReports.Clear();
            }

            Logger.Append("GroupUser Shared Reports cleared :: ");
        }

        void MigrateAccounts() {
            Tenant tenant = new Tenant(IdentityConstants.Settings.DefaultTenantUuid);
            MigrateUsers(tenant);
            MigrateGroups(tenant);
            // Added once, holding every user and group provisioned above.
            AccountsUnitOfWork.TenantRepository.Add(tenant);
        }

        void MigrateUsers(Tenant tenant) {
            foreach (UserEntity source in JetServiceEntities.UserEntities) {
                User user;
                if (source.IsGroupUser) {
                    // Login names join domain and name with a backslash, so Domain "CORP" and Name
                    // "jdoe" give "CORP\jdoe".
                    user = tenant.ProvisionGroupUser(source.FullName, source.EmailAddress, AuthenticationType.ActiveDirectory, source.Domain + "\\" + source.Name);
                }
                else {
                    // Type 1 sets the same flag that InitializeDatabases passes as true for its
                    // admin, whose legacy row also has Type 1.
                    user = tenant.ProvisionAccount(source.FullName, source.EmailAddress, AuthenticationType.ActiveDirectory, source.Domain + "\\" + source.Name, (source.Type == 1), null);
                }

                user.TrySetCanCreateDataSources(source.CanCreateDataSources);

                // Writing the new Uuid back links the legacy row to its account; the link is saved
                // with the legacy context.
                source.Uuid = user.Uuid;

                Logger.Append($"{user.LoginCollection.First().UserName} [{user.Uuid}], ");
            }

            Logger.Append("User migration complete :: ");
        }

        void MigrateGroups(Tenant tenant) {
            foreach (GroupEntity source in JetServiceEntities.GroupEntities) {
                Group group = tenant.ProvisionGroup(source.Domain + "\\" + source.Name, (source.Type == 1));
                group.TrySetCanCreateDataSources(source.CanCreateDataSources);

                source.Uuid = group.Uuid;

                Logger.Append($"{group.Name} [{group.Uuid}], ");
            }

            Logger.Append("Group migration complete :: ");
        }

        void SetupUserCredentials() {
            foreach (UserEntity source in JetServiceEntities.UserEntities) {
                // Only the first scheduled task holding a password is used; users without one keep
                // their existing secret untouched.
                ScheduledTaskEntity target = source.ScheduledTasks.FirstOrDefault(st => st.Password != null);
                if (target != null) {
                    string password = target.Password.Decrypt(1424676375679971670ul);
                    if (!String.IsNullOrEmpty(password)) {
                        // A salt is created only when missing, so an existing salt is reused for
                        // the new secret.
                        if (String.IsNullOrEmpty(source.Salt)) {
                            source.Salt = Guid.NewGuid().ToString();
                        }
                        source.Secret = UserCredentialUtility.EncryptPassword(password, source.Salt);
                        Logger.Append(source.Name + " secret found, ");
                    }
                }
            }

            Logger.Append("Password resolution complete :: ");
        }
    }
}
