/*
 * Checks starter decks and tribes through the V2 interfaces. Decks must resolve their card names
 * in order, and tribes must be the same instances the registries hold. Reloading must change only
 * the single named entry and keep its instance.
 */
using System.Linq;
using InscryptionAPI.Ascension;
using InscryptionAPI.Card;
using JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV2Support;
using Xunit;

namespace Tests
{
    public class DeckTribeTests
    {
        [Fact]
        public void DeckCardsResolveInOrderAndReloadChangesOneEntry()
        {
            // The deck entries list UnitTests_DeckCard, so that card must be registered before the
            // decks are added.
            CardAPI.AddCard(Json.Card("DeckCard"));
            Assert.True(StarterDeckAPI.AddDecks(Json.Array("decks", Json.Deck("DeckA", "A"), Json.Deck("DeckB", "B"))));

            var deck = StarterDeckAPI.FetchDeck("UnitTests_DeckA");

            Assert.Same(deck, StarterDeckManager.AllDeckInfos.Single(x => x.name == "UnitTests_DeckA"));
            // The mod card and the base-game Stoat and Wolf resolve in the order the deck lists
            // them.
            Assert.Equal(new[] { "UnitTests_DeckCard", "Stoat", "Wolf" }, deck.cards.Select(x => x.name));

            // A decks array holding only the named deck updates that deck in place and leaves
            // DeckB's title "B".
            Assert.Same(deck, StarterDeckAPI.ReloadDeck("UnitTests_DeckA", Json.Array("decks", Json.Deck("DeckA", "A2"))));
            Assert.Equal("A2", deck.title);
            Assert.Equal("B", StarterDeckAPI.FetchDeck("UnitTests_DeckB").title);
            // Two entries, or only some other deck, give null and change nothing.
            Assert.Null(StarterDeckAPI.ReloadDeck("UnitTests_DeckA", Json.Array("decks", Json.Deck("DeckA", "A3"), Json.Deck("DeckB", "B3"))));
            Assert.Null(StarterDeckAPI.ReloadDeck("UnitTests_DeckA", Json.Array("decks", Json.Deck("DeckB", "B4"))));
            Assert.Equal("B", StarterDeckAPI.FetchDeck("UnitTests_DeckB").title);
            Assert.True(StarterDeckAPI.ValidateDecks(Json.Array("decks", Json.Deck("DeckValid", "V"))));
            // An empty decks array fails validation. Validating DeckValid above did not register
            // it.
            Assert.False(StarterDeckAPI.ValidateDecks(Json.Array("decks")));
            Assert.False(StarterDeckAPI.ContainsDeck("UnitTests_DeckValid"));
        }

        [Fact]
        public void TribeStaysTheRegisteredInstanceThroughReload()
        {
            // ParseTribes returns tribes in array order, and a tribe is fetched by guid,
            // underscore, then name.
            var tribes = TribeAPI.ParseTribes(Json.Array("tribes", Json.Tribe("TribeA", false), Json.Tribe("TribeB", false)));
            var tribe = TribeAPI.FetchTribe("UnitTests_TribeA");

            Assert.Same(tribes[0], tribe);
            Assert.Same(tribe, TribeManager.NewTribes.Single(x => x.guid == "UnitTests" && x.name == "TribeA"));
            // The icon comes from base64 of Json.Png(1), so its width of 1 is read from the PNG
            // header.
            Assert.Equal(1, tribe.icon.texture.width);

            // Reload keeps the instance and sets tribeChoice. TribeB is untouched, and an unknown
            // tribe gives null and is not added.
            Assert.Same(tribe, TribeAPI.ReloadTribe("UnitTests_TribeA", Json.Array("tribes", Json.Tribe("TribeA", true))));
            Assert.True(tribe.tribeChoice);
            Assert.False(TribeAPI.FetchTribe("UnitTests_TribeB").tribeChoice);
            Assert.Null(TribeAPI.ReloadTribe("UnitTests_TribeC", Json.Array("tribes", Json.Tribe("TribeC", true))));
            Assert.False(TribeAPI.ContainsTribe("UnitTests_TribeC"));
        }
    }
}
