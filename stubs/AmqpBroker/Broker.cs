// Stand-in for the AMQP 1.0 broker of the CAS channel: AMQPNetLite's ContainerHost on 127.0.0.1 with SASL PLAIN for
// one user. Any address a link attaches to is a queue kept in memory; a message goes back to its queue unless the
// receiver accepts it, also when the receiving link closes first.
// Run: AmqpBroker.exe PORT USER PASSWORD
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;
using Amqp.Listener;

namespace AmqpBroker
{
    public sealed class Broker : ILinkProcessor, IDisposable
    {
        private readonly ContainerHost _host;
        private readonly ConcurrentDictionary<string, BrokerQueue> _queues = new ConcurrentDictionary<string, BrokerQueue>();

        public Broker(int port, string user, string password)
        {
            _host = new ContainerHost(new Address("127.0.0.1", port, user, password, "/", "amqp"));
            _host.RegisterLinkProcessor(this);
            _host.Open();
        }

        public void Process(AttachContext attachContext)
        {
            var link = attachContext.Link;
            bool toClient = attachContext.Attach.Role;
            string address = toClient ? ((Source)attachContext.Attach.Source).Address : ((Target)attachContext.Attach.Target).Address;
            var queue = _queues.GetOrAdd(address ?? "", name => new BrokerQueue());
            if (toClient)
            {
                link.AddClosedCallback((sender, error) => queue.Release(link));
                attachContext.Complete(new SourceLinkEndpoint(queue, link), 0);
            }
            else
            {
                attachContext.Complete(new TargetLinkEndpoint(queue, link), queue.Credit);
            }
        }

        public void Dispose()
        {
            _host.Close();
        }

        private static void Main(string[] args)
        {
            using (new Broker(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine("AMQP broker on 127.0.0.1:" + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    internal sealed class BrokerQueue : IMessageProcessor, IMessageSource
    {
        private readonly ConcurrentQueue<byte[]> _messages = new ConcurrentQueue<byte[]>();
        private readonly SemaphoreSlim _count = new SemaphoreSlim(0);
        private readonly ConcurrentDictionary<ReceiveContext, byte[]> _unsettled = new ConcurrentDictionary<ReceiveContext, byte[]>();

        public int Credit => 100;

        public void Process(MessageContext messageContext)
        {
            var buffer = messageContext.Message.Encode();
            var bytes = new byte[buffer.Length];
            Array.Copy(buffer.Buffer, buffer.Offset, bytes, 0, bytes.Length);
            Enqueue(bytes);
            messageContext.Complete();
        }

        public async Task<ReceiveContext> GetMessageAsync(ListenerLink link)
        {
            if (!await _count.WaitAsync(500) || !_messages.TryDequeue(out var bytes))
                return null;
            var context = new ReceiveContext(link, Message.Decode(new ByteBuffer(bytes, 0, bytes.Length, bytes.Length)));
            _unsettled[context] = bytes;
            return context;
        }

        public void DisposeMessage(ReceiveContext receiveContext, DispositionContext dispositionContext)
        {
            if (_unsettled.TryRemove(receiveContext, out var bytes) && !(dispositionContext.DeliveryState is Accepted))
                Enqueue(bytes);
            dispositionContext.Complete();
        }

        public void Release(ListenerLink link)
        {
            foreach (var context in _unsettled.Keys)
            {
                if (context.Link == link && _unsettled.TryRemove(context, out var bytes))
                    Enqueue(bytes);
            }
        }

        private void Enqueue(byte[] bytes)
        {
            _messages.Enqueue(bytes);
            _count.Release();
        }
    }
}
