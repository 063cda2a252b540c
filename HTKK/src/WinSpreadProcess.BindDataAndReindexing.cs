/*
 * Copies sheet data held in HTKKCMCSheetInfo into FarPoint Spread sheet views and numbers the rows
 * of their tables. fpSpBindDataTemplate renames the sheet, writes static cells, then each table's
 * header cells, rows and footer cells, passing large tables of listed sheets to BindDataLarge. The
 * BindDataLarge methods write rows in blocks of 10000 through SetArray. The Export pair rewrites
 * only columns of control types 2, 14, 19, 94 and 96, either as plain text or with checkbox and
 * mask cell types. The reindexing methods rewrite the STT column afterwards. Stored row and column
 * numbers are 1-based and are reduced by one wherever SheetView is indexed directly.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Security.Cryptography;
using Ionic.Zip;

namespace HTKK
{
    public partial class WinSpreadProcess
    {
        #region "FUNCTION"

        /// <summary>
        /// Method: Bind data to sheetview
        /// </summary>
        /// <param name="sView">Source sheetview object</param>
        /// <param name="sInfo">Data to bind from</param>
        public static void fpSpBindDataTemplate(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Any exception is logged under this method's name and then rethrown, so the caller
            // still sees the failure.
            try
            {
                // The sheet's current name is kept in OldSheetName before the sheet view takes the
                // name carried by the data.
                sInfo.OldSheetName = sView.SheetName;
                sView.SheetName = sInfo.SheetName;

                //================================================================================
                if (sInfo.TaiDuLieuRatLon != "1")
                    WinDoWorkEvent.ProcessSelectedCell(sInfo);
                //================================================================================

                //Static data
                if (sInfo.TaiDuLieuRatLon != "1")
                {
                    // When TaiDuLieuRatLon is "1", only the rename above happens;
                    // ProcessSelectedCell, static cells and all tables are skipped. Each static
                    // cell is handed to fpSpBindDataCell with the 1-based template row and column
                    // exactly as stored, together with its control type and value.
                    for (int iCell = 0; iCell < sInfo.StaticCells.Count; iCell++)
                    {
                        fpSpBindDataCell(sView, sInfo.StaticCells[iCell].CellTemplate.RowIndex,
                                        sInfo.StaticCells[iCell].CellTemplate.ColIndex, sInfo.StaticCells[iCell].Controltype, sInfo.StaticCells[iCell].Value);
                    }
                }
                
                //================================================================================

                //Table data
                if (sInfo.TaiDuLieuLon != "1" && sInfo.TaiDuLieuRatLon != "1")
                {
                    // Tables are bound only when neither TaiDuLieuLon nor TaiDuLieuRatLon is "1".
                    // For each table the order is fixed: header static cells, then data rows, then
                    // footer static cells.
                    for (int iTable = 0; iTable < sInfo.Tables.Count; iTable++)
                    {
                        for (int iCell = 0; iCell < sInfo.Tables[iTable].Header.StaticCells.Count; iCell++)
                        {
                            fpSpBindDataCell(sView, sInfo.Tables[iTable].Header.StaticCells[iCell].CellTemplate.RowIndex,
                                            sInfo.Tables[iTable].Header.StaticCells[iCell].CellTemplate.ColIndex,
                                            sInfo.Tables[iTable].Header.StaticCells[iCell].Controltype,
                                            sInfo.Tables[iTable].Header.StaticCells[iCell].Value);
                        }

                        // Progress marker written to the run log under the TaiDK key before the
                        // table's rows are bound.
                        HTKKFile.LogRun("TaiDK", "Step 1");

                        // The list holds keys formed by the sheet name followed by
                        // WinSettings.ToKhaiInfo.MenuID. A table on a listed sheet with more than
                        // 500 rows goes to BindDataLarge. Every other table, including a listed
                        // one with 500 rows or fewer, is bound row by row below.
                        string sExlueSheets = "05-1BK-QTT-TNCN33;05-2BK-QTT-TNCN33;05-3BK-QTT-TNCN33;05-DS-TNCN39;BC26/AC68;02TH95;01-1/BK-XSBHĐC31";
                        if (sExlueSheets
                          .Split(';')
                          .Contains(sInfo.SheetName + WinSettings.ToKhaiInfo.MenuID) && sInfo.Tables[iTable].RowsValues.Count > 500)
                        {
                            // Passing null for rowValues makes BindDataLarge write the table's own
                            // RowsValues from its first data row. It numbers the rows 1, 2, 3 and
                            // so on itself, so the per-row numbering branch below is not used for
                            // these tables.
                            BindDataLarge(sView, sInfo, iTable, null);                            
                        }
                        else
                        {                            
                            for (int iRow = 0; iRow < sInfo.Tables[iTable].RowsValues.Count; iRow++)
                            {
                                // Rows are written only when DataLocationTemplateRowStart is
                                // positive. That value is the 1-based sheet row of the first data
                                // row, so data row iRow sits at 0-based row
                                // DataLocationTemplateRowStart + iRow - 1. Example: start 12 and
                                // iRow 0 address SheetView row 11, which is shown only when
                                // RowDisplay is "1".
                                if (sInfo.Tables[iTable].Location.DataLocationTemplateRowStart > 0)
                                {
                                    //Kiểm tra dòng có hiển thị hay không
                                    if (sInfo.Tables[iTable].RowsValues[iRow].RowDisplay == "1")
                                        sView.Rows[sInfo.Tables[iTable].Location.DataLocationTemplateRowStart + iRow - 1].Visible = true;
                                    else
                                        sView.Rows[sInfo.Tables[iTable].Location.DataLocationTemplateRowStart + iRow - 1].Visible = false;

                                    // Values are matched by position: the iCell-th entry of
                                    // RowValue goes to the column of the iCell-th cell in
                                    // RowsInfo. Each row's value list therefore needs at least as
                                    // many entries as RowsInfo.Cells. The row passed here is the
                                    // 1-based DataLocationTemplateRowStart + iRow, not the 0-based
                                    // row used for visibility and STT.
                                    for (int iCell = 0; iCell < sInfo.Tables[iTable].RowsInfo.Cells.Count; iCell++)
                                    {
                                        fpSpBindDataCell(sView, sInfo.Tables[iTable].Location.DataLocationTemplateRowStart + iRow,
                                                        sInfo.Tables[iTable].RowsInfo.Cells[iCell].CellTemplate.ColIndex, sInfo.Tables[iTable].RowsInfo.Cells[iCell].Controltype,
                                                        sInfo.Tables[iTable].RowsValues[iRow].RowValue[iCell]);
                                    }

                                    // For menu 01 or I5 on sheet PL 01-2/TĐ-GTGT, a row whose STT
                                    // cell already shows text keeps that text. The continue skips
                                    // the numbering below for that row only.
                                    if((WinSettings.MenuID == "01" || WinSettings.MenuID == "I5")
                                        && sInfo.SheetName == "PL 01-2/TĐ-GTGT" && !HTKKFormater.isNullString(sView.Cells[sInfo.Tables[iTable].Location.DataLocationTemplateRowStart + iRow - 1, sInfo.Tables[iTable].iColumnSTT - 1].Text))
                                        continue;

                                    //Đánh số STT                        
                                    if(WinSettings.MenuID != "30")
                                    if ( sInfo.Tables[iTable].CellTableSTT != null)
                                    {
                                        // The else below belongs to the inner CellTableSTT check,
                                        // so menu 30 writes no number at all. A table STT value of
                                        // "abc" gives letters. Any other value gives the value, a
                                        // dot and the 1-based row; for example, value "2" on iRow
                                        // 4 gives "2.5". With no table STT cell, rows get the
                                        // plain row number.
                                        if (sInfo.Tables[iTable].CellTableSTT.Value == "abc")
                                        {
                                            // The letter list splits on '~' into 23 entries with
                                            // indexes 0 to 22. Rows from iRow 22 onward all reuse
                                            // the entry at index 22.
                                            string alphabet = "a~b~c~d~đ~e~g~h~i~k~l~m~n~o~p~q~r~s~t~u~v~x~y";
                                            string[] alphabetChar = alphabet.Split('~').ToArray();
                                            // The formula is cleared first so that the cell holds
                                            // the letter written next rather than a template
                                            // formula.
                                            sView.Cells[sInfo.Tables[iTable].Location.DataLocationTemplateRowStart + iRow - 1, sInfo.Tables[iTable].iColumnSTT - 1].ResetFormula();
                                            sView.Cells[sInfo.Tables[iTable].Location.DataLocationTemplateRowStart + iRow - 1, sInfo.Tables[iTable].iColumnSTT - 1].Text = alphabetChar[iRow >= 22 ? 22 : iRow];
                                        }
                                        else
                                        {
                                            // This branch writes the prefixed number as text
                                            // without clearing any formula in the cell.
                                            sView.Cells[sInfo.Tables[iTable].Location.DataLocationTemplateRowStart + iRow - 1, sInfo.Tables[iTable].iColumnSTT - 1].Text = sInfo.Tables[iTable].CellTableSTT.Value + "." + (iRow + 1).ToString();
                                        }
                                    }                                            
                                    else
                                        sView.Cells[sInfo.Tables[iTable].Location.DataLocationTemplateRowStart + iRow - 1, sInfo.Tables[iTable].iColumnSTT - 1].Text = (iRow + 1).ToString();
                                }
                            }
                        }

                        // Footer static cells use their fixed template row and column, regardless
                        // of how many data rows were bound above.
                        for (int iCell = 0; iCell < sInfo.Tables[iTable].Footer.StaticCells.Count; iCell++)
                        {
                            fpSpBindDataCell(sView, sInfo.Tables[iTable].Footer.StaticCells[iCell].CellTemplate.RowIndex,
                                            sInfo.Tables[iTable].Footer.StaticCells[iCell].CellTemplate.ColIndex,
                                            sInfo.Tables[iTable].Footer.StaticCells[iCell].Controltype,
                                            sInfo.Tables[iTable].Footer.StaticCells[iCell].Value);
                        }
                    }
                }
                //================================================================================
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Method: Bind data to large sheetview
        /// </summary>
        /// <param name="sView">Source sheetview object</param>
        /// <param name="sInfo">Data to bind from</param>
        /// <param name="i">table index current</param>
        public static void BindDataLargeReport(SheetView sView, HTKKCMCSheetInfo sInfo, int i, List<HTKKCMCRowValue> rowValues)
        {
            // Layout is suspended and automatic calculation turned off while the whole array is
            // built and written. The finally block forces a collection and sets AutoCalculation
            // back to true, whether binding succeeded or threw.
            try
            {
                sView.FpSpread.SuspendLayout();
                sView.AutoCalculation = false;

                int STT_Column = sInfo.Tables[i].RowsInfo.Cells[0].CellTemplate.ColIndex - sInfo.Tables[i].iColumnSTT;

                HTKKCMCRowInfo rowInfo = sInfo.Tables[i].RowsInfo;

                int iDataLocationRowStart = 0;
                List<HTKKCMCRowValue> rowValue2;
                int total = 0;

                // A non-null rowValues list is written after the table's existing rows.
                // iDataLocationRowStart becomes RowsValues.Count, so with 40 existing rows the new
                // block starts 40 rows below DataLocationReportRowStart. With null, the table's
                // own RowsValues are written from the first report data row.
                if (rowValues != null)
                {
                    iDataLocationRowStart = sInfo.Tables[i].RowsValues.Count;
                    rowValue2 = rowValues;
                    total = rowValue2.Count;
                }
                else
                {
                    rowValue2 = sInfo.Tables[i].RowsValues;
                    total = rowValue2.Count;
                }

                int index = 0;


                // A full collection, including waiting for finalizers, is forced before the array
                // of total rows by NonEmptyColumnCount columns is allocated.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                int fromCol = 0;
                int totalCol = sView.NonEmptyColumnCount;

                // The array spans sheet columns starting at 0. A cell value therefore lands at
                // CellReport.ColIndex - 1 with no offset, and only report columns 1 to
                // NonEmptyColumnCount are visited by the loop below.
                object[,] rowArray = new object[total, totalCol];

                for (int j = 0; j < total; j++)
                {
                    List<string> rowValue1 = rowValue2[index + j].RowValue;
                    int lengRowValue = rowValue1.Count;
                    int iCell = 0;

                    // A sheet column that some row cell reports to takes the next value in order.
                    // iCell advances only on a match, and the value used is that of the iCell-th
                    // cell, not of the matched one. RowsInfo.Cells must therefore be ordered by
                    // ascending CellReport.ColIndex with no repeated column. Example: report
                    // columns 2 and 5 match at indexj 1 and 4 and are filled from cells 0 and 1.
                    for (int indexj = fromCol; indexj < totalCol; indexj++)
                    {
                        if (sInfo.Tables[i].RowsInfo.Cells.Count(x => x.CellReport.ColIndex == indexj + 1) > 0)
                        {
                            HTKKCMCCellBasicInfo cellInfo = sInfo.Tables[i].RowsInfo.Cells[iCell].CellReport;

                            // Control type "16" values are converted to double. Type "2" becomes
                            // "x" when the text is TRUE, 1 or X in any case, and "" otherwise. All
                            // other types are copied as text.
                            if (cellInfo.ColIndex > 0)
                                if (rowInfo.Cells[iCell].Controltype == "16")
                                {
                                    rowArray[j, cellInfo.ColIndex - 1] = ConvertHelpers.ConvertToDouble(rowValue1[iCell]);
                                }
                                else if (rowInfo.Cells[iCell].Controltype == "2")
                                {
                                    if (rowValue1[iCell].ToUpper() == "TRUE" || rowValue1[iCell].ToUpper() == "1" || rowValue1[iCell].ToUpper() == "X")
                                        rowArray[j, cellInfo.ColIndex - 1] = "x";
                                    else
                                        rowArray[j, cellInfo.ColIndex - 1] = "";
                                }
                                else
                                {
                                    rowArray[j, cellInfo.ColIndex - 1] = rowValue1[iCell];
                                }

                            iCell += 1;
                        }
                    }

                    // Column 0 of every row is overwritten with the 1-based position of the row in
                    // the list being written, whatever the cell mapping put there.
                    rowArray[j, 0] = (index + j + 1).ToString();

                    #region "Step new for reset memory"
                    // A full collection with finalizers runs after each row has been filled.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    #endregion

                }
                // A single SetArray call writes the whole block. Its top-left corner is column 0
                // and the report start row plus any appended-row offset, made 0-based by
                // subtracting 1.
                sView.SetArray(sInfo.Tables[i].Location.DataLocationReportRowStart + iDataLocationRowStart - 1, 0, rowArray);
                rowArray = null;
                HTKKFile.LogRun("TaiDK", "Out loop");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                sView.AutoCalculation = true;
            }
        }
        #region "BINDDATA"
        public static void BindDataLarge(SheetView sView, HTKKCMCSheetInfo sInfo, int i, List<HTKKCMCRowValue> rowValues)
        {
            try
            {                
                // Layout is suspended and automatic calculation turned off for all batches. Each
                // batch is recalculated explicitly after it is written. The finally block sets
                // AutoCalculation back to true even after an exception.
                sView.FpSpread.SuspendLayout();
                sView.AutoCalculation = false;

                // STT_Column is the distance in columns from the STT column to the first data
                // cell. Example: first cell at column 3 and STT at column 1 give 2. Value iCell
                // then goes to array column iCell + 2, and the array starts at sheet column 3 - 1
                // - 2 = 0, which is the STT column.
                int STT_Column = sInfo.Tables[i].RowsInfo.Cells[0].CellTemplate.ColIndex - sInfo.Tables[i].iColumnSTT;

                HTKKCMCRowInfo rowInfo = sInfo.Tables[i].RowsInfo;

                int iDataLocationRowStart = 0;
                List<HTKKCMCRowValue> rowValue2;
                int total = 0;

                // As in BindDataLargeReport, a non-null rowValues list is appended after the
                // table's existing RowsValues.Count rows. With null, the table's own rows are
                // written from its first data row.
                if (rowValues != null)
                {
                    iDataLocationRowStart = sInfo.Tables[i].RowsValues.Count;
                    rowValue2 = rowValues;
                    total = rowValue2.Count;
                }
                else
                {
                    rowValue2 = sInfo.Tables[i].RowsValues;
                    total = rowValue2.Count;
                }

                int index = 0;

                #region  "BATCH"
                const int numDataFInNumDataBP = 10000;
                // The number of batches is the ceiling of total / 10000. Example: 25000 rows give
                // 25000 % 10000 = 5000 > 0, so 2 + 1 = 3 batches of 10000, 10000 and 5000 rows;
                // 20000 rows give exactly 2. Zero rows still run one batch, with an empty array.
                int NumOfLoop = total % numDataFInNumDataBP > 0 ? total / numDataFInNumDataBP + 1 : total / numDataFInNumDataBP;
                if (NumOfLoop == 0)
                    NumOfLoop = 1;
                for (int loop = 0; loop < NumOfLoop; loop++)
                {
                    HTKKFile.LogRun("TaiDK", "Start loop " + loop + " - RowsCount: " + numDataFInNumDataBP);

                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    // A batch covers list rows index to to - 1. to is capped at total, so the last
                    // batch may be shorter.
                    int to = (loop + 1) * numDataFInNumDataBP;
                    int totalBatchSize = 0;
                    if (to > total)
                    {
                        to = total;
                    }
                    index = loop * numDataFInNumDataBP;
                    totalBatchSize = to - index;

                    // The array width is the number of row cells plus the STT offset. Each row's
                    // value list may therefore hold at most RowsInfo.Cells.Count entries.
                    object[,] rowArray = new object[totalBatchSize, sInfo.Tables[i].RowsInfo.Cells.Count + STT_Column];
                    for (int j = 0; j < totalBatchSize; j++)
                    {
                        List<string> rowValue1 = rowValue2[index + j].RowValue;
                        int lengRowValue = rowValue2[index + j].RowValue.Count;

                        // For sheet 05-1BK-QTT-TNCN, the last entry of each row's value list is
                        // not written.
                        if (sInfo.SheetName == "05-1BK-QTT-TNCN")
                            lengRowValue = rowValue1.Count - 1;

                        for (int iCell = 0; iCell < lengRowValue; iCell++)
                        {
                            // Control type "16" is stored as a double. Type "2" is stored as a
                            // bool, true for TRUE, 1 or X in any case. All other types stay text.
                            if (rowInfo.Cells[iCell].Controltype == "16")
                            {
                                rowArray[j, iCell + STT_Column] = ConvertHelpers.ConvertToDouble(rowValue1[iCell]);
                            }
                            else if (rowInfo.Cells[iCell].Controltype == "2")
                            {
                                if (rowValue1[iCell].ToUpper() == "TRUE" || rowValue1[iCell].ToUpper() == "1" || rowValue1[iCell].ToUpper() == "X")
                                    rowArray[j, iCell + STT_Column] = true;
                                else
                                    rowArray[j, iCell + STT_Column] = false;
                            }
                            else
                            {
                                rowArray[j, iCell + STT_Column] = rowValue1[iCell];
                            }
                        }
                        // Array column 0 receives the 1-based position of the row in the list,
                        // continuing across batches, so the first row of the second batch gets
                        // 10001.
                        rowArray[j, 0] = (index + j + 1).ToString();
                    }
                    // Each batch starts index rows below the table's first data row, plus any
                    // appended-row offset, made 0-based by subtracting 1. The start column is the
                    // first cell's column minus the STT offset.
                    sView.SetArray(sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDataLocationRowStart + index - 1,
                                    sInfo.Tables[i].RowsInfo.Cells[0].CellTemplate.ColIndex - 1 - STT_Column,
                                    rowArray);

                    HTKKFile.LogRun("SetArray", "Process loop " + loop);

                    // Recalculate runs after every batch because automatic calculation stays off
                    // until the finally block.
                    sView.Recalculate();
                    #region "Step new for reset memory"
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    #endregion
                    rowArray = null;
                    HTKKFile.LogRun("AutoCaculation", "End loop " + loop);
                }
                #endregion
                
                #region "Phan hdong hoa chuong 3 QD_3064"

                HTKKFile.LogRun("TaiDK", "Out loop");

                // For menus 31 and 33, rows with long text are made taller. The loop covers total
                // 1-based rows starting at DataLocationTemplateRowStart.
                if (WinSettings.MenuID == "31" || WinSettings.MenuID == "33")
                {
                    for (int iLoop = sInfo.Tables[i].Location.DataLocationTemplateRowStart; iLoop < sInfo.Tables[i].Location.DataLocationTemplateRowStart + total; iLoop++)
                    {
                        int iCol = 0;
                        iCol = HTKKFile.ColumnLettersToIndex("D") - 1;

                        // Column D text is checked first. The helper's result minus 1 is used as
                        // the 0-based column index.
                        string sContent = sView.Cells[iLoop - 1, iCol].Text;

                        if (!HTKKFormater.isNullString(sContent))
                        {
                            // For menu 33, the longest text among columns D, C and F is used. A
                            // row whose D is empty is left alone even if C or F has text.
                            if (WinSettings.MenuID == "33")
                            {
                                string sContent2 = sView.Cells[iLoop - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text;
                                if (!HTKKFormater.isNullString(sContent2) && sContent2.Length > sContent.Length)
                                {
                                    iCol = HTKKFile.ColumnLettersToIndex("C") - 1;
                                    sContent = sContent2;
                                }

                                sContent2 = sView.Cells[iLoop - 1, HTKKFile.ColumnLettersToIndex("F") - 1].Text;
                                if (!HTKKFormater.isNullString(sContent2) && sContent2.Length > sContent.Length)
                                {
                                    iCol = HTKKFile.ColumnLettersToIndex("F") - 1;
                                    sContent = sContent2;
                                }
                            }

                            FarPoint.Win.Spread.Row row = sView.Rows[iLoop - 1];
                            // When the chosen text is longer than 20 characters, the new height is
                            // the preferred height plus 5 times the ratio of preferred to current
                            // height. Example: preferred 30 and current 15 give ratio 2 and a new
                            // height of 40. Shorter text leaves the height unchanged.
                            float preferedHeight = row.GetPreferredHeight();
                            if (sContent.Length > 20)
                            {
                                float iZoomRate = preferedHeight / row.Height;
                                preferedHeight = preferedHeight + iZoomRate * 5;
                                row.Height = preferedHeight;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            finally
            {
                // This runs on success and on failure alike, so AutoCalculation is always restored
                // to true.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                sView.AutoCalculation = true;
            }
        }


        public static void BindDataLargeExport(SheetView sView, HTKKCMCSheetInfo sInfo, int i, List<HTKKCMCRowValue> rowValues)
        {
            // Unlike BindDataLarge, this leaves AutoCalculation and layout as they are and writes
            // one column at a time. It handles only cells of control type 2, 14, 19, 94 or 96;
            // other columns keep their contents. Batching and the appended-row offset follow the
            // same rules as in BindDataLarge.
            try
            {
                int STT_Column = sInfo.Tables[i].RowsInfo.Cells[0].CellTemplate.ColIndex - sInfo.Tables[i].iColumnSTT;

                HTKKCMCRowInfo rowInfo = sInfo.Tables[i].RowsInfo;

                int iDataLocationRowStart = 0;
                List<HTKKCMCRowValue> rowValue2;
                int total = 0;

                if (rowValues != null)
                {
                    iDataLocationRowStart = sInfo.Tables[i].RowsValues.Count;
                    rowValue2 = rowValues;
                    total = rowValue2.Count;
                }
                else
                {
                    rowValue2 = sInfo.Tables[i].RowsValues;
                    total = rowValue2.Count;
                }

                int index = 0;

                #region  "BATCH"
                const int numDataFInNumDataBP = 10000;
                int NumOfLoop = total % numDataFInNumDataBP > 0 ? total / numDataFInNumDataBP + 1 : total / numDataFInNumDataBP;
                if (NumOfLoop == 0)
                    NumOfLoop = 1;
                for (int loop = 0; loop < NumOfLoop; loop++)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    int to = (loop + 1) * numDataFInNumDataBP;
                    int totalBatchSize = 0;
                    if (to > total)
                    {
                        to = total;
                    }
                    index = loop * numDataFInNumDataBP;

                    //Số dòng dữ liệu dùng để load trong lần này. On this time, number of data line need load                                
                    totalBatchSize = to - index;

                    #region "new method *2"
                    // For each handled column, a one-column array covering the batch's rows is
                    // filled from RowValue[icol]. Value lists and RowsInfo.Cells are therefore
                    // matched by position.
                    for (int icol = 0; icol < rowInfo.Cells.Count; icol++)
                    {
                        if (rowInfo.Cells[icol].Controltype == "2" || rowInfo.Cells[icol].Controltype == "14" || rowInfo.Cells[icol].Controltype == "19" || rowInfo.Cells[icol].Controltype == "96" || rowInfo.Cells[icol].Controltype == "94")
                        {
                            object[,] dataFillArray = new object[totalBatchSize, 1];
                            for (int j = 0; j < totalBatchSize; j++)
                            {
                                List<string> rowValue1 = rowValue2[index + j].RowValue;

                                switch (rowInfo.Cells[icol].Controltype)
                                {
                                    case "2":
                                        // Type 2 values become "x" when they are TRUE or X in any
                                        // case, or exactly "1", and "" otherwise. The date and
                                        // time types are converted to text by HTKKFormater's date
                                        // and time formatters.
                                        if (rowValue1[icol].ToUpper() == "TRUE" || rowValue1[icol] == "1" || rowValue1[icol].ToUpper() == "X")
                                            dataFillArray[j, 0] = "x";
                                        else
                                            dataFillArray[j, 0] = "";
                                        break;
                                    case "14":
                                        dataFillArray[j, 0] = HTKKFormater.toDateDDMMYYYY(rowValue1[icol]);
                                        break;
                                    case "96":
                                        dataFillArray[j, 0] = HTKKFormater.toTimeHHMMSS(rowValue1[icol]);
                                        break;
                                    case "94":
                                        dataFillArray[j, 0] = HTKKFormater.toDateAndTimeDDMMYYYYHHMMSS(rowValue1[icol]);
                                        break;
                                    case "19":
                                        dataFillArray[j, 0] = HTKKFormater.toDateMMYYYY(rowValue1[icol]);
                                        break;
                                }
                            }
                            HTKKCMCTableCellInfo cellInfo = rowInfo.Cells[icol];
                            // cellEnd is a range cell over this column for the batch's rows; it
                            // sets the cell type for the whole block at once.
                            FarPoint.Win.Spread.Cell cellStart = sView.Cells[sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDataLocationRowStart + index - 1, cellInfo.CellTemplate.ColIndex - 1];
                            FarPoint.Win.Spread.Cell cellEnd = sView.Cells[sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDataLocationRowStart + index - 1,
                                                                           cellInfo.CellTemplate.ColIndex - 1,
                                                                           sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDataLocationRowStart + index + totalBatchSize - 1,
                                                                           cellInfo.CellTemplate.ColIndex - 1];
                            // Every handled type gets a TextCellType before SetArray writes the
                            // strings. The column then holds the formatted text as plain text
                            // rather than through a checkbox or mask.
                            switch (rowInfo.Cells[icol].Controltype)
                            {
                                case "2":
                                    cellEnd.CellType = new TextCellType();
                                    
                                    sView.SetArray(sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDataLocationRowStart + index - 1,
                                                    sInfo.Tables[i].RowsInfo.Cells[icol].CellTemplate.ColIndex - 1,
                                                    dataFillArray);
                                    break;
                                case "14":
                                case "96":
                                case "94":
                                case "19":
                                    cellEnd.CellType = new TextCellType();
                                    
                                    sView.SetArray(sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDataLocationRowStart + index - 1,
                                                    sInfo.Tables[i].RowsInfo.Cells[icol].CellTemplate.ColIndex - 1,
                                                    dataFillArray);
                                    break;
                            }
                        }
                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public static void BindDataLargeAfterExport(SheetView sView, HTKKCMCSheetInfo sInfo, int i, List<HTKKCMCRowValue> rowValues)
        {
            // Batching, column selection and the appended-row offset are the same as in
            // BindDataLargeExport. Here, type 2 cells get "True" or "False" and a
            // CheckBoxCellType. The date and time types get MaskCellType masks with '.' as the
            // mask character.
            try
            {
                int STT_Column = sInfo.Tables[i].RowsInfo.Cells[0].CellTemplate.ColIndex - sInfo.Tables[i].iColumnSTT;

                HTKKCMCRowInfo rowInfo = sInfo.Tables[i].RowsInfo;

                int iDataLocationRowStart = 0;
                List<HTKKCMCRowValue> rowValue2;
                int total = 0;

                if (rowValues != null)
                {
                    iDataLocationRowStart = sInfo.Tables[i].RowsValues.Count;
                    rowValue2 = rowValues;
                    total = rowValue2.Count;
                }
                else
                {
                    rowValue2 = sInfo.Tables[i].RowsValues;
                    total = rowValue2.Count;
                }

                int index = 0;

                #region  "BATCH"
                const int numDataFInNumDataBP = 10000;
                int NumOfLoop = total % numDataFInNumDataBP > 0 ? total / numDataFInNumDataBP + 1 : total / numDataFInNumDataBP;
                if (NumOfLoop == 0)
                    NumOfLoop = 1;
                for (int loop = 0; loop < NumOfLoop; loop++)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    int to = (loop + 1) * numDataFInNumDataBP;
                    int totalBatchSize = 0;
                    if (to > total)
                    {
                        to = total;
                    }
                    index = loop * numDataFInNumDataBP;

                    //Số dòng dữ liệu dùng để load trong lần này. On this time, number of data line need load                                
                    totalBatchSize = to - index;

                    #region "new method *2"
                    for (int icol = 0; icol < rowInfo.Cells.Count; icol++)
                    {
                        if (rowInfo.Cells[icol].Controltype == "2" || rowInfo.Cells[icol].Controltype == "14" 
                            || rowInfo.Cells[icol].Controltype == "19" || rowInfo.Cells[icol].Controltype == "96" || rowInfo.Cells[icol].Controltype == "94")
                        {
                            object[,] dataFillArray = new object[totalBatchSize, 1];
                            for (int j = 0; j < totalBatchSize; j++)
                            {
                                List<string> rowValue1 = rowValue2[index + j].RowValue;
                                switch (rowInfo.Cells[icol].Controltype)
                                {
                                    case "2":
                                        if (rowValue1[icol].ToUpper() == "TRUE" || rowValue1[icol] == "1" || rowValue1[icol].ToUpper() == "X")
                                            dataFillArray[j, 0] = "True";
                                        else
                                            dataFillArray[j, 0] = "False";
                                        break;
                                    case "14":
                                        dataFillArray[j, 0] = HTKKFormater.toDateDDMMYYYY(rowValue1[icol]);
                                        break;
                                    case "96":
                                        dataFillArray[j, 0] = HTKKFormater.toTimeHHMMSS(rowValue1[icol]);
                                        break;
                                    case "94":
                                        dataFillArray[j, 0] = HTKKFormater.toDateAndTimeDDMMYYYYHHMMSS(rowValue1[icol]);
                                        break;
                                    case "19":
                                        dataFillArray[j, 0] = HTKKFormater.toDateMMYYYY(rowValue1[icol]);
                                        break;
                                }
                            }
                            HTKKCMCTableCellInfo cellInfo = rowInfo.Cells[icol];
                            FarPoint.Win.Spread.Cell cellStart = sView.Cells[sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDataLocationRowStart + index - 1, cellInfo.CellTemplate.ColIndex - 1];
                            FarPoint.Win.Spread.Cell cellEnd = sView.Cells[sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDataLocationRowStart + index - 1,
                                                                           cellInfo.CellTemplate.ColIndex - 1,
                                                                           sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDataLocationRowStart + index + totalBatchSize - 1,
                                                                           cellInfo.CellTemplate.ColIndex - 1];
                            // The cell type is set on the batch's range before SetArray writes
                            // values into it. Masks: type 14 uses 00/00/0000, 96 uses 00:00:00, 94
                            // combines both, and 19 uses 00/0000.
                            switch (rowInfo.Cells[icol].Controltype)
                            {
                                case "2":
                                    cellEnd.CellType = new CheckBoxCellType();
                                    break;
                                case "14":
                                    MaskCellType dateCellType = new MaskCellType();
                                    dateCellType.Mask = "00/00/0000";
                                    dateCellType.MaskChar = ('.');
                                    cellEnd.CellType = dateCellType;
                                    break;
                                case "96":
                                    MaskCellType timeCellType = new MaskCellType();
                                    timeCellType.Mask = "00:00:00";
                                    timeCellType.MaskChar = ('.');
                                    cellEnd.CellType = timeCellType;                                    
                                    break;
                                case "94":
                                    MaskCellType dateTimeCellType = new MaskCellType();
                                    dateTimeCellType.Mask = "00/00/0000 00:00:00";
                                    dateTimeCellType.MaskChar = ('.');
                                    cellEnd.CellType = dateTimeCellType;
                                    break;
                                case "19":
                                    MaskCellType monthyearCellType = new MaskCellType();
                                    monthyearCellType.Mask = "00/0000";
                                    monthyearCellType.MaskChar = ('.');
                                    cellEnd.CellType = monthyearCellType;                                    
                                    break;
                                case "109":
                                    MaskCellType yearCellType = new MaskCellType();
                                    yearCellType.Mask = "0000";
                                    yearCellType.MaskChar = ('.');
                                    cellEnd.CellType = yearCellType;
                                    break;
                            }

                            // SetArray writes the one-column block starting at the batch's first
                            // 0-based row in this cell's template column.
                            sView.SetArray(sInfo.Tables[i].Location.DataLocationTemplateRowStart + iDataLocationRowStart + index - 1,
                                           sInfo.Tables[i].RowsInfo.Cells[icol].CellTemplate.ColIndex - 1,
                                           dataFillArray);
                        }
                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        private static void SetArrayToSpread(SheetView sView, int row, int col, object[,] arrValue)
        {
            int count = arrValue.GetLength(0);

            if(count > 10000)
            {
                int NumOfLoop = count % 10000 > 0 ? count / 10000 + 1 : count / 10000;
                for (int loop = 0; loop < NumOfLoop; loop++)
                {
                    int to = (loop + 1) * 10000;
                    if (to > count)
                    {
                        to = count;
                    }

                    //Số dòng dữ liệu dùng để load trong lần này. On this time, number of data line need load                                
                    row = row + (to - (loop * 10000));
                }
            }
        }

        public static void fpSpReindexingSheetTemplate(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Tables without a CellTableSTT are skipped. For the others, TableID is written to the
            // sheet cell at the STT cell's 1-based position and to CellTableSTT.Value, and then
            // the rows are renumbered. fpSpReindexingTableTemplate therefore prefixes numbers with
            // TableID and uses letters only when TableID is "abc". Exceptions are logged, not
            // rethrown.
            try
            {
                for (int iTable = 0; iTable < sInfo.Tables.Count; iTable++)
                {
                    if (sInfo.Tables[iTable].CellTableSTT != null)
                    {
                        sView.Cells[sInfo.Tables[iTable].CellTableSTT.RowIndex - 1, sInfo.Tables[iTable].CellTableSTT.ColIndex - 1].Value = sInfo.Tables[iTable].TableID;
                        sInfo.Tables[iTable].CellTableSTT.Value = sInfo.Tables[iTable].TableID;
                        fpSpReindexingTableTemplate(sView, sInfo.Tables[iTable]);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        public static void fpSpReindexingSheetReport(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Works like the template version but uses CellTableReportSTT, the report start rows
            // and the report STT column. Exceptions are only logged.
            try
            {
                for (int iTable = 0; iTable < sInfo.Tables.Count; iTable++)
                {
                    if (sInfo.Tables[iTable].CellTableReportSTT != null)
                    {
                        sView.Cells[sInfo.Tables[iTable].CellTableReportSTT.RowIndex - 1, sInfo.Tables[iTable].CellTableReportSTT.ColIndex - 1].Value = sInfo.Tables[iTable].TableID;
                        sInfo.Tables[iTable].CellTableReportSTT.Value = sInfo.Tables[iTable].TableID;
                        fpSpReindexingTableReport(sView, sInfo.Tables[iTable]);
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Method: Editing STT table after Bindddata
        /// </summary>
        /// <param name="sView">Source sheetview object</param>
        /// <param name="tableInfo">Table info attribute</param>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            // One label is written per entry in RowsValues, from the first data row down, and only
            // when iColumnSTT is not negative. Each STT cell's formula is cleared first, so the
            // cell holds the written text.
            try
            {
                for (int iRow = 0; iRow < tableInfo.RowsValues.Count; iRow++)
                {
                    //Đánh số STT                        
                    if ((tableInfo.iColumnSTT) >= 0)
                    {
                        if (tableInfo.CellTableSTT != null)
                        {
                            // Value "abc" gives letters from the same 23-entry list as
                            // fpSpBindDataTemplate, held at its last entry from iRow 22 on. Any
                            // other value gives value.n; for example, "3" on iRow 0 gives "3.1".
                            // No STT cell gives n alone.
                            if (tableInfo.CellTableSTT.Value == "abc")
                            {
                                string alphabet = "a~b~c~d~đ~e~g~h~i~k~l~m~n~o~p~q~r~s~t~u~v~x~y";
                                string[] alphabetChar = alphabet.Split('~').ToArray();
                                sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].ResetFormula();
                                sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].Text = alphabetChar[iRow >= 22 ? 22 : iRow];
                            }
                            else
                            {
                                sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].ResetFormula();
                                sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].Text = tableInfo.CellTableSTT.Value + "." + (iRow + 1).ToString();
                            }
                        }                            
                        else
                        {
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].ResetFormula();
                            sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + iRow - 1, tableInfo.iColumnSTT - 1].Text = (iRow + 1).ToString();
                        }                            
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public static void fpSpQuickReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo, int count)
        {
            // Writes 1 to count into the STT column with one SetArray call, storing numbers rather
            // than text and never adding a table prefix. Formulas over the range are cleared
            // first. Example: count 3 and first data row 10 put 1, 2 and 3 in 0-based rows 9 to
            // 11.
            try
            {
                object[,] arrValue = new object[count,1];
                for (int i = 0; i < count; i++)
                {
                    arrValue[i, 0] = i+1;
                }

                sView.Cells[tableInfo.Location.DataLocationTemplateRowStart - 1, tableInfo.iColumnSTT - 1, tableInfo.Location.DataLocationTemplateRowStart + count - 1, tableInfo.iColumnSTT - 1].Formula = "";
                sView.SetArray(tableInfo.Location.DataLocationTemplateRowStart - 1, tableInfo.iColumnSTT - 1, 
                                    arrValue);
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public static void fpSpReindexingTableReport(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            // Report rows are labelled from DataLocationReportRowStart in column iColumnSTTReport.
            // They get value.n when a CellTableReportSTT exists and n without one. No letters are
            // used and no formula is cleared.
            try
            {
                for (int iRow = 0; iRow < tableInfo.RowsValues.Count; iRow++)
                {
                    //Đánh số STT                        
                    if (tableInfo.CellTableReportSTT != null)
                    {
                        sView.Cells[tableInfo.Location.DataLocationReportRowStart + iRow - 1, tableInfo.iColumnSTTReport - 1].Text
                                    = tableInfo.CellTableReportSTT.Value + "." + (iRow + 1).ToString();
                    }
                    else
                        sView.Cells[tableInfo.Location.DataLocationReportRowStart + iRow - 1, tableInfo.iColumnSTTReport - 1].Text = (iRow + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
