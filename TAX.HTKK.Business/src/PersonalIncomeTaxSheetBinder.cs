/*
 * Fills derived cells and checks input on a two-sheet FarPoint Spread form described by
 * HTKKCMCToKhaiInfo metadata. PreBindData and AutoBindData_0 work from the period. Between them
 * they write the month count to R_4, lock M_44 at 0 for later periods, fill M_49 with a per-month
 * total, and keep the year in strNam. On the second sheet, CellChange_1 turns a row's start and
 * end months (Q/S or T/U) into a month count in Y and an amount in Z, and locks or reopens K, M
 * and O by the country in column I. AutoBindData_1 reruns it over table 0, and FinishImportXML
 * repeats the same arithmetic over both tables using strNam. isValidDuLieuTK runs checkTKChinh and
 * then checkPL2_1, which mark failing cells pink and colour each sheet's tab.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The only per-instance state is strNam. The per-month amount is static and shared with the
    /// static CellChange_1. Every method except isValidDuLieuTK wraps its body in try/catch and
    /// logs through HTKKFile.Log. CellChange_1 and FinishImportXML also rethrow, so their callers
    /// see the exception. The others return normally, and the sheet may then be only partly
    /// updated.
    /// </summary>
    public class PersonalIncomeTaxSheetBinder
    {
        /// <summary>
        /// Per-instance copy of PeriodInfo.Nam. AutoBindData_0 writes it and FinishImportXML reads
        /// it, so the same binder instance has to handle both calls for the 2019 split to apply.
        /// </summary>
        private string strNam = "";
        /// <summary>
        /// Per-month amount used by the plain "months × rate" branches. Because it is static, every
        /// binder and the static CellChange_1 share one value. CellChange_1 and FinishImportXML
        /// assign it from a start year just before each multiplication, 3,600,000 through 2019 and
        /// 4,400,000 after. Its value after any call is whatever the last row processed set.
        /// </summary>
        private static double mucGiamTruNPT = 3600000;
        /// <summary>
        /// Cell ids are "Column_Row" strings such as "N_4", and the CellId_* properties below turn
        /// them into index pairs. The fields are public and writable, so changing one moves every
        /// read and write that goes through its property.
        /// </summary>
        public string cellId_n4 = "N_4";
        public string cellId_j4 = "J_4";
        public string cellId_p4 = "P_4";
        public string cellId_r4 = "R_4";
        /// <summary>
        /// ct3 to ct6 sit in column E on every second row from 8 to 14. checkPL2_1 reads ct3 (E_8),
        /// ct5 (E_12) and ct6 (E_14) from Sheets[1], not from the first sheet.
        /// </summary>
        public string cellId_ct3 = "E_8";
        public string cellId_ct4 = "E_10";
        public string cellId_ct5 = "E_12";
        public string cellId_ct6 = "E_14";

        /// <summary>
        /// ct22 to ct40 map to consecutive rows M_42 to M_60. AutoBindData_0 writes its per-month
        /// total through ct29, which is M_49.
        /// </summary>
        public string cellId_ct22 = "M_42";
        public string cellId_ct23 = "M_43";
        public string cellId_ct24 = "M_44";
        public string cellId_ct25 = "M_45";
        public string cellId_ct26 = "M_46";
        public string cellId_ct27 = "M_47";
        public string cellId_ct28 = "M_48";
        public string cellId_ct29 = "M_49";
        public string cellId_ct30 = "M_50";
        public string cellId_ct31 = "M_51";
        public string cellId_ct32 = "M_52";
        public string cellId_ct33 = "M_53";
        public string cellId_ct34 = "M_54";
        public string cellId_ct35 = "M_55";
        public string cellId_ct36 = "M_56";
        public string cellId_ct37 = "M_57";
        public string cellId_ct38 = "M_58";
        public string cellId_ct39 = "M_59";
        public string cellId_ct40 = "M_60";
        /// <summary>
        /// The numbering resumes at M_62. ct40 is M_60 and ct41 is M_62, so ct41 to ct49 cover M_62
        /// to M_70 and no field here names M_61.
        /// </summary>
        public string cellId_ct41 = "M_62";
        public string cellId_ct42 = "M_63";
        public string cellId_ct43 = "M_64";
        public string cellId_ct44 = "M_65";
        public string cellId_ct45 = "M_66";
        public string cellId_ct46 = "M_67";
        public string cellId_ct47 = "M_68";
        public string cellId_ct48 = "M_69";
        public string cellId_ct49 = "M_70";

        /// <summary>
        /// Each property parses its field again on every access, so it always reflects the field's
        /// current text. Code that indexes a cell through one property twice, once for the row and
        /// once for the column, parses it twice.
        /// </summary>
        public int[] CellId_j4 { get { return GeneralFunctions.ArrayCellId(cellId_j4); } }
        public int[] CellId_n4 { get { return GeneralFunctions.ArrayCellId(cellId_n4); } }
        public int[] CellId_p4 { get { return GeneralFunctions.ArrayCellId(cellId_p4); } }
        public int[] CellId_r4 { get { return GeneralFunctions.ArrayCellId(cellId_r4); } }



        public int[] CellId_ct3 { get { return GeneralFunctions.ArrayCellId(cellId_ct3); } }
        public int[] CellId_ct4 { get { return GeneralFunctions.ArrayCellId(cellId_ct4); } }
        public int[] CellId_ct5 { get { return GeneralFunctions.ArrayCellId(cellId_ct5); } }
        public int[] CellId_ct6 { get { return GeneralFunctions.ArrayCellId(cellId_ct6); } }
        public int[] CellId_ct22 { get { return GeneralFunctions.ArrayCellId(cellId_ct22); } }
        public int[] CellId_ct23 { get { return GeneralFunctions.ArrayCellId(cellId_ct23); } }
        public int[] CellId_ct24 { get { return GeneralFunctions.ArrayCellId(cellId_ct24); } }
        public int[] CellId_ct25 { get { return GeneralFunctions.ArrayCellId(cellId_ct25); } }
        public int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId(cellId_ct26); } }
        public int[] CellId_ct27 { get { return GeneralFunctions.ArrayCellId(cellId_ct27); } }
        public int[] CellId_ct28 { get { return GeneralFunctions.ArrayCellId(cellId_ct28); } }
        public int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId(cellId_ct29); } }
        public int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId(cellId_ct30); } }
        public int[] CellId_ct31 { get { return GeneralFunctions.ArrayCellId(cellId_ct31); } }
        public int[] CellId_ct32 { get { return GeneralFunctions.ArrayCellId(cellId_ct32); } }
        public int[] CellId_ct33 { get { return GeneralFunctions.ArrayCellId(cellId_ct33); } }
        public int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId(cellId_ct34); } }
        public int[] CellId_ct35 { get { return GeneralFunctions.ArrayCellId(cellId_ct35); } }
        public int[] CellId_ct36 { get { return GeneralFunctions.ArrayCellId(cellId_ct36); } }
        public int[] CellId_ct37 { get { return GeneralFunctions.ArrayCellId(cellId_ct37); } }
        public int[] CellId_ct38 { get { return GeneralFunctions.ArrayCellId(cellId_ct38); } }
        public int[] CellId_ct39 { get { return GeneralFunctions.ArrayCellId(cellId_ct39); } }
        public int[] CellId_ct40 { get { return GeneralFunctions.ArrayCellId(cellId_ct40); } }
        public int[] CellId_ct41 { get { return GeneralFunctions.ArrayCellId(cellId_ct41); } }
        public int[] CellId_ct42 { get { return GeneralFunctions.ArrayCellId(cellId_ct42); } }
        public int[] CellId_ct43 { get { return GeneralFunctions.ArrayCellId(cellId_ct43); } }
        public int[] CellId_ct44 { get { return GeneralFunctions.ArrayCellId(cellId_ct44); } }
        public int[] CellId_ct45 { get { return GeneralFunctions.ArrayCellId(cellId_ct45); } }
        public int[] CellId_ct46 { get { return GeneralFunctions.ArrayCellId(cellId_ct46); } }
        public int[] CellId_ct47 { get { return GeneralFunctions.ArrayCellId(cellId_ct47); } }
        public int[] CellId_ct48 { get { return GeneralFunctions.ArrayCellId(cellId_ct48); } }
        public int[] CellId_ct49 { get { return GeneralFunctions.ArrayCellId(cellId_ct49); } }
        /// <summary>
        /// Reads the period on the first sheet, writes its month count, and picks the per-month
        /// dependant rate for the year. mucGiamTruNPT is static, so every instance shares it.
        /// CellChange_1 and FinishImportXML also overwrite it, and whichever ran last decides
        /// the rate.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Only the first sheet is touched. N_4, P_4 and J_4 are read as displayed Text,
                // and R_4 is the one cell written.
                SheetView sView = winFpSpread.Sheets[0];
                // ArrayCellId returns the column at [0] and the row at [1]. Cells is indexed [row,
                // column], which is why [1] comes first here and on every CellId_* access below.
                string tungay = sView.Cells[CellId_n4[1], CellId_n4[0]].Text;
                string denngay = sView.Cells[CellId_p4[1], CellId_p4[0]].Text;
                // GetSoThang takes both ends as slash-free text, so "05/2019" is passed as
                // "052019".
                int soThang = GeneralFunctions.GetSoThang(tungay.Trim().Replace("/", ""), denngay.Trim().Replace("/", ""));
                // The count is stored as a number. If GetSoThang throws on unreadable text, the
                // catch below logs it, R_4 is not written and the rate is not reassigned.
                sView.Cells[CellId_r4[1], CellId_r4[0]].Value = soThang;

                // The year comes from the J_4 cell on the sheet, not from PeriodInfo, so the rate
                // follows what the sheet shows at bind time.
                string spnam = sView.Cells[CellId_j4[1], CellId_j4[0]].Text;
                // Years after 2019 use 4,400,000 a month. Any other year, including text that does
                // not convert and so becomes 0, uses 3,600,000.
                if (ConvertHelpers.ConvertToInt(spnam, 0) > 2019)
                {
                    mucGiamTruNPT = 4400000;
                }
                else
                {
                    mucGiamTruNPT = 3600000;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and swallowed, so a caller cannot
                // tell whether R_4 or the rate was updated.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Fills the family deduction total into ct29 (M_49) from the period's month count, and
        /// forces M_44 to 0 for periods starting 08/2018 or later. It also stores the year in
        /// strNam, which FinishImportXML reads later, so this method must run before any import
        /// recalculation.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // PeriodInfo supplies the year and the "MM/yyyy" start and end. No sheet cell is
                // read here, and sView is only written to.
                string nam = PeriodInfo.Nam;
                string tuThang = PeriodInfo.TuThang;
                string denThang = PeriodInfo.DenThang;
                strNam = nam;
                // TuThang and DenThang are "MM/yyyy", so [0] is the month and [1] is the year.
                string[] arrTuThang = tuThang.Split('/');
                string[] arrDenThang = denThang.Split('/');
                // Despite the names, rowIndex holds the column index ([0]) and colIndex holds the
                // row index ([1]). Cells[colIndex, rowIndex] therefore still addresses M_44 as
                // [row, column].
                int rowIndex = GeneralFunctions.ArrayCellId("M_44")[0];
                int colIndex = GeneralFunctions.ArrayCellId("M_44")[1];
                // This is the same cut-off checkTKChinh uses to flag a nonzero M_44, so the two
                // conditions must stay in step.
                if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(arrTuThang[0], 0) >= 8))
                {
                    // The value is written as the string "0" and the cell is locked so no other
                    // amount can be typed in. For earlier periods the cell is left exactly as it
                    // was, neither unlocked nor cleared.
                    sView.Cells[colIndex, rowIndex].Value = "0";
                    sView.Cells[colIndex, rowIndex].Locked = true;
                }
                // This count feeds all three branches below, and the slash-free form matches the
                // one PreBindData passes to GetSoThang.
                int soThangGiam = GeneralFunctions.GetSoThang(tuThang.Trim().Replace("/", ""), denThang.Trim().Replace("/", ""));
                // For a 2019 period ending in a later year, the months up to December 2019 are
                // charged at 9,000,000 and the rest at 11,000,000. Example: 05/2019 to 03/2020
                // gives 11 months. tu9trieu = 12 - 5 + 1 = 8, tu11trieu = 3, and 8 × 9,000,000 + 3
                // × 11,000,000 = 105,000,000.
                if (ConvertHelpers.ConvertToInt(nam, 0) == 2019 && ConvertHelpers.ConvertToInt(arrDenThang[1], 0) > 2019)
                {
                    // tu9trieu counts the start month through December. arrDenThang[1] is read
                    // only after nam is found to be 2019, because && stops early. If DenThang then
                    // has no slash, the index throws, the catch logs it and M_49 is left
                    // unchanged.
                    int tu9trieu = 12 - ConvertHelpers.ConvertToInt(arrTuThang[0], 0) + 1;
                    int tu11trieu = soThangGiam - tu9trieu;
                    double giaTriGiam1 = tu9trieu * 9000000 + tu11trieu * 11000000;
                    sView.Cells[CellId_ct29[1], CellId_ct29[0]].Value = giaTriGiam1;
                }
                else if (ConvertHelpers.ConvertToInt(nam, 0) > 2019)
                {
                    // Any period year above 2019 uses 11,000,000 for every month. Example: 01/2020
                    // to 06/2020 is 6 months, so M_49 gets 66,000,000.
                    double giaTriGiam1 = soThangGiam * 11000000;
                    sView.Cells[CellId_ct29[1], CellId_ct29[0]].Value = giaTriGiam1;
                }
                else
                {
                    // This branch takes a 2019 period ending within 2019, every year up to 2018,
                    // and a year whose text does not convert and so becomes 0. Each of these is
                    // charged 9,000,000 a month. Example: 01/2019 to 12/2019 gives 12 × 9,000,000
                    // = 108,000,000.
                    double giaTriGiam1 = soThangGiam * 9000000;
                    sView.Cells[CellId_ct29[1], CellId_ct29[0]].Value = giaTriGiam1;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // The scan covers as many sheet rows as table 1 has row values, starting at its
                // template start row.
                List<HTKKCMCRowValue> RowValuecs = ToKhaiInfo.SheetInfos[1].Tables[1].RowsValues;
                // All three variables take element [0], which is a column index (K, M, O), even
                // though one of them is named rowIndex.
                int qgColIndex = GeneralFunctions.ArrayCellId("K_33")[0];
                int rowIndex = GeneralFunctions.ArrayCellId("M_33")[0];
                int colIndex = GeneralFunctions.ArrayCellId("O_33")[0];

                for (int i = 0; i < RowValuecs.Count; i++)
                {
                    // DataLocationTemplateRowStart is 1-based, so subtracting 1 gives the 0-based
                    // sheet row.
                    int rowPL2_1Index = ToKhaiInfo.SheetInfos[1].Tables[1].Location.DataLocationTemplateRowStart + i - 1;
                    if (ConvertHelpers.ConvertToString(sView.Cells[rowPL2_1Index, HTKKFile.ColumnLettersToIndex("I") - 1].Value) == "Khác")
                    {
                        sView.Cells[rowPL2_1Index, qgColIndex].Locked = true;
                        sView.Cells[rowPL2_1Index, rowIndex].Locked = true;
                        sView.Cells[rowPL2_1Index, colIndex].Locked = true;
                    }
                }
                //lấy HTKKCMCSheetInfo cho sheetview truyền vào
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                //tab1
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // The row and column are passed 1-based, as CellChange_1 expects. Column
                    // S is the end month of table 0, so this triggers the Q/S recalculation
                    // branch.
                    CellChange_1(sView.FpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + i, HTKKFile.ColumnLettersToIndex("S"));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit given 1-based iRow and iCol, always on Sheets[1] of winFpSpread. An edit
        /// in Q or S, or in T or U, recomputes that row's month count into Y and its amount into Z.
        /// After that the current active cell is checked for the column-I country rule. Because the
        /// method is static, it shares mucGiamTruNPT with every binder instance.
        /// </summary>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The year comes from PeriodInfo as text, so only the exact string "2019" enables
                // the split below.
                string nam = PeriodInfo.Nam;
                SheetView sView = winFpSpread.Sheets[1];
                int rIdx = (int)iRow - 1;
                int cIdx = (int)iCol - 1;
                // Letters are turned into 0-based indexes so they can be compared directly with
                // cIdx.
                int columnTang = HTKKFile.ColumnLettersToIndex("Y") - 1;
                int columnTienTang = HTKKFile.ColumnLettersToIndex("Z") - 1;
                int columnTuThang = HTKKFile.ColumnLettersToIndex("Q") - 1;
                int columnDenThang = HTKKFile.ColumnLettersToIndex("S") - 1;
                int columnTuThang3 = HTKKFile.ColumnLettersToIndex("T") - 1;//T
                int columnDenThang3 = HTKKFile.ColumnLettersToIndex("U") - 1;//U

                // An edit in any column other than Q, S, T or U skips both month blocks and goes
                // straight to the country handling.
                if (cIdx == columnTuThang || cIdx == columnDenThang)
                {
                    DateTime dt41;
                    // The cell holds "MM/yyyy". Prefixing "01/" lets it parse as "dd/MM/yyyy".
                    // When parsing fails, the out value is left at DateTime.MinValue.
                    DateTime.TryParseExact("01/" + sView.Cells[rIdx, columnTuThang].Text, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out dt41);
                    DateTime dt42;
                    DateTime.TryParseExact("01/" + sView.Cells[rIdx, columnDenThang].Text, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out dt42);
                    // Both months must parse successfully before computing.
                    if (dt41 != DateTime.MinValue && dt42 != DateTime.MinValue)
                    {
                        // This is an inclusive month count. Example: 05/2019 to 03/2020 gives
                        // (2020 - 2019) × 12 + (3 - 5) + 1 = 11.
                        int soThang = (dt42.Year - dt41.Year) * 12 + (dt42.Month - dt41.Month) + 1;
                        double mucGiamTruTang = 0;
                        // The rate follows the start month's year. This writes the shared static
                        // field, so it also changes the rate seen by later callers.
                        if (dt41.Year > 2019)
                        {
                            mucGiamTruNPT = 4400000;
                        }
                        else
                        {
                            mucGiamTruNPT = 3600000;
                        }

                        // For a 2019 return whose range crosses into a later year, the months
                        // through December 2019 are charged at 3,600,000 and the rest at
                        // 4,400,000. Example: 05/2019 to 03/2020 gives tu = 8 and den = 3, so 8 ×
                        // 3,600,000 + 3 × 4,400,000 = 42,000,000. If the start year is not 2019,
                        // tu stays 0 and every month is charged at 4,400,000.
                        if (nam.Equals("2019") && dt42.Year > dt41.Year)
                        {
                            int tu = 0;
                            if (dt41.Year == 2019)
                            {
                                tu = 12 - dt41.Month + 1;
                            }
                            int den = soThang - tu;
                            mucGiamTruTang = tu * 3600000 + den * 4400000;
                        }
                        else
                        {
                            // Single-rate branch: the count times the rate just picked from the
                            // start year. Example: 02/2020 to 07/2020 is 6 months at 4,400,000,
                            // giving 26,400,000. 01/2019 to 12/2019 is 12 months at 3,600,000,
                            // giving 43,200,000.
                            mucGiamTruTang = soThang * mucGiamTruNPT;
                        }
                        // Y and Z are written together, so in this block both always come from the
                        // same pair of months.
                        sView.Cells[rIdx, columnTang].Value = soThang;
                        sView.Cells[rIdx, columnTienTang].Value = mucGiamTruTang;
                    }
                }

                // This block is the same calculation for the T/U month pair, and it writes into
                // the same Y and Z columns.
                if (cIdx == columnTuThang3 || cIdx == columnDenThang3)
                {
                    DateTime dt41;
                    DateTime.TryParseExact("01/" + sView.Cells[rIdx, columnTuThang3].Text, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out dt41);
                    DateTime dt42;
                    DateTime.TryParseExact("01/" + sView.Cells[rIdx, columnDenThang3].Text, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out dt42);
                    if (dt41 != DateTime.MinValue && dt42 != DateTime.MinValue)
                    {
                        int soThang = (dt42.Year - dt41.Year) * 12 + (dt42.Month - dt41.Month) + 1;
                        double mucGiamTruTang = 0;
                        if (dt41.Year > 2019)
                        {
                            mucGiamTruNPT = 4400000;
                        }
                        else
                        {
                            mucGiamTruNPT = 3600000;
                        }

                        // Like the Q/S block, this split tests PeriodInfo.Nam. The matching loops
                        // in FinishImportXML test strNam instead.
                        if (nam.Equals("2019") && dt42.Year > dt41.Year)
                        {
                            int tu = 0;
                            if (dt41.Year == 2019)
                            {
                                tu = 12 - dt41.Month + 1;
                            }
                            int den = soThang - tu;
                            mucGiamTruTang = tu * 3600000 + den * 4400000;
                        }
                        else
                        {
                            mucGiamTruTang = soThang * mucGiamTruNPT;
                        }
                        sView.Cells[rIdx, columnTang].Value = soThang;
                        sView.Cells[rIdx, columnTienTang].Value = mucGiamTruTang;
                    }
                }

                // colEnables holds a single trigger cell. Only its column letter is compared, and
                // the row limit of 33 is written out again as a literal below.
                string[] colEnables = { "I_33" };
                int col1 = 0;
                // Builds an "I_34"-style key from the active cell. Row and column indexes are
                // 0-based, hence the + 1 on each.
                string key = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + "_" + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                // Only column I, on row 33 or below, drives the country handling.
                if (key.Split('_')[0] == colEnables[col1].Split('_')[0] && int.Parse(key.Split('_')[1]) >= 33)
                {
                    // [1] is the row number, used as a 0-based row index. The three column
                    // variables below each take [0], a column index, whatever their names say.
                    int row = GeneralFunctions.ArrayCellId(key)[1];
                    // The key is built from winFpSpread.ActiveSheet, but the value test and every
                    // write below go to Sheets[1].
                    int qgColIndex = GeneralFunctions.ArrayCellId("K_33")[0];
                    int rowIndex = GeneralFunctions.ArrayCellId("M_33")[0];
                    int colIndex = GeneralFunctions.ArrayCellId("O_33")[0];
                    // "Việt Nam" reopens K, M and O and clears them so they can be filled in. Any
                    // other value removes their validation, fills them with "Khác" and locks them.
                    // RemoveValidate runs first so the filled cells carry no pink warning.
                    if (GeneralFunctions.GetValue(sView, key) == "Việt Nam")
                    {
                        sView.Cells[row, qgColIndex].Locked = false;
                        sView.Cells[row, rowIndex].Locked = false;
                        sView.Cells[row, colIndex].Locked = false;
                        sView.Cells[row, qgColIndex].ResetValue();
                        sView.Cells[row, rowIndex].ResetValue();
                        sView.Cells[row, colIndex].ResetValue();
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, row, qgColIndex);
                        HTKKFile.RemoveValidate(sView, row, rowIndex);
                        HTKKFile.RemoveValidate(sView, row, colIndex);
                        sView.Cells[row, qgColIndex].Value = "Khác";
                        sView.Cells[row, rowIndex].Value = "Khác";
                        sView.Cells[row, colIndex].Value = "Khác";
                        sView.Cells[row, qgColIndex].Locked = true;
                        sView.Cells[row, rowIndex].Locked = true;
                        sView.Cells[row, colIndex].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Rethrowing here means a failure in this handler also reaches the caller, unlike
                // the checks below, which only log.
                throw ex;
            }
        }
        /// <summary>
        /// Runs both sheet checks for their side effects: pink cells and tab colours. The returned
        /// value is always true, so results must be read from the sheet and not from the return.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // checkTKChinh receives Sheets[0] directly. checkPL2_1 receives the whole spread,
            // which it uses for Search and for Sheets[1]. Each check catches and logs its own
            // exceptions, so a failure in the first does not stop the second.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL2_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }
        /// <summary>
        /// Checks the main sheet (Sheets[0]). colorSheet starts from levelWarning[0] (2 pink, 1
        /// yellow, 0 white), or 0 if there is no entry. Any failed rule raises it to 2, and it
        /// never falls below its starting level.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int colorSheet = 0;
                levelWarning.TryGetValue(0, out colorSheet);
                string sohccc = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "F_20"));//E64
                string sochk = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "O_20"));
                string muctru = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "M_68"));
                // F_20 and O_20 are required only when M_68 is above 0. Otherwise any earlier
                // warnings on both cells are cleared. Row 19 is the 0-based form of row 20.
                if (ConvertHelpers.ConvertToDouble(muctru) > 0)
                {
                    if (sohccc.Trim().Length == 0)
                    {

                        // F_20 and O_20 share the message found through E_64, and either one being
                        // empty raises colorSheet to 2.
                        HTKKFile.SetNodeBackGroundPink(sView, 19, HTKKFile.ColumnLettersToIndex("F") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_64")));
                        colorSheet = 2;
                    }
                    else
                    {
                        // F_20 is cleared with RemoveValidateBackGround1 while O_20 uses
                        // RemoveValidate, both here and in the else branch below. Keep each cell
                        // with its own helper when editing these branches.
                        HTKKFile.RemoveValidateBackGround1(sView, 19, HTKKFile.ColumnLettersToIndex("F") - 1);
                    }
                    if (sochk.Trim().Length == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, 19, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_64")));
                        colorSheet = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, 19, HTKKFile.ColumnLettersToIndex("O") - 1);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround1(sView, 19, HTKKFile.ColumnLettersToIndex("F") - 1);
                    HTKKFile.RemoveValidate(sView, 19, HTKKFile.ColumnLettersToIndex("O") - 1);
                }
                // M_44 is read as text and tested with ConvertToInt with a default of 0, so text
                // that does not convert passes the rule below.
                var str = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "M_44"));//E69
                string nam = PeriodInfo.Nam;
                string tuThang = PeriodInfo.TuThang;
                // Only the period's start month matters, and [0] of the "MM/yyyy" split is that
                // month. Example: a period starting 07/2018 falls outside the rule, and one
                // starting 08/2018 falls inside it.
                string[] arrTuThang1 = tuThang.Split('/');
                // For periods starting 08/2018 or later, M_44 must be 0. AutoBindData_0
                // locks it to 0 under the same condition, so a nonzero value shows it was set some
                // other way.
                if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(arrTuThang1[0], 0) >= 8))
                {
                    if (ConvertHelpers.ConvertToInt(str, 0) > 0)
                    {
                        // Row 43 and column M minus 1 give the 0-based position of M_44, and the
                        // message comes from E_69.
                        HTKKFile.SetNodeBackGroundPink(sView, 43, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_69")));
                        colorSheet = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, 43, HTKKFile.ColumnLettersToIndex("M") - 1);
                }
                else
                {
                    // Earlier periods place no limit on M_44, so any previous warning on it is
                    // simply removed.
                    HTKKFile.RemoveValidate(sView, 43, HTKKFile.ColumnLettersToIndex("M") - 1);
                }
                //validate cac cell bắt buộc nhập trên sheet kekhaithue
                var arrCell = "43~44~45~46~51~52~53~57~58~59~60~64~68~69";
                // Each entry is a 1-based row in column M, and the list is checked as one group
                // rather than cell by cell.
                var arrCells = arrCell.Split('~');
                string sGiaTri = "0";
                // isNull stays true only if no listed cell holds a value above 0. Zero and
                // negative values both count as not above 0.
                bool isNull = true;
                if (arrCells.Length > 0)
                {
                    for (int i = 0; i < arrCells.Length; i++)
                    {
                        sGiaTri = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "M_" + arrCells[i]));
                        // The scan stops at the first positive cell. Example: M_43, M_44, M_45,
                        // M_46, M_51 and M_52 at 0 with M_53 at 1,000 ends the loop at the seventh
                        // entry.
                        if (ConvertHelpers.ConvertToDouble(sGiaTri) > 0)
                        {
                            isNull = false;
                            break;
                        }
                    }
                }
                if (isNull)
                {
                    // When none is positive, all fourteen listed cells are marked with the E_70
                    // message, not just the first.
                    for (int i = 0; i < arrCells.Length; i++)
                    {
                        // The numbers in the list are 1-based sheet rows, so subtracting 1 gives
                        // the 0-based row.
                        HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(arrCells[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_70")));
                    }
                    colorSheet = 2;
                }
                else
                {
                    // One positive cell meets the group rule, so the warning is cleared from all
                    // fourteen cells.
                    for (int i = 0; i < arrCells.Length; i++)
                    {
                        HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(arrCells[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1);
                    }
                }
                // The tab colour reflects the final level. Pink wins over yellow, and white
                // appears only when no warning was seeded or raised.
                if (colorSheet == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (colorSheet == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. If one occurs before the final step, the tab
                // keeps the colour it had before the call.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates the appendix sheet (Sheets[1]): the header tax codes E_12 and E_14, then each
        /// row of table 0 and table 1. Rows that HaveToValidateRow reports as not needing checks
        /// have their warnings cleared and are skipped. colorSheet is seeded from levelWarning[1].
        /// </summary>
        private void checkPL2_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int colorSheet = 0;
                levelWarning.TryGetValue(1, out colorSheet);

                // Every read, Search and mark below targets the second sheet. The Search calls
                // pass sheet index 1 to match.
                SheetView sView = winFpSpread.Sheets[1];
                //lấy HTKKCMCSheetInfo cho sheetview truyền vào
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                //tab1
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0]; ;
                // This is the 0-based first data row of table 0. The col1 to col10 variables map,
                // in order, to the row template's first ten cells.
                int rowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // The template cells supply the column of each field. Their ColIndex values are
                // shifted by - 1 in the same way as the row start above.
                HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;
                int col1 = rowInfo.Cells[0].CellTemplate.ColIndex - 1;
                int col2 = rowInfo.Cells[1].CellTemplate.ColIndex - 1;
                int col3 = rowInfo.Cells[2].CellTemplate.ColIndex - 1;
                int col4 = rowInfo.Cells[3].CellTemplate.ColIndex - 1;
                int col5 = rowInfo.Cells[4].CellTemplate.ColIndex - 1;
                int col6 = rowInfo.Cells[5].CellTemplate.ColIndex - 1;
                int col7 = rowInfo.Cells[6].CellTemplate.ColIndex - 1;
                int col8 = rowInfo.Cells[7].CellTemplate.ColIndex - 1;
                int col9 = rowInfo.Cells[8].CellTemplate.ColIndex - 1;
                int col10 = rowInfo.Cells[9].CellTemplate.ColIndex - 1;

                // One buffer is reused for every row. All ten slots are overwritten before each
                // HaveToValidateRow call, so nothing carries over from the previous row.
                string[] RowValues = new string[10];
                // The taxpayer's own code comes from E_8 on this second sheet. It is compared
                // against E_12 and against each row's tax code.
                string nnt_mst = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, cellId_ct3));//E8
                var nntuq_mst = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, cellId_ct5));//E12
                // The E_12 warning is cleared before testing, so a value that now passes is left
                // unmarked.
                HTKKFile.RemoveValidate(sView, CellId_ct5[1], CellId_ct5[0]);
                // An empty E_12 is accepted, and because it was just cleared it stays unmarked.
                if (!string.IsNullOrEmpty(nntuq_mst))
                {
                    // E_12 may not equal E_8. It must pass CheckMaSoThue. It may also not appear
                    // anywhere in column F of table 0's rows.
                    if (nntuq_mst.Trim().Equals(nnt_mst.Trim()))
                    {
                        // When the trimmed E_12 equals E_8, it gets the E_63 message and no
                        // further E_12 checks run.
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct5[1], CellId_ct5[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_63")));
                        colorSheet = 2;
                    }
                    else
                    {
                        if (!ValidateBase.CheckMaSoThue(nntuq_mst))
                        {
                            // A code that fails CheckMaSoThue gets E_19, the same message used for
                            // bad row tax codes further down.
                            HTKKFile.SetNodeBackGroundPink(sView, CellId_ct5[1], CellId_ct5[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")));
                            colorSheet = 2;
                        }
                        else
                        {
                            int outrow = 0, outcol = 0;
                            // The search runs from the first data row to rowIndex - 1 + the row
                            // count, which is exactly the table's rows, and only in column F.
                            var outstr = winFpSpread.Search(1, nntuq_mst, false, true, false, false, rowIndex, HTKKFile.ColumnLettersToIndex("F") - 1, rowIndex - 1 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("F") - 1, ref outrow, ref outcol);
                            // Search reports -1 in outrow when there is no match, so any hit in
                            // column F marks E_12.
                            if (outrow > -1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, CellId_ct5[1], CellId_ct5[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")));
                                colorSheet = 2;
                            }
                        }
                    }
                }
                var nntuq_hopdong = (string)GeneralFunctions.GetObjectValue(sView, cellId_ct6);//E14
                // A contract code containing a space is rejected, while an empty one is allowed.
                // The cast to string assumes the cell holds text or null.
                if (!string.IsNullOrEmpty(nntuq_hopdong) && nntuq_hopdong.Contains(" "))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct6[1], CellId_ct6[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")));
                    colorSheet = 2;
                }
                else
                    HTKKFile.RemoveValidate(sView, CellId_ct6[1], CellId_ct6[0]);
                // Each row is read fresh from the sheet by template column. RowsValues supplies
                // only the row count, so the check sees what is on screen now.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    RowValues[0] = sView.Cells[rowIndex + i, col1].Text;
                    RowValues[1] = sView.Cells[rowIndex + i, col2].Text;
                    RowValues[2] = sView.Cells[rowIndex + i, col3].Text;
                    RowValues[3] = sView.Cells[rowIndex + i, col4].Text;
                    RowValues[4] = sView.Cells[rowIndex + i, col5].Text;
                    RowValues[5] = sView.Cells[rowIndex + i, col6].Text;
                    RowValues[6] = sView.Cells[rowIndex + i, col7].Text;
                    RowValues[7] = sView.Cells[rowIndex + i, col8].Text;
                    RowValues[8] = sView.Cells[rowIndex + i, col9].Text;
                    RowValues[9] = sView.Cells[rowIndex + i, col10].Text;
                    // A false result means the row is not checked at all: its marks are cleared
                    // and the loop moves on.
                    bool isValid = GeneralFunctions.HaveToValidateRow(rowInfo, RowValues);
                    if (!isValid)
                    {
                        // Only col1 to col8 are cleared. This method never marks col9 or col10 in
                        // table 0, so they carry no marks from it.
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col1);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col2);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col4);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col3);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col5);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col6);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col7);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col8);
                        continue;
                    }
                    // Column 1 is required, and so are the start and end months and the contract
                    // date.
                    if (string.IsNullOrEmpty(RowValues[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                        colorSheet = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col1);

                    // The contract date is col2, the same text as RowValues[1]. The start and end
                    // months are col7 and col8, which are RowValues[6] and [7].
                    string ngayHopDong = sView.Cells[rowIndex + i, col2].Text;
                    string tuThang = sView.Cells[rowIndex + i, col7].Text;
                    string denThang = sView.Cells[rowIndex + i, col8].Text;
                    // Both dates start at DateTime.MinValue, and a failed TryParseExact also
                    // leaves MinValue. With no valid start, denThangDate < tuThangDate is
                    // therefore false, and the end month is tested only against the period.
                    DateTime tuThangDate = new DateTime();
                    DateTime denThangDate = new DateTime();
                    // Set only when the start month parses and lies inside the period.
                    bool validTuThang = false;
                    if (string.IsNullOrEmpty(tuThang))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")));
                        colorSheet = 2;
                    }
                    else
                    {
                        // Months must be exact "MM/yyyy". The start month must lie within the
                        // return's TuThang to DenThang range.
                        if (!DateTime.TryParseExact(tuThang, "MM/yyyy", null, DateTimeStyles.None, out tuThangDate))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                            colorSheet = 2;
                        }
                        else if (tuThangDate > DateTime.ParseExact(PeriodInfo.DenThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture) || tuThangDate < DateTime.ParseExact(PeriodInfo.TuThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                        {
                            // Example: with a period of 01/2020 to 12/2020, a start of 12/2019 or
                            // 01/2021 gets E_34, while 01/2020 and 12/2020 pass because both
                            // bounds are inclusive. ParseExact on PeriodInfo throws if its text is
                            // not "MM/yyyy". The catch then logs it, and the later rows and the
                            // tab colour are not processed.
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                            colorSheet = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, rowIndex + i, col7);
                            validTuThang = true;
                        }
                    }
                    // An empty end month gets the same E_26 message as an empty start month.
                    if (string.IsNullOrEmpty(denThang))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")));
                        colorSheet = 2;
                    }
                    else
                    {
                        if (!DateTime.TryParseExact(denThang, "MM/yyyy", null, DateTimeStyles.None, out denThangDate))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                            colorSheet = 2;
                        }
                        else if (denThangDate < tuThangDate)
                        {
                            // An end month before a valid start marks both month cells with E_30.
                            // Example: start 06/2020 with end 03/2020.
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                            colorSheet = 2;
                        }
                        else if (denThangDate > DateTime.ParseExact(PeriodInfo.DenThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                        {
                            // An end month after the period's last month gets E_33. Example: a
                            // period ending 12/2020 with a row ending 01/2021.
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33")));
                            colorSheet = 2;
                        }
                        else
                        {
                            // The start-month warning is cleared here only if the start itself
                            // passed its own checks, so a pink start cell is not wiped by a good
                            // end month.
                            if (validTuThang)
                                HTKKFile.RemoveValidate(sView, rowIndex + i, col7);
                            HTKKFile.RemoveValidate(sView, rowIndex + i, col8);
                        }
                    }
                    // The contract date is required. Empty text falls through to the E_16 mark in
                    // the else branch.
                    if (!string.IsNullOrEmpty(ngayHopDong))
                    {
                        DateTime ngayHopDongDate = new DateTime();
                        // Contract dates must match "dd/MM/yyyy" exactly. The null provider means
                        // the current culture is used.
                        if (!DateTime.TryParseExact(ngayHopDong, "dd/MM/yyyy", null, DateTimeStyles.None, out ngayHopDongDate))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                            colorSheet = 2;
                        }
                        else
                        {
                            // The contract date may not be in the future and may not fall after
                            // the last day of the start month. Example: a start of 02/2020 allows
                            // contract dates up to 29/02/2020.
                            if (ngayHopDongDate > DateTime.Now)
                            {
                                // DateTime.Now includes the time of day while the parsed date is
                                // midnight, so a contract dated today passes.
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")));
                                colorSheet = 2;
                            }
                            else
                            {
                                // The last day comes from DaysInMonth, so month lengths and leap
                                // years are respected. Example: a start of 02/2021 allows dates up
                                // to 28/02/2021.
                                DateTime lastDateOfMonth = new DateTime(tuThangDate.Year, tuThangDate.Month, DateTime.DaysInMonth(tuThangDate.Year, tuThangDate.Month));
                                if (ngayHopDongDate > lastDateOfMonth)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")));
                                    colorSheet = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sView, rowIndex + i, col2);
                            }
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                        colorSheet = 2;
                    }
                    // A row needs either the tax code (RowValues[2]) or the RowValues[4] code.
                    // When both are missing, both cells are marked.
                    if (string.IsNullOrEmpty(RowValues[2]) && string.IsNullOrEmpty(RowValues[4]))
                    {
                        // Both cells get the E_32 message, so filling either one clears the
                        // condition on the next check.
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col4, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                        colorSheet = 2;
                    }
                    else
                    {
                        // Both cells are cleared first so that the tax-code and RowValues[4]
                        // checks below re-mark only the cell whose own check fails.
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col4);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col5);
                    }
                    if (!string.IsNullOrEmpty(RowValues[2]))
                    {
                        // A row tax code that fails CheckMaSoThue gets E_19. The equality and
                        // duplicate checks run only for codes that pass.
                        if (!ValidateBase.CheckMaSoThue(RowValues[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col4, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")));
                            colorSheet = 2;
                        }
                        else
                        {
                            // A row's tax code may not equal the taxpayer's own code in E_8.
                            if (RowValues[2].Equals(nnt_mst))
                            {
                                // This comparison is exact and untrimmed, unlike the E_12 test
                                // above, which trims both sides.
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col4, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_63")));
                                colorSheet = 2;
                            }
                            else
                            {
                                // The first search finds the earliest occurrence in column F. The
                                // second search resumes on the next row, so a hit there means the
                                // code appears at least twice in the table. The same two-step
                                // search on column M below finds repeats of RowValues[4].
                                int outrow1 = 0, outcol1 = 0;
                                // Example: the same code sits in the 1st and 5th data rows. For
                                // either row, the first search lands on the 1st, and the second
                                // search, starting one row later, finds the 5th, so both rows get
                                // E_31.
                                var outstr = winFpSpread.Search(1, RowValues[2], false, true, false, false, rowIndex, HTKKFile.ColumnLettersToIndex("F") - 1, rowIndex - 1 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("F") - 1, ref outrow1, ref outcol1);
                                var outstr1 = winFpSpread.Search(1, RowValues[2], false, true, false, false, outrow1 + 1, HTKKFile.ColumnLettersToIndex("F") - 1, rowIndex - 1 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("F") - 1, ref outrow1, ref outcol1);
                                if (outrow1 > -1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col4, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                                    colorSheet = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowIndex + i, col4);
                                }
                            }
                        }
                    }
                    // RowValues[4] is not run through CheckMaSoThue. It is refused only when it
                    // contains a space or repeats within column M.
                    if (!string.IsNullOrEmpty(RowValues[4]))
                    {
                            if (RowValues[4].Contains(" "))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")));
                                colorSheet = 2;
                            }
                            else
                            {
                                int outrow1 = 0, outcol1 = 0;
                                var outstr = winFpSpread.Search(1, RowValues[4], false, true, false, false, rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1, rowIndex - 1 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("M") - 1, ref outrow1, ref outcol1);
                                // This is the same two-step search as for the tax code, over
                                // column M, so every row holding a repeated value gets E_35.
                                var outstr1 = winFpSpread.Search(1, RowValues[4], false, true, false, false, outrow1 + 1, HTKKFile.ColumnLettersToIndex("M") - 1, rowIndex - 1 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("M") - 1, ref outrow1, ref outcol1);
                                if (outrow1 > -1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")));
                                    colorSheet = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowIndex + i, col5);
                                }
                            }
                    }
                    // RowValues[5] in col6 is required on its own and gets E_17 when empty. There
                    // is no either-or rule here as there is for the two codes.
                    if (string.IsNullOrEmpty(RowValues[5]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col6, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                        colorSheet = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col6);
                    }
                }
                // Table 1 reuses rowIndex, rowInfo, col1 and col2. Its template has 18 cells, and
                // col11/col12 hold its start and end months.
                tableInfo = sheetInfo.Tables[1];
                // Table 1's start row and template go into the same rowIndex and rowInfo
                // variables, so table 0's values are gone from this point on.
                rowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                rowInfo = tableInfo.RowsInfo;
                col1 = rowInfo.Cells[0].CellTemplate.ColIndex - 1;
                col2 = rowInfo.Cells[1].CellTemplate.ColIndex - 1;
                // The t suffix keeps these names apart from table 0's col3 to col10, which are
                // still in scope.
                int col3t = rowInfo.Cells[2].CellTemplate.ColIndex - 1;
                int col4t = rowInfo.Cells[3].CellTemplate.ColIndex - 1;
                int col5t = rowInfo.Cells[4].CellTemplate.ColIndex - 1;
                int col6t = rowInfo.Cells[5].CellTemplate.ColIndex - 1;
                int col7t = rowInfo.Cells[6].CellTemplate.ColIndex - 1;
                int col8t = rowInfo.Cells[7].CellTemplate.ColIndex - 1;
                int col9t = rowInfo.Cells[8].CellTemplate.ColIndex - 1;
                int col10t = rowInfo.Cells[9].CellTemplate.ColIndex - 1;
                int col11 = rowInfo.Cells[10].CellTemplate.ColIndex - 1;
                int col12 = rowInfo.Cells[11].CellTemplate.ColIndex - 1;
                int col13 = rowInfo.Cells[12].CellTemplate.ColIndex - 1;
                int col14 = rowInfo.Cells[13].CellTemplate.ColIndex - 1;
                int col15 = rowInfo.Cells[14].CellTemplate.ColIndex - 1;
                int col16 = rowInfo.Cells[15].CellTemplate.ColIndex - 1;
                int col17 = rowInfo.Cells[16].CellTemplate.ColIndex - 1;
                int col18 = rowInfo.Cells[17].CellTemplate.ColIndex - 1;

                // A fresh 18-slot buffer replaces the 10-slot one to match the width of table 1's
                // template.
                RowValues = new string[18];
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    RowValues[0] = sView.Cells[rowIndex + i, col1].Text;
                    RowValues[1] = sView.Cells[rowIndex + i, col2].Text;
                    RowValues[2] = sView.Cells[rowIndex + i, col3t].Text;
                    RowValues[3] = sView.Cells[rowIndex + i, col4t].Text;
                    RowValues[4] = sView.Cells[rowIndex + i, col5t].Text;
                    RowValues[5] = sView.Cells[rowIndex + i, col6t].Text;
                    RowValues[6] = sView.Cells[rowIndex + i, col7t].Text;
                    RowValues[7] = sView.Cells[rowIndex + i, col8t].Text;
                    RowValues[8] = sView.Cells[rowIndex + i, col9t].Text;
                    RowValues[9] = sView.Cells[rowIndex + i, col10t].Text;
                    RowValues[10] = sView.Cells[rowIndex + i, col11].Text;
                    RowValues[11] = sView.Cells[rowIndex + i, col12].Text;
                    RowValues[12] = sView.Cells[rowIndex + i, col13].Text;
                    RowValues[13] = sView.Cells[rowIndex + i, col14].Text;
                    RowValues[14] = sView.Cells[rowIndex + i, col15].Text;
                    RowValues[15] = sView.Cells[rowIndex + i, col16].Text;
                    RowValues[16] = sView.Cells[rowIndex + i, col17].Text;
                    RowValues[17] = sView.Cells[rowIndex + i, col18].Text;
                    bool isValid = GeneralFunctions.HaveToValidateRow(rowInfo, RowValues);
                    if (!isValid)
                    {
                        // On a skipped row only col1, col2 and col5t to col12 are cleared. This
                        // method never marks col3t, col4t or col13 onward.
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col1);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col2);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col5t);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col6t);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col7t);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col8t);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col9t);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col10t);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col11);
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col12);
                        continue;
                    }
                    if (string.IsNullOrEmpty(RowValues[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                        colorSheet = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col1);

                    // Here the start and end months come from col11 and col12, which are
                    // RowValues[10] and [11].
                    string ngayHopDong = sView.Cells[rowIndex + i, col2].Text;
                    string tuThang = sView.Cells[rowIndex + i, col11].Text;
                    string denThang = sView.Cells[rowIndex + i, col12].Text;
                    DateTime tuThangDate = new DateTime();
                    DateTime denThangDate = new DateTime();
                    bool validTuThang = false;
                    // An empty start month here uses message E_23, whereas table 0 uses E_26.
                    if (string.IsNullOrEmpty(tuThang))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col11, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                        colorSheet = 2;
                    }
                    else
                    {
                        if (!DateTime.TryParseExact(tuThang, "MM/yyyy", null, DateTimeStyles.None, out tuThangDate))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col11, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                            colorSheet = 2;
                        }
                        else if (tuThangDate > DateTime.ParseExact(PeriodInfo.DenThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture) || tuThangDate < DateTime.ParseExact(PeriodInfo.TuThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col11, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                            colorSheet = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, rowIndex + i, col11);
                        }
                    }
                    if (string.IsNullOrEmpty(denThang))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col12, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")));
                        colorSheet = 2;
                    }
                    else
                    {
                        if (!DateTime.TryParseExact(denThang, "MM/yyyy", null, DateTimeStyles.None, out denThangDate))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col12, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                            colorSheet = 2;
                        }
                        else if (denThangDate < tuThangDate)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col12, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col11, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                            colorSheet = 2;
                        }
                        else if (denThangDate > DateTime.ParseExact(PeriodInfo.DenThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col12, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33")));
                            colorSheet = 2;
                        }
                        else
                        {
                            if (validTuThang)
                                HTKKFile.RemoveValidate(sView, rowIndex + i, col11);
                            HTKKFile.RemoveValidate(sView, rowIndex + i, col12);
                        }
                    }
                    if (!string.IsNullOrEmpty(ngayHopDong))
                    {
                        DateTime ngayHopDongDate = new DateTime();
                        if (!DateTime.TryParseExact(ngayHopDong, "dd/MM/yyyy", null, DateTimeStyles.None, out ngayHopDongDate))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                            colorSheet = 2;
                        }
                        else
                        {
                            if (ngayHopDongDate > DateTime.Now)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")));
                                colorSheet = 2;
                            }
                            else if (DateTime.ParseExact(ngayHopDongDate.ToString("MM/yyyy"), "MM/yyyy", CultureInfo.InvariantCulture) > DateTime.ParseExact(tuThangDate.ToString("MM/yyyy"), "MM/yyyy", CultureInfo.InvariantCulture) && tuThangDate != DateTime.MinValue)
                            {
                                // Reached when the contract's month is later than the start month.
                                // Both sides are cut to the first of their month, so a start of
                                // 03/2020 allows 31/03/2020 but not 01/04/2020. The MinValue test
                                // stops an empty or unparsed start month from triggering this.
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")));
                                colorSheet = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, rowIndex + i, col2);
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                        colorSheet = 2;
                    }
                    // Table 1 requires RowValues[9] in col10t, using the same E_17 message that
                    // table 0 uses for col6.
                    if (string.IsNullOrEmpty(RowValues[9]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col10t, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                        colorSheet = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, rowIndex + i, col10t);
                    }
                    // The warnings on cells 6 to 8 are cleared before the conditional checks, so
                    // they stay clear unless RowValues[12] is "01".
                    HTKKFile.RemoveValidate(sView, rowIndex + i, col6t);
                    HTKKFile.RemoveValidate(sView, rowIndex + i, col7t);
                    HTKKFile.RemoveValidate(sView, rowIndex + i, col8t);
                    // When RowValues[12] is "01", cells 6 to 8 are required. Each one is also
                    // flagged when its paired code (RowValues[13] to [15]) holds the listed
                    // all-nines value.
                    if (RowValues[12].Equals("01"))
                    {

                        if (string.IsNullOrEmpty(RowValues[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col6t, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                            colorSheet = 2;
                        }
                        else
                        {
                            // The value tested is the paired cell RowValues[13], but the mark goes
                            // on col6t. The same pairing holds for [14] with col7t and [15] with
                            // col8t.
                            if (RowValues[13].Equals("999"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col6t, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                                colorSheet = 2;
                            }
                        }
                        if (string.IsNullOrEmpty(RowValues[6]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col7t, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                            colorSheet = 2;
                        }
                        else
                        {
                            if (RowValues[14].Equals("99999"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col7t, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                                colorSheet = 2;
                            }
                        }
                        if (string.IsNullOrEmpty(RowValues[7]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col8t, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")));
                            colorSheet = 2;
                        }
                        else
                        {
                            if (RowValues[15].Equals("9999999"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndex + i, col8t, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")));
                                colorSheet = 2;
                            }
                        }
                    }
                }
                // Tab 1 uses the same pink, yellow and white mapping as tab 0 in checkTKChinh.
                if (colorSheet == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (colorSheet == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// After an XML import, recomputes the month count (Y) and amount (Z) for every row of both
        /// appendix tables. Table 0 uses Q/S and table 1 uses T/U. Both read strNam, which
        /// AutoBindData_0 sets. If that has not run, strNam stays "", the 2019 split never
        /// applies, and each amount is months × the start year's rate.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Works on Sheets[1] together with the matching SheetInfos[1] metadata, whose two
                // tables give each loop its row count and start row.
                SheetView sView = winFpSpread.Sheets[1];
                //lấy HTKKCMCSheetInfo cho sheetview truyền vào
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                //tab1
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0]; ;
                int rowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // These flags receive ConvertToDateTime's success result for the current row's
                // start and end month.
                bool bValid = false, bValid1 = false;
                DateTime dVonCoTu = new DateTime();
                DateTime dVonCoDen = new DateTime();

                // Y and Z are shared by both loops, and each loop writes only its own table's
                // rows.
                int columnTang = HTKKFile.ColumnLettersToIndex("Y") - 1;
                int columnTienTang = HTKKFile.ColumnLettersToIndex("Z") - 1;
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    int columnTuThang = HTKKFile.ColumnLettersToIndex("Q") - 1;
                    int columnDenThang = HTKKFile.ColumnLettersToIndex("S") - 1;
                    // The "01/" prefix turns the "MM/yyyy" cell text into a full date, as
                    // CellChange_1 does before TryParseExact.
                    dVonCoTu = HTKKFormater.ConvertToDateTime("01/" + sView.Cells[i + rowIndex, columnTuThang].Text, out bValid);
                    dVonCoDen = HTKKFormater.ConvertToDateTime("01/" + sView.Cells[i + rowIndex, columnDenThang].Text, out bValid1);
                    // A row is computed only when both months parse. Rows that fail keep whatever
                    // Y and Z values they already had.
                    if (bValid && bValid1)
                    {
                        // This uses the same inclusive formula as CellChange_1. Example: 01/2020
                        // to 12/2020 gives 0 × 12 + 11 + 1 = 12.
                        int soThang = (dVonCoDen.Year - dVonCoTu.Year) * 12 + (dVonCoDen.Month - dVonCoTu.Month) + 1;
                        double mucGiamTruTang = 0;
                        // The rate is rewritten for each computed row, so after both loops the
                        // static value reflects the start year of the last row that parsed.
                        if (dVonCoTu.Year > 2019)
                        {
                            mucGiamTruNPT = 4400000;
                        }
                        else
                        {
                            mucGiamTruNPT = 3600000;
                        }

                        // Unlike CellChange_1, which tests PeriodInfo.Nam, this split depends on
                        // strNam as stored by AutoBindData_0.
                        string nam = strNam;
                        if (nam.Equals("2019") && dVonCoDen.Year > dVonCoTu.Year)
                        {
                            int tu = 0;
                            if (dVonCoTu.Year == 2019)
                            {
                                tu = 12 - dVonCoTu.Month + 1;
                            }
                            int den = soThang - tu;
                            // Example: start 11/2019, end 02/2020 gives 4 months. tu = 2 and den =
                            // 2, so 2 × 3,600,000 + 2 × 4,400,000 = 16,000,000.
                            mucGiamTruTang = tu * 3600000 + den * 4400000;
                        }
                        else
                        {
                            // Example: 03/2020 to 08/2020 gives 6 × 4,400,000 = 26,400,000.
                            mucGiamTruTang = soThang * mucGiamTruNPT;
                        }

                        sView.Cells[i + rowIndex, columnTang].Value = soThang;
                        sView.Cells[i + rowIndex, columnTienTang].Value = mucGiamTruTang;
                    }
                }

                tableInfo = sheetInfo.Tables[1];
                // rowIndex1 is table 1's 0-based first data row, kept separate from table 0's
                // rowIndex.
                int rowIndex1 = tableInfo.Location.DataLocationTemplateRowStart - 1;
                bValid = false; bValid1 = false;

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    int columnTuThang = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int columnDenThang = HTKKFile.ColumnLettersToIndex("U") - 1;
                    dVonCoTu = HTKKFormater.ConvertToDateTime("01/" + sView.Cells[i + rowIndex1, columnTuThang].Text, out bValid);
                    dVonCoDen = HTKKFormater.ConvertToDateTime("01/" + sView.Cells[i + rowIndex1, columnDenThang].Text, out bValid1);
                    if (bValid && bValid1)
                    {
                        int soThang = (dVonCoDen.Year - dVonCoTu.Year) * 12 + (dVonCoDen.Month - dVonCoTu.Month) + 1;
                        double mucGiamTruTang = 0;
                        if (dVonCoTu.Year > 2019)
                        {
                            mucGiamTruNPT = 4400000;
                        }
                        else
                        {
                            mucGiamTruNPT = 3600000;
                        }

                        string nam = strNam;
                        // As in the table-0 loop, the split applies only when strNam is "2019" and
                        // the row's end year is later than its start year.
                        if (nam.Equals("2019") && dVonCoDen.Year > dVonCoTu.Year)
                        {
                            int tu = 0;
                            if (dVonCoTu.Year == 2019)
                            {
                                tu = 12 - dVonCoTu.Month + 1;
                            }
                            int den = soThang - tu;
                            mucGiamTruTang = tu * 3600000 + den * 4400000;
                        }
                        else
                        {
                            mucGiamTruTang = soThang * mucGiamTruNPT;
                        }

                        sView.Cells[i + rowIndex1, columnTang].Value = soThang;
                        sView.Cells[i + rowIndex1, columnTienTang].Value = mucGiamTruTang;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // The exception is logged and then rethrown, so the import caller sees the
                // failure.
                throw ex;
            }
        }
    }
}
