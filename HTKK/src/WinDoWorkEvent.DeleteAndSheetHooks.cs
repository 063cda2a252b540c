/*
 * Clears the data of one or all sheets of a declaration, and runs per-form hooks that are found by
 * reflection. WinDoWorkDelete takes one of two paths. For the first sheet, certain MenuID values,
 * supplementary declarations and KHBS sheets, it deletes the saved data files of all sheets.
 * Otherwise it resets one sheet on the grid to its template defaults, nulls its entry in
 * WinSettings.ToKhaiInfo.SheetInfos, calls RefreshSheet and deletes that sheet's file; after
 * either path it rewrites formulas and locks on sheet 0 for particular forms. RefreshSheet,
 * getItemsDm, SheetTabClick and ClearData each find a method by name through GetMethod, fill its
 * arguments by parameter name from their inputs and WinSettings, and invoke it on
 * WinSettings.InstanceClass. Each does nothing when no such method exists, and each logs any
 * exception through HTKKFile.Log instead of throwing.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using System.IO;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using System.Web.Services;
using System.Reflection;
using System.ComponentModel;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Business;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        #region EVENT WORK ON MODULE

        /// <summary>
        /// activeSheet indexes both winFpSpread.Sheets and WinSettings.ToKhaiInfo.SheetInfos. The
        /// single-sheet branches read SheetInfos[activeSheet] without a null check, so that entry
        /// must still be populated unless the first branch is taken.
        /// </summary>
        public static void WinDoWorkDelete(FpSpread winFpSpread, Dictionary<string, int> listSheet, int activeSheet)
        {
            try
            {
                // Whole-declaration branch, taken for the first sheet, the listed menus, sheet 3
                // of T8 or R5, and KHBS sheets. It is also taken for supplementary declarations
                // (LoaiToKhai "B") whose KieuKHBS is not "3" and whose MenuID is not found in the
                // comma list. That test is String.Contains, a substring search over the whole
                // string rather than a split on commas.
                if (activeSheet == 0 || WinSettings.MenuID == "33" || WinSettings.MenuID == "B9" || WinSettings.MenuID == "B8" || WinSettings.MenuID == "37" || WinSettings.MenuID == "P2" || WinSettings.MenuID.Equals("W1") || WinSettings.MenuID == "N7" || ((WinSettings.MenuID == "T8" || WinSettings.MenuID == "R5") && activeSheet == 3) || (WinSettings.TTPeriodInfo.LoaiToKhai == "B" && !"30,I5,K9,K1,M7,K6,K8,73,55,71,31,P2".Contains(WinSettings.MenuID) && WinSettings.ToKhaiInfo.KieuKHBS != "3") || winFpSpread.ActiveSheet.SheetName == "KHBS" || winFpSpread.ActiveSheet.SheetName == "01-KHBS" || winFpSpread.ActiveSheet.SheetName == "01-1/KHBS")
                {
                    // Each non-null entry's data file is resolved under DATAFILES\<mst>\. The
                    // entry is nulled only when its file existed and was deleted, so entries
                    // without a file stay as they are, and this branch does not redraw the grid.
                    for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                    {
                        if (WinSettings.ToKhaiInfo.SheetInfos[i] == null)
                        {
                            continue;
                        }
                        string FileDelete = GetFileNameBySheet(WinSettings.TTPeriodInfo, WinSettings.ToKhaiInfo.SheetInfos[i].DataFile, HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\", WinSettings.ToKhaiInfo.VersionXML);
                        if (File.Exists(FileDelete))
                        {
                            HTKKFile.DeleteFile(FileDelete);
                            WinSettings.ToKhaiInfo.SheetInfos[i] = null;
                        }
                    }
                }
                else if (WinSettings.MenuID == "G9")
                {
                    // The DicSheet key and the file path are taken first because both read
                    // SheetInfos[activeSheet], which is set to null further down.
                    WinSettings.DicSheet.Remove(WinSettings.ToKhaiInfo.SheetInfos[activeSheet].SheetName);
                    string FileDelete = GetFileNameBySheet(WinSettings.TTPeriodInfo, WinSettings.ToKhaiInfo.SheetInfos[activeSheet].DataFile, HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\", WinSettings.ToKhaiInfo.VersionXML);
                    HTKKCMCSheetInfo CurrentSet = WinSettings.ToKhaiInfo.SheetInfos[activeSheet];
                    WinSpreadProcess.ResetColorSheetDefault(winFpSpread, WinSettings.ToKhaiInfo, activeSheet);
                    // First pass: tables whose header has static cells and whose TableID is "1"
                    // are removed with DeleteTableGroup, walking from the last match backward.
                    List<HTKKCMCTableInfo> tables = CurrentSet.Tables.Where(x => x.Header != null &&
                                                                                                                x.Header.StaticCells.Count > 0 &&
                                                                                                                x.TableID == "1"
                                                                 ).ToList();

                    for (int k = tables.Count - 1; k >= 0; k--)
                    {
                        // Each group is fetched again by name from CurrentSet.Tables, taking the
                        // first table with that name. tableGroup is used without a null check, so
                        // the name must still be present after the earlier deletions.
                        HTKKCMCTableInfo tableGroup = CurrentSet.Tables.FirstOrDefault(x => x.TableName == tables[k].TableName);
                        GeneralFunctions.DeleteTableGroup(winFpSpread.ActiveSheet, CurrentSet, tableGroup.TableName);
                    }
                    // Second pass: tables with no header, or no static cells, are cut back to one
                    // row and filled with defaults. The list is rebuilt from CurrentSet.Tables
                    // after the group deletions.
                    tables = CurrentSet.Tables.Where(x => x.Header == null ||
                                                                                  x.Header.StaticCells.Count == 0
                                                                 ).ToList();

                    for (int k = tables.Count - 1; k >= 0; k--)
                    {
                        // The index is looked up by name so it matches the list as it is now.
                        // RowStart is 1-based here, and RowStart - 1 is the zero-based grid row.
                        // Example: RowStart 12 with 4 rows passes grid row 11 and a count of 3 to
                        // RemoveDataRows, then writes defaults into row 11.
                        int index = CurrentSet.Tables.FindIndex(i => i.TableName == tables[k].TableName);
                        int RowStart = CurrentSet.Tables[index].Location.DataLocationTemplateRowStart;
                        // With a single row nothing is removed, but that row is still overwritten
                        // with defaults below.
                        if (CurrentSet.Tables[index].RowsValues.Count > 1)
                        {
                            GeneralFunctions.RemoveDataRows(winFpSpread.ActiveSheet, index, (RowStart - 1), CurrentSet.Tables[index].RowsValues.Count - 1, CurrentSet);
                        }
                        //Xoa data
                        foreach (HTKKCMCTableCellInfo cell in CurrentSet.Tables[index].RowsInfo.Cells)
                        {
                            winFpSpread.ActiveSheet.Cells[RowStart - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                        }
                    }
                    // The entry is nulled before RefreshSheet, so the Refresh_ hook gets a
                    // ToKhaiInfo with a null entry for this sheet. The data file is deleted last,
                    // and only if it exists.
                    WinSettings.ToKhaiInfo.SheetInfos[activeSheet] = null;
                    //Refresh
                    RefreshSheet(winFpSpread, activeSheet, 2);
                    if (File.Exists(FileDelete))
                    {
                        HTKKFile.DeleteFile(FileDelete);
                    }
                }
                else
                {
                    // Default branch: the same preparation as G9 (drop the DicSheet key, resolve
                    // the file path while the entry exists, reset colours), then every table is
                    // cut back and refilled with defaults.
                    WinSettings.DicSheet.Remove(WinSettings.ToKhaiInfo.SheetInfos[activeSheet].SheetName);
                    string FileDelete = GetFileNameBySheet(WinSettings.TTPeriodInfo, WinSettings.ToKhaiInfo.SheetInfos[activeSheet].DataFile, HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\", WinSettings.ToKhaiInfo.VersionXML);
                    HTKKCMCSheetInfo CurrentSet = WinSettings.ToKhaiInfo.SheetInfos[activeSheet];
                    WinSpreadProcess.ResetColorSheetDefault(winFpSpread, WinSettings.ToKhaiInfo, activeSheet);
                    for (int k = 0; k < CurrentSet.Tables.Count; k++)
                    {
                        HTKKCMCTableInfo table = CurrentSet.Tables[k];
                        if (k > 0)
                        {
                            // A table that shares its name with the table just before it is
                            // removed with RemoveTable.
                            if (CurrentSet.Tables[k].TableName == CurrentSet.Tables[k - 1].TableName)
                            {
                                // Xóa table
                                WinSpreadProcess.RemoveTable(winFpSpread.ActiveSheet, k, CurrentSet);
                                // k-- cancels the loop's k++, so the same index is examined again
                                // after the list has moved up. This relies on RemoveTable taking
                                // the entry out of CurrentSet.Tables.
                                k--;
                                continue;
                            }
                        }
                        //Xóa các dòng dữ liệu
                        WinSpreadProcess.RemoveDataRows(winFpSpread.ActiveSheet, k, CurrentSet.Tables[k].Location.DataLocationTemplateRowStart, table.RowsValues.Count - 1, CurrentSet);

                        ///Đưa giá trị default lên sheet
                        for (int Row = 0; Row < CurrentSet.Tables[k].RowsValues.Count; Row++)
                        {
                            for (int cl = 0; cl < CurrentSet.Tables[k].RowsInfo.Cells.Count; cl++)
                            {
                                //Đưa control vào sheet
                                WinSpreadProcess.fpSpBindDataCell(winFpSpread.ActiveSheet, CurrentSet.Tables[k].Location.DataLocationTemplateRowStart + Row,
                                                         CurrentSet.Tables[k].RowsInfo.Cells[cl].CellTemplate.ColIndex,
                                                         CurrentSet.Tables[k].RowsInfo.Cells[cl].Controltype,
                                                         CurrentSet.Tables[k].RowsInfo.Cells[cl].DefaultValue);
                            }
                        }
                    }
                    // As in the G9 branch: the entry is nulled, the Refresh_<activeSheet> hook
                    // runs with actionType 2, then the file is removed if present.
                    WinSettings.ToKhaiInfo.SheetInfos[activeSheet] = null;
                    //Refresh
                    RefreshSheet(winFpSpread, activeSheet, 2);
                    if (File.Exists(FileDelete))
                    {
                        HTKKFile.DeleteFile(FileDelete);
                    }
                }
                // Form-specific repairs to sheet 0 after sheet 1 or 2 has been cleared; they run
                // whichever branch above was taken. Cells takes zero-based indexes, so row 72 is
                // A1 row 73.
                if (activeSheet == 1 && WinSettings.MenuID == "73")
                {
                    winFpSpread.Sheets[0].Cells[72, HTKKFile.ColumnLettersToIndex("AW") - 1].Formula = "BF72";
                }
                // The same formula is restored when sheet 2 is cleared.
                if (activeSheet == 2 && WinSettings.MenuID == "73")
                {
                    winFpSpread.Sheets[0].Cells[72, HTKKFile.ColumnLettersToIndex("AW") - 1].Formula = "BF72";
                }
                // Menu 55: the CF total is rebuilt on every data row of sheet 0's table 0, and the
                // A1 row number is the zero-based row plus 1. Example:
                // DataLocationTemplateRowStart 20 gives rowStart 19, and row c = 0 gets
                // ROUND(Y20+AX20+BW20,0).
                if (activeSheet == 1 && WinSettings.MenuID == "55")
                {
                    int count = WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo sheet = WinSettings.ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table = sheet.Tables[0];
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    for (int c = 0; c < table.RowsValues.Count; c++)
                    {
                        winFpSpread.Sheets[0].Cells[rowStart + c, HTKKFile.ColumnLettersToIndex("CF") - 1].Formula = "ROUND(Y" + (rowStart + c + 1) + "+AX" + (rowStart + c + 1) + "+BW" + (rowStart + c + 1) + ",0)";
                    }
                }
                // The same rebuild is done when sheet 2 is cleared.
                if (activeSheet == 2 && WinSettings.MenuID == "55")
                {
                    int count = WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo sheet = WinSettings.ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table = sheet.Tables[0];
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    for (int c = 0; c < table.RowsValues.Count; c++)
                    {
                        winFpSpread.Sheets[0].Cells[rowStart + c, HTKKFile.ColumnLettersToIndex("CF") - 1].Formula = "ROUND(Y" + (rowStart + c + 1) + "+AX" + (rowStart + c + 1) + "+BW" + (rowStart + c + 1) + ",0)";
                    }
                }

                if (activeSheet == 1 && WinSettings.MenuID == "T5")
                {
                    int count = WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    HTKKCMCSheetInfo sheet = WinSettings.ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table = sheet.Tables[0];
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    for (int c = 0; c < table.RowsValues.Count; c++)
                    {
                    }
                }
                // Menu 29: three O cells are locked and given 5% formulas. Zero-based row 56 is A1
                // row 57, so each formula reads K on its own row, e.g. O57 = ROUND(K57*0.05,0).
                if (activeSheet == 1 && WinSettings.MenuID == "29")
                {
                    winFpSpread.Sheets[0].Cells[56, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    winFpSpread.Sheets[0].Cells[57, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    winFpSpread.Sheets[0].Cells[58, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    winFpSpread.Sheets[0].Cells[56, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "ROUND(K57*0.05,0)";
                    winFpSpread.Sheets[0].Cells[57, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "ROUND(K58*0.05,0)";
                    winFpSpread.Sheets[0].Cells[58, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "ROUND(K59*0.05,0)";
                }

                // Menu 71: Z43 to Z46 are locked and computed from Q on the same row at 1%, 5%, 3%
                // and 2%.
                if (activeSheet == 1 && WinSettings.MenuID == "71")
                {
                    winFpSpread.Sheets[0].Cells[42, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                    winFpSpread.Sheets[0].Cells[43, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Locked = true;

                    winFpSpread.Sheets[0].Cells[42, HTKKFile.ColumnLettersToIndex("Z") - 1].Formula = "ROUND(Q43*1/100,0)";
                    winFpSpread.Sheets[0].Cells[43, HTKKFile.ColumnLettersToIndex("Z") - 1].Formula = "ROUND(Q44*5/100,0)";
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("Z") - 1].Formula = "ROUND(Q45*3/100,0)";
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Formula = "ROUND(Q46*2/100,0)";
                }

                // Menu 38: the four R formulas sit a fixed distance below table 0, so their rows
                // move with its row count; i is an A1 row number and the cell written is i - 1.
                // Example: DataLocationTemplateRowStart 15 with 3 rows gives rowStart 14 and
                // rowEnd 16, so R26 to R29 get K26*0.005, K27*0.02, K28*0.015 and K29*0.01,
                // rounded to 0 digits.
                if (activeSheet == 1 && WinSettings.MenuID == "38")
                {
                    SheetView ws = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheet = WinSettings.ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table = sheet.Tables[0];
                    int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                    int rowEnd = rowStart + table.RowsValues.Count - 1;
                    // Each of the four ifs matches exactly one i in the loop range, so every
                    // formula written is one of the four rates.
                    string formulaToSet = "";
                    for (int i = rowEnd + 10; i < rowEnd + 14; i++)
                    {
                        if (i == rowEnd + 10)
                        {
                            formulaToSet = "ROUND(K" + i + "*0.005,0)";
                        }
                        if (i == rowEnd + 11)
                        {
                            formulaToSet = "ROUND(K" + i + "*0.02,0)";
                        }
                        if (i == rowEnd + 12)
                        {
                            formulaToSet = "ROUND(K" + i + "*0.015,0)";
                        }
                        if (i == rowEnd + 13)
                        {
                            formulaToSet = "ROUND(K" + i + "*0.01,0)";
                        }
                        ws.Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = formulaToSet;
                    }
                }

                // Menu 28, sheet 2 cleared: P and X in A1 rows 92, 94, 96 and 98 are locked and
                // recomputed, and the W column of the detail tables is locked and recalculated.
                if (activeSheet == 2 && WinSettings.MenuID == "28")
                {
                    SheetView ws = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheet = WinSettings.ToKhaiInfo.SheetInfos[0];
                    ws.Cells[91, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                    ws.Cells[93, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                    ws.Cells[95, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                    ws.Cells[97, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;

                    ws.Cells[91, HTKKFile.ColumnLettersToIndex("X") - 1].Locked = true;
                    ws.Cells[93, HTKKFile.ColumnLettersToIndex("X") - 1].Locked = true;
                    ws.Cells[95, HTKKFile.ColumnLettersToIndex("X") - 1].Locked = true;
                    ws.Cells[97, HTKKFile.ColumnLettersToIndex("X") - 1].Locked = true;
                    // Locks W on every data row of tables 1 through Count - 2; the loop bounds
                    // skip table 0 and the last table.
                    for (int i = 1; i < sheet.Tables.Count - 1; i++)
                    {
                        HTKKCMCTableInfo table = sheet.Tables[i];
                        int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                        string[] ArrColumn = new string[table.RowsInfo.Cells.Count];
                        for (int Row = 0; Row < table.RowsValues.Count; Row++)
                        {
                            ws.Cells[rowStart + Row, HTKKFile.ColumnLettersToIndex("W") - 1].Locked = true;
                        }
                    }
                    int ColL = HTKKFile.ColumnLettersToIndex("L");
                    int ColT = HTKKFile.ColumnLettersToIndex("T");
                    // P is L on the same A1 row at 1%, 5%, 3% and 2%; X below is T on the same row
                    // at 0.5%, 2%, 1.5% and 1%.
                    ws.Cells[91, HTKKFile.ColumnLettersToIndex("P") - 1].Formula = "ROUND(L92*0.01,0)";
                    ws.Cells[93, HTKKFile.ColumnLettersToIndex("P") - 1].Formula = "ROUND(L94*0.05,0)";
                    ws.Cells[95, HTKKFile.ColumnLettersToIndex("P") - 1].Formula = "ROUND(L96*0.03,0)";
                    ws.Cells[97, HTKKFile.ColumnLettersToIndex("P") - 1].Formula = "ROUND(L98*0.02,0)";

                    ws.Cells[91, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "ROUND(T92*0.005,0)";
                    ws.Cells[93, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "ROUND(T94*0.02,0)";
                    ws.Cells[95, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "ROUND(T96*0.015,0)";
                    ws.Cells[97, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "ROUND(T98*0.01,0)";
                    // Covers tables 1 through Count - 1. The W formula depends on table position,
                    // and tables at position 4 or later get none. Example: for i == 1 and
                    // DataLocationTemplateRowStart 30, the first row gets W30 = ROUND(P30* U30 /
                    // 100, 0).
                    for (int i = 1; i < sheet.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo table = sheet.Tables[i];
                        int rowStart = table.Location.DataLocationTemplateRowStart - 1;
                        int rowEnd = rowStart + table.RowsValues.Count - 1;
                        List<HTKKCMCRowValue> Rows = table.RowsValues;
                        for (int Row = 0; Row < Rows.Count; Row++)
                        {
                            if (i == 1)
                            {
                                ws.Cells[rowStart + Row, HTKKFile.ColumnLettersToIndex("W") - 1].Formula = "ROUND(P" + (rowStart + Row + 1) + "* U" + (rowStart + Row + 1) + " / 100, 0)";
                            }
                            if (i == 2)
                            {
                                ws.Cells[rowStart + Row, HTKKFile.ColumnLettersToIndex("W") - 1].Formula = "ROUND(M" + (rowStart + Row + 1) + "*Q" + (rowStart + Row + 1) + "*U" + (rowStart + Row + 1) + "/100,0)";
                            }
                            if (i == 3)
                            {
                                ws.Cells[rowStart + Row, HTKKFile.ColumnLettersToIndex("W") - 1].Formula = "ROUND(M" + (rowStart + Row + 1) + "*Q" + (rowStart + Row + 1) + ",0)";
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged under this method's name and swallowed. The caller is
                // not told, and steps that ran before the failure, such as removed rows or deleted
                // files, stay in effect.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the form's Refresh_&lt;activeSheet&gt; hook if GetMethod finds one, otherwise does
        /// nothing. actionType is forwarded as is; WinDoWorkDelete passes 2.
        /// </summary>
        public static void RefreshSheet(FpSpread winFpSpread, int activeSheet, int actionType)
        {
            try
            {
                MethodInfo m = GetMethod("Refresh_" + activeSheet);
                if (m == null) return;
                ParameterInfo[] param = m.GetParameters();
                object[] screenValue = new object[param.Length];
                // Arguments are bound by parameter name, not position, so a hook may declare any
                // of winFpSpread, actionType, ToKhaiInfo and PeriodInfo in any order. A parameter
                // with any other name is left null in the array.
                for (int i = 0; i < param.Length; i++)
                {
                    switch (param[i].Name)
                    {
                        case "winFpSpread":
                            screenValue[i] = winFpSpread;
                            break;
                        case "actionType":
                            screenValue[i] = actionType;
                            break;
                        case "ToKhaiInfo":
                            screenValue[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "PeriodInfo":
                            screenValue[i] = WinSettings.TTPeriodInfo;
                            break;
                    }
                }
                // The hook runs on WinSettings.InstanceClass. An exception inside it comes back
                // wrapped by reflection and is logged below rather than rethrown.
                m.Invoke(WinSettings.InstanceClass, screenValue);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the lookup list from the hook GetItemDm_&lt;loaiDm&gt;. The result is null when
        /// no such hook exists, when it throws, or when its result is not a
        /// List&lt;HTKKDanhmuc.CatalogItem&gt;, so callers must handle null.
        /// </summary>
        public static List<HTKKDanhmuc.CatalogItem> getItemsDm(string loaiDm, Dictionary<string, object> dicParam = null)
        {
            List<HTKKDanhmuc.CatalogItem> result = null;
            try
            {
                // Only a parameter named dicParam is filled, and it is null when the caller omits
                // it.
                MethodInfo m = GetMethod("GetItemDm_" + loaiDm);
                if (m == null) return null;
                ParameterInfo[] prams = m.GetParameters();
                object[] param = new object[prams.Length];
                for (int i = 0; i < prams.Length; i++)
                {
                    switch (prams[i].Name)
                    {
                        case "dicParam":
                            param[i] = dicParam;
                            break;
                    }
                }
                result = (List<HTKKDanhmuc.CatalogItem>)m.Invoke(WinSettings.InstanceClass, param);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }

        /// <summary>
        /// Looks up a single SheetTabClick hook, not one per sheet index, and passes it the grid
        /// and ToKhaiInfo by parameter name.
        /// </summary>
        public static void SheetTabClick(FpSpread winFpSpread, int activeSheet)
        {
            try
            {
                MethodInfo m = GetMethod("SheetTabClick");
                if (m == null) return;
                ParameterInfo[] param = m.GetParameters();
                object[] screenValue = new object[param.Length];
                for (int i = 0; i < param.Length; i++)
                {
                    switch (param[i].Name)
                    {
                        case "winFpSpread":
                            screenValue[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            screenValue[i] = WinSettings.ToKhaiInfo;
                            break;
                    }
                }
                m.Invoke(WinSettings.InstanceClass, screenValue);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the ClearData_&lt;activeSheet&gt; hook when one exists, binding winFpSpread and
        /// ToKhaiInfo by parameter name like the other hooks; other parameters stay null.
        /// </summary>
        public static void ClearData(FpSpread winFpSpread, int activeSheet)
        {
            try
            {
                MethodInfo m = GetMethod("ClearData_" + activeSheet);
                if (m == null) return;
                ParameterInfo[] param = m.GetParameters();
                object[] screenValue = new object[param.Length];
                for (int i = 0; i < param.Length; i++)
                {
                    switch (param[i].Name)
                    {
                        case "winFpSpread":
                            screenValue[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            screenValue[i] = WinSettings.ToKhaiInfo;
                            break;
                    }
                }
                m.Invoke(WinSettings.InstanceClass, screenValue);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
