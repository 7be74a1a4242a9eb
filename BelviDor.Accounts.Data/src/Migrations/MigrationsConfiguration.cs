/*
 * Configures migrations for AccountsContext, allowing automatic migrations and keeping their
 * history under the Accounts context key.
 */
namespace BelviDor.Accounts.Data.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class MigrationsConfiguration : DbMigrationsConfiguration<BelviDor.Accounts.Data.AccountsContext>
    {
        public MigrationsConfiguration()
        {
            AutomaticMigrationsEnabled = true;
            ContextKey = "Accounts";
        }
    }
}
