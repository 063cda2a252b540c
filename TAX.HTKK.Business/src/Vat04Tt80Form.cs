using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public class Vat04Tt80Form
    {
        /// <summary>
        /// Each ArrayCellId result is used throughout with element 1 as the row and element 0 as
        /// the column. These seven positions go together, in this order, to ThayDoiTinhTheoCQT when
        /// binding and to CheckTinhTheoCQT when validating, so their order in those calls must
        /// match.
        /// </summary>
        int[] cell11c = GeneralFunctions.ArrayCellId("G_27");
        int[] cell11cMa = GeneralFunctions.ArrayCellId("AJ_27");

        int[] cell11b = GeneralFunctions.ArrayCellId("S_27");
        int[] cell11bMa = GeneralFunctions.ArrayCellId("AK_27");

        int[] cell11a = GeneralFunctions.ArrayCellId("G_29");
        int[] cell11aMa = GeneralFunctions.ArrayCellId("AJ_29");

        int[] cell11DiaChi = GeneralFunctions.ArrayCellId("Q_25");

        /// <summary>
        /// These two cells are passed only to ThayDoiTinhTheoCQT; the check in isValidDuLieuTK
        /// passes null in their place. cellct10 names the same cell, N_23, that isValidDuLieuTK
        /// validates in its Ma CQT region.
        /// </summary>
        int[] cellct09 = GeneralFunctions.ArrayCellId("C_21");
        int[] cellct10 = GeneralFunctions.ArrayCellId("N_23");

        int[] cellCoPl = GeneralFunctions.ArrayCellId("AK_11");

        /// <summary>
        /// Only AutoBindData_0 sets this field. The recompute calls in the change, import, clear
        /// and refresh handlers read it rather than their own arguments.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)// autobind
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;

                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // The header is looked up by the tax code in TTinChung, and its two office codes
                // decide what ThayDoiTinhTheoCQT fills into the tax-office cells.
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                GeneralFunctions.ThayDoiTinhTheoCQT(headerInfo.maCQTCapCuc, headerInfo.maCQTNoiNop,
                    sheetView, PeriodInfo,
                    cell11c, cell11cMa, cell11b, cell11bMa, cell11a, cell11aMa, cell11DiaChi,
                    cellct09, cellct10, true);

                // Writes 1 when the appendix sheet is present and 0 otherwise. ClearData_1 and
                // Refresh_1 keep this flag in step in the same way.
                sheetView.Cells[cellCoPl[1], cellCoPl[0]].Value = (ToKhaiInfo.SheetInfos[1] == null ? 0 : 1);

                // These are the five sheet-0 cells that the ThuHo mode locks or unlocks; the
                // string is split on the "###" separator into one cell id per entry.
                string sKhoaAction = "K_47###Q_47###Q_48###Q_49###Q_50";
                string[] aKhoaAction = sKhoaAction.Split(new string[] { "###" }, StringSplitOptions.None);

                // ThuHo selects between two mirror-image setups. "TH" ticks the cell at row index
                // 6, column H, locks the five cells above, and opens columns L and C on every row
                // of the first table. Any other value reverses all three.
                if (PeriodInfo.ThuHo.Equals("TH"))
                {
                    sheetView.Cells[6, HTKKFile.ColumnLettersToIndex("H") - 1].Value = true;

                    for (int j = 0; j < aKhoaAction.Length; j++)
                    {
                        int[] action = GeneralFunctions.ArrayCellId(aKhoaAction[j]);
                        sheetView.Cells[action[1], action[0]].Locked = true;
                    }

                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                    // The template row start counts from one, hence the minus one; each entry in
                    // RowsValues maps to one sheet row from there down.
                    int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    int colStart = HTKKFile.ColumnLettersToIndex("L") - 1;
                    int colStart2 = HTKKFile.ColumnLettersToIndex("C") - 1;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        sheetView.Cells[rowStart + i, colStart].Locked = false;
                        sheetView.Cells[rowStart + i, colStart2].Locked = false;
                    }
                }
                else
                {
                    sheetView.Cells[6, HTKKFile.ColumnLettersToIndex("H") - 1].Value = false;

                    for (int j = 0; j < aKhoaAction.Length; j++)
                    {
                        int[] action = GeneralFunctions.ArrayCellId(aKhoaAction[j]);
                        sheetView.Cells[action[1], action[0]].Locked = false;
                    }

                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                    // This branch starts at the same row as the "TH" branch does.
                    int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    int colStart = HTKKFile.ColumnLettersToIndex("L") - 1;
                    int colStart2 = HTKKFile.ColumnLettersToIndex("C") - 1;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        sheetView.Cells[rowStart + i, colStart].Locked = true;
                        sheetView.Cells[rowStart + i, colStart2].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed bind can leave the sheet partly set
                // up while _ToKhaiInfo is already assigned.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only the button at row 0, column 2 reacts; any other coordinates do nothing. Unlike the
        /// bind and change handlers, this method logs exceptions and then rethrows them to the
        /// caller.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)//btnClick
        {
            try
            {
                if (idxRow == 0 && idxCol == 2) // nút bảng kê phụ lục
                {
                    ShowBangKe("Bang_Ke_04_ND15_GTGT_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the named template from the excel folder under INTERFACE_TEMPLATES into the user
        /// temp folder, overwriting any earlier copy, and hands that copy to Process.Start, so the
        /// template itself stays untouched. Any failure, such as a missing template, is logged and
        /// reported through message 0433 rather than thrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // GetTempPath returns a path ending in a directory separator, so plain
                // concatenation yields the full file path.
                string sTempFile = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sTempFile, true);
                Process.Start(sTempFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);

                var messageForm = new Utilities.Control.frmMessage("0433", "3", "", "Thông báo");
                messageForm.ShowDialog();
            }
        }

        /// <summary>
        /// Validates sheet 0 and then, through Validate_1, the appendix. bIsValid starts true and
        /// no branch changes it, so findings reach the user only as pink cells carrying messages
        /// and as tab colors.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)// validate
        {
            try
            {
                bool bIsValid = true;
                int intcheckErrTab = 0;

                // The stored warning level for tab 0 seeds the error level, and a missing key
                // leaves it at 0. The level is 0 for none, 1 for yellow and 2 for pink.
                levelWarning.TryGetValue(0, out intcheckErrTab);

                SheetView sheetView = winFpSpread.Sheets[0];
                // Each of these positions is read through GetMessage to supply the text attached
                // to a marked cell.
                int[] cellCQT = GeneralFunctions.ArrayCellId("E_26");
                int[] cellMST = GeneralFunctions.ArrayCellId("E_27");
                int[] cellPassport = GeneralFunctions.ArrayCellId("E_28");
                int[] cellSoKyToCanNop = GeneralFunctions.ArrayCellId("E_30");
                int[] cellNgayKyToCanNop = GeneralFunctions.ArrayCellId("E_31");
                int[] cellChuyenNhuong = GeneralFunctions.ArrayCellId("E_17");
                int[] cellSoNgayCungKy = GeneralFunctions.ArrayCellId("E_29");
                string msgCQT = HTKKFile.GetMessage(sheetView, cellCQT);
                string msgMST = HTKKFile.GetMessage(sheetView, cellMST);
                string msgPassport = HTKKFile.GetMessage(sheetView, cellPassport);
                string msgSoKyToCanNop = HTKKFile.GetMessage(sheetView, cellSoKyToCanNop);
                string msgNgayKyToCanNop = HTKKFile.GetMessage(sheetView, cellNgayKyToCanNop);
                string msgSoNgayCungKy = HTKKFile.GetMessage(sheetView, cellSoNgayCungKy);
                string msgChuyenNhuong = HTKKFile.GetMessage(sheetView, cellChuyenNhuong);

                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A true result from CheckTinhTheoCQT counts as an error and sets level 2. The
                // first seven cell ids match the bind call, with null passed in place of the two
                // extra cells.
                if (GeneralFunctions.CheckTinhTheoCQT(headerInfo.maCQTCapCuc, headerInfo.maCQTNoiNop, sheetView, PeriodInfo,
                    cell11c, cell11cMa, cell11b, cell11bMa, cell11a, cell11aMa, cell11DiaChi, null, null, true, false)) { intcheckErrTab = 2; }


                #region Ma CQT
                int[] cell9 = GeneralFunctions.ArrayCellId("N_23");
                var value9 = sheetView.Cells[cell9[1], cell9[0]].Text;
                // The old marking is cleared first, so a corrected value loses its pink background
                // on the next validation.
                HTKKFile.RemoveValidate(sheetView, cell9[1], cell9[0], false);

                // An empty value is accepted. Otherwise the length picks the rule: 13 or 14
                // characters must pass CheckMaSoThue, 5 must pass IsNumber, and any other length
                // fails. For example, a 10-character value is marked with the CQT message whatever
                // it contains.
                if (!string.IsNullOrEmpty(value9))
                {
                    if (value9.Length == 13 || value9.Length == 14)
                    {
                        if (!ValidateBase.CheckMaSoThue(value9))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell9[1], cell9[0], msgMST, 0);
                            intcheckErrTab = 2;
                        }
                    }
                    else if (value9.Length == 5)
                    {
                        if (!HTKKFormater.IsNumber(value9))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell9[1], cell9[0], msgPassport, 0);
                            intcheckErrTab = 2;
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, cell9[1], cell9[0], msgCQT, 0);
                        intcheckErrTab = 2;
                    }
                }
                #endregion


                #region nghiepvu05
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tabInfo = sheetInfo.Tables[0];
                int startRow = tabInfo.Location.DataLocationTemplateRowStart - 1;
                int startCol = HTKKFile.ColumnLettersToIndex("C") - 1;


                //Remove
                HTKKFile.RemoveValidate(sheetView, startRow + 1, startCol, false);
                HTKKFile.RemoveValidate(sheetView, startRow, startCol, false);

                // The duplicate check runs only when the first table has exactly two rows. If both
                // rows have the same column C text, both cells are marked. With one row, or three
                // or more, nothing is compared.
                if (tabInfo.RowsValues.Count == 2)
                {
                    string value05Ctu = sheetView.Cells[startRow, startCol].Text;
                    string value05CTuCK = sheetView.Cells[startRow + 1, startCol].Text;

                    if (value05Ctu == value05CTuCK)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRow, startCol, msgNgayKyToCanNop, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRow + 1, startCol, msgNgayKyToCanNop, 0);
                        intcheckErrTab = 2;
                    }
                }
                #endregion

                // Level 2 wins over level 1. Tab 0's color is set before Validate_1 runs, and
                // Validate_1 colors tab 1 on its own.
                if (intcheckErrTab == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (intcheckErrTab == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                return bIsValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// When the appendix exists, checks every row of each of its tables. Column C must be
        /// non-empty, column D must convert to a non-zero number, and column E must be non-empty.
        /// Each failure marks that cell pink with the message read from E_20 on the appendix sheet
        /// and raises tab 1 to level 2. Errors are logged and rethrown.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)// validatePL02
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                SheetView sheetPL = winFpSpread.Sheets[1];
                // The background of sheet 0 at row index 46, column Z is cleared on every call,
                // even when there is no appendix.
                HTKKFile.RemoveValidateBackGround(sheetView, 46, HTKKFile.ColumnLettersToIndex("Z") - 1);
                // Without an appendix, tab 1 keeps whatever color it had.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    #region canh bao
                    int intcheckErrTab = 0;
                    // The stored warning level for tab 1 seeds the error level, defaulting to 0
                    // when the key is absent.
                    levelWarning.TryGetValue(1, out intcheckErrTab);
                    #endregion
                    
                    int startCol_B = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int startCol_C = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int startCol_D = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int startCol_E = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int startCol_M = HTKKFile.ColumnLettersToIndex("I") - 1;

                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                    List<HTKKCMCTableInfo> listTable = sheetInfo.Tables;
                    string PL02Message = HTKKFile.GetMessage(sheetPL, GeneralFunctions.ArrayCellId("E_20"));

                    int startRow = 0;

                    double sum_DTHHMuaVaoCSSXeKDuoi9ChoChua = 0;
                    double sum_DTHHMuaVaoKhongDuDKhauTru = 0;
                    double sum_GTGTHHMuaVaoCSSXeKDuoi9ChoChua = 0;
                    double sum_tongGTGT = 0;
                    for (int i = 0; i < listTable.Count; i++)
                    {
                        startRow = listTable[i].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo rowInfo = listTable[i].RowsInfo;
                        List<HTKKCMCRowValue> listRowValues = listTable[i].RowsValues;

                        sum_DTHHMuaVaoCSSXeKDuoi9ChoChua = 0;
                        sum_DTHHMuaVaoKhongDuDKhauTru = 0;
                        sum_GTGTHHMuaVaoCSSXeKDuoi9ChoChua = 0;
                        sum_tongGTGT = 0;

                        for (int j = 0; j < listRowValues.Count; j++)
                        {
                            // The three checked cells are cleared before testing, so rows that
                            // have been fixed lose their old marks.
                            HTKKFile.RemoveValidate(sheetPL, startRow + j, startCol_B, false);
                            HTKKFile.RemoveValidate(sheetPL, startRow + j, startCol_C, false);
                            HTKKFile.RemoveValidate(sheetPL, startRow + j, startCol_D, false);

                            var value02A = sheetPL.Cells[startRow + j, startCol_B].Text;
                            // An empty or non-numeric amount reads as 0 and is flagged below.
                            var value02B = ConvertHelpers.ConvertToDouble(sheetPL.Cells[startRow + j, startCol_C].Value);
                            var value02C = sheetPL.Cells[startRow + j, startCol_D].Text;

                            var value02DTuPL = sheetPL.Cells[startRow + j, startCol_M].Text;
                            var value03PL = Convert.ToString(sheetPL.Cells[startRow + j, startCol_E].Value);

                            if (value02DTuPL == "1")
                            {
                                sum_DTHHMuaVaoCSSXeKDuoi9ChoChua += ConvertHelpers.ConvertToDouble(value03PL);
                            }
                            else if (value02DTuPL == "2")
                            {
                                sum_DTHHMuaVaoKhongDuDKhauTru += ConvertHelpers.ConvertToDouble(value03PL);
                            }
                            else if (value02DTuPL == "3")
                            {
                                sum_GTGTHHMuaVaoCSSXeKDuoi9ChoChua += ConvertHelpers.ConvertToDouble(value03PL);
                            }
                            else if (value02DTuPL == "5")
                            {
                                sum_tongGTGT += ConvertHelpers.ConvertToDouble(value03PL);
                            }

                            if (String.IsNullOrEmpty(value02A))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetPL, startRow + j, startCol_B, PL02Message, 0);
                                intcheckErrTab = 2;
                            }

                            // The test is for exactly 0, so any other amount passes, a negative
                            // one included.
                            if (value02B == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetPL, startRow + j, startCol_C, PL02Message, 0);
                                intcheckErrTab = 2;
                            }

                            if (String.IsNullOrEmpty(value02C))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetPL, startRow + j, startCol_D, PL02Message, 0);
                                intcheckErrTab = 2;
                            }
                        }
                    }

                    if (intcheckErrTab == 2) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                    else if (intcheckErrTab == 1) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the local clock, so the default year follows the user's machine date.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }

        /// <summary>
        /// Only iRow values 47 to 50 react. If iRow counts from one, as CellChange_1 assumes for
        /// its own row, these are indexes 46 to 49, the rows whose Z cells are recomputed. Z is
        /// first reset to AJ and then reduced by the appendix sums, so without an appendix Z simply
        /// equals AJ.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)// cellchange TK
        {
            try
            {
                if (iRow >= 47 && iRow < 51)
                {
                    TinhLaiChiTieu23_25_27_29Default(winFpSpread, ToKhaiInfo);
                    // This uses the field set in AutoBindData_0 rather than the ToKhaiInfo
                    // parameter, so AutoBindData_0 must have run first.
                    TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }

        }


        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)// cellchange PL
        {
            try
            {
                SheetView sheetPl = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPl = ToKhaiInfo.SheetInfos[1];
                int colTK_E = HTKKFile.ColumnLettersToIndex("E");
                int colTK_I = HTKKFile.ColumnLettersToIndex("I");

                if (sheetInfoPl != null)
                {
                    // The compare uses the displayed text of the rate column, with or without the
                    // space in "10 %".
                    String x = sheetPl.Cells[(int)iRow - 1, colTK_E - 1].Text;
                    if (PeriodInfo.ThuHo == "TH")
                    {
                        if (x == "10 %" || x == "10%")
                        {
                            sheetPl.Cells[(int)iRow - 1, colTK_I - 1].Value = "10";
                        }
                        else
                        {
                            sheetPl.Cells[(int)iRow - 1, colTK_I - 1].Value = "0";
                        }
                    }
                    TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// After an XML import, fills column E of every appendix row with the rate name looked up
        /// from the code in column I, so an unknown code gives an empty name. The sheet-0 totals
        /// are then recomputed, and errors are logged and rethrown.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {

                HTKKCMCSheetInfo sheetInfoPl = ToKhaiInfo.SheetInfos[1];
                SheetView sheetViewPl = winFpSpread.Sheets[1];

                if (sheetInfoPl != null)
                {
                    List<HTKKCMCTableInfo> listTable = sheetInfoPl.Tables;
                    int startCol1 = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int startCol2 = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int startCol3 = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int startCol = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int startRow = 0;
                    for (int i = 0; i < listTable.Count; i++)
                    {
                        startRow = listTable[i].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo rowInfo = listTable[i].RowsInfo;
                        List<HTKKCMCRowValue> listRowValues = listTable[i].RowsValues;
                        for (int j = 0; j < listRowValues.Count; j++)
                        {
                            var x = sheetViewPl.Cells[startRow + j, startCol1].Text;
                            var y = sheetViewPl.Cells[startRow + j, startCol].Text;
                            sheetViewPl.Cells[startRow + j, startCol3].Text = getTenThueSuat(y);
                        }


                    }
                    TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Finds the display name for a rate code by scanning the Item elements of
        /// DM_thue_suat_GTGT.xml under INTERFACE_INI. Each Value attribute is split on "###" into
        /// code and name; items with fewer than two parts are skipped, and the first exact code
        /// match wins. Returns an empty string when nothing matches. The file is loaded on every
        /// call.
        /// </summary>
        string getTenThueSuat(string maThueSuat)
        {
            string xx = "";

            XmlDataDocument xmldoc = new XmlDataDocument();
            // With XmlResolver set to null, loading the document fetches no external resources.
            xmldoc.XmlResolver = null;
            using (FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + "\\DM_thue_suat_GTGT.xml", FileMode.Open, FileAccess.Read))
                xmldoc.Load(fs);
            XmlNodeList xmlnode = xmldoc.GetElementsByTagName("Item");
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (XmlNode xmlItem in xmlnode)
            {
                var ye = xmlItem.Attributes["Value"].Value;
                string[] parts = Regex.Split(ye, "###");
                if (parts.Length < 2) continue;
                if (maThueSuat == parts[0])
                {
                    xx = parts[1];
                    break;
                }
            }
            return xx;
        }

        /// <summary>
        /// This pre-bind hook does no work; its try block is empty.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            { }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)// finish import excel
        {
            SheetView sheetView = winFpSpread.Sheets[1];

            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
            // Both column indexes stay counting from one and are reduced by one at each use.
            int startCol1 = HTKKFile.ColumnLettersToIndex("E");
            int startCol = HTKKFile.ColumnLettersToIndex("I");

            if (sheetInfo != null)
            {
                for (int j = 0; j < sheetInfo.Tables[0].RowsValues.Count; j++)
                {
                    var taxRate = sheetView.Cells[sheetInfo.Tables[0].Location.DataLocationTemplateRowStart + j - 1, startCol - 1].Text.Trim();
                    //auto thiết lập 10%
                    if (PeriodInfo.ThuHo == "TH")
                    {
                        if (taxRate == "10")
                        {
                            sheetView.Cells[sheetInfo.Tables[0].Location.DataLocationTemplateRowStart + j - 1, startCol1 - 1].Value = ("10%");
                        }
                        else
                        {
                            sheetView.Cells[sheetInfo.Tables[0].Location.DataLocationTemplateRowStart + j - 1, startCol1 - 1].Value = "";
                            sheetView.Cells[sheetInfo.Tables[0].Location.DataLocationTemplateRowStart + j - 1, startCol - 1].Text = "0";
                        }
                    }
                    else
                    {
                        // The code is compared as a number, but the text written is the trimmed
                        // code itself with "%" appended.
                        if (ConvertHelpers.ConvertToDouble(taxRate) == 1 || ConvertHelpers.ConvertToDouble(taxRate) == 2 || ConvertHelpers.ConvertToDouble(taxRate) == 3 || ConvertHelpers.ConvertToDouble(taxRate) == 5)
                        {
                            sheetView.Cells[sheetInfo.Tables[0].Location.DataLocationTemplateRowStart + j - 1, startCol1 - 1].Value = (taxRate + "%");
                        }
                        else
                        {
                            sheetView.Cells[sheetInfo.Tables[0].Location.DataLocationTemplateRowStart + j - 1, startCol1 - 1].Value = "";
                            sheetView.Cells[sheetInfo.Tables[0].Location.DataLocationTemplateRowStart + j - 1, startCol - 1].Text = "0";
                        }
                    }
                }
                TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
            }
        }

        /// <summary>
        /// Rewrites the appendix flag from the ToKhaiInfo argument, then recomputes using the
        /// stored _ToKhaiInfo. If the stored info has no appendix, the recompute returns at once
        /// and the Z cells keep their last values.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPl[1], cellCoPl[0]].Value = (ToKhaiInfo.SheetInfos[1] == null ? 0 : 1);
                TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_1(FpSpread winFpSpread, int actionType)// refresh
        {
            try
            {
                // This relies on _ToKhaiInfo having been set by AutoBindData_0. A null field throws,
                // and the exception is only logged.
                winFpSpread.Sheets[0].Cells[cellCoPl[1], cellCoPl[0]].Value = (_ToKhaiInfo.SheetInfos[1] == null ? 0 : 1);
                TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void TinhLaiChiTieu23_25_27_29TheoPL(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                #region TinhLai PL
                HTKKCMCSheetInfo sheetPL = ToKhaiInfo.SheetInfos[1];
                if (sheetPL == null) return;

                SheetView sheetPLView = winFpSpread.Sheets[1];

                int startCol_A = HTKKFile.ColumnLettersToIndex("C") - 1;
                int startCol_B = HTKKFile.ColumnLettersToIndex("D") - 1;
                int startCol_C = HTKKFile.ColumnLettersToIndex("E") - 1;
                int startCol_D = HTKKFile.ColumnLettersToIndex("G") - 1;
                int startCol_E = HTKKFile.ColumnLettersToIndex("I") - 1;
                // This index stays counting from one and is written through as startCol_N - 1.
                int startCol_N = HTKKFile.ColumnLettersToIndex("Z");

                List<HTKKCMCTableInfo> listTable = sheetPL.Tables;

                double sum_DTHHMuaVaoCSSXeKDuoi9ChoChua = 0;
                double sum_DTHHMuaVaoKhongDuDKhauTru = 0;
                double sum_GTGTHHMuaVaoCSSXeKDuoi9ChoChua = 0;
                double sum_tongGTGT = 0;

                for (int i = 0; i < listTable.Count; i++)
                {
                    int startRow = listTable[i].Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo rowInfo = listTable[i].RowsInfo;
                    List<HTKKCMCRowValue> listRowValues = listTable[i].RowsValues;

                    sum_DTHHMuaVaoCSSXeKDuoi9ChoChua = 0;
                    sum_DTHHMuaVaoKhongDuDKhauTru = 0;
                    sum_GTGTHHMuaVaoCSSXeKDuoi9ChoChua = 0;
                    sum_tongGTGT = 0;

                    for (int j = 0; j < listRowValues.Count; j++)
                    {
                        var value02DTuPL = sheetPLView.Cells[startRow + j, startCol_E].Text; //(1) (2) (3) (5)
                        // ToString needs a non-null cell value. An empty amount cell throws, the
                        // catch logs it, and the Z cells are left unwritten for that call.
                        var value03PL = sheetPLView.Cells[startRow + j, startCol_D].Value.ToString();

                        if (value02DTuPL == "1")
                        {
                            sum_DTHHMuaVaoCSSXeKDuoi9ChoChua += ConvertHelpers.ConvertToDouble(value03PL);
                        }
                        else if (value02DTuPL == "2")
                        {
                            sum_DTHHMuaVaoKhongDuDKhauTru += ConvertHelpers.ConvertToDouble(value03PL);
                        }
                        else if (value02DTuPL == "3")
                        {
                            sum_GTGTHHMuaVaoCSSXeKDuoi9ChoChua += ConvertHelpers.ConvertToDouble(value03PL);
                        }
                        else if (value02DTuPL == "5")
                        {
                            sum_tongGTGT += ConvertHelpers.ConvertToDouble(value03PL);
                        }
                    }
                }

                double tieuchi14 = ConvertHelpers.ConvertToDouble(sheetView.Cells[46, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double tieuchi14AJ = ConvertHelpers.ConvertToDouble(sheetView.Cells[46, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);
                double tieuchi15 = ConvertHelpers.ConvertToDouble(sheetView.Cells[47, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double tieuchi15AJ = ConvertHelpers.ConvertToDouble(sheetView.Cells[47, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);
                double tieuchi16 = ConvertHelpers.ConvertToDouble(sheetView.Cells[48, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double tieuchi16AJ = ConvertHelpers.ConvertToDouble(sheetView.Cells[48, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);
                double tieuchi17 = ConvertHelpers.ConvertToDouble(sheetView.Cells[49, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double tieuchi17AJ = ConvertHelpers.ConvertToDouble(sheetView.Cells[49, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);
                // AJ is never changed here, so repeated calls give the same Z rather than
                // subtracting the sums twice.
                double tieuchitinh14 = tieuchi14AJ - sum_DTHHMuaVaoCSSXeKDuoi9ChoChua;
                double tieuchitinh15 = tieuchi15AJ - sum_tongGTGT;
                double tieuchitinh16 = tieuchi16AJ - sum_GTGTHHMuaVaoCSSXeKDuoi9ChoChua;
                double tieuchitinh17 = tieuchi17AJ - sum_DTHHMuaVaoKhongDuDKhauTru;

                sheetView.Cells[46, startCol_N - 1].Value = tieuchitinh14;
                sheetView.Cells[47, startCol_N - 1].Value = tieuchitinh15;
                sheetView.Cells[48, startCol_N - 1].Value = tieuchitinh16;
                sheetView.Cells[49, startCol_N - 1].Value = tieuchitinh17;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies AJ into Z for sheet-0 row indexes 46 to 49, giving the base that
        /// TinhLaiChiTieu23_25_27_29TheoPL subtracts from. CellChange_0 calls this first, so Z is
        /// right even when there is no appendix.
        /// </summary>
        public void TinhLaiChiTieu23_25_27_29Default(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int startCol_N = HTKKFile.ColumnLettersToIndex("Z");
                int startCol_P = HTKKFile.ColumnLettersToIndex("AJ");
                #region Nhay gia tri
                SheetView sheetView = winFpSpread.Sheets[0];
                sheetView.Cells[46, startCol_N - 1].Value = sheetView.Cells[46, startCol_P - 1].Value;
                sheetView.Cells[47, startCol_N - 1].Value = sheetView.Cells[47, startCol_P - 1].Value;
                sheetView.Cells[48, startCol_N - 1].Value = sheetView.Cells[48, startCol_P - 1].Value;
                sheetView.Cells[49, startCol_N - 1].Value = sheetView.Cells[49, startCol_P - 1].Value;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
