/*
 * Defines the Entity Framework context that exposes each activation entity as a DbSet and wires
 * their relationships. OnModelCreating builds a tree: customer to companies, company to
 * connectors, users and domain rows, and user to activations and user domain rows, each link a
 * required foreign key. JetActivationUserAddlDomain has two parents, the company and the user.
 */
using System;

using System.Data.Entity;



namespace Telrirex.Activation.DataModels.JetActivation
{
    public class JetActivationContext : DbContext

    {

        public DbSet<JetActivationUserActivation> JetActivationUserActivations { get; set; }

        public DbSet<JetActivationCompany> JetActivationCompanies { get; set; }

        public DbSet<JetActivationCustomer> JetActivationCustomers { get; set; }

        public DbSet<JetActivationJetVersion> JetActivationJetVersions { get; set; }

        public DbSet<JetActivationPivotierVersion> JetActivationPivotierVersion { get; set; }

        public DbSet<JetActivationConnector> JetActivationConnectors { get; set; }

        public DbSet<JetActivationUser> JetActivationUsers { get; set; }

        public DbSet<JetActivationRequest> JetActivationRequests { get; set; }

        public DbSet<JetActivationAddlDomain> JetActivationAddlDomains { get; set; }

        public DbSet<JetActivationUserAddlDomain> JetActivationUserAddlDomains { get; set; }



        /// <summary>
        /// The "name=" form makes Entity Framework look up a connection string called
        /// JetActivationContext in the application config, and fail if it is absent.
        /// </summary>
        public JetActivationContext() : base("name=JetActivationContext")
        {
        }

        /// <summary>
        /// The string goes straight to DbContext, which accepts either a connection string name or
        /// a full connection string.
        /// </summary>
        public JetActivationContext(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Each WithRequired below makes the foreign key non-nullable, and Entity Framework then
        /// cascades deletes from the parent by convention unless told otherwise.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<JetActivationCustomer>()
                .HasMany<JetActivationCompany>(customer => customer.Companies)
                .WithRequired(company => company.Customer)
                .HasForeignKey<long>(company => company.CustomerId);

            modelBuilder.Entity<JetActivationCompany>()
                .HasMany<JetActivationConnector>(company => company.Connectors)
                .WithRequired(connector => connector.Company)
                .HasForeignKey<Guid>(connector => connector.CompanyActivationCode);

            modelBuilder.Entity<JetActivationCompany>()
                .HasMany<JetActivationUser>(company => company.Users)
                .WithRequired(user => user.Company)
                .HasForeignKey<Guid>(user => user.CompanyActivationCode);

            modelBuilder.Entity<JetActivationCompany>()
                .HasMany<JetActivationAddlDomain>(company => company.AddlDomains)
                .WithRequired(addlDomain => addlDomain.Company)
                .HasForeignKey(addlDomain => addlDomain.CompanyActivationCode);

            // Cascade is turned off here because a company already reaches these rows through its
            // users; with both paths cascading, deleting a company would reach them twice, which
            // SQL Server refuses when creating the keys. A company's user domain rows must be
            // removed before the company is deleted.
            modelBuilder.Entity<JetActivationCompany>()
                .HasMany<JetActivationUserAddlDomain>(company => company.UserAddlDomains)
                .WithRequired(userAddlDomain => userAddlDomain.Company)
                .HasForeignKey(userAddlDomain => userAddlDomain.CompanyActivationCode)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<JetActivationUser>()
                .HasMany<JetActivationUserActivation>(user => user.Activations)
                .WithRequired(activation => activation.User)
                .HasForeignKey<long>(activation => activation.UserId);

            // The key column is ActivationUserID rather than a UserId convention name, so it must
            // be named explicitly here.
            modelBuilder.Entity<JetActivationUser>()
                .HasMany<JetActivationUserAddlDomain>(user => user.UserAddlDomains)
                .WithRequired(userAddlDomains => userAddlDomains.User)
                .HasForeignKey<long>(userAddlDomains => userAddlDomains.ActivationUserID);
        }
    }
}
