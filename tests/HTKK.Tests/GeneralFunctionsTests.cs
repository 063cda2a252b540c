/*
 * Exercises GeneralFunctions helpers that work on a FarPoint SheetView through an
 * HTKKCMCTableInfo: locking and clearing table columns, copying a header value into the table's
 * rows, finding a table by sheet row and deciding whether a row needs validation. MakeTable and
 * MakeSheet give each test the same layout. Its template indexes are 1-based while SheetView cells
 * are 0-based, so template row 4, column 2 is sView.Cells[3, 1].
 */
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Entity;
using Xunit;

namespace HTKK.Tests
{
    public class GeneralFunctionsTests
    {
        /// <summary>
        /// A table of rowCount data rows from sheet row 4 (1-based) with cells in columns B and C:
        /// a number with default "0" and a text with no default; its header cell sits in C3.
        /// </summary>
        private static HTKKCMCTableInfo MakeTable(int rowCount)
        {
            HTKKCMCTableInfo table = new HTKKCMCTableInfo();
            table.TableName = "table_1";
            table.Location.DataLocationTemplateRowStart = 4;
            HTKKCMCTableCellInfo number = new HTKKCMCTableCellInfo();
            number.CellTemplate = new HTKKCMCCellBasicInfo { RowIndex = 4, ColIndex = 2 };
            number.Controltype = "16";
            number.DefaultValue = "0";
            HTKKCMCTableCellInfo text = new HTKKCMCTableCellInfo();
            text.CellTemplate = new HTKKCMCCellBasicInfo { RowIndex = 4, ColIndex = 3 };
            text.Controltype = "0";
            text.DefaultValue = "";
            table.RowsInfo.Cells.Add(number);
            table.RowsInfo.Cells.Add(text);
            HTKKCMCCellInfo header = new HTKKCMCCellInfo();
            header.CellTemplate = new HTKKCMCCellBasicInfo { RowIndex = 3, ColIndex = 3 };
            table.Header.StaticCells.Add(header);
            for (int i = 0; i < rowCount; i++)
                table.RowsValues.Add(table.getDefaultRowValue());
            return table;
        }

        private static SheetView MakeSheet()
        {
            SheetView sView = new SheetView();
            sView.RowCount = 10;
            sView.ColumnCount = 12;
            return sView;
        }

        [Fact]
        public void TableColumnsAreLockedWithTheirDataClearedAndUnlockedAgain()
        {
            SheetView sView = MakeSheet();
            HTKKCMCTableInfo table = MakeTable(2);
            sView.Cells[3, 1].CellType = new NumberCellType();
            sView.Cells[3, 1].Value = 12.5;
            sView.Cells[4, 2].Value = "abc";
            // The cell is unlocked first so that the asserts after the call show the lock coming
            // from that call.
            sView.Cells[3, 1].Locked = false;

            // As a type "B" declaration locks a whole appendix table.
            GeneralFunctions.LockUnLockColsInTable(sView, table, GeneralFunctions.getAllColumnsInTable(table), true, true, false);
            Assert.True(sView.Cells[3, 1].Locked);
            Assert.True(sView.Cells[4, 2].Locked);
            // After clearing, the number cell reads as 0, its default, and the text cell, whose
            // default is empty, holds null.
            Assert.Equal(0, System.Convert.ToDouble(sView.Cells[3, 1].Value));
            Assert.Null(sView.Cells[4, 2].Value);

            sView.Cells[4, 2].Value = "kept";
            // The list holds 1-based template columns: 3 is C, sheet index 2. Unlocking with
            // clearing off leaves column B locked and keeps the value just typed.
            GeneralFunctions.LockUnLockColsInTable(sView, table, new List<int>() { 3 }, false, false, false);
            Assert.False(sView.Cells[3, 2].Locked);
            Assert.False(sView.Cells[4, 2].Locked);
            Assert.True(sView.Cells[4, 1].Locked);
            Assert.Equal("kept", sView.Cells[4, 2].Value);
        }

        [Fact]
        public void ChildRowsOfATableTakeTheValueOfItsHeaderRow()
        {
            SheetView sView = MakeSheet();
            HTKKCMCSheetInfo sInfo = new HTKKCMCSheetInfo();
            HTKKCMCTableInfo table = MakeTable(3);
            sInfo.Tables.Add(table);
            sView.Cells[2, 2].Value = "10101";

            // As the VAT appendix keeps its hidden column AR (here J) in step with C after an
            // edit in the group header.
            int tableIndex = GeneralFunctions.DetectIndexOfTable(sInfo, 3);
            GeneralFunctions.SetLaiDongCon(sView, sInfo, tableIndex, -1, 3, 10, 0);

            Assert.Equal(0, tableIndex);
            // The header value from C3, sheet cell [2, 2], reaches column J in data rows 3 to 5
            // but not row 6, which lies below the table's three rows.
            Assert.Equal("10101", sView.Cells[3, 9].Value);
            Assert.Equal("10101", sView.Cells[5, 9].Value);
            Assert.Null(sView.Cells[6, 9].Value);
        }

        [Fact]
        public void OnlyARowHoldingDataHasToBeValidated()
        {
            HTKKCMCTableInfo table = MakeTable(1);

            // A number equal to its default "0" and a text that is empty or only blanks count as
            // no data. Any other text, or a number off its default, makes the row one to validate.
            Assert.False(GeneralFunctions.HaveToValidateRow(table.RowsInfo, new string[] { "0", "" }));
            Assert.False(GeneralFunctions.HaveToValidateRow(table.RowsInfo, new string[] { "", " " }));
            Assert.True(GeneralFunctions.HaveToValidateRow(table.RowsInfo, new string[] { "0", "Nguyễn Văn A" }));
            Assert.True(GeneralFunctions.HaveToValidateRow(table.RowsInfo, new string[] { "1500", "" }));
        }
    }
}
