using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using InscryptionAPI.Card;
using JSONLoader3.Cores.JSONLoaderV2Support.Utilities;

namespace JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV2Support
{
    /// <summary>
    /// The tribe interface for other plug-ins. Each call takes a JSON object holding a tribes
    /// array; tribes are found by guid_name.
    /// </summary>
    public static class TribeAPI
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AddTribes(string json)
        {
            return TribeUtils.Load(json, Assembly.GetCallingAssembly()) != null;
        }

        public static bool ContainsTribe(string fullName)
        {
            return TribeUtils.Find(fullName) != null;
        }

        public static TribeManager.TribeInfo FetchTribe(string fullName)
        {
            return TribeUtils.Find(fullName);
        }

        public static bool ValidateTribes(string json)
        {
            return TribeUtils.Read(json) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<TribeManager.TribeInfo> ParseTribes(string json)
        {
            return TribeUtils.Load(json, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Updates the tribe from a tribes array holding its entry alone; null otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TribeManager.TribeInfo ReloadTribe(string fullName, string json)
        {
            return TribeUtils.Reload(fullName, json, Assembly.GetCallingAssembly());
        }
    }
}
