/*
 * Writes the rows of a Windows Forms grid to a delimited CSV file, a tab-separated text file or an
 * Excel sheet, and map-listing variants can also download the image URLs in the grid into
 * per-business folders. Each Save method resolves the encoding, empties the target file and writes
 * a header. It then adds one line per row through BuildCSVLine or BuildTxtLine, taking either
 * every row or only the selected rows, which are walked from the last entry of SelectedRows to the
 * first. Settings supplies the delimiter index, the encoding code and the ColumnsToExport flags;
 * image downloads read proxy values from Program.AppSettings. Errors during image saving go to
 * log.txt through Log and do not stop the export.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Net;
namespace SocialMediaPhoneExtractor
{
    /// <summary>
    /// All members are static, so the only state shared between calls is the label arrays and the
    /// log file on disk.
    /// </summary>
    public static class ExportManager
    {
        /// <summary>
        /// Header labels for SaveToCSV and SaveToText, taken by grid column position: the first
        /// five are localized texts and the rest are literals, 13 in all. Those methods read
        /// Columns[i] for every grid column, so a grid with more than 13 columns throws
        /// IndexOutOfRangeException while the header is built.
        /// </summary>
        static string[] Columns =
        {
           Program.LanguagesManager.TelefoneText,

           Program.LanguagesManager.TitleText,
           Program.LanguagesManager.DescText,
            Program.LanguagesManager.SourceText,
            Program.LanguagesManager.WeburlText,"Phone","Date","Phone2","Price","Image link","Email","Note","Details Link"
        };

        static string[] Columns_GMAP =
{
           "Business Name",

           "Phone",
           "Website",
            "Address",
            "Latitude",
            "Longitude",
            "Rating",
            "Review",
            "Category",
            "Image1",
            "Image2",
            "Image3",
            "Image4",
            "Image5", "Image6", "Image7", "Image8","Image9","Image10",
            "WorkingHour",
            "Facebookprofile",
            "instagramprofile",
            "linkedinprofile",
            "Twitterprofile"

        };
        /// <summary>
        /// Settings.CSVDelimiter indexes this array: 0 selects a comma and 1 a semicolon. Both are
        /// one character long, which the single-character trim of the trailing delimiter depends
        /// on.
        /// </summary>
        static string[] CSVDelimiters = { ",", ";" };

        /// <summary>
        /// Formats one grid row as a CSV line over every grid column, without consulting
        /// ColumnsToExport. For example, with a comma delimiter the cells "a", "b,c" and null give
        /// a,"b,c", followed by a line break.
        /// </summary>
        public static string BuildCSVLine(Settings AppSettings, DataGridView dgv, int RowIndex)
        {
            string Ret = "";
            for (int i = 0; i <= dgv.Columns.Count - 1; i++)
            {
                string Value = "";
                try
                {
                    // A null cell value throws here and is caught, leaving the field empty. A value
                    // holding the delimiter or a quote is quoted, with its quotes doubled.
                    Value = dgv.Rows[RowIndex].Cells[i].Value.ToString();
                }
                catch
                {
                }
                if (Value.Contains(CSVDelimiters[AppSettings.CSVDelimiter]) || Value.Contains("\""))
                    Value = "\"" + Value.Replace("\"", "\"\"") + "\"";
                Ret += String.Format("{0}{1}", Value, CSVDelimiters[AppSettings.CSVDelimiter]);
            }
            // Drops the delimiter after the last field. Line breaks inside values are removed
            // after quoting, so a multi-line cell still yields one physical line. Ret is empty
            // only when the grid has no columns, because each column adds at least a delimiter.
            if (Ret.Length > 0)
                Ret = Ret.Substring(0, Ret.Length - 1).Replace(Environment.NewLine, "") + Environment.NewLine;
            return Ret;
        }
        /// <summary>
        /// Formats one row as tab-separated fields, each wrapped in double quotes whether or not it
        /// needs them. For example, the cells "a" and null give "a" and "" with a tab between them.
        /// Quotes inside a value are written unchanged.
        /// </summary>
        public static string BuildTxtLine(Settings AppSettings, DataGridView dgv, int RowIndex)
        {
            string Ret = "";
            for (int i = 0; i <= dgv.Columns.Count - 1; i++)
            {
                string Value = "";
                try
                {
                    Value = dgv.Rows[RowIndex].Cells[i].Value.ToString();
                }
                catch
                {
                }
                Ret += String.Format("\"{0}\"{1}", Value, "\t");
            }
            // Removes the tab after the last field and the line breaks inside values, then ends
            // the line.
            if (Ret.Length > 0)
                Ret = Ret.Substring(0, Ret.Length - 1).Replace(Environment.NewLine, "") + Environment.NewLine;
            return Ret;
        }

        public static void SaveToCSV(Settings AppSettings, string FileName, DataGridView dgv)
        {
            Encoding enc = Encoding.UTF8;

            // CSVEncoding 0 selects ASCII, 1 selects UTF-7 and 2 selects UTF-8. Any other value
            // keeps the UTF-8 default set above.
            if (AppSettings.CSVEncoding == 0) enc = Encoding.ASCII;
            else if (AppSettings.CSVEncoding == 1) enc = Encoding.UTF7;
            else if (AppSettings.CSVEncoding == 2) enc = Encoding.UTF8;

            // Creates the file or empties an existing one, so the appends that follow start from
            // zero length. Each later append reopens the file.
            File.WriteAllText(FileName, "", enc);
            string headerRow = "";
            // Uses the fixed Columns labels, not the grid's own header text.
            for (int i = 0; i <= dgv.Columns.Count - 1; i++)
                headerRow += String.Format("{0}{1}", Columns[i], CSVDelimiters[AppSettings.CSVDelimiter]);
            if (headerRow.Length > 0)
                headerRow = headerRow.Substring(0, headerRow.Length - 1) + Environment.NewLine;
            // The header is appended in the chosen encoding, as the rows are.
            File.AppendAllText(FileName, headerRow, enc);
            // With nothing selected, every row is written in grid order. Otherwise SelectedRows is
            // read from its last entry to its first, so the file follows that collection reversed
            // rather than the grid's row order.
            if (dgv.SelectedRows.Count <= 0)
            {
                for (int i = 0; i <= dgv.Rows.Count - 1; i++)
                    File.AppendAllText(FileName, BuildCSVLine(AppSettings, dgv, i), enc);
            }
            else
            {
                for (int i = 0; i <= dgv.SelectedRows.Count - 1; i++)
                    File.AppendAllText(FileName, BuildCSVLine(AppSettings, dgv, dgv.SelectedRows[dgv.SelectedRows.Count-1-i].Index), enc);
            }
        }
        /// <summary>
        /// Mirrors SaveToCSV with tabs and BuildTxtLine. Header labels are written without quotes,
        /// while each data field is quoted.
        /// </summary>
        public static void SaveToText(Settings AppSettings, string FileName, DataGridView dgv)
        {
            Encoding enc = Encoding.UTF8;

            if (AppSettings.CSVEncoding == 0) enc = Encoding.ASCII;
            else if (AppSettings.CSVEncoding == 1) enc = Encoding.UTF7;
            else if (AppSettings.CSVEncoding == 2) enc = Encoding.UTF8;

            File.WriteAllText(FileName, "", enc);
            string headerRow = "";
            for (int i = 0; i <= dgv.Columns.Count - 1; i++)
                headerRow += String.Format("{0}{1}", Columns[i], "\t");
            if (headerRow.Length > 0)
                headerRow = headerRow.Substring(0, headerRow.Length - 1) + Environment.NewLine;
            File.AppendAllText(FileName, headerRow, enc);
            if (dgv.SelectedRows.Count <= 0)
            {
                for (int i = 0; i <= dgv.Rows.Count - 1; i++)
                    File.AppendAllText(FileName, BuildTxtLine(AppSettings, dgv, i), enc);
            }
            else
            {
                for (int i = 0; i <= dgv.SelectedRows.Count - 1; i++)
                    File.AppendAllText(FileName, BuildTxtLine(AppSettings, dgv, dgv.SelectedRows[dgv.SelectedRows.Count - 1-i].Index), enc);
            }
        }

        /// <summary>
        /// Fills an ExcelDocument cell by cell: sheet row 0 holds the grid's HeaderText values, and
        /// grid row i lands on sheet row i + 1. Save must come before Close.
        /// </summary>
        public static void SaveToXLS(Settings AppSettings, string FileName, DataGridView dgv)
        {
            ExcelDocument doc = new ExcelDocument();
            doc.Create();
            int CurColumn = 0;

            for (int i = 0; i <= dgv.Columns.Count - 1; i++)
            {
                // Headers skip the columns excluded by ColumnsToExport, as the data rows
                // below do. ColumnsToExport needs at least one entry per grid column.
                if (!AppSettings.ColumnsToExport[i]) continue;
                doc.SetCellValue(0, CurColumn, dgv.Columns[i].HeaderText);
                CurColumn++;
            }
            if (dgv.SelectedRows.Count <= 0)
            {
                for (int i = 0; i <= dgv.Rows.Count - 1; i++)
                {
                    int index = 0;
                    // Sheet column numbers are compacted past skipped columns. For example, with
                    // ColumnsToExport of true, false, true, grid columns 0 and 2 fill sheet
                    // columns 0 and 1.
                    for (int j = 0; j <= dgv.Columns.Count - 1; j++)
                    {
                        if (!AppSettings.ColumnsToExport[j]) continue;
                        string Value = "";
                        try
                        {
                            Value = dgv.Rows[i].Cells[j].Value.ToString();
                        }
                        catch
                        {
                        }
                        doc.SetCellValue(i + 1, index, Value);
                        index++;
                    }
                }
            }
            else
            {
                // The i-th sheet row takes SelectedRows[Count - 1 - i], the same reversed walk
                // that the text exports use.
                for (int i = 0; i <= dgv.SelectedRows.Count - 1; i++)
                {
                    int index = 0;
                    for (int j = 0; j <= dgv.Columns.Count - 1; j++)
                    {
                        if (!AppSettings.ColumnsToExport[j]) continue;
                        string Value = "";
                        try
                        {
                            Value = dgv.Rows[dgv.SelectedRows[dgv.SelectedRows.Count - 1 - i].Index].Cells[j].Value.ToString();
                        }
                        catch
                        {
                        }
                        doc.SetCellValue(i + 1, index, Value);
                        index++;
                    }

                }
            }
            doc.Save(FileName);
            doc.Close();
        }
        /// <summary>
        /// Like SaveToXLS, but Convert.ToString turns null cells into empty text instead of
        /// throwing. Images are downloaded only in the selected-rows branch, so exporting all rows
        /// writes cells alone even when saveImage is true.
        /// </summary>
        public static void SaveToXLS_GMAP(Settings AppSettings, string FileName, DataGridView dgv, bool saveImage, string imagefoldername)
        {
            ExcelDocument doc = new ExcelDocument();
            doc.Create();
            int CurColumn = 0;

            for (int i = 0; i <= dgv.Columns.Count - 1; i++)
            {
                // Headers skip the columns excluded by ColumnsToExport, as the cells below do.
                if (!AppSettings.ColumnsToExport[i]) continue;
                doc.SetCellValue(0, CurColumn, dgv.Columns[i].HeaderText);
                CurColumn++;
            }
            if (dgv.SelectedRows.Count <= 0)
            {
                for (int i = 0; i <= dgv.Rows.Count - 1; i++)
                {
                    int index = 0;
                    for (int j = 0; j <= dgv.Columns.Count - 1; j++)
                    {
                        if (!AppSettings.ColumnsToExport[j]) continue;
                        string Value = "";
                        try
                        {
                            Value = Convert.ToString(dgv.Rows[i].Cells[j].Value);
                        }
                        catch
                        {
                        }
                        doc.SetCellValue(i + 1, index, Value);

                        index++;
                    }
                }
            }
            else
            {
                for (int i = 0; i <= dgv.SelectedRows.Count - 1; i++)
                {
                    string businessName = "";
                    int index = 0;
                    // Images are saved from every column, but only the columns in ColumnsToExport
                    // are written.
                    for (int j = 0; j <= dgv.Columns.Count - 1; j++)
                    {
                        string Value = "";
                        try
                        {
                            Value = Convert.ToString(dgv.Rows[dgv.SelectedRows[dgv.SelectedRows.Count - 1 - i].Index].Cells[j].Value);
                            // businessName is set only once its column has been reached, so image
                            // columns placed before the businessName column get an empty folder
                            // name.
                            if (dgv.Columns[j].Name == "businessName")
                                businessName = Value;
                            if (saveImage)
                            {
                                if (dgv.Columns[j].Name == "Image1" || dgv.Columns[j].Name == "Image2"  || dgv.Columns[j].Name == "Image3" || dgv.Columns[j].Name == "Image4" || dgv.Columns[j].Name == "Image5" || dgv.Columns[j].Name == "Image6" || dgv.Columns[j].Name == "Image7" || dgv.Columns[j].Name == "Image8" || dgv.Columns[j].Name == "Image9" || dgv.Columns[j].Name == "Image10")
                                {
                                    // For example, a business "Joe's, Inc" becomes folder
                                    // imagefoldername/Joe's Inc. With an empty name, the images go
                                    // straight into imagefoldername.
                                    var FolderName = (imagefoldername + "/" + ToFolderName(businessName)).Replace(",","").Replace("|","");
                                    if (!Directory.Exists(FolderName))
                                        Directory.CreateDirectory(FolderName);
                                    SaveImageInLocalFolder(Value, FolderName);

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The cell is still written after a logged failure, because the write
                            // follows the catch block.
                            Log("SaveToXLS_GMAP" + ex.Message + " Business Name "+ businessName);
                        }
                        if (!AppSettings.ColumnsToExport[j]) continue;
                        doc.SetCellValue(i + 1, index, Value);
                        index++;
                    }

                }
            }
            doc.Save(FileName);
            doc.Close();
        }

        /// <summary>
        /// Saves one image URL into the given folder. The Uri is built outside the try, so an empty
        /// or relative value throws UriFormatException to the caller; the map-listing callers catch
        /// and log it.
        /// </summary>
        public static void SaveImageInLocalFolder(string val, string imagefoldername)
        {
            var uri = new Uri(val);

            try
            {
                string filename = Path.GetFileName(uri.LocalPath);
                string extf = Path.GetExtension(uri.LocalPath);
                SaveImage(val, imagefoldername + "/" + filename + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            catch (Exception xe)
            {
                Log("SaveImageInLocalFolder" + xe.Message);
            }

        }

        /// <summary>
        /// Downloads the image and re-encodes it in the given format. It reads proxy values from
        /// Program.AppSettings, not from the Settings passed to the exports. Errors are logged here
        /// and not rethrown, so callers never see a failed download.
        /// </summary>
        public static void SaveImage(string imageUrl, string filename, System.Drawing.Imaging.ImageFormat format)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    if (Program.AppSettings.ProxyServer != null && Program.AppSettings.ProxyServer != "")
                    {
                        // The proxy address is "server:port", and false means local addresses are
                        // not bypassed. Credentials are attached only when ProxyAuthentification
                        // is set.
                        WebProxy wp = new WebProxy(string.Format("{0}:{1}", Program.AppSettings.ProxyServer, Program.AppSettings.ProxyPort), false);
                        if (Program.AppSettings.ProxyAuthentification)
                            wp.Credentials = new NetworkCredential(Program.AppSettings.ProxyAuthLogin, Program.AppSettings.ProxyAuthPassword);
                        client.Proxy = wp;

                    }

                    // Bitmap decodes whatever image format the stream holds, and Save then writes
                    // it in the requested format.
                    using (Stream stream = client.OpenRead(imageUrl))
                    using (Bitmap bitmap = new Bitmap(stream))
                    {
                        bitmap.Save(filename, format);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("SaveImage"+ex.Message);
            }
        }

        /// <summary>
        /// Text export for map listings: the header comes from the grid's HeaderText and covers
        /// every column. ColumnsToExport is not consulted.
        /// </summary>
        public static void SaveToText_GMAP(Settings AppSettings, string FileName, DataGridView dgv, bool saveImage, string imagefoldername)
        {
            Encoding enc = Encoding.UTF8;

            if (AppSettings.CSVEncoding == 0) enc = Encoding.ASCII;
            else if (AppSettings.CSVEncoding == 1) enc = Encoding.UTF7;
            else if (AppSettings.CSVEncoding == 2) enc = Encoding.UTF8;

            File.WriteAllText(FileName, "", enc);
            string headerRow = "";
            for (int i = 0; i <= dgv.Columns.Count - 1; i++)
                headerRow += String.Format("{0}{1}", dgv.Columns[i].HeaderText, "\t");
            if (headerRow.Length > 0)
                headerRow = headerRow.Substring(0, headerRow.Length - 1) + Environment.NewLine;
            File.AppendAllText(FileName, headerRow, enc);
            if (dgv.SelectedRows.Count <= 0)
            {
                for (int i = 0; i <= dgv.Rows.Count - 1; i++)
                    File.AppendAllText(FileName, BuildTxtLine(AppSettings, dgv, i), enc);
            }
            else
            {
                for (int i = 0; i <= dgv.SelectedRows.Count - 1; i++)
                {
                    // Each row's line is appended before its images are fetched, so a failed
                    // download does not drop the line.
                    var BuildLine = BuildTxtLine(AppSettings, dgv, dgv.SelectedRows[dgv.SelectedRows.Count - 1 - i].Index);
                    string businessName ="";
                    File.AppendAllText(FileName, BuildLine, enc);
                    for (int j = 0; j <= dgv.Columns.Count - 1; j++)
                    {
                        try
                        {
                            // ToString on a null cell throws here. That cell's image handling is
                            // skipped and the message is logged.
                            var Value = dgv.Rows[dgv.SelectedRows[dgv.SelectedRows.Count - 1 - i].Index].Cells[j].Value.ToString();
                            if (dgv.Columns[j].Name == "businessName")
                                businessName = Value;
                            if (saveImage)
                            {
                                if (dgv.Columns[j].Name == "Image1" || dgv.Columns[j].Name == "Image2" || dgv.Columns[j].Name == "Image3" || dgv.Columns[j].Name == "Image4" || dgv.Columns[j].Name == "Image5" || dgv.Columns[j].Name == "Image6" || dgv.Columns[j].Name == "Image7" || dgv.Columns[j].Name == "Image8" || dgv.Columns[j].Name == "Image9" || dgv.Columns[j].Name == "Image10")
                                {
                                    // Unlike the XLS variant, this path keeps commas and pipes
                                    // other than those ToFolderName removes.
                                    var FolderName = imagefoldername + "/" + ToFolderName(businessName);
                                    if (!Directory.Exists(FolderName))
                                        Directory.CreateDirectory(FolderName);
                                    SaveImageInLocalFolder(Value, FolderName);

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log(ex.Message);
                        }
                    }

                }
            }
        }
        /// <summary>
        /// CSV counterpart of SaveToText_GMAP. It uses header text from the grid, writes every
        /// column, and downloads images only for selected rows.
        /// </summary>
        public static void SaveToCSV_GMAP(Settings AppSettings, string FileName, DataGridView dgv, bool saveImage, string imagefoldername)
        {
            Encoding enc = Encoding.UTF8;

            if (AppSettings.CSVEncoding == 0) enc = Encoding.ASCII;
            else if (AppSettings.CSVEncoding == 1) enc = Encoding.UTF7;
            else if (AppSettings.CSVEncoding == 2) enc = Encoding.UTF8;

            File.WriteAllText(FileName, "", enc);
            string headerRow = "";
            for (int i = 0; i <= dgv.Columns.Count - 1; i++)
                headerRow += String.Format("{0}{1}", dgv.Columns[i].HeaderText, CSVDelimiters[AppSettings.CSVDelimiter]);
            if (headerRow.Length > 0)
                headerRow = headerRow.Substring(0, headerRow.Length - 1) + Environment.NewLine;
            File.AppendAllText(FileName, headerRow, enc);
            if (dgv.SelectedRows.Count <= 0)
            {
                for (int i = 0; i <= dgv.Rows.Count - 1; i++)
                {
                    File.AppendAllText(FileName, BuildCSVLine(AppSettings, dgv, i), enc);
                }
            }
            else
            {
                for (int i = 0; i <= dgv.SelectedRows.Count - 1; i++)
                {
                    string businessName = "";
                    // The line is appended first, and image downloads for the row follow it.
                    var BuildLine = BuildCSVLine(AppSettings, dgv, dgv.SelectedRows[dgv.SelectedRows.Count - 1 - i].Index);
                    File.AppendAllText(FileName, BuildLine, enc);
                    for (int j = 0; j <= dgv.Columns.Count - 1; j++)
                    {
                        try
                        {
                            var Value = dgv.Rows[dgv.SelectedRows[dgv.SelectedRows.Count - 1 - i].Index].Cells[j].Value.ToString();
                            if (dgv.Columns[j].Name == "businessName")
                                businessName = Value;
                            if (saveImage)
                            {

                                if (dgv.Columns[j].Name == "Image1" || dgv.Columns[j].Name == "Image2" || dgv.Columns[j].Name == "Image3" || dgv.Columns[j].Name == "Image4" || dgv.Columns[j].Name == "Image5" || dgv.Columns[j].Name == "Image6" || dgv.Columns[j].Name == "Image7" || dgv.Columns[j].Name == "Image8" || dgv.Columns[j].Name == "Image9" || dgv.Columns[j].Name == "Image10")
                                {
                                    var FolderName = imagefoldername + "/" + ToFolderName(businessName);
                                    if (!Directory.Exists(FolderName))
                                        Directory.CreateDirectory(FolderName);
                                    SaveImageInLocalFolder(Value, FolderName);
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            Log(ex.Message);
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Removes the characters the platform forbids in file names. For example, on Windows "A/B:
        /// Cafe" becomes "AB Cafe". It returns an empty string for null, for empty input, and for
        /// input left as only spaces and dots, such as "..". Otherwise the name is returned
        /// untrimmed.
        /// </summary>
        private static string ToFolderName(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c.ToString(), "");
            if (name.Trim().Trim('.').Length == 0) return "";
            return name;
        }
       
        /// <summary>
        /// Appends an entry to log.txt in the current working directory, creating the file if it is
        /// missing. Each entry records the time of day only, then the message and a dashed
        /// separator line.
        /// </summary>
        public static void Log(string logMessage)
        {
            using (StreamWriter w = File.AppendText("log.txt"))
            {
                w.Write("\r\nLog Entry : ");
                w.WriteLine($"{DateTime.Now.ToLongTimeString()}");
                w.WriteLine("  :");
                w.WriteLine(logMessage);
                w.WriteLine("-------------------------------");
            }
        }
    }



    

}
