/*
 * Finds a document's encoding and type without deserializing it. GetStreamEncoding looks at up to
 * 256 leading bytes for a byte-order mark or an XML declaration. GetStreamType reads through that
 * encoding only as far as the root element and maps the root to a DocTypes value. The file
 * variants open the file and delegate to these. Both stream methods restore the stream position,
 * so a stream can be inspected and then read from where it was.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using obveza.Ufebs.Enums;
using obveza.Ufebs.Envelope;
using obveza.Ufebs.Serialization;

namespace obveza.Ufebs
{
	/// <summary>Detects the type (from the root element) and the encoding (BOM or XML declaration) of a document.</summary>
	public static class BaseDocInquirer
	{
		private const string SoapNamespace = "http://www.w3.org/2003/05/soap-envelope";

		public static DocTypes GetType(TextReader reader)
		{
			try
			{
				using (XmlReader xr = XmlReader.Create(reader))
				{
					xr.MoveToContent();
					if (xr.NamespaceURI == SoapNamespace && xr.LocalName == "Envelope")
						return DocTypes.SoapEnvelope;
					if (xr.NamespaceURI != XmlDocSerializer.Namespace)
						return DocTypes.Unknown;
					if (xr.LocalName == nameof(SigEnvelope))
						return DocTypes.ED2001;
					// Only an element in the project namespace that starts with ED and names a
					// DocTypes member counts; for example, <ED503> gives ED503, while <ED999> or
					// <Foo> give Unknown.
					return xr.LocalName.StartsWith("ED") && Enum.TryParse(xr.LocalName, out DocTypes t) ? t : DocTypes.Unknown;
				}
			}
			catch (XmlException)
			{
				// Malformed or non-XML input, such as an MT text or an empty stream, gives Unknown
				// rather than an exception.
				return DocTypes.Unknown;
			}
		}

		/// <summary>The stream is left at the position it had.</summary>
		public static DocTypes GetStreamType(Stream stream)
		{
			long pos = stream.Position;
			try
			{
				// leaveOpen keeps the caller's stream usable after the reader is disposed; a
				// byte-order mark seen by the reader takes precedence over the passed encoding.
				using (StreamReader sr = new StreamReader(stream, GetStreamEncoding(stream), true, 1024, true))
					return GetType(sr);
			}
			finally
			{
				stream.Position = pos;
			}
		}

		/// <summary>The stream is left at the position it had; UTF-8 when nothing is declared.</summary>
		public static Encoding GetStreamEncoding(Stream stream)
		{
			long pos = stream.Position;
			byte[] head = new byte[256];
			int n = stream.Read(head, 0, head.Length);
			stream.Position = pos;
			if (n >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF)
				return Encoding.UTF8;
			if (n >= 2 && head[0] == 0xFF && head[1] == 0xFE)
				return Encoding.Unicode;
			if (n >= 2 && head[0] == 0xFE && head[1] == 0xFF)
				return Encoding.BigEndianUnicode;
			// Without a BOM, the head is read as ASCII, which is enough for the characters of a
			// declaration. The declaration must come first, after any whitespace. An encoding name
			// unknown to Encoding.GetEncoding throws.
			Match m = Regex.Match(Encoding.ASCII.GetString(head, 0, n), "^\\s*<\\?xml[^>]*encoding\\s*=\\s*[\"']([^\"']+)[\"']");
			return m.Success ? Encoding.GetEncoding(m.Groups[1].Value) : Encoding.UTF8;
		}

		public static Encoding GetFileEncoding(string fileName)
		{
			using (FileStream fs = File.OpenRead(fileName))
				return GetStreamEncoding(fs);
		}

		public static DocTypes GetFileType(string fileName)
		{
			using (FileStream fs = File.OpenRead(fileName))
				return GetStreamType(fs);
		}

		public static DocTypes GetObjectType(object obj)
		{
			if (obj is ED ed)
				return ed.edType;
			return obj is SigEnvelope ? DocTypes.ED2001 : DocTypes.Unknown;
		}
	}
}
