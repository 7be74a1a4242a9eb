/*
 * Sets up a fresh install. It provisions the administrator from AdminModel as an account in the
 * default tenant, adds a matching legacy user row linked by Uuid, and records the current schema
 * version in the legacy database. Both stores are saved only at the end, legacy first. Any
 * exception becomes a failed result that carries the log collected so far.
 */
namespace BelviDor.Migration.Migrations.Standard {
    using System;
    using System.Data.Entity;
    using System.Text;
    using Accounts.Core.DomainModels;
    using Accounts.Core.UnitOfWork;
    using Database;
    using Database.Entities;
    using GartaDex;

    public class InitializeDatabases : IDataMigration {
        IUnitOfWork AccountsUnitOfWork { get; }
        JetServiceEntities JetServiceEntities { get; }
        AdminModel Admin { get; }
        StringBuilder Logger { get; } = new StringBuilder();

        public InitializeDatabases(
            AdminModel admin,
            IUnitOfWork accountsUnitOfWork,
            JetServiceEntities jetServiceEntities
        ) {
            Admin = admin ?? throw new ArgumentNullException(nameof(admin));
            AccountsUnitOfWork = accountsUnitOfWork ?? throw new ArgumentNullException(nameof(accountsUnitOfWork));
            JetServiceEntities = jetServiceEntities ?? throw new ArgumentNullException(nameof(jetServiceEntities));
        }

        public string Name => nameof(InitializeDatabases);

        public MigrationResult Migrate() {
            try {
                Tenant tenant = new Tenant(IdentityConstants.Settings.DefaultTenantUuid);
                User user;

                // The authentication type decides what is stored. The AzureActiveDirectory and
                // ActiveDirectory branches pass no email or password, and only the Jet branch
                // passes both. Any other value falls into the ActiveDirectory branch.
                if (Admin.AuthenticationType == AuthenticationType.AzureActiveDirectory) {
                    user = tenant.ProvisionAccount(Admin.FullName, null, AuthenticationType.AzureActiveDirectory, Admin.LoginUsername, true, null);
                }
                else if(Admin.AuthenticationType == AuthenticationType.Jet) {
                    user = tenant.ProvisionAccount(Admin.FullName, Admin.Email, AuthenticationType.Jet, Admin.LoginUsername, true,  Admin.Password);
                }
                else {
                    user = tenant.ProvisionAccount(Admin.FullName, null, AuthenticationType.ActiveDirectory, Admin.LoginUsername, true, null);

                    // An O365Upn, when given, is mapped as an extra AzureActiveDirectory identity
                    // on the ActiveDirectory account.
                    if(!String.IsNullOrEmpty(Admin.O365Upn)) {
                        user.MapIdentity(AuthenticationType.AzureActiveDirectory, Admin.O365Upn);
                    }
                }

                AccountsUnitOfWork.TenantRepository.Add(tenant);

                Logger.Append("Accounts admin provisioned :: ");

                // The legacy row uses Username and Domain, not LoginUsername, and shares the new
                // account's Uuid. Its Type 1 matches the rows that _20_0_Upgrade turns into
                // accounts with the flag set.
                UserEntity adminUser = new UserEntity {
                    Name = Admin.Username,
                    Domain = Admin.Domain,
                    FullName = Admin.FullName,
                    O365EmailAddress = Admin.O365Upn,
                    Type = 1,
                    CanCreateDataSources = true,
                    IsGroupUser = false,
                    CeipUserId = Guid.Empty,
                    Uuid = user.Uuid,
                };

                // The legacy row gets an email only for Jet authentication, matching the account
                // branch above.
                if(Admin.AuthenticationType == AuthenticationType.Jet) {
                    adminUser.EmailAddress = Admin.Email;
                }

                JetServiceEntities.UserEntities.Add(adminUser);

                Logger.Append("JetServiceEntities admin provisioned :: ");

                // The schema version's Build number goes into the Revision column; Upgrade_Date
                // uses local time, unlike the UTC install timestamp.
                JetServiceEntities.SchemaVersions.Add(new SchemaVersion {
                    Major = ServiceDatabaseUtility.SchemaVersion.Major,
                    Minor = ServiceDatabaseUtility.SchemaVersion.Minor,
                    Revision = ServiceDatabaseUtility.SchemaVersion.Build,
                    Upgrade_Date = DateTime.Now
                });

                Logger.Append("JetServiceEntities schema initialized :: ");

                JetServiceEntities.SaveChanges();
                AccountsUnitOfWork.Complete();

                Logger.Append("Units of work saved.");

                return new MigrationResult(true, Logger.ToString());
            }
            catch (Exception x) {
                return new MigrationResult(false, x.Message + " :: " + Logger.ToString());
            }
        }
    }
}
