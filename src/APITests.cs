/*
 * Runs the loader's self-tests in two rounds and logs a pass and fail tally for each. RunTests
 * registers cards, decks and tribes right away, then queues plugin-execution operations: checks at
 * int.MinValue that cards due for removal are still present, RunPostLoadTests at int.MaxValue, and
 * RunReturningCallTests at int.MaxValue - 1 behind a flag that RunPostLoadTests sets as its last
 * step. RunReturningCallTests ends the startup round and reports it. RunReloadTests is a separate
 * round. It returns early unless startup has finished, and it runs once per session. It queues
 * edits, runs a full reload and checks that nothing was lost or duplicated. The static counters
 * and flags are shared by every method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using DiskCardGame;
using InscryptionAPI.Ascension;
using InscryptionAPI.Card;
using JSONLoader3;
using JSONLoader3.Cores.JSONLoaderV2Support.Utilities;
using JSONLoader3.Subperipheral;
using JSONLoader3.Subperipheral.ImageHandling;
using JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV2Support;
using JSONLoader3.Subperipheral.PostLoadUtils;
using JSONLoader3.Subperipheral.ReloadUtils;
using UnityEngine;
using CardAPI = JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV1Support.CardAPI;
using JSONLoaderV2Support = JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV2Support;

namespace JSONLoader.API
{
    /// <summary>
    /// A basic set of tests confirming that everything surrounding
    /// the JSONLoader APIs availability is present and accounted for.
    /// </summary>
    public static class APITests
    {
        /// <summary>
        /// Prefix for every generated card. GetFullName joins it to a bare name with an underscore.
        /// It matches the literal modPrefix and guid strings in the deck, evolution, portrait and
        /// tribe templates, and the tribe checks compare guid with it.
        /// </summary>
        private const string TestPrefix = "JSONLoaderShellTests";

        /// <summary>
        /// Pass and fail tallies shared by every RunTest call, nested ones included; RunTests and
        /// RunReloadTests zero them, so each ReportResults call covers one round.
        /// </summary>
        private static int passedTests;
        private static int failedTests;

        /// <summary>
        /// True once RunReturningCallTests has finished the startup round; RunTests sets it back to
        /// false, and RunReloadTests returns early while it is false.
        /// </summary>
        public static bool StartupTestsCompleted
        {
            get
            {
                return startupTestsCompleted;
            }
        }

        /// <summary>
        /// Mod prefix for edit entries. The entry's name still carries the TestPrefix full name, so
        /// the edit names an existing card or deck, and the reload round expects exactly one copy
        /// of each afterwards.
        /// </summary>
        private const string EditPrefix = "JSONLoaderShellEditTests";
        /// <summary>
        /// immediateTestsCompleted is the gate read by the queued returning-call operation;
        /// reloadTestsRun keeps RunReloadTests to one run until RunTests clears it.
        /// </summary>
        private static bool startupTestsCompleted, immediateTestsCompleted, reloadTestsRun;

        /// <summary>
        /// Base64 image data sent inline as the deck icon through a base64: prefix.
        /// </summary>
        private const string DeckPNG = "iVBORw0KGgoAAAANSUhEUgAAACMAAAAs" +
                                       "CAIAAABg7ZbbAAAAL0lEQVR4nO3NQQkAAAgEsK" +
                                       "tjJvPY2xaCMNh/qekbMZlMJpPJZDKZTCaTyWQyPZoW2FU6f6nDeIQAAAAASUVORK5CYII=";

        /// <summary>
        /// Base64 image data sent inline as the icon of every test tribe.
        /// </summary>
        private const string TribePNG = "iVBORw0KGgoAAAANSUhEUgAAAG0AAACVCAIAAADdW+N1AAABH0lEQVR4nO3QAQkAIQDAQIsZ5SPa0RA+OORgAcaNby6dN64fvBFHjqU4cizFkWMpjhxLceRYiiPHUhw5luLIsRRHjqU4cizFkWMpjhxLceRYiiPHUhw5luLIsRRHjqU4cizFkWMpjhxLceRYiiPHUhw5luLIsRRHjqU4cizFkWMpjhxLceRYiiPHUhw5luLIsRRHjqU4cizFkWMpjhxLceRYiiPHUhw5luLIsRRHjqU4cizFkWMpjhxLceRYiiPHUhw5luLIsRRHjqU4cizFkWMpjhxLceRYiiPHUhw5luLIsRRHjqU4cizFkWMpjhxLceRYiiPHUhw5luLIsRRHjqU4cizFkWMpjhxLceRYiiPHUhw5luLIsRRHjqU4/tMGxTMOF4PdeaYAAAAASUVORK5CYII=";

        /// <summary>
        /// Base64 image data written to disk as the portrait file in RunImageTests; the same string
        /// also feeds the two Base64-prefix checks.
        /// </summary>
        private const string PortraitPNG = "iVBORw0KGgoAAAANSUhEUgAAAHIAAABeCAIAAABw0ddnAAAAwElEQVR4nO3QAQkAIADAMKsY0nh2s4Qgl8EDnI25tq43nh98GVasnbBi7YQVayesWDthxdoJK9ZOWLF2woq1E1asnbBi7YQVayesWDthxdoJK9ZOWLF2woq1E1asnbBi7YQVayesWDthxdoJK9ZOWLF2woq1E1asnbBi7YQVayesWDthxdoJK9ZOWLF2woq1E1asnbBi7YQVayesWDthxdoJK9ZOWLF2woq1E1asnbBi7YQVayesWDthxdoJK9ZOBzWgcY5eU/zyAAAAAElFTkSuQmCC";

        /// <summary>
        /// Written over the portrait file to change its bytes; the changed-file check expects a new
        /// Sprite from it, so it must decode to bytes that differ from PortraitPNG.
        /// </summary>
        private const string ModifiedPortraitPNG = "iVBORw0KGgoAAAANSUhEUgAAAHIAAABeCAIAAABw0ddnAAAAwElEQVR4nO3QAQkAIADAMHOZw8I2s4Qgl8EDnI09l643nh98GVasnbBi7YQVayesWDthxdoJK9ZOWLF2woq1E1asnbBi7YQVayesWDthxdoJK9ZOWLF2woq1E1asnbBi7YQVayesWDthxdoJK9ZOWLF2woq1E1asnbBi7YQVayesWDthxdoJK9ZOWLF2woq1E1asnbBi7YQVayesWDthxdoJK9ZOWLF2woq1E1asnbBi7YQVayesWDthxdoJK9ZOBycDyg9JpaMZAAAAAElFTkSuQmCC";

        /// <summary>
        /// Builds a card definition with a bare name that lookups reach through GetFullName. For
        /// example, "V1Add" is fetched later as JSONLoaderShellTests_V1Add. The rejection tests
        /// pass health -1. Doubled braces in the verbatim interpolated string become literal JSON
        /// braces.
        /// </summary>
        private static string GenerateCardJSON(string name, int attack = 1, int health = 1)
        {
            return $@"{{
    ""name"": ""{name}"",
    ""modPrefix"": ""{TestPrefix}"",
    ""displayedName"": ""API Test Card"",
    ""baseAttack"": {attack},
    ""baseHealth"": {health},
    ""bloodCost"": 1,
    ""temple"": ""Nature""
}}";
        }

        /// <summary>
        /// Builds an edit entry whose fieldsToEdit lists only baseAttack. For example, V1Add with 7
        /// names JSONLoaderShellTests_V1Add, and after ReloadAll the reload round expects
        /// baseAttack 7 on that card.
        /// </summary>
        private static string GenerateCardModificationJSON(string name, int attack)
        {
            return $@"{{
    ""name"": ""{GetFullName(name)}"",
    ""modPrefix"": ""{EditPrefix}"",
    ""fieldsToEdit"": [""baseAttack""],
    ""baseAttack"": {attack}
}}";
        }

        /// <summary>
        /// Builds one deck entry whose cards list puts the qualified V2Add test card ahead of two
        /// base-game names; RunReturningCallTests checks that this order survives. The title
        /// parameter lets the reload test tell a reloaded entry from its sibling.
        /// </summary>
        private static string GenerateDeckEntry(string name,
            string title = "API Test Deck")
        {
            return $@"{{
    ""name"": ""{name}"",
    ""modPrefix"": ""JSONLoaderShellTests"",
    ""title"": ""{title}"",
    ""cards"": [""{GetFullName("V2Add")}"", ""Stoat"", ""Wolf""],
    ""iconTexture"": ""base64:{DeckPNG}"",
    ""unlockLevel"": 0
}}";
        }

        /// <summary>
        /// Wraps entries in a decks array, separated by a comma and a newline; with no entries the
        /// array is empty. The RELOAD rejection tests pass two entries.
        /// </summary>
        private static string GenerateDeckJSON(params string[] entries)
        {
            return $@"{{
    ""decks"": [
        {string.Join(",\n", entries)}
    ]
}}";
        }

        /// <summary>
        /// Builds one tribe entry keyed by guid plus bare name. The bool is written as lowercase
        /// true or false because bool.ToString gives True or False, which JSON does not accept.
        /// </summary>
        private static string GenerateTribeEntry(string name,
            bool appearInChoices = false)
        {
            return $@"{{
    ""name"": ""{name}"",
    ""guid"": ""JSONLoaderShellTests"",
    ""tribeIcon"": ""base64:{TribePNG}"",
    ""appearInTribeChoices"": {(appearInChoices ? "true" : "false")}
}}";
        }

        /// <summary>
        /// Same wrapping as GenerateDeckJSON, under a tribes array.
        /// </summary>
        private static string GenerateTribeJSON(params string[] entries)
        {
            return $@"{{
    ""tribes"": [
        {string.Join(",\n", entries)}
    ]
}}";
        }

        /// <summary>
        /// Builds a card that evolves after one turn into another test card given by full name.
        /// CycleA and CycleB point at each other, so each is parsed before its target exists.
        /// </summary>
        private static string GenerateEvolutionJSON(string name,
            string target)
        {
            return $@"{{
    ""name"": ""{name}"",
    ""modPrefix"": ""JSONLoaderShellTests"",
    ""displayedName"": ""API Test Evolution"",
    ""baseAttack"": 1,
    ""baseHealth"": 1,
    ""evolveIntoName"": ""{GetFullName(target)}"",
    ""evolveTurns"": 1
}}";
        }

        /// <summary>
        /// Builds a card whose texture is a path; RunImageTests passes a forward-slash path
        /// relative to the plugin folder.
        /// </summary>
        private static string GeneratePortraitJSON(string name,
            string path)
        {
            return $@"{{
    ""name"": ""{name}"",
    ""modPrefix"": ""JSONLoaderShellTests"",
    ""displayedName"": ""API Test Portrait"",
    ""baseAttack"": 1,
    ""baseHealth"": 1,
    ""texture"": ""{path}""
}}";
        }

        /// <summary>
        /// For example, GetFullName("V2Add") returns JSONLoaderShellTests_V2Add.
        /// </summary>
        private static string GetFullName(string name)
        {
            return TestPrefix + "_" + name;
        }

        /// <summary>
        /// Runs one check and counts it. True passes, false fails, and a thrown exception fails
        /// with the exception text in the log instead of stopping the round. Checks may call
        /// RunTest inside themselves, and each nested call is counted on its own.
        /// </summary>
        private static void RunTest(string name, Func<bool> test)
        {
            try
            {
                if (test())
                {
                    passedTests++;
                    JSONLoader3.JSONLoader3.FormatLogger("Info", "APITests", $"[PASSED] {name}");
                }
                else
                {
                    failedTests++;
                    JSONLoader3.JSONLoader3.FormatLogger("Error", "APITests", $"[FAILED] {name}");
                }
            }
            catch (Exception x)
            {
                failedTests++;
                JSONLoader3.JSONLoader3.FormatLogger("Error", "APITests", $"[FAILED] {name}: {x}");
            }
        }

        public static void RunTests()
        {
            // Starts a fresh startup round. Counters and all three flags go back to their initial
            // values, so a second call clears StartupTestsCompleted and allows the reload round to
            // run again.
            passedTests = 0;
            failedTests = 0;
            startupTestsCompleted = false;
            immediateTestsCompleted = false;
            reloadTestsRun = false;
            JSONLoader3.JSONLoader3.FormatLogger("Info", "APITests", "Beginning JSONLoader API Integration Tests.");

            // Test immediate ADD registrations.

            RunTest("JSONLoaderV1 ADD", () =>
            {
                // The bool returned by the add call is the test result; whether the card ended up
                // registered is checked later in RunPostLoadTests.
                return CardAPI.AddCard(GenerateCardJSON("V1Add", 1, 1));
            });

            RunTest("JSONLoaderV2 ADD", () =>
            {
                return JSONLoaderV2Support.CardAPI.AddCard(GenerateCardJSON("V2Add", 1, 1));
            });

            // Exercises the legacy facade.
            JSONLoaderAPI.AddCard(GenerateCardJSON("LegacyAdd", 1, 1));
            // LegacyRemove is added and then removed by name below. The checks expect it present
            // in the int.MinValue operation and gone by RunPostLoadTests, and the reload round
            // expects RELOAD to bring it back.
            JSONLoaderAPI.AddCard(GenerateCardJSON("LegacyRemove", 1, 1));

            // Verifies that the added Card is still registered before
            // the deferred REMOVE takes effect.
            JSONLoader3.Subperipheral.PostLoadUtils
                       .OperationManager.QueueOperation(new CallOperation(
                        Operator.PluginExecution, typeof(Action),
                        new List<object>
                        {
                            new Action(() =>
                            {
                                // Runs inside the queued Action, so its result lands in the
                                // startup tally when the operation executes, not at queue time.
                                RunTest("Legacy API Registration Before Removal", () =>
                                {
                                    return JSONLoaderV2Support.CardAPI.ContainsCard(
                                        GetFullName("LegacyRemove"));
                                });
                            })
                        }, int.MinValue));

            // Called after the check above is queued; the tests expect this removal to take effect
            // after that int.MinValue operation but before RunPostLoadTests.
            JSONLoaderAPI.RemoveCard(GetFullName("LegacyRemove"));

            // Registers decks, tribes and the legacy batch before the final two operations are
            // queued.
            RunAdditionalStartupTests();

            // Runs the returning-call tests once the post-load tests have completed.
            JSONLoader3.Subperipheral.PostLoadUtils
                       .OperationManager.QueueOperation(new CallOperation(
                        Operator.PluginExecution, typeof(Action), new List<object>
                        {
                            new Action(RunReturningCallTests)
                        }, int.MaxValue - 1, () => immediateTestsCompleted));

            // Given int.MaxValue, the highest value used here; its last step sets
            // immediateTestsCompleted, which the gated returning-call operation above reads.
            JSONLoader3.Subperipheral.PostLoadUtils
                       .OperationManager.QueueOperation(new CallOperation(
                        Operator.PluginExecution, typeof(Action), new List<object>
                        {
                            new Action(RunPostLoadTests)
                        }, int.MaxValue));
        }

        private static void RunPostLoadTests()
        {
            // Checks the cards added in RunTests, which are expected to be registered by the time
            // this queued operation runs.
            RunTest("JSONLoaderV1 ADD Registration", () =>
            {
                return CardAPI.ContainsCard(GetFullName("V1Add"));
            });

            RunTest("JSONLoaderV2 ADD Registration", () =>
            {
                return JSONLoaderV2Support.CardAPI.ContainsCard(GetFullName("V2Add"));
            });

            RunTest("Legacy API ADD Registration", () =>
            {
                return JSONLoaderV2Support.CardAPI.ContainsCard(GetFullName("LegacyAdd"));
            });

            // Test FETCH.

            RunTest("JSONLoaderV1 FETCH", () =>
            {
                return CardAPI.FetchCard(GetFullName("V1Add")) != null;
            });

            RunTest("JSONLoaderV2 FETCH", () =>
            {
                return JSONLoaderV2Support.CardAPI.FetchCard(GetFullName("V2Add")) != null;
            });

            // Test VALIDATE.

            RunTest("JSONLoaderV1 VALIDATE", () =>
            {
                return CardAPI.ValidateCard(GenerateCardJSON("V1Validate", 1, 1));
            });

            RunTest("JSONLoaderV2 VALIDATE", () =>
            {
                return JSONLoaderV2Support.CardAPI.ValidateCard(GenerateCardJSON("V2Validate", 1, 1));
            });

            // Test PARSE.

            RunTest("JSONLoaderV1 PARSE", () =>
            {
                // PARSE returns the card and is expected to register it, since the RELOAD and
                // REMOVE tests below act on V1Parse, V2Parse and LegacyParse by name.
                return CardAPI.ParseCard(GenerateCardJSON("V1Parse", 1, 1)) != null;
            });

            RunTest("JSONLoaderV2 PARSE", () =>
            {
                return JSONLoaderV2Support.CardAPI.ParseCard(GenerateCardJSON("V2Parse", 1, 1)) != null;
            });

            RunTest("Legacy API PARSE", () =>
            {
                return JSONLoaderAPI.ParseCard(GenerateCardJSON("LegacyParse", 1, 1)) != null;
            });

            // Rebuilds V1Parse with attack 5 in place of the 1 it was parsed with; the test passes
            // only for a non-null card whose baseAttack is 5.
            RunTest("JSONLoaderV1 RELOAD", () =>
            {
                var json = GenerateCardJSON("V1Parse", 5, 1);
                var card = CardAPI.ReloadCard(GetFullName("V1Parse"), json);

                return card != null && card.baseAttack == 5;
            });

            RunTest("JSONLoaderV2 RELOAD", () =>
            {
                var json = GenerateCardJSON("V2Parse", 5, 1);
                var card = JSONLoaderV2Support.CardAPI.ReloadCard(GetFullName("V2Parse"), json);

                return card != null && card.baseAttack == 5;
            });

            // Test REMOVE.

            RunTest("JSONLoaderV1 REMOVE", () =>
            {
                // Needs both a true return and the card gone afterwards; the missing-name tests
                // later check the false return.
                bool removed = CardAPI.RemoveCard(GetFullName("V1Parse"));

                return removed && !CardAPI.ContainsCard(GetFullName("V1Parse"));
            });

            RunTest("JSONLoaderV2 REMOVE", () =>
            {
                bool removed = JSONLoaderV2Support.CardAPI.RemoveCard(GetFullName("V2Parse"));

                return removed && !JSONLoaderV2Support.CardAPI.ContainsCard(GetFullName("V2Parse"));
            });

            // LegacyParse was created through the legacy facade, so this passes only if the V2
            // interface can both remove it and then no longer find it.
            RunTest("Legacy API Card Removal via Modern API", () =>
            {
                bool removed = JSONLoaderV2Support.CardAPI.RemoveCard(GetFullName("LegacyParse"));

                return removed && !JSONLoaderV2Support.CardAPI.ContainsCard(GetFullName("LegacyParse"));
            });

            // Passes only if the removal called in RunTests has taken effect before this
            // operation.
            RunTest("Legacy API Deferred REMOVE", () =>
            {
                return !JSONLoaderV2Support.CardAPI.ContainsCard(GetFullName("LegacyRemove"));
            });

            // Runs before the flag is set, so the gated returning-call tests start only after
            // every check here, including those that parse the cycle cards.
            RunAdditionalImmediateTests();

            // Last step; the queued returning-call operation reads this flag.
            immediateTestsCompleted = true;
        }

        /// <summary>
        /// Registers the StarterDeck, Tribe and legacy batch entries,
        /// then queues the removal of the legacy batch Cards.
        /// </summary>
        private static void RunAdditionalStartupTests()
        {
            // The bools returned by AddDecks and AddTribes are the test results; registration of
            // both entries is checked in RunAdditionalImmediateTests.
            RunTest("StarterDeck ADD (two entries)", () =>
            {
                return StarterDeckAPI.AddDecks(GenerateDeckJSON(
                    GenerateDeckEntry("DeckAddA"),
                    GenerateDeckEntry("DeckAddB")));
            });

            RunTest("Tribe ADD (two entries)", () =>
            {
                return TribeAPI.AddTribes(GenerateTribeJSON(
                    GenerateTribeEntry("TribeAddA"),
                    GenerateTribeEntry("TribeAddB")));
            });

            // Exercises the consolidated legacy batch wrapper.
            JSONLoaderAPI.AddCards(new[]
            {
                GenerateCardJSON("LegacyBatchA"),
                GenerateCardJSON("LegacyBatchB")
            });

            // Checks that both batch cards are present in an int.MinValue operation. The
            // RemoveCards call below is expected to take effect after it, and
            // RunAdditionalImmediateTests then expects both cards gone.
            JSONLoader3.Subperipheral.PostLoadUtils
                    .OperationManager.QueueOperation(new CallOperation(
                        Operator.PluginExecution, typeof(Action),
                        new List<object>
                    {
                        new Action(() =>
                        {
                            RunTest("Legacy batch ADD before REMOVE", () =>
                            {
                                return JSONLoaderV2Support.CardAPI.ContainsCard(
                                    GetFullName("LegacyBatchA")) &&
                                       JSONLoaderV2Support.CardAPI.ContainsCard(
                                           GetFullName("LegacyBatchB"));
                            });
                        })
                    }, int.MinValue));

            JSONLoaderAPI.RemoveCards(new[]
            {
                GetFullName("LegacyBatchA"),
                GetFullName("LegacyBatchB")
            });
        }

        private static void RunAdditionalImmediateTests()
        {
            // Counterpart of the int.MinValue check queued in RunAdditionalStartupTests.
            RunTest("Legacy batch deferred REMOVE", () =>
            {
                return !JSONLoaderV2Support.CardAPI.ContainsCard(
                        GetFullName("LegacyBatchA")) &&
                       !JSONLoaderV2Support.CardAPI.ContainsCard(
                           GetFullName("LegacyBatchB"));
            });

            RunTest("Legacy batch PARSE", () =>
            {
                // Expects a list in input order, with the qualified names of the A and B entries
                // at index 0 and 1, so a reordered or partial result fails.
                var parsed = JSONLoaderAPI.ParseCards(new[]
                {
                    GenerateCardJSON("LegacyBatchParseA"),
                    GenerateCardJSON("LegacyBatchParseB")
                });

                return parsed != null &&
                       parsed.Count == 2 &&
                       parsed.All(x => x != null) &&
                       parsed[0].name == GetFullName("LegacyBatchParseA") &&
                       parsed[1].name == GetFullName("LegacyBatchParseB");
            });

            RunTest("Legacy batch PARSE registration", () =>
            {
                return JSONLoaderV2Support.CardAPI.ContainsCard(
                           GetFullName("LegacyBatchParseA")) &&
                       JSONLoaderV2Support.CardAPI.ContainsCard(
                           GetFullName("LegacyBatchParseB"));
            });

            // The non-short-circuit & makes both removals run even when the first returns false.
            RunTest("Legacy batch PARSE cleanup", () =>
            {
                bool removedA = JSONLoaderV2Support.CardAPI.RemoveCard(
                    GetFullName("LegacyBatchParseA"));
                bool removedB = JSONLoaderV2Support.CardAPI.RemoveCard(
                    GetFullName("LegacyBatchParseB"));

                return removedA & removedB;
            });

            // No code here adds Missing, so these tests cover the not-found paths: false from
            // CONTAINS and REMOVE, and null from FETCH and RELOAD.
            RunTest("V1 CONTAINS missing", () =>
            {
                return !CardAPI.ContainsCard(GetFullName("Missing"));
            });

            RunTest("V2 CONTAINS missing", () =>
            {
                return !JSONLoaderV2Support.CardAPI.ContainsCard(GetFullName("Missing"));
            });

            RunTest("V1 FETCH missing", () =>
            {
                return CardAPI.FetchCard(GetFullName("Missing")) == null;
            });

            RunTest("V2 FETCH missing", () =>
            {
                return JSONLoaderV2Support.CardAPI.FetchCard(GetFullName("Missing")) == null;
            });

            RunTest("V1 REMOVE missing", () =>
            {
                return !CardAPI.RemoveCard(GetFullName("Missing"));
            });

            RunTest("V2 REMOVE missing", () =>
            {
                return !JSONLoaderV2Support.CardAPI.RemoveCard(GetFullName("Missing"));
            });

            // RELOAD of an unknown name must return null rather than register the JSON as a new
            // card.
            RunTest("V1 RELOAD missing", () =>
            {
                var json = GenerateCardJSON("Missing", 1, 1);

                return CardAPI.ReloadCard(GetFullName("Missing"), json) == null;
            });

            RunTest("V2 RELOAD missing", () =>
            {
                var json = GenerateCardJSON("Missing", 1, 1);

                return JSONLoaderV2Support.CardAPI.ReloadCard(GetFullName("Missing"), json) == null;
            });

            // ValidateOnly must pass validation and stay unregistered, so VALIDATE is expected to
            // have no side effect.
            RunTest("V2 VALIDATE does not register", () =>
            {
                return JSONLoaderV2Support.CardAPI.ValidateCard(GenerateCardJSON("ValidateOnly", 1, 1)) &&
                       !JSONLoaderV2Support.CardAPI.ContainsCard(GetFullName("ValidateOnly"));
            });

            // Health -1 must fail validation in both interfaces.
            RunTest("V1 VALIDATE rejects invalid health", () =>
            {
                return !CardAPI.ValidateCard(GenerateCardJSON("InvalidHealthV1", 1, -1));
            });

            RunTest("V2 VALIDATE rejects invalid health", () =>
            {
                return !JSONLoaderV2Support.CardAPI.ValidateCard(GenerateCardJSON("InvalidHealthV2", 1, -1));
            });

            // A rejected PARSE must return null and leave nothing registered under the name.
            RunTest("V2 PARSE rejects invalid health", () =>
            {
                return JSONLoaderV2Support.CardAPI.ParseCard(GenerateCardJSON("InvalidParse", 1, -1)) == null &&
                       !JSONLoaderV2Support.CardAPI.ContainsCard(GetFullName("InvalidParse"));
            });

            // Test StarterDeck immediate ADD and modern query surfaces.

            RunTest("StarterDeck ADD registration", () =>
            {
                return StarterDeckAPI.ContainsDeck(GetFullName("DeckAddA")) &&
                       StarterDeckAPI.ContainsDeck(GetFullName("DeckAddB"));
            });

            RunTest("StarterDeck FETCH", () =>
            {
                // The null-conditional turns a missing deck into a plain failure rather than an
                // exception.
                var deck = StarterDeckAPI.FetchDeck(GetFullName("DeckAddA"));

                return deck?.title == "API Test Deck";
            });

            RunTest("StarterDeck VALIDATE", () =>
            {
                // Validation must succeed without registering DeckValidate.
                return StarterDeckAPI.ValidateDecks(GenerateDeckJSON(
                           GenerateDeckEntry("DeckValidate"))) &&
                       !StarterDeckAPI.ContainsDeck(GetFullName("DeckValidate"));
            });

            RunTest("StarterDeck PARSE two entries", () =>
            {
                var parsed = StarterDeckAPI.ParseDecks(GenerateDeckJSON(
                    GenerateDeckEntry("DeckParseA"),
                    GenerateDeckEntry("DeckParseB")));

                // ParseDecks must return one non-null entry per deck and also register both.
                return parsed != null &&
                       parsed.Count == 2 &&
                       parsed.All(x => x != null) &&
                       StarterDeckAPI.ContainsDeck(GetFullName("DeckParseA")) &&
                       StarterDeckAPI.ContainsDeck(GetFullName("DeckParseB"));
            });

            RunTest("StarterDeck RELOAD single entry", () =>
            {
                // Reloads DeckParseA with only its title changed; the next test shows that
                // DeckParseB keeps the default title.
                var deck = StarterDeckAPI.ReloadDeck(
                    GetFullName("DeckParseA"),
                    GenerateDeckJSON(GenerateDeckEntry("DeckParseA", "Reloaded API Test Deck")));

                return deck?.title == "Reloaded API Test Deck";
            });

            RunTest("StarterDeck RELOAD preserves sibling", () =>
            {
                var deck = StarterDeckAPI.FetchDeck(GetFullName("DeckParseB"));

                return deck?.title == "API Test Deck";
            });

            RunTest("StarterDeck RELOAD rejects multiple entries", () =>
            {
                // A wrapper with two entries must be refused with null, even though DeckParseA is
                // one of them.
                return StarterDeckAPI.ReloadDeck(
                    GetFullName("DeckParseA"),
                    GenerateDeckJSON(
                        GenerateDeckEntry("DeckParseA"),
                        GenerateDeckEntry("DeckParseB"))) == null;
            });

            RunTest("StarterDeck FETCH missing", () =>
            {
                return StarterDeckAPI.FetchDeck(GetFullName("MissingDeck")) == null &&
                       !StarterDeckAPI.ContainsDeck(GetFullName("MissingDeck"));
            });

            // Test Tribe immediate ADD and modern query surfaces.

            RunTest("Tribe ADD registration", () =>
            {
                return TribeAPI.ContainsTribe(GetFullName("TribeAddA")) &&
                       TribeAPI.ContainsTribe(GetFullName("TribeAddB"));
            });

            RunTest("Tribe FETCH qualified identity", () =>
            {
                // Looked up by full name, but the stored tribe keeps guid and bare name apart:
                // guid equals TestPrefix and name is TribeAddA. The base64 icon must also have
                // produced a non-null icon.
                var tribe = TribeAPI.FetchTribe(GetFullName("TribeAddA"));

                return tribe != null &&
                       tribe.guid == TestPrefix &&
                       tribe.name == "TribeAddA" &&
                       tribe.icon != null;
            });

            RunTest("Tribe VALIDATE", () =>
            {
                return TribeAPI.ValidateTribes(GenerateTribeJSON(
                           GenerateTribeEntry("TribeValidate"))) &&
                       !TribeAPI.ContainsTribe(GetFullName("TribeValidate"));
            });

            RunTest("Tribe PARSE two entries", () =>
            {
                var parsed = TribeAPI.ParseTribes(GenerateTribeJSON(
                    GenerateTribeEntry("TribeParseA"),
                    GenerateTribeEntry("TribeParseB")));

                return parsed != null &&
                       parsed.Count == 2 &&
                       parsed.All(x => x != null) &&
                       TribeAPI.ContainsTribe(GetFullName("TribeParseA")) &&
                       TribeAPI.ContainsTribe(GetFullName("TribeParseB"));
            });

            RunTest("Tribe RELOAD single entry", () =>
            {
                // Reloads TribeParseA with appearInTribeChoices true, so tribeChoice must then be
                // true.
                var tribe = TribeAPI.ReloadTribe(
                    GetFullName("TribeParseA"),
                    GenerateTribeJSON(GenerateTribeEntry("TribeParseA", true)));

                return tribe?.tribeChoice == true;
            });

            RunTest("Tribe RELOAD preserves sibling", () =>
            {
                var tribe = TribeAPI.FetchTribe(GetFullName("TribeParseB"));

                return tribe?.tribeChoice == false;
            });

            RunTest("Tribe RELOAD rejects multiple entries", () =>
            {
                // Runs while TribeParseA still has the true flag from the reload above.
                return TribeAPI.ReloadTribe(
                    GetFullName("TribeParseA"),
                    GenerateTribeJSON(
                        GenerateTribeEntry("TribeParseA"),
                        GenerateTribeEntry("TribeParseB"))) == null;
            });

            RunTest("Tribe FETCH missing", () =>
            {
                return TribeAPI.FetchTribe(GetFullName("MissingTribe")) == null &&
                       !TribeAPI.ContainsTribe(GetFullName("MissingTribe"));
            });

            RunTest("Tribe RELOAD restores original choice flag", () =>
            {
                // Reloads with the default false so that TribeParseA ends the round as it began.
                var tribe = TribeAPI.ReloadTribe(
                    GetFullName("TribeParseA"),
                    GenerateTribeJSON(GenerateTribeEntry("TribeParseA")));

                return tribe?.tribeChoice == false;
            });

            RunTest("Circular reference A PARSE", () =>
            {
                // These tests only require a non-null card; whether each evolution target resolved
                // is checked in RunReturningCallTests.
                return JSONLoaderV2Support.CardAPI.ParseCard(
                    GenerateEvolutionJSON("CycleA", "CycleB")) != null;
            });

            RunTest("Circular reference B PARSE", () =>
            {
                return JSONLoaderV2Support.CardAPI.ParseCard(
                    GenerateEvolutionJSON("CycleB", "CycleA")) != null;
            });

            // The image test creates its card and temporary files and removes them inside this
            // round.
            RunImageTests();
        }

        private static void RunReturningCallTests()
        {
            RunTest("Circular reference A resolves to B", () =>
            {
                // The chained null-conditionals turn a missing card, evolution setting or target
                // into a failure.
                var card = JSONLoaderV2Support.CardAPI.FetchCard(GetFullName("CycleA"));

                return card?.evolveParams?.evolution?.name == GetFullName("CycleB");
            });

            RunTest("Circular reference B resolves to A", () =>
            {
                var card = JSONLoaderV2Support.CardAPI.FetchCard(GetFullName("CycleB"));

                return card?.evolveParams?.evolution?.name == GetFullName("CycleA");
            });

            RunTest("StarterDeck references resolve in order", () =>
            {
                // DeckParseA went through RELOAD, so this also checks its card list after a
                // reload. Null slots map to null names, and SequenceEqual requires V2Add, then
                // Stoat, then Wolf in that order.
                var deck = StarterDeckAPI.FetchDeck(GetFullName("DeckParseA"));

                return deck != null &&
                       deck.cards != null &&
                       deck.cards.Select(card => card == null ? null : card.name)
                           .SequenceEqual(new[]
                           {
                               GetFullName("V2Add"),
                               "Stoat",
                               "Wolf"
                           });
            });

            // Marks the startup round done and reports one total for every check since RunTests,
            // including image and nested checks.
            startupTestsCompleted = true;
            ReportResults("Startup");
        }

        private static void RunImageTests()
        {
            RunTest("Corkboard Image fixture execution", () =>
            {
                // The plugin folder is this assembly's directory. The texture path in the card
                // JSON is relative to it, and the registered image is expected to record it as
                // PluginOrigin.
                var plugin = Path.GetDirectoryName(typeof(APITests).Assembly.Location);
                // A new GUID in N format gives each run its own folder, so files from another run
                // cannot feed cached images.
                var folder = "APITestImages_" + Guid.NewGuid().ToString("N");
                var directory = Path.Combine(plugin, folder);
                var file = Path.Combine(directory, "Portrait.png");
                var copy = Path.Combine(directory, "PortraitCopy.png");
                // Forward-slash form passed to the loader, while file and copy are the full paths
                // built by Path.Combine; the lookup below compares FilePath with file.
                var relative = folder + "/Portrait.png";

                Directory.CreateDirectory(directory);

                try
                {
                    File.WriteAllBytes(file, Convert.FromBase64String(PortraitPNG));
                    // Registry size before parsing. Each check below states how many entries above
                    // this it expects.
                    var before = Corkboard.allRegisteredImagesPublic.Count;

                    var card = JSONLoaderV2Support.CardAPI.ParseCard(
                        GeneratePortraitJSON("ImageParse", relative));

                    // Finds the loaded entry for this exact file and plugin; null means the parse
                    // did not register the image where expected.
                    var original = Corkboard.allRegisteredImagesPublic.FirstOrDefault(x =>
                        x.FilePath == file &&
                        x.PluginOrigin == plugin &&
                        x.IsLoaded);

                    RunTest("API relative Image registered with calling Plugin", () =>
                    {
                        return card != null &&
                               original != null &&
                               Corkboard.allRegisteredImagesPublic.Count == before + 1;
                    });

                    // Without the original entry the Sprite checks cannot run, so the outer
                    // fixture test fails here.
                    if (original == null)
                        return false;

                    // Same path and same bytes: the cached Sprite must come back with no new
                    // entry, so the count stays at before + 1.
                    RunTest("Corkboard unchanged file reuses Sprite", () =>
                    {
                        return ScanImages.ParseImage(plugin, relative) == original.GetSprite() &&
                               Corkboard.allRegisteredImagesPublic.Count == before + 1;
                    });

                    File.WriteAllBytes(file, Convert.FromBase64String(ModifiedPortraitPNG));

                    var modified = ScanImages.ParseImage(plugin, relative);

                    // Changed bytes at the same path must give a different Sprite and a second
                    // entry, before + 2.
                    RunTest("Corkboard changed file creates new version", () =>
                    {
                        return modified != null &&
                               modified != original.GetSprite() &&
                               Corkboard.allRegisteredImagesPublic.Count == before + 2;
                    });

                    // Writes the original bytes back; the next check expects them matched to the
                    // first entry, with the count still at before + 2.
                    File.WriteAllBytes(file, Convert.FromBase64String(PortraitPNG));

                    RunTest("Corkboard restored file reuses original", () =>
                    {
                        return ScanImages.ParseImage(plugin, relative) == original.GetSprite() &&
                               Corkboard.allRegisteredImagesPublic.Count == before + 2;
                    });

                    // File.Copy throws if the copy already exists; the fresh folder rules that
                    // out.
                    File.Copy(file, copy);

                    // Same bytes as the original but at a new path: expects a separate Sprite and
                    // a third entry, before + 3.
                    RunTest("Corkboard identical bytes at distinct paths remain separate", () =>
                    {
                        return ScanImages.ParseImage(plugin, folder + "/PortraitCopy.png") != original.GetSprite() &&
                               Corkboard.allRegisteredImagesPublic.Count == before + 3;
                    });

                    // Fresh baseline, since the file-based checks have already added three
                    // entries.
                    var beforeBase64 = Corkboard.allRegisteredImagesPublic.Count;
                    var base64 = ScanImages.ParseImage(plugin, "base64:" + PortraitPNG);

                    RunTest("Corkboard Base64 prefixes reuse decoded bytes", () =>
                    {
                        // Both prefixes carry the same data, so the second call must return the
                        // same Sprite and only one entry is added.
                        return base64 != null &&
                               base64 == ScanImages.ParseImage(plugin, "data:image/png;base64," + PortraitPNG) &&
                               Corkboard.allRegisteredImagesPublic.Count == beforeBase64 + 1;
                    });

                    // The outer test passes once the fixture has run through; each check above is
                    // counted as its own test.
                    return true;
                }
                finally
                {
                    // Cleanup runs even after an exception. The card removal is counted as a test
                    // only when the card exists.
                    if (JSONLoaderV2Support.CardAPI.ContainsCard(GetFullName("ImageParse")))
                    {
                        RunTest("API portrait Card cleanup", () =>
                        {
                            return JSONLoaderV2Support.CardAPI.RemoveCard(GetFullName("ImageParse"));
                        });
                    }

                    // Files are deleted first because Directory.Delete without the recursive flag
                    // throws on a folder that is not empty.
                    if (File.Exists(file))
                        File.Delete(file);

                    if (File.Exists(copy))
                        File.Delete(copy);

                    if (Directory.Exists(directory))
                        Directory.Delete(directory);
                }
            });
        }

        /// <summary>
        /// A distinct runtime sequence that mutates current
        /// registrations and exercises Full Loader RELOAD.
        /// This must apply the complete JSON to the corresponding
        /// originals and must not create new items.
        /// </summary>
        public static void RunReloadTests()
        {
            // The reload checks rely on cards, decks and tribes from the startup round.
            if (!startupTestsCompleted)
            {
                JSONLoader3.JSONLoader3.FormatLogger("Warning", "APITests", "Reload Tests cannot run because Startup Tests have not yet completed.");
                return;
            }

            if (reloadTestsRun)
            {
                JSONLoader3.JSONLoader3.FormatLogger("Warning", "APITests", "Reload Tests have already been performed during this session.");
                return;
            }

            // The flag is set before any check, so a failure midway still blocks a second run.
            // Counters are zeroed so that the Reload report covers this round only.
            reloadTestsRun = true;
            passedTests = 0;
            failedTests = 0;

            RunTest("StarterDeck MODIFY caches update", () =>
            {
                // Edit entry for DeckAddA that touches only the title. The bool returned is the
                // test result; the change itself is checked after ReloadAll.
                return StarterDeckAPI.ModifyDecks(GenerateDeckJSON($@"{{
    ""name"": ""{GetFullName("DeckAddA")}"",
    ""modPrefix"": ""JSONLoaderShellEditTests"",
    ""fieldsToEdit"": [""title""],
    ""title"": ""Modified API Test Deck""
}}"));
            });

            RunTest("V1 MODIFY caches update", () =>
            {
                // V1Add and V2Add were added with attack 1; the edits ask for 7 and 8 so the
                // results of the two interfaces can be told apart.
                return CardAPI.ModifyCard(GenerateCardModificationJSON("V1Add", 7));
            });

            RunTest("V2 MODIFY caches update", () =>
            {
                return JSONLoaderV2Support.CardAPI.ModifyCard(
                    GenerateCardModificationJSON("V2Add", 8));
            });

            // Deliberately verify that MODIFY alone is deferred.
            RunTest("MODIFY is not immediate", () =>
            {
                // Both cards must still show attack 1 before ReloadAll runs.
                return CardAPI.FetchCard(GetFullName("V1Add"))?.baseAttack == 1 &&
                       JSONLoaderV2Support.CardAPI.FetchCard(GetFullName("V2Add"))?.baseAttack == 1;
            });

            RunTest("Full Loader RELOAD without scene reload", () =>
            {
                // Passes false for the scene-reload option. Every check after this one depends on
                // the reload having applied the queued edits.
                return ReloadableHandler.ReloadAll(false);
            });

            RunTest("V1 MODIFY applied", () =>
            {
                return CardAPI.FetchCard(GetFullName("V1Add"))?.baseAttack == 7;
            });

            RunTest("V2 MODIFY applied", () =>
            {
                return JSONLoaderV2Support.CardAPI.FetchCard(GetFullName("V2Add"))?.baseAttack == 8;
            });

            RunTest("StarterDeck MODIFY applied", () =>
            {
                var deckName = GetFullName("DeckAddA");
                // Reads the tracked deck and the one in StarterDeckManager.AllDeckInfos and logs
                // both titles and whether they are the same instance, for diagnosis; only the
                // tracked title decides the result.
                var cachedDeck = StarterDeckAPI.FetchDeck(deckName);
                var registeredDeck = StarterDeckManager.AllDeckInfos
                                                       .FirstOrDefault(x => x.name == deckName);

                JSONLoader3.JSONLoader3.FormatLogger("Info", "APITests",
                    $"Tracked Deck Title: '{cachedDeck?.title ?? "NULL"}'.");

                JSONLoader3.JSONLoader3.FormatLogger("Info", "APITests",
                    $"Registered Deck Title: '{registeredDeck?.title ?? "NULL"}'.");

                JSONLoader3.JSONLoader3.FormatLogger("Info", "APITests",
                    $"Same Deck Instance: {cachedDeck == registeredDeck}.");

                return cachedDeck?.title == "Modified API Test Deck";
            });

            // The Card removed during startup is restored by RELOAD.
            RunTest("Legacy removed Card restored from cache", () =>
            {
                return JSONLoaderV2Support.CardAPI.ContainsCard(
                    GetFullName("LegacyRemove"));
            });

            RunTest("Decks rediscovered", () =>
            {
                return StarterDeckAPI.ContainsDeck(GetFullName("DeckAddA")) &&
                       StarterDeckAPI.ContainsDeck(GetFullName("DeckAddB"));
            });

            RunTest("Tribes rediscovered", () =>
            {
                return TribeAPI.ContainsTribe(GetFullName("TribeAddA")) &&
                       TribeAPI.ContainsTribe(GetFullName("TribeAddB"));
            });

            // The post-load operations from the startup pass must be cleared
            // before every reeval, so REMOVE/verification does not re-run.
            RunTest("Operation queues cleared", () =>
            {
                return OperationStorage.allAPICallsPublic.Count == 0 &&
                       OperationStorage.allReturningCallsPublic.Count == 0;
            });

            // RELOAD must not duplicate registrations.
            RunTest("V1 Reload did not duplicate test Card", () =>
            {
                // Each count must be exactly one: zero means the reload lost the item, and two or
                // more means it added a copy.
                return JSONLoader3.Cores.JSONLoaderV1Support.Utilities.CardUtils.allJLDRCardsPublic.Count(x =>
                    x != null && x.name == GetFullName("V1Add")) == 1;
            });

            RunTest("V2 Reload did not duplicate test Card", () =>
            {
                return CardUtils.allJLDR2CardsPublic.Count(x => x != null && x.name == GetFullName("V2Add")) == 1;
            });

            RunTest("StarterDeck Reload did not duplicate test Decks", () =>
            {
                return DeckUtils.allJLDR2DecksPublic.Count(x =>
                           x != null && x.name == GetFullName("DeckAddA")) == 1 &&
                       DeckUtils.allJLDR2DecksPublic.Count(x =>
                           x != null && x.name == GetFullName("DeckAddB")) == 1;
            });

            RunTest("Tribe Reload did not duplicate test Tribes", () =>
            {
                // Tribes are matched on guid and bare name, not full name, as in the FETCH test.
                return TribeUtils.allJLDR2TribesPublic.Count(x =>
                           x != null && x.guid == TestPrefix && x.name == "TribeAddA") == 1 &&
                       TribeUtils.allJLDR2TribesPublic.Count(x =>
                           x != null && x.guid == TestPrefix && x.name == "TribeAddB") == 1;
            });

            RunTest("Tribe Reload preserves TribeManager registration", () =>
            {
                var fetched = TribeAPI.FetchTribe(GetFullName("TribeAddA"));
                // Reference equality: the tribe from TribeAPI must be the same object as the one
                // in TribeManager.NewTribes.
                var registered = TribeManager.NewTribes.FirstOrDefault(x =>
                    x.guid == TestPrefix && x.name == "TribeAddA");

                return fetched != null &&
                       registered != null &&
                       fetched == registered;
            });

            ReportResults("Reload");
        }

        private static void ReportResults(string phase)
        {
            // Logs at Warning level when any check failed, otherwise at Info; the total is passed
            // plus failed. For example, 40 passed and 2 failed logs a total of 42 with Warning.
            JSONLoader3.JSONLoader3.FormatLogger(
                failedTests == 0 ? "Info" : "Warning",
                "APITests",
                $"Completed {phase} Tests: {passedTests + failedTests}. Passed: {passedTests}. Failed: {failedTests}.");
        }
    }
}
