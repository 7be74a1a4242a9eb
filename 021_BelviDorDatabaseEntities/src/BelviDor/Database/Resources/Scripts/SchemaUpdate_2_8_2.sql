-- Brings the service database to schema version 2.8.2.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 8, [Revision] = 2, [Upgrade_Date] = GETDATE();
