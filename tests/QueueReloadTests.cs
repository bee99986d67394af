/*
 * Checks the post-load queue and the full reload. Operations must run lowest priority first, and
 * conditioned ones only once their condition holds. Legacy removals take effect only when the
 * queue runs. Edits made through Modify calls are held until ReloadAll, which also restores
 * removed cards without duplicating any and empties the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JSONLoader3.Cores.JSONLoaderV2Support.Utilities;
using JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV2Support;
using JSONLoader3.Subperipheral.PostLoadUtils;
using JSONLoader3.Subperipheral.ReloadUtils;
using Xunit;

namespace Tests
{
    public class QueueReloadTests
    {
        /// <summary>
        /// Passing typeof(Action) with the action as the only argument lets Execute pick that
        /// argument by type and invoke it.
        /// </summary>
        private static void Queue(int priority, Action action, Func<bool> condition = null)
        {
            OperationManager.QueueOperation(new CallOperation(Operator.PluginExecution, typeof(Action), new List<object> { action }, priority, condition));
        }

        [Fact]
        public void QueueRunsLowestPriorityFirstAndWaitsForConditions()
        {
            var order = new List<string>();
            var flag = false;

            CardAPI.AddCard(Json.Card("Deferred"));
            // Priorities sit at the int extremes. The "gated" operation waits on flag, which only
            // "last" sets, so it runs after "last" despite its lower number.
            Queue(int.MaxValue - 1, () => order.Add("gated"), () => flag);
            Queue(int.MaxValue, () => { order.Add("last"); flag = true; });
            Queue(int.MinValue, () => order.Add("first:" + CardAPI.ContainsCard("UnitTests_Deferred")));
            // The legacy removal is deferred: the card is still present right after. When the
            // queue runs, the removal lands between the int.MinValue and int.MaxValue - 2
            // operations, giving "first:True" then "after removal:False".
            JSONLoader3.JSONLoaderAPI.RemoveCard("UnitTests_Deferred");
            Queue(int.MaxValue - 2, () => order.Add("after removal:" + CardAPI.ContainsCard("UnitTests_Deferred")));
            Queue(0, () => order.Add("never"), () => false);

            Assert.True(CardAPI.ContainsCard("UnitTests_Deferred"));

            // The operation whose condition is always false is logged and dropped, so both lists
            // end empty.
            OperationManager.ExecuteOperations();

            Assert.Equal(new[] { "first:True", "after removal:False", "last", "gated" }, order);
            Assert.Empty(OperationStorage.allAPICallsPublic);
            Assert.Empty(OperationStorage.allReturningCallsPublic);
        }

        [Fact]
        public void ReloadAppliesHeldEditsAndRestoresWithoutCopies()
        {
            CardAPI.AddCard(Json.Card("Edited", 1));
            JSONLoader3.JSONLoaderAPI.AddCard(Json.Card("Restored"));
            StarterDeckAPI.AddDecks(Json.Array("decks", Json.Deck("EditedDeck", "Old")));
            JSONLoader3.JSONLoaderAPI.RemoveCard("UnitTests_Restored");
            // Running the queue applies Restored's removal. The empty operation queued next checks
            // that ReloadAll clears pending work.
            OperationManager.ExecuteOperations();
            Queue(0, () => { });

            // Both edits are accepted but held: baseAttack stays 1 until reload, and editing an
            // unknown card returns false.
            Assert.True(CardAPI.ModifyCard(@"{ ""name"": ""UnitTests_Edited"", ""fieldsToEdit"": [""baseAttack""], ""baseAttack"": 9 }"));
            Assert.True(StarterDeckAPI.ModifyDecks(@"{ ""decks"": [{ ""name"": ""UnitTests_EditedDeck"", ""fieldsToEdit"": [""title""], ""title"": ""New"" }] }"));
            Assert.False(CardAPI.ModifyCard(@"{ ""name"": ""UnitTests_Missing"", ""fieldsToEdit"": [""baseAttack""], ""baseAttack"": 9 }"));
            Assert.Equal(1, CardAPI.FetchCard("UnitTests_Edited").baseAttack);
            Assert.False(CardAPI.ContainsCard("UnitTests_Restored"));

            // After reload the held edits show (9, "New"), Restored is back, and Edited exists
            // once in both the registry and the cache.
            Assert.True(ReloadableHandler.ReloadAll(false));

            Assert.Equal(9, CardAPI.FetchCard("UnitTests_Edited").baseAttack);
            Assert.Equal("New", StarterDeckAPI.FetchDeck("UnitTests_EditedDeck").title);
            Assert.True(CardAPI.ContainsCard("UnitTests_Restored"));
            Assert.Single(InscryptionAPI.Card.CardManager.NewCards, x => x.name == "UnitTests_Edited");
            Assert.Single(CardUtils.allJLDR2CardsPublic, x => x.name == "UnitTests_Edited");
            Assert.Empty(OperationStorage.allAPICallsPublic);
        }
    }
}
