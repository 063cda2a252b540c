/*
 * Drives the first sheet of a FarPoint Spread tax form: it fills defaults when the form is bound,
 * rewrites result formulas when inputs or the currency change, keeps two checkboxes exclusive on
 * click, and validates the sheet before the data is accepted. Every cell is found by a column_row
 * string that GeneralFunctions.ArrayCellId turns into an Int32 array, with element 1 used as the
 * row and element 0 as the column in sheet.Cells. AutoBindData_0 and CellChange_0 both end by
 * calling GeneralFunctions.SaveAllCellTypeOfSheet, so the stored sheet info follows the grid.
 * isValidDuLieuTK runs ValidateSheet first, which colours tab 0, and then reads the tab colours to
 * decide validity.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state beyond the address strings below; each property parses its address again on
    /// every read, so editing one string field moves every use of that cell.
    /// </summary>
    public class TaxFormSheetHandler2
    {
        /// <summary>
        /// Address text in column_row form; the property below parses it into indexes used as
        /// sheet.Cells[array[1], array[0]], that is row then column.
        /// </summary>
        string cellId_O30 = "O_30";
        private Int32[] CellId_O30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O30); }
        }

        string cellId_P30 = "P_30";
        private Int32[] CellId_P30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_P30); }
        }

        string cellId_Q30 = "Q_30";
        private Int32[] CellId_Q30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_Q30); }
        }

        /// <summary>
        /// Receives a fixed code text in AutoBindData_0, chosen by which of the O30, P30 and Q30
        /// checkboxes that method ticks.
        /// </summary>
        private Int32[] CellId_X30
        {
            get { return GeneralFunctions.ArrayCellId("X_30"); }
        }
        private Int32[] CellId_AF2
        {
            get { return GeneralFunctions.ArrayCellId("AF_2"); } // MST đơn vị + người chuyển
        }

        /// <summary>
        /// First of the two filing-method checkboxes on row 57. ButtonClick_0 unticks its partner
        /// when either one is ticked, and ValidateSheet requires exactly one of them when the
        /// agency tax code is filled.
        /// </summary>
        string cellId_ct20_donvi = "S_57";
        private Int32[] CellId_ct20_donvi
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); }
        }

        string cellId_ct20_daily = "AC_57";
        private Int32[] CellId_ct20_daily
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); }
        }

        /// <summary>
        /// Result cells in column AV whose formulas CellChange_0 rewrites; rows 75, 77, 78, 80, 81,
        /// 82, 85 and 86 are also the rows ValidateSheet compares against column BG.
        /// </summary>
        private Int32[] CellId_ct36
        {
            get { return GeneralFunctions.ArrayCellId("AV_75"); }
        }
        private Int32[] CellId_ct38
        {
            get { return GeneralFunctions.ArrayCellId("AV_77"); }
        }
        private Int32[] CellId_ct39
        {
            get { return GeneralFunctions.ArrayCellId("AV_78"); }
        }
        private Int32[] CellId_ct41
        {
            get { return GeneralFunctions.ArrayCellId("AV_80"); }
        }
        private Int32[] CellId_ct42
        {
            get { return GeneralFunctions.ArrayCellId("AV_81"); }
        }
        private Int32[] CellId_ct43
        {
            get { return GeneralFunctions.ArrayCellId("AV_82"); }
        }
        private Int32[] CellId_ct46
        {
            get { return GeneralFunctions.ArrayCellId("AV_85"); }
        }
        private Int32[] CellId_ct47
        {
            get { return GeneralFunctions.ArrayCellId("AV_86"); }
        }

        /// <summary>
        /// Currency name cell, locked after binding; a change event reported at this address
        /// triggers the full formula rewrite in CellChange_0.
        /// </summary>
        private Int32[] CellId_LoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("O_61"); }
        }

        /// <summary>
        /// Currency code cell in column BG; its text picks the VND or non-VND branch for formulas,
        /// cell formats and the tolerance check.
        /// </summary>
        private Int32[] CellId_MaLoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("BG_61"); }
        }

        /// <summary>
        /// E13, E19, E25, E32 and E33 are only read through HTKKFile.GetMessage in ValidateSheet,
        /// to get the error texts attached to pink cells.
        /// </summary>
        string cellId_E13 = "E_13";
        private Int32[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E13); }
        }
        string cellId_E19 = "E_19";
        private Int32[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E19); }
        }
        string cellId_E25 = "E_25";
        private Int32[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E25); }
        }
        private Int32[] CellId_E32
        {
            get { return GeneralFunctions.ArrayCellId("E_32"); }
        }
        private Int32[] CellId_E33
        {
            get { return GeneralFunctions.ArrayCellId("E_33"); }
        }

        /// <summary>
        /// Fills defaults after the form is loaded; sheet 0 and SheetInfos[0] must exist, and
        /// PeriodInfo and TTinChung must not be null, since their members are read without checks.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Works on the first sheet and the first sheet info no matter which tab is active.
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Loại tờ khai
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    // Each known value ticks one checkbox and writes its code into X30; any other
                    // value leaves the checkboxes and X30 as they are, and no branch unticks a box
                    // set earlier.
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sheet.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheet.Cells[CellId_X30[1], CellId_X30[0]].Text = "3754";
                            break;
                        case "3":
                            sheet.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheet.Cells[CellId_X30[1], CellId_X30[0]].Text = "3953";
                            break;
                        case "2":
                            sheet.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sheet.Cells[CellId_X30[1], CellId_X30[0]].Text = "3803";
                            break;
                    }
                }

                // Catch tình huống mã số thuế đại lý thuế không hợp lệ
                if (String.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // When the agency tax code is missing, both filing-method checkboxes
                    // are cleared. ValidateSheet only checks their exclusivity when an agency tax
                    // code exists, so this clearing does not mark an error.
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    // Cách ghi nhận
                    if (!sheetInfo.IsReadDataFile) //Kiểm tra file dữ liệu, nếu đã thay đổi thì không gán lại giá trị
                    {
                        // Only the agency checkbox is ticked by default; the unit checkbox keeps
                        // whatever value the sheet already had.
                        sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                    }
                }

                // Loại tiền
                // 1. Mã loại tiền
                sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                // 2. Tên loại tiền
                sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                // Update KieuCach
                String lstId = "AV_69###AV_70###AV_71###AV_72###AV_73###AV_74###AV_75###AV_77###AV_78###AV_80###AV_81###AV_82###AV_85###AV_86";
                // The code is read back from the cell just written, so changFormatCell gets the
                // text as the sheet holds it.
                String maLoaiTienNgoaiTeDaChon = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Applies the number format for that currency to the fourteen AV cells listed,
                // separated by ###: the inputs on rows 69 to 74 plus the eight result rows.
                GeneralFunctions.changFormatCell(sheet, lstId, maLoaiTienNgoaiTeDaChon);
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // Repeats the lock already set above, so type B ends in the same lock state as
                    // the other types.
                    sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                #region Sau khi xử lý xong, thì lưu lại thông tin hiển thị trên lưới
                // Must run last, so the saved cell types include the values, formats and locks set
                // above.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
                #endregion
            }
            catch (Exception e)
            {
                // Logs the exception under the method name and rethrows it, so the caller still
                // receives the failure; every public method here does the same.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Handles a cell edit on sheet 0. iRow and iCol are compared with address values plus one,
        /// so they are one higher than the indexes used by sheet.Cells. Example: a change at AV row
        /// 70 falls in every row range below, so all eight result formulas are rewritten, not only
        /// result 36.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idTab = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Edits on any other tab skip the formula work but still reach the save step at
                // the end.
                if (idTab == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];

                    // công thức chỉ tiêu 36 VND
                    String cttieu_36 = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                    // công thức chỉ tiêu 38 VND
                    String cttieu_38 = "ROUND(AV75*AV76/100,2)";
                    // công thức chỉ tiêu 39 VND
                    String cttieu_39 = "IF(AV75-AV77>0,AV75-AV77,0)";
                    // công thức chỉ tiêu 41 VND
                    String cttieu_41 = "ROUND(AV78*AV79/100,2)";
                    // công thức chỉ tiêu 42 VND
                    String cttieu_42 = "ROUND(AV80*1.5/100,2)";
                    // công thức chỉ tiêu 43 VND
                    String cttieu_43 = "IF(AV80-AV81>0,AV80-AV81,0)";
                    // công thức chỉ tiêu 46 VND
                    String cttieu_46 = "ROUND(AV82*AV83/100,2)";
                    // công thức chỉ tiêu 47 VND
                    String cttieu_47 = "ROUND(AV82*AV84/100,2)";

                    // Xét sự kiện Tiền
                    if ((CellId_LoaiTien[1] + 1 == iRow) && (CellId_LoaiTien[0] + 1 == iCol))
                    {
                        // The defaults declared above round results to 2 decimals; any currency
                        // code other than VND keeps them.
                        String lstId = "AV_69###AV_70###AV_71###AV_72###AV_73###AV_74###AV_75###AV_77###AV_78###AV_80###AV_81###AV_82###AV_85###AV_86";
                        String maLoaiTienNgoaiTeDaChon = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        // A currency change rewrites all eight result formulas. For VND they
                        // round to 0 decimals, as the per-cell branches do.
                        GeneralFunctions.changFormatCell(sheet, lstId, maLoaiTienNgoaiTeDaChon);
                        // Nếu Tiền là VND thì Update lại công thức VND
                        if (maLoaiTienNgoaiTeDaChon == "VND")
                        {
                            // công thức chỉ tiêu 36 VND
                            cttieu_36 = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                            // công thức chỉ tiêu 38 VND
                            cttieu_38 = "ROUND(AV75*AV76/100,0)";
                            // công thức chỉ tiêu 39 VND
                            cttieu_39 = "IF(AV75-AV77>0,AV75-AV77,0)";
                            // công thức chỉ tiêu 41 VND
                            cttieu_41 = "ROUND(AV78*AV79/100,0)";
                            // công thức chỉ tiêu 42 VND
                            cttieu_42 = "ROUND(AV80*1.5/100,0)";
                            // công thức chỉ tiêu 43 VND
                            cttieu_43 = "IF(AV80-AV81>0,AV80-AV81,0)";
                            // công thức chỉ tiêu 46 VND
                            cttieu_46 = "ROUND(AV82*AV83/100,0)";
                            // công thức chỉ tiêu 47 VND
                            cttieu_47 = "ROUND(AV82*AV84/100,0)";
                        }

                        // Writing all eight formulas replaces whatever the result cells held, so a
                        // currency switch puts every result on the new rounding at once.
                        sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = cttieu_36;
                        sheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = cttieu_38;
                        sheet.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = cttieu_39;
                        sheet.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = cttieu_41;
                        sheet.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = cttieu_42;
                        sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = cttieu_43;
                        sheet.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = cttieu_46;
                        sheet.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = cttieu_47;
                    }
                    // Xét sự kiện ô tiêu thức 36 cột giá trị ghi số
                    if ((iRow >= 69 && iRow <= 74) && (CellId_ct36[0] + 1 == iCol))
                    {
                        // Each per-result branch reads the currency code again. Result 36 has the
                        // same formula text for every currency, so its VND reassignment leaves the
                        // text unchanged.
                        String maLoaiTienNgoaiTeDaChon = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTienNgoaiTeDaChon == "VND")
                        {
                            // công thức chỉ tiêu 36 VND
                            cttieu_36 = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                        }
                        sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = cttieu_36;
                    }
                    // Xét sự kiện ô tiêu thức 38 cột giá trị ghi số
                    if ((iRow >= 69 && iRow <= 76) && (CellId_ct38[0] + 1 == iCol))
                    {
                        // Rows 69 to 76 trigger this, wider than the inputs AV75 and AV76, because
                        // AV75 is result 36 computed from rows 69 to 74. Example: AV75 = 12346 and
                        // AV76 = 10 give 1234.6 at 2 decimals and 1235 for VND.
                        String maLoaiTienNgoaiTeDaChon = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTienNgoaiTeDaChon == "VND")
                        {
                            // công thức chỉ tiêu 38 VND
                            cttieu_38 = "ROUND(AV75*AV76/100,0)";
                        }
                        sheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = cttieu_38;
                    }
                    // Xét sự kiện ô tiêu thức 39 cột giá trị ghi số
                    if ((iRow >= 69 && iRow <= 77) && (CellId_ct39[0] + 1 == iCol))
                    {
                        // Result 39 subtracts AV77, which is result 38, from AV75 and floors at
                        // zero; e.g. 1000 minus 1200 gives 0.
                        String maLoaiTienNgoaiTeDaChon = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTienNgoaiTeDaChon == "VND")
                        {
                            // công thức chỉ tiêu 39 VND
                            cttieu_39 = "IF(AV75-AV77>0,AV75-AV77,0)";
                        }
                        sheet.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = cttieu_39;
                    }
                    // Xét sự kiện ô tiêu thức 41 cột giá trị ghi số
                    if ((iRow >= 69 && iRow <= 79) && (CellId_ct41[0] + 1 == iCol))
                    {
                        // Row 79 is the rate input for result 41, which multiplies it by AV78, the
                        // cell holding result 39.
                        String maLoaiTienNgoaiTeDaChon = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTienNgoaiTeDaChon == "VND")
                        {
                            // công thức chỉ tiêu 41 VND
                            cttieu_41 = "ROUND(AV78*AV79/100,0)";
                        }
                        sheet.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = cttieu_41;
                    }
                    // Xét sự kiện ô tiêu thức 42 cột giá trị ghi số
                    if ((iRow >= 69 && iRow <= 80) && (CellId_ct42[0] + 1 == iCol))
                    {
                        // Result 42 uses a fixed rate of 1.5 per cent of AV80; e.g. AV80 = 2000
                        // gives 30 under either rounding.
                        String maLoaiTienNgoaiTeDaChon = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTienNgoaiTeDaChon == "VND")
                        {
                            // công thức chỉ tiêu 42 VND
                            cttieu_42 = "ROUND(AV80*1.5/100,0)";
                        }
                        sheet.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = cttieu_42;
                    }
                    // Xét sự kiện ô tiêu thức 43 cột giá trị ghi số
                    if ((iRow >= 69 && iRow <= 81) && (CellId_ct43[0] + 1 == iCol))
                    {
                        // Result 43 is AV80 minus result 42 in AV81, floored at zero, and has the
                        // same text for every currency.
                        String maLoaiTienNgoaiTeDaChon = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTienNgoaiTeDaChon == "VND")
                        {
                            // công thức chỉ tiêu 43 VND
                            cttieu_43 = "IF(AV80-AV81>0,AV80-AV81,0)";
                        }
                        sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = cttieu_43;
                    }
                    // Xét sự kiện ô tiêu thức 46 cột giá trị ghi số
                    if ((iRow >= 69 && iRow <= 83) && (CellId_ct46[0] + 1 == iCol))
                    {
                        // Result 46 reads AV82, which holds result 43, and the rate in AV83.
                        String maLoaiTienNgoaiTeDaChon = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTienNgoaiTeDaChon == "VND")
                        {
                            // công thức chỉ tiêu 46 VND
                            cttieu_46 = "ROUND(AV82*AV83/100,0)";
                        }
                        sheet.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = cttieu_46;
                    }
                    // Xét sự kiện ô tiêu thức 47 cột giá trị ghi số
                    if (((iRow >= 69 && iRow <= 82) || iRow == 84) && (CellId_ct47[0] + 1 == iCol))
                    {
                        // Result 47 shares AV82 with result 46 but takes its rate from AV84, so
                        // row 83 is left out of its trigger rows and row 84 is added.
                        String maLoaiTienNgoaiTeDaChon = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTienNgoaiTeDaChon == "VND")
                        {
                            // công thức chỉ tiêu 47 VND
                            cttieu_47 = "ROUND(AV82*AV84/100,0)";
                        }
                        sheet.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = cttieu_47;
                    }
                }

                #region Sau khi xử lý xong, thì lưu lại thông tin hiển thị trên lưới
                // Runs after every edit, handled or skipped, so the stored cell types follow the
                // formulas just written.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
                #endregion
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Handles a checkbox click on sheet 0. idxRow and idxCol are compared directly with the
        /// address values, unlike the one-higher coordinates in CellChange_0.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        // Only a ticked value clears the other box. Unticking leaves both boxes
                        // unticked, which ValidateSheet then reports when an agency tax code
                        // exists.
                        bool chkDaiLyThue = Convert.ToBoolean(sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (chkDaiLyThue) sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    else if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool chkDaiLyThue = Convert.ToBoolean(sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (chkDaiLyThue) sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Returns false when tab 0 or tab 1 is pink right after validation, so TabStrip must have
        /// at least two tabs. levelWarning maps tab indexes to levels and is applied only on the
        /// true path, after that check.
        /// </summary>
        public Boolean isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sự kiện Validate của sheet
                if (ToKhaiInfo.SheetInfos[0] != null) ValidateSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // Nếu 1 trong 2 TAB chính, phụ lục có màu hồng thì dữ liệu không hợp lệ
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                int indx;
                int level;
                // Colours set in this loop do not change this call's result, since the pink check
                // has already passed. They only show on the tabs and in later reads of the
                // colours.
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    indx = entry.Key;
                    level = entry.Value;
                    // Level 2 forces pink. Level 1 turns a tab yellow only when it is currently
                    // white; a pink or yellow tab keeps its colour. Any other level resets the tab
                    // to white.
                    if (level == 2 && winFpSpread.TabStrip[indx].BackColor != Color.Pink) winFpSpread.TabStrip[indx].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[indx].BackColor == Color.White) winFpSpread.TabStrip[indx].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2) winFpSpread.TabStrip[indx].BackColor = Color.White;
                }
                return true;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Rechecks sheet 0 from scratch. Each check clears its cells' marks before testing, marks
        /// failures pink with a message from the E column cells and raises level to 2; tab 0 is
        /// then coloured from the final level.
        /// </summary>
        public void ValidateSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int level = 0;
                // [STEP1] Lưu trữ thông tin danh mục sử dụng trong form
                String mess_col1 = HTKKFile.GetMessage(sheet, CellId_E19);
                String mess_col2 = HTKKFile.GetMessage(sheet, CellId_E25);
                String mess_col9113 = HTKKFile.GetMessage(sheet, CellId_E32);
                String mess_col9122 = HTKKFile.GetMessage(sheet, CellId_E33);
                String mess_MST = HTKKFile.GetMessage(sheet, CellId_E13);

                // [STEP2] Lưu lại các lỗi tại lưới / Sheet

                // Kiểm tra cách ghi nhận và đơn vị được HĐLĐ đồng thời thì show lên thông báo rằng phải chọn 1 thôi
                Boolean isChonDAILYTHUE = Convert.ToBoolean(sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                // Both boxes ticked marks both with the E25 message, neither ticked marks both
                // with the E19 message, and exactly one ticked clears their marks.
                Boolean isChonDONVI = Convert.ToBoolean(sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isChonDAILYTHUE && isChonDONVI)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], mess_col2, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], mess_col2, 0);
                        level = 2;
                    }
                    else if (!isChonDAILYTHUE && !isChonDONVI)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], mess_col1, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], mess_col1, 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        HTKKFile.RemoveValidate(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                    HTKKFile.RemoveValidate(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                }

                // Kiểm tra việc điền thông tin người nộp thuế không chính chủ
                Int32[] CellIdMST = GeneralFunctions.ArrayCellId("V_49"); // chỉ tiêu [49]
                String MSTNguoiChuyen = sheet.Cells[CellIdMST[1], CellIdMST[0]].Text;
                // The mark is cleared first, so a corrected or emptied tax code in V49 loses its
                // old pink. An empty cell is accepted; only a non-empty value goes to
                // ValidateBase.CheckMaSoThue.
                HTKKFile.RemoveValidate(sheet, CellIdMST[1], CellIdMST[0], false);
                if (!String.IsNullOrEmpty(MSTNguoiChuyen))
                {
                    if (!ValidateBase.CheckMaSoThue(MSTNguoiChuyen))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellIdMST[1], CellIdMST[0], mess_MST, 0);
                        level = 2;
                    }
                }

                // Kiểm tra MST đơn vị + người chuyển phải khác rỗng
                String mstDonVi = sheet.Cells[CellId_AF2[1], CellId_AF2[0]].Text;
                // AF2 is required; empty text marks it with the E19 message, the same one used for
                // the blank required cells below.
                HTKKFile.RemoveValidate(sheet, CellId_AF2[1], CellId_AF2[0], false);
                if (String.IsNullOrEmpty(mstDonVi))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_AF2[1], CellId_AF2[0], mess_col1, 0);
                    level = 2;
                }

                // Kiểm tra chênh lệch theo tiền
                String maLoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // These rows match the eight result cells; each AV value is compared with the BG
                // value on the same row.
                Int32[] CellIdChuyenDoi = { 75, 77, 78, 80, 81, 82, 85, 86 };
                for (int i = 0; i < CellIdChuyenDoi.Length; i++)
                {
                    Int32[] CellIdTienGiaoDich = GeneralFunctions.ArrayCellId("AV_" + CellIdChuyenDoi[i]);
                    Int32[] CellIdTienQuyDoi = GeneralFunctions.ArrayCellId("BG_" + CellIdChuyenDoi[i]);
                    var SoTienGiaoDich = ConvertHelpers.ConvertToDouble(sheet.Cells[CellIdTienQuyDoi[1], CellIdTienQuyDoi[0]].Value);
                    var SoTienQuyDoi = ConvertHelpers.ConvertToDouble(sheet.Cells[CellIdTienGiaoDich[1], CellIdTienGiaoDich[0]].Value);
                    double ChenhLech = 0;
                    // Clears only the background of the AV cell before retesting, while the other
                    // checks in this method use RemoveValidate.
                    HTKKFile.RemoveValidateBackGround(sheet, CellIdTienGiaoDich[1], CellIdTienGiaoDich[0]);
                    if (maLoaiTien != "VND")
                    {
                        // The tolerance is 0.1 per cent of the BG value, capped at 5 for a foreign
                        // currency; e.g. BG = 3000 gives 3, and BG = 10000 gives 10, capped to 5.
                        ChenhLech = ((Math.Abs(SoTienGiaoDich) * 0.001) < 5) ? Math.Abs(SoTienGiaoDich) * 0.001 : 5;
                    }
                    else
                    {
                        // For VND the cap is 100000; e.g. BG = 50,000,000 gives 50,000, and BG =
                        // 200,000,000 gives 200,000, capped to 100,000.
                        ChenhLech = ((Math.Abs(SoTienGiaoDich) * 0.001) < 100000) ? Math.Abs(SoTienGiaoDich) * 0.001 : 100000;
                    }

                    // Absolute values are compared, so sign is ignored. Example: a foreign
                    // currency with BG = 10000 and tolerance 5 accepts AV from 9995 to 10005 and
                    // marks 10006 pink.
                    if (Math.Abs(SoTienQuyDoi) > Math.Abs(SoTienGiaoDich) + ChenhLech || Math.Abs(SoTienQuyDoi) < Math.Abs(SoTienGiaoDich) - ChenhLech)
                    {
                        if (maLoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellIdTienGiaoDich[1], CellIdTienGiaoDich[0], mess_col9113, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellIdTienGiaoDich[1], CellIdTienGiaoDich[0], mess_col9122, 0);
                        }
                        level = 2;
                    }
                }
                // Kiểm tra đã nhập đủ 4 ô bắt buộc nhập chưa
                Int32[] CellIdBatBuocNhap = { 65, 66, 67, 68 }; // dòng từ [65] đến [68]
                for (int i = 0; i < CellIdBatBuocNhap.Length; i++)
                {
                    // Column AN on rows 65 to 68 must not be empty; any blank cell is marked with
                    // the E19 message.
                    Int32[] CellIdBatBuoc = GeneralFunctions.ArrayCellId("AN_" + CellIdBatBuocNhap[i]);
                    HTKKFile.RemoveValidate(sheet, CellIdBatBuoc[1], CellIdBatBuoc[0], false);
                    String strDetect = sheet.Cells[CellIdBatBuoc[1], CellIdBatBuoc[0]].Text;
                    if (String.IsNullOrEmpty(strDetect))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellIdBatBuoc[1], CellIdBatBuoc[0], mess_col1, 0);
                        level = 2;
                    }
                }
                // [STEP3] Đổ màu lỗi nếu tìm thấy ở sheet
                if (level == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
                throw e;
            }
        }
    }
}
