-- Brings the service database to schema version 2.6.0.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 6, [Revision] = 0, [Upgrade_Date] = GETDATE();
