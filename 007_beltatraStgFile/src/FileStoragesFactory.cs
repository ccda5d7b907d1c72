namespace beltatra.Stg.File
{
	/// <summary>
	/// The file storages for BeltatraStg, which loads this class from the Bin folder: input, send and
	/// received storages by nick name, a plain StorageFile for the others.
	/// </summary>
	public class FileStoragesFactory : IStoragesFactory
	{
		public IUniversalStorage CreateStorage(StorageDescription sd)
		{
			switch (sd.NickName)
			{
				case "inp": return new InputStorageFile(sd);
				case "snd": return new SendStorageFile(sd);
				case "rcv": return new ReceivedStorageFile(sd);
				default: return new StorageFile(sd);
			}
		}

		public IUniversalStorage CreateShadowedStorage(IUniversalStorage storage)
		{
			return ((StorageFile)storage).CreateShadowedStorage();
		}

		public IStorageAdapterForGates CreateStorageForGates(IUniversalStorage storage)
		{
			return ((ShadowedFileStorage)storage).CreateStorageForGates();
		}
	}
}
