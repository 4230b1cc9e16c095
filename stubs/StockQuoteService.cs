// Stand-in for the outside stock-quote web service that HInvestment.GetQuote calls through
// CommonCS.restfulwebservicesReference.StockQuoteServiceClient. It implements the same service
// contract with a WCF ServiceHost on 127.0.0.1 and answers GetStockQuote for the tickers whose
// quotes it was given when started; any other ticker gets a fault.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CommonCS.restfulwebservicesReference;

namespace CommonCS.Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any)]
    public class StockQuoteService : IStockQuoteService, IDisposable
    {
        readonly Dictionary<string, StockQuote> dictQuotes;
        readonly ServiceHost host;

        /// <summary>
        /// How many GetStockQuote requests reached the service, answered or not.
        /// </summary>
        public int iRequests;

        public StockQuoteService(string sAddress, IDictionary<string, StockQuote> dictQuotes)
        {
            this.dictQuotes = new Dictionary<string, StockQuote>(dictQuotes, StringComparer.OrdinalIgnoreCase);
            host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IStockQuoteService), new BasicHttpBinding(), sAddress);
            host.Open();
        }

        public StockQuote GetStockQuote(string request)
        {
            iRequests++;
            StockQuote sq;
            if (request == null || !dictQuotes.TryGetValue(request, out sq))
                throw new FaultException("Unknown ticker: " + request);
            return sq;
        }

        public void Dispose()
        {
            host.Close();
        }
    }
}
