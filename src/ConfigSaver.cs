using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace DemigodPanel
{
    /// <summary>
    /// Writes BepInEx config files on a worker thread a second after the last change, so the
    /// game thread never waits for disk.
    /// Settings apply the moment they are changed; the file follows within about a second.
    /// </summary>
    /// <remarks>
    /// Exit paths call FlushNow so pending changes are written before the game closes; a
    /// force quit loses the last change. A save that fails with an I/O error is requested
    /// again from the game thread; any other failure moves all later saves to the game thread.
    /// </remarks>
    internal static class ConfigSaver
    {
        private const float Delay = 1f;                       // seconds of quiet after the last change
        private static readonly List<Pending> Queue = new();  // only the game thread touches this

        private sealed class Pending
        {
            public ConfigFile File;
            public float Due;
            public Action Written;
        }

        private static int _writing;                 // worker writes in flight
        private static volatile bool _mainThread;    // worker saving once failed; save on the game thread from here
        private static int _busyInARow;              // failed-save streak, for the warn-once-at-10 below
        private const int BusyWarnAfter = 10;        // seconds, near enough

        public static bool Writing => Volatile.Read(ref _writing) > 0;

        /// <summary>Queues a save of the file; if it is already pending, only restarts its timer.</summary>
        public static void Request(ConfigFile file, Action written = null)
        {
            // Real time rather than game time, so pausing or time scaling does not hold saves
            // back.
            var due = UnityEngine.Time.realtimeSinceStartup + Delay;
            foreach (var p in Queue)
                if (p.File == file)
                {
                    // Only the timer moves; the Written callback given first is kept and a later
                    // one is ignored.
                    p.Due = due;
                    return;
                }
            Queue.Add(new Pending { File = file, Due = due, Written = written });
        }

        /// <summary>Writes every pending file whose delay has passed.</summary>
        public static void Tick()
        {
            if (Queue.Count == 0) return;
            var now = UnityEngine.Time.realtimeSinceStartup;
            // Iterates backwards so RemoveAt does not shift entries still to be visited.
            for (int i = Queue.Count - 1; i >= 0; i--)
            {
                var p = Queue[i];
                if (now < p.Due) continue;
                Queue.RemoveAt(i);
                Write(p);
            }
        }

        /// <summary>Quit and reset paths: drain the worker if it is still busy, then write whatever is still pending, on this thread.</summary>
        public static void FlushNow()
        {
            // Draining first keeps the game thread and a worker from saving the same file at once.
            WaitForWrite();
            foreach (var p in Queue)
                Save(p);
            Queue.Clear();
        }

        /// <summary>Waits up to three seconds for a write still running on a worker thread.</summary>
        public static void WaitForWrite()
        {
            if (!Writing) return;
            var timer = Stopwatch.StartNew();
            // Bounded at three seconds so a hung write cannot freeze quit; after that, pending
            // saves go ahead even while the worker still runs.
            while (Writing && timer.ElapsedMilliseconds < 3000L)
                Thread.Sleep(1);
        }

        private static void Write(Pending p)
        {
            if (_mainThread) { Save(p); return; }

            // Incremented before queuing so Writing is already true when the watcher sees the file
            // change.
            Interlocked.Increment(ref _writing);
            if (!ThreadPool.QueueUserWorkItem(_ =>
                {
                    Background(p);
                }))
            {
                // The work item never runs, so the count is undone here and the save runs on this
                // thread.
                Interlocked.Decrement(ref _writing);
                Save(p);
            }
        }

        private static void Background(Pending p)
        {
            try
            {
                var timer = Stopwatch.StartNew();
                int before = GC.CollectionCount(0);
                p.File.Save();
                p.Written?.Invoke();
                // Any successful save resets the streak, so the warning fires again only after ten
                // new failures in a row.
                Interlocked.Exchange(ref _busyInARow, 0);   // a save got through, the file is writable again
                double took = timer.Elapsed.TotalMilliseconds;
                if (took > 100d || Diagnostics.Perf.On)
                    Plugin.Log.LogInfo($"[DGP-SAVE] {Path.GetFileName(p.File.ConfigFilePath)} written in {took:0.0} ms " +
                                       $"on a worker thread (garbage collections meanwhile: {GC.CollectionCount(0) - before}).");
            }
            catch (IOException e)
            {
                Plugin.Log.LogDebug("Config save postponed: " + e.Message);
                // Compared with == so the warning is logged once per streak, not on every later
                // failure.
                if (Interlocked.Increment(ref _busyInARow) == BusyWarnAfter)
                    Plugin.Log.LogWarning(Path.GetFileName(p.File.ConfigFilePath) + " could not be saved for about " +
                        $"{BusyWarnAfter} s ({e.Message}); still retrying. Settings apply but may not be kept.");
                // Request touches Queue, which only the game thread may use, so the retry is
                // posted to it.
                RetryOnMainThread(p);
            }
            catch (Exception e)
            {
                // Set before the retry is posted, so that retry and every later save take the
                // game-thread path.
                _mainThread = true;
                Plugin.Log.LogWarning($"Saving the config on a worker thread failed ({e.GetType().Name}: {e.Message}); " +
                                      "it is saved on the game thread from now on.");
                RetryOnMainThread(p);
            }
            finally
            {
                // In finally so Writing cannot stay true after a failed save and block the watcher
                // forever.
                Interlocked.Decrement(ref _writing);
            }
        }

        private static void RetryOnMainThread(Pending p)
        {
            BepInEx.ThreadingHelper.Instance.StartSyncInvoke(() => Request(p.File, p.Written));
        }

        private static void Save(Pending p)
        {
            try
            {
                p.File.Save();
                p.Written?.Invoke();
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Could not save {Path.GetFileName(p.File.ConfigFilePath)}: {e.Message}");
                // An I/O error, such as a briefly locked file, is requested again as on the worker.
                if (e is IOException) Request(p.File, p.Written);
            }
        }
    }
}
