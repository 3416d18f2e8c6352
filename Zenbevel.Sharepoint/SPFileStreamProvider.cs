/*
 * Supplies the content stream of a single farm item to the consumer given to the constructor. Only
 * attachments and document library versions have content; visiting any other item type throws an
 * ApplicationException. Each stream is opened, checked by reading one byte and rewinding, and then
 * passed on. If opening or checking fails, the error is traced, any opened stream is disposed, and
 * the consumer receives null instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Zenbevel.Sharepoint
{
	sealed class SPFileStreamProvider : SPFarmVisitor, IDisposable
	{
		static readonly TraceSource Tracer = new TraceSource("Zenbevel.Sharepoint.SPFileStreamProvider");

		SPFarmVisitorAction StreamConsumer;

		public SPFileStreamProvider(SPFarmVisitorAction streamConsumer)
		{
			this.StreamConsumer = streamConsumer;
		}

		public void Visit(SPFarm item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPFarm doesn't contain file stream directly.");
		}

		public void Visit(SPWebService item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPWebService doesn't contain file stream directly.");
		}

		public void Visit(SPWebApplication item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPWebApplication doesn't contain file stream directly.");
		}

		public void Visit(SPContentDatabase item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPContentDatabase doesn't contain file stream directly.");
		}

		public void Visit(SPSite item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPSite doesn't contain file stream directly.");
		}

		public void Visit(SPWeb item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPWeb doesn't contain file stream directly.");
		}

		public void Visit(SPList item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPList doesn't contain file stream directly.");
		}

		public void Visit(SPListItem item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPListItem doesn't contain file stream directly.");
		}
		
		public void Visit(SPAttachement item, FarmItemUri uri)
		{
			Stream itemStream = null;
			try
			{
				// SkipVirusScan opens the attachment file without running the server's virus scan
				// on it.
				itemStream = item.AttachementFile.OpenBinaryStream(SPOpenBinaryOptions.SkipVirusScan);
				CheckStreamIsReadable(itemStream);
			}
			catch (Exception ex)
			{
				Tracer.TraceEvent(TraceEventType.Error, 0, "Cannot read stream of attachment '{0}':\n{1}", item.AttachementListItem.Url, ex.ToString());
				if (itemStream != null)
				{
					itemStream.Dispose();
				}
				itemStream = null;
			}

			// Reached whether or not the stream opened, so the consumer gets either a readable
			// stream positioned at its start or null.
			StreamConsumer.Process(itemStream);
		}

		public void Visit(SPDocumentLibrary item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPDocumentLibrary doesn't contain file stream directly.");
		}

		public void Visit(SPDocumentLibraryFolder item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPDocumentLibraryFolder doesn't contain file stream directly.");
		}

		public void Visit(SPDocumentLibraryItem item, FarmItemUri uri)
		{
			throw new ApplicationException("The farm item SPDocumentLibraryItem doesn't contain file stream directly.");
		}

		public void Visit(SPDocumentLibraryItemVersion item, FarmItemUri uri)
		{
			Stream itemStream = null;
			try
			{
				var file = item.Version.ListItem.File;
				// A version whose ID equals the file's current UI version is read from the live
				// file.
				if (file.UIVersion == item.Version.VersionId)
				{
					itemStream = file.OpenBinaryStream();
				}

				var fileVersion = file.Versions.GetVersionFromID(item.Version.VersionId);
				if (itemStream == null && fileVersion != null)
				{
					// OpenBinaryStream is looked up by reflection on the version's runtime type,
					// so the same code runs whether or not that type offers it. Without it, the
					// whole version is loaded into a MemoryStream from OpenBinary.
					MethodInfo method = fileVersion.GetType().GetMethod("OpenBinaryStream");
					if (method != null)
					{
						itemStream = (Stream)method.Invoke(fileVersion, null);
					}
					else
					{
						itemStream = new MemoryStream(fileVersion.OpenBinary());
					}
				}

				// If neither branch produced a stream, this check fails on the null reference, and
				// the catch below sends null to the consumer.
				CheckStreamIsReadable(itemStream);
			}
			catch (Exception ex)
			{
				Tracer.TraceEvent(TraceEventType.Error, 0, "Cannot read stream of document item '{0}' version '{1}':\n{2}", item.Version.ListItem.Url, item.Version.VersionLabel, ex.ToString());
				if (itemStream != null)
				{
					itemStream.Dispose();
				}
				itemStream = null;
			}

			StreamConsumer.Process(itemStream);
		}


		/// <summary>
		/// Reading one byte and seeking back to the start makes an unreadable or unseekable stream
		/// fail here, inside the caller's try. A good stream is left at its beginning for the
		/// consumer.
		/// </summary>
		void CheckStreamIsReadable(Stream stream)
		{
			stream.ReadByte();
			stream.Seek(0, SeekOrigin.Begin);
		}

		public void Dispose()
		{
		}

	}
}
