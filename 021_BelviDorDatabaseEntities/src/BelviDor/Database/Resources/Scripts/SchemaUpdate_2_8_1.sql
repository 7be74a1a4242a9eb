-- Brings the service database to schema version 2.8.1.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 8, [Revision] = 1, [Upgrade_Date] = GETDATE();
