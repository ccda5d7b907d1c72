/*
 * Shadow copy of the input storage that answers ED reference lookups from its in-memory index and
 * applies state-plus-response changes, announcing each one through the shared event broker.
 */
using cos.Ufebs;
using System.IO;

namespace beltatra.Stg.File
{
	internal class InputShadowStorage : ShadowStorage
	{
		public InputShadowStorage(StorageDescription sd, ShadowStorageEventBroker eventBroker) : base(sd, eventBroker)
		{
		}

		public bool ExistsEdRefId(string edAuthor, string edDate, string edNo)
		{
			StorageAttributes sa = new StorageAttributes
			{
				EDAuthor = edAuthor, EDDate = edDate, EDNo = edNo
			};

			// True when the index holds at least one record with this author, date and number.
			return _records.FindByIndex((int)StorageIndex.ByEdRefId, sa).Length > 0;
		}

		public void UpdateState(string recordId, DocState state, string response)
		{
			lock (_lockThis)
			{
				_records.UpdateStateAndResponse(recordId, state, response);
				//Вызываем событие, данные отрефрешены, а атрибуты - послезаписаны
				_eventBroker.Events.AddUpdateEvent(recordId);
			}
		}
	}
}
