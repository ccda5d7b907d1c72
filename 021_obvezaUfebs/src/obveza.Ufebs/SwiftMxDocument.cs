/*
 * Loads a SWIFT MX message, keeps its raw bytes as base64 and extracts four AppHdr fields.
 * Elements are matched by local name only, so any namespace or prefix is accepted. Load turns
 * every failure, including a missing field, into a false result with ErrorMsg set.
 */
using System;
using System.IO;
using System.Xml;

namespace obveza.Ufebs
{
	/// <summary>Business application header (AppHdr) fields of a SWIFT MX message.</summary>
	public class SwiftMxHeader
	{
		public string BicFiSender { get; set; }
		public string BicFiReceiver { get; set; }
		public string BizMsgIdr { get; set; }
		public string MsgDefIdr { get; set; }
	}

	/// <summary>SWIFT MX (ISO 20022 XML) message: the whole file as base64 and its AppHdr.</summary>
	public class SwiftMxDocument
	{
		public string Base64Document { get; private set; }
		public string ErrorMsg { get; private set; }
		public SwiftMxHeader SwiftMxHeader { get; private set; }

		public bool Load(Stream stream)
		{
			try
			{
				MemoryStream ms = new MemoryStream();
				stream.CopyTo(ms);
				// Encoded before parsing, so Base64Document is already filled when a later step
				// fails and Load returns false.
				Base64Document = Convert.ToBase64String(ms.ToArray());
				ms.Position = 0;
				XmlDocument doc = new XmlDocument();
				doc.Load(ms);
				// Takes the first AppHdr at any depth in the document.
				XmlNode hdr = doc.SelectSingleNode("//*[local-name()='AppHdr']");
				if (hdr == null)
					throw new InvalidDataException("AppHdr not found");
				// Fr and To must be direct children of AppHdr; BICFI may be at any depth under
				// them, and the first match is used.
				SwiftMxHeader = new SwiftMxHeader
				{
					BicFiSender = Value(hdr, "*[local-name()='Fr']//*[local-name()='BICFI']"),
					BicFiReceiver = Value(hdr, "*[local-name()='To']//*[local-name()='BICFI']"),
					BizMsgIdr = Value(hdr, "*[local-name()='BizMsgIdr']"),
					MsgDefIdr = Value(hdr, "*[local-name()='MsgDefIdr']")
				};
				return true;
			}
			catch (Exception ex)
			{
				ErrorMsg = ex.Message;
				return false;
			}
		}

		private static string Value(XmlNode hdr, string xpath)
		{
			XmlNode n = hdr.SelectSingleNode(xpath);
			if (n == null)
				throw new InvalidDataException("AppHdr has no " + xpath);
			// A missing node throws, but a node that is present and empty gives an empty string
			// after trimming.
			return n.InnerText.Trim();
		}
	}
}
