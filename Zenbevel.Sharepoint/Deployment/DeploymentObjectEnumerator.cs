/*
 * Turns the entries of a deployment package file into DeploymentObject instances for a
 * caller-supplied consumer. The reader's callback receives each element's name and attribute
 * table. Only elements named DeploymentObject, compared ignoring case, are converted, and the
 * consumer is called once for each such element.
 */
using System;
using System.Collections;

namespace Zenbevel.Sharepoint.Deployment
{
    internal class DeploymentObjectEnumerator
    {
        public delegate void DeploymentObjectConsumer(DeploymentObject deploymentObject);

        private DeploymentPackageFileReader DeploymentObjectSource;

        public DeploymentObjectEnumerator(DeploymentPackageFileReader source)
        {
            DeploymentObjectSource = source;
        }

        public void Enumerate(DeploymentObjectConsumer deploymentObjectSink)
        {
            // The callback returns true for every element, whatever its name.
            DeploymentObjectSource.Enumerate((strURI, strName, attributes) =>
            {
                if (strName.Equals("DeploymentObject", StringComparison.OrdinalIgnoreCase))
                {
                    var deploymentObject = Create(attributes);
                    deploymentObjectSink(deploymentObject);
                }

                return true;
            });
        }


        /// <summary>
        /// Every attribute is optional, and an absent one leaves the property at DeploymentObject's
        /// default. Id and ParentId go through the Guid constructor, which throws FormatException
        /// on malformed text.
        /// </summary>
        private DeploymentObject Create(Hashtable attributes)
        {
            var result = new DeploymentObject();
            if (attributes.ContainsKey("Type"))
            {
                result.ObjectType = attributes["Type"].ToString();
            }

            if (attributes.ContainsKey("Id"))
            {
                result.ObjectID = new Guid(attributes["Id"].ToString());
            }

            if (attributes.ContainsKey("ParentId"))
            {
                result.ParentObjectID = new Guid(attributes["ParentId"].ToString());
            }

            if (attributes.ContainsKey("Url"))
            {
                result.ObjectUrl = attributes["Url"].ToString();
            }

            // Only the text "true", in any letter case, sets ExcludeChildren; any other value sets
            // it to false.
            if (attributes.ContainsKey("ExcludeChildren"))
            {
                result.ExcludeChildren = attributes["ExcludeChildren"].ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase);
            }

            // A value other than None, Content or All leaves IncludeDescendants unchanged.
            if (attributes.ContainsKey("IncludeDescendants"))
            {
                string value = attributes["IncludeDescendants"].ToString();
                if (value.Equals("None", StringComparison.OrdinalIgnoreCase))
                {
                    result.IncludeDescendants = Microsoft.SharePoint.Deployment.SPIncludeDescendants.None;
                }
                else if (value.Equals("Content", StringComparison.OrdinalIgnoreCase))
                {
                    result.IncludeDescendants = Microsoft.SharePoint.Deployment.SPIncludeDescendants.Content;
                }
                else if (value.Equals("All", StringComparison.OrdinalIgnoreCase))
                {
                    result.IncludeDescendants = Microsoft.SharePoint.Deployment.SPIncludeDescendants.All;
                }
            }

            return result;
        }
    }
}
