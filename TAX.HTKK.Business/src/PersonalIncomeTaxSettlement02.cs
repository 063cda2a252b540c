/*
 * Fills in and checks a two-sheet FarPoint Spread form: sheet 0 holds the main form, and sheet 1
 * holds the two row tables described by ToKhaiInfo.SheetInfos[1]. PreBindData and AutoBindData_0
 * derive the period's month count and a period total. AutoBindData_1, CellChange_1 and
 * FinishImportXML turn each table row's start and end month into a count in column Y and an amount
 * in column Z. isValidDuLieuTK marks bad cells pink and colours each sheet tab. The per-month rate
 * lives in the static mucGiamTruNPT, which every calculation path rewrites, and FinishImportXML
 * reads the year that only AutoBindData_0 stores, so that call should come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    #region TaxHtkkControlsLib
    /// <summary>
    /// Keeps the form's cell names as public string fields and exposes each one as a parsed int[]
    /// property. The calculation and check methods address cells through these or through literal
    /// names such as "M_44". Each instance holds one piece of state, strNam, while the rate in
    /// mucGiamTruNPT is shared by all instances.
    /// </summary>
    public class PersonalIncomeTaxSettlement02
    {
        #region Thuyet minh
        /// <summary>
        /// Lay ve Id o trong CELL thu I
        /// </summary>
        public int[] CellId_j4
        {
            // The getter parses cellId_j4 on every read, so assigning a new name to the public
            // field moves the property too. Callers use element 1 as the row and element 0 as the
            // column, as in sView.Cells[CellId_j4[1], CellId_j4[0]].
            get { return GeneralFunctions.ArrayCellId(cellId_j4); }
        }
        /// <summary>
        /// Lay ve Id o trong CELL thu II
        /// </summary>
        public int[] CellId_n4
        {
            // PreBindData reads this as the first month of the period and strips its slashes
            // before GetSoThang counts the months.
            get { return GeneralFunctions.ArrayCellId(cellId_n4); }
        }
        /// <summary>
        /// Lay ve Id o trong CELL thu III
        /// </summary>
        public int[] CellId_p4
        {
            // PreBindData reads this as the last month of the period and handles it the same way
            // as CellId_n4.
            get { return GeneralFunctions.ArrayCellId(cellId_p4); }
        }
        /// <summary>
        /// Lay ve Id o thu IV
        /// </summary>
        public int[] CellId_r4
        {
            // PreBindData writes the month count from GetSoThang here as a number.
            get { return GeneralFunctions.ArrayCellId(cellId_r4); }
        }
        #endregion

        #region to khai chinh
        /// <summary>
        /// Each getter follows the CellId_j4 pattern and parses its matching cellId_ct field
        /// afresh. CellId_ct29 receives the total from AutoBindData_0, and checkPL2_1 checks
        /// CellId_ct5 and CellId_ct6.
        /// </summary>
        public int[] CellId_ct3
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct3); }
        }
        public int[] CellId_ct4
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct4); }
        }
        public int[] CellId_ct5
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct5); }
        }
        public int[] CellId_ct6
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct6); }
        }
        public int[] CellId_ct22
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct22); }
        }
        public int[] CellId_ct23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct23); }
        }
        public int[] CellId_ct24
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct24); }
        }
        public int[] CellId_ct25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct25); }
        }
        public int[] CellId_ct26
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct26); }
        }
        public int[] CellId_ct27
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct27); }
        }
        public int[] CellId_ct28
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct28); }
        }
        public int[] CellId_ct29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct29); }
        }
        public int[] CellId_ct30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30); }
        }
        public int[] CellId_ct31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct31); }
        }
        public int[] CellId_ct32
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct32); }
        }
        public int[] CellId_ct33
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct33); }
        }
        public int[] CellId_ct34
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct34); }
        }
        public int[] CellId_ct35
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct35); }
        }
        public int[] CellId_ct36
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct36); }
        }
        public int[] CellId_ct37
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct37); }
        }
        public int[] CellId_ct38
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct38); }
        }
        public int[] CellId_ct39
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct39); }
        }
        public int[] CellId_ct40
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct40); }
        }
        public int[] CellId_ct41
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct41); }
        }
        public int[] CellId_ct42
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct42); }
        }
        public int[] CellId_ct43
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct43); }
        }
        public int[] CellId_ct44
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct44); }
        }
        public int[] CellId_ct45
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct45); }
        }
        public int[] CellId_ct46
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct46); }
        }
        public int[] CellId_ct47
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct47); }
        }
        public int[] CellId_ct48
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct48); }
        }
        public int[] CellId_ct49
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct49); }
        }
        #endregion
        /// <summary>
        /// This field is per instance, unlike the static rate. AutoBindData_0 sets it from
        /// PeriodInfo.Nam, and FinishImportXML compares it with "2019" to choose the split-rate
        /// branch.
        /// </summary>
        private string strNam = "";

        #region Thuyet Minh
        /// <summary>
        /// These name the period cells on sheet 0: J_4 holds the year, N_4 and P_4 hold the first
        /// and last month, and R_4 receives the month count.
        /// </summary>
        public string cellId_n4 = "N_4";
        public string cellId_j4 = "J_4";
        public string cellId_p4 = "P_4";
        public string cellId_r4 = "R_4";
        #endregion

        #region To khai chinh
        /// <summary>
        /// These are main-form cells in column E. In checkPL2_1 the value at E_12 (cellId_ct5) must
        /// differ from the one at E_8 (cellId_ct3), and the value at E_14 (cellId_ct6) may not
        /// contain a space.
        /// </summary>
        public string cellId_ct3 = "E_8";
        public string cellId_ct4 = "E_10";
        public string cellId_ct5 = "E_12";
        public string cellId_ct6 = "E_14";

        /// <summary>
        /// These cover column M rows 42 to 70, one per cellId_ct field. The run skips M_61 between
        /// cellId_ct40 and cellId_ct41, so the field number and the row differ by 20 up to ct40 and
        /// by 21 after it.
        /// </summary>
        public string cellId_ct22 = "M_42";
        public string cellId_ct23 = "M_43";
        /// <summary>
        /// AutoBindData_0 zeroes and locks M_44, and from 08/2018 on checkTKChinh flags any value
        /// above zero in it.
        /// </summary>
        public string cellId_ct24 = "M_44";
        public string cellId_ct25 = "M_45";
        public string cellId_ct26 = "M_46";
        public string cellId_ct27 = "M_47";
        public string cellId_ct28 = "M_48";
        /// <summary>
        /// M_49 receives the period total written by AutoBindData_0.
        /// </summary>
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
        public string cellId_ct41 = "M_62";
        public string cellId_ct42 = "M_63";
        public string cellId_ct43 = "M_64";
        public string cellId_ct44 = "M_65";
        public string cellId_ct45 = "M_66";
        public string cellId_ct46 = "M_67";
        public string cellId_ct47 = "M_68";
        /// <summary>
        /// checkTKChinh also reads M_68 by its literal name: a value above zero there makes F_20
        /// and O_20 required.
        /// </summary>
        public string cellId_ct48 = "M_69";
        public string cellId_ct49 = "M_70";
        #endregion


        /// <summary>
        /// This field is shared by every instance and by the static CellChange_1. Each
        /// calculation path overwrites it from a year test just before reading it, so its value
        /// depends on whichever call ran last.
        /// </summary>
        private static double mucGiamTruNPT = 3600000;

        #region Thuyet minh


        /// <summary>
        /// Runs on sheet 0 before data is bound. It counts the period months into R_4 and picks the
        /// shared rate from the year in J_4. Any exception goes to HTKKFile.Log and is swallowed,
        /// so a failure leaves R_4 and mucGiamTruNPT as they were.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The period cells are read from the first sheet through the parsed CellId
                // properties.
                SheetView sView = winFpSpread.Sheets[0];
                string strThangTu = sView.Cells[CellId_n4[1], CellId_n4[0]].Text;
                string strThangDen = sView.Cells[CellId_p4[1], CellId_p4[0]].Text;
                // Slashes are removed, so a month such as 03/2020 reaches GetSoThang as 032020.
                // The count it returns is stored unchanged in R_4.
                int sothang = GeneralFunctions.GetSoThang(strThangTu.Trim().Replace("/", ""), strThangDen.Trim().Replace("/", ""));
                sView.Cells[CellId_r4[1], CellId_r4[0]].Value = sothang;
                string strNam = sView.Cells[CellId_j4[1], CellId_j4[0]].Text;
                // Years after 2019 give 4400000 per month, and 2019 or earlier gives 3600000. For
                // example, J_4 = 2020 gives 4400000 and J_4 = 2019 gives 3600000. The choice stays
                // in the static field until the next calculation path rewrites it.
                if (ConvertHelpers.ConvertToInt(strNam, 0) > 2019)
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
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #region tinh tu dong 
        /// <summary>
        /// Applies the period rules to sheet 0, taking the year and months from PeriodInfo rather
        /// than from the cells. It stores the year in strNam, zeroes and locks M_44 from 08/2018
        /// on, and writes a period total into M_49 (CellId_ct29). Errors are logged and swallowed,
        /// so anything written before a failure stays.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                string strNam = PeriodInfo.Nam;
                string strThangTu = PeriodInfo.TuThang;
                string strThangDen = PeriodInfo.DenThang;
                // The year is saved here because FinishImportXML has no PeriodInfo parameter and
                // relies on this value.
                this.strNam = strNam;
                // TuThang and DenThang are split on '/' as month/year, so arrThangTu[0] is the
                // month and arrThangDen[1] is the year. Text without a slash gives a one-element
                // array, so index 1 throws, and the catch below receives the exception.
                string[] arrThangTu = strThangTu.Split('/');
                string[] arrThangDen = strThangDen.Split('/');
                // These are the column and row of M_44, the same cell as CellId_ct24.
                int colHTGiamTruGCNBTT = GeneralFunctions.ArrayCellId("M_44")[0];
                int rowHTGiamTruGCNBTT = GeneralFunctions.ArrayCellId("M_44")[1];
                                
                //Cac thang trong nam 2018 gan bang 0
                if (ConvertHelpers.ConvertToInt(strNam, 0) > 2018 || 
                    (ConvertHelpers.ConvertToInt(strNam, 0) == 2018 && ConvertHelpers.ConvertToInt(arrThangTu[0], 0) >= 8))
                {
                    // For example, Nam 2018 with TuThang 08/2018 qualifies, and so does any period
                    // in 2019, but Nam 2018 with TuThang 07/2018 does not.
                    sView.Cells[rowHTGiamTruGCNBTT, colHTGiamTruGCNBTT].Value = "0";
                    sView.Cells[rowHTGiamTruGCNBTT, colHTGiamTruGCNBTT].Locked = true;
                }

                // GetSoThang receives both months with their slashes removed, as in PreBindData.
                int sothang = GeneralFunctions.GetSoThang(strThangTu.Trim().Replace("/", ""), strThangDen.Trim().Replace("/", ""));
                // The split branch applies when the period starts in 2019 but ends in a later
                // year. For example, TuThang 09/2019 and DenThang 08/2020 give thang9Nam2019 = 12
                // - 9 + 1 = 4 months at 9000000. If GetSoThang returns 12, soThangCo380 = 8 months
                // at 11000000, so the total is 36000000 + 88000000 = 124000000.
                if (ConvertHelpers.ConvertToInt(strNam, 0) == 2019 && ConvertHelpers.ConvertToInt(arrThangDen[1], 0) > 2019)
                {
                    int thang9Nam2019 = 12 - ConvertHelpers.ConvertToInt(arrThangTu[0], 0) + 1;
                                        
                    int soThangCo380 = sothang - thang9Nam2019;

                    double mucGiamTru = thang9Nam2019 * 9000000 + soThangCo380 * 11000000;
                    sView.Cells[CellId_ct29[1], CellId_ct29[0]].Value = mucGiamTru;
                }
                else if (ConvertHelpers.ConvertToInt(strNam, 0) > 2019)
                {
                    // Periods in a later year use 11000000 for every month, so 12 months give
                    // 132000000.
                    double mucGiamTru = sothang * 11000000;
                    sView.Cells[CellId_ct29[1], CellId_ct29[0]].Value = mucGiamTru;
                }
                else 
                {
                    // Periods in 2019 that end in 2019, and periods in all earlier years, use
                    // 9000000 per month, so 12 months give 108000000.
                    double mucGiamTru = sothang * 9000000;
                    sView.Cells[CellId_ct29[1], CellId_ct29[0]].Value = mucGiamTru;
                }
                
            }
            catch (Exception ex)
            {

                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }


        }

        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // RowsValues supplies only the row count; the cell values themselves are read back
                // from the sheet.
                List<HTKKCMCRowValue> lstRowValues = ToKhaiInfo.SheetInfos[1].Tables[1].RowsValues;
                // Only the column part of each name is used; the row comes from the table's start
                // row.
                int colQuocGia = GeneralFunctions.ArrayCellId("K_33")[0];
                int colTinh = GeneralFunctions.ArrayCellId("M_33")[0];
                int colHuyen = GeneralFunctions.ArrayCellId("O_33")[0];

                for (int row = 0; row < lstRowValues.Count; row++)
                {
                    int currentRow = ToKhaiInfo.SheetInfos[1].Tables[1].Location.DataLocationTemplateRowStart + row - 1;
                    if (ConvertHelpers.ConvertToString(sView.Cells[currentRow, HTKKFile.ColumnLettersToIndex("I") - 1].Value) == "Khác")
                    {
                        sView.Cells[currentRow, colQuocGia].Locked = true;
                        sView.Cells[currentRow, colTinh].Locked = true;
                        sView.Cells[currentRow, colHuyen].Locked = true;
                    }
                }


                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
 
                for (int row = 0; row < tableInfo.RowsValues.Count; row++)
                {
                    // The row is passed one-based because CellChange_1 subtracts 1 from both
                    // arguments. Passing the index of column S makes col equal colthangHuongSoCon,
                    // so only the first recalculation block runs. The active-cell step at the end
                    // of CellChange_1 also runs on each call, against whichever cell is active.
                    CellChange_1(sView.FpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + row, HTKKFile.ColumnLettersToIndex("S"));
                }

            }
            catch (Exception ex)
            {

                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }


        }

        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The year is compared by exact string equality with "2019", unlike the numeric
                // year tests used elsewhere.
                string strNam = PeriodInfo.Nam;
                SheetView sView = winFpSpread.Sheets[1];
                // Both indices arrive one-based and are converted to the sheet's indices before
                // they are matched against the column constants below.
                int col = (int)iCol - 1;
                int row = (int)iRow - 1;
                // Y and Z are the output columns for both blocks. The first block reads its start
                // month from Q and its end month from S, and the second reads T and U.
                int colThangSoCon = HTKKFile.ColumnLettersToIndex("Y") - 1;
                int colSoTienSoCon = HTKKFile.ColumnLettersToIndex("Z") - 1;
                int colNgaySinhSoCon = HTKKFile.ColumnLettersToIndex("Q") - 1;
                int colthangHuongSoCon = HTKKFile.ColumnLettersToIndex("S") - 1;
                int colthangHetTGGT = HTKKFile.ColumnLettersToIndex("Q") - 1;

                int colThangGiamTru = HTKKFile.ColumnLettersToIndex("Q") - 1;
                int colthangHTGiamTru = HTKKFile.ColumnLettersToIndex("T") - 1;
                int colthangKetThuc = HTKKFile.ColumnLettersToIndex("U") - 1;
                if (col == colNgaySinhSoCon || col == colthangHuongSoCon)
                {
                    DateTime date1;
                    // "01/" is prefixed so that month/year text such as 05/2019 parses as
                    // dd/MM/yyyy with day 1. A failed parse leaves the date at DateTime.MinValue,
                    // which the check below relies on.
                    DateTime.TryParseExact("01/" + sView.Cells[row, colNgaySinhSoCon].Text, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out date1);
                    DateTime date2;
                    DateTime.TryParseExact("01/" + sView.Cells[row, colthangHuongSoCon].Text, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out date2);
                    // Amounts are written only when both months parse.
                    if (date1 != DateTime.MinValue && date2 != DateTime.MinValue)
                    {
                        // This is an inclusive month count. For example, Q 05/2019 and S 03/2020
                        // give (1 × 12) + (3 - 5) + 1 = 11 months.
                        int sothang = ((date2.Year - date1.Year) * 12) + (date2.Month - date1.Month) + 1;
                        double tongSoTienSoCon = 0;
                        // The rate depends only on the start year: 2020 or later gives 4400000,
                        // and anything earlier gives 3600000.
                        if (date1.Year > 2019)
                        {
                            mucGiamTruNPT = 4400000;
                        }
                        else
                        {
                            mucGiamTruNPT = 3600000;
                        }
                        // When the period year is "2019" and the end month falls in a later year,
                        // the months are split between two rates. Continuing the example,
                        // ThangTu2019 = 12 - 5 + 1 = 8 months at 3600000 and so9 = 11 - 8 = 3
                        // months at 4400000, so the total is 28800000 + 13200000 = 42000000. A
                        // start before 2019 leaves ThangTu2019 at 0, so every month takes 4400000.
                        if (strNam.Equals("2019") && date2.Year > date1.Year)
                        {
                            int ThangTu2019 = 0;
                            if (date1.Year == 2019)
                            { 
                                ThangTu2019 = 12 - date1.Month + 1;
                            }
                            int so9 = sothang - ThangTu2019;
                            tongSoTienSoCon = ThangTu2019 * 3600000 + so9 * 4400000;
                        }
                        else 
                        {
                           
                            // In the single-rate case, for example, Q 01/2020 and S 06/2020 give 6
                            // × 4400000 = 26400000.
                            tongSoTienSoCon = sothang * mucGiamTruNPT;
                         
                        }
                        // Both values are written as numbers. When either month fails to parse,
                        // nothing is written and the earlier Y and Z stay.
                        sView.Cells[row, colThangSoCon].Value = sothang;
                      
                        sView.Cells[row, colSoTienSoCon].Value = tongSoTienSoCon;
                    }
                }
                // The same computation runs for the second table, whose start and end months sit
                // in T and U, and it writes to the same Y and Z columns.
                if (col == colthangHTGiamTru || col == colthangKetThuc)
                {
                    DateTime date1;
                    DateTime.TryParseExact("01/" + sView.Cells[row, colthangHTGiamTru].Text, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out date1);
                    DateTime date2;
                    DateTime.TryParseExact("01/" + sView.Cells[row, colthangKetThuc].Text, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out date2);
                    if (date1 != DateTime.MinValue && date2 != DateTime.MinValue)
                    {
                        // For example, T 11/2019 and U 02/2020 give 12 - 9 + 1 = 4 months. With
                        // period year 2019 that is 2 months at 3600000 and 2 at 4400000, so the
                        // total is 16000000.
                        int sothang = ((date2.Year - date1.Year) * 12) + (date2.Month - date1.Month) + 1;
                        double tongSoTienSoCon = 0;
                        if (date1.Year > 2019)
                        {
                            mucGiamTruNPT = 4400000;
                        }
                        else
                        {
                            mucGiamTruNPT = 3600000;
                        }
                        if (strNam.Equals("2019") && date2.Year > date1.Year)
                        {
                            int ThangTu2019 = 0;
                            if (date1.Year == 2019)
                            {
                                ThangTu2019 = 12 - date1.Month + 1;
                            }
                            int so9 = sothang - ThangTu2019;
                            tongSoTienSoCon = ThangTu2019 * 3600000 + so9 * 4400000;
                        }
                        else
                        {

                            tongSoTienSoCon = sothang * mucGiamTruNPT;
                        }
                        sView.Cells[row, colThangSoCon].Value = sothang;

                        sView.Cells[row, colSoTienSoCon].Value = tongSoTienSoCon;
                    }
                }
                string[] arr = new string[] { "I_33" };
                var cell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + "_" + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                if (cell.Split('_')[0] == arr[0].Split('_')[0] && int.Parse(cell.Split('_')[1]) >= 33)
                {
                    // Element 1 of the rebuilt name gives the row used for columns K, M and O.
                    var rowLocation = GeneralFunctions.ArrayCellId(cell)[1];
                    var colQuocGia = GeneralFunctions.ArrayCellId("K_33")[0];
                    var colTinh = GeneralFunctions.ArrayCellId("M_33")[0];
                    var colHuyen = GeneralFunctions.ArrayCellId("O_33")[0];
                    if (GeneralFunctions.GetValue(sView, cell) == "Việt Nam")
                    {
                        sView.Cells[rowLocation, colQuocGia].Locked = false;
                        sView.Cells[rowLocation, colTinh].Locked = false;
                        sView.Cells[rowLocation, colHuyen].Locked = false;
                        sView.Cells[rowLocation, colQuocGia].ResetValue();
                        sView.Cells[rowLocation, colTinh].ResetValue();
                        sView.Cells[rowLocation, colHuyen].ResetValue();
                    }
                    else
                    {
                        // Validation marks are removed before the fixed value is written, so pink
                        // left by an earlier check does not remain on a cell that is about to be
                        // locked.
                        HTKKFile.RemoveValidate(sView, rowLocation, colQuocGia, false);
                        HTKKFile.RemoveValidate(sView, rowLocation, colTinh, false);
                        HTKKFile.RemoveValidate(sView, rowLocation, colHuyen, false);
                        sView.Cells[rowLocation, colQuocGia].Value = "Khác";
                        sView.Cells[rowLocation, colTinh].Value = "Khác";
                        sView.Cells[rowLocation, colHuyen].Value = "Khác";
                        sView.Cells[rowLocation, colQuocGia].Locked = true;
                        sView.Cells[rowLocation, colTinh].Locked = true;
                        sView.Cells[rowLocation, colHuyen].Locked = true;
                    }

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }


        }
        #endregion

        #region Kiem tra

        /// <summary>
        /// Runs the sheet 0 checks and then the sheet 1 checks; each one marks failing cells pink
        /// with a message and colours its own sheet tab. It returns true in every case, so findings
        /// show up only as pink cells and tab colours.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL2_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }
        /// <summary>
        /// Validates sheet 0. The level starts from levelWarning[0] when that key is present and
        /// from 0 otherwise, and any failure raises it to 2. The final level turns tab 0 pink for
        /// 2, yellow for 1 and white otherwise. This method only ever assigns 2, so yellow can come
        /// only from the starting value. Exceptions are logged and swallowed, leaving the tab
        /// colour unchanged.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                // F_20 and O_20 are read as text and tested only for emptiness after trimming. The
                // calls below address them as row 19.
                string strMaSoThue1 = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "F_20"));
                string strMaSoThue2 = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "O_20"));
                string strSoPhaiGiam = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "M_68"));
                // When M_68 is above zero, both cells become required and each gets the message
                // from E_64; otherwise both marks are cleared. F is reset with
                // RemoveValidateBackGround1 and O with RemoveValidate, so the two cells use
                // different helpers.
                if (ConvertHelpers.ConvertToDouble(strSoPhaiGiam) > 0)
                {
                    if (strMaSoThue1.Trim().Length == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, 19, HTKKFile.ColumnLettersToIndex("F") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_64")), 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sView, 19, HTKKFile.ColumnLettersToIndex("F") - 1);
                    }
                    if (strMaSoThue2.Trim().Length == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, 19, HTKKFile.ColumnLettersToIndex("O") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_64")), 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, 19, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround1(sView, 19, HTKKFile.ColumnLettersToIndex("F") - 1);
                    HTKKFile.RemoveValidate(sView, 19, HTKKFile.ColumnLettersToIndex("O") - 1, false);
                }
                // M_44 is read, and its mark at row 43 is cleared, before the rule runs, so each
                // run starts that cell clean and marks it again only if the rule still fails.
                string strHinhThuc = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "M_44"));
                string strNam = PeriodInfo.Nam;
                string strThangTu = PeriodInfo.TuThang;
                string[] arrThangTu = strThangTu.Split('/');
                HTKKFile.RemoveValidate(sView, 43, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                // This uses the same period test as AutoBindData_0: from 08/2018 on, any value
                // above zero in M_44 is flagged with E_69. For example, Nam 2019 with M_44 = 5 is
                // flagged, while Nam 2018 with TuThang 07/2018 is not tested.
                if (ConvertHelpers.ConvertToInt(strNam, 0) > 2018 ||
                    (ConvertHelpers.ConvertToInt(strNam, 0) == 2018 && ConvertHelpers.ConvertToInt(arrThangTu[0], 0) >= 8))
                {
                    if (ConvertHelpers.ConvertToInt(strHinhThuc, 0) > 0)
                    {                        
                        HTKKFile.SetNodeBackGroundPink(sView, 43, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_69")), 0);
                        level = 2;
                    }
                }

                // These column M rows must not all be empty or zero. Each entry serves as part of
                // a cell name such as M_43 and, minus one, as the row passed to the helpers.
                string rowValidate = "43~44~45~46~51~52~53~57~58~59~60~64~68~69";
                string[] rowV = rowValidate.Split('~');
                string sogiam = "0";
                bool coSoLieu = true;

                // Each flag is the message text that GetMessage returns for a column B cell. Only
                // the exact text "1" lets the matching row in the group below be cleared.
                string BM02u = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_39"));
                string BM02ub = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_40"));
                string BM02h = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_42"));
                string BM02i = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_43"));
                string BM02k = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_44"));
                string BM02l = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_45"));
                string BM02u2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_48"));
                string BM04b = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_66"));
                string BM05f = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_50"));
                string BM05h2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_52"));
                string BM05i = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("B_53"));
                // The loop stops at the first row whose value converts to more than zero, so
                // coSoLieu stays true only when every listed row is zero or less.
                if (rowV.Length > 0)
                {
                    for (int i = 0; i < rowV.Length; i++)
                    {
                        sogiam = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "M_" + rowV[i]));
                        if (ConvertHelpers.ConvertToDouble(sogiam) > 0)
                        {
                            coSoLieu = false;
                            break;
                        }
                    }
                }
                // When the whole group is empty, every listed M cell is marked with E_70.
                if (coSoLieu)
                {
                    for (int i = 0; i < rowV.Length; i++)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_70")), 0);
                    }
                    level = 2;
                }
                else
                {
                    // When at least one value is present, marks are removed row by row. M_43,
                    // M_46, M_51 to M_53, M_59, M_60, M_64, M_68 and M_69 are cleared only when
                    // their linked flag equals "1", and M_43 needs both BM02u and BM02ub. M_44,
                    // M_45, M_57 and M_58 are cleared in every case.
                    for (int i = 0; i < rowV.Length; i++)
                    {
                        if (rowV[i] == "43" && BM02u == "1" && BM02ub == "1")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        if (rowV[i] == "46" && BM02h == "1")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        if (rowV[i] == "51" && BM02i == "1")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        if (rowV[i] == "52" && BM02k == "1")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        if (rowV[i] == "53" && BM02l == "1")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        if (rowV[i] == "59" && BM02u2 == "1")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        if (rowV[i] == "60" && BM04b == "1")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        if (rowV[i] == "64" && BM05f == "1")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        if (rowV[i] == "68" && BM05h2 == "1")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        if (rowV[i] == "69" && BM05i == "1")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        if (rowV[i] == "44" || rowV[i] == "45" || rowV[i] == "57" || rowV[i] == "58")
                            HTKKFile.RemoveValidate(sView, ConvertHelpers.ConvertToInt(rowV[i], 0) - 1, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    }
                }
                // F_38 is cleared first. A value that fails CheckMaSoThue is then marked with
                // E_71, and an empty value is marked with E_73 only when HeaderInfo.maCQTNoiNop
                // equals "82500". An empty value with any other code passes.
                string strSoDonViSDLD = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, "F_38"));
                HTKKFile.RemoveValidate(sView, 37, HTKKFile.ColumnLettersToIndex("F") - 1, false);
                if (!string.IsNullOrEmpty(strSoDonViSDLD))
                {
                    if (!ValidateBase.CheckMaSoThue(strSoDonViSDLD))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, 37, HTKKFile.ColumnLettersToIndex("F") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_71")), 0);
                        level = 2;
                    }
                }
                else
                {
                    if(HeaderInfo.maCQTNoiNop == "82500")
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, 37, HTKKFile.ColumnLettersToIndex("F") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_73")), 0);
                        level = 2;
                    }
                }
              
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Validates sheet 1: first the cells at E_12 and E_14, then every row of table 0 and table
        /// 1, checking each row only when HaveToValidateRow says so. Each failure marks the cell
        /// pink with a message and sets level to 2. The level starts from levelWarning[1] and
        /// colours tab 1 at the end. Most cells that pass have their marks removed, so a rerun
        /// after edits clears the cells that were fixed. Exceptions are logged and swallowed.
        /// </summary>
        private void checkPL2_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // This follows the same convention as checkTKChinh, but uses key 1 and tab 1.
                levelWarning.TryGetValue(1, out level);
                SheetView sView = winFpSpread.Sheets[1];


                #region PL2_1_1N
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                // values is the sheet row of the table's first data row, so table row i sits at
                // values + i.
                int values = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;
                // Column positions come from the row template rather than from fixed letters;
                // ColIndex is one-based, hence the -1.
                int colSTT = rowInfo.Cells[0].CellTemplate.ColIndex - 1;
                int colTinCMT = rowInfo.Cells[1].CellTemplate.ColIndex - 1;
                int colMST = rowInfo.Cells[2].CellTemplate.ColIndex - 1;
                int colTinCMT1ThanhVien = rowInfo.Cells[3].CellTemplate.ColIndex - 1;
                int colMSTHoacSoDRALAVO1ThanhVien = rowInfo.Cells[4].CellTemplate.ColIndex - 1;
                int colTinCMT2ThanhVien = rowInfo.Cells[5].CellTemplate.ColIndex - 1;
                int colThgHuongSoCon = rowInfo.Cells[6].CellTemplate.ColIndex - 1;
                int colThgHetTGGT = rowInfo.Cells[7].CellTemplate.ColIndex - 1;
                int colSoTienSoCon = rowInfo.Cells[8].CellTemplate.ColIndex - 1;
                int colSoTienNTT = rowInfo.Cells[9].CellTemplate.ColIndex - 1;
                // Slots 0 to 9 line up with rowInfo.Cells[0..9], so HaveToValidateRow sees the
                // whole row at once.
                string[] value = new string[10];

                // strMSTNNop is checked here against E_12 and again against column 2 of each table
                // 0 row below.
                string strMSTNNop = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, cellId_ct3));
                string strMSTNNop1 = ConvertHelpers.ConvertToString(GeneralFunctions.GetObjectValue(sView, cellId_ct5));
                // The E_12 mark is removed first so the checks below start from a clean cell.
                HTKKFile.RemoveValidate(sView, CellId_ct5[1], CellId_ct5[0], false);
                // E_12 is tested in this order: a value equal to E_8 after trimming gives E_63;
                // otherwise a failed CheckMaSoThue gives E_19; otherwise a match in column F of
                // table 0 gives E_25. An empty value passes.
                if (!string.IsNullOrEmpty(strMSTNNop1))
                {
                    if (strMSTNNop1.Trim().Equals(strMSTNNop.Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct5[1], CellId_ct5[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_63")), 0);
                        level = 2;
                    }
                    else
                    {
                        if (!ValidateBase.CheckMaSoThue(strMSTNNop1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, CellId_ct5[1], CellId_ct5[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);
                            level = 2;
                        }
                        else
                        {
                            int colSearch = 0;
                            int rowSearch = 0;
                            // The search covers column F from the first data row to the last table
                            // row. Only rowSearch is consulted, and a value above -1 counts as a
                            // hit.
                            string strfind = winFpSpread.Search(1, strMSTNNop1, false, true, false, false, values, HTKKFile.ColumnLettersToIndex("F") - 1, values - 1 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("F") - 1, ref rowSearch, ref colSearch);
                            if (rowSearch > -1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, CellId_ct5[1], CellId_ct5[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), 0);
                                level = 2;
                            }
                        }
                    }
                }
                // A space anywhere in E_14 is rejected with E_22, and an empty value passes.
                string strmucO11 = (string)GeneralFunctions.GetObjectValue(sView, cellId_ct6);
                if (!string.IsNullOrEmpty(strmucO11) && strmucO11.Contains(" "))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct6[1], CellId_ct6[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")), 0);
                    level = 2;
                }
                else HTKKFile.RemoveValidate(sView, CellId_ct6[1], CellId_ct6[0], false);
                // These are the per-row checks for table 0. When HaveToValidateRow returns false,
                // the row's marks are cleared and none of the checks below run for it.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    value[0] = sView.Cells[values + i, colSTT].Text;
                    value[1] = sView.Cells[values + i, colTinCMT].Text;
                    value[2] = sView.Cells[values + i, colMST].Text;
                    value[3] = sView.Cells[values + i, colTinCMT1ThanhVien].Text;
                    value[4] = sView.Cells[values + i, colMSTHoacSoDRALAVO1ThanhVien].Text;
                    value[5] = sView.Cells[values + i, colTinCMT2ThanhVien].Text;
                    value[6] = sView.Cells[values + i, colThgHuongSoCon].Text;
                    value[7] = sView.Cells[values + i, colThgHetTGGT].Text;
                    value[8] = sView.Cells[values + i, colSoTienSoCon].Text;
                    value[9] = sView.Cells[values + i, colSoTienNTT].Text;
                    bool validate = GeneralFunctions.HaveToValidateRow(rowInfo, value);
                    if (!validate)
                    {
                        HTKKFile.RemoveValidate(sView, values + i, colSTT, false);
                        HTKKFile.RemoveValidate(sView, values + i, colTinCMT, false);
                        HTKKFile.RemoveValidate(sView, values + i, colTinCMT1ThanhVien, false);
                        HTKKFile.RemoveValidate(sView, values + i, colMST, false);
                        HTKKFile.RemoveValidate(sView, values + i, colMSTHoacSoDRALAVO1ThanhVien, false);
                        HTKKFile.RemoveValidate(sView, values + i, colTinCMT2ThanhVien, false);
                        HTKKFile.RemoveValidate(sView, values + i, colThgHuongSoCon, false);
                        HTKKFile.RemoveValidate(sView, values + i, colThgHetTGGT, false);                       
                    }
                    else
                    {
                        // Column 0 must be non-empty, otherwise E_15.
                        if (string.IsNullOrEmpty(value[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colSTT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(sView, values + i, colSTT, false);
                        // strMSTThanhVien holds the text of colTinCMT, which is checked below as a
                        // dd/MM/yyyy date.
                        string strMSTThanhVien = sView.Cells[values + i, colTinCMT].Text;
                        string strThgHuongSoCon = sView.Cells[values + i, colThgHuongSoCon].Text;
                        string strThgHetTGGT = sView.Cells[values + i, colThgHetTGGT].Text;
                        // Both dates start at DateTime.MinValue and keep that value when their
                        // text is empty or fails to parse, and the later comparisons depend on
                        // this.
                        DateTime datthangHuong = new DateTime(); ;
                        DateTime datthangHetTGGT = new DateTime(); ;
                        // flag becomes true only when the start month passes every test, so the
                        // end-month branch can clear the start cell without undoing a failure
                        // recorded on it.
                        bool flag = false;
                        if (string.IsNullOrEmpty(strThgHuongSoCon))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHuongSoCon, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")), 0);
                            level = 2;
                        }
                        else
                        {
                            // The null provider means the current culture is used. For example,
                            // with the period 01/2020 to 12/2020, 13/2020 fails to parse (E_36),
                            // 01/2021 lies after DenThang (E_34), and 06/2020 passes.
                            if (!DateTime.TryParseExact(strThgHuongSoCon, "MM/yyyy", null, System.Globalization.DateTimeStyles.None, out datthangHuong))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHuongSoCon, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                level = 2;
                            }
                            else if (datthangHuong > DateTime.ParseExact(PeriodInfo.DenThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture) || datthangHuong < DateTime.ParseExact(PeriodInfo.TuThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHuongSoCon, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")), 0);
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, values + i, colThgHuongSoCon, false);
                                flag = true;
                            }
                        }
                        // The end month is checked in order: empty gives E_26, unparsable gives
                        // E_36, earlier than the start gives E_30 on both cells, and later than
                        // DenThang gives E_33. If the start month failed to parse it is still
                        // MinValue, so the earlier-than-start test cannot fire.
                        if (string.IsNullOrEmpty(strThgHetTGGT))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHetTGGT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")), 0);
                            level = 2;
                        }
                        else
                        {
                            if (!DateTime.TryParseExact(strThgHetTGGT, "MM/yyyy", null, System.Globalization.DateTimeStyles.None, out datthangHetTGGT))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHetTGGT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                level = 2;
                            }
                            else if (datthangHetTGGT < datthangHuong)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHetTGGT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")), 0);
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHuongSoCon, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")), 0);
                                level = 2;
                            }
                            else if (datthangHetTGGT > DateTime.ParseExact(PeriodInfo.DenThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHetTGGT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33")), 0);
                                level = 2;
                            }
                            else
                            {
                                // The start cell is cleared again only when it passed, because an
                                // E_30 mark from an earlier run may also sit on it.
                                if (flag)
                                    HTKKFile.RemoveValidate(sView, values + i, colThgHuongSoCon, false);
                                HTKKFile.RemoveValidate(sView, values + i, colThgHetTGGT, false);
                            }
                        }
                        // The colTinCMT date is checked in order: empty gives E_16, unparsable
                        // gives E_36, after today gives E_24, and after the last day of the start
                        // month gives E_38. For example, start 03/2020 gives LastDate 31/03/2020,
                        // so 15/03/2020 passes and 01/04/2020 fails.
                        if (!string.IsNullOrEmpty(strMSTThanhVien))
                        {
                            DateTime dNgaySinh;
                            if (!DateTime.TryParseExact(strMSTThanhVien, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out dNgaySinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                level = 2;
                            }
                            else if (dNgaySinh > DateTime.Now)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                level = 2;
                            }
                            else
                            {
                                // DaysInMonth gives the end of the start month, so any day inside
                                // that month counts as not later.
                                DateTime LastDate = new DateTime(datthangHuong.Year, datthangHuong.Month, DateTime.DaysInMonth(datthangHuong.Year, datthangHuong.Month));
                                if (dNgaySinh > LastDate)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                    level = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sView, values + i, colTinCMT, false);
                            }
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")), 0);
                            level = 2;
                        }
                        // At least one of columns 2 and 4 must be filled. If both are empty, both
                        // get E_32; otherwise both are cleared, and their own checks below may
                        // mark them again.
                        if (string.IsNullOrEmpty(value[2]) && string.IsNullOrEmpty(value[4]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colMSTHoacSoDRALAVO1ThanhVien, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colMST, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")), 0);
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, values + i, colMST, false);
                            HTKKFile.RemoveValidate(sView, values + i, colMSTHoacSoDRALAVO1ThanhVien, false);
                        }
                        // Column 2 fails with E_19 when CheckMaSoThue rejects it, with E_63 when
                        // it equals E_8, and with E_31 when the value repeats elsewhere in column
                        // F of the table.
                        if (!string.IsNullOrEmpty(value[2]))
                        {
                            if (!ValidateBase.CheckMaSoThue(value[2]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colMST, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);
                                level = 2;
                            }
                            else
                            {
                                // The comparison does not trim, unlike the E_12 check, so
                                // surrounding spaces make two values differ.
                                if (value[2].Equals(strMSTNNop))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, values + i, colMST, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_63")), 0);
                                    level = 2;
                                }
                                else
                                {
                                    int colSearch = 0;
                                    int rowSearch = 0;
                                    // The duplicate test uses two searches: the first finds the
                                    // earliest row holding the value, and the second starts one
                                    // row below it. For example, if the value sits in sheet rows
                                    // 10 and 14, the first search stops at 10 and the second finds
                                    // 14, so both rows are flagged when each is checked. A value
                                    // held only once gives no second hit.
                                    string strfindO10 = winFpSpread.Search(1, value[2], false, true, false, false, values, HTKKFile.ColumnLettersToIndex("F") - 1, values - 1 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("F") - 1, ref rowSearch, ref colSearch);
                                    string strfindO29 = winFpSpread.Search(1, value[2], false, true, false, false, rowSearch + 1, HTKKFile.ColumnLettersToIndex("F") - 1, values - 1 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("F") - 1, ref rowSearch, ref colSearch);
                                    if (rowSearch > -1)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, values + i, colMST, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")), 0);
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sView, values + i, colMST, false);
                                    }
                                }
                            }
                        }
                        // Column 4 fails with E_22 if it contains a space. Otherwise the same
                        // two-search duplicate test runs over column M, and a repeat gives E_35.
                        if (!string.IsNullOrEmpty(value[4]))
                        {
                            if (value[4].Contains(" "))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colMSTHoacSoDRALAVO1ThanhVien, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")), 0);
                                level = 2;
                            }
                            else
                            {
                                int colSearch = 0;
                                int rowSearch = 0;
                                string strfindO10 = winFpSpread.Search(1, value[4], false, true, false, false, values, HTKKFile.ColumnLettersToIndex("M") - 1, values - 1 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("M") - 1, ref rowSearch, ref colSearch);
                                string strfindO29 = winFpSpread.Search(1, value[4], false, true, false, false, rowSearch + 1, HTKKFile.ColumnLettersToIndex("M") - 1, values - 1 + tableInfo.RowsValues.Count, HTKKFile.ColumnLettersToIndex("M") - 1, ref rowSearch, ref colSearch);
                                if (rowSearch > -1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, values + i, colMSTHoacSoDRALAVO1ThanhVien, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), 0);
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, values + i, colMSTHoacSoDRALAVO1ThanhVien, false);
                                }
                            }
                        }
                        // Column 5 is required, otherwise E_17.
                        if (string.IsNullOrEmpty(value[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT2ThanhVien, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, values + i, colTinCMT2ThanhVien, false);
                        }
                    }
                }
                #endregion

                #region PL2_1_CT
                // The second table has 18 template columns, which are read back into the same
                // variables, and value is reallocated to 18 slots to match rowInfo.Cells[0..17].
                sheetInfo = ToKhaiInfo.SheetInfos[1];
                tableInfo = sheetInfo.Tables[1];

                values = tableInfo.Location.DataLocationTemplateRowStart - 1;
                rowInfo = tableInfo.RowsInfo;
                colSTT = rowInfo.Cells[0].CellTemplate.ColIndex - 1;
                colTinCMT = rowInfo.Cells[1].CellTemplate.ColIndex - 1;
                colMST = rowInfo.Cells[2].CellTemplate.ColIndex - 1;
                colTinCMT1ThanhVien = rowInfo.Cells[3].CellTemplate.ColIndex - 1;
                colMSTHoacSoDRALAVO1ThanhVien = rowInfo.Cells[4].CellTemplate.ColIndex - 1;
                colTinCMT2ThanhVien = rowInfo.Cells[5].CellTemplate.ColIndex - 1;
                int colMSTThanhVien2 = rowInfo.Cells[6].CellTemplate.ColIndex - 1;
                int colNgaySinhNTT = rowInfo.Cells[7].CellTemplate.ColIndex - 1;
                int colSoCMTVoSV = rowInfo.Cells[8].CellTemplate.ColIndex - 1;
                int colSoHoChieu = rowInfo.Cells[9].CellTemplate.ColIndex - 1;
                colThgHuongSoCon = rowInfo.Cells[10].CellTemplate.ColIndex - 1;
                colThgHetTGGT = rowInfo.Cells[11].CellTemplate.ColIndex - 1;
                int colNoiCTNuoc = rowInfo.Cells[12].CellTemplate.ColIndex - 1;
                int colQuocGiaCap = rowInfo.Cells[13].CellTemplate.ColIndex - 1;
                int colQuocTichNTT = rowInfo.Cells[14].CellTemplate.ColIndex - 1;
                int colGiayKhaisinhNTT = rowInfo.Cells[15].CellTemplate.ColIndex - 1;
                colSoTienSoCon = rowInfo.Cells[16].CellTemplate.ColIndex - 1;
                colSoTienNTT = rowInfo.Cells[17].CellTemplate.ColIndex - 1;
                value = new string[18];


                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    value[0] = sView.Cells[values + i, colSTT].Text;
                    value[1] = sView.Cells[values + i, colTinCMT].Text;
                    value[2] = sView.Cells[values + i, colMST].Text;
                    value[3] = sView.Cells[values + i, colTinCMT1ThanhVien].Text;
                    value[4] = sView.Cells[values + i, colMSTHoacSoDRALAVO1ThanhVien].Text;
                    value[5] = sView.Cells[values + i, colTinCMT2ThanhVien].Text;
                    value[6] = sView.Cells[values + i, colMSTThanhVien2].Text;
                    value[7] = sView.Cells[values + i, colNgaySinhNTT].Text;
                    value[8] = sView.Cells[values + i, colSoCMTVoSV].Text;
                    value[9] = sView.Cells[values + i, colSoHoChieu].Text;
                    value[10] = sView.Cells[values + i, colThgHuongSoCon].Text;
                    value[11] = sView.Cells[values + i, colThgHetTGGT].Text;
                    value[12] = sView.Cells[values + i, colNoiCTNuoc].Text;
                    value[13] = sView.Cells[values + i, colQuocGiaCap].Text;
                    value[14] = sView.Cells[values + i, colQuocTichNTT].Text;
                    value[15] = sView.Cells[values + i, colGiayKhaisinhNTT].Text;
                    value[16] = sView.Cells[values + i, colSoTienSoCon].Text;
                    value[17] = sView.Cells[values + i, colSoTienNTT].Text;
                    // Rows that need no check lose their marks on ten columns. The remaining rows
                    // follow the table 0 pattern, with the differences noted below.
                    bool validate = GeneralFunctions.HaveToValidateRow(rowInfo, value);
                    if (!validate)  
                    {
                        HTKKFile.RemoveValidate(sView, values + i, colSTT, false);
                        HTKKFile.RemoveValidate(sView, values + i, colTinCMT, false);
                        HTKKFile.RemoveValidate(sView, values + i, colMSTHoacSoDRALAVO1ThanhVien, false);
                        HTKKFile.RemoveValidate(sView, values + i, colTinCMT2ThanhVien, false);
                        HTKKFile.RemoveValidate(sView, values + i, colMSTThanhVien2, false);
                        HTKKFile.RemoveValidate(sView, values + i, colNgaySinhNTT, false);
                        HTKKFile.RemoveValidate(sView, values + i, colSoCMTVoSV, false);
                        HTKKFile.RemoveValidate(sView, values + i, colSoHoChieu, false);
                        HTKKFile.RemoveValidate(sView, values + i, colThgHuongSoCon, false);
                        HTKKFile.RemoveValidate(sView, values + i, colThgHetTGGT, false);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(value[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colSTT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(sView, values + i, colSTT, false);
                        string strMSTThanhVien = sView.Cells[values + i, colTinCMT].Text;
                        string strThgHuongSoCon = sView.Cells[values + i, colThgHuongSoCon].Text;
                        string strThgHetTGGT = sView.Cells[values + i, colThgHetTGGT].Text;
                        DateTime datthangHuong = new DateTime(); ;
                        DateTime datthangHetTGGT = new DateTime(); ;
                        bool flag = false;
                        // An empty start month here gives E_23 rather than the E_26 that table 0
                        // uses.
                        if (string.IsNullOrEmpty(strThgHuongSoCon))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHuongSoCon, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                            level = 2;
                        }
                        else
                        {
                            if (!DateTime.TryParseExact(strThgHuongSoCon, "MM/yyyy", null, System.Globalization.DateTimeStyles.None, out datthangHuong))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHuongSoCon, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                level = 2;
                            }
                            else if (datthangHuong > DateTime.ParseExact(PeriodInfo.DenThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture) || datthangHuong < DateTime.ParseExact(PeriodInfo.TuThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHuongSoCon, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")), 0);
                                level = 2;
                            }
                            else
                            {                                
                                HTKKFile.RemoveValidate(sView, values + i, colThgHuongSoCon, false);
                            }
                        }
                        if (string.IsNullOrEmpty(strThgHetTGGT))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHetTGGT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")), 0);
                            level = 2;
                        }
                        else
                        {
                            if (!DateTime.TryParseExact(strThgHetTGGT, "MM/yyyy", null, System.Globalization.DateTimeStyles.None, out datthangHetTGGT))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHetTGGT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                level = 2;
                            }
                            else if (datthangHetTGGT < datthangHuong)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHetTGGT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")), 0);
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHuongSoCon, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")), 0);
                                level = 2;
                            }
                            else if (datthangHetTGGT > DateTime.ParseExact(PeriodInfo.DenThang, "MM/yyyy", System.Globalization.CultureInfo.CurrentCulture))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colThgHetTGGT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33")), 0);
                                level = 2;
                            }
                            else
                            {
                                if (flag)
                                    HTKKFile.RemoveValidate(sView, values + i, colThgHuongSoCon, false);
                                HTKKFile.RemoveValidate(sView, values + i, colThgHetTGGT, false);
                            }
                        }
                        // Unlike in table 0, the birth date is compared with the start month month
                        // by month: both dates are formatted as MM/yyyy and parsed back, which
                        // drops the day. The test is skipped while the start month is still
                        // MinValue. For example, with start 03/2020, a birth date of 20/03/2020
                        // passes and 01/04/2020 gives E_38.
                        if (!string.IsNullOrEmpty(strMSTThanhVien))
                        {
                            DateTime dNgaySinh;
                            if (!DateTime.TryParseExact(strMSTThanhVien, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out dNgaySinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                level = 2;
                            }
                            else if (dNgaySinh > DateTime.Now)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                level = 2;
                            }
                            else if (DateTime.ParseExact(dNgaySinh.ToString("MM/yyyy"), "MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) > DateTime.ParseExact(datthangHuong.ToString("MM/yyyy"), "MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) && datthangHuong != DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, values + i, colTinCMT, false);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")), 0);
                            level = 2;
                        }
                        // Column 9 is required here, otherwise E_17.
                        if (string.IsNullOrEmpty(value[9]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, values + i, colSoHoChieu, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, values + i, colSoHoChieu, false);
                        }

                        // Columns 5, 6 and 7 are cleared first in every case, so marks from a row
                        // that earlier had "01" in column 12 disappear once that value changes.
                        // The block below marks them again only while column 12 reads "01".
                        HTKKFile.RemoveValidate(sView, values + i, colTinCMT2ThanhVien, false);
                        HTKKFile.RemoveValidate(sView, values + i, colMSTThanhVien2, false);
                        HTKKFile.RemoveValidate(sView, values + i, colNgaySinhNTT, false);

                        // When column 12 reads "01", columns 5, 6 and 7 are each required (E_23).
                        // When filled, column 5 is rejected with E_36 if column 13 is "999",
                        // column 6 if column 14 is "99999", and column 7 if column 15 is
                        // "9999999".
                        if (value[12].Equals("01"))
                        {

                            if (string.IsNullOrEmpty(value[5]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT2ThanhVien, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                level = 2;
                            }
                            else
                            {                                
                                if (value[13].Equals("999"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, values + i, colTinCMT2ThanhVien, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                    level = 2;
                                }
                            }
                            if (string.IsNullOrEmpty(value[6]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colMSTThanhVien2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                level = 2;
                            }
                            else
                            {                                
                                if (value[14].Equals("99999"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, values + i, colMSTThanhVien2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                    level = 2;
                                }
                            }
                            if (string.IsNullOrEmpty(value[7]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, values + i, colNgaySinhNTT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                level = 2;
                            }
                            else
                            {
                                if (value[15].Equals("9999999"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, values + i, colNgaySinhNTT, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")), 0);
                                    level = 2;
                                }
                            }
                        }

                    }
                }

                // Tab 1 is coloured pink, yellow or white from the level collected over the two
                // single cells and both tables.
                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an XML import, recomputes Y and Z for every row of both sheet 1 tables, using the
        /// same month count and rates as CellChange_1. Table 0 reads its months from Q and S, and
        /// table 1 reads them from T and U. Dates come from HTKKFormater.ConvertToDateTime, and its
        /// out flags decide whether a row is written, so rows that fail to parse keep their old Y
        /// and Z. The shared mucGiamTruNPT is rewritten for each row.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // This is the sheet row of table 0's first data row, as in checkPL2_1.
                int values = tableInfo.Location.DataLocationTemplateRowStart - 1;
                bool startMonthParsed = false;
                bool endMonthParsed = false;
                DateTime datthangHuong;
                DateTime datthangHetTGGT;
                
                int colThangSoCon = HTKKFile.ColumnLettersToIndex("Y") - 1;
                int colSoTienSoCon = HTKKFile.ColumnLettersToIndex("Z") - 1;
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // For table 0, Q holds the start month and S the end month, as in the first
                    // block of CellChange_1.
                    int colthangHuongSoCon = HTKKFile.ColumnLettersToIndex("Q") - 1;
                    int colthangHetTGGT = HTKKFile.ColumnLettersToIndex("S") - 1;
                    // "01/" is prefixed so the month/year text reads as a first-of-month date.
                    datthangHuong = HTKKFormater.ConvertToDateTime("01/" + sView.Cells[i + values, colthangHuongSoCon].Text, out startMonthParsed);
                    datthangHetTGGT = HTKKFormater.ConvertToDateTime("01/" + sView.Cells[i + values, colthangHetTGGT].Text, out endMonthParsed);
                    if (startMonthParsed && endMonthParsed)
                    {
                        // For example, Q 01/2020 and S 06/2020 give 0 × 12 + 5 + 1 = 6 months.
                        int sothang = ((datthangHetTGGT.Year - datthangHuong.Year) * 12) + (datthangHetTGGT.Month - datthangHuong.Month) + 1;
                        double tongSoTienSoCon = 0;
                        // The rate for each row depends only on its start year. Continuing the
                        // example, 2020 gives 4400000, so the amount is 6 × 4400000 = 26400000.
                        if (datthangHuong.Year > 2019)
                        {
                            mucGiamTruNPT = 4400000;
                        }
                        else
                        {
                            mucGiamTruNPT = 3600000;
                        }
                        // This reads the year saved by AutoBindData_0. Until that method
                        // has run, the field is the empty string, so the 2019 split branch is
                        // never taken.
                        string strNam = this.strNam;
                        // This is the split case, as in CellChange_1. For example, with year
                        // "2019", Q 11/2018 and S 02/2020 give 24 - 9 + 1 = 16 months. The start
                        // is not in 2019, so ThangTu2019 stays 0 and all 16 months take 4400000,
                        // for a total of 70400000.
                        if (strNam.Equals("2019") && datthangHetTGGT.Year > datthangHuong.Year)
                        {
                            int ThangTu2019 = 0;
                            if (datthangHuong.Year == 2019)
                            {
                                ThangTu2019 = 12 - datthangHuong.Month + 1;
                            }
                            int so9 = sothang - ThangTu2019;
                            tongSoTienSoCon = ThangTu2019 * 3600000 + so9 * 4400000;
                        }
                        else
                        {

                            tongSoTienSoCon = sothang * mucGiamTruNPT;
                        }
                        // These are written only inside the parsed branch, so a row with a missing
                        // month keeps its earlier values.
                        sView.Cells[i + values, colThangSoCon].Value = sothang;
                       
                        sView.Cells[i + values, colSoTienSoCon].Value = tongSoTienSoCon;
                    }
                }

                
                // The second table uses the same output columns Y and Z and takes its months from
                // T and U.
                HTKKCMCTableInfo tableInfo1 = sheetInfo.Tables[1];
                int values1 = tableInfo1.Location.DataLocationTemplateRowStart - 1;
                startMonthParsed = false;
                endMonthParsed = false;
                for (int i = 0; i < tableInfo1.RowsValues.Count; i++)
                {
                    int colthangHuongSoCon = HTKKFile.ColumnLettersToIndex("T") - 1;
                    int colthangHetTGGT = HTKKFile.ColumnLettersToIndex("U") - 1;
                    datthangHuong = HTKKFormater.ConvertToDateTime("01/" + sView.Cells[i + values1, colthangHuongSoCon].Text, out startMonthParsed);
                    datthangHetTGGT = HTKKFormater.ConvertToDateTime("01/" + sView.Cells[i + values1, colthangHetTGGT].Text, out endMonthParsed);
                    if (startMonthParsed && endMonthParsed)
                    {
                        // For example, T 03/2019 and U 12/2019 give 0 × 12 + 9 + 1 = 10 months.
                        // Both months are in 2019, so the single rate 3600000 applies and the
                        // total is 36000000.
                        int sothang = ((datthangHetTGGT.Year - datthangHuong.Year) * 12) + (datthangHetTGGT.Month - datthangHuong.Month) + 1;
                        double tongSoTienSoCon = 0;
                        if (datthangHuong.Year > 2019)
                        {
                            mucGiamTruNPT = 4400000;
                        }
                        else
                        {
                            mucGiamTruNPT = 3600000;
                        }
                        string strNam = this.strNam;
                        if (strNam.Equals("2019") && datthangHetTGGT.Year > datthangHuong.Year)
                        {
                            int ThangTu2019 = 0;
                            if (datthangHuong.Year == 2019)
                            {
                                ThangTu2019 = 12 - datthangHuong.Month + 1;
                            }
                            int so9 = sothang - ThangTu2019;
                            tongSoTienSoCon = ThangTu2019 * 3600000 + so9 * 4400000;
                        }
                        else
                        {

                            tongSoTienSoCon = sothang * mucGiamTruNPT;
                        }
                        sView.Cells[i + values1, colThangSoCon].Value = sothang;

                        sView.Cells[i + values1, colSoTienSoCon].Value = tongSoTienSoCon;
                    }
                }



            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                // As in CellChange_1, the failure is logged and then raised again to the
                // caller.
                throw ex;
            }
        }

        #endregion 
        #endregion
    }
    #endregion
}
