/*
 * Holds the catalog data types and the parser that turns acrocmd's XML logs into them. Each Parse
 * method loads the log through GetXmlDocument and checks that the root element names the expected
 * operation. Only then does it build a result from the log's options, the error chain under
 * output_data and the operation's list rows. A log with some other root gives null, not an error.
 * A missing or empty log, or text that fails to load as XML, throws from GetXmlDocument.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zenbevel.CommandLine
{
    /// <summary>
    /// A catalog tree node. Name and Guid come from a get_node_children row; CatalogNodeProvider
    /// fills in ArchiveLocation and Projection so the node can be queried again.
    /// </summary>
    public class CatalogNode
    {
        public string Name = String.Empty;
        public string Guid = String.Empty;
        public string ArchiveLocation = String.Empty;
        public string Projection = String.Empty;
    }

    /// <summary>
    /// One backup of a catalog node. SqlDatabaseMounter sends Location, Archive, BackupID and
    /// BackupItem to the mount command. CatalogNodeBackupsProvider sets Node and overwrites
    /// Location after parsing.
    /// </summary>
    public class CatalogNodeBackup
    {
        public CatalogNode Node;
        /// <summary>
        /// Keeps its default value when the log's date text does not parse; CurrentCultureDateTime
        /// then holds the raw text.
        /// </summary>
        public DateTime DateTime;
        public string CurrentCultureDateTime = String.Empty;
        public string Location = String.Empty;
        public string Archive = String.Empty;
        public string BackupID = String.Empty;
        public string BackupItem = String.Empty;
    }

    internal class GetNodeBackupsResult : AcrocmdResult
    {
        public Dictionary<string, AcrocmdResultOption> Options;
        /// <summary>
        /// Stays null when output_data has no list element, and is empty when the list has no
        /// node_property rows.
        /// </summary>
        public List<CatalogNodeBackup> NodeBackupList;
        public AcrocmdError Error;
    }

    internal class GetNodeChildrenResult : AcrocmdResult
    {
        public Dictionary<string, AcrocmdResultOption> Options;
        /// <summary>
        /// Stays null when output_data has no list element, and is empty when the list has no
        /// node_children rows.
        /// </summary>
        public List<CatalogNode> NodeChildrenList;
        public AcrocmdError Error;
    }

    /// <summary>
    /// Class is used for parsing acrocmd log and gathering all info from the resulting xml
    /// </summary>
    internal class AcrocmdLogParser
    {
        /// <summary>
        /// Each node_children element under output_data/list becomes a CatalogNode with only Name
        /// and Guid set.
        /// </summary>
        public GetNodeChildrenResult ParseGetNodeChildren(string logFile)
        {
            GetNodeChildrenResult result = null;

            System.Xml.XmlDocument xmlDoc = GetXmlDocument(logFile);
            // A bare name selected from the document matches only the root element, so a log with
            // a different root returns null.
            System.Xml.XmlNode xmlNodeOperation = xmlDoc.SelectSingleNode("get_node_children");
            if (xmlNodeOperation != null)
            {
                result = new GetNodeChildrenResult();

                result.Options = ParseOptions(xmlDoc);

                // Only the first error element directly under output_data is read. If output_data
                // is missing, ParseError is given null and throws.
                result.Error = ParseError(xmlDoc.SelectSingleNode("get_node_children/output_data"), "error");

                System.Xml.XmlNode listData = xmlDoc.SelectSingleNode("get_node_children/output_data/list");
                System.Xml.XmlNodeList nodeChildrenList = listData != null ? listData.SelectNodes("node_children") : null;

                if (nodeChildrenList != null)
                {
                    result.NodeChildrenList = new List<CatalogNode>();
                    foreach (System.Xml.XmlNode nodeChild in nodeChildrenList)
                    {
                        CatalogNode item = new CatalogNode();

                        // Each row needs name and guid children; when one is missing,
                        // SelectSingleNode returns null and reading InnerText throws a
                        // NullReferenceException.
                        item.Name = nodeChild.SelectSingleNode("name").InnerText.Trim();
                        item.Guid = nodeChild.SelectSingleNode("guid").InnerText.Trim();

                        result.NodeChildrenList.Add(item);
                    }
                }
            }

            return result;
        }

        public GetNodeBackupsResult ParseGetNodeBackups(string logFile)
        {
            GetNodeBackupsResult result = null;

            System.Xml.XmlDocument xmlDoc = GetXmlDocument(logFile);
            System.Xml.XmlNode xmlNodeOperation = xmlDoc.SelectSingleNode("get_node_backups");
            if (xmlNodeOperation != null)
            {
                result = new GetNodeBackupsResult();

                result.Options = ParseOptions(xmlDoc);

                result.Error = ParseError(xmlDoc.SelectSingleNode("get_node_backups/output_data"), "error");

                System.Xml.XmlNode listData = xmlDoc.SelectSingleNode("get_node_backups/output_data/list");
                // Each node_property row becomes one backup, in log order.
                System.Xml.XmlNodeList nodePropertyList = listData != null ? listData.SelectNodes("node_property") : null;

                if (nodePropertyList != null)
                {
                    result.NodeBackupList = new List<CatalogNodeBackup>();
                    foreach (System.Xml.XmlNode node in nodePropertyList)
                    {
                        CatalogNodeBackup item = new CatalogNodeBackup();

                        item.CurrentCultureDateTime = node.SelectSingleNode("date").InnerText.Trim();
                        DateTime datetime;
                        // Only the exact two-digit day.month.year 24-hour pattern is accepted,
                        // read with the invariant culture. When it parses, the text is replaced by
                        // the parsed value formatted in the current culture; when it does not, the
                        // raw text stays.
                        if (System.DateTime.TryParseExact(item.CurrentCultureDateTime, "dd.MM.yyyy HH:mm:ss",
                            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out datetime))
                        {
                            item.DateTime = datetime;
                            item.CurrentCultureDateTime = item.DateTime.ToString();
                        }
                        // These four children are required like date; a row missing one throws.
                        // Their text is copied after trimming.
                        item.Location = node.SelectSingleNode("location").InnerText.Trim();
                        item.Archive = node.SelectSingleNode("archive").InnerText.Trim();
                        item.BackupID = node.SelectSingleNode("backup").InnerText.Trim();
                        item.BackupItem = node.SelectSingleNode("item").InnerText.Trim();

                        result.NodeBackupList.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the row elements under mount_mssql_database/output_data/list into source and
        /// target item pairs.
        /// </summary>
        public MountDatabaseResult ParseMountDatabase(string logFile)
        {
            MountDatabaseResult result = null;

            System.Xml.XmlDocument xmlDoc = GetXmlDocument(logFile);
            System.Xml.XmlNode xmlNodeOperation = xmlDoc.SelectSingleNode("mount_mssql_database");
            if (xmlNodeOperation != null)
            {
                result = new MountDatabaseResult();

                result.Options = ParseOptions(xmlDoc);

                result.Error = ParseError(xmlDoc.SelectSingleNode("mount_mssql_database/output_data"), "error");

                System.Xml.XmlNode listData = xmlDoc.SelectSingleNode("mount_mssql_database/output_data/list");
                System.Xml.XmlNodeList dataRowList = listData != null ? listData.SelectNodes("row") : null;

                if (dataRowList != null)
                {
                    result.MountedItems = new List<MountedDatabaseItem>();
                    foreach (System.Xml.XmlNode dataRow in dataRowList)
                    {
                        System.Xml.XmlNode sourceDatabaseItem = dataRow.SelectSingleNode("source_database");
                        System.Xml.XmlNode targetDatabaseItem = dataRow.SelectSingleNode("target_database");

                        // A row missing either element is skipped instead of failing, so
                        // MountedItems can end up empty even when rows exist.
                        if (sourceDatabaseItem != null && targetDatabaseItem != null)
                        {
                            MountedDatabaseItem item = new MountedDatabaseItem();

                            item.SourceDatabaseItem = sourceDatabaseItem.InnerText.Trim();
                            item.TargetDatabaseItem = targetDatabaseItem.InnerText.Trim();

                            result.MountedItems.Add(item);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The unmount log has no list, so only the options and the error are read.
        /// </summary>
        public UmountDatabaseResult ParseUmountDatabase(string logFile)
        {
            UmountDatabaseResult result = null;

            System.Xml.XmlDocument xmlDoc = GetXmlDocument(logFile);
            System.Xml.XmlNode xmlNodeOperation = xmlDoc.SelectSingleNode("umount_mssql_database");
            if (xmlNodeOperation != null)
            {
                result = new UmountDatabaseResult();

                result.Options = ParseOptions(xmlDoc);

                result.Error = ParseError(xmlDoc.SelectSingleNode("umount_mssql_database/output_data"), "error");
            }

            return result;
        }

        /// <summary>
        /// Reads the errorTag child of the given node; message, code and line_tag are required,
        /// while fields is optional and each field needs name and value. A cause child inside that
        /// error is then parsed the same way, so nested cause elements become a Suberror chain.
        /// </summary>
        private AcrocmdError ParseError(System.Xml.XmlNode listData, string errorTag)
        {
            AcrocmdError result = null;

            System.Xml.XmlNode node = listData.SelectSingleNode(errorTag);
            if (node != null)
            {
                result = new AcrocmdError();

                result.Message = node.SelectSingleNode("message").InnerText.Trim();
                result.Code = node.SelectSingleNode("code").InnerText.Trim();
                result.LineTag = node.SelectSingleNode("line_tag").InnerText.Trim();

                System.Xml.XmlNode fldTag = node.SelectSingleNode("fields");
                if (fldTag != null)
                {
                    result.ErrorDetails = new List<ErrorDetail>();
                    System.Xml.XmlNodeList fldTags = fldTag.SelectNodes("field");
                    if (fldTags != null)
                    {
                        foreach (System.Xml.XmlNode errField in fldTags)
                        {
                            ErrorDetail errorDetail = new ErrorDetail();
                            errorDetail.Name = errField.SelectSingleNode("name").InnerText.Trim();
                            errorDetail.Value = errField.SelectSingleNode("value").InnerText.Trim();
                            result.ErrorDetails.Add(errorDetail);
                        }
                    }
                }

                // Recursion ends at the first error element with no cause child.
                AcrocmdError subError = ParseError(node, "cause");
                if (subError != null)
                {
                    result.Suberror = subError;
                }
            }

            return result;
        }

        private Dictionary<string, AcrocmdResultOption> ParseOptions(System.Xml.XmlDocument xmlDoc)
        {
            Dictionary<string, AcrocmdResultOption> result = null;

            // GetElementsByTagName searches the whole tree, so option elements at any depth are
            // gathered; with none found the result is an empty dictionary, not null.
            System.Xml.XmlNodeList optionNodes = xmlDoc.GetElementsByTagName("option");
            if (optionNodes != null)
            {
                result = new Dictionary<string, AcrocmdResultOption>();
                foreach (System.Xml.XmlNode node in optionNodes)
                {
                    AcrocmdResultOption item = new AcrocmdResultOption();

                    item.OptionName = node.SelectSingleNode("name").InnerText.Trim();
                    System.Xml.XmlNode valuesNode = node.SelectSingleNode("values");
                    // An option without a values element keeps an empty Values list.
                    System.Xml.XmlNodeList valueOption = valuesNode != null ? valuesNode.SelectNodes("value") : null;
                    if (valueOption != null)
                    {
                        foreach (System.Xml.XmlNode valueNode in valueOption)
                        {
                            item.Values.Add(valueNode.InnerText.Trim());
                        }
                    }

                    // Indexer assignment means a repeated option name keeps its last occurrence
                    // instead of throwing as Add would.
                    result[item.OptionName] = item;
                }
            }
            return result;
        }

        /// <summary>
        /// Creates Xml document from log text. It contains normalization to eliminate of bad symbols in the log.
        /// </summary>
        /// <param name="logFile">Path for the file</param>
        /// <returns>Xml document instance loaded from the log of Acrocmd</returns>
        /// <exception cref="ApplicationException">File of log does not exist or exists but empty.</exception>
        public System.Xml.XmlDocument GetXmlDocument(string logFile)
        {
            if (!System.IO.File.Exists(logFile))
            {
                throw new ApplicationException("Acrocmd log file does not exist.");
            }
            if (new System.IO.FileInfo(logFile).Length == 0)
            {
                throw new ApplicationException("Acrocmd log file exist but empty.");
            }

            string log = "";
            using (System.IO.StreamReader streamReader = new System.IO.StreamReader(logFile))
            {
                // The StreamReader decodes the file as UTF-8 unless a byte order mark names
                // another encoding; the byte variants below are decoded as UTF-8 to match that
                // text.
                log = streamReader.ReadToEnd();
            }

            // Rewrites the tag variants before loading, so ParseMountDatabase finds
            // source_database and target_database whichever variant the log used.
            log = Workaround5237(log);

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // A null XmlResolver stops LoadXml from fetching external resources, such as a DTD the
            // log refers to.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(log);
            }
            catch (Exception e)
            {
                // Any load failure is rethrown as a log-file exception built from the log path and
                // the failure.
                throw new Exceptions.CommandLine.LoadXmlAcrocmdLogFileException(logFile, e);
            }
            return xmlDoc;
        }

        /// <summary>
        /// Replaces every occurrence of each variant, decoded as UTF-8, with the matching tag name
        /// using an ordinal string Replace. Matches anywhere in the text are replaced, in element
        /// content as well as in tag names.
        /// </summary>
        private string Workaround5237(string line)
        {
            var sourceTagName = "source_database";
            var targetTagName = "target_database";

            var sourceVariants = new List<byte[]>
                {
                    { new byte[] { 98, 97, 115, 101, 95, 100, 101, 95, 100, 111, 110, 110, 233, 101, 115, 95, 115, 111, 117, 114, 99, 101 } },
                    { new byte[] { 113, 117, 101, 108, 108, 100, 97, 116, 101, 110, 98, 97, 110, 107 } }
                };

            var targetVariants = new List<byte[]>
                {
                    { new byte[] { 98, 97, 115, 101, 95, 100, 101, 95, 100, 111, 110, 110, 233, 101, 115, 95, 99, 105, 98, 108, 101 } },
                    { new byte[] { 122, 105, 101, 108, 100, 97, 116, 101, 110, 98, 97, 110, 107 } }
                };

            foreach (var sv in sourceVariants)
            {
                string ssv = System.Text.Encoding.UTF8.GetString(sv);
                line = line.Replace(ssv, sourceTagName);
            }
            foreach (var tv in targetVariants)
            {
                string stv = System.Text.Encoding.UTF8.GetString(tv);
                line = line.Replace(stv, targetTagName);
            }
            return line;
        }
    }
}
