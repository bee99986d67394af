// Stand-in for the mod loader and the game starting up: it finds the plug-in class in the
// plug-in's assembly, creates it and wakes it as the loader does, starts it as the game's first
// frame does (which runs the post-load operations), then reloads as a user would.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using JSONLoader.API;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "JSONLoader3.dll"));

            foreach (var type in assembly.GetTypes().Where(x => typeof(BaseUnityPlugin).IsAssignableFrom(x) && x.GetCustomAttribute<BepInPlugin>() != null))
            {
                var plugin = Activator.CreateInstance(type);

                Send(plugin, "Awake");
                Send(plugin, "Start");
            }

            APITests.RunReloadTests();
        }

        /// <summary>
        /// Calls the engine message of that name on the plug-in, if it has one.
        /// </summary>
        private static void Send(object plugin, string message)
        {
            plugin.GetType()
                  .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                  ?.Invoke(plugin, null);
        }
    }
}
