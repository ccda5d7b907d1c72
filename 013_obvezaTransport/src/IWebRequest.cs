/*
 * Web request that executes to a response; the write variant also exposes a request stream.
 */
using System.IO;

namespace obveza.Transport
{
    public interface IWebRequest
    {
        IHttpWebResponse execute();
    }

    public interface IWriteWebRequest : IWebRequest
    {
        Stream getRequestStream();
    }
}
