using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using DiskCardGame;
using JSONLoader3.Cores.JSONLoaderV2Support.Utilities;

namespace JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV2Support
{
    /// <summary>
    /// The starter-deck interface for other plug-ins. Each call takes a JSON object holding a
    /// decks array; decks are found by full name, modPrefix_name.
    /// </summary>
    public static class StarterDeckAPI
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AddDecks(string json)
        {
            return DeckUtils.Load(json, Assembly.GetCallingAssembly()) != null;
        }

        public static bool ContainsDeck(string fullName)
        {
            return DeckUtils.Find(fullName) != null;
        }

        public static StarterDeckInfo FetchDeck(string fullName)
        {
            return DeckUtils.Find(fullName);
        }

        public static bool ValidateDecks(string json)
        {
            return DeckUtils.Read(json) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<StarterDeckInfo> ParseDecks(string json)
        {
            return DeckUtils.Load(json, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Rebuilds the deck from a decks array holding its entry alone; null otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StarterDeckInfo ReloadDeck(string fullName, string json)
        {
            return DeckUtils.Reload(fullName, json, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Holds the edits (fieldsToEdit of each deck named by full name) until the full reload.
        /// </summary>
        public static bool ModifyDecks(string json)
        {
            return DeckUtils.Modify(json);
        }
    }
}
