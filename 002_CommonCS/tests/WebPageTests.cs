/*
 * Tests HHTML's page fetching and parsing and WebClientWithTimeOut against the shared loopback web
 * fixture, which answers the example URLs from registered strings. A closed port and a listener
 * that never replies cover the failure paths. The fetch helpers are expected to return an empty
 * string on failure instead of throwing, and GetWebPageText also logs the failure to the
 * Application event log.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using H;
using Xunit;

namespace CommonCS.Tests
{
    /// <summary>
    /// Shares the one LoopbackWeb fixture with the other tests of this collection, which therefore
    /// do not run in parallel.
    /// </summary>
    [Collection("Loopback web")]
    public class WebPageTests
    {
        readonly LoopbackWeb web;

        public WebPageTests(LoopbackWeb web)
        {
            this.web = web;
        }

        [Fact]
        public void TextBetweenMarkersAndItsMistakes()
        {
            web.Serve("http://pages.example/markers.html", "<html><p>Price: [12.50] USD</p></html>");
            web.Serve("http://pages.example/plain.html", "<html><p>No price today</p></html>");
            // The result is the text between the start marker and the next end marker after it,
            // and it is empty when the markers are absent.
            Assert.Equal("12.50", HHTML.GetTextBetweenMarkers("http://pages.example/markers.html", "[", "]"));
            Assert.Equal(string.Empty, HHTML.GetTextBetweenMarkers("http://pages.example/plain.html", "[", "]"));
            // An end marker before the start marker is passed over.
            web.Serve("http://pages.example/early.html", "<html><p>Range] Price: [12.50] USD</p></html>");
            Assert.Equal("12.50", HHTML.GetTextBetweenMarkers("http://pages.example/early.html", "[", "]"));

            // A refused connection gives no text.
            string sClosed = "http://127.0.0.1:" + TestServers.FreePort() + "/";
            Assert.Throws<WebException>(() => WebRequest.Create(sClosed).GetResponse());
            Assert.Equal(string.Empty, HHTML.GetTextBetweenMarkers(sClosed, "[", "]"));
        }

        [Fact]
        public void WebPageTextAndItsErrorPath()
        {
            TestServers.UseLocalEventLog();
            web.Serve("http://pages.example/quote.html", "<html>quote page</html>");
            Assert.Equal("<html>quote page</html>", HHTML.GetWebPageText("http://pages.example/quote.html"));
            // The overload taking an EventLog returns the same text.
            Assert.Equal("<html>quote page</html>", HHTML.GetWebPageText("http://pages.example/quote.html", new EventLog()));
            // A 404 is not the server's "try later" error: nothing is returned and it is logged.
            Assert.Equal(string.Empty, HHTML.GetWebPageText("http://pages.example/missing.html"));
            Assert.Equal(string.Empty, HHTML.GetWebPageText("http://pages.example/missing.html", new EventLog()));
            using (EventLog el = new EventLog("Application"))
            {
                // The log entry is matched by its source name and by the failed URL in its
                // message.
                Assert.Contains(el.Entries.Cast<EventLogEntry>(), e => e.Source == "HIO.GetWebPageText" && e.Message.Contains("http://pages.example/missing.html"));
            }
        }

        [Fact]
        public void TableRowsOfAFetchedPage()
        {
            web.Serve("http://pages.example/table.html",
                "<html><body><table class=\"head\"><tr><td>Menu</td></tr></table>\n" +
                "<table class=yfnc border=0><tr class=\"hdr\"><td nowrap>Symbol</td><td>&nbsp;Last</td></tr>" +
                "<tr><td><a href=\"/q?s=AT&T\"><b>AT&T</b></a></td><td><font color=red>25.10</font><br></td></tr>" +
                "<tr><td><img src=\"x.png\">IBM</td><td>128.45</td></tr></table></body></html>");
            string sPage = HHTML.GetWebPageText("http://pages.example/table.html");
            // GetTableRows finds the table holding the given text and returns each of its rows as
            // an XElement. This page's loose HTML has unquoted attributes, a bare nowrap, br, a
            // raw & and &nbsp;. Value yields each row's cell text joined, with tags and the
            // non-breaking space gone.
            ArrayList al = HHTML.GetTableRows(sPage, "Symbol");
            Assert.Equal(new[] { "SymbolLast", "AT&T25.10", "IBM128.45" }, al.Cast<XElement>().Select(x => x.Value).ToArray());
            // Text found in no table throws ArgumentOutOfRangeException instead of giving an empty
            // list.
            Assert.Throws<ArgumentOutOfRangeException>(() => HHTML.GetTableRows(sPage, "Volume"));
            // A table written over several lines.
            al = HHTML.GetTableRows("<html><table>\n<tr><td>Symbol</td><td>Last</td></tr>\n<tr><td>IBM</td><td>128.45</td></tr>\n</table></html>", "Symbol");
            Assert.Equal(new[] { "SymbolLast", "IBM128.45" }, al.Cast<XElement>().Select(x => x.Value).ToArray());
        }

        [Fact]
        public void WebClientWithTimeOutGivesUpOnASilentServer()
        {
            web.Serve("http://pages.example/client.html", "fetched by WebClient");
            using (WebClientWithTimeOut wc = new WebClientWithTimeOut())
            {
                Assert.Equal("fetched by WebClient", wc.DownloadString("http://pages.example/client.html"));
            }

            // Port 0 lets the system pick a free port, and the listener accepts connections but
            // never answers, so only the client's timeout can end the download.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                using (WebClientWithTimeOut wc = new WebClientWithTimeOut(500))
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    // With a 500 ms timeout the download must fail with status Timeout well inside
                    // the 10 second bound instead of hanging.
                    WebException we = Assert.Throws<WebException>(() => wc.DownloadString("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/"));
                    Assert.Equal(WebExceptionStatus.Timeout, we.Status);
                    Assert.True(sw.ElapsedMilliseconds < 10000);
                }
            }
            finally
            {
                // Stopped in finally so the port is released even when an assertion fails.
                silent.Stop();
            }
        }
    }
}
