/*
 * Input-specific shadowed storage and its gate adapter. The adapter answers error, sent and
 * ED-reference queries from the input file storage directly and routes state changes through
 * ShadowedInputStorage, which writes the file storage at once and queues the same change for the
 * InputShadowStorage copy.
 */
using System.Threading.Tasks;
using cos.Ufebs;

namespace beltatra.Stg.File
{
	public class ShadowedInputStorageForGates : EdStorageAdapterForGates,
		IInputStorageAdapterForGates
	{
		protected readonly ShadowedInputStorage _shadowedInputStorage;

		public ShadowedInputStorageForGates(ShadowedInputStorage shadowedStorage) : base(shadowedStorage)
		{
			_shadowedInputStorage = shadowedStorage;
		}

		public string[] FindInputErrors()
		{
			return _shadowedInputStorage.InputStorage.FindInputErrors();
		}

		public string[] FindSent()
		{
			return _shadowedInputStorage.InputStorage.FindSent();
		}

		public bool ExistsEdRefId(string edAuthor, string edDate, string edNo)
		{
			return _shadowedInputStorage.InputStorage.ExistsEdRefId(edAuthor, edDate, edNo);
		}

		public void UpdateState(string recordId, DocState state, string response)
		{
			_shadowedInputStorage.UpdateState(recordId, state, response);
		}

		public void UpdateStateForced(string recordId, DocState state)
		{
			_shadowedInputStorage.UpdateStateForced(recordId, state);
		}
	}

	public class ShadowedInputStorage : ShadowedEdStorage,
		IInputStorageForGui
	{
		private readonly InputStorageFile _inputStorage;
		private readonly InputShadowStorage _inputShadowStorage;
		public IInputStorageAdapterForGates InputStorage => _inputStorage;

		public ShadowedInputStorage(InputStorageFile storage) : base(storage)
		{
			_inputStorage = storage;
			// Built here so it exists before Init; CreateShadowStorage then installs this instance
			// instead of a plain ShadowStorage, and it shares the wrapper's event broker.
			_inputShadowStorage = new InputShadowStorage(storage.Description, _shadowStorageEventBroker);
		}

		protected override void CreateShadowStorage()
		{
			_shadowStorage = _inputShadowStorage;
		}

		/// <summary>
		/// Answers from the shadow copy, which can trail queued changes; the gate adapter asks the
		/// file storage instead.
		/// </summary>
		public bool ExistsEdRefId(string edAuthor, string edDate, string edNo)
		{
			return _inputShadowStorage.ExistsEdRefId(edAuthor, edDate, edNo);
		}


		/// <summary>
		/// File first, then a queued shadow update, in the same order as the base update methods.
		/// </summary>
		public void UpdateState(string recordId, DocState state, string response)
		{
			_inputStorage.UpdateState(recordId, state, response);

			Task task = new Task(() => { _inputShadowStorage.UpdateState(recordId, state, response); });
			_shadowStorageTaskBroker.DoChangingTask(task);
		}

		public void UpdateStateForced(string recordId, DocState state)
		{
			_inputStorage.UpdateStateForced(recordId, state);

			Task task = new Task(() => { _inputShadowStorage.UpdateStateForced(recordId, state); });
			_shadowStorageTaskBroker.DoChangingTask(task);
		}

		internal override IStorageAdapterForGates CreateStorageForGates()
		{
			return new ShadowedInputStorageForGates(this);
		}
	}
}
