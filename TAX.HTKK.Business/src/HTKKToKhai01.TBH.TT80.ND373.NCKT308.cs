/*
 * Handles spreadsheet events for a two-sheet declaration form: cell edits, a button, validation
 * and the steps after import. On the second sheet (index 1), an edit in column D renumbers
 * sub-rows over columns D to BL, and an edit in column AV sums AV over every table's data rows
 * into the tongCong cell. isValidDuLieuTK first runs Validate_1, then colours each tab from
 * levelWarning, using level 0 white, 1 yellow and 2 pink. Excel import recomputes the same AV
 * total, and XML import copies one cell on the first sheet.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;


using FarPoint.Win.Spread;
using FarPoint.Win;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public class Tbh01Form
    {
        #region Sheet 1
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0( FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Sheet 2
        public void CellChange_1( FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                var sInfo = ToKhaiInfo.SheetInfos[1];
                int c_DDoanh_START_COLUMN = HTKKFile.ColumnLettersToIndex("D");
                int c_DDoanh_END_COLUMN = HTKKFile.ColumnLettersToIndex("BL");
                if (iCol == c_DDoanh_START_COLUMN)
                {
                    // DetectIndexOfTable maps the edited row to the table that contains it; a
                    // negative result means the row lies outside every table, so nothing is
                    // renumbered.
                    int tableIndex = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    if (tableIndex >= 0)
                    {
                        GeneralFunctions.SetLaiDongCon(sView, sInfo, tableIndex, -1, c_DDoanh_START_COLUMN, c_DDoanh_END_COLUMN, 1);
                    }
                }
                if (iCol == HTKKFile.ColumnLettersToIndex("AV"))
                    tinhTongCt11_pl(sView, sInfo);

            }
            catch (Exception expt)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, expt);
            }

        }
        /// <summary>
        /// This reacts to one button cell only, at row 12, column 2, which opens the 01-1 annex
        /// workbook; clicks elsewhere do nothing.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Hien thi bang ke 01-1/TBH-ND373
                if (idxRow == 12 && idxCol == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_1_TBH_ND373.xls");
                    return;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Returns false if either of the first two tabs ends up pink, or if anything throws;
        /// yellow tabs alone still pass.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_1(winFpSpread,ToKhaiInfo, TTinChung, PeriodInfo);
                int tabIndex;
                int tabStatus;
                // This loop runs after Validate_1, so an entry for tab 1 in levelWarning replaces
                // the colour Validate_1 just set.
                foreach (var a in levelWarning)
                {
                    tabIndex = a.Key;
                    tabStatus = a.Value;
                    if (tabStatus == 2) winFpSpread.TabStrip[tabIndex].BackColor = System.Drawing.Color.Pink;
                    else if (tabStatus == 1) winFpSpread.TabStrip[tabIndex].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[tabIndex].BackColor = System.Drawing.Color.White;
                }
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink) return false;
                return true;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // With no checks on this sheet, the status stays 0 and the tab is reset to white.
                int tabStatus = 0;

                if (tabStatus == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (tabStatus == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {           
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                int tabStatus = 0;

                // If there is no sheet info, the method returns before any colour is set, so the
                // tab keeps its previous colour.
                if (sInfo == null) return;

                // The error text is read from the last sheet, row 14, in the column before E, and
                // is passed to every pink mark below.
                string errorValidateFormat = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                //Validate have Data
                foreach (var t in sInfo.Tables)
                {
                    HTKKCMCTableInfo tableInfoTemp = t;
 
                    foreach (HTKKCMCCellInfo header in tableInfoTemp.Header.StaticCells) {
                        // The old mark is cleared before the check, so a header cell that has
                        // since been filled loses its pink from an earlier run.
                        HTKKFile.RemoveValidate(sView, header.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                        string strTest = sView.Cells[header.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text;
                        if (string.IsNullOrEmpty(strTest))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, header.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1, errorValidateFormat, 0);
                            tabStatus = 2;
                        }
                    }
                }
                foreach (var t in sInfo.Tables) {
                    HTKKCMCTableInfo tableInfoTemp = t;
                    // If any of the four paths below is missing, FindIndex gives -1 and indexing
                    // throws. The handler then logs it, and the tab colour is left unchanged.
                    List<int> test = GeneralFunctions.getAllColumnsInTable(tableInfoTemp);
                    int tmp_COT_1_Index = tableInfoTemp.RowsInfo.Cells.FindIndex((HTKKCMCTableCellInfo x) => x.Path == "ct1");
                    int tmp_COT_10_Index = tableInfoTemp.RowsInfo.Cells.FindIndex((HTKKCMCTableCellInfo x) => x.Path == "ct10");
                    int tmp_HEAD_Index = tableInfoTemp.RowsInfo.Cells.FindIndex((HTKKCMCTableCellInfo x) => x.Path == "path_header_ct2");
                    int tmp_KHBS_Index = tableInfoTemp.RowsInfo.Cells.FindIndex((HTKKCMCTableCellInfo x) => x.Path == "path_key_khbs");
                    // These columns are left out of the empty check but are still passed along as
                    // excludedList.
                    List<int> excludedList = new List<int>();
                    excludedList.Add(test[tmp_COT_1_Index]);
                    excludedList.Add(test[tmp_COT_10_Index]);
                    excludedList.Add(test[tmp_HEAD_Index]);
                    excludedList.Add(test[tmp_KHBS_Index]);
                    // Removal runs from the highest position down, which assumes khbs, header,
                    // ct10 and ct1 lie in that order in the row cells. Otherwise each RemoveAt
                    // would shift the positions still to be removed.
                    test.RemoveAt(tmp_KHBS_Index);
                    test.RemoveAt(tmp_HEAD_Index);
                    test.RemoveAt(tmp_COT_10_Index);
                    test.RemoveAt(tmp_COT_1_Index);
                    int status = GeneralFunctions.checkValidateTableEmpty(sView, tableInfoTemp, test, errorValidateFormat, excludedList);
                    // Only a higher status overwrites, so a later table cannot reset a
                    // warning or lower 2 to 1.
                    if (status > tabStatus) tabStatus = status;
                }
               
                if (tabStatus == 2) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (tabStatus == 1) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// There is no try here, so a failure propagates to the caller. ArrayCellId's result is
        /// used as column at [0] and row at [1].
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            SheetView sView = winFpSpread.Sheets[0];
            int[] o76 = GeneralFunctions.ArrayCellId("S_60");
            int[] q76 = GeneralFunctions.ArrayCellId("AJ_60");
            // Copies the value of AJ_60 into S_60 on the first sheet.
            sView.Cells[o76[1], o76[0]].Value = sView.Cells[q76[1], q76[0]].Value;
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Automatic calculation is turned off and layout suspended while the total is
                // written. Both are restored only if the recompute succeeds.
                winFpSpread.ActiveSheet.AutoCalculation = false;
                winFpSpread.SuspendLayout();
                // The total is recomputed on the UI thread, marshalled there when called off it.
                if (winFpSpread.InvokeRequired)
                {
                    winFpSpread.Invoke(new Action(() =>
                    {
                        HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                        SheetView sView = winFpSpread.Sheets[1];
                        tinhTongCt11_pl(sView, sInfo);
                    }));
                }
                else
                {
                    tinhTongCt11_pl(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
                }
                winFpSpread.ActiveSheet.AutoCalculation = true;
                winFpSpread.ResumeLayout();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Sums column AV over all tables on the sheet and writes the grand total into the cell
        /// whose path is PL_01-1_TBH_TB/tongCong.
        /// </summary>
        public void tinhTongCt11_pl(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            double tripSum = 0;
            int totalRow;
            foreach (var t in sInfo.Tables)
            {
                // The start row is 1-based, hence the -1 when reading cells; each table is read
                // from its own start row for RowsValues.Count consecutive rows.
                totalRow = t.Location.DataLocationTemplateRowStart;
                int tongChuyenDiQuaTin_col = HTKKFile.ColumnLettersToIndex("AV");
                for (int ii = 0; ii < t.RowsValues.Count; ii++)
                {
                    object valueTemp = sView.Cells[totalRow + ii - 1, tongChuyenDiQuaTin_col - 1].Value;
                    if (valueTemp != null)
                    {
                        tripSum += Convert.ToDouble(valueTemp);
                    }
                }
            }
            // If no static cell has this path, Find returns null and the next line throws.
            HTKKCMCCellInfo tongCong_label = sInfo.StaticCells.Find((x) => x.Path == "PL_01-1_TBH_TB/tongCong");
            sView.Cells[tongCong_label.CellTemplate.RowIndex - 1, tongCong_label.CellTemplate.ColIndex - 1].Value = tripSum;
        }
    }
}
