/*
 * Tests the reading of rating changes and insider trades from pages that a shared loopback web
 * fixture serves in place of the real sites. Each test registers HTML for a URL with web.Serve,
 * then calls HInvestment directly or through the hosted application. It checks the tickers found
 * and the advanced last-check date. Page builds the nested div path the reader expects, and Item
 * builds one list entry of title and date. A later Serve replaces an earlier page for the same
 * URL, so each test registers every URL it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonCS.Stubs;
using H;
using Xunit;

namespace CommonCS.Tests
{
    /// <summary>
    /// Joins the collection that shares the one LoopbackWeb fixture, which also keeps these tests
    /// from running in parallel with the fixture's other users.
    /// </summary>
    [Collection("Loopback web")]
    public class RatingChangeTests
    {
        const string sPage1 = "http://www.mysmartrend.com/stock-analyst-upgrades-downgrades";
        const string sPage2 = "http://www.mysmartrend.com/stock-analyst-upgrades-downgrades?page=2";
        readonly LoopbackWeb web;

        public RatingChangeTests(LoopbackWeb web)
        {
            this.web = web;
        }

        /// <summary>
        /// The title carries the ticker in parentheses and the action word. The date is
        /// month/day/year - hours:minutes, so 03/04/2010 - 10:30 is 4 March 2010 at 10:30.
        /// </summary>
        static string Item(string sTitle, string sCreated)
        {
            return "<li><div class=\"views-field-title\"><span><a href=\"/n\">" + sTitle + "</a></span></div>" +
                "<div class=\"views-field-created\"><span>" + sCreated + "</span></div></li>";
        }

        /// <summary>
        /// The list sits where the reader's path looks for it: body/div/div[2]/div/div[2]/div/div[2]/div/ul.
        /// </summary>
        static string Page(params string[] asItems)
        {
            return "<html><body><div><div>Header</div><div><div><div>Menu</div><div><div><div>Side</div><div><div><ul>"
                + string.Concat(asItems) + "</ul></div></div></div></div></div></div></div></body></html>";
        }

        /// <summary>
        /// Page one holds an upgrade and a downgrade on 4 March and an upgrade on 1 March, before
        /// the 2 March check. Page two holds two upgrades on 5 March, one for a ticker no caller
        /// watches.
        /// </summary>
        static void ServeRatingChanges(LoopbackWeb web)
        {
            web.Serve(sPage1, Page(
                Item("Goldman Sachs Upgrades Acme Corp (ACME) to Buy", "03/04/2010 - 10:30"),
                Item("Citi Downgrades Zed Inc (ZED) to Sell", "03/04/2010 - 09:15"),
                Item("Jefferies Upgrades Old News Co (OLD) to Hold", "03/01/2010 - 08:00")));
            web.Serve(sPage2, Page(
                Item("UBS upgrades Beta Labs (BETA) to Buy", "03/05/2010 - 16:45"),
                Item("UBS upgrades Not Watched (NOTW) to Buy", "03/05/2010 - 12:00")));
        }

        [Fact]
        public void QualifiedUpgradesSinceTheLastCheck()
        {
            ServeRatingChanges(web);
            DateTime dt = new DateTime(2010, 3, 2);
            // Of the watched tickers, ACME and BETA were upgraded after 2 March, in page order.
            // ZED was downgraded and OLD's upgrade on 1 March is too early. dt comes back moved to
            // the newest change found, 5 March 16:45 from page two.
            List<string> list = HInvestment.GetQualifiedStocksWithRatingChange(new List<string> { "ACME", "BETA", "ZED", "OLD" }, HInvestment.RatingChange.UP_GRADE, ref dt);
            Assert.Equal(new[] { "ACME", "BETA" }, list.ToArray());
            Assert.Equal(new DateTime(2010, 3, 5, 16, 45, 0), dt);

            // A second check from that time finds nothing new.
            Assert.Empty(HInvestment.GetQualifiedStocksWithRatingChange(new List<string> { "ACME", "BETA" }, HInvestment.RatingChange.UP_GRADE, ref dt));

            DateTime dtDown = new DateTime(2010, 3, 2);
            // The action word "downgrade" matches "Downgrades" in the title regardless of case;
            // only ZED qualifies, and dtDown moves to its time.
            Assert.Equal(new[] { "ZED" }, HInvestment.GetRantingChange("downgrade", ref dtDown).ToArray());
            Assert.Equal(new DateTime(2010, 3, 4, 9, 15, 0), dtDown);

            // Page two is read against the last check too, not against page one's newest date.
            web.Serve(sPage2, Page(Item("UBS downgrades Beta Labs (BETA) to Sell", "03/03/2010 - 16:45")));
            // Reset so both pages are read against 2 March. BETA's downgrade on 3 March is older
            // than ZED's on 4 March yet still counts, and dtDown keeps the newest time, ZED's.
            dtDown = new DateTime(2010, 3, 2);
            Assert.Equal(new[] { "ZED", "BETA" }, HInvestment.GetRantingChange("downgrade", ref dtDown).ToArray());
            Assert.Equal(new DateTime(2010, 3, 4, 9, 15, 0), dtDown);
        }

        [Fact]
        public void PageKeepsTheLastCheckInItsCookie()
        {
            ServeRatingChanges(web);
            // Through the hosted page, the cookie value is the last-check date as a string. The
            // result lists the qualifying ticker and then the new last-check date as its final
            // element.
            string[] asResult = HostedRequestTests.host.Value.TickersRatingChange(web.Port, new DateTime(2010, 3, 2).ToString());
            Assert.Equal(new[] { "ZED", new DateTime(2010, 3, 4, 9, 15, 0).ToString() }, asResult);
            // Without a cookie the check starts from today, after every change on the pages.
            Assert.Equal(new[] { DateTime.Parse(DateTime.Now.ToShortDateString()).ToString() },
                HostedRequestTests.host.Value.TickersRatingChange(web.Port, null));
        }

        [Fact]
        public void InsiderTradesFromEveryDatedPage()
        {
            // Format template for one report page: {0} is the page's date heading and {1} its
            // rows, and the links in the center element name the older dated pages the reader
            // follows.
            string sCenter = "<html><body><table><tr><td>Menu</td></tr></table><table><tr><td><center>" +
                "<a href=\"insider_report_0303.html\">Mar 3</a> <a href=\"insider_report_0302.html\">Mar 2</a></center>" +
                "<div><h1><b>{0}</b></h1></div><table id=\"insidertbdet\">" +
                "<tr><th>Ticker</th><th>Company</th><th>Insider</th><th>Type</th><th>Shares</th><th>Price</th></tr>{1}</table></td></tr></table></body></html>";
            // Row cells: ticker link, company, insider, type, shares, price, a filler cell, time
            // and trade date.
            string sRow = "<tr><td><a href=\"/t\">{0}</a></td><td>Co</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>x</td><td>{5}</td><td>{6}</td></tr>";
            // The main page is dated 4 March. Its second row has an empty ticker, which the
            // expected output fills with the row above's AT&T.
            web.Serve("http://insider-monitor.com/insider_stock_trading_report.html", string.Format(sCenter, "March 4, 2010",
                string.Format(sRow, "AT&amp;T", "Smith John", "Purchase", "1000", "25.10", "16:05", "2010-03-02") +
                string.Format(sRow, "", "Doe Jane", "Sale", "250.0", "25.40", "17:30", "2010-03-03")));
            web.Serve("http://insider-monitor.com/insider_report_0303.html", string.Format(sCenter, "March 3, 2010",
                string.Format(sRow, "ACME", "Roe Rick", "Purchase", "5,000", "12.00", "09:00", "2010-03-01")));
            // The 2 March page has no rows and adds nothing.
            web.Serve("http://insider-monitor.com/insider_report_0302.html", string.Format(sCenter, "March 2, 2010", ""));

            // Each trade becomes ticker|insider|type|shares|price|page date with time|trade date.
            // Entities are decoded, and shares and prices lose separators and trailing zeros
            // (5,000 becomes 5000, 25.10 becomes 25.1). The heading March 3, 2010 with 09:00
            // becomes 2010-03-03 09:00.
            Assert.Equal(new[] {
                "AT&T|Smith John|Purchase|1000|25.1|2010-03-04 16:05|2010-03-02",
                "AT&T|Doe Jane|Sale|250|25.4|2010-03-04 17:30|2010-03-03",
                "ACME|Roe Rick|Purchase|5000|12|2010-03-03 09:00|2010-03-01" }, HostedRequestTests.host.Value.InsiderTrades(web.Port));
        }

        [Fact]
        public void UnreadableItemIsLoggedToTheLoggingService()
        {
            // The address of the logging service is the one in the test application's configuration.
            using (LoggingService logging = new LoggingService("http://127.0.0.1:48917/LogSilverlightEnabled.svc"))
            {
                // The first item's date cannot be parsed, so that item is dropped and logged,
                // while BETA, upgraded on 3 March, is still returned.
                web.Serve(sPage1, Page(
                    Item("Goldman Sachs Upgrades Acme Corp (ACME) to Buy", "not a date"),
                    Item("UBS upgrades Beta Labs (BETA) to Buy", "03/03/2010 - 16:45")));
                web.Serve(sPage2, Page());
                // ConfiguredDomain runs the call under the test application's configuration, whose
                // logging client posts to this stub; exactly one LogMessage call is expected, for
                // the one bad item.
                Assert.Equal(new[] { "BETA" }, ConfiguredDomain.Run(d => d.GetRantingChange(web.Port, "upgrade", new DateTime(2010, 3, 2))));
                string[] asMessages = logging.Messages;
                Assert.Single(asMessages);
                Assert.StartsWith("LogMessage: GetRantingChange() error: ", asMessages[0]);
            }
        }
    }
}
