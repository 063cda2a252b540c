/*
 * Drives sheet 0 of a FarPoint spread tax declaration. AutoBindData_0 fills default checkbox
 * values, CellChange_0 reassigns formulas in column AV when an AV input row is edited,
 * ButtonClick_0 stops the two receiver checkboxes from both being ticked, and isValidDuLieuTK runs
 * Validate_0 and turns tab colours into a pass or fail result. Each cell is named by a string
 * address such as "AV_59", parsed on each use by GeneralFunctions.ArrayCellId, and each call reads
 * element 1 of the result as the row and element 0 as the column. The class holds no state besides
 * these addresses; values, marks and colours all live in the spread, which is why Validate_0 must
 * run before the tab colours are read.
 */
namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    public class DkPthuMisaren011TT80Nckt251
    {
        /// <summary>
        /// Only four addresses are kept as fields: the two period checkboxes (O_30, Q_30) and the
        /// two receiver checkboxes (Q_51, Y_51). The other getters below hold their addresses as
        /// literals.
        /// </summary>
        private string cellId_ct01Val = "O_30";

        private string cellId_ct03Val = "Q_30";

        private string cellId_ct16_donvi = "Q_51";

        private string cellId_ct16_daily = "Y_51";

        private int[] CellId_ct01Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct01Val);
            }
        }

        private int[] CellId_ct03Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct03Val);
            }
        }

        private int[] CellId_ct16_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_donvi);
            }
        }

        private int[] CellId_ct16_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_daily);
            }
        }

        /// <summary>
        /// Start and end of the period, read as text in Validate_0. Each must be a dd/MM/yyyy date
        /// on or after 01/01/1900, and the start must not be later than the end.
        /// </summary>
        private int[] CellId_ctTuNgay
        {
            get
            {
                return GeneralFunctions.ArrayCellId("Y_23");
            }
        }

        private int[] CellId_ctDenNgay
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AM_23");
            }
        }

        /// <summary>
        /// Rows 59 to 69 of column AV are the cells whose formulas CellChange_0 sets. Rows 61 and
        /// 65 to 69 are also compared against column BG in Validate_0.
        /// </summary>
        private int[] CellId_ct26
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_59");
            }
        }

        private int[] CellId_ct27
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_60");
            }
        }

        private int[] CellId_ct28
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_61");
            }
        }

        private int[] CellId_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_62");
            }
        }

        private int[] CellId_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_63");
            }
        }

        private int[] CellId_ct31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_64");
            }
        }

        private int[] CellId_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_65");
            }
        }

        private int[] CellId_ct33
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_66");
            }
        }

        private int[] CellId_ct34
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_67");
            }
        }

        private int[] CellId_ct35
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_68");
            }
        }

        private int[] CellId_ct36
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_69");
            }
        }
        /// <summary>
        /// Optional tax code, checked with ValidateBase.CheckMaSoThue only when the cell text is
        /// non-empty.
        /// </summary>
        private int[] CellId_MaSoThueHDDK
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_49");
            }
        }

        /// <summary>
        /// The E cells are only passed to HTKKFile.GetMessage in Validate_0, and the text it
        /// returns is attached to each cell that Validate_0 marks pink.
        /// </summary>
        private int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_13");
            }
        }

        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_19");
            }
        }

        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_25");
            }
        }
        private int[] CellId_E26
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_26");
            }
        }

        private int[] CellId_E27
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_27");
            }
        }

        private int[] CellId_E28
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_28");
            }
        }
        #region AUTO_BIND_DATA
        /// <summary>
        /// Sets default checkbox values on sheet 0 from the period info and the shared taxpayer
        /// info, then calls GeneralFunctions.SaveAllCellTypeOfSheet for sheet 0.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Only "1" and "3" change the period checkboxes, each ticking one box and clearing
                // the other. Null or any other value leaves both boxes as they are.
                string periodValPeriod = PeriodInfo.TieuMucHachToanVal;
                //1: Trường hợp đối tượng khai thuế có nộp hồ sơ khai thuế điện tử nhưng không thuộc đối tượng theo mẫu tại điểm 3.17 Phụ lục I Thông tư 303/2016/TT-BTC
                //3: Trường hợp đối tượng khai thuế không thuộc đối tượng phải nộp hồ sơ khai thuế điện tử theo mẫu quy định tại mục 3.17 Phụ lục I Thông tư 303/2016/TT-BTC
                if (periodValPeriod != null)
                {
                    switch (periodValPeriod)
                    {
                        case "1":
                            sheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                            sheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            break;
                        case "3":
                            sheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                            break;
                    }

                }
                //Kiểm tra nếu không có thông tin đại lý thì bỏ chọn check đại lý thuế
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // With no agent tax code, both receiver cells go through ChangeValueCell with
                    // identical arguments, and this branch ticks neither box itself.
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    // Mặc định chọn đại lý thuế
                    if (!sheetInfo.IsReadDataFile) sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }
                // Reached after both branches. When an agent tax code is set, the branch above
                // ticks the agent box only while sheetInfo.IsReadDataFile is false and never
                // touches the unit box.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception exc)
            {
                // Logs under the current method's name and rethrows, so the caller still sees the
                // failure; every public method in this class ends with the same pattern.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }
        #endregion

        #region CELLL_CHANGE
        /// <summary>
        /// Reacts to an edit at (iRow, iCol) only while tab 0 is active. iCol must equal the AV
        /// column index plus one, and iRow is compared directly with the row numbers 59 to 69 from
        /// the AV addresses. An edited row that feeds several results reassigns each of their
        /// formulas, and SaveAllCellTypeOfSheet runs even when no formula changed.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int tabIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (tabIndex == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];
                    // Worked values: with AV61 = 10 and AV62 = 3, the ratio formula gives
                    // ROUND(3.333,2) = 3.33, and AV62 = 0 gives 0 instead of a division error.
                    // With AV64 = 100, the middle band covers AV62 above 120 up to 150; AV62 = 130
                    // and AV63 = 2 give 0.5 × (130 − 120) × 2 = 10.
                    string ct26Formula = "AV59-AV60";
                    string ct28Formula = "IF(AV62<>0,ROUND(AV61/AV62,2),0)";
                    string ct30Formula = "IF(AV66>0,AV66,AV67)";
                    string ct31Formula = "IF(AND(1.2*AV64<AV62,AV62<=1.5*AV64),ROUND(0.5*(AV62-1.2*AV64)*AV63,2),0)";
                    string ct32Formula = "IF(AV62>1.5*AV64,AV68+AV69,0)";
                    string ct33Formula = "IF(AV62>1.5*AV64,ROUND(0.5*(1.5*AV64-1.2*AV64)*AV63,2),0)";
                    string ct34Formula = "IF(AV62>1.5*AV64,ROUND(0.6*(AV62-1.5*AV64)*AV63,2),0)";
                    // AV61 (CellId_ct28) receives AV59-AV60. The blocks below put the ratio in
                    // AV63, the AV66/AV67 choice in AV65, the middle-band amount in AV66, the
                    // AV68+AV69 sum in AV67, and the two upper-band pieces in AV68 and AV69.
                    if (iRow >= 59 && iRow <= 60 && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = ct26Formula;
                    }
                    if (iRow >= 59 && iRow <= 62 && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = ct28Formula;
                    }
                    // AV65 takes AV66 when it is positive and otherwise AV67. For example, AV66 =
                    // 5 gives 5, while AV66 = 0 and AV67 = 7 give 7. Rows 66 to 69 are included
                    // because AV66 and AV67 feed it.
                    if (((iRow >= 59 && iRow <= 64) || (iRow >= 66 && iRow <= 69)) && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = ct30Formula;
                    }
                    if (iRow >= 59 && iRow <= 64 && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = ct31Formula;
                    }
                    // AV67 sums AV68 and AV69 only when AV62 exceeds 1.5 × AV64 and is 0
                    // otherwise. Edits on rows 68 and 69 therefore also reassign it.
                    if (((iRow >= 59 && iRow <= 64) || (iRow == 68 || iRow == 69)) && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = ct32Formula;
                    }
                    if (iRow >= 59 && iRow <= 64 && CellId_ct26[0] + 1 == iCol)
                    {
                        // Upper-band pieces: with AV64 = 100, AV62 = 170 and AV63 = 2, AV68 is 0.5
                        // × (150 − 120) × 2 = 30 and AV69 is 0.6 × (170 − 150) × 2 = 24, so AV67
                        // becomes 54.
                        sheetView.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = ct33Formula;
                    }
                    if (iRow >= 59 && iRow <= 64 && CellId_ct26[0] + 1 == iCol)
                    {
                        sheetView.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct34Formula;
                    }
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception exc)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }
        #endregion

        #region BUTTON_CLICK
        /// <summary>
        /// Acts only on a click at one of the two receiver cells while tab 0 is active. Clicks
        /// anywhere else do nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    var sheetView = winFpSpread.Sheets[0];
                    // Ticking one receiver box clears the other, which keeps the unit and agent
                    // choices mutually exclusive. Unticking a box leaves the other unchanged, so
                    // both can end up empty, and Validate_0 flags that case.
                    if(idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        bool isCheckDaily = Convert.ToBoolean(sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (isCheckDaily) sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        var isCheckDonVi = Convert.ToBoolean(sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (isCheckDonVi) sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception exc)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }
        #endregion

        #region VALIDATE
        /// <summary>
        /// Runs Validate_0 first, so tab 0 already carries its own colour. It then applies
        /// levelWarning, whose keys are tab indexes and whose values are levels 2, 1 or any other
        /// number, and returns false when tab 0 or tab 1 ends up pink.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //Validate
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                int k, v;
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    k = kvp.Key; v = kvp.Value;
                    // Level 2 always paints pink, and level 1 paints yellow only over white, so
                    // neither level lowers a colour. Any other level forces white, which clears a
                    // pink tab 0 left by Validate_0 if the map holds an entry for tab 0.
                    if (v == 2)       //pink
                    {
                        if (winFpSpread.TabStrip[k].BackColor != Color.Pink) winFpSpread.TabStrip[k].BackColor = Color.Pink;
                    }
                    else if (v == 1)  //yellow
                    {
                        if (winFpSpread.TabStrip[k].BackColor == Color.White) winFpSpread.TabStrip[k].BackColor = Color.Yellow;
                    }
                    else
                    {
                        winFpSpread.TabStrip[k].BackColor = Color.White;
                    }

                }

                // Indexes tab 1 as well as tab 0, so the spread must have at least two tabs. A
                // pink colour left on either tab, including one set earlier by Validate_0,
                // makes the declaration invalid.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink
                    || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                {
                    return false;
                }
                return true;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// Rechecks sheet 0 from scratch. Marks on each checked cell are cleared before that cell
        /// may be marked pink with a message from the E cells, and any failure raises levelTab1 to
        /// 2. Nothing here sets level 1, so tab 0 always ends pink or white.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Kiểm tra hợp lệ dữ liệu
                var sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                int levelTab1 = 0;

                string strE13Message = HTKKFile.GetMessage(sheetView, CellId_E13);
                string strE19Message = HTKKFile.GetMessage(sheetView, CellId_E19);
                string strE25Message = HTKKFile.GetMessage(sheetView, CellId_E25);
                string strE26Message = HTKKFile.GetMessage(sheetView, CellId_E26);
                string strE27Message = HTKKFile.GetMessage(sheetView, CellId_E27);
                string strE28Message = HTKKFile.GetMessage(sheetView, CellId_E28);
                // Convert.ToBoolean returns false for a null cell value, so an unset checkbox
                // counts as unticked.
                bool isCheckDonviKhacReceiver = Convert.ToBoolean(sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool isCheckDailyReceiver = Convert.ToBoolean(sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                // The receiver boxes are checked only when an agent tax code exists. Both ticked
                // gives the E25 message, neither ticked gives the E19 message, and exactly one
                // ticked clears both marks. Without an agent code, both marks are cleared whatever
                // the boxes hold.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isCheckDonviKhacReceiver && isCheckDailyReceiver)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0], strE25Message);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], strE25Message);
                        levelTab1 = 2;
                    }
                    else if (!isCheckDonviKhacReceiver && !isCheckDailyReceiver)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0], strE19Message);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], strE19Message);
                        levelTab1 = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                        HTKKFile.RemoveValidate(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                    HTKKFile.RemoveValidate(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                }

                string strTuNgay = sheetView.Cells[CellId_ctTuNgay[1], CellId_ctTuNgay[0]].Text;
                string strDenNgay = sheetView.Cells[CellId_ctDenNgay[1], CellId_ctDenNgay[0]].Text;
                bool isCheckValidTungay = false;
                bool isCheckValidDenngay = false;
                // Old marks on both date cells are cleared before the checks, so a corrected date
                // loses its pink colour on the next run.
                HTKKFile.RemoveValidate(sheetView, CellId_ctTuNgay[1], CellId_ctTuNgay[0]);
                HTKKFile.RemoveValidate(sheetView, CellId_ctDenNgay[1], CellId_ctDenNgay[0]);
                // An empty start date gives the E19 message. Text that fails the dd/MM/yyyy check
                // or falls before 01/01/1900 gives the E28 message. Only a date that passes sets
                // isCheckValidTungay, which the order check below needs.
                if (!string.IsNullOrEmpty(strTuNgay))
                {
                    DateTime dtTungay;
                    if (HTKKFormater.IsDateTime(strTuNgay, "dd/MM/yyyy", out dtTungay) && dtTungay >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture))
                    {
                        isCheckValidTungay = true;
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctTuNgay[1], CellId_ctTuNgay[0], strE28Message);
                        levelTab1 = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctTuNgay[1], CellId_ctTuNgay[0], strE19Message);
                    levelTab1 = 2;
                }

                if (!string.IsNullOrEmpty(strDenNgay))
                {
                    DateTime dtDenngay;
                    if (HTKKFormater.IsDateTime(strDenNgay, "dd/MM/yyyy", out dtDenngay) && dtDenngay >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture))
                    {
                        isCheckValidDenngay = true;
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctDenNgay[1], CellId_ctDenNgay[0], strE28Message);
                        levelTab1 = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctDenNgay[1], CellId_ctDenNgay[0], strE19Message);
                    levelTab1 = 2;
                }

                // The order check runs only when both dates passed. The strings are parsed again
                // because the earlier DateTime variables only exist inside their own blocks. A
                // start of 15/03/2024 with an end of 10/03/2024 marks both cells with E27.
                if (!string.IsNullOrEmpty(strDenNgay) && !string.IsNullOrEmpty(strTuNgay))
                {
                    if (isCheckValidTungay && isCheckValidDenngay)
                    {
                        DateTime dtTungay, dtDenngay;
                        if (HTKKFormater.IsDateTime(strTuNgay, "dd/MM/yyyy", out dtTungay) && HTKKFormater.IsDateTime(strDenNgay, "dd/MM/yyyy", out dtDenngay))
                        {
                            if (dtTungay > dtDenngay)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctTuNgay[1], CellId_ctTuNgay[0], strE27Message);
                                HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctDenNgay[1], CellId_ctDenNgay[0], strE27Message);
                                levelTab1 = 2;
                            }
                        }
                    }
                }

                string strMSTCertification = sheetView.Cells[CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0]].Text;
                HTKKFile.RemoveValidate(sheetView, CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0]);
                // An empty tax code cell passes with its mark cleared. A non-empty one that
                // CheckMaSoThue rejects gets the E13 message.
                if (!string.IsNullOrEmpty(strMSTCertification))
                {
                    if (!ValidateBase.CheckMaSoThue(strMSTCertification))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0], strE13Message);
                        levelTab1 = 2;
                    }
                }

                // Each listed AV row is compared with the BG cell on the same row. The tolerance
                // is 0.1% of |BG| capped at 5: BG = 2000 allows 2, so |AV| from 1998 to 2002
                // passes, while BG = 10000 allows 5 rather than 10.
                int[] rows = { 61, 65, 66, 67, 68, 69 };
                for (int i = 0; i < rows.Length; i++)
                {
                    var CellId_BGi = GeneralFunctions.ArrayCellId("BG_" + rows[i]);
                    var CellId_AVi = GeneralFunctions.ArrayCellId("AV_" + rows[i]);
                    double a = ConvertHelpers.ConvertToDouble(sheetView.Cells[CellId_BGi[1], CellId_BGi[0]].Value);
                    double b = ConvertHelpers.ConvertToDouble(sheetView.Cells[CellId_AVi[1], CellId_AVi[0]].Value);
                    double sai_so = 0;
                    sai_so = (Math.Abs(a) * 0.001 < 5) ? (Math.Abs(a) * 0.001) : 5;
                    // Uses RemoveValidateBackGround here, where the other checks use
                    // RemoveValidate.
                    HTKKFile.RemoveValidateBackGround(sheetView, CellId_AVi[1], CellId_AVi[0]);
                    // Only absolute values are compared, so AV = −2000 passes against BG = 2000. A
                    // mismatch marks the AV cell with the E26 message.
                    if (Math.Abs(b) > Math.Abs(a) + sai_so || Math.Abs(b) < Math.Abs(a) - sai_so)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_AVi[1], CellId_AVi[0], strE26Message);
                        levelTab1 = 2;
                    }
                }

                //Gán trạng thái cho tab
                if (levelTab1 == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelTab1 == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }
        #endregion
    }
}
