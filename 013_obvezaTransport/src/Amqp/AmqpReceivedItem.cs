/*
 * Received item that keeps the raw AMQP message, so it can be accepted later and then disposed.
 */
using System;
using Amqp;

namespace obveza.Transport.Amqp
{
    public sealed class AmqpReceivedItem : SourceItem, IDisposable
    {
        public Message Message { get; set; }

        public void Dispose()
        {
            Message?.Dispose();
        }
    }
}
