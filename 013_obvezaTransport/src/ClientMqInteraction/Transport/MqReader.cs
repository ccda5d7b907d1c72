/*
 * Reads messages from an MQ input queue through MqTransport's connection helper, which serializes
 * calls and reconnects as needed. BrowseAll lists message headers without data, and Read fetches
 * one message's data by its header. ReadFirst takes the first message, and Delete removes one
 * message by its header. Read and ReadFirst treat a message with empty data as unusable: they
 * delete it and report no result.
 */
using System.Collections.Generic;
using System.Diagnostics;
using obveza.Crypto;
using obveza.Logs;
using obveza.Mq;
using obveza.Transport.ResultTypes;

namespace obveza.Transport.ClientMqInteraction.Transport
{
    public class MqReader : MqTransport, IReader
    {
        public MqReader(string uri) : base(uri)
        {
            Connector = new MqConnector();
            // The URI's queue becomes the input queue; MqTransport leaves both queues null.
            ConnectionParameters.InputQueue = UriParameters.Queue;
        }

        public List<SourceItem> BrowseAll()
        {
            var messages = new List<SourceItem>();
            callMethodWithConnection(() =>
            {
                try
                {
                    Connection.getMessages().ForEach(header =>
                    {
                        // Items carry only the header, with Format trimmed; Read later fetches the
                        // data using that header.
                        var item = new SourceItem(header.MessageId, header.Format.Trim(), header);
                        messages.Add(item);
                    });
                }
                catch (MqException ex) when (ex.Result.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    ObvezaLog.Print(LogMsgTypes.Info, "Прием ЭС", "В менеджере очередей отсутствуют сообщения");
                }
            });
            return messages;
        }

        public bool Read(SourceItem item, GetMessageDataResult result)
        {
            var sw = Stopwatch.StartNew();

            MqMessage message = null;
            var messageHeader = (MqMessageHeader) item.Object;

            callMethodWithConnection(() =>
            {
                message = Connection.getMessage(messageHeader);
            });
            // message is set inside the lambda; if getMessage throws, the exception leaves Read
            // before this check.
            if (message.Data.Length != 0)
            {
                item.Data = message.Data;

                result.TimeOfOperation = sw.Elapsed;
                return true;
            }

            // An empty message is deleted in a second connected call, and Read returns false
            // without setting TimeOfOperation.
            callMethodWithConnection(() =>
            {
                Connection.deleteMessage(messageHeader);
            });
            return false;
        }

        public bool Delete(SourceItem item)
        {
            try
            {
                callMethodWithConnection(() =>
                {
                    Connection.deleteMessage((MqMessageHeader) item.Object);
                });
                return true;
            }
            catch (MqException e)
            {
                ObvezaLog.Print(LogMsgTypes.Err, "Delete", e.Message);
                return false;
            }
        }

        public SourceItem ReadFirst(GetMessageDataResult result)
        {
            MqMessage message = null;
            var sw = Stopwatch.StartNew();
            callMethodWithConnection(() =>
            {
                message = Connection.getFirstMessage();
            });
            // Null here means no message; the caller also gets null after an empty message is
            // discarded.
            if (message == null)
            {
                return null;
            }

            if (message.Data.Length != 0)
            {
                var item = new SourceItem(message.Id, message.Format.Trim(), message.getHeader())
                {
                    Data = message.Data
                };

                result.TimeOfOperation = sw.Elapsed;
                return item;
            }

            callMethodWithConnection(() =>
            {
                Connection.deleteMessage(message.getHeader());
            });

            return null;
        }
    }
}
