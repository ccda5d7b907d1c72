/*
 * Classifies DocTypes values and gives them readable text. IsESID tests the numeric range, which
 * works because ED members carry their ED numbers as values. BaseDocType maps the types listed in
 * its dictionary to fixed English descriptions and falls back to the member name for the rest.
 */
using System;
using System.Collections.Generic;
using obveza.Ufebs.Enums;

namespace obveza.Ufebs
{
	public static class DocType
	{
		/// <summary>ESIDs are the documents with a three-digit ED number.</summary>
		public static bool IsESID(DocTypes type)
		{
			// ED503 (503) is an ESID; Unknown (0), ED2001 (2001), and SoapEnvelope (10001) with
			// the members after it all fall outside the range.
			return (int)type >= 100 && (int)type < 1000;
		}
	}

	public static class BaseDocType
	{
		private static readonly Dictionary<DocTypes, string> _descriptions = new Dictionary<DocTypes, string>
		{
			{ DocTypes.ED201, "Notice of control results" },
			{ DocTypes.ED501, "Document in own format" },
			{ DocTypes.ED503, "Transfer of SWIFT MT messages" },
			{ DocTypes.ED504, "Transfer of TSLC messages" },
			{ DocTypes.ED505, "Control results of TSLC messages" },
			{ DocTypes.ED506, "Transfer of ISO 20022 messages" },
			{ DocTypes.ED507, "Control results of ISO 20022 messages" },
			{ DocTypes.ED508, "Control results of SWIFT MT messages" },
			{ DocTypes.ED509, "Transfer of ISO 20022 messages of the transit service" },
			{ DocTypes.ED510, "Register of services rendered" },
			{ DocTypes.ED511, "Invoice for services rendered" },
			{ DocTypes.ED512, "Change of service directory data" },
			{ DocTypes.ED513, "Transfer of ISO 20022 messages over the cross-border credit transfer service" },
			{ DocTypes.ED514, "Transfer of SWIFT MX messages" },
			{ DocTypes.ED515, "Control results of SWIFT MX messages" },
			{ DocTypes.ED540, "Request for messages" },
			{ DocTypes.ED541, "List of messages" },
			{ DocTypes.ED542, "Request for repeated receipt" },
			{ DocTypes.ED573, "Request for the service directory" },
			{ DocTypes.ED574, "Service customers directory" },
			{ DocTypes.ED598, "Receipt notice" },
			{ DocTypes.ED599, "Service message" },
			{ DocTypes.ED819, "Free format message" },
			{ DocTypes.ED2001, "Signed envelope" },
			{ DocTypes.SoapEnvelope, "SOAP envelope" },
			{ DocTypes.TicketSend, "Sending ticket" },
			{ DocTypes.TicketReceive, "Receipt ticket" },
			{ DocTypes.TicketAccept, "Acceptance ticket" },
		};

		/// <summary>The type's name; throws for a value that is no type.</summary>
		public static string GetDocumentName(DocTypes type)
		{
			// Rejects values cast from integers that name no member, such as (DocTypes)999, for
			// which ToString would return only the digits.
			if (!Enum.IsDefined(typeof(DocTypes), type))
				throw new ArgumentOutOfRangeException(nameof(type), type, null);
			return type.ToString();
		}

		public static string GetDocumentDescription(DocTypes type)
		{
			// Types with no entry, such as Unknown, Swift or dtISOMessage, get their member name;
			// an undefined value throws from GetDocumentName.
			return _descriptions.TryGetValue(type, out string s) ? s : GetDocumentName(type);
		}
	}
}
