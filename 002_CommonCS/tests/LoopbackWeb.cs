/*
 * A loopback HTTP proxy for tests. The constructor starts a TcpListener on a free port, starts a
 * background accept thread and points WebRequest.DefaultWebProxy at the listener. Each connection
 * gets its own thread, which reads the request line, the headers and any Content-Length body. It
 * then answers with a page registered by Serve (matched on the full URI), relays to a base
 * registered by Forward (matched on host), or replies 404. Both maps share the lock on dictPages,
 * so tests can register while handler threads read. Dispose restores the earlier proxy and stops
 * the listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace CommonCS.Tests
{
    /// <summary>
    /// A web proxy on 127.0.0.1 that WebRequest.DefaultWebProxy points at while the tests of the
    /// page readers run. It answers the fixed addresses in the code with the pages a test gives it,
    /// forwards requests for a named host to a loopback service, and says 404 to anything else, so
    /// nothing leaves this machine.
    /// </summary>
    public class LoopbackWeb : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Port reads the chosen one back after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Dictionary<string, string> dictPages = new Dictionary<string, string>();
        /// <summary>
        /// Host keys ignore case; this map is guarded by the lock on dictPages, not by its own.
        /// </summary>
        readonly Dictionary<string, string> dictForward = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Field initializers run before the constructor body replaces the proxy, so this holds the
        /// one in force before, which Dispose puts back.
        /// </summary>
        readonly IWebProxy proxyBefore = WebRequest.DefaultWebProxy;

        public LoopbackWeb()
        {
            // Start must come before Port is read, because LocalEndpoint only carries the assigned
            // port once the socket is bound.
            listener.Start();
            // A background thread keeps a blocked AcceptTcpClient from holding the test process
            // open.
            new Thread(Accept) { IsBackground = true }.Start();
            UseProxy(Port);
        }

        /// <summary>
        /// Sends this domain's web requests through the proxy on iPort, loopback addresses aside.
        /// </summary>
        public static void UseProxy(int iPort)
        {
            // The second argument is BypassOnLocal, so requests to local addresses go direct
            // instead of through the proxy.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + iPort + "/", true);
        }

        public int Port
        {
            // Only meaningful after Start; before it the endpoint still has port 0.
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Serve(string sUrl, string sPage)
        {
            // Registering the same URL again replaces its page.
            lock (dictPages) dictPages[sUrl] = sPage;
        }

        /// <summary>
        /// Requests for sHost go on to sBase, e.g. "http://127.0.0.1:5000", path and query kept.
        /// </summary>
        public void Forward(string sHost, string sBase)
        {
            lock (dictPages) dictForward[sHost] = sBase;
        }

        /// <summary>
        /// Runs until Stop makes AcceptTcpClient throw; the catches let the thread end quietly.
        /// </summary>
        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    // One thread per connection, so a slow relay does not hold up other requests;
                    // client is declared inside the loop, so each lambda captures its own.
                    new Thread(() => Handle(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Reads a byte at a time so nothing past the line is consumed and the body stays in the
        /// stream. Each byte becomes one char, CR is dropped, and end of stream returns what was
        /// read, or an empty string, which ends the header loop.
        /// </summary>
        static string ReadLine(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') sb.Append((char)b);
            }
            return sb.ToString();
        }

        void Handle(TcpClient client)
        {
            using (client)
            using (NetworkStream ns = client.GetStream())
            {
                string[] asRequest = ReadLine(ns).Split(' ');
                Dictionary<string, string> dictHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string sLine;
                while ((sLine = ReadLine(ns)) != string.Empty)
                {
                    int i = sLine.IndexOf(':');
                    // The name runs up to the first colon; a repeated header name keeps its last
                    // value.
                    dictHeaders[sLine.Substring(0, i)] = sLine.Substring(i + 1).Trim();
                }
                // A client that sent Expect waits for 100 Continue before sending the body, so
                // without this reply the body read below would stall.
                if (dictHeaders.ContainsKey("Expect"))
                {
                    byte[] abContinue = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    ns.Write(abContinue, 0, abContinue.Length);
                }
                // With no Content-Length the body is taken as empty.
                byte[] abBody = new byte[dictHeaders.ContainsKey("Content-Length") ? int.Parse(dictHeaders["Content-Length"]) : 0];
                // Read may return fewer bytes than asked, so it loops until the buffer is full.
                for (int iRead = 0; iRead < abBody.Length;)
                    iRead += ns.Read(abBody, iRead, abBody.Length - iRead);

                Uri uri = new Uri(asRequest[1]);
                string sPage, sBase;
                int iStatus = 200;
                string sContentType = "text/html; charset=utf-8";
                byte[] abReply;
                lock (dictPages)
                {
                    dictPages.TryGetValue(uri.AbsoluteUri, out sPage);
                    dictForward.TryGetValue(uri.Host, out sBase);
                }
                // A served page wins over a forward for the same host.
                if (sPage != null)
                {
                    abReply = Encoding.UTF8.GetBytes(sPage);
                }
                else if (sBase != null)
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sBase + uri.PathAndQuery);
                    // Without this the relayed request would go through DefaultWebProxy, which is
                    // this listener.
                    request.Proxy = null;
                    request.Method = asRequest[0];
                    // Only Content-Type and SOAPAction are passed on from the client's headers.
                    if (dictHeaders.ContainsKey("Content-Type")) request.ContentType = dictHeaders["Content-Type"];
                    if (dictHeaders.ContainsKey("SOAPAction")) request.Headers["SOAPAction"] = dictHeaders["SOAPAction"];
                    // An empty body opens no request stream, so methods such as GET are sent
                    // without one.
                    if (abBody.Length > 0)
                    {
                        using (Stream s = request.GetRequestStream()) s.Write(abBody, 0, abBody.Length);
                    }
                    HttpWebResponse response;
                    try
                    {
                        response = (HttpWebResponse)request.GetResponse();
                    }
                    catch (WebException we)
                    {
                        // Error statuses raise WebException; its Response carries the service's
                        // status and body, which are relayed as they are.
                        response = (HttpWebResponse)we.Response;
                    }
                    using (response)
                    using (MemoryStream ms = new MemoryStream())
                    {
                        response.GetResponseStream().CopyTo(ms);
                        abReply = ms.ToArray();
                        iStatus = (int)response.StatusCode;
                        sContentType = response.ContentType;
                    }
                }
                else
                {
                    iStatus = 404;
                    abReply = Encoding.UTF8.GetBytes("<html><body>Not here</body></html>");
                }
                // The reason phrase is OK, Not Found, or Error for any other status. Connection:
                // close matches the using blocks, which close the socket after one reply.
                byte[] abHead = Encoding.ASCII.GetBytes("HTTP/1.1 " + iStatus + " " + (iStatus == 200 ? "OK" : iStatus == 404 ? "Not Found" : "Error")
                    + "\r\nContent-Type: " + sContentType + "\r\nContent-Length: " + abReply.Length + "\r\nConnection: close\r\n\r\n");
                ns.Write(abHead, 0, abHead.Length);
                ns.Write(abReply, 0, abReply.Length);
            }
        }

        public void Dispose()
        {
            // Restores the proxy the constructor replaced, then stops the listener, which ends
            // Accept.
            WebRequest.DefaultWebProxy = proxyBefore;
            listener.Stop();
        }
    }

    /// <summary>
    /// The tests that change WebRequest.DefaultWebProxy share one proxy and run one at a time.
    /// </summary>
    [CollectionDefinition("Loopback web")]
    public class LoopbackWebCollection : ICollectionFixture<LoopbackWeb>
    {
    }
}
