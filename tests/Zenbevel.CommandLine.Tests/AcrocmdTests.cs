/*
 * Drives the backup tool's command line through the library classes, against the acrocmd.exe in
 * the test output folder, found through the registry path written here. xUnit makes a new instance
 * for each test, so each test gets a freshly written vault and key, and Dispose removes both. The
 * vault holds a four-row catalog and one accepted credential, so a wrong password is refused.
 * Backups and Mount are the shared steps: list the SRV01 WSS_Content backups, then mount the first
 * one under SQLEXPRESS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using Zenbevel.CommandLine;
using Zenbevel.Exceptions.Console;
using Zenbevel.MsSql;

namespace BackupTests
{
    // Zenbevel.CommandLine's calls against the acrocmd stand-in, found through the registry, and a vault written here.
    public class AcrocmdTests : IDisposable
    {
        /// <summary>
        /// The user contains a backslash and the password contains a space and a quote, so each
        /// call checks that argument quoting keeps them as one value.
        /// </summary>
        const string CliKey = @"SOFTWARE\Zenbevel\Cli", ArsKey = @"SOFTWARE\Zenbevel\ArsAgent", User = @"corp\u", Pwd = "p w\"d";
        /// <summary>
        /// The random folder name ends in a space and a word, so the --loc value also needs
        /// quoting.
        /// </summary>
        readonly string vault = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + " vault");

        public AcrocmdTests() {
            using (var key = Registry.LocalMachine.CreateSubKey(CliKey))
                key.SetValue("path", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "acrocmd.exe"));
            Directory.CreateDirectory(vault);
            // Of the four rows, only B-1 and B-2 match server SRV01, instance MSSQLSERVER and
            // database WSS_Content; B-0 is on DB02 and B-3 is the database Other.
            File.WriteAllText(Path.Combine(vault, "catalog.txt"),
                "DB02\tMSSQLSERVER\tWSS_Content\t01.02.2014 10:00:00\tArchive(0)\tB-0\n" +
                "SRV01.corp.local\tMSSQLSERVER\tWSS_Content\t05.03.2014 17:20:00\tArchive(1)\tB-1\n" +
                "SRV01.corp.local\tMSSQLSERVER\tWSS_Content\t06.03.2014 08:00:00\tArchive(1)\tB-2\n" +
                "SRV01.corp.local\tMSSQLSERVER\tOther\t06.03.2014 08:00:00\tArchive(1)\tB-3\n");
            // Because this file exists, the tool refuses any --credentials value not listed in it,
            // giving "Access denied" as the cause.
            File.WriteAllText(Path.Combine(vault, "credentials.txt"), User + "," + Pwd + "\n");
        }

        public void Dispose() {
            Registry.LocalMachine.DeleteSubKeyTree(CliKey, false);
            Directory.Delete(vault, true);
        }

        List<CatalogNodeBackup> Backups(string password = Pwd) {
            List<CatalogNodeBackup> backups;
            // Server and instance are given in lower case and without the domain, unlike the
            // catalog rows, yet the tests expect exactly B-1 and B-2.
            AcrocmdError error = new CatalogBackupBrowser(vault).GetSqlBackups("srv01", "mssqlserver", "WSS_Content", out backups, User, password);
            ErrorChecker.ThrowIfAcrocmdError(error);
            return backups;
        }

        MountedDatabase Mount() {
            MountedDatabase db;
            // a space and a quote in the SQL password must reach the tool as one argument
            Assert.Null(new SqlDatabaseMounter().Mount(Backups()[0], "SQLEXPRESS",
                CredentialsFactory.CreateSqlServerCredentials("sa", "s q\"l"), out db, User, Pwd));
            return db;
        }

        [Fact]
        public void IsInstalledFollowsTheRegistryPath() {
            Assert.True(AcrocmdInfo.IsInstalled());
            // The second result differs from the first only because the registry path changed in
            // between, so the path is read again on each call.
            using (var key = Registry.LocalMachine.CreateSubKey(CliKey))
                key.SetValue("path", Path.Combine(vault, "catalog.txt"));
            Assert.False(AcrocmdInfo.IsInstalled());
        }

        [Fact]
        public void IsARSAddonInstalledWhenItsKeyExists() {
            Registry.LocalMachine.CreateSubKey(ArsKey + @"\Settings").Dispose();
            Assert.True(AcrocmdInfo.IsARSAddonInstalled());
            Registry.LocalMachine.DeleteSubKeyTree(ArsKey);
            Assert.False(AcrocmdInfo.IsARSAddonInstalled());
        }

        [Fact]
        public void GetSqlBackupsListsTheDatabasesBackups() {
            List<CatalogNodeBackup> backups = Backups();
            // Catalog order: B-1 from 5 March comes before B-2 from 6 March.
            Assert.Equal(new[] { "B-1", "B-2" }, backups.Select(b => b.BackupID));
            // The catalog's "05.03.2014 17:20:00" is read day first, as 5 March 2014.
            Assert.Equal(new DateTime(2014, 3, 5, 17, 20, 0), backups[0].DateTime);
            Assert.Equal("MSSQLSERVER/WSS_Content", backups[0].BackupItem);
            Assert.Equal(vault, backups[0].Location);
        }

        [Fact]
        public void MountGivesTheTargetDatabase() {
            MountedDatabase db = Mount();
            Assert.Equal("MSSQLSERVER/WSS_Content", db.SourceDatabaseItem);
            // The target name is the instance plus the source database plus "_mounted":
            // "SQLEXPRESS/" + "WSS_Content" + "_mounted". No "_2" suffix is added because no other
            // mount of that name is listed; rows in vaults that were deleted read as empty.
            Assert.Equal("SQLEXPRESS/WSS_Content_mounted", db.TargetDatabaseItem);
            Assert.Equal("WSS_Content_mounted", db.Database.Name);
        }

        [Fact]
        public void UmountReleasesTheMountedDatabase() {
            var mounter = new SqlDatabaseMounter();
            MountedDatabase db = Mount();
            // The first Umount removes the row and gives no error; the second finds no such row
            // and gives the "not mounted" error.
            Assert.Null(mounter.Umount(db));
            Assert.NotNull(mounter.Umount(db));
        }

        [Fact]
        public void ThrowIfAcrocmdErrorJoinsTheToolsMessages() {
            AcrocmdError error = new SqlDatabaseMounter().Umount(new MountedDatabase { TargetDatabaseItem = "SQLEXPRESS/None" });
            // With one message, the exception text is that message followed by CRLF.
            Assert.Equal(error.Message + "\r\n", Assert.Throws<AcrocmdException>(() => ErrorChecker.ThrowIfAcrocmdError(error)).Message);
        }

        [Fact]
        public void ValuesEndingInABackslashReachTheToolWhole() {
            // The C# literal adds the password "p w" plus one backslash; under Windows quoting
            // rules, a backslash before a closing quote would escape the quote unless it is
            // doubled.
            File.AppendAllText(Path.Combine(vault, "credentials.txt"), User + ",p w\\\n");
            Assert.Equal(new[] { "B-1", "B-2" }, Backups("p w\\").Select(b => b.BackupID));
            MountedDatabase db;
            Assert.Null(new SqlDatabaseMounter().Mount(Backups()[0], "SQLEXPRESS",
                CredentialsFactory.CreateSqlServerCredentials("sa", "s q\\"), out db, User, Pwd));
            Assert.Equal("SQLEXPRESS/WSS_Content_mounted", db.TargetDatabaseItem);
        }

        [Fact]
        public void WrongVaultPasswordGivesAccessDenied() {
            // The tool logs "Access denied." as the cause of its error; the test expects
            // ErrorChecker to turn that into this exception type.
            Assert.Throws<AccessDeniedException>(() => Backups("wrong"));
        }
    }
}
