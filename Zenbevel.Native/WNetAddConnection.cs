using System;
using System.ComponentModel;

namespace Zenbevel.Native
{
    /// <summary>
    /// Connects to the share that holds remoteName with the given account until Dispose. A refused
    /// connection throws Win32Exception.
    /// </summary>
    public class WNetAddConnection : IDisposable
    {
        private readonly string RemoteName;

        public WNetAddConnection(string remoteName, string domain, string user, string password)
        {
            // \\server\share\folder connects \\server\share.
            string[] parts = remoteName.TrimStart('\\').Split('\\');
            RemoteName = parts.Length > 1 ? @"\\" + parts[0] + @"\" + parts[1] : remoteName;
            var resource = new NativeMethods.NETRESOURCE { dwType = NativeMethods.RESOURCETYPE_DISK, lpRemoteName = RemoteName };
            int result = NativeMethods.WNetAddConnection2(ref resource, password, string.IsNullOrEmpty(domain) ? user : domain + @"\" + user, 0);
            if (result != 0)
                throw new Win32Exception(result);
        }

        public void Dispose()
        {
            NativeMethods.WNetCancelConnection2(RemoteName, 0, true);
        }
    }
}
