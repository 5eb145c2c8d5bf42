/*
 * Exercises the export routines against a main form whose result grid holds three rows, then reads
 * each written file back: CSV and text with File.ReadAllLines, Excel with NPOI's HSSFWorkbook.
 * Each test runs in its own empty working directory from UiTest, so relative names such as out.csv
 * land there and Program.AppSettings starts at its defaults. A test changes one setting, a cell or
 * the row selection, then calls ExportManager with the settings object and the grid. Message boxes
 * are recorded and closed by a Closer, and one test routes an image download through a local TCP
 * listener that acts as an HTTP proxy.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using SocialMediaPhoneExtractor;
using Xunit;

namespace Tests
{
    public class ExportTests : UiTest
    {
        readonly MainForm Form = new MainForm();
        /// <summary>
        /// Header texts of the grid's columns as the CSV export writes them; the text and Excel
        /// tests derive their header rows from it.
        /// </summary>
        const string Header = "PhoneNumber,Title,Desc,Source,Website URL,Phone";

        public ExportTests()
        {
            Form.Show();
            // As the scrappers add them: number, title, snippet, link, host and an empty Phone.
            Form.dgvResults.Rows.Add("+16175550001", "Joe Plumber", "Call +1 617 555 0001", "https://www.facebook.com/joe", "www.facebook.com", null);
            // The ü in this row is what the encoding test checks.
            Form.dgvResults.Rows.Add("+493012345678", "Müller Klempner", "Tel +49 30 12345678", "https://www.facebook.com/mueller", "www.facebook.com", null);
            Form.dgvResults.Rows.Add("+33123456789", "Plombier", "Appel +33 1 23 45 67 89", "https://www.facebook.com/plombier", "www.facebook.com", null);
        }

        /// <summary>
        /// Returns the string values of a sheet row's cells, in cell order.
        /// </summary>
        static string[] Row(ISheet sheet, int row)
        {
            return sheet.GetRow(row).Cells.Select(c => c.StringCellValue).ToArray();
        }

        [Fact]
        public void CsvExportWritesTheHeaderAndEveryRow()
        {
            // A title with both quotes and a comma: the expected line wraps it in quotes and
            // doubles each inner quote. The empty Phone cell ends every line with a bare comma.
            Form.dgvResults.Rows[0].Cells["title"].Value = "Joe \"the\" Plumber, Boston";

            ExportManager.SaveToCSV(Program.AppSettings, "out.csv", Form.dgvResults);

            Assert.Equal(new[]
            {
                Header,
                "+16175550001,\"Joe \"\"the\"\" Plumber, Boston\",Call +1 617 555 0001,https://www.facebook.com/joe,www.facebook.com,",
                "+493012345678,Müller Klempner,Tel +49 30 12345678,https://www.facebook.com/mueller,www.facebook.com,",
                "+33123456789,Plombier,Appel +33 1 23 45 67 89,https://www.facebook.com/plombier,www.facebook.com,"
            }, File.ReadAllLines("out.csv", Encoding.UTF8));
        }

        [Fact]
        public void CsvExportFollowsTheDelimiterAndEncodingSettings()
        {
            // Delimiter setting 1 writes ';'. With encoding setting 0, ü comes back as '?' in
            // lines[2] (Müller becomes M?ller); lines[0] is the header.
            Program.AppSettings.CSVDelimiter = 1;
            Program.AppSettings.CSVEncoding = 0;

            ExportManager.SaveToCSV(Program.AppSettings, "out.csv", Form.dgvResults);

            string[] lines = File.ReadAllLines("out.csv", Encoding.UTF8);
            Assert.Equal(Header.Replace(',', ';'), lines[0]);
            Assert.Equal("+493012345678;M?ller Klempner;Tel +49 30 12345678;https://www.facebook.com/mueller;www.facebook.com;", lines[2]);
        }

        [Fact]
        public void TextExportQuotesEachFieldBetweenTabs()
        {
            // The header is written unquoted while data fields are quoted. The 4 lines are the
            // header plus three rows, and the null Phone cell becomes the empty quoted field "".
            ExportManager.SaveToText(Program.AppSettings, "out.txt", Form.dgvResults);

            string[] lines = File.ReadAllLines("out.txt", Encoding.UTF8);
            Assert.Equal(4, lines.Length);
            Assert.Equal(Header.Replace(',', '\t'), lines[0]);
            Assert.Equal("\"+16175550001\"\t\"Joe Plumber\"\t\"Call +1 617 555 0001\"\t\"https://www.facebook.com/joe\"\t\"www.facebook.com\"\t\"\"", lines[1]);
        }

        [Fact]
        public void ExcelExportLeavesOutTheColumnsNotToExport()
        {
            // Flag 2 is the Desc column, so sheet rows have five cells. LastRowNum is zero-based,
            // so 3 means the header plus three data rows.
            Program.AppSettings.ColumnsToExport[2] = false;

            ExportManager.SaveToXLS(Program.AppSettings, "out.xls", Form.dgvResults);

            using (FileStream stream = File.OpenRead("out.xls"))
            {
                ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                Assert.Equal(new[] { "PhoneNumber", "Title", "Source", "Website URL", "Phone" }, Row(sheet, 0));
                Assert.Equal(new[] { "+33123456789", "Plombier", "https://www.facebook.com/plombier", "www.facebook.com", "" }, Row(sheet, 3));
                Assert.Equal(3, sheet.LastRowNum);
            }
        }

        [Fact]
        public void ExportsTakeOnlyTheSelectedRows()
        {
            // Every export takes only these two rows. Numbers are sorted before comparing because
            // the test does not fix the order in which selected rows are written.
            Form.dgvResults.Rows[2].Selected = true;
            Form.dgvResults.Rows[0].Selected = true;

            ExportManager.SaveToCSV(Program.AppSettings, "out.csv", Form.dgvResults);
            ExportManager.SaveToText(Program.AppSettings, "out.txt", Form.dgvResults);
            ExportManager.SaveToXLS(Program.AppSettings, "out.xls", Form.dgvResults);

            string[] csv = File.ReadAllLines("out.csv");
            Assert.Equal(new[] { "+16175550001", "+33123456789" }, csv.Skip(1).Select(l => l.Split(',')[0]).OrderBy(n => n));
            // The header plus the two selected rows.
            Assert.Equal(3, File.ReadAllLines("out.txt").Length);
            using (FileStream stream = File.OpenRead("out.xls"))
            {
                ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                Assert.Equal(new[] { "+16175550001", "+33123456789" }, new[] { Row(sheet, 1)[0], Row(sheet, 2)[0] }.OrderBy(n => n));
                // Row 0 is the header and rows 1 and 2 are the selection.
                Assert.Equal(2, sheet.LastRowNum);
            }
        }

        [Fact]
        public void ExportOfAnEmptyGridSaysThereIsNoData()
        {
            // With no rows, clicking Export must show exactly one message box, the NoDataToExport
            // text, which the Closer records and closes.
            Form.dgvResults.Rows.Clear();
            using (Closer closer = new Closer())
            {
                Click(Form, "btnExport");
                Assert.Equal(new[] { Program.LanguagesManager.NoDataToExport }, closer.Texts);
            }
        }

        [Fact]
        public void BusinessListExportsSaveTheSelectedRowsImages()
        {
            // A 4×4 PNG in the test directory, put into the grid by its file URI.
            string image = Path.Combine(Dir, "shop.png");
            using (Bitmap bitmap = new Bitmap(4, 4))
                bitmap.Save(image, ImageFormat.Png);
            DataGridView grid = new DataGridView { AllowUserToAddRows = false };
            Form.Controls.Add(grid);
            grid.Columns.Add("businessName", "Business Name");
            grid.Columns.Add("Image1", "Image1");
            grid.Columns.Add("Image2", "Image2");
            grid.Rows.Add("Joe's Shop", new Uri(image).AbsoluteUri, "");
            grid.Rows.Add("Other Shop", new Uri(image).AbsoluteUri, "");
            // Flag 1 drops Image1 from the sheet. The first call passes false and leaves no folder
            // for Other Shop, as the later directory check shows.
            Program.AppSettings.ColumnsToExport[1] = false;
            ExportManager.SaveToXLS_GMAP(Program.AppSettings, "all.xls", grid, false, "xls");
            using (FileStream stream = File.OpenRead("all.xls"))
            {
                ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                // Row 2 is the second shop, since no row is selected yet; its empty Image2 stays
                // an empty cell.
                Assert.Equal(new[] { new[] { "Business Name", "Image2" }, new[] { "Other Shop", "" } }, new[] { Row(sheet, 0), Row(sheet, 2) });
            }
            // With row 0 selected and true passed, each export saves that row's images under a
            // folder named by its last argument, with one subfolder per business name.
            grid.Rows[0].Selected = true;

            ExportManager.SaveToCSV_GMAP(Program.AppSettings, "out.csv", grid, true, "csv");
            ExportManager.SaveToText_GMAP(Program.AppSettings, "out.txt", grid, true, "txt");
            ExportManager.SaveToXLS_GMAP(Program.AppSettings, "out.xls", grid, true, "xls");

            foreach (string folder in new[] { "csv", "txt", "xls" })
            {
                // The image keeps its file name with .jpg appended and is re-encoded, so it starts
                // with the JPEG marker FF D8 and not the PNG header.
                byte[] saved = File.ReadAllBytes(Path.Combine(folder, "Joe's Shop", "shop.png.jpg"));
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, saved.Take(2));
                Assert.Equal(new[] { "Joe's Shop" }, Directory.GetDirectories(folder).Select(Path.GetFileName));
            }
            // The CSV keeps Image1 even though its export flag is off, and it holds only the
            // selected row.
            Assert.Equal(new[] { "Business Name,Image1,Image2", "Joe's Shop," + new Uri(image).AbsoluteUri + "," }, File.ReadAllLines("out.csv"));
        }

        [Fact]
        public void ImagesAreFetchedThroughTheProxyOfTheSettings()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the proxy setting.
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            Program.AppSettings.ProxyServer = "127.0.0.1";
            Program.AppSettings.ProxyPort = ((IPEndPoint)proxy.LocalEndpoint).Port;
            // Acts as a one-shot proxy: takes one connection, keeps the request line, skips
            // headers up to the blank line, and answers with a PNG and Connection: close.
            Task<string> request = Task.Run(() =>
            {
                using (TcpClient client = proxy.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream);
                    string first = reader.ReadLine();
                    while (reader.ReadLine() != "") { }
                    MemoryStream png = new MemoryStream();
                    using (Bitmap bitmap = new Bitmap(4, 4))
                        bitmap.Save(png, ImageFormat.Png);
                    byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: image/png\r\nContent-Length: {png.Length}\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    png.WriteTo(stream);
                    return first;
                }
            });

            // The .invalid host never resolves, so the image can arrive only through the proxy. A
            // request line that holds the absolute URL is the form a client sends to a proxy.
            ExportManager.SaveImage("http://images.invalid/shop.png", "shop.jpg", ImageFormat.Jpeg);

            Assert.Equal("GET http://images.invalid/shop.png HTTP/1.1", request.Result);
            // The PNG response is saved in the requested Jpeg format.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes("shop.jpg").Take(2));
            proxy.Stop();
        }

        public override void Dispose()
        {
            // The form is disposed before the base class deletes the working directory.
            Form.Dispose();
            base.Dispose();
        }
    }
}
