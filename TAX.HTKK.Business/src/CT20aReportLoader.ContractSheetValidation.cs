/*
 * Checks the contract rows on the second grid sheet against their table layout, marks failing
 * cells with message texts read from the last sheet, and colors the second sheet tab from the
 * result. Column AL links rows: a source row gets a marker such as "n.k" and each row created from
 * it gets "n_k". For each table the code first undoes split groups named in deletedContracts, then
 * walks the rows. A row whose end year is later than its start year may be split into new rows
 * through splitKy, InsertTableRow and CellChange_1. Every row is then checked by rules that depend
 * on whether column G is ticked. State shared across rows and tables (listStatus, hasNormal,
 * dicKyTrungHead, casTrung, the previous end date) feeds the final checks, after which
 * ButtonClick_1 runs and the tab color is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public partial class CT20aReportLoader
    {
        #region Method Name: Validate_1, Description: Hàm thực hiện kiểm tra dữ liệu validate, checking, map dữ liệu vào hệ thống
        /// <summary>
        /// Hàm thực hiện kiểm tra dữ liệu validate, checking, map dữ liệu vào hệ thống
        /// </summary>
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Result level for the tab color at the end. It starts at 0 and becomes 2 when any
            // rule failed or when the quarterly check on several column E values fires.
            int _status = 0;
            // The message texts attached to flagged cells are read from fixed zero-based rows of
            // column E on the last sheet. These six reads sit outside the try block, so anything
            // they throw goes back to the caller instead of being logged below.
            string backgroundError = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string backgroundReDate = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string backgroundMissingBhxh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string backgroundMissing = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string backgroundMissingSource = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string backgroundOther = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            
            try
            {
                // 1. Khởi tạo các giá trị cần thiết
                SheetView sheet = winFpSpread.Sheets[1];
                // Sheet index 1 of the grid and sheet description index 1 must describe the same
                // sheet, because row positions from sheetInfo are used directly on this SheetView.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];

                // Each failed rule appends 1. After all tables, a single 1 in the list is enough
                // to make the status 2 and the tab pink.
                List<int> listStatus = new List<int>();
                // Keyed by the trimmed text of column E. The value becomes "1" once any row with
                // that key has column X ticked and stays "0" otherwise. After all tables, its
                // Count is the number of distinct nonblank column E values.
                Dictionary<string, string> dicKyTrungHead = new Dictionary<string, string>();

                // Becomes true once any row in any table has column G ticked. If it is still false
                // at the end, column F of every row is flagged with the missing-data message.
                bool hasNormal = false;
                // Collects ";" plus start date and end date, with slashes removed, for every
                // unticked-G row with a date, across all tables. For 01/01/2020 to 31/03/2020 it
                // appends ";0101202031032020". It is searched for the declared period further
                // down.
                string casTrung = "";
                // Holds the column Z date of the last row processed with G unticked. The
                // continuity check compares the next row's start with the day after it. The fixed
                // initial value only matters before any such row has been read.
                DateTime bNgayNhoNhatCu = new DateTime(1990, 10, 10);
                
                // 2. Mapping index of Column
                int cIndex0 = HTKKFile.ColumnLettersToIndex("E"), 
                    cIndex1 = HTKKFile.ColumnLettersToIndex("F"), 
                    cIndex2 = HTKKFile.ColumnLettersToIndex("G"), 
                    cIndex3 = HTKKFile.ColumnLettersToIndex("H"), 
                    cIndex4 = HTKKFile.ColumnLettersToIndex("I"), 
                    cIndex5 = HTKKFile.ColumnLettersToIndex("J"), 
                    cIndex6 = HTKKFile.ColumnLettersToIndex("K"), 
                    cIndex7 = HTKKFile.ColumnLettersToIndex("N"),
                    cIndex8 = HTKKFile.ColumnLettersToIndex("P"),
                    cIndex9 = HTKKFile.ColumnLettersToIndex("S"),
                    cIndex10 = HTKKFile.ColumnLettersToIndex("T"),
                    cIndex11 = HTKKFile.ColumnLettersToIndex("U"),
                    cIndex12 = HTKKFile.ColumnLettersToIndex("V"),
                    cIndex13 = HTKKFile.ColumnLettersToIndex("W"),
                    cIndex14 = HTKKFile.ColumnLettersToIndex("X"),
                    cIndex15 = HTKKFile.ColumnLettersToIndex("Y"),
                    cIndex16 = HTKKFile.ColumnLettersToIndex("Z"),
                    cIndex17 = HTKKFile.ColumnLettersToIndex("AA"),
                    cIndex18 = HTKKFile.ColumnLettersToIndex("AB"),
                    cIndex19 = HTKKFile.ColumnLettersToIndex("AC"),
                    cIndex20 = HTKKFile.ColumnLettersToIndex("AD"),
                    cIndex21 = HTKKFile.ColumnLettersToIndex("AE"),
                    cIndex22 = HTKKFile.ColumnLettersToIndex("AF"),
                    cIndex23 = HTKKFile.ColumnLettersToIndex("AG"),
                    cIndex24 = HTKKFile.ColumnLettersToIndex("AI"),
                    cIndex25 = HTKKFile.ColumnLettersToIndex("AJ"),
                    cIndex26 = HTKKFile.ColumnLettersToIndex("AL");

                // Row positions in this loop are one-based. Direct Cells access subtracts 1 from
                // both row and column, while GetValueCustom and CellChange_1 take the one-based
                // values as they are.
                foreach (HTKKCMCTableInfo tableInfo in sheetInfo.Tables)
                {
                    HTKKCMCDataLocation location = tableInfo.Location;
                    // rowStart equals DataLocationTemplateRowStart, so the index passed to
                    // RemoveAt below works out to the loop index i.
                    int rowStart = location.DataLocationTemplateRowStart;
                    // This is the same list object as tableInfo.RowsValues, so a removal through
                    // either name changes the Count that both loops below test on every pass.
                    List<HTKKCMCRowValue> listRowValue = tableInfo.RowsValues;

                    // Counts the split groups created in this table. It becomes the group number
                    // in the new markers, so numbering starts again at 1 for each table.
                    int addedRow = 0;
                    // GetRowDelete runs before deletedContracts is read, and the loop below uses
                    // whatever the field holds after this call. The active cell is then moved to
                    // the top row in its current column before any row is removed.
                    GetRowDelete(winFpSpread, ToKhaiInfo);
                    sheet.SetActiveCell(0, sheet.ActiveColumn.Index);
                    // Each deleted key is reduced to its group number, the text before its
                    // separator: "2.1" and "2_3" both give "2". Keys without "." or "_" are
                    // skipped. When a key has both separators, the split on "_" is the one kept.
                    foreach (KeyValuePair<string, string> kv in deletedContracts)
                    {
                        string[] sv = new string[] { "0", "0" };
                        if (kv.Key.IndexOf(".") == -1 && kv.Key.IndexOf("_") == -1)
                            continue;
                        if (kv.Key.IndexOf(".") > -1)
                            sv = kv.Key.Split('.');
                        if (kv.Key.IndexOf("_") > -1)
                            sv = kv.Key.Split('_');
                        // Becomes true once the group's source row (marker with ".") has been met
                        // and its marker cleared. From then on, every later row of the same group
                        // is deleted.
                        bool xcheck = false;
                        for (int i = 0; i < listRowValue.Count; i++)
                        {
                            string rowGroup = GeneralFunctions.GetValueCustom(sheet, rowStart + i, cIndex26, "0");
                            if (HTKKFormater.isNullString(rowGroup))
                                continue;
                            // Only the part before the first "." or "_" is compared, so "2.3" and
                            // "2_1" belong to group "2" while "12_1" does not.
                            if (rowGroup.Split('.', '_')[0] != sv[0])
                                continue;
                            if (rowGroup.IndexOf(".") > -1)
                            {
                                // The source row keeps its data and only loses its marker, so it
                                // is no longer treated as already split.
                                sheet.Cells[rowStart + i - 1, cIndex26 - 1].Text = "";
                                xcheck = true;
                            }
                            else
                            {
                                // A matching row at position 0 without "." is left untouched.
                                if (i > 0)
                                {
                                    if (xcheck)
                                    {
                                        // The row is removed from both the model list and the
                                        // grid, and i is set to -1 so that the scan restarts at 0.
                                        // The source marker is already cleared and xcheck stays
                                        // true, so each pass removes one more row of the group.
                                        // Example: "1.2", "1_1", "1_2" with deleted key "1_1"
                                        // clears the first marker, removes "1_1", restarts,
                                        // removes "1_2", then finds nothing.
                                        tableInfo.RowsValues.RemoveAt(rowStart + i - tableInfo.Location.DataLocationTemplateRowStart);
                                        RemoveDataRows(sheet, rowStart + i - 1, 1, sheetInfo);
                                        i = -1;
                                        continue;
                                    }
                                    else sheet.Cells[rowStart + i - 1, cIndex26 - 1].Text = "";                                    
                                }
                            }
                        }
                    }
                    // Emptied so that the same deletions are not applied again to the next table.
                    deletedContracts = new Dictionary<string, string>();
                    // Set per table by each unticked-G row that has a date, so the last such row
                    // decides whether warning 0373 is shown after this table.
                    bool check1 = false;

                    //4. Rule validate of Table 
                    for (int rowConut = 0; rowConut < listRowValue.Count; rowConut++)
                    {
                        // Column E is read straight from the cell and trimmed. It serves as the
                        // grouping key for the dictionary and for the previous-row continuity
                        // check.
                        string cellValue0 = sheet.Cells[rowStart + rowConut - 1, cIndex0 - 1].Text.Trim();
                        // The last argument of GetValueCustom selects how each cell is read. Later
                        // code treats G, I, J and X as booleans, N, Y and Z as dd/MM/yyyy dates,
                        // and U to AG as numbers.
                        string cellValue1 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex1, "0"),
                            cellValue2 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex2, "2"),
                            cellValue3 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex3, "0"),
                            cellValue4 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex4, "2"),
                            cellValue5 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex5, "2"),
                            cellValue6 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex6, "0"),
                            cellValue7 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex7, "14"),
                            cellValue8 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex8, "0"),
                            cellValue9 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex9, "2"),
                            cellValue10 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex10, "0"),
                            cellValue11 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex11, "NumberCellType"),
                            cellValue12 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex12, "NumberCellType"),
                            cellValue13 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex13, "NumberCellType"),
                            cellValue14 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex14, "2"),
                            cellValue15 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex15, "14"),
                            cellValue16 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex16, "14"),
                            cellValue17 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex17, "NumberCellType"),
                            cellValue18 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex18, "NumberCellType"),
                            cellValue19 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex19, "NumberCellType"),
                            cellValue20 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex20, "NumberCellType"),
                            cellValue21 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex21, "NumberCellType"),
                            cellValue22 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex22, "NumberCellType"),
                            cellValue23 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex23, "NumberCellType"),
                            cellValue24 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex24, "0"),
                            cellValue25 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex25, "0"),
                            cellValue26 = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut, cIndex26, "0");
                        Dictionary<int, string[]> listSplitKyLap = new Dictionary<int, string[]>();

                        // These take the text after the last "/", which is the year of a
                        // dd/MM/yyyy date: "15/10/2020" gives "2020". Text without "/" is returned
                        // whole.
                        string denKy = cellValue15.Substring(cellValue15.LastIndexOf("/") + 1);
                        string tuKy = cellValue16.Substring(cellValue16.LastIndexOf("/") + 1);

                        if (!HTKKFormater.isNullString(cellValue16) && !HTKKFormater.isNullString(cellValue15))
                        {
                            // A split is considered only when the year of column Z is later than
                            // that of column Y. For example, 01/10/2020 to 31/03/2021 gives 2021 −
                            // 2020 = 1. A year part that is not numeric counts as 0.
                            if (ConvertHelpers.ConvertToInt(tuKy, 0) - ConvertHelpers.ConvertToInt(denKy, 0) > 0)
                            {
                                // A source row (a "." marker not at position 0) keeps its marker
                                // only if a row created from the same group is found below it.
                                // Otherwise the marker is cleared, so the split step below can
                                // split the row again.
                                if (!HTKKFormater.isNullString(cellValue26) && cellValue26.IndexOf(".") > 0)
                                {
                                    string cellValue = "";
                                    string so = cellValue26.Split('.')[0];
                                    int zv = 1;
                                    bool korong = false;
                                    // The scan starts at the next row, passes over blank markers
                                    // and other "." markers, and stops at the first other marker.
                                    // Source "2.2" followed by "" and then "2_1" finds the child
                                    // at zv = 2. The scan gives up on a one-row table or after
                                    // moving more than Count rows down.
                                    while (true)
                                    { 
                                        if (listRowValue.Count == 1 || zv > listRowValue.Count)
                                        {
                                            break;
                                        }
                                        cellValue = GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut + zv, cIndex26, "0");
                                        if (!HTKKFormater.isNullString(cellValue) && cellValue.IndexOf(so + "_") >= 0)
                                        {
                                            korong = true;
                                            break;
                                        }
                                        zv++;
                                        if (HTKKFormater.isNullString(cellValue) || cellValue.IndexOf(".") >= 0)
                                            continue;
                                        break;
                                    }
                                    if (!korong)
                                    {
                                        sheet.Cells[rowStart + rowConut - 1, cIndex26 - 1].Text = "";
                                        cellValue26 = "";
                                    }
                                }
                                // splitKy returns the pieces of the range, each a two-element
                                // array holding start and end text. Splitting happens only for
                                // more than one piece, on a row without a marker and with G
                                // unticked.
                                listSplitKyLap = splitKy(cellValue15, cellValue16);
                                // Convert.ToBoolean on a string accepts only "true" or "false" in
                                // any case and returns false for null. Any other text throws, and
                                // the catch below then ends the whole validation.
                                if (listSplitKyLap.Count > 1 && HTKKFormater.isNullString(cellValue26) && !Convert.ToBoolean(cellValue2))
                                {
                                    // The first piece goes one row below the source, the next
                                    // piece one row further down, so the pieces appear in order
                                    // under the source row.
                                    int insertOffset = 1;
                                    addedRow = addedRow + 1;
                                    int i = 0;
                                    foreach (KeyValuePair<int, string[]> row in listSplitKyLap)
                                    {
                                        int newIndex = rowStart + rowConut + insertOffset - 1;
                                        i = i + 1;
                                        // An insert position below the table start, or past start
                                        // plus row count, is moved to DataLocationTemplateRowStart
                                        // + RowsValues.Count − 1. The cell writes that follow
                                        // still use the unclamped position.
                                        if (newIndex < tableInfo.Location.DataLocationTemplateRowStart) newIndex = tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count - 1;
                                        else if (newIndex > tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count) newIndex = tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count - 1;
                                        InsertTableRow(sheet, newIndex, -1, newIndex, -1, -1, sheetInfo, 0);
                                        string[] arr = row.Value;
                                        // The piece start goes to column Y, the piece end to
                                        // column Z, and the year of the start to column AA.
                                        sheet.Cells[rowStart + rowConut + insertOffset - 1, cIndex15 - 1].Text = arr[0];
                                        sheet.Cells[rowStart + rowConut + insertOffset - 1, cIndex16 - 1].Text = arr[1];
                                        sheet.Cells[rowStart + rowConut + insertOffset - 1, cIndex17 - 1].Text = arr[0].Substring(arr[0].LastIndexOf("/") + 1);
                                        // Column B is cleared on the new row. Row numbers are
                                        // rebuilt by ButtonClick_1 at the end.
                                        sheet.Cells[rowStart + rowConut + insertOffset - 1, 1].Text = "";
                                        // The new rows get "n_1", "n_2", and so on. The source row
                                        // is rewritten on each pass and ends with the last piece
                                        // number: with addedRow 1 and two pieces, the children are
                                        // "1_1" and "1_2" and the source is "1.2".
                                        sheet.Cells[rowStart + rowConut + insertOffset - 1, cIndex26 - 1].Text = addedRow + "_" + i;
                                        sheet.Cells[rowStart + rowConut - 1, cIndex26 - 1].Text = addedRow + "." + i;
                                        // Called with the one-based position of the new row and
                                        // column Z, so the cells that depend on Z are recomputed
                                        // as if it had been edited there.
                                        CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, rowStart + rowConut + insertOffset, cIndex16);
                                        insertOffset++;
                                    }
                                }
                            }
                        }
                        // The flag on column AA is cleared before the empty-row check, which may
                        // set it again.
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex17 - 1, false);
                        // A row with all of these blank or zero gets a flag on column AA. Nothing
                        // is appended to listStatus, so this flag alone does not change the tab
                        // color.
                        if (HTKKFormater.isNullString(cellValue1)
                            && HTKKFormater.isNullString(cellValue3)
                            && HTKKFormater.isNullString(cellValue6)
                            && HTKKFormater.isNullString(cellValue7)
                            && HTKKFormater.isNullString(cellValue8) 
                            && HTKKFormater.isNullString(cellValue10)
                            && HTKKFormater.isNullString(cellValue15) 
                            && HTKKFormater.isNullString(cellValue16)
                            && ConvertHelpers.ConvertToDouble(cellValue11) == 0 
                            && ConvertHelpers.ConvertToDouble(cellValue12) == 0 
                            && ConvertHelpers.ConvertToDouble(cellValue13) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex17 - 1, backgroundError, 0);
                        }
                        // Earlier flags on these columns are cleared first, so a cell corrected
                        // since the last run loses its old mark unless a rule below sets it again.
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex12 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex1 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex3 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex7 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex4 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex5 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex10 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex15 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex16 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex18 - 1, false);

                        // Both stay false when the matching date is blank, and the order checks
                        // below run only when both dates parsed.
                        bool bolDenKy = false;
                        bool bolTuKy = false;
                        DateTime denNgayKy = DateTime.MinValue;
                        DateTime tuNgayKy = DateTime.MinValue;

                        // 6. Rule validate Thông báo khi thiếu dữ liệu, or bỏ trống các trường để nhắc nhở người sử dụng chú ý
                        if (ConvertHelpers.ConvertToBool(cellValue2)) // Nếu trường 1 là liên tục
                        {
                            hasNormal = true;
                            if (HTKKFormater.isNullString(cellValue3))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex3 - 1, backgroundError, 0);
                                listStatus.Add(1);
                            }
                            if (!Convert.ToBoolean(cellValue4) && !Convert.ToBoolean(cellValue5))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex4 - 1, backgroundError, 0);
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex5 - 1, backgroundError, 0);
                                listStatus.Add(1);
                            }
                            if (HTKKFormater.isNullString(cellValue7))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex7 - 1, backgroundError, 0);
                                listStatus.Add(1);
                            }
                            else
                            {
                                bool okNgayChot = false;
                                // Nếu nhập ngày nhưng không đúng định dạng
                                DateTime dTimeNgayChot = HTKKFormater.ConvertToDateTime(cellValue7, out okNgayChot);
                                if (!okNgayChot)
                                {
                                    // Message 0071 marks a date that is present but cannot be
                                    // parsed, as distinct from the blank-cell message.
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex7 - 1, HTKKFile.GetMessage("0071"), 0);
                                    listStatus.Add(1);
                                }
                            }
                            if (HTKKFormater.isNullString(cellValue10))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex10 - 1, backgroundError, 0);
                                listStatus.Add(1);
                            }
                            if (!HTKKFormater.isNullString(cellValue15))
                            {

                                denNgayKy = HTKKFormater.ConvertToDateTime(cellValue15, out bolDenKy);
                                if (!bolDenKy)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex15 - 1, HTKKFile.GetMessage("0071"), 0);
                                    listStatus.Add(1);
                                }
                            }
                            if (!HTKKFormater.isNullString(cellValue16))
                            {

                                tuNgayKy = HTKKFormater.ConvertToDateTime(cellValue16, out bolTuKy);
                                if (!bolTuKy)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex16 - 1, HTKKFile.GetMessage("0071"), 0);
                                    listStatus.Add(1);
                                }
                            }

                            if (!HTKKFormater.isNullString(cellValue15) && !HTKKFormater.isNullString(cellValue16) && bolDenKy && bolTuKy)
                            {
                                // Only a negative difference fails, so equal dates pass. Y
                                // 10/05/2020 with Z 01/05/2020 gives −9 days and flags both cells
                                // with the date-order message.
                                if ((tuNgayKy - denNgayKy).TotalDays < 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex15 - 1, backgroundReDate, 0);
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex16 - 1, backgroundReDate, 0);
                                    listStatus.Add(1);
                                }
                            }
                        }
                        else // Nếu trường 1 là không liên tục
                        {
                            // With column G unticked, N is optional but must parse if given, while
                            // Y and Z are both required.
                            if (!HTKKFormater.isNullString(cellValue7))
                            {
                                bool okNgayChot = false;
                                // Nếu nhập ngày nhưng không đúng định dạng
                                DateTime tuNgay = HTKKFormater.ConvertToDateTime(cellValue7, out okNgayChot);
                                if (!okNgayChot)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex7 - 1, HTKKFile.GetMessage("0071"), 0);
                                    listStatus.Add(1);
                                }
                            }

                            // Verify cột Từ ngày
                            if (HTKKFormater.isNullString(cellValue15))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex15 - 1, backgroundError, 0);
                                listStatus.Add(1);
                            }
                            else
                            {
                                denNgayKy = HTKKFormater.ConvertToDateTime(cellValue15, out bolDenKy);
                                if (!bolDenKy)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex15 - 1, HTKKFile.GetMessage("0071"), 0);
                                    listStatus.Add(1);
                                }
                            }
                            // Verify cột Đến ngày
                            if (HTKKFormater.isNullString(cellValue16))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex16 - 1, backgroundError, 0);
                                listStatus.Add(1);
                            }
                            else
                            {
                                tuNgayKy = HTKKFormater.ConvertToDateTime(cellValue16, out bolTuKy);
                                if (!bolTuKy)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex16 - 1, HTKKFile.GetMessage("0071"), 0);
                                    listStatus.Add(1);
                                }
                            }
                            if (!HTKKFormater.isNullString(cellValue15) || !HTKKFormater.isNullString(cellValue16))
                            {
                                casTrung = casTrung + ";" + cellValue15.Replace("/", "") + cellValue16.Replace("/", "");
                                // The dates are parsed again with the dd/MM/yyyy format and the
                                // earlier values are overwritten. The order check runs only if
                                // both earlier parses succeeded.
                                denNgayKy = ConvertHelpers.ConvertToDateTime(cellValue15, "dd/MM/yyyy");
                                tuNgayKy = ConvertHelpers.ConvertToDateTime(cellValue16, "dd/MM/yyyy");
                                if (bolDenKy && bolTuKy)
                                {
                                    if ((tuNgayKy - denNgayKy).TotalDays < 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex15 - 1, backgroundReDate, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex16 - 1, backgroundReDate, 0);
                                        listStatus.Add(1);
                                    }
                                }
                                // The declared period is packed the same way, for example
                                // "0101202031032020". For a quarterly period, check1 is true while
                                // no row collected so far has exactly that range.
                                string kTrung = PeriodInfo.TuNgay.Replace("/", "") + PeriodInfo.DenNgay.Replace("/", "");
                                check1 = casTrung.IndexOf(kTrung) == -1 && PeriodInfo.KieuKy == "Q";
                            }
                            // Cập nhật kỳ tính thuế gần nhất mới
                            if (rowConut > 0)
                                if (GeneralFunctions.GetValueCustom(sheet, rowStart + rowConut - 1, cIndex26, "0").IndexOf(".") < 0)
                                {
                                    // Column E of the previous row. The gap check applies only
                                    // when this row shares the same key and the previous row's
                                    // marker has no ".".
                                    string valCell = sheet.Cells[rowStart + rowConut - 2, cIndex0 - 1].Text.Trim();
                                    // The next start date is expected to be the day after the
                                    // previous unticked-G end date. Previous Z 31/03/2020 expects
                                    // Y 01/04/2020 and gives 0 days. Y 05/04/2020 leaves a gap, so
                                    // the previous Z and this Y are both flagged.
                                    DateTime tuKyNew = bNgayNhoNhatCu.AddDays(1);
                                    // The check also requires column G of the previous row to be
                                    // unticked. That value is read directly from the cell with
                                    // Convert.ToBoolean.
                                    if ((tuKyNew - ConvertHelpers.ConvertToDateTime(cellValue15, "dd/MM/yyyy")).TotalDays != 0 && valCell == cellValue0
                                        && !Convert.ToBoolean(sheet.Cells[rowStart + rowConut - 2, cIndex2 - 1].Value))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 2, cIndex16 - 1, backgroundOther, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex15 - 1, backgroundOther, 0);
                                        listStatus.Add(1);
                                    }
                                }

                            // Updated only in this branch, so ticked-G rows do not move it. The
                            // value also carries over into the next table.
                            bNgayNhoNhatCu = ConvertHelpers.ConvertToDateTime(cellValue16, "dd/MM/yyyy");
                            // Column AB must be nonzero on rows with no marker or a source marker.
                            // Rows created by a split, whose markers contain "_", are exempt.
                            if (ConvertHelpers.ConvertToDouble(cellValue18) == 0 && (HTKKFormater.isNullString(cellValue26) || (!HTKKFormater.isNullString(cellValue26) && cellValue26.IndexOf(".") > -1)))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex18 - 1, backgroundError, 0);
                                listStatus.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex18 - 1, false);
                            }
                        }
                        // Column F is required on every row whatever column G holds.
                        if (HTKKFormater.isNullString(cellValue1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex1 - 1, backgroundError, 0);
                            listStatus.Add(1);
                        }
                        else
                        {
                            string valDic22 = "";
                            // The lookup happens before this row updates the dictionary, so it
                            // reflects earlier rows with the same E key. An absent key leaves
                            // null, which is not "1". The resulting flag adds nothing to
                            // listStatus.
                            dicKyTrungHead.TryGetValue(cellValue0, out valDic22);
                            if (valDic22 == "1")
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex1 - 1, backgroundMissingSource, 0);
                            }
                            else HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex1 - 1, false);
                        }
                        if(!HTKKFormater.isNullString(cellValue0))
                        {
                            string valdicT1 = "";
                            dicKyTrungHead.TryGetValue(cellValue0, out valdicT1);
                            // A ticked X sets "1". Otherwise "0" is written only when no value
                            // exists yet, so a "1" is never turned back into "0".
                            if (ConvertHelpers.ConvertToBool(cellValue14)) HTKKFile.AddOrUpdateDicStr(dicKyTrungHead, cellValue0, "1");
                            else if (HTKKFormater.isNullString(valdicT1) )
                                HTKKFile.AddOrUpdateDicStr(dicKyTrungHead, cellValue0, "0");
                        }

                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex11 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex8 - 1, false);
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex6 - 1, false);

                        if (ConvertHelpers.ConvertToBool(cellValue4) && ConvertHelpers.ConvertToBool(cellValue2))
                        {
                            if (HTKKFormater.isNullString(cellValue8))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex8 - 1, backgroundError, 0);
                                listStatus.Add(1);
                            }
                            if (ConvertHelpers.ConvertToDouble(cellValue11) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex11 - 1, backgroundError, 0);
                                listStatus.Add(1);
                            }
                        }
                        // Column AI is required, and its flag is cleared when filled.
                        if (HTKKFormater.isNullString(cellValue24))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex24 - 1, backgroundError, 0);
                            listStatus.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex24 - 1, false);
                        }
                        // Column AJ is cleared first and then must hold four parts separated by
                        // "_". An underscore in first position counts as none, so the whole cell
                        // fails.
                        HTKKFile.RemoveValidate(sheet, rowStart + rowConut - 1, cIndex25 - 1, false);
                        if (HTKKFormater.isNullString(cellValue25))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex25 - 1, backgroundError, 0);
                            listStatus.Add(1);
                        }
                        else
                        {
                            if (cellValue25.IndexOf("_") > 0)
                            {
                                string[] cellValue25Item = cellValue25.Split('_');
                                
                                // Every failing part sets the same E_23 message again and adds its
                                // own entry to listStatus, so one cell can add up to four entries.
                                if (cellValue25Item.Length != 4)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex25 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                    listStatus.Add(1);
                                }
                                else
                                {
                                    // Noi nop
                                    if (HTKKFormater.isNullString(cellValue25Item[0]) || (!HTKKFormater.isNullString(cellValue25Item[0]) && !cellValue25Item[0].Equals(TTinChung.maCQTNoiNop)))
                                    {
                                        // The first part must equal the tax office code from the
                                        // general information exactly, using case-sensitive string
                                        // comparison.
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex25 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                        listStatus.Add(1);
                                    }
                                    // Ma so thue
                                    if (HTKKFormater.isNullString(cellValue25Item[1]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex25 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                        listStatus.Add(1);
                                    }
                                    else
                                    {
                                        // The second part must equal the tax code when it is no
                                        // longer than it, and must start with the tax code when it
                                        // is longer. With tax code "0101234567", "0101234567-001"
                                        // passes and "0101" fails.
                                        if (TTinChung.mst.Length >= cellValue25Item[1].Length && !cellValue25Item[1].Equals(TTinChung.mst)
                                            || TTinChung.mst.Length < cellValue25Item[1].Length 
                                            && !cellValue25Item[1].Substring(0, TTinChung.mst.Length).Equals(TTinChung.mst))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex25 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                            listStatus.Add(1);
                                        }
                                    }

                                    // Ngay cap
                                    if (HTKKFormater.isNullString(cellValue25Item[2]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex25 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                        listStatus.Add(1);
                                    }
                                    else
                                    {
                                        DateTime time = DateTime.Now;
                                        // The third part is normalized by toDateDDMMYYYY and then
                                        // must parse as dd/MM/yyyy.
                                        string soText = HTKKFormater.toDateDDMMYYYY(cellValue25Item[2], false);
                                        if (!HTKKFormater.IsDateTime(soText, "dd/MM/yyyy", out time))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex25 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                            listStatus.Add(1);
                                        }
                                    }
                                    // So luong lao dong
                                    if (HTKKFormater.isNullString(cellValue25Item[3]) || (!HTKKFormater.isNullString(cellValue25Item[3]) && ConvertHelpers.ConvertToInt(cellValue25Item[3], 0) == 0))
                                    {
                                        // The fourth part fails when blank or when it converts to
                                        // 0. Non-numeric text also fails, because the conversion
                                        // falls back to 0.
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex25 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                        listStatus.Add(1);
                                    }
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowStart + rowConut - 1, cIndex25 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_23")), 0);
                                listStatus.Add(1);
                            }
                        }
                    }

                    // 11. Update UI

                    /* Cảnh báo */
                    if (check1)
                    {
                        // Modal warning 0373 is shown after each table whose last dated unticked-G
                        // row left check1 true.
                        frmMessage msgForm = new frmMessage("0373", "3", "1", "Thông báo");
                        msgForm.ShowDialog();
                    }

                }
                // Hiển thị tooltip và tô màu ô sai
                if (dicKyTrungHead.Count > 1 && PeriodInfo.KieuKy == "Q")
                {
                    // More than one distinct column E value in a quarterly period flags column F
                    // on every row of every table. The status is set straight to 2 without using
                    // listStatus.
                    for (int xlb1 = 0; xlb1 < sheetInfo.Tables.Count; xlb1++)
                    {
                        HTKKCMCTableInfo sTable = sheetInfo.Tables[xlb1];
                        HTKKCMCDataLocation sLocation = sTable.Location;
                        int sRowStart = sLocation.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> sListRowValue = sTable.RowsValues;
                        for (int i = 0; i < sListRowValue.Count; i++)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, sRowStart + i - 1, cIndex1 - 1, backgroundMissingBhxh, 0);
                        }
                    }
                    _status = 2;
                    // Layout is resumed while the modal message is open and suspended again once
                    // it closes.
                    winFpSpread.ResumeLayout();
                    frmMessage msgForm = new frmMessage("0369", "3", "1", "Thông báo");
                    msgForm.ShowDialog();
                    winFpSpread.SuspendLayout();
                }
                else
                {
                    // When the multi-key quarterly case does not apply, column F is handled per
                    // table according to hasNormal.
                    for (int xlb1 = 0; xlb1 < sheetInfo.Tables.Count; xlb1++)
                    {
                        HTKKCMCTableInfo sTable = sheetInfo.Tables[xlb1];
                        HTKKCMCDataLocation sLocation = sTable.Location;
                        int sRowStart = sLocation.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> sListRowValue = sTable.RowsValues;
                        
                        // No row anywhere had column G ticked, so column F of every row gets the
                        // missing-data message and one status entry per table.
                        if (!hasNormal)
                        {
                            for (int i = 0; i < sListRowValue.Count; i++)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, sRowStart + i - 1, cIndex1 - 1, backgroundMissing, 0);
                            }
                            listStatus.Add(1);
                        }
                        else
                        {
                            for (int i = 0; i < sListRowValue.Count; i++)
                            {
                                // Cells already pink keep their flag from the earlier rules. All
                                // other column F cells are cleared.
                                if (sheet.Cells[sRowStart + i - 1, cIndex1 - 1].BackColor == System.Drawing.Color.Pink)
                                    continue;
                                HTKKFile.RemoveValidate(sheet, sRowStart + i - 1, cIndex1 - 1, false);
                            }
                            // Resetting to 0 here does not hide failures, because the listStatus
                            // scan below can still raise the status to 2.
                            _status = 0;
                        }
                    }
                }
                // The flag is cleared before ButtonClick_1 runs, which rebuilds the row numbers
                // emptied in column B when rows were split.
                isFirtLoad = false;
                ButtonClick_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 1, 1);
                // Emptied again, so deletions already applied are not carried into the next
                // validation.
                deletedContracts = new Dictionary<string, string>();
                // One failed rule is enough, so the scan stops at the first 1.
                for (int i = 0; i < listStatus.Count; i++)
                {
                    if (listStatus[i] == 1)
                    {
                        _status = 2;
                        break;
                    }
                }
                // The color of tab 1 shows the result: pink for 2, yellow for 1, white otherwise.
                if (_status == 2) sheet.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (_status == 1) sheet.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else sheet.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                // Any exception inside the try block is logged under this method's name. Rows
                // already inserted or removed stay as they are, and the tab color is not updated.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    } 
}
