/*
 * Static helpers for ASP.NET pages: a recursive control search, a mail send, a client script that
 * opens an error page, a snapshot of request details into RequestData, and trimming a host name to
 * its last three labels. The private constructor prevents instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Services;
using System.Net.Mail;
using System.Collections.Specialized;

namespace H {
    public class Web {
        private Web() {

        }
        /// <summary>
        /// Tries FindControl on the parent first, then recurses depth-first into each child that
        /// has children of its own. Returns the first match, or null if there is none.
        /// </summary>
        public static Control FindControlExhaustive(Control cParent, string sID) {
            Control ctlReturned = cParent.FindControl(sID);
            if (ctlReturned == null) {
                foreach (Control c in cParent.Controls) {
                    if (c.Controls.Count > 0) {
                        ctlReturned = FindControlExhaustive(c, sID);
                        if (ctlReturned != null) {
                            break;
                        }
                    }
                }
            }
            return ctlReturned;
        }
        public static void eMail(string sEmailAddressFrom,
            string sEmailAddressTo,
            string sSubject,
            string sBody) {
            try {
                // SmtpClient uses its default settings from configuration. Any exception,
                // including a failed send, is caught and discarded, so the caller gets no sign of
                // failure.
                MailMessage message = new MailMessage(sEmailAddressFrom,
                    sEmailAddressTo, sSubject, sBody);
                SmtpClient sp = new SmtpClient();

                sp.Send(message);
            }
            catch (Exception) {
            }
        }
        public static void ShowErrorPage(Control c) {
            try {
                // Opens Error.aspx in a new 1024×768 window once the page loads. If the
                // ScriptManager registration throws, the same script is registered through
                // Page.ClientScript under the same key.
                ScriptManager.RegisterStartupScript(c, c.GetType(), "ErrorPage",
                    "window.open(\"Error.aspx\", '_blank',"
                    + "  'width=1024,height=768, "
                    + "top=0, left=0, "
                    + "status=no,menubar=no,scrollbars=no,"
                    + "resizable=no,toolbar=no,"
                    + "maximize=0');", true);
            }
            catch (Exception) {
                c.Page.ClientScript.RegisterStartupScript(c.Page.GetType(), "ErrorPage",
                    "window.open(\"Error.aspx\", '_blank',"
                    + "  'width=1024,height=768, "
                    + "top=0, left=0, "
                    + "status=no,menubar=no,scrollbars=no,"
                    + "resizable=no,toolbar=no,"
                    + "maximize=0');", true);
            }
        }
        public static RequestData GetRequestData(HttpRequest Request) {
            try {

                RequestData r = new RequestData();
                // A missing referrer becomes null, and any exception makes the whole result null.
                r.sReferrer = Request.UrlReferrer == null ? null : Request.UrlReferrer.AbsoluteUri;
                r.sUserHostName = Request.UserHostName;
                r.asUserLanguages = Request.UserLanguages;
                r.sUserHostAddress = Request.UserHostAddress;
                r.sBrowserType = Request.Browser.Type;
                r.nvcQueryString = Request.QueryString;
                return r;
            }
            catch {
                return null;
            }

        }
        public static string GetHostIP(string sUserHostName) {
            string s = string.Empty;
            string[] sa = sUserHostName.Split(new char[] { '.' });
            for (int i = Math.Max(0, sa.Length - 3); i < sa.Length; i++) {
                s += sa[i] + ".";
            }
            s = s.Remove(s.Length - 1);
            return s;
        }
        /// <summary>
        /// Plain holder for the values that GetRequestData fills in.
        /// </summary>
        public class RequestData {
            public RequestData() {
            }
            public string sReferrer { get; set; }
            public string sUserHostName { get; set; }
            public string[] asUserLanguages { get; set; }
            public string sUserHostAddress { get; set; }
            public string sBrowserType { get; set; }
            public NameValueCollection nvcQueryString { get; set; }
        }

    }
}
