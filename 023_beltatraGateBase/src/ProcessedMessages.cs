/*
 * Turns what a gate made of a message into a storage record. AClientProcessedMessage ties the
 * result to a MessageProcessingData, and UfebsGateProcessedMessage writes its SourceStream with
 * attributes taken from that data and its DocInfo. Save puts the new record id on the shared
 * ProcessingData, and UpdateStatus then uses that id, so Save has to run first.
 */
using System.IO;
using cos.Ufebs;
using obveza.Ufebs;
using beltatra.Gate.ProcessingData;
using beltatra.Stg;

namespace beltatra.Gate
{
	/// <summary>What a gate made of a message, ready to be saved into a storage.</summary>
	public abstract class AProcessedMessage
	{
		public abstract string SourceFilename { get; }

		public abstract void Save(IStorage storage);
	}

	/// <summary>A document for the input storage; ProcessingData carries its reference and, once saved, its record id.</summary>
	public abstract class AClientProcessedMessage : AProcessedMessage
	{
		protected AClientProcessedMessage(string gateName, MessageProcessingData processingData)
		{
			GateName = gateName;
			ProcessingData = processingData;
		}

		public string GateName { get; }

		public MessageProcessingData ProcessingData { get; protected set; }

		public DocInfo DocInfo => ProcessingData.DocInfo;

		public override string SourceFilename => ProcessingData.SourceFilename;

		public abstract void UpdateStatus(IStorage storage, DocState newState);
	}

	/// <summary>A UFEBS document: SourceStream is what is stored, EdStream the document itself.</summary>
	public abstract class UfebsGateProcessedMessage : AClientProcessedMessage
	{
		protected UfebsGateProcessedMessage(UfebsGateMessage sourceMessage, MessageProcessingData processingData)
			: base(sourceMessage.GateName, processingData)
		{
			// The message's own InputStream object, not a copy, so disposing the message's source
			// also disposes this stream; Save has to come before CloseSource.
			SourceStream = sourceMessage.InputStream;
		}

		/// <summary>
		/// Shares ProcessingData and both streams with the parent, so a Save through either one
		/// sets IdInStorage on the same data object.
		/// </summary>
		protected UfebsGateProcessedMessage(UfebsGateProcessedMessage parentMessage)
			: base(parentMessage.GateName, parentMessage.ProcessingData)
		{
			SourceStream = parentMessage.SourceStream;
			EdStream = parentMessage.EdStream;
		}

		public Stream EdStream { get; set; }

		public Stream SourceStream { get; set; }

		public override void Save(IStorage storage)
		{
			// The document type is read from EdStream, while the stored bytes come from
			// SourceStream; a new record starts in state SyntaxChecked.
			var attributes = new StorageAttributes
			{
				FileName = ProcessingData.SourceFilename,
				DocType = BaseDocInquirer.GetStreamType(EdStream),
				State = DocState.SyntaxChecked,
				Source = ProcessingData.Source,
				EDNo = DocInfo.strNumber,
				EDDate = DocInfo.strDate,
				EDAuthor = DocInfo.strAuthor,
				WorkplaceNumber = ProcessingData.WorkplaceNumber
			};
			// Kept for UpdateStatus and for the OnOutMessage handler, which reads the stored data
			// back by this id.
			ProcessingData.IdInStorage = storage.Insert(SourceStream, attributes);
		}

		public override void UpdateStatus(IStorage storage, DocState newState)
		{
			// Sends only Control and State, addressed by the id that Save set.
			storage.UpdateAttributes(ProcessingData.IdInStorage, new StorageAttributes { Control = true, State = newState });
		}
	}
}
