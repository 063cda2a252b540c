/*
 * Imports the rows of an Excel list into the active sheet of the spread passed to the constructor,
 * updating both the grid and the matching table model in WinSettings.ToKhaiInfo. btnBrow fills the
 * path box, and btnTaiDuLieu suspends layout and starts a ProgressForm whose DoWork handler picks
 * one of three loaders from the active sheet's TaiDuLieuLon and TaiDuLieuRatLon flags. Each loader
 * opens the workbook into a separate off-screen FpSpread, reads rows into each table's RowsValues,
 * inserts or binds the rows on the sheet, and ends with WinDoWorkEvent.FinishImportExcel. The
 * rdThemDuLieu radio button decides between appending to existing rows and replacing them, and
 * WinSettings.MenuID selects much of the per-form behaviour.
 */
using FarPoint.Excel;
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    /// <summary>
    /// Borderless dialog that asks for a workbook path and an append-or-replace choice. It writes
    /// into the caller's spread and the shared sheet model, not into data of its own.
    /// </summary>
    public class frmWinHTKKOpenFile : Form
    {
        /// <summary>
        /// Target spread supplied by the caller. The loader methods take a parameter of the same
        /// name that shadows this field inside them.
        /// </summary>
        FpSpread winFpSpread;
        public frmWinHTKKOpenFile(FpSpread winFpSpread)
        {
            InitializeComponent();
            this.winFpSpread = winFpSpread;
            // For menu "U8" only the replace option can be used, because rdThemXoaDuLieuDaCo
            // starts checked in InitializeComponent and the append button is greyed out.
            if(WinSettings.MenuID == "U8") rdThemDuLieu.Enabled = false;
        }

        /// <summary>
        /// Fills the path box from a file dialog limited to .xls and .xlsx. On Cancel the box keeps
        /// whatever was typed or chosen before, since it can also be edited by hand.
        /// </summary>
        private void btnBrow_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = "xlsx";
            openFileDialog.Filter = "Excel file (*.xls, *.xlsx)|*.xls; *.xlsx";
            openFileDialog.AddExtension = true;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Title = "Chọn bảng kê";
            // ShowDialog blocks until the user picks a file or cancels, so the path box changes
            // only on OK.
            DialogResult dr = openFileDialog.ShowDialog();
            if (dr == DialogResult.OK)
            {
                txtFileNameLoading.Text = openFileDialog.FileName;
            }
        }

        private void btnDong_Click(object sender, EventArgs e)
        {
            // Closing raises FormClosed, whose handler tells the parent window that this child
            // form has gone.
            this.Close();
        }

        /// <summary>
        /// Worker for the progress form: it chooses the loader for the active sheet and passes it
        /// the path text and the append flag (rdThemDuLieu.Checked, true means keep the existing
        /// rows).
        /// </summary>
        private void form_DoWorkTaiBangKe(ProgressForm sender, DoWorkEventArgs e)
        {
            // btnTaiDuLieu_Click sets the progress form's Argument to false, so the unboxing here
            // sees a bool.
            bool isConfirm = (bool)e.Argument;
            // The TaiDuLieuLon flag is tested first, so a sheet with both flags set to "1" takes
            // the large-data path and never reaches the TaiDuLieuRatLon branch.
            if (WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].TaiDuLieuLon == "1")
            {
                // Forced collections before and after the large loaders release memory from
                // earlier work and from the off-screen workbook the loader builds.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                TaiDuLieuLon(winFpSpread, txtFileNameLoading.Text, rdThemDuLieu.Checked);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                return;
            }
            // The very-large path reloads or reuses the sheet model and fills it from the workbook
            // in one marshalled block, without the per-row insertion that TaiBangKe performs.
            if (WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].TaiDuLieuRatLon == "1")
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                TaiDuLieuRatLon(winFpSpread, txtFileNameLoading.Text, rdThemDuLieu.Checked);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                return;
            }
            // Any sheet without either flag goes through the general per-table loop with its
            // menu-specific rules.
            TaiBangKe(winFpSpread, txtFileNameLoading.Text, rdThemDuLieu.Checked);

        }
        /// <summary>
        /// Large-data loader. It validates the file, loads it off-screen, collapses every table on
        /// the active sheet to its template row, reads all tables from the workbook into a
        /// dictionary keyed by table index, and then reinserts rows and fills them. Menu "M4" runs
        /// the whole rebuild inside one Invoke with its own reader; every other menu uses
        /// GetDataFromExcelLarge.
        /// </summary>
        private void TaiDuLieuLon(FpSpread winFpSpread, string fileName, bool themDuLieu)
        {

            // The caller suspended layout before starting the worker, so each early exit in this
            // method resumes it before showing its message; message 0023 here means the path box
            // was empty.
            if (HTKKFormater.isNullString(fileName))
            {
                winFpSpread.ResumeLayout();
                frmMessage frm = new frmMessage("0023", "3", "1", "Thông báo");
                frm.ShowDialog();
                return;
            }
            // FileInfo only describes the path; the lock test that follows keeps the later
            // FileMode.Open from failing on a file another program holds open.
            FileInfo fi = new FileInfo(fileName);
            if (HTKKFile.IsFileLocked(fi))
            {
                winFpSpread.ResumeLayout();
                frmMessage frm = new frmMessage("0105", "3", "1", "Thông báo");
                frm.ShowDialog();
                return;
            }
            // Separate spread that receives the workbook, so the file's content never lands
            // directly in the visible grid; only its first sheet is read below.
            FpSpread winFpSpreadBK = new FpSpread();
            winFpSpreadBK.BeginInit();
            winFpSpread.Name = "winFpSpreadBK";
            winFpSpreadBK.EndInit();

            try
            {
                // FileMode.Open throws if the file does not exist; that exception and any thrown
                // by OpenExcel go to the catch below, which logs and shows message 0105.
                Stream stream = new FileStream(fileName, FileMode.Open);
                // DataOnly asks OpenExcel to bring in the cell data, which is all the readers take
                // from the workbook.
                bool isOpen = winFpSpreadBK.OpenExcel(stream, ExcelOpenFlags.DataOnly);
                // The stream is closed once OpenExcel returns, so the file is no longer held while
                // the long import runs.
                stream.Close();
                // A false result from OpenExcel is reported with the same message 0105 as a locked
                // file or an exception.
                if (!isOpen)
                {
                    winFpSpread.ResumeLayout();
                    frmMessage frm = new frmMessage("0105", "3", "1", "Thông báo");
                    frm.ShowDialog();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under this method's name so the log shows which loader
                // failed.
                winFpSpread.ResumeLayout();
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0105", "3", "1", "Thông báo");
                frm.ShowDialog();
                return;
            }

            // The workbook's first sheet is always the source, whichever sheet of the target
            // spread is active.
            winFpSpreadBK.ActiveSheetIndex = 0;
            // Lay Sheet Active
            SheetView fp = winFpSpread.Sheets[winFpSpread.ActiveSheetIndex];

            string status = "";
            // Model of the active sheet: each table keeps its rows in RowsValues, and the grid
            // holds one row per entry starting at DataLocationTemplateRowStart.
            HTKKCMCSheetInfo sInfo = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex];

            // Danh sach table cua sheet
            List<HTKKCMCTableInfo> tables = sInfo.Tables;
            // Recalculation is turned off so formulas are not re-evaluated for every inserted
            // cell; both paths of this method turn it back on before FinishImportExcel.
            winFpSpread.ActiveSheet.AutoCalculation = false;
            
            // Menu "M4" does the row removal, the read and the reinsertion on the thread that owns
            // the form, and returns after that block without running the general path below.
            if(WinSettings.MenuID == "M4" )
            {
                Invoke(new MethodInvoker(delegate
                {
                    // Tables are handled from last to first so that shrinking a lower table never
                    // moves the start row of a table not yet handled. Example: table 0 at row 10
                    // with 5 rows and table 1 at row 20 with 3 rows. Table 1 loses 2 rows first;
                    // then table 0 loses 4 rows and table 1's start moves from 20 to 16.
                    for (int i = sInfo.Tables.Count - 1; i >= 0; i--)
                    {
                        HTKKCMCTableInfo tableInfo = sInfo.Tables[i];
                        int DataLocationTaiBangKeRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                        HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;
                        // Removes Count - 1 rows, leaving the one template row at
                        // DataLocationTemplateRowStart; a table whose model holds a single row
                        // loses nothing.
                        GeneralFunctions.RemoveRowOnSView(winFpSpread.ActiveSheet, tableInfo.Location.DataLocationTemplateRowStart, tableInfo.RowsValues.Count - 1);
                        foreach (HTKKCMCTableInfo table in sInfo.Tables)
                        {
                            // Only tables that start below the shrunk one move up, by the number
                            // of rows just removed (negative increment).
                            if (table.Location.DataLocationTemplateRowStart > DataLocationTaiBangKeRowStart)
                                table.Increment((tableInfo.RowsValues.Count - 1) * -1);
                        }
                        // Footer - offset footers
                        if (tableInfo.Footer != null && tableInfo.Footer.StaticCells.Count > 0)
                        {
                            // Footer cells belonging to the table move up by the same amount so
                            // they stay just under the collapsed table.
                            tableInfo.IncrementFooter(DataLocationTaiBangKeRowStart, (tableInfo.RowsValues.Count - 1) * -1);
                        }
                        // Static cells below the table are shifted the same way, keeping the sheet
                        // model in step with the rows removed from the grid.
                        sInfo.IncrementStaticCell(DataLocationTaiBangKeRowStart, (tableInfo.RowsValues.Count - 1) * -1);
                        // In replace mode the old model rows are dropped; in append mode they
                        // stay, and the reader below receives themDuLieu to take them into
                        // account.
                        if (!themDuLieu)
                        {
                            sInfo.Tables[i].RowsValues.Clear();
                        }
                    }
                    // Requires at least one table on the sheet; the first table's Excel start row
                    // is where the reader begins in the workbook.
                    HTKKCMCTableInfo firstTable = sInfo.Tables[0];
                    // A negative configured start row is clamped to 0, so reading then begins at
                    // the top of the workbook's first sheet.
                    int rowStart = firstTable.Location.DataLocationTaiBangKeRowStart >= 0 ? firstTable.Location.DataLocationTaiBangKeRowStart : 0;
                    // The sheet's XML layout is loaded from the file name GetXMLFileName builds
                    // from the template, data file and XML version, and its /Sections node is
                    // handed to the reader.
                    XmlNode xmlTree =
                        new HTKKCMCXML(GeneralFunctions.GetXMLFileName(WinSettings.ToKhaiInfo.InterfaceTemplateXml,
                                WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].DataFile,
                                WinSettings.ToKhaiInfo.VersionXML, "xml"))
                        .XDocument.SelectSingleNode("/Sections");
                    // Returns the parsed rows keyed by table index; sInfo is passed by ref so the
                    // reader can replace the sheet model, and status receives the cell reference
                    // of the first bad value.
                    Dictionary<int, List<HTKKCMCRowValue>> largeRowsValues = WinSpreadProcess.GetDataFromExcelFileGroupF7LargeData(winFpSpread, winFpSpreadBK, ref sInfo, xmlTree, rowStart, 0, themDuLieu, ref status, winFpSpread.ActiveSheetIndex);
                    // Cleared again after reading, so in replace mode the model holds only what
                    // the dictionary supplies.
                    if (!themDuLieu)
                    {
                        foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                        {
                            tableInfo.RowsValues.Clear();
                        }
                    }
                    // A non-empty status stops the import with the bad cell in the message; by
                    // this point the sheet's tables have already been collapsed to their template
                    // rows.
                    if (!HTKKFormater.isNullString(status))
                    {
                        winFpSpread.ResumeLayout();
                        string mes = "Dữ liệu bảng kê không đúng định dạng tại cell " + status;
                        frmMessage frm = new frmMessage("", mes, "3", "1", "Thông báo");
                        frm.ShowDialog();
                        return;
                    }
                    // Tables are refilled in their natural order, reusing the start rows already
                    // moved by the collapse above.
                    for (int i = 0; i < sInfo.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo tableInfo = sInfo.Tables[i];
                        int DataLocationTaiBangKeRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                        // A table index missing from the dictionary counts as empty; an empty
                        // table gets one default row, so every table keeps at least one row to
                        // match its template row.
                        List<HTKKCMCRowValue> rowsValues = (largeRowsValues.ContainsKey(i) ? largeRowsValues[i] : new List<HTKKCMCRowValue>());
                        if (rowsValues.Count > 0)
                            tableInfo.RowsValues.AddRange(rowsValues);
                        else
                        {
                            // GetRowValueDefault builds the blank row from the table's row layout,
                            // giving the grid and the model the same single-row shape.
                            HTKKCMCRowValue rowValue = GeneralFunctions.GetRowValueDefault(tableInfo.RowsInfo);
                            tableInfo.RowsValues.Add(rowValue);
                        }

                        // The sheet's tab colour is set back to white once new data is placed on
                        // it.
                        winFpSpread.TabStrip[winFpSpread.ActiveSheetIndex].BackColor = Color.White;
                        // Inserts Count - 1 rows below the template row, covering rows start to
                        // start + Count - 1. Example: 4 model rows at row 10 cover rows 10 to 13,
                        // with 3 new rows inserted.
                        WinSpreadProcess.InsertTableRowsLargeDataNoSView(DataLocationTaiBangKeRowStart, -1,
                            tableInfo.RowsValues.Count + DataLocationTaiBangKeRowStart - 1, -1, tableInfo.RowsValues.Count - 1, -1, sInfo);
                    }
                    // One delegate serves every table: it captures the loop variable t, and
                    // winFpSpread.Invoke runs synchronously, so each call processes Tables[t] for
                    // the current t.
                    MethodInvoker process = null;
                    for (int t = 0; t < sInfo.Tables.Count; t++)
                    {
                        // The delegate is built only on the first pass; later passes reuse it and
                        // see the advanced t through the captured variable.
                        if (process == null)
                        {
                            process = new MethodInvoker(delegate
                            {
                                WinSpreadProcess.ProcessingLargeDataOnSpread(winFpSpread.ActiveSheet, winFpSpread.ActiveSheetIndex, sInfo.Tables[t]);
                            });
                        }
                        // Runs ProcessingLargeDataOnSpread on the spread's own thread for the
                        // current table.
                        winFpSpread.Invoke(process);
                    }
                    // Recalculation returns before FinishImportExcel so the refreshed sheet shows
                    // computed totals.
                    winFpSpread.ActiveSheet.AutoCalculation = true;
                    // Hien thi thong tin len sheet
                    WinDoWorkEvent.FinishImportExcel(winFpSpread, WinSettings.ToKhaiInfo);
                }));
                // Ends the "M4" import here; the general path below never runs for it.
                return;
            }
            // <editor-fold desc="Reset row">
            for (int i = sInfo.Tables.Count-1; i >= 0; i--)
            {

                // General path: the same collapse as the "M4" branch, last table first, run
                // directly instead of inside Invoke.
                HTKKCMCTableInfo tableInfo = sInfo.Tables[i];
                int DataLocationTaiBangKeRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;
                // Leaves only the template row of the table; RowsValues.Count - 1 is the number of
                // extra grid rows.
                GeneralFunctions.RemoveRowOnSView(winFpSpread.ActiveSheet, tableInfo.Location.DataLocationTemplateRowStart, tableInfo.RowsValues.Count - 1);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    // Tables that start lower on the sheet move up by the rows just removed.
                    if (table.Location.DataLocationTemplateRowStart > DataLocationTaiBangKeRowStart)
                        table.Increment((tableInfo.RowsValues.Count - 1) * -1);
                }
                // Footer - offset footers
                if (tableInfo.Footer != null && tableInfo.Footer.StaticCells.Count > 0)
                {
                    // Footer static cells move up with the collapsed table.
                    tableInfo.IncrementFooter(DataLocationTaiBangKeRowStart, (tableInfo.RowsValues.Count - 1) * -1);
                }
                // <editor-fold desc="Static Cells - offset cells">
                sInfo.IncrementStaticCell(DataLocationTaiBangKeRowStart, (tableInfo.RowsValues.Count - 1) * -1);
                // </editor-fold>
                if (!themDuLieu)
                {
                    // In replace mode the table's old rows are discarded before the reader runs;
                    // in append mode they are kept and the new rows are added after them.
                    sInfo.Tables[i].RowsValues.Clear();
                }

            }
            // </editor-fold>
            Dictionary<int, List<HTKKCMCRowValue>> dictRowsValues = WinSpreadProcess.GetDataFromExcelLarge(
                winFpSpreadBK, WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex],
                WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables, themDuLieu, ref status);
            // Stops on the first badly formatted cell named in status; nothing has been inserted
            // yet, but the tables are already collapsed.
            if (!HTKKFormater.isNullString(status))
            {
                winFpSpread.ResumeLayout();
                string mes = "Dữ liệu bảng kê không đúng định dạng tại cell " + status;
                frmMessage frm = new frmMessage("", mes, "3", "1", "Thông báo");
                frm.ShowDialog();
                return;
            }
            // Refills tables in forward order so each insertion can rely on the start rows fixed
            // by the collapse.
            for (int i = 0; i < sInfo.Tables.Count; i++)
            {
                HTKKCMCTableInfo tableInfo = sInfo.Tables[i];
                int DataLocationTaiBangKeRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                // Missing key means the workbook had no rows for that table; a default row is then
                // added so the table is never left without rows.
                List<HTKKCMCRowValue> rowsValues = (dictRowsValues.ContainsKey(i) ? dictRowsValues[i] : new List<HTKKCMCRowValue>());
                if (rowsValues.Count > 0)
                    tableInfo.RowsValues.AddRange(rowsValues);
                else
                {
                    HTKKCMCRowValue rowValue = GeneralFunctions.GetRowValueDefault(tableInfo.RowsInfo);
                    tableInfo.RowsValues.Add(rowValue);
                }

                // Replace mode inserts Count - 1 rows because the template row already holds the
                // first one. Append mode passes Count as the number of rows to insert, for the
                // same covered span.
                if (!themDuLieu)
                {
                    winFpSpread.TabStrip[winFpSpread.ActiveSheetIndex].BackColor = Color.White;
                    // Example for replace mode: 5 new rows at row 8 cover rows 8 to 12, with 4
                    // rows inserted under the template row.
                    WinSpreadProcess.InsertTableRowsLargeDataNoSView(DataLocationTaiBangKeRowStart, -1, tableInfo.RowsValues.Count + DataLocationTaiBangKeRowStart - 1, -1, tableInfo.RowsValues.Count - 1, -1, sInfo);
                }
                else
                    WinSpreadProcess.InsertTableRowsLargeDataNoSView(DataLocationTaiBangKeRowStart, -1, tableInfo.RowsValues.Count + DataLocationTaiBangKeRowStart - 1, -1, tableInfo.RowsValues.Count, -1, sInfo);

            }
            // Same single captured-delegate pattern as in the "M4" branch: each synchronous Invoke
            // processes Tables[t] for the current t.
            MethodInvoker method = null;
            for (int t = 0; t < sInfo.Tables.Count; t++)
            {
                if (method == null)
                {
                    method = new MethodInvoker(delegate
                    {
                        WinSpreadProcess.ProcessingLargeDataOnSpread(winFpSpread.ActiveSheet, winFpSpread.ActiveSheetIndex, sInfo.Tables[t]);
                    });
                }
                // Runs on the spread's thread; the loop moves to the next table only after the
                // call returns.
                winFpSpread.Invoke(method);

            }

            // Recalculation returns before the final display step so the totals reflect the
            // imported rows.
            winFpSpread.ActiveSheet.AutoCalculation = true;
            // Hien thi thong tin len sheet
            WinDoWorkEvent.FinishImportExcel(winFpSpread, WinSettings.ToKhaiInfo);
        }

        /// <summary>
        /// General loader. After the same file checks and a header check for menu "33", it picks
        /// the first table index k and a row-name argument rowNameF7 from MenuID and the active
        /// sheet. It then loops: read rows for table k, insert grid rows, bind cell values, merge
        /// them into the model and reindex. Per-menu rules then either move k on with a new marker
        /// and start row, or break.
        /// </summary>
        private void TaiBangKe(FpSpread winFpSpread, string fileName, bool themDuLieu)
        {

            // An empty path stops the import with message 0023; layout is resumed because the
            // click handler suspended it.
            if (HTKKFormater.isNullString(fileName))
            {
                winFpSpread.ResumeLayout();
                frmMessage frm = new frmMessage("0023", "3", "1", "Thông báo");
                frm.ShowDialog();
                return;
            }

            FileInfo fi = new FileInfo(fileName);
            // A locked workbook is refused before FileMode.Open is tried.
            if (HTKKFile.IsFileLocked(fi))
            {
                winFpSpread.ResumeLayout();
                frmMessage frm = new frmMessage("0105", "3", "1", "Thông báo");
                frm.ShowDialog();
                return;
            }

            // Off-screen spread that holds the workbook; all reads below use its first sheet.
            FpSpread winFpSpreadBK = new FpSpread();
            winFpSpreadBK.BeginInit();
            winFpSpread.Name = "winFpSpreadBK";
            winFpSpreadBK.EndInit();

            try
            {
                // Open failures and exceptions are both reported with message 0105; exceptions are
                // also logged.
                Stream stream = new FileStream(fileName, FileMode.Open);
                bool isOpen = winFpSpreadBK.OpenExcel(stream, ExcelOpenFlags.DataOnly);
                stream.Close();
                if (!isOpen)
                {
                    winFpSpread.ResumeLayout();
                    frmMessage frm = new frmMessage("0105", "3", "1", "Thông báo");
                    frm.ShowDialog();
                    return;
                }
            }
            catch (Exception ex)
            {
                winFpSpread.ResumeLayout();
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0105", "3", "1", "Thông báo");
                frm.ShowDialog();
                return;
            }

            // The workbook's first sheet is the source, whichever sheet of the target spread is
            // active.
            winFpSpreadBK.ActiveSheetIndex = 0;

            // CheckExcelTemplate
            if(WinSettings.MenuID == "33"){
                // Menu "33" only accepts a workbook whose header cells match the target sheet. For
                // sheet 1, L and M on row index 4 must read "[17]" and "[18]"; for sheet 2, L must
                // read "[17]" and M must be empty. For sheet 3, W on row index 38 must read
                // "[21]". Any other sheet index never passes and gets message 0452.
                bool checkAuthen = false;
                // The column letter is turned into an index with ColumnLettersToIndex and reduced
                // by one before it is used with Cells.
                if(winFpSpread.ActiveSheetIndex == 1){
                    string authen = winFpSpreadBK.Sheets[winFpSpreadBK.ActiveSheetIndex].Cells[4, HTKKFile.ColumnLettersToIndex("L") - 1].Text.Trim(); 
                    string authen1 = winFpSpreadBK.Sheets[winFpSpreadBK.ActiveSheetIndex].Cells[4, HTKKFile.ColumnLettersToIndex("M") - 1].Text.Trim();
                    if (!HTKKFormater.isNullString(authen) && authen == "[17]" && !HTKKFormater.isNullString(authen1) && authen1 == "[18]")
                        checkAuthen = true;
                }            
                if(winFpSpread.ActiveSheetIndex == 2){
                    string authen = winFpSpreadBK.Sheets[winFpSpreadBK.ActiveSheetIndex].Cells[4, HTKKFile.ColumnLettersToIndex("L") - 1].Text.Trim(); 
                    string authen1 = winFpSpreadBK.Sheets[winFpSpreadBK.ActiveSheetIndex].Cells[4, HTKKFile.ColumnLettersToIndex("M") - 1].Text.Trim();
                    if (!HTKKFormater.isNullString(authen) && authen == "[17]" && HTKKFormater.isNullString(authen1))
                        checkAuthen = true;
                }
                if (winFpSpread.ActiveSheetIndex == 3)
                {
                    string authen = winFpSpreadBK.Sheets[winFpSpreadBK.ActiveSheetIndex].Cells[38, HTKKFile.ColumnLettersToIndex("W") - 1].Text.Trim();
                    if (!HTKKFormater.isNullString(authen) && authen == "[21]")
                        checkAuthen = true;
                }

                // A workbook that fails the header test is refused before any change is made to
                // the grid or the model.
                if(!checkAuthen)
                {
                    winFpSpread.ResumeLayout();
                    frmMessage frm = new frmMessage("0452", "3", "1", "Thông báo");
                    frm.ShowDialog();
                    return;
                }
            }

            // The run log gets a start time, then elapsed milliseconds for each later stage of the
            // loop.
            HTKKFile.LogRun(System.Reflection.MethodInfo.GetCurrentMethod().Name, " start import - " + DateTime.Now.ToString("hh:mm:ss"));
            var StopWatcher = System.Diagnostics.Stopwatch.StartNew();

            // StartNew already started the watch; Reset and Start restart it from zero right
            // before the work is timed.
            StopWatcher.Reset();
            StopWatcher.Start();

            // Formulas are not recomputed during insertion; the loop turns recalculation back on
            // after binding each table.
            winFpSpread.ActiveSheet.AutoCalculation = false;            
            // k is the index of the first table to import, 0 unless one of the menu and sheet
            // pairs below starts at table 1.
            int k = 0;
            // Menus "G7", "D4", "G5" and "Z3" skip table 0 only on the sheet index named for each,
            // and "Q8" and "U5" do the same just below.
            if (WinSettings.MenuID == "G7" || WinSettings.MenuID == "D4" || WinSettings.MenuID == "G5" || WinSettings.MenuID.Equals("Z3")){
                if (WinSettings.MenuID == "G5")
                {
                     if(winFpSpread.ActiveSheetIndex == 5)
                    {
                        k = 1;
                    }
                }
                if (WinSettings.MenuID == "G7")
                {
                     if(winFpSpread.ActiveSheetIndex == 5)
                    {
                        k = 1;
                    }
                }
                if (WinSettings.MenuID == "D4")
                {
                     if(winFpSpread.ActiveSheetIndex == 3)
                    {
                        k = 1;
                    }
                }
                if (WinSettings.MenuID.Equals("Z3"))
                {
                    if (winFpSpread.ActiveSheetIndex == 1)
                    {
                        k = 1;
                    }
                }
            }
            if (WinSettings.MenuID == "Q8")
            {
                if (winFpSpread.ActiveSheetIndex == 3)
                {
                    k = 1;
                }
            }

            if (WinSettings.MenuID == "U5")
            {
                if (winFpSpread.ActiveSheetIndex == 2)
                {
                    k = 1;
                }
            }
            // Row-name argument passed to GetDataFromExcelFile. Several menus use a
            // comma-separated list in it. The later if-blocks overwrite earlier ones, so the last
            // one that matches wins; for "Q8" the value set near the end replaces nothing earlier,
            // but for "P7" and "Q5" both the marker and k are set here.
            string rowNameF7 = "aa";
            // Each block below tests MenuID alone or with the active sheet index; a menu that
            // matches none keeps "aa".
            if (WinSettings.MenuID == "95")
            {
                rowNameF7 = "II. Đăng ký thay đổi về người phụ thuộc";
            }
            if (WinSettings.MenuID == "68")
            {
                rowNameF7 = "II";
            }
            if (WinSettings.MenuID == "79")
            {
                rowNameF7 = "Tổng";
            }
            if (WinSettings.MenuID == "T8" || WinSettings.MenuID == "R5" )
            {
                rowNameF7 = "Tổng";
            }
            if (WinSettings.MenuID == "31" )
            {
                rowNameF7 = "Tổng cộng";
            }
            if (WinSettings.MenuID == "G8" )
            {
                rowNameF7 = "Tổng cộng";
            }
            if (WinSettings.MenuID == "R4") 
            {
                rowNameF7 = "Tổng cộng";
            }
            if (WinSettings.MenuID == "X8") 
            {
                rowNameF7 = "Tổng cộng";
            }
            if (WinSettings.MenuID == "U7")
            {
                rowNameF7 = "Tổng cộng";
            }

            if (WinSettings.MenuID == "Q8")
            {
                rowNameF7 = "II. MÁY MÓC, THIẾT BỊ";
            }

            //Tạm ứng nội bộ
            if (WinSettings.MenuID == "03")
            {
                rowNameF7 = "aa";
            }

            //MauS5D_2KK_BD_TNCN
            if (WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8")
            {
                rowNameF7 = "II. Người phụ thuộc đăng ký thuế bằng giấy khai sinh:";
            }

            ////MauS5D_KK_BD_TNCN
            if (WinSettings.MenuID == "L4")
            {
                rowNameF7 = "II,III";
            }

            ////MauS5D_XTTNTM_KK_TNCN
            if (WinSettings.MenuID == "P6")
            {
                rowNameF7 = "II";
            }

            if (WinSettings.MenuID == "X7")
            {
                rowNameF7 = "II,Tiểu mục 1099 - Thuế thu nhập doanh nghiệp khác";
            }
            if (WinSettings.MenuID == "P2")
            {
                rowNameF7 = "II";
            }
            if (WinSettings.MenuID == "X6")
            {
                rowNameF7 = "II";
            }

            if (WinSettings.MenuID == "N7" && winFpSpread.ActiveSheetIndex == 1)
            {
                rowNameF7 = "II. Thông tin chung nhà cung cấp nước ngoài";
            }
            if (WinSettings.MenuID == "N7" && winFpSpread.ActiveSheetIndex == 3)
            {
                rowNameF7 = "II. Thông tin tài khoản nhà cung cấp nước ngoài";
            }

            // k is still 0 here for "L8", because none of the blocks that set k matches that menu,
            // so this test always passes for it.
            if (WinSettings.MenuID == "L8" && k < 6)
            {
                rowNameF7 = "Tổng cộng,I,II,III,IV,V";
            }


            // For menu "99" the longer list applies only on sheet index 3; other sheets keep "aa".
            if (WinSettings.MenuID == "99" && k< 3 && winFpSpread.ActiveSheetIndex ==3)
            {
                rowNameF7 = "aa,bb,cc";
            }

            if (WinSettings.MenuID == "D1")
            {
                rowNameF7 = "II. Hàng hóa, dịch vụ bán ra trong kỳ";
            }

            if (WinSettings.MenuID == "Z5")
            {
                rowNameF7 = "II. Hàng hóa, dịch vụ bán ra trong kỳ";
            }
            // Menu "P7" starts at table 1 with a two-part list; the loop later steps it through
            // tables 2 and 3.
            if(WinSettings.MenuID == "P7")
            {
                rowNameF7 = "Thông tin về các công ty mẹ thuộc đối tượng áp dụng quy định IIR,Thông tin về các đơn vị hợp thành thuộc đối tượng áp dụng quy định IIR";
                k = 1;
            }
            // Menu "Q5" starts at table 0 with a long list of section numbers; the loop later
            // walks k up to 20, skipping index 4.
            if (WinSettings.MenuID == "Q5")
            {
                rowNameF7 = "1.3.1,1.3.2,1.3.3, 1.3.4,3.1.2.2,3.1.2.3,3.2.3.b,3.5.1,4.1.1,4.1.2,4.1.3,4.1.4,4.2.1,4.2.2,4.2.3,4.3.1,4.3.2,4.3.3,4.4.1";
                k = 0;
            }
            // Menu "Y8" picks its table from two flags on the target sheet at cells M_6 and M_8,
            // read as booleans with false as default. M_6 chooses table 0 and is assigned last, so
            // it wins over M_8; only M_8 chooses table 1. With neither set the method returns
            // without importing.
            if(WinSettings.MenuID == "Y8")
            {
                // ArrayCellId returns the cell position; index 1 is used as the row and index 0 as
                // the column when reading Cells.
                int[] cFlowMv = GeneralFunctions.ArrayCellId("M_6");
                int[] cFlowMo = GeneralFunctions.ArrayCellId("M_8");

                bool cflowMv = ConvertHelpers.ToBoolOrDefault(winFpSpread.ActiveSheet.Cells[cFlowMv[1], cFlowMv[0]].Value, false);
                bool cflowMo = ConvertHelpers.ToBoolOrDefault(winFpSpread.ActiveSheet.Cells[cFlowMo[1], cFlowMo[0]].Value, false);

                // An empty marker is passed to the reader for "Y8".
                rowNameF7 = "";
                if(cflowMo) k = 1;
                if(cflowMv) k = 0;
                if(!cflowMv && !cflowMo) return;
            }

            // Workbook row where reading of the current table begins, refreshed on each pass of
            // the loop.
            int DataLocationTaiBangKeRowStart = 0;
            // Row after the previous table's block, returned by GetDataFromExcelFile through its
            // out parameter; 0 means "use the table's own configured Excel start row".
            int rowStartNext = 0;
            int i = 0;
            string status = "";
            // Each pass imports one table; the pass ends either by looping again (with or without
            // continue, since nothing follows the advance rules) or by break, and early returns
            // exit on errors.
            while (true)
            {
                // k must stay a valid table index; the advance rules below bound it by the table
                // count or by fixed limits for each menu.
                HTKKCMCTableInfo tableInfo = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k];
                // Only the first table, or one after a rule resets rowStartNext to 0, uses its
                // configured start; later tables continue where the previous block ended.
                if (rowStartNext == 0)
                    DataLocationTaiBangKeRowStart = tableInfo.Location.DataLocationTaiBangKeRowStart;
                else
                    DataLocationTaiBangKeRowStart = rowStartNext;

                // bindingView
                List<HTKKCMCRowValue> rowsValues = null;
                // The watch is stopped while the reader runs, so the next "rowsValues" log entry
                // holds only the time measured before this point.
                StopWatcher.Stop();
                bool checkThemBangF7 = false;
                HTKKCMCSheetInfo sInfo = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex];
                // The group reader runs on the form's thread with layout suspended and
                // recalculation off. If it returns true it has handled the import for the whole
                // sheet itself, and this method only finishes up.
                Invoke(new MethodInvoker(delegate
                {
                    winFpSpread.SuspendLayout();
                    winFpSpread.ActiveSheet.AutoCalculation = false;
                    XmlNode xmlTree =
                    new HTKKCMCXML(GeneralFunctions.GetXMLFileName(WinSettings.ToKhaiInfo.InterfaceTemplateXml,
                            WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].DataFile,
                            WinSettings.ToKhaiInfo.VersionXML, "xml"))
                    .XDocument.SelectSingleNode("/Sections");
                    // Uses the same /Sections XML layout as the large loader; status receives a
                    // complete message text, which is why it is shown without the cell prefix used
                    // elsewhere.
                    checkThemBangF7 = WinSpreadProcess.GetDataFromExcelFileGroupF7(winFpSpread, winFpSpreadBK, WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex], xmlTree, DataLocationTaiBangKeRowStart, rowStartNext, themDuLieu, ref status);
                }));
                
                // After the group reader, any status aborts the import; otherwise combo values are
                // checked, the sheet is refreshed and layout is resumed before returning.
                if (checkThemBangF7)
                {
                    if (!String.IsNullOrEmpty(status))
                    {
                        winFpSpread.ResumeLayout();
                        string mes = status;
                        frmMessage frm = new frmMessage("", mes, "3", "1", "Thông báo");
                        frm.ShowDialog();
                        return;
                    }
                    ResetValueCombobox(winFpSpread);
                    // Hien thi thong tin len sheet
                    WinDoWorkEvent.FinishImportExcel(winFpSpread, WinSettings.ToKhaiInfo);
                    winFpSpread.ResumeLayout();
                    return;
                }
                // Normal path: reads the rows of table k from the workbook starting at
                // DataLocationTaiBangKeRowStart, stops at the marker rules applied by the reader,
                // and reports where the next table begins.
                if (!checkThemBangF7)
                    rowsValues = WinSpreadProcess.GetDataFromExcelFile(winFpSpreadBK,
                                            tableInfo.RowsInfo,
                                            DataLocationTaiBangKeRowStart, rowNameF7, out rowStartNext, out status);
                // An empty read is given one default row when the layout can supply one, so the
                // table keeps a blank row instead of being skipped.
                if (rowsValues != null && rowsValues.Count == 0)
                {
                    HTKKCMCRowValue rowValueDefault = GeneralFunctions.GetRowValueDefault(tableInfo.RowsInfo);
                    if (rowValueDefault != null)
                        rowsValues.Add(rowValueDefault);
                }
                // A bad cell stops the import before any grid rows are added for this table;
                // tables imported in earlier passes stay in place.
                if (!HTKKFormater.isNullString(status))
                {
                    winFpSpread.ResumeLayout();
                    string mes = "Dữ liệu bảng kê không đúng định dạng tại cell " + status;
                    frmMessage frm = new frmMessage("", mes, "3", "1", "Thông báo");
                    frm.ShowDialog();
                    return;
                }
                // Null, or still empty because no default row could be built, ends the method
                // without FinishImportExcel.
                if (rowsValues == null || rowsValues.Count == 0)
                {
                    return;
                }
                // For menu "B1", 90 000 rows or more bring up warning 0626; choosing Cancel there
                // stops before insertion.
                if (WinSettings.ToKhaiInfo.MenuID == "B1" && rowsValues.Count >= 90000)
                {
                    frmMessage frm1 = new frmMessage("0626", "6", "2", "Cảnh báo");
                    frm1.ShowDialog();
                    if (frm1.Cancel)
                    {
                        winFpSpread.ResumeLayout();
                        return;
                    }
                }
                long elapsedMs = StopWatcher.ElapsedMilliseconds;
                HTKKFile.LogRun(System.Reflection.MethodInfo.GetCurrentMethod().Name, "rowsValues - " + elapsedMs.ToString());
                StopWatcher.Reset();
                StopWatcher.Start();
                // Keys are sheet name followed by MenuID. When the current key is listed and the
                // table has more than 500 new rows, bulk binding and quick reindexing are used;
                // otherwise every cell is written one at a time.
                string sheetMenuId = "05-1BK-QTT-TNCN33" + ";" + "05-2BK-QTT-TNCN33" + ";" + "05-3BK-QTT-TNCN33" + ";" + "05-DS-TNCN39" + ";" + "BC26/AC68"
                    + ";" + "02TH95" + ";" + "01-1/BK-XSBHĐC31";

                // Grid insertion, run on the form's thread. Append mode adds rows below the
                // table's existing ones. Replace mode adds the new rows and removes the old ones,
                // then empties the model so binding starts at the template row.
                MethodInvoker insert = new MethodInvoker(delegate
                {
                    if (themDuLieu)
                    {
                        // In append mode a model holding one row that needs no validation is
                        // treated as the blank template row: one fewer row is inserted and that
                        // row is dropped from the model. Example: 1 blank row and 5 new rows give
                        // 4 inserted rows, and binding fills rows start to start + 4.
                        int emptyRow = 0;
                        if (tableInfo.RowsValues.Count == 1 && !GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, tableInfo.RowsValues.FirstOrDefault().RowValue.ToArray()))
                            emptyRow = 1;
                        // The span given runs from the template start to start + RowsValues.Count
                        // - 1, the rows the table already occupies; rowsValues.Count - emptyRow is
                        // how many to add.
                        WinSpreadProcess.InsertTableRows(winFpSpread.ActiveSheet,
                                                        tableInfo.Location.DataLocationTemplateRowStart, -1,
                                                        tableInfo.RowsValues.Count + tableInfo.Location.DataLocationTemplateRowStart - 1,
                                                        -1, rowsValues.Count - emptyRow, -1,
                                                        WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex]);
                        // Repeats the blank-row test after insertion and clears the model, so the
                        // merge below sees zero existing rows and binding begins at the template
                        // row.
                        if (tableInfo.RowsValues.Count == 1 && !GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, tableInfo.RowsValues.FirstOrDefault().RowValue.ToArray()))
                            tableInfo.RowsValues.Clear();
                    }
                    else
                    {
                        // Replace mode inserts all new rows, then RemoveDataRows removes the
                        // table's RowsValues.Count old rows from the template start.
                        WinSpreadProcess.InsertTableRows(winFpSpread.ActiveSheet,
                                                        tableInfo.Location.DataLocationTemplateRowStart, -1,
                                                        tableInfo.RowsValues.Count + tableInfo.Location.DataLocationTemplateRowStart - 1,
                                                        -1, rowsValues.Count, -1,
                                                        WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex]);
                        WinSpreadProcess.RemoveDataRows(winFpSpread.ActiveSheet, tableInfo.Location.DataLocationTemplateRowStart, tableInfo.RowsValues.Count, WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex]);
                        // With the model emptied, binding offsets start at zero and the merge
                        // below adds only the new rows.
                        tableInfo.RowsValues.Clear();
                        winFpSpread.TabStrip[winFpSpread.ActiveSheetIndex].BackColor = Color.White;
                    }
                });
                Invoke(insert);
                StopWatcher.Stop();
                elapsedMs = StopWatcher.ElapsedMilliseconds;
                HTKKFile.LogRun(System.Reflection.MethodInfo.GetCurrentMethod().Name, "InsertTableRows - " + elapsedMs.ToString());
                StopWatcher.Reset();
                StopWatcher.Start();

                // Bulk path for listed sheets with more than 500 rows: layout and recalculation
                // are suspended on the sheet and BindDataLarge writes the whole table index k at
                // once.
                SheetView activeSheet = winFpSpread.ActiveSheet;
                int tableIndex = k;
                if (sheetMenuId.Split(';').Contains(sInfo.SheetName + WinSettings.ToKhaiInfo.MenuID) && rowsValues.Count > 500)
                {
                    activeSheet.FpSpread.SuspendLayout();
                    activeSheet.AutoCalculation = false;
                    WinSpreadProcess.BindDataLarge(activeSheet, sInfo, tableIndex, rowsValues);
                }
                else
                {
                    // Cell count comes from the table layout; each row value array is indexed in
                    // the same order as RowsInfo.Cells.
                    int tableInfoRowsInfoCellsCount = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k].RowsInfo.Cells.Count;
                    int m, n;
                    for (m = 0; m < rowsValues.Count; m++)
                    {
                        for (n = 0; n < tableInfoRowsInfoCellsCount; n++)
                        {
                            try
                            {
                                // Control type "16" values are normalised before binding. If the
                                // cell's DefaultValue has no comma, commas and dots are stripped,
                                // so "1,234.00" becomes "123400". If it has a comma, only "%" is
                                // removed, so "12,5%" becomes "12,5". The new value is written
                                // back into rowsValues, so the model gets the same text.
                                if (tableInfo.RowsInfo.Cells[n].Controltype == "16" && tableInfo.RowsInfo.Cells[n].DefaultValue.IndexOf(",") < 0)
                                    rowsValues[m].RowValue[n] = rowsValues[m].RowValue[n].Replace(",", "").Replace(".", "");
                                else if (tableInfo.RowsInfo.Cells[n].Controltype == "16" && tableInfo.RowsInfo.Cells[n].DefaultValue.IndexOf(",") >= 0 && rowsValues[m].RowValue[n].Contains("%"))
                                {
                                    rowsValues[m].RowValue[n] = rowsValues[m].RowValue[n].Replace("%", "");
                                }
                                // Grid row is template start + row index + existing model rows.
                                // Example: start 10 with 3 rows kept in append mode puts new row 0
                                // at row 13.
                                WinSpreadProcess.ResetColorCellDefault(winFpSpread.ActiveSheet,
                                                                       tableInfo.RowsInfo.Cells[n].Validate.ColorDefault,
                                                                       tableInfo.Location.DataLocationTemplateRowStart +
                                                                       m + tableInfo.RowsValues.Count,
                                                                       tableInfo.RowsInfo.Cells[n].CellTemplate.ColIndex);
                                // Writes the value using the cell's control type; column index
                                // comes from the cell template, the same column used for the
                                // colour reset above.
                                WinSpreadProcess.fpSpBindDataCell(winFpSpread.ActiveSheet,
                                                                  tableInfo.Location.DataLocationTemplateRowStart +
                                                                  m + tableInfo.RowsValues.Count,
                                                                  tableInfo.RowsInfo.Cells[n].CellTemplate.ColIndex,
                                                                  tableInfo.RowsInfo.Cells[n].Controltype,
                                                                  rowsValues[m].RowValue[n]);
                                // Menu "68" gets an extra format pass for each imported cell.
                                if (WinSettings.MenuID == "68")
                                    WinDoWorkEvent.CellFormatImport(winFpSpread, winFpSpread.ActiveSheetIndex, tableInfo.Location.DataLocationTemplateRowStart + m + tableInfo.RowsValues.Count, tableInfo.RowsInfo.Cells[n].CellTemplate.ColIndex);
                            }
                            catch (Exception ex)
                            {
                                // A failing cell is logged and binding continues with the next
                                // cell, so one bad value does not stop the table.
                                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                            }

                        }
                    }
                }

                // Recalculation on the active sheet returns once the table is bound; the next pass
                // turns it off again inside the reader's Invoke.
                winFpSpread.ActiveSheet.AutoCalculation = true;
                StopWatcher.Stop();
                elapsedMs = StopWatcher.ElapsedMilliseconds;
                HTKKFile.LogRun(System.Reflection.MethodInfo.GetCurrentMethod().Name, "fpSpBindDataCell - " + elapsedMs.ToString());
                StopWatcher.Reset();
                StopWatcher.Start();
                // With more than one existing row, the new rows go before the last model row;
                // otherwise they are appended. Example: A, B, C plus X, Y gives A, B, X, Y, C.
                if (tableInfo.RowsValues.Count > 1)
                    tableInfo.RowsValues.InsertRange(tableInfo.RowsValues.Count - 1, rowsValues);
                else
                    tableInfo.RowsValues.InsertRange(tableInfo.RowsValues.Count, rowsValues);
                // The elapsed value logged here is the one read after binding, because the watch
                // has only just been restarted.
                HTKKFile.LogRun(System.Reflection.MethodInfo.GetCurrentMethod().Name, "InsertRange - " + elapsedMs.ToString());
                StopWatcher.Stop();
                elapsedMs = StopWatcher.ElapsedMilliseconds;
                StopWatcher.Reset();
                StopWatcher.Start();

                // Listed sheets with more than 500 new rows use the quick reindex with the final
                // row count; all others use the full template reindex.
                if (sheetMenuId.Split(';').Contains(WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].SheetName + WinSettings.ToKhaiInfo.MenuID) && rowsValues.Count > 500)
                {
                    WinSpreadProcess.fpSpQuickReindexingTableTemplate(winFpSpread.ActiveSheet, tableInfo, tableInfo.RowsValues.Count);
                    HTKKFile.LogRun(System.Reflection.MethodInfo.GetCurrentMethod().Name, "fpSpReindexingTableTemplate - " + elapsedMs.ToString());
                }
                else
                {
                    WinSpreadProcess.fpSpReindexingTableTemplate(winFpSpread.ActiveSheet, tableInfo);
                    HTKKFile.LogRun(System.Reflection.MethodInfo.GetCurrentMethod().Name, "fpSpReindexingTableTemplate - " + elapsedMs.ToString());
                }

                StopWatcher.Stop();
                elapsedMs = StopWatcher.ElapsedMilliseconds;
                HTKKFile.LogRun(System.Reflection.MethodInfo.GetCurrentMethod().Name, "Stop   import - " + DateTime.Now.ToString("hh:mm:ss"));
                // Advance rules. Menus "95" and "68" go from table 0 to table 1 when there is a
                // next table. Branches that only increment k without continue still loop, because
                // nothing else follows in the loop body; only the final else's break ends the
                // loop.
                if (WinSettings.MenuID == "95" && k == 0)
                {
                    if (k < WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1)
                    {
                        k++;
                        continue;
                    }
                }
                // Menus "M6" and "O8" move from table 0 to 1 only when the sheet has at least
                // three tables (0 < Count - 2).
                if ((WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8") && k == 0)
                {
                    if (k < WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 2)
                    {
                        k++;
                        continue;
                    }
                }
                // Menu "68" moves from table 0 to table 1 when a second table exists; after table
                // 1 it reaches the final break.
                if (WinSettings.MenuID == "68" && k == 0)
                {
                    if (k < WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1)
                    {
                        k++;
                        continue;
                    }
                }
                // Menu "79" on sheet model index 1 steps from k 0 to 3, reading four tables; at k
                // 3 it falls through to the else chain and stops there.
                if (WinSettings.MenuID == "79")
                {
                    if (sInfo.SheetIndex == 1)
                    {
                        if (k == 0)
                        {
                            k++;
                            continue;
                        }
                        if (k == 1)
                        {
                            k++;
                            continue;
                        }
                        if (k == 2)
                        {
                            k++;
                            continue;
                        }
                    }
                }
                // Menus "T8", "R5", "P6", "X7", "P2" and "X6" read every table in order,
                // continuing from the row where the previous one ended.
                if (WinSettings.MenuID == "T8" || WinSettings.MenuID == "R5")
                {
                    if (k < WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1)
                    {
                        k++;
                        continue;
                    }
                }
                if (WinSettings.MenuID == "P6")
                {
                    if (k < WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1)
                    {
                        k++;
                        rowNameF7 = "II";
                        continue;
                    }
                }
                if (WinSettings.MenuID == "X7")
                {
                    if (k < WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1)
                    {
                        k++;
                        rowNameF7 = "II,Tiểu mục 1099 - Thuế thu nhập doanh nghiệp khác";
                        continue;
                    }
                }
                if (WinSettings.MenuID == "P2")
                {
                    if (k < WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1)
                    {
                        k++;
                        continue;
                    }
                }
                if (WinSettings.MenuID == "X6")
                {
                    if (k < WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1)
                    {
                        k++;
                        continue;
                    }
                }
                // Fixed upper limits: "31" and "U7" read tables 0 to 2, "G8" and "R4" tables 0 to
                // 3, "X8" tables 0 to 4, each with the "Tổng cộng" marker.
                if (WinSettings.MenuID == "31" && k < 2)
                {
                    k++;
                    rowNameF7 = "Tổng cộng";
                }
                else if (WinSettings.MenuID == "G8" && k < 3)
                {
                    k++;
                    rowNameF7 = "Tổng cộng";
                }
                else if (WinSettings.MenuID == "R4" && k < 3)
                {
                    k++;
                    rowNameF7 = "Tổng cộng";
                }
                else if (WinSettings.MenuID == "X8" && k < 4)
                {
                    k++;
                    rowNameF7 = "Tổng cộng";
                }
                else if (WinSettings.MenuID == "U7" && k < 2)
                {
                    k++;
                    rowNameF7 = "Tổng cộng";
                }
                else
                {
                    //MauN7BK_XXN_NCCNN_KK_TNCN
                    if (WinSettings.MenuID == "N7" && winFpSpread.ActiveSheetIndex == 1)
                    {
                        if (k < WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1)
                        {
                            k++;
                            rowNameF7 = "II. Thông tin chung nhà cung cấp nước ngoài";
                            continue;
                        }
                    }

                    // Menu "Q8" on sheet 2 steps back one row before table 1, so that table's read
                    // starts one row above where table 0's block ended.
                    if (WinSettings.MenuID == "Q8" && winFpSpread.ActiveSheetIndex == 2)
                    {
                        if (k <  WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1)
                        {
                            k++;
                            rowNameF7 = "II. MÁY MÓC, THIẾT BỊ";
                            if(k == 1) rowStartNext = rowStartNext - 1;
                            continue;
                        }
                    }

                    //MauN7BK_XXN_NCCNN_KK_TNCN
                    if (WinSettings.MenuID == "N7" && winFpSpread.ActiveSheetIndex == 3)
                    {
                        if (k < WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1)
                        {
                            k++;
                            rowNameF7 = "II. Thông tin tài khoản nhà cung cấp nước ngoài";
                            continue;
                        }
                    }

                    if (WinSettings.MenuID == "L4" && k < 2)
                    {
                        k++;
                        rowNameF7 = "II,III";
                    }
                    else
                    {
                        if (WinSettings.MenuID == "03")
                        {
                            if (k == 0)
                            {
                                k++;
                                rowNameF7 = "aa";
                                continue;
                            }
                            if (k == 1)
                            {
                                k++;
                                rowNameF7 = "bb";
                                continue;
                            }
                            if (k == 2)
                            {
                                k++;
                                rowNameF7 = "cc";
                                continue;
                            }
                            if (k == 3)
                            {
                                k++;
                                rowNameF7 = "dd";
                                continue;
                            }
                            if (k == 4)
                            {
                                k++;
                                rowNameF7 = "ee";
                                continue;
                            }
                            if (k == 5)
                            {
                                k++;
                                rowNameF7 = "ff";
                                continue;
                            }
                            if (k == 6)
                            {
                                k++;
                                rowNameF7 = "gg";
                                continue;
                            }
                            if (k == 7)
                            {
                                k++;
                                rowNameF7 = "hh";
                                continue;
                            }
                        }
                        // Menu "L8" reads tables 0 to 5; before table 1 the start moves 5 rows
                        // past the end of table 0.
                        if (WinSettings.MenuID == "L8" && k < 5)
                        {
                            k++;
                            rowNameF7 = "Tổng cộng,I,II,III,IV,V";
                            if (k == 1)
                            {
                                // Example: if table 0 ended at row 40, table 1 is read from row
                                // 45.
                                rowStartNext = rowStartNext + 5;                                
                            }
                        }                        
                        else if(WinSettings.MenuID == "99" && k < 3 && winFpSpread.ActiveSheetIndex ==3)
                        {
                            k++;
                            rowNameF7 = "aa,bb,cc";
                        }
                        else if (WinSettings.MenuID == "D1" && k == 0 && winFpSpread.ActiveSheetIndex == 7)
                        {
                            k++;
                            rowNameF7 = "II. Hàng hóa, dịch vụ bán ra trong kỳ";
                        }
                        else if (WinSettings.MenuID == "Z5" && k == 0 && winFpSpread.ActiveSheetIndex == 6)
                        {
                            k++;
                            rowNameF7 = "II. Hàng hóa, dịch vụ bán ra trong kỳ";
                        }
                        else if(WinSettings.MenuID == "P7" && (k == 1 || k == 2))
                        {
                            k++;
                        }
                        else if (WinSettings.MenuID == "Q5" && k < 20)
                        {
                            // Menu "Q5" skips table 4: from k 3 it jumps to 5. Sequence 0, 1, 2,
                            // 3, 5 … 20, ending after table 20 because k 20 fails k < 20.
                            if (k == 3)
                                k++;
                            k++;
                        }
                        else if (WinSettings.MenuID == "Y8" && k == 1)
                        {
                            // Menu "Y8" continues from table 1 to table 2, and rowStartNext 0
                            // makes table 2 read from its own configured start row.
                            k++;
                            rowStartNext = 0;
                        }
                        else
                        {
                            
                            // Any menu and index pair not matched above ends the import after the
                            // current table.
                            break;
                        }
                    }
                }
            }
            // Recalculation is set here for sheet 0; the active sheet's was already turned back on
            // after each table was bound.
            winFpSpread.Sheets[0].AutoCalculation = true;
            // Combo cells are checked only after all tables are in place, so every imported row is
            // covered.
            ResetValueCombobox(winFpSpread);
            // Hien thi thong tin len sheet
            WinDoWorkEvent.FinishImportExcel(winFpSpread, WinSettings.ToKhaiInfo);
            // Final log line marking the end of the whole import.
            HTKKFile.LogRun(System.Reflection.MethodInfo.GetCurrentMethod().Name, "All Done - " + DateTime.Now.ToString("hh:mm:ss"));
        }
        /// <summary>
        /// Checks code-and-name pairs of combo cells on the active sheet against their lists, using
        /// rules from ValidCombobox.xml for the current menu and sheet. For dynamic items, each row
        /// of the matching table is checked, and a pair that fails isValidMa is cleared in both
        /// cells. Errors are logged, per item and for the whole method.
        /// </summary>
        private void ResetValueCombobox(FpSpread winFpSpread)
        {
            try
            {
                // Sheet index read once; the rule file matches items against it and against
                // WinSettings.MenuID.
                int sheetActive = winFpSpread.ActiveSheetIndex;
                string value = "";
                string valueM = "";
                string check = "";
                int intsheetIndex = 0;
                string dynamic = "";
                string pathTableCheck = "";
                string pathCtToKhaiCheck = "";
                string pathCtMaToKhaiCheck = "";

                HTKKCMCSheetInfo sInfo = WinSettings.ToKhaiInfo.SheetInfos[sheetActive];
                XmlDocument xmlDoc = new XmlDocument();
                // With no XmlResolver the document loads without resolving external DTDs or
                // entities.
                xmlDoc.XmlResolver = null;
                // Relative path, resolved against the process's current directory; a missing file
                // throws and is logged by the outer catch.
                xmlDoc.Load("ValidCombobox.xml");

                // Each Item under a Section is one rule; with none found the method returns
                // without touching the sheet.
                XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/Sections/Section/Items/Item");
                if (xmlNodeList == null || xmlNodeList.Count == 0)
                    return;
                foreach (XmlNode item in xmlNodeList)
                {
                    try
                    {
                        // Missing attributes become empty strings, or -1 for SheetIndex, and -1
                        // never equals a real sheet index.
                        dynamic = item.Attributes["Dynamic"] != null ? item.Attributes["Dynamic"].Value.Trim() : "";
                        // A non-numeric SheetIndex throws in Convert.ToInt32; the per-item catch
                        // logs it and the loop moves to the next item.
                        intsheetIndex = item.Attributes["SheetIndex"] != null ? Convert.ToInt32(item.Attributes["SheetIndex"].Value.Trim()) : -1;
                        check = item.Attributes["ID"] != null ? item.Attributes["ID"].Value.Trim() : "";
                        pathCtToKhaiCheck = item.Attributes["CtPath"] != null ? item.Attributes["CtPath"].Value.Trim() : "";
                        pathCtMaToKhaiCheck = item.Attributes["CtPathMa"] != null ? item.Attributes["CtPathMa"].Value.Trim() : "";
                        pathTableCheck = item.Attributes["TablePath"] != null ? item.Attributes["TablePath"].Value.Trim() : "";
                        // Both the menu ID and the active sheet must match before any cell is
                        // read.
                        if (check.Equals(WinSettings.MenuID) && intsheetIndex == sheetActive)
                        {
                            // Dynamic "0" refers to a static cell found by CtPath; its text is
                            // read from the one-based row and column of CellSelectedValue, minus
                            // one.
                            if (dynamic.Equals("0"))
                            {
                                HTKKCMCCellInfo cell = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cia)
                                {
                                    return cia.Path.Equals(pathCtToKhaiCheck);
                                });
                                if (cell != null)
                                {
                                    value = winFpSpread.ActiveSheet.Cells[cell.CellSelectedValue.RowIndex - 1, cell.CellSelectedValue.ColIndex - 1].Text;
                                }
                            }
                            else
                            {
                                // Only tables whose TablePath equals the rule's TablePath are
                                // checked; the rest are skipped.
                                for (int i = 0; i < sInfo.Tables.Count; i++)
                                {
                                    HTKKCMCTableInfo table = sInfo.Tables[i];
                                    if (pathTableCheck.Equals(table.TablePath))
                                    {
                                        HTKKCMCDataLocation location = table.Location;
                                        HTKKCMCRowInfo rowInfo = table.RowsInfo;
                                        int start = location.DataLocationTemplateRowStart;
                                        List<HTKKCMCRowValue> rowValues = table.RowsValues;
                                        // One pass per model row; grid row is template start + j -
                                        // 1, which requires RowsValues to line up with the rows on
                                        // the sheet.
                                        for (int j = 0; j < rowValues.Count; j++)
                                        {

                                            // The two lookups do not depend on j, so every row
                                            // gets the same pair of cells.
                                            HTKKCMCTableCellInfo cellCheck = rowInfo.Cells.Find(delegate (HTKKCMCTableCellInfo cell)
                                                {
                                                    return cell.Path.Equals(pathCtToKhaiCheck);
                                                });
                                            HTKKCMCTableCellInfo cellCheckMa = rowInfo.Cells.Find(delegate(HTKKCMCTableCellInfo cell)
                                                {
                                                    return cell.Path.Equals(pathCtMaToKhaiCheck);
                                                });
                                            if (cellCheck != null)
                                            {
                                                // Without CtPathMa the cell's text is only read into
                                                // value, from the column named by
                                                // indexColumnSelectedValue; no cell is changed.
                                                if (pathCtMaToKhaiCheck.Equals(""))
                                                {
                                                    value = winFpSpread.ActiveSheet.Cells[start + j - 1, HTKKFile.ColumnLettersToIndex(cellCheck.indexColumnSelectedValue) - 1].Text;
                                                }
                                                else
                                                {
                                                    // With CtPathMa the code comes from the CtPathMa
                                                    // cell and the name from the CtPath cell. If no
                                                    // layout cell matches CtPathMa, this line throws and
                                                    // the per-item catch logs it.
                                                    value = winFpSpread.ActiveSheet.Cells[start + j - 1, cellCheckMa.CellTemplate.ColIndex - 1].Text;
                                                    valueM = winFpSpread.ActiveSheet.Cells[start + j - 1, cellCheck.CellTemplate.ColIndex - 1].Text;
                                                    // The check uses the name cell's control type to
                                                    // pick the list.
                                                    if (!isValidMa(value, valueM, cellCheck.Controltype))
                                                    {
                                                        // Both cells are emptied together, so a code is
                                                        // never left paired with a name from another entry.
                                                        winFpSpread.ActiveSheet.Cells[start + j - 1, cellCheckMa.CellTemplate.ColIndex - 1].Text = "";
                                                        winFpSpread.ActiveSheet.Cells[start + j - 1, cellCheck.CellTemplate.ColIndex - 1].Text = "";
                                                    }

                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Logs this item's error; the remaining items are still processed.
                        HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, e);
                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Returns true when code ma and name ten form a pair in the list chosen by controlType.
        /// Most types look up ma and compare the stored name; "3" and "76" look up by name instead.
        /// For "76", "73", "56", "93", "98", "106", "108" and "67", only the text before the first
        /// hyphen is compared. Unknown types and exceptions return true, so the pair is kept.
        /// </summary>
        private bool isValidMa(string ma, string ten, string controlType)
        {
            try
            {
                // Stays false for every known type that finds no match; the true outcomes return
                // directly.
                bool flag = false;
                // This empty dictionary is replaced in every branch that matches a type.
                Dictionary<string, string> DMMaDictionary = new Dictionary<string, string>();
                string DMTen;
                // Contract list: ma is the key and the stored value must equal ten exactly; a
                // missing key or any difference yields false.
                if (controlType.Equals("68"))
                {
                    DMMaDictionary = WinSpreadProcess.GetDanhMuc("GetDMHopDong1");
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (ten.Equals(DMTen))
                                return true;
                        }
                    }
                }
                else if (controlType.Equals("44"))
                {
                    DMMaDictionary = WinSpreadProcess.GetDanhMuc("GetDMMucDich");
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (ten.Equals(DMTen))
                                return true;
                        }
                    }
                }
                else if (controlType.Equals("45"))
                {
                    DMMaDictionary = WinSpreadProcess.GetDanhMuc("GetDMTrangThai");
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (ten.Equals(DMTen))
                                return true;
                        }
                    }
                }
                else if (controlType.Equals("3"))
                {
                    // Type "3" is reversed: ten is the key and the stored value must equal ma.
                    DMMaDictionary = HTKKWinDictionaryDiaDanh.QuanHe;
                    if (DMMaDictionary != null)
                    {
                        // A null list, or a name not in it, leaves the result false and the cells
                        // are cleared.
                        if (DMMaDictionary.TryGetValue(ten, out DMTen))
                        {
                            if (ma.Equals(DMTen))
                                return true;
                        }
                    }
                }
                else if (controlType.IndexOf("DC_") > -1)
                {
                    // Any type containing "DC_" loads the shared list named by the control type
                    // itself and compares ma to ten.
                    DMMaDictionary = WinSpreadProcess.GetDMDungChung(controlType);
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (ten.Equals(DMTen))
                                return true;
                        }
                    }
                }
                else if (controlType.Equals("87"))
                {
                    DMMaDictionary = WinSpreadProcess.DMNnkdNtnn();
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (ten.Equals(DMTen))
                                return true;
                        }
                    }
                }
                else if (controlType.Equals("76"))
                {
                    // Type "76" looks up ten, then compares ma with the trimmed text before the
                    // first hyphen in the stored value. Example: "A1 - Alpha" gives "A1".
                    DMMaDictionary = WinSpreadProcess.GetDanhMuc("GetDMHoaDonDT");
                    if (DMMaDictionary != null)
                    {
                        // An empty stored value matches nothing, so the pair is reported as
                        // invalid.
                        if (DMMaDictionary.TryGetValue(ten, out DMTen))
                        {
                            if (DMTen != "")
                            {
                                // Only index 0 of the split is used; a stored value without a
                                // hyphen is compared whole.
                                string[] arrayBK = DMTen.Split('-');
                                string Ma = arrayBK[0].Trim();
                                if (ma.Equals(Ma))
                                    return true;
                            }
                        }
                    }

                }
                else if (controlType.Equals("73"))
                {
                    // Types "73", "56", "93", "98", "106", "108" and "67" look up ma and compare
                    // ten with the trimmed text before the first hyphen. Example: stored "Alpha -
                    // x" matches ten "Alpha"; a name that itself contains a hyphen cannot match.
                    DMMaDictionary = WinSpreadProcess.DMLoaiTienTe();
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (DMTen != "")
                            {
                                // Trim removes the spaces around the hyphen, so "Alpha - x" yields
                                // "Alpha".
                                string[] arrayBK = DMTen.Split('-');
                                string Ten = arrayBK[0].Trim();
                                if (ten.Equals(Ten))
                                    return true;
                            }
                        }
                    }
                }
                else if (controlType.Equals("56"))
                {
                    DMMaDictionary = WinSpreadProcess.GetDMQuocGia();
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (DMTen != "")
                            {
                                string[] arrayBK = DMTen.Split('-');
                                string Ten = arrayBK[0].Trim();
                                if (ten.Equals(Ten))
                                    return true;
                            }
                        }
                    }
                }
                else if (controlType.Equals("93"))
                {
                    DMMaDictionary = WinSpreadProcess.GetDMNganHang();
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (DMTen != "")
                            {
                                string[] arrayBK = DMTen.Split('-');
                                string Ten = arrayBK[0].Trim();
                                if (ten.Equals(Ten))
                                    return true;
                            }
                        }
                    }
                }
                else if (controlType.Equals("98"))
                {
                    DMMaDictionary = WinSpreadProcess.GetDMNganHangKBNN();
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (DMTen != "")
                            {
                                string[] arrayBK = DMTen.Split('-');
                                string Ten = arrayBK[0].Trim();
                                if (ten.Equals(Ten))
                                    return true;
                            }
                        }
                    }
                }
                else if (controlType.Equals("106"))
                {
                    DMMaDictionary = WinSpreadProcess.GetDMDynamic("DM_NganHang_Moi.xml");
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (DMTen != "")
                            {
                                string[] arrayBK = DMTen.Split('-');
                                string Ten = arrayBK[0].Trim();
                                if (ten.Equals(Ten))
                                    return true;
                            }
                        }
                    }
                }
                else if (controlType.Equals("108"))
                {
                    DMMaDictionary = WinSpreadProcess.GetDMDynamic("DM_CQHQ.xml");
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (DMTen != "")
                            {
                                string[] arrayBK = DMTen.Split('-');
                                string Ten = arrayBK[0].Trim();
                                if (ten.Equals(Ten))
                                    return true;
                            }
                        }
                    }
                }
                else if (controlType.Equals("67"))
                {
                    DMMaDictionary = WinSpreadProcess.GetDMQuocTichFull();
                    if (DMMaDictionary != null)
                    {
                        if (DMMaDictionary.TryGetValue(ma, out DMTen))
                        {
                            if (DMTen != "")
                            {
                                string[] arrayBK = DMTen.Split('-');
                                string Ten = arrayBK[0].Trim();
                                if (ten.Equals(Ten))
                                    return true;
                            }
                        }
                    }
                } else
                {
                    // Control types outside these lists are not checked and always count as valid.
                    return true;
                }
                // Reached only when a known type found no matching pair.
                return flag;
            }
            catch (Exception e)
            {
                // A failure to load or read a list keeps the cells unchanged rather than clearing
                // them.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, e);
                return true;
            }
        }

        /// <summary>
        /// Click handler that runs the import under a progress form, restores the sheet and closes
        /// the dialog. Both success and failure end with layout resumed and the form closed.
        /// </summary>
        private void btnTaiDuLieu_Click(object sender, EventArgs e)
        {
            try
            {
                // The start time goes to the run log before any work is done.
                HTKKFile.LogRun("start tai bang ke", DateTime.Now.ToString("hh:mm:ss"));
                // Recalculation and layout are turned off here; the loaders resume layout on their
                // early exits.
                winFpSpread.ActiveSheet.AutoCalculation = false;
                winFpSpread.SuspendLayout();
                // The progress form runs form_DoWorkTaiBangKe through its DoWork event, with false
                // as the argument.
                ProgressForm form = new ProgressForm("Đang tải dữ liệu...");
                form.Argument = false;
                form.DoWork += new ProgressForm.DoWorkEventHandler(form_DoWorkTaiBangKe);
                // StartForm starts the progress form; the lines after it restore recalculation and
                // refresh the grid.
                WinSpreadProcess.StartForm(form);
                // The calculation is off only while loading; a refused list returns without
                // turning it back on.
                winFpSpread.ActiveSheet.AutoCalculation = true;
                // Object values are refreshed with an empty map only after a general import; both
                // large-data paths skip it.
                if (WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].TaiDuLieuLon != "1" && WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].TaiDuLieuRatLon != "1")
                    WinDoWorkEvent.UpdateObjectValue(winFpSpread, new Dictionary<int, int>());
                if(WinSettings.MenuID == "M4")
                {
                    // For M4 every sheet's template is reindexed against its own sheet after
                    // loading.
                    int sheetIdx = 0;
                    // sheetIdx pairs each sheet model with the spread sheet at the same position,
                    // so SheetInfos must follow the order of winFpSpread.Sheets.
                    foreach(HTKKCMCSheetInfo s in WinSettings.ToKhaiInfo.SheetInfos)
                         GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[sheetIdx++], s);
                }
                // Layout is resumed once all steps are done, then the progress form is disposed
                // and the dialog closes.
                winFpSpread.ResumeLayout();
                form.Dispose();
                this.Close();
            }
            catch (Exception ex)
            {
                // On an exception layout is still resumed so the grid repaints; the error is
                // logged and the dialog closes.
                winFpSpread.ResumeLayout();
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                this.Close();
            }
        }

        /// <summary>
        /// The Load handler has no body; the form needs nothing beyond the constructor's setup.
        /// </summary>
        private void frmWinHTKKOpenFile_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Tells the parent window that this child form closed, via FormProcess.ChildFormClosed
        /// with the parent's child panel; a failure there is only logged.
        /// </summary>
        private void frmWinHTKKOpenFile_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                FormProcess.ChildFormClosed(WinSettings.myWinToKhai, WinSettings.myWinToKhai.panelChild);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Very-large loader. In replace mode it first reloads the sheet model from the data file;
        /// it then reads the whole workbook into the model with GetDataFromExcelLarge1 and
        /// renumbers the rows, all on the form's thread. No grid rows are inserted here; display is
        /// left to FinishImportExcel.
        /// </summary>
        private void TaiDuLieuRatLon(FpSpread winFpSpread, string fileName, bool themDuLieu)
        {
            string status = "";
            // Lay Sheet Active
            int sheetActive = winFpSpread.ActiveSheetIndex;
            HTKKCMCSheetInfo sInfo = WinSettings.ToKhaiInfo.SheetInfos[sheetActive];
            // Replace mode swaps in a fresh sheet model from GetDataFromDatafileLarge, and sInfo
            // is re-read so later steps work on the new object.
            if (!themDuLieu)
            {
                WinSettings.ToKhaiInfo.SheetInfos[sheetActive] = WinFnProcess.GetDataFromDatafileLarge(sheetActive, true);
                sInfo = WinSettings.ToKhaiInfo.SheetInfos[sheetActive];
            }
            // Danh sach table cua sheet
            List<HTKKCMCTableInfo> tables = sInfo.Tables;

            // Off-screen spread for the workbook, as in the other loaders; only its first sheet is
            // read.
            FpSpread winFpSpreadBK = new FpSpread();
            winFpSpreadBK.BeginInit();
            winFpSpread.Name = "winFpSpreadBK";
            winFpSpreadBK.EndInit();

            try
            {
                // Open failures and exceptions give message 0105; exceptions are also logged.
                Stream stream = new FileStream(fileName, FileMode.Open);
                bool isOpen = winFpSpreadBK.OpenExcel(stream, ExcelOpenFlags.DataOnly);
                stream.Close();
                if (!isOpen)
                {
                    winFpSpread.ResumeLayout();
                    frmMessage frm = new frmMessage("0105", "3", "1", "Thông báo");
                    frm.ShowDialog();
                    return;
                }
            }
            catch (Exception ex)
            {
                winFpSpread.ResumeLayout();
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0105", "3", "1", "Thông báo");
                frm.ShowDialog();
                return;
            }

            // The workbook's first sheet is the source for every table.
            winFpSpreadBK.ActiveSheetIndex = 0;

            // All model changes and the final display run inside one Invoke on the form's thread.
            Invoke(new MethodInvoker(delegate
            {
                // Replace mode empties every table, so only workbook rows remain.
                if (!themDuLieu)
                {
                    foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                    {
                        tableInfo.RowsValues.Clear();
                    }
                }
                // In append mode a table holding one row with no new data is treated as blank and
                // emptied, so it is not kept ahead of the imported rows.
                foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                {
                    if (tableInfo.RowsValues.Count == 1)
                    {
                        bool flag = GeneralFunctions.checkHaveNewDataOfTable(tableInfo.RowsInfo, tableInfo.RowsValues[0].RowValue);
                        if (!flag)
                            tableInfo.RowsValues.Clear();
                    }
                }

                // The reader returns the filled sheet model, assigned back to the local sInfo;
                // status names the first bad cell.
                sInfo = WinSpreadProcess.GetDataFromExcelLarge1(winFpSpreadBK, sInfo, ref status);
                // A bad cell stops the import with a message that names the cell and adds guidance
                // text.
                if (!HTKKFormater.isNullString(status))
                {
                    winFpSpread.ResumeLayout();
                    string mes = "Dữ liệu bảng kê không đúng định dạng tại cell " + status + "\r\nĐề nghị NNT vào sheet HDSD trên bảng kê excel để xem lại định dạng đúng";
                    frmMessage frm = new frmMessage("", mes, "3", "1", "Thông báo");
                    frm.ShowDialog();
                    return;
                }
                // Tables the workbook left empty get one default row so they still show a row.
                foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                {
                    if (tableInfo.RowsValues.Count == 0)
                    {
                        HTKKCMCRowValue rowValue = GeneralFunctions.GetRowValueDefault(tableInfo.RowsInfo);
                        tableInfo.RowsValues.Add(rowValue);
                    }
                }
                // Danh lai so thu tu
                foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
                {
                    // Column 0 of every row is renumbered from 1 in model order. Example: three
                    // rows become "1", "2", "3", appended rows included.
                    int stt = 1;
                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        // Writes into RowValue index 0; each row value array must have at least
                        // one entry.
                        tableInfo.RowsValues[j].RowValue[0] = stt.ToString();
                        stt++;
                    }
                }
                // Hien thi thong tin len sheet
                WinDoWorkEvent.FinishImportExcel(winFpSpread, WinSettings.ToKhaiInfo);
            }));
        }
        /// <summary>
        /// Collapses every table on the active grid sheet to its template row, last table first,
        /// and shifts lower tables, footers and static cells up. It matches the collapse loops in
        /// TaiDuLieuLon, but it leaves RowsValues unchanged.
        /// </summary>
        private void xoaDuLieuSview(HTKKCMCSheetInfo sInfo)
        {
            // Reverse order keeps the start rows of tables not yet handled valid while rows above
            // them are removed.
            for (int i = sInfo.Tables.Count - 1; i >= 0; i--)
            {

                HTKKCMCTableInfo tableInfo = sInfo.Tables[i];
                int DataLocationTaiBangKeRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;
                // Uses this form's own winFpSpread field, since this method has no spread
                // parameter.
                GeneralFunctions.RemoveRowOnSView(winFpSpread.ActiveSheet, tableInfo.Location.DataLocationTemplateRowStart, tableInfo.RowsValues.Count - 1);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.Location.DataLocationTemplateRowStart > DataLocationTaiBangKeRowStart)
                        table.Increment((tableInfo.RowsValues.Count - 1) * -1);
                }
                // Footer - offset footers
                if (tableInfo.Footer != null && tableInfo.Footer.StaticCells.Count > 0)
                {
                    tableInfo.IncrementFooter(DataLocationTaiBangKeRowStart, (tableInfo.RowsValues.Count - 1) * -1);
                }
                // <editor-fold desc="Static Cells - offset cells">
                sInfo.IncrementStaticCell(DataLocationTaiBangKeRowStart, (tableInfo.RowsValues.Count - 1) * -1);
                // </editor-fold>

            }
        }

        /// <summary>
        /// Checked means append: the loaders keep the existing rows and add the new ones after
        /// them.
        /// </summary>
        private System.Windows.Forms.RadioButton rdThemDuLieu;
        /// <summary>
        /// Starts checked (see InitializeComponent), so replace mode is the default; it is read
        /// only through rdThemDuLieu.Checked being false.
        /// </summary>
        private System.Windows.Forms.RadioButton rdThemXoaDuLieuDaCo;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Holds the workbook path from the browse dialog or typed by the user; the worker reads
        /// its Text when the import starts.
        /// </summary>
        private System.Windows.Forms.TextBox txtFileNameLoading;
        private System.Windows.Forms.Button btnDong;
        private System.Windows.Forms.Button btnTaiDuLieu;
        private System.Windows.Forms.Button btnBrow;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Container for designer components; Dispose releases it when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container only for explicit disposal, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the borderless, centred dialog without a control box. It sets replace mode as the
        /// default choice and wires the browse, load and close buttons as well as the FormClosed
        /// and Load handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWinHTKKOpenFile));
            this.rdThemDuLieu = new System.Windows.Forms.RadioButton();
            this.rdThemXoaDuLieuDaCo = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnBrow = new System.Windows.Forms.Button();
            this.txtFileNameLoading = new System.Windows.Forms.TextBox();
            this.btnDong = new System.Windows.Forms.Button();
            this.btnTaiDuLieu = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // rdThemDuLieu
            // 
            this.rdThemDuLieu.AutoSize = true;
            this.rdThemDuLieu.Location = new System.Drawing.Point(7, 7);
            this.rdThemDuLieu.Name = "rdThemDuLieu";
            this.rdThemDuLieu.Size = new System.Drawing.Size(172, 17);
            this.rdThemDuLieu.TabIndex = 0;
            this.rdThemDuLieu.Text = "Thêm dữ liệu vào dữ liệu đã có";
            this.rdThemDuLieu.UseVisualStyleBackColor = true;
            // 
            // rdThemXoaDuLieuDaCo
            // 
            this.rdThemXoaDuLieuDaCo.AutoSize = true;
            this.rdThemXoaDuLieuDaCo.Checked = true;
            this.rdThemXoaDuLieuDaCo.Location = new System.Drawing.Point(7, 30);
            this.rdThemXoaDuLieuDaCo.Name = "rdThemXoaDuLieuDaCo";
            this.rdThemXoaDuLieuDaCo.Size = new System.Drawing.Size(193, 17);
            this.rdThemXoaDuLieuDaCo.TabIndex = 1;
            this.rdThemXoaDuLieuDaCo.TabStop = true;
            this.rdThemXoaDuLieuDaCo.Text = "Thêm dữ liệu mới, xóa dữ liệu đã có";
            this.rdThemXoaDuLieuDaCo.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.btnBrow);
            this.panel1.Controls.Add(this.txtFileNameLoading);
            this.panel1.Controls.Add(this.rdThemDuLieu);
            this.panel1.Controls.Add(this.rdThemXoaDuLieuDaCo);
            this.panel1.Location = new System.Drawing.Point(5, 27);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(354, 84);
            this.panel1.TabIndex = 2;
            // 
            // btnBrow
            // 
            this.btnBrow.Location = new System.Drawing.Point(302, 52);
            this.btnBrow.Name = "btnBrow";
            this.btnBrow.Size = new System.Drawing.Size(44, 25);
            this.btnBrow.TabIndex = 3;
            this.btnBrow.Text = "...";
            this.btnBrow.UseVisualStyleBackColor = true;
            this.btnBrow.Click += new System.EventHandler(this.btnBrow_Click);
            // 
            // txtFileNameLoading
            // 
            this.txtFileNameLoading.Location = new System.Drawing.Point(7, 53);
            this.txtFileNameLoading.Name = "txtFileNameLoading";
            this.txtFileNameLoading.Size = new System.Drawing.Size(288, 20);
            this.txtFileNameLoading.TabIndex = 2;
            // 
            // btnDong
            // 
            this.btnDong.Location = new System.Drawing.Point(272, 118);
            this.btnDong.Name = "btnDong";
            this.btnDong.Size = new System.Drawing.Size(80, 25);
            this.btnDong.TabIndex = 5;
            this.btnDong.Text = "Đó&ng";
            this.btnDong.UseVisualStyleBackColor = true;
            this.btnDong.Click += new System.EventHandler(this.btnDong_Click);
            // 
            // btnTaiDuLieu
            // 
            this.btnTaiDuLieu.Location = new System.Drawing.Point(186, 118);
            this.btnTaiDuLieu.Name = "btnTaiDuLieu";
            this.btnTaiDuLieu.Size = new System.Drawing.Size(80, 25);
            this.btnTaiDuLieu.TabIndex = 4;
            this.btnTaiDuLieu.Text = "&Tải dữ liệu";
            this.btnTaiDuLieu.UseVisualStyleBackColor = true;
            this.btnTaiDuLieu.Click += new System.EventHandler(this.btnTaiDuLieu_Click);
            // 
            // panel2
            // 
            this.panel2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel2.BackgroundImage")));
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel2.Controls.Add(this.label3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(364, 21);
            this.panel2.TabIndex = 27;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(1, 3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(80, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Thêm dữ liệu";
            // 
            // frmWinHTKKOpenFile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(364, 151);
            this.ControlBox = false;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.btnDong);
            this.Controls.Add(this.btnTaiDuLieu);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimizeBox = false;
            this.Name = "frmWinHTKKOpenFile";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Thêm dữ liệu";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmWinHTKKOpenFile_FormClosed);
            this.Load += new System.EventHandler(this.frmWinHTKKOpenFile_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
