using System;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// One class may carry several of these attributes, one per contract interface it implements.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [Serializable]
    public sealed class ImplementsServiceContractAttribute : Attribute
    {
        private Type InterfaceType;
        /// <summary>
        /// Constructor creates attribute instance with specified interface.
        /// </summary>
        /// <param name="interfaceType">.Net interface marked as WCF service contract</param>
        /// <exception cref="InvalidArgumentException">incorrect argument to constructor</exception>
        public ImplementsServiceContractAttribute(Type interfaceType)
        {
            // Null is rejected here and in the setter, so ServiceInterfaceType never returns null.
            if (interfaceType == null)
                throw new InvalidArgumentException("'ImplementsServiceContractAttribute' ctor receive 'null' interface type.");

            this.InterfaceType = interfaceType;
        }

        /// <summary>
        /// Gets or sets interface type which implement service contract.
        /// </summary>
        public Type ServiceInterfaceType
        {
            get 
            {
                return InterfaceType;
            }
            set 
            {
                if (value == null)
                    throw new InvalidArgumentException("Cannot setup 'null' value to 'ImplementsServiceContractAttribute' as service interface type'.");

                InterfaceType = value;
            }
        }

    }
}
