/*
 * Binds, recalculates and validates a two-sheet settlement form in a FarPoint Spread workbook,
 * where sheet 0 is the main form and sheet 1 an appendix holding per-province tables. Binding
 * fills header cells from the period info and writes a flag that records whether the appendix
 * exists. Edits on either sheet lead to TongTheoTungTinh, which copies province columns from
 * appendix table 0 into table 1, recalculates the amount columns and reindexes table 1 through
 * GeneralFunctions. Validation checks the tax codes in the appendix by their type code and colours
 * the sheet tabs pink, yellow or white, and isValidDuLieuTK turns those colours into the result.
 * The form info kept by AutoBindData_0 and the row snapshot lists are the state shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class MultiSheetSettlementForm
    {
        #region Khai báo biến

        /// <summary>
        /// Each ArrayCellId result is used as [column, row] with zero-based indices: index 1 goes
        /// to the row of Cells and index 0 to the column. The event handlers add one to index 1
        /// before comparing it with the 1-based row they receive.
        /// </summary>
        int[] cellTenTruongHopQT = GeneralFunctions.ArrayCellId("I_30");
        int[] cellMaTruongHopQT = GeneralFunctions.ArrayCellId("H_30");

        int[] cellTenApDung = GeneralFunctions.ArrayCellId("AB_2");
        int[] cellMaApDung = GeneralFunctions.ArrayCellId("AC_2");

        int[] cellCt10 = GeneralFunctions.ArrayCellId("U_54");
        int[] cellCt17 = GeneralFunctions.ArrayCellId("U_61");
        /// <summary>
        /// Unlike the fields around it, this is a property, so the cell id is rebuilt from the text
        /// on every read.
        /// </summary>
        private int[] CellId_X31 => GeneralFunctions.ArrayCellId("X_31");
        int[] cellPhuLuc = GeneralFunctions.ArrayCellId("AC_5");
        int[] cellCt04 = GeneralFunctions.ArrayCellId("AL_35");

        #endregion

        #region Khai báo hằng số

        /// <summary>
        /// ColumnLettersToIndex results are treated as 1-based. The code subtracts one before
        /// indexing Cells, but passes them unchanged to the GeneralFunctions helpers and compares
        /// them directly with the column index that CellChange_1 receives.
        /// </summary>
        int colMaLoai = HTKKFile.ColumnLettersToIndex("CB");
        int col08 = HTKKFile.ColumnLettersToIndex("Q");
        int col09 = HTKKFile.ColumnLettersToIndex("W");
        int col09Ma = HTKKFile.ColumnLettersToIndex("CC");
        int col11a = HTKKFile.ColumnLettersToIndex("AI");
        int col11aMa = HTKKFile.ColumnLettersToIndex("CE");
        int col11b = HTKKFile.ColumnLettersToIndex("AM");
        int col11bMa = HTKKFile.ColumnLettersToIndex("CF");
        int col12 = HTKKFile.ColumnLettersToIndex("AP");
        int col14 = HTKKFile.ColumnLettersToIndex("AZ");
        int col15 = HTKKFile.ColumnLettersToIndex("BE");
        int col16 = HTKKFile.ColumnLettersToIndex("BJ");
        int col17 = HTKKFile.ColumnLettersToIndex("BO");
        int col18 = HTKKFile.ColumnLettersToIndex("BT");

        int colTenTinh = HTKKFile.ColumnLettersToIndex("C");
        /// <summary>
        /// colMaTinh and col09Ma come from the same letters, so in TongTheoTungTinh the province
        /// code column maps onto itself.
        /// </summary>
        int colMaTinh = HTKKFile.ColumnLettersToIndex("CC");

        #endregion

        #region Khai báo biến

        /// <summary>
        /// AutoBindData_0 captures _ToKhaiInfo, and only Refresh_1 reads it, because Refresh_1 has
        /// no form info parameter of its own.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// _listKeyAndRowTo is only ever cleared, alongside _listRowAndKeyOld.
        /// UpdateChoTongTheoTinhDuLieuCu_Pl01_1 replaces _listRowAndKeyOld with a snapshot of the
        /// appendix rows, and ClearData_1 and Refresh_1 empty it.
        /// </summary>
        List<string> _listKeyAndRowTo = new List<string>();
        List<string> _listRowAndKeyOld = new List<string>();

        #endregion

        #region Bind Du Lieu

        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        // 01_1_QT_LNCL
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The info is stored before any cell is touched, so Refresh_1 can use it even if a
                // later step throws.
                _ToKhaiInfo = ToKhaiInfo;
                var sView = winFpSpread.Sheets[0];
                var SheetInfo = ToKhaiInfo.SheetInfos[0];

                // Both cells are left unchanged when no settlement code is set, so whatever the
                // sheet already holds stays.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellTenTruongHopQT[1], cellTenTruongHopQT[0]].Text = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaTruongHopQT[1], cellMaTruongHopQT[0]].Text = PeriodInfo.MaQuyetToan;
                }

                if (!string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    sView.Cells[cellTenApDung[1], cellTenApDung[0]].Text = PeriodInfo.NganhNgheKinhDoanh;
                    sView.Cells[cellMaApDung[1], cellMaApDung[0]].Text = PeriodInfo.TieuMucHachToanVal;
                }
                // Only the codes 01 and 02 write X31; any other value, including null, leaves the
                // cell as it was.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "01": sView.Cells[CellId_X31[1], CellId_X31[0]].Text = "1153"; break;
                    case "02": sView.Cells[CellId_X31[1], CellId_X31[0]].Text = "1151"; break;
                }
                // Sets the appendix flag to 1 when the appendix sheet exists and 0 otherwise.
                // ClearData_1 and Refresh_1 set the same flag.
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // This method has no try/catch, and the callee logs its own failures. Only an error
            // raised while reaching sheet 1 or SheetInfos[1] gets through to the caller.
            UpdateChoTongTheoTinhDuLieuCu_Pl01_1(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
        }

        #endregion

        #region Thay dổi dữ liệu các sheets


        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var sView = winFpSpread.Sheets[0];
                // iRow is 1-based, so adding one to the zero-based row of the cell id matches the
                // edited row. Editing the Ct10 row re-applies the lock state of the form.
                if (iRow == cellCt10[1] + 1)
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);
                }
                // With the appendix present, any edit from the Ct10 row up to the row before Ct17
                // copies the current Ct17 value into AL35 of sheet 1 and recomputes the
                // per-province totals in full. An edit on the Ct17 row itself falls outside this
                // range and copies nothing.
                if (ToKhaiInfo.SheetInfos[1] != null)
                    if (iRow >= cellCt10[1] + 1 && iRow < cellCt17[1] + 1)
                    {
                        winFpSpread.Sheets[1].Cells[cellCt04[1], cellCt04[0]].Value = winFpSpread.Sheets[0].Cells[cellCt17[1], cellCt17[0]].Value;
                        TongTheoTungTinh(winFpSpread, ToKhaiInfo, -1);
                    }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var sView = winFpSpread.Sheets[1];
                // These ids are rebuilt on each call. AL35 is the same cell that CellChange_0
                // fills from sheet 0.
                int[] CellId_AL35 = GeneralFunctions.ArrayCellId("AL_35");
                int[] CellId_U37 = GeneralFunctions.ArrayCellId("U_37");
                // Edits on the AL35 or U37 rows pass -1, which makes TongTheoTungTinh redo the
                // province copy. Any other edit passes its own column, so only the steps tied to
                // that column run.
                if (iRow == CellId_AL35[1] + 1)
                {
                    TongTheoTungTinh(winFpSpread, ToKhaiInfo, -1);
                }
                else if (iRow == CellId_U37[1] + 1)
                {
                    TongTheoTungTinh(winFpSpread, ToKhaiInfo, -1);
                }
                else
                    TongTheoTungTinh(winFpSpread, ToKhaiInfo, (int)iCol);

                // The type code is read from the edited row: 03 locks the col08 cell of that row,
                // and any other code, including empty, unlocks it.
                var _Ma = sView.Cells[(int)iRow - 1, colMaLoai - 1].Text.Trim();
                if (_Ma == "03")
                    GeneralFunctions.LockUnLockCol(sView, (int)iRow, col08, true, true);
                else
                    GeneralFunctions.LockUnLockCol(sView, (int)iRow, col08, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Recomputes appendix table 1 from table 0 on sheet 1, and returns at once when the
        /// appendix is missing. It has no try/catch, so errors go to the calling handler. An iCol
        /// of zero or below, or col09, triggers the copy; col12, col15 or col16 triggers the
        /// recalculation; the reindex runs on every call. Example: iCol = col15 skips the copy but
        /// runs both the recalculation and the reindex.
        /// </summary>
        public void TongTheoTungTinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            var SheetInfo = ToKhaiInfo.SheetInfos[1];
            var sView = winFpSpread.Sheets[1];
            if (SheetInfo == null || sView == null)
                return;
            // Keys are source columns and values are target columns. Add throws on a repeated key,
            // so each source column may appear only once. The province name and code columns map
            // onto the province columns, and col14 to col18 map onto themselves.
            var listCol = new Dictionary<int, int>();
            listCol.Add(col09, colTenTinh);
            listCol.Add(col09Ma, colMaTinh);
            listCol.Add(col14, col14);
            listCol.Add(col15, col15);
            listCol.Add(col16, col16);
            listCol.Add(col17, col17);
            listCol.Add(col18, col18);
            if (iCol == col09 || iCol <= 0)//Tinh, Ma Tinh thay đổi thì cột mã cũng thay đổi theo
            {
                var RowColIdAndKeyNew = new Dictionary<string, int>();
                GeneralFunctions.CopyTableToTable2(sView, SheetInfo, SheetInfo.Tables[0], 1, listCol, true, ref RowColIdAndKeyNew, true);
            }
            //Điều chỉnh lại Qúy TNDN được miễn
            if (iCol == col12 || iCol == col15 || iCol == col16)
            {
                // These amount columns are passed with the two table names and the code columns
                // col09Ma and colMaTinh, which the helper receives for matching rows.
                var listColAssignment = new List<int>();
                listColAssignment.Add(col14);
                listColAssignment.Add(col15);
                listColAssignment.Add(col16);
                listColAssignment.Add(col17);
                listColAssignment.Add(col18);
                GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, SheetInfo, "01_1_QT_LNCL_1", "01_1_QT_LNCL_2", col09Ma, colMaTinh, listColAssignment);
            }
            // This step runs for every iCol, so table 1 is reindexed after any change handled
            // above.
            GeneralFunctions.fpSpReindexingTableTemplate(sView, SheetInfo.Tables[1]);
        }
        #endregion

        #region Xử lý sự kiện nút lệnh
        // 01_1_QT_LNCL
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Khoi tao du lieu
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Both validators first reset their tab colours, so the loop below only raises a
                // tab from that fresh state.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // levelWarning maps a sheet index to a level. Level 2 turns the tab pink unless it
                // already is, and level 1 turns it yellow only from white, so a pink tab is not
                // downgraded. Example: {1: 1} after Validate_1 flagged a tax code leaves tab 1
                // pink.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    var sheetIdx = item.Key;
                    var type = item.Value;
                    if (type == 2 && winFpSpread.TabStrip[sheetIdx].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Pink;
                    else if (type == 1 && winFpSpread.TabStrip[sheetIdx].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Yellow;
                }
                // Only pink on either tab makes this return false; yellow still returns true. Any
                // exception also returns false, after being logged.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var sView = winFpSpread.Sheets[0];
                var SheetInfo = ToKhaiInfo.SheetInfos[0];
                // With Result at 0, tab 0 ends white, which clears any earlier colour before
                // isValidDuLieuTK applies warnings.
                var Result = 0;
                if (Result == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (Result == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // These texts are read from the last sheet, column E (1-based letters, hence minus
                // one), at zero-based rows 12, 14, 21 and 20. colIdMa02 and colIdMa01 are later
                // passed to SetNodeBackGroundPink.
                string maSoThue = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ngaySinhStr = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string colIdMa02 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                string colIdMa01 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                var sView = winFpSpread.Sheets[1];
                var SheetInfo = ToKhaiInfo.SheetInfos[1];
                var Result = 0;
                var TableLocation = SheetInfo.Tables[0];
                // row starts at the template start row, which is 1-based, hence row + i - 1. i
                // walks one sheet row for each entry of RowsValues.
                for (int row = TableLocation.Location.DataLocationTemplateRowStart, i = 0; i < TableLocation.RowsValues.Count; i++)
                {
                    // The old mark is removed first, so a cell corrected since the last run is no
                    // longer flagged.
                    HTKKFile.RemoveValidate(sView, row + i - 1, col08 - 1);
                    string mstVal = sView.Cells[row + i - 1, col08 - 1].Text.Trim();
                    string mstMa = sView.Cells[row + i - 1, colMaLoai - 1].Text.Trim();
                    // Empty values are not checked. Type 01 needs 13 or 14 characters that pass
                    // CheckMaSoThue, type 02 needs 5 characters that pass CheckMaSoThue5So, and
                    // other types are not checked. Example: type 01 with a 10-character value
                    // fails the length test and sets Result to 2.
                    if (!string.IsNullOrEmpty(mstVal))
                    {
                        if (mstMa == "01")
                        {
                            if ((mstVal.Length == 13 || mstVal.Length == 14) && !ValidateBase.CheckMaSoThue(mstVal))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, row + i - 1, col08 - 1, colIdMa02);
                                Result = 2;
                            }
                            else if (mstVal.Length != 13 && mstVal.Length != 14)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, row + i - 1, col08 - 1, colIdMa02);
                                Result = 2;
                            }
                        }
                        if (mstMa == "02")
                        {
                            if (mstVal.Length == 5 && !ValidateBase.CheckMaSoThue5So(mstVal))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, row + i - 1, col08 - 1, colIdMa01);
                                Result = 2;
                            }
                            else if (mstVal.Length != 5)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, row + i - 1, col08 - 1, colIdMa01);
                                Result = 2;
                            }
                        }
                    }
                }
                // Result is 2 if any row failed. The new tab colour replaces whatever colour was
                // there before.
                if (Result == 2)
                {
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                }
                else if (Result == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Khởi tạo Dữ liệu trang tổng hợp
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The flag is written before the lists are cleared, so if this line throws, the
                // lists keep their old content.
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                _listRowAndKeyOld.Clear();
                _listKeyAndRowTo.Clear();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Does the same as ClearData_1 but uses the form info stored during binding, so
        /// AutoBindData_0 must run first.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // If _ToKhaiInfo is still null, the exception is logged and the lists are left as
                // they were.
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                _listRowAndKeyOld.Clear();
                _listKeyAndRowTo.Clear();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Xử lý thông tin ban đầu của từng sheet toKhai

        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Passing -1 requests the full recompute, including the province copy.
                TongTheoTungTinh(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Without the appendix nothing is snapshotted, and _listRowAndKeyOld keeps its
                // previous content.
                if (ToKhaiInfo.SheetInfos[1] != null)
                    UpdateChoTongTheoTinhDuLieuCu_Pl01_1(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void UpdateChoTongTheoTinhDuLieuCu_Pl01_1(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                var listCols = new Dictionary<int, int>();
                listCols.Add(col09, colTenTinh);
                listCols.Add(col09Ma, colMaTinh);
                // Only the keys of listCols, the province name and code columns, are passed; the
                // values are not used here. The returned list replaces the field rather than
                // merging into it.
                _listRowAndKeyOld = GeneralFunctions.GetRowOnSViewCreateDictionary(sView, sInfo.Tables[0], listCols.Keys.ToList());
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
