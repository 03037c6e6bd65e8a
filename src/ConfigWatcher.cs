using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;

namespace DemigodPanel
{
    /// <summary>
    /// Reloads a BepInEx config file when its text is changed outside the game.
    /// </summary>
    /// <remarks>
    /// Our own writes are skipped by remembering the last saved write time and length; while a
    /// worker save is in flight, file signals are ignored. Signals are raised through BepInEx's
    /// synchronizing object. A damaged file logs a warning.
    /// </remarks>
    internal sealed class ConfigWatcher : IDisposable
    {
        private readonly ConfigFile _config;
        private readonly FileSystemWatcher _watcher;
        private readonly object _known = new();     // last save or reload time and length, read from both threads
        private DateTime _knownWrite;
        /// <summary>
        /// Length -1 never equals a real file length, so the next file event is never taken as our
        /// own.
        /// </summary>
        private long _knownLength = -1L;            // -1: no file to go with a write time
        private bool _reloading;                    // set while our own reload changes the settings
        public int Reloads { get; private set; }

        public ConfigWatcher(ConfigFile config)
        {
            _config = config;
            Remember();
            // Subscribed before the watcher starts, so edits made in the game are always queued
            // for saving.
            _config.SettingChanged += OnSettingChanged;
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(config.ConfigFilePath),
                                             Path.GetFileName(config.ConfigFilePath))
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                SynchronizingObject = ThreadingHelper.SynchronizingObject
            };
            _watcher.Changed += OnFileEvent;
            _watcher.Created += OnFileEvent;
            _watcher.Renamed += OnFileEvent;
            _watcher.EnableRaisingEvents = true;
        }

        public void Dispose()
        {
            _config.SettingChanged -= OnSettingChanged;
            _watcher.EnableRaisingEvents = false;   // stops new signals
            _watcher.Dispose();
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Without this, a reload would queue a save of the text it has just read.
            if (_reloading) return;                 // SetSerializedValue fires this while rereading the file
            // Remember runs after the write, so the events that write raises match the stored time
            // and length and are skipped.
            ConfigSaver.Request(_config, Remember); // remember our own save, or it would be reloaded back
        }

        /// <summary>
        /// Skips events whose file write time and length match the last save or reload (see class remarks).
        /// </summary>
        private void OnFileEvent(object sender, FileSystemEventArgs e)
        {
            try
            {
                // The events of a worker save arrive while it runs; the Written callback records
                // the result afterwards.
                if (ConfigSaver.Writing) return;    // our own save; OnSettingChanged remembers once the write lands

                var file = new FileInfo(_config.ConfigFilePath);
                bool same;
                // Write time and length are compared together because an outside edit within the
                // clock's resolution can leave the write time unchanged.
                lock (_known) same = file.Exists && file.LastWriteTimeUtc == _knownWrite && file.Length == _knownLength;
                if (!file.Exists || same)
                    return;

                Reloads++;
                Plugin.Log.LogInfo($"Reloading {Path.GetFileName(_config.ConfigFilePath)}");
                // Recorded before Reload, so several events for one outside edit cause a single
                // reload.
                Remember();                         // the same file state must not trigger another reload
                _reloading = true;
                try
                {
                    _config.Reload();
                }
                finally
                {
                    _reloading = false;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"Could not read {Path.GetFileName(_config.ConfigFilePath)}; check its entries. ({ex.Message})");
            }
        }

        /// <summary>Marks the file's current write time and length as known.</summary>
        private void Remember()
        {
            try
            {
                var file = new FileInfo(_config.ConfigFilePath);
                lock (_known)
                {
                    _knownWrite = file.Exists ? file.LastWriteTimeUtc : DateTime.MinValue;
                    _knownLength = file.Exists ? file.Length : -1L;
                }
            }
            catch (IOException)
            {
                // On a read error the file is treated as unknown, so the next event reloads rather
                // than being skipped.
                lock (_known) _knownLength = -1L;
            }
        }
    }
}
