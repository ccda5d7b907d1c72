using System.Xml;

namespace beltatra.Common.Tools
{
	/// <summary>
	/// Reads the attributes of an ISO 20022 file from its business application header: terminalSessionNum from
	/// BizMsgIdr, formatType from MsgDefIdr (null when absent). Each container type has its own parser.
	/// </summary>
	public abstract class Iso20022AttributesParser
	{
		internal void Read(XmlDocument doc, IsoDocument iso)
		{
			iso.terminalSessionNum = Header(doc, "BizMsgIdr");
			iso.formatType = Header(doc, "MsgDefIdr");
		}

		private static string Header(XmlDocument doc, string name)
		{
			return doc.SelectSingleNode("//*[local-name()='AppHdr']/*[local-name()='" + name + "']")?.InnerText.Trim();
		}
	}

	/// <summary>ISO 20022 messages of ED506.</summary>
	public class Ed506IsoAttributesParser : Iso20022AttributesParser
	{
	}

	/// <summary>ISO 20022 messages of ED513 (ED513Form).</summary>
	public class Ed513IsoAttributesParser : Iso20022AttributesParser
	{
	}
}
