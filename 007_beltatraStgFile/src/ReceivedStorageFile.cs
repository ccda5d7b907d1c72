/*
 * Received-packet storage that keeps two in-memory key lists: records added in the PacketReceived
 * state and records in the PacketDecoded state. Add and delete events from _records seed and prune
 * the lists, and each update path calls RegisterStateUpdating after the base write. Each list has
 * its own lock, so FindReceived and FindDecoded hand out snapshot arrays without taking _lockThis.
 */
using cos.Ufebs;
using System;
using System.Collections.Generic;
using System.IO;

namespace beltatra.Stg.File
{
	public class ReceivedStorageFile : StorageFile,
		IReceivedStorageAdapterForGates
	{
		private readonly object _receivedKeysLock = new object();
		private readonly object _decodedKeysLock = new object();
		private readonly List<string> _receivedKeys = new List<string>();
		private readonly List<string> _decodedKeys = new List<string>();

		public ReceivedStorageFile(StorageDescription sd) : base(sd)
		{
			_records.OnAddRecord += OnAddRecord;
			_records.OnDeleteRecord += OnDeleteRecord;
		}

		protected void OnAddRecord(StorageAttributes insertedRecordAttributes)
		{
			DocState docState = insertedRecordAttributes.State;
			string recId = insertedRecordAttributes.RecId;

			if (docState == DocState.PacketReceived)
				lock (_receivedKeysLock)
				{
					_receivedKeys.Add(recId);
				}

			if (docState == DocState.PacketDecoded)
				lock (_decodedKeysLock)
				{
					_decodedKeys.Add(recId);
				}
		}

		protected void OnDeleteRecord(StorageAttributes deletedRecordAttributes)
		{
			string recId = deletedRecordAttributes.RecId;
			RemoveFromReceived(recId);
			RemoveFromDecoded(recId);
		}

		/// <summary>
		/// Writes the attributes first, then streams the source file into the record's data under
		/// the same lock, and only then queues the update event, so the event follows both writes.
		/// The list update runs after the lock is released and only when the attributes carry a
		/// State.
		/// </summary>
		public void Update(string recordId, string filename, StorageAttributes attributes)
		{
			lock (_lockThis)
			{
				CheckInit();

				_records.UpdateRecord(recordId, attributes);
				using (var data = System.IO.File.OpenRead(filename))
				{
					WriteData(recordId, data);
				}

				//Вызываем событие, данные отрефрешены, а атрибуты - послезаписаны
				_events.AddUpdateEvent(recordId);
			}

			if (attributes.Contains(StorageAttribute.State)) RegisterStateUpdating(recordId, attributes.State);
		}

		public override void UpdateAttributes(string recordId, StorageAttributes attributes)
		{
			base.UpdateAttributes(recordId, attributes);
			if (attributes.Contains(StorageAttribute.State)) RegisterStateUpdating(recordId, attributes.State);
		}

		public override bool UpdateState(string recordId, DocState state)
		{
			bool ok = base.UpdateState(recordId, state);
			if (!ok) return false;

			RegisterStateUpdating(recordId, state);
			return true;
		}

		public string[] FindReceived()
		{
			string[] keys;
			lock (_receivedKeysLock)
			{
				keys = _receivedKeys.ToArray();
			}

			return keys;
		}

		public string[] FindDecoded()
		{
			string[] keys;
			lock (_decodedKeysLock)
			{
				keys = _decodedKeys.ToArray();
			}

			return keys;
		}

		internal override IUniversalStorage CreateShadowedStorage()
		{
			return new ShadowedReceiveStorage(this);
		}

		#region register state updating

		/// <summary>
		/// A decoded state adds the key to the decoded list and removes it from the received list;
		/// every other state, PacketReceived included, removes it from both, so the received list
		/// only gains keys when a record is added. Example: a record added as PacketReceived and
		/// then updated to PacketDecoded moves from the received list to the decoded list.
		/// </summary>
		private void RegisterStateUpdating(string recordId, DocState state)
		{
			if (state == DocState.PacketDecoded)
			{
				SetDecodedState(recordId);
			}
			else
			{
				RemoveFromDecoded(recordId);
				RemoveFromReceived(recordId);
			}
		}

		private void SetDecodedState(string recordId)
		{
			lock (_decodedKeysLock)
			{
				if (!_decodedKeys.Contains(recordId)) _decodedKeys.Add(recordId);
			}

			RemoveFromReceived(recordId);
		}

		private void RemoveFromDecoded(string recordId)
		{
			lock (_decodedKeysLock)
			{
				if (_decodedKeys.Contains(recordId)) _decodedKeys.Remove(recordId);
			}
		}

		private void RemoveFromReceived(string recordId)
		{
			lock (_receivedKeysLock)
			{
				if (_receivedKeys.Contains(recordId)) _receivedKeys.Remove(recordId);
			}
		}

		#endregion
	}
}
