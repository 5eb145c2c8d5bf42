/*
 * Builds a one-sheet .xls workbook in memory, fills it cell by cell and writes it to a file;
 * Create must run first, because every other method uses the workbook and sheet it sets.
 */
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace SocialMediaPhoneExtractor
{
    /// <summary>
    /// One sheet of a Microsoft Excel 97-2003 (.xls) workbook.
    /// </summary>
    public class ExcelDocument
    {
        HSSFWorkbook Workbook;
        ISheet Sheet;

        public void Create()
        {
            Workbook = new HSSFWorkbook();
            Sheet = Workbook.CreateSheet("Sheet1");
        }

        public void SetCellValue(int Row, int Column, string Value)
        {
            // The row and the cell are made on first use and reused after that, so a second write
            // to the same position replaces the earlier value.
            IRow row = Sheet.GetRow(Row) ?? Sheet.CreateRow(Row);
            (row.GetCell(Column) ?? row.CreateCell(Column)).SetCellValue(Value);
        }

        public void Save(string FileName)
        {
            using (FileStream stream = new FileStream(FileName, FileMode.Create, FileAccess.Write))
                Workbook.Write(stream);
        }

        public void Close()
        {
            Workbook.Close();
        }
    }
}
