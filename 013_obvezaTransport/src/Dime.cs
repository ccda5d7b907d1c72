using System.IO;

namespace obveza.Transport.Extensions
{
    /// <summary>
    /// DIME (Direct Internet Message Encapsulation): each record is a 12-byte header (version 1, MB/ME/CF flags,
    /// TYPE_T, options/id/type lengths, data length, big-endian) and its parts padded to 4 bytes.
    /// </summary>
    public static class DimeExtensions
    {
        private const int Version = 1;
        private const int TypeUnknown = 3;
        private const int MessageBegin = 4, MessageEnd = 2;

        /// <summary>Data becomes one DIME record of unknown type.</summary>
        public static void WrapBytesForClient(this AOutcomingMessage item)
        {
            var data = item.Data;
            var result = new byte[12 + Padded(data.Length)];
            result[0] = (byte)(Version << 3 | MessageBegin | MessageEnd);
            result[1] = (byte)(TypeUnknown << 4);
            for (int i = 0; i < 4; i++)
                result[8 + i] = (byte)(data.Length >> (24 - 8 * i));
            data.CopyTo(result, 12);
            item.Data = result;
        }

        /// <summary>Data becomes the data of the first DIME message, chunks joined.</summary>
        public static void UnwrapBytes(this SourceItem item)
        {
            var data = item.Data;
            var result = new MemoryStream();
            int pos = 0;
            while (true)
            {
                if (data.Length < pos + 12 || data[pos] >> 3 != Version)
                    throw new TransportException("The message is not DIME-encapsulated.");
                int skip = Padded(Word(data, pos + 2)) + Padded(Word(data, pos + 4)) + Padded(Word(data, pos + 6));
                int length = Word(data, pos + 8) << 16 | Word(data, pos + 10);
                result.Write(data, pos + 12 + skip, length);
                if ((data[pos] & MessageEnd) != 0)
                    break;
                pos += 12 + skip + Padded(length);
            }
            item.Data = result.ToArray();
        }

        private static int Word(byte[] data, int pos)
        {
            return data[pos] << 8 | data[pos + 1];
        }

        private static int Padded(int length)
        {
            return (length + 3) & ~3;
        }
    }
}
