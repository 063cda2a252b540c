/*
 * Keeps the first sheet of a FarPoint Spread refund-request form in step with its period data,
 * tax-authority data and detail table. AutoBindData_0 fills the period and authority cells and
 * sets combo and mask cell types. CellChange_0, CellEditchange_0 and ButtonClick_0 then react to
 * user input by writing hidden code columns, derived date ranges and amounts in words. Validate_0
 * marks problem rows pink and colours the sheet tab, ExportXML_0 rewrites the declared period in
 * outgoing XML, and FinishImportXML refills the amount-in-words cells after an import. The period
 * kind that AutoBindData_0 stores in cell AA17 is what ButtonClick_0 later reads, and the two
 * combo fields are rebuilt before every assignment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Text.RegularExpressions;

using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Cell positions appear in two forms. Ids such as "L_14" (column letters, then row) go through
    /// GeneralFunctions.ArrayCellId, whose result indexes sheet.Cells directly with [1] as row and
    /// [0] as column. One-based numbers from HTKKFile.ColumnLettersToIndex or from template rows
    /// are lowered by one before indexing the zero-based sheet.Cells.
    /// </summary>
    public class RefundDeclarationSheet
    {
        #region Parameter

        /// <summary>
        /// Fixed template positions in column_row form; for example "AA_70" names column AA, row
        /// 70. The two amount-in-words ids give their positions for a one-row detail table, and
        /// CellChange_0 shifts them down by the number of extra rows.
        /// </summary>
        private string cellId_SoDeNghiHoan = "H_6",
            cellId_HTTruocKTSau = "S_8",
            cellId_KTTruocHTSau = "S_10",
            cellId_LoaiHT = "L_12",
            cellId_KeKhai_Thang = "E_17",
            cellId_KeKhai_Quy = "K_17",
            cellId_KeKhai_Tu = "G_19",
            cellId_KeKhai_Tu_Nam = "J_19",
            cellId_KeKhai_Den = "G_21",
            cellId_KeKhai_Den_Nam = "J_21",
            cellId_SoTienDeNghiHoan = "AA_70",
            cellId_TongTienNSNN_BangChu = "L_84",
            cellId_TongTienHoanTra_BangChu = "Z_86";

        /// <summary>
        /// Each accessor converts its id again on every read; the array gives the column at [0] and
        /// the row at [1].
        /// </summary>
        private int[] CellId_SoDeNghiHoan
        {
            get { return GeneralFunctions.ArrayCellId(cellId_SoDeNghiHoan); }
        }
        private int[] CellId_HTTruocKTSau
        {
            get { return GeneralFunctions.ArrayCellId(cellId_HTTruocKTSau); }
        }
        private int[] CellId_KTTruocHTSau
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KTTruocHTSau); }
        }
        private int[] CellId_LoaiHT
        {
            get { return GeneralFunctions.ArrayCellId(cellId_LoaiHT); }
        }
        private int[] CellId_KeKhai_Thang
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Thang); }
        }
        private int[] CellId_KeKhai_Quy
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Quy); }
        }
        private int[] CellId_KeKhai_Tu
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Tu); }
        }
        private int[] CellId_KeKhai_Tu_Nam
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Tu_Nam); }
        }
        private int[] CellId_KeKhai_Den
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Den); }
        }
        private int[] CellId_KeKhai_Den_Nam
        {
            get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Den_Nam); }
        }
        private int[] CellId_SoTienDeNghiHoan
        {
            get { return GeneralFunctions.ArrayCellId(cellId_SoTienDeNghiHoan); }
        }
        private int[] CellId_TongTienNSNN_BangChu
        {
            get { return GeneralFunctions.ArrayCellId(cellId_TongTienNSNN_BangChu); }
        }
        private int[] CellId_TongTienHoanTra_BangChu
        {
            get { return GeneralFunctions.ArrayCellId(cellId_TongTienHoanTra_BangChu); }
        }
        #endregion

        #region AutoBindData
        /// <summary>
        /// fill dữ liệu vào FP.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only the first sheet is written. Any failure below is logged and rethrown, so a
                // partly filled sheet can remain.
                SheetView sheet = winFpSpread.Sheets[0];
                // Period kind and period go into AA17 and AB17; ButtonClick_0 later reads AA17 to
                // decide how the quarter and month boxes react.
                sheet.Cells[16, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = PeriodInfo.KieuKy;
                sheet.Cells[16, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = PeriodInfo.kyKKhai;
                // BD99 holds "0" for a monthly period (kind "M") and "1" for every other kind.
                sheet.Cells[98, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = PeriodInfo.KieuKy.Equals("M") ? "0" : "1";

                // The from and to period texts land in G19 and G21, the same cells that receive
                // the month or quarter combo types further down.
                sheet.Cells[18, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.TuThang;
                sheet.Cells[20, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.DenThang;

                // L12 holds the refund-type text. Only the two listed texts load a reason list;
                // any other value leaves J23's cell type as it is.
                var loaiHoanThue = sheet.Cells[11, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                if (loaiHoanThue.Equals("Hoàn xuất khẩu"))
                {
                    // Reasons whose catalogue id is 0 feed the combo. GetDM returns null when the
                    // file is missing or unreadable, and that becomes an empty list so the combo
                    // still gets an array. After the cell type changes, the saved reason from
                    // static cell 16 is written back into J23.
                    string[] arr = (GetDM("..\\InterfaceIni\\Catalogue_Ly_Do_Hoan_Thue.xml", 0) ?? new List<string>()).ToArray();
                    ComboBoxCellType combo = new ComboBoxCellType();
                    combo.Items = arr;
                    sheet.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combo;
                    sheet.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].Text = ToKhaiInfo.SheetInfos[0].StaticCells[16].Value;
                }
                else if (loaiHoanThue.Equals("Hoàn dự án đầu tư"))
                {
                    // Same as the branch above, but for catalogue id 1.
                    string[] arr = (GetDM("..\\InterfaceIni\\Catalogue_Ly_Do_Hoan_Thue.xml", 1) ?? new List<string>()).ToArray();
                    ComboBoxCellType combo = new ComboBoxCellType();
                    combo.Items = arr;
                    sheet.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combo;
                    sheet.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].Text = ToKhaiInfo.SheetInfos[0].StaticCells[16].Value;
                }

                // Monthly periods are MM/yyyy texts, and other text throws here. Prefixing "01/"
                // gives the month's first day; adding one month and subtracting one day gives its
                // last, so month 02 ends on the 28th or 29th depending on the year. Columns AA–AD
                // of rows 19 and 21 hold the start date, the end date and the period text twice.
                if (PeriodInfo.KieuKy == "M")
                {
                    sheet.Cells[18, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = DateTime.ParseExact("01/" + PeriodInfo.TuThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                    sheet.Cells[18, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = DateTime.ParseExact("01/" + PeriodInfo.TuThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                    sheet.Cells[18, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.TuThang;
                    sheet.Cells[18, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.TuThang;

                    sheet.Cells[20, HTKKFile.ColumnLettersToIndex("AA") - 1].Text =  DateTime.ParseExact("01/" + PeriodInfo.DenThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                    sheet.Cells[20, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = DateTime.ParseExact("01/" + PeriodInfo.DenThang, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                    sheet.Cells[20, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.DenThang;
                    sheet.Cells[20, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.DenThang;
                }
                else
                {
                    // For the start row, the quarter and year come from PeriodInfo.Quy and
                    // PeriodInfo.Nam, and the results of GetNgayDauQuy and GetNgayCuoiQuy are
                    // formatted as dd/MM/yyyy.
                    sheet.Cells[18, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(PeriodInfo.Quy), int.Parse(PeriodInfo.Nam), 1, 1).ToString("dd/MM/yyyy");
                    sheet.Cells[18, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = GeneralFunctions.GetNgayCuoiQuy(int.Parse(PeriodInfo.Quy), int.Parse(PeriodInfo.Nam), 1, 1).ToString("dd/MM/yyyy");
                    sheet.Cells[18, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.TuThang;
                    sheet.Cells[18, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.TuThang;

                    // For the end row, the quarter and year are parsed from DenThang as q/yyyy.
                    // Text without a slash, or with non-numeric parts, throws; the catch logs the
                    // error and rethrows it.
                    sheet.Cells[20, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(PeriodInfo.DenThang.Split('/')[0]), int.Parse(PeriodInfo.DenThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    sheet.Cells[20, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = GeneralFunctions.GetNgayCuoiQuy(int.Parse(PeriodInfo.DenThang.Split('/')[0]), int.Parse(PeriodInfo.DenThang.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                    sheet.Cells[20, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.DenThang;
                    sheet.Cells[20, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.DenThang;
                }

                // Only kinds "M" and "Q" get a combo on G19 and G21; other kinds leave those cell
                // types unchanged. The init methods create new combo objects, so cells styled
                // earlier keep their own instances.
                bool checkQuy = PeriodInfo.KieuKy == "Q", checkTHang = PeriodInfo.KieuKy == "M";
                if (checkTHang)
                {
                    initComboboxThang();
                    sheet.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboThang;
                    sheet.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboThang;
                }
                else if (checkQuy)
                {
                    initComboboxQuy();
                    sheet.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboQuy;
                    sheet.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboQuy;
                }

                //Format cellType du lieu static table
                string nameTable = "01_DNHT_I";
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables.Find(tbl => tbl.TableName == nameTable);

                // The detail rows run from the table's one-based template start row across as many
                // rows as it holds values. For example, start 30 with 3 rows covers rows 30 to 32,
                // indexed as 29 to 31.
                int rowStart = table.Location.DataLocationTemplateRowStart;
                int rowEnd = rowStart + table.RowsValues.Count - 1;
                int colStart = HTKKFile.ColumnLettersToIndex("AM");
                for (int row = rowStart; row <= rowEnd; row++)
                {
                    int colKyTinh = HTKKFile.ColumnLettersToIndex("AH");
                    // Each row's period kind sits in column AG (zero-based index colKyTinh - 2),
                    // and its deadline sits in column AM.
                    var value = sheet.Cells[row - 1, colKyTinh - 2].Text;
                    string temp2 = sheet.Cells[row - 1, colStart - 1].Text;
                    if (!string.IsNullOrEmpty(temp2))
                    {
                        // A stored deadline may carry a Q prefix and a slash. Removing both leaves
                        // only digits for the mask, so "Q3/" followed by a year becomes 3 followed
                        // by the year digits.
                        sheet.Cells[row - 1, colStart - 1].Text = temp2.Replace("Q", "").Replace("/","");
                    }
                    
                    MaskCellType maskCellType = new MaskCellType();
                    maskCellType.MaskChar = '.';

                    // The mask follows the kind: Y is a year, Q a quarter digit plus year, M a
                    // month plus year, D a full date. An unknown or empty kind leaves Mask unset.
                    switch (value)
                    {
                        case "Y":
                            maskCellType.Mask = "0000";
                            break;
                        case "Q":
                            maskCellType.Mask = "0/0000";
                            break;
                        case "M":
                            maskCellType.Mask = "00/0000";
                            break;
                        case "D":
                            maskCellType.Mask = "00/00/0000";
                            break;
                        default: break;
                    }

                    // The old type is reset before the new mask is applied, and every row gets its
                    // own MaskCellType instance.
                    sheet.Cells[row - 1, colStart - 1].ResetCellType();
                    sheet.Cells[row - 1, colStart - 1].CellType = maskCellType;
                }
                #region Tên cơ quan thuế

                // L14 and T14 show the authority names and are locked; AG14 receives an authority
                // code and is not locked here.
                int[] cellID_4_TenCQTCapCuc = GeneralFunctions.ArrayCellId("L_14");
                int[] cellID_7_TenCQTNoiNop = GeneralFunctions.ArrayCellId("T_14");
                int[] cellID_4_MaCQTNoiNop = GeneralFunctions.ArrayCellId("AG_14");

                sheet.Cells[cellID_4_TenCQTCapCuc[1], cellID_4_TenCQTCapCuc[0]].Locked = true;
                sheet.Cells[cellID_7_TenCQTNoiNop[1], cellID_7_TenCQTNoiNop[0]].Locked = true;

                String tenCQTCapCuc = TTinChung.tenCQTCapCuc;
                String teCQTNoiNop = TTinChung.tenCQTNoiNop;
                // A name whose dash sits at index 4, such as "ABCD- Name", loses its first six
                // characters and is trimmed to "Name". A dash anywhere else leaves the full text.
                if (tenCQTCapCuc.IndexOf("-") == 4)
                {
                    tenCQTCapCuc = tenCQTCapCuc.Substring(6).Trim();
                }

                //Fill dữ liệu của FP lên form HTKK
                if ("10100,70100,71300,71100".Split(',').Contains(TTinChung.maCQTCapCuc))
                {
                    // When maCQTCapCuc is one of the four listed codes, T14 and AG14 show
                    // tenCQTNoiNop and maCQTNoiNop as given.
                    sheet.Cells[cellID_4_TenCQTCapCuc[1], cellID_4_TenCQTCapCuc[0]].Text = tenCQTCapCuc;
                    sheet.Cells[cellID_7_TenCQTNoiNop[1], cellID_7_TenCQTNoiNop[0]].Text = TTinChung.tenCQTNoiNop;
                    sheet.Cells[cellID_4_MaCQTNoiNop[1], cellID_4_MaCQTNoiNop[0]].Text = TTinChung.maCQTNoiNop;
                }
                else
                {
                    // Otherwise both name cells show the trimmed tenCQTCapCuc and AG14 receives
                    // maCQTCapCuc. teCQTNoiNop is overwritten so the height check below measures
                    // the texts actually displayed.
                    sheet.Cells[cellID_4_TenCQTCapCuc[1], cellID_4_TenCQTCapCuc[0]].Text = tenCQTCapCuc;
                    sheet.Cells[cellID_7_TenCQTNoiNop[1], cellID_7_TenCQTNoiNop[0]].Text = tenCQTCapCuc;
                    teCQTNoiNop = tenCQTCapCuc;
                    sheet.Cells[cellID_4_MaCQTNoiNop[1], cellID_4_MaCQTNoiNop[0]].Text = TTinChung.maCQTCapCuc;
                }

                // Row 14 grows for long names. The longer of the two displayed names is chosen by
                // character count only.
                Row rowTemp = sheet.Rows[cellID_4_TenCQTCapCuc[1]];
                float heightText = rowTemp.GetPreferredHeight();

                string tempText = tenCQTCapCuc;

                if (tenCQTCapCuc.Length < teCQTNoiNop.Length)
                {
                    tempText = teCQTNoiNop;
                }

                // Above 30 characters, the height becomes the preferred height plus five times the
                // preferred-to-current ratio. For example, preferred 40 and current 20 give a
                // ratio of 2 and a new height of 50.
                if (tempText.Length > 30)
                {
                    float ti = heightText / rowTemp.Height;
                    heightText = (float)(heightText + ti * 5);
                    rowTemp.Height = heightText;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name and then passed on to the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CellChange
        /// <summary>
        /// sự kiện cellchange.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow and iCol are one-based, which is why every Cells access subtracts one. Each
                // branch fires on a specific column, and the first two also require a specific
                // row.
                int Row = (int)iRow;
                int cKey = HTKKFile.ColumnLettersToIndex("L");
                int cKey1 = HTKKFile.ColumnLettersToIndex("J");
                int c7 = HTKKFile.ColumnLettersToIndex("BD");
                int c8 = HTKKFile.ColumnLettersToIndex("BH");
                int cKyTinh = HTKKFile.ColumnLettersToIndex("AH");
                int cHanKK = HTKKFile.ColumnLettersToIndex("AM");
                int c11 = HTKKFile.ColumnLettersToIndex("AA");
                int c22 = HTKKFile.ColumnLettersToIndex("AX");

                int index = winFpSpread.ActiveSheetIndex;
                SheetView sheet = winFpSpread.Sheets[0];
                
                // A refund-type change in L12 writes into BD12 the LoaiHoanThue key whose value
                // equals the displayed text. If nothing matches, BD12 is unchanged.
                if (iCol == cKey && iRow == 12)
                {
                    foreach (KeyValuePair<string, string> entry in HTKKWinDictionaryDiaDanh.LoaiHoanThue)
                    {
                        if (sheet.Cells[Row - 1, cKey - 1].Text == entry.Value)
                        {
                            sheet.Cells[Row - 1, c7 - 1].Text = entry.Key;
                            break;
                        }
                    }
                }
                else if (iCol == cKey1 && iRow == 23)
                {
                    // A reason change in J23 writes the matching LyDoHoanThue key into BH23 in the
                    // same way.
                    foreach (KeyValuePair<string, string> entry in HTKKWinDictionaryDiaDanh.LyDoHoanThue)
                    {
                        if (sheet.Cells[Row - 1, cKey1 - 1].Text == entry.Value)
                        {
                            sheet.Cells[Row - 1, c8 - 1].Text = entry.Key;
                            break;
                        }
                    }
                }
                else if (iCol == cKyTinh)// Change type format cho cột Hạn KK
                {
                    // A change in column AH re-reads the row's kind from column AG and rebuilds
                    // the deadline mask in AM.
                    string value = sheet.Cells[Row - 1, cKyTinh - 2].Text;
                    MaskCellType maskCellType = new MaskCellType();
                    maskCellType.MaskChar = '.';
                    switch (value)
                    {
                        case "Y":
                            maskCellType.Mask = "0000";
                            break;
                        case "Q":
                            maskCellType.Mask = "0/0000";
                            break;
                        case "M":
                            maskCellType.Mask = "00/0000";
                            break;
                        case "D":
                            maskCellType.Mask = "00/00/0000";
                            break;
                        default: break;
                    }

                    // The old deadline is cleared before the new mask is applied, so text typed
                    // under the previous kind does not remain under the new layout.
                    sheet.Cells[(int)iRow - 1, cHanKK - 1].Text = "";
                    sheet.Cells[(int)iRow - 1, cHanKK - 1].ResetCellType();
                    sheet.Cells[(int)iRow - 1, cHanKK - 1].CellType = maskCellType;
                }
                else if (iCol == c11 || iCol == c22)
                {
                    #region Fill Tổng tiền bằng chữ
                    string nameTable = "01_DNHT_I";
                    string value1;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table = sheetInfo.Tables.Find(tbl => tbl.TableName == nameTable);

                    // Changes in AA or AX refresh both amount-in-words texts. Every position below
                    // the detail table moves down one row for each data row past the first.
                    int soDong = table.RowsValues.Count; //"Số dòng data hiện tại của 01_DNHT_I"
                    // With 3 detail rows, the NSNN total is read from AX84 and the refunded total
                    // from L88; the words go to L86 and Z88.
                    int indexRowT87 = 82 + soDong - 1; //"số TT của dòng trong sheet "Tổng tiền thuế NSNN đã nộp""
                    int indexRowT91 = 86 + soDong - 1; //"số TT của dòng trong sheet "Tổng số tiền thuế đã được cơ quan thuế hoàn kiêm trừ""

                    value1 = GeneralFunctions.GetValue(sheet, "AX_"+ indexRowT87.ToString());
                    string rs = MoneyHelpers.MoneyToText(value1);

                    // This write is unconditional. Only the refunded-amount text below is skipped
                    // when its source value is null or empty.
                    winFpSpread.Sheets[0].Cells[CellId_TongTienNSNN_BangChu[1] + soDong - 1, CellId_TongTienNSNN_BangChu[0]].Text = rs;

                    value1 = GeneralFunctions.GetValue(sheet, "L_" + indexRowT91.ToString());
                    if (value1 != null && !string.IsNullOrEmpty(value1))
                    {
                        rs = MoneyHelpers.MoneyToText(value1);
                        winFpSpread.Sheets[0].Cells[CellId_TongTienHoanTra_BangChu[1] + soDong - 1, CellId_TongTienHoanTra_BangChu[0]].Text = rs;
                    }
                    #endregion
                }
                else if (iCol == cHanKK)
                {
                    // A deadline change in AM fills BI–BL of the same row, chosen by the kind in
                    // AG: BI gets the period's first date, BJ its last date, and BK and BL get
                    // period texts.
                    string value = sheet.Cells[Row - 1, cKyTinh - 2].Text;
                    string value1 = sheet.Cells[(int)iRow - 1, cHanKK - 1].Text;

                    // The message form is built here but is shown only for an unknown kind.
                    frmMessage frm = new frmMessage("0456", "3", "", "Thông báo");

                    switch (value)
                    {
                        case "M":
                            // Monthly: value1 is MM/yyyy. A month that does not parse returns
                            // without touching BI–BL.
                            if (ConvertHelpers.ConvertToDateTime("01/" + value1, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text = DateTime.ParseExact("01/" + value1, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text = DateTime.ParseExact("01/" + value1, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = value1;
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = value1;
                            break;

                        // Daily: the date itself is both start and end, and its MM/yyyy form goes
                        // to BK and BL.
                        case "D":
                            if (ConvertHelpers.ConvertToDateTime(value1, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text = value1;
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text = value1;
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = ConvertHelpers.ConvertToDateTime(value1, "dd/MM/yyyy").ToString("MM/yyyy");
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = ConvertHelpers.ConvertToDateTime(value1, "dd/MM/yyyy").ToString("MM/yyyy");

                            break;

                        // Yearly: BI is 1 January, and BJ is 1 December plus one month minus one
                        // day, which is 31 December. BK and BL get months 01 and 12 of that year.
                        case "Y":
                            if (ConvertHelpers.ConvertToDateTime("01/01/" + value1, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text = DateTime.ParseExact("01/01/" + value1, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).ToString("dd/MM/yyyy");
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text = DateTime.ParseExact("01/12/" + value1, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy"); ;
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = "01/" + value1;
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = "12/" + value1;
                            break;

                        case "Q":
                            // Quarterly: quarter q maps to first month 3q - 2, zero-padded, so
                            // "3/" plus a year gives "01/07/" plus that year. A quarter that does
                            // not convert yields 0 and month -2, which fails the date check and
                            // returns. Text without a slash throws and is only logged.
                            string value2 = "01/" + ((ConvertHelpers.ConvertToInt(value1.Split('/')[0].Replace("Q", ""), 0) * 3) - 2).ToString().PadLeft(2, '0') + "/" + value1.Split('/')[1];
                            if (ConvertHelpers.ConvertToDateTime(value2, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            // BJ is the quarter's first day plus three months minus one day.
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(value1.Split('/')[0].Replace("Q", "")), int.Parse(value1.Split('/')[1]), 1, 1).ToString("dd/MM/yyyy");
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(value1.Split('/')[0].Replace("Q", "")), int.Parse(value1.Split('/')[1]), 1, 1).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = value1;
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = value1;
                            break;

                        // Any other kind, empty included, clears the deadline and shows message
                        // 0456.
                        default:
                            sheet.Cells[(int)iRow - 1, cHanKK - 1].Text = "";
                            frm.ShowDialog();
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, failures here are logged and not rethrown.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region CellEditchange
        public void CellEditchange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, 
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int Row = (int)iRow;
                int cHanKK = HTKKFile.ColumnLettersToIndex("AH");
                int cHanKKKeKhai = HTKKFile.ColumnLettersToIndex("AM");
                int c11 = HTKKFile.ColumnLettersToIndex("AA");
                int c22 = HTKKFile.ColumnLettersToIndex("AX");

                int index = winFpSpread.ActiveSheetIndex;
                SheetView sheet = winFpSpread.Sheets[0];

                // Thay đổi loại hình hoàn thuế
                if ((int)iCol == HTKKFile.ColumnLettersToIndex("L") && (int)iRow -1== 11)
                {
                    // Editing L12 writes the matching LoaiHoanThue key into BD12 and swaps J23's
                    // reason list for the new refund type. Unlike AutoBindData_0, this path does
                    // not change J23's current text.
                    Dictionary<string, string> dict = HTKKWinDictionaryDiaDanh.LoaiHoanThue;
                    string value = sheet.Cells[(int)iRow - 1, ((int)iCol) - 1].Text;
                    foreach (KeyValuePair<string, string> entry in dict)
                    {
                        if (entry.Value == value)
                        {
                            sheet.Cells[GeneralFunctions.ArrayCellId("BD_12")[1], GeneralFunctions.ArrayCellId("BD_12")[0]].Text = entry.Key;
                            break;
                        }
                    }
                    if (value.Equals("Hoàn xuất khẩu"))
                    {
                        string[] arr = (GetDM("..\\InterfaceIni\\Catalogue_Ly_Do_Hoan_Thue.xml", 0) ?? new List<string>()).ToArray();
                        ComboBoxCellType combo = new ComboBoxCellType();
                        combo.Items = arr;
                        sheet.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combo;
                    }
                    else if (value.Equals("Hoàn dự án đầu tư"))
                    {
                        string[] arr = (GetDM("..\\InterfaceIni\\Catalogue_Ly_Do_Hoan_Thue.xml", 1) ?? new List<string>()).ToArray();
                        ComboBoxCellType combo = new ComboBoxCellType();
                        combo.Items = arr;
                        sheet.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combo;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Failures are logged and rethrown to the caller.
                throw ex;
            }
        }
        #endregion

        #region Button Click

        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only clicks on the first sheet are handled.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];

                    // Both checkbox values are read before either one changes; Convert.ToBoolean
                    // returns false for a null value.
                    bool checkHT = Convert.ToBoolean(sheet.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value);
                    bool checkKT = Convert.ToBoolean(sheet.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value);

                    #region Chức năng tích đồng thời CheckBox "Hoàn thuế trước khi kiểm tra sau" và "Kiểm tra trước khi hoàn thuế sau"
                    // Clicking S_8 sets S_10 to the opposite of the value read from S_8, and
                    // clicking S_10 does the same for S_8.
                    if (idxRow == CellId_HTTruocKTSau[1] && idxCol == CellId_HTTruocKTSau[0])
                    {
                        if (!checkHT)
                        {
                            sheet.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value = true;
                        }
                        else
                        {
                            sheet.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value = false;
                        }
                    }
                    else if (idxRow == CellId_KTTruocHTSau[1] && idxCol == CellId_KTTruocHTSau[0])
                    {
                        if (!checkKT)
                        {
                            sheet.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value = true;
                        }
                        else
                        {
                            sheet.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value = false;
                        }
                    }
                    #endregion
                    #region Chức năng tích đồng thời CheckBox "Quý" và "Tháng"
                    // The quarter and month boxes follow the period kind stored in AA17, not their
                    // own checkbox values.
                    bool checkQuy = sheet.Cells[16, HTKKFile.ColumnLettersToIndex("AA") - 1].Text == "Q";
                    bool checkThang = sheet.Cells[16, HTKKFile.ColumnLettersToIndex("AA") - 1].Text == "M";
                    
                    // Clicking the quarter box K17: if the stored kind is not Q, the month box is
                    // ticked and G19/G21 get the month combo; if it is Q, the month box is cleared
                    // and they get the quarter combo. This method never rewrites AA17, so repeated
                    // clicks take the same branch while that cell is unchanged.
                    if (idxRow == CellId_KeKhai_Quy[1] && idxCol == CellId_KeKhai_Quy[0])
                    {
                        if (!checkQuy)
                        {
                            sheet.Cells[CellId_KeKhai_Thang[1], CellId_KeKhai_Thang[0]].Value = true;

                            initComboboxThang();
                            sheet.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboThang;
                            sheet.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboThang;
                        }
                        else
                        {
                            sheet.Cells[CellId_KeKhai_Thang[1], CellId_KeKhai_Thang[0]].Value = false;

                            initComboboxQuy();
                            sheet.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboQuy;
                            sheet.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboQuy;
                        }
                    }
                    else if (idxRow == CellId_KeKhai_Thang[1] && idxCol == CellId_KeKhai_Thang[0])
                    {
                        // The month box E17 mirrors this. A kind other than M ticks the quarter
                        // box and applies the quarter combo; kind M clears it and applies the
                        // month combo.
                        if (!checkThang)
                        {
                            sheet.Cells[CellId_KeKhai_Quy[1], CellId_KeKhai_Quy[0]].Value = true;

                            initComboboxQuy();
                            sheet.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboQuy;
                            sheet.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboQuy;
                        }
                        else
                        {
                            sheet.Cells[CellId_KeKhai_Quy[1], CellId_KeKhai_Quy[0]].Value = false;

                            initComboboxThang();
                            sheet.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboThang;
                            sheet.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboThang;
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region init comboBox, thang, quy
        /// <summary>
        /// These are the shared combo types assigned to G19 and G21. The init methods replace them
        /// rather than refilling them, so each rebuild yields a fresh instance.
        /// </summary>
        private ComboBoxCellType comboQuy = new ComboBoxCellType();
        private ComboBoxCellType comboThang = new ComboBoxCellType();

        private void initComboboxQuy()
        {
            comboQuy = new ComboBoxCellType();
            String[] arrComboBoxQuy = new String[4];

            // Quarter items are Q1 to Q4, used as both display text and item data.
            for (int i = 1; i <= 4; i++)
            {
                arrComboBoxQuy[i - 1] = "Q" + i.ToString();
            }

            comboQuy.ItemData = arrComboBoxQuy;
            comboQuy.Items = arrComboBoxQuy;
        }

        private void initComboboxThang()
        {
            comboThang = new ComboBoxCellType();
            String[] arrComboBoxThang = new String[12];

            // Month items are 1 to 12 with no zero padding, used as both display text and item
            // data.
            for (int i = 1; i <= 12; i++)
            {
                arrComboBoxThang[i - 1] = i.ToString();
            }

            comboThang.ItemData = arrComboBoxThang;
            comboThang.Items = arrComboBoxThang;
        }

        #endregion

        #region ExportXML
        /// <summary>
        /// Rewrites kyKKhai in the exported XML from the date in static cell 63, not from
        /// PeriodInfo.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Both paths are relative to xmlNode. A missing node raises an exception that the
                // catch logs, leaving kyKKhai as it was.
                XmlNode nodeKieuKy = xmlNode.SelectSingleNode(@"HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kieuKy");
                XmlNode nodeKyKKhai = xmlNode.SelectSingleNode(@"HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai");
                // Static cell 63 must be dd/MM/yyyy in the invariant culture, or parsing throws.
                DateTime ngayNhan = DateTime.ParseExact(ToKhaiInfo.SheetInfos[0].StaticCells[63].Value, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                if (nodeKieuKy.InnerText == "Q")
                {
                    // The quarter comes from the month with integer division: month 8 gives (8 -
                    // 1) / 3 = 2, plus 1, so quarter 3. It is written as "3/" and the year, with
                    // no padding.
                    nodeKyKKhai.InnerText = ((ngayNhan.Month - 1) / 3 + 1).ToString() + "/" + ngayNhan.ToString("yyyy");
                }
                else
                {
                    // Any other kind gets the date's MM/yyyy.
                    nodeKyKKhai.InnerText = ngayNhan.ToString("MM/yyyy");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region FinishImportXML
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            
            // Static cells are found by their XML path. A path that is not present gives null, and
            // the writes below then throw; with no catch here, the exception reaches the caller.
            HTKKCMCCellInfo lstCellStatic_24 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => (cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tienBangChu")));
            HTKKCMCCellInfo lstCellStatic_24_N = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => (cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tongCot11")));

            HTKKCMCCellInfo lstCellStatic_30 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => (cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/tienBangChu")));
            HTKKCMCCellInfo lstCellStatic_30_N = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => (cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/soTienHoanTra")));

            // Each words cell is written from its numeric partner: tongCot11 for the
            // BuTruChoKhoanPNop text and soTienHoanTra for the HoanTraTrucTiep text. Template
            // indexes are one-based, hence the minus one.
            winFpSpread.Sheets[0].Cells[lstCellStatic_24.CellTemplate.RowIndex - 1, lstCellStatic_24.CellTemplate.ColIndex - 1].Value = MoneyHelpers.MoneyToText(lstCellStatic_24_N.Value);
            winFpSpread.Sheets[0].Cells[lstCellStatic_30.CellTemplate.RowIndex - 1, lstCellStatic_30.CellTemplate.ColIndex - 1].Value = MoneyHelpers.MoneyToText(lstCellStatic_30_N.Value);

            // Zero-based [13, 11] is L14, the authority name cell that AutoBindData_0 fills. Its
            // text is read and assigned back unchanged.
            string a = winFpSpread.Sheets[0].Cells[13, 11].Text;
            winFpSpread.Sheets[0].Cells[13, 11].Text = a;
        }
        #endregion

        #region Validate
        /// <summary>
        /// Validation tờ khai
        /// </summary>
        /// <param name="winFpSpread">FarPoint cần kiểm tra dữ liệu nhập</param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The result is true whenever Validate_0 finishes. Problems are reported through
                // pink cells and the tab colour, not through the return value.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                int level = 0; // 2 - ERROR, 1 - WARNING, 0 - SUCCESS
                // level starts from levelWarning entry 0, or 0 when that entry is absent. Rows
                // here can only raise it to 2, and the dictionary is never updated with the
                // result.
                levelWarning.TryGetValue(0, out level);


                // The sheet's first table is validated, found by position rather than by name as
                // in AutoBindData_0. rowStart is zero-based.
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = table.RowsInfo;
                String[] arrNameCell = new String[8];
                
                for (int row = 0; row < table.RowsValues.Count; row++)
                {
                    #region Success: Từ Tháng/quý ngày ... không nên lớn hơn ngày hiện tại
                    // Column AS: a date later than now marks the cell with the message held in E42
                    // and sets level 2. A parseable date that is not in the future clears the
                    // mark. An empty or unparseable date, which compares as DateTime.MinValue,
                    // leaves any earlier mark in place.
                    string day = sheet.Cells[rowStart + row, HTKKFile.ColumnLettersToIndex("AS") - 1].Text;
                    if (ConvertHelpers.ConvertToDateTime(day, "dd/MM/yyyy") > DateTime.Now)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AS") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_42")), 0);
                        level = 2;
                    }
                    else if(ConvertHelpers.ConvertToDateTime(day, "dd/MM/yyyy") != DateTime.MinValue)
                    {
                        HTKKFile.RemoveValidate(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AS") - 1, false);
                    }
                    #endregion

                    #region Error: Thục mục miễn giảm phải nhập tổng số tiền miễn giảm
                    if (!ConvertHelpers.IsNulOrEmpty(sheet.Cells[rowStart + row, HTKKFile.ColumnLettersToIndex("D") - 1].Text))
                    {
                        if (Convert.ToDouble(sheet.Cells[rowStart + row, HTKKFile.ColumnLettersToIndex("AX") - 1].Value) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AX") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_40")), 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AX") - 1, false);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AX") - 1, false);
                    }
                    // A non-zero AX with an empty D marks D. Combined with the check above, at
                    // most one of D and AX ends up marked in a row.
                    if (Convert.ToDouble(sheet.Cells[rowStart + row, HTKKFile.ColumnLettersToIndex("AX") - 1].Value) != 0)
                    {
                        if (ConvertHelpers.IsNulOrEmpty(sheet.Cells[rowStart + row, HTKKFile.ColumnLettersToIndex("D") - 1].Text))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_40")), 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    }
                    #endregion

                    #region Error: Hạn nộp tờ khai phải lớn hơn ngày nhận
                    // AM deadlines are compared with the signing date from the ngayKy static cell.
                    // The check is skipped when either the deadline or that date is empty.
                    string hanKK = sheet.Cells[rowStart + row, HTKKFile.ColumnLettersToIndex("AM") - 1].Text;
                    if (!string.IsNullOrEmpty(hanKK))
                    {
                        string ky = sheet.Cells[rowStart + row, HTKKFile.ColumnLettersToIndex("AG") - 1].Text;
                        HTKKCMCCellInfo ngayLap = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => (cell.Path.Equals("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy")));
                        if (!ConvertHelpers.IsNulOrEmpty(ngayLap.Value))
                        {
                            // A signing date that does not parse becomes DateTime.MinValue, so
                            // every valid deadline then counts as later and its mark is cleared.
                            DateTime ngayLapKh = ConvertHelpers.ConvertToDateTime(ngayLap.Value, "dd/MM/yyyy");
                            // Each kind turns the deadline into its first day ("01/" for months,
                            // "01/01/" for years). AM is marked with the message in E43 unless
                            // that day is strictly after the signing date. A deadline that does
                            // not parse is cleared, not marked, and kinds other than M, D, Y and Q
                            // leave AM untouched.
                            switch (ky)
                            {
                                case "M":
                                    if (ConvertHelpers.ConvertToDateTime("01/" + hanKK, "dd/MM/yyyy") != DateTime.MinValue && !(ConvertHelpers.ConvertToDateTime("01/" + hanKK, "dd/MM/yyyy") > ngayLapKh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        level = 2;
                                    }
                                    else HTKKFile.RemoveValidate(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                                    break;
                                case "D":
                                    if (ConvertHelpers.ConvertToDateTime(hanKK, "dd/MM/yyyy") != DateTime.MinValue && !(ConvertHelpers.ConvertToDateTime(hanKK, "dd/MM/yyyy") > ngayLapKh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        level = 2;
                                    }
                                    else HTKKFile.RemoveValidate(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                                    break;
                                case "Y":
                                    if (ConvertHelpers.ConvertToDateTime("01/01/" + hanKK, "dd/MM/yyyy") != DateTime.MinValue && !(ConvertHelpers.ConvertToDateTime("01/01/" + hanKK, "dd/MM/yyyy") > ngayLapKh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        level = 2;
                                    }
                                    else HTKKFile.RemoveValidate(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                                    break;
                                case "Q":
                                    // Quarter q becomes month 3q - 2 of the year after the first
                                    // slash, so "2/" plus a year gives "01/04/" plus that year.
                                    // With no slash, IndexOf returns -1 and the whole text is
                                    // taken as the year part.
                                    string tuThang = "01/" + ((ConvertHelpers.ConvertToInt(hanKK.Split('/')[0].Replace("Q", ""), 0) * 3) - 2).ToString().PadLeft(2, '0') + "/" + hanKK.Substring(hanKK.IndexOf('/') + 1);
                                    if (ConvertHelpers.ConvertToDateTime(tuThang, "dd/MM/yyyy") != DateTime.MinValue && !(ConvertHelpers.ConvertToDateTime(tuThang, "dd/MM/yyyy") > ngayLapKh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        level = 2;
                                    }
                                    else HTKKFile.RemoveValidate(sheet, rowStart + row, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    #endregion
                }

                // The tab colour shows the final level: pink for 2, yellow for 1 (which can only
                // come from the incoming level), and white otherwise.
                if (level == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Get DM Loại hoàn thuế/ Lí do hoàn thuế

        /// <summary>
        /// Reads the reason catalogue and returns, in file order, the third ###-separated field of
        /// every Item whose first field equals loaiHT. Returns null when the file is missing or any
        /// step fails.
        /// </summary>
        public List<string> GetDM(string fileDmThue, int loaiHT)
        {
            try
            {
                List<string> ld = new List<string>();

                XmlDocument doc = new XmlDocument();
                // External resources are not resolved while the catalogue loads.
                doc.XmlResolver = null;

                // A relative path such as ..\InterfaceIni\... is resolved against the process's
                // current directory.
                if (!File.Exists(fileDmThue)) return null;

                doc.Load(fileDmThue);

                XmlNodeList lst = doc.GetElementsByTagName("Item");

                foreach (XmlNode node in lst)
                {
                    // Each Item needs a Value attribute with at least three ###-separated parts;
                    // "1###x###Reason" yields id 1 and name "Reason". A missing attribute or fewer
                    // parts throws, and the whole call returns null.
                    string value = node.Attributes["Value"].Value;
                    string[] lstValue = Regex.Split(value, "###");

                    string id = lstValue[0];
                    string name = "";
                    // An id that does not convert to an int falls back to 0, so it joins the list
                    // returned for loaiHT 0.
                    if (ConvertHelpers.ToIntOrDefault(id, 0) == loaiHT)
                    {
                        name = lstValue[2];
                        ld.Add(name);
                    }

                }

                return ld;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Failures are logged and reported as null, which the callers in this class turn
                // into an empty list.
                return null;
            }
        }

        #endregion
    }//end class
}
