/*
 * Serves fixed HTML pages to the HInvestment page readers through the shared loopback fixture and
 * checks the parsed figures. The readers covered are quote summary, company profile, key
 * statistics written into a DataRow, quarterly and annual balance sheets, analyst opinions, and a
 * ticker list. Each test registers page text for the exact address a reader fetches with web.Serve
 * before calling it, and most also serve a bare or altered page to check the unavailable case. The
 * last test runs a local StockQuoteService instead and forwards the service host to it, counting
 * requests to observe retries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CommonCS.restfulwebservicesReference;
using CommonCS.Stubs;
using H;
using Xunit;

namespace CommonCS.Tests
{
    /// <summary>
    /// The page readers of HInvestment against pages made for the test, served for the fixed
    /// addresses in the code by the loopback proxy.
    /// </summary>
    [Collection("Loopback web")]
    public class InvestmentPageTests
    {
        /// <summary>
        /// The shared fixture of the collection. xUnit runs tests in one collection one at a time,
        /// so pages served by different tests do not overlap in time.
        /// </summary>
        readonly LoopbackWeb web;

        public InvestmentPageTests(LoopbackWeb web)
        {
            this.web = web;
            // Readers can log failures, as the ticker list case shows, so the local event log is
            // set before any test body runs.
            TestServers.UseLocalEventLog();
        }

        [Fact]
        public void SummaryOfAQuotePage()
        {
            // Each value sits in the cell after its label. The date cell holds only month and day,
            // and ranges hold two spans split by a dash.
            web.Serve("http://finance.yahoo.com/q?s=SPY",
                "<div><span class=\"time_rtq\"><span id=\"t\">Jan 4</span></span>" +
                "<span class=\"time_rtq_ticker\"><span id=\"p\">113.33</span></span></div><table>" +
                "<tr><th>Prev Close:</th><td>111.44</td></tr><tr><th>Open:</th><td>112.37</td></tr>" +
                "<tr><th>NAV<sup>1</sup>:</th><td>111.45</td></tr>" +
                "<tr><th>Day's Range:</th><td><span>112.37</span> - <span>113.39</span></td></tr>" +
                "<tr><th>52wk Range:</th><td><span>67.10</span> - <span>115.14</span></td></tr>" +
                "<tr><th>Volume:</th><td>118,944,600</td></tr><tr><th>Avg Vol (3m):</th><td>173,486,000</td></tr>" +
                "<tr><th>P/E (ttm):</th><td>17.25</td></tr><tr><th>Yield (ttm):</th><td>1.91%</td></tr>" +
                "<tr><th>Net Assets:</th><td>85.04B</td></tr><tr><th>EPS <span class=\"small\">(ttm)</span>:</th><td>6.57</td></tr>" +
                "<tr><th>Market Cap:</th><td>1.2T</td></tr></table>");
            HInvestment.StockSummary ss = HInvestment.GetSummary("SPY");
            Assert.Equal(new[] { 1, 4 }, new[] { ss.dtTradeDate.Month, ss.dtTradeDate.Day });
            // With no year on the page, the trade date is expected to fall within the past year
            // and never in the future.
            Assert.True(ss.dtTradeDate <= DateTime.Now && ss.dtTradeDate > DateTime.Now.AddYears(-1));
            // Volumes lose their thousands separators, so 118,944,600 reads as 118944600. The
            // yield 1.91% stays 1.91, not a fraction.
            Assert.Equal(new[] { 113.33f, 111.44f, 112.37f, 111.45f, 112.37f, 113.39f, 67.10f, 115.14f, 118944600f, 173486000f, 17.25f, 1.91f, 6.57f },
                new[] { ss.fLastTradePrice, ss.fPrevClosePrice, ss.fOpenPrice, ss.fNAV, ss.fMinPrice, ss.fMaxPrice, ss.fFiftyTwoWkMin,
                    ss.fFiftyTwoWkMax, ss.fTradingVolume, ss.fAveVolumeThreeMo, ss.fPE, ss.fYield, ss.fEPS });
            // Suffixes scale the number: 85.04B is 85.04 × 10^9 and 1.2T is 1.2 × 10^12. A
            // tolerance is used because the fields are floats.
            Assert.Equal(85.04e9, ss.fNetAssets, 1e4);
            Assert.Equal(1.2e12, ss.fMarketCap, 1e6);

            // A page without the figures leaves every field unset.
            web.Serve("http://finance.yahoo.com/q?s=NONE", "<html>No such ticker</html>");
            HInvestment.StockSummary ssNone = HInvestment.GetSummary("NONE");
            // NaN marks a field the page did not supply.
            Assert.True(float.IsNaN(ssNone.fLastTradePrice) && float.IsNaN(ssNone.fMarketCap));
        }

        [Fact]
        public void ProfileOfACompany()
        {
            web.Serve("http://finance.yahoo.com/q/pr?s=ABC",
                "<table><tr><td>Index Membership:</td><td class=\"yfnc_tabledata1\"><a href=\"/q?s=^DJI\">Dow Jones Industrial</a><br>" +
                "<a href=\"/q?s=^GSPC\">S&amp;P 500</a></td></tr>" +
                "<tr><td>Sector:</td><td class=\"yfnc_tabledata1\"><a href=\"/s\">Technology</a></td></tr>" +
                "<tr><td>Industry:</td><td class=\"yfnc_tabledata1\"><a href=\"/i\">Diversified Computer Systems &amp; Services</a></td></tr>" +
                "<tr><td>Full Time Employees:</td><td class=\"yfnc_tabledata1\">398,455</td></tr></table>");
            HInvestment.StockProfile sp = HInvestment.GetProfile("ABC");
            // Index links are joined by a comma without a space, and &amp; is decoded to &.
            Assert.Equal("Dow Jones Industrial,S&P 500", sp.sIndexMembership);
            Assert.Equal("Technology", sp.sSector);
            Assert.Equal("Diversified Computer Systems & Services", sp.sIndustry);
            // "398,455" is read as an integer with the separator dropped.
            Assert.Equal(398455, sp.iFullTimeEmployeeCount);
        }

        /// <summary>
        /// Label and cell pairs in page order. Most cells are N/A; only the few with values are
        /// checked below.
        /// </summary>
        static readonly string[,] asKeyStatistics = {
            { "Market Cap (intraday)", "<span id=\"m\">47.65B</span>" }, { "Enterprise Value (Mar 4, 2010)", "N/A" },
            { "Trailing P/E (ttm, intraday)", "15.20" }, { "Forward P/E (fye Jun 30, 2011)", "N/A" }, { "PEG Ratio (5 yr expected)", "N/A" },
            { "Price/Sales (ttm)", "N/A" }, { "Price/Book (mrq)", "N/A" }, { "Enterprise Value/Revenue (ttm)", "N/A" },
            { "Enterprise Value/EBITDA (ttm)", "N/A" }, { "Fiscal Year Ends", "Jun 30, 2010" }, { "Most Recent Quarter (mrq)", "N/A" },
            { "Profit Margin (ttm)", "N/A" }, { "Operating Margin (ttm)", "N/A" }, { "Return on Assets (ttm)", "N/A" },
            { "Return on Equity (ttm)", "N/A" }, { "Revenue (ttm)", "N/A" }, { "Revenue Per Share (ttm)", "N/A" },
            { "Qtrly Revenue Growth (yoy)", "N/A" }, { "Gross Profit (ttm)", "N/A" }, { "EBITDA (ttm)", "N/A" },
            { "Net Income Avl to Common (ttm)", "N/A" }, { "Diluted EPS (ttm)", "N/A" }, { "Qtrly Earnings Growth (yoy)", "N/A" },
            { "Total Cash (mrq)", "N/A" }, { "Total Cash Per Share (mrq)", "N/A" }, { "Total Debt (mrq)", "N/A" },
            { "Total Debt/Equity (mrq)", "N/A" }, { "Current Ratio (mrq)", "N/A" }, { "Book Value Per Share (mrq)", "N/A" },
            { "Operating Cash Flow (ttm)", "N/A" }, { "Levered Free Cash Flow (ttm)", "N/A" }, { "Beta", "N/A" },
            { "52-Week Change", "N/A" }, { "S&P500 52-Week Change", "N/A" }, { "52-Week High (Jan 19, 2010)", "N/A" },
            { "52-Week Low (Mar 9, 2009)", "N/A" }, { "50-Day Moving Average", "N/A" }, { "200-Day Moving Average", "N/A" },
            { "Avg Vol (3 month)", "1,234,567" }, { "Avg Vol (10 day)", "N/A" }, { "Shares Outstanding", "N/A" }, { "Float", "N/A" },
            { "% Held by Insiders", "12.5%" }, { "% Held by Institutions", "N/A" }, { "Shares Short (as of Feb 12, 2010)", "N/A" },
            { "Short Ratio (as of Feb 12, 2010)", "N/A" }, { "Short % of Float (as of Feb 12, 2010)", "N/A" },
            { "Shares Short (prior month)", "N/A" }, { "Forward Annual Dividend Rate", "N/A" }, { "Forward Annual Dividend Yield", "N/A" },
            { "5 Year Average Dividend Yield", "N/A" }, { "Payout Ratio", "N/A" }, { "Dividend Date", "N/A" },
            { "Ex-Dividend Date", "N/A" }, { "Last Split Factor (new per old)", "2:1" }, { "Last Split Date", "N/A" } };

        [Fact]
        public void KeyStatisticsFillTheRow()
        {
            // The page opens with the Income Statement link and closes with the help link. The XYZ
            // page below holds only the first text and is treated as unavailable.
            StringBuilder sb = new StringBuilder("<html><body><a href=\"/q/is?s=ABC\">Income Statement</a><table><tr><td><b>Valuation Measures</b></td></tr>");
            for (int i = 0; i < asKeyStatistics.GetLength(0); i++)
            {
                // Each label carries a trailing colon and sits in a tablehead1 cell, with its
                // value in the tabledata1 cell after it.
                sb.Append("<tr><td class=\"yfnc_tablehead1\" width=\"74%\">" + asKeyStatistics[i, 0] + ":</td><td class=\"yfnc_tabledata1\">" + asKeyStatistics[i, 1] + "</td></tr>\n");
            }
            sb.Append("</table><a href=\"/help\">Key Statistics Help</a></body></html>");
            web.Serve("http://finance.yahoo.com/q/ks?s=ABC", sb.ToString());

            // The row has columns for only some statistics; labels without a column are expected
            // to be skipped without error.
            DataTable dt = new DataTable();
            dt.Columns.Add("Ticker", typeof(string));
            dt.Columns.Add("Log_Date", typeof(DateTime));
            foreach (string sColumn in new[] { "Market_Cap", "Trailing_PE", "Average_Volume_3_month", "Held_by_Insiders", "Beta" })
                dt.Columns.Add(sColumn, typeof(float));
            dt.Columns.Add("Fiscal_Year_Ends", typeof(DateTime));
            dt.Columns.Add("Last_Split_Factor", typeof(string));
            DataRow dr = dt.NewRow();

            Assert.True(HInvestment.UpdateKeyStatistics("ABC", new DateTime(2010, 3, 5), dr));
            Assert.Equal("ABC", dr["Ticker"]);
            Assert.Equal(new DateTime(2010, 3, 5), dr["Log_Date"]);
            // 47.65B is scaled by 10^9, and 12.5% becomes the fraction 0.125, unlike the summary
            // page's yield. N/A leaves Beta null, and "Jun 30, 2010" is parsed as a date.
            Assert.Equal(47.65e9, (float)dr["Market_Cap"], 1e4);
            Assert.Equal(15.2f, dr["Trailing_PE"]);
            Assert.Equal(1234567f, dr["Average_Volume_3_month"]);
            Assert.Equal(0.125f, (float)dr["Held_by_Insiders"], 5);
            Assert.True(dr.IsNull("Beta"));
            Assert.Equal(new DateTime(2010, 6, 30), dr["Fiscal_Year_Ends"]);
            Assert.Equal("2:1", dr["Last_Split_Factor"]);

            // A short page is taken as unavailable and leaves the row alone.
            web.Serve("http://finance.yahoo.com/q/ks?s=XYZ", "<html>Income Statement</html>");
            DataRow drOther = dt.NewRow();
            // A false result leaves every column untouched, so Ticker is still null.
            Assert.False(HInvestment.UpdateKeyStatistics("XYZ", DateTime.Today, drOther));
            Assert.True(drOther.IsNull("Ticker"));
        }

        /// <summary>
        /// Builds a page with two period columns. Only the first column's cash and total current
        /// assets vary, and Accounts Payable is written in parentheses to mean a negative amount.
        /// </summary>
        static string BalanceSheetPage(string sDate1, string sDate2, string sCash1, string sTotal1)
        {
            return "<html><body><TABLE width=\"100%\"><TR><TD><TABLE class=\"yfnc_tabledata1\">" +
                "<TR><TD>Period Ending</TD><TD>" + sDate1 + "</TD><TD>" + sDate2 + "</TD></TR>" +
                "<tr><td colspan=\"3\">Current&nbsp;Assets</td></tr>" +
                "<tr><td></td><td>Cash And Cash Equivalents</td><td>" + sCash1 + "</td><td>900</td></tr>" +
                "<tr><td>Total Current Assets</td><td>" + sTotal1 + "</td><td>4,500</td></tr>" +
                "<tr><td></td><td>Accounts Payable</td><td>(1,200)</td><td>800</td></tr>" +
                "<tr><td>Total Stockholder Equity</td><td>2,000</td><td>1,900</td></tr>" +
                "</TABLE></TD></TR></TABLE></body></html>";
        }

        [Fact]
        public void BalanceSheetsQuarterlyThenAnnual()
        {
            // Quarterly sheets come from the plain address and annual ones from the &annual
            // address. The result lists quarterly sheets first, then annual ones, each in page
            // column order.
            web.Serve("http://finance.yahoo.com/q/bs?s=ABC", BalanceSheetPage("Dec 31, 2009", "Sep 30, 2009", "1,000", "5,000"));
            web.Serve("http://finance.yahoo.com/q/bs?s=ABC&annual", BalanceSheetPage("Jun 30, 2009", "Jun 30, 2008", "3,000", "7,000"));
            HInvestment.BalacneSheet[] abs = HInvestment.GetBalanceSheet("ABC");
            Assert.Equal(new[] { new DateTime(2009, 12, 31), new DateTime(2009, 9, 30), new DateTime(2009, 6, 30), new DateTime(2008, 6, 30) },
                abs.Select(b => b.dtEndingDate).ToArray());
            // Figures are in thousands: 1,000 becomes 1000000 and (1,200) becomes -1200000.
            Assert.Equal(new[] { 1000000f, 900000f, 3000000f, 900000f }, abs.Select(b => b.fCashAndCashEquivalents).ToArray());
            Assert.Equal(new[] { 5000000f, 4500000f, 7000000f, 4500000f }, abs.Select(b => b.fTotalCurrentAssets).ToArray());
            Assert.Equal(-1200000f, abs[0].fAccountsPayable);
            Assert.Equal(1900000f, abs[1].fTotalStockholderEquity);

            // A page that writes every table tag in capitals.
            string sUpper = Regex.Replace(BalanceSheetPage("Dec 31, 2009", "Sep 30, 2009", "1,000", "5,000"), "</?t[rd]", m => m.Value.ToUpper());
            web.Serve("http://finance.yahoo.com/q/bs?s=UP", sUpper);
            web.Serve("http://finance.yahoo.com/q/bs?s=UP&annual", sUpper);
            abs = HInvestment.GetBalanceSheet("UP");
            Assert.Equal(new[] { 1000000f, 900000f, 1000000f, 900000f }, abs.Select(b => b.fCashAndCashEquivalents).ToArray());

            web.Serve("http://finance.yahoo.com/q/bs?s=NONE", "<html>No balance sheet</html>");
            web.Serve("http://finance.yahoo.com/q/bs?s=NONE&annual", "<html>No balance sheet</html>");
            // A page without the table gives an empty array, not null.
            Assert.Empty(HInvestment.GetBalanceSheet("NONE"));
        }

        [Fact]
        public void OpinionsTargetsTrendsAndRatingChanges()
        {
            // 1000 dots pad the page ahead of the heading. The page ends with the "Data provided
            // by" footer, which the second case removes.
            string sPage = "<html><body><div>" + new string('.', 1000) + "</div><h1>Analyst Opinion</h1>\n" +
                "<table class=\"yfnc_datamodoutline1\" width=\"100%\"><tr><td class=\"yfnc_tablehead1\">Recommendation Summary</td><td>&nbsp;</td></tr><tr><td>Mean Recommendation (this week):</td><td class=\"yfnc_tabledata1\">1.8</td></tr><tr><td>Mean Recommendation (last week):</td><td class=\"yfnc_tabledata1\">2.1</td></tr></table>\n" +
                "<table><tr><td>Mean Target:</td><td>45.50</td></tr><tr><td>Median Target:</td><td>44.00</td></tr><tr><td>High Target:</td><td>60.00</td></tr>" +
                "<tr><td>Low Target:</td><td>30.00</td></tr><tr><td>No. of Brokers:</td><td>12</td></tr></table>\n" +
                "<table><tr><td></td><td>This Month</td><td>Last Month</td><td>Two Months Ago</td><td>Three Months Ago</td></tr>" +
                "<tr><td>Strong Buy</td><td>12</td><td>11</td><td>10</td><td>9</td></tr><tr><td>Buy</td><td>5</td><td>6</td><td>7</td><td>8</td></tr>" +
                "<tr><td>Hold</td><td>3</td><td>3</td><td>3</td><td>3</td></tr><tr><td>Underperform</td><td>1</td><td>0</td><td>0</td><td>0</td></tr>" +
                "<tr><td>Sell</td><td>0</td><td>1</td><td>2</td><td>3</td></tr></table>\n" +
                "<table><tr><td>Date</td><td>Research Firm</td><td>Action</td><td>From</td><td>To</td></tr>" +
                "<tr><td>2010-03-04</td><td>Goldman Sachs</td><td>Upgrade</td><td>Neutral</td><td>Buy</td></tr>" +
                "<tr><td>2010-02-11</td><td>Morgan Stanley</td><td>Downgrade</td><td>Overweight</td><td>Equal</td></tr>" +
                "<tr><td>2010-01-05</td><td>Barclays</td><td>Initiated</td><td></td><td>Buy</td></tr></table>\n" +
                "<p>Data provided by <a href=\"/thomson\">Thomson Reuters</a></p></body></html>";
            web.Serve("http://finance.yahoo.com/q/ao?s=ABC", sPage);

            float fMeanThisWeek, fMeanLastWeek, fMeanTarget, fMedianTarget, fHighTarget, fLowTarget;
            int iBrokerNo;
            int[] iarCurrentMonth, iarLastMonth, iarTwoMonth, iarThreeMonth;
            ArrayList alUD;
            HInvestment.GetOpinions("ABC", "Abc Corp", out fMeanThisWeek, out fMeanLastWeek, out fMeanTarget, out fMedianTarget, out fHighTarget,
                out fLowTarget, out iBrokerNo, out iarCurrentMonth, out iarLastMonth, out iarTwoMonth, out iarThreeMonth, out alUD, new EventLog());
            Assert.Equal(new[] { 1.8f, 2.1f, 45.5f, 44f, 60f, 30f }, new[] { fMeanThisWeek, fMeanLastWeek, fMeanTarget, fMedianTarget, fHighTarget, fLowTarget });
            Assert.Equal(12, iBrokerNo);
            // Each month array holds the Strong Buy, Buy, Hold, Underperform and Sell counts from
            // one column of the trend table.
            Assert.Equal(new[] { 12, 5, 3, 1, 0 }, iarCurrentMonth);
            Assert.Equal(new[] { 11, 6, 3, 0, 1 }, iarLastMonth);
            Assert.Equal(new[] { 10, 7, 3, 0, 2 }, iarTwoMonth);
            Assert.Equal(new[] { 9, 8, 3, 0, 3 }, iarThreeMonth);
            // Upgrade maps to 1, Downgrade to -1 and Initiated to 0. The empty From cell gives an
            // empty previous rating, hence the two spaces.
            Assert.Equal(new[] { "2010-03-04 Goldman Sachs 1 Neutral Buy", "2010-02-11 Morgan Stanley -1 Overweight Equal", "2010-01-05 Barclays 0  Buy" },
                alUD.Cast<UpDown>().Select(u => u.dtReport_Date.ToString("yyyy-MM-dd") + " " + u.sReseachFirm + " " + u.iAction + " " + u.sPreviousRating + " " + u.sCurrentRating).ToArray());

            // Without the provider's footer the page counts as unavailable.
            web.Serve("http://finance.yahoo.com/q/ao?s=XYZ", sPage.Replace("Data provided by", "Data from"));
            HInvestment.GetOpinions("XYZ", "Xyz", out fMeanThisWeek, out fMeanLastWeek, out fMeanTarget, out fMedianTarget, out fHighTarget,
                out fLowTarget, out iBrokerNo, out iarCurrentMonth, out iarLastMonth, out iarTwoMonth, out iarThreeMonth, out alUD, new EventLog());
            // In the unavailable case the mean is negative infinity, the broker count 0 and the
            // list empty, rather than an exception.
            Assert.Equal(float.NegativeInfinity, fMeanThisWeek);
            Assert.Equal(0, iBrokerNo);
            Assert.Empty(alUD);
        }

        [Fact]
        public void TickerListFromTheInnermostTable()
        {
            // The list sits in a table nested in a layout table. The reader must use the inner
            // table and skip its header row.
            web.Serve("http://www.americanbulls.com/StockList.asp?MarketTicker=NYSE&Tick=A",
                "<html><body><table width=\"100%\"><tr><td><table class=\"list\">" +
                "<tr><td>#</td><td>Ticker</td><td>Description</td><td>Open</td><td>High</td><td>Low</td><td>Close</td><td>Last</td><td>Change</td><td>Volume</td></tr>" +
                "<tr><td>1</td><td><a href=\"/s?t=AAB\">AAB</a></td><td>Aab Corp</td><td>1.00</td><td>2.00</td><td>0.50</td><td>1.50</td><td>1.75</td><td>0.25</td><td>12,300</td></tr>" +
                "<tr><td>2</td><td>ABX</td><td>Abx Gold</td><td>30.00</td><td>31.00</td><td>29.50</td><td>30.50</td><td>30.75</td><td>0.25</td><td>5,000</td></tr>" +
                "</table></td></tr></table></body></html>");
            ArrayList al = HInvestment.GetTickerList('A', "NYSE");
            // Each row gives the ticker (link text or plain), the name, the Last column as price,
            // and the volume without separators; the other columns are ignored.
            Assert.Equal(new[] { "AAB Aab Corp 1.75 12300", "ABX Abx Gold 30.75 5000" },
                al.Cast<HInvestment.TickerInfo>().Select(t => t.sTicker + " " + t.sCompanyName + " " + t.fLastClosePrice + " " + t.fVolume).ToArray());
            // A missing list is logged and gives no tickers.
            Assert.Empty(HInvestment.GetTickerList('Q', "NYSE"));
        }

        /// <summary>
        /// Every field arrives as a string in the service's own format, so the reader must parse
        /// each one.
        /// </summary>
        static StockQuote NewQuote()
        {
            return new StockQuote
            {
                Date = "3/4/2010", Time = "4:00pm", AnnRange = "30.10 - 45.50", Change = "+0.25", PercentageChange = "+1.2%",
                High = "41.20", Low = "40.10", MktCap = "47.65B", Open = "40.50", PE = "15.20", Last = "41.00", Volume = "12.5M", PreviousClose = "40.75"
            };
        }

        [Fact]
        public void QuoteFromTheStockQuoteService()
        {
            int iPort = TestServers.FreePort();
            // The stub knows only ABC; the using block stops it when the test ends.
            using (StockQuoteService sqs = new StockQuoteService("http://127.0.0.1:" + iPort + "/wcf/StockQuoteService.svc",
                new Dictionary<string, StockQuote> { { "ABC", NewQuote() } }))
            {
                // Requests for the service host are passed on to the stub at the free port.
                web.Forward("www.restfulwebservices.net", "http://127.0.0.1:" + iPort);
                HInvestment.StockQuotes sq = HInvestment.GetQuote("ABC");
                Assert.Equal(1, sqs.iRequests);
                Assert.Equal("ABC", sq.sTicker);
                // Date and Time combine into one value, with 4:00pm giving hour 16.
                Assert.Equal(new DateTime(2010, 3, 4, 16, 0, 0), sq.dLastTrade);
                Assert.Equal(new[] { 30.1f, 45.5f, 0.25f, 41.2f, 40.1f, 40.5f, 15.2f, 41f, 40.75f },
                    new[] { sq.f52WeekLoew, sq.f52WeekHigh, sq.fChange, sq.fHigh, sq.fLow, sq.fOpen, sq.fPE, sq.fPriceLast, sq.fClose });
                // "+1.2%" becomes 0.012 and "12.5M" becomes 12.5 × 10^6. The range "30.10 - 45.50"
                // splits at the dash into the 52-week low and high.
                Assert.Equal(0.012f, sq.fChangePercent, 5);
                Assert.Equal(12.5e6f, sq.fVolume);
                Assert.Equal(47.65e9, sq.fMarketCapital, 1e4);

                // A ticker the service refuses is tried three times, then only the ticker is set.
                HInvestment.StockQuotes sqNone = HInvestment.GetQuote("NONE");
                // The count rises from 1 to 4: one request for ABC, then three tries for NONE.
                Assert.Equal(4, sqs.iRequests);
                Assert.Equal("NONE", sqNone.sTicker);
                // After the failed tries only the ticker is set; numbers stay 0 and the trade time
                // DateTime.MinValue.
                Assert.Equal(0f, sqNone.fPriceLast);
                Assert.Equal(DateTime.MinValue, sqNone.dLastTrade);
            }
        }
    }
}
