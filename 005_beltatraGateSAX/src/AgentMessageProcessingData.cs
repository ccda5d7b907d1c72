using obveza.Ufebs.Enums;

namespace beltatra.Gate.SAX
{
	/// <summary>
	/// Processing data for a message received from the agent as a SOAP envelope, with its source
	/// fixed to AgentSoap.
	/// </summary>
	public class AgentMessageProcessingData : ProcessingData.MessageProcessingData
	{
		/// <summary>
		/// Данные о сообщении для Агента
		/// </summary>
		/// <param name="filename">Имя файла</param>
		/// <param name="envelopeHelper">Конверт сообщения</param>
		public AgentMessageProcessingData(string filename, IsolatedUserSoapEnvelopeHelper envelopeHelper) :
			base(filename, envelopeHelper.DocInfo, DocSource.AgentSoap)
		{
			// The helper must not be null, since the base constructor already reads its DocInfo.
			EnvelopeHelper = envelopeHelper;
		}

		public IsolatedUserSoapEnvelopeHelper EnvelopeHelper { get; }
	}
}
