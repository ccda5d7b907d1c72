using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using obveza.Tools;
using cos.Ufebs;

namespace beltatra.Stg.File
{
	/// <summary>
	/// The record index of a storage: the attributes of each record by id, plus lookup indexes.
	/// Loaded from the storage's .rec file; when loaded for writing, every change is saved back to it
	/// as &lt;Records LASTID=".."&gt;&lt;Record RECID=".." EDNO=".." .../&gt;, one upper-case XML attribute per field.
	/// </summary>
	public class MemoryStorage
	{
		private const string ROOT = "Records";
		private const string RECORD = "Record";
		private const string LAST_ID = "LASTID";
		private readonly StorageAttributes _template;
		private readonly Dictionary<string, StorageAttributes> _records = new Dictionary<string, StorageAttributes>();
		private readonly Dictionary<int, Dictionary<string, List<string>>> _indexes = new Dictionary<int, Dictionary<string, List<string>>>();
		private long _lastId;
		private string _tableFileName;
		private (DateTime, long) _seen;

		public event Action<StorageAttributes> OnAddRecord;
		public event Action<StorageAttributes> OnDeleteRecord;

		public MemoryStorage(StorageAttributes template)
		{
			_template = template;
			CreateIndex((int)StorageIndex.ByEdRefId);
		}

		public int Count => _records.Count;

		public void CreateIndex(int index)
		{
			_indexes[index] = new Dictionary<string, List<string>>();
			foreach (var record in _records.Values) AddToIndex(index, record);
		}

		private static string IndexKey(int index, StorageAttributes attributes)
		{
			if (index == (int)StorageIndex.ByEdRefId) return attributes.EDAuthor + "\0" + attributes.EDDate + "\0" + attributes.EDNo;
			return attributes[(StorageAttribute)index];
		}

		private void AddToIndex(int index, StorageAttributes record)
		{
			string key = IndexKey(index, record);
			if (!_indexes[index].TryGetValue(key, out List<string> ids)) _indexes[index][key] = ids = new List<string>();
			ids.Add(record.RecId);
		}

		private void Index(StorageAttributes record)
		{
			foreach (var index in _indexes.Keys) AddToIndex(index, record);
		}

		private void Unindex(StorageAttributes record)
		{
			foreach (var index in _indexes)
				if (index.Value.TryGetValue(IndexKey(index.Key, record), out List<string> ids)) ids.Remove(record.RecId);
		}

		public string[] FindByIndex(int index, StorageAttributes key)
		{
			return _indexes[index].TryGetValue(IndexKey(index, key), out List<string> ids) ? ids.ToArray() : new string[0];
		}

		public bool DoesExist(string recordId)
		{
			return recordId != null && _records.ContainsKey(recordId);
		}

		public StorageAttributes FindRecordAttributes(string recordId)
		{
			if (!DoesExist(recordId)) throw new StorageException(StorageException.ErrorCode.NoRec);
			return _records[recordId];
		}

		public string[] GetEdDates()
		{
			return _records.Values.Select(r => r.EDDate).Distinct().OrderBy(d => d, StringComparer.Ordinal).ToArray();
		}

		/// <summary>   Ids of the records the filter matches; a null filter matches all. </summary>
		public string[] FilterRecords(FilterAttributes filter)
		{
			return _records.Values.Where(r => filter == null || filter.IsMatched(r)).Select(r => r.RecId).ToArray();
		}

		/// <summary>   Ids are never reused: the last one given is kept in the table file. </summary>
		public string NewRecordId()
		{
			using (Change()) return (++_lastId).ToString();
		}

		/// <summary>   Adds the record with its RecId, replacing a record with the same id. </summary>
		public void AddRecord(StorageAttributes attributes)
		{
			using (Change())
			{
				Add(attributes);
				Save();
			}
		}

		private void Add(StorageAttributes attributes)
		{
			StorageAttributes record = new StorageAttributes(_template) { RecId = attributes.RecId };
			Copy(attributes, record);
			if (_records.TryGetValue(record.RecId, out StorageAttributes old)) Unindex(old);
			_records[record.RecId] = record;
			Index(record);
			if (long.TryParse(record.RecId, out long id) && id > _lastId) _lastId = id;
			OnAddRecord?.Invoke(record);
		}

		/// <summary>   Sets the given fields; the record id stays. </summary>
		public void UpdateRecord(string recordId, StorageAttributes attributes)
		{
			using (Change())
			{
				StorageAttributes record = FindRecordAttributes(recordId);
				Unindex(record);
				Copy(attributes, record);
				Index(record);
				Save();
			}
		}

		private static void Copy(StorageAttributes source, StorageAttributes target)
		{
			foreach (var field in source.Fields)
				if (field != StorageAttribute.RecId) target[field] = source[field];
		}

		/// <summary>
		/// Without force a document's state only moves forward in the workflow (the DocState order,
		/// Error last); the result tells whether the state was changed.
		/// </summary>
		public bool UpdateState(string recordId, DocState state, bool force)
		{
			using (Change())
			{
				StorageAttributes record = FindRecordAttributes(recordId);
				if (!force && state <= record.State) return false;
				record.State = state;
				Save();
				return true;
			}
		}

		public void UpdateStateAndResponse(string recordId, DocState state, string response)
		{
			using (Change())
			{
				StorageAttributes record = FindRecordAttributes(recordId);
				record.State = state;
				record[StorageAttribute.Response] = response;
				Save();
			}
		}

		public void DeleteRecord(string recordId)
		{
			using (Change())
			{
				StorageAttributes record = FindRecordAttributes(recordId);
				Unindex(record);
				_records.Remove(recordId);
				OnDeleteRecord?.Invoke(record);
				Save();
			}
		}

		public void Clear()
		{
			using (Change())
			{
				foreach (var record in _records.Values.ToArray())
				{
					_records.Remove(record.RecId);
					OnDeleteRecord?.Invoke(record);
				}
				foreach (var index in _indexes.Values) index.Clear();
				Save();
			}
		}

		/// <summary>
		/// Several processes may share the table file: a change holds its lock, so the others wait, and
		/// starts from the file as the last change left it, read again when another process wrote it.
		/// Null while the index is not saved to a file.
		/// </summary>
		public IDisposable Change()
		{
			if (_tableFileName == null) return null;
			FileLock fileLock = FileLock.Take(_tableFileName + ".lock");
			try
			{
				if (Stamp(_tableFileName) != _seen)
				{
					foreach (var record in _records.Values.ToArray()) OnDeleteRecord?.Invoke(record);
					Load(_tableFileName, true);
				}
			}
			catch (Exception)
			{
				fileLock.Dispose();
				throw;
			}
			return fileLock;
		}

		/// <summary>   Reads the table file (a missing file is an empty storage); with keepSaved later changes are written to it. </summary>
		public void Load(string tableFileName, bool keepSaved)
		{
			_tableFileName = null;
			_records.Clear();
			foreach (var index in _indexes.Values) index.Clear();
			_lastId = 0;
			if (System.IO.File.Exists(tableFileName))
				using (var reader = XmlReader.Create(tableFileName))
					while (reader.Read())
					{
						if (reader.NodeType != XmlNodeType.Element) continue;
						if (reader.LocalName == ROOT) long.TryParse(reader.GetAttribute(LAST_ID), out _lastId);
						if (reader.LocalName != RECORD) continue;
						var record = new StorageAttributes();
						while (reader.MoveToNextAttribute()) record[StorageAttributes.GetAttribute(reader.LocalName)] = reader.Value;
						Add(record);
					}
			if (keepSaved) _tableFileName = tableFileName;
			_seen = Stamp(tableFileName);
		}

		private void Save()
		{
			if (_tableFileName == null) return;
			using (var writer = XmlWriter.Create(_tableFileName, new XmlWriterSettings { Indent = true }))
			{
				writer.WriteStartElement(ROOT);
				writer.WriteAttributeString(LAST_ID, _lastId.ToString());
				foreach (var record in _records.Values)
				{
					writer.WriteStartElement(RECORD);
					foreach (var field in record.Fields) writer.WriteAttributeString(field.ToString().ToUpperInvariant(), record[field]);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			_seen = Stamp(_tableFileName);
		}

		private static (DateTime, long) Stamp(string tableFileName)
		{
			var file = new System.IO.FileInfo(tableFileName);
			return file.Exists ? (file.LastWriteTimeUtc, file.Length) : (DateTime.MinValue, 0);
		}
	}
}
