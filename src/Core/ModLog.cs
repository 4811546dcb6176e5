namespace Brimevel.TabSecret.Core;

using System.Collections.Generic;
using BepInEx.Logging;
using Configuration;

/// <summary>
/// The plug-in's log over its BepInEx logger. Info is written only while VerboseLog is on;
/// ErrorOnce writes each key once.
/// </summary>
internal static class ModLog
{
        private static ManualLogSource _log;
        private static readonly HashSet<string> _onceKeys = new HashSet<string>();

        public static void Init(ManualLogSource log)
        {
            _log = log;
        }

        public static void Info(string message)
        {
            if (TabSecretSettings.VerboseLog != null && TabSecretSettings.VerboseLog.Value)
                _log?.LogInfo(message);
        }

        public static void Warn(string message)
        {
            _log?.LogWarning(message);
        }

        public static void Error(string message)
        {
            _log?.LogError(message);
        }

        public static void ErrorOnce(string key, string message)
        {
            if (_onceKeys.Add(key))
                Error(message);
        }
}
