using System;

namespace beltatra.Gate.SAX
{
	/// <summary>A file a gate refuses; the message is the reason put into the journal and the error storage.</summary>
	public class GateSaxException : Exception
	{
		public GateSaxException(string message)
			: base(message)
		{
		}

		public GateSaxException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
