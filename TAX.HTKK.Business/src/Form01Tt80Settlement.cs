/*
 * Drives a two-sheet declaration form held in a FarPoint spreadsheet: sheet 0 is the main form and
 * sheet 1 holds a row table whose rows are regrouped by the code in column CC into a second
 * summary table. AutoBindData_0 fills header cells from the period data and stores the declaration
 * info, which Refresh_1 later reads because it receives no declaration argument, so AutoBindData_0
 * must run first. Cell-change handlers on either sheet copy a total across sheets and call
 * TongTheoTungTinh, whose iCol argument chooses between a full regroup, a column recalculation or
 * a reindex only. isValidDuLieuTK runs both Validate methods, which reset the tab colours, and
 * then merges caller-supplied warning levels into them. The snapshot list _listRowAndKeyOld is
 * filled by UpdateChoTongTheoTinhDuLieuCu_Pl01_1 and emptied by ClearData_1 and Refresh_1.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class Form01Tt80Settlement
    {
        #region Properties
        /// <summary>
        /// Each cell id is read as [0] = column and [1] = row, both zero-based, since they index
        /// Cells[row, column] directly. Handler arguments iRow are one-based, which is why
        /// comparisons add 1 to [1].
        /// </summary>
        private int[] cellTenTruongHopQT = GeneralFunctions.ArrayCellId("I_30");
        private int[] cellMaTruongHopQT = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellTenApDung = GeneralFunctions.ArrayCellId("AB_2");
        private int[] cellMaApDung = GeneralFunctions.ArrayCellId("AC_2");
        /// <summary>
        /// Unlike the fields around it, this property parses the cell id again on every read, so
        /// the single assignment that uses it parses twice.
        /// </summary>
        private int[] CellId_X31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_31");
            }
        }
        private int[] cellCt10 = GeneralFunctions.ArrayCellId("U_54");
        private int[] cellCt17 = GeneralFunctions.ArrayCellId("U_61");
        private int[] cellPhuLuc = GeneralFunctions.ArrayCellId("AC_5");
        private int[] cellCt04 = GeneralFunctions.ArrayCellId("AL_35");

        /// <summary>
        /// These column indices are one-based: every Cells access subtracts 1 from them. col09Ma
        /// and colMaTinh both resolve to CC, so the code column maps onto itself when rows are
        /// copied to the summary table.
        /// </summary>
        private int colMaLoai = HTKKFile.ColumnLettersToIndex("CB");
        private int col08 = HTKKFile.ColumnLettersToIndex("Q");
        private int col09 = HTKKFile.ColumnLettersToIndex("W");
        private int col09Ma = HTKKFile.ColumnLettersToIndex("CC");
        private int col11a = HTKKFile.ColumnLettersToIndex("AI");
        private int col11aMa = HTKKFile.ColumnLettersToIndex("CE");
        private int col11b = HTKKFile.ColumnLettersToIndex("AM");
        private int col11bMa = HTKKFile.ColumnLettersToIndex("CF");
        private int col12 = HTKKFile.ColumnLettersToIndex("AP");
        private int col14 = HTKKFile.ColumnLettersToIndex("AZ");
        private int col15 = HTKKFile.ColumnLettersToIndex("BE");
        private int col16 = HTKKFile.ColumnLettersToIndex("BJ");
        private int col17 = HTKKFile.ColumnLettersToIndex("BO");
        private int col18 = HTKKFile.ColumnLettersToIndex("BT");
        private int colTenTinh = HTKKFile.ColumnLettersToIndex("C");
        private int colMaTinh = HTKKFile.ColumnLettersToIndex("CC");


        /// <summary>
        /// Captured by AutoBindData_0. If Refresh_1 runs before that, the null dereference is
        /// caught and logged and the appendix flag is not written.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// Both lists are emptied together in ClearData_1 and Refresh_1.
        /// </summary>
        private List<string> _listKeyAndRowTo = new List<string>();
        private List<string> _listRowAndKeyOld = new List<string>();
        #endregion

        #region Method
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Header cells are written only when their source code is non-empty. With an empty code,
        /// whatever the sheet already shows is left in place.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Kept for Refresh_1, whose signature carries no declaration info.
                _ToKhaiInfo = ToKhaiInfo;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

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

                // Only the codes "01" and "02" write X31, giving "1153" and "1151". Any other
                // value, including null, matches no case and leaves X31 unchanged.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "01":
                        {
                            sView.Cells[CellId_X31[1], CellId_X31[0]].Text = "1153";
                            break;
                        }
                    case "02":
                        {
                            sView.Cells[CellId_X31[1], CellId_X31[0]].Text = "1151";
                            break;
                        }
                }

                // The appendix flag is 1 when a second sheet definition exists and 0 otherwise.
                // The same rule is repeated in ClearData_1 and Refresh_1 so the flag
                // stays consistent after rows are cleared.
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1],cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Takes the row snapshot of sheet 1 at bind time. There is no null check on SheetInfos[1]
        /// here, unlike FinishImportXML. A null sheet info fails inside the callee when it reads
        /// Tables, and the callee logs that.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            UpdateChoTongTheoTinhDuLieuCu_Pl01_1(winFpSpread.Sheets[1],ToKhaiInfo.SheetInfos[1]);
        }

        /// <summary>
        /// Thực hiện cập nhật thông tin trên UI
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow is one-based, so cellCt10[1] + 1 is the one-based row of the U_54 cell.
                // Only an edit on that exact row triggers the lock refresh.
                SheetView sView = winFpSpread.Sheets[0];
                //Mở khóa Cột 10
                if (iRow == cellCt10[1] + 1)
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }

                // The range runs from the cellCt10 row up to, but not including, the cellCt17 row.
                // Any edit there copies the sheet-0 total at cellCt17 into AL_35 on sheet 1, then
                // forces a full regroup by passing -1. Without the null check, a form with no
                // second sheet info would throw on Sheets[1].
                if (ToKhaiInfo.SheetInfos[1] != null && (iRow >= cellCt10[1] + 1 && iRow < cellCt17[1] + 1))
                {
                    winFpSpread.Sheets[1].Cells[cellCt04[1], cellCt04[0]].Value = winFpSpread.Sheets[0].Cells[cellCt17[1], cellCt17[0]].Value;
                    TongTheoTungTinh(winFpSpread, ToKhaiInfo, -1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thực hiện cập nhật thông tin trên UI
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];

                // AL_35 is the same cell that CellChange_0 writes (cellCt04).
                int[] CellIdAL_35 = GeneralFunctions.ArrayCellId("AL_35");
                int[] CellIdU_37 = GeneralFunctions.ArrayCellId("U_37");

                // A change in column W reads the code from column CC of the same row, converting
                // iRow to zero-based with -1. It hands that code to the helper together with the
                // AI/CE and AM/CF column pairs.
                if (iCol == col09)
                {
                    string pCode = sView.Cells[(int)iRow - 1, col09Ma - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, pCode, (int)iRow, col11a, col11aMa, col11b, col11bMa,false);
                }

                // Edits on the AL_35 or U_37 rows force a full regroup with -1. Any other edit
                // passes the column number, so TongTheoTungTinh does only the work tied to that
                // column. For example, an edit in column AP (col12) triggers only the
                // recalculation branch.
                if (iRow == CellIdAL_35[1] + 1 || iRow == CellIdU_37[1] + 1)
                    TongTheoTungTinh(winFpSpread, ToKhaiInfo, -1);
                else
                    TongTheoTungTinh(winFpSpread, ToKhaiInfo, (int)iCol);

                GeneralFunctions.LockUnLockCol(sView, (int)iRow, col11a, true, false);

                // The type code comes from column CB and is compared after Trim as an exact
                // string. " 03" therefore matches, but "3" does not and takes the else branch.
                string sLoaiCSKD = sView.Cells[(int)iRow - 1, colMaLoai - 1].Text.Trim();

                if (sLoaiCSKD == "03")
                {
                    GeneralFunctions.LockUnLockCol(sView, (int)iRow, col08, true, true);
                }
                else
                    GeneralFunctions.LockUnLockCol(sView, (int)iRow, col08, false, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm thực hiện việc tính tổng theo tỉnh
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="iCol"></param>
        public void TongTheoTungTinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int iCol)
        {
            // The sheet info is read before the null check, so the method returns without touching
            // the sheet when the form has no second sheet.
            HTKKCMCSheetInfo sInfo2 = ToKhaiInfo.SheetInfos[1];
            SheetView sView2 = winFpSpread.Sheets[1];

            if (sInfo2 == null || sView2 == null) return;

            // Maps source columns of table 0 to target columns of the summary table: W goes to C,
            // CC to CC, and AZ, BE, BJ, BO and BT to themselves. The keys must stay distinct
            // because Dictionary.Add throws on a duplicate, and this method has no catch of its
            // own.
            Dictionary<int, int> _listCol = new Dictionary<int, int>();
            _listCol.Add(col09, colTenTinh);
            _listCol.Add(col09Ma, colMaTinh);

            _listCol.Add(col14, col14);
            _listCol.Add(col15, col15);
            _listCol.Add(col16, col16);
            _listCol.Add(col17, col17);
            _listCol.Add(col18, col18);


            // The copy branch runs for a column-W edit or any iCol of 0 or below. -1 is the
            // "rebuild everything" value that the other methods pass. A new check dictionary is
            // created on every call, so nothing carries over between regroups.
            if (iCol == col09 || iCol <= 0)
            {
                Dictionary<string, int> _dicCheckTinh = new Dictionary<string, int>();
                GeneralFunctions.CopyTableToTable2(sView2, sInfo2, sInfo2.Tables[0], 1, _listCol, true, ref _dicCheckTinh, true);
            }

            //tinh thue phai noi trung trong tinh
            if (iCol == col12 || iCol == col15 || iCol == col16)
            {
                // These are the five summary columns recalculated between the two named tables.
                // Rows are matched by col09Ma on one side and colMaTinh on the other, which are
                // the same CC column.
                List<int> _listCol2 = new List<int>();
                _listCol2.Add(col14);
                _listCol2.Add(col15);
                _listCol2.Add(col16);
                _listCol2.Add(col17);
                _listCol2.Add(col18);

                GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView2, sInfo2, "01_1_QT_LNCL_1", "01_1_QT_LNCL_2", col09Ma, colMaTinh, _listCol2);
            }

            // Runs on every call that gets past the null check, even when neither branch above
            // ran. For example, an edit in column AI only reindexes table 1.
            GeneralFunctions.fpSpReindexingTableTemplate(sView2, sInfo2.Tables[1]);
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thực hiện kiểm tra dữ liệu 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Order matters. Each Validate call resets its tab colour from scratch, and only
                // afterwards are the levelWarning entries merged on top. Running the loop first
                // would let the validations overwrite its colours.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                //Bổ sung chỉ ra các tab lỗi
                int SheetIndex, iLevel;
                // Worked case: Validate_1 marks tab 1 pink. An entry {1: 1} leaves it pink,
                // because level 1 only changes white tabs, so the method returns false. An entry
                // {1: 0} resets it to white, and the method returns true.
                foreach (var item in levelWarning)
                {
                    SheetIndex = item.Key;
                    iLevel = item.Value;
                    // Tab colours act as the running error state. Pink means level 2 and yellow
                    // means level 1. A level-1 entry only turns the tab yellow if the tab is still
                    // white, so it never downgrades a pink tab. A tab already coloured keeps its
                    // colour for levels 1 and 2; any other level resets the tab to white.
                    if (iLevel == 2 && winFpSpread.TabStrip[SheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[SheetIndex].BackColor = Color.Pink;
                    else if (iLevel == 1 && winFpSpread.TabStrip[SheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[SheetIndex].BackColor = Color.Yellow;
                    else if (iLevel != 1 && iLevel != 2)
                        winFpSpread.TabStrip[SheetIndex].BackColor = Color.White;
                }

                //Nếu đủ lỗi thì return false
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                // Yellow tabs do not block, so warnings alone still return true. Any exception,
                // including a TabStrip index outside the tabs, returns false via the catch.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Kiểm tra dữ liệu 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // levelWarning is fixed at 0 here, so this method always resets tab 0 to white before
            // isValidDuLieuTK applies the caller's levels.
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int levelWarning = 0;

                if (levelWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Kiểm tra dữ liệu 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Captions are read from the last sheet at fixed zero-based rows in column E.
                // nameColTitle1 (row 21) labels errors on "01" rows, and nameColTitle2 (row 20)
                // labels errors on "02" rows.
                string title1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string title2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string nameColTitle1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string nameColTitle2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                int levelWarning = 0;
                int r, iRow;

                // A null second sheet info throws here. The catch logs it, and tab 1 keeps
                // whatever colour it had.
                HTKKCMCTableInfo table = sInfo.Tables[0];

                // DataLocationTemplateRowStart is one-based, hence the -1 on every Cells access.
                // One sheet row is checked per entry in RowsValues.
                for (iRow = table.Location.DataLocationTemplateRowStart, r = 0; r < table.RowsValues.Count; r++)
                {
                    // The old mark is removed before re-checking, so a cell that has been
                    // corrected loses its pink background on this pass.
                    HTKKFile.RemoveValidate(sView, iRow + r - 1, col08 - 1, false);
                    string mst = sView.Cells[iRow + r - 1, col08 - 1].Text.Trim();
                    string pCode = sView.Cells[iRow + r - 1, colMaLoai - 1].Text.Trim();

                    // An empty code column is never flagged, whatever the row type. Only rows of
                    // type "01" or "02" are checked; every other type passes unchecked.
                    if (!string.IsNullOrEmpty(mst))
                    {
                        // A "01" row needs 13 or 14 characters and must pass CheckMaSoThue. For
                        // example, a 10-character value fails the length test and is marked pink
                        // without calling the checker.
                        if (pCode == "01")
                        {
                            if (mst.Length == 13 || mst.Length == 14)
                            {
                                if (!ValidateBase.CheckMaSoThue(mst))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iRow + r - 1, col08 - 1, nameColTitle1, 0);
                                    levelWarning = 2;
                                }
                            }
                            else if (mst.Length != 13 && mst.Length != 14)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRow + r - 1, col08 - 1, nameColTitle1, 0);
                                levelWarning = 2;
                            }
                        }

                        // A "02" row needs exactly 5 characters and must pass CheckMaSoThue5So. A
                        // 6-character value is marked pink by length alone.
                        if (pCode == "02")
                        {
                            if (mst.Length == 5)
                            {
                                if (!ValidateBase.CheckMaSoThue5So(mst))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iRow + r - 1, col08 - 1, nameColTitle2, 0);
                                    levelWarning = 2;
                                }
                            }
                            else if (mst.Length != 5)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRow + r - 1, col08 - 1, nameColTitle2, 0);
                                levelWarning = 2;
                            }
                        }
                    }
                }

                // This loop only ever sets levelWarning to 2, so tab 1 ends pink when any row
                // failed and white otherwise.
                if (levelWarning == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelWarning == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm thực hiện clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Recomputes the appendix flag after a clear, using the declaration passed in
                // rather than the stored one.
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;

                // Dropping the snapshot keeps it from holding rows that existed before the clear.
                _listRowAndKeyOld.Clear();
                _listKeyAndRowTo.Clear();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thực hiện refresh dữ liệu Qt Lncl
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Uses the info stored by AutoBindData_0, because this method receives no
                // declaration argument.
                winFpSpread.Sheets[0].Cells[cellPhuLuc[1], cellPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;

                _listRowAndKeyOld.Clear();
                _listKeyAndRowTo.Clear();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Passes -1 so the full regroup branch runs and the summary table is rebuilt from
                // table 0.
                TongTheoTungTinh(winFpSpread, ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // After an import, the row snapshot is retaken only when a second sheet exists, so
                // it reflects the imported rows.
                if (ToKhaiInfo.SheetInfos[1] != null)
                    UpdateChoTongTheoTinhDuLieuCu_Pl01_1(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void UpdateChoTongTheoTinhDuLieuCu_Pl01_1(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // Only the keys, W and CC, are used below. The values mirror the mapping in
                // TongTheoTungTinh.
                Dictionary<int, int> _listCol = new Dictionary<int, int>();
                _listCol.Add(col09, colTenTinh);
                _listCol.Add(col09Ma, colMaTinh);

                // Assignment replaces the whole list rather than appending to it, so each call
                // holds only the current rows of table 0.
                _listRowAndKeyOld = GeneralFunctions.GetRowOnSViewCreateDictionary(sView, sInfo.Tables[0], _listCol.Keys.ToList());
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
