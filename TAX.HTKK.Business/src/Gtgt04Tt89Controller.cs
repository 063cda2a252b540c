/*
 * Keeps a two-sheet declaration form consistent: sheet 0 is the main declaration and sheet 1 is an
 * optional appendix, whose SheetInfos entry is null when it is absent. AutoBindData_0 stores the
 * declaration and period objects in fields and sets up the main sheet: the appendix flag cell,
 * address locks and combo boxes, and locked or unlocked input rows. The cell-change, clear,
 * refresh and import handlers then recompute totals in a fixed order. Fixed cells in row 9 of the
 * appendix are copied into the ct22–ct28 cells of the main sheet, and each ct23–ct29 cell is then
 * loaded from column AW of its own row. Validate_0 marks bad cells pink and colours the first tab
 * according to the worst warning level.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using System.Reflection;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Handlers receive FarPoint row and column numbers that are one higher than the zero-based
    /// Cells indexes, which is why most cell accesses below subtract 1.
    /// </summary>
    public class Gtgt04Tt89Controller
    {
        #region khai báo tham số đường dẫn XML
        // đường dẫn vùng 01_1
        string pathTkCt23 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/PPhoiCCapHHoa/ct23";
        /// <summary>
        /// The ct23, ct25, ct27 and ct29 cells are overwritten by
        /// TinhLaiChiTieu23_25_27_29TheoPL01_1 with the value in column AW of the same row.
        /// </summary>
        string pathTkCt25 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/DVuXDungKoBaoThauNVL/ct25";
        string pathTkCt27 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/HHoaXDungCoBaoThauNVL/ct27";
        string pathTkCt29 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/HDongKDoanhKhac/ct29";

        // đường dẫn vùng 01_1B
        string pathTkCt22 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/PPhoiCCapHHoa/ct22";
        /// <summary>
        /// TinhLaiChiTieu22_den_28_TK fills the cells at ct22, ct24, ct26 and ct28 from row 9 of
        /// the appendix. The rows of ct22 and ct28 also bound the range that CellChange_0 watches
        /// and that lockMucAhoacB locks or unlocks in column Q.
        /// </summary>
        string pathTkCt24 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/DVuXDungKoBaoThauNVL/ct24";
        string pathTkCt26 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/HHoaXDungCoBaoThauNVL/ct26";
        string pathTkCt28 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/HDongKDoanhKhac/ct28";

        /// <summary>
        /// lockMucAhoacB locks and zeroes column K on the rows of ct21a and ct21b, or unlocks it,
        /// depending on the period settings.
        /// </summary>
        string pathTkCt21a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/ct21a";
        string pathTkCt21b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KhaiThueTPPTTTDT/ct21b";
        #endregion

        /// <summary>
        /// Like every ColumnLettersToIndex result in this class, this value has 1 subtracted before
        /// it is used as a Cells column index.
        /// </summary>
        int colCongThucTK = HTKKFile.ColumnLettersToIndex("AW");

        /// <summary>
        /// ArrayCellId results are used as [column, row] pairs, indexed into Cells as [1] for the
        /// row and [0] for the column.
        /// </summary>
        int[] cell11a_TK = GeneralFunctions.ArrayCellId("G_69");
        int[] cell11aMa_TK = GeneralFunctions.ArrayCellId("AT_69");

        /// <summary>
        /// anHien9_10_11_theoCQT uses the rows of cellct09_TK, cell11c_TK and cell11a_TK to bound
        /// the row ranges it locks or unlocks. Validate_0 checks the tax code in cellct10_TK.
        /// </summary>
        int[] cellct09_TK = GeneralFunctions.ArrayCellId("C_61");
        int[] cellct10_TK = GeneralFunctions.ArrayCellId("N_63");

        int[] cell11c_TK = GeneralFunctions.ArrayCellId("G_67");
        int[] cell11cMa_TK = GeneralFunctions.ArrayCellId("AT_67");

        /// <summary>
        /// Holds 1 when the appendix sheet exists and 0 when it does not. setLaiChiTieu34 compares
        /// this cell's text with "1".
        /// </summary>
        int[] cellCoPl01_1 = GeneralFunctions.ArrayCellId("AT_41");

        /// <summary>
        /// Validate_0 marks this cell pink for the single-row rule and clears it again on each run.
        /// </summary>
        int[] cellctBDS = GeneralFunctions.ArrayCellId("B_72");


        #region khai báo tham số lưu trữ TTinkhaichinh
        /// <summary>
        /// Only AutoBindData_0 assigns these fields. CellChange_0, CellChange_1, ClearData_1,
        /// Refresh_1 and TinhLaiThueSuat_PL01_1 read them, so they depend on binding having run
        /// first.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        private HTKKPeriodInfo _PeriodInfo = null;
        #endregion

        #region auto bind du lieu vao bang
        /// <summary>
        /// Runs the main-sheet setup in three steps: the appendix flag, then the address area locks
        /// and combo boxes, then the period-driven locks from lockMucAhoacB. Every step after the
        /// one that throws is skipped, because the exception is only logged.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                _PeriodInfo = PeriodInfo;

                SheetView sView = winFpSpread.Sheets[0];                
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTTinChungInfo CQT = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // The flag is derived from whether SheetInfos[1] is null. ClearData_1 and
                // Refresh_1 recompute it the same way, so it follows the appendix being added or
                // removed.
                if (ToKhaiInfo.SheetInfos[1] == null)
                {
                    sView.Cells[cellCoPl01_1[1], cellCoPl01_1[0]].Value = 0;
                }
                else
                {
                    sView.Cells[cellCoPl01_1[1], cellCoPl01_1[0]].Value = 1;
                }
                // được ẩn theo CQT
                anHien9_10_11_theoCQT(sView, sInfo, TTinChung, PeriodInfo);
                // Bảng địa chỉ được hiểm theo CQT
                anHienBangDiaChi(sView, sInfo, TTinChung, PeriodInfo);
                // This call runs after the address setup and is the last step of binding. It
                // writes both the lock states and the zeroed values that depend on ThuHo and
                // TieuMucHachToanVal.
                lockMucAhoacB(sView, PeriodInfo, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failed bind leaves the sheet
                // partly set up.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region khởi tạo sự kiện nút ấn trong các ô trên spreadsheet
        /// <summary>
        /// Only the button at row 0, column 2 opens the list template. Clicks on any other cell do
        /// nothing. Errors are logged and then passed on to the caller.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // nút Xem bảng kê
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_04_GiamThue_GTGT_NQ142_GTGT_TT89.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied into the temp folder with overwrite on and opened from
                // there through the shell. The user therefore works on the copy, and reopening the
                // list replaces that copy.
                string sFileTemp = System.IO.Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, sFileTemp, true);
                System.Diagnostics.Process.Start(sFileTemp);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // When the copy or the launch fails, the user sees message 0433 instead of an
                // exception.
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }
        #endregion

        #region validate du lieu

        /// <summary>
        /// Returns true whenever Validate_0 finishes without throwing. Failed checks are reported
        /// only through pink cells and the tab colour, not through the return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool isValid = true;
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return isValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Without a main sheet entry there is nothing to check, and the tab colour is left
                // unchanged.
                if (sInfo == null)
                {
                    return;
                }
                SheetView sView = winFpSpread.Sheets[0];
                int wLevel = 0;
                // Starts from the level stored for sheet 0, or 0 if none is stored. The checks
                // below can only raise it to 2. The dictionary itself is only read.
                levelWarning.TryGetValue(0, out wLevel);

                // The message texts come from cells E20, E24, E25 and E29 of the sheet itself. A
                // wording change therefore belongs in the template, not in this code.
                string strMessage11 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string strMessage12 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string strMessage13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string strMessage15 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));




                // check text field nhap ma số thuế của người chuyển nhượng
                string maSoThue_pl = sView.Cells[cellct10_TK[1], cellct10_TK[0]].Text.Trim();
                // The old mark is removed before the check, so a corrected or cleared tax code
                // loses its pink colour.
                HTKKFile.RemoveValidate(sView, cellct10_TK[1], cellct10_TK[0], false);
                if (!string.IsNullOrEmpty(maSoThue_pl))
                {
                    // A five-character code is checked by CheckMaSoThue5So and any other length by
                    // CheckMaSoThueCCCD. An empty field is not checked at all.
                    if (maSoThue_pl.Length == 5)
                    {
                        if (!ValidateBase.CheckMaSoThue5So(maSoThue_pl))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellct10_TK[1], cellct10_TK[0], strMessage11, 0);
                            wLevel = 2;
                        }
                    }
                    else
                    {
                        if (!ValidateBase.CheckMaSoThueCCCD(maSoThue_pl))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellct10_TK[1], cellct10_TK[0], strMessage11, 0);
                            wLevel = 2;
                        }
                    }

                }


                // đưa về background nếu không ai thỏa mãn

                HTKKFile.RemoveValidateBackGround1(sView, cellctBDS[1], cellctBDS[0]);
                // Marks cellctBDS when ToChucCNDNVonChuyenNhuong is 1 or 3 and table 0 has exactly
                // one row in a period whose KieuKy is "M". For example, type 3 with one row in an
                // "M" period is marked, while two rows or another KieuKy pass.
                if (
                    (PeriodInfo.ToChucCNDNVonChuyenNhuong == 1 || PeriodInfo.ToChucCNDNVonChuyenNhuong == 3)
                    && (sInfo.Tables[0].RowsValues.Count == 1 && PeriodInfo.KieuKy == "M")
                   )
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellctBDS[1], cellctBDS[0], strMessage13, 0);
                    wLevel = 2;
                }


                #region Khoong cho phep 2 hang nhau tren cung 1 row CCDV co TS 5
                string tieuMukyBao = PeriodInfo.TieuMucHachToanVal;
                HTKKCMCTableInfo tbInfo_2 = sInfo.Tables[1];
                // Zero-based index of the first data row of table 1. Column R holds the rate read
                // as TS, and column C is the field being checked.
                int row01_1 = tbInfo_2.Location.DataLocationTemplateRowStart - 1;
                int col01_1_TS = HTKKFile.ColumnLettersToIndex("R") - 1;
                int idxColC = HTKKFile.ColumnLettersToIndex("C") - 1;
                // colIdxCTS is the position, within the row template's cells, of the cell whose
                // template column is C. GetRowIndexInTableByCompare uses it to compare the stored
                // row values.
                int colIdxCTS = tbInfo_2.RowsInfo.Cells.FindIndex(
                  delegate (HTKKCMCTableCellInfo x) { return x.CellTemplate.ColIndex == idxColC + 1; });


                for (int it = 0; it < tbInfo_2.RowsValues.Count; it++)
                {
                    // Each row's mark in column C is cleared first, so only the two rules below
                    // can leave it pink.
                    HTKKFile.RemoveValidate(sView, row01_1 + it, idxColC, false);
                    // When TieuMucHachToanVal is 02 to 05 and ToChucCNDNVonChuyenNhuong is 1, any
                    // row whose column R converts to exactly 5 is marked in column C.
                    if ((tieuMukyBao.Equals("02")
                        || tieuMukyBao.Equals("03") || tieuMukyBao.Equals("04") || tieuMukyBao.Equals("05")) && PeriodInfo.ToChucCNDNVonChuyenNhuong == 1)
                    {
                        double TS = ConvertHelpers.ConvertToDouble(sView.Cells[row01_1 + it, col01_1_TS].Value);
                        if (TS == 5)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, row01_1 + it, idxColC, strMessage12, 0);
                            wLevel = 2;
                        }
                    }

                    string checkThayDoi = sView.Cells[row01_1 + it, idxColC].Text;
                    if (!string.IsNullOrEmpty(checkThayDoi))
                    {
                        // Counts the table rows whose stored column C value equals this row's
                        // text. If two rows both hold the same text, the count is 2 for each of
                        // them, so both rows are marked. Empty cells are skipped.
                        List<HTKKCMCRowValue> rowInTableColCValues = GeneralFunctions.GetRowIndexInTableByCompare(tbInfo_2, colIdxCTS, checkThayDoi);
                        if (rowInTableColCValues.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, row01_1 + it, idxColC, strMessage15, 0);
                            wLevel = 2;
                        }
                    }
                }





                #endregion


                // The tab colour shows the worst level: 2 gives pink, 1 gives yellow and anything
                // else gives white.
                if (wLevel == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (wLevel == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region khai báo sự kiện xóa hoặc thêm row trigger nút +/-
        /// <summary>
        /// iRow and iCol are one above the zero-based Cells indexes. Each block reacts to its own
        /// region, and several blocks can fire for one edit.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int idxColC = HTKKFile.ColumnLettersToIndex("C");
                int idxColT = HTKKFile.ColumnLettersToIndex("T");
                int idxColL = HTKKFile.ColumnLettersToIndex("L");
                int wLeaveColi = HTKKFile.ColumnLettersToIndex("AT");


                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                //tính lại chỉ tiêu vùng 01-1
                HTKKCMCCellInfo sCell_22 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt22); });
                HTKKCMCCellInfo sCell_28 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt28); });

                if (sCell_22 != null && sCell_28 != null)
                {
                    // An edit anywhere between the rows of ct22 and ct28 reloads ct23–ct29 from
                    // column AW. The block is skipped if either bounding cell is missing.
                    if (iRow >= sCell_22.CellTemplate.RowIndex && iRow <= sCell_28.CellTemplate.RowIndex)
                        TinhLaiChiTieu23_25_27_29TheoPL01_1(winFpSpread, this._ToKhaiInfo);
                }


                HTKKCMCTableInfo tbInfo_1_01 = sInfo.Tables[1];
                int firstrowidx = tbInfo_1_01.Location.DataLocationTemplateRowStart;


                // vùng chỉ tiêu 34
                if (iCol == idxColC && iRow >= firstrowidx)
                    setLaiChiTieu34(winFpSpread.Sheets[0], this._ToKhaiInfo, (int)iRow);

                // vùng chỉ tiêu 33

                if (iCol == idxColC && iRow >= firstrowidx)
                {
                    TinhLaiChiTieu33_TK(winFpSpread, ToKhaiInfo, PeriodInfo, (int)iRow);
                }


                HTKKCMCTableInfo tbInfo_09_TK = sInfo.Tables[0];
                int firstrowidx_09 = tbInfo_09_TK.Location.DataLocationTemplateRowStart;
                // Covers edits in column C or T from the first data row of table 0 up to that row
                // plus the number of rows.
                if ((iCol == idxColC || iCol == idxColT ) && iRow >= firstrowidx_09 && iRow <= firstrowidx_09 + tbInfo_09_TK.RowsValues.Count)
                {
                    // Reads the edited cell itself. When that cell is not empty, the province name
                    // is written to column L and the province code to column AT of the same row.
                    string maTinh_huyen = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text ;
                    if (!string.IsNullOrEmpty(maTinh_huyen))
                    {
                        sView.Cells[(int)iRow -1, idxColL -1].Value = PeriodInfo.TenTinh;
                        sView.Cells[(int)iRow -1, wLeaveColi - 1].Value = PeriodInfo.MaTinh;
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles edits on the appendix sheet and does nothing when the appendix is absent. After
        /// each edit, ct23–ct29 are reloaded from column AW.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                int idxColD = HTKKFile.ColumnLettersToIndex("D");
                int idxColE = HTKKFile.ColumnLettersToIndex("E");
                int idxColI = HTKKFile.ColumnLettersToIndex("I");
                if (sInfo != null)
                {
                    string thueSuat = sView.Cells[(int)iRow - 1, idxColE - 1].Text;

                    if(PeriodInfo.ThuHo == "TH")
                    {
                        sView.Cells[(int)iRow - 1, idxColI - 1].Value = thueSuat;
                        if (iCol == idxColD || iCol == idxColE)
                        {
                            TinhLaiChiTieu33_TK(winFpSpread, ToKhaiInfo, PeriodInfo, -1);

                            string thueSuatValue = sView.Cells[(int)iRow - 1, idxColI - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(thueSuatValue))
                            {
                                TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, PeriodInfo, thueSuatValue);
                            }
                        }
                    }
                    else
                    {
                        
                        // Outside the "TH" case, a change in column D refreshes only the main cell
                        // that matches the code in column I. For example, code "3" refreshes ct26
                        // from K9.
                        if (iCol == idxColD)
                        {
                            string thueSuatValue = sView.Cells[(int)iRow - 1, idxColI - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(thueSuatValue))
                            {
                                TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, PeriodInfo, thueSuatValue);
                            }
                        }

                        if (iCol == idxColE)
                        {
                            string thueSuatValue = sView.Cells[(int)iRow - 1, idxColI - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(thueSuatValue))
                            {
                                TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, PeriodInfo, "");
                            }
                        }
                    }
                        TinhLaiChiTieu23_25_27_29TheoPL01_1(winFpSpread, this._ToKhaiInfo);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region khởi tạo các sự kiện sau khi import XML 
        /// <summary>
        /// For every table on the appendix, fills column E of each data row with the name that
        /// getTenThueSuat finds for the code in column I. It then runs TinhLaiThueSuat_PL01_1.
        /// Errors are logged and passed on.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sView = winFpSpread.Sheets[1];
                if (sInfo != null)
                {
                    List<HTKKCMCTableInfo> lstTableInfo = sInfo.Tables;
                    int idxColC = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int idxColD = HTKKFile.ColumnLettersToIndex("D") - 1;
                    int idxColE = HTKKFile.ColumnLettersToIndex("E") - 1;
                    int idxColI = HTKKFile.ColumnLettersToIndex("I") - 1;

                    int rowIdx = 0;
                    for (int i = 0; i < lstTableInfo.Count; i++)
                    {
                        rowIdx = lstTableInfo[i].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo rptInfo = lstTableInfo[i].RowsInfo;
                        List<HTKKCMCRowValue> lstRowValue = lstTableInfo[i].RowsValues;

                        for (int j = 0; j < lstRowValue.Count; j++)
                        {
                            string temp02 = sView.Cells[rowIdx + j, idxColC].Text;
                            string temp09 = sView.Cells[rowIdx + j, idxColI].Text;
                            // getTenThueSuat reloads the list file on each call, so this costs one
                            // file read per row.
                            sView.Cells[rowIdx + j, idxColE].Text = getTenThueSuat(temp09);
                        }
                    }
                }
                TinhLaiThueSuat_PL01_1(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the text after "###" in the first Item whose text before "###" equals the code.
        /// For example, a Value of "A###B" gives "B" for code "A". Items without a separator are
        /// skipped, and an unmatched code gives an empty string.
        /// </summary>
        private string getTenThueSuat(string maThueSuat)
        {
            string tenThueSuat = "";
            XmlDataDocument xDoc = new XmlDataDocument();
            // Setting XmlResolver to null stops the load from fetching external resources named in
            // the file.
            xDoc.XmlResolver = null;
            using (FileStream fileStream = new FileStream(HTKKConfig.INTERFACE_INI + "\\DM_thue_suat_GTGT.xml", FileMode.Open, FileAccess.Read))
                xDoc.Load(fileStream);
            XmlNodeList trangThaiNodeList = xDoc.GetElementsByTagName("Item");
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            foreach (XmlNode node in trangThaiNodeList)
            {

                // Each Item element must carry a Value attribute for this line to work.
                string value = node.Attributes["Value"].Value;
                string[] splitLabel = Regex.Split(value, "###");

                if (splitLabel.Length < 2)
                {
                    continue;
                }
                if (maThueSuat == splitLabel[0])
                {
                    tenThueSuat = splitLabel[1];
                    break;
                }

            }
            return tenThueSuat;
        }

        /// <summary>
        /// Performs no work.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            
            try
            {
               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // sau khi import excel
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            SheetView sView = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
            int idxColE = HTKKFile.ColumnLettersToIndex("E");
            int idxColI = HTKKFile.ColumnLettersToIndex("I");
            if (sInfo != null)
            {
                for (int i = 0; i < sInfo.Tables[0].RowsValues.Count; i++)
                {
                    string strClipboardThueSuat = sView.Cells[sInfo.Tables[0].Location.DataLocationTemplateRowStart + i - 1, idxColI - 1].Text.Trim();
                    if(PeriodInfo.ThuHo == "TH")
                    {
                        if (strClipboardThueSuat == "10")
                        {
                            sView.Cells[sInfo.Tables[0].Location.DataLocationTemplateRowStart + i - 1, idxColE - 1].Value = "10%";
                        }
                        else
                        {
                            sView.Cells[sInfo.Tables[0].Location.DataLocationTemplateRowStart + i - 1, idxColE - 1].Value = "";
                            sView.Cells[sInfo.Tables[0].Location.DataLocationTemplateRowStart + i - 1, idxColI - 1].Text = "0";
                        }
                    }
                    else
                    {
                        if (ConvertHelpers.ConvertToDouble(strClipboardThueSuat) == 1 || ConvertHelpers.ConvertToDouble(strClipboardThueSuat) == 2 || ConvertHelpers.ConvertToDouble(strClipboardThueSuat) == 3 || ConvertHelpers.ConvertToDouble(strClipboardThueSuat) == 5)
                        {
                            sView.Cells[sInfo.Tables[0].Location.DataLocationTemplateRowStart + i - 1, idxColE - 1].Value = strClipboardThueSuat + "%";
                        }
                        else
                        {
                            sView.Cells[sInfo.Tables[0].Location.DataLocationTemplateRowStart + i - 1, idxColE - 1].Value = "";
                            sView.Cells[sInfo.Tables[0].Location.DataLocationTemplateRowStart + i - 1, idxColI - 1].Text = "0";
                        }
                    }
                    
                }
            }
            TinhLaiThueSuat_PL01_1(winFpSpread, ToKhaiInfo);
        }
        #endregion

        #region khai báo sự kiện xóa dữ liệu
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Recomputes the appendix flag first, because setLaiChiTieu34 reads it to choose
                // between 8 and 10 in column R of every row.
                winFpSpread.Sheets[0].Cells[cellCoPl01_1[1], cellCoPl01_1[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                TinhLaiChiTieu23_25_27_29TheoPL01_1(winFpSpread, this._ToKhaiInfo);
                setLaiChiTieu34(winFpSpread.Sheets[0], this._ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region khởi tạo sự kiện làm tươi
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Does the same as ClearData_1 but uses the stored _ToKhaiInfo. actionType is not
                // read.
                winFpSpread.Sheets[0].Cells[cellCoPl01_1[1], cellCoPl01_1[0]].Value = this._ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                TinhLaiChiTieu23_25_27_29TheoPL01_1(winFpSpread, this._ToKhaiInfo);
                setLaiChiTieu34(winFpSpread.Sheets[0], this._ToKhaiInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion


        /// <summary>
        /// Each of ct23, ct25, ct27 and ct29 receives the value in column AW of its own row,
        /// converted to double. Cells that are missing from StaticCells are skipped. Errors are
        /// logged and not passed on.
        /// </summary>
        public void TinhLaiChiTieu23_25_27_29TheoPL01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // lay thong tin chi tieu 23
                HTKKCMCCellInfo sCell_23 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt23); });
                HTKKCMCCellInfo sCell_25 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt25); });
                HTKKCMCCellInfo sCell_27 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt27); });
                HTKKCMCCellInfo sCell_29 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt29); });

                if (sCell_23 != null) sView.Cells[sCell_23.CellTemplate.RowIndex - 1, sCell_23.CellTemplate.ColIndex - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[sCell_23.CellTemplate.RowIndex - 1, colCongThucTK - 1].Value);

                if (sCell_25 != null) sView.Cells[sCell_25.CellTemplate.RowIndex - 1, sCell_25.CellTemplate.ColIndex - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[sCell_25.CellTemplate.RowIndex - 1, colCongThucTK - 1].Value);

                if (sCell_27 != null) sView.Cells[sCell_27.CellTemplate.RowIndex - 1, sCell_27.CellTemplate.ColIndex - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[sCell_27.CellTemplate.RowIndex - 1, colCongThucTK - 1].Value);

                if (sCell_29 != null) sView.Cells[sCell_29.CellTemplate.RowIndex - 1, sCell_29.CellTemplate.ColIndex - 1].Value = ConvertHelpers.ConvertToDouble(sView.Cells[sCell_29.CellTemplate.RowIndex - 1, colCongThucTK - 1].Value);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public void TinhLaiThueSuat_PL01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView sView_pl01_1 = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sInfo_pl01_1 = ToKhaiInfo.SheetInfos[1];

            if (sInfo_pl01_1 == null) return;


            int idxColE = HTKKFile.ColumnLettersToIndex("E");
            int idxColI = HTKKFile.ColumnLettersToIndex("I");

            HTKKCMCTableInfo tbInfo_01_1 = sInfo_pl01_1.Tables[1];
            int firstrowidx_pl01_1 = tbInfo_01_1.Location.DataLocationTemplateRowStart;
            for (int it = 0; it < tbInfo_01_1.RowsValues.Count; it++)
            {
                string strClibboardData = sView_pl01_1.Cells[firstrowidx_pl01_1 + it - 1, idxColI - 1].Text.Trim();
                if (string.IsNullOrEmpty(strClibboardData))
                {
                    string thueSuat = sView_pl01_1.Cells[firstrowidx_pl01_1 + it - 1, idxColE - 1].Text.Trim();
                    if (!string.IsNullOrEmpty(thueSuat))
                    {
                        sView_pl01_1.Cells[firstrowidx_pl01_1 + it - 1, idxColI - 1].Text = thueSuat;
                    }
                }
            }
            TinhLaiChiTieu22_den_28_TK(winFpSpread, ToKhaiInfo, this._PeriodInfo, "");
            TinhLaiChiTieu23_25_27_29TheoPL01_1(winFpSpread, this._ToKhaiInfo);


        }
        /// <summary>
        /// Copies values from row 9 of the appendix into the main sheet according to the code. Code
        /// "1" fills ct22 from I9, "5" fills ct24 from L9, "3" fills ct26 from K9 and "2" fills
        /// ct28 from J9. An empty code fills all four, and any other code changes nothing. Nothing
        /// happens without an appendix.
        /// </summary>
        public void TinhLaiChiTieu22_den_28_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, string valueMaThueSuat)
        {
            int[] idx_10_Byte_chuyenNhuongDatKoBDSChiTiet = GeneralFunctions.ArrayCellId("I_9");
            int[] idx_10_Byte_chuyenNhuongBDSChiTiet = GeneralFunctions.ArrayCellId("J_9");
            int[] idx_10_Byte_chuyenNhuongBDS = GeneralFunctions.ArrayCellId("K_9");
            int[] idx_10_Byte = GeneralFunctions.ArrayCellId("L_9");

            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sInfo_pl01_1 = ToKhaiInfo.SheetInfos[1];
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

            HTKKCMCCellInfo sCell_22 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt22); });
            HTKKCMCCellInfo sCell_24 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt24); });
            HTKKCMCCellInfo sCell_26 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt26); });
            HTKKCMCCellInfo sCell_28 = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt28); });

            if (sInfo_pl01_1 != null)
            {
                SheetView sView_2 = winFpSpread.Sheets[1];
                if (sCell_22 != null)
                {
                    if (valueMaThueSuat == "1" || valueMaThueSuat == "")
                        sView.Cells[sCell_22.CellTemplate.RowIndex - 1, sCell_22.CellTemplate.ColIndex - 1].Value = sView_2.Cells[idx_10_Byte_chuyenNhuongDatKoBDSChiTiet[1], idx_10_Byte_chuyenNhuongDatKoBDSChiTiet[0]].Value;
                }


                if (sCell_24 != null)
                {
                    if (valueMaThueSuat == "5" || valueMaThueSuat == "")
                        sView.Cells[sCell_24.CellTemplate.RowIndex - 1, sCell_24.CellTemplate.ColIndex - 1].Value = sView_2.Cells[idx_10_Byte[1], idx_10_Byte[0]].Value;
                }
                if (sCell_26 != null)
                {
                    if (valueMaThueSuat == "3" || valueMaThueSuat == "")
                        sView.Cells[sCell_26.CellTemplate.RowIndex - 1, sCell_26.CellTemplate.ColIndex - 1].Value = sView_2.Cells[idx_10_Byte_chuyenNhuongBDS[1], idx_10_Byte_chuyenNhuongBDS[0]].Value;
                }
                if (sCell_28 != null)
                {
                    if (valueMaThueSuat == "2" || valueMaThueSuat == "")
                        sView.Cells[sCell_28.CellTemplate.RowIndex - 1, sCell_28.CellTemplate.ColIndex - 1].Value = sView_2.Cells[idx_10_Byte_chuyenNhuongBDSChiTiet[1], idx_10_Byte_chuyenNhuongBDSChiTiet[0]].Value;
                }
            }
        }

        public void lockMucAhoacB(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
            HTKKCMCSheetInfo sInfo_0 = ToKhaiInfo.SheetInfos[0];

            HTKKCMCCellInfo sCell_22 = sInfo_0.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt22); });
            HTKKCMCCellInfo sCell_28 = sInfo_0.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt28); });

            HTKKCMCCellInfo sCell_21a = sInfo_0.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt21a); });
            HTKKCMCCellInfo sCell_21b = sInfo_0.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals(pathTkCt21b); });

            // The flags for the period are written into fixed row index 26. AT holds whether ThuHo
            // is "TH", AV and AW hold the transfer type, AR holds the business line and AU holds
            // TieuMucHachToanVal.
            if (PeriodInfo.ThuHo.Equals("TH")) sView.Cells[26, HTKKFile.ColumnLettersToIndex("AT") - 1].Value = true; else sView.Cells[26, HTKKFile.ColumnLettersToIndex("AT") - 1].Value = false;

            // ToChucCNDNVonChuyenNhuong maps to AV/AW as follows: 1 gives true/false, 3 gives
            // true/true, 2 gives false/true, and any other value gives false/false.
            if (PeriodInfo.ToChucCNDNVonChuyenNhuong == 1)
            {
                sView.Cells[26, HTKKFile.ColumnLettersToIndex("AV") - 1].Value = true;
                sView.Cells[26, HTKKFile.ColumnLettersToIndex("AW") - 1].Value = false;
            }
            else if (PeriodInfo.ToChucCNDNVonChuyenNhuong == 3)
            {
                sView.Cells[26, HTKKFile.ColumnLettersToIndex("AV") - 1].Value = true;
                sView.Cells[26, HTKKFile.ColumnLettersToIndex("AW") - 1].Value = true;
            }
            else if (PeriodInfo.ToChucCNDNVonChuyenNhuong == 2)
            {
                sView.Cells[26, HTKKFile.ColumnLettersToIndex("AV") - 1].Value = false;
                sView.Cells[26, HTKKFile.ColumnLettersToIndex("AW") - 1].Value = true;
            }
            else
            {
                sView.Cells[26, HTKKFile.ColumnLettersToIndex("AV") - 1].Value = false;
                sView.Cells[26, HTKKFile.ColumnLettersToIndex("AW") - 1].Value = false;
            }
            sView.Cells[26, HTKKFile.ColumnLettersToIndex("AR") - 1].Text = PeriodInfo.NganhNgheKinhDoanh;
            sView.Rows[26].Height = 30;
            sView.Cells[26, HTKKFile.ColumnLettersToIndex("AU") - 1].Value = PeriodInfo.TieuMucHachToanVal;
            // Column Q from the ct22 row through the ct28 row is unlocked unless ThuHo is "TH" and
            // TieuMucHachToanVal is neither 05 nor 06.
            if (!PeriodInfo.ThuHo.Equals("TH") || PeriodInfo.TieuMucHachToanVal.Equals("05") || PeriodInfo.TieuMucHachToanVal.Equals("06"))
            {
                if (sCell_22 != null && sCell_28 != null)
                {
                    for (int i = sCell_22.CellTemplate.RowIndex; i <= sCell_28.CellTemplate.RowIndex; i++)
                    {
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;
                    }
                }



                // With 05 or 06, column K of ct21a and ct21b is locked and set to 0. Otherwise it
                // is unlocked and keeps its value.
                if (PeriodInfo.TieuMucHachToanVal.Equals("05") || PeriodInfo.TieuMucHachToanVal.Equals("06"))
                {
                    if (sCell_21a != null)
                    {
                        sView.Cells[sCell_21a.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = true;
                        sView.Cells[sCell_21a.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value = 0;
                    }

                    if (sCell_21b != null)
                    {
                        sView.Cells[sCell_21b.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = true;
                        sView.Cells[sCell_21b.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value = 0;
                    }
                }
                else
                {
                    if (sCell_21a != null)
                    {
                        sView.Cells[sCell_21a.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
                    }

                    if (sCell_21b != null)
                    {
                        sView.Cells[sCell_21b.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
                    }
                }

            }
            else
            {
                // In the locked case, Q is locked and zeroed and Z is zeroed on every row in the
                // range. Column K handling sits inside this check, so it is skipped when ct22 or
                // ct28 is missing.
                if (sCell_22 != null && sCell_28 != null)
                {
                    for (int i = sCell_22.CellTemplate.RowIndex; i <= sCell_28.CellTemplate.RowIndex; i++)
                    {
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = 0;
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = 0;
                    }

                    if (sCell_21a != null)
                    {
                        sView.Cells[sCell_21a.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = true;
                        sView.Cells[sCell_21a.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value = 0;
                    }

                    if (sCell_21b != null)
                    {
                        sView.Cells[sCell_21b.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = true;
                        sView.Cells[sCell_21b.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value = 0;
                    }
                }
            }


            //check region khu vuc hang hoa, dich vu
            if (PeriodInfo.TieuMucHachToanVal.Equals("01") || PeriodInfo.TieuMucHachToanVal.Equals("02") || PeriodInfo.TieuMucHachToanVal.Equals("03") || PeriodInfo.TieuMucHachToanVal.Equals("04") || PeriodInfo.TieuMucHachToanVal.Equals("07"))
            {
                HTKKCMCTableInfo tbInfo_02_TK = sInfo.Tables[1];
                int firstrowidx_24 = tbInfo_02_TK.Location.DataLocationTemplateRowStart - 1;

                int idxColL = HTKKFile.ColumnLettersToIndex("L") - 1;
                int idxColC = HTKKFile.ColumnLettersToIndex("C") - 1;
                for (int it = 0; it < tbInfo_02_TK.RowsValues.Count; it++)
                {
                    sView.Cells[firstrowidx_24 + it, idxColL].Locked = false;
                    sView.Cells[firstrowidx_24 + it, idxColC].Locked = false;
                }
            }
            else
            {
                HTKKCMCTableInfo tbInfo_02_TK = sInfo.Tables[1];
                int firstrowidx_24 = tbInfo_02_TK.Location.DataLocationTemplateRowStart - 1;

                int idxColL = HTKKFile.ColumnLettersToIndex("L") - 1;
                int idxColC = HTKKFile.ColumnLettersToIndex("C") - 1;
                for (int it = 0; it < tbInfo_02_TK.RowsValues.Count; it++)
                {

                    sView.Cells[firstrowidx_24 + it, idxColL].Locked = true;
                    sView.Cells[firstrowidx_24 + it, idxColC].Locked = true;
                    sView.Cells[firstrowidx_24 + it, idxColC].Value = "";
                    sView.Cells[firstrowidx_24 + it, idxColL].Value = 0;
                }
            }



        }

        /// <summary>
        /// When checkCqtCungTinhNoiDongCSC is true, the two static row ranges are locked. Otherwise
        /// they are unlocked, the province name and code are written to the 11c cells, and a combo
        /// box from GetDsXaTheoMaCQT is placed one row and one column past cell11a_TK. The two
        /// ranges leave out the value cell11c_TK[1] + 1.
        /// </summary>
        public void anHien9_10_11_theoCQT(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            bool cqtCungTinhNoiDongCSC = GeneralFunctions.checkCqtCungTinhNoiDongCSC(TTinChung, PeriodInfo);
            if (cqtCungTinhNoiDongCSC)
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellct09_TK[1] + 1, cell11c_TK[1], true, true);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell11c_TK[1] + 2, cell11a_TK[1] + 1, true, true);
            }
            else
            {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellct09_TK[1] + 1, cell11c_TK[1], false, false);
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cell11c_TK[1] + 2, cell11a_TK[1] + 1, false, false);
                sView.Cells[cell11c_TK[1], cell11c_TK[0]].Value = PeriodInfo.TenTinh;
                sView.Cells[cell11cMa_TK[1], cell11cMa_TK[0]].Value = PeriodInfo.MaTinh;

                Dictionary<string, string> dsXaTheoMaCQT = GeneralFunctions.GetDsXaTheoMaCQT(PeriodInfo.maCQTQuanLy);
                GeneralFunctions.InsertCombobox(sView, cell11a_TK[1] + 1, cell11a_TK[0] + 1, dsXaTheoMaCQT, false);


            }
        }

        /// <summary>
        /// For transfer types 1 and 3, every row of table 0 gets a combo box in column T, and the
        /// list is fetched again for each row. For any other type, all columns of table 0 are
        /// locked.
        /// </summary>
        public void anHienBangDiaChi(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            int idxColL = HTKKFile.ColumnLettersToIndex("L");
            int idxColAG = HTKKFile.ColumnLettersToIndex("AT");
            int idxColT = HTKKFile.ColumnLettersToIndex("T");

            HTKKCMCTableInfo tblInfo_09 = sInfo.Tables[0];
            bool cqtCungTinhNoiDongCSC = GeneralFunctions.checkCqtCungTinhNoiDongCSC(TTinChung, PeriodInfo);
            if (PeriodInfo.ToChucCNDNVonChuyenNhuong == 1 || PeriodInfo.ToChucCNDNVonChuyenNhuong == 3)
            {
                int firstRow_09 = tblInfo_09.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tblInfo_09.RowsValues.Count; i++)
                {
                    Dictionary<string, string> dsHuyenTheoMaCQT = GeneralFunctions.GetDsXaTheoMaCQT(PeriodInfo.maCQTQuanLy);
                    GeneralFunctions.InsertCombobox(sView, firstRow_09 + i, idxColT, dsHuyenTheoMaCQT, false);                    
                }
            }
            else
            {
                // khóa lại các trường nếu chuyển nhượng nhà ở
                GeneralFunctions.LockUnLockColsInTable(sView, tblInfo_09, GeneralFunctions.getAllColumnsInTable(tblInfo_09),true, true, false);
            }
        }
        // update công thức excel
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Always returns true and changes nothing.
            return true;
        }

        #region khởi tạo sự kiện cell click 
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        #endregion


        /// <summary>
        /// Switches rate text in column R according to the appendix flag. With flag "1", "10"
        /// becomes "8"; with any other flag, "8" becomes "10"; all other text is left unchanged. A
        /// negative iRow processes every row of table 1, otherwise only the row one above index
        /// iRow - 1.
        /// </summary>
        public void setLaiChiTieu34(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, int iRow)
        {
            int idxColR = HTKKFile.ColumnLettersToIndex("R");
            string CoPl01_1 = sView.Cells[cellCoPl01_1[1], cellCoPl01_1[0]].Text;
            if (iRow < 0)
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbInfo_03__TK = sInfo.Tables[1];
                int firstrowidx_03 = tbInfo_03__TK.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tbInfo_03__TK.RowsValues.Count; i++)
                {
                    string bien01_1 = sView.Cells[firstrowidx_03 + i - 1, idxColR - 1].Text;
                    if (CoPl01_1 == "1" && bien01_1 == "10") sView.Cells[firstrowidx_03 + i - 1, idxColR - 1].Text = "8";
                    else if (CoPl01_1 != "1" && bien01_1 == "8") sView.Cells[firstrowidx_03 + i - 1, idxColR - 1].Text = "10";
                }
            }
            else
            {
                string bien01_1 = sView.Cells[iRow - 1, idxColR - 1].Text;
                if (CoPl01_1 == "1" && bien01_1 == "10") sView.Cells[iRow - 1, idxColR - 1].Text = "8";
                else if (CoPl01_1 != "1" && bien01_1 == "8") sView.Cells[iRow - 1, idxColR - 1].Text = "10";
            }
        }

        /// <summary>
        /// Runs only when the appendix exists and ThuHo is "TH". Each checked row of table 1 whose
        /// column R is "8" gets the value of appendix cell N9 in column L. Rows with any other rate
        /// keep their value. A negative iRow checks every row.
        /// </summary>
        public void TinhLaiChiTieu33_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, int iRow)
        {
            int idxColL = HTKKFile.ColumnLettersToIndex("L");
            int idxColR = HTKKFile.ColumnLettersToIndex("R");
            int[] idx_10_Byte_chuyenNhuongDatKoBDSChiTiet = GeneralFunctions.ArrayCellId("N_9");

            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
            HTKKCMCSheetInfo sInfo_2 = ToKhaiInfo.SheetInfos[1];

            if (sInfo_2 != null && PeriodInfo.ThuHo.Equals("TH"))
            {
                SheetView sView_2 = winFpSpread.Sheets[1];

                HTKKCMCTableInfo tbInfo_03__TK = sInfo.Tables[1];
                int firstrowidx_03 = tbInfo_03__TK.Location.DataLocationTemplateRowStart;

                if (iRow < 0)
                {
                    for (int i = 0; i < tbInfo_03__TK.RowsValues.Count; i++)
                    {
                        string bien01_1 = sView.Cells[firstrowidx_03 + i - 1, idxColR - 1].Text.Trim();
                        if (bien01_1 == "8")
                        {
                            sView.Cells[firstrowidx_03 + i - 1, idxColL - 1].Value = sView_2.Cells[idx_10_Byte_chuyenNhuongDatKoBDSChiTiet[1], idx_10_Byte_chuyenNhuongDatKoBDSChiTiet[0]].Value;
                        }
                    }
                }
                else
                {
                    string bien01_1 = sView.Cells[iRow - 1, idxColR - 1].Text.Trim();
                    if (bien01_1 == "8")
                    {
                        sView.Cells[iRow - 1, idxColL - 1].Value = sView_2.Cells[idx_10_Byte_chuyenNhuongDatKoBDSChiTiet[1], idx_10_Byte_chuyenNhuongDatKoBDSChiTiet[0]].Value;
                    }
                }
            }
        }

    }
}
