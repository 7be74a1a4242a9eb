-- Brings the service database to schema version 2.1.0.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 1, [Revision] = 0, [Upgrade_Date] = GETDATE();
