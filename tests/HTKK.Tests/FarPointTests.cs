/*
 * Checks FarPoint behaviour the program relies on: number cells format and parse with '.' grouping
 * and ',' decimals, added or removed rows shift values, styles and formulas (including a formula
 * on another sheet), and a two-sheet workbook survives a save to and open from both .xlsx and
 * .xls.
 */
using System.IO;
using FarPoint.Excel;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Xunit;

namespace HTKK.Tests
{
    public class FarPointTests
    {
        [Fact]
        public void NumberCellShowsFormattedTextAndParsesTextBack()
        {
            var sheet = new SheetView();
            var cell = sheet.Cells[2, 3];
            // -1234567.891 is shown with two decimal places and the negative sign as parentheses,
            // giving (1.234.567,89); the text 2.500,75 parses back to 2500.75.
            cell.CellType = new NumberCellType { DecimalPlaces = 2, Separator = ".", DecimalSeparator = ",", ShowSeparator = true, NegativeFormat = NegativeFormat.Parentheses };
            Assert.Equal("NumberCellType", cell.CellType.ToString());
            cell.Value = -1234567.891;
            Assert.Equal("(1.234.567,89)", cell.Text);
            cell.Text = "2.500,75";
            Assert.Equal(2500.75, (double)cell.Value);

            // A check box cell reads the text "1" as true.
            sheet.Cells[0, 0].CellType = new CheckBoxCellType();
            sheet.Cells[0, 0].Value = "1";
            Assert.True((bool)sheet.Cells[0, 0].Value);
        }

        [Fact]
        public void RowsAddedAndRemovedMoveCellsAndFormulas()
        {
            var spread = new FpSpread();
            spread.Sheets.Count = 2;
            SheetView sheet = spread.Sheets[0];
            sheet.Cells[1, 0].Value = 2.0;
            sheet.Cells[2, 0].Value = 3.0;
            sheet.Cells[2, 0].BackColor = System.Drawing.Color.Pink;
            sheet.Cells[3, 0].Formula = "SUM(A2:A3)";
            spread.Sheets[1].Cells[0, 0].Formula = "'Sheet1'!A4*2";
            Assert.Equal(5.0, sheet.Cells[3, 0].Value);

            // Inserting 3 rows at index 2 moves A3 (3, pink) to A6 and widens the sum to A2:A6;
            // with A4 then set to 10, the sum is 2 + 10 + 3 = 15, so Sheet2 shows 30.
            sheet.Rows.Add(2, 3);
            Assert.Equal(3.0, sheet.Cells[5, 0].Value);
            Assert.Equal(System.Drawing.Color.Pink, sheet.Cells[5, 0].BackColor);
            Assert.Equal("SUM(A2:A6)", sheet.Cells[6, 0].Formula);
            sheet.Cells[3, 0].Value = 10.0;
            Assert.Equal("30", spread.Sheets[1].Cells[0, 0].Text);

            // Removing rows 1 and 2 drops the 2 and leaves the 10 in A2, the 3 in A4 and the sum
            // in A5, so Sheet2's reference shifts to A5 and its value is (10 + 3) * 2 = 26.
            sheet.Rows.Remove(1, 2);
            Assert.Equal(3.0, sheet.Cells[3, 0].Value);
            Assert.Equal("'Sheet1'!A5*2", spread.Sheets[1].Cells[0, 0].Formula);
            Assert.Equal(26.0, spread.Sheets[1].Cells[0, 0].Value);
        }

        [Theory]
        [InlineData("book.xlsx")]
        [InlineData("book.xls")]
        public void WorkbookIsWrittenAndReadBack(string name)
        {
            // A fixed name per format in the temp folder, overwritten on each run; the file is
            // opened with DataOnly, so only values, texts and sheet names are compared.
            string path = Path.Combine(Path.GetTempPath(), "htkk_fp_" + name);
            var spread = new FpSpread();
            spread.Sheets.Count = 2;
            spread.Sheets[1].SheetName = "PL01";
            spread.Sheets[1].Cells[4, 2].Value = 1500000.5;
            spread.Sheets[1].Cells[5, 1].Value = "MST 0100231226";
            spread.Sheets[1].Cells[6, 0].Value = true;
            spread.SaveExcel(path, ExcelSaveFlags.SaveAsViewed);

            var opened = new FpSpread();
            using (var stream = new FileStream(path, FileMode.Open))
                Assert.True(opened.OpenExcel(stream, ExcelOpenFlags.DataOnly));
            Assert.Equal(2, opened.Sheets.Count);
            Assert.Equal("PL01", opened.Sheets[1].SheetName);
            Assert.Equal(1500000.5, opened.Sheets[1].Cells[4, 2].Value);
            Assert.Equal("MST 0100231226", opened.Sheets[1].Cells[5, 1].Text);
            Assert.Equal(true, opened.Sheets[1].Cells[6, 0].Value);
        }
    }
}
