using System;
using obveza.Tools;
using SignDevice;

namespace obveza.Sign
{
	/// <summary>
	/// The signature subsystem over the signature device. Until the configuration names the key file,
	/// Init(bool) takes it from the environment variables BELTATRA_SIGN_KEY (.pfx path) and BELTATRA_SIGN_PASSWORD.
	/// </summary>
	public static class ObvezaSign
	{
		private static CertificateDevice _device;

		/// <summary>The loaded certificate; null before Init and after Done.</summary>
		public static SignInfo Sign { get; private set; }

		/// <param name="loadKey">true loads the private key for signing, false the certificate only</param>
		public static void Init(bool loadKey)
		{
			Init(loadKey, Environment.GetEnvironmentVariable("BELTATRA_SIGN_KEY"), Environment.GetEnvironmentVariable("BELTATRA_SIGN_PASSWORD"));
		}

		public static void Init(bool loadKey, string keyFile, string password)
		{
			if (string.IsNullOrEmpty(keyFile))
				throw new ObvezaApplicationException("No signature key file is named (BELTATRA_SIGN_KEY).");
			Done();
			_device = new CertificateDevice(keyFile, password, loadKey);
			Sign = new SignInfo(_device.Certificate);
		}

		public static void Done()
		{
			_device?.Dispose();
			_device = null;
			Sign = null;
		}

		/// <summary>Signature of data with the loaded key.</summary>
		public static byte[] SignData(byte[] data)
		{
			return Device.Sign(data);
		}

		/// <summary>True when signature is the loaded certificate's signature of data.</summary>
		public static bool VerifyData(byte[] data, byte[] signature)
		{
			return Device.Verify(data, signature);
		}

		private static CertificateDevice Device => _device ?? throw new ObvezaApplicationException("The signature subsystem is not loaded.");
	}
}
