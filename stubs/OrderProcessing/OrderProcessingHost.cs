// Stand-in for the lorlaVel order-processing web service: hosts OrderProcessingService with WCF
// (SOAP over HTTP) at a loopback address.
using System;
using System.IO;
using System.ServiceModel;
using LorlaVel.VSF.OrderProcessing;

namespace LorlaVel.Stubs.OrderProcessing
{
    public sealed class OrderProcessingHost : IDisposable
    {
        private readonly string _url;
        private ServiceHost _host;

        /// <param name="url">The service's address, such as http://127.0.0.1:18080/OrderProcessing.</param>
        /// <param name="dataFile">The XML data file the state loads from.</param>
        public OrderProcessingHost(string url, string dataFile)
        {
            _url = url;
            Data = ServiceData.Load(dataFile);
        }

        /// <summary>
        /// The state the service works on.
        /// </summary>
        public ServiceData Data { get; private set; }

        public TextWriter Log { get; set; }

        public void Start()
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            _host = new ServiceHost(new OrderProcessingService(Data, Log));
            _host.AddServiceEndpoint(typeof(OrderProcessingSoap), binding, new Uri(_url));
            _host.Open();
        }

        public void Dispose()
        {
            if (_host != null)
            {
                _host.Close();
            }
        }
    }
}
