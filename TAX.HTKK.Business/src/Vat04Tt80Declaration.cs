/*
 * Handles the events of a three-sheet tax declaration form built on a FarPoint spreadsheet:
 * binding, button clicks, validation, cell changes, imports, clearing and refreshing. Sheet 0 is
 * the main declaration, and sheets 1 and 2 are optional appendices that exist only when
 * ToKhaiInfo.SheetInfos holds them. AutoBindData_0 must run first, because it caches the
 * declaration and period objects that many later handlers read through _ToKhaiInfo and
 * _PeriodInfo. Appendix data flows into rows 47 to 50 of the main sheet: column Z comes from
 * column AJ minus the appendix-1 totals, or from column AL when appendix 2 is attached, and column
 * Q is fed from appendix-2 totals. A period whose ThuHo is "TH" changes which cells are locked and
 * which recalculations run.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using Newtonsoft.Json;

using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Drawing;


namespace TAX.HTKK.Business
{
    public class Vat04Tt80Declaration
    {
        #region ---Fields---
        /// <summary>
        /// Each cell field holds the result of GeneralFunctions.ArrayCellId. Callers index it as
        /// Cells[arr[1], arr[0]], so element 1 is the row and element 0 is the column. The
        /// eleven-cell group from cell11c through cellct10 is passed as one set to
        /// ThayDoiTinhTheoCQT and, without the last two, to CheckTinhTheoCQT.
        /// </summary>
        private int[] cell11c = GeneralFunctions.ArrayCellId("G_27");
        private int[] cell11cMa = GeneralFunctions.ArrayCellId("AJ_27");
        private int[] cell11b = GeneralFunctions.ArrayCellId("S_27");
        private int[] cell11bMa = GeneralFunctions.ArrayCellId("AK_27");
        private int[] cell11a = GeneralFunctions.ArrayCellId("G_29");
        private int[] cell11aMa = GeneralFunctions.ArrayCellId("AJ_29");
        private int[] cell11DiaChi = GeneralFunctions.ArrayCellId("Q_25");
        private int[] cellct09 = GeneralFunctions.ArrayCellId("C_21");
        private int[] cellct10 = GeneralFunctions.ArrayCellId("N_23");
        /// <summary>
        /// Flag cells on the main sheet that record whether appendix 1 (AK_11) and appendix 2
        /// (AL_11) are attached, as 1 or 0. setLaiChiTieu34 reads the AL_11 flag back as text.
        /// </summary>
        private int[] cellCoPl01_1 = GeneralFunctions.ArrayCellId("AK_11");
        private int[] cellCoPl01_2 = GeneralFunctions.ArrayCellId("AL_11");
        /// <summary>
        /// Cached by AutoBindData_0 and used by later event handlers. Handlers called before
        /// AutoBindData_0 see null here.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// Cached by AutoBindData_0. FinishImportXML and TinhLaiThueSuat read it, and
        /// TinhLaiThueSuat dereferences its ThuHo, so both depend on binding having happened first.
        /// </summary>
        private HTKKPeriodInfo _PeriodInfo = null;
        #endregion


        #region ---AutoBindData_0---
        /// <summary>
        /// Entry point when the form is bound. It caches the declaration and period, fills the
        /// tax-office and address cells from the header looked up by tax code, sets both appendix
        /// flags and applies the ThuHo-dependent locks. Exceptions are logged and not rethrown, so
        /// a failed bind leaves the form partly set up.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // These assignments come first so the cache is set even if a later step throws.
                this._ToKhaiInfo = ToKhaiInfo;
                this._PeriodInfo = PeriodInfo;
                SheetView sView = winFpSpread.Sheets[0];

                //ThayDoiTinhTheoCQT
                HTKKCMCSheetInfo pl01SheetInfo = ToKhaiInfo.SheetInfos[0];
                // Header data is looked up by the taxpayer code in TTinChung. Its two office codes
                // decide what ThayDoiTinhTheoCQT writes into the province and office cells.
                HTKKCMCTTinChungInfo headInfoSearch = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                GeneralFunctions.ThayDoiTinhTheoCQT(headInfoSearch.maCQTCapCuc, headInfoSearch.maCQTNoiNop, sView, PeriodInfo, cell11c, cell11cMa, cell11b, cell11bMa, cell11a, cell11aMa, cell11DiaChi, cellct09, cellct10, true);

                //Cong kem PL01-1,PL-01-2
                sView.Cells[cellCoPl01_1[1], cellCoPl01_1[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                // This flag and the appendix-1 flag just above are 1 when the appendix sheet
                // exists in ToKhaiInfo and 0 when its slot is null. ClearData and Refresh rewrite
                // them later in the same way.
                sView.Cells[cellCoPl01_2[1], cellCoPl01_2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;

                // Locking runs last, so the TH branch can zero cells after the other values are in
                // place.
                lockMucAhoacB(sView, PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                // The exception is swallowed here, unlike in the validation and import methods,
                // which log it and then rethrow.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        #endregion


        #region ---ButtonClick---
        /// <summary>
        /// Reacts only to the button at row 0, column 2 of appendix 1. That button opens a blank
        /// Excel list template, and every other click does nothing.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_04_ND15_GTGT_TT80.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same as ButtonClick_1 but for appendix 2, with a different template file.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_04_GiamThue_GTGT_23_24_GTGT_TT80.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies a named template from the Excel template folder into the user's temp folder and
        /// opens that copy, so the user edits the copy and the template stays unchanged. A missing
        /// template or a failed launch is logged and reported with a message dialog instead of
        /// being thrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string tempfile = Path.GetTempPath() + sFileName;
                // The overwrite flag is true, so a copy left from an earlier click is replaced
                // rather than causing the copy to fail.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, tempfile, true);
                // Passing a file path to Process.Start opens the file in whatever application the
                // system links to its extension.
                Process.Start(tempfile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The dialog is built from a message code and type code passed to frmMessage. The
                // text it shows is resolved inside that control.
                TAX.HTKK.Utilities.Control.frmMessage frmMsg = new TAX.HTKK.Utilities.Control.frmMessage(
                    "0433",
                    "3",
                    "",
                    "Thông báo");
                frmMsg.ShowDialog();
            }
        }


        #endregion


        #region ---CheckData---   
        #region --isValidDuLieuTK--
        /// <summary>
        /// Validates the main sheet and then appendix 1 through Validate_1. Problem cells are
        /// marked pink with a message, and each sheet tab is coloured by the worst level found. It
        /// returns true whenever it finishes, so callers learn the outcome from the colours and
        /// marks. Exceptions are logged and rethrown.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool valid = true;
                int level = 0;

                // levelWarning entry 0 is the starting level for the main sheet. When the key is
                // missing, TryGetValue leaves level at 0.
                levelWarning.TryGetValue(0, out level);

                //Xac nhan cua chuyen gia, Doi voi to khai 04/GTGT (TT 80/2021/TT-BTC), <Nội dung>, nếu người dùng chọn cơ quan quản trực tiếp là Cục thuế, Tổng cục Thuế thì không được phép giao dịch với người lập khác CQT trực tiếp quản lý (HTKK-1270)
                SheetView sheetidx0 = winFpSpread.Sheets[0];

                // Every message text below is read from column E of the main sheet, rows 17 and 26
                // to 31, whatever suffix the variable name carries.
                int[] arrCell_E_26 = GeneralFunctions.ArrayCellId("E_26");
                int[] arrCell_E_27 = GeneralFunctions.ArrayCellId("E_27");
                int[] arrCell_E_28 = GeneralFunctions.ArrayCellId("E_28");
                int[] arrCell_N_29 = GeneralFunctions.ArrayCellId("E_29");
                int[] arrCell_N_30 = GeneralFunctions.ArrayCellId("E_30");
                int[] arrCell_N_31 = GeneralFunctions.ArrayCellId("E_31");
                int[] arrCell_AF_17 = GeneralFunctions.ArrayCellId("E_17");

                
                string msg_E_26 = HTKKFile.GetMessage(sheetidx0, arrCell_E_26);
                string msg_E_27 = HTKKFile.GetMessage(sheetidx0, arrCell_E_27);
                string msg_E_28 = HTKKFile.GetMessage(sheetidx0, arrCell_E_28);
                string msg_AF_17 = HTKKFile.GetMessage(sheetidx0, arrCell_AF_17);

                string msg_N_29 = HTKKFile.GetMessage(sheetidx0, arrCell_N_29);
                string msg_N_30 = HTKKFile.GetMessage(sheetidx0, arrCell_N_30);
                string msg_N_31 = HTKKFile.GetMessage(sheetidx0, arrCell_N_31);

                HTKKCMCTTinChungInfo headInfoSearch = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // When the province and office check returns true, the tab level is raised to 2.
                // Any marking of cells is left to CheckTinhTheoCQT.
                if (GeneralFunctions.CheckTinhTheoCQT(headInfoSearch.maCQTCapCuc, headInfoSearch.maCQTNoiNop, sheetidx0, PeriodInfo, cell11c, cell11cMa, cell11b, cell11bMa, cell11a, cell11aMa, cell11DiaChi, null, null, true, false))
                {
                    level = 2;
                }

                // N_23 is the same cell as cellct10. Its old mark is removed before the check, so
                // a corrected value loses its pink colour.
                int[] idxAF_23 = GeneralFunctions.ArrayCellId("N_23");
                string strValue_AF_23 = sheetidx0.Cells[idxAF_23[1], idxAF_23[0]].Text;
                HTKKFile.RemoveValidate(sheetidx0, idxAF_23[1], idxAF_23[0], false);
                // An empty cell passes. A filled cell is accepted only as a 13 or 14 character tax
                // code that passes CheckMaSoThue, or as 5 digits. For example, a 10 character
                // value falls to the last branch and gets the E_26 message.
                if (!string.IsNullOrEmpty(strValue_AF_23))
                {
                    // nếu có giá trị thì xét
                    if (strValue_AF_23.Length == 13 || strValue_AF_23.Length == 14)
                    {
                        //13/14 ký tự là mã số thuế
                        if (!ValidateBase.CheckMaSoThue(strValue_AF_23))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetidx0, idxAF_23[1], idxAF_23[0], msg_E_27, 0);
                            level = 2;
                        }
                    }
                    else if (strValue_AF_23.Length == 5)
                    {
                        //5 ký tự là mã CQT
                        if (!HTKKFormater.IsNumber(strValue_AF_23))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetidx0, idxAF_23[1], idxAF_23[0], msg_E_28, 0);
                            level = 2;
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetidx0, idxAF_23[1], idxAF_23[0], msg_E_26, 0);
                        level = 2;
                    }
                }

                //HTKK-1197
                HTKKCMCSheetInfo PL01_1 = ToKhaiInfo.SheetInfos[0];
                // The first table of the main sheet's first SheetInfo is the detail table whose
                // first two data rows are compared below.
                HTKKCMCTableInfo pl01_1_info_table = PL01_1.Tables[0];

                // DataLocationTemplateRowStart is one-based, so subtracting 1 gives the zero-based
                // row of the first data line. Column C is converted the same way.
                int rowIdx = pl01_1_info_table.Location.DataLocationTemplateRowStart - 1;
                int colIdx = HTKKFile.ColumnLettersToIndex("C") - 1;

                // Both rows are cleared before the count check, so old marks disappear even when
                // the table no longer has exactly two rows.
                HTKKFile.RemoveValidate(sheetidx0, rowIdx + 1, colIdx, false);

                HTKKFile.RemoveValidate(sheetidx0, rowIdx, colIdx, false);

                // The duplicate check runs only when there are exactly two data rows. If both
                // column C texts are equal, for example both empty or both "x", both cells turn
                // pink with the E_31 message.
                if (pl01_1_info_table.RowsValues.Count == 2)
                {
                    string val_AG_27 = sheetidx0.Cells[rowIdx, colIdx].Text;
                    string val_AG_29 = sheetidx0.Cells[rowIdx + 1, colIdx].Text;
                    if (val_AG_27 == val_AG_29)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetidx0, rowIdx, colIdx, msg_N_31, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetidx0, rowIdx + 1, colIdx, msg_N_31, 0);
                        level = 2;
                    }
                }


                // Level 2 colours the tab pink, level 1 yellow, and anything else white. This
                // method only ever raises the level to 2, so level 1 can come only from
                // levelWarning.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;

                // Appendix checks run after the main sheet tab colour is set. Validate_1 rethrows
                // its own failures, which land in the catch below.
                this.Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // valid is never set to false, so a call that completes always returns true.
                return valid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks each data row of every appendix-1 table. Columns C and E must not be empty, and
        /// column D must not convert to 0. Failing cells turn pink with the message from cell E_20
        /// of appendix 1, and tab 1 is coloured by the level. When appendix 1 is absent, only the
        /// Z_47 mark on the main sheet is cleared.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                // Removes any background mark on main-sheet cell Z_47 (zero-based row 46) before
                // the appendix is checked.
                HTKKFile.RemoveValidateBackGround(sView, 46, HTKKFile.ColumnLettersToIndex("Z") - 1);
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    int level = 0;
                    // The starting level comes from levelWarning entry 1, defaulting to 0.
                    levelWarning.TryGetValue(1, out level);

                    int colMaPL1Idx = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int colStt = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int colHoaDon = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int colThueGTViTien = HTKKFile.ColumnLettersToIndex("G") - 1;
                    int colMaThueSuat = HTKKFile.ColumnLettersToIndex("I") - 1;

                    HTKKCMCSheetInfo PL1Info = ToKhaiInfo.SheetInfos[1];
                    List<HTKKCMCTableInfo> pl1LstTable = PL1Info.Tables;

                    //get msg
                    string strMsg = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_20"));
                    int pl1_data_rowstart = 0;
                    HTKKCMCTableInfo pl1_info_table;
                    HTKKCMCRowInfo pl1_info_row;
                    List<HTKKCMCRowValue> pl1_info_listrowvalue;

                    double arr10 = 0, arr8 = 0, arr5 = 0, arr0 = 0;

                    // Rows are addressed by position. Row j of a table is its template start row
                    // plus j, for j below RowsValues.Count.
                    for (int i = 0; i < pl1LstTable.Count; i++)
                    {
                        pl1_data_rowstart = pl1LstTable[i].Location.DataLocationTemplateRowStart - 1;
                        pl1_info_table = pl1LstTable[i];
                        pl1_info_row = pl1_info_table.RowsInfo;
                        pl1_info_listrowvalue = pl1LstTable[i].RowsValues;
                        arr10 = 0;
                        arr8 = 0;
                        arr5 = 0;
                        arr0 = 0;
                        for (int j = 0; j < pl1_info_listrowvalue.Count; j++)
                        {
                            // Earlier marks on the three checked columns are removed first, so a
                            // fixed cell returns to normal on the next validation.
                            HTKKFile.RemoveValidate(sViewPL1, pl1_data_rowstart + j, colMaPL1Idx, false);
                            HTKKFile.RemoveValidate(sViewPL1, pl1_data_rowstart + j, colStt, false);
                            HTKKFile.RemoveValidate(sViewPL1, pl1_data_rowstart + j, colHoaDon, false);

                            string strValColMaPL01 = sViewPL1.Cells[pl1_data_rowstart + j, colMaPL1Idx].Text;

                            // An empty or non-numeric cell converts to 0 and is marked as missing
                            // below.
                            double valCellGTThueVT = ConvertHelpers.ConvertToDouble(sViewPL1.Cells[pl1_data_rowstart + j, colStt].Value);

                            string strValColHoaDon = sViewPL1.Cells[pl1_data_rowstart + j, colHoaDon].Text;
                            String maThueSuat = sViewPL1.Cells[pl1_data_rowstart + j, colMaThueSuat].Text;
                            string tcThueGTGT = Convert.ToString(sViewPL1.Cells[pl1_data_rowstart + j, colThueGTViTien].Value);
                            if (maThueSuat == "1")
                            {
                                arr10 = arr10 + ConvertHelpers.ConvertToDouble(tcThueGTGT);
                            }
                            else if (maThueSuat == "2")
                            {
                                arr5 = arr5 + ConvertHelpers.ConvertToDouble(tcThueGTGT);
                            }
                            else if (maThueSuat == "3")
                            {
                                arr0 = arr0 + ConvertHelpers.ConvertToDouble(tcThueGTGT);
                            }
                            else if (maThueSuat == "5")
                            {
                                arr8 = arr8 + ConvertHelpers.ConvertToDouble(tcThueGTGT);
                            }

                            // Each failing column is marked on its own, so one row can show up to
                            // three pink cells.
                            if (string.IsNullOrEmpty(strValColMaPL01))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, pl1_data_rowstart + j, colMaPL1Idx, strMsg, 0);
                                level = 2;
                            }

                            if (valCellGTThueVT == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, pl1_data_rowstart + j, colStt, strMsg, 0);
                                level = 2;
                            }

                            if (string.IsNullOrEmpty(strValColHoaDon))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, pl1_data_rowstart + j, colHoaDon, strMsg, 0);
                                level = 2;
                            }
                        }
                    }

                    // Tab 1 follows the same colour rule as tab 0 and is recoloured only when
                    // appendix 1 exists.
                    if (level == 2)
                        winFpSpread.TabStrip[1].BackColor = Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[1].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the year from the local clock.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }

        #endregion
        #endregion


        #region ---CellChange---
        /// <summary>
        /// Handles edits on the main sheet. iRow and iCol are one-based, since cells are read at
        /// iRow - 1 and iCol is compared with the one-based column number from
        /// ColumnLettersToIndex. Edits in rows 47 to 50 rebuild column Z of those rows. An edit in
        /// column C adjusts column R of that row, and on rows after 50 it also refreshes column L.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Tinh lai chi tieu muc A
                if (iRow >= 47 && iRow < 51)
                {
                    // Uses the passed ToKhaiInfo while the next two calls use the cached
                    // _ToKhaiInfo. These are the same only after AutoBindData_0.
                    TinhLaiChiTieu23_25_27_29Default(winFpSpread,ToKhaiInfo);
                    // The three recalculations write Z_47 to Z_50 in turn, so the last one that
                    // applies wins. Z first takes AJ, then AJ minus the appendix-1 totals when
                    // appendix 1 exists, then AL when appendix 2 exists.
                    TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
                    TinhLaiChiTieu23_25_27_29TheoPL01_2(winFpSpread, _ToKhaiInfo);
                }
                SheetView sView = winFpSpread.Sheets[0];

                // HTKK-1277
                int colIdx = HTKKFile.ColumnLettersToIndex("C");
                var obj = sView.Cells[(int)iRow - 1, (colIdx - 1)].Value;

                // Column C is one-based column 3. An edit there switches that row's column R
                // between 8 and 10 according to the appendix-2 flag.
                if (iCol == colIdx) setLaiChiTieu34(winFpSpread.Sheets[0], _ToKhaiInfo, (int)iRow);

                if (iCol == colIdx && iRow > 50)
                {
                    // Only rows after 50 are refreshed from appendix 2, and only in TH periods
                    // (see TinhLaiChiTieu33_TK).
                    TinhLaiChiTieu33_TK(winFpSpread, ToKhaiInfo, PeriodInfo, (int)iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles edits on appendix 1. In TH periods, a rate text of "10" or "10%" in column E
        /// sets code "10" in column I, and anything else sets "0". In every period, main-sheet
        /// column Z is then recomputed from the appendix-1 totals. Nothing happens when appendix 1
        /// is absent.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo PL01_1Info = ToKhaiInfo.SheetInfos[1];
                int colfThueSuat = HTKKFile.ColumnLettersToIndex("E");
                int colfMaThueSuat = HTKKFile.ColumnLettersToIndex("I");
                if (PL01_1Info != null)
                {
                    // HTKK-1277
                    string valfThueSuat = sView.Cells[(int)iRow - 1, colfThueSuat - 1].Text;
                    if (PeriodInfo.ThuHo == "TH")
                    {
                        if (valfThueSuat == "10" || valfThueSuat == "10%")
                        {
                            sView.Cells[(int)iRow - 1, colfMaThueSuat - 1].Value = "10";
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, colfMaThueSuat - 1].Value = "0";
                        }
                    }

                    TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo PL01_2Info = ToKhaiInfo.SheetInfos[2];
                int colaJ = HTKKFile.ColumnLettersToIndex("D");
                int colfThueSuat = HTKKFile.ColumnLettersToIndex("E");
                int colfMaThueST = HTKKFile.ColumnLettersToIndex("I");
                if (PL01_2Info != null)
                {
                    // HTKK-1277
                    string valfThueSuat = sView.Cells[(int)iRow - 1, colfThueSuat - 1].Text;
                    if (PeriodInfo.ThuHo == "TH")
                    {
                        // Only the exact text "10" gives code "10" here, while CellChange_1 also
                        // accepts "10%".
                        if (valfThueSuat == "10")
                        {
                            sView.Cells[(int)iRow - 1, colfMaThueST - 1].Value = "10";
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, colfMaThueST - 1].Value = "0";
                        }
                        // A change in column D or E refreshes column L on every main-sheet detail
                        // row whose column R is 8 (iRow of -1 means all rows).
                        if (iCol == colaJ || iCol == colfThueSuat)
                            TinhLaiChiTieu33_TK(winFpSpread, ToKhaiInfo, PeriodInfo, -1);
                    }
                    else
                    {
                        // A column D edit refreshes only the Q cell tied to this row's code. For
                        // example, code "2" copies J_9 into Q_50, and an empty code skips the
                        // refresh.
                        if (iCol == colaJ)
                        {
                            string valueMTS = sView.Cells[(int)iRow - 1, colfMaThueST - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(valueMTS))
                            {
                                TinhLaiChiTieu22_den_28_TK(winFpSpread,ToKhaiInfo, PeriodInfo, valueMTS);
                            }
                        }

                        // A column E edit, which can change the code, refreshes all four Q cells
                        // by passing an empty code. This happens only when the row already has a
                        // code.
                        if (iCol == colfThueSuat)
                        {
                            string valueMTS = sView.Cells[(int)iRow - 1, colfMaThueST - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(valueMTS))
                            {
                                TinhLaiChiTieu22_den_28_TK(winFpSpread,ToKhaiInfo, PeriodInfo, "");
                            }
                        }
                    }

                    // This runs in every period, so column Z always ends up with the AL values
                    // while appendix 2 exists.
                    TinhLaiChiTieu23_25_27_29TheoPL01_2(winFpSpread, _ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region ---FinishImport---
        /// <summary>
        /// After an XML import, re-applies locks, rebuilds the rate names in column E from the
        /// codes in column I, and recomputes sections A and C. It depends on _PeriodInfo having
        /// been set by AutoBindData_0.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The locks are re-applied first, because imported values may have filled cells
                // that the TH branch locks and zeroes.
                lockMucAhoacB(winFpSpread.Sheets[0], _PeriodInfo, ToKhaiInfo);
                HTKKCMCSheetInfo PL1Info = ToKhaiInfo.SheetInfos[1];
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                if (PL1Info != null)
                {
                    List<HTKKCMCTableInfo> pl1LstTable = PL1Info.Tables;
                    int colMaPL1Idx = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int colHoaDon = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int colTenThueSuat = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int colMaThueSuat = HTKKFile.ColumnLettersToIndex("I") - 1;
                    int pl1_data_rowstart = 0;
                    for (int i = 0; i < pl1LstTable.Count; i++)
                    {
                        pl1_data_rowstart = pl1LstTable[i].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo pl1_info_row = pl1LstTable[i].RowsInfo;
                        List<HTKKCMCRowValue> pl1_info_listrowvalue = pl1LstTable[i].RowsValues;
                        for (int j = 0; j < pl1_info_listrowvalue.Count; j++)
                        {
                            string strValColMaPL01 = sViewPL1.Cells[pl1_data_rowstart + j, colMaPL1Idx].Text;
                            string strValColMaThueSuat = sViewPL1.Cells[pl1_data_rowstart + j, colMaThueSuat].Text;
                            // A code missing from the rate list blanks column E, because
                            // getTenThueSuat returns an empty string when nothing matches. The XML
                            // file is read again for every row.
                            sViewPL1.Cells[pl1_data_rowstart + j, colTenThueSuat].Text = getTenThueSuat(strValColMaThueSuat);
                        }
                    }

                    // Column Z is rebuilt from the imported appendix-1 rows before section C is
                    // recalculated below.
                    TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
                }

                //Tinh muc C
                TinhLaiThueSuat(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the display name for a rate code in DM_thue_suat_GTGT.xml. Each Item value has
        /// the form "code###name". Entries with no "###" are skipped, the first match wins, and ""
        /// is returned when nothing matches. The file is reopened on every call.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string vResult = "";
            XmlDataDocument xmldoc = new XmlDataDocument();
            // With no resolver, the load cannot fetch external DTDs or entities referenced by the
            // file.
            xmldoc.XmlResolver = null;
            using (FileStream fs = new FileStream(HTKKConfig.INTERFACE_INI + "\\DM_thue_suat_GTGT.xml", FileMode.Open, FileAccess.Read))
                xmldoc.Load(fs);
            XmlNodeList xmlnode = xmldoc.GetElementsByTagName("Item");
            Dictionary<string, string> localDictionary = new Dictionary<string, string>();
            foreach (XmlNode vItem in xmlnode)
            {
                string vDataValue = vItem.Attributes["Value"].Value;
                // The "###" pattern has no regex metacharacters, so this is a plain split. "a###b"
                // gives two parts, and parts beyond the second are ignored.
                string[] vDataTag = Regex.Split(vDataValue, "###");
                if (vDataTag.Length < 2)
                    continue;
                else
                {
                    if (maThueSuat == vDataTag[0])
                    {
                        vResult = vDataTag[1];
                        break;
                    }
                }
            }
            return vResult;
        }


        /// <summary>
        /// The body is empty, so calling this has no effect.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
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
        /// After an Excel import, it rebuilds the rate text in column E of appendix 1 from the code
        /// in column I, then recomputes column Z and section C. It has no try/catch, so any
        /// exception reaches the caller unlogged. Only the first table of appendix 1 is processed.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            //HTKK-1277
            SheetView sViewPL1 = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo PL1Info = ToKhaiInfo.SheetInfos[1];
            int colfThueSuat = HTKKFile.ColumnLettersToIndex("E"); //10%
            int colfMaThueSuat = HTKKFile.ColumnLettersToIndex("I"); // '10'

            if (PL1Info != null)
            {
                for (int iRow = 0; iRow < PL1Info.Tables[0].RowsValues.Count; iRow++)
                {
                    // Despite its name, this variable holds the trimmed code from column I, not
                    // the rate text.
                    string valfThueSuat = sViewPL1.Cells[PL1Info.Tables[0].Location.DataLocationTemplateRowStart + iRow - 1, colfMaThueSuat - 1].Text.Trim();

                    if (PeriodInfo.ThuHo == "TH")
                    {
                        // In TH periods, code "10" shows as "10%", and any other code is replaced
                        // by "0" with column E blanked.
                        if (valfThueSuat == "10")
                        {
                            sViewPL1.Cells[PL1Info.Tables[0].Location.DataLocationTemplateRowStart + iRow - 1, colfThueSuat - 1].Value = "10%";
                        }
                        else
                        {
                            sViewPL1.Cells[PL1Info.Tables[0].Location.DataLocationTemplateRowStart + iRow - 1, colfThueSuat - 1].Value = "";
                            sViewPL1.Cells[PL1Info.Tables[0].Location.DataLocationTemplateRowStart + iRow - 1, colfMaThueSuat - 1].Text = "0";
                        }
                    }
                    else
                    {
                        // Outside TH periods, codes 1, 2, 3 and 5 show as the code with "%"
                        // appended, so "2" becomes "2%" and "5" becomes "5%". Any other value is
                        // reset to code "0" with column E blank.
                        if (ConvertHelpers.ConvertToDouble(valfThueSuat) == 1 || ConvertHelpers.ConvertToDouble(valfThueSuat) == 2 || ConvertHelpers.ConvertToDouble(valfThueSuat) == 3 || ConvertHelpers.ConvertToDouble(valfThueSuat) == 5 )
                        {
                            sViewPL1.Cells[PL1Info.Tables[0].Location.DataLocationTemplateRowStart + iRow - 1, colfThueSuat - 1].Value = valfThueSuat + "%";
                        }
                        else
                        {
                            sViewPL1.Cells[PL1Info.Tables[0].Location.DataLocationTemplateRowStart + iRow - 1, colfThueSuat - 1].Value = "";
                            sViewPL1.Cells[PL1Info.Tables[0].Location.DataLocationTemplateRowStart + iRow - 1, colfMaThueSuat - 1].Text = "0";
                        }
                    }
                }
                // This uses the cached _ToKhaiInfo, while the loop above used the passed
                // ToKhaiInfo.
                TinhLaiChiTieu23_25_27_29TheoPL(winFpSpread, _ToKhaiInfo);
            }
            // Section C runs whether or not appendix 1 exists. It returns early only when appendix
            // 2 is absent.
            TinhLaiThueSuat(winFpSpread, ToKhaiInfo);
        }
        #endregion

        #region --- ClearData---
        /// <summary>
        /// After appendix 1 is cleared or removed, it updates the AK_11 flag from the passed
        /// declaration and rebuilds column Z from the cached one. Failures are logged only.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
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
        /// After appendix 2 is cleared or removed, it updates the AL_11 flag, copies AL into Z when
        /// appendix 2 still exists, and then re-applies the 8 or 10 rule to every main-sheet detail
        /// row.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPl01_2[1], cellCoPl01_2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
                TinhLaiChiTieu23_25_27_29TheoPL01_2(winFpSpread, _ToKhaiInfo);

                // Passing -1 selects all detail rows. Because the flag is written first, removing
                // appendix 2 turns 8 back into 10.
                setLaiChiTieu34(winFpSpread.Sheets[0], _ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Refresh works like ClearData_1 but reads only the cached _ToKhaiInfo. Before
        /// AutoBindData_0 that is null, and the resulting exception is logged and swallowed.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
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
        /// Same as Refresh_1 for appendix 2, including the all-rows 8 or 10 pass.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, int actionType)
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


        #endregion

        #region ---TinhLaiChiTieu---
        /// <summary>
        /// Sets main-sheet Z_47 to Z_50 to the AJ value of each row minus the appendix-1 total for
        /// one rate code, summed from column G of appendix 1. It returns without writing when
        /// appendix 1 is absent, and failures are logged and not rethrown.
        /// </summary>
        public void TinhLaiChiTieu23_25_27_29TheoPL(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo PL1Info = ToKhaiInfo.SheetInfos[1];
                if (PL1Info == null)
                    return;
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                int colMaPL1Idx = HTKKFile.ColumnLettersToIndex("C") - 1;
                int colStt = HTKKFile.ColumnLettersToIndex("D") - 1;
                int colHoaDon = HTKKFile.ColumnLettersToIndex("E") - 1;
                int colThueGTViTien = HTKKFile.ColumnLettersToIndex("G") - 1;
                int colMaThueSuat = HTKKFile.ColumnLettersToIndex("I") - 1;
                // colPrint stays one-based and is reduced by 1 only where it is written.
                int colPrint = HTKKFile.ColumnLettersToIndex("Z");

                List<HTKKCMCTableInfo> pl1LstTable = PL1Info.Tables;
                double arr10 = 0, arr8 = 0, arr5 = 0, arr0 = 0;
                int pl1_data_rowstart = 0;
                for (int i = 0; i < pl1LstTable.Count; i++)
                {
                    pl1_data_rowstart = pl1LstTable[i].Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo pl1_info_row = pl1LstTable[i].RowsInfo;
                    List<HTKKCMCRowValue> pl1_info_listrowvalue = pl1LstTable[i].RowsValues;
                    // The totals restart for each table, so the values written after the loop come
                    // from the rows of the final table.
                    arr10 = 0;
                    arr8 = 0;
                    arr5 = 0;
                    arr0 = 0;
                    for (int j = 0; j < pl1_info_listrowvalue.Count; j++)
                    {
                        string strValColMaPL01 = sViewPL1.Cells[pl1_data_rowstart + j, colMaThueSuat].Text;
                        // Calling ToString on a null cell value throws. The catch then logs it,
                        // and column Z keeps its previous values.
                        string tc = sViewPL1.Cells[pl1_data_rowstart + j, colThueGTViTien].Value.ToString();

                        if (strValColMaPL01 == "1")
                        {
                            arr10 = arr10 + ConvertHelpers.ConvertToDouble(tc);
                        }
                        else if (strValColMaPL01 == "2")
                        {
                            arr5 = arr5 + ConvertHelpers.ConvertToDouble(tc);
                        }
                        else if (strValColMaPL01 == "3")
                        {
                            arr0 = arr0 + ConvertHelpers.ConvertToDouble(tc);
                        }
                        else if (strValColMaPL01 == "5")
                        {
                            arr8 = arr8 + ConvertHelpers.ConvertToDouble(tc);
                        }
                    }
                }

                double valZ_47 = ConvertHelpers.ConvertToDouble(sView.Cells[46, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double valAJ_47 = ConvertHelpers.ConvertToDouble(sView.Cells[46, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);

                double valZ_48 = ConvertHelpers.ConvertToDouble(sView.Cells[47, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double valAJ_48 = ConvertHelpers.ConvertToDouble(sView.Cells[47, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);

                double valZ_49 = ConvertHelpers.ConvertToDouble(sView.Cells[48, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double valAJ_49 = ConvertHelpers.ConvertToDouble(sView.Cells[48, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);

                double valZ_50 = ConvertHelpers.ConvertToDouble(sView.Cells[49, HTKKFile.ColumnLettersToIndex("Z") - 1].Value);
                double valAJ_50 = ConvertHelpers.ConvertToDouble(sView.Cells[49, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value);

                // Each Z cell is AJ minus one code total. For example, with AJ_47 = 1000 and two
                // code "1" rows of 300 and 200 in column G, Z_47 becomes 500. Z_48, Z_49 and Z_50
                // use codes 5, 3 and 2.
                double myValCellpl10 = valAJ_47 - arr10;
                double myValCellpl8 = valAJ_48 - arr8;
                double myValCellpl0 = valAJ_49 - arr0;
                double myValCellpl5 = valAJ_50 - arr5;

                sView.Cells[46, colPrint - 1].Value = myValCellpl10;
                sView.Cells[47, colPrint - 1].Value = myValCellpl8;
                sView.Cells[48, colPrint - 1].Value = myValCellpl0;
                sView.Cells[49, colPrint - 1].Value = myValCellpl5;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Resets Z_47 to Z_50 to a direct copy of AJ in the same rows. The other two
        /// recalculations then overwrite the result when their appendix exists.
        /// </summary>
        public void TinhLaiChiTieu23_25_27_29Default(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int colHopDong = HTKKFile.ColumnLettersToIndex("Z");
                int colMauTrang = HTKKFile.ColumnLettersToIndex("AJ");
                SheetView sView = winFpSpread.Sheets[0];
                sView.Cells[46, colHopDong - 1].Value = sView.Cells[46, colMauTrang - 1].Value;
                sView.Cells[47, colHopDong - 1].Value = sView.Cells[47, colMauTrang - 1].Value;
                sView.Cells[48, colHopDong - 1].Value = sView.Cells[48, colMauTrang - 1].Value;
                sView.Cells[49, colHopDong - 1].Value = sView.Cells[49, colMauTrang - 1].Value;
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// When appendix 2 exists, Z_47 to Z_50 take the converted AL values of the same rows,
        /// replacing whatever the AJ-based calculations wrote. When appendix 2 is absent, nothing
        /// is written.
        /// </summary>
        public void TinhLaiChiTieu23_25_27_29TheoPL01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo PL01_2Info = ToKhaiInfo.SheetInfos[2];
                if (PL01_2Info == null)
                    return;
                SheetView sViewPL1 = winFpSpread.Sheets[2];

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
        /// Switches column R of main-sheet detail rows between "10" and "8". When the AL_11 flag
        /// reads "1", a "10" becomes "8". For any other flag, an "8" becomes "10". Other values
        /// stay unchanged. A negative iRow processes every row of table 0, and otherwise only the
        /// one-based iRow is changed.
        /// </summary>
        public void setLaiChiTieu34(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow)
        {
            int[] idx = GeneralFunctions.ArrayCellId("AL_11");
            int col_chiTieu34 = HTKKFile.ColumnLettersToIndex("R");

            // The flag is compared as text, so it must display exactly "1" for appendix 2 to count
            // as present.
            string value_Thuesuat = sView.Cells[idx[1], idx[0]].Text;

            if (iRow < 0)
            {
                HTKKCMCSheetInfo pl01SheetInfo = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo table = pl01SheetInfo.Tables[0];   //table chitieu

                int rowStart = table.Location.DataLocationTemplateRowStart;

                for (int row = 0; row < table.RowsValues.Count; row++)
                {
                    string valchitieu34 = sView.Cells[rowStart + row - 1, col_chiTieu34 - 1].Text;
                    if (value_Thuesuat == "1" && valchitieu34 == "10")
                        sView.Cells[rowStart + row - 1, col_chiTieu34 - 1].Text = "8";
                    else if (value_Thuesuat != "1" && valchitieu34 == "8")
                        sView.Cells[rowStart + row - 1, col_chiTieu34 - 1].Text = "10";
                }
            }
            else
            {
                string valchitieu34 = sView.Cells[iRow - 1, col_chiTieu34 - 1].Text;
                if (value_Thuesuat == "1" && valchitieu34 == "10")
                    sView.Cells[iRow - 1, col_chiTieu34 - 1].Text = "8"; 
                else if (value_Thuesuat != "1" && valchitieu34 == "8")
                    sView.Cells[iRow - 1, col_chiTieu34 - 1].Text = "10";
            }

        }

        #endregion

        #region --- Lock PL01 ---
        /// <summary>
        /// Sets the lock state of the main sheet for the period type. TH periods lock and zero K_47
        /// and Q_47 to Q_50, zero Z_47 to Z_50, and unlock columns C and L of the detail rows.
        /// Other periods do the reverse and clear columns C and L. The cell at zero-based row 6,
        /// column H is set to true or false to match.
        /// </summary>
        public void lockMucAhoacB(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo pl01SheetInfo = ToKhaiInfo.SheetInfos[0];


            // Addresses are stored as "###"-separated strings and split into single addresses,
            // each turned into a row and column by ArrayCellId.
            string strLocks = "K_47###Q_47###Q_48###Q_49###Q_50";
            string strClears = "Z_47###Z_48###Z_49###Z_50";
            string symbol = "###";

            string[] locks = strLocks.Split(new string[] { symbol }, StringSplitOptions.None);
            string[] clears = strClears.Split(new string[] { symbol }, StringSplitOptions.None);

            // ThuHo is dereferenced directly, so a null ThuHo throws here. AutoBindData_0 catches
            // that and logs it, while FinishImportXML rethrows it.
            if (PeriodInfo.ThuHo.Equals("TH"))
            {
                sView.Cells[6, HTKKFile.ColumnLettersToIndex("H") - 1].Value = true;

                int[] idxCells;
                for (int i = 0; i < locks.Length; i++)
                {
                    idxCells = GeneralFunctions.ArrayCellId(locks[i]);

                    sView.Cells[idxCells[1], idxCells[0]].Locked = true;
                    // The locked cells are also zeroed, so values entered before switching to TH
                    // no longer count.
                    sView.Cells[idxCells[1], idxCells[0]].Value = 0;
                }

                for (int i = 0; i < clears.Length; i++)
                {
                    idxCells = GeneralFunctions.ArrayCellId(clears[i]);

                    sView.Cells[idxCells[1], idxCells[0]].Value = 0;
                }


                HTKKCMCTableInfo table = pl01SheetInfo.Tables[0];   //table chitieu
                int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                int colChiTieu = HTKKFile.ColumnLettersToIndex("L") - 1;
                int colma = HTKKFile.ColumnLettersToIndex("C") - 1;


                // Only rows present in RowsValues are unlocked. Rows added later get whatever lock
                // state their template has.
                for (int row = 0; row < table.RowsValues.Count; row++)
                {
                    sView.Cells[rowStart + row, colChiTieu].Locked = false;
                    sView.Cells[rowStart + row, colma].Locked = false;
                }
            }
            else
            {
                //HTKK-1260 new ND15
                sView.Cells[6, HTKKFile.ColumnLettersToIndex("H") - 1].Value = false;

                // Outside TH periods, the five cells are unlocked but their values are kept.
                int[] idxCells;
                for (int i = 0; i < locks.Length; i++)
                {
                    idxCells = GeneralFunctions.ArrayCellId(locks[i]);
                    sView.Cells[idxCells[1], idxCells[0]].Locked = false;
                }


                HTKKCMCTableInfo table = pl01SheetInfo.Tables[0];   //table chitieu
                int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                int colChiTieu = HTKKFile.ColumnLettersToIndex("L") - 1;
                int colma = HTKKFile.ColumnLettersToIndex("C") - 1;

                // Outside TH periods, every detail row is locked and cleared, with C set to empty
                // text and L to 0. Switching the period type therefore discards the detail values.
                for (int row = 0; row < table.RowsValues.Count; row++)
                {
                    sView.Cells[rowStart + row, colChiTieu].Locked = true;
                    sView.Cells[rowStart + row, colma].Locked = true;
                    sView.Cells[rowStart + row, colma].Value = "";
                    sView.Cells[rowStart + row, colChiTieu].Value = 0;
                }
            }
        }
        #endregion

        #region ---TinhLaiThueSuat -- muc C--
        /// <summary>
        /// Section C recalculation. For each appendix-2 row with an empty code in column I, it
        /// copies the column E text into I. It then refreshes Q_47 to Q_50 for all codes and takes
        /// Z from AL. It does nothing when appendix 2 is absent.
        /// </summary>
        public void TinhLaiThueSuat(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView sViewPL2 = winFpSpread.Sheets[2];
            HTKKCMCSheetInfo PL2Info = ToKhaiInfo.SheetInfos[2];
            if (PL2Info == null)
                return;
            int colfThueSuat = HTKKFile.ColumnLettersToIndex("E");
            int colfMaThueSuat = HTKKFile.ColumnLettersToIndex("I");

            HTKKCMCTableInfo PL2_table = PL2Info.Tables[0];
            int rowStartPL2 = PL2_table.Location.DataLocationTemplateRowStart;
            for (int j = 0; j < PL2_table.RowsValues.Count; j++)
            {
                string val_thueSuat = sViewPL2.Cells[rowStartPL2 + j - 1, colfMaThueSuat - 1].Text.Trim();
                // Existing codes are never overwritten. Only empty ones are filled from column E.
                if (string.IsNullOrEmpty(val_thueSuat))
                {
                    string val_thueSuat_Digit = sViewPL2.Cells[rowStartPL2 + j - 1, colfThueSuat - 1].Text.Trim();

                    if (!string.IsNullOrEmpty(val_thueSuat_Digit))
                    {
                        sViewPL2.Cells[rowStartPL2 + j - 1, colfMaThueSuat - 1].Text = val_thueSuat_Digit;
                    }
                }
            }

            // The cached _PeriodInfo is used here, so this step needs AutoBindData_0 to have run.
            TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, _PeriodInfo, "");
            TinhLaiChiTieu23_25_27_29TheoPL01_2(winFpSpread, _ToKhaiInfo);
        }

        /// <summary>
        /// Outside TH periods, and only when appendix 2 exists, it copies appendix-2 totals into
        /// main-sheet Q_47 to Q_50. An empty valueMaThueSuat refreshes all four cells, a code of 1,
        /// 5, 3 or 2 refreshes only its own cell, and any other code refreshes none.
        /// </summary>
        public void TinhLaiChiTieu22_den_28_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, string valueMaThueSuat)
        {
            int[] idx1 = GeneralFunctions.ArrayCellId("Q_47");
            int[] idx2 = GeneralFunctions.ArrayCellId("Q_48");
            int[] idx3 = GeneralFunctions.ArrayCellId("Q_49");
            int[] idx4 = GeneralFunctions.ArrayCellId("Q_50");

            int[] id_pl01_tk10 = GeneralFunctions.ArrayCellId("I_9");
            int[] id_pl01_tk5 = GeneralFunctions.ArrayCellId("J_9");
            int[] id_pl01_tk0 = GeneralFunctions.ArrayCellId("K_9");
            int[] id_pl01_tkkhac = GeneralFunctions.ArrayCellId("L_9");

            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo PL01_2Info = ToKhaiInfo.SheetInfos[2];
            if (PL01_2Info != null && !PeriodInfo.ThuHo.Equals("TH"))
            {
                SheetView sViewPl01_2 = winFpSpread.Sheets[2];

                // The code-to-cell mapping is: "1" copies I_9 into Q_47, "5" copies L_9 into Q_48,
                // "3" copies K_9 into Q_49, and "2" copies J_9 into Q_50.
                if (valueMaThueSuat == "1" || valueMaThueSuat == "")
                    sView.Cells[idx1[1], idx1[0]].Value = sViewPl01_2.Cells[id_pl01_tk10[1], id_pl01_tk10[0]].Value;

                if (valueMaThueSuat == "5" || valueMaThueSuat == "")
                    sView.Cells[idx2[1], idx2[0]].Value = sViewPl01_2.Cells[id_pl01_tkkhac[1], id_pl01_tkkhac[0]].Value;

                if (valueMaThueSuat == "3" || valueMaThueSuat == "")
                    sView.Cells[idx3[1], idx3[0]].Value = sViewPl01_2.Cells[id_pl01_tk0[1], id_pl01_tk0[0]].Value;

                if (valueMaThueSuat == "2" || valueMaThueSuat == "")
                    sView.Cells[idx4[1], idx4[0]].Value = sViewPl01_2.Cells[id_pl01_tk5[1], id_pl01_tk5[0]].Value;
            }
        }

        /// <summary>
        /// In TH periods, and only when appendix 2 exists, it copies appendix-2 cell N_9 into
        /// column L of main-sheet detail rows whose column R reads "8". A negative iRow processes
        /// every row of table 0. Otherwise only the one-based iRow is processed.
        /// </summary>
        public void TinhLaiChiTieu33_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, int iRow)
        {
            int colMaTSuat = HTKKFile.ColumnLettersToIndex("L");
            int col_ChiTieu33 = HTKKFile.ColumnLettersToIndex("R");

            int[] idx33th = GeneralFunctions.ArrayCellId("N_9");

            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo pl01SheetInfo = ToKhaiInfo.SheetInfos[0];
            HTKKCMCSheetInfo PL01_2Info = ToKhaiInfo.SheetInfos[2];
            if (PL01_2Info != null && PeriodInfo.ThuHo.Equals("TH"))
            {
                SheetView sViewPl01_2 = winFpSpread.Sheets[2];

                HTKKCMCTableInfo table = pl01SheetInfo.Tables[0];   //table chitieu
                int rowStart = table.Location.DataLocationTemplateRowStart;

                // The all-rows pass is used after appendix-2 edits, which can affect every row. A
                // single row is passed from a column C edit on the main sheet.
                if (iRow < 0)
                {
                    for (int row = 0; row < table.RowsValues.Count; row++)
                    {
                        string valchitieu33 = sView.Cells[rowStart + row - 1, col_ChiTieu33 - 1].Text.Trim();
                        // R is trimmed before comparing, so " 8" also matches. Rows whose R is
                        // "10" keep their column L value.
                        if (valchitieu33 == "8")
                        {
                            sView.Cells[rowStart + row - 1, colMaTSuat - 1].Value = sViewPl01_2.Cells[idx33th[1], idx33th[0]].Value;
                        }
                    }
                }
                else
                {
                    string valchitieu33 = sView.Cells[iRow - 1, col_ChiTieu33 - 1].Text.Trim();
                    if (valchitieu33 == "8")
                    {
                        sView.Cells[iRow - 1, colMaTSuat - 1].Value = sViewPl01_2.Cells[idx33th[1], idx33th[0]].Value;
                    }
                }
            }
        }

        #endregion
    }
}
