/*
 * Moves declaration data between FarPoint spread sheets and the in-memory sheet descriptions
 * (HTKKCMCSheetInfo with its tables and static cells). An import runs setValueSpreadImpToForm,
 * which rebuilds the global sheet infos in WinSettings and calls setValueImportExcel per visible
 * sheet; that method loads each table through TaiBangKe and then reads the static cells. For
 * display, fpSpDisplayExp trims each export sheet to its "eof" markers and writes static cell
 * values into it. Other methods remove or insert table rows and keep the stored row positions in
 * step with the sheet, and they mark or clear validation notes and colours. Most methods catch
 * their own exceptions and log them through HTKKFile.Log rather than rethrow.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    public partial class WinSpreadProcess
    {
        //Spread process
        #region "Method"
        public static void RemoveDataRows(SheetView sView, int tableIndex, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            // Removes rowCount sheet rows starting at the 0-based frRow, then shifts the stored
            // positions that lay below them. Any exception is swallowed without logging, so steps
            // done before the failure stay applied.
            try
            {
                // Zero or a negative count leaves the sheet and all infos untouched.
                if (rowCount > 0)
                {
                    sView.Rows.Remove(frRow, rowCount);

                    //adjust infos
                    foreach (HTKKCMCTableInfo tbInfo in sInfo.Tables)
                    {
                        // DataLocationTemplateRowStart is compared with frRow + 1, so it is
                        // 1-based while frRow is 0-based; only tables starting below the removed
                        // block move up.
                        if (tbInfo.Location.DataLocationTemplateRowStart > frRow + 1)
                        {
                            // Example: removing 3 rows moves a later table that starts at row 40
                            // to row 37.
                            tbInfo.Increment(rowCount * -1);
                        }
                    }

                    // Static cells after frRow move up by the same count so they keep pointing at
                    // their cells.
                    sInfo.IncrementStaticCell(frRow, rowCount * -1);
                    // The row values dropped are the last rowCount entries of the chosen table,
                    // not the entries at frRow. Example: 5 values and rowCount 2 remove indexes 4
                    // and 3.
                    int iR = sInfo.Tables[tableIndex].RowsValues.Count - 1;
                    for (int i = iR; i > iR - rowCount; i--)
                    {
                        sInfo.Tables[tableIndex].RowsValues.RemoveAt(i);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //A2
        public static string WriteContentTableDatafile(SheetView sView, XmlNode SectionNode,
            HTKKCMCTableInfo tableInfo)
        {
            string text = "";

            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }

            return text;
        }

        /// <summary>
        /// Checks one cell's current sheet value against each rule set on cellInfo.Validate and
        /// attaches a sticky note with the rule's MessageID when a check fails. Template
        /// coordinates are 1-based and are lowered by one for FarPoint. ResetColorCellDefault
        /// clears these notes again.
        /// </summary>
        public static void fpSpValidateDataCell(SheetView sView, HTKKCMCTableCellInfo cellInfo)
        {
            try
            {

                // Each rule is checked only when it is set, so a cell with no Validate object gets
                // no note.
                if (cellInfo.Validate != null)
                {
                    #region A2
                    // Bang requires the cell text to equal the configured value exactly, as
                    // strings.
                    if (cellInfo.Validate.Bang != null)
                        if (sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Value.ToString() != cellInfo.Validate.Bang.ToString())
                        {
                            // Every rule writes the same MessageID, so several failures leave one
                            // note, not several.
                            sView.SetNote(cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1, cellInfo.Validate.MessageID);
                            sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].NoteStyle = NoteStyle.StickyNote;
                        }
                    #endregion

                    #region A2
                    // The LonHon check passes the cell text and the configured limit to
                    // ValidateBase.ValidateLonHon.
                    if (cellInfo.Validate.LonHon != null)
                        if (!ValidateBase.ValidateLonHon(sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Value.ToString(), cellInfo.Validate.LonHon.ToString()))
                        {
                            sView.SetNote(cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1, cellInfo.Validate.MessageID);
                            sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].NoteStyle = NoteStyle.StickyNote;
                        }
                    #endregion

                    #region A2
                    // The MinValue check is done by ValidateBase.ValidateMinValue on the text
                    // forms of both values.
                    if (cellInfo.Validate.MinValue != null)
                        if (!ValidateBase.ValidateMinValue(sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Value.ToString(), cellInfo.Validate.MinValue.ToString()))
                        {
                            sView.SetNote(cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1, cellInfo.Validate.MessageID);
                            sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].NoteStyle = NoteStyle.StickyNote;
                        }
                    #endregion

                    #region A2
                    // MaxLen is passed as is, without ToString, unlike the other rules.
                    if (cellInfo.Validate.MaxLen != null)
                        if (!ValidateBase.ValidateMaxLen(sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Value.ToString(), cellInfo.Validate.MaxLen))
                        {
                            sView.SetNote(cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1, cellInfo.Validate.MessageID);
                            sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].NoteStyle = NoteStyle.StickyNote;
                        }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // A cell whose Value is null fails on ToString and ends up here, so the remaining
                // rules are not checked for that cell.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Shrinks the sheet to its used area, draws a one-pixel dark locked last row and column as
        /// a frame, clears the "eof" marker text and then protects the sheet. A null sheetInfo
        /// leaves the sheet unchanged.
        /// </summary>
        public static void setSpread_WH(SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {
            try
            {
                if (sheetInfo != null)
                {
                    int iRow = 0, iCol = 0;
                    // The counts are read before the sheet is resized; they become the new
                    // Columns.Count and Rows.Count.
                    iCol = sView.NonEmptyColumnCount;
                    iRow = sView.NonEmptyRowCount;

                    sView.GrayAreaBackColor = ColorTranslator.FromHtml("#F0F0F0");

                    sView.Columns.Count = iCol;
                    sView.Rows.Count = iRow;

                    // Example: 12 non-empty columns keep columns 0 to 11, and column 11 becomes
                    // the dark frame column.
                    sView.Columns[iCol - 1].BackColor = ColorTranslator.FromHtml("#2E2E2E");
                    sView.Columns[iCol - 1].Width = 1f;
                    sView.Columns[iCol - 1].Locked = true;

                    sView.Rows[iRow - 1].BackColor = ColorTranslator.FromHtml("#2E2E2E");
                    sView.Rows[iRow - 1].Height = 1f;
                    sView.Rows[iRow - 1].Locked = true;

                    // The scan runs bottom-up in the frame column and clears only the lowest cell
                    // that reads "eof".
                    for (int i = (iRow - 1); i >= 0; i--)
                    {
                        if (sView.Cells[i, iCol - 1].Text == "eof")
                        {
                            sView.Cells[i, iCol - 1].Value = "";
                            break;
                        }
                    }

                    // The active cell is set before Protect is switched on.
                    sView.SetActiveCell(0, 0);
                    sView.Protect = true;
                }
            }
            catch (Exception ex)
            {
                // A sheet with no used cells makes iCol - 1 or iRow - 1 negative; the resulting
                // exception is logged here.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills the export spread from the form spread, sheet by sheet. sheetInfos is indexed in
        /// step with the sheet index. The last form sheet is never visited because the loop stops
        /// at Count - 1.
        /// </summary>
        public static void fpSpDisplayExp(FpSpread winFpForm, FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos)
        {
            try
            {
                for (short i = 0; i < winFpForm.Sheets.Count - 1; i++)
                {
                    if (sheetInfos[i] != null)
                    {
                        // Only sheets that WinFnProcess.IsWorking accepts by name are set up and
                        // filled. Sheets with no info, or not accepted, are hidden in the export
                        // spread.
                        if (WinFnProcess.IsWorking(sheetInfos[i].SheetName))
                        {
                            winFpExp.Sheets[i].SheetName = sheetInfos[i].SheetName;
                            // Setup runs first, then setSpreadExp trims the sheet, and only then
                            // are the values written.
                            WinSetupSpreadSheet(winFpExp.Sheets[i]);
                            setSpreadExp(winFpExp.Sheets[i], sheetInfos[i]);
                            setValueReport(winFpForm.Sheets[i], winFpExp.Sheets[i], sheetInfos[i]);
                        }
                        else
                        {
                            winFpExp.Sheets[i].Visible = false;
                        }
                    }
                    else
                        winFpExp.Sheets[i].Visible = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Cuts an export sheet down to the area bounded by its "eof" marker cells. The largest
        /// marker row and column indexes become the new row and column counts.
        /// </summary>
        public static void setSpreadExp(SheetView sView, HTKKCMCSheetInfo sheetInfos)
        {
            try
            {
                if (sheetInfos != null)
                {
                    int iR = 0, iC = 0;
                    int lastCol = sView.NonEmptyColumnCount;
                    int lastRow = sView.NonEmptyRowCount;
                    int iCount = 0;
                    string Eof = "";
                    List<Cell> listEOF = new List<Cell>();
                    // Lấy đối tượng Eof
                    for (int i = lastRow; i > 5; i--)
                    {
                        for (int j = 0; j < lastCol; j++)
                        {
                            Eof = sView.Cells[i, j].Text;
                            if (Eof != null)
                            {
                                if (Eof.Trim() == "eof")
                                {
                                    listEOF.Add(sView.Cells[i, j]);
                                    iCount++;
                                }
                                // The break ends only the inner column loop, and only while the
                                // count is exactly two. The outer loop goes on upward, so markers
                                // on higher rows can still be added.
                                if (iCount == 2)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // Lấy Max Col & Row
                    for (int i = 0; i < listEOF.Count; i++)
                    {
                        // Column and row maxima are taken separately, so they may come from
                        // different markers.
                        if (listEOF[i].Column.Index > iC) iC = listEOF[i].Column.Index;
                        if (listEOF[i].Row.Index > iR) iR = listEOF[i].Row.Index;
                    }
                    // Using the marker index as the count drops the marker column and row
                    // themselves. Example: markers at row 40 and column 15 leave 40 rows (0 to 39)
                    // and 15 columns (0 to 14). If no marker is found, both counts become zero.
                    sView.Columns.Count = iC;
                    sView.Rows.Count = iR;
                }

            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes the stored Value of every static cell into the report sheet at that cell's
        /// CellReport position. fpSpBindDataCell handles each value according to its control type.
        /// </summary>
        public static void setValueReport(SheetView sViewForm, SheetView sViewReport, HTKKCMCSheetInfo sheetInfos)
        {
            try
            {

                List<HTKKCMCCellInfo> sCells = sheetInfos.StaticCells;

                for (int iScell = 0; iScell < sCells.Count; iScell++)
                {
                    HTKKCMCCellBasicInfo cTmp = sCells[iScell].CellTemplate;
                    HTKKCMCCellBasicInfo cRp = sCells[iScell].CellReport;

                    fpSpBindDataCell(sViewReport, cRp.RowIndex, cRp.ColIndex, sCells[iScell].Controltype, sCells[iScell].Value);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the global WinSettings.ToKhaiInfo sheet infos from the menu XML for every
        /// visible import sheet and copies the imported values into the matching form sheet.
        /// Returns false if any step throws; sheets handled before the failure keep their new
        /// state.
        /// </summary>
        public static bool setValueSpreadImpToForm(FpSpread fpSpreadForm, FpSpread fpSpreadImp, List<HTKKCMCSheetInfo> sheetInfos)
        {
            try
            {
                // Every slot is nulled and its name is removed from DicSheet first, so the Add
                // below does not meet a name left from an earlier load.
                for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                {
                    if (WinSettings.ToKhaiInfo.SheetInfos[i] != null)
                        if (WinSettings.DicSheet.ContainsKey(WinSettings.ToKhaiInfo.SheetInfos[i].SheetName))
                            WinSettings.DicSheet.Remove(WinSettings.ToKhaiInfo.SheetInfos[i].SheetName);
                    WinSettings.ToKhaiInfo.SheetInfos[i] = null;
                }
                XmlNodeList sectionNodes = null;
                XmlDocument xmlDoc = new XmlDocument();
                // The menu node's XML is loaded into a separate document, and its "Sheet" elements
                // are then indexed by the same number as the spread sheets.
                xmlDoc.LoadXml(WinSettings.xmlMenuNode.OuterXml);
                sectionNodes = xmlDoc.GetElementsByTagName("Sheet");
                List<HTKKSheetInMenu> sheetInMenuInfos = WinDoWorkEvent.getAllSheetInMenu(sectionNodes);
                // Like fpSpDisplayExp, this skips the last sheet of the import spread.
                for (int i = 0; i < fpSpreadImp.Sheets.Count - 1; i++)
                {
                    if (fpSpreadImp.Sheets[i].Visible)
                    {
                        HTKKCMCSheetInfo sInfo = WinFnProcess.GetHTKKSheetInfo(WinSettings.ToKhaiInfo, sectionNodes, i, true, WinSettings.TTPeriodInfo);
                        WinSettings.ToKhaiInfo.SheetInfos[i] = sInfo;
                        // The sheet name comes from the XML node at the same index, so the XML
                        // sheet order must match the spread sheet order.
                        WinSettings.DicSheet.Add(sectionNodes[i].Attributes["SheetName"].Value, 2);
                        setValueImportExcel(fpSpreadForm.Sheets[i], fpSpreadImp.Sheets[i], WinSettings.ToKhaiInfo.SheetInfos[i]);
                        // The form sheet is shown only after its values have been loaded.
                        fpSpreadForm.Sheets[i].Visible = true;
                    }
                    else
                        fpSpreadForm.Sheets[i].Visible = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }

        }


        /// <summary>
        /// Copies table rows and static cell values from an imported sheet into sheetInfo. For
        /// MenuID "39", the identifier in D9 and the period in E5 of the import must match the
        /// current declaration first; otherwise a message is shown and nothing is imported.
        /// </summary>
        public static void setValueImportExcel(SheetView sViewForm, SheetView sViewImport, HTKKCMCSheetInfo sheetInfo)
        {
            try
            {
                #region TKhai 05-GTGT
                if (WinSettings.MenuID == "39")
                {
                    // Row index 8 with column D read as 1-based letters and lowered by one is cell
                    // D9 in sheet terms.
                    string mst = sViewImport.Cells[8, HTKKFile.ColumnLettersToIndex("D") - 1].Text.Trim();
                    if (HTKKFormater.isNullString(mst))
                    {
                        frmMessage frm = new frmMessage("0141", "3", "1", "Thông báo");
                        frm.ShowDialog();
                        return;
                    }
                    else
                    {
                        // Only a 14-character value has its dashes removed before comparison; any
                        // other length is compared as it was typed.
                        if (mst.Length == 14)
                            mst = mst.Replace("-", "");
                        if (mst != WinSettings.TTinChung.mst)
                        {
                            frmMessage frm = new frmMessage("0141", "3", "1", "Thông báo");
                            frm.ShowDialog();
                            return;
                        }
                    }

                    // The period is taken from cell E5 and must equal TTinChung.kyKKhai exactly,
                    // after trimming.
                    string ky = sViewImport.Cells[4, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                    if (HTKKFormater.isNullString(ky))
                    {
                        frmMessage frm = new frmMessage("0142", "3", "1", "Thông báo");
                        frm.ShowDialog();
                        return;

                    }
                    else
                    {
                        if (ky != WinSettings.TTinChung.kyKKhai)
                        {
                            frmMessage frm = new frmMessage("0142", "3", "1", "Thông báo");
                            frm.ShowDialog();
                            return;
                        }
                    }

                }
                #endregion

                List<HTKKCMCTableInfo> lstTable = sheetInfo.Tables;

                if (lstTable.Count > 0)
                {
                    // Tables are loaded in list order, and each TaiBangKe call shifts the tables
                    // below it, so later tables are read at their adjusted start rows.
                    for (int i = 0; i < lstTable.Count; i++)
                    {
                        TaiBangKe(sViewForm, sViewImport, sheetInfo, i);
                    }
                }
                // Static cells are read after all tables, so any shift that TaiBangKe makes
                // through IncrementStaticCell is already in effect.
                List<HTKKCMCCellInfo> lstSCell = sheetInfo.StaticCells;
                for (int i = 0; i < lstSCell.Count; i++)
                {
                    HTKKCMCCellBasicInfo cTmp = lstSCell[i].CellTemplate;
                    // Each cell has its own try, so one bad cell is logged and the rest are still
                    // read.
                    try
                    {
                        string value = GeneralFunctions.GetValueImport(sViewImport, lstSCell[i].Controltype, cTmp.RowIndex,
                            cTmp.ColIndex, lstSCell[i].DefaultValue);

                        // For menus "B2" and "O9", values overwrite the stored ones even when
                        // empty, except for control type "15", which is never overwritten.
                        if (WinSettings.MenuID == "B2" || WinSettings.MenuID == "O9")
                        {
                            // Control type "2" is a check state stored as "True" or "False".
                            // Example: "x" or "0" gives "True", while "", "X" or null gives
                            // "False". Any other text leaves the old Value in place.
                            if (lstSCell[i].Controltype == "2")
                            {
                                if (value == null)
                                {
                                    lstSCell[i].Value = "False";
                                }
                                else
                                {
                                    switch (value.ToString())
                                    {
                                        case "x":
                                            lstSCell[i].Value = "True"; break;
                                        case "0":
                                            lstSCell[i].Value = "True"; break;
                                        case "":
                                            lstSCell[i].Value = "False"; break;
                                        case "X":
                                            lstSCell[i].Value = "False"; break;

                                    }
                                }
                            }
                            else
                            {
                                if (lstSCell[i].Controltype != "15")
                                {
                                    lstSCell[i].Value = value;
                                }
                            }
                        }
                        else
                        {
                            // For other menus, an empty or null import value keeps the cell's
                            // existing Value, such as its default.
                            if (!String.IsNullOrEmpty(value))
                                lstSCell[i].Value = value;
                        }
                    }
                    catch (Exception ex)
                    {
                        HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Replaces one table's row values with the rows read from the import sheet, starting at
        /// the table's template start row. It then shifts static cells and the tables below it by
        /// the number of rows added beyond the one template row. Example: 5 imported rows move
        /// later tables and the static cells after the start row down by 4.
        /// </summary>
        public static void TaiBangKe(SheetView sViewForm, SheetView sViewImport, HTKKCMCSheetInfo sheetInfos, int iTable)
        {
            HTKKCMCTableInfo tableInfo = sheetInfos.Tables[iTable];
            // The old values are dropped before reading, so the table holds only imported rows
            // afterwards.
            tableInfo.RowsValues.Clear();
            List<HTKKCMCRowValue> rowValues = new List<HTKKCMCRowValue>();
            rowValues = GetDataFromExcelTmp(sViewImport, tableInfo.RowsInfo, tableInfo.Location.DataLocationTemplateRowStart);
            tableInfo.RowsValues.AddRange(rowValues);

            sheetInfos.IncrementStaticCell(tableInfo.Location.DataLocationTemplateRowStart, rowValues.Count - 1);
            foreach (HTKKCMCTableInfo tbInfo in sheetInfos.Tables)
            {
                // Only tables that start strictly below this one move; the table itself and the
                // tables above it keep their positions.
                if (tbInfo.Location.DataLocationTemplateRowStart > tableInfo.Location.DataLocationTemplateRowStart)
                    tbInfo.Increment(rowValues.Count - 1);
            }

        }

        /// <summary>
        /// Removes table rows in which every compared cell still equals its default value. Cells
        /// whose default is "NA" are left out of the comparison. The sheet rows and the stored
        /// values are removed together, and the table or sheet layout is reindexed after each
        /// removal.
        /// </summary>
        public static void DelNullRow(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                for (int iSheet = 0; iSheet < WinSettings.ToKhaiInfo.SheetInfos.Count - 1; iSheet++)
                {
                    for (Int32 iTable = 0; iTable < sInfo.Tables.Count; iTable++)
                    {
                        HTKKCMCRowInfo rInfo = sInfo.Tables[iTable].RowsInfo;
                        List<HTKKCMCRowValue> rValue = sInfo.Tables[iTable].RowsValues;
                        for (Int32 iRow = 0; iRow < rValue.Count; iRow++)
                        {
                            List<String> lsItem = rValue[iRow].RowValue;
                            bool bDel = true;

                            // sRow is the 0-based sheet row of value iRow. Example: a start of 12
                            // and iRow 2 give sheet row 13.
                            int sRow = sInfo.Tables[iTable].Location.DataLocationTemplateRowStart - 1 + iRow;
                            int iCell = 0;
                            // The walk stops at the first cell that differs, so a single
                            // non-default value keeps the row.
                            while (iCell < lsItem.Count)
                            {
                                string defaultVal = rInfo.Cells[iCell].DefaultValue;
                                if (defaultVal == "NA")
                                { iCell++; continue; }
                                string val = ConvertHelpers.ConvertToString(sView.Cells[sRow, rInfo.Cells[iCell].CellTemplate.ColIndex - 1].Value);
                                // For control type "16", both sides go through ConvertToDouble and
                                // back to text, so equal numbers written differently compare as
                                // equal.
                                if (rInfo.Cells[iCell].Controltype == "16")
                                {
                                    defaultVal = ConvertHelpers.ConvertToDouble(rInfo.Cells[iCell].DefaultValue).ToString();
                                    val = ConvertHelpers.ConvertToDouble(val).ToString();
                                }
                                if (!val.Equals(defaultVal))
                                {
                                    bDel = false;
                                    break;
                                }
                                iCell++;
                            }
                            if (bDel)
                            {
                                // The last remaining value of a table is never removed here, so
                                // each table keeps at least one row.
                                if (sInfo.Tables[iTable].RowsValues.Count > 1)
                                {

                                    sInfo.Tables[iTable].RowsValues.RemoveAt(iRow);
                                    RemoveDataRows(sView, sRow, 1, sInfo);
                                    fpSpReindexingTableTemplate(sView, sInfo.Tables[iTable]);
                                    // Removal shifts the next row into the current index, so iRow
                                    // is stepped back to check that row too.
                                    iRow--;
                                }
                                // For a table whose TableID is not "1", the first all-default row
                                // removes the whole table, whether or not that row was removed
                                // above. iTable is stepped back so that the table which moves into
                                // its index is checked next.
                                if (sInfo.Tables[iTable].TableID != "1")
                                {
                                    RemoveTable(sView, iTable, sInfo); fpSpReindexingSheetTemplate(sView, sInfo);
                                    iTable--;
                                    break;
                                }
                            }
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
        /// Replaces the rows of the sheet's first table with rowsValues. It inserts space for the
        /// new rows, removes the old data rows, binds each new value into the sheet cell by cell,
        /// stores the values, and then strips rows left at their defaults through DelNullRow.
        /// </summary>
        public static void InserRowTKDkNPT(SheetView sView, HTKKCMCSheetInfo sInfo, List<HTKKCMCRowValue> rowsValues)
        {

            try
            {
                HTKKCMCTableInfo tbInfo = sInfo.Tables[0];

                // The new rows are inserted just below the current data block before the old rows
                // are removed, so the table's start row is the place the new data ends up.
                InsertTableRows(sView, tbInfo.Location.DataLocationTemplateRowStart, -1,
                    tbInfo.RowsValues.Count
                        + tbInfo.Location.DataLocationTemplateRowStart - 1,
                    -1, rowsValues.Count, -1, sInfo);
                RemoveDataRows(sView, tbInfo.Location.DataLocationTemplateRowStart,
                    tbInfo.RowsValues.Count, sInfo);
                tbInfo.RowsValues.Clear();
                // RowsValues was just cleared, so the offset term in the target row is zero and
                // new row i is bound to the 1-based row start + i.
                for (int i = 0; i < rowsValues.Count; i++)
                {
                    for (int j = 0; j < tbInfo.RowsInfo.Cells.Count; j++)
                    {
                        // A failing cell is logged and skipped, so the remaining cells of the row
                        // are still bound.
                        try
                        {
                            fpSpBindDataCell(sView,
                                tbInfo.Location.DataLocationTemplateRowStart + i + tbInfo.RowsValues.Count,
                                tbInfo.RowsInfo.Cells[j].CellTemplate.ColIndex,
                                tbInfo.RowsInfo.Cells[j].Controltype,
                                rowsValues[i].RowValue[j]);
                        }
                        catch (Exception ex)
                        {
                            HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                        }
                    }
                }
                // With the list empty after Clear, the second branch runs and the new values
                // become the whole list in their given order.
                if (tbInfo.RowsValues.Count > 1)
                    tbInfo.RowsValues.InsertRange(tbInfo.RowsValues.Count - 1, rowsValues);
                else
                    tbInfo.RowsValues.InsertRange(tbInfo.RowsValues.Count, rowsValues);
                DelNullRow(sView, sInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Returns the report row of the static cell that is numCell places from the end of the
        /// list. Example: 30 static cells and numCell 5 read index 25. The result is -1 when the
        /// list is not longer than numCell or the cell has no CellReport. A numCell of zero indexes
        /// past the end, so it also ends in the catch and returns -1.
        /// </summary>
        public static int GetLastDataRow(int numCell, HTKKCMCSheetInfo sheetInfo)
        {
            int iRow = -1;
            try
            {
                List<HTKKCMCCellInfo> sCells = sheetInfo.StaticCells;
                HTKKCMCCellInfo sCell = null;
                HTKKCMCCellBasicInfo reportCellInfo = null;

                if (sCells.Count > numCell)
                    sCell = sCells[sCells.Count - numCell];
                if (sCell != null)
                    reportCellInfo = sCell.CellReport;
                if (reportCellInfo != null)
                    iRow = reportCellInfo.RowIndex;
                return iRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return -1;
            }
        }

        /// <summary>
        /// Returns two report row numbers: from the static cell 26 places from the end and from the
        /// one 12 places from the end. Example: 40 static cells read indexes 14 and 28. With ten or
        /// fewer static cells, both entries stay 0.
        /// </summary>
        public static int[] GetRowG1G2(HTKKCMCSheetInfo sheetInfo)
        {
            try
            {
                int[] arrayRow = new int[2];

                List<HTKKCMCCellInfo> sCells = sheetInfo.StaticCells;
                HTKKCMCCellInfo sCell = null;
                HTKKCMCCellBasicInfo reportCellInfo = null;

                if (sCells.Count > 10)
                    sCell = sCells[sCells.Count - 26];
                if (sCell != null)
                    reportCellInfo = sCell.CellReport;
                if (reportCellInfo != null)
                    arrayRow[0] = reportCellInfo.RowIndex;

                if (sCells.Count > 23)
                    sCell = sCells[sCells.Count - 12];
                if (sCell != null)
                    reportCellInfo = sCell.CellReport;
                if (reportCellInfo != null)
                    arrayRow[1] = reportCellInfo.RowIndex;

                return arrayRow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Takes 1-based coordinates, sets the cell's background to the given colour and removes
        /// any note, undoing the marks left by fpSpValidateDataCell.
        /// </summary>
        public static void ResetColorCellDefault(SheetView sView, Color color, int iRow, int iCol)
        {
            try
            {
                sView.Cells[iRow - 1, iCol - 1].BackColor = color;
                sView.Cells[iRow - 1, iCol - 1].ResetNote();
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Restores the default colours and clears the notes on the active sheet, then sets its tab
        /// back to white. A sheet named "KHBS" is left untouched.
        /// </summary>
        public static void ResetColorSheetDefault(FpSpread winFpSpread, HTKKCMCToKhaiInfo tKhaiInfo, int activeSheet)
        {
            try
            {
                if (winFpSpread.Sheets[activeSheet].SheetName == "KHBS") return;
                List<HTKKCMCTableInfo> lstTable = tKhaiInfo.SheetInfos[activeSheet].Tables;
                for (int i=0;i<tKhaiInfo.SheetInfos[activeSheet].StaticCells.Count;i++)
                {
                    // Each static cell is reset to its own Validate.ColorDefault at its template
                    // position.
                    ResetColorCellDefault(winFpSpread.Sheets[activeSheet], tKhaiInfo.SheetInfos[activeSheet].StaticCells[i].Validate.ColorDefault, tKhaiInfo.SheetInfos[activeSheet].StaticCells[i].CellTemplate.RowIndex, tKhaiInfo.SheetInfos[activeSheet].StaticCells[i].CellTemplate.ColIndex);
                }
                for (int i=0; i<lstTable.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = lstTable[i];
                    for(int j=0;j<tableInfo.Header.StaticCells.Count;j++)
                    {
                        // Header cells of each table are reset at their own template positions.
                        ResetColorCellDefault(winFpSpread.Sheets[activeSheet], tableInfo.Header.StaticCells[j].Validate.ColorDefault, tableInfo.Header.StaticCells[j].CellTemplate.RowIndex, tableInfo.Header.StaticCells[j].CellTemplate.ColIndex);
                    }
                    for (int j=0; j< tableInfo.RowsInfo.Cells.Count;j++)
                    {
                        // Data cells are reset only on the table's template start row; rows below
                        // it keep their current colour and notes.
                        ResetColorCellDefault(winFpSpread.Sheets[activeSheet], tableInfo.RowsInfo.Cells[j].Validate.ColorDefault, tableInfo.Location.DataLocationTemplateRowStart, tableInfo.RowsInfo.Cells[j].CellTemplate.ColIndex);
                    }
                }
                winFpSpread.TabStrip[activeSheet].BackColor = Color.White;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
            }
        }
        #endregion Method
    }
}
