using System.Reflection;
using System.Runtime.CompilerServices;
using DiskCardGame;
using JSONLoader3.Cores.JSONLoaderV2Support.Utilities;
using V1CardUtils = JSONLoader3.Cores.JSONLoaderV1Support.Utilities.CardUtils;

namespace JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV1Support
{
    /// <summary>
    /// The V1 card interface for other plug-ins. Cards it loads are cached in
    /// V1CardUtils.allJLDRCardsPublic; the other members are CardInterface's. Image paths are relative to
    /// the calling plug-in's folder.
    /// </summary>
    public abstract class CardAPI : CardInterface
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AddCard(string json)
        {
            return CardUtils.Parse(V1CardUtils.allJLDRCardsPublic, json, Assembly.GetCallingAssembly()) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CardInfo ParseCard(string json)
        {
            return CardUtils.Parse(V1CardUtils.allJLDRCardsPublic, json, Assembly.GetCallingAssembly());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CardInfo ReloadCard(string fullName, string json)
        {
            return CardUtils.Reload(V1CardUtils.allJLDRCardsPublic, fullName, json, Assembly.GetCallingAssembly());
        }
    }
}
