/*
 * Lets an export target supply extra export objects, given the exporter and the current list.
 */
using System.Collections.Generic;
using Zenbevel.Sharepoint.Client;

namespace DataExtractor.MainWizard
{
	public interface TrueExportTarget
	{
		List<ExportObject> GetAdditionalExportObjects(SiteCollectionExporter exporter, List<ExportObject> exportObjects);
	}
}
