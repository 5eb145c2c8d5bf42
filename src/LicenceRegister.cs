/*
 * Dialog that sends a name and licence key to LicenceServer.Register. An accepted pair clears demo
 * mode and closes the dialog; a refused one shows the language file's wrong-code message and
 * leaves the dialog open for another try.
 */
using System;
using System.Windows.Forms;

namespace SocialMediaPhoneExtractor
{
    public class LicenceRegister : Form
    {
        private Label lblName;
        private TextBox txtName;
        private Label lblKey;
        private TextBox txtKey;
        private Button btnRegister;

        public LicenceRegister()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lblName = new Label { Name = "lblName", Text = "Name", Left = 10, Top = 15, AutoSize = true };
            txtName = new TextBox { Name = "txtName", Left = 90, Top = 12, Width = 250 };
            lblKey = new Label { Name = "lblKey", Text = "Licence key", Left = 10, Top = 45, AutoSize = true };
            txtKey = new TextBox { Name = "txtKey", Left = 90, Top = 42, Width = 250 };
            btnRegister = new Button { Name = "btnRegister", Text = "Register", Left = 265, Top = 75 };
            btnRegister.Click += btnRegister_Click;

            Name = "RegistrationForm";
            Text = "Registration";
            ClientSize = new System.Drawing.Size(350, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.AddRange(new Control[] { lblName, txtName, lblKey, txtKey, btnRegister });
            Load += LicenceRegister_Load;
        }

        private void LicenceRegister_Load(object sender, EventArgs e)
        {
            // Control texts are replaced only when a language file was loaded; otherwise the
            // built-in ones stay.
            if (Program.LanguagesManager.FieldsData != null)
                Program.LanguagesManager.InitControl(this, Controls);
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            if (!LicenceServer.Register(txtName.Text, txtKey.Text))
            {
                MessageBox.Show(Program.LanguagesManager.WrongCodeMessage);
                return;
            }
            Program.IsDemoVersion = false;
            Close();
        }
    }
}
