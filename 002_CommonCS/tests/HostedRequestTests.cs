/*
 * Runs web and WCF client helpers inside a real ASP.NET application domain. HostedRequestTests
 * lazily creates one AspNetHost for the run by copying the test and library assemblies and a
 * header template into a temporary application folder. Each AspNetHost method fakes a request with
 * SimpleWorkerRequest, calls the helpers, and hands back only strings across the domain boundary.
 * The two page classes run helper calls from their page events. The security-header tests parse
 * the produced SOAP text and recompute the username token digest to compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml;
using H;
using Xunit;

namespace CommonCS.Tests
{
    /// <summary>
    /// A minimal contract, so that a client channel has one operation to send; its body carries the
    /// text the test looks for.
    /// </summary>
    [ServiceContract]
    public interface IPing
    {
        [OperationContract]
        void Ping(string sText);
    }

    /// <summary>
    /// A page with a form and a ScriptManager that reports an error while it loads.
    /// </summary>
    public class ErrorReportingPage : Page
    {
        /// <summary>
        /// The form and ScriptManager are built in OnInit so they exist when OnLoad calls
        /// Web.ShowErrorPage, whose window.open script the test expects in the output.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            System.Web.UI.HtmlControls.HtmlForm form = new System.Web.UI.HtmlControls.HtmlForm { ID = "form1" };
            form.Controls.Add(new ScriptManager { ID = "sm" });
            Controls.Add(form);
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Web.ShowErrorPage(this);
        }
    }

    /// <summary>
    /// A page that checks for downgrades of the stocks it follows, as a site's page would.
    /// </summary>
    public class RatingChangePage : Page
    {
        /// <summary>
        /// Filled during OnLoad so the host can read it after ProcessRequest returns.
        /// </summary>
        public List<string> listChanged;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            listChanged = HInvestment.GetTickersRatingChange(this, new List<string> { "ZED", "ACME" }, HInvestment.RatingChange.DOWN_GRADE);
        }
    }

    /// <summary>
    /// Runs inside an ASP.NET application domain made by ApplicationHost, so that HttpContext and
    /// MapPath behave as they do in a hosting application. Only strings cross back.
    /// </summary>
    public class AspNetHost : MarshalByRefObject
    {
        /// <summary>
        /// Replaces HttpContext.Current with a new fake request for the given page and query, and
        /// returns the writer that receives its output. Every helper call afterwards sees whichever
        /// request was begun last.
        /// </summary>
        static StringWriter BeginRequest(string sPage, string sQuery)
        {
            StringWriter writer = new StringWriter();
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest(sPage, sQuery, writer));
            return writer;
        }

        public Dictionary<string, string> RequestHelpers()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            StringWriter writer = BeginRequest("quotes.aspx", "ticker=ABC");
            HttpRequest request = HttpContext.Current.Request;
            Web.RequestData rd = Web.GetRequestData(request);
            dict["UserHostAddress"] = rd.sUserHostAddress;
            dict["Ticker"] = rd.nvcQueryString["ticker"];
            // Null values become a marker string so that the dictionary holds only comparable
            // strings when it crosses back.
            dict["Referrer"] = rd.sReferrer ?? "(null)";
            dict["BrowserType"] = rd.sBrowserType ?? "(null)";

            StringWriter writerPage = BeginRequest("error.aspx", "");
            ((IHttpHandler)new ErrorReportingPage()).ProcessRequest(HttpContext.Current);
            // Flush pushes the buffered page output into writerPage; without it the text would
            // still sit in the response buffer.
            HttpContext.Current.Response.Flush();
            dict["PageOutput"] = writerPage.ToString();

            writer = BeginRequest("quotes.aspx", "");
            HttpResponse response = HttpContext.Current.Response;
            // The test expects the output to equal only the error text, so the line written after
            // ShowError must not reach the writer.
            HHTML.ShowError(response, "Quote service unavailable");
            response.Write("rest of the page");
            response.Flush();
            dict["Output"] = writer.ToString();

            BeginRequest("default.aspx", "");
            dict["ApplicationURL"] = HHTML.GetFullApplicationURL(HttpContext.Current.Request);
            return dict;
        }

        public string[] InsiderTrades(int iProxyPort)
        {
            BeginRequest("insiders.aspx", "");
            // From here the helper's web requests go to the loopback proxy of the test fixture, on
            // the port passed in from the calling domain.
            LoopbackWeb.UseProxy(iProxyPort);
            // Each trade is flattened into one pipe-joined string with fixed date formats, since
            // only strings come back to the tests.
            return HInvestment.GetNewInsiderStockTrades(new HttpServerUtilityWrapper(HttpContext.Current.Server))
                .Select(t => string.Join("|", t.sTicker, t.sInsider, t.sType, t.iShares, t.fPrice, t.dtReport.ToString("yyyy-MM-dd HH:mm"), t.dtTrade.ToString("yyyy-MM-dd")))
                .ToArray();
        }

        /// <summary>
        /// Gives the tickers found, then the check time the page wrote back to its cookie.
        /// </summary>
        public string[] TickersRatingChange(int iProxyPort, string sLastCheck)
        {
            BeginRequest("ratings.aspx", "");
            LoopbackWeb.UseProxy(iProxyPort);
            // A null check time leaves the request without the UserInfo cookie, covering a visitor
            // who has none.
            if (sLastCheck != null)
            {
                HttpCookie cookie = new HttpCookie("UserInfo");
                cookie["LastDowngradeCheckTime"] = sLastCheck;
                HttpContext.Current.Request.Cookies.Add(cookie);
            }
            RatingChangePage page = new RatingChangePage();
            ((IHttpHandler)page).ProcessRequest(HttpContext.Current);
            // The last element is the check time the page set on the response cookie, appended
            // after the tickers.
            return page.listChanged.Concat(new[] { HttpContext.Current.Response.Cookies["UserInfo"]["LastDowngradeCheckTime"] }).ToArray();
        }

        public string WriteSecurityHeader(string sUserName, string sPassword)
        {
            // A fresh request gives HttpContext.Current a value while the inspector builds the
            // header, as in the other host methods.
            BeginRequest("camera.aspx", "");
            Message message = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:test");
            // The message is passed by ref and may be replaced, so the text is read from the
            // variable after the call.
            new CustomMessageInspector(sUserName, sPassword).BeforeSendRequest(ref message, null);
            return message.ToString();
        }

        public string SendThroughBehavior(int iPort, string sUserName, string sPassword)
        {
            BeginRequest("camera.aspx", "");
            // A one-shot listener stands in for the service. A worker thread accepts a single
            // request, keeps its body, and answers with an empty PingResponse envelope so the
            // client call can complete.
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + iPort + "/ping/");
            listener.Start();
            string sBody = null;
            Thread t = new Thread(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream))
                {
                    sBody = sr.ReadToEnd();
                }
                byte[] abReply = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                    + "<PingResponse xmlns=\"http://tempuri.org/\"/></s:Body></s:Envelope>");
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(abReply, 0, abReply.Length);
                ctx.Response.Close();
            });
            t.Start();
            try
            {
                ChannelFactory<IPing> cf = new ChannelFactory<IPing>(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:" + iPort + "/ping/"));
                cf.Endpoint.Behaviors.Add(new CustomeBehavior(sUserName, sPassword));
                IPing ping = cf.CreateChannel();
                ping.Ping("hello");
                ((IClientChannel)ping).Close();
                // Waits up to ten seconds for the worker to store sBody before it is returned; if
                // the wait times out, sBody can still be null.
                t.Join(10000);
            }
            finally
            {
                // Closing in finally releases the port even when the client call throws.
                listener.Close();
            }
            return sBody;
        }
    }

    public class HostedRequestTests
    {
        /// <summary>
        /// Lazy creates the application domain once and shares it among every test that reads host,
        /// including those of other classes in the assembly.
        /// </summary>
        internal static readonly Lazy<AspNetHost> host = new Lazy<AspNetHost>(CreateHost);

        static AspNetHost CreateHost()
        {
            // This is the build output folder. ApplicationHost loads AspNetHost from the new
            // folder's bin, so the test assembly and the libraries it calls are copied there,
            // along with the Content template.
            string sOut = AppDomain.CurrentDomain.BaseDirectory;
            string sDir = Path.Combine(Path.GetTempPath(), "aspnet-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(sDir, "bin"));
            Directory.CreateDirectory(Path.Combine(sDir, "Content"));
            foreach (string sFile in new[] { "CommonCS.Tests.dll", "CommonCS.dll", "HtmlAgilityPack.dll" })
            {
                File.Copy(Path.Combine(sOut, sFile), Path.Combine(sDir, "bin", sFile));
            }
            File.Copy(Path.Combine(sOut, "Content", "Header WS-UsernameToken.xml"), Path.Combine(sDir, "Content", "Header WS-UsernameToken.xml"));
            return (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", sDir);
        }

        [Fact]
        public void RequestHelpersInsideAHostedRequest()
        {
            Dictionary<string, string> dict = host.Value.RequestHelpers();
            // These expectations rest on SimpleWorkerRequest reporting the loopback address, no
            // referrer and a root URL on 127.0.0.1.
            Assert.Equal("127.0.0.1", dict["UserHostAddress"]);
            Assert.Equal("ABC", dict["Ticker"]);
            Assert.Equal("(null)", dict["Referrer"]);
            Assert.NotEqual("(null)", dict["BrowserType"]);
            Assert.Contains("window.open(\"Error.aspx\", '_blank'", dict["PageOutput"]);
            Assert.Equal("Quote service unavailable", dict["Output"]);
            Assert.Equal("http://127.0.0.1/", dict["ApplicationURL"]);
        }

        /// <summary>
        /// Rebuilds the digest from the token's own nonce and Created text: SHA-1 over nonce bytes,
        /// then UTF-8 Created, then UTF-8 password, compared in Base64. With a 16-byte nonce, a
        /// 20-character timestamp and "p@ss", the hashed input is 16 + 20 + 4 = 40 bytes.
        /// </summary>
        static void AssertUsernameToken(string sXml, string sUserName, string sPassword)
        {
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(sXml);
            XmlNamespaceManager ns = new XmlNamespaceManager(xd.NameTable);
            ns.AddNamespace("wsse", CustomHeaderNames.CustomHeaderNamespace);
            ns.AddNamespace("wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            XmlNode xnToken = xd.SelectSingleNode("//wsse:" + CustomHeaderNames.CustomHeaderName + "/wsse:UsernameToken", ns);
            Assert.NotNull(xnToken);
            Assert.Equal(sUserName, xnToken.SelectSingleNode("wsse:Username", ns).InnerText);
            byte[] abNonce = Convert.FromBase64String(xnToken.SelectSingleNode("wsse:Nonce", ns).InnerText);
            Assert.Equal(16, abNonce.Length);
            string sCreated = xnToken.SelectSingleNode("wsu:Created", ns).InnerText;
            // Created must be UTC to the whole second, with a Z suffix and no fraction.
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\dZ$", sCreated);
            byte[] abDigestInput = abNonce.Concat(Encoding.UTF8.GetBytes(sCreated)).Concat(Encoding.UTF8.GetBytes(sPassword)).ToArray();
            Assert.Equal(Convert.ToBase64String(SHA1.Create().ComputeHash(abDigestInput)), xnToken.SelectSingleNode("wsse:Password", ns).InnerText);
        }

        [Fact]
        public void SecurityHeaderCarriesTheUsernameTokenDigest()
        {
            AssertUsernameToken(host.Value.WriteSecurityHeader("admin", "p@ss"), "admin", "p@ss");
            // A missing password is sent as an empty one.
            AssertUsernameToken(host.Value.WriteSecurityHeader("admin", null), "admin", "");
        }

        [Fact]
        public void NoHeaderWithoutAUserName()
        {
            Message message = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:test");
            // An empty user name must leave the message without the header, even when a password
            // is given.
            new CustomMessageInspector("", "secret").BeforeSendRequest(ref message, null);
            Assert.Equal(-1, message.Headers.FindHeader(CustomHeaderNames.CustomHeaderName, CustomHeaderNames.CustomHeaderNamespace));
        }

        [Fact]
        public void ClientBehaviorAddsTheHeaderToWhatIsSent()
        {
            // The port was free only when FreePort released it; the listener binds it afterwards.
            string sBody = host.Value.SendThroughBehavior(TestServers.FreePort(), "viewer", "secret");
            Assert.Contains("hello", sBody);
            AssertUsernameToken(sBody, "viewer", "secret");
        }
    }

    static class TestServers
    {
        /// <summary>
        /// Binding to port 0 lets the system choose an unused port, which is read back and
        /// released. Another process could still take it before the caller binds it.
        /// </summary>
        public static int FreePort()
        {
            System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return iPort;
        }

        /// <summary>
        /// Mono's local event log keeps entries as files; the setting stays for the whole run.
        /// </summary>
        public static void UseLocalEventLog()
        {
            // Setting the same value again is harmless, so each test may call this before touching
            // the event log.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "commoncs-eventlog"));
        }
    }
}
