/*
 * Pairs an attachment's item, path and length with the stream carrying its content.
 */
using System.IO;
using Zenbevel.Sharepoint.Client;

namespace DataExtractor.MainWizard
{
	internal struct Attachment
	{
		public AttachmentInfo Info;
		public Stream Stream;
	}

	internal struct AttachmentInfo
	{
		public FarmObject Item;
		public string Path;
		public long Length;
	}
}
