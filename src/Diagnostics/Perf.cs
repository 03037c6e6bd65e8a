/*
 * Measures the mod's own code on demand and writes what it finds to the log. Callers wrap work in
 * Begin/BeginMem and End(scope, ...), which add call counts, times, min/max, a ring of recent
 * samples and allocation deltas into arrays indexed by Scope. Frame is driven each frame: it
 * closes the previous Unity frame, logs hitches and long game frames, and every 10 seconds logs
 * Summary and resets. NetBegin/NetEnd report when the routed RPC or ZDO counters advance inside
 * our code, leaving out advances between NdCallBegin and NdCallEnd. State is static and stays
 * unallocated until a config switch first turns it on; when a probe fails, the harness switches
 * itself off rather than throwing.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

namespace DemigodPanel.Diagnostics
{
    /// <summary>
    /// Begin, End, the network probes, Frame and the counters all test On first, so while off they
    /// touch none of the arrays, which stay null until the first arming.
    /// </summary>
    internal static class Perf
    {
        // Measurement scopes.

        public enum Scope
        {
            HostFrame, HostLate, GodCheck, BarTick, BarTint, BarSweep, BarRebuild, Meters,
            CompanionWolf, CompanionMinions, CompanionNecks, CompanionGolem, CompanionSurtlings,
            Icons, PanelOpen, PanelWarm, PanelUpdate, PanelRefresh, PanelRebuild,
            TabAbilities, TabPerks, TabPantheon, CardRender, Basics, Tooltip,
            IconLoad, PortraitLoad, Overlay, OverlayDrag, ConfigWrite, NdHook, NdGodSetup, Runestone,
            UiEvent, ItemTip,
            /// <summary>
            /// Count is not a scope: it sizes every per-scope array, so a new scope goes above it
            /// and, if outermost, also into BuildTopLevel.
            /// </summary>
            Count
        }

        /// <summary>
        /// Length of each scope's ring of recent durations in milliseconds, read by P95; after 256
        /// calls the oldest sample is overwritten.
        /// </summary>
        private const int SampleCount = 256;
        /// <summary>
        /// Seconds between logged summaries; each summary also resets the counters.
        /// </summary>
        private const int IntervalSeconds = 10;
        /// <summary>
        /// A frame whose outermost scopes together exceed this many milliseconds is logged as a
        /// hitch with a per-scope breakdown.
        /// </summary>
        private const double HitchMs = 1.0;

        // Frame durations are summed over the outermost scopes only, so that time spent in a
        // nested scope is not counted twice.
        private static bool[] TopLevel;
        /// <summary>
        /// Per-scope aggregates: times in Stopwatch ticks, Calls and AllocCalls as counts,
        /// AllocBytes in bytes; FrameTicks holds only the current frame and is cleared by
        /// CloseFrame.
        /// </summary>
        private static long[] Calls, Ticks, Min, Max, AllocBytes, AllocCalls, FrameTicks;
        /// <summary>
        /// Samples is indexed [scope, slot]; SampleNext is each scope's next write slot, and Sorted
        /// is scratch space so P95 allocates nothing.
        /// </summary>
        private static float[,] Samples;
        private static int[] SampleNext;
        private static float[] Sorted;
        private static StringBuilder Sb;
        /// <summary>
        /// Keeps the console command from being registered a second time after an off/on cycle.
        /// </summary>
        private static bool _commandAdded;
        private static ConfigEntry<bool> _enabled;
        /// <summary>
        /// Time of the next summary, in the units Frame receives; zero means none is scheduled yet.
        /// </summary>
        private static float _nextSummary;
        /// <summary>
        /// _worstFrame is in Stopwatch ticks; _frames counts only frames in which an outermost
        /// scope ran.
        /// </summary>
        private static long _frames, _hitches, _worstFrame;
        /// <summary>
        /// Longest Time.unscaledDeltaTime seen this interval, in seconds.
        /// </summary>
        private static float _worstGameFrame;
        /// <summary>
        /// Allocation reading used by BeginMem and End, chosen once by ResolveAllocationCounter;
        /// _allocPerThread marks the per-thread counter.
        /// </summary>
        private static Func<long> _allocated;
        private static bool _allocPerThread;
        /// <summary>
        /// Master switch read by every measuring call; Disable can clear it while the config entry
        /// still reads true.
        /// </summary>
        public static bool On;

        /// <summary>
        /// Set when the heap-size fallback did not grow for a 1 MiB allocation, so Summary reports
        /// allocation as none.
        /// </summary>
        private static bool _allocNone;
        /// <summary>
        /// Running count of network changes in our code; Reset leaves it, so summaries show the
        /// total since loading.
        /// </summary>
        private static long _netViolations;
        /// <summary>
        /// Counter advances measured between NdCallBegin and NdCallEnd; NetBegin subtracts them, so
        /// traffic from those bracketed calls is not reported by NetEnd.
        /// </summary>
        private static int _ndRpc;
        private static uint _ndZdo;
        /// <summary>
        /// A game frame longer than 0.1 s (100 ms) is logged by GameFrame.
        /// </summary>
        private const float LongGameFrame = 0.1f;

        /// <summary>
        /// Outermost time in milliseconds of the last closed frame, quoted by LogLongFrame.
        /// </summary>
        private static double _lastOurs;

        internal static ConfigEntry<bool> EnabledEntry { get { return _enabled; } }

        /// <summary>
        /// Applies the stored value at once, and the handler re-applies it on each change, so
        /// toggling the setting in game arms or disarms the harness live.
        /// </summary>
        public static void Bind(ConfigFile config, string section)
        {
            _enabled = config.BindConfigInOrder(section, "Enabled", false,
                "Development only: measures this mod's own code and writes a summary to the log every " +
                "10 seconds. Leave off in play; off, it loads nothing.",
                false, false, true);
            SetOn(_enabled.Value);
            _enabled.SettingChanged += delegate
            {
                SetOn(_enabled.Value);
                // Logs the state actually reached, which stays off if arming failed.
                Plugin.Log.LogInfo(On ? "Diagnostics on." : "Diagnostics off.");
            };
        }

        /// <summary>
        /// Same-state calls are ignored; either direction ends in Reset, so each session starts
        /// from zero counters. If arming throws, On stays false.
        /// </summary>
        private static void SetOn(bool on)
        {
            if (on == On)
            {
                return;
            }
            if (on)
            {
                // Arm only once the arrays and the counter exist.
                try
                {
                    Allocate();
                    ResolveAllocationCounter();
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("Diagnostics could not start (" + ex.GetType().Name + ": " + ex.Message + ").");
                    return;
                }
                // Zero defers the first summary: FrameInner sees it, schedules one interval ahead
                // and logs nothing, so the first report covers a full interval.
                _nextSummary = 0f;
            }
            On = on;
            Reset();
        }

        /// <summary>
        /// Runs once; the arrays are kept across off/on cycles and only zeroed by Reset.
        /// </summary>
        private static void Allocate()
        {
            if (Calls != null)
            {
                return;
            }
            TopLevel = BuildTopLevel();
            Calls = new long[(int)Scope.Count];
            Ticks = new long[(int)Scope.Count];
            Min = new long[(int)Scope.Count];
            Max = new long[(int)Scope.Count];
            AllocBytes = new long[(int)Scope.Count];
            AllocCalls = new long[(int)Scope.Count];
            FrameTicks = new long[(int)Scope.Count];
            Samples = new float[(int)Scope.Count, SampleCount];
            SampleNext = new int[(int)Scope.Count];
            Sorted = new float[SampleCount];
            Sb = new StringBuilder(2048);
            if (!_commandAdded)
            {
                _commandAdded = true;
                CommandManager.Instance.AddConsoleCommand(new PerfCommand());
            }
        }

        /// <summary>
        /// Returns a Stopwatch timestamp for End; zero means not measuring, which End ignores.
        /// </summary>
        public static long Begin()
        {
            if (!On)
            {
                return 0L;
            }
            return Stopwatch.GetTimestamp();
        }
        /// <summary>
        /// Reads the chosen allocation counter as End's baseline; zero when off.
        /// </summary>
        public static long BeginMem()
        {
            if (!On)
            {
                return 0L;
            }
            return _allocated();
        }

        /// <summary>
        /// Folds one call into the scope's totals. Example: at a 10 MHz Stopwatch frequency, 25,000
        /// elapsed ticks are stored as 2.5 ms in the sample ring.
        /// </summary>
        public static void End(Scope scope, long start, long mem)
        {
            if (!On || start == 0L)
            {
                return;
            }
            long elapsed = Stopwatch.GetTimestamp() - start;
            int i = (int)scope;
            // Calls == 0 means Min still holds the cleared 0, which no real duration would beat,
            // so the first call sets it outright.
            if (Calls[i] == 0 || elapsed < Min[i])
            {
                Min[i] = elapsed;
            }
            Calls[i]++;
            Ticks[i] += elapsed;
            if (elapsed > Max[i])
            {
                Max[i] = elapsed;
            }
            // Ring write: the slot wraps modulo 256.
            Samples[i, SampleNext[i]] = (float)(elapsed * 1000.0 / Stopwatch.Frequency);
            SampleNext[i] = (SampleNext[i] + 1) % SampleCount;
            // Also added to this frame's total, which CloseFrame reads.
            FrameTicks[i] += elapsed;
            // Only growth counts: with the heap-size fallback, a collection inside the scope can
            // make the delta negative, and then the call records nothing.
            long delta = _allocated() - mem;
            if (delta > 0)
            {
                AllocBytes[i] += delta;
                AllocCalls[i]++;
            }
        }

        /// <summary>
        /// Tries GC.GetAllocatedBytesForCurrentThread through reflection and keeps it only if an
        /// 8192-byte test array shows up in its reading; otherwise it falls back to the Mono heap
        /// size from the Unity profiler.
        /// </summary>
        private static void ResolveAllocationCounter()
        {
            if (_allocated != null)
            {
                return;
            }

            try
            {
                MethodInfo thread = typeof(GC).GetMethod("GetAllocatedBytesForCurrentThread",
                    BindingFlags.Static | BindingFlags.Public);
                if (thread != null)
                {
                    // Bound as a delegate so later readings are direct calls, not reflective
                    // invokes.
                    Func<long> counter = (Func<long>)Delegate.CreateDelegate(typeof(Func<long>), thread);
                    long before = counter();
                    byte[] probe = new byte[1 << 13];
                    long after = counter();
                    // Keeps the probe reachable so its allocation cannot be dropped before the
                    // readings.
                    GC.KeepAlive(probe);
                    if (after - before >= probe.Length)
                    {
                        _allocated = counter;
                        _allocPerThread = true;
                        return;
                    }
                }
            }
            catch (Exception) { }

            // Reached when the per-thread method is absent, throws or under-reports. A 1 MiB
            // allocation that does not raise the heap size marks the fallback as blind, yet it is
            // still used.
            long usedBefore = Profiler.GetMonoUsedSizeLong();
            byte[] source = new byte[1 << 20];
            long usedAfter = Profiler.GetMonoUsedSizeLong();
            GC.KeepAlive(source);
            _allocNone = usedAfter - usedBefore <= 0;
            _allocated = Profiler.GetMonoUsedSizeLong;
        }

        // Network activity attributed to us: a sync would advance the routed invocation identifier
        // or the ZDO identifier.

        public static long NetBegin()
        {
            if (!On)
            {
                return 0L;
            }
            try
            {
                // Two counters packed into one value: the invocation identifier and a ZDO's identifier.
                int rpc = (ZRoutedRpc.instance != null ? ZRoutedRpc.instance.m_rpcMsgID : 0) - _ndRpc;
                uint zdo = (ZDOMan.instance != null ? ZDOMan.instance.m_nextUid : 0) - _ndZdo;
                // The ZDO half is unsigned, so OR-ing it in leaves the high half intact; ReportNet
                // unpacks with >> 32 and a uint cast.
                return ((long)rpc << 32) | zdo;
            }
            catch (Exception ex)
            {
                // Disable switches the whole harness off; the zero return makes NetEnd skip.
                Disable("network proof", ex);
                return 0L;
            }
        }

        /// <summary>
        /// Takes a second reading and reports if either counter moved; a zero reading (off or
        /// failed) is never reported.
        /// </summary>
        public static void NetEnd(Scope scope, long before)
        {
            if (!On || before == 0L)
            {
                return;
            }
            long now = NetBegin();
            if (now != before && now != 0)
            {
                ReportNet(scope, before, now);
            }
        }

        /// <summary>
        /// Raw readings without offsets, so NdCallEnd's difference is the true advance during the
        /// bracketed call.
        /// </summary>
        public static long NdCallBegin()
        {
            return On ? Raw() : 0L;
        }

        public static void NdCallEnd(long before)
        {
            if (!On || before == 0L)
            {
                return;
            }
            long now = Raw();
            // Example: NetBegin reads rpc 40 with offset 0; the bracketed call moves rpc to 42,
            // the offset becomes 2, and NetEnd reads 42 - 2 = 40, reporting nothing.
            _ndRpc += (int)(now >> 32) - (int)(before >> 32);
            _ndZdo += (uint)now - (uint)before;
        }

        /// <summary>
        /// Packs the live counters like NetBegin, reading a missing game instance as zero.
        /// </summary>
        private static long Raw()
        {
            try
            {
                int rpc = ZRoutedRpc.instance != null ? ZRoutedRpc.instance.m_rpcMsgID : 0;
                uint zdo = ZDOMan.instance != null ? ZDOMan.instance.m_nextUid : 0;
                return ((long)rpc << 32) | zdo;
            }
            catch (Exception ex)
            {
                Disable("network proof", ex);
                return 0L;
            }
        }

        private static void ReportNet(Scope scope, long before, long after)
        {
            _netViolations++;
            Plugin.Log.LogWarning(string.Format(
                "[DGP-NET] {0}: network state changed inside our code ", scope) +
                string.Format("(rpc {0}->{1}, zdo {2}->{3}).",
                    before >> 32, after >> 32, (uint)before, (uint)after));
        }

        /// <summary>
        /// Extra calls within one Unity frame only check the summary timer, because the frame
        /// boundary is detected from Time.frameCount.
        /// </summary>
        public static void Frame(float now)
        {
            if (!On)
            {
                return;
            }
            // Guarded as a whole, because it runs every frame on behalf of the whole mod: a failure in
            // the harness must cost the harness and not the mod it is measuring.
            try
            {
                FrameInner(now);
            }
            catch (Exception ex)
            {
                Disable("frame summary", ex);
            }
        }
        private static void FrameInner(float now)
        {
            int frame = Time.frameCount;
            if (frame != _lastFrame)
            {
                CloseFrame();
                _lastFrame = frame;
                GameFrame(Time.unscaledDeltaTime);
            }
            if (now >= _nextSummary)
            {
                if (_nextSummary > 0f)
                {
                    // Reset follows each log, so every summary covers only its own interval.
                    Plugin.Log.LogInfo(Summary(false));
                    Reset();
                }
                _nextSummary = now + IntervalSeconds;
            }
        }

        /// <summary>
        /// Sums only outermost scopes into the frame total. Example: HostFrame at 3 ms containing a
        /// 2 ms BarTick gives 3 ms, not 5 ms, while the hitch line still lists both.
        /// </summary>
        private static void CloseFrame()
        {
            long ours = 0L;
            for (int i = 0; i < (int)Scope.Count; i++)
            {
                if (TopLevel[i])
                {
                    ours += FrameTicks[i];
                }
            }
            // Stored even when zero, so a long game frame without our code reports 0 ms as ours.
            _lastOurs = ours * 1000.0 / Stopwatch.Frequency;
            // Frames without any outermost scope are not counted, making Summary's perFrame an
            // average over frames in which our code ran.
            if (ours > 0L)
            {
                _frames++;
                if (ours > _worstFrame)
                {
                    _worstFrame = ours;
                }
                double ms = ours * 1000.0 / Stopwatch.Frequency;
                if (ms > HitchMs)
                {
                    _hitches++;
                    Sb.Clear();
                    Sb.Append("[DGP-HITCH] ").Append(ms.ToString("0.000")).Append(" ms in frame ").Append(_lastFrame).Append(':');
                    for (int i = 0; i < (int)Scope.Count; i++)
                    {
                        if (FrameTicks[i] > 0L)
                        {
                            Sb.Append(' ').Append((Scope)i).Append('=')
                              .Append((FrameTicks[i] * 1000.0 / Stopwatch.Frequency).ToString("0.000"));
                        }
                    }
                    Plugin.Log.LogInfo(Sb.ToString());
                }
            }
            // Cleared after every close, including frames with no measurements.
            Array.Clear(FrameTicks, 0, (int)Scope.Count);
        }

        private static void GameFrame(float seconds)
        {
            if (seconds > _worstGameFrame)
            {
                _worstGameFrame = seconds;
            }
            // Frame counts 0 and 1 are skipped; at this point _lastFrame already holds the new
            // count, so the long frame is logged under the number before it.
            if (seconds > LongGameFrame && _lastFrame > 1)
            {
                LogLongFrame(seconds);
            }
        }

        private static void LogLongFrame(float seconds)
        {
            Plugin.Log.LogInfo(string.Format("[DGP-FRAME] the game's frame {0} took {1:0} ms (ours: {2:0.000} ms).",
                _lastFrame - 1, seconds * 1000f, _lastOurs));
        }

        /// <summary>
        /// Totals come first, then one entry per scope that was called, in milliseconds, separated
        /// by " | " or on new lines when full. perFrame divides a scope's total by frames in which
        /// our code ran. The full form also walks the UI hierarchy and config entries.
        /// </summary>
        public static string Summary(bool full)
        {
            Sb.Clear();
            double worst = _worstFrame * 1000.0 / Stopwatch.Frequency;
            Sb.Append("[DGP-PERF] frames=").Append(_frames)
              .Append(" worstFrame=").Append(worst.ToString("0.000")).Append("ms")
              .Append(" worstGameFrame=").Append((_worstGameFrame * 1000f).ToString("0.0")).Append("ms")
              .Append(" hitches=").Append(_hitches)
              .Append(" netViolations=").Append(_netViolations)
              .Append(" canvasRebuilds(graphic/layout)=").Append(_graphicRebuilds).Append('/').Append(_layoutRebuilds)
              .Append(" uiCreated=").Append(UiCreated)
              .Append(" alloc=").Append(_allocPerThread ? "exact" : (_allocNone ? "none" : "heap"));
            for (int i = 0; i < (int)Scope.Count; i++)
            {
                if (Calls[i] == 0)
                {
                    continue;
                }
                double total = Ticks[i] * 1000.0 / Stopwatch.Frequency;
                Sb.Append(full ? "\n  " : " | ")
                  .Append((Scope)i).Append(" n=").Append(Calls[i])
                  .Append(" min=").Append(Ms(Min[i]))
                  .Append(" avg=").Append((total / Calls[i]).ToString("0.0000"))
                  .Append(" p95=").Append(P95(i).ToString("0.0000"))
                  .Append(" max=").Append(Ms(Max[i]))
                  .Append(" perFrame=").Append((_frames > 0 ? total / _frames : 0.0).ToString("0.0000"))
                  .Append(" allocB=").Append(AllocBytes[i])
                  .Append(" allocCalls=").Append(AllocCalls[i]);
            }
            if (full)
            {
                Sb.Append("\n  UI objects alive: ").Append(CountOurObjects())
                  .Append("\n  Config subscriptions: ").Append(CountSubscriptions());
            }
            return Sb.ToString();
        }

        private static string Ms(long ticks)
        {
            return (ticks * 1000.0 / Stopwatch.Frequency).ToString("0.0000");
        }

        /// <summary>
        /// Reads the first min(Calls, 256) slots, which are exactly the filled ones because Reset
        /// zeroes the write index together with Calls. Nearest rank ceil(0.95n) - 1: n = 256 picks
        /// sorted slot 243, and n = 10 picks slot 9, the maximum.
        /// </summary>
        private static float P95(int i)
        {
            int n = (int)Math.Min(Calls[i], SampleCount);
            if (n == 0)
            {
                return 0f;
            }
            for (int k = 0; k < n; k++)
            {
                Sorted[k] = Samples[i, k];
            }
            Array.Sort(Sorted, 0, n);
            return Sorted[Math.Min(n - 1, (int)Math.Ceiling(n * 0.95) - 1)];
        }

        /// <summary>
        /// Sample values are not zeroed; cleared Calls and SampleNext make P95 ignore them until
        /// they are overwritten. _netViolations and the Nd offsets are kept, as the offsets track
        /// the live game counters.
        /// </summary>
        private static void Reset()
        {
            if (Calls == null)
            {
                return;
            }
            Array.Clear(Calls, 0, (int)Scope.Count);
            Array.Clear(Ticks, 0, (int)Scope.Count);
            Array.Clear(Min, 0, (int)Scope.Count);
            Array.Clear(Max, 0, (int)Scope.Count);
            Array.Clear(AllocBytes, 0, (int)Scope.Count);
            Array.Clear(AllocCalls, 0, (int)Scope.Count);
            Array.Clear(SampleNext, 0, (int)Scope.Count);
            Array.Clear(FrameTicks, 0, (int)Scope.Count);
            _worstFrame = _hitches = _frames = 0L;
            _worstGameFrame = 0f;
            _graphicRebuilds = _layoutRebuilds = 0L;
            UiCreated = 0L;
        }

        /// <summary>
        /// -1 makes the first Frame close an empty frame and start tracking.
        /// </summary>
        private static int _lastFrame = -1;

        /// <summary>
        /// Marks eight outermost scopes whose time makes up a frame's total; every other scope
        /// appears in its own statistics and in hitch breakdowns but is never added to the total.
        /// </summary>
        private static bool[] BuildTopLevel()
        {
            bool[] t = new bool[(int)Scope.Count];
            t[(int)Scope.HostFrame] = true;
            t[(int)Scope.HostLate] = true;
            t[(int)Scope.NdHook] = true;
            t[(int)Scope.UiEvent] = true;
            t[(int)Scope.Tooltip] = true;
            t[(int)Scope.ItemTip] = true;
            t[(int)Scope.OverlayDrag] = true;
            t[(int)Scope.ConfigWrite] = true;
            return t;
        }

        /// <summary>
        /// Reused one-element index argument, so the indexer call allocates no array per element.
        /// </summary>
        private static readonly object[] IndexArg = new object[1];

        /// <summary>
        /// Our elements seen in the canvas rebuild queues, summed over every CountCanvasRebuilds
        /// call in the interval.
        /// </summary>
        private static long _graphicRebuilds, _layoutRebuilds;
        public static long UiCreated;

        public static void CountCreated()
        {
            if (On)
            {
                UiCreated++;
            }
        }

        /// <summary>
        /// A failure switches off only this counter, leaving timing running, and it stays off from
        /// then on.
        /// </summary>
        public static void CountCanvasRebuilds()
        {
            if (!On || _canvasOff)
            {
                return;
            }
            try
            {
                CountCanvasInner();
            }
            catch (Exception ex)
            {
                _canvasOff = true;
                Plugin.Log.LogWarning("Diagnostics: canvas rebuild counter off (" + ex.GetType().Name + ": " + ex.Message + ").");
            }
        }

        private static bool _queuesResolved, _canvasOff;
        private static FieldInfo _graphicQueue, _layoutQueue;
        private static PropertyInfo _queueCount, _queueItem;
        /// <summary>
        /// The registry's two non-public queue fields are looked up once; a field not found stays
        /// null and counts as zero.
        /// </summary>
        private static void CountCanvasInner()
        {
            if (!_queuesResolved)
            {
                _queuesResolved = true;
                Type registry = typeof(CanvasUpdateRegistry);
                _graphicQueue = registry.GetField("m_GraphicRebuildQueue", BindingFlags.Instance | BindingFlags.NonPublic);
                _layoutQueue = registry.GetField("m_LayoutRebuildQueue", BindingFlags.Instance | BindingFlags.NonPublic);
            }
            _graphicRebuilds += CountOurs(_graphicQueue);
            _layoutRebuilds += CountOurs(_layoutQueue);
        }

        /// <summary>
        /// Reads a queue through Count and Item properties cached from the first queue read and
        /// reused for both. An element counts when it or an ancestor has the Demigod name prefix.
        /// </summary>
        private static int CountOurs(FieldInfo queue)
        {
            object value = queue != null ? queue.GetValue(CanvasUpdateRegistry.instance) : null;
            if (value == null)
            {
                return 0;
            }
            if (_queueCount == null)
            {
                _queueCount = value.GetType().GetProperty("Count");
                _queueItem = value.GetType().GetProperty("Item");
            }

            int count = (int)_queueCount.GetValue(value, null);
            int ours = 0;
            for (int i = 0; i < count; i++)
            {
                IndexArg[0] = i;
                ICanvasElement element = _queueItem.GetValue(value, IndexArg) as ICanvasElement;
                if (element != null && element.transform != null && IsOurs(element.transform))
                {
                    ours++;
                }
            }
            return ours;
        }

        /// <summary>
        /// Logs once, because later calls find On already false; the arrays stay allocated and the
        /// config entry keeps its value.
        /// </summary>
        private static void Disable(string probe, Exception ex)
        {
            if (!On)
            {
                return;
            }
            On = false;
            Plugin.Log.LogWarning("Diagnostics switched off: the " + probe + " failed (" + ex.GetType().Name + ": " + ex.Message + ").");
        }

        /// <summary>
        /// Checks the element and up to 15 ancestors for a name starting with "Demigod", compared
        /// ordinally.
        /// </summary>
        private static bool IsOurs(Transform t)
        {
            // The cap guards a cycle in a broken hierarchy; no UI element is anywhere near that deep.
            for (int depth = 0; t != null && depth < 16; depth++, t = t.parent)
            {
                if (t.name.StartsWith("Demigod", StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches Jotunn's front GUI layer and the HUD root; the two counts are added.
        /// </summary>
        private static int CountOurObjects()
        {
            return 0
                + CountUnder(Jotunn.Managers.GUIManager.CustomGUIFront != null ? Jotunn.Managers.GUIManager.CustomGUIFront.transform : null)
                + CountUnder(Hud.instance != null && Hud.instance.m_rootObject != null ? Hud.instance.m_rootObject.transform : null);
        }

        /// <summary>
        /// Only direct children of the root are tested by name; each match counts its whole
        /// subtree, inactive objects included.
        /// </summary>
        private static int CountUnder(Transform root)
        {
            if (root == null)
            {
                return 0;
            }
            int n = 0;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                if (child.name.StartsWith("Demigod", StringComparison.Ordinal))
                {
                    // The result includes the child's own Transform, so every matching subtree
                    // counts its root.
                    n += child.GetComponentsInChildren<Transform>(true).Length;
                }
            }
            return n;
        }

        /// <summary>
        /// Counts handlers through a non-public SettingChanged field on each entry's runtime type;
        /// -1 means there is no plugin instance, and an entry without that field adds nothing.
        /// </summary>
        private static int CountSubscriptions()
        {
            if (Plugin.Instance == null)
            {
                return -1;
            }
            int n = 0;
            foreach (var pair in Plugin.Instance.Config)
            {
                FieldInfo field = pair.Value.GetType().GetField("SettingChanged", BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    Delegate invocations = field.GetValue(pair.Value) as Delegate;
                    if (invocations != null)
                    {
                        n += invocations.GetInvocationList().Length;
                    }
                }
            }
            return n;
        }

        /// <summary>
        /// The dgp_perf console command, flagged as a cheat; an optional first argument "full"
        /// selects the long report, which is printed to the in-game console when one exists and
        /// always logged.
        /// </summary>
        private sealed class PerfCommand : ConsoleCommand
        {
            public override string Name { get { return "dgp_perf"; } }
            public override string Help { get { return "Demigod Panel diagnostics: the performance summary; 'dgp_perf full' for the full report."; } }
            public override bool IsCheat { get { return true; } }
            public override void Run(string[] args)
            {
                bool full = args != null && args.Length > 0 && args[0] == "full";
                // Summary is called only while on, since the arrays it reads do not exist before
                // the first arming.
                string report = Perf.On ? Perf.Summary(full) : "[DGP-PERF] diagnostics are off (config section Diagnostics).";
                global::Console.instance?.Print(report);
                Plugin.Log.LogInfo(report);
            }
        }
    }
}
