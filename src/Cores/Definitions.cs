using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JSONLoader3.Cores
{
    /// <summary>
    /// What every loaded entry shares: the name it is found by and the plug-in it came from.
    /// </summary>
    public abstract class LoadedDefinition
    {
        public string name;

        /// <summary>
        /// Folder of the plug-in that loaded the entry; image paths are relative to it.
        /// </summary>
        [JsonIgnore]
        public string pluginFolder;

        public abstract string FullName { get; }
    }

    /// <summary>
    /// What card and deck entries share. A loaded entry's name is its full name, modPrefix_name;
    /// an edit entry names its target by full name and lists the fields it copies in fieldsToEdit.
    /// </summary>
    public abstract class JLDRDefinition : LoadedDefinition
    {
        public string modPrefix;
        public string[] fieldsToEdit;

        /// <summary>
        /// modPrefix_name, or name alone when it has no prefix or already carries it.
        /// </summary>
        public override string FullName
        {
            get
            {
                return string.IsNullOrEmpty(modPrefix) || name.StartsWith(modPrefix + "_")
                    ? name
                    : modPrefix + "_" + name;
            }
        }
    }

    public class CardDefinition : JLDRDefinition
    {
        public string displayedName;
        public int baseAttack;
        public int baseHealth;
        public int bloodCost;
        public string temple;
        public string texture;
        public string evolveIntoName;
        public int evolveTurns = 1;
    }

    public class DeckDefinition : JLDRDefinition
    {
        public string title;
        public string[] cards;
        public string iconTexture;
    }

    public class TribeDefinition : LoadedDefinition
    {
        public string guid;
        public string tribeIcon;
        public bool appearInTribeChoices;

        public override string FullName
        {
            get
            {
                return guid + "_" + name;
            }
        }
    }

    internal static class DefinitionUtils
    {
        internal static string PluginFolder(Assembly plugin)
        {
            return Path.GetDirectoryName(plugin.Location);
        }

        /// <summary>
        /// The JSON object in the text, or null, logged, when the text is not one.
        /// </summary>
        internal static JObject Parse(string json)
        {
            try
            {
                return JObject.Parse(json);
            }
            catch (JsonException x)
            {
                JSONLoader3.FormatLogger("Error", "JSONLoader", $"Cannot read JSON: {x.Message}");
                return null;
            }
        }

        /// <summary>
        /// The entries of the array under key, or null, logged, when there are none or one of
        /// them breaks the rules.
        /// </summary>
        internal static List<T> ReadEntries<T>(string json, string key, Func<T, bool> isValid)
        {
            var entries = Parse(json)?[key]?.ToObject<List<T>>();

            if (entries != null && entries.Count > 0 && entries.All(x => x != null && isValid(x)))
                return entries;

            JSONLoader3.FormatLogger("Warning", "JSONLoader", $"Refused {key}: an entry is missing its name or breaks the rules.");
            return null;
        }

        /// <summary>
        /// Registers each entry, or updates the registered item of its name, and caches it in place
        /// of an earlier entry of that name; null when the entries were refused.
        /// </summary>
        internal static List<TItem> Load<TDefinition, TItem>(List<TDefinition> cache, List<TDefinition> entries, Assembly plugin, Func<TDefinition, TItem> register)
            where TDefinition : LoadedDefinition
        {
            if (entries == null)
                return null;

            var items = new List<TItem>();

            foreach (var entry in entries)
            {
                entry.pluginFolder = PluginFolder(plugin);
                items.Add(register(entry));
                cache.RemoveAll(x => x.FullName == entry.FullName);
                cache.Add(entry);
            }

            return items;
        }

        /// <summary>
        /// Rebuilds the registered item fullName from entries that hold that one entry alone;
        /// null, logged, when the item is not registered or the entries are other than that.
        /// </summary>
        internal static TItem Reload<TDefinition, TItem>(List<TDefinition> cache, string fullName, List<TDefinition> entries, Assembly plugin, Func<TDefinition, TItem> register, Func<string, TItem> find)
            where TDefinition : LoadedDefinition
            where TItem : class
        {
            if (find(fullName) != null && entries?.Count == 1 && entries[0].FullName == fullName)
                return Load(cache, entries, plugin, register)[0];

            JSONLoader3.FormatLogger("Warning", "JSONLoader", $"Cannot reload {fullName}: it must be registered and be the one entry given.");
            return null;
        }

        /// <summary>
        /// Copies the fields that the edit lists onto the cached definition that it names. The
        /// registered item changes only when the full reload re-applies the cache.
        /// </summary>
        internal static bool ApplyEdit(IEnumerable<JLDRDefinition> cache, JObject edit)
        {
            var target = cache.FirstOrDefault(x => x.name == (string)edit["name"]);

            if (target == null || edit["fieldsToEdit"] == null)
                return false;

            var fields = new JObject();

            foreach (var field in edit["fieldsToEdit"].Values<string>())
                fields[field] = edit[field];

            JsonSerializer.CreateDefault().Populate(fields.CreateReader(), target);
            return true;
        }
    }
}
