/*
 * Handles edits on a multi-sheet FarPoint tax form. Each CellChange_N handler serves sheet N and
 * receives a 1-based row and column, which it turns into 0-based cell indexes by subtracting one.
 * The handlers recompute derived cells, lock or clear input cells and mark invalid entries pink.
 * Several of them end by calling TinhBenToKhaiCot28Den31_b_d, so an edit on an appendix sheet
 * refreshes the totals on the main sheet. ValidatePeriod_ALL checks a chosen month or quarter
 * before use, and isValidDuLieuTK runs three validation levels in order.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Drawing;
using System.Reflection;
using System.Linq.Expressions;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    public partial class BusinessIncomeTaxForm01
    {
        /// <summary>
        /// Handles edits on sheet 0, where table 4 column W holds a rounded product of M and Q
        /// until the user overrides it. The handler then reindexes the last two tables and reacts
        /// to columns L, T, B and C.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView m_SheetView = winFpSpread.Sheets[0];
                int colC_t2 = HTKKFile.ColumnLettersToIndex("C"),
                    colAC_t4 = HTKKFile.ColumnLettersToIndex("AC"),
                    colM_t4 = HTKKFile.ColumnLettersToIndex("M"),
                    colQ_t4 = HTKKFile.ColumnLettersToIndex("Q"), colW_t4 = HTKKFile.ColumnLettersToIndex("W");

                // The ### placeholder is replaced by the row number, so row 15 gives
                // ROUND(M15*Q15,0).
                string strSQL_Thue_DaDuocMienGiam = "ROUND(M###*Q###,0)";
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo4 = sheetInfo.Tables[4];
                HTKKCMCDataLocation location4 = tableInfo4.Location;
                int d4FirstRow = location4.DataLocationTemplateRowStart;
                // The row range runs from the table's template start row through start plus
                // RowsValues.Count, both ends included.
                if (iRow >= d4FirstRow && iRow <= (d4FirstRow + tableInfo4.RowsValues.Count))
                {
                    if (iCol == colW_t4)
                    {
                        // Typing into W directly replaces the formula: the current value is saved,
                        // the formula is cleared, and the value is written back so it stays fixed.
                        // A later edit to M or Q puts the formula back.
                        object oValue4 = m_SheetView.Cells[(int)iRow - 1, colW_t4 - 1].Value;
                        m_SheetView.Cells[(int)iRow - 1, colW_t4 - 1].Formula = "";
                        m_SheetView.Cells[(int)iRow - 1, colW_t4 - 1].Value = oValue4;
                    }
                    else if (iCol == colM_t4 || iCol == colQ_t4)
                    {
                        m_SheetView.Cells[(int)iRow - 1, colW_t4 - 1].Formula = strSQL_Thue_DaDuocMienGiam.Replace("###", iRow + "");
                    }
                }
                if (iCol == colQ_t4)
                {
                    // Only rows whose AC cell reads "tain1" get the extra validateTaiNguyen check
                    // after a Q edit. This check is not limited to the table 4 row range.
                    if (m_SheetView.Cells[(int)iRow - 1, colAC_t4 - 1].Text.Trim() == "tain1")
                    {
                        validateTaiNguyen(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                    }
                }

                List<HTKKCMCTableInfo> lTableInfos = ToKhaiInfo.SheetInfos[0].Tables;
                // j runs over Count-1 and Count-2 only. With 7 tables it visits indexes 6 and 5;
                // with one table it visits index 0; with none it does nothing.
                for (int j = lTableInfos.Count - 1; j > (lTableInfos.Count - 3); j--)
                {
                    fpSpReindexingTableTemplate(winFpSpread.Sheets[0], lTableInfos[j]);
                }
                if (iCol == HTKKFile.ColumnLettersToIndex("L") || iCol == HTKKFile.ColumnLettersToIndex("T"))
                    TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);

                if (iCol == colB)
                {
                    RangBuocGiuaHinhThucKeKhai(m_SheetView, PeriodInfo, (int)iRow);

                    // Cell-position arrays hold the column at [0] and the row at [1]. isCheckOct
                    // is true only for rows from HKD_CNKDNopThueKhoan[1]+1 through
                    // HKDChuyenDoiPpTinhThue[1]+1.
                    bool isCheckOct = ((iRow < HKD_CNKDNopThueKhoan[1] + 1 || iRow >= HKDChuyenDoiPpTinhThue[1] + 2) ? false : true);
                    // Both branches first rebuild the filing options. When the TCCNKhaiNopThay box
                    // is ticked, the ct07 identifier cell is also locked and emptied; otherwise
                    // that cell is unlocked but keeps its text.
                    if (Convert.ToBoolean(m_SheetView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
                    {
                        ThayDoiCacHinhThucKeKhai(m_SheetView, ToKhaiInfo, PeriodInfo, isCheckOct);
                        m_SheetView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Locked = true;
                        m_SheetView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Text = "";
                    }
                    else
                    {
                        ThayDoiCacHinhThucKeKhai(m_SheetView, ToKhaiInfo, PeriodInfo, isCheckOct);
                        m_SheetView.Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Locked = false;
                    }

                    // The appendix and filing-option consistency check runs last, after the
                    // options and the identifier lock have been set.
                    CheckChonPhuLucVaHinhThucKhongThoaMan(m_SheetView, PeriodInfo, ToKhaiInfo);
                }

                if (iRow >= HKD_CNKDNopThueKhoan[1] + 1 || iRow <= HKDChuyenDoiPpTinhThue[1] + 1)
                {
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }

                int countErs = 0;
                if (iCol == colC_t2)
                {
                    string errMaDV = HTKKFile.GetMessage(m_SheetView, GeneralFunctions.ArrayCellId("E_78"));
                    string giaTriMaDV = m_SheetView.Cells[(int)iRow - 1, colC_t2 - 1].Text.Trim();
                    // A unit code beginning with dashes is marked pink with message E_78; any
                    // other value has its validation mark removed.
                    if (giaTriMaDV.StartsWith("-----") || giaTriMaDV.StartsWith("---"))
                    {
                        HTKKFile.SetNodeBackGroundPink(m_SheetView, (int)iRow - 1, colC_t2 - 1, errMaDV, 0);
                        countErs = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(m_SheetView, (int)iRow - 1, colC_t2 - 1, false);
                    // The first tab's colour reflects only this one cell's check, so a valid entry
                    // here turns the tab white again.
                    if (countErs == 2)
                        winFpSpread.TabStrip[0].BackColor = Color.Pink;
                    else
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the method name and swallowed, so the grid keeps
                // running after a failed edit.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles edits on sheet 1 by deriving columns O and P from N and the row's X and Y
        /// percentages. For example, N = 1,000,000 and X = 10 gives O = 100,000. Math.Round rounds
        /// midpoints to even by default, so 2.5 becomes 2.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView m_SheetView = winFpSpread.Sheets[1];
                int colK = HTKKFile.ColumnLettersToIndex("K"), colN = HTKKFile.ColumnLettersToIndex("N"),
                    colO = HTKKFile.ColumnLettersToIndex("O"), colP = HTKKFile.ColumnLettersToIndex("P");
                // The cell ids "X_" and "Y_" plus the row number look up per-row percentage cells,
                // read as Cells[[1], [0]].
                int[] CT_X = GeneralFunctions.ArrayCellId("X_" + iRow),
                    CT_Y = GeneralFunctions.ArrayCellId("Y_" + iRow);
                double valueX = ConvertHelpers.ConvertToDouble(m_SheetView.Cells[CT_X[1], CT_X[0]].Value);
                double valueY = ConvertHelpers.ConvertToDouble(m_SheetView.Cells[CT_Y[1], CT_Y[0]].Value);
                double valueN = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(m_SheetView, (int)iRow, colN, "NumberCellType"));
                if (iCol == colK || iCol == colN)
                {
                    double valueO = System.Math.Round(valueN * (valueX / 100), 0);
                    m_SheetView.Cells[(int)iRow - 1, colO - 1].Value = valueO;
                }
                if (iCol == colK || iCol == colN)
                {
                    double valueP = System.Math.Round(valueN * (valueY / 100), 0);
                    m_SheetView.Cells[(int)iRow - 1, colP - 1].Value = valueP;
                }
                // The a_c refresh runs before b_d, so the b_d totals see the updated a_c values.
                ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sheet 2 edits trigger no recalculation.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {

        }

        /// <summary>
        /// Clicks on sheet 0 have no handling; the try block only logs.
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// On sheets 3 to 5, only the listed columns feed the main-sheet b_d totals.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            if (iCol == col3_PL01_3)
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            if (iCol == col3_PL01_4 || iCol == col4_PL01_4)
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }
        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            if (iCol == col3_PL01_5 || iCol == col4_PL01_5)
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
        }

        /// <summary>
        /// Rejects periods later than the current month or quarter. A period maps to a running
        /// count from year 1: month 12 of year 1 is 12, and month 1 of year 2 is 13.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int monthMax = ((System.DateTime.Now.Year - 1) * 12) + System.DateTime.Now.Month;
                // (Month + 2) / 3 uses integer division, so January to March count as quarter 1
                // and May as quarter 2.
                int quartertMax = ((System.DateTime.Now.Year - 1) * 4) + (System.DateTime.Now.Month + 2) / 3;
                // A non-numeric year, month or quarter makes int.Parse throw, and the catch then
                // returns false.
                int kyNam = int.Parse(PeriodInfo.Nam);
                if (PeriodInfo.KieuKy == "M")
                {
                    int kyThang = ((kyNam - 1) * 12) + int.Parse(PeriodInfo.Thang);
                    // A month index of zero or less is rejected with no message shown.
                    if (kyThang > 0)
                    {
                        if (kyThang > monthMax)
                        {
                            frmMessage oMessage = new frmMessage("0062", "3", "", "Thông báo");
                            oMessage.ShowDialog();
                            return false;
                        }
                    }
                    else
                        return false;
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    int kyQuy = ((kyNam - 1) * 4) + int.Parse(PeriodInfo.Quy);
                    if (kyQuy > quartertMax)
                    {
                        frmMessage oMessage = new frmMessage("0045", "3", "", "Thông báo");
                        oMessage.ShowDialog();
                        return false;
                    }
                    // Quarter periods whose running index is below minQuarter are also rejected,
                    // with message 01XSBHDC0007.
                    int minQuarter = 8059;
                    if (kyQuy < minQuarter)
                    {
                        frmMessage oMessage = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        oMessage.ShowDialog();
                        return false;
                    }
                }

                // Any KieuKy other than "M" or "Q" passes unchecked.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Runs levels 1 to 3 in order and shares levelWarning across them. The result is true
        /// whenever the three calls return normally, so callers learn nothing about the data from
        /// the return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            //Mức 1
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            //Mức 2
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            //Mức 3
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }
    }
}
