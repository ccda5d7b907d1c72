using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Common.UI;
using beltatra.Gate.Properties;
using beltatra.Stg;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using obveza.Logs;
using obveza.Tools;
using obveza.Transport;
using obveza.Ufebs;
using obveza.Ufebs.Enums;

namespace beltatra.Gate
{
	/// <summary>
	/// The exchange with the SVK server of one section of beltatra.cfg (keys svk-, notifications ntf-): every
	/// Interval seconds it sends the documents ready in the input storage and takes in what the server holds.
	/// </summary>
	internal sealed class ExchangeGate
	{
		private const string TimeFormat = "yyyyMMdd:HHmmss";
		/// <summary>The states the gates and the operator leave a document in when it is to be sent.</summary>
		private static readonly HashSet<DocState> ReadyStates = new HashSet<DocState>
			{ DocState.Registered, DocState.StatusReceived, DocState.SendInToSax, DocState.ED514Ready, DocState.ServiceOfficeCbOut };
		private static readonly List<ExchangeGate> _started = new List<ExchangeGate>();

		private readonly string _name;
		private readonly SvkConfig _svk = new SvkConfig();
		private readonly NotificationConfig _ntf = new NotificationConfig();
		private readonly ISmtpClient _mail;
		private readonly IMessageSender _sender;
		private readonly IMessageReceiver _receiver;
		private readonly ManualResetEvent _stop = new ManualResetEvent(false);
		private Thread _thread;
		/// <summary>Null until the first check, so both the first connection and the first failure are notified.</summary>
		private bool? _connected;
		private bool _sendStopped;

		private ExchangeGate(CfgData data, string section)
		{
			_name = section;
			_svk.Load(data, section);
			_ntf.Load(data, section);
			_mail = new SmtpMailClient(_ntf);
			var parameters = new GateParameters(section, _svk);
			if (_svk.Protocol == Protocol.MQ)
			{
				_sender = new SvkMqOutput(_svk.mqAdrTo(), parameters);
				_receiver = new SvkMqInput(_svk.mqAdrFrom(), parameters);
			}
			else
			{
				_sender = new SvkHttpOutput(_svk.httpAdrTo(), parameters);
				_receiver = _svk.ReceiptByPiece
					? (IMessageReceiver)new BufferedSvkHttpInput(_svk.httpAdrFrom(), parameters)
					: new SvkHttpInput(_svk.httpAdrFrom(), parameters);
			}
		}

		/// <summary>Starts an exchange for every section of Cfg\beltatra.cfg that has svk- keys.</summary>
		public static void StartConfigured()
		{
			var data = CfgData.Load(Path.Combine(Directories.Common.Cfg, "beltatra.cfg"));
			foreach (string section in data.Sections.Where(s => data.GetKeys(s).Any(k => k.StartsWith(SvkConfig.subSectionPrefix, StringComparison.OrdinalIgnoreCase))).ToArray())
			{
				var gate = new ExchangeGate(data, section);
				ObvezaLog.Print(LogMsgTypes.Info, section, string.Format(ExchangeResource.exgStarted, gate._sender.UriSource, gate._receiver.UriSource));
				gate._thread = new Thread(gate.run) { IsBackground = true, Name = section };
				gate._thread.Start();
				_started.Add(gate);
			}
		}

		/// <summary>Stops the exchanges after the cycle in progress.</summary>
		public static void StopStarted()
		{
			foreach (var gate in _started)
			{
				gate._stop.Set();
				gate._thread.Join();
				gate._sender.Close();
				gate._receiver.Close();
				ObvezaLog.Print(LogMsgTypes.Info, gate._name, ExchangeResource.exgStopped);
			}
			_started.Clear();
		}

		private void run()
		{
			var interval = TimeSpan.FromSeconds(int.TryParse(_svk.Interval, out int seconds) && seconds > 0 ? seconds : 60);
			do cycle();
			while (!_stop.WaitOne(interval));
		}

		/// <summary>Network login while not connected, the server check, then sending and receiving.</summary>
		private void cycle()
		{
			try
			{
				if (_connected != true && _svk.NetworkAuthenticationParameters.NetAuth)
					NetAuth.Authenticate(_svk.NetworkAuthenticationParameters);
				_receiver.CheckSourceUnsafeAsync().GetAwaiter().GetResult();
				if (_connected != true)
					notify(false, string.Format(ExchangeResource.exgConnected, _receiver.UriSource));
				_connected = true;
				send();
				receive();
			}
			catch (Exception ex)
			{
				if (_connected != false)
					notify(true, string.Format(ExchangeResource.exgFailed, _receiver.UriSource, ex.Message));
				_connected = false;
			}
		}

		/// <summary>
		/// Each ready document (at most SendCountCycle, 0 for all) is tried Attempt times; the send storage gets a
		/// record of the message in state SendComplete or SendError, the input record InputSendingComplete or Error.
		/// </summary>
		private void send()
		{
			if (_sendStopped) return;
			var input = BeltatraStg.GateStorages.Input;
			int count = 0;
			foreach (string id in BeltatraStg.Storages.Input.Find(null))
			{
				input.SelectAttributes(id, out StorageAttributes doc);
				if (!ReadyStates.Contains(doc.State)) continue;
				if (_stop.WaitOne(0) || (_svk.SendCountCycle > 0 && count++ >= _svk.SendCountCycle)) return;
				input.SelectData(id, out byte[] data);
				ASendResult result = null;
				for (int i = 0; i < Math.Max(1, _svk.Attempt) && result?.Processed != true; i++)
					result = _sender.Put(new OutcomingMessage { Format = _svk.FormatMarker, Filename = doc.FileName, Data = data });
				var message = new StorageAttributes
				{
					EDNo = doc.EDNo, EDDate = doc.EDDate, EDAuthor = doc.EDAuthor, DocType = doc.DocType, FileName = doc.FileName,
					MessageId = result.Id, State = result.Processed ? DocState.SendComplete : DocState.SendError
				};
				message[StorageAttribute.SendTime] = DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture);
				if (!result.Processed) message[StorageAttribute.Reason] = result.Msg;
				BeltatraStg.Storages.Send.Insert(data, message);
				input.UpdateState(id, result.Processed ? DocState.InputSendingComplete : DocState.Error, result.Processed ? result.Id : result.Msg);
				if (result.Processed)
				{
					ObvezaLog.Print(LogMsgTypes.Info, _name, string.Format(ExchangeResource.exgSent, doc.FileName, result.Id, result.getStatistics()));
					continue;
				}
				notify(true, string.Format(ExchangeResource.exgNotSent, doc.FileName, result.Msg));
				if (_svk.StopSendOnError)
				{
					_sendStopped = true;
					ObvezaLog.Print(LogMsgTypes.Warning, _name, ExchangeResource.exgSendStopped);
					return;
				}
			}
		}

		/// <summary>
		/// Every message the server holds goes into the received storage (PacketReceived) and is deleted there;
		/// an ED574 then updates the dictionary and opens its day.
		/// </summary>
		private void receive()
		{
			(_receiver as IBufferedMessageReceiver)?.performAgain();
			string lastId = null;
			SourceItem item;
			// A message that comes again could not be deleted: it waits for the next cycle.
			while (!_stop.WaitOne(0) && (item = _receiver.GetNextItem(out GetMessageDataResult read)) != null && read.DataRead && item.Id != lastId)
			{
				lastId = item.Id;
				DocTypes type = BaseDocInquirer.GetStreamType(new MemoryStream(item.Data));
				var record = new StorageAttributes { MessageId = item.Id, FileName = item.Filename, DocType = type, State = DocState.PacketReceived };
				record[StorageAttribute.ReceiveTime] = DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture);
				string id = BeltatraStg.Storages.Received.Insert(item.Data, record);
				_receiver.Delete(item);
				ObvezaLog.Print(LogMsgTypes.Info, _name, string.Format(ExchangeResource.exgReceived, item.Id, item.Filename, id));
				if (type != DocTypes.ED574) continue;
				var stream = new MemoryStream(item.Data);
				using (var reader = new StreamReader(stream, BaseDocInquirer.GetStreamEncoding(stream)))
					OpenDayUtils.ReceiveEd574((ED574)new EDSerializer().Deserialize(reader));
			}
		}

		/// <summary>
		/// Journal, then per NotificationConfig: bSendOnError / bSendOnConnection choose the events, bMsgOnMail
		/// and bMsgOnScreen the ways (mail to addrErrorTo / addrConnectionTo, the Alerter window).
		/// </summary>
		private void notify(bool error, string text)
		{
			ObvezaLog.Print(error ? LogMsgTypes.Error : LogMsgTypes.Info, _name, text);
			if (!(error ? _ntf.bSendOnError : _ntf.bSendOnConnection)) return;
			string subject = _name + ": " + (error ? ExchangeResource.exgErrorSubject : ExchangeResource.exgConnectionSubject);
			try
			{
				// The window belongs to the UI thread: it is shown through the main form, when there is one.
				Form main = Application.OpenForms.Cast<Form>().FirstOrDefault();
				if (_ntf.bMsgOnScreen && main != null)
					main.BeginInvoke((MethodInvoker)(() => Alerter.scrMsg(subject, text)));
				if (_ntf.bMsgOnMail)
					_mail.Send(_ntf.from, error ? _ntf.addrErrorTo : _ntf.addrConnectionTo, subject, text);
			}
			catch (Exception ex)
			{
				// A notice that cannot be given must not stop the exchange.
				ObvezaLog.Print(LogMsgTypes.Error, _name, ex.Message);
			}
		}
	}
}
