/*
 * Checks three parts of the program through its forms: settings saved from SettingsForm and read
 * back by Program.Main, the licence dialog refusing keys, and the Language.txt file that Languages
 * reads and writes. The language file holds message lines first, then Form*control*text lines that
 * rename controls, grid columns and tab pages. RunMain runs Program.Main until its main window
 * opens, so these tests see what a real start loads.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using SocialMediaPhoneExtractor;
using Xunit;

namespace Tests
{
    public class SettingsLicenceLanguageTests : UiTest
    {
        [Fact]
        public void SavedSettingsShowInTheExportsAfterARestart()
        {
            using (SettingsForm settings = new SettingsForm())
            {
                settings.Show();
                Find<ComboBox>(settings, "cmbDelimiter").SelectedIndex = 1;
                // Item 1 of the column list is Title; with it unchecked, cell 1 of the sheet holds
                // the description.
                Find<CheckedListBox>(settings, "clbColumns").SetItemChecked(1, false);
                Find<TextBox>(settings, "txtProxyServer").Text = "127.0.0.1";
                Click(settings, "btnSave");
            }
            // A fresh Settings drops the in-memory values, so only what btnSave wrote out can
            // reach the exports after RunMain.
            Program.AppSettings = new Settings();

            RunMain();

            using (MainForm form = new MainForm())
            {
                form.dgvResults.Rows.Add("+16175550001", "Joe Plumber", "Call +1 617 555 0001", "https://www.facebook.com/joe", "www.facebook.com", null);
                ExportManager.SaveToCSV(Program.AppSettings, "out.csv", form.dgvResults);
                ExportManager.SaveToXLS(Program.AppSettings, "out.xls", form.dgvResults);
            }
            // Delimiter index 1 gives ';'. The CSV still includes Title, so the unchecked column
            // shows only in the sheet.
            Assert.Equal("+16175550001;Joe Plumber;Call +1 617 555 0001;https://www.facebook.com/joe;www.facebook.com;", File.ReadAllLines("out.csv")[1]);
            using (FileStream stream = File.OpenRead("out.xls"))
                Assert.Equal("Call +1 617 555 0001", new HSSFWorkbook(stream).GetSheetAt(0).GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal("127.0.0.1", Program.AppSettings.ProxyServer);
        }

        [Fact]
        public void RegisterIsRefusedAndTheDemoStays()
        {
            using (LicenceRegister register = new LicenceRegister())
            using (Closer closer = new Closer())
            {
                register.Show();
                Find<TextBox>(register, "txtName").Text = "Joe";
                Find<TextBox>(register, "txtKey").Text = "ABCD-1234";
                Click(register, "btnRegister");
                Find<TextBox>(register, "txtKey").Text = "";
                Click(register, "btnRegister");

                // A made-up key and an empty key both get the same refusal.
                Assert.Equal(new[] { "Wrong Registation Detail", "Wrong Registation Detail" }, closer.Texts);
            }
            Assert.True(Program.IsDemoVersion);
        }

        [Fact]
        public void LanguageFileTranslatesMessagesControlsColumnsAndTabs()
        {
            // Lines Messages*Text i* for i from 0 to 36: the first 37 lines are messages by
            // position, and the test reads back positions 26 and 6.
            string[] messages = Enumerable.Range(0, 37).Select(i => "Messages*Text " + i + "*").ToArray();
            File.WriteAllLines("Language.txt", messages.Concat(new[]
            {
                "MainForm*btnStart*Beginnen", "DataGridView*title*Titel", "SettingsForm*btnSave*Speichern", "TabControl*tabProxy*Vermittler"
            }));

            string start = null, title = null, desc = null;
            RunMain(form =>
            {
                start = Find<Button>(form, "btnStart").Text;
                title = form.dgvResults.Columns["title"].HeaderText;
                desc = form.dgvResults.Columns["desc"].HeaderText;
            });

            // Message 26 becomes the Desc column header, while Title takes its text from its
            // DataGridView line.
            Assert.Equal(new[] { "Beginnen", "Titel", "Text 26" }, new[] { start, title, desc });
            using (MainForm form = new MainForm())
            using (Closer closer = new Closer())
            {
                form.Show();
                Click(form, "btnExport");
                // Export on the empty grid shows message 6.
                Assert.Equal(new[] { "Text 6" }, closer.Texts);
            }
            using (SettingsForm settings = new SettingsForm())
            {
                settings.Show();
                Assert.Equal("Speichern", Find<Button>(settings, "btnSave").Text);
                // A TabControl line names a tab page, found here by its key in tabControl1.
                Assert.Equal("Vermittler", Find<TabControl>(settings, "tabControl1").TabPages["tabProxy"].Text);
            }
        }

        [Fact]
        public void ExportedLanguageFileListsTheFormsControlsAndColumns()
        {
            // Writes out the current default language, so loading the file back must give the
            // built-in texts.
            Program.LanguagesManager.ExportFields("Language.txt");

            Languages loaded = new Languages();
            loaded.InitFields("Language.txt");
            Assert.Equal(new[] { "No data to export.", "Error in Export", "Insert Location" }, new[] { loaded.NoDataToExport, loaded.exportError, loaded.Alert_2 });
            // Each field row joined with '*' matches the file's line format.
            string[] rows = loaded.FieldsData.Select(f => string.Join("*", f)).ToArray();
            Assert.Contains("MainForm*btnStart*Start", rows);
            Assert.Contains("DataGridView*phonenumber*PhoneNumber", rows);
            Assert.Contains("RegistrationForm*btnRegister*Register", rows);
            Assert.Contains("SettingsForm*tabProxy*Proxy", rows);

            // The loaded language is made current, and SettingsForm is then built with it while it
            // shows the stored delimiter and port.
            Program.LanguagesManager = loaded;
            Program.AppSettings.CSVDelimiter = 1;
            Program.AppSettings.ProxyPort = 3128;
            using (SettingsForm settings = new SettingsForm())
            {
                settings.Show();
                Assert.Equal(1, Find<ComboBox>(settings, "cmbDelimiter").SelectedIndex);
                Assert.Equal(3128, Find<NumericUpDown>(settings, "nudProxyPort").Value);
            }
        }
    }
}
