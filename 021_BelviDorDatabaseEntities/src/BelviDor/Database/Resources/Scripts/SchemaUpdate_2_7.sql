-- Brings the service database to schema version 2.7.0.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 7, [Revision] = 0, [Upgrade_Date] = GETDATE();
