namespace CommonCS.restfulwebservicesReference {
    
    
    /// <summary>
    /// One quote as the stock-quote service sends it. Every value is text, parsed by the caller.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="StockQuote")]
    [System.SerializableAttribute()]
    public partial class StockQuote : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AnnRange { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Change { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Date { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string High { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Last { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Low { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MktCap { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Open { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PE { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PercentageChange { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PreviousClose { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Time { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Volume { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="restfulwebservicesReference.IStockQuoteService")]
    public interface IStockQuoteService {
        
        [System.ServiceModel.OperationContractAttribute()]
        StockQuote GetStockQuote(string request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class StockQuoteServiceClient : System.ServiceModel.ClientBase<IStockQuoteService>, IStockQuoteService {
        
        public StockQuoteServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public StockQuote GetStockQuote(string request) {
            return base.Channel.GetStockQuote(request);
        }
    }
}
