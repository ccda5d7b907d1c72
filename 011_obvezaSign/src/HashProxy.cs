namespace obveza.Sign
{
	/// <summary>Hands the project's hashing on to its hash provider, HashProxyLinux (the only one in the tree).</summary>
	public static class HashProxy
	{
		private static readonly IHashProxy _proxy = new HashProxyLinux();

		public static byte[] HashMem(byte[] data)
		{
			return _proxy.HashMem(data);
		}
	}
}
