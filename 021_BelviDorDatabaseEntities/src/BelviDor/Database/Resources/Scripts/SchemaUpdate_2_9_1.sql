-- Brings the service database to schema version 2.9.1.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 9, [Revision] = 1, [Upgrade_Date] = GETDATE();
