// Stands in for the signature crypto device (the host's signature provider): signs and checks with an
// ordinary X.509 certificate and its RSA private key read from a PKCS#12 (.pfx) file. See README.md.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SignDevice
{
	public class CertificateDevice : IDisposable
	{
		public X509Certificate2 Certificate { get; }

		/// <param name="loadKey">false keeps only the certificate (checking, no signing)</param>
		public CertificateDevice(string pfxFile, string password, bool loadKey)
		{
			Certificate = new X509Certificate2(pfxFile, password);
			if (!loadKey)
				Certificate = new X509Certificate2(Certificate.RawData);
		}

		public byte[] Sign(byte[] data)
		{
			RSA key = Certificate.GetRSAPrivateKey() ?? throw new CryptographicException("The signature key is not loaded.");
			return key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		}

		public bool Verify(byte[] data, byte[] signature)
		{
			return Certificate.GetRSAPublicKey().VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		}

		public void Dispose()
		{
			Certificate.Dispose();
		}
	}
}
