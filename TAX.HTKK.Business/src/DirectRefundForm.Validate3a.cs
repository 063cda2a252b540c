/*
 * Checks the appendix on sheet 3 of the spread and marks problem cells pink, each with a message.
 * Four tables on that sheet are walked row by row with the same steps: clear the old marks on
 * eleven columns, skip rows that are fully blank, then test the required fields, the date, the tax
 * code and the final amount. After the tables, three amount cells are compared with totals from
 * sheet 3, sheet 0 and, when it exists, sheet 4. Each failure sets a local level to 2, and that
 * level picks the colour of tab 3 at the end; exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using static TAX.HTKK.Business.GeneralFunctions;

namespace TAX.HTKK.Business
{
    partial class DirectRefundForm
    {
        /// <summary>
        /// Runs in one pass over sheet 3 and returns nothing; its results are the cell marks and
        /// the tab colour. TTinChung and PeriodInfo are not read here. levelWarning is only read,
        /// to get the starting level for key 3; the raised level stays local and is not written
        /// back.
        /// </summary>
        public void Validate_3a(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // sheetView and sheetNMT002 point to the same sheet, index 3, and the same index
                // selects the matching SheetInfos entry. These must stay in step with the spread's
                // layout.
                var sheetView = winFpSpread.Sheets[3];
                // Entry 3 describes the appendix tables and static cells on sheet 3; entry 4 is
                // used only for the last total check and may be null.
                var appendixInfo = ToKhaiInfo.SheetInfos[3];
                var giaiTrinhsInfo = ToKhaiInfo.SheetInfos[4];
                SheetView sheetNMT002 = winFpSpread.Sheets[3];

                // With no appendix description nothing is checked, and the tab colour is left as
                // it was.
                if (appendixInfo == null)
                {
                    return;
                }
                // If key 3 is missing, TryGetValue sets level to 0, so the tab ends white unless a
                // check fails. A stored 1 keeps the tab yellow when nothing here fails.
                var level = 0;
                levelWarning.TryGetValue(3, out level);
                // ArrayCellId returns a pair read as [column, row], so the next lines index Cells
                // with element 1 first and element 0 second.
                var arr_tu = ArrayCellId("BA_13");
                var arr_den = ArrayCellId("BB_13");

                // Text is the cell's displayed string, which is what the exact date parse below
                // expects.
                string tu = sheetView.Cells[arr_tu[1], arr_tu[0]].Text;
                string den = sheetView.Cells[arr_den[1], arr_den[0]].Text;
                // ParseExact throws when the header text does not match dd/MM/yyyy, and that
                // includes an empty cell. The throw lands in the catch block, which logs and
                // rethrows, so none of the later checks run.
                DateTime tuNgay = DateTime.ParseExact(tu, "dd/MM/yyyy", null);
                DateTime denNgay = DateTime.ParseExact(den, "dd/MM/yyyy", null);
                // Tables[0] to Tables[3] are handled by four loops with the same body; a change to
                // one check must be made in all four.
                var tableInfo = appendixInfo.Tables[0];
                // The template row start is shifted down by one to address sheet cells, in the
                // same way every ColumnLettersToIndex result below is reduced by one. For example,
                // a template start of 20 makes row i of the table sheet row 19 + i.
                var rowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // RowsValues.Count sets how many consecutive sheet rows from rowIndex belong to
                // this table.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    #region Get value
                    // ToStringOrDefault turns a null cell into "", so the blank test below can
                    // treat empty and missing cells the same way.
                    var Muc_g = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1].Value, "");
                    var Muc_j = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1].Value, "");
                    var Muc_m = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1].Value, "");
                    // Column P is read as Text, not Value, so its date is checked in the displayed
                    // dd/MM/yyyy form.
                    var Muc_p = sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1].Text;
                    var Muc_s = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("S") - 1].Value, "");
                    var Muc_v = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1].Value, "");
                    var Muc_y = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1].Value, "");
                    var Muc_ab = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1].Value, "");
                    var Muc_ae = Convert.ToDouble(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AE") - 1].Value);
                    var Muc_ah = Convert.ToInt64(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AH") - 1].Value);
                    var Muc_ak = Convert.ToInt64(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1].Value);
                    var maLoaiHT = sheetView.Cells[CellId_MaLoaiHT[1], CellId_MaLoaiHT[0]].Text;
                    #endregion

                    #region Xóa Validate
                    // Marks are removed from all eleven columns before the blank test. This way a
                    // row that was cleared since the last run loses its old pink marks too.
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("S") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AE") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                    #endregion

                    // A row counts as blank only when all eight text columns are empty and all
                    // three numbers are zero. One non-zero amount, such as AE = 5 with everything
                    // else empty, is enough to trigger the required-field errors on G, J, M and P.
                    if (ConvertHelpers.IsNulOrEmpty(Muc_g) && ConvertHelpers.IsNulOrEmpty(Muc_j) && ConvertHelpers.IsNulOrEmpty(Muc_m) && ConvertHelpers.IsNulOrEmpty(Muc_p) && ConvertHelpers.IsNulOrEmpty(Muc_s) && ConvertHelpers.IsNulOrEmpty(Muc_v) && ConvertHelpers.IsNulOrEmpty(Muc_y) && ConvertHelpers.IsNulOrEmpty(Muc_ab) && Muc_ae == 0 && Muc_ah == 0 && Muc_ak == 0)
                    {
                        continue;
                    }
                    // G, J, M and P are required on every non-blank row, each with its own message
                    // id. S, Y, AB, AE and AH are not checked beyond counting toward the blank
                    // test.
                    if (ConvertHelpers.IsNulOrEmpty(Muc_g))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_60")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_j))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_61")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_m))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_62")), 0);
                        level = 2;
                    }
                    // P gets exactly one message: E_63 when it is empty or cannot be parsed, E_73
                    // when it is a future date, and none otherwise.
                    if (ConvertHelpers.IsNulOrEmpty(Muc_p))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_63")), 0);
                        level = 2;
                    }
                    else
                    {
                        // DateTime.Now includes the time of day, while the parsed date is at
                        // midnight. A date of today is therefore never later than now and passes,
                        // and tomorrow's date fails.
                        DateTime kyLapTN = DateTime.Now;
                        // TryParseExact with a null provider uses the current culture, and text not
                        // matching dd/MM/yyyy marks the cell and the remaining checks continue.
                        DateTime kyLapDen;
                        if (!DateTime.TryParseExact(Muc_p, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out kyLapDen))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_63")), 0);
                            level = 2;
                        }
                        else if (kyLapDen > kyLapTN)
                        {
                            // E_73 is the future-date message. It uses the same cell as E_63, so a
                            // maintainer adding rules to P should keep the branches exclusive.
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_73")), 0);
                            level = 2;
                        }
                    }
                    // Column V is optional; only a non-empty value is passed to
                    // ValidateBase.CheckMaSoThue, and a false result marks it with E_44.
                    if (!ConvertHelpers.IsNulOrEmpty(Muc_v) && !ValidateBase.CheckMaSoThue(Muc_v))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_44")), 0);
                        level = 2;
                    }
                    // AK must be non-zero on a non-blank row. A negative value passes this test;
                    // only exactly 0, which includes an empty cell, is flagged with E_75.
                    if (Muc_ak == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_75")), 0);
                        level = 2;
                    }
                }
                // The second table is checked with the same columns, messages and order as the
                // first, starting from its own template row.
                tableInfo = appendixInfo.Tables[1];
                rowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;

                // Row offsets restart at zero for each table, so the tables must not overlap for
                // the marks to be correct.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    #region Get value
                    var Muc_g = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1].Value, "");
                    var Muc_j = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1].Value, "");
                    var Muc_m = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1].Value, "");
                    var Muc_p = sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1].Text;
                    var Muc_s = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("S") - 1].Value, "");
                    var Muc_v = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1].Value, "");
                    var Muc_y = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1].Value, "");
                    var Muc_ab = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1].Value, "");
                    var Muc_ae = Convert.ToDouble(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AE") - 1].Value);
                    var Muc_ah = Convert.ToInt64(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AH") - 1].Value);
                    var Muc_ak = Convert.ToInt64(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1].Value);
                    var maLoaiHT = sheetView.Cells[CellId_MaLoaiHT[1], CellId_MaLoaiHT[0]].Text;
                    #endregion

                    #region Xóa Validate
                    // As in the first table, old marks are cleared before the blank skip, so a row
                    // that has just been emptied ends up with no marks.
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("S") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AE") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                    #endregion

                    // The same blank rule applies: eight empty texts and three zero numbers. Any
                    // other row goes through every check below.
                    if (ConvertHelpers.IsNulOrEmpty(Muc_g) && ConvertHelpers.IsNulOrEmpty(Muc_j) && ConvertHelpers.IsNulOrEmpty(Muc_m) && ConvertHelpers.IsNulOrEmpty(Muc_p) && ConvertHelpers.IsNulOrEmpty(Muc_s) && ConvertHelpers.IsNulOrEmpty(Muc_v) && ConvertHelpers.IsNulOrEmpty(Muc_y) && ConvertHelpers.IsNulOrEmpty(Muc_ab) && Muc_ae == 0 && Muc_ah == 0 && Muc_ak == 0)
                    {
                        continue;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_g))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_60")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_j))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_61")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_m))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_62")), 0);
                        level = 2;
                    }
                    // Empty P gives E_63 here, and a filled P is parsed in the else branch.
                    if (ConvertHelpers.IsNulOrEmpty(Muc_p))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_63")), 0);
                        level = 2;
                    }
                    else
                    {
                        // Compared with the current time at the moment this row is checked, so the
                        // date limit moves with the clock, not with the period of the declaration.
                        DateTime kyLapTN = DateTime.Now;
                        DateTime kyLapDen;
                        if (!DateTime.TryParseExact(Muc_p, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out kyLapDen))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_63")), 0);
                            level = 2;
                        }
                        else if (kyLapDen > kyLapTN)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_73")), 0);
                            level = 2;
                        }
                    }
                    // The tax code check runs only on a non-empty V, the same as in the first
                    // table.
                    if (!ConvertHelpers.IsNulOrEmpty(Muc_v) && !ValidateBase.CheckMaSoThue(Muc_v))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_44")), 0);
                        level = 2;
                    }
                    // A zero in AK marks only that cell; the other checks on the row still run, so
                    // one row can collect several marks.
                    if (Muc_ak == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_75")), 0);
                        level = 2;
                    }
                }
                // The third table, Tables[2], follows the same row rules.
                tableInfo = appendixInfo.Tables[2];
                rowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // An empty RowsValues skips the loop, so a table with no rows adds no marks and
                // leaves level unchanged.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    #region Get value
                    var Muc_g = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1].Value, "");
                    var Muc_j = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1].Value, "");
                    var Muc_m = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1].Value, "");
                    var Muc_p = sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1].Text;
                    var Muc_s = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("S") - 1].Value, "");
                    var Muc_v = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1].Value, "");
                    var Muc_y = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1].Value, "");
                    var Muc_ab = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1].Value, "");
                    var Muc_ae = Convert.ToDouble(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AE") - 1].Value);
                    var Muc_ah = Convert.ToInt64(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AH") - 1].Value);
                    var Muc_ak = Convert.ToInt64(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1].Value);
                    var maLoaiHT = sheetView.Cells[CellId_MaLoaiHT[1], CellId_MaLoaiHT[0]].Text;
                    #endregion

                    #region Xóa Validate
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("S") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AE") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                    #endregion

                    // A fully blank row in this table is skipped after its marks have been
                    // cleared, so it never raises the level.
                    if (ConvertHelpers.IsNulOrEmpty(Muc_g) && ConvertHelpers.IsNulOrEmpty(Muc_j) && ConvertHelpers.IsNulOrEmpty(Muc_m) && ConvertHelpers.IsNulOrEmpty(Muc_p) && ConvertHelpers.IsNulOrEmpty(Muc_s) && ConvertHelpers.IsNulOrEmpty(Muc_v) && ConvertHelpers.IsNulOrEmpty(Muc_y) && ConvertHelpers.IsNulOrEmpty(Muc_ab) && Muc_ae == 0 && Muc_ah == 0 && Muc_ak == 0)
                    {
                        continue;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_g))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_60")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_j))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_61")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_m))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_62")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_p))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_63")), 0);
                        level = 2;
                    }
                    else
                    {
                        DateTime kyLapTN = DateTime.Now;
                        DateTime kyLapDen;
                        // Text that does not match dd/MM/yyyy exactly, with two-digit day and
                        // month, gets the same E_63 message as an empty cell.
                        if (!DateTime.TryParseExact(Muc_p, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out kyLapDen))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_63")), 0);
                            level = 2;
                        }
                        else if (kyLapDen > kyLapTN)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_73")), 0);
                            level = 2;
                        }
                    }
                    if (!ConvertHelpers.IsNulOrEmpty(Muc_v) && !ValidateBase.CheckMaSoThue(Muc_v))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_44")), 0);
                        level = 2;
                    }
                    // E_75 for a zero AK applies here as in the other tables.
                    if (Muc_ak == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_75")), 0);
                        level = 2;
                    }
                }
                // The fourth and last table, Tables[3], uses the same steps before the totals are
                // checked.
                tableInfo = appendixInfo.Tables[3];
                rowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // Like the other loops, this one only reads cells, sets marks and may raise level
                // to 2; it never lowers it.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    #region Get value
                    var Muc_g = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1].Value, "");
                    var Muc_j = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1].Value, "");
                    var Muc_m = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1].Value, "");
                    var Muc_p = sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1].Text;
                    var Muc_s = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("S") - 1].Value, "");
                    var Muc_v = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1].Value, "");
                    var Muc_y = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1].Value, "");
                    var Muc_ab = ConvertHelpers.ToStringOrDefault(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1].Value, "");
                    var Muc_ae = Convert.ToDouble(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AE") - 1].Value);
                    var Muc_ah = Convert.ToInt64(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AH") - 1].Value);
                    var Muc_ak = Convert.ToInt64(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1].Value);
                    var maLoaiHT = sheetView.Cells[CellId_MaLoaiHT[1], CellId_MaLoaiHT[0]].Text;
                    #endregion

                    #region Xóa Validate
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("S") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AE") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                    HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                    #endregion

                    // Rows that are blank by the shared rule are skipped.
                    if (ConvertHelpers.IsNulOrEmpty(Muc_g) && ConvertHelpers.IsNulOrEmpty(Muc_j) && ConvertHelpers.IsNulOrEmpty(Muc_m) && ConvertHelpers.IsNulOrEmpty(Muc_p) && ConvertHelpers.IsNulOrEmpty(Muc_s) && ConvertHelpers.IsNulOrEmpty(Muc_v) && ConvertHelpers.IsNulOrEmpty(Muc_y) && ConvertHelpers.IsNulOrEmpty(Muc_ab) && Muc_ae == 0 && Muc_ah == 0 && Muc_ak == 0)
                    {
                        continue;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_g))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_60")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_j))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("J") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_61")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_m))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_62")), 0);
                        level = 2;
                    }
                    if (ConvertHelpers.IsNulOrEmpty(Muc_p))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_63")), 0);
                        level = 2;
                    }
                    else
                    {
                        DateTime kyLapTN = DateTime.Now;
                        DateTime kyLapDen;
                        // A parse that succeeds only leads to the future-date test; past dates and
                        // today's date give no mark.
                        if (!DateTime.TryParseExact(Muc_p, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out kyLapDen))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_63")), 0);
                            level = 2;
                        }
                        else if (kyLapDen > kyLapTN)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_73")), 0);
                            level = 2;
                        }
                    }
                    if (!ConvertHelpers.IsNulOrEmpty(Muc_v) && !ValidateBase.CheckMaSoThue(Muc_v))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_44")), 0);
                        level = 2;
                    }
                    // This is the last per-row check; after this loop only the totals are
                    // validated.
                    if (Muc_ak == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_75")), 0);
                        level = 2;
                    }
                }
                // Two amount cells on sheet 3 are found by their data path, and a third is found
                // on sheet 0. The checks below read their Value and use CellTemplate to find where
                // to mark them on sheet 3.
                var colHCH = ToKhaiInfo.SheetInfos[3].StaticCells.Find(cell => cell.Path.Equals("PLuc_01_3a_HT/BangKeGTGT/HinhThucHoanTra/soTien"));
                var cotHCH = ToKhaiInfo.SheetInfos[3].StaticCells.Find(cell => cell.Path.Equals("PLuc_01_3a_HT/BangKeGTGT/HinhThucHoanTra/soTienHoanCahan"));
                // This total comes from the main sheet's description, index 0, not from the
                // appendix.
                var dayHCH = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/TTinDNHT/tongCot6"));
                // The three values are converted to double for the sum and comparisons below.
                var valueColHCH = ConvertHelpers.ConvertToDouble(colHCH.Value);
                var valueCotHCH = ConvertHelpers.ConvertToDouble(cotHCH.Value);
                var valueDayHCH = ConvertHelpers.ConvertToDouble(dayHCH.Value);

                // Old backgrounds are cleared on both amount cells once, before the E_88, E_89 and
                // E_90 checks. This lets later checks add marks to a cell that an earlier check
                // already marked.
                HTKKFile.RemoveValidateBackGround(sheetView, cotHCH.CellTemplate.RowIndex - 1, cotHCH.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidateBackGround(sheetView, colHCH.CellTemplate.RowIndex - 1, colHCH.CellTemplate.ColIndex - 1);
                // The two sheet-3 amounts must add up to the sheet-0 total. For example, 100 + 50
                // against 150 passes, while against 160 both cells get E_88. The comparison is
                // exact on doubles.
                if (valueColHCH + valueCotHCH != valueDayHCH)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cotHCH.CellTemplate.RowIndex - 1, cotHCH.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_88")), 0);
                    HTKKFile.SetNodeBackGroundPink(sheetView, colHCH.CellTemplate.RowIndex - 1, colHCH.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_88")), 0);
                    level = 2;
                }
                // The total for this group on sheet 3 is an upper bound for the first amount cell.
                var dayXD = ToKhaiInfo.SheetInfos[3].StaticCells.Find(cell => cell.Path.Equals("PLuc_01_3a_HT/BangKeGTGT/HHDV_XANGDUNGCQ/tongCong_ct12"));
                var valueXD = ConvertHelpers.ConvertToDouble(dayXD.Value);
                // For example, if the first amount is 120 and this total is 100, the first cell
                // gets E_89; an equal value passes.
                if (valueColHCH > valueXD)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, colHCH.CellTemplate.RowIndex - 1, colHCH.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_89")), 0);
                    level = 2;
                }

                // The last check runs only when sheet 4's description exists; otherwise it is
                // skipped with no mark.
                if (giaiTrinhsInfo != null)
                {
                    // The total on sheet 4 is read from that sheet's static cells and must be at
                    // least the second amount on sheet 3.
                    var tong = giaiTrinhsInfo.StaticCells.Find(cell => cell.Path.Equals("tongTienThueGTGTXacNhanHoan"));
                    var valueTong = ConvertHelpers.ConvertToDouble(tong.Value);

                    // For example, a sheet-4 total of 80 against a second amount of 90 marks that
                    // amount with E_90, and 90 against 90 passes.
                    if (valueTong < valueCotHCH)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, cotHCH.CellTemplate.RowIndex - 1, cotHCH.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, ArrayCellId("E_90")), 0);
                        level = 2;
                    }
                }

                // Level 2 turns tab 3 pink, 1 turns it yellow, and any other value turns it white.
                // Because checks only ever set 2, a level of 1 can only come from the caller's
                // starting value.
                if (level == 2) winFpSpread.TabStrip[3].BackColor = Color.Pink; else if (level == 1) winFpSpread.TabStrip[3].BackColor = Color.Yellow; else winFpSpread.TabStrip[3].BackColor = Color.White;
            }
            catch (Exception msg)
            {
                // Any exception, including the date and number conversion errors above, is logged
                // under this method's name and then rethrown to the caller. Marks already set
                // before the failure stay on the sheet, and the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, msg);
                throw msg;
            }
        }
    }
}
