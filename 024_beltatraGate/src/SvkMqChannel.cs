/*
 * Wraps the MQ writer and reader as the exchange's sender and receiver, used when
 * SvkConfig.Protocol is MQ; each network call runs through doQuery under a name such as mq.put.
 */
using System.Threading.Tasks;
using obveza.Transport;
using obveza.Transport.ClientMqInteraction.Transport;
using obveza.Transport.Helpers;
using obveza.Transport.SvkMqInteraction;

namespace beltatra.Gate
{
	/// <summary>The MQ writer as the exchange's sender (SvkConfig.Protocol MQ, uri SvkConfig.mqAdrTo()).</summary>
	internal sealed class SvkMqOutput : ASvkMessageSender
	{
		private readonly MqWriter _writer;

		public SvkMqOutput(string uri, GateParameters parameters) : base(uri, parameters)
		{
			_writer = new MqWriter(uri);
		}

		public override ASendResult Put(AOutcomingMessage item)
		{
			ClientMqSendResult sent = null;
			// sent stays null when the write did not complete, so Put still returns a result that
			// carries doQuery's error text in Msg, which the send loop journals.
			string error = doQuery("mq.put", () => sent = _writer.Write(item, DataParsers.GetBytesData(item)));
			return sent ?? new ClientMqSendResult { Msg = error };
		}

		public override void Close()
		{
			_writer.close();
		}
	}

	/// <summary>The MQ reader as the exchange's receiver (uri SvkConfig.mqAdrFrom()); the check lists the queue.</summary>
	internal sealed class SvkMqInput : ASvkMessageReceiver
	{
		public SvkMqInput(string uri, GateParameters parameters) : base(uri, parameters, new MqReader(uri))
		{
		}

		protected override string ProtocolName => "mq";

		public override void Delete(SourceItem item)
		{
			doQuery("mq.delete", () => Reader.Delete(item));
		}

		public override void Close()
		{
			((MqReader)Reader).close();
		}

		public override Task CheckSourceUnsafeAsync()
		{
			// Lists the queue on a pool thread; the exchange cycle waits on the task, so an
			// exception here makes the cycle treat the server as unreachable.
			return Task.Run(() => Reader.BrowseAll());
		}
	}
}
