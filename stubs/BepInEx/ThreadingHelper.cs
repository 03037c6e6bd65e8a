// Stand-in for BepInEx 5's ThreadingHelper, written from DemigodPanel's callers (ConfigSaver posts retries to the
// game thread, ConfigWatcher hands SynchronizingObject to its FileSystemWatcher): work from other threads waits
// in a queue that runs at the start of every frame (UnityEngine.StandIn.BeforeFrame).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace BepInEx
{
    public sealed class ThreadingHelper : ISynchronizeInvoke
    {
        private readonly object _lock = new();
        private readonly Queue<Action> _queue = new();
        private Thread _mainThread = Thread.CurrentThread;

        private ThreadingHelper() => UnityEngine.StandIn.BeforeFrame += Pump;

        public static ThreadingHelper Instance { get; } = new ThreadingHelper();

        public static ISynchronizeInvoke SynchronizingObject => Instance;

        /// <summary>Runs the action on the game thread at the start of the next frame.</summary>
        public void StartSyncInvoke(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_lock) _queue.Enqueue(action);
        }

        private void Pump()
        {
            _mainThread = Thread.CurrentThread;
            Action[] due;
            lock (_lock)
            {
                due = _queue.ToArray();
                _queue.Clear();
            }
            foreach (Action action in due)
            {
                try { action(); }
                catch (Exception e) { Bootstrap.Chainloader.Log.LogError("Error in a main-thread callback: " + e); }
            }
        }

        // ---- ISynchronizeInvoke: calls from the game thread run at once, others wait for the next frame ----

        public bool InvokeRequired => Thread.CurrentThread != _mainThread;

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            var done = new TaskCompletionSource<object>();
            void Run()
            {
                try { done.SetResult(method.DynamicInvoke(args)); }
                catch (Exception e) { done.SetException(e); throw; }
            }
            if (InvokeRequired) StartSyncInvoke(Run);
            else Run();
            return done.Task;
        }

        public object EndInvoke(IAsyncResult result) => ((Task<object>)result).GetAwaiter().GetResult();

        public object Invoke(Delegate method, object[] args) => EndInvoke(BeginInvoke(method, args));
    }
}
