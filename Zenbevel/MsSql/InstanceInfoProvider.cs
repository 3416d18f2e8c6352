/*
 * Chooses how instances are found: Network uses a data-source scan, and every other value reads
 * the local registry.
 */
namespace Zenbevel.MsSql
{
    public enum InstanceLocation { LocalMachine, Network};

    public static class InstanceInfoProvider
    {
        public static InstanceInfoCollection GetInstanceCollection(InstanceLocation searchInstanceArea)
        {
            if (searchInstanceArea == InstanceLocation.Network)
            {
                return SqlDataSourceInstanceInfo.GetInstanceCollection(); 
            }
            return  RegistryInstanceInfo.GetInstanceCollection();
        }
    }
}
