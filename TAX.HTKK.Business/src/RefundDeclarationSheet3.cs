/*
 * Drives the first sheet of a FarPoint Spread refund declaration. AutoBindData_0 fills the period,
 * tax office and project cells and sets dropdown and mask cell types. CellChange_0 and
 * CellEditchange_0 derive code, date and amount-text cells after user edits, and ButtonClick_0
 * keeps paired check boxes in step. Validate_0 marks bad cells pink and colours the first tab,
 * ExportXML_0 rewrites kyKKhai from the signing date, and FinishImportXML refills amount-text
 * cells after an import. The period type that AutoBindData_0 stores in AA17 is read back by
 * ButtonClick_0, and GetDM supplies dropdown items from an XML catalogue.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Linq;
using System.Drawing;
using TAX.HTKK.Utilities.Control;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Xml;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using Newtonsoft.Json;
using System.IO;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Its only state is the cell address strings, the signing-date list index and the two shared
    /// dropdown cell types. Each handler works on sheet 0 of the FpSpread passed in.
    /// </summary>
    public class RefundDeclarationSheet3
    {
        #region Cells
        /// <summary>
        /// Each cell is kept as a letters_number address string, paired with an int[] property that
        /// converts it through GeneralFunctions.ArrayCellId on every read. Throughout the class,
        /// element [1] of that array is used as the row index and element [0] as the column index,
        /// so Cells[id[1], id[0]] addresses the named cell.
        /// </summary>
        string cellId_SoDeNghiHoan = "H_6";
        int[] CellId_SoDeNghiHoan { get { return GeneralFunctions.ArrayCellId(cellId_SoDeNghiHoan); } }
        /// <summary>
        /// S8 and S10 are the pair of check boxes that ButtonClick_0 keeps opposite to each other.
        /// </summary>
        string cellId_HTTruocKTSau = "S_8";
        int[] CellId_HTTruocKTSau { get { return GeneralFunctions.ArrayCellId(cellId_HTTruocKTSau); } }
        string cellId_KTTruocHTSau = "S_10";
        int[] CellId_KTTruocHTSau { get { return GeneralFunctions.ArrayCellId(cellId_KTTruocHTSau); } }
        string cellId_LoaiHT = "L_12";
        int[] CellId_LoaiHT { get { return GeneralFunctions.ArrayCellId(cellId_LoaiHT); } }
        /// <summary>
        /// BD12 receives the LoaiHoanThue dictionary key matching the L12 text from CellChange_0
        /// and CellEditchange_0. AutoBindData_0 writes PeriodInfo.TieuMucHachToanVal there.
        /// </summary>
        string cellId_MaLoaiHT = "BD_12";
        int[] CellId_MaLoaiHT { get { return GeneralFunctions.ArrayCellId(cellId_MaLoaiHT); } }
        /// <summary>
        /// E17 and K17 are check boxes. A click on either is handled by ButtonClick_0, which sets
        /// the other box and rebinds the G19 and G21 dropdowns.
        /// </summary>
        string cellId_KeKhai_Thang = "E_17";
        int[] CellId_KeKhai_Thang { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Thang); } }
        string cellId_KeKhai_Quy = "K_17";
        int[] CellId_KeKhai_Quy { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Quy); } }
        /// <summary>
        /// G19 and G21 take the dropdown built by initComboboxThang or initComboboxQuy, depending
        /// on the period type.
        /// </summary>
        string cellId_KeKhai_Tu = "G_19";
        int[] CellId_KeKhai_Tu { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Tu); } }
        string cellId_KeKhai_Tu_Nam = "J_19";
        int[] CellId_KeKhai_Tu_Nam { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Tu_Nam); } }
        string cellId_KeKhai_Den = "G_21";
        int[] CellId_KeKhai_Den { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Den); } }
        string cellId_KeKhai_Den_Nam = "J_21";
        int[] CellId_KeKhai_Den_Nam { get { return GeneralFunctions.ArrayCellId(cellId_KeKhai_Den_Nam); } }
        string cellId_SoTienDeNghiHoan = "AA_70";
        int[] CellId_SoTienDeNghiHoan { get { return GeneralFunctions.ArrayCellId(cellId_SoTienDeNghiHoan); } }
        /// <summary>
        /// These two amount-text cells sit below table 01_DNHT_I, so CellChange_0 adds the table's
        /// row count minus one to their row. With three table rows, the L84 text lands at row index
        /// CellId_TongTienNSNN_BangChu[1] + 2.
        /// </summary>
        string cellId_TongTienNSNN_BangChu = "L_84";
        int[] CellId_TongTienNSNN_BangChu { get { return GeneralFunctions.ArrayCellId(cellId_TongTienNSNN_BangChu); } }
        string cellId_TongTienHoanTra_BangChu = "Z_86";
        int[] CellId_TongTienHoanTra_BangChu { get { return GeneralFunctions.ArrayCellId(cellId_TongTienHoanTra_BangChu); } }
        /// <summary>
        /// J46..J53 form the investment project block. It lies inside the sheet rows 42..53 that
        /// AutoBindData_0 hides or shows, and Validate_0 checks it only when PeriodInfo.MaHSDuAnDT
        /// is not empty.
        /// </summary>
        string cellId_TenChuDADT = "J_48";
        int[] CellId_TenChuDADT { get { return GeneralFunctions.ArrayCellId(cellId_TenChuDADT); } }
        string cellId_MSTDADT = "J_49";
        int[] CellId_MSTDADT { get { return GeneralFunctions.ArrayCellId(cellId_MSTDADT); } }
        string cellId_TenDADT = "J_46";
        int[] CellId_TenDADT { get { return GeneralFunctions.ArrayCellId(cellId_TenDADT); } }
        string cellId_DiaChiDADT = "J_47";
        int[] CellId_DiaChiDADT { get { return GeneralFunctions.ArrayCellId(cellId_DiaChiDADT); } }
        string cellId_SoDADT = "J_51";
        int[] CellId_SoDADT { get { return GeneralFunctions.ArrayCellId(cellId_SoDADT); } }
        string cellId_NgayDADT = "J_52";
        int[] CellId_NgayDADT { get { return GeneralFunctions.ArrayCellId(cellId_NgayDADT); } }
        string cellId_CoQuanBHDADT = "J_53";
        int[] CellId_CoQuanBHDADT { get { return GeneralFunctions.ArrayCellId(cellId_CoQuanBHDADT); } }
        #endregion Cells

        /// <summary>
        /// Index into the first sheet's StaticCells used by ExportXML_0 as the signing date. It
        /// is a list position, not a spreadsheet row.
        /// </summary>
        int idxRowNgayKy = 73;
        /// <summary>
        /// These are shared dropdown cell types. initComboboxQuy and initComboboxThang replace them
        /// with new instances, so cells already holding an earlier instance keep it, while later
        /// assignments get the new one.
        /// </summary>
        FarPoint.Win.Spread.CellType.ComboBoxCellType comboQuy = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
        FarPoint.Win.Spread.CellType.ComboBoxCellType comboThang = new FarPoint.Win.Spread.CellType.ComboBoxCellType();


        #region Event Action

        #region Auto Bind

        /// <summary>
        /// Fills sheet 0 from PeriodInfo, TTinChung and ToKhaiInfo and sets the cell types of the
        /// period, reason and table cells. Cells are addressed zero-based, so row 16 is sheet row
        /// 17. Any exception is logged under the method name and thrown again, so a failure partway
        /// leaves the cells written before it in place.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only the first sheet is bound. Every row index below is zero-based.
                SheetView sheetView = winFpSpread.Sheets[0];
                #region bind ngay thang

                // Spread indexes are zero-based and the letter index is one-based. Row 16 and
                // column "AA" - 1 therefore address cell AA17, where the period type ("M" or "Q")
                // is kept. ButtonClick_0 reads it back from there.
                sheetView.Cells[16, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = PeriodInfo.KieuKy;

                // AB17 keeps the raw kyKKhai string next to the type stored in AA17.
                sheetView.Cells[16, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = PeriodInfo.kyKKhai;
                // Row 98 (sheet row 99), column BD, gets "0" for a monthly period and "1" for any
                // other type, including "Q".
                sheetView.Cells[98, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = PeriodInfo.KieuKy.Equals("M") ? "0" : "1";

                // G19 and G21 show the start and end period strings. The AA..AD cells of the same
                // two rows are derived from the same strings further down.
                sheetView.Cells[18, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.TuThang;

                sheetView.Cells[20, HTKKFile.ColumnLettersToIndex("G") - 1].Text = PeriodInfo.DenThang;

                // An empty NganhNgheKinhDoanh leaves L12 and BD12 as they are, so the catalogue
                // choice that follows depends on whatever L12 already holds.
                if (!PeriodInfo.NganhNgheKinhDoanh.Equals(""))
                {
                    sheetView.Cells[11, HTKKFile.ColumnLettersToIndex("L") - 1].Text = PeriodInfo.NganhNgheKinhDoanh;
                    sheetView.Cells[11, HTKKFile.ColumnLettersToIndex("BD") - 1].Text = PeriodInfo.TieuMucHachToanVal;
                }

                // The L12 text picks the catalogue group passed to GetDM: 0 for "Hoàn xuất khẩu"
                // and 1 for "Hoàn dự án đầu tư". Any other text leaves J23 with its current cell
                // type and value.
                string loaiHoanThue = sheetView.Cells[11, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                if (loaiHoanThue.Equals("Hoàn xuất khẩu"))
                {
                    // GetDM returns null when the catalogue file is missing or fails to load, and
                    // the reason list is then empty. The path is relative to the process working
                    // directory.
                    string[] lyDo = (GetDM("..\\InterfaceIni\\Catalogue_Ly_Do_Hoan_Thue.xml", 0) ?? new List<string>()).ToArray();

                    FarPoint.Win.Spread.CellType.ComboBoxCellType combo_LyDo_HoanThue = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                    combo_LyDo_HoanThue.Items = lyDo;

                    sheetView.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combo_LyDo_HoanThue;
                    // After the cell type is replaced, the J23 text is restored from
                    // StaticCells[16] of the first sheet, which is a list position and not a row.
                    sheetView.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].Text = ToKhaiInfo.SheetInfos[0].StaticCells[16].Value;
                }
                else if (loaiHoanThue.Equals("Hoàn dự án đầu tư"))
                {
                    string[] lyDo = (GetDM("..\\InterfaceIni\\Catalogue_Ly_Do_Hoan_Thue.xml", 1) ?? new List<string>()).ToArray();

                    FarPoint.Win.Spread.CellType.ComboBoxCellType combo_LyDo_HoanThue = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                    combo_LyDo_HoanThue.Items = lyDo;

                    sheetView.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combo_LyDo_HoanThue;
                    sheetView.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].Text = ToKhaiInfo.SheetInfos[0].StaticCells[16].Value;
                }




                // For a monthly period, TuThang and DenThang are "MM/yyyy" strings. Prefixing
                // "01/" gives the first day, and AddMonths(1).AddDays(-1) gives the last day, so
                // "04/yyyy" yields 01/04/yyyy and 30/04/yyyy. Under CurrentCulture the "/" in the
                // format stands for the culture's date separator, so ParseExact only accepts these
                // strings where that separator is "/".
                if (PeriodInfo.KieuKy == "M")
                {
                    sheetView.Cells[18, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = DateTime.ParseExact("01/" + PeriodInfo.TuThang, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).ToString("dd/MM/yyyy");
                    sheetView.Cells[18, HTKKFile.ColumnLettersToIndex("AB") - 1].Text =
                        DateTime.ParseExact("01/" + PeriodInfo.TuThang, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                    // AC and AD both receive the same period string on each of the two rows.
                    sheetView.Cells[18, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.TuThang;
                    sheetView.Cells[18, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.TuThang;

                    sheetView.Cells[20, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = DateTime.ParseExact("01/" + PeriodInfo.DenThang, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).ToString("dd/MM/yyyy");
                    sheetView.Cells[20, HTKKFile.ColumnLettersToIndex("AB") - 1].Text =
                        DateTime.ParseExact("01/" + PeriodInfo.DenThang, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                    sheetView.Cells[20, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.DenThang;
                    sheetView.Cells[20, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.DenThang;
                }
                else
                {
                    // This branch runs for every type other than "M". The start row passes
                    // PeriodInfo.Quy and PeriodInfo.Nam to the GeneralFunctions helpers. The end
                    // row splits DenThang on "/", parsing part 0 in place of Quy and part 1 in
                    // place of Nam. DenThang must therefore look like "q/yyyy" in digits, or
                    // int.Parse throws.
                    sheetView.Cells[18, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(PeriodInfo.Quy), int.Parse(PeriodInfo.Nam)).ToString("dd/MM/yyyy");
                    sheetView.Cells[18, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = GeneralFunctions.GetNgayCuoiQuy(int.Parse(PeriodInfo.Quy), int.Parse(PeriodInfo.Nam)).ToString("dd/MM/yyyy");
                    sheetView.Cells[18, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.TuThang;
                    sheetView.Cells[18, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.TuThang;

                    sheetView.Cells[20, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(PeriodInfo.DenThang.Split('/')[0]), int.Parse(PeriodInfo.DenThang.Split('/')[1])).ToString("dd/MM/yyyy");
                    sheetView.Cells[20, HTKKFile.ColumnLettersToIndex("AB") - 1].Text = GeneralFunctions.GetNgayCuoiQuy(int.Parse(PeriodInfo.DenThang.Split('/')[0]), int.Parse(PeriodInfo.DenThang.Split('/')[1])).ToString("dd/MM/yyyy");
                    sheetView.Cells[20, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = PeriodInfo.DenThang;
                    sheetView.Cells[20, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.DenThang;
                }




                #endregion bind ngay thang
                #region bind data

                // Both flags are false for any type other than "Q" or "M", and G19 and G21 then
                // keep their current cell types.
                bool IsQuy = PeriodInfo.KieuKy == "Q";
                bool IsThang = PeriodInfo.KieuKy == "M";


                if (IsThang)
                {
                    // A fresh month cell type is built first, and both cells then share that one
                    // instance.
                    initComboboxThang();
                    sheetView.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboThang;
                    sheetView.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboThang;
                }
                else if (IsQuy)
                {
                    initComboboxQuy();
                    sheetView.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboQuy;
                    sheetView.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboQuy;
                }

                #endregion bind data

                #region edit table 20

                // The table is found by name. If it is absent, Find returns null and reading
                // Location throws, which the catch logs and rethrows.
                string nameTable = "01_DNHT_I";
                HTKKCMCSheetInfo sheet1Info = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table20 = sheet1Info.Tables.Find(table => table.TableName == nameTable);
                // DataLocationTemplateRowStart is treated as one-based, since each row is accessed
                // at row - 1. With a start of 82 and 3 rows, rows 82..84 are visited at zero-based
                // indexes 81..83.
                int startIdxRow = table20.Location.DataLocationTemplateRowStart;
                int endIdxRow = startIdxRow + table20.RowsValues.Count - 1;
                int iColTable20 = HTKKFile.ColumnLettersToIndex("AM");
                for (int row = startIdxRow; row <= endIdxRow; row++)
                {
                    int idxNhomTruong = HTKKFile.ColumnLettersToIndex("AH");
                    // ColumnLettersToIndex gives 34 for AH, so idxNhomTruong - 2 is zero-based
                    // index 32, which is column AG. The per-row type ("Y", "Q", "M" or "D") is
                    // read from AG, the same column Validate_0 reads.
                    string value_KieuKy = sheetView.Cells[row - 1, idxNhomTruong - 2].Text;
                    string value_KyPhat_Min = sheetView.Cells[row - 1, iColTable20 - 1].Text;
                    // Every "Q" and "/" is stripped from the stored AM value so its digits fit the
                    // mask set next. "Q3/yyyy" becomes "3yyyy" under mask "0/0000", and "05/yyyy"
                    // becomes "05yyyy" under "00/0000".
                    if (!string.IsNullOrEmpty(value_KyPhat_Min))
                    {
                        sheetView.Cells[row - 1, iColTable20 - 1].Text = value_KyPhat_Min.Replace("Q", "").Replace("/", "");
                    }

                    // A new mask with "." as the placeholder character is built for each row. For
                    // an empty or unknown type no Mask pattern is set, and the cell still receives
                    // this mask cell type.
                    MaskCellType macmask = new MaskCellType();
                    macmask.MaskChar = '.';
                    switch (value_KieuKy)
                    {
                        case "Y":
                            macmask.Mask = "0000";
                            break;
                        case "Q":
                            macmask.Mask = "0/0000";
                            break;
                        case "M":
                            macmask.Mask = "00/0000";
                            break;
                        case "D":
                            macmask.Mask = "00/00/0000";
                            break;
                        default:
                            break;
                    }
                    sheetView.Cells[row - 1, iColTable20 - 1].ResetCellType();
                    sheetView.Cells[row - 1, iColTable20 - 1].CellType = macmask;
                }

                #endregion
                #region 28
                // L14 and T14 take office names and AG14 takes an office code. Only L14 and T14
                // are locked against editing.
                int[] CellId_Tax_Name = GeneralFunctions.ArrayCellId("L_14");
                int[] CellId_TTinTinhThue = GeneralFunctions.ArrayCellId("T_14");
                int[] CellId_TTinMa_Tax = GeneralFunctions.ArrayCellId("AG_14");

                sheetView.Cells[CellId_Tax_Name[1], CellId_Tax_Name[0]].Locked = true;
                sheetView.Cells[CellId_TTinTinhThue[1], CellId_TTinTinhThue[0]].Locked = true;


                //KIỂM TRA CƠ QUAN THUẾ
                string TenCQ = TTinChung.tenCQTCapCuc;
                // TenCQT starts as tenCQTNoiNop and is used afterwards only to pick the longer
                // name for the row height check.
                string TenCQT = TTinChung.tenCQTNoiNop;

                // When the hyphen sits at index 4, the first six characters (four before it, the
                // hyphen and the one after it) are dropped and the rest is trimmed. For example,
                // "ABCD- Name" becomes "Name".
                if (TenCQ.IndexOf("-") == 4)
                {
                    TenCQ = TenCQ.Substring(6).Trim();
                }

                // For a maCQTCapCuc in this fixed list, T14 and AG14 take tenCQTNoiNop and
                // maCQTNoiNop. For any other code, L14 and T14 both show TenCQ and AG14 takes
                // maCQTCapCuc.
                if ("10100,70100,71300,71100".Split(',').Contains(TTinChung.maCQTCapCuc))
                {
                    sheetView.Cells[CellId_Tax_Name[1], CellId_Tax_Name[0]].Text = TenCQ;
                    sheetView.Cells[CellId_TTinTinhThue[1], CellId_TTinTinhThue[0]].Text = TTinChung.tenCQTNoiNop;
                    sheetView.Cells[CellId_TTinMa_Tax[1], CellId_TTinMa_Tax[0]].Text = TTinChung.maCQTNoiNop;
                }
                else
                {
                    sheetView.Cells[CellId_Tax_Name[1], CellId_Tax_Name[0]].Text = TenCQ;
                    sheetView.Cells[CellId_TTinTinhThue[1], CellId_TTinTinhThue[0]].Text = TenCQ;
                    // TenCQT is set to TenCQ so the height check compares the name that T14
                    // actually shows.
                    TenCQT = TenCQ;
                    sheetView.Cells[CellId_TTinMa_Tax[1], CellId_TTinMa_Tax[0]].Text = TTinChung.maCQTCapCuc;
                }

                // The row grows only when the longer of TenCQ and TenCQT exceeds 30 characters.
                // With a preferred height of 20 and a current height of 16, ratio is 1.25 and the
                // new height is 20 + 1.25 × 5 = 26.25.
                Row rowCqt = sheetView.Rows[CellId_Tax_Name[1]];
                float heightOld = rowCqt.GetPreferredHeight();
                string valueCheckLength = TenCQ;
                if (TenCQ.Length < TenCQT.Length)
                {
                    valueCheckLength = TenCQT;
                }
                if (valueCheckLength.Length > 30)
                {
                    float ratio = heightOld / rowCqt.Height;
                    heightOld = heightOld + ratio * 5;
                    rowCqt.Height = heightOld;
                }
                #endregion

                #region 43 Dự án đầu tư

                // Zero-based rows 41..52 (sheet rows 42..53) are the investment project block. It
                // is visible only when the period carries a project code, and Validate_0
                // checks that block under the same condition.
                if (PeriodInfo.MaHSDuAnDT.Equals(""))
                {

                    for (int row = 41; row < 53; row++)
                    {
                        sheetView.SetRowVisible(row, false);
                    }
                }
                else
                {
                    // J43 receives the project code only when one exists. With an empty code, J43
                    // keeps its text while its row is hidden.
                    int[] cellMaDATien = GeneralFunctions.ArrayCellId("J_43");
                    sheetView.Cells[cellMaDATien[1], cellMaDATien[0]].Text = PeriodInfo.MaHSDuAnDT;

                    for (int row = 41; row < 53; row++)
                    {
                        sheetView.SetRowVisible(row, true);
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion Auto Bind

        #region CellChange

        /// <summary>
        /// Reacts to a committed edit of one cell on sheet 0. iRow and iCol are one-based: they are
        /// compared with sheet row numbers and ColumnLettersToIndex results, and each cell access
        /// subtracts 1. Branches are tested in order, so the L12 and J23 cases come before the
        /// column-only checks for AH, AA/AX and AM, which apply on any row. Exceptions are only
        /// logged and are not rethrown.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region Local variable
                int row = (int)iRow, col = (int)iCol;
                // L, J, BD and BH are the columns of L12, J23 and the code cells BD12 and BH23
                // that receive dictionary keys.
                int idxColHinhThucHoanThue = HTKKFile.ColumnLettersToIndex("L");
                int idxColLyDoHoanThue = HTKKFile.ColumnLettersToIndex("J");//23-J
                int idxColMaLTinhThue = HTKKFile.ColumnLettersToIndex("BD");//11-BD

                int idxColMaLyDoHoanThue = HTKKFile.ColumnLettersToIndex("BH");//23-BD+4
                int idxColNhomTruong = HTKKFile.ColumnLettersToIndex("AH");
                int idxColKyPhat20 = HTKKFile.ColumnLettersToIndex("AM");
                int idxColKeKhai = HTKKFile.ColumnLettersToIndex("AA");
                int idxColSoToKhai = HTKKFile.ColumnLettersToIndex("AX");

                int indexTab = winFpSpread.ActiveSheetIndex;
                SheetView sheetView = winFpSpread.Sheets[0];
                #endregion
                // The L12 text is looked up among the values of
                // HTKKWinDictionaryDiaDanh.LoaiHoanThue, and the first matching key goes to BD12.
                // With no match, BD12 keeps its previous value.
                if (iCol == idxColHinhThucHoanThue && iRow == 12)
                {
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.LoaiHoanThue)
                    {
                        if (sheetView.Cells[row - 1, idxColHinhThucHoanThue - 1].Text == item.Value)
                        {
                            sheetView.Cells[row - 1, idxColMaLTinhThue - 1].Text = item.Key;
                            break;
                        }
                    }
                }
                else if (iCol == idxColLyDoHoanThue && iRow == 23)
                {
                    // The same lookup for J23 runs against LyDoHoanThue and writes the key to
                    // BH23, four columns right of BD.
                    foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.LyDoHoanThue)
                    {
                        if (sheetView.Cells[row - 1, idxColLyDoHoanThue - 1].Text == item.Value)
                        {
                            sheetView.Cells[row - 1, idxColMaLyDoHoanThue - 1].Text = item.Key;
                            break;
                        }
                    }
                }
                else if (iCol == idxColNhomTruong)
                {
                    // A change in column AH re-reads the row type from AG and builds the matching
                    // mask. It also clears AM, so a value typed for the old type never stays under
                    // a new mask.
                    string value_KieuKy = sheetView.Cells[row - 1, idxColNhomTruong - 2].Text;

                    MaskCellType macmask = new MaskCellType();
                    macmask.MaskChar = '.';
                    switch (value_KieuKy)
                    {
                        case "Y":
                            macmask.Mask = "0000";
                            break;
                        case "Q":
                            macmask.Mask = "0/0000";
                            break;
                        case "M":
                            macmask.Mask = "00/0000";
                            break;
                        case "D":
                            macmask.Mask = "00/00/0000";
                            break;
                        default:
                            break;
                    }
                    sheetView.Cells[(int)iRow - 1, idxColKyPhat20 - 1].Text = "";
                    sheetView.Cells[(int)iRow - 1, idxColKyPhat20 - 1].ResetCellType();
                    sheetView.Cells[(int)iRow - 1, idxColKyPhat20 - 1].CellType = macmask;
                }
                else if (iCol == idxColKeKhai || iCol == idxColSoToKhai)
                {
                    #region Local variable

                    // A change in column AA or AX on any row recomputes the two amount-text cells.
                    // The source cells and the targets both move down by the table's row count
                    // minus one. With soDong = 3, AX84 feeds the first text and L88 feeds the
                    // second.
                    string nameTable = "01_DNHT_I";
                    HTKKCMCSheetInfo sheet1Info = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table20 = sheet1Info.Tables.Find(table => table.TableName == nameTable);
                    int soDong = table20.RowsValues.Count;
                    int KeKhaiCuoi = 82 + soDong - 1;
                    int TongTienCuoi = 86 + soDong - 1;

                    string KeKhaiCuoiVal = GeneralFunctions.GetValue(sheetView, "AX_" + KeKhaiCuoi);
                    string TongTienCuoiVal = MoneyHelpers.MoneyToText(KeKhaiCuoiVal);
                    winFpSpread.Sheets[0].Cells[CellId_TongTienNSNN_BangChu[1] + soDong - 1, CellId_TongTienNSNN_BangChu[0]].Text = TongTienCuoiVal;

                    // The second text is written only when that L cell is non-empty. When it is
                    // empty, the target keeps whatever text it had.
                    KeKhaiCuoiVal = GeneralFunctions.GetValue(sheetView, "L_" + TongTienCuoi);
                    if (KeKhaiCuoiVal != null && !string.IsNullOrEmpty(KeKhaiCuoiVal))
                    {
                        TongTienCuoiVal = MoneyHelpers.MoneyToText(KeKhaiCuoiVal);
                        winFpSpread.Sheets[0].Cells[CellId_TongTienHoanTra_BangChu[1] + soDong - 1, CellId_TongTienHoanTra_BangChu[0]].Text = TongTienCuoiVal;
                    }
                    #endregion
                }
                else if (iCol == idxColKyPhat20)
                {
                    #region Local variable

                    // A change in AM derives four cells from the entered period according to the
                    // AG type: BI and BJ get the first and last day, and BK and BL the start and
                    // end. Input that does not form a valid date returns early and leaves BI..BL
                    // as they were.
                    string value_KieuKy = sheetView.Cells[row - 1, idxColNhomTruong - 2].Text;
                    string inputValue = sheetView.Cells[(int)iRow - 1, idxColKyPhat20 - 1].Text;
                    // The message form is created on every AM change but is shown only in the
                    // unknown-type case.
                    frmMessage frm = new frmMessage("0456", "3", "", "Thông báo");
                    #endregion
                    switch (value_KieuKy)
                    {
                        // For "M", an input of "05/yyyy" gives BI 01/05/yyyy and BJ 31/05/yyyy,
                        // and BK and BL both become "05/yyyy".
                        case "M":
                            if (ConvertHelpers.ConvertToDateTime("01/" + inputValue, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text =
                                DateTime.ParseExact("01/" + inputValue, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).ToString("dd/MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text =
                                DateTime.ParseExact("01/" + inputValue, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = inputValue;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = inputValue;
                            break;
                        // For "D", the day itself fills BI and BJ, and its "MM/yyyy" month fills
                        // BK and BL.
                        case "D":
                            if (ConvertHelpers.ConvertToDateTime(inputValue, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text = inputValue;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text = inputValue;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = ConvertHelpers.ConvertToDateTime(inputValue, "dd/MM/yyyy").ToString("MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = ConvertHelpers.ConvertToDateTime(inputValue, "dd/MM/yyyy").ToString("MM/yyyy");
                            break;
                        // For "Y", taking "01/12/" plus one month minus one day yields 31/12 of
                        // that year, and BK and BL become "01/yyyy" and "12/yyyy".
                        case "Y":
                            if (ConvertHelpers.ConvertToDateTime("01/01/" + inputValue, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text =
                                DateTime.ParseExact("01/01/" + inputValue, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).ToString("dd/MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text =
                                DateTime.ParseExact("01/12/" + inputValue, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None).AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = "01/" + inputValue;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = "12/" + inputValue;
                            break;
                        // For "Q", the quarter number with any "Q" removed maps to its first month
                        // 3q - 2, so "Q2/yyyy" is checked as 01/04/yyyy. BJ is the GetNgayDauQuy
                        // result plus three months minus one day. An input without "/" makes
                        // Split(...)[1] throw, and the catch only logs it.
                        case "Q":
                            if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(inputValue.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + inputValue.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                return;
                            }
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BI") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(inputValue.Split('/')[0].Replace("Q", "")), int.Parse(inputValue.Split('/')[1])).ToString("dd/MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BJ") - 1].Text = GeneralFunctions.GetNgayDauQuy(int.Parse(inputValue.Split('/')[0].Replace("Q", "")), int.Parse(inputValue.Split('/')[1])).AddMonths(3).AddDays(-1).ToString("dd/MM/yyyy");
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BK") - 1].Text = inputValue;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("BL") - 1].Text = inputValue;
                            break;
                        // An empty or unknown AG type clears AM and shows message 0456 modally.
                        default:
                            sheetView.Cells[(int)iRow - 1, idxColKyPhat20 - 1].Text = "";
                            frm.ShowDialog();
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion CellChange

        #region CellEditchange

        /// <summary>
        /// Handles an edit of L12 while the cell is still being edited. It writes the matching
        /// LoaiHoanThue key to BD12 and swaps the J23 dropdown items for the catalogue group of the
        /// chosen text. Only the J23 cell type changes here, and its text stays as it was.
        /// Exceptions are logged and rethrown.
        /// </summary>
        public void CellEditchange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                #region Local variable
                int row = (int)iRow, col = (int)iCol;
                int idxColNhomTruong = HTKKFile.ColumnLettersToIndex("AH");
                int idxColKyPhat20 = HTKKFile.ColumnLettersToIndex("AM");
                int idxColKeKhai = HTKKFile.ColumnLettersToIndex("AA");
                int idxColSoToKhai = HTKKFile.ColumnLettersToIndex("AX");

                int indexTab = winFpSpread.ActiveSheetIndex;
                SheetView sheetView = winFpSpread.Sheets[0];

                #endregion
                // iRow - 1 == 11 matches the same cell as the check iRow == 12 in
                // CellChange_0.
                if (iCol == HTKKFile.ColumnLettersToIndex("L") && iRow - 1 == 11)
                {
                    Dictionary<string, string> dic = HTKKWinDictionaryDiaDanh.LoaiHoanThue;
                    string currentVal = sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                    foreach (KeyValuePair<string, string> kvp in dic)
                    {
                        if (kvp.Value == currentVal)
                        {
                            sheetView.Cells[GeneralFunctions.ArrayCellId("BD_12")[1], GeneralFunctions.ArrayCellId("BD_12")[0]].Text = kvp.Key;
                            break;
                        }
                    }
                    // Group 0 serves "Hoàn xuất khẩu" and group 1 serves "Hoàn dự án đầu tư", the
                    // same mapping AutoBindData_0 uses. Other texts keep the current J23 dropdown.
                    if (currentVal.Equals("Hoàn xuất khẩu"))
                    {
                        string[] lyDo = (GetDM("..\\InterfaceIni\\Catalogue_Ly_Do_Hoan_Thue.xml", 0) ?? new List<string>()).ToArray();

                        FarPoint.Win.Spread.CellType.ComboBoxCellType combo_LyDo_HoanThue = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                        combo_LyDo_HoanThue.Items = lyDo;

                        sheetView.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combo_LyDo_HoanThue;
                    }
                    else if (currentVal.Equals("Hoàn dự án đầu tư"))
                    {
                        string[] lyDo = (GetDM("..\\InterfaceIni\\Catalogue_Ly_Do_Hoan_Thue.xml", 1) ?? new List<string>()).ToArray();

                        FarPoint.Win.Spread.CellType.ComboBoxCellType combo_LyDo_HoanThue = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                        combo_LyDo_HoanThue.Items = lyDo;

                        sheetView.Cells[GeneralFunctions.ArrayCellId("J_23")[1], GeneralFunctions.ArrayCellId("J_23")[0]].CellType = combo_LyDo_HoanThue;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion CellEditchange

        #region Button Click

        /// <summary>
        /// Handles button-cell clicks, but only while sheet 0 is active. idxRow and idxCol are
        /// compared directly with CellId elements [1] and [0]. A click on S8 or S10 sets the other
        /// box to the opposite of the value read from the clicked box on entry, so the two stay
        /// mutually exclusive. A click on K17 or E17 sets the partner box and rebinds the G19 and
        /// G21 dropdowns.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    var sheetView = winFpSpread.Sheets[0];

                    // Convert.ToBoolean returns false for a null cell value, so a box that was
                    // never set counts as unchecked.
                    var checkHTTruocKTSau = Convert.ToBoolean(sheetView.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value);
                    var checkKTTruocHTSau = Convert.ToBoolean(sheetView.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value);

                    if (idxRow == CellId_HTTruocKTSau[1] && idxCol == CellId_HTTruocKTSau[0])
                    {
                        if (checkHTTruocKTSau == false) sheetView.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value = true;
                        else sheetView.Cells[CellId_KTTruocHTSau[1], CellId_KTTruocHTSau[0]].Value = false;
                    }
                    else if (idxRow == CellId_KTTruocHTSau[1] && idxCol == CellId_KTTruocHTSau[0])
                    {

                        if (checkKTTruocHTSau == false) sheetView.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value = true;
                        else sheetView.Cells[CellId_HTTruocKTSau[1], CellId_HTTruocKTSau[0]].Value = false;
                    }
                    #region
                    // wp and xwp come from the period type stored in AA17 by AutoBindData_0,
                    // not from the check boxes. The period type therefore decides which dropdown
                    // follows a click.
                    bool wp = ((sheetView.Cells[16, HTKKFile.ColumnLettersToIndex("AA") - 1].Text == "Q") ? true : false);
                    bool xwp = ((sheetView.Cells[16, HTKKFile.ColumnLettersToIndex("AA") - 1].Text == "M") ? true : false);

                    // On a K17 click, when AA17 is not "Q", E17 is ticked and month dropdowns are
                    // set. When AA17 is "Q", E17 is cleared and quarter dropdowns are set.
                    if (idxRow == CellId_KeKhai_Quy[1] && idxCol == CellId_KeKhai_Quy[0])
                    {
                        if (!wp)
                        {
                            sheetView.Cells[CellId_KeKhai_Thang[1], CellId_KeKhai_Thang[0]].Value = true;
                            initComboboxThang();
                            sheetView.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboThang;
                            sheetView.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboThang;
                        }
                        else
                        {
                            sheetView.Cells[CellId_KeKhai_Thang[1], CellId_KeKhai_Thang[0]].Value = false;
                            initComboboxQuy();
                            sheetView.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboQuy;
                            sheetView.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboQuy;
                        }
                    }
                    else if (idxRow == CellId_KeKhai_Thang[1] && idxCol == CellId_KeKhai_Thang[0])
                    {
                        // An E17 click mirrors this using AA17 == "M": any non-monthly type ticks
                        // K17 and sets quarter dropdowns.
                        if (!xwp)
                        {
                            sheetView.Cells[CellId_KeKhai_Quy[1], CellId_KeKhai_Quy[0]].Value = true;
                            initComboboxQuy();
                            sheetView.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboQuy;
                            sheetView.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboQuy;
                        }
                        else
                        {
                            sheetView.Cells[CellId_KeKhai_Quy[1], CellId_KeKhai_Quy[0]].Value = false;
                            initComboboxThang();
                            sheetView.Cells[CellId_KeKhai_Tu[1], CellId_KeKhai_Tu[0]].CellType = comboThang;
                            sheetView.Cells[CellId_KeKhai_Den[1], CellId_KeKhai_Den[0]].CellType = comboThang;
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

        /// <summary>
        /// Rebuilds comboQuy with "Q1".."Q4". The same array serves as both items and item data, so
        /// the stored data equals the shown text.
        /// </summary>
        void initComboboxQuy()
        {
            comboQuy = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            var strDMTemp = new string[4];
            for (int i = 1; i <= 4; i++)
            {
                strDMTemp[i - 1] = ("Q" + i.ToString());

            }
            comboQuy.ItemData = strDMTemp;
            comboQuy.Items = strDMTemp;
        }

        /// <summary>
        /// Rebuilds comboThang with "1".."12", without a leading zero, as both items and item data.
        /// </summary>
        void initComboboxThang()
        {
            comboThang = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            var strDMTemp = new string[12];
            for (int i = 1; i <= 12; i++)
            {
                strDMTemp[i - 1] = i.ToString();
            }
            comboThang.ItemData = strDMTemp;
            comboThang.Items = strDMTemp;
        }

        #endregion Button Click

        #region ExportXML

        /// <summary>
        /// Overwrites kyKKhai in the export XML from the signing date in StaticCells[idxRowNgayKy],
        /// parsed as "dd/MM/yyyy" with the invariant culture. For kieuKy "Q", integer division maps
        /// the month to its quarter: month 8 gives (8 - 1) / 3 + 1 = 3, written "3/yyyy". Any other
        /// kieuKy writes "MM/yyyy", such as "08/yyyy". A missing node or unparsable date throws,
        /// and the exception is logged and not rethrown, so kyKKhai keeps its earlier text.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {

                #region Local Variable

                XmlNode xmlNodeKieuKy = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kieuKy");
                XmlNode xmlNodeKyKKhai = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai");
                DateTime Ngay = DateTime.ParseExact(ToKhaiInfo.SheetInfos[0].StaticCells[idxRowNgayKy].Value, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                if (xmlNodeKieuKy.InnerText == "Q")
                {
                    xmlNodeKyKKhai.InnerText = (((Ngay.Month - 1) / 3) + 1).ToString().ToString() + "/" + Ngay.ToString("yyyy");

                }
                else
                {
                    xmlNodeKyKKhai.InnerText = Ngay.ToString("MM/yyyy");
                }


                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion ExportXML

        #region ImportXML

        /// <summary>
        /// Runs after an XML import to refill the two amount-text cells from the imported totals.
        /// Each cell is located in StaticCells by its XML path, and its CellTemplate row and column
        /// are one-based, hence the - 1. If a path is not found, Find returns null and the access
        /// throws; this method has no catch.
        /// </summary>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            var cellBangChu23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tienBangChu"));
            var cellTong23 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tongCot11"));
            var cellBangChu2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/tienBangChu"));
            var cellTong2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/HoanTraTrucTiep/soTienHoanTra"));

            winFpSpread.Sheets[0].Cells[cellBangChu23.CellTemplate.RowIndex - 1, cellBangChu23.CellTemplate.ColIndex - 1].Value = MoneyHelpers.MoneyToText(cellTong23.Value);
            winFpSpread.Sheets[0].Cells[cellBangChu2.CellTemplate.RowIndex - 1, cellBangChu2.CellTemplate.ColIndex - 1].Value = MoneyHelpers.MoneyToText(cellTong2.Value);
            string value = winFpSpread.Sheets[0].Cells[13, 11].Text;
            winFpSpread.Sheets[0].Cells[13, 11].Text = value;
        }

        #endregion ImportXML

        #region Validate

        /// <summary>
        /// Always returns true when no exception occurs. Problems are shown only by pink cells and
        /// the tab colour set in Validate_0.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 0, marking each bad cell pink with a message and clearing the mark from
        /// most cells that pass, so a cell fixed since the last run loses its pink. level starts
        /// from levelWarning[0] and becomes 2 on any failure. At the end it only decides the first
        /// tab's colour.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region Local variable
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheet1Info = ToKhaiInfo.SheetInfos[0];

                int level = 0;
                // TryGetValue leaves level at 0 when key 0 is missing.
                levelWarning.TryGetValue(0, out level);



                #endregion

                #region validate 37 Dự án đầu tư

                if (!PeriodInfo.MaHSDuAnDT.Equals(""))
                {
                    #region Local variable
                    string mst = sheetView.Cells[CellId_MSTDADT[1], CellId_MSTDADT[0]].Text;
                    string tenchudt = sheetView.Cells[CellId_TenChuDADT[1], CellId_TenChuDADT[0]].Text;
                    string ten = sheetView.Cells[CellId_TenDADT[1], CellId_TenDADT[0]].Text;
                    string diachi = sheetView.Cells[CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]].Text;
                    string sogcn = sheetView.Cells[CellId_SoDADT[1], CellId_SoDADT[0]].Text;
                    string ngaycap = sheetView.Cells[CellId_NgayDADT[1], CellId_NgayDADT[0]].Text;
                    string coquancap = sheetView.Cells[CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]].Text;
                    string mstTruSo = TTinChung.mst;

                    #endregion
                    // J46, J47, J51, J52, J53 and J49 must each be non-empty after Trim. The
                    // message for a blank cell is read through HTKKFile.GetMessage from cell E37.
                    if (ten.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_TenDADT[1], CellId_TenDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        level = 2;
                    }
                    else HTKKFile.RemoveValidate(sheetView, CellId_TenDADT[1], CellId_TenDADT[0], false);

                    if (diachi.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        level = 2;
                    }
                    else HTKKFile.RemoveValidate(sheetView, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0], false);

                    if (sogcn.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_SoDADT[1], CellId_SoDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        level = 2;
                    }
                    else HTKKFile.RemoveValidate(sheetView, CellId_SoDADT[1], CellId_SoDADT[0], false);

                    // J52 must also parse as "dd/MM/yyyy". A filled but unparsable date gets
                    // message 0403 instead of the E37 text.
                    if (ngaycap.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        level = 2;
                    }
                    else if (ConvertHelpers.ConvertToDateTime(ngaycap, "dd/MM/yyyy") != DateTime.MinValue)
                    {
                        HTKKFile.RemoveValidate(sheetView, CellId_NgayDADT[1], CellId_NgayDADT[0], false);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage("0403"), 0);
                        level = 2;
                    }

                    if (coquancap.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        level = 2;
                    }
                    else HTKKFile.RemoveValidate(sheetView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0], false);



                    // J49 is checked in this order. A blank value gets the E37 message, and a
                    // value failing ValidateBase.CheckMaSoThue gets the E49 message. Then, when
                    // TTinChung.mst has 13 or 14 characters, its first 10 must equal the first 10
                    // of J49, or the cell gets the E50 message.
                    if (mst.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        level = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThue(mst.Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_49")), 0);
                        level = 2;
                    }
                    else
                    {
                        if (mstTruSo.Length == 13 || mstTruSo.Length == 14)
                        {
                            if (!mstTruSo.Substring(0, 10).Equals(mst.Substring(0, 10)))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_50")), 0);
                                level = 2;
                            }
                            else HTKKFile.RemoveValidate(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0], false);
                        }
                        else HTKKFile.RemoveValidate(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0], false);
                    }

                    // J48 is required only when J49 differs from TTinChung.mst, compared both as
                    // typed and with hyphens removed. A J49 of "1234567890-001" therefore matches
                    // a mst of "1234567890001", and J48 is then neither checked nor cleared.
                    if (mstTruSo.Trim().Equals(mst.Trim()) || mstTruSo.Trim().Equals(mst.Trim().Replace("-", "")))
                    {
                        // mst dự án - mst trụ sở chính sẽ bỏ qua validate với tên người đại diện
                    }
                    else
                    {
                        if (tenchudt.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, CellId_TenChuDADT[1], CellId_TenChuDADT[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_51")), 0);
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, CellId_TenChuDADT[1], CellId_TenChuDADT[0], false);
                        }
                    }
                }
                else
                {
                    // Without a project code, every project cell loses its mark, so marks from an
                    // earlier run that had a code do not stay on the hidden rows.
                    HTKKFile.RemoveValidate(sheetView, CellId_MSTDADT[1], CellId_MSTDADT[0], false);
                    HTKKFile.RemoveValidate(sheetView, CellId_TenChuDADT[1], CellId_TenChuDADT[0], false);
                    HTKKFile.RemoveValidate(sheetView, CellId_TenDADT[1], CellId_TenDADT[0], false);
                    HTKKFile.RemoveValidate(sheetView, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0], false);
                    HTKKFile.RemoveValidate(sheetView, CellId_SoDADT[1], CellId_SoDADT[0], false);
                    HTKKFile.RemoveValidate(sheetView, CellId_NgayDADT[1], CellId_NgayDADT[0], false);
                    HTKKFile.RemoveValidate(sheetView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0], false);
                }
                #endregion
                #region Table20

                // Tables[0] is taken as the 01_DNHT_I table that AutoBindData_0 and CellChange_0
                // find by name, so both reach the same rows only when that table comes first.
                // rowIndex is its zero-based first data row.
                HTKKCMCTableInfo table20 = sheet1Info.Tables[0];
                int rowIndex = table20.Location.DataLocationTemplateRowStart - 1;

                HTKKCMCRowInfo rowsInfo = table20.RowsInfo;
                string[] date = new string[8];
                for (int i = 0; i < table20.RowsValues.Count; i++)
                {
                    #region ki khai
                    // In AS, a date after DateTime.Now gets the E42 message, and a parsed date not
                    // in the future is cleared. An empty or unparsable value converts to
                    // DateTime.MinValue and takes neither branch, so any earlier mark stays.
                    string value = sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text;

                    if (ConvertHelpers.ConvertToDateTime(value, "dd/MM/yyyy") > DateTime.Now)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AS") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_42")), 0);
                        level = 2;
                    }
                    else if (ConvertHelpers.ConvertToDateTime(value, "dd/MM/yyyy") != DateTime.MinValue)
                    {
                        HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AS") - 1, false);
                    }
                    #endregion

                    #region Ky phat sinh
                    if (!ConvertHelpers.IsNulOrEmpty(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("D") - 1].Text))
                    {

                        if (Convert.ToDouble(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AX") - 1].Value) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AX") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_40")), 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AX") - 1, false);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AX") - 1, false);
                    }

                    if (Convert.ToDouble(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AX") - 1].Value) != 0)
                    {
                        if (ConvertHelpers.IsNulOrEmpty(sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("D") - 1].Text))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_40")), 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    }

                    // AM is checked only when it is filled and the ngayKy static cell has a value.
                    // The first day of the entered period, built per AG type as in CellChange_0,
                    // must parse and be no later than the signing date, or the cell gets the E43
                    // message. An unknown AG type leaves AM unchecked.
                    string valueKyPhat = sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AM") - 1].Text;
                    if (!string.IsNullOrEmpty(valueKyPhat))
                    {
                        string kieuKyPhat = sheetView.Cells[rowIndex + i, HTKKFile.ColumnLettersToIndex("AG") - 1].Text;
                        #region Local variable
                        HTKKCMCCellInfo CellInfo = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy"));
                        #endregion

                        if (!ConvertHelpers.IsNulOrEmpty(CellInfo.Value))
                        {
                            DateTime NgayKy = ConvertHelpers.ConvertToDateTime(CellInfo.Value, "dd/MM/yyyy");
                            switch (kieuKyPhat)
                            {
                                case "M":
                                    // For "M", an input of "05/yyyy" is compared as 01/05/yyyy.
                                    if (ConvertHelpers.ConvertToDateTime("01/" + valueKyPhat, "dd/MM/yyyy") == DateTime.MinValue || ConvertHelpers.ConvertToDateTime("01/" + valueKyPhat, "dd/MM/yyyy") > NgayKy)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        level = 2;
                                    }
                                    else HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                                    break;
                                case "D":
                                    if (ConvertHelpers.ConvertToDateTime(valueKyPhat, "dd/MM/yyyy") == DateTime.MinValue || ConvertHelpers.ConvertToDateTime(valueKyPhat, "dd/MM/yyyy") > NgayKy)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        level = 2;
                                    }
                                    else HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                                    break;
                                case "Y":
                                    // For "Y", only 1 January of the year is compared, so any year
                                    // starting on or before the signing date passes.
                                    if (ConvertHelpers.ConvertToDateTime("01/01/" + valueKyPhat, "dd/MM/yyyy") == DateTime.MinValue || ConvertHelpers.ConvertToDateTime("01/01/" + valueKyPhat, "dd/MM/yyyy") > NgayKy)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        level = 2;
                                    }
                                    else HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                                    break;
                                case "Q":
                                    // Converts the quarter to the first day of its first month
                                    // (3q-2) before comparing it with the signing date. An input
                                    // without "/" does not parse and is flagged.
                                    if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(valueKyPhat.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + valueKyPhat.Substring(valueKyPhat.IndexOf('/') + 1), "dd/MM/yyyy") == DateTime.MinValue || ConvertHelpers.ConvertToDateTime("01/" +
                                        (ConvertHelpers.ConvertToInt(valueKyPhat.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') +
                                        "/" + valueKyPhat.Substring(valueKyPhat.IndexOf('/') + 1), "dd/MM/yyyy") > NgayKy)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_43")), 0);
                                        level = 2;
                                    }
                                    else HTKKFile.RemoveValidate(sheetView, rowIndex + i, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    #endregion
                }
                #endregion

                #region Tab Color
                // Pink takes precedence over yellow. Level 1 can only come from levelWarning,
                // because this method only ever sets level to 2.
                if (level == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion Validate

        #region ham get Dinh Muc

        /// <summary>
        /// Reads the catalogue XML and returns field 2 of each Item whose field 0 equals loaiHT, in
        /// document order with duplicates kept. The fields come from splitting the Value attribute
        /// on "###", where Regex treats "#" literally. Returns null when the file is absent or on
        /// any error, such as an Item without Value or a matching Item with fewer than three
        /// fields. The callers in this class replace null with an empty list.
        /// </summary>
        public List<String> GetDM(string fileDmThue, int loaiHT)
        {
            try
            {
                List<string> result = new List<string>();
                XmlDocument xmlDM = new XmlDocument();
                // Setting XmlResolver to null stops Load from resolving external DTDs or entities
                // referenced by the file.
                xmlDM.XmlResolver = null;

                if (!File.Exists(fileDmThue))
                    return null;
                xmlDM.Load(fileDmThue);

                XmlNodeList ItemNodes = xmlDM.GetElementsByTagName("Item");

                foreach (XmlNode item in ItemNodes)
                {
                    string Value = item.Attributes["Value"].Value;
                    string[] ListValues = Regex.Split(Value, "###");
                    string loai_hoan_thue = ListValues[0];
                    string ma_ly_do_hoan_thue = "";
                    // A first field that is not an integer converts to 0, so such an Item is
                    // counted in group 0.
                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ToIntOrDefault(loai_hoan_thue, 0) == loaiHT)
                    {
                        ma_ly_do_hoan_thue = ListValues[2];
                        result.Add(ma_ly_do_hoan_thue);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #endregion

        #endregion Event Action
    }
}
