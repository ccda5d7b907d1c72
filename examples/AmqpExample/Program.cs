// Example: send, receive, delete and connection check through obveza.Transport.Amqp against an AMQP broker,
// for instance the local stand-in:  mono out/Bin/AmqpBroker.exe 5672 guest guest
// Run: mono out/Bin/AmqpExample.exe [host:port] [user] [password]
using System;
using System.Text;
using System.Threading;
using obveza.Crypto;
using obveza.Tools;
using obveza.Transport;
using obveza.Transport.Amqp;

namespace AmqpExample
{
    internal static class Program
    {
        /// <summary>
        /// Writes each text it is given straight to standard output, adding no line break of its
        /// own.
        /// </summary>
        private class ConsoleAlert : IAlert
        {
            public void AddMessageText(string text) => Console.Write(text);
        }

        private static int Main(string[] args)
        {
            string authority = args.Length > 0 ? args[0] : "127.0.0.1:5672";
            string userName = args.Length > 1 ? args[1] : "guest", password = args.Length > 2 ? args[2] : "guest";
            // The factory calls below take the credentials as wrappers around a delegate rather
            // than as strings, so each lambda captures the local value.
            var user = new GetPropertyWrapper(() => userName);
            var pwd = new GetPropertyWrapper(() => password);

            // Wait() blocks until the check has finished. Its result is not examined, and the
            // example goes on to Run whatever the check wrote to the console.
            AmqpFactory.CheckConnection(authority, false, userName, password, new ConsoleAlert(), CancellationToken.None).Wait();

            try
            {
                // Run's result becomes the process exit code: 0 when the message came back and was
                // deleted, 1 when nothing arrived.
                return Run(authority, user, pwd);
            }
            catch (ObvezaException e)
            {
                // The broker cannot be reached or refused the login: the check above has said why.
                Console.Error.WriteLine(e.Message);
                return 2;
            }
        }

        /// <summary>
        /// Puts one message on the queue "example", then reads it back through a separate receiver,
        /// deletes it and reads once more; each endpoint is closed when it is done.
        /// </summary>
        private static int Run(string authority, GetPropertyWrapper user, GetPropertyWrapper pwd)
        {
            var sender = AmqpFactory.CreateMessageSender(authority, "example", false, false, user, pwd);
            Console.WriteLine("sent: " + sender.Put("hello.txt", Encoding.UTF8.GetBytes("hello")).Processed);
            sender.Close();

            var receiver = AmqpFactory.CreateMessageReceiver(authority, "example", false, false, user, pwd);
            GetMessageDataResult result = null;
            SourceItem item = null;
            // Polls at most ten times and stops at the first read that reports data. While result
            // is still null, result?.DataRead != true holds, so the first pass always runs; if the
            // third read finds data, the loop ends after i = 2 with item holding that message.
            for (int i = 0; i < 10 && result?.DataRead != true; i++)
                item = receiver.GetNextItem(out result);
            // result cannot be null here because the loop body always runs at least once; after
            // ten empty reads DataRead is false and the exit code is 1.
            if (!result.DataRead)
            {
                Console.WriteLine("nothing received");
                return 1;
            }
            // The data is decoded as UTF-8, the encoding used for the put, so "hello" comes back
            // as written.
            Console.WriteLine("received " + item.Filename + ": " + Encoding.UTF8.GetString(item.Data));
            receiver.Delete(item);
            // A single further read decides the answer, and the item it returns is discarded. If
            // the queue held only this message, the read after Delete finds no data.
            receiver.GetNextItem(out result);
            Console.WriteLine("after delete the queue is " + (result.DataRead ? "not empty" : "empty"));
            receiver.Close();
            return 0;
        }
    }
}
