/*
 * Recalculates the detail table on Sheets[1] after one cell edit, given as a 1-based row and
 * column, and then rewrites summary cells and formulas on Sheets[0]. An amount typed into AC or AD
 * is recorded in dicTongCT20a or dicTongCT20 under E text plus the Y and Z digits. Edits to Y, Z,
 * AB, G or F rederive AA, spread per-year totals back into AC and AD, and set V, W, AE and AS.
 * Rows whose AL key holds "_" are then rolled up into the "." row above them. When AB changes on a
 * "." row, the method runs itself again for each row below it. Class fields carry the dictionaries
 * and the dates dateNamDau and dateNamCuoi between steps. Any exception is logged and ends the
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;



namespace TAX.HTKK.Business
{
    public partial class CT20aReportLoader
    {
        /// <summary>
        /// iRow and iCol are 1-based: every Cells index subtracts 1 from them, while GetValueCustom
        /// receives them unchanged. Only Tables[0] of SheetInfos[1] is recalculated. Its
        /// DataLocationTemplateRowStart is a 1-based row, and RowsValues.Count sets how many rows
        /// each table-wide loop visits. The method returns nothing. Its results are cell writes on
        /// both sheets plus updates to class dictionaries and fields, so Sheets[0] and Sheets[1]
        /// must both exist.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView workSheet = winFpSpread.Sheets[1];
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[1].Tables[0];
                int batDaulapLai = tableInfo.Location.DataLocationTemplateRowStart;

                // ColumnLettersToIndex yields 1-based column numbers, which is why Cells indexing
                // subtracts 1 and why colTenDVi - 2 lands on column E.
                int colMSThue = HTKKFile.ColumnLettersToIndex("E");
                int colTenDVi = HTKKFile.ColumnLettersToIndex("F");
                int colSoHD = HTKKFile.ColumnLettersToIndex("G");
                int colStt = HTKKFile.ColumnLettersToIndex("H");
                int colNgayPHat = HTKKFile.ColumnLettersToIndex("I");
                int colNgayHHanh = HTKKFile.ColumnLettersToIndex("J");
                int colNgayKTinh = HTKKFile.ColumnLettersToIndex("K");
                int colKyQToan = HTKKFile.ColumnLettersToIndex("N");
                int colSoThang = HTKKFile.ColumnLettersToIndex("P");
                int colLoai = HTKKFile.ColumnLettersToIndex("S");
                int colSoThangTraTruoc = HTKKFile.ColumnLettersToIndex("T");
                int colSoThangPSinh = HTKKFile.ColumnLettersToIndex("U");
                int colHaoMon = HTKKFile.ColumnLettersToIndex("V");
                int colLKeHaoMon = HTKKFile.ColumnLettersToIndex("W");
                int colNguyenGiaQH = HTKKFile.ColumnLettersToIndex("X");
                int colThue20a = HTKKFile.ColumnLettersToIndex("Y");
                int colTonThue20a = HTKKFile.ColumnLettersToIndex("Z");
                int colQHTaiKyKe = HTKKFile.ColumnLettersToIndex("AA");
                int colNamDau = HTKKFile.ColumnLettersToIndex("AB");
                int colNamCuoi = HTKKFile.ColumnLettersToIndex("AC");
                int colTierNamDau = HTKKFile.ColumnLettersToIndex("AD");
                int colViTriBatDau = HTKKFile.ColumnLettersToIndex("AE");
                int colThue20 = HTKKFile.ColumnLettersToIndex("AF");
                int colTonThue20 = HTKKFile.ColumnLettersToIndex("AG");
                int colMaTSTD = HTKKFile.ColumnLettersToIndex("AI");
                int colSoLanPhanBo = HTKKFile.ColumnLettersToIndex("AJ");
                int colRan = HTKKFile.ColumnLettersToIndex("AL");

                // C20a
                string strNgayPS;
                string strNgayHH;
                string strNgayKT;
                string strMaSHieu;
                string strMSThue;
                string strKey;
                // These five texts are read once, before any write below. Later steps that use
                // them, such as the AC reset near the end, see AA as it was before this call
                // rederived it. The table-wide loops, by contrast, read AA from the sheet again
                // and so see the new value.
                strNgayPS = workSheet.Cells[(int)iRow - 1, colThue20a - 1].Text;
                strNgayHH = workSheet.Cells[(int)iRow - 1, colTonThue20a - 1].Text;
                strNgayKT = workSheet.Cells[(int)iRow - 1, colQHTaiKyKe - 1].Text;
                strMaSHieu = workSheet.Cells[(int)iRow - 1, colSoHD - 1].Text;
                strMSThue = workSheet.Cells[(int)iRow - 1, colMSThue - 1].Text;

                // The AL key decides each row's role below. A key with "_", such as "3_2", marks a
                // row whose head is 2 rows above and whose head key starts with "3.". A key with
                // ".", such as "3.2", marks a head whose 2 rows sit directly below it. Empty keys
                // and other keys take the plain path.
                strKey = GeneralFunctions.GetValueCustom(workSheet, (int)iRow, colRan, "0");
                double dSoThangAdd = 0;
                // The dictionary key joins E with the Y and Z digits: E "123", Y "01/03/2023" and
                // Z "31/12/2023" give "1230103202331122023". The loops below rebuild the same form
                // for each row to find that row's entry.
                string tongct20a = strMSThue + strNgayPS.Replace("/", "") + strNgayHH.Replace("/", "");
                // An amount entered in AC is stored as {E, AA, AC, 1}, with E and AA converted to
                // double. Nothing is stored when AA is empty. While an entry keeps flag 1 in
                // element 3, the totals below leave it out, and the write-back skips that row, so
                // the typed AC is not overwritten.
                if (iCol == colNamCuoi)
                {
                    if (!HTKKFormater.isNullString(strNgayKT))
                    {
                        string tmpValue = GeneralFunctions.GetValueCustom(workSheet, (int)iRow, colNamCuoi, "NumberCellType");

                        double[] objDetail = { 0, 0, 0, 0 };
                        objDetail[0] = ConvertHelpers.ConvertToDouble(strMSThue);
                        objDetail[1] = ConvertHelpers.ConvertToDouble(strNgayKT);
                        objDetail[2] = ConvertHelpers.ConvertToDouble(tmpValue);
                        objDetail[3] = 1;
                        AddOrUpdateDicArr(dicTongCT20a, tongct20a, objDetail);
                    }
                }

                // The AD edit is recorded the same way but in dicTongCT20, under the same key. The
                // AD write-back below checks the flag in this dictionary.
                if (iCol == colTierNamDau)
                {
                    if (!HTKKFormater.isNullString(strNgayKT))
                    {
                        string tmpValue = GeneralFunctions.GetValueCustom(workSheet, (int)iRow, colTierNamDau, "NumberCellType");
                        double[] objDetail = { 0, 0, 0, 0 };
                        objDetail[0] = ConvertHelpers.ConvertToDouble(strMSThue);
                        objDetail[1] = ConvertHelpers.ConvertToDouble(strNgayKT);
                        objDetail[2] = ConvertHelpers.ConvertToDouble(tmpValue);
                        objDetail[3] = 1;
                        AddOrUpdateDicArr(dicTongCT20, tongct20a, objDetail);
                    }
                }

                //check hop dong
                if (iCol == colThue20a)
                {
                    // The trimmed AI text is looked up in dicDMTTHopDong. When it is absent,
                    // TryGetValue leaves tthopdong null and AJ is cleared.
                    string[] tthopdong;
                    dicDMTTHopDong.TryGetValue(
                        workSheet.Cells[(int)iRow - 1, colMaTSTD - 1].Text.Trim(),
                        out tthopdong);

                    if (tthopdong != null)
                    {
                        // For category "01", AJ gets an identifier built from the tax office code,
                        // the tax code with "000" appended, the start date digits and the value in
                        // column E (colTenDVi - 2). For any other category AJ is cleared.
                        if (tthopdong[0] == "01")
                        {
                            string ngayps = workSheet.Cells[(int)iRow - 1, colThue20a - 1].Text.Replace("/", "");
                            string hdso = workSheet.Cells[(int)iRow - 1, colTenDVi - 2].Text;
                            workSheet.Cells[(int)iRow - 1, colSoLanPhanBo - 1].Text = TTinChung.maCQTNoiNop + "_" + TTinChung.mst + "000_" + ngayps + "_" + hdso;
                        }
                        else
                        {
                            workSheet.Cells[(int)iRow - 1, colSoLanPhanBo - 1].Text = "";
                        }
                    }
                    else
                    {
                        workSheet.Cells[(int)iRow - 1, colSoLanPhanBo - 1].Text = "";
                    }

                    // These are the year suffixes of Y and Z: the text after the last "/", or the
                    // whole text when there is none. AA takes Y's year only when Z's year is
                    // positive and equal to it. For example, 01/03/2023 to 31/12/2023 writes 2023,
                    // while 01/03/2023 to 28/02/2024 empties AA.
                    string nStartPS = strNgayPS.Substring(strNgayPS.LastIndexOf("/") + 1);
                    string nMaxPS = strNgayHH.Substring(strNgayHH.LastIndexOf("/") + 1);
                    if (ConvertHelpers.ConvertToInt(nMaxPS, 0) > 0 && ConvertHelpers.ConvertToInt(nMaxPS, 0) - ConvertHelpers.ConvertToInt(nStartPS, 0) == 0)
                    {
                        workSheet.Cells[(int)iRow - 1, colQHTaiKyKe - 1].Text = nStartPS;
                    }
                    else
                        workSheet.Cells[(int)iRow - 1, colQHTaiKyKe - 1].Text = "";

                    // Whenever Y or Z changes on a row with a non-empty AL key, that key is
                    // recorded in deletedContracts with the value "1".
                    if (!HTKKFormater.isNullString(strKey))
                        HTKKFile.AddOrUpdateDicStr(deletedContracts, strKey, "1");

                }
                else if (iCol == colTonThue20a)
                {
                    // This applies the same AA rule as the Y branch but without the positive-year
                    // test. Two suffixes that both convert to 0 therefore count as equal, and AA
                    // takes Y's suffix.
                    string nStartPS = strNgayPS.Substring(strNgayPS.LastIndexOf("/") + 1);
                    string nMaxPS = strNgayHH.Substring(strNgayHH.LastIndexOf("/") + 1);

                    if (ConvertHelpers.ConvertToInt(nMaxPS, 0) - ConvertHelpers.ConvertToInt(nStartPS, 0) == 0)
                    {
                        workSheet.Cells[(int)iRow - 1, colQHTaiKyKe - 1].Text = nStartPS;
                    }
                    else
                        workSheet.Cells[(int)iRow - 1, colQHTaiKyKe - 1].Text = "";

                    if (!HTKKFormater.isNullString(strKey))
                        HTKKFile.AddOrUpdateDicStr(deletedContracts, strKey, "1");
                }

                // The full recalculation runs for edits to Y, Z, AB, G or F. An edit to AC or AD
                // skips it and goes on to the AD formula step and the Sheets[0] totals.
                if (iCol == colThue20a || iCol == colTonThue20a || iCol == colNamDau || iCol == colSoHD || iCol == colTenDVi)
                {
                    string nStartPSS = strNgayPS.Substring(strNgayPS.LastIndexOf("/") + 1);
                    string nMaxPSS = strNgayHH.Substring(strNgayHH.LastIndexOf("/") + 1);

                    DateTime dStart = ConvertHelpers.ConvertToDateTime(strNgayPS, "dd/MM/yyyy");
                    DateTime dMax = ConvertHelpers.ConvertToDateTime(strNgayHH, "dd/MM/yyyy");

                    // dateNamDau and dateNamCuoi are class fields. They start as this row's dates,
                    // are replaced by a head row's dates for "_" keys, and later seed tmpdStart2
                    // and tmpdMax2 in the quarter totals.
                    dateNamDau = dStart;
                    dateNamCuoi = dMax;


                    // For a key such as "3_2", the first table row whose AL starts with "3."
                    // supplies the dates. AL is read with the 1-based row and the date cells with
                    // that row minus 1. When no row matches, this row's own dates stay.
                    if (strKey.IndexOf("_") > -1)
                    {
                        string[] arrTmp = strKey.Split('_');
                        for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            if (GeneralFunctions.GetValueCustom(workSheet, batDaulapLai + i, colRan, "0").StartsWith(arrTmp[0] + "."))
                            {

                                dateNamDau = ConvertHelpers.ConvertToDateTime(workSheet.Cells[batDaulapLai + i - 1, colThue20a - 1].Text, "dd/MM/yyyy");
                                dateNamCuoi = ConvertHelpers.ConvertToDateTime(workSheet.Cells[batDaulapLai + i - 1, colTonThue20a - 1].Text, "dd/MM/yyyy");
                                break;
                            }
                        }
                    }

                    double dGiaTri = 0;
                    double dGiaTri20a;
                    double dSoThang = (dMax - dStart).TotalDays;
                    DateTime dNgayKetThuc = dStart.AddDays(dSoThang);
                    double dSoThangConLai = (dMax - dNgayKetThuc).TotalDays;
                    dGiaTri = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(workSheet, (int)iRow, colNamDau, "NumberCellType"));
                    
                    // getValueCot20a receives this row's dates, the chosen head dates, AB and the
                    // key. Its result later becomes AE and AS after rounding. Its out value
                    // dSoThangAdd goes into AK and, multiplied by AB, into W.
                    dGiaTri20a = getValueCot20a(dStart, dMax, dateNamDau, dateNamCuoi, dGiaTri, strKey, out dSoThangAdd);

                    // GetDicCT20a runs before either dictionary is read, so both passes below work
                    // on the state it leaves.
                    GetDicCT20a(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                    Dictionary<string,double> dicTongTien = new Dictionary<string, double>();

                    // The first pass sums element 2 of the dicTongCT20a entries by "E#AA", built
                    // from elements 0 and 1. An entry counts only if some current table row's
                    // E+Y+Z key occurs inside its key, its array has 4 elements and its flag is
                    // not 1. For example, {123, 2023, 400, 0} and {123, 2023, 600, 0} give
                    // dicTongTien["123#2023"] = 1000.
                    foreach (KeyValuePair<string, double[]> item in dicTongCT20a)
                    {
                        var objDetail = item;
                        bool ok = false;
                        for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                        {
                            string nStartPSSD = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colThue20a - 1].Text;
                            string nMaxPSSD = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colTonThue20a - 1].Text;
                            string strMSThueD = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colMSThue - 1].Text;
                            string tongCT20aD = strMSThueD + nStartPSSD.Replace("/", "") + nMaxPSSD.Replace("/", "");
                            if (objDetail.Key.IndexOf(tongCT20aD) > -1)
                            {
                                ok = true;
                                break;
                            }
                        }


                        if (!ok) continue;

                        double[] objDetail2 = objDetail.Value;
                        if (objDetail2.Length != 4) continue;
                        if (objDetail2[3] == 1) continue;

                        // Both sides of this key pass through double: E "0123" becomes 123 and
                        // prints as "123". The write-back loop converts E the same way, so leading
                        // zeros do not break the match.
                        string strKKK = objDetail2[0].ToString() + "#" + objDetail2[1].ToString();
                        double dTmpD;
                        dicTongTien.TryGetValue(strKKK, out dTmpD);

                        AddOrUpdateDicStrDouble(dicTongTien,strKKK ,  dTmpD + objDetail2[2]);
                        
                    }

                    // The "E#AA" total is written into AC of each row, using AA as it stands on
                    // the sheet now. A row whose own entry has flag 1 keeps its AC. A total of 0
                    // or a missing key also leaves AC alone. An empty AA gives a key like "123#",
                    // which a double-built key never equals.
                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        string tmpMsThue = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colMSThue - 1].Text;
                        double dMsThue = ConvertHelpers.ConvertToDouble(tmpMsThue);
                        string strSoThang = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colQHTaiKyKe - 1].Text;

                        string nStartPSSD = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colThue20a - 1].Text;
                        string nMaxPSSD = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colTonThue20a - 1].Text;
                        string tongCT20aD = tmpMsThue + nStartPSSD.Replace("/", "") + nMaxPSSD.Replace("/", "");
                        string strKKK = dMsThue.ToString() + "#" + strSoThang;
                        double dTmpD;
                        dicTongTien.TryGetValue(strKKK, out dTmpD);
                        
                        double[] objDetail;
                        dicTongCT20a.TryGetValue(tongCT20aD, out objDetail);
                        if (objDetail != null && ConvertHelpers.ConvertToDouble(objDetail[3]) == 1)
                        {
                            continue;
                        }
                        else if (dTmpD > 0)
                            workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colNamCuoi - 1].Value = dTmpD;

                    }


                    // The second pass again sums element 2 of dicTongCT20a, but keyed by AA alone,
                    // so amounts with the same year add up across all E values. The row filter
                    // here matches only the Y and Z digits, without E. The totals go into AD, and
                    // the flag-1 skip for AD reads dicTongCT20.
                    Dictionary<string, double> dicTongTienC20 = new Dictionary<string, double>();

                    foreach (KeyValuePair<string, double[]> item in dicTongCT20a)
                    {
                        var objDetail = item;
                        bool ok = false;
                        for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                        {
                            string nStartPSSD = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colThue20a - 1].Text;
                            string nMaxPSSD = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colTonThue20a - 1].Text;
                            string strMSThueD = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colMSThue - 1].Text;
                            string tongCT20aD = nStartPSSD.Replace("/", "") + nMaxPSSD.Replace("/", "");
                            if (objDetail.Key.IndexOf(tongCT20aD) > -1)
                            {
                                ok = true;
                                break;
                            }
                        }


                        if (!ok) continue;

                        double[] objDetail2 = objDetail.Value;
                        if (objDetail2.Length != 4) continue;
                        if (objDetail2[3] == 1) continue;

                        string strKKK = objDetail2[1].ToString();
                        double dTmpD;
                        dicTongTienC20.TryGetValue(strKKK, out dTmpD);

                        AddOrUpdateDicStrDouble(dicTongTienC20, strKKK, dTmpD + objDetail2[2]);

                    }

                    // For example, entries with AA 2023 holding 400 and 600 give 1000. That total
                    // is written to AD of every row whose AA text is "2023" and whose dicTongCT20
                    // entry is not flagged 1.
                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        string tmpMsThue = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colMSThue - 1].Text;
                        double dMsThue = ConvertHelpers.ConvertToDouble(tmpMsThue);
                        string strSoThang = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colQHTaiKyKe - 1].Text;

                        string nStartPSSD = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colThue20a - 1].Text;
                        string nMaxPSSD = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colTonThue20a - 1].Text;
                        string tongCT20aD = tmpMsThue + nStartPSSD.Replace("/", "") + nMaxPSSD.Replace("/", "");
                        string strKKK = strSoThang;
                        double dTmpD;
                        dicTongTienC20.TryGetValue(strKKK, out dTmpD);

                        double[] objDetail;
                        dicTongCT20.TryGetValue(tongCT20aD, out objDetail);
                        if (objDetail != null && ConvertHelpers.ConvertToDouble(objDetail[3]) == 1)
                        {
                            continue;
                        }
                        else if (dTmpD > 0)
                            workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + j - 1, colTierNamDau - 1].Value = dTmpD;

                    }

                    workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = dSoThangAdd;

                    if (strKey.ToUpper() == "X") {
                        dateNamDau = ConvertHelpers.ConvertToDateTime(strNgayPS, "dd/MM/yyyy");
                        dateNamCuoi = ConvertHelpers.ConvertToDateTime(strNgayHH, "dd/MM/yyyy");
                    }

                    // AD is read after the write-back above, so any total just placed there
                    // counts. It decides between 0 and the rounded getValueCot20a result in the
                    // branches below.
                    double dGiaTri20 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(workSheet, (int)iRow, colTierNamDau, "NumberCellType"));

                    // For a "_" row, V becomes 0 and AE and AS first receive a formula. They then
                    // get a value from the same test done in code: 0 when AD is below 100000000,
                    // otherwise dGiaTri20a rounded.
                    if (strKey.IndexOf("_") > -1)
                    {
                        workSheet.Cells[(int)iRow - 1, colHaoMon - 1].Value = 0;
                        string strFormulaT = "IF(AD###<=100000000,0,AB###*AK###)";
                        workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Formula = strFormulaT.Replace("###", iRow.ToString());
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = strFormulaT.Replace("###", iRow.ToString());

                        if (dGiaTri20 < 100000000)
                        {
                            workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value = 0;
                            workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = 0;
                        }
                        else
                        {
                            workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value = Math.Round(dGiaTri20a, 0);
                            workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value;
                        }



                        // rowd is the head's 1-based row, so key "3_2" on row 15 gives 13. The
                        // head's suffix after a "." (which must not be its first character) is the
                        // number of rows summed: "3.2" adds the AE values of rows 14 and 15. The
                        // head's AE and AS become the rounded sum. Without such a head, nothing is
                        // summed.
                        string[] arrStr = strKey.Split('_');
                        int rowd = (int)iRow - ConvertHelpers.ConvertToInt(arrStr[1], 0);

                        string[] arrStr2 = null;


                        if (!HTKKFormater.isNullString(workSheet.Cells[rowd - 1, colRan - 1].Text) && (workSheet.Cells[rowd - 1, colRan - 1].Value).ToString().IndexOf(".") > 0)
                        {
                            arrStr2 = (workSheet.Cells[rowd - 1, colRan - 1].Value).ToString().Split('.');
                        }

                        if (arrStr2 != null)
                        {
                            int soLan = ConvertHelpers.ConvertToInt(arrStr2[1], 0);

                            HTKKCMCSheetInfo TTienCTroTruoc;

                            TTienCTroTruoc = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo TbCTroTruoc;
                            TbCTroTruoc = TTienCTroTruoc.Tables[0];
                            HTKKCMCDataLocation ViTriAct;
                            ViTriAct = TbCTroTruoc.Location;
                            int batDaulapLaiCTroTruoc = ViTriAct.DataLocationTemplateRowStart;

                            workSheet.Cells[rowd - 1, colViTriBatDau - 1].Value = 0;

                            double dSum = 0;
                            while (soLan > 0)
                            {
                                dSum = dSum + ConvertHelpers.ConvertToDouble(workSheet.Cells[rowd + soLan - 1, colViTriBatDau - 1].Value);

                                workSheet.Cells[rowd - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = workSheet.Cells[rowd - 1, colViTriBatDau - 1].Value;
                                soLan--;
                            }

                            workSheet.Cells[rowd - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(dSum, 0);
                            workSheet.Cells[rowd - 1, colViTriBatDau - 1].Value = Math.Round(dSum, 0);
                        }
                    }
                    else if (strKey.IndexOf(".") > -1)
                    {
                        // A "." row goes back to its own dates and gets V from the month count
                        // explained below. W becomes AB times dSoThangAdd, and the AE and AS
                        // formulas are cleared before the sum over its rows is written.
                        dateNamDau = ConvertHelpers.ConvertToDateTime(strNgayPS, "dd/MM/yyyy");
                        dateNamCuoi = ConvertHelpers.ConvertToDateTime(strNgayHH, "dd/MM/yyyy");

                        // The month count is the whole-month difference, plus 1 when the end day
                        // is 15 or more after the start day and minus 1 when it is 15 or more
                        // before it. 15/01/2023 to 10/07/2023 gives 6 + 0 = 6, and
                        // 01/01/2023 to 31/12/2023 gives 11 + 1 = 12.
                        workSheet.Cells[(int)iRow - 1, colHaoMon - 1].Value =
                            ((dMax.Year - dStart.Year) * 12 + dMax.Month - dStart.Month) + (dMax.Day - dStart.Day >= 15 ? 1 : (dMax.Day - dStart.Day <= -15 ? -1 : 0));

                        workSheet.Cells[(int)iRow - 1, colLKeHaoMon - 1].Value = dGiaTri * dSoThangAdd;
                        workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Formula = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";

                        // When AB changed on a head row, each of its soLan rows below receives the
                        // head's W and AB and is recalculated by a nested call for column Z. For
                        // example, "3.2" on row 13 recalculates row 15 and then row 14.
                        if (iCol == colNamDau)
                        {
                            string[] arrStr2;
                            arrStr2 = strKey.Split('.');

                            int soLan = ConvertHelpers.ConvertToInt(arrStr2[1], 0);

                            HTKKCMCSheetInfo TTienCTroTruoc;
                            TTienCTroTruoc = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo TbCTroTruoc;
                            TbCTroTruoc = TTienCTroTruoc.Tables[0];
                            HTKKCMCDataLocation ViTriAct;
                            ViTriAct = TbCTroTruoc.Location;
                            int batDaulapLaiCTroTruoc = ViTriAct.DataLocationTemplateRowStart;

                            while (soLan > 0)
                            {

                                workSheet.Cells[(int)iRow + soLan - 1, colLKeHaoMon - 1].Value = workSheet.Cells[(int)iRow - 1, colLKeHaoMon - 1].Value;
                                workSheet.Cells[(int)iRow + soLan - 1, colNamDau - 1].Value = workSheet.Cells[(int)iRow - 1, colNamDau - 1].Value;

                                // The nested call passes column Z, never AB, so it cannot recurse
                                // further. It does rerun the whole method, Sheets[0] totals
                                // included, once per row. Its own catch logs any failure, so this
                                // loop carries on.
                                CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo,
                                    iRow + soLan,
                                    colTonThue20a);

                                soLan--;
                            }
                        }


                        // After any nested calls, the head's AE and AS become the rounded sum of
                        // AE over the soLan rows below it. This is the same sum the "_" branch
                        // writes into a head row.
                        string[] arrStr = strKey.Split('.');

                        int soLan2 = ConvertHelpers.ConvertToInt(arrStr[1], 0);

                        HTKKCMCSheetInfo TTienCTroTruoc2;

                        TTienCTroTruoc2 = ToKhaiInfo.SheetInfos[1];
                        HTKKCMCTableInfo TbCTroTruoc2;
                        TbCTroTruoc2 = TTienCTroTruoc2.Tables[0];
                        HTKKCMCDataLocation ViTriAct2;
                        ViTriAct2 = TbCTroTruoc2.Location;

                        workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value = 0;

                        double dSum2 = 0;

                        while (soLan2 > 0)
                        {
                            dSum2 = dSum2 + ConvertHelpers.ConvertToDouble(workSheet.Cells[(int)iRow + soLan2 - 1, colViTriBatDau - 1].Value);
                            workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value;
                            soLan2--;
                        }

                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(dSum2, 0);
                        workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value = Math.Round(dSum2, 0);

                    }
                    else
                    {


                        // A row whose key has neither "_" nor "." gets V from the same month
                        // count. Its W becomes AB times dSoThangAdd only when G is not true. Its
                        // AE and AS lose their formulas and take 0 when AD is below 100000000,
                        // otherwise dGiaTri20a rounded.
                        workSheet.Cells[(int)iRow - 1, colHaoMon - 1].Value =
                            ((dMax.Year - dStart.Year) * 12 + dMax.Month - dStart.Month) + (dMax.Day - dStart.Day >= 15 ? 1 : (dMax.Day - dStart.Day <= -15 ? -1 : 0));


                        if (!ConvertHelpers.ConvertToBool(workSheet.Cells[(int)iRow - 1, colSoHD - 1].Value))
                            workSheet.Cells[(int)iRow - 1, colLKeHaoMon - 1].Value = dGiaTri * dSoThangAdd;

                        workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Formula = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";

                        if (dGiaTri20 < 100000000)
                        {
                            workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value = 0;
                            workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = 0;
                        }
                        else
                        {
                            workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value = Math.Round(dGiaTri20a, 0);
                            workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(dGiaTri20a, 0);
                        }
                    }

                    //Update dong moi nhat chi tiet
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // Every head row in the table, meaning any row with "." in AL, is summed
                        // again from the AE of its soLan following rows. Heads not touched by this
                        // edit therefore pick up AE values that changed above.
                        string kieuHienTai = GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colRan, "0");
                        if (kieuHienTai.IndexOf(".") > -1)
                        {
                            string[] arrStr = kieuHienTai.Split('.');

                            int soLan = ConvertHelpers.ConvertToInt(arrStr[1], 0);

                            HTKKCMCSheetInfo TTienCTroTruoc = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo TbCTroTruoc = TTienCTroTruoc.Tables[0];
                            HTKKCMCDataLocation ViTriAct = TbCTroTruoc.Location;
                            int batDaulapLaiCTroTruoc = ViTriAct.DataLocationTemplateRowStart;


                            workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colViTriBatDau - 1].Value = 0;

                            double dSum = 0;
                            while (soLan > 0)
                            {
                                dSum = dSum + ConvertHelpers.ConvertToDouble(workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i + soLan - 1, colViTriBatDau - 1].Value);

                                workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colViTriBatDau - 1].Value;

                                soLan--;
                            }

                            workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(dSum, 0);
                            workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colViTriBatDau - 1].Value = Math.Round(dSum, 0);
                        }
                    }

                    // With no year in AA, or with G true, AC is 0 for this row. Empty G text counts
                    // as false. Convert.ToBoolean accepts only "True"/"False" text; anything else
                    // throws, and the outer catch logs and skips all remaining steps.
                    if (HTKKFormater.isNullString(strNgayKT) || (!HTKKFormater.isNullString(strMaSHieu) && Convert.ToBoolean(strMaSHieu)))
                    {
                        workSheet.Cells[(int)iRow - 1, colNamCuoi - 1].Value = 0;
                        dGiaTri20a = 0;
                    }

                    // When the edited row's G is not true, W is rebuilt for every group in the
                    // table. A group starts at a row whose G is true and runs until the next such
                    // row or the table's end. dicDong maps group numbers 1, 2 and so on to those
                    // start offsets. Convert.ToBoolean treats a null G value as false.
                    if (!ConvertHelpers.ConvertToBool(workSheet.Cells[(int)iRow - 1, colSoHD - 1].Value))
                    {
                        // These are starting values for a group's head dates. Both head years must
                        // be later than 1990 for the group's sum to be built.
                        DateTime d19890101 = new DateTime(1990, 1, 1);
                        DateTime d19890102 = new DateTime(1990, 1, 1);
                        DateTime dnhienthoi = new DateTime(1990, 1, 1);

                        double dCongTien = 0;
                        int istt = 0;
                        String tmpNam = "";
                        String tmpNam2 = "";
                        HTKKCMCTableInfo tmpTb = ToKhaiInfo.SheetInfos[1].Tables[0];
                        int iDongActive = tmpTb.Location.DataLocationTemplateRowStart;
                        int sstt = 0;
                        int iDongMax = 0;
                        string strSoHD = "";
                        isLienTiep = true;

                        Dictionary<int, int> dicDong = new Dictionary<int, int>();

                        for (int i = sstt; i < tmpTb.RowsValues.Count; i++)
                        {
                            iDongMax = i;

                            if (Convert.ToBoolean(workSheet.Cells[iDongActive + i - 1, colSoHD - 1].Value))
                            {
                                sstt++;
                                dicDong.Add(sstt, iDongMax);
                            }
                        }

                        // Group k runs from its start offset to group k+1's start. When there is
                        // no next group, TryGetValue yields 0 and the range falls back to the row
                        // count; a later group can never start at offset 0. Only the first row of
                        // a range has G true, so the head loop takes that row's Y and Z dates.
                        foreach (KeyValuePair<int, int> item in dicDong)
                        {
                            int iDongMaxTmp = 0;
                            dicDong.TryGetValue(item.Key + 1, out iDongMaxTmp);

                            for (int i = item.Value; i < (iDongMaxTmp > 0 ? iDongMaxTmp : tmpTb.RowsValues.Count); i++)
                            {
                                if (Convert.ToBoolean(workSheet.Cells[iDongActive + i - 1, colSoHD - 1].Value))
                                {
                                    d19890101 = ConvertHelpers.ConvertToDateTime(workSheet.Cells[iDongActive + i - 1, colThue20a - 1].Text, "dd/MM/yyyy");
                                    d19890102 = ConvertHelpers.ConvertToDateTime(workSheet.Cells[iDongActive + i - 1, colTonThue20a - 1].Text, "dd/MM/yyyy");
                                    continue;
                                }
                            }

                            dCongTien = 0;

                            // This sums AK times AB over the group's rows that have G false and AL
                            // empty or holding "_" after its first character. Each such row must
                            // also have a Y year no earlier than the head's and a Z year no later.
                            // For example, a head spanning 2023 to 2024 with rows (AK 12, AB
                            // 1000000) and (AK 6, AB 2000000) gives 24000000.
                            if (d19890101.Year > 1990 && d19890102.Year > 1990)
                            {
                                for (int i = item.Value; i < (iDongMaxTmp > 0 ? iDongMaxTmp : tmpTb.RowsValues.Count); i++)
                                {
                                    string str1 = workSheet.Cells[iDongActive + i - 1, colRan - 1].Text;

                                    // cac dong duoi cua chi tiet khi cac cot C18 , C19 la trong va khong dong phan bo
                                    if ((HTKKFormater.isNullString(str1) || (!HTKKFormater.isNullString(str1) && str1.IndexOf("_") > 0)) && !Convert.ToBoolean(workSheet.Cells[iDongActive + i - 1, colSoHD - 1].Value))
                                    {
                                        if (ConvertHelpers.ConvertToDateTime(workSheet.Cells[iDongActive + i - 1, colThue20a - 1].Text, "dd/MM/yyyy").Year >= d19890101.Year
                                            && ConvertHelpers.ConvertToDateTime(workSheet.Cells[iDongActive + i - 1, colTonThue20a - 1].Text, "dd/MM/yyyy").Year <= d19890102.Year)
                                            dCongTien += ConvertHelpers.ConvertToDouble(workSheet.Cells[iDongActive + i - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value)
                                                * ConvertHelpers.ConvertToDouble(workSheet.Cells[iDongActive + i - 1, colNamDau - 1].Value);

                                    }
                                }
                            }

                            // The rounded sum goes into W of every row in the group whose years
                            // fall inside the head's range, the head itself included. When the
                            // head years are not after 1990, the sum stays 0 and is still written
                            // to the rows that pass the year test.
                            for (int i = item.Value; i < (iDongMaxTmp > 0 ? iDongMaxTmp : tmpTb.RowsValues.Count); i++)
                            {
                                if (ConvertHelpers.ConvertToDateTime(workSheet.Cells[iDongActive + i - 1, colThue20a - 1].Text, "dd/MM/yyyy").Year >= d19890101.Year
                                        && ConvertHelpers.ConvertToDateTime(workSheet.Cells[iDongActive + i - 1, colTonThue20a - 1].Text, "dd/MM/yyyy").Year <= d19890102.Year)
                                    workSheet.Cells[iDongActive + i - 1, colLKeHaoMon - 1].Value = Math.Round(dCongTien, 0);
                            }
                        }
                    }
                }

                // An edit to AD gives AE a formula. With AL set, a "." as AL's 2nd or 3rd
                // character (as in "3.2" or "12.4") copies AS. Otherwise AE is 0 when AC is at
                // most 100000000, else AB*AK. With AL empty, AE is AB*AK when AA is set and AD
                // exceeds 100000000, else 0. Each "###" becomes the row number.
                if (iCol == colTierNamDau)
                {

                    string strF20a;
                    strF20a = "IF(LEN(AL###)>0,IF(OR(MID(AL###,2,1)=\".\",MID(AL###,3,1)=\".\"),AS###,IF(AC###<=100000000,0,AB###*AK###)),IF(LEN(AA###)>0,IF(AD###<=100000000,0,AB###*AK###),0))";
                    strF20a = strF20a.Replace("###", iRow.ToString());
                    workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Formula = strF20a;

                    string cl1 = GeneralFunctions.GetValueCustom(workSheet, (int)iRow, HTKKFile.ColumnLettersToIndex("AK"), "NumberCellType");
                    string cl2 = GeneralFunctions.GetValueCustom(workSheet, (int)iRow, colNamDau, "NumberCellType");
                    string cl3 = GeneralFunctions.GetValueCustom(workSheet, (int)iRow, colTierNamDau, "NumberCellType");
                    
                    // A "_" row does not keep that formula. V becomes 0 and AE and AS get fixed
                    // values: 0 when AD is below 100000000, otherwise AK times AB rounded, so AK
                    // 12 and AB 10000000 give 120000000. The head row named by the key is then
                    // summed again, with its formulas cleared before its value is written.
                    if (strKey.IndexOf("_") > -1)
                    {

                        workSheet.Cells[(int)iRow - 1, colHaoMon - 1].Value = 0;

                        workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Formula = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";
                        if (ConvertHelpers.ConvertToDouble(cl3) < 100000000)
                        {
                            workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value = 0;
                            workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = 0;
                        }
                        else
                        {
                            workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value = Math.Round(
                                ConvertHelpers.ConvertToDouble(cl1) * ConvertHelpers.ConvertToDouble(cl2), 0);

                            workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value;
                        }

                        string[] arrStr = strKey.Split('_');
                        int rowd = (int)iRow - ConvertHelpers.ConvertToInt(arrStr[1], 0);

                        string[] arrStr2 = null;

                        if (!HTKKFormater.isNullString(workSheet.Cells[rowd - 1, colRan - 1].Text) && (workSheet.Cells[rowd - 1, colRan - 1].Value).ToString().IndexOf(".") > 0)
                        {
                            arrStr2 = (workSheet.Cells[rowd - 1, colRan - 1].Value).ToString().Split('.');
                        }

                        if (arrStr2 != null)
                        {
                            int soLan = ConvertHelpers.ConvertToInt(arrStr2[1], 0);

                            HTKKCMCSheetInfo TTienCTroTruoc;

                            TTienCTroTruoc = ToKhaiInfo.SheetInfos[1];
                            HTKKCMCTableInfo TbCTroTruoc;
                            TbCTroTruoc = TTienCTroTruoc.Tables[0];
                            HTKKCMCDataLocation ViTriAct;
                            ViTriAct = TbCTroTruoc.Location;
                            int batDaulapLaiCTroTruoc = ViTriAct.DataLocationTemplateRowStart;

                            workSheet.Cells[rowd - 1, colViTriBatDau - 1].Value = 0;

                            double dSum = 0;
                            while (soLan > 0)
                            {
                                dSum = dSum + ConvertHelpers.ConvertToDouble(workSheet.Cells[rowd + soLan - 1, colViTriBatDau - 1].Value);

                                workSheet.Cells[rowd - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = workSheet.Cells[rowd - 1, colViTriBatDau - 1].Value;
                                soLan--;
                            }

                            workSheet.Cells[rowd - 1, colViTriBatDau - 1].Formula = "";
                            workSheet.Cells[rowd - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";
                            workSheet.Cells[rowd - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(dSum, 0);
                            workSheet.Cells[rowd - 1, colViTriBatDau - 1].Value = Math.Round(dSum, 0);

                        }

                    }
                }

                // A row with no AL key and an empty AA gets the value 0 in AE, whatever was set
                // for it above.
                if (HTKKFormater.isNullString(strKey) && HTKKFormater.isNullString(workSheet.Cells[(int)iRow - 1, colQHTaiKyKe - 1].Text))
                    workSheet.Cells[(int)iRow - 1, colViTriBatDau - 1].Value = 0;


                // For quarter periods (KieuKy "Q"), cell B47 on Sheets[0] is read through
                // ArrayCellId, which returns [column, row]. Its value decides whether U54 and U55
                // round the AE totals or the AF totals built below.
                if (PeriodInfo.KieuKy.Equals("Q"))   // Quy
                {

                    int[] dthong = GeneralFunctions.ArrayCellId("B_47");
                    bool isDieuChinh = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[dthong[1], dthong[0]].Value);

                    double tmpCDau = 0;
                    double tmpCCuoi = 0;

                    double tmnpStart = 0;
                    double tmpGiaTri = 0;
                    double tmpDaCo = 0;
                    Dictionary<string, double> tmpCongNam = new Dictionary<string, double>();
                    Dictionary<string, double> tmpCongThang = new Dictionary<string, double>();
                    bool shouldStart = false;
                    bool startNam = false;
                    bool startThang = false;

                    // The period bounds come from PeriodInfo. tmpdStart2 and tmpdMax2 begin as the
                    // date fields set earlier and switch to each "." row's dates as the loop
                    // reaches them.
                    DateTime tmpdStart = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                    DateTime tmpdMax = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
            
                    DateTime tmpdStart2 = dateNamDau;
                    DateTime tmpdMax2 = dateNamCuoi;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string kieuHienTai = GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colRan, "0");
                        string tmpMsThue = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colMSThue - 1].Text;
                        string strSoThang = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colQHTaiKyKe - 1].Text;
                        DateTime dStartTmp = ConvertHelpers.ConvertToDateTime(workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colThue20a - 1].Text, "dd/MM/yyyy");
                        DateTime dMaxTmp = ConvertHelpers.ConvertToDateTime(workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colTonThue20a - 1].Text, "dd/MM/yyyy");
                        double soTienC20a = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colNamCuoi, "NumberCellType"));
                        double dSG = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colNamDau, "NumberCellType"));
                        double vitriluu = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colViTriBatDau, "NumberCellType"));
                        double ton = 0;
                        bool isTinh = true;
                        // Reaching a "." row also clears shouldStart when tmpCongNam holds no
                        // value yet for that row's E text. The next qualifying row is then priced
                        // again.
                        if (!HTKKFormater.isNullString(kieuHienTai) && kieuHienTai.IndexOf(".") > -1)
                        {
                            tmpdStart2 = dStartTmp;
                            tmpdMax2 = dMaxTmp;

                            tmpDaCo = 0;
                            tmpCongNam.TryGetValue(tmpMsThue, out tmpDaCo);
                            if (tmpDaCo == 0)
                                shouldStart = false;
                        }

                        // Only "_" rows and rows without an AL key are counted, and only when AA
                        // is set.
                        if (!HTKKFormater.isNullString(kieuHienTai) && kieuHienTai.IndexOf("_") == -1)
                            isTinh = false;

                        if (HTKKFormater.isNullString(strSoThang))
                            isTinh = false;

                        if (isTinh)
                        {


                            // A counted row that covers the whole period, starting on or before
                            // its first day and ending on or after its last, prices the period
                            // once through getValueCot20a. It is not priced again until
                            // shouldStart is cleared. A counted row lying fully inside the period
                            // adds its AC to tmnpStart, which becomes AE54.
                            if ((DateTime.Compare(dStartTmp, tmpdStart) <= 0))
                            {
                                if (DateTime.Compare(tmpdMax, dMaxTmp) <= 0)
                                {
                                    if (!shouldStart)
                                    {
                                        tmpGiaTri = getValueCot20a(tmpdStart, tmpdMax, tmpdStart2, tmpdMax2, dSG,
                                            kieuHienTai,
                                            out ton);
                                        AddOrUpdateDicStrDouble(tmpCongNam, tmpMsThue, tmpGiaTri);
                                        shouldStart = true;
                                    }


                                }
                            }

                            if (DateTime.Compare(dStartTmp, tmpdStart) >= 0
                               && DateTime.Compare(dMaxTmp, tmpdMax) <= 0)
                            {
                                tmnpStart += soTienC20a;

                            }
                        }

                        // Independently of isTinh, the first row for each E text whose dates match
                        // the period exactly stores its AE in tmpCongThang. A stored 0 can be
                        // replaced by a later row. The sum over all E texts becomes AE55.
                        tmpDaCo = 0;
                        tmpCongThang.TryGetValue(tmpMsThue, out tmpDaCo);

                        if (DateTime.Compare(dStartTmp, tmpdStart) == 0 &&
                            DateTime.Compare(tmpdMax, dMaxTmp) == 0
                            && tmpDaCo == 0)
                        {
                            tmpDaCo = 0;
                            tmpCongThang.TryGetValue(tmpMsThue, out tmpDaCo);

                            AddOrUpdateDicStrDouble(tmpCongThang, tmpMsThue, vitriluu);
                        }


                    }

                    

                    foreach (KeyValuePair<string, double> item in tmpCongNam)
                    {
                        var objDetail = item;
                        tmpCDau = objDetail.Value + tmpCDau;
                    }

                    foreach (KeyValuePair<string, double> item in tmpCongThang)
                    {
                        var objDetail = item;
                        tmpCCuoi = objDetail.Value + tmpCCuoi;
                    }

                    // Cell ids such as "AE_54" split into column letters and a 1-based row, and
                    // both become 0-based indexes. AE54's formula is cleared before its value is
                    // set. U54 gets ROUND(AE54,0) only when B47 is false, and AE55 and U55 are
                    // handled the same way.
                    string vitri9 = "AE_54";
                    string vitri99 = "U_54";
                    string[] arr99 = vitri99.Split('_');
                    string[] arr999 = vitri9.Split('_');

                    string tmpVitri9 = "";
                    dicFormulaTK.TryGetValue(vitri99, out tmpVitri9);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Value = Math.Round(tmnpStart, 0);
                    if (!isDieuChinh)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr99[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr99[0]) - 1].Formula = "ROUND(AE54,0)"; 

                    vitri9 = "AE_55";
                    vitri99 = "U_55";
                    arr99 = vitri99.Split('_');
                    arr999 = vitri9.Split('_');
                    tmpVitri9 = "";
                    dicFormulaTK.TryGetValue(vitri99, out tmpVitri9);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Value = Math.Round(tmpCCuoi, 0);
                    if (!isDieuChinh)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr99[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr99[0]) - 1].Formula = "ROUND(AE55,0)";


                    // In the second quarter pass, tmpCongNam collects AC per AA text. tmpCCuoi
                    // adds the AE of rows with an empty AA and of rows with an AA but no AL key.
                    // Their totals go into AF54 and AF55, which U54 and U55 round only when B47 is
                    // true.
                    tmpCongNam = new Dictionary<string, double>();
                    tmpCongThang = new Dictionary<string, double>();
                    tmpCDau = 0;
                    tmpCCuoi = 0;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string kieuHienTai = GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colRan, "0");
                        string tmpMsThue = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colMSThue - 1].Text;
                        string strSoThang = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colQHTaiKyKe - 1].Text;
                        DateTime dStartTmp = ConvertHelpers.ConvertToDateTime(workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colThue20a - 1].Text, "dd/MM/yyyy");
                        DateTime dMaxTmp = ConvertHelpers.ConvertToDateTime(workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colTonThue20a - 1].Text, "dd/MM/yyyy");
                        double soTienC20a = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colNamCuoi, "NumberCellType"));
                        double soTienC20a1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colViTriBatDau, "NumberCellType"));
                        double ton = 0;
                        if (!HTKKFormater.isNullString(strSoThang))
                        {
                            AddOrUpdateDicStrDouble(tmpCongNam, strSoThang, soTienC20a);
                            if (HTKKFormater.isNullString(kieuHienTai))
                                tmpCCuoi = soTienC20a1 + tmpCCuoi;
                        }
                        else
                        {
                            tmpCCuoi = soTienC20a1 + tmpCCuoi;
                        }

                    }

                    foreach (KeyValuePair<string, double> item in tmpCongNam)
                    {
                        var objDetail = item;
                        tmpCDau = objDetail.Value + tmpCDau;
                    }

                    vitri9 = "AF_54";
                    vitri99 = "U_54";
                    arr99 = vitri99.Split('_');
                    arr999 = vitri9.Split('_');

                    tmpVitri9 = "";
                    dicFormulaTK.TryGetValue(vitri99, out tmpVitri9);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Value = Math.Round(tmpCDau, 0);
                    if (isDieuChinh)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr99[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr99[0]) - 1].Formula = "ROUND(AF54,0)"; 


                    vitri9 = "AF_55";
                    vitri99 = "U_55";
                    arr99 = vitri99.Split('_');
                    arr999 = vitri9.Split('_');
                    tmpVitri9 = "";
                    dicFormulaTK.TryGetValue(vitri99, out tmpVitri9);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Value = Math.Round(tmpCCuoi, 0);
                    if (isDieuChinh)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr99[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr99[0]) - 1].Formula = "ROUND(AF55,0)"; 



                }
                else
                {

                    // For other periods, only rows whose AA equals PeriodInfo.Nam count. Their AC
                    // values are stored per E text and summed into AE54, and their AE values are
                    // summed into AE55. Here U54 and U55 always round the AE cells.
                    Dictionary<string, double> tmpCongNam = new Dictionary<string, double>();
                    Dictionary<string, double> tmpCongThang = new Dictionary<string, double>();

                    DateTime tmpdStart = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                    DateTime tmpdMax = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");

                    double tmpCDau = 0;
                    double tmpCCuoi = 0;

                    string tmpTest = PeriodInfo.Nam;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string kieuHienTai = GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colRan, "0");
                        string tmpMsThue = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colMSThue - 1].Text;
                        string strSoThang = workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colQHTaiKyKe - 1].Text;
                        DateTime dStartTmp = ConvertHelpers.ConvertToDateTime(workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colThue20a - 1].Text, "dd/MM/yyyy");
                        DateTime dMaxTmp = ConvertHelpers.ConvertToDateTime(workSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, colTonThue20a - 1].Text, "dd/MM/yyyy");
                        double soTienC20a = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colNamCuoi, "NumberCellType"));
                        double dSG = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colNamDau, "NumberCellType"));
                        double soTienC20a1 = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(workSheet, tableInfo.Location.DataLocationTemplateRowStart + i, colViTriBatDau, "NumberCellType"));
                        double ton = 0;

                        if (HTKKFormater.isNullString(strSoThang) || (!HTKKFormater.isNullString(strSoThang) && !strSoThang.Equals(tmpTest)))
                        {
                            continue;
                        }
                        else
                        {
                            if (!HTKKFormater.isNullString(strSoThang))
                            {
                                AddOrUpdateDicStrDouble(tmpCongNam, tmpMsThue, soTienC20a);
                            }
                            tmpCCuoi = soTienC20a1 + tmpCCuoi;

                        }

                    }

                    foreach (KeyValuePair<string, double> item in tmpCongNam)
                    {
                        var objDetail = item;
                        tmpCDau = objDetail.Value + tmpCDau;
                    }

                    string vitri9 = "AE_54";
                    string vitri99 = "U_54";
                    string[] arr99 = vitri99.Split('_');
                    string[] arr999 = vitri9.Split('_');

                    string tmpVitri9 = "";
                    dicFormulaTK.TryGetValue(vitri99, out tmpVitri9);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Value = Math.Round(tmpCDau, 0);
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr99[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr99[0]) - 1].Formula = "ROUND(AE54,0)";

                    vitri9 = "AE_55";
                    vitri99 = "U_55";
                    arr99 = vitri99.Split('_');
                    arr999 = vitri9.Split('_');
                    tmpVitri9 = "";
                    dicFormulaTK.TryGetValue(vitri99, out tmpVitri9);

                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr999[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr999[0]) - 1].Value = Math.Round(tmpCCuoi, 0);
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arr99[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arr99[0]) - 1].Formula = "ROUND(AE55,0)";
                }

                // These U formulas are rewritten on every call, whatever the period type. For
                // example, U55 at 2000000 gives U56 and U57 of 100000. With U58 at 1000000 and U61
                // at 0, U59 = ROUND(100000*0.5*0.5) = 25000 and U62 = 75000. U62 never drops below
                // 0.
                string msg2 = "U_56";
                string[] arrMsg = msg2.Split('_');

                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrMsg[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrMsg[0]) - 1].Formula = "ROUND(U55*0.05,0)";

                msg2 = "U_57";
                arrMsg = msg2.Split('_');
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrMsg[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrMsg[0]) - 1].Formula = "ROUND(U55*0.05,0)";

                msg2 = "U_59";
                arrMsg = msg2.Split('_');
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrMsg[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrMsg[0]) - 1].Formula = "IF(U55<>0,ROUND(U57*(U58/U55)*0.5,0),0)";

                msg2 = "U_62";
                arrMsg = msg2.Split('_');
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrMsg[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrMsg[0]) - 1].Formula = "IF(U57-U59+U61>0,U57-U59+U61,0)";
            
                
               // Giam phan bo tu ket chuyen
                int[] arrViTriE49 = GeneralFunctions.ArrayCellId("E_49");
                int[] arrViTriAJ = GeneralFunctions.ArrayCellId("AJ_22");
                // E49 takes the dicFormulaTK "E_49" formula, with "###" replaced by Sheets[1]'s
                // name, only when B45 (row index 44) on Sheets[0] is true and Sheets[1] is
                // visible. Otherwise its formula is cleared. A missing entry leaves strF20a null,
                // so Replace throws and the catch logs it.
                if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("B") - 1].Value) && winFpSpread.Sheets[1].Visible)
                {
                    string strF20a = "";
                    dicFormulaTK.TryGetValue("E_49", out strF20a);
                    winFpSpread.Sheets[0].Cells[arrViTriE49[1], arrViTriE49[0]].Formula
                        = strF20a.Replace("###", winFpSpread.Sheets[1].SheetName);
                                    
                }
                else
                {
                    winFpSpread.Sheets[0].Cells[arrViTriE49[1], arrViTriE49[0]].Formula = "";
                }
                
            }

            catch (Exception ex)
            {
                // Any exception is logged under this method's name and ends the call. Cells
                // already written before the failure stay as they are.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }



        }



    }
}
