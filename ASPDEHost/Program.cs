/*
 * Console entry point that hosts the agent services at the URI given as the single argument and
 * tells the parent farm host at the same scheme, host and port that hosting is ready. It then
 * blocks until client heartbeats stop, and returning from Main ends the process.
 */
namespace Zenbevel.Sharepoint.Agent
{
    using System;
    using Zenbevel.Sharepoint.Agent;
    using Zenbevel.Sharepoint.Wcf;
    using Zenbevel.Wcf;

    class Program
    {
        static void Main(string[] args)
        {
            var uri = GetHostingUri(args);
            Console.WriteLine("Trying open host At '{0}'. Please wait...", uri.AbsoluteUri);
            var lifeTimeController = new HostLifeTimeController(AgentServicesHost.GetHeartbeatSeconds());
            // Subscribing before the host opens means heartbeats that arrive during startup
            // already reach the controller.
            AgentServicesHost.ClientHeartbeatEvent += lifeTimeController.OnHeartbeat;
            var host = new MultiServiceHost<AgentServicesHost>(uri);
            host.Open();
            // Runs only after Open, so the parent is told the endpoint is ready once it can accept
            // calls.
            NotifyHostOpened(uri, GetParentHost(uri));
            Console.WriteLine("Hosting on '{0}' opened.", uri.AbsoluteUri);
            lifeTimeController.WaitUntilHostInUse();
        }

        static void NotifyHostOpened(Uri selfHostEndpoint, Uri parentEndpoint)
        {
            using (var channelProvider = new ClientChannelProvider())
            using (var farmClient = channelProvider.CreateClient<IFarmHostsService>(parentEndpoint))
                farmClient.GetProxy().HostingReady(selfHostEndpoint.AbsoluteUri);
        }

        static Uri GetHostingUri(string[] args)
        {
            // Exactly one argument is required, and it must be an absolute URI.
            if (args.Length != 1)
                throw new InvalidArgumentException("Invalid argument count");
            var uriString = args[0];
            Uri value;
            if (!Uri.TryCreate(uriString, UriKind.Absolute, out value))
                throw new InvalidArgumentException(string.Format("Invalid Uri: '{0}'", uriString));
            return value;
        }

        static Uri GetParentHost(Uri endpoint)
        {
            return new Uri(endpoint.Scheme + "://" + endpoint.Host + ":" + endpoint.Port + "/");
        }
    }
}
