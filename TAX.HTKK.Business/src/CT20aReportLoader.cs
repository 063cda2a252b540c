// TTS01-NCKT/283 | TT283_TKHK_TTSNC_01
namespace TAX.HTKK.Business
{
    #region NameSpaces

    using System;
    using System.Collections.Generic;
    using FarPoint.Win.Spread;
    using System.Reflection;
    using System.Windows.Forms;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;
    using System.Xml.Linq;

    #endregion
    public partial class CT20aReportLoader
    {
        #region Fields
        private DateTime dateNamDau;
        private DateTime dateNamCuoi;
        private static Predicate<HTKKCMCCellInfo> CellFilterOne;
        private static Predicate<HTKKCMCCellInfo> CellFilterTwo;
        private static Predicate<HTKKCMCCellInfo> CellFilterThree;
        #endregion

        /// <summary>
        /// Applies the appendix totals and period rules to the declaration sheet.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Any exception in the steps below is logged under this method's name, and the
            // remaining steps are skipped, so a failure part-way can leave the sheet half updated.
            try
            {
                // Handle Load Sheet
                var sheetToKhai01 = winFpSpread.Sheets[0];
                // Sheet 0 is the declaration and sheet 1 the appendix. SheetInfos[1] holds the
                // appendix metadata whose first table is summed below.
                var sheetToKhai01Phuluc = winFpSpread.Sheets[1];
                var sheetInfo = ToKhaiInfo.SheetInfos[1];
                int row47 = 47;
                int row49 = 49;
                int row90Ext = 90;
                // ColumnLettersToIndex returns a one-based column number, which is why every Cells
                // access below subtracts 1 from it.
                int colP = HTKKFile.ColumnLettersToIndex("P");

                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colG = HTKKFile.ColumnLettersToIndex("G");
                int colH = HTKKFile.ColumnLettersToIndex("H");
                int colI = HTKKFile.ColumnLettersToIndex("I");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colK = HTKKFile.ColumnLettersToIndex("K");
                int colN = HTKKFile.ColumnLettersToIndex("N");
                int colP2 = HTKKFile.ColumnLettersToIndex("P");
                int colS = HTKKFile.ColumnLettersToIndex("S");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                int colX = HTKKFile.ColumnLettersToIndex("X");
                int colY = HTKKFile.ColumnLettersToIndex("Y");
                int colZ = HTKKFile.ColumnLettersToIndex("Z");
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                int colAB = HTKKFile.ColumnLettersToIndex("AB");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                int colAE = HTKKFile.ColumnLettersToIndex("AE");
                int colAF = HTKKFile.ColumnLettersToIndex("AF");
                int colAG = HTKKFile.ColumnLettersToIndex("AG");
                int colAI = HTKKFile.ColumnLettersToIndex("AI");
                int colAJ = HTKKFile.ColumnLettersToIndex("AJ");
                // Cells takes zero-based indices, so row 53 here is sheet row U54. Its current
                // text decides later whether the appendix total overwrites it.
                var txtMucua = sheetToKhai01.Cells[53, HTKKFile.ColumnLettersToIndex("U") - 1].Text;
                // Stores the formulas of declaration cells U54 through U62 in the shared
                // dicFormulaTK, keyed "U_" plus the template row. The template row is one-based,
                // hence rowIndex - 1 on the cell access.
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int rowIndex = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    if (rowIndex >= 54 && rowIndex <= 62)
                    {
                        string txtFormula = sheetToKhai01.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula;
                        HTKKFile.AddOrUpdateDicStr(dicFormulaTK, "U_" + rowIndex.ToString(), txtFormula);
                    }
                }
                // The E_49 formula is kept with a "###" placeholder. Refresh_1 and
                // CellEditchange_1 replace it with the appendix sheet name before assigning it.
                // Once assigned, it shows an empty string when L90 is "1" and otherwise the
                // trimmed AJ22 of the appendix.
                int colE = HTKKFile.ColumnLettersToIndex("E");
                //Lay cong thức bên phụ lục 01/TS
                HTKKFile.AddOrUpdateDicStr(dicFormulaTK, "E_49", "IF(L90=\"1\",\"\",TRIM('" +
                            "###" + @"'!AJ22))" + "");

                // Row index 48 is sheet row 49, so this clears E49. It is restored only by
                // Refresh_1 or by an edit in column AI.
                sheetToKhai01.Cells[48, colE - 1].Formula = "";
                // For a yearly period, P90 and R90 are blanked in both text and formula, and sheet
                // rows 47 and 49 are hidden.
                if (PeriodInfo.KieuKy == "Y")
                {
                    sheetToKhai01.Cells[row90Ext - 1, colP - 1].Text = "";
                    sheetToKhai01.Cells[row90Ext - 1, colP - 1].Formula = "";
                    sheetToKhai01.Cells[row90Ext - 1, colR - 1].Text = "";
                    sheetToKhai01.Cells[row90Ext - 1, colR - 1].Formula = "";
                    Row r47 = sheetToKhai01.Rows[row47 - 1];
                    r47.Visible = false;
                    Row r49 = sheetToKhai01.Rows[row49 - 1];
                    r49.Visible = false;
                }
                // The appendix total is written only when appendix metadata exists and U54 reads
                // as zero. A non-zero U54 already on the sheet is left as it is.
                if (sheetInfo != null && ConvertHelpers.ConvertToDouble1(txtMucua) == 0)
                {
                    string sheetName = sheetToKhai01Phuluc.SheetName;
                    object B47 = sheetToKhai01.Cells[row47 - 1, HTKKFile.ColumnLettersToIndex("B") - 1].Value;
                    double sum3 = 0;
                    double sum5 = 0;
                    // An unset B47 counts as unchecked.
                    // A checked B47 or a yearly period sums every appendix row. Otherwise
                    // only contracts dated inside the period are summed.
                    if (ConvertHelpers.ConvertToBool(B47) || PeriodInfo.KieuKy == "Y")
                    {
                        // Walks as many sheet rows as table 0 has row values, starting at the
                        // table's one-based template data row. It reads columns AC and AE straight
                        // from the appendix sheet, not from the stored row values.
                        var table = sheetInfo.Tables[0];
                        var table_location = table.Location;
                        int rowStart = table_location.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> rows = table.RowsValues;
                        Dictionary<string, string> info = new Dictionary<string, string>();
                        for (int i_row = 0; i_row < rows.Count; i_row++)
                        {
                            string str3 = sheetToKhai01Phuluc.Cells[rowStart + i_row - 1, colAC - 1].Text;
                            string str5 = sheetToKhai01Phuluc.Cells[rowStart + i_row - 1, colAE - 1].Text;
                            sum3 += ConvertHelpers.ConvertToDouble1(str3);
                            sum5 += ConvertHelpers.ConvertToDouble1(str5);
                        }
                    }
                    else
                    {
                        var table = sheetInfo.Tables[0];
                        var table_location = table.Location;
                        int rowStart = table_location.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> rows = table.RowsValues;
                        Dictionary<string, string> info = new Dictionary<string, string>();
                        for (int i_row = 0; i_row < rows.Count; i_row++)
                        {
                            string str3 = sheetToKhai01Phuluc.Cells[rowStart + i_row - 1, colAC - 1].Text;
                            string str5 = sheetToKhai01Phuluc.Cells[rowStart + i_row - 1, colAE - 1].Text;
                            string str11 = sheetToKhai01Phuluc.Cells[rowStart + i_row - 1, colY - 1].Text;
                            string str12 = sheetToKhai01Phuluc.Cells[rowStart + i_row - 1, colZ - 1].Text;
                            // Columns Y and Z and the period bounds are parsed as dd/MM/yyyy. A
                            // row counts only if both of its dates fall within the period,
                            // inclusive at both ends. A contract that starts inside the period but
                            // ends one day after its last day is skipped.
                            DateTime dtd1 = ConvertHelpers.ConvertToDateTime(str11, "dd/MM/yyyy");
                            DateTime dtd2 = ConvertHelpers.ConvertToDateTime(str12, "dd/MM/yyyy");
                            DateTime dtToKhai1 = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                            DateTime dtToKhai2 = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
                            if ((dtd1 - dtToKhai1).TotalDays >= 0 && (dtd2 - dtToKhai1).TotalDays >= 0 && (dtd1 - dtToKhai2).TotalDays <= 0 && (dtd2 - dtToKhai2).TotalDays <= 0)
                            {
                                sum3 += ConvertHelpers.ConvertToDouble1(str3);
                                sum5 += ConvertHelpers.ConvertToDouble1(str5);
                            }
                        }
                    }
                    // Only the AC total goes into U54; the AE total is not written. Math.Round
                    // with no mode rounds halves to even, so a total of 2.5 is stored as 2 and 3.5
                    // as 4.
                    sheetToKhai01.Cells[53, HTKKFile.ColumnLettersToIndex("U") - 1].Value = Math.Round(sum3, 0);
                }


                var ky = PeriodInfo.Nam;
                var sToKhaiDate = PeriodInfo.TuNgay;
                DateTime toKhaiDate = ConvertHelpers.ConvertToDateTime(sToKhaiDate, "dd/MM/yyyy");
                DateTime refDate = new DateTime(2018, 8, 1);
                string typeTime = PeriodInfo.KieuKy;
                // ArrayCellId returns a pair where element 1 is used as the zero-based row and
                // element 0 as the column. The _54U and _55U names point at cells U_58 and U_59.
                var _54U1 = GeneralFunctions.ArrayCellId("U_58")[0];
                var _54U2 = GeneralFunctions.ArrayCellId("U_58")[1];
                var _55U1 = GeneralFunctions.ArrayCellId("U_59")[0];
                var _55U2 = GeneralFunctions.ArrayCellId("U_59")[1];
                // For a yearly period, U58 and U59 are forced to "0" and locked only when the year
                // is after the reference year.
                if (typeTime.Equals("Y"))
                {
                    if (ConvertHelpers.ConvertToInt(ky, 0) > 2018)
                    {
                        sheetToKhai01.Cells[_54U2, _54U1].Value = "0";
                        sheetToKhai01.Cells[_54U2, _54U1].Locked = true;
                        sheetToKhai01.Cells[_55U2, _55U1].Value = "0";
                        sheetToKhai01.Cells[_55U2, _55U1].Locked = true;
                    }
                }
                else
                {
                    // For other period types, a year after the reference year qualifies. So does
                    // the reference year itself, but only when the period start is on or after the
                    // fixed reference date built above.
                    if (ConvertHelpers.ConvertToInt(ky, 0) > 2018 || (ConvertHelpers.ConvertToInt(ky, 0) == 2018 && toKhaiDate >= refDate))
                    {
                        sheetToKhai01.Cells[_54U2, _54U1].Value = "0";
                        sheetToKhai01.Cells[_54U2, _54U1].Locked = true;
                        sheetToKhai01.Cells[_55U2, _55U1].Value = "0";
                        sheetToKhai01.Cells[_55U2, _55U1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller is not told that the binding stopped early.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Collects the appendix totals and finishes a VB6 data import.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param> 
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // As in AutoBindData_0, an exception stops the remaining tables and the VB6 check, and
            // is only logged.
            try
            {
                // Despite its name, this variable holds sheet 1, the appendix, and every cell read
                // below comes from it.
                var sheetToKhai01 = winFpSpread.Sheets[1];
                var sheetInfo = ToKhaiInfo.SheetInfos[1];
                List<HTKKCMCCellInfo> cells = sheetInfo.StaticCells;
                int colB = HTKKFile.ColumnLettersToIndex("B");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colY = HTKKFile.ColumnLettersToIndex("Y");
                int colZ = HTKKFile.ColumnLettersToIndex("Z");
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                // Every table of the appendix is scanned, not just the first one as in
                // AutoBindData_0.
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    var table = sheetInfo.Tables[i];
                    var table_location = table.Location;
                    int rowStart = table_location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rows = table.RowsValues;
                    // On a first load with no data file read, the first data row of each table
                    // gets "0.0" in column B. CellEditchange_1 treats that value as an unchecked
                    // entry.
                    if (!sheetInfo.IsReadDataFile && isFirtLoad)
                    {
                        sheetToKhai01.Cells[rowStart - 1, colB - 1].Text = "0.0";
                    }
                    for (int i_row = 0; i_row < table.RowsValues.Count; i_row++)
                    {
                        // The key is Y and Z with every slash removed and then joined, so Y "A/B"
                        // and Z "C/D" give "ABCD". Rows whose Y and Z match after slash removal
                        // share a key.
                        string str11 = sheetToKhai01.Cells[rowStart + i_row - 1, colY - 1].Text.Replace("/", "");
                        string str12 = sheetToKhai01.Cells[rowStart + i_row - 1, colZ - 1].Text.Replace("/", "");
                        string str = sheetToKhai01.Cells[rowStart + i_row - 1, colAA - 1].Text;
                        string str2 = sheetToKhai01.Cells[rowStart + i_row - 1, colE - 1].Text;
                        // Rows with an empty AA cell add nothing to either dictionary.
                        if (HTKKFormater.isNullString(str))
                            continue;
                        string str13 = str11 + str12;
                        // GetValueCustom is given one-based row and column numbers, unlike the
                        // zero-based Cells accesses around it.
                        string str4 = GeneralFunctions.GetValueCustom(sheetToKhai01, rowStart + i_row, colAC, "NumberCellType");
                        // Array order is E, AA, AC, then a constant 1. The same array goes to both
                        // dictionaries under the same key.
                        double[] dbl = new double[] { ConvertHelpers.ConvertToDouble(str2), ConvertHelpers.ConvertToDouble(str), ConvertHelpers.ConvertToDouble(str4), 1};
                        AddOrUpdateDicArr(dicTongCT20a, str13, dbl);
                        AddOrUpdateDicArr(dicTongCT20, str13, dbl);
                    }
                }
                // A single static cell whose value is exactly "VB6" marks the data as a VB6
                // import. The loop stops at the first match.
                foreach (var item in cells)
                {
                    if (item.Value == "VB6")
                    {
                        isDataVB6 = true;
                        break;
                    }
                }
                // isDataVB6 is a class field and is never reset here, so once it is true every
                // later call also runs FinishImportXML.
                if (isDataVB6)
                    FinishImportXML(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cell edit on the declaration sheet.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The declaration sheet has no edit logic here; only the logging wrapper exists.
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Clears or restores the declaration formulas.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Despite its name, colB holds the index of column E, so row 48 below is cell E49.
                int colB = HTKKFile.ColumnLettersToIndex("E");
                int row49 = 49;
                string valueF53 = "";
                int row54 = 54;
                int row55 = 55;
                int row56 = 56;
                int row57 = 57;
                int row58 = 58;
                int row59 = 59;
                int row60 = 60;
                int row61 = 61;
                int row62 = 62;
                int row73 = 73;
                int row75 = 75;

                int[] array;
                // Action 2 empties E49 and sets U54, U55, U56, U57, U59 and U62 to 0 with no
                // formula. U58, U60 and U61 are not touched.
                if (actionType == 2)
                {
                    winFpSpread.Sheets[0].Cells[48, colB - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[48, colB - 1].Text = "";
                    array = GeneralFunctions.ArrayCellId("U_54");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Value = 0;
                    array = GeneralFunctions.ArrayCellId("U_55");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Value = 0;
                    array = GeneralFunctions.ArrayCellId("U_56");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Value = 0;
                    array = GeneralFunctions.ArrayCellId("U_57");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Value = 0;
                    array = GeneralFunctions.ArrayCellId("U_59");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Value = 0;
                    array = GeneralFunctions.ArrayCellId("U_62");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = "";
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Value = 0;
                }
                else if (actionType == 1)
                {
                    array = GeneralFunctions.ArrayCellId("B_45");
                    // E49 gets its formula back only when B45 reads as checked. The formula comes
                    // from dicFormulaTK, which AutoBindData_0 fills, so that method must run
                    // first. Without it, the lookup leaves valueF53 null, Replace throws, and the
                    // catch logs it before the U formulas below are set.
                    if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[array[1], array[0]].Value))
                    {
                        dicFormulaTK.TryGetValue("E_49", out valueF53);
                        winFpSpread.Sheets[0].Cells[48, colB - 1].Formula = valueF53.Replace("###", winFpSpread.Sheets[1].SheetName);
                    }
                    //54
                    array = GeneralFunctions.ArrayCellId("U_54");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = "ROUND(AE54,0)";
                    //55
                    array = GeneralFunctions.ArrayCellId("U_55");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = "ROUND(AE55,0)";
                    //56-57
                    string str56 = "ROUND(U" + row55.ToString() + "*0.05,0)";
                    array = GeneralFunctions.ArrayCellId("U_56");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = str56;
                    array = GeneralFunctions.ArrayCellId("U_57");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = str56;
                    //59
                    string str59 = "IF(U" + row55.ToString() + "<>0,ROUND(U" +
                        row57.ToString() + "*(U" + row58.ToString() + "/U" + row55.ToString() + ")*0.5,0),0)";
                    array = GeneralFunctions.ArrayCellId("U_59");
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = str59;
                    //62
                    array = GeneralFunctions.ArrayCellId("U_62");
                    // U62 is U57 - U59 + U61, floored at zero. From the numbers above with U61 =
                    // 0, it is 40,000; a negative result shows 0.
                    winFpSpread.Sheets[0].Cells[array[1], array[0]].Formula = "IF(U" + row57.ToString() + "-U" + row59.ToString() + "+U" + row61.ToString() + ">0,U" + row57.ToString() + "-U" + row59.ToString() + "+U" + row61.ToString() + ",0)";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cell edit on the appendix sheet.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Each column branch below checks iCol independently against one-based column numbers.
            // Cell accesses use iCol - 1, so iCol is one-based too.
            try
            {
                var sheetInfo = winFpSpread.Sheets[1];
                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colH = HTKKFile.ColumnLettersToIndex("H");
                int colI = HTKKFile.ColumnLettersToIndex("I");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colK = HTKKFile.ColumnLettersToIndex("K");
                int colN = HTKKFile.ColumnLettersToIndex("N");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colS = HTKKFile.ColumnLettersToIndex("S");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                int colX = HTKKFile.ColumnLettersToIndex("X");
                int colY = HTKKFile.ColumnLettersToIndex("Y");
                int colZ = HTKKFile.ColumnLettersToIndex("Z");
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                int colAB = HTKKFile.ColumnLettersToIndex("AB");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                int colAE = HTKKFile.ColumnLettersToIndex("AE");
                int colAF = HTKKFile.ColumnLettersToIndex("AF");
                int colAG = HTKKFile.ColumnLettersToIndex("AG");
                int colAI = HTKKFile.ColumnLettersToIndex("AI");
                int colAJ = HTKKFile.ColumnLettersToIndex("AJ");
                // An edit in F looks up the trimmed text in dicDMHopDong. On a two-element match,
                // element 0 goes into column E; colF - 2 is the zero-based index of E. An
                // unmatched text leaves E as it was.
                if (iCol == colF)
                {
                    string[] arrMapSoHopDong = null;
                    dicDMHopDong.TryGetValue(sheetInfo.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrMapSoHopDong);
                    if (arrMapSoHopDong != null && arrMapSoHopDong.Length == 2)
                    {
                        sheetInfo.Cells[(int)iRow - 1, colF - 2].Text = arrMapSoHopDong[0];
                    }
                    string[] arrHopDong = null;
                    // The AJ identifier is rebuilt whenever the AI lookup gives a first element of
                    // "01". It joins the tax office code, the tax number with "000" appended, Y
                    // without slashes, and E, using underscores. For example, "X", "123", "5/6"
                    // and "7" give "X_123000_56_7". Any other outcome blanks AJ.
                    dicDMTTHopDong.TryGetValue(sheetInfo.Cells[(int)iRow - 1, colAI - 1].Text.Trim(), out arrHopDong);
                    if (arrHopDong != null && arrHopDong[0] == "01")
                    {
                        string soHD = sheetInfo.Cells[(int)iRow - 1, colY - 1].Text.Replace("/", "");
                        string str5Hd = sheetInfo.Cells[(int)iRow - 1, colF - 2].Text;
                        sheetInfo.Cells[(int)iRow - 1, colAJ - 1].Text = TTinChung.maCQTNoiNop + "_" + TTinChung.mst + "000_" + soHD + "_" + str5Hd;

                    }
                    else
                        sheetInfo.Cells[(int)iRow - 1, colAJ - 1].Text = "";
                    // After the mapping, CellChange_1 runs with the same row and column, cast to
                    // int.
                    CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, (int)iRow, (int)iCol);
                }
                //
                if (iCol == colP)
                {
                    // This uses the dictionary indexer, not TryGetValue. Text that is not a key
                    // throws KeyNotFoundException, which the catch logs, and the rest of the
                    // handler is skipped. On a two-element match, element 0 goes into column O.
                    string[] arrMapMucDich = dicDMMucDich[sheetInfo.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (arrMapMucDich.Length == 2)
                    {
                        sheetInfo.Cells[(int)iRow - 1, colP - 2].Text = arrMapMucDich[0];
                    }
                }
                //

                if (iCol == colAI)
                {
                    // Column AH receives the code part of the mapping. Unknown or empty text clears
                    // it, and AJ below.
                    string[] arrMapLoaiHD = null;
                    dicDMTTHopDong.TryGetValue(sheetInfo.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arrMapLoaiHD);
                    // A mapping that is not null but does not have exactly two elements leaves AH
                    // unchanged.
                    if (arrMapLoaiHD != null && arrMapLoaiHD.Length == 2)
                    {
                        sheetInfo.Cells[(int)iRow - 1, colAI - 2].Text = arrMapLoaiHD[0];
                    }
                    else if (arrMapLoaiHD == null)
                    {
                        sheetInfo.Cells[(int)iRow - 1, colAI - 2].Text = "";
                    }

                    // Only type "01" rebuilds AJ and refreshes E49 on the declaration. E49 gets
                    // the stored formula with the appendix name when the appendix sheet is
                    // visible, and is emptied otherwise.
                    if (arrMapLoaiHD != null && arrMapLoaiHD[0] == "01")
                    {
                        string soHD = sheetInfo.Cells[(int)iRow - 1, colY - 1].Text.Replace("/", "");
                        string str5Hd = sheetInfo.Cells[(int)iRow - 1, colF - 2].Text;
                        sheetInfo.Cells[(int)iRow - 1, colAJ - 1].Text = TTinChung.maCQTNoiNop + "_" + TTinChung.mst + "000_" + soHD + "_" + str5Hd;

                        int row44 = 44;
                        int colBIndex = HTKKFile.ColumnLettersToIndex("B") - 1;
                        int[] cellId49 = GeneralFunctions.ArrayCellId("E_49");
                        int[] cellIdHDKemTheo = GeneralFunctions.ArrayCellId("AJ_22");
                        // This reads the stored E_49 formula from dicFormulaTK, so AutoBindData_0
                        // must already have run for the Replace call to have a string to work on.
                        if (winFpSpread.Sheets[1].Visible)
                        {
                            string GetFormula49 = "";
                            dicFormulaTK.TryGetValue("E_49", out GetFormula49);
                            winFpSpread.Sheets[0].Cells[cellId49[1], cellId49[0]].Formula = GetFormula49.Replace("###", winFpSpread.Sheets[1].SheetName);
                        }
                        else
                        {
                            winFpSpread.Sheets[0].Cells[cellId49[1], cellId49[0]].Formula = "";
                            winFpSpread.Sheets[0].Cells[cellId49[1], cellId49[0]].Value = "";
                        }
                    }
                    else
                        sheetInfo.Cells[(int)iRow - 1, colAJ - 1].Text = "";
                }
                var sheetInfot = ToKhaiInfo.SheetInfos[1];
                int colG = HTKKFile.ColumnLettersToIndex("G");
                int colB = HTKKFile.ColumnLettersToIndex("B");
                // Ticking or unticking G renumbers column B for every row of every table, not just
                // the edited row. A ticked row starts a new main number and an unticked row
                // continues a sub-number under it.
                if (iCol == colG)
                {
                    string strText = "";
                    for (int i = 0; i < sheetInfot.Tables.Count; i++)
                    {
                        var table = sheetInfot.Tables[i];
                        var table_location = table.Location;
                        int rowStart = table_location.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> rows = table.RowsValues;
                        for (int i_row = 0; i_row < rows.Count; i_row++)
                        {
                            object tableInfo = sheetInfo.Cells[rowStart + i_row - 1, colG - 1].Value;
                            // The first row of each table restarts the numbering: "1" when ticked
                            // and "0.0" when not.
                            if (i_row == 0)
                            {
                                if ((bool)tableInfo)
                                {
                                    sheetInfo.Cells[rowStart + i_row - 1, colB - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                    sheetInfo.Cells[rowStart + i_row - 1, colB - 1].Text = "1";
                                }
                                else
                                {
                                    sheetInfo.Cells[rowStart + i_row - 1, colB - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                    sheetInfo.Cells[rowStart + i_row - 1, colB - 1].Text = "0.0";
                                }
                            }
                            else
                            {
                                // A ticked later row takes the previous row's main part plus 1.
                                // For example, after "2.1" or "2" it gets "3".
                                if ((bool)tableInfo)
                                {
                                    string str4 = sheetInfo.Cells[rowStart + i_row - 2, colB - 1].Text;
                                    if (str4.IndexOf(".") > 0)
                                    {
                                        sheetInfo.Cells[rowStart + i_row - 1, colB - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                        sheetInfo.Cells[rowStart + i_row - 1, colB - 1].Text = ConvertHelpers.ConvertToInt(str4.Split('.')[0], 0) + 1 + "";
                                    }
                                    else
                                    {
                                        sheetInfo.Cells[rowStart + i_row - 1, colB - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                        sheetInfo.Cells[rowStart + i_row - 1, colB - 1].Text = ConvertHelpers.ConvertToInt(str4, 0) + 1 + "";
                                    }
                                }
                                else
                                {
                                    // An unticked later row either adds 1 to the previous row's
                                    // sub-part or starts a new main number with ".0". Ticks false,
                                    // false, true give "0.0", "0.1", "1". Ticks true, false, false
                                    // give "1", "2.0", "2.1".
                                    string str4 = sheetInfo.Cells[rowStart + i_row - 2, colB - 1].Text;
                                    if (str4.IndexOf(".") > 0)
                                    {
                                        sheetInfo.Cells[rowStart + i_row - 1, colB - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                        sheetInfo.Cells[rowStart + i_row - 1, colB - 1].Text = str4.Split('.')[0] + "." + (ConvertHelpers.ConvertToInt(str4.Split('.')[1], 0) + 1);
                                    }
                                    else
                                    {
                                        sheetInfo.Cells[rowStart + i_row - 1, colB - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                        sheetInfo.Cells[rowStart + i_row - 1, colB - 1].Text = (ConvertHelpers.ConvertToInt(str4, 0) + 1) + ".0";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed renumbering or lookup is only logged; cells already written by this
                // call stay changed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
