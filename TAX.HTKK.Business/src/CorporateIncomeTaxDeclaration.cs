/*
 * Drives the first sheet of a corporate income tax declaration held in a FarPoint spread: it fills
 * defaults when the form is bound, reacts to cell edits and checkbox clicks, and checks the
 * entered data before the form is accepted. AutoBindData_0 sets the accounting-subitem checkboxes,
 * number formats, agent checkboxes and currency lock. CellChange_0 and ButtonClick_0 keep the
 * AV_61 formula and the agent checkbox pair consistent while the user edits. isValidDuLieuTK calls
 * Validate_0, whose pink marks and tab colour it turns into a pass or fail. All working state
 * lives in spread cells and tab colours, addressed through cell-id strings that
 * GeneralFunctions.ArrayCellId turns into arrays.
 */
using System;
using FarPoint.Win.Spread;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Globalization;
using System.Reflection;
using System.Drawing;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state of its own beyond fixed cell-id strings, so every method reads and writes
    /// only the spread and info objects passed to it.
    /// </summary>
    public class CorporateIncomeTaxDeclaration
    {
        /// <summary>
        /// The three accounting-subitem checkboxes (O_30, Q_30, P_30) are set as a group in
        /// AutoBindData_0, with exactly one of them true for each known subitem value.
        /// </summary>
        private String cellId_ct01Val = "O_30";
        /// <summary>
        /// Each access parses the id string again. Wherever these arrays address sheet.Cells, index
        /// 1 is used as the row and index 0 as the column.
        /// </summary>
        private int[] CellId_ct01Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct01Val);
            }
        }

        private String cellId_ct02Val = "Q_30";
        private int[] CellId_ct02Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct02Val);
            }
        }

        private String cellId_ct03Val = "P_30";
        private int[] CellId_ct03Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct03Val);
            }
        }

        /// <summary>
        /// Receives the code text that AutoBindData_0 writes alongside whichever subitem checkbox
        /// it ticks.
        /// </summary>
        private int[] CellId_X31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_31");
            }
        }
        
        /// <summary>
        /// The two agent checkboxes in row 51. ButtonClick_0 keeps at most one of them ticked, and
        /// Validate_0 requires exactly one when an agent tax code is present.
        /// </summary>
        private string cellId_ct16_donvi = "Q_51";
        private int[] CellId_ct16_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct16_donvi);
            }
        }

        private string cellId_ct16_daily = "Y_51";
        private int[] CellId_ct16_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct16_daily);
            }
        }

        /// <summary>
        /// The period start and end cells, which Validate_0 reads as text in dd/MM/yyyy form.
        /// </summary>
        private int[] CellId_ctTuNgay
        {
            get
            {
                return GeneralFunctions.ArrayCellId("Y_23");
            }
        }

        /// <summary>
        /// Paired with CellId_ctTuNgay: a start date later than this end date marks both cells with
        /// the E_28 message.
        /// </summary>
        private int[] CellId_ctDenNgay
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AM_23");
            }
        }

        
        /// <summary>
        /// AV_59 and AV_60 are the two inputs of the ROUND formula that CellChange_0 writes into
        /// AV_61.
        /// </summary>
        private int[] CellId_ct27
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_59");
            }
        }

        
        private int[] CellId_ct28
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_60");
            }
        }

        
        /// <summary>
        /// AV_61 holds the rounded formula result. Validate_0 reads this same cell under the name
        /// ct27 and compares it with BG_61.
        /// </summary>
        private int[] CellId_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_61");
            }
        }

        /// <summary>
        /// BG_55 holds the currency code that drives number formats, formula rounding and the
        /// tolerance in Validate_0. P_55 is the cell the user edits to change the currency.
        /// </summary>
        private int[] CellId_MaLoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_55");
            }
        }

        /// <summary>
        /// CellChange_0 watches this cell to reapply formats and the rounding formula.
        /// AutoBindData_0 locks it when LoaiToKhai is "B".
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("P_55");
            }
        }

        /// <summary>
        /// Optional tax code. Validate_0 accepts it when empty and otherwise requires
        /// ValidateBase.CheckMaSoThue to pass.
        /// </summary>
        private int[] CellId_MaSoThueHDDK
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_49");
            }
        }

        #region Gia bao ve du lieu 
        /// <summary>
        /// Cells E_13 to E_29 hold the message texts that Validate_0 attaches to the cells it
        /// marks pink.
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

        private int[] CellId_E29
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_29");
            }
        }
        #endregion
        /// <summary>
        /// Fills defaults on sheet 0 after the form is loaded. ToKhaiInfo must have at least one
        /// sheet info, and PeriodInfo and TTinChung are read directly, so they must not be null.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                //Checkbox tieu muc hach toan
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    // Values "1", "2" and "3" each tick one box, clear the other two and write the
                    // matching code into X_31. Any other value matches no case and leaves all four
                    // cells as they are.
                    case "1":
                        sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                        sheet.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                        sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3752";
                        break;
                    case "2":
                        sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        sheet.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = true;
                        sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3802";
                        break;
                    case "3":
                        sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        sheet.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                        sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                        sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3952";
                        break;
                }

                //Dinh dang
                var numberArray = "AV_59###AV_61";
                // The currency code already in BG_55 is read first, so the cells named in
                // numberArray get the number style of that currency when the form opens.
                var pMoneyType = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheet, numberArray, pMoneyType);


                // With no agent tax code, both agent checkboxes are unticked by
                // ChangeValueCell.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0],
                     true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0],
                     true, "", false);
                }
                else
                {
                    // When sheetInfo.IsReadDataFile is false, the daily box is ticked by default.
                    // When it is true, the checkbox values already in the sheet are left
                    // unchanged.
                    if (!sheetInfo.IsReadDataFile)
                    {
                        //ct16 - đại lý thuế với tư cách đơn vị
                        sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                    }
                }

                // For this declaration type, the user cannot change the currency cell after
                // binding.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                // Runs after every change above, so whatever it records from sheet 0 reflects
                // them.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs under this method's name and rethrows, so the caller still sees the
                // failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// iRow and iCol are compared with the cell ids plus one, so here they are one-based. Only
        /// edits on sheet 0 change cells, but the save at the end runs whatever sheet is active.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var index = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];


                if (index == 0)
                {

                    var sheetSelect = winFpSpread.Sheets[0];

                    //Thay doi loai tien - Trinh bay dinh dang so; 
                    var formuCt29 = "ROUND(AV59*AV60/100,2)";
                    // A currency change reapplies the number formats for the new code and rewrites
                    // the AV_61 formula. formuCt29 starts at two decimals on every call and drops
                    // to zero only for VND. For example, AV59 = 1234.5 and AV60 = 10 give 123.45,
                    // or 123 under VND.
                    if (this.CellId_LoaiTien[1]+1 == iRow && this.CellId_LoaiTien[0]+1 == iCol)
                    {
                        var numberArray = "AV_59###AV_61";
                        var pMoneyType = sheetSelect.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheetSelect, numberArray, pMoneyType);

                        if (pMoneyType == "VND")
                        {
                            formuCt29 = "ROUND(AV59*AV60/100,0)";
                        }
                        sheetSelect.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = formuCt29;
                    }


                    // An edit to rows 59 or 60 in the AV column, the two cells the formula reads,
                    // rewrites the formula with the rounding for the currency currently in BG_55.
                    if ((iRow >= 59 && iRow <= 60) && CellId_ct29[0]+1 == iCol)
                    {
                        var pMoneyType = sheetSelect.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (pMoneyType == "VND")
                        {
                            formuCt29 = "ROUND(AV59*AV60/100,0)";
                        }
                        sheetSelect.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = formuCt29;
                    }

                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the two agent checkboxes exclusive. Ticking one unticks the other. Unticking one
        /// leaves the other as it is, so both can end up clear, and Validate_0 then marks that.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Unlike the arguments of CellChange_0, idxRow and idxCol are compared with the
                // ids directly, so they are zero-based.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];


                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Only a true value clears the other box. A false value changes nothing,
                        // so unticking never ticks the other box.
                        var val = Convert.ToBoolean(sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (val) sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        var val = Convert.ToBoolean(sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (val) sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }



                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region Ghi nhan loi du lieu

        /// <summary>
        /// Runs Validate_0 and then recolours the tabs listed in levelWarning, where the value
        /// is the warning level. The form is accepted only if neither tab 0 nor tab 1 ends up pink,
        /// so the spread must have at least two tabs.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 runs first and leaves tab 0 pink or white, and the loop below can
                // then raise or reset that colour.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                int key, val;

                // Level 2 makes the tab pink. Level 1 makes it yellow only if it is still white,
                // so a pink tab stays pink. Any other value resets the tab to white, which also
                // clears a pink tab 0 left by Validate_0 when levelWarning holds such an entry for
                // key 0. For example, {1: 1} on a white tab 1 turns that tab yellow, and the
                // method still returns true.
                foreach (var item in levelWarning)
                {
                    key = item.Key;
                    val = item.Value;
                    if (val == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink) winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (val == 1 && winFpSpread.TabStrip[key].BackColor == Color.White) winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    else if (val != 1 && val != 2) winFpSpread.TabStrip[key].BackColor = Color.White;
                }
                // A yellow tab does not block acceptance; only pink on tab 0 or tab 1 gives false.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink) return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gia bảo về dữ liệu khi log tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Every failed check sets level to 2, and at the end level decides the colour of
                // tab 0.
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int level = 0;

                // The message texts are read from the sheet once here and then attached to each
                // cell that a check marks pink.
                string E_13 = HTKKFile.GetMessage(sheet, CellId_E13);
                string E_19 = HTKKFile.GetMessage(sheet, CellId_E19);

                string E_25 = HTKKFile.GetMessage(sheet, CellId_E25);
                string E_26 = HTKKFile.GetMessage(sheet, CellId_E26);
                string E_27 = HTKKFile.GetMessage(sheet, CellId_E27);
                string E_28 = HTKKFile.GetMessage(sheet, CellId_E28);
                string E_29 = HTKKFile.GetMessage(sheet, CellId_E29);

                bool ct16_donvi = Convert.ToBoolean(sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool ct16_daily = Convert.ToBoolean(sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                // With an agent tax code, exactly one agent box must be ticked. Both ticked puts
                // the E_25 message on both cells, neither ticked puts E_19 on both, and exactly
                // one ticked clears earlier marks.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (ct16_donvi && ct16_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], E_25);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], E_25);
                        level = 2;
                    }
                    else if (!ct16_donvi && !ct16_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], E_19);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], E_19);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                        HTKKFile.RemoveValidate(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                    }
                }
                else
                {
                    // Without an agent code, the boxes are not checked and any earlier marks on
                    // them are cleared.
                    HTKKFile.RemoveValidate(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                    HTKKFile.RemoveValidate(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);

                }

                //Kiểm tra thông tin về nhận bàn giao có ngày tháng hay không
                var ctTuNgay = sheet.Cells[CellId_ctTuNgay[1], CellId_ctTuNgay[0]].Text;
                var ctDenNgay = sheet.Cells[CellId_ctDenNgay[1], CellId_ctDenNgay[0]].Text;

                var tungay = false;
                var densngay = false;

                // Both date cells are cleared before they are checked, so a mark from an earlier
                // run disappears once the value is corrected.
                HTKKFile.RemoveValidate(sheet, CellId_ctTuNgay[1], CellId_ctTuNgay[0]);
                HTKKFile.RemoveValidate(sheet, CellId_ctDenNgay[1], CellId_ctDenNgay[0]);

                DateTime dateFrom;
                // An empty date gets the E_19 message. Text that is not in dd/MM/yyyy form, or a
                // date before 01/01/1900, gets E_29. For example, 31/12/1899 fails and 01/01/1900
                // passes.
                if (!string.IsNullOrEmpty(ctTuNgay))
                {
                    if (HTKKFormater.IsDateTime(ctTuNgay, "dd/MM/yyyy", out dateFrom)
                         && (dateFrom >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture)))
                    {
                        tungay = true;
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctTuNgay[1], CellId_ctTuNgay[0], E_29);
                        level = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctTuNgay[1], CellId_ctTuNgay[0], E_19);
                    level = 2;
                }

                DateTime dateTo;
                if (!string.IsNullOrEmpty(ctDenNgay))
                {
                    if (HTKKFormater.IsDateTime(ctDenNgay, "dd/MM/yyyy", out dateTo)
                         && (dateTo >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture)))
                    {
                        densngay = true;
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctDenNgay[1], CellId_ctDenNgay[0], E_29);
                        level = 2;
                    }

                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctDenNgay[1], CellId_ctDenNgay[0], E_19);
                    level = 2;
                }

                // The order check runs only when both dates parsed. Both are parsed again here so
                // that dateFrom and dateTo are both set for the comparison. A start one day after
                // the end marks both cells with E_28; equal dates pass.
                if (!string.IsNullOrEmpty(ctDenNgay) && !string.IsNullOrEmpty(ctTuNgay))
                {
                    if (tungay && densngay)
                    {
                        HTKKFormater.IsDateTime(ctTuNgay, "dd/MM/yyyy", out dateFrom);
                        HTKKFormater.IsDateTime(ctDenNgay, "dd/MM/yyyy", out dateTo);
                        if (dateFrom > dateTo)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctTuNgay[1], CellId_ctTuNgay[0], E_28);
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctDenNgay[1], CellId_ctDenNgay[0], E_28);
                            level = 2;
                        }
                    }
                }
                //Kiểm tra mã số thuế HĐDK
                string mstHDDK = sheet.Cells[CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0]].Text;
                // The mark is cleared first. An empty code is accepted, and a non-empty code that
                // fails CheckMaSoThue gets the E_13 message.
                HTKKFile.RemoveValidate(sheet, CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0]);
                if (!string.IsNullOrEmpty(mstHDDK))
                {
                    if (!ValidateBase.CheckMaSoThue(mstHDDK))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0], E_13);
                        level = 2;
                    }
                }

                // AV_61 must lie within a tolerance band around BG_61. Missing or non-numeric
                // values are passed through ConvertHelpers.ConvertToDouble before the comparison.
                var maLoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                var ct27judge = GeneralFunctions.ArrayCellId("BG_61");
                var ct27 = GeneralFunctions.ArrayCellId("AV_61");
                double ct27Judge = ConvertHelpers.ConvertToDouble(sheet.Cells[ct27judge[1], ct27judge[0]].Value);
                double giatriHDDK = ConvertHelpers.ConvertToDouble(sheet.Cells[ct27[1], ct27[0]].Value);
                double quypham = 0;
                if (maLoaiTien != "VND")
                {
                    // The allowed gap is 0.1% of |BG_61|, capped at 5 for other currencies and
                    // 100000 for VND. For example, BG_61 = 2,000,000 under VND gives a gap of
                    // 2,000, so values from 1,998,000 to 2,002,000 pass. BG_61 = 10,000 in another
                    // currency gives 10, which is capped to 5.
                    quypham = (Math.Abs(ct27Judge) * 0.001 < 5) ? Math.Abs(ct27Judge) * 0.001 : 5;
                }
                else
                {
                    quypham = (Math.Abs(ct27Judge) * 0.001 < 100000) ? Math.Abs(ct27Judge) * 0.001 : 100000;
                }
                HTKKFile.RemoveValidateBackGround(sheet, ct27[1], ct27[0]);
                // Only absolute values are compared, so the sign of AV_61 does not matter. A value
                // outside the band gets E_26 for other currencies or E_27 for VND.
                if (Math.Abs(giatriHDDK) > Math.Abs(ct27Judge) + quypham || Math.Abs(giatriHDDK) < Math.Abs(ct27Judge) - quypham)
                {
                    if (maLoaiTien != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, ct27[1], ct27[0], E_26);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, ct27[1], ct27[0], E_27);
                    }
                    level = 2;
                }
                // Tab 0 ends pink when any check above failed and white otherwise. isValidDuLieuTK
                // may change this colour afterwards.
                if (level == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
    }
}
