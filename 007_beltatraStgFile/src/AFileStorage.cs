using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using cfg = beltatra.Cfg.ConfigMappers.beltatraCfg;
using Fs = beltatra.Stg.File.DataFile;

namespace beltatra.Stg.File
{
	/// <summary>   Implements file storage. </summary>
	public class AFileStorage
	{
		/// <summary>   Записи хранилища в памяти. </summary>
		protected readonly MemoryStorage _records;

		/// <summary>   Читатель файлов с данными. </summary>
		protected readonly beltatra.Stg.File.DataFile.DataReader _dataReader;

		/// <summary>   Возвращает описатель хранилища. </summary>
		internal StorageDescription Description { get; }

		/// <summary>   Возвращает имена колонок. </summary>
		public IEnumerable<string> ColumnNames
		{
			// Column names are yielded in the order of the descriptor's column descriptions.
			get { return Description.ColumnDescriptions.Select(i => i.Name); }
		}

		/// <summary>   Возвращает путь к каталогу, в котором расположено хранилище. </summary>
		public string Directory
		{
			get { return Description.Directory; }
		}

		/// <summary>   Returns the name. </summary>
		public string Name
		{
			// Only the exact value "ru" picks DefaultName; any other language value, including
			// null, gives EnglishName.
			get { return cfg.Language == "ru" ? Description.DefaultName : Description.EnglishName; }
		}

		/// <summary>   Возвращает пользовательское название. </summary>
		public string NickName
		{
			get { return Description.NickName; }
		}

		/// <summary>   Локализатор для доступа в монопольном режиме. </summary>
		protected readonly object _lockThis = new object();

		/// <summary>   Конструктор. </summary>
		/// <param name="storageDescriptor">    The storage descriptor. </param>
		protected AFileStorage(StorageDescription storageDescriptor)
		{
			// Description must be set first, because Name and the in-memory storage attributes
			// below are both derived from it.
			Description = storageDescriptor;

			_records = new MemoryStorage(new StorageAttributes(Description));
			// The reader is given Name once, here. A later change of cfg.Language does not rename
			// it.
			_dataReader = new beltatra.Stg.File.DataFile.DataReader(Name);
		}

		/// <summary>   Возвращает имя файла таблицы. </summary>
		/// <returns>   Имя файла. </returns>
		protected string GetTableFileName()
		{
			// An empty nickname gives "table.rec". For example, nickname "inp" gives "inp.rec"
			// inside Directory.
			string tableFilename = Path.Combine(Directory,
				((NickName == string.Empty) ? "table" : NickName) + ".rec");

			return tableFilename;
		}

		/// <summary>   Возвращает полное имя файла с данными для записи с заданным идентификатором. </summary>
		/// <param name="recId">    Идентификатор записи. </param>
		/// <returns>    Полное имя файла с данными. </returns>
		protected string GetDataFileName(string recId)
		{
			// The id is left-padded with zeros to 8 characters: nickname "inp" and id "42" give
			// "inp00000042.dat". Longer ids are kept whole, not cut. An empty nickname gives
			// "00000042.dat".
			string partialDataFilename = NickName + recId.PadLeft(8, '0') + ".dat";
			string fullDataFilename = Path.Combine(Directory, partialDataFilename);
			return fullDataFilename;
		}

		/// <summary>   Получить даты выгрузки ED. </summary>
		/// <returns>   Набор дат выгрузки ED. </returns>
		public string[] GetEdDates()
		{
			// Every read of _records is done under _lockThis, so callers never see the index
			// half-changed.
			lock (_lockThis)
			{
				return _records.GetEdDates();
			}
		}

		/// <summary>   Получить даты выгрузки ED меньше указанной даты. </summary>
		/// <param name="beforeDate">	Правая граница в виде текущей даты минус указанное количество
		/// 							дней. </param>
		/// <returns>   Набор дат выгрузки ED. </returns>
		public List<string> GetEdDates(DateTime beforeDate)
		{
			lock (_lockThis)
			{
				// The dates are held as strings. Empty ones are skipped. Convert.ToDateTime parses
				// with the current culture and throws FormatException on a value it cannot read,
				// which aborts the whole call.
				string[] allEdDates = _records.GetEdDates();
				List<string> result = new List<string>();
				foreach (string edDate in allEdDates)
				{
					if (string.IsNullOrEmpty(edDate)) continue;
					var edConDate = Convert.ToDateTime(edDate);
					// Only dates strictly earlier than beforeDate are returned. A date equal to
					// beforeDate is left out.
					if (DateTime.Compare(beforeDate, edConDate) > 0) result.Add(edDate);
				}

				return result;
			}
		}

		/// <summary>   Проверяет наличие записи с заданным идентификатором. </summary>
		/// <param name="recordId"> Идентификатор записи. </param>
		/// <returns>   Признак наличия записи. </returns>
		public bool DoesExist(string recordId)
		{
			lock (_lockThis)
				return _records.DoesExist(recordId);
		}

		/// <summary>   Выборка идентификаторов записей с заданным атрибутом в соответствии с критерием
		/// 			поиска. </summary>
		/// <param name="attributes">   Заполненный критерий поиска. Незаполненные теги(-ок) будет(-ут)
		/// 							пропущен(-ы). </param>
		/// <returns>   массив идентификаторов записей, удовлетворяющих критерию поиска. </returns>
		public string[] Find(FilterAttributes attributes)
		{
			lock (_lockThis)
				return _records.FilterRecords(attributes);
		}

		/// <summary>   Возвращает атрибуты записи с заданным идентификатором. </summary>
		/// <param name="recordId">             Идентификатор записи. </param>
		/// <param name="recordAttributes">     [out] атрибуты найденной записи. </param>
		public void SelectAttributes(string recordId,
			out StorageAttributes recordAttributes)
		{
			lock (_lockThis)
				recordAttributes = selectAttributes(recordId);
		}

		/// <summary>   Возвращает атрибуты записи с заданным идентификатором. </summary>
		/// <param name="key">  Идентификатор записи. </param>
		/// <returns>   атрибуты найденной записи. </returns>
		protected StorageAttributes selectAttributes(string key)
		{
			// Callers get a new StorageAttributes instance built from the indexed record.
			return new StorageAttributes(_records.FindRecordAttributes(key));
		}

		/// <summary>   Возвращает атрибуты и данные записи с заданным идентификатором. </summary>
		/// <param name="recordId">         Идентификатор записи. </param>
		/// <param name="data">             [out] найденные данные. </param>
		/// <param name="recordAttributes"> [out] атрибуты найденной записи. </param>
		/// <returns>   true, если данные записи прочитаны, иначе false. </returns>
		public bool Select(string recordId, out byte[] data, out StorageAttributes recordAttributes)
		{
			lock (_lockThis)
			{
				// The attributes are looked up before the file is read, and they are returned
				// whether or not the read succeeds. A false result still carries the record's
				// attributes.
				StorageAttributes recAttrb = _records.FindRecordAttributes(recordId);
				string datafilename = GetDataFileName(recordId);

				// This method does not check that the record exists. Only the reader's result
				// decides true or false.
				if (_dataReader.Read(datafilename, out data))
				{
					recordAttributes = new StorageAttributes(recAttrb);
					return true;
				}

				recordAttributes = new StorageAttributes(recAttrb);
				return false;
			}
		}

		/// <summary>   Возвращает содержимое записи с заданным идентификатором. </summary>
		/// <param name="recordId">     Идентификатор записи. </param>
		/// <param name="data">         [out] найденные данные. </param>
		/// <returns>   true, если содержимое записи найдено, иначе false. </returns>
		public bool SelectData(string recordId, out byte[] data)
		{
			lock (_lockThis)
			{
				// For an unknown id this throws NoRec instead of returning false. False only means
				// the data file could not be read.
				if (!_records.DoesExist(recordId))
					throw new StorageException(beltatra.Stg.StorageException.ErrorCode.NoRec);

				string fileName = GetDataFileName(recordId);
				return _dataReader.Read(fileName, out data);
			}
		}

		/// <summary>   Возвращает копию файла с содержимым записи с заданным идентификатором. </summary>
		/// <param name="recordId">             Идентификатор записи. </param>
		/// <param name="destinationFileName">  Имя файла-копии с содержимым записи. </param>
		public void SelectFile(string recordId, string destinationFileName)
		{
			lock (_lockThis)
			{
				// An unknown id throws NoRec before any file is touched, so no destination file is
				// created for it.
				if (!_records.DoesExist(recordId))
					throw new StorageException(beltatra.Stg.StorageException.ErrorCode.NoRec);

				string fileName = GetDataFileName(recordId);
				_dataReader.Copy(fileName, destinationFileName);
			}
		}
	}
}
