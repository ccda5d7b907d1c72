/*
 * Base classes that connect each gate to the SVK server through the shared transport interfaces.
 * ASvkSource logs and swallows failures in doQuery, and runs GetNextItem on the thread pool for
 * the async form. ASvkMessageReceiver asks its IReader for the first message on every call.
 * ABufferedSvkMessageReceiver lists once and hands items out from a queue until it is empty or
 * performAgain clears it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using obveza.Logs;
using obveza.Transport.ResultTypes;

namespace obveza.Transport.SvkMqInteraction
{
    /// <summary>A gate's channel to the SVK server; UriSource is the server's address.</summary>
    public abstract class ASvkSource : ASource
    {
        protected readonly GateParameters gatePrm;

        protected ASvkSource(string uri, GateParameters gate_parameters) : base(uri)
        {
            gatePrm = gate_parameters;
        }

        /// <summary>
        /// Null when no gate parameters were given; log lines then start with " - ".
        /// </summary>
        protected string gateName => gatePrm?.Name;

        /// <summary>Runs the body; a failure is logged under "gate - action" and its text returned (empty on success).</summary>
        protected string doQuery(string action, Action body)
        {
            try
            {
                // Every exception type is caught and only its message goes back to the caller.
                body();
                return string.Empty;
            }
            catch (Exception e)
            {
                ObvezaLog.Print(LogMsgTypes.Error, gateName + " - " + action, e.Message);
                return e.Message;
            }
        }

        /// <summary>Closes the kept-alive connections to the server.</summary>
        public override void Close()
        {
            // Closes the pooled HTTP connections of this host's service point; null names the
            // default connection group.
            ServicePointManager.FindServicePoint(new Uri(UriSource)).CloseConnectionGroup(null);
        }

        protected static Task<ReceiveMessageResult> NextItemAsync(IMessageReceiver receiver)
        {
            return Task.Run(() =>
            {
                // The out result carries DataRead and the time, which are copied into the async
                // result.
                var item = receiver.GetNextItem(out var read);
                return new ReceiveMessageResult(item) { DataRead = read.DataRead, TimeOfOperation = read.TimeOfOperation };
            });
        }
    }

    /// <summary>Takes the messages one by one through the reader; null when there is none.</summary>
    public abstract class ASvkMessageReceiver : ASvkSource, IMessageReceiver
    {
        protected ASvkMessageReceiver(string uri, GateParameters gate_parameters, IReader reader) : base(uri, gate_parameters)
        {
            Reader = reader;
        }

        protected IReader Reader { get; }

        protected abstract string ProtocolName { get; }

        /// <summary>
        /// Reports the reader's address, not the one passed to the base constructor.
        /// </summary>
        public override string UriSource => Reader.UriSource;

        public SourceItem GetNextItem(out GetMessageDataResult result)
        {
            var read = new GetMessageDataResult();
            SourceItem item = null;
            // A failure in the reader is logged and leaves item null, so an error looks the same
            // as an empty queue.
            doQuery(ProtocolName + ".get", () => item = Reader.ReadFirst(read));
            // DataRead follows the item alone; for an empty message ReadFirst has already deleted
            // it and returned null.
            read.DataRead = item != null;
            result = read;
            return item;
        }

        public Task<ReceiveMessageResult> GetNextItemAsync()
        {
            return NextItemAsync(this);
        }

        public abstract void Delete(SourceItem item);
    }

    /// <summary>Lists the server's messages once, then hands them out one by one with their data.</summary>
    public abstract class ABufferedSvkMessageReceiver : ASvkSource, IBufferedMessageReceiver
    {
        private readonly Queue<SourceItem> _listed = new Queue<SourceItem>();

        protected ABufferedSvkMessageReceiver(string uri, GateParameters gate_parameters) : base(uri, gate_parameters)
        {
        }

        public abstract List<SourceItem> browse();

        public abstract GetMessageDataResult getData(SourceItem item);

        public abstract void Delete(SourceItem item);

        /// <summary>Drops what is left of the list, so the next item comes from a new listing.</summary>
        public void performAgain()
        {
            // The next GetNextItem lists the server again, which picks up new messages and drops
            // the ones not yet taken.
            _listed.Clear();
        }

        public SourceItem GetNextItem(out GetMessageDataResult result)
        {
            // Listing happens only when the queue is empty, and exceptions from browse propagate.
            if (_listed.Count == 0)
                browse().ForEach(_listed.Enqueue);
            // With an empty listing the result is new, with DataRead false and zero time.
            if (_listed.Count == 0)
            {
                result = new GetMessageDataResult();
                return null;
            }
            var item = _listed.Dequeue();
            // The item is already out of the queue here; if getData throws, the item comes back
            // only through a later listing that still contains it.
            result = getData(item);
            return item;
        }

        public Task<ReceiveMessageResult> GetNextItemAsync()
        {
            return NextItemAsync(this);
        }
    }

    public abstract class ASvkMessageSender : ASvkSource, IMessageSender
    {
        protected ASvkMessageSender(string uri, GateParameters gate_parameters) : base(uri, gate_parameters)
        {
        }

        public abstract ASendResult Put(AOutcomingMessage item);

        public ASendResult Put(string filename, byte[] data)
        {
            return Put(new OutcomingMessage { Filename = filename, Data = data });
        }

        public ASendResult Put(string filename, string sourceFilename)
        {
            // The path goes in Id with DataInFile set, and the subclass's Put must read the file.
            return Put(new OutcomingMessage { Filename = filename, Id = sourceFilename, DataInFile = true });
        }
    }
}
