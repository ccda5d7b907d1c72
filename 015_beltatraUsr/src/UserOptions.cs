/*
 * Holds one user's settings in memory as string values keyed by a "section\key" path and moves
 * them to and from an XML document of Option elements, each with Path and Value attributes. Get
 * and Set build the path, and the indexer does the actual lookup. The static helpers convert
 * comma-separated integer lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace beltatra.Usr
{
  /// <summary>
  /// Settings of one user, kept as the data of the user's record: values by path "section\key".
  /// </summary>
  public class UserOptions
  {
    /// <summary>
    /// With OrdinalIgnoreCase, "Main\Width" and "main\width" are the same entry.
    /// </summary>
    private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public string this[string path]
    {
      get { return _values.TryGetValue(path, out string value) ? value : null; }
      // Assigning null removes the entry, so a missing setting and a null read alike.
      set { if (value == null) _values.Remove(path); else _values[path] = value; }
    }

    public string Get(string section, string key)
    {
      return this[section + "\\" + key];
    }

    public string Get(string section, string key, string defaultValue)
    {
      return Get(section, key) ?? defaultValue;
    }

    public void Set(string section, string key, string value)
    {
      this[section + "\\" + key] = value;
    }

    /// <summary>
    /// Reads settings written by Save; damaged data throws ApplicationException.
    /// </summary>
    public void Load(Stream stream)
    {
      try
      {
        // Loaded options are merged over the values already held, and on a duplicate path the
        // stream's value wins.
        foreach (var option in XDocument.Load(stream).Root.Elements("Option"))
          _values[(string)option.Attribute("Path")] = (string)option.Attribute("Value");
      }
      catch (XmlException e)
      {
        throw new ApplicationException(e.Message, e);
      }
    }

    public void Save(Stream stream)
    {
      new XElement("UserOptions", _values.Select(v => new XElement("Option", new XAttribute("Path", v.Key), new XAttribute("Value", v.Value))))
        .Save(stream);
    }

    /// <summary>
    /// "50, 50, 500, 400" gives { 50, 50, 500, 400 }.
    /// </summary>
    public static int[] ParseParamString(string value)
    {
      // Items are trimmed of spaces; an empty or non-numeric item throws FormatException.
      return value.Split(',').Select(s => int.Parse(s.Trim())).ToArray();
    }

    public static string MergeParamString(params int[] values)
    {
      // Joins without spaces: {50, 50, 500, 400} gives "50,50,500,400", which ParseParamString
      // reads back.
      return string.Join(",", values);
    }
  }
}
