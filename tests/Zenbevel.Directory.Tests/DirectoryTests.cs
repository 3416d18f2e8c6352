/*
 * Runs the support program with register and unregister against the directory on localhost:389,
 * then checks the agent's service connection point. The first test checks the entry by an LDAP
 * search and the second through SvcConnectionPointMgr; a third checks that a computer missing from
 * the directory gets no entry. Each test that registers also unregisters.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Net;
using Microsoft.Win32;
using SvcConnectionPointManagement;
using Xunit;

namespace Zenbevel.Directory.Tests
{
    // Needs the directory stand-in (stubs/ldap/start.sh) answering on localhost:389.
    public class DirectoryTests
    {
        const string Keyword = "SharePointAgentSCPIdentifier", AgentKey = @"SOFTWARE\Zenbevel\ASPDE\Agent";

        /// <summary>
        /// Waits up to 60 seconds and fails the test if the program is still running.
        /// </summary>
        static void Run(string arg) {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Zenbevel.ArspAdSupport.exe");
            using (var p = Process.Start(new ProcessStartInfo(exe, arg) { UseShellExecute = false }))
                Assert.True(p.WaitForExit(60000));
        }

        static SearchResult Entry() {
            // A parameterless DirectoryEntry searches from the default naming context; FindOne
            // gives null when nothing matches, which the unregister check relies on.
            return new DirectorySearcher(new DirectoryEntry(), "(&(objectClass=serviceConnectionPoint)(cn=SharePointAgentSCP))").FindOne();
        }

        [Fact]
        public void ProgramRegistersAndUnregistersTheAgent() {
            // The PORT value exists only while register runs, yet the entry keeps 9123 afterwards.
            using (var key = Registry.LocalMachine.CreateSubKey(AgentKey)) key.SetValue("PORT", 9123);
            try { Run("register"); } finally { Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false); }
            var e = Entry();
            // The entry lies under this computer's own object in the directory.
            Assert.Contains("cn=" + Environment.MachineName + ",", e.Path, StringComparison.OrdinalIgnoreCase);
            Assert.Equal(Keyword, e.Properties["keywords"][0]);
            Assert.Equal(Dns.GetHostEntry(Dns.GetHostName()).HostName, e.Properties["serviceDNSName"][0]);
            Assert.Equal("9123", e.Properties["serviceBindingInformation"][0]);
            Run("unregister");
            Assert.Null(Entry());
        }

        [Fact]
        public void FindConnectionPointsFindsTheRegisteredAgent() {
            Run("register");
            var point = Assert.Single(new SvcConnectionPointMgr().FindConnectionPoints(Keyword));
            Assert.Equal(Dns.GetHostEntry(Dns.GetHostName()).HostName, point.dnsName);
            // With no PORT value written, the binding is expected to be 9879.
            Assert.Equal("9879", point.svcBinding);
            Assert.Equal(0, point.usnChanged); // the stand-in keeps no USN
            Run("unregister");
        }

        [Fact]
        public void NoEntryForAComputerNotInTheDirectory() {
            var manager = new SvcConnectionPointMgr();
            // For an unknown computer, creating gives null, deleting does not throw, and searching
            // finds nothing.
            Assert.Null(manager.CreateConnectionPoint("NoSuchComputerKeyword", "NoSuchComputer", "SharePointAgentSCP", "host", "1"));
            manager.DeleteConnectionPoint("NoSuchComputer", "SharePointAgentSCP");
            Assert.Empty(manager.FindConnectionPoints("NoSuchComputerKeyword"));
        }
    }
}
