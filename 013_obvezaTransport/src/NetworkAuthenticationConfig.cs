/*
 * Holds the network authentication settings that are loaded as a config section under the "svk-"
 * prefix. The user and password are stored encrypted; the Decrypted properties decrypt on read and
 * encrypt on write, and the SecureString property gives the password without passing it through a
 * plain string property. The Decrypted and SecureString properties are XmlIgnore, so the XML
 * serializer writes only the encrypted fields.
 */
using System;

using obveza.Crypto;
using obveza.Tools;

using System.Security;
using System.Xml.Serialization;

namespace obveza.Transport
{
    public class NetworkAuthenticationConfig : ConfigSection
    {
        protected override string GetSubSectionPrefix()
        {
            return "svk-";
        }
        
        public bool NetAuth { get; set; }

        /// <summary>
        /// Chooses between the telnet and HTTP paths in NetAuth.Authenticate.
        /// </summary>
        public AuthProtocol AuthProtocol { get; set; }

        public string NetURL { get; set; }

        public string NetServer { get; set; }

        /// <summary>
        /// Kept as a string; the telnet path uses it only when it parses as an integer and
        /// otherwise uses port 23.
        /// </summary>
        public string NetPort { get; set; }

        public string NetUser { get; set; }

        [XmlIgnore]
        public virtual string DecryptedNetworkUser
        {
            get
            {
                return CryptoHelper.Decrypt(NetUser, Properties.Resources.NetworkUser);
            }
            set
            {
                // Stores the encrypted form, so reading NetUser afterwards gives ciphertext, not
                // the plain name.
                NetUser = CryptoHelper.Encrypt(value);
            }
        }

        /// <summary>
        /// In seconds; the authentication code multiplies it by 1000.
        /// </summary>
        public int AuthTimeout { get; set; }

        public String netPsw { get; set; }

        [XmlIgnore]
        public virtual string DecryptedNetworkPassword
        {
            get
            {
                return CryptoHelper.Decrypt(netPsw, Properties.Resources.NetworkPassword);
            }
            set
            {
                netPsw = CryptoHelper.Encrypt(value);
            }
        }

        [XmlIgnore]
        public SecureString SecureStringNetworkPassword
        {
            get
            {
                return CryptoHelper.GetSecureString(netPsw, Properties.Resources.NetworkPassword);
            }
        }
    }
}
