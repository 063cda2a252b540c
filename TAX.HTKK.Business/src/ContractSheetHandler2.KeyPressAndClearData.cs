/*
 * Handles the F6 key and data clearing on appendix sheets 1 and 2 of a spreadsheet form, and
 * rebuilds summary cells on sheet 0 from those appendix rows. Both F6 handlers group appendix rows
 * by the code in column B with LayCacHangCungHopDong. They compare the first row of each group
 * with a row next to the clicked one, and on a match they hand that first row to CellChange_1 or
 * CellChange_2 so the contract is recalculated. The clear methods blank the contract-code cell on
 * sheet 0, then recompute the ct23 and ct24 totals, or the appendix 01-3 and 01-4 presence flags,
 * from the current sheets. Row and column numbers are kept 1-based and lowered by one at every
 * Cells access, and the class fields _iRowClick, _TTinChung, _PeriodInfo, _nhapTuExcel and
 * _ToKhaiInfo carry state in from the rest of the class.
 */
#region

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

#endregion

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Business kiểm tra TK HTKKTTS01/TT40_QTTLNCKT
    /// </summary>
    public partial class ContractSheetHandler2
    {
        #region Sheet cơ sở - Dự án đầu tư

        /// <summary>
        /// Handles F6 on the sheet at index 1. For each contract group on that sheet, it compares
        /// the group's first row with the row above the clicked row. When they match, it reruns
        /// CellChange_1 on that first row so its data spreads down the contract's rows.
        /// It returns false only when an exception was logged.
        /// </summary>
        public bool KeyPressF6_Pl01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            try
            {
                // Sheet index 1 and SheetInfos[1] have to describe the same appendix, because rows
                // found through the sheet info are read back through this view.
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetBase = ToKhaiInfo.SheetInfos[1];
                // Every column number below is used minus one in a Cells access, and so is every
                // row number, so both are 1-based here. Column B holds the contract code that
                // groups the rows.
                int colMaHD = HTKKFile.ColumnLettersToIndex("B");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("D");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("E");
                int colNamTinhThue = HTKKFile.ColumnLettersToIndex("F");
                int colDoanhThu_1 = HTKKFile.ColumnLettersToIndex("G");
                int colDoanhThu_2 = HTKKFile.ColumnLettersToIndex("J");
                int colDoanhThu_3 = HTKKFile.ColumnLettersToIndex("K");
                int colDoanhThu_4 = HTKKFile.ColumnLettersToIndex("L");
                int colDoanhThu_5 = HTKKFile.ColumnLettersToIndex("M");
                int colDoanhThu_6 = HTKKFile.ColumnLettersToIndex("N");
                int colDoanhThu_7 = HTKKFile.ColumnLettersToIndex("O");
                int colDoanhThu_8 = HTKKFile.ColumnLettersToIndex("P");
                int colDoanhThu_9 = HTKKFile.ColumnLettersToIndex("S");
                int colDoanhThu_10 = HTKKFile.ColumnLettersToIndex("T");
                int colDoanhThu_11 = HTKKFile.ColumnLettersToIndex("U");
                int colDoanhThu_12 = HTKKFile.ColumnLettersToIndex("V");
                int colDoanhThu_13 = HTKKFile.ColumnLettersToIndex("W");
                int colDoanhThu_14 = HTKKFile.ColumnLettersToIndex("AA");
                int colDoanhThu_15 = HTKKFile.ColumnLettersToIndex("AB");
                int colDoanhThu_16 = HTKKFile.ColumnLettersToIndex("AC");
                int colDoanhThu_17 = HTKKFile.ColumnLettersToIndex("AD");
                int colDoanhThu_18 = HTKKFile.ColumnLettersToIndex("AE");
                int colSauUuDai_1 = HTKKFile.ColumnLettersToIndex("AI");
                int colSauUuDai_2 = HTKKFile.ColumnLettersToIndex("AJ");
                int colSauUuDai_3 = HTKKFile.ColumnLettersToIndex("AK");
                int colSauUuDaiTruocDieuChinh = HTKKFile.ColumnLettersToIndex("AL");
                int colSauUuDaiDieuChinh = HTKKFile.ColumnLettersToIndex("AM");
                int colThueDaNop_1 = HTKKFile.ColumnLettersToIndex("AQ");
                int colThueDaNop_2 = HTKKFile.ColumnLettersToIndex("AR");
                int colThueDaNop_3 = HTKKFile.ColumnLettersToIndex("AS");
                int colThueDaNopTruocDieuChinh = HTKKFile.ColumnLettersToIndex("AU");
                int colThueDaNopDieuChinh = HTKKFile.ColumnLettersToIndex("AT");
                int colThueDuocGiam = HTKKFile.ColumnLettersToIndex("AF");
                int colThueDuocMienGiam = HTKKFile.ColumnLettersToIndex("AV");
                int colThueGiamTrongThangNay = HTKKFile.ColumnLettersToIndex("AH");
                int colThueTruocGiam = HTKKFile.ColumnLettersToIndex("AG");
                int colDuAnCungMST = HTKKFile.ColumnLettersToIndex("BB");
                List<int> dsCotDoanhThu = new List<int>();
                dsCotDoanhThu.Add(colDoanhThu_1);
                dsCotDoanhThu.Add(colDoanhThu_2);
                dsCotDoanhThu.Add(colDoanhThu_3);
                dsCotDoanhThu.Add(colDoanhThu_4);
                dsCotDoanhThu.Add(colDoanhThu_5);
                dsCotDoanhThu.Add(colDoanhThu_6);
                dsCotDoanhThu.Add(colDoanhThu_7);
                dsCotDoanhThu.Add(colDoanhThu_9);
                dsCotDoanhThu.Add(colDoanhThu_10);
                dsCotDoanhThu.Add(colDoanhThu_12);
                List<int> dsCotSauUuDai = new List<int>();
                dsCotSauUuDai.Add(colDoanhThu_13);
                dsCotSauUuDai.Add(colThueDaNopTruocDieuChinh);
                dsCotSauUuDai.Add(colThueDuocMienGiam);
                List<int> dsCotThueDaNop = new List<int>();
                dsCotThueDaNop.Add(colSauUuDai_2);
                List<int> dsCotThueTruocGiam = new List<int>();
                dsCotThueTruocGiam.Add(colNamTinhThue);
                dsCotThueTruocGiam.Add(colDoanhThu_14);
                dsCotThueTruocGiam.Add(colSauUuDai_2);
                string sMSTPreRow = sView.Cells[Convert.ToInt32(_iRowClick) - 1, colMaHD - 1].Text.Trim();
                // The dictionary maps each contract code to its 1-based row numbers. Only
                // Value[0], the group's first row, is used below. An empty sheet gives no groups,
                // and the method then returns true without recalculating anything.
                Dictionary<string, List<int>> dicDSMaHD = LayCacHangCungHopDong(sView, sheetBase, colMaHD);
                if (dicDSMaHD.Count > 0)
                {
                    foreach (KeyValuePair<string, List<int>> item in dicDSMaHD)
                    {
                        // Value[0] is taken as the contract's first row, because that is the row
                        // CellChange_1 is given to spread values from.
                        int iRow = item.Value[0];
                        string sMST = sView.Cells[iRow - 1, colMaHD - 1].Text.Trim();
                        // _iRowClick is 1-based, so minus two reaches the row above the click. For
                        // example, a click on row 10 reads Cells index 8, which is row 9. The
                        // value does not depend on the loop item, so the same text is compared
                        // against every group.
                        string sMSTPre = sView.Cells[Convert.ToInt32(_iRowClick) - 2, colMaHD - 1].Text.Trim();
                        // Only the text before the first dot is kept, so "HD01.2" and "HD01"
                        // compare equal. A code with no dot is kept whole.
                        if (sMST.IndexOf(".") >= 0) sMST = sMST.Substring(0, sMST.IndexOf("."));
                        if (sMSTPre.IndexOf(".") >= 0) sMSTPre = sMSTPre.Substring(0, sMSTPre.IndexOf("."));
                        // The two length checks stop blank cells from matching each other.
                        // Otherwise an empty row above the click would match every group with an
                        // empty code.
                        if (sMST.Length > 0 && sMSTPre.Length > 0 && sMST == sMSTPre)
                            CellChange_1(winFpSpread, ToKhaiInfo, _TTinChung, _PeriodInfo, iRow, colNamTinhThue);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in the lookup or in CellChange_1 is logged under this method's name,
                // and the caller gets false instead of an exception.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }


        /// <summary>
        /// Handles F6 on the sheet at index 2. It finds the clicked row's contract and the
        /// contracts that TimHopDongCungMSTCungNam pairs with it, using column J. When the
        /// contract's first row has the same code as the row above the clicked row, it passes each
        /// paired contract's first row to CellChange_2. It returns false when the code is not a
        /// known contract or when an exception is logged, and true otherwise.
        /// </summary>
        public bool KeyPressF6_Pl01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetBase = ToKhaiInfo.SheetInfos[2];
                int colMaHD = HTKKFile.ColumnLettersToIndex("B");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("D");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("E");
                int colNamTinhThue = HTKKFile.ColumnLettersToIndex("F");
                int colDoanhThu_1 = HTKKFile.ColumnLettersToIndex("G");
                int colDoanhThu_2 = HTKKFile.ColumnLettersToIndex("J");
                int colDoanhThu_3 = HTKKFile.ColumnLettersToIndex("L");
                int colDoanhThu_4 = HTKKFile.ColumnLettersToIndex("O");
                int colDoanhThu_5 = HTKKFile.ColumnLettersToIndex("P");
                int colDoanhThu_6 = HTKKFile.ColumnLettersToIndex("Q");
                int colDoanhThu_7 = HTKKFile.ColumnLettersToIndex("R");
                int colDoanhThu_8 = HTKKFile.ColumnLettersToIndex("S");
                int colDoanhThu_9 = HTKKFile.ColumnLettersToIndex("U");
                int colDoanhThu_10 = HTKKFile.ColumnLettersToIndex("T");
                int colDoanhThu_11 = HTKKFile.ColumnLettersToIndex("V");
                int colDoanhThu_12 = HTKKFile.ColumnLettersToIndex("W");
                int colDoanhThu_13 = HTKKFile.ColumnLettersToIndex("Y");
                int colDoanhThu_14 = HTKKFile.ColumnLettersToIndex("X");
                int colDoanhThu_15 = HTKKFile.ColumnLettersToIndex("Z");
                int colDoanhThu_16 = HTKKFile.ColumnLettersToIndex("AA");
                int colDoanhThu_17 = HTKKFile.ColumnLettersToIndex("AB");
                int colDoanhThu_18 = HTKKFile.ColumnLettersToIndex("AC");
                int colSauUuDai_1 = HTKKFile.ColumnLettersToIndex("AD");
                int colSauUuDai_2 = HTKKFile.ColumnLettersToIndex("AE");
                int colSauUuDai_3 = HTKKFile.ColumnLettersToIndex("AL");
                int colSauUuDaiTruocDieuChinh = HTKKFile.ColumnLettersToIndex("AM");
                int colSauUuDaiDieuChinh = HTKKFile.ColumnLettersToIndex("AN");
                int colThueDaNop_1 = HTKKFile.ColumnLettersToIndex("AO");
                int colThueDaNop_2 = HTKKFile.ColumnLettersToIndex("AP");
                int colThueDaNop_3 = HTKKFile.ColumnLettersToIndex("AQ");
                int colThueDaNopTruocDieuChinh = HTKKFile.ColumnLettersToIndex("AR");
                int colThueDaNopDieuChinh = HTKKFile.ColumnLettersToIndex("AS");
                int colThueDuocGiam = HTKKFile.ColumnLettersToIndex("AU");
                int colThueDuocMienGiam = HTKKFile.ColumnLettersToIndex("AT");
                int colThueGiamTrongThangNay = HTKKFile.ColumnLettersToIndex("AV");
                int colThueTruocGiam = HTKKFile.ColumnLettersToIndex("AI");
                int colMST = HTKKFile.ColumnLettersToIndex("AK");
                int colNam = HTKKFile.ColumnLettersToIndex("AJ");
                List<int> dsCotDoanhThu = new List<int>();
                dsCotDoanhThu.Add(colDoanhThu_1);
                dsCotDoanhThu.Add(colDoanhThu_2);
                dsCotDoanhThu.Add(colDoanhThu_3);
                dsCotDoanhThu.Add(colDoanhThu_4);
                dsCotDoanhThu.Add(colDoanhThu_5);
                dsCotDoanhThu.Add(colDoanhThu_6);
                dsCotDoanhThu.Add(colDoanhThu_7);
                dsCotDoanhThu.Add(colDoanhThu_8);
                dsCotDoanhThu.Add(colDoanhThu_9);
                dsCotDoanhThu.Add(colDoanhThu_11);
                dsCotDoanhThu.Add(colDoanhThu_12);
                dsCotDoanhThu.Add(colDoanhThu_13);
                dsCotDoanhThu.Add(colSauUuDai_3);
                List<int> dsCotSauUuDai = new List<int>();
                dsCotSauUuDai.Add(colDoanhThu_11);
                dsCotSauUuDai.Add(colThueDuocGiam);
                dsCotSauUuDai.Add(colThueGiamTrongThangNay);
                List<int> dsCotThueDaNop = new List<int>();
                dsCotThueDaNop.Add(colSauUuDaiTruocDieuChinh);
                List<int> dsCotThueTruocGiam = new List<int>();
                dsCotThueTruocGiam.Add(colNamTinhThue);
                dsCotThueTruocGiam.Add(colDoanhThu_16);
                dsCotThueTruocGiam.Add(colSauUuDaiTruocDieuChinh);
                // idxRow is 1-based, so this reads the clicked row's contract code.
                string sMST = sView.Cells[idxRow - 1, colMaHD - 1].Text.Trim();
                // When the clicked row has no code, idxRow is raised by one. The later read at
                // idxRow - 2 then lands on the clicked row itself instead of the row above it.
                if (String.IsNullOrEmpty(sMST))
                    idxRow++;
                HTKKCMCTableInfo tableInfo = sheetBase.Tables[0];
                // Split keeps the part before the first dot as the contract key. For example,
                // "HD05.1" gives "HD05", and a code with no dot is used whole.
                string[] info = sMST.Split('.');
                string sMSTHD = info[0];
                Dictionary<string, List<int>> dicDSMaHD = LayCacHangCungHopDong(sView, sheetBase, colMaHD);
                // A code that matches no contract group ends the handler with false, and nothing
                // is recalculated. This includes the empty code left by a blank clicked row.
                if (!dicDSMaHD.ContainsKey(sMSTHD))
                    return false;
                // The first row of the clicked contract is the row compared below. Each
                // contract found for the same tax code and year is passed on to CellChange_2.
                int iRowCT = dicDSMaHD[sMSTHD][0];
                Dictionary<string, List<int>> dicDSMaHDCungNam = new Dictionary<string, List<int>>();
                // The search starts from the contract's first row and uses column J together with
                // the full grouping. Its result decides which contracts CellChange_2 receives.
                dicDSMaHDCungNam = TimHopDongCungMSTCungNam(sView, tableInfo, iRowCT, colMaHD, colDoanhThu_2, dicDSMaHD);
                if (dicDSMaHDCungNam.Count > 0)
                {
                    foreach (var item in dicDSMaHDCungNam)
                    {
                        // sPre and sCur are both fixed outside the loop's item, so the test gives
                        // the same answer for every paired contract. Either all of them are
                        // recalculated or none are.
                        string sPre = sView.Cells[iRowCT - 1, colMaHD - 1].Text.Trim();
                        string sCur = sView.Cells[idxRow - 2, colMaHD - 1].Text.Trim();
                        if (sPre.IndexOf(".") >= 0) sPre = sPre.Substring(0, sPre.IndexOf("."));
                        if (sCur.IndexOf(".") >= 0) sCur = sCur.Substring(0, sCur.IndexOf("."));
                        // Both codes have to be non-empty and equal after the dot is removed. For
                        // example, a first row "HD05" with "HD05.3" above the click passes the
                        // test.
                        if (sPre.Length > 0 && sCur.Length > 0 && sPre == sCur)
                            CellChange_2(winFpSpread, ToKhaiInfo, _TTinChung, _PeriodInfo, item.Value[0], colNamTinhThue);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }


        /// <summary>
        /// Writes the tax-year cell of one 1-based row from that row's from-date and to-date texts.
        /// </summary>
        public void AutoShowYear(SheetView sView, int row, int colMaHD, int colTuNgay, int colDenNgay, int colNamTinhThue)
        {
            try
            {
                string sTuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string sDenNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // If either date is blank, the method returns and the year cell keeps its current
                // value instead of being cleared.
                if (String.IsNullOrEmpty(sTuNgay) || String.IsNullOrEmpty(sDenNgay))
                    return;
                string sMHD = sView.Cells[row - 1, colMaHD - 1].Text.Trim();
                // The year is written only when the third part that splitDay returns is the same
                // for both dates. For example, if both give "2023", "2023" is written. If one
                // gives "2023" and the other "2024", the cell is emptied.
                if (splitDay(sTuNgay)[2] == splitDay(sDenNgay)[2])
                    sView.Cells[row - 1, colNamTinhThue - 1].Text = splitDay(sTuNgay)[2];
                else
                    sView.Cells[row - 1, colNamTinhThue - 1].Text = "";
            }
            catch (Exception ex)
            {
                // An exception, such as a date text that gives fewer than three parts, is logged
                // here. It is thrown before the year cell is written, so the cell keeps its old
                // value.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Runs after data on the appendix sheet at index 1 is cleared. It empties the
        /// contract-code cell on sheet 0, then recomputes the ct23 and ct24 totals on sheet 0 from
        /// the contract groups left on sheet 1.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int colMaHD = HTKKFile.ColumnLettersToIndex("B");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("D");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("E");
                int colNamTinhThue = HTKKFile.ColumnLettersToIndex("F");
                int colDoanhThu_1 = HTKKFile.ColumnLettersToIndex("G");
                int colDoanhThu_2 = HTKKFile.ColumnLettersToIndex("J");
                int colDoanhThu_3 = HTKKFile.ColumnLettersToIndex("K");
                int colDoanhThu_4 = HTKKFile.ColumnLettersToIndex("L");
                int colDoanhThu_5 = HTKKFile.ColumnLettersToIndex("M");
                int colDoanhThu_6 = HTKKFile.ColumnLettersToIndex("N");
                int colDoanhThu_7 = HTKKFile.ColumnLettersToIndex("O");
                int colDoanhThu_8 = HTKKFile.ColumnLettersToIndex("P");
                int colDoanhThu_9 = HTKKFile.ColumnLettersToIndex("S");
                int colDoanhThu_10 = HTKKFile.ColumnLettersToIndex("T");
                int colDoanhThu_11 = HTKKFile.ColumnLettersToIndex("U");
                int colDoanhThu_12 = HTKKFile.ColumnLettersToIndex("V");
                int colDoanhThu_13 = HTKKFile.ColumnLettersToIndex("W");
                int colDoanhThu_14 = HTKKFile.ColumnLettersToIndex("AA");
                int colDoanhThu_15 = HTKKFile.ColumnLettersToIndex("AB");
                int colDoanhThu_16 = HTKKFile.ColumnLettersToIndex("AC");
                int colDoanhThu_17 = HTKKFile.ColumnLettersToIndex("AD");
                int colDoanhThu_18 = HTKKFile.ColumnLettersToIndex("AE");
                int colSauUuDai_1 = HTKKFile.ColumnLettersToIndex("AI");
                int colSauUuDai_2 = HTKKFile.ColumnLettersToIndex("AJ");
                int colSauUuDai_3 = HTKKFile.ColumnLettersToIndex("AK");
                int colSauUuDaiTruocDieuChinh = HTKKFile.ColumnLettersToIndex("AL");
                int colSauUuDaiDieuChinh = HTKKFile.ColumnLettersToIndex("AM");
                int colThueDaNop_1 = HTKKFile.ColumnLettersToIndex("AQ");
                int colThueDaNop_2 = HTKKFile.ColumnLettersToIndex("AR");
                int colThueDaNop_3 = HTKKFile.ColumnLettersToIndex("AS");
                int colThueDaNopTruocDieuChinh = HTKKFile.ColumnLettersToIndex("AU");
                int colThueDaNopDieuChinh = HTKKFile.ColumnLettersToIndex("AT");
                int colThueDuocGiam = HTKKFile.ColumnLettersToIndex("AF");
                int colThueDuocMienGiam = HTKKFile.ColumnLettersToIndex("AV");
                int colThueGiamTrongThangNay = HTKKFile.ColumnLettersToIndex("AH");
                int colThueTruocGiam = HTKKFile.ColumnLettersToIndex("AG");
                int colDoanhThuTinhThue = HTKKFile.ColumnLettersToIndex("BB");

                // These paths select static cells on sheet 0. The match trims and lower-cases the
                // cell's path, so case differences in the form definition do not matter.
                string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
				string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
				string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                // Find returns null when no cell has the path. A null here makes the CellTemplate
                // access below throw, and the catch logs it before any total is recomputed.
                HTKKCMCCellInfo cIDoanhThuTinhThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo c) { return c.Path.ToLower().Trim().Equals(pathCt24ToKhai.ToLower()); });
                HTKKCMCCellInfo cIDoanhThuPSTrongKy = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo c) { return c.Path.ToLower().Trim().Equals(pathCt23ToKhai.ToLower()); });
                HTKKCMCCellInfo cMasoThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo c) { return c.Path.ToLower().Trim().Equals(pathMaHDToKhai.ToLower()); });
                // When sheet 1 has no view, the method returns before sheet 0 is changed, so the
                // code cell is not cleared.
                SheetView sViewBase = winFpSpread.Sheets[1];
                if (sViewBase == null)
                    return;
                HTKKCMCSheetInfo sheetBase = ToKhaiInfo.SheetInfos[1];
                Dictionary<string, List<int>> dicDSMaHD = LayCacHangCungHopDong(sViewBase, sheetBase, colMaHD);

                // CellTemplate indices are 1-based like the rest of the code, hence the minus one
                // on both.
                winFpSpread.Sheets[0].Cells[cMasoThue.CellTemplate.RowIndex - 1, cMasoThue.CellTemplate.ColIndex - 1].Text = "";

                #region tính lại DT TK
                // The ct23 total uses columns AF, AJ, AB, AC and E of sheet 1. The ct24 call below
                // uses the same columns, except AQ replaces AJ.
                TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sViewBase, _PeriodInfo, cIDoanhThuPSTrongKy, dicDSMaHD
                    , colThueDuocGiam, colSauUuDai_2, colDoanhThu_15, colDoanhThu_16, colDenNgay);
                TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sViewBase, _PeriodInfo, cIDoanhThuTinhThue, dicDSMaHD
                    , colThueDuocGiam, colThueDaNop_1, colDoanhThu_15, colDoanhThu_16, colDenNgay);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Does for the appendix sheet at index 2 what ClearData_1 does for sheet 1. It uses sheet
        /// 2's own column letters, which differ from sheet 1's for the same names.
        /// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The flag is reset before the null check, so it is cleared even when sheet 2 has
                // no info and the method returns early.
                _nhapTuExcel = false;
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetExtra = ToKhaiInfo.SheetInfos[2];
                // Only the sheet info is checked. sView has already been read from index 2 and is
                // used without a check.
                if (sheetExtra == null)
                    return;
                int colMaHD = HTKKFile.ColumnLettersToIndex("B");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("D");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("E");
                int colNamTinhThue = HTKKFile.ColumnLettersToIndex("F");
                int colDoanhThu_1 = HTKKFile.ColumnLettersToIndex("G");
                int colDoanhThu_2 = HTKKFile.ColumnLettersToIndex("J");
                int colDoanhThu_3 = HTKKFile.ColumnLettersToIndex("L");
                int colDoanhThu_4 = HTKKFile.ColumnLettersToIndex("O");
                int colDoanhThu_5 = HTKKFile.ColumnLettersToIndex("P");
                int colDoanhThu_6 = HTKKFile.ColumnLettersToIndex("Q");
                int colDoanhThu_7 = HTKKFile.ColumnLettersToIndex("R");
                int colDoanhThu_8 = HTKKFile.ColumnLettersToIndex("S");
                int colDoanhThu_9 = HTKKFile.ColumnLettersToIndex("U");
                int colDoanhThu_10 = HTKKFile.ColumnLettersToIndex("T");
                int colDoanhThu_11 = HTKKFile.ColumnLettersToIndex("V");
                int colDoanhThu_12 = HTKKFile.ColumnLettersToIndex("W");
                int colDoanhThu_13 = HTKKFile.ColumnLettersToIndex("Y");
                int colDoanhThu_14 = HTKKFile.ColumnLettersToIndex("X");
                int colDoanhThu_15 = HTKKFile.ColumnLettersToIndex("Z");
                int colDoanhThu_16 = HTKKFile.ColumnLettersToIndex("AA");
                int colDoanhThu_17 = HTKKFile.ColumnLettersToIndex("AB");
                int colDoanhThu_18 = HTKKFile.ColumnLettersToIndex("AC");
                int colSauUuDai_1 = HTKKFile.ColumnLettersToIndex("AD");
                int colSauUuDai_2 = HTKKFile.ColumnLettersToIndex("AE");
                int colSauUuDai_3 = HTKKFile.ColumnLettersToIndex("AL");
                int colSauUuDaiTruocDieuChinh = HTKKFile.ColumnLettersToIndex("AM");
                int colSauUuDaiDieuChinh = HTKKFile.ColumnLettersToIndex("AN");
                int colThueDaNop_1 = HTKKFile.ColumnLettersToIndex("AO");
                int colThueDaNop_2 = HTKKFile.ColumnLettersToIndex("AP");
                int colThueDaNop_3 = HTKKFile.ColumnLettersToIndex("AQ");
                int colThueDaNopTruocDieuChinh = HTKKFile.ColumnLettersToIndex("AR");
                int colThueDaNopDieuChinh = HTKKFile.ColumnLettersToIndex("AS");
                int colThueDuocGiam = HTKKFile.ColumnLettersToIndex("AU");
                int colThueDuocMienGiam = HTKKFile.ColumnLettersToIndex("AT");
                int colThueGiamTrongThangNay = HTKKFile.ColumnLettersToIndex("AV");
                int colThueTruocGiam = HTKKFile.ColumnLettersToIndex("AI");
                int colThueTinhThue = HTKKFile.ColumnLettersToIndex("AK");
                int colDuAnCungMST = HTKKFile.ColumnLettersToIndex("AJ");

                string pathMaHDToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
				string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
				string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
				HTKKCMCCellInfo cMasoThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo c) { return c.Path.ToLower().Trim().Equals(pathMaHDToKhai.ToLower()); });
                HTKKCMCCellInfo cIDoanhThuTinhThue = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo c) { return c.Path.ToLower().Trim().Equals(pathCt24ToKhai.ToLower()); });
                HTKKCMCCellInfo cIDoanhThuPSTrongKy = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo c) { return c.Path.ToLower().Trim().Equals(pathCt23ToKhai.ToLower()); });


                Dictionary<string, List<int>> dicDSMaHD = LayCacHangCungHopDong(sView, sheetExtra, colMaHD);

                // The contract-code cell on sheet 0 is emptied before the totals are recomputed,
                // in the same order as ClearData_1.
                winFpSpread.Sheets[0].Cells[cMasoThue.CellTemplate.RowIndex - 1, cMasoThue.CellTemplate.ColIndex - 1].Text = "";

                #region tính lại DT TK
                // On sheet 2, ct23 is built from columns AI, AM, Z, AA and E. ct24 below uses the
                // same columns, except AQ replaces AM.
                TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sView, _PeriodInfo, cIDoanhThuPSTrongKy, dicDSMaHD
                    , colThueTruocGiam, colSauUuDaiTruocDieuChinh, colDoanhThu_17, colDoanhThu_18, colDenNgay);
                TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sView, _PeriodInfo, cIDoanhThuTinhThue, dicDSMaHD
                    , colThueTruocGiam, colThueDaNop_3, colDoanhThu_17, colDoanhThu_18, colDenNgay);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the appendix 01-3 presence flag on sheet 0, then calls TinhChiTieu25_TK and
        /// then TinhChiTieu26_TK.
        /// </summary>
        public void ClearData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // cellCoPhuLuc_01_3 holds the column at index 0 and the row at index 1, while
                // Cells takes the row first. Unlike the other methods, these indices are used
                // without subtracting one.
                Cell cHCoPLuc_01_3 = winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]];

                #region code lấy giá trị có phụ lục 01-3
                // The flag reads the _ToKhaiInfo field, not the ToKhaiInfo parameter. It is 1 when
                // that field's SheetInfos[3] exists and 0 when it is null.
                cHCoPLuc_01_3.Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                #endregion

                #region Tạo công thức tính
                // TinhChiTieu25_TK receives the ToKhaiInfo parameter, while TinhChiTieu26_TK
                // receives only the spreadsheet.
                TinhChiTieu25_TK(winFpSpread, ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Does the same as ClearData_3, but for appendix 01-4 and sheet info index 4.
        /// </summary>
        public void ClearData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // As with 01-3, index 1 of cellCoPhuLuc_01_4 is the row and index 0 is the column,
                // and they are used without subtracting one.
                Cell cHCoPLuc_01_4 = winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]];
                #region code lấy giá trị có phụ lục 01-4
                // The value is 1 when _ToKhaiInfo.SheetInfos[4] exists and 0 otherwise. Any
                // exception, including one from the recalculations, is logged and not rethrown.
                cHCoPLuc_01_4.Value = _ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
                #endregion
                #region Tạo công thức tính
                TinhChiTieu25_TK(winFpSpread, ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
