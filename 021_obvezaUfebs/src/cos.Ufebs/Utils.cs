using System.IO;
using obveza.Ufebs.Envelope;
using obveza.Sign;

namespace cos.Ufebs
{
	public static class Utils
	{
		/// <summary>Signs the document bytes and wraps them with the signature (KA).</summary>
		public static SigEnvelope MakeSigEnvelope(byte[] data)
		{
			return new SigEnvelope { Object = new MemoryStream(data), KA = ObvezaSign.SignData(data) };
		}

		/// <summary>The envelope as XML; the stream is left at its end.</summary>
		public static MemoryStream MakeSigEnvelopeStream(SigEnvelope envelope)
		{
			MemoryStream ms = new MemoryStream();
			envelope.Save(ms);
			return ms;
		}
	}

	/// <summary>Checks a document's authorization code (KA); throws when it does not match.</summary>
	public interface IAuthorizationCodeController
	{
		void checkKA(byte[] data, byte[] ka);
	}
}
