namespace beltatra.Stg.File
{
	/// <summary>   Shadowed send storage; gates keep using the SendStorageFile itself. </summary>
	public class ShadowedSendStorage : ShadowedFileStorage
	{
		internal ShadowedSendStorage(SendStorageFile storage) : base(storage)
		{
		}
	}

	/// <summary>   Shadowed received storage; gates keep using the ReceivedStorageFile itself. </summary>
	public class ShadowedReceiveStorage : ShadowedFileStorage
	{
		internal ShadowedReceiveStorage(ReceivedStorageFile storage) : base(storage)
		{
		}
	}
}
