namespace CommonCS.ServiceReferenceONVIFPTZ {
    
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class PTZConfiguration {
    }
    
    /// <summary>
    /// The PTZ service's own Capabilities type, named apart from the device's Capabilities.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Capabilities", Namespace="http://www.onvif.org/ver20/ptz/wsdl")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class PTZServiceCapabilities {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", ConfigurationName="ServiceReferenceONVIFPTZ.PTZ")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    public interface PTZ {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/GetConfigurations", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="PTZConfiguration")]
        [return: System.Xml.Serialization.XmlElementAttribute("PTZConfiguration")]
        PTZConfiguration[] GetConfigurations();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/GetServiceCapabilities", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
        PTZServiceCapabilities GetServiceCapabilities();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class PTZClient : System.ServiceModel.ClientBase<PTZ>, PTZ {
        
        public PTZClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public PTZConfiguration[] GetConfigurations() {
            return base.Channel.GetConfigurations();
        }
        
        public PTZServiceCapabilities GetServiceCapabilities() {
            return base.Channel.GetServiceCapabilities();
        }
    }
}
