using System.IO;
using Xunit;

// The tests share Util.m_GlobalSettings and the Content folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxtaNix.Tests
{
    /// <summary>
    /// Lays files in the Content folder beside the test assembly and sets the startup settings.
    /// </summary>
    internal static class ContentFiles
    {
        public static string Write(string relativePath, string text)
        {
            string path = Path.Combine(LocalizationHelper.ApplicationDirectory, "Content", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static void Settings(string language, string country)
        {
            Util.m_GlobalSettings.Clear();
            Util.m_GlobalSettings[StartupArgs.LANGUAGE] = language;
            Util.m_GlobalSettings[StartupArgs.COUNTRY] = country;
        }
    }
}
