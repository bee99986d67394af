using System;
using JSONLoader3.Cores.JSONLoaderV2Support.Utilities;
using JSONLoader3.Subperipheral.PostLoadUtils;

namespace JSONLoader3.Subperipheral.ReloadUtils
{
    public static class ReloadableHandler
    {
        /// <summary>
        /// Drops the queued operations, so the startup ones do not run again, and re-applies every
        /// cached card, deck and tribe, held edits included, onto the registered items, registering
        /// anew those that are gone. The work is the same with or without sceneReload. False, logged,
        /// when an entry fails to apply.
        /// </summary>
        public static bool ReloadAll(bool sceneReload)
        {
            OperationStorage.allAPICallsPublic.Clear();
            OperationStorage.allReturningCallsPublic.Clear();

            try
            {
                CardUtils.ReloadCache();
                DeckUtils.ReloadCache();
                TribeUtils.ReloadCache();
                return true;
            }
            catch (Exception x)
            {
                JSONLoader3.FormatLogger("Error", "ReloadableHandler", $"Reload failed: {x}");
                return false;
            }
        }
    }
}
