/*
 * Entity Framework 6 context that maps tenants, users, profiles, logins and groups into one
 * database schema. Keys and columns come from each domain class's Persistance members rather than
 * from attributes. Either constructor registers an initializer that migrates the database to the
 * latest migration before first use. OnModelCreating also wires the relationships: users belong to
 * a tenant, groups optionally reference one, and profiles and logins hang off users.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Accounts.Data.Migrations;


namespace BelviDor.Accounts.Data
{
    public class AccountsContext : DbContext
    {
        /// <summary>
        /// The same value is the default database schema, so every mapped table is created under
        /// "Accounts".
        /// </summary>
        public const string ContextKey = "Accounts";

        public DbSet<User> Users { get; set; }
        public DbSet<Tenant> Tenants { get; set; }
        public DbSet<Group> Groups { get; set; }


        /// <summary>
        /// With useSuppliedContext: true, the migrator uses this context's own connection string,
        /// so migrations run against the database passed in here.
        /// </summary>
        public AccountsContext(string sqlConnectionString) : base(sqlConnectionString)
        {
            Database.SetInitializer(
                new MigrateDatabaseToLatestVersion<AccountsContext, MigrationsConfiguration>(useSuppliedContext: true));
        }

        /// <summary>
        /// With no connection string, the context resolves its connection by convention from its
        /// class name, and the migrator builds its own context the same way.
        /// </summary>
        public AccountsContext()
        {
            Database.SetInitializer(
                new MigrateDatabaseToLatestVersion<AccountsContext,
                    MigrationsConfiguration>());
        }
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.HasDefaultSchema(ContextKey);
            // Without this convention, many-to-many join rows are not cascade-deleted by default.
            modelBuilder.Conventions.Remove<ManyToManyCascadeDeleteConvention>();

            var tenantConfig = modelBuilder.Entity<Tenant>();
            tenantConfig.HasKey(Tenant.Persistance.Key);
            tenantConfig.Property(Tenant.Persistance.Uuid);
            // A user must have a tenant, stored in User's TenantId foreign key, and the tenant
            // exposes them through its Users collection.
            tenantConfig
                .HasMany(Tenant.Persistance.Users)
                .WithRequired(User.Persistance.Tenant)
                .HasForeignKey(User.Persistance.TenantId);
            // Groups reference a tenant optionally and have no navigation back, so a group's
            // TenantId may be empty.
            tenantConfig
                .HasMany(Tenant.Persistance.Groups)
                .WithOptional()
                .HasForeignKey(Group.Persistance.TenantId);

            var userConfig = modelBuilder.Entity<User>();
            userConfig.HasKey(User.Persistance.Key);
            // The database assigns Id on insert, so a new user has no real Id until SaveChanges.
            userConfig.Property(User.Persistance.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            userConfig.Property(User.Persistance.Uuid);
            userConfig.Property(User.Persistance.IsAdmin);
            userConfig.Property(User.Persistance.IsGroupUser);
            // Profile is the dependent in a one-to-one with User and shares the user's key;
            // deleting a user deletes its profile.
            userConfig
                .HasRequired(User.Persistance.Profile)
                .WithRequiredPrincipal()
                .WillCascadeOnDelete();
            // Logins point to their user through an optional foreign key and are deleted along
            // with that user.
            userConfig
                .HasMany(User.Persistance.Logins)
                .WithOptional()
                .HasForeignKey(Login.Persistance.UserForeignKey)
                .WillCascadeOnDelete();


            var profileConfig = modelBuilder.Entity<Profile>();
            profileConfig.HasKey(Profile.Persistance.Key);
            profileConfig.Property(Profile.Persistance.FullName);
            profileConfig.Property(Profile.Persistance.EmailAddress);
            profileConfig.Property(Profile.Persistance.Language);
            profileConfig.Property(Profile.Persistance.DefaultTimezone);
            profileConfig.Property(Profile.Persistance.CeipEnabled);
            profileConfig.Property(Profile.Persistance.OpenReportsTarget);
            profileConfig.Property(Profile.Persistance.ProfilePicture);

            var loginConfig = modelBuilder.Entity<Login>();
            loginConfig.HasKey(Login.Persistance.Key);
            loginConfig.Property(Login.Persistance.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            loginConfig.Property(Login.Persistance.TenantId);
            loginConfig.Property(Login.Persistance.UserId);
            loginConfig.Property(Login.Persistance.LoginType);
            loginConfig.Property(Login.Persistance.Username);
            loginConfig.Property(Login.Persistance.Password);
            loginConfig.Property(Login.Persistance.Salt);

            var groupConfig = modelBuilder.Entity<Group>();
            groupConfig.HasKey(Group.Persistance.Key);
            groupConfig.Property(Group.Persistance.Id).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            groupConfig.Property(Group.Persistance.Uuid);
            groupConfig.Property(Group.Persistance.Name);
            groupConfig.Property(Group.Persistance.IsAdmin);

            base.OnModelCreating(modelBuilder);
        }
    }
}
