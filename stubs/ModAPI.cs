// Stand-in for the other mod whose API the plug-in imports: its registries of the cards, starter
// decks and tribes that mods add, which the plug-in adds to and removes from.
using System.Collections.Generic;
using DiskCardGame;
using UnityEngine;

namespace InscryptionAPI.Card
{
    public static class CardManager
    {
        public static readonly List<CardInfo> NewCards = new List<CardInfo>();
    }

    public static class TribeManager
    {
        public class TribeInfo
        {
            public string guid;
            public string name;
            public Sprite icon;
            public bool tribeChoice;
        }

        public static readonly List<TribeInfo> NewTribes = new List<TribeInfo>();
    }
}

namespace InscryptionAPI.Ascension
{
    public static class StarterDeckManager
    {
        public static readonly List<StarterDeckInfo> AllDeckInfos = new List<StarterDeckInfo>();
    }
}
