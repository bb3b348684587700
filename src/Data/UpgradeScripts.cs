/*
 * Holds SQL text for database schema upgrades as string constants. Nothing here runs them, so the
 * caller controls when each runs and in what order.
 */
using System.Security.Principal;
using System.Windows;
using System.Xml.Serialization;
using MahApps.Metro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using YAWD.Properties;

namespace YAWD.Data
{
    class UpgradeScripts
    {


        /// <summary>
        /// IF NOT EXISTS lets this run again on an already upgraded database without error.
        /// </summary>
        public const string CreateResolutionsTable =
@"CREATE TABLE IF NOT EXISTS Resolution (
                                                          Id       varchar(50) PRIMARY KEY NOT NULL,
                                                          Name     varchar(50) NOT NULL UNIQUE,
                                                          Enabled  boolean NOT NULL
                                                        );";

        /// <summary>
        /// Adding a column that already exists fails. This must run once, before MigrateDataFolder,
        /// whose SELECT reads FolderType.
        /// </summary>
        public const string AddFolderType = "ALTER TABLE IncludedFolder ADD COLUMN FolderType varchar(50);";

        /// <summary>
        /// Rebuilds IncludedFolder with the listed column definitions by copying rows, dropping the
        /// old table and renaming the new one. Every row keeps its Id, FolderPath and FolderType.
        /// </summary>
        public const string MigrateDataFolder =
@"CREATE TABLE IncludedFolder2 (Id varchar(50) PRIMARY KEY NOT NULL, FolderPath  text NOT NULL, FolderType varchar(50));
                                                  INSERT INTO IncludedFolder2 (Id, FolderPath, FolderType) SELECT Id, FolderPath, FolderType FROM IncludedFolder;
                                                  DROP TABLE IncludedFolder;
                                                  ALTER TABLE IncludedFolder2 RENAME TO IncludedFolder;  ";
    }
}
