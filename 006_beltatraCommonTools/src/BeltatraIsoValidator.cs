/*
 * Validates XML against a process-wide set of XSD schemas loaded from the iso20022 and
 * iso20022\tslc folders under the Xsd directory. Init builds the set, registering each listed file
 * under the targetNamespace of its schema element. Every public validate method then locks on that
 * set and hands a text reader to the private validate routine. That routine shares a static error
 * stream and error flag with the event handler, so all calls must run under the lock and Init must
 * come first. Without a log stream the first problem throws; with one, problems are written as
 * severity#line#position#?#message lines in code page 1251, followed by one summary exception.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using cos.Ufebs.Serialization;
using obveza.Logs;
using obveza.Tools;
using obveza.Ufebs.Serialization;
using beltatra.Cfg;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools.Properties;
using HashMap = beltatra.Cfg.HashMap;

namespace beltatra.Common.Tools
{
    public static class BeltatraIsoValidator
    {
        /// <summary>
        /// Created by Init and also used as the lock object by every validate call, so those calls
        /// throw before Init because locking on a null field throws.
        /// </summary>
        private static XmlSchemaSet _xmlSchemaSet;
        /// <summary>
        /// Set by the event handler and by the catch blocks of validate, and read once after
        /// reading to raise the summary exception; it is static, so it is only meaningful under the
        /// lock.
        /// </summary>
        private static bool bError;
        /// <summary>
        /// Log target for the current validate call only. When it is non-null the handler logs
        /// instead of throwing, and validate resets it to null in finally.
        /// </summary>
        private static Stream streamError;

        /// <summary>
        /// Zero before Init, so callers can test whether any schema was registered.
        /// </summary>
        public static int SchemaCount => _xmlSchemaSet == null ? 0 : _xmlSchemaSet.Count;

        /// <summary>
        /// Each call replaces any earlier set. The HashMap supplies the file names listed for each
        /// folder key, and the two folders are loaded in this order into the same set.
        /// </summary>
        public static void Init()
        {
            _xmlSchemaSet = new XmlSchemaSet();
            var hm = new HashMap();
            hm.Load();

            loadSchemaSet(hm.GetNames("Xsd\\iso20022"), Directories.Common.Xsd + "\\iso20022");
            loadSchemaSet(hm.GetNames("Xsd\\iso20022\\tslc"), Directories.Common.Xsd + "\\iso20022\\tslc");
        }

        public static bool HasSchemaForIso20022(string isoNamespace)
        {
            // Matches a target namespace, not a file name; it throws NullReferenceException if
            // Init has not run.
            return _xmlSchemaSet.Contains(isoNamespace);
        }

        /// <summary>
        /// A null or empty list adds nothing; otherwise each file is registered under the
        /// targetNamespace of its first element named schema.
        /// </summary>
        private static void loadSchemaSet(string[] arrXsdNames, string directory)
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
                    // Elements are scanned one by one until one with local name schema is found,
                    // whatever its prefix.
                    if (xr.LocalName != "schema")
                        continue;
                    string url = xr.GetAttribute("targetNamespace");
                    // A schema without targetNamespace is not added; break ends the scan of this
                    // file and the loop moves on to the next name.
                    if ((url == null) || (url.Length <= 0))
                        break;
                    // XmlSchemaSet.Add parses the file here, so a malformed or unreadable schema
                    // throws out of Init.
                    _xmlSchemaSet.Add(url, filename);
                    ObvezaLog.PrintFileName(LogMsgTypes.DLV2, Resource.beltatraCommLogSchemasLoadingCaption,
                                         arrXsdName, Resource.beltatraCommLogSchemaFileLoaded, url);
                    // Only the first schema element counts, and the rest of the file is not read.
                    break;
                }
                // The using declaration closes the reader also when Read or Add throws.
                xr.Close();
            }
        }

        #region Методы проверки
        /// <summary>
        /// With no log stream the validation exception is rethrown, which ends the read at the
        /// first error. With a stream the error is logged and reading continues, so every error in
        /// the document is collected.
        /// </summary>
        static void ValidationEventHandle(object sender, ValidationEventArgs args)
        {
            if (streamError == null)
                throw (args.Exception);
            // The sender is cast to IXmlLineInfo to get the line and position of the offending
            // node.
            writeLine((IXmlLineInfo)sender, args);
            bError = true;
        }

        static void writeLine(IXmlLineInfo xr, ValidationEventArgs args)
        {
            if (streamError == null)
                return;

            string sVal = string.Format("{0}#{1}#{2}#?#{3}\r\n",
                              //0=fatal-error; 1=error; 2=warning
                              args.Severity == XmlSeverityType.Error ? 1 : 0,
                              //line number
                              xr.LineNumber,
                              //line position
                              xr.LinePosition,
                              //message
                              args.Message);

            // Each line is encoded in code page 1251 before it is appended to the byte stream.
            byte[] buffer = Encoding.GetEncoding(1251).GetBytes(sVal);
            streamError.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Callers must hold the lock on the schema set, because this method swaps the shared
        /// static error stream and flag.
        /// </summary>
        static void validate(XmlTextReader xr, bool strong, Stream streamErr)
        {
            xr.WhitespaceHandling = WhitespaceHandling.All;
            // Checked on every call, so validating before Init, or after loading empty lists,
            // fails here instead of reading with nothing to check against.
            if (_xmlSchemaSet == null || _xmlSchemaSet.Count == 0)
                throw new ObvezaApplicationException(Resource.beltatraCommLogNoSchemasLoadedException);
            var xrsSettings = new XmlReaderSettings();
            xrsSettings.Schemas = _xmlSchemaSet;
            xrsSettings.ValidationType = ValidationType.Schema;
            xrsSettings.ValidationEventHandler += ValidationEventHandle;
            // No external resources are resolved, and a DOCTYPE makes the read throw an
            // XmlException, which the catch blocks below handle like any other read error.
            xr.XmlResolver = null;
            xr.DtdProcessing = DtdProcessing.Prohibit;
            xr.EntityHandling = EntityHandling.ExpandEntities;
            XmlReader xrValidator = XmlReader.Create(xr, xrsSettings);

            // Takes effect from here for this run only, so the handler sees the caller's stream.
            streamError = streamErr;
            try
            {
                // Reset for each run, because the static flag would otherwise carry over from the
                // previous document.
                bError = false;
                // If the first Read returns false on empty input, this check is skipped and no
                // error is raised.
                if (xrValidator.Read() && xrValidator.NodeType != XmlNodeType.XmlDeclaration)
                {
                    //XML Document should begin with <?xml.... declaration.
                    if (streamError != null)
                    {
                        string sVal = string.Format("{0}#{1}#{2}#?#{3}\r\n",
                                          //0=fatal-error; 1=error; 2=warning
                                          2,
                                          //line number
                                          xr.LineNumber,
                                          //line position
                                          xr.LinePosition,
                                          //message
                                          Resource.beltatraCommXmlSchemaDeclarationIsMissingException);

                        byte[] buffer = Encoding.GetEncoding(1251).GetBytes(sVal);
                        streamError.Write(buffer, 0, buffer.Length);
                        // With a log stream the missing declaration is recorded as severity 2 and
                        // reading continues.
                        bError = true;
                    } else
                        throw new XmlSchemaException(Resource.
                                                         beltatraCommXmlSchemaDeclarationIsMissingException);
                }
                while (xrValidator.Read())
                {
                    // In non-strong mode each Object element in namespace urn:cbr-ru:dsig:env:v1.1
                    // is skipped together with its subtree, so the loop does not visit its
                    // content.
                    if (!strong && ((xrValidator.NodeType == XmlNodeType.Element)
                        && (xrValidator.LocalName == "Object")
                        && (xrValidator.NamespaceURI == "urn:cbr-ru:dsig:env:v1.1")))
                        xrValidator.Skip();
                }
            }
            catch (XmlSchemaException xsex)
            {
                // Schema exceptions are never logged and pass through unchanged, including those
                // thrown by the handler or the declaration check when no log stream is set.
                throw;
            }
            catch (OutOfMemoryException oex)
            {
                // Out of memory is logged with severity 3 and no position.
                if (streamError != null)
                {
                    string sVal = string.Format("{0}#{1}#{2}#?#{3}\r\n",
                                      //0=fatal-error; 1=error; 2=warning
                                      3,
                                      //line number
                                      "?",
                                      //line position
                                      "?",
                                      //message
                                      oex.Message);

                    byte[] buffer = Encoding.GetEncoding(1251).GetBytes(sVal);
                    streamError.Write(buffer, 0, buffer.Length);
                    bError = true;
                }
                else
                    throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as malformed XML, is logged as severity 2 at the inner
                // reader's position. Reading stops here, so later problems are not collected.
                if (streamError != null)
                {
                    string sVal = string.Format("{0}#{1}#{2}#?#{3}\r\n",
                                      //0=fatal-error; 1=error; 2=warning
                                      2,
                                      //line number
                                      xr.LineNumber,
                                      //line position
                                      xr.LinePosition,
                                      //message
                                      ex.Message);

                    byte[] buffer = Encoding.GetEncoding(1251).GetBytes(sVal);
                    streamError.Write(buffer, 0, buffer.Length);
                    bError = true;
                }
                else
                    throw;
            }
            finally
            {
                // Flushed and cleared in every outcome, so the next call starts without a stale
                // log target.
                if (streamError != null)
                    streamError.Flush();
                streamError = null;
            }
            // With a log stream, any recorded problem still ends in this one summary exception
            // after logging.
            if (bError)
                throw new ObvezaApplicationException(Resource.beltatraCommValidationErrorsDetectedException);
        }

        /// <summary>
        /// Log lines collect in memory and are written to strLogFileName only if at least one was
        /// recorded, even when validate throws; a clean document leaves no file.
        /// </summary>
        public static void validateString(string document, string strLogFileName, bool strong)
        {
            var stream = new MemoryStream();

            try
            {
                lock (_xmlSchemaSet)
                {
                    validate(new XmlTextReader(new StringReader(document)), strong, stream);
                }
            }
            finally
            {
                if (stream.Length > 0)
                    File.WriteAllBytes(strLogFileName, stream.ToArray());
            }
        }

        /// <summary>
        /// No log stream is passed, so the first validation problem is thrown.
        /// </summary>
        public static void validateString(string xml, bool strong)
        {
            lock (_xmlSchemaSet)
            {
                validate(new XmlTextReader(new StringReader(xml)), strong, null);
            }
        }

        /// <summary>
        /// The file is opened read-only, shared for reading, and disposed after validation.
        /// </summary>
        public static void validateFile(string fileName, bool bStrong)
        {
            lock (_xmlSchemaSet)
            {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    validate(new XmlTextReader(fs), bStrong, null);
                }
            }
        }

        /// <summary>
        /// The object is serialized into memory with EDSerializer and rewound to position 0, so the
        /// reader starts at the beginning of the document.
        /// </summary>
        public static void validateObject(object ed, bool bStrong)
        {
            lock (_xmlSchemaSet)
            {
                using (var stream = new MemoryStream())
                {
                    new EDSerializer().Serialize(stream, ed);

                    stream.Seek(0, SeekOrigin.Begin);
                    validate(new XmlTextReader(stream), bStrong, null);
                }
            }
        }

        /// <summary>
        /// Reads dataStream from its current position without rewinding, unlike ValidateStream
        /// below.
        /// </summary>
        public static void validateStream(Stream dataStream, string strLogFileName, bool strong)
        {
            var stream = new MemoryStream();

            try
            {
                lock (_xmlSchemaSet)
                {
                    validate(new XmlTextReader(dataStream), strong, stream);
                }
            }
            finally
            {
                if (stream.Length > 0)
                    File.WriteAllBytes(strLogFileName, stream.ToArray());
            }
        }

        /// <summary>
        /// Проверка потока на соответствие схемам хранимым в XmlSchemaSet.
        /// </summary>        
        public static void ValidateStream(Stream dataStream, bool strong)
        {
            try
            {
                lock (_xmlSchemaSet)
                {
                    // Rewinds before reading and again in finally, so the stream must be seekable
                    // and is left at its start for the caller in every outcome.
                    dataStream.Seek(0, SeekOrigin.Begin);
                    validate(new XmlTextReader(dataStream), strong, null);
                }
            }
            finally
            {
                dataStream.Seek(0, SeekOrigin.Begin);
            }
        }

        #endregion
    }
}
