using System.Collections.Generic;

namespace JSONLoader3.Cores.JSONLoaderV1Support.Utilities
{
    /// <summary>
    /// The cards loaded through the V1 interface; the V2 card core loads and reloads them.
    /// </summary>
    public static class CardUtils
    {
        public static readonly List<CardDefinition> allJLDRCardsPublic = new List<CardDefinition>();
    }
}
