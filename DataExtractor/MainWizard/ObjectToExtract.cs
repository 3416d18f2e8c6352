/*
 * Pairs a farm object chosen for extraction with the name of its parent, held in two public fields
 * set by the constructor.
 */
using Zenbevel.Sharepoint.Client;

namespace DataExtractor.MainWizard
{
    public class ObjectToExtract
    {
        public FarmObject TheFarmObject;
        public string TheParentName;

        public ObjectToExtract( FarmObject farmObject, string parentName )
        {
            TheFarmObject = farmObject;
            TheParentName = parentName;
        }
    }
}
