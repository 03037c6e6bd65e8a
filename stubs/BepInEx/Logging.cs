// Stand-in for BepInEx 5's BepInEx.Logging (LogLevel, ManualLogSource), written from DemigodPanel's callers
// (Plugin.Log and the config code log through it): each line goes to the console as `[Level  :    Source] text`
// and to the Logged event, which the host and tests can read.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug,
    }

    public sealed class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ManualLogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }

        public override string ToString() => $"[{Level,-7}:{Source.SourceName,10}] {Data}";
    }

    public class ManualLogSource
    {
        private static readonly object ConsoleLock = new();

        /// <summary>host: every line logged by any source, Debug included.</summary>
        public static event EventHandler<LogEventArgs> Logged;

        // Debug lines stay off the console, as in a default BepInEx setup; Logged still gets them.
        private const LogLevel ConsoleLevels = LogLevel.All & ~LogLevel.Debug;

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            var args = new LogEventArgs(data, level, this);
            if ((ConsoleLevels & level) != 0)
                lock (ConsoleLock) System.Console.Out.WriteLine(args.ToString());
            Logged?.Invoke(this, args);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
