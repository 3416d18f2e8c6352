using System;
using System.ServiceModel;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// Placed on a contract interface; only one per interface is allowed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    [Serializable]
    public sealed class ServiceContractBindingAttribute : Attribute
    {
        private TransferMode TransferMode;
        private bool AllowAnonymousAccess;

        /// <summary>
        /// Constructor creates attribute instance with sepcified transfer mode.
        /// </summary>
        /// <param name="transferMode">specify transfer mode as one of TransferMode.; default value is Buffered</param>
        public ServiceContractBindingAttribute(TransferMode transferMode, bool allowAnonymousAccess=false)
        {
            TransferMode = transferMode;
            AllowAnonymousAccess = allowAnonymousAccess;
        }

        /// <summary>
        /// Transfer mode given to the binding built for this contract.
        /// </summary>
        public TransferMode ServiceTransferMode
        {
            get { return TransferMode; }
            set { TransferMode = value; }
        }

        /// <summary>
        /// Gets or sets service availability for anonymous access.
        /// </summary>
        /// <remarks>Specifies that service can be access even if there are no authorization credentials present in request.</remarks>
        public bool AnonymousService
        {
            get
            {
                return AllowAnonymousAccess;
            }
            set
            {
                AllowAnonymousAccess = value;
            }
        }
    }
}
