/*
 * Moves data between the application's header objects, configuration XML, dictionaries of cell
 * values and FarPoint Spread sheets, and sets up how those sheets look and behave. Cell addresses
 * are written as column letters, an underscore and a 1-based row (for example "C_2"). The setters
 * all convert such addresses through WinSetValue. GetDataFromExcelFile reads rows back out of the
 * active sheet until it reaches a stop marker and reports where the next block starts. Almost
 * every method catches its own exceptions and passes them to HTKKFile.Log, so callers get no
 * exception, only partial results, an empty string or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;
using System.Drawing;

namespace HTKK
{
    public partial class WinSpreadProcess
    {
        /// <summary>
        /// Stores the form in the shared _form field before showing it, so other code can reach it
        /// while the modal dialog runs. After the dialog closes, Cancel shows a fixed message and
        /// Abort shows the message of form.Result.Error; any other result shows nothing.
        /// </summary>
        public static void StartForm(ProgressForm form)
        {
            _form = form;

            DialogResult result = form.ShowDialog();
            if (result == DialogResult.Cancel)
                MessageBox.Show("Operation has been cancelled");
            if (result == DialogResult.Abort)
                MessageBox.Show("Exception:" + Environment.NewLine + form.Result.Error.Message);
        }
        #region Main Methods

        /// <summary>
        /// Copies header properties into the sheet by following the mapping in xmlConfigHeader for
        /// the given data file. If an exception occurs, the remaining mappings are skipped, cells
        /// already written keep their values, and the exception is logged.
        /// </summary>
        public static void WinSetDataHeader(SheetView sView, HTKKHeaderInfo headerInfo, XmlDocument xmlConfigHeader, String dataFile)
        {
            try
            {
                // The dataFile value is placed inside the XPath predicate, so only Cells elements
                // whose DataFile attribute matches it exactly are selected.
                XmlNodeList nodelist = xmlConfigHeader.SelectNodes("/Sections/Section/Cells[@DataFile='" + dataFile + "']");
                if (nodelist != null && nodelist.Count > 0)
                {
                    // Only the first matching Cells element is used, even if the configuration has
                    // several. Each of its child nodes must carry both a PropertyInfo and a CellID
                    // attribute.
                    XmlNodeList childNode = nodelist[0].ChildNodes;
                    foreach (XmlNode node in childNode)
                    {
                        String propertyName = node.Attributes["PropertyInfo"].Value;
                        String propertyExcel = node.Attributes["CellID"].Value;
                        // The property named by PropertyInfo is read from headerInfo and turned
                        // into text before it is written to the CellID address.
                        String valueText = HTKKProperty.GetPropertyValue(headerInfo, propertyName).ToString();
                        WinSetValue(sView, propertyExcel, valueText);
                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Spreads a tax code across the header row, one character per cell. Nothing is written for
        /// a null or empty string.
        /// </summary>
        public static void WinSetDataMaSoThue(SheetView sView, string maSoThue)
        {
            try
            {
                if (!string.IsNullOrEmpty(maSoThue))
                {
                    char[] arr = maSoThue.ToCharArray();
                    String[] mapCell = { };
                    // A 10-character code fills C through L. Any other length uses the 13-cell
                    // map, which leaves M empty and continues with N, O and P, matching the layout
                    // that FillMstHeader builds.
                    if (arr.Length == 10)
                        mapCell = new String[] { "C_2", "D_2", "E_2", "F_2", "G_2", "H_2", "I_2", "J_2", "K_2", "L_2" };
                    else
                        mapCell = new String[] { "C_2", "D_2", "E_2", "F_2", "G_2", "H_2", "I_2", "J_2", "K_2", "L_2", "N_2", "O_2", "P_2" };
                    // The loop runs over the map and not over the string. For a code shorter than
                    // the map, the index past the last character throws, and the characters
                    // already placed stay in the sheet.
                    for (int i = 0; i < mapCell.Length; i++)
                    {
                        WinSetValue(sView, mapCell[i], arr[i].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Converts an address such as "C_2" into 0-based coordinates and writes the text there.
        /// The row part becomes 2 - 1 = 1. The column letters go through
        /// HTKKFile.ColumnLettersToIndex and are also reduced by one. An address without exactly
        /// one underscore is ignored. A row part that is not a number throws, and the exception is
        /// logged.
        /// </summary>
        public static void WinSetValue(SheetView sView, String cellIndex, String value)
        {
            try
            {
                String[] arrCoordinate = cellIndex.Split('_');
                if (arrCoordinate.Length == 2)
                {
                    int row = int.Parse(arrCoordinate[1]) - 1;
                    int column = HTKKFile.ColumnLettersToIndex(arrCoordinate[0]) - 1;
                    // Coordinates that come out negative, such as a row part of "0", are skipped
                    // without a write.
                    if (row >= 0 & column >= 0)
                    {
                        sView.Cells[row, column].Value = value;
                    }
                }

            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Works like WinSetValue, except that both parts of the address are numbers: "3_2" writes
        /// to row 1, column 2 (both 0-based).
        /// </summary>
        public static void WinSetValueByIndex(SheetView sView, String cellIndex, String value)
        {
            try
            {
                String[] arrCoordinate = cellIndex.Split('_');
                if (arrCoordinate.Length == 2)
                {
                    int row = int.Parse(arrCoordinate[1]) - 1;
                    int column = int.Parse(arrCoordinate[0]) - 1;
                    if (row >= 0 & column >= 0)
                    {
                        sView.Cells[row, column].Value = value;
                    }
                }

            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Writes the tax code straight into row index 1, starting at column index 2, without using
        /// address strings. The characters are stored as char values, not strings.
        /// </summary>
        public static void FillMstHeader(SheetView sView, String value)
        {
            try
            {
                char[] mstArr = value.ToCharArray();
                int mstLength = mstArr.Length;
                int row = 1;
                int col = 2;
                int subIndex = 0;

                // First clears the 14 cells at column indexes 2 to 15, so a shorter code leaves
                // nothing behind from an earlier, longer one. Codes of any length other than 10,
                // 12 or 13 are only cleared.
                for (int i = 0; i < 14; i++)
                {
                    sView.Cells[1, 2 + i].Value = "";
                }

                if (mstLength == 10)
                {
                    for (int i = 0; i < mstLength; i++)
                    {
                        sView.Cells[row, col].Value = mstArr[subIndex];
                        col++;
                        subIndex++;
                    }
                }

                // For 12- or 13-character codes, character index 10 skips one column. Characters 0
                // to 9 land in columns 2 to 11, character 10 in column 13, and the rest in columns
                // 14 and 15, so column 12 stays blank.
                if (mstLength == 13 || mstLength == 12)
                {
                    for (int i = 0; i < mstLength; i++)
                    {
                        if (i != 10)
                        {
                            sView.Cells[row, col].Value = mstArr[subIndex];
                            col++;
                            subIndex++;
                        }
                        else
                        {
                            // col advances by two here because the cell just written sits one
                            // column past the gap.
                            sView.Cells[row, col + 1].Value = mstArr[subIndex];
                            col += 2;
                            subIndex++;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Writes grouped cell values into a sheet. Each list holds DictInfo entries whose Key is a
        /// cell address and whose Value is the text to write. When DynamicData is not "0", every
        /// group after the first also inserts a new row at the row index given by its dictionary
        /// key.
        /// </summary>
        public static void WinSetValueToSpread(SheetView sView, HTKKSheetInfo sheetInfo, Dictionary<String, List<DictInfo>> dictData)
        {
            try
            {
                if (dictData != null && dictData.Count > 0)
                {

                    // Static layout: every group is written in place, and entries with null or
                    // empty text are skipped, so existing cell content stays.
                    if (sheetInfo.DynamicData == "0")
                    {
                        foreach (KeyValuePair<String, List<DictInfo>> data in dictData)
                        {
                            List<DictInfo> subData = data.Value;
                            if (subData.Count > 0)
                            {
                                foreach (DictInfo d in subData)
                                {
                                    if (!String.IsNullOrEmpty(d.Value))
                                    {
                                        WinSetValue(sView, d.Key, d.Value);
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        //Lap di lap lai khoi nay
                        int repeatCount = 0;

                        foreach (KeyValuePair<String, List<DictInfo>> data in dictData)
                        {
                            // The first group fills the template rows already in the sheet and
                            // skips empty values, the same way as the static case.
                            if (repeatCount == 0)
                            {
                                List<DictInfo> subData = data.Value;
                                if (subData.Count > 0)
                                {
                                    foreach (DictInfo d in subData)
                                    {
                                        if (!String.IsNullOrEmpty(d.Value))
                                        {
                                            WinSetValue(sView, d.Key, d.Value);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Later groups insert one row at the index parsed from the key.
                                // The row above is then copied into it: one row and 100 columns,
                                // starting at column index 1. A key that is not an integer throws,
                                // and the remaining groups are skipped.
                                sView.AddRows(int.Parse(data.Key), 1);
                                sView.CopyRange(int.Parse(data.Key) - 1, 1, int.Parse(data.Key), 1, 1, 100, false);
                                List<DictInfo> subData = data.Value;
                                if (subData.Count > 0)
                                {
                                    foreach (DictInfo d in subData)
                                    {
                                        // Here empty values are written as well, so every
                                        // configured cell in the inserted row is overwritten.
                                        WinSetValue(sView, d.Key, d.Value);
                                    }
                                }
                            }
                            repeatCount++;
                        }

                    }
                }
                // Shrinks the grid to one row and one column past the last non-empty cell. This
                // step also runs when dictData is null or empty.
                sView.Rows.Count = sView.NonEmptyRowCount + 1;
                sView.Columns.Count = sView.NonEmptyColumnCount + 1;
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Does the same as the string-keyed overload, but the keys are 1-based row numbers kept in
        /// ascending order. Unlike that overload, it inserts and copies from column 0 and leaves
        /// the row and column counts unchanged.
        /// </summary>
        public static void WinSetValueToSpread(SheetView sView, HTKKSheetInfo sheetInfo, SortedDictionary<int, List<DictInfo>> dictData)
        {
            try
            {
                if (dictData != null && dictData.Count > 0)
                {

                    if (sheetInfo.DynamicData == "0")
                    {
                        foreach (KeyValuePair<int, List<DictInfo>> data in dictData)
                        {
                            List<DictInfo> subData = data.Value;
                            if (subData.Count > 0)
                            {
                                foreach (DictInfo d in subData)
                                {
                                    if (!String.IsNullOrEmpty(d.Value))
                                    {
                                        WinSetValue(sView, d.Key, d.Value);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //Lap di lap lai khoi nay
                        int repeatCount = 0;

                        foreach (KeyValuePair<int, List<DictInfo>> data in dictData)
                        {
                            if (repeatCount == 0)
                            {
                                List<DictInfo> subData = data.Value;
                                if (subData.Count > 0)
                                {
                                    foreach (DictInfo d in subData)
                                    {
                                        if (!String.IsNullOrEmpty(d.Value))
                                        {
                                            WinSetValue(sView, d.Key, d.Value);
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // Key k inserts at 0-based row k - 1 and copies row k - 2 into it.
                                // For example, key 15 inserts at row 14 and copies row 13,
                                // starting at column 0.
                                sView.AddRows(data.Key - 1, 1);
                                sView.CopyRange(data.Key - 2, 0, data.Key - 1, 0, 1, 100, false);
                                List<DictInfo> subData = data.Value;
                                if (subData.Count > 0)
                                {
                                    foreach (DictInfo d in subData)
                                    {
                                        WinSetValue(sView, d.Key, d.Value);
                                    }
                                }
                            }
                            repeatCount++;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Returns the displayed text at a letter-and-row address such as "C_2". A malformed
        /// address or a coordinate outside the sheet is logged and returns an empty string instead
        /// of throwing.
        /// </summary>
        public static String WinGetText(SheetView sView, String cellIndex)
        {
            try
            {
                String[] arrCoordinate = cellIndex.Split('_');
                return sView.GetText(int.Parse(arrCoordinate[1]) - 1, HTKKFile.ColumnLettersToIndex(arrCoordinate[0]) - 1);
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                return string.Empty;
            }

        }

        /// <summary>
        /// Sets up the control for display only. Opening a sub-editor is cancelled through the
        /// event handler, and moving rows, columns and sheets, drag and drop, tab editing, split
        /// boxes and user formulas are turned off.
        /// </summary>
        public static void WinSetupSpread(FpSpread winFpSpread)
        {
            try
            {
                //Super important, disable all the kind of editing process
                // Turn off interface renderer, focus renderer ...
                winFpSpread.SubEditorOpening += (sender, args) => { args.Cancel = true; };
                // Overflow is allowed so long text can spill into neighbouring empty cells instead
                // of being cut off.
                winFpSpread.AllowCellOverflow = true;
                winFpSpread.AllowEditOverflow = true;
                winFpSpread.AllowColumnMove = false;
                winFpSpread.AllowRowMove = false;
                winFpSpread.AllowDragDrop = false;
                winFpSpread.AllowSheetMove = false;
                winFpSpread.EditModePermanent = true;
                winFpSpread.EditModeReplace = true;
                winFpSpread.TextTipPolicy = TextTipPolicy.Floating;
                winFpSpread.BorderStyle = BorderStyle.None;
                winFpSpread.RowSplitBoxPolicy = SplitBoxPolicy.Never;
                winFpSpread.ColumnSplitBoxPolicy = SplitBoxPolicy.Never;
                winFpSpread.TabStrip.Editable = false;
                winFpSpread.TabStripInsertTab = false;
                winFpSpread.SetCursor(CursorType.ColumnResize, System.Windows.Forms.Cursors.Default);
                // Mouse processing is skipped, and visual styles and the interface and focus
                // renderers are cleared, so the sheet keeps the plain appearance set by the sheet
                // setup methods.
                winFpSpread.SkipMouseProcessing = true;

                winFpSpread.VerticalScrollBarSmallChange = 1;
                winFpSpread.HorizontalScrollBarSmallChange = 1;
                winFpSpread.VisualStyles = FarPoint.Win.VisualStyles.Off;
                winFpSpread.InterfaceRenderer = null;
                winFpSpread.FocusRenderer = null;
                winFpSpread.TabStripPolicy = TabStripPolicy.Never;
                winFpSpread.AllowUserFormulas = false;
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Adds default rows to each table model, based on how many template rows the sheet marks
        /// with "aa". After that, the table's template layout is re-indexed.
        /// </summary>
        public static void GetDataToTable(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    int iDong_aaaa = 0;
                    // A do-while loop, so each table gets at least one default row. It then keeps
                    // adding rows while the STT column of the next row below
                    // DataLocationTemplateRowStart reads "aa". For example, if rows start+1 and
                    // start+2 say "aa" and start+3 does not, three rows are added.
                    do
                    {
                        iDong_aaaa++;
                        sInfo.Tables[i].addNewDefaultRow(0);
                    }
                    while (sView.Cells[sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDong_aaaa, sInfo.Tables[i].iColumnSTT].Text == "aa");

                    fpSpReindexingTableTemplate(sView, sInfo.Tables[i]);
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Prepares a data sheet for read-only viewing. It uses flat grid lines with an empty
        /// colour, hides the row and column headers, protects the sheet and locks the used columns.
        /// </summary>
        public static void WinSetupSpreadSheet(SheetView sView)
        {
            try
            {
                GridLine verticalGridLine = new GridLine(GridLineType.Flat, Color.Empty);
                GridLine horizontalGridLine = new GridLine(GridLineType.Flat, Color.Empty);
                sView.HorizontalGridLine = verticalGridLine;
                sView.VerticalGridLine = horizontalGridLine;
                sView.RowHeader.Visible = false;
                sView.ColumnHeader.Visible = false;
                // Protect only blocks editing in cells that are Locked, which is why the loop
                // below locks every column up to NonEmptyColumnCount. Columns past the last used
                // one stay unlocked.
                sView.Protect = true;

                Column col;
                for (int i = 0; i < sView.NonEmptyColumnCount; i++)
                {
                    col = sView.Columns[i];
                    col.Locked = true;
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Applies the same setup as WinSetupSpreadSheet. It then replaces each complex border in
        /// the used range with a simple one-pixel line border, which keeps the imported report's
        /// ruling visible in a uniform style.
        /// </summary>
        public static void WinSetupSpreadReportSheet(SheetView sView)
        {
            try
            {
                GridLine verticalGridLine = new GridLine(GridLineType.Flat, Color.Empty);
                GridLine horizontalGridLine = new GridLine(GridLineType.Flat, Color.Empty);
                sView.HorizontalGridLine = verticalGridLine;
                sView.VerticalGridLine = horizontalGridLine;
                sView.RowHeader.Visible = false;
                sView.ColumnHeader.Visible = false;
                sView.Protect = true;

                Column col;
                for (int i = 0; i < sView.NonEmptyColumnCount; i++)
                {
                    col = sView.Columns[i];
                    col.Locked = true;
                }

                int rowCount = sView.NonEmptyRowCount;
                int colCount = sView.NonEmptyColumnCount;
                // The composite style is read from the style model, so a border inherited from a
                // row, column or sheet style is found even if the cell itself has none.
                FarPoint.Win.Spread.Model.DefaultSheetStyleModel styleModel = (FarPoint.Win.Spread.Model.DefaultSheetStyleModel)sView.Models.Style;
                FarPoint.Win.ComplexBorder cb;
                StyleInfo si = null;

                for (int i = 0; i < rowCount; i++)
                {
                    for (int j = 0; j < colCount; j++)
                    {
                        si = styleModel.GetCompositeInfo(i, j, -1, null);
                        // Only ComplexBorder instances are converted. Cells with other border
                        // types, or with all four sides at width 0, keep their current border.
                        if (si.Border is FarPoint.Win.ComplexBorder)
                        {
                            cb = (FarPoint.Win.ComplexBorder)(si.Border);
                            if (cb != null)
                            {
                                if (cb.Bottom.Width > 0 || cb.Left.Width > 0 || cb.Top.Width > 0 || cb.Right.Width > 0)
                                {
                                    bool leftBorder = false;
                                    bool rightBorder = false;
                                    bool topBorder = false;
                                    bool bottomBorder = false;

                                    if (cb.Bottom.Width > 0) bottomBorder = true;
                                    if (cb.Left.Width > 0) leftBorder = true;
                                    if (cb.Top.Width > 0) topBorder = true;
                                    if (cb.Right.Width > 0) rightBorder = true;

                                    // Each side that had a positive width is drawn, all with width
                                    // 1. The colour always comes from the bottom side, even when
                                    // the bottom edge itself is not drawn.
                                    sView.Cells[i, j].Border = new FarPoint.Win.LineBorder(cb.Bottom.Color, 1, leftBorder, topBorder, rightBorder, bottomBorder);
                                }
                            }

                        }

                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Removes the 1-based row rowIndex and lowers the row counter kept for the active sheet by
        /// one.
        /// </summary>
        public static void WinRemoveRow(SheetView sView, Dictionary<int, int> listCount, int rowIndex, int rowConfig, int activeSheetIndex)
        {
            try
            {
                sView.Rows.Remove(rowIndex - 1, 1);
                // The row is removed before the counter changes. If listCount has no entry for
                // activeSheetIndex, the row is already gone when the KeyNotFoundException is
                // logged.
                listCount[activeSheetIndex] -= 1;
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Gives the cell at a letter-and-row address a white background.
        /// </summary>
        public static void WinSetBackColor(SheetView sView, String cellIndex)
        {
            try
            {
                String[] arrCoordinate = cellIndex.Split('_');
                StyleInfo style = new StyleInfo();
                style.BackColor = Color.White;
                // The parsed row number and column index are passed without the minus-one step
                // that WinSetValue applies.
                sView.SetStyleInfo(int.Parse(arrCoordinate[1]), HTKKFile.ColumnLettersToIndex(arrCoordinate[0]), style);
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Inserts rowCount rows at frRow and fills them with copies of the template row at frRow -
        /// 1. Each copy doubles the block that is already filled, so only about log2(rowCount) copy
        /// calls are needed. A count of zero does nothing.
        /// </summary>
        public static void InsertDataRows(SheetView sView, int frRow, int frCol, int toRow, int toCol, int rowCount, int colCount)
        {
            if (rowCount == 0)
                return;

            sView.Rows.Add(frRow, rowCount);
            double numkq = Math.Log(rowCount, 2);
            int num = (int)Math.Floor(numkq);
            for (int i = 0; i < num; i++)
            {
                // Pass i copies 2^i rows, starting at frRow - 1, to toRow + 2^i - 1. Trace with
                // rowCount 5 and toRow equal to frRow: num is floor(log2 5) = 2. Pass 0 fills
                // frRow, and pass 1 fills frRow+1 and frRow+2. The copied width is colCount + 2
                // columns.
                sView.CopyRange(frRow - 1, frCol, (int)(toRow + Math.Pow(2, i) - 1), toCol, (int)Math.Pow(2, i), colCount + 2, false);
                String x = ((int)(toRow + Math.Pow(2, i) - 1)).ToString();
                String pow = ((int)Math.Pow(2, i)).ToString();
            }
            // The final copy fills the remaining rowCount - 2^num + 1 rows. For rowCount 5 that is
            // 2 rows, at frRow+3 and frRow+4. For rowCount 1, num is 0, so the loop is skipped and
            // this single copy fills the one row.
            sView.CopyRange(frRow - 1, frCol, (int)(toRow + Math.Pow(2, num) - 1), toCol, rowCount - (int)Math.Pow(2, num) + 1, colCount + 2, false);

        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Reads data rows from the active sheet, starting at the 1-based row
        /// DataLocationTaiBangKeRowStart. For each row it builds one list of cell texts, following
        /// the column layout in rowInfo. Reading stops at the first row whose STT column matches
        /// flagStop, and that row is not included. On a format error, or any other exception, it
        /// logs and returns null.
        /// </summary>
        public static List<HTKKCMCRowValue> GetDataFromExcelFile(FpSpread winFpSpread, HTKKCMCRowInfo rowInfo, int DataLocationTaiBangKeRowStart, String flagStop, out int rowStartNext, out String status)
        {
            // The out values are set before any work, so callers always receive them. rowStartNext
            // keeps the start row unless a stop row moves it.
            rowStartNext = DataLocationTaiBangKeRowStart;
            status = "";
            // The STT column is B by default and A for menu Q5. It is used 0-based as iColumn_bb -
            // 1 in the loop.
            int iColumn_bb = HTKKFile.ColumnLettersToIndex("B");
            if (WinSettings.MenuID == "Q5")
                iColumn_bb = HTKKFile.ColumnLettersToIndex("A");
            try
            {
                List<HTKKCMCRowValue> listRowValue = new List<HTKKCMCRowValue>();
                Int32 rowstart = DataLocationTaiBangKeRowStart;

                // Rows are read from the start row down to the last non-empty row of the active
                // sheet.
                for (Int32 i = (rowstart - 1); (i <= (winFpSpread.ActiveSheet.NonEmptyRowCount - 1)); i++)
                {
                    Int32 icj = 0;
                    if (i == 5)
                        icj = i;
                    String stt = winFpSpread.ActiveSheet.Cells[i, (iColumn_bb - 1)].Text;
                    // String.Contains returns true for an empty string, so for menus other than Q5
                    // a row with a blank STT cell also stops reading. Q5 requires a non-empty
                    // match.
                    if ((flagStop.Contains(stt) && WinSettings.MenuID != "Q5" || flagStop.Contains(stt) && !String.IsNullOrEmpty(stt) && WinSettings.MenuID == "Q5"))
                    {
                        if (WinSettings.MenuID == "P6" || WinSettings.MenuID == "P2")
                        {
                            rowStartNext = (i + 2);
                        }
                        if (WinSettings.MenuID == "X7")
                        {
                            rowStartNext = (i + 2);
                        }

                        // Works out where the next block begins, looking forward from the stop
                        // row. The outer loop ends afterwards, whether or not a position was
                        // found.
                        for (Int32 j = (i + 1); (j <= (winFpSpread.ActiveSheet.NonEmptyRowCount - 1)); j++)
                        {

                            // For menu 03, rowStartNext becomes the 0-based index of the first
                            // following row whose STT code is one of aa to hh. Other non-empty
                            // codes are passed over.
                            if (WinSettings.MenuID == "03")
                            {
                                if (!HTKKFormater.isNullString(winFpSpread.ActiveSheet.Cells[j, (iColumn_bb - 1)].Text.Trim()))
                                {
                                    bool cont = false;
                                    switch (winFpSpread.ActiveSheet.Cells[j, (iColumn_bb - 1)].Text.Trim())
                                    {
                                        case "aa":
                                            rowStartNext = j;
                                            cont = true;
                                            break;
                                        case "bb":
                                            rowStartNext = j;
                                            cont = true;
                                            break;
                                        case "cc":
                                            rowStartNext = j;
                                            cont = true;
                                            break;
                                        case "dd":
                                            rowStartNext = j;
                                            cont = true;
                                            break;
                                        case "ee":
                                            rowStartNext = j;
                                            cont = true;
                                            break;
                                        case "ff":
                                            rowStartNext = j;
                                            cont = true;
                                            break;
                                        case "gg":
                                            rowStartNext = j;
                                            cont = true;
                                            break;
                                        case "hh":
                                            rowStartNext = j;
                                            cont = true;
                                            break;
                                    }
                                    if (cont)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // The check looks at row j - 1, so the first pass tests the stop
                                // row itself. If its STT text is non-empty, the match happens at
                                // once. A blank stop row makes the scan continue to the next
                                // non-empty STT cell found in flagStop.
                                if (!(HTKKFormater.isNullString(winFpSpread.ActiveSheet.Cells[(j - 1), (iColumn_bb - 1)].Text.Trim())) && flagStop.IndexOf(winFpSpread.ActiveSheet.Cells[(j - 1), (iColumn_bb - 1)].Text.Trim()) > -1)
                                {
                                    // The base is two rows past the matched 0-based row j - 1 it
                                    // trails, followed by a fixed offset for each menu. For
                                    // example, with menu 68 and a stop row at index 20, j is 21
                                    // and the result is 23 - 1 = 22.
                                    rowStartNext = (j + 2);
                                    if (WinSettings.MenuID == "68")
                                        rowStartNext += -1;
                                    if (WinSettings.MenuID == "95")
                                        rowStartNext += 2;
                                    if (WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8")
                                        rowStartNext += 3;
                                    if (WinSettings.MenuID == "79")
                                        rowStartNext += 2;
                                    if (WinSettings.MenuID == "T8" || WinSettings.MenuID == "R5")
                                        rowStartNext += 3;
                                    if (WinSettings.MenuID == "L4" || WinSettings.MenuID == "N7" || WinSettings.MenuID == "L8")
                                        rowStartNext += -1;
                                    if (WinSettings.MenuID == "D1" || WinSettings.MenuID.Equals("Z5"))
                                        rowStartNext += 3;
                                    if (WinSettings.MenuID == "P6")
                                        rowStartNext += -1;
                                    if (WinSettings.MenuID == "P2")
                                        rowStartNext += -1;
                                    if (WinSettings.MenuID == "Q5")
                                        rowStartNext += 1;
                                    break;
                                }
                            }
                        }
                        break;
                    }

                    HTKKCMCRowValue rValue = new HTKKCMCRowValue();
                    for (Int32 j = 0; (j <= (rowInfo.Cells.Count - 1)); j++)
                    {

                        // Configured cells without a CellBangKe add no entry at all, so RowValue
                        // can hold fewer values than rowInfo.Cells. Cells with a CellBangKe always
                        // add exactly one value.
                        if ((rowInfo.Cells[j].CellBangKe != null))
                        {
                            if (WinSettings.MenuID == "95")
                            {
                                // For menu 95, when the block starts below row 40, the cell
                                // positions listed in the string are filled with empty values
                                // instead of being read from the sheet.
                                if (DataLocationTaiBangKeRowStart > 40)
                                {
                                    string strCheck = "#02TH;3;5;6;7;10;11;12;13;14;15;16;17;18;19";
                                    if (strCheck.Split(';').Contains(j.ToString()))
                                    {
                                        rValue.RowValue.Add("");
                                        continue;
                                    }
                                }
                            }
                            // A ColIndex below 1 means the cell has no source column, so an empty
                            // value is added in its place.
                            if (!((rowInfo.Cells[j].CellBangKe.ColIndex < 1)))
                            {
                                Type type = winFpSpread.ActiveSheet.Cells[i, (rowInfo.Cells[j].CellBangKe.ColIndex - 1)].GetType();
                                // Control type 14 is a date. Text that contains a slash is kept as
                                // typed. Otherwise a positive numeric value is read as an OLE
                                // Automation date serial and formatted as dd/MM/yyyy. Blank or
                                // non-positive cells give an empty string.
                                if ((rowInfo.Cells[j].Controltype == "14"))
                                {
                                    String dtValue = "";
                                    if (!(String.IsNullOrEmpty(winFpSpread.ActiveSheet.Cells[i, (rowInfo.Cells[j].CellBangKe.ColIndex - 1)].Text.Trim())))
                                    {
                                        if (winFpSpread.ActiveSheet.Cells[i, (rowInfo.Cells[j].CellBangKe.ColIndex - 1)].Text.IndexOf("/") > -1)
                                            dtValue = winFpSpread.ActiveSheet.Cells[i, (rowInfo.Cells[j].CellBangKe.ColIndex - 1)].Text.Trim();
                                        else
                                        {
                                            if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[i, (rowInfo.Cells[j].CellBangKe.ColIndex - 1)].Value) > 0)
                                            {
                                                dtValue = DateTime.FromOADate(Convert.ToDouble(winFpSpread.ActiveSheet.Cells[i, (rowInfo.Cells[j].CellBangKe.ColIndex - 1)].Value, System.Globalization.CultureInfo.InvariantCulture)).ToString("dd/MM/yyyy");
                                            }
                                        }
                                    }
                                    rValue.RowValue.Add(dtValue);
                                }
                                else
                                {
                                    String data = (winFpSpread.ActiveSheet.Cells[i, (rowInfo.Cells[j].CellBangKe.ColIndex - 1)].Text.Trim());
                                    if ((rowInfo.Cells[j].Controltype == "16"))
                                    {
                                        // Control type 16: an "E" in the shown text means the
                                        // value is displayed in exponent form, so the raw Value is
                                        // used instead of the text.
                                        if (data.IndexOf("E") > -1)
                                        {
                                            String dataOrigin = ((winFpSpread.ActiveSheet.Cells[i, (rowInfo.Cells[j].CellBangKe.ColIndex - 1)].Value).ToString());
                                            // A trailing ".0" followed only by zeros is removed.
                                            // "12345.000" becomes "12345", while "1.05" stays as
                                            // it is, because "05" does not trim to empty.
                                            if (dataOrigin.LastIndexOf(".0") > -1 && dataOrigin.Substring(dataOrigin.LastIndexOf(".0") + 1).TrimEnd('0') == "")
                                            {
                                                dataOrigin = dataOrigin.Substring(0, dataOrigin.LastIndexOf(".0"));
                                            }
                                            rValue.RowValue.Add(dataOrigin);

                                            // If the value contains a dot or comma and the cell's
                                            // DefaultValue contains neither, status is set to the
                                            // column letters plus the 1-based row, such as "D12".
                                            // The exception thrown here is caught below, so the
                                            // caller gets null together with that status.
                                            if ((dataOrigin.ToString().IndexOf(".") > -1 || dataOrigin.ToString().IndexOf(",") > -1) && rowInfo.Cells[j].DefaultValue.IndexOf(".") == -1 && rowInfo.Cells[j].DefaultValue.IndexOf(",") == -1)
                                            {
                                                String columnName = HTKKFile.ColumnIndexToLetters(rowInfo.Cells[j].CellBangKe.ColIndex);
                                                status = columnName + (i + 1).ToString();
                                                throw new Exception("Valid format");
                                            }
                                        }
                                        else
                                        {
                                            rValue.RowValue.Add(data);
                                            if ((data.ToString().IndexOf(".") > -1 || data.ToString().IndexOf(",") > -1) && rowInfo.Cells[j].DefaultValue.IndexOf(".") == -1 && rowInfo.Cells[j].DefaultValue.IndexOf(",") == -1)
                                            {
                                                String columnName = HTKKFile.ColumnIndexToLetters(rowInfo.Cells[j].CellBangKe.ColIndex);
                                                status = columnName + (i + 1).ToString();
                                                throw new Exception("Valid format");
                                            }
                                        }
                                    }
                                    else
                                        rValue.RowValue.Add(data);

                                }
                            }
                            else
                            {
                                // An empty value is added, so later values keep their positions
                                // relative to rowInfo.Cells.
                                rValue.RowValue.Add("");
                            }
                        }

                    }
                    // Every row read before the stop row is added, even if all of its values are
                    // empty.
                    listRowValue.Add(rValue);
                }
                return listRowValue;
            }
            catch (Exception e)
            {
                // Any exception, including the format check above, ends up here. The method logs
                // it and returns null instead of the rows read so far.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                return null;
            }
        }
        #endregion
    }
}
