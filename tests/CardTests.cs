/*
 * Exercises the card interfaces through entries built by Json.Card under the shared "UnitTests"
 * prefix. A card added through one interface is seen, cached and removed through the other.
 * Reloading rewrites the registered card in place. Invalid entries are refused, and validation
 * registers nothing. Evolutions link in either parse order, and the legacy batch calls keep one
 * result per input. Each test uses names of its own because the registries are static and outlive
 * a single test.
 */
using System.Linq;
using Xunit;
using V1 = JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV1Support.CardAPI;
using V2 = JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV2Support.CardAPI;
using V1Cache = JSONLoader3.Cores.JSONLoaderV1Support.Utilities.CardUtils;

namespace Tests
{
    public class CardTests
    {
        [Fact]
        public void CardAddedThroughOneInterfaceIsSharedWithTheOther()
        {
            // Json.Card gives name "Shared" and modPrefix "UnitTests", and the card is found as
            // "UnitTests_Shared", so full names join prefix and name with an underscore.
            Assert.True(V1.AddCard(Json.Card("Shared", 2)));
            Assert.Equal(2, V2.FetchCard("UnitTests_Shared").baseAttack);
            Assert.Single(V1Cache.allJLDRCardsPublic, x => x.name == "UnitTests_Shared");

            // Once removed through V2, the card is gone for V1 as well, and removing it a second
            // time returns false rather than failing.
            Assert.True(V2.RemoveCard("UnitTests_Shared"));
            Assert.False(V1.ContainsCard("UnitTests_Shared"));
            Assert.False(V1.RemoveCard("UnitTests_Shared"));
            Assert.DoesNotContain(V1Cache.allJLDRCardsPublic, x => x.name == "UnitTests_Shared");
        }

        [Fact]
        public void ReloadRebuildsOnlyTheRegisteredCardItNames()
        {
            // ParseCard registers the card and returns the registered object, which the reload
            // below must hand back unchanged in identity.
            var card = V2.ParseCard(Json.Card("Reload", 1));

            Assert.Same(card, V2.ReloadCard("UnitTests_Reload", Json.Card("Reload", 5)));
            Assert.Equal(5, card.baseAttack);
            // JSON for a different card than the name asked for gives null, and so does an
            // unregistered name, which stays unregistered.
            Assert.Null(V2.ReloadCard("UnitTests_Reload", Json.Card("Other", 6)));
            Assert.Null(V2.ReloadCard("UnitTests_Unknown", Json.Card("Unknown")));
            Assert.False(V2.ContainsCard("UnitTests_Unknown"));
        }

        [Fact]
        public void InvalidCardIsRefusedAndValidationRegistersNothing()
        {
            // Health -1, an unknown temple string and text that is not JSON are each refused with
            // false or null.
            Assert.False(V1.ValidateCard(Json.Card("Negative", 1, -1)));
            Assert.Null(V2.ParseCard(Json.Card("Negative", 1, -1)));
            Assert.Null(V2.ParseCard(Json.Card("NoTemple", more: @", ""temple"": ""Nowhere""")));
            Assert.Null(V2.ParseCard("not json"));
            Assert.True(V2.ValidateCard(Json.Card("Valid")));
            // ValidateCard accepted UnitTests_Valid above, yet none of these names is registered
            // afterwards.
            Assert.False(V2.ContainsCard("UnitTests_Negative") || V2.ContainsCard("UnitTests_NoTemple") || V2.ContainsCard("UnitTests_Valid"));
        }

        [Fact]
        public void EvolutionsResolveOnceBothCardsExist()
        {
            // A names B before B exists, so its link stays null; parsing B then fills A's link
            // with 2 turns and B's link back to A.
            var a = V2.ParseCard(Json.Card("EvolveA", more: @", ""evolveIntoName"": ""UnitTests_EvolveB"", ""evolveTurns"": 2"));

            Assert.Null(a.evolveParams);

            var b = V2.ParseCard(Json.Card("EvolveB", more: @", ""evolveIntoName"": ""UnitTests_EvolveA"""));

            Assert.Same(b, a.evolveParams.evolution);
            Assert.Equal(2, a.evolveParams.turnsToEvolve);
            Assert.Same(a, b.evolveParams.evolution);
        }

        [Fact]
        public void LegacyBatchParsesInOrder()
        {
            // The middle entry has health -1 and keeps its slot as null, so results line up with
            // inputs by index.
            var cards = JSONLoader3.JSONLoaderAPI.ParseCards(new[] { Json.Card("BatchB"), Json.Card("BatchA", 1, -1), Json.Card("BatchC") });

            Assert.Equal(new[] { "UnitTests_BatchB", null, "UnitTests_BatchC" }, cards.Select(x => x?.name));
            // False here because BatchE is invalid, even though BatchD is valid.
            Assert.False(JSONLoader3.JSONLoaderAPI.AddCards(new[] { Json.Card("BatchD"), Json.Card("BatchE", 1, -1) }));
        }
    }
}
