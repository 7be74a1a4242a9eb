-- Brings the service database to schema version 2.9.0.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 9, [Revision] = 0, [Upgrade_Date] = GETDATE();
