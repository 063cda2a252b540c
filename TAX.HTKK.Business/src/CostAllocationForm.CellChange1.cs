/*
 * Recalculates the allocation table on sheet 1 of the spread after one of its cells changes, then
 * refreshes the summary cells on sheet 0 that depend on it. CellChange_1 reads the edited row and
 * updates shared dictionaries and that row's derived columns, choosing what to do by which column
 * changed. It then rebuilds increase and decrease totals across all rows and rewrites the sheet-0
 * totals in AE54/AE55 or AF54/AF55 and the U-column formulas. Rows are linked through their column
 * AL codes: a code with "." marks a head row followed by a given number of rows, and a code with
 * "_" points back to its head. Editing one row can therefore rewrite its head or, through a
 * recursive call, the rows after it. Class fields such as dicTongCT20a, dicTongCT20, dicHDXoa,
 * dateNamDau, dateNamCuoi and isLienTiep carry state from one call to the next.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CostAllocationForm
    {
        /// <summary>
        /// Handles a change to the cell at 1-based (iRow, iCol) of sheet 1. iCol is compared with
        /// the column indices below to pick which blocks run, and one change can run several of
        /// them; for example, a change in Z runs the AA update, the allocation recompute, the
        /// default reset and the totals. Every call that doesn't throw ends by rewriting the
        /// sheet-0 totals and formulas, whatever column changed.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Any exception is logged by the catch at the end and not rethrown. Cells written
            // before the failure keep their new values, and the remaining steps are skipped.
            try
            {
                #region colIndex
                // Sheet 1 holds the allocation table. ToKhaiInfo.SheetInfos uses the same index,
                // so its first table gives the first data row and the row count used by every loop
                // below.
                int iSheet = 1;
                SheetView sheet = winFpSpread.Sheets[iSheet];
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[iSheet].Tables[0];
                // rowBegin is a 1-based sheet row. Direct Cells access subtracts 1 from it, while
                // GeneralFunctions.GetValueCustom receives it unchanged, the same way iRow and the
                // column indices are passed.
                int rowBegin = tableInfo.Location.DataLocationTemplateRowStart;
                // Column positions are fixed letters converted to indices that the code treats as
                // 1-based, hence the "- 1" on every Cells access. The formula strings further down
                // name the same columns by letter (AB, AC, AD, AK, AL, AS), so moving a column
                // means changing both the index here and those strings.
                int imaTaiSanCot = HTKKFile.ColumnLettersToIndex("E");//Mã TS
                int iHopDongCot = HTKKFile.ColumnLettersToIndex("F");//Số HĐ
                int iBanNhapCot = HTKKFile.ColumnLettersToIndex("G");
                int iNgayHoaDonCot=HTKKFile.ColumnLettersToIndex("H");
                int iNgayDuaVaoSuDungCot = HTKKFile.ColumnLettersToIndex("I");
                int iTuNgayTBSXKDCot = HTKKFile.ColumnLettersToIndex("J");
                int iDenNgayTBSXKDCot = HTKKFile.ColumnLettersToIndex("K");
                int iChiPhiMuaCot = HTKKFile.ColumnLettersToIndex("N");
                int iSoLuongPhanBoCot = HTKKFile.ColumnLettersToIndex("P");
                int iChietKhauCot = HTKKFile.ColumnLettersToIndex("S");
                int iMucPhanBo = HTKKFile.ColumnLettersToIndex("T");
                int iSoThangKhauHaoCot = HTKKFile.ColumnLettersToIndex("U");
                int iKyKeKhaiCot = HTKKFile.ColumnLettersToIndex("V");
                int iPhanBoTamThoiCot = HTKKFile.ColumnLettersToIndex("W");//PB tạm thời
                int iPhanBoCot = HTKKFile.ColumnLettersToIndex("X");
                int iTuNgayPhanBoCot = HTKKFile.ColumnLettersToIndex("Y");//Từ ngày tính phân bổ
                int iDenNgayPhanBoCot = HTKKFile.ColumnLettersToIndex("Z");//Đến ngày tính phân bổ
                int iTrangThaiCot = HTKKFile.ColumnLettersToIndex("AA");
                int iThangPhanBoCot = HTKKFile.ColumnLettersToIndex("AB");
                int iPhatSinhTangTrong20ACot = HTKKFile.ColumnLettersToIndex("AC");//Phát sinh tăng
                int iPhatSinhGiamTrong20ACot = HTKKFile.ColumnLettersToIndex("AD");//Giảm trong kỳ
                int iGiaTriPhanBoCot = HTKKFile.ColumnLettersToIndex("AE"); //Giá trị phân bổ CT20A
                int iTenCot = HTKKFile.ColumnLettersToIndex("AF");
                int iGiamCot = HTKKFile.ColumnLettersToIndex("AG");
                int iToKhaiLanSauCot = HTKKFile.ColumnLettersToIndex("AI");//Hợp đồng
                int iKeKhaiLanDau = HTKKFile.ColumnLettersToIndex("AJ");
                int iMaCot = HTKKFile.ColumnLettersToIndex("AL");//Mã
                #endregion
                // These values are read once, before this call writes anything. The blocks that
                // rewrite AA for a change in Y or Z do not refresh trangThai, so later checks on
                // trangThai see the value from before the edit.
                string tuNgay = sheet.Cells[(int)iRow - 1, iTuNgayPhanBoCot - 1].Text;
                string denNgay = sheet.Cells[(int)iRow - 1, iDenNgayPhanBoCot - 1].Text;
                string trangThai = sheet.Cells[(int)iRow - 1, iTrangThaiCot - 1].Text;
                string maHangHoa = sheet.Cells[(int)iRow - 1, iBanNhapCot - 1].Text;
                string maTaiSan = sheet.Cells[(int)iRow - 1, imaTaiSanCot - 1].Text;
                double total20a = 0;
                // maMuaTang is the row's AL code and picks the branches below: empty, "X",
                // containing "_" or containing "." each get different handling. With "." the part
                // after the dot counts the following rows, so a head at row 20 with "3.2" covers
                // rows 21 and 22. With "_" the part after the underscore is how far back the head
                // is, so row 22 with "3_2" points to row 20.
                string maMuaTang = GeneralFunctions.GetValueCustom(sheet, (int)iRow, iMaCot, "0");
                // strKey pairs an asset code with its allocation period, so an increase and a
                // decrease of the same asset over the same period share one key. The slashes are
                // dropped: asset "5" with Y and Z in dd/MM/yyyy form gives "5" followed by the
                // eight digits of each date.
                string strKey = maTaiSan + tuNgay.Replace("/", "") + denNgay.Replace("/", "");//Xác định tăng giảm cùng mã
                double tyLePhanBo = 0;
                #region Tính CT 20A
                //Chọn vào ô Phát sinh tăng
                if (iCol == iPhatSinhTangTrong20ACot)
                {
                    if (!HTKKFormater.isNullString(trangThai))
                    {
                        string maTang = GeneralFunctions.GetValueCustom(sheet, (int)iRow, iPhatSinhTangTrong20ACot, "NumberCellType");
                        // The array holds the asset code and the AA year, both as numbers, then
                        // the amount just typed and 1 in the last slot. That 1 makes the
                        // aggregation further down skip the entry and keeps the write-back from
                        // overwriting this row's AC. Nothing is stored while AA is empty, because
                        // the year is part of the grouping key.
                        double[] arrValue = { ConvertHelpers.ConvertToDouble(maTaiSan), ConvertHelpers.ConvertToDouble(trangThai), ConvertHelpers.ConvertToDouble(maTang), 1 };//mã, năm, giá trị tăng
                        AddOrUpdateDicArr(dicTongCT20a, strKey, arrValue);
                    }
                }
                //Chọn vào ô Giảm trong kỳ
                if (iCol == iPhatSinhGiamTrong20ACot)
                {
                    if (!HTKKFormater.isNullString(trangThai))
                    {
                        // Same layout as the increase entry. It is stored in dicTongCT20, which
                        // the decrease write-back checks before it overwrites AD.
                        string maGiam = GeneralFunctions.GetValueCustom(sheet, (int)iRow, iPhatSinhGiamTrong20ACot, "NumberCellType");
                        double[] arrValue = { ConvertHelpers.ConvertToDouble(maTaiSan), ConvertHelpers.ConvertToDouble(trangThai), ConvertHelpers.ConvertToDouble(maGiam), 1 };//mã, năm, giá trị giảm
                        AddOrUpdateDicArr(dicTongCT20, strKey, arrValue);
                    }
                }
                #endregion
                #region Kiểm tra trường hợp các hóa đơn phân bổ thêm cho gốc
                // A change to Y rebuilds AJ and AA. The AI text is looked up in dicDMTTHopDong,
                // and only an entry whose first element is "01" produces an AJ value. That value
                // joins with "_" the TTinChung.maCQTNoiNop, TTinChung.mst followed by "000", Y
                // without slashes, and the text of column E. Any other entry, or no entry, clears
                // AJ.
                if (iCol == iTuNgayPhanBoCot)
                {
                    string[] KyKeKhaiCotTemp = null;
                    dicDMTTHopDong.TryGetValue(sheet.Cells[(int)iRow - 1, iToKhaiLanSauCot - 1].Text.Trim(), out KyKeKhaiCotTemp);
                    if (KyKeKhaiCotTemp != null)
                    {
                        if (KyKeKhaiCotTemp[0] == "01")
                        {
                            string ngayHopDong = sheet.Cells[(int)iRow - 1, iTuNgayPhanBoCot - 1].Text.Replace("/", "");
                            // iHopDongCot - 2 is the zero-based index of column E, one column to
                            // the left of F.
                            string SoHDong = sheet.Cells[(int)iRow - 1, iHopDongCot - 2].Text;
                            sheet.Cells[(int)iRow - 1, iKeKhaiLanDau - 1].Text = TTinChung.maCQTNoiNop + "_" + TTinChung.mst + "000_" + ngayHopDong + "_" + SoHDong;
                        }
                        else sheet.Cells[(int)iRow - 1, iKeKhaiLanDau - 1].Text = "";
                    }
                    else sheet.Cells[(int)iRow - 1, iKeKhaiLanDau - 1].Text = "";

                    // Only the text after the last "/" is kept, which for dd/MM/yyyy text is the
                    // year. Text without "/" is kept whole, because LastIndexOf returns -1 and
                    // Substring(0) returns the full string.
                    string tuNgayTemp = tuNgay.Substring(tuNgay.LastIndexOf("/") + 1);
                    string denNgayTemp = denNgay.Substring(denNgay.LastIndexOf("/") + 1);
                    // AA receives the year only when Y and Z share the same year part and Z's year
                    // converts to a positive number. Y and Z both ending in year YYYY give AA =
                    // YYYY, while different years or an unreadable Z clear AA.
                    if (ConvertHelpers.ConvertToInt(denNgayTemp, 0) > 0 && (ConvertHelpers.ConvertToInt(denNgayTemp, 0) - ConvertHelpers.ConvertToInt(tuNgayTemp, 0)) == 0)
                        sheet.Cells[(int)iRow - 1, iTrangThaiCot - 1].Text = tuNgayTemp;
                    else sheet.Cells[(int)iRow - 1, iTrangThaiCot - 1].Text = "";//Nếu không thì để dẫn trống

                    // Each nonempty AL code is recorded in dicHDXoa with "1" whenever Y or Z
                    // changes.
                    if (!HTKKFormater.isNullString(maMuaTang)) HTKKFile.AddOrUpdateDicStr(dicHDXoa, maMuaTang, "1");
                }
                #endregion

                if (iCol == iDenNgayPhanBoCot)
                {
                    // Same year test as for Y, but without requiring a positive Z year. When both
                    // year parts are unreadable they convert to 0, the difference is 0, and AA is
                    // set to Y's year text as it stands.
                    string tuNgayTemp = tuNgay.Substring(tuNgay.LastIndexOf("/") + 1);
                    string denNgayTemp = denNgay.Substring(denNgay.LastIndexOf("/") + 1);

                    if ((ConvertHelpers.ConvertToInt(denNgayTemp, 0) - ConvertHelpers.ConvertToInt(tuNgayTemp, 0)) == 0)
                        sheet.Cells[(int)iRow - 1, iTrangThaiCot - 1].Text = tuNgayTemp;
                    else sheet.Cells[(int)iRow - 1, iTrangThaiCot - 1].Text = "";//Nếu không thì để dẫn trống

                    if (!HTKKFormater.isNullString(maMuaTang)) HTKKFile.AddOrUpdateDicStr(dicHDXoa, maMuaTang, "1");
                }

                #region Tính Phan bo
                // Recomputes the allocation when Y, Z, AB, G or F changes, in this order. First
                // the date range is resolved and this row's value and ratio are computed. Then the
                // increase and decrease totals are rebuilt for every row, and this row's V, W, AE
                // and AS are updated according to its AL code. Last, W is rebalanced across the
                // blocks that start at rows with G checked.
                if (iCol == iTuNgayPhanBoCot || iCol == iDenNgayPhanBoCot || iCol == iThangPhanBoCot || iCol == iBanNhapCot || iCol == iHopDongCot)
                {
                    string tuNgayTemp = tuNgay.Substring(tuNgay.LastIndexOf("/") + 1);
                    string denNgayTemp = denNgay.Substring(denNgay.LastIndexOf("/") + 1);
                    // The row's own dates seed the class fields dateNamDau and dateNamCuoi.
                    // getValueCot20a receives these fields, and the quarterly totals later read
                    // them back.
                    DateTime dateBefore = ConvertHelpers.ConvertToDateTime(tuNgay, "dd/MM/yyyy");
                    DateTime dateAfter = ConvertHelpers.ConvertToDateTime(denNgay, "dd/MM/yyyy");
                    dateNamDau = dateBefore; dateNamCuoi = dateAfter;
                    // For a row whose AL contains "_", the range is replaced by that of the first
                    // table row whose AL starts with the part before "_" plus ".". With AL "3_1",
                    // the first row coded "3." followed by anything supplies the dates. If no row
                    // matches, the row's own dates stay.
                    if (maMuaTang.IndexOf("_") > -1)
                    {
                        //Xác định ngày tính phân bổ theo hóa đơn
                        string[] arrMua = maMuaTang.Split('_');
                        for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            if (GeneralFunctions.GetValueCustom(sheet, (rowBegin + i), iMaCot, "0").ToString().StartsWith(arrMua[0] + "."))
                            {
                                dateNamDau = ConvertHelpers.ConvertToDateTime(sheet.Cells[(rowBegin + i) - 1, iTuNgayPhanBoCot - 1].Text, "dd/MM/yyyy");
                                dateNamCuoi = ConvertHelpers.ConvertToDateTime(sheet.Cells[(rowBegin + i) - 1, iDenNgayPhanBoCot - 1].Text, "dd/MM/yyyy");
                                break;
                            }
                        }
                    }

                    double giaTriPhanBo = 0;
                    double giaTriPhanBoTamThoi = 0;
                    double dayNumber = (dateAfter - dateBefore).TotalDays;
                    DateTime newDate = dateBefore.AddDays(dayNumber);
                    double dayNumberCompleted = (dateAfter - newDate).TotalDays;

                    // The amount passed to getValueCot20a comes from column AB. getValueCot20a
                    // returns the allocation value and sets tyLePhanBo through its out parameter;
                    // that ratio is written to AK further down.
                    double chiPhiMua = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, (int)iRow, iThangPhanBoCot, "NumberCellType"));
                    giaTriPhanBo = getValueCot20a(dateBefore, dateAfter, dateNamDau, dateNamCuoi, chiPhiMua, maMuaTang, out tyLePhanBo);

                    // GetDicCT20a runs before the totals below read dicTongCT20a and dicTongCT20,
                    // so those totals see whatever state it leaves in the two dictionaries.
                    GetDicCT20a(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                    #region Tính phát sinh tăng
                    // Increase totals come from dicTongCT20a. An entry counts only if its key
                    // contains the key of some current row (asset code plus both dates without
                    // slashes), it has four elements, and its last slot is not the 1 flag.
                    // Qualifying amounts are summed per "code#year", built from the stored
                    // numbers.
                    Dictionary<string, double> dicGiaTri = new Dictionary<string, double>();
                    foreach (var item in dicTongCT20a)
                    {
                        var kvp = item;
                        bool isExist = false;
                        for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            string tuNgayI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTuNgayPhanBoCot - 1].Text;
                            string denNgayI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iDenNgayPhanBoCot - 1].Text;
                            string maI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, imaTaiSanCot - 1].Text;
                            string key = maI + tuNgayI.Replace("/", "") + denNgayI.Replace("/", "");//Xác định tăng giảm cùng mã
                            if (kvp.Key.IndexOf(key) > -1)
                            {
                                isExist = true;
                                break;
                            }
                        }
                        if (!isExist) continue;
                        double[] strValue = kvp.Value;
                        if (strValue.Length != 4) continue;
                        if (strValue[3] == 1) continue;
                        string ktSoSanh = strValue[0] + "#" + strValue[1];
                        // TryGetValue sets total20a to 0 when the key is new, so the first amount
                        // under a key starts the sum from zero.
                        dicGiaTri.TryGetValue(ktSoSanh, out total20a);
                        AddOrUpdateDicStrDouble(dicGiaTri, ktSoSanh, total20a + strValue[2]);
                    }
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string maI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, imaTaiSanCot - 1].Text;
                        double maSo = ConvertHelpers.ConvertToDouble(maI);
                        string nam = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTrangThaiCot - 1].Text;
                        string tuNgayI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTuNgayPhanBoCot - 1].Text;
                        string denNgayI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iDenNgayPhanBoCot - 1].Text;
                        string key = maI + tuNgayI.Replace("/", "") + denNgayI.Replace("/", "");//Xác định tăng giảm cùng mã
                        // The lookup key is rebuilt from the converted number, the same way the
                        // sums were keyed. An asset text "05" becomes 5 and gives the key "5#"
                        // plus the AA text, so leading zeros don't split one asset's totals.
                        string ktSoSanh = maSo + "#" + nam;
                        dicGiaTri.TryGetValue(ktSoSanh, out total20a);
                        dicTongCT20a.TryGetValue(key, out double[] strValue216);
                        // A row whose own dicTongCT20a entry carries the 1 flag is skipped.
                        // Otherwise AC is overwritten only with a positive total, so a zero total
                        // leaves the existing AC value in place.
                        if (strValue216 != null && ConvertHelpers.ConvertToDouble(strValue216[3]) == 1) continue;//Nếu mã đã kê khai thì ko tính lại CT20
                        else if (total20a > 0) sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iPhatSinhTangTrong20ACot - 1].Value = total20a;
                    }
                    #endregion

                    #region Tính phát sinh giảm
                    // Decrease totals follow the same pattern over dicTongCT20a, with two
                    // differences. An entry matches a row on the two dates alone, without the
                    // asset code, and sums are keyed by year only. giaTriPhanBoTamThoi is reused
                    // as the running sum.
                    Dictionary<string, double> dicGiaTriAF = new Dictionary<string, double>();
                    foreach (var item in dicTongCT20a)
                    {
                        var kvp = item;
                        bool isExist = false;
                        for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            string tuNgayI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTuNgayPhanBoCot - 1].Text;
                            string denNgayI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iDenNgayPhanBoCot - 1].Text;
                            string maI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, imaTaiSanCot - 1].Text;
                            string key = tuNgayI.Replace("/", "") + denNgayI.Replace("/", "");
                            if (kvp.Key.IndexOf(key) > -1)
                            {
                                isExist = true;
                                break;
                            }
                        }
                        if (!isExist) continue;
                        double[] strValue = kvp.Value;
                        if (strValue.Length != 4) continue;
                        if (strValue[3] == 1) continue;
                        string ktSoSanh = strValue[1].ToString();
                        dicGiaTriAF.TryGetValue(ktSoSanh, out giaTriPhanBoTamThoi);
                        AddOrUpdateDicStrDouble(dicGiaTriAF, ktSoSanh, giaTriPhanBoTamThoi + strValue[2]);
                    }
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string maI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, imaTaiSanCot - 1].Text;
                        string nam = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTrangThaiCot - 1].Text;
                        string tuNgayI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTuNgayPhanBoCot - 1].Text;
                        string denNgayI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iDenNgayPhanBoCot - 1].Text;
                        string key = maI + tuNgayI.Replace("/", "") + denNgayI.Replace("/", "");//Xác định tăng giảm cùng mã
                        string ktSoSanh = nam;
                        dicGiaTriAF.TryGetValue(ktSoSanh, out giaTriPhanBoTamThoi);
                        // The skip flag for AD is looked up in dicTongCT20, where decreases typed
                        // into AD are stored. AD is overwritten only with a positive year total.
                        dicTongCT20.TryGetValue(key, out double[] strValue216);
                        if (strValue216 != null && ConvertHelpers.ConvertToDouble(strValue216[3]) == 1) continue;//Nếu mã đã kê khai thì ko tính lại CT20
                        else if (giaTriPhanBoTamThoi > 0) sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iPhatSinhGiamTrong20ACot - 1].Value = giaTriPhanBoTamThoi;
                    }
                    #endregion

                    // AK receives the ratio that getValueCot20a computed for this row. The AE
                    // formulas and the block sums below multiply AB by it.
                    sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = tyLePhanBo;

                    // For AL "X" in either letter case, the shared date fields return to this
                    // row's own range.
                    if (maMuaTang.ToUpper() == "X")
                    {
                        dateNamDau = ConvertHelpers.ConvertToDateTime(tuNgay, "dd/MM/yyyy");
                        dateNamCuoi = ConvertHelpers.ConvertToDateTime(denNgay, "dd/MM/yyyy");
                    }

                    // giaTriMua is the row's AD value. Below, it is compared with 100000000 to
                    // choose between 0 and the computed allocation.
                    double giaTriMua = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, (int)iRow, iPhatSinhGiamTrong20ACot, "NumberCellType"));

                    // A following row ("_") gets V set to 0, then a formula in AE and AS with ###
                    // replaced by the row number; row 21 gives IF(AD21<=100000000,0,AB21*AK21). A
                    // value is then written to both cells as well: 0 when AD is below 100000000,
                    // otherwise giaTriPhanBo rounded to a whole number.
                    if (maMuaTang.IndexOf("_") > -1)
                    {
                        sheet.Cells[(int)iRow - 1, iKyKeKhaiCot - 1].Value = 0;
                        string formulaEText = "IF(AD###<=100000000,0,AB###*AK###)";
                        sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Formula = formulaEText.Replace("###", iRow.ToString());
                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = formulaEText.Replace("###", iRow.ToString());

                        if (giaTriMua < 100000000)
                        {
                            sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value = 0;
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = 0;
                        }
                        else
                        {
                            sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value = Math.Round(giaTriPhanBo, 0);
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value;
                        }

                        // The head row is recomputed from its following rows. Because AL contains
                        // "_", Split yields at least two parts, and the part after "_" is the
                        // offset back to the head. A non-numeric offset converts to 0, which makes
                        // the row its own head.
                        string[] arrMua = maMuaTang.Split('_');
                        var rowIndex = (int)iRow - ConvertHelpers.ConvertToInt(arrMua[1], 0);
                        string[] stTemp = null;
                        // The head qualifies only if its AL has a "." after the first character.
                        // The number after the dot says how many rows follow the head.
                        if (!HTKKFormater.isNullString(sheet.Cells[rowIndex - 1, iMaCot - 1].Text) && sheet.Cells[rowIndex - 1, iMaCot - 1].Value.ToString().IndexOf(".") > 0)
                        {
                            stTemp = sheet.Cells[rowIndex - 1, iMaCot - 1].Value.ToString().Split('.');
                        }
                        if (stTemp != null)
                        {
                            int nSoKy = ConvertHelpers.ConvertToInt(stTemp[1], 0);
                            sheet.Cells[rowIndex - 1, iGiaTriPhanBoCot - 1].Value = 0;
                            double thanh = 0;

                            // The loop sums AE of the rows after the head, from the last one back
                            // to the first, so a head at row 20 with "3.2" adds rows 22 and 21.
                            // The head's AE is zeroed before the loop. Afterwards AE and AS both
                            // receive the rounded sum, which replaces the copies made inside the
                            // loop.
                            while (nSoKy > 0)
                            {
                                thanh += ConvertHelpers.ConvertToDouble(sheet.Cells[rowIndex + nSoKy - 1, iGiaTriPhanBoCot - 1].Value);
                                sheet.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheet.Cells[rowIndex - 1, iGiaTriPhanBoCot - 1].Value;
                                nSoKy--;
                            }
                            sheet.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(thanh, 0);
                            sheet.Cells[rowIndex - 1, iGiaTriPhanBoCot - 1].Value = Math.Round(thanh, 0);
                        }
                    }
                    else if (maMuaTang.IndexOf(".") > -1)
                    {
                        dateNamDau = ConvertHelpers.ConvertToDateTime(tuNgay, "dd/MM/yyyy");
                        dateNamCuoi = ConvertHelpers.ConvertToDateTime(denNgay, "dd/MM/yyyy");
                        // A head row (".") takes this path. The shared dates return to this row's
                        // range, V receives the month count, and W is AB times the ratio. The AE
                        // and AS formulas are cleared before the summed values below are written.
                        Cell cell = sheet.Cells[(int)iRow - 1, iKyKeKhaiCot - 1];
                        // The month count is whole calendar months plus one more when the end
                        // day is at least 15 after the start day, and one less when it is at least
                        // 15 before it. For example, 01/01 to 31/03 gives 2 + 1 = 3, while 15/01 to
                        // 20/03 gives 2 + 0 = 2.
                        int thang = ((dateAfter.Year - dateBefore.Year) * 12) + dateAfter.Month - dateBefore.Month;
                        int monthCheck = dateAfter.Day - dateBefore.Day >= 15 ? 1 : (dateAfter.Day - dateBefore.Day <= -15 ? -1 : 0);
                        cell.Value = thang + monthCheck;
                        sheet.Cells[(int)iRow - 1, iPhanBoTamThoiCot - 1].Value = chiPhiMua * tyLePhanBo;
                        sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Formula = "";
                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";
                        // Only a change to AB on the head spreads to its following rows. Each
                        // following row gets the head's W and AB and is then recalculated by a
                        // nested call that reports a change in Z. Because the nested calls pass Z
                        // rather than AB, they never reach this propagation again. Each nested
                        // call also reruns the sheet-0 totals.
                        if (iCol == iThangPhanBoCot)
                        {
                            string[] strs = maMuaTang.Split('.');
                            // The count after "." converts to 0 when it isn't a number, in which
                            // case nothing is propagated.
                            var pitch = ConvertHelpers.ConvertToInt(strs[1], 0);

                            while (pitch > 0)
                            {
                                sheet.Cells[(int)iRow + pitch - 1, iPhanBoTamThoiCot - 1].Value = sheet.Cells[(int)iRow - 1, iPhanBoTamThoiCot - 1].Value;
                                sheet.Cells[(int)iRow + pitch - 1, iThangPhanBoCot - 1].Value = sheet.Cells[(int)iRow - 1, iThangPhanBoCot - 1].Value;
                                CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow + pitch, iDenNgayPhanBoCot);
                                pitch--;
                            }
                        }

                        // The head's AE and AS are set to the rounded sum of its following rows'
                        // AE. This step must come after the propagation above, because each nested
                        // call rewrites its row's AE before that value is summed here.
                        string[] step = maMuaTang.Split('.');
                        int sk = ConvertHelpers.ConvertToInt(step[1], 0);
                        sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value = 0;
                        double num = 0;
                        while (sk > 0)
                        {
                            num += ConvertHelpers.ConvertToDouble(sheet.Cells[(int)iRow + sk - 1, iGiaTriPhanBoCot - 1].Value);
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value;
                            sk = sk - 1;
                        }
                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(num, 0);
                        sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value = Math.Round(num, 0);
                    }
                    else
                    {
                        // Any other AL code (empty, "X", or text without "." or "_") takes this
                        // path. V gets the month count, and W is written only while G is
                        // unchecked. The formulas are cleared, and AE and AS take 0 when AD is
                        // below 100000000, otherwise the rounded allocation. An AD of 50000000
                        // therefore gives 0 even when the computed value is positive.
                        Cell cell = sheet.Cells[(int)iRow - 1, iKyKeKhaiCot - 1];
                        int thang = ((dateAfter.Year - dateBefore.Year) * 12) + dateAfter.Month - dateBefore.Month;
                        int monthCheck = dateAfter.Day - dateBefore.Day >= 15 ? 1 : (dateAfter.Day - dateBefore.Day <= -15 ? -1 : 0);
                        cell.Value = thang + monthCheck;
                        if (!ConvertHelpers.ConvertToBool(sheet.Cells[(int)iRow - 1, iBanNhapCot - 1].Value))
                            sheet.Cells[(int)iRow - 1, iPhanBoTamThoiCot - 1].Value = chiPhiMua * tyLePhanBo;
                        sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Formula = "";
                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";
                        if (giaTriMua < 100000000)
                        {
                            sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value = 0;
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = 0;
                        }
                        else
                        {
                            sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value = Math.Round(giaTriPhanBo, 0);
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(giaTriPhanBo, 0);
                        }
                    }

                    // A row without a status year, or with G checked, has its increase reset to 0.
                    // Text in G other than "True"/"False" counts as false.
                    if (HTKKFormater.isNullString(trangThai) || (bool.TryParse(maHangHoa, out bool maHangHoaValue) && maHangHoaValue))
                    {
                        sheet.Cells[(int)iRow - 1, iPhatSinhTangTrong20ACot - 1].Value = 0;
                        giaTriPhanBo = 0;
                    }
                    //Tính giá trị phân bổ PB trong kỳ
                    if (!ConvertHelpers.ConvertToBool(sheet.Cells[(int)iRow - 1, iBanNhapCot - 1].Value))
                    {
                        DateTime tuNgayPhanBoTemp = new DateTime(1990, 1, 1);
                        DateTime denNgayPhanBoTemp = new DateTime(1990, 1, 1);
                        DateTime ngayMHMuaTemp = new DateTime(1990, 1, 1);
                        double valueC = 0;
                        string strTemp = "";
                        string strTP = "";
                        #region Loại bỏ trường hợp tính PB đè lên nhau
                        HTKKCMCTableInfo tableInfoilter = ToKhaiInfo.SheetInfos[1].Tables[0];
                        int rowB = tableInfoilter.Location.DataLocationTemplateRowStart;
                        int countActive = 0, endRow = 0;
                        string strTPActive = "";
                        isLienTiep = true;

                        // dicContinuous maps the 1-based ordinal of each G-checked row to its
                        // zero-based offset in the table. With G checked at offsets 2 and 7 it
                        // holds {1:2, 2:7}, so the blocks cover offsets 2 to 6 and 7 to the end.
                        // Convert.ToBoolean returns false for an empty (null) cell.
                        Dictionary<int, int> dicContinuous = new Dictionary<int, int>();
                        for (int i = countActive; i < tableInfoilter.RowsValues.Count; i++)
                        {
                            endRow = i;
                            if (Convert.ToBoolean(sheet.Cells[rowB + i - 1, iBanNhapCot - 1].Value))
                            {
                                countActive++;
                                dicContinuous.Add(countActive, endRow);
                            }
                        }

                        foreach (var item in dicContinuous)
                        {
                            // TryGetValue leaves nextRow at 0 when there is no next block. Offsets
                            // only rise, so a real next offset is always above 0, and 0 can stand
                            // for running to the last row.
                            int nextRow = 0;
                            dicContinuous.TryGetValue(item.Key + 1, out nextRow);

                            // Within a block only the first row has G checked, so this loop takes
                            // that row's Y and Z as the block's range.
                            for (int i = item.Value; i < (nextRow > 0 ? nextRow : tableInfoilter.RowsValues.Count); i++)
                            {
                                if (Convert.ToBoolean(sheet.Cells[rowB + i - 1, iBanNhapCot - 1].Value))
                                {
                                    tuNgayPhanBoTemp = ConvertHelpers.ConvertToDateTime(sheet.Cells[rowB + i - 1, iTuNgayPhanBoCot - 1].Text, "dd/MM/yyyy");
                                    denNgayPhanBoTemp = ConvertHelpers.ConvertToDateTime(sheet.Cells[rowB + i - 1, iDenNgayPhanBoCot - 1].Text, "dd/MM/yyyy");
                                }
                            }

                            valueC = 0;
                            // The 1990 start values act as a floor: unless both block dates have a
                            // year after 1990, valueC stays 0. Otherwise valueC sums AK times AB
                            // over rows in the block that meet three conditions. G is unchecked,
                            // AL is empty or has "_" after its first character, and the Y and Z
                            // years lie within the block's years. Two such rows with AK 0.25 and
                            // AB 400, and AK 0.5 and AB 200, give 100 + 100 = 200.
                            if (tuNgayPhanBoTemp.Year > 1990 && denNgayPhanBoTemp.Year > 1990)
                            {
                                for (int i = item.Value; i < (nextRow > 0 ? nextRow : tableInfoilter.RowsValues.Count); i++)
                                {
                                    string maCheck = sheet.Cells[rowB + i - 1, iMaCot - 1].Text;
                                    if ((HTKKFormater.isNullString(maCheck) || (!HTKKFormater.isNullString(maCheck) && maCheck.IndexOf("_") > 0)) && !Convert.ToBoolean(sheet.Cells[rowB + i - 1, iBanNhapCot - 1].Value))
                                    {
                                        if (ConvertHelpers.ConvertToDateTime(sheet.Cells[rowB + i - 1, iTuNgayPhanBoCot - 1].Text, "dd/MM/yyyy").Year >= tuNgayPhanBoTemp.Year
                                            && ConvertHelpers.ConvertToDateTime(sheet.Cells[rowB + i - 1, iDenNgayPhanBoCot - 1].Text, "dd/MM/yyyy").Year <= denNgayPhanBoTemp.Year)
                                            valueC += ConvertHelpers.ConvertToDouble(sheet.Cells[rowB + i - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value) * ConvertHelpers.ConvertToDouble(sheet.Cells[rowB + i - 1, iThangPhanBoCot - 1].Value);
                                    }
                                }
                            }

                            // Every row in the block whose years fall within the block's years
                            // gets the rounded valueC in W, including the G-checked row and even
                            // when valueC is 0.
                            for (int i = item.Value; i < (nextRow > 0 ? nextRow : tableInfoilter.RowsValues.Count); i++)
                            {
                                if (ConvertHelpers.ConvertToDateTime(sheet.Cells[rowB + i - 1, iTuNgayPhanBoCot - 1].Text, "dd/MM/yyyy").Year >= tuNgayPhanBoTemp.Year
                                           && ConvertHelpers.ConvertToDateTime(sheet.Cells[rowB + i - 1, iDenNgayPhanBoCot - 1].Text, "dd/MM/yyyy").Year <= denNgayPhanBoTemp.Year)
                                    sheet.Cells[rowB + i - 1, iPhanBoTamThoiCot - 1].Value = Math.Round(valueC, 0);
                            }
                        }
                        #endregion
                    }
                }
                #endregion
                #region Tính Giảm
                // A change to AD installs a nested formula in AE, with ### replaced by the row
                // number. If AL is filled and its second or third character is "." (as in "3.2" or
                // "12.4"), the formula reads AS. If AL is filled without that, it is
                // IF(AC<=100000000,0,AB*AK). If AL is empty, it is IF(AD<=100000000,0,AB*AK) when
                // AA is filled and 0 otherwise.
                if (iCol == iPhatSinhGiamTrong20ACot)
                {
                    string strGiam = @"IF(LEN(AL###)>0,IF(OR(MID(AL###,2,1)=""."",MID(AL###,3,1)=""."")," +
                        @"AS###,IF(AC###<=100000000,0,AB###*AK###)),IF(LEN(AA###)>0,IF(AD###<=100000000,0," +
                        @"AB###*AK###),0))";
                    strGiam = strGiam.Replace("###", iRow.ToString());
                    sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Formula = strGiam;

                    // AK, AB and AD of the edited row are read as numbers for the "_" case below,
                    // which replaces that formula with a computed value.
                    string giaTriTy = GeneralFunctions.GetValueCustom(sheet, (int)iRow, HTKKFile.ColumnLettersToIndex("AK"), "NumberCellType");
                    string giaTriTangTrong20a = GeneralFunctions.GetValueCustom(sheet, (int)iRow, iThangPhanBoCot, "NumberCellType");
                    string giaTriGiam = GeneralFunctions.GetValueCustom(sheet, (int)iRow, iPhatSinhGiamTrong20ACot, "NumberCellType");
                    // A following row ("_") is handled as in the allocation block, with two
                    // differences. Its value is AK times AB rounded, and the head's AE and AS
                    // formulas are cleared before the head's sum is written.
                    if (maMuaTang.IndexOf("_") > -1)
                    {
                        sheet.Cells[(int)iRow - 1, iKyKeKhaiCot - 1].Value = 0;
                        sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Formula = "";
                        sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";
                        // For example, AD of 150000000 with AK 0.5 and AB 400 gives 200, while AD
                        // of 90000000 gives 0.
                        if (ConvertHelpers.ConvertToDouble(giaTriGiam) < 100000000)
                        {
                            sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value = 0;
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = 0;
                        }
                        else
                        {
                            sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value = Math.Round(ConvertHelpers.ConvertToDouble(giaTriTy) * ConvertHelpers.ConvertToDouble(giaTriTangTrong20a), 0);
                            sheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value;
                        }

                        string[] arrMua = maMuaTang.Split('_');
                        var rowIndex = (int)iRow - ConvertHelpers.ConvertToInt(arrMua[1], 0);
                        string[] stTemp = null;
                        if (!HTKKFormater.isNullString(sheet.Cells[rowIndex - 1, iMaCot - 1].Text) && sheet.Cells[rowIndex - 1, iMaCot - 1].Value.ToString().IndexOf(".") > 0)
                        {
                            stTemp = sheet.Cells[rowIndex - 1, iMaCot - 1].Value.ToString().Split('.');
                        }
                        if (stTemp != null)
                        {
                            int nSoKy = ConvertHelpers.ConvertToInt(stTemp[1], 0);
                            sheet.Cells[rowIndex - 1, iGiaTriPhanBoCot - 1].Value = 0;
                            double thanh = 0;

                            while (nSoKy > 0)
                            {
                                thanh += ConvertHelpers.ConvertToDouble(sheet.Cells[rowIndex + nSoKy - 1, iGiaTriPhanBoCot - 1].Value);
                                sheet.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = sheet.Cells[rowIndex - 1, iGiaTriPhanBoCot - 1].Value;
                                nSoKy--;
                            }
                            sheet.Cells[rowIndex - 1, iGiaTriPhanBoCot - 1].Formula = "";
                            sheet.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Formula = "";
                            sheet.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("AS") - 1].Value = Math.Round(thanh, 0);
                            sheet.Cells[rowIndex - 1, iGiaTriPhanBoCot - 1].Value = Math.Round(thanh, 0);
                        }
                    }
                }

                #endregion
                #region Đặt lại giá trị mặc định
                // AA is read again here, so a year written earlier in this call counts. A row with
                // neither AL nor AA gets AE set to 0.
                if (HTKKFormater.isNullString(maMuaTang) && HTKKFormater.isNullString(sheet.Cells[(int)iRow - 1, iTrangThaiCot - 1].Text))
                    sheet.Cells[(int)iRow - 1, iGiaTriPhanBoCot - 1].Value = 0;

                #endregion
                #region Tính chỉ tiêu theo kỳ
                // Period totals for sheet 0. For quarter periods ("Q"), a first pass fills AE54
                // and AE55 and a second pass fills AF54 and AF55. The flag read from cell B47
                // decides which pair U54 and U55 point at: the AE cells when the flag is false,
                // the AF cells when it is true.
                if (PeriodInfo.KieuKy.Equals("Q"))
                {
                    #region Tính chỉ tiêu 46, 47
                    // The two values from ArrayCellId are used directly as zero-based indices,
                    // column first and row second.
                    int[] arrID46 = GeneralFunctions.ArrayCellId("B_47");
                    bool Q = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[arrID46[1], arrID46[0]].Value);
                    double cellTK46 = 0;
                    double cellTK47 = 0;
                    Dictionary<string, double> dicT20A = new Dictionary<string, double>();
                    Dictionary<string, double> dicT20 = new Dictionary<string, double>();
                    bool isT20A = false;
                    bool isT20 = false;
                    bool isStopCheckPB = false;
                    DateTime fromDate = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                    DateTime endDate = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
                    // dauNam and cuoiNam start from the shared fields set above and move to the
                    // dates of each row whose AL contains ".". getValueCot20a receives them for
                    // the rows that follow.
                    DateTime dauNam = dateNamDau;
                    DateTime cuoiNam = dateNamCuoi;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string colK = GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iMaCot, "0");
                        string maI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, imaTaiSanCot - 1].Text;
                        string nam = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTrangThaiCot - 1].Text;
                        DateTime ngayPhatSinhTang = ConvertHelpers.ConvertToDateTime(sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTuNgayPhanBoCot - 1].Text, "dd/MM/yyyy");
                        DateTime ngayPhatSinhGiam = ConvertHelpers.ConvertToDateTime(sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iDenNgayPhanBoCot - 1].Text, "dd/MM/yyyy");
                        double giaTriTang = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iPhatSinhTangTrong20ACot, "NumberCellType"));
                        double chiPhiMuaI = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iThangPhanBoCot, "NumberCellType"));
                        double giaTriPB = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iGiaTriPhanBoCot, "NumberCellType"));
                        double tyLeTamThoi = 0;
                        double giaTriTamThoi = 0;
                        // isT20A is reset only here, when a "." row's asset has no total yet. Once
                        // a qualifying row sets it, later rows add nothing until such a reset.
                        if (!HTKKFormater.isNullString(colK) && colK.IndexOf(".") > -1)
                        {
                            dauNam = ngayPhatSinhTang;
                            cuoiNam = ngayPhatSinhGiam;

                            double giaTriT20A = 0;
                            dicT20A.TryGetValue(maI, out giaTriT20A);
                            if (giaTriT20A == 0) isT20A = false;
                        }

                        // Only rows whose AL is empty or contains "_" go on, and only when their
                        // AA equals the year of the period start.
                        if (!HTKKFormater.isNullString(colK) && colK.IndexOf("_") == -1) continue;
                        if (HTKKFormater.isNullString(nam) || (!HTKKFormater.isNullString(nam) && nam != fromDate.ToString("yyyy"))) continue;//Chỉ xét mua, tăng trong năm
                        // A row whose Y is on or before the period start and whose Z is on or
                        // after the period end gets the value of getValueCot20a over the whole
                        // period, stored under its asset code.
                        if ((DateTime.Compare(ngayPhatSinhTang, fromDate) <= 0) && (DateTime.Compare(endDate, ngayPhatSinhGiam) <= 0))
                        {
                            if (!isT20A)
                            {
                                giaTriTamThoi = getValueCot20a(fromDate, endDate, dauNam, cuoiNam, chiPhiMuaI, colK, out tyLeTamThoi);
                                AddOrUpdateDicStrDouble(dicT20A, maI, giaTriTamThoi);
                                isT20A = true;
                            }
                        }
                        else if ((DateTime.Compare(ngayPhatSinhTang, fromDate) == 0) && (DateTime.Compare(endDate, ngayPhatSinhGiam) < 0) && !isT20A)
                        {
                            giaTriTamThoi = getValueCot20a(ngayPhatSinhTang, endDate, dauNam, cuoiNam, chiPhiMuaI, colK, out tyLeTamThoi);
                            double giaTriT20A = 0;
                            dicT20A.TryGetValue(maI, out giaTriT20A);
                            AddOrUpdateDicStrDouble(dicT20A, maI, giaTriT20A + giaTriTang);
                        }
                        else if ((DateTime.Compare(ngayPhatSinhTang, fromDate) < 0) && (DateTime.Compare(endDate, ngayPhatSinhGiam) == 0) && !isT20A)
                        {
                            giaTriTamThoi = getValueCot20a(fromDate, ngayPhatSinhGiam, dauNam, cuoiNam, chiPhiMuaI, colK, out tyLeTamThoi);
                            double giaTriT20A = 0;
                            dicT20A.TryGetValue(maI, out giaTriT20A);
                            AddOrUpdateDicStrDouble(dicT20A, maI, giaTriT20A + giaTriTang);
                        }
                        else if ((DateTime.Compare(ngayPhatSinhTang, fromDate) < 0) && (DateTime.Compare(endDate, ngayPhatSinhGiam) < 0) && !isT20A)
                        {
                            giaTriTamThoi = getValueCot20a(fromDate, endDate, dauNam, cuoiNam, chiPhiMuaI, colK, out tyLeTamThoi);
                            double giaTriT20A = 0;
                            dicT20A.TryGetValue(maI, out giaTriT20A);
                            AddOrUpdateDicStrDouble(dicT20A, maI, giaTriT20A + giaTriTang);
                        }

                        double tltP = 0;
                        dicT20.TryGetValue(maI, out tltP);
                        // dicT20 keeps the AE value of the first row per asset whose Y and Z match
                        // the period start and end exactly.
                        if ((DateTime.Compare(ngayPhatSinhTang, fromDate) == 0) && (DateTime.Compare(endDate, ngayPhatSinhGiam) == 0) && tltP == 0)
                        {
                            double giaTriT20 = 0;
                            dicT20.TryGetValue(maI, out giaTriT20);
                            AddOrUpdateDicStrDouble(dicT20, maI, giaTriPB);
                        }
                    }

                    // cellTK46 and cellTK47 are the sums of the per-asset totals in dicT20A and
                    // dicT20.
                    foreach (var item in dicT20A)
                    {
                        var kvp = item;
                        cellTK46 += kvp.Value;
                    }
                    foreach (var item in dicT20)
                    {
                        var kvp = item;
                        cellTK47 += kvp.Value;
                    }
                    string cell46 = "AE_54";
                    string cell47 = "AE_55";
                    string strCell46Nhay = "U_54";
                    string[] strCellIDNhay46 = strCell46Nhay.Split('_');
                    string[] arrCellID46 = cell46.Split('_');
                    string strCell47Nhay = "U_55";
                    string[] strCellIDNhay47 = strCell47Nhay.Split('_');
                    string[] arrCellID47 = cell47.Split('_');
                    string strFormulaExcel = "";
                    dicFormulaTK.TryGetValue(strCell46Nhay, out strFormulaExcel);
                    // Row and column come from splitting "AE_54" at "_": the number is a 1-based
                    // row and the letters name a column, so both get "- 1". The cell's formula is
                    // cleared before the total is written.
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID46[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID46[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID46[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID46[0]) - 1].Value = cellTK46;
                    // When the flag is false, U54 reads AE54; when it is true, U54 is left alone
                    // here.
                    if (!Q)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(strCellIDNhay46[1], 0) - 1, HTKKFile.ColumnLettersToIndex(strCellIDNhay46[0]) - 1].Formula = "AE54";
                    dicFormulaTK.TryGetValue(strCell47Nhay, out strFormulaExcel);
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID47[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID47[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID47[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID47[0]) - 1].Value = cellTK47;
                    if (!Q)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(strCellIDNhay47[1], 0) - 1, HTKKFile.ColumnLettersToIndex(strCellIDNhay47[0]) - 1].Formula = "AE55";
                    #endregion
                    #region Reset cot NGUYEN GIA CON LAI
                    // The second pass rebuilds the totals differently. dicT20A is keyed by the AA
                    // year and receives each row's AC. cellTK47 adds AE of rows with an empty AA
                    // and of rows with AA filled but AL empty. cellTK46 is then the sum over the
                    // years.
                    dicT20A = new Dictionary<string, double>();
                    dicT20 = new Dictionary<string, double>();
                    cellTK46 = 0;
                    cellTK47 = 0;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string colK = GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iMaCot, "0");
                        string maI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, imaTaiSanCot - 1].Text;
                        string nam = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTrangThaiCot - 1].Text;
                        DateTime ngayPhatSinhTang = ConvertHelpers.ConvertToDateTime(sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTuNgayPhanBoCot - 1].Text, "dd/MM/yyyy");
                        DateTime ngayPhatSinhGiam = ConvertHelpers.ConvertToDateTime(sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iDenNgayPhanBoCot - 1].Text, "dd/MM/yyyy");
                        double giaTriTang = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iPhatSinhTangTrong20ACot, "NumberCellType"));
                        double chiPhiMuaI = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iThangPhanBoCot, "NumberCellType"));
                        double giaTriPB = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iGiaTriPhanBoCot, "NumberCellType"));
                        double giaTriTamThoi = 0;
                        if (!HTKKFormater.isNullString(nam))
                        {
                            AddOrUpdateDicStrDouble(dicT20A, nam, giaTriTang);
                            if (HTKKFormater.isNullString(colK)) cellTK47 += giaTriPB;
                        }
                        else cellTK47 += giaTriPB;
                    }

                    foreach (var item in dicT20A)
                    {
                        var kvp = item;
                        cellTK46 += kvp.Value;
                    }
                    dicT20A = new Dictionary<string, double>();
                    dicT20 = new Dictionary<string, double>();

                    cell46 = "AF_54";
                    cell47 = "AF_55";
                    strCell46Nhay = "U_54";
                    strCellIDNhay46 = strCell46Nhay.Split('_');
                    arrCellID46 = cell46.Split('_');
                    strCell47Nhay = "U_55";
                    strCellIDNhay47 = strCell47Nhay.Split('_');
                    arrCellID47 = cell47.Split('_');
                    strFormulaExcel = "";
                    dicFormulaTK.TryGetValue(strCell46Nhay, out strFormulaExcel);
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID46[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID46[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID46[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID46[0]) - 1].Value = cellTK46;
                    // With the flag true, U54 and U55 read AF54 and AF55. Together with the first
                    // pass, this means exactly one of the two column pairs feeds U.
                    if (Q)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(strCellIDNhay46[1], 0) - 1, HTKKFile.ColumnLettersToIndex(strCellIDNhay46[0]) - 1].Formula = "AF54";
                    dicFormulaTK.TryGetValue(strCell47Nhay, out strFormulaExcel);
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID47[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID47[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID47[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID47[0]) - 1].Value = cellTK47;
                    if (Q)
                        winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(strCellIDNhay47[1], 0) - 1, HTKKFile.ColumnLettersToIndex(strCellIDNhay47[0]) - 1].Formula = "AF55";
                    #endregion
                }
                else
                {
                    #region Tính chỉ tiêu
                    // For any other period kind, only rows whose AA equals PeriodInfo.Nam count.
                    // Each adds its AC to dicT20A under its asset code and its AE to cellTK47, and
                    // the U formulas always point at AE54 and AE55.
                    Dictionary<string, double> dicT20A = new Dictionary<string, double>();
                    Dictionary<string, double> dicT20 = new Dictionary<string, double>();
                    DateTime fromDate = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                    DateTime endDate = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
                    double cellTK46 = 0;
                    double cellTK47 = 0;
                    string nam = PeriodInfo.Nam;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string colK = GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iMaCot, "0");
                        string maI = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, imaTaiSanCot - 1].Text;
                        string tuNgayPB = sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTrangThaiCot - 1].Text;
                        DateTime ngayPhatSinhTang = ConvertHelpers.ConvertToDateTime(sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTuNgayPhanBoCot - 1].Text, "dd/MM/yyyy");
                        DateTime ngayPhatSinhGiam = ConvertHelpers.ConvertToDateTime(sheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iDenNgayPhanBoCot - 1].Text, "dd/MM/yyyy");
                        double giaTriTang = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iPhatSinhTangTrong20ACot, "NumberCellType"));
                        double chiPhiMuaI = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iThangPhanBoCot, "NumberCellType"));
                        double giaTriPB = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheet, tableInfo.Location.DataLocationTemplateRowStart + i, iGiaTriPhanBoCot, "NumberCellType"));
                        double giaTriTamThoi = 0;
                        if (HTKKFormater.isNullString(tuNgayPB) || (!HTKKFormater.isNullString(tuNgayPB) && !tuNgayPB.Equals(nam))) continue;
                        else
                        {
                            if (!HTKKFormater.isNullString(tuNgayPB))
                            {
                                AddOrUpdateDicStrDouble(dicT20A, maI, giaTriTang);
                            }
                            cellTK47 = giaTriPB + cellTK47;
                        }
                    }
                    foreach (var item in dicT20A)
                    {
                        var kvp = item;
                        cellTK46 += kvp.Value;
                    }
                    string cell46 = "AE_54";
                    string cell47 = "AE_55";
                    string strCell46Nhay = "U_54";
                    string[] strCellIDNhay46 = strCell46Nhay.Split('_');
                    string[] arrCellID46 = cell46.Split('_');
                    string strCell47Nhay = "U_55";
                    string[] strCellIDNhay47 = strCell47Nhay.Split('_');
                    string[] arrCellID47 = cell47.Split('_');
                    string strFormulaExcel = "";
                    dicFormulaTK.TryGetValue(strCell46Nhay, out strFormulaExcel);
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID46[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID46[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID46[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID46[0]) - 1].Value = cellTK46;
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(strCellIDNhay46[1], 0) - 1, HTKKFile.ColumnLettersToIndex(strCellIDNhay46[0]) - 1].Formula = "AE54";
                    dicFormulaTK.TryGetValue(strCell47Nhay, out strFormulaExcel);
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID47[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID47[0]) - 1].Formula = "";
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrCellID47[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrCellID47[0]) - 1].Value = cellTK47;
                    winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(strCellIDNhay47[1], 0) - 1, HTKKFile.ColumnLettersToIndex(strCellIDNhay47[0]) - 1].Formula = "AE55";
                    #endregion
                }

                // U56 and U57 both take U55 times 0.05, rounded. With U55 = 1000 both become 50.
                string strFormulaD = "U_56";
                string[] arrFormulaD = strFormulaD.Split('_');
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrFormulaD[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrFormulaD[0]) - 1].Formula = "ROUND(U55*0.05,0)";

                strFormulaD = "U_57";
                arrFormulaD = strFormulaD.Split('_');
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrFormulaD[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrFormulaD[0]) - 1].Formula = "ROUND(U55*0.05,0)";

                strFormulaD = "U_59";
                arrFormulaD = strFormulaD.Split('_');
                // U59 is guarded against U55 being 0. With U55 = 1000, U57 = 50 and U58 = 400, it
                // is ROUND(50*(400/1000)*0.5,0) = 10.
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrFormulaD[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrFormulaD[0]) - 1].Formula = "IF(U55<>0,ROUND(U57*(U58/U55)*0.5,0),0)";

                strFormulaD = "U_62";
                arrFormulaD = strFormulaD.Split('_');
                // U62 never goes below 0. With U57 = 50, U59 = 10 and U61 = 0, it is 40; if U59
                // exceeded U57 + U61, it would be 0.
                winFpSpread.Sheets[0].Cells[ConvertHelpers.ConvertToInt(arrFormulaD[1], 0) - 1, HTKKFile.ColumnLettersToIndex(arrFormulaD[0]) - 1].Formula = "IF(U57-U59+U61>0,U57-U59+U61,0)";
                #endregion
                #region Kiểm tra phụ lục 2.2
                // E49 on sheet 0 receives the formula stored for "E_49" in dicFormulaTK, with ###
                // replaced by sheet 1's name. This happens only when column B of zero-based row 44
                // on sheet 0 is true and sheet 1 is visible; otherwise the formula is cleared.
                int[] ID213 = GeneralFunctions.ArrayCellId("E_49");
                int[] ID23 = GeneralFunctions.ArrayCellId("AJ_22");
                if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("B") - 1].Value) && winFpSpread.Sheets[1].Visible)//Nếu có nhập phụ lục
                {
                    string strFormulaExcel = "";
                    dicFormulaTK.TryGetValue("E_49", out strFormulaExcel);
                    // This step needs a dicFormulaTK entry for "E_49". Without one, Replace is
                    // called on null and the catch below logs the exception.
                    winFpSpread.Sheets[0].Cells[ID213[1], ID213[0]].Formula = strFormulaExcel.Replace("###", winFpSpread.Sheets[1].SheetName);
                }
                else winFpSpread.Sheets[0].Cells[ID213[1], ID213[0]].Formula = "";
                #endregion
            }
            catch (Exception e)
            {
                // The log entry carries this method's name, taken through reflection, together
                // with the exception.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }
    }
}
