/*
 * Tests AES encryption of credentials keyed by an id file, installation and hash checks of that
 * key file, and signing with a self-signed certificate that openssl generates. Each test takes a
 * path under a new random directory, so its keys differ from those of every other test.
 */
using System;
using System.Diagnostics;
using System.IO;
using obveza.Crypto;
using obveza.Sign;
using obveza.Tools;
using obveza.Ufebs.Envelope;
using obveza.Ufebs.Handlers.Sign;
using cos.Ufebs;
using Xunit;

namespace beltatra.Tests
{
	public class CryptoSignTests
	{
		/// <summary>
		/// Builds a path to a Data/id file under a new random directory.
		/// </summary>
		static string NewIdFile() => Path.Combine(Path.GetTempPath(), "bt" + Path.GetRandomFileName(), "Data", "id");

		[Fact]
		public void CredentialsDecryptOnlyWithTheirKey()
		{
			AesCryptography.InitForInstallation(NewIdFile(), "");
			string stored = "secret";
			var props = new PropertyWrapperCollection { new PropertyWrapper(() => stored, v => stored = v) };
			// The first call encrypts and reports true; a second call on the now encrypted value
			// must report false.
			Assert.True(CryptoHelper.EncryptData(props));
			Assert.False(CryptoHelper.EncryptData(props));
			Assert.Equal("secret", CryptoHelper.Decrypt(stored, "password"));
			// A new id file means a new key, so the same ciphertext no longer decrypts.
			AesCryptography.InitForInstallation(NewIdFile(), "");
			Assert.Throws<ObvezaApplicationException>(() => CryptoHelper.Decrypt(stored, "password"));
		}

		[Fact]
		public void InstallationKeepsAGoodKeyAndCheckHashRefusesAChangedOne()
		{
			string id = NewIdFile();
			Assert.True(AesCryptography.InitForInstallation(id, ""));
			string hash = AesCryptography.EncryptionKeyBaseHashCode;
			// Given the hash of the key already on disk, installation reports false and keeps that
			// key.
			Assert.False(AesCryptography.InitForInstallation(id, hash));
			AesCryptography.Init(id);
			AesCryptography.CheckHash(id, hash);
			byte[] key = File.ReadAllBytes(id);
			// Flipping one bit of the key file must make CheckHash throw.
			key[0] ^= 1;
			File.WriteAllBytes(id, key);
			Assert.Throws<ObvezaApplicationException>(() => AesCryptography.CheckHash(id, hash));
			File.Delete(id);
			// After the file is deleted, installation writes a new key of 16 bytes.
			Assert.True(AesCryptography.InitForInstallation(id, hash));
			Assert.Equal(16, new FileInfo(id).Length);
		}

		static void OpenSsl(string args)
		{
			// Stderr is read to the end before WaitForExit, so openssl cannot block on a full
			// pipe.
			using (var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardError = true }))
			{
				p.StandardError.ReadToEnd();
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
		}

		[Fact]
		public void SignatureChecksOutUntilAByteChanges()
		{
			string dir = Path.GetDirectoryName(NewIdFile());
			Directory.CreateDirectory(dir);
			OpenSsl($"req -x509 -newkey rsa:2048 -nodes -keyout {dir}/k.pem -out {dir}/c.pem -days 30 -subj /CN=Test"
				+ " -addext certificatePolicies=1.3.6.1.4.1.3670.4.20.20 -addext extendedKeyUsage=1.3.6.1.5.5.7.3.1.200.20"
				+ " -addext 2.5.29.16=DER:30:11:81:0F:32:30:33:30:30:31:30:31:30:30:30:30:30:30:5A");
			// -legacy makes openssl encrypt the PKCS#12 file with its older, legacy algorithms.
			OpenSsl($"pkcs12 -export -legacy -in {dir}/c.pem -inkey {dir}/k.pem -out {dir}/sign.pfx -passout pass:pw");
			ObvezaSign.Init(true, $"{dir}/sign.pfx", "pw");
			Assert.Equal("1.3.6.1.4.1.3670.4.20.20", ObvezaSign.Sign.UserCertInfo.ReglamentKeyUsage);
			Assert.Equal(new[] { "1.3.6.1.5.5.7.3.1.200.20" }, ObvezaSign.Sign.UserCertInfo.KeyUsage);
			Assert.Equal(2030, ObvezaSign.Sign.TimeKey.Year);
			byte[] data = { 1, 2, 3, 4 };
			byte[] signature = ObvezaSign.SignData(data);
			Assert.True(ObvezaSign.VerifyData(data, signature));
			// Data is wrapped in a signature envelope, streamed and loaded back, and checkKA
			// accepts the content together with the envelope's KA.
			var back = new SigEnvelope { Object = new MemoryStream() };
			back.Load(new MemoryStream(Utils.MakeSigEnvelopeStream(Utils.MakeSigEnvelope(data)).ToArray()));
			new AuthorizationCodeController().checkKA(((MemoryStream)back.Object).ToArray(), back.KA);
			// After one byte changes, VerifyData fails and checkKA throws.
			data[0] = 9;
			Assert.False(ObvezaSign.VerifyData(data, signature));
			Assert.Throws<InvalidDataException>(() => new AuthorizationCodeController().checkKA(data, back.KA));
			ObvezaSign.Done();
		}
	}
}
