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
}
