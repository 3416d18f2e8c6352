using System;
using System.Collections;
using System.Xml;

using Zenbevel.Sharepoint;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;

namespace Zenbevel.Sharepoint.Deployment
{
    /// <summary>
    /// Special SPWeb update garantee class 
    /// </summary>
    /// <remarks>  
    /// Wraps opening and closing of SPWeb updates with try  
    /// finally block.  
    /// </remarks>  
    internal class UnsafeUpdatesGuard : IDisposable
    {
        /// <summary>
        /// Sharepoint web item.
        /// </summary>
        private SPWeb Web;

        /// <summary>
        /// Shows whether it allows unsafe updates.
        /// </summary>
        private Boolean AllowUnsafeUpdates;

        /// <summary>
        /// Constructor of guard.
        /// </summary>
        /// <param name="web">Sharepoint web item.</param>
        public UnsafeUpdatesGuard(SPWeb web)
        {
            Web = web;
            // The previous setting is saved so Dispose can restore it after the changes.
            AllowUnsafeUpdates = Web.AllowUnsafeUpdates;
            Web.AllowUnsafeUpdates = true;
        }

        /// <summary>
        /// Reverts SPWeb updating properties to initial.
        /// </summary>
        public void Dispose()
        {
            // The web is updated before the flag is restored, so pending changes are saved while
            // unsafe updates are still allowed; the flag is restored even if the update throws.
            try
            {
                Web.Update();
            }
            finally
            {
                Web.AllowUnsafeUpdates = AllowUnsafeUpdates;
            }
        }
    }

    /// <summary>
    /// Deployment package file reader.
    /// </summary>
    internal class DeploymentPackageFileReader
    {
        /// <summary>
        /// Name of deployment package file.
        /// </summary>
        private String DeploymentPackageFile = String.Empty;

        /// <summary>
        /// Constructor of the deployment package file reder.
        /// </summary>
        /// <param name="deploymentPackageFile">Name of deployment package file.</param>
        public DeploymentPackageFileReader(String deploymentPackageFile)
        {
            DeploymentPackageFile = deploymentPackageFile;
        }

        /// <summary>
        /// Delegate used to process deployment package element.
        /// </summary>
        /// <param name="strURI">Element URI.</param>
        /// <param name="strName">Element name.</param>
        /// <param name="attributes">Element attributes.</param>
        /// <returns>Param that shows whether we need to stop enumeration (false) or not (true).</returns>
        public delegate bool PackageElementProcessor(string strURI, string strName, Hashtable attributes);

        /// <summary>
        /// Enumerates over all the elements described in the manifest file.
        /// </summary>
        public void Enumerate(PackageElementProcessor processor)
        {
            try
            {
                using (var reader = XmlReader.Create(DeploymentPackageFile))
                {
                    while (reader.Read())
                    {
                        var nodeType = reader.NodeType;
                        if (nodeType == XmlNodeType.Element)
                        {
                            var attributes = new Hashtable();
                            var nameSpaceUri = reader.NamespaceURI;
                            var tagName = reader.Name;

                            if (reader.HasAttributes)
                            {
                                // Each attribute is read by index; a repeated attribute name would
                                // make Hashtable.Add throw.
                                for (var attrCount = 0; attrCount < reader.AttributeCount; attrCount++)
                                {
                                    reader.MoveToAttribute(attrCount);
                                    attributes.Add(reader.Name, reader.Value);
                                }
                            }

                            // The processor returning false stops reading the file at once.
                            if (!processor(nameSpaceUri, tagName, attributes))
                            {
                                return;
                            }
                        }
                    }
                }
            }
            catch (XmlException exception)
            {
                // Malformed XML writes a console message and is rethrown, so callers do not go on
                // with whatever was processed before the error.
                Console.WriteLine("Error occured at the time of processing the deployment package xml file: " + exception.Message);
                throw;
            }
        }
    }

    /// <summary>
    /// Root deployment object item from deployment package.
    /// </summary>
    internal class RootObject
    {
        /// <summary>
        /// Shows whether the root deployment object is a dependency..
        /// </summary>
        public bool IsDependency;

        /// <summary>
        /// Type of the deployment object.
        /// </summary>
        public string ObjectType = string.Empty;

        /// <summary>
        /// ID of the deployment object.
        /// </summary>
        public Guid ObjectID = Guid.Empty;

        /// <summary>
        /// ID of the deployment parent object.
        /// </summary>
        public Guid ParentID = Guid.Empty;

        /// <summary>
        /// Absolute URL of the deployment object.
        /// </summary>
        public string ObjectUrl = string.Empty;

        /// <summary>
        /// Web URL of the deployment object.
        /// </summary>
        public string WebUrl = string.Empty;
    }

    /// <summary>
    /// Deployment object.
    /// </summary>
    internal class DeploymentObject
    {
        /// <summary>
        /// Shows whether exclude disployment object childern.
        /// </summary>
        public bool ExcludeChildren;

        /// <summary>
        /// Indicates which disployment object descendants, if any, to include. 
        /// </summary>
        public SPIncludeDescendants IncludeDescendants;

        /// <summary>
        /// Type of the deployment object.
        /// </summary>
        public string ObjectType = string.Empty;

        /// <summary>
        /// ID of the deployment object.
        /// </summary>
        public Guid ObjectID = Guid.Empty;

        /// <summary>
        /// ID of the deployment parent object.
        /// </summary>
        public Guid ParentObjectID = Guid.Empty;

        /// <summary>
        /// Absolute URL of the deployment object.
        /// </summary>
        public string ObjectUrl = string.Empty;
    }

    /// <summary>
    /// Deployment root object enumerator.
    /// </summary>
    internal class DeploymentRootObjectEnumerator
    {
        /// <summary>
        /// Root object source.
        /// </summary>
        private DeploymentPackageFileReader RootObjectSource;

        /// <summary>
        /// Constructor of the deployment root object enumerator.
        /// </summary>
        /// <param name="rootObjectSource">Root object source.</param>
        public DeploymentRootObjectEnumerator(DeploymentPackageFileReader rootObjectSource)
        {
            RootObjectSource = rootObjectSource;
        }

        /// <summary>
        /// Delegate used to process deployment root object.
        /// </summary>
        /// <param name="deploymentRootObject">Deployment root object.</param>
        public delegate void RootObjectConsumer(RootObject deploymentRootObject);

        /// <summary>
        /// Enumerates over all the root objects described in the manifest file.
        /// </summary>
        public void Enumerate(RootObjectConsumer rootObjectSink)
        {
            RootObjectSource.Enumerate((strURI, strName, attributes) =>
            {
                // Only RootObject elements are converted, matched by name ignoring case; all
                // others are skipped and enumeration always continues.
                if (strName.Equals("RootObject", System.StringComparison.OrdinalIgnoreCase))
                {
                    var rootObject = Create(attributes);
                    rootObjectSink(rootObject);
                }
                return true;
            });
        }

        /// <summary>
        /// Converts hashtable to the RootObject instance.
        /// </summary>
        /// <param name="attributes">Xml tag attributes.</param>
        /// <returns>New instance of the Root Object.</returns>
        private RootObject Create(Hashtable attributes)
        {
            var result = new RootObject();
                                
            if (attributes.ContainsKey("Type"))
            {
                result.ObjectType = attributes["Type"].ToString();
            }
            if (attributes.ContainsKey("Id"))
            {
                // A present but malformed Id or ParentId makes the Guid constructor throw a
                // FormatException.
                result.ObjectID = new Guid(attributes["Id"].ToString());
            }
            if (attributes.ContainsKey("ParentId"))
            {
                result.ParentID = new Guid(attributes["ParentId"].ToString());
            }
            if (attributes.ContainsKey("Url"))
            {
                result.ObjectUrl = attributes["Url"].ToString();
            }
            if (attributes.ContainsKey("WebUrl"))
            {
                result.WebUrl = attributes["WebUrl"].ToString();
            }
            if (attributes.ContainsKey("IsDependency"))
            {
                // IsDependency is true only for the text True in any letter case; any other value
                // gives false.
                result.IsDependency = (string.Equals(attributes["IsDependency"].ToString(), bool.TrueString, System.StringComparison.InvariantCultureIgnoreCase) ? true : false);
            }

            return result;
        }
    }

    /// <summary>
    /// Deployment web object web template ID.
    /// </summary>
    internal class DeploymentWebTemplateIDProvider
    {
        /// <summary>
        /// Requirements source.
        /// </summary>
        private DeploymentPackageFileReader RequirementsSource;

        /// <summary>
        /// Deployment web object web template ID.
        /// </summary>
        private string WebTemplateID = string.Empty;

        /// <summary>
        /// Constructor of the deployment web template ID provider.
        /// </summary>
        /// <param name="requirementsSourceFile">Requirements source.</param>
        public DeploymentWebTemplateIDProvider(DeploymentPackageFileReader requirementsSourceFile)
        {
            RequirementsSource = requirementsSourceFile;
        }

        /// <summary>
        /// Gets deployment web object web template ID.
        /// </summary>
        /// <returns>Deployment web object web template ID.</returns>
        public string GetWebTemplateID()
        {
            // Enumeration stops at the first Web element, so only that element's template is
            // returned; without one the result stays empty.
            RequirementsSource.Enumerate(ProcessRequirement);
            return WebTemplateID;
        }

        /// <summary>
        /// Prosesses deployment package element.
        /// </summary>
        /// <param name="strURI">Element URI.</param>
        /// <param name="strName">Element name.</param>
        /// <param name="attributes">Element attributes.</param>
        /// <returns>Param that shows whether we need to stop enumeration (false) or not (true).</returns>
        private bool ProcessRequirement(string strURI, string strName, Hashtable attributes)
        {
            if (strName == "Web")
            {
                // The template ID is template and configuration joined by a hash, for example STS
                // and 0 give STS#0; a missing attribute throws.
                WebTemplateID = string.Format("{0}#{1}", attributes["WebTemplate"].ToString(), attributes["Configuration"].ToString());
                return false;
            }
            return true;
        }
    }
}
