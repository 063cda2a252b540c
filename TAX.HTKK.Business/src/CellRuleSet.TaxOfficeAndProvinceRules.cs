/*
 * Implements CellRuleSet rules for declaration spreadsheets: computing E1 on the main sheet from
 * C17 and the 03-3A to 03-3D appendices, filling, clearing and locking province and tax office
 * cells from code lookups, and validation checks. Cell positions from CellTemplate are treated as
 * 1-based, so direct Cells access subtracts 1, while GeneralFunctions.LockUnLockCol and
 * InsertCombobox receive them unchanged. Lookups use HTKKWinDictionaryDiaDanh dictionaries whose
 * entries map names as keys to codes as values. Check methods mark a failing cell through
 * HTKKFile.SetNodeBackGroundPink, using text read from column E of the last sheet, and return true
 * when a rule fails. Every public method catches any exception, logs it with HTKKFile.Log under
 * the method name, and does not rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Data;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        /// <summary>
        /// Tính chỉ tiêu E1 của tờ khai: chỉ tiêu C17 trừ thuế TNDN được giảm trên các phụ lục 03-3A, 03-3B, 03-3C, 03-3D
        /// </summary>
        /// <param name="winFpSpread">Form chính</param>
        /// <param name="sInfo">Thông tin sheet info</param>        
        public void TinhCtE1_TK(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo)
        {
            // Everything runs inside one try, and E1 is written only at the end, so if any step
            // throws, the exception is logged and E1 keeps its previous value.
            try
            {
                // C17 is read from sheet 0 and E1 is written there, while the appendix totals come
                // from the sheets at idxPL03_3a to idxPL03_3d.
                SheetView sheetKH = winFpSpread.Sheets[0];
                double ctC17, ctE1, TongThueTNDN_DuocGiam_Pl033A, TongThueTNDN_DuocGiam_Pl033B, TongThueTNDN_DuocGiam_Pl033C, TongThueTNDN_DuocGiam_Pl033D;
                // The four totals start at zero, so an appendix whose sheet info is null subtracts
                // nothing.
                TongThueTNDN_DuocGiam_Pl033A = TongThueTNDN_DuocGiam_Pl033B = TongThueTNDN_DuocGiam_Pl033C = TongThueTNDN_DuocGiam_Pl033D = 0;

                // ConvertPathToCellId returns the position as [column, row], used as Cells[idx[1],
                // idx[0]] without subtracting 1, unlike the CellTemplate indexes elsewhere in this
                // file.
                int[] indexCtC17 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC17");
                int[] indexCtE1 = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctE1");
                ctC17 = Convert.ToDouble(sheetKH.Cells[indexCtC17[1], indexCtC17[0]].Value);
                // A null sheet info skips this appendix and leaves its total at 0.
                if (_ToKhaiInfo.SheetInfos[idxPL03_3a] != null)
                {
                    // Each table on the 03-3A sheet is handled separately; only tables whose duAn
                    // header checkbox is not ticked add their footer ct16 amount.
                    foreach (HTKKCMCTableInfo dic in _ToKhaiInfo.SheetInfos[idxPL03_3a].Tables)
                    {
                        HTKKCMCTableInfo table = dic;
                        // Both cells are found by path among the table's static cells, and their
                        // CellTemplate positions are 1-based, hence the -1 when indexing Cells.
                        HTKKCMCCellInfo cell = table.Header.StaticCells.FirstOrDefault(x => x.Path == "duAn");
                        HTKKCMCCellInfo cell1 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct16");
                        // Convert.ToBoolean of a null value is false, so an untouched checkbox
                        // counts as not ticked and that table's amount is included.
                        bool isChecked = Convert.ToBoolean(winFpSpread.Sheets[idxPL03_3a].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Value);
                        double thueTNDN_DuocGiamA = Convert.ToDouble(winFpSpread.Sheets[idxPL03_3a].Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Value);
                        if (!isChecked)
                            TongThueTNDN_DuocGiam_Pl033A += thueTNDN_DuocGiamA;
                    }
                }

                // Appendix 03-3B adds the footer ct16 of every table, with no checkbox condition.
                if (_ToKhaiInfo.SheetInfos[idxPL03_3b] != null)
                {
                    foreach (HTKKCMCTableInfo day in _ToKhaiInfo.SheetInfos[idxPL03_3b].Tables)
                    {
                        HTKKCMCTableInfo table = day;
                        HTKKCMCCellInfo cell1 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct16");
                        double thueTNDN_DuocGiamB = Convert.ToDouble(winFpSpread.Sheets[idxPL03_3b].Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Value);
                        TongThueTNDN_DuocGiam_Pl033B += thueTNDN_DuocGiamB;
                    }
                }

                // Appendix 03-3C takes each table's amount from footer ct21 instead of ct16.
                if (_ToKhaiInfo.SheetInfos[idxPL03_3c] != null)
                {
                    foreach (HTKKCMCTableInfo cot in _ToKhaiInfo.SheetInfos[idxPL03_3c].Tables)
                    {
                        HTKKCMCTableInfo table = cot;
                        HTKKCMCCellInfo cell1 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct21");
                        double thueTNDN_DuocGiamC = Convert.ToDouble(winFpSpread.Sheets[idxPL03_3c].Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Value);
                        TongThueTNDN_DuocGiam_Pl033C += thueTNDN_DuocGiamC;
                    }
                }

                // Appendix 03-3D takes each table's amount from footer ct23.
                if (_ToKhaiInfo.SheetInfos[idxPL03_3d] != null)
                {
                    foreach (HTKKCMCTableInfo ma in _ToKhaiInfo.SheetInfos[idxPL03_3d].Tables)
                    {
                        HTKKCMCTableInfo table = ma;
                        HTKKCMCCellInfo cell1 = table.Footer.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct23");
                        double thueTNDN_DuocGiamD = Convert.ToDouble(winFpSpread.Sheets[idxPL03_3d].Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Value);
                        TongThueTNDN_DuocGiam_Pl033D += thueTNDN_DuocGiamD;
                    }
                }

                // Example: C17 = 1,000, unticked 03-3A tables = 300, 03-3B = 200, 03-3C = 0 and
                // 03-3D = 100 gives E1 = 400.
                ctE1 = ctC17
                    - TongThueTNDN_DuocGiam_Pl033A
                    - TongThueTNDN_DuocGiam_Pl033B
                    - TongThueTNDN_DuocGiam_Pl033C
                    - TongThueTNDN_DuocGiam_Pl033D;
                // A negative result is stored as 0. For example, C17 = 500 with deductions
                // totalling 700 gives -200, which is written as 0.
                sheetKH.Cells[indexCtE1[1], indexCtE1[0]].Value = ctE1 < 0 ? 0 : ctE1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cho phép khác tỉnh nhau giữa tỉnh cơ quan quản lý thuế và tỉnh cơ quan thuế cấp cục
        /// </summary>
        /// <param name="isKhacTinh_TSC">Dữ liệu cho phép khác tỉnh nếu có tích cờ true</param>
        /// <param name="sView">sheet view</param>
        /// <param name="cellTenTinh">Tên tỉnh</param>
        /// <param name="cellMaTinh">Mã tỉnh</param>
        /// <param name="cellTenHuyen">Tên huyện</param>
        /// <param name="cellMaHuyen">Mã huyện</param>
        /// <param name="cellTenXa">Tên xã</param>
        /// <param name="cellMaXa">Mã xã</param>
        /// <param name="cellDiaChi">Địa chỉ</param>
        /// <param name="cellCQTCapCuc">Cơ quan thuế cấp cục</param>
        /// <param name="cellCQTChiCuc">Cơ quan thuế chi cục</param>
        public void LockTinhCQT(bool isKhacTinh_TSC, SheetView sView, HTKKCMCCellInfo cellTenTinh, HTKKCMCCellInfo cellMaTinh, HTKKCMCCellInfo cellTenHuyen, HTKKCMCCellInfo cellMaHuyen, HTKKCMCCellInfo cellTenXa, HTKKCMCCellInfo cellMaXa, HTKKCMCCellInfo cellDiaChi, HTKKCMCCellInfo cellCQTCapCuc, HTKKCMCCellInfo cellCQTChiCuc)
        {
            try
            {
                // The same cells (cellCQTCapCuc, cellCQTChiCuc, cellTenTinh and, when given,
                // cellTenXa and cellDiaChi) get LockUnLockCol with both flags false when
                // isKhacTinh_TSC is true, and both flags true otherwise, using the 1-based
                // positions from CellTemplate.
                if (isKhacTinh_TSC)
                {
                    GeneralFunctions.LockUnLockCol(sView, cellCQTCapCuc.CellTemplate.RowIndex, cellCQTCapCuc.CellTemplate.ColIndex, false, false);
                    GeneralFunctions.LockUnLockCol(sView, cellCQTChiCuc.CellTemplate.RowIndex, cellCQTChiCuc.CellTemplate.ColIndex, false, false);
                    GeneralFunctions.LockUnLockCol(sView, cellTenTinh.CellTemplate.RowIndex, cellTenTinh.CellTemplate.ColIndex, false, false);
                    // cellTenXa and cellDiaChi may be null and are then skipped; the first three
                    // cells are used without a null check, so a null there throws and is logged
                    // after any earlier calls have already taken effect.
                    if (cellTenXa != null)
                        GeneralFunctions.LockUnLockCol(sView, cellTenXa.CellTemplate.RowIndex, cellTenXa.CellTemplate.ColIndex, false, false);
                    if (cellDiaChi != null)
                        GeneralFunctions.LockUnLockCol(sView, cellDiaChi.CellTemplate.RowIndex, cellDiaChi.CellTemplate.ColIndex, false, false);
                }
                else
                {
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
        /// Tính lại tỉnh theo Cơ quan thuế
        /// </summary>
        /// <param name="maCQTCapCuc">Mã cơ quan thuế cấp cục</param>
        /// <param name="maCQTQuanLy">Mã cơ quan thuế quản lý</param>
        /// <param name="sView">Sheet view</param>
        /// <param name="cellTenTinh">Tên tỉnh</param>
        /// <param name="cellMaTinh">Mã tỉnh</param>
        /// <param name="cellTenHuyen">Tên huyện</param>
        /// <param name="cellMaHuyen">Mã huyện</param>
        /// <param name="cellTenXa">Tên xã</param>
        /// <param name="cellMaXa">Mã xã</param>
        /// <param name="cellDiaChi">Địa chỉ</param>
        public void ThayDoiTinhTheoCQT(
            string maCQTCapCuc, string maCQTQuanLy, SheetView sView, HTKKCMCCellInfo cellTenTinh,
            HTKKCMCCellInfo cellMaTinh, HTKKCMCCellInfo cellTenHuyen, HTKKCMCCellInfo cellMaHuyen, HTKKCMCCellInfo cellTenXa,
            HTKKCMCCellInfo cellMaXa, HTKKCMCCellInfo cellDiaChi
        )
        {
            try
            {
                // An empty department code leaves every cell untouched.
                if (string.IsNullOrEmpty(maCQTCapCuc))
                    return;
                // For code 82500, only the province name cell is unlocked; the existing province
                // and commune values are kept and no lookup is made.
                if (maCQTCapCuc == "82500")
                {
                    sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Locked = false;
                    return;
                }
                // Before the lookup, the province name and code and, when present, the commune
                // name and code are cleared and their name cells unlocked, so if no province
                // matches they stay empty and editable.
                sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Value = "";
                sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Locked = false;
                sView.Cells[cellMaTinh.CellTemplate.RowIndex - 1, cellMaTinh.CellTemplate.ColIndex - 1].Value = "";
                // cellMaXa is used whenever cellTenXa is non-null, so the two must be supplied
                // together.
                if (cellTenXa != null)
                {
                    sView.Cells[cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1].Value = "";
                    sView.Cells[cellMaXa.CellTemplate.RowIndex - 1, cellMaXa.CellTemplate.ColIndex - 1].Value = "";
                    sView.Cells[cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1].Locked = false;
                }
                // The province code is the first three characters of the department code, kept
                // only if dicTinhTP has it as a value; for example, '10100' gives '101' when '101'
                // is listed, and '' otherwise. A code shorter than three characters makes
                // Substring throw, which is logged after the clearing above has already happened.
                string maTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsValue(maCQTCapCuc.Substring(0, 3)) ? maCQTCapCuc.Substring(0, 3) : "";
                if (!string.IsNullOrEmpty(maCQTCapCuc))
                {
                    if (!string.IsNullOrEmpty(maTinh))
                    {
                        // The reverse search by value finds the province name, which is written to
                        // the name cell with the code in the code cell; the name cell is then
                        // locked.
                        KeyValuePair<string, string> foundItemCQT = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(o => o.Value == maTinh);
                        sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Value = foundItemCQT.Key;
                        sView.Cells[cellMaTinh.CellTemplate.RowIndex - 1, cellMaTinh.CellTemplate.ColIndex - 1].Value = maTinh;
                        sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Locked = true;
                        if (cellTenXa != null)
                        {
                            // The commune choices are the _diaBanXa entries of this province,
                            // keyed by MaXa with TenXa as the text; ToDictionary throws if two
                            // entries share a MaXa.
                            Dictionary<string, string> dicHuyenTinh = HTKKWinDictionaryDiaDanh._diaBanXa.Where(x => x.MaTinh == maTinh).ToDictionary(x => x.MaXa, x => x.TenXa);
                            // A commune name that is blank after trimming resets both the name and
                            // the code before the combobox is rebuilt.
                            if (string.IsNullOrEmpty(sView.Cells[cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1].Text.Trim()))
                            {
                                sView.Cells[cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1].Value = "";
                                sView.Cells[cellMaXa.CellTemplate.RowIndex - 1, cellMaXa.CellTemplate.ColIndex - 1].Value = "";
                            }

                            // InsertCombobox receives the 1-based row and column unchanged, like
                            // LockUnLockCol.
                            GeneralFunctions.InsertCombobox(sView, cellTenXa.CellTemplate.RowIndex, cellTenXa.CellTemplate.ColIndex, dicHuyenTinh, true);
                        }
                        if (cellDiaChi != null)
                        {
                            // An address that is blank or whitespace only is normalised to an
                            // empty string; a filled address is kept.
                            if (string.IsNullOrEmpty(sView.Cells[cellDiaChi.CellTemplate.RowIndex - 1, cellDiaChi.CellTemplate.ColIndex - 1].Text.Trim()))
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
        /// Bắt nhập CQT bỏ trắng
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="cellCQTCapCuc"></param>
        /// <param name="cellCQTCapCucMa"></param>
        /// <param name="cellCQTChiCuc"></param>
        /// <param name="cellCQTChiCucMa"></param>
        /// <returns></returns>
        public bool CheckBatNhapCQT(SheetView sView, HTKKCMCCellInfo cellCQTCapCuc, HTKKCMCCellInfo cellCQTCapCucMa, HTKKCMCCellInfo cellCQTChiCuc, HTKKCMCCellInfo cellCQTChiCucMa)
        {
            // isEmpty becomes true if either the department pair or the branch pair lacks a name
            // or a code; both checks always run, so both cells can be marked in one call.
            bool isEmpty = false;
            try
            {
                // The validation text comes from row index 25 in column E of the last sheet and is
                // passed with the cell to SetNodeBackGroundPink; CheckBatNhapTinh uses the same
                // text.
                string sheetValidate = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string tenCQTCapCuc = sView.Cells[cellCQTCapCuc.CellTemplate.RowIndex - 1, cellCQTCapCuc.CellTemplate.ColIndex - 1].Text.Trim();
                string maCQTCapCuc = sView.Cells[cellCQTCapCucMa.CellTemplate.RowIndex - 1, cellCQTCapCucMa.CellTemplate.ColIndex - 1].Text.Trim();
                string tenCQTChiCuc = sView.Cells[cellCQTChiCuc.CellTemplate.RowIndex - 1, cellCQTChiCuc.CellTemplate.ColIndex - 1].Text.Trim();
                string maCQTChiCuc = sView.Cells[cellCQTChiCucMa.CellTemplate.RowIndex - 1, cellCQTChiCucMa.CellTemplate.ColIndex - 1].Text.Trim();

                // Only the name cell is marked, even when it is the code that is missing.
                if (string.IsNullOrEmpty(tenCQTCapCuc) || string.IsNullOrEmpty(maCQTCapCuc))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellCQTCapCuc.CellTemplate.RowIndex - 1, cellCQTCapCuc.CellTemplate.ColIndex - 1, sheetValidate, 0);
                    isEmpty = true;
                }
                if (string.IsNullOrEmpty(tenCQTChiCuc) || string.IsNullOrEmpty(maCQTChiCuc))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellCQTChiCuc.CellTemplate.RowIndex - 1, cellCQTChiCuc.CellTemplate.ColIndex - 1, sheetValidate, 0);
                    isEmpty = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // On an exception, the result reflects only the checks finished before it.
                return isEmpty;
            }

            return isEmpty;
        }

        /// <summary>
        /// Tìm tỉnh không uỷ quyền
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="maCQTCapCuc_TSC"></param>
        /// <param name="cellCQTCapCuc"></param>
        /// <param name="cellCQTCapCucMa"></param>
        /// <returns></returns>
        public bool CheckCQTKhac_TSC(SheetView sView, string maCQTCapCuc_TSC, HTKKCMCCellInfo cellCQTCapCuc, HTKKCMCCellInfo cellCQTCapCucMa)
        {
            try
            {
                // The validation text here comes from row index 172 in column E of the last sheet.
                string sheetValidate = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[172, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string maCQTCapCuc = sView.Cells[cellCQTCapCucMa.CellTemplate.RowIndex - 1, cellCQTCapCucMa.CellTemplate.ColIndex - 1].Text.Trim();

                // The method marks the department name cell and returns true when the entered code
                // equals maCQTCapCuc_TSC; an empty entered code never matches, even when
                // maCQTCapCuc_TSC is also empty.
                if (!string.IsNullOrEmpty(maCQTCapCuc) && maCQTCapCuc == maCQTCapCuc_TSC)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellCQTCapCuc.CellTemplate.RowIndex - 1, cellCQTCapCuc.CellTemplate.ColIndex - 1, sheetValidate, 0);
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the other Check methods, an exception here counts as a failed check and
                // returns true.
                return true;
            }
        }

        /// <summary>
        /// Bắt nhập tỉnh
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="cellTenTinh"></param>
        /// <param name="cellMaTinh"></param>
        /// <param name="cellTenHuyen"></param>
        /// <param name="cellMaHuyen"></param>
        /// <param name="cellTenXa"></param>
        /// <param name="cellMaXa"></param>
        /// <returns></returns>
        public bool CheckBatNhapTinh(SheetView sView, HTKKCMCCellInfo cellTenTinh, HTKKCMCCellInfo cellMaTinh, HTKKCMCCellInfo cellTenHuyen, HTKKCMCCellInfo cellMaHuyen, HTKKCMCCellInfo cellTenXa, HTKKCMCCellInfo cellMaXa)
        {
            // All six cells are read before any check, so every parameter must be non-null; a null
            // one throws before any marking, and the method returns false.
            bool isEmpty = false;
            try
            {
                string sheetValidate = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string tenTinh = sView.Cells[cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1].Text.Trim();
                string maTinh = sView.Cells[cellMaTinh.CellTemplate.RowIndex - 1, cellMaTinh.CellTemplate.ColIndex - 1].Text.Trim();
                string tenHuyen = sView.Cells[cellTenHuyen.CellTemplate.RowIndex - 1, cellTenHuyen.CellTemplate.ColIndex - 1].Text.Trim();
                string maHuyen = sView.Cells[cellMaHuyen.CellTemplate.RowIndex - 1, cellMaHuyen.CellTemplate.ColIndex - 1].Text.Trim();
                string tenXa = sView.Cells[cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1].Text.Trim();
                string maXa = sView.Cells[cellMaXa.CellTemplate.RowIndex - 1, cellMaXa.CellTemplate.ColIndex - 1].Text.Trim();
                // The province and the commune are each required as a name and code pair; a
                // missing half marks the name cell and sets isEmpty, and the two checks run
                // independently.
                if (string.IsNullOrEmpty(tenTinh) || string.IsNullOrEmpty(maTinh))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellTenTinh.CellTemplate.RowIndex - 1, cellTenTinh.CellTemplate.ColIndex - 1, sheetValidate, 0);
                    isEmpty = true;
                }

                if (string.IsNullOrEmpty(tenXa) || string.IsNullOrEmpty(maXa))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellTenXa.CellTemplate.RowIndex - 1, cellTenXa.CellTemplate.ColIndex - 1, sheetValidate, 0);
                    isEmpty = true;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return isEmpty;
            }

            return isEmpty;
        }

        /// <summary>
        /// Kiểm tra không được lớn hơn năm hiện tại
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="row"></param>
        /// <param name="colNam"></param>
        /// <returns></returns>
        public bool CheckKhongDuocLonHonNamHienTai(SheetView sView, int row, int colNam)
        {
            try
            {
                // row and colNam are 1-based, like CellTemplate positions.
                string value = sView.Cells[row - 1, colNam - 1].Text.Trim();
                // Any earlier mark on the cell is removed first, so a corrected or emptied year no
                // longer shows as invalid.
                HTKKFile.RemoveValidate(sView, row - 1, colNam - 1, false);
                // An empty cell passes the check and returns false.
                if (string.IsNullOrEmpty(value))
                    return false;
                // Two texts come from column E of the last sheet: row index 152 for a non-numeric
                // value and row index 151 for a year later than the current one.
                string sheetValidate = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[152, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string sheetValidate_ngayGiaoDichLonHonNgayHienTai = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[151, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                bool isNumeric = GeneralFunctions.IsNumeric(value);
                if (!isNumeric)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, row - 1, colNam - 1, sheetValidate, 0);
                    return true;
                }
                else if (Convert.ToInt32(value) > DateTime.Now.Year)
                {
                    // For example, a value one greater than DateTime.Now.Year is marked with the
                    // row 151 text and returns true, while the current year itself passes.
                    HTKKFile.SetNodeBackGroundPink(sView, row - 1, colNam - 1, sheetValidate_ngayGiaoDichLonHonNgayHienTai, 0);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // An exception, such as a value that IsNumeric accepts but Convert.ToInt32 cannot
                // parse, is logged and the year is treated as passing.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Tính lại tỉnh theo Cơ quan thuế
        /// </summary>
        /// <param name="maCQTCapCuc">Mã cơ quan thuế cấp cục</param>
        /// <param name="maCQTQuanLy">Mã cơ quan thuế quản lý</param>
        /// <param name="sView">Sheet view</param>
        /// <param name="sInfo">Thông tin sheet info</param>
        /// <param name="colTenTinh">Cột tên tỉnh</param>
        /// <param name="colMaTinh">Cột mã tỉnh</param>
        /// <param name="colTenHuyen">Cột tên huyện</param>
        /// <param name="colMaHuyen">Cột mã huyện</param>
        /// <param name="iRow">Số thứ tự</param>
        /// <param name="isLock">Khoá cột tên tỉnh</param>
        public void ThayDoiTinhTheoCQTDangBang(string maCQTCapCuc, string maCQTQuanLy, SheetView sView, HTKKCMCSheetInfo sInfo, int colTenTinh, int colMaTinh, int colTenHuyen, int colMaHuyen, int iRow, bool isLock)
        {
            try
            {
                // With no department code, the province and district cells of row iRow are emptied
                // and the province name cell is unlocked through LockUnLockCol with both flags
                // false.
                if (string.IsNullOrEmpty(maCQTCapCuc))
                {
                    sView.Cells[iRow - 1, colTenTinh - 1].Text = "";
                    sView.Cells[iRow - 1, colMaTinh - 1].Text = "";
                    GeneralFunctions.LockUnLockCol(sView, iRow, colTenTinh, false, false);
                    sView.Cells[iRow - 1, colTenHuyen - 1].Text = "";
                    sView.Cells[iRow - 1, colMaHuyen - 1].Text = "";
                    return;
                }
                // For code 82500, the province name cell is unlocked and the existing values stay.
                if (maCQTCapCuc == "82500")
                {
                    GeneralFunctions.LockUnLockCol(sView, iRow, colTenTinh, false, false);
                    return;
                }
                // The same three-character prefix rule as in ThayDoiTinhTheoCQT applies, checked
                // against dicTinhTP, and a code shorter than three characters throws and is
                // logged.
                string maTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsValue(maCQTCapCuc.Substring(0, 3)) ? maCQTCapCuc.Substring(0, 3) : "";

                // The name is looked up in dicTinhTPMoi rather than dicTinhTP; when no entry has
                // this code, including maTinh = '', FirstOrDefault returns the default pair whose
                // Key is null, and that null is written as the name text.
                KeyValuePair<string, string> foundItemCQT = HTKKWinDictionaryDiaDanh.dicTinhTPMoi.FirstOrDefault(o => o.Value == maTinh);
                sView.Cells[iRow - 1, colTenTinh - 1].Text = foundItemCQT.Key;
                sView.Cells[iRow - 1, colMaTinh - 1].Text = maTinh;
                // The district name and code are always cleared when the province is set from the
                // tax office, and the province name cell is then passed to LockUnLockCol with
                // isLock as the first flag and false as the second.
                sView.Cells[iRow - 1, colTenHuyen - 1].Text = "";
                sView.Cells[iRow - 1, colMaHuyen - 1].Text = "";
                //Lock
                GeneralFunctions.LockUnLockCol(sView, iRow, colTenTinh, isLock, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thay đổi CQT theo tỉnh dynamic 2
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="maTinh"></param>
        /// <param name="tenCQTCapCuc"></param>
        /// <param name="maCQTCapCuc"></param>
        /// <param name="tenCQTChiCuc"></param>
        /// <param name="maCQTChiCuc"></param>
        /// <param name="iRow"></param>
        /// <param name="colTenCQTCuc"></param>
        /// <param name="colMaCQTCuc"></param>
        /// <param name="colTenCQTChiCuc"></param>
        /// <param name="colMaCQTChiCuc"></param>
        /// <param name="isLock"></param>
        public void ThayDoiCQTTheoTinhDynamic2(SheetView sView, string maTinh, string tenCQTCapCuc, string maCQTCapCuc, string tenCQTChiCuc, string maCQTChiCuc, int iRow, int colTenCQTCuc, int colMaCQTCuc, int colTenCQTChiCuc, int colMaCQTChiCuc, bool isLock)
        {
            try
            {
                // When both the province and the department code are empty, the four tax office
                // cells are cleared, their name cells are unlocked, and nothing else happens.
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
                //Reset lại data
                sView.Cells[iRow - 1, colTenCQTCuc - 1].Value = "";
                // The same reset runs on every other path, so if neither branch below applies, for
                // example when both maTinh and maCQTCapCuc are given, the row is left empty and
                // unlocked.
                sView.Cells[iRow - 1, colMaCQTCuc - 1].Value = "";
                sView.Cells[iRow - 1, colTenCQTCuc - 1].Locked = false;
                sView.Cells[iRow - 1, colTenCQTChiCuc - 1].Value = "";
                sView.Cells[iRow - 1, colMaCQTChiCuc - 1].Value = "";
                sView.Cells[iRow - 1, colTenCQTChiCuc - 1].Locked = false;
                // The name is looked up before the code is possibly derived below. When the code
                // is derived from the province, the name is looked up again from the derived code.
                tenCQTCapCuc = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(maCQTCapCuc, false);//Tên cơ quan thuế cấp cục

                // This branch handles a province with no department code. The department code is
                // derived as maTinh + '00' when CoQuanThueCapCuc lists it, for example '101' gives
                // '10100'; a province whose derived code is not listed leaves the row cleared.
                if (string.IsNullOrEmpty(maCQTCapCuc) && !string.IsNullOrEmpty(maTinh) && HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.ContainsValue(maTinh + "00"))
                {
                    maCQTCapCuc = maTinh + "00";
                    tenCQTCapCuc = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(maCQTCapCuc, false);//Tên cơ quan thuế cấp cục
                    Dictionary<string, string> dicCQTCapChiCuc = HTKKWinDictionaryDiaDanh.getCoQuanThueQuanLybyMaCoQuanThueCapCuc(maCQTCapCuc);
                    KeyValuePair<string, string> foundItemCQT = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.FirstOrDefault(o => o.Value == maCQTCapCuc);
                    // The branch tax office defaults to the department itself, so dicCQTCapChiCuc
                    // must contain the department code as a key; otherwise the indexer throws
                    // KeyNotFoundException, which is logged, and the row stays cleared.
                    maCQTChiCuc = maCQTCapCuc;
                    tenCQTChiCuc = dicCQTCapChiCuc[maCQTChiCuc];
                    int index = foundItemCQT.Key.IndexOf(" - ");
                    //Load CQT cấp cục
                    sView.Cells[iRow - 1, colTenCQTCuc - 1].Text = tenCQTCapCuc;
                    sView.Cells[iRow - 1, colMaCQTCuc - 1].Text = maCQTCapCuc;
                    //Danh sách CQT chi cục
                    GeneralFunctions.InsertCombobox(sView, iRow, colTenCQTChiCuc, dicCQTCapChiCuc, true);
                    // The branch name and code are written after InsertCombobox has built the
                    // choice list for that cell.
                    sView.Cells[iRow - 1, colTenCQTChiCuc - 1].Text = tenCQTChiCuc;
                    sView.Cells[iRow - 1, colMaCQTChiCuc - 1].Text = maCQTChiCuc;
                    // Both name cells are then locked or unlocked according to isLock, with false
                    // as the second flag.
                    GeneralFunctions.LockUnLockCol(sView, iRow, colTenCQTCuc, isLock, false);
                    GeneralFunctions.LockUnLockCol(sView, iRow, colTenCQTChiCuc, isLock, false);
                }
                // This branch handles a department code with no province. The cells get the
                // department name looked up above, plus the caller's tenCQTChiCuc and maCQTChiCuc
                // as given. It cannot run after the branch above, because that branch requires a
                // non-empty maTinh.
                if (!string.IsNullOrEmpty(maCQTCapCuc) && string.IsNullOrEmpty(maTinh))
                {
                    // The branch choices for the combobox come from the given department code, and
                    // the written branch name and code are not checked against this list.
                    Dictionary<string, string> dicCQTCapChiCuc = HTKKWinDictionaryDiaDanh.getCoQuanThueQuanLybyMaCoQuanThueCapCuc(maCQTCapCuc);
                    //Load CQT cấp cục
                    sView.Cells[iRow - 1, colTenCQTCuc - 1].Text = tenCQTCapCuc;
                    sView.Cells[iRow - 1, colMaCQTCuc - 1].Text = maCQTCapCuc;
                    //Danh sách CQT chi cục
                    GeneralFunctions.InsertCombobox(sView, iRow, colTenCQTChiCuc, dicCQTCapChiCuc, true);
                    sView.Cells[iRow - 1, colTenCQTChiCuc - 1].Text = tenCQTChiCuc;
                    sView.Cells[iRow - 1, colMaCQTChiCuc - 1].Text = maCQTChiCuc;
                    GeneralFunctions.LockUnLockCol(sView, iRow, colTenCQTCuc, isLock, false);
                    GeneralFunctions.LockUnLockCol(sView, iRow, colTenCQTChiCuc, isLock, false);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
