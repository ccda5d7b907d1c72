/*
 * Service-office gate for files in its own ED501 format: each queued file has its name parsed into
 * an ED501 document, which is then passed on for processing. registerMessage queues items for the
 * signing processor. processOwnFormat opens the source and runs the conversion inside the gate's
 * processing wrappers, storing the result on the queue item.
 */
using System.Collections.Generic;
using cos.Ufebs;

using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;

using Resource = beltatra.Gate.SAX.Properties.Resource;

namespace beltatra.Gate.SAX.ServiceOffice
{
	public sealed class GateEd501 : AGateEd501
	{
		public GateEd501() : base(Resource.serviceOfficeOwnName, GateComponentType.Ed501Gate)
		{
			// Input is read from the service-office own-format directory.
			incDir = Cfg.ConfigMappers.beltatraCfg.ServiceOffice.OwnIn;

			QueueProcessors = new[] {_makeKaQueueProcessor, _storeQueueProcessor};
		}

		protected override bool IsGateEnabled
		{ 
			get
			{
				return Cfg.ConfigMappers.beltatraCfg.ServiceOffice.OwnEnabled;
			}
		}

		protected override bool IsGateModeValid
		{
			get { return Cfg.ConfigMappers.beltatraCfg.IsServiceOfficeWorkMode(); }
		}
       
		protected override void registerMessage(GateMessage message)
		{
			// New items start at the signing processor.
			_queue.Enqueue(new Ed501QueueItem(message, _makeKaQueueProcessor));
		}
        
		/// <summary>
		/// A factory picks the parser that fits the file name and gives a workplace number for it.
		/// Parser errors are joined with "; " and thrown as one GateSaxException that names the
		/// file.
		/// </summary>
		private ED501 ProcessFilename(string filename, out string workplaceNumber)
		{
			workplaceNumber = null;

			var errorMessages = new List<string>();
		    ED501 ed_document = null;

		    AEd501FilenameParser parser;

		    string workPlaceNumber;
		    parser = _filenameParserFactory.CreateFilenameParser(filename, out workPlaceNumber);

		    if (parser.ParseFilename(filename, workPlaceNumber))
		    {
                ed_document = parser.CreateEd501();
            }

		    if (parser.ErrorMessages.Count != 0)
		    {
		        errorMessages.AddRange(parser.ErrorMessages);
		    }
            if (errorMessages.Count > 0)
		    {
                string errorMessage = string.Join("; ", errorMessages.ToArray());
                throw new GateSaxException(Resource.gateOwnIncorrectFilename + " '" + filename + "' - " + errorMessage);
			}

            // The workplace number is taken from the parser after parsing, not from the value the
            // factory gave.
            workplaceNumber = parser.WorkplaceNumber;

			return ed_document;
		}

		/// <summary>
		/// Обработка сообщения по своему формату
		/// </summary>
		/// <param name="item">элемент очереди с ed501 сообщением</param>
		protected override bool processOwnFormat(Ed501QueueItem item)
		{
			if (!openMessageSource(item.Message))
				return false;

			// The flag is set both here and inside the wrapper, so a failure at either point moves
			// the file to error storage.
			item.Message.MoveToErrorStgIfError = true;

		    enter(item.Message);

		    return doProcessingStateArea(
				() =>
				{
					item.Message.MoveToErrorStgIfError = true;
					return processGateMessage(
						item.Message, () =>
						{
							AProcessedMessage processedMessage = processOwnFormatMessage(item.Message);
							if (processedMessage != null)
							{
								// Once a processed message exists, the parsed ED501 is dropped
								// from the item.
								item.Ed501 = null;
								item.ProcessedMessage = processedMessage;
							}
						}
					);
				}
			);
		}

		private AProcessedMessage processOwnFormatMessage(GateMessage sourceGateMessage)
		{
			string workplaceNumber;

			var ed501 = ProcessFilename(sourceGateMessage.Filename, out workplaceNumber);

			// The output name joins author, date and number: author A, date D and number N give
			// "A_D_N.501".
			string filename = ed501.EDAuthor + "_" + ed501.EDDate + "_" + ed501.EDNo + ".501";

			return processOwnFormatMessage(
				sourceGateMessage,
				filename,
				ed501,
				workplaceNumber
			);
		}

		private readonly AEd501FilenameParserFactory _filenameParserFactory = new Ed501FilenameParserFactory();
	}
}
