using System;
using System.Collections.Generic;
using Zenbevel.Sharepoint.Client;
using System.IO;
using Zenbevel.Sharepoint;

namespace Zenbevel.Sharepoint.Client
{
    /// <summary>
    /// Serves file streams from the farm browser; every stream handed out stays open until this
    /// downloader is disposed.
    /// </summary>
    public class LocalAttachementsDownloader : AttachementsDownloader, IDisposable
    {
        private Zenbevel.Sharepoint.FarmBrowser FarmBrowser;

        private List<IDisposable> ObjectsToDispose = new List<IDisposable>();

        public LocalAttachementsDownloader(Zenbevel.Sharepoint.FarmBrowser browser)
        {
            FarmBrowser = browser;
        }

        public AttachementStream GetFileStream(AttachementStreamRequest attachementObject)
        {
            var objectUri = FarmObjectConverter.GetFarmItemUri(attachementObject.FileObject.ObjectUri);
            var fileItemStream = FarmBrowser.GetFileItemStream(objectUri);

            // Locked because several requests may run at once; the item stream is kept so Dispose
            // can release it after the caller has finished reading, or when reading it fails.
            lock (ObjectsToDispose)
                ObjectsToDispose.Add(fileItemStream);

            AttachementStream result = new AttachementStream();
            // The stream is read before its length so that a missing stream fails with a clear
            // message instead of a null reference.
            result.Stream = fileItemStream.GetStream();
            if (result.Stream == null)
                throw new ApplicationException("Cannot resolve farm item file stream.");
            result.Length = result.Stream.Length;

            return result;
        }

        public void Dispose()
        {
            foreach (var item in ObjectsToDispose)
                item.Dispose();
        }
    }
}
