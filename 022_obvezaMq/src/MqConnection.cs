/*
 * Describes message-queue connections and messages without itself talking to a queue manager.
 * MqConnectionParameters and MqParameters hold endpoint settings, and MqParameters parses them
 * from a URI string. MqMessage and MqMessageHeader carry a payload with its id, format and length.
 * MqResult and MqException report completion and reason codes. IMqConnection names the operations
 * a connection offers, and AMqConnector creates or replaces one through its ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace obveza.Mq
{
    public enum MqConnectionType
    {
        SelfSigned,
        Point_to_Point
    }

    /// <summary>Where and how a queue manager is reached; Login and Password are kept encrypted.</summary>
    public class MqConnectionParameters
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string ChannelName { get; set; }
        public string QueueManager { get; set; }
        public string ReplyQueueManager { get; set; }
        public string ReplyQueue { get; set; }
        public string InputQueue { get; set; }
        public string OutputQueue { get; set; }
        public int ReportType { get; set; }
        public MqConnectionType ConnectionType { get; set; }
        public bool IsAuthenticationEnabled { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Uses InputQueue when set, else OutputQueue; for example, host mq1, port 1414, manager
        /// QM1, no input queue and output OUT give mq1(1414)/QM1/OUT.
        /// </summary>
        public string ConnectionName => string.Format("{0}({1})/{2}/{3}", Host, Port, QueueManager, InputQueue ?? OutputQueue);
    }

    /// <summary>svk-mq://host[:port]/channel/qm/queue[/qmReply/queueReply]; the port is 1414 unless given.</summary>
    public class MqParameters
    {
        public const int DefaultPort = 1414;

        public MqParameters(string uri)
        {
            int start = uri.IndexOf("://", StringComparison.Ordinal);
            string[] parts = uri.Substring(start < 0 ? 0 : start + 3).Split('/');
            string[] hostPort = parts[0].Split(':');
            Host = hostPort[0];
            // An empty port, as in h:/CH, gives 1414, while a non-numeric one makes int.Parse
            // throw FormatException.
            Port = hostPort.Length > 1 && hostPort[1].Length > 0 ? int.Parse(hostPort[1]) : DefaultPort;
            Channel = Part(parts, 1);
            QM = Part(parts, 2);
            Queue = Part(parts, 3);
            QMReply = Part(parts, 4);
            QueueReply = Part(parts, 5);
        }

        private static string Part(string[] parts, int index)
        {
            // Absent trailing segments become null, while an empty segment between two slashes
            // stays an empty string.
            return index < parts.Length ? parts[index] : null;
        }

        public string Host { get; }
        public int Port { get; }
        public string Channel { get; }
        public string QM { get; }
        public string Queue { get; }
        public string QMReply { get; }
        public string QueueReply { get; }
    }

    public class MqMessageHeader
    {
        public MqMessageHeader(byte[] msgId, string format, int dataLength)
        {
            MessageId = msgId;
            Format = format;
            DataLength = dataLength;
        }

        public byte[] MessageId { get; }
        public string Format { get; }
        public int DataLength { get; }
    }

    public class MqMessage
    {
        public MqMessage(byte[] id, string format, byte[] data)
        {
            Id = id;
            Format = format;
            Data = data;
        }

        /// <summary>
        /// Leaves Id null, for a message built from a format and data only.
        /// </summary>
        public MqMessage(string format, byte[] data) : this(null, format, data)
        {
        }

        public byte[] Id { get; }
        public string Format { get; }
        public byte[] Data { get; }

        public MqMessageHeader getHeader()
        {
            // DataLength is read from Data, so Data must not be null here.
            return new MqMessageHeader(Id, Format, Data.Length);
        }

        /// <summary>Upper-case hex, two digits a byte.</summary>
        public static string GetIdHexString(byte[] id)
        {
            // For example, bytes 0x0A and 0xFF give 0AFF, and an empty id gives an empty string.
            return string.Concat(id.Select(b => b.ToString("X2")));
        }
    }

    public class MqResult
    {
        public MqResult(int completionCode, int reasonCode)
        {
            CompletionCode = completionCode;
            ReasonCode = reasonCode;
        }

        public int CompletionCode { get; }
        public int ReasonCode { get; }
    }

    public class MqException : Exception
    {
        public MqException(string message) : base(message)
        {
        }

        public MqException(string message, MqResult result) : base(message)
        {
            Result = result;
        }

        /// <summary>Null when the failure came with no MQ codes.</summary>
        public MqResult Result { get; }
    }

    public interface IMqConnection : IDisposable
    {
        bool Connected { get; }
        List<MqMessageHeader> getMessages();
        MqMessage getFirstMessage();
        MqMessage getMessage(MqMessageHeader header);
        string putMessage(string format, byte[] data);
        void deleteMessage(MqMessageHeader header);
    }

    /// <summary>Makes the connection when there is none or it has dropped.</summary>
    public abstract class AMqConnector
    {
        /// <summary>
        /// The connection is passed by ref so an implementation can put a newly made connection
        /// into the caller's variable.
        /// </summary>
        public abstract void makeConnection(MqConnectionParameters parameters, ref IMqConnection connection);
    }
}
