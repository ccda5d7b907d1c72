/*
 * Performs network authentication before transport work, either through a line-based telnet
 * dialogue or through an HTTP challenge. PlainAuthentication runs a background listener that polls
 * the server, answers the user and password prompts, and signals the waiting Login through a
 * ManualResetEvent together with Result and _lastResponse. WebAuthentication first tries the URL
 * with no credentials, and on a 401 reads the scheme from the challenge header and retries with
 * the configured user. NetAuth.Authenticate picks one of the two by AuthProtocol, and any other
 * protocol does nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using obveza.Logs;
using obveza.Crypto;
using obveza.Tools;

namespace obveza.Transport
{
    using NetAuthentication;

    public class PlainAuthentication : NetworkAuthentication
    {
        public enum TelNetActions
        {
            NONE = 0,
            LOGIN,
            LOGOUT
        }
        public enum TelNetResults
        {
            UNDEF = -1,
            SUCCESS,
            ERROR,
            TIMEOUT,
            LOGGEDIN
        }
        public delegate void LoginExceptionsPerformer(Exception error, string action);

        /// <summary>
        /// Static, so Login calls are serialized across all instances, not just within one object.
        /// </summary>
        private static readonly object _authLock = new object();

        private static readonly int _defaultPortNumber = 23;
        private readonly string _host;
        /// <summary>
        /// Port 23 is kept unless NetPort parses as an integer in the constructor.
        /// </summary>
        private readonly int _portNumber = _defaultPortNumber;
        private readonly int _timeout;
        /// <summary>
        /// Optional handler for failures of the listener; when null, those failures are written to
        /// the log instead.
        /// </summary>
        protected readonly LoginExceptionsPerformer performLoginException;

        public string ResultDescription
        {
            get
            {
                return _lastResponse;
            }
        }
        private string _lastResponse = string.Empty;
        private readonly System.Threading.CancellationTokenSource _listenCancellation = new System.Threading.CancellationTokenSource();

        private Task _listenTask;
        private readonly System.Threading.ManualResetEvent _responseEvent = new System.Threading.ManualResetEvent(false);
        public TelNetResults Result { get; protected set; } = TelNetResults.UNDEF;

        /// <summary>
        /// Delay in milliseconds between reads of the server's responses in the listener loop.
        /// </summary>
        protected int _responseDelay = 1000;

        public PlainAuthentication(NetworkAuthenticationConfig networkAuthenticationConfig, LoginExceptionsPerformer login_exceptions_performer)
            : base(networkAuthenticationConfig)
        {
            _host = networkAuthenticationConfig.NetServer;
            if (int.TryParse(networkAuthenticationConfig.NetPort, out int result))
            {
                _portNumber = result;
            }
            // AuthTimeout is in seconds; it bounds both the wait for a result and the stream
            // created for the session.
            _timeout = networkAuthenticationConfig.AuthTimeout * 1000;
            performLoginException = login_exceptions_performer;
        }

        public override void Authenticate()
        {
            // ERROR, TIMEOUT and UNDEF (left when the listener failed before any answer) all end
            // in the exception, with the last response or error text in its message.
            if (Login() != TelNetResults.SUCCESS)
            {
                throw new NetworkAuthentificationException(
                    string.Format(
                        Properties.Resources.trnsTelnetAuthFailedException, ResultDescription));
            }
            ObvezaLog.Print(LogMsgTypes.Info,
              Properties.Resources.trnsNetworkAuthentication,
              string.Format(Properties.Resources.trnsLogTelnetAuthSuccess,
                _host, _networkAuthenticationConfig.DecryptedNetworkUser, ResultDescription));
        }

        protected TelNetResults Login()
        {
            lock (_authLock)
            {
                try
                {
                    ObvezaLog.Print(LogMsgTypes.Debug, Properties.Resources.trnsNetworkAuthentication, Properties.Resources.trnsAuthenticationStart);
                    // Starts the listener task, then waits for it to set the event. Result is
                    // SUCCESS or ERROR as set by NextQuery, or UNDEF when the listener itself
                    // failed.
                    Start();

                    if (WaitResult(_timeout))
                    {
                        return Result;
                    }
                    // On timeout the listener is stopped before TIMEOUT is reported, so no session
                    // keeps running in the background.
                    Done();
                    _lastResponse = Properties.Resources.trnsTelnetOperationTimeout;
                    return TelNetResults.TIMEOUT;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                    _lastResponse = e.Message;
                    return TelNetResults.ERROR;
                }
                finally
                {
                    // Runs on every exit path, so the listener is stopped and any waiter is
                    // released whether the login succeeded, failed or threw.
                    Done();

                    ObvezaLog.Print(LogMsgTypes.Debug, Properties.Resources.trnsNetworkAuthentication, Properties.Resources.trnsAuthenticationEnd);
                }
            }
        }

        private void Done()
        {
            // Setting the event first releases anything still waiting in WaitResult before the
            // listener is stopped.
            _responseEvent.Set();
            Stop();
        }

        private bool WaitResult(int timeout)
        {
            // Clears the previous outcome so that a stale Result or response text is never
            // returned as the new one.
            Result = TelNetResults.UNDEF;
            _lastResponse = string.Empty;
            _responseEvent.Reset();
            return _responseEvent.WaitOne(timeout, false);
        }

        private void Start()
        {
            // Only one listener task is kept at a time; a second Start while one exists does
            // nothing.
            if (_listenTask == null)
            {
                _listenTask = System.Threading.Tasks.Task.Run(() =>
                {
                    ListenFunc();
                }, _listenCancellation.Token);
            }
        }

        private void Stop()
        {
            _listenCancellation.Cancel();

            if (_listenTask != null)
            {
                // Waits at most 10 seconds for the listener to end, then disposes it and clears
                // the field so a later Start can create a new task.
                _listenTask.Wait(10000);
                _listenTask.Dispose();
                _listenTask = null;
            }
        }

        private void ListenFunc()
        {
            try
            {
                // The stream is disposed when the loop ends, which closes the session.
                using (var telnetStream = CreateAuthenticationStream(_host, _portNumber, _timeout))
                {
                    var currentAction = TelNetActions.LOGIN;
                    System.Console.WriteLine(string.Format(Properties.Resources.trnsLogSessionOpened, TelNetActions.LOGIN));

                    while (!_listenCancellation.IsCancellationRequested)
                    {
                        try
                        {
                            // Pauses _responseDelay ms before each read to give the server time to
                            // send its next prompt.
                            System.Threading.Tasks.Task.Delay(_responseDelay).Wait();

                            // NextQuery returns false once a final answer is known, which ends the
                            // loop.
                            if (!NextQuery(telnetStream, ref currentAction))
                            {
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            // An error in one exchange is printed and the loop carries on with the
                            // next read.
                            System.Console.WriteLine(Properties.Resources.trnsLogError, e.Message);
                        }
                    }

                    System.Console.WriteLine(Properties.Resources.trnsLogSessionClosed);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(Properties.Resources.trnsLogError, e.Message);
                if (performLoginException == null)
                {
                    ObvezaLog.Print(LogMsgTypes.Error, Properties.Resources.trnsNetworkAuthentication, e.Message);
                    ObvezaLog.Print(LogMsgTypes.Debug, Properties.Resources.trnsNetworkAuthentication, e.ToString());
                }
                else
                {
                    // Failures outside the loop, such as failing to open the stream, go to the
                    // supplied handler when there is one.
                    performLoginException.Invoke(e, Properties.Resources.trnsNetworkAuthentication);
                }
                // Releases Login at once instead of letting it wait for the timeout; Result stays
                // UNDEF, so Authenticate reports a failure.
                _responseEvent.Set();
            }
            System.Console.WriteLine(Properties.Resources.trnsLogSessionClosed);
        }

        virtual internal IAuthenticationStream CreateAuthenticationStream(string host, int portNumber, int timeout)
        {
            // Virtual so that another stream can be supplied; this version builds a plain stream
            // over a TCP client from the instance's host, port and timeout.
            return new PlainAuthenticationStream(new TcpAuthenticationClient(_host, _portNumber, _timeout));
        }

        internal bool NextQuery(IAuthenticationStream telnetStream, ref TelNetActions currentAction)
        {
            // Читаем ответ
            _lastResponse = telnetStream.GetResponse();
            // An empty or null response is not an error: true is returned and the listener reads
            // again after the delay.
            if (_lastResponse != null && _lastResponse.Length > 0)
            {
                // Проверить активность сессии
                if (!CheckSession(ref currentAction))
                {
                    return false;
                }
                // Checks are case-insensitive and not exclusive, so a response containing both
                // "PASSWORD" and "ERROR" sends the password and then ends with ERROR.
                if (_lastResponse.ToUpper().Contains("USERNAME"))
                {
                    // The answer is given as a delegate that reads the decrypted user, not as a
                    // string held here.
                    telnetStream.SendAnswer(new GetPropertyWrapper(() =>
                    {
                        return _networkAuthenticationConfig.DecryptedNetworkUser;
                    }));
                }
                if (_lastResponse.ToUpper().Contains("PASSWORD"))
                {
                    telnetStream.SendAnswer(new GetPropertyWrapper(() =>
                    {
                        return _networkAuthenticationConfig.DecryptedNetworkPassword;
                    }));
                }
                if (_lastResponse.ToUpper().Contains("ERROR"))
                {
                    Result = TelNetResults.ERROR;
                    _responseEvent.Set();
                    return false;
                }
                // For example "Login successful" first passes CheckSession, which sees "LOGIN",
                // and then ends here with SUCCESS.
                if (_lastResponse.ToUpper().Contains("SUCCESSFUL"))
                {
                    Result = TelNetResults.SUCCESS;
                    _responseEvent.Set();
                    return false;
                }
            }
            return true;
        }

        private bool CheckSession(ref TelNetActions current_action)
        {
            // A response mentioning LOGOUT counts as an already open session: it is reported as
            // SUCCESS with its own description and the dialogue stops. It is checked before LOGIN,
            // whose text it does not contain.
            if (_lastResponse.ToUpper().Contains("LOGOUT"))
            {
                _lastResponse = Properties.Resources.trnsLogUserSessionIsOpened;
                Result = TelNetResults.SUCCESS;
                _responseEvent.Set();
                current_action = TelNetActions.LOGOUT;
                return false;
            }
            else if (_lastResponse.ToUpper().Contains("LOGIN"))
            {
                current_action = TelNetActions.LOGIN;
            }
            return true;
        }
    }

    public class WebAuthentication : NetworkAuthentication
    {
        public WebAuthentication(NetworkAuthenticationConfig networkAuthenticationConfig)
            : base(networkAuthenticationConfig)
        {
        }

        public override void Authenticate()
        {
            CredentialCache myCache = new CredentialCache();
            Uri uri = new Uri(_networkAuthenticationConfig.NetURL);
            HttpWebResponse response = null;

            try
            {
                // An OK response means no authentication is needed; a WebException, including a
                // 401, leads to the credential step in the catch.
                response = tryAuthorization_WithEmptyCredentials(uri, myCache);
            }
            catch (WebException ex)
            {
                if (response != null)
                {
                    response.Close();
                }
                // Only a 401 response gets past this call; any other status or a missing response
                // becomes a NetworkAuthentificationException. The response is kept so that finally
                // closes it.
                response = getUnauthorizedResponse(ex, uri);

                string authenticationType = defineAuthentificationType(response, uri);

                var credential = makeCredential(_networkAuthenticationConfig.DecryptedNetworkUser, _networkAuthenticationConfig.SecureStringNetworkPassword);

                replaceCredential(myCache, credential, uri, authenticationType);

                // An exception thrown here is raised inside the catch block, so it propagates from
                // Authenticate after finally has run.
                tryAuthorization_WithLoginCredentials(uri, myCache);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        private HttpWebResponse tryAuthorization_WithEmptyCredentials(Uri uri, CredentialCache credentials)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Credentials = credentials;
            request.Timeout = _networkAuthenticationConfig.AuthTimeout * 1000;
            var response = (HttpWebResponse)request.GetResponse();

            if (response.StatusCode == HttpStatusCode.OK)
            {
                ObvezaLog.Print(LogMsgTypes.Debug, "NetAuth", Properties.Resources.trnsLogHTTPAuthNotNeeded);
            }
            else
            {
                // A status other than OK that GetResponse returned without throwing is reported as
                // a failure here and is not caught by Authenticate.
                throw new NetworkAuthentificationException(response.StatusCode.ToString() + " " + response.StatusDescription);
            }

            return response;
        }

        private HttpWebResponse getUnauthorizedResponse(WebException e, Uri uri)
        {
            var r = (HttpWebResponse)e.Response;
            if ((r == null) || (r.StatusCode != HttpStatusCode.Unauthorized))
            {
                throw new NetworkAuthentificationException(String.Format(Properties.Resources.trnsUriConnectionErrorException, uri, e.Message));
            }
            return r;
        }

        private string defineAuthentificationType(HttpWebResponse response, Uri uri)
        {
            // Falls back to Proxy-Authenticate when WWW-Authenticate is missing or empty. The
            // scheme is the first token delimited by a space or comma, for example "Negotiate"
            // from "Negotiate abc=" or from "Negotiate,NTLM".
            string authenticationHeader = response.GetResponseHeader("WWW-Authenticate");
            if ((authenticationHeader == null) || (authenticationHeader.Length == 0))
            {
                authenticationHeader = response.GetResponseHeader("Proxy-Authenticate");
            }
            if ((authenticationHeader == null) || (authenticationHeader.Length == 0))
            {
                throw new NetworkAuthentificationException(String.Format(Properties.Resources.trnsAuthFailedException, uri));
            }

            int schemeEnd = authenticationHeader.IndexOfAny(new[] { ' ', ',' });
            return schemeEnd >= 0 ? authenticationHeader.Substring(0, schemeEnd) : authenticationHeader;
        }

        private NetworkCredential makeCredential(string login, System.Security.SecureString password)
        {
            if (string.IsNullOrEmpty(login))
            {
                throw new NetworkAuthentificationException(Properties.Resources.trnsUnknownUserException);
            }

            // The login is split at its first backslash: "CORP\ivanov" gives domain "CORP" and
            // user "ivanov", and a login without a backslash gets an empty domain.
            int loginPartition = login.IndexOf("\\");

            return new NetworkCredential(loginPartition >= 0 ? login.Substring(loginPartition + 1) : login, password)
            {
                Domain = loginPartition >= 0 ? login.Substring(0, loginPartition) : ""
            };
        }

        private void replaceCredential(CredentialCache credentials, NetworkCredential credential, Uri uri, string AuthenticType)
        {
            // CredentialCache.Add throws on a duplicate URI and scheme pair, so an existing entry
            // is removed first.
            if (credentials.GetCredential(uri, AuthenticType) != null)
            {
                credentials.Remove(uri, AuthenticType);
            }
            credentials.Add(uri, AuthenticType, credential);
        }

        private void tryAuthorization_WithLoginCredentials(Uri uri, CredentialCache credentials)
        {
            HttpWebResponse response = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.ProtocolVersion = HttpVersion.Version11;
                request.Timeout = _networkAuthenticationConfig.AuthTimeout * 1000;
                request.Credentials = credentials;
                response = (HttpWebResponse)request.GetResponse();
                // Any status other than OK is a failure; the response is closed in finally whether
                // the check passes or throws.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new NetworkAuthentificationException(response.StatusDescription);
                }
                else
                {
                    ObvezaLog.Print(LogMsgTypes.Debug, "NetAuth", Properties.Resources.trnsLogHTTPAuthSuccess);
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }
    }

    public static class NetAuth
    {
        /// <summary>
        /// Passed to each PlainAuthentication when it is constructed, so it has to be set before
        /// Authenticate is called.
        /// </summary>
        public static PlainAuthentication.LoginExceptionsPerformer TelnetLoginExceptionsPerformer { get; set; }

        public static void Authenticate(NetworkAuthenticationConfig authentication_parameters)
        {
            NetworkAuthentication authentication = null;
            switch (authentication_parameters.AuthProtocol)
            {
                case AuthProtocol.Telnet:
                    authentication = new PlainAuthentication(authentication_parameters, TelnetLoginExceptionsPerformer);
                    break;
                case AuthProtocol.HTTP:
                    authentication = new WebAuthentication(authentication_parameters);
                    break;
                // Any other protocol leaves authentication null, so nothing is checked and no
                // error is raised.
                default:
                    break;
            }
            if (authentication != null)
                authentication.Authenticate();
        }
    }
}
