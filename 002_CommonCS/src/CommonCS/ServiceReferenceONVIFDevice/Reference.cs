namespace CommonCS.ServiceReferenceONVIFDevice {
    
    
    /// <summary>
    /// Specifies the settings for focus control. If a lens supports both Auto and Manual mode, 
    /// very fast switching between them may not be supported.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public enum AutoFocusMode {
        
        /// <summary>
        /// Automatic focus.
        /// </summary>
        AUTO,
        
        /// <summary>
        /// Manual focus.
        /// </summary>
        MANUAL,
    }
    
    /// <summary>
    /// Defines the available backlight compensation modes.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public enum BacklightCompensationMode {
        
        /// <summary>
        /// The backlight compensation is disabled.
        /// </summary>
        OFF,
        
        /// <summary>
        /// The backlight compensation is enabled.
        /// </summary>
        ON,
    }
    
    /// <summary>
    /// Summerizes the capabilites of the device by category.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public enum CapabilityCategory {
        
        /// <summary>
        /// Capability category All
        /// </summary>
        All,
        
        /// <summary>
        /// Capability category Analytics
        /// </summary>
        Analytics,
        
        /// <summary>
        /// Capability category Device
        /// </summary>
        Device,
        
        /// <summary>
        /// Capability category Events
        /// </summary>
        Events,
        
        /// <summary>
        /// Capability category Imaging
        /// </summary>
        Imaging,
        
        /// <summary>
        /// Capability category Media
        /// </summary>
        Media,
        
        /// <summary>
        /// Capability category PTZ
        /// </summary>
        PTZ,
    }
    
    /// <summary>
    /// Whether the device answers WS-Discovery probes.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public enum DiscoveryMode {
        
        Discoverable,
        
        NonDiscoverable,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class Capabilities {
        
        [System.Xml.Serialization.XmlElementAttribute()]
        public MediaCapabilities Media { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute()]
        public PTZCapabilities PTZ { get; set; }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class MediaCapabilities {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string XAddr { get; set; }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class PTZCapabilities {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string XAddr { get; set; }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class Service {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class DeviceServiceCapabilities {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class GetSystemUrisResponseExtension {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class DNSInformation {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class DynamicDNSInformation {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class HostnameInformation {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class IPAddressFilter {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class NetworkGateway {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class NTPInformation {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class RelayOutput {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class RemoteUser {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class Scope {
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    public partial class SystemDateTime {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", ConfigurationName="ServiceReferenceONVIFDevice.Device")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    public interface Device {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetDeviceInformation", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Manufacturer")]
        string GetDeviceInformation(out string Model, out string FirmwareVersion, out string SerialNumber, out string HardwareId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetDiscoveryMode", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="DiscoveryMode")]
        DiscoveryMode GetDiscoveryMode();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetDNS", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="DNSInformation")]
        DNSInformation GetDNS();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetDynamicDNS", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="DynamicDNSInformation")]
        DynamicDNSInformation GetDynamicDNS();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetHostname", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="HostnameInformation")]
        HostnameInformation GetHostname();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetIPAddressFilter", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="IPAddressFilter")]
        IPAddressFilter GetIPAddressFilter();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetNetworkDefaultGateway", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="NetworkGateway")]
        NetworkGateway GetNetworkDefaultGateway();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetNTP", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="NTPInformation")]
        NTPInformation GetNTP();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetRelayOutputs", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="RelayOutputs")]
        [return: System.Xml.Serialization.XmlElementAttribute("RelayOutputs")]
        RelayOutput[] GetRelayOutputs();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetScopes", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Scopes")]
        [return: System.Xml.Serialization.XmlElementAttribute("Scopes")]
        Scope[] GetScopes();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetSystemDateAndTime", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="SystemDateAndTime")]
        SystemDateTime GetSystemDateAndTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetCapabilities", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
        Capabilities GetCapabilities([System.Xml.Serialization.XmlElementAttribute("Category")] CapabilityCategory[] Category);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetServiceCapabilities", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
        DeviceServiceCapabilities GetServiceCapabilities();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetServices", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Service")]
        [return: System.Xml.Serialization.XmlElementAttribute("Service")]
        Service[] GetServices(bool IncludeCapability);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DeviceClient : System.ServiceModel.ClientBase<Device>, Device {
        
        public DeviceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetDeviceInformation(out string Model, out string FirmwareVersion, out string SerialNumber, out string HardwareId) {
            return base.Channel.GetDeviceInformation(out Model, out FirmwareVersion, out SerialNumber, out HardwareId);
        }
        
        public DiscoveryMode GetDiscoveryMode() {
            return base.Channel.GetDiscoveryMode();
        }
        
        public DNSInformation GetDNS() {
            return base.Channel.GetDNS();
        }
        
        public DynamicDNSInformation GetDynamicDNS() {
            return base.Channel.GetDynamicDNS();
        }
        
        public HostnameInformation GetHostname() {
            return base.Channel.GetHostname();
        }
        
        public IPAddressFilter GetIPAddressFilter() {
            return base.Channel.GetIPAddressFilter();
        }
        
        public NetworkGateway GetNetworkDefaultGateway() {
            return base.Channel.GetNetworkDefaultGateway();
        }
        
        public NTPInformation GetNTP() {
            return base.Channel.GetNTP();
        }
        
        public RelayOutput[] GetRelayOutputs() {
            return base.Channel.GetRelayOutputs();
        }
        
        public Scope[] GetScopes() {
            return base.Channel.GetScopes();
        }
        
        public SystemDateTime GetSystemDateAndTime() {
            return base.Channel.GetSystemDateAndTime();
        }
        
        public Capabilities GetCapabilities(CapabilityCategory[] Category) {
            return base.Channel.GetCapabilities(Category);
        }
        
        public DeviceServiceCapabilities GetServiceCapabilities() {
            return base.Channel.GetServiceCapabilities();
        }
        
        public Service[] GetServices(bool IncludeCapability) {
            return base.Channel.GetServices(IncludeCapability);
        }
    }
}
