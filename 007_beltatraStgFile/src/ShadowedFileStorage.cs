/*
 * Pairs a file storage with an in-memory shadow copy and a gate adapter. Writes go synchronously
 * to the file storage and are then queued on the task broker as the same change for the shadow,
 * while the wrapper's own reads (DoesExist, Find, Select and the rest) answer from the shadow; the
 * gate adapter instead reads straight from the file storage. Events offered to subscribers come
 * from the shadow event broker. Init has to run before any read, since the shadow storage is only
 * created there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using cos.Ufebs;

namespace beltatra.Stg.File
{
	/// <summary>
	/// Gate-side view of a shadowed storage: reads go past the shadow to the file storage through
	/// Storage, so a gate sees its own write at once even while the shadow task is still queued,
	/// and inserts and updates go through the wrapper so the shadow receives them too.
	/// </summary>
	public class FileStorageAdapterForGates : IStorageAdapterForGates
	{
		private readonly ShadowedFileStorage _shadowedStorage;

		public StorageAttributes CreateAttributes()
		{
			return _shadowedStorage.CreateAttributes();
		}

		public FileStorageAdapterForGates(ShadowedFileStorage shadowedStorage)
		{
			_shadowedStorage = shadowedStorage;
		}

		public bool Select(string recordId, out byte[] data, out StorageAttributes recordAttributes)
		{
			return _shadowedStorage.Storage.Select(recordId, out data, out recordAttributes);
		}

		public void SelectAttributes(string recordId, out StorageAttributes recordAttributes)
		{
			_shadowedStorage.Storage.SelectAttributes(recordId, out recordAttributes);
		}

		public bool SelectData(string recordId, out byte[] data)
		{
			return _shadowedStorage.Storage.SelectData(recordId, out data);
		}

		public void SelectFile(string recordId, string destinationFileName)
		{
			_shadowedStorage.Storage.SelectFile(recordId, destinationFileName);
		}

		public string Insert(Stream data, StorageAttributes attributes)
		{
			return _shadowedStorage.Insert(data, attributes);
		}

		public string Insert(byte[] data, StorageAttributes attributes)
		{
			return _shadowedStorage.Insert(data, attributes);
		}

		public string Insert(string sourceFilename, StorageAttributes attributes)
		{
			return _shadowedStorage.Insert(sourceFilename, attributes);
		}

		public void UpdateAttributes(string recordId, StorageAttributes attributes)
		{
			_shadowedStorage.UpdateAttributes(recordId, attributes);
		}

		public bool UpdateState(string recordId, DocState state)
		{
			return _shadowedStorage.UpdateState(recordId, state);
		}

		public virtual string GetDataFilename(string recordId)
		{
			return _shadowedStorage.GetDataFilename(recordId);
		}
	}

	public class ShadowedFileStorage :
		IUniversalStorage
	{
		private readonly StorageFile _storage;
		internal IStorageForGui Storage => _storage;
		/// <summary>
		/// Null until Init calls CreateShadowStorage; subclasses choose the instance there.
		/// </summary>
		protected ShadowStorage _shadowStorage;
		protected readonly ShadowStorageTaskBroker _shadowStorageTaskBroker;
		protected readonly ShadowStorageEventBroker _shadowStorageEventBroker;
		private bool _inited;

		/// <summary>
		/// Only builds the brokers; neither is started and no shadow exists until Init.
		/// </summary>
		public ShadowedFileStorage(StorageFile storage)
		{
			_shadowStorageEventBroker = new ShadowStorageEventBroker(storage.NickName);
			_shadowStorageTaskBroker = new ShadowStorageTaskBroker();
			_storage = storage;
		}

		#region IStorage	

		public string Name => _storage.Name;
		public int Count => _storage.Count;
		public StorageDescription Description => _storage.Description;
		public IEnumerable<string> ColumnNames => _storage.ColumnNames;

		public bool IsInited => _inited;

		public string NickName => _storage.NickName;

		#endregion

		#region IStorageForGui

		/// <summary>
		/// Handlers attach to the shadow event broker, the same one handed to the shadow storage.
		/// </summary>
		public event EventHandler<NotifyEventArgs> OnChanged
		{
			add { _shadowStorageEventBroker.Events.OnChanged += value; }
			remove { _shadowStorageEventBroker.Events.OnChanged -= value; }
		}

		public event Action OnInserted
		{
			add { _shadowStorageEventBroker.Events.OnInserted += value; }
			remove { _shadowStorageEventBroker.Events.OnInserted -= value; }
		}


		/// <summary>
		/// Forwards to the shadow event broker that also carries OnChanged and OnInserted.
		/// </summary>
		public void BeginUpdate()
		{
			_shadowStorageEventBroker.Events.BeginUpdate();
		}

		public void EndUpdate()
		{
			_shadowStorageEventBroker.Events.EndUpdate();
		}

		#endregion

		#region IStorageAdapterForGates

		public StorageAttributes CreateAttributes()
		{
			return _storage.CreateAttributes();
		}

		#endregion

		#region IUniversalStorage

		/// <summary>
		/// Order matters: the shadow is created first, the file storage is initialised if still
		/// needed, then the shadow is initialised, and only then do the brokers start, so no queued
		/// change or event runs before both stores are ready. A second call returns at once.
		/// </summary>
		public void Init()
		{
			if (_inited) return;
			CreateShadowStorage();
			if (!_storage.IsInited) _storage.Init();
			_shadowStorage.Init();

			_shadowStorageTaskBroker.Start();
			_shadowStorageEventBroker.Start();

			_inited = true;
		}

		/// <summary>
		/// Overridable so subclasses can install a specialised shadow; it runs from Init, after all
		/// constructors have finished.
		/// </summary>
		protected virtual void CreateShadowStorage()
		{
			_shadowStorage = new ShadowStorage(_storage.Description, _shadowStorageEventBroker);
		}

		/// <summary>
		/// Stops the file storage first, then the event and task brokers.
		/// </summary>
		public void Done()
		{
			_storage.Done();

			_shadowStorageEventBroker.Done();
			_shadowStorageTaskBroker.Done();
		}

		public void ResetStorage()
		{
			throw new System.NotImplementedException();
		}

		public void Clear()
		{
			throw new System.NotImplementedException();
		}


		public bool DoesExist(string recordId)
		{
			return _shadowStorage.DoesExist(recordId);
		}

		public string[] Find(FilterAttributes attributes)
		{
			return _shadowStorage.Find(attributes);
		}

		public string[] GetEdDates()
		{
			return _shadowStorage.GetEdDates();
		}

		public List<string> GetEdDates(System.DateTime date)
		{
			return _shadowStorage.GetEdDates(date);
		}

		/// <summary>
		/// Reads come from the shadow copy, so a change still waiting in the task broker may not be
		/// visible yet.
		/// </summary>
		public bool Select(string recordId, out byte[] data, out StorageAttributes recordAttributes)
		{
			StorageAttributes myAttrs;
			byte[] data1;
			bool res = _shadowStorage.Select(recordId, out data1, out myAttrs);

			recordAttributes = myAttrs;
			data = data1;

			return res;
		}

		public void SelectAttributes(string recordId, out StorageAttributes recordAttributes)
		{
			StorageAttributes myAttrs;
			_shadowStorage.SelectAttributes(recordId, out myAttrs);

			recordAttributes = myAttrs;
		}

		public bool SelectData(string recordId, out byte[] data)
		{
			byte[] data1;
			bool res = _shadowStorage.SelectData(recordId, out data1);

			data = data1;
			return res;
		}

		public void SelectFile(string recordId, string destinationFileName)
		{
			_shadowStorage.SelectFile(recordId, destinationFileName);
		}

		public string Insert(Stream data, StorageAttributes attributes)
		{
			string recID = _storage.Insert(data, attributes);
			insertToShadow(recID);
			return recID;
		}

		public string Insert(byte[] data, StorageAttributes attributes)
		{
			string recID = _storage.Insert(data, attributes);
			insertToShadow(recID);
			return recID;
		}

		public string Insert(string sourceFilename, StorageAttributes attributes)
		{
			string recID = _storage.Insert(sourceFilename, attributes);

			insertToShadow(recID);

			return recID;
		}

		/// <summary>
		/// The attributes are read from the file storage right away, on the caller's thread, and
		/// captured in the task; the shadow insert itself runs later on the task broker.
		/// </summary>
		private void insertToShadow(string recordId)
		{
			_storage.SelectAttributes(recordId, out StorageAttributes recordAttributes);
			_shadowStorageTaskBroker.DoChangingTask(new Task(() => { _shadowStorage.Insert(recordAttributes); }));
		}


		/// <summary>
		/// The file gets both data and attributes; only the attributes are replayed on the shadow.
		/// </summary>
		public void Update(string recordId, byte[] data, StorageAttributes attributes)
		{
			_storage.Update(recordId, data, attributes);

			_shadowStorageTaskBroker.DoChangingTask(new Task(() => { _shadowStorage.UpdateAttributes(recordId, attributes); }));
		}

		public void UpdateAttributes(string recordId, StorageAttributes attributes)
		{
			_storage.UpdateAttributes(recordId, attributes);

			_shadowStorageTaskBroker.DoChangingTask(new Task(() => { _shadowStorage.UpdateAttributes(recordId, attributes); }));
		}

		/// <summary>
		/// When the file storage rejects the change, nothing is queued and false is returned, so
		/// the shadow never gets a state the file lacks.
		/// </summary>
		public bool UpdateState(string recordId, DocState state)
		{
			bool ok = _storage.UpdateState(recordId, state);
			if (!ok) return ok;

			_shadowStorageTaskBroker.DoChangingTask(new Task(() => { _shadowStorage.UpdateState(recordId, state); }));
			return ok;
		}

		/// <summary>
		/// The file record is deleted first; the shadow delete follows from the task queue.
		/// </summary>
		public void Delete(string recordId)
		{
			_storage.Delete(recordId);

			_shadowStorageTaskBroker.DoChangingTask(new Task(() => { _shadowStorage.Delete(recordId); }));
		}

		public virtual string GetDataFilename(string recordId)
		{
			return _storage.GetDataFilename(recordId);
		}

		#endregion

		internal virtual IStorageAdapterForGates CreateStorageForGates()
		{
			return new FileStorageAdapterForGates(this);
		}
	}
}
