/*
 * Runs the agent under mono-service against the directory served on localhost:389 and checks its
 * whole lifetime. The first test writes the port to the agent's registry key, starts the service,
 * reads its pid from the lock file, then polls until the logon service answers a heartbeat and the
 * connection point for this port is found. It then kills the process and polls until the entry is
 * gone and nothing listens on the port. The second test holds the port itself and expects the
 * service to exit with a nonzero code; both tests delete the registry key in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using SvcConnectionPointManagement;
using Xunit;
using Zenbevel.Sharepoint.Wcf;
using Zenbevel.Wcf;

namespace Zenbevel.Agent.Tests
{
    // Needs the directory stand-in (stubs/ldap/start.sh) answering on localhost:389.
    public class AgentServiceTests
    {
        /// <summary>
        /// The tests expect the agent to listen on and register this port once it is written as the
        /// PORT value; the connection point's binding is compared to it as the string "9893".
        /// </summary>
        const int Port = 9893;
        const string AgentKey = @"SOFTWARE\Zenbevel\ASPDE\Agent";

        /// <summary>
        /// Tries the condition up to 120 times, 500 ms apart (about 60 seconds), and counts a
        /// thrown exception as not yet true, so callers can probe services that are still starting;
        /// false on timeout makes the Assert.True fail with its message.
        /// </summary>
        static bool Until(Func<bool> condition) {
            for (int i = 0; i < 120; i++) {
                try { if (condition()) return true; } catch (Exception) { }
                Thread.Sleep(500);
            }
            return false;
        }

        static bool Registered() {
            return new SvcConnectionPointMgr().FindConnectionPoints("SharePointAgentSCPIdentifier").Any(p => p.svcBinding == Port.ToString());
        }

        /// <summary>
        /// Only a SocketException counts as closed; any other exception from the connect reaches
        /// the caller.
        /// </summary>
        static bool Listening() {
            try { using (new TcpClient("localhost", Port)) return true; } catch (SocketException) { return false; }
        }

        // bin/<configuration>/net48 of this project -> the agent's own folder of the same configuration
        static string AgentDir() {
            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            // Five parents up from net48: the configuration folder, bin, the test project, tests,
            // and then the root that holds the agent project.
            string root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(root, "Zenbevel.Sharepoint.Agent", "bin", bin.Parent.Name, "net48");
        }

        [Fact]
        public void ServiceStartsServesRegistersAndStops() {
            string agentDir = AgentDir();
            // A fresh name per run, so a lock file left over from an earlier run cannot yield a
            // stale pid.
            string lockFile = Path.Combine(Path.GetTempPath(), "agent-test-" + Guid.NewGuid() + ".lock");
            using (var key = Registry.LocalMachine.CreateSubKey(AgentKey)) key.SetValue("PORT", Port);
            try {
                // Without --no-daemon the process started here only starts the service and exits,
                // so its wait just bounds startup; the service's own pid comes from the lock file.
                using (var start = Process.Start(new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + agentDir + " Zenbevel.Sharepoint.Agent.exe") { UseShellExecute = false }))
                    Assert.True(start.WaitForExit(60000));
                int pid = 0;
                // The lock file may be missing or empty at first; Until treats the read error or a
                // failed parse as not yet.
                Assert.True(Until(() => int.TryParse(File.ReadAllText(lockFile).Trim(), out pid)));
                try {
                    Assert.True(Until(() => {
                        using (var provider = new ClientChannelProvider())
                        using (var logon = provider.CreateClient<ILogonService>(new WcfEndpoint(new Uri("http://localhost:" + Port + "/")))) {
                            Guid id = logon.GetProxy().StartGetSecondsToNextAliveRequest();
                            return logon.GetProxy().EndGetSecondsToNextAliveRequest(id) > 0;
                        }
                    }), "the heartbeat is answered");
                    Assert.True(Until(Registered), "the directory entry is written");
                    Assert.Contains(new SvcConnectionPointMgr().FindConnectionPoints("SharePointAgentSCPIdentifier"),
                        p => p.svcBinding == Port.ToString() && p.dnsName == System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).HostName);
                } finally {
                    // kill with no signal option sends SIGTERM, so the service can run its stop
                    // path; the check after this block expects that path to remove the entry and
                    // close the port.
                    Process.Start("kill", pid.ToString()).WaitForExit();
                }
                Assert.True(Until(() => !Registered() && !Listening()), "the entry is removed and the port closed");
            } finally {
                // The false argument means no exception when the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
            }
        }

        [Fact]
        public void ServiceThatCannotOpenItsPortEndsWithAFailureCode() {
            string lockFile = Path.Combine(Path.GetTempPath(), "agent-test-" + Guid.NewGuid() + ".lock");
            // Holding the port on loopback before the service starts is what makes its open fail.
            var busy = new TcpListener(System.Net.IPAddress.Loopback, Port);
            busy.Start();
            using (var key = Registry.LocalMachine.CreateSubKey(AgentKey)) key.SetValue("PORT", Port);
            try {
                // --no-daemon keeps the service in this process, so ExitCode is the service's own.
                using (var service = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:" + lockFile + " -d:" + AgentDir() + " Zenbevel.Sharepoint.Agent.exe") { UseShellExecute = false })) {
                    bool exited = service.WaitForExit(60000);
                    // Killed on timeout so a hung service does not outlive the test.
                    if (!exited)
                        service.Kill();
                    Assert.True(exited);
                    Assert.NotEqual(0, service.ExitCode);
                }
            } finally {
                busy.Stop();
                Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
                File.Delete(lockFile);
            }
        }
    }
}
