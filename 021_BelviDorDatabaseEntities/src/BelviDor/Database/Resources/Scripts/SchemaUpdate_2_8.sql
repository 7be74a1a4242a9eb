-- Brings the service database to schema version 2.8.0.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 8, [Revision] = 0, [Upgrade_Date] = GETDATE();
