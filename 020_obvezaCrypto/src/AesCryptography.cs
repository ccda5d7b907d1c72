using System;
using System.IO;
using System.Security.Cryptography;
using obveza.Sign;
using obveza.Tools;

namespace obveza.Crypto
{
	/// <summary>The AES key file (Cfg\Data\id, 16 bytes) that guards the credentials in the configuration.</summary>
	public static class AesCryptography
	{
		private const int KeySize = 16;

		internal static byte[] Key { get; private set; }

		/// <summary>Hash of the key in use, as beltatra.cfg stores it.</summary>
		public static string EncryptionKeyBaseHashCode => HashOf(Key);

		public static void Init(string idFile)
		{
			byte[] key = File.ReadAllBytes(idFile);
			if (key.Length != KeySize)
				throw new ObvezaApplicationException($"The key file {idFile} is damaged.");
			Key = key;
		}

		/// <summary>Throws when the key file's hash is not the one the configuration stores.</summary>
		public static void CheckHash(string idFile, string expectedHash)
		{
			if (HashOf(File.ReadAllBytes(idFile)) != expectedHash)
				throw new ObvezaApplicationException($"The key file {idFile} does not match the configuration.");
		}

		/// <summary>
		/// Loads the key, or writes a new one when the file is missing, damaged or does not match a
		/// non-empty cfgHash. True when a new key was made (the stored credentials are lost).
		/// </summary>
		public static bool InitForInstallation(string idFile, string cfgHash)
		{
			byte[] key = File.Exists(idFile) ? File.ReadAllBytes(idFile) : null;
			bool isNew = key?.Length != KeySize || !string.IsNullOrEmpty(cfgHash) && HashOf(key) != cfgHash;
			if (isNew)
			{
				key = new byte[KeySize];
				using (var rng = RandomNumberGenerator.Create())
					rng.GetBytes(key);
				Directory.CreateDirectory(Path.GetDirectoryName(idFile));
				File.WriteAllBytes(idFile, key);
			}
			Key = key;
			return isNew;
		}

		private static string HashOf(byte[] key)
		{
			return Convert.ToBase64String(HashProxy.HashMem(key));
		}
	}
}
