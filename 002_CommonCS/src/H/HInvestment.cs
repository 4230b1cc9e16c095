/*
 * Values stocks from a finance database and reads market data from web pages. The projection
 * methods read a ticker's newest VLStockDaily row at or before a date. They build a
 * peer-regression or CAPM fair price from earnings estimates, prime rate, market return and beta,
 * and return the relative gap to the current price; negative infinity marks anything not computed.
 * The scraping methods parse quote, profile, key-statistic, balance-sheet, opinion, insider and
 * rating-change pages with regular expressions, XPath or XmlDocument, converting text numbers
 * through ParseFinancialFloat and GetFloatFromTag. Most database methods open and close their own
 * connection from the Finance connection string.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.ServiceModel;
using System.ComponentModel;
using System.Collections;
using System.Web;
using System.Web.Hosting;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;



namespace H
{
    /// <summary>
    /// Holds only static methods and nested data types. The lazily created logging client is the
    /// only static state, so calls do not depend on each other's order.
    /// </summary>
    public class HInvestment
    {
        /// <summary>
        /// Reads the Finance entry from the application configuration on every access, so each
        /// method below connects to the same database. If the entry is missing, the indexer returns
        /// null and this property throws NullReferenceException.
        /// </summary>
        private static string sConnection { get { return System.Configuration.ConfigurationManager.ConnectionStrings["Finance"].ConnectionString; } }
        /// <summary>
        /// Fits a price-against-annual-EPS line across every stock in the ticker's SIC industry on
        /// the ticker's latest report date at or before dtUpdatetDate. It then reads the fair price
        /// off that line at the ticker's own EPS, interpolated iMonth months ahead. pe gets the
        /// intercept and slope and fPriceBook the industry mean price-to-book; fRelativePriceBook
        /// is the ticker's price-to-book over that mean, and fDiscrepancy is the fair price's
        /// relative gap to the current price.
        /// </summary>
        public static void GetProjection(DateTime dtUpdatetDate, string sTicker, int iMonth, out PriceEarning pe, out float fFairPrice, out float fDiscrepancy,out float fRelativePriceBook,out float fPriceBook)
        {
            // Negative infinity in every output means not computed. This lets callers tell a
            // ticker with no report row from a real result.
            pe = new PriceEarning(double.NegativeInfinity,double.NegativeInfinity);
            fDiscrepancy = float.NegativeInfinity;
            fFairPrice = float.NegativeInfinity;
            fPriceBook = float.NegativeInfinity;
            fRelativePriceBook = float.NegativeInfinity;
            // Despite its name this holds the ticker's own interpolated quarterly EPS. It is set
            // inside the peer loop when that loop reaches the ticker's row, and the fair price is
            // derived from it after the loop.
            double dFairPrice = Double.NegativeInfinity;
            try
            {
                OleDbConnection oldbCnInfo = new OleDbConnection(sConnection);
                oldbCnInfo.Open();
                // The date is formatted with the current culture and spliced into the SQL between
                // # marks. The database must therefore be able to read that culture's date text as
                // a # date literal.
                string sReport_Date = dtUpdatetDate.ToString();
                // TOP 1 with ORDER BY Report_Date DESC picks the newest report on or before the
                // requested date. A request for a day without a report therefore uses the previous
                // report.
                string sQuery = "SELECT TOP 1 * FROM VLStockDaily WHERE Ticker_Symbol = ? AND Report_Date <= #" + sReport_Date + "# ORDER BY Report_Date DESC";
                OleDbCommand oldbCmdSector = new OleDbCommand(sQuery, oldbCnInfo);
                // OLE DB binds parameters by position, so the "?" name is only a label and
                // AddWithValue calls must follow the placeholder order. A null ticker is sent as
                // an empty string.
                oldbCmdSector.Parameters.AddWithValue("?", sTicker ?? string.Empty);
                OleDbDataReader oldbDrSector = oldbCmdSector.ExecuteReader();
                // With no report for the ticker, everything below is skipped and all outputs stay
                // at negative infinity.
                if (oldbDrSector.HasRows == true)
                {
                    oldbDrSector.Read();
                    string sSICCode = oldbDrSector["SIC_Code"].ToString();
                    string sReport2 = oldbDrSector["Report_Date"].ToString();
                    // Takes every stock with the same SIC code on the exact report date found
                    // above. The peer set is therefore one snapshot, and it includes the ticker
                    // itself.
                    sQuery = "SELECT * FROM VLStockDaily WHERE SIC_Code = ? AND Report_Date = #" + sReport2 + "#";
                    OleDbCommand oldbCmdFairPrice = new OleDbCommand(sQuery, oldbCnInfo);
                    oldbCmdFairPrice.Parameters.AddWithValue("?", sSICCode ?? string.Empty);
                    // The ticker's reader stays open alongside this one because its Stock_Price
                    // and Est_Book_Value_Share are read after the peer loop.
                    OleDbDataReader oldbDr = oldbCmdFairPrice.ExecuteReader();
                    try
                    {
                        if (oldbDr.HasRows == true)
                        {
                            // alPrice, alEPS and alIndex collect one entry per qualifying peer:
                            // price, annualised EPS and price-to-book. alMonth and alEPS2 are
                            // per-row scratch lists holding that row's EPS curve.
                            ArrayList alPrice = new ArrayList();
                            ArrayList alEPS = new ArrayList();
                            ArrayList alIndex = new ArrayList();
                            ArrayList alMonth = new ArrayList();
                            ArrayList alEPS2 = new ArrayList();
                            while (oldbDr.Read())
                            {
                                string sTicker2;
                                try
                                {
                                    sTicker2 = oldbDr["Ticker_Symbol"].ToString();
                                    // Rows whose ticker sorts before "a" in culture-sensitive
                                    // order, such as an empty ticker, are skipped before any value
                                    // is read.
                                    if (sTicker2.CompareTo("a") < 0)
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        // Convert.ToSingle on a null column throws
                                        // InvalidCastException, and the per-row handler below
                                        // swallows exactly that message. A peer with a null in
                                        // these columns is therefore dropped from the fit rather
                                        // than aborting the call.
                                        float fEPSQuarterLast = Convert.ToSingle(oldbDr["EPS_Latest_Qtr"]);
                                        float fEPSQuarterEstimate = Convert.ToSingle(oldbDr["Est_EPS_1st_Qtr_Out"]);
                                        DateTime dtEPSQuarterEndDate = Convert.ToDateTime(oldbDr["EPS_Latest_Qtr_End_Date"]);
                                        TimeSpan ts = DateTime.Now - dtEPSQuarterEndDate;
                                        // Estimates today's quarterly EPS by moving linearly from
                                        // the last reported quarter toward the next-quarter
                                        // estimate over a 90-day quarter. Example: last 1.00,
                                        // estimate 1.20 and a quarter that ended 45 days ago give
                                        // 1.00 + 45/90 × 0.20 = 1.10. The elapsed days run to
                                        // DateTime.Now, not to dtUpdatetDate.
                                        double dEPSCurrent = fEPSQuarterLast + ts.TotalDays / (90.0) * (fEPSQuarterEstimate - fEPSQuarterLast);
                                        float fPrice = Convert.ToSingle(oldbDr["Stock_Price"]);
                                        // The lists are declared outside the row loop, so they are
                                        // cleared here to keep points from earlier peers out of
                                        // this row's curve.
                                        alMonth.Clear();
                                        alEPS2.Clear();
                                        if (oldbDr["EPS_3_Qtrs_Ago"] != System.DBNull.Value)
                                        {
                                            // Points are placed in days relative to today. A
                                            // quarter k steps back ended 90k days before the
                                            // latest quarter end, which itself was ts days ago.
                                            // Example with ts = 30: reported quarters sit at −300,
                                            // −210 and −120, today at 0, and the estimates at 60,
                                            // 150, 240 and 330.
                                            alMonth.Add(-270 - ts.TotalDays);
                                            alEPS2.Add(oldbDr["EPS_3_Qtrs_Ago"]);
                                        }
                                        if (oldbDr["EPS_2_Qtrs_Ago"] != System.DBNull.Value)
                                        {
                                            alMonth.Add(-180 - ts.TotalDays);
                                            alEPS2.Add(oldbDr["EPS_2_Qtrs_Ago"]);
                                        }
                                        if (oldbDr["EPS_1_Qtr_Ago"] != System.DBNull.Value)
                                        {
                                            alMonth.Add(-90 - ts.TotalDays);
                                            alEPS2.Add(oldbDr["EPS_1_Qtr_Ago"]);
                                        }
                                        // Today's interpolated EPS is always added, so every row's
                                        // curve has at least this one point even when all history
                                        // and estimate columns are null.
                                        alMonth.Add(0.0);
                                        alEPS2.Add(dEPSCurrent);
                                        // Null history or estimate columns are left out, so the
                                        // curve only has points where data exist and the x and y
                                        // lists stay the same length.
                                        if (oldbDr["Est_EPS_1st_Qtr_Out"] != System.DBNull.Value)
                                        {
                                            alMonth.Add(90 - ts.TotalDays);
                                            alEPS2.Add(oldbDr["Est_EPS_1st_Qtr_Out"]);
                                        }
                                        if (oldbDr["Est_EPS_2nd_Qtr_Out"] != System.DBNull.Value)
                                        {
                                            alMonth.Add(180 - ts.TotalDays);
                                            alEPS2.Add(oldbDr["Est_EPS_2nd_Qtr_Out"]);
                                        }
                                        if (oldbDr["Est_EPS_3rd_Qtr_Out"] != System.DBNull.Value)
                                        {
                                            alMonth.Add(270 - ts.TotalDays);
                                            alEPS2.Add(oldbDr["Est_EPS_3rd_Qtr_Out"]);
                                        }
                                        if (oldbDr["Est_EPS_4th_Qtr_Out"] != System.DBNull.Value)
                                        {
                                            alMonth.Add(360 - ts.TotalDays);
                                            alEPS2.Add(oldbDr["Est_EPS_4th_Qtr_Out"]);
                                        }
                                        // Reads the curve at iMonth × 30 days from today, e.g.
                                        // iMonth = 6 reads day 180. A result of negative infinity
                                        // is treated below as no estimate.
                                        double dEPS = HMath.Interpolate(iMonth * 30.0, alMonth, alEPS2, 3);
                                        // The ticker's own row supplies the EPS used for the fair
                                        // price, and it also enters the peer fit if it passes the
                                        // filter below.
                                        if (sTicker2 == sTicker)
                                        {
                                            dFairPrice = dEPS;
                                        }
                                        // Peers priced at 200 or more, or without an interpolated
                                        // EPS, stay out of both the regression and the
                                        // price-to-book average. EPS is multiplied by 4 to turn
                                        // the quarterly figure into an annual one.
                                        if (fPrice < 200 && dEPS != Double.NegativeInfinity)
                                        {
                                            alPrice.Add(fPrice);
                                            alEPS.Add(dEPS * 4);
                                            float fT = fPrice / Convert.ToSingle(oldbDr["Est_Book_Value_Share"]);
                                            alIndex.Add(fT);      
                                        }
                                    }
                                    catch (SystemException sysError)
                                    {
                                        // Both branches rethrow, so every error from this row goes
                                        // to the handler around it, which decides whether the row
                                        // is skipped.
                                        if (sysError.Message == "No data exists for the row/column."
                                            || sysError.Message == "Object cannot be cast from DBNull to other types.") { throw sysError; }
                                        else
                                        {
                                            throw sysError;
                                        }
                                    }
                                }
                                catch (SystemException e)
                                {
                                    // Only the DBNull cast message is swallowed, which skips this
                                    // peer and continues with the next row. Any other error, such
                                    // as a missing column or an unparsable value, ends the whole
                                    // call.
                                    if (e.Message != "Object cannot be cast from DBNull to other types.")
                                    {
                                        throw e;
                                    }
                                }
                            }
                            double dCorrelation, dCorrelationThreshold, dAverage, dStandardDeciation, dConfidence;
                            int iNumberOfDataPoints;
                            // Fits price against annual EPS across the peers. The intercept (price
                            // at zero earnings) and the slope go straight into pe, and the other
                            // fit statistics are not used here.
                            HMath.LinearRegression(alPrice, alEPS, out pe.dPriceOfZeroEarning,out pe. dPriceEarningSlope, out dCorrelation, out iNumberOfDataPoints, out dAverage, out dStandardDeciation, out dConfidence, out dCorrelationThreshold);
                            // The industry price-to-book is the plain mean of the peers' ratios
                            // collected above.
                            fPriceBook = (float)HMath.AVG(alIndex);
                        }
                    }
                    catch (SystemException error)
                    {
                        throw error;
                    }
                    oldbDr.Close();
                    // Reads the peer line at the ticker's annualised EPS. Example: intercept 5,
                    // slope 15 and quarterly EPS 0.50 give 5 + 15 × 2.00 = 35. If the ticker's row
                    // never set dFairPrice, it is still negative infinity and the result is
                    // infinite.
                    fFairPrice = (float)(pe.dPriceOfZeroEarning + pe.dPriceEarningSlope * dFairPrice * 4);
                    double dCurrentPrice = Convert.ToDouble(oldbDrSector["Stock_Price"]);
                    // A positive value means the fair price is above the current one. Example:
                    // fair price 35 and current price 28 give (35 − 28) / 28 = 0.25.
                    fDiscrepancy = (float)((fFairPrice - dCurrentPrice) / dCurrentPrice);
                    fRelativePriceBook = (float)(dCurrentPrice / Convert.ToSingle(oldbDrSector["Est_Book_Value_Share"]));
                    // Expresses the ticker's price-to-book relative to its industry mean, e.g. 3.0
                    // against a peer mean of 2.0 gives 1.5.
                    fRelativePriceBook = fRelativePriceBook / fPriceBook;
                    oldbDrSector.Close();
                }
                oldbCnInfo.Close();
            }
            catch (SystemException e)
            {
                // Both branches rethrow, so every failure reaches the caller, including a DBNull
                // cast in the ticker's own columns.
                if (e.Message == "No data exists for the row/column."
                    || e.Message == "Object cannot be cast from DBNull to other types.") { throw e; }
                else
                {
                    throw e;
                }
            }
            return;
        }
        /// <summary>
        /// Discounts the ticker's projected 3–5 year price back four years at a CAPM rate. The
        /// prime rate comes from MarketInfo, the market return from the average projected price
        /// change of all stocks on the ticker's report date, and beta from the ticker's
        /// Beta_3_Year. Outputs stay negative infinity when the ticker has no report at or before
        /// dtUpdatetDate. fPriceBook here is the ticker's own price over book value, and the
        /// projected EPS and P/E are copied straight from the row.
        /// </summary>
        public static void GetProjectionByYear4Data(DateTime dtUpdatetDate, string sTicker,  out float fDiscrepancy,out float fPriceBook,out float fFairPrice, out float fbeta, out float fProjectedEarning, out float fProjectedPE)
        {
            fDiscrepancy = float.NegativeInfinity;
            fFairPrice = float.NegativeInfinity;
            fbeta = float.NegativeInfinity;
            fProjectedEarning = float.NegativeInfinity;
            fProjectedPE = float.NegativeInfinity;
            fPriceBook = float.NegativeInfinity;
            try
            {
                OleDbConnection oldbCnInfo = new OleDbConnection(sConnection);
                oldbCnInfo.Open();
                string sReport_Date = dtUpdatetDate.ToString();
                // Stays negative infinity if no prime rate is found at all, and is then carried
                // into the expected return below.
                float fPrime = float.NegativeInfinity;
                // Same lookup as GetPrimeRate, but inline and with a # date literal: the newest
                // Prime Rate row at or before the date.
                string sQuery = "SELECT TOP 1 * FROM MarketInfo WHERE Name = 'Prime Rate' AND UpdateDate <= #" + sReport_Date + "# ORDER BY UpdateDate DESC";
                OleDbCommand oldbCmdPrime = new OleDbCommand(sQuery, oldbCnInfo);
                OleDbDataReader oldbDrPrime = oldbCmdPrime.ExecuteReader();
                if (oldbDrPrime.HasRows == true)
                {
                    oldbDrPrime.Read();
                    // The rate is stored as a percentage, so 8.25 becomes 0.0825.
                    fPrime = Convert.ToSingle(oldbDrPrime["Value"]) / 100;

                }
                else
                {
                    // When every stored prime rate is later than the requested date, ascending
                    // order with TOP 1 falls back to the earliest one.
                    sQuery = "SELECT TOP 1 * FROM MarketInfo WHERE Name = 'Prime Rate' ORDER BY UpdateDate";
                    OleDbCommand oldbCmd = new OleDbCommand(sQuery, oldbCnInfo);
                    OleDbDataReader oldbDr = oldbCmd.ExecuteReader();
                    if (oldbDr.HasRows == true)
                    {
                        oldbDr.Read();
                        fPrime = Convert.ToSingle(oldbDr["Value"]) / 100;
                    }
                    else
                    {
                        MessageBox.Show("No prime rate");
                    }
                    oldbDr.Close();
                }
                // The prime reader must be closed before its command is reused. The prime query
                // had no placeholders, so the ticker parameter added next is the command's only
                // one.
                oldbDrPrime.Close();
                sQuery = "SELECT TOP 1 * FROM VLStockDaily WHERE Ticker_Symbol = ? AND Report_Date <= #" + sReport_Date + "# ORDER BY Report_Date DESC";
                oldbCmdPrime.CommandText = sQuery;
                oldbCmdPrime.Parameters.AddWithValue("?", sTicker ?? string.Empty);
                oldbDrPrime = oldbCmdPrime.ExecuteReader();
                if (oldbDrPrime.HasRows == true)
                {
                    oldbDrPrime.Read();
                    string sReport2 = oldbDrPrime["Report_Date"].ToString();
                    // Averages the projected price change over every stock on that report date,
                    // not only the ticker's industry, and uses it as the market figure.
                    sQuery = "SELECT AVG(Proj_3_5_Yr_Percent_Price_Change) As PriceChange FROM VLStockDaily WHERE Report_Date = #" + sReport2 + "#";
                    OleDbCommand oldbCmdPrice = new OleDbCommand(sQuery, oldbCnInfo);
                    OleDbDataReader oldbDrPrice = oldbCmdPrice.ExecuteReader();
                    if (oldbDrPrice.HasRows == true)
                    {
                        oldbDrPrice.Read();
                        float fPriceChange = Convert.ToSingle(oldbDrPrice["PriceChange"]);
                        fPriceChange = fPriceChange / 100 + 1;
                        // Turns the 3–5 year projected change into an annual rate by taking the
                        // fourth root. Example: 60% gives 1.6, and 1.6^(1/4) − 1 ≈ 0.1247.
                        float fMarketROR = (float)(Math.Pow(fPriceChange, 1.0 / 4.0) - 1);
                        fbeta = Convert.ToSingle(oldbDrPrime["Beta_3_Year"]);
                        // Expected return is prime + beta × (market − prime). Example: prime 0.08,
                        // beta 1.2 and market 0.1247 give 0.08 + 1.2 × 0.0447 ≈ 0.1336.
                        float fExpectedROR = fPrime + fbeta * (fMarketROR - fPrime);
                        float StockPrice = Convert.ToSingle(oldbDrPrime["Stock_Price"]);
                        fPriceChange = Convert.ToSingle(oldbDrPrime["Proj_3_5_Yr_Percent_Price_Change"]);
                        fPriceChange = fPriceChange / 100 + 1;
                        float dPriceInFuture = StockPrice * fPriceChange;
                        // Projects the price with the ticker's own projected change and discounts
                        // it four years. Example: price 20 with 60% gives 32, and 32 / 1.1336^4 ≈
                        // 32 / 1.651 ≈ 19.38. The discrepancy is then (19.38 − 20) / 20 ≈ −0.031.
                        fFairPrice = (float)(dPriceInFuture / Math.Pow((1 + fExpectedROR), 4));
                        fDiscrepancy = (fFairPrice - StockPrice) / StockPrice;
                        fPriceBook = StockPrice / Convert.ToSingle(oldbDrPrime["Est_Book_Value_Share"]);
                        // A null in either projection column throws the DBNull cast error, which
                        // the handler below passes to the caller.
                        fProjectedEarning= Convert.ToSingle(oldbDrPrime["Proj_3_5_Yr_EPS"]);
                        fProjectedPE = Convert.ToSingle(oldbDrPrime["Proj_3_5_Yr_P_E"]);
                        oldbDrPrice.Close();
                    }
                    else
                    {
                        MessageBox.Show("Cannot get AVG(Proj_3_5_Yr_Percent_Price_Change)");
                    }
                }
                oldbDrPrime.Close();
                oldbCnInfo.Close();
            }
            catch (SystemException e)
            {
                // Both branches rethrow, so any error reaches the caller with its type unchanged.
                if (e.Message == "No data exists for the row/column."
                    || e.Message == "Object cannot be cast from DBNull to other types.") { throw e; }
                else
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// Values the ticker one year ahead. It fits a line through the next four quarterly EPS
        /// estimates and takes the fitted fourth-quarter value times the number of estimates as
        /// next year's earnings. That figure is multiplied by the projected P/E and discounted one
        /// year at a CAPM rate built from GetPrimeRate, the MarketInfoDaily expected return and
        /// beta. Returns true only when the fit succeeds and price and book value are present.
        /// fBookPrice is book value over price.
        /// </summary>
        public static bool GetProjectionBy4QuarterData(DateTime dtUpdatetDate, string sTicker,  out float fDiscrepancy,out float fBookPrice,out float fFairPrice, out float fbeta, out float fProjectedEarning, out float fProjectedPE)
        {
            bool bSucceeded = false;
            fDiscrepancy = float.NegativeInfinity;            
            fFairPrice = float.NegativeInfinity;
            fbeta = float.NegativeInfinity;
            fProjectedEarning = float.NegativeInfinity;
            fProjectedPE = float.NegativeInfinity;
            fBookPrice = float.NegativeInfinity;
            try
            {
                OleDbConnection oldbCnInfo = new OleDbConnection(sConnection);
                oldbCnInfo.Open();
                // GetPrimeRate opens its own connection, so this call does not use oldbCnInfo.
                float fPrime = GetPrimeRate(dtUpdatetDate);
                // Unlike the # literals in the methods above, the date is quoted as a string here,
                // so the database converts culture-formatted text to a date.
                string sQuery = "SELECT TOP 1 * FROM VLStockDaily WHERE Ticker_Symbol = ? AND Report_Date <= '" + dtUpdatetDate.ToString() + "' ORDER BY Report_Date DESC";
                OleDbCommand oldbCmd = new OleDbCommand(sQuery, oldbCnInfo);
                oldbCmd.CommandText = sQuery;
                // Timeout is in seconds; this raises the default of 30 for queries on the daily
                // table.
                oldbCmd.CommandTimeout = 100;
                oldbCmd.Parameters.AddWithValue("?", sTicker ?? string.Empty);


                OleDbDataReader oldbDr = oldbCmd.ExecuteReader();
                if (oldbDr.HasRows == true)
                {
                    oldbDr.Read();
                    string sReportDate = oldbDr["Report_Date"].ToString();
                    // Get the expected market return rate
                    sQuery = "SELECT TOP 1 * FROM MarketInfoDaily WHERE Report_Date <= '" + dtUpdatetDate.ToString() + "' ORDER BY Report_Date DESC";
                    OleDbCommand oldbCmd2 = new OleDbCommand(sQuery, oldbCnInfo);
                    oldbCmd2.CommandTimeout = 100;

                    // Read is not checked. With no MarketInfoDaily row at or before the date, the
                    // column access throws InvalidOperationException, which the handler at the end
                    // turns into a message box and a false result.
                    OleDbDataReader oldbDrMI = oldbCmd2.ExecuteReader();
                    oldbDrMI.Read();
                    float fMarketReturn = Convert.ToSingle(oldbDrMI["ExpectedMarketReturn"]);
                    oldbDrMI.Close();

                    // Getting beta
                    string sSIC_Code;
                    
                    // A missing beta falls back to the average beta of the same SIC code on
                    // dtUpdatetDate. That lookup itself falls back to the average over all stocks
                    // on that date.
                    if (oldbDr["Beta_3_Year"] == System.DBNull.Value)
                    {
                        sSIC_Code = oldbDr["SIC_Code"].ToString();
                        fbeta = GetIndustryBeta3Year(sSIC_Code, dtUpdatetDate);
                    }
                    else
                    {
                        fbeta = Convert.ToSingle(oldbDr["Beta_3_Year"]);
                    }
                   
                    // Calculating the return rate expected that is a CAPM model
                    float fExpectedROR = fPrime + fbeta * (fMarketReturn - fPrime);

                    // x is the quarter index 0–3 of each estimate that is present. A missing
                    // quarter leaves a gap, e.g. only the 1st and 3rd estimates give x = 0 and 2,
                    // and the line is still fitted through them.
                    ArrayList alDay = new ArrayList();
                    ArrayList alEarnings = new ArrayList();
                    if(oldbDr["Est_EPS_1st_Qtr_Out"] != System.DBNull.Value)
                    {
                        alDay.Add(0.0);
                        alEarnings.Add(Convert.ToDouble(oldbDr["Est_EPS_1st_Qtr_Out"]));                        
                    }
                    if (oldbDr["Est_EPS_2nd_Qtr_Out"] != System.DBNull.Value)
                    {
                        alDay.Add(1.0);
                        alEarnings.Add(Convert.ToDouble(oldbDr["Est_EPS_2nd_Qtr_Out"]));    
                    }
                    if (oldbDr["Est_EPS_3rd_Qtr_Out"] != System.DBNull.Value)
                    {
                        alDay.Add(2.0);
                        alEarnings.Add(Convert.ToDouble(oldbDr["Est_EPS_3rd_Qtr_Out"]));    
                    }
                    if (oldbDr["Est_EPS_4th_Qtr_Out"] != System.DBNull.Value)
                    {
                        alDay.Add(3.0);
                        alEarnings.Add(Convert.ToDouble(oldbDr["Est_EPS_4th_Qtr_Out"]));
                    }
                    double dSlop, dEPSPrediction, dCorrelation, dPriceFairValue, dCorrelationThreshold, dAverage, dStandardDeciation, dConfidence;
                    int iNumberOfDataPoints;
                    // Earnings are passed first and quarter indices second, and the result is read
                    // as intercept plus slope per quarter. A false return skips the valuation and
                    // the method reports failure.
                    if(HMath.LinearRegression(alEarnings,alDay, out dPriceFairValue,out dSlop, out dCorrelation, out iNumberOfDataPoints, out dAverage, out dStandardDeciation, out dConfidence, out dCorrelationThreshold)==true)
                    {
                        // The fitted value at index 3 is the smoothed fourth-quarter estimate.
                        // Example: estimates 0.50, 0.55, 0.60 and 0.65 fit exactly with intercept
                        // 0.50 and slope 0.05, giving 0.65.
                        dEPSPrediction = (float)(dPriceFairValue + dSlop * 3); // This is quaterly data.
                        string sIndustry;
                        // A missing projected P/E falls back to the SIC-code average on
                        // dtUpdatetDate, which is negative infinity when no peer has one.
                        if (oldbDr["Proj_3_5_Yr_P_E"] == System.DBNull.Value)
                        {
                            sIndustry = oldbDr["SIC_Code"].ToString();
                            fProjectedPE = GetIndustryProjectedPE(sIndustry, dtUpdatetDate);
                        }
                        else
                        {
                            fProjectedPE = Convert.ToSingle(oldbDr["Proj_3_5_Yr_P_E"]);
                        }
                        // The cast applies before the multiplication. Multiplying by the number of
                        // estimates gives 0.65 × 4 = 2.60 when all four are present, but 0.65 × 3
                        // when one quarter is null.
                        fProjectedEarning = (float ) dEPSPrediction*alEarnings.Count;
                        float fDPriceAtTheEndOfTheYear = fProjectedEarning *fProjectedPE;
                        // Discounts one year at the CAPM rate. Example: 2.60 × P/E 15 = 39, and 39
                        // / 1.1336 ≈ 34.40.
                        fFairPrice = fDPriceAtTheEndOfTheYear / (1 + fExpectedROR);
                        bSucceeded = true;
                    }
                    else
                    {
                        bSucceeded = false;
                    }
                    // Calculate the discrepancy
                    if (oldbDr["Stock_Price"] != System.DBNull.Value && Convert.ToSingle(oldbDr["Stock_Price"]) != 0 && bSucceeded!=false)
                    {
                        float fCurrentPrice = Convert.ToSingle(oldbDr["Stock_Price"]);
                        fDiscrepancy = (fFairPrice - fCurrentPrice) / fCurrentPrice;
                        if (oldbDr["Est_Book_Value_Share"] == System.DBNull.Value)
                        {
                            bSucceeded = false;
                        }
                        else
                        {
                            // This is book value over price, the reverse of the price-to-book used
                            // elsewhere in this class: book 10 and price 25 give 0.4. A missing
                            // book value returns false even though fDiscrepancy is already set.
                            fBookPrice = Convert.ToSingle(oldbDr["Est_Book_Value_Share"]) / fCurrentPrice;
                        }                        
                    }
                    else
                    {
                        bSucceeded = false;
                    }
                }
                oldbDr.Close();
                oldbCnInfo.Close();
            }
            catch (SystemException e)                
            {
                // The two DBNull messages are rethrown to the caller, for example for a null
                // ExpectedMarketReturn. Any other error is shown in a message box and yields
                // false.
                if (e.Message == "No data exists for the row/column."
                    || e.Message == "Object cannot be cast from DBNull to other types.") { throw e; }
                else
                {
                    MessageBox.Show(e.Message + "  in function GetProjectionBy4QuarterData()");
                    bSucceeded = false;
                }
            }
            return bSucceeded;
        }
        /// <summary>
        /// Prices the ticker from the analyst current- and next-year EPS estimates logged on
        /// dtUpdatetDate. The price is their mean times the projected P/E, plus the annual dividend
        /// from KeyStatistics, discounted at a CAPM rate over the years to the midpoint of the two
        /// estimate dates. Returns the relative gap to the latest VLStockDaily price, or negative
        /// infinity when any input is missing.
        /// </summary>
        public static float GetDiscrepancyFromNextYrEstimate(DateTime dtUpdatetDate, string sTicker)
        {
            OleDbConnection oldbCnInfo = new OleDbConnection(sConnection);
            oldbCnInfo.Open();
            float fDiscrepancy = Single.NegativeInfinity;
            // Log_Date is matched against the short date text, so only estimates logged on that
            // calendar day count. With none, negative infinity is returned.
            string sQuery = "SELECT * FROM AnalystEstimates WHERE Ticker = ? AND Log_Date = '"+dtUpdatetDate.ToShortDateString()+"'";
            OleDbCommand oldbCmdEstimate = new OleDbCommand(sQuery, oldbCnInfo);
            oldbCmdEstimate.Parameters.AddWithValue("?", sTicker ?? string.Empty);
            OleDbDataReader oldbDrEstimate = oldbCmdEstimate.ExecuteReader();
            if (oldbDrEstimate.HasRows == true)
            {
                oldbDrEstimate.Read();
                // Both estimates are needed because the price is built from their mean. A row
                // missing either returns negative infinity.
                if (oldbDrEstimate["EarningAvgEstimateCY"] != System.DBNull.Value && oldbDrEstimate["EarningAvgEstimateNY"] != System.DBNull.Value)
                {
                    try
                    {
                        float fCY = Convert.ToSingle(oldbDrEstimate["EarningAvgEstimateCY"]);
                        float fNY = Convert.ToSingle(oldbDrEstimate["EarningAvgEstimateNY"]);
                        DateTime dtCY = Convert.ToDateTime(oldbDrEstimate["DateCY"]);
                        DateTime dtNY = Convert.ToDateTime(oldbDrEstimate["DateNY"]);
                        // The valuation horizon is the midpoint of the two estimate dates,
                        // averaged through their OLE automation date numbers.
                        DateTime dtAve = DateTime.FromOADate((dtNY.ToOADate() + dtCY.ToOADate()) / 2);
                        TimeSpan ts = dtAve - dtUpdatetDate;
                        // Gives the years from dtUpdatetDate to that midpoint. Example: estimate
                        // dates 100 and 465 days ahead give a midpoint 282.5 days ahead, or 0.774
                        // years. A midpoint before dtUpdatetDate gives a negative value, and the
                        // discount below then raises the price instead of lowering it.
                        float fTimeLapse = (float)(ts.TotalDays / 365);
                        // Mean of the two estimates, e.g. 2.00 and 2.40 give 2.20.
                        float fAve = (fCY + fNY) / 2;


                        // Get prime rate
                        float fPrime = GetPrimeRate(dtUpdatetDate);
                        // Finds the ticker with the same newest-report-on-or-before query as
                        // GetProjectionBy4QuarterData. Without such a report, the estimate row
                        // alone gives no result.
                        sQuery = "SELECT TOP 1 * FROM VLStockDaily WHERE Ticker_Symbol = ? AND Report_Date <= '" + dtUpdatetDate.ToString() + "' ORDER BY Report_Date DESC";
                        OleDbCommand oldbCmd = new OleDbCommand(sQuery, oldbCnInfo);
                        oldbCmd.CommandText = sQuery;
                        oldbCmd.Parameters.AddWithValue("?", sTicker ?? string.Empty);
                        OleDbDataReader oldbDr = oldbCmd.ExecuteReader();
                        if (oldbDr.HasRows == true)
                        {
                            oldbDr.Read();
                            string sReportDate = oldbDr["Report_Date"].ToString();
                            // Get the expected market return rate
                            sQuery = "SELECT TOP 1 * FROM MarketInfoDaily WHERE Report_Date <= '" + dtUpdatetDate.ToString() + "' ORDER BY Report_Date DESC";
                            OleDbCommand oldbCmd2 = new OleDbCommand(sQuery, oldbCnInfo);
                            OleDbDataReader oldbDrMI = oldbCmd2.ExecuteReader();
                            // As in GetProjectionBy4QuarterData, Read is not checked. A missing
                            // market row throws here, the handler below logs it, and negative
                            // infinity is returned.
                            oldbDrMI.Read();
                            float fMarketReturn = Convert.ToSingle(oldbDrMI["ExpectedMarketReturn"]);
                            oldbDrMI.Close();
                            float fbeta;
                            // Beta and projected P/E use the same SIC-code fallbacks as
                            // GetProjectionBy4QuarterData.
                            if (oldbDr["Beta_3_Year"] == System.DBNull.Value)
                            {
                                string sSIC_Code = oldbDr["SIC_Code"].ToString();
                                fbeta = GetIndustryBeta3Year(sSIC_Code, dtUpdatetDate);
                            }
                            else
                            {
                                fbeta = Convert.ToSingle(oldbDr["Beta_3_Year"]);
                            }
                            // Calculating the return rate expected that is a CAPM model
                            float fExpectedROR = fPrime + fbeta * (fMarketReturn - fPrime);


                            float fProjectedPE;
                            if (oldbDr["Proj_3_5_Yr_P_E"] == System.DBNull.Value)
                            {
                                string sIndustry = oldbDr["SIC_Code"].ToString();
                                fProjectedPE = GetIndustryProjectedPE(sIndustry, dtUpdatetDate);
                            }
                            else
                            {
                                fProjectedPE = Convert.ToSingle(oldbDr["Proj_3_5_Yr_P_E"]);
                            }

                            // Year-end price before the dividend, e.g. 2.20 × P/E 15 = 33.
                            float fDPriceAtTheEndOfTheYear = fAve * fProjectedPE;
                            // Add the dividend
                            sQuery = "SELECT Annual_Dividend FROM KeyStatistics WHERE Ticker = ? AND Log_Date = '" + dtUpdatetDate.ToShortDateString() + "'";
                            OleDbCommand oldbCmdKS = new OleDbCommand(sQuery, oldbCnInfo);
                            oldbCmdKS.Parameters.AddWithValue("?", sTicker ?? string.Empty);
                            // With no KeyStatistics row, ExecuteScalar returns null, which passes
                            // the DBNull test, and Convert.ToSingle(null) gives 0, so nothing is
                            // added. A null dividend is skipped by the test.
                            object oValue = oldbCmdKS.ExecuteScalar();
                            if (oValue != System.DBNull.Value)
                            {
                                fDPriceAtTheEndOfTheYear += Convert.ToSingle(oValue);
                            }
                            // Discounts over the fractional horizon. Example: 33 plus a dividend
                            // of 0.80 gives 33.80; at 0.1336 over 0.774 years the factor is
                            // 1.1336^0.774 ≈ 1.102, so the fair price is ≈ 30.67. With a price of
                            // 28 the discrepancy is ≈ 0.095.
                            float fFairPrice = (float)(fDPriceAtTheEndOfTheYear / Math.Pow(1 + fExpectedROR, fTimeLapse));
                            // Calculate the discrepancy
                            if (oldbDr["Stock_Price"] != System.DBNull.Value && Convert.ToSingle(oldbDr["Stock_Price"]) != 0)
                            {
                                float fCurrentPrice = Convert.ToSingle(oldbDr["Stock_Price"]);
                                fDiscrepancy = (fFairPrice - fCurrentPrice) / fCurrentPrice;
                            }
                        }
                        oldbDr.Close();
                    }
                    catch (Exception e)
                    {
                        // Any error after the estimate row has been read is logged rather than
                        // thrown, so callers only see negative infinity.
                        HIO.WriteEvengLog("Investment", "GetDiscrepancyFromNextYrEstimate(): " + e.Message, EventLogEntryType.Error);
                    }
                }
            }
             // Errors before that point, such as a failed connection or estimate query, are not
             // caught and reach the caller.
             oldbDrEstimate.Close();
             oldbCnInfo.Close();
             return fDiscrepancy;

        }
        /// <summary>
        /// Returns the prime rate as a fraction, from the newest MarketInfo Prime Rate row at or
        /// before dt, or else from the earliest one. Negative infinity comes back after a message
        /// box when no rate exists or the query fails.
        /// </summary>
        public static float GetPrimeRate(DateTime dt)
        {
            float fPrime = Single.NegativeInfinity;
            string sReportDate = dt.ToString();
            OleDbConnection oldbCnInfo = new OleDbConnection(sConnection);
            oldbCnInfo.Open();
            try
            {
                // Takes the newest row on or before dt; TOP 1 with descending order gives at most
                // one row.
                string sQuery = "SELECT TOP 1 * FROM MarketInfo WHERE Name = 'Prime Rate' AND UpdateDate <= '" + sReportDate + "' ORDER BY UpdateDate DESC";
                OleDbCommand oldbCmdPrime = new OleDbCommand(sQuery, oldbCnInfo);
                OleDbDataReader oldbDrPrime = oldbCmdPrime.ExecuteReader();
                if (oldbDrPrime.HasRows == true)
                {
                    oldbDrPrime.Read();
                    fPrime = Convert.ToSingle(oldbDrPrime["Value"]) / 100;
                }
                else
                {
                    // This is the fallback when all stored rates are later than dt: ascending
                    // order with TOP 1 takes the earliest.
                    sQuery = "SELECT TOP 1 * FROM MarketInfo WHERE Name = 'Prime Rate' ORDER BY UpdateDate";
                    OleDbCommand oldbCmd = new OleDbCommand(sQuery, oldbCnInfo);
                    OleDbDataReader oldbDr = oldbCmd.ExecuteReader();
                    if (oldbDr.HasRows == true)
                    {
                        oldbDr.Read();
                        fPrime = Convert.ToSingle(oldbDr["Value"]) / 100;
                    }
                    else
                    {
                        // The message box is shown and negative infinity returned when the table
                        // holds no prime rate at all.
                        MessageBox.Show("No prime rate");
                    }
                    oldbDr.Close();
                }
                oldbDrPrime.Close();
            }
            catch (SystemException ex)
            {
                // Query errors are shown and swallowed. The connection is still closed below and
                // negative infinity is returned.
                MessageBox.Show(ex.Message);
            }
            oldbCnInfo.Close();
            return fPrime;
        }
        /// <summary>
        /// Derives an annual expected market return from the average projected 3–5 year price
        /// change of every stock on the newest report date at or before dt, by taking the fourth
        /// root of the growth factor. For example, an average of 60% gives ≈ 0.1247. Returns
        /// negative infinity, after a message box, when no row comes back.
        /// </summary>
        public static float GetExpectedMarketReturn(DateTime dt)
        {
            OleDbConnection oldbCnInfo = new OleDbConnection(sConnection);
            oldbCnInfo.Open();
            float fMarketReturn = Single.NegativeInfinity;
            // Snapping to a report date that exists makes the AVG cover a full day's data even
            // when dt is not a report day.
            DateTime dtLatestAvailableDate = GetLatestAvailableDate("VLStockDaily", "Report_Date", dt);
            string sQuery = "SELECT AVG(Proj_3_5_Yr_Percent_Price_Change) As PriceChange FROM VLStockDaily WHERE Report_Date = '" + dtLatestAvailableDate.ToString() + "'";
            OleDbCommand oldbCmdPrice = new OleDbCommand(sQuery, oldbCnInfo);
            oldbCmdPrice.CommandTimeout = 200;
            OleDbDataReader oldbDrPrice = oldbCmdPrice.ExecuteReader();
            if (oldbDrPrice.HasRows == true)
            {
                oldbDrPrice.Read();
                float fPriceChange = Convert.ToSingle(oldbDrPrice["PriceChange"]);
                fPriceChange = fPriceChange / 100 + 1;
                fMarketReturn = (float)(Math.Pow(fPriceChange, 1.0 / 4.0) - 1);
                oldbDrPrice.Close();
            }
            else
            {
                MessageBox.Show("Cannot get AVG(Proj_3_5_Yr_Percent_Price_Change)");
            }
            oldbCnInfo.Close();
            return (fMarketReturn);
        }
        /// <summary>
        /// Returns the newest value of sDateFieldName at or before dt in sTableName, or the
        /// earliest value when all are later. It returns DateTime.MinValue after a message box when
        /// the table is empty or the query fails. Table and field names are inserted into the SQL
        /// as text, so they must be valid identifiers for this database.
        /// </summary>
        public static DateTime GetLatestAvailableDate(string sTableName, string sDateFieldName,DateTime dt)
        {
            DateTime dtReturn = DateTime.MinValue;
            OleDbConnection oldbCnInfo = new OleDbConnection(sConnection);
            oldbCnInfo.Open();
            try
            {
                string sQuery = "SELECT TOP 1 " + sDateFieldName + " FROM " + sTableName + " WHERE " + sDateFieldName + " <= '" + dt.ToString() + "' ORDER BY " + sDateFieldName + " DESC";
                OleDbCommand oldbCmd = new OleDbCommand(sQuery, oldbCnInfo);
                oldbCmd.CommandTimeout = 200;
                OleDbDataReader oldbDr = oldbCmd.ExecuteReader();
                if (oldbDr.HasRows == true)
                {
                    oldbDr.Read();
                    dtReturn = Convert.ToDateTime(oldbDr[sDateFieldName]);
                }
                else
                {
                    // Ascending order makes TOP 1 the earliest date.
                    sQuery = "SELECT TOP 1 " + sDateFieldName + " FROM " + sTableName + " ORDER BY " + sDateFieldName;
                    OleDbCommand oldbCmd2 = new OleDbCommand(sQuery, oldbCnInfo);
                    oldbCmd2.CommandTimeout = 200;
                    OleDbDataReader oldbDr2 = oldbCmd2.ExecuteReader();
                    if (oldbDr2.HasRows == true)
                    {
                        oldbDr2.Read();
                        dtReturn = Convert.ToDateTime(oldbDr2[sDateFieldName]);                        
                    }
                    else
                    {
                        MessageBox.Show("No date error in GetLatestAvailableDate()");
                    }
                    oldbDr2.Close();
                }
                oldbDr.Close();
            }
            catch (SystemException ex)
            {
                MessageBox.Show(ex.Message);
            }
            oldbCnInfo.Close();
            return dtReturn;
        }
        /// <summary>
        /// Averages Beta_3_Year over stocks with the given SIC code on exactly dtUpdatetDate. AVG
        /// over no rows gives null, so the query is then rerun over every stock on that date. If
        /// that is null as well, the conversion throws, a message box is shown and negative
        /// infinity is returned.
        /// </summary>
        public static float GetIndustryBeta3Year(string sSIC_Code, DateTime dtUpdatetDate)
        {
            float fReturned = Single.NegativeInfinity;
            OleDbConnection oldbCnInfo = new OleDbConnection(sConnection);
            try
            {
                oldbCnInfo.Open();
                OleDbCommand oldbCmd = new OleDbCommand("SELECT AVG(Beta_3_Year) AS BetaSIC FROM VLStockDaily WHERE Report_Date = '" + dtUpdatetDate.ToString() + "' AND SIC_Code = ?", oldbCnInfo);
                oldbCmd.CommandTimeout = 200;
                oldbCmd.Parameters.AddWithValue("?", sSIC_Code ?? string.Empty);
                object oBeta = oldbCmd.ExecuteScalar();
                if (oBeta != System.DBNull.Value)
                {
                    fReturned = Convert.ToSingle(oBeta);
                }
                else
                {
                    oldbCmd.CommandText = "SELECT AVG(Beta_3_Year) AS BetaSIC FROM VLStockDaily WHERE Report_Date = '" + dtUpdatetDate.ToString() + "'";
                    // The fallback text has no placeholder, so the SIC parameter must be removed
                    // before it runs.
                    oldbCmd.Parameters.Clear();
                    oBeta = oldbCmd.ExecuteScalar();
                    fReturned = Convert.ToSingle(oBeta);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " in GetIndustryBeta3Year()");
            }
            oldbCnInfo.Close();
            return fReturned;
        }
        /// <summary>
        /// Averages the projected 3–5 year P/E over stocks with the given SIC code on
        /// dtUpdatetDate. Unlike the beta lookup there is no market-wide fallback, and a null
        /// average or any error leaves negative infinity.
        /// </summary>
        public static float GetIndustryProjectedPE(string sSIC_Code, DateTime dtUpdatetDate)
        {
            float fReturned = Single.NegativeInfinity;
            try
            {
                OleDbConnection oldbCnInfo = new OleDbConnection(sConnection);
                oldbCnInfo.Open();
                OleDbCommand oldbCmd = new OleDbCommand("SELECT AVG(Proj_3_5_Yr_P_E) AS PE_SIC FROM VLStockDaily WHERE Report_Date = ' " + dtUpdatetDate.ToString() + "' AND SIC_Code = ?", oldbCnInfo);
                oldbCmd.CommandTimeout = 200;
                oldbCmd.Parameters.AddWithValue("?", sSIC_Code ?? string.Empty);
                object oBeta = oldbCmd.ExecuteScalar();
                if (oBeta != System.DBNull.Value)
                {
                    fReturned = Convert.ToSingle(oBeta);
                }
                oldbCnInfo.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return fReturned;
        }
        /// <summary>
        /// Holds one row of the insider trading report read by GetNewInsiderStockTrades. iShares is
        /// truncated from the page's number, dtReport combines the page date with the row's time,
        /// and sType holds the trade type text as shown.
        /// </summary>
        public class InsideStockPurchaseInfo
        {
            public string sTicker { get; set; }
            public string sInsider { get; set; }
            public string sType { get; set; }
            public int iShares { get; set; }
            public float fPrice { get; set; }
            public DateTime dtReport { get; set; }
            public DateTime dtTrade { get; set; }
        }
        /// <summary>
        /// This is to search the Insider transaction using XPath.  It is more efficient and elegant.
        /// </summary>
        /// <param name="sTicker"></param>
        /// <param name="sCompanyName"></param>
        /// <param name="alIT"></param>
        /// <param name="el"></param>
        /// <param name="oldbCnInfo"></param>
        public static void SearchInsiderTrans(string sTicker, string sCompanyName, out ArrayList alIT, EventLog el,OleDbConnection oldbCnInfo)
        {
            // alIT receives one InsiderTrans per transaction newer than the latest one already
            // stored for this ticker, in page order.
            alIT = new ArrayList();
            HHTML.GetWebPageText(@"http://finance.yahoo.com/q/it?s=" + sTicker, el);

            HtmlWeb hWeb = new HtmlWeb();
            HtmlDocument hDoc = hWeb.Load(@"http://finance.yahoo.com/q/it?s=" + sTicker);
            // This is an absolute XPath into the page layout. If nothing matches, SelectNodes
            // returns null and First throws, so a layout change ends the call with an exception
            // rather than an empty list.
            HtmlNode hnTable = hDoc.DocumentNode.SelectNodes(@"//html/body/div[3]/div[4]/table[2]/tr[3]/td/table[2]/tr/td/table").First();
            // Obtain the DateTime of the last transaction in the database
            OleDbCommand oldbCmdLast = new OleDbCommand("SELECT MAX(Report_Date) FROM InsiderTrans WHERE Ticker = ?", oldbCnInfo) { CommandTimeout = 300 };
            oldbCmdLast.Parameters.AddWithValue("?", sTicker ?? string.Empty);
            object oD = oldbCmdLast.ExecuteScalar();
            DateTime dtLast;
            // A ticker with nothing stored gets a fixed early cutoff, so every listed transaction
            // is treated as new.
            if (oD == System.DBNull.Value || oD == null)
            {
                dtLast = DateTime.Parse("2000-01-01");
            }
            else
            {
                dtLast = Convert.ToDateTime(oD);
            }
            foreach (HtmlNode chn in hnTable.ChildNodes)
            {
                // Only rows with exactly six child nodes are parsed; anything else is logged to
                // the caller's EventLog and skipped.
                if (chn.ChildNodes.Count == 6)
                {

                    string sDate = chn.ChildNodes[0].InnerText.Trim().ToLower();
                    if (sDate.Equals("date")) continue;     // Skip table header
                    // Check if it is the date we are interested
                    InsiderTrans itAll = new InsiderTrans();
                    itAll.dtReportDate = DateTime.Parse(chn.ChildNodes[0].InnerText);
                    // Report dates at or before the stored maximum are skipped, so rerunning the
                    // search does not return transactions already saved. A date that does not
                    // parse throws and ends the call.
                    if (itAll.dtReportDate <= dtLast) continue;     // We simply skip since it was recorded;
                    string sLastName = chn.ChildNodes[1].ChildNodes[0].InnerText;
                    string sFisrtName = chn.ChildNodes[1].ChildNodes[1].InnerText;
                    // The name cell's first two child nodes are taken as last and first name and
                    // stored as "last,first".
                    itAll.sInsider = sLastName + "," + sFisrtName;
                    // An empty change cell, or one that parses to NaN, counts as zero. Text that
                    // is not a number makes Convert.ToSingle throw and ends the call.
                    if (chn.ChildNodes[2].InnerText.Trim() == String.Empty)
                    {
                        itAll.fChange = 0;
                    }
                    else if (Single.IsNaN(Convert.ToSingle(chn.ChildNodes[2].InnerText.Trim())))
                    {
                        // We simply ignore it now.
                        itAll.fChange = 0;
                    }
                    else
                    {
                        itAll.fChange = Convert.ToSingle(chn.ChildNodes[2].InnerText.Trim());
                    }
                    string sTransaction = chn.ChildNodes[4].InnerText.Trim();

                    // Acquisitions, purchases and dividend reinvestments keep a positive change.
                    // Other types are tested in order: a sale, disposition or gift negates it, a
                    // statement of ownership zeroes it, and an option halves it, so 1000 becomes
                    // 500. Anything else is logged and keeps its sign. Text containing both "Sale"
                    // and "Option" is treated as a sale.
                    if (sTransaction.IndexOf("Acquisition") < 0
                && sTransaction.IndexOf("Purchase") < 0
                && sTransaction.IndexOf("Dividend Reinvestment") < 0)
                    {
                        if (sTransaction.IndexOf("Sale") >= 0
                            || sTransaction.IndexOf("Disposition") >= 0 || sTransaction.IndexOf("Gift") >= 0)
                        {
                            itAll.fChange = -itAll.fChange;
                        }
                        else if (sTransaction.IndexOf("Statement of Ownership") >= 0)
                        {
                            itAll.fChange = 0;  // Special case
                        }
                        else if (sTransaction.IndexOf("Option") >= 0)
                        {
                            itAll.fChange = itAll.fChange / 2;  // Special case
                        }
                        else
                        {
                            HIO.WriteEvengLog("Finight", "Unknow insider transaction type", EventLogEntryType.Error);
                        }
                    }
                    // We need to go to the link to see if we can obtain the number of shares this person owned and normalized the numver of shares
                    string sURL = (chn.ChildNodes[1].ChildNodes[0].ChildAttributes("href")).First().Value;
                    HtmlDocument hDocInsider = hWeb.Load(sURL);
                    HtmlNode hnTableInsider = hDocInsider.DocumentNode.SelectNodes(@"//html/body/center[2]/table/tr/td/table").First();
                    HtmlNode hnTr = null;
                    foreach (HtmlNode hnInsider in hnTableInsider.ChildNodes)
                    {
                        // The holdings row is the first tr whose first cell shows the ticker in
                        // upper case inside bold tags.
                        if (hnInsider.Name.Equals("tr") && hnInsider.ChildNodes[0].InnerHtml.Contains("<b>" + sTicker.ToUpper() + "</b>"))
                        {
                            hnTr = hnInsider;
                            break;
                        }
                    }
                    if (hnTr != null)
                    {
                        // The fourth cell holds the shares owned directly; an empty cell counts as
                        // zero.
                        string sTemp = hnTr.ChildNodes[3].InnerText;
                        Single fOwnedDirect = 0;
                        if (sTemp.Length > 0)
                        {
                            fOwnedDirect = Convert.ToSingle(sTemp);
                        }
                        if (Single.IsNaN(fOwnedDirect) || Single.IsNaN(itAll.fChange))
                        {
                            string sMessage = "fOwned in SearchInsiderTrans() is not a proper number for " + itAll.sInsider + " of " + sTicker;
                            HIO.WriteEvengLog("Investment", sMessage, EventLogEntryType.Error);
                        }
                        else if (Math.Abs(itAll.fChange) > 0)
                        {
                            if (fOwnedDirect > 0)
                            {
                                // Gives the portion of holdings traded, kept within −1 to 1 by
                                // dividing by the larger of holdings and |change|. Example:
                                // selling 2000 of 8000 owned gives −2000/8000 = −0.25. Buying 5000
                                // while 3000 are owned gives 5000/5000 = 1.
                                itAll.fPortion = itAll.fChange / Math.Max(fOwnedDirect, Math.Abs(itAll.fChange));
                            }
                            else
                            {
                                // With no direct holdings the portion is just the sign, ±1. A zero
                                // change never reaches these branches and leaves fPortion unset.
                                itAll.fPortion = itAll.fChange / Math.Abs(itAll.fChange);
                            }
                        }
                    }
                    else
                    {
                        // When the holdings row is missing, the transaction is still added,
                        // without a portion.
                        el.WriteEntry("Unable to find the holdings for " + itAll.sInsider + " of " + sTicker);
                    }
                    alIT.Add(itAll);
                }
                else
                {
                    el.WriteEntry("The number of fields is not 6 for ticker: " + sTicker + "in SearchInsiderTrans()");
                }
            }
            return;
        }
        /// <summary>
        /// Reads the insider trading report: the main page plus every date page it links to, each
        /// listing the trades for one date. Rows become InsideStockPurchaseInfo items in page and
        /// row order. A page that does not match the expected layout, or a value that does not
        /// parse, makes the call throw. Server is only used to HTML-decode tickers.
        /// </summary>
        public static List<InsideStockPurchaseInfo> GetNewInsiderStockTrades(HttpServerUtilityBase Server)
        {
             List<InsideStockPurchaseInfo> listResult = new List<InsideStockPurchaseInfo>();
             HtmlWeb hw = new HtmlWeb();
             HtmlDocument hd = hw.Load("http://insider-monitor.com/insider_stock_trading_report.html");

             // The anchors inside this centre node are the links to the other date pages.
             HtmlNode hn2 = hd.DocumentNode.SelectNodes("/html/body/table[2]/tr/td/center").First();
             // Get all the date pages
             List<HtmlDocument> listHtmlPage =new List<HtmlDocument> ();
             listHtmlPage.Add(hd);
             foreach(HtmlNode h in hn2.ChildNodes.Where(r=>r.Name=="a"))
             {
                 string sURL = h.GetAttributeValue("href", "null");
                 if (sURL == "null") throw new Exception("Page hyperlink has no href in GetNewInsiderStockPurchases()");
                 // Links are taken as relative to the site root and prefixed with it.
                 sURL="http://insider-monitor.com/"+ sURL;
                 listHtmlPage.Add(hw.Load(sURL));

             }
             string sTicker2=string.Empty;
             foreach (HtmlDocument hdPage in listHtmlPage)
             {
                 HtmlNode hnDate = hdPage.DocumentNode.SelectNodes("/html/body/table[2]/tr/td/div/h1/b").First();
                 DateTime dtDate2 = DateTime.Parse(hnDate.InnerText); // all records relates to this date.
                 // The heading text is parsed to check that it is a date, and kept as text so each
                 // row's time can be appended to it.
                 string sDate2 = hnDate.InnerText;
                 HtmlNode hnTable = hdPage.DocumentNode.SelectNodes("//*[@id=\"insidertbdet\"]").First();
                 foreach (HtmlNode hnRow in hnTable.ChildNodes.Where(r=>r.Name=="tr"))
                 {
                     // Rows with more than three th cells are header rows and are skipped.
                     if (hnRow.ChildNodes.Where(r => r.Name == "th").Count() > 3) continue;
                     InsideStockPurchaseInfo istiAll = new InsideStockPurchaseInfo();
                     List<HtmlNode> listRow =hnRow.ChildNodes.Where(r=>r.Name=="td").ToList();

                     istiAll.sTicker = Server.HtmlDecode(listRow[0].ChildNodes.Where(r=>r.Name=="a").First().InnerHtml.Trim()).Trim();
                     // An empty ticker cell belongs to the ticker above it, so the last seen
                     // ticker is reused. sTicker2 carries across pages, and only an empty ticker
                     // before any ticker has been seen throws.
                     if (String.IsNullOrEmpty(istiAll.sTicker))
                     {
                         if (String.IsNullOrEmpty(sTicker2)) throw new Exception("No ticker in GetNewInsiderStockPurchases()");
                         istiAll.sTicker = sTicker2;
                     }
                     else
                     {
                         sTicker2 = istiAll.sTicker;
                     }
                     istiAll.sInsider = listRow[2].InnerText.Trim();
                     istiAll.sType = listRow[3].InnerText.Trim();
                     // float.Parse accepts the current culture's thousands separators, so "1,500"
                     // gives 1500, and the cast truncates any fraction.
                     istiAll.iShares = (int)float.Parse(listRow[4].InnerText);
                     istiAll.fPrice = float.Parse(listRow[5].InnerText);
                     // The report time is the page date plus the time text in the eighth cell; the
                     // trade date stands on its own in the ninth.
                     istiAll.dtReport = DateTime.Parse(sDate2  + " "+listRow[7].InnerText);
                     istiAll.dtTrade=DateTime.Parse(listRow[8].InnerText);
                     listResult.Add(istiAll);
                 }
             }
             return listResult;
        }
        /// <summary>
        /// Fills analyst data for a ticker from its analyst-opinion page. This covers this and last
        /// week's mean recommendation, the mean, median, high and low price targets and broker
        /// count, and five rows of recommendation counts for the current and three prior months. It
        /// also fills alUD with one UpDown per rating change. Floats stay negative infinity and
        /// counts zero when a value is not found. A page shorter than 1000 characters, or without
        /// the "Data provided by &lt;" marker, leaves every default.
        /// </summary>
        public static void GetOpinions(string sTicker, string sCompanyName, out float fMeanThisWeek, out float fMeanLastWeek, out float fMeanTarget, out float fMedianTarget, out float fHighTarget, out float fLowTarget, out int iBrokerNo, out int[] iarCurrentMont, out int[] iarLastMonth, out int[] iarTwoMonth, out int[] iarThreeMonth, out ArrayList alUD, EventLog el)
        {
            fMeanThisWeek = Single.NegativeInfinity;
            fMeanLastWeek = Single.NegativeInfinity;
            fMeanTarget = Single.NegativeInfinity;
            fMedianTarget = Single.NegativeInfinity;
            fHighTarget = Single.NegativeInfinity;
            fLowTarget = Single.NegativeInfinity;
            iBrokerNo = 0;
            alUD = new ArrayList();
            // Each array has five slots, one per recommendation row in page order, left at zero
            // when a cell has no number.
            iarCurrentMont = new Int32[5];
            iarLastMonth = new Int32[5];
            iarTwoMonth = new Int32[5];
            iarThreeMonth = new Int32[5];
            string sResponseText = HHTML.GetWebPageText(@"http://finance.yahoo.com/q/ao?s=" + sTicker);
            if (sResponseText.Length > 1000 && sResponseText.IndexOf("Data provided by <") > 0)
            {
                // The page is normalised by CleanHTMLtoXML before any searching, so the patterns
                // below match its output rather than the raw page.
                sResponseText = HHTML.CleanHTMLtoXML(sResponseText);
                string sFlag = "Analyst Opinion";
                if (sResponseText.IndexOf(sFlag) > 0)
                {
                    string sA = sResponseText.Substring(sResponseText.IndexOf(sFlag));
                    HHTML.GetTableRows(sResponseText, "Recommendation Summary");
                    // Captures the number that closes the table row after the label, e.g.
                    // "...>2.3</td></tr>" gives 2.3. A parse failure is logged and the value stays
                    // negative infinity.
                    Match oMatch = Regex.Match(sA, @"Mean Recommendation \(this week\):.+?>(?<object>[-+]?([0-9]*\.[0-9]+|[0-9]+))</td></tr>");
                    try
                    {
                        if (oMatch.Success == true)
                        {
                            fMeanThisWeek = Single.Parse(oMatch.Groups["object"].Value);
                        }                     
                    }
                    catch (Exception e)
                    {
                        HIO.WriteEvengLog("Finight", "Error in parsing for fMeanThisWeek in GetOpinions: " + e.Message + " for tcker " + sTicker, EventLogEntryType.Error);
                    }
                    oMatch = Regex.Match(sA, @"Mean Recommendation \(last week\):.+?>(?<object>[-+]?([0-9]*\.[0-9]+|[0-9]+))</td></tr>");
                    try
                    {
                        if (oMatch.Success == true)
                        {
                            fMeanLastWeek = Single.Parse(oMatch.Groups["object"].Value);
                        }
                    }
                    catch (Exception e)
                    {
                        HIO.WriteEvengLog("Finight", "Error in parsing for fMeanLastWeek in GetOpinions: " + e.Message + " for tcker " + sTicker, EventLogEntryType.Error);
                    }
                    // The Analyst Opinion data
                    sFlag = "Mean Target:";
                    // A page without this label makes IndexOf return −1 and Substring throw, which
                    // leaves the method. The same holds for the "Data provided by" end marker and
                    // the "Three Months Ago" section below.
                    string sAnalystOpinion = sResponseText.Substring(sResponseText.IndexOf(sFlag));
                    sAnalystOpinion = sAnalystOpinion.Substring(0,sAnalystOpinion.IndexOf("Data provided by"));

                    string strSep = "</tr>";
                    string[] strRows = Regex.Split(sAnalystOpinion, strSep);
                    // Splitting on </tr> must give more than five pieces. Pieces 0 to 4 are read
                    // as mean, median, high and low target, then broker count.
                    if (strRows.Length > 5)
                    {
                        // Assume 5 rows
                        strSep = "</td>";
                        string[] strField = Regex.Split(strRows[0], strSep);
                        if (strField.Length >= 2)
                        {
                            // Takes the first decimal number in the second cell, e.g. "45.50". A
                            // whole number without a decimal point does not match and leaves the
                            // target at negative infinity.
                            string sValue = Regex.Match(strField[1], @"\d+?\.\d*").Value;
                            if (sValue.Length > 0)
                            {
                                fMeanTarget = Convert.ToSingle(sValue);
                            }
                        }
                        strField = Regex.Split(strRows[1], strSep);
                        if (strField.Length >= 2)
                        {
                            string sValue = Regex.Match(strField[1], @"\d+?\.\d*").Value;
                            if (sValue.Length > 0)
                            {
                                fMedianTarget = Convert.ToSingle(sValue);
                            }
                        }
                        strField = Regex.Split(strRows[2], strSep);
                        if (strField.Length >= 2)
                        {
                            string sValue = Regex.Match(strField[1], @"\d+?\.\d*").Value;
                            if (sValue.Length > 0)
                            {
                                fHighTarget = Convert.ToSingle(sValue);
                            }
                        }
                        strField = Regex.Split(strRows[3], strSep);
                        if (strField.Length >= 2)
                        {
                            string sValue = Regex.Match(strField[1], @"\d+?\.\d*").Value;
                            if (sValue.Length > 0)
                            {
                                fLowTarget = Convert.ToSingle(sValue);
                            }
                        }
                        strField = Regex.Split(strRows[4], strSep);
                        if (strField.Length >= 2)
                        {
                            // The broker count is the first run of digits right after a tag's
                            // closing >, e.g. ">12" gives 12.
                            string sValue = Regex.Match(strField[1], @">\d+").Value;
                            sValue = Regex.Match(sValue, @"\d+").Value;
                            if (sValue.Length > 0)
                            {
                                iBrokerNo = Convert.ToInt16(sValue);
                            }
                        }
                    }
                    // The Broker Recommendation Trends
                    sFlag = "Three Months Ago";
                    // The trend section starts at this header. Piece 0 is the header row, so the
                    // loop reads pieces 1 to 5.
                    string sBroker = sResponseText.Substring(sResponseText.IndexOf(sFlag));
                    sBroker = sBroker.Substring(0, sBroker.IndexOf("Data provided by"));
                    strSep = "</tr>";
                    string[] strRowsBroker = Regex.Split(sBroker, strSep);
                    // Assume 6 rows
                    if (strRowsBroker.Length >= 6)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            strSep = "</td>";
                            // Cells 1 to 4 of each row are the current month, last month, two
                            // months ago and three months ago. Rows with fewer than five cells are
                            // skipped.
                            string[] strField = Regex.Split(strRowsBroker[i + 1], strSep);
                            if (strField.Length >= 5)
                            {
                                string sValue = Regex.Match(strField[1], @">\d+").Value;
                                sValue = Regex.Match(sValue, @"\d+").Value;
                                if (sValue.Length > 0)
                                {
                                    iarCurrentMont[i] = Convert.ToInt16(sValue);
                                }
                                sValue = Regex.Match(strField[2], @">\d+").Value;
                                sValue = Regex.Match(sValue, @"\d+").Value;
                                if (sValue.Length > 0)
                                {
                                    iarLastMonth[i] = Convert.ToInt16(sValue);
                                }
                                sValue = Regex.Match(strField[3], @">\d+").Value;
                                sValue = Regex.Match(sValue, @"\d+").Value;
                                if (sValue.Length > 0)
                                {
                                    iarTwoMonth[i] = Convert.ToInt16(sValue);
                                }
                                sValue = Regex.Match(strField[4], @">\d+").Value;
                                sValue = Regex.Match(sValue, @"\d+").Value;
                                if (sValue.Length > 0)
                                {
                                    iarThreeMonth[i] = Convert.ToInt16(sValue);
                                }
                            }
                        }
                    }
                }
                // This marker ends the header row of the rating-change table. Every following row
                // with at least five cells becomes one UpDown.
                sFlag = ">To</td></tr>";
                if (sResponseText.IndexOf(sFlag) > 0)
                {
                    try
                    {
                        string sTable = sResponseText.Substring(sResponseText.IndexOf(sFlag));
                        sTable = sTable.Substring(0, sTable.IndexOf("Data provided by"));
                        string strSep = "</tr>";
                        string[] strRows = Regex.Split(sTable, strSep);
                        foreach (string sRow in strRows)
                        {
                            strSep = "</td>";
                            string[] strField = Regex.Split(sRow, strSep);
                            if (strField.Length >= 5)
                            {
                                UpDown udAll = new UpDown();
                                string sPortion;
                                // The date is the text after the last > in the first cell. A
                                // failed parse throws, and the handler below logs it and drops the
                                // remaining rows.
                                sPortion = Regex.Match(strField[0], @"<t.+>(?<date>.+)").Groups["date"].Value;
                                udAll.dtReport_Date = DateTime.Parse(sPortion);
                                udAll.sReseachFirm = Regex.Match(strField[1], @">(?<object>.+)").Groups["object"].Value;
                                // An upgrade gives 1, a downgrade −1 and initiated 0. Any other
                                // action text shows a message box, and the row is still added with
                                // the default action.
                                if (strField[2].ToLower().IndexOf("upgrade") >= 0)
                                {
                                    udAll.iAction = 1;
                                }
                                else if (strField[2].ToLower().IndexOf("downgrade") >= 0)
                                {
                                    udAll.iAction = -1;
                                }
                                else if (strField[2].ToLower().IndexOf("initiated") >= 0)
                                {
                                    udAll.iAction = 0;
                                }
                                else
                                {
                                    MessageBox.Show("New rating chagne type: " + strField[2]);
                                }
                                // \w+ captures only the first word, so "Strong Buy" is stored as
                                // "Strong".
                                udAll.sPreviousRating = Regex.Match(strField[3], @">(?<object>\w+)").Groups["object"].Value;
                                udAll.sCurrentRating = Regex.Match(strField[4], @">(?<object>\w+)").Groups["object"].Value;
                                alUD.Add(udAll);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        el.WriteEntry(e.Message + " in getting upgrading and downgrading infromation in GetOpinions()");
                    }
                }
            }
        }
        /// <summary>
        /// Writes the table's changed rows back through the caller's adapter, whose insert, update
        /// and delete commands must already be set.
        /// </summary>
        public static void UpdateETF ( DataTable dt, OleDbDataAdapter oldbAdptr)
        {
            oldbAdptr.Update(dt);
        } 
        /// <summary>
        /// NaN marks any figure GetSummary could not find, and DateTime.MinValue an unknown trade
        /// date.
        /// </summary>
        public class StockSummary
        {
            public DateTime dtTradeDate = DateTime.MinValue;
            public float fLastTradePrice = float.NaN;
            public float fPrevClosePrice = float.NaN;
            public float fOpenPrice = float.NaN;
            public float fMinPrice = float.NaN;
            public float fMaxPrice = float.NaN;
            public float fFiftyTwoWkMin = float.NaN;
            public float fFiftyTwoWkMax = float.NaN;
            public float fTradingVolume = float.NaN;
            public float fAveVolumeThreeMo = float.NaN;
            public float fPE = float.NaN;
            public float fYield = float.NaN;
            public float fNAV = float.NaN;
            public float fNetAssets = float.NaN;
            public float fEPS = float.NaN;
            public float fMarketCap = float.NaN;
        }
        /// <summary>
        /// Use for ETF
        /// </summary>
        /// <param name="sTicker"></param>
        /// <returns></returns>
        public static StockSummary GetSummary(string sTicker)
        {
            // Each figure is matched by its own label pattern and parsed separately, so one
            // missing or changed label leaves only that field at its default.
            StockSummary stockAll = new StockSummary();
            // The trade date
            string sContent = HHTML.GetWebPageText(@"http://finance.yahoo.com/q?s=" + sTicker);
            // Singleline lets .+? cross line breaks in the page text. The "EDT" suffix is removed
            // before parsing.
            Match match = Regex.Match(sContent, @"<span class=""time_rtq"">.+?>(?<object>[^<]+?)</span>", RegexOptions.Singleline);
            try
            {
                // On failure TryParse still writes DateTime.MinValue, the same as the default.
                if (DateTime.TryParse(match.Groups["object"].Value.Replace("EDT", ""), out stockAll.dtTradeDate))
                {
                    // Only month and day are kept and placed in the current year, and a result
                    // later than now is moved to the previous year. Example: run early in the year
                    // on a late-December quote, the date first lands in the coming December and is
                    // then shifted back one year. February 29 outside a leap year throws and is
                    // logged.
                    stockAll.dtTradeDate = new DateTime(DateTime.Now.Year, stockAll.dtTradeDate.Month, stockAll.dtTradeDate.Day);
                    if (stockAll.dtTradeDate > DateTime.Now) stockAll.dtTradeDate = new DateTime(DateTime.Now.Year - 1, stockAll.dtTradeDate.Month, stockAll.dtTradeDate.Day);
                }

            }
            catch (Exception e)
            {
                HIO.WriteEvengLog("Investment", "Error in parsing trade time in GetSummary(): " + e.Message, EventLogEntryType.Error);
            }

            match = Regex.Match(sContent, @"<span class=""time_rtq_ticker"">.+?>(?<object>\d+?\.\d+?)</span", RegexOptions.Singleline);
            try
            {
                // A failed match gives an empty group, Single.Parse throws, and the empty handler
                // leaves the field at NaN. The same holds for each field below.
                stockAll.fLastTradePrice = Single.Parse(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"Prev Close:.+?(?<object>\d+?\.\d+?)</", RegexOptions.Singleline);
            try
            {
                stockAll.fPrevClosePrice = Single.Parse(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"Open:.+?(?<object>\d+?\.\d+?)</", RegexOptions.Singleline);
            try
            {
                stockAll.fOpenPrice = Single.Parse(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"NAV.+?(?<object>\d+?\.\d+?)</", RegexOptions.Singleline);
            try
            {
                stockAll.fNAV = Single.Parse(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            // Captures both ends of the range around the dash in one match. Each end is parsed
            // separately, so one can succeed without the other.
            match = Regex.Match(sContent, @"Day's Range:.+?(?<object1>\d+?\.\d+).+?-.+?(?<object2>\d+?\.\d+)", RegexOptions.Singleline);
            try
            {
                stockAll.fMinPrice = Single.Parse(match.Groups["object1"].Value);
            }
            catch (Exception)
            {
            }
            try
            {
                stockAll.fMaxPrice = Single.Parse(match.Groups["object2"].Value);
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"52wk Range:.+?(?<object1>\d+?\.\d+).+?-.+?(?<object2>\d+?\.\d+)", RegexOptions.Singleline);
            try
            {
                stockAll.fFiftyTwoWkMin = Single.Parse(match.Groups["object1"].Value);
            }
            catch (Exception)
            {
            }
            try
            {
                stockAll.fFiftyTwoWkMax = Single.Parse(match.Groups["object2"].Value);
            }
            catch (Exception)
            {
            }
            // Volume has no decimal point, and Single.Parse accepts the thousands separators the
            // pattern allows, e.g. "1,234,567".
            match = Regex.Match(sContent, @"Volume:.+?(?<object>(\d|,)+?)</", RegexOptions.Singleline);
            try
            {
                stockAll.fTradingVolume = Single.Parse(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"Avg Vol.+?(?<object>(\d|,|\.)+?)</", RegexOptions.Singleline);
            try
            {
                stockAll.fAveVolumeThreeMo = Single.Parse(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"P/E.+?(?<object>\d+?\.\d+?)</", RegexOptions.Singleline);
            try
            {
                stockAll.fPE = Single.Parse(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            // The yield is stored as the percentage number, e.g. "2.15%" gives 2.15, because
            // Single.Parse is used here rather than ParseFinancialFloat.
            match = Regex.Match(sContent, @"Yield.+?((?<object>\d+?\.\d+?)%)", RegexOptions.Singleline);
            try
            {
                stockAll.fYield = Single.Parse(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"Net Assets.+?(?<object>\d+?\.\d+?[kmbtKMBT])</", RegexOptions.Singleline);
            try
            {
                // The pattern requires a suffix letter, which ParseFinancialFloat turns into a
                // power of 1000, e.g. "12.3B" gives 1.23e10.
                stockAll.fNetAssets = ParseFinancialFloat(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"EPS <span class=""small"">\(ttm\)</span>:.+?(?<object>\d+?\.\d+?)</", RegexOptions.Singleline);
            try
            {
                stockAll.fEPS = Single.Parse(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"Market Cap:.+?(?<object>\d+?\.\d+?[kmbtKMBT])</", RegexOptions.Singleline);
            try
            {
                stockAll.fMarketCap = ParseFinancialFloat(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }
            return stockAll;
        }
        /// <summary>
        /// Empty strings and int.MinValue mark values GetProfile could not find.
        /// </summary>
        public class StockProfile
        {
            public string sIndexMembership = string.Empty;
            public string sSector = string.Empty;
            public string sIndustry = string.Empty;
            public int iFullTimeEmployeeCount = int.MinValue;
        }
        public static StockProfile GetProfile(string sTicker)
        {
            // Each field is matched by its own label on the profile page; an unmatched label
            // leaves the default.
            StockProfile spAll = new StockProfile();
            string sContent = HHTML.GetWebPageText(@"http://finance.yahoo.com/q/pr?s=" + sTicker);
            Match match;

            match = Regex.Match(sContent, @"Index Membership:</td><td class=""yfnc_tabledata1"">(?<object>.+?)</td>", RegexOptions.Singleline);
            try
            {
                spAll.sIndexMembership = string.Empty;
                // Joins the text of every link in the index membership cell with commas, decoding
                // &amp;. For example, two links give "First,Second".
                MatchCollection matches = Regex.Matches(match.Groups["object"].Value, @"<a href=.+?>(?<object>.+?)</a>");
                foreach (Match m in matches)
                {
                    if (spAll.sIndexMembership != string.Empty)
                    {
                        spAll.sIndexMembership += ",";
                    }
                    spAll.sIndexMembership += m.Groups["object"].Value.Replace("&amp;", "&");
                }
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"Sector:</td><td class=""yfnc_tabledata1""><a.+?>(?<object>.+?)</", RegexOptions.Singleline);
            try
            {
                spAll.sSector = match.Groups["object"].Value;
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"Sector:</td><td class=""yfnc_tabledata1""><a.+?>(?<object>.+?)</", RegexOptions.Singleline);
            try
            {
                spAll.sSector = match.Groups["object"].Value;
            }
            catch (Exception)
            {
            }
            match = Regex.Match(sContent, @"Industry:</td><td class=""yfnc_tabledata1""><a.+?>(?<object>.+?)</", RegexOptions.Singleline);
            try
            {
                spAll.sIndustry = match.Groups["object"].Value.Replace("&amp;", "&");
            }
            catch (Exception)
            {
            }
            // Employee counts carry thousands separators, e.g. "12,300" gives 12300. Parsing as
            // Single and then casting truncates any fraction.
            match = Regex.Match(sContent, @"Full Time Employees:</td>.+?>(?<object>(\d|,)+?)</", RegexOptions.Singleline);
            try
            {
                spAll.iFullTimeEmployeeCount = (int)Single.Parse(match.Groups["object"].Value);
            }
            catch (Exception)
            {
            }

            return spAll;
        }
        /// <summary>
        /// Applies T/B/M/K suffixes as powers of 1000 and a % suffix as 0.01. For example, "47.65B"
        /// becomes 4.765e10 and "12%" becomes 0.12. Unparseable or empty text gives NaN.
        /// </summary>
        public static Single ParseFinancialFloat(string s)
        {
            Single f =System.Single.NaN;
            // Upper-casing lets lower-case suffixes work, e.g. "3.2k" gives 3200. Trimming first
            // means a space before the suffix is also allowed.
            s = s.ToUpper().Trim();
            if (s.Length == 0)
                return f;
            Single fScale=1;
            // Only the last character is tested, and at most one suffix is removed.
            if (s.Substring(s.Length-1)=="T")
            {
                fScale = 1000000000000;
                s = s.Remove(s.Length-1,1);
            }
            else if (s.Substring(s.Length-1)=="B")
            {
                fScale = 1000000000;
                s = s.Remove(s.Length-1,1);
            }
            else if (s.Substring(s.Length-1)=="M")
            {
                fScale = 1000000;
                s = s.Remove(s.Length-1,1);
            }
            else if (s.Substring(s.Length-1)=="K")
            {
                fScale = 1000;
                s = s.Remove(s.Length-1,1);
            }
            else if (s.Substring(s.Length-1)=="%")
            {
                fScale = 0.01F;
                s = s.Remove(s.Length - 1, 1);
            }
            try
            {
                // Anything Single.Parse rejects, such as "N/A" or a leading currency sign, leaves
                // NaN. The product is single precision, so large values keep about seven
                // significant digits.
                f = Single.Parse(s) * fScale;
            }
            catch (Exception)
            {
            }
            return f;
        }
        /// <summary>
        /// Fills dr with one day's key statistics for sTicker. The section from "Valuation
        /// Measures" up to "Key Statistics Help" is cut out, and each column is filled by
        /// UpdateKSField from its label. Returns true once the section is found, even if some
        /// fields are absent. Fields not found or shown as N/A keep the row's previous values, and
        /// a missing end marker makes Substring throw.
        /// </summary>
        public static bool UpdateKeyStatistics(string sTicker, DateTime dtLog, DataRow dr)
        {
            bool bReturned = false;
            string sContent = HHTML.GetWebPageText(@"http://finance.yahoo.com/q/ks?s=" + sTicker);
            // A short page, or one without "Income Statement", is treated as an error page and
            // leaves dr untouched.
            if (sContent.Length > 1000 && sContent.Contains("Income Statement"))
            {
                string sFlag = "<b>Valuation Measures</b>";
                if (sContent.IndexOf(sFlag) > 0)
                {
                    string sTable = sContent.Substring(sContent.IndexOf(sFlag));
                    sTable=sTable.Substring(0,sTable.IndexOf("Key Statistics Help"));
                    // Ticker is set before any field because UpdateKSField reads it back when it
                    // logs a date that fails to parse.
                    dr["Ticker"] = sTicker;
                    dr["Log_Date"] = dtLog;
                    UpdateKSField(sTable, "Market_Cap", "Market Cap", typeof(Single), dr);
                    UpdateKSField(sTable, "Enterprise_Value", "Enterprise Value", typeof(Single), dr);
                    UpdateKSField(sTable, "Trailing_PE", "Trailing P/E", typeof(Single), dr);
                    UpdateKSField(sTable, "Forward_PE", "Forward P/E ", typeof(Single), dr);
                    UpdateKSField(sTable, "PEG", "PEG Ratio", typeof(Single), dr);
                    UpdateKSField(sTable, "Price_Sales", "Price/Sales", typeof(Single), dr);
                    UpdateKSField(sTable, "Price_Book", "Price/Book", typeof(Single), dr);
                    UpdateKSField(sTable, "EnterpriseValue_Revenue", "Enterprise Value/Revenue", typeof(Single), dr);
                    UpdateKSField(sTable, "EnterpriseValue_EBITDA", "Enterprise Value/EBITDA", typeof(Single), dr);
                    UpdateKSField(sTable, "Fiscal_Year_Ends", "Fiscal Year Ends", typeof(DateTime), dr);
                    UpdateKSField(sTable, "Most_Recent_Quarter", "Most Recent Quarter", typeof(DateTime), dr);
                    UpdateKSField(sTable, "Profit_Margin", "Profit Margin", typeof(Single), dr);
                    UpdateKSField(sTable, "Operating_Margin", "Operating Margin", typeof(Single), dr);
                    UpdateKSField(sTable, "Return_on_Assets", "Return on Assets", typeof(Single), dr);
                    UpdateKSField(sTable, "Return_on_Equity", "Return on Equity", typeof(Single), dr);
                    // Each mark is found by its first occurrence in the section. "Revenue (" needs
                    // the opening parenthesis, so labels such as "Enterprise Value/Revenue" or
                    // "Revenue Per Share" are not taken for it.
                    UpdateKSField(sTable, "Revenue", "Revenue (", typeof(Single), dr);
                    UpdateKSField(sTable, "Revenue_Per_Share", "Revenue Per Share", typeof(Single), dr);
                    UpdateKSField(sTable, "Revenue_Growth", "Revenue Growth", typeof(Single), dr);
                    UpdateKSField(sTable, "Gross_Profit", "Gross Profit", typeof(Single), dr);
                    UpdateKSField(sTable, "EBITDA", "EBITDA", typeof(Single), dr);
                    UpdateKSField(sTable, "Net_Income_Avl_to_Common", "Net Income Avl to Common", typeof(Single), dr);
                    UpdateKSField(sTable, "Diluted_EPS", "Diluted EPS", typeof(Single), dr);
                    UpdateKSField(sTable, "Earnings_Growth", "Earnings Growth", typeof(Single), dr);
                    UpdateKSField(sTable, "Total_Cash", "Total Cash (", typeof(Single), dr);
                    UpdateKSField(sTable, "Total_Cash_Per_Share", "Total Cash Per Share", typeof(Single), dr);
                    UpdateKSField(sTable, "Total_Debt", "Total Debt (", typeof(Single), dr);                    
                    UpdateKSField(sTable, "Total_Debt_Equity", "Total Debt/Equity", typeof(Single), dr);
                    UpdateKSField(sTable, "Current_Ratio", "Current Ratio", typeof(Single), dr);
                    UpdateKSField(sTable, "Book_Value_Per_Share", "Book Value Per Share", typeof(Single), dr);
                    UpdateKSField(sTable, "Cash_From_Operations", "Operating Cash Flow", typeof(Single), dr);
                    UpdateKSField(sTable, "Free_Cashflow", "Free Cash Flow", typeof(Single), dr);
                    UpdateKSField(sTable, "Beta", "Beta", typeof(Single), dr);
                    UpdateKSField(sTable, "A52_Week_Change", "52-Week Change", typeof(Single), dr);
                    UpdateKSField(sTable, "A52_Week_Change_to_SP500", "P500 52-Week Change", typeof(Single), dr);
                    UpdateKSField(sTable, "A52_Week_High", "52-Week High ", typeof(Single), dr);
                    UpdateKSField(sTable, "A52_Week_Low", "52-Week Low ", typeof(Single), dr);
                    UpdateKSField(sTable, "A50_Day_Moving_Average", "50-Day Moving Average", typeof(Single), dr);
                    UpdateKSField(sTable, "A200_Day_Moving_Average", "200-Day Moving Average", typeof(Single), dr);
                    UpdateKSField(sTable, "Average_Volume_3_month", "Avg Vol (3 month)", typeof(Single), dr);                    
                    UpdateKSField(sTable, "Average_Volume_10_day", "Avg Vol (10 day)", typeof(Single), dr);
                    UpdateKSField(sTable, "Shares_Outstanding", "Shares Outstanding", typeof(Single), dr);
                    UpdateKSField(sTable, "Shares_Float", "Float:", typeof(Single), dr);
                    UpdateKSField(sTable, "Held_by_Insiders", "% Held by Insiders", typeof(Single), dr);
                    UpdateKSField(sTable, "Held_by_Institutions", "% Held by Institutions", typeof(Single), dr);
                    UpdateKSField(sTable, "Shares_Short_Current", "Shares Short ", typeof(Single), dr);
                    
                    UpdateKSField(sTable, "Short_Ratio", "Short Ratio ", typeof(Single), dr);
                    UpdateKSField(sTable, "Short_of_Float", "Short % of Float ", typeof(Single), dr);
                    UpdateKSField(sTable, "Shares_Short_Prior_Month", "Shares Short (prior month", typeof(Single), dr);
                    UpdateKSField(sTable, "Forward_Annual_Dividend", "Forward Annual Dividend Rate", typeof(Single), dr);
                    UpdateKSField(sTable, "Forward_Dividend_Yield", "Forward Annual Dividend Yield", typeof(Single), dr);
                    UpdateKSField(sTable, "Five_Year_Average_Dividend_Yield", "5 Year Average Dividend Yield", typeof(Single), dr);
                    UpdateKSField(sTable, "Payout_Ratio", "Payout Ratio", typeof(Single), dr);
                    UpdateKSField(sTable, "Dividend_Date", "Dividend Date", typeof(DateTime), dr);
                    UpdateKSField(sTable, "Ex_Dividend_Date", "Ex-Dividend Date", typeof(DateTime), dr);
                    UpdateKSField(sTable, "Last_Split_Factor", "Last Split Factor", typeof(string), dr);
                    UpdateKSField(sTable, "Last_Split_Date", "Last Split Date", typeof(DateTime), dr);
                    bReturned = true;
                }
            }
            return bReturned;
        }
        /// <summary>
        /// Holds one balance-sheet period as filled by GetBalanceSheetData, with amounts multiplied
        /// by 1000 from the page's figures. A field whose row is absent keeps zero, and one whose
        /// cell does not parse holds NaN.
        /// </summary>
        public struct BalacneSheet
        {
            public DateTime dtEndingDate;
            public float fCashAndCashEquivalents;
            public float fShortTermInvestments;
            public float fNetReceivables;
            public float fInventory;
            public float fOtherCurrentAssets;
            public float fTotalCurrentAssets;
            public float fLongTermInvestments;
            public float fPropertyPlantandEquipment;
            public float fGoodwill;
            public float fIntangibleAssets;
            public float fAccumulatedAmortization;
            public float fOtherAssets;
            public float fDeferredLongTermAssetCharges;
            public float fTotalAssets;
            public float fAccountsPayable;
            public float fShortCurrentLongTermDebt;
            public float fRevenue;
            public float fOtherCurrentLiabilities;
            public float fTotalCurrentLiabilities;
            public float fLongTermDebt;
            public float fOtherLiabilities;
            public float fDeferredLongTermLiabilityCharges;
            public float fMinorityInterest;
            public float fNegativeGoodwill;
            public float fTotalLiabilities;
            public float fMiscStocksOptionsWarrants;
            public float fRedeemablePreferredStock;
            public float fPreferredStock;
            public float fCommonStock;
            public float fRetainedEarnings;
            public float fTreasuryStock;
            public float fCapitalSurplus;
            public float fOtherStockholderEquity;
            public float fTotalStockholderEquity;
            public float fNetTangibleAssets;
        }
        public static BalacneSheet[] GetBalanceSheet(string sTicker)
        {
            // We need this first to get all column
            string sContent = HHTML.GetWebPageText(@"http://finance.yahoo.com/q/bs?s=" + sTicker);
            // Both pages go through the same parser, and a page without the expected table
            // contributes no periods. The default page's periods come first, so callers tell the
            // two sets apart by dtEndingDate, not position.
            BalacneSheet[] bsRegular = GetBalanceSheetData(sContent);
            sContent = HHTML.GetWebPageText(@"http://finance.yahoo.com/q/bs?s=" + sTicker + "&annual");
            BalacneSheet[] bsAnnual = GetBalanceSheetData(sContent);
            BalacneSheet[] bsAll = new BalacneSheet[bsRegular.Length + bsAnnual.Length];
            bsRegular.CopyTo(bsAll,0);
            bsAnnual.CopyTo(bsAll, bsRegular.Length);
            return bsAll;
        }
        /// <summary>
        /// Parses one balance-sheet page into one BalacneSheet per period column, reading each row
        /// by its label text. An empty array comes back when no table is found or the first row is
        /// not a Period Ending header. Malformed XML throws from LoadXml.
        /// </summary>
        private static BalacneSheet[] GetBalanceSheetData(string sText)
        {
            BalacneSheet[] availableValue = new BalacneSheet[0];
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
            // The match is greedy and case-sensitive: it runs from the first upper-case <TABLE to
            // the last </TABLE> in the page. Only pages with "Total Current Assets" in between
            // qualify.
            Match match = Regex.Match(sText, @"<TABLE.+Total Current Assets.+</TABLE>", RegexOptions.Singleline);
            if (match.Success)
            {
                // The &nbsp entities are rewritten as numeric entities so that XmlDocument can
                // load the HTML as XML.
                string sBS = match.Value.Replace("&nbsp", "&#160");
                // XML names are case-sensitive, so the table tags are lower-cased for the lookups
                // below, whichever case the page writes them in.
                sBS = Regex.Replace(sBS, @"</?(TABLE|TR|TD)\b", m => m.Value.ToLower(), RegexOptions.IgnoreCase);
                xDoc.LoadXml(sBS);
                // GetElementsByTagName searches below the root, so this is the first table nested
                // inside the matched fragment, not the outer one.
                System.Xml.XmlNode xNode = xDoc.DocumentElement.GetElementsByTagName("table")[0];
                System.Xml.XmlNodeList xNodeList = ((System.Xml.XmlElement)xNode).GetElementsByTagName("tr");
                System.Xml.XmlNodeList xNodeListTD = ((System.Xml.XmlElement)xNodeList[0]).GetElementsByTagName("td");
                if (xNodeListTD[0].InnerText.ToUpper().Contains("PERIOD ENDING"))
                {
                    // The first cell is the label, so a header row of four cells gives three
                    // periods, each parsed from its header date.
                    availableValue = new BalacneSheet[xNodeListTD.Count -1];
                    for (int iColumn = 0; iColumn < xNodeListTD.Count -1; iColumn++)
                    {
                        availableValue[iColumn].dtEndingDate = DateTime.Parse((xNodeListTD[iColumn+1].InnerText));
                        xNodeList = ((System.Xml.XmlElement)xNode).GetElementsByTagName("tr");
                        foreach (System.Xml.XmlElement xElt in xNodeList)
                        {
                            // Contains matches substrings, so where one label contains another the
                            // longer one is tested first. For example, "Short/Current Long Term
                            // Debt" comes before "Long Term Debt" and "Redeemable Preferred Stock"
                            // before "Preferred Stock". Goodwill excludes Negative Goodwill
                            // explicitly.
                            if (xElt.InnerText.Contains("Cash And Cash Equivalents"))
                            {
                                // The first rows of each current section read cell iColumn + 2,
                                // while the rest read iColumn + 1, so the code expects those rows
                                // to carry one more leading cell. Changing an offset by one shifts
                                // every value to the neighbouring period. Values are multiplied by
                                // 1000, so "(1,234)" becomes −1,234,000.
                                availableValue[iColumn].fCashAndCashEquivalents = GetFloatFromTag(xElt, iColumn+2, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Short Term Investments"))
                            {
                                availableValue[iColumn].fShortTermInvestments = GetFloatFromTag(xElt, iColumn + 2, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Net Receivables"))
                            {
                                availableValue[iColumn].fNetReceivables = GetFloatFromTag(xElt, iColumn + 2, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Inventory"))
                            {
                                availableValue[iColumn].fInventory = GetFloatFromTag(xElt, iColumn + 2, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Other Current Assets"))
                            {
                                availableValue[iColumn].fOtherCurrentAssets = GetFloatFromTag(xElt, iColumn + 2, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Total Current Assets"))
                            {
                                // From this row on, the offset is iColumn + 1.
                                availableValue[iColumn].fTotalCurrentAssets = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Long Term Investments"))
                            {
                                availableValue[iColumn].fLongTermInvestments = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Property Plant and Equipment"))
                            {
                                availableValue[iColumn].fPropertyPlantandEquipment = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Goodwill") && !xElt.InnerText.Contains("Negative Goodwill"))
                            {
                                availableValue[iColumn].fGoodwill = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Intangible Assets"))
                            {
                                availableValue[iColumn].fIntangibleAssets = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Accumulated Amortization"))
                            {
                                availableValue[iColumn].fAccumulatedAmortization = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Other Assets"))
                            {
                                availableValue[iColumn].fOtherAssets = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Deferred Long Term Asset Charges"))
                            {
                                availableValue[iColumn].fDeferredLongTermAssetCharges = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Total Assets"))
                            {
                                availableValue[iColumn].fTotalAssets = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Accounts Payable"))
	                        {
                                // Current liabilities use the extra leading cell again, up to
                                // Other Current Liabilities.
                                availableValue[iColumn].fAccountsPayable = GetFloatFromTag(xElt, iColumn + 2, "td", 1000F);
	                        }
                            else if (xElt.InnerText.Contains("Short/Current Long Term Debt"))
                            {
                                availableValue[iColumn].fShortCurrentLongTermDebt = GetFloatFromTag(xElt, iColumn + 2, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Other Current Liabilities"))
                            {
                                availableValue[iColumn].fOtherCurrentLiabilities = GetFloatFromTag(xElt, iColumn + 2, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Total Current Liabilities"))
                            {
                                availableValue[iColumn].fTotalCurrentLiabilities = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Long Term Debt"))
                            {
                                availableValue[iColumn].fLongTermDebt = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Other Liabilities"))
                            {
                                availableValue[iColumn].fOtherLiabilities = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Deferred Long Term Liability Charges"))
                            {
                                availableValue[iColumn].fDeferredLongTermLiabilityCharges = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Minority Interest"))
                            {
                                availableValue[iColumn].fMinorityInterest = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Negative Goodwill"))
                            {
                                availableValue[iColumn].fNegativeGoodwill = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Total Liabilities"))
                            {
                                availableValue[iColumn].fTotalLiabilities = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Misc Stocks Options Warrants"))
                            {
                                availableValue[iColumn].fMiscStocksOptionsWarrants = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Redeemable Preferred Stock"))
                            {
                                availableValue[iColumn].fRedeemablePreferredStock = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Preferred Stock"))
                            {
                                availableValue[iColumn].fPreferredStock = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Common Stock"))
                            {
                                availableValue[iColumn].fCommonStock = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Retained Earnings"))
                            {
                                availableValue[iColumn].fRetainedEarnings = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Treasury Stock"))
                            {
                                availableValue[iColumn].fTreasuryStock = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Capital Surplus"))
                            {
                                availableValue[iColumn].fCapitalSurplus = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Other Stockholder Equity"))
                            {
                                availableValue[iColumn].fOtherStockholderEquity = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Total Stockholder Equity"))
                            {
                                availableValue[iColumn].fTotalStockholderEquity = GetFloatFromTag(xElt, iColumn + 1, "td", 1000F);
                            }
                            else if (xElt.InnerText.Contains("Net Tangible Assets"))
                            {
                                availableValue[iColumn].fNetTangibleAssets = GetFloatFromTag(xElt , iColumn + 1, "td", 1000F);
                            }
                        }
                    }
                }
            }
            return availableValue;
        }

        /// <summary>
        /// Holds one ticker row from the exchange list page, filled by GetTickerList. Price and
        /// volume are NaN when their cells do not parse.
        /// </summary>
        public struct TickerInfo
        {
            public string sTicker;
            public string sCompanyName;
            public float fLastClosePrice;
            public float fVolume;
        }
        /// <summary>
        /// Lists tickers on one exchange that start with the character c. The page's table region
        /// is cleaned into XML, and the innermost table with Ticker, Description, Open, High and
        /// Low headings is chosen. Each data row gives ticker, name, last close and volume. Errors
        /// go to the event log, and the tickers gathered so far are returned, empty when nothing
        /// parsed.
        /// </summary>
        public static ArrayList GetTickerList(char c, string sExchange)
        {
            ArrayList alTicker = new ArrayList();
            string sTemp = string.Empty;
            try
            {
                sTemp = HHTML.GetWebPageText(@"http://www.americanbulls.com/StockList.asp?MarketTicker=" + sExchange + "&Tick=" + c);
                // Greedy match from the first <table to the last </table>, so nested and sibling
                // tables are all kept for CleanHTMLtoXML.
                Match match = Regex.Match(sTemp, @"<table.*</table>", RegexOptions.Singleline);
                sTemp = HHTML.CleanHTMLtoXML(match.Value);
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.LoadXml(sTemp);
                System.Xml.XmlNodeList xLst = xDoc.DocumentElement.GetElementsByTagName("table");
                System.Xml.XmlElement x = null;
                foreach (System.Xml.XmlElement xe in xLst)
                {
                    // A table with no nested table is innermost, so the heading test picks the
                    // data grid rather than an outer table that also contains those words.
                    if (xe.GetElementsByTagName("table").Count == 0)
                    {
                        if (xe.InnerText.Contains("Ticker") && xe.InnerText.Contains("Description") && xe.InnerText.Contains("Open") && xe.InnerText.Contains("High") && xe.InnerText.Contains("Low"))
                        {
                            x = xe;
                            break;
                        }
                    }
                }

                if (x != null)
                {
                    foreach (System.Xml.XmlElement xe in x.GetElementsByTagName("tr"))
                    {
                        xLst = xe.GetElementsByTagName("td");
                        TickerInfo tiAll = new TickerInfo();
                        // XmlNodeList returns null past its end, so a row with fewer than two
                        // cells throws here, outside the row's handler. The outer handler then
                        // ends the listing with the rows read so far.
                        if (xLst[1].InnerText.Trim() != "Ticker")
                        {
                            tiAll.sTicker = xLst[1].InnerText.Trim();
                            try
                            {
                                tiAll.sCompanyName = xLst[2].InnerText.Trim();
                                // Indexes 7 and 9 are the eighth and tenth td of the row, scaled
                                // by 1. A missing or non-numeric cell gives NaN rather than an
                                // error.
                                tiAll.fLastClosePrice = GetFloatFromTag(xe, 7, "td",1);
                                tiAll.fVolume = GetFloatFromTag(xe, 9, "td",1);
                                alTicker.Add(tiAll);
                            }
                            catch (Exception ex)
                            {
                                HIO.WriteEvengLog("Investment", "Error in GetTickerList() for exchange " + sExchange + " and ticker " + tiAll.sTicker + ". Error message: " + ex.Message, EventLogEntryType.Error);
                            }
                        }
                    }
                }
                else
                {
                    HIO.WriteEvengLog("Investment", "No ticker table was found for list " + c + " in GetTickerList() for exchange " + sExchange, EventLogEntryType.Error);
                }
            }
            catch (Exception e)
            {
                HIO.WriteEvengLog("Investment", "Error in GetTickerList() for exchange " + sExchange + ".  Error message: " + e.Message, EventLogEntryType.Error);
            }
            return alTicker;
        }
        /// <summary>
        /// Takes the iIndex-th descendant element named sTag, strips commas and dollar signs, and
        /// turns an opening parenthesis into a minus sign. It then multiplies the first number
        /// found by fScale. Example: "($1,234.5)" with scale 1000 gives −1234500. An index past the
        /// end, or text with no number, gives NaN.
        /// </summary>
        public static Single GetFloatFromTag(System.Xml.XmlElement xe, int iIndex,string sTag,Single fScale)
        {
            Single fReturn = Single.NaN;
            System.Xml.XmlNodeList xNodes = xe.GetElementsByTagName(sTag);
            try
            {
                string s = ((System.Xml.XmlElement)xNodes[iIndex]).InnerText;
                s = s.Replace(",", "");
                s = s.Replace("$", "");
                s = s.Replace('(', '-');
                s = s.Replace(")", "");
                // Only the first signed integer or decimal is used, so any text after it is
                // ignored.
                Match match = Regex.Match(s, @"[-+]?([0-9]*\.[0-9]+|[0-9]+)");
                fReturn = Single.Parse(match.Value.Trim()) * fScale;
            }
            catch (Exception)
            {
            }
            return fReturn;
        }
        /// <summary>
        /// Update the Key Statistics coming
        /// </summary>
        /// <param name="sContent"></param>
        /// <param name="sFieldName"></param>
        /// <param name="sFieldMark"></param>
        /// <param name="ty"> This routine is limited to float, DateTime or string</param>
        /// <param name="dr"></param>
        public static void UpdateKSField(string sContent, string sFieldName, string sFieldMark, Type ty,System.Data.DataRow dr)
        {
            // This is very challenging .We need to avoid that sFieldMark contains ()
            sFieldMark = sFieldMark.Replace("(", @"\(");
            // Other characters in the marks passed by UpdateKeyStatistics, such as /, % and -, are
            // literal in a regex outside character classes, so only parentheses need escaping.
            sFieldMark = sFieldMark.Replace(")", @"\)");
            // Cuts the text from the first occurrence of the mark to the end of its table row, so
            // the value cell must sit in the same row.
            string sContenText = Regex.Match(sContent, sFieldMark + @"(?s:.*?)</tr>").Value;
            // Captures the first yfnc_tabledata1 cell after the mark, dropping any span wrappers
            // around the value.
            Regex regx = new Regex(@"(?s:.*?)" + sFieldMark + @"(?s:.*?)yfnc_tabledata1\"">(<span.*?>)*(?<object>.*?)(</span>)*</td>", RegexOptions.Singleline);  // This is in Table.  It should in one line
            // No match gives an empty string, which passes the checks below. A Single field is
            // then left alone because the parse gives NaN, a date field logs a parse error, and a
            // string field is set to empty.
            string sValue = regx.Match(sContenText).Groups["object"].Value;
            //$47.65 B
            if(sValue.IndexOf("N")!=0)
            {
                // Values starting with N were excluded by the enclosing test, and values
                // containing N/A anywhere are skipped here. In both cases the row keeps its
                // earlier value.
                if (sValue.IndexOf("N/A")>=0)
                {
                    return;
                }
                if (ty == typeof(Single))
                {
                    // Suffixes are applied, e.g. "47.65B" gives 4.765e10 and "12.34%" gives
                    // 0.1234. NaN is not stored, so an unparsable value keeps the earlier one.
                    Single f=ParseFinancialFloat(sValue);
                    if (!Single.IsNaN(f))
                    {
                        dr[sFieldName] = f;
                    }
                }
                else if (ty == typeof(DateTime))
                {
                    try
                    {
                        // Parsed with the current culture. A failure is logged with the ticker
                        // from the row and leaves the column unchanged.
                        DateTime dt = Convert.ToDateTime(sValue);
                        dr[sFieldName] = dt;
                    }
                    catch (Exception e)
                    {
                        HIO.WriteEvengLog("Investment::UpdateKSField()", e.Message + "  " +dr["Ticker"].ToString()+ "  "+ sValue, EventLogEntryType.Error);
                    }
                }
                else if (ty == typeof(string))
                {
                    // Text values, such as a split factor, are stored exactly as matched.
                    dr[sFieldName] = sValue;
                }
                else
                {
                    MessageBox.Show("Uhnknown data type in UpdateKSField() ");
                }
            }
        }
        /// <summary>
        /// Stock are traded from Monday to Friday from 10am to 4pm.Market are not open during weekends and holiday
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime GetLogDate(DateTime dt)
        {
            // Maps a timestamp to the trading date it belongs to. Times up to 09:59 step back ten
            // hours into the previous day. A Sunday then steps back to Saturday and a Saturday to
            // Friday, so a Sunday moves two days. Example: Monday 08:00 → Sunday 22:00 → Saturday
            // → Friday 00:00. Only weekends are adjusted.
            DateTime dtLogDate = dt;
            if (dtLogDate.Hour <= 9)
            {
                dtLogDate = dtLogDate - new TimeSpan(0, 10, 0, 0);
            }
            // We need to know the date. 
            if (dtLogDate.DayOfWeek == DayOfWeek.Sunday)
            {
                dtLogDate -= new TimeSpan(1, 0, 0, 0);

            }
            if (dtLogDate.DayOfWeek == DayOfWeek.Saturday)
            {
                dtLogDate -= new TimeSpan(1, 0, 0, 0);
            }
            dtLogDate = new DateTime(dtLogDate.Year, dtLogDate.Month, dtLogDate.Day, 0, 0, 0);
            return dtLogDate;
        }
        /// <summary>
        /// Normalized the ridarnt from the value to three adjective value that conveying the meaning of "high","normal" and "low"
        /// </summary>
        /// <param name="fValue"></param>
        /// <param name="fMin"></param>
        /// <param name="fMax"></param>
        /// <returns></returns>
        public static System.Drawing.Color GetColor(float fValue,float fMin,float fNeutral, float fMax)
        {
           // Blends from red through a dim middle colour to green: fMin or below gives (255, 0,
           // 0), fNeutral gives (127, 128, 0), and fMax or above gives (0, 255, 0). Example with
           // min 0, neutral 10, max 20 and value 5: the ratio 0.5 gives R = 191 and G = 64.
           int R,G;
           int B=0;
           if (fValue <= fNeutral)
            {
                // Math.Min caps the ratio at 1, so values past either end keep the end colour.
                // fMin must differ from fNeutral, since a value at fNeutral with equal bounds
                // gives 0/0.
                R = (int)(127 + Math.Min(1, ((fNeutral-fValue)/(fNeutral-fMin))) * 128);
                G = (int)(128 - Math.Min(1, ((fNeutral - fValue) / (fNeutral - fMin))) * 128);
            }
            else
            {
                 R = (int)(128 - Math.Min(1, ((fValue-fNeutral) /(fMax-fNeutral))) * 128);
                 G = (int)(127 + Math.Min(1, ((fValue-fNeutral) /(fMax-fNeutral))) * 128);
            }
           return System.Drawing.Color.FromArgb(R, G, B);
        }
        /// <summary>
        /// Colours a parameter value by its industry regression. The value is centred on the stored
        /// average, multiplied by the stored slope, and scaled against a fixed band of 0.05:
        /// negative goes toward red, positive toward green. Example: average 10, slope 0.01 and
        /// value 13 give 0.03, a ratio of 0.6, so R = 51 and G = 203. An industry or parameter not
        /// in the table gives (128, 128, 0).
        /// </summary>
        public static System.Drawing.Color GetInvestmentColor(Hashtable htIndustryLR, string sIndustry,string sParameter, float fValue)
        {
            int R=128;
            int G=128;
            int B = 0;
            if (htIndustryLR.Contains(sIndustry))
            {
                // htIndustryLR has the shape returned by GetLinearRegressionData: industry name to
                // a table of parameter name to LinearRegressionParameters.
                Hashtable htParameterLR = (Hashtable)htIndustryLR[sIndustry];
                if (htParameterLR.Contains(sParameter))
                {
                    LinearRegressionParameters lrpAll = (LinearRegressionParameters )htParameterLR[sParameter];
                    float fIndustrySD = (float)(0.05);
                    fValue = (float)((fValue-lrpAll.dAve) * lrpAll.db);
                    B = 0;
                    if (fValue <= 0)
                    {
                        R = (int)(127 + Math.Min(1, -fValue / fIndustrySD) * 128);
                        G = (int)(128 - Math.Min(1, -fValue / fIndustrySD) * 128);
                    }
                    else
                    {
                        R = (int)(128 - Math.Min(1, fValue / fIndustrySD) * 128);
                        G = (int)(127 + Math.Min(1, fValue / fIndustrySD) * 128);
                    }
                }
            }
            return System.Drawing.Color.FromArgb(R, G, B);
        }
        /// <summary>
        /// Loads the regression coefficients of one industry for duration iDuration from the latest
        /// computation run, keeping only rows with |LR_r| above 0.04. The result maps the industry
        /// to a table of parameter name to LinearRegressionParameters. It is empty when no row
        /// qualifies.
        /// </summary>
        public static Hashtable GetLinearRegressionData(string sIndustry,int iDuration)
        {
            float fThreshould = (float)(0.04);
            OleDbConnection oldbCn = new OleDbConnection(sConnection);
            oldbCn.Open();
            Hashtable htIndustryLR = new Hashtable();

            string sQuery2 = "SELECT MAX(ComputeTime) As ComputeTimeMax FROM LinearRegression";
            OleDbCommand oldbCmd2 = new OleDbCommand(sQuery2, oldbCn);
            DateTime dtMaxComputeTime = Convert.ToDateTime(oldbCmd2.ExecuteScalar());
            // The cutoff is the newest ComputeTime less six hours, cut to its date by
            // ToShortDateString in the query. Example: a newest run at 03:00 gives 21:00 the day
            // before, so rows computed after midnight of that earlier day qualify. An empty table
            // makes MAX null and the conversion throw.
            dtMaxComputeTime -= new TimeSpan(0, 6, 0, 0, 0);
            // No need to consider the SIC code now since the cost is low
            Hashtable htParameterLR = new Hashtable();
            OleDbCommand oldbCmdLinear = new OleDbCommand("SELECT * FROM LinearRegression WHERE Industry = ? AND ComputeTime > '" + dtMaxComputeTime.ToShortDateString() + "' AND Duration = " + iDuration.ToString() + " AND ABS(LR_r) > " + fThreshould.ToString(), oldbCn);
            oldbCmdLinear.Parameters.AddWithValue("?", sIndustry ?? string.Empty);
            OleDbDataReader oldbDrLinear = oldbCmdLinear.ExecuteReader();
            if (oldbDrLinear.HasRows == true)
            {
                while (oldbDrLinear.Read() == true)
                {
                    try
                    {
                        LinearRegressionParameters lrAll = new LinearRegressionParameters();
                        lrAll.db = Convert.ToSingle(oldbDrLinear["LR_b"]);
                        lrAll.dAve = Convert.ToSingle(oldbDrLinear["ParameterAve"]);
                        // Hashtable.Add throws on a repeated parameter name. The handler shows the
                        // error and keeps the first entry.
                        htParameterLR.Add(oldbDrLinear["Parameter"].ToString(), lrAll);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("UpdateStockStateScore():" + e.Message);
                    }
                }
                // The industry entry is added whenever at least one row came back, even if every
                // row failed to convert.
                htIndustryLR.Add(sIndustry, htParameterLR);
            }
            oldbDrLinear.Close();
            oldbCn.Close();
            oldbCn.Close();
            return htIndustryLR;
        }
        /// <summary>
        /// Same lookup as the overload above, repeated for every distinct industry in StockState
        /// that sorts after "a". Industries without a qualifying row are left out of the result.
        /// </summary>
        public static Hashtable GetLinearRegressionData(int iDuration)
        {
            float fThreshould = (float)(0.04);
            OleDbConnection oldbCn = new OleDbConnection(sConnection);
            oldbCn.Open();
            Hashtable htIndustryLR = new Hashtable();
            ArrayList alIndustry = new ArrayList();
            string sQuery = "SELECT DISTINCT Industry FROM StockState WHERE Industry > 'a' ORDER BY Industry";
            OleDbCommand oldbCmd = new OleDbCommand(sQuery, oldbCn);
            oldbCmd.CommandTimeout = 200;
            OleDbDataReader oldbDr = oldbCmd.ExecuteReader();
            if (oldbDr.HasRows == true)
            {
                while (oldbDr.Read() == true)
                {
                    alIndustry.Add(oldbDr["Industry"].ToString());
                    string sIndustry = oldbDr["Industry"].ToString();
                    // No need to consider the SIC code now since the cost is low
                    string sQuery2 = "SELECT MAX(ComputeTime) As ComputeTimeMax FROM LinearRegression";
                    OleDbCommand oldbCmd2 = new OleDbCommand(sQuery2, oldbCn);
                    DateTime dtMaxComputeTime = Convert.ToDateTime(oldbCmd2.ExecuteScalar());
                    dtMaxComputeTime -= new TimeSpan(0,6,0,0,0);
                    Hashtable htParameterLR = new Hashtable();
                    OleDbCommand oldbCmdLinear = new OleDbCommand("SELECT * FROM LinearRegression WHERE Industry = ? AND ComputeTime > '" + dtMaxComputeTime.ToShortDateString() + "' AND Duration = "+iDuration.ToString()+" AND ABS(LR_r) > " + fThreshould.ToString(), oldbCn);
                    oldbCmdLinear.Parameters.AddWithValue("?", sIndustry);
                    // This reader is opened while the industry reader is still open on the same
                    // connection, so the provider must allow several open readers.
                    OleDbDataReader oldbDrLinear = oldbCmdLinear.ExecuteReader();
                    if (oldbDrLinear.HasRows == true)
                    {
                        while (oldbDrLinear.Read() == true)
                        {
                            try
                            {
                                LinearRegressionParameters lrAll = new LinearRegressionParameters();
                                lrAll.db = Convert.ToSingle(oldbDrLinear["LR_b"]);
                                lrAll.dAve = Convert.ToSingle(oldbDrLinear["ParameterAve"]);
                                htParameterLR.Add(oldbDrLinear["Parameter"].ToString(), lrAll);
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("UpdateStockStateScore():" + e.Message);
                            }
                        }
                        htIndustryLR.Add(sIndustry, htParameterLR);
                    }
                    oldbDrLinear.Close();
                }
            }
            oldbDr.Close();
            oldbCn.Close();
            oldbCn.Close();
            return htIndustryLR;
        }
        /// <summary>
        /// Assume that all digit has same radix.  We might want to preprocess the array list to make it more consistent
        /// </summary>
        /// <param name="alParameters"></param>
        /// <param name="iRadix"></param>
        /// <returns></returns>
        public static bool Increase(ref ArrayList alParameters,int iRadix)
        {
            // Adds one to a mixed-radix counter held in the list. Element 0 is the least
            // significant digit, and every digit is in 0..iRadix−1; digits at iRadix−1 roll to 0
            // and carry. Example with radix 3: [2, 1] becomes [0, 2] and true is returned, while
            // [2, 2] becomes [0, 0] and false signals the wrap-around. An empty list throws.
            bool bReturned = false;
            int i=0;
            while (bReturned == false)
            {
                // The digit is changed on the object taken from the list, so the change sticks
                // only if Parameter is a reference type.
                Parameter parAll = (Parameter)alParameters[i];
                if (parAll.iDigit < iRadix - 1)
                {
                    parAll.iDigit++;
                    bReturned = true;
                    break;
                }
                else
                {
                    parAll.iDigit = 0;
                    i++;
                    if (i >= alParameters.Count)
                    {
                        bReturned = false;
                        break;
                    }
                }
            }
            return bReturned;
        }
        public static bool Decrease(ref ArrayList alParameters, int iRadix)
        {
            // Subtracts one from the same counter: zero digits roll to iRadix−1 and borrow from
            // the next. Example with radix 3: [0, 1] becomes [2, 0] and true is returned. An
            // all-zero list becomes all 2s, and false signals the wrap-around.
            bool bReturned = false;
            int i = 0;
            while (bReturned == false)
            {
                Parameter parAll = (Parameter)alParameters[i];
                if (parAll.iDigit > 0)
                {
                    parAll.iDigit--;
                    bReturned = true;
                    break;
                }
                else
                {
                    parAll.iDigit = iRadix - 1;
                    i++;
                    if (i >= alParameters.Count)
                    {
                        bReturned = false;
                        break;
                    }
                }
            }
            return bReturned;
        }

        public static long GetTotalIndex(ref ArrayList alParameters, int iRadix)
        {
            // Reads the counter as one number, with digit i weighted by iRadix^i. Example with
            // radix 3: [2, 1] gives 2 + 1 × 3 = 5. Increase raises this value by exactly one
            // unless it wraps.
            long lShift = 1;
            long lTotalIndex = 0;
            foreach (Parameter parAll in alParameters)
            {
                lTotalIndex += parAll.iDigit * lShift;
                lShift *= iRadix;
            }
            return lTotalIndex;
        }

        /// <summary>
        /// Gets the daily price change of a ticker on the given date
        /// </summary>
        /// <param name="sTicker"></param>
        /// <param name="dt"></param>
        /// <returns>(PriceOfToday-PriceOfYesterday)/PriceOfToday</returns>
        public static object GetDailyPriceChange(string sTicker,DateTime dt)
        {
            // DBNull.Value is returned whenever there is no change to report: no price on exactly
            // dt, no earlier price, a zero price today, or an error.
            object oReturned = System.DBNull.Value;
            OleDbConnection oldbCn = new OleDbConnection(sConnection);
            oldbCn.Open();
            try
            {
                // Selects the two newest non-null prices on or before dt, newest first.
                OleDbCommand oldbCmd = new OleDbCommand("SELECT TOP 2 Report_Date, Stock_Price FROM VLStockDaily WHERE Ticker_Symbol = ? AND Report_Date <= '" + dt.ToShortDateString() + "' AND (Stock_Price IS NOT NULL) ORDER BY Report_Date DESC", oldbCn);
                oldbCmd.Parameters.AddWithValue("?", sTicker ?? string.Empty);
                OleDbDataReader oldbDr = oldbCmd.ExecuteReader();
                if ( oldbDr.HasRows== true && oldbDr.Read()==true)
                {
                    // We need to check if it is relevant 
                    DateTime dtReport = Convert.ToDateTime(oldbDr["Report_Date"]);
                    // The newest row must fall exactly on dt, time included, so dt should be a
                    // date at midnight. A day with no report returns DBNull rather than an older
                    // change.
                    if (dtReport == dt)
                    {
                        float fPriceToday = Convert.ToSingle(oldbDr["Stock_Price"]);
                        if (oldbDr.Read() == true)
                        {
                            float fPriceYesterday = Convert.ToSingle(oldbDr["Stock_Price"]);
                            if (fPriceToday != 0)
                            {
                                // Divides by today's price, e.g. today 50 and previous 48 give (50
                                // − 48) / 50 = 0.04, boxed as a float.
                                oReturned = (fPriceToday - fPriceYesterday) / fPriceToday;
                            }
                        }
                    }
                }
                oldbDr.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message+ " in GetDailyPriceChange()");
            }
            oldbCn.Close();
            return oReturned;
        }
        /// <summary>
        /// Some stock might have been delisted.  We need to check if we have the price for this column.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sp"></param>
        public static void UpdatePrices(DateTime dt,ref STOCKPAIR sp)
        {
            // Refreshes both prices of the pair from StockState for dt. A ticker with no row on
            // that date keeps the price it already had.
            OleDbConnection oldbCn = new OleDbConnection(sConnection);
            oldbCn.Open();
            string sQuery = "SELECT Price FROM StockState WHERE Ticker = ? AND LastTradeDate='" + dt.ToShortDateString() + "'";
            OleDbCommand oldbCmd = new OleDbCommand(sQuery, oldbCn);
            // The down ticker is priced first and the up ticker second, each with its own command
            // because each has its own parameter.
            oldbCmd.Parameters.AddWithValue("?", sp.sStockDown ?? string.Empty);
            object oReturned = oldbCmd.ExecuteScalar();
            if (oReturned != null && oReturned != System.DBNull.Value)
            {
                sp.fStockDownPrice = Convert.ToSingle(oReturned);
            }
            sQuery = "SELECT Price FROM StockState WHERE Ticker = ? AND LastTradeDate='" + dt.ToShortDateString() + "'";
            oldbCmd = new OleDbCommand(sQuery, oldbCn);
            oldbCmd.Parameters.AddWithValue("?", sp.sStockUp ?? string.Empty);
            oReturned = oldbCmd.ExecuteScalar();
            if (oReturned != null && oReturned != System.DBNull.Value)
            {
                sp.fStockUpPrice = Convert.ToSingle(oReturned);
            }
            oldbCn.Close();
        }
        /// <summary>
        /// For each industry trading on dt, pairs the strongest up candidate with the strongest
        /// down candidate and returns the pairs as STOCKPAIR items. An industry lacking either
        /// candidate gives no pair, and an error in one industry is shown and skipped.
        /// </summary>
        public static ArrayList GetStockPairs(DateTime dt)
        {
            ArrayList alStockPairs = new ArrayList();
            OleDbConnection oldbCn = new OleDbConnection(sConnection);
            oldbCn.Open();
            string sQuery = "SELECT DISTINCT Industry FROM StockState";
            sQuery += " WHERE LastTradeDate='" + dt.ToShortDateString() + "'";
            OleDbCommand oldbCmd = new OleDbCommand(sQuery, oldbCn);
            OleDbDataReader oldbDr = oldbCmd.ExecuteReader();
            if (oldbDr.HasRows == true)
            {
                while (oldbDr.Read() == true)
                {
                    try
                    {
                        string sIndustry = oldbDr["Industry"].ToString();
                        sQuery = "SELECT TOP 1 Ticker, Price, ScoreUp, ScoreDown FROM vStockState";
                        sQuery += " WHERE LastTradeDate='" + dt.ToShortDateString() + "'";
                        sQuery += " AND Industry = ?";
                        sQuery += " AND Price > 10";
                        sQuery += " AND Gain > 0 AND  Gain2 > 0";
                        sQuery += " AND ScoreUp > 0.7";
                        sQuery += " AND Timeliness_Rank <= 3";
                        // Up candidate: price over 10, both gains positive, ScoreUp above 0.7,
                        // Timeliness_Rank at most 3 and no down score. Highest ScoreUp comes
                        // first.
                        sQuery += " AND ScoreDown IS NULL ORDER BY ScoreUp DESC";
                        OleDbCommand oldbCmd2 = new OleDbCommand(sQuery, oldbCn);
                        oldbCmd2.Parameters.AddWithValue("?", sIndustry);
                        OleDbDataReader oldbDr2 = oldbCmd2.ExecuteReader();
                        if (oldbDr2.HasRows == true)
                        {
                            sQuery = "SELECT TOP 1 Ticker, Price, ScoreUp, ScoreDown FROM vStockState";
                            sQuery += " WHERE LastTradeDate='" + dt.ToShortDateString() + "'";
                            sQuery += " AND Industry = ?";
                            sQuery += " AND Price > 10";
                            sQuery += " AND Timeliness_Rank >= 3";
                            sQuery += " AND Short_Ratio < 6";
                            sQuery += " AND Gain < 0 AND  Gain2 < 0";
                            sQuery += " AND ScoreUp IS NULL";
                            // Down candidate: price over 10, Timeliness_Rank at least 3, short
                            // ratio under 6, both gains negative, no up score and ScoreDown below
                            // −0.7. Most negative ScoreDown comes first.
                            sQuery += " AND ScoreDown < -0.7 ORDER BY ScoreDown";
                            OleDbCommand oldbCmd3 = new OleDbCommand(sQuery, oldbCn);
                            oldbCmd3.Parameters.AddWithValue("?", sIndustry);
                            OleDbDataReader oldbDr3 = oldbCmd3.ExecuteReader();
                            if (oldbDr3.HasRows == true)
                            {
                                // Both readers are read only after both are known to have rows, so
                                // no pair is built from one side alone.
                                oldbDr2.Read();
                                oldbDr3.Read();
                                STOCKPAIR spAll = new STOCKPAIR(dt, sIndustry, oldbDr2["Ticker"].ToString(), Convert.ToSingle(oldbDr2["Price"]), Convert.ToSingle(oldbDr2["ScoreUp"]), oldbDr3["Ticker"].ToString(), Convert.ToSingle(oldbDr3["Price"]), Convert.ToSingle(oldbDr3["ScoreDown"]));
                                alStockPairs.Add(spAll);
                            }
                            oldbDr3.Close();
                        }
                        oldbDr2.Close();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message + " in GetStockPairs()");
                    }
                }
            }
            oldbDr.Close();
            oldbCn.Close();
            return alStockPairs;
        }

        /// <summary>
        /// An up/down pair chosen by GetStockPairs. Sorting compares fDifference, so Array.Sort or
        /// ArrayList.Sort orders pairs from smallest to largest spread.
        /// </summary>
        public struct STOCKPAIR : IComparable
        {
            private DateTime dtLastTradeDate;
            public string sIndustry;
            public string sStockUp;
            public float fStockUpPrice;
            public float fUp;
            public string sStockDown;
            public float fStockDownPrice;
            public float fDown;
            public float fUpShares;
            public float fDownshares;
            public float fDifference
            {
                get
                {
                    // The spread of the two scores, less one. Example: fUp 0.8 and fDown −0.9 give
                    // 0.8 + 0.9 − 1 = 0.7.
                    return fUp - fDown - 1;
                }
            }
            public STOCKPAIR(DateTime dtLastTradeDate, string sIndustry, string sStockUp, float fStockUpPrice, float fUp, string sStockDown, float fStockDownPrice, float fDown)
            {
                this.dtLastTradeDate = dtLastTradeDate;
                this.sIndustry = sIndustry;
                this.sStockUp = sStockUp;
                this.fStockUpPrice = fStockUpPrice;
                this.fUp = fUp;
                this.sStockDown = sStockDown;
                this.fStockDownPrice = fStockDownPrice;
                this.fDown = fDown;
                // A struct constructor must assign every field, so the share counts start at zero
                // here.
                fUpShares = 0;
                fDownshares = 0;
            }
            public override string ToString()
            {
                // The trade date is formatted with the current culture.
                return string.Format("({0},{1},{2},{3})", dtLastTradeDate, sStockUp, sStockDown, fDifference);
            }
            /// <summary>
            /// other must be a boxed STOCKPAIR; any other object makes the cast throw.
            /// </summary>
            public int CompareTo(object other)
            {
                float fThis = fDifference;
                return fThis.CompareTo(((STOCKPAIR)other).fDifference);
            }
        }

        /// <summary>
        /// Quote fields filled by GetQuote; the fields it does not set keep their default values.
        /// </summary>
        public struct StockQuotes
        {
            public string sTicker;
            public float fPriceLast;
            public float fChange;
            public float fChangePercent;
            public float fVolume;
            public float fBid;
            public float fAsk;
            public float fOpen;
            public float fClose;
            public float fHigh;
            public float fLow;
            public float fSize;
            public string sBASize;
            public DateTime dLastTrade;
            public string sAssetType;
            public float fPE;
            public float f52WeekHigh;
            public float f52WeekLoew;
            public float fMarketCapital;
        }
        /// <summary>
        /// Fetches a quote from a web quote service through a WCF client over basic HTTP, trying up
        /// to three times, and converts the returned text fields with ParseFinancialFloat. When
        /// every attempt fails, only sTicker is set. A parse error is logged, and the fields set
        /// before it are kept.
        /// </summary>
        public static StockQuotes GetQuote(string sTicker)
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            EndpointAddress address = new EndpointAddress("http://www.restfulwebservices.net/wcf/StockQuoteService.svc");
            CommonCS.restfulwebservicesReference.StockQuoteServiceClient stStockQuoteService = new CommonCS.restfulwebservicesReference.StockQuoteServiceClient(binding, address);
            StockQuotes sqAll = new StockQuotes();
            sqAll.sTicker = sTicker;
            int iRetry = 3;
            bool bSucceed = false;
            CommonCS.restfulwebservicesReference.StockQuote stStock = new CommonCS.restfulwebservicesReference.StockQuote();
            // Retries immediately with no delay. Success sets iRetry to 0 to leave the loop, and
            // each failure uses up one attempt.
            while (iRetry > 0)
            {
                try
                {
                    stStock = stStockQuoteService.GetStockQuote(sTicker);
                    bSucceed = true;
                    iRetry = 0;
                }
                catch (Exception e)
                {
                    string s = e.Message;
                    iRetry--;
                }
            }
            if (bSucceed == true)
            {
                try
                {
                    // Date and time arrive as separate strings and are joined before parsing with
                    // the current culture.
                    sqAll.dLastTrade = DateTime.Parse(stStock.Date + " " + stStock.Time);
                    // The annual range text is split at the first dash, so "12.50 - 30.75" gives
                    // high 30.75 and low 12.50. A range with no dash throws at the low bound, and
                    // the later fields keep zero.
                    sqAll.f52WeekHigh = ParseFinancialFloat(stStock.AnnRange.Substring(stStock.AnnRange.IndexOf("-")+1).Trim());
                    sqAll.f52WeekLoew = ParseFinancialFloat(stStock.AnnRange.Substring(0, stStock.AnnRange.IndexOf("-")));
                    sqAll.fChange = ParseFinancialFloat(stStock.Change);
                    // The % suffix is divided out, e.g. "+1.25%" gives 0.0125.
                    sqAll.fChangePercent = ParseFinancialFloat(stStock.PercentageChange);
                    sqAll.fHigh = ParseFinancialFloat(stStock.High);
                    sqAll.fLow = ParseFinancialFloat(stStock.Low);
                    sqAll.fMarketCapital = ParseFinancialFloat(stStock.MktCap);
                    sqAll.fOpen = ParseFinancialFloat(stStock.Open);
                    sqAll.fPE = ParseFinancialFloat(stStock.PE);
                    sqAll.fPriceLast = ParseFinancialFloat(stStock.Last);
                    sqAll.fVolume = ParseFinancialFloat(stStock.Volume);
                    sqAll.fClose = ParseFinancialFloat(stStock.PreviousClose);
                }
                catch (Exception e)
                {
                    HIO.WriteEvengLog("GetQuote(): ", e.Message, EventLogEntryType.Error);
               }
            }
            return sqAll;
        }
        /// <summary>
        /// Finds sFieldMark in a two-column table and parses the cell after it. Text up to a % sign
        /// is kept without scaling, e.g. "1.25%" gives 1.25, and it is converted only if it holds a
        /// digit. Negative infinity comes back when the label or a digit is missing or the
        /// conversion fails; a failure is logged.
        /// </summary>
        public static float GetQuotesField(string sContent, string sFieldMark)
        {
            float fret = float.NegativeInfinity;
            string sValue = string.Empty;
            string sContenText = string.Empty;
            try
            {
                // sFieldMark is used as a regex without escaping, so callers must escape
                // parentheses and other special characters in their labels.
                sContenText = Regex.Match(sContent, sFieldMark + @"(?s:.*?)</td></tr>").Value;
                Regex regx = new Regex(@"(?s:.*?)" + sFieldMark + @"(?s:.*?)</td><td>(?<object>.*?)</td></tr>", RegexOptions.Singleline);
                sValue = regx.Match(sContenText).Groups["object"].Value;  //$47.65 B
                if (sValue.IndexOf("%") >= 0)
                {
                    sValue = sValue.Substring(0, sValue.IndexOf("%"));
                    sValue = sValue.Trim();
                }
                if (Regex.Match(sValue, @"\d").Value.Length > 0)
                {
                    fret = Convert.ToSingle(sValue);
                }
            }
            catch (Exception e)
            {
                HIO.WriteEvengLog("GetQuotesField(): ", e.Message, EventLogEntryType.Error);
            }
            return fret;
        }
        /// <summary>
        /// Same lookup as GetQuotesField, returning the cell text as matched, or an empty string
        /// when the label is absent.
        /// </summary>
        public static string GetQuotesStringField(string sContent, string sFieldMark)
        {
            string sRet = string.Empty;
            try
            {
                string sContenText = Regex.Match(sContent, sFieldMark + @"(?s:.*?)</td></tr>").Value;
                Regex regx = new Regex(@"(?s:.*?)" + sFieldMark + @"(?s:.*?)</td><td>(?<object>.*?)</td></tr>", RegexOptions.Singleline);
                string sValue = regx.Match(sContenText).Groups["object"].Value;  //$47.65 B
                sRet = sValue;
            }
            catch (Exception e)
            {
                HIO.WriteEvengLog("GetQuotesStringField(): ", e.Message, EventLogEntryType.Error);
            }
            return sRet;
        }
        /// <summary>
        /// Same lookup, parsed with DateTime.Parse in the current culture. DateTime.MinValue comes
        /// back when the label is missing or the text is not a date, and the failure is logged.
        /// </summary>
        public static DateTime GetQuotesDateTimeField(string sContent, string sFieldMark)
        {
            DateTime time = DateTime.MinValue;
            try
            {
                string sContenText = Regex.Match(sContent, sFieldMark + @"(?s:.*?)</td></tr>").Value;
                Regex regx = new Regex(@"(?s:.*?)" + sFieldMark + @"(?s:.*?)</td><td>(?<object>.*?)</td></tr>", RegexOptions.Singleline);
                string sValue = regx.Match(sContenText).Groups["object"].Value;  //$47.65 B
                time = DateTime.Parse(sValue);
            }
            catch (Exception e)
            {
                HIO.WriteEvengLog("GetQuotesDateTimeField(): ", e.Message, EventLogEntryType.Error);
            }
            return time;
        }
        /// <summary>
        /// Measures how fast analyst earnings estimates moved over the 30 days ending
        /// dtLastTradeDate. Each logged current- and next-year estimate is divided by the period's
        /// average price to form an earnings yield, each series is regressed against days, and the
        /// two slopes are averaged. For example, a yield moving from 0.050 to 0.053 over 30 days
        /// has a slope of 0.0001 per day. Negative infinity comes back with no price, too few
        /// estimate rows, or an infinite slope.
        /// </summary>
        public static float GetEarningEst30DaySlope(string sTicker, DateTime dtLastTradeDate)
        {
            float fReturned = Single.NegativeInfinity;
            try
            {
                OleDbConnection oldbCn = new OleDbConnection(sConnection);
                oldbCn.Open();
                DateTime dtBegin = dtLastTradeDate - new TimeSpan(30, 0, 0, 0);
                string sQuery = "SELECT AVG(Price) AS A FROM StockState WHERE Ticker = ?" +
                    " AND LastTradeDate >= '" + dtBegin.ToString() + "' AND LastTradeDate <= '" + dtLastTradeDate.ToString() + "'";
                OleDbCommand oldbCmd = new OleDbCommand(sQuery, oldbCn);
                oldbCmd.CommandTimeout = 100;
                oldbCmd.Parameters.AddWithValue("?", sTicker ?? string.Empty);
                object oAvePrice = oldbCmd.ExecuteScalar();
                if (oAvePrice != System.DBNull.Value)
                {
                    double dAvePrice = Convert.ToDouble(oAvePrice);
                    // A zero average price would divide by zero below, so only a positive average
                    // continues.
                    if (dAvePrice > 0)
                    {
                        sQuery = "SELECT EarningAvgEstimateCY, EarningAvgEstimateNY, Log_Date FROM AnalystEstimates WHERE Ticker = ?" +
                                 " AND Log_Date >= '" + dtBegin.ToString() + "' AND Log_Date <= '" + dtLastTradeDate.ToString() + "'";

                        // The command is reused with new text. Its parameter list still holds the
                        // ticker, which binds to the one placeholder in the new query.
                        oldbCmd.CommandText = sQuery;
                        OleDbDataReader oldbDr = oldbCmd.ExecuteReader();
                        if (oldbDr.HasRows == true)
                        {
                            ArrayList alDate = new ArrayList();
                            ArrayList alEPS1 = new ArrayList();
                            ArrayList alEPS2 = new ArrayList();
                            while (oldbDr.Read() == true)
                            {
                                if (oldbDr["EarningAvgEstimateCY"] != System.DBNull.Value && oldbDr["EarningAvgEstimateNY"] != System.DBNull.Value)
                                {
                                    // x is days from now, negative for past logs. The shift
                                    // changes only the intercept, which is discarded, not the
                                    // slope.
                                    alDate.Add((Convert.ToDateTime(oldbDr["Log_Date"]) - DateTime.Now).TotalDays);
                                    alEPS1.Add(Convert.ToDouble(oldbDr["EarningAvgEstimateCY"]) / dAvePrice);
                                    alEPS2.Add(Convert.ToDouble(oldbDr["EarningAvgEstimateNY"]) / dAvePrice);
                                }
                            }
                            // More than two points are required, so a window with two or fewer
                            // logged estimate pairs gives negative infinity.
                            if (alDate.Count > 2)
                            {
                                double dGain, dGain1, dGain2, dCorrelation, dCorrelationThreshold, dAverage, dStandardDeciation, dConfidence;
                                int iArrayLength;

                                HMath.LinearRegression(alEPS1, alDate, out dGain, out dGain1, out dCorrelation, out iArrayLength, out dAverage, out dStandardDeciation, out dConfidence, out dCorrelationThreshold);
                                HMath.LinearRegression(alEPS2, alDate, out dGain, out dGain2, out dCorrelation, out iArrayLength, out dAverage, out dStandardDeciation, out dConfidence, out dCorrelationThreshold);
                                if (Double.IsInfinity(dGain1) == false && Double.IsInfinity(dGain2) == false)
                                {
                                    fReturned = (float)(dGain1 + dGain2) / 2;
                                }
                            }
                        }
                    }
                }
                oldbCn.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show("Error in GetEarningEst30DaySlope(): " + e.Message);
            }
            return fReturned;
        }
        /// <summary>
        /// Runs the caller's full SELECT text on a new connection with a 300-second timeout and
        /// returns the rows as a DataTable. The text is executed as given, and errors propagate to
        /// the caller.
        /// </summary>
        public static DataTable GetData(string sSelect)
        {
            DataTable dt =new DataTable();
            OleDbConnection oldbCn = new OleDbConnection(sConnection);

            oldbCn.Open();
            OleDbDataAdapter oldbAdptr = new OleDbDataAdapter(sSelect, oldbCn);
            oldbAdptr.SelectCommand.CommandTimeout = 300;
            // Fill leaves an already open connection open, so the connection is closed explicitly
            // afterward.
            oldbAdptr.Fill(dt);
            // Clean the connection
            oldbCn.Close();
            return dt;
        }
        /// <summary>
        /// Collects tickers from the first two pages of a rating-change list whose titles match
        /// sPattern and whose time is later than dtUpdate. On return dtUpdate holds the newest
        /// matching time across both pages, or is unchanged when nothing matched. Passing it back
        /// next time therefore skips items already reported.
        /// </summary>
        public static List<string> GetRantingChange(string sPattern, ref DateTime dtUpdate)
        {
            List<string> listReturn = new List<string>();
            HtmlWeb hw = new HtmlWeb();
            HtmlDocument hd = hw.Load("http://www.mysmartrend.com/stock-analyst-upgrades-downgrades");
            // The XPath must return exactly one list node; otherwise ParseRatingChangePage ignores
            // the page.
            HtmlNodeCollection hnc = hd.DocumentNode.SelectNodes(@"//html/body/div/div[2]/div/div[2]/div/div[2]/div/ul");
            // Both pages are read against the last check time; the newer of their dates is kept.
            DateTime dtLastCheck = dtUpdate;
            dtUpdate = ParseRatingChangePage(sPattern, dtLastCheck, listReturn, hnc);
            hd = hw.Load("http://www.mysmartrend.com/stock-analyst-upgrades-downgrades?page=2");
            hnc = hd.DocumentNode.SelectNodes(@"//html/body/div/div[2]/div/div[2]/div/div[2]/div/ul");
            DateTime dtPage2 = ParseRatingChangePage(sPattern, dtLastCheck, listReturn, hnc);
            dtUpdate = dtPage2 > dtUpdate ? dtPage2 : dtUpdate;
            return listReturn;
        }
        /// <summary>
        /// Scans one page's list items. Each item's time comes from the views-field-created div,
        /// with " - " replaced by a space before parsing. Only items later than dtUpdate whose
        /// title matches sPattern, ignoring case, add the ticker shown in parentheses, e.g. "Name
        /// (XYZ) upgraded" gives "XYZ". Returns the newest time added, or dtUpdate unchanged.
        /// </summary>
        private static DateTime ParseRatingChangePage(string sPattern, DateTime dtUpdate,List<string>listReturn, HtmlNodeCollection hnc)
        {
            if (hnc != null && hnc.Count == 1)
            {
                DateTime dtMax = dtUpdate;
                foreach (HtmlNode hn in hnc[0].Elements("li"))
                {
                    try
                    {
                        // A div without a class attribute makes Attributes["class"] null and this
                        // line throw; the item is logged and skipped.
                        string sTime = hn.Elements("div").Where(r => r.Attributes["class"].Value == "views-field-created").First().Element("span").InnerText;
                        sTime = sTime.Replace(" - ", " ");
                        DateTime dt = DateTime.Parse(sTime);
                        if (dt > dtUpdate)
                        {
                            string sTitle = hn.Elements("div").Where(r => r.Attributes["class"].Value == "views-field-title").First().Element("span").Element("a").InnerText;
                            if (Regex.Match(sTitle, sPattern, RegexOptions.IgnoreCase).Success)
                            {
                                // A title with no parenthesised ticker has no capture, so
                                // Captures[0] throws before dtMax moves, and the item is logged
                                // and skipped.
                                listReturn.Add(Regex.Match(sTitle, @".+?\((?<ticker>.+?)\)").Groups["ticker"].Captures[0].Value);
                                dtMax = dt > dtMax ? dt : dtMax;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        utility.LogMessage("GetRantingChange() error: " + e.Message);
                    }
                }
                dtUpdate = dtMax;
            }
            return dtUpdate;
        }

        /// <summary>
        /// Once created, the client is shared by every later call in the process; here it only logs
        /// failures while reading rating-change pages.
        /// </summary>
        private static CommonCS.ServiceReferenceLogSilverlightEnabled.LogSilverlightEnabledClient _utility;
        /// <summary>
        /// The logging client, made from the host application's configuration on first use.
        /// </summary>
        private static CommonCS.ServiceReferenceLogSilverlightEnabled.LogSilverlightEnabledClient utility
        {
            get
            {
                if (_utility == null)
                    _utility = new CommonCS.ServiceReferenceLogSilverlightEnabled.LogSilverlightEnabledClient();
                return _utility;
            }
        }

        /// <summary>
        /// Selects whether upgrades or downgrades are searched, and which cookie key stores the
        /// last check time.
        /// </summary>
        public enum RatingChange  {UP_GRADE,DOWN_GRADE};
        public static List<string> GetTickersRatingChange(System.Web.UI.Page page,List<string> listQualifiedTickers, RatingChange rc)
        {
            // The UserInfo cookie keeps one last-check time per direction, so upgrades and
            // downgrades are tracked separately.
            HttpCookie cookie=page.Request.Cookies["UserInfo"];
            // Without a stored time, the check starts from midnight today, so only today's changes
            // are reported.
            DateTime dt = DateTime.Parse(DateTime.Now.ToShortDateString());
            string sKey = string.Empty;
            switch (rc)
            {
                case RatingChange.UP_GRADE:
                    sKey = "LastUpgradeCheckTime";
                    break;
                case RatingChange.DOWN_GRADE:
                    sKey = "LastDowngradeCheckTime";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("rc");
            }
            if (cookie != null && cookie[sKey] != null)
            {
                // The stored text was written with DateTime.ToString, so it must parse under the
                // same culture.
                dt = DateTime.Parse(cookie[sKey]);
            }
            // dt comes back advanced to the newest matching rating-change time and is written back
            // to the cookie.
            List<string> listReturned= GetQualifiedStocksWithRatingChange(listQualifiedTickers,rc,ref dt);
            if (cookie == null)
            {
                cookie = new HttpCookie("UserInfo");
            }
            cookie[sKey] = dt.ToString();
            // No expiry is set, so the browser keeps this as a session cookie.
            page.Response.Cookies.Add(cookie);
            return listReturned;
        }
        /// <summary>
        /// Fetches recent upgrades or downgrades through GetRantingChange, advancing dt, and keeps
        /// only tickers that appear in listQualifiedTickers, in the order found. The comparison is
        /// exact and case-sensitive, and a ticker found twice is returned twice.
        /// </summary>
        public static List<string> GetQualifiedStocksWithRatingChange(List<string> listQualifiedTickers, RatingChange rc,ref DateTime dt)
        {
            List<string> listTick = new List<string>();
            switch (rc)
            {
                case RatingChange.UP_GRADE:
                    listTick = GetRantingChange("upgrade", ref dt);
                    break;
                case RatingChange.DOWN_GRADE:
                    listTick = GetRantingChange("downgrade", ref dt);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("rc");
            }
            List<string> listUpgraded = new List<string>();
            foreach (string sTicker in listTick)
            {
                if (listQualifiedTickers.Contains(sTicker))
                {
                    listUpgraded.Add(sTicker);
                }
            }
            return listUpgraded;
        }
    }
}
