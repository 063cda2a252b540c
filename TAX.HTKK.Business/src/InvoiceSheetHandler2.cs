/*
 * Drives one invoice-notice spreadsheet built on FarPoint Spread. It fills default header cells,
 * reacts to cell edits, clicks and key presses in the invoice table, validates every filled row,
 * and maps imported templates back to type codes. GetDMHoaDon reads an XML catalog into three
 * shared fields: dicDMHoaDon, dicDMHoaDonTmp and listHD. CellEditchange_0, CellClick_0,
 * CellChange_0, checkTKChinh and FinishImportXML all read these fields. GetDMHoaDon must therefore
 * run before any handler looks up a non-empty type code, or that lookup throws. Validation reports
 * its outcome only through pink or yellow cell marks and the colour of the first sheet tab.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Drawing;

using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

using System.Xml;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Data.OleDb;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Works on sheet 0, its first table and the static cells found by path. Column positions come
    /// from the letter-based properties at the end of the class.
    /// </summary>
    public class InvoiceSheetHandler2
    {
        /// <summary>
        /// Maps each catalog key to the whole "###"-split item. Element 0 is read as the category
        /// code that drives length, upper-casing and template checks, and element 2 is the name
        /// written into column D.
        /// </summary>
        Dictionary<string, string[]> dicDMHoaDon = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps each catalog key to itself. GetDMHoaDon returns it and treats a non-empty map as
        /// proof that the catalog is already loaded.
        /// </summary>
        Dictionary<string, string> dicDMHoaDonTmp = new Dictionary<string, string>();
        /// <summary>
        /// Raw catalog item strings in XML order. FinishImportXML scans them in this order, so an
        /// earlier key wins when several keys are prefixes of the same template.
        /// </summary>
        List<string> listHD = new List<string>();

        /// <summary>
        /// The five paths below are matched exactly against HTKKCMCCellInfo.Path to locate the
        /// header cells in sheet 0's StaticCells.
        /// </summary>
        string pathNgayThongBao = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayBCao";
        string pathTenDvCq = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/DonViChuQuan/ten";
        string pathMstDvCq = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/DonViChuQuan/mst";
        string pathNguoiKy = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien";
        string pathCQT = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tenCQTTiepNhan";

        #region AutoBindData
        /// <summary>
        /// Fills the notice date with the period string and the receiving tax office with
        /// TTinChung.tenCQTNoiNop, but only for a new declaration. The sView and template
        /// coordinates are one-based, so each has one subtracted before indexing.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // List.Find returns null when no static cell has the path; the CellTemplate access
                // then throws, and the catch below logs it and leaves the sheet unchanged.
                HTKKCMCCellInfo ngayThongBao = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathNgayThongBao);
                });
                HTKKCMCCellInfo coQuanThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathCQT);
                });

                // Sheets read from a saved data file keep their stored values, so the defaults are
                // written only when IsReadDataFile is false.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    // Clearing any formula first makes the typed period text the cell's own value
                    // rather than something a formula would recompute.
                    sView.Cells[ngayThongBao.CellTemplate.RowIndex - 1, ngayThongBao.CellTemplate.ColIndex - 1].ResetFormula();
                    sView.Cells[ngayThongBao.CellTemplate.RowIndex - 1, ngayThongBao.CellTemplate.ColIndex - 1].Text =
                        PeriodInfo.kyKKhai; // ngay mac dinh ngay thong bao
                    sView.Cells[coQuanThue.CellTemplate.RowIndex - 1, coQuanThue.CellTemplate.ColIndex - 1].Text =
                        TTinChung.tenCQTNoiNop; // Cơ quan thuế tiếp nhận
                }
            }
            catch (Exception e)
            {
                // Errors here are logged and swallowed, unlike the event handlers below, which log
                // and rethrow.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        /// <summary>
        /// Opens an Excel template named sFileName from the INTERFACE_TEMPLATES\excel folder by
        /// copying it into the user's temp folder and starting that copy with its associated
        /// program.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The path is built by plain concatenation, which relies on GetTempPath returning
                // a path that ends in a separator.
                string path_bangke = System.IO.Path.GetTempPath() + sFileName;
                // Overwrite is true, so a copy left by an earlier click is replaced rather than
                // making File.Copy fail.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, path_bangke, true);
                // Opening the temp copy means edits in the launched program never touch the
                // template file itself.
                Process.Start(path_bangke);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // A missing template, a failed copy or a failed launch all end here: the error is
                // logged and message "0433" is shown instead of being rethrown.
                frmMessage p_frmMessage = new frmMessage("0433", "3", "", "Thông báo");
                p_frmMessage.ShowDialog();
            }
        }

        #region ButtonClick
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only the button cell at zero-based row 2, column 1 is handled; clicks on any
                // other cell do nothing.
                if (idxRow == 2 && idxCol == 1) // btn bảng kê hóa đơn
                {
                    ShowBangKe("Bangke_01TBAC.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CellEditchange
        /// <summary>
        /// Runs when the type-code cell (column C) is edited. It fills or clears the type name in
        /// column D and the template in column J from the catalog.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                // iRow and iCol arrive one-based here. That is why iRow is compared with the
                // template start row unchanged and the column test uses iCol - 1.
                int idxRowDataStart = table.Location.DataLocationTemplateRowStart;
                int sttRowDataEnd = idxRowDataStart + table.RowsValues.Count - 1;

                if (iRow >= idxRowDataStart && iRow <= sttRowDataEnd)
                {
                    if (iCol - 1 == idxCol_MaLoaiHD)
                    {
                        string sLoaiHD = sView.Cells[(int)iRow - 1, idxCol_MaLoaiHD].Text;
                        // An emptied code clears both dependent cells, so no name or template is
                        // left over from the previous code.
                        if (HTKKFormater.isNullString(sLoaiHD))
                        {
                            sView.Cells[((int)iRow - 1), idxCol_MauSoHD].ResetValue();
                            sView.Cells[((int)iRow - 1), idxCol_TenLoaiHD].ResetValue();
                        }
                        else
                        {
                            // A code missing from dicDMHoaDon throws KeyNotFoundException, which
                            // is logged and rethrown. For example, code "X" with catalog entry
                            // {cat, "X", name} writes name into D and "X" into J.
                            sView.Cells[((int)iRow - 1), idxCol_TenLoaiHD].Text = dicDMHoaDon[sLoaiHD][2];
                            // For "TT120" the template is cleared instead of being set to the
                            // code, leaving the user to type it.
                            if (sLoaiHD.Equals("TT120"))
                                sView.Cells[((int)iRow - 1), idxCol_MauSoHD].ResetValue();
                            else
                                sView.Cells[((int)iRow - 1), idxCol_MauSoHD].Text = sLoaiHD;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CellClick
        /// <summary>
        /// Runs when the template cell (column J) is clicked. It replaces that cell's type with a
        /// text cell whose MaxLength depends on the row's category.
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                int idxRowDataStart = table.Location.DataLocationTemplateRowStart;
                int sttRowDataEnd = idxRowDataStart + table.RowsValues.Count - 1;

                if (iRow >= idxRowDataStart && iRow <= sttRowDataEnd)
                {
                    if (iCol - 1 == idxCol_MauSoHD)
                    {
                        string sLoaiHD = sView.Cells[(int)iRow - 1, idxCol_MaLoaiHD].Text;

                        // With no type code the category stays "", so the 20-character limit
                        // applies.
                        string sDM = "";
                        if (!string.IsNullOrEmpty(sLoaiHD))
                            sDM = dicDMHoaDon[sLoaiHD][0];
                        // Category "0" or "4" gets a 13-character limit, and every other category,
                        // including an empty one, gets 20.
                        if (sDM.Equals("0") || sDM.Equals("4")) // hd ban hang hoac hd gtgt GTGT 13 ky tu
                        {
                            FarPoint.Win.Spread.CellType.TextCellType ctl = new FarPoint.Win.Spread.CellType.TextCellType { MaxLength = 13 };
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].CellType = ctl;
                        }
                        else
                        {
                            FarPoint.Win.Spread.CellType.TextCellType ctl = new FarPoint.Win.Spread.CellType.TextCellType { MaxLength = 20 };
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].CellType = ctl;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CheckCellChange
        /// <summary>
        /// Runs after a cell change in a table row. It normalises the from/to numbers and
        /// recomputes the quantity in column N, upper-cases the template and formats the series.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                // The start row is made zero-based here and compared with iRow - 1, which gives
                // the same range as CellEditchange_0.
                int idxRowDataStart = table.Location.DataLocationTemplateRowStart - 1;
                int sttRowDataEnd = idxRowDataStart + table.RowsValues.Count - 1;
                int idxSttCell = HTKKFile.ColumnLettersToIndex("C");
                // The type code is read from column C before the range check, so iRow must be a
                // valid sheet row even when it lies outside the table.
                string sLoaiHD = sView.Cells[(int)iRow - 1, idxSttCell - 1].Text;
                string sTuSo = "";
                string sDM = "";

                if (iRow - 1 >= idxRowDataStart && iRow - 1 <= sttRowDataEnd)
                {
                    if (iCol - 1 == idxCol_TuSo || iCol - 1 == idxCol_DenSo)
                    {
                        // The edited number cell is reformatted first, and from/to are then read
                        // back. The quantity is therefore computed from the formatted text, not
                        // the raw input.
                        sTuSo = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(sTuSo);

                        string tu = sView.Cells[(int)iRow - 1, idxCol_TuSo].Text;
                        string den = sView.Cells[(int)iRow - 1, idxCol_DenSo].Text;
                        // The quantity is only recomputed when both ends are present; otherwise
                        // column N keeps its previous value.
                        if (!string.IsNullOrEmpty(tu) && !string.IsNullOrEmpty(den))
                        {
                            double iTu = ConvertHelpers.ConvertToDouble(tu);
                            double iDen = ConvertHelpers.ConvertToDouble(den);
                            // Both zero gives 0. A zero start gives den - tu, so 0 to 50 gives 50.
                            // Any other start counts inclusively, so 1 to 50 gives 50 - 1 + 1 =
                            // 50.
                            if (iTu == 0 && iDen == 0)
                            {
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Text = Convert.ToString(0);
                            }
                            else if (iTu == 0 && iDen != 0)
                            {
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Text = Convert.ToString(iDen - iTu);
                            }
                            else
                            {
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Text = Convert.ToString(iDen - iTu + 1);
                            }
                                
                        }
                    }
                    
                    // The template cell is upper-cased unless the row's category is "3". A missing
                    // code leaves sDM empty, so the text is upper-cased.
                    if (iCol - 1 == idxCol_MauSoHD)
                    {
                        // Ky hieu HD
                        if (!string.IsNullOrEmpty(sLoaiHD))
                        {
                            // An unknown non-empty code throws KeyNotFoundException here, which
                            // the catch logs and rethrows.
                            sDM = dicDMHoaDon[sLoaiHD][0];
                        }
                        if (!sDM.Equals("3")) // chuyen thanh chu hoa neu khong phai hd xuat kho kiem van chuyen noi bo
                        {
                            string sHDSo = sView.Cells[(int)iRow - 1, idxCol_MauSoHD].Text;
                            sView.Cells[(int)iRow - 1, idxCol_MauSoHD].Text = sHDSo.ToUpper();
                        }
                    }

                    if (iCol - 1 == idxCol_KyHieuHD)
                    {

                        // The series text in column L is rewritten through
                        // GeneralFunctions.FormatKyHieu after every change to that cell.
                        string sHDKyHieu = sView.Cells[(int)iRow - 1, idxCol_KyHieuHD].Text;
                        sView.Cells[(int)iRow - 1, idxCol_KyHieuHD].Text = GeneralFunctions.FormatKyHieu(sHDKyHieu);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CheckLeaveCell
        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
         long iRow, long iCol, long iNewRow, long iNewCol)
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
        #endregion

        #region KeyPress
        /// <summary>
        /// Limits key input for the from/to columns of sheet 0's table. It passes the event to
        /// GeneralFunctions.CompareKeycode with mode 1.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // Ngam dinh ko chi sheet 0
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table = sheetInfo.Tables[0];

                    // idxRow here is already zero-based, so it is compared with the zero-based
                    // start row without any adjustment.
                    int idxRowDataStart = table.Location.DataLocationTemplateRowStart - 1;
                    int sttRowDataEnd = idxRowDataStart + table.RowsValues.Count - 1;

                    if (idxRow >= idxRowDataStart && idxRow <= sttRowDataEnd)
                    {
                        if (idxCol == idxCol_TuSo || idxCol == idxCol_DenSo)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CheckToKhai
        /// <summary>
        /// Returns true whenever checkTKChinh finishes without throwing. Errors and warnings show
        /// only as cell and tab colours, never through the return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                                HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                checkTKChinh(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region checkTKChinh
        /// <summary>
        /// Validates every table row and the signer cell. Cells are marked pink for errors and
        /// yellow for warnings. The sheet tab ends pink when rowResult is 2, yellow when it is 1,
        /// and white otherwise. rowResult starts from levelWarning[0], or 0 when that key is
        /// absent. Each failing check then assigns 2, and a warning sets 1 only while no error
        /// has set 2.
        /// </summary>
        public void checkTKChinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int rowResult = 0;
                // TryGetValue writes 0 into rowResult when key 0 is absent, so the caller's level
                // is kept only when it has been stored.
                levelWarning.TryGetValue(0, out rowResult);

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int idxRowDataStart = table.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = table.RowsInfo;
                string[] values = new string[25];

                HTKKCMCCellInfo cNgayThongBao = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathNgayThongBao);
                });
                // The notice date is read once and trimmed. Each row's start-of-use date is later
                // compared against it.
                string sNgayThongBao = sView.Cells[cNgayThongBao.CellTemplate.RowIndex - 1, cNgayThongBao.CellTemplate.ColIndex - 1].Text.Trim();

                HTKKCMCCellInfo cTenDvChuQuan = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathTenDvCq);
                });
                string sTenDvChuQuan = sView.Cells[cTenDvChuQuan.CellTemplate.RowIndex - 1, cTenDvChuQuan.CellTemplate.ColIndex - 1].Text.Trim();

                HTKKCMCCellInfo cMstDvChuQuan = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathMstDvCq);
                });
                string sMstDvChuQuan = sView.Cells[cMstDvChuQuan.CellTemplate.RowIndex - 1, cMstDvChuQuan.CellTemplate.ColIndex - 1].Text.Trim();

                HTKKCMCCellInfo cNguoiKy = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathNguoiKy);
                });
                string sNguoiKy = sView.Cells[cNguoiKy.CellTemplate.RowIndex - 1, cNguoiKy.CellTemplate.ColIndex - 1].Text.Trim();

                // checkTrung receives the zero-based start row and the column letters P, R, B, D,
                // J and L. Its entries are compared later as zero-based row numbers to flag rows
                // that share a number range.
                string[] arrTrung = GeneralFunctions.checkTrung(winFpSpread, idxRowDataStart, "P", "R", "B", "D", "J", "L", "", false, 1);

                #region Validate Row Data
                // Each row in RowsValues is read into values[0..11], in the fixed column order C,
                // D, J, L, N, P, R, T, W, AA, AD, AE.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    values[0] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_MaLoaiHD);
                    values[1] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_TenLoaiHD);
                    values[2] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_MauSoHD);
                    values[3] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_KyHieuHD);
                    values[4] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_SoLuong);
                    values[5] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_TuSo);
                    values[6] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_DenSo);
                    values[7] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_NgayBDSD);
                    values[8] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_TenDN);
                    values[9] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_MSTDN);
                    values[10] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_HDSo);
                    values[11] = ConvertHelpers.ConvertCellValueToText(sView, idxRowDataStart + i, idxCol_HDNgay);

                    // The category code comes from element 0 of the catalog item. An empty code
                    // leaves it "", and an unknown code throws, which aborts the whole validation
                    // run through the rethrow.
                    string sDM = "";
                    if (!string.IsNullOrEmpty(values[0]))
                        sDM = dicDMHoaDon[values[0]][0];

                    // Rows that HaveToValidateRow rejects only have their marks cleared, so an
                    // empty row never counts towards rowResult.
                    if (!GeneralFunctions.HaveToValidateRow(rowInfo, values))
                    {
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_MaLoaiHD, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_TenLoaiHD, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_MaLoaiHD, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_MauSoHD, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_KyHieuHD, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_TuSo, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_DenSo, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_NgayBDSD, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_TenDN, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_MSTDN, false);
                    }
                    else
                    {
                        // Marks are cleared before the checks run, so a mark from an earlier run
                        // disappears once the cell passes. The start-date cell is cleared only by
                        // its own check further down.
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_MaLoaiHD, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_TenLoaiHD, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_MauSoHD, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_KyHieuHD, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_TuSo, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_DenSo, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_TenDN, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_MSTDN, false);
                        HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_HDSo, false);
                        // The row's type code is stored in the static
                        // GeneralFunctions.strMauSoHD_01GTKT before the GeneralFunctions checks
                        // below run. It keeps the last validated row's code afterwards.
                        GeneralFunctions.strMauSoHD_01GTKT = values[0];

                        // bắt buộc nhập
                        if (HTKKFormater.isNullString(values[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_MaLoaiHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                            rowResult = 2;
                        }

                        if (HTKKFormater.isNullString(values[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_TenLoaiHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                            rowResult = 2;
                        }

                        if (HTKKFormater.isNullString(values[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_MauSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                            rowResult = 2;
                        }
                        else
                        {
                            // CheckMauSoHD returns "1" or "2" or some other value. "1" is an
                            // error, "2" requires a series ending in "E", and any other value only
                            // runs the optional "E" warning check.
                            string resultChecKMauSoHD = GeneralFunctions.CheckMauSoHD(values[2], sDM, values[0]);
                            if (resultChecKMauSoHD.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_MauSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")), 0);
                                rowResult = 2;
                            }
                            else if (resultChecKMauSoHD.Equals("2"))
                            {
                                // An empty series skips this branch, because the series check
                                // further down already flags it as required.
                                if (values[3].Length > 0)
                                {
                                    // A series ending in "E" gets an extra copy-count check.
                                    // Result "3" from CheckSoLienHDDT is only a warning, so
                                    // rowResult becomes 1 unless an error already set 2.
                                    if (values[3].Substring(values[3].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienHDDT(values[2], sDM, values[0], values[3]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sView, idxRowDataStart + i, idxCol_MauSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                                            if (rowResult < 2)
                                                rowResult = 1;
                                        }
                                    }
                                    else
                                    {
                                        // With result "2", a series that does not end in "E" is an
                                        // error on the template cell, not a warning.
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_MauSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")), 0);
                                        rowResult = 2;
                                    }
                                }
                            }
                            else
                            {
                                // Same warning-only "E" check as above, applied when CheckMauSoHD
                                // accepts the template outright.
                                if (values[3].Length > 0)
                                {
                                    if (values[3].Substring(values[3].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienHDDT(values[2], sDM, values[0], values[3]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sView, idxRowDataStart + i, idxCol_MauSoHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                                            if (rowResult < 2)
                                                rowResult = 1;
                                        }
                                    }
                                }
                            }
                        }

                        // The series (column L) is required. When present, it is checked against
                        // the row's category by CheckSoHD.
                        if (HTKKFormater.isNullString(values[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_KyHieuHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                            rowResult = 2;
                        }
                        else
                        {
                            // E_19 = 1; E_22 = 2
                            string resultChecKSoHD = GeneralFunctions.CheckSoHD(values[3], sDM);
                            if (resultChecKSoHD.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_KyHieuHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);
                                rowResult = 2;
                            }
                            else if (resultChecKSoHD.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_KyHieuHD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")), 0);
                                rowResult = 2;
                            }
                        }

                        // The start-of-use date is checked only when the type name is filled in.
                        if (!string.IsNullOrEmpty(values[1]))
                        {

                            if (string.IsNullOrEmpty(values[7]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_NgayBDSD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                rowResult = 2;
                            }
                            else
                            {
                                // Both dates are parsed with the fixed "dd/MM/yyyy" pattern by
                                // ConvertHelpers.ConvertToDateTime.
                                DateTime dNgayBDSD = ConvertHelpers.ConvertToDateTime(values[7], "dd/MM/yyyy");
                                DateTime dKy = ConvertHelpers.ConvertToDateTime(sNgayThongBao, "dd/MM/yyyy");

                                // The start date must be at least two days after the notice date.
                                // With a notice date of 04/07, a start of 05/07 gives 1 day and is
                                // flagged, while 06/07 gives 2 and passes. When the start date
                                // converts to DateTime.MinValue, neither branch runs and the
                                // cell's previous mark stays.
                                if ((dNgayBDSD - dKy).TotalDays < 2 && dNgayBDSD != DateTime.MinValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_NgayBDSD, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")), 0);
                                    rowResult = 2;
                                }
                                else if (dNgayBDSD != DateTime.MinValue)
                                {
                                    HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_NgayBDSD, false);
                                }
                            }
                        }

                        // Kiem tra thong tin nguoi dat in trong truong Ky hieu hd
                        if (!string.IsNullOrEmpty(values[3]) && values[3][values[3].Length - 1].ToString().Equals("P"))
                        {
                            if (string.IsNullOrEmpty(values[8]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_TenDN, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")), 0);
                                rowResult = 2;
                            }
                            if (string.IsNullOrEmpty(values[9]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_MSTDN, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")), 0);
                                rowResult = 2;
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThue(values[9]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_MSTDN, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                                    rowResult = 2;
                                }
                            }
                        }
                        else
                        {
                            // For any other series the tax code is optional, but a value that is
                            // filled in must still pass CheckMaSoThue.
                            if (!string.IsNullOrEmpty(values[9]))
                            {
                                if (!ValidateBase.CheckMaSoThue(values[9]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_MSTDN, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                                    rowResult = 2;
                                }
                            }
                        }

                        // Kiem tu gia tri Tu so
                        if (HTKKFormater.isNullString(values[5]) && HTKKFormater.isNullString(values[6]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                            rowResult = 2;
                        }
                        else
                        {
                            if (HTKKFormater.isNullString(values[5]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_DenSo, false);
                                rowResult = 2;
                            }
                            else if (HTKKFormater.isNullString(values[6]))
                            {
                                HTKKFile.RemoveValidate(sView, idxRowDataStart + i, idxCol_TuSo, false);
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                rowResult = 2;
                            }
                            else
                            {
                                // The values are compared as doubles, so leading zeros kept by the
                                // number formatting do not affect the order.
                                double tuSo = ConvertHelpers.ConvertToDouble(values[5]);
                                double denSo = ConvertHelpers.ConvertToDouble(values[6]);
                                if (tuSo > denSo)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                    rowResult = 2;
                                }
                                else
                                {
                                    // The duplicate list is used only when it has more than one
                                    // entry. A row is flagged with E_21 on both cells when its
                                    // zero-based index appears in that list.
                                    if (arrTrung != null && arrTrung.Length > 1)
                                    {
                                        for (int k = 0; k < arrTrung.Length; k++)
                                        {
                                            if (idxRowDataStart + i == ConvertHelpers.ConvertToInt(arrTrung[k],0))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")), 0);
                                                HTKKFile.SetNodeBackGroundPink(sView, idxRowDataStart + i, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")), 0);
                                                rowResult = 2;
                                                break;//Tìm được rồi thì không tìm tiếp.
                                            }
                                        }
                                    }
                                }
                                
                            }
                        }

                    }
                }
                #endregion

                #region Validate Du Lieu chung
                // The signer cell is required. It is checked once, after all rows, and can set
                // rowResult to 2 on its own.
                if (string.IsNullOrEmpty(sNguoiKy))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cNguoiKy.CellTemplate.RowIndex - 1, cNguoiKy.CellTemplate.ColIndex - 1,
                                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                    rowResult = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, cNguoiKy.CellTemplate.RowIndex - 1, cNguoiKy.CellTemplate.ColIndex - 1, false);
                }
                #endregion

                // Only the first tab is coloured. Pink beats yellow because a warning never lowers
                // rowResult below 2.
                if(rowResult == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (rowResult == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        } 
        #endregion
        #endregion
        #region Import-Export XML Methods
        /// <summary>
        /// Loads the invoice-type catalog from the XML file at pathFile, once. Every later call
        /// returns the cached key map, whatever PeriodInfo or pathFile it is given.
        /// </summary>
        public Dictionary<string, string> GetDMHoaDon(HTKKPeriodInfo PeriodInfo, string pathFile)
        {
            try
            {
                if (dicDMHoaDonTmp.Count > 0)
                    return dicDMHoaDonTmp;

                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(pathFile);
                // Every element named "Item" anywhere in the document is read. Its Value attribute
                // holds one catalog entry split by "###".
                XmlNodeList xnlItemList = xmlDoc.GetElementsByTagName("Item");
                // listHD is replaced before the loop. A failure part-way therefore leaves it
                // holding only the items read so far, while both dictionaries keep their earlier
                // contents.
                listHD = new List<string>();
                foreach (System.Xml.XmlNode itemNode in xnlItemList)
                {
                    string item = itemNode.Attributes["Value"].Value;
                    string[] value = Regex.Split(item, "###");
                    // Element 1 of the split is both the key and the value of the key map, so an
                    // item with fewer than two parts throws IndexOutOfRangeException.
                    string sKey = value[1];
                    string sValue = value[1];
                    
                    // The period string is parsed with "dd/MM/yyyy" for every item and throws
                    // FormatException if it has another form. Key "06HDXK" is left out only when
                    // the period falls after the fixed cutoff date.
                    if (DateTime.ParseExact(PeriodInfo.kyKKhai, "dd/MM/yyyy", CultureInfo.CurrentCulture) >
                        new DateTime(2014, 6, 1) && sValue.Equals("06HDXK"))
                    {
                    }
                    else
                    {
                        // A key repeated in the file makes Add throw ArgumentException. The catch
                        // then logs it and returns null, without replacing the dictionaries.
                        dicTmp.Add(sKey, sValue);
                        dic.Add(sKey, value);
                        listHD.Add(item);
                    }
                }
                // The fields are swapped in only after the whole file loads, so the handlers never
                // see a half-built catalog.
                dicDMHoaDon = dic;
                dicDMHoaDonTmp = dicTmp;

                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// After XML import, rebuilds each row's type code in column C from its template in column
        /// J. The template must start with a catalog key, and "TT120" is used when no key matches.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int idxRowDataStart = table.Location.DataLocationTemplateRowStart - 1;

                string cell = "";
                int idxSttCell = HTKKFile.ColumnLettersToIndex("C");
                int idxKHCell = HTKKFile.ColumnLettersToIndex("J");

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    cell = sView.Cells[idxRowDataStart + i, idxKHCell - 1].Text;
                    bool isTH120 = true;
                    // Keys are tried in listHD order and the first one found at position 0 wins.
                    // For example, with key "AB", template "AB1/001" sets column C to "AB".
                    for (int j = 0; j < listHD.Count; j++)
                    {
                        string item = listHD[j];
                        string[] value = Regex.Split(item, "###");
                        if (cell.IndexOf(value[1], 0) == 0)
                        {
                            sView.Cells[idxRowDataStart + i, idxSttCell - 1].Text = value[1];
                            isTH120 = false;
                            break;
                        }
                    }
                    // A non-empty template with no matching key becomes "TT120", the code that
                    // CellEditchange_0 treats as having no template of its own. An empty template
                    // leaves column C untouched.
                    if (isTH120 && !string.IsNullOrEmpty(cell))
                    {
                        sView.Cells[idxRowDataStart + i, idxSttCell - 1].Text = "TT120";
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Locations
        /// <summary>
        /// Each property below turns a column letter into the zero-based column index used with
        /// sView.Cells, by subtracting one from the helper's result.
        /// </summary>
        private int idxCol_MaLoaiHD
        {
            get { return HTKKFile.ColumnLettersToIndex("C") - 1; }
        }
        private int idxCol_TenLoaiHD
        {
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }
        private int idxCol_MauSoHD
        {
            get { return HTKKFile.ColumnLettersToIndex("J") - 1; }
        }
        private int idxCol_KyHieuHD
        {
            get { return HTKKFile.ColumnLettersToIndex("L") - 1; }
        }
        private int idxCol_SoLuong
        {
            get { return HTKKFile.ColumnLettersToIndex("N") - 1; }
        }
        private int idxCol_TuSo
        {
            get { return HTKKFile.ColumnLettersToIndex("P") - 1; }
        }
        private int idxCol_DenSo
        {
            get { return HTKKFile.ColumnLettersToIndex("R") - 1; }
        }
        private int idxCol_NgayBDSD
        {
            get { return HTKKFile.ColumnLettersToIndex("T") - 1; }
        }
        private int idxCol_TenDN
        {
            get { return HTKKFile.ColumnLettersToIndex("W") - 1; }
        }
        /// <summary>
        /// Two-letter columns such as "AA", "AD" and "AE" go through the same conversion as single
        /// letters.
        /// </summary>
        private int idxCol_MSTDN
        {
            get { return HTKKFile.ColumnLettersToIndex("AA") - 1; }
        }
        private int idxCol_HDSo
        {
            get { return HTKKFile.ColumnLettersToIndex("AD") - 1; }
        }
        private int idxCol_HDNgay
        {
            get { return HTKKFile.ColumnLettersToIndex("AE") - 1; }
        }


        #endregion
    }
}
