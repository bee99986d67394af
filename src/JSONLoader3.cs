using System;
using BepInEx;
using BepInEx.Logging;
using JSONLoader.API;
using JSONLoader3.Subperipheral.PostLoadUtils;

namespace JSONLoader3
{
    /// <summary>
    /// The plug-in. The loader wakes it, which runs the startup tests; the game then starts it,
    /// which runs the post-load operations queued until then.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class JSONLoader3 : BaseUnityPlugin
    {
        public const string PluginGuid = "JSONLoader3";
        public const string PluginName = "JSONLoader3";
        public const string PluginVersion = "3.0.0";

        /// <summary>
        /// The plug-in's log once it is awake; before that, a source of the same name.
        /// </summary>
        private static ManualLogSource log = new ManualLogSource(PluginName);

        private void Awake()
        {
            log = Logger;
            APITests.RunTests();
        }

        private void Start()
        {
            OperationManager.ExecuteOperations();
        }

        /// <summary>
        /// Logs "[source] message" at the named level (Info, Warning, Error, ...); an unknown level
        /// logs as Info.
        /// </summary>
        public static void FormatLogger(string level, string source, string message)
        {
            LogLevel logLevel;

            if (!Enum.TryParse(level, true, out logLevel))
                logLevel = LogLevel.Info;

            log.Log(logLevel, $"[{source}] {message}");
        }
    }
}
