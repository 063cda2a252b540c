/*
 * Fills, clears, locks and unlocks the province, commune, address and tax-office cells of the
 * 03/TNDN appendix sheets in a FarPoint spreadsheet, and checks that required cells are filled.
 * Cell positions arrive either as HTKKCMCCellInfo templates or as plain row and column numbers,
 * all 1-based: direct sView.Cells access subtracts 1, while GeneralFunctions helpers get the
 * positions unchanged. Province and office names come from the shared HTKKWinDictionaryDiaDanh
 * dictionaries, and a province code is taken from the first three characters of an office code.
 * The Check methods mark a failing cell pink with a text read from column E of the workbook's last
 * sheet, then return true. Each public method catches any exception and logs it under its own
 * name, leaving in place whatever cells it had already changed.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// Khóa CQT cấp trên/cấp dưới và tỉnh/huyện/xã khi ở tỉnh khác MST (03/TNDN)
        /// </summary>
        /// <param name="isKhacTinh_TSC">Có ở tỉnh khác không?</param>
        public void LockTinhCQT(bool isKhacTinh_TSC, SheetView sView, HTKKCMCCellInfo cellTenTinh, HTKKCMCCellInfo cellMaTinh, HTKKCMCCellInfo cellTenHuyen, HTKKCMCCellInfo cellMaHuyen, HTKKCMCCellInfo cellTenXa, HTKKCMCCellInfo cellMaXa, HTKKCMCCellInfo cellDiaChi, HTKKCMCCellInfo cellCQTCapCuc, HTKKCMCCellInfo cellCQTChiCuc)
        {
            // Both branches touch the same cells and differ only in the two flags given to
            // LockUnLockCol: false,false when the business is in another province and true,true
            // otherwise. cellTenXa and cellDiaChi may be null and are then skipped. The office and
            // province templates must be non-null; a null one throws, and the exception is logged
            // after the earlier cells have already been switched.
            try
            {
                if (isKhacTinh_TSC)
                {
                    GeneralFunctions.LockUnLockCol(sView, cellCQTCapCuc.CellTemplate.RowIndex, cellCQTCapCuc.CellTemplate.ColIndex, false, false);
                    GeneralFunctions.LockUnLockCol(sView, cellCQTChiCuc.CellTemplate.RowIndex, cellCQTChiCuc.CellTemplate.ColIndex, false, false);
                    GeneralFunctions.LockUnLockCol(sView, cellTenTinh.CellTemplate.RowIndex, cellTenTinh.CellTemplate.ColIndex, false, false);
                    if (cellTenXa != null)
                        GeneralFunctions.LockUnLockCol(sView, cellTenXa.CellTemplate.RowIndex, cellTenXa.CellTemplate.ColIndex, false, false);
                    if (cellDiaChi != null)
                        GeneralFunctions.LockUnLockCol(sView, cellDiaChi.CellTemplate.RowIndex, cellDiaChi.CellTemplate.ColIndex, false, false);
                }
                else
                {
                    // Same cells as the other branch, in the same order, with true for both flags.
                    GeneralFunctions.LockUnLockCol(sView, cellCQTCapCuc.CellTemplate.RowIndex, cellCQTCapCuc.CellTemplate.ColIndex, true, true);
                    GeneralFunctions.LockUnLockCol(sView, cellCQTChiCuc.CellTemplate.RowIndex, cellCQTChiCuc.CellTemplate.ColIndex, true, true);
                    GeneralFunctions.LockUnLockCol(sView, cellTenTinh.CellTemplate.RowIndex, cellTenTinh.CellTemplate.ColIndex, true, true);
                    if (cellTenXa != null)
                        GeneralFunctions.LockUnLockCol(sView, cellTenXa.CellTemplate.RowIndex, cellTenXa.CellTemplate.ColIndex, true, true);
                    if (cellDiaChi != null)
                        GeneralFunctions.LockUnLockCol(sView, cellDiaChi.CellTemplate.RowIndex, cellDiaChi.CellTemplate.ColIndex, true, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thay đổi Tỉnh theo Mã cơ quan thuế cấp cục để cho phép khóa chọn (03/TNDN)
        /// </summary>
        /// <param name="maCQTCapCuc">Mã CQT cấp cục lúc đầu chuyển vào</param>
        public void ThayDoiTinhTheoCQT(string maCQTCapCuc, string maCQTQuanLy, SheetView sView, HTKKCMCCellInfo cellTenTinh, HTKKCMCCellInfo cellMaTinh, HTKKCMCCellInfo cellTenHuyen, HTKKCMCCellInfo cellMaHuyen, HTKKCMCCellInfo cellTenXa, HTKKCMCCellInfo cellMaXa, HTKKCMCCellInfo cellDiaChi)
        {
            try
            {
                // Returns before any cell is touched, so an empty code keeps the current values
                // and lock state.
                if (string.IsNullOrEmpty(maCQTCapCuc)) return;
                // For 82500 only the province name cell is unlocked, and its current name and code
                // are kept.
                if (maCQTCapCuc == "82500")
                {
                    sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Locked = false;
                }
                else
                {
                    // Clears the province name and code and unlocks the name before the lookup, so
                    // when the prefix matches no province these cells stay empty and editable.
                    sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Value = "";
                    sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Locked = false;
                    sView.Cells[cellMaTinh.CellTemplate.RowIndex - 1, cellMaTinh.CellTemplate.ColIndex - 1].Value = "";
                    // cellMaXa is only used inside this check, so it must be non-null whenever
                    // cellTenXa is. The commune name and code are emptied so the user picks again
                    // from the new province's list built below.
                    if (cellTenXa != null)
                    {
                        sView.Cells[cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1].Value = "";
                        sView.Cells[cellMaXa.CellTemplate.RowIndex - 1, cellMaXa.CellTemplate.ColIndex - 1].Value = "";
                        sView.Cells[cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1].Locked = false;
                    }

                    // dicTinhTP is keyed by province name with the province code as value.
                    // Example: office code 10100 gives prefix 101; if some entry has value 101,
                    // maTinh is 101, otherwise it is empty. A code shorter than three characters
                    // makes Substring throw, and the exception is logged after the clearing above
                    // has already happened.
                    string maTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsValue(maCQTCapCuc.Substring(0, 3)) ? maCQTCapCuc.Substring(0, 3) : "";
                    if (!string.IsNullOrEmpty(maCQTCapCuc))
                    {
                        if (!string.IsNullOrEmpty(maTinh))
                        {
                            // FirstOrDefault finds the entry whose value is the code, and its Key
                            // is the name written to the sheet. The name cell is then locked, so
                            // the province follows the office code.
                            var tenTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(i => i.Value == maTinh);
                            sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Value = tenTinh.Key;
                            sView.Cells[cellMaTinh.CellTemplate.RowIndex - 1, cellMaTinh.CellTemplate.ColIndex - 1].Value = maTinh;
                            sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Locked = true;

                            if (cellTenXa != null)
                            {
                                // Communes are filtered by ParentCode equal to the province code
                                // plus 000, for example 101000 for maTinh 101, and are keyed by
                                // commune code. A duplicate MaXa in that set makes ToDictionary
                                // throw, so the combobox is not replaced.
                                Dictionary<string, string> _diaBanXa = HTKKWinDictionaryDiaDanh._diaBanXa.Where(x => x.ParentCode == maTinh + "000").ToDictionary(x => x.MaXa, x => x.TenXa);
                                if (string.IsNullOrEmpty(sView.Cells[cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1].Text.Trim()))
                                {
                                    sView.Cells[cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1].Value = "";
                                    sView.Cells[cellMaXa.CellTemplate.RowIndex - 1, cellMaXa.CellTemplate.ColIndex - 1].Value = "";
                                }
                                // The commune combobox is rebuilt from the filtered list, using
                                // the template's 1-based position.
                                GeneralFunctions.InsertCombobox(sView, cellTenXa.CellTemplate.RowIndex, cellTenXa.CellTemplate.ColIndex, _diaBanXa, true);
                            }

                            // The address cell is only written when its trimmed text is blank, so
                            // an address the user typed survives a change of office.
                            if (cellDiaChi != null && string.IsNullOrEmpty(sView.Cells[cellDiaChi.CellTemplate.RowIndex - 1, cellDiaChi.CellTemplate.ColIndex - 1].Text.Trim()))
                                sView.Cells[cellDiaChi.CellTemplate.RowIndex - 1, cellDiaChi.CellTemplate.ColIndex - 1].Value = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Check Mã và tên cơ quan thuế cấp cục, cơ quan thuế chi cục (03/TNDN)
        /// </summary>
        /// <param name="sView">Sheetview</param>
        /// <returns>Nếu có bắt nhập là true, nếu không có là false</returns>
        public bool CheckBatNhapCQT(SheetView sView, HTKKCMCCellInfo cellCQTCapCuc, HTKKCMCCellInfo cellCQTCapCucMa, HTKKCMCCellInfo cellCQTChiCuc, HTKKCMCCellInfo cellCQTChiCucMa)
        {
            // hasError is declared outside the try so the catch can return whatever the rules had
            // found before the exception.
            bool hasError = false;
            try
            {
                // Sheet Form
                string sheetNameForm = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // The highlight text comes from 0-based sheet row 25, column E, of the last sheet.
                // Names and codes are trimmed, so a whitespace-only entry counts as empty, and
                // either one empty fails the rule.
                string tenCQTCapCuc = sView.Cells[cellCQTCapCuc.CellTemplate.RowIndex - 1, cellCQTCapCuc.CellTemplate.ColIndex - 1].Text.Trim();
                string maCQTCapCuc = sView.Cells[cellCQTCapCucMa.CellTemplate.RowIndex - 1, cellCQTCapCucMa.CellTemplate.ColIndex - 1].Text.Trim();
                string tenCQTChiCuc = sView.Cells[cellCQTChiCuc.CellTemplate.RowIndex - 1, cellCQTChiCuc.CellTemplate.ColIndex - 1].Text.Trim();
                string maCQTChiCuc = sView.Cells[cellCQTChiCucMa.CellTemplate.RowIndex - 1, cellCQTChiCucMa.CellTemplate.ColIndex - 1].Text.Trim();

                // Rule: Bắt nhập cơ quan thuế cấp cục
                if (string.IsNullOrEmpty(tenCQTCapCuc) || string.IsNullOrEmpty(maCQTCapCuc))
                {
                    // The pink mark goes on the name cell even when only the code is missing.
                    HTKKFile.SetNodeBackGroundPink(sView, cellCQTCapCuc.CellTemplate.RowIndex - 1, cellCQTCapCuc.CellTemplate.ColIndex - 1, sheetNameForm);
                    hasError = true;
                }

                // Rule: Bắt nhập cơ quan thuế chi cục
                if (string.IsNullOrEmpty(tenCQTChiCuc) || string.IsNullOrEmpty(maCQTChiCuc))
                {
                    // This rule runs even when the first one failed, so both office pairs can be
                    // marked in one pass.
                    HTKKFile.SetNodeBackGroundPink(sView, cellCQTChiCuc.CellTemplate.RowIndex - 1, cellCQTChiCuc.CellTemplate.ColIndex - 1, sheetNameForm);
                    hasError = true;
                }
            }
            catch (Exception ex)
            {
                // An exception while reading the cells returns false. An exception later returns
                // only what the rules before it had found.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return hasError;
            }
            return hasError;
        }


        /// <summary>
        /// Check Mã và tên cơ quan thuế cấp cục, cơ quan thuế chi cục trùng với CQT đặt ở tỉnh khác
        /// </summary>
        /// <param name="sView">Sheetview</param>
        /// <param name="maCQTCapCuc_TSC">Mã cơ quan thuế cấp cục đặt ở tỉnh khác (Khác Tỉnh-Thành Phố-Tỉnh-Huyện-Xã-Phường-Thị trấn của cơ sở sản xuất kinh doanh)</param>
        public bool CheckCQTKhac_TSC(SheetView sView, string maCQTCapCuc_TSC, HTKKCMCCellInfo cellCQTCapCuc, HTKKCMCCellInfo cellCQTCapCucMa)
        {
            // Compares only the entered higher-level office code with maCQTCapCuc_TSC. The
            // highlight text comes from 0-based sheet row 172 of the last sheet.
            try
            {
                // Sheet Form
                string sheetNameForm = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[172, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string maCQTCapCuc = sView.Cells[cellCQTCapCucMa.CellTemplate.RowIndex - 1, cellCQTCapCucMa.CellTemplate.ColIndex - 1].Text.Trim();
                // An empty entry never matches. Example: entered 10100 with maCQTCapCuc_TSC 10100
                // marks the name cell and returns true; entered 10200 returns false.
                if (!string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc == maCQTCapCuc_TSC)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellCQTCapCuc.CellTemplate.RowIndex - 1, cellCQTCapCuc.CellTemplate.ColIndex - 1, sheetNameForm);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike CheckBatNhapCQT and CheckBatNhapTinh, an exception here counts as a
                // failure and returns true, with no cell marked.
                return true;
            }
        }

        /// <summary>
        /// Check Mã và tên tỉnh/huyện/xã (03/TNDN)
        /// </summary>
        /// <param name="sView">Sheetview</param>
        /// <returns>Nếu có bắt nhập là true, nếu không có là false</returns>
        public bool CheckBatNhapTinh(SheetView sView, HTKKCMCCellInfo cellTenTinh, HTKKCMCCellInfo cellMaTinh, HTKKCMCCellInfo cellTenHuyen, HTKKCMCCellInfo cellMaHuyen, HTKKCMCCellInfo cellTenXa, HTKKCMCCellInfo cellMaXa)
        {
            // As in CheckBatNhapCQT, hasError survives into the catch so partial findings are
            // returned.
            bool hasError = false;
            try
            {
                // Sheet Form
                string sheetNameForm = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // All six cells are read before any rule runs, so every template, including the
                // district and commune ones, must be non-null. Otherwise the exception is logged
                // and false is returned with nothing marked.
                string tenTinh = sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Text.Trim();
                string maTinh = sView.Cells[cellMaTinh.CellTemplate.RowIndex - 1, cellMaTinh.CellTemplate.ColIndex - 1].Text.Trim();
                string tenHuyen = sView.Cells[cellTenHuyen.CellTemplate.RowIndex - 1, cellTenHuyen.CellTemplate.ColIndex - 1].Text.Trim();
                string maHuyen = sView.Cells[cellMaHuyen.CellTemplate.RowIndex - 1, cellMaHuyen.CellTemplate.ColIndex - 1].Text.Trim();
                string tenXa = sView.Cells[cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1].Text.Trim();
                string maXa = sView.Cells[cellMaXa.CellTemplate.RowIndex - 1, cellMaXa.CellTemplate.ColIndex - 1].Text.Trim();

                // Rule: Bắt nhập tỉnh/Thành phố
                if (string.IsNullOrEmpty(tenTinh) || string.IsNullOrEmpty(maTinh))
                {
                    // Province and commune are checked independently. Each failure marks its name
                    // cell, and a missing code alone is enough to fail.
                    HTKKFile.SetNodeBackGroundPink(sView, cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1, sheetNameForm);
                    hasError = true;
                }

                // Rule: Bắt nhập xã/phường/thị trấn
                if (string.IsNullOrEmpty(tenXa) || string.IsNullOrEmpty(maXa))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1, sheetNameForm);
                    hasError = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return hasError;
            }
            return hasError;
        }
   
        /// <summary>
        /// Kiểm tra ô chứa năm không được lớn hơn năm hiện tại (03/TNDN)
        /// </summary>
        /// <returns>Nếu có bắt nhập là true, nếu không là false</returns>
        public bool CheckKhongDuocLonHonNamHienTai(SheetView sView, int row, int colNam)
        {
            // Returns true when the year cell holds a non-number or a year after the current one,
            // and marks the cell with a different text for each case.
            try
            {
                string nam = sView.Cells[row - 1, colNam - 1].Text.Trim();
                // The cell's earlier mark is removed first, so a cell that becomes valid or empty
                // loses its highlight. An empty cell then returns false.
                HTKKFile.RemoveValidate(sView, row - 1, colNam - 1, false);
                if (string.IsNullOrEmpty(nam)) return false;

                // Sheet Form
                string sheetNameForm = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[152, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Warning
                string warning = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[151, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // Non-numeric input is marked with the text from 0-based sheet row 152, and a
                // future year with the text from row 151. Example: in any year before 2999,
                // entering 2999 returns true with the row 151 text, while entering the current
                // year returns false.
                bool isNumber = GeneralFunctions.IsNumeric(nam);
                if (!isNumber)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row - 1, colNam - 1, sheetNameForm);
                    return true;
                }
                // The comparison uses the local machine clock. If Convert.ToInt32 throws, for
                // example on a number too large for int, the catch logs it and returns false, and
                // the cell stays unmarked because its mark was already removed.
                if (Convert.ToInt32(nam) > DateTime.Now.Year)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row - 1, colNam - 1, warning);
                    return true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return false;
        }


        /// <summary>
        /// Thay đổi Tỉnh theo Mã cơ quan thuế cấp cục để cho phép khóa chọn (Nguyên tắc đặt và in tờ khai trên dấu tròn) (03/TNDN)
        /// </summary>
        /// <param name="maCQTCapCuc">Mã CQT cấp cục lúc đầu chuyển vào</param>
        public void ThayDoiTinhTheoCQTDangBang(string maCQTCapCuc, string maCQTQuanLy, SheetView sView, HTKKCMCSheetInfo sInfo, int colTenTinh, int colMaTinh, int colTenHuyen, int colMaHuyen, int iRow, bool isLock)
        {
            // Works on one table row given by 1-based row and column numbers rather than cell
            // templates, and writes through Text instead of Value.
            try
            {
                KeyValuePair<string, string> tinhTPMoi;
                // An empty office code empties the province name and code and the district name
                // and code, and unlocks the province name cell.
                if (string.IsNullOrEmpty(maCQTCapCuc))
                {
                    sView.Cells[iRow - 1, colTenTinh - 1].Text = "";
                    sView.Cells[iRow - 1, colMaTinh - 1].Text = "";
                    GeneralFunctions.LockUnLockCol(sView, iRow, colTenTinh, false, false);
                    sView.Cells[iRow - 1, colTenHuyen - 1].Text = "";
                    sView.Cells[iRow - 1, colMaHuyen - 1].Text = "";
                    return;
                }

                // For 82500 the province name cell is unlocked and every value is kept.
                if (maCQTCapCuc == "82500")
                {
                    // Cơ quan thuế cấp cục là "TỔNG CỤC THUẾ"
                    GeneralFunctions.LockUnLockCol(sView, iRow, colTenTinh, false, false);
                    return;
                }

                // The prefix is accepted only if dicTinhTP holds it as a value. The name written
                // is the key of the first dicTinhTPMoi entry with that value, and when none
                // matches, the default pair gives a null name.
                string maTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsValue(maCQTCapCuc.Substring(0, 3)) ? maCQTCapCuc.Substring(0, 3) : "";
                tinhTPMoi = HTKKWinDictionaryDiaDanh.dicTinhTPMoi.FirstOrDefault(i => i.Value == maTinh);
                sView.Cells[iRow - 1, colTenTinh - 1].Text = tinhTPMoi.Key;
                sView.Cells[iRow - 1, colMaTinh - 1].Text = maTinh;
                // District cells are emptied on every change of office, and the province name
                // cell's lock follows isLock.
                sView.Cells[iRow - 1, colTenHuyen - 1].Text = "";
                sView.Cells[iRow - 1, colMaHuyen - 1].Text = "";
                GeneralFunctions.LockUnLockCol(sView, iRow, colTenTinh, isLock, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills the higher-level and lower-level tax-office cells of one row. If only maTinh is
        /// given, the office is derived from it. If only maCQTCapCuc is given, it is shown with the
        /// lower-level office passed in. If both are given, or maTinh has no matching office, both
        /// pairs are left empty and unlocked.
        /// </summary>
        public void ThayDoiCQTTheoTinhDynamic2(SheetView sView, string maTinh, string tenCQTCapCuc, string maCQTCapCuc
            , string tenCQTChiCuc, string maCQTChiCuc, int iRow, int colTenCQTCuc, int colMaCQTCuc
            , int colTenCQTChiCuc, int colMaCQTChiCuc, bool isLock)
        {
            try
            {
                // With neither input, both office pairs are emptied and unlocked, and the method
                // stops.
                if (string.IsNullOrEmpty(maTinh) && string.IsNullOrEmpty(maCQTCapCuc))
                {
                    
                    sView.Cells[iRow - 1, colTenCQTCuc - 1].Value = "";
                    sView.Cells[iRow - 1, colMaCQTCuc - 1].Value = "";
                    sView.Cells[iRow - 1, colTenCQTCuc - 1].Locked = false;

                    
                    sView.Cells[iRow - 1, colTenCQTChiCuc - 1].Value = "";
                    sView.Cells[iRow - 1, colMaCQTChiCuc - 1].Value = "";
                    sView.Cells[iRow - 1, colTenCQTChiCuc - 1].Locked = false;
                    return;
                }
                else
                {
                    sView.Cells[iRow - 1, colTenCQTCuc - 1].Value = "";
                    sView.Cells[iRow - 1, colMaCQTCuc - 1].Value = "";
                    sView.Cells[iRow - 1, colTenCQTCuc - 1].Locked = false;

                    sView.Cells[iRow - 1, colTenCQTChiCuc - 1].Value = "";
                    sView.Cells[iRow - 1, colMaCQTChiCuc - 1].Value = "";
                    sView.Cells[iRow - 1, colTenCQTChiCuc - 1].Locked = false;
                    // The tenCQTCapCuc argument is overwritten by the name looked up for
                    // maCQTCapCuc, so the name passed in is never written to the sheet.
                    tenCQTCapCuc = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(maCQTCapCuc, false);

                    // Example: maTinh 101 with no office code gives 10100 if CoQuanThueCapCuc
                    // holds that value. The lower-level office then gets the same code, and that
                    // code must be a key of the list returned for the office; otherwise the
                    // indexer throws and the catch logs it, with the cells already cleared.
                    if (string.IsNullOrEmpty(maCQTCapCuc) && !string.IsNullOrEmpty(maTinh) && HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.ContainsValue(maTinh + "00"))
                    {
                        maCQTCapCuc = maTinh + "00";
                        tenCQTCapCuc = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(maCQTCapCuc, false);
                        Dictionary<string, string> _coQuanThueChiCuc2 = HTKKWinDictionaryDiaDanh.getCoQuanThueQuanLybyMaCoQuanThueCapCuc(maCQTCapCuc);
                        
                        KeyValuePair<string, string> tenCQTcapcuc = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.FirstOrDefault(i => i.Value == maCQTCapCuc);
                        maCQTChiCuc = maCQTCapCuc;
                        tenCQTChiCuc = _coQuanThueChiCuc2[maCQTChiCuc];
                        int indexDauGach = tenCQTcapcuc.Key.IndexOf(" - ");
                        // tenCQTCapCuc was looked up again after maCQTCapCuc was derived, so here
                        // it names the derived office.
                        sView.Cells[iRow - 1, colTenCQTCuc - 1].Text = tenCQTCapCuc;
                        
                        sView.Cells[iRow - 1, colMaCQTCuc - 1].Text = maCQTCapCuc;
                        
                        // The lower-level combobox is filled with the offices under the chosen
                        // higher-level office before its name and code are written.
                        GeneralFunctions.InsertCombobox(sView, iRow, colTenCQTChiCuc, _coQuanThueChiCuc2, true);

                        sView.Cells[iRow - 1, colTenCQTChiCuc - 1].Text = tenCQTChiCuc;
                        sView.Cells[iRow - 1, colMaCQTChiCuc - 1].Text = maCQTChiCuc;

                        // Khóa chọn
                        GeneralFunctions.LockUnLockCol(sView, iRow, colTenCQTCuc, isLock, false);
                        // Both office name cells are locked or unlocked according to isLock.
                        GeneralFunctions.LockUnLockCol(sView, iRow, colTenCQTChiCuc, isLock, false);

                    }

                    // Runs only when an office code came in without a province. The lower-level
                    // name and code are written exactly as passed, while the higher-level name
                    // comes from the lookup above.
                    if (!string.IsNullOrEmpty(maCQTCapCuc) && string.IsNullOrEmpty(maTinh))
                    {
                        Dictionary<string, string> _coQuanThueChiCuc2 = HTKKWinDictionaryDiaDanh.getCoQuanThueQuanLybyMaCoQuanThueCapCuc(maCQTCapCuc);
                        sView.Cells[iRow - 1, colTenCQTCuc - 1].Text = tenCQTCapCuc;

                        sView.Cells[iRow - 1, colMaCQTCuc - 1].Text = maCQTCapCuc;

                        GeneralFunctions.InsertCombobox(sView, iRow, colTenCQTChiCuc, _coQuanThueChiCuc2, true);

                        sView.Cells[iRow - 1, colTenCQTChiCuc - 1].Text = tenCQTChiCuc;
                        sView.Cells[iRow - 1, colMaCQTChiCuc - 1].Text = maCQTChiCuc;

                        // Khóa chọn
                        GeneralFunctions.LockUnLockCol(sView, iRow, colTenCQTCuc, isLock, false);
                        GeneralFunctions.LockUnLockCol(sView, iRow, colTenCQTChiCuc, isLock, false);
                    } 
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Khóa bảng phụ lục 03-8A (03/TNDN)
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public void SetLockUnlockBang_P_03_8A(SheetView sView, HTKKCMCSheetInfo sInfo, string maCQTCapCuc, string maCQTChiCuc)
        {
            // Applies a lock rule to every data row of the sheet's first table.
            try
            {
                int colChiTieu1 = HTKKFile.ColumnLettersToIndex("AU");
                int colSoLuong = HTKKFile.ColumnLettersToIndex("S");
                int colDoanhThu = HTKKFile.ColumnLettersToIndex("R");
                int colSoTien = HTKKFile.ColumnLettersToIndex("V");
                int colBangSoLuong = HTKKFile.ColumnLettersToIndex("AA");

                // Rows start at the table's 1-based template start row and run for
                // RowsValues.Count rows. Direct cell reads subtract 1; LockUnLockCol gets the row
                // unchanged.
                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                int iRowStart = tbl.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tbl.RowsValues.Count; i++)
                {
                    // With office code 82500, or with a non-empty higher-level code equal to the
                    // lower-level code, only column R is unlocked and AA is left as it is.
                    // Otherwise the row's trimmed AU text decides: 01 locks R and AA, and any
                    // other value, blank included, unlocks both.
                    if (maCQTCapCuc == "82500")
                    {
                        // Cơ quan cấp cục là "TỔNG CỤC THUẾ"
                        GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colDoanhThu, false, false);
                    }
                    else if (!string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc == maCQTChiCuc)
                    {
                        GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colDoanhThu, false, false);
                    }
                    else
                    {
                        // Example: higher-level 10100, lower-level 10101 and AU text 01 lock R and
                        // AA in that row; AU text 02 unlocks them.
                        string val = sView.Cells[iRowStart + i - 1, colChiTieu1 - 1].Text.Trim();
                        if (val == "01")
                        {
                            GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colDoanhThu, true, false);
                            GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colBangSoLuong, true, false);
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colDoanhThu, false, false);
                            GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colBangSoLuong, false, false);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Khóa bảng phụ lục 03-8 (03/TNDN)
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public void SetLockUnlockBang_P_03_8(SheetView sView, HTKKCMCSheetInfo sInfo, string maCQTCapCuc, string maCQTChiCuc)
        {
            // Same rule as SetLockUnlockBang_P_03_8A, except that the deciding value is read from
            // column AR instead of AU.
            try
            {
                int colChiTieu1 = HTKKFile.ColumnLettersToIndex("AR");
                int colSoLuong = HTKKFile.ColumnLettersToIndex("S");
                int colDoanhThu = HTKKFile.ColumnLettersToIndex("R");
                int colSoTien = HTKKFile.ColumnLettersToIndex("V");
                int colBangSoLuong = HTKKFile.ColumnLettersToIndex("AA");

                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                int iRowStart = tbl.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tbl.RowsValues.Count; i++)
                {
                    // The AR value is read for every row, even when the office codes decide the
                    // row without it.
                    string val = sView.Cells[iRowStart + i - 1, colChiTieu1 - 1].Text.Trim();
                    if (maCQTCapCuc == "82500")
                    {
                        // Cơ quan cấp cục là "TỔNG CỤC THUẾ"
                        GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colDoanhThu, false, false);
                    }
                    else if (!string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc == maCQTChiCuc)
                    {
                        GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colDoanhThu, false, false);
                    }
                    else
                    {
                        // Example: codes 10100 and 10101 with AR text 01 lock R and AA, while the
                        // same codes with AR blank unlock both.
                        if (val == "01")
                        {
                            GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colDoanhThu, true, false);
                            GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colBangSoLuong, true, false);
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colDoanhThu, false, false);
                            GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colBangSoLuong, false, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Khóa bảng phụ lục 03-8C (03/TNDN)
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public void SetLockUnlockBang_P_03_8C(SheetView sView, HTKKCMCSheetInfo sInfo, string maCQTCapCuc, string maCQTChiCuc)
        {
            // Walks every data row of the first table, starting at the 1-based template start row.
            try
            {
                int colMaChiTieu1 = HTKKFile.ColumnLettersToIndex("AP");
                int colSoLuong1 = HTKKFile.ColumnLettersToIndex("P");
                int colDoanhThu1 = HTKKFile.ColumnLettersToIndex("AJ");
                int colSoTien1 = HTKKFile.ColumnLettersToIndex("M");

                int colMaChiTieu2 = HTKKFile.ColumnLettersToIndex("AI");
                int colSoLuong2 = HTKKFile.ColumnLettersToIndex("R");
                int colDoanhThu2 = HTKKFile.ColumnLettersToIndex("AK");
                int colSoTien2 = HTKKFile.ColumnLettersToIndex("T");

                int colMaChiTieu3 = HTKKFile.ColumnLettersToIndex("AL");

                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                int iRowStart = tbl.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tbl.RowsValues.Count; i++)
                {
                    string val = sView.Cells[iRowStart + i - 1, colMaChiTieu1 - 1].Text.Trim();
                    // In every branch, column M of the row is passed to LockUnLockCol with false
                    // for both flags.
                    if (maCQTCapCuc == "82500")
                    {
                        // Cơ quan cấp cục là "TỔNG CỤC THUẾ"
                        GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colSoTien1, false, false);
                    }
                    else if (!string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc == maCQTChiCuc)
                    {
                        GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colSoTien1, false, false);
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sView, iRowStart + i, colSoTien1, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
