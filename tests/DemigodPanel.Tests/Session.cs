using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx.Logging;
using Example;
using Xunit;

namespace DemigodPanel.Tests
{
    /// <summary>The plug-in started in the example host, in a config folder of its own, with its log kept.</summary>
    internal sealed class Session : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dgp-test-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _log = new List<string>();
        public readonly Host Host;

        public Session(Action<Host.Options> options = null, Action<string> prepare = null)
        {
            Directory.CreateDirectory(Dir);
            prepare?.Invoke(Dir);
            ManualLogSource.Logged += Keep;
            var o = new Host.Options { Config = Dir };
            options?.Invoke(o);
            Host = Host.Start(o);
        }

        public string Cfg => Path.Combine(Dir, Plugin.Guid + ".cfg");

        /// <summary>Runs the lines as typed commands; returns what the last printed.</summary>
        public string Run(params string[] lines)
        {
            string last = string.Empty;
            foreach (string line in lines) last = Host.Run(line);
            return last;
        }

        /// <summary>The lines logged so far; config saves log from a worker thread, so this is a copy.</summary>
        public List<string> Log { get { lock (_log) return new List<string>(_log); } }

        public IEnumerable<string> Warnings => Log.Where(l => l.StartsWith("[Warning") || l.StartsWith("[Error"));

        private void Keep(object sender, LogEventArgs e) { lock (_log) _log.Add(e.ToString()); }

        /// <summary>Waits for a save a worker thread is making (bounded generously for a busy machine).</summary>
        public static void Settle() => Assert.True(SpinWait.SpinUntil(() => !ConfigSaver.Writing, 20000), "a config save never finished");

        /// <summary>Translation files the user put in the config folder (a null text: one that can't be read).</summary>
        public static Action<string> Translations(params (string Name, string Text)[] files) => dir =>
        {
            string folder = Path.Combine(dir, "NorseDemigodsUI", "Translations");
            foreach (var (name, text) in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
                if (text == null) File.CreateSymbolicLink(Path.Combine(folder, name), "/nonexistent/translation.json");
                else File.WriteAllText(Path.Combine(folder, name), text);
            }
        };

        public void Dispose()
        {
            if (!Host.Quit) Host.Run("quit");
            ManualLogSource.Logged -= Keep;
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
