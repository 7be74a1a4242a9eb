-- Brings the service database to schema version 2.3.0.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 3, [Revision] = 0, [Upgrade_Date] = GETDATE();
