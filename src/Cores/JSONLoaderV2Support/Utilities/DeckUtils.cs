using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DiskCardGame;
using InscryptionAPI.Ascension;
using JSONLoader3.Subperipheral.ImageHandling;
using Newtonsoft.Json.Linq;

namespace JSONLoader3.Cores.JSONLoaderV2Support.Utilities
{
    /// <summary>
    /// The starter-deck core: reads decks arrays, registers their decks in the deck registry and
    /// caches the entries, by full name, for the full reload.
    /// </summary>
    public static class DeckUtils
    {
        public static readonly List<DeckDefinition> allJLDR2DecksPublic = new List<DeckDefinition>();

        internal static StarterDeckInfo Find(string fullName)
        {
            return StarterDeckManager.AllDeckInfos.FirstOrDefault(x => x.name == fullName);
        }

        /// <summary>
        /// The entries of the decks array with their names made full, or null when there are none
        /// or one has no name.
        /// </summary>
        internal static List<DeckDefinition> Read(string json)
        {
            var entries = DefinitionUtils.ReadEntries<DeckDefinition>(json, "decks", x => !string.IsNullOrEmpty(x.name));

            entries?.ForEach(x => x.name = x.FullName);
            return entries;
        }

        internal static List<StarterDeckInfo> Load(string json, Assembly plugin)
        {
            return DefinitionUtils.Load(allJLDR2DecksPublic, Read(json), plugin, Register);
        }

        internal static StarterDeckInfo Reload(string fullName, string json, Assembly plugin)
        {
            return DefinitionUtils.Reload(allJLDR2DecksPublic, fullName, Read(json), plugin, Register, Find);
        }

        /// <summary>
        /// Holds each edit of the decks array in the cached deck it names; false when one names no
        /// cached deck.
        /// </summary>
        internal static bool Modify(string json)
        {
            var edits = DefinitionUtils.Parse(json)?["decks"];

            return edits != null && edits.Children<JObject>().ToList()
                .All(x => DefinitionUtils.ApplyEdit(allJLDR2DecksPublic, x));
        }

        internal static void ReloadCache()
        {
            allJLDR2DecksPublic.ForEach(x => Register(x));
        }

        /// <summary>
        /// Updates the registered deck of the entry's name, or registers a new one. Its cards are
        /// looked up in the listed order, among the registered cards first, then the game's.
        /// </summary>
        private static StarterDeckInfo Register(DeckDefinition definition)
        {
            var deck = Find(definition.name) ?? new StarterDeckInfo();

            deck.name = definition.name;
            deck.title = definition.title;
            deck.cards = (definition.cards ?? new string[0]).Select(CardUtils.FindAny).ToList();
            deck.iconSprite = string.IsNullOrEmpty(definition.iconTexture)
                ? null
                : ScanImages.ParseImage(definition.pluginFolder, definition.iconTexture);

            if (!StarterDeckManager.AllDeckInfos.Contains(deck))
                StarterDeckManager.AllDeckInfos.Add(deck);

            return deck;
        }
    }
}
