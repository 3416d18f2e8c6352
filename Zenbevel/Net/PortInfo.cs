using System.Net.NetworkInformation;

namespace Zenbevel.Net
{
    /// <summary>
    /// This class provides TCP connection informtion from TcpIpProtocol
    /// </summary>
    public static class PortInfo
    {
        /// <summary>
        /// Checks whether port is in use
        /// </summary>
        /// <param name="port">port number to check</param>
        /// <returns>true if tcp port is in use and false otherwise</returns>
        public static bool IsInUse(int port)
        {
            // Only established TCP connections are examined, not listeners waiting on a port.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            // Get active tcp connections
            TcpConnectionInformation[] connections = ipGlobalProperties.GetActiveTcpConnections();

            foreach (TcpConnectionInformation connection in connections)
            {
                // Only the local end is compared, so a port used just as a remote port on this
                // machine does not count as in use.
                if (connection.LocalEndPoint.Port == port)
                {
                    return true;
                }
            }
            // Also returned when there are no active connections at all.
            return false;
        }
    }
}
