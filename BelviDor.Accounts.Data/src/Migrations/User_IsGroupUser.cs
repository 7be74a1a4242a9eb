/*
 * Adds a non-null IsGroupUser flag to Accounts.Users, with existing rows set to false, and drops
 * the column on rollback.
 */
namespace BelviDor.Accounts.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class User_IsGroupUser : DbMigration
    {
        public override void Up()
        {
            AddColumn("Accounts.Users", "IsGroupUser", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("Accounts.Users", "IsGroupUser");
        }
    }
}
