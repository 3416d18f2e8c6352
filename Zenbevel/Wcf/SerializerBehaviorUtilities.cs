using System.ServiceModel.Description;



namespace Zenbevel.Wcf
{
    /// <summary>
    /// A set of methods that define the runtime behavior of a dispatch operation or a client operation.
    /// </summary>
    public static class SerializerBehaviorUtilities
    {
        /// <summary>
        /// Modifies the runtime behavior of an operation.
        /// </summary>
        /// <remarks>Sets behaviour to avoid SerializationException</remarks>
        /// <param name="op">the <see cref="OperationDescription"/> of the operation</param>
        public static void SetSerializerOperationBehavior(OperationDescription op)
        {
            // Operations without a data contract serializer behavior are left unchanged.
            DataContractSerializerOperationBehavior dataContractBehavior = op.Behaviors.Find<DataContractSerializerOperationBehavior>();
            if (dataContractBehavior != null)
            {
                // Raising the limit to int.MaxValue lets large object graphs pass without hitting
                // the item-count limit.
                dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
            }
        }
    }

}
