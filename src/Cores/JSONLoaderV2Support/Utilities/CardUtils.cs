using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DiskCardGame;
using InscryptionAPI.Card;
using JSONLoader3.Subperipheral.ImageHandling;
using V1CardUtils = JSONLoader3.Cores.JSONLoaderV1Support.Utilities.CardUtils;

namespace JSONLoader3.Cores.JSONLoaderV2Support.Utilities
{
    /// <summary>
    /// The card core behind both card interfaces. They share one registry of cards; each keeps the
    /// definitions it loaded in its own cache, and a name stands in one cache at most.
    /// </summary>
    public static class CardUtils
    {
        public static readonly List<CardDefinition> allJLDR2CardsPublic = new List<CardDefinition>();

        private static IEnumerable<List<CardDefinition>> Caches
        {
            get
            {
                return new[] { V1CardUtils.allJLDRCardsPublic, allJLDR2CardsPublic };
            }
        }

        /// <summary>
        /// A card that a mod registered, by full name, or null.
        /// </summary>
        internal static CardInfo Find(string fullName)
        {
            return CardManager.NewCards.FirstOrDefault(x => x.name == fullName);
        }

        /// <summary>
        /// A registered card or, failing that, a base-game card, by name, or null.
        /// </summary>
        internal static CardInfo FindAny(string name)
        {
            return Find(name) ?? CardLoader.GetCardByName(name);
        }

        /// <summary>
        /// The card definition in the JSON with its name made full, or null, logged, when it has no
        /// name, negative health or an unknown temple.
        /// </summary>
        internal static CardDefinition Read(string json)
        {
            var definition = DefinitionUtils.Parse(json)?.ToObject<CardDefinition>();

            if (definition == null ||
                string.IsNullOrEmpty(definition.name) ||
                definition.baseHealth < 0 ||
                definition.temple != null && !Enum.TryParse(definition.temple, true, out CardTemple _))
            {
                JSONLoader3.FormatLogger("Warning", "CardUtils", "Refused card: it needs a name, health of 0 or more and a known temple.");
                return null;
            }

            definition.name = definition.FullName;
            return definition;
        }

        /// <summary>
        /// Registers the card in the JSON, or updates the registered card of that name, and caches
        /// its definition; null when the JSON is refused.
        /// </summary>
        internal static CardInfo Parse(List<CardDefinition> cache, string json, Assembly plugin)
        {
            return Load(cache, Read(json), plugin);
        }

        /// <summary>
        /// Rebuilds the registered card fullName from JSON that defines that card; null when the
        /// card is not registered or the JSON is refused or names another card.
        /// </summary>
        internal static CardInfo Reload(List<CardDefinition> cache, string fullName, string json, Assembly plugin)
        {
            var definition = Find(fullName) == null ? null : Read(json);

            return definition?.name == fullName ? Load(cache, definition, plugin) : null;
        }

        private static CardInfo Load(List<CardDefinition> cache, CardDefinition definition, Assembly plugin)
        {
            if (definition == null)
                return null;

            definition.pluginFolder = DefinitionUtils.PluginFolder(plugin);
            var card = Register(definition);

            foreach (var each in Caches)
                each.RemoveAll(x => x.name == definition.name);

            cache.Add(definition);
            ResolveEvolutions();
            return card;
        }

        /// <summary>
        /// Unregisters the card and drops its definition, so the full reload leaves it out.
        /// </summary>
        internal static bool Remove(string fullName)
        {
            var card = Find(fullName);

            if (card == null)
                return false;

            CardManager.NewCards.Remove(card);

            foreach (var cache in Caches)
                cache.RemoveAll(x => x.name == fullName);

            return true;
        }

        /// <summary>
        /// Holds the edit in the cached definition it names; false when none is cached.
        /// </summary>
        internal static bool Modify(string json)
        {
            var edit = DefinitionUtils.Parse(json);

            return edit != null && DefinitionUtils.ApplyEdit(Caches.SelectMany(x => x), edit);
        }

        /// <summary>
        /// Re-applies every cached definition onto its card, registering anew a card that is gone.
        /// </summary>
        internal static void ReloadCache()
        {
            foreach (var definition in Caches.SelectMany(x => x))
                Register(definition);

            ResolveEvolutions();
        }

        private static CardInfo Register(CardDefinition definition)
        {
            var card = Find(definition.name) ?? new CardInfo();

            card.name = definition.name;
            card.displayedName = definition.displayedName;
            card.baseAttack = definition.baseAttack;
            card.baseHealth = definition.baseHealth;
            card.cost = definition.bloodCost;
            card.temple = definition.temple == null
                ? CardTemple.Nature
                : (CardTemple)Enum.Parse(typeof(CardTemple), definition.temple, true);
            card.portraitTex = string.IsNullOrEmpty(definition.texture)
                ? null
                : ScanImages.ParseImage(definition.pluginFolder, definition.texture);
            card.evolveParams = null;

            if (!CardManager.NewCards.Contains(card))
                CardManager.NewCards.Add(card);

            return card;
        }

        /// <summary>
        /// Points each cached card at the card it evolves into, once both are registered, so two
        /// cards may name each other in either order.
        /// </summary>
        private static void ResolveEvolutions()
        {
            foreach (var definition in Caches.SelectMany(x => x).Where(x => !string.IsNullOrEmpty(x.evolveIntoName)))
            {
                var card = Find(definition.name);
                var evolution = FindAny(definition.evolveIntoName);

                if (card != null && evolution != null)
                    card.evolveParams = new EvolveParams { evolution = evolution, turnsToEvolve = definition.evolveTurns };
            }
        }
    }
}
