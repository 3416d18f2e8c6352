/*
 * Checks the WCF helpers end to end. One TestService implements a buffered echo contract whose
 * Fail throws and a streamed data contract, and a MultiServiceHost serves both at the base address
 * of a free loopback port. The first test checks answers, an exception rebuilt on the client with
 * its type, message and inner type, a reused client after a fault, and a stream larger than 64 KB.
 * The second test checks that ClientChannelProvider clients stay usable while other clients of the
 * same provider, or other providers, are disposed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Xunit;
using Zenbevel.Exceptions.Agent;
using Zenbevel.Wcf;

namespace Zenbevel.Core.Tests
{
    /// <summary>
    /// The two contracts use different transfer modes, so one host serves buffered and streamed
    /// calls side by side.
    /// </summary>
    [ServiceContract, ServiceContractBinding(TransferMode.Buffered)]
    public interface IEcho
    {
        [OperationContract] string Echo(string text);
        [OperationContract] void Fail();
    }

    [ServiceContract(Namespace = "http://example.test/services/IDataService"), ServiceContractBinding(TransferMode.Streamed)]
    public interface IData
    {
        [OperationContract] Stream GetData(int length);
    }

    [ImplementsServiceContract(typeof(IEcho)), ImplementsServiceContract(typeof(IData)), ServiceLogging]
    public class TestService : IEcho, IData
    {
        public string Echo(string text) { return "echo:" + text; }
        /// <summary>
        /// The client is expected to get the same exception type and message, with an
        /// InvalidOperationException as the inner exception.
        /// </summary>
        public void Fail() { throw new FailedToInitializeLocalFarm("no farm", new InvalidOperationException("inner")); }
        public Stream GetData(int length) { return new MemoryStream(new byte[length]); }
    }

    public class WcfTests
    {
        /// <summary>A loopback port that no listener holds now.</summary>
        static int FreePort() {
            // Port 0 lets the system choose the port; the listener is stopped before returning, so
            // the port is only free at that moment.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ServiceHostedByContractAnswersClientsAndRaisesItsExceptions() {
            int port = FreePort();
            var baseAddress = new Uri("http://localhost:" + port);
            // Opened before the try, so the finally block closes only a host that opened.
            var host = new MultiServiceHost<TestService>(baseAddress);
            host.Open();
            try {
                using (var provider = new ClientChannelProvider()) {
                    // Only the echo client gets credentials; the data client below is made from
                    // the bare address.
                    var endpoint = new WcfEndpoint(baseAddress, new NetworkCredential("bob", "pw", "corp"));
                    using (var echo = provider.CreateClient<IEcho>(endpoint)) {
                        Assert.Equal("echo:hi", echo.GetProxy().Echo("hi"));
                        var e = Assert.Throws<FailedToInitializeLocalFarm>(() => echo.GetProxy().Fail());
                        Assert.Equal("no farm", e.Message);
                        Assert.IsType<InvalidOperationException>(e.InnerException);
                        // A call after the fault shows the fault left the client usable.
                        Assert.Equal("echo:again", echo.GetProxy().Echo("again"));
                    }
                    // more than the default 64 KB message limit
                    using (var data = provider.CreateClient<IData>(baseAddress))
                    using (var stream = data.GetProxy().GetData(300000))
                        Assert.Equal(300000, new BinaryReader(stream).ReadBytes(400000).Length);
                }
            } finally {
                host.Close();
            }
        }

        [Fact]
        public void ClientsInUseOutliveLaterRequestsAndOtherProviders() {
            int port = FreePort();
            var baseAddress = new Uri("http://localhost:" + port);
            var host = new MultiServiceHost<TestService>(baseAddress);
            host.Open();
            try {
                using (var provider = new ClientChannelProvider())
                using (var first = provider.CreateClient<IEcho>(baseAddress)) {
                    // a second request without credentials reuses the factory of the first
                    using (var second = provider.CreateClient<IEcho>(baseAddress))
                        Assert.Equal("echo:second", second.GetProxy().Echo("second"));
                    // Disposing the second client left the factory it shared with the first one
                    // open.
                    Assert.Equal("echo:first", first.GetProxy().Echo("first"));
                    // disposing another provider leaves this one's factories open
                    using (var other = new ClientChannelProvider())
                    using (var echo = other.CreateClient<IEcho>(baseAddress))
                        Assert.Equal("echo:other", echo.GetProxy().Echo("other"));
                    Assert.Equal("echo:again", first.GetProxy().Echo("again"));
                }
            } finally {
                host.Close();
            }
        }
    }
}
