using System;
using System.IO;

namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// Wrapper class for accessing to stream of a file item.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Allows to get stream. Since it supports IDisposible interface it triggers close jobs when needed.
    /// </para>
    /// </remarks>
    internal class FileItemStreamImpl: FileItemStream, IDisposable
    {
        /// <summary>
        /// Shared source of streams.
        /// </summary>
        private FileItemStreamAccumulator StreamAccumulator;

        /// <summary>
        /// Farm item resolver.
        /// </summary>
        private SPFarmItemResolver ItemResolver;

        /// <summary>
        /// Constructor of stream.
        /// </summary>
        /// <param name="streamAccumulator">Shared source of streams.</param>
        /// <param name="itemResolver">Pointer to object that is used for resolving URI.</param>
        public FileItemStreamImpl(FileItemStreamAccumulator streamAccumulator, SPFarmItemResolver itemResolver)
        {
            StreamAccumulator = streamAccumulator;
            ItemResolver = itemResolver;
        }

        /// <summary>
        /// Gets data stream.
        /// </summary>
        /// <returns>Stream.</returns>
        public Stream GetStream()
        {
            return StreamAccumulator.FileStream;
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        public void Dispose()
        {
            // Disposing the wrapper also disposes the shared accumulator and resolver it was
            // given, so neither may be used afterwards.
            StreamAccumulator.Dispose();
            ItemResolver.Dispose();
        }
    }
}
