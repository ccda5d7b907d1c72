/*
 * Input storage that, besides the file records, keeps two in-memory key lists: records in the
 * Error state and records in the InputSendingComplete state. The lists are filled from the add and
 * delete events of _records and kept current by each update path, which calls
 * registerStateUpdating after the base write. Each list has its own lock, separate from _lockThis,
 * so FindInputErrors and FindSent return snapshots without waiting on storage operations.
 */
using cos.Ufebs;
using System;
using System.Collections.Generic;
using System.IO;

namespace beltatra.Stg.File
{
	public class InputStorageFile : EdStorageFile,
		IInputStorageAdapterForGates
	{
		private readonly object _inputErrorsLock = new object();
		private readonly object _inputSentLock = new object();
		private readonly List<string> _inputErrorKeys = new List<string>();
		private readonly List<string> _inputSentKeys = new List<string>();

		/// <summary>
		/// Subscribing here lets the lists follow records inserted into _records and drop keys when
		/// records are deleted.
		/// </summary>
		public InputStorageFile(StorageDescription sd) : base(sd)
		{
			_records.OnAddRecord += OnAddRecord;
			_records.OnDeleteRecord += OnDeleteRecord;
		}

		protected InputStorageFile(string nickName) : base(nickName)
		{
		}

		public virtual bool ExistsEdRefId(string edAuthor, string edDate, string edNo)
		{
			lock (_lockThis)
			{
				CheckInit();

				string[] ids = findByEdRefId(edAuthor, edDate, edNo);
				return ids.Length > 0;
			}
		}

		/// <summary>
		/// Sorts a new record into a list by its initial state; a record in any other state goes
		/// into neither list.
		/// </summary>
		protected void OnAddRecord(StorageAttributes attr)
		{
			if (attr.State == DocState.Error)
				lock (_inputErrorsLock)
				{
					_inputErrorKeys.Add(attr.RecId);
				}

			if (attr.State == DocState.InputSendingComplete)
				lock (_inputSentLock)
				{
					_inputSentKeys.Add(attr.RecId);
				}
		}

		protected void OnDeleteRecord(StorageAttributes attr)
		{
			string key = attr.RecId;

			lock (_inputErrorsLock)
			{
				if (_inputErrorKeys.Contains(key)) _inputErrorKeys.Remove(key);
			}

			lock (_inputSentLock)
			{
				if (_inputSentKeys.Contains(key)) _inputSentKeys.Remove(key);
			}
		}

		public override void Update(string recordId, byte[] data, StorageAttributes attributes)
		{
			base.Update(recordId, data, attributes);
			// Only an update that carries a State attribute moves the key between lists;
			// attribute-only changes leave the lists as they are.
			if (attributes.Contains(StorageAttribute.State)) registerStateUpdating(recordId, attributes.State);
		}

		public override void UpdateAttributes(string recordId, StorageAttributes attributes)
		{
			base.UpdateAttributes(recordId, attributes);
			if (attributes.Contains(StorageAttribute.State)) registerStateUpdating(recordId, attributes.State);
		}

		public void UpdateState(string recordId, DocState state, string response)
		{
			lock (_lockThis)
			{
				CheckInit();

				_records.UpdateStateAndResponse(recordId, state, response);
				registerStateUpdating(recordId, state);

				//Вызываем событие, данные отрефрешены, а атрибуты - послезаписаны
				_events.AddUpdateEvent(recordId);
			}
		}

		public override bool UpdateState(string recordId, DocState state)
		{
			// A rejected update returns before the lists are touched, so they never show a state
			// the storage refused.
			bool ok = base.UpdateState(recordId, state);
			if (!ok) return false;
			registerStateUpdating(recordId, state);
			return true;
		}

		public void UpdateStateForced(string recordId, DocState state)
		{
			lock (_lockThis)
			{
				CheckInit();

				_records.UpdateState(recordId, state, true);
			}

			// The list update runs after _lockThis is released and takes only the list locks.
			registerStateUpdating(recordId, state);
		}

		/// <summary>
		/// Applies one state to both lists: Error adds the key to the error list and drops it from
		/// the sent list, InputSendingComplete does the reverse, and any other state removes it
		/// from both. The Contains checks stop a repeated state update from adding the key twice.
		/// </summary>
		private void registerStateUpdating(string recordId, DocState state)
		{
			if (state == DocState.Error)
			{
				setInputErrorState(recordId);
			}
			else
			{
				removeInputErrorState(recordId);
			}

			if (state == DocState.InputSendingComplete)
			{
				setSentState(recordId);
			}
			else
			{
				removeSentState(recordId);
			}
		}

		private void setInputErrorState(string recordId)
		{
			lock (_inputErrorsLock)
			{
				if (!_inputErrorKeys.Contains(recordId)) _inputErrorKeys.Add(recordId);
			}
		}

		private void removeInputErrorState(string recordId)
		{
			lock (_inputErrorsLock)
			{
				if (_inputErrorKeys.Contains(recordId)) _inputErrorKeys.Remove(recordId);
			}
		}

		/// <summary>
		/// Returns a copy, so callers can iterate while other threads change the list.
		/// </summary>
		public string[] FindInputErrors()
		{
			string[] inps;
			lock (_inputErrorsLock)
			{
				inps = _inputErrorKeys.ToArray();
			}

			return inps;
		}

		private void setSentState(string recordId)
		{
			lock (_inputSentLock)
			{
				if (!_inputSentKeys.Contains(recordId)) _inputSentKeys.Add(recordId);
			}
		}

		private void removeSentState(string recordId)
		{
			lock (_inputSentLock)
			{
				if (_inputSentKeys.Contains(recordId)) _inputSentKeys.Remove(recordId);
			}
		}

		public string[] FindSent()
		{
			string[] sentKeys;
			lock (_inputSentLock)
			{
				sentKeys = _inputSentKeys.ToArray();
			}

			return sentKeys;
		}

		internal override IUniversalStorage CreateShadowedStorage()
		{
			return new ShadowedInputStorage(this);
		}
	}
}
