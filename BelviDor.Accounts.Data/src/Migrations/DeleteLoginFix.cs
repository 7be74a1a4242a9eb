/*
 * Turns the nullable User_Id and User_TenantId columns of Accounts.Logins into non-null UserId and
 * TenantId columns that join Id in a composite primary key; Down restores the single-column Id
 * key, the nullable columns and the old names.
 */
namespace BelviDor.Accounts.Data.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class DeleteLoginFix : DbMigration
    {
        public override void Up()
        {
            // The index names the old columns, so it is dropped first and recreated under the new
            // names at the end.
            DropIndex("Accounts.Logins", new[] { "User_Id", "User_TenantId" });
            RenameColumn(table: "Accounts.Logins", name: "User_Id", newName: "UserId");
            RenameColumn(table: "Accounts.Logins", name: "User_TenantId", newName: "TenantId");
            DropPrimaryKey("Accounts.Logins");
            // This step fails if any existing login row holds a null here, because the column
            // becomes non-nullable.
            AlterColumn("Accounts.Logins", "UserId", c => c.Long(nullable: false));
            AlterColumn("Accounts.Logins", "TenantId", c => c.Long(nullable: false));
            AddPrimaryKey("Accounts.Logins", new[] { "Id", "UserId", "TenantId" });
            CreateIndex("Accounts.Logins", new[] { "UserId", "TenantId" });
        }
        
        public override void Down()
        {
            DropIndex("Accounts.Logins", new[] { "UserId", "TenantId" });
            DropPrimaryKey("Accounts.Logins");
            AlterColumn("Accounts.Logins", "TenantId", c => c.Long());
            AlterColumn("Accounts.Logins", "UserId", c => c.Long());
            AddPrimaryKey("Accounts.Logins", "Id");
            RenameColumn(table: "Accounts.Logins", name: "TenantId", newName: "User_TenantId");
            RenameColumn(table: "Accounts.Logins", name: "UserId", newName: "User_Id");
            CreateIndex("Accounts.Logins", new[] { "User_Id", "User_TenantId" });
        }
    }
}
