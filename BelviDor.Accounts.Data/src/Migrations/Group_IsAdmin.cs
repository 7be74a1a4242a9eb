/*
 * Adds a non-null IsAdmin flag to Accounts.Groups, with existing rows set to false, and removes it
 * on rollback.
 */
namespace BelviDor.Accounts.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Group_IsAdmin : DbMigration
    {
        public override void Up()
        {
            AddColumn("Accounts.Groups", "IsAdmin", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("Accounts.Groups", "IsAdmin");
        }
    }
}
