using System;
using System.Collections.Generic;
using System.Reflection;

namespace DemigodPanel
{
    /// <summary>
    /// A failure budget for one feature: five errors within two minutes switch it off, and
    /// each error before that pauses it for a growing delay before it is retried.
    /// </summary>
    internal sealed class Guard
    {
        private const int MaxFailures = 5;
        private const float Window = 120f;
        private static readonly float[] RetryDelays = { 1f, 4f, 15f, 60f };

        private readonly string _name;
        private readonly bool _keepTrying;          // retry forever every minute instead of switching off
        private int _failures;
        private float _retryAt;
        /// <summary>
        /// Negative infinity makes the first failure always open a new window.
        /// </summary>
        private float _windowStart = float.NegativeInfinity;
        private static readonly List<Guard> Shared = new();

        /// <summary>True while the feature is switched off.</summary>
        public bool Off { get; private set; }

        /// <summary>True when the feature is on and its retry pause has passed.</summary>
        public bool Ready => !Off && UnityEngine.Time.realtimeSinceStartup >= _retryAt;

        /// <summary>Puts every shared guard back, so the features start fresh.</summary>
        public static void ResetShared()
        {
            foreach (var guard in Shared)
            {
                guard.Off = false;
                guard._failures = 0;
                guard._windowStart = float.NegativeInfinity;
                // Zero puts the retry time in the past, so Ready is true again at once.
                guard._retryAt = 0f;
            }
        }

        /// <param name="shared">Included in ResetShared.</param>
        /// <param name="keepTrying">Never switch off; wait one minute between errors.</param>
        public Guard(string name, bool shared = false, bool keepTrying = false)
        {
            _name = name;
            _keepTrying = keepTrying;
            if (shared) Shared.Add(this);
        }

        /// <summary>
        /// Records a failure, logs it and returns true when the feature has just switched off.
        /// </summary>
        public bool Fail(Exception ex)
        {
            float now = UnityEngine.Time.realtimeSinceStartup;
            // The window is fixed from its first failure and does not slide: five errors more than
            // 120 s apart from the first start a new count.
            if (now - _windowStart > Window)
            {
                _failures = 0;
                _windowStart = now;
            }

            _failures++;

            if (_failures >= MaxFailures)
            {
                if (_keepTrying)
                {
                    // With keepTrying, every failure from the fifth waits the longest delay, 60 s,
                    // and only the fifth is logged.
                    _retryAt = now + RetryDelays[RetryDelays.Length - 1];
                    if (_failures == MaxFailures)
                        Plugin.Log.LogError($"{_name}: keeps failing, retrying every minute. Last error in {Where(ex)}: {ex?.Message}");
                    return false;
                }

                Off = true;
                Plugin.Log.LogError($"{_name}: switched off after repeated errors. Last error in {Where(ex)}: {ex?.Message}");
                return true;
            }

            // Failures 1 to 4 wait 1, 4, 15 and 60 s; the index is clamped so the array bounds
            // hold if MaxFailures changes.
            float wait = RetryDelays[Math.Min(_failures - 1, RetryDelays.Length - 1)];
            _retryAt = now + wait;

            // The first error is logged in full, later ones by message only.
            if (_failures == 1)
                Plugin.Log.LogError($"{_name}: error, paused for {wait:0} s and then retried: {ex}");
            else
                Plugin.Log.LogWarning($"{_name}: error again ({_failures}), retrying in {wait:0} s: {ex?.Message}");
            return false;
        }

        private static string Where(Exception ex)
        {
            // TargetSite can be null, for example on an exception that was never thrown, so "?"
            // stands in.
            MethodBase site = ex?.TargetSite;
            if (site == null) return "?";
            return (site.DeclaringType != null ? site.DeclaringType.Name + "." : string.Empty) + site.Name;
        }
    }
}
