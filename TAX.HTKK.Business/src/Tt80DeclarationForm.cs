/*
 * Keeps a single-sheet tax declaration form in step as the user works on it, then validates it.
 * AutoBindData_0 fills default values when the form opens. CellChange_0 rewrites the formulas of
 * the BC cells on rows 116–127 when the currency, the project type or certain rows change.
 * ButtonClick_0 unticks the other checkbox of the S_68/AC_68 pair when one is ticked.
 * isValidDuLieuTK runs Validate_0, which compares BC cells with reference cells in column BN or BO
 * within a tolerance and marks mismatches pink, and then sets the tab colours from the caller's
 * warning levels. Every public method logs any exception under its own method name and rethrows
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread.CellType;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The only state is the cell address strings. The int[] properties convert them again on every
    /// read, so editing one string field moves every lookup that uses it.
    /// </summary>
    public class Tt80DeclarationForm
    {
        String cellId_ct01Val = "O_30"; // Ô check điều kiện check Tổng số phải thu/phải nộp
        String cellId_ct03Val = "Q_30"; // Ô check điều kiện check Tổng số phải thu/phải nộp
        String cellId_ct16_donvi = "S_68"; // Ô check điều kiện đơn vị có phát sinh nộp thay NLĐ/không phát sinh/không thuộc đối tượng khai thay
        String cellId_ct16_daily = "AC_68"; // Ô check điều kiện đơn vị có phát sinh nộp thay NLĐ/không phát sinh/không thuộc đối tượng khai thay
        /// <summary>
        /// The addresses are joined by "###". The whole string goes to
        /// GeneralFunctions.changFormatCell with the currency code in both AutoBindData_0 and
        /// CellChange_0. Its last three addresses are the same cells that CellId_ct30a, ct30b and
        /// ct30c point to.
        /// </summary>
        String cellFormat = "BC_124###" + "BC_125###BC_126###BC_127"; // Ô có hỗ trợ đồng bộ

        /// <summary>
        /// Each getter returns an index pair. Element 1 is used as the row and element 0 as the
        /// column when indexing sheet.Cells. CellChange_0 adds 1 to both before comparing them with
        /// its own arguments.
        /// </summary>
        int[] CellId_ct01Val { get { return GeneralFunctions.ArrayCellId(cellId_ct01Val); } }
        int[] CellId_ct03Val { get { return GeneralFunctions.ArrayCellId(cellId_ct03Val); } }
        int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); } }
        int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); } }
        /// <summary>
        /// AutoBindData_0 writes a fixed code text into this cell, chosen by
        /// PeriodInfo.TieuMucHachToanVal.
        /// </summary>
        int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }
        /// <summary>
        /// P_78 receives the currency name and BN_78 receives the code. A code of exactly "VND"
        /// switches the reference column from BN to BO in CellChange_0 and Validate_0, and raises
        /// the tolerance cap in Validate_0.
        /// </summary>
        int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_78"); } }
        int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BN_78"); } }
        /// <summary>
        /// An edit to P_108 resets the three total formulas the same way a currency change does,
        /// but it does not call changFormatCell.
        /// </summary>
        int[] CellId_LoaiDuAn { get { return GeneralFunctions.ArrayCellId("P_108"); } }
        int[] CellId_MaLoaiLoaiDuAn { get { return GeneralFunctions.ArrayCellId("BN_108"); } }
        /// <summary>
        /// These are the ct26–ct29 cells on rows 116, 119, 122 and 123. Their formulas reference
        /// column BN of the same row, and Validate_0 checks them against that same BN cell.
        /// </summary>
        int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId("BC_116"); } }
        int[] CellId_ct27 { get { return GeneralFunctions.ArrayCellId("BC_119"); } }
        int[] CellId_ct28 { get { return GeneralFunctions.ArrayCellId("BC_122"); } }
        int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId("BC_123"); } }
        /// <summary>
        /// These cells hold formulas that point to BN125–BN127, or to BO125–BO127 when the currency
        /// code is VND.
        /// </summary>
        int[] CellId_ct30a { get { return GeneralFunctions.ArrayCellId("BC_125"); } }
        int[] CellId_ct30b { get { return GeneralFunctions.ArrayCellId("BC_126"); } }
        int[] CellId_ct30c { get { return GeneralFunctions.ArrayCellId("BC_127"); } }
        /// <summary>
        /// Validate_0 reads its message texts through HTKKFile.GetMessage from E_19, E_25, E_26 and
        /// E_29 of the sheet.
        /// </summary>
        int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
        int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
        int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }
        int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }
        int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }
        int[] CellId_E29 { get { return GeneralFunctions.ArrayCellId("E_29"); } }

        /// <summary>
        /// AutoBindData_0: gán giá trị mặc định vào tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin Model tờ khai tờ khai</param>
        /// <param name="PeriodInfo">Thông tin PeriodInfo</param>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only the first sheet and the first sheet info are read or written here.
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;

                // Only "1" and "3" change anything. Any other value, including null, leaves O_30,
                // Q_30 and X_31 untouched.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "1":
                        // Both checkboxes are set in each case, so after either branch exactly one
                        // of the pair is ticked.
                        sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                        sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3756";
                        break;
                    case "3":
                        sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                        sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3956";
                        break;
                    default: break;
                }
                // If the agent tax code is empty, both agent checkboxes
                // are set through ChangeValueCell with the same arguments.
                if (String.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // With no agent code, Validate_0 also clears any marks on these two cells, so
                    // nothing forces a choice between them.
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    // Nếu tờ khai không đến từ chức năng đọc file từ máy tính thì cho dafult
                    if (!sheetInfo.IsReadDataFile)
                        sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                string maloaitien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheet, cellFormat, maloaitien);

                // Stores the sheet's current cell types into SheetInfos[0] after the edits above.
                // CellChange_0 ends with the same call.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);

            }
            catch (Exception ex)
            {
                // The method name comes from reflection, so the log entry names the method that
                // failed. Rethrowing makes the caller still see the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// CellChange_0: xử lý dữ liệu trong sheet
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin Model tờ khai tờ khai</param>
        /// <param name="PeriodInfo">Thông tin PeriodInfo</param>
        /// <param name="iRow">Hàng, bắt đầu từ 1</param>
        /// <param name="iCol">Cột, bắt đầu từ 1</param>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                if (sheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView mainSheet = winFpSpread.Sheets[0];
                    #region 2.15.1_TT80

                    // The formula texts are bare references to a cell on the same row as the
                    // target. For example, BC_116 gets "BN116". The three totals switch to
                    // BO125–BO127 only when the currency code is "VND".
                    String colcheckData = "BN116";
                    String colrefData = "BN119";
                    String colduaras = "BN122";
                    String colKhautru = "BN123";
                    String colSotiennopcuathuecp01 = "BN125";
                    String colSotiennopcuathuecp02 = "BN126";
                    String colSotiennopcuathuecp03 = "BN127";
                    String loaiTien;

                    // The iRow and iCol arguments count from 1, so 1 is added to each index before
                    // comparing. An index pair {15, 77} therefore matches iCol 16 and iRow 78.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        // The code is taken from BN_78, not from the edited P_78 cell.
                        loaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(mainSheet, cellFormat, loaiTien);
                        // Only the exact text "VND" switches to column BO. Any other code,
                        // including empty, keeps BN.
                        if (loaiTien == "VND")
                        {
                            colSotiennopcuathuecp01 = "BO125";
                            colSotiennopcuathuecp02 = "BO126";
                            colSotiennopcuathuecp03 = "BO127";
                        }

                        // All three total formulas are rewritten together, so each follows the
                        // current currency.
                        mainSheet.Cells[CellId_ct30a[1], CellId_ct30a[0]].Formula = colSotiennopcuathuecp01;
                        mainSheet.Cells[CellId_ct30b[1], CellId_ct30b[0]].Formula = colSotiennopcuathuecp02;
                        mainSheet.Cells[CellId_ct30c[1], CellId_ct30c[0]].Formula = colSotiennopcuathuecp03;
                    }

                    // The column variables are reset to BN first. This way the result does not
                    // depend on whether the branch above also ran in this call.
                    if (CellId_LoaiDuAn[1] + 1 == iRow && CellId_LoaiDuAn[0] + 1 == iCol)
                    {
                        // Same reset as the currency branch, so a project-type edit leaves the
                        // totals pointing at BN or BO according to the current code.
                        colSotiennopcuathuecp01 = "BN125";
                        colSotiennopcuathuecp02 = "BN126";
                        colSotiennopcuathuecp03 = "BN127";

                        loaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            colSotiennopcuathuecp01 = "BO125";
                            colSotiennopcuathuecp02 = "BO126";
                            colSotiennopcuathuecp03 = "BO127";
                        }

                        mainSheet.Cells[CellId_ct30a[1], CellId_ct30a[0]].Formula = colSotiennopcuathuecp01;
                        mainSheet.Cells[CellId_ct30b[1], CellId_ct30b[0]].Formula = colSotiennopcuathuecp02;
                        mainSheet.Cells[CellId_ct30c[1], CellId_ct30c[0]].Formula = colSotiennopcuathuecp03;
                    }


                    if (iRow >= 112 && iRow <= 114 && CellId_ct26[0] + 1 == iCol)
                    {
                        mainSheet.Cells[CellId_ct26[1], CellId_ct26[0]].Formula = colcheckData;
                    }
                    if (iRow >= 112 && iRow <= 114 && CellId_ct27[0] + 1 == iCol)
                    {
                        mainSheet.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = colrefData;
                    }
                    if (iRow >= 112 && iRow <= 114 && CellId_ct28[0] + 1 == iCol)
                    {
                        mainSheet.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = colduaras;
                    }
                    if (iRow >= 112 && iRow <= 114 && CellId_ct29[0] + 1 == iCol)
                    {
                        mainSheet.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = colKhautru;
                    }
                    // ct30a is also re-set when row 116 (ct26) changes, ct30b on row 119, and
                    // ct30c on rows 122 or 123. Each branch switches only its own variable to BO
                    // for VND.
                    if (((iRow >= 112 && iRow <= 114) || iRow == 116) && CellId_ct30a[0] + 1 == iCol)
                    {
                        loaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            colSotiennopcuathuecp01 = "BO125";
                        }
                        mainSheet.Cells[CellId_ct30a[1], CellId_ct30a[0]].Formula = colSotiennopcuathuecp01;
                    }
                    if (((iRow >= 112 && iRow <= 114) || iRow == 119) && CellId_ct30b[0] + 1 == iCol)
                    {
                        loaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            colSotiennopcuathuecp02 = "BO126";
                        }
                        mainSheet.Cells[CellId_ct30b[1], CellId_ct30b[0]].Formula = colSotiennopcuathuecp02;
                    }
                    if (((iRow >= 112 && iRow <= 114) || (iRow == 122 || iRow == 123)) && CellId_ct30c[0] + 1 == iCol)
                    {
                        loaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            colSotiennopcuathuecp03 = "BO127";
                        }
                        mainSheet.Cells[CellId_ct30c[1], CellId_ct30c[0]].Formula = colSotiennopcuathuecp03;
                    }
                    // Repaints after formula changes. It runs for every sheet-0 edit, even when no
                    // branch matched.
                    mainSheet.FpSpread.Refresh();
                    #endregion
                }

                // Saves cell types into SheetInfos[0], for any active sheet.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// ButtonClick_0: Bắt sự kiện nút nhấn
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin Model tờ khai tờ khai</param>
        /// <param name="PeriodInfo">Thông tin PeriodInfo</param>
        /// <param name="idxRow">Chỉ số dòng click</param>
        /// <param name="idxCol">Chỉ số cột click</param>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // idxRow and idxCol are compared with the arrays without adding 1, unlike
                // CellChange_0, so they are zero-based indexes.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                    // Ô check điều kiện đơn vị có phát sinh nộp thay NLĐ
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean returns false for a null value, so an empty cell
                        // counts as unticked.
                        bool ckDaily = Convert.ToBoolean(sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        // Unticking the clicked box leaves the other box as it is, so both can end
                        // up unticked. Validate_0 flags that case when an agent code is present.
                        if (ckDaily)
                            sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    // Ô check điều kiện đơn vị có phát sinh nộp thay NLĐ/không phát sinh/không thuộc đối tượng khai thay
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool ckDonvi = Convert.ToBoolean(sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (ckDonvi)
                            sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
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
        /// isValidDuLieuTK: Bắt sự kiện nút nhấn kiểm tra dữ liệu trên toàn bộ tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin Model tờ khai tờ khai</param>
        /// <param name="PeriodInfo">Thông tin PeriodInfo</param>
        /// <param name="levelWarning">Cảnh bảo lỗi</param>
        /// <returns>Kiểm tra trên toàn bộ tờ khai chính xác</returns>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 runs first and sets tab 0 from its own checks. The loop below can
                // then override that colour.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                // Keys are sheet indexes and values are levels. Level 2 turns a tab pink. Level 1
                // turns it yellow only if it is white, so pink from Validate_0 is not downgraded.
                // Any other level turns it white, even right after Validate_0 set pink. For
                // example, tab 0 pink with entry {0, 1} stays pink, while entry {0, 0} turns
                // white.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int sheetIndex = item.Key;
                    int warningLelvel = item.Value;
                    if (warningLelvel == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (warningLelvel == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (warningLelvel != 1 && warningLelvel != 2) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

                }
                // Tabs 0 and 1 are always checked, whatever keys the dictionary holds. A yellow
                // tab does not fail validation.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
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
        /// Validate_0: Kiểm tra dữ liệu trong từng sheet theo nghiệp vụ của từng tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin Model tờ khai tờ khai</param>
        /// <param name="PeriodInfo">Thông tin PeriodInfo</param>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // The checks below only raise this to 2, so tab 0 ends either pink or white.
                int warningLelvel = 0;

                #region Language ID
                // The message texts are read from cells of the sheet itself and attached to any
                // cell marked pink.
                string Languages_MSG_CTU_31 = HTKKFile.GetMessage(sheet, CellId_E19);  // Giá trị NSD nhập vào chưa đúng
                string Languages_MSG_CTU_49 = HTKKFile.GetMessage(sheet, CellId_E25);  // Cảnh báo
                string Languages_MSG_CTU_53 = HTKKFile.GetMessage(sheet, CellId_E26);  // Giá trị nhập phải bằng giá trị trên chỉ tiêu XXX
                String Languages_WARN_CK284_35 = HTKKFile.GetMessage(sheet, CellId_E29); // Giá trị nhập phải bằng giá trị trên chỉ tiêu XXX
                #endregion

                // An empty checkbox cell reads as false.
                bool ckDonvi = Convert.ToBoolean(sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool ckDaily = Convert.ToBoolean(sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                // 3. "MST đại lý thuế" khác null hoặc khác rỗng.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // 3.1 	Nếu giá trị đồng thời được chọn quá 01 
                    if (ckDonvi && ckDaily)
                    {
                        // Both ticked is a level-2 error. Both cells are marked with the E_25
                        // message.
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], Languages_MSG_CTU_49, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], Languages_MSG_CTU_49, 0);
                        warningLelvel = 2;
                    }
                    // 3.2 	Nếu không có lựa chọn nào được chọn thì cảnh báo 
                    else if (!ckDonvi && !ckDaily)
                    {
                        // Neither ticked is also level 2, marked with the E_19 message.
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], Languages_MSG_CTU_31, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], Languages_MSG_CTU_31, 0);
                        warningLelvel = 2;
                    }
                    else
                    {
                        // Exactly one ticked clears any earlier marks on both cells.
                        HTKKFile.RemoveValidate(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                        HTKKFile.RemoveValidate(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                    }
                }
                else
                {
                    // Without an agent code, the marks are cleared whatever the checkboxes hold.
                    HTKKFile.RemoveValidate(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                    HTKKFile.RemoveValidate(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                }

                #region 3. Cảnh báo cho chi tiêu 26,27,28,29
                // These are the rows of ct26–ct29. Each BC cell is compared with the BN cell on
                // its own row.
                int[] colcheckData = { 116, 119, 122, 123 };
                for (int i = 0; i < colcheckData.Length; i++)
                {
                    int[] CellId_ctrefVal = GeneralFunctions.ArrayCellId("BN_" + colcheckData[i]);
                    int[] CellId_ctcheckDataVal = GeneralFunctions.ArrayCellId("BC_" + colcheckData[i]);

                    double ctrefVal = ConvertHelpers.ConvertToDouble(sheet.Cells[CellId_ctrefVal[1], CellId_ctrefVal[0]].Value);
                    double ctcheckDataVal = ConvertHelpers.ConvertToDouble(sheet.Cells[CellId_ctcheckDataVal[1], CellId_ctcheckDataVal[0]].Value);
                    double sai_so = 0;

                    // The tolerance is 0.1% of the reference magnitude, capped at 5. A reference
                    // of 2000 gives 2, so 1998 to 2002 pass. A reference of 10000 would give 10,
                    // which is capped to 5. A reference of 0 gives 0, so the entry must then be
                    // exactly 0. Only magnitudes are compared, so -2000 against 2000 passes.
                    if (Math.Abs(ctrefVal) * 0.001 < 5)
                        sai_so = Math.Abs(ctrefVal) * 0.001; 
                    else sai_so = 5;

                    // The old background is cleared before the check, so a corrected cell loses
                    // its mark.
                    HTKKFile.RemoveValidateBackGround(sheet, CellId_ctcheckDataVal[1], CellId_ctcheckDataVal[0]);
                    if (Math.Abs(ctcheckDataVal) > Math.Abs(ctrefVal) + sai_so ||
                        Math.Abs(ctcheckDataVal) < Math.Abs(ctrefVal) - sai_so)
                    {
                         
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctcheckDataVal[1], CellId_ctcheckDataVal[0], Languages_MSG_CTU_53, 0);
                        warningLelvel = 2;
                    }
                }
                #endregion

                #region 4. Cảnh báo cho chi tiêu 31,32,33
                // The currency code chooses both the reference column and the tolerance cap for
                // rows 125–127.
                String maloaitien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                int[] colcheckData1 = { 125, 126, 127 };
                for (int i = 0; i < colcheckData1.Length; i++)
                {
                    int[] CellId_ctcheckDataVal1 = GeneralFunctions.ArrayCellId("BC_" + colcheckData1[i]);
                    int[] CellId_ctrefVal1 = GeneralFunctions.ArrayCellId("BN_" + colcheckData1[i]);
                    // For VND the reference comes from column BO instead of BN, matching the
                    // formulas that CellChange_0 sets.
                    if (maloaitien == "VND")
                    {
                        CellId_ctrefVal1 = GeneralFunctions.ArrayCellId("BO_" + colcheckData1[i]);
                    }
                    double ctrefVal1 = ConvertHelpers.ConvertToDouble(sheet.Cells[CellId_ctrefVal1[1], CellId_ctrefVal1[0]].Value);
                    double ctcheckDataVal1 = ConvertHelpers.ConvertToDouble(sheet.Cells[CellId_ctcheckDataVal1[1], CellId_ctcheckDataVal1[0]].Value);
                    double sai_so = 0;
                    
                    HTKKFile.RemoveValidateBackGround(sheet, CellId_ctcheckDataVal1[1], CellId_ctcheckDataVal1[0]);
                    if (maloaitien != "VND")
                    {
                        if (Math.Abs(ctrefVal1) * 0.001 < 5)
                            sai_so = Math.Abs(ctrefVal1) * 0.001;
                        else sai_so = 5;
                    }
                    else
                    {
                        // For VND the cap is 100000. A reference of 50,000,000 gives a tolerance
                        // of 50,000, while 200,000,000 would give 200,000, which is capped to
                        // 100,000.
                        if (Math.Abs(ctrefVal1) * 0.001 < 100000)
                            sai_so = Math.Abs(ctrefVal1) * 0.001;
                        else sai_so = 100000;
                    }
                    if (Math.Abs(ctcheckDataVal1) > Math.Abs(ctrefVal1) + sai_so ||
                        Math.Abs(ctcheckDataVal1) < Math.Abs(ctrefVal1) - sai_so)
                    {
                        // A mismatch is always level 2. Only the message differs: E_26 for other
                        // currencies and E_29 for VND.
                        if (maloaitien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctcheckDataVal1[1], CellId_ctcheckDataVal1[0], Languages_MSG_CTU_53, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctcheckDataVal1[1], CellId_ctcheckDataVal1[0], Languages_WARN_CK284_35, 0);
                        }
                        warningLelvel = 2;
                    }
                }
                #endregion

                // Tab 0 gets its colour from this run alone, replacing any colour it had before.
                if (warningLelvel == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warningLelvel == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
