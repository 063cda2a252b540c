/*
 * Recalculates the contract table on sheet 1, and the summary cells on sheet 0, after a user edits
 * one cell at row iRow and column iCol. The method reads the edited row's Y and Z dates, AA year,
 * E, G and AL values. It stores AC and AD edits in the shared dictionaries dicTongCT20a and
 * dicTongCT20. When a date, AB, G or F changes, it rebuilds the per-year AC and AD totals, the
 * row's V, W, AE and AS cells, the parent rows' AE totals and the W totals of each G group. It
 * then refills rows 54 and 55 of sheet 0, by quarter or by the year in PeriodInfo.Nam, and sets
 * fixed formulas in column U and in E49. An AL value with "." marks a row followed by child rows,
 * and one with "_" marks a child whose parent lies that many rows above.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CT20aSheetReader
    {
        /// <summary>
        /// Handles one edited cell. iRow and iCol are one-based, so every Cells access subtracts 1.
        /// When AB changes on a parent row, the method calls itself for each child row, and each of
        /// those calls repeats the whole recalculation, sheet 0 totals included.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Any exception is caught at the end and only logged, so values already written to the
            // sheet before the failure stay in place.
            try
            {
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[1];
                // The first table of sheet info 1 supplies the row count and the first data row.
                // Every row loop below walks Table.RowsValues.Count rows from there.
                HTKKCMCTableInfo Table = ToKhaiInfo.SheetInfos[1].Tables[0];
                // Cells is indexed as start + i - 1 while GetValueCustom receives start + i. So
                // start is the one-based number of the first data row, and table row i sits at
                // zero-based index start + i - 1.
                int start = Table.Location.DataLocationTemplateRowStart;
                // These column numbers are one-based. Each Cells access subtracts 1, and
                // GetValueCustom receives them unchanged.
                int iColE = HTKKFile.ColumnLettersToIndex("E");
                int iColF = HTKKFile.ColumnLettersToIndex("F");
                int iColG = HTKKFile.ColumnLettersToIndex("G");
                int iColH = HTKKFile.ColumnLettersToIndex("H");
                int iColI = HTKKFile.ColumnLettersToIndex("I");
                int iColJ = HTKKFile.ColumnLettersToIndex("J");
                int iColK = HTKKFile.ColumnLettersToIndex("K");
                int iColN = HTKKFile.ColumnLettersToIndex("N");
                int iColP = HTKKFile.ColumnLettersToIndex("P");
                int iColS = HTKKFile.ColumnLettersToIndex("S");
                int iColT = HTKKFile.ColumnLettersToIndex("T");
                int iColU = HTKKFile.ColumnLettersToIndex("U");
                int iColV = HTKKFile.ColumnLettersToIndex("V");
                int iColW = HTKKFile.ColumnLettersToIndex("W");
                int iColX = HTKKFile.ColumnLettersToIndex("X");
                int iColY = HTKKFile.ColumnLettersToIndex("Y");
                int iColZ = HTKKFile.ColumnLettersToIndex("Z");
                int iColAA = HTKKFile.ColumnLettersToIndex("AA");
                int iColAB = HTKKFile.ColumnLettersToIndex("AB");
                int iColAC = HTKKFile.ColumnLettersToIndex("AC");
                int iColAD = HTKKFile.ColumnLettersToIndex("AD");
                int iColAE = HTKKFile.ColumnLettersToIndex("AE");
                int iColAF = HTKKFile.ColumnLettersToIndex("AF");
                int iColAG = HTKKFile.ColumnLettersToIndex("AG");
                int iColAI = HTKKFile.ColumnLettersToIndex("AI");
                int iColAJ = HTKKFile.ColumnLettersToIndex("AJ");
                int iColAL = HTKKFile.ColumnLettersToIndex("AL");
                // These texts are read once, on entry. The AA value written further down does not
                // update strNgaydaulv_cuoilv, so later checks see AA as it was before this call.
                string strNgaydaulv = sheetView.Cells[(int)iRow - 1, iColY - 1].Text;
                string strNgaycuoilv = sheetView.Cells[(int)iRow - 1, iColZ - 1].Text;
                string strNgaydaulv_cuoilv = sheetView.Cells[(int)iRow - 1, iColAA - 1].Text;
                string isDoanBit = sheetView.Cells[(int)iRow - 1, iColG - 1].Text;
                string dambao = sheetView.Cells[(int)iRow - 1, iColE - 1].Text;
                // The AL value gives the row its role. A value with "." marks a row whose
                // following rows are its children; the number after the dot is their count. A
                // value with "_" marks a child whose parent is the number after the underscore
                // rows above. "X" is handled separately below.
                string strStt = GeneralFunctions.GetValueCustom(sheetView, (int)iRow, iColAL, "0");
                // Filled through the out parameter of getValueCot20a, then written to AK of the
                // edited row.
                double tongNCKT = 0;
                string[] dataLienDoanh;
                double[] ctt20a = null;
                // The contract key joins the E text with both dates stripped of slashes. Example:
                // E "5", Y "01/02/2021" and Z "30/11/2021" give "50102202130112021". The row loops
                // below rebuild the same form to match dictionary entries.
                string strKeyHD = dambao + strNgaydaulv.Replace("/", "") + strNgaycuoilv.Replace("/", "");

                // An edit to AC is stored in dicTongCT20a, and an edit to AD in dicTongCT20, both
                // under the contract key. This happens only when the row's AA year is filled.
                if (iCol == iColAC)
                {
                    if (!HTKKFormater.isNullString(strNgaydaulv_cuoilv))
                    {
                        string cd_b20 = GeneralFunctions.GetValueCustom(sheetView, (int)iRow, iColAC, "NumberCellType");
                        // The slots are E as a number, the AA year, the edited amount and a 1. The
                        // totals below skip every entry with 1 in slot 3. They also leave AC or AD
                        // alone on a row whose own entry carries that 1, so an amount typed by
                        // hand stays.
                        ctt20a = new double[]{
                        ConvertHelpers.ConvertToDouble(dambao),
                        ConvertHelpers.ConvertToDouble(strNgaydaulv_cuoilv),
                        ConvertHelpers.ConvertToDouble(cd_b20),
                        1
                    };
                        AddOrUpdateDicArr(dicTongCT20a, strKeyHD, ctt20a);
                    }
                }
                if (iCol == iColAD)
                {
                    if (!HTKKFormater.isNullString(strNgaydaulv_cuoilv))
                    {
                        string cd_b20 = GeneralFunctions.GetValueCustom(sheetView, (int)iRow, iColAD, "NumberCellType");
                        ctt20a = new double[]{
                        ConvertHelpers.ConvertToDouble(dambao),
                        ConvertHelpers.ConvertToDouble(strNgaydaulv_cuoilv),
                        ConvertHelpers.ConvertToDouble(cd_b20),
                        1
                    };
                        AddOrUpdateDicArr(dicTongCT20, strKeyHD, ctt20a);
                    }
                }
                // A change in Y first refreshes AJ from the dicDMTTHopDong entry found by AI's
                // trimmed text. AJ is filled only when that entry's first field is "01". It is
                // cleared otherwise, including when AI has no entry.
                if (iCol == iColY)
                {
                    dataLienDoanh = null;
                    dicDMTTHopDong.TryGetValue(sheetView.Cells[(int)iRow - 1, iColAI - 1].Text.Trim(), out dataLienDoanh);
                    if (dataLienDoanh != null)
                    {
                        if (dataLienDoanh[0] == "01")
                        {
                            string ngayhd = sheetView.Cells[(int)iRow - 1, iColY - 1].Text.Replace("/", "");
                            string sokyhieu = sheetView.Cells[(int)iRow - 1, iColF - 2].Text;
                            // AJ joins maCQTNoiNop, "_", mst with "000_", the Y date without
                            // slashes, "_", and the text of the cell two places left of F's
                            // one-based number.
                            sheetView.Cells[(int)iRow - 1, iColAJ - 1].Text = TTinChung.maCQTNoiNop + "_" + TTinChung.mst + "000_" + ngayhd + "_" + sokyhieu;
                        }
                        else
                            sheetView.Cells[(int)iRow - 1, iColAJ - 1].Text = "";
                    }
                    else
                        sheetView.Cells[(int)iRow - 1, iColAJ - 1].Text = "";

                    // Taking the text after the last "/" leaves the year of a dd/MM/yyyy date; for
                    // example "15/03/2021" gives "2021". With no "/" in the text, the whole text
                    // is kept.
                    string ddmm_sxlthau = strNgaydaulv.Substring(strNgaydaulv.LastIndexOf("/") + 1);
                    string ddmm_htsxlthau = strNgaycuoilv.Substring(strNgaycuoilv.LastIndexOf("/") + 1);

                    // AA gets the year only when both dates share one year and the end year
                    // converts above 0. For example, 01/02/2021 to 30/11/2021 gives "2021", while
                    // 01/02/2021 to 31/01/2022 clears AA.
                    if (ConvertHelpers.ConvertToInt(ddmm_htsxlthau, 0) > 0 && ConvertHelpers.ConvertToInt(ddmm_htsxlthau, 0) - ConvertHelpers.ConvertToInt(ddmm_sxlthau, 0) == 0)
                        sheetView.Cells[(int)iRow - 1, iColAA - 1].Text = ddmm_sxlthau;
                    else
                        sheetView.Cells[(int)iRow - 1, iColAA - 1].Text = "";

                    // When Y changes on a row with an AL value, that value is recorded in
                    // deletedInvoiceKeys with "1".
                    if (!HTKKFormater.isNullString(strStt))
                        HTKKFile.AddOrUpdateDicStr(deletedInvoiceKeys, strStt, "1");
                }
                else if (iCol == iColZ)
                {
                    // Same year rule as for a Y change, but the end year is not required to be
                    // above 0.
                    string ddmm_sxlthau = strNgaydaulv.Substring(strNgaydaulv.LastIndexOf("/") + 1);
                    string ddmm_htsxlthau = strNgaycuoilv.Substring(strNgaycuoilv.LastIndexOf("/") + 1);

                    if (ConvertHelpers.ConvertToInt(ddmm_htsxlthau, 0) - ConvertHelpers.ConvertToInt(ddmm_sxlthau, 0) == 0)
                        sheetView.Cells[(int)iRow - 1, iColAA - 1].Text = ddmm_sxlthau;
                    else
                        sheetView.Cells[(int)iRow - 1, iColAA - 1].Text = "";

                    if (!HTKKFormater.isNullString(strStt))
                        HTKKFile.AddOrUpdateDicStr(deletedInvoiceKeys, strStt, "1");
                }

                // The main recalculation runs only for edits to Y, Z, AB, G or F. AC and AD edits
                // skip it, though they still reach the AD formula block and the period totals
                // further down.
                if (iCol == iColY || iCol == iColZ || iCol == iColAB || iCol == iColG || iCol == iColF)
                {
                    string strNgayDau = strNgaydaulv.Substring(strNgaydaulv.LastIndexOf("/") + 1);
                    string strNgayCuoi = strNgaycuoilv.Substring(strNgaycuoilv.LastIndexOf("/") + 1);
                    // The row's own dates, parsed as dd/MM/yyyy, start out as the reference range.
                    // That range is kept in the fields dateNamDau and dateNamCuoi, which the
                    // quarterly totals read again.
                    DateTime dNgaydaulv = ConvertHelpers.ConvertToDateTime(strNgaydaulv, "dd/MM/yyyy");
                    DateTime dNgaycuoilv = ConvertHelpers.ConvertToDateTime(strNgaycuoilv, "dd/MM/yyyy");
                    dateNamDau = dNgaydaulv;
                    dateNamCuoi = dNgaycuoilv;

                    // For a child row, the reference range becomes the Y and Z dates of the first
                    // table row whose AL starts with the part before the underscore plus ".".
                    // Example: AL "3_2" matches a row with "3.4" but not one with "13.4".
                    if (strStt.IndexOf("_") > -1)
                    {
                        string[] key = strStt.Split('_');

                        for (int k = 0; k < Table.RowsValues.Count; k++)
                        {
                            string ngtn_hd = GeneralFunctions.GetValueCustom(sheetView, start + k, iColAL, "0");

                            if (ngtn_hd.StartsWith(key[0] + "."))
                            {
                                dateNamDau = ConvertHelpers.ConvertToDateTime(sheetView.Cells[start + k - 1, iColY - 1].Text, "dd/MM/yyyy");
                                dateNamCuoi = ConvertHelpers.ConvertToDateTime(sheetView.Cells[start + k - 1, iColZ - 1].Text, "dd/MM/yyyy");
                                break;
                            }
                        }
                    }

                    double tgXDHD = 0;
                    double doanhThu = 0;

                    double def = (dNgaycuoilv - dNgaydaulv).TotalDays;
                    DateTime abc = dNgaydaulv.AddDays(def);
                    double total = (dNgaycuoilv - abc).TotalDays;

                    // AB of the edited row is passed to getValueCot20a. That call returns doanhThu
                    // and sets tongNCKT through its out parameter.
                    tgXDHD = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, (int)iRow, iColAB, "NumberCellType"));
                    doanhThu = getValueCot20a(dNgaydaulv, dNgaycuoilv, dateNamDau, dateNamCuoi, tgXDHD, strStt, out tongNCKT);

                    // Tổng trên toàn dự án
                    GetDicCT20a(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                    // Tổng trên hợp đồng
                    Dictionary<string, double> dicSum = new Dictionary<string, double>();
                    // First pass over dicTongCT20a. An entry counts only if its key contains the
                    // E+Y+Z key of some current table row, matched as a substring. It must also
                    // have four slots and no 1 in slot 3. Counted amounts are summed per "E#year".
                    foreach (KeyValuePair<string, double[]> item in dicTongCT20a)
                    {
                        KeyValuePair<string, double[]> myPair = item;
                        bool isValid = false;
                        for (int i = 0; i < Table.RowsValues.Count; i++)
                        {
                            string qded = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColY - 1].Text;
                            string yynbdt = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColZ - 1].Text;
                            string cgmntd = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColE - 1].Text;
                            string xxx = cgmntd + qded.Replace("/", "") + yynbdt.Replace("/", "");
                            if (myPair.Key.IndexOf(xxx) > -1)
                            {
                                isValid = true;
                                break;
                            }
                        }
                        // HĐ hợp lệ trả ra True
                        if (!isValid)
                            continue;

                        // Entries of any other length, and those marked 1 in slot 3, add nothing.
                        double[] myPairValueSplit = myPair.Value;
                        if (myPairValueSplit.Length != 4)
                            continue;
                        if (myPairValueSplit[3] == 1)
                            continue;

                        // Slots 0 and 1 are doubles, so the key uses their ToString forms; for
                        // example, E 5 and year 2021 give "5#2021". The row loop below builds the
                        // same form from E parsed as a double and the AA text.
                        string key = myPairValueSplit[0].ToString() + "#" + myPairValueSplit[1].ToString();
                        dicSum.TryGetValue(key, out double val);
                        AddOrUpdateDicStrDouble(dicSum, key, val + myPairValueSplit[2]);
                    }
                    // Each row whose E#year total is positive gets that total in AC, unless the
                    // row's own dicTongCT20a entry has 1 in slot 3. Example: entries (5, 2021,
                    // 300, 0) and (5, 2021, 200, 0) put 500 in AC of every row with E 5 and AA
                    // 2021.
                    for (int i = 0; i < Table.RowsValues.Count; i++)
                    {
                        string cgmntd = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColE - 1].Text;
                        double cgmntdToDouble = ConvertHelpers.ConvertToDouble(cgmntd);
                        string doanbitCot = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColAA - 1].Text;
                        string qded = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColY - 1].Text;
                        string yynbdt = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColZ - 1].Text;
                        string key1 = cgmntd + qded.Replace("/", "") + yynbdt.Replace("/", "");
                        string key2 = cgmntdToDouble.ToString() + "#" + doanbitCot;

                        // A missing key yields 0 from TryGetValue, so a row with no total keeps
                        // its current AC.
                        dicSum.TryGetValue(key2, out double val);
                        dicTongCT20a.TryGetValue(key1, out double[] aaa);
                        if (aaa != null && aaa[3] == ConvertHelpers.ConvertToDouble(1))
                            continue;
                        if (val > 0)
                            sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColAC - 1].Value = val;
                    }

                    // Second pass over the same dicTongCT20a entries, matched this time on the Y+Z
                    // digits alone, without E. Amounts are summed per year only. The sum goes to
                    // AD of each row with that AA year, and the skip check uses the row's
                    // dicTongCT20 entry instead.
                    dicSum = new Dictionary<string, double>();
                    foreach (KeyValuePair<string, double[]> item in dicTongCT20a)
                    {
                        KeyValuePair<string, double[]> myPair = item;
                        bool isValid = false;
                        for (int i = 0; i < Table.RowsValues.Count; i++)
                        {
                            string qded = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColY - 1].Text;
                            string yynbdt = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColZ - 1].Text;
                            string cgmntd = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColE - 1].Text;
                            string xxx = qded.Replace("/", "") + yynbdt.Replace("/", "");
                            if (myPair.Key.IndexOf(xxx) > -1)
                            {
                                isValid = true;
                                break;
                            }
                        }
                        // HĐ hợp lệ trả ra True
                        if (!isValid)
                            continue;

                        double[] myPairValueSplit = myPair.Value;
                        if (myPairValueSplit.Length != 4)
                            continue;
                        if (myPairValueSplit[3] == 1)
                            continue;

                        string key = myPairValueSplit[1].ToString();
                        dicSum.TryGetValue(key, out double val);
                        AddOrUpdateDicStrDouble(dicSum, key, val + myPairValueSplit[2]);
                    }
                    for (int i = 0; i < Table.RowsValues.Count; i++)
                    {
                        string cgmntd = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColE - 1].Text;
                        double cgmntdToDouble = ConvertHelpers.ConvertToDouble(cgmntd);
                        string doanbitCot = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColAA - 1].Text;
                        string qded = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColY - 1].Text;
                        string yynbdt = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColZ - 1].Text;
                        string key1 = cgmntd + qded.Replace("/", "") + yynbdt.Replace("/", "");
                        string key2 = doanbitCot;

                        dicSum.TryGetValue(key2, out double val);
                        dicTongCT20.TryGetValue(key1, out double[] aaa);
                        if (aaa != null && aaa[3] == ConvertHelpers.ConvertToDouble(1))
                            continue;
                        if (val > 0)
                            sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColAD - 1].Value = val;
                    }

                    // AK of the edited row receives tongNCKT from getValueCot20a. AB times AK is
                    // what the AE formulas and the W group totals are built from.
                    sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = tongNCKT;
                    // For AL "X", the fields are set again to the row's own dates. The quarterly
                    // totals start from these fields.
                    if (strStt.ToUpper() == "X")
                    {
                        dateNamDau = ConvertHelpers.ConvertToDateTime(strNgaydaulv, "dd/MM/yyyy");
                        dateNamCuoi = ConvertHelpers.ConvertToDateTime(strNgaycuoilv, "dd/MM/yyyy");
                    }

                    // AD of the edited row is read after the second pass may have rewritten it. It
                    // is compared with 100,000,000 to decide whether AE and AS get an amount.
                    double tongcdkh = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, (int)iRow, iColAD, "NumberCellType"));
                    // Child row: V is set to 0. AE and AS get a formula and then a value: 0 when
                    // AD is below 100,000,000, otherwise the rounded doanhThu.
                    if (strStt.IndexOf("_") > -1)
                    {
                        sheetView.Cells[(int)iRow - 1, iColV - 1].Value = 0;
                        string formulaAE = "IF(AD###<=100000000,0,AB###*AK###)";
                        sheetView.Cells[(int)iRow - 1, iColAE - 1].Formula = formulaAE.Replace("###", iRow.ToString());
                        sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = formulaAE.Replace("###", iRow.ToString());
                        if (tongcdkh < 100000000)
                        {
                            sheetView.Cells[(int)iRow - 1, iColAE - 1].Value = 0;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = 0;
                        }
                        else
                        {
                            sheetView.Cells[(int)iRow - 1, iColAE - 1].Value = Math.Round(doanhThu, 0);
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheetView.Cells[(int)iRow - 1, iColAE - 1].Value;
                        }

                        // The parent sits the number after the underscore rows above; for example,
                        // iRow 12 with AL "3_2" gives parent row 10. Its total is rebuilt only if
                        // its AL has a "." after the first character.
                        string[] sttSplit = strStt.Split('_');
                        int row = (int)iRow - ConvertHelpers.ConvertToInt(sttSplit[1], 0);
                        string[] sttCellTMCV = null;
                        if (!HTKKFormater.isNullString(sheetView.Cells[row - 1, iColAL - 1].Text)
                            && sheetView.Cells[row - 1, iColAL - 1].Value.ToString().IndexOf(".") > 0)
                        {
                            sttCellTMCV = sheetView.Cells[row - 1, iColAL - 1].Value.ToString().Split('.');
                        }
                        // The parent's AE and AS become the rounded sum of AE over the m rows
                        // right below it, where m is the number after the parent's dot. Example:
                        // parent row 10 with "3.2" adds AE of rows 11 and 12. The AS write inside
                        // the loop is replaced after it.
                        if (sttCellTMCV != null)
                        {
                            int m = ConvertHelpers.ConvertToInt(sttCellTMCV[1], 0);
                            HTKKCMCSheetInfo ctTMCVview = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo ctTMCV = ctTMCVview.Tables[0];
                            HTKKCMCDataLocation locTMCV = ctTMCV.Location;
                            int startTMCV = locTMCV.DataLocationTemplateRowStart;
                            sheetView.Cells[row - 1, iColAE - 1].Value = 0;
                            double ab = 0;
                            for (; m > 0; m--)
                            {
                                ab += ConvertHelpers.ConvertToDouble(sheetView.Cells[row + m - 1, iColAE - 1].Value);
                                sheetView.Cells[row - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheetView.Cells[row - 1, iColAE - 1].Value;
                            }
                            sheetView.Cells[row - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(ab, 0);
                            sheetView.Cells[row - 1, iColAE - 1].Value = Math.Round(ab, 0);
                        }
                    }
                    else if (strStt.IndexOf(".") > -1)
                    {
                        dateNamDau = ConvertHelpers.ConvertToDateTime(strNgaydaulv, "dd/MM/yyyy");
                        dateNamCuoi = ConvertHelpers.ConvertToDateTime(strNgaycuoilv, "dd/MM/yyyy");
                        // V is the month count between the dates. An end day 15 or more after the
                        // start day adds a month, and one 15 or more before it takes one off. For
                        // example, 10/01 to 28/03 gives 2 + 1 = 3.
                        sheetView.Cells[(int)iRow - 1, iColV - 1].Value = ((dNgaycuoilv.Year - dNgaydaulv.Year) * 12 + dNgaycuoilv.Month - dNgaydaulv.Month) + (dNgaycuoilv.Day - dNgaydaulv.Day >= 15 ? 1 : (dNgaycuoilv.Day - dNgaydaulv.Day <= -15 ? -1 : 0));
                        sheetView.Cells[(int)iRow - 1, iColW - 1].Value = tgXDHD * tongNCKT;
                        sheetView.Cells[(int)iRow - 1, iColAE - 1].Formula = "";
                        sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";

                        // When AB changes on a parent, W and AB are copied to each of its n child
                        // rows, from the last one upward. This method then runs for each child as
                        // if its Z had changed, so the children are recalculated before the parent
                        // sums them.
                        if (iCol == iColAB)
                        {
                            string[] sttSplit = strStt.Split('.');
                            int n = ConvertHelpers.ConvertToInt(sttSplit[1], 0);
                            HTKKCMCSheetInfo ctTMCVview = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo ctTMCV = ctTMCVview.Tables[0];
                            HTKKCMCDataLocation locTMCV = ctTMCV.Location;
                            int startTMCV = locTMCV.DataLocationTemplateRowStart;
                            for (; n > 0; n--)
                            {
                                sheetView.Cells[(int)iRow + n - 1, iColW - 1].Value = sheetView.Cells[(int)iRow - 1, iColW - 1].Value;
                                sheetView.Cells[(int)iRow + n - 1, iColAB - 1].Value = sheetView.Cells[(int)iRow - 1, iColAB - 1].Value;
                                CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow + n, iColZ);
                            }
                        }

                        // The parent's AE and AS are rebuilt from the children's AE in the same
                        // way as after a child edit. A child count of 0 leaves both at 0.
                        string[] sttSplitDient = strStt.Split('.');
                        int dientich = ConvertHelpers.ConvertToInt(sttSplitDient[1], 0);
                        HTKKCMCSheetInfo cthhview = ToKhaiInfo.SheetInfos[1];
                        HTKKCMCTableInfo cthh = cthhview.Tables[0];
                        HTKKCMCDataLocation locHH = cthh.Location;
                        int startTMCVHH = locHH.DataLocationTemplateRowStart;
                        sheetView.Cells[(int)iRow - 1, iColAE - 1].Value = 0;
                        double dt = 0;
                        for (; dientich > 0; dientich--)
                        {
                            dt += ConvertHelpers.ConvertToDouble(sheetView.Cells[(int)iRow + dientich - 1, iColAE - 1].Value);
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheetView.Cells[(int)iRow - 1, iColAE - 1].Value;
                        }
                        sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(dt, 0);
                        sheetView.Cells[(int)iRow - 1, iColAE - 1].Value = Math.Round(dt, 0);
                    }
                    else
                    {
                        sheetView.Cells[(int)iRow - 1, iColV - 1].Value = ((dNgaycuoilv.Year - dNgaydaulv.Year) * 12 + dNgaycuoilv.Month - dNgaydaulv.Month) + (dNgaycuoilv.Day - dNgaydaulv.Day >= 15 ? 1 : (dNgaycuoilv.Day - dNgaydaulv.Day <= -15 ? -1 : 0));
                        if (!ConvertHelpers.ConvertToBool(sheetView.Cells[(int)iRow - 1, iColG - 1].Value))
                            sheetView.Cells[(int)iRow - 1, iColW - 1].Value = tgXDHD * tongNCKT;
                        sheetView.Cells[(int)iRow - 1, iColAE - 1].Formula = "";
                        sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";

                        if (tongcdkh < 100000000)
                        {
                            sheetView.Cells[(int)iRow - 1, iColAE - 1].Value = 0;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = 0;
                        }
                        else
                        {
                            sheetView.Cells[(int)iRow - 1, iColAE - 1].Value = Math.Round(doanhThu, 0);
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(doanhThu, 0);
                        }
                    }

                    // Every parent row in the table is summed again from its children. The edit
                    // may have changed a child's AE without going through the parent branch.
                    for (int i = 0; i < Table.RowsValues.Count; i++)
                    {
                        string zzzz = GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAL, "0");
                        if (zzzz.IndexOf(".") > -1)
                        {
                            string[] sttSplit = zzzz.Split('.');
                            int dientich = ConvertHelpers.ConvertToInt(sttSplit[1], 0);
                            HTKKCMCSheetInfo cthhview = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo cthh = cthhview.Tables[0];
                            HTKKCMCDataLocation locHH = cthh.Location;
                            int startTMCVHH = locHH.DataLocationTemplateRowStart;
                            sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColAE - 1].Value = 0;
                            double dt = 0;
                            for (; dientich > 0; dientich--)
                            {
                                dt += ConvertHelpers.ConvertToDouble(sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i + dientich - 1, iColAE - 1].Value);
                                sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColAE - 1].Value;
                            }
                            sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(dt, 0);
                            sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColAE - 1].Value = Math.Round(dt, 0);
                        }
                    }

                    // A row with no single-year AA, or with G true, has AC cleared.
                    // Text in G other than "True"/"False" counts as false.
                    if (HTKKFormater.isNullString(strNgaydaulv_cuoilv) || (bool.TryParse(isDoanBit, out bool isDoanBitValue) && isDoanBitValue))
                    {
                        // The local doanhThu is reset together with AC.
                        sheetView.Cells[(int)iRow - 1, iColAC - 1].Value = 0;
                        doanhThu = 0;
                    }

                    // When the edited row's G is not true, the table is split into groups, each
                    // starting at a row where G is true, and each group's W is recomputed.
                    if (!ConvertHelpers.ConvertToBool(sheetView.Cells[(int)iRow - 1, iColG - 1].Value))
                    {
                        DateTime ngaydaulvNT = new DateTime(1990, 1, 1);
                        DateTime ngaycuoilvNT = new DateTime(1990, 1, 1);
                        DateTime ngaydaulvmin = new DateTime(1990, 1, 1);
                        double thuongbpplvnlk = 0;
                        int namkkt_kKetthuc = 0;
                        string maDiemDauGTHH = "";
                        string maDiemCuoiGTHH = "";
                        HTKKCMCTableInfo dataIndex = ToKhaiInfo.SheetInfos[1].Tables[0];

                        int dongDau = dataIndex.Location.DataLocationTemplateRowStart;
                        int dataRowSttStart = 0;
                        int dataRowValueEnd = 0;
                        string strMaSo_HangMuc = "";
                        isLienTiep = true;

                        Dictionary<int, int> dicBoolStt = new Dictionary<int, int>();

                        // Each G-true row is numbered from 1 in table order and mapped to its
                        // table offset. Example: G true at offsets 2 and 7 gives {1: 2, 2: 7}. The
                        // keys are consecutive, so Add never meets a duplicate.
                        for (int i = dataRowSttStart; i < dataIndex.RowsValues.Count; i++)
                        {
                            dataRowValueEnd = i;
                            if (Convert.ToBoolean(sheetView.Cells[dongDau + i - 1, iColG - 1].Value))
                            {
                                dataRowSttStart = dataRowSttStart + 1;
                                dicBoolStt.Add(dataRowSttStart, dataRowValueEnd);
                            }
                        }
                        // A group runs from its G-true row up to, but not including, the next one;
                        // the last group runs to the end of the table. With {1: 2, 2: 7} the
                        // groups are offsets 2 to 6 and 7 to the end.
                        foreach (KeyValuePair<int, int> itemBoolstt in dicBoolStt)
                        {
                            int e = 0;
                            dicBoolStt.TryGetValue(itemBoolstt.Key + 1, out e);
                            // The only G-true row inside a group is its first row, so the range
                            // dates end up as that row's Y and Z.
                            for (int i = itemBoolstt.Value; i < (e > 0 ? e : dataIndex.RowsValues.Count); i++)
                            {
                                if (Convert.ToBoolean(sheetView.Cells[dongDau + i - 1, iColG - 1].Value))
                                {
                                    ngaydaulvNT = ConvertHelpers.ConvertToDateTime(sheetView.Cells[dongDau + i - 1, iColY - 1].Text, "dd/MM/yyyy");
                                    ngaycuoilvNT = ConvertHelpers.ConvertToDateTime(sheetView.Cells[dongDau + i - 1, iColZ - 1].Text, "dd/MM/yyyy");
                                }
                            }

                            thuongbpplvnlk = 0;
                            // This runs only when both range years are after 1990, the initial
                            // value. The group total adds AK times AB for each row whose AL is
                            // empty or has an underscore after the first character. The row must
                            // also have G not true, with its Y year and Z year inside the range
                            // years.
                            if (ngaydaulvNT.Year > 1990 && ngaycuoilvNT.Year > 1990)
                            {
                                for (int i = itemBoolstt.Value; i < (e > 0 ? e : dataIndex.RowsValues.Count); i++)
                                {
                                    string vvvv_str = sheetView.Cells[dongDau + i - 1, iColAL - 1].Text;
                                    if ((HTKKFormater.isNullString(vvvv_str) || (!HTKKFormater.isNullString(vvvv_str) && vvvv_str.IndexOf("_") > 0)) && !Convert.ToBoolean(sheetView.Cells[dongDau + i - 1, iColG - 1].Value))
                                    {
                                        if (ConvertHelpers.ConvertToDateTime(sheetView.Cells[dongDau + i - 1, iColY - 1].Text, "dd/MM/yyyy").Year >= ngaydaulvNT.Year
                                            && ConvertHelpers.ConvertToDateTime(sheetView.Cells[dongDau + i - 1, iColZ - 1].Text, "dd/MM/yyyy").Year <= ngaycuoilvNT.Year)
                                            thuongbpplvnlk += (ConvertHelpers.ConvertToDouble(sheetView.Cells[dongDau + i - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value) * ConvertHelpers.ConvertToDouble(sheetView.Cells[dongDau + i - 1, iColAB - 1].Value));
                                    }
                                }
                            }

                            // The rounded total goes to W of every row in the group whose years
                            // lie inside the range, the G-true row included. Example: range 2020
                            // to 2022 with rows giving 10 and 15 writes 25 to each such row.
                            for (int i = itemBoolstt.Value; i < (e > 0 ? e : dataIndex.RowsValues.Count); i++)
                            {
                                if (ConvertHelpers.ConvertToDateTime(sheetView.Cells[dongDau + i - 1, iColY - 1].Text, "dd/MM/yyyy").Year >= ngaydaulvNT.Year
                                    && ConvertHelpers.ConvertToDateTime(sheetView.Cells[dongDau + i - 1, iColZ - 1].Text, "dd/MM/yyyy").Year <= ngaycuoilvNT.Year)
                                    sheetView.Cells[dongDau + i - 1, iColW - 1].Value = Math.Round(thuongbpplvnlk, 0);
                            }
                        }
                    }
                }

                // An AD edit puts a formula in AE of the edited row. With an AL value, a second or
                // third character of "." takes AS; any other value gives 0 when AC is at most
                // 100,000,000, else AB times AK. With AL empty, AE is 0 unless AA is filled, in
                // which case it gives 0 when AD is at most 100,000,000, else AB times AK.
                if (iCol == iColAD)
                {
                    string sgfgfd = "IF(LEN(AL###)>0,IF(OR(MID(AL###,2,1)=\".\",MID(AL###,3,1)=\".\"),AS###,IF(AC###<=100000000,0,AB###*AK###)),IF(LEN(AA###)>0,IF(AD###<=100000000,0,AB###*AK###),0))";
                    sgfgfd = sgfgfd.Replace("###", iRow.ToString());

                    sheetView.Cells[(int)iRow - 1, iColAE - 1].Formula = sgfgfd;

                    string vvv = GeneralFunctions.GetValueCustom(sheetView, (int)iRow, HTKKFile.ColumnLettersToIndex("AK"), "NumberCellType");
                    string anhshp = GeneralFunctions.GetValueCustom(sheetView, (int)iRow, iColAB, "NumberCellType");
                    string zzzzz = GeneralFunctions.GetValueCustom(sheetView, (int)iRow, iColAD, "NumberCellType");

                    // For a child row, the formula is dropped again and V is set to 0. AE and AS
                    // get the rounded AK times AB, or 0 when AD is below 100,000,000. The parent
                    // total is then rebuilt as above, with its formulas cleared.
                    if (strStt.IndexOf("_") > -1)
                    {
                        sheetView.Cells[(int)iRow - 1, iColV - 1].Value = 0;
                        sheetView.Cells[(int)iRow - 1, iColAE - 1].Formula = "";
                        sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";
                        if (ConvertHelpers.ConvertToDouble(zzzzz) < 100000000)
                        {
                            sheetView.Cells[(int)iRow - 1, iColAE - 1].Value = 0;
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = 0;
                        }
                        else
                        {
                            sheetView.Cells[(int)iRow - 1, iColAE - 1].Value = Math.Round(ConvertHelpers.ConvertToDouble(vvv) * ConvertHelpers.ConvertToDouble(anhshp), 0);
                            sheetView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheetView.Cells[(int)iRow - 1, iColAE - 1].Value;
                        }

                        string[] sttSplit = strStt.Split('_');
                        int row = (int)iRow - ConvertHelpers.ConvertToInt(sttSplit[1], 0);
                        string[] sttCellTMCV = null;
                        if (!HTKKFormater.isNullString(sheetView.Cells[row - 1, iColAL - 1].Text)
                            && sheetView.Cells[row - 1, iColAL - 1].Value.ToString().IndexOf(".") > 0)
                        {
                            sttCellTMCV = sheetView.Cells[row - 1, iColAL - 1].Value.ToString().Split('.');
                        }
                        if (sttCellTMCV != null)
                        {
                            int m = ConvertHelpers.ConvertToInt(sttCellTMCV[1], 0);
                            HTKKCMCSheetInfo ctTMCVview = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo ctTMCV = ctTMCVview.Tables[0];
                            HTKKCMCDataLocation locTMCV = ctTMCV.Location;
                            int startTMCV = locTMCV.DataLocationTemplateRowStart;
                            sheetView.Cells[row - 1, iColAE - 1].Value = 0;
                            double ab = 0;
                            for (; m > 0; m--)
                            {
                                ab += ConvertHelpers.ConvertToDouble(sheetView.Cells[row + m - 1, iColAE - 1].Value);
                                sheetView.Cells[row - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheetView.Cells[row - 1, iColAE - 1].Value;
                            }
                            sheetView.Cells[row - 1, iColAE - 1].Formula = "";
                            sheetView.Cells[row - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";
                            sheetView.Cells[row - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(ab, 0);
                            sheetView.Cells[row - 1, iColAE - 1].Value = Math.Round(ab, 0);
                        }
                    }

                }

                // A row with neither an AL value nor an AA year ends with AE at 0, whatever the
                // branches above wrote.
                if (HTKKFormater.isNullString(strStt) && HTKKFormater.isNullString(sheetView.Cells[(int)iRow - 1, iColAA - 1].Text))
                    sheetView.Cells[(int)iRow - 1, iColAE - 1].Value = 0;

                // For a quarterly period, rows 54 and 55 of sheet 0 are filled from the table in
                // columns AE and AF. The cell B_47 decides whether U54 and U55 show the AE or the
                // AF value.
                if (PeriodInfo.KieuKy.Equals("Q"))
                {
                    // The Cells call below reads element 1 as the row and element 0 as the column.
                    int[] T1 = GeneralFunctions.ArrayCellId("B_47");
                    bool giasiqt = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[T1[1], T1[0]].Value);
                    double thuong = 0;
                    double phat = 0;
                    double thuongTT = 0;
                    Dictionary<string, double> dicSum = new Dictionary<string, double>();
                    Dictionary<string, double> dicSum2 = new Dictionary<string, double>();
                    bool isSetValDicSum = false;
                    bool isSetValDicSum2 = false;
                    bool isTGLV = false;
                    DateTime timNgaydau = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                    DateTime timNgaycuoi = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
                    // The reference range starts from the fields set above. Each time the scan
                    // meets a parent row, the range moves to that row's dates. At that point
                    // isSetValDicSum is reset if the row's E has nothing nonzero stored yet, so
                    // the next group can add its value.
                    DateTime ngaydaulvNT = dateNamDau;
                    DateTime ngaycuoilvNT = dateNamCuoi;

                    for (int i = 0; i < Table.RowsValues.Count; i++)
                    {
                        string vvvv_str = GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAL, "0");
                        string cgmntd = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColE - 1].Text;
                        string doanbitCot = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColAA - 1].Text;
                        DateTime ngaydaulvItem = ConvertHelpers.ConvertToDateTime(sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColY - 1].Text, "dd/MM/yyyy");
                        DateTime ngaycuoilvItem = ConvertHelpers.ConvertToDateTime(sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColZ - 1].Text, "dd/MM/yyyy");
                        double cd_b20 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAC, "NumberCellType"));
                        double dtoanh = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAB, "NumberCellType"));
                        double tongcpdknam = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAE, "NumberCellType"));
                        double valItem = 0;
                        double doanhThu = 0;
                        bool isValid = true;

                        if (!HTKKFormater.isNullString(vvvv_str) && vvvv_str.IndexOf(".") > -1)
                        {
                            ngaydaulvNT = ngaydaulvItem;
                            ngaycuoilvNT = ngaycuoilvItem;
                            double val = 0;
                            dicSum.TryGetValue(cgmntd, out val);
                            if (val == 0)
                                isSetValDicSum = false;
                        }
                        // Only rows whose AL value is empty or contains an underscore, and whose
                        // AA year is filled, feed dicSum and phat.
                        if (!HTKKFormater.isNullString(vvvv_str) && vvvv_str.IndexOf("_") == -1)
                            isValid = false;

                        if (HTKKFormater.isNullString(doanbitCot))
                            isValid = false;
                        if (isValid)
                        {
                            // A row whose dates cover the whole quarter stores getValueCot20a over
                            // the quarter under its E. This happens once until isSetValDicSum is
                            // reset.
                            if ((DateTime.Compare(ngaydaulvItem, timNgaydau) <= 0 && DateTime.Compare(timNgaycuoi, ngaycuoilvItem) <= 0))
                            {
                                if (!isSetValDicSum)
                                {
                                    doanhThu = getValueCot20a(timNgaydau, timNgaycuoi, ngaydaulvNT, ngaycuoilvNT, dtoanh, vvvv_str, out valItem);

                                    AddOrUpdateDicStrDouble(dicSum, cgmntd, doanhThu);

                                    isSetValDicSum = true;
                                }
                            }
                            else if (DateTime.Compare(ngaydaulvItem, timNgaydau) == 0 && DateTime.Compare(timNgaycuoi, ngaycuoilvItem) < 0 && !isSetValDicSum)
                            {
                                doanhThu = getValueCot20a(ngaydaulvItem, timNgaycuoi, ngaydaulvNT, ngaycuoilvNT, dtoanh, vvvv_str, out valItem);

                                double val = 0;
                                dicSum.TryGetValue(cgmntd, out val);
                                AddOrUpdateDicStrDouble(dicSum, cgmntd, val + cd_b20);
                            }
                            else if (DateTime.Compare(ngaydaulvItem, timNgaydau) < 0 && DateTime.Compare(timNgaycuoi, ngaycuoilvItem) == 0 && !isSetValDicSum)
                            {
                                doanhThu = getValueCot20a(timNgaydau, ngaycuoilvItem, ngaydaulvNT, ngaycuoilvNT, dtoanh, vvvv_str, out valItem);

                                double val = 0;
                                dicSum.TryGetValue(cgmntd, out val);
                                AddOrUpdateDicStrDouble(dicSum, cgmntd, val + cd_b20);
                            }
                            else if (DateTime.Compare(ngaydaulvItem, timNgaydau) < 0 && DateTime.Compare(timNgaycuoi, ngaycuoilvItem) < 0 && !isSetValDicSum)
                            {
                                doanhThu = getValueCot20a(timNgaydau, timNgaycuoi, ngaydaulvNT, ngaycuoilvNT, dtoanh, vvvv_str, out valItem);
                                double val = 0;
                                dicSum.TryGetValue(cgmntd, out val);
                                AddOrUpdateDicStrDouble(dicSum, cgmntd, val + cd_b20);
                            }
                            // phat adds AC of each counted row that lies fully inside the quarter.
                            // It becomes AE54.
                            if (DateTime.Compare(ngaydaulvItem, timNgaydau) >= 0
                                && DateTime.Compare(ngaycuoilvItem, timNgaycuoi) <= 0)
                            {
                                phat += cd_b20;
                            }
                        }
                        // For each E, dicSum2 takes the AE of a row whose dates equal the quarter
                        // exactly, when nothing nonzero is stored yet. The sum of dicSum2 becomes
                        // AE55.
                        double value = 0;
                        dicSum2.TryGetValue(cgmntd, out value);
                        if (DateTime.Compare(ngaydaulvItem, timNgaydau) == 0
                                && DateTime.Compare(timNgaycuoi, ngaycuoilvItem) == 0
                                && value == 0)
                        {
                            value = 0;
                            dicSum2.TryGetValue(cgmntd, out value);
                            AddOrUpdateDicStrDouble(dicSum2, cgmntd, tongcpdknam);
                        }
                    }
                    foreach (KeyValuePair<string, double> itemsum in dicSum)
                    {
                        KeyValuePair<string, double> myPair = itemsum;
                        thuong = myPair.Value + thuong;
                    }

                    foreach (KeyValuePair<string, double> itemsum2 in dicSum2)
                    {
                        KeyValuePair<string, double> myPair = itemsum2;
                        thuongTT = myPair.Value + thuongTT;
                    }
                    // Cell names are column letters and a one-based row number joined by "_". For
                    // example, "AE_54" resolves to zero-based row 53 and AE's column number minus
                    // 1.
                    string formulaStr = "AE_54";
                    string cellFormula = "U_54";
                    string[] cellFormulaSplit = cellFormula.Split('_');
                    string[] formulaSplit = formulaStr.Split('_');

                    string formulaBangKhau = "";
                    dicFormulaTK.TryGetValue(cellFormula, out formulaBangKhau);

                    // The formula is cleared before the value is set, so the cell holds the
                    // computed total.
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Value = Math.Round(phat, 0);
                    // U54 points at AE54 only when B_47 is false; when B_47 is true, the AF block
                    // below points it at AF54.
                    if (!giasiqt)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellFormulaSplit[1],
                        0) - 1, HTKKFile.ColumnLettersToIndex(cellFormulaSplit[0]) - 1].Formula = "ROUND(AE54,0)";

                    formulaStr = "AE_55";
                    cellFormula = "U_55";
                    cellFormulaSplit = cellFormula.Split('_');
                    formulaSplit = formulaStr.Split('_');

                    formulaBangKhau = "";
                    dicFormulaTK.TryGetValue(cellFormula, out formulaBangKhau);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                        0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                        0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Value = Math.Round(thuongTT, 0);
                    if (!giasiqt)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellFormulaSplit[1],
                        0) - 1, HTKKFile.ColumnLettersToIndex(cellFormulaSplit[0]) - 1].Formula = "ROUND(AE55,0)";

                    // Second quarterly pass. dicSum, keyed by AA year, receives each row's AC.
                    // thuongTT adds AE of rows with no AA year and of rows that have a year but an
                    // empty AL value. The two totals go to AF54 and AF55.
                    dicSum = new Dictionary<string, double>();
                    dicSum2 = new Dictionary<string, double>();
                    thuong = 0;
                    thuongTT = 0;
                    for (int i = 0; i < Table.RowsValues.Count; i++)
                    {
                        string vvvv_str = GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAL, "0");
                        string cgmntd = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColE - 1].Text;
                        string doanbitCot = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColAA - 1].Text;
                        DateTime ngaydaulvItem = ConvertHelpers.ConvertToDateTime(sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColY - 1].Text, "dd/MM/yyyy");
                        DateTime ngaycuoilvItem = ConvertHelpers.ConvertToDateTime(sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColZ - 1].Text, "dd/MM/yyyy");
                        double cd_b20 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAC, "NumberCellType"));
                        double dtoanh = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAB, "NumberCellType"));
                        double tongcpdknam = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAE, "NumberCellType"));
                        double valItem = 0;
                        if (!HTKKFormater.isNullString(doanbitCot))
                        {
                            AddOrUpdateDicStrDouble(dicSum, doanbitCot, cd_b20);
                            if (HTKKFormater.isNullString(vvvv_str))
                                thuongTT += tongcpdknam;
                        }
                        else
                        {
                            thuongTT += tongcpdknam;
                        }
                    }
                    // thuong sums the values left in dicSum, one for each distinct year.
                    foreach (KeyValuePair<string, double> itemsum in dicSum)
                    {
                        KeyValuePair<string, double> myPair = itemsum;
                        thuong = myPair.Value + thuong;
                    }

                    dicSum = new Dictionary<string, double>();
                    dicSum2 = new Dictionary<string, double>();

                    formulaStr = "AF_54";
                    cellFormula = "U_54";
                    cellFormulaSplit = cellFormula.Split('_');
                    formulaSplit = formulaStr.Split('_');

                    formulaBangKhau = "";
                    dicFormulaTK.TryGetValue(cellFormula, out formulaBangKhau);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Value = Math.Round(thuong, 0);
                    if (giasiqt)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellFormulaSplit[1],
                        0) - 1, HTKKFile.ColumnLettersToIndex(cellFormulaSplit[0]) - 1].Formula = "ROUND(AF54,0)";

                    formulaStr = "AF_55";
                    cellFormula = "U_55";
                    cellFormulaSplit = cellFormula.Split('_');
                    formulaSplit = formulaStr.Split('_');

                    formulaBangKhau = "";
                    dicFormulaTK.TryGetValue(cellFormula, out formulaBangKhau);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                        0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                        0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Value = Math.Round(thuongTT, 0);
                    if (giasiqt)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellFormulaSplit[1],
                        0) - 1, HTKKFile.ColumnLettersToIndex(cellFormulaSplit[0]) - 1].Formula = "ROUND(AF55,0)";

                }
                else
                {
                    // For any other period, only rows whose AA text equals PeriodInfo.Nam count.
                    // dicSum, keyed by E, receives their AC, and thuongTT adds their AE. The
                    // totals go to AE54 and AE55, and U54 and U55 always refer to them.
                    Dictionary<string, double> dicSum = new Dictionary<string, double>();
                    Dictionary<string, double> dicSum2 = new Dictionary<string, double>();
                    DateTime timNgaydau = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                    DateTime timNgaycuoi = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
                    double thuong = 0;
                    double thuongTT = 0;
                    string thangThamChieu = PeriodInfo.Nam;
                    for (int i = 0; i < Table.RowsValues.Count; i++)
                    {
                        string vvvv_str = GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAL, "0");
                        string cgmntd = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColE - 1].Text;
                        string doanbitCot = sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColAA - 1].Text;
                        DateTime ngaydaulvItem = ConvertHelpers.ConvertToDateTime(sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColY - 1].Text, "dd/MM/yyyy");
                        DateTime ngaycuoilvItem = ConvertHelpers.ConvertToDateTime(sheetView.Cells[Table.Location.DataLocationTemplateRowStart + i - 1, iColZ - 1].Text, "dd/MM/yyyy");
                        double cd_b20 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAC, "NumberCellType"));
                        double dtoanh = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAB, "NumberCellType"));
                        double tongcpdknam = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, Table.Location.DataLocationTemplateRowStart + i, iColAE, "NumberCellType"));
                        double valItem = 0;

                        if (HTKKFormater.isNullString(doanbitCot) || (!HTKKFormater.isNullString(doanbitCot) && !doanbitCot.Equals(thangThamChieu)))
                            continue;

                        if (!HTKKFormater.isNullString(doanbitCot))
                        {
                            AddOrUpdateDicStrDouble(dicSum, cgmntd, cd_b20);
                        }
                        thuongTT = tongcpdknam + thuongTT;
                    }
                    foreach (KeyValuePair<string, double> itemsum in dicSum)
                    {
                        KeyValuePair<string, double> myPair = itemsum;
                        thuong = myPair.Value + thuong;
                    }

                    string formulaStr = "AE_54";
                    string cellFormula = "U_54";
                    string[] cellFormulaSplit = cellFormula.Split('_');
                    string[] formulaSplit = formulaStr.Split('_');

                    string formulaBangKhau = "";
                    dicFormulaTK.TryGetValue(cellFormula, out formulaBangKhau);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Value = Math.Round(thuong, 0);
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellFormulaSplit[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(cellFormulaSplit[0]) - 1].Formula = "ROUND(AE54,0)";

                    formulaStr = "AE_55";
                    cellFormula = "U_55";
                    cellFormulaSplit = cellFormula.Split('_');
                    formulaSplit = formulaStr.Split('_');

                    formulaBangKhau = "";
                    dicFormulaTK.TryGetValue(cellFormula, out formulaBangKhau);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                        0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(formulaSplit[1],
                        0) - 1, HTKKFile.ColumnLettersToIndex(formulaSplit[0]) - 1].Value = Math.Round(thuongTT, 0);
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(cellFormulaSplit[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(cellFormulaSplit[0]) - 1].Formula = "ROUND(AE55,0)";
                }

                // Fixed formulas on sheet 0: U56 and U57 are 5% of U55, U59 is U57 times U58/U55
                // halved (0 when U55 is 0), and U62 is U57 - U59 + U61 with a floor of 0. Example:
                // U55 2,000,000, U58 500,000 and U61 0 give U57 100,000, U59 12,500 and U62
                // 87,500.
                string cellFormula1 = "U_56";
                string[] shfd1 = cellFormula1.Split('_');
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(shfd1[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(shfd1[0]) - 1].Formula = "ROUND(U55*0.05,0)";

                cellFormula1 = "U_57";
                shfd1 = cellFormula1.Split('_');
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(shfd1[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(shfd1[0]) - 1].Formula = "ROUND(U55*0.05,0)";

                cellFormula1 = "U_59";
                shfd1 = cellFormula1.Split('_');
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(shfd1[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(shfd1[0]) - 1].Formula = "IF(U55<>0,ROUND(U57*(U58/U55)*0.5,0),0)";

                cellFormula1 = "U_62";
                shfd1 = cellFormula1.Split('_');
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(shfd1[1],
                    0) - 1, HTKKFile.ColumnLettersToIndex(shfd1[0]) - 1].Formula = "IF(U57-U59+U61>0,U57-U59+U61,0)";

                // E49 on sheet 0 gets the formula stored under "E_49" in dicFormulaTK, with "###"
                // replaced by sheet 1's name. This happens only when the cell at zero-based row
                // 44, column B of sheet 0 is true and sheet 1 is visible; otherwise E49's formula
                // is cleared.
                int[] cell1 = GeneralFunctions.ArrayCellId("E_49");
                int[] cell2 = GeneralFunctions.ArrayCellId("AJ_22");
                if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("B") - 1].Value) && winFpSpread.Sheets[1].Visible)
                {
                    string formulaAAAA = "";
                    dicFormulaTK.TryGetValue("E_49", out formulaAAAA);
                    winFpSpread.Sheets[0].Cells[cell1[1], cell1[0]].Formula = formulaAAAA.Replace("###", winFpSpread.Sheets[1].SheetName);
                }
                else
                {
                    winFpSpread.Sheets[0].Cells[cell1[1], cell1[0]].Formula = "";
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with this method's name and not rethrown, so the caller cannot
                // tell that the recalculation stopped part way.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
