using System.Reflection;
using System.Runtime.CompilerServices;
using DiskCardGame;
using JSONLoader3.Cores.JSONLoaderV2Support.Utilities;

namespace JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV2Support
{
    /// <summary>
    /// The V2 card interface for other plug-ins. Cards it loads are cached in
    /// CardUtils.allJLDR2CardsPublic; the other members are CardInterface's. Image paths are relative to
    /// the calling plug-in's folder.
    /// </summary>
    public abstract class CardAPI : CardInterface
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AddCard(string json)
        {
            return CardUtils.Parse(CardUtils.allJLDR2CardsPublic, json, Assembly.GetCallingAssembly()) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CardInfo ParseCard(string json)
        {
            return CardUtils.Parse(CardUtils.allJLDR2CardsPublic, json, Assembly.GetCallingAssembly());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CardInfo ReloadCard(string fullName, string json)
        {
            return CardUtils.Reload(CardUtils.allJLDR2CardsPublic, fullName, json, Assembly.GetCallingAssembly());
        }
    }
}
