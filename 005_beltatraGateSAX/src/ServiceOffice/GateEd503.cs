/*
 * Service-office gate that receives SWIFT MT files and wraps each one in an ED503 document. Files
 * in the SWIFT MT input directory are queued. The signing stage then validates each file and
 * parses its name into ED503 fields. It checks these fields against the SWIFT headers and the
 * configured clients, embeds the SWIFT text and builds a signed processed message, which
 * storeMessage saves to input storage. With duplicate checking on, the ED503 reference is
 * registered in memory during process and released after storage or on any failure, so a file
 * still in flight cannot pass as new.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using cos.Ufebs;
using cos.Ufebs.SWIFT;

using obveza.Ufebs.Enums;
using obveza.Ufebs.Handlers.Sign;

using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;
using beltatra.Common;
using beltatra.Common.Tools;
using beltatra.Common.Tools.Helpers;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;

using Directories = beltatra.Cfg.Helpers.Directories;
using Resource = beltatra.Gate.SAX.Properties.Resource;

// ReSharper disable once CheckNamespace
namespace beltatra.Gate.SAX.ServiceOffice
{
	/// <summary>
	/// Шлюз SAX по приему swift mt
	/// </summary>
	public class GateEd503 : AGateEd503
	{
		public GateEd503() : base(Resource.gateSwiftName, GateComponentType.SwiftMtInGate)
		{
			incDir = Cfg.ConfigMappers.beltatraCfg.ServiceOffice.SwiftMtIn;

			// Files found in the input directory are handed to registerFile through a file queue.
			_fileRegistrator = new TFileQueue(registerFile);

		    QueueProcessors = new[] { _makeKaQueueProcessor, _storeQueueProcessor };
		}

		public override bool IsStartEnabled()
		{
			// Start needs a work mode of ServiceOffice or Both, SWIFT MT input switched on and an
			// existing input directory.
			if (Cfg.ConfigMappers.beltatraCfg.BeltatraWorkMode != BeltatraWorkMode.ServiceOffice && Cfg.ConfigMappers.beltatraCfg.BeltatraWorkMode != BeltatraWorkMode.Both)
				return false;

			if (Cfg.ConfigMappers.beltatraCfg.ServiceOffice.SwiftMtEnabled)
			{
				if (System.IO.Directory.Exists(incDir))
				{
					return true;
				}
				printLog(obveza.Logs.LogMsgTypes.Error, Resource.gateDirectoryUnaviable + incDir);
			}

			return false;
		}

		protected override void registerMessage(GateMessage message)
		{
			_ed503Queue.Enqueue(new QueueItem(message, _makeKaQueueProcessor));
		}

	    protected override GateMessage createIncomeGateMessage(QueueFileInfo queueFileInfo)
	    {
            // Each file is wrapped as a SwiftMtGateMessage, which createSwiftDocument later reads.
            return new SwiftMtGateMessage(GateName, queueFileInfo.FullName, true);
        }

        protected AProcessedMessage process(GateMessage sourceGateMessage)
		{
			// A file that is gone or read-only yields null and no processed message; a read-only
			// file also gets a warning.
			if (!File.Exists(sourceGateMessage.FullFilename))
				return null;

			if ((File.GetAttributes(sourceGateMessage.FullFilename) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				printLogFileName(obveza.Logs.LogMsgTypes.Warning, sourceGateMessage.Filename,
					string.Format(Resource.gateLogReadOnlyFileIsIgnoredWarning, sourceGateMessage.Filename));
				return null;
			}

			// The stream length must fit the attachment size limit for SWIFT documents.
			if (!AttachmentHelper.IsAttachmentsSizeCorrect(DocTypes.Swift, sourceGateMessage.InputStream.Length))
			{
				throw new GateSaxException(
					string.Format(Resource.gateIncorrectFileSize, sourceGateMessage.Filename,
						sourceGateMessage.InputStream.Length, beltatraCfg.Swift.Size));
			}

			// The file name is parsed before the content, so a bad name fails first.
			ED503 ed503 = createEd503(sourceGateMessage.Filename);
			SwiftDocument swift = createSwiftDocument(sourceGateMessage as SwiftMtGateMessage);

			// The BICs from the file name must equal the 11-character codes in header block 1
			// (sender) and block 2 (receiver).
			if (ed503.SenderSWIFTBIC != swift.H1.LTCode11)
			{
				throw new GateSaxException(string.Format(Resource.gateSenderSwiftBicNotMatched, swift.H1.LTCode11));
			}

			if (ed503.ReceiverSWIFTBIC != swift.H2.LTCode11)
			{
				throw new GateSaxException(string.Format(Resource.gateReceiverSwiftBicNotMatched, swift.H2.LTCode11));
			}

			var client = beltatraCfg.ServiceOfficeClients.GetClientInfoBySwiftBic(swift.H1.LTCode11); // найти по BIC возвращаем объект ServiceOfficeClientInfo
		    if (client == null)
			{
				throw new GateSaxException(Resource.gateIsoUcSenderFind);
			}            

		    // The sender client's UIC becomes EDAuthor; a null UIC is stored as an empty string.
		    string senderUic = client.UIC;
		    ed503.EDAuthor = senderUic ?? string.Empty;

		    // The in-memory registration catches a copy being processed at the same time; the
		    // storage lookup below catches one that is already saved.
		    if (beltatraCfg.Processing.UseDuplicateCheck)
		    {
			    if (!_edRefIdDuplicatesChecker.Register(ed503))
			    {
				    throw new GateSaxException(Resource.gateDuplicateCheckFailedException + " : " + ed503.EDAuthor + " " + ed503.EDDate + " " + ed503.EDNo);
			    }
		    }

		    try
		    {
			    if (beltatraCfg.Processing.UseDuplicateCheck && BeltatraStg.GateStorages.Input.ExistsEdRefId(ed503.EDAuthor, ed503.EDDate, ed503.EDNo))
			    {
				    throw new GateSaxException(Resource.gateDuplicateCheckFailedException + " : " + ed503.EDAuthor + " " + ed503.EDDate + " " + ed503.EDNo);
			    }

			    var swiftBic = ServiceOfficeSwiftBic.Instance;
			    // The receiver BIC must map to a UIC, which becomes the actual receiver.
			    string uic = getUisForSwitfBic(swiftBic, swift.H2);
			     
				if (uic == null)
				{
					throw new GateSaxException(string.Format(Resource.gateSwiftReceiverSWIFTBICNotFoundException, swift.H2.LTCode11));
				}

			    ed503.ActualReceiver = uic;

			    // The whole SWIFT text is added as one container, tagged with the session number
			    // and "MT" plus the message type from block 2.
			    var swiftContainerItem = new SwiftContainer(swift.H1.TerminalSessionNum, "MT" + swift.H2.MsgType, swift.Swift);
			    ed503.SWIFTContainer.Add(swiftContainerItem);
			    ed503.SWIFTContainerQuantity = ed503.SWIFTContainer.Count.ToString();
			    var processedMessage = new Ed503GateProcessedMessage(GateName, ed503, client.WorkplaceNumber);
			    processedMessage.MakeSigEnvelope();

			    return processedMessage;
		    }
		    catch (Exception ) when (beltatraCfg.Processing.UseDuplicateCheck)
		    {
			    _edRefIdDuplicatesChecker.Unregister(ed503);
			    throw;
		    }
		}

		/// <summary>
		/// Runs process inside the gate's wrappers and stores its result on the queue item; a true
		/// result moves the item on to storage.
		/// </summary>
		protected override bool makeSigEnvelope(QueueItem item)
		{
			return 
				doProcessingStateArea(
					() =>
					{
						if (!openMessageSource(item.Message))
							return false;

						item.Message.MoveToErrorStgIfError = true;

					    enter(item.Message);
					    
						return processGateMessage(
							item.Message, () =>
							{
								item.ProcessedMessage = process(item.Message);
							}
						);
					}
				);
		}

		private ED503 createEd503(string filenameWithExtension)
		{
		    var errorMessages = new List<string>();

		    // The extension must be exactly ".ED503"; the comparison is case-sensitive.
		    if (Path.GetExtension(filenameWithExtension) != ".ED503")
			{
			    errorMessages.Add(Resource.gateServiceOfficeSwiftMtFilenameExtension);
			}

			ED503 ed503 = null;

			// The name without its extension must have four '#'-separated parts: date, sender BIC,
			// receiver BIC and message number. Problems are collected so that one exception lists
			// all of them.
			var filenameParts = Path.GetFileNameWithoutExtension(filenameWithExtension).Split('#');
			if (filenameParts.Length == 4)
			{
				ed503 = fillEd503(filenameParts, errorMessages);
			}
			else
			{
			    errorMessages.Add(Resource.gateSwiftMtFileNameSeparators);
			}

			if (errorMessages.Count > 0)
			{
				string errorMessage = string.Join("; ", errorMessages.ToArray());
				throw new GateSaxException(Resource.gateSwiftMtIncorrectFilename + ": " + filenameWithExtension + " (" + errorMessage + ")");
			}

			return ed503;
		}

		private ED503 fillEd503(string[] filenameParts, List<string> errorMessages)
		{
			var ed503 = new ED503();

			DateTime docDate;
			// A date given as yyyyMMdd in the name becomes yyyy-MM-dd in EDDate.
			if (DateTime.TryParseExact(filenameParts[0], "yyyyMMdd", CultureInfo.InvariantCulture,
				DateTimeStyles.None, out docDate))
			{
				ed503.EDDate = docDate.ToString("yyyy-MM-dd");
			}
			else
			{
				errorMessages.Add(string.Format(Resource.gateIsoDateFormat, filenameParts[0]));
			}

			// Each BIC must be exactly 11 characters and is stored upper-case to match the SWIFT
			// header codes it is compared with.
			if (filenameParts[1].Length != 11 )
			{
				errorMessages.Add(Resource.gateIsoUcSenderlength);
			}
			else
			{
				ed503.SenderSWIFTBIC = filenameParts[1].ToUpper();
			}

			if (filenameParts[2].Length != 11 )
			{
				errorMessages.Add(Resource.gateIsoUcRecipientlength);
			}
			else
			{
				ed503.ReceiverSWIFTBIC = filenameParts[2].ToUpper();
			}

			long edNo;
		    // The number must parse as a long and lie within the SWIFT sequence range. The
		    // original text is kept rather than the parsed value, so leading zeros survive.
		    if (long.TryParse(filenameParts[3], out edNo))
		    {
                if (edNo < EdNoRange.GetMin(SequenceType.Swift) || edNo > EdNoRange.GetMax(SequenceType.Swift))
                {
                    errorMessages.Add(Resource.gateIsoMessageNumber);
                }
                else
                {
		            ed503.EDNo = filenameParts[3];
                }
            }
		    else
		    {
                errorMessages.Add(Resource.gateIsoMessageNumber);
            }
           

			if (beltatraCfg.Swift.SendNotification)
			{
				// The notice flag is set when SWIFT notifications are configured.
				ed503.IsNotice = "1";
			}

			return ed503;
		}

		protected override void storeMessage(AProcessedMessage processedMessage, ASourceGateMessage message)
		{
			var v503 = processedMessage as AClientProcessedMessage;
			try
			{
				// Saving and clearing the sources come first; the finally block releases the
				// duplicate-check registration whether or not the save succeeded.
				processedMessage.Save(BeltatraStg.GateStorages.Input);
				message.ClearSources(true);
			}
			finally
			{
				if (beltatraCfg.Processing.UseDuplicateCheck)
				{
					if ( v503?.ProcessingData?.EdRefId != null )
					{
						_edRefIdDuplicatesChecker.Unregister(v503.ProcessingData.EdRefId);
					}
				}
			}

		    // Only in Gate work mode with an output directory is the status set to SendInToSax and
		    // the out-message event raised.
		    if (beltatraCfg.Mode == WorkMode.Gate && string.IsNullOrEmpty(outDir) == false)
		    {
		        if (v503 != null)
		        {
		            v503.UpdateStatus(BeltatraStg.GateStorages.Input, DocState.SendInToSax);
		            InvokeOnOutMessage(v503.ProcessingData);
		        }
            }
		}

		private readonly FileRegistratorGate.EdRefIdDuplicatesChecker _edRefIdDuplicatesChecker = new FileRegistratorGate.EdRefIdDuplicatesChecker();
	}
}
