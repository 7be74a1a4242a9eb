-- Brings the service database to schema version 2.5.0.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 5, [Revision] = 0, [Upgrade_Date] = GETDATE();
