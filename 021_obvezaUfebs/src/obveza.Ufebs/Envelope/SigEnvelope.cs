/*
 * Reads and writes the ED2001 envelope as XML. The SigEnvelope root in the project namespace holds
 * the KA and then the enclosed document, each as base64 text, and Load accepts only that order.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using obveza.Ufebs.Serialization;

namespace obveza.Ufebs.Envelope
{
	/// <summary>Signed envelope (ED2001): the enclosed document and its authorization code (KA), both base64 in XML.</summary>
	public class SigEnvelope
	{
		private const string Ns = XmlDocSerializer.Namespace;

		/// <summary>The enclosed document; Load writes into a stream set beforehand.</summary>
		public Stream Object { get; set; }

		public byte[] KA { get; set; }

		public void Load(Stream stream)
		{
			using (XmlReader xr = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true }))
			{
				xr.MoveToContent();
				// ReadStartElement and ReadElementContentAsString throw on any other name,
				// namespace or order, so KA must precede Object.
				xr.ReadStartElement(nameof(SigEnvelope), Ns);
				KA = Convert.FromBase64String(xr.ReadElementContentAsString(nameof(KA), Ns));
				byte[] data = Convert.FromBase64String(xr.ReadElementContentAsString(nameof(Object), Ns));
				if (Object == null)
					Object = new MemoryStream();
				// Writes at the stream's current position without rewinding or clearing a stream
				// set beforehand; a reader must rewind it first.
				Object.Write(data, 0, data.Length);
			}
		}

		internal void Save(Stream stream)
		{
			MemoryStream data = new MemoryStream();
			// Rewinds Object so the whole enclosed document is copied, wherever a caller left the
			// position.
			Object.Position = 0;
			Object.CopyTo(data);
			using (XmlWriter xw = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
			{
				xw.WriteStartElement(nameof(SigEnvelope), Ns);
				xw.WriteElementString(nameof(KA), Ns, Convert.ToBase64String(KA));
				xw.WriteElementString(nameof(Object), Ns, Convert.ToBase64String(data.ToArray()));
				xw.WriteEndElement();
			}
		}
	}
}
