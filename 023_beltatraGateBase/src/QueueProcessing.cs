using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using obveza.Logs;

namespace beltatra.Gate
{
	/// <summary>Pause between the iterations of a processor: none after work, growing by minStep up to minStep * gravityMultiplier while idle or failing.</summary>
	public class AdaptiveDelay
	{
		private readonly int _minStep;
		private readonly int _maxDelay;
		private int _current;

		public AdaptiveDelay(int minStep, int gravityMultiplier)
		{
			_minStep = minStep;
			_maxDelay = minStep * gravityMultiplier;
		}

		internal void Wait(bool busy, CancellationToken cancellationToken)
		{
			_current = busy ? 0 : Math.Min(_current + _minStep, _maxDelay);
			if (_current > 0) cancellationToken.WaitHandle.WaitOne(_current);
		}
	}

	/// <summary>A stage of a gate: its own task runs processIteration until the gate stops.</summary>
	public abstract class AQueueProcessor
	{
		private readonly AdaptiveDelay _delay;
		private Task _task;
		protected CancellationToken _cancellationToken;

		protected AQueueProcessor(AdaptiveDelay delay)
		{
			_delay = delay;
		}

		/// <summary>One pass over the queue; true when something was done, error when something failed.</summary>
		protected abstract bool processIteration(out bool error);

		protected virtual void process()
		{
			while (!_cancellationToken.IsCancellationRequested)
			{
				bool processed = processIteration(out bool error);
				_delay.Wait(processed && !error, _cancellationToken);
			}
		}

		protected void logException(string gateName, Exception e)
		{
			ObvezaLog.Print(LogMsgTypes.Error, gateName, e.ToString());
		}

		internal void Start(CancellationToken cancellationToken)
		{
			_cancellationToken = cancellationToken;
			_task = Task.Factory.StartNew(process, TaskCreationOptions.LongRunning);
		}

		/// <summary>Waits for the task to end, unless called from it.</summary>
		internal void Stop()
		{
			if (_task != null && _task.Id != Task.CurrentId) _task.Wait();
		}
	}

	/// <summary>Last stage: stores the items at the head of the queue through the gate's storeMessage and takes them out.</summary>
	public class QueueSaver<TQueueItem> : AQueueProcessor
		where TQueueItem : FileRegistratorGate.QueueItem
	{
		private readonly FileRegistratorGate _gate;
		private readonly ConcurrentQueue<TQueueItem> _queue;

		public QueueSaver(FileRegistratorGate gate, ConcurrentQueue<TQueueItem> queue, AdaptiveDelay delay)
			: base(delay)
		{
			_gate = gate;
			_queue = queue;
		}

		protected override bool processIteration(out bool error)
		{
			error = false;
			bool processed = false;
			// Only the head can leave the queue, so items are stored in the order they came.
			while (!_cancellationToken.IsCancellationRequested && _queue.TryPeek(out TQueueItem item) && item.NextProcessor == this)
			{
				if (!_gate.store(item))
				{
					error = true;
					break;
				}
				_queue.TryDequeue(out item);
				processed = true;
			}
			return processed;
		}
	}
}
