/*
 * Validates one appendix sheet of a tax return shown in a FarPoint spreadsheet, painting each
 * faulty cell pink with a message and colouring the sheet's tab by the worst result. For every
 * table on the sheet it first clears old marks. It then checks header cells: a duplicate key
 * across tables, a required preference code and helper checks for one special preference code.
 * Next it walks each data row, checking required fields, tax-code format and length, and whether
 * the address code agrees with the header's project flag. A single severity level is carried
 * through all checks and can only be raised to 2, never lowered.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        #region show pl03_3a

        /// <summary>
        /// Reads the starting severity for this sheet from levelWarning but never writes back to
        /// it; the result is visible only as cell marks and the tab colour. The sheet index
        /// idxPL03_3a is used for ToKhaiInfo.SheetInfos, winFpSpread.Sheets and the tab strip
        /// alike, so those collections must line up by index.
        /// </summary>
        private void checkPL3_3A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Every failure inside, including a missing header cell, is logged by the catch below
            // and not rethrown, so a failed run can leave the tab colour unchanged.
            try
            {

                //Lỗi = 2, cảnh báo = 1, hợp lệ = 0
                int isValidate = 0;
                // When the dictionary has no entry for this sheet, TryGetValue leaves isValidate
                // at 0. A stored 1 from earlier checks survives to give a yellow tab unless this
                // method finds an error and raises it to 2.
                levelWarning.TryGetValue(idxPL03_3a, out isValidate);

                // The null test below returns before any cell is touched, so an absent sheet keeps
                // its old marks and tab colour.
                HTKKCMCSheetInfo sheetPL3_3a = ToKhaiInfo.SheetInfos[idxPL03_3a];

                //Kiem tra null
                if (sheetPL3_3a == null)
                    return;

                // All row and column positions read from the sheet info below are treated as
                // 1-based and have 1 subtracted before use as spreadsheet cell indices.
                SheetView sheet = winFpSpread.Sheets[idxPL03_3a];
                //Lay cac thong tin can validate
                String pathCucThue23 = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String pathMaCucThue23 = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String pathErrorMaTinhHuyenKhac = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // The remaining messages are looked up by id through GetMessage. The E_30, E_65,
                // E_66, E_74, E_75 and E_76 texts are used for the different tax-code and
                // address-code failures.
                String pathValidateBatBuocNhap = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_30"));
                String pathValidateSai_dinh_dang = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_205"));
                String pathValidStringInRight = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_65"));
                String pathValidStringInRightTwo = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_66"));
                String pathValidStringMustEqual = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_74"));
                String pathValidStringMustTrue = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_75"));
                String pathValidStringMustFalse = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_76"));
                String pathErrorDieuKienUuDai = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_213"));
                String pathErrorUuDaiCTMT = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_214"));
                String pathValidChonVungMaDiaChi = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_215"));
                // 1-based column numbers of the data columns checked on each row.
                int levelCot_D = HTKKFile.ColumnLettersToIndex("D");
                int levelCot_F = HTKKFile.ColumnLettersToIndex("F");
                int levelCot_I = HTKKFile.ColumnLettersToIndex("I");
                int levelCot_K = HTKKFile.ColumnLettersToIndex("K");
                int levelCot_L = HTKKFile.ColumnLettersToIndex("L");
                int levelCot_AZ = HTKKFile.ColumnLettersToIndex("AZ");
                int levelCot_Q = HTKKFile.ColumnLettersToIndex("Q");
                int levelCot_U = HTKKFile.ColumnLettersToIndex("U");
                int levelCot_W = HTKKFile.ColumnLettersToIndex("W");

                // These repeat AZ, U and W. U1 and W1 are passed to CheckKhongDuocLonHonNamHienTai
                // together with a 1-based row, without subtracting 1, so that helper takes 1-based
                // coordinates.
                int levelCot_AZ1 = HTKKFile.ColumnLettersToIndex("AZ");
                int levelCot_U1 = HTKKFile.ColumnLettersToIndex("U");
                int levelCot_W1 = HTKKFile.ColumnLettersToIndex("W");

                #region Kiểm tra dự án có dụng mã tỉnh khác
                if (sheetPL3_3a != null)
                {
                    // Holds one composite key per table processed so far, so a duplicate is
                    // detected only between tables of this sheet, never within one table.
                    List<String> data = new List<string>();
                    //Duyet so table
                    for (int tableIndex = 0; tableIndex < sheetPL3_3a.Tables.Count; tableIndex++)
                    {
                        HTKKCMCTableInfo tab = sheetPL3_3a.Tables[tableIndex];
                        // 0-based spreadsheet row of the table's first data row; data row i sits
                        // at indexTableStart + i.
                        int indexTableStart = tab.Location.DataLocationTemplateRowStart - 1;
                        String[] dataRow = new string[tab.RowsInfo.Cells.Count];

                        // Header cells are found by their Path. If any one is missing, the first
                        // CellTemplate access on it fails and the outer catch ends the whole check
                        // before the tab is recoloured.
                        HTKKCMCCellInfo ddoan_ten = tab.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                        HTKKCMCCellInfo ddoan_ma = tab.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                        HTKKCMCCellInfo duan = tab.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
                        HTKKCMCCellInfo pathCucThue = tab.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                        HTKKCMCCellInfo pathMaCucThue = tab.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
                        HTKKCMCCellInfo tkhaiDieuChinh = tab.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                        HTKKCMCCellInfo tkhaiLan = tab.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));
                        HTKKCMCCellInfo maLuachonKhauTru = tab.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                        HTKKCMCCellInfo luachonKhauTru = tab.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                        HTKKCMCCellInfo maLoaiCongTy = tab.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                        HTKKCMCCellInfo loaiCongTy = tab.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                        HTKKCMCCellInfo nam5nam10 = tab.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                        HTKKCMCCellInfo nam = tab.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));


                        // Marks from a previous run are cleared before rechecking so that fixed
                        // cells lose their pink. Only these seven header cells are cleared here.
                        HTKKFile.RemoveValidate(sheet, ddoan_ten.CellTemplate.RowIndex - 1, ddoan_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, duan.CellTemplate.RowIndex - 1, duan.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, pathCucThue.CellTemplate.RowIndex - 1, pathCucThue.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, tkhaiDieuChinh.CellTemplate.RowIndex - 1, tkhaiDieuChinh.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, maLuachonKhauTru.CellTemplate.RowIndex - 1, maLuachonKhauTru.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, maLoaiCongTy.CellTemplate.RowIndex - 1, maLoaiCongTy.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, nam5nam10.CellTemplate.RowIndex - 1, nam5nam10.CellTemplate.ColIndex - 1, false);
                        //Lay thong tin can validate
                        Boolean duAnUuDai = ConvertHelpers.ConvertToBool(sheet.Cells[duan.CellTemplate.RowIndex - 1, duan.CellTemplate.ColIndex - 1].Value);

                        String maUuDai = sheet.Cells[ddoan_ma.CellTemplate.RowIndex - 1, ddoan_ma.CellTemplate.ColIndex - 1].Text;
                        String pathMaCucThueValue = sheet.Cells[pathMaCucThue.CellTemplate.RowIndex - 1, pathMaCucThue.CellTemplate.ColIndex - 1].Text;
                        String ma_huyen = sheet.Cells[tkhaiLan.CellTemplate.RowIndex - 1, tkhaiLan.CellTemplate.ColIndex - 1].Text;
                        // The key joins the authority code, district code and flag as text; for
                        // example "101", "05" and true give "10105True".
                        string matinhCucThue = String.Format("{0}{1}{2}", pathMaCucThueValue, ma_huyen, duAnUuDai);

                        // Only the later table with a repeated key gets its three header cells
                        // marked; the first table that used the key stays unmarked.
                        if (data.Contains(matinhCucThue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, pathCucThue.CellTemplate.RowIndex - 1, pathCucThue.CellTemplate.ColIndex - 1, pathErrorDieuKienUuDai, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet, tkhaiDieuChinh.CellTemplate.RowIndex - 1, tkhaiDieuChinh.CellTemplate.ColIndex - 1, pathErrorDieuKienUuDai, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet, duan.CellTemplate.RowIndex - 1, duan.CellTemplate.ColIndex - 1, pathErrorDieuKienUuDai, 0);
                            isValidate = 2;
                        }
                        else
                        {
                            data.Add(matinhCucThue);
                        }
                        // An empty preference code is marked on the name cell with the
                        // required-field message.
                        if (String.IsNullOrEmpty(maUuDai))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, ddoan_ten.CellTemplate.RowIndex - 1, ddoan_ten.CellTemplate.ColIndex - 1, pathCucThue23, 0);
                            isValidate = 2;
                        }
                        // Each helper returns true when it found an error, and its own marking of
                        // cells is left to it. Both helpers run even if the first reports an
                        // error.
                        if (maUuDai == UU_DAI_KHAC_TINH)
                        {
                            // Checks the authority and district header cells as a pair.
                            if (CheckBatNhapCQT(sheet, pathCucThue, pathMaCucThue, tkhaiDieuChinh, tkhaiLan))
                                isValidate = 2;
                            // Compares the entered authority against the taxpayer's own authority
                            // code from the shared general information.
                            if (CheckCQTKhac_TSC(sheet, TTinChung.maCQTCapCuc, pathCucThue, pathMaCucThue))
                                isValidate = 2;
                        }
                        if (maUuDai == UU_DAI_KHAC_TINH)
                        {
                            // Checks the three chosen-option header pairs (deduction choice,
                            // company type, year option), again only for this preference code.
                            if (CheckBatNhapTinh(sheet, maLuachonKhauTru, luachonKhauTru, maLoaiCongTy, loaiCongTy, nam5nam10, nam))
                                isValidate = 2;
                        }


                        //duyet du lieu
                        for (int rowIndex = 0; rowIndex < tab.RowsValues.Count; rowIndex++)
                        {
                            // Clears marks on the eight checked data columns of this row; column
                            // AZ is not cleared.
                            HTKKFile.RemoveValidate(sheet, indexTableStart + rowIndex, levelCot_D - 1, false);
                            HTKKFile.RemoveValidate(sheet, indexTableStart + rowIndex, levelCot_F - 1, false);
                            HTKKFile.RemoveValidate(sheet, indexTableStart + rowIndex, levelCot_I - 1, false);
                            HTKKFile.RemoveValidate(sheet, indexTableStart + rowIndex, levelCot_K - 1, false);
                            HTKKFile.RemoveValidate(sheet, indexTableStart + rowIndex, levelCot_L - 1, false);
                            HTKKFile.RemoveValidate(sheet, indexTableStart + rowIndex, levelCot_Q - 1, false);
                            HTKKFile.RemoveValidate(sheet, indexTableStart + rowIndex, levelCot_U - 1, false);
                            HTKKFile.RemoveValidate(sheet, indexTableStart + rowIndex, levelCot_W - 1, false);


                            // Values are read as displayed Text, so an empty cell and a blank
                            // display both count as empty in the checks below.
                            String ma_du_an = sheet.Cells[indexTableStart + rowIndex, levelCot_D - 1].Text;
                            String ma_so_thue = sheet.Cells[indexTableStart + rowIndex, levelCot_F - 1].Text;
                            String doanh_thu = sheet.Cells[indexTableStart + rowIndex, levelCot_I - 1].Text;
                            String ngay_bat_dau_hoat_dong = sheet.Cells[indexTableStart + rowIndex, levelCot_K - 1].Text;
                            String ngay_het_han_uu_dai = sheet.Cells[indexTableStart + rowIndex, levelCot_L - 1].Text;
                            String ma_dia_chi = sheet.Cells[indexTableStart + rowIndex, levelCot_AZ - 1].Text;
                            String ma_vung_doanh_thu = sheet.Cells[indexTableStart + rowIndex, levelCot_Q - 1].Text;
                            String tong_doanh_thu = sheet.Cells[indexTableStart + rowIndex, levelCot_U - 1].Text;
                            String tong_chi_phi = sheet.Cells[indexTableStart + rowIndex, levelCot_W - 1].Text;
                            String ma_dia_chi_tren_table = sheet.Cells[indexTableStart + rowIndex, levelCot_AZ1 - 1].Text;
                            // The year check runs on the total revenue (U) and total cost (W)
                            // columns of every row, even when other fields are empty.
                            if (CheckKhongDuocLonHonNamHienTai(sheet, indexTableStart + rowIndex + 1, levelCot_U1))
                                isValidate = 2;
                            if (CheckKhongDuocLonHonNamHienTai(sheet, indexTableStart + rowIndex + 1, levelCot_W1))
                                isValidate = 2;
                            if (String.IsNullOrEmpty(ma_du_an))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_D - 1, pathCucThue23, 0);
                                isValidate = 2;
                            }
                            // The tax code is optional and is checked only when entered. For
                            // ordinary preference codes any entered code must pass CheckMaSoThue.
                            // For the special code, length decides: 5 characters use the 5-digit
                            // check, 13 or 14 must pass CheckMaSoThue and share their first 10
                            // characters with the taxpayer's own code, and any other length is
                            // marked with the E_65 message.
                            if (!String.IsNullOrEmpty(ma_so_thue))
                            {
                                if (!String.IsNullOrEmpty(ma_so_thue) && maUuDai != UU_DAI_KHAC_TINH)
                                {
                                    if (!ValidateBase.CheckMaSoThue(ma_so_thue))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_F - 1, pathValidateSai_dinh_dang, 0);
                                        isValidate = 2;
                                    }
                                }
                                else
                                {
                                    if (ma_so_thue.Length == 5)
                                    {
                                        if (!ValidateBase.CheckMaSoThue5So(ma_so_thue))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_F - 1, pathValidStringInRightTwo, 0);
                                            isValidate = 2;
                                        }
                                    }
                                    else if (ma_so_thue.Length == 13 || ma_so_thue.Length == 14)
                                    {
                                        if (!ValidateBase.CheckMaSoThue(ma_so_thue))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_F - 1, pathValidateBatBuocNhap, 0);
                                            isValidate = 2;
                                        }
                                        else if (ma_so_thue.Substring(0, 10) != TTinChung.mst.Substring(0, 10))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_F - 1, pathValidStringMustEqual, 0);
                                            isValidate = 2;
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_F - 1, pathValidStringInRight, 0);
                                        isValidate = 2;
                                    }
                                }

                            }
                            // Start date and expiry date are required. The address-code checks run
                            // only when an expiry date is present, because they follow it in the
                            // same else-if chain.
                            if (String.IsNullOrEmpty(ngay_bat_dau_hoat_dong))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_K - 1, pathCucThue23, 0);
                                isValidate = 2;
                            }
                            if (String.IsNullOrEmpty(ngay_het_han_uu_dai))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_L - 1, pathCucThue23, 0);
                                isValidate = 2;
                            }else if (String.IsNullOrEmpty(ma_dia_chi))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_L - 1, pathValidChonVungMaDiaChi, 0);
                                isValidate = 2;
                            }
                            else
                            {
                                // ma_dia_chi and ma_dia_chi_tren_table read the same AZ cell. A
                                // table flagged as a preferential project needs every row's code
                                // to be exactly "0117"; an unflagged table must not use that code
                                // on any row.
                                if (duAnUuDai)
                                {
                                    if (ma_dia_chi_tren_table != "0117")
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_L - 1, pathValidStringMustTrue, 0);
                                        isValidate = 2;
                                    }
                                }
                                else
                                {
                                    if (ma_dia_chi_tren_table == "0117")
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_L - 1, pathValidStringMustFalse, 0);
                                        isValidate = 2;
                                    }
                                }
                            }
                            // The revenue-area code in column Q is required on every row.
                            if (String.IsNullOrEmpty(ma_vung_doanh_thu))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, indexTableStart + rowIndex, levelCot_Q - 1, pathCucThue23, 0);
                                isValidate = 2;
                            }
                        }
                    }
                }
                // 2 gives pink, 1 yellow and anything else white. This method only ever sets 2, so
                // yellow can come only from the starting value in levelWarning.
                if (isValidate == 2)
                    winFpSpread.TabStrip[idxPL03_3a].BackColor = Color.Pink;
                else
                    if (isValidate == 1)
                    winFpSpread.TabStrip[idxPL03_3a].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_3a].BackColor = Color.White;


                #endregion
            }
            catch (Exception ex)
            {
                // Logs under this method's name and swallows the exception, so the caller
                // continues as if validation had finished.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


        }

        #endregion
    }
}
