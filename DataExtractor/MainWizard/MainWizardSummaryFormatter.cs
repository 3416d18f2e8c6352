/*
 * Turns the wizard model into a read-only summary: a WPF FlowDocument holding one paragraph of
 * sections. Each section is a bold label line, one or more value lines and an empty line. Which
 * sections appear depends on how the source was found (backup or database, and for databases how
 * it was selected) and on the extraction way. The paragraph is a field filled in place, so each
 * FormatSummary call appends to the same paragraph.
 */
using System.Windows;
using System.Windows.Documents;

using DataExtractor.Properties;

namespace DataExtractor.MainWizard
{
    public class MainWizardSummaryFormatter
    {
        private MainWizardModel TheModel;
        private Paragraph TheParagraph = new Paragraph();

        public MainWizardSummaryFormatter(MainWizardModel model)
        {
            TheModel = model;
        }

        public FlowDocument FormatSummary()
        {
            AddBoldLine(Resources.MainWizardSummaryFormatterSharePointWebFrontEndText);
            AddNormalLine(TheModel.AgentUri.AbsoluteUri);
            AddLineBreak();

            // A backup source shows the backup location, the chosen point in time and the instance
            // the backup is mounted to. Every other finding way is shown as a database source.
            if (TheModel.FindingWay == MainWizardModel.DatabaseFindingWay.ByDocumentContainer)
            {
                AddBoldLine(Resources.MainWizardSummaryFormatterSourceTypeText);
                AddNormalLine(Resources.MainWizardSummaryFormatterBackupText);
                AddLineBreak();

                AddBoldLine(Resources.MainWizardSummaryFormatterSiteCollectionText);
                // The site collection line shows the Database value of OriginalFarmObjectInfo.
                AddNormalLine(TheModel.OriginalFarmObjectInfo.Database);
                AddLineBreak();

                AddBoldLine(Resources.MainWizardSummaryFormatterBackupLocationText);
                AddNormalLine(TheModel.VaultPath);
                AddLineBreak();

                AddBoldLine(Resources.MainWizardSummaryFormatterPointInTimeText);
                AddNormalLine(TheModel.SelectedBackup.CurrentCultureDateTime);
                AddLineBreak();

                AddBoldLine(Resources.MainWizardSummaryFormatterMountToText);
                AddNormalLine(TheModel.SelectedBackupInstanceInfo.Name);
                AddLineBreak();
            }
            else
            {
                AddBoldLine(Resources.MainWizardSummaryFormatterSourceTypeText);
                AddNormalLine(Resources.MainWizardSummaryFormatterDatabaseText);
                AddLineBreak();

                // When the selection way is none of the three cases below, only the source type is
                // listed.
                if (TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.FilesDB)
                {
                    AddBoldLine(Resources.MainWizardSummaryFormatterSelectedFilesText);
                    foreach (string file in TheModel.DatabaseFiles)
                    {
                        AddNormalLine(file);
                    }
                    AddLineBreak();

                    AddBoldLine(Resources.MainWizardSummaryFormatterMountToText);
                    AddNormalLine(TheModel.SelectedFilesInstanceInfo.Name);
                    AddLineBreak();
                }
                else if (TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.LocalDB)
                {
                    AddBoldLine(Resources.MainWizardSummaryFormatterSelectedLocalDatabaseText);
                    // Written as instance\database, for example Inst\Db.
                    AddNormalLine(TheModel.SelectedLocalInstanceInfo.Name + "\\" + TheModel.SelectedLocalDatabaseInfo.Name);
                    AddLineBreak();
                }
                else if (TheModel.GetDatabaseSelectionWay() == MainWizardModel.DatabaseSelectionWay.RemoteDB)
                {
                    AddBoldLine(Resources.MainWizardSummaryFormatterSelectedRemoteDatabaseText);
                    // Written as server\instance\database, for example Srv\Inst\Db.
                    AddNormalLine(TheModel.SelectedRemoteInstanceInfo.Server + "\\" + TheModel.SelectedRemoteInstanceInfo.Name + "\\" + TheModel.SelectedRemoteDatabaseInfo.Name);
                    AddLineBreak();
                }
            }

            AddBoldLine(Resources.MainWizardSummaryFormatterDocumentToRecoverText);
            foreach (ObjectToExtract obj in TheModel.ObjectsToExtract)
            {
                // Each object appears as its parent name, a backslash and the name from
                // FormatFarmObjectName.
                AddNormalLine(obj.TheParentName + "\\" + Models.Tools.FormatFarmObjectName(obj.TheFarmObject));
            }
            AddLineBreak();

            AddBoldLine(Resources.MainWizardSummaryFormatterSaveAsText);
            // Only AsIs gets the as-is text. Every other way, ToLiveSite included, is shown as
            // SharePoint format.
            AddNormalLine(TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.AsIs ?
                Resources.MainWizardSummaryFormatterSaveAsIsText : Resources.MainWizardSummaryFormatterSaveInSharepointFormatText);
            AddLineBreak();

            // Folder-based ways show the target folder. ToLiveSite shows the target site URL only
            // when a target object is set; otherwise no target section appears.
            if (TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.InSharePointFormat || TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.AsIs)
            {
                AddBoldLine(Resources.MainWizardSummaryFormatterTargetFolderText);
                AddNormalLine(TheModel.TargetFolder);
                AddLineBreak();
            }
            else if (TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.ToLiveSite && TheModel.TargetFarmObject != null)
            {
                AddBoldLine(Resources.MainWizardSummaryFormatterTargetSiteText);
                AddNormalLine(TheModel.TargetFarmObject.SiteCollectionUrl);
                AddLineBreak();
            }

            // The collection initializer adds the accumulated paragraph as the document's only
            // block.
            return new FlowDocument() { Blocks = { TheParagraph } };
        }

        /// <summary>
        /// Every label and value line ends in its own line break, so the extra AddLineBreak after
        /// each section yields the empty line between sections.
        /// </summary>
        void AddBoldLine(string text)
        {
            TheParagraph.Inlines.Add(new Bold(new Run(text)));
            AddLineBreak();
        }

        void AddNormalLine(string text)
        {
            TheParagraph.Inlines.Add(new Run(text));
            AddLineBreak();
        }

        void AddLineBreak()
        {
            TheParagraph.Inlines.Add(new LineBreak());
        }
    }
}
