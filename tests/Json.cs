namespace Tests
{
    /// <summary>
    /// Entries in the plug-in's JSON formats, under the tests' own prefix.
    /// </summary>
    internal static class Json
    {
        internal const string Prefix = "UnitTests";

        internal static string Card(string name, int attack = 1, int health = 1, string more = "")
        {
            return $@"{{ ""name"": ""{name}"", ""modPrefix"": ""{Prefix}"", ""baseAttack"": {attack}, ""baseHealth"": {health}{more} }}";
        }

        internal static string Deck(string name, string title)
        {
            return $@"{{ ""name"": ""{name}"", ""modPrefix"": ""{Prefix}"", ""title"": ""{title}"", ""cards"": [""{Prefix}_DeckCard"", ""Stoat"", ""Wolf""] }}";
        }

        internal static string Tribe(string name, bool choice)
        {
            return $@"{{ ""name"": ""{name}"", ""guid"": ""{Prefix}"", ""tribeIcon"": ""base64:{System.Convert.ToBase64String(Png(1))}"", ""appearInTribeChoices"": {(choice ? "true" : "false")} }}";
        }

        internal static string Array(string key, params string[] entries)
        {
            return $@"{{ ""{key}"": [{string.Join(",", entries)}] }}";
        }

        /// <summary>
        /// The start of a PNG of that width: its signature and header chunk.
        /// </summary>
        internal static byte[] Png(byte width)
        {
            return new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, width, 0, 0, 0, 1 };
        }
    }
}
