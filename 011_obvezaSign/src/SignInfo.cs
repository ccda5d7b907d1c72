using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace obveza.Sign
{
	/// <summary>The OIDs the start checks: the certificate policy (regulation) and the extended key usages.</summary>
	public class UserCertInfo
	{
		public string ReglamentKeyUsage { get; internal set; }
		public string[] KeyUsage { get; internal set; }
	}

	/// <summary>What the start reads of the loaded certificate.</summary>
	public class SignInfo
	{
		public IEnumerable<string> Description { get; }
		public DateTime TimeCert { get; }
		/// <summary>End of the private key usage period (2.5.29.16), else of the certificate.</summary>
		public DateTime TimeKey { get; }
		public UserCertInfo UserCertInfo { get; }

		internal SignInfo(X509Certificate2 cert)
		{
			TimeCert = cert.NotAfter;
			TimeKey = KeyNotAfter(cert) ?? cert.NotAfter;
			X509Extension eku = cert.Extensions["2.5.29.37"];
			UserCertInfo = new UserCertInfo
			{
				ReglamentKeyUsage = FirstPolicy(cert),
				KeyUsage = eku == null ? new string[0]
					: new X509EnhancedKeyUsageExtension(eku, eku.Critical).EnhancedKeyUsages.Cast<Oid>().Select(o => o.Value).ToArray()
			};
			Description = new[] { "Certificate: " + cert.Subject, "Issuer: " + cert.Issuer, "Serial number: " + cert.SerialNumber,
				"Certificate valid to: " + TimeCert.ToString("dd.MM.yyyy HH:mm"), "Key valid to: " + TimeKey.ToString("dd.MM.yyyy HH:mm") };
		}

		// certificatePolicies: SEQUENCE OF SEQUENCE { OBJECT IDENTIFIER, qualifiers OPTIONAL }
		private static string FirstPolicy(X509Certificate2 cert)
		{
			byte[] d = cert.Extensions["2.5.29.32"]?.RawData;
			if (d == null)
				return null;
			int p = 0;
			Header(d, ref p);
			Header(d, ref p);
			int n = Header(d, ref p);
			var oid = new StringBuilder().Append(d[p] / 40).Append('.').Append(d[p] % 40);
			long v = 0;
			for (int i = p + 1; i < p + n; i++)
			{
				v = (v << 7) | (d[i] & 0x7Fu);
				if (d[i] < 0x80)
				{
					oid.Append('.').Append(v);
					v = 0;
				}
			}
			return oid.ToString();
		}

		// privateKeyUsagePeriod: SEQUENCE { [0] notBefore OPTIONAL, [1] notAfter OPTIONAL } as GeneralizedTime
		private static DateTime? KeyNotAfter(X509Certificate2 cert)
		{
			byte[] d = cert.Extensions["2.5.29.16"]?.RawData;
			if (d == null)
				return null;
			int p = 0;
			int end = Header(d, ref p) + p;
			while (p < end)
			{
				byte tag = d[p];
				int n = Header(d, ref p);
				if (tag == 0x81)
					return DateTime.ParseExact(Encoding.ASCII.GetString(d, p, n), "yyyyMMddHHmmss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
				p += n;
			}
			return null;
		}

		// Skips a DER tag and length at p and returns the length of the content that p then points at.
		private static int Header(byte[] d, ref int p)
		{
			p++;
			int len = d[p++];
			if (len > 0x7F)
			{
				int k = len & 0x7F;
				len = 0;
				while (k-- > 0)
					len = (len << 8) | d[p++];
			}
			return len;
		}
	}
}
