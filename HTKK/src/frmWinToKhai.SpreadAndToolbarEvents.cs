using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Excel;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    public partial class frmWinToKhai : Form
    {
        // True while the layout is opened and bound, so the sheet changes made then are not
        // taken for the user's.
        private bool isLoading;

        /// <summary>
        /// Shows the declaration of WinSettings.ToKhaiInfo: its layout template opened into the
        /// spread, then bound to the sheet infos (fpSpDisplayTemplate). The sheet tabs are how the
        /// user moves between the sheets, and the checks colour them.
        /// </summary>
        public void DisplayToKhai()
        {
            isLoading = true;
            try
            {
                using (FileStream stream = new FileStream(WinSettings.ToKhaiInfo.InterfaceTemplateExcel, FileMode.Open, FileAccess.Read))
                    winFpSpread.OpenExcel(stream, ExcelOpenFlags.NoFlagsSet);
                WinSpreadProcess.fpSpDisplayTemplate(winFpSpread, WinSettings.ToKhaiInfo.SheetInfos);
                winFpSpread.TabStripPolicy = TabStripPolicy.AsNeeded;
                winFpSpread.ActiveSheetIndex = 0;
                pnPage.Visible = WinSettings.ToKhaiInfo.TaiDuLieuRatLon == "1";
            }
            finally
            {
                isLoading = false;
            }
        }

        #region Spread events
        private void winFpSpread_Change(object sender, ChangeEventArgs e)
        {
            cellChange(e.Row, e.Column);
            WinDoWorkEvent.CellChange(winFpSpread, winFpSpread.ActiveSheetIndex, e.Row + 1, e.Column + 1);
        }

        private void winFpSpread_EditChange(object sender, EditorNotifyEventArgs e)
        {
            WinDoWorkEvent.CellEditchange(winFpSpread, winFpSpread.ActiveSheetIndex, e.Row + 1, e.Column + 1);
        }

        // Button cells and check boxes: the handlers compare 0-based cell positions (ArrayCellId).
        private void winFpSpread_ButtonClicked(object sender, EditorNotifyEventArgs e)
        {
            WinDoWorkEvent.ButtonClick(winFpSpread, e.Row, e.Column);
        }

        private void winFpSpread_LeaveCell(object sender, LeaveCellEventArgs e)
        {
            WinDoWorkEvent.LeaveCell(winFpSpread, winFpSpread.ActiveSheetIndex, e.Row + 1, e.Column + 1, e.NewRow + 1, e.NewColumn + 1);
        }

        private void winFpSpread_EnterCell(object sender, EnterCellEventArgs e)
        {
            WinDoWorkEvent.EnterCell(winFpSpread, winFpSpread.ActiveSheetIndex, e.Row + 1, e.Column + 1);
        }

        private void winFpSpread_CellClick(object sender, CellClickEventArgs e)
        {
            WinDoWorkEvent.CellClick(winFpSpread, winFpSpread.ActiveSheetIndex, e.Row + 1, e.Column + 1);
        }

        // The key handlers compare 0-based positions of the active cell.
        private void winFpSpread_KeyPress(object sender, KeyPressEventArgs e)
        {
            SheetView sheet = winFpSpread.ActiveSheet;
            if (sheet == null) return;
            WinDoWorkEvent.KeyPress(winFpSpread, winFpSpread.ActiveSheetIndex, sheet.ActiveRowIndex, sheet.ActiveColumnIndex, e);
        }

        /// <summary>
        /// F5 adds a row under the active row of a table, F6 removes the active row (a table keeps
        /// its last row): the sheet infos follow, the rows are numbered again, then the form's
        /// UpdateFormula and KeyPress hear of it with the key, as DeleteTables1 does row by row.
        /// GeneralFunctions.KEY_PRESS holds the key meanwhile, so the handlers skip their
        /// recalculation.
        /// </summary>
        private void winFpSpread_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.F5 && e.KeyCode != Keys.F6) return;
            int sheetIndex = winFpSpread.ActiveSheetIndex;
            SheetView sheet = winFpSpread.ActiveSheet;
            HTKKCMCSheetInfo sInfo = WinSettings.ToKhaiInfo.SheetInfos[sheetIndex];
            int row = sheet.ActiveRowIndex;
            int iTable = sInfo == null ? -1 : sInfo.GetTableIndex(row + 1, sheet.ActiveColumnIndex + 1);
            if (iTable < 0) return;
            HTKKCMCTableInfo table = sInfo.Tables[iTable];
            e.Handled = true;
            if (e.KeyCode == Keys.F6 && table.RowsValues.Count <= 1) return;
            GeneralFunctions.KEY_PRESS = e.KeyCode;
            try
            {
                if (e.KeyCode == Keys.F5)
                    WinSpreadProcess.InsertTableRow(sheet, row + 1, -1, row + 1, -1, -1, sInfo, iTable);
                else
                {
                    table.RowsValues.RemoveAt(row - table.Location.DataLocationTemplateRowStart + 1);
                    WinSpreadProcess.RemoveDataRows(sheet, row, 1, sInfo);
                }
                WinSpreadProcess.fpSpReindexingTableTemplate(sheet, table);
                WinDoWorkEvent.UpdateFormula(winFpSpread, sheetIndex);
                WinDoWorkEvent.KeyPress(winFpSpread, sheetIndex, sheet.ActiveRowIndex + 1, sheet.ActiveColumnIndex + 1, null, e.KeyCode);
            }
            finally
            {
                GeneralFunctions.KEY_PRESS = Keys.None;
            }
        }

        private void winFpSpread_SheetTabClick(object sender, SheetTabClickEventArgs e)
        {
            SheetView sheet = winFpSpread.ActiveSheet;
            if (sheet != null)
                WinDoWorkEvent.CellChangeBeforClickTab(winFpSpread, winFpSpread.ActiveSheetIndex, sheet.ActiveRowIndex + 1, sheet.ActiveColumnIndex + 1);
            WinDoWorkEvent.SheetTabClick(winFpSpread, e.SheetTabIndex);
        }

        private void winFpSpread_ActiveSheetChanged(object sender, EventArgs e)
        {
            if (isLoading) return;
            WinDoWorkEvent.SheetTabChange(winFpSpread, winFpSpread.ActiveSheetIndex);
        }
        #endregion

        #region Toolbar
        private void btnKiemTra_Click(object sender, EventArgs e)
        {
            WinDoWorkEvent.WinDoWorkValidate(winFpSpread, true);
        }

        private void btnGhi_Click(object sender, EventArgs e)
        {
            try
            {
                string mst = "";
                if (WinSettings.MenuID == "100_1")
                {
                    // The taxpayer form is saved in the folder of the tax code typed in it (T_2),
                    // and that taxpayer becomes the current one.
                    int[] cellMst = GeneralFunctions.ArrayCellId("T_2");
                    mst = winFpSpread.Sheets[0].Cells[cellMst[1], cellMst[0]].Text.Trim();
                    if (mst == "")
                    {
                        frmMessage frmMessage = new frmMessage("0017", "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        return;
                    }
                    WinSettings.HTKKHeaderInfo.mst = mst;
                    Directory.CreateDirectory(HTKKConfig.DATAFILES + "\\" + mst);
                }
                // The declaration is checked as the check button checks it, and what the check
                // finds is told; it is saved whatever it finds.
                WinDoWorkEvent.WinDoWorkValidate(winFpSpread, true);
                WinDoWorkEvent.WinDoWorkSave(winFpSpread);
                if (mst != "")
                {
                    Program.SetTaxpayer(mst);
                    WinSettings.myHTKKSystems.ShowTaxpayer();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Deletes the saved data of the active sheet; on the declaration itself (sheet 0) every
        /// sheet's data goes and the window closes.
        /// </summary>
        private void btnXoa_Click(object sender, EventArgs e)
        {
            int activeSheet = winFpSpread.ActiveSheetIndex;
            frmMessage frmMessage = new frmMessage(activeSheet == 0 ? "0030" : "0035", "5", "2", "Thông báo");
            frmMessage.ShowDialog();
            if (!frmMessage.Yes) return;
            WinDoWorkEvent.WinDoWorkDelete(winFpSpread, WinSettings.DicSheet, activeSheet);
            if (activeSheet == 0) Close();
        }

        /// <summary>
        /// Reads a declaration exported to XML into the open one (same taxpayer and form), then
        /// shows it again.
        /// </summary>
        private void btnNhapXML_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Xml file (*.xml)|*.xml";
            openFileDialog.Title = "Chọn tệp tờ khai XML";
            if (openFileDialog.ShowDialog() != DialogResult.OK) return;
            try
            {
                winFpSpread.SuspendLayout();
                bool imported = WinDoWorkEvent.WinDoWorkImportFormXml(winFpSpread, openFileDialog.FileName);
                if (winFpSpread.IsLayoutSuspended) winFpSpread.ResumeLayout();
                if (!imported) return;
                WinSettings.isReadDataXML = true;
                DisplayToKhai();
                WinDoWorkEvent.FinishImportXML(winFpSpread, WinSettings.ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                WinSettings.isReadDataXML = false;
            }
        }

        private void btnTaiBangKe_Click(object sender, EventArgs e)
        {
            FormProcess.AddControl(new frmWinHTKKOpenFile(winFpSpread), panelChild);
        }

        /// <summary>
        /// Export: the declaration is checked first, which also brings the values of the sheets
        /// into the sheet infos the export reads (the appendices with data, the table rows); one
        /// with errors is not exported (message 0011, its errors marked), otherwise the export
        /// panel opens.
        /// </summary>
        private void btnKetXuat_Click(object sender, EventArgs e)
        {
            if (WinDoWorkEvent.WinDoWorkValidate(winFpSpread, false) == ValidateBase.LEVEL_ERROR)
            {
                frmMessage frmMessage = new frmMessage("0011", "3", "3", "Thông báo");
                frmMessage.ShowDialog();
                return;
            }
            FormProcess.AddControl(new frmWinSelectExport(winFpSpread), panelChild);
        }

        private void btnIn_Click(object sender, EventArgs e)
        {
            // Print takes the sheets the check finds holding data (SheetInfo.CoDuLieu).
            WinDoWorkEvent.WinDoWorkValidate(winFpSpread, false);
            WinDoWorkEvent.WinDoWorkPrint(winFpSpread, WinSettings.TTPeriodInfo);
        }

        private void btnDong_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void frmWinToKhai_FormClosed(object sender, FormClosedEventArgs e)
        {
            FormProcess.ChildFormClosed(this, WinSettings.myHTKKSystems.panelMain);
        }
        #endregion
    }
}
