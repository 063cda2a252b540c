using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
    #region Tờ 03-9A/TNDN
    /// <summary>
    /// [Tờ 03-3A/TNDN] Sự kiện thay đổi dữ liệu của ô nhập liệu
    /// </summary>
    /// <param name="winFpSpread">FpSpread</param>
    /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
    /// <param name="TTinChung">HTKKCMCTTinChungInfo</param>
    /// <param name="PeriodInfo">HTKKPeriodInfo</param>
    public static void CellChange_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
    {
        // Any exception is only logged and swallowed, so a failure partway leaves the cells and
        // formulas changed before it in place.
        try
        {
            SheetView SheetCurrent = winFpSpread.Sheets[6];
            HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[6];
            // These are sheet addresses, column letters plus 1-based row. The loop below turns
            // each into its position in the header's StaticCells list.
            string[] StaticCellUTable1 = new string[] { "U50", "U49", "U47", "Q37" };
            List<int> ListStaticCell_UTable1 = new List<int>();
            for (int i = 0; i < StaticCellUTable1.Length; i++)
            {
                for (int j = 0; j < Sheet.Tables[0].Header.StaticCells.Count; j++)
                {
                    // Builds the address of each static cell from its 1-based column and row, for
                    // example column 21 and row 50 give "U50", to compare it with the wanted
                    // address.
                    if (StaticCellUTable1[i] == HTKKFile.ColumnIndexToLetters(Sheet.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex) + Sheet.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                    {
                        // Positions are added in the order of the address array, not the order of
                        // StaticCells. Later code relies on that order, for example taking the
                        // entry at position 0.
                        ListStaticCell_UTable1.Add(j);
                        break;
                    }
                }
            }
            //Tính tổng tờ 03-3A
            bool isUTable = false;
            for (int i = 0; i < Sheet.Tables.Count; i++)
            {
                for (int j = 0; j < ListStaticCell_UTable1.Count; j++)
                {
                    // The ActiveCell indices are 0-based and the template indices are 1-based,
                    // hence the +1 on both sides.
                    if (SheetCurrent.ActiveCell.Column.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.ColIndex
                        && SheetCurrent.ActiveCell.Row.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.RowIndex)
                    {
                        isUTable = true;
                        break;
                    }
                }
                if (isUTable)
                {
                    // The total is keyed on the first address of the array, not on the cell that
                    // was edited.
                    double sumQuocGiaTable1 = SumChiTieuCellTable(SheetCurrent, Sheet, ListStaticCell_UTable1[0]);
                    // The formula is cleared before the plain value is written, so the computed
                    // total stays until the next edit.
                    SheetCurrent.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    // Row index 3 here is sheet row 4, the U4 read by the main sheet formula
                    // below.
                    SheetCurrent.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sumQuocGiaTable1;
                    // ColumnLettersToIndex is 1-based, so "O" minus 1 gives the 0-based column.
                    // Row index 60 is sheet row 61. The quotes around the sheet names let names
                    // with spaces or punctuation be used in the reference.
                    winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                    break;
                }
            }
            //Tính tổng tờ 03-3B
            string[] StaticCellU = { "U52", "U53", "U54", "U55", "U56" };
            ListStaticCell_UTable1.Clear();
            for (int i = 0; i < StaticCellU.Length; i++)
            {
                for (int j = 0; j < Sheet.Tables[0].Header.StaticCells.Count; j++)
                {
                    if (StaticCellU[i] == HTKKFile.ColumnIndexToLetters(Sheet.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex) + Sheet.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                    {
                        ListStaticCell_UTable1.Add(j);
                        break;
                    }
                }
            }
            isUTable = false;
            for (int i = 0; i < Sheet.Tables.Count; i++)
            {
                for (int j = 0; j < ListStaticCell_UTable1.Count; j++)
                {
                    if (SheetCurrent.ActiveCell.Column.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.ColIndex
                        && SheetCurrent.ActiveCell.Row.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.RowIndex)
                    {
                        isUTable = true;
                        break;
                    }
                }
                if (isUTable)
                {
                    // The total is keyed on the fifth entry, "U56", so all five addresses must be
                    // found or the index is out of range.
                    double sumQuocGiaTable2 = SumChiTieuCellTable(SheetCurrent, Sheet, ListStaticCell_UTable1[4]);
                    // Row index 8 is sheet row 9, the U9 read by the main sheet formula below.
                    SheetCurrent.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    SheetCurrent.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sumQuocGiaTable2;

                    // The same formula is also written by the sheet 7 and sheet 8 handlers, so an
                    // edit on any of the three sheets relinks it.
                    winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'"
                        + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                    break;
                }
            }
            //Tính số thuế AMT được tính giảm
            StaticCellU = new string[] { "U52", "U53", "U54" };
            ListStaticCell_UTable1.Clear();
            for (int i = 0; i < StaticCellU.Length; i++)
            {
                for (int j = 0; j < Sheet.Tables[0].Header.StaticCells.Count; j++)
                {
                    if (StaticCellU[i] == HTKKFile.ColumnIndexToLetters(Sheet.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex) + Sheet.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                    {
                        ListStaticCell_UTable1.Add(j);
                        break;
                    }
                }
            }
            isUTable = false;
            for (int i = 0; i < Sheet.Tables.Count; i++)
            {
                // Count - 1 leaves out the last address. Only the two input cells trigger the
                // check, and the third is the target of the formula.
                for (int j = 0; j < ListStaticCell_UTable1.Count - 1; j++)
                {
                    if (SheetCurrent.ActiveCell.Column.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.ColIndex
                        && SheetCurrent.ActiveCell.Row.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.RowIndex)
                    {
                        isUTable = true;
                        break;
                    }
                }
                if (isUTable)
                {
                    // The target is the last found address, "U54". The formula goes in its row,
                    // and the -1 on row and column converts to 0-based.
                    int iRow = Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[ListStaticCell_UTable1.Count - 1]].CellTemplate.RowIndex;
                    int iCol = HTKKFile.ColumnLettersToIndex("U");
                    // With the addresses in order, this builds ROUND(U52*U53/100,0), rounded to a
                    // whole number.
                    winFpSpread.Sheets[6].Cells[iRow - 1, iCol - 1].Formula = "ROUND(U" + Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[0]].CellTemplate.RowIndex + "*U"
                      + Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[1]].CellTemplate.RowIndex + "/100,0)";
                    break;
                }
            }            
        }
        catch (Exception ex)
        {
            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
        }
    }

    /// <summary>
    /// [Tờ 03-4A/TNDN] Sự kiện thay đổi dữ liệu của ô nhập liệu
    /// </summary>
    public void CellChange_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
    {
        try
        {
            SheetView SheetCurrent = winFpSpread.Sheets[7];
            HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[7];
            // "U53" appears twice. The duplicate adds a second position for the same cell and does
            // not change which cells match.
            string[] StaticCellUTable1 = new string[] { "U60", "U58", "U59", "U56", "Q43", "U53", "U54", "U53", "U55" };
            List<int> ListStaticCell_UTable1 = new List<int>();
            for (int i = 0; i < StaticCellUTable1.Length; i++)
            {
                for (int j = 0; j < Sheet.Tables[0].Header.StaticCells.Count; j++)
                {
                    if (StaticCellUTable1[i] == HTKKFile.ColumnIndexToLetters(Sheet.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex) + Sheet.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                    {
                        ListStaticCell_UTable1.Add(j);
                        break;
                    }
                }
            }
            //Tính tổng tờ 03-5A
            bool isUTable = false;
            for (int i = 0; i < Sheet.Tables.Count; i++)
            {
                for (int j = 0; j < ListStaticCell_UTable1.Count; j++)
                {
                    if (SheetCurrent.ActiveCell.Column.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.ColIndex
                        && SheetCurrent.ActiveCell.Row.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.RowIndex)
                    {
                        isUTable = true;
                        break;
                    }
                }
                if (isUTable)
                {
                    //Tổng Quốc gia
                    double sumQuocGiaTable1 = SumChiTieuCellTable(SheetCurrent, Sheet, ListStaticCell_UTable1[0]);
                    // Row index 6 is sheet row 7, the U7 read by the main sheet formula at row 61.
                    SheetCurrent.Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    SheetCurrent.Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sumQuocGiaTable1;
                    // Tổng số khoản lỗ được KC
                    winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                    break;
                }
            }
            //Tính tổng tờ 03-5B
            string[] StaticCellU = { "U65", "U64", "U63", "U62", "U56", "U53", "U54", "U53", "U55" };
            ListStaticCell_UTable1.Clear();
            for (int i = 0; i < StaticCellU.Length; i++)
            {
                for (int j = 0; j < Sheet.Tables[0].Header.StaticCells.Count; j++)
                {
                    if (StaticCellU[i] == HTKKFile.ColumnIndexToLetters(Sheet.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex) + Sheet.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                    {
                        ListStaticCell_UTable1.Add(j);
                        break;
                    }
                }
            }
            //Tính tổng tờ 03-5B
            isUTable = false;
            for (int i = 0; i < Sheet.Tables.Count; i++)
            {
                for (int j = 0; j < ListStaticCell_UTable1.Count; j++)
                {
                    if (SheetCurrent.ActiveCell.Column.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.ColIndex
                        && SheetCurrent.ActiveCell.Row.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.RowIndex)
                    {
                        isUTable = true;
                        break;
                    }
                }
                if (isUTable)
                {
                    //Tổng Quốc gia
                    double sumQuocGiaTable2 = SumChiTieuCellTable(SheetCurrent, Sheet, ListStaticCell_UTable1[0]);
                    // Row index 10 is sheet row 11, which matches the U11 reference.
                    SheetCurrent.Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    SheetCurrent.Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Value = sumQuocGiaTable2;
                    // Tổng số khoản lỗ được KC
                    winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'"
                        + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                    break;
                }
            }
            //Tính tỉ lệ được KC trong năm
            string strFormula = "ROUND(IF(U{0} = 0, 0, (U{1} / U{0}) *U{2}), 0)";
            StaticCellU = new string[] { "U53", "U54", "U55" };
            ListStaticCell_UTable1.Clear();
            for (int i = 0; i < StaticCellU.Length; i++)
            {
                for (int j = 0; j < Sheet.Tables[0].Header.StaticCells.Count; j++)
                {
                    if (StaticCellU[i] == HTKKFile.ColumnIndexToLetters(Sheet.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex) + Sheet.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                    {
                        ListStaticCell_UTable1.Add(j);
                        break;
                    }
                }
            }
            //Tính tổng tờ 03-4B
            isUTable = false;
            for (int i = 0; i < Sheet.Tables.Count; i++)
            {
                for (int j = 0; j < ListStaticCell_UTable1.Count; j++)
                {
                    if (SheetCurrent.ActiveCell.Column.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.ColIndex
                        && SheetCurrent.ActiveCell.Row.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.RowIndex)
                    {
                        isUTable = true;
                        break;
                    }
                }
                if (isUTable)
                {
                    // Only fixed position 21 of StaticCells is used here, not the list found
                    // above. Its 1-based row R is the target row.
                    winFpSpread.Sheets[7].Cells[Sheet.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    // The placeholders get. For R = 56 the cell U55 gets
                    // ROUND(IF(U53 = 0, 0, (U54 / U53) *U55), 0).
                    winFpSpread.Sheets[7].Cells[Sheet.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = string.Format(strFormula,
                        Sheet.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 3, Sheet.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 2, Sheet.Tables[i].Header.StaticCells[21].CellTemplate.RowIndex - 1);
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
        }
    }

    /// <summary>
    /// [Tờ 03-5A/TNDN] Sự kiện thay đổi dữ liệu của ô nhập liệu
    /// </summary>
    public void CellChange_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
    {
        try
        {
            string[] StaticCellUTable1 = new string[] { "X43" };
            List<int> ListStaticCell_UTable1 = new List<int>();
            SheetView SheetCurrent = winFpSpread.Sheets[8];
            HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[8];
            for (int i = 0; i < StaticCellUTable1.Length; i++)
            {
                for (int j = 0; j < Sheet.Tables[0].Header.StaticCells.Count; j++)
                {
                    if (StaticCellUTable1[i] == HTKKFile.ColumnIndexToLetters(Sheet.Tables[0].Header.StaticCells[j].CellTemplate.ColIndex) + Sheet.Tables[0].Header.StaticCells[j].CellTemplate.RowIndex.ToString())
                    {
                        ListStaticCell_UTable1.Add(j);
                        break;
                    }
                }
            }
            //Tính tổng tờ 03-5A
            bool isUTable = false;
            for (int i = 0; i < Sheet.Tables.Count; i++)
            {
                for (int j = 0; j < ListStaticCell_UTable1.Count; j++)
                {
                    if (SheetCurrent.ActiveCell.Column.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.ColIndex
                        && SheetCurrent.ActiveCell.Row.Index + 1 == Sheet.Tables[i].Header.StaticCells[ListStaticCell_UTable1[j]].CellTemplate.RowIndex)
                    {
                        isUTable = true;
                        break;
                    }
                }
                if (isUTable)
                {
                    //Tổng Quốc gia
                    double sumQuocGiaTable1 = SumChiTieuCellTable(SheetCurrent, Sheet, ListStaticCell_UTable1[0]);
                    // Row index 3 in column X is sheet row 4, the X4 read by the main sheet
                    // formula.
                    SheetCurrent.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].ResetFormula();
                    SheetCurrent.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Value = sumQuocGiaTable1;
                    // Tổng số khoản lỗ được KC
                    winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'"
                        + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4";

                    // Sheet 13 is rewritten only when its sheet info exists.
                    if (ToKhaiInfo.SheetInfos[13] != null)
                    {
                        // Each data row gets its own formula. With no rows, nothing is written.
                        List<HTKKCMCRowValue> listRow = ToKhaiInfo.SheetInfos[13].Tables[0].RowsValues;
                        for (int k = 0; k < listRow.Count; k++)
                        {
                            // DataLocationTemplateRowStart is a 1-based sheet row, so the k-th
                            // data row is that start plus k. The Cells index below subtracts 1.
                            int indexRow = ToKhaiInfo.SheetInfos[13].Tables[0].Location.DataLocationTemplateRowStart + k;
                            // For data row 20 this writes ROUND($K$29*L20/100,0). K29 is absolute,
                            // so every row uses the same rate cell.
                            winFpSpread.Sheets[13].Cells[indexRow - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "ROUND($K$29*L" + indexRow + "/100,0)";
                        }
                    }
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
        }
    }

    /// <summary>
    /// [Tờ 03-7A/TNDN] Sự kiện thay đổi dữ liệu của ô nhập liệu
    /// </summary>
    public void CellChange_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
    {
        try
        {
            // Only edits in column Z relink the main sheet. The +1 makes the index 1-based before
            // converting it to letters.
            if (HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) == "Z")
            {
                HTKKCMCTableInfo TableInfo = ToKhaiInfo.SheetInfos[9].Tables[0];
                // This converts the 0-based active row to a 1-based sheet row, to compare it with
                // the 1-based data range.
                long iRowActiceCell = long.Parse(winFpSpread.ActiveSheet.ActiveCell.Row.Index.ToString()) + 1;
                // The range covers only the rows that currently hold data, from the start row to
                // start + count - 1. With no rows it is empty and nothing is relinked.
                if (TableInfo.Location.DataLocationTemplateRowStart <= iRowActiceCell
                     && iRowActiceCell <= TableInfo.Location.DataLocationTemplateRowStart + TableInfo.RowsValues.Count - 1)
                {
                    winFpSpread.Sheets[0].Cells[36, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!Z19";
                    // Main sheet row 54 combines sheet 9 with sheet 11. CellChange_11 writes
                    // the same cell with a different formula, so whichever sheet was edited last
                    // decides it.
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!Z19+'" + winFpSpread.Sheets[11].SheetName + "'!R18";
                }
            }
            // The AR check is separate from the Z check and does not depend on the data-row range.
            if(HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) == "AR")
            {
                winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
            }
        }
        catch (Exception ex)
        {
            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
        }
    }
    /// <summary>
    /// [Tờ 03-9A/TNDN] Sự kiện thay đổi dữ liệu của ô nhập liệu
    /// </summary>
    public void CellChange_10(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
    {
        try
        {
            //Phần sửa đổi ngày 01/11/2017, phạm vị 100-> 
            double e29Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_29"));
            // A negative E_29 is reset to 0 and locked. Otherwise the cell at row index 29 is
            // unlocked.
            if (e29Value < 0)//Số còn lại không có lỗ sử dụng trên 5 năm
            {
                winFpSpread.Sheets[10].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                winFpSpread.Sheets[10].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Locked = true;
            }
            else
            {
                winFpSpread.Sheets[10].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Locked = false;
            }

            // The value is converted the same way as E_29, so any cell content gives a number and
            // the rest of the rules still run.
            double e31Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_31"));//Số còn lại thuộc diện được Kc lỗ <=0 nhưng <E29
            if (e31Value > 0)
            {
                // Locked only takes effect when the sheet is protected, so protection is switched
                // on before each lock change. It is the active sheet that gets protected, which is
                // sheet 10 when this runs from an edit there.
                winFpSpread.ActiveSheet.Protect = true;
                winFpSpread.Sheets[10].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Locked = true;
            }
            else if (e31Value <= 0)
            {
                winFpSpread.ActiveSheet.Protect = true;
                winFpSpread.Sheets[10].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Locked = false;
            }
            // A negative E_31 clears the cell at row index 32 to 0 and locks it. Zero or more
            // unlocks it.
            if (e31Value < 0)
            {
                winFpSpread.ActiveSheet.Protect = true;
                winFpSpread.Sheets[10].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                winFpSpread.Sheets[10].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Locked = true;
            }
            else
            {
                winFpSpread.ActiveSheet.Protect = true;
                winFpSpread.Sheets[10].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Locked = false;
            }
            // E_32 is read after the possible reset above, so it can be 0 here.
            double e32Value = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_32"));//Số còn lại kiển tra chuyển tiếp lỗ nam N
            // The cell at row index 33 is cleared and locked only when E_31 < 0 and E_32 > 0.
            // Otherwise it stays open.
            if (e31Value < 0 && e32Value > 0)
            {
                winFpSpread.ActiveSheet.Protect = true;
                winFpSpread.Sheets[10].Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                winFpSpread.Sheets[10].Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Locked = true;
            }
            else
            {
                winFpSpread.ActiveSheet.Protect = true;
                winFpSpread.Sheets[10].Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Locked = false;
            }
            //Phn sửa cho 24 cũ, cập nhật Số điều chỉnh vào 30 thuế
            string[] listCheck = new string[] { "E21", "E22", "E23", "E24", "E25", "E26", "E27", "E28" };
            // This builds the active cell address, for example column 5 and row index 20 give
            // "E21".
            string strCellId = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
            for (int i = 0; i < listCheck.Length; i++)
            {
                if (strCellId == listCheck[i])
                {
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E29";
                    // Main sheet O45 is set to subtract O46, which now points at E29 of sheet 10.
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                    break;
                }
            }
            //Tính số thuế AMT được tính đã được giảm trừ
            string strFormula = "IF(ROUND(E34*E35/100,0)>=0,ROUND(E34*E35/100,0),0)";
            // formulaID holds the column at [0] and the row at [1], as used in the Cells indexer
            // below.
            int[] formulaID = GeneralFunctions.ArrayCellId("E_36");
            // Edits to any of these cells relink main sheet row 69 to E36 of sheet 10.
            listCheck = new string[] { "E31", "E33", "E34", "E35", "E36", "E29", "E30", "E21", "E22", "E23", "E24", "E25", "E26", "E27", "E28" };
            for (int i = 0; i < listCheck.Length; i++)
            {
                if (strCellId == listCheck[i])
                {
                    winFpSpread.Sheets[0].Cells[68, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E36";//Ak + 29 toi 31
                    // An edit to E36 itself keeps the typed value. Any other trigger restores the
                    // formula in E36.
                    if (strCellId != "E36")
                    {
                        winFpSpread.Sheets[10].Cells[formulaID[1], formulaID[0]].ResetFormula();
                        winFpSpread.Sheets[10].Cells[formulaID[1], formulaID[0]].Formula = strFormula;
                    }
                    break;
                }
            }

            if (strCellId == "E32")
            {
                winFpSpread.Sheets[0].Cells[51, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E32";//Ak + 24 -> 26
            }
        }
        catch (Exception ex)
        {
            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
        }
    }
    /// <summary>
    ///  [Tờ 03-4A/TNDN] Sự kiện thay đổi dữ liệu của ô nhập liệu
    /// </summary>
    public void CellChange_11(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
    {
        try
        {
            // Only column O edits within the data rows of sheet 11 relink the main sheet.
            if (HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) == "O")
            {
                HTKKCMCTableInfo TableInfo = ToKhaiInfo.SheetInfos[11].Tables[0];
                long iRowActiceCell = long.Parse(winFpSpread.ActiveSheet.ActiveCell.Row.Index.ToString()) + 1;
                if (TableInfo.Location.DataLocationTemplateRowStart <= iRowActiceCell
                     && iRowActiceCell <= TableInfo.Location.DataLocationTemplateRowStart + TableInfo.RowsValues.Count - 1)
                {
                    // This replaces the combined formula that CellChange_9 writes in the same
                    // cell with a link to sheet 11 alone.
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[11].SheetName + "'!O18";
                }
            }
        }
        catch (Exception ex)
        {
            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
        }
    }
    #endregion
    }
}
