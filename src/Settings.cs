/*
 * Program options kept as indented JSON in settings.json and read back by Load; when the file is
 * missing, Load returns the defaults set below. Json.NET sets only the properties that appear in
 * the file, so any other property keeps its initializer value.
 */
using System.IO;
using Newtonsoft.Json;

namespace SocialMediaPhoneExtractor
{
    /// <summary>
    /// Kept in settings.json in the working directory.
    /// </summary>
    public class Settings
    {
        const string FileName = "settings.json";

        public int CSVDelimiter { get; set; } = 0;
        /// <summary>
        /// Index into the settings dialog's ASCII, UTF-7 and UTF-8 list, so the default 2 means
        /// UTF-8.
        /// </summary>
        public int CSVEncoding { get; set; } = 2;
        /// <summary>
        /// One entry per grid column.
        /// </summary>
        public bool[] ColumnsToExport { get; set; } = { true, true, true, true, true, true };
        public string ProxyServer { get; set; } = "";
        public int ProxyPort { get; set; } = 8080;
        public bool ProxyAuthentification { get; set; } = false;
        public string ProxyAuthLogin { get; set; } = "";
        public string ProxyAuthPassword { get; set; } = "";
        /// <summary>
        /// Search addresses; {0} is the escaped query.
        /// </summary>
        public string GoogleSearchUrl { get; set; } = "https://www.google.com/search?q={0}";
        public string BingSearchUrl { get; set; } = "https://www.bing.com/search?q={0}";
        public string YahooSearchUrl { get; set; } = "https://search.yahoo.com/search?p={0}";

        public static Settings Load()
        {
            if (!File.Exists(FileName))
                return new Settings();
            return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(FileName));
        }

        public void Save()
        {
            // Writes to the working directory, as Load reads from it, so both depend on where the
            // program was started.
            File.WriteAllText(FileName, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
