/*
 * Binds and validates a three-sheet declaration in a FarPoint spreadsheet: sheet 0 is the main
 * form and sheets 1 and 2 are optional appendices, each present only when the matching SheetInfos
 * entry is non-null. The AutoBindData and UpdateFormula methods write a 1/0 presence flag for each
 * appendix onto sheet 0 and fill empty from/to header cells on the appendices with the period
 * dates. isValidDuLieuTK runs the three check methods, which mark bad cells and colour each
 * sheet's tab by a warning level. The main-sheet check reads back the presence flags and the
 * appendix totals, so it depends on the flags having been written first. _toKhaiInfo, saved by
 * AutoBindData_0, is shared with the two Refresh methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Globalization;
using System.Drawing;
using System.Reflection;


namespace TAX.HTKK.Business
{
    /// <summary>
    /// Every public method takes the spread and the declaration info as arguments; the only state
    /// kept between calls is _toKhaiInfo and the fixed cell addresses below.
    /// </summary>
    public class DeclarationSheetBinder3
    {
        /// <summary>
        /// Path keys matched against each table's header StaticCells to find the from/to date
        /// cells; both appendices use the same keys, each applied to its own sheet.
        /// </summary>
        string pathCellTuNgay_PL01_1 = "ct01_tu";
        string pathCellDenNgay_PL01_1 = "ct01_den";
        string pathCellTuNgay_PL01_2 = "ct01_tu";
        string pathCellDenNgay_PL01_2 = "ct01_den";
        /// <summary>
        /// Computed once per instance; the code uses index 1 as the row and index 0 as the column,
        /// so these are the two sheet-0 cells that hold the presence flags for appendix 1 and
        /// appendix 2.
        /// </summary>
        int[] cell_PL01_1_TK = GeneralFunctions.ArrayCellId("AD_22");
        int[] cell_PL01_2_TK = GeneralFunctions.ArrayCellId("AE_22");
        /// <summary>
        /// Set only by AutoBindData_0 and read by Refresh_1 and Refresh_2.
        /// </summary>
        private HTKKCMCToKhaiInfo _toKhaiInfo = null;
        /// <summary>
        /// Binds the main sheet by saving the declaration info for the Refresh methods and writing
        /// 1 into each appendix's flag cell when that appendix exists, else 0; checkTKChinh later
        /// reads these flags to decide whether the total checks apply.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _toKhaiInfo = ToKhaiInfo;
                // With both appendices present the two flag cells hold 1 and 1; with only the
                // second present they hold 0 and 1.
                winFpSpread.Sheets[0].Cells[cell_PL01_1_TK[1], cell_PL01_1_TK[0]].Value = ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                winFpSpread.Sheets[0].Cells[cell_PL01_2_TK[1], cell_PL01_2_TK[0]].Value = ToKhaiInfo.SheetInfos[2] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Binds appendix 1 by filling its empty from/to header cells with the period dates; any
        /// exception, such as a header cell that cannot be found, is logged and not passed on.
        /// </summary>
        public void AutoBindData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // When the appendix is absent its sheet is left untouched.
                if (ToKhaiInfo.SheetInfos[1] == null) return;

                SheetView sView = winFpSpread.Sheets[1];

                setCt01Default(sView, ToKhaiInfo.SheetInfos[1].Tables, pathCellTuNgay_PL01_1, pathCellDenNgay_PL01_1, PeriodInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same steps as AutoBindData_1 but for appendix 2 on sheet index 2, with the same path
        /// keys.
        /// </summary>
        public void AutoBindData_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (ToKhaiInfo.SheetInfos[2] == null) return;

                SheetView sView = winFpSpread.Sheets[2];

                setCt01Default(sView, ToKhaiInfo.SheetInfos[2].Tables, pathCellTuNgay_PL01_2, pathCellDenNgay_PL01_2, PeriodInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Runs the main-sheet check and then both appendix checks; the result is reported only
        /// through cell marks and tab colours, and the method returns true whatever those checks
        /// find.
        /// </summary>
        public Boolean isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Each check catches and logs its own exceptions, so a failure in one sheet's check
            // still lets the next sheet be checked.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPhuLuc_01_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPhuLuc_01_2(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }
        /// <summary>
        /// Compares the two combined totals on the main sheet with sums taken from the appendices
        /// and marks a mismatching total yellow, then colours tab 0 by the resulting warning level.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warning = 0;
                // The starting level comes from levelWarning key 0; if the key is missing
                // TryGetValue leaves 0, so the tab turns white unless a check below raises it.
                levelWarning.TryGetValue(0, out warning);
                string messTongTSGop = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));
                string messTongTTGop = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));
                // L86 holds the first combined total and L87 the second; their own validation is
                // removed first so the comparison below is the only mark left on them.
                int[] cellTongTSGop = GeneralFunctions.ArrayCellId("L_86");
                int[] cellTongTTGop = GeneralFunctions.ArrayCellId("L_87");
                // Column letters of the appendix columns that are summed: O and R on appendix 1, S
                // and V on appendix 2.
                int cTotalIndex1 = HTKKFile.ColumnLettersToIndex("O");
                int cTotalIndex2 = HTKKFile.ColumnLettersToIndex("R");
                int cTotalIndex3 = HTKKFile.ColumnLettersToIndex("S");
                int cTotalIndex4 = HTKKFile.ColumnLettersToIndex("V");

                // An absent appendix leaves its two sums at 0, so the totals are then compared
                // with the other appendix alone.
                HTKKCMCSheetInfo sheet1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCSheetInfo sheet2 = ToKhaiInfo.SheetInfos[2];
                //Remove validate cấu hình sẵn
                HTKKFile.RemoveValidate(sView, cellTongTSGop[1], cellTongTSGop[0], false);
                HTKKFile.RemoveValidate(sView, cellTongTTGop[1], cellTongTTGop[0], false);

                double sum1 = 0, sum2 = 0;
                if (sheet1 != null)
                {
                    sum1 = GeneralFunctions.CalculateSumByGroup(sView.FpSpread.Sheets[1], sheet1.Tables, cTotalIndex1);
                    sum2 = GeneralFunctions.CalculateSumByGroup(sView.FpSpread.Sheets[1], sheet1.Tables, cTotalIndex2);
                }
                double sum3 = 0, sum4 = 0;
                if (sheet2 != null)
                {
                    sum3 = GeneralFunctions.CalculateSumByGroup(sView.FpSpread.Sheets[2], sheet2.Tables, cTotalIndex3);
                    sum4 = GeneralFunctions.CalculateSumByGroup(sView.FpSpread.Sheets[2], sheet2.Tables, cTotalIndex4);
                }
                double totalGop1 = Convert.ToDouble(sView.Cells[cellTongTSGop[1], cellTongTSGop[0]].Value);
                double totalGop2 = Convert.ToDouble(sView.Cells[cellTongTTGop[1], cellTongTTGop[0]].Value);
                // These are the presence flags written by AutoBindData_0 or ClearData; when both
                // are 0 neither total is checked.
                int type1 = Convert.ToInt32(sView.Cells[cell_PL01_1_TK[1], cell_PL01_1_TK[0]].Value);
                int type2 = Convert.ToInt32(sView.Cells[cell_PL01_2_TK[1], cell_PL01_2_TK[0]].Value);
                // The first total must equal column R of appendix 1 plus column V of appendix 2.
                // Example: R sums to 100 and V to 50, so L86 must hold exactly 150; 140 marks L86
                // yellow and sets level 1. The comparison is exact on doubles.
                if ((type1 == 1 || type2 == 1) && totalGop1 != sum2 + sum4)
                {
                    HTKKFile.SetNodeBackGroundYellow(sView, cellTongTSGop[1], cellTongTSGop[0], messTongTSGop);
                    warning = 1;
                }
                // The second total is matched the other way round, against column O of appendix 1
                // plus column S of appendix 2.
                if ((type1 == 1 || type2 == 1) && totalGop2 != sum1 + sum3)
                {
                    HTKKFile.SetNodeBackGroundYellow(sView, cellTongTTGop[1], cellTongTTGop[0], messTongTTGop);
                    warning = 1;
                }

                // Level 2 means an error (pink), level 1 a warning (yellow), anything else white;
                // this check itself only raises the level to 1.
                if (warning == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (warning == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Checks every table on appendix 1: the header dates must be filled and inside the
        /// declaration period, the ct02, ct03_ten and ct04 header cells must be filled, and each
        /// non-empty month cell in column C must fall between the header dates; every failure is
        /// marked pink and sets level 2.
        /// </summary>
        private void checkPhuLuc_01_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warning = 0;
                // Seeded from levelWarning key 1; the dictionary is only read here.
                levelWarning.TryGetValue(1, out warning);
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[1];
                // An absent appendix returns before its tab colour is set, so the tab keeps
                // whatever colour it had.
                if (sheet == null) return;
                string mess01 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                string mess02 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37"));
                string mess03 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string mess04 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39"));

                int colThoiGian = HTKKFile.ColumnLettersToIndex("C");

                // Each table has its own header cells and data rows; the level carries across
                // tables, so one failing table is enough to colour the tab pink.
                foreach (var table in sheet.Tables)
                {
                    //ct01_tu
                    HTKKCMCCellInfo cellTuNgay_ct01 = table.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellTuNgay_PL01_1);
                    //ct01_den
                    HTKKCMCCellInfo cellDenNgay_ct01 = table.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellDenNgay_PL01_1);
                    //ct02
                    HTKKCMCCellInfo cellSoThue = table.Header.StaticCells.FirstOrDefault(x => x.Path == "ct02");
                    //ct03_ten
                    HTKKCMCCellInfo cellTenTo = table.Header.StaticCells.FirstOrDefault(x => x.Path == "ct03_ten");
                    //ct04
                    HTKKCMCCellInfo cellTenNhom = table.Header.StaticCells.FirstOrDefault(x => x.Path == "ct04");
                    // Template positions are turned into sheet indices by subtracting 1. A header
                    // cell not found by FirstOrDefault is null here; the exception is caught
                    // below, logged, and the tab colour is not updated for this run.
                    HTKKFile.RemoveValidate(sView, cellTuNgay_ct01.CellTemplate.RowIndex - 1, cellTuNgay_ct01.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cellDenNgay_ct01.CellTemplate.RowIndex - 1, cellDenNgay_ct01.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cellSoThue.CellTemplate.RowIndex - 1, cellSoThue.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cellTenTo.CellTemplate.RowIndex - 1, cellTenTo.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cellTenNhom.CellTemplate.RowIndex - 1, cellTenNhom.CellTemplate.ColIndex - 1, false);
                    //giá trị
                    string c_ct01_tu = sView.Cells[cellTuNgay_ct01.CellTemplate.RowIndex - 1, cellTuNgay_ct01.CellTemplate.ColIndex - 1].Text.Trim();
                    string c_ct01_den = sView.Cells[cellDenNgay_ct01.CellTemplate.RowIndex - 1, cellDenNgay_ct01.CellTemplate.ColIndex - 1].Text.Trim();
                    // The period dates must be in the exact dd/MM/yyyy form or ParseExact throws
                    // and the rest of the check is skipped. In a custom format "/" stands for the
                    // current culture's date separator, so parsing depends on that culture.
                    DateTime dtNgayTu = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtNgayDen = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    // An empty or malformed cell becomes MinValue. The empty check below flags an
                    // empty cell, and the period test flags a malformed one.
                    DateTime dtC_ct01_tu, dtC_ct01_den;
                    DateTime.TryParseExact(c_ct01_tu, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out dtC_ct01_tu);
                    DateTime.TryParseExact(c_ct01_den, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out dtC_ct01_den);

                    // An empty cell gets the mess04 mark here and skips the period test below, so
                    // it is marked only once.
                    if (string.IsNullOrEmpty(c_ct01_tu))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellTuNgay_ct01.CellTemplate.RowIndex - 1, cellTuNgay_ct01.CellTemplate.ColIndex - 1, mess04, 0);
                        warning = 2;
                    }
                    if (string.IsNullOrEmpty(c_ct01_den))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellDenNgay_ct01.CellTemplate.RowIndex - 1, cellDenNgay_ct01.CellTemplate.ColIndex - 1, mess04, 0);
                        warning = 2;
                    }
                    // The from date must lie within the period, both ends included; a malformed
                    // value parses to MinValue and so falls before the period start.
                    if (!string.IsNullOrEmpty(c_ct01_tu))
                    {
                        if (dtC_ct01_tu > dtNgayDen || dtC_ct01_tu < dtNgayTu)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellTuNgay_ct01.CellTemplate.RowIndex - 1, cellTuNgay_ct01.CellTemplate.ColIndex - 1, mess02, 0);
                            warning = 2;

                        }
                    }
                    if (!string.IsNullOrEmpty(c_ct01_den))
                    {
                        if (dtC_ct01_den > dtNgayDen || dtC_ct01_den < dtNgayTu)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellDenNgay_ct01.CellTemplate.RowIndex - 1, cellDenNgay_ct01.CellTemplate.ColIndex - 1, mess03, 0);
                            warning = 2;

                        }
                    }

                    // Only emptiness is checked for these three header cells; their contents are
                    // not validated further.
                    string c_ct02 = sView.Cells[cellSoThue.CellTemplate.RowIndex - 1, cellSoThue.CellTemplate.ColIndex - 1].Text.Trim();
                    string c_ct03_ten = sView.Cells[cellTenTo.CellTemplate.RowIndex - 1, cellTenTo.CellTemplate.ColIndex - 1].Text.Trim();
                    string c_ct04 = sView.Cells[cellTenNhom.CellTemplate.RowIndex - 1, cellTenNhom.CellTemplate.ColIndex - 1].Text.Trim();
                    if (string.IsNullOrEmpty(c_ct02))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellSoThue.CellTemplate.RowIndex - 1, cellSoThue.CellTemplate.ColIndex - 1, mess04, 0);
                        warning = 2;
                    }
                    if (string.IsNullOrEmpty(c_ct03_ten))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellTenTo.CellTemplate.RowIndex - 1, cellTenTo.CellTemplate.ColIndex - 1, mess04, 0);
                        warning = 2;
                    }
                    if (string.IsNullOrEmpty(c_ct04))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellTenNhom.CellTemplate.RowIndex - 1, cellTenNhom.CellTemplate.ColIndex - 1, mess04, 0);
                        warning = 2;
                    }
                    //Multi-row table
                    int startRow = table.Location.DataLocationTemplateRowStart;
                    // One sheet row is read for each entry in RowsValues, starting from the
                    // template row start converted to zero-based. Example: start 20 with 3 entries
                    // reads sheet rows 19, 20 and 21.
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        // colThoiGian is reduced by 1 to get the sheet column of column C, the
                        // same conversion used for the template positions.
                        string ngayCL = Convert.ToString(sView.Cells[startRow + i - 1, colThoiGian - 1].Text).Trim();
                        if (!string.IsNullOrEmpty(ngayCL))
                        {
                            // The month cell holds only month and year, so "01/" is put in front
                            // to parse it as the first day of that month. Example: "03/2024"
                            // becomes 01/03/2024. Text not in MM/yyyy form is flagged.
                            DateTime dtvalue;
                            bool parsed = DateTime.TryParseExact("01/" + ngayCL, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out dtvalue);
                            // The month passes only when its first day lies between the header
                            // from and to dates, both included. If the to date is empty or
                            // malformed it is MinValue, so every non-empty month in the table is
                            // flagged.
                            if (!parsed || dtvalue > dtC_ct01_den || dtvalue < dtC_ct01_tu)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colThoiGian - 1, mess01, 0);
                                warning = 2;
                            }
                        }
                    }
                }
                // Tab 1 belongs to appendix 1; pink wins over yellow, which wins over white.
                if (warning == 2) sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (warning == 1) sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same checks as checkPhuLuc_01_1 but for appendix 2 on sheet index 2, seeded from
        /// levelWarning key 2 and colouring tab 2.
        /// </summary>
        private void checkPhuLuc_01_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warning = 0;
                levelWarning.TryGetValue(2, out warning);
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[2];
                if (sheet == null) return;

                int colThoiGian = HTKKFile.ColumnLettersToIndex("C");
                string mess01 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                string mess02 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37"));
                string mess03 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string mess04 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39"));

                // Tables are checked one by one with the same header paths, so a missing header
                // cell in any table stops the check through the catch below.
                foreach (var table in sheet.Tables)
                {
                    //ct01_tu
                    HTKKCMCCellInfo cellTuNgay_ct01 = table.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellTuNgay_PL01_2);
                    //ct01_den
                    HTKKCMCCellInfo cellDenNgay_ct01 = table.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellDenNgay_PL01_2);
                    //ct02
                    HTKKCMCCellInfo cellSoThue = table.Header.StaticCells.FirstOrDefault(x => x.Path == "ct02");
                    //ct03_ten
                    HTKKCMCCellInfo cellTenTo = table.Header.StaticCells.FirstOrDefault(x => x.Path == "ct03_ten");
                    //ct04
                    HTKKCMCCellInfo cellTenNhom = table.Header.StaticCells.FirstOrDefault(x => x.Path == "ct04");
                    HTKKFile.RemoveValidate(sView, cellTuNgay_ct01.CellTemplate.RowIndex - 1, cellTuNgay_ct01.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cellDenNgay_ct01.CellTemplate.RowIndex - 1, cellDenNgay_ct01.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cellSoThue.CellTemplate.RowIndex - 1, cellSoThue.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cellTenTo.CellTemplate.RowIndex - 1, cellTenTo.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cellTenNhom.CellTemplate.RowIndex - 1, cellTenNhom.CellTemplate.ColIndex - 1, false);
                    //giá trị
                    string c_ct01_tu = sView.Cells[cellTuNgay_ct01.CellTemplate.RowIndex - 1, cellTuNgay_ct01.CellTemplate.ColIndex - 1].Text.Trim();
                    string c_ct01_den = sView.Cells[cellDenNgay_ct01.CellTemplate.RowIndex - 1, cellDenNgay_ct01.CellTemplate.ColIndex - 1].Text.Trim();
                    // Parsed anew for each table; a period string not in dd/MM/yyyy form throws
                    // and leaves tab 2 uncoloured.
                    DateTime dtNgayTu = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtNgayDen = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtC_ct01_tu, dtC_ct01_den;
                    DateTime.TryParseExact(c_ct01_tu, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out dtC_ct01_tu);
                    DateTime.TryParseExact(c_ct01_den, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out dtC_ct01_den);

                    if (string.IsNullOrEmpty(c_ct01_tu))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellTuNgay_ct01.CellTemplate.RowIndex - 1, cellTuNgay_ct01.CellTemplate.ColIndex - 1, mess04, 0);
                        warning = 2;
                    }
                    if (string.IsNullOrEmpty(c_ct01_den))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellDenNgay_ct01.CellTemplate.RowIndex - 1, cellDenNgay_ct01.CellTemplate.ColIndex - 1, mess04, 0);
                        warning = 2;
                    }
                    if (!string.IsNullOrEmpty(c_ct01_tu))
                    {
                        if (dtC_ct01_tu > dtNgayDen || dtC_ct01_tu < dtNgayTu)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellTuNgay_ct01.CellTemplate.RowIndex - 1, cellTuNgay_ct01.CellTemplate.ColIndex - 1, mess02, 0);
                            warning = 2;

                        }
                    }
                    if (!string.IsNullOrEmpty(c_ct01_den))
                    {
                        if (dtC_ct01_den > dtNgayDen || dtC_ct01_den < dtNgayTu)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellDenNgay_ct01.CellTemplate.RowIndex - 1, cellDenNgay_ct01.CellTemplate.ColIndex - 1, mess03, 0);
                            warning = 2;

                        }
                    }

                    string c_ct02 = sView.Cells[cellSoThue.CellTemplate.RowIndex - 1, cellSoThue.CellTemplate.ColIndex - 1].Text.Trim();
                    string c_ct03_ten = sView.Cells[cellTenTo.CellTemplate.RowIndex - 1, cellTenTo.CellTemplate.ColIndex - 1].Text.Trim();
                    string c_ct04 = sView.Cells[cellTenNhom.CellTemplate.RowIndex - 1, cellTenNhom.CellTemplate.ColIndex - 1].Text.Trim();
                    if (string.IsNullOrEmpty(c_ct02))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellSoThue.CellTemplate.RowIndex - 1, cellSoThue.CellTemplate.ColIndex - 1, mess04, 0);
                        warning = 2;
                    }
                    if (string.IsNullOrEmpty(c_ct03_ten))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellTenTo.CellTemplate.RowIndex - 1, cellTenTo.CellTemplate.ColIndex - 1, mess04, 0);
                        warning = 2;
                    }
                    if (string.IsNullOrEmpty(c_ct04))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellTenNhom.CellTemplate.RowIndex - 1, cellTenNhom.CellTemplate.ColIndex - 1, mess04, 0);
                        warning = 2;
                    }
                    //Multi-row table
                    int startRow = table.Location.DataLocationTemplateRowStart;
                    // Rows are read from the template start row minus 1, one for each RowsValues
                    // entry, as on appendix 1.
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        string ngayCL = Convert.ToString(sView.Cells[startRow + i - 1, colThoiGian - 1].Text).Trim();
                        if (!string.IsNullOrEmpty(ngayCL))
                        {
                            // Same month handling as the first appendix: "01/" is put in front so
                            // "MM/yyyy" parses as the first day of the month. A badly formed value
                            // is flagged.
                            DateTime dtvalue;
                            bool parsed = DateTime.TryParseExact("01/" + ngayCL, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out dtvalue);
                            if (!parsed || dtvalue > dtC_ct01_den || dtvalue < dtC_ct01_tu)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colThoiGian - 1, mess01, 0);
                                warning = 2;
                            }
                        }
                    }
                }
                // Tab 2 belongs to appendix 2.
                if (warning == 2) sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (warning == 1) sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// For every table, finds the from/to header cells by path and writes the period start and
        /// end strings into them only when the cell's text is empty, so a date the user typed is
        /// kept. It has no catch of its own, so a missing header cell throws to the calling method.
        /// </summary>
        public void setCt01Default(SheetView sView, List<HTKKCMCTableInfo> tables, string pathCellTuNgay, string pathCellDenNgay, HTKKPeriodInfo PeriodInfo)
        {
            foreach (var table in tables)
            {
                HTKKCMCCellInfo cellTuNgay = table.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellTuNgay);
                HTKKCMCCellInfo cellDenNgay = table.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellDenNgay);
                // The value written is the raw period string, in the same dd/MM/yyyy form the
                // checks later parse.
                if (string.IsNullOrEmpty(sView.Cells[cellTuNgay.CellTemplate.RowIndex - 1, cellTuNgay.CellTemplate.ColIndex - 1].Text)) sView.Cells[cellTuNgay.CellTemplate.RowIndex - 1, cellTuNgay.CellTemplate.ColIndex - 1].Value = PeriodInfo.TuNgay;
                if (string.IsNullOrEmpty(sView.Cells[cellDenNgay.CellTemplate.RowIndex - 1, cellDenNgay.CellTemplate.ColIndex - 1].Text)) sView.Cells[cellDenNgay.CellTemplate.RowIndex - 1, cellDenNgay.CellTemplate.ColIndex - 1].Value = PeriodInfo.DenNgay;
            }
        }
        /// <summary>
        /// Re-applies the appendix 1 date defaults and reports whether the appendix exists.
        /// </summary>
        public Boolean UpdateFormula_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Returns false without touching the sheet when the first appendix does not exist.
                // Unlike AutoBindData_1, this passes the exception on after logging it.
                if (ToKhaiInfo.SheetInfos[1] == null) return false;

                SheetView sView = winFpSpread.Sheets[1];

                setCt01Default(sView, ToKhaiInfo.SheetInfos[1].Tables, pathCellTuNgay_PL01_1, pathCellDenNgay_PL01_1, PeriodInfo);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same as UpdateFormula_1 for appendix 2 on sheet index 2; it returns false when that
        /// appendix is absent and passes any exception on after logging it.
        /// </summary>
        public Boolean UpdateFormula_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (ToKhaiInfo.SheetInfos[2] == null) return false;

                SheetView sView = winFpSpread.Sheets[2];

                setCt01Default(sView, ToKhaiInfo.SheetInfos[2].Tables, pathCellTuNgay_PL01_2, pathCellDenNgay_PL01_2, PeriodInfo);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites the appendix 1 presence flag on sheet 0 from the info passed in, not from
        /// _toKhaiInfo, so the flag follows the caller's current state.
        /// </summary>
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cell_PL01_1_TK[1], cell_PL01_1_TK[0]].Value = ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Rewrites the appendix 1 flag from the saved _toKhaiInfo, so it reflects changes made to
        /// that same object since AutoBindData_0.
        /// </summary>
        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                // This uses the info saved by AutoBindData_0. If that was never called,
                // _toKhaiInfo is null and the resulting exception is only logged. actionType is
                // not read.
                winFpSpread.Sheets[0].Cells[cell_PL01_1_TK[1], cell_PL01_1_TK[0]].Value = _toKhaiInfo.SheetInfos[1] != null ? 1 : 0;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Rewrites the appendix 2 flag on sheet 0 from the info passed in; checkTKChinh reads this
        /// flag to decide whether to compare the totals.
        /// </summary>
        public void ClearData_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cell_PL01_2_TK[1], cell_PL01_2_TK[0]].Value = ToKhaiInfo.SheetInfos[2] != null ? 1 : 0;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Rewrites the appendix 2 flag in cell AE22 from the saved _toKhaiInfo.
        /// </summary>
        public void Refresh_2(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                // This uses the saved info from AutoBindData_0, like Refresh_1. actionType
                // is not read.
                winFpSpread.Sheets[0].Cells[cell_PL01_2_TK[1], cell_PL01_2_TK[0]].Value = _toKhaiInfo.SheetInfos[2] != null ? 1 : 0;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
