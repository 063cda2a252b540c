/*
 * Drives sheets 0, 1 and 2 of a FarPoint spread form. Two 0/1 flag cells on sheet 0 record whether
 * the sheet info for sheets 1 and 2 exists. AutoBindData_0, ClearData_* and Refresh_* write these
 * flags, and ganLaiCongThucTheoPl reads them. For each flag that is set, a group of total cells on
 * sheet 0 takes its values from column AC and is locked; otherwise the group is left unlocked.
 * Cell-change handlers copy or lock values in rows of sheets 1 and 2, then run that total step
 * again. Validation marks bad cells pink and colours sheet tabs by warning level.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Business;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds the cell addresses for one form and the ToKhaiInfo from the last AutoBindData_0 call.
    /// Refresh_1 and Refresh_2 read that stored ToKhaiInfo, so AutoBindData_0 must run before them.
    /// </summary>
    public class Tncn06Tt89SheetBinder
    {
        /// <summary>
        /// Each cell address from ArrayCellId is read with [1] as the row and [0] as the column,
        /// passed straight to the zero-based Cells indexer. This cell and the next hold 0 or 1 on
        /// sheet 0.
        /// </summary>
        int[] cellDinhKem_PL06_1 = GeneralFunctions.ArrayCellId("AB_37");
        int[] cellDinhKem_PL06_2 = GeneralFunctions.ArrayCellId("AC_37");
        /// <summary>
        /// ColumnLettersToIndex is used as 1-based throughout this class, which is why every use
        /// subtracts 1. This column is the source that ganLaiCongThucTheoPl copies from, on the
        /// same row as each total cell.
        /// </summary>
        int colCongThuc = HTKKFile.ColumnLettersToIndex("AC");
        int[] cellKhaiThay_tk= GeneralFunctions.ArrayCellId("F_17");
        /// <summary>
        /// Total cells on sheet 0, all in column V. Every one except Ct28 and Ct29 is governed by
        /// the first flag; Ct28 and Ct29 are governed by the second.
        /// </summary>
        int[] cellCt22_tk= GeneralFunctions.ArrayCellId("V_91");
        int[] cellCt23_tk= GeneralFunctions.ArrayCellId("V_92");
        int[] cellCt25_tk= GeneralFunctions.ArrayCellId("V_100");
        int[] cellCt26_tk= GeneralFunctions.ArrayCellId("V_101");
        int[] cellCt28_tk= GeneralFunctions.ArrayCellId("V_109");
        int[] cellCt29_tk= GeneralFunctions.ArrayCellId("V_110");
        int[] cellCt31_tk= GeneralFunctions.ArrayCellId("V_118");
        int[] cellCt32_tk= GeneralFunctions.ArrayCellId("V_119");
        int[] cellCt34_tk= GeneralFunctions.ArrayCellId("V_127");
        int[] cellCt35_tk= GeneralFunctions.ArrayCellId("V_128");
        int[] cellCt37_tk= GeneralFunctions.ArrayCellId("V_136");
        int[] cellCt38_tk= GeneralFunctions.ArrayCellId("V_137");
        int[] cellCt39_tk= GeneralFunctions.ArrayCellId("V_138");
        int[] cellCt40_tk= GeneralFunctions.ArrayCellId("V_139");
        int[] cellCt42_tk= GeneralFunctions.ArrayCellId("V_145");
        int[] cellCt43_tk= GeneralFunctions.ArrayCellId("V_146");
        int[] cellCt45_tk= GeneralFunctions.ArrayCellId("V_152");
        int[] cellCt46_tk= GeneralFunctions.ArrayCellId("V_153");
        int[] cellCt48_tk= GeneralFunctions.ArrayCellId("V_159");
        int[] cellCt49_tk= GeneralFunctions.ArrayCellId("V_160");
        int[] cellCt51_tk= GeneralFunctions.ArrayCellId("V_166");
        int[] cellCt52_tk= GeneralFunctions.ArrayCellId("V_167");
        /// <summary>
        /// Set only by AutoBindData_0; stays null until then.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                this._ToKhaiInfo = ToKhaiInfo;
                // A present sheet info for sheet 1 gives 1, a null one gives 0; the next line does
                // the same for sheet 2. ganLaiCongThucTheoPl reads both flags back from Sheets[0]
                // of the owning spread, so the two agree when sView is that sheet.
                sView.Cells[cellDinhKem_PL06_1[1], cellDinhKem_PL06_1[0]].Value = (ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1;
                sView.Cells[cellDinhKem_PL06_2[1], cellDinhKem_PL06_2[0]].Value = (ToKhaiInfo.SheetInfos[2] == null) ? 0 : 1;
                // Passing false sets only the locks, so totals that were just loaded into the V
                // cells are not overwritten by column AC.
                ganLaiCongThucTheoPl(sView.FpSpread , false);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow is 1-based, so the 0-based row of F_17 is shifted by one before comparing.
                // The column is not checked, so an edit to any cell in that row triggers the call.
                if (iRow==(cellKhaiThay_tk[1]+1))GeneralFunctions.checkLockUnLockCells(ToKhaiInfo,winFpSpread,-1,-1);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Column AP is the source for every copy in this method. The columns ending in _t
                // are either the edited column being tested or the target being written.
                int colDoanhSoTruocGiamTru = HTKKFile.ColumnLettersToIndex("AP");
                int colDoanhSoTruocGiamTru_t = HTKKFile.ColumnLettersToIndex("S");
                int colGTriGiamTru_t = HTKKFile.ColumnLettersToIndex("W");
                int colDonViLaoDong_t = HTKKFile.ColumnLettersToIndex("M");
                int colUyNhiemChi_t = HTKKFile.ColumnLettersToIndex("P");

                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfo_0 = sheetInfo.Tables[0];
                HTKKCMCTableInfo tableInfo_1 = sheetInfo.Tables[1];
                HTKKCMCTableInfo tableInfo_2 = sheetInfo.Tables[2];
                HTKKCMCTableInfo tableInfo_3 = sheetInfo.Tables[3];
                HTKKCMCTableInfo tableInfo_5 = sheetInfo.Tables[5];
                HTKKCMCTableInfo tableInfo_6 = sheetInfo.Tables[6];

                // Each table's template start row is treated as a 1-based row, and a table's rows
                // run from its own start up to the next table's start. For example, with rowTT0 =
                // 20 and rowTT1 = 25, an edit in column S at row 22 copies AP22 into W22, which
                // are Cells[21, ...] in zero-based terms.
                int rowTT0 = tableInfo_0.Location.DataLocationTemplateRowStart;
                int rowTT1 = tableInfo_1.Location.DataLocationTemplateRowStart;
                int rowTT2 = tableInfo_2.Location.DataLocationTemplateRowStart;
                int rowTT3 = tableInfo_3.Location.DataLocationTemplateRowStart;
                int rowTT5 = tableInfo_5.Location.DataLocationTemplateRowStart;
                int rowTT6 = tableInfo_6.Location.DataLocationTemplateRowStart;
                // This handles edits in column S within the rows of table 0.
                if (iCol == colDoanhSoTruocGiamTru_t && iRow >= rowTT0 && iRow < rowTT1)
                {
                    sheetView.Cells[(int)iRow - 1, colGTriGiamTru_t - 1].Value = sheetView.Cells[(int)iRow - 1, colDoanhSoTruocGiamTru - 1].Value;
                }
                // This handles edits in column M within the rows of table 1, and copies AP into P.
                if (iCol == colDonViLaoDong_t && iRow >= rowTT1 && iRow < rowTT2)
                {
                    sheetView.Cells[(int)iRow - 1, colUyNhiemChi_t - 1].Value = sheetView.Cells[(int)iRow - 1, colDoanhSoTruocGiamTru - 1].Value;
                }
                // The first range covers rows from table 3's start up to table 5's start. The
                // second covers every row from table 6's start downward. An edit in column M on
                // rows of table 2 or table 5 copies nothing.
                if ((iCol == colDonViLaoDong_t && iRow >= rowTT3 && iRow < rowTT5) || (iCol == colDonViLaoDong_t && iRow >= rowTT6))
                {
                    sheetView.Cells[(int)iRow - 1, colUyNhiemChi_t - 1].Value = sheetView.Cells[(int)iRow - 1, colDoanhSoTruocGiamTru - 1].Value;
                }
                // The totals on sheet 0 are recopied from column AC after every edit on this
                // sheet, not only after the copies above.
                ganLaiCongThucTheoPl(sheetView.FpSpread,true);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = 2;
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                int hdmmGTriDieuChinh = HTKKFile.ColumnLettersToIndex("AC");
                int hdmmGTriTruocDC = HTKKFile.ColumnLettersToIndex("AD");
                int hdmmGTriSauDC = HTKKFile.ColumnLettersToIndex("AE");
                int hdmm_sauquyet = HTKKFile.ColumnLettersToIndex("AF");
                double gtri = Convert.ToDouble(sheetView.Cells[(int)iRow - 1, hdmmGTriDieuChinh - 1].Value);
                // For a positive value, AD, AE and AF are locked on this row, and AF receives the
                // AC value. For example, 500 in AC sets AF to 500.
                if (gtri > 0)
                {
                    GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, hdmmGTriTruocDC, true, true);
                    GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, hdmmGTriSauDC, true, true);
                    GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, hdmm_sauquyet, true, true);
                    sheetView.Cells[(int)iRow - 1, hdmm_sauquyet - 1].Value = gtri;
                }
                else
                {
                    // A zero or negative value unlocks the three columns again and leaves their
                    // contents as they are.
                    GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, hdmmGTriTruocDC, false, false);
                    GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, hdmmGTriSauDC, false, false);
                    GeneralFunctions.LockUnLockCol(sheetView, (int)iRow, hdmm_sauquyet, false, false);
                }
                // As on sheet 1, every edit here reruns the total step on sheet 0.
                ganLaiCongThucTheoPl(sheetView.FpSpread, true);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        #region event ButtonClick
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int columIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                // The check uses the active cell, not the idxRow and idxCol arguments. Only the
                // 0-based cell at row 6, column 1 (B7) opens the template.
                if (rowIndex == 6 && columIndex == 1)
                {
                    // The file name is passed as given to GeneralFunctions.ShowBangKe.
                    GeneralFunctions.ShowBangKe("Bang_Ke_06_1_TNCN_TT89.xls");
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int columIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                // This uses the same active-cell test as ButtonClick_1, but opens the second
                // template.
                if (rowIndex == 6 && columIndex == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_06_2_TNCN_TT89.xls");
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        #endregion

        #region event isValidDuLieuTK
        /// <summary>
        /// The method returns true whenever no exception escapes, even when cells were marked pink;
        /// false means an exception was logged.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each Validate method colours its own sheet's tab. The loop that follows then
                // recolours every sheet listed in levelWarning.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Neither Validate method in this class writes to levelWarning. The colours set
                // here come from the entries the caller supplied, and for those sheets they
                // replace the colours the validators just set. A value of 2 gives pink, 1 gives
                // yellow, and anything else gives white.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int sheetIdx = item.Key;
                    int warling = item.Value;
                    if (warling == 2)
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.Pink;
                    else if (warling == 1)
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.White;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int sheetIndex = 1;
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                int warning = 0;
                // The message text comes from cell E_90 of this sheet and is passed to the column
                // check as the text to show.
                string message_HT = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_90"));
                int colHoTen = HTKKFile.ColumnLettersToIndex("AO");
                // Only tables named "table_1" are checked. If more than one table had that name,
                // the last positive result would set the level.
                foreach (HTKKCMCTableInfo itemTable in sheetInfo.Tables)
                {
                    if (itemTable.TableName == "table_1")
                    {
                        // The check runs on column AO of the table, with column M as an extra
                        // argument. Its result, when above zero, becomes the tab's warning level;
                        // a zero result leaves the level unchanged.
                        int warlingWithOne = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sheetView, itemTable, colHoTen,message_HT, false, HTKKFile.ColumnLettersToIndex("M"));
                        if (warlingWithOne > 0)
                        {
                            warning = warlingWithOne;
                        }
                    }
                }                
                // The same 2/1/other colour mapping used by isValidDuLieuTK.
                if (warning == 2)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (warning == 1)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int sheetIndex = 2;
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];

                int warning = 0;
                // E_115 holds the message used when column G is true, and E_113 the message used
                // when it is false.
                string message_vietnam = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_115"));
                string message_nuocngoai = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_113"));
                int col_colTrenToKhaiKyQuyet_Ma_so_thue = HTKKFile.ColumnLettersToIndex("F");
                int col_isVietNam = HTKKFile.ColumnLettersToIndex("G");
                int col_colTrenToKhaiKyQuyet = HTKKFile.ColumnLettersToIndex("I");
                int col_colSauKyQuyet = HTKKFile.ColumnLettersToIndex("J");

                //tableInfo_0
                HTKKCMCTableInfo tableInfo_0 = sheetInfo.Tables[0];
                int row_0 = tableInfo_0.Location.DataLocationTemplateRowStart;
                // The loop visits one sheet row per entry in RowsValues, starting at the table's
                // 1-based template row. Row i of the table is therefore zero-based row row_0 + i -
                // 1.
                for (int i = 0; i < tableInfo_0.RowsValues.Count; i++)
                {
                    string ma_so_thue= sheetView.Cells[row_0 + i-1, col_colTrenToKhaiKyQuyet_Ma_so_thue-1].Text;
                    // Convert.ToBoolean maps an empty cell (null) to false, so a row with nothing
                    // in G is checked against the 12-character rule.
                    bool isVietnam = Convert.ToBoolean(sheetView.Cells[row_0 + i - 1, col_isVietNam - 1].Value);
                    string colTrenToKhaiKyQuyet = sheetView.Cells[row_0 + i - 1, col_colTrenToKhaiKyQuyet - 1].Text;
                    string colSauKyQuyet = sheetView.Cells[row_0 + i - 1, col_colSauKyQuyet - 1].Text;
                    // Rows with an empty code in column F are skipped entirely.
                    if (!string.IsNullOrEmpty(ma_so_thue) )
                    {
                        if (isVietnam)
                        {
                            // When G is true, the code must pass CheckMaSoThueCCCD and also be
                            // exactly 10 characters long. For example, a 12-character code fails
                            // here even if it passes CheckMaSoThueCCCD.
                            if (!ValidateBase.CheckMaSoThueCCCD(ma_so_thue) || ma_so_thue.Length != 10)
                            {
                                // i + 1 is passed as the row's 1-based position within the table.
                                HTKKFile.SetNodeBackGroundPink(sheetView, row_0 + i - 1, col_colTrenToKhaiKyQuyet_Ma_so_thue - 1, message_vietnam, i + 1);
                                warning = 2;
                            }
                        }
                        else
                        {
                            // When G is false, only the length is checked, and it must be 12. For
                            // example, a 10-character code fails in this branch.
                            if (ma_so_thue.Length != 12)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, row_0 + i - 1, col_colTrenToKhaiKyQuyet_Ma_so_thue - 1, message_nuocngoai, i + 1);
                                warning = 2;
                            }
                        }
                    }
                }
                // Only level 2 is ever assigned in this method, so the tab ends up pink or white.
                if (warning == 2)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (warning == 1)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region event Clear Form

        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The flag is written on sheet 0 from whether sheet info 1 is present. Passing
                // true then recopies the first group of totals from column AC, or unlocks them if
                // the flag is 0.
                winFpSpread.Sheets[0].Cells[cellDinhKem_PL06_1[1], cellDinhKem_PL06_1[0]].Value = (ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1;
                ganLaiCongThucTheoPl(winFpSpread, true);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        public void Refresh_1(FpSpread winFpSpread, int actionType) {
            try
            {
                // This uses the ToKhaiInfo stored by AutoBindData_0. If AutoBindData_0 has not run,
                // the null reference is caught and logged, and nothing changes.
                winFpSpread.Sheets[0].Cells[cellDinhKem_PL06_1[1], cellDinhKem_PL06_1[0]].Value = (this._ToKhaiInfo.SheetInfos[1] == null) ? 0 : 1;
                ganLaiCongThucTheoPl(winFpSpread, true);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // This is the same as ClearData_1, but for the second flag, which governs only
                // Ct28 and Ct29.
                winFpSpread.Sheets[0].Cells[cellDinhKem_PL06_2[1], cellDinhKem_PL06_2[0]].Value = (ToKhaiInfo.SheetInfos[2] == null) ? 0 : 1;
                ganLaiCongThucTheoPl(winFpSpread, true);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // This reads the stored _ToKhaiInfo, like Refresh_1. If AutoBindData_0 has not
                // run, the null reference is caught and logged, and nothing changes.
                winFpSpread.Sheets[0].Cells[cellDinhKem_PL06_2[1], cellDinhKem_PL06_2[0]].Value = (this._ToKhaiInfo.SheetInfos[2] == null) ? 0 : 1;
                ganLaiCongThucTheoPl(winFpSpread, true);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        #endregion

        #region function call internal
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The node is passed unchanged to GeneralFunctions.FillDataMstCu; PeriodInfo is
                // not used.
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }
        /// <summary>
        /// This method has no try/catch of its own. Every caller in this class wraps it, so a
        /// failure here is logged under the caller's name. Callers pass false only from
        /// AutoBindData_0; every other caller passes true.
        /// </summary>
        public void ganLaiCongThucTheoPl(FpSpread winFpSpread, bool setCongThuc)
        {
            FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];
            // Convert.ToInt32 maps an empty flag cell (null) to 0, so a flag that was never
            // written counts as not set.
            int tt1 = Convert.ToInt32(sheetView.Cells[cellDinhKem_PL06_1[1], cellDinhKem_PL06_1[0]].Value);
            int tt2 = Convert.ToInt32(sheetView.Cells[cellDinhKem_PL06_2[1], cellDinhKem_PL06_2[0]].Value);
            // Each total in the first group is copied from column AC on its own row. For example,
            // V91 takes the value of AC91. The cell is then locked so the copied value is not
            // typed over.
            if (tt1 > 0)
            {
                // When setCongThuc is false, only the locks are set and the totals already in the
                // sheet are kept. AutoBindData_0 relies on this to keep loaded values.
                if (setCongThuc)
                {
                    sheetView.Cells[cellCt22_tk[1], cellCt22_tk[0]].Value = sheetView.Cells[cellCt22_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt23_tk[1], cellCt23_tk[0]].Value = sheetView.Cells[cellCt23_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt25_tk[1], cellCt25_tk[0]].Value = sheetView.Cells[cellCt25_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt26_tk[1], cellCt26_tk[0]].Value = sheetView.Cells[cellCt26_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt31_tk[1], cellCt31_tk[0]].Value = sheetView.Cells[cellCt31_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt32_tk[1], cellCt32_tk[0]].Value = sheetView.Cells[cellCt32_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt34_tk[1], cellCt34_tk[0]].Value = sheetView.Cells[cellCt34_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt35_tk[1], cellCt35_tk[0]].Value = sheetView.Cells[cellCt35_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt37_tk[1], cellCt37_tk[0]].Value = sheetView.Cells[cellCt37_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt38_tk[1], cellCt38_tk[0]].Value = sheetView.Cells[cellCt38_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt39_tk[1], cellCt39_tk[0]].Value = sheetView.Cells[cellCt39_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt40_tk[1], cellCt40_tk[0]].Value = sheetView.Cells[cellCt40_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt42_tk[1], cellCt42_tk[0]].Value = sheetView.Cells[cellCt42_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt43_tk[1], cellCt43_tk[0]].Value = sheetView.Cells[cellCt43_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt45_tk[1], cellCt45_tk[0]].Value = sheetView.Cells[cellCt45_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt46_tk[1], cellCt46_tk[0]].Value = sheetView.Cells[cellCt46_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt48_tk[1], cellCt48_tk[0]].Value = sheetView.Cells[cellCt48_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt49_tk[1], cellCt49_tk[0]].Value = sheetView.Cells[cellCt49_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt51_tk[1], cellCt51_tk[0]].Value = sheetView.Cells[cellCt51_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt52_tk[1], cellCt52_tk[0]].Value = sheetView.Cells[cellCt52_tk[1], colCongThuc - 1].Value;
                }
                // LockUnLockCol takes 1-based positions, hence the +1 on both the zero-based row
                // and the zero-based column. The lock flag is true and the last flag is false.
                GeneralFunctions.LockUnLockCol(sheetView, cellCt22_tk[1] + 1, cellCt22_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt23_tk[1] + 1, cellCt23_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt25_tk[1] + 1, cellCt25_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt26_tk[1] + 1, cellCt26_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt31_tk[1] + 1, cellCt31_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt32_tk[1] + 1, cellCt32_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt34_tk[1] + 1, cellCt34_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt35_tk[1] + 1, cellCt35_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt37_tk[1] + 1, cellCt37_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt38_tk[1] + 1, cellCt38_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt39_tk[1] + 1, cellCt39_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt40_tk[1] + 1, cellCt40_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt42_tk[1] + 1, cellCt42_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt43_tk[1] + 1, cellCt43_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt45_tk[1] + 1, cellCt45_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt46_tk[1] + 1, cellCt46_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt48_tk[1] + 1, cellCt48_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt49_tk[1] + 1, cellCt49_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt51_tk[1] + 1, cellCt51_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt52_tk[1] + 1, cellCt52_tk[0] + 1, true, false);
            }
            else
            {
                // When the first flag is 0, the same cells are unlocked. Their current values are
                // kept, so earlier copies from AC remain until the user edits them.
                GeneralFunctions.LockUnLockCol(sheetView, cellCt22_tk[1] + 1, cellCt22_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt23_tk[1] + 1, cellCt23_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt25_tk[1] + 1, cellCt25_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt26_tk[1] + 1, cellCt26_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt31_tk[1] + 1, cellCt31_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt32_tk[1] + 1, cellCt32_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt34_tk[1] + 1, cellCt34_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt35_tk[1] + 1, cellCt35_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt37_tk[1] + 1, cellCt37_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt38_tk[1] + 1, cellCt38_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt39_tk[1] + 1, cellCt39_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt40_tk[1] + 1, cellCt40_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt42_tk[1] + 1, cellCt42_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt43_tk[1] + 1, cellCt43_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt45_tk[1] + 1, cellCt45_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt46_tk[1] + 1, cellCt46_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt48_tk[1] + 1, cellCt48_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt49_tk[1] + 1, cellCt49_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt51_tk[1] + 1, cellCt51_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt52_tk[1] + 1, cellCt52_tk[0] + 1, false, false);
            }
            // The second flag follows the same copy, lock and unlock pattern, but covers only the
            // Ct28 and Ct29 cells.
            if (tt2 > 0)
            {
                if (setCongThuc)
                {
                    sheetView.Cells[cellCt28_tk[1], cellCt28_tk[0]].Value = sheetView.Cells[cellCt28_tk[1], colCongThuc - 1].Value;
                    sheetView.Cells[cellCt29_tk[1], cellCt29_tk[0]].Value = sheetView.Cells[cellCt29_tk[1], colCongThuc - 1].Value;
                }
                GeneralFunctions.LockUnLockCol(sheetView, cellCt28_tk[1] + 1, cellCt28_tk[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt29_tk[1] + 1, cellCt29_tk[0] + 1, true, false);
            }
            else
            {
                // With the second flag at 0, the two cells are unlocked and keep whatever values
                // they currently hold.
                GeneralFunctions.LockUnLockCol(sheetView, cellCt28_tk[1] + 1, cellCt28_tk[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sheetView, cellCt29_tk[1] + 1, cellCt29_tk[0] + 1, false, false);
            }
        }
        #endregion
    }
}
