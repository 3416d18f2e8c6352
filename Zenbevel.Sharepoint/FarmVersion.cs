namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// Provides an access to Sharepoint farm version.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The version of Sharepoint farm consists of four parts: 
    /// Major, Minor, Build and Revision. 
    /// </para>
    /// </remarks>
    public class FarmVersion
    {
        /// <summary>
        /// Number of the farm build.
        /// </summary>
        public int Build { get; set; }

        /// <summary>
        /// Number of the farm major version.
        /// </summary>
        public int Major { get; set; }

        /// <summary>
        /// Number of the farm major revision.
        /// </summary>
        public short MajorRevision { get; set; }

        /// <summary>
        /// Number of the farm minor version.
        /// </summary>
        public int Minor { get; set; }

        /// <summary>
        /// Number of the farm minor revision.
        /// </summary>
        public short MinorRevision { get; set; }

        /// <summary>
        /// Number of the farm build revision.
        /// </summary>
        public int Revision { get; set; }
    }
}
