using System;
using System.IO;
using System.Xml;
using cos.Ufebs.Serialization;
using obveza.Ufebs;
using obveza.Ufebs.Serialization;

namespace beltatra.Common.Tools.XmlValidation
{
	/// <summary>
	/// The validators the start loads: UFEBS documents (schemas in Xsd, BeltatraVal, strict), ISO 20022 messages
	/// (Xsd\iso20022 and its tslc subfolder, BeltatraIsoValidator) and TSLC messages (Xsd\iso20022\tslc).
	/// </summary>
	public static class XmlValidators
	{
		private static ValidatorSchemaCollection tslcSchemas;

		public static XmlValidator UfebsValidator { get; } =
			new XmlValidator(() => BeltatraVal.SchemaCount, null, s => BeltatraVal.validateStream(s, true));

		public static XmlValidator IsoValidator { get; } =
			new XmlValidator(() => BeltatraIsoValidator.SchemaCount, "ISODocument", s => BeltatraIsoValidator.ValidateStream(s, false));

		public static XmlValidator TslcValidator { get; } =
			new XmlValidator(() => tslcSchemas == null ? 0 : tslcSchemas.Count, "TSLCDocument", s => tslcSchemas.Validate(s));

		public static void InitUfebsValidator()
		{
			BeltatraVal.Init();
		}

		public static void InitIsoValidator()
		{
			BeltatraIsoValidator.Init();
		}

		public static void InitTslcValidator()
		{
			var schemas = new ValidatorSchemaCollection();
			schemas.loadSchemas("iso20022\\tslc");
			tslcSchemas = schemas;
		}
	}

	public class XmlValidator
	{
		private readonly Func<int> schemaCount;
		private readonly string payloadElement;
		private readonly Action<Stream> validate;

		internal XmlValidator(Func<int> schemaCount, string payloadElement, Action<Stream> validate)
		{
			this.schemaCount = schemaCount;
			this.payloadElement = payloadElement;
			this.validate = validate;
		}

		public int SchemaCount => schemaCount();

		/// <summary>
		/// Throws when the document breaks the schemas. With a payload element (ISO, TSLC) the messages the
		/// document carries there (base64) are checked instead of the document.
		/// </summary>
		public void ValidateEsid(Esid ed)
		{
			var ms = new MemoryStream();
			new EDSerializer().Serialize(ms, ed);
			ms.Position = 0;
			if (payloadElement == null)
			{
				validate(ms);
				return;
			}
			var doc = new XmlDocument();
			doc.Load(ms);
			foreach (XmlNode node in doc.GetElementsByTagName(payloadElement, XmlDocSerializer.Namespace))
				validate(new MemoryStream(Convert.FromBase64String(node.InnerText)));
		}
	}
}
