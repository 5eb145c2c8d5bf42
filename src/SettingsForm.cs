/*
 * Settings dialog over Program.AppSettings: the load handler copies each setting into its control,
 * and Save copies the controls back into that same object, writes it to settings.json and closes.
 * Closing the dialog any other way leaves the settings unchanged.
 */
using System;
using System.Windows.Forms;

namespace SocialMediaPhoneExtractor
{
    public class SettingsForm : Form
    {
        private TabControl tabControl1;
        private TabPage tabExport;
        private TabPage tabProxy;
        private Label lblDelimiter;
        private ComboBox cmbDelimiter;
        private Label lblEncoding;
        private ComboBox cmbEncoding;
        private Label lblColumns;
        private CheckedListBox clbColumns;
        private Label lblProxyServer;
        private TextBox txtProxyServer;
        private Label lblProxyPort;
        private NumericUpDown nudProxyPort;
        private CheckBox chkProxyAuthentification;
        private Label lblProxyLogin;
        private TextBox txtProxyLogin;
        private Label lblProxyPassword;
        private TextBox txtProxyPassword;
        private Button btnSave;

        public SettingsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The column list is filled from ColumnsToExport by index, so that array needs at least
        /// six entries, one for each grid column in grid order.
        /// </summary>
        private void InitializeComponent()
        {
            Languages L = Program.LanguagesManager;
            Settings S = Program.AppSettings;
            lblDelimiter = new Label { Name = "lblDelimiter", Text = "CSV delimiter", Left = 10, Top = 15, AutoSize = true };
            cmbDelimiter = new ComboBox { Name = "cmbDelimiter", DropDownStyle = ComboBoxStyle.DropDownList, Left = 130, Top = 12, Width = 220 };
            cmbDelimiter.Items.AddRange(new object[] { L.commause, L.semicolumn });
            lblEncoding = new Label { Name = "lblEncoding", Text = "Encoding", Left = 10, Top = 45, AutoSize = true };
            cmbEncoding = new ComboBox { Name = "cmbEncoding", DropDownStyle = ComboBoxStyle.DropDownList, Left = 130, Top = 42, Width = 220 };
            cmbEncoding.Items.AddRange(new object[] { "ASCII", "UTF-7", "UTF-8" });
            lblColumns = new Label { Name = "lblColumns", Text = "Columns to export", Left = 10, Top = 75, AutoSize = true };
            clbColumns = new CheckedListBox { Name = "clbColumns", Left = 130, Top = 72, Width = 220, Height = 110, CheckOnClick = true };
            string[] Columns = { L.TelefoneText, L.TitleText, L.DescText, L.SourceText, L.WeburlText, "Phone" };
            for (int i = 0; i < Columns.Length; i++)
                clbColumns.Items.Add(Columns[i], S.ColumnsToExport[i]);
            tabExport = new TabPage { Name = "tabExport", Text = "Export" };
            tabExport.Controls.AddRange(new Control[] { lblDelimiter, cmbDelimiter, lblEncoding, cmbEncoding, lblColumns, clbColumns });

            lblProxyServer = new Label { Name = "lblProxyServer", Text = "Proxy server", Left = 10, Top = 15, AutoSize = true };
            txtProxyServer = new TextBox { Name = "txtProxyServer", Left = 130, Top = 12, Width = 220 };
            lblProxyPort = new Label { Name = "lblProxyPort", Text = "Port", Left = 10, Top = 45, AutoSize = true };
            nudProxyPort = new NumericUpDown { Name = "nudProxyPort", Left = 130, Top = 42, Width = 100, Maximum = 65535 };
            chkProxyAuthentification = new CheckBox { Name = "chkProxyAuthentification", Text = "Authentication", Left = 10, Top = 72, AutoSize = true };
            lblProxyLogin = new Label { Name = "lblProxyLogin", Text = "Login", Left = 10, Top = 105, AutoSize = true };
            txtProxyLogin = new TextBox { Name = "txtProxyLogin", Left = 130, Top = 102, Width = 220 };
            lblProxyPassword = new Label { Name = "lblProxyPassword", Text = "Password", Left = 10, Top = 135, AutoSize = true };
            txtProxyPassword = new TextBox { Name = "txtProxyPassword", Left = 130, Top = 132, Width = 220, UseSystemPasswordChar = true };
            tabProxy = new TabPage { Name = "tabProxy", Text = "Proxy" };
            tabProxy.Controls.AddRange(new Control[] { lblProxyServer, txtProxyServer, lblProxyPort, nudProxyPort, chkProxyAuthentification, lblProxyLogin, txtProxyLogin, lblProxyPassword, txtProxyPassword });

            tabControl1 = new TabControl { Name = "tabControl1", Left = 5, Top = 5, Width = 380, Height = 220 };
            tabControl1.TabPages.AddRange(new[] { tabExport, tabProxy });
            btnSave = new Button { Name = "btnSave", Text = "Save", Left = 300, Top = 232 };
            btnSave.Click += btnSave_Click;

            Name = "SettingsForm";
            Text = "Settings";
            ClientSize = new System.Drawing.Size(390, 265);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(tabControl1);
            Controls.Add(btnSave);
            Load += SettingsForm_Load;
        }

        private void SettingsForm_Load(object sender, EventArgs e)
        {
            if (Program.LanguagesManager.FieldsData != null)
            {
                Program.LanguagesManager.InitControl(this, Controls);
                Program.LanguagesManager.InittabControl(tabControl1);
            }
            // The settings are shown after the language file's texts, so those never overwrite them.
            Settings S = Program.AppSettings;
            // A stored index outside its list, such as 3 for the encoding, makes the assignment
            // throw ArgumentOutOfRangeException.
            cmbDelimiter.SelectedIndex = S.CSVDelimiter;
            cmbEncoding.SelectedIndex = S.CSVEncoding;
            txtProxyServer.Text = S.ProxyServer;
            // The text goes first: a Value set while the language file's text is pending is parsed back from that text.
            nudProxyPort.Text = S.ProxyPort.ToString();
            // The stored port must lie from 0 to 65535, the control's range, or setting Value
            // throws.
            nudProxyPort.Value = S.ProxyPort;
            chkProxyAuthentification.Checked = S.ProxyAuthentification;
            txtProxyLogin.Text = S.ProxyAuthLogin;
            txtProxyPassword.Text = S.ProxyAuthPassword;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Settings S = Program.AppSettings;
            S.CSVDelimiter = cmbDelimiter.SelectedIndex;
            S.CSVEncoding = cmbEncoding.SelectedIndex;
            // This writes into the existing array; the loop stops after the six list items, so a
            // longer array keeps its extra entries.
            for (int i = 0; i < clbColumns.Items.Count; i++)
                S.ColumnsToExport[i] = clbColumns.GetItemChecked(i);
            S.ProxyServer = txtProxyServer.Text;
            S.ProxyPort = (int)nudProxyPort.Value;
            S.ProxyAuthentification = chkProxyAuthentification.Checked;
            S.ProxyAuthLogin = txtProxyLogin.Text;
            S.ProxyAuthPassword = txtProxyPassword.Text;
            // S is already changed when Save runs, so if writing the file throws, the new values
            // stay in memory but not on disk, and the dialog stays open.
            S.Save();
            Close();
        }
    }
}
