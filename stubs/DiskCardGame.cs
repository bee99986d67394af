// Stand-in for the card game: its card and starter-deck types with the members the plug-in sets
// and reads, and its card library holding the base-game cards that decks name, Stoat and Wolf.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DiskCardGame
{
    public enum CardTemple
    {
        Nature,
        Undead,
        Tech,
        Wizard
    }

    public class EvolveParams
    {
        public CardInfo evolution;
        public int turnsToEvolve = 1;
    }

    public class CardInfo
    {
        public string name;
        public string displayedName;
        public int baseAttack;
        public int baseHealth;
        public int cost;
        public CardTemple temple;
        public Sprite portraitTex;
        public EvolveParams evolveParams;

        public CardInfo Clone()
        {
            return (CardInfo)MemberwiseClone();
        }
    }

    public class StarterDeckInfo
    {
        public string name;
        public string title;
        public Sprite iconSprite;
        public List<CardInfo> cards = new List<CardInfo>();
    }

    public static class CardLoader
    {
        private static readonly List<CardInfo> baseGameCards = new List<CardInfo>
        {
            new CardInfo { name = "Stoat", displayedName = "Stoat", baseAttack = 1, baseHealth = 3, cost = 1 },
            new CardInfo { name = "Wolf", displayedName = "Wolf", baseAttack = 3, baseHealth = 2, cost = 2 }
        };

        /// <summary>
        /// A copy of the base-game card of that name, or null.
        /// </summary>
        public static CardInfo GetCardByName(string name)
        {
            return baseGameCards.FirstOrDefault(x => x.name == name)?.Clone();
        }
    }
}
