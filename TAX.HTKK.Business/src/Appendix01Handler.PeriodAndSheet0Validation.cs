/*
 * Checks a declaration's period against today's date and validates the header cells on the first
 * sheet of a FarPoint spreadsheet, turning bad cells pink. ValidatePeriod_ALL converts the chosen
 * month or quarter into a running count and compares it with the count for today, showing a
 * message dialog when it rejects the period. isValidDuLieuTK runs Validate_0, Validate_1 and
 * Validate_2 in that order against the same spreadsheet and the same levelWarning dictionary.
 * Validate_0 reads its error texts from the last sheet and checks a contract code, a group of
 * three related unit cells, a tax code and eight date cells located through template paths. It
 * then colours the first tab by the worst level found. Both methods log exceptions instead of
 * throwing them.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler
    {
        #region 1. Kiểm tra kỳ kê khai
        /// <summary>
        /// Returns false when the period is later than the current month or quarter, or when the
        /// quarter count falls below the lower bound checked below. Each of these cases shows its
        /// own dialog. Period types other than "M" and "Q" skip every check and return true.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                /* So sánh khi nhập kỳ*/
                int timeConvert = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;
                // Quarter index for today uses (Month - 1) / 3 + 1, so January to March give
                // quarter 1 and December gives 4.
                int timeConvertQuy = (DateTime.Now.Year - 1) * 4 + ((DateTime.Now.Month - 1) / 3 + 1);
                // A Nam value that is not numeric throws here, and the catch returns false without
                // showing any dialog; the same applies to Thang and Quy below.
                int PeriodYear = int.Parse(PeriodInfo.Nam);
                if (PeriodInfo.KieuKy == "M")
                {
                    // Each year adds 12, so the counts stay in calendar order. Month 12 of year Y
                    // gives (Y-1)*12+12 and month 1 of year Y+1 gives Y*12+1, which is exactly one
                    // higher.
                    int PeriodTime = ((PeriodYear - 1) * 12) + int.Parse(PeriodInfo.Thang);

                    // A zero or negative count, such as year 0 with month 0, is rejected silently
                    // with no dialog.
                    if (PeriodTime > 0)
                    {
                        // The comparison is strictly greater than, so the current month itself is
                        // accepted.
                        if (PeriodTime > timeConvert)
                        {
                            frmMessage c2 = new frmMessage("0062", "3", "", "Thông báo");
                            c2.ShowDialog();

                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Quarter 4 of year Y gives (Y-1)*4+4 and quarter 1 of year Y+1 gives Y*4+1.
                    // The step between years is 4, so the order is kept just as in the monthly
                    // count.
                    int periodQuy = ((PeriodYear - 1) * 4) + int.Parse(PeriodInfo.Quy);

                    // The future-period test comes first, so one call shows at most one dialog.
                    if (periodQuy > timeConvertQuy)
                    {
                        frmMessage c2 = new frmMessage("0045", "3", "", "Thông báo");
                        c2.ShowDialog();

                        return false;
                    }
                    // Only quarterly periods are held to this fixed lower bound; the monthly
                    // branch has no floor apart from the check for zero.
                    if (periodQuy < 8059)
                    {
                        frmMessage c2 = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        c2.ShowDialog();

                        return false;
                    }
                }
                /* END So sánh khi nhập kỳ*/
                return true;
            }
            catch (Exception ex)
            {
                // Returning false makes a failed parse or any other fault count as an invalid
                // period for the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        #endregion

        #region Kiểm tra dữ liệu trên form

        /// <summary>
        /// Always returns true when it returns at all, whatever the three validators find.
        /// Validate_0 reports its findings only through cell colours, messages attached to cells
        /// and the colour of the first tab.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            HTKKFile.deleteLogErrorBigData();
            // All three calls share the same levelWarning dictionary, and Validate_0 only reads
            // it.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }
        /// <summary>
        /// Validates the header of sheet 0. Each failure marks the cell pink together with a
        /// message and raises the local level to 2. That level finally decides the colour of the
        /// first tab.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int level = 0;
            // When key 0 is missing, TryGetValue leaves level at 0. This method only ever raises
            // level to 2, so a yellow tab can only come from a 1 supplied by the caller.
            levelWarning.TryGetValue(0, out level);
            FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
            // ArrayCellId returns the column at index 0 and the row at index 1, which is why every
            // Cells access below passes [1] first and then [0].
            int[] cellMaHDId = GeneralFunctions.ArrayCellId("I_186");
            int[] cellMaSoThue = GeneralFunctions.ArrayCellId("E_188");
            int[] cellTenDonVi = GeneralFunctions.ArrayCellId("E_190");
            int colG = HTKKFile.ColumnLettersToIndex("G");
            int colJ = HTKKFile.ColumnLettersToIndex("J");
            int colM = HTKKFile.ColumnLettersToIndex("M");
            int colP = HTKKFile.ColumnLettersToIndex("P");
            int colS = HTKKFile.ColumnLettersToIndex("S");
            int colV = HTKKFile.ColumnLettersToIndex("V");
            int colY = HTKKFile.ColumnLettersToIndex("Y");
            int colE = HTKKFile.ColumnLettersToIndex("E");
            int colAB = HTKKFile.ColumnLettersToIndex("AB");
            int colAE = HTKKFile.ColumnLettersToIndex("AE");
            string pathCt01 = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/tenNNT";
            string pathCt02 = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst";
            string pathCt12 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct12k";

            // These template paths are looked up in StaticCells of the first sheet's template to
            // find where each date cell sits, rather than using fixed coordinates.
            string pathCt12a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct12a_ngaySinh";
            string pathCt12c1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct12c_1_ngayCap";
            string pathCt12d1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12d_1_ngayCap";
            string pathCt12dd1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12dd_1_ngayCap";
            string pathCt12e1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12e_1_ngayCap";
            string pathCt12f1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12f_1_ngayCap";
            string pathCt12i1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12i/ct12i_ngayCap";
            string pathCt22_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT22/ngay";

            // The cell given as "F_40" holds the contract code that is checked only for "D_D"
            // periods.
            int[] cellPath = GeneralFunctions.ArrayCellId("F_40");
            try
            {
                // The message texts come from column E of the last sheet at fixed rows. They are
                // attached to the cells that get marked pink: errorPathCt01 for missing group
                // values, errorPathCt02 for a bad tax code and errorPath for every date.
                string errorPathCt01 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string errorPathCt02 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string errorPathCt12 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string errorPath = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                bool khaiDanSu = Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiDanThue = Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

                // A failed type check only raises the level to 2; no cell is marked here.
                if (!CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo))
                    level = 2;
                // The old mark is cleared before the type test. Otherwise a cell marked in an
                // earlier run would stay pink after the period type changes or the cell is
                // emptied.
                HTKKFile.RemoveValidate(sheet, cellPath[1], cellPath[0]);

                if (PeriodInfo.KieuKy == "D_D")
                {
                    string sMaHD = sheet.Cells[cellPath[1], cellPath[0]].Text.Trim();
                    if (!string.IsNullOrEmpty(sMaHD))
                    {
                        // The column and row are passed one higher than the zero-based indexes
                        // used for Cells.
                        if (!CheckSaiCauTrungMaHD(sheet, TTinChung, cellPath[0] + 1, cellPath[1] + 1))
                        {
                            level = 2;
                        }
                    }
                }
                
                string maHD = sheet.Cells[cellMaHDId[1], cellMaHDId[0]].Text.Trim();
                string maSoThue = sheet.Cells[cellMaSoThue[1], cellMaSoThue[0]].Text.Trim();
                string tenDonVi = sheet.Cells[cellTenDonVi[1], cellTenDonVi[0]].Text.Trim();
                // All three group cells are cleared first, so only the checks below decide their
                // final marking.
                HTKKFile.RemoveValidate(sheet, cellMaHDId[1], cellMaHDId[0]);
                HTKKFile.RemoveValidate(sheet, cellMaSoThue[1], cellMaSoThue[0]);
                HTKKFile.RemoveValidate(sheet, cellTenDonVi[1], cellTenDonVi[0]);
                // The three cells are filled all together or not at all. If every cell is empty,
                // nothing is marked. If, for example, only the tax code is filled, both the code
                // cell and the name cell turn pink.
                if (!string.IsNullOrEmpty(maHD)
                    || !string.IsNullOrEmpty(maSoThue)
                    || !string.IsNullOrEmpty(tenDonVi))
                {
                    // Locked cells are never marked, because the user cannot edit them.
                    if (string.IsNullOrEmpty(maHD) && !sheet.Cells[cellMaHDId[1], cellMaHDId[0]].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cellMaHDId[1], cellMaHDId[0], errorPathCt01);
                        level = 2;
                    }
                    if (string.IsNullOrEmpty(maSoThue) && !sheet.Cells[cellMaSoThue[1], cellMaSoThue[0]].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cellMaSoThue[1], cellMaSoThue[0], errorPathCt01);
                        level = 2;
                    }
                    if (string.IsNullOrEmpty(tenDonVi) && !sheet.Cells[cellTenDonVi[1], cellTenDonVi[0]].Locked)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cellTenDonVi[1], cellTenDonVi[0], errorPathCt01);
                        level = 2;
                    }
                }
                // A non-empty tax code escaped the rule above, so this format check is the only
                // one that can mark it. It uses the second message text.
                if (!string.IsNullOrEmpty(maSoThue)
                    && !ValidateBase.CheckMaSoThue(maSoThue)
                    && !sheet.Cells[cellMaSoThue[1], cellMaSoThue[0]].Locked)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, cellMaSoThue[1], cellMaSoThue[0], errorPathCt02);
                    level = 2;
                }

                // List.Find returns null when no template cell has this path. Reading CellTemplate
                // then throws, and the catch logs it. The remaining date checks and the tab
                // colouring are then skipped.
                HTKKCMCCellInfo TKhaiCt12a = ToKhaiInfo.SheetInfos[0]
                    .StaticCells.Find(x => x.Path == pathCt12a);

                // One is subtracted from the template's row and column indexes to address the
                // zero-based Cells indexer, the same as for every date cell below.
                string ct12aNgaysinh = sheet.Cells[TKhaiCt12a.CellTemplate.RowIndex - 1,
                    TKhaiCt12a.CellTemplate.ColIndex - 1].Text.Trim();
                // An empty cell is neither marked nor cleared here, so it keeps whatever
                // validation state it already had.
                if (!string.IsNullOrEmpty(ct12aNgaysinh))
                {
                    // Dates must be typed exactly as dd/MM/yyyy; any other text marks the cell as
                    // an error and the later dates are still checked.
                    System.DateTime datevalue;
                    bool parsed = System.DateTime.TryParseExact(ct12aNgaysinh,
                   "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out datevalue);
                    // The parsed date has no time and is compared with the current local time, so
                    // only a day after today counts as in the future; today itself passes.
                    System.DateTime dt1 = System.DateTime.Now;
                    if (!parsed || System.DateTime.Compare(datevalue, dt1) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, TKhaiCt12a.CellTemplate.RowIndex - 1,
                            TKhaiCt12a.CellTemplate.ColIndex - 1, errorPath);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, TKhaiCt12a.CellTemplate.RowIndex - 1,
                            TKhaiCt12a.CellTemplate.ColIndex - 1);
                }

                // The same parse-and-compare rule is applied to the issue date under
                // CNKDChuaDangKyThue. Each date block is independent, so one pass can mark several
                // dates.
                HTKKCMCCellInfo TKhaict12c1 = ToKhaiInfo.SheetInfos[0]
                    .StaticCells.Find(x => x.Path == pathCt12c1);

                string ct12c1Ngaycap = sheet.Cells[TKhaict12c1.CellTemplate.RowIndex - 1,
                    TKhaict12c1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ct12c1Ngaycap))
                {
                    System.DateTime datevalue;
                    bool parsed = System.DateTime.TryParseExact(ct12c1Ngaycap,
                   "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out datevalue);
                    System.DateTime dt1 = System.DateTime.Now;
                    if (!parsed || System.DateTime.Compare(datevalue, dt1) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, TKhaict12c1.CellTemplate.RowIndex - 1,
                            TKhaict12c1.CellTemplate.ColIndex - 1, errorPath);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, TKhaict12c1.CellTemplate.RowIndex - 1,
                            TKhaict12c1.CellTemplate.ColIndex - 1);
                }

                // This block and the next three check the issue dates under CNKDKhongCoCMND_CCCD
                // one by one. Each of them uses the same errorPath message.
                HTKKCMCCellInfo TKhaict12d1 = ToKhaiInfo.SheetInfos[0]
                    .StaticCells.Find(x => x.Path == pathCt12d1);

                string ct12d1Ngaycap = sheet.Cells[TKhaict12d1.CellTemplate.RowIndex - 1,
                    TKhaict12d1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ct12d1Ngaycap))
                {
                    System.DateTime datevalue;
                    bool parsed = System.DateTime.TryParseExact(ct12d1Ngaycap,
                   "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out datevalue);
                    System.DateTime dt1 = System.DateTime.Now;
                    if (!parsed || System.DateTime.Compare(datevalue, dt1) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, TKhaict12d1.CellTemplate.RowIndex - 1,
                            TKhaict12d1.CellTemplate.ColIndex - 1, errorPath);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, TKhaict12d1.CellTemplate.RowIndex - 1,
                            TKhaict12d1.CellTemplate.ColIndex - 1);
                }

                HTKKCMCCellInfo TKhaict12dd1 = ToKhaiInfo.SheetInfos[0]
                    .StaticCells.Find(x => x.Path == pathCt12dd1);

                string ct12dd1Ngaycap = sheet.Cells[TKhaict12dd1.CellTemplate.RowIndex - 1,
                    TKhaict12dd1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ct12dd1Ngaycap))
                {
                    System.DateTime datevalue;
                    bool parsed = System.DateTime.TryParseExact(ct12dd1Ngaycap,
                   "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out datevalue);
                    System.DateTime dt1 = System.DateTime.Now;
                    if (!parsed || System.DateTime.Compare(datevalue, dt1) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, TKhaict12dd1.CellTemplate.RowIndex - 1,
                            TKhaict12dd1.CellTemplate.ColIndex - 1, errorPath);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, TKhaict12dd1.CellTemplate.RowIndex - 1,
                            TKhaict12dd1.CellTemplate.ColIndex - 1);
                }

                HTKKCMCCellInfo TKhaict12e1 = ToKhaiInfo.SheetInfos[0]
                    .StaticCells.Find(x => x.Path == pathCt12e1);

                string ct12e1Ngaycap = sheet.Cells[TKhaict12e1.CellTemplate.RowIndex - 1,
                    TKhaict12e1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ct12e1Ngaycap))
                {
                    System.DateTime datevalue;
                    bool parsed = System.DateTime.TryParseExact(ct12e1Ngaycap,
                   "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out datevalue);
                    System.DateTime dt1 = System.DateTime.Now;
                    if (!parsed || System.DateTime.Compare(datevalue, dt1) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, TKhaict12e1.CellTemplate.RowIndex - 1,
                            TKhaict12e1.CellTemplate.ColIndex - 1, errorPath);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, TKhaict12e1.CellTemplate.RowIndex - 1,
                            TKhaict12e1.CellTemplate.ColIndex - 1);
                }

                HTKKCMCCellInfo TKhaict12f1 = ToKhaiInfo.SheetInfos[0]
                    .StaticCells.Find(x => x.Path == pathCt12f1);

                string ct12f1Ngaycap = sheet.Cells[TKhaict12f1.CellTemplate.RowIndex - 1,
                    TKhaict12f1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ct12f1Ngaycap))
                {
                    System.DateTime datevalue;
                    bool parsed = System.DateTime.TryParseExact(ct12f1Ngaycap,
                   "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out datevalue);
                    System.DateTime dt1 = System.DateTime.Now;
                    if (!parsed || System.DateTime.Compare(datevalue, dt1) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, TKhaict12f1.CellTemplate.RowIndex - 1,
                            TKhaict12f1.CellTemplate.ColIndex - 1, errorPath);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, TKhaict12f1.CellTemplate.RowIndex - 1,
                            TKhaict12f1.CellTemplate.ColIndex - 1);
                }

                // The issue date under CT12i follows the same dd/MM/yyyy and not-after-today rule.
                HTKKCMCCellInfo TKhaict12i1Ngaycap = ToKhaiInfo.SheetInfos[0]
                    .StaticCells.Find(x => x.Path == pathCt12i1);

                string ct122i1Ngaycap = sheet.Cells[TKhaict12i1Ngaycap.CellTemplate.RowIndex - 1,
                    TKhaict12i1Ngaycap.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ct122i1Ngaycap))
                {
                    System.DateTime datevalue;
                    bool parsed = System.DateTime.TryParseExact(ct122i1Ngaycap,
                   "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out datevalue);
                    System.DateTime dt1 = System.DateTime.Now;
                    if (!parsed || System.DateTime.Compare(datevalue, dt1) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, TKhaict12i1Ngaycap.CellTemplate.RowIndex - 1,
                            TKhaict12i1Ngaycap.CellTemplate.ColIndex - 1, errorPath);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, TKhaict12i1Ngaycap.CellTemplate.RowIndex - 1,
                            TKhaict12i1Ngaycap.CellTemplate.ColIndex - 1);
                }

                // The date under CT22 is the last one checked. If any of the eight lookups failed,
                // the code never reaches the tab colouring.
                HTKKCMCCellInfo TKhaiCt22_1Ngay = ToKhaiInfo.SheetInfos[0]
                    .StaticCells.Find(x => x.Path == pathCt22_1);

                string ct22_1_ngay = sheet.Cells[TKhaiCt22_1Ngay.CellTemplate.RowIndex - 1,
                    TKhaiCt22_1Ngay.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ct22_1_ngay))
                {
                    System.DateTime datevalue;
                    bool parsed = System.DateTime.TryParseExact(ct22_1_ngay,
                   "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out datevalue);
                    System.DateTime dt1 = System.DateTime.Now;
                    if (!parsed || System.DateTime.Compare(datevalue, dt1) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, TKhaiCt22_1Ngay.CellTemplate.RowIndex - 1,
                            TKhaiCt22_1Ngay.CellTemplate.ColIndex - 1, errorPath);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, TKhaiCt22_1Ngay.CellTemplate.RowIndex - 1,
                            TKhaiCt22_1Ngay.CellTemplate.ColIndex - 1);
                }
                // Level 2 gives a pink tab, a level of 1 taken over from the caller gives yellow,
                // and anything else gives white. The tab at index 0 belongs to the sheet validated
                // here.
                if (level == 2)
                    sheet.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sheet.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sheet.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and then swallowed. Cells
                // marked before the failure stay marked, and the tab keeps its previous colour.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
