using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using LorlaVel.VSF.OrderProcessing;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// Creates clients of the lorlaVel services.
    /// </summary>
    public static class Services
    {
        /// <summary>
        /// The order-processing service's own address, used when no other is configured.
        /// </summary>
        private const string DefaultOrderProcessingUrl = "https://services.lorlavel.example/OrderProcessing.svc";

        /// <summary>
        /// A client of the order-processing service at url (the default address when url is null)
        /// whose credentials are the store's key and password; every call carries them as the
        /// StoreKey and StorePassword SOAP headers, so the service knows which store calls.
        /// </summary>
        public static OrderProcessingSoapClient GetOrderProcessingService(string storeKey, string storePassword, string url)
        {
            url = url ?? DefaultOrderProcessingUrl;
            BasicHttpBinding binding = new BasicHttpBinding(url.StartsWith("https:") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            OrderProcessingSoapClient client = new OrderProcessingSoapClient(binding, new EndpointAddress(url));
            client.ClientCredentials.UserName.UserName = storeKey;
            client.ClientCredentials.UserName.Password = storePassword;
            client.Endpoint.Behaviors.Add(new StoreCredentialHeaders(client.ClientCredentials));
            return client;
        }

        private class StoreCredentialHeaders : IEndpointBehavior, IClientMessageInspector
        {
            private readonly ClientCredentials _credentials;

            public StoreCredentialHeaders(ClientCredentials credentials)
            {
                _credentials = credentials;
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                request.Headers.Add(MessageHeader.CreateHeader("StoreKey", "urn:lorlavel:orderprocessing", _credentials.UserName.UserName ?? ""));
                request.Headers.Add(MessageHeader.CreateHeader("StorePassword", "urn:lorlavel:orderprocessing", _credentials.UserName.Password ?? ""));
                return null;
            }

            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                clientRuntime.MessageInspectors.Add(this);
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }
    }
}
