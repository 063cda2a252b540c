/*
 * Validates the data rows of the second sheet's tables. Bad cells get a note through
 * HTKKFile.SetNodeBackGroundPink, and earlier notes are cleared with RemoveValidate. The method
 * first reads note texts from column E of the last sheet. It then works through each table: it
 * drops grouped rows listed in dicHDXoa, can expand a row whose date range crosses a year into one
 * inserted row per period from splitKy, and checks every row field by field. Rows are linked by an
 * id in column AL: a parent holds "n.k" and its inserted children "n_1" to "n_k". After cross-row
 * checks on column F and a call to ButtonClick_1, any recorded error turns the sheet's tab pink.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

namespace TAX.HTKK.Business
{
    public partial class CostAllocationForm
    {

        #region " Validate "

        /// <summary>
        /// Kiem tra tinh hop le cau thong tin ke khai
        /// <param name="winFpSpread">Doi tuong FArPoint</param>
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Status that picks the tab colour at the end: 2 gives pink, 1 yellow, anything else
            // white. The quarterly consistency failure sets it to 2, and so does any 1 in result.
            int dem = 0;
            // Note texts are read from column E of the last sheet at zero-based rows 14, 20, 23,
            // 30, 25 and 24. ColumnLettersToIndex is 1-based, hence the -1 on each Cells column.
            // These reads sit before the try block, so an exception here is not caught by the
            // handler below.
            string backGroundRed = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            // Used on both Y and Z when a period ends before it starts.
            string backGroundRed1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // Used on every F cell when more than one distinct column-E value appears in a
            // quarterly declaration.
            string backGroundRed2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23,
                    HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // Used on every F cell when no row in any table has column G checked.
            string backGroundRed3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            // Used on F when an earlier row with the same column-E value had column X checked.
            string backGroundRed4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            // Used for a gap between consecutive rows with the same column-E value. It goes on the
            // previous row's Z and the current row's Y.
            string backGroundRed5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[24,
                   HTKKFile.ColumnLettersToIndex("E") - 1].Text;


            try
            {
                FarPoint.Win.Spread.SheetView CaptionSYNEVEL = winFpSpread.Sheets[1];
                // Table layouts come from the second sheet description, matching Sheets[1] used
                // for every cell access below.
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];
                // Each failed check that should colour the tab appends 1. Notes that only inform
                // do not append: the all-empty row note on AA, the duplicate note on F, and the
                // quarterly F note.
                List<int> result = new List<int>();

                // Maps each column-E value to "1" once any row with that value has column X
                // checked, and to "0" otherwise. It spans all tables, and more than one key in a
                // quarterly declaration triggers the consistency error.
                Dictionary<string, string> dicKey = new Dictionary<string, string>();
                // Becomes true as soon as any row in any table has column G checked. It is never
                // reset to false, and the final F check reads it.
                bool targetDacThu = false;
                // Grows across all tables by ';' plus each row's Y and Z with slashes removed, so
                // a period can be searched for as a substring.
                string soKyChon = "";
                // Holds the previous row's end date for the continuity check. Its starting value
                // is not compared at the first row of a table, because that check requires i_x >
                // 0.
                DateTime init = new DateTime(1990, 10, 10);

                // Column numbers are 1-based. They are passed unchanged to GetValueCustom and with
                // -1 to the zero-based Cells indexer, so both address the same cell.
                int iE = HTKKFile.ColumnLettersToIndex("E");
                int iF = HTKKFile.ColumnLettersToIndex("F");
                int iG = HTKKFile.ColumnLettersToIndex("G");
                int iH = HTKKFile.ColumnLettersToIndex("H");
                int iI = HTKKFile.ColumnLettersToIndex("I");
                int iJ = HTKKFile.ColumnLettersToIndex("J");
                int iK = HTKKFile.ColumnLettersToIndex("K");

                int iN = HTKKFile.ColumnLettersToIndex("N");
                int iP = HTKKFile.ColumnLettersToIndex("P");

                int iS = HTKKFile.ColumnLettersToIndex("S");
                int iT = HTKKFile.ColumnLettersToIndex("T");
                int iU = HTKKFile.ColumnLettersToIndex("U");
                int iV = HTKKFile.ColumnLettersToIndex("V");
                int iW = HTKKFile.ColumnLettersToIndex("W");
                int iX = HTKKFile.ColumnLettersToIndex("X");
                int iY = HTKKFile.ColumnLettersToIndex("Y");
                int iZ = HTKKFile.ColumnLettersToIndex("Z");
                int iAA = HTKKFile.ColumnLettersToIndex("AA");
                int iAB = HTKKFile.ColumnLettersToIndex("AB");
                int iAC = HTKKFile.ColumnLettersToIndex("AC");
                int iAD = HTKKFile.ColumnLettersToIndex("AD");
                int iAE = HTKKFile.ColumnLettersToIndex("AE");
                int iAF = HTKKFile.ColumnLettersToIndex("AF");
                int iAG = HTKKFile.ColumnLettersToIndex("AG");

                int iAI = HTKKFile.ColumnLettersToIndex("AI");
                int iAJ = HTKKFile.ColumnLettersToIndex("AJ");
                int iAL = HTKKFile.ColumnLettersToIndex("AL");

                for (int i_t = 0; i_t < SheetInfo.Tables.Count; i_t++)
                {
                    // dataRowS is the 1-based first data row. Item i_x is therefore row dataRowS +
                    // i_x for GetValueCustom and dataRowS + i_x - 1 for Cells.
                    HTKKCMCTableInfo Table = SheetInfo.Tables[i_t];
                    HTKKCMCDataLocation Loc = Table.Location;
                    //Đầu vùng dữ liệu
                    int dataRowS = Loc.DataLocationTemplateRowStart;
                    // Both row loops below re-read Count on every pass while rows are removed or
                    // inserted.
                    List<HTKKCMCRowValue> rowValues = Table.RowsValues;

                    Dictionary<string, string> dicHD = new Dictionary<string, string>();
                    // Counts the split groups created in this table. It supplies the n of the
                    // "n.k" and "n_k" ids written to column AL.
                    int sttTotalError = 0;

                    // GetRowDelete runs right before dicHDXoa is walked. The dictionary is
                    // replaced with an empty one once this table's cleanup is done.
                    GetRowDelete(winFpSpread, ToKhaiInfo);
                    // Moves the active cell to row 0 of sheet 1, keeping its column, before rows
                    // below are removed or inserted.
                    winFpSpread.Sheets[1].SetActiveCell(0, winFpSpread.Sheets[1].ActiveColumn.Index);
                    // For each group, a row whose column AL has the group number and
                    // contains "." is the parent; its marker is cleared. Rows found after a parent
                    // are deleted.
                    foreach (var item in dicHDXoa)
                    {
                        // A key such as "4.2" or "4_1" splits to group "4" in element 0. Keys with
                        // neither separator are skipped before the split.
                        string[] arrHdidXoa = new string[2] { "0", "0" };
                        if (item.Key.IndexOf(".") == -1 && item.Key.IndexOf("_") == -1)
                            continue;
                        if (item.Key.IndexOf(".") > -1)
                            arrHdidXoa = item.Key.Split(".".ToCharArray());
                        if (item.Key.IndexOf("_") > -1)
                            arrHdidXoa = item.Key.Split("_".ToCharArray());


                        // Set once the group's parent row (an id containing ".") has been reached.
                        // Matching rows seen before it only lose their marker; matching rows after
                        // it are removed.
                        bool isHD1 = false;
                        for (int x = 0; x < rowValues.Count; x++)
                        {
                            // The group number before "." or "_" must equal the key's, so "1"
                            // matches "1.3" but not "12.3".
                            string hdid_x = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + x, iAL, "0");
                            // Empty ids are skipped. This also passes over the parent whose marker
                            // was just cleared when the scan restarts.
                            if (HTKKFormater.isNullString(hdid_x))
                                continue;
                            if (hdid_x.Split('.', '_')[0] != arrHdidXoa[0])
                                continue;
                            if (hdid_x.IndexOf(".") > -1)
                            {
                                // Clearing the parent's AL marker turns it back into an ordinary
                                // row.
                                winFpSpread.Sheets[1].Cells[dataRowS + x - 1, iAL - 1].Text = "";
                                isHD1 = true;
                            }
                            else
                            {
                                // The first data row is never removed or cleared by this branch.
                                if (x > 0)
                                {
                                    if (isHD1)
                                    {
                                        // Because dataRowS equals the table start, the RowsValues
                                        // index here is x. The row is dropped from the model list
                                        // and from the sheet in the same step.
                                        SheetInfo.Tables[i_t].RowsValues.RemoveAt((dataRowS + x) - SheetInfo.Tables[i_t].Location.DataLocationTemplateRowStart);
                                        RemoveDataRows(winFpSpread.Sheets[1], dataRowS + x - 1, 1, SheetInfo);
                                        // Setting x to -1 restarts the scan at row 0 after the
                                        // loop increment, since the removal shifts later rows up.
                                        // isHD1 stays true, so the remaining children of the group
                                        // are removed on the following passes.
                                        x = -1;
                                        continue;
                                    }
                                    else
                                        winFpSpread.Sheets[1].Cells[dataRowS + x - 1, iAL - 1].Text = "";
                                }
                            }
                        }
                    }

                    // Emptied so the same deletions are not replayed for the next table.
                    dicHDXoa = new Dictionary<string, string>();

                    // Per table: true when, after the last row with Y or Z filled, the selected
                    // quarterly period has not appeared in soKyChon. It triggers message 0373 once
                    // the table's rows are done.
                    bool isKhong = false;
                    for (int i_x = 0; i_x < rowValues.Count; i_x++)
                    {
                        // Column E is read straight from the Cells text and trimmed, using the
                        // zero-based address, unlike the fields read through GetValueCustom.
                        string magiao = winFpSpread.Sheets[1].Cells[dataRowS + i_x - 1, iE - 1].Text.Trim();
                        string magiaoDacThu = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iF, "0");
                        string checkNgayLuyKe = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iG, "2");
                        string ngayBanDau = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iH, "0");
                        string checkDacThu = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iI, "2");
                        string checkKinhDoanh = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iJ, "2");
                        string strSeriChungTu = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iK, "0");
                        string ngayChungTu = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iN, "14");
                        string ngayPhatHanh = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iP, "0");
                        string selsdndc = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iS, "2");
                        string sohoadonChungTu = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iT, "0");
                        string decSoLuongCap = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iU, "NumberCellType");
                        string decSoLuong = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iV, "NumberCellType");
                        string decThanhTien = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iW, "NumberCellType");
                        string checkMST = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iX, "2");
                        string strTuNgay = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iY, "14");
                        string strDenNgay = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iZ, "14");
                        string namKy = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iAA, "NumberCellType");
                        string dscnDuocCapMa = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iAB, "NumberCellType");
                        string dscnDuocCapMaDN = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iAC, "NumberCellType");
                        string datGia = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iAD, "NumberCellType");
                        string bh19 = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iAE, "NumberCellType");
                        string ba23 = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iAF, "NumberCellType");
                        string bh24 = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iAG, "NumberCellType");
                        string msgInit = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iAI, "0");
                        string mstInit = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iAJ, "0");
                        string hdid = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x, iAL, "0");

                        Dictionary<int, string[]> dicKy = new Dictionary<int, string[]>();
                        // The year is the text after the last '/'; for dd/MM/yyyy this is the yyyy
                        // part. A value with no '/' gives LastIndexOf -1, so Substring(0) keeps
                        // the whole text.
                        string namTuNgay = strTuNgay.Substring(strTuNgay.LastIndexOf("/") + 1);
                        string namDenNgay = strDenNgay.Substring(strDenNgay.LastIndexOf("/") + 1);
                        if (!HTKKFormater.isNullString(strDenNgay) && !HTKKFormater.isNullString(strTuNgay))
                        {
                            // Only a range whose end year is greater than its start year is
                            // considered for splitting. A difference of 0 or less leaves the row
                            // as it is.
                            if (ConvertHelpers.ConvertToInt(namDenNgay, 0) - ConvertHelpers.ConvertToInt(namTuNgay, 0) > 0)
                            {
                                // A parent id "n.k" keeps its marker only if a child id containing
                                // "n_" appears below it before the first other id without '.'.
                                // Otherwise the marker and hdid are cleared, which lets the row be
                                // split again below.
                                if (!HTKKFormater.isNullString(hdid) && hdid.IndexOf(".") > 0)
                                {
                                    string hdidNext = "";
                                    string hdidGoc = hdid.Split('.')[0];
                                    int iNext = 1;
                                    bool coDongCon = false;
                                    do
                                    {
                                        // The look-ahead stops on a single-row table or once the
                                        // offset passes the row count.
                                        if (rowValues.Count == 1 || iNext > rowValues.Count)
                                            break;
                                        // Reads the AL id of the row iNext places below the
                                        // current one.
                                        hdidNext = GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x + iNext, iAL, "0");
                                        if (!HTKKFormater.isNullString(hdidNext) && hdidNext.IndexOf(hdidGoc + "_") >= 0)
                                        {
                                            coDongCon = true;
                                            break;
                                        }
                                        iNext++;
                                    } while (HTKKFormater.isNullString(hdidNext) || hdidNext.IndexOf(".") >= 0);

                                    if (!coDongCon)
                                    {
                                        winFpSpread.Sheets[1].Cells[dataRowS + i_x - 1, iAL - 1].Text = "";
                                        hdid = "";
                                    }
                                }

                                // Each value returned by splitKy holds a start text in element 0
                                // and an end text in element 1, written to Y and Z of one inserted
                                // row.
                                dicKy = splitKy(strTuNgay, strDenNgay);

                                // Expansion needs more than one period, no group id on the row,
                                // and column G unchecked. Convert.ToBoolean accepts only True or
                                // False text (or null), so other text throws and ends the method
                                // through the catch.
                                if (dicKy.Count > 1 && HTKKFormater.isNullString(hdid) && !Convert.ToBoolean(checkNgayLuyKe))
                                {
                                    int iRow = 1;
                                    sttTotalError++;
                                    int ic = 0;
                                    foreach (KeyValuePair<int, string[]> key in dicKy)
                                    {
                                        // Example: with dataRowS 10 and i_x 0, the current row is
                                        // zero-based 9. The first period is written to zero-based
                                        // row 10, just below it, and the second to 11.
                                        int newDataRowS = dataRowS + i_x + iRow - 1;
                                        ic++;
                                        // Positions past the end of the table are moved to start +
                                        // count - 1.
                                        if (newDataRowS < Table.Location.DataLocationTemplateRowStart)
                                            newDataRowS = Table.Location.DataLocationTemplateRowStart + Table.RowsValues.Count - 1;
                                        else if (newDataRowS > Table.Location.DataLocationTemplateRowStart + Table.RowsValues.Count)
                                            newDataRowS = Table.Location.DataLocationTemplateRowStart + Table.RowsValues.Count - 1;
                                        InsertTableRow(winFpSpread.Sheets[1], newDataRowS, -1, newDataRowS, -1, -1, SheetInfo, 0);

                                        string[] arrKey = key.Value;
                                        // Y and Z of the new row take one period's start and end
                                        // texts.
                                        winFpSpread.Sheets[1].Cells[dataRowS + i_x + iRow - 1, iY - 1].Text = arrKey[0];
                                        winFpSpread.Sheets[1].Cells[dataRowS + i_x + iRow - 1, iZ - 1].Text = arrKey[1];
                                        // AA gets the text after the last '/' of the period start.
                                        winFpSpread.Sheets[1].Cells[dataRowS + i_x + iRow - 1, iAA - 1].Text = arrKey[0].Substring(arrKey[0].LastIndexOf("/") + 1);
                                        // The second column (index 1) is cleared on each new row.
                                        winFpSpread.Sheets[1].Cells[dataRowS + i_x + iRow - 1, 1].Text = "";
                                        // Children get "n_ic", and the parent's id is rewritten on
                                        // each pass. With three periods in group 2, the children
                                        // read 2_1, 2_2 and 2_3, and the parent ends as 2.3.
                                        winFpSpread.Sheets[1].Cells[dataRowS + i_x + iRow - 1, iAL - 1].Text = sttTotalError + "_" + ic;
                                        winFpSpread.Sheets[1].Cells[dataRowS + i_x - 1, iAL - 1].Text = sttTotalError + "." + ic;
                                        // CellChange_1 is run on the new row's Z, given as 1-based
                                        // row and column like the GetValueCustom reads.
                                        CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, dataRowS + i_x + iRow, iZ);
                                        iRow++;
                                    }
                                }
                            }
                        }

                        // Clears any earlier note on AA before the empty-row test can set it
                        // again.
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAA - 1, false);



                        // A row where every listed text is empty and U, V and W are all zero gets
                        // a note on AA. This note is not added to result.
                        if (HTKKFormater.isNullString(magiaoDacThu) && HTKKFormater.isNullString(ngayBanDau) && HTKKFormater.isNullString(strSeriChungTu)
                            && HTKKFormater.isNullString(ngayChungTu) && HTKKFormater.isNullString(ngayPhatHanh) && HTKKFormater.isNullString(sohoadonChungTu)
                            && HTKKFormater.isNullString(strTuNgay) && HTKKFormater.isNullString(strDenNgay)
                            && ConvertHelpers.ConvertToDouble(decSoLuongCap) == 0 && ConvertHelpers.ConvertToDouble(decSoLuong) == 0 && ConvertHelpers.ConvertToDouble(decThanhTien) == 0)
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAA - 1, backGroundRed, 0);
                        }

                        // Earlier notes on V, F, H, N, I, J, T, Y, Z and AB are cleared, so a
                        // corrected cell loses its old note before the checks below run.
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iV - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iF - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iH - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iN - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iI - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iJ - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iT - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iY - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iZ - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAB - 1, false);

                        #region " Validate Hop Dong Dac Thu Nguoi Giao Hang"
                        // Parse flags and values are shared by both branches. isDate1 and isDate2
                        // stay false when Y or Z is empty.
                        bool isDate1 = false;
                        bool isDate2 = false;
                        DateTime dt1 = DateTime.MinValue;
                        DateTime dt2 = DateTime.MinValue;
                        bool isDate = false;
                        DateTime dt = DateTime.MinValue;
                        if (ConvertHelpers.ConvertToBool(checkNgayLuyKe))
                        {
                            targetDacThu = true;
                            if (HTKKFormater.isNullString(ngayBanDau))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iH - 1, backGroundRed, 0);
                                result.Add(1);
                            }

                            if (!Convert.ToBoolean(checkDacThu) && !Convert.ToBoolean(checkKinhDoanh))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iI - 1, backGroundRed, 0);
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iJ - 1, backGroundRed, 0);
                                result.Add(1);
                            }

                            if (HTKKFormater.isNullString(ngayChungTu))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iN - 1, backGroundRed, 0);
                                result.Add(1);

                            }

                            else
                            {
                                isDate = false;
                                // The out flag reports whether the text parsed. Message 0071 from
                                // HTKKFile.GetMessage is used for every unparseable date in this
                                // method.
                                dt = HTKKFormater.ConvertToDateTime(ngayChungTu, out isDate);
                                if (!isDate)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iN - 1, HTKKFile.GetMessage("0071"), 0);
                                    result.Add(1);
                                }
                            }

                            if (HTKKFormater.isNullString(sohoadonChungTu))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iT - 1, backGroundRed, 0);
                                result.Add(1);
                            }

                            if (!HTKKFormater.isNullString(strTuNgay))
                            {
                                dt1 = HTKKFormater.ConvertToDateTime(strTuNgay, out isDate1);
                                if (!isDate1)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iY - 1, HTKKFile.GetMessage("0071"), 0);
                                    result.Add(1);
                                }
                            }

                            if (!HTKKFormater.isNullString(strDenNgay))
                            {
                                dt2 = HTKKFormater.ConvertToDateTime(strDenNgay, out isDate2);
                                if (!isDate2)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iZ - 1, HTKKFile.GetMessage("0071"), 0);
                                    result.Add(1);
                                }
                            }

                            // isDate1 != false has the same effect as isDate1. Equal start and end
                            // dates give 0 days and pass.
                            if (!HTKKFormater.isNullString(strTuNgay) && !HTKKFormater.isNullString(strDenNgay) && isDate1 != false && isDate2)
                            {
                                if ((dt2 - dt1).TotalDays < 0)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iY - 1, backGroundRed1, 0);
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iZ - 1, backGroundRed1, 0);
                                    result.Add(1);
                                }
                            }
                        }

                        else
                        {
                            // Without G, N is optional but must parse, and Y and Z are required.
                            // The AB count must be non-zero outside child rows, and periods feed
                            // the quarterly and continuity checks.
                            if (!HTKKFormater.isNullString(ngayChungTu))
                            {
                                isDate = false;
                                dt = HTKKFormater.ConvertToDateTime(ngayChungTu, out isDate);
                                if (!isDate)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iN - 1, HTKKFile.GetMessage("0071"), 0);
                                    result.Add(1);
                                }
                            }

                            if (HTKKFormater.isNullString(strTuNgay))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iY - 1, backGroundRed, 0);
                                result.Add(1);
                            }

                            else
                            {
                                dt1 = HTKKFormater.ConvertToDateTime(strTuNgay, out isDate1);
                                if (!isDate1)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iY - 1, HTKKFile.GetMessage("0071"), 0);
                                    result.Add(1);
                                }
                            }


                            if (HTKKFormater.isNullString(strDenNgay))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iZ - 1, backGroundRed, 0);
                                result.Add(1);
                            }

                            else
                            {
                                dt2 = HTKKFormater.ConvertToDateTime(strDenNgay, out isDate2);
                                if (!isDate2)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iZ - 1, HTKKFile.GetMessage("0071"), 0);
                                    result.Add(1);
                                }
                            }

                            if (!HTKKFormater.isNullString(strTuNgay) || !HTKKFormater.isNullString(strDenNgay))
                            {
                                // A pair of dd/MM/yyyy values adds ';' followed by 16 digits:
                                // ddMMyyyy of Y, then ddMMyyyy of Z.
                                soKyChon = soKyChon + ";" + strTuNgay.Replace("/", "") + strDenNgay.Replace("/", "");
                                // The dates are parsed again with the exact dd/MM/yyyy format.
                                // These values are compared only when both earlier parses
                                // succeeded.
                                dt1 = ConvertHelpers.ConvertToDateTime(strTuNgay, "dd/MM/yyyy");
                                dt2 = ConvertHelpers.ConvertToDateTime(strDenNgay, "dd/MM/yyyy");

                                if (isDate1 && isDate2)
                                {

                                    if ((dt2 - dt1).TotalDays < 0)
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iY - 1, backGroundRed1, 0);
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iZ - 1, backGroundRed1, 0);
                                        result.Add(1);
                                    }
                                }



                                // The selected period is encoded the same way. isKhong is
                                // recomputed on every row with Y or Z, but since soKyChon only
                                // grows, it stays false once the pair has appeared.
                                string dateKyChon = PeriodInfo.TuNgay.Replace("/", "") + PeriodInfo.DenNgay.Replace("/", "");
                                isKhong = soKyChon.IndexOf(dateKyChon) == -1 && PeriodInfo.KieuKy == "Q";
                            }
                            // Continuity is checked against the previous row, unless that row's AL
                            // id contains '.' (a group parent).
                            if ((i_x > 0) && (GeneralFunctions.GetValueCustom(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAL, "0").IndexOf(".") < 0))
                            {
                                string strMagiao = winFpSpread.Sheets[1].Cells[dataRowS + i_x - 1 - 1, iE - 1].Text.Trim();
                                // init holds the previous row's Z, so outTime is the following
                                // day. When both rows share the column-E value and the previous
                                // row's G is unchecked, the current Y must fall on exactly that
                                // day. Rows taking the G branch do not update init.
                                DateTime outTime = init.AddDays(1);
                                if ((outTime - ConvertHelpers.ConvertToDateTime(strTuNgay, "dd/MM/yyyy")).TotalDays != 0 && strMagiao == magiao &&
                                    !Convert.ToBoolean(winFpSpread.Sheets[1].Cells[dataRowS + i_x - 1 - 1, iG - 1].Value))
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1 - 1, iZ - 1, backGroundRed5, 0);
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iY - 1, backGroundRed5, 0);
                                    result.Add(1);
                                }
                            }

                            // Updated after the check, so the next row compares against this row's
                            // end.
                            init = ConvertHelpers.ConvertToDateTime(strDenNgay, "dd/MM/yyyy");

                            // AB must be non-zero for ordinary rows and group parents. Child rows,
                            // whose ids contain '_' but no '.', are exempt.
                            if (ConvertHelpers.ConvertToDouble(dscnDuocCapMa) == 0 && (HTKKFormater.isNullString(hdid) || ((!HTKKFormater.isNullString(hdid) && hdid.IndexOf(".") > -1))))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAB - 1, backGroundRed, 0);
                                result.Add(1);
                            }
                            else
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAB - 1, false);
                            }

                        }
                        #endregion

                        #region "check Chung tu"

                        // F is required on every row, whatever column G says.
                        if (HTKKFormater.isNullString(magiaoDacThu))
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iF - 1, backGroundRed, 0);
                            result.Add(1);
                        }
                        else
                        {
                            // dicKey is read before this row updates it, so the note reflects
                            // earlier rows with the same column-E value whose X was checked. The
                            // note is not added to result.
                            string isTrungStr = "";
                            dicKey.TryGetValue(magiao, out isTrungStr);
                            if (isTrungStr == "1")
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iF - 1, backGroundRed4, 0);
                            }
                            else
                                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iF - 1, false);
                        }

                        if (!HTKKFormater.isNullString(magiao))
                        {
                            string xxx = "";
                            dicKey.TryGetValue(magiao, out xxx);
                            // A checked X sets the value to "1" for good. An unchecked X only adds
                            // "0" when the value has no entry yet, so a later unchecked row never
                            // resets a "1".
                            if (ConvertHelpers.ConvertToBool(checkMST))
                                HTKKFile.AddOrUpdateDicStr(dicKey, magiao, "1");
                            else
                            {
                                if (HTKKFormater.isNullString(xxx))
                                    HTKKFile.AddOrUpdateDicStr(dicKey, magiao, "0");
                            }
                        }

                        // Earlier notes on U, P and K are cleared, because only the I-and-G case
                        // below sets them again.
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iU - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iP - 1, false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iK - 1, false);
                        //Validate Loai To khai
                        if (ConvertHelpers.ConvertToBool(checkDacThu) && ConvertHelpers.ConvertToBool(checkNgayLuyKe))
                        {
                            if (HTKKFormater.isNullString(ngayPhatHanh))
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iP - 1, backGroundRed, 0);
                                result.Add(1);
                            }

                            if (ConvertHelpers.ConvertToDouble(decSoLuongCap) == 0)
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iU - 1, backGroundRed, 0);
                                result.Add(1);
                            }
                        }
                        //Validate MSG
                        if (HTKKFormater.isNullString(msgInit))
                        {
                            // AI is required on every row.
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAI - 1, backGroundRed, 0);
                            result.Add(1);
                        }
                        else
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAI - 1, false);
                        }

                        //Validate MST
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAJ - 1, false);
                        // AJ is required, and its old note was cleared on the line above.
                        if (HTKKFormater.isNullString(mstInit))
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAJ - 1, backGroundRed, 0);
                            result.Add(1);
                        }
                        else
                        {
                            // The value must contain '_' after its first character and split into
                            // exactly four parts. Every AJ failure uses the note from cell id
                            // E_23.
                            if (mstInit.IndexOf("_") > 0)
                            {
                                string[] arrMstInit = mstInit.Split('_');
                                if (arrMstInit.Length != 4)
                                {
                                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAJ - 1, HTKKFile.GetMessage(winFpSpread.Sheets[1], GeneralFunctions.ArrayCellId("E_23")), 0);
                                    result.Add(1);
                                }
                                else
                                {
                                    // Part 0 must equal TTinChung.maCQTNoiNop.
                                    if (HTKKFormater.isNullString(arrMstInit[0]) || (!HTKKFormater.isNullString(arrMstInit[0])
                                        && !arrMstInit[0].Equals(TTinChung.maCQTNoiNop)))
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAJ - 1, HTKKFile.GetMessage(winFpSpread.Sheets[1], GeneralFunctions.ArrayCellId("E_23")), 0);
                                        result.Add(1);
                                    }

                                    if (HTKKFormater.isNullString(arrMstInit[1]))
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAJ - 1, HTKKFile.GetMessage(winFpSpread.Sheets[1], GeneralFunctions.ArrayCellId("E_23")), 0);
                                        result.Add(1);
                                    }
                                    else
                                    {
                                        // Part 1 must equal mst when it is no longer than mst, or
                                        // start with mst when it is longer. With mst "123": "123"
                                        // and "1234" pass, while "12" and "1299" fail.
                                        if ((TTinChung.mst.Length >= arrMstInit[1].Length && !arrMstInit[1].Equals(TTinChung.mst))
                                            || (TTinChung.mst.Length < arrMstInit[1].Length && !(arrMstInit[1].Substring(0, TTinChung.mst.Length).Equals(TTinChung.mst))))
                                        {
                                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAJ - 1, HTKKFile.GetMessage(winFpSpread.Sheets[1], GeneralFunctions.ArrayCellId("E_23")), 0);
                                            result.Add(1);
                                        }
                                    }

                                    if (HTKKFormater.isNullString(arrMstInit[2]))
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAJ - 1, HTKKFile.GetMessage(winFpSpread.Sheets[1], GeneralFunctions.ArrayCellId("E_23")), 0);
                                        result.Add(1);
                                    }
                                    else
                                    {

                                        DateTime datePhatHanh = System.DateTime.Now;
                                        // Part 2 is normalised by toDateDDMMYYYY and must then
                                        // parse as dd/MM/yyyy. datePhatHanh only receives the
                                        // parsed value.
                                        string patternKyHH = HTKKFormater.toDateDDMMYYYY(arrMstInit[2], false);
                                        if (!HTKKFormater.IsDateTime(patternKyHH, "dd/MM/yyyy", out datePhatHanh))
                                        {
                                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAJ - 1, HTKKFile.GetMessage(winFpSpread.Sheets[1], GeneralFunctions.ArrayCellId("E_23")), 0);
                                            result.Add(1);
                                        }
                                    }

                                    // Part 3 must be a non-zero integer. Text that ConvertToInt
                                    // reads as 0 fails as well, and each failed part records its
                                    // own error.
                                    if (HTKKFormater.isNullString(arrMstInit[3]) || ((!HTKKFormater.isNullString(arrMstInit[3]))
                                        && ConvertHelpers.ConvertToInt(arrMstInit[3], 0) == 0))
                                    {
                                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAJ - 1, HTKKFile.GetMessage(winFpSpread.Sheets[1], GeneralFunctions.ArrayCellId("E_23")), 0);
                                        result.Add(1);
                                    }
                                }
                            }
                            else
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iAJ - 1, HTKKFile.GetMessage(winFpSpread.Sheets[1], GeneralFunctions.ArrayCellId("E_23")), 0);
                                result.Add(1);
                            }
                        }

                        #endregion
                    }
                    if (isKhong)
                    {
                        // Shown once per table after its rows, using message code 0373.
                        frmMessage frmMs = new frmMessage("0373", "3", "1", "Thông báo");
                        frmMs.ShowDialog();
                    }
                }

                //Kiem tra tinh nhat quan
                if (dicKey.Count > 1 && PeriodInfo.KieuKy == "Q")
                {
                    // More than one distinct column-E value in a quarterly declaration puts
                    // backGroundRed2 on F of every row in every table. It forces the tab pink
                    // through dem, not through result.
                    for (int i_t = 0; i_t < SheetInfo.Tables.Count; i_t++)
                    {
                        HTKKCMCTableInfo Table = SheetInfo.Tables[i_t];
                        HTKKCMCDataLocation Loc = Table.Location;
                        //Đầu vùng dữ liệu
                        int dataRowS = Loc.DataLocationTemplateRowStart;
                        int rowValues = Table.RowsValues.Count;

                        //Validate Tu giao
                        for (int i_x = 0; i_x < rowValues; i_x++)
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iF - 1, backGroundRed2, 0);
                        }
                    }
                    dem = 2;
                    // Layout is resumed only while the modal message 0369 is open and suspended
                    // again after it closes.
                    winFpSpread.ResumeLayout();
                    frmMessage frmMs = new frmMessage("0369", "3", "1", "Thông báo");
                    frmMs.ShowDialog();
                    winFpSpread.SuspendLayout();
                }
                else
                {
                    // Otherwise each table's F column is judged by targetDacThu, which reflects
                    // rows of all tables.
                    for (int i_t = 0; i_t < SheetInfo.Tables.Count; i_t++)
                    {
                        HTKKCMCTableInfo Table = SheetInfo.Tables[i_t];
                        HTKKCMCDataLocation Loc = Table.Location;
                        //Đầu vùng dữ liệu
                        int dataRowS = Loc.DataLocationTemplateRowStart;
                        int rowValues = Table.RowsValues.Count;
                        //Validate Hop dong dac thu
                        if (targetDacThu == false)
                        {
                            // When no row anywhere had G checked, every F cell gets
                            // backGroundRed3, and one error is recorded per table.
                            for (int i_x = 0; i_x < rowValues; i_x++)
                            {
                                TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[1], dataRowS + i_x - 1, iF - 1, backGroundRed3, 0);
                            }
                            result.Add(1);
                        }
                        else
                        {
                            for (int i_x = 0; i_x < rowValues; i_x++)
                            {
                                // F cells whose back colour is Color.Pink keep their notes. All
                                // other F cells have theirs removed.
                                if (winFpSpread.Sheets[1].Cells[dataRowS + i_x - 1, iF - 1].BackColor == Color.Pink)
                                    continue;
                                else
                                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(winFpSpread.Sheets[1], dataRowS + i_x - 1, iF - 1, false);
                            }
                            // dem is reset here, but any 1 in result still raises it to 2 below.
                            dem = 0;
                        }
                    }
                }



                // isFirtLoad is cleared before ButtonClick_1 runs on the same spread and
                // declaration objects with 1, 1.
                isFirtLoad = false;
                ButtonClick_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 1, 1);

                // dicHDXoa is emptied again after ButtonClick_1 returns.
                dicHDXoa = new Dictionary<string, string>();
                for (int x = 0; x < result.Count; x++)
                    if (result[x] == 1)
                    {
                        // A single recorded error is enough to make the tab pink.
                        dem = 2;
                        break;
                    }

                // Tab index 1 of the spread's tab strip, matching Sheets[1], shows the outcome.
                if (dem == 2)
                    winFpSpread.Sheets[1].FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (dem == 1)
                    winFpSpread.Sheets[1].FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.Sheets[1].FpSpread.TabStrip[1].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                // Any exception is logged with this method's name and then swallowed. Notes
                // already set remain, and if the failure comes before the tab colour is set, the
                // tab keeps its previous colour.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion


    }
}
