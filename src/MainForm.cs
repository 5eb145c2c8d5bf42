/*
 * Main window: a keyword, social site, country and search engine chosen here become a query
 * address in SearchUrl. Search shows that address in the embedded browser, and Get data hands the
 * loaded page to the chosen engine's scrapper. Start instead makes a new scrapper that fetches the
 * results into dgvResults itself, and Stop sets Program.Stopped and calls that scrapper's stop
 * method through StopRunning. Export writes the grid through ExportManager in the format picked in
 * the save dialog. Every click reads the current control values again, so changing a choice
 * affects only later clicks.
 */
using System;
using System.Windows.Forms;
using SocialMediaPhoneExtractor.LinksScrapers;

namespace SocialMediaPhoneExtractor
{
    public class MainForm : Form
    {
        public DataGridView dgvResults;
        public ToolStripStatusLabel tssLabelListed;
        public ToolStripProgressBar tsProgress;
        private StatusStrip statusStrip1;
        private FlowLayoutPanel panelTop;
        private SplitContainer splitContainer1;
        private Label lblKeyword;
        private TextBox txtKeyword;
        private Label lblSocial;
        private ComboBox cmbSocial;
        private Label lblCountry;
        private ComboBox cmbCountry;
        private Label lblEngine;
        private ComboBox cmbEngine;
        private Button btnSearch;
        private Button btnGetData;
        private Button btnStart;
        private Button btnStop;
        private Button btnExport;
        private Button btnSettings;
        private Button btnRegister;
        private Button btnExportLanguage;
        private WebBrowser webBrowser1;

        /// <summary>
        /// StopFetching of the scrapper that Start ran last.
        /// </summary>
        private Action StopRunning;

        /// <summary>
        /// Each entry goes verbatim after site: in the query, and for Google it is also passed to
        /// the scrapper.
        /// </summary>
        static readonly string[] SocialNetworks = { "facebook.com/", "instagram.com/", "twitter.com/", "linkedin.com/", "youtube.com/" };
        /// <summary>
        /// Each entry must end with its calling code in parentheses, because SearchUrl keeps the
        /// text after the first '(' and trims ')', so "Spain (+34)" gives "+34".
        /// </summary>
        static readonly string[] Countries =
        {
            "Argentina (+54)", "Australia (+61)", "Austria (+43)", "Belgium (+32)", "Brazil (+55)", "Canada (+1)",
            "China (+86)", "Croatia (+385)", "Egypt (+20)", "France (+33)", "Germany (+49)", "Greece (+30)",
            "India (+91)", "Ireland (+353)", "Italy (+39)", "Mexico (+52)", "Netherlands (+31)", "Pakistan (+92)",
            "Poland (+48)", "Portugal (+351)", "Russia (+7)", "Saudi Arabia (+966)", "South Africa (+27)",
            "Spain (+34)", "Sweden (+46)", "Switzerland (+41)", "Turkey (+90)", "United Arab Emirates (+971)",
            "United Kingdom (+44)", "United States (+1)"
        };

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The split container is added before the top panel and the status strip, so it is docked
        /// last and fills only the space those two leave. Grid headers take the current language
        /// texts, except the sixth, which is fixed.
        /// </summary>
        private void InitializeComponent()
        {
            Languages L = Program.LanguagesManager;
            panelTop = new FlowLayoutPanel { Name = "panelTop", Dock = DockStyle.Top, Height = 70 };
            lblKeyword = new Label { Name = "lblKeyword", Text = "Keyword", AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
            txtKeyword = new TextBox { Name = "txtKeyword", Width = 160 };
            lblSocial = new Label { Name = "lblSocial", Text = "Social network", AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
            cmbSocial = new ComboBox { Name = "cmbSocial", DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
            cmbSocial.Items.AddRange(SocialNetworks);
            lblCountry = new Label { Name = "lblCountry", Text = "Country", AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
            cmbCountry = new ComboBox { Name = "cmbCountry", DropDownStyle = ComboBoxStyle.DropDownList, Width = 170 };
            cmbCountry.Items.AddRange(Countries);
            lblEngine = new Label { Name = "lblEngine", Text = "Search engine", AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
            cmbEngine = new ComboBox { Name = "cmbEngine", DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
            cmbEngine.Items.AddRange(new object[] { "Google", "Bing", "Yahoo" });
            cmbEngine.SelectedIndex = 0;
            btnSearch = new Button { Name = "btnSearch", Text = "Search", AutoSize = true };
            btnSearch.Click += btnSearch_Click;
            btnGetData = new Button { Name = "btnGetData", Text = "Get data", AutoSize = true };
            btnGetData.Click += btnGetData_Click;
            btnStart = new Button { Name = "btnStart", Text = "Start", AutoSize = true };
            btnStart.Click += btnStart_Click;
            btnStop = new Button { Name = "btnStop", Text = "Stop", AutoSize = true };
            btnStop.Click += btnStop_Click;
            btnExport = new Button { Name = "btnExport", Text = "Export", AutoSize = true };
            btnExport.Click += btnExport_Click;
            btnSettings = new Button { Name = "btnSettings", Text = "Settings", AutoSize = true };
            btnSettings.Click += btnSettings_Click;
            btnRegister = new Button { Name = "btnRegister", Text = "Register", AutoSize = true };
            btnRegister.Click += btnRegister_Click;
            btnExportLanguage = new Button { Name = "btnExportLanguage", Text = "Export language file", AutoSize = true };
            btnExportLanguage.Click += btnExportLanguage_Click;
            panelTop.Controls.AddRange(new Control[] { lblKeyword, txtKeyword, lblSocial, cmbSocial, lblCountry, cmbCountry, lblEngine, cmbEngine,
                btnSearch, btnGetData, btnStart, btnStop, btnExport, btnSettings, btnRegister, btnExportLanguage });

            dgvResults = new DataGridView { Name = "dgvResults", Dock = DockStyle.Fill, AllowUserToAddRows = false, ReadOnly = true };
            dgvResults.Columns.Add("phonenumber", L.TelefoneText);
            dgvResults.Columns.Add("title", L.TitleText);
            dgvResults.Columns.Add("desc", L.DescText);
            dgvResults.Columns.Add("source", L.SourceText);
            dgvResults.Columns.Add("weburl", L.WeburlText);
            dgvResults.Columns.Add("phone", "Phone");
            webBrowser1 = new WebBrowser { Name = "webBrowser1", Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
            splitContainer1 = new SplitContainer { Name = "splitContainer1", Dock = DockStyle.Fill, Width = 1200, SplitterDistance = 750 };
            splitContainer1.Panel1.Controls.Add(dgvResults);
            splitContainer1.Panel2.Controls.Add(webBrowser1);

            tssLabelListed = new ToolStripStatusLabel { Name = "tssLabelListed" };
            tsProgress = new ToolStripProgressBar { Name = "tsProgress" };
            statusStrip1 = new StatusStrip { Name = "statusStrip1" };
            statusStrip1.Items.AddRange(new ToolStripItem[] { tssLabelListed, tsProgress });

            Name = "MainForm";
            Text = "Social Media Phone Extractor";
            ClientSize = new System.Drawing.Size(1200, 700);
            Controls.Add(splitContainer1);
            Controls.Add(panelTop);
            Controls.Add(statusStrip1);
            Load += MainForm_Load;
        }

        /// <summary>
        /// Without a language file the built-in texts stay; with one, the control texts, the grid
        /// headers and the menu are replaced.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            if (Program.LanguagesManager.FieldsData == null)
                return;
            Program.LanguagesManager.InitControl(this, Controls);
            Program.LanguagesManager.InitTableColumns(dgvResults);
            Program.LanguagesManager.InitMenu(this);
        }

        /// <summary>
        /// The chosen engine's address for site:social "keyword" "calling code", or null after telling
        /// what is missing.
        /// </summary>
        private string SearchUrl()
        {
            Languages L = Program.LanguagesManager;
            // A keyword made only of spaces counts as empty; the keyword is trimmed again when it
            // is placed in the query.
            if (txtKeyword.Text.Trim() == "")
            {
                MessageBox.Show(L.enterkeyword);
                return null;
            }
            if (cmbSocial.SelectedIndex < 0)
            {
                MessageBox.Show(L.selectsocial);
                return null;
            }
            if (cmbCountry.SelectedIndex < 0)
            {
                MessageBox.Show(L.selectcountry);
                return null;
            }
            // For "United States (+1)", keyword plumber and facebook.com/, this gives +1 and the
            // query site:facebook.com/ "plumber" "+1".
            string CallingCode = cmbCountry.Text.Substring(cmbCountry.Text.IndexOf('(') + 1).TrimEnd(')');
            string Query = string.Format("site:{0} \"{1}\" \"{2}\"", cmbSocial.Text, txtKeyword.Text.Trim(), CallingCode);
            // Google is used for any engine text other than Bing or Yahoo.
            string Template = Program.AppSettings.GoogleSearchUrl;
            if (cmbEngine.Text == "Bing")
                Template = Program.AppSettings.BingSearchUrl;
            else if (cmbEngine.Text == "Yahoo")
                Template = Program.AppSettings.YahooSearchUrl;
            // The whole escaped query fills {0}; a template with a placeholder above {0} makes
            // string.Format throw FormatException.
            return string.Format(Template, Uri.EscapeDataString(Query));
        }

        /// <summary>
        /// Each click makes a new scrapper and replaces StopRunning, so Stop reaches only the
        /// latest one; the flag left by an earlier Stop is cleared before the run begins.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            string Url = SearchUrl();
            if (Url == null)
                return;
            Program.Stopped = false;
            if (cmbEngine.Text == "Bing")
            {
                BingScrapper Scrapper = new BingScrapper();
                StopRunning = Scrapper.StopFetching;
                Scrapper.StartFetching(Url, this, dgvResults, false);
            }
            else if (cmbEngine.Text == "Yahoo")
            {
                YahooScrapper Scrapper = new YahooScrapper();
                StopRunning = Scrapper.StopFetching;
                Scrapper.StartFetching(Url, this, dgvResults, false);
            }
            else
            {
                GoogleScrapper Scrapper = new GoogleScrapper();
                StopRunning = Scrapper.StopFetching;
                // Only the Google scrapper is given the selected social site.
                Scrapper.StartFetching(Url, this, dgvResults, false, cmbSocial.Text);
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            Program.Stopped = true;
            // StopRunning stays null until the first Start, which is why the call is
            // null-conditional.
            StopRunning?.Invoke();
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            string Url = SearchUrl();
            if (Url != null)
                webBrowser1.Navigate(Url);
        }

        /// <summary>
        /// The handler is async void because the Google path is awaited; the Bing and Yahoo calls
        /// are not awaited.
        /// </summary>
        private async void btnGetData_Click(object sender, EventArgs e)
        {
            // Scraping is refused until the browser holds a page.
            if (webBrowser1.Document == null)
            {
                MessageBox.Show(Program.LanguagesManager.MakeSearchFirst);
                return;
            }
            Program.Stopped = false;
            if (cmbEngine.Text == "Bing")
                BingScrapper.GetLinks(webBrowser1, this);
            else if (cmbEngine.Text == "Yahoo")
                YahooScrapper.GetLinks(webBrowser1, this);
            else
                await GoogleScrapper.GetLinksAsync(webBrowser1, this);
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            Languages L = Program.LanguagesManager;
            // AllowUserToAddRows is off, so a count of zero means there are no result rows.
            if (dgvResults.Rows.Count <= 0)
            {
                MessageBox.Show(L.NoDataToExport);
                return;
            }
            SaveFileDialog Dialog = new SaveFileDialog();
            Dialog.Filter = string.Format("{0}|*.csv|{1}|*.txt|{2}|*.xls", L.csvformat, L.tabformat, L.Excelfileformat);
            if (Dialog.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                // FilterIndex counts from 1 in the filter's order: 1 is CSV, 2 is tab-separated
                // text, and anything else is Excel.
                if (Dialog.FilterIndex == 1)
                    ExportManager.SaveToCSV(Program.AppSettings, Dialog.FileName, dgvResults);
                else if (Dialog.FilterIndex == 2)
                    ExportManager.SaveToText(Program.AppSettings, Dialog.FileName, dgvResults);
                else
                    ExportManager.SaveToXLS(Program.AppSettings, Dialog.FileName, dgvResults);
                MessageBox.Show(L.exportsuccess);
            }
            catch (Exception ex)
            {
                // Any failure while exporting is logged and reported to the user instead of
                // escaping the handler.
                ExportManager.Log(ex.Message);
                MessageBox.Show(L.exportError);
            }
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            new SettingsForm().ShowDialog(this);
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            new LicenceRegister().ShowDialog(this);
        }

        /// <summary>
        /// Writes the current texts to a file; when it is saved as Language.txt in the working
        /// directory, Main loads it at the next start.
        /// </summary>
        private void btnExportLanguage_Click(object sender, EventArgs e)
        {
            SaveFileDialog Dialog = new SaveFileDialog { Filter = "Language file|*.txt", FileName = "Language.txt" };
            if (Dialog.ShowDialog() == DialogResult.OK)
                Program.LanguagesManager.ExportFields(Dialog.FileName);
        }
    }
}
