using System;
using System.IO;
using obveza.Logs;

namespace beltatra.Stg.File.DataFile
{
	/// <summary>   Reads and copies the data files of a storage's records. </summary>
	public class DataReader
	{
		private readonly string _storageName;

		public DataReader(string storageName)
		{
			_storageName = storageName;
		}

		/// <summary>   A file that cannot be read gives false; the cause is logged under the storage's name. </summary>
		public bool Read(string fileName, out byte[] data)
		{
			try
			{
				data = System.IO.File.ReadAllBytes(fileName);
				return true;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				ObvezaLog.Print(LogMsgTypes.Error, _storageName, ex.Message);
				data = null;
				return false;
			}
		}

		public void Copy(string sourceFileName, string destinationFileName)
		{
			System.IO.File.Copy(sourceFileName, destinationFileName, true);
		}
	}
}
