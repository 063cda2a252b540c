/*
 * Drives the first sheet of a spreadsheet-based return form through five steps. It pre-fills
 * option boxes and a code cell from the period's sub-item value, keeps the currency-dependent
 * formula of item [29] in step with edits, makes the two item [16] boxes mutually exclusive, and
 * validates the sheet. Every cell is addressed through a string id such as "AV_61", which
 * GeneralFunctions.ArrayCellId turns into an array whose element [1] is used as the row and
 * element [0] as the column. AutoBindData_0 is the setup step, and CellChange_0 and ButtonClick_0
 * react to user edits. Validate_0 marks faulty cells pink and colours tab 0, and isValidDuLieuTK
 * runs it, applies per-tab warning levels and decides whether the return passes.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

#endregion

namespace TAX.HTKK.Business
{
    public class CorporateTaxReturnForm3
    {
        #region Task 54792
        /// <summary>
        /// The three option cells that AutoBindData_0 sets; for sub-item values "1", "2" or "3",
        /// exactly one of them is ticked. The id strings are kept apart from the int[] properties,
        /// and each property read parses its string again.
        /// </summary>
        private string cellId_ct01Val = "O_30";
        private int[] CellId_ct01Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct01Val);
            }
        }
        private string cellId_ct02Val = "Q_30";
        private int[] CellId_ct02Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct02Val);
            }
        }
        private string cellId_ct03Val = "P_30";
        private int[] CellId_ct03Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct03Val);
            }
        }
        /// <summary>
        /// Code cell that AutoBindData_0 fills with a fixed text, chosen together with the ticked
        /// option box.
        /// </summary>
        private int[] CellId_X31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_31");
            }
        }
        /// <summary>
        /// The two item [16] check boxes. ButtonClick_0 keeps at most one of them ticked, and
        /// Validate_0 requires exactly one ticked when an agent tax code is present.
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
        /// Start and end date cells. Validate_0 requires both to be dd/MM/yyyy dates not before its
        /// fixed lower bound, with the start not after the end.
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
        /// Items [27] to [29] sit in one column on consecutive rows. The formula that CellChange_0
        /// writes into [29] multiplies the cells of [27] and [28] (AV59 and AV60) and divides by
        /// 100.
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
        private int[] CellId_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_61");
            }
        }
        /// <summary>
        /// BG_55 holds the currency code text that is compared with "VND"; P_55 is the currency
        /// cell whose edit triggers reformatting in CellChange_0.
        /// </summary>
        private int[] CellId_MaLoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_55");
            }
        }
        private int[] CellId_LoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("P_55");
            }
        }
        /// <summary>
        /// Optional tax code; Validate_0 checks it with ValidateBase.CheckMaSoThue only when it is
        /// not empty.
        /// </summary>
        private int[] CellId_MaSoThueHDDK
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_49");
            }
        }
        /// <summary>
        /// Message cells that Validate_0 reads before any check; the pink marks it sets take their
        /// text from these cells.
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
        /// <summary>
        /// Prepares sheet 0 after data has been bound: it ticks an option box, formats the amount
        /// cells for the currency, sets up the [16] boxes for the agent case, locks the currency
        /// cell for type "B", and finally saves the sheet's cell types. It expects at least one
        /// sheet and one SheetInfo.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

                var sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                var tieuMuc = PeriodInfo.TieuMucHachToanVal;
                // Any value other than "1", "2" or "3", including null, matches no case, so the
                // option boxes and the code cell keep whatever they already hold.
                switch (tieuMuc)
                {
                    case "1": // 75% trên DT của 6 tháng trước - sản xuất công nghiệp, thương mại, dịch vụ
                        sheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                        sheetView.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                        sheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3752";
                        break;
                    case "2": // 80% trên số thuế phải nộp TNDN NTT năm 2021 - sản xuất công nghiệp, thương mại, dịch vụ
                        sheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        sheetView.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = true;
                        sheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3802";
                        break;
                    case "3": // 75% trên số thuế phải nộp TNDN NTT quý IV năm 2021 - sản xuất công nghiệp, thương mại, dịch vụ
                        sheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        sheetView.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                        sheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                        sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3952";
                        break;
                }
                // [link 10] format việt nhật
                var cellRange = "AV_59###AV_61";
                // Formats AV_59 to AV_61 by the current currency code, so loaded values show in
                // the right format before the user edits anything.
                var tienNT = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheetView, cellRange, tienNT);
                // Thông tin đại lý thuế cho phép đánh dấu check vào chỉ tiêu [16] hay không
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // With no agent tax code, both [16] cells are passed to ChangeValueCell with
                    // the same arguments; Validate_0 also skips the [16] check in this case.
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0],
                        true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0],
                        true, "", false);
                }
                else
                {
                    // With an agent, the agent box is ticked by default only for a fresh form, so
                    // a return read from a data file keeps its stored ticks.
                    if (!sheetInfo.IsReadDataFile)
                        sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                // For type "B" the currency cell P_55 is locked, so CellChange_0's currency
                // branch cannot fire from user edits.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheetView.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                //[Task 56587] Cat nham loai layout giao dien khong duoc hien thi ra header
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs the failure under the method name and rethrows it, so the caller still sees
                // the exception.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reacts to a changed cell. iRow and iCol are compared with the cell ids plus one, so here
        /// they count from one. A change to the currency cell reformats the amounts and rewrites
        /// the [29] formula; a change to rows 59 or 60 in the [29] column rewrites the formula
        /// only.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The logic below runs only while sheet 0 is active, but the cell types of sheet 0
                // are saved whatever tab is active.
                var tabNumb = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // chỉ tiêu [29]
                if (tabNumb == 0)
                {
                    FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];
                    // Default rounding is to two decimals, and VND switches it to whole units.
                    // Example: AV59 = 1234.56 and AV60 = 15 give 185.184, which becomes 185.18; in
                    // VND, AV59 = 1,000,005 and AV60 = 10 give 100000.5, which becomes 100001.
                    var formula = "ROUND(AV59*AV60/100,2)";
                    // Cell thay đổi loại tiền
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        // format theo nghiêp vụ trong document [1.1.5.3] để phân nhóm tiền VNĐ, USD, NT.
                        var cellRange = "AV_59###AV_61";
                        // The code is read from BG_55 after the edit to P_55, so the format and
                        // rounding follow the newly chosen currency.
                        var tienNT = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheetView, cellRange, tienNT);
                        if (tienNT == "VND")
                        {
                            formula = "ROUND(AV59*AV60/100,0)";
                        }
                        // The formula is rewritten on every currency change, so switching back
                        // from VND restores two-decimal rounding.
                        sheetView.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = formula;
                    }

                    // [link 10] Cells 59 => 60
                    if (iRow >= 59 && iRow <= 60 && CellId_ct29[0] + 1 == iCol)
                    {
                        // The currency is read again here instead of reusing the branch above,
                        // because this branch can fire on its own when [27] or [28] is edited.
                        var tienNT = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (tienNT == "VND")
                        {
                            formula = "ROUND(AV59*AV60/100,0)";
                        }
                        sheetView.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = formula;
                    }
                }
                //[Task 56587] Cat nham loai layout giao dien khong duoc hien thi ra header
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Makes the two [16] boxes act like radio buttons. Ticking one clears the other, and
        /// unticking one leaves the other unchanged, so both can end up empty; Validate_0
        /// catches that case. idxRow and idxCol are 0-based here, unlike CellChange_0.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Clicks while another sheet is active are ignored. The value read below is the
                // state after the click; Convert.ToBoolean turns an empty (null) cell into false.
                if (winFpSpread.ActiveSheetIndex == 0) //Chỉ tiêu [16], Thông tin chung, sheet[0]
                {
                    FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];

                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Only a tick on the agent box clears the other box. An untick changes
                        // nothing, which is why both boxes can end up empty.
                        bool isNhaCungCap = Convert.ToBoolean(sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (isNhaCungCap)
                            sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool isNguoiNopThue = Convert.ToBoolean(sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (isNguoiNopThue)
                            sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs under the method name and rethrows, matching the other entry points.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <param name="levelWarning">
        /// 0 mặc định validate ok
        /// 1 valid không pass
        /// 2 fatal
        /// </param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // levelWarning maps a tab index to a level. The result is false when tab 0 or tab 1
            // ends up pink, so the tab strip must have at least two tabs or the lookup throws,
            // which is logged and rethrown.
            try
            {
                // Validate_0 colours tab 0 first. The loop below then overrides tab colours
                // from levelWarning, so an entry for tab 0 wins over the fresh result.
                this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                int tabNumb;
                int levelWarn;
                var allLever = levelWarning;
                // Example: an entry {1: 1} turns tab 1 yellow only if it is white, while {0: 0}
                // whitens tab 0 even after Validate_0 has just made it pink.
                foreach (var lever in allLever)
                {
                    tabNumb = lever.Key;
                    levelWarn = lever.Value;
                    // A level-1 tab becomes yellow only when it is currently white; a tab already
                    // coloured keeps its colour for levels 1 and 2, and level 0 clears any colour.
                    if (levelWarn == 2)
                        winFpSpread.TabStrip[tabNumb].BackColor = Color.Pink;
                    else if (levelWarn == 1 && winFpSpread.TabStrip[tabNumb].BackColor == Color.White)
                        winFpSpread.TabStrip[tabNumb].BackColor = Color.Yellow;
                    else if (levelWarn != 1 && levelWarn != 2)
                        winFpSpread.TabStrip[tabNumb].BackColor = Color.White;
                }
                // Tab 1 takes its colour only from its earlier state or from levelWarning, since
                // Validate_0 colours only tab 0.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink ||
                    winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the sheet-0 checks in a fixed order: the [16] boxes, the dates, the optional tax
        /// code, and the [29] tolerance. Each check first clears old marks on its own cells, so a
        /// cell fixed since the last run loses its pink mark. Any failure sets the level to 2,
        /// which makes tab 0 pink; otherwise tab 0 is set to white.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Initial
                int levelWarning = 0;
                // All seven messages are read up front, even though a given run may use none of
                // them.
                string message_1 = HTKKFile.GetMessage(sheetView, CellId_E13);
                string message_2 = HTKKFile.GetMessage(sheetView, CellId_E19);
                string message_3 = HTKKFile.GetMessage(sheetView, CellId_E25);
                string message_4 = HTKKFile.GetMessage(sheetView, CellId_E26);
                string message_5 = HTKKFile.GetMessage(sheetView, CellId_E27);
                string message_6 = HTKKFile.GetMessage(sheetView, CellId_E28);
                string message_7 = HTKKFile.GetMessage(sheetView, CellId_E29);
                // The check below treats both boxes the same way, so only the count of ticked
                // boxes matters.
                bool isNhaCungCap = Convert.ToBoolean(sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool isNguoiNopThue = Convert.ToBoolean(sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                #region Validate cba2
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))//Trường hợp file tờ khai không có đại lý thuế thì bỏ qua validate chi tiêu [16]
                {
                    // Both ticked gives message_3 on both cells, neither ticked gives message_2,
                    // and exactly one ticked clears both marks.
                    if (isNhaCungCap && isNguoiNopThue)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0]
                            , message_3, HTKKConstant.INDEX_0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0]
                            , message_3, HTKKConstant.INDEX_0);
                        levelWarning = 2;
                    }
                    else if (!isNhaCungCap && !isNguoiNopThue)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0]
                            , message_2, HTKKConstant.INDEX_0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0]
                                                        , message_2, HTKKConstant.INDEX_0);
                        levelWarning = 2;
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
                #endregion

                #region Validate cba3
                // Dates are compared as text cells, so an empty cell is caught by
                // string.IsNullOrEmpty before any parsing.
                var tuNgay = sheetView.Cells[CellId_ctTuNgay[1], CellId_ctTuNgay[0]].Text;
                var denNgay = sheetView.Cells[CellId_ctDenNgay[1], CellId_ctDenNgay[0]].Text;
                var validateTuNgay = false;
                var validateDenNgay = false;
                // Marks are cleared before the checks, so when both dates fail, each cell keeps
                // only the mark set by this run.
                HTKKFile.RemoveValidate(sheetView, CellId_ctTuNgay[1], CellId_ctTuNgay[0]);
                HTKKFile.RemoveValidate(sheetView, CellId_ctDenNgay[1], CellId_ctDenNgay[0]);
                DateTime tuNgayDate, denNgayDate;
                // Empty gives message_2; text that fails dd/MM/yyyy parsing or lies before the
                // lower bound gives message_7.
                if (!string.IsNullOrEmpty(tuNgay))
                {
                    if (HTKKFormater.IsDateTime(tuNgay, "dd/MM/yyyy", out tuNgayDate)
                        && tuNgayDate >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                    { validateTuNgay = true; }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctTuNgay[1], CellId_ctTuNgay[0]
                             , message_7, HTKKConstant.INDEX_0);
                        levelWarning = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctTuNgay[1], CellId_ctTuNgay[0]
                         , message_2, HTKKConstant.INDEX_0);
                    levelWarning = 2;
                }
                if (!string.IsNullOrEmpty(denNgay))
                {
                    if (HTKKFormater.IsDateTime(denNgay, "dd/MM/yyyy", out denNgayDate)
                        && denNgayDate >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                    { validateDenNgay = true; }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctDenNgay[1], CellId_ctDenNgay[0]
                         , message_7, HTKKConstant.INDEX_0);
                        levelWarning = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctDenNgay[1], CellId_ctDenNgay[0]
                         , message_2, HTKKConstant.INDEX_0);
                    levelWarning = 2;
                }
                // validate ngày tháng năm đúng khi cả 2 cell đều nhập
                if (!string.IsNullOrEmpty(denNgay)
                    && !string.IsNullOrEmpty(tuNgay))
                {
                    // The range check runs only when both dates passed on their own, so a bad date
                    // never also gets the message_6 mark. Example: a start on the 15th and an end
                    // on the 1st of the same month mark both cells with message_6.
                    if (validateTuNgay == true && validateDenNgay == true)
                    {
                        HTKKFormater.IsDateTime(tuNgay, "dd/MM/yyyy", out tuNgayDate);
                        HTKKFormater.IsDateTime(denNgay, "dd/MM/yyyy", out denNgayDate);
                        if (tuNgayDate > denNgayDate)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctTuNgay[1], CellId_ctTuNgay[0]
                                , message_6, HTKKConstant.INDEX_0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ctDenNgay[1], CellId_ctDenNgay[0]
                                , message_6, HTKKConstant.INDEX_0);
                            levelWarning = 2;
                        }
                    }
                }
                #endregion

                #region Validate MaSoThueHDDK
                // An empty tax code is allowed and only has its old mark cleared; any other text
                // must pass CheckMaSoThue or gets message_1.
                var maSoThueHDKD = sheetView.Cells[CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0]].Text;
                HTKKFile.RemoveValidate(sheetView, CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0]);
                // validate mã số thuế vào hợp đồng kinh doanh (Bỏ khi = NULL)
                if (!string.IsNullOrEmpty(maSoThueHDKD))
                {
                    if (!ValidateBase.CheckMaSoThue(maSoThueHDKD))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_MaSoThueHDDK[1], CellId_MaSoThueHDDK[0]
                             , message_1, HTKKConstant.INDEX_0);
                        levelWarning = 2;
                    }
                }
                #endregion

                #region Validate ct29
                // Checks AV_61 (item [29]) against the value in BG_61, allowing a tolerance of
                // 0.1% of |BG_61|, capped by currency.
                var tienNT = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                var BG61Arr = GeneralFunctions.ArrayCellId("BG_61");
                var AV61Arr = GeneralFunctions.ArrayCellId("AV_61");
                double ct28Tmp = ConvertHelpers.ConvertToDouble(sheetView.Cells[BG61Arr[1], BG61Arr[0]].Value);
                double ct29Tmp = ConvertHelpers.ConvertToDouble(sheetView.Cells[AV61Arr[1], AV61Arr[0]].Value);
                double sai_lech = 0;
                if (tienNT != "VND")
                {
                    // Example: with |BG_61| = 10,000 outside VND, 10 exceeds the cap, so the
                    // tolerance is 5 and the accepted band is 9,995 to 10,005. In VND, 2,000,000
                    // gives 2,000, under the 100,000 cap, so the band is 1,998,000 to 2,002,000.
                    sai_lech = Math.Abs(ct28Tmp) * 0.001 < 5 ? Math.Abs(ct28Tmp) * 0.001 : 5;
                }
                else
                {
                    sai_lech = Math.Abs(ct28Tmp) * 0.001 < 100000 ? Math.Abs(ct28Tmp) * 0.001 : 100000;
                }
                // The old background is cleared before the comparison, so a value back inside the
                // band loses its earlier pink mark.
                HTKKFile.RemoveValidateBackGround(sheetView, AV61Arr[1], AV61Arr[0]);
                // Absolute values are compared, so a negative AV_61 passes when its magnitude is
                // in the band. With BG_61 at zero the tolerance is zero, and AV_61 must be exactly
                // zero.
                if (Math.Abs(ct29Tmp) > (Math.Abs(ct28Tmp) + sai_lech) || Math.Abs(ct29Tmp) < (Math.Abs(ct28Tmp) - sai_lech))
                {
                    if (tienNT != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, AV61Arr[1], AV61Arr[0],
                            message_4, HTKKConstant.INDEX_0);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, AV61Arr[1], AV61Arr[0],
                            message_5, HTKKConstant.INDEX_0);
                    }
                    levelWarning = 2;
                }
                #endregion

                //Initial tab color
                if (levelWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Logs under the method name and rethrows, so the tab colour is left as it was
                // when the failure happened.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
