using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxtaNix.Tests
{
    public class LocalizationHelperTests
    {
        [Fact]
        public void ModuleContentLayersDefaultCountryAndCountryLanguage()
        {
            // Layers apply as Default/language, then country, then country/language. Later scalars
            // win, but arrays join: [1] then [2] gives [1, 2].
            ContentFiles.Settings("fr-FR", "FRA");
            ContentFiles.Write("Default/fr-FR/Layers.resjson", "{\"a\": \"default\", \"b\": \"default\", \"c\": \"default\", \"list\": [1]}");
            ContentFiles.Write("FRA/Layers.resjson", "{\"b\": \"country\", \"c\": \"country\", \"list\": [2]}");
            ContentFiles.Write("FRA/fr-FR/Layers.resjson", "{\"c\": \"language\"}");

            JObject content = LocalizationHelper.GetModuleContent("Layers");

            Assert.Equal("default", (string)content["a"]);
            Assert.Equal("country", (string)content["b"]);
            Assert.Equal("language", (string)content["c"]);
            Assert.Equal(new[] { 1, 2 }, content["list"].ToObject<int[]>());
        }

        [Fact]
        public void ModuleContentFallsBackToEnglish()
        {
            // Nothing exists for xx-XX or ZZZ, so Default/EN-US is used. A module with no file
            // anywhere yields null, not an empty object.
            ContentFiles.Settings("xx-XX", "ZZZ");
            ContentFiles.Write("Default/EN-US/Fallback.resjson", "{\"a\": \"english\"}");

            Assert.Equal("english", (string)LocalizationHelper.GetModuleContent("Fallback")["a"]);
            Assert.Null(LocalizationHelper.GetModuleContent("Missing"));
        }

        /// <summary>
        /// Preferences merge only Default and country. The country/language file is ignored, so "b"
        /// stays "country".
        /// </summary>
        [Fact]
        public void ModulePreferenceMergesDefaultAndCountry()
        {
            ContentFiles.Settings("en-US", "USA");
            ContentFiles.Write("Default/Preference.resjson", "{\"a\": \"default\", \"b\": \"default\"}");
            ContentFiles.Write("USA/Preference.resjson", "{\"b\": \"country\"}");
            ContentFiles.Write("USA/en-US/Preference.resjson", "{\"b\": \"language\"}");

            JObject preference = LocalizationHelper.GetModulePreference("Preference");

            Assert.Equal("default", (string)preference["a"]);
            Assert.Equal("country", (string)preference["b"]);
        }

        [Fact]
        public void LinkFilePathTakesTheMostSpecificFile()
        {
            ContentFiles.Settings("de-DE", "DEU");
            // Listed most specific first. Files are created from least to most specific, so each
            // new file must take over. Returned paths are compared with forward slashes.
            string[] candidates = { "DEU/de-DE/Link.rtf", "DEU/Link.rtf", "Default/de-DE/Link.rtf", "Default/EN-US/Link.rtf" };
            foreach (string candidate in candidates)
            {
                File.Delete(Path.Combine(LocalizationHelper.ApplicationDirectory, "Content", candidate));
            }
            // With every candidate deleted, the result is an empty string, not null.
            Assert.Equal(string.Empty, LocalizationHelper.GetLinkFilePath("Link"));

            for (int i = candidates.Length - 1; i >= 0; i--)
            {
                string written = ContentFiles.Write(candidates[i], "{\\rtf1}");
                Assert.Equal(written, LocalizationHelper.GetLinkFilePath("Link").Replace('\\', '/'));
            }
        }

        [Fact]
        public void StartupOverridesApplyOneByOne()
        {
            // Clearing between the two checks tests each startup argument on its own.
            Util.m_GlobalSettings.Clear();
            Util.m_GlobalSettings[StartupArgs.COUNTRY] = "FRA";
            Assert.Equal("FRA", LocalizationHelper.GetThreeLetterCountryCode());

            Util.m_GlobalSettings.Clear();
            Util.m_GlobalSettings[StartupArgs.LANGUAGE] = "fr-FR";
            Assert.Equal("fr-FR", LocalizationHelper.GetLanguageCode());
        }
    }
}
