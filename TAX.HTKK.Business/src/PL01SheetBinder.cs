/*
 * Binds and validates a spreadsheet made of a main sheet (index 0) and two optional appendix
 * sheets (indexes 1 and 2), whose presence is read from ToKhaiInfo.SheetInfos[1] and [2]. The
 * bind, clear and refresh methods write a 0/1 presence flag for each appendix into two cells of
 * sheet 0, and fill empty from/to date cells on each appendix with the period bounds through
 * setCt01Default. isValidDuLieuTK runs three checks in a fixed order. They highlight offending
 * cells yellow or pink and colour each sheet's tab by the worst level found. The main-sheet check
 * compares two totals on sheet 0 with column sums taken from both appendices and reads back the
 * presence flags. The appendix checks test required header cells, the date range against the
 * period, and each data row's month. The only state kept between calls is _toKhaiInfo, set by
 * AutoBindData_0 and read by Refresh_1 and Refresh_2, so AutoBindData_0 must run before either
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Each method addresses sheets by fixed index (0 main, 1 and 2 appendices), so the workbook
    /// layout must keep that order for the flags, defaults, sums and tab colours to land on the
    /// right sheet.
    /// </summary>
    public class PL01SheetBinder
    {

        #region Param

        /// <summary>
        /// Path of the header static cell holding the from-date on appendix 1; it is matched
        /// against StaticCells[].Path, and a table without it makes FirstOrDefault return null and
        /// the later access throw.
        /// </summary>
        private string pathCellTuNgay_PL01_1 = "ct01_tu";
        /// <summary>
        /// Path of the header static cell holding the to-date on appendix 1; used both when filling
        /// defaults and when validating.
        /// </summary>
        private string pathCellDenNgay_PL01_1 = "ct01_den";

        /// <summary>
        /// Both appendices use the same header paths, so the two sets of fields hold equal strings;
        /// changing one set affects only the methods that read it.
        /// </summary>
        private string pathCellTuNgay_PL01_2 = "ct01_tu";
        private string pathCellDenNgay_PL01_2 = "ct01_den";

        /// <summary>
        /// Cell id on sheet 0 that stores the appendix 1 presence flag; index [1] is used as the
        /// row and index [0] as the column everywhere in this class.
        /// </summary>
        private int[] cell_PL01_1_TK = GeneralFunctions.ArrayCellId("AD_22");
        /// <summary>
        /// Cell id on sheet 0 that stores the appendix 2 presence flag, with the same [row = 1,
        /// column = 0] convention.
        /// </summary>
        private int[] cell_PL01_2_TK = GeneralFunctions.ArrayCellId("AE_22");

        /// <summary>
        /// Stays null until AutoBindData_0 runs; a Refresh call before that throws a
        /// NullReferenceException, which its catch logs, leaving the flag cell unchanged.
        /// </summary>
        private HTKKCMCToKhaiInfo _toKhaiInfo = null;

        #endregion

        /// <summary>
        /// Sau khi import từ file xml
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // The try block is empty, so this method currently changes nothing after an XML
            // import; only the log-and-rethrow path in the catch would ever run.
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes both presence flags on sheet 0 and keeps ToKhaiInfo for the later Refresh calls;
        /// the parameters TTinChung and PeriodInfo are not read here.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Stored before the flags are written, so even if a flag write throws,
                // Refresh_1/Refresh_2 still have the declaration info to work from.
                _toKhaiInfo = ToKhaiInfo;
                // Flag is 1 when appendix 1 info exists and 0 otherwise; checkTKChinh reads this
                // cell back with Convert.ToInt32 to decide whether its total checks apply.
                winFpSpread.Sheets[0].Cells[cell_PL01_1_TK[1], cell_PL01_1_TK[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                // Same rule for appendix 2, written to the second flag cell.
                winFpSpread.Sheets[0].Cells[cell_PL01_2_TK[1], cell_PL01_2_TK[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed bind leaves whatever flag values were
                // already written.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills default dates on sheet 1 for every table of appendix 1; nothing happens when that
        /// appendix is absent.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var bo_sung = ToKhaiInfo.SheetInfos[1];
                // Returning here leaves sheet 1 untouched, so no defaults are written to an
                // appendix the declaration does not include.
                if (bo_sung == null) return;
                var sView = winFpSpread.Sheets[1];
                // setCt01Default has no catch of its own; a table lacking either date cell throws
                // there and is logged by the catch below, stopping at that table.
                setCt01Default(sView, bo_sung.Tables, pathCellTuNgay_PL01_1, pathCellDenNgay_PL01_1, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same as AutoBindData_1 but for appendix 2 on sheet 2, reading SheetInfos[2] and the
        /// appendix 2 date paths.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var bo_sung = ToKhaiInfo.SheetInfos[2];
                if (bo_sung == null) return;
                var sView = winFpSpread.Sheets[2];
                setCt01Default(sView, bo_sung.Tables, pathCellTuNgay_PL01_2, pathCellDenNgay_PL01_2, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cell-change hook for sheet 0; the try block is empty, so edits on this sheet trigger no
        /// recalculation here.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Cell-change hook for sheet 1; no work is done and iRow/iCol are not read.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cell-change hook for sheet 2; no work is done and iRow/iCol are not read.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Kiểm tra tính hợp lý
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs first, so its sums read the appendix sheets before their own checks
            // re-highlight them; each check catches and logs its own exceptions, so a failure in
            // one does not stop the next.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // levelWarning is only read, with key 1 for this sheet; a missing key seeds level 0
            // because TryGetValue sets the out value to default.
            checkPhuLuc_01_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPhuLuc_01_2(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // The result is always true; problems surface only as cell highlights, messages and
            // tab colours, so callers cannot branch on this return value.
            return true;
        }

        /// <summary>
        /// Checks the two totals on sheet 0 against appendix column sums and colours tab 0; level
        /// starts from levelWarning[0], and this method can only raise it to 1.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(0, out level);

                // Messages attached to the highlighted total cells; they are read from cells E35
                // and E36 of sheet 0.
                var str_E_35 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));
                var str_E_36 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));
                // The variables named E_86 and E_87 hold the ids of cells L86 and L87, which are
                // the totals actually compared and highlighted.
                var E_86 = GeneralFunctions.ArrayCellId("L_86");
                var E_87 = GeneralFunctions.ArrayCellId("L_87");

                // Column indexes passed straight to CalculateSumByGroup, unlike the appendix
                // checks, which subtract 1 from their column index before using it as a cell
                // column.
                var O = HTKKFile.ColumnLettersToIndex("O");
                var R = HTKKFile.ColumnLettersToIndex("R");
                var S = HTKKFile.ColumnLettersToIndex("S");
                var V = HTKKFile.ColumnLettersToIndex("V");

                // Either appendix may be null; its sums then stay 0 and contribute nothing to the
                // comparisons below.
                var bo_sung = ToKhaiInfo.SheetInfos[1];
                var chia_tach = ToKhaiInfo.SheetInfos[2];

                //Xóa màu nền vàng khi validate
                HTKKFile.RemoveValidate(sView, E_86[1], E_86[0], false);
                // Old highlights are cleared before the checks run, so a total that now matches
                // loses its yellow from an earlier run.
                HTKKFile.RemoveValidate(sView, E_87[1], E_87[0], false);
                //Check Chỉ tiêu 35, 36
                double E_35_0 = 0;
                double E_35_1 = 0;
                if (bo_sung != null)
                {
                    // Sum of column O over appendix 1's tables on sheet 1; this feeds the check on
                    // L87, not L86.
                    E_35_0 = GeneralFunctions.CalculateSumByGroup(sView.FpSpread.Sheets[1], bo_sung.Tables, O);
                    E_35_1 = GeneralFunctions.CalculateSumByGroup(sView.FpSpread.Sheets[1], bo_sung.Tables, R);
                }
                double E_36_0 = 0;
                double E_36_1 = 0;
                if (chia_tach != null)
                {
                    // Sums of columns S and V over appendix 2's tables on sheet 2.
                    E_36_0 = GeneralFunctions.CalculateSumByGroup(sView.FpSpread.Sheets[2], chia_tach.Tables, S);
                    E_36_1 = GeneralFunctions.CalculateSumByGroup(sView.FpSpread.Sheets[2], chia_tach.Tables, V);
                }
                double value35 = Convert.ToDouble(sView.Cells[E_86[1], E_86[0]].Value);
                double value36 = Convert.ToDouble(sView.Cells[E_87[1], E_87[0]].Value);

                // Presence flags written by AutoBindData_0, ClearData and Refresh; with both at 0
                // the totals are not checked at all.
                int n_ca1 = Convert.ToInt32(sView.Cells[cell_PL01_1_TK[1], cell_PL01_1_TK[0]].Value);
                int n_ca2 = Convert.ToInt32(sView.Cells[cell_PL01_2_TK[1], cell_PL01_2_TK[0]].Value);

                // L86 must equal sum R (sheet 1) plus sum V (sheet 2). Example: R totals 100 and V
                // totals 50, so L86 must be exactly 150; 149.99 is flagged because the doubles are
                // compared exactly.
                if ((n_ca1 == 1 || n_ca2 == 1) && value35 != (E_35_1 + E_36_1))
                {
                    //Set màu nền khi validate Chỉ tiêu 35
                    HTKKFile.SetNodeBackGroundYellow(sView, E_86[1], E_86[0], str_E_35);
                    level = 1;
                }
                // L87 must equal sum O (sheet 1) plus sum S (sheet 2), the same exact comparison.
                if ((n_ca1 == 1 || n_ca2 == 1) && value36 != (E_35_0 + E_36_0))
                {
                    //Set màu nền khi validate Chỉ tiêu 36
                    HTKKFile.SetNodeBackGroundYellow(sView, E_87[1], E_87[0], str_E_36);
                    level = 1;
                }
                // Level 2 can reach this branch only when levelWarning[0] was already 2, since
                // this method sets at most 1; a seeded 2 keeps the tab pink even when both totals
                // match.
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates appendix 1 on sheet 1 table by table and colours tab 1; level starts from
        /// levelWarning[1], and any failure here sets it to 2 (pink).
        /// </summary>
        private void checkPhuLuc_01_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(1, out level);

                var bo_sung = ToKhaiInfo.SheetInfos[1];

                // Returning early skips the tab colouring too, so tab 1 keeps whatever colour it
                // had before.
                if (bo_sung == null) return;

                // Messages attached to pink cells: E34 for a bad row month, E37 for a bad
                // from-date, E38 for a bad to-date, E39 for a required field left empty.
                string str_E_34 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                string str_E_37 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37"));
                string str_E_38 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string str_E_39 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39"));

                // Index of column C; data-row month text is read from column C - 1, which matches
                // the 1-based convention of the header cell templates.
                var C1 = HTKKFile.ColumnLettersToIndex("C");

                foreach (var node in bo_sung.Tables)
                {
                    //Làm mới tô nền
                    var cell01_1_17 = node.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellTuNgay_PL01_1);
                    // The from/to, ct02, ct03_ten and ct04 header cells must all exist in every
                    // table; a missing one is null, and the RemoveValidate calls below throw and
                    // end the whole check.
                    var cell01_2_17 = node.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellDenNgay_PL01_1);
                    var cell02_1_17 = node.Header.StaticCells.FirstOrDefault(x => x.Path == "ct02");
                    var cell03_1_17 = node.Header.StaticCells.FirstOrDefault(x => x.Path == "ct03_ten");
                    var cell04_1_17 = node.Header.StaticCells.FirstOrDefault(x => x.Path == "ct04");

                    // Template indexes are 1-based, hence the -1 on row and column in every cell
                    // access of this method.
                    HTKKFile.RemoveValidate(sView, cell01_1_17.CellTemplate.RowIndex - 1, cell01_1_17.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cell01_2_17.CellTemplate.RowIndex - 1, cell01_2_17.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cell02_1_17.CellTemplate.RowIndex - 1, cell02_1_17.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cell03_1_17.CellTemplate.RowIndex - 1, cell03_1_17.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cell04_1_17.CellTemplate.RowIndex - 1, cell04_1_17.CellTemplate.ColIndex - 1, false);


                    var strcell01_1_17 = sView.Cells[cell01_1_17.CellTemplate.RowIndex - 1, cell01_1_17.CellTemplate.ColIndex - 1].Text.Trim();
                    var strcell01_2_17 = sView.Cells[cell01_2_17.CellTemplate.RowIndex - 1, cell01_2_17.CellTemplate.ColIndex - 1].Text.Trim();
                    // The period bounds must be dd/MM/yyyy. A FormatException here ends the check
                    // in the catch, leaving highlights partly applied and the tab colour unchanged.
                    var s_tuNgay_ht = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    var s_denNgay_ht = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    // An empty or malformed date becomes DateTime.MinValue, so a malformed one fails
                    // the period test below. An empty or malformed to-date then makes any filled
                    // from-date fail the "from after to" test. It also makes every filled row date
                    // fail the range test below.
                    DateTime s_tuNgay, s_denNgay;
                    DateTime.TryParseExact(strcell01_1_17, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out s_tuNgay);
                    DateTime.TryParseExact(strcell01_2_17, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out s_denNgay);

                    // An empty from-date gets only the E39 highlight; its range test below is
                    // skipped because that test needs a filled cell.
                    if (string.IsNullOrEmpty(strcell01_1_17))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell01_1_17.CellTemplate.RowIndex - 1, cell01_1_17.CellTemplate.ColIndex - 1, str_E_39);
                        level = 2;
                    }
                    if (string.IsNullOrEmpty(strcell01_2_17))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell01_2_17.CellTemplate.RowIndex - 1, cell01_2_17.CellTemplate.ColIndex - 1, str_E_39);
                        level = 2;
                    }

                    if (!string.IsNullOrEmpty(strcell01_1_17))
                    {
                        // Example for period 01/01/2024–31/03/2024: a from-date of 01/02/2024 with
                        // a to-date of 31/01/2024 is after the to-date and is flagged E37, as is a
                        // from-date of 15/12/2023, which falls before the period start.
                        if (s_tuNgay > s_denNgay || s_tuNgay < s_tuNgay_ht)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell01_1_17.CellTemplate.RowIndex - 1, cell01_1_17.CellTemplate.ColIndex - 1, str_E_37);
                            level = 2;
                        }
                    }
                    if (!string.IsNullOrEmpty(strcell01_2_17))
                    {
                        // Same period: a to-date of 30/04/2024 is after the period end and
                        // 31/12/2023 is before the period start, so both get E38; a to-date that
                        // fails either test is still used as the upper bound for the row months
                        // below.
                        if (s_denNgay > s_denNgay_ht || s_denNgay < s_tuNgay_ht)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell01_2_17.CellTemplate.RowIndex - 1, cell01_2_17.CellTemplate.ColIndex - 1, str_E_38);
                            level = 2;
                        }
                    }

                    // Columns ct02, ct03_ten and ct04 are required; whitespace alone counts as
                    // empty because of Trim.
                    var strcell02_1_17 = sView.Cells[cell02_1_17.CellTemplate.RowIndex - 1, cell02_1_17.CellTemplate.ColIndex - 1].Text.Trim();
                    var strcell03_1_17 = sView.Cells[cell03_1_17.CellTemplate.RowIndex - 1, cell03_1_17.CellTemplate.ColIndex - 1].Text.Trim();
                    var strcell04_1_17 = sView.Cells[cell04_1_17.CellTemplate.RowIndex - 1, cell04_1_17.CellTemplate.ColIndex - 1].Text.Trim();
                    if (string.IsNullOrEmpty(strcell02_1_17))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell02_1_17.CellTemplate.RowIndex - 1, cell02_1_17.CellTemplate.ColIndex - 1, str_E_39);
                        level = 2;
                    }
                    if (string.IsNullOrEmpty(strcell03_1_17))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell03_1_17.CellTemplate.RowIndex - 1, cell03_1_17.CellTemplate.ColIndex - 1, str_E_39);
                        level = 2;
                    }
                    if (string.IsNullOrEmpty(strcell04_1_17))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell04_1_17.CellTemplate.RowIndex - 1, cell04_1_17.CellTemplate.ColIndex - 1, str_E_39);
                        level = 2;
                    }
                    // Data rows start at the table's template start row, and one row per entry of
                    // RowsValues is checked, so rows the sheet shows beyond that count are not
                    // examined.
                    int tblStartRow = node.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < node.RowsValues.Count; i++)
                    {
                        // tblStartRow is 1-based as well, so row i of the table is sheet row
                        // tblStartRow + i - 1.
                        var strDate = sView.Cells[tblStartRow + i - 1, C1 - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(strDate))
                        {
                            // Column C holds month/year text. Prefixing "01/" parses it as the
                            // first day of that month: "03/2024" becomes 01/03/2024. A from-date
                            // of 15/03/2024 therefore flags "03/2024" as out of range. An empty
                            // month cell is skipped, and a malformed one is flagged.
                            DateTime sDate;
                            // An empty from-date leaves s_tuNgay at DateTime.MinValue, so no row
                            // month can fall below it and only the upper bound and parse failures
                            // are caught.
                            if (!DateTime.TryParseExact("01/" + strDate, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out sDate) || sDate > s_denNgay || sDate < s_tuNgay)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, tblStartRow + i - 1, C1 - 1, str_E_34);
                                level = 2;
                            }
                        }
                    }
                }
                // Tab 1's colour reflects the worst level across all tables together with the
                // seeded value; pink wins over yellow.
                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates appendix 2 on sheet 2 with the same rules and messages as checkPhuLuc_01_1,
        /// seeding from levelWarning[2] and colouring tab 2.
        /// </summary>
        private void checkPhuLuc_01_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(2, out level);
                var phucLuc = ToKhaiInfo.SheetInfos[2];
                // When appendix 2 is absent, the method returns before colouring, so tab 2 keeps
                // its previous colour.
                if (phucLuc == null) return;
                // Row months are read from column C on this sheet too, at index C2 - 1.
                var C2 = HTKKFile.ColumnLettersToIndex("C");

                string str_E_34 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                string str_E_37 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37"));
                string str_E_38 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string str_E_39 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39"));

                foreach (var node in phucLuc.Tables)
                {
                    //Làm mới tô nền
                    var cell01_1_17 = node.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellTuNgay_PL01_2);
                    var cell01_2_17 = node.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellDenNgay_PL01_2);
                    var cell02_1_17 = node.Header.StaticCells.FirstOrDefault(x => x.Path == "ct02");
                    var cell03_1_17 = node.Header.StaticCells.FirstOrDefault(x => x.Path == "ct03_ten");
                    var cell04_1_17 = node.Header.StaticCells.FirstOrDefault(x => x.Path == "ct04");

                    HTKKFile.RemoveValidate(sView, cell01_1_17.CellTemplate.RowIndex - 1, cell01_1_17.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cell01_2_17.CellTemplate.RowIndex - 1, cell01_2_17.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cell02_1_17.CellTemplate.RowIndex - 1, cell02_1_17.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cell03_1_17.CellTemplate.RowIndex - 1, cell03_1_17.CellTemplate.ColIndex - 1, false);
                    HTKKFile.RemoveValidate(sView, cell04_1_17.CellTemplate.RowIndex - 1, cell04_1_17.CellTemplate.ColIndex - 1, false);


                    var strcell01_1_17 = sView.Cells[cell01_1_17.CellTemplate.RowIndex - 1, cell01_1_17.CellTemplate.ColIndex - 1].Text.Trim();
                    var strcell01_2_17 = sView.Cells[cell01_2_17.CellTemplate.RowIndex - 1, cell01_2_17.CellTemplate.ColIndex - 1].Text.Trim();
                    // The period bounds are parsed inside the loop, once per table; a format error
                    // ends the method in the catch, leaving highlights partly applied and tab 2
                    // uncoloured.
                    var s_tuNgay_ht = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    var s_denNgay_ht = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    // Empty or malformed dates become DateTime.MinValue, so a malformed one fails
                    // its period test, and with such a to-date every filled from-date and row date
                    // fails its range test.
                    DateTime s_tuNgay, s_denNgay;
                    DateTime.TryParseExact(strcell01_1_17, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out s_tuNgay);
                    DateTime.TryParseExact(strcell01_2_17, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out s_denNgay);

                    if (string.IsNullOrEmpty(strcell01_1_17))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell01_1_17.CellTemplate.RowIndex - 1, cell01_1_17.CellTemplate.ColIndex - 1, str_E_39);
                        level = 2;
                    }
                    if (string.IsNullOrEmpty(strcell01_2_17))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell01_2_17.CellTemplate.RowIndex - 1, cell01_2_17.CellTemplate.ColIndex - 1, str_E_39);
                        level = 2;
                    }

                    if (!string.IsNullOrEmpty(strcell01_1_17))
                    {
                        // From-date fails when it is later than the to-date or earlier than the
                        // period start (E37).
                        if (s_tuNgay > s_denNgay || s_tuNgay < s_tuNgay_ht)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell01_1_17.CellTemplate.RowIndex - 1, cell01_1_17.CellTemplate.ColIndex - 1, str_E_37);
                            level = 2;
                        }
                    }
                    if (!string.IsNullOrEmpty(strcell01_2_17))
                    {
                        // To-date fails when it is later than the period end or earlier than the
                        // period start (E38).
                        if (s_denNgay > s_denNgay_ht || s_denNgay < s_tuNgay_ht)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell01_2_17.CellTemplate.RowIndex - 1, cell01_2_17.CellTemplate.ColIndex - 1, str_E_38);
                            level = 2;
                        }
                    }

                    var strcell02_1_17 = sView.Cells[cell02_1_17.CellTemplate.RowIndex - 1, cell02_1_17.CellTemplate.ColIndex - 1].Text.Trim();
                    var strcell03_1_17 = sView.Cells[cell03_1_17.CellTemplate.RowIndex - 1, cell03_1_17.CellTemplate.ColIndex - 1].Text.Trim();
                    var strcell04_1_17 = sView.Cells[cell04_1_17.CellTemplate.RowIndex - 1, cell04_1_17.CellTemplate.ColIndex - 1].Text.Trim();
                    // Required-field checks for ct02, ct03_ten and ct04, each flagged with E39.
                    if (string.IsNullOrEmpty(strcell02_1_17))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell02_1_17.CellTemplate.RowIndex - 1, cell02_1_17.CellTemplate.ColIndex - 1, str_E_39);
                        level = 2;
                    }
                    if (string.IsNullOrEmpty(strcell03_1_17))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell03_1_17.CellTemplate.RowIndex - 1, cell03_1_17.CellTemplate.ColIndex - 1, str_E_39);
                        level = 2;
                    }
                    if (string.IsNullOrEmpty(strcell04_1_17))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell04_1_17.CellTemplate.RowIndex - 1, cell04_1_17.CellTemplate.ColIndex - 1, str_E_39);
                        level = 2;
                    }

                    int tblStartRow = node.Location.DataLocationTemplateRowStart;
                    // One check per RowsValues entry, starting at the table's template start row
                    // converted to 0-based.
                    for (int i = 0; i < node.RowsValues.Count; i++)
                    {
                        var strDate = sView.Cells[tblStartRow + i - 1, C2 - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(strDate))
                        {
                            // "01/" makes the month/year text parse as the first of that month
                            // before the range comparison; text that does not parse is flagged.
                            DateTime sDate;
                            if (!DateTime.TryParseExact("01/" + strDate, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out sDate) || sDate > s_denNgay || sDate < s_tuNgay)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, tblStartRow + i - 1, C2 - 1, str_E_34);
                                level = 2;
                            }
                        }
                    }
                }

                // Worst level wins: 2 gives pink, 1 gives yellow, otherwise white.
                if (level == 2)
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills each table's from/to cells with PeriodInfo.TuNgay and DenNgay only when the cell
        /// text is empty, so dates the user typed are never overwritten. There is no catch here, so
        /// a table lacking either path throws a NullReferenceException to the caller, and tables
        /// after it are left unfilled.
        /// </summary>
        public void setCt01Default(SheetView sView, List<HTKKCMCTableInfo> tables, string pathCellTuNgay, string pathCellDenNgay, HTKKPeriodInfo PeriodInfo)
        {
            foreach (var node in tables)
            {
                var cell01 = node.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellTuNgay);
                var cell02 = node.Header.StaticCells.FirstOrDefault(x => x.Path == pathCellDenNgay);
                // Emptiness is judged on Text without Trim, so a cell holding only spaces is
                // treated as filled and keeps that content.
                if (string.IsNullOrEmpty(sView.Cells[cell01.CellTemplate.RowIndex - 1, cell01.CellTemplate.ColIndex - 1].Text))
                    sView.Cells[cell01.CellTemplate.RowIndex - 1, cell01.CellTemplate.ColIndex - 1].Value = PeriodInfo.TuNgay;
                if (string.IsNullOrEmpty(sView.Cells[cell02.CellTemplate.RowIndex - 1, cell02.CellTemplate.ColIndex - 1].Text))
                    sView.Cells[cell02.CellTemplate.RowIndex - 1, cell02.CellTemplate.ColIndex - 1].Value = PeriodInfo.DenNgay;
            }
        }

        /// <summary>
        /// Tính toán lại công thức bằng code c#
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The only recalculation done here is filling the default dates; false means appendix
            // 1 is absent and nothing was written.
            try
            {
                var bo_sung = ToKhaiInfo.SheetInfos[1];
                if (bo_sung == null) return false;
                var sView = winFpSpread.Sheets[1];
                setCt01Default(sView, bo_sung.Tables, pathCellTuNgay_PL01_1, pathCellDenNgay_PL01_1, PeriodInfo);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Unlike AutoBindData_1, errors are logged and then rethrown, so the caller sees a
                // failure from setCt01Default.
                throw ex;
            }
        }

        /// <summary>
        /// Tính toán lại công thức bằng code c#
        /// </summary>
        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Same as UpdateFormula_1 for appendix 2 on sheet 2, returning false when
            // SheetInfos[2] is null.
            try
            {
                var chia_tach = ToKhaiInfo.SheetInfos[2];
                if (chia_tach == null) return false;
                var sView = winFpSpread.Sheets[2];
                setCt01Default(sView, chia_tach.Tables, pathCellTuNgay_PL01_2, pathCellDenNgay_PL01_2, PeriodInfo);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Recomputes the appendix 1 flag from the ToKhaiInfo passed in, not from the stored
        /// _toKhaiInfo, so it reflects the caller's current view of the declaration.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Writes 0 when appendix 1 info has been removed, which turns off the total checks
                // in checkTKChinh unless appendix 2's flag is still 1.
                winFpSpread.Sheets[0].Cells[cell_PL01_1_TK[1], cell_PL01_1_TK[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// actionType is not read; the flag is recomputed from the ToKhaiInfo stored by
        /// AutoBindData_0.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Depends on _toKhaiInfo still pointing at the live declaration info; changes to
                // SheetInfos made through that same object are picked up here.
                winFpSpread.Sheets[0].Cells[cell_PL01_1_TK[1], cell_PL01_1_TK[0]].Value = _toKhaiInfo.SheetInfos[1] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the appendix 2 flag from the ToKhaiInfo passed in.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cell_PL01_2_TK[1], cell_PL01_2_TK[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same as Refresh_1 for the appendix 2 flag; actionType is not read.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Uses the info stored by AutoBindData_0; before that call the null field throws,
                // and the exception is only logged.
                winFpSpread.Sheets[0].Cells[cell_PL01_2_TK[1], cell_PL01_2_TK[0]].Value = _toKhaiInfo.SheetInfos[2] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
