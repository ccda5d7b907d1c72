/*
 * Holds one XML element as an in-memory tree node: a name, string attributes, and either a text
 * value or named child elements, kept apart by the property setters. Load fills a node from an
 * XmlReader positioned on its start tag, creating each child through Elements.Create and recursing
 * into it. Save walks the same tree back out to an XmlWriter, attributes first, then children or
 * text.
 */
using System.Collections.Generic;
using System.Xml;
using obveza.Tools;
using beltatra.Stg.Properties;

namespace beltatra.Stg.Config
{
    public class DocElement
    {
        private readonly string _name;
        private string _value;
        private DocElementDictionary _elements;
        private readonly Dictionary<string, string> _attributes;

        public DocElement(string parName)
        {
            _name = parName;
            _attributes = new Dictionary<string, string>();

            _elements = new DocElementDictionary();
        }

        public string Name { get { return _name; } }

        public string Value
        {
            get { return _value; }
            set
            {
                // Text and children exclude each other: setting a value once any child exists
                // throws, for example when Load meets text after a child element.
                if (_elements.Count > 0) throw new ObvezaApplicationException(Resources.DocElementCantSetInnerElement);
                _value = value;
            }
        }

        public DocElementDictionary Elements
        {
            get { return _elements; }
            set
            {
                // Replacing the whole child dictionary is refused only when non-empty text is
                // already set; null or empty text allows it.
                if (!string.IsNullOrEmpty(_value)) throw new ObvezaApplicationException(Resources.DocElementCantSetInnerElement);
                _elements = value;
            }
        }

        public string this[string key]
        {
            // A missing attribute yields null rather than a KeyNotFoundException; setting a key
            // overwrites any earlier value.
            get { return _attributes.ContainsKey(key) ? _attributes[key] : null; }
            set { _attributes[key] = value; }
        }

        internal void Save(XmlWriter parWriter)
        {
            parWriter.WriteStartElement(null, _name, null);
            // Attributes must be written before any content, as XmlWriter requires.
            foreach (var attribute in _attributes)
                parWriter.WriteAttributeString(null, attribute.Key, null, attribute.Value);
            if (_elements.Count > 0)
            {
                // Children are written one name group at a time, so siblings with different names
                // that were interleaved come out grouped.
                foreach (var pair in _elements)
                {
                    foreach (var element in pair.Value)
                        element.Save(parWriter);
                }
            }
            else if (!string.IsNullOrEmpty(_value))
                parWriter.WriteString(_value);
            parWriter.WriteEndElement();
        }

        internal void Load(XmlReader parReader)
        {
            if (parReader.NodeType != XmlNodeType.Element || parReader.LocalName != _name)
                throw new ObvezaApplicationException(Resources.DocElementIncorrectCallLoadMethod);
            for (var i = 0; i < parReader.AttributeCount; i++)
            {
                // Keys use the qualified Name, prefix included, while elements are matched by
                // LocalName.
                parReader.MoveToAttribute(i);
                _attributes[parReader.Name] = parReader.Value;
            }
            // Returns the reader from the last attribute to the element itself so IsEmptyElement
            // and Read act on the element.
            parReader.MoveToElement();
            // A self-closing element has no end tag, so reading on would consume the following
            // siblings.
            if (parReader.IsEmptyElement) return;
            while (parReader.Read())
            {
                // Each nested Load stops on its own end tag, so the first matching end tag seen
                // here closes this element; comments, whitespace and CDATA nodes fall through both
                // branches.
                if (parReader.NodeType == XmlNodeType.EndElement && parReader.LocalName == Name) break;
                if (parReader.NodeType == XmlNodeType.Element)
                {
                    if (!string.IsNullOrEmpty(parReader.LocalName))
                        Elements.Create(parReader.LocalName).Load(parReader);
                }
                else if (parReader.NodeType == XmlNodeType.Text)
                {
                    Value = parReader.ReadString();
                    // ReadString leaves the reader on the node after the text, usually this end
                    // tag, and the loop's next Read would step past it.
                    if (parReader.NodeType == XmlNodeType.EndElement && parReader.LocalName == Name) break;
                }
            }
        }
    }
}
