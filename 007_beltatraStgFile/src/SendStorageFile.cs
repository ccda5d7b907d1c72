/*
 * Outgoing storage that keeps in-memory key lists of records in the SendComplete and SendError
 * states and adds indexed lookup by message id and application message id. The lists are seeded
 * and pruned from the add and delete events of _records and adjusted by each update path after the
 * base write succeeds. Each list has its own lock, separate from _lockThis, so FindTransmitted and
 * FindSendErrors return snapshots without waiting on storage work.
 */
using cos.Ufebs;
using System;
using System.Collections.Generic;
using System.IO;

namespace beltatra.Stg.File
{
	public class SendStorageFile : StorageFile,
		ISendStorageAdapterForGates
	{
		private readonly object _transmittedKeysLock = new object();
		private readonly object _sendErrorKeysLock = new object();
		private readonly List<string> _transmittedKeys = new List<string>();
		private readonly List<string> _sendErrorKeys = new List<string>();

		public SendStorageFile(StorageDescription sd) : base(sd)
		{
			_records.OnAddRecord += OnAddRecord;
			_records.OnDeleteRecord += OnDeleteRecord;

			// Both indexes are created here so the ByMessageId and ByAppMessageId lookups below
			// have something to search.
			CreateIndex(StorageAttribute.MessageId);
			CreateIndex(StorageAttribute.AppMessageId);
		}

		protected void OnAddRecord(StorageAttributes insertedRecordAttributes)
		{
			var state = insertedRecordAttributes.State;
			string recId = insertedRecordAttributes.RecId;

			if (state == DocState.SendComplete)
				lock (_transmittedKeysLock)
				{
					_transmittedKeys.Add(recId);
				}

			if (state == DocState.SendError)
				lock (_sendErrorKeysLock)
				{
					_sendErrorKeys.Add(recId);
				}
		}

		protected void OnDeleteRecord(StorageAttributes deletedRecordAttributes)
		{
			string recId = deletedRecordAttributes.RecId;
			RemoveFromTransmitted(recId);
			RemoveFromSendErrors(recId);
		}

		public string[] FindTransmitted()
		{
			string[] keys;
			lock (_transmittedKeysLock)
			{
				keys = _transmittedKeys.ToArray();
			}

			return keys;
		}

		public string[] FindSendErrors()
		{
			string[] keys;
			lock (_sendErrorKeysLock)
			{
				keys = _sendErrorKeys.ToArray();
			}

			return keys;
		}

		/// <summary>
		/// Only updates carrying a State attribute touch the lists.
		/// </summary>
		public override void Update(string recordId, byte[] data, StorageAttributes attributes)
		{
			base.Update(recordId, data, attributes);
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

		/// <summary>
		/// Builds a probe holding only MessageId, collects the matching keys from the index and
		/// returns a fresh attribute copy for each; no match gives an empty list.
		/// </summary>
		public List<StorageAttributes> SelectByMessageId(string messageId)
		{
			lock (_lockThis)
			{
				CheckInit();

				StorageAttributes sa = new StorageAttributes();
				sa.MessageId = messageId;
				List<StorageAttributes> res = new List<StorageAttributes>();
				foreach (var key in _records.FindByIndex((int) StorageIndex.ByMessageId, sa))
					res.Add(selectAttributes(key));
				return res;
			}
		}

		public List<StorageAttributes> SelectByAppMessageId(string appMessageId)
		{
			lock (_lockThis)
			{
				CheckInit();

				StorageAttributes sa = new StorageAttributes();
				sa.AppMessageId = appMessageId;
				List<StorageAttributes> res = new List<StorageAttributes>();
				foreach (var key in _records.FindByIndex((int) StorageIndex.ByAppMessageId, sa))
					res.Add(selectAttributes(key));
				return res;
			}
		}

		internal override IUniversalStorage CreateShadowedStorage()
		{
			return new ShadowedSendStorage(this);
		}

		#region register state updating

		/// <summary>
		/// SendError adds the key to the error list; any other state removes it. Every state
		/// change, SendComplete included, removes the key from the transmitted list, so that list
		/// only gains keys when a record is added already in SendComplete.
		/// </summary>
		private void RegisterStateUpdating(string recordId, DocState state)
		{
			if (state == DocState.SendError)
			{
				lock (_sendErrorKeysLock)
				{
					if (!_sendErrorKeys.Contains(recordId)) _sendErrorKeys.Add(recordId);
				}
			}
			else
			{
				RemoveFromSendErrors(recordId);
			}

			RemoveFromTransmitted(recordId);
		}

		private void RemoveFromSendErrors(string recordId)
		{
			lock (_sendErrorKeysLock)
			{
				if (_sendErrorKeys.Contains(recordId)) _sendErrorKeys.Remove(recordId);
			}
		}

		private void RemoveFromTransmitted(string recordId)
		{
			lock (_transmittedKeysLock)
			{
				if (_transmittedKeys.Contains(recordId)) _transmittedKeys.Remove(recordId);
			}
		}

		#endregion
	}
}
