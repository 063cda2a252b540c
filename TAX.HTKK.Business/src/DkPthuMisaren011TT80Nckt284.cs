/*
 * Drives one declaration form on sheet 0 of a FarPoint spreadsheet. It fills defaults when the
 * form is bound, keeps two checkbox cells mutually exclusive when they are clicked, installs
 * formulas in column AV as input rows change, checks the sheet and colours its tab, and rewrites
 * two currency nodes on XML export. Cells are reached through address strings that
 * GeneralFunctions.ArrayCellId turns into index pairs, used as Cells[pair[1], pair[0]], so index 1
 * is the row and index 0 the column. Validate_0 marks bad cells pink with a message read from a
 * column-E cell and sets tab 0's colour. isValidDuLieuTK calls it first, then folds in outside
 * warning levels before deciding from the tab colours.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state beyond the cell address strings; every call works on the spreadsheet and info
    /// objects passed to it.
    /// </summary>
    public class DkPthuMisaren011TT80Nckt284
    {
        //==========================================================================
        private string cellId_ct01Val = "O_30";
        /// <summary>
        /// Each of these properties parses its address again on every access and returns a new
        /// array.
        /// </summary>
        private int[] CellId_ct01Val { get { return GeneralFunctions.ArrayCellId(cellId_ct01Val); } }
        //==========================================================================
        private string cellId_ct03Val = "Q_30";
        private int[] CellId_ct03Val { get { return GeneralFunctions.ArrayCellId(cellId_ct03Val); } }
        //==========================================================================
        private string cellId_ct16_donvi = "Q_51"; 
        private int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); } }
        //==========================================================================
        private string cellId_ct16_daily = "Y_51";
        private int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); } }
        //==========================================================================
        private int[] CellId_ctTuNgay { get { return GeneralFunctions.ArrayCellId("Y_23"); } }
        private int[] CellId_ctDenNgay { get { return GeneralFunctions.ArrayCellId("AM_23"); } }
        /// <summary>
        /// AV59 to AV69 are the rows CellChange_0 watches; it writes formulas into AV61, AV63 and
        /// AV65 to AV69, while AV59, AV60, AV62 and AV64 are only read by those formulas.
        /// </summary>
        private int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId("AV_59"); } }
        private int[] CellId_ct27 { get { return GeneralFunctions.ArrayCellId("AV_60"); } }
        private int[] CellId_ct28 { get { return GeneralFunctions.ArrayCellId("AV_61"); } }
        private int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId("AV_62"); } }
        private int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId("AV_63"); } }
        private int[] CellId_ct31 { get { return GeneralFunctions.ArrayCellId("AV_64"); } }
        private int[] CellId_ct32 { get { return GeneralFunctions.ArrayCellId("AV_65"); } }
        private int[] CellId_ct33 { get { return GeneralFunctions.ArrayCellId("AV_66"); } }
        private int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId("AV_67"); } }
        private int[] CellId_ct35 { get { return GeneralFunctions.ArrayCellId("AV_68"); } }
        private int[] CellId_ct36 { get { return GeneralFunctions.ArrayCellId("AV_69"); } }
        
        private int[] CellId_MaSoThueHDDK { get { return GeneralFunctions.ArrayCellId("X_49"); } }

        /// <summary>
        /// Column-E cells in rows 13, 19 and 25 to 28 supply the message texts that Validate_0
        /// attaches to pink cells.
        /// </summary>
        private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
        private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
        private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        private int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }
        private int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }
        private int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }

        /// <summary>
        /// Sets initial checkbox values on sheet 0 from the period and common info, then saves the
        /// sheet's cell types for sheet 0 so the state set here is recorded.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];

                //Chon hình thức hạch toán doanh thu
                string doanhThu = PeriodInfo.TieuMucHachToanVal;
                if (doanhThu != null)
                {
                    // Only "1" and "3" change anything: each checks one of O30 and Q30 and clears
                    // the other. Any other value, or null, leaves both cells as they were.
                    switch (doanhThu)
                    {
                        case "1":
                            sheetView1.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                            sheetView1.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            break;
                        case "3":
                            sheetView1.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sheetView1.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                            break;
                        default:
                            break;
                    }
                }
                //Chọn thông tin đại lý thuế hay không
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // With no agent tax code, both agent checkbox cells go through ChangeValueCell
                    // with the same arguments.
                    GeneralFunctions.ChangeValueCell(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else { 
                    // With an agent tax code, Y51 is ticked only when the sheet was not read from
                    // a data file, so values loaded from a file are kept.
                    if(!sheetInfo0.IsReadDataFile) sheetView1.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs under the method's own name and rethrows, so the caller still receives the
                // failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reacts to an edit on sheet 0 by writing formulas into the AV result cells that depend on
        /// the edited row. Nothing is written unless the edited column equals CellId_ct26's column
        /// index plus one; iRow is compared with the same row numbers that appear in the A1
        /// references of the formulas.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];
                if (sheetIndex == 0)
                {
                    SheetView sheetView1 = winFpSpread.Sheets[0];
                    // The formulas chain: AV61 is AV59 minus AV60; AV63 divides AV61 by AV62;
                    // AV66, AV68 and AV69 use AV62, AV63 and AV64; AV67 adds AV68 and AV69; AV65
                    // takes AV66 when it is positive, else AV67.
                    string excr28cr29 = "AV59-AV60";
                    // Returns 0 when AV62 is zero, so the division never runs on a zero divisor;
                    // e.g. AV61 = 300 and AV62 = 120 gives 2.5.
                    string excr30cr31 = "IF(AV62<>0,ROUND(AV61/AV62,2),0)";
                    string excr32 = "IF(AV66>0,AV66,AV67)";
                    // Nonzero only when AV62 lies above 1.2 and at most 1.5 times AV64; e.g. AV64
                    // = 100, AV62 = 130 and AV63 = 2 give 0.5 * 10 * 2 = 10.
                    string excr33 = "IF(AND(1.2*AV64<AV62,AV62<=1.5*AV64),ROUND(0.5*(AV62-1.2*AV64)*AV63,2),0)";
                    string excr34 = "IF(AV62>1.5*AV64,AV68+AV69,0)";
                    // With AV64 = 100 and AV63 = 2, any AV62 above 150 gives AV68 = 0.5 * 30 * 2 =
                    // 30, while AV62 = 200 gives AV69 = 0.6 * 50 * 2 = 60, so AV67 = 90.
                    string excr35 = "IF(AV62>1.5*AV64,ROUND(0.5*(1.5*AV64-1.2*AV64)*AV63,2),0)";
                    string excr36 = "IF(AV62>1.5*AV64,ROUND(0.6*(AV62-1.5*AV64)*AV63,2),0)";
                    if (iRow >= 59 && iRow <= 60 && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView1.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = excr28cr29;
                    }
                    if (iRow >= 59 && iRow <= 62 && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView1.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = excr30cr31;
                    }
                    // Each trigger list covers the input rows and the earlier formula rows that
                    // the target formula depends on, directly or through the chain.
                    if ((iRow >= 59 && iRow <= 64 || iRow >= 66 && iRow <= 69) && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView1.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = excr32;
                    }
                    if (iRow >= 59 && iRow <= 64 && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView1.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = excr33;
                    }
                    if ((iRow >= 59 && iRow <= 64 || iRow == 68 || iRow == 69) && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView1.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = excr34;
                    }
                    if (iRow >= 59 && iRow <= 64 && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView1.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = excr35;
                    }
                    if (iRow >= 59 && iRow <= 64 && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView1.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = excr36;
                    }
                }
                // Runs for sheet 0 even when another sheet is active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the two agent checkboxes exclusive: ticking one clears the other. Unticking either
        /// leaves the other unchanged, so both can end up clear.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false.
                        bool val0 = Convert.ToBoolean(sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (val0) sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool val0 = Convert.ToBoolean(sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (val0) sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs Validate_0 first, which resets tab 0's colour from its own checks, then applies the
        /// supplied tab indexes and levels on top of that.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                int idx; int level;
                foreach (KeyValuePair<int, int> soSanh in levelWarning)
                {
                    idx = soSanh.Key; level = soSanh.Value;
                    // Level 2 always forces the tab to pink. Level 1 turns yellow only a tab that
                    // is still white, so an existing pink is not downgraded. Any other level resets
                    // the tab to white.
                    if (level == 2 && winFpSpread.TabStrip[idx].BackColor != System.Drawing.Color.Pink) winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[idx].BackColor == System.Drawing.Color.White) winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.Yellow;
                    else if (level != 1 && level != 2) winFpSpread.TabStrip[idx].BackColor = System.Drawing.Color.White;
                }
                // Returns false when either of the first two tabs is pink; this reads TabStrip[1],
                // so the spread must have at least two tabs.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 0's agent choice, residence dates, agent tax code and the figures in column
        /// AV. Each failing cell is painted pink with a message, and tab 0 is coloured from the
        /// outcome. Cells are cleared before they are checked, so a value that has been corrected
        /// loses its earlier mark.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];
                // Set to 2 by any failed check below; no check sets it back, so one failure is
                // enough to turn the tab pink.
                int idxColor = 0;
                #region Get Message
                string msg1909 = HTKKFile.GetMessage(sheetView1, CellId_E13);
                string msg2037 = HTKKFile.GetMessage(sheetView1, CellId_E19);
                string msg2099 = HTKKFile.GetMessage(sheetView1, CellId_E25);
                string msg2100 = HTKKFile.GetMessage(sheetView1, CellId_E26);
                string msg2101 = HTKKFile.GetMessage(sheetView1, CellId_E27);
                string msg2110 = HTKKFile.GetMessage(sheetView1, CellId_E28);
                #endregion

                // ============================================================================
                #region Tab 1 ================================================================
                //CT16: Có tích vào ô Hồ sơ khai thuế này do đại lý thuế lập 'Đơn vị làm đại lý'
                bool donvi = Convert.ToBoolean(sheetView1.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                //CT16: Có tích vào ô Hồ sơ khai thuế này do đại lý thuế lập 'Số hợp đồng đại lý'
                bool daily = Convert.ToBoolean(sheetView1.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                // When an agent tax code is present, exactly one of the two boxes must be ticked:
                // both ticked gives the E25 message, none ticked gives the E19 message. Without an
                // agent code, both cells are simply cleared.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (donvi && daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], msg2099); HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], msg2099);
                        idxColor = 2;
                    }
                    else if (!donvi && !daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], msg2037); HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], msg2037);
                        idxColor = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0]); HTKKFile.RemoveValidate(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                    }

                }
                else
                {
                    HTKKFile.RemoveValidate(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0]); HTKKFile.RemoveValidate(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                }

                //Thời gian cư trú từ ngày, đến ngày
                string ftuNgay = sheetView1.Cells[CellId_ctTuNgay[1], CellId_ctTuNgay[0]].Text;
                string ftoNgay = sheetView1.Cells[CellId_ctDenNgay[1], CellId_ctDenNgay[0]].Text;
                bool datTuNgay = false, datDenNgay = false;
                // Both date cells are cleared first; each is then marked on its own: empty gives
                // the E19 message, and text that is not dd/MM/yyyy or falls before 01/01/1900
                // gives the E28 message.
                HTKKFile.RemoveValidate(sheetView1, CellId_ctTuNgay[1], CellId_ctTuNgay[0]); HTKKFile.RemoveValidate(sheetView1, CellId_ctDenNgay[1], CellId_ctDenNgay[0]);
                DateTime dtTuNgay, dtDenNgay;
                if (!string.IsNullOrEmpty(ftuNgay))
                {
                    if (HTKKFormater.IsDateTime(ftuNgay, "dd/MM/yyyy", out dtTuNgay) && dtTuNgay >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                    {
                        datTuNgay = true;
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ctTuNgay[1], CellId_ctTuNgay[0], msg2110); idxColor = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ctTuNgay[1], CellId_ctTuNgay[0], msg2037); idxColor = 2;
                }
                if (!string.IsNullOrEmpty(ftoNgay))
                {
                    if (HTKKFormater.IsDateTime(ftoNgay, "dd/MM/yyyy", out dtDenNgay) && dtDenNgay >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                    {
                        datDenNgay = true;
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ctDenNgay[1], CellId_ctDenNgay[0], msg2110); idxColor = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ctDenNgay[1], CellId_ctDenNgay[0], msg2037); idxColor = 2;
                }

                if (!(string.IsNullOrEmpty(ftoNgay) || string.IsNullOrEmpty(ftuNgay)))
                {
                    if (datTuNgay && datDenNgay)
                    {
                        // Parsed again because the earlier out assignments happen inside
                        // conditional branches; without this the compiler rejects the comparison
                        // as using unassigned variables.
                        HTKKFormater.IsDateTime(ftuNgay, "dd/MM/yyyy", out dtTuNgay); HTKKFormater.IsDateTime(ftoNgay, "dd/MM/yyyy", out dtDenNgay);
                        // A from date later than the to date marks both cells with the E27
                        // message; equal dates pass.
                        if (dtTuNgay > dtDenNgay)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ctTuNgay[1], CellId_ctTuNgay[0], msg2101);
                            HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ctDenNgay[1], CellId_ctDenNgay[0], msg2101);
                            idxColor = 2;
                        }
                    }
                }

                //CT10:Mã số thuế HĐ đại lý thuế
                string ct10 = sheetView1.Cells[CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0]].Text;
                // An empty tax code is accepted; only non-empty text is passed to CheckMaSoThue.
                HTKKFile.RemoveValidate(sheetView1, CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0]);
                if (!string.IsNullOrEmpty(ct10))
                {
                    if (!ValidateBase.CheckMaSoThue(ct10))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0], msg1909);
                        idxColor = 2;
                    }
                }

                //Công thức liên hệ giữa các chỉ tiêu
                int[] cthuec28c29 = new int[] { 61, 65, 66, 67, 68, 69 };
                // For rows 61 and 65 to 69, the value in column AV is compared with the value in
                // column BG of the same row.
                for (int j = 0; j < cthuec28c29.Length; j++)
                {
                    int[] bg = GeneralFunctions.ArrayCellId("BG_" + cthuec28c29[j]);
                    int[] ct = GeneralFunctions.ArrayCellId("AV_" + cthuec28c29[j]);
                    double value_bg = ConvertHelpers.ConvertToDouble(sheetView1.Cells[bg[1], bg[0]].Value);
                    double value_ct = ConvertHelpers.ConvertToDouble(sheetView1.Cells[ct[1], ct[0]].Value);
                    double sai_so = 0;
                    // The tolerance is 0.1% of the absolute BG value, capped at 5; e.g. BG = 1000
                    // allows 999 to 1001, BG = 10000 allows a difference of 5, and BG = 0 requires
                    // exactly 0.
                    sai_so = Math.Abs(value_bg) * 0.001 < 5 ? Math.Abs(value_bg) * 0.001 : 5;
                    HTKKFile.RemoveValidateBackGround(sheetView1, ct[1], ct[0]);
                    // Only absolute values are compared, so an AV value that matches BG in size
                    // but has the opposite sign still passes.
                    if (Math.Abs(value_ct) > (Math.Abs(value_bg) + sai_so) || Math.Abs(value_ct) < (Math.Abs(value_bg) - sai_so))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, ct[1], ct[0], msg2100);
                        idxColor = 2;
                    }
                }

                // Tra ket qua idxColor
                if (idxColor == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (idxColor == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;     
                #endregion      // ======================================================
                // ============================================================================
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Overwrites two unit nodes under HSoKhaiThue/CTieuTKhaiChinh, found by a path relative to
        /// xmlNode; a node that is not present is skipped without error.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                //ten_DonVi về Đô la Mỹ
                XmlNode xmlNote_ct2 = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/ten_DonVi");
                //ma_DonVi về USD
                XmlNode xmlNote_ct2a = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/ma_DonVi");
                if (xmlNote_ct2 != null)
                {
                    xmlNote_ct2.InnerText = "Đô la Mỹ";
                }
                if (xmlNote_ct2a != null)
                {
                    xmlNote_ct2a.InnerText = "USD";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
