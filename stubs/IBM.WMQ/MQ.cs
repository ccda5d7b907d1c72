// Stand-in for IBM MQ's .NET client (amqmdnet.dll, namespace IBM.WMQ): only the members the workstation calls.
// No queue manager is reached: each queue is an ordered store on disk, a folder <root>/<QM>/<queue> with one file
// per message, so a peer process can put and get. <root> is $MQ_STUB_ROOT, else <temp>/mq. A queue manager exists
// when its folder does; queues are made on first use. Credentials are not checked.
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace IBM.WMQ
{
    public static class MQC
    {
        public const string USER_ID_PROPERTY = "userID";
        public const string PASSWORD_PROPERTY = "password";
        public const int MQOO_INPUT_AS_Q_DEF = 1;
        public const int MQOO_INPUT_SHARED = 2;
        public const int MQOO_BROWSE = 8;
        public const int MQOO_OUTPUT = 16;
        public const int MQOO_INQUIRE = 32;
        public const int MQGMO_NO_WAIT = 0;
        public const int MQGMO_BROWSE_FIRST = 0x10;
        public const int MQGMO_BROWSE_NEXT = 0x20;
        public const int MQGMO_ACCEPT_TRUNCATED_MSG = 0x40;
        public const int MQCC_FAILED = 2;
        public const int MQRC_NO_MSG_AVAILABLE = 2033;
        public const int MQRC_Q_MGR_NAME_ERROR = 2058;
        public const int MQRC_HCONN_ERROR = 2018;
        public const int MQMD_VERSION_2 = 2;
        public const int MQEI_UNLIMITED = -1;
        public const int MQENC_INTEGER_REVERSED = 2;
        public const int MQENC_DECIMAL_REVERSED = 0x20;
        public const int MQENC_FLOAT_IEEE_REVERSED = 0x200;
        public const int MQMF_SEGMENTATION_ALLOWED = 1;
        public const int MQMT_DATAGRAM = 8;
        public static readonly byte[] MQMI_NONE = new byte[24];
    }

    public static class MQEnvironment
    {
        public static string Hostname;
        public static int Port;
        public static string Channel;
    }

    public class MQException : Exception
    {
        public MQException(int completionCode, int reasonCode)
            : base(string.Format("MQ completion code {0}, reason code {1}", completionCode, reasonCode))
        {
            CompletionCode = completionCode;
            ReasonCode = reasonCode;
        }

        public int CompletionCode { get; }
        public int ReasonCode { get; }
    }

    public class MQGetMessageOptions
    {
        public int Options;
    }

    public class MQPutMessageOptions
    {
    }

    public class MQMessage
    {
        private MemoryStream _data = new MemoryStream();

        public int Version;
        public byte[] MessageId { get; set; } = (byte[])MQC.MQMI_NONE.Clone();
        public string Format { get; set; } = "        ";
        public string ReplyToQueueManagerName, ReplyToQueueName;
        public int Expiry, Encoding, MessageFlags, MessageType, Report;

        public int MessageLength => (int)_data.Length;
        public int DataLength => (int)(_data.Length - _data.Position);

        public void WriteString(string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _data.Write(buffer, offset, count);
        }

        public byte[] ReadBytes(int count)
        {
            var result = new byte[Math.Min(count, DataLength)];
            _data.Read(result, 0, result.Length);
            return result;
        }

        public void ClearMessage()
        {
            _data = new MemoryStream();
        }

        internal byte[] ToArray()
        {
            return _data.ToArray();
        }

        internal void Load(byte[] data)
        {
            _data = new MemoryStream();
            _data.Write(data, 0, data.Length);
            _data.Position = 0;
        }
    }

    public class MQQueueManager
    {
        private readonly string _folder;

        public MQQueueManager(string queueManagerName) : this(queueManagerName, new Hashtable())
        {
        }

        public MQQueueManager(string queueManagerName, Hashtable properties)
        {
            string root = Environment.GetEnvironmentVariable("MQ_STUB_ROOT") ?? Path.Combine(Path.GetTempPath(), "mq");
            _folder = Path.Combine(root, queueManagerName);
            Name = queueManagerName.PadRight(48);
            IsOpen = true;
            Connect();
        }

        public bool IsConnected { get; private set; }
        public bool IsOpen { get; private set; }
        public string Name { get; }
        public int OpenOptions { get; set; }

        public void Connect()
        {
            if (!Directory.Exists(_folder))
                throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_Q_MGR_NAME_ERROR);
            IsConnected = true;
        }

        /// <summary>
        /// Only clears the flag that AccessQueue checks, so MQQueue handles taken earlier keep
        /// working. In IBM MQ, a disconnected connection handle can no longer be used.
        /// </summary>
        public void Disconnect()
        {
            IsConnected = false;
        }

        public void Close()
        {
            IsOpen = false;
        }

        /// <summary>
        /// openOptions is ignored here, so any handle can put, get, browse and report its depth.
        /// IBM MQ refuses operations the open options did not ask for, such as a get on a queue
        /// opened only with MQOO_OUTPUT.
        /// </summary>
        public MQQueue AccessQueue(string queueName, int openOptions)
        {
            if (!IsConnected)
                throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_HCONN_ERROR);
            return new MQQueue(Directory.CreateDirectory(Path.Combine(_folder, queueName)).FullName);
        }

        public void Put(string queueName, string queueManagerName, MQMessage message, MQPutMessageOptions options)
        {
            AccessQueue(queueName, MQC.MQOO_OUTPUT).Put(message);
        }
    }

    /// <summary>Messages are files named "ticks-msgid" (ordered by name); the file holds the format and the data.</summary>
    public class MQQueue
    {
        private readonly string _folder;
        private string _browsed;

        internal MQQueue(string folder)
        {
            _folder = folder;
        }

        public int CurrentDepth => Directory.GetFiles(_folder).Count(f => !Path.GetFileName(f).StartsWith("."));

        /// <summary>
        /// Only Format and the data are stored, so Expiry, Encoding, MessageType, the reply-to
        /// names and the other descriptor fields are lost. IBM MQ keeps them in the message
        /// descriptor and a get returns them.
        /// </summary>
        internal void Put(MQMessage message)
        {
            if (message.MessageId.All(b => b == 0))
                message.MessageId = Guid.NewGuid().ToByteArray().Concat(BitConverter.GetBytes(DateTime.UtcNow.Ticks)).ToArray();
            string id = string.Concat(message.MessageId.Select(b => b.ToString("x2")));
            string temp = Path.Combine(_folder, "." + id);
            using (var writer = new BinaryWriter(File.Create(temp)))
            {
                writer.Write(message.Format);
                writer.Write(message.ToArray());
            }
            File.Move(temp, Path.Combine(_folder, DateTime.UtcNow.Ticks.ToString("D19") + "-" + id));
        }

        /// <summary>Browse options move this handle's cursor; a get without them removes the message.
        /// A MessageId other than MQMI_NONE selects the message.</summary>
        public void Get(MQMessage message, MQGetMessageOptions options)
        {
            bool browse = (options.Options & (MQC.MQGMO_BROWSE_FIRST | MQC.MQGMO_BROWSE_NEXT)) != 0;
            string after = (options.Options & MQC.MQGMO_BROWSE_NEXT) != 0 ? _browsed : null;
            string key = message.MessageId.All(b => b == 0) ? null
                : string.Concat(message.MessageId.Select(b => b.ToString("x2")));
            foreach (string file in Directory.GetFiles(_folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(file);
                if (name.StartsWith(".") || (after != null && string.CompareOrdinal(name, after) <= 0)
                    || (key != null && !name.EndsWith("-" + key)))
                    continue;
                byte[] content;
                try
                {
                    content = File.ReadAllBytes(file);
                    if (!browse)
                        File.Delete(file);
                }
                catch (FileNotFoundException)
                {
                    continue;
                }
                using (var reader = new BinaryReader(new MemoryStream(content)))
                {
                    message.Format = reader.ReadString();
                    message.Load(reader.ReadBytes(content.Length));
                }
                string hex = name.Substring(name.IndexOf('-') + 1);
                message.MessageId = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                if (browse)
                    _browsed = name;
                return;
            }
            throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_NO_MSG_AVAILABLE);
        }

        /// <summary>
        /// Only resets the browse cursor, and the handle stays usable; IBM MQ closes the object
        /// handle.
        /// </summary>
        public void Close()
        {
            _browsed = null;
        }
    }
}
