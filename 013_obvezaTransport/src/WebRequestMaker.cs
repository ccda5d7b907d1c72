/*
 * Adapts the framework's HttpWebRequest and HttpWebResponse to the IHttpWebRequest and
 * IHttpWebResponse interfaces. createRequest wraps a request that the base class receives already
 * built, and the request wrapper's GetResponse in turn hands back the response in its own wrapper.
 */
using System;
using System.IO;
using System.Net;

namespace obveza.Transport
{
    public class WebRequestMaker : AWebRequestMaker
    {
        public WebRequestMaker(SvkConfig svkConfig, CredentialCache credentials) : base(svkConfig, credentials)
        {
        }

        protected override IHttpWebRequest createRequest(HttpWebRequest request)
        {
            return new HttpWebRequestWrapper(request);
        }

        private class HttpWebRequestWrapper : IHttpWebRequest
        {
            public HttpWebRequestWrapper(HttpWebRequest request)
            {
                HttpRequest = request;
            }

            public HttpWebRequest HttpRequest { get; }

            public IHttpWebResponse GetResponse()
            {
                // The cast holds for HTTP and HTTPS requests. HttpWebRequest.GetResponse throws
                // WebException for error statuses such as 404, so such statuses surface as that
                // exception and not through StatusCode.
                return new HttpWebResponseWrapper((HttpWebResponse)HttpRequest.GetResponse());
            }

            public Stream GetRequestStream()
            {
                return HttpRequest.GetRequestStream();
            }
        }

        private class HttpWebResponseWrapper : IHttpWebResponse
        {
            public HttpWebResponseWrapper(HttpWebResponse response)
            {
                HttpResponse = response;
            }

            public HttpWebResponse HttpResponse { get; }
            public HttpStatusCode StatusCode => HttpResponse.StatusCode;
            public WebHeaderCollection Headers => HttpResponse.Headers;
            public long ContentLength => HttpResponse.ContentLength;

            public Stream getResponseStream()
            {
                return HttpResponse.GetResponseStream();
            }

            /// <summary>
            /// Closing the response also closes any stream got from getResponseStream, so read the
            /// body before disposing.
            /// </summary>
            public void Dispose()
            {
                HttpResponse.Close();
            }
        }
    }
}
