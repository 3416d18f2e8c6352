using System;
using System.ServiceModel;
using System.Collections;
using System.Net;
using System.Security.Principal;
using Zenbevel.Wcf.Extensions;
using System.ServiceModel.Description;
using System.Runtime.CompilerServices;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// Provides communication channels to service with specified contract interface.
    /// </summary>
    /// <remarks>
    /// Is an entry point to WCF library which encapsulate all communication creation issues.
    /// Uses Hashtable class to keep needed channelFactory objects.
    /// </remarks>
    public class ClientChannelProvider
        : IDisposable
    {
        /// <summary>
        /// The collection of already opened ChannelFactory objects for communication with service providers.
        /// Each provider keeps its own, so disposing one provider closes no other provider's factories.
        /// </summary>
        private Hashtable ChannelFactoryTable = new Hashtable();

        #region Public Methods

        /// <summary>
        /// Creates the instance of client proxy which connect to service.
        /// </summary>
        /// <typeparam name="I">contract interface type</typeparam>
        /// <param name="endpoint"><see cref="WcfEndpoint"/> information</param>
        /// <returns><see cref="Communication"/> instance which contains service proxy.</returns>
        public Communication<I> CreateClient<I>(WcfEndpoint endpoint)
        {
            // Credentials from the endpoint decide whether the cached factory can be reused.
            ChannelFactory<I> channelFactory = GetChannelFactory<I>(endpoint.GetEndpointAddress(), new ChannelFactoryFactory(), endpoint.GetEndpointCredentials());

            return new Communication<I>(ExceptionMarshallingBehavior.Marshal(channelFactory.CreateChannel()));
        }

        /// <summary>
        /// Creates the instance of client proxy which connect to service.
        /// </summary>
        /// <typeparam name="I">contract interface type</typeparam>
        /// <param name="endpoint"><see cref="Uri"/>service point</param>
        /// <returns><see cref="Communication"/> instance which contains service proxy.</returns>
        public Communication<I> CreateClient<I>(Uri endpoint)
        {
            // Passing null credentials forces a cached factory that holds credentials to be
            // recreated; one made without credentials is reused.
            ChannelFactory<I> channelFactory = GetChannelFactory<I>(endpoint, new ChannelFactoryFactory(), null);

            return new Communication<I>(ExceptionMarshallingBehavior.Marshal(channelFactory.CreateChannel()));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the instance of ChannelFactory responsible to access for the service with specified contract inteface.
        /// </summary>
        /// <typeparam name="I">channel factory type</typeparam>
        /// <param name="baseAddress">The service address.</param>
        /// <param name="factory">Object implements IChannelFactoryFactory interface to create the concrete ChannelFactory.</param>
        /// <param name="endpointCredentials">Windows crdentials for authentication on remote host.</param>
        /// <returns>Configured and opened factory which may be used to establish communicaton with service.</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private ChannelFactory<I> GetChannelFactory<I>(Uri baseAddress, IChannelFactoryFactory factory, NetworkCredential endpointCredentials)
        {
            // get need address
            Uri endpointAddress = EndpointAddressUtilities.CreateEndpointUri(baseAddress, typeof(I));

            // Check and insert run under the provider's lock, so concurrent callers share one
            // factory for the same address.
            if (!ChannelFactoryTable.ContainsKey(endpointAddress))
            {
                // Create channel factory for given service if not exist
                ChannelFactoryTable[endpointAddress] = CreateChannelFactory<I>(endpointAddress, factory, endpointCredentials);
            }
            else
            {
                // The stored entry is assumed to be a factory for the same contract; a different
                // type would give null here.
                ChannelFactory<I> channelFactoryObject = ChannelFactoryTable[endpointAddress] as ChannelFactory<I>;

                // If channelFactoryObject already exist for service endpoint recreate it if credentials are different
                if (!IsCredentialsEquals(channelFactoryObject.Credentials.Windows.ClientCredential, endpointCredentials))
                {
                    // ChannelFactory already exist with different credentials, close it
                    // and recreate new one with correct endpoint credentials
                    using(Communication<ICommunicationObject> comm = new Communication<ICommunicationObject>(ChannelFactoryTable[endpointAddress] as ICommunicationObject))
                    {
                        // The old factory is closed or aborted when the using block ends, after
                        // the table already points to the new one.
                        ChannelFactoryTable[endpointAddress] = CreateChannelFactory<I>(endpointAddress, factory, endpointCredentials);
                    }
                }
            }

            // check channel factory state is suitable for communication
            // If the state is Faulted, Close, or Closing (WCF object is not usable), create a new one and return
            ChannelFactory<I> channelFactory = ChannelFactoryTable[endpointAddress] as ChannelFactory<I>;
            // A factory in the Closed, Closing or Faulted state cannot create channels, so it is
            // replaced before returning.
            if (channelFactory.State == CommunicationState.Closed || channelFactory.State == CommunicationState.Closing || channelFactory.State == CommunicationState.Faulted)
            {
                // If it is not usable either close it (faulted case) or create a new one (close and closing case)
                using (Communication<ICommunicationObject> comm = new Communication<ICommunicationObject>(ChannelFactoryTable[endpointAddress] as ICommunicationObject))
                {
                    // The replacement is stored first; the old factory is disposed when the using
                    // block ends.
                    channelFactory = CreateChannelFactory<I>(endpointAddress, factory, endpointCredentials);
                    ChannelFactoryTable[endpointAddress] = channelFactory;
                }
            }

            return channelFactory;
        }

        /// <summary>
        /// Checks credential are equals.
        /// </summary>
        /// <param name="oldCredentials">Old credentials.</param>
        /// <param name="newCredentials">New credentials.</param>
        /// <returns>True - if credentials are equals.</returns>
        private bool IsCredentialsEquals(NetworkCredential oldCredentials, NetworkCredential newCredentials)
        {
            // Domain and user name compare without case, the password exactly. No new credentials
            // match a factory made without credentials, whose credential has no user name; a
            // missing old credential makes the result false.
            if (newCredentials == null)
                return (oldCredentials == null) || string.IsNullOrEmpty(oldCredentials.UserName);
            return (oldCredentials != null) &&
                    string.Equals(oldCredentials.Domain, newCredentials.Domain, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(oldCredentials.UserName, newCredentials.UserName, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(oldCredentials.Password, newCredentials.Password, StringComparison.Ordinal);
        }

        /// <summary>
        /// Creates the instance of ChannelFactory responsible to access for the service with specified contract inteface.
        /// </summary>
        /// <typeparam name="I">channel factory type</typeparam>
        /// <param name="serviceEndpoint">The service address.</param>
        /// <param name="factory">Object implements IChannelFactoryFactory interface to create the concrete ChannelFactory.</param>
        /// <param name="endpointCredentials">Windows crdentials for authentication on remote host.</param>
        /// <returns>Configured and opened factory which may be used to establish communicaton with service.</returns>
        private ChannelFactory<I> CreateChannelFactory<I>(Uri serviceEndpoint, IChannelFactoryFactory factory, NetworkCredential endpointCredentials)
        {
            // The binding attribute is read from the contract interface and may be null.
            ChannelFactory<I> channelFactory = factory.Create<I>(serviceEndpoint, GetServiceBindingAttribute<I>(), endpointCredentials);

            // set behavior to trace server exceptions on client
            channelFactory.Endpoint.Behaviors.Add(new ExceptionMarshallingBehavior());

            // Calls without credentials give the service no right to impersonate the caller.
            channelFactory.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Anonymous;
            if (endpointCredentials != null)
            {
                // Values are copied into the factory credential, so later changes to the caller's
                // object have no effect.
                channelFactory.Credentials.Windows.ClientCredential.Domain = endpointCredentials.Domain;
                channelFactory.Credentials.Windows.ClientCredential.UserName = endpointCredentials.UserName;
                channelFactory.Credentials.Windows.ClientCredential.Password = endpointCredentials.Password;
                // With credentials, the service may identify the caller but not act as the caller.
                channelFactory.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Identification;
                // No login prompt is shown; wrong credentials fail the call instead.
                channelFactory.Credentials.SupportInteractive = false;
            }

            // Setup serialization parameters for all service contract interfaces
            SetSerializationParameters<I>(channelFactory);

            return channelFactory;
        }

        /// <summary>
        /// Sets the serialization parameters for all operations for the specified channel factory.
        /// </summary>
        /// <typeparam name="T">channel factory type</typeparam>
        /// <param name="channelFactory">Configured and opened factory which may be used to establish communicaton with service.</param>
        /// <remarks>
        /// Find "DataContractSerializer" behavior in all 'Operations' defined in channel factory and
        /// sets defined parameters how to serialize and deserialize bulky data.
        /// </remarks>
        internal void SetSerializationParameters<T>(ChannelFactory<T> channelFactory)
        {
            // Applies the raised serializer limit to every operation of the contract.
            foreach (OperationDescription op in channelFactory.Endpoint.Contract.Operations)
            {
                SerializerBehaviorUtilities.SetSerializerOperationBehavior(op);
            }
        }

        private void SetCredentials<I>(ref ChannelFactory<I> channelFactory, NetworkCredential endpointCredentials)
        {
            if (endpointCredentials != null)
            {
                channelFactory.Credentials.Windows.ClientCredential = new NetworkCredential(endpointCredentials.UserName,
                                                                                            endpointCredentials.Password,
                                                                                            endpointCredentials.Domain);
                channelFactory.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Delegation;
            }
            else
            {
                channelFactory.Credentials.Windows.ClientCredential = new NetworkCredential();
                channelFactory.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Anonymous;
            }
        }

        /// <summary>
        /// Find service binding attribute.
        /// </summary>
        /// <typeparam name="I">channel factory type</typeparam>
        /// <returns>Attribute <see cref="ServiceContractBindingAttribute"/> with configuration parameters or null if not exist.</returns>
        /// <remarks>
        /// If attribute defined will be used as endpoint parameters otherwise default parameters will be used
        /// </remarks>
        private ServiceContractBindingAttribute GetServiceBindingAttribute<I>()
        {
            Type interfaceType = typeof(I);

            // Attributes are read with inherit set to true; the first match wins.
            foreach (Attribute attr in interfaceType.GetCustomAttributes(true))
            {
                ServiceContractBindingAttribute contractBinding = attr as ServiceContractBindingAttribute;
                if (contractBinding != null)
                {
                    return contractBinding;
                }
            }

            // Null makes the binding factory use its default settings.
            return null;
        }

        #endregion Private Methods

        #region IDisposable Members

        /// <summary>
        /// Dispose object. Closes ChannelFactory objects created and kept in collection.
        /// </summary>
        /// <remarks>
        /// Uses <see cref="Communication"/> instance to call nesessary abort/close helper method
        /// if some problems occurs with closing opened ChannelFactory.
        /// </remarks>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            // Each factory is closed, or aborted if closing fails.
            foreach (ICommunicationObject commObject in ChannelFactoryTable.Values)
            {
                using (Communication<ICommunicationObject> communication = new Communication<ICommunicationObject>(commObject)) { }
            }

            // Later calls start with an empty table and create new factories.
            ChannelFactoryTable.Clear();
        }

        #endregion
    }
}
