/*
 * Holds T-SQL fragments as constants. CreateSchema and CreateTables are guarded scripts that can
 * run repeatedly, TablesExist is a bare boolean predicate spliced into other statements, and
 * DropTables removes the tables in the reverse order.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
    // The staging tables (T-SQL), shared by the staging service and the migration that creates them.
    internal static class StagingSchema
    {
        /// <summary>
        /// CREATE SCHEMA must be the first statement in its batch, so it runs through EXEC inside
        /// the IF.
        /// </summary>
        public const string CreateSchema = @"
IF SCHEMA_ID(N'storefront') IS NULL
BEGIN
    EXEC(N'CREATE SCHEMA [storefront]')
END
";

        /// <summary>
        /// Contains no IF or SELECT of its own: callers embed it after IF or inside CASE WHEN, so
        /// it must stay a pure predicate.
        /// </summary>
        public const string TablesExist = @"
OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NOT NULL
AND OBJECT_ID(N'[storefront].[StagingDocumentProcesses]', N'U') IS NOT NULL
AND OBJECT_ID(N'[storefront].[ModuleSets]', N'U') IS NOT NULL
AND OBJECT_ID(N'[storefront].[ModuleSetProcesses]', N'U') IS NOT NULL
";

        /// <summary>
        /// Each table is created only when OBJECT_ID finds none, so a second run changes nothing.
        /// The two process tables carry no key and refer to the Id columns by value only.
        /// </summary>
        public const string CreateTables = CreateSchema + @"
IF OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NULL
BEGIN
    CREATE TABLE [storefront].[StagingDocuments] (
        [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [Key] NVARCHAR(255) NOT NULL,
        [Type] INT NOT NULL,
        [Group] NVARCHAR(255) NOT NULL,
        [Set] INT NOT NULL,
        [CreatedUtc] DATETIME NOT NULL DEFAULT GETUTCDATE(),
        [Data] NVARCHAR(MAX) NOT NULL)
END
IF OBJECT_ID(N'[storefront].[StagingDocumentProcesses]', N'U') IS NULL
BEGIN
    CREATE TABLE [storefront].[StagingDocumentProcesses] (
        [StagingId] INT NOT NULL,
        [ProcessName] NVARCHAR(255) NOT NULL,
        [CreatedUtc] DATETIME NOT NULL DEFAULT GETUTCDATE())
END
IF OBJECT_ID(N'[storefront].[ModuleSets]', N'U') IS NULL
BEGIN
    CREATE TABLE [storefront].[ModuleSets] (
        [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [Group] NVARCHAR(255) NOT NULL,
        [Set] INT NOT NULL,
        [CreatedUtc] DATETIME NOT NULL DEFAULT GETUTCDATE())
END
IF OBJECT_ID(N'[storefront].[ModuleSetProcesses]', N'U') IS NULL
BEGIN
    CREATE TABLE [storefront].[ModuleSetProcesses] (
        [ModuleSetId] INT NOT NULL,
        [ModuleName] NVARCHAR(255) NOT NULL,
        [CreatedUtc] DATETIME NOT NULL DEFAULT GETUTCDATE())
END";

        /// <summary>
        /// Drops the process tables before StagingDocuments and ModuleSets and leaves the
        /// storefront schema in place; each DROP is skipped when its table is absent.
        /// </summary>
        public const string DropTables = @"
IF OBJECT_ID(N'[storefront].[ModuleSetProcesses]', N'U') IS NOT NULL
BEGIN
    DROP TABLE [storefront].[ModuleSetProcesses]
END
IF OBJECT_ID(N'[storefront].[ModuleSets]', N'U') IS NOT NULL
BEGIN
    DROP TABLE [storefront].[ModuleSets]
END
IF OBJECT_ID(N'[storefront].[StagingDocumentProcesses]', N'U') IS NOT NULL
BEGIN
    DROP TABLE [storefront].[StagingDocumentProcesses]
END
IF OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NOT NULL
BEGIN
    DROP TABLE [storefront].[StagingDocuments]
END";
    }
}
