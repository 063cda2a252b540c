/*
 * Drives a VAT declaration form built on the FarPoint spread control, with a main tab on sheet 0
 * and up to three appendix tabs on sheets 1 to 3; an appendix is present when
 * ToKhaiInfo.SheetInfos[1], [2] or [3] is non-null. The host calls the bind, button, cell-change,
 * import, clear, refresh and validation hooks, and each hook rewrites the AK_11, AL_11 and AM_11
 * presence flags or recomputes main-tab cells: rows 47 to 50 of columns Q and Z, and columns C, L
 * and R of the main data table. AutoBindData_0 stores the declaration and period in _ToKhaiInfo
 * and _PeriodInfo, and Refresh_n, the recalculations and FinishImportXML read those fields instead
 * of their arguments, so it has to run first. A PeriodInfo.ThuHo value of "TH" changes which cells
 * are locked, routes appendix values into column L and stops the column Q copies. Validation marks
 * bad cells and whole tabs pink.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Xml;


namespace TAX.HTKK.Business
{
    /// <summary>
    /// Its only state is the fixed cell coordinates at the bottom and the two cached info objects,
    /// so one instance follows one bound declaration at a time.
    /// </summary>
    public class VatDeclaration04Tt80
    {
        /// <summary>
        /// Binds the main tab: it caches the arguments, passes header data to the two-level office
        /// check, writes one presence flag per appendix and then applies the "TH" locking rules.
        /// Any exception is logged and swallowed, so a failure part way leaves the later steps
        /// undone without telling the caller.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // These two fields are set only here; Refresh_n, FinishImportXML and the
                // recalculation helpers depend on them, and a hook called before binding reads
                // null.
                _ToKhaiInfo = ToKhaiInfo;
                _PeriodInfo = PeriodInfo;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo pl01_1 = ToKhaiInfo.SheetInfos[0];

                // Header data is fetched again by tax code rather than taken from TTinChung as
                // passed, and the fresh copy is what the office check receives.
                HTKKCMCTTinChungInfo tempTTinChung = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // ArrayCellId gives [column, row] with a zero-based row, so adding 1 passes the
                // row as a one-based number; cell11b and cell11bMa are passed as whole coordinate
                // pairs.
                GeneralFunctions.ThayDoiTinhTheoCQT2Cap(tempTTinChung, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cellct09[1] + 1, cell11a[1] + 1, cell11b, cell11bMa);

                // Each flag is 1 when that appendix exists and 0 otherwise; setLaiChiTieu34 later
                // compares the AL_11 and AM_11 texts against "1" to decide between "8" and "10" in
                // column R.
                sView.Cells[cellCoPl01_1[1], cellCoPl01_1[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                sView.Cells[cellCoPl01_2[1], cellCoPl01_2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
                sView.Cells[cellCoPl01_3[1], cellCoPl01_3[0]].Value = ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                // Locking runs after the flags because in non-"TH" mode it also empties columns C
                // and L of the main data table.
                lockMucAhoacB(sView, PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                // Errors are only logged here, unlike the button handlers, which log and rethrow.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// Opens the first Excel list template when the clicked cell is row 0, column 2; any other
        /// cell on the tab does nothing.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol) // bang ke PL 01-1 GTGT
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    // ShowBangKe shows its own message on failure, so the rethrow below is reached
                    // only by errors outside that call.
                    ShowBangKe("Bang_Ke_04_ND15_GTGT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same pattern as ButtonClick_1 for the second appendix, opening a different template from
        /// the same folder.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol) // bang ke PL 01-2 GTGT TT80
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_04_GiamThue_GTGT_23_24_GTGT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same pattern for the third appendix; only the template file name differs.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol) // bang ke PL 01-3 GTGT TT80
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_04_GiamThue_GTGT_NQ142_GTGT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Copies the named template from the excel folder under HTKKConfig.INTERFACE_TEMPLATES
        /// into the user's temp folder and opens the copy with the shell's file association. The
        /// packaged template itself is never opened, so changes the user makes to the opened
        /// workbook stay in the temp copy.
        /// </summary>
        private void ShowBangKe(string sFileName) // hien thi bang ke
        {
            try
            {

                // Path.GetTempPath returns a path ending in a directory separator, so plain
                // concatenation gives a valid file path.
                string tempDir = Path.GetTempPath() + sFileName;
                // Overwrite is true, so each click replaces the previous copy; if that copy is
                // still open and locked, File.Copy throws and control goes to the message below.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, tempDir, true);
                Process.Start(tempDir);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Errors are not rethrown; the user sees message "0433" in a modal dialog and the
                // caller carries on.
                frmMessage ErrorMessage = new frmMessage("0433", "3", "", "Thông báo");
                ErrorMessage.ShowDialog();
            }
        }

        /// <summary>
        /// Checks the main tab, sets its tab colour, then runs Validate_1 for the first appendix.
        /// Problems are reported by pink cells and tab colours; every path that returns gives true,
        /// and exceptions are logged and rethrown.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, 
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool bRet = true;
                int level = 0;

                // The caller's warning level for tab 0 is the starting value; when key 0 is
                // missing TryGetValue leaves 0. Any failed check below raises it to 2.
                levelWarning.TryGetValue(0, out level);
                SheetView sView = winFpSpread.Sheets[0];

                // The message texts come from cells on the sheet itself, so changing the sheet
                // layout changes which text is shown.
                int[] CELL_E26 = GeneralFunctions.ArrayCellId("E_26");
                int[] CELL_E27 = GeneralFunctions.ArrayCellId("E_27");
                int[] CELL_E28 = GeneralFunctions.ArrayCellId("E_28");
                int[] CELL_E29 = GeneralFunctions.ArrayCellId("E_29");
                int[] CELL_E30 = GeneralFunctions.ArrayCellId("E_30");
                int[] CELL_E31 = GeneralFunctions.ArrayCellId("E_31");
                int[] CELL_E17 = GeneralFunctions.ArrayCellId("E_17");
                string strMessageCode = HTKKFile.GetMessage(sView, CELL_E26);
                string strMessageLostInfo = HTKKFile.GetMessage(sView, CELL_E27);
                string strDataNotFound = HTKKFile.GetMessage(sView, CELL_E28);
                string strLocalA = HTKKFile.GetMessage(sView, CELL_E17);
                string strLocalA25 = HTKKFile.GetMessage(sView, CELL_E29);
                string strLocalB = HTKKFile.GetMessage(sView, CELL_E30);
                string strMaKeKhai = HTKKFile.GetMessage(sView, CELL_E31);
                
                HTKKCMCTTinChungInfo tempTTinChung = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // When the office check on rows C_21 and G_29 reports a problem, the tab is forced
                // to pink, with no separate cell message here.
                if (GeneralFunctions.CheckTinhTheoCQTDbhc(tempTTinChung, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cellct09[1] + 1, cell11a[1] + 1)) level = 2;

                // The cell at N_23 is only checked when it has text and the header's province code
                // differs from PeriodInfo.MaTinh; otherwise any content passes.
                string strMaNoiNop = sView.Cells[cellct10[1], cellct10[0]].Text;
                if (!string.IsNullOrEmpty(strMaNoiNop) && tempTTinChung.maTinhNNT != PeriodInfo.MaTinh)
                {
                    // The length chooses the rule: 10, 13 or 14 characters must pass
                    // ValidateBase.CheckMaSoThue; 5 characters must be numeric, so "12345" passes
                    // and "1234A" gets strDataNotFound; any other length, such as 7, gets
                    // strMessageCode.
                    if (strMaNoiNop.Length == 10 || strMaNoiNop.Length == 13 || strMaNoiNop.Length == 14)
                    {
                        // Kiem tra MST
                        if (!ValidateBase.CheckMaSoThue(strMaNoiNop))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellct10[1], cellct10[0], strMessageLostInfo, 0);
                            level = 2;
                        }
                    }
                    else if (strMaNoiNop.Length == 5)
                    {
                        // Kiem tra la so
                        if (!HTKKFormater.IsNumber(strMaNoiNop))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellct10[1], cellct10[0], strDataNotFound, 0);
                            level = 2;
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellct10[1], cellct10[0], strMessageCode, 0);
                        level = 2;
                    }
                }
                
                HTKKCMCSheetInfo TK_01_1 = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tblPL_01_1 = TK_01_1.Tables[0];
                // DataLocationTemplateRowStart is one-based, so subtracting 1 gives the zero-based
                // row of the first data row in column C.
                int iA_26 = tblPL_01_1.Location.DataLocationTemplateRowStart - 1;
                int iC = HTKKFile.ColumnLettersToIndex("C") - 1;

                // Xóa datavalidation tab A
                HTKKFile.RemoveValidate(sView, iA_26 + 1, iC, false);
                HTKKFile.RemoveValidate(sView, iA_26, iC, false);
                // The duplicate check runs only when the table has exactly two rows; for example
                // "A" and "A" mark both cells, and two empty cells also compare equal and are
                // marked.
                if (tblPL_01_1.RowsValues.Count == 2)
                {
                    string strA = sView.Cells[iA_26, iC].Text;
                    string strB = sView.Cells[iA_26 + 1, iC].Text;
                    if (strA == strB)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iA_26, iC, strMaKeKhai, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, iA_26 + 1, iC, strMaKeKhai, 0);
                        level = 2;
                    }
                }
                
                // Level 2 gives pink, level 1 yellow, and anything else white; only the first tab
                // of the strip is coloured here.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

                // The first appendix is checked after the main tab's colour is set, and it colours
                // tab 1 on its own.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                return bRet;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Clears one marking on the main tab, then, if the first appendix exists, checks every
        /// data row of every table in it: column C must have text, column D must convert to a
        /// non-zero number, and column E must have text. Each failing cell gets the same E_20
        /// message and raises the tab-1 level to 2.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // xử lý trên tab PL 01-1
                SheetView sView = winFpSpread.Sheets[0];
                SheetView pl01_1View = winFpSpread.Sheets[1];

                // Row index 46 is the one-based row 47, and the column is Z, which the
                // recalculations write.
                HTKKFile.RemoveValidateBackGround(sView, 46, HTKKFile.ColumnLettersToIndex("Z") - 1);

                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    int level = 0;
                    // The starting level for tab 1 comes from key 1; when the key is missing the
                    // level starts at 0.
                    levelWarning.TryGetValue(1, out level);
                    int MaHDCol = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int KyHieuMauColumn = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int KyHieuHD1 = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int LastColumn = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int ThueSuatColumn = HTKKFile.ColumnLettersToIndex("I") - 1;
                    // The message text is read from cell E_20 of the appendix sheet, not the main
                    // tab.
                    string strLocalMaHD = HTKKFile.GetMessage(pl01_1View, GeneralFunctions.ArrayCellId("E_20"));
                    HTKKCMCSheetInfo TK_01_1 = ToKhaiInfo.SheetInfos[1];
                    List<HTKKCMCTableInfo> Tables = TK_01_1.Tables;

                    int iRow = 0;
                    double thueDKTK_5_HH = 0;
                    double thueDKTK_5_DVRCIX = 0;
                    double thueDKTK_10_HH = 0;
                    double thueDKTK_10_DVRCIX = 0;

                    for (int iTable = 0; iTable < Tables.Count; iTable++)
                    {
                        // Each table has its own start row, and values are read by their position
                        // from that row, so the sheet rows must match the order of RowsValues.
                        iRow = Tables[iTable].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo tblInfo = Tables[iTable].RowsInfo;
                        List<HTKKCMCRowValue> tblValue = Tables[iTable].RowsValues;
                        thueDKTK_5_HH = 0;
                        thueDKTK_5_DVRCIX = 0;
                        thueDKTK_10_HH = 0;
                        thueDKTK_10_DVRCIX = 0;
                        for (int iRowValues = 0; iRowValues < tblValue.Count; iRowValues++)
                        {

                            // Earlier markings on the three checked columns are removed first, so
                            // a row corrected since the last run turns white again.
                            HTKKFile.RemoveValidate(pl01_1View, iRow + iRowValues, MaHDCol, false);
                            HTKKFile.RemoveValidate(pl01_1View, iRow + iRowValues, KyHieuMauColumn, false);
                            HTKKFile.RemoveValidate(pl01_1View, iRow + iRowValues, KyHieuHD1, false);
                            string MaHDValue = pl01_1View.Cells[iRow + iRowValues, MaHDCol].Text;
                            // An empty or non-numeric column D reads as 0 and is flagged below.
                            double soHoaDon = ConvertHelpers.ConvertToDouble(pl01_1View.Cells[iRow + iRowValues, KyHieuMauColumn].Value);
                            string mau = pl01_1View.Cells[iRow + iRowValues, KyHieuHD1].Text;
                            string strThueSuat = pl01_1View.Cells[iRow + iRowValues, ThueSuatColumn].Text;
                            string strThue = Convert.ToString(pl01_1View.Cells[iRow + iRowValues, LastColumn].Value);
                            if (strThueSuat == "1")
                            {
                                thueDKTK_5_HH = thueDKTK_5_HH + ConvertHelpers.ConvertToDouble(strThue);
                            }
                            else if (strThueSuat == "2")
                            {
                                thueDKTK_5_DVRCIX = thueDKTK_5_DVRCIX + ConvertHelpers.ConvertToDouble(strThue);
                            }
                            else if (strThueSuat == "3")
                            {
                                thueDKTK_10_HH = thueDKTK_10_HH + ConvertHelpers.ConvertToDouble(strThue);
                            }
                            else if (strThueSuat == "5")
                            {
                                thueDKTK_10_DVRCIX = thueDKTK_10_DVRCIX + ConvertHelpers.ConvertToDouble(strThue);
                            }

                            // An empty column C and an empty column E are each marked pink on
                            // their own cell.
                            if (String.IsNullOrEmpty(MaHDValue))
                            {
                                HTKKFile.SetNodeBackGroundPink(pl01_1View, iRow + iRowValues, MaHDCol, strLocalMaHD, 0);
                                level = 2;
                            }

                            // A value of 0 typed into column D is marked the same way as an empty
                            // cell.
                            if (soHoaDon == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(pl01_1View, iRow + iRowValues, KyHieuMauColumn, strLocalMaHD, 0);
                                level = 2;
                            }
                            
                            if (string.IsNullOrEmpty(mau))
                            {
                                HTKKFile.SetNodeBackGroundPink(pl01_1View, iRow + iRowValues, KyHieuHD1, strLocalMaHD, 0);
                                level = 2;
                            }
                        }
                    }

                    // When the first appendix is absent this block is skipped, so tab 1 keeps
                    // whatever colour it had.
                    if (level == 2)
                        winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Uses the local clock, so the default year changes at the local midnight of 1 January.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }
        /// <summary>
        /// Handles an edit on the main tab, with iRow and iCol given as one-based numbers, as the
        /// "- 1" when indexing shows. Any exception is logged and swallowed.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol) // cell change tab A
        {
            try
            {
                // Rows 47 to 50 are the zero-based rows 46 to 49 that the Z recalculations write.
                // The four calls run in order and each present source overwrites the previous one:
                // AJ is copied first, then AJ minus the first appendix's sums, then AL if the
                // second appendix exists, then AM if the third does. With only the second
                // appendix, column Z ends equal to AL; with the second and third, it ends equal to
                // AM.
                if (iRow >= 47 && iRow < 51)
                {
                    TinhLaiChiTieu23_25_27_29Default(winFpSpread, ToKhaiInfo);
                    TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
                    TinhLaiChiTieu23_25_27_29TheoPL01_2(winFpSpread, _ToKhaiInfo);
                    TinhLaiChiTieu23_25_27_29TheoPL01_3(winFpSpread, _ToKhaiInfo);
                }
                SheetView sView = winFpSpread.Sheets[0];
                // ColumnLettersToIndex gives 3 for "C", which matches the one-based iCol.
                int lastColumSoHD = HTKKFile.ColumnLettersToIndex("C");
                object strPL01_1Value = sView.Cells[(int)iRow - 1, lastColumSoHD - 1].Value;
                // An edit in column C re-evaluates the "8"/"10" switch in column R for that row.
                if (iCol == lastColumSoHD)
                    setLaiChiTieu34(winFpSpread.Sheets[0], _ToKhaiInfo, (int)iRow);
                // setLaiChiTieu34 runs before this call because TinhLaiChiTieu33_TK only fills
                // column L on rows whose column R already reads "8".
                if (iCol == lastColumSoHD && iRow > 50)
                {
                    TinhLaiChiTieu33_TK(winFpSpread, ToKhaiInfo, PeriodInfo, (int)iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on the first appendix, with one-based iRow and iCol. Nothing happens
        /// when that appendix is absent, and any exception is logged and swallowed.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol) // cell change PL01_1
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo TK = ToKhaiInfo.SheetInfos[1];
                int ThueSuatColumn = HTKKFile.ColumnLettersToIndex("E");
                int ThueSuatHangHoa = HTKKFile.ColumnLettersToIndex("I");
                if (TK != null)
                {
                    string curDetailThueSuat = sView.Cells[(int)iRow - 1, ThueSuatColumn - 1].Text;
                    // In collection-on-behalf mode ("TH"), only rate "10" (or the "10%" an Excel
                    // import writes) is kept as "10" in column I, and any other value is replaced
                    // with "0".
                    if (PeriodInfo.ThuHo == "TH")
                    {
                        if (curDetailThueSuat == "10" || curDetailThueSuat == "10%")
                        {
                            sView.Cells[(int)iRow - 1, ThueSuatHangHoa - 1].Value = "10";
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, ThueSuatHangHoa - 1].Value = "0";
                        }
                    }
                    // After any edit in any column, column Z of rows 47 to 50 is rebuilt from
                    // column AJ minus this appendix's sums.
                    TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }
        }

        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol) // cell change PL01_2
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo TK = ToKhaiInfo.SheetInfos[2];
                int KyHieu1Column = HTKKFile.ColumnLettersToIndex("D");
                int MaHD = HTKKFile.ColumnLettersToIndex("E");
                int ThueSuatHH = HTKKFile.ColumnLettersToIndex("I");
                if (TK != null)
                {
                    string curDetailThueSuat = sView.Cells[(int)iRow - 1, MaHD - 1].Text;
                    if (PeriodInfo.ThuHo == "TH")
                    {
                        if (curDetailThueSuat == "10")
                        {
                            sView.Cells[(int)iRow - 1, ThueSuatHH - 1].Value = "10";
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, ThueSuatHH - 1].Value = "0";
                        }
                        if (iCol == KyHieu1Column || iCol == MaHD)
                            TinhLaiChiTieu33_TK(winFpSpread, ToKhaiInfo, PeriodInfo, -1);
                    }
                    else
                    {
                        // An edit in column D refreshes only the Q row that matches the row's
                        // code, so code "3" updates Q49 alone.
                        if (iCol == KyHieu1Column)
                        {
                            string strThueSuatHH = sView.Cells[(int)iRow - 1, ThueSuatHH - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(strThueSuatHH))
                            {
                                TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, PeriodInfo, strThueSuatHH);
                            }
                        }
                        // An edit in column E passes an empty code, which makes
                        // TinhLaiChiTieu22_den_28_TK refresh all four Q rows.
                        if (iCol == MaHD)
                        {
                            string strThueSuatHH = sView.Cells[(int)iRow - 1, ThueSuatHH - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(strThueSuatHH))
                            {
                                TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, PeriodInfo, "");
                            }
                        }
                    }
                    // Runs in both modes and sets Z47 to Z50 from column AL; the cached
                    // _ToKhaiInfo is passed rather than the argument.
                    TinhLaiChiTieu23_25_27_29TheoPL01_2(winFpSpread, _ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same logic as CellChange_2 for the third appendix on sheet 3, ending by copying column
        /// AM into Z47 to Z50.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol) // cell change PL01_3
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo TK = ToKhaiInfo.SheetInfos[3];
                int KyHieu1Column = HTKKFile.ColumnLettersToIndex("D");
                int MaHD = HTKKFile.ColumnLettersToIndex("E");
                int ThueSuatHH = HTKKFile.ColumnLettersToIndex("I");
                if (TK != null)
                {
                    string curDetailThueSuat = sView.Cells[(int)iRow - 1, MaHD - 1].Text;
                    if (PeriodInfo.ThuHo == "TH")
                    {
                        if (curDetailThueSuat == "10")
                        {
                            sView.Cells[(int)iRow - 1, ThueSuatHH - 1].Value = "10";
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, ThueSuatHH - 1].Value = "0";
                        }
                        if (iCol == KyHieu1Column || iCol == MaHD)
                            TinhLaiChiTieu33_TK(winFpSpread, ToKhaiInfo, PeriodInfo, -1);
                    }
                    else
                    {
                        if (iCol == KyHieu1Column)
                        {
                            string strThueSuatHH = sView.Cells[(int)iRow - 1, ThueSuatHH - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(strThueSuatHH))
                            {
                                TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, PeriodInfo, strThueSuatHH);
                            }
                        }
                        if (iCol == MaHD)
                        {
                            string strThueSuatHH = sView.Cells[(int)iRow - 1, ThueSuatHH - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(strThueSuatHH))
                            {
                                TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, PeriodInfo, "");
                            }
                        }
                    }
                    TinhLaiChiTieu23_25_27_29TheoPL01_3(winFpSpread, _ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an XML import, it reapplies the locks, rewrites column E of the first appendix
        /// from the code list, and reruns the recalculations for all three appendices. Exceptions
        /// are logged and rethrown.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo) // finish import XML
        {
            try
            {
                // The cached _PeriodInfo is used because this hook receives no period; outside
                // "TH" mode this also empties columns C and L of the main data table.
                lockMucAhoacB(winFpSpread.Sheets[0], _PeriodInfo, ToKhaiInfo);

                HTKKCMCSheetInfo pl01_1 = ToKhaiInfo.SheetInfos[1];
                SheetView sPL01_1 = winFpSpread.Sheets[1];
                if (pl01_1 != null)
                {
                    List<HTKKCMCTableInfo> Tables = pl01_1.Tables;
                    int MaHDCol = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int KyHieuMauColumn = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int ThueSuatColumn = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int ThueSuatHangHoaColumn = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int iRow = 0;
                    for (int iTable = 0; iTable < Tables.Count; iTable++)
                    {
                        iRow = Tables[iTable].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo tblInfo = Tables[iTable].RowsInfo;
                        List<HTKKCMCRowValue> tblValue = Tables[iTable].RowsValues;
                        for (int iRowValues = 0; iRowValues < tblValue.Count; iRowValues++)
                        {
                            string strThueSuat = sPL01_1.Cells[iRow + iRowValues, MaHDCol].Text;
                            string strThueSuatHH = sPL01_1.Cells[iRow + iRowValues, ThueSuatHangHoaColumn].Text;
                            // Column E is rebuilt from the code in column I; a code missing from
                            // the list gives an empty column E.
                            sPL01_1.Cells[iRow + iRowValues, ThueSuatColumn].Text = getTenThueSuat(strThueSuatHH);
                        }
                    }
                    TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
                }
                // The second appendix is processed before the third, so when both exist the
                // third's values are left in columns Q and Z.
                TinhLaiThueSuat(winFpSpread, ToKhaiInfo);
                TinhLaiThueSuat_PL01_3(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Finds the display text for a code in DM_thue_suat_GTGT.xml. Each Item element's Value
        /// attribute is split on "###"; the first piece whose token 0 equals the code returns token
        /// 1. For example, Value "X###Y" with code "X" returns "Y", and when nothing matches the
        /// result is an empty string. The file is read and parsed again on every call.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string strRet = "";
            XmlDataDocument doc = new XmlDataDocument();
            // With no resolver, the loader does not fetch external resources that the file refers
            // to.
            doc.XmlResolver = null;
            // FileMode.Open throws when the file is missing, and the exception goes up to the
            // caller.
            using (FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + "\\DM_thue_suat_GTGT.xml", FileMode.Open, FileAccess.Read))
            {
                doc.Load(fs);
            }
            XmlNodeList ndlst = doc.GetElementsByTagName("Item");
            Dictionary<string, string> dicProvince = new Dictionary<string, string>();
            foreach (XmlNode node in ndlst)
            {
                // An Item without a Value attribute makes this indexer return null, and reading
                // .Value then throws.
                string input = node.Attributes["Value"].Value;
                // "#" has no special meaning in a regular expression, so this splits on the
                // literal three-character separator.
                string[] tokens = Regex.Split(input, "###");
                // Entries with fewer than two pieces are skipped rather than matched.
                if (tokens.Length >= 2)
                {
                    if (maThueSuat == tokens[0])
                    {
                        strRet = tokens[1];
                        break;
                    }
                }
            }
            return strRet;
        }
        /// <summary>
        /// Empty hook: nothing runs before binding.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo) // PreBindData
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
        /// After an Excel import, rebuilds column E of the first appendix's first table from the
        /// code in column I, then recalculates. It has no try/catch, so any error reaches the
        /// caller.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            SheetView sView_pl01_1 = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo pl01_1 = ToKhaiInfo.SheetInfos[1];
            int ThueSuatColumn = HTKKFile.ColumnLettersToIndex("E");
            int ThueSuatHH = HTKKFile.ColumnLettersToIndex("I");
            if (pl01_1 != null)
            {
                for (int i = 0; i < pl01_1.Tables[0].RowsValues.Count; i++)
                {
                    // Row index is the one-based template start plus i, minus 1; only Tables[0] is
                    // covered here, unlike FinishImportXML, which walks every table.
                    string curThueSuatHangHoa = sView_pl01_1.Cells[pl01_1.Tables[0].Location.DataLocationTemplateRowStart + i - 1, ThueSuatHH - 1].Text.Trim();
                    if (PeriodInfo.ThuHo == "TH")
                    {
                        if (curThueSuatHangHoa == "10")
                        {
                            sView_pl01_1.Cells[pl01_1.Tables[0].Location.DataLocationTemplateRowStart + i - 1, ThueSuatColumn - 1].Value = "10%";
                        }
                        else
                        {
                            sView_pl01_1.Cells[pl01_1.Tables[0].Location.DataLocationTemplateRowStart + i - 1, ThueSuatColumn - 1].Value = "";
                            sView_pl01_1.Cells[pl01_1.Tables[0].Location.DataLocationTemplateRowStart + i - 1, ThueSuatHH - 1].Text = "0";
                        }
                    }
                    else
                    {
                        if (ConvertHelpers.ConvertToDouble(curThueSuatHangHoa) == 1 || ConvertHelpers.ConvertToDouble(curThueSuatHangHoa) == 2 || ConvertHelpers.ConvertToDouble(curThueSuatHangHoa) == 3 || ConvertHelpers.ConvertToDouble(curThueSuatHangHoa) == 5)
                        {
                            sView_pl01_1.Cells[pl01_1.Tables[0].Location.DataLocationTemplateRowStart + i - 1, ThueSuatColumn - 1].Value = curThueSuatHangHoa + "%";
                        }
                        else
                        {
                            sView_pl01_1.Cells[pl01_1.Tables[0].Location.DataLocationTemplateRowStart + i - 1, ThueSuatColumn - 1].Value = "";
                            sView_pl01_1.Cells[pl01_1.Tables[0].Location.DataLocationTemplateRowStart + i - 1, ThueSuatHH - 1].Text = "0";
                        }
                    }
                }
                
                TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
            }
            TinhLaiThueSuat(winFpSpread, ToKhaiInfo);
            TinhLaiThueSuat_PL01_3(winFpSpread, ToKhaiInfo);
        }
        /// <summary>
        /// Runs after the first appendix is cleared: the flag follows whether SheetInfos[1] is
        /// still present. When it is gone, the recalculation returns early and Z47 to Z50 keep
        /// their last values. Errors are logged only.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo) // Clear data PL01_1
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPl01_1[1], cellCoPl01_1[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The flag is written before setLaiChiTieu34 runs because that method reads the AL_11
        /// text; with "0" there and no third appendix, every "8" in column R goes back to "10".
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo) // Clear data PL01_2
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPl01_2[1], cellCoPl01_2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
                TinhLaiChiTieu23_25_27_29TheoPL01_2(winFpSpread, _ToKhaiInfo);
                setLaiChiTieu34(winFpSpread.Sheets[0], _ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same order as ClearData_2, using AM_11 and column AM for the third appendix.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo) // Clear data PL01_3
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPl01_3[1], cellCoPl01_3[0]].Value = ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                TinhLaiChiTieu23_25_27_29TheoPL01_3(winFpSpread, _ToKhaiInfo);
                setLaiChiTieu34(winFpSpread.Sheets[0], _ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Uses the cached _ToKhaiInfo; the actionType argument has no effect on what runs.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType) // refresh PL01_1
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPl01_1[1], cellCoPl01_1[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same order as ClearData_2: the flag first, then Z from AL, then the column R switch over
        /// all rows.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, int actionType) // refresh PL01_2
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPl01_2[1], cellCoPl01_2[0]].Value = _ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
                TinhLaiChiTieu23_25_27_29TheoPL01_2(winFpSpread, _ToKhaiInfo);
                setLaiChiTieu34(winFpSpread.Sheets[0], _ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Refresh for the third appendix, in the same flag, recalculation and column R order.
        /// </summary>
        public void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPl01_3[1], cellCoPl01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                TinhLaiChiTieu23_25_27_29TheoPL01_3(winFpSpread, _ToKhaiInfo);
                setLaiChiTieu34(winFpSpread.Sheets[0], _ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sums column G of the first appendix by the code in column I, then writes into column Z
        /// of rows 47 to 50 the AJ value minus the matching sum. Codes map as "1" to row 47, "5" to
        /// row 48, "3" to row 49 and "2" to row 50. For example, AJ47 = 1,000,000 with code "1"
        /// rows of 200,000 and 300,000 gives Z47 = 500,000. Errors are logged only.
        /// </summary>
        public void TinhLaiChiTieu23_25_27_29TheoPL(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo PL_01_1 = ToKhaiInfo.SheetInfos[1];
                // With no first appendix, column Z is left as it is.
                if (PL_01_1 == null)
                    return;
                SheetView sPL_01_1View = winFpSpread.Sheets[1];
                int MaHDCol = HTKKFile.ColumnLettersToIndex("C") - 1;
                int KyHieuMauColumn = HTKKFile.ColumnLettersToIndex("D") - 1;
                int KyHieuHD1 = HTKKFile.ColumnLettersToIndex("E") - 1;
                int LastColumn = HTKKFile.ColumnLettersToIndex("G") - 1;
                int ThueSuatColumn = HTKKFile.ColumnLettersToIndex("I") - 1;
                int tongHHDichVuColumn = HTKKFile.ColumnLettersToIndex("Z");
                
                List<HTKKCMCTableInfo> Tables = PL_01_1.Tables;

                double totalValue5 = 0;
                double totalValue10 = 0;
                double totalValue_8_HH = 0;
                double totalValue_8_DVRCNX = 0;

                int iRow = 0;

                for (int iTable = 0; iTable < Tables.Count; iTable++)
                {
                    iRow = Tables[iTable].Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo tblInfo = Tables[iTable].RowsInfo;
                    List<HTKKCMCRowValue> tblValue = Tables[iTable].RowsValues;

                    totalValue5 = 0;
                    totalValue10 = 0;
                    totalValue_8_HH = 0;
                    totalValue_8_DVRCNX = 0;

                    for (int iRowValues = 0; iRowValues < tblValue.Count; iRowValues++)
                    {
                        string strThueSuat = sPL_01_1View.Cells[iRow + iRowValues, ThueSuatColumn].Text;
                        // A cell with a null Value makes ToString throw; the catch logs it and no
                        // Z cell is written.
                        string LastColumnValue = sPL_01_1View.Cells[iRow + iRowValues, LastColumn].Value.ToString();

                        if (strThueSuat == "1")
                        {
                            totalValue5 = totalValue5 + ConvertHelpers.ConvertToDouble(LastColumnValue);
                        }
                        else if (strThueSuat == "2")
                        {
                            totalValue_8_DVRCNX = totalValue_8_DVRCNX + ConvertHelpers.ConvertToDouble(LastColumnValue);
                        }
                        else if (strThueSuat == "3")
                        {
                            totalValue10 = totalValue10 + ConvertHelpers.ConvertToDouble(LastColumnValue);
                        }
                        else if (strThueSuat == "5")
                        {
                            totalValue_8_HH = totalValue_8_HH + ConvertHelpers.ConvertToDouble(LastColumnValue);
                        }
                    }
                }

                double tongThueTK5 = ConvertHelpers.ConvertToDouble(sView.Cells[46, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double tongHangHoaDVTK5 = ConvertHelpers.ConvertToDouble(sView.Cells[46, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);

                double tongThueTK10 = ConvertHelpers.ConvertToDouble(sView.Cells[47, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double tongHangHoaDVTK10 = ConvertHelpers.ConvertToDouble(sView.Cells[47, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);

                double tongThueHangTonTK5 = ConvertHelpers.ConvertToDouble(sView.Cells[48, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double tongHangHoaDVHangTonTK5 = ConvertHelpers.ConvertToDouble(sView.Cells[48, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);
                double tongThueHangTonTK10 = ConvertHelpers.ConvertToDouble(sView.Cells[49, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double tongHangHoaDVHangTonTK10 = ConvertHelpers.ConvertToDouble(sView.Cells[49, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);

                // The subtraction pairs rows and codes in the same order that
                // TinhLaiChiTieu22_den_28_TK uses for column Q.
                double tongThueTK5_8_HH = tongHangHoaDVTK5 - totalValue5;
                double tongHangHoaDV_TK5_8_DVRCNX = tongHangHoaDVTK10 - totalValue_8_HH;
                double tongThue_TK10 = tongHangHoaDVHangTonTK5 - totalValue10;
                double tongHangHoaDVHT_TK10 = tongHangHoaDVHangTonTK10 - totalValue_8_DVRCNX;

                // The one-based "Z" index minus 1 addresses the same column that was read above.
                sView.Cells[46, tongHHDichVuColumn - 1].Value = tongThueTK5_8_HH;
                sView.Cells[47, tongHHDichVuColumn - 1].Value = tongHangHoaDV_TK5_8_DVRCNX;
                sView.Cells[48, tongHHDichVuColumn - 1].Value = tongThue_TK10;
                sView.Cells[49, tongHHDichVuColumn - 1].Value = tongHangHoaDVHT_TK10;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies column AJ into column Z for rows 47 to 50 as raw cell values without conversion.
        /// CellChange_0 calls it first so that later recalculations start from AJ.
        /// </summary>
        public void TinhLaiChiTieu23_25_27_29Default(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int tongHHDichVuColumn = HTKKFile.ColumnLettersToIndex("Z");
                int HHDVTKN = HTKKFile.ColumnLettersToIndex("AJ");
                SheetView sView = winFpSpread.Sheets[0];
                sView.Cells[46, tongHHDichVuColumn - 1].Value = sView.Cells[46, HHDVTKN - 1].Value;
                sView.Cells[47, tongHHDichVuColumn - 1].Value = sView.Cells[47, HHDVTKN - 1].Value;
                sView.Cells[48, tongHHDichVuColumn - 1].Value = sView.Cells[48, HHDVTKN - 1].Value;
                sView.Cells[49, tongHHDichVuColumn - 1].Value = sView.Cells[49, HHDVTKN - 1].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// When the second appendix exists, sets Z47 to Z50 to column AL of the same rows,
        /// converted to double; otherwise it does nothing.
        /// </summary>
        public void TinhLaiChiTieu23_25_27_29TheoPL01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo PL_01_2 = ToKhaiInfo.SheetInfos[2];
                if (PL_01_2 == null)
                    return;
                SheetView sPL_01_2View = winFpSpread.Sheets[2];
                sView.Cells[46, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[46, HTKKFile.ColumnLettersToIndex("AL") - 1].Value);
                sView.Cells[47, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[47, HTKKFile.ColumnLettersToIndex("AL") - 1].Value);
                sView.Cells[48, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[48, HTKKFile.ColumnLettersToIndex("AL") - 1].Value);
                sView.Cells[49, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[49, HTKKFile.ColumnLettersToIndex("AL") - 1].Value);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Same as the second-appendix version, taking column AM when the third appendix exists.
        /// </summary>
        public void TinhLaiChiTieu23_25_27_29TheoPL01_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo PL_01_3 = ToKhaiInfo.SheetInfos[3];
                if (PL_01_3 == null)
                    return;
                SheetView sPL_01_3View = winFpSpread.Sheets[3];
                sView.Cells[46, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[46, HTKKFile.ColumnLettersToIndex("AM") - 1].Value);
                sView.Cells[47, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[47, HTKKFile.ColumnLettersToIndex("AM") - 1].Value);
                sView.Cells[48, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[48, HTKKFile.ColumnLettersToIndex("AM") - 1].Value);
                sView.Cells[49, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[49, HTKKFile.ColumnLettersToIndex("AM") - 1].Value);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Switches column R of the main data table between "10" and "8" from the AL_11 and AM_11
        /// flags. If either flag reads "1", "10" becomes "8"; if neither does, "8" becomes "10";
        /// any other text is left alone. A negative iRow processes every data row of table 0, and
        /// any other value is a one-based row. It has no try/catch.
        /// </summary>
        public void setLaiChiTieu34(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow)
        {
            int[] CELL_AL_11 = GeneralFunctions.ArrayCellId("AL_11");
            int[] CELL_AM_11 = GeneralFunctions.ArrayCellId("AM_11");
            int lastColumn = HTKKFile.ColumnLettersToIndex("R");

            string strCoPL01_2 = sView.Cells[CELL_AL_11[1], CELL_AL_11[0]].Text;
            string strCoPL01_3 = sView.Cells[CELL_AM_11[1], CELL_AM_11[0]].Text;
            if (iRow < 0)
            {
                HTKKCMCSheetInfo pl01_1 = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tblPL_01_1 = pl01_1.Tables[0];
                // Despite its name, this holds the one-based start row, so subtracting 1 gives the
                // zero-based row.
                int iCol_1 = tblPL_01_1.Location.DataLocationTemplateRowStart;
                for (int iRow_1 = 0; iRow_1 < tblPL_01_1.RowsValues.Count; iRow_1++)
                {
                    string strCh34 = sView.Cells[iCol_1 + iRow_1 - 1, lastColumn - 1].Text;
                    if ((strCoPL01_2 == "1" || strCoPL01_3 == "1") && strCh34 == "10")
                        sView.Cells[iCol_1 + iRow_1 - 1, lastColumn - 1].Text = "8";
                    else if ((strCoPL01_2 != "1" && strCoPL01_3 != "1") && strCh34 == "8")
                        sView.Cells[iCol_1 + iRow_1 - 1, lastColumn - 1].Text = "10";
                }
            }
            else
            {
                string strCh34 = sView.Cells[iRow - 1, lastColumn - 1].Text;
                if ((strCoPL01_2 == "1" || strCoPL01_3 == "1") && strCh34 == "10")
                    sView.Cells[iRow - 1, lastColumn - 1].Text = "8";
                else if ((strCoPL01_2 != "1" && strCoPL01_3 != "1") && strCh34 == "8")
                    sView.Cells[iRow - 1, lastColumn - 1].Text = "10";
            }
        }
        /// <summary>
        /// Applies the "TH" mode rules to the main tab. In "TH" mode it ticks the cell at row index
        /// 6, column H, locks and zeroes K47 and Q47 to Q50, zeroes Z47 to Z50, and unlocks columns
        /// C and L of each data row. Otherwise it unticks that cell, unlocks K47 and Q47 to Q50
        /// with their values kept, and locks and empties columns C and L, so their contents are
        /// lost every time.
        /// </summary>
        public void lockMucAhoacB(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo) // thu ho thi khoa 
        {
            HTKKCMCSheetInfo pl01_1 = ToKhaiInfo.SheetInfos[0];
            string MaCell3 = "K_47###Q_47###Q_48###Q_49###Q_50";
            string MaCell4 = "Z_47###Z_48###Z_49###Z_50";
            string MaCellSepa = "###";
            // Splitting on "###" turns each list into single cell ids that ArrayCellId resolves to
            // [column, row].
            string[] tokensCell3 = MaCell3.Split(new string[] { MaCellSepa }, StringSplitOptions.None);
            string[] tokensCell4 = MaCell4.Split(new string[] { MaCellSepa }, StringSplitOptions.None);
            if (PeriodInfo.ThuHo.Equals("TH"))
            {
                sView.Cells[6, HTKKFile.ColumnLettersToIndex("H") - 1].Value = true;
                for (int j = 0; j < tokensCell3.Length; j++)
                {
                    int[] cell = GeneralFunctions.ArrayCellId(tokensCell3[j]);
                    sView.Cells[cell[1], cell[0]].Locked = true;
                    sView.Cells[cell[1], cell[0]].Value = 0;
                }
                for (int j = 0; j < tokensCell4.Length; j++)
                {
                    int[] cell = GeneralFunctions.ArrayCellId(tokensCell4[j]);
                    // Column Z is zeroed but not locked, so later Z recalculations can still write
                    // it.
                    sView.Cells[cell[1], cell[0]].Value = 0;
                }
                HTKKCMCTableInfo tblPL_01_1 = pl01_1.Tables[0];
                int iL = tblPL_01_1.Location.DataLocationTemplateRowStart - 1;
                int iCol = HTKKFile.ColumnLettersToIndex("L") - 1;
                int iTenHang = HTKKFile.ColumnLettersToIndex("C") - 1;
                for (int iRow = 0; iRow < tblPL_01_1.RowsValues.Count; iRow++)
                {
                    // Mo khoa cot L tab A
                    sView.Cells[iL + iRow, iCol].Locked = false;
                    // Mo khoa cot C tab A
                    sView.Cells[iL + iRow, iTenHang].Locked = false;

                }
            }
            else
            {
                sView.Cells[6, HTKKFile.ColumnLettersToIndex("H") - 1].Value = false;
                for (int j = 0; j < tokensCell3.Length; j++)
                {
                    int[] cell = GeneralFunctions.ArrayCellId(tokensCell3[j]);
                    sView.Cells[cell[1], cell[0]].Locked = false;
                }
                HTKKCMCTableInfo tblPL_01_1 = pl01_1.Tables[0];
                int iL = tblPL_01_1.Location.DataLocationTemplateRowStart - 1;
                int iCol = HTKKFile.ColumnLettersToIndex("L") - 1;
                int iTenHang = HTKKFile.ColumnLettersToIndex("C") - 1;
                for (int iRow = 0; iRow < tblPL_01_1.RowsValues.Count; iRow++)
                {
                    // Khoa cot L tab A
                    sView.Cells[iL + iRow, iCol].Locked = true;
                    // Khoa cot C tab A
                    sView.Cells[iL + iRow, iTenHang].Locked = true;

                    // Xoa gia tri tab A
                    sView.Cells[iL + iRow, iTenHang].Value = "";
                    // Column C is cleared to an empty string and column L to 0, which the column R
                    // and L logic then sees as blank input.
                    sView.Cells[iL + iRow, iCol].Value = 0;
                }
            }
        }
        public void TinhLaiThueSuat(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView sPL_01_1 = winFpSpread.Sheets[2];
            HTKKCMCSheetInfo pl01_1 = ToKhaiInfo.SheetInfos[2];
            if (pl01_1 == null)
                return;
            int KyHieu1Column = HTKKFile.ColumnLettersToIndex("E");
            int ThueSuatColumn = HTKKFile.ColumnLettersToIndex("I");
            HTKKCMCTableInfo tblPL_01_1 = pl01_1.Tables[0];
            int iRow_ThueSuat = tblPL_01_1.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < tblPL_01_1.RowsValues.Count; i++)
            {
                string curThueSuat = sPL_01_1.Cells[iRow_ThueSuat + i - 1, ThueSuatColumn - 1].Text.Trim();
                if (String.IsNullOrEmpty(curThueSuat))
                {
                    string curMauHD = sPL_01_1.Cells[iRow_ThueSuat + i - 1, KyHieu1Column - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(curMauHD))
                    {
                        sPL_01_1.Cells[iRow_ThueSuat + i - 1, ThueSuatColumn - 1].Text = curMauHD;
                    }
                }
            }
            TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, _PeriodInfo, "");
            TinhLaiChiTieu23_25_27_29TheoPL01_2(winFpSpread, _ToKhaiInfo);
        }
        /// <summary>
        /// Same as TinhLaiThueSuat for the third appendix, except that it walks the second table,
        /// Tables[1], which must exist, and ends by copying column AM into Z.
        /// </summary>
        public void TinhLaiThueSuat_PL01_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView sPL_01_1 = winFpSpread.Sheets[3];
            HTKKCMCSheetInfo pl01_1 = ToKhaiInfo.SheetInfos[3];
            if (pl01_1 == null)
                return;
            int KyHieu1Column = HTKKFile.ColumnLettersToIndex("E");
            int ThueSuatColumn = HTKKFile.ColumnLettersToIndex("I");
            HTKKCMCTableInfo tblPL_01_1 = pl01_1.Tables[1];
            int iRow_ThueSuat = tblPL_01_1.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < tblPL_01_1.RowsValues.Count; i++)
            {
                string curThueSuat = sPL_01_1.Cells[iRow_ThueSuat + i - 1, ThueSuatColumn - 1].Text.Trim();
                if (String.IsNullOrEmpty(curThueSuat))
                {
                    string curMauHD = sPL_01_1.Cells[iRow_ThueSuat + i - 1, KyHieu1Column - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(curMauHD))
                    {
                        sPL_01_1.Cells[iRow_ThueSuat + i - 1, ThueSuatColumn - 1].Text = curMauHD;
                    }
                }
            }
            TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, _PeriodInfo, "");
            TinhLaiChiTieu23_25_27_29TheoPL01_3(winFpSpread, _ToKhaiInfo);
        }
        /// <summary>
        /// Outside "TH" mode, copies four fixed row-9 cells of each present appendix into Q47 to
        /// Q50 of the main tab: code "1" takes I9 into Q47, "5" L9 into Q48, "3" K9 into Q49, "2"
        /// J9 into Q50. An empty code copies all four, and any other code copies nothing. The third
        /// appendix is handled after the second, so its values win when both exist.
        /// </summary>
        public void TinhLaiChiTieu22_den_28_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, string valueMaThueSuat)
        {
            int[] CELL_Q_47 = GeneralFunctions.ArrayCellId("Q_47");
            int[] CELL_Q_48 = GeneralFunctions.ArrayCellId("Q_48");
            int[] CELL_Q_49 = GeneralFunctions.ArrayCellId("Q_49");
            int[] CELL_Q_50 = GeneralFunctions.ArrayCellId("Q_50");
            int[] CELL_I_47_HH = GeneralFunctions.ArrayCellId("I_9");
            int[] CELL_J_47_DV = GeneralFunctions.ArrayCellId("J_9");
            int[] CELL_K_47_HH = GeneralFunctions.ArrayCellId("K_9");
            int[] CELL_L_47_DV = GeneralFunctions.ArrayCellId("L_9");
            // These point at the same I9 to L9 cells as the four above; they are read from sheet 3
            // instead of sheet 2.
            int[] CELL_I_47_HH_HT_0 = GeneralFunctions.ArrayCellId("I_9");
            int[] CELL_J_47_DV_HT_0 = GeneralFunctions.ArrayCellId("J_9");
            int[] CELL_K_47_HH_HT_0 = GeneralFunctions.ArrayCellId("K_9");
            int[] CELL_L_47_DV_HT_0 = GeneralFunctions.ArrayCellId("L_9");
            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo pl01_2 = ToKhaiInfo.SheetInfos[2];
            HTKKCMCSheetInfo pl01_3 = ToKhaiInfo.SheetInfos[3];
            if (pl01_2 != null && !PeriodInfo.ThuHo.Equals("TH"))
            {
                SheetView sPL01_2 = winFpSpread.Sheets[2];
                if (valueMaThueSuat == "1" || valueMaThueSuat == "")
                    sView.Cells[CELL_Q_47[1], CELL_Q_47[0]].Value = sPL01_2.Cells[CELL_I_47_HH[1], CELL_I_47_HH[0]].Value;
                if (valueMaThueSuat == "5" || valueMaThueSuat == "")
                    sView.Cells[CELL_Q_48[1], CELL_Q_48[0]].Value = sPL01_2.Cells[CELL_L_47_DV[1], CELL_L_47_DV[0]].Value;
                if (valueMaThueSuat == "3" || valueMaThueSuat == "")
                    sView.Cells[CELL_Q_49[1], CELL_Q_49[0]].Value = sPL01_2.Cells[CELL_K_47_HH[1], CELL_K_47_HH[0]].Value;
                if (valueMaThueSuat == "2" || valueMaThueSuat == "")
                    sView.Cells[CELL_Q_50[1], CELL_Q_50[0]].Value = sPL01_2.Cells[CELL_J_47_DV[1], CELL_J_47_DV[0]].Value;
            }
            if (pl01_3 != null && !PeriodInfo.ThuHo.Equals("TH"))
            {
                SheetView sPL01_3 = winFpSpread.Sheets[3];
                if (valueMaThueSuat == "1" || valueMaThueSuat == "")
                    sView.Cells[CELL_Q_47[1], CELL_Q_47[0]].Value = sPL01_3.Cells[CELL_I_47_HH_HT_0[1], CELL_I_47_HH_HT_0[0]].Value;
                if (valueMaThueSuat == "5" || valueMaThueSuat == "")
                    sView.Cells[CELL_Q_48[1], CELL_Q_48[0]].Value = sPL01_3.Cells[CELL_L_47_DV_HT_0[1], CELL_L_47_DV_HT_0[0]].Value;
                if (valueMaThueSuat == "3" || valueMaThueSuat == "")
                    sView.Cells[CELL_Q_49[1], CELL_Q_49[0]].Value = sPL01_3.Cells[CELL_K_47_HH_HT_0[1], CELL_K_47_HH_HT_0[0]].Value;
                if (valueMaThueSuat == "2" || valueMaThueSuat == "")
                    sView.Cells[CELL_Q_50[1], CELL_Q_50[0]].Value = sPL01_3.Cells[CELL_J_47_DV_HT_0[1], CELL_J_47_DV_HT_0[0]].Value;
            }
        }

        /// <summary>
        /// In "TH" mode only, copies cell N9 of each present appendix into column L of the main
        /// data table on rows whose trimmed column R is "8". A negative iRow covers every row of
        /// table 0, and any other value is one one-based row. The third appendix runs last, so with
        /// both present, column L ends with sheet 3's N9.
        /// </summary>
        public void TinhLaiChiTieu33_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, int iRow)
        {
            int MaThueSuatColumn = HTKKFile.ColumnLettersToIndex("L");
            int KetQuaThueSuat = HTKKFile.ColumnLettersToIndex("R");
            // PL01_2
            int[] CELL_MaThueSuat_PL01_2 = GeneralFunctions.ArrayCellId("N_9");
            // PL01_3
            int[] CELL_MaThueSuat_PL01_3 = GeneralFunctions.ArrayCellId("N_9");
            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo TK_01_1 = ToKhaiInfo.SheetInfos[0];
            HTKKCMCSheetInfo pl01_2 = ToKhaiInfo.SheetInfos[2];
            HTKKCMCSheetInfo pl01_3 = ToKhaiInfo.SheetInfos[3];
            if (pl01_2 != null && PeriodInfo.ThuHo.Equals("TH"))
            {
                SheetView sPL01_2 = winFpSpread.Sheets[2];
                HTKKCMCTableInfo table = TK_01_1.Tables[0];
                int iRow_MaThueSuat = table.Location.DataLocationTemplateRowStart;
                if (iRow < 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        string strMaThueSuat = sView.Cells[iRow_MaThueSuat + i - 1, KetQuaThueSuat - 1].Text.Trim();
                        if (strMaThueSuat == "8")
                        {
                            sView.Cells[iRow_MaThueSuat + i - 1, MaThueSuatColumn - 1].Value = sPL01_2.Cells[CELL_MaThueSuat_PL01_2[1], CELL_MaThueSuat_PL01_2[0]].Value;
                        }
                    }
                }
                else
                {
                    string strMaThueSuat = sView.Cells[iRow - 1, KetQuaThueSuat - 1].Text.Trim();
                    if (strMaThueSuat == "8")
                    {
                        sView.Cells[iRow - 1, MaThueSuatColumn - 1].Value = sPL01_2.Cells[CELL_MaThueSuat_PL01_2[1], CELL_MaThueSuat_PL01_2[0]].Value;
                    }
                }
            }
            if (pl01_3 != null && PeriodInfo.ThuHo.Equals("TH"))
            {
                SheetView sPL01_3 = winFpSpread.Sheets[3];
                HTKKCMCTableInfo table = TK_01_1.Tables[0];
                int iRow_MaThueSuat = table.Location.DataLocationTemplateRowStart;
                if (iRow < 0)
                {
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        string strMaThueSuat = sView.Cells[iRow_MaThueSuat + i - 1, KetQuaThueSuat - 1].Text.Trim();
                        if (strMaThueSuat == "8")
                        {
                            sView.Cells[iRow_MaThueSuat + i - 1, MaThueSuatColumn - 1].Value = sPL01_3.Cells[CELL_MaThueSuat_PL01_3[1], CELL_MaThueSuat_PL01_3[0]].Value;
                        }
                    }
                }
                else
                {
                    string strMaThueSuat = sView.Cells[iRow - 1, KetQuaThueSuat - 1].Text.Trim();
                    if (strMaThueSuat == "8")
                    {
                        sView.Cells[iRow - 1, MaThueSuatColumn - 1].Value = sPL01_3.Cells[CELL_MaThueSuat_PL01_3[1], CELL_MaThueSuat_PL01_3[0]].Value;
                    }
                }
            }
        }

        /// <summary>
        /// Refills column L for all rows, then fills codes and totals for the second appendix.
        /// Errors are logged, and the result is true whether or not they occur.
        /// </summary>
        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                TinhLaiChiTieu33_TK(winFpSpread, ToKhaiInfo, PeriodInfo, -1);
                TinhLaiThueSuat(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return true;
        }

        /// <summary>
        /// Coordinate pairs from ArrayCellId are worked out once per instance and read as [column,
        /// row], both zero-based.
        /// </summary>
        private int[] cell11c = GeneralFunctions.ArrayCellId("G_27");
        private int[] cell11cMa = GeneralFunctions.ArrayCellId("AJ_27");
        private int[] cell11b = GeneralFunctions.ArrayCellId("S_27");
        private int[] cell11bMa = GeneralFunctions.ArrayCellId("AK_27");

        private int[] cell11a = GeneralFunctions.ArrayCellId("G_29");
        private int[] cell11aMa = GeneralFunctions.ArrayCellId("AJ_29");

        private int[] cell11DiaChi = GeneralFunctions.ArrayCellId("Q_25");

        /// <summary>
        /// Only the row of C_21, plus one, is used: it is passed to the office checks in binding
        /// and validation.
        /// </summary>
        private int[] cellct09 = GeneralFunctions.ArrayCellId("C_21");
        /// <summary>
        /// The code cell that isValidDuLieuTK checks by its length.
        /// </summary>
        private int[] cellct10 = GeneralFunctions.ArrayCellId("N_23");

        /// <summary>
        /// The three presence flags; AL_11 and AM_11 are looked up again inside setLaiChiTieu34 and
        /// must stay the same cells as these fields.
        /// </summary>
        private int[] cellCoPl01_1 = GeneralFunctions.ArrayCellId("AK_11");
        private int[] cellCoPl01_2 = GeneralFunctions.ArrayCellId("AL_11");
        private int[] cellCoPl01_3 = GeneralFunctions.ArrayCellId("AM_11");
        /// <summary>
        /// Both stay null until AutoBindData_0 runs, and nothing resets them afterwards.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        HTKKPeriodInfo _PeriodInfo = null;

    }
}
