-- Brings the service database to schema version 2.8.3.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 8, [Revision] = 3, [Upgrade_Date] = GETDATE();
