using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using InscryptionAPI.Card;
using JSONLoader3.Subperipheral.ImageHandling;

namespace JSONLoader3.Cores.JSONLoaderV2Support.Utilities
{
    /// <summary>
    /// The tribe core: reads tribes arrays, registers their tribes, found by guid_name, and caches
    /// the entries for the full reload.
    /// </summary>
    public static class TribeUtils
    {
        public static readonly List<TribeDefinition> allJLDR2TribesPublic = new List<TribeDefinition>();

        internal static TribeManager.TribeInfo Find(string fullName)
        {
            return TribeManager.NewTribes.FirstOrDefault(x => x.guid + "_" + x.name == fullName);
        }

        /// <summary>
        /// The entries of the tribes array, or null when there are none or one lacks its name or
        /// guid.
        /// </summary>
        internal static List<TribeDefinition> Read(string json)
        {
            return DefinitionUtils.ReadEntries<TribeDefinition>(json, "tribes", x => !string.IsNullOrEmpty(x.name) && !string.IsNullOrEmpty(x.guid));
        }

        internal static List<TribeManager.TribeInfo> Load(string json, Assembly plugin)
        {
            return DefinitionUtils.Load(allJLDR2TribesPublic, Read(json), plugin, Register);
        }

        internal static TribeManager.TribeInfo Reload(string fullName, string json, Assembly plugin)
        {
            return DefinitionUtils.Reload(allJLDR2TribesPublic, fullName, Read(json), plugin, Register, Find);
        }

        internal static void ReloadCache()
        {
            allJLDR2TribesPublic.ForEach(x => Register(x));
        }

        /// <summary>
        /// Updates the registered tribe of the entry's guid and name, so it stays the same object,
        /// or registers a new one.
        /// </summary>
        private static TribeManager.TribeInfo Register(TribeDefinition definition)
        {
            var tribe = Find(definition.FullName);

            if (tribe == null)
            {
                tribe = new TribeManager.TribeInfo { guid = definition.guid, name = definition.name };
                TribeManager.NewTribes.Add(tribe);
            }

            tribe.icon = string.IsNullOrEmpty(definition.tribeIcon)
                ? null
                : ScanImages.ParseImage(definition.pluginFolder, definition.tribeIcon);
            tribe.tribeChoice = definition.appearInTribeChoices;
            return tribe;
        }
    }
}
