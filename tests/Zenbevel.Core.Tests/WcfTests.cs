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
        public void Fail() { throw new FailedToInitializeLocalFarm("no farm", new InvalidOperationException("inner")); }
        public Stream GetData(int length) { return new MemoryStream(new byte[length]); }
    }

    public class WcfTests
    {
        [Fact]
        public void ServiceHostedByContractAnswersClientsAndRaisesItsExceptions() {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var baseAddress = new Uri("http://localhost:" + port);
            var host = new MultiServiceHost<TestService>(baseAddress);
            host.Open();
            try {
                using (var provider = new ClientChannelProvider()) {
                    var endpoint = new WcfEndpoint(baseAddress, new NetworkCredential("bob", "pw", "corp"));
                    using (var echo = provider.CreateClient<IEcho>(endpoint)) {
                        Assert.Equal("echo:hi", echo.GetProxy().Echo("hi"));
                        var e = Assert.Throws<FailedToInitializeLocalFarm>(() => echo.GetProxy().Fail());
                        Assert.Equal("no farm", e.Message);
                        Assert.IsType<InvalidOperationException>(e.InnerException);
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
    }
}
