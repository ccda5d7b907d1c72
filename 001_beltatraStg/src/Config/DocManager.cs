/*
 * Loads a DocElement tree from an XML stream and writes it back, holding the single root between
 * the two calls.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace beltatra.Stg.Config
{
    public class DocManager
    {
        internal DocElement Root { get; private set; }

        public void Save(Stream parStream)
        {
            // With no Root, for example before any Load, Save writes nothing to the stream.
            if (Root != null)
            {
                // Output uses Windows code page 1251 with indented lines.
                var writerSettings = new XmlWriterSettings
                {
                    Encoding = Encoding.GetEncoding(1251),
                    Indent = true
                };
                using (var xmlWriter = XmlWriter.Create(parStream, writerSettings))
                {
                    xmlWriter.WriteStartDocument();
                    Root.Save(xmlWriter);
                    xmlWriter.WriteEndDocument();
                }
            }
        }

        public void Load(Stream parStream)
        {
            using (var reader = XmlReader.Create(parStream))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Root.Load consumes the whole subtree, so in a well-formed document only
                        // the document element reaches here; a stream with no element leaves Root
                        // as it was.
                        Root = new DocElement(reader.LocalName);
                        Root.Load(reader);
                    }
                }
            }
        }
    }
}
