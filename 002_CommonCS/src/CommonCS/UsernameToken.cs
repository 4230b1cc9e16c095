using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Web;
using System.Xml;

namespace CommonCS
{
    /// <summary>
    /// create a custom header
    /// </summary>
    public class CustomHeader : MessageHeader
    {
        /// <summary>
        /// The credentials are held as given, and the digest is rebuilt each time the header is
        /// written.
        /// </summary>
        private string sUserName;
        private string sPassword;

        public string Key
        {
            get { return _key; }
        }
        /// <summary>
        /// Key returns the same value as Name.
        /// </summary>
        private string _key = CustomHeaderNames.CustomHeaderName;

        /// <summary>
        /// create a custom security token
        /// </summary>
        /// <param name="sUserName">The user name</param>
        /// <param name="sPassword">The password</param>
        public CustomHeader(string sUserName, string sPassword)
        {
            this.sUserName = sUserName;
            this.sPassword = sPassword;
        }

        /// <summary>
        /// Name of the header
        /// </summary>
        public override string Name
        {
            get
            {
                return CustomHeaderNames.CustomHeaderName;
            }
        }

        /// <summary>
        /// Namespace of the header
        /// </summary>
        public override string Namespace
        {
            get
            {
                return CustomHeaderNames.CustomHeaderNamespace;
            }
        }

        /// <summary>
        /// Adds the custom security header
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="messageVersion"></param>
        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            // create a noce which is used encrypted in the password
            Byte[] bsNounce = new Byte[16];
            // A fresh 16-byte nonce for every write, so each request carries a different digest.
            RandomNumberGenerator rng = new RNGCryptoServiceProvider();
            rng.GetBytes(bsNounce);
            rng.Dispose();

            DateTime createdTime = DateTime.Now;
            // UTC to whole seconds with a Z suffix, 20 characters. The same string goes into the
            // digest and into the header, so both must use this one value.
            string sCreated = createdTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            Byte[] bnCreated = UTF8Encoding.UTF8.GetBytes(sCreated);
            Byte[] bnPassword = Encoding.UTF8.GetBytes(sPassword);
            // The digest input is nonce, then created, then password, for example 16 + 20 +
            // password bytes. Changing the order gives a different digest.
            Byte[] bnDigest = new Byte[bsNounce.Length + bnCreated.Length + bnPassword.Length];
            Array.Copy(bsNounce, bnDigest, bsNounce.Length);
            Array.Copy(bnCreated, 0, bnDigest, bsNounce.Length, bnCreated.Length);
            Array.Copy(bnPassword, 0, bnDigest, bsNounce.Length + bnCreated.Length, bnPassword.Length);
            System.Security.Cryptography.SHA1 sha1nonce = SHA1.Create();
            // The SHA-1 hash is 20 bytes, which gives a 28-character Base64 string.
            String sPasswordDigest = System.Convert.ToBase64String(sha1nonce.ComputeHash(bnDigest));
            sha1nonce.Dispose();

            // read the security envelope from a file
            // MapPath needs HttpContext.Current, so this header can only be written during an
            // ASP.NET request; outside one, a NullReferenceException is thrown.
            string path = HttpContext.Current.Request.MapPath("/Content/Header WS-UsernameToken.xml");

            string text = File.ReadAllText(path);
            // The template supplies the envelope markup. Each bracketed placeholder is replaced
            // with its value, and a placeholder missing from the file simply leaves that value
            // out.
            text = text.Replace("[username]", System.Security.SecurityElement.Escape(sUserName));
            text = text.Replace("[passworddigest]", sPasswordDigest);
            text = text.Replace("[nonce]", System.Convert.ToBase64String(bsNounce));
            text = text.Replace("[created]", sCreated);
            // WriteRaw inserts the text unchanged as the header content, so the template must
            // already be well-formed XML.
            writer.WriteRaw(text);
        }
    }

    /// <summary>
    /// Check fix sent message
    /// </summary>
    public class CustomMessageInspector : IClientMessageInspector
    {
        private string sUserName;
        private string sPassword;

        public CustomMessageInspector(string sUserName, string sPassword)
        {
            this.sUserName = sUserName;
            this.sPassword = sPassword;
        }

        /// <summary>
        /// Used to recieve response, not required
        /// </summary>
        /// <param name="reply">The message</param>
        /// <param name="correlationState">The correlation state (a state returned from BeforeSendRequest method)</param>
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            // not implemeted
            return;
        }

        /// <summary>
        /// Called before the request is sent. Here we add the custom security header
        /// </summary>
        /// <param name="request">The message</param>
        /// <param name="channel">The channel that is used</param>
        /// <returns>The correlation state</returns>
        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // copy the request message
            MessageBuffer buffer = request.CreateBufferedCopy(Int32.MaxValue);
            // re-set the orginal request to the buffer
            request = buffer.CreateMessage();
            // FindHeader returns -1 when the debugger header is absent, so removal happens only
            // when it is present.
            int endPointHeaderPosition = request.Headers.FindHeader("VsDebuggerCausalityData", "http://schemas.microsoft.com/vstudio/diagnostics/servicemodelsink");
            if (endPointHeaderPosition >= 0)
            {
                request.Headers.RemoveAt(endPointHeaderPosition);
            }


            // if authentication is required, add the header
            if (!string.IsNullOrEmpty(sUserName))
            {
                // create a empty password
                if (sPassword == null)
                    sPassword = string.Empty;

                // create a custom header and add it to the security request
                request.Headers.Add(new CustomHeader(sUserName, sPassword));
            }
            // No correlation state is needed, since AfterReceiveReply does nothing.
            return null;
        }
    }

    /// <summary>
    /// Configuration class to specify the authentication credential and setup custom security token
    /// </summary>
    public class CustomeBehavior : IEndpointBehavior
    {
        private string sUserName;
        private string sPassword;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="sUserName">The user name</param>
        /// <param name="sPassword">The password</param>
        public CustomeBehavior(string sUserName, string sPassword)
        {
            this.sUserName = sUserName;
            this.sPassword = sPassword;
        }

        /// <summary>
        /// Not required
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="bindingParameters"></param>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            return;
        }

        /// <summary>
        /// Setup the custom security header.  
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="clientRuntime"></param>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Each client runtime gets one inspector holding these credentials. It adds the header
            // only when the user name is non-empty.
            CustomMessageInspector inspector = new CustomMessageInspector(sUserName, sPassword);
            clientRuntime.MessageInspectors.Add(inspector);
        }


        /// <summary>
        /// Not required.
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="endpointDispatcher"></param>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            return;
        }

        /// <summary>
        /// Not required
        /// </summary>
        /// <param name="endpoint"></param>
        public void Validate(ServiceEndpoint endpoint)
        {
            return;
        }
    }
}
