/*
 * Holds notification settings: when to notify (on connection, on error), whether to show notices
 * on screen or by mail, the recipient addresses, and the mail host and account loaded under the
 * "ntf-" prefix. The account user and password are stored encrypted. The XmlIgnore Decrypted
 * properties decrypt on read and encrypt back into the stored fields on write, and
 * SecureStringPassword reads the same stored password as a SecureString.
 */
using System;
using System.Security;
using System.Xml.Serialization;

using obveza.Crypto;
using obveza.Logs;
using obveza.Tools;

namespace obveza.Transport
{
    public class NotificationConfig : ConfigSection
    {
        const string subSectionPrefix = "ntf-";
        protected override string GetSubSectionPrefix()
        {
            return subSectionPrefix;
        }

        public bool bSendOnConnection { get; set; }

        public bool bMsgOnScreen { get; set; }

        public bool bMsgOnMail { get; set; }

        public bool bSendOnError { get; set; }

        public string addrConnectionTo { get; set; }

        public string addrErrorTo { get; set; }

        public string host { get; set; }

        public string user { get; set; }

        [XmlIgnore]
        public virtual string DecryptedUser
        {
            get
            {
                return CryptoHelper.Decrypt(user, Properties.Resources.EmailUser);
            }
            set
            {
                // Writing a plain value replaces the stored field with its encrypted form.
                user = CryptoHelper.Encrypt(value);
            }
        }

        public String psw { get; set; }

        public int daysAdmin { get; set; }

        [XmlIgnore]
        public virtual string DecryptedPassword
        {
            get
            {
                return CryptoHelper.Decrypt(psw, Properties.Resources.EmailPassword);
            }
            set
            {
                psw = CryptoHelper.Encrypt(value);
            }
        }

        [XmlIgnore]
        public SecureString SecureStringPassword
        {
            get
            {
                // Reads the same encrypted field as DecryptedPassword, so both reflect any change
                // made through its setter.
                return CryptoHelper.GetSecureString(psw, Properties.Resources.EmailPassword);
            }
        }

        public string from { get; set; }
    }
}
