/*
 * Wraps ONVIF SOAP clients to query a network camera and change its encoder settings.
 * RetrieveIPSecurityDeviceInfo reads the device service into an ONVIFDevice, including the media
 * service address that the media methods then take as their first argument. Profiles from
 * RetrieveMediaProfiles feed RetrieveProfileInfo, and configurations from
 * RetrieveVideoEncoderConfigurations feed RetrieveVideoEncoderConfigurationOptions. Each public
 * method builds its own client from CreateBinding plus a CustomeBehavior made from the user name
 * and password, so no state is shared between calls. Failure handling varies by method: some
 * return an empty array or null, some return silently, and some let the exception reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Net;
using System.Security.Principal;
using CommonCS.ServiceReferenceONVIFDevice;
using CommonCS.ServiceReferenceONVIFMedia;
using CommonCS.ServiceReferenceONVIFPTZ;

namespace CommonCS
{
    public class IPSecurity
    {
        public static bool RetrieveIPSecurityDeviceInfo(string Address, string sUserName, string sPassword, ONVIFDevice d)
        {
            // Trimming here means both the stored d.sAddress and the endpoint URL carry no
            // surrounding spaces.
            Address = Address.Trim();
            bool bRet = true;
            var endpoint = new EndpointAddress("http://" + Address.Trim() + "/onvif/device_service");
            // Set before any network call, so d.sAddress is filled even when the device cannot be
            // reached.
            d.sAddress = Address;
            Binding binding = CreateBinding();
            DeviceClient dc = new DeviceClient(binding, endpoint);
            dc.Endpoint.Behaviors.Add(new CustomeBehavior(sUserName, sPassword));
            try
            {
                // First remote call; if it throws, none of the later queries run.
                d.sMake = dc.GetDeviceInformation(out d.sModel, out d.sFirmwareVersion, out d.sSerialNumber, out d.sHardwareId);
                try
                {
                    // A failure here is ignored without being recorded, unlike the calls that
                    // follow.
                    d.sDiscoveryMode = dc.GetDiscoveryMode().ToString();
                }
                catch { }
                try
                {
                    d.dnsInfo = dc.GetDNS();
                }
                catch { d.listUnsupportedFunctions.Add("GetDNS"); }
                try
                {
                    d.dynamicDNSInfo = dc.GetDynamicDNS();
                }
                catch { d.listUnsupportedFunctions.Add("GetDynamicDNS"); }
                try
                {
                    d.hostNameInfo = dc.GetHostname();
                }
                catch { d.listUnsupportedFunctions.Add("GetHostname"); }
                try
                {
                    d.ipAddressFilter = dc.GetIPAddressFilter();
                }
                catch { d.listUnsupportedFunctions.Add("GetIPAddressFilter"); }
                d.networkGetaway = dc.GetNetworkDefaultGateway();
                try
                {
                    d.ntpInfo = dc.GetNTP();
                }
                catch { d.listUnsupportedFunctions.Add("GetNTP"); }
                d.aRelayOutput = dc.GetRelayOutputs();
                d.aScope = dc.GetScopes();
                d.sysDateTime = dc.GetSystemDateAndTime();
                // Passes a one-element array holding the enum's default value.
                d.capabilities = dc.GetCapabilities(new CapabilityCategory[1]);
                try
                {
                    // The result is discarded; the call only probes whether the device answers it.
                    dc.GetServiceCapabilities();
                }
                catch { d.listUnsupportedFunctions.Add("GetServiceCapabilities"); }
                try
                {
                    d.asDevice = dc.GetServices(true);
                }
                catch (Exception)
                {
                    d.listUnsupportedFunctions.Add("GetServices");
                }
                // Capabilities are fetched again, and this second result is the one the Media and
                // PTZ checks below read.
                d.capabilities = dc.GetCapabilities(new CapabilityCategory[1]);
                if (d.capabilities.Media != null) 
                {
                    d.sAddressMediaService = GetCorrectedONVIFUrl(Address, d.capabilities.Media.XAddr);
                    // Keeps a Base64 copy of the UTF-8 bytes of the corrected URL.
                    d.sAddressMediaServiceBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(d.sAddressMediaService));
                }
                else {
                    d.listUnsupportedFunctions.Add("Media Service");
                    // A missing media service makes the result false without setting d.sError, and
                    // the PTZ check below still runs.
                    bRet = false;
                }
                if (d.capabilities.PTZ != null)
                {
                    // The PTZ client uses its own binding and an endpoint built from the corrected
                    // PTZ XAddr, with the same credentials.
                    var endpointPTZ = new EndpointAddress(GetCorrectedONVIFUrl(Address, d.capabilities.PTZ.XAddr));
                    Binding bindingPTZ = CreateBinding();
                    PTZClient PTZc = new PTZClient(bindingPTZ, endpointPTZ);
                    PTZc.Endpoint.Behaviors.Add(new CustomeBehavior(sUserName, sPassword));
                    try
                    {
                        d.aPTZConfiguration = PTZc.GetConfigurations();
                    }
                    catch (Exception)
                    {
                        d.listUnsupportedFunctions.Add("PTZ Service GetConfigurations()");
                    }
                    
                    try
                    {
                        PTZc.GetServiceCapabilities();
                    }
                    catch (Exception)
                    {
                        d.listUnsupportedFunctions.Add("PTZ Service GetServiceCapabilities()");
                    }
                }
            }
            catch (Exception e)
            {
                // Reached on any failure that is not caught by an inner try, including a null
                // d.capabilities.
                bRet = false;
                d.sError = e.Message;
            }
            return bRet;
        }

        /// <summary>
        /// Any failure returns an empty array, so callers cannot tell an error from a device with
        /// no profiles.
        /// </summary>
        public static Profile[] RetrieveMediaProfiles(string sAddressMediaService, string UserName, string Password)
        {
            var endpoint = new EndpointAddress(sAddressMediaService);
            Binding binding = CreateBinding();
            MediaClient mc = new MediaClient(binding, endpoint);
            mc.Endpoint.Behaviors.Add(new CustomeBehavior(UserName, Password));
            try
            {
                return mc.GetProfiles();
            }
            catch (Exception)
            {
                return new Profile[0];
            }
        }

        /// <summary>
        /// For each profile that has a video encoder configuration, fetches a snapshot URI and an
        /// RTP unicast stream URI over HTTP transport, keyed by profile token. A later profile with
        /// the same token overwrites an earlier one. Exceptions from these calls are not caught and
        /// reach the caller.
        /// </summary>
        public static Dictionary<string, ProfileInfo> RetrieveProfileInfo(string sAddressMediaService, string sUserName, string sPassword, Profile[] aPofile, out string sSnapShotUri)
        {
            sSnapShotUri = string.Empty;
            Dictionary<string, ProfileInfo> dRet = new Dictionary<string, ProfileInfo>();
            Dictionary<int, SnapShotInfo> dSnap = new Dictionary<int, SnapShotInfo>();
            var endpoint = new EndpointAddress(sAddressMediaService);
            Binding binding = CreateBinding();
            MediaClient mc = new MediaClient(binding, endpoint);
            mc.Endpoint.Behaviors.Add(new CustomeBehavior(sUserName, sPassword));
            Uri u = new Uri(sAddressMediaService);
            string sReplaceUriAuth = u.Host;
            if(u.Port >= 0)
                sReplaceUriAuth += ":" + u.Port;
            string sRTSPoverHTTPUrl = string.Empty;
            int iSnapShotHighestWDResolution = 0;
            int iSnapShotDistanceFromIDealResolution = int.MaxValue;
            foreach (Profile p in aPofile)
            {
                if (p.VideoEncoderConfiguration != null)
                {
                    MediaUri mu = mc.GetSnapshotUri(p.token);
                    // Only the snapshot URL is corrected; the stream URL on the next lines is
                    // stored exactly as the device returned it.
                    string sSnapshotURL = GetCorrectedONVIFUrl(sReplaceUriAuth, mu.Uri);
                    MediaUri muStream = mc.GetStreamUri(new StreamSetup() { Stream = StreamType.RTPUnicast, Transport = new Transport() { Protocol = TransportProtocol.HTTP } }, p.token);
                    sRTSPoverHTTPUrl = muStream.Uri;
                    ProfileInfo pinf = new ProfileInfo()
                    {
                        sSnapshotURL = sSnapshotURL,
                        sRTSPoverHTTPUrl = sRTSPoverHTTPUrl
                    };
                    dRet[p.token] = pinf;
                    int iW = p.VideoEncoderConfiguration.Resolution.Width;
                    int iH = p.VideoEncoderConfiguration.Resolution.Height;
                    SnapShotInfo sinf = new SnapShotInfo()
                    {
                        sRUL = sSnapshotURL,
                        sResolution = iW.ToString() + "x" + iH.ToString()
                    };
                    dSnap[iW * iH] = sinf;
                    if (iW <= 720 && iH <= 600)
                    {
                        if ((iW * iH) > iSnapShotHighestWDResolution)
                        {
                            iSnapShotHighestWDResolution = iW * iH;
                        }
                    }
                    // Chooses the snapshot whose pixel count is nearest 640x480 = 307200. For
                    // example, 704x576 = 405504 is 98304 away and 640x360 = 230400 is 76800 away,
                    // so 640x360 wins. Because the comparison is strict, the earlier of two
                    // equally distant profiles is kept.
                    if (Math.Abs((iW * iH) - (640 * 480)) < iSnapShotDistanceFromIDealResolution)
                    {
                        sSnapShotUri = sSnapshotURL;
                        iSnapShotDistanceFromIDealResolution = Math.Abs((iW * iH) - (640 * 480));
                    }
                }
            }
            return dRet;
        }

        /// <summary>
        /// Unlike the other media methods, this also sets HTTP Digest client credentials. It
        /// returns null if the stream URI request fails.
        /// </summary>
        public static CommonCS.ServiceReferenceONVIFMedia.MediaUri RetrieveProfileRSTPoverHTTPStreamUri(string sAddressMediaService, string UserName, string Password, CommonCS.ServiceReferenceONVIFMedia.Profile p)
        {
            var endpoint = new EndpointAddress(sAddressMediaService);
            Binding binding = CreateBinding();
            MediaClient mc = new MediaClient(binding, endpoint);
            mc.Endpoint.Behaviors.Add(new CustomeBehavior(UserName, Password));
            mc.ClientCredentials.HttpDigest.ClientCredential = new NetworkCredential(UserName, Password);
            mc.ClientCredentials.HttpDigest.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
            StreamSetup ss = new CommonCS.ServiceReferenceONVIFMedia.StreamSetup();
            ss.Stream = CommonCS.ServiceReferenceONVIFMedia.StreamType.RTPUnicast;
            CommonCS.ServiceReferenceONVIFMedia.Transport t = new CommonCS.ServiceReferenceONVIFMedia.Transport();
            t.Protocol = CommonCS.ServiceReferenceONVIFMedia.TransportProtocol.HTTP;
            ss.Transport = t;
            try
            {
                CommonCS.ServiceReferenceONVIFMedia.MediaUri mu = mc.GetStreamUri(ss, p.token);
                return mu;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Attaches the audio encoder configuration to the profile. All errors are swallowed, so
        /// the caller gets no signal of failure.
        /// </summary>
        public static void updateMediaProfileAudioConfiguration(string sAddressMediaService, string UserName, string Password, string ProfileToken, string AudioConfigurationToken)
        {
            var endpoint = new EndpointAddress(sAddressMediaService);
            Binding binding = CreateBinding();
            MediaClient mc = new MediaClient(binding, endpoint);
            mc.Endpoint.Behaviors.Add(new CustomeBehavior(UserName, Password));
            try
            {
                mc.AddAudioEncoderConfiguration(ProfileToken, AudioConfigurationToken);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Requests the options for every configuration (both tokens null) and takes the first
        /// option whose encoding matches. If none matches, nothing is changed.
        /// </summary>
        public static void updateAudioEncoderConfiguration(string sAddressMediaService, string UserName, string Password, string sAudioConfigurationToken, CommonCS.ServiceReferenceONVIFMedia.AudioEncoding AudioEncoding)
        {
            try
            {
                var endpoint = new EndpointAddress(sAddressMediaService);
                Binding binding = CreateBinding();
                MediaClient mc = new MediaClient(binding, endpoint);
                mc.Endpoint.Behaviors.Add(new CustomeBehavior(UserName, Password));
                AudioEncoderConfigurationOptions o = mc.GetAudioEncoderConfigurationOptions(null, null);
                AudioEncoderConfigurationOption ao = null;
                foreach (AudioEncoderConfigurationOption oo in o.Options)
                {
                    if (oo.Encoding == AudioEncoding)
                    {
                        ao = oo;
                        break;
                    }
                }
                if (ao != null)
                {
                    AudioEncoderConfiguration c = mc.GetAudioEncoderConfiguration(sAudioConfigurationToken);
                    c.Encoding = AudioEncoding;
                    // Bitrate and sample rate take the first listed values. An empty list makes
                    // First throw, which the outer catch absorbs, so the method returns normally.
                    c.Bitrate = ao.BitrateList.First<int>();
                    c.SampleRate = ao.SampleRateList.First<int>();
                    // The second argument is the ONVIF ForcePersistence flag.
                    mc.SetAudioEncoderConfiguration(c, true);
                }             
            }
            catch (Exception e)
            {
                string s = e.Message;
            }
        }

        /// <summary>
        /// Returns an empty array on any failure.
        /// </summary>
        public static AudioEncoderConfiguration[] RetrieveAudioEncoderConfigurations(string sAddressMediaService, string UserName, string Password)
        {
            var endpoint = new EndpointAddress(sAddressMediaService);
            Binding binding = CreateBinding();
            MediaClient mc = new MediaClient(binding, endpoint);
            mc.Endpoint.Behaviors.Add(new CustomeBehavior(UserName, Password));
            try
            {
                return mc.GetAudioEncoderConfigurations();
            }
            catch
            {
                return new AudioEncoderConfiguration[0];
            }
        }

        /// <summary>
        /// Returns an empty array on any failure.
        /// </summary>
        public static VideoEncoderConfiguration[] RetrieveVideoEncoderConfigurations(string sAddressMediaService, string sUserName, string sPassword)
        {
            var endpoint = new EndpointAddress(sAddressMediaService);
            Binding binding = CreateBinding();
            MediaClient mc = new MediaClient(binding, endpoint);
            mc.Endpoint.Behaviors.Add(new CustomeBehavior(sUserName, sPassword));
            try
            {
                return mc.GetVideoEncoderConfigurations();
            }
            catch
            {
                return new VideoEncoderConfiguration[0];
            }
        }

        /// <summary>
        /// Sends one options request per configuration, keyed by its token. An empty input gives an
        /// empty dictionary, and any failed request throws out without a partial result.
        /// </summary>
        public static Dictionary<string, VideoEncoderConfigurationOptions> RetrieveVideoEncoderConfigurationOptions(string sAddressMediaService, string sUserName, string sPassword, VideoEncoderConfiguration[] aVideoEncoderConfigurations)
        {
            Dictionary<string, VideoEncoderConfigurationOptions> dRet = new Dictionary<string, VideoEncoderConfigurationOptions>();
            var endpoint = new EndpointAddress(sAddressMediaService);
            Binding binding = CreateBinding();
            MediaClient mc = new MediaClient(binding, endpoint);
            mc.Endpoint.Behaviors.Add(new CustomeBehavior(sUserName, sPassword));
            foreach (VideoEncoderConfiguration v in aVideoEncoderConfigurations)
            {
                dRet[v.token] = mc.GetVideoEncoderConfigurationOptions(v.token, null);
            }
            return dRet;
        }

        /// <summary>
        /// Expects resolution as "WIDTHxHEIGHT" with a lowercase x, e.g. "1280x720" gives width
        /// 1280 and height 720. A missing part throws IndexOutOfRangeException, and a non-numeric
        /// part throws FormatException. No exception is caught here, including those from the get
        /// and set calls.
        /// </summary>
        public static void ChangeVECResolution(string sAddressMediaService, string sUserName, string sPassword, string token, string resolution)
        {
            var endpoint = new EndpointAddress(sAddressMediaService);
            Binding binding = CreateBinding();
            MediaClient mc = new MediaClient(binding, endpoint);
            mc.Endpoint.Behaviors.Add(new CustomeBehavior(sUserName, sPassword));
            CommonCS.ServiceReferenceONVIFMedia.VideoEncoderConfiguration vec = mc.GetVideoEncoderConfiguration(token);
            string[] ress = resolution.Split(new char[] { 'x' }, StringSplitOptions.RemoveEmptyEntries);
            vec.Resolution.Width = int.Parse(ress[0]);
            vec.Resolution.Height = int.Parse(ress[1]);
            mc.SetVideoEncoderConfiguration(vec, true);
        }

        /// <summary>
        /// Reads the configuration for the token and writes it back with its encoding set to G711.
        /// Only a failure of the set call is caught; a failure of the read reaches the caller.
        /// </summary>
        public static void RetrieveAudioEncoderConfigurationEncodingOptions(string sAddressMediaService, string sUserName, string sPassword, string token)
        {
            var endpoint = new EndpointAddress(sAddressMediaService);
            Binding binding = CreateBinding();
            MediaClient mc = new MediaClient(binding, endpoint);
            mc.Endpoint.Behaviors.Add(new CustomeBehavior(sUserName, sPassword));
            AudioEncoderConfiguration ao = mc.GetAudioEncoderConfiguration(token);
            ao.Encoding = AudioEncoding.G711;
            try
            {
                mc.SetAudioEncoderConfiguration(ao, true);
            }
            catch (Exception e)
            {
                string s = e.Message;
            }
        }

        private static string GetCorrectedONVIFUrl(string sAddressBase, string sAddress)
        {
            string sRetUrl = string.Empty;
            string s = sAddress.Replace("\n", "");
            Uri u = new Uri(sAddress);
            string replaceUriAuth = u.GetLeftPart(UriPartial.Authority);
            sRetUrl = s.Replace(replaceUriAuth, "http://" + sAddressBase);
            return sRetUrl;
        }
    
        /// <summary>
        /// Builds a SOAP 1.2 text-encoded binding over HTTP with Digest authentication and
        /// three-minute open, close and send timeouts. Every client in this class is built from it.
        /// </summary>
        public static Binding CreateBinding(bool mtomEncoding = false)
        {
            var result = new CustomBinding()
            {
                CloseTimeout = TimeSpan.FromMinutes(3),
                OpenTimeout = TimeSpan.FromMinutes(3),
                SendTimeout = TimeSpan.FromMinutes(3),
            };
            result.Elements.Add(new TextMessageEncodingBindingElement
            {
                MessageVersion = MessageVersion.Soap12,
            });
            // The transport element is added last because a CustomBinding requires its transport
            // to be at the bottom of the element stack.
            result.Elements.Add(new HttpTransportBindingElement
            {
                AuthenticationScheme = System.Net.AuthenticationSchemes.Digest,
            });
            return result;
        }
    }
}
