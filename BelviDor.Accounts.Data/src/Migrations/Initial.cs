/*
 * Defines the schema step that creates the Accounts tables for tenants, groups, users, logins and
 * profiles, and removes them again. Up builds each table with its columns, keys, foreign keys and
 * indexes. Groups, Users and Profiles use composite keys that include the tenant id, so anything
 * referencing Users must supply the (id, tenant id) pair. Down reverses the step by dropping
 * foreign keys, then indexes, then tables.
 */
namespace BelviDor.Accounts.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        /// <summary>
        /// Tenants is the root. Groups and Users cascade from it, and Logins and Profiles cascade
        /// from Users, so deleting a tenant row removes every row that depends on it.
        /// </summary>
        public override void Up()
        {
            // Id is an identity column, yet the primary key is the pair (Id, TenantId). The index
            // covers the TenantId foreign key column.
            CreateTable(
                "Accounts.Groups",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        TenantId = c.Long(nullable: false),
                        Key = c.Guid(nullable: false),
                        Name = c.String(),
                    })
                .PrimaryKey(t => new { t.Id, t.TenantId })
                .ForeignKey("Accounts.Tenants", t => t.TenantId, cascadeDelete: true)
                .Index(t => t.TenantId);
            
            // Tenants has a single-column key, so its Id alone is what Groups and Users reference.
            CreateTable(
                "Accounts.Tenants",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        Key = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "Accounts.Users",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        TenantId = c.Long(nullable: false),
                        Key = c.Guid(nullable: false),
                        IsEnabled = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => new { t.Id, t.TenantId })
                .ForeignKey("Accounts.Tenants", t => t.TenantId, cascadeDelete: true)
                .Index(t => t.TenantId);
            
            // The foreign key is on the nullable pair User_Id and User_TenantId, not on the UserId
            // column. A login row can therefore exist with no user linked, and the cascade only
            // reaches rows where the pair is set.
            CreateTable(
                "Accounts.Logins",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        UserId = c.Int(nullable: false),
                        Username = c.String(),
                        User_Id = c.Long(),
                        User_TenantId = c.Long(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("Accounts.Users", t => new { t.User_Id, t.User_TenantId }, cascadeDelete: true)
                .Index(t => new { t.User_Id, t.User_TenantId });
            
            // Profiles has no identity column. Its primary key is the same (UserId, TenantId) pair
            // as its foreign key, so each user has at most one profile.
            CreateTable(
                "Accounts.Profiles",
                c => new
                    {
                        UserId = c.Long(nullable: false),
                        TenantId = c.Long(nullable: false),
                        FirstName = c.String(),
                        LastName = c.String(),
                        Country = c.String(),
                        Occupation = c.String(),
                        IsAdmin = c.Boolean(nullable: false),
                        Language = c.Int(nullable: false),
                        Image = c.Binary(),
                    })
                .PrimaryKey(t => new { t.UserId, t.TenantId })
                .ForeignKey("Accounts.Users", t => new { t.UserId, t.TenantId }, cascadeDelete: true)
                .Index(t => new { t.UserId, t.TenantId });
            
        }
        
        /// <summary>
        /// Constraints come off first, then indexes, then tables, so no table is dropped while
        /// another still references it.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("Accounts.Users", "TenantId", "Accounts.Tenants");
            DropForeignKey("Accounts.Profiles", new[] { "UserId", "TenantId" }, "Accounts.Users");
            DropForeignKey("Accounts.Logins", new[] { "User_Id", "User_TenantId" }, "Accounts.Users");
            DropForeignKey("Accounts.Groups", "TenantId", "Accounts.Tenants");
            DropIndex("Accounts.Profiles", new[] { "UserId", "TenantId" });
            DropIndex("Accounts.Logins", new[] { "User_Id", "User_TenantId" });
            DropIndex("Accounts.Users", new[] { "TenantId" });
            DropIndex("Accounts.Groups", new[] { "TenantId" });
            // Profiles and Logins depend on Users, so they are dropped before it, and Users is
            // dropped before Tenants.
            DropTable("Accounts.Profiles");
            DropTable("Accounts.Logins");
            DropTable("Accounts.Users");
            DropTable("Accounts.Tenants");
            DropTable("Accounts.Groups");
        }
    }
}
