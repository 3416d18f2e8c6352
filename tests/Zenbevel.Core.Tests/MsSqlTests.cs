/*
 * Checks the SQL Server helpers. The first test writes a fake instance, ZBTEST, into the SQL
 * Server registry layout, expects InstanceInfoProvider to report its version, cluster flag and
 * enabled protocols, and builds its connection string; the finally block undoes only what it
 * added. The second test reads ConnectionStringBuilder output back through
 * SqlConnectionStringBuilder, for Windows and for SQL Server credentials.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using Zenbevel.MsSql;

namespace Zenbevel.Core.Tests
{
    public class MsSqlTests
    {
        const string SqlKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";

        [Fact]
        public void InstancesAreReadFromTheRegistry() {
            // the first key of the path this test creates, removed afterwards
            string created = new[] { @"SOFTWARE\Microsoft", SqlKey }.FirstOrDefault(k => Registry.LocalMachine.OpenSubKey(k) == null);
            // Maps the instance name to the key MSSQL99.ZBTEST, under which the version and
            // protocols are written next.
            using (var names = Registry.LocalMachine.CreateSubKey(SqlKey + @"\Instance Names\SQL"))
                names.SetValue("ZBTEST", "MSSQL99.ZBTEST");
            using (var server = Registry.LocalMachine.CreateSubKey(SqlKey + @"\MSSQL99.ZBTEST\MSSQLServer")) {
                server.CreateSubKey("CurrentVersion").SetValue("CurrentVersion", "15.0.2000.5");
                // TCP is enabled and named pipes are disabled, so only dbmssocn, the TCP/IP
                // network library, is expected.
                server.CreateSubKey(@"SuperSocketNetLib\Tcp").SetValue("Enabled", 1);
                server.CreateSubKey(@"SuperSocketNetLib\Np").SetValue("Enabled", 0);
            }
            try {
                // both registry views hold the instance (one hive under Mono)
                InstanceInfo instance = InstanceInfoProvider.GetInstanceCollection(InstanceLocation.LocalMachine)
                    .Cast<InstanceInfo>().Single(i => i.Name == "ZBTEST");
                Assert.Equal("15.0.2000.5", instance.Version);
                // No cluster data is written, so "No" is expected.
                Assert.Equal("No", instance.IsCluster);
                Assert.Equal(new[] { "dbmssocn" }, instance.EnabledNetworkProtocols.Select(p => p.Name));
                var built = new SqlConnectionStringBuilder(new ConnectionStringBuilder(instance).Build());
                // A named instance gives machine\instance as the data source.
                Assert.Equal(Environment.MachineName + @"\ZBTEST", built.DataSource);
            } finally {
                if (created != null)
                    Registry.LocalMachine.DeleteSubKeyTree(created);
                else {
                    Registry.LocalMachine.OpenSubKey(SqlKey + @"\Instance Names\SQL", true).DeleteValue("ZBTEST");
                    Registry.LocalMachine.DeleteSubKeyTree(SqlKey + @"\MSSQL99.ZBTEST");
                }
            }
        }

        [Fact]
        public void ConnectionStringsCarryTheCredentials() {
            var instance = new InstanceInfo { Server = "db01", Name = "MSSQLSERVER" };
            var windows = new SqlConnectionStringBuilder(new ConnectionStringBuilder(instance,
                CredentialsFactory.CreateWindowsCredentials("corp", "bob", "pw")).Build());
            // For the default instance MSSQLSERVER the data source is the bare server name; after
            // the rename to SQLEXPRESS it becomes db01\SQLEXPRESS.
            Assert.Equal("db01", windows.DataSource);
            Assert.True(windows.IntegratedSecurity);
            // Windows credentials give integrated security and put no user id in the string.
            Assert.Equal("", windows.UserID);

            instance.Name = "SQLEXPRESS";
            var sql = new SqlConnectionStringBuilder(new ConnectionStringBuilder(instance, new DatabaseInfo { Name = "WSS_Content" },
                CredentialsFactory.CreateSqlServerCredentials("sa", "p;w")).Build());
            Assert.Equal(@"db01\SQLEXPRESS", sql.DataSource);
            Assert.Equal("WSS_Content", sql.InitialCatalog);
            Assert.False(sql.IntegratedSecurity);
            Assert.Equal("sa", sql.UserID);
            // Reading "p;w" back whole shows the builder quoted the semicolon, which would
            // otherwise end the value.
            Assert.Equal("p;w", sql.Password);
            Assert.True(sql.Encrypt);
            Assert.Equal(60, sql.ConnectTimeout);
        }
    }
}
