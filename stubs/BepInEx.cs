// Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class and its
// logger, which writes each line to the console. Only what the plug-in calls.
using System;
using System.Linq;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public abstract class BaseUnityPlugin
    {
        /// <summary>
        /// A log source named after the plug-in's attribute.
        /// </summary>
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttributes(typeof(BepInPlugin), false).Cast<BepInPlugin>().FirstOrDefault();

            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32
    }

    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data)
        {
            Console.WriteLine($"[{level,-7}:{SourceName,12}] {data}");
        }
    }
}
