/*
 * Sends SVK messages over HTTP by passing each message and a fresh SvkSendResult to an ISvkWriter
 * inside the base class's doQuery. The writer is either built from the gate's SVK parameters or
 * supplied by the caller.
 */
using System.IO;
using obveza.Transport.SvkMqInteraction;

namespace obveza.Transport
{
    public sealed class SvkHttpOutput : ASvkMessageSender
    {
        private readonly ISvkWriter _writer;

        public override string UriSource
        {
            get
            {
                return _writer.UriSource;
            }
        }

        public SvkHttpOutput(string uri, GateParameters gate_parameters)
            : base(uri, gate_parameters)
        {
            _writer = new SvkHttpWriter(uri, gatePrm.SvkParameters, null);
        }

        public SvkHttpOutput(string uri, GateParameters gate_parameters, SvkHttpWriter writer)
            : base(uri, gate_parameters)
        {
            _writer = writer;
        }

        public override ASendResult Put(AOutcomingMessage item)
        {
            var result = new SvkSendResult();
            if (item.DataInFile)
            {
                // For file-backed messages Id holds the file path, and the whole file is read into
                // Data before sending.
                item.Data = File.ReadAllBytes(item.Id);
            }
            // The text returned by doQuery goes into Msg; Processed becomes true only when write
            // returns without throwing.
            result.Msg = doQuery("http.put", () =>
            {
                _writer.write(item, result);
                result.Processed = true;
            });
            return result;
        }
    }
}
