namespace CommonCS.ServiceReferenceLogSilverlightEnabled {
    using System;
    
    
    /// <summary>
    /// ServiceReferenceLogSilverlightEnabled.LogSilverlightEnabled
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="ServiceReferenceLogSilverlightEnabled.LogSilverlightEnabled")]
    public interface LogSilverlightEnabled {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:LogSilverlightEnabled/LogSilverlightSupport", ReplyAction="urn:LogSilverlightEnabled/LogSilverlightSupportResponse")]
        void LogSilverlightSupport(string sMessage, string IP);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:LogSilverlightEnabled/LogMessage", ReplyAction="urn:LogSilverlightEnabled/LogMessageResponse")]
        void LogMessage(string sMessage);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:LogSilverlightEnabled/ReceiveEMail", ReplyAction="urn:LogSilverlightEnabled/ReceiveEMailResponse")]
        void ReceiveEMail(string sSubject, string sMessage, string sFromAddress, string sToAddress);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:LogSilverlightEnabled/SendeEMail", ReplyAction="urn:LogSilverlightEnabled/SendeEMailResponse")]
        void SendeEMail(string sSubject, string sMessage, string sToAddress, string sFromAddress);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class LogSilverlightEnabledClient : System.ServiceModel.ClientBase<LogSilverlightEnabled>, LogSilverlightEnabled {
        
        public LogSilverlightEnabledClient() {
        }
        
        public void LogSilverlightSupport(string sMessage, string IP) {
            base.Channel.LogSilverlightSupport(sMessage, IP);
        }
        
        public void LogMessage(string sMessage) {
            base.Channel.LogMessage(sMessage);
        }
        
        public void ReceiveEMail(string sSubject, string sMessage, string sFromAddress, string sToAddress) {
            base.Channel.ReceiveEMail(sSubject, sMessage, sFromAddress, sToAddress);
        }
        
        public void SendeEMail(string sSubject, string sMessage, string sToAddress, string sFromAddress) {
            base.Channel.SendeEMail(sSubject, sMessage, sToAddress, sFromAddress);
        }
    }
}
