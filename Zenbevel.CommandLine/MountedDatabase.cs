/*
 * Ties a mounted database to the backup it came from and to the item paths acrocmd reported.
 */
using System;

namespace Zenbevel.CommandLine
{
    public class MountedDatabase
    {
        public CatalogNodeBackup MountedSqlNodeBackup { get; set; }

        public String SourceDatabaseItem { get; set; }
        public String TargetDatabaseItem { get; set; }

        public Zenbevel.MsSql.DatabaseInfo Database { get; set; }
    }
}
