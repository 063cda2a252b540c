/*
 * Checks the rows of the second sheet's tables, flags failing cells through SetNodeBackGroundPink
 * with a message text, and colours that sheet's tab by the outcome. Validate_1 first undoes split
 * rows for the group keys in deletedInvoiceKeys. It then walks every row. A date range running
 * into a later year is broken into child rows through splitKy, InsertTableRow and CellChange_1.
 * Each row is checked for required cells, date format and order, continuity with the row above,
 * the four-part AJ code and the column E flags. An error list, dictionaryMst, strSumPeriod and
 * isCheckRowChange are shared across tables and drive the sheet-wide checks after the loop, before
 * ButtonClick_1 runs and the tab colour is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CT20aSheetReader
    {
        /// <summary>
        /// Validates sheet index 1 against the layout in ToKhaiInfo.SheetInfos[1]. TTinChung
        /// supplies the expected authority code and tax number for column AJ, and PeriodInfo
        /// supplies the declared period and its kind. Nothing is returned: the results are the cell
        /// flags, modal messages and the colour of tab 1. GetValueCustom takes 1-based rows and
        /// columns while the Cells indexer is 0-based. The same cell is therefore start + index in
        /// one and start + index - 1 in the other, and columns likewise differ by one.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Result code: 2 turns the tab pink, 1 yellow and anything else white. It becomes 2
            // through the multi-tax-code check or when the error list holds any entry.
            var iReturn = 0;
            // Message texts are read from column E of the last sheet, at 0-based rows 14, 20, 23,
            // 24, 25 and 30, and attached to flagged cells below. These reads sit before the try
            // block, so an exception here is not caught by the handler at the end. This one is
            // used for empty required cells.
            var maloi09Col = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // Attached to Y and Z when the to-date is earlier than the from-date.
            var maloi18Col = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // Attached to F on every row when more than one column E value is recorded in a
            // quarterly declaration.
            var maloi19Col = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // Attached to the upper Z and the lower Y when two neighbouring rows with the same
            // column E text are not contiguous.
            var maloi21Col = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // Attached to F when an earlier row with the same column E text had column X checked.
            var maloi23Col = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // Attached to F on every row when no row in any table has column G checked.
            var maloi24Col = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            try
            {
                // Only the second sheet and its matching SheetInfos entry are validated. Both
                // indexes must describe the same sheet, or the row positions taken from the table
                // layout will not line up with the cells.
                var sheetView = winFpSpread.Sheets[1];
                var sheet = ToKhaiInfo.SheetInfos[1];
                // Error list: each failed check appends 1, and any entry makes the final result 2.
                // It is declared outside the table loop, so errors from every table count.
                var iTableSoLanThayDoi = new List<int>();
                // Maps a row's column E text to "1" once a row with that text had column X
                // checked, otherwise to "0". It is shared by all tables, and its key count drives
                // the quarterly multi-code check after the loop.
                var dictionaryMst = new Dictionary<string, string>();
                // Becomes true once any row in any table has column G checked. If it stays false,
                // every F cell gets the maloi24Col text after the loop.
                var isCheckRowChange = false;
                // Grows by ";" plus each G-unchecked row's from-date and to-date digits with
                // slashes removed. It is never reset between tables and is searched for the
                // declared period.
                var strSumPeriod = "";
                // Holds the previous G-unchecked row's to-date for the continuity check. Only rows
                // with G unchecked overwrite it.
                var minDateSoSanhNgay = new DateTime(1990, 10, 10);//ngày dùng để so sánh
                // ColumnLettersToIndex is 1-based, as the trailing numbers show. That is why every
                // Cells lookup subtracts 1, while GetValueCustom takes these values unchanged.
                var iCot_E_Col = HTKKFile.ColumnLettersToIndex("E");//5
                var iCot_F_Col = HTKKFile.ColumnLettersToIndex("F");//6
                var iCot_G_Col = HTKKFile.ColumnLettersToIndex("G");//7
                var iCot_H_Col = HTKKFile.ColumnLettersToIndex("H");//8
                var iCot_I_Col = HTKKFile.ColumnLettersToIndex("I");//9
                var iCot_J_Col = HTKKFile.ColumnLettersToIndex("J");//10
                var iCot_K_Col = HTKKFile.ColumnLettersToIndex("K");//11
                var iCot_N_Col = HTKKFile.ColumnLettersToIndex("N");//14
                var iCot_P_Col = HTKKFile.ColumnLettersToIndex("P");//16
                var iCot_S_Col = HTKKFile.ColumnLettersToIndex("S");//19
                var iCot_T_Col = HTKKFile.ColumnLettersToIndex("T");//20
                var iCot_U_Col = HTKKFile.ColumnLettersToIndex("U");//21
                var iCot_V_Col = HTKKFile.ColumnLettersToIndex("V");//22
                var iCot_W_Col = HTKKFile.ColumnLettersToIndex("W");//23
                var iCot_X_Col = HTKKFile.ColumnLettersToIndex("X");//24
                var iCot_Y_Col = HTKKFile.ColumnLettersToIndex("Y");//25
                var iCot_Z_Col = HTKKFile.ColumnLettersToIndex("Z");//26
                var iCot_AA_Col = HTKKFile.ColumnLettersToIndex("AA");//27
                var iCot_AB_Col = HTKKFile.ColumnLettersToIndex("AB");//28
                var iCot_AC_Col = HTKKFile.ColumnLettersToIndex("AC");//29
                var iCot_AD_Col = HTKKFile.ColumnLettersToIndex("AD");//30
                var iCot_AE_Col = HTKKFile.ColumnLettersToIndex("AE");//31
                var iCot_AF_Col = HTKKFile.ColumnLettersToIndex("AF");//32
                var iCot_AG_Col = HTKKFile.ColumnLettersToIndex("AG");//33
                var iCot_AI_Col = HTKKFile.ColumnLettersToIndex("AI");//35
                var iCot_AJ_Col = HTKKFile.ColumnLettersToIndex("AJ");//36
                var iCot_AL_Col = HTKKFile.ColumnLettersToIndex("AL");//38
                var i = 0;
                //for table
                for (; i < sheet.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheet.Tables[i];
                    var tableLocation = tableInfo.Location;
                    // First data row of the table, in 1-based terms.
                    var dataLocationTemplateRowStart = tableLocation.DataLocationTemplateRowStart;
                    // lstValues is the same list object as the table's RowsValues, so removals
                    // through sheet.Tables[i].RowsValues shrink it, and loops bounded by
                    // lstValues.Count follow the change.
                    var lstValues = tableInfo.RowsValues;
                    var dicBangKeHDRa = new Dictionary<string, string>();
                    // Numbers the split groups created in this table. Each new split parent takes
                    // the next value, which becomes the prefix of its markers in column AL.
                    var demBK = 0;
                    // deletedInvoiceKeys is read right after this call and emptied again once the
                    // scan below has finished.
                    GetRowDelete(winFpSpread, ToKhaiInfo);
                    sheetView.SetActiveCell(0, sheetView.ActiveColumn.Index);
                    // Undoes splits for each group key. Column AL holds "n.m" on a split parent
                    // and "n_m" on its children, where n is the group number, as written by the
                    // split code further down.
                    foreach (var t in deletedInvoiceKeys)
                    {
                        // This default is never used for a match, because keys without "." or "_"
                        // are skipped just below.
                        string[] arrStrKeys = { "0", "0" };
                        if (t.Key.IndexOf(".") == -1 && t.Key.IndexOf("_") == -1)
                        {
                            continue;
                        }
                        // A key with both separators ends up split on '_' because that split runs
                        // second. Only element 0, the group number, is compared below.
                        if (t.Key.IndexOf(".") > -1) arrStrKeys = t.Key.Split('.');
                        if (t.Key.IndexOf("_") > -1) arrStrKeys = t.Key.Split('_');
                        // check stays true across restarts once the group's parent has been seen.
                        // Every child of the group found after that is removed.
                        var check = false;
                        var restart = true;
                        // A removal shifts the rows below it, so the scan restarts from the top
                        // after each one. Example: key "2.1" with markers "2.3", "2_1", "2_2",
                        // "2_3" in rows 0 to 3. Pass one clears the parent and removes row 1. Each
                        // later pass skips the now-empty parent and removes the next child. The
                        // final pass finds nothing, leaving only the parent with its marker
                        // cleared.
                        while (restart)
                        {
                            restart = false;
                            for (var k = 0; k < lstValues.Count; k++)
                            {
                                // The marker is read with the 1-based row; the writes below use
                                // the same row in 0-based form.
                                var danhDauBo = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + k, iCot_AL_Col, "0");
                                // Rows without a marker were never part of a split.
                                if (HTKKFormater.isNullString(danhDauBo))
                                {
                                    continue;
                                }
                                // The group number before the separator must equal the key's,
                                // so group "1" does not match markers of groups 10 or 11.
                                if (danhDauBo.Split('.', '_')[0] != arrStrKeys[0])
                                {
                                    continue;
                                }
                                // Parent row: its marker is cleared, and from now on children of
                                // this group are removed.
                                if (danhDauBo.IndexOf(".") > -1)
                                {
                                    sheetView.Cells[dataLocationTemplateRowStart + k - 1, iCot_AL_Col - 1].Text = "";
                                    check = true;
                                }
                                else if (k > 0)
                                {
                                    // A child seen before its parent only loses its marker. A
                                    // child marker in the first data row (k of 0) is left
                                    // untouched.
                                    if (check)
                                    {
                                        // The index expression reduces to k because tableInfo is
                                        // sheet.Tables[i]. The data entry and the sheet row are
                                        // removed together so the list and the grid stay aligned.
                                        sheet.Tables[i].RowsValues.RemoveAt(dataLocationTemplateRowStart + k - sheet.Tables[i].Location.DataLocationTemplateRowStart);
                                        RemoveDataRows(sheetView, dataLocationTemplateRowStart + k - 1, 1, sheet);
                                        restart = true;
                                        break;
                                    }
                                    sheetView.Cells[dataLocationTemplateRowStart + k - 1, iCot_AL_Col - 1].Text = "";
                                }
                            }
                        }
                    }
                    deletedInvoiceKeys = new Dictionary<string, string>();
                    // Reset for each table, while strSumPeriod keeps growing across tables. A
                    // period match found in an earlier table therefore keeps this false in later
                    // ones.
                    var isCheckDiffRow = false;
                    for (var index = 0; index < lstValues.Count; index++)// so luong dong dang ke
                    {
                        // Column E text of the row, trimmed. It is the key into dictionaryMst and
                        // the value compared with the row above in the continuity check.
                        var strRow = sheetView.Cells[dataLocationTemplateRowStart + index - 1, iCot_E_Col - 1].Text.Trim();
                        // Each GetValueCustom call takes the 1-based row and column plus a
                        // per-column format argument. The three date columns N, Y and Z share the
                        // same argument.
                        var strCol_F = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_F_Col, "0");
                        var bColG = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_G_Col, "2");
                        var strColH = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_H_Col, "0");
                        var bcolI = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_I_Col, "2");
                        var bCol_J = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_J_Col, "2");
                        var strColK = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_K_Col, "0");
                        var iColN = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_N_Col, "14");
                        var strColP = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_P_Col, "0");
                        var iColS = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_S_Col, "2");
                        var strColT = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_T_Col, "0");
                        var colU_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_U_Col, "NumberCellType");
                        var colV_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_V_Col, "NumberCellType");
                        var colW_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_W_Col, "NumberCellType");
                        var colX_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_X_Col, "2");
                        var strCotY_col = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_Y_Col, "14");
                        var colZ_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_Z_Col, "14");
                        var colAA_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_AA_Col, "NumberCellType");
                        var colAB_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_AB_Col, "NumberCellType");
                        var colAC_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_AC_Col, "NumberCellType");
                        var colAD_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_AD_Col, "NumberCellType");
                        var colAE_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_AE_Col, "NumberCellType");
                        var colAF_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_AF_Col, "NumberCellType");
                        var colAG_Value = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_AG_Col, "NumberCellType");
                        var strMsg = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_AI_Col, "0");
                        var strMst = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_AJ_Col, "0");
                        var stringNgay = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index, iCot_AL_Col, "0");
                        var sBienSoXe = new Dictionary<int, string[]>();
                        // Year part of Y: the text after the last "/". When there is no "/",
                        // LastIndexOf gives -1 and the whole text is used.
                        var Nam_G = strCotY_col.Substring(strCotY_col.LastIndexOf("/") + 1);
                        var Nam_H = colZ_Value.Substring(colZ_Value.LastIndexOf("/") + 1);
                        // Splitting is considered only when both dates are present and Z's year
                        // exceeds Y's, that is, when the range runs into a later year. For
                        // example, a Z year one above the Y year gives a difference of 1 and
                        // enters this block.
                        if (!HTKKFormater.isNullString(colZ_Value) && !HTKKFormater.isNullString(strCotY_col))
                        {
                            if (ConvertHelpers.ConvertToInt(Nam_H, 0) - ConvertHelpers.ConvertToInt(Nam_G, 0) > 0)
                            {
                                // A row already marked as a split parent keeps its marker only if
                                // a child of its group follows it. The search moves downward,
                                // passing over empty markers and other parents. It stops at the
                                // first child marker belonging to another group.
                                if (!HTKKFormater.isNullString(stringNgay) && stringNgay.IndexOf(".") > 0)
                                {
                                    var tempNgayTen = "";
                                    var arrStrMaToKhai = stringNgay.Split('.');
                                    var iDem = 1;
                                    var isComback = false;
                                    
                                    while (true)
                                    {
                                        // The search covers at most lstValues.Count rows below. A
                                        // one-row table never searches, so its parent marker is
                                        // always cleared.
                                        if (lstValues.Count == 1 || iDem > lstValues.Count) break;
                                        tempNgayTen = GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index + iDem, iCot_AL_Col, "0");
                                        // The match is by substring: the group number followed by
                                        // "_" anywhere in the marker.
                                        if (!HTKKFormater.isNullString(tempNgayTen) && tempNgayTen.IndexOf(arrStrMaToKhai[0] + "_") >= 0)
                                        {
                                            isComback = true;
                                            break;
                                        }
                                        iDem++;
                                        if (HTKKFormater.isNullString(tempNgayTen) || tempNgayTen.IndexOf(".") >= 0)
                                        {
                                            continue;
                                        }
                                        break;
                                    }
                                    // No child was found, so the parent marker and stringNgay are
                                    // cleared. That lets the split condition below treat the row
                                    // as unsplit and split it again.
                                    if (!isComback)
                                    {
                                        sheetView.Cells[dataLocationTemplateRowStart + index - 1, iCot_AL_Col - 1].Text = "";
                                        stringNgay = "";
                                    }
                                }
                                // splitKy breaks the Y–Z range into pieces. For each value,
                                // element [0] is written to Y and element [1] to Z below.
                                sBienSoXe = splitKy(strCotY_col, colZ_Value);
                                // A split happens only when there is more than one piece, the row
                                // has no marker and column G is unchecked.
                                if (sBienSoXe.Count > 1 && HTKKFormater.isNullString(stringNgay) && !Convert.ToBoolean(bColG))
                                {
                                    // Piece n goes into the n-th row directly below the parent.
                                    // The parent's marker is rewritten on each pass and ends as
                                    // demBK.count, while the children get demBK_1, demBK_2 and so
                                    // on. Example: the second split in a table yielding three
                                    // pieces leaves "2.3" on the parent and "2_1", "2_2", "2_3"
                                    // below it.
                                    var iDemK = 1;
                                    demBK++;
                                    var iDemCondition = 0;
                                    foreach (var iTemp in sBienSoXe)
                                    {
                                        // The insert position is clamped. Below the table start,
                                        // or beyond start plus the row count, it becomes the
                                        // table's last data row.
                                        var indexRow = dataLocationTemplateRowStart + index + iDemK - 1;
                                        iDemCondition++;
                                        if (indexRow < tableInfo.Location.DataLocationTemplateRowStart)
                                            indexRow = tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count - 1;
                                        else if (indexRow > tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count)
                                            indexRow = tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count - 1;

                                        // InsertTableRow receives the clamped row, while the cell
                                        // writes that follow use the unclamped position.
                                        InsertTableRow(sheetView, indexRow, -1, indexRow, -1, -1, sheet, 0);
                                        var sztemp = iTemp.Value;
                                        sheetView.Cells[dataLocationTemplateRowStart + index + iDemK - 1, iCot_Y_Col - 1].Text = sztemp[0];
                                        sheetView.Cells[dataLocationTemplateRowStart + index + iDemK - 1, iCot_Z_Col - 1].Text = sztemp[1];
                                        // AA receives the year part of the piece's from-date, that
                                        // is, the text after its last "/".
                                        sheetView.Cells[dataLocationTemplateRowStart + index + iDemK - 1, iCot_AA_Col - 1].Text = sztemp[0].Substring(sztemp[0].LastIndexOf("/") + 1);
                                        sheetView.Cells[dataLocationTemplateRowStart + index + iDemK - 1, 1].Text = "";
                                        sheetView.Cells[dataLocationTemplateRowStart + index + iDemK - 1, iCot_AL_Col - 1].Text = demBK + "_" + iDemCondition;
                                        sheetView.Cells[dataLocationTemplateRowStart + index - 1, iCot_AL_Col - 1].Text = demBK + "." + iDemCondition;

                                        // Called for the new child row, with its 1-based row and
                                        // column Z, once Y, Z, AA and both markers are set.
                                        CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, dataLocationTemplateRowStart + index + iDemK, iCot_Z_Col);
                                        iDemK++;
                                    }
                                }

                            }
                        }

                        // Old flags on the checked columns are cleared first so that a corrected
                        // cell loses its mark. Each check below flags the cell again if it still
                        // fails.
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_AA_Col - 1);
                        // A row whose text fields are all empty and whose U, V and W are all zero
                        // gets the maloi09Col text on AA.
                        if (HTKKFormater.isNullString(strCol_F)
                            && HTKKFormater.isNullString(strColH)
                            && HTKKFormater.isNullString(strColK)
                            && HTKKFormater.isNullString(iColN)
                            && HTKKFormater.isNullString(strColP)
                            && HTKKFormater.isNullString(strColT)
                            && HTKKFormater.isNullString(strCotY_col)
                            && HTKKFormater.isNullString(colZ_Value)
                            && ConvertHelpers.ConvertToDouble(colU_Value) == 0
                            && ConvertHelpers.ConvertToDouble(colV_Value) == 0
                            && ConvertHelpers.ConvertToDouble(colW_Value) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                           iCot_AA_Col - 1, maloi09Col, 0);
                        }
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_V_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_F_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_H_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_N_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_I_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_J_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_T_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_Y_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_Z_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_AB_Col - 1);
                        // Parse results for this row. The dates stay MinValue when a column is
                        // empty, because its parse is skipped.
                        var okValidDateCol_G = false;
                        var okValidDateCol_H = false;
                        var dateColGDataValue = DateTime.MinValue;
                        var dateColHDataValue = DateTime.MinValue;
                        var okValidDateCol_N = false;
                        var dateColNDataValue = DateTime.MinValue;
                        if (ConvertHelpers.ConvertToBool(bColG))
                        {
                            // Any checked G in any table switches off the maloi24Col check after
                            // the loop.
                            isCheckRowChange = true;
                            if (HTKKFormater.isNullString(strColH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                               iCot_H_Col - 1, maloi09Col, 0);
                                iTableSoLanThayDoi.Add(1);
                            }
                            if (!Convert.ToBoolean(bcolI) && !Convert.ToBoolean(bCol_J))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                               iCot_I_Col - 1, maloi09Col, 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                               iCot_J_Col - 1, maloi09Col, 0);
                                //Trường hợp 2 cột "Cá nhân" (cột I) và cột "Tổ chức" (cột J) cùng được để trống.
                                iTableSoLanThayDoi.Add(1);
                            }
                            if (HTKKFormater.isNullString(iColN))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1, iCot_N_Col - 1, maloi09Col, 0);
                                iTableSoLanThayDoi.Add(1);
                                //Cột "Ngày cấp" (cột N) không được để trống.
                            }
                            else
                            {
                                // Cot "Ngày cấp" (cột N) chưa đúng định dạng (dd/MM/yyyy).
                                dateColNDataValue = HTKKFormater.ConvertToDateTime(iColN, out okValidDateCol_N);
                                if (!okValidDateCol_N)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                                   iCot_N_Col - 1,
                                                                   HTKKFile.GetMessage("0071"), 0);
                                    iTableSoLanThayDoi.Add(1);
                                }
                            }
                            if (HTKKFormater.isNullString(strColT))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                               iCot_T_Col - 1, maloi09Col, 0);
                                iTableSoLanThayDoi.Add(1);
                            }
                            // Each date given here must parse, or the cell is flagged with message
                            // 0071.
                            if (!HTKKFormater.isNullString(strCotY_col))
                            {
                                //Cot "Từ ngày" (cột Y) chưa đúng định dạng (dd/MM/yyyy).
                                dateColGDataValue = HTKKFormater.ConvertToDateTime(strCotY_col, out okValidDateCol_G);
                                if (!okValidDateCol_G)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                                   iCot_Y_Col - 1,
                                                                   HTKKFile.GetMessage("0071"), 0);
                                    iTableSoLanThayDoi.Add(1);
                                }
                            }
                            if (!HTKKFormater.isNullString(colZ_Value))
                            {
                                //Cot "Đến ngày" (cột Z) chưa đúng định dạng (dd/MM/yyyy).
                                dateColHDataValue = HTKKFormater.ConvertToDateTime(colZ_Value, out okValidDateCol_H);
                                if (!okValidDateCol_H)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                                   iCot_Z_Col - 1,
                                                                   HTKKFile.GetMessage("0071"), 0);
                                    iTableSoLanThayDoi.Add(1);
                                }
                            }
                            // The order check runs only when both dates parsed. Equal dates give 0
                            // days and pass; a to-date earlier than the from-date flags both
                            // cells.
                            if (!HTKKFormater.isNullString(strCotY_col) && !HTKKFormater.isNullString(colZ_Value) &&
                                okValidDateCol_G == true && okValidDateCol_H == true)
                            {
                                if ((dateColHDataValue - dateColGDataValue).TotalDays < 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                                   iCot_Y_Col - 1, maloi18Col,
                                                                   0);
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                                   iCot_Z_Col - 1, maloi18Col,
                                                                   0);
                                    //" Tu ngay, den ngay sai
                                    iTableSoLanThayDoi.Add(1);
                                }
                            }
                        }
                        else
                        {
                            // G unchecked: Y and Z are required and must parse. N is optional but
                            // must parse when present.
                            if (!HTKKFormater.isNullString(iColN))
                            {
                                okValidDateCol_N = false;
                                dateColNDataValue = HTKKFormater.ConvertToDateTime(iColN, out okValidDateCol_N);
                                if (!okValidDateCol_N)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                                   iCot_N_Col - 1,
                                                                   HTKKFile.GetMessage("0071"), 0);
                                    iTableSoLanThayDoi.Add(1);
                                }
                            }

                            // An empty Y or Z gets the maloi09Col text.
                            if (HTKKFormater.isNullString(strCotY_col))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                               iCot_Y_Col - 1, maloi09Col, 0);
                                //Không được để trống 
                                iTableSoLanThayDoi.Add(1);
                            }
                            else
                            {
                                //Cot "Từ ngày" (cột Y) chưa đúng định dạng (dd/MM/yyyy).
                                dateColGDataValue = HTKKFormater.ConvertToDateTime(strCotY_col, out okValidDateCol_G);
                                if (!okValidDateCol_G)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                                   iCot_Y_Col - 1,
                                                                   HTKKFile.GetMessage("0071"), 0);
                                    iTableSoLanThayDoi.Add(1);
                                }
                            }
                            if (HTKKFormater.isNullString(colZ_Value))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                               iCot_Z_Col - 1, maloi09Col,
                                                               0);
                                iTableSoLanThayDoi.Add(1);
                            }
                            else
                            {
                                //Cot "Đến ngày" (cột Z) chưa đúng định dạng (dd/MM/yyyy).
                                dateColHDataValue = HTKKFormater.ConvertToDateTime(colZ_Value, out okValidDateCol_H);
                                if (!okValidDateCol_H)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                                   iCot_Z_Col - 1,
                                                                   HTKKFile.GetMessage("0071"), 0);
                                    iTableSoLanThayDoi.Add(1);
                                }
                            }

                            // Runs when either date is present, so a row with one empty side adds
                            // only the other side's digits to strSumPeriod.
                            if (!HTKKFormater.isNullString(strCotY_col) || !HTKKFormater.isNullString(colZ_Value))
                            {
                                // Each date contributes its 8 digits, so a complete row adds ";"
                                // plus 16 digits. strKyGanNhat below is built the same way from
                                // PeriodInfo, so a row covering exactly the declared period
                                // matches it as a substring.
                                strSumPeriod = strSumPeriod + ";" + strCotY_col.Replace("/", "") +
                                               colZ_Value.Replace("/", "");
                                // Re-parsed with a fixed dd/MM/yyyy pattern. The values are
                                // compared only when both earlier parses succeeded.
                                dateColGDataValue = ConvertHelpers.ConvertToDateTime(strCotY_col, "dd/MM/yyyy");
                                dateColHDataValue = ConvertHelpers.ConvertToDateTime(colZ_Value, "dd/MM/yyyy");
                                if (okValidDateCol_G && okValidDateCol_H)
                                {
                                    if ((dateColHDataValue - dateColGDataValue).TotalDays < 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView,
                                                                       dataLocationTemplateRowStart + index - 1,
                                                                       iCot_Y_Col - 1, maloi18Col, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView,
                                                                       dataLocationTemplateRowStart + index - 1,
                                                                       iCot_Z_Col - 1, maloi18Col, 0);
                                        iTableSoLanThayDoi.Add(1);
                                    }
                                }
                                //kiem tra ky thue
                                var strKyGanNhat = PeriodInfo.TuNgay.Replace("/", "") + PeriodInfo.DenNgay.Replace("/", "");
                                // For quarterly declarations only: if no row's period so far
                                // matches the declared quarter exactly, a notice is shown once
                                // after the table. Because the accumulated string only grows, a
                                // single match anywhere clears the flag for the rows after it.
                                isCheckDiffRow = strSumPeriod.IndexOf(strKyGanNhat) == -1 && PeriodInfo.KieuKy == "Q";
                            }
                            // Continuity with the row above, skipped for the first row and when
                            // the upper row carries a split-parent marker. When both rows share
                            // column E text and the upper row's G is unchecked, this from-date
                            // must fall exactly one day after the saved to-date. Example: an upper
                            // row ending on a month's last day requires this row to start on the
                            // next month's first day.
                            if (index > 0)
                            {
                                // The 1-based row start + index - 1 is the row above the current
                                // one.
                                if (GeneralFunctions.GetValueCustom(sheetView, dataLocationTemplateRowStart + index - 1, iCot_AL_Col, "0").IndexOf(".") < 0)
                                {
                                    var strMstT = sheetView.Cells[dataLocationTemplateRowStart + index - 2, iCot_E_Col - 1].Text.Trim();
                                    var tempdateNgay = minDateSoSanhNgay.AddDays(1);
                                    if ((tempdateNgay - ConvertHelpers.ConvertToDateTime(strCotY_col, "dd/MM/yyyy")).TotalDays != 0 && strMstT == strRow &&
                                        !Convert.ToBoolean(sheetView.Cells[dataLocationTemplateRowStart + index - 2, iCot_G_Col - 1].Value))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView,
                                                                       dataLocationTemplateRowStart + index - 2,
                                                                       iCot_Z_Col - 1, maloi21Col, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView,
                                                                       dataLocationTemplateRowStart + index - 1,
                                                                       iCot_Y_Col - 1, maloi21Col, 0);
                                        iTableSoLanThayDoi.Add(1);
                                    }
                                }
                            }

                            // Saved after the check so the next row compares against this row's
                            // to-date.
                            minDateSoSanhNgay = ConvertHelpers.ConvertToDateTime(colZ_Value, "dd/MM/yyyy");
                            // AB must be non-zero on unmarked rows and on split parents. Split
                            // children, whose markers contain "_", skip the check and have their
                            // flag removed.
                            if (ConvertHelpers.ConvertToDouble(colAB_Value) == 0 &&
                                (HTKKFormater.isNullString(stringNgay) ||
                                 !HTKKFormater.isNullString(stringNgay) && stringNgay.IndexOf(".") > -1))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                               iCot_AB_Col - 1, maloi09Col, 0);
                                iTableSoLanThayDoi.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1,
                                                                iCot_AB_Col - 1);
                            }
                        }

                        // F is required on every row, whatever G says.
                        if (HTKKFormater.isNullString(strCol_F))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                iCot_F_Col - 1, maloi09Col, 0);
                            //Cot "Mã số thuế" (cột F) không được để trống.
                            iTableSoLanThayDoi.Add(1);
                        }
                        else
                        {
                            // dictionaryMst is read before this row updates it, so an X on this
                            // row affects only later rows with the same column E text. A missing
                            // key leaves dTemp null, the TryGetValue default.
                            var dTemp = "";
                            dictionaryMst.TryGetValue(strRow, out dTemp);
                            if (dTemp == "1")
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                               iCot_F_Col - 1, maloi23Col, 0);
                            }
                            else HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1,
                                                                iCot_F_Col - 1);
                        }
                        // Rows with empty column E are not recorded. A stored "1" is never
                        // downgraded: an unchecked X writes "0" only when nothing is stored yet.
                        if (!HTKKFormater.isNullString(strRow))
                        {
                            var dTemp = "";
                            dictionaryMst.TryGetValue(strRow, out dTemp);
                            if (ConvertHelpers.ConvertToBool(colX_Value))
                            {
                                HTKKFile.AddOrUpdateDicStr(dictionaryMst, strRow, "1");
                            }
                            else if (HTKKFormater.isNullString(dTemp)) HTKKFile.AddOrUpdateDicStr(dictionaryMst, strRow, "0");
                        }
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_U_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_P_Col - 1);
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_K_Col - 1);
                        if (ConvertHelpers.ConvertToBool(bcolI) && ConvertHelpers.ConvertToBool(bColG))
                        {
                            if (HTKKFormater.isNullString(strColP))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                               iCot_P_Col - 1, maloi09Col, 0);
                                //Cot "Nơi cấp" (cột P) không được để trống.
                                iTableSoLanThayDoi.Add(1);
                            }
                            if (ConvertHelpers.ConvertToDouble(colU_Value) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                               iCot_U_Col - 1, maloi09Col, 0);
                                iTableSoLanThayDoi.Add(1);
                            }
                        }
                        // AI is required on every row.
                        if (HTKKFormater.isNullString(strMsg))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                           iCot_AI_Col - 1, maloi09Col, 0);
                            iTableSoLanThayDoi.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1,
                                                            iCot_AI_Col - 1);
                        }
                        // AJ's flag is cleared unconditionally and then raised again by any
                        // failing part. Several failing parts flag the same cell repeatedly, and
                        // each one adds an error.
                        HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1,
                                                        iCot_AJ_Col - 1);
                        if (HTKKFormater.isNullString(strMst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                                           iCot_AJ_Col - 1, maloi09Col, 0);
                            iTableSoLanThayDoi.Add(1);
                        }
                        else
                        {
                            // AJ must hold "_"-separated parts. A value with no "_", or with "_"
                            // only at position 0, fails as a whole.
                            if (strMst.IndexOf("_") > 0)
                            {
                                string[] aryTemp = strMst.Split('_');
                                // Any count other than four, such as three or five parts, fails
                                // once, and the per-part checks are skipped.
                                if (aryTemp.Length != 4)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView,
                                           dataLocationTemplateRowStart + index - 1,
                                           iCot_AJ_Col - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                    iTableSoLanThayDoi.Add(1);
                                }
                                else
                                {
                                    // The first part must equal TTinChung.maCQTNoiNop exactly; the
                                    // String.Equals comparison is ordinal and case-sensitive.
                                    if (HTKKFormater.isNullString(aryTemp[0]) || (!HTKKFormater.isNullString(aryTemp[0]) && !aryTemp[0].Equals(TTinChung.maCQTNoiNop)))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView,
                                                                       dataLocationTemplateRowStart + index - 1,
                                                                       iCot_AJ_Col - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                        iTableSoLanThayDoi.Add(1);
                                    }
                                    if (HTKKFormater.isNullString(aryTemp[1]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView,
                                                                       dataLocationTemplateRowStart + index - 1,
                                                                       iCot_AJ_Col - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                        iTableSoLanThayDoi.Add(1);
                                    }
                                    else
                                    {
                                        // When TTinChung.mst is at least as long as the second
                                        // part, the part must equal mst exactly, so a shorter part
                                        // always fails. When the part is longer, only its first
                                        // mst.Length characters are compared. Example: with a
                                        // 10-character mst, a 13-character part passes if its
                                        // first 10 characters equal mst.
                                        if ((TTinChung.mst.Length >= aryTemp[1].Length && !aryTemp[1].Equals(TTinChung.mst)) || (TTinChung.mst.Length < aryTemp[1].Length && !aryTemp[1].Substring(0, TTinChung.mst.Length).Equals(TTinChung.mst)))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1, iCot_AJ_Col - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                            iTableSoLanThayDoi.Add(1);
                                        }
                                    }
                                    if (HTKKFormater.isNullString(aryTemp[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView,
                                                                       dataLocationTemplateRowStart + index - 1,
                                                                       iCot_AJ_Col - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                        iTableSoLanThayDoi.Add(1);
                                    }
                                    else
                                    {
                                        // The third part is normalised by toDateDDMMYYYY and must
                                        // then parse as dd/MM/yyyy. The initial value of dDate
                                        // plays no part in the decision.
                                        var dDate = DateTime.Now;
                                        var sDateStr = HTKKFormater.toDateDDMMYYYY(aryTemp[2], false);
                                        if (!HTKKFormater.IsDateTime(sDateStr, "dd/MM/yyyy", out dDate))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView,
                                                                           dataLocationTemplateRowStart + index - 1,
                                                                           iCot_AJ_Col - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                            iTableSoLanThayDoi.Add(1);
                                        }
                                    }
                                    // A fourth part that is empty or converts to 0 fails.
                                    if (HTKKFormater.isNullString(aryTemp[3]) || (!HTKKFormater.isNullString(aryTemp[3]) && ConvertHelpers.ConvertToInt(aryTemp[3], 0) == 0))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView,
                                                                       dataLocationTemplateRowStart + index - 1,
                                                                       iCot_AJ_Col - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                        iTableSoLanThayDoi.Add(1);
                                    }
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView,
                                                               dataLocationTemplateRowStart + index - 1, iCot_AJ_Col - 1,
                                                               HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_23")), 0);
                                iTableSoLanThayDoi.Add(1);
                            }
                        }
                    }
                    // Shown once per table after its rows. The flag reflects the last row in this
                    // table that had a date.
                    if (isCheckDiffRow)
                    {
                        // frmMessage shows message 0373 modally; the remaining tables are
                        // validated only after it is closed.
                        var frm = new Utilities.Control.frmMessage("0373", "3", "1", "Thông báo");
                        frm.ShowDialog();
                    }
                }

                // Sheet-wide check: more than one distinct column E value in a quarterly
                // declaration flags F on every row of every table and forces result 2. Two rows
                // with different E text are enough to trigger it.
                if (dictionaryMst.Count > 1 && PeriodInfo.KieuKy == "Q")
                {
                    for (i = 0; i < sheet.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo tableInfo = sheet.Tables[i];
                        var tableLocation = tableInfo.Location;
                        var dataLocationTemplateRowStart = tableLocation.DataLocationTemplateRowStart;
                        var lstValues = tableInfo.RowsValues;
                        for (var index = 0; index < lstValues.Count; index++)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1,
                                iCot_F_Col - 1, maloi19Col, 0);
                        }
                    }
                    iReturn = 2;
                    // Layout is resumed while the modal message is shown and suspended again once
                    // it closes.
                    winFpSpread.ResumeLayout();
                    //Ma so thue khac nhau
                    var frm = new Utilities.Control.frmMessage("0369", "3", "1", "Thông báo");
                    frm.ShowDialog();
                    winFpSpread.SuspendLayout();
                }
                else
                {
                    // Otherwise, per table: if no row anywhere had G checked, F on every row gets
                    // the maloi24Col text and one error is added. If one did, F flags are removed
                    // except on cells whose back colour is already pink, so marks set earlier in
                    // this run survive.
                    for (i = 0; i < sheet.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo tableInfo = sheet.Tables[i];
                        var tableLocation = tableInfo.Location;
                        var dataLocationTemplateRowStart = tableLocation.DataLocationTemplateRowStart;
                        var lstValues = tableInfo.RowsValues;
                        if (!isCheckRowChange)
                        {
                            for (var index = 0; index < lstValues.Count; index++)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataLocationTemplateRowStart + index - 1, iCot_F_Col - 1, maloi24Col, 0);
                            }
                            iTableSoLanThayDoi.Add(1);
                        }
                        else
                        {
                            for (var index = 0; index < lstValues.Count; index++)
                            {
                                if (sheetView.Cells[dataLocationTemplateRowStart + index - 1, iCot_F_Col - 1].BackColor !=
                                    Color.Pink)
                                    HTKKFile.RemoveValidate(sheetView, dataLocationTemplateRowStart + index - 1, iCot_F_Col - 1);
                            }
                            // Reset to 0 here, but the error-list scan below can still raise it to
                            // 2.
                            iReturn = 0;
                        }
                    }
                }
                // Cleared before the refresh so that ButtonClick_1 runs in normal mode, not
                // first-load mode.
                isFirtLoad = false;
                // deletedInvoiceKeys is emptied only after this call, so ButtonClick_1 sees
                // whatever it holds at this point.
                ButtonClick_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 1, 1);
                deletedInvoiceKeys = new Dictionary<string, string>();
                // Any 1 in the error list gives result 2, overriding a 0 set above.
                for (i = 0; i < iTableSoLanThayDoi.Count; i++)
                    if (iTableSoLanThayDoi[i] == 1)
                    {
                        iReturn = 2;
                        break;
                    }
                // The colour of tab 1 shows the outcome: pink for 2, yellow for 1, white
                // otherwise.
                if (iReturn == 2)
                    sheetView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (iReturn == 1)
                    sheetView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sheetView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Any exception inside the try block is logged with this method's name and
                // swallowed. If it occurs before the tab colour step, the colour is not updated,
                // and the caller gets no signal.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
