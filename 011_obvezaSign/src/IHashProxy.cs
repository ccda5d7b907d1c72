/*
 * Hashing contract for a byte array, a named file or a stream.
 */
using System.IO;

namespace obveza.Sign
{
	/// <summary>A hash provider.</summary>
	public interface IHashProxy
	{
		byte[] HashMem(byte[] data);
		byte[] HashFile(string filename);
		byte[] HashStream(Stream hashed_stream);
	}
}
