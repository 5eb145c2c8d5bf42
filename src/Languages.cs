/*
 * Holds the user-interface text for one language and moves it between a star-separated text file
 * and the application's forms. InitFields loads the file: its first 37 lines fill the message
 * fields by position, and every later line becomes a row of FieldsData. InitControl,
 * InitTableColumns and InittabControl then copy those rows onto controls, grid columns and tab
 * pages by matching names, so InitFields must run before them. ExportFields writes a file in the
 * same layout from the current messages and the designer texts of newly built forms, which gives a
 * template to translate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SocialMediaPhoneExtractor
{
    public class Languages
    {
        /// <summary>
        /// Each row is one file line split on '*': [0] is a form name, "DataGridView" or
        /// "TabControl", [1] is the item name and [2] is its text. It stays null until InitFields
        /// runs.
        /// </summary>
        public List<string[]> FieldsData;
        /// <summary>
        /// This is the number of message lines at the top of a language file. It must match the
        /// number of fields that InitFields reads and that ExportFields writes.
        /// </summary>
        private int NbrStaticMessages = 37;

        /// <summary>
        /// These English defaults stay in place unless InitFields replaces them.
        /// </summary>
        public string WorkIsDone = "Processing is done!";
        public string StoppedByUser = "Stopped by user!";
        public string RestartApplication = "Please Restart application";
        public string WrongCodeMessage = "Wrong Registation Detail";
        /// <summary>
        /// The text holds a {0} placeholder, so a translation should keep it.
        /// </summary>
        public string DeleteSomeRows = "Do you really want to delete {0} rows from list?";
        public string DeleteAllRows = "Do you really want to delete all rows from list?";
        public string NoDataToExport = "No data to export.";
        public string NoDataSelectedToExport = "No data is selected to export.";
        public string MakeSearchFirst = "Please search first and then click getdata";
        public string ExitMessage = "Do you really want to exit?";
        public string csvformat = "CSV(comma separated file)";
        public string tabformat = "Tab separated text file";
        public string Excelfileformat = "Microsoft Excel File";
        public string commause = ", - comma(for USA)";
        public string semicolumn = "; - semicolon(for Europe)";
        public string AllNumber = "No All Number";
        public string YesWhatsuponly = "Yes";
        public string listed = "items listed";
        public string exported = "items exported";
        public string exportstart = "Export is started...";
        public string exportingdata = "Exporting data...";
        public string exportsuccess = "Export Successfully";
        public string exportError = "Error in Export";
        public string Expiredmsg = "Your Software Expired, please renew with Software";
        public string Progresstext = "Progress:";
        public string TelefoneText = "PhoneNumber";
        public string TitleText = "Title";
        public string DescText = "Desc";
        public string SourceText = "Source";
        public string WeburlText = "Website URL";
        public string progresstext = "Progress";
        public string enterkeyword = "Please Enter Keyword";
        public string selectsocial = "Please select Social Network";
        public string selectcountry = "Please select Country";
        public string GoogleMapFormName = "Google Map Extractor";
        public string Alert_1 = "Insert Keyword";
        public string Alert_2 = "Insert Location";


        public void InitFields(string FileName)
        {
            // Each line's text is the second '*' field, and the leading label is ignored. For
            // example, "Messages*Processing is done!*" splits into "Messages", "Processing is
            // done!" and "", and index 1 is used. A file with fewer than 37 lines, or a message
            // line with no '*', throws an IndexOutOfRangeException.
            string[] FieldsAll = File.ReadAllLines(FileName);
            WorkIsDone = FieldsAll[0].Split('*')[1];
            StoppedByUser = FieldsAll[1].Split('*')[1];
            RestartApplication = FieldsAll[2].Split('*')[1];
            WrongCodeMessage = FieldsAll[3].Split('*')[1];
            DeleteSomeRows = FieldsAll[4].Split('*')[1];
            DeleteAllRows = FieldsAll[5].Split('*')[1];
            NoDataToExport = FieldsAll[6].Split('*')[1];
            NoDataSelectedToExport = FieldsAll[7].Split('*')[1];
            MakeSearchFirst = FieldsAll[8].Split('*')[1];
            ExitMessage = FieldsAll[9].Split('*')[1];
            csvformat = FieldsAll[10].Split('*')[1];
            tabformat = FieldsAll[11].Split('*')[1];
            Excelfileformat = FieldsAll[12].Split('*')[1];
            commause = FieldsAll[13].Split('*')[1];
            semicolumn = FieldsAll[14].Split('*')[1];
            AllNumber = FieldsAll[15].Split('*')[1];
            YesWhatsuponly = FieldsAll[16].Split('*')[1];
            listed = FieldsAll[17].Split('*')[1];
            exported = FieldsAll[18].Split('*')[1];
            exportstart = FieldsAll[19].Split('*')[1];
            exportingdata = FieldsAll[20].Split('*')[1];
            exportsuccess = FieldsAll[21].Split('*')[1];
            Expiredmsg = FieldsAll[22].Split('*')[1];
            Progresstext = FieldsAll[23].Split('*')[1];
            TelefoneText = FieldsAll[24].Split('*')[1];
            TitleText = FieldsAll[25].Split('*')[1];
            DescText = FieldsAll[26].Split('*')[1];
            SourceText = FieldsAll[27].Split('*')[1];
            WeburlText = FieldsAll[28].Split('*')[1];
            progresstext = FieldsAll[29].Split('*')[1];
            enterkeyword = FieldsAll[30].Split('*')[1];
            selectsocial = FieldsAll[31].Split('*')[1];
            selectcountry = FieldsAll[32].Split('*')[1];
            GoogleMapFormName = FieldsAll[33].Split('*')[1];
            // exportError is read from position 34, after GoogleMapFormName, not next to
            // exportsuccess. ExportFields writes the messages in this same order, so the two lists
            // must change together.
            exportError = FieldsAll[34].Split('*')[1];
            Alert_1 = FieldsAll[35].Split('*')[1];
            Alert_2 = FieldsAll[36].Split('*')[1];

            // The list is rebuilt on every call, so loading a second file replaces the earlier
            // rows instead of merging with them. If a text contains '*', it splits into extra
            // fields, and only the part before that star reaches [2].
            FieldsData = new List<string[]>();
            for (int i = NbrStaticMessages; i < FieldsAll.Length; i++)
                FieldsData.Add(FieldsAll[i].Split('*'));
        }

        public void ExportFields(string ExportFileName)
        {
            // This creates or empties the file first, because every later write appends to it.
            File.WriteAllText(ExportFileName, "");

            // Each exported line ends with a star before the newline, so splitting gives an extra
            // empty field.
            // One line per message, in the order InitFields reads them.
            foreach (string Message in new[] { WorkIsDone, StoppedByUser, RestartApplication, WrongCodeMessage, DeleteSomeRows, DeleteAllRows, NoDataToExport, NoDataSelectedToExport, MakeSearchFirst, ExitMessage, csvformat, tabformat, Excelfileformat, commause, semicolumn, AllNumber, YesWhatsuponly, listed, exported, exportstart, exportingdata, exportsuccess, Expiredmsg, Progresstext, TelefoneText, TitleText, DescText, SourceText, WeburlText, progresstext, enterkeyword, selectsocial, selectcountry, GoogleMapFormName, exportError, Alert_1, Alert_2 })
                File.AppendAllText(ExportFileName, string.Format("Messages*{0}*{1}", Message, Environment.NewLine));

            // The forms are built only to read their designer control names and texts, and they
            // are disposed without being shown.
            MainForm form = new MainForm();
            SaveControls(ExportFileName, "MainForm", form.Controls);
            // The result grid's column headers are written as DataGridView rows, which
            // InitTableColumns reads back.
            SaveTableColumns(ExportFileName, form.dgvResults);
            form.Dispose();

            LicenceRegister registration = new LicenceRegister();
            SaveControls(ExportFileName, "RegistrationForm", registration.Controls);
            registration.Dispose();

            SettingsForm settingsForm = new SettingsForm();
            SaveControls(ExportFileName, "SettingsForm", settingsForm.Controls);
            settingsForm.Dispose();
        }

        /// <summary>
        /// Flattens an item and all its drop-down descendants depth-first, with the item itself
        /// first. For example, File holding Open and Recent, where Recent holds A, gives File,
        /// Open, Recent, A.
        /// </summary>
        private ToolStripItem[] GetAllChildren(ToolStripItem item)
        {
            List<ToolStripItem> lst = new List<ToolStripItem> { item };

            // Only these three item types are searched for DropDownItems; any other item returns
            // just itself.
            switch (item)
            {
                case ToolStripMenuItem menu:
                    foreach (ToolStripItem i in menu.DropDownItems)
                        lst.AddRange(GetAllChildren(i));
                    break;
                case ToolStripSplitButton split_button:
                    foreach (ToolStripItem i in split_button.DropDownItems)
                        lst.AddRange(GetAllChildren(i));
                    break;
                case ToolStripDropDownButton drop_down_button:
                    foreach (ToolStripItem i in drop_down_button.DropDownItems)
                        lst.AddRange(GetAllChildren(i));
                    break;
            }

            return lst.ToArray();
        }


        /// <summary>
        /// Recurses so that controls nested in containers are matched as well. Every control is
        /// looked up under Form.Name, so a row's first field must equal that name.
        /// </summary>
        public void InitControl(Form Form, Control.ControlCollection Controls)
        {
            foreach (Control item in Controls)
            {
                SetControlText(Form.Name, item);
                InitControl(Form, item.Controls);
            }
        }

        public void InitMenu(MainForm mf)
        {
        }

        /// <summary>
        /// Every row is checked against every column, and if several rows match, the last one wins.
        /// A NullReferenceException is thrown if InitFields has not run, because FieldsData is then
        /// null.
        /// </summary>
        public void InitTableColumns(DataGridView dgv)
        {
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                for (int i = 0; i < FieldsData.Count; i++)
                {
                    if (FieldsData[i][0] == "DataGridView" && col.Name == FieldsData[i][1])
                        col.HeaderText = FieldsData[i][2];
                }
            }
        }
        /// <summary>
        /// Works like InitTableColumns, but matches TabControl rows to the page Name and sets the
        /// tab caption.
        /// </summary>
        public void InittabControl(TabControl tabControl)
        {
            foreach (TabPage page in tabControl.TabPages)
            {
                for (int i = 0; i < FieldsData.Count; i++)
                {
                    if (FieldsData[i][0] == "TabControl" && page.Name == FieldsData[i][1])
                        page.Text = FieldsData[i][2];
                }
            }
        }

        /// <summary>
        /// Writes one FormName*Name*Text line per control, each parent before its children. A
        /// control text that contains a newline or a '*' will not read back as one row.
        /// </summary>
        public void SaveControls(string ExportFileName, string FormName, Control.ControlCollection Controls)
        {
            foreach (Control item in Controls)
            {
                File.AppendAllText(ExportFileName, string.Format("{0}*{1}*{2}{3}", FormName, item.Name, item.Text, Environment.NewLine));
                SaveControls(ExportFileName, FormName, item.Controls);
            }
        }

        /// <summary>
        /// Each item, including nested drop-down items, is written with the label "Menu".
        /// </summary>
        public void SaveMenuItems(string ExportFileName, ToolStripItemCollection ItemsCollection)
        {
            foreach (ToolStripItem item in ItemsCollection)
                foreach (ToolStripItem menu in GetAllChildren(item))
                    File.AppendAllText(ExportFileName, string.Format("{0}*{1}*{2}{3}", "Menu", menu.Name, menu.Text, Environment.NewLine));
        }

        public void SaveTableColumns(string ExportFileName, DataGridView dgv)
        {
            foreach (DataGridViewColumn col in dgv.Columns)
                File.AppendAllText(ExportFileName, string.Format("{0}*{1}*{2}{3}", "DataGridView", col.Name, col.HeaderText, Environment.NewLine));
        }

        /// <summary>
        /// Scans every row for each control, so the last matching row sets the text. An exception
        /// from setting Text is swallowed, so one control that fails does not stop the others.
        /// </summary>
        private void SetControlText(string FormName, Control Ctrl)
        {
            for (int i = 0; i < FieldsData.Count; i++)
            {
                if (FieldsData[i][0] == FormName && FieldsData[i][1] == Ctrl.Name)
                {
                    try
                    {
                        Ctrl.Text = FieldsData[i][2];
                    }
                    catch { }
                }
            }
        }
    }
}
