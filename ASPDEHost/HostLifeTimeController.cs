/*
 * Keeps the host process alive while client heartbeats keep arriving. OnHeartbeat signals an
 * auto-reset event, and WaitUntilHostInUse blocks until one whole wait window passes without a
 * signal.
 */
namespace Zenbevel.Sharepoint.Agent
{
    using System.Threading;
    using Zenbevel.Sharepoint.Wcf;

    class HostLifeTimeController
    {
        public AutoResetEvent HeartbeatEvent;
        int HeartbeatSeconds;

        public HostLifeTimeController(int heartbeatSeconds)
        {
            HeartbeatEvent = new AutoResetEvent(false);
            HeartbeatSeconds = heartbeatSeconds;
        }

        public HostLifeTimeController()
        {
            HeartbeatEvent = new AutoResetEvent(false);
        }

        public void OnHeartbeat(object sender)
        {
            HeartbeatEvent.Set();
        }

        public void WaitUntilHostInUse()
        {
            bool heartbeatReceived;
            do
            {
                // The window is five heartbeat intervals, e.g. 10 seconds gives 50000 ms; with the
                // parameterless constructor HeartbeatSeconds is 0, so the wait returns at once
                // unless a signal is already pending.
                heartbeatReceived = HeartbeatEvent.WaitOne(HeartbeatSeconds * 5 * 1000);
            }
            while (heartbeatReceived);
        }
    }

}
