/*
 * Turns configuration secrets into marked, authenticated ciphertext and back with the key
 * AesCryptography holds, so AesCryptography.Init or InitForInstallation must run first. Encrypt
 * puts a fresh IV before the ciphertext and appends an HMAC over both. Decrypt checks the mark and
 * the HMAC before it decrypts.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using obveza.Tools;

namespace obveza.Crypto
{
	/// <summary>
	/// Encrypts configuration credentials with the AesCryptography key:
	/// "enc:" + Base64(IV | AES-CBC | HMAC-SHA256); empty values stay empty.
	/// </summary>
	public static class CryptoHelper
	{
		private const string Mark = "enc:";
		private const int MacSize = 32;

		public static string Encrypt(string plain)
		{
			if (string.IsNullOrEmpty(plain))
				return plain;
			byte[] data = Encoding.UTF8.GetBytes(plain);
			using (Aes aes = Aes.Create())
			{
				aes.Key = AesCryptography.Key;
				// Aes.Create gives a new random IV on each call, so the same text encrypts
				// differently every time; "abc" becomes 16 IV bytes plus one 16-byte block, 32
				// bytes before the MAC.
				byte[] body = aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)).ToArray();
				return Mark + Convert.ToBase64String(body.Concat(Mac(body, body.Length)).ToArray());
			}
		}

		public static string Decrypt(string cipher)
		{
			return Decrypt(cipher, "value");
		}

		/// <param name="what">names the value in the error text</param>
		public static string Decrypt(string cipher, string what)
		{
			if (string.IsNullOrEmpty(cipher))
				return cipher;
			if (cipher.StartsWith(Mark))
				try
				{
					byte[] all = Convert.FromBase64String(cipher.Substring(Mark.Length));
					// For the 64 bytes of the "abc" example, n is 32; with fewer than 32 bytes
					// before the MAC there is no room for an IV and one block, so the value is
					// rejected.
					int n = all.Length - MacSize;
					if (n >= 32 && Mac(all, n).SequenceEqual(all.Skip(n)))
						using (Aes aes = Aes.Create())
						{
							aes.Key = AesCryptography.Key;
							aes.IV = all.Take(16).ToArray();
							return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(all, 16, n - 16));
						}
				}
				catch (FormatException)
				{
				}
			// A non-empty value without the mark also ends here, as do a failed MAC and bad
			// Base64, so plain text is never passed back as it stands.
			throw new ObvezaApplicationException($"The {what} in the configuration cannot be decrypted with the key in use; enter it again.");
		}

		public static SecureString GetSecureString(string cipher, string what)
		{
			var result = new SecureString();
			foreach (char c in Decrypt(cipher, what) ?? "")
				result.AppendChar(c);
			result.MakeReadOnly();
			return result;
		}

		/// <summary>Encrypts every stored value not yet encrypted; true when it encrypted any.</summary>
		public static bool EncryptData(PropertyWrapperCollection properties)
		{
			bool encrypted = false;
			foreach (PropertyWrapper property in properties)
			{
				string value = property.Get;
				// Values that already carry the mark are skipped, so running this again on the
				// same configuration changes nothing and returns false.
				if (!string.IsNullOrEmpty(value) && !value.StartsWith(Mark))
				{
					property.Set(Encrypt(value));
					encrypted = true;
				}
			}
			return encrypted;
		}

		private static byte[] Mac(byte[] data, int count)
		{
			using (var hmac = new HMACSHA256(AesCryptography.Key))
				return hmac.ComputeHash(data, 0, count);
		}
	}
}
