-- Brings the service database to schema version 2.10.0.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 10, [Revision] = 0, [Upgrade_Date] = GETDATE();
