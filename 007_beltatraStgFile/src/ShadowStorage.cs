using cos.Ufebs;

namespace beltatra.Stg.File
{
	/// <summary>
	/// The user interface's copy of a storage's index: loaded from the .rec file at Init, then changed
	/// by the shadowed storage's queued tasks. Record data is still read from the data files.
	/// </summary>
	public class ShadowStorage : AFileStorage
	{
		protected readonly ShadowStorageEventBroker _eventBroker;

		public ShadowStorage(StorageDescription sd, ShadowStorageEventBroker eventBroker) : base(sd)
		{
			_eventBroker = eventBroker;
		}

		public void Init()
		{
			lock (_lockThis) _records.Load(GetTableFileName(), false);
		}

		public void Insert(StorageAttributes attributes)
		{
			lock (_lockThis) _records.AddRecord(attributes);
			_eventBroker.Events.AddInsertEvent();
		}

		public void UpdateAttributes(string recordId, StorageAttributes attributes)
		{
			lock (_lockThis) _records.UpdateRecord(recordId, attributes);
			_eventBroker.Events.AddUpdateEvent(recordId);
		}

		public bool UpdateState(string recordId, DocState state)
		{
			lock (_lockThis)
			{
				if (!_records.UpdateState(recordId, state, false)) return false;
			}
			_eventBroker.Events.AddUpdateEvent(recordId);
			return true;
		}

		public void UpdateStateForced(string recordId, DocState state)
		{
			lock (_lockThis) _records.UpdateState(recordId, state, true);
			_eventBroker.Events.AddUpdateEvent(recordId);
		}

		public void Delete(string recordId)
		{
			lock (_lockThis) _records.DeleteRecord(recordId);
			_eventBroker.Events.AddUpdateEvent(recordId);
		}
	}
}
