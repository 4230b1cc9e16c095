// Stand-in for the outside LogSilverlightEnabled logging web service that HInvestment's
// `utility` client reaches through the host application's configuration. It implements the
// contract of CommonCS.ServiceReferenceLogSilverlightEnabled with a WCF ServiceHost on 127.0.0.1
// and keeps every message it receives, so a test can read them.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CommonCS.ServiceReferenceLogSilverlightEnabled;

namespace CommonCS.Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class LoggingService : LogSilverlightEnabled, IDisposable
    {
        readonly ServiceHost host;
        readonly List<string> listMessages = new List<string>();

        public LoggingService(string sAddress)
        {
            host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(LogSilverlightEnabled), new BasicHttpBinding(), sAddress);
            host.Open();
        }

        /// <summary>
        /// Every message received so far, oldest first, each with the name of its operation.
        /// </summary>
        public string[] Messages
        {
            get { lock (listMessages) return listMessages.ToArray(); }
        }

        void Keep(string sMessage)
        {
            lock (listMessages) listMessages.Add(sMessage);
        }

        public void LogSilverlightSupport(string sMessage, string IP)
        {
            Keep("LogSilverlightSupport: " + sMessage + " from " + IP);
        }

        public void LogMessage(string sMessage)
        {
            Keep("LogMessage: " + sMessage);
        }

        public void ReceiveEMail(string sSubject, string sMessage, string sFromAddress, string sToAddress)
        {
            Keep("ReceiveEMail: " + sSubject + " from " + sFromAddress + " to " + sToAddress + ": " + sMessage);
        }

        public void SendeEMail(string sSubject, string sMessage, string sToAddress, string sFromAddress)
        {
            Keep("SendeEMail: " + sSubject + " from " + sFromAddress + " to " + sToAddress + ": " + sMessage);
        }

        public void Dispose()
        {
            host.Close();
        }
    }
}
