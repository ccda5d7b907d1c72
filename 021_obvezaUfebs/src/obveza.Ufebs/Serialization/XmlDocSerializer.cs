/*
 * Converts objects to XML in the project namespace and back. Deserialize chooses the target class
 * by the root element's local name, among the types given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace obveza.Ufebs.Serialization
{
	/// <summary>Writes and reads documents in the project's own XML namespace; the root element names the class.</summary>
	public class XmlDocSerializer
	{
		public const string Namespace = "urn:beltatra:ufebs:1.0";

		private readonly Dictionary<string, Type> _roots;

		protected XmlDocSerializer(IEnumerable<Type> types)
		{
			// Keyed by the simple class name, so two given types with the same name make
			// ToDictionary throw ArgumentException.
			_roots = types.ToDictionary(t => t.Name);
		}

		public void Serialize(Stream stream, object obj)
		{
			XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			// The empty prefix makes the project namespace the default, so elements are written
			// without a prefix.
			ns.Add("", Namespace);
			using (XmlWriter xw = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
				new XmlSerializer(obj.GetType(), Namespace).Serialize(xw, obj, ns);
		}

		public object Deserialize(TextReader reader)
		{
			using (XmlReader xr = XmlReader.Create(reader))
			{
				xr.MoveToContent();
				// A root in another namespace, or with an unregistered name, throws before any
				// XmlSerializer is built.
				if (xr.NamespaceURI != Namespace || !_roots.TryGetValue(xr.LocalName, out Type type))
					throw new InvalidDataException("Unknown document element " + xr.NamespaceURI + ":" + xr.LocalName);
				return new XmlSerializer(type, Namespace).Deserialize(xr);
			}
		}
	}
}
