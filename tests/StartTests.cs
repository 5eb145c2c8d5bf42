/*
 * Starts the program with a settings.json that sets only three values, and checks that Main loads
 * them, keeps the defaults of the rest (encoding 2 and every export column on) and builds the six
 * grid columns.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SocialMediaPhoneExtractor;
using Xunit;

namespace Tests
{
    public class StartTests : UiTest
    {
        [Fact]
        public void StartReadsSettingsAndOpensTheMainWindow()
        {
            File.WriteAllText("settings.json", "{ \"CSVDelimiter\": 1, \"ProxyServer\": \"127.0.0.1\", \"BingSearchUrl\": \"http://127.0.0.1:1/bing/search?q={0}\" }");

            string[] columns = null;
            RunMain(form => columns = form.dgvResults.Columns.Cast<DataGridViewColumn>().Select(c => c.Name).ToArray());

            Assert.Equal(new[] { "phonenumber", "title", "desc", "source", "weburl", "phone" }, columns);
            Assert.Equal(1, Program.AppSettings.CSVDelimiter);
            Assert.Equal("127.0.0.1", Program.AppSettings.ProxyServer);
            Assert.Equal("http://127.0.0.1:1/bing/search?q={0}", Program.AppSettings.BingSearchUrl);
            Assert.Equal(2, Program.AppSettings.CSVEncoding);
            Assert.Equal(new[] { true, true, true, true, true, true }, Program.AppSettings.ColumnsToExport);
        }
    }
}
