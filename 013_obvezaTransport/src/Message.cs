/*
 * Holds the plain data types that the transport passes around: outgoing messages, per-channel send
 * results and items received from a source. InfoToSvkMessage copies addressing and priority from
 * an envelope configuration, SvkSendResult turns size and duration into a statistics line, and
 * SourceItem can be built from a raw byte id or from a file on disk.
 */
using System;
using System.IO;
using System.Text;

namespace obveza.Transport
{
    public abstract class AOutcomingMessage
    {
        protected AOutcomingMessage() { }
        public string Format { get; set; }
        public string Id { get; set; }
        public string Filename { get; set; }
        public byte[] Data { get; set; }
        /// <summary>
        /// When true, the sender loads Data from the file whose path is in Id before sending.
        /// </summary>
        public bool DataInFile { get; set; }
    }

    public class OutcomingMessage : AOutcomingMessage { }

    public class InfoToSvkMessage : OutcomingMessage
    {
        public string AddrTo { get; protected set; }
        public string AddrFrom { get; protected set; }
        public string Priority { get; protected set; }
        public bool AckRequest { get; protected set; }

        public InfoToSvkMessage(EnvelopeConfig envelope_parameters)
        {
            AddrTo = envelope_parameters.To;
            AddrFrom = envelope_parameters.From;
            // A fixed priority is taken from the configuration; otherwise the priority is always
            // "5".
            Priority = envelope_parameters.PriorityFixed ? envelope_parameters.Priority : "5";
            AckRequest = envelope_parameters.UseAckRequest;
        }
    }

    public abstract class ASendResult
    {
        protected ASendResult() { }
        public string Id { get; set; }

        public bool Processed { get; set; }

        public string Msg { get; set; }

        public virtual string getStatistics()
        {
            return null;
        }

        public virtual string getIdLogString()
        {
            // Gives " ID = <abc>" for Id "abc" and an empty string when Id is null, so it can be
            // appended to a log line as is.
            return (Id != null) ? " ID = <" + Id + ">" : "";
        }
    }

    public class FileSendResult : ASendResult
    {
    }

    public class ClientMqSendResult : ASendResult
    {
    }

    public class AmqpSendResult : ASendResult
    {
    }

    public class SvkSendResult : ASendResult
    {
        public override string getStatistics()
        {
            return String.Format("Размер {0}. Время {1}. Скорость {2}.", Length, TimeOfOperation, calcSpeed());
        }

        public int Length { get; set; }
        public TimeSpan TimeOfOperation { get; set; }

        /// <summary>
        /// Speed is bytes / 1024 / seconds; 2048 bytes in 0.5 s gives "4.000 КБ/с", and a zero
        /// duration gives "?" instead of dividing by zero.
        /// </summary>
        protected string calcSpeed()
        {
            return TimeOfOperation.TotalSeconds == 0
                ? "?"
                : String.Format("{0:F3} КБ/с", Length / 1024d / TimeOfOperation.TotalSeconds);
        }
    }

    public class SourceItem
    {
        public const string INFO_FORMAT = "INFO";

        public SourceItem() { }

        public SourceItem(byte[] id, string format, object item_object)
        {
            // Each byte becomes two upper-case hex digits, so { 0x0A, 0xFF } gives "0AFF"; an
            // empty array gives "" and a null array throws in the foreach.
            Id = IdFromBytes(id);
            Format = format;
            Object = item_object;
        }

        public SourceItem(FileInfo fi)
        {
            // A name starting with "z" or "Z" marks the compressed format; the file name serves as
            // both Id and Filename, and the FileInfo itself is kept in Object.
            Format = fi.Name.ToLower().StartsWith("z") ? "ZXMLEPD" : "XMLEPD";
            Id = Filename = fi.Name;
            Object = fi;
        }

        private static String IdFromBytes(byte[] id)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte bt in id)
            {
                sb.Append(bt.ToString("X2"));
            }
            return sb.ToString();
        }

        public string Format { get; set; }
        public string Id { get; set; }
        public byte[] Data { get; set; }
        public string Filename { get; set; }
        public Object Object { get; set; }
    }
}
