// Stand-in for Pomelo's EventManager: the queue of callbacks that PomeloClient.Update runs on the game's thread.
using System;
using System.Collections.Concurrent;

namespace Pomelo.DotNetClient
{
	public class EventManager
	{
		private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		private volatile bool closed;

		/// <summary>Queues the action for the next Update; dropped once the client is disposed.</summary>
		public void InvokeCallback(Action action)
		{
			if (!closed) queue.Enqueue(action);
		}

		/// <summary>Runs the actions queued before this call; ones they queue wait for the next call.</summary>
		internal void Run()
		{
			Action action;
			for (int n = queue.Count; n > 0 && !closed && queue.TryDequeue(out action); n--) action();
		}

		internal void Close()
		{
			closed = true;
			while (queue.TryDequeue(out _)) { }
		}
	}
}
