using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DiskCardGame;
using InscryptionAPI.Card;
using JSONLoader3.Cores.JSONLoaderV2Support.Utilities;
using JSONLoader3.Subperipheral.PostLoadUtils;
using V1CardUtils = JSONLoader3.Cores.JSONLoaderV1Support.Utilities.CardUtils;

namespace JSONLoader3
{
    /// <summary>
    /// The legacy card facade, kept for plug-ins written against the first loader. It loads cards
    /// into the V1 cache. Its removals are deferred to the post-load operations and unregister the
    /// card only, so the full reload brings it back from the cache.
    /// It stands in the plug-in's root namespace because JSONLoader3.Subperipheral.JSONLoaderAPI is
    /// the namespace of the versioned interfaces, and a class may not share its name.
    /// </summary>
    public static class JSONLoaderAPI
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AddCard(string json)
        {
            return ParseCards(new[] { json }, Assembly.GetCallingAssembly())[0] != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CardInfo ParseCard(string json)
        {
            return ParseCards(new[] { json }, Assembly.GetCallingAssembly())[0];
        }

        /// <summary>
        /// True when every card loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AddCards(string[] jsons)
        {
            return ParseCards(jsons, Assembly.GetCallingAssembly()).All(x => x != null);
        }

        /// <summary>
        /// The cards in the order given, null where one was refused.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<CardInfo> ParseCards(string[] jsons)
        {
            return ParseCards(jsons, Assembly.GetCallingAssembly());
        }

        private static List<CardInfo> ParseCards(string[] jsons, Assembly plugin)
        {
            return jsons.Select(x => CardUtils.Parse(V1CardUtils.allJLDRCardsPublic, x, plugin)).ToList();
        }

        public static void RemoveCard(string fullName)
        {
            RemoveCards(new[] { fullName });
        }

        /// <summary>
        /// Queues the removal at priority 0: after the operations at int.MinValue, before those at
        /// int.MaxValue.
        /// </summary>
        public static void RemoveCards(string[] fullNames)
        {
            OperationManager.QueueOperation(new CallOperation(Operator.PluginExecution, typeof(Action), new List<object>
            {
                new Action(() => CardManager.NewCards.RemoveAll(x => fullNames.Contains(x.name)))
            }, 0));
        }
    }
}
