/*
 * Adds lookup by the ED author, date and number triple to the file storage, and makes this storage
 * wrap itself in an ED-aware shadowed storage. Each lookup runs under the storage lock and returns
 * a fresh attribute copy for every matching key; no match gives an empty list.
 */
using cos.Ufebs;
using System.Collections.Generic;
using System.IO;

namespace beltatra.Stg.File
{
	public class EdStorageFile : StorageFile,
		IEdStorageAdapterForGates
	{
		protected EdStorageFile(string nickName) : base(nickName)
		{
		}

		protected EdStorageFile(StorageDescription sd) : base(sd)
		{
		}

		/// <summary>
		/// Выборка атрибутов документов по реквизитам ED:
		/// - автор ED
		/// - дата ED
		/// - номер ED
		/// </summary>
		/// <param name="EDAuthor"></param>
		/// <param name="EDDate"></param>
		/// <param name="EDNo"></param>
		/// <returns>Массив атрибутов</returns>
		public List<StorageAttributes> SelectByEDRefId(string EDAuthor, string EDDate, string EDNo)
		{
			List<StorageAttributes> sa = new List<StorageAttributes>();

			lock (_lockThis)
			{
				CheckInit();

				foreach (var key in findByEdRefId(EDAuthor, EDDate, EDNo))
				{
					sa.Add(selectAttributes(key));
				}

				return sa;
			}
		}

		/// <summary>
		/// Builds a probe with only the three ED fields set and asks the ByEdRefId index for the
		/// matching keys. Both callers shown call it inside _lockThis after CheckInit.
		/// </summary>
		protected string[] findByEdRefId(string EDAuthor, string EDDate, string EDNo)
		{
			StorageAttributes sa = new StorageAttributes();
			sa.EDAuthor = EDAuthor;
			sa.EDDate = EDDate;
			sa.EDNo = EDNo;
			return _records.FindByIndex((int) StorageIndex.ByEdRefId, sa);
		}

		internal override IUniversalStorage CreateShadowedStorage()
		{
			return new ShadowedEdStorage(this);
		}
	}
}
