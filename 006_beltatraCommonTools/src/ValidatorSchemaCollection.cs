/*
 * Holds one schema set for the files listed under one Xsd subfolder, with the names taken from a
 * HashMap loaded in the constructor. loadSchemas maps a subfolder name to both the HashMap key and
 * the folder path, then registers each file under the targetNamespace of its schema element.
 * Validate reads a whole stream through that set under a per-instance lock.
 */
using System.IO;
using System.Xml;
using System.Xml.Schema;
using beltatra.Cfg;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools.Properties;
using obveza.Logs;

namespace beltatra.Common.Tools
{
    /// <summary>
    /// Instance-based schema set for one Xsd subfolder; Validate locks on Lock.
    /// </summary>
    class ValidatorSchemaCollection
	{
        private readonly XmlSchemaSet SchemaCollection;

        private readonly HashMap HashCollection;

        public int Count => SchemaCollection.Count;

        /// <summary>
        /// Per-instance lock taken by Validate, so separate instances do not block each other.
        /// </summary>
        public object Lock { get; private set; }
        /// <summary>
		/// Создает ссылку на коллекцию схем
		/// </summary>
		public ValidatorSchemaCollection()
		{
            Lock = new object();
			SchemaCollection = new XmlSchemaSet();
            HashCollection = new HashMap();
            HashCollection.Load();
		}

        /// <summary>
        /// Загружает схемы в коллекцию схем
        /// </summary>
        /// <param name="xsd_subfolder">Директория расположения схем валидации в каталоге Xsd</param>
        public void loadSchemas(string xsd_subfolder)
        {
            // Example: subfolder iso20022 gives key Xsd\iso20022 and the Xsd root combined with
            // iso20022; a null or empty name uses the Xsd root for both.
            string hash_subfolder = "Xsd";
            string xsd_folder = Directories.Common.Xsd;
            if (!string.IsNullOrEmpty(xsd_subfolder))
            {
                hash_subfolder = hash_subfolder + "\\" + xsd_subfolder;
                xsd_folder = Path.Combine(xsd_folder, xsd_subfolder);
            }
            loadSchemas(HashCollection.GetNames(hash_subfolder), xsd_folder);
		}

        /// <summary>
        /// Reads the document through the schemas; the first error throws.
        /// </summary>
        public void Validate(Stream stream)
        {
            // No event handler is attached, so the first validation error is thrown. The reader
            // starts at the stream's current position, and because CloseInput defaults to false,
            // disposing it leaves the stream open.
            var settings = new XmlReaderSettings { Schemas = SchemaCollection, ValidationType = ValidationType.Schema };
            lock (Lock)
                using (XmlReader xr = XmlReader.Create(stream, settings))
                    while (xr.Read()) { }
        }

        private void loadSchemas(string[] arrXsdNames, string directory)
        {
            if ((arrXsdNames == null) || (arrXsdNames.Length == 0))
                return;
            foreach (string arrXsdName in arrXsdNames)
            {
                string filename = Path.Combine(directory, arrXsdName);
                using var xr = new XmlTextReader(filename);
                while (xr.Read())
                {
                    if (xr.NodeType != XmlNodeType.Element)
                        continue;
                    if (xr.LocalName != "schema")
                        continue;
                    string url = xr.GetAttribute("targetNamespace");
                    // Files without targetNamespace are not added.
                    if ((url == null) || (url.Length <= 0))
                        break;
                    // Add parses the schema, so a broken file throws out of loadSchemas.
                    SchemaCollection.Add(url, filename);
                    ObvezaLog.PrintFileName(LogMsgTypes.DLV2, Resource.beltatraCommLogSchemasLoadingCaption,
                                         arrXsdName, Resource.beltatraCommLogSchemaFileLoaded, url);
                    break;
                }
                xr.Close();
            }
        }
	}
}
