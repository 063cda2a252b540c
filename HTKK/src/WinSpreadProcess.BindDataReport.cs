/*
 * Copies the values held in an HTKKCMCSheetInfo onto a FarPoint spread sheet laid out as a
 * printable report. Sheet-level static cells are written first. Then, for each table, the method
 * writes its header cells, its data rows and its footer cells, in that order. Each value goes
 * through WinDoWorkEvent.SetCellExport at the report coordinates stored on the cell, and data rows
 * are placed by offset from the table's DataLocationReportRowStart. Any exception is logged under
 * the method name and passed back to the caller.
 */
using System;
using System.Linq;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    public partial class WinSpreadProcess
    {
        /// <summary>
        /// Bind dữ liệu dữ liệu ra tờ khai
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public static void fpSpBindDataReport(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                int kk = 0;
                for (int i = 0; i < sInfo.StaticCells.Count; i++)
                {

                    // Static cells with no CellReport have no position on the report, so they are
                    // skipped.
                    if (sInfo.StaticCells[i].CellReport != null)
                    {

                        WinDoWorkEvent.SetCellExport(sView, sInfo.StaticCells[i].CellReport.RowIndex, sInfo.StaticCells[i].CellReport.ColIndex, sInfo.StaticCells[i].Controltype,
                            sInfo.StaticCells[i].Value,
                            sInfo.StaticCells[i].DefaultValue,
                            sInfo.SheetIndex);
                    }
                }
                #region "vong lap qua bang"
                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    kk = i;

                    #region "bind toan bo du lieu vao bang co ban"
                    // Header cells and the table's own sequence number are written only when the
                    // header has static cells.
                    if (sInfo.Tables[i].Header.StaticCells.Count > 0)
                    {
                        for (int j = 0; j < sInfo.Tables[i].Header.StaticCells.Count; j++)
                        {
                            int k = j;
                            WinDoWorkEvent.SetCellExport(sView, sInfo.Tables[i].Header.StaticCells[j].CellReport.RowIndex, sInfo.Tables[i].Header.StaticCells[j].CellReport.ColIndex
                                , sInfo.Tables[i].Header.StaticCells[j].Controltype, sInfo.Tables[i].Header.StaticCells[j].Value,
                                            sInfo.Tables[i].Header.StaticCells[j].DefaultValue, sInfo.SheetIndex);
                        }
                        if (sInfo.Tables[i].iColumnSTTReport > 0)
                        {
                            // The table number (i + 1, so the third table gets "3") goes in the
                            // row just above the data start, in iColumnSTTReport shifted from
                            // 1-based to 0-based; the guard keeps the row index from going
                            // negative.
                            if (sInfo.Tables[i].Location.DataLocationReportRowStart - 1 >= 0)
                                sView.Cells[sInfo.Tables[i].Location.DataLocationReportRowStart - 1, sInfo.Tables[i].iColumnSTTReport - 1].Value = (i + 1).ToString();
                        }
                    }
                    #endregion

                    #region "bind toan bo du lieu vao bang chinh"
                    string sThanDu = "05-1BK-QTT-TNCN33;05-2BK-QTT-TNCN33;05-3BK-QTT-TNCN33;05-DS-TNCN39;BC26/AC68;02TH95;01-1/BK-XSBHĐC31";
                    // The key is the sheet name joined directly to the menu ID. Listed sheets with
                    // more than 500 rows go through BindDataLargeReport instead of the per-cell
                    // loop below.
                    if (sThanDu.Split(';').Contains(sInfo.SheetName + WinSettings.ToKhaiInfo.MenuID) && sInfo.Tables[i].RowsValues.Count > 500)
                    {
                        // Layout and auto-calculation are switched off around the bulk bind and
                        // switched back on afterwards.
                        sView.FpSpread.SuspendLayout();
                        sView.AutoCalculation = false;
                        BindDataLargeReport(sView, sInfo, i, null);
                        sView.AutoCalculation = true;
                        sView.FpSpread.ResumeLayout();
                    }
                    else
                    {
                        for (int j = 0; j < sInfo.Tables[i].RowsValues.Count; j++)
                        {
                            kk = j;
                            // Visibility indexes sView.Rows with start + j - 1, while
                            // SetCellExport below receives start + j, so the two offsets differ by
                            // one and must stay in step if either changes. RowDisplay "1" shows
                            // the row and any other value hides it.
                            if (sInfo.Tables[i].RowsValues[j].RowDisplay == "1")
                                sView.Rows[sInfo.Tables[i].Location.DataLocationReportRowStart + j - 1].Visible = true;
                            else
                                sView.Rows[sInfo.Tables[i].Location.DataLocationReportRowStart + j - 1].Visible = false;
                            for (int k = 0; k < sInfo.Tables[i].RowsInfo.Cells.Count; k++)
                            {
                                int h = k;

                                // Only cells whose report column converts to a number above zero
                                // are written. RowValue is indexed by the same k as
                                // RowsInfo.Cells, so the two lists must line up position by
                                // position.
                                if (ConvertHelpers.ConvertToDouble(sInfo.Tables[i].RowsInfo.Cells[k].CellReport.ColIndex) > 0)
                                {
                                    WinDoWorkEvent.SetCellExport(sView, sInfo.Tables[i].Location.DataLocationReportRowStart + j, sInfo.Tables[i].RowsInfo.Cells[k].CellReport.ColIndex,
                                       sInfo.Tables[i].RowsInfo.Cells[k].Controltype, sInfo.Tables[i].RowsValues[j].RowValue[k],
                                       sInfo.Tables[i].RowsInfo.Cells[k].DefaultValue, sInfo.SheetIndex, sInfo.Tables[i]);
                                }
                            }
                            // For menu "30", menu "J3", or menu "03" with data file
                            // "03_9_TD_TNDN", the row-number column is left as it is.
                            if (WinSettings.MenuID.Equals("30") || (WinSettings.MenuID.Equals("03") && (sInfo.DataFile == "03_9_TD_TNDN")) || WinSettings.MenuID.Equals("J3"))
                            {
                            }
                            else
                            {
                                if (sInfo.Tables[i].iColumnSTTReport > -1)
                                {
                                    // When the table has a CellTableReportSTT, the row number is
                                    // prefixed with its value; for example, value "2" and j = 0
                                    // give "2.1". Otherwise the row gets the plain j + 1.
                                    if (sInfo.Tables[i].CellTableReportSTT != null)
                                    {
                                        sView.Cells[sInfo.Tables[i].Location.DataLocationReportRowStart + j - 1, sInfo.Tables[i].iColumnSTTReport - 1].Text =
                                            sInfo.Tables[i].CellTableReportSTT.Value + "." + (j+1).ToString();
                                    }
                                    else
                                        sView.Cells[sInfo.Tables[i].Location.DataLocationReportRowStart + j - 1, sInfo.Tables[i].iColumnSTTReport - 1].Value = (j + 1).ToString();
                                }
                            }
                            
                        }
                    }
                    #endregion

                    #region "bind du lieu chan bang"
                    // Footer cells are passed along with their table, the same way data cells are.
                    for (int j = 0; j < sInfo.Tables[i].Footer.StaticCells.Count; j++)
                    {
                        WinDoWorkEvent.SetCellExport(sView, sInfo.Tables[i].Footer.StaticCells[j].CellReport.RowIndex,
                            sInfo.Tables[i].Footer.StaticCells[j].CellReport.ColIndex, sInfo.Tables[i].Footer.StaticCells[j].Controltype,
                            sInfo.Tables[i].Footer.StaticCells[j].Value,
                            sInfo.Tables[i].Footer.StaticCells[j].DefaultValue,
                            sInfo.SheetIndex, sInfo.Tables[i]);
                    }
                    #endregion

                }
                #endregion
            }
            catch(Exception ex)
            {
                // The error is recorded before being rethrown, so the failure is logged even if
                // the caller handles it.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

    }
}
