-- Brings the service database to schema version 2.10.1.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 10, [Revision] = 1, [Upgrade_Date] = GETDATE();
