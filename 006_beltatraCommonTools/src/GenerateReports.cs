/*
 * Renders UFEBS-style electronic messages as text pages inside an XML report document written in
 * code page 1251. The messages include ED messages, SOAP envelope headers and tickets, and signed
 * ED2001 envelopes. TransformString, TransformStream and GenRepSelectDoc each follow the same
 * fixed order: GenerateTitle opens the report and data elements, every document passes through
 * AddTransData, and GenerateEnd closes what the title opened. AddTransData sends ED messages to
 * GenEDRep, which deserializes them and picks a per-type layout method. Container messages split
 * into a summary fragment plus one fragment per embedded document unless table mode is on; other
 * types go through GenOneEDRep, which tries the incoming and then the outgoing layouts. Shared
 * helpers lay out caption/value columns, wrap text, print referenced-message blocks and convert
 * dates and times.
 */
namespace beltatra.Common.Tools
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using obveza.Logs;
    using obveza.Tools;
    using obveza.Ufebs;
    using obveza.Ufebs.Enums;
    using obveza.Ufebs.Serialization;
    using beltatra.Cfg.ConfigMappers;
    using ConfigMappers = beltatra.Cfg.ConfigMappers;
    using beltatra.Cfg.Helpers;
    using beltatra.Common.Tools.Properties;
    using beltatra.Stg;
    using beltatra.Usr;
    using Transformator;
    using cos.Ufebs;

    public static class GenerateReports
    {
        /// <summary>
        /// Date-time layout used by GetSoapTime: two-digit day, month, four-digit year, then hours
        /// on a 24-hour clock, minutes and seconds.
        /// </summary>
        private static readonly string _dateMask = "dd.MM.yyyy HH:mm:ss";
        /// <summary>
        /// Two-column layout for SOAP header lines: the caption is left-aligned and padded to 56
        /// characters and the value follows directly, so values start in column 57 unless a caption
        /// is longer.
        /// </summary>
        private static readonly string strFormat = "{0,-56}{1}";
        /// <summary>
        /// Line width passed to WriteNameValue by the message layouts; 76 / 2 = 38 gives a
        /// 41-character caption column and a 35-character value column.
        /// </summary>
        private static readonly int _paperWidth = 76;

        #region ED2xx

        /// <summary>
        /// Writes the ED201 section: upper-cased description, the common header from
        /// WriteTitleEsid, control code and control time, then the annotation and the optional
        /// texts wrapped into chunks, and finally the referenced message block when EDRefID is
        /// present.
        /// </summary>
        private static void GenerateED201(ED201 ed, StreamWriter sw)
        {
            // Wrap width for every free-text block in this method; each chunk is written through
            // the appendix resource format, one line per chunk.
            int strLen = 73;
            sw.WriteLine(GetEDDesc(DocTypes.ED201));
            WriteTitleEsid(ed, sw);
            sw.WriteLine();
            sw.WriteLine(Resource.beltatraCommControlResultCode, ed.CtrlCode);

            // The control time is converted by the helper with the configured UseTransTime flag
            // and the shared date-time mask, so its printed form depends on configuration.
            sw.WriteLine(Resource.beltatraCommED201DetailsLine2, GenerateReportsHelper.StringToDateTime(ed.CtrlTime, ConfigMappers.beltatraCfg.Processing.UseTransTime, "dd.MM.yyyy HH:mm:ss"));

            // Unlike the two blocks below, the annotation block has no null check: its heading and
            // chunks are always written.
            string[] tempStr = GenerateReportsHelper.StrSplit200(ed.Annotation, strLen);
            sw.WriteLine(Resource.beltatraCommED201DetailsLine3);
            foreach (string temp1 in tempStr)
                sw.WriteLine(Resource.beltatraCommED201DetailsLineAppendix, temp1);

            // The diagnostic text is optional and printed only when present, wrapped to the same
            // 73-character width.
            if (ed.ErrorDiagnostic != null)
            {
                string[] tempStr2 = GenerateReportsHelper.StrSplit200(ed.ErrorDiagnostic, strLen);
                sw.WriteLine(Resource.beltatraCommED201DetailsLine4);
                foreach (string temp2 in tempStr2)
                    sw.WriteLine(Resource.beltatraCommED201DetailsLineAppendix, temp2);
            }
            // MsgID, when present, is wrapped to the same 73-character width as the other texts.
            if (ed.MsgID != null)
            {
                string[] tempStr2 = GenerateReportsHelper.StrSplit200(ed.MsgID, strLen);
                sw.WriteLine(Resource.beltatraCommED201DetailsLine4);
                foreach (string temp2 in tempStr2)
                    sw.WriteLine(Resource.beltatraCommED201DetailsLineAppendix, temp2);
            }

            // Two blank lines end the body; WriteEDRefID adds one more blank line of its own
            // before its caption.
            sw.WriteLine();
            sw.WriteLine();

            if (ed.EDRefID != null)
                WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.EDRefID);
        }

        #endregion

        #region ED5xx

        /// <summary>
        /// Writes the ED501 section. The proprietary document and the optional attachment are
        /// decoded from Base64 only to print their sizes in bytes; their content never reaches the
        /// report. Invalid Base64 throws FormatException out of this method, because nothing here
        /// catches it.
        /// </summary>
        private static void GenerateED501(ED501 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED501));
            WriteTitleEsid(ed, sw);
            sw.WriteLine();
            // The caption joins two resources and appends a two-space separator before the
            // receiver placeholder.
            sw.WriteLine(Resource.beltatraCommMessReceiverID + Resource.beltatraCommMessReceiverIDAppendix + ":  " + "{0}", ed.ActualReceiver);

            byte[] tmpArr = Convert.FromBase64String(ed.ProprietoryDocument);
            sw.WriteLine(Resource.beltatraCommLogED501DetailsLine2, tmpArr.Length);

            // The attachment is optional, so an empty or missing value skips its size line instead
            // of reaching the decoder.
            if (!string.IsNullOrEmpty(ed.ProprietoryAttachment))
            {
                tmpArr = Convert.FromBase64String(ed.ProprietoryAttachment);
                sw.WriteLine(Resource.beltatraCommLogED501DetailsLine3, tmpArr.Length);
            }

            if (ed.InitialED != null)
            {
                sw.WriteLine();
                WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.InitialED);
            }
            sw.WriteLine();
        }

        /// <summary>
        /// Writes ED503, which carries embedded SWIFT documents. With table false, the summary goes
        /// into its own page fragment keyed by EDNo, followed by one page fragment per container
        /// holding the filtered document text. With table true, only the summary is written, inside
        /// a bare CDATA section.
        /// </summary>
        private static void GenerateED503(ED503 ed, StreamWriter sw, bool table)
        {
            if (!table)
            {
                // What is opened here must be balanced at the end: the non-table branch closes
                // with ]]></fragment> and the table branch with ]]>, so each path writes exactly
                // one matching close.
                sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", ed.EDNo);
                sw.WriteLine("<![CDATA[$newPage");
            }
            else
                sw.WriteLine("<![CDATA[");

            sw.WriteLine(GetEDDesc(DocTypes.ED503));
            sw.WriteLine();
            // Each header field goes through WriteNameValue with the shared 76-character width, so
            // long captions and values wrap within their own columns rather than widening the
            // line.
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID + Resource.beltatraCommMessReceiverIDAppendix, ed.EDAuthor);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogED503DetailsLine4, ed.SenderSWIFTBIC);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID + Resource.beltatraCommMessReceiverIDAppendix, ed.ActualReceiver);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogED503DetailsLine6, ed.ReceiverSWIFTBIC);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogED503DetailsLine7, ed.SWIFTContainerQuantity);
            // Only the literal strings 1 and true, the two xs:boolean forms of true, print as yes;
            // null, 0, false or any other text print as no.
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogIsNotice, ed.IsNotice != null && (ed.IsNotice == "1" || ed.IsNotice == "true") ? Resource.beltatraCommAnswerYes : Resource.beltatraCommAnswerNo);
            sw.WriteLine(Resource.beltatraCommLogED503DetailsLine8);
            sw.WriteLine(" -----------------------");
            sw.WriteLine(Resource.beltatraCommLogED503DetailsLine9);

            // Separator and row are both 25 characters wide: a bar, a 5-wide format type padded by
            // one space on each side, a bar, then a 10-wide session number after three spaces and
            // before two, and a closing bar. Values longer than their width widen the row rather
            // than being cut.
            sw.WriteLine("|-------|---------------|");
            foreach (SwiftContainer temp in ed.SWIFTContainer)
            {
                sw.WriteLine("| {0,5} |   {1, 10}  |", temp.FormatType, temp.TerminalSessionNum);
            }
            sw.WriteLine(" -----------------------");
            
            if (ed.InitialED != null)
            {
                sw.WriteLine();
                WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.InitialED);
                sw.WriteLine();
            }
            if (!table)
            {
                sw.WriteLine("]]></fragment>");
                // Each container gets its own page fragment, named after its format type, in the
                // same order as the table rows above.
                for (int i = 0; i < ed.SWIFTContainer.Count; i++)
                {
                    sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", ed.SWIFTContainer[i].FormatType);
                    sw.WriteLine("<![CDATA[$newPage");
                    string nowStr = "";
                    try
                    {
                        nowStr = ed.SWIFTContainer[i].SWIFTDocument;

                        // Keeps letters, digits, whitespace, symbols and punctuation and drops
                        // everything else. This removes control characters other than whitespace,
                        // which XML 1.0 does not allow anywhere in a document, CDATA included. The
                        // text is written as stored, without the Base64 decoding that ED514
                        // applies.
                        string clean = new string(Array.FindAll(nowStr.ToCharArray(), (c => char.IsLetterOrDigit(c)
                                                              || char.IsWhiteSpace(c)
                                                              || char.IsSymbol(c)
                                                              || char.IsPunctuation(c))));
                        sw.WriteLine(clean);
                    }
                    catch (Exception ex)
                    {
                        // Any failure, such as a null document making ToCharArray throw, is
                        // printed inside the same fragment, wrapped to 69 characters per line. The
                        // fragment is still closed and the remaining containers are still written.
                        nowStr = Resource.beltatraCommInvalidED503ED514Exception + ex.Message;
                        WriteLines(sw, "", 70, nowStr);
                    }
                    sw.WriteLine("]]></fragment>");
                }
            }
            else
                sw.WriteLine("]]>");
        }

        /// <summary>
        /// Same fragment rules as ED503 but for TSLC containers: the table is 57 characters wide,
        /// and each container fragment holds the text that the message's own FromBase64ToString
        /// produces from the document.
        /// </summary>
        private static void GenerateED504(ED504 ed, StreamWriter sw, bool table)
        {
            if (!table)
            {
                sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", ed.EDNo);
                sw.WriteLine("<![CDATA[$newPage");
            }
            else
                sw.WriteLine("<![CDATA[");

            sw.WriteLine(GetEDDesc(DocTypes.ED504));
            sw.WriteLine();
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID + Resource.beltatraCommMessReceiverIDAppendix, ed.EDAuthor);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID + Resource.beltatraCommMessReceiverIDAppendix, ed.ActualReceiver);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommNumOfTSLCMess, ed.TSLCContainerQuantity);

            sw.WriteLine(Resource.beltatraCommTSLCMessages);
            sw.WriteLine(" ------------------------------------------------------");
            sw.WriteLine(Resource.beltatraCommED504TableCaption);
            sw.WriteLine("|-----------------|-------------------------------------|");
            foreach (TslcContainer temp in ed.TSLCContainer)
            {
                // The row is 57 characters wide, matching the separator above: a bar, a 15-wide
                // format type with a space on each side, a bar, a 35-wide session number with a
                // space on each side, and a closing bar.
                sw.WriteLine("| {0,15} | {1,35} |", temp.FormatType, temp.TerminalSessionNum);
            }
            sw.WriteLine(" -------------------------------------------------------");
            if (ed.InitialED != null)
            {
                sw.WriteLine();
                WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.InitialED);
                sw.WriteLine();
            }
            if (!table)
            {
                sw.WriteLine("]]></fragment>");
                // The second pass over the same list gives each TSLC document its own page
                // fragment; a decoding failure in one document is caught and printed, so later
                // documents still print.
                foreach (TslcContainer temp in ed.TSLCContainer)
                {
                    sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", temp.FormatType);
                    sw.WriteLine("<![CDATA[$newPage");
                    string errMsg = "";
                    try
                    {
                        sw.WriteLine(ed.FromBase64ToString(temp.TSLCDocument));
                    }
                    catch (Exception ex)
                    {
                        errMsg = Resource.beltatraCommDisplayMessageFailedException + ex.Message;
                        WriteLines(sw, "", 70, errMsg);
                    }
                    sw.WriteLine("]]></fragment>");
                }
            }
            else
                sw.WriteLine("]]>");
        }

        /// <summary>
        /// Writes the ED505 control result: common header and referenced message, then a table with
        /// one row per terminal session holding its control code, followed by its wrapped
        /// annotation and error codes. The table appears only when control entries exist.
        /// </summary>
        private static void GenerateED505(ED505 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED505));
            WriteTitleEsid(ed, sw);
            sw.WriteLine();
            WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.EDRefID);
            sw.WriteLine();
            if (ed.TSLCDocCtrlInfo != null && ed.TSLCDocCtrlInfo.Count > 0)
            {
                sw.WriteLine(Resource.beltatraCommTSLCMessMonInfo);
                sw.WriteLine(" -------------------------------------------------------------");
                sw.WriteLine(Resource.beltatraCommED505TableCaption);
                sw.WriteLine("|-----------------------------------|-------------------------|");
                foreach (TslcDocCtrlInfo temp in ed.TSLCDocCtrlInfo)
                {

                    // The row is 63 characters: a bar, a right-aligned 35-wide session number, a
                    // bar, 10 spaces, a left-aligned 15-wide code and a bar. The 61 inner
                    // characters are the wrap width used below, so annotation and error lines
                    // close on the same right border.
                    sw.WriteLine("|{0,35}|          {1, -15}|", temp.TerminalSessionNum, temp.TSLCCtrlCode);
                    if (!string.IsNullOrEmpty(temp.Annotation))
                    {
                        string[] tempStr = GenerateReportsHelper.StrSplit200(temp.Annotation, 61);
                        foreach (string temp2 in tempStr)
                            sw.WriteLine("|{0,-61}|", temp2);
                    }
                    if (temp.TSLCErrCodeList != null && temp.TSLCErrCodeList.Count > 0)
                    {
                        sw.WriteLine(Resource.beltatraCommTSLCErrorCodes);
                        foreach (TslcErrCodeList temp1 in temp.TSLCErrCodeList)
                        {
                            // An error code is joined to its annotation by a dash only when the
                            // annotation is non-empty: code 12 with annotation X becomes 12 - X,
                            // while code 12 alone stays 12. The result is wrapped to 61
                            // characters.
                            string[] tempStr = GenerateReportsHelper.StrSplit200(temp1.TSLCErrCode + (string.IsNullOrEmpty(temp1.TSLCErrAnnotation) ? "" : " - " + temp1.TSLCErrAnnotation), 61);
                            foreach (string temp2 in tempStr)
                                sw.WriteLine("|{0,-61}|", temp2);
                        }

                    }

                }
                sw.WriteLine(" -------------------------------------------------------------");
            }
        }

        /// <summary>
        /// ISO-container counterpart of ED504. It adds the sender and receiver SWIFT BIC lines only
        /// when they are not null, and reuses the TSLC captions and the 57-character table.
        /// </summary>
        private static void GenerateED506(ED506 ed, StreamWriter sw, bool table)
        {
            if (!table)
            {
                sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", ed.EDNo);
                sw.WriteLine("<![CDATA[$newPage");
            }
            else
                sw.WriteLine("<![CDATA[");

            sw.WriteLine(GetEDDesc(DocTypes.ED506));
            sw.WriteLine();

            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID + Resource.beltatraCommMessReceiverIDAppendix, ed.EDAuthor);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID + Resource.beltatraCommMessReceiverIDAppendix, ed.ActualReceiver);

            if (ed.SenderSWIFTBIC != null)
                GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessSenderSWIFTBIC, ed.SenderSWIFTBIC);
            if (ed.ReceiverSWIFTBIC != null)
                GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverSWIFTBIC, ed.ReceiverSWIFTBIC);

            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommNumOfTSLCMess, ed.ISOContainerQuantity);
            sw.WriteLine(Resource.beltatraCommTSLCMessages);
            sw.WriteLine(" ------------------------------------------------------");
            sw.WriteLine(Resource.beltatraCommED504TableCaption);
            sw.WriteLine("|-----------------|-------------------------------------|");
            foreach (IsoContainer temp in ed.ISOContainer)
            {
                sw.WriteLine("| {0,15} | {1,35} |", temp.FormatType, temp.TerminalSessionNum);
            }
            sw.WriteLine(" -------------------------------------------------------");
            if (ed.InitialED != null)
            {
                sw.WriteLine();
                WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.InitialED);
                sw.WriteLine();
            }
            if (!table)
            {
                sw.WriteLine("]]></fragment>");
                // Per-document fragments are decoded with FromBase64ToString; on error the message
                // is printed in the fragment instead of the document.
                foreach (IsoContainer temp in ed.ISOContainer)
                {
                    sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", temp.FormatType);
                    sw.WriteLine("<![CDATA[$newPage");
                    string errMsg = "";
                    try
                    {
                        sw.WriteLine(ed.FromBase64ToString(temp.ISODocument));
                    }
                    catch (Exception ex)
                    {
                        errMsg = Resource.beltatraCommDisplayMessageFailedException + ex.Message;
                        WriteLines(sw, "", 70, errMsg);
                    }
                    sw.WriteLine("]]></fragment>");
                }
            }
            else
                sw.WriteLine("]]>");
        }

        /// <summary>
        /// ISO counterpart of ED505. It adds an optional sender SWIFT BIC line and uses the same
        /// 63-character table, 61-character wrap width and optional error-code list per entry.
        /// </summary>
        private static void GenerateED507(ED507 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED507));
            WriteTitleEsid(ed, sw);
            sw.WriteLine();
            WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.EDRefID);
            sw.WriteLine();
            if (ed.SenderSWIFTBIC != null)
            {
                // The resource itself is the format string, so the BIC lands wherever its
                // placeholder sits.
                sw.WriteLine(string.Format(Resource.beltatraCommED507SenderSWIFTBIC, ed.SenderSWIFTBIC));
                sw.WriteLine();
            }
            if (ed.ISODocCtrlInfo != null && ed.ISODocCtrlInfo.Count > 0)
            {
                sw.WriteLine(Resource.beltatraCommISOMessMonInfo);
                sw.WriteLine(" -------------------------------------------------------------");
                sw.WriteLine(Resource.beltatraCommED507TableCaption);
                sw.WriteLine("|-----------------------------------|-------------------------|");
                foreach (IsoDocCtrlInfo temp in ed.ISODocCtrlInfo)
                {
                    sw.WriteLine("|{0,35}|          {1, -15}|", temp.TerminalSessionNum, temp.ISOCtrlCode);
                    if (!string.IsNullOrEmpty(temp.Annotation))
                    {
                        string[] tempStr = GenerateReportsHelper.StrSplit200(temp.Annotation, 61);
                        foreach (string temp2 in tempStr)
                            sw.WriteLine("|{0,-61}|", temp2);
                    }
                    if (temp.ISOErrCodeList != null && temp.ISOErrCodeList.Count > 0)
                    {
                        sw.WriteLine(Resource.beltatraCommISOErrorCodes);
                        foreach (IsoErrCodeList temp1 in temp.ISOErrCodeList)
                        {
                            string[] tempStr = GenerateReportsHelper.StrSplit200(temp1.ISOErrCode + (string.IsNullOrEmpty(temp1.ISOErrAnnotation) ? "" : " - " + temp1.ISOErrAnnotation), 61);
                            foreach (string temp2 in tempStr)
                                sw.WriteLine("|{0,-61}|", temp2);
                        }

                    }
                }
                sw.WriteLine(" -------------------------------------------------------------");
            }
        }

        /// <summary>
        /// SWIFT counterpart of ED505 with a narrower 53-character table. The sender BIC line, when
        /// present, comes right after the header and before the referenced message. Each entry's
        /// SWIFTErrCodeList must be non-null here, because its Count is read directly.
        /// </summary>
        private static void GenerateED508(ED508 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED508));
            WriteTitleEsid(ed, sw);
            if (ed.SenderSWIFTBIC != null)
            {
                sw.WriteLine(Resource.beltatraCommLogED508DetailsLine1, ed.SenderSWIFTBIC);
                sw.WriteLine();
            }
            WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.EDRefID);
            sw.WriteLine();
            if (ed.SWIFTDocCtrlInfo != null && ed.SWIFTDocCtrlInfo.Count > 0)
            {
                sw.WriteLine(Resource.beltatraCommLogED508DetailsLine3);
                sw.WriteLine(" ---------------------------------------------------");
                sw.WriteLine(Resource.beltatraCommLogED508DetailsLine4);
                sw.WriteLine("|-------------------------|-------------------------|");
                foreach (SwiftDocCtrlInfo temp in ed.SWIFTDocCtrlInfo)
                {
                    // The row is a bar, 7 spaces, a left-aligned 18-wide session number, a bar, 10
                    // spaces, a 15-wide code and a bar: 53 characters in all. Its 51 inner
                    // characters are the wrap width for the lines below.
                    sw.WriteLine("|       {0,-18}|          {1, -15}|", temp.TerminalSessionNum, temp.SWIFTCtrlCode);
                    if (!string.IsNullOrEmpty(temp.Annotation))
                    {
                        string[] tempStr = GenerateReportsHelper.StrSplit200(temp.Annotation, 51);
                        foreach (string temp2 in tempStr)
                            sw.WriteLine("|{0,-51}|", temp2);
                    }
                    if (temp.SWIFTErrCodeList.Count > 0)
                    {
                        sw.WriteLine(Resource.beltatraCommLogED508DetailsLine5);
                        foreach (SwiftErrCodeList temp1 in temp.SWIFTErrCodeList)
                        {
                            string[] tempStr = GenerateReportsHelper.StrSplit200(temp1.SWIFTErrCode + (string.IsNullOrEmpty(temp1.SWIFTErrAnnotation) ? "" : " - " + temp1.SWIFTErrAnnotation), 51);
                            foreach (string temp2 in tempStr)
                                sw.WriteLine("|{0,-51}|", temp2);
                        }

                    }

                }
                sw.WriteLine(" ---------------------------------------------------");
            }
        }

        /// <summary>
        /// ISO container message whose description is printed on two lines. Each embedded document
        /// is decoded from Base64 and turned into text using the encoding detected from its own
        /// bytes, rather than through FromBase64ToString.
        /// </summary>
        private static void GenerateED509(ED509 ed, StreamWriter sw, bool table)
        {
            if (!table)
            {
                sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", ed.EDNo);
                sw.WriteLine("<![CDATA[$newPage");
            }
            else
                sw.WriteLine("<![CDATA[");

            // The description is split at fixed positions: characters 0 to 44 on the first line
            // and the text from index 46 on the second, so the character at index 45 is dropped.
            // The description must be at least 46 characters long, or Substring throws.
            sw.WriteLine(GetEDDesc(DocTypes.ED509).Substring(0, 45));
            sw.WriteLine(GetEDDesc(DocTypes.ED509).Substring(46));
            sw.WriteLine();
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID + Resource.beltatraCommMessReceiverIDAppendix, ed.EDAuthor);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID + Resource.beltatraCommMessReceiverIDAppendix, ed.ActualReceiver);

            if (ed.SenderSWIFTBIC != null)
                GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessSenderSWIFTBIC, ed.SenderSWIFTBIC);
            if (ed.ReceiverSWIFTBIC != null)
                GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverSWIFTBIC, ed.ReceiverSWIFTBIC);

            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommNumOfTSLCMess, ed.ISOContainerQuantity);
            sw.WriteLine(Resource.beltatraCommTSLCMessages);
            sw.WriteLine(" ------------------------------------------------------");
            sw.WriteLine(Resource.beltatraCommED504TableCaption);
            sw.WriteLine("|-----------------|-------------------------------------|");
            foreach (ED509IsoContainer temp in ed.ISOContainer)
            {
                sw.WriteLine("| {0,15} | {1,35} |", temp.FormatType, temp.TerminalSessionNum);
            }
            sw.WriteLine(" -------------------------------------------------------");
            if (ed.InitialED != null)
            {
                sw.WriteLine();
                WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.InitialED);
                sw.WriteLine();
            }
            
            if (!table)
            {
                sw.WriteLine("]]></fragment>");
                foreach (ED509IsoContainer temp in ed.ISOContainer)
                {
                    sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", temp.FormatType);
                    sw.WriteLine("<![CDATA[$newPage");
                    string errMsg = "";
                    try
                    {
                        // MemoryStream.ToArray returns the whole buffer wherever GetStreamEncoding
                        // leaves the stream position, so the full document is decoded with the
                        // detected encoding.
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(temp.ISODocument));
                        Encoding encoding = BaseDocInquirer.GetStreamEncoding(ms);
                        string outMessage = encoding.GetString(ms.ToArray());
                        sw.WriteLine(outMessage);
                    }
                    catch (Exception ex)
                    {
                        errMsg = Resource.beltatraCommDisplayMessageFailedException + ex.Message;
                        WriteLines(sw, "", 70, errMsg);
                    }

                    sw.WriteLine("]]></fragment>");
                }
            }
            else
                sw.WriteLine("]]>");
        }

        /// <summary>
        /// Writes the ED510 register number and total, then the paid and the free service tables
        /// when their lists are non-empty. Each list is sorted in place before printing, so the
        /// message object's lists stay reordered after the report.
        /// </summary>
        private static void GenerateED510(ED510 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED510));
            WriteTitleEsid(ed, sw);
            sw.WriteLine();
            sw.WriteLine(Resource.beltatraCommLogED510DetailsLine1, ed.RegisterNo);
            sw.WriteLine(Resource.beltatraCommLogED510DetailsLine2, GenerateReportsHelper.strSumma(ed.TotalSum, 3));
            if (ed.PayServicesCodeList != null && ed.PayServicesCodeList.Count > 0)
            {
                sortPayServicesCodeList(ed.PayServicesCodeList);
                printPayServicesCodeList(ed.PayServicesCodeList, sw);
            }
            if (ed.FreeServicesCodeList != null && ed.FreeServicesCodeList.Count > 0)
            {
                sortFreeServicesCodeList(ed.FreeServicesCodeList);
                printFreeServicesCodeList(ed.FreeServicesCodeList, sw);
            }
        }

        /// <summary>
        /// Orders free-service records by ARMNo, then ServicesCode, then ServicesDate, each with
        /// string.Compare, which is culture-aware and ranks null before any string. Dates are
        /// compared as text, so they sort chronologically only if their text form does. List.Sort
        /// is not stable, so records equal on all three keys may change places.
        /// </summary>
        private static void sortFreeServicesCodeList(List<FreeServicesCodeList> free_services_list)
        {
            free_services_list.Sort(
                delegate(FreeServicesCodeList rec1, FreeServicesCodeList rec2)
                {
                    int cmp = string.Compare(rec1.ARMNo, rec2.ARMNo);
                    if (cmp != 0) return cmp;
                    cmp = string.Compare(rec1.ServicesCode, rec2.ServicesCode);
                    if (cmp != 0) return cmp;
                    return string.Compare(rec1.ServicesDate, rec2.ServicesDate);
                }


            );
        }

        /// <summary>
        /// Prints the free-service table: caption, border, two header lines from resources, the
        /// rows written by printFreeService for each record, and a closing border. Each row is 108
        /// characters wide.
        /// </summary>
        private static void printFreeServicesCodeList(List<FreeServicesCodeList> free_services_list, StreamWriter sw)
        {
            sw.WriteLine();
            sw.WriteLine(Resource.beltatraCommLogED510DetailsLine31);
            sw.WriteLine(" -----------------------------------------------------------------------------------------------------------");
            sw.WriteLine(Resource.beltatraCommLogED510DetailsLine41);
            sw.WriteLine(Resource.beltatraCommLogED510DetailsLine51);
            sw.WriteLine(" -----------------------------------------------------------------------------------------------------------");
            foreach (FreeServicesCodeList temp in free_services_list)
            {
                printFreeService(sw, temp);
            }
            sw.WriteLine(" -----------------------------------------------------------------------------------------------------------");
        }

        /// <summary>
        /// Writes one free-service record. The service code is replaced by its description from
        /// GetServicesCode and wrapped at word boundaries into 35-character pieces. The first piece
        /// shares a row with the receiver BIC, date, quantity, rate, ARMNo and UIS; each further
        /// piece gets its own row of empty cells so the column bars stay aligned.
        /// </summary>
        private static void printFreeService(StreamWriter sw, FreeServicesCodeList temp)
        {
            // A missing or empty ARMNo or UIS is printed as a blank cell rather than passed on as
            // null.
            string armNo = "";
            string uis = "";
            if (!string.IsNullOrEmpty(temp.ARMNo)) armNo = temp.ARMNo;
            if (!string.IsNullOrEmpty(temp.UIS)) uis = temp.UIS;
            string[] parts = GenerateReportsHelper.StrSplitWords(GetServicesCode(temp.ServicesCode), 35);
            // If the split yields no pieces, the record prints nothing at all.
            if (parts.Length > 0)
            {
                sw.WriteLine("|{0,-35}| {1, 11} | {2, 10} | {3, 9} |{4,11}|{5,8}|{6,10}|", parts[0], temp.ReceiverSWIFTBIC,
                    StringToDate(temp.ServicesDate),
                    temp.ServicesQuantity, GenerateReportsHelper.strSumma(temp.ServicesRate, 3), armNo, uis);
                for (int i = 1; i < parts.Length; i++)
                {
                    sw.WriteLine("|{0,-35}|             |            |           |           |        |          |", parts[i]);
                }
            }

        }

        /// <summary>
        /// Paid-service table with the same layout as the free one plus an 11-wide Sum column,
        /// which makes each row 120 characters wide.
        /// </summary>
        private static void printPayServicesCodeList(List<PayServicesCodeList> pay_services_list, StreamWriter sw)
        {
            sw.WriteLine();
            sw.WriteLine(Resource.beltatraCommLogED510DetailsLine3);
            sw.WriteLine(" -----------------------------------------------------------------------------------------------------------------------");
            sw.WriteLine(Resource.beltatraCommLogED510DetailsLine4);
            sw.WriteLine(Resource.beltatraCommLogED510DetailsLine5);
            sw.WriteLine(" -----------------------------------------------------------------------------------------------------------------------");
            foreach (PayServicesCodeList temp in pay_services_list)
            {
                printPayService(sw, temp);
            }
            sw.WriteLine(" -----------------------------------------------------------------------------------------------------------------------");
        }

        /// <summary>
        /// Paid-service counterpart of printFreeService; the Sum column is formatted by strSumma
        /// the same way as the rate.
        /// </summary>
        private static void printPayService(StreamWriter sw, PayServicesCodeList temp)
        {
            string armNo = "";
            string uis = "";
            if (!string.IsNullOrEmpty(temp.ARMNo)) armNo = temp.ARMNo;
            if (!string.IsNullOrEmpty(temp.UIS)) uis = temp.UIS;
            string[] parts = GenerateReportsHelper.StrSplitWords(GetServicesCode(temp.ServicesCode), 35);
            if (parts.Length > 0)
            {
                sw.WriteLine("|{0,-35}| {1, 11} | {2, 10} | {3, 9} |{4,11}|{5,11}|{6,8}|{7,10}|", parts[0],
                    temp.ReceiverSWIFTBIC,
                    StringToDate(temp.ServicesDate),
                    temp.ServicesQuantity, GenerateReportsHelper.strSumma(temp.ServicesRate, 3),
                    GenerateReportsHelper.strSumma(temp.Sum, 3), armNo, uis);
                for (int i = 1; i < parts.Length; i++)
                {
                    sw.WriteLine("|{0,-35}|             |            |           |           |           |        |          |", parts[i]);
                }
            }
        }

        /// <summary>
        /// Same three-key ordering as sortFreeServicesCodeList (ARMNo, then ServicesCode, then
        /// ServicesDate), applied to paid services.
        /// </summary>
        private static void sortPayServicesCodeList(List<PayServicesCodeList> pay_services_list)
        {
            pay_services_list.Sort(
                delegate(PayServicesCodeList rec1, PayServicesCodeList rec2)
                {
                    int cmp = string.Compare(rec1.ARMNo, rec2.ARMNo);
                    if (cmp != 0) return cmp;
                    cmp = string.Compare(rec1.ServicesCode, rec2.ServicesCode);
                    if (cmp != 0) return cmp;
                    return string.Compare(rec1.ServicesDate, rec2.ServicesDate);
                }


            );
        }

        /// <summary>
        /// Writes ED511: service period start and end dates, BIC, INN, KPP and account lines, then
        /// five amounts, each formatted through strSumma with the same argument.
        /// </summary>
        private static void GenerateED511(ED511 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED511));
            WriteTitleEsid(ed, sw);
            sw.WriteLine();

            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine1, StringToDate(ed.ServicesBeginDate));
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine2, StringToDate(ed.ServicesEndDate));
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine3, ed.BIC);
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine4, ed.INN);
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine5, ed.KPP);
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine6);
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine7, ed.PayeePersonalAcc);
            sw.WriteLine();
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine8, GenerateReportsHelper.strSumma(ed.ChargedSum, 3));
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine9, GenerateReportsHelper.strSumma(ed.PrepaymentSum, 3));
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine10, GenerateReportsHelper.strSumma(ed.OverpaymentSum, 3));
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine11, GenerateReportsHelper.strSumma(ed.ExtraChargeSum, 3));
            sw.WriteLine(Resource.beltatraCommLogED511DetailsLine12, GenerateReportsHelper.strSumma(ed.Sum, 3));
        }

        /// <summary>
        /// Writes ED512 as one block per ChangeCOSDirDataInfo entry, each ended by a dashed line. A
        /// block states the update mode, then lists whatever is present: counterparts, routing per
        /// SWIFT BIC with allowed MT types, sender identifiers with type lists for ED504, ED506,
        /// ED509 and ED513, and MX routing for ED514. The shared countUIS counter drives the line
        /// wrapping of every list and is reset before each list.
        /// </summary>
        private static void GenerateED512(ED512 ed, StreamWriter sw)
        {
            int countUIS;
            sw.WriteLine(GetEDDesc(DocTypes.ED512));
            WriteTitleEsid(ed, sw);
            sw.WriteLine();
            foreach (ChangeCosDirDataInfo temp in ed.ChangeCOSDirDataInfo)
            {
                // Update modes 1 and 2 are shown through their resource texts; any other value is
                // printed as it is.
                switch (temp.DictionUpdateMode)
                {
                    case "1": sw.WriteLine(Resource.beltatraCommLogED512DetailsLine1, Resource.beltatraCommED512DictionaryUpdateMode1);
                        break;
                    case "2": sw.WriteLine(Resource.beltatraCommLogED512DetailsLine1, Resource.beltatraCommED512DictionaryUpdateMode2);
                        break;
                    default: sw.WriteLine(Resource.beltatraCommLogED512DetailsLine1, temp.DictionUpdateMode);
                        break;
                }
                if (temp.Counteragent != null && temp.Counteragent.Count > 0)
                {
                    // The first counterpart is placed by the Line2 format without a line break,
                    // and the loop continues that line. Entry 2 always ends it (i == 2), so the
                    // first line holds three values. Each later line starts with six spaces and
                    // holds six values, indices 3 to 8, 9 to 14 and so on, ending once countUIS
                    // has reached 5.
                    sw.Write(Resource.beltatraCommLogED512DetailsLine2, temp.Counteragent[0].UIS);
                    countUIS = 0;
                    for (int i = 1; i < temp.Counteragent.Count; i++)
                        if (countUIS++ < 5 && i != 2)
                            sw.Write(temp.Counteragent[i].UIS + " ");
                        else
                        {
                            sw.WriteLine(temp.Counteragent[i].UIS);
                            if (i + 1 < temp.Counteragent.Count) sw.Write("      ");
                            countUIS = 0;
                        }
                    // Closes a line left open, either because the last value was written with
                    // Write (countUIS not 0) or because the list had one entry. Two entries leave
                    // countUIS at 1, so a break is written here. When the last value already ended
                    // its line through WriteLine, countUIS is 0 and nothing more is written.
                    if (countUIS != 0 || temp.Counteragent.Count == 1)
                        sw.WriteLine();
                }
                if (temp.OURSWIFTBIC != null && temp.OURSWIFTBIC.Count > 0)
                {
                    // The caption names ED503, so the routing below is labelled with that message
                    // type.
                    sw.WriteLine(Resource.beltatraCommLogED512DetailsLine3, "ED503");
                    foreach (OurSwiftBic temp1 in temp.OURSWIFTBIC)
                    {
                        if (!string.IsNullOrEmpty(temp1.SWIFTBIC))
                            sw.WriteLine("    " + Resource.beltatraCommLogKP, temp1.SWIFTBIC);
                        foreach (SenderSwiftBic temp2 in temp1.SenderSWIFTBIC)
                        {
                            sw.WriteLine("        " + Resource.beltatraCommLogED512DetailsLine5, temp2.UIS, temp2.SWIFTBIC);
                            if (temp2.SWIFTTypeList != null && temp2.SWIFTTypeList.Count > 0)
                            {
                                // Type numbers wrap with the same scheme but wider lines. The
                                // first line holds the value placed by the format plus indices 1
                                // to 7, eight values in all, with index 7 ending it. Each
                                // following line, indented 16 spaces, holds eleven values (8 to
                                // 18, 19 to 29 and so on), ending once countUIS reaches 10.
                                sw.Write("            " + Resource.beltatraCommLogSWIFTMessagesTypes, "SWIFT MT", temp2.SWIFTTypeList[0].SWIFTTypeNo);
                                countUIS = 0;
                                for (int i = 1; i < temp2.SWIFTTypeList.Count; i++)
                                    if (countUIS++ < 10 && i != 7)
                                        sw.Write(temp2.SWIFTTypeList[i].SWIFTTypeNo + " ");
                                    else
                                    {
                                        sw.WriteLine(temp2.SWIFTTypeList[i].SWIFTTypeNo);
                                        if (i + 1 < temp2.SWIFTTypeList.Count) sw.Write("                ");
                                        countUIS = 0;
                                    }
                                if (countUIS != 0 || temp2.SWIFTTypeList.Count == 1)
                                    sw.WriteLine();
                            }

                        }
                    }
                }
                if (temp.SenderTSLCUIS != null && temp.SenderTSLCUIS.Count > 0)
                {
                    sw.WriteLine(Resource.beltatraCommMessSenderIDsList, "ED504");
                    foreach (SenderTslcUis temp1 in temp.SenderTSLCUIS)
                    {
                        sw.WriteLine("    " + Resource.beltatraCommSenderID, temp1.UIS);
                        if (temp1.TSLCTypeList != null && temp1.TSLCTypeList.Count > 0)
                        {
                            // The two Write calls indent the type list by eight spaces in total;
                            // continuation lines use twelve.
                            sw.Write("    ");
                            sw.Write("    " + Resource.beltatraCommMessTypes, "TSLC", temp1.TSLCTypeList[0].TSLCTypeNo);
                            countUIS = 0;
                            for (int i = 1; i < temp1.TSLCTypeList.Count; i++)
                                if (countUIS++ < 10 && i != 7)
                                    sw.Write(temp1.TSLCTypeList[i].TSLCTypeNo + " ");
                                else
                                {
                                    sw.WriteLine(temp1.TSLCTypeList[i].TSLCTypeNo);
                                    if (i + 1 < temp1.TSLCTypeList.Count) sw.Write("            ");
                                    countUIS = 0;
                                }
                            if (countUIS != 0 || temp1.TSLCTypeList.Count == 1)
                                sw.WriteLine();
                        }

                    }
                }
                if (temp.SenderISOUIS != null && temp.SenderISOUIS.Count > 0)
                {
                    sw.WriteLine(Resource.beltatraCommMessSenderIDsList, "ED506");
                    foreach (SenderIsoUis temp1 in temp.SenderISOUIS)
                    {
                        sw.Write("    ");
                        // Senders without a SWIFT BIC use the single-value Line6 format; with a
                        // BIC, the Line5 format prints both the identifier and the BIC.
                        if (string.IsNullOrEmpty(temp1.SWIFTBIC))
                            sw.WriteLine(Resource.beltatraCommLogED512DetailsLine6, temp1.UIS);
                        else
                            sw.WriteLine(Resource.beltatraCommLogED512DetailsLine5, temp1.UIS, temp1.SWIFTBIC);
                        if (temp1.ISOTypeList != null && temp1.ISOTypeList.Count > 0)
                        {
                            sw.Write("    ");
                            sw.Write("    " + Resource.beltatraCommMessTypes, "ISO", temp1.ISOTypeList[0].ISOTypeNo);
                            countUIS = 0;
                            for (int i = 1; i < temp1.ISOTypeList.Count; i++)
                                if (countUIS++ < 10 && i != 7)
                                    sw.Write(temp1.ISOTypeList[i].ISOTypeNo + " ");
                                else
                                {
                                    sw.WriteLine(temp1.ISOTypeList[i].ISOTypeNo);
                                    if (i + 1 < temp1.ISOTypeList.Count) sw.Write("            ");
                                    countUIS = 0;
                                }
                            if (countUIS != 0 || temp1.ISOTypeList.Count == 1)
                                sw.WriteLine();
                        }

                    }
                }
                if (temp.SenderISOTSUIS != null && temp.SenderISOTSUIS.Count > 0)
                {
                    sw.WriteLine(Resource.beltatraCommMessSenderIDsList, "ED509");
                    foreach (SenderIsoTsUis temp1 in temp.SenderISOTSUIS)
                    {
                        sw.Write("    ");
                        if (string.IsNullOrEmpty(temp1.SWIFTBIC))
                            sw.WriteLine(Resource.beltatraCommLogED512DetailsLine6, temp1.UIS);
                        else
                            sw.WriteLine(Resource.beltatraCommLogED512DetailsLine5, temp1.UIS, temp1.SWIFTBIC);
                        if (temp1.ISOTSTypeList != null && temp1.ISOTSTypeList.Count > 0)
                        {
                            sw.Write("    ");
                            sw.Write("    " + Resource.beltatraCommMessTypes, "ISO", temp1.ISOTSTypeList[0].ISOTypeNo);
                            countUIS = 0;
                            for (int i = 1; i < temp1.ISOTSTypeList.Count; i++)
                                if (countUIS++ < 10 && i != 7)
                                    sw.Write(temp1.ISOTSTypeList[i].ISOTypeNo + " ");
                                else
                                {
                                    sw.WriteLine(temp1.ISOTSTypeList[i].ISOTypeNo);
                                    if (i + 1 < temp1.ISOTSTypeList.Count) sw.Write("            ");
                                    countUIS = 0;
                                }
                            if (countUIS != 0 || temp1.ISOTSTypeList.Count == 1)
                                sw.WriteLine();
                        }

                    }
                }
                if (temp.SenderISOCTCCRUIS != null && temp.SenderISOCTCCRUIS.Count > 0)
                {
                    sw.WriteLine(Resource.beltatraCommMessSenderIDsList, "ED513");
                    foreach (SenderIsoCtccrUis temp1 in temp.SenderISOCTCCRUIS)
                    {
                        sw.Write("    ");
                        if (string.IsNullOrEmpty(temp1.SWIFTBIC))
                            sw.WriteLine(Resource.beltatraCommLogED512DetailsLine6, temp1.UIS);
                        else
                            sw.WriteLine(Resource.beltatraCommLogED512DetailsLine5, temp1.UIS, temp1.SWIFTBIC);
                        if (temp1.ISOCTCCRTypeList != null && temp1.ISOCTCCRTypeList.Count > 0)
                        {
                            sw.Write("    ");
                            sw.Write("    " + Resource.beltatraCommMessTypes, "ISO", temp1.ISOCTCCRTypeList[0].ISOTypeNo);
                            countUIS = 0;
                            for (int i = 1; i < temp1.ISOCTCCRTypeList.Count; i++)
                                if (countUIS++ < 10 && i != 7)
                                    sw.Write(temp1.ISOCTCCRTypeList[i].ISOTypeNo + " ");
                                else
                                {
                                    sw.WriteLine(temp1.ISOCTCCRTypeList[i].ISOTypeNo);
                                    if (i + 1 < temp1.ISOCTCCRTypeList.Count) sw.Write("            ");
                                    countUIS = 0;
                                }
                            if (countUIS != 0 || temp1.ISOCTCCRTypeList.Count == 1)
                                sw.WriteLine();
                        }

                    }
                }
                if (temp.OURMXSWIFTBIC != null && temp.OURMXSWIFTBIC.Count > 0)
                {
                    sw.WriteLine(Resource.beltatraCommLogED512DetailsLine3, "ED514");
                    foreach (OurMxSwiftBic temp1 in temp.OURMXSWIFTBIC)
                    {
                        sw.WriteLine("    " + Resource.beltatraCommLogKP, temp1.SWIFTBIC);
                        // Each MX sender carries one type entry rather than a list, so no wrapping
                        // counter is needed; the caption names SWIFT MX.
                        foreach (MxSenderSwiftbic temp2 in temp1.MXSenderSWIFTBIC)
                        {
                            sw.Write("        ");
                            if (string.IsNullOrEmpty(temp2.SWIFTBIC))
                                sw.WriteLine(Resource.beltatraCommLogED512DetailsLine6, temp2.UIS);
                            else
                                sw.WriteLine(Resource.beltatraCommLogED512DetailsLine5, temp2.UIS, temp2.SWIFTBIC);
                            sw.Write("            ");
                            sw.WriteLine(Resource.beltatraCommLogSWIFTMessagesTypes, "SWIFT MX", temp2.SwiftMxTypeList.SWIFTMXTypeNo);
                        }
                    }
                }
                // Dashed line closing the block for one ChangeCOSDirDataInfo entry.
                sw.WriteLine("-------------------------------------------------------------------------");
            }
        }

        /// <summary>
        /// ISO container message with the same structure as ED509, but its description is split at
        /// a different position and its documents are decoded with FromBase64ToString. The author
        /// and receiver captions here are used without the appendix resource that ED503 and others
        /// add.
        /// </summary>
        private static void GenerateED513(ED513 ed, StreamWriter sw, bool table)
        {
            if (!table)
            {
                sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", ed.EDNo);
                sw.WriteLine("<![CDATA[$newPage");
            }
            else
                sw.WriteLine("<![CDATA[");

            // Characters 0 to 38 form the first line and the text from index 40 the second,
            // dropping the character at index 39; the description must be at least 40 characters
            // long.
            sw.WriteLine(GetEDDesc(DocTypes.ED513).Substring(0, 39));
            sw.WriteLine(GetEDDesc(DocTypes.ED513).Substring(40));
            sw.WriteLine();

            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID, ed.EDAuthor);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID, ed.ActualReceiver);

            if (ed.SenderSWIFTBIC != null)
                GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessSenderSWIFTBIC, ed.SenderSWIFTBIC);
            if (ed.ReceiverSWIFTBIC != null)
                GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverSWIFTBIC, ed.ReceiverSWIFTBIC);

            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommNumOfTSLCMess, ed.ISOContainerQuantity);
            sw.WriteLine(Resource.beltatraCommTSLCMessages);
            sw.WriteLine(" ------------------------------------------------------");
            sw.WriteLine(Resource.beltatraCommED504TableCaption);
            sw.WriteLine("|-----------------|-------------------------------------|");
            foreach (ED513IsoContainer temp in ed.ISOContainer)
            {
                sw.WriteLine("| {0,15} | {1,35} |", temp.FormatType, temp.TerminalSessionNum);
            }
            sw.WriteLine(" -------------------------------------------------------");
            if (ed.InitialED != null)
            {
                sw.WriteLine();
                WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.InitialED);
                sw.WriteLine();
            }
            if (!table)
            {
                sw.WriteLine("]]></fragment>");
                foreach (ED513IsoContainer temp in ed.ISOContainer)
                {
                    sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", temp.FormatType);
                    sw.WriteLine("<![CDATA[$newPage");
                    string errMsg = "";
                    try
                    {
                        sw.WriteLine(ed.FromBase64ToString(temp.ISODocument));
                    }
                    catch (Exception ex)
                    {
                        errMsg = Resource.beltatraCommDisplayMessageFailedException + ex.Message;
                        WriteLines(sw, "", 70, errMsg);
                    }
                    sw.WriteLine("]]></fragment>");
                }
            }
            else
                sw.WriteLine("]]>");
        }

        /// <summary>
        /// SWIFT MX container message. The summary follows ED503's layout with a 57-character
        /// table, but each container's document is Base64-decoded, parsed as XML and rewritten with
        /// indentation into its own fragment.
        /// </summary>
        private static void GenerateED514(ED514 ed, StreamWriter sw, bool table)
        {
            if (!table)
            {
                sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", ed.EDNo);
                sw.WriteLine("<![CDATA[$newPage");
            }
            else
                sw.WriteLine("<![CDATA[");

            sw.WriteLine(GetEDDesc(DocTypes.ED514));
            sw.WriteLine();

            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID + Resource.beltatraCommMessReceiverIDAppendix, ed.EDAuthor);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogED514DetailsLine5, ed.SenderSWIFTBIC);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID + Resource.beltatraCommMessReceiverIDAppendix, ed.ActualReceiver);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogED514DetailsLine6, ed.ReceiverSWIFTBIC);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogED514DetailsLine7, ed.SWIFTContainerQuantity);
            GenerateReports.WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogIsNotice, ed.IsNotice != null && (ed.IsNotice == "1" || ed.IsNotice == "true") ? Resource.beltatraCommAnswerYes : Resource.beltatraCommAnswerNo);
            sw.WriteLine(Resource.beltatraCommLogED514DetailsLine8);
            sw.WriteLine(" ------------------------------------------------------");
            sw.WriteLine(Resource.beltatraCommED504TableCaption);
            sw.WriteLine("|-----------------|-------------------------------------|");
            foreach (SwiftMxContainer temp in ed.SwiftMxContainer)
            {
                sw.WriteLine("| {0,15} | {1, 35} |", temp.FormatType, temp.TerminalSessionNum);
            }
            sw.WriteLine(" -------------------------------------------------------");
            if (ed.InitialED != null)
            {
                sw.WriteLine();
                WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.InitialED);
                sw.WriteLine();
            }
            if (!table)
            {
                sw.WriteLine("]]></fragment>");
                foreach (SwiftMxContainer temp in ed.SwiftMxContainer)
                {
                    sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", temp.FormatType);
                    sw.WriteLine("<![CDATA[$newPage");
                    try
                    {
                        // The decoded bytes are loaded into an XmlDocument whose XmlResolver is
                        // null, so no external DTD or entity is fetched while parsing. The
                        // document is then written through an indented XmlTextWriter that wraps
                        // the report writer sw.
                        using (MemoryStream memoryMap = new MemoryStream(Convert.FromBase64String(temp.SWIFTDocument)))
                        {
                            XmlTextWriter xtw = new XmlTextWriter(sw);
                            xtw.Formatting = Formatting.Indented;
                            XmlDocument xtwDoc = new XmlDocument();
                            xtwDoc.XmlResolver = null;
                            xtwDoc.Load(memoryMap);
                            xtwDoc.WriteTo(xtw);
                            // Flush, rather than Close, pushes the XML writer's pending output
                            // into sw; Close would also close the underlying writer, ending the
                            // report. The following WriteLine ends the last XML line before the
                            // fragment close.
                            xtw.Flush();
                        }
                        sw.WriteLine();
                    }
                    catch (Exception ex)
                    {
                        // Decoding or parse failures, such as a document that is not well-formed
                        // XML, are printed in place of the document, wrapped to 69 characters per
                        // line.
                        string errMsg = Resource.beltatraCommInvalidED503ED514Exception + ex.Message;
                        WriteLines(sw, "", 70, errMsg);
                    }
                    sw.WriteLine("]]></fragment>");
                }
            }
            else
                sw.WriteLine("]]>");
        }

        /// <summary>
        /// Writes ED515: header, then the receiver line and sender BIC line when present, the
        /// referenced message, and the SWIFT control table built by PrintSwiftDocCtrlInfo.
        /// </summary>
        private static void GenerateED515(ED515 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED515));
            WriteTitleEsid(ed, sw);
            sw.WriteLine();
            if (ed.EDReceiver != null)
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID, ed.EDReceiver);
            if (!string.IsNullOrEmpty(ed.SenderSWIFTBIC))
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogED503DetailsLine4, ed.SenderSWIFTBIC);
            WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.EDRefID);
            sw.WriteLine();
            PrintSwiftDocCtrlInfo(sw, ed.SWIFTDocCtrlInfo);
        }

        /// <summary>
        /// SWIFT control table with the same 63-character rows and 61-character wrap width as ED505
        /// and ED507; a null or empty list writes nothing, not even the caption.
        /// </summary>
        private static void PrintSwiftDocCtrlInfo(StreamWriter sw, List<SwiftDocCtrlInfo> swiftDocCtrlInfo)
        {
            if (swiftDocCtrlInfo == null || swiftDocCtrlInfo.Count <= 0) return;
            sw.WriteLine(Resource.beltatraCommTSLCMessMonInfo);
            sw.WriteLine(" -------------------------------------------------------------");
            sw.WriteLine(Resource.beltatraCommED515TableCaption);
            sw.WriteLine("|-----------------------------------|-------------------------|");
            foreach (SwiftDocCtrlInfo temp in swiftDocCtrlInfo)
            {
                sw.WriteLine("|{0,35}|          {1, -15}|", temp.TerminalSessionNum, temp.SWIFTCtrlCode);
                if (!string.IsNullOrEmpty(temp.Annotation))
                {
                    string[] buf = GenerateReportsHelper.StrSplit200(temp.Annotation, 61);
                    PrintBufferData(sw, buf);
                }
                PrintSwiftErrCodes(sw, temp.SWIFTErrCodeList);
            }
            sw.WriteLine(" -------------------------------------------------------------");
        }

        private static void PrintSwiftErrCodes(StreamWriter sw, List<SwiftErrCodeList> errCodeList)
        {
            // A null or empty list writes nothing, not even the error-codes caption.
            if (errCodeList == null || errCodeList.Count <= 0) return;
            sw.WriteLine(Resource.beltatraCommTSLCErrorCodes);
            foreach (var temp in errCodeList)
            {
                string[] buf = GenerateReportsHelper.StrSplit200(temp.SWIFTErrCode + (string.IsNullOrEmpty(temp.SWIFTErrAnnotation) ? "" : " - " + temp.SWIFTErrAnnotation), 61);
                PrintBufferData(sw, buf);
            }
        }

        /// <summary>
        /// Each piece is left-aligned to 61 characters between two bars, matching the 63-character
        /// table width.
        /// </summary>
        private static void PrintBufferData(StreamWriter sw, string[] buffer)
        {
            foreach (string temp2 in buffer)
                sw.WriteLine("|{0,-61}|", temp2);
        }

        #endregion

        #region ED540/541/542

        /// <summary>
        /// Writes ED540: header fields through WriteNameValue and the exchange type. After those
        /// come only the optional request fields that are present: message type name, inquiry date
        /// and ARM number.
        /// </summary>
        private static void GenerateED540(ED540 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED540));
            sw.WriteLine();
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID, ed.EDAuthor);
            if (ed.EDReceiver != null)
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID, ed.EDReceiver);
            sw.WriteLine();
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogED540DetailsLine8, GetED540ExchangeTypeCodeString(ed.ExchangeTypeCode));
            if (ed.EDTypeNo != null)
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogMessType, GetEDType(ed.EDTypeNo));
            if (ed.InquiryDate != null)
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogED540DetailsLine10, StringToDate(ed.InquiryDate));
            if (ed.ARMNo != null)
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogARMNumber, ed.ARMNo);
        }

        /// <summary>
        /// Codes 1 and 2 map to resource texts; anything else, null included, is returned
        /// unchanged.
        /// </summary>
        private static string GetED540ExchangeTypeCodeString(string code)
        {
            switch (code)
            {
                case "1": return Resource.beltatraCommED540ExchangeType1;
                case "2": return Resource.beltatraCommED540ExchangeType2;
                default: return code;
            }
        }

        /// <summary>
        /// Writes ED541: header, optional part info, optional initial message, then a nine-column
        /// table with one or more rows per listed message.
        /// </summary>
        private static void GenerateED541(ED541 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED541));
            sw.WriteLine();
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID, ed.EDAuthor);
            if (ed.EDReceiver != null)
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID, ed.EDReceiver);
            sw.WriteLine();

            if (ed.PartInfo != null)
                WritePartInfo(sw, ed.PartInfo);

            sw.WriteLine();
            if (ed.InitialED != null)
            {
                // Initial-message fields are indented by one space so they read as a sub-block
                // under the caption.
                sw.WriteLine(Resource.beltatraCommInitialMessID);
                WriteNameValue(sw, _paperWidth, " " + Resource.beltatraCommMessDailyNumber, ed.InitialED.EDNo);
                WriteNameValue(sw, _paperWidth, " " + Resource.beltatraCommMessGenerationDate, StringToDate(ed.InitialED.EDDate));
                WriteNameValue(sw, _paperWidth, " " + Resource.beltatraCommMessAuthorID, ed.InitialED.EDAuthor);
            }
            sw.WriteLine(Resource.beltatraCommMessList);
            sw.WriteLine("----------------------------------------------------------------------------------------------------------------------------------");
            sw.WriteLine(Resource.beltatraCommED541TableCaptionLine1);
            sw.WriteLine(Resource.beltatraCommED541TableCaptionLine2);
            sw.WriteLine(Resource.beltatraCommED541TableCaptionLine3);
            sw.WriteLine("----------------------------------------------------------------------------------------------------------------------------------");

            foreach (EDRequisiteList temp in ed.EDRequisiteList)
            {
                string initialEDNo = "";
                string initialEDDate = "";
                string initialEDAuthor = "";
                // A listed message may reference an initial message; without one, its three
                // columns stay empty on every row.
                if (temp.EDRefID != null)
                {
                    initialEDNo = temp.EDRefID.EDNo;
                    initialEDDate = StringToDate(temp.EDRefID.EDDate);
                    initialEDAuthor = temp.EDRefID.EDAuthor;
                }
                string[] TransportFileNameArr = null;
                // The transport file name is cut into 30-character pieces, the width of its
                // column, and the number of pieces decides how many rows the message takes.
                // Without a file name the message takes a single row.
                if (temp.TransportFileName != null)
                    TransportFileNameArr = GenerateReportsHelper.StrSplit200(temp.TransportFileName, 30);
                int iMaxCount = TransportFileNameArr != null ? TransportFileNameArr.Length : 1;
                const int iEDTypeWidth = 10;
                // Only the first row carries the other eight columns; CheckConditionAndGetString
                // blanks them on later rows. If the name splits into three pieces, rows two and
                // three show only pieces two and three.
                for (int i = 0; i < iMaxCount; i++)
                {
                    bool onFirstIteration = i == 0;
                    // The type column is 10 wide. Hyphenate breaks a longer type name into
                    // 10-character pieces and starts each continuation with a line break and one
                    // space, matching the leading space of this format.
                    sw.WriteLine(" {0," + iEDTypeWidth + "}| {1,10}|{2,11}| {3,11}|{4,-30}|  {5,13}|{6,10}|{7,11}|{8,11}",
                        onFirstIteration.CheckConditionAndGetString(Hyphenate(GetEDType(temp.EDTypeNo),iEDTypeWidth)),
                        onFirstIteration.CheckConditionAndGetString(temp.EDNo),
                        onFirstIteration.CheckConditionAndGetString(StringToDate(temp.EDDate)),
                        onFirstIteration.CheckConditionAndGetString(temp.EDAuthor),
                        TransportFileNameArr != null && TransportFileNameArr[i] != null ? TransportFileNameArr[i] : string.Empty,
                        onFirstIteration.CheckConditionAndGetString(GetTime(temp.EDProcessingTime)),
                        onFirstIteration.CheckConditionAndGetString(initialEDNo),
                        onFirstIteration.CheckConditionAndGetString(initialEDDate),
                        onFirstIteration.CheckConditionAndGetString(initialEDAuthor)
                        );
                }
            }
            sw.WriteLine("----------------------------------------------------------------------------------------------------------------------------------");
            sw.WriteLine();
        }

        /// <summary>
        /// Extension method on bool, which is allowed because GenerateReports is a static
        /// non-generic class. It returns the string when the flag is true and an empty string
        /// otherwise.
        /// </summary>
        private static string CheckConditionAndGetString(this bool condition, string strToReturn)
        {
            if (!condition) return string.Empty;
            return strToReturn;
        }

        /// <summary>
        /// Breaks str into pieces of maxLength characters, each followed by a line break and one
        /// space, and pads the last piece to maxLength. With maxLength 10, a 13-character name
        /// becomes its first 10 characters, a break, a space, then the last 3 characters padded
        /// with 7 spaces. Null, empty or a width below 1 gives an empty string.
        /// </summary>
        private static string Hyphenate(string str, int maxLength)
        {
            if (string.IsNullOrEmpty(str) || maxLength < 1)
                return string.Empty;
            string rest = str;
            StringBuilder sb = new StringBuilder();
            while (rest.Length > maxLength)
            {
                sb.Append(rest.Substring(0, maxLength));
                rest = rest.Substring(maxLength);
                sb.Append(rest.Length > 0 ? "\r\n " : "");
            }
            return sb.ToString() + (rest.Length > 0 ? rest.PadRight(maxLength) : "");
        }

        /// <summary>
        /// The processing time is returned as received when UseTransTime is off; otherwise
        /// Input.GetLocalTime converts it.
        /// </summary>
        private static string GetTime(string time)
        {
            if (!ConfigMappers.beltatraCfg.Processing.UseTransTime)
                return time;
            return Input.GetLocalTime(time);
        }

        /// <summary>
        /// Writes ED542: header fields, request type, then the optional message type, ARM number
        /// and referenced message fields, each only when present.
        /// </summary>
        private static void GenerateED542(ED542 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED542));
            sw.WriteLine();
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID, ed.EDAuthor);
            if (ed.EDReceiver != null)
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID, ed.EDReceiver);
            sw.WriteLine();
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommQueryType, GetRepeatReceptInqCode(ed.RepeatReceptInqCode));
            if (ed.EDTypeNo != null)
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogMessType, GetEDType(ed.EDTypeNo));
            if (ed.ARMNo != null)
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommLogARMNumber, ed.ARMNo);
            if (ed.EDRefID != null)
            {
                sw.WriteLine(Resource.beltatraCommInitialED);
                WriteNameValue(sw, _paperWidth, " " + Resource.beltatraCommMessDailyNumber, ed.EDRefID.EDNo);
                WriteNameValue(sw, _paperWidth, " " + Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDRefID.EDDate));
                WriteNameValue(sw, _paperWidth, " " + Resource.beltatraCommMessAuthorID, ed.EDRefID.EDAuthor);
            }
        }

        /// <summary>
        /// Request codes 1 and 3 map to resource texts; other values are shown as they are.
        /// </summary>
        private static string GetRepeatReceptInqCode(string rc)
        {
            switch (rc)
            {
                case "1": return Resource.beltatraCommRequestType1;
                case "3": return Resource.beltatraCommRequestType3;
                default: return rc;
            }
        }

        #endregion

        #region ED573/574

        /// <summary>
        /// Writes ED573: the request code and its description wrapped at 80 characters, then the
        /// customer property code and its description when present. Codes without a mapping get an
        /// empty description.
        /// </summary>
        private static void GenerateED573(ED573 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED573));
            WriteTitleEsid(ed, sw);
            sw.WriteLine();
            sw.WriteLine(Resource.beltatraCommED573DetailsLine1, ed.DictionRequest);
            string temp;
            switch (ed.DictionRequest)
            {
                case "1":
                    temp = Resource.beltatraCommED573DictionRequestType1;
                    break;
                case "2":
                    temp = Resource.beltatraCommED573DictionRequestType2;
                    break;
                case "3":
                    temp = Resource.beltatraCommED573DictionRequestType3;
                    break;
                default:
                    temp = string.Empty;
                    break;
            }
            string[] buf = GenerateReportsHelper.StrSplitWords(temp, 80);
            foreach (string str in buf) sw.WriteLine(str);
            if (ed.COSCustomerProperty != null)
            {
                sw.WriteLine(Resource.beltatraCommED573DetailsLine2, ed.COSCustomerProperty);
                switch (ed.COSCustomerProperty)
                {
                    case "1":
                        temp = Resource.beltatraCommED573COSCustomerPropertyValue1;
                        break;
                    case "3":
                        temp = Resource.beltatraCommED573COSCustomerPropertyValue3;
                        break;
                    case "4":
                        temp = Resource.beltatraCommED573COSCustomerPropertyValue4;
                        break;
                    default:
                        temp = string.Empty;
                        break;
                }
                buf = GenerateReportsHelper.StrSplitWords(temp, 80);
                foreach (string str in buf) sw.WriteLine(str);
            }
        }

        #endregion

        #region ED598/599

        /// <summary>
        /// Writes ED598: header fields, the receipt date-time, the referenced message block and,
        /// when present, the initial message block.
        /// </summary>
        private static void GenerateED598(ED598 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED598));
            sw.WriteLine();
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID, ed.ActualReceiver);
            // ReceiptDateTime is printed as stored, without the StringToDate conversion applied to
            // EDDate.
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommED598ReceiptDateTime, ed.ReceiptDateTime);
            WriteEDRefID(sw, Resource.beltatraCommInitialED, ed.EDRefID);
            if (ed.InitialED != null)
            {
                sw.WriteLine(Resource.beltatraCommInitialMessID);
                WriteNameValue(sw, _paperWidth, " " + Resource.beltatraCommMessDailyNumber, ed.InitialED.EDNo);
                WriteNameValue(sw, _paperWidth, " " + Resource.beltatraCommMessGenerationDate, StringToDate(ed.InitialED.EDDate));
                WriteNameValue(sw, _paperWidth, " " + Resource.beltatraCommMessAuthorID, ed.InitialED.EDAuthor);
            }
            sw.WriteLine();
        }

        /// <summary>
        /// Writes ED599 as header fields only; the receiver line appears only when present.
        /// </summary>
        private static void GenerateED599(ED599 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED599));
            sw.WriteLine();
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID, ed.EDAuthor);
            if (ed.EDReceiver != null)
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID, ed.EDReceiver);
            sw.WriteLine();
        }

        /// <summary>
        /// Writes ED819: the common title, header fields, the receiver when non-empty and the free
        /// text when non-empty.
        /// </summary>
        private static void GenerateED819(ED819 ed, StreamWriter sw)
        {
            sw.WriteLine(GetEDDesc(DocTypes.ED819));
            WriteTitleEsid(ed, sw);
            sw.WriteLine();
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessDailyNumber, ed.EDNo);
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessGenerationDate, StringToDate(ed.EDDate));
            WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessAuthorID, ed.EDAuthor);
            if (!string.IsNullOrEmpty(ed.EDReceiver))
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommMessReceiverID, ed.EDReceiver);
            sw.WriteLine();
            if (!string.IsNullOrEmpty(ed.FreeText))
                WriteNameValue(sw, _paperWidth, Resource.beltatraCommED819FreeText, ed.FreeText);
        }

        /// <summary>
        /// Backed by the user option PPSIgnore in section PPSData. Only the exact stored value 1
        /// reads as true, and a missing option defaults to 0, which reads as false. Setting the
        /// property stores 1 or 0.
        /// </summary>
        public static bool IgnorePPS
        {
            get
            {
                return BeltatraUsr.Options.Get("PPSData", "PPSIgnore", "0") == "1";
            }
            set
            {
                BeltatraUsr.Options.Set("PPSData", "PPSIgnore", (value ? "1" : "0"));
            }
        }

        #endregion

        #region TransformationMethods

        /// <summary>
        /// Генерация текстового варианта ЭС
        /// </summary>
        /// <param name="InXMLStr">Строка с входныи XML</param>
        /// <param name="OutXML">Файл для записи отчета</param>
        public static void TransformString(string InXMLStr, string OutXML, bool table)
        {
            DocTypes docType;
            // StringReader cannot be rewound, so the type is detected with one reader and the
            // document is read again from the start with a second.
            using (StringReader sr = new StringReader(InXMLStr))
            {
                docType = BaseDocInquirer.GetType(sr);
            }
            using (StringReader sr = new StringReader(InXMLStr))
            {
                Transform(sr, OutXML, table, docType);
            }
        }
        /// <summary>
        /// Генерация текстового варианта ЭС
        /// </summary>
        /// <param name="InStreamXml">Строка с входныи XML</param>
        /// <param name="OutXML">Файл для записи отчета</param>
        public static void TransformStream(Stream InStreamXml, string OutXML, bool table)
        {
            // Both the type and the encoding are read from the same stream before it is wrapped in
            // a StreamReader that uses that encoding.
            DocTypes docType = BaseDocInquirer.GetStreamType(InStreamXml);
            Encoding enc = BaseDocInquirer.GetStreamEncoding(InStreamXml);
            Transform(new StreamReader(InStreamXml, enc), OutXML, table, docType);
        }

        /// <summary>
        /// Routes one document into the open report. Signed ED2001 envelopes are unpacked and
        /// routed again by their inner type, and messages for which DocType.IsESID is true go to
        /// GenEDRep. SOAP envelopes and tickets go to GenSoapEnvRep, and anything else produces an
        /// error fragment naming the type.
        /// </summary>
        private static void AddTransData(TextReader reader, StreamWriter sw, bool table, bool newpage, DocTypes docType )
        {
            if (docType == DocTypes.ED2001)  // Подпись
            {
                // The signed object is written to a randomly named temporary file under the common
                // temp directory. Its type and encoding are then detected from that file, and the
                // recursive call handles it like any other document, including a further ED2001
                // level.
                string envelope = Path.Combine(Directories.Common.Tmp, "SigObj_" + Path.GetRandomFileName() + ".tmp");
                using (new TempFile(envelope))
                {
                    // The XmlReader is disposed, and GetObjSigEnv has already closed its
                    // FileShare.None output stream, before the file is reopened for detection and
                    // reading.
                    using (XmlReader xr = XmlReader.Create(reader))
                        GetObjSigEnv(xr, envelope);
                    Encoding enc = BaseDocInquirer.GetFileEncoding(envelope);
                    DocTypes envelopeDoc = BaseDocInquirer.GetFileType(envelope);

                    using (StreamReader sr = new StreamReader(envelope, enc))
                        AddTransData(sr, sw, table, newpage, envelopeDoc);
                }
                return;
            }
            if (DocType.IsESID(docType))
            {
                GenEDRep(reader, sw, table, newpage, docType);
                return;
            }
            switch (docType)
            {
                case DocTypes.SoapEnvelope:
                    GenSoapEnvRep(reader, Resource.beltatraCommSoapEnvelopeType, newpage, sw);
                    break;
                case DocTypes.TicketSend:
                    GenSoapEnvRep(reader, Resource.beltatraCommTicketSendType, newpage, sw);
                    break;
                case DocTypes.TicketReceive:
                    GenSoapEnvRep(reader, Resource.beltatraCommTicketReceiveType, newpage, sw);
                    break;
                case DocTypes.TicketAccept:
                    GenSoapEnvRep(reader, Resource.beltatraCommTicketAcceptType, newpage, sw);
                    break;
                // Unknown types still produce a balanced fragment, so later documents in the same
                // report are still written.
                default:
                    sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", Resource.beltatraCommAddTransDataUnknownDocType);
                    sw.WriteLine("<![CDATA[$newPage");
                    sw.WriteLine("AddTransData: " + string.Format(Resource.beltatraCommAddTransDataWrongDocType, docType));
                    sw.WriteLine("]]>");
                    sw.WriteLine("</fragment>");
                    break;
            }
        }

        private static void Transform(TextReader reader, string OutXML, bool table, DocTypes docType)
        {
            // Creates or overwrites OutXML in code page 1251, which matches the WINDOWS-1251 named
            // in the XML declaration.
            using (StreamWriter sw = new StreamWriter(OutXML, false, Encoding.GetEncoding(1251)))
            {
                GenerateTitle(sw, docType, table);
                // newpage is false for a single document, so a plain ED here goes into a bare
                // CDATA section rather than its own fragment.
                AddTransData(reader, sw, table, false, docType);
                GenerateEnd(sw);
            }
        }

        #endregion

        /// <summary>
        /// Печать выделенных ЭС в текстовом варианте в один файл Отчета
        /// </summary>
        /// <param name="strKeys">Ключи выбранных ЭС</param>
        /// <param name="stg">Источник данных</param>
        /// <param name="strPathOut">Имя файла Отчета для выделенных ЭС</param>
        public static bool GenRepSelectDoc(string[] strKeys, IStorageForGui stg, string strPathOut)
        {
            // Table mode comes from the DocBrowser option TableView; Convert.ToBoolean accepts
            // true or false in any letter case.
            bool table = Convert.ToBoolean(BeltatraUsr.Options.Get("DocBrowser", "TableView", "false"));
            try
            {
                using (StreamWriter sw = new StreamWriter(strPathOut, false, Encoding.GetEncoding(1251)))
                {

                    StorageAttributes sttAttr;

                    // The report header uses the type of the first key only, so a mixed selection
                    // is titled after its first document. An empty key array throws here, lands in
                    // the catch and returns false.
                    stg.SelectAttributes(strKeys[0], out sttAttr);
                    GenerateTitle(sw, sttAttr.DocType, table);

                    foreach (string key in strKeys)
                    {
                        byte[] data = new byte[] { };
                        // A failed read stops the whole report with an exception naming the key;
                        // whatever was already written to the file stays there.
                        if (!stg.Select(key, out data, out sttAttr))
                        {
                            throw new ObvezaException(Resource.beltatraCommGenRepSelectDocCaption +
                             string.Format(Resource.beltatraCommStorageReadingFailsException, "strKey", key));
                        }

                        // Encoding and type are both detected from the raw bytes before the reader
                        // decodes them. newpage is true, so every plain ED gets its own page
                        // fragment.
                        MemoryStream ms = new MemoryStream(data);
                        Encoding enc = BaseDocInquirer.GetStreamEncoding(ms);
                        DocTypes docType = BaseDocInquirer.GetStreamType(ms);
                        using (StreamReader sr = new StreamReader(ms, enc))
                            AddTransData(sr, sw, table, true, docType);
                    }

                    // The footer is written only after every key has been processed; an exception
                    // skips it.
                    GenerateEnd(sw);
                }
            }
            catch (Exception ex)
            {
                // All errors are logged under the caption and reported to the caller only as
                // false.
                ObvezaLog.Print(LogMsgTypes.Error, Resource.beltatraCommGenRepSelectDocCaption, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Извлечение сигнатурного конверта ED2001 из ED2 и запись во временный файл
        /// </summary>
        /// <param name="xr">Документ, с входным потоком</param>
        /// <param name="strPathOut">Имя файла, куда записывается выбранный объект</param>
        public static void GetObjSigEnv(XmlReader xr, string strPathOut)
        {
            // SAX.ParseSigEnvelope receives two outputs: strPathOut, which AddTransData reads back
            // as the extracted object, and a scratch file under the temp directory scoped by
            // TempFile. Both file streams are closed before the method returns.
            string temp = Path.Combine(Directories.Common.Tmp, "Sign_" + Path.GetRandomFileName() + ".tmp");
            using (new TempFile(temp))
            {
                using (FileStream temp_fs = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
                using (FileStream fsOut = new FileStream(strPathOut, FileMode.Create, FileAccess.Write, FileShare.None))
                    SAX.ParseSigEnvelope(xr, fsOut, temp_fs);
            }
        }

        /// <summary>
        /// Запись в файл - Отчет о содержании созанного док-та
        /// </summary>
        /// <param name="tr">Документ</param>
        /// <param name="swRep">Поток для записи Отчета</param>
        private static void GenEDRep(TextReader tr, StreamWriter swRep, bool table, bool newpage, DocTypes docType)
        {
            // Deserializes the message with EDSerializer and dispatches on docType. The six
            // container messages honour table; the rest go through GenOneEDRep, where newpage
            // decides whether a page fragment is used. A docType that does not match the
            // deserialized class makes the cast throw InvalidCastException.
            ED c = (ED)new cos.Ufebs.Serialization.EDSerializer().Deserialize(tr);

            switch (docType)
            {
                case DocTypes.ED503:
                    GenerateED503((ED503)c, swRep, table);
                    break;
                case DocTypes.ED504:
                    GenerateED504((ED504)c, swRep, table);
                    break;
                case DocTypes.ED506:
                    GenerateED506((ED506)c, swRep, table);
                    break;
                case DocTypes.ED509:
                    GenerateED509((ED509)c, swRep, table);
                    break;
                case DocTypes.ED513:
                    GenerateED513((ED513)c, swRep, table);
                    break;
                case DocTypes.ED514:
                    GenerateED514((ED514)c, swRep, table);
                    break;
                default:
                    if (DocType.IsESID(docType))
                        GenOneEDRep(c, swRep, false, null, newpage);
                    break;

            }
            // After each document: a full collection, a wait for pending finalizers, then a second
            // collection to reclaim objects released by those finalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Closes the data and report elements opened by GenerateTitle; it must be called once,
        /// after all fragments.
        /// </summary>
        internal static void GenerateEnd(StreamWriter sw)
        {
            sw.WriteLine("</data>");
            sw.WriteLine("</report>");
        }

        /// <summary>
        /// Генерация заголовка файла
        /// </summary>
        /// <param name="sw">поток для записи Отчета</param>
        /// <param name="docType">Тип сообщения</param>
        public static void GenerateTitle(StreamWriter sw, DocTypes docType)
        {
            // Shortcut for the non-table header.
            GenerateTitle(sw, docType, false);
        }

        /// <summary>
        /// Генерация заголовка файла
        /// </summary>
        /// <param name="sw">поток для записи Отчета</param>
        /// <param name="docType">Тип сообщения</param>
        /// <param name="table">если истина, то для сообщений, содержащих таблицы, делаем таблицу на этой странице</param>
        private static void GenerateTitle(StreamWriter sw, DocTypes docType, bool table)
        {
            // Unknown types get report id 777. Other types use the enum name, with _T appended in
            // table mode: DocTypes.ED503 in table mode gives ED503_T.
            string reportId = "777";
            if (docType != DocTypes.Unknown)
                reportId = (table ? docType + "_T" : docType.ToString());

            // The declaration names WINDOWS-1251, matching the code page 1251 writers created in
            // Transform and GenRepSelectDoc. The parameters that follow fix the page setup for
            // every report.
            sw.WriteLine("<?xml version=\"1.0\" encoding=\"WINDOWS-1251\"?>");
            sw.WriteLine("<report>");
            sw.WriteLine("<header>");
            sw.WriteLine("<parameters>");
            sw.WriteLine("<reportId>{0}</reportId>", reportId);
            sw.WriteLine("<media>A4</media>");
            sw.WriteLine("<orientation>port</orientation>");
            sw.WriteLine("<fontsize>11</fontsize>");
            sw.WriteLine("<offset>86</offset>");
            sw.WriteLine("<top>10</top>");
            sw.WriteLine("<bottom>10</bottom>");
            sw.WriteLine("<left>20</left>");
            sw.WriteLine("<right>10</right>");
            sw.WriteLine("</parameters>");
            sw.WriteLine("</header>");
            sw.WriteLine("<data>");
        }

        //бульшая часть блока <SOAP-ENV:Header> документов ED674, ED675, ED676, ED677
        #region блок <SOAP-ENV:Header>

        private static void WriteFormatArray(StreamWriter sw, string strTitle, string[] buf)
        {
            // The chunk equal to the first goes on the line with the title, and the others go
            // under an empty title column; a null array writes nothing.
            if (buf != null)
                foreach (string str in buf)
                    if (str == buf[0])
                        sw.WriteLine(strFormat, strTitle, str);
                    else
                        sw.WriteLine(strFormat, " ", str);
        }

        /// <summary>
        /// Reads the child elements of one SOAP header block until the end element named localName.
        /// Each known field is written as a caption/value line; identifiers and free text longer
        /// than 45 characters wrap under an empty caption.
        /// </summary>
        private static void WriteMsgInfo(XmlReader xr, StreamWriter sw, string localName)
        {
            sw.WriteLine();
            int strLen = 45;
            try
            {
                // ReadElementString already moves the reader past the element it reads, so the
                // known cases do not call Read. Non-element nodes and unknown elements advance by
                // one node, which also steps into the children of an unknown element.
                while (xr.NodeType != XmlNodeType.EndElement || xr.LocalName != localName)
                {
                    if (xr.NodeType != XmlNodeType.Element)
                    {
                        xr.Read();
                        continue;
                    }
                    switch (xr.LocalName)
                    {
                        case "To":
                            sw.WriteLine(strFormat, Resource.beltatraCommLogReceiverAddress, xr.ReadElementString());
                            break;
                        case "From":
                            sw.WriteLine(strFormat, Resource.beltatraCommLogSenderAddress, xr.ReadElementString());
                            break;
                        case "AppMessageID":
                            WriteFormatArray(sw, Resource.beltatraCommAppMessID, GenerateReportsHelper.StrSplit200(xr.ReadElementString(), strLen));
                            break;
                        case "MessageID":
                            WriteFormatArray(sw, Resource.beltatraCommMessID, GenerateReportsHelper.StrSplit200(xr.ReadElementString(), strLen));
                            break;
                        case "CorrelationMessageID":
                            WriteFormatArray(sw, Resource.beltatraCommCorrMessID, GenerateReportsHelper.StrSplit200(xr.ReadElementString(), strLen));
                            break;
                        case "MessageType":
                            sw.WriteLine(strFormat, Resource.beltatraCommMessType, xr.ReadElementString());
                            break;
                        case "Priority":
                            sw.WriteLine(strFormat, Resource.beltatraCommMessPriority, xr.ReadElementString());
                            break;
                        case "LegacyTransportFileName":
                            WriteFormatArray(sw, Resource.beltatraCommLegacyTransportFileName, GenerateReportsHelper.StrSplit200(xr.ReadElementString(), strLen));
                            break;
                        case "CreateTime":
                            // Times are parsed, moved to UTC and passed to GetSoapTime, which
                            // prints them in UTC or converts them back to local time depending on
                            // UseTransTime.
                            sw.WriteLine(strFormat, Resource.beltatraCommMessCreateTime, GetSoapTime(DateTime.Parse(xr.ReadElementString()).ToUniversalTime()));
                            break;
                        case "SendTime":
                            sw.WriteLine(strFormat, Resource.beltatraCommMessSendTime, GetSoapTime(DateTime.Parse(xr.ReadElementString()).ToUniversalTime()));
                            break;
                        case "ReceiveTime":
                            // Here the resource is the whole format string rather than a caption
                            // for strFormat.
                            sw.WriteLine(Resource.beltatraCommMessReceiveTime, GetSoapTime(DateTime.Parse(xr.ReadElementString()).ToUniversalTime()));
                            break;
                        case "AcceptTime":
                            sw.WriteLine(Resource.beltatraCommMessAcceptTime, GetSoapTime(DateTime.Parse(xr.ReadElementString()).ToUniversalTime()));
                            break;
                        case "AckRequest":
                            // bool.Parse reads the text as True or False;
                            // ReceivedOnExternalMedium, by contrast, is yes only for the literal
                            // 1.
                            sw.WriteLine(strFormat, Resource.beltatraCommAckRequest,
                                (bool.Parse(xr.ReadElementString()) ? Resource.beltatraCommAnswerYes : Resource.beltatraCommAnswerNo));
                            break;
                        case "ReceivedOnExternalMedium":
                            sw.WriteLine(strFormat, Resource.beltatraCommReceivedOnExternalMedium,
                                xr.ReadElementString() == "1" ? Resource.beltatraCommAnswerYes : Resource.beltatraCommAnswerNo);
                            break;
                        case "PDI":
                            sw.WriteLine(Resource.beltatraCommPDI,
                                (bool.Parse(xr.ReadElementString()) ? Resource.beltatraCommAnswerYes : Resource.beltatraCommAnswerNo));
                            break;
                        case "FreeText":
                            WriteFormatArray(sw, Resource.beltatraCommFreeText, GenerateReportsHelper.StrSplit200(xr.ReadElementString(), strLen));
                            break;
                        //пропуск кучи бесполезных, по-моему, элементов
                        default:
                            xr.Read();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure ends the block: the error is logged and written as one line, and
                // the caller's loop continues reading from wherever the reader stopped.
                ObvezaLog.Print(LogMsgTypes.Error, string.Format(Resource.beltatraCommLogWriteInfoReport, "WriteMsgInfo"),
                    ex.Message);
                sw.WriteLine(strFormat, string.Format(Resource.beltatraCommLogInfoParsingError, "MessageInfo"), ex.Message);
            }

        } //void WriteMsgInfo

        /// <summary>
        /// With UseTransTime off, the UTC time is printed as is; with it on, the time is first
        /// converted to the machine's local time zone. Both cases use the shared date-time mask.
        /// </summary>
        private static string GetSoapTime(DateTime time)
        {
            if (!ConfigMappers.beltatraCfg.Processing.UseTransTime)
                return time.ToString(_dateMask);
            return time.ToLocalTime().ToString(_dateMask);
        }

        /// <summary>
        /// Печать блока <SOAP-ENV:Header> в Output.xml
        /// </summary>
        /// <param name="tr">TextReader ед674-1 на центр</param>
        /// <param name="strTitle">наименование документа</param>
        /// <param name="newpage"></param>
        /// <param name="sw">поток для записи в файл</param>
        private static void GenSoapEnvRep(TextReader tr, string strTitle, bool newpage, StreamWriter sw)
        {
            // SOAP 1.2 envelope namespace; only a Header element in this namespace starts the
            // scan.
            const string nsSoapEnv = "http://www.w3.org/2003/05/soap-envelope";

            // With newpage, the header block gets its own fragment titled strTitle; otherwise it
            // goes into a bare CDATA section, and only that section is closed at the end.
            if (newpage)
            {
                sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", strTitle);
                sw.WriteLine("<![CDATA[$newPage");
            }
            else
            {
                sw.WriteLine("<![CDATA[");
            }

            sw.WriteLine();
            sw.WriteLine(strTitle);

            using (XmlReader xr = XmlReader.Create(tr))
            {
                // Without a SOAP Header, nothing after the title is printed. The loop stops at the
                // first end element named Header in any namespace. Each of the four recognised
                // blocks is handed to WriteMsgInfo with its own name as the end marker, and Read
                // then moves past that end element.
                if (xr.ReadToFollowing("Header", nsSoapEnv))
                    while (xr.Read() &&
                        (xr.NodeType != XmlNodeType.EndElement || xr.LocalName != "Header"))
                    {
                        if (xr.NodeType == XmlNodeType.Element)
                            switch (xr.LocalName)
                            {
                                case "MessageInfo":
                                    WriteMsgInfo(xr, sw, xr.LocalName);
                                    break;
                                case "AcknowledgementInfo":
                                    WriteMsgInfo(xr, sw, xr.LocalName);
                                    break;
                                case "SequenceInfo":
                                    WriteMsgInfo(xr, sw, xr.LocalName);
                                    break;
                                case "DocInfo":
                                    WriteMsgInfo(xr, sw, xr.LocalName);
                                    break;
                                //пропуск кучи бесполезных, по-моему, элементов
                                default:
                                    break;
                            }
                    }

            }

            sw.WriteLine();
            sw.WriteLine("]]>");
            if (newpage)
                sw.WriteLine("</fragment>");
        }

        private static void GenOneEDRep(obveza.Ufebs.ED ed, StreamWriter streamOut, bool fragment, string ctrlCode, bool newpage)
        {
            // With fragment or newpage set, the message gets a page fragment titled with its
            // number and description; otherwise it goes into a bare CDATA section.
            if (fragment || newpage)
            {
                streamOut.WriteLine("<fragment id=\"{0}\" amount=\"1\">", ed.EDNo + " - " + BaseDocType.GetDocumentDescription(BaseDocInquirer.GetObjectType(ed)));
                streamOut.WriteLine("<![CDATA[$newPage");
            }
            else
                streamOut.WriteLine("<![CDATA[");
            // A control code, when given, replaces the whole message body. Otherwise incoming
            // types are tried first and outgoing types after, and a type that neither list knows
            // leaves the section empty.
            if (ctrlCode != null)
            {
                streamOut.WriteLine(Resource.beltatraCommControlResultCode, ctrlCode);
                streamOut.WriteLine();
            }
            else if (!GenerateReportForIncomeEd(ed, streamOut))
                GenerateReportForOutcomeEd(ed, streamOut);
            streamOut.WriteLine("]]>");

            if (fragment || newpage)
                streamOut.WriteLine("</fragment>");
        }

        #endregion

        /// <summary>
        /// Type-tests ed against twelve message classes in turn, writes the first match and returns
        /// true; ED574 is rendered by Ed574Report. False means nothing was written.
        /// </summary>
        internal static bool GenerateReportForIncomeEd(obveza.Ufebs.ED ed, StreamWriter streamOut)
        {
            ED201 ed201 = ed as ED201;
            if (ed201 != null)
            {
                GenerateED201(ed201, streamOut);
                return true;
            }
            ED505 ed505 = ed as ED505;
            if (ed505 != null)
            {
                GenerateED505(ed505, streamOut);
                return true;
            }
            ED507 ed507 = ed as ED507;
            if (ed507 != null)
            {
                GenerateED507(ed507, streamOut);
                return true;
            }
            ED508 ed508 = ed as ED508;
            if (ed508 != null)
            {
                GenerateED508(ed508, streamOut);
                return true;
            }
            ED512 ed512 = ed as ED512;
            if (ed512 != null)
            {
                GenerateED512(ed512, streamOut);
                return true;
            }
            ED540 ed540 = ed as ED540;
            if (ed540 != null)
            {
                GenerateED540(ed540, streamOut);
                return true;
            }
            ED542 ed542 = ed as ED542;
            if (ed542 != null)
            {
                GenerateED542(ed542, streamOut);
                return true;
            }
            ED573 ed573 = ed as ED573;
            if (ed573 != null)
            {
                GenerateED573(ed573, streamOut);
                return true;
            }
            ED574 ed574 = ed as ED574;
            if (ed574 != null)
            {
                new Ed574Report(ed574, streamOut).Generate();
                return true;
            }
            ED598 ed598 = ed as ED598;
            if (ed598 != null)
            {
                GenerateED598(ed598, streamOut);
                return true;
            }
            ED599 ed599 = ed as ED599;
            if (ed599 != null)
            {
                GenerateED599(ed599, streamOut);
                return true;
            }
            ED819 ed819 = ed as ED819;
            if (ed819 != null)
            {
                GenerateED819(ed819, streamOut);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Outgoing counterpart covering ED501, ED510, ED511, ED515 and ED541; any other type
        /// writes nothing.
        /// </summary>
        private static void GenerateReportForOutcomeEd(obveza.Ufebs.ED ed, StreamWriter streamOut)
        {
            ED501 ed501 = ed as ED501;
            if (ed501 != null)
            {
                GenerateED501(ed501, streamOut);
                return;
            }
            ED510 ed510 = ed as ED510;
            if (ed510 != null)
            {
                GenerateED510(ed510, streamOut);
                return;
            }
            ED511 ed511 = ed as ED511;
            if (ed511 != null)
            {
                GenerateED511(ed511, streamOut);
                return;
            }
            ED515 ed515 = ed as ED515;
            if (ed515 != null)
            {
                GenerateED515(ed515, streamOut);
                return;
            }
            ED541 ed541 = ed as ED541;
            if (ed541 != null)
            {
                GenerateED541(ed541, streamOut);
            }
        }

        /// <summary>
        /// Common block printed after the description by several layouts: number and converted
        /// date, author, and the receiver only when present.
        /// </summary>
        internal static void WriteTitleEsid(obveza.Ufebs.ED ed, StreamWriter sw)
        {
            sw.WriteLine();

            sw.WriteLine(string.Format(Resource.beltatraCommTitleEsidLine1, ed.EDNo, StringToDate(ed.EDDate)));
            sw.WriteLine();

            sw.WriteLine(string.Format(Resource.beltatraCommTitleEsidLine2, ed.EDAuthor));
            if (ed.EDReceiver != null)
                sw.WriteLine(string.Format(Resource.beltatraCommTitleEsidLine3, ed.EDReceiver));
        }

        /// <summary>
        /// Parses the code as an integer, casts it to DocTypes and looks up the document name. Any
        /// failure, such as null or non-numeric text, returns the code unchanged.
        /// </summary>
        private static string GetEDType(string code)
        {
            try
            {
                return BaseDocType.GetDocumentName((DocTypes)Int32.Parse(code));
            }
            catch
            {
                return code;
            }
        }

        /// <summary>
        /// Service codes 1 to 7 map to resource descriptions; other codes are shown as they are.
        /// </summary>
        internal static string GetServicesCode(string code)
        {
            switch (code)
            {
                case "1": return Resource.beltatraCommServiceCode1;
                case "2": return Resource.beltatraCommServiceCode2;
                case "3": return Resource.beltatraCommServiceCode3;
                case "4": return Resource.beltatraCommServiceCode4;
                case "5": return Resource.beltatraCommServiceCode5;
                case "6": return Resource.beltatraCommServiceCode6;
                case "7": return Resource.beltatraCommServiceCode7;
                default: return code;
            }
        }

        /// <summary>
        /// Splits the line into a title column of half the width plus 3 and a value column of half
        /// the width minus 3. With 76 that is 41 and 35, joined by one space, for a total of 77.
        /// Extra arguments are formatted into the value; without them the value is written as it
        /// is, braces included.
        /// </summary>
        private static void WriteNameValue(StreamWriter sw, int nCharsInLine, string strTitle, string strValue, params object[] args)
        {
            string str = args.Length == 0 ? strValue : string.Format(strValue,args);
            int strLenMid = nCharsInLine / 2;
            string[] titlelines = GenerateReportsHelper.StrSplitWords(strTitle, strLenMid + 3);
            string[] vallines = GenerateReportsHelper.StrSplitWords(str, strLenMid - 3);

            // The row count is the larger of the two wrapped line counts, and the shorter column
            // is filled with empty text. A caption wrapping to two lines beside a one-line value
            // gives a second row with the caption only.
            int linesnum = titlelines.Length;
            if (vallines.Length > linesnum)
                linesnum = vallines.Length;

            for (int i = 0; i < linesnum; i++)
            {
                sw.WriteLine("{0,-" + (strLenMid + 3).ToString() + "} {1}",
                    (titlelines.Length > i ? titlelines[i].Trim() : ""),
                    (vallines.Length > i ? vallines[i].Trim() : ""));
            }
        }

        /// <summary>
        /// Formats the text and wraps it to lineLength minus the title length minus 1. The first
        /// piece follows the title; later pieces follow as many spaces as the title length plus
        /// one. With an empty title and 70, pieces are 69 wide: the first starts in column 1 and
        /// the rest one space in.
        /// </summary>
        private static void WriteLines(StreamWriter sw, string strTitle, int lineLength, string frmtText, params object[] args)
        {
            string str = string.Format(frmtText, args);
            int firstStrLen = strTitle.Length + 1;
            string spaces = new string(' ', firstStrLen);
            int strLen = lineLength - firstStrLen;
            string[] buf = GenerateReportsHelper.StrSplit200(str, strLen);
            for (int i = 0; i < buf.Length; i++)
            {
                sw.WriteLine((i == 0 ? strTitle : spaces) + buf[i]);
            }
        }
        /// <summary>
        /// Возвращает описание сообщения
        /// </summary>
        /// <param name="dt">Тип ЭС</param>
        /// <returns>Описание ЭС</returns>
        internal static string GetEDDesc(DocTypes dt)
        {
            // Upper-cased document description, used as the first line of each layout.
            return BaseDocType.GetDocumentDescription(dt).ToUpper();
        }

        /// <summary>
        /// Конвертирование даты
        /// </summary>
        /// <param name="date">Дата(значение атрибута на входе)</param>
        /// <returns>Дата</returns>
        internal static string StringToDate(string date)
        {
            // Null or empty dates become a single space, so positional format arguments always
            // receive a value.
            if (string.IsNullOrEmpty(date)) return " ";
            return Convertor.ConvertDate(date);
        }

        /// <summary>
        /// Writes a referenced-message block with captions padded to 43 characters; a null
        /// reference writes nothing, not even the leading blank line.
        /// </summary>
        internal static void WriteEDRefID(StreamWriter sw, string caption, obveza.Ufebs.EDRefID edRefID)
        {
            if (edRefID == null) return;
            sw.WriteLine();
            sw.WriteLine(caption.ToUpper());

            string formatString = "{0,-43}{1}";
            sw.WriteLine(formatString, "  " + Resource.beltatraCommMessDailyNumber + ":", edRefID.EDNo);
            sw.WriteLine(formatString, "  " + Resource.beltatraCommMessGenerationDate + ":", StringToDate(edRefID.EDDate));
            // The joined author caption is split across two lines: its first 36 characters with no
            // value, then the text from index 37 followed by a colon and the author. The character
            // at index 36 is dropped, and the caption must be at least 37 characters long.
            sw.WriteLine(formatString, "  " + (Resource.beltatraCommMessAuthorID + Resource.beltatraCommMessReceiverIDAppendix).Substring(0, 36), "");
            sw.WriteLine(formatString, "  " + (Resource.beltatraCommMessAuthorID + Resource.beltatraCommMessReceiverIDAppendix).Substring(37) + ":", edRefID.EDAuthor);
        }

        /// <summary>
        /// Writes part number, part count and the aggregate identifier, with captions padded to 46
        /// characters under an upper-cased caption.
        /// </summary>
        private static void WritePartInfo(StreamWriter sw, obveza.Ufebs.PartInfo pi)
        {
            sw.WriteLine(Resource.beltatraCommPartInfoCaption.ToUpper());
            string FormatStr = "{0,-46}{1}";
            sw.WriteLine(FormatStr, Resource.beltatraCommPartNumber + ":", pi.PartNo.ToString());
            sw.WriteLine(FormatStr, Resource.beltatraCommPartsAmount + ":", pi.PartQuantity.ToString());
            sw.WriteLine(FormatStr, Resource.beltatraCommPartsSetUID + ":", pi.PartAggregateID);
        }

    } //class GenerateReports
}
