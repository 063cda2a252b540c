/*
 * Drives a FarPoint Spread tax form with a main sheet (index 0) and an appendix sheet (index 1).
 * It fills the main sheet from period and common info, keeps currency-dependent formulas and
 * number formats in step when cells change, keeps two checkboxes mutually exclusive, and validates
 * both sheets by marking cells pink and colouring the sheet tabs. Cell positions are written as
 * "column_row" ids that GeneralFunctions.ArrayCellId turns into an array with the column index at
 * [0] and the row index at [1], which is why every Cells access reads [1] before [0]. The currency
 * code in BG_68 is read by binding, change handling and validation alike, and picks column BG or
 * BH as the source of the AV totals. Every public method logs any exception and rethrows it.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The controller holds no data of its own besides fixed cell ids, so all form state lives in
    /// the spread and the info objects passed into each call.
    /// </summary>
    public class TaxFormSheetController
    {
        /// <summary>
        /// The string id is parsed again on every read of the matching property. O_30, P_30 and
        /// Q_30 are the three tick cells for the period case that AutoBindData_0 picks, and X_30
        /// receives the code that goes with the ticked case.
        /// </summary>
        private string cellId_O30 = "O_30";
        private int[] CellId_O30 { get { return GeneralFunctions.ArrayCellId(cellId_O30); } }

        private string cellId_P30 = "P_30";
        private int[] CellId_P30 { get { return GeneralFunctions.ArrayCellId(cellId_P30); } }

        private string cellId_Q30 = "Q_30";
        private int[] CellId_Q30 { get { return GeneralFunctions.ArrayCellId(cellId_Q30); } }

        private int[] CellId_X30 { get { return GeneralFunctions.ArrayCellId("X_30"); } }

        /// <summary>
        /// Unlike the properties, these two arrays are parsed once, when the controller is created.
        /// They receive the settlement name and code in AutoBindData_0.
        /// </summary>
        int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");

        private int[] CellId_AF2 { get { return GeneralFunctions.ArrayCellId("V_41"); } }
        /// <summary>
        /// Q_54 and Y_54 are the ct20_donvi and ct20_daily checkboxes. ButtonClick_0 keeps them
        /// from both being ticked, and ValidateMainSheet requires exactly one of them to be ticked
        /// when an agent tax ID exists.
        /// </summary>
        private string cellId_ct20_donvi = "Q_54";
        private int[] CellId_ct20_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); } }
        private string cellId_ct20_daily = "Y_54";
        private int[] CellId_ct20_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); } }
        #region cell cong thuc
        /// <summary>
        /// Each property here addresses a total cell in column AV, and CellChange_0 points its
        /// formula at BG or BH on the same row. The ctNN suffix does not match the row, so ct37 is
        /// AV_84 and ct59 is AV_109. Go by the id string when mapping them.
        /// </summary>
        private int[] CellId_ct37 { get { return GeneralFunctions.ArrayCellId("AV_84"); } }
        private int[] CellId_ct39 { get { return GeneralFunctions.ArrayCellId("AV_86"); } }
        private int[] CellId_ct40 { get { return GeneralFunctions.ArrayCellId("AV_87"); } }
        private int[] CellId_ct42 { get { return GeneralFunctions.ArrayCellId("AV_89"); } }
        private int[] CellId_ct45 { get { return GeneralFunctions.ArrayCellId("AV_92"); } }
        private int[] CellId_ct46 { get { return GeneralFunctions.ArrayCellId("AV_93"); } }
        private int[] CellId_ct47 { get { return GeneralFunctions.ArrayCellId("AV_95"); } }
        private int[] CellId_ct50 { get { return GeneralFunctions.ArrayCellId("AV_100"); } }
        private int[] CellId_ct52 { get { return GeneralFunctions.ArrayCellId("AV_102"); } }
        private int[] CellId_ct55 { get { return GeneralFunctions.ArrayCellId("AV_105"); } }
        private int[] CellId_ct56 { get { return GeneralFunctions.ArrayCellId("AV_106"); } }
        private int[] CellId_ct57 { get { return GeneralFunctions.ArrayCellId("AV_107"); } }
        private int[] CellId_ct59 { get { return GeneralFunctions.ArrayCellId("AV_109"); } }

        /// <summary>
        /// Editing P_68 triggers the currency rework in CellChange_0, and the cell is locked for
        /// LoaiToKhai "B". BG_68 holds the currency code text that every method compares with
        /// "VND".
        /// </summary>
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_68"); } }
        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BG_68"); } }
        #endregion
        /// <summary>
        /// The E-column cells hold message texts. The validators read them with HTKKFile.GetMessage
        /// and attach them to the cells they mark pink.
        /// </summary>
        private string cellId_E13 = "E_13";
        private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId(cellId_E13); } }
        private string cellId_E19 = "E_19";
        private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId(cellId_E19); } }
        private string cellId_E25 = "E_25";
        private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId(cellId_E25); } }
        private int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        private int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }
        private int[] CellId_E36 { get { return GeneralFunctions.ArrayCellId("E_36"); } }
        /// <summary>
        /// This column index is combined with DataLocationTemplateRowStart minus one to address the
        /// date cell of each appendix row in ValidateSecondSheet. Both values are lowered by one so
        /// they can index Cells directly.
        /// </summary>
        private int idxPL1_ColD { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }

        #region Methods

        /// <summary>
        /// Fills the main sheet when the form is prepared. It ticks the period case, sets the
        /// checkbox defaults, writes the settlement name and code, applies currency formats to the
        /// AV cells and locks the currency cell for LoaiToKhai "B". Sheet 0's cell types are saved
        /// last, after all of these changes.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet0 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];

                /*
                * dk8.5 - TT 176/2014
                * - Trường hợp 1: Thay đổi niên độ kế toán
            1. Trường hợp điều chỉnh niên độ kế toán
            - Tiêu mục 3804: Doanh nghiệp thay đổi niên độ kế toán năm và lựa chọn ngày kết thúc niên độ nằm giữa hai ngày 31/12 và ngày 30/9.
            - Tiêu mục 3753: Doanh nghiệp thay đổi niên độ kế toán, lựa chọn ngày kết thúc niên độ nghĩa là kỳ tính thuế thu nhập doanh nghiệp từ 01/10 đến 30/9.
            2. Trường hợp Doanh nghiệp chọn ngày 30/9:
            - Tiêu mục 3954: Doanh nghiệp chuyển đổi từ ngày 31/12 sang ngày 30/9 cần đăng ký chuyển đổi và cần nộp bộ báo cáo tài chính bao gồm 03 tháng từ 1/10 năm trước đến hết 31/12 năm trước và bộ báo cáo tài chính của 09 tháng năm nay.
                * */
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    // Only the values "1", "2" and "3" tick a box and write the code into X_30.
                    // Any other value leaves all three boxes and X_30 untouched. The switch never
                    // clears a box ticked earlier.
                    case "1":
                        sheet0.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                        sheet0.Cells[CellId_X30[1], CellId_X30[0]].Text = "3753";
                        break;
                    case "3":
                        sheet0.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                        sheet0.Cells[CellId_X30[1], CellId_X30[0]].Text = "3954";
                        break;
                    case "2":
                        sheet0.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                        sheet0.Cells[CellId_X30[1], CellId_X30[0]].Text = "3804";
                        break;
                }
                // The agent box is pre-ticked only when the agent tax ID is present
                // and the form is new, not loaded from a data file. Otherwise both boxes are
                // cleared.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // This branch runs whenever the agent tax ID is null or empty, whether or not
                    // the form was read from a data file.
                    GeneralFunctions.ChangeValueCell(sheet0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet0, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    // When the form was read from a data file, the ticks are left as loaded, even
                    // though an agent tax ID is present.
                    if (!sheetInfo0.IsReadDataFile)
                        sheet0.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }

                // The name and code are written only when the code is non-empty. Otherwise both
                // cells keep whatever they already held.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sheet0.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheet0.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }

   

                /*set format cell*/
                string listCellFormat = "AV_77###" +
                                             "AV_78###" +
                                             "AV_79###" +
                                             "AV_80###" +
                                             "AV_81###" +
                                             "AV_82###" +
                                             "AV_83###" +
                                             "AV_84###" +
                                             "AV_86###" +
                                             "AV_87###" +
                                             "AV_89###" +
                                             "AV_92###" +
                                             "AV_93###" +
                                             "AV_95###" +
                                             "AV_96###" +
                                             "AV_97###" +
                                             "AV_98###" +
                                             "AV_99###" +
                                             "AV_100###" +
                                             "AV_102###" +
                                             "AV_105###" +
                                             "AV_106###" +
                                             "AV_107###" +
                                             "AV_108###" +
                                             "AV_109";
                // The format is chosen from the code text in BG_68, not from the visible P_68
                // cell. The same list and the same code are used again in CellChange_0 when P_68
                // changes, so both places keep the AV cells formatted alike.
                string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                // The cell ids are passed as one "###"-separated string together with the currency
                // code. The last id has no trailing separator.
                GeneralFunctions.changFormatCell(sheet0, listCellFormat, maLoaiTien);

                // Only the exact value "B" locks the currency cell. Other declaration types leave
                // its Locked state as the template set it.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheet0.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                /*set format cell*/
               
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0],0);
            }
            catch (Exception ex)
            {
                // The method name and the exception are logged before the exception is rethrown,
                // so the caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reacts to an edit on the main sheet. iRow and iCol are compared with the ArrayCellId
        /// indices plus one, so they arrive one greater than those indices. For example, an edit of
        /// AV_80 arrives as iRow 80 and the AV column index plus one. A currency edit rewrites
        /// every total formula and the formats of both sheets. An edit of an input row rewrites the
        /// formulas of the totals that depend on it.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The check is on the active sheet, not on the sheet the edit came from. When
                // another sheet is active, nothing but the final save runs.
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if(sheetIndex == 0)
                {
                    SheetView sheet0 = winFpSpread.Sheets[0];

                    // These default to column BG on the same row as the total. Each block below
                    // switches its own formula to BH only when the code in BG_68 is "VND".
                    string sFormula84 = "BG84";
                    string sFormula86 = "BG86";
                    string sFormula87 = "BG87";
                    string sFormula89 = "BG89";
                    string sFormula92 = "BG92";
                    string sFormula93 = "BG93";
                    string sFormula95 = "BG95";
                    string sFormula100 = "BG100";
                    string sFormula102 = "BG102";
                    string sFormula105 = "BG105";
                    string sFormula106 = "BG106";
                    string sFormula107 = "BG107";
                    string sFormula109 = "BG109";
                    // P_68 is at row index 67, so this branch needs iRow 68. Row 68 is outside
                    // every range tested below, so a currency edit never triggers the per-row
                    // blocks as well.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string listCellFormat = "AV_77###" +
                                                 "AV_78###" +
                                                 "AV_79###" +
                                                 "AV_80###" +
                                                 "AV_81###" +
                                                 "AV_82###" +
                                                 "AV_83###" +
                                                 "AV_84###" +
                                                 "AV_86###" +
                                                 "AV_87###" +
                                                 "AV_89###" +
                                                 "AV_92###" +
                                                 "AV_93###" +
                                                 "AV_95###" +
                                                 "AV_96###" +
                                                 "AV_97###" +
                                                 "AV_98###" +
                                                 "AV_99###" +
                                                 "AV_100###" +
                                                 "AV_102###" +
                                                 "AV_105###" +
                                                 "AV_106###" +
                                                 "AV_107###" +
                                                 "AV_108###" +
                                                 "AV_109";
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheet0, listCellFormat, maLoaiTien);

                        // For example, with code "VND" the AV_84 total gets the formula "BH84".
                        // With any other code, including an empty one, it keeps "BG84".
                        if (maLoaiTien == "VND")
                        {
                            sFormula84 = "BH84";
                            sFormula86 = "BH86";
                            sFormula87 = "BH87";
                            sFormula89 = "BH89";
                            sFormula92 = "BH92";
                            sFormula93 = "BH93";
                            sFormula95 = "BH95";
                            sFormula100 = "BH100";
                            sFormula102 = "BH102";
                            sFormula105 = "BH105";
                            sFormula106 = "BH106";
                            sFormula107 = "BH107";
                            sFormula109 = "BH109";
                        }

                        // All thirteen formulas are assigned here, so after a currency switch no
                        // total still refers to the other column. The per-row blocks below rebuild
                        // one formula at a time with the same rule.
                        sheet0.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = sFormula84;
                        sheet0.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = sFormula86;
                        sheet0.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = sFormula87;
                        sheet0.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = sFormula89;
                        sheet0.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = sFormula92;
                        sheet0.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = sFormula93;
                        sheet0.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = sFormula95;
                        sheet0.Cells[CellId_ct50[1], CellId_ct50[0]].Formula = sFormula100;
                        sheet0.Cells[CellId_ct52[1], CellId_ct52[0]].Formula = sFormula102;
                        sheet0.Cells[CellId_ct55[1], CellId_ct55[0]].Formula = sFormula105;
                        sheet0.Cells[CellId_ct56[1], CellId_ct56[0]].Formula = sFormula106;
                        sheet0.Cells[CellId_ct57[1], CellId_ct57[0]].Formula = sFormula107;
                        sheet0.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = sFormula109;

                        // set format cho pl
                        SheetView sheet1 = winFpSpread.Sheets[1];
                        // Sheets[1] is fetched before this null check. The check only decides
                        // whether the appendix gets reformatted and saved.
                        HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1];
                        if (sheetInfo1 != null)
                        {
                            string listCellPLKQKD = "";
                            int i, j;
                            for (i = 0; i < sheetInfo1.Tables.Count; i++)
                            {
                                HTKKCMCTableInfo objTable = sheetInfo1.Tables[i];
                                int rowStartLoc = objTable.Location.DataLocationTemplateRowStart;
                                for (j = 0; j < objTable.RowsValues.Count; j++)
                                {
                                    // Each table's rows are numbered from
                                    // DataLocationTemplateRowStart, and every row adds ten column
                                    // ids. For example, a table that starts at row 20 with two
                                    // rows adds "Y_20###AE_20###…BC_20###" and then the same ids
                                    // for row 21.
                                    listCellPLKQKD +=
                                        "Y_" + (rowStartLoc + j) + "###" +
                                        "AE_" + (rowStartLoc + j) + "###" +
                                        "AJ_" + (rowStartLoc + j) + "###" +
                                        "AO_" + (rowStartLoc + j) + "###" +
                                        "AT_" + (rowStartLoc + j) + "###" +
                                        "AU_" + (rowStartLoc + j) + "###" +
                                        "AX_" + (rowStartLoc + j) + "###" +
                                        "AZ_" + (rowStartLoc + j) + "###" +
                                        "BA_" + (rowStartLoc + j) + "###" +
                                        "BC_" + (rowStartLoc + j) + "###";
                                }
                            }

                            // This strips the trailing "###" separator. If no table has rows the
                            // string is empty, and no format is applied.
                            if (listCellPLKQKD.Length >= 3)
                            {
                                listCellPLKQKD = listCellPLKQKD.Substring(0, listCellPLKQKD.Length - 3);


                                GeneralFunctions.changFormatCell(sheet1, listCellPLKQKD, maLoaiTien);
                            }
                            // This save runs even when no appendix row existed and no format was
                            // applied.
                            GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1],1);
                        }


                    }
                    // Each block below fires when a cell in the AV column on one of the input rows
                    // feeding that total is edited. One edit can fire several blocks. For example,
                    // editing AV_80 falls inside the ranges for AV_84, AV_86, AV_87, AV_89, AV_92,
                    // AV_93, AV_107 and AV_109, and all eight formulas are rebuilt.
                    if (iRow >= 77 && iRow <= 83 && CellId_ct37[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula84 = "BH84";
                        }

                        sheet0.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = sFormula84;
                    }
                    // Rows 77 to 85 include the AV_84 total itself, so editing that total also
                    // rebuilds this formula.
                    if (iRow >= 77 && iRow <= 85 && CellId_ct39[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula86 = "BH86";
                        }

                        sheet0.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = sFormula86;
                    }
                    if (iRow >= 77 && iRow <= 86 && CellId_ct40[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula87 = "BH87";
                        }

                        sheet0.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = sFormula87;
                    }
                    if (iRow >= 77 && iRow <= 88 && CellId_ct42[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula89 = "BH89";
                        }

                        sheet0.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = sFormula89;
                    }
                    if (iRow >= 77 && iRow <= 90 && CellId_ct45[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula92 = "BH92";
                        }

                        sheet0.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = sFormula92;
                    }
                    // Row 90 is left out of this range while row 91 is added, so an edit on row 90
                    // does not rebuild the AV_93 formula.
                    if (((iRow >= 77 && iRow <= 89) || iRow == 91) && CellId_ct46[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula93 = "BH93";
                        }
                        sheet0.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = sFormula93;
                    }
                    // Only rows 96 and 97, which lie below AV_95, rebuild this total.
                    if (iRow >= 96 && iRow <= 97 && CellId_ct47[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula95 = "BH95";
                        }

                        sheet0.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = sFormula95;
                    }
                    if (iRow >= 95 && iRow <= 99 && CellId_ct50[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula100 = "BH100";
                        }

                        sheet0.Cells[CellId_ct50[1], CellId_ct50[0]].Formula = sFormula100;
                    }
                    if (iRow >= 95 && iRow <= 101 && CellId_ct52[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula102 = "BH102";
                        }

                        sheet0.Cells[CellId_ct52[1], CellId_ct52[0]].Formula = sFormula102;
                    }
                    if (iRow >= 95 && iRow <= 103 && CellId_ct55[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula105 = "BH105";
                        }

                        sheet0.Cells[CellId_ct55[1], CellId_ct55[0]].Formula = sFormula105;
                    }
                    if (((iRow >= 95 && iRow <= 102) || iRow == 104) && CellId_ct56[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula106 = "BH106";
                        }

                        sheet0.Cells[CellId_ct56[1], CellId_ct56[0]].Formula = sFormula106;
                    }
                    // AV_107 depends on both row groups, 77 to 90 and 95 to 103, plus the single
                    // totals on rows 92 and 105.
                    if (((iRow >= 77 && iRow <= 90) || (iRow >= 95 && iRow <= 103) || iRow == 92 || iRow == 105) && CellId_ct57[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula107 = "BH107";
                        }

                        sheet0.Cells[CellId_ct57[1], CellId_ct57[0]].Formula = sFormula107;
                    }
                    // This range is the AV_107 range plus rows 107 and 108, so editing the AV_107
                    // total also rebuilds AV_109.
                    if (((iRow >= 77 && iRow <= 90) || (iRow >= 95 && iRow <= 103) || iRow == 92 || iRow == 105 || iRow == 107 || iRow == 108) && CellId_ct59[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sFormula109 = "BH109";
                        }

                        sheet0.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = sFormula109;
                    }
                }
              
                // This line is outside the active-sheet check, so sheet 0's cell types are saved
                // after every change event, whichever sheet is active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0],0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the ct20_daily and ct20_donvi boxes from both being ticked on the main sheet.
        /// Ticking one clears the other. Unticking leaves the other as it is, so both can end up
        /// clear, which ValidateMainSheet then flags when an agent tax ID exists.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)//sheet to khai chinh
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    // idxRow and idxCol are compared with the ArrayCellId indices directly,
                    // without the plus one used in CellChange_0.
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so an empty box
                        // counts as unticked.
                        bool val = Convert.ToBoolean(sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (val)
                            sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool val = Convert.ToBoolean(sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (val)
                            sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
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
        /// Validates the whole form and returns whether it may proceed. Each validator rebuilds its
        /// own cell marks and tab colour. Then any pink tab gives false. Otherwise the caller's
        /// levelWarning entries are folded into the tab colours and the method returns true.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The main sheet is validated first, then the second sheet.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    ValidateMainSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // When a sheet's info is null, its validator is skipped, and that tab keeps the
                // colour it had before this call.
                if (ToKhaiInfo.SheetInfos[1] != null)
                    ValidateSecondSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // Both sheets have been revalidated. If either tab is pink, it returns false.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                int sheetIndex;
                int levelWarningVal;
                // The keys are tab indices and the values are levels. For example, {1: 1} turns a
                // white tab 1 yellow, {1: 2} turns it pink, and {1: 0} turns it white even if a
                // validator had just marked it.
                foreach (var item in levelWarning)
                {
                    sheetIndex = item.Key;
                    levelWarningVal = item.Value;
                    // levelWarning is applied after the validators, so it can raise a tab to pink.
                    // But a level other than 1 or 2 resets the tab to white and drops the
                    // validator's result.
                    if (levelWarningVal == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (levelWarningVal == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (levelWarningVal != 1 && levelWarningVal != 2)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }
                // This is reached even when the loop above has just turned a tab pink. The return
                // value reflects only the validators' results.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates the main sheet in four steps: the checkbox pair, the tax ID in V_43, the AV
        /// totals against BG or BH, and the required AN cells. Each checked cell has its previous
        /// mark removed before it is tested, so stale pink marks do not survive. At the end, the
        /// tab colour is set from the strongest level reached.
        /// </summary>
        public void ValidateMainSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet0 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];
                // Every failed check in this method sets the level to 2, and no check lowers it
                // again.
                int levelWarningTab = 0;/*Muc do canh bao tab sheet: 0-bình thường, 1-cảnh báo, 2-sai*/

                // The message texts come from the sheet itself, so changing a warning means
                // changing the template cells E13, E19, E25, E32 and E33.
                string warningMsg = HTKKFile.GetMessage(sheet0, CellId_E19);
                string notExitMsg = HTKKFile.GetMessage(sheet0, CellId_E25);
                string warningMsg2 = HTKKFile.GetMessage(sheet0, CellId_E32);
                string warningMsg3 = HTKKFile.GetMessage(sheet0, CellId_E33);
                string warningMsg5 = HTKKFile.GetMessage(sheet0, CellId_E13);

                // Convert.ToBoolean turns a null cell value into false, so an untouched box counts
                // as unticked.
                bool ckDonVi = Convert.ToBoolean(sheet0.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool ckDaiLy = Convert.ToBoolean(sheet0.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);

                //1.Check tích đơn vị và đại lý
                if(!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // Both ticked uses the E25 message, and neither ticked uses the E19 message.
                    // Exactly one ticked passes and clears the marks.
                    if (ckDonVi && ckDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct20_daily[1], CellId_ct20_daily[0], notExitMsg,0);
                        HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], notExitMsg, 0);
                        levelWarningTab = 2;
                    }
                    else if (!ckDonVi && !ckDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct20_daily[1], CellId_ct20_daily[0], warningMsg, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], warningMsg, 0);
                        levelWarningTab = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet0, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        HTKKFile.RemoveValidate(sheet0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                    }
                }
                else
                {
                    // Without an agent tax ID, the tick state is not checked at all, and any
                    // earlier mark on either box is removed.
                    HTKKFile.RemoveValidate(sheet0, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                    HTKKFile.RemoveValidate(sheet0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                }

                int[] cellMST = GeneralFunctions.ArrayCellId("V_43");
                string mstDonVi = sheet0.Cells[cellMST[1], cellMST[0]].Text;
                // The mark is cleared first. An empty tax ID passes, and only a non-empty value
                // that CheckMaSoThue rejects is marked, with the E13 message.
                HTKKFile.RemoveValidate(sheet0, cellMST[1], cellMST[0], false);
                if (!string.IsNullOrEmpty(mstDonVi))
                {
                    if (!ValidateBase.CheckMaSoThue(mstDonVi))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet0, cellMST[1], cellMST[0], warningMsg5, 0);
                        levelWarningTab = 2;
                    }
                }

                string maLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // These are the AV rows that get formulas in CellChange_0. Rows 77 to 83, 96
                // to 99 and 108 only take a number format and are not checked here.
                int[] listIndexCell_AV_cong = new int[] { 84, 86, 87, 89, 92, 93, 95, 100, 102, 105, 106, 107, 109 };
                int[] indexCellCheck;
                for (int i = 0; i < listIndexCell_AV_cong.Length; i++)
                {
                    indexCellCheck = GeneralFunctions.ArrayCellId("AV_" + listIndexCell_AV_cong[i]);
                    // Each declared AV cell on a listed row is compared with the cell on the same
                    // row in column BG, or in BH when the currency code is "VND". CellChange_0
                    // points the same AV cells' formulas at these columns.
                    int[] cellIdThucTe = GeneralFunctions.ArrayCellId("BG_" + listIndexCell_AV_cong[i]);
                    if (maLoaiTien == "VND")
                    {
                        cellIdThucTe = GeneralFunctions.ArrayCellId("BH_" + listIndexCell_AV_cong[i]);
                    }
                    // The source value is read from BG, or from BH when the code is "VND", while
                    // the declared value is read from the AV cell on the same row.
                    double cellThucTe = ConvertHelpers.ConvertToDouble(sheet0.Cells[cellIdThucTe[1], cellIdThucTe[0]].Value);
                    double cellToKhai = ConvertHelpers.ConvertToDouble(sheet0.Cells[indexCellCheck[1], indexCellCheck[0]].Value);
                    double deltaCheck = 0;

                    // Only the background mark is removed here, using a different call from the
                    // RemoveValidate used for the other checks.
                    HTKKFile.RemoveValidateBackGround(sheet0, indexCellCheck[1], indexCellCheck[0]);

                    if (maLoaiTien != "VND")
                    {
                        // The tolerance is 0.1% of the absolute source value, capped at 5, or at
                        // 100000 for "VND". For example, a source of 2000 gives 2, a source of
                        // 10000 hits the cap of 5, and a VND source of 50,000,000 gives 50,000. A
                        // source of 0 gives a tolerance of 0, so the declared value must be 0.
                        deltaCheck = (Math.Abs(cellThucTe) * 0.001 < 5) ? Math.Abs(cellThucTe) * 0.001 : 5;
                    }
                    else
                    {
                        deltaCheck = (Math.Abs(cellThucTe) * 0.001 < 100000) ? Math.Abs(cellThucTe) * 0.001 : 100000;
                    }
                    // Absolute values are compared, so a declared -2000 against a source of 2000
                    // passes. For example, with a source of 2000 and a tolerance of 2, a declared
                    // 2003 exceeds 2002 and is marked.
                    if (Math.Abs(cellToKhai) > Math.Abs(cellThucTe) + deltaCheck || Math.Abs(cellToKhai) < Math.Abs(cellThucTe) - deltaCheck)
                    {
                        if (maLoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet0, indexCellCheck[1], indexCellCheck[0], warningMsg2, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet0, indexCellCheck[1], indexCellCheck[0], warningMsg3, 0);
                        }

                        levelWarningTab = 2;
                    }
                }

                //3.Kiem tra thuế phát sinh
                int[] listIndexCell_AN_Check = new int[] { 73,74,75,76 };
                // Each of AN_73 to AN_76 must have non-empty text. An empty one is marked with the
                // E19 message.
                for(int i = 0; i<listIndexCell_AN_Check.Length; i++)
                {
                    int[] cellQT = GeneralFunctions.ArrayCellId("AN_" + listIndexCell_AN_Check[i]);
                    HTKKFile.RemoveValidate(sheet0, cellQT[1], cellQT[0], false);
                    string tsQT = sheet0.Cells[cellQT[1], cellQT[0]].Text;
                    if (string.IsNullOrEmpty(tsQT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet0, cellQT[1], cellQT[0], warningMsg, 0);
                        levelWarningTab = 2;
                    }
                }
                // The tab colour comes only from this method's own checks and replaces whatever
                // colour the tab had before.
                if (levelWarningTab == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarningTab == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Checks the date in column D of each row of the appendix's first table. Empty dates pass.
        /// A value that HTKKFormater.IsDateTime rejects for the "dd/MM/yyyy" pattern is marked with
        /// message "0071", and a date later than the current moment is marked with the E36 message.
        /// The tab colour is then set from the result.
        /// </summary>
        public void ValidateSecondSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1];
                // When the appendix info is null, the method returns before touching the tab, so
                // tab 1 keeps its earlier colour.
                if (sheetInfo1 == null) return;

                int levelWarningTab = 0;/*Muc do canh bao tab sheet: 0-bình thường, 1-cảnh báo, 2-sai*/
                string warningMsg = HTKKFile.GetMessage(sheet1, CellId_E36);
                // Only the first table is checked here, while CellChange_0 formats the rows of
                // every table.
                HTKKCMCTableInfo table0 = (sheetInfo1 != null && sheetInfo1.Tables != null && sheetInfo1.Tables.Count > 0) ? sheetInfo1.Tables[0] : null;
                // This message is looked up by code rather than read from a sheet cell like the
                // others.
                string warningDateMsg = HTKKFile.GetMessage("0071");
                if (table0 != null)
                {
                    // The template row start is lowered by one so it can index Cells directly,
                    // while the cell id strings in CellChange_0 use the start as it is.
                    int dataStartRow = table0.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < table0.RowsValues.Count; i++)
                    {
                        string srtDate = sheet1.Cells[dataStartRow + i, idxPL1_ColD].Text;
                        // The mark is cleared before the test, so a row fixed by the user loses
                        // its pink on the next validation.
                        HTKKFile.RemoveValidate(sheet1, dataStartRow + i, idxPL1_ColD, false);
                        if (!string.IsNullOrEmpty(srtDate))
                        {
                            DateTime dtDate;
                            if (!HTKKFormater.IsDateTime(srtDate, "dd/MM/yyyy", out dtDate))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet1, dataStartRow + i, idxPL1_ColD, warningDateMsg, 0);
                                levelWarningTab = 2;
                            }
                            else if(dtDate.CompareTo(DateTime.Now)>0)
                            {
                                // DateTime.Now includes the time of day, so the comparison is
                                // against the current moment rather than the start of today.
                                HTKKFile.SetNodeBackGroundPink(sheet1, dataStartRow + i, idxPL1_ColD, warningMsg, 0);
                                levelWarningTab = 2;
                            }
                        }
                    }

                }

                // This colour replaces tab 1's earlier colour. isValidDuLieuTK reads it right
                // after this call.
                if (levelWarningTab == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelWarningTab == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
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
