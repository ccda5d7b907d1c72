/*
 * Validates XML against a static schema set built from the files listed under the Xsd key and
 * folder, with an optional strict mode. Init loads the set, Done drops it, and each public
 * validate method locks on the set and hands a text reader to the private validate routine. That
 * routine shares a static error stream and error flag with the event handler. Without a log stream
 * the first problem throws; with one, problems are appended as severity#line#position#?#message
 * lines in code page 1251, followed by one summary exception. Strict mode adds checks on node
 * kinds, reserved attribute namespaces and namespaces absent from the set.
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
    /// <summary>
    /// Static validator over schemas listed directly under the Xsd root. Unlike BeltatraIsoValidator,
    /// strict mode also checks node kinds and namespaces and reports schema warnings.
    /// </summary>
    public static class BeltatraVal
    {
        /// <summary>
        /// Null before Init and after Done. Every validate call locks on it, so those calls throw
        /// while it is null.
        /// </summary>
        static XmlSchemaSet xss;
        static string logFileName;
        /// <summary>
        /// This flag and streamError are static and shared with the event handler, so they are only
        /// meaningful under the lock on xss.
        /// </summary>
        static bool bError;
        /// <summary>
        /// When non-null, the handler logs instead of throwing; validate resets it to null in
        /// finally.
        /// </summary>
        static Stream streamError;

        /// <summary>
        /// Each call replaces any earlier set, so a second call reloads from scratch.
        /// </summary>
        public static void Init()
        {
            xss = new XmlSchemaSet();
			HashMap hm = new HashMap();
			hm.Load();
            loadSchemaSet(hm.GetNames("Xsd"), Directories.Common.Xsd);
        }

        /// <summary>
        /// загружает схемы из перечня, т.е. формирует набор схем для валидации
        /// </summary>
        private static void loadSchemaSet(string[] arrXsdNames, string directory)
        {
            if ((arrXsdNames == null) || (arrXsdNames.Length == 0))
                return;
            foreach (string arrXsdName in arrXsdNames)
            {
                string filename = Path.Combine(directory, arrXsdName);
                using var xr = new XmlTextReader(filename);
                // Reads until the first element named schema, whose targetNamespace becomes the
                // key in the set.
                while (xr.Read())
                {
                    if (xr.NodeType != XmlNodeType.Element)
                        continue;
                    if (xr.LocalName != "schema")
                        continue;
                    string url = xr.GetAttribute("targetNamespace");
                    // A missing or empty targetNamespace leaves the file out of the set.
                    if ((url == null) || (url.Length <= 0))
                        break;
                    // Add parses the file, so a broken schema makes Init throw.
                    xss.Add(url, filename);
                    ObvezaLog.PrintFileName(LogMsgTypes.DLV2, Resource.beltatraCommLogSchemasLoadingCaption,
                                         arrXsdName, Resource.beltatraCommLogSchemaFileLoaded, url);
                    break;
                }
                xr.Close();
            }
        }
        /// <summary>
        /// After Done, SchemaCount is 0 and every validate method fails because it locks on the
        /// null set; Init must run again first.
        /// </summary>
        public static void Done()
        {
            xss = null;
        }

        public static int SchemaCount => xss == null ? 0 : xss.Count;

        public static string LogFileName => logFileName;

        #region Методы проверки
        /// <summary>
        /// With no log stream, the first validation error throws, as does a warning in strict mode.
        /// With a stream, it is logged and reading goes on.
        /// </summary>
        private static void ValidationEventHandle(object sender, ValidationEventArgs args)
        {
            if (streamError == null)
                throw (args.Exception);
            writeLine((IXmlLineInfo)sender, args);
            bError = true;
        }
      
        private static void writeLine(IXmlLineInfo xr, ValidationEventArgs args)
        {
            if (streamError == null)
                return;

            string sVal = string.Format("{0}#{1}#{2}#?#{3}\r\n",
                              //0=fatal-error; 1=error; 2=warning
                              args.Severity == XmlSeverityType.Error ? 1 : 2,
                              //line number
                              xr.LineNumber,
                              //line position
                              xr.LinePosition,
                              //message
                              args.Message);

            byte[] buffer = Encoding.GetEncoding(1251).GetBytes(sVal);
            streamError.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Callers must hold the lock on xss, because this method replaces the shared static error
        /// stream and flag.
        /// </summary>
        private static void validate(XmlTextReader xr, bool strong, Stream streamErr)
        {
            xr.WhitespaceHandling = WhitespaceHandling.All;
            // Fails fast when Init loaded no schemas, so a document is never read with nothing to
            // check against.
            if (xss == null || xss.Count == 0)
                throw new ObvezaApplicationException(Resource.beltatraCommLogNoSchemasLoadedException);
            var xrsSettings = new XmlReaderSettings();
            xrsSettings.Schemas = xss;
            xrsSettings.ValidationType = ValidationType.Schema;
            // Strict mode also raises schema warnings. Without a stream each one throws, and with
            // a stream each one is logged with severity 2.
            xrsSettings.ValidationFlags = strong ? XmlSchemaValidationFlags.ReportValidationWarnings : XmlSchemaValidationFlags.None;
            xrsSettings.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandle);
            // No external resources are resolved, and a DOCTYPE makes the read throw an
            // XmlException, which the catch blocks treat like other read errors.
            xr.XmlResolver = null;
            xr.DtdProcessing = DtdProcessing.Prohibit;
            xr.EntityHandling = EntityHandling.ExpandEntities;
            XmlReader xrValidator = XmlReader.Create(xr, xrsSettings);

            streamError = streamErr;

            try
            {
                // Reset for each run, because the flag is static.
                bError = false;
                // If the first Read returns false on empty input, this check is skipped and the
                // document passes.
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
                        bError = true;
                    } else
                        throw new XmlSchemaException(Resource.
                                                         beltatraCommXmlSchemaDeclarationIsMissingException);
                }
                while (xrValidator.Read())
                {
                    // Non-strong mode skips every Object element in namespace
                    // urn:cbr-ru:dsig:env:v1.1 with its subtree. The strict checks below never
                    // meet those nodes, since they run only in strong mode.
                    if (!strong && ((xrValidator.NodeType == XmlNodeType.Element)
                        && (xrValidator.LocalName == "Object")
                        && (xrValidator.NamespaceURI == "urn:cbr-ru:dsig:env:v1.1")))
                        xrValidator.Skip();

                    // strong-проверки
                    if (strong && (xrValidator.NodeType == XmlNodeType.CDATA ||
                        xrValidator.NodeType == XmlNodeType.Comment ||
                        xrValidator.NodeType == XmlNodeType.ProcessingInstruction ||
                        xrValidator.NodeType == XmlNodeType.DocumentType))
                    {
                        // The generic catch below catches this exception. With a log stream it
                        // becomes a severity 2 line and reading stops, so only the first strict
                        // violation is recorded.
                        throw new ObvezaApplicationException(
                            String.Format(Resource.beltatraCommIllegalXmNodeException, xrValidator.NodeType));
                    }

                    if (strong && xrValidator.NodeType == XmlNodeType.Element && xrValidator.HasAttributes)
                    {
						// Each attribute is visited by index. Attributes in the xsi or xml
						// namespaces are refused, for example xsi:schemaLocation or xml:lang.
						for (int i = 0; i < xrValidator.AttributeCount; i++)
						{
							xrValidator.MoveToAttribute(i);
							if (xrValidator.NamespaceURI == "http://www.w3.org/2001/XMLSchema-instance" ||
								xrValidator.NamespaceURI == "http://www.w3.org/XML/1998/namespace")
							{
								throw new ObvezaApplicationException(
									String.Format(Resource.beltatraCommIllegalXmNamespaceException, xrValidator.Name,
												  xrValidator.NamespaceURI));
							}
							// Prefixed declarations such as xmlns:p must name a namespace in the
							// set. The default xmlns has an empty prefix and is not checked here,
							// but elements that use it are checked below.
							if (xrValidator.Prefix == "xmlns" && !String.IsNullOrEmpty(xrValidator.Value) &&
								!xss.Contains(xrValidator.Value))
							{
								throw new ObvezaApplicationException(
									String.Format(Resource.beltatraCommUndefinedXmNamespaceDefinitionException,
												  xrValidator.Value));
							}
						}
						// Returns the reader to the element, so the next Read continues after it
						// rather than from the last attribute.
						xrValidator.MoveToElement();
                    }

                    // Elements whose namespace is not in the set are refused; elements with no
                    // namespace pass this check.
                    if (strong && xrValidator.NodeType == XmlNodeType.Element &&
                        !String.IsNullOrEmpty(xrValidator.NamespaceURI) &&
                        !xss.Contains(xrValidator.NamespaceURI))
                    {
                        throw new ObvezaApplicationException(
                            String.Format(Resource.beltatraCommUndefinedXmNamespaceUsingException, xrValidator.Name,
                                          xrValidator.NamespaceURI));
                    }
                }
            }
            catch (XmlSchemaException)
            {
                // Schema exceptions pass through unchanged and are never logged.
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
                // Other failures, including the strict-mode exceptions above and malformed XML,
                // are logged as severity 2 at the inner reader's position.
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
                // Flushed and cleared in every outcome, so the next call does not see a stale log
                // target.
                if (streamError != null)
                    streamError.Flush();
                streamError = null;
            }
            // With a log stream, any logged problem still ends in this summary exception.
            if (bError)
                throw new ObvezaApplicationException(Resource.beltatraCommValidationErrorsDetectedException);
        }

        public static void validateFile(string fileName, bool bStrong)
        {
            validateFile(fileName, bStrong, null);
        }

        /// <summary>
        /// The caller owns streamError: it is flushed but left open, and the lock is held for the
        /// whole read.
        /// </summary>
        public static void validateFile(string fileName, bool bStrong, Stream streamError)
        {
            lock (xss)
            {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    validate(new XmlTextReader(fs), bStrong, streamError);
                }
            }
        }

        /// <summary>
        /// Lines are buffered in memory and saved to strLogFileName only if at least one was
        /// written, even when validation throws.
        /// </summary>
        public static void validateFile(string fileName, string strLogFileName, bool bStrong)
        {
            var stream = new MemoryStream();

            try
            {
                validateFile(fileName, bStrong, stream);
            }
            finally
            {
                if (stream.Length > 0)
                    File.WriteAllBytes(strLogFileName, stream.ToArray());
            }
        }

        /// <summary>
        /// Serializes the object into memory, rewinds to 0 and validates the resulting document
        /// under the lock.
        /// </summary>
        public static void validateObject(object ed, bool bStrong)
        {
            lock (xss)
            {
                using (MemoryStream s = new MemoryStream())
                {
                    new EDSerializer().Serialize(s, ed);

                    s.Seek(0, SeekOrigin.Begin);
                    validate(new XmlTextReader(s), bStrong, null);
                }
            }
        }

        /// <summary>
        /// Reads from the stream's current position and does not rewind it afterwards.
        /// </summary>
        public static void validateStream(Stream s, bool bStrong)
        {
            lock (xss)
            {
                validate(new XmlTextReader(s), bStrong, null);
            }
        }

        /// <summary>
        /// isWarningChecked is used as strict mode.
        /// </summary>
        public static void ValidateStream(Stream inputStream, string logFileName, bool isWarningChecked)
        {
            var stream = new MemoryStream();
            try
            {
                // Rewinds before reading and again in finally, so the stream must be seekable and
                // is left at its start. The log file is written only when something was recorded.
                inputStream.Seek(0, SeekOrigin.Begin);
                lock (xss)
                    validate(new XmlTextReader(inputStream), isWarningChecked, stream);
            }
            finally
            {
                inputStream.Seek(0, SeekOrigin.Begin);
                if (stream.Length > 0)
                    File.WriteAllBytes(logFileName, stream.ToArray());
            }
        }

        #endregion
    }
}
