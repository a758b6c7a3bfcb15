using System.Runtime.Serialization;
using System.ServiceModel;
using Torritix.Services.PHome.Setting;

namespace Torritix.Services.Ph.Ome.PhomePluginWCFService
{
    #region Proxy
    [DataContractAttribute]
    //This class is used to contain proxy data. It passes proxy data to client side.
    public class Proxy
    {
        public Proxy()
        {
        }

        /// <summary>
        /// When false, the address, port and credential fields below are still sent but do not take
        /// effect.
        /// </summary>
        [DataMemberAttribute]
        public bool UseProxySettings;

        [DataMemberAttribute]
        public bool UseProxyAuthentication;

        [DataMemberAttribute]
        public string UserName;

        /// <summary>
        /// Read together with PasswordModified: when that flag is false, this value should not
        /// replace the stored password.
        /// </summary>
        [DataMemberAttribute]
        public string Password;

        [DataMemberAttribute]
        public string ServerAddress;

        /// <summary>
        /// Kept as a string, so a blank or non-numeric port gets through the contract and has to be
        /// checked where it is used.
        /// </summary>
        [DataMemberAttribute]
        public string PortNumber;

        /// <summary>
        /// Lets the client send back a masked or empty password without wiping the saved one.
        /// </summary>
        [DataMemberAttribute]
        public bool PasswordModified;

    }
    #endregion

    #region SmtpTestResult
    [DataContractAttribute]
    //This class is used to transfer the error message and result code occurred during SMTP connection.
    public class SmtpTestResult
    {
        [DataMemberAttribute]
        public OperationStatus OperationStatus;
        [DataMemberAttribute]
        public string Message;

        /// <summary>
        /// OperationStatus gives pass or fail; ResultCode says which SMTP step failed, so the
        /// client can choose a message without parsing Message.
        /// </summary>
        [DataMemberAttribute]
        public SmtpTestResultCode ResultCode;

    }
    #endregion SmtpTestResult

    #region ProxyTestResult
    [DataContractAttribute]
    //This class is used to transfer the error message and result code occurred during proxy testing
    public class ProxyTestResult
    {
        [DataMemberAttribute]
        public OperationStatus OperationStatus;
        [DataMemberAttribute]
        public string Message;

        /// <summary>
        /// Works like SmtpTestResult, with a proxy-specific code.
        /// </summary>
        [DataMemberAttribute]
        public ProxyTestResultCode ResultCode;

    }
    #endregion ProxyTestResult
   
    #region SystemCredential
    [DataContractAttribute]
    //This class is used to contain System Credential information
    public class SystemCredential
    {
        #region Properties

        [DataMemberAttribute]
        public string UserName;

        [DataMemberAttribute]
        public string Password;

        /// <summary>
        /// When false, Password is ignored and the existing credential is kept.
        /// </summary>
        [DataMemberAttribute]
        public bool PasswordModified;

        #endregion Properties

    }
    #endregion SystemCredential
   
    #region SmtpSettings
    [DataContractAttribute]
    //This class is used to contain Smtp Settings
    public class SmtpSettings
    {
        [DataMemberAttribute]
        public string Domain;

        /// <summary>
        /// A string like the proxy port, so range and format checks happen outside this contract.
        /// </summary>
        [DataMemberAttribute]
        public string Port;

        [DataMemberAttribute]
        public bool UseSmtpAuthentication;

        [DataMemberAttribute]
        public string UserName;

        [DataMemberAttribute]
        public string Password;

        /// <summary>
        /// Same rule as Proxy.PasswordModified: only a true value makes Password overwrite the
        /// stored one.
        /// </summary>
        [DataMemberAttribute]
        public bool PasswordModified;

        [DataMemberAttribute]
        public bool RequireSSL;


    }
    #endregion SmtpSettings
  
    #region Preferences
        [DataContractAttribute]
    //This class is contains different preference for diag collection
    public class Preferences
    {
        [DataMemberAttribute]
        public string EmailPreferredLanguage;

        [DataMemberAttribute]
        public bool EmailNotificationEnabled;

        /// <summary>
        /// The member name is part of the wire contract, so renaming it breaks clients unless
        /// DataMember Name keeps the old one.
        /// </summary>
        [DataMemberAttribute]
        public bool MaintenenceMode;

        [DataMemberAttribute]
        public bool EnableScheduledDiags;

        [DataMemberAttribute]
        public bool FilterPII;

        [DataMemberAttribute]
        public bool AutorunDiagnosticTools;

        [DataMemberAttribute]
        public bool AutoUpdateOption;

        [DataMemberAttribute]
        public bool ReportingOptIn;

    }


    #endregion Preferences

}
