// Stand-in for the outside LogSilverlightEnabled logging web service that HInvestment's
// `utility` client reaches through the host application's configuration. It declares the
// service's contract itself, as the service does: the same name, namespace and actions as the
// client's ServiceReferenceLogSilverlightEnabled contract in CommonCS. Under Mono this type also
// lets the client's configured contract name resolve by type name, without Mono scanning the types
// of CommonCS (whose WPF types cannot load there). It runs as a WCF ServiceHost on 127.0.0.1 and
// keeps every message it receives, so a test can read them.
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ServiceReferenceLogSilverlightEnabled
{
    [ServiceContract(Namespace = "")]
    public interface LogSilverlightEnabled
    {
        [OperationContract(Action = "urn:LogSilverlightEnabled/LogSilverlightSupport", ReplyAction = "urn:LogSilverlightEnabled/LogSilverlightSupportResponse")]
        void LogSilverlightSupport(string sMessage, string IP);

        [OperationContract(Action = "urn:LogSilverlightEnabled/LogMessage", ReplyAction = "urn:LogSilverlightEnabled/LogMessageResponse")]
        void LogMessage(string sMessage);

        [OperationContract(Action = "urn:LogSilverlightEnabled/ReceiveEMail", ReplyAction = "urn:LogSilverlightEnabled/ReceiveEMailResponse")]
        void ReceiveEMail(string sSubject, string sMessage, string sFromAddress, string sToAddress);

        [OperationContract(Action = "urn:LogSilverlightEnabled/SendeEMail", ReplyAction = "urn:LogSilverlightEnabled/SendeEMailResponse")]
        void SendeEMail(string sSubject, string sMessage, string sToAddress, string sFromAddress);
    }
}

namespace CommonCS.Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LoggingService : ServiceReferenceLogSilverlightEnabled.LogSilverlightEnabled, IDisposable
    {
        readonly ServiceHost host;
        readonly List<string> listMessages = new List<string>();

        public LoggingService(string sAddress)
        {
            host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(ServiceReferenceLogSilverlightEnabled.LogSilverlightEnabled), new BasicHttpBinding(), sAddress);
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
