/*
 * Drives the first sheet of a tax form shown in a FarPoint Spread grid: it fills cells when the
 * form opens, keeps formulas and two paired checkboxes in step as the user edits, and checks the
 * sheet before it is accepted. Cell positions are letter_number strings that
 * GeneralFunctions.ArrayCellId turns into int arrays, with index 1 used as the row and index 0 as
 * the column. AutoBindData_0 runs at load, CellChange_0 and ButtonClick_0 run on user actions, and
 * isValidDuLieuTK calls Validate_0. The colours of the TabStrip tabs carry the outcome: Validate_0
 * writes the colour of tab 0, and isValidDuLieuTK reads the colours of tabs 0 and 1.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Stores no form data of its own, only cell addresses, so every method reads the grid as it is
    /// at call time. The properties call ArrayCellId again on each access, while cellTenTHQT_TK and
    /// cellMaTHQT_TK are computed once when the object is built.
    /// </summary>
    public class DkPthuMisaren02TT80Nckt284
    {
        /// <summary>
        /// O_28 and Q_28 are a pair of checkboxes that AutoBindData_0 ticks one at a time, based on
        /// PeriodInfo.TieuMucHachToanVal.
        /// </summary>
        string cellId_ct01Val = "O_28";
        string cellId_ct03Val = "Q_28";
        int[] CellId_ct01Val { get { return GeneralFunctions.ArrayCellId(cellId_ct01Val); } }
        int[] CellId_ct03Val { get { return GeneralFunctions.ArrayCellId(cellId_ct03Val); } }
        /// <summary>
        /// The two chỉ tiêu 16 checkboxes. ButtonClick_0 keeps them from both being ticked, and
        /// Validate_0 requires exactly one to be ticked when an agent tax code is present.
        /// </summary>
        string cellId_ct16_donvi = "Q_49";
        string cellId_ct16_daily = "Y_49";
        int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); } }
        int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); } }
        /// <summary>
        /// P_66 is the cell the user edits to pick the currency, while the text of BG_66 is read as
        /// the currency code and compared with "VND".
        /// </summary>
        int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_66"); } }
        int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BG_66"); } }
        int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }
        int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_28");
        int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_28");
        int[] CellId_ct27 { get { return GeneralFunctions.ArrayCellId("AV_73"); } }
        int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId("AV_75"); } }
        /// <summary>
        /// Three cells joined by "###", passed as one string to changFormatCell together with the
        /// currency code so that all three get their number format from it.
        /// </summary>
        string cellFormat = "AV_73###AV_74###AV_75";
        /// <summary>
        /// The E cells hold the message texts that Validate_0 reads through HTKKFile.GetMessage and
        /// attaches to the cells it marks pink.
        /// </summary>
        int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
        int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
        int[] CellId_E30 { get { return GeneralFunctions.ArrayCellId("E_30"); } }
        int[] CellId_E31 { get { return GeneralFunctions.ArrayCellId("E_31"); } }
        int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }
        int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }
        int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }
        int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }
        int[] CellId_E35 { get { return GeneralFunctions.ArrayCellId("E_35"); } }
        
        /// <summary>
        /// Phương thức bind dữ liệu lên tờ khai
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView fpSheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Only "1" and "3" are handled, and they set the opposite checkbox pattern and a
                // different X_31 text. Any other value leaves those three cells unchanged.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "1":
                        fpSheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                        fpSheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        fpSheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3756";
                        break;
                    case "3":
                        fpSheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        fpSheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                        fpSheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3956";
                        break;
                }
                // Without an agent tax code, both chỉ tiêu 16 checkboxes are cleared. Otherwise
                // the agent box is ticked, but only for a new form, not one read from a data file.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(fpSheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(fpSheetView,CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    if (!sheetInfo.IsReadDataFile) fpSheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                // The name and code are written only when a code is present. Otherwise whatever
                // the cells already hold is kept.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    fpSheetView.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    fpSheetView.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
                // Change Formatting
                string maLoaiTien = fpSheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // The format follows the currency code already in BG_66, so a form reopened with a
                // saved currency is formatted for that currency.
                GeneralFunctions.changFormatCell(fpSheetView, cellFormat, maLoaiTien);

                // For LoaiToKhai "B" the currency picker is locked, so CellChange_0 is not reached
                // through an edit of that cell.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    fpSheetView.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                // Runs after every change above, so what it records from sheet 0 into the sheet
                // info includes them.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                // The error is logged under the method name and then thrown again, so the caller
                // still sees the failure.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Phương thức bắt sự kiện thay đổi dữ liệu của Spread
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                #region Sheet 0
                // Only sheet 0 has rules here. The save at the end still runs whatever sheet is
                // active, and it always records sheet 0.
                if (sheetIndex == 0)
                {
                    SheetView fpSheetView = winFpSpread.Sheets[0];
                    // Formulas default to column BG of rows 73 and 75 and switch to column BH when
                    // the currency code is VND.
                    string fomula73 = "BG73";
                    string fomula75 = "BG75";
                    // Change Formatting
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        // iRow and iCol are one-based, because they are compared with the stored
                        // index plus one. A stored row index r matches iRow r+1. A change of
                        // currency rewrites both the AV_73 and AV_75 formulas and reformats the
                        // cellFormat cells.
                        string maLoaiTien = fpSheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(fpSheetView, cellFormat, maLoaiTien);
                        if (maLoaiTien == "VND")
                        {
                            fomula73 = "BH73";
                            fomula75 = "BH75";
                        }
                        fpSheetView.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = fomula73;
                        fpSheetView.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = fomula75;
                    }
                    // Change Formulal column 16
                    if ((iRow == 71 || iRow == 72 || iRow == 76) && CellId_ct27[0] + 1 == iCol)
                    {
                        // Edits in the AV_73 column at one-based rows 71, 72 or 76 reset only the
                        // AV_73 formula. These row numbers are literals and are not taken from
                        // ArrayCellId.
                        string maLoaiTien = fpSheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            fomula73 = "BH73";
                        }
                        fpSheetView.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = fomula73;
                    }
                    // Change Formulal column 18
                    if ((iRow >= 71 && iRow <= 74 || iRow == 76) && CellId_ct29[0]+1  == iCol)
                    {
                        // Edits in the AV_75 column at rows 71 to 74 or row 76 reset only the
                        // AV_75 formula. The currency is read again here because this path can run
                        // without the currency-change branch above.
                        string maLoaiTien = fpSheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            fomula75 = "BH75";
                        }
                        fpSheetView.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = fomula75;
                    }
                }
                #endregion

                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region ButtonClick
        /// <summary>
        ///  Phương thức bắt sự kiện click button trên Fpspread
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView fpSheetView = winFpSpread.Sheets[0];

                    // Unlike CellChange_0, idxRow and idxCol are compared with the stored indices
                    // directly. Ticking one box clears the other, but unticking leaves the other
                    // as it is, so both can end up empty. Validate_0 flags that case when an agent
                    // tax code exists.
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so a cell never
                        // set counts as unticked.
                        bool checkBoxDonVi = Convert.ToBoolean(fpSheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (checkBoxDonVi) fpSheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool checkBoxDonVi = Convert.ToBoolean(fpSheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (checkBoxDonVi) fpSheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        #endregion

        #region Validate
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                // Validate_0 sets the colour of tab 0 from its own checks first. The loop below
                // then lays levelWarning on top of that colour.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                int sheetIndex, levelLoi;
                // Keys are sheet (tab) indices and values are warning levels. For example, tab 0
                // pink with level 1 stays pink. A white tab with level 1 turns yellow. Level 0
                // sets white, even over a pink colour that Validate_0 set.
                foreach (KeyValuePair<int, int> keyValue in levelWarning)
                {

                    sheetIndex = keyValue.Key;
                    levelLoi = keyValue.Value;
                    // Pink is kept once set. Yellow replaces only white, and a tab already yellow
                    // stays yellow. Any other level resets the tab to white.
                    if (levelLoi == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (levelLoi == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (levelLoi != 1 && levelLoi != 2) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }
                // Only tabs 0 and 1 are checked, and only pink fails, so yellow warnings still
                // return true.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink ||
                    winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink) return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Phương thức check lỗi
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView fpSheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int errorFlag = 0;
                // Each message is tied to a fixed E cell: E19 is used when neither box is ticked,
                // E25 when both are, E30, E31 and E35 for rows 71 and 72, E13 for the tax code,
                // and E32 or E33 for the currency rows.
                string errMsg9 = HTKKFile.GetMessage(fpSheetView, CellId_E19);
                string errMsg10 = HTKKFile.GetMessage(fpSheetView, CellId_E25);
                string errMsg27 = HTKKFile.GetMessage(fpSheetView, CellId_E32);
                string errMsg28 = HTKKFile.GetMessage(fpSheetView, CellId_E33);
                string errMsg0 = HTKKFile.GetMessage(fpSheetView, CellId_E13);
                string errMsg01 = HTKKFile.GetMessage(fpSheetView, CellId_E30);
                string errMsg30 = HTKKFile.GetMessage(fpSheetView, CellId_E31);
                string errMsg31 = HTKKFile.GetMessage(fpSheetView, CellId_E35);

                bool checkBoxDonVi = Convert.ToBoolean(fpSheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool checkBoxCaNhan = Convert.ToBoolean(fpSheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                #region 2. Nếu có tờ PL Phụ lục kê chi tiết các chỉ tiêu chi phí thu thuế có MC=, thì chỉ tiêu 16 bắt buộc vẫn  phải nhập
                // With an agent tax code, exactly one of the two boxes must be ticked. Both ticked
                // or neither ticked marks both cells pink, and any valid state or missing code
                // clears earlier marks on both.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (checkBoxDonVi == true && checkBoxCaNhan == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, CellId_ct16_daily[1], CellId_ct16_daily[0], errMsg10);
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], errMsg10);
                        errorFlag = 2;
                    }
                    else if (checkBoxDonVi == false && checkBoxCaNhan == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, CellId_ct16_daily[1], CellId_ct16_daily[0], errMsg9);
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], errMsg9);
                        errorFlag = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(fpSheetView, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                        HTKKFile.RemoveValidate(fpSheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(fpSheetView, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                    HTKKFile.RemoveValidate(fpSheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                }
                #endregion  #2. Nếu có tờ PL Phụ lục kê chi tiết các chỉ tiêu chi phí thu thuế có MC=, thì chỉ tiêu 16 bắt buộc vẫn  phải nhập
                #region 3. Số doanh thu chịu thuế ,Số thuế một cửa hải quan đã thu trên tờ khai này. Bắt buộc phải nhập nếu không có mục C (Mục C phần III)
                int[] firstID71 = GeneralFunctions.ArrayCellId("AV_71");
                int[] firstID72 = GeneralFunctions.ArrayCellId("AV_72");
                // Both values go through ConvertToDouble, so the checks below treat them as
                // numbers compared with zero.
                double chiTieu71 = ConvertHelpers.ConvertToDouble(fpSheetView.Cells[firstID71[1], firstID71[0]].Value);
                double chiTieu72 = ConvertHelpers.ConvertToDouble(fpSheetView.Cells[firstID72[1], firstID72[0]].Value);
                // Old marks on rows 71 and 72 are cleared first, so a fixed error does not stay
                // pink after the check runs again.
                HTKKFile.RemoveValidate(fpSheetView, firstID71[1], firstID71[0], false);
                HTKKFile.RemoveValidate(fpSheetView, firstID72[1], firstID72[0], false);
                // A nonzero value in either row requires sheet 1 to exist in
                // ToKhaiInfo.SheetInfos. Without it, that row is marked with its own message.
                if (chiTieu71 != 0)
                {
                    if (ToKhaiInfo.SheetInfos[1] == null)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, firstID71[1], firstID71[0], errMsg01);
                        errorFlag = 2;
                    }
                }
                if (chiTieu72 != 0)
                {
                    if (ToKhaiInfo.SheetInfos[1] == null)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, firstID72[1], firstID72[0], errMsg30);
                        errorFlag = 2;
                    }
                }
                // The reverse rule: if sheet 1 exists, at least one of rows 71 and 72 must be
                // nonzero, or both are marked.
                if (chiTieu71 == 0 && chiTieu72 == 0)
                {
                    if (ToKhaiInfo.SheetInfos[1] != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, firstID71[1], firstID71[0], errMsg31);
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, firstID72[1], firstID72[0], errMsg31);
                        errorFlag = 2;
                    }
                }

                #endregion  #3. Số doanh thu chịu thuế ,Số thuế một cửa hải quan đã thu trên tờ khai này. Bắt buộc phải nhập nếu không có mục C (Mục C phần III)

                #region 5. Kiểm tra thông tin bổ sung
                // The tax code in Y_47 is checked only when it is not empty, so an empty cell
                // passes and loses any earlier mark.
                int[] cellMST = GeneralFunctions.ArrayCellId("Y_47");
                string MST = fpSheetView.Cells[cellMST[1], cellMST[0]].Text;
                HTKKFile.RemoveValidate(fpSheetView, cellMST[1], cellMST[0]);
                if (!string.IsNullOrEmpty(MST))
                {
                    if (!ValidateBase.CheckMaSoThue(MST))
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, cellMST[1], cellMST[0], errMsg0);
                        errorFlag = 2;
                    }
                }
                #endregion #5. Kiểm tra thông tin bổ sung
                // Check Loai Tien
                string maLoaiTien = fpSheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Rows 73 and 75 are each compared with their source cell, within a tolerance that
                // depends on the currency.
                int[] rowLoaiTien = new int[] { 73, 75 };
                for (int j = 0; j < rowLoaiTien.Length; j++)
                {
                    int[] cellIdphaiGhi = GeneralFunctions.ArrayCellId("AV_" + rowLoaiTien[j]);
                    // The source for each checked row is column BG by default and column BH when
                    // the currency code is VND. This matches the formulas set in CellChange_0.
                    int[] cellIdLayGia = GeneralFunctions.ArrayCellId("BG_" + rowLoaiTien[j]);
                    if (maLoaiTien == "VND")
                    {
                        cellIdLayGia = GeneralFunctions.ArrayCellId("BH_" + rowLoaiTien[j]);
                    }
                    double giaNT = ConvertHelpers.ConvertToDouble(fpSheetView.Cells[cellIdLayGia[1], cellIdLayGia[0]].Value);
                    double giaPGNT = ConvertHelpers.ConvertToDouble(fpSheetView.Cells[cellIdphaiGhi[1], cellIdphaiGhi[0]].Value);

                    double ChenhlechCholam = 0;
                    // The background is cleared before the check, so only a current mismatch shows
                    // pink.
                    HTKKFile.RemoveValidateBackGround(fpSheetView, cellIdphaiGhi[1], cellIdphaiGhi[0]);
                    if (maLoaiTien != "VND")
                    {
                        // The tolerance is 0.1% of the absolute source value, capped at 5 for
                        // other currencies and at 100000 for VND. For example, a non-VND source of
                        // 2000 gives 2, and 10000 gives 10, which is capped to 5. A VND source of
                        // 50000000 gives 50000, and 200000000 gives 200000, which is capped to
                        // 100000.
                        ChenhlechCholam = (Math.Abs(giaNT) * 0.001) < 5 ? Math.Abs(giaNT) * 0.001 : 5;
                    }
                    else
                    {
                        ChenhlechCholam = (Math.Abs(giaNT) * 0.001) < 100000 ? (Math.Abs(giaNT) * 0.001) : 100000;
                    }
                    // Absolute values are compared, so a sign difference alone is not flagged.
                    // With a source of 2000 and a tolerance of 2, values from 1998 to 2002 pass
                    // and 2003 is marked.
                    if (Math.Abs(giaPGNT) > Math.Abs(giaNT) + ChenhlechCholam || Math.Abs(giaPGNT) < Math.Abs(giaNT) - ChenhlechCholam)
                    {
                        if (maLoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetView, cellIdphaiGhi[1], cellIdphaiGhi[0], errMsg27);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(fpSheetView, cellIdphaiGhi[1], cellIdphaiGhi[0], errMsg28);
                        }
                        errorFlag = 2;
                    }
                }

                // Any error found above makes tab 0 pink. With none, tab 0 is reset to white,
                // which isValidDuLieuTK then builds on.
                if (errorFlag == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (errorFlag == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
    }
}
