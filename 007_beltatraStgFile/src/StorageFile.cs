/*
 * Keeps each record's data in its own file and its attributes in the index held by _records, with
 * the single lock _lockThis guarding both. Every change is made inside that lock, and its event is
 * raised only after the lock is released. Insert, Update, UpdateAttributes, UpdateState, Delete
 * and Clear throw SequenceError unless Init has run and Done has not run since.
 * CreateShadowedStorage wraps this storage in a ShadowedFileStorage.
 */
using System;
using System.IO;
using cos.Ufebs;

namespace beltatra.Stg.File
{
	/// <summary>
	/// A storage in a folder: the record index in &lt;nick&gt;.rec, saved after every change, and one
	/// &lt;nick&gt;NNNNNNNN.dat data file per record. Changes need Init first.
	/// </summary>
	public class StorageFile : AFileStorage, IUniversalStorage
	{
		/// <summary>
		/// Built with a null dispatcher, so OnChanged and OnInserted handlers run at once, on the
		/// thread that made the change.
		/// </summary>
		protected readonly FileStorageEvents _events = new FileStorageEvents(null);
		private bool _inited;

		public StorageFile(StorageDescription sd) : base(sd)
		{
		}

		public StorageFile(string nickName) : this(StorageDescription.Find(nickName))
		{
		}

		StorageDescription IUniversalStorage.Description => Description;

		public int Count
		{
			get { lock (_lockThis) return _records.Count; }
		}

		public bool IsInited => _inited;

		public event EventHandler<NotifyEventArgs> OnChanged
		{
			add { _events.OnChanged += value; }
			remove { _events.OnChanged -= value; }
		}

		public event Action OnInserted
		{
			add { _events.OnInserted += value; }
			remove { _events.OnInserted -= value; }
		}

		public void BeginUpdate()
		{
			_events.BeginUpdate();
		}

		public void EndUpdate()
		{
			_events.EndUpdate();
		}

		public StorageAttributes CreateAttributes()
		{
			return new StorageAttributes(Description);
		}

		public void Init()
		{
			lock (_lockThis)
			{
				// The folder is created before the index is loaded; creating a folder that already
				// exists does nothing.
				System.IO.Directory.CreateDirectory(Directory);
				_records.Load(GetTableFileName(), true);
				_inited = true;
			}
		}

		/// <summary>   The index is already saved after each change, so stopping only closes the storage. </summary>
		public void Done()
		{
			lock (_lockThis) _inited = false;
		}

		protected void CheckInit()
		{
			// Callers run this inside _lockThis, so Done cannot clear the flag halfway through a
			// change.
			if (!_inited) throw new StorageException(StorageException.ErrorCode.SequenceError);
		}

		protected void CreateIndex(StorageAttribute attribute)
		{
			_records.CreateIndex((int)attribute);
		}

		protected void WriteData(string recordId, Stream data)
		{
			// File.Create overwrites an existing data file; the stream is copied from its current
			// position.
			using (var file = System.IO.File.Create(GetDataFileName(recordId))) data.CopyTo(file);
		}

		public string Insert(Stream data, StorageAttributes attributes)
		{
			string recordId;
			// The new id, its data file and its index entry are made under one lock, so two
			// inserts cannot take the same id.
			lock (_lockThis)
			using (_records.Change())
			{
				CheckInit();
				recordId = _records.NewRecordId();
				// Callers often pass a stream they have just written, so it is stored from its start.
				if (data.CanSeek) data.Position = 0;
				WriteData(recordId, data);
				var record = new StorageAttributes(attributes) { RecId = recordId };
				// A timestamp given by the caller is kept; only a missing one is set to the local
				// time.
				if (!record.Contains(StorageAttribute.Timestamp)) record.TimeStamp = DateTime.Now;
				_records.AddRecord(record);
			}
			// Raised outside the lock so that handlers, which run on this thread, never hold
			// _lockThis.
			_events.AddInsertEvent();
			return recordId;
		}

		public string Insert(byte[] data, StorageAttributes attributes)
		{
			using (var stream = new MemoryStream(data)) return Insert(stream, attributes);
		}

		public string Insert(string sourceFilename, StorageAttributes attributes)
		{
			using (var stream = System.IO.File.OpenRead(sourceFilename)) return Insert(stream, attributes);
		}

		public virtual void Update(string recordId, byte[] data, StorageAttributes attributes)
		{
			lock (_lockThis)
			{
				CheckInit();
				// The index entry is changed before the data file is overwritten.
				_records.UpdateRecord(recordId, attributes);
				using (var stream = new MemoryStream(data)) WriteData(recordId, stream);
			}
			_events.AddUpdateEvent(recordId);
		}

		public virtual void UpdateAttributes(string recordId, StorageAttributes attributes)
		{
			lock (_lockThis)
			{
				CheckInit();
				_records.UpdateRecord(recordId, attributes);
			}
			_events.AddUpdateEvent(recordId);
		}

		public virtual bool UpdateState(string recordId, DocState state)
		{
			lock (_lockThis)
			{
				CheckInit();
				// When the index refuses the new state, nothing is raised and false is returned.
				if (!_records.UpdateState(recordId, state, false)) return false;
			}
			_events.AddUpdateEvent(recordId);
			return true;
		}

		public void Delete(string recordId)
		{
			lock (_lockThis)
			{
				CheckInit();
				_records.DeleteRecord(recordId);
				System.IO.File.Delete(GetDataFileName(recordId));
			}
			_events.AddUpdateEvent(recordId);
		}

		public void Clear()
		{
			lock (_lockThis)
			{
				CheckInit();
				// Each data file named by FilterRecords(null) is deleted before the index is
				// emptied.
				foreach (var recordId in _records.FilterRecords(null)) System.IO.File.Delete(GetDataFileName(recordId));
				_records.Clear();
			}
			// A null id marks a change to the whole storage rather than to one record.
			_events.AddUpdateEvent(null);
		}

		public string GetDataFilename(string recordId)
		{
			lock (_lockThis)
			{
				// Unlike the changing methods, this needs no Init; an id missing from the index
				// throws NoRec.
				if (!_records.DoesExist(recordId)) throw new StorageException(StorageException.ErrorCode.NoRec);
				return GetDataFileName(recordId);
			}
		}

		/// <summary>   Resetting belonged to the object-database storages; a file storage does not support it. </summary>
		public void ResetStorage()
		{
			throw new StorageException(StorageException.ErrorCode.Unsupported);
		}

		internal virtual IUniversalStorage CreateShadowedStorage()
		{
			return new ShadowedFileStorage(this);
		}
	}
}
