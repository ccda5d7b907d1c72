/*
 * Implements the KA check: a null KA or a failed verification throws InvalidDataException, and a
 * match returns normally.
 */
using System.IO;
using cos.Ufebs;
using obveza.Sign;

namespace obveza.Ufebs.Handlers.Sign
{
	/// <summary>Checks the KA through obveza.Sign.</summary>
	public class AuthorizationCodeController : IAuthorizationCodeController
	{
		public void checkKA(byte[] data, byte[] ka)
		{
			if (ka == null || !ObvezaSign.VerifyData(data, ka))
				throw new InvalidDataException("The authorization code (KA) does not match the document");
		}
	}
}
