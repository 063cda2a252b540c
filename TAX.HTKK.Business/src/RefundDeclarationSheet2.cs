/*
 * Drives the first sheet of a declaration form held in a FarPoint spread. AutoBindData_0 fills the
 * period, refund type, tax-office and project cells from the period and common-info objects.
 * CellChange_0, CellEditchange_0 and ButtonClick_0 respond to edits and clicks by writing codes,
 * input masks, derived dates and amounts in words. Validate_0 marks failing cells pink and colors
 * the first tab, while ExportXML_0 and FinishImportXML adjust data around XML export and import.
 * Cells are named by column letters and a one-based row, and the code subtracts one from both to
 * reach the spread's zero-based indexes.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Apart from constant cell ids, the only state the class holds is two combo-box cell types,
    /// and these are shared by the month and quarter period pickers. Every method that receives a
    /// spread works on its Sheets[0].
    /// </summary>
    public class RefundDeclarationSheet2
    {
        /// <summary>
        /// Later handlers read back what this method writes: ButtonClick_0 reads the period type it
        /// puts in AA17, and the AG codes here drive the AM masks. Any failure is logged under the
        /// method name and rethrown, so cells written before the failing step keep their new
        /// values.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetview = winFpSpread.Sheets[0];
                // AB17 receives the period text next to the period type. Row 16 and the other
                // literal rows here are zero-based, so they land one sheet row lower.
                sheetview.Cells[16, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = PeriodInfo.KieuKy;
                sheetview.Cells[16, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = PeriodInfo.kyKKhai;
                // BD99 gets "0" only when the period type is exactly "M". Every other value,
                // including "Q", gives "1".
                sheetview.Cells[98, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = (PeriodInfo.KieuKy.Equals("M")) ? "0" : "1";
                // G19 and G21 take the raw from and to period strings. These are the same cells
                // that are given the month or quarter combo lists further down.
                sheetview.Cells[18, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.TuThang;
                sheetview.Cells[20, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.DenThang;
                // L12 and BD12 are written only when a non-empty business-line value is supplied.
                // Otherwise L12 keeps whatever it already holds, and the next step reads L12 in
                // either case.
                if (!PeriodInfo.NganhNgheKinhDoanh.Equals(""))
                {
                    sheetview.Cells[11, HTKKFile.ColumnLettersToIndex("L") - 1].Text = PeriodInfo.NganhNgheKinhDoanh;
                    sheetview.Cells[11, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = PeriodInfo.TieuMucHachToanVal;
                }
                string lydoHoanThue = sheetview.Cells[11, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                // The text in L12 decides which reason list loads into the J_23 combo: catalogue
                // category 0 for "Hoàn xuất khẩu" and category 1 for "Hoàn dự án đầu tư". Any
                // other text leaves the cell type of J_23 untouched.
                if (lydoHoanThue.Equals("Hoàn xuất khẩu"))
                {
                    // GetDM returns null when the catalogue file is missing or fails to parse. The
                    // ?? turns that null into an empty list, so the combo receives zero items
                    // rather than a null array. The relative path resolves against the process's
                    // current directory.
                    string[] arrLyDo = (GetDM(@"..\InterfaceIni\Catalogue_Ly_Do_Hoan_Thue.xml", 0) ?? new List<string>()).ToArray();
                    ComboBoxCellType combobox = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                    combobox.Items = arrLyDo;
                    sheetview.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combobox;
                    // Once the combo is in place, the value held in static cell 16 is written back
                    // as the cell text. This lets the earlier choice show again inside the new
                    // list.
                    sheetview.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].Text = ToKhaiInfo.SheetInfos[0].StaticCells[16].Value;
                }
                else if (lydoHoanThue.Equals("Hoàn dự án đầu tư"))
                {
                    string[] arrLyDo = (GetDM(@"..\InterfaceIni\Catalogue_Ly_Do_Hoan_Thue.xml", 1) ?? new List<string>()).ToArray();
                    ComboBoxCellType combobox = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                    combobox.Items = arrLyDo;
                    sheetview.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combobox;
                    sheetview.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].Text = ToKhaiInfo.SheetInfos[0].StaticCells[16].Value;
                }
                // In month mode, TuThang and DenThang are expected in MM/yyyy form, because "01/"
                // is prefixed and the result is parsed as dd/MM/yyyy. For "02/2024", AA gets
                // 01/02/2024 and AB gets 29/02/2024, which is the first of the month plus one
                // month minus one day. Text in any other form makes ParseExact throw, and the
                // catch logs and rethrows it.
                if (PeriodInfo.KieuKy == "M")
                {
                    sheetview.Cells[18, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = DateTime.ParseExact("01/" + PeriodInfo.TuThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                    sheetview.Cells[18, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = (DateTime.ParseExact("01/" + PeriodInfo.TuThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1)).AddDays(-1).ToString("dd/MM/yyyy");
                    sheetview.Cells[18, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.TuThang;
                    sheetview.Cells[18, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.TuThang;

                    sheetview.Cells[20, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = DateTime.ParseExact("01/" + PeriodInfo.DenThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                    sheetview.Cells[20, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = (DateTime.ParseExact("01/" + PeriodInfo.DenThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1)).AddDays(-1).ToString("dd/MM/yyyy");
                    sheetview.Cells[20, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.DenThang;
                    sheetview.Cells[20, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.DenThang;
                }
                else
                {
                    // In quarter mode, the from row is built from PeriodInfo.Quy and Nam rather
                    // than TuThang. The to row splits DenThang on "/" into a quarter number and a
                    // year, so DenThang must read like "3/2024". A non-numeric part makes
                    // int.Parse throw. In both rows, AC and AD simply copy the raw period strings.
                    sheetview.Cells[18, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(PeriodInfo.Quy), int.Parse(PeriodInfo.Nam), 1, 1).ToString("dd/MM/yyyy");
                    sheetview.Cells[18, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = GeneralFunctions.GetNgayCuoiQuy(int.Parse(PeriodInfo.Quy), int.Parse(PeriodInfo.Nam), 1, 1).ToString("dd/MM/yyyy");
                    sheetview.Cells[18, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.TuThang;
                    sheetview.Cells[18, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.TuThang;

                    sheetview.Cells[20, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(PeriodInfo.DenThang.Split('/')[0]), int.Parse(PeriodInfo.DenThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    sheetview.Cells[20, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = GeneralFunctions.GetNgayCuoiQuy(int.Parse(PeriodInfo.DenThang.Split('/')[0]), int.Parse(PeriodInfo.DenThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    sheetview.Cells[20, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.DenThang;
                    sheetview.Cells[20, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.DenThang;
                }

                /// Kiểm tra
                bool isQuy = PeriodInfo.KieuKy == "Q";
                bool isThang = PeriodInfo.KieuKy == "M";
                // Month mode puts the list 1 to 12 on both period cells, and quarter mode puts Q1
                // to Q4 on them. Any other period type leaves their cell types as they were. Both
                // cells receive the single combo instance that the init call has just created.
                if (isThang)
                {
                    this.initComboboxThang();
                    sheetview.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = this.comboThang;
                    sheetview.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = this.comboThang;
                }
                else if (isQuy)
                {
                    this.initComboboxQuy();
                    sheetview.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = this.comboQuy;
                    sheetview.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = this.comboQuy;
                }
                /// End kiểm tra 
                string nameTable = "01_DNHT_I";
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // If no table is named "01_DNHT_I", Find returns null and the next line throws.
                // DataLocationTemplateRowStart is treated as a one-based row, hence the rowIndex -
                // 1 below. For a start of 30 with three rows, the loop covers sheet rows 30 to 32.
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables.Find(table => table.TableName == nameTable);
                int dataStartRow = tableInfo.Location.DataLocationTemplateRowStart;
                int dataEndRow = dataStartRow + tableInfo.RowsValues.Count - 1;
                // Xét định dạng trường input (nhập ở giữa dòng trên chỉ tiêu)
                int inputColumn = HTKKFile.ColumnLettersToIndex("AM");
                // Each data row gets a new input mask in column AM, chosen from the period code in
                // AG. This is the same choice CellChange_0 makes when AH changes.
                for (int rowIndex = dataStartRow; rowIndex <= dataEndRow; ++rowIndex)
                {
                    int dilim_Index = HTKKFile.ColumnLettersToIndex("AH");
                    // The period type code sits two columns left of AH in zero-based terms, which
                    // is column AG. Validate_0 reads the same column as AG - 1, so both
                    // places must stay in step.
                    string dilim = sheetview.Cells[rowIndex - 1, dilim_Index - 2].Text;
                    string dateValue = sheetview.Cells[rowIndex - 1, inputColumn - 1].Text;
                    if (!String.IsNullOrEmpty(dateValue))
                    {

                        // Saved values lose every "Q" and "/" before the mask is applied, leaving
                        // digits only. For example, "Q2/2024" becomes "22024" and "05/2024"
                        // becomes "052024".
                        sheetview.Cells[rowIndex - 1, inputColumn - 1].Text = dateValue.Replace("Q", "").Replace("/", "");
                    }
                    MaskCellType dateType = new MaskCellType();
                    // MaskChar sets the character the mask shows in positions not yet filled.
                    dateType.MaskChar = '.';
                    // The patterns are: Y takes four digits, Q one digit and a year, M two digits
                    // and a year, and D a full day, month and year. Any other code sets no Mask
                    // pattern, but the cell type is still replaced below.
                    switch (dilim)
                    {
                        case "Y":
                            dateType.Mask = ("0000");
                            break;
                        case "Q":
                            dateType.Mask = ("0/0000");
                            break;
                        case "M":
                            dateType.Mask = ("00/0000");
                            break;
                        case "D":
                            dateType.Mask = ("00/00/0000");
                            break;
                        default:
                            break;
                    }
                    // ResetCellType drops the cell type the template gave the cell, and the new
                    // mask type is assigned afterwards.
                    sheetview.Cells[rowIndex - 1, inputColumn - 1].ResetCellType();
                    sheetview.Cells[rowIndex - 1, inputColumn - 1].CellType = dateType;

                }

                // L_14 receives the tenCQTCapCuc name, T_14 receives a second office name and
                // AG_14 receives an office code. Only the two name cells are locked against user
                // editing; the code cell stays editable.
                int[] cellTargetId_TenCqTCC = GeneralFunctions.ArrayCellId("L_14");
                int[] cellTargetId_TenCqTNN = GeneralFunctions.ArrayCellId("T_14");
                int[] cellTargetId_MaCqTNN = GeneralFunctions.ArrayCellId("AG_14");
                sheetview.Cells[cellTargetId_TenCqTCC[1], cellTargetId_TenCqTCC[0]].Locked = true;
                sheetview.Cells[cellTargetId_TenCqTNN[1], cellTargetId_TenCqTNN[0]].Locked = true;

                string TenCqTCC_BangChu = TTinChung.tenCQTCapCuc;
                string TenCqTNN_BangChu = TTinChung.tenCQTNoiNop;
                // When the name has a dash at index 4, Substring(6) drops the first six
                // characters, so "abcd- xyz" becomes "xyz". Without a dash at that position, the
                // name is used whole.
                if (TenCqTCC_BangChu.IndexOf("-") == 4)
                {
                    TenCqTCC_BangChu = TenCqTCC_BangChu.Substring(6).Trim();
                }
                // When maCQTCapCuc is one of these four codes, T_14 and AG_14 come from
                // tenCQTNoiNop and maCQTNoiNop. For any other code, T_14 repeats the trimmed
                // tenCQTCapCuc name and AG_14 takes maCQTCapCuc. Contains compares whole codes
                // only, not prefixes.
                if ("10100,70100,71300,71100".Split(',').Contains(TTinChung.maCQTCapCuc))
                {
                    sheetview.Cells[cellTargetId_TenCqTCC[1], cellTargetId_TenCqTCC[0]].Text = TenCqTCC_BangChu;
                    sheetview.Cells[cellTargetId_TenCqTNN[1], cellTargetId_TenCqTNN[0]].Text = TTinChung.tenCQTNoiNop;
                    sheetview.Cells[cellTargetId_MaCqTNN[1], cellTargetId_MaCqTNN[0]].Text = TTinChung.maCQTNoiNop;
                }
                else
                {
                    sheetview.Cells[cellTargetId_TenCqTCC[1], cellTargetId_TenCqTCC[0]].Text = TenCqTCC_BangChu;
                    sheetview.Cells[cellTargetId_TenCqTNN[1], cellTargetId_TenCqTNN[0]].Text = TenCqTCC_BangChu;
                    // TenCqTNN_BangChu is kept equal to what T_14 now shows, because the
                    // row-height step below compares the lengths of the two names.
                    TenCqTNN_BangChu = TenCqTCC_BangChu;
                    sheetview.Cells[cellTargetId_MaCqTNN[1], cellTargetId_MaCqTNN[0]].Text = TTinChung.maCQTCapCuc;

                }

                // The name row grows only when the longer of the two names exceeds 30 characters.
                // The ratio of preferred height to current height, times 5, is added to the
                // preferred height. For a preferred height of 40 and a height of 20, the ratio is
                // 2 and the row becomes 50.
                FarPoint.Win.Spread.Row r = sheetview.Rows[cellTargetId_TenCqTCC[1]];
                float preferredheight = r.GetPreferredHeight();
                string temp = TenCqTCC_BangChu;
                if (TenCqTCC_BangChu.Length < TenCqTNN_BangChu.Length)
                {
                    temp = TenCqTNN_BangChu;
                }
                if (temp.Length > 30)
                {
                    float y = preferredheight / r.Height;
                    preferredheight += ((float)y) * 5;
                    r.Height = preferredheight;
                }
                //// Thông tin dự án
                if (PeriodInfo.MaHSDuAnDT.Equals(""))
                {
                    // Zero-based rows 41 to 52 are sheet rows 42 to 53. These hold the project
                    // block, including J_43 and the J_46 to J_53 inputs checked in
                    // Validate_0.
                    for (int i = 41; i < 53; i++)
                    {
                        sheetview.SetRowVisible(i, false);
                    }
                }
                else
                {
                    // When a project code is present, it goes into J_43 and the same twelve rows
                    // are shown again. This undoes a hide left by an earlier call on the same
                    // sheet.
                    int[] cellId = GeneralFunctions.ArrayCellId("J_43");
                    sheetview.Cells[cellId[1], cellId[0]].Text = PeriodInfo.MaHSDuAnDT;
                    for (int i = 41; i < 53; i++)
                    {
                        sheetview.SetRowVisible(i, true);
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
        /// Handles a committed cell change. iRow and iCol arrive one-based, and each branch
        /// subtracts one before touching cells. The branch is chosen by column, and also by row for
        /// L12 and J23; only the first match runs. Unlike the other handlers, exceptions here are
        /// logged and swallowed, so a failing step can leave the sheet partly updated without the
        /// caller knowing.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                int row = (int)iRow;
                int column_1 = HTKKFile.ColumnLettersToIndex("L");
                int column_1_value = HTKKFile.ColumnLettersToIndex("J");
                int ma_column_1 = HTKKFile.ColumnLettersToIndex("BD");
                int ma_column_2 = HTKKFile.ColumnLettersToIndex("BH");
                // xxx_ is column AH and input_dilim is column AM. Edits in AA or AX refresh the
                // two totals written in words.
                int xxx_ = HTKKFile.ColumnLettersToIndex("AH");
                int input_dilim = HTKKFile.ColumnLettersToIndex("AM");
                int inputColumn1 = HTKKFile.ColumnLettersToIndex("AA");
                int inputColumn2 = HTKKFile.ColumnLettersToIndex("AX");
                SheetView sheetview = winFpSpread.Sheets[0];
                // Nếu là loại hoàn thuế , chọn loại thì update mã
                if (iCol == column_1 && iRow == 12)
                {
                    // Picking a refund type in L12 writes into BD12 the key of the first
                    // LoaiHoanThue entry whose value equals the cell text. If no entry matches,
                    // BD12 keeps its old code.
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.LoaiHoanThue)
                    {
                        if (sheetview.Cells[row - 1, column_1 - 1].Text == item.Value)
                        {
                            sheetview.Cells[row - 1, ma_column_1 - 1].Text = item.Key;
                            break;
                        }
                    }
                }
                else if (iCol == column_1_value && iRow == 23)
                {
                    // The same lookup runs for the reason cell J23: the key of the first matching
                    // LyDoHoanThue value goes to BH23, and a text with no match leaves BH23
                    // unchanged.
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.LyDoHoanThue)
                    {
                        if (sheetview.Cells[row - 1, column_1_value - 1].Text == item.Value)
                        {
                            sheetview.Cells[row - 1, ma_column_2 - 1].Text = item.Key;
                            break;
                        }
                    }
                }

                else if (iCol == xxx_)
                {
                    // A change in AH re-reads the period code in AG, empties AM and gives AM the
                    // mask for that code. An old value typed under a different pattern is
                    // therefore cleared rather than reinterpreted.
                    string dilim = sheetview.Cells[row - 1, xxx_ - 2].Text;
                    MaskCellType dateType = new MaskCellType();
                    dateType.MaskChar = '.';
                    switch (dilim)
                    {
                        case "Y":
                            dateType.Mask = ("0000");
                            break;
                        case "Q":
                            dateType.Mask = ("0/0000");
                            break;
                        case "M":
                            dateType.Mask = ("00/0000");
                            break;
                        case "D":
                            dateType.Mask = ("00/00/0000");
                            break;
                        default:
                            break;
                    }
                    sheetview.Cells[(int)iRow - 1, input_dilim - 1].Text = "";
                    sheetview.Cells[(int)iRow - 1, input_dilim - 1].ResetCellType();
                    sheetview.Cells[(int)iRow - 1, input_dilim - 1].CellType = dateType;
                }
                else if (iCol == inputColumn1 || iCol == inputColumn2)
                {
                    // An amount edit rewrites the totals in words, which sit below the data table
                    // and move down by rowCnt - 1 rows. With three table rows, the code reads
                    // AX_84 and writes its words two rows below L_84. It then reads L_88 and
                    // writes two rows below Z_86. The second total is converted only when its
                    // source cell is non-empty.
                    int rowCnt = 0;
                    string nameTable = "01_DNHT_I";
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables.Find(table => table.TableName == nameTable);
                    rowCnt = tableInfo.RowsValues.Count;
                    int col1_IndexCell = 82 + rowCnt - 1;
                    int col2_IndexCell = 86 + rowCnt - 1;
                    string warningString = GeneralFunctions.GetValue(sheetview, "AX_" + col1_IndexCell);
                    string moneyTranslate = MoneyHelpers.MoneyToText(warningString);
                    winFpSpread.Sheets[0].Cells[CellId_TongTienNSNN_BangChu[1] + rowCnt - 1, CellId_TongTienNSNN_BangChu[0]].Text = moneyTranslate;
                    warningString = GeneralFunctions.GetValue(sheetview, "L_" + col2_IndexCell);
                    if (warningString != null && !string.IsNullOrEmpty(warningString))
                    {
                        moneyTranslate = MoneyHelpers.MoneyToText(warningString);
                        winFpSpread.Sheets[0].Cells[CellId_TongTienHoanTra_BangChu[1] + rowCnt - 1, CellId_TongTienHoanTra_BangChu[0]].Text = moneyTranslate;
                    }
                }
                else if (iCol == input_dilim)
                {
                    /// Kiểm tra ngày hợp lệ dilim= Q: 1/2013,2/2013... 
                    string dilim = sheetview.Cells[row - 1, xxx_ - 2].Text;
                    // Editing AM turns the typed period into a date range: BI gets the start date,
                    // BJ the end date, and BK and BL hold month/year text or the typed value. Text
                    // that fails to parse for its code makes the branch return early, so BI to BL
                    // keep their previous values.
                    string dateValue = sheetview.Cells[(int)iRow - 1, input_dilim - 1].Text;
                    // The message dialog is created on every pass, but it is shown only for an AG
                    // code other than M, D, Y or Q, after AM has been emptied.
                    frmMessage frm = new frmMessage("0456", "3", "", "Thông báo");
                    switch (dilim)
                    {
                        case "M":
                            if (ConvertHelpers.ConvertToDateTime("01/" + dateValue, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }

                            // For "02/2024", BI becomes 01/02/2024 and BJ becomes 29/02/2024,
                            // while BK and BL repeat "02/2024".
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text = DateTime.ParseExact("01/" + dateValue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text = (DateTime.ParseExact("01/" + dateValue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1)).AddDays(-1).ToString("dd/MM/yyyy");
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = dateValue;
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = dateValue;
                            break;
                        // A full date is its own range: BI and BJ take it as typed, and BK and BL
                        // take its MM/yyyy form. For example, "15/03/2024" gives "03/2024".
                        case "D":
                            if (ConvertHelpers.ConvertToDateTime(dateValue, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text = dateValue;
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text = dateValue;
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = ConvertHelpers.ConvertToDateTime(dateValue, "dd/MM/yyyy").ToString("MM/yyyy");
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = ConvertHelpers.ConvertToDateTime(dateValue, "dd/MM/yyyy").ToString("MM/yyyy");
                            break;
                        // For "2023", BI is 01/01/2023 and BJ is 01/12/2023 plus a month minus a
                        // day, which is 31/12/2023. BK and BL become "01/2023" and "12/2023".
                        case "Y":
                            if (ConvertHelpers.ConvertToDateTime("01/01/" + dateValue, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text = DateTime.ParseExact("01/01/" + dateValue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text = (DateTime.ParseExact("01/12/" + dateValue, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1)).AddDays(-1).ToString("dd/MM/yyyy"); ;
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = "01/" + dateValue;
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = "12/" + dateValue;
                            break;
                        // A "Q" prefix on the quarter number is removed before use, and the first
                        // month is zero-padded to two digits, so "3/2023" is checked as
                        // 01/07/2023. BJ is the GetNgayDauQuy date plus three months minus one
                        // day. A value without "/" makes Split(...)[1] throw, and the outer catch
                        // only logs it.
                        case "Q":
                            if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(dateValue.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + dateValue.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(dateValue.Split('/')[0].Replace("Q", "")), int.Parse(dateValue.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(dateValue.Split('/')[0].Replace("Q", "")), int.Parse(dateValue.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = dateValue;
                            sheetview.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = dateValue;
                            break;
                        default:
                            sheetview.Cells[(int)iRow - 1, input_dilim - 1].Text = "";
                            frm.ShowDialog();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs while L12 is being edited, with iRow and iCol one-based. It updates the code in
        /// BD_12 and reloads the J_23 reason list the way AutoBindData_0 does. Unlike
        /// AutoBindData_0, it leaves the text of J_23 as it stands. Errors are logged and rethrown.
        /// </summary>
        public void CellEditchange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetview = winFpSpread.Sheets[0];
                // The test (int)iRow - 1 == 11 matches the same one-based row 12 that CellChange_0
                // tests directly.
                if (iCol == HTKKFile.ColumnLettersToIndex("L") && (int)iRow - 1 == 11)
                {
                    Dictionary<string, string> temp = HTKKWinDictionaryDiaDanh.LoaiHoanThue;
                    string p = sheetview.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                    foreach (KeyValuePair<string, string> item in temp)
                    {
                        if (item.Value == p)
                        {
                            // The code cell BD_12 is the same cell that CellChange_0 writes to
                            // via BD - 1.
                            sheetview.Cells[GeneralFunctions.ArrayCellId("BD_12")[1], GeneralFunctions.ArrayCellId("BD_12")[0]].Text = item.Key;
                            break;
                        }
                    }
                    // Only the two named refund types swap the J_23 list. Any other text keeps
                    // whatever list J_23 already has.
                    if (p.Equals("Hoàn xuất khẩu"))
                    {
                        string[] arrLyDo = (GetDM(@"..\InterfaceIni\Catalogue_Ly_Do_Hoan_Thue.xml", 0) ?? new List<string>()).ToArray();
                        ComboBoxCellType combobox = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                        combobox.Items = arrLyDo;
                        sheetview.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combobox;
                    }
                    else if (p.Equals("Hoàn dự án đầu tư"))
                    {
                        string[] arrLyDo = (GetDM(@"..\InterfaceIni\Catalogue_Ly_Do_Hoan_Thue.xml", 1) ?? new List<string>()).ToArray();
                        ComboBoxCellType combobox = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                        combobox.Items = arrLyDo;
                        sheetview.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combobox;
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
        /// Acts only while the first sheet is active; clicks on other sheets do nothing. It pairs
        /// S_8 with S_10 and E_17 with K_17, so a click on one cell sets its partner. idxRow and
        /// idxCol are compared directly with ArrayCellId results, without the minus-one step
        /// CellChange_0 applies.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int currentSheetIndex = winFpSpread.ActiveSheetIndex;
                if (currentSheetIndex == 0)
                {
                    SheetView sheetview = winFpSpread.Sheets[0];
                    // S_8 and S_10 are both read before either is written, so each branch works
                    // from the values present when the handler began. Convert.ToBoolean turns a
                    // null cell value into false.
                    bool isNopThuaTruocHoanSau = Convert.ToBoolean(sheetview.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value);
                    bool isHoanTruocNopThuaSau = Convert.ToBoolean(sheetview.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value);
                    // A click on S_8 sets S_10 to the negation of the value read from S_8. For
                    // example, false in S_8 makes S_10 true.
                    if (idxRow == CellId_HTTruocKTSau[1] && idxCol == CellId_HTTruocKTSau[0])
                    {
                        if (!isNopThuaTruocHoanSau)
                        {
                            sheetview.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value = true;
                        }
                        else
                        {
                            sheetview.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value = false;
                        }
                    }
                    else if (idxRow == CellId_KTTruocHTSau[1] && idxCol == CellId_KTTruocHTSau[0])
                    {
                        // A click on S_10 mirrors the same rule onto S_8: false read from S_10
                        // ticks S_8, and true unticks it.
                        if (!isHoanTruocNopThuaSau)
                        {
                            sheetview.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value = true;
                        }
                        else
                        {
                            sheetview.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value = false;
                        }
                    }
                    // Month or quarter mode is taken from AA17, which AutoBindData_0 fills
                    // with the period type. Clicking a mode box does not update AA17.
                    bool isQuy = sheetview.Cells[16, HTKKFile.ColumnLettersToIndex("AA") - 1].Text == "Q";
                    bool isThang = sheetview.Cells[16, HTKKFile.ColumnLettersToIndex("AA") - 1].Text == "M";
                    // A click on K_17 while AA17 is not "Q" ticks E_17 and puts the month list on
                    // G_19 and G_21. When AA17 is "Q", it unticks E_17 and loads the quarter list
                    // instead.
                    if (idxRow == CellId_KeKhai_Quy[1] && idxCol == CellId_KeKhai_Quy[0])
                    {
                        if (!isQuy)
                        {
                            sheetview.Cells[CellId_KeKhai_Thang[1], CellId_KeKhai_Thang[0]].Value = true;
                            this.initComboboxThang();
                            sheetview.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = this.comboThang;
                            sheetview.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = this.comboThang;
                        }
                        else
                        {
                            sheetview.Cells[CellId_KeKhai_Thang[1], CellId_KeKhai_Thang[0]].Value = false;
                            this.initComboboxQuy();
                            sheetview.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = this.comboQuy;
                            sheetview.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = this.comboQuy;
                        }
                    }
                    else if (idxRow == CellId_KeKhai_Thang[1] && idxCol == CellId_KeKhai_Thang[0])
                    {
                        // A click on E_17 while AA17 is not "M" ticks K_17 and loads the quarter
                        // list. When AA17 is "M", it unticks K_17 and loads the month list, so on
                        // a month form the period cells keep month choices.
                        if (!isThang)
                        {
                            sheetview.Cells[CellId_KeKhai_Quy[1], CellId_KeKhai_Quy[0]].Value = true;
                            this.initComboboxQuy();
                            sheetview.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = this.comboQuy;
                            sheetview.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = this.comboQuy;
                        }
                        else
                        {
                            sheetview.Cells[CellId_KeKhai_Quy[1], CellId_KeKhai_Quy[0]].Value = false;
                            this.initComboboxThang();
                            sheetview.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = this.comboThang;
                            sheetview.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = this.comboThang;
                        }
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
        /// Replaces comboQuy with a new combo whose item text and item data are both "Q1" to "Q4".
        /// Cells that were given the old instance keep it until they are reassigned, so callers set
        /// both period cells right after this call.
        /// </summary>
        private void initComboboxQuy()
        {
            this.comboQuy = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            string[] comboData = new string[4];
            for (int i = 1; i <= 4; i++)
            {
                comboData[i - 1] = "Q" + i;
            }
            this.comboQuy.ItemData = comboData;
            this.comboQuy.Items = comboData;
        }
        /// <summary>
        /// Builds comboThang the same way with "1" to "12". The numbers are not zero-padded, so the
        /// list offers "5" rather than "05".
        /// </summary>
        private void initComboboxThang()
        {
            this.comboThang = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            string[] comboData = new string[12];
            for (int i = 1; i <= 12; i++)
            {
                comboData[i - 1] = i + "";
            }
            this.comboThang.ItemData = comboData;
            this.comboThang.Items = comboData;
        }
        /// <summary>
        /// Rewrites kyKKhai in the exported XML from the date in static cell 63 (dd/MM/yyyy,
        /// invariant culture), using the period type already stored in kieuKy. The XPath is
        /// relative, so xmlNode must directly contain HSoKhaiThue. A missing node or an unparsable
        /// date is logged and swallowed, and the XML is left as it was.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                XmlNode node_kieuKy = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kieuKy");
                XmlNode node_kiKhai = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai");
                DateTime dateCurrSystem = DateTime.ParseExact(ToKhaiInfo.SheetInfos[0].StaticCells[63].Value, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                if (node_kieuKy.InnerText == "Q")
                {
                    // Integer division maps the month to its quarter: a date of 15/08/2024 gives
                    // (8 - 1) / 3 + 1 = 3, so the text is "3/2024". Any kieuKy other than "Q"
                    // gives "08/2024".
                    node_kiKhai.InnerText = (((dateCurrSystem.Month - 1) / 3 + 1)).ToString() + "/" + dateCurrSystem.ToString("yyyy");
                }
                else
                {
                    node_kiKhai.InnerText = dateCurrSystem.ToString("MM/yyyy");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// After an XML import, rebuilds the two amounts-in-words cells from the imported figures.
        /// The words for tongCot11 go to the BuTruChoKhoanPNop tienBangChu cell, and the words for
        /// soTienHoanTra go to the HoanTraTrucTiep tienBangChu cell. Paths must match in full,
        /// including the HSoThueDTu root. A path that is not found yields null, and the dereference
        /// throws to the caller because this method has no catch.
        /// </summary>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            HTKKCMCCellInfo bangChuHoanThue= ToKhaiInfo.SheetInfos[0]
                                   .StaticCells
                                   .Find(delegate (HTKKCMCCellInfo cell)
                                   {
                                       return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tienBangChu");
                                   });
            HTKKCMCCellInfo soTienHoanKhauTru= ToKhaiInfo.SheetInfos[0]
                                   .StaticCells
                                   .Find(delegate (HTKKCMCCellInfo cell)
                                   {
                                       return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tongCot11");
                                   });
            HTKKCMCCellInfo bangChuTraTrucTiep = ToKhaiInfo.SheetInfos[0]
                                   .StaticCells
                                   .Find(delegate (HTKKCMCCellInfo cell)
                                   {
                                       return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/tienBangChu");
                                   });
            HTKKCMCCellInfo soTienHoanTraTrucTiep = ToKhaiInfo.SheetInfos[0]
                                   .StaticCells
                                   .Find(delegate (HTKKCMCCellInfo cell)
                                   {
                                       return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/soTienHoanTra");
                                   });

            // CellTemplate row and column indexes are treated as one-based, hence the - 1 on each.
            winFpSpread.Sheets[0].Cells[bangChuHoanThue.CellTemplate.RowIndex - 1, bangChuHoanThue.CellTemplate.ColIndex - 1].Value = MoneyHelpers.MoneyToText(soTienHoanKhauTru.Value);
            winFpSpread.Sheets[0].Cells[bangChuTraTrucTiep.CellTemplate.RowIndex - 1, bangChuTraTrucTiep.CellTemplate.ColIndex - 1].Value = MoneyHelpers.MoneyToText(soTienHoanTraTrucTiep.Value);
            // Zero-based cell (13, 11) is L_14, which holds the tenCQTCapCuc name; its text is
            // read and assigned straight back unchanged.
            string xxx = winFpSpread.Sheets[0].Cells[13, 11].Text;

            winFpSpread.Sheets[0].Cells[13, 11].Text = xxx;
        }
        /// <summary>
        /// Returns true whenever Validate_0 finishes without throwing. Validation results show only
        /// as pink cells and the tab color, and HeaderInfo is not consulted. An exception from
        /// Validate_0 is logged a second time here and rethrown.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }
        /// <summary>
        /// Checks the project block and each data-table row. A failing cell is marked pink through
        /// SetNodeBackGroundPink with a message from GetMessage, and a passing cell has its mark
        /// removed. Afterwards the first tab is colored. The level only rises to 2 inside this
        /// method, so yellow appears only when the caller passed 1 and no check failed. The final
        /// level is not written back into levelWarning.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sheetview = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int warningLevel = 0;
                // TryGetValue leaves 0 when key 0 is absent, so a missing entry starts the sheet
                // at level 0.
                levelWarning.TryGetValue(0, out warningLevel);
                // Check thông tin dự án
                if (!PeriodInfo.MaHSDuAnDT.Equals(""))
                {
                    // The project checks run only when a project code exists, matching
                    // AutoBindData_0 showing the project rows. Without a code, the else branch
                    // clears any earlier mark on all seven project cells.
                    string MSTDADT = sheetview.Cells[CellId_MSTDADT[1], CellId_MSTDADT[0]].Text;
                    string TenChuDADT = sheetview.Cells[CellId_TenChuDADT[1], CellId_TenChuDADT[0]].Text;
                    string TenDADT = sheetview.Cells[CellId_TenDADT[1], CellId_TenDADT[0]].Text;
                    string DiaChiDADT = sheetview.Cells[CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]].Text;
                    string SoQDCPDT = sheetview.Cells[CellId_SoDADT[1], CellId_SoDADT[0]].Text;
                    string NgayQDCPDT = sheetview.Cells[CellId_NgayDADT[1], CellId_NgayDADT[0]].Text;
                    string CoQuanBHDADT = sheetview.Cells[CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]].Text;
                    string mstNNT = TTinChung.mst;
                    // TenDADT, DiaChiDADT, SoQDCPDT, NgayQDCPDT and CoQuanBHDADT must each be
                    // non-blank after Trim. A blank one is marked with the E_37 message, and a
                    // filled one has its mark removed.
                    if (TenDADT.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetview, CellId_TenDADT[1], CellId_TenDADT[0], HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_37")), 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetview, CellId_TenDADT[1], CellId_TenDADT[0]);
                    }
                    if (DiaChiDADT.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetview, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0], HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_37")), 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetview, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]);
                    }
                    if (SoQDCPDT.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetview, CellId_SoDADT[1], CellId_SoDADT[0], HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_37")), 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetview, CellId_SoDADT[1], CellId_SoDADT[0]);
                    }
                    if (NgayQDCPDT.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetview, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_37")), 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetview, CellId_NgayDADT[1], CellId_NgayDADT[0]);
                    }
                    if (CoQuanBHDADT.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetview, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0], HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_37")), 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetview, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]);
                    }
                    // MSTDADT is checked in stages. A blank value gets E_37, and a value failing
                    // CheckMaSoThue gets E_49. When the taxpayer mst has 13 or 14 characters, its
                    // first ten characters must equal the first ten of MSTDADT, otherwise E_50.
                    // Any other mst length skips that prefix test.
                    if (MSTDADT.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetview, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_37")), 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        if (!ValidateBase.CheckMaSoThue(MSTDADT.Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_49")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            // For a taxpayer mst of "0123456789-001" (14 characters), MSTDADT must
                            // begin with "0123456789".
                            if ((mstNNT.Length == 13 || mstNNT.Length == 14))
                            {
                                if (!mstNNT.Substring(0, 10).Equals(MSTDADT.Substring(0, 10)))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetview, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_50")), 0);
                                    warningLevel = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sheetview, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                            }
                            else
                                HTKKFile.RemoveValidate(sheetview, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                        }
                    }
                    // The rule for TenChuDADT depends on whether MSTDADT is the taxpayer's own
                    // mst, compared after Trim and again with dashes removed from MSTDADT. If it
                    // is the same, TenChuDADT must be empty; if not, it must be filled, and both
                    // failures use E_51. TenChuDADT is compared without Trim, so a value of spaces
                    // counts as filled.
                    if (mstNNT.Trim().Equals(MSTDADT.Trim()) || mstNNT.Trim().Equals(MSTDADT.Trim().Replace("-", "")))
                    {
                        if (!TenChuDADT.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, CellId_TenChuDADT[1], CellId_TenChuDADT[0], HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_51")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetview, CellId_TenChuDADT[1], CellId_TenChuDADT[0]);
                        }
                    }
                    else
                    {
                        if (TenChuDADT.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, CellId_TenChuDADT[1], CellId_TenChuDADT[0], HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_51")), 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetview, CellId_TenChuDADT[1], CellId_TenChuDADT[0]);
                        }
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetview, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                    HTKKFile.RemoveValidate(sheetview, CellId_TenChuDADT[1], CellId_TenChuDADT[0]);
                    HTKKFile.RemoveValidate(sheetview, CellId_TenDADT[1], CellId_TenDADT[0]);
                    HTKKFile.RemoveValidate(sheetview, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]);
                    HTKKFile.RemoveValidate(sheetview, CellId_SoDADT[1], CellId_SoDADT[0]);
                    HTKKFile.RemoveValidate(sheetview, CellId_NgayDADT[1], CellId_NgayDADT[0]);
                    HTKKFile.RemoveValidate(sheetview, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]);
                }
                //Start Validate format date
                HTKKCMCTableInfo tableNop = sheetInfo.Tables[0];
                // The first table is taken by position. Its one-based start row minus one is the
                // zero-based row of data row 0, so iColl + j addresses data row j.
                int iColl = tableNop.Location.DataLocationTemplateRowStart - 1;
                for (int j = 0; j < tableNop.RowsValues.Count; ++j)
                {
                    // AS must not be later than the current clock time; a date of today passes
                    // because it parses to midnight. An empty or unparsable AS keeps any mark
                    // already on the cell, and a valid earlier date clears it.
                    string ngay_cap_gp = sheetview.Cells[iColl + j, HTKKFile.ColumnLettersToIndex("AS") - 1].Text;
                    if (ConvertHelpers.ConvertToDateTime(ngay_cap_gp, "dd/MM/yyyy") > DateTime.Now)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AS") - 1, HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_42")), 0);
                        warningLevel = 2;
                    }
                    else if (ConvertHelpers.ConvertToDateTime(ngay_cap_gp, "dd/MM/yyyy") == DateTime.MinValue) { }
                    else
                        HTKKFile.RemoveValidate(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AS") - 1);
                    if (!ConvertHelpers.IsNulOrEmpty(sheetview.Cells[iColl + j, HTKKFile.ColumnLettersToIndex("D") - 1].Text))
                    {
                        if (Convert.ToDouble(sheetview.Cells[iColl + j, HTKKFile.ColumnLettersToIndex("AX") - 1].Value) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AX") - 1, HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_40")), 0);
                            warningLevel = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AX") - 1);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AX") - 1);
                    }
                    if (!(Convert.ToDouble(sheetview.Cells[iColl + j, HTKKFile.ColumnLettersToIndex("AX") - 1].Value) == 0))
                    {
                        if (ConvertHelpers.IsNulOrEmpty(sheetview.Cells[iColl + j, HTKKFile.ColumnLettersToIndex("D") - 1].Text))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_40")), 0);
                            warningLevel = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("D") - 1);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("D") - 1);
                    }
                    // A period typed in AM is checked against the ngayKy static cell: it must
                    // parse for its AG code, and its start must not be later than ngayKy,
                    // otherwise E_43. A row skips this check when AM is empty or ngayKy has no
                    // value. An unknown AG code leaves the mark on AM as it is.
                    string xxx = sheetview.Cells[iColl + j, HTKKFile.ColumnLettersToIndex("AM") - 1].Text;
                    if (!string.IsNullOrEmpty(xxx))
                    {
                        string date_dilim = sheetview.Cells[iColl + j, HTKKFile.ColumnLettersToIndex("AG") - 1].Text;
                        HTKKCMCCellInfo currentStaticCell = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy"));
                        if (!ConvertHelpers.IsNulOrEmpty(currentStaticCell.Value))
                        {
                            DateTime currentDateValue = ConvertHelpers.ConvertToDateTime(currentStaticCell.Value, "dd/MM/yyyy");
                            switch (date_dilim)
                            {
                                case "M":
                                    if (ConvertHelpers.ConvertToDateTime("01/" + xxx, "dd/MM/yyyy") == DateTime.MinValue
                                        || ConvertHelpers.ConvertToDateTime("01/" + xxx, "dd/MM/yyyy") > currentDateValue)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        warningLevel = 2;
                                    }
                                    else
                                        HTKKFile.RemoveValidate(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AM") - 1);
                                    break;
                                case "D":
                                    if (ConvertHelpers.ConvertToDateTime(xxx, "dd/MM/yyyy") == DateTime.MinValue
                                        || ConvertHelpers.ConvertToDateTime(xxx, "dd/MM/yyyy") > currentDateValue)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        warningLevel = 2;
                                    }
                                    else
                                        HTKKFile.RemoveValidate(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AM") - 1);
                                    break;
                                case "Y":
                                    // With "2025" and a ngayKy of 10/06/2025, the start date
                                    // 01/01/2025 is not later than ngayKy, so the mark on AM is
                                    // cleared.
                                    if (ConvertHelpers.ConvertToDateTime("01/01/" + xxx, "dd/MM/yyyy") == DateTime.MinValue
                                        || ConvertHelpers.ConvertToDateTime("01/01/" + xxx, "dd/MM/yyyy") > currentDateValue)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        warningLevel = 2;
                                    }
                                    else
                                        HTKKFile.RemoveValidate(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AM") - 1);
                                    break;
                                case "Q":
                                    // As in CellChange_0, the quarter's first month is q * 3 -
                                    // 2. For example, "Q2/yyyy" is checked as 01/04 of that year.
                                    if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(xxx.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + xxx.Substring(xxx.IndexOf('/') + 1), "dd/MM/yyyy") == DateTime.MinValue
                                        || ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(xxx.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + xxx.Substring(xxx.IndexOf('/') + 1), "dd/MM/yyyy") > currentDateValue)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetview, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        warningLevel = 2;
                                    }
                                    else
                                        HTKKFile.RemoveValidate(sheetview, iColl + j, HTKKFile.ColumnLettersToIndex("AM") - 1);
                                    break;
                                default:
                                    break;
                            }

                        }
                    }
                }
                // End Validate format date
                if (warningLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warningLevel == 1)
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
        /// Reads the catalogue XML and returns, in document order, the third "###"-separated part
        /// of the Value attribute of each Item whose first part converts to loaiHT. A missing file
        /// returns null before any parsing. A parse error, an Item without a Value, or a matching
        /// Value with fewer than three parts is logged and also returns null, so callers must
        /// handle null.
        /// </summary>
        public List<string> GetDM(string fileDmThue, int loaiHT)
        {
            try
            {
                List<string> list = new List<string>();
                XmlDocument doc = new XmlDocument();
                // With XmlResolver set to null, Load does not fetch external resources that the
                // document refers to.
                doc.XmlResolver = null;
                // File.Exists checks a relative path against the process's current directory.
                if (!File.Exists(fileDmThue)) return null;
                doc.Load(fileDmThue);
                XmlNodeList list_child = doc.GetElementsByTagName("Item");
                foreach (XmlNode item in list_child)
                {

                    string txt = item.Attributes["Value"].Value;
                    // "###" contains no regex metacharacters, so the split is on the literal text.
                    // For example, "1###a###b" yields "1", "a" and "b", and adds "b" when loaiHT
                    // is 1.
                    string[] arg = System.Text.RegularExpressions.Regex.Split(txt, "###");
                    string x = arg[0];
                    string muc = "";
                    if (ConvertHelpers.ToIntOrDefault(x, 0) == loaiHT)
                    {
                        muc = arg[2];
                        list.Add(muc);
                    }
                }
                return list;
            }
            catch(Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Each cell id is written as column letters, an underscore and a row number. The
        /// properties below pass it to ArrayCellId on every read, and callers use index 1 as the
        /// row and index 0 as the column.
        /// </summary>
        string cellId_SoDeNghiHoan = "H_6";
        string cellId_HTTruocKTSau = "S_8";
        string cellId_KTTruocHTSau = "S_10";
        string cellId_LoaiHT = "L_12";
        string cellId_MaLoaiHT = "BD_12";
        string cellId_KeKhai_Thang = "E_17";
        string cellId_KeKhai_Quy = "K_17";
        /// <summary>
        /// G_19 and G_21 are the from and to period cells that receive the month or quarter combo
        /// type.
        /// </summary>
        string cellId_KeKhai_Tu = "G_19";
        string cellId_KeKhai_Tu_Nam = "J_19";
        string cellId_KeKhai_Den = "G_21";
        string cellId_KeKhai_Den_Nam = "J_21";
        string cellId_SoTienDeNghiHoan = "AA_70";
        /// <summary>
        /// L_84 and Z_86 are the in-words cells for a one-row table. CellChange_0 moves them down
        /// by the table's row count minus one.
        /// </summary>
        string cellId_TongTienNSNN_BangChu = "L_84";
        string cellId_TongTienHoanTra_BangChu = "Z_86";
        /// <summary>
        /// These seven cells are the project fields that Validate_0 checks and clears whenever the
        /// project code is present or absent.
        /// </summary>
        string cellId_TenChuDADT = "J_48";
        string cellId_MSTDADT = "J_49";
        string cellId_TenDADT = "J_46";
        string cellId_DiaChiDADT = "J_47";
        string cellId_SoDADT = "J_51";
        string cellId_NgayDADT = "J_52";
        string cellId_CoQuanBHDADT = "J_53";
        /// <summary>
        /// Each property calls ArrayCellId on its string at every access instead of keeping a
        /// stored array.
        /// </summary>
        int[] CellId_SoDeNghiHoan
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_SoDeNghiHoan); }
        }
        int[] CellId_HTTruocKTSau
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_HTTruocKTSau); }
        }
        int[] CellId_KTTruocHTSau
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_KTTruocHTSau); }
        }
        int[] CellId_LoaiHT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_LoaiHT); }
        }
        int[] CellId_MaLoaiHT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_MaLoaiHT); }
        }
        int[] CellId_KeKhai_Thang
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_KeKhai_Thang); }
        }
        int[] CellId_KeKhai_Quy
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_KeKhai_Quy); }
        }
        int[] CellId_KeKhai_Tu
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_KeKhai_Tu); }
        }
        int[] CellId_KeKhai_Tu_Nam
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_KeKhai_Tu_Nam); }
        }
        int[] CellId_KeKhai_Den
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_KeKhai_Den); }
        }
        int[] CellId_KeKhai_Den_Nam
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_KeKhai_Den_Nam); }
        }
        int[] CellId_SoTienDeNghiHoan
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_SoTienDeNghiHoan); }
        }
        int[] CellId_TongTienNSNN_BangChu
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_TongTienNSNN_BangChu); }
        }
        int[] CellId_TongTienHoanTra_BangChu
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_TongTienHoanTra_BangChu); }
        }
        int[] CellId_TenChuDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_TenChuDADT); }
        }
        int[] CellId_MSTDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_MSTDADT); }
        }
        int[] CellId_TenDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_TenDADT); }
        }
        int[] CellId_DiaChiDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_DiaChiDADT); }
        }
        int[] CellId_SoDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_SoDADT); }
        }
        int[] CellId_NgayDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_NgayDADT); }
        }
        int[] CellId_CoQuanBHDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_CoQuanBHDADT); }
        }
        /// <summary>
        /// These are the shared period-picker cell types. In this class, initComboboxQuy or
        /// initComboboxThang always replaces them with a filled instance before any cell receives
        /// one.
        /// </summary>
        FarPoint.Win.Spread.CellType.ComboBoxCellType comboQuy = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
        FarPoint.Win.Spread.CellType.ComboBoxCellType comboThang = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
    }
}
