/*
 * Inserts, copies, clears and removes tables and data rows on a FarPoint Spread sheet, and keeps
 * the matching HTKKCMCSheetInfo model's row positions in step. Sheet calls use 0-based row and
 * column indexes, while the model's locations and cell templates are 1-based, which is why -1 and
 * +1 appear so often. Each structural change is paired with Increment, IncrementFooter or
 * IncrementStaticCell calls. These shift the positions of tables, footers and static cells below
 * the change so the model still points at the right rows. ClearData ties the pieces together: it
 * trims table data rows, deletes extra table copies, rebuilds the sheet model from the menu XML
 * and clears entry cells that have no value to carry over.
 */
namespace HTKK
{
    using FarPoint.Win.Spread;
    using TAX.HTKK.Business;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;
    using Microsoft.CSharp;
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;
    public partial class WinSpreadProcess
    {
        /// <summary>
        /// Adds rowCount empty rows at sheet index toRow. Unless the large-data case below applies,
        /// it fills them with copies of the row block starting at index frRow - 1, taking colCount
        /// columns from frCol. A count of zero returns before any row is added.
        /// </summary>
        public static void InsertTableRowsSpreadForm(SheetView sView, int frRow, int frCol, int toRow, int toCol, int rowCount, int colCount, HTKKCMCSheetInfo sSYNEVELInfo, bool isSupportBindArray)
        {
            if (rowCount == 0)
                return;
            sView.Rows.Add(toRow, rowCount);
            string forms = "05-1BK-QTT-TNCN33;05-2BK-QTT-TNCN33;05-3BK-QTT-TNCN33;05-DS-TNCN39;BC26/AC68;02TH95;01-1/BK-XSBHĐC31";
            // The key is the sheet name joined directly to the menu ID. For keys in the list, more
            // than 500 rows with bind-array support leaves the added rows as they are, with no
            // copying at all.
            if (!(forms.Split(';').Contains(sSYNEVELInfo.SheetName + WinSettings.ToKhaiInfo.MenuID) && rowCount > 500 && isSupportBindArray))
            {
                // Rows are copied in doubling blocks instead of one at a time; t is
                // floor(log2(rowCount)), the exponent of the largest power of two not above
                // rowCount. With rowCount 5, t is 2: the loop copies 1 row to toRow and 2 rows to
                // toRow + 1, and the final copy puts the remaining 2 rows at toRow + 3, which
                // fills all five.
                int t = (int)Math.Floor(Math.Log(rowCount, 2));
                for (int i = 0; i < t; i++)
                {
                    // Each pass copies 2^i rows, starting at frRow - 1, to the position just past
                    // what earlier passes filled. When frRow equals toRow, the source begins
                    // directly above the new rows, so each pass reuses rows that were already
                    // copied.
                    sView.CopyRange(frRow - 1, frCol, (int)(toRow + Math.Pow(2, i) - 1), toCol, (int)Math.Pow(2, i), colCount, false);
                }
                // Fills the last rowCount - 2^t + 1 rows (between 1 and 2^t of them) starting at
                // toRow + 2^t - 1. With rowCount 1 the loop does nothing and this single copy
                // fills the one row.
                sView.CopyRange(frRow - 1, frCol, (int)(toRow + Math.Pow(2, t) - 1), toCol, rowCount - (int)Math.Pow(2, t) + 1, colCount, false);
            }
        }
        /// <summary>
        /// Inserts one data row into table iCurTable at sheet index frRow and copies formats from
        /// the row above. It then resets the row's cells to their template defaults and records a
        /// new default row in the table model. Any exception is logged and the method returns,
        /// keeping whatever changes were already made.
        /// </summary>
        public static void InsertTableRow(SheetView sView, int frRow, int frCol, int toRow, int toCol, int colCount, HTKKCMCSheetInfo sInfo, int iCurTable)
        {
            try
            {

                // Model positions shift before the sheet row is added. IncrementStaticCell and
                // IncrementFooter get frRow as the point from which positions move down by one. A
                // table moves when its 1-based data start is greater than frRow, which means its
                // first data row is at or below the insertion index.
                sInfo.IncrementStaticCell(frRow, 1);
                foreach (var Table in sInfo.Tables)
                {
                    if (Table.Location.DataLocationTemplateRowStart > frRow)
                        Table.Increment(1);
                    Table.IncrementFooter(frRow, 1);

                }
                sView.Rows.Add(frRow, 1);
                // Copies the full colCount-wide row at frRow - 1 onto toRow. This carries over the
                // neighbouring row's formats, colours and notes, which the loop below partly
                // undoes.
                sView.CopyRange(frRow - 1, frCol, toRow, toCol, 1, colCount, false);
                for (int i = 0; i < sInfo.Tables[iCurTable].RowsInfo.Cells.Count; i++)
                {
                    // Pink and yellow back colours are cleared because they came from the copied
                    // row; other colours stay. Template columns are 1-based, hence ColIndex - 1.
                    if (sView.Cells[frRow, sInfo.Tables[iCurTable].RowsInfo.Cells[i].CellTemplate.ColIndex - 1].BackColor == Color.Pink || sView.Cells[frRow, sInfo.Tables[iCurTable].RowsInfo.Cells[i].CellTemplate.ColIndex - 1].BackColor == Color.Yellow)

                        sView.Cells[frRow, sInfo.Tables[iCurTable].RowsInfo.Cells[i].CellTemplate.ColIndex - 1].ResetBackColor();

                    sView.Cells[frRow, sInfo.Tables[iCurTable].RowsInfo.Cells[i].CellTemplate.ColIndex - 1].ResetNote();

                    // fpSpBindDataCell takes 1-based positions, so the new row is passed as frRow
                    // + 1, along with the cell's control type and default value.
                    fpSpBindDataCell(sView, frRow + 1, sInfo.Tables[iCurTable].RowsInfo.Cells[i].CellTemplate.ColIndex,
                        sInfo.Tables[iCurTable].RowsInfo.Cells[i].Controltype, sInfo.Tables[iCurTable].RowsInfo.Cells[i].DefaultValue);
                }
                // The row's position inside the table is frRow minus the 1-based data start, plus
                // one. With a data start of 10 and frRow 10, the new row is at position 1, the
                // second data row.
                sInfo.Tables[iCurTable].addNewDefaultRow(frRow - sInfo.Tables[iCurTable].Location.DataLocationTemplateRowStart + 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Inserts rowCount rows at index frRow and fills them with copies of the block starting at
        /// frRow - 1. It uses the same doubling scheme as InsertTableRowsSpreadForm, but has no
        /// zero-count return and no large-data case. No model positions are shifted here.
        /// </summary>
        public static void InsertTableRowData(SheetView sView, int frRow, int frCol, int toRow, int toCol, int rowCount, int colCount)
        {
            sView.Rows.Add(frRow, rowCount);

            // With rowCount 8, t is 3. The passes copy 1, 2 and 4 rows to toRow, toRow + 1 and
            // toRow + 3, and the final copy puts 1 row at toRow + 7.
            int t = (int)Math.Floor(Math.Log(rowCount, 2));
            for (int i = 0; i < t; i++)
            {
                sView.CopyRange(frRow - 1, frCol, (int)(toRow + Math.Pow(2, i) - 1), toCol, (int)Math.Pow(2, i), colCount, false);
            }
            sView.CopyRange(frRow - 1, frCol, (int)(toRow + Math.Pow(2, t) - 1), toCol, rowCount - (int)Math.Pow(2, t) + 1, colCount, false);
        }
        /// <summary>
        /// Clears the data of sheet activeSheet, after a yes/no confirmation when isShowMess is
        /// true. It resets the spreadsheet and rebuilds the sheet model from the menu XML. When
        /// isShowMess is false it clears without asking. Exceptions are logged, not rethrown.
        /// </summary>
        public static void ClearData(FpSpread winFpSpread, int activeSheet, bool isShowMess)
        {
            try
            {
                string mess = "";
                // Only the message code depends on the active sheet index; the clearing below
                // works on activeSheet.
                if (winFpSpread.ActiveSheetIndex == 0) mess = "0030";
                else
                    mess = "0035";
                TAX.HTKK.Utilities.Control.frmMessage f = new TAX.HTKK.Utilities.Control.frmMessage(mess, "5", "2", "Thông báo");
                if (isShowMess)
                {
                    // Layout is resumed before the modal dialog is shown. It is suspended again
                    // afterwards, if it is not already, so the bulk row changes below run with
                    // layout suspended.
                    winFpSpread.ResumeLayout();
                    f.ShowDialog();
                    
                }
                if (!winFpSpread.IsLayoutSuspended)
                    winFpSpread.SuspendLayout();
                // f.Yes is only checked when the dialog was shown; without a message the clear
                // always goes ahead.
                if (f.Yes||!isShowMess)
                {
                    XmlNodeList subNodesList = null;
                    XmlDocument xmlDocLocal = new XmlDocument();

                    // A local copy of the menu XML node supplies the Sheet elements from which
                    // GetHTKKSheetInfo rebuilds the sheet model.
                    xmlDocLocal.LoadXml(WinSettings.xmlMenuNode.OuterXml);
                    subNodesList = xmlDocLocal.GetElementsByTagName("Sheet");
                    int frSheet = activeSheet;
                    // Sheets flagged with TaiDuLieuRatLon "1" only get a fresh model and
                    // recalculated formulas. The method returns before any colour reset, row
                    // removal or cell clearing.
                    if (WinSettings.ToKhaiInfo.SheetInfos[activeSheet].TaiDuLieuRatLon == "1")
                    {
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet] = WinFnProcess.GetHTKKSheetInfo(WinSettings.ToKhaiInfo, subNodesList, frSheet, true, WinSettings.TTPeriodInfo);
                        WinDoWorkEvent.UpdateFormula(winFpSpread, winFpSpread.ActiveSheetIndex);
                        return;

                    }
                    ResetColorSheetDefault(winFpSpread, WinSettings.ToKhaiInfo, activeSheet);
                    List<HTKKCMCTableInfo> Tables = WinSettings.ToKhaiInfo.SheetInfos[activeSheet].Tables;
                    winFpSpread.Sheets[activeSheet].SetActiveCell(0, 0);
                    // First pass: for each table without a header, all data rows except the first
                    // are removed. DataLocationTemplateRowStart is 1-based, so when used as a
                    // 0-based index it points at the second data row. With three data rows, two
                    // are removed and RowsValues is emptied.
                    for (int j = 0; j < Tables.Count; j++)
                    {
                        if (Tables[j].Header == null)
                        {
                            if (j == 0)
                            {
                                RemoveDataRows(winFpSpread.Sheets[activeSheet], Tables[j].Location.DataLocationTemplateRowStart, Tables[j].RowsValues.Count - 1, WinSettings.ToKhaiInfo.SheetInfos[activeSheet]);
                                Tables[j].RowsValues.Clear();
                            }
                            if (j > 0)
                            {
                                RemoveDataRows(winFpSpread.Sheets[activeSheet], Tables[j].Location.DataLocationTemplateRowStart, Tables[j].RowsValues.Count - 1, WinSettings.ToKhaiInfo.SheetInfos[activeSheet]);
                                Tables[j].RowsValues.Clear();
                            }
                        }

                    }
                    // Later tables in the list lie lower on the sheet, since removals only shift
                    // tables after the removed one. Walking from the last table up means removing
                    // rows never moves tables still to be visited. Tables with header static cells
                    // are deleted whole unless their TableID is "1"; that table, and tables with
                    // an empty header, only have their data rows trimmed.
                    for (int j = Tables.Count - 1; j >= 0; j--)
                    {
                        if (Tables[j].Header != null && Tables[j].Header.StaticCells.Count > 0)
                        {
                            if (Tables[j].TableID != "1")
                            {

                                int StartRow = Tables[j].Location.TableTemplateRowStart;

                                // StartRow - 1 turns the 1-based template start into a sheet
                                // index.
                                GeneralFunctions.DeleteTableF8(winFpSpread.ActiveSheet, WinSettings.ToKhaiInfo.SheetInfos[activeSheet], j, StartRow - 1, 0, true);
                            }
                            else
                            {
                                GeneralFunctions.RemoveDataRows(winFpSpread.ActiveSheet, j, Tables[j].Location.DataLocationTemplateRowStart - 1, Tables[j].RowsValues.Count - 1, WinSettings.ToKhaiInfo.SheetInfos[activeSheet]);
                            }

                        }
                        else
                        {
                            if (Tables[j].Header != null && Tables[j].Header.StaticCells.Count == 0)
                            {
                                GeneralFunctions.RemoveDataRows(winFpSpread.ActiveSheet, j, Tables[j].Location.DataLocationTemplateRowStart - 1, Tables[j].RowsValues.Count - 1, WinSettings.ToKhaiInfo.SheetInfos[activeSheet]);
                            }
                        }
                    }



                    // The old model is kept so that static cell values can be carried over into
                    // the model rebuilt from the XML.
                    HTKKCMCSheetInfo oldSheetInfo = WinSettings.ToKhaiInfo.SheetInfos[frSheet];
                    HTKKCMCSheetInfo NewSheetInfo = WinFnProcess.GetHTKKSheetInfo(WinSettings.ToKhaiInfo, subNodesList, frSheet, true, WinSettings.TTPeriodInfo);
                    WinSettings.ToKhaiInfo.SheetInfos[frSheet] = NewSheetInfo;

                    for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos[frSheet].StaticCells.Count; i++)
                    {
                        int r1c1RowIndex = WinSettings.ToKhaiInfo.SheetInfos[frSheet].StaticCells[i].CellTemplate.RowIndex;
                        int r1c1ColIndex = WinSettings.ToKhaiInfo.SheetInfos[frSheet].StaticCells[i].CellTemplate.ColIndex;
                        // Only static cells with control type "0" or "14" are examined. All others
                        // keep what the sheet and the new model already hold.
                        if (WinSettings.ToKhaiInfo.SheetInfos[frSheet].StaticCells[i].Controltype == "0" || WinSettings.ToKhaiInfo.SheetInfos[frSheet].StaticCells[i].Controltype == "14")
                        {
                            bool isFound = false;
                            for (int j = 0; j < oldSheetInfo.StaticCells.Count; j++)
                            {
                                // Cells are matched to old cells by Path. A match takes the old
                                // Validate and Value, unless the old validation is marked IsReset,
                                // in which case the new model's value stays. Either way the sheet
                                // cell is not cleared.
                                if (oldSheetInfo.StaticCells[j].Path == WinSettings.ToKhaiInfo.SheetInfos[frSheet].StaticCells[i].Path)
                                {
                                    if (!oldSheetInfo.StaticCells[j].Validate.IsReset)
                                    {
                                        WinSettings.ToKhaiInfo.SheetInfos[frSheet].StaticCells[i].Validate = oldSheetInfo.StaticCells[j].Validate;
                                        WinSettings.ToKhaiInfo.SheetInfos[frSheet].StaticCells[i].Value = oldSheetInfo.StaticCells[j].Value;
                                    }
                                    isFound = true;
                                    break;
                                }

                            }
                            if (isFound) continue;
                            // Unmatched cells are cleared only when their row is visible and the
                            // cell is unlocked; under menu 53, columns P and H are skipped as
                            // well. Row and column are 1-based template positions, hence the - 1.
                            if (!winFpSpread.Sheets[activeSheet].Rows[r1c1RowIndex - 1].Visible) continue;
                            if (winFpSpread.Sheets[activeSheet].Cells[r1c1RowIndex - 1, r1c1ColIndex - 1].Locked) continue;
                            if (WinSettings.MenuID == "53" && (r1c1ColIndex == HTKKFile.ColumnLettersToIndex("P") || r1c1ColIndex == HTKKFile.ColumnLettersToIndex("H"))) continue;
                            // The formula is reset before the value is emptied; otherwise the
                            // formula would still supply a result.
                            winFpSpread.Sheets[activeSheet].Cells[r1c1RowIndex - 1, r1c1ColIndex - 1].ResetFormula();
                            winFpSpread.Sheets[activeSheet].Cells[r1c1RowIndex - 1, r1c1ColIndex - 1].Value = "";
                            
                        }

                    }


                    // ProcessSheet runs on the rebuilt model before WinDoWorkEvent.ClearData
                    // completes the clear for this sheet.
                    ProcessSheet(frSheet, winFpSpread, WinSettings.ToKhaiInfo.SheetInfos);
                    WinDoWorkEvent.ClearData(winFpSpread, activeSheet);

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Deletes table itable from both the sheet and the model. Its template rows and all its
        /// data rows are removed, and later tables are renumbered and shifted up by that many rows.
        /// Static cells from the table's data start also move up. Exceptions are logged and
        /// swallowed.
        /// </summary>
        public static void RemoveTable(SheetView sView, int itable, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                HTKKCMCTableInfo tableInfo = sInfo.Tables[itable];
                // The row count is TableLength + RowsValues.Count, starting at the 0-based index
                // of the table's first template row. With TableLength 4 and 3 data rows, 7 rows
                // are removed.
                sView.Rows.Remove(tableInfo.Location.TableTemplateRowStart - 1, tableInfo.TableLength + tableInfo.RowsValues.Count);
                for (int i = itable + 1; i < sInfo.Tables.Count; i++)
                {
                    // Each later table gets TableID i, which is its 1-based position once the
                    // removed table leaves the list. For example, removing table 1 of tables 0..2
                    // gives table 2 the TableID "2" at index 1.
                    sInfo.Tables[i].TableID = i.ToString();

                    // When a header's first static cell has the default "NA", that cell shows the
                    // table number and takes the new ID. CellTableSTT is updated the same way.
                    if (sInfo.Tables[i].Header != null && sInfo.Tables[i].Header.StaticCells.Count > 0 && ConvertHelpers.ConvertToString(sInfo.Tables[i].Header.StaticCells[0].DefaultValue).Equals("NA"))
                    {
                        sInfo.Tables[i].Header.StaticCells[0].Value = sInfo.Tables[i].TableID;
                    }
                    if (sInfo.Tables[i].CellTableSTT != null)
                    {
                        sInfo.Tables[i].CellTableSTT.Value = (i).ToString();

                    }

                    // Both the data positions and the footer positions of later tables move up by
                    // the number of removed rows.
                    sInfo.Tables[i].Increment((tableInfo.TableLength + tableInfo.RowsValues.Count) * -1);
                    sInfo.Tables[i].IncrementFooter((tableInfo.TableLength + tableInfo.RowsValues.Count) * -1);
                }
                sInfo.IncrementStaticCell(tableInfo.Location.DataLocationTemplateRowStart, (tableInfo.TableLength + tableInfo.RowsValues.Count) * -1);
                // RemoveAt comes last because the loop above addresses tables by their positions
                // before removal.
                sInfo.Tables.RemoveAt(itable);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Duplicates table itable's rows on the sheet, right after its template rows and first
        /// data row. The -1 column arguments copy whole rows. The model is not changed here.
        /// </summary>
        public static void InsertTableInSpread(SheetView sView, int itable, HTKKCMCSheetInfo sSYNEVELInfo)
        {
            try
            {
                HTKKCMCTableInfo table = sSYNEVELInfo.Tables[itable];
                // When the table has row template cells, the block is TableLength template rows
                // plus one data row. For example, a template start of 5 and TableLength 3 copies
                // indexes 4 to 7 into new rows 8 to 11. Without row cells, only the TableLength
                // rows are copied, one row earlier (indexes 4 to 6 into 7 to 9).
                if (table.RowsInfo.Cells.Count > 0)
                {
                    sView.Rows.Add(table.Location.TableTemplateRowStart + table.TableLength, table.TableLength + 1);
                    sView.CopyRange(table.Location.TableTemplateRowStart - 1, -1,
                        table.Location.TableTemplateRowStart + table.TableLength, -1,
                        table.TableLength + 1, -1, false);

                }
                else
                {
                    sView.Rows.Add(table.Location.TableTemplateRowStart + table.TableLength - 1, table.TableLength);
                    sView.CopyRange(table.Location.TableTemplateRowStart - 1, -1,
                        table.Location.TableTemplateRowStart + table.TableLength - 1, -1,
                        table.TableLength, -1, false);
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Same as InsertTableInSpread, but positioned by the table's report start,
        /// TableReportRowStart, instead of its template start.
        /// </summary>
        public static void InsertTableInSpreadReport(SheetView sView, int itable, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                HTKKCMCTableInfo table = sInfo.Tables[itable];
                if (table.RowsInfo.Cells.Count > 0)
                {
                    sView.Rows.Add(table.Location.TableReportRowStart + table.TableLength, table.TableLength + 1);
                    sView.CopyRange(table.Location.TableReportRowStart - 1, -1,
                        table.Location.TableReportRowStart + table.TableLength, -1,
                        table.TableLength + 1, -1, false);

                }
                else
                {
                    sView.Rows.Add(table.Location.TableReportRowStart + table.TableLength - 1, table.TableLength);
                    sView.CopyRange(table.Location.TableReportRowStart - 1, -1,
                        table.Location.TableReportRowStart + table.TableLength - 1, -1,
                        table.TableLength, -1, false);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// Adds a copy of table itable right after it, on the sheet and in the model, and trims the
        /// copy to one data row. It renumbers later tables, shifts positions below, and resets the
        /// copy's header, data and footer cells to their defaults. Exceptions are logged and
        /// swallowed, leaving any partial change in place.
        /// </summary>
        public static void InsertTable(SheetView sView, int itable, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                HTKKCMCTableInfo tableInfo = sInfo.Tables[itable];

                // The copied block is the whole table, template rows plus every current data row,
                // inserted after its last row. With template start 5, TableLength 3 and 2 data
                // rows, indexes 4 to 8 are copied into new rows 9 to 13.
                sView.Rows.Add(tableInfo.Location.TableTemplateRowStart + tableInfo.TableLength + tableInfo.RowsValues.Count - 1, tableInfo.TableLength + tableInfo.RowsValues.Count);
                sView.CopyRange(tableInfo.Location.TableTemplateRowStart - 1, -1, tableInfo.Location.TableTemplateRowStart + tableInfo.TableLength + tableInfo.RowsValues.Count - 1,
                                -1, tableInfo.TableLength + tableInfo.RowsValues.Count, -1, false);

                // The new model entry is built from the original and placed after it in the list
                // before its ID and positions are set.
                HTKKCMCTableInfo newTableInfo = new HTKKCMCTableInfo(tableInfo, 1);
                sInfo.Tables.Insert(itable + 1, newTableInfo);
                string tableIdBefore;
                // Under menu G9, the new ID is the previous table's numeric ID plus one, with a
                // non-numeric ID counting as 0. Elsewhere it is the new table's 1-based list
                // position, itable + 2. Both STT cells show the same number.
                if (WinSettings.MenuID=="G9")
                {
                    tableIdBefore = sInfo.Tables[itable].TableID;
                    sInfo.Tables[itable + 1].TableID = (ConvertHelpers.ConvertToInt(tableIdBefore, 0) + 1) + "";
                    if (sInfo.Tables[itable + 1].CellTableSTT != null)
                    {
                        sInfo.Tables[itable + 1].CellTableSTT.Value = (ConvertHelpers.ConvertToInt(tableIdBefore, 0) + 1) + "";

                    }
                    if (sInfo.Tables[itable + 1].CellTableReportSTT != null)
                    {
                        sInfo.Tables[itable + 1].CellTableReportSTT.Value = (ConvertHelpers.ConvertToInt(tableIdBefore, 0) + 1) + "";

                    }
                }
                else
                {
                    sInfo.Tables[itable + 1].TableID = (itable + 2).ToString();
                    if (sInfo.Tables[itable + 1].CellTableSTT != null) sInfo.Tables[itable + 1].CellTableSTT.Value = (itable + 2).ToString();
                    if (sInfo.Tables[itable + 1].CellTableReportSTT != null) sInfo.Tables[itable + 1].CellTableReportSTT.Value = (itable + 2).ToString();
                }
                
                // The new table's data moves down by the original's full size. Its footer moves by
                // TableLength + 1, the size of a template block with one data row.
                newTableInfo.Increment(tableInfo.TableLength + tableInfo.RowsValues.Count);
                newTableInfo.IncrementFooter(tableInfo.TableLength + 1);
                // When the data row template's default display is "0", the copy's first data row
                // is hidden on the sheet and marked hidden in the model.
                if (sInfo.Tables[itable + 1].RowsInfo.RowDefaultDisplay == "0")
                {
                    sView.Rows[sInfo.Tables[itable + 1].Location.DataLocationTemplateRowStart - 1].Visible = false;
                    sInfo.Tables[itable + 1].RowsValues[0].RowDisplay = "0";
                }
                // Extra copied data rows are deleted from the copy's second data row on (the
                // 1-based data start used as a 0-based index). This leaves the copy with a single
                // data row.
                if (tableInfo.RowsValues.Count > 1)
                {
                    sView.Rows.Remove(sInfo.Tables[itable + 1].Location.DataLocationTemplateRowStart, tableInfo.RowsValues.Count - 1);
                }
                string tablenameBefore = sInfo.Tables[itable + 1].TableName;
                // Later tables are renumbered and shifted down by the new table's size. Outside
                // G9, each table with an STT cell gets ID and STT i + 1. Under G9, only tables
                // with the new table's name continue numbering from the preceding table's ID, and
                // both G9 blocks apply that same rule.
                for (int i = itable + 2; i < sInfo.Tables.Count; i++)
                {
                    if (sInfo.Tables[i].CellTableSTT == null)
                    {
                    }
                    else
                    {
                        if (WinSettings.MenuID == "G9")
                        {

                            var tablename = sInfo.Tables[i].TableName;
                            if (tablename == tablenameBefore)
                            {
                                tableIdBefore = sInfo.Tables[i - 1].TableID;
                                sInfo.Tables[i].TableID = (ConvertHelpers.ConvertToInt(tableIdBefore, 0) + 1) + "";
                            }
                        }
                        else sInfo.Tables[i].TableID = (i + 1).ToString();
                    }

                    if (WinSettings.MenuID == "G9")
                    {

                        var tablename = sInfo.Tables[i].TableName;
                        if (tablename == tablenameBefore)
                        {
                            if (sInfo.Tables[i].CellTableSTT != null)
                            {
                                tableIdBefore = sInfo.Tables[i - 1].TableID;
                                sInfo.Tables[i].TableID = (ConvertHelpers.ConvertToInt(tableIdBefore, 0) + 1) + "";

                            }
                        }
                    }
                    else
                    {
                        if (sInfo.Tables[i].CellTableSTT != null) sInfo.Tables[i].CellTableSTT.Value = (i + 1).ToString();
                    }
                    sInfo.Tables[i].Increment(newTableInfo.TableLength + newTableInfo.RowsValues.Count);
                }

                // IncrementStaticCell gets the original table's data start as the point from which
                // static cells shift by the new table's size.
                sInfo.IncrementStaticCell(tableInfo.Location.DataLocationTemplateRowStart, newTableInfo.TableLength + newTableInfo.RowsValues.Count);

                if (sInfo.Tables[itable + 1].Header != null)
                {
                    // Header cells whose default is "NA" get the number in the first header cell
                    // plus one, so 2 becomes 3. Other header cells are reset to their defaults in
                    // both the model and the sheet.
                    for (int i = 0; i < sInfo.Tables[itable + 1].Header.StaticCells.Count; i++)
                    {
                        if (sInfo.Tables[itable + 1].Header.StaticCells[i].DefaultValue == "NA") sInfo.Tables[itable + 1].Header.StaticCells[i].Value = (ConvertHelpers.ConvertToDouble(sInfo.Tables[itable + 1].Header.StaticCells[0].Value) + 1).ToString();
                        else
                        {
                            sInfo.Tables[itable + 1].Header.StaticCells[i].Value = sInfo.Tables[itable + 1].Header.StaticCells[i].DefaultValue;
                            fpSpBindDataCell(sView, sInfo.Tables[itable + 1].Header.StaticCells[i].CellTemplate.RowIndex, 
                                sInfo.Tables[itable + 1].Header.StaticCells[i].CellTemplate.ColIndex, 
                                sInfo.Tables[itable + 1].Header.StaticCells[i].Controltype, 
                                sInfo.Tables[itable + 1].Header.StaticCells[i].DefaultValue??"");
                        }
                    }
                }

                // Each data cell of the copy's remaining data row is bound with its default value
                // at the 1-based data start row.
                for (int j = 0; j < sInfo.Tables[itable + 1].RowsInfo.Cells.Count; j++)
                {
                    fpSpBindDataCell(sView, sInfo.Tables[itable + 1].Location.DataLocationTemplateRowStart,
                            sInfo.Tables[itable + 1].RowsInfo.Cells[j].CellTemplate.ColIndex,
                            sInfo.Tables[itable + 1].RowsInfo.Cells[j].Controltype, sInfo.Tables[itable + 1].RowsInfo.Cells[j].DefaultValue);

                }
                // Footer cells follow the header rule: "NA" defaults count on from the first
                // footer cell, and the rest return to their defaults.
                if (sInfo.Tables[itable + 1].Footer != null)
                {
                    for (int i = 0; i < sInfo.Tables[itable + 1].Footer.StaticCells.Count; i++)
                    {
                        if (sInfo.Tables[itable + 1].Footer.StaticCells[i].DefaultValue == "NA") sInfo.Tables[itable + 1].Footer.StaticCells[i].Value = (ConvertHelpers.ConvertToDouble(sInfo.Tables[itable + 1].Footer.StaticCells[0].Value) + 1).ToString();
                        else
                        {
                            sInfo.Tables[itable + 1].Footer.StaticCells[i].Value = sInfo.Tables[itable + 1].Footer.StaticCells[i].DefaultValue;
                            fpSpBindDataCell(sView, sInfo.Tables[itable + 1].Footer.StaticCells[i].CellTemplate.RowIndex, 
                                sInfo.Tables[itable + 1].Footer.StaticCells[i].CellTemplate.ColIndex, 
                                sInfo.Tables[itable + 1].Footer.StaticCells[i].Controltype, 
                                sInfo.Tables[itable + 1].Footer.StaticCells[i].DefaultValue??"");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Does the same job as InsertTable, with three differences: it updates the model before
        /// touching the sheet, always numbers the new table as the previous ID plus one, and
        /// removes the copy's extra data rows through GeneralFunctions.RemoveRowOnSView.
        /// </summary>
        public static void InsertTableNew(SheetView sView, int itable, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                HTKKCMCTableInfo tableInfo = sInfo.Tables[itable];

                HTKKCMCTableInfo newTableInfo = new HTKKCMCTableInfo(tableInfo, 1);
                sInfo.Tables.Insert(itable + 1, newTableInfo);
                string tableIDBefore = sInfo.Tables[itable].TableID;
                sInfo.Tables[itable + 1].TableID = (ConvertHelpers.ConvertToInt(tableIDBefore, 0) + 1) + "";
                if (sInfo.Tables[itable + 1].CellTableSTT != null)
                {
                    sInfo.Tables[itable + 1].CellTableSTT.Value = (ConvertHelpers.ConvertToInt(tableIDBefore, 0) + 1) + "";

                }
                if (sInfo.Tables[itable + 1].CellTableReportSTT != null)
                {
                    sInfo.Tables[itable + 1].CellTableReportSTT.Value = (ConvertHelpers.ConvertToInt(tableIDBefore, 0) + 1) + "";

                }
                newTableInfo.Increment(tableInfo.TableLength + tableInfo.RowsValues.Count);
                newTableInfo.IncrementFooter(tableInfo.TableLength + 1);
                string tablenameBefore = sInfo.Tables[itable + 1].TableName;
                string tablename = "";
                // Only later tables that share the new table's name and have an STT cell continue
                // the numbering from their predecessor's ID. Every later table is shifted down by
                // the new table's size.
                for (int i = itable + 2; i < sInfo.Tables.Count; i++)
                {
                    if (sInfo.Tables[i].CellTableSTT == null)
                    {
                    }
                    else
                    {
                        tablename = sInfo.Tables[i].TableName;
                        if (tablename == tablenameBefore)
                        {
                            tableIDBefore = sInfo.Tables[i - 1].TableID;
                            sInfo.Tables[i].TableID = (ConvertHelpers.ConvertToInt(tableIDBefore, 0) + 1) + "";
                        }
                    }

                    tablename = sInfo.Tables[i].TableName;
                    if (tablename == tablenameBefore)
                    {
                        if (sInfo.Tables[i].CellTableSTT != null)
                        {
                            tableIDBefore = sInfo.Tables[i - 1].TableID;
                            sInfo.Tables[i].TableID = (ConvertHelpers.ConvertToInt(tableIDBefore, 0) + 1) + "";

                        }
                    }
                    sInfo.Tables[i].Increment(newTableInfo.TableLength + newTableInfo.RowsValues.Count);
                }

                // The original table's own location is never shifted, so the sheet insert below
                // still finds its original rows even though the model has already moved the tables
                // after it.
                sInfo.IncrementStaticCell(tableInfo.Location.DataLocationTemplateRowStart, newTableInfo.TableLength + newTableInfo.RowsValues.Count);

                sView.Rows.Add(tableInfo.Location.TableTemplateRowStart + tableInfo.TableLength + tableInfo.RowsValues.Count - 1, tableInfo.TableLength + tableInfo.RowsValues.Count);
                sView.CopyRange(tableInfo.Location.TableTemplateRowStart - 1, -1, tableInfo.Location.TableTemplateRowStart + tableInfo.TableLength + tableInfo.RowsValues.Count - 1,
                                -1, tableInfo.TableLength + tableInfo.RowsValues.Count, -1, false);

                if (sInfo.Tables[itable + 1].RowsInfo.RowDefaultDisplay == "0")
                {
                    sView.Rows[sInfo.Tables[itable + 1].Location.DataLocationTemplateRowStart - 1].Visible = false;
                    sInfo.Tables[itable + 1].RowsValues[0].RowDisplay = "0";
                }
                // The original's data row count decides how many copied rows to remove, starting
                // at the copy's second data row.
                if (sInfo.Tables[itable].RowsValues.Count > 1)
                {
                    GeneralFunctions.RemoveRowOnSView(sView, sInfo.Tables[itable + 1].Location.DataLocationTemplateRowStart, sInfo.Tables[itable].RowsValues.Count - 1);
                }

                // Header, data and footer cells of the copy are reset using the same rules as in
                // InsertTable.
                if (sInfo.Tables[itable + 1].Header != null)
                {
                    for (int i = 0; i < sInfo.Tables[itable + 1].Header.StaticCells.Count; i++)
                    {
                        if (sInfo.Tables[itable + 1].Header.StaticCells[i].DefaultValue == "NA") sInfo.Tables[itable + 1].Header.StaticCells[i].Value = (ConvertHelpers.ConvertToDouble(sInfo.Tables[itable + 1].Header.StaticCells[0].Value) + 1).ToString();
                        else
                        {
                            sInfo.Tables[itable + 1].Header.StaticCells[i].Value = sInfo.Tables[itable + 1].Header.StaticCells[i].DefaultValue;
                            fpSpBindDataCell(sView, sInfo.Tables[itable + 1].Header.StaticCells[i].CellTemplate.RowIndex, sInfo.Tables[itable + 1].Header.StaticCells[i].CellTemplate.ColIndex, sInfo.Tables[itable + 1].Header.StaticCells[i].Controltype, sInfo.Tables[itable + 1].Header.StaticCells[i].DefaultValue ?? "");
                        }
                    }
                }

                for (int j = 0; j < sInfo.Tables[itable + 1].RowsInfo.Cells.Count; j++)
                {
                    fpSpBindDataCell(sView, sInfo.Tables[itable + 1].Location.DataLocationTemplateRowStart, sInfo.Tables[itable + 1].RowsInfo.Cells[j].CellTemplate.ColIndex, sInfo.Tables[itable + 1].RowsInfo.Cells[j].Controltype, sInfo.Tables[itable + 1].RowsInfo.Cells[j].DefaultValue);

                }
                if (sInfo.Tables[itable + 1].Footer != null)
                {
                    for (int i = 0; i < sInfo.Tables[itable + 1].Footer.StaticCells.Count; i++)
                    {
                        if (sInfo.Tables[itable + 1].Footer.StaticCells[i].DefaultValue == "NA") sInfo.Tables[itable + 1].Footer.StaticCells[i].Value = (ConvertHelpers.ConvertToDouble(sInfo.Tables[itable + 1].Footer.StaticCells[0].Value) + 1).ToString();
                        else
                        {
                            sInfo.Tables[itable + 1].Footer.StaticCells[i].Value = sInfo.Tables[itable + 1].Footer.StaticCells[i].DefaultValue;
                            fpSpBindDataCell(sView, sInfo.Tables[itable + 1].Footer.StaticCells[i].CellTemplate.RowIndex, sInfo.Tables[itable + 1].Footer.StaticCells[i].CellTemplate.ColIndex, sInfo.Tables[itable + 1].Footer.StaticCells[i].Controltype, sInfo.Tables[itable + 1].Footer.StaticCells[i].DefaultValue ?? "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes one stored row value into data row iRow (0-based) of the table, column by column
        /// in template order, and then fixes the row height. With a 1-based data start of 10, iRow
        /// 2 lands on sheet index 11, the third data row.
        /// </summary>
        public static void SetValueRow(SheetView sView, HTKKCMCTableInfo tableInfo, int iRow, HTKKCMCRowValue RowValue)
        {
            for (int j = 0; j < tableInfo.RowsInfo.Cells.Count; j++)
            {
                // Cells whose type reports NumberCellType get the value converted to a double; all
                // others take the stored value unchanged. RowValue.RowValue is indexed in the same
                // order as RowsInfo.Cells.
                if (sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.RowsInfo.Cells[j].CellTemplate.ColIndex - 1].CellType.ToString() == "NumberCellType")
                {
                    sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.RowsInfo.Cells[j].CellTemplate.ColIndex - 1].Value = ConvertHelpers.ConvertToDouble(RowValue.RowValue[j]);
                }
                else
                {
                    sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.RowsInfo.Cells[j].CellTemplate.ColIndex - 1].Value = RowValue.RowValue[j];
                }

            }
            var r1 = sView.Rows[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1];
            float newrowheight = r1.GetPreferredHeight();
            // The height changes only when it differs from the preferred height by more than 5.
            // For example, a height of 20 stays when the preferred height is 23, but becomes 30
            // when it is 30.
            if (r1.Height < newrowheight - 5 || r1.Height > newrowheight + 5) r1.Height = newrowheight;
        }

        /// <summary>
        /// Removes rowCount rows starting at sheet index frRow and shifts the model up to match.
        /// Tables, footers and static cells below the removed rows move up by rowCount. A count of
        /// zero or less does nothing, and exceptions are discarded without logging.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (rowCount <= 0) return;
                sView.Rows.Remove(frRow, rowCount);
                foreach (var Table in sInfo.Tables)
                {
                    // Only tables whose 1-based data start is past frRow + 1, the 1-based number
                    // of the first removed row, move up. In ClearData, frRow is the table's own
                    // data start, pointing at its second data row, so that table stays put. For
                    // example, with data start 10 and 3 data rows, indexes 10 and 11 are removed
                    // and tables starting after row 11 move up 2.
                    if (Table.Location.DataLocationTemplateRowStart > frRow + 1)
                    {
                        Table.Increment(rowCount * -1);
                    }
                    if (Table.Footer != null && Table.Footer.StaticCells.Count > 0)
                    {
                        Table.IncrementFooter(frRow, rowCount * -1);
                    }
                }
                sInfo.IncrementStaticCell(frRow, rowCount * -1);
            }
            catch (Exception)
            {
            }
        }
    }
}
