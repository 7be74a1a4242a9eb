/*
 * Adds a non-nullable CanCreateDataSources flag to both the group and user tables in the Accounts
 * schema, and drops both columns again on rollback.
 */
namespace BelviDor.Accounts.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CanCreateDataSources : DbMigration
    {
        public override void Up()
        {
            // The false default fills existing rows, which a non-null column needs.
            AddColumn("Accounts.Groups", "CanCreateDataSources", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("Accounts.Users", "CanCreateDataSources", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("Accounts.Users", "CanCreateDataSources");
            DropColumn("Accounts.Groups", "CanCreateDataSources");
        }
    }
}
