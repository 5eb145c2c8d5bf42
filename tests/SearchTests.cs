/*
 * Drives whole searches through MainForm against a local HTTP server that SearchEngineFixture
 * starts; xUnit creates the fixture once for the class and disposes it afterwards. Each test's
 * constructor points all three engines' URL templates at that server, so the search code fetches
 * its result pages from it. Search fills the inputs, clicks Start and pumps messages until the
 * Closer sees the WorkIsDone box, then reads the grid back as rows of five strings. The expected
 * rows show which pages the program keeps and how it rewrites the snippets for each engine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using SocialMediaPhoneExtractor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The search-engine stand-in on a free port, serving 13 numbered pages of facebook.com/ and, among
    /// them, a page without a title, a page without a number and a page repeating a number; also a page of
    /// another site and a video.
    /// </summary>
    public sealed class SearchEngineFixture : IDisposable
    {
        public readonly int Port;
        readonly Process Server;
        readonly string PagesFile = Path.GetTempFileName();

        public SearchEngineFixture()
        {
            // Page lines are URL, title and snippet separated by tabs. Plumber i carries +1 617
            // 555 followed by i in four digits; for example, i=7 gives 555 0007.
            var pages = Enumerable.Range(1, 13).Select(i =>
                $"https://www.facebook.com/plumber{i}\tPlumber {i} Boston\tCall us, +1 617 555 {i:0000}, any plumber job").ToList();
            // Inserting at 1, 3 and 5, each after the earlier inserts, puts the untitled,
            // number-less and repeat pages between plumber1 and plumber4. The repeat page reuses
            // plumber2's number.
            pages.Insert(1, "https://www.facebook.com/untitled\t\tplumber call +1 617 555 8888");
            pages.Insert(3, "https://www.facebook.com/nonumber\tPlumber without phone\tplumber rated +1 by clients");
            pages.Insert(5, "https://www.facebook.com/repeat\tPlumber repeat\tplumber +1 617 555 0002 again");
            // Pages on other sites: the facebook.com/ searches must leave them out, and the
            // youtube.com/ search keeps only the video.
            pages.Add("https://twitter.com/plumber\tPlumber on another site\tplumber +1 617 555 9999");
            pages.Add("https://www.youtube.com/watch?v=7\tPlumber video\tplumber tips +1 617 555 7777");
            File.WriteAllLines(PagesFile, pages);
            // Binds port 0 to learn a free port, then releases it for the server to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(Path.GetDirectoryName(typeof(SearchEngineFixture).Assembly.Location), "SearchEngine.exe");
            // Runs the server under mono with the port and the pages file. Output is redirected so
            // the next line can block until the server prints its first line.
            Server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {Port} \"{PagesFile}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Server.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            Server.Kill();
            File.Delete(PagesFile);
        }
    }

    public class SearchTests : UiTest, IClassFixture<SearchEngineFixture>
    {
        readonly MainForm Form = new MainForm();

        public SearchTests(SearchEngineFixture engine)
        {
            // {0} in each template is where the program puts the query.
            string host = "http://127.0.0.1:" + engine.Port;
            Program.AppSettings.GoogleSearchUrl = host + "/google/search?q={0}";
            Program.AppSettings.BingSearchUrl = host + "/bing/search?q={0}";
            Program.AppSettings.YahooSearchUrl = host + "/yahoo/search?p={0}";
            Form.Show();
        }

        void Fill(string keyword, string social, string country, string engine)
        {
            Find<TextBox>(Form, "txtKeyword").Text = keyword;
            Find<ComboBox>(Form, "cmbSocial").SelectedItem = social;
            Find<ComboBox>(Form, "cmbCountry").SelectedItem = country;
            Find<ComboBox>(Form, "cmbEngine").SelectedItem = engine;
        }

        string[][] Search(string engine, string social = "facebook.com/", string keyword = "plumber")
        {
            Fill(keyword, social, "United States (+1)", engine);
            using (Closer closer = new Closer())
            {
                Click(Form, "btnStart");
                // Waits up to 150 seconds, pumping this thread's messages so that the search's
                // grid updates and its message box can run.
                WaitFor(() => closer.Texts.Contains(Program.LanguagesManager.WorkIsDone), 150);
            }
            // Only the first five columns are read; phone is left out.
            return Form.dgvResults.Rows.Cast<DataGridViewRow>()
                .Select(r => new[] { "phonenumber", "title", "desc", "source", "weburl" }.Select(c => (string)r.Cells[c].Value).ToArray()).ToArray();
        }

        /// <summary>
        /// Every numbered page of the site once, across both result pages, in the order found.
        /// </summary>
        void AssertPlumbers(string[][] rows, Func<int, string> desc)
        {
            // 13 rows, not 16: the untitled, number-less and repeated pages are dropped. Row i-1
            // must be plumber i, so the order found is kept.
            Assert.Equal(13, rows.Length);
            for (int i = 1; i <= 13; i++)
                Assert.Equal(new[] { $"+1617555{i:0000}", $"Plumber {i} Boston", desc(i), $"https://www.facebook.com/plumber{i}", "www.facebook.com" }, rows[i - 1]);
            Assert.Equal("13 items listed", Form.tssLabelListed.Text);
        }

        [Fact]
        public void GoogleSearchListsEachNumberOnce()
        {
            // Google's description is the title, a newline and the snippet, with each comma turned
            // into '-'.
            AssertPlumbers(Search("Google"), i => $"Plumber {i} Boston\nCall us- +1 617 555 {i:0000}- any plumber job");
        }

        [Fact]
        public void GoogleVideoSearchReadsTheVideoContainers()
        {
            string[][] rows = Search("Google", "youtube.com/");

            Assert.Equal(new[] { "+16175557777", "Plumber video", "Plumber video\nplumber tips +1 617 555 7777", "https://www.youtube.com/watch?v=7", "www.youtube.com" }, rows.Single());
        }

        [Fact]
        public void BingSearchListsEachNumberOnce()
        {
            // The Bing and Yahoo descriptions are the snippet alone, with commas replaced by '-'.
            AssertPlumbers(Search("Bing"), i => $"Call us- +1 617 555 {i:0000}- any plumber job");
        }

        [Fact]
        public void YahooSearchListsEachNumberOnce()
        {
            AssertPlumbers(Search("Yahoo"), i => $"Call us- +1 617 555 {i:0000}- any plumber job");
        }

        [Theory]
        [InlineData("Google")]
        [InlineData("Bing")]
        [InlineData("Yahoo")]
        public void SearchWithoutResultsEndsWithTheDoneMessage(string engine)
        {
            // No page contains carpenter, so the grid stays empty, yet the search still ends with
            // the done message that Search waits for.
            Assert.Empty(Search(engine, keyword: "carpenter"));
        }

        [Theory]
        [InlineData("Google")]
        [InlineData("Bing")]
        public void StopEndsARunningSearch(string engine)
        {
            Fill("plumber", "facebook.com/", "United States (+1)", engine);
            using (Closer closer = new Closer())
            {
                Click(Form, "btnStart");
                // Stop is clicked as soon as the first row appears, while the search is still
                // running.
                WaitFor(() => Form.dgvResults.Rows.Count > 0, 60);
                Click(Form, "btnStop");
                int listed = Form.dgvResults.Rows.Count;
                // Ten seconds of pumping gives a search that ignored Stop time to add rows, which
                // the count check would catch.
                Pump(10);

                Assert.True(Program.IsStopped());
                Assert.Equal(listed, Form.dgvResults.Rows.Count);
                Assert.True(listed < 13);
                // Only the stop message appears; no WorkIsDone box follows it.
                Assert.Equal(new[] { Program.LanguagesManager.StoppedByUser }, closer.Texts);
            }
        }

        [Fact]
        public void StartAsksForEachMissingInput()
        {
            using (Closer closer = new Closer())
            {
                // Each click shows only the message for the first missing input, so the three
                // clicks yield keyword, social and country in that order.
                Click(Form, "btnStart");
                Fill("plumber", null, null, "Google");
                Click(Form, "btnStart");
                Fill("plumber", "facebook.com/", null, "Google");
                Click(Form, "btnStart");
                Pump(1);
                Languages L = Program.LanguagesManager;
                Assert.Equal(new[] { L.enterkeyword, L.selectsocial, L.selectcountry }, closer.Texts);
            }
            // No click got past the input checks.
            Assert.Equal(0, Form.dgvResults.Rows.Count);
        }

        [Fact]
        public void GetDataWithoutAPageAsksForASearchFirst()
        {
            using (Closer closer = new Closer())
            {
                // On a fresh form, Get Data shows only the MakeSearchFirst message.
                Click(Form, "btnGetData");
                Pump(1);
                Assert.Equal(new[] { Program.LanguagesManager.MakeSearchFirst }, closer.Texts);
            }
        }

        public override void Dispose()
        {
            Form.Dispose();
            base.Dispose();
        }
    }
}
