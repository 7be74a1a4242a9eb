-- Brings the service database to schema version 2.2.0.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 2, [Revision] = 0, [Upgrade_Date] = GETDATE();
