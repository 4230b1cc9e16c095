/*
 * Holds, as public fields and auto-properties with no behavior, what is known about an ONVIF
 * device: device identity and network settings, media profiles and encoder configurations, and PTZ
 * configurations, all typed by the generated service-reference classes. ProfileInfo and
 * SnapShotInfo are small records used as dictionary values.
 */
using CommonCS.ServiceReferenceONVIFDevice;
using CommonCS.ServiceReferenceONVIFMedia;
using CommonCS.ServiceReferenceONVIFPTZ;
using System.Collections.Generic;

namespace CommonCS
{
    public class ProfileInfo
    {
        public string sSnapshotURL { get; set; }
        public string sRTSPoverHTTPUrl { get; set; }
        public bool bMobileReady { get; set; }
    }
    public class SnapShotInfo
    {
        public string sResolution { get; set; }
        public string sRUL { get; set; }
    }

    /// <summary>
    /// ONVIF Device.
    /// </summary>
    public class ONVIFDevice
    {
        // Device
        public string sAddress;
        public string sMake;
        public string sModel;
        public string sFirmwareVersion;
        public string sSerialNumber;
        public string sHardwareId;
        public string sDiscoveryMode;
        public string sRemoteDiscoveryMode;
        public Service[] asDevice;
        public Capabilities capabilities;
        public DeviceServiceCapabilities deviceServiceCapabilities;
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        public bool bClientCertificateMode = false; // by default, false
        public DNSInformation dnsInfo;
        public DynamicDNSInformation dynamicDNSInfo;
        public HostnameInformation hostNameInfo;
        public IPAddressFilter ipAddressFilter;
        public NetworkGateway networkGetaway;
        public NTPInformation ntpInfo;
        public RelayOutput[] aRelayOutput;
        public RemoteUser remoteUser;
        public Scope[] aScope;
        public SystemDateTime sysDateTime;
        public string sSupportInfoUri;
        public string sBackupUri;
        public GetSystemUrisResponseExtension getSystemUrisResponseExtension;

        // Media
        public string sAddressMediaService;
        public string sAddressMediaServiceBase64;
        public Profile[] aPofile;
        public VideoEncoderConfiguration[] aVideoEncoderConfiguration;
        public AudioEncoderConfiguration[] aAudioEncoderConfiguration;
        public string sSnapShotUri;
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        public bool bMobileReady = false;
        public VideoEncoding eVE;
        public bool bMJPEGAvailable;

        // PTZ
        public PTZConfiguration[] aPTZConfiguration;
        /// <summary>
        /// Free-text error slot; nothing here sets it.
        /// </summary>
        public string sError;
        /// <summary>
        /// Starts empty, so it can be appended to without a null check.
        /// </summary>
        public List<string> listUnsupportedFunctions = new List<string>();
        /// <summary>
        /// Keyed by string; each value holds a snapshot URL, an RTSP-over-HTTP URL and a mobile
        /// flag.
        /// </summary>
        public Dictionary<string, ProfileInfo> dictProfileInfo = new Dictionary<string, ProfileInfo>();
        /// <summary>
        /// Keyed by int; each value holds a resolution string and a URL string.
        /// </summary>
        public Dictionary<int, SnapShotInfo> dictSanpshotInfo = new Dictionary<int, SnapShotInfo>();
    }
}
