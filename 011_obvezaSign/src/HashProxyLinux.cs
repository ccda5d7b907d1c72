/*
 * Computes SHA-256 digests of a byte array, a file or a stream; the file path opens the file
 * read-only and hands it to the stream hash.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace obveza.Sign
{ /// <summary>
	/// Only for having Linux execution without complicated junction build process
	/// </summary>
	public class HashProxyLinux : IHashProxy
	{
		public byte[] HashMem( byte[] data )
		{
            using (var sha = SHA256.Create()) return sha.ComputeHash(data);
		}

        public byte[] HashFile(string filename)
        {
            // The using block closes the file once HashStream returns.
            using (var fs = File.OpenRead(filename)) return HashStream(fs);
        }

        public byte[] HashStream(Stream hashed_stream)
        {
			// Hashes from the stream's current position to its end and leaves the stream open.
			using (var sha = SHA256.Create()) return sha.ComputeHash(hashed_stream);
		}
	}
}
