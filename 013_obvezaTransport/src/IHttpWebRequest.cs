/*
 * Wrappers around HttpWebRequest and HttpWebResponse. They expose the underlying objects, the
 * request stream, and the response status, headers, length and body stream.
 */
using System;
using System.IO;
using System.Net;

namespace obveza.Transport
{
    public interface IHttpWebRequest
    {
        HttpWebRequest HttpRequest { get; }
        IHttpWebResponse GetResponse();

        Stream GetRequestStream();
    }

    public interface IHttpWebResponse : IDisposable
    {
        HttpWebResponse HttpResponse { get; }
        HttpStatusCode StatusCode { get; }
        WebHeaderCollection Headers { get; }
        long ContentLength { get; }
        Stream getResponseStream();
    }

}
