-- Brings the service database to schema version 2.4.0.
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 4, [Revision] = 0, [Upgrade_Date] = GETDATE();
