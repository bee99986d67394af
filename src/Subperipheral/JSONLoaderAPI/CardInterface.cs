using DiskCardGame;
using JSONLoader3.Cores.JSONLoaderV2Support.Utilities;

namespace JSONLoader3.Subperipheral.JSONLoaderAPI
{
    /// <summary>
    /// What the card interfaces share, called through either one: they share one registry of
    /// cards, so a card loaded through one is found, edited and removed through the other.
    /// </summary>
    public abstract class CardInterface
    {
        public static bool ContainsCard(string fullName)
        {
            return CardUtils.Find(fullName) != null;
        }

        public static CardInfo FetchCard(string fullName)
        {
            return CardUtils.Find(fullName);
        }

        /// <summary>
        /// Whether the JSON is a card that would load; registers nothing.
        /// </summary>
        public static bool ValidateCard(string json)
        {
            return CardUtils.Read(json) != null;
        }

        public static bool RemoveCard(string fullName)
        {
            return CardUtils.Remove(fullName);
        }

        /// <summary>
        /// Holds the edit (fieldsToEdit of the card named by full name) until the full reload.
        /// </summary>
        public static bool ModifyCard(string json)
        {
            return CardUtils.Modify(json);
        }
    }
}
