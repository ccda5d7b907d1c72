using System;
using System.Threading.Tasks;
using obveza.Logs;

namespace beltatra.Stg.File
{
	/// <summary>
	/// Runs tasks one after another in the order given, off the caller's thread. Tasks given before
	/// Start wait for it; Done waits until all given tasks have run. A failed task is logged.
	/// </summary>
	public class ShadowStorageTaskBroker
	{
		private readonly object _lock = new object();
		private readonly TaskCompletionSource<bool> _started = new TaskCompletionSource<bool>();
		private readonly string _name;
		private Task _last;

		public ShadowStorageTaskBroker(string name = "ShadowStorage")
		{
			_name = name;
			_last = _started.Task;
		}

		public void Start()
		{
			_started.TrySetResult(true);
		}

		public void DoChangingTask(Task task)
		{
			lock (_lock) _last = _last.ContinueWith(previous => Run(task), TaskScheduler.Default);
		}

		private void Run(Task task)
		{
			task.RunSynchronously(TaskScheduler.Default);
			if (task.IsFaulted) ObvezaLog.Print(LogMsgTypes.Error, _name, task.Exception.GetBaseException().Message);
		}

		public void Done()
		{
			Task last;
			lock (_lock) last = _last;
			if (_started.Task.IsCompleted) last.Wait();
		}
	}

	/// <summary>
	/// Delivers a shadowed storage's events to its subscribers in order on a background queue, so
	/// that storage threads never wait for a handler.
	/// </summary>
	public class ShadowStorageEventBroker
	{
		private readonly ShadowStorageTaskBroker _queue;

		public FileStorageEvents Events { get; }

		public ShadowStorageEventBroker(string nickName)
		{
			_queue = new ShadowStorageTaskBroker(nickName);
			Events = new FileStorageEvents(raise => _queue.DoChangingTask(new Task(raise)));
		}

		public void Start()
		{
			_queue.Start();
		}

		public void Done()
		{
			_queue.Done();
		}
	}

	/// <summary>
	/// StorageEvents with the delegate types of the current storage interfaces. The dispatcher runs
	/// each raise (null: at once, on the caller's thread).
	/// </summary>
	public class FileStorageEvents : StorageEvents
	{
		private readonly Action<Action> _dispatch;

		public new event EventHandler<NotifyEventArgs> OnChanged;
		public new event Action OnInserted;

		public FileStorageEvents(Action<Action> dispatch)
		{
			_dispatch = dispatch ?? (raise => raise());
		}

		protected override void RaiseChanged(NotifyEventArgs eventArgs)
		{
			EventHandler<NotifyEventArgs> handler = OnChanged;
			if (handler != null) _dispatch(() => handler(this, eventArgs));
		}

		protected override void RaiseInserted()
		{
			Action handler = OnInserted;
			if (handler != null) _dispatch(handler);
		}
	}
}
