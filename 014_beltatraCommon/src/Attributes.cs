using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Text;

using beltatra.Common.Properties;

namespace beltatra.Common
{
	/// <summary>
	/// Attributes is a collection of type safe name/value pairs (of string type) 
	/// </summary>
	
	public class Attributes : DictionaryBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Attributes"/> class that is empty.
		/// </summary>
		public Attributes()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="Attributes"/> class that contains single attribute (name/value pair).
		/// </summary>
		/// <param name="key">Name of the attribute.</param>
		/// <param name="val">Value of the attribute.</param>
		public Attributes(string key, string val)
		{
			if(null != val)
				Dictionary[key] = val;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="Attributes"/> class and populates it with set of pairs (name/value) from params.
		/// </summary>
		/// <param name="attrs">List of name/value pairs (of even number).</param>
		/// <exception cref="ArgumentException">Thrown when odd number of parameters (strings) is passed to constructor</exception>
		/// <example> This sample shows how to use the Attributes constructor by passing multiple attribute pairs.
		/// <code>
		///	Attributes attrs = new Attributes(
		///		"id", "100", "Name", "Sample", "user_1", "user_111");
		/// </code>
		/// </example>
		public Attributes(params string[] attrs)
		{
			// Names and values alternate, so an odd count leaves a name without a value. For
			// example, three strings throw here.
			if(0 != attrs.Length % 2)
				throw new ArgumentException(Resource.pelreNoOddNumberOfParamsException);
			for(int i = 0; i < attrs.Length; i += 2)
			{
				// Pairs with a null value are skipped. A repeated name keeps the last non-null
				// value, for example ("a","1","a","2") yields a=2.
				if(null != attrs[i + 1])
					Dictionary[attrs[i]] = attrs[i + 1];
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Attributes"/> class and populates it with copy of attrs.
		/// </summary>
		/// <param name="attr"><see cref="Attributes"/> whose content to copy to new instance.</param>
		public Attributes(Attributes attr)
		{
			if(null != attr)
			{
				foreach(DictionaryEntry de in attr.Dictionary)
					this.Dictionary[de.Key] = de.Value;
			}
		}
		/// <summary>
		/// Gets or sets the specified value for the dictionary.
		/// </summary>
		/// <value>value.</value>
		public string this[string key]
		{
			get
			{
				// A missing key reads as null rather than throwing.
				if(!Dictionary.Contains(key))
					return null;
				return (string) Dictionary[key];
			}
			set
			{
				// A null value removes an existing key and is ignored for a missing one, so the
				// collection never stores a null value.
				if(Dictionary.Contains(key))
				{
					if(null == value)
					{
						Dictionary.Remove(key);
						return;
					}
					Dictionary[key] = value;
					return;
				}
				if(null != value)
					Dictionary.Add(key, value);
			}
		}

		/// <summary>
		/// This property returns true if Attributes is empty, false otherwise.
		/// </summary>
		public bool Empty
		{
			get {return Count == 0;}
		}
		/// <summary>
		/// Gets a value indicating the values associated with the dictionary.
		/// </summary>
		/// <value>value indicating the values.</value>
		public ICollection Values {get{return Dictionary.Values;}}
		/// <summary>
		/// This method returns string presentation of the <see cref="Attributes"/> class instance 
		/// in a form of name=value pairs separated byspace.
		/// </summary>
		/// <returns>String presentation of the <see cref="Attributes"/> class instance</returns>
		public override string ToString()
		{
			string ret = "";
			foreach(DictionaryEntry de in Dictionary)
			{
				// Each pair is followed by a space, so the result ends with a trailing space, for
				// example "a=1 b=2 ". An empty collection yields "".
				ret += (string) de.Key + "=" + (string) de.Value + " ";
			}
			return ret;
		}
		/// <summary>
		/// Returns a new <see cref="Attributes"/> instance as sum of two <see cref="Attributes"/>.
		/// </summary>
		/// <param name="a1"><see cref="Attributes"/> to add.</param>
		/// <param name="a2"><see cref="Attributes"/> to add.</param>
		/// <returns>Result <see cref="Attributes"/>.</returns>
		public static Attributes operator +(Attributes a1, Attributes a2)
		{
			Attributes ret = new Attributes(a1);
			// Values from a2 override a1 on equal names, and names unique to either side are kept.
			// a1 may be null because the copy constructor accepts it, but a2 must not be null.
			foreach(DictionaryEntry de in a2.Dictionary)
			{
				ret[(string) de.Key] = (string) de.Value;
			}
			return ret;
		}

		/// <summary>
		///  Returns a new <see cref="Attributes"/> instance which is a copy of a1 where the values of attributes also present in a2 are taken from a2.
		/// </summary>
		/// <param name="a1"><see cref="Attributes"/> to copy.</param>
		/// <param name="a2"><see cref="Attributes"/> whose values override the common attributes.</param>
		/// <returns>Result <see cref="Attributes"/>.</returns>
		public static Attributes operator |(Attributes a1, Attributes a2)
		{
			Attributes ret = new Attributes(a1);
			// Only names already in a1 are visited, so names found only in a2 are never added.
			// Where a2 holds a name, its value replaces a1's. For example, {x=1,y=2} | {y=9,z=3}
			// gives {x=1,y=9}.
			foreach(DictionaryEntry de in a1.Dictionary)
			{
				if(a2.Dictionary.Contains((string) de.Key))
					ret[(string) de.Key] = a2[(string) de.Key];
			}
			return ret;
		}
		/// <summary>
		/// This method performs check if specified attributes collection(name/value pairs) is fully 
		/// included in corresponding collection of current instnace of the <see cref="Attributes"/> class.
		/// </summary>
		/// <param name="a">Attributes to compare</param>
		/// <returns>True is specified collection is included false if not</returns>
		public bool Contains(Attributes a)
		{
			if(null != a)
			{
				foreach(DictionaryEntry de in a.Dictionary)
				{
					String key = (string) de.Key;
					String val1 = this[key];
					String val2        = (string) de.Value;
					// The comparison is exact and culture-sensitive. A missing name in this
					// instance fails the match, and a null or empty argument always matches.
					if(null == val1 || val1.CompareTo(val2) != 0)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// This method performs check if specified attribute is in the attribute collection of the <see cref="Attributes"/> class.
		/// </summary>
		/// <param name="key">Attribute to check if its contained in collection.</param>
		/// <returns>True if attribute specified in parameter is included and false if not.</returns>
		public bool Contains(string key)
		{
			return Dictionary.Contains(key);
		}
		/// <summary>
		/// This method performs check (partial) if specified attributes collection(name/value pairs) is fully 
		/// included by one of values in corresponding collection of current instnace of the <see cref="Attributes"/> class.
		///This operation is used to perform filtering checks 
		///using one or more rules, on the Attributes of an object.
		/// Process: Each object of the given ObjectIF class has some attributes.
		/// A predefined filter for that attribute's allowable value (filter specification) may exist.
		/// Only if the value of the object's attribute(meets those criteria and is in that allowable set) 
		/// is used, will the action be allowed. 
		/// </summary>
		/// <param name="a">Attribute to compare.</param>
		/// <returns>True if value of each attribute specified in parameters is a substring of value of corresponding attribute in this collection.</returns>
		public bool Like(Attributes a)
		{
			if(a != null)
			{
				foreach(DictionaryEntry de in a.Dictionary)
				{
					String key = (string) de.Key;
					String val1 = this[key];
					String val2 = (string) de.Value;
					// This is substring matching, so "ab" matches a stored "cabin". An empty value
					// in the argument matches any value that is present.
					if(null == val1 || val1.IndexOf(val2) < 0)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Serializes the specified stream.
		/// </summary>
		/// <param name="s">Stream.</param>
		public void Serialize(Stream s)
		{
			// The document is written in code page 1251, so characters outside that page are
			// written as character references or are lost. Each name becomes an element name, so
			// names must be valid XML names.
			XmlTextWriter writer = new XmlTextWriter(s, Encoding.GetEncoding(1251));
			writer.WriteStartDocument();
			writer.WriteStartElement("Attributes");
			foreach(DictionaryEntry de in Dictionary)
				writer.WriteElementString((string) de.Key, (string) de.Value);
			writer.WriteEndElement();
			writer.WriteEndDocument();
			// Closing the writer also closes the stream passed in.
			writer.Close();
		}
		/// <summary>
		/// Deserializes the specified stream.
		/// </summary>
		/// <param name="s">Specified stream.</param>
		public void Deserialize(Stream s)
		{
			XmlTextReader reader = new XmlTextReader(s);
			// External resources are not fetched while reading.
			reader.XmlResolver = null;
			String name = null, val = null;
			while(reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
					// Only the most recent element name is remembered, so text is assigned to the
					// innermost element just opened. Text directly under the root would be stored
					// under "Attributes". Existing entries are merged rather than cleared, and
					// elements with no text add nothing.
					name = reader.LocalName;
					break;
					case XmlNodeType.Text:
					val = reader.Value;
					this[name] = val;
					break;
				}
			}
			reader.Close();
		}
	}
	/// <summary>
	/// TempFileStream class provides methods for clean up of temp files at the process end.
	/// </summary>
	public class TempFileStream : FileStream
	{
		private string strFileName;

		/// <summary>
		/// Initializes a new instance of the <see cref="TempFileStream"/> class.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="mode">File mode.</param>
		/// <param name="access">File access.</param>
		/// <param name="share">File share.</param>
		public TempFileStream(string fileName, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share) : base(fileName, mode, access, share)
		{
			strFileName = fileName;
		}
		/// <summary>
		/// This is destructor of the class. It closes the stream and deletes the file
		/// unless the instance was detached.
		/// </summary>
		~TempFileStream()
		{
			try
			{
				// Once Detach has cleared the name, the finalizer neither closes nor deletes. The
				// stream is closed first because a file held open by this stream cannot be
				// deleted. Any failure is swallowed so that an exception never escapes the
				// finalizer thread.
				if(null != this.strFileName && File.Exists(strFileName))
				{
					this.Close();
					System.IO.File.Delete(strFileName);
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Detaches this instance.
		/// </summary>
		public void Detach()
		{
			// After this the file survives collection of the stream, and the caller becomes
			// responsible for removing it.
			strFileName = null;
		}

	}
}
