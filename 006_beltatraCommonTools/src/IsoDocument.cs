using System;
using System.IO;
using System.Xml;

namespace beltatra.Common.Tools
{
	/// <summary>An ISO 20022 file as its container takes it: the attributes the parser reads and the whole file as base64.</summary>
	public class IsoDocument
	{
		public string terminalSessionNum;
		public string formatType;
		public string docISO;

		public static IsoDocument parseFromFile(string fileName, Iso20022AttributesParser parser)
		{
			return Parse(parser, fileName);
		}

		public static IsoDocument Parse(Iso20022AttributesParser parser, string fileName)
		{
			using (FileStream fs = File.OpenRead(fileName))
				return Parse(parser, fs);
		}

		/// <summary>Throws when the file is not XML.</summary>
		public static IsoDocument Parse(Iso20022AttributesParser parser, Stream stream)
		{
			var ms = new MemoryStream();
			stream.CopyTo(ms);
			ms.Position = 0;
			var doc = new XmlDocument();
			doc.Load(ms);
			var result = new IsoDocument { docISO = Convert.ToBase64String(ms.ToArray()) };
			parser.Read(doc, result);
			return result;
		}
	}
}
