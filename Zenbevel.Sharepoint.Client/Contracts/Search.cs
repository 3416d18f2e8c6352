using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Zenbevel.Sharepoint.Client
{
    public interface SearchTask : IDisposable
    {
        List<SearchResult> ReadResults(Int32 count, TimeSpan quantum);
    }

    public interface StreamSearchTask : IDisposable
    {
        StreamSearchChannel CreateChannel();
    }

    public interface StreamSearchChannel : IDisposable
    {
        StreamSearchResult ReadNext();
    }

    public interface AttachementsDownloader : IDisposable
    {
        AttachementStream GetFileStream(AttachementStreamRequest attachementObject);
    }

    /// <summary>
    /// A data contract in result lists and the headers of the streamed StreamSearchResult.
    /// </summary>
    [DataContract]
    [MessageContract]
    public class SearchResult
    {
        [DataMember, MessageHeader] public FarmObject Item;
        [DataMember, MessageHeader] public long Length;
    }

    /// <summary>
    /// A null Item marks the end of the search; a Length of -1 means the item has no stream.
    /// </summary>
    [MessageContract]
    public class StreamSearchResult : SearchResult, IDisposable
    {
        // Empty rather than null, so the end-of-search result still has a body to stream.
        [MessageBodyMember] public Stream Stream = Stream.Null;

        public void Dispose()
        {
            if (Stream != null)
                Stream.Dispose();
        }
    }

    [MessageContract]
    public class AttachementStream
    {
        [MessageHeader] public long Length;
        [MessageBodyMember] public Stream Stream;
    }

    [MessageContract]
    public class AttachementStreamRequest
    {
        [MessageBodyMember] public Guid FarmID;
        [MessageBodyMember] public FarmObject FileObject;
    }

    [MessageContract]
    public class NextAttachmentStreamRequest
    {
        [MessageBodyMember] public Guid FarmID;
        [MessageBodyMember] public Guid SearchSessionID;
    }

    /// <summary>
    /// The streamed contract takes message contracts only, so the ID travels wrapped.
    /// </summary>
    [MessageContract]
    public class AsyncOperationID
    {
        [MessageBodyMember] public Guid OperationID;
    }
}
