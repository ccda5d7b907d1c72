/*
 * Receives SVK messages over HTTP for the buffered receiver base class by delegating listing,
 * reading and deleting to an IReader. Each operation runs inside the base class's doQuery under an
 * "http.*" tag, and browse and Delete log what they got. A reader is either built from the gate's
 * SVK parameters or passed in by the caller.
 */
using System;
using System.Collections.Generic;

using obveza.Logs;
using obveza.Transport.SvkMqInteraction;

namespace obveza.Transport
{
    public sealed class BufferedSvkHttpInput : ABufferedSvkMessageReceiver
    {
        private readonly IReader _reader;

        public override string UriSource
        {
            get
            {
                return _reader.UriSource;
            }
        }

        public BufferedSvkHttpInput(string uri, GateParameters gate_parameters)
            : base(uri, gate_parameters)
        {
            // gatePrm is the base-class field filled from gate_parameters, so it has to be used
            // only after the base constructor has run.
            _reader = new SvkHttpReader(uri, gatePrm.SvkParameters, null);
        }

        /// <summary>
        /// Lets the caller supply its own reader instead of one built from the configuration.
        /// </summary>
        public BufferedSvkHttpInput(string uri, GateParameters gate_parameters, SvkHttpReader reader)
            : base(uri, gate_parameters)
        {
            _reader = reader;
        }

        public override List<SourceItem> browse()
        {
            // Starts empty so that a null from BrowseAll leaves an empty list, and the log line
            // and the caller still get a usable count of zero.
            List<SourceItem> received_items = new List<SourceItem>();
            doQuery("http.browse", () =>
            {
                List<SourceItem> result;
                if ((result = _reader.BrowseAll()) != null)
                {
                    received_items = result;
                }
            });
            ObvezaLog.Print(LogMsgTypes.Debug, gateName + " - " + "http.browse", String.Format("Получен список из {0} сообщений", received_items.Count));
            return received_items;
        }

        public override GetMessageDataResult getData(SourceItem item)
        {
            GetMessageDataResult result = new GetMessageDataResult();
            // Data is set to an empty array before reading, so the item never carries null data
            // even when Read fills nothing.
            item.Data = new byte[0];
            doQuery("http.getData", () =>
            {
                _reader.Read(item, result);
                // Marked only after Read returns without throwing, so DataRead tells the caller
                // whether the read completed.
                result.DataRead = true;
            });
            return result;
        }

        public override void Delete(SourceItem item)
        {
            // Stays false unless the reader reports success, and the log line shows the outcome in
            // either case.
            bool result = false;
            doQuery("http.delete", () =>
            {
                result = _reader.Delete(item);
            });
            ObvezaLog.Print(LogMsgTypes.Debug, gateName + " - " + "http.delete", String.Format("Удаление сообщения с id {0} на сервере {1}", item.Id, (result ? "выполнено" : "не выполнено")));
        }
    }
}
