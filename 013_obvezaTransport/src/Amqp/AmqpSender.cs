/*
 * Sends outgoing messages through an IAmqpWriter. It first turns each message into bytes with
 * DataParsers.GetBytesData and then applies the optional preparer, so the preparer always works on
 * the converted Data.
 */
using System;
using obveza.Transport.Helpers;

namespace obveza.Transport.Amqp
{
    public sealed class AmqpSender : AMessageSender
    {
        private readonly IAmqpWriter _writer;

        private readonly Action<AOutcomingMessage> _dataPreparer;

        public AmqpSender(string uri, IAmqpWriter writer, Action<AOutcomingMessage> dataPreparer) : base(uri)
        {
            _writer = writer;
            _dataPreparer = dataPreparer;
        }

        public override void Close()
        {
            _writer.Close();
        }

        public override ASendResult Put(AOutcomingMessage item)
        {
            item.Data = DataParsers.GetBytesData(item);
            _dataPreparer?.Invoke(item);

            return _writer.Write(item);
        }
    }
}
