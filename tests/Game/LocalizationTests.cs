/*
 * Tests that game texts load from semicolon-separated CSVs named in a StreamingAssets index. Texts
 * are looked up by file and key or in any file, parameters are filled in and can themselves be
 * keys, and one of several "||" options is picked at random.
 */
using System.Collections.Generic;
using System.IO;
using SELTAVEL;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class LocalizationTests
    {
        /// <summary>The game reads its texts once per run (another test's game may have read them already), from the CSVs the StreamingAssets index lists.</summary>
        [Fact]
        public void Texts_come_from_the_csv_with_parameters_and_random_options()
        {
            // A temporary folder stands in as StreamingAssetsPath, so the test writes its own
            // index and CSVs.
            string streaming = Directory.CreateTempSubdirectory("ss_streaming").FullName;
            File.WriteAllText(Path.Combine(streaming, "LocalizationIndex.txt"),
                "{\"version\":3,\"localizationFileNames\":[\"Localization\",\"Localization_Test\"]}");
            File.WriteAllText(Path.Combine(streaming, "Localization.csv"),
                "key;NL;EN_UK\n[DATE];{0} {1} {2} {3};x\n[MONTH_2];lente;spring\n[YEAR];jaar;year\r\n");
            File.WriteAllText(Path.Combine(streaming, "Localization_Test.csv"),
                "key;NL;EN_UK\n[GREETING];Hallo {0}, welkom op {1};Hello\n[STABLE];de manege;the stable\n[PICK];een || twee || drie;one\n");
            Game.Fresh(streamingAssetsPath: streaming);
            // Sets the static currentState and isLocalizationLoaded back through reflection,
            // because their setters are not reachable from the test.
            foreach (string state in new[] { nameof(LocalizationManager.currentState), nameof(LocalizationManager.isLocalizationLoaded) })
                typeof(LocalizationManager).GetProperty(state).SetValue(null, state == nameof(LocalizationManager.currentState) ? LocalizationManager.LocalizationState.NONE : false);   // the texts are read once a run: as a new run

            Assert.Equal(string.Empty, LocalizationManager.Get_Text("Localization_Test", "[STABLE]"));   // not loaded yet
            _ = LocalizationManager.Do_LoadLocalization();
            // RunUntil keeps the host running until the loading has finished. The result of
            // Do_LoadLocalization is discarded because the test polls the flag instead.
            Assert.True(UnityHost.RunUntil(() => LocalizationManager.isLocalizationLoaded));
            Assert.Equal(LocalizationManager.LocalizationState.Loaded, LocalizationManager.currentState);

            // The parameter "[STABLE]" is itself looked up as a key, giving "de manege".
            Assert.Equal("Hallo Anna, welkom op de manege",
                new LocString("Localization_Test", "[GREETING]", "Anna", "[STABLE]").Get_String());
            Assert.Equal("de manege", LocalizationManager.Get_Text("[STABLE]"));                        // any file
            // Day 4 shows as "05", month 1 as the [MONTH_2] text and year 1 as "2", so the shown
            // date counts from one.
            Assert.Equal("05 lente jaar 2", new GameDate(1, 1, 4).Get_String());
            Assert.Equal(string.Empty, LocalizationManager.Get_Text("Localization", "[STABLE]"));      // other file

            var picks = new HashSet<string>();
            // Sixty draws are expected to hit every option of "een || twee || drie", trimmed of
            // the spaces around the separators.
            for (int i = 0; i < 60; i++) picks.Add(LocalizationManager.Get_Text("Localization_Test", "[PICK]"));
            Assert.Equal(new HashSet<string> { "een", "twee", "drie" }, picks);
        }
    }
}
