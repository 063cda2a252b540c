/*
 * Fills, recalculates and checks two sheets of a settlement declaration shown in a FarPoint Spread
 * control. On sheet 0 it writes the period's settlement name and code when binding, keeps column J
 * of the last table locked, keeps two payment checkboxes mutually exclusive and derives a province
 * from an authority code. Sheet 1 holds rows with a From month and a To month, and
 * TinhCot16VaCot17TuPL_02_1 writes a month count and two in-period flags for them when binding,
 * when columns E, O or Q are edited and when formulas are updated. isValidDuLieuTK marks tax codes
 * on sheet 1 and colours both tabs by warning level. Every method except isValidDuLieuTK catches
 * and logs its own exceptions, so a failure stops only the rest of that method.
 */
namespace TAX.HTKK.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using FarPoint.Win.Spread;
    using Newtonsoft.Json;
    using TAX.HTKK.Utilities;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;
    using xls = System.Data.OleDb;

    /// <summary>
    /// The only state is the cell-position fields set at construction, so one instance can serve
    /// repeated binds and edits, while the spreadsheet and the ToKhaiInfo passed to each call carry
    /// all the data.
    /// </summary>
    public class PersonalIncomeTaxSettlementSheet
    {
        /// <summary>
        /// Binds sheet 0: the name and code cells are written only when the period has a settlement
        /// code, so an empty code leaves the template's values, and column J is locked in either
        /// case. TTinChung, HeaderInfo and DicSheet are not read.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    // ArrayCellId pairs are indexed as [column, row], so index 1 picks the row and
                    // index 0 the column, both 0-based.
                    sView.Cells[cellTenQuyetToan[1], cellTenQuyetToan[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaQuyetToan[1], cellMaQuyetToan[0]].Value = PeriodInfo.MaQuyetToan;
                }
                this.LuonKhoaCot5(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // The month count and the row flags live on sheet 1, not on the sheet passed to
                // AutoBindData_0.
                SheetView sView = winFpSpread.Sheets[1];
                // The period's month span is counted inclusive of both ends and goes into W_17 on
                // sheet 1, and an empty From or To gives 0.
                int soThangLech = this.TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);
                sView.Cells[cellChenhLechSoThang[1], cellChenhLechSoThang[0]].Value = soThangLech;
                // Passing -1 recomputes every data row of sheet 1's first table, so the flags
                // match the current period after binding.
                this.TinhCot16VaCot17TuPL_02_1(winFpSpread, ToKhaiInfo, PeriodInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on sheet 0, where iRow and iCol are 1-based, which is why each stored
        /// 0-based position is compared with +1.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                // The transfer and cash checkboxes exclude each other: checking one clears the
                // other and re-runs the lock pass, while unchecking changes nothing else.
                if (iRow == cellChuyenKhoan[1] + 1 && iCol == cellChuyenKhoan[0] + 1)
                {
                    // Convert.ToBoolean on an empty (null) cell gives false, so a blank checkbox
                    // counts as unchecked.
                    if (Convert.ToBoolean(sView.Cells[cellChuyenKhoan[1], cellChuyenKhoan[0]].Value))
                    {
                        sView.Cells[cellTienMat[1], cellTienMat[0]].Value = false;                        

                        GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                    }
                }
                if (iRow == cellTienMat[1] + 1 && iCol == cellTienMat[0] + 1)
                {
                    if (Convert.ToBoolean(sView.Cells[cellTienMat[1], cellTienMat[0]].Value))
                    {
                        sView.Cells[cellChuyenKhoan[1], cellChuyenKhoan[0]].Value = false;

                        GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                    }
                }
                if (iCol == cell44[0] + 1)
                {
                    if (Convert.ToDouble(sView.Cells[cell44[1], cell44[0]].Value) == 0)
                    {
                        sView.Cells[cell46[1], cell46[0]].Value = 0;
                        sView.Cells[cell47[1], cell47[0]].Value = 0;
                    }
                }

                // Rows 126 and 127 and the range 109–116 drive the lock state, and LuonKhoaCot5
                // runs after checkLockUnLockCells so column J ends locked whatever the general
                // pass set.
                if (iRow == cell46[1] + 1 || iRow == cell47[1] + 1 ||
                    (iRow >= cell34[1] + 1 &&
                    iRow <= cell41[1] + 1))
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                    LuonKhoaCot5(sView, ToKhaiInfo);
                }

                // DetectIndexOfTable returns a negative index outside any table, so the copy from
                // column M into the locked column J happens only on table rows.
                int tableIndex = GeneralFunctions.DetectIndexOfTable(Sheet, (int)iRow);
                if (iCol == col7 && tableIndex >= 0) sView.Cells[(int)iRow - 1, col5 - 1].Value = sView.Cells[(int)iRow - 1, col7 - 1].Value;
                // An edit in column O reads the authority code from column AC of the same row, not
                // the text in O, and derives the province name into Q and its code into AE.
                if (iCol == col8_1)
                {
                    string maCQTCapCuc = sView.Cells[(int)iRow - 1, col8_1Ma - 1].Text.Trim();
                    this.ThayDoiTinhTheoCQT(maCQTCapCuc, sView, (int)iRow, col9, col9Ma);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles edits on sheet 1: a change in column E, O or Q recomputes only the edited row.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[1];
                SheetView sView = winFpSpread.Sheets[1];

                // ColumnLettersToIndex gives 1-based column numbers, which match iCol without
                // adjustment.
                int ColuTuThang = HTKKFile.ColumnLettersToIndex("E");
                int ColuDenThang = HTKKFile.ColumnLettersToIndex("O");
                int ColuLoaiDenThang = HTKKFile.ColumnLettersToIndex("Q");

                if (iCol == ColuTuThang || iCol == ColuDenThang || iCol == ColuLoaiDenThang)
                {
                    this.TinhCot16VaCot17TuPL_02_1(winFpSpread, ToKhaiInfo, PeriodInfo, (int)iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the sheet 0 check and then the sheet 1 check and always returns true, so any
        /// problems appear only as pink cells and tab colours.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            this.checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            this.checkPL2_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // TryGetValue leaves level at 0 when the key is missing, which makes the tab
                // white, while 2 gives pink and 1 gives yellow. Sheet 0 gets no row checks.
                levelWarning.TryGetValue(0, out level);
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL2_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // Starts from the caller's level for sheet 1, and the checks below can only raise
                // it to 2, so the tab turns yellow only when the caller passed 1 and no row
                // failed.
                levelWarning.TryGetValue(1, out level);
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[1];

                // A missing sheet returns before the tab colour is touched.
                if (Sheet == null) return;

                int ColMST = HTKKFile.ColumnLettersToIndex("E");
                HTKKCMCTableInfo Table = Sheet.Tables[0];

                string mst15 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                string mst24 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string msgMstTrung49 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));

                // i walks the 1-based sheet row from the table's template start while ii counts
                // data rows, so the loop covers exactly RowsValues.Count rows.
                for (int i = Table.Location.DataLocationTemplateRowStart, ii = 0; ii < Table.RowsValues.Count; i++, ii++)
                {
                    // Earlier marks on the tax-code cell are cleared first, so a corrected value
                    // loses its pink mark on the next check.
                    HTKKFile.RemoveValidate(sView, i - 1, ColMST - 1, false);
                    string masothue = sView.Cells[i - 1, ColMST - 1].Text.Trim();

                    #region so sánh xem có trùng hay không
                    if (!string.IsNullOrEmpty(masothue))
                    {
                        // A match count above one is treated as a duplicate, which marks the cell
                        // with message E_49 and sets level 2.
                        List<int> listIRow = GeneralFunctions.GetRowIndexInSViewByCompare(sView, Table, ColMST, masothue);
                        if (listIRow.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, i - 1, ColMST - 1, msgMstTrung49, 0);
                            level = 2;
                        }
                    }
                    #endregion

                    #region so sánh xem masothueituc có đúng theo mod
                    // The checksum test runs only on non-empty codes, so a blank tax-code cell
                    // gets neither mark.
                    if (!string.IsNullOrEmpty(masothue) && !ValidateBase.CheckMaSoThue(masothue))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, i - 1, ColMST - 1, mst15, 0);
                        level = 2;
                    }
                    #endregion
                }
                #region Set màu nút tab
                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Re-indexes both sheets against their sheet info after an XML import, sheet 0 first, and
        /// a failure on sheet 0 skips sheet 1.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
                GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills a province name column and its code column from an authority code, for a 1-based
        /// row and 1-based column numbers.
        /// </summary>
        public void ThayDoiTinhTheoCQT(string maCQTCapCuc, SheetView sView, int row, int colTenTinh, int colMaTinh)
        {
            try
            {
                // The code 82500 only unlocks the name cell for manual entry and keeps the
                // existing name and code values.
                if (maCQTCapCuc == "82500")
                {
                    sView.Cells[row - 1, colTenTinh - 1].Locked = false;
                    return;
                }
                // An empty code changes nothing.
                if (string.IsNullOrEmpty(maCQTCapCuc)) return;
                sView.Cells[row - 1, colTenTinh - 1].Value = "";
                sView.Cells[row - 1, colTenTinh - 1].Locked = false;
                sView.Cells[row - 1, colMaTinh - 1].Value = "";
                // The province code is the first three characters when dicTinhTP has them as a
                // value and is empty otherwise, so 12345 gives 123 if that value is present. A
                // code shorter than three characters makes Substring throw, and the catch leaves
                // both cells cleared and the name cell unlocked.
                string maTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsValue(maCQTCapCuc.Substring(0, 3)) ? maCQTCapCuc.Substring(0, 3) : "";
                // This test is always true here, because empty codes returned above.
                if (!string.IsNullOrEmpty(maCQTCapCuc))
                {

                    // With no match, FirstOrDefault yields a default pair whose Key is null, so
                    // the name cell gets null, the code cell gets an empty string and the name
                    // cell is still locked.
                    var item = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinh);
                    sView.Cells[row - 1, colTenTinh - 1].Value = item.Key;
                    sView.Cells[row - 1, colMaTinh - 1].Value = maTinh;
                    sView.Cells[row - 1, colTenTinh - 1].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Locks column J for each data row of sheet 0's last table, counting rows from the
        /// template start row, and rows beyond RowsValues.Count keep their lock state.
        /// </summary>
        public void LuonKhoaCot5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCTableInfo Table = ToKhaiInfo.SheetInfos[0].Tables[ToKhaiInfo.SheetInfos[0].Tables.Count - 1];
                int Colu16 = HTKKFile.ColumnLettersToIndex("J");
                int row = Table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < Table.RowsValues.Count; i++)
                {
                    sView.Cells[row + i - 1, Colu16 - 1].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Counts months inclusively between two MM/yyyy strings, and the locals are named the
        /// reverse of what they hold: _tuThang is the end month and _denThang the start. From month
        /// 11 of one year to month 2 of the next gives 1*12 + 2 - 11 + 1 = 4, and an end before the
        /// start gives 0 or less, so month 5 to month 3 of one year gives -1.
        /// </summary>
        public int TinhSoThang(string tuThang, string denThang)
        {
            try
            {
                // Empty input returns 0 without parsing, and an exception during parsing is logged
                // and also returns 0.
                if (string.IsNullOrEmpty(tuThang) || string.IsNullOrEmpty(denThang)) return 0;
                var _tuThang = ConvertHelpers.ConvertToDateTime2(denThang, "MM/yyyy");
                var _denThang = ConvertHelpers.ConvertToDateTime2(tuThang, "MM/yyyy");
                return (_tuThang.Year - _denThang.Year) * 12 + _tuThang.Month - _denThang.Month + 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return 0;
            }
        }
        /// <summary>
        /// Each ArrayCellId position is a [column, row] pair of 0-based indexes, read as
        /// Cells[p[1], p[0]].
        /// </summary>
        private int[] cellChenhLechSoThang = GeneralFunctions.ArrayCellId("W_17");
        private int[] cellTenQuyetToan = GeneralFunctions.ArrayCellId("F_11");
        private int[] cellMaQuyetToan = GeneralFunctions.ArrayCellId("AA_12");
        private int[] cellChuyenKhoan = GeneralFunctions.ArrayCellId("D_149");
        private int[] cellTienMat = GeneralFunctions.ArrayCellId("D_153");

        /// <summary>
        /// cell34 and cell41 bound the row range 109–116 that CellChange_0 treats as affecting
        /// locks.
        /// </summary>
        private int[] cell34 = GeneralFunctions.ArrayCellId("M_109");
        private int[] cell41 = GeneralFunctions.ArrayCellId("M_116");
        private int[] cell44 = GeneralFunctions.ArrayCellId("M_124");
        private int[] cell46 = GeneralFunctions.ArrayCellId("M_126");
        private int[] cell47 = GeneralFunctions.ArrayCellId("M_127");

        /// <summary>
        /// Column fields hold 1-based numbers, so every cell access subtracts 1 and event columns
        /// compare directly.
        /// </summary>
        private int col5 = HTKKFile.ColumnLettersToIndex("J");
        private int col7 = HTKKFile.ColumnLettersToIndex("M");
        private int col8_1 = HTKKFile.ColumnLettersToIndex("O");
        private int col8_1Ma = HTKKFile.ColumnLettersToIndex("AC");
        private int col9 = HTKKFile.ColumnLettersToIndex("Q");
        private int col9Ma = HTKKFile.ColumnLettersToIndex("AE");
        /// <summary>
        /// Recomputes sheet 1 rows from the From month in O and the To month in Q. AB gets the
        /// inclusive month count, X gets 0 when the From month lies within the declaration period
        /// (both bounds inclusive) and 1 otherwise, and Y gets the same test for the To month. A
        /// negative row means every data row of table 0, and any other value is a 1-based sheet
        /// row.
        /// </summary>
        public void TinhCot16VaCot17TuPL_02_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, int row)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCTableInfo Table = ToKhaiInfo.SheetInfos[1].Tables[0];
                int row1 = Table.Location.DataLocationTemplateRowStart;

                int col8 = HTKKFile.ColumnLettersToIndex("O");
                int col9 = HTKKFile.ColumnLettersToIndex("Q");
                int col10 = HTKKFile.ColumnLettersToIndex("AB");
                int col11 = HTKKFile.ColumnLettersToIndex("X");
                int col12 = HTKKFile.ColumnLettersToIndex("Y");

                // Period bounds and row months all get day 01 prepended so each parses as the
                // first of its month, which makes the comparisons exact to the month.
                DateTime tuThang = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.TuThang, "dd/MM/yyyy");
                DateTime denThang = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.DenThang, "dd/MM/yyyy");

                if (row < 0)
                {
                    // In the all-rows pass, a row with either month empty is skipped and keeps its
                    // old AB, X and Y.
                    for (int i = 0; i < Table.RowsValues.Count; i++)
                    {
                        string tuThangTemp = sView.Cells[row1 + i - 1, col8 - 1].Text.Trim();
                        string denThangTemp = sView.Cells[row1 + i - 1, col9 - 1].Text.Trim();
                        DateTime tuThangTemp2 = ConvertHelpers.ConvertToDateTime2("01/" + tuThangTemp, "dd/MM/yyyy");
                        DateTime denThangTemp2 = ConvertHelpers.ConvertToDateTime2("01/" + denThangTemp, "dd/MM/yyyy");
                        if (!string.IsNullOrEmpty(tuThangTemp) && !string.IsNullOrEmpty(denThangTemp))
                        {
                            int soThang = TinhSoThang(tuThangTemp, denThangTemp);
                            sView.Cells[row1 + i - 1, col10 - 1].Value = soThang;
                            // With a period of months 1 to 12 of one year and a row from month 6
                            // to month 2 of the next year, AB = 9, X = 0 and Y = 1.
                            int cot16 = DateTime.Compare(tuThangTemp2, tuThang) >= 0 && DateTime.Compare(denThang, tuThangTemp2) >= 0 ? 0 : 1;
                            sView.Cells[row1 + i - 1, col11 - 1].Value = cot16;
                            int cot17 = DateTime.Compare(denThangTemp2, tuThang) >= 0 && DateTime.Compare(denThang, denThangTemp2) >= 0 ? 0 : 1;
                            sView.Cells[row1 + i - 1, col12 - 1].Value = cot17;
                        }
                    }
                }
                else
                {
                    string tuThangTemp = sView.Cells[row - 1, col8 - 1].Text.Trim();
                    string denThangTemp = sView.Cells[row - 1, col9 - 1].Text.Trim();
                    DateTime tuThangTemp2 = ConvertHelpers.ConvertToDateTime2("01/" + tuThangTemp, "dd/MM/yyyy");
                    DateTime denThangTemp2 = ConvertHelpers.ConvertToDateTime2("01/" + denThangTemp, "dd/MM/yyyy");
                    if (!string.IsNullOrEmpty(tuThangTemp) && !string.IsNullOrEmpty(denThangTemp))
                    {
                        int soThang = TinhSoThang(tuThangTemp, denThangTemp);
                        sView.Cells[row - 1, col10 - 1].Value = soThang;
                        int cot16 = DateTime.Compare(tuThangTemp2, tuThang) >= 0 && DateTime.Compare(denThang, tuThangTemp2) >= 0 ? 0 : 1;
                        sView.Cells[row - 1, col11 - 1].Value = cot16;
                        int cot17 = DateTime.Compare(denThangTemp2, tuThang) >= 0 && DateTime.Compare(denThang, denThangTemp2) >= 0 ? 0 : 1;
                        sView.Cells[row - 1, col12 - 1].Value = cot17;
                    }
                    else
                    {
                        // For a single row with a month missing, only AB is reset to 0, and X and
                        // Y keep their values.
                        sView.Cells[row - 1, col10 - 1].Value = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Any other row count leaves sheet 1 untouched here.
                var Sheet = ToKhaiInfo.SheetInfos[1];
                if (Sheet.Tables[0].RowsValues.Count == 1)
                {
                    // Row 38 is 1-based and is the same row that ClearData_1 addresses as
                    // index 37. Column AB there is the month-count column.
                    this.TinhCot16VaCot17TuPL_02_1(winFpSpread, ToKhaiInfo, PeriodInfo, 38);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Resets only the month count at 0-based row 37, so X, Y and the month cells keep their
        /// values, and ToKhaiInfo and PeriodInfo are not read.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int chenhLechSoThangCol = HTKKFile.ColumnLettersToIndex("AB");
                SheetView sView = winFpSpread.Sheets[1];
                sView.Cells[37, chenhLechSoThangCol - 1].Value = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
