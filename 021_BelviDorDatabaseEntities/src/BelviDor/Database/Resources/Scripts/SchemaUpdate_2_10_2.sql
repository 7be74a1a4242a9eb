-- Brings the service database to schema version 2.10.2: the synchronized licence connector codes.
IF OBJECT_ID(N'[dbo].[PlatformConnector]', N'U') IS NULL
    CREATE TABLE [dbo].[PlatformConnector] ([Code] nvarchar(128) NOT NULL CONSTRAINT [PK_dbo.PlatformConnector] PRIMARY KEY);
UPDATE [SchemaVersion] SET [Major] = 2, [Minor] = 10, [Revision] = 2, [Upgrade_Date] = GETDATE();
