using System.IO;
using System.Text;

namespace obveza.Sign
{ /// <summary>
	/// Only for having Linux execution without complicated junction build process
	/// </summary>
	public class HashProxyLinux : IHashProxy
	{
        private static byte[] _dummyHash = System.Text.Encoding.ASCII.GetBytes("-012345678901234567890123456789-");

		public byte[] HashMem( byte[] data )
		{
            return _dummyHash;
		}

        public byte[] HashFile(string filename)
        {
            return _dummyHash;
        }

        public byte[] HashStream(Stream hashed_stream)
        {
			return _dummyHash;
		}
	}
}
