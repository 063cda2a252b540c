/*
 * Drives sheet 0 of a FarPoint spreadsheet form: it fills defaults, reacts to edits and button
 * clicks, and validates the sheet before it is accepted. AutoBindData_0 sets checkboxes and text
 * from the period and general info, reformats the amount cells for the currency code and saves
 * cell types. CellChange_0 points the formulas of eight amount cells at column BN, or at column BO
 * when the currency code is VND. ButtonClick_0 unchecks one payment checkbox when the other is
 * checked. Validate_0 marks failing cells pink and colours tab 0. isValidDuLieuTK runs it, applies
 * extra per-tab warning levels and returns false when tab 0 or tab 1 is pink. Cell ids such as
 * "O_30" become int pairs through GeneralFunctions.ArrayCellId, and element 1 is always used as
 * the row and element 0 as the column.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class ReceiptDeclarationForm
    {
        #region Khai công cell thông dụng cho bản tờ khai

        // Thông tin chung
        private int[] CellId_ct01Val { get { return GeneralFunctions.ArrayCellId(cellId_ct01Val); } }
        private int[] CellId_ct03Val { get { return GeneralFunctions.ArrayCellId(cellId_ct03Val); } }
        private string cellId_ct01Val = "O_30";
        private string cellId_ct03Val = "Q_30";
        private string cellId_ct16_donvi = "S_69";
        private string cellId_ct16_daily = "AC_69";
        private int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); } }
        private int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); } }
        /// <summary>
        /// These two ids are resolved once, when the object is built, unlike the property-based ids
        /// around them.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");

        // Tiền tệ
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_78"); } }
        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BN_78"); } }
        private int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }
        // Format cell theo loại tiền tệ
        private string cellFormat = "BC_124###BC_125###BC_126###BC_127###BC_128###BC_129###BC_130###BC_131###BC_132###BC_133###BC_134###BC_135###BC_136";

        /// <summary>
        /// Eight of the thirteen cells listed in cellFormat. CellChange_0 rewrites their formulas,
        /// and Validate_0 compares their values with column BN or BO on the same row number.
        /// </summary>
        private int[] CellId_ct32 { get { return GeneralFunctions.ArrayCellId("BC_124"); } }
        private int[] CellId_ct33 { get { return GeneralFunctions.ArrayCellId("BC_125"); } }
        private int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId("BC_126"); } }
        private int[] CellId_ct35 { get { return GeneralFunctions.ArrayCellId("BC_127"); } }
        private int[] CellId_ct36 { get { return GeneralFunctions.ArrayCellId("BC_128"); } }
        private int[] CellId_ct37 { get { return GeneralFunctions.ArrayCellId("BC_129"); } }
        private int[] CellId_ct41a { get { return GeneralFunctions.ArrayCellId("BC_134"); } }
        private int[] CellId_ct43 { get { return GeneralFunctions.ArrayCellId("BC_136"); } }
        // Msg Validate Việt Nam đồng
        private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
        /// <summary>
        /// Cells that hold message text; Validate_0 reads E19, E25, E32 and E33 through
        /// HTKKFile.GetMessage.
        /// </summary>
        private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
        private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        private int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }
        private int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }
        private int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }
        private int[] CellId_E32 { get {return GeneralFunctions.ArrayCellId("E_32"); } }
        private int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }
        #endregion

        /// <summary>
        /// Fills default values on sheet 0 when the form is bound. It expects at least one sheet in
        /// the spread and at least one entry in ToKhaiInfo.SheetInfos. Any exception is logged
        /// under this method's name and thrown on.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Only "1" and "3" set the two exclusive checkboxes and the X31 text. Any other
                // value leaves those cells as they were.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "1":
                        {
                            sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                            sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3756";
                        }
                        break;
                    case "3":
                        {
                            sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                            sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3956";
                        }
                        break;
                }

                // Without an agent tax code, both payment choices are cleared, so neither
                // option is preselected.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    // Nếu không phải đọc file thì gán default giá trị cho CellId_ct16_daily = true(đồng ý đại lý nộp thay)
                    if (!sInfo.IsReadDataFile)
                        sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }
                // The name and the code are written together and only when a code exists. An empty
                // code leaves whatever those cells already hold.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan)) {
                    sheet.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheet.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
                // Change Format cell theo loại tiền tệ
                string LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // The currency code is read from the code cell BN_78, not from the selection cell
                // P_78. All thirteen cells listed in cellFormat are then reformatted for that
                // code.
                GeneralFunctions.changFormatCell(sheet, cellFormat, LoaiTien);

                // For declaration type "B" the currency selection cell is locked, so the currency
                // cannot be changed there.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // Tờ khai bổ sung
                    sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                // Runs last, so the saved cell types reflect the values, formats and locks set
                // above.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs under the name of the running method, then passes the same exception to the
                // caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reacts to an edit. iRow and iCol are compared with zero-based ids plus one, so they are
        /// one-based. Every call starts each formula target in column BN and switches it to BO only
        /// when the currency code is VND, so a formula is rebuilt from scratch and not from its
        /// earlier value. Cell types are saved even when another sheet is active.
        /// </summary>
        public void CellChange_0 (FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol) {
            try {
                int sheetID = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetID == 0) {
                    FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                    // These are A1-style references. "BN124" becomes the formula of cell BC_124,
                    // so that cell mirrors BN124, or BO124 for VND.
                    String cellId_ct32 = "BN124";
                    String cellId_ct33 = "BN125";
                    String cellId_ct34 = "BN126";
                    String cellId_ct35 = "BN127";
                    String cellId_ct36 = "BN128";
                    String cellId_ct37 = "BN129";
                    String cellId_ct41a = "BN134";
                    String cellId_ct43 = "BN136";
                    // Editing the currency selection reformats the amount cells and repoints all
                    // eight formulas at once. Example: when BN_78 reads VND, BC_125 gets the
                    // formula "BO125"; for any other code it gets "BN125" again.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        String LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheet, cellFormat, LoaiTien);
                        if (LoaiTien == "VND")
                        {
                            cellId_ct32 = "BO124";
                            cellId_ct33 = "BO125";
                            cellId_ct34 = "BO126";
                            cellId_ct35 = "BO127";
                            cellId_ct36 = "BO128";
                            cellId_ct37 = "BO129";
                            cellId_ct41a = "BO134";
                            cellId_ct43 = "BO136";
                        }
                        sheet.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = cellId_ct32;
                        sheet.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = cellId_ct33;
                        sheet.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = cellId_ct34;
                        sheet.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = cellId_ct35;
                        sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = cellId_ct36;
                        sheet.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = cellId_ct37;
                        sheet.Cells[CellId_ct41a[1], CellId_ct41a[0]].Formula = cellId_ct41a;
                        sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = cellId_ct43;
                    }
                    // All eight ids share column BC, so every block below tests the same column
                    // and differs only in its rows. Each block rereads the currency code at that
                    // moment. The row sets overlap, so one edit at row 113 rebuilds seven of the
                    // eight formulas, all except ct37.
                    if ((iRow == 113 || iRow == 114 || iRow == 120) && CellId_ct33[0] + 1 == iCol) {
                        string LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (LoaiTien == "VND") {
                            cellId_ct33 = "BO125";
                        }
                        sheet.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = cellId_ct33;
                    }
                    if ((iRow == 113 || iRow == 116 || iRow == 121) && CellId_ct34[0] + 1 == iCol) {
                        string LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (LoaiTien == "VND") {
                            cellId_ct34 = "BO126";
                        }
                        sheet.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = cellId_ct34;
                    }
                    if ((iRow == 113 || iRow == 117 || iRow == 122) && CellId_ct35[0] + 1 == iCol) {
                        string LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (LoaiTien == "VND") {
                            cellId_ct35 = "BO127";
                        }
                        sheet.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = cellId_ct35;
                    }
                    if ((iRow == 113 || iRow == 118 || iRow == 123) && CellId_ct36[0] + 1 == iCol) {
                        string LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (LoaiTien == "VND") {
                            cellId_ct36 = "BO128";
                        }
                        sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = cellId_ct36;
                    }
                    // The two ranges cover one-based rows 113–123 and 125–128 and leave out row
                    // 124.
                    if (((iRow >= 125 && iRow <= 128) || (iRow >= 113 && iRow <= 123)) && CellId_ct32[0] + 1 == iCol) {
                        string LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (LoaiTien == "VND") {
                            cellId_ct32 = "BO124";
                        }
                        sheet.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = cellId_ct32;
                    }
                    if (iRow >= 130 && iRow <= 133 && CellId_ct37[0] + 1 == iCol) {
                        string LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (LoaiTien == "VND") {
                            cellId_ct37 = "BO129";
                        }
                        sheet.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = cellId_ct37;
                    }
                    if (iRow >= 113 && iRow <= 133 && CellId_ct41a[0] + 1 == iCol) {
                        string LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (LoaiTien == "VND") {
                            cellId_ct41a = "BO134";
                        }
                        sheet.Cells[CellId_ct41a[1], CellId_ct41a[0]].Formula = cellId_ct41a;
                    }
                    // ct43 reacts to the same rows as ct41a, plus row 135.
                    if (((iRow >= 113 && iRow <= 133) || iRow == 135) && CellId_ct43[0] + 1 == iCol) {
                        string LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (LoaiTien == "VND") {
                            cellId_ct43 = "BO136";
                        }
                        sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = cellId_ct43;
                    }
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex) {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Handles a click on sheet 0. idxRow and idxCol are compared directly with the ids, so
        /// they are zero-based, unlike the indexes in CellChange_0. Clicks on any other cell change
        /// nothing.
        /// </summary>
        public void ButtonClick_0 (FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol) {
            try {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // Tờ khai
                    FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                    // Checking one option unchecks the other. Unchecking leaves both false, and
                    // Validate_0 flags that case when an agent tax code exists.
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so an empty
                        // checkbox counts as unchecked.
                        bool daily = Convert.ToBoolean(sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (daily)
                            sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool donvi = Convert.ToBoolean(sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (donvi)
                            sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true only when neither tab 0 nor tab 1 ends up pink. levelWarning maps a tab
        /// index to a warning level. Every key must be a valid TabStrip index, and the final check
        /// reads tabs 0 and 1, so at least two tabs are expected.
        /// </summary>
        public bool isValidDuLieuTK (FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 colours tab 0 first. The levelWarning loop can then recolour that
                // tab.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                int iTabIndex;
                int iWarningLevel;
                foreach (KeyValuePair<int, int> t in levelWarning)
                {
                    iTabIndex = t.Key;  // Chỉ số của tab cần đổi màu
                    iWarningLevel = t.Value; // if == 2 warning cấp độ 2 else == 1 warning cấp độ 1
                    // Level 2 forces pink. Level 1 turns only a white tab yellow, and a tab already
                    // coloured keeps its colour. Any other level resets the tab to white.
                    if (iWarningLevel == 2)
                        winFpSpread.TabStrip[iTabIndex].BackColor = System.Drawing.Color.Pink;
                    else if (iWarningLevel == 1 && winFpSpread.TabStrip[iTabIndex].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[iTabIndex].BackColor = System.Drawing.Color.Yellow;
                    else if (iWarningLevel != 1 && iWarningLevel != 2)
                        winFpSpread.TabStrip[iTabIndex].BackColor = System.Drawing.Color.White;
                }
                // Example: if Validate_0 made tab 0 pink and levelWarning holds {0: 0}, tab 0 is
                // reset to white, and the method returns true unless tab 1 is pink.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink
                    || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks the payment choice and the currency conversions on sheet 0. Failing cells are
        /// marked pink with a message, and marks on passing cells are cleared. iFlag_0 starts at 0
        /// and becomes 2 on any failure, which decides tab 0's colour at the end.
        /// </summary>
        public void Validate_0 (FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo) {
            try {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                #region Khai báo msg warning
                int iFlag_0 = 0;
                string msgViEng = HTKKFile.GetMessage(sheet, CellId_E19);
                string msgViAnhIdx2_3 = HTKKFile.GetMessage(sheet, CellId_E25);
                string msgTTIdx1_5 = HTKKFile.GetMessage(sheet, CellId_E32);
                string msgTTIdx1_5_VND = HTKKFile.GetMessage(sheet, CellId_E33);
                // An unset checkbox converts to false, so a blank cell counts as not chosen.
                bool isQuyenNop = Convert.ToBoolean(sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool isNopThay = Convert.ToBoolean(sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                #endregion

                //Kiểm tra điều kiện đã có thông tin đại lý thuế
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue)) {
                    // Trường hợp tờ khai và người nộp thuế, đã chọn là nộp thay
                    if (isQuyenNop && isNopThay) {
                        // When both options are checked, both cells get the E25 message. When
                        // neither is checked, the branch below gives both cells the E19 message.
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], msgViAnhIdx2_3, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], msgViAnhIdx2_3, 0);
                        iFlag_0 = 2;
                    }
                    // Trường hợp tờ khai và người nộp thuế, chưa chọn = nào
                    else if (!isQuyenNop && !isNopThay) {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], msgViEng, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], msgViEng, 0);
                        iFlag_0 = 2;
                    }
                    // Trường hợp bình thường, loại bỏ yêu cầu nhập thông tin
                    else {
                        // With exactly one option checked, any earlier mark on both cells is
                        // cleared.
                        HTKKFile.RemoveValidate(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                        HTKKFile.RemoveValidate(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                    }
                } else {
                    // Loại bỏ yêu cầu nhập thông tin
                    HTKKFile.RemoveValidate(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                    HTKKFile.RemoveValidate(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                }

                //Kiểm tra điều kiện tiền tệ chi tiết
                string LoaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Mảng chứa số dòng cần tiến hành kiểm tra: {nguyên tệ, đồng tiền}
                int[] arrYKienXuLy = { 124, 125, 126, 127, 128, 129, 134, 136 };
                // For each listed row, the BC cell is compared with the BN cell on the same row,
                // or the BO cell when the currency is VND.
                for (int iIdcheck = 0; iIdcheck < arrYKienXuLy.Length; iIdcheck++)
                {
                    int[] cellIdDongTien = GeneralFunctions.ArrayCellId("BC_" + arrYKienXuLy[iIdcheck]);
                    int[] cellIdNguyenTe = GeneralFunctions.ArrayCellId("BN_" + arrYKienXuLy[iIdcheck]);
                    // For VND the comparison source moves from column BN to BO, matching the
                    // formulas set in CellChange_0.
                    if (LoaiTien == "VND")
                    {
                        cellIdNguyenTe = GeneralFunctions.ArrayCellId("BO_" + arrYKienXuLy[iIdcheck]);
                    }
                    double nguyenTe = ConvertHelpers.ConvertToDouble(sheet.Cells[cellIdNguyenTe[1], cellIdNguyenTe[0]].Value);
                    double dongTien = ConvertHelpers.ConvertToDouble(sheet.Cells[cellIdDongTien[1], cellIdDongTien[0]].Value);
                    // LoaiTien != "VND: Dữ liệu Nguyên tệ cho phép sai số nhô hon 5,000
                    // LoaiTien == "VND: Dữ liệu đồng tiền cho phép sai số nhô hon 100.000
                    double percentBien = 0;
                    // The earlier mark on the BC cell is cleared before the check, so a cell
                    // corrected since the last run ends up unmarked.
                    HTKKFile.RemoveValidateBackGround(sheet, cellIdDongTien[1], cellIdDongTien[0]);
                    // The tolerance is 0.1% of the source amount, capped at 5 for foreign currency
                    // and at 100,000 for VND. Example: a source of 2,000 gives 2, so BC values
                    // outside 1,998–2,002 fail; a source of 10,000 gives 10, which is capped to 5.
                    // For VND, 500,000,000 gives 500,000, which is capped to 100,000.
                    if (LoaiTien != "VND")
                    {
                        //Kiểm tra lệch tỷ giá quy đổi
                        percentBien= 0.001 * Math.Abs(nguyenTe) < 5 ? 0.001 * Math.Abs(nguyenTe) : 5;
                    }
                    else
                    {
                        percentBien = 0.001 * Math.Abs(nguyenTe) < 100000 ? 0.001 * Math.Abs(nguyenTe) : 100000;
                    }
                    // Absolute values are compared, so a BC value equal to the source but with the
                    // opposite sign passes. A difference exactly equal to the tolerance also
                    // passes. With a source of 0 the tolerance is 0, so any nonzero BC value
                    // fails.
                    if (Math.Abs(dongTien) > Math.Abs(nguyenTe) + percentBien
                        || Math.Abs(dongTien) < Math.Abs(nguyenTe) - percentBien)
                    {
                        if (LoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, cellIdDongTien[1], cellIdDongTien[0], msgTTIdx1_5, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, cellIdDongTien[1], cellIdDongTien[0], msgTTIdx1_5_VND, 0);
                        }
                        iFlag_0 = 2;
                    }
                }

                // Tab 0's colour is overwritten with this run's result alone, whatever colour it
                // had before.
                if (iFlag_0 == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iFlag_0 == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex) {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
