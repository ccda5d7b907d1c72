using System;
using System.Reflection;
using System.Security;
using System.Xml.Serialization;

using obveza.Crypto;
using obveza.Tools;

namespace obveza.Transport
{
    /// <summary>Параметры одного конкретного СВК приёмника/источника.</summary>
    /// <remarks>Может перегружать ConfigSection для загрузки префиксной конфигурации из общего файла.</remarks>
    public class SvkConfig : ConfigSection
    {
        public const string subSectionPrefix = "svk-";
        /// <summary>
        /// Readonly and set only by the constructors, so the same authentication settings object
        /// stays with this configuration for its whole life.
        /// </summary>
        public readonly NetworkAuthenticationConfig NetworkAuthenticationParameters;

        protected override string GetSubSectionPrefix() { return subSectionPrefix; }

        public Protocol Protocol { get; set; }

        /// <summary>
        /// Stored as a string and not parsed here.
        /// </summary>
        public string Interval { get; set; }

        public int SendCountCycle { get; set; }

        public bool StopSendOnError { get; set; }

        public int Attempt { get; set; }

        /// <summary>
        /// In seconds; AWebRequestMaker multiplies it by 1000 for the request timeout.
        /// </summary>
        public int TimeOut { get; set; }

        public bool ReceiptByPiece { get; set; }

        public String FormatMarker { get; set; }

        /// <summary>Список резервных узлов для подключения.</summary>
        public String ReservedHosts { get; set; }

        public String Server { get; set; }

        public String Port { get; set; }

        public String Channel { get; set; }

        public String Manager { get; set; }

        public String QueueTo { get; set; }

        public String ManagerReply { get; set; }

        public String QueueReply { get; set; }

        public String QueueFrom { get; set; }
        public bool RequestCOATickets { get; set; }
        public bool RequestCODTickets { get; set; }

        public bool UseAppAuth { get; set; }
        public string httpServerTo { get; set; }
        public string httpServerFrom { get; set; }

        public string httpServer { get; set; }

        public bool Segmentation { get; set; }

        public string SegmentSize { get; set; }

        public string AppUser { get; set; }

        [XmlIgnore]        
        public virtual string DecryptedAppUser
        {
            get
            {
                return CryptoHelper.Decrypt(AppUser, Properties.Resources.AppUser);
            }
            set
            {
                AppUser = CryptoHelper.Encrypt(value);
            }
        }

        public string appPsw { get; set; }

        [XmlIgnore]
        public virtual string DecryptedAppPassword
        {
            get
            {
                return CryptoHelper.Decrypt(appPsw, Properties.Resources.AppPassword);
            }
            set
            {
                appPsw = CryptoHelper.Encrypt(value);
            }
        }

        [XmlIgnore]
        public SecureString SecureStringAppPassword
        {
            get
            {
                return CryptoHelper.GetSecureString(appPsw, Properties.Resources.AppPassword);
            }
        }

        public bool ProxyUse { get; set; }

        public bool ProxyDefault { get; set; }

        public string ProxyAddr { get; set; }

        /// <summary>
        /// A string; it is converted with Convert.ToInt32 only when a non-default proxy is built.
        /// </summary>
        public string ProxyPort { get; set; }

        public string ProxyUser { get; set; }

        [XmlIgnore]
        public virtual string DecryptedProxyUser
        {
            get
            {
                return CryptoHelper.Decrypt(ProxyUser, Properties.Resources.ProxyUser);
            }
            set
            {
                // Stores the encrypted form; the proxy credential built for web requests reads it
                // back through the getter.
                ProxyUser = CryptoHelper.Encrypt(value);
            }
        }

        public String proxyPsw { get; set; }

        [XmlIgnore]
        public virtual string DecryptedProxyPassword
        {
            get
            {
                return CryptoHelper.Decrypt(proxyPsw, Properties.Resources.ProxyPassword);
            }
            set
            {
                proxyPsw = CryptoHelper.Encrypt(value);
            }
        }

        public string ProxyDomain { get; set; }

        [XmlIgnore]
        public SecureString SecureStringProxyPassword
        {
            get
            {
                return CryptoHelper.GetSecureString(proxyPsw, Properties.Resources.ProxyPassword);
            }
        }

        /// <summary>Адрес СВК средствами IBM MQ для записи на отправку.</summary>
        public string mqAdrTo()
        {
            return String.Concat("svk-mq://", Server, ":", Port, "/", Channel, "/", Manager, "/", QueueTo, "/", ManagerReply, "/", QueueReply);
        }

        /// <summary>Адрес СВК средствами IBM MQ для чтения на приём.</summary>
        public string mqAdrFrom()
        {
            // Same form as the sending address, but ends at the incoming queue with no reply
            // manager or queue.
            return String.Concat("svk-mq://", Server, ":", Port, "/", Channel, "/", Manager, "/", QueueFrom);
        }

        /// <summary>Адрес СВК средствами HTTP для записи на отправку.</summary>
        public string httpAdrTo()
        {
            return "svk-http://" + httpServerTo;
        }

        /// <summary>Адрес СВК средствами HTTP для чтения на приём.</summary>
        public string httpAdrFrom()
        {
            return "svk-http://" + httpServerFrom;
        }

        #region .ctors

        /// <summary>
        /// The public constructor always creates a new, empty authentication section; the protected
        /// one lets a derived class supply its own.
        /// </summary>
        public SvkConfig() : this(new NetworkAuthenticationConfig()) { }
        protected SvkConfig(NetworkAuthenticationConfig networkAuthenticationConfig)
        {
            NetworkAuthenticationParameters = networkAuthenticationConfig;
        }

        #endregion

        /// <summary>Возможность загружать параметры из обобщённого источника или из параметров приложения</summary>
        protected override void LoadPropertyValue(CfgData cfgData, PropertyInfo fi, string sectionName)
        {
            // The base loader runs first, so the fallback only applies when the usual key left the
            // value empty.
            base.LoadPropertyValue(cfgData, fi, sectionName);
            if (fi.Name == "httpServerTo" && String.IsNullOrEmpty(httpServerTo))
                httpServerTo = cfgData.Get(sectionName, GetSubSectionPrefix() + "_" + "httpAdrTo");
            if (fi.Name == "httpServerFrom" && String.IsNullOrEmpty(httpServerFrom))
                httpServerFrom = cfgData.Get(sectionName, GetSubSectionPrefix() + "_" + "httpAdrFrom");
        }
    }
}
