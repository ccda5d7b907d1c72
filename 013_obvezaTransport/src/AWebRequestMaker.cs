/*
 * Builds a configured HTTP request for a URI from an SvkConfig and a credential cache, then hands
 * it to a subclass that wraps it as an IHttpWebRequest. The public createRequest sets headers,
 * timeout, proxy, user agent and credentials before it calls the protected abstract overload, so
 * the subclass always receives a fully prepared request.
 */
using System;
using System.Net;
using System.Reflection;

namespace obveza.Transport
{
    public abstract class AWebRequestMaker
    {
        private readonly SvkConfig _svkConfiguration;
        /// <summary>
        /// Not readonly so that replaceCredentials can swap it; each createRequest reads whatever
        /// cache is current at that moment, and requests built earlier keep the old one.
        /// </summary>
        private CredentialCache _credentials;

        protected AWebRequestMaker(SvkConfig svkConfig, CredentialCache credentials)
        {
            _svkConfiguration = svkConfig;
            _credentials = credentials;
        }

        public IHttpWebRequest createRequest(Uri uri)
        {
            var result = (HttpWebRequest)WebRequest.Create(uri);

            result.Accept = "application/soap+xml";
            result.ProtocolVersion = HttpVersion.Version11;
            result.KeepAlive = true;
            result.Pipelined = true;
            result.Method = "GET";
            // TimeOut is held in seconds, so a configured 30 gives 30000 ms.
            result.Timeout = Convert.ToInt32(_svkConfiguration.TimeOut) * 1000;
            // With ProxyUse off the proxy is set to null, which makes HttpWebRequest connect
            // directly instead of through the system default proxy.
            if (_svkConfiguration.ProxyUse)
            {
                if (_svkConfiguration.ProxyDefault)
                {
                    result.Proxy = WebRequest.DefaultWebProxy;
                }
                else
                {
                    // ProxyPort is a string, so a non-numeric value makes Convert.ToInt32 throw
                    // here.
                    result.Proxy = new WebProxy(_svkConfiguration.ProxyAddr, Convert.ToInt32(_svkConfiguration.ProxyPort));
                    result.Proxy.Credentials = new NetworkCredential(_svkConfiguration.DecryptedProxyUser, _svkConfiguration.SecureStringProxyPassword, _svkConfiguration.ProxyDomain);
                }
            }
            else
            {
                result.Proxy = null;
            }
            AssemblyName assemblyName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            result.UserAgent = assemblyName.Name + " " + assemblyName.Version?.ToString();
            result.Credentials = _credentials;

            return createRequest(result);
        }

        public void replaceCredentials(CredentialCache new_credentials)
        {
            _credentials = new_credentials;
        }

        protected abstract IHttpWebRequest createRequest(HttpWebRequest request);
    }
}
