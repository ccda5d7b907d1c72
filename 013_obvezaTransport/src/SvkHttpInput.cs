/*
 * Receives SVK messages over HTTP, giving the receiver base class an SvkHttpReader and the
 * protocol name "http". Delete is overridden so that removing a message on the server is logged
 * with its outcome.
 */
using System;

using obveza.Logs;
using obveza.Transport.SvkMqInteraction;

namespace obveza.Transport
{
    public sealed class SvkHttpInput : ASvkMessageReceiver
    {
        protected override string ProtocolName
        {
            get
            {
                return "http";
            }
        }

        public SvkHttpInput(string uri, GateParameters gate_parameters)
            : base(uri, gate_parameters, gate_parameters == null ? null : new SvkHttpReader(uri, gate_parameters.SvkParameters, null))
        {
        }

        public SvkHttpInput(string uri, GateParameters gate_parameters, SvkHttpReader reader)
            : base(uri, gate_parameters, reader)
        {
        }

        public override void Delete(SourceItem item)
        {
            bool result = false;
            doQuery("http.delete", () =>
            {
                // result stays false unless the reader reports a successful delete; the log line
                // shows either outcome.
                result = Reader.Delete(item);
            });
            ObvezaLog.Print(LogMsgTypes.Debug, gateName + " - " + "http.delete", String.Format("Удаление сообщения с id {0} на сервере {1}", item.Id, (result ? "выполнено" : "не выполнено")));
        }
    }
}
