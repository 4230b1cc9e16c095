/*
 * Collects shared helpers. They build XML entries from data rows, turn scraped HTML into XML that
 * can be parsed, fetch web pages, search ASP.NET control trees, walk directories, write CSV files
 * and event-log entries, and hold a few small value types. AddODMItemDefXML needs a document that
 * already has Study, BasicDefinitions and MetaDataVersion elements, and it adds to three places in
 * it. GetTableRows passes page text through CleanHTMLtoXML before parsing it. Both GetWebPageText
 * overloads log failures through HIO.WriteEvengLog. GetGeoInfo reads its connection string from
 * the "PM" entry in the application configuration. Parameter fills two lists of
 * DiscreteStdParamCriterion from its discrete values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Web.UI;

namespace H
{
    /// <summary>
    /// Holds extension and helper methods that work on LINQ to XML trees.
    /// </summary>
    public static class XML
    {

        /// <summary>
        /// Returns the first element under xe whose "id" attribute equals sID, or null if there is
        /// none. The direct children are checked first. Only then does the search go depth-first
        /// into each child in document order, so a matching direct child always wins over a deeper
        /// match. xe itself is never tested.
        /// </summary>
        public static XElement FindFirstExhaustive(this XElement xe, string sID)
        {
            XElement xeFinal = null;

            // The cast of a missing attribute to string gives null, so elements without an id
            // never match a non-null sID.
            xeFinal = xe.Elements().Where(t => (string)t.Attribute("id") == sID).FirstOrDefault();

            if (xeFinal != null) return xeFinal;

            else
            {
                // Stops at the first child subtree that holds a match, so later siblings are not
                // searched.
                foreach (var xeOne in xe.Elements())
                {
                    xeFinal = xeOne.FindFirstExhaustive(sID);
                    if (xeFinal != null) break;
                }
            }

            return xeFinal;
        }
        /// <summary>
        /// Builds one ItemDef element from a data row and writes it into xeMain. Its measurement
        /// units go to Study/BasicDefinitions, and its optional CodeList goes to
        /// Study/MetaDataVersion. If drv is null, nothing is added. Columns that are null in the
        /// row are left out because LINQ to XML skips null content. The row must have Description,
        /// Question, OID, Name, DataType, Length, SASFieldName, SDSVarName, Origin, Comment, Units,
        /// RangeCheck and CodeList columns.
        /// </summary>
        public static void AddODMItemDefXML(XNamespace xnDefault, XElement xeMain, DataRowView drv)
        {
            if (drv != null)
            {
                // Collects the MeasurementUnit elements while the ItemDef is built, so that they
                // can be added to BasicDefinitions together at the end.
                ArrayList alMU = new ArrayList();
                // Template TranslatedText tagged with the current thread culture, for example
                // "en-US". It is copied through the XElement copy constructor at each use, so no
                // element instance is shared between two parents.
                XElement xeForMU = new XElement(xnDefault + "TranslatedText", new XAttribute(XNamespace.Xml + "lang", Thread.CurrentThread.CurrentCulture.Name));

                // The child order is fixed here as Description, Question, then the attributes.
                // MeasurementUnitRef, RangeCheck and CodeListRef elements are appended later in
                // that order.
                XElement xeOneDef = new XElement(xnDefault + "ItemDef",
                  drv.Row.IsNull("Description") ? null : new XElement(xnDefault + "Description",
                                                     new XElement(xnDefault + "TranslatedText",
                                                     drv["Description"].ToString(),
                                                                                        new XAttribute(XNamespace.Xml + "lang", Thread.CurrentThread.CurrentCulture.Name))),
                    drv.Row.IsNull("Question") ? null : new XElement(xnDefault + "Question", new XElement(xnDefault + "TranslatedText",
                        drv["Question"].ToString(),
                        new XAttribute(XNamespace.Xml + "lang", Thread.CurrentThread.CurrentCulture.Name))),
                                                 new XAttribute("OID", drv["OID"].ToString()),
                                                 new XAttribute("Name", drv["Name"].ToString()),
                                                 new XAttribute("DataType", drv["DataType"].ToString()),
                    drv.Row.IsNull("Length") ? null : new XAttribute("Length", drv["Length"].ToString()),
                    drv.Row.IsNull("SASFieldName") ? null : new XAttribute("SASFieldName", drv["SASFieldName"].ToString()),
                    drv.Row.IsNull("SDSVarName") ? null : new XAttribute("SDSVarName", drv["SDSVarName"].ToString()),
                     drv.Row.IsNull("Origin") ? null : new XAttribute("Origin", drv["Origin"].ToString()),
                     drv.Row.IsNull("Comment") ? null : new XAttribute("Comment", drv["Comment"].ToString())
                    );

                // Units holds a comma-separated list. For "kg, lb" the ItemDef gets references to
                // "Unit.kg" and "Unit.lb", and a matching MeasurementUnit is queued for each one.
                if (!drv.Row.IsNull("Units"))
                {
                    string[] sparry = drv["Units"].ToString().Split(',');
                    for (int i = 0; i < sparry.Length; i++)
                    {
                        string sStudyUnitOID = "Unit." + sparry[i].ToString().Trim();
                        // The OID in this reference and the OID on the MeasurementUnit built below
                        // come from the same string, so the two stay linked.
                        xeOneDef.Add(new XElement(xnDefault + "MeasurementUnitRef",
                                                    new XAttribute("MeasurementUnitOID", sStudyUnitOID)));

                        /*
                         * The following will go BasicDefinitions
                         */
                        XElement xeAddition = new XElement(xeForMU);
                        // Setting Value replaces the content of the copied template while keeping
                        // its xml:lang attribute.
                        xeAddition.Value = sparry[i].ToString().Trim();
                        XElement xeMU = new XElement(xnDefault + "MeasurementUnit",
                                                                new XElement(xnDefault + "Symbol", xeAddition),
                                                                new XAttribute("OID", sStudyUnitOID),
                                                                new XAttribute("Name", sparry[i].ToString().Trim())
                                                            );
                        // Each call queues a MeasurementUnit for every unit in the row, whatever
                        // is already in BasicDefinitions.
                        alMU.Add(xeMU);
                    }
                }

                // RangeCheck holds an XML fragment. It is loaded into a DataSet, and the rows of
                // its "RangeCheck" table each become one RangeCheck element. Each row needs Value,
                // ErrorMessage, Unit, Comparator and Action columns.
                if (!drv.Row.IsNull("RangeCheck"))
                {
                    DataSet ds = new DataSet();
                    //the following must be Element, not Value
                    StringReader stringReader = new StringReader(drv["RangeCheck"].ToString());
                    // DTD processing is prohibited and no resolver is set, so the fragment cannot
                    // pull in external entities or files while it is read.
                    ds.ReadXml(XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                    DataTable dt = ds.Tables["RangeCheck"];

                    foreach (DataRow dr in dt.Rows)
                    {
                        // Empty entries are dropped, so "1,,3" gives two CheckValue elements, "1"
                        // and "3".
                        string[] sarry = dr["Value"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        XElement xeErrorMessage = null;
                        if (dr["ErrorMessage"] != DBNull.Value)
                        {
                            xeErrorMessage = new XElement(xeForMU);
                            xeErrorMessage.Value = dr["ErrorMessage"].ToString();
                        }

                        // The Action column is written out as the SoftHard attribute. The Unit and
                        // ErrorMessage children appear only when those columns are not DBNull.
                        xeOneDef.Add(new XElement(xnDefault + "RangeCheck",
                                             sarry.Select(sValue => new XElement(xnDefault + "CheckValue", sValue)),
                                             dr["Unit"] != DBNull.Value ?
                                                new XElement(xnDefault + "MeasurementUnitRef", new XAttribute("MeasurementUnitOID", "Unit." +
                                                    dr["Unit"].ToString().Trim())) : null,
                                             dr["ErrorMessage"] != DBNull.Value ?
                                                new XElement(xnDefault + "ErrorMessage", xeErrorMessage) : null,
                                             new XAttribute("Comparator", dr["Comparator"].ToString()),
                                             new XAttribute("SoftHard", dr["Action"].ToString())
                                             )
                                        );
                    }
                }

                // Stays null unless the row has a CodeList, and the final step uses it to decide
                // whether to add a CodeList.
                XElement xeOneCodeList = null;
                if (!drv.Row.IsNull("CodeList"))
                {
                    DataSet ds = new DataSet();
                    // the following must be Element, not Value
                    StringReader stringReader = new StringReader(drv["CodeList"].ToString());
                    ds.ReadXml(XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                    DataTable dt = ds.Tables["CodeList"];
                    // The first row of CodeListParameter supplies the DataType and the optional
                    // SASFormatName of the whole list.
                    DataTable dtCLP = ds.Tables["CodeListParameter"];

                    /*
                     * The following need to entered under ItemDef
                    */
                    string sCodeListOID = "CodeList." + drv["OID"].ToString();
                    // The CodeList OID is built from the item OID, so an item with OID "AGE"
                    // refers to "CodeList.AGE".
                    xeOneDef.Add(new XElement(xnDefault + "CodeListRef", new XAttribute("CodeListOID", sCodeListOID)));

                    /*
                     * The following need to be entered after MetaDataVersion
                     */
                    xeOneCodeList = new XElement(xnDefault + "CodeList",
                                                    //the following must be Element, not Value
                                                    dt.AsEnumerable().Select(dr => new XElement(xnDefault + "CodeListItem",
                                                        new XElement(xnDefault + "Decode", new XElement(xnDefault + "TranslatedText",
                                                                dr["Display"].ToString(),
                                                                new XAttribute(XNamespace.Xml + "lang", Thread.CurrentThread.CurrentCulture.Name))),
                                                        new XAttribute("CodedValue", dr["Value"].ToString()))),
                                                    new XAttribute("OID", sCodeListOID),
                                                    new XAttribute("Name", sCodeListOID),
                                                    new XAttribute("DataType", dtCLP.Rows[0]["DataType"].ToString()),
                                                    dtCLP.Rows[0]["SASFormatName"] != DBNull.Value ? new XAttribute("SASFormatName", dtCLP.Rows[0]["SASFormatName"].ToString()) : null
                                                    );
                }

                // The Study/BasicDefinitions path must already exist, or Element returns null and
                // Add throws.
                foreach (XElement xeMU in alMU)
                {
                    xeMain.Element(xnDefault + "Study").Element(xnDefault + "BasicDefinitions").Add(xeMU);
                }

                // The new ItemDef goes in front of the first existing CodeList, and a new CodeList
                // is added at the end. This keeps every ItemDef ahead of every CodeList inside
                // MetaDataVersion.
                if (xeMain.Element(xnDefault + "Study").Element(xnDefault + "MetaDataVersion").Element(xnDefault + "CodeList") != null)
                {
                    xeMain.Element(xnDefault + "Study").Element(xnDefault + "MetaDataVersion").Element(xnDefault + "CodeList").AddBeforeSelf(xeOneDef);
                }
                else
                {
                    xeMain.Element(xnDefault + "Study").Element(xnDefault + "MetaDataVersion").Add(xeOneDef);
                }
                // Added after the ItemDef has been placed, so the ItemDef's position is not
                // affected by this item's own CodeList.
                if (xeOneCodeList != null) xeMain.Element(xnDefault + "Study").Element(xnDefault + "MetaDataVersion").Add(xeOneCodeList);
            }
        }
        /// <summary>
        /// An XmlUrlResolver that resolves every relative reference against one fixed directory and
        /// ignores the base URI of the document.
        /// </summary>
        public class XmlRedirectResolver : XmlUrlResolver
        {
            private string _sPath;

            public XmlRedirectResolver(string sPath)
            {

                // Makes sure the stored path ends in a backslash, so both "C:\\x" and "C:\\x\\"
                // join to "C:\\x\\a.xsd".
                if (sPath.EndsWith("\\"))
                {
                    _sPath = sPath;
                }
                else
                {
                    _sPath = sPath + "\\";
                }
            }
            /// <summary>
            /// baseUri plays no part in the result. _sPath has to be absolute for the Uri
            /// constructor to accept the joined string.
            /// </summary>
            public override Uri ResolveUri(Uri baseUri, string relativeUri)
            {
                return new Uri(_sPath + relativeUri);
            }
        }
    }
    /// <summary>
    /// Helpers for ASP.NET web controls.
    /// </summary>
    public class ControlUtility
    {
        /// <summary>
        /// Returns the zero-based index of the GridView column whose header text matches
        /// sColumnName, ignoring case. It throws if no column matches.
        /// </summary>
        public static int GetGridViewIndexFromColumnName(GridView gv, string sColumnName)
        {
            int iIndex = -1;
            // Without a DataSourceID the headers are read from the rendered header row. If that
            // row is null, nothing matches and the method throws.
            if (gv.DataSourceID == String.Empty) /*static content*/
            {
                if (gv.HeaderRow != null)
                {
                    for (int iColumn = 0; iColumn < gv.HeaderRow.Cells.Count; iColumn++)
                    {
                        if (gv.HeaderRow.Cells[iColumn].Text.ToLower() == sColumnName.ToLower())
                        {
                            iIndex = iColumn;
                            break;
                        }
                    }
                }
            }
            else/*Data retriveed via datasource*/
            {
                // With a data source the declared Columns are searched. Only their HeaderText is
                // compared, not the bound field names.
                if (gv.Columns.Count > 0)
                {
                    foreach (DataControlField dcf in gv.Columns)
                    {
                        if (dcf.HeaderText.ToLower() == sColumnName.ToLower())
                        {
                            iIndex = gv.Columns.IndexOf(dcf);
                            break;
                        }
                    }
                }
            }
            // A missing column throws instead of returning -1, so callers can index cells with the
            // result directly.
            if (iIndex < 0)
                throw new Exception("The GridView does not have column named " + sColumnName);
            return iIndex;
        }
    }
    public class HHTML
    {
        /// <summary>
        /// Asks cParent.FindControl first. If that finds nothing, it goes depth-first into each
        /// child that has children of its own and returns the first non-null result. It returns
        /// null when nothing matches.
        /// </summary>
        public static Control FindControlExhaustive(Control cParent, string sID)
        {
            Control ctlReturned = cParent.FindControl(sID);
            // Children without child controls are not searched on their own. Only the FindControl
            // call on each parent checks them.
            if (ctlReturned == null)
                foreach (Control c in cParent.Controls)
                {
                    if (c.Controls.Count > 0)
                    {
                        ctlReturned = FindControlExhaustive(c, sID);
                        if (ctlReturned != null)
                            break;
                    }
                }
            return ctlReturned;
        }
        /// <summary>
        /// Looks only at the top-level Items of the menu, not at ChildItems, and compares values
        /// exactly with case. It returns null when nothing matches.
        /// </summary>
        public static MenuItem FindMenuItemControlByValue(Menu m, string sValue)
        {
            MenuItem miReturned = null;

            // Stops at the first match, so with duplicate values the earliest item is returned.
            foreach (MenuItem mi in m.Items)
            {
                if (mi.Value == sValue)
                {
                    miReturned = mi;
                    break;
                }
            }

            return miReturned;
        }
        public HHTML()
        {
        }
        public static string GetTextBetweenMarkers(string sURL, string sStartMarker, string sEndMarker)
        {
            string sText = String.Empty;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(sURL);
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    Stream myStream = httpWebResponse.GetResponseStream();
                    StreamReader myReader = new StreamReader(myStream);
                    sText = myReader.ReadToEnd();
                    myStream.Close();
                    myReader.Close();
                    httpWebResponse.Close();
                }
                // Both markers are required, and the end marker is searched for only after the
                // start marker. If an end marker appears only before the start, the result is
                // empty.
                if (sText.IndexOf(sStartMarker) > -1 && sText.IndexOf(sEndMarker, sText.IndexOf(sStartMarker) + sStartMarker.Length) > -1)
                {
                    // This takes the text between the end of the first start marker and the first
                    // end marker after it. For example, "a[x]b" with "[" and "]" gives "x".
                    sText = sText.Substring(sText.IndexOf(sStartMarker) + sStartMarker.Length, sText.IndexOf(sEndMarker, sText.IndexOf(sStartMarker) + sStartMarker.Length) - sText.IndexOf(sStartMarker) - sStartMarker.Length);
                }
                else
                    sText = String.Empty;
            }
            catch (WebException)
            {
                // On a network failure nothing is returned, as when the markers are missing.
                sText = String.Empty;
            }
            return sText;
        }
        public static string GetFullApplicationURL(HttpRequest Request)
        {
            return Request.Url.AbsoluteUri.Replace(Request.Url.AbsolutePath, string.Empty) + Request.ApplicationPath;
        }
        /// <summary>
        /// Downloads a page with a 6-second timeout. It retries without limit while one specific
        /// status-999 error keeps coming back. It returns an empty string after any other
        /// WebException.
        /// </summary>
        public static string GetWebPageText(string sURL)
        {
            string sText = String.Empty;
            bool bDone = false;
            // The loop ends only after a successful read or an unrecognised WebException.
            // Exceptions of other types leave the method.
            while (!bDone)
            {
                try
                {
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(sURL);
                    httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0b; Windows NT 6.0)";
                    // Timeout is in milliseconds, so each attempt waits at most 6 seconds for a
                    // response.
                    httpWebRequest.Timeout = 6000;
                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        Stream myStream = httpWebResponse.GetResponseStream();
                        StreamReader myReader = new StreamReader(myStream);
                        sText = myReader.ReadToEnd();
                        myStream.Close();
                        myReader.Close();
                        httpWebResponse.Close();
                    }
                    bDone = true;
                }
                catch (WebException we)
                {
                    // The check compares the whole error message text, so a different wording of
                    // the same status goes to the branch below.
                    if (we.Message.Contains("The remote server returned an error: (999) Unable to process request at this time -- error 999"))
                    {
                        HIO.WriteEvengLog("HIO.GetWebPageText", "Yahoo web error.  Please increase interval.  Page: " + sURL, EventLogEntryType.Error);
                        // Waits 300000 ms, which is 5 minutes, before the loop tries again.
                        Thread.Sleep(300000);
                    }
                    else //unknown error
                    {
                        // sText is still empty here, so the caller gets an empty string.
                        HIO.WriteEvengLog("HIO.GetWebPageText", we.Message + "   " + sURL, EventLogEntryType.Error);
                        bDone = true;
                    }
                }
            }
            return sText;
        }
        /// <summary>
        /// Rewrites loosely formed HTML so that XElement.Parse can read it. It drops entities,
        /// images, inputs, links, meta tags, anchors, bold, breaks, font, comments, list-item
        /// openings and forms. It strips attributes from table, tr and td tags, and puts quotes
        /// around the attribute values of div, ul and span tags. The order of the steps matters
        /// because later patterns run on the output of earlier ones.
        /// </summary>
        public static string CleanHTMLtoXML(string s)
        {
            string NewStuff = String.Empty;
            // &nbsp; must be removed before & is escaped. Otherwise it would turn into &#38;nbsp;
            // and stay in the text.
            NewStuff = s.Replace("&nbsp;", ""); ;

            NewStuff = NewStuff.Replace("&", "&#38;");
            // The exact text "class= id=" is rewritten to "id=", so an empty class attribute does
            // not stay in front of the id.
            NewStuff = NewStuff.Replace("class= id=", "id=");

            // Patterns without Singleline stop at a line break, so a tag that spans lines does not
            // match them.
            NewStuff = Regex.Replace(NewStuff, "<img.+?>", "", RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "<input.+?>", "", RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "<link.+?>", "", RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "<meta.+?>", "", RegexOptions.IgnoreCase);

            // Only tags starting "<a " with a space are removed. The "</a>" closers are removed
            // separately below.
            NewStuff = Regex.Replace(NewStuff, "<a .+?>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "</a>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);

            NewStuff = Regex.Replace(NewStuff, "<b .+?>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "<b>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "</b>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);

            NewStuff = Regex.Replace(NewStuff, "<br>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            // Removes all table attributes, so "<table border=1>" becomes "<table>". The td and tr
            // rules below do the same.
            NewStuff = Regex.Replace(NewStuff, "<table.*?>", "<table>", RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "<font.*?>", "", RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "</font>", "", RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "<td.*?>", "<td>", RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "<tr.*?>", "<tr>", RegexOptions.IgnoreCase);

            // Removes any tag opening with "<!", which covers DOCTYPE declarations and single-line
            // comments.
            NewStuff = Regex.Replace(NewStuff, "<!.*?>", "");
            NewStuff = Regex.Replace(NewStuff, " & ", " AND ");

            NewStuff = Regex.Replace(NewStuff, "<li .+?>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "<span .+?>", "<span>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            NewStuff = Regex.Replace(NewStuff, "<form.+?/form>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);

            // Finds div, ul and span tags that still carry attributes, and quotes each unquoted
            // value in them.
            foreach (Match m in Regex.Matches(NewStuff, @"<((div)|(ul)|(span))(?<attributes>.+?)>", RegexOptions.IgnoreCase))
            {
                string sInput = m.Groups["attributes"].Captures[0].Value;
                // Each "name=value" followed by a space or the end gets quotes. For " class=ab
                // id=cd" the result is " " + " class=\"ab\" " + " id=\"cd\" ".
                string sOutput = Regex.Replace
                    (sInput, @"\b(?<attribute>(.|\-)+?)=(?<value>\w(.|\-)+?)( |$)", " ${attribute}=\"${value}\" ");
                // Collapses doubled quotes into one quote.
                sOutput = sOutput.Replace("\"\"", "\"");
                // Replaces every occurrence of the attribute text in the whole string, not only
                // the one inside this match.
                NewStuff = NewStuff.Replace(sInput, sOutput);
            }

            // Removes a trailing bare "nowrap" attribute, which has no value and would not parse
            // as XML.
            NewStuff = NewStuff.Replace("nowrap>", ">");

            return NewStuff;
        }
        /// <summary>
        /// Makes a single download attempt with default request settings. A WebException is logged
        /// under the source "GetWebPageText" and gives an empty string.
        /// </summary>
        public static string GetWebPageText(string sURL, EventLog el)
        {
            string sText = String.Empty;

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(sURL);
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    Stream myStream = httpWebResponse.GetResponseStream();
                    StreamReader myReader = new StreamReader(myStream);
                    sText = myReader.ReadToEnd();
                    myStream.Close();
                    myReader.Close();
                    httpWebResponse.Close();
                }
            }
            catch (WebException we)
            {
                // The URL is added to the logged message so the failing page can be identified.
                HIO.WriteEvengLog("GetWebPageText", we.Message + "   " + sURL, EventLogEntryType.Error);
            }
            return sText;
        }
        /// <summary>
        /// Returns, as XElements, the tr rows of the HTML table that holds the first occurrence of
        /// sMark. The table found is the last "&lt;table" before that marker, up to the first
        /// "&lt;/table&gt;" after it. If sMark is not in sText, IndexOf gives -1 and Substring
        /// throws.
        /// </summary>
        public static ArrayList GetTableRows(string sText, string sMark)
        {
            ArrayList alReturned = new ArrayList();

            // The table opening is searched for only in the text before the marker, so a table
            // that starts after the marker is never picked.
            string myNewString = sText.Substring(sText.Substring(0, sText.IndexOf(sMark)).LastIndexOf("<table"));
            // Singleline lets "." cross line breaks, so a table written over several lines is
            // matched up to its first "</table>".
            myNewString = Regex.Match(myNewString, @"<table.+?</table>", RegexOptions.Singleline).Value;

            // Must run before parsing, because raw HTML usually fails XElement.Parse.
            myNewString = CleanHTMLtoXML(myNewString);

            XElement xeMain = XElement.Parse(myNewString);
            alReturned = new ArrayList();
            // Only tr elements that are direct children of the table are returned. Rows inside a
            // tbody or a nested table are not.
            foreach (XElement xeTR in xeMain.Elements("tr"))
            {
                alReturned.Add(xeTR);
            }

            return alReturned;
        }
        /// <summary>
        /// Sends sMessage to the client straight away and then suppresses any later page output.
        /// </summary>
        public static void ShowError(HttpResponse hr, string sMessage)
        {
            hr.Write(sMessage);
            hr.Flush();
            // Set after Flush, so the message already sent still reaches the client while the rest
            // of the response body is dropped.
            hr.SuppressContent = true;
        }

        /// <summary>
        /// Looks up the location of an IP address in two steps. The address range gives a location
        /// id, and a view then gives the details for that id. If either step finds nothing, the
        /// string fields stay "NULL" and the coordinates stay -999.
        /// </summary>
        public static GeoInfo GetGeoInfo(string sIPAddress)
        {
            GeoInfo result;
            result.sCountry = "NULL";
            result.sregion = "NULL";
            result.scity = "NULL";
            result.spostalCode = "NULL";
            result.dlatitude = -999;
            result.dlongitude = -999;
            result.smetroCode = "NULL";
            result.sareaCode = "NULL";

            byte[] ipBytes = IPAddress.Parse(sIPAddress).GetAddressBytes();
            ulong ipInteger = 0;
            ulong multiplier = 1;

            Array.Reverse(ipBytes);
            for (int i = 0; i < ipBytes.Length; i++)
            {
                ipInteger += ((ulong)ipBytes[i] * multiplier);
                multiplier *= 256;
            }
            // Uses the "PM" connection string from the application configuration.
            OleDbConnection myCon = new OleDbConnection(sConnectionPM);
            myCon.Open();
            // OleDb binds "?" placeholders by position, so the parameter names given below are not
            // used for matching.
            OleDbCommand cmdIPNumber = new OleDbCommand("SELECT locId FROM [GeoLiteCity-Blocks] WHERE ? BETWEEN startIpNum AND endIpNum", myCon);
            cmdIPNumber.Parameters.Add("@ipNum", OleDbType.BigInt).Value = (long)ipInteger;
            object objLocID = cmdIPNumber.ExecuteScalar();
            // No matching range, or a null locId, skips the second query and returns the defaults.
            if (objLocID != null && objLocID != DBNull.Value)
            {
                // The command is reused, so its parameters are cleared before the locId is bound
                // in place of the IP number.
                cmdIPNumber.CommandText = "SELECT * FROM vGeoInfo WHERE (country IS NOT NULL) AND  locId = ?";
                cmdIPNumber.Parameters.Clear();
                cmdIPNumber.Parameters.AddWithValue("@locId", objLocID);
                OleDbDataReader objReader = cmdIPNumber.ExecuteReader();
                if (objReader.HasRows)
                {
                    objReader.Read();
                    result.sCountry = objReader["CountryName"].ToString();
                    result.sregion = objReader["region"].ToString();
                    result.scity = objReader["city"].ToString();
                    result.spostalCode = objReader["postalCode"].ToString();
                    // A direct cast, so latitude and longitude must come back as double values.
                    // Any other type, or DBNull, throws.
                    result.dlatitude = (double)objReader["latitude"];
                    result.dlongitude = (double)objReader["longitude"];
                    result.smetroCode = objReader["metroCode"].ToString();
                    result.sareaCode = objReader["areaCode"].ToString();
                }
                objReader.Close();
            }
            myCon.Close();
            return result;
        }

        /// <summary>
        /// Read again from configuration on every access.
        /// </summary>
        private static string sConnectionPM { get { return System.Configuration.ConfigurationManager.ConnectionStrings["PM"].ConnectionString; } }


    }
    /// <summary>
    /// File, text, CSV and event-log helpers.
    /// </summary>
    public class HIO
    {
        public HIO()
        {
        }
        /// <summary>
        /// Returns every file matching sFilter in sDirectory and all its subdirectories. Files of a
        /// directory come before those of its subdirectories, which are visited in the order
        /// GetDirectories returns them.
        /// </summary>
        public static FileInfo[] GetFiles(string sDirectory, string sFilter)
        {
            ArrayList alAllFileInfo = new ArrayList();

            DirectoryInfo di = new DirectoryInfo(sDirectory);
            FileInfo[] fiOne = di.GetFiles(sFilter);
            foreach (FileInfo fi in fiOne)
            {
                alAllFileInfo.Add(fi);
            }

            // Recursion goes through all levels of subdirectories and stops only where a directory
            // has no subdirectories.
            DirectoryInfo[] diOne = di.GetDirectories();
            foreach (DirectoryInfo diChild in diOne)
            {
                FileInfo[] fiChild = GetFiles(diChild.FullName, sFilter);
                foreach (FileInfo fi in fiChild)
                {
                    alAllFileInfo.Add(fi);
                }
            }

            // Copies the collected items into a typed array. An empty tree gives a zero-length
            // array, not null.
            fiOne = new FileInfo[alAllFileInfo.Count];
            alAllFileInfo.CopyTo(fiOne);
            return fiOne;
        }
        /// <summary>
        /// Same walk as the overload above, but filtered by attributes. In each directory a file is
        /// kept only when its attributes equal fa exactly.
        /// </summary>
        public static FileInfo[] GetFiles(string sDirectory, string sFilter, FileAttributes fa)
        {
            ArrayList alAllFileInfo = new ArrayList();

            DirectoryInfo di = new DirectoryInfo(sDirectory);
            FileInfo[] fiOne = di.GetFiles(sFilter);
            foreach (FileInfo fi in fiOne)
            {
                if (fi.Attributes == fa)
                    alAllFileInfo.Add(fi);
            }

            DirectoryInfo[] diOne = di.GetDirectories();
            foreach (DirectoryInfo diChild in diOne)
            {
                FileInfo[] fiChild = GetFiles(diChild.FullName, sFilter, fa);
                foreach (FileInfo fi in fiChild)
                {
                    // Files from the recursive call already have attributes equal to fa, so this
                    // subset test keeps every one of them.
                    if ((fi.Attributes & fa) == fi.Attributes)
                        alAllFileInfo.Add(fi);
                }
            }

            fiOne = new FileInfo[alAllFileInfo.Count];
            alAllFileInfo.CopyTo(fiOne);
            return fiOne;
        }
        /// <summary>
        /// Reads the file line by line into an ArrayList of strings with the line breaks removed.
        /// </summary>
        public static ArrayList ReadTextFile(string sFileName)
        {
            ArrayList alReturned = new ArrayList();
            StreamReader sr = File.OpenText(sFileName);
            String strLine;
            while ((strLine = sr.ReadLine()) != null)
            {
                alReturned.Add(strLine);
            }
            sr.Close();
            return alReturned;
        }
        /// <summary>
        /// Writes a header row of column names, then one line for each row with the values joined
        /// by commas. It returns true on success. Any exception is shown in a Windows Forms message
        /// box and false is returned.
        /// </summary>
        public static bool WriteCSVFile(DataTable dt, string sFileName)
        {
            bool bResult = false;
            try
            {
                using (StreamWriter sw = File.CreateText(sFileName))
                {
                    string sOneLine;

                    sOneLine = String.Empty;
                    foreach (DataColumn dc in dt.Columns)
                    {
                        sOneLine += dc.ColumnName + ",";
                    }

                    // Cuts off the trailing comma. With zero columns the length is 0, Substring
                    // throws, and the catch block makes the method return false.
                    sOneLine = sOneLine.Substring(0, sOneLine.Length - 1);
                    sw.WriteLine(sOneLine);

                    foreach (DataRow dr in dt.Rows)
                    {
                        sOneLine = String.Empty;
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            // Values are written as their ToString output with no quoting, so a
                            // comma inside a value splits it into two fields in the file.
                            sOneLine += dr[i].ToString() + ",";
                        }
                        sOneLine = sOneLine.Substring(0, sOneLine.Length - 1);
                        sw.WriteLine(sOneLine);
                    }
                    sw.Close();
                }
                bResult = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            return bResult;
        }

        /// <summary>
        /// Writes one entry to the Windows event log under sSource, and registers the source first
        /// if it does not exist yet.
        /// </summary>
        public static void WriteEvengLog(string sSource, string sMessage, EventLogEntryType eet)
        {
            // A source must be registered before EventLog can write under it.
            if (!EventLog.SourceExists(sSource))
            {
                EventLog.CreateEventSource(sSource, "");
            }
            using (EventLog eLog = new EventLog())
            {
                eLog.Source = sSource;
                eLog.WriteEntry(sMessage, eet);
            }
        }

    }
    /// <summary>
    /// Location data returned by HHTML.GetGeoInfo. On a failed lookup it holds "NULL" strings and
    /// -999 coordinates.
    /// </summary>
    public struct GeoInfo
    {
        public string sCountry;
        public string sregion;
        public string scity;
        public string spostalCode;
        public double dlatitude;
        public double dlongitude;
        public string smetroCode;
        public string sareaCode;
    }
    /// <summary>
    /// A price line given by its price at zero earnings and its slope.
    /// </summary>
    public struct PriceEarning
    {
        public double dPriceOfZeroEarning; //price
        public double dPriceEarningSlope; //ratio
        public PriceEarning(double dPriceOfZeroEarning, double dPriceEarningSlope)
        {
            this.dPriceOfZeroEarning = dPriceOfZeroEarning;
            this.dPriceEarningSlope = dPriceEarningSlope;
        }
        /// <summary>
        /// Gives text such as "(10,0.5)", with numbers formatted for the current culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format("({0},{1})", dPriceOfZeroEarning, dPriceEarningSlope);
        }
    }
    /// <summary>
    /// One reported insider transaction: the report date, the insider, the change and the portion.
    /// </summary>
    public struct InsiderTrans
    {
        public DateTime dtReportDate;
        public string sInsider;
        public float fChange;
        public float fPortion;
        public InsiderTrans(DateTime dtReportDate, string sInsider, float fChange, float fPortion)
        {
            this.dtReportDate = dtReportDate;
            this.sInsider = sInsider;
            this.fChange = fChange;
            this.fPortion = fPortion;
        }
        public override string ToString()
        {
            return string.Format("({0},{1},{2},{3})", dtReportDate, sInsider, fChange, fPortion);
        }
    }
    /// <summary>
    /// One rating change by a research firm, with the previous and the new rating.
    /// </summary>
    public struct UpDown
    {
        public DateTime dtReport_Date;
        public string sReseachFirm;
        public string sPreviousRating;
        public string sCurrentRating;
        public int iAction; // 1 = up;0 = initiated;-1 = down
        public UpDown(DateTime dtReport_Date, string sReseachFirm, int iAction, string sPreviousRating, string sCurrentRating)
        {
            this.dtReport_Date = dtReport_Date;
            this.sReseachFirm = sReseachFirm;
            this.iAction = iAction;
            this.sPreviousRating = sPreviousRating;
            this.sCurrentRating = sCurrentRating;
        }
        public override string ToString()
        {
            return string.Format("({0},{1},{2},{3},{4})", dtReport_Date, sReseachFirm, iAction, sPreviousRating, sCurrentRating);
        }
    }



    /// <summary>
    /// One threshold test on a discrete value. sAttribute holds the threshold as text, sCriterion
    /// the readable comparison, and iValue the score given to it.
    /// </summary>
    public struct DiscreteStdParamCriterion
    {
        public string sAttribute;
        public string sCriterion;
        public Int16 iValue;

        public DiscreteStdParamCriterion(string sAttribute, string sCriterion, Int16 iValue)
        {
            this.sAttribute = sAttribute;
            this.sCriterion = sCriterion;
            this.iValue = iValue;
        }
    }
    /// <summary>
    /// Describes a named parameter by its mean, standard deviation, correlation, digit count and
    /// allowed discrete values. It also builds threshold criteria for each of those values.
    /// </summary>
    public class Parameter
    {
        public string sName;
        public float fAve;
        public float fStdev;
        public float fCorrelation;
        public int iDigit;
        /// <summary>
        /// A copy of the caller's list as passed in, in the caller's original order.
        /// </summary>
        public ArrayList alDiscreteValues;
        /// <summary>
        /// Criteria of the form "name &gt;= v", sorted from the highest threshold to the lowest,
        /// each scored +v.
        /// </summary>
        public ArrayList alPositiveCriteria;
        public ArrayList alNegativeCriteria;
        public Int16 iCurrentValue;

        /// <summary>
        /// Every entry of alDiscreteValues must be a boxed Int16, or the foreach casts below throw.
        /// Sort and Reverse act on the caller's list, not on the stored copy, so the caller's list
        /// is left in descending order.
        /// </summary>
        public Parameter(string sName, float fAve, float fStdev, float fCorrelation, int iDigit, ArrayList alDiscreteValues)
        {
            this.sName = sName;
            this.fAve = fAve;
            this.fStdev = fStdev;
            this.fCorrelation = fCorrelation;
            this.iDigit = iDigit;
            this.alDiscreteValues = (ArrayList)alDiscreteValues.Clone();
            alPositiveCriteria = new ArrayList();
            alNegativeCriteria = new ArrayList();

            // With values {2, -1, 0} and name "X", the sorted order is -1, 0, 2. The negative
            // criteria become "X <= -1" scored 1, "X <= 0" scored 0 and "X <= 2" scored -2.
            alDiscreteValues.Sort();
            string sCriterion;
            DiscreteStdParamCriterion dspc;
            foreach (Int16 i in alDiscreteValues)
            {
                sCriterion = sName + " <= " + i.ToString();
                // The score is the negated threshold, so a low threshold gives a high score.
                dspc = new DiscreteStdParamCriterion(i.ToString(), sCriterion, (Int16)(i * -1));
                alNegativeCriteria.Add(dspc);
            }

            // The reversed order is 2, 0, -1, which gives "X >= 2" scored 2, "X >= 0" scored 0 and
            // "X >= -1" scored -1.
            alDiscreteValues.Reverse();
            foreach (Int16 i in alDiscreteValues)
            {
                sCriterion = sName + " >= " + i.ToString();
                dspc = new DiscreteStdParamCriterion(i.ToString(), sCriterion, i);
                alPositiveCriteria.Add(dspc);
            }

        }
        public override string ToString()
        {
            return string.Format("({0},{1},{2},{3},{4})", sName, fAve, fStdev, fCorrelation, iDigit);
        }
    }
}
