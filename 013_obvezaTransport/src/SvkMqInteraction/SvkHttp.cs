/*
 * HTTP client for the SVK message store. SvkHttp turns the svk-http address into http, builds
 * per-message URIs and sends one request through the request maker. SvkHttpReader lists messages
 * from the XML index, downloads and deletes them by id, and ReadFirst combines these to take the
 * first message. SvkHttpWriter PUTs a message's bytes with format, filename and envelope headers
 * and records the id the server returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace obveza.Transport.SvkMqInteraction
{
    /// <summary>
    /// The SVK server over HTTP, at "svk-http://host[:port]/path" (read as http://): GET path lists the messages
    /// (&lt;messages&gt;&lt;message id= format= name=/&gt;...), GET path/id gives one message's data, DELETE path/id
    /// removes it, PUT path stores a message (headers X-Format, X-Filename, envelope X-To, X-From, X-Priority,
    /// X-Ack-Request) and answers its id.
    /// </summary>
    internal static class SvkHttp
    {
        private const string Scheme = "svk-http://";

        public static Uri ToHttp(string uri)
        {
            string address = uri.StartsWith(Scheme) ? uri.Substring(Scheme.Length) : uri;
            return new Uri(address.Contains("://") ? address : "http://" + address);
        }

        public static Uri MessageUri(Uri uri, string id)
        {
            return new Uri(uri.ToString().TrimEnd('/') + "/" + Uri.EscapeDataString(id));
        }

        public static IHttpWebResponse Send(AWebRequestMaker maker, string method, Uri uri, byte[] body = null, Action<WebHeaderCollection> headers = null)
        {
            var request = maker.createRequest(uri);
            request.HttpRequest.Method = method;
            // Headers are set before the body is written, because a request's headers,
            // ContentLength among them, cannot change once its stream is open.
            headers?.Invoke(request.HttpRequest.Headers);
            if (body != null)
            {
                request.HttpRequest.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            // The caller owns the response and disposes it; Delete expects a 404 to arrive as a
            // WebException.
            return request.GetResponse();
        }
    }

    public class SvkHttpReader : IReader
    {
        private readonly Uri _uri;
        private readonly AWebRequestMaker _requestMaker;

        public SvkHttpReader(string uri, SvkConfig svkConfig, AWebRequestMaker requestMaker)
        {
            _uri = SvkHttp.ToHttp(uri);
            // Without an injected maker, one is built from the SVK configuration.
            _requestMaker = requestMaker ?? new WebRequestMaker(svkConfig, null);
        }

        public string UriSource => _uri.ToString();

        public List<SourceItem> BrowseAll()
        {
            using (var response = SvkHttp.Send(_requestMaker, "GET", _uri))
            {
                // Each message child of the root becomes an item with Id, Format and Filename, and
                // a missing attribute gives null. Data stays unset until Read.
                return XDocument.Load(response.getResponseStream()).Root.Elements("message")
                    .Select(m => new SourceItem { Id = (string)m.Attribute("id"), Format = (string)m.Attribute("format"), Filename = (string)m.Attribute("name") })
                    .ToList();
            }
        }

        public bool Read(SourceItem item, GetMessageDataResult result)
        {
            var sw = Stopwatch.StartNew();
            using (var response = SvkHttp.Send(_requestMaker, "GET", SvkHttp.MessageUri(_uri, item.Id)))
            using (var data = new MemoryStream())
            {
                response.getResponseStream().CopyTo(data);
                item.Data = data.ToArray();
            }
            result.TimeOfOperation = sw.Elapsed;
            // An empty body counts as no data, and ReadFirst then deletes the message.
            return item.Data.Length != 0;
        }

        /// <summary>False when the server no longer has the message.</summary>
        public bool Delete(SourceItem item)
        {
            try
            {
                SvkHttp.Send(_requestMaker, "DELETE", SvkHttp.MessageUri(_uri, item.Id)).Dispose();
                return true;
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        /// <summary>The first message with its data; null when there is none. An empty message is deleted.</summary>
        public SourceItem ReadFirst(GetMessageDataResult result)
        {
            // The whole list is fetched just to take its first entry in the server's order.
            var item = BrowseAll().FirstOrDefault();
            if (item == null || Read(item, result))
                return item;
            // The result of Delete is ignored, so a message that is already gone is no problem
            // here.
            Delete(item);
            return null;
        }
    }

    public class SvkHttpWriter : ISvkWriter
    {
        private readonly Uri _uri;
        private readonly AWebRequestMaker _requestMaker;

        public SvkHttpWriter(string uri, SvkConfig svkConfig, AWebRequestMaker requestMaker)
        {
            _uri = SvkHttp.ToHttp(uri);
            _requestMaker = requestMaker ?? new WebRequestMaker(svkConfig, null);
        }

        public string UriSource => _uri.ToString();

        /// <summary>Stores the message on the server; the result gets the server's id, the size and the time.</summary>
        public bool write(AOutcomingMessage item, SvkSendResult result)
        {
            var sw = Stopwatch.StartNew();
            using (var response = SvkHttp.Send(_requestMaker, "PUT", _uri, item.Data, headers =>
            {
                headers["X-Format"] = item.Format;
                // The filename is escaped so that non-ASCII names fit into a header; null becomes
                // empty.
                headers["X-Filename"] = Uri.EscapeDataString(item.Filename ?? "");
                // Envelope headers are sent only with an InfoToSvkMessage; other messages carry
                // just format and filename.
                if (item is InfoToSvkMessage info)
                {
                    headers["X-To"] = info.AddrTo;
                    headers["X-From"] = info.AddrFrom;
                    headers["X-Priority"] = info.Priority;
                    headers["X-Ack-Request"] = info.AckRequest.ToString();
                }
            }))
            using (var reader = new StreamReader(response.getResponseStream()))
            {
                // The whole response body, untrimmed, is taken as the id.
                result.Id = reader.ReadToEnd();
            }
            // Reads item.Data directly, so the bytes must be held in the message itself, not in a
            // file named by Id.
            result.Length = item.Data.Length;
            result.TimeOfOperation = sw.Elapsed;
            return true;
        }
    }
}
