/*
 * Validates the rows of a tax declaration's second sheet and reports problems by turning cells
 * pink and recoloring sheet tabs. It also opens a bundled Excel list when a certain cell is
 * clicked. isValidDuLieuTK clears the big-data error log, runs Validate_1, and, when errors exist
 * on very large tables, restores the grid's layout and closes any progress-indicator process.
 * Validate_1 first clears old marks on the checked columns, then checks only the rows whose
 * AD-column cell reads "1". It sets the sheet's tab to pink for errors, yellow for warnings and
 * white otherwise.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Per-declaration handler whose methods receive the spread control and declaration data from
    /// the caller; the only per-instance state it keeps is a handful of constant strings.
    /// </summary>
    public class TsmhStatement01Business
    {
        private string fomulaColW = "R###+AD###";
        private string MA_COLOR_LOCKED = "#e8f5ff";
        private string MA_COLOR_UNLOCK = "#FFFFFF";
        /// <summary>
        /// Code compared against the trimmed column U text; only rows carrying this code get the
        /// identity-card structure check on column G.
        /// </summary>
        private string MA_CCCD = "2080";
        /// <summary>
        /// Xử lý nút button và sự kiện click
        /// </summary>
        public void ButtonClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            { 
                // Only the cell at zero-based row 11, column 1 opens the list; clicks anywhere
                // else do nothing.
                if (idxRow == 11 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_1_TSMH.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Logged first so the failure is recorded, then rethrown so the caller still sees
                // it.
                throw ex;
            }
        }

        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Builds the target path by plain concatenation with the temp folder, which
                // already ends in a separator, so the copy lands directly in the user's temp
                // directory.
                string sFile = Path.GetTempPath() + sFileName;
                // The overwrite flag lets a second click replace a copy left from an earlier click
                // instead of failing because the file exists.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, sFile, true);
                // Starting the .xls path hands it to whatever program the shell associates with
                // that extension; the returned process is not used further.
                Process process = Process.Start(sFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the other handlers this one does not rethrow: a missing template or an
                // open failure is logged and shown to the user as message 0433 instead.
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Xử lý auto binding dữ liệu
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
             
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_1(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
        }

        /// <summary>
        /// Xử lý sự kiện xảy ra khi giá trị 1 ô trong sheet thay đổi
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        /// <summary>
        /// Xử lý sự kiện xảy ra khi giá trị 1 ô trong sheet thay đổi
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                // Clears the big-data error log before validating so that only errors from this
                // run remain.
                HTKKFile.deleteLogErrorBigData();
                bool validateFlag = true;
                // Validation results reach the user through pink cells and the tab color set
                // inside Validate_1, not through the returned flag.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // The table count test runs only when an error message exists, thanks to
                // short-circuiting; it then reads tables 0, 1 and 2 of sheet 1, so that sheet must
                // hold at least three tables.
                if (!string.IsNullOrEmpty(HTKKFile.ErrorMessage) && (ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count >500 || ToKhaiInfo.SheetInfos[1].Tables[1].RowsValues.Count > 500 || ToKhaiInfo.SheetInfos[1].Tables[2].RowsValues.Count > 500))
                {
                    // With more than 500 rows in any of those tables, layout is resumed and every
                    // process named ProgressIndicatorTest is killed so no progress window lingers
                    // over the error display.
                    winFpSpread.ResumeLayout();
                    Process[] p = Process.GetProcessesByName("ProgressIndicatorTest");
                    foreach (Process t in p) t.Kill();
                }
                return validateFlag;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Xử lý kiểm tra dữ liệu trước khi chuyển sang sheet khác
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iSheetLevelWarning = 0;//Không lỗi
                // TryGetValue leaves the out value at 0 when key 0 is missing, so a sheet without
                // an entry is treated as error-free.
                levelWarning.TryGetValue(0, out iSheetLevelWarning);

                //Thong bao loi
                FarPoint.Win.Spread.SheetView mainSheetView = winFpSpread.Sheets[0];

                // Level 2 means error (pink), level 1 warning (yellow); any other value, including
                // 0, resets the tab to white.
                if (iSheetLevelWarning == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iSheetLevelWarning == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Xử lý kiểm tra dữ liệu trước khi chuyển sang sheet khác
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[1];

                // Returns without touching the tab color when the declaration has no info for
                // sheet 1.
                if (ToKhaiInfo.SheetInfos[1] == null) return;

                int iSheetLevelWarning = 0;//Không lỗi
                // Seeds the level from the caller's map for sheet 1; the checks below can only
                // raise it to 2, and the final value is used for coloring only, not written back
                // to the map.
                levelWarning.TryGetValue(1, out iSheetLevelWarning);

                // The minus one turns the helper's result into the zero-based column index the
                // sheet expects, used the same way for all six columns.
                int iColD = HTKKFile.ColumnLettersToIndex("D") - 1;
                int iColE = HTKKFile.ColumnLettersToIndex("E") - 1;
                int iColG = HTKKFile.ColumnLettersToIndex("G") - 1;
                // The variable names do not match their letters: iColL holds column U (the type
                // code), iColU holds column T and iColT holds column P.
                int iColL = HTKKFile.ColumnLettersToIndex("U") - 1;
                int iColU = HTKKFile.ColumnLettersToIndex("T") - 1;
                int iColT = HTKKFile.ColumnLettersToIndex("P") - 1;

                //Lay chi so table chua du lieu
                HTKKCMCSheetInfo ToKhaiSheetInfo = ToKhaiInfo.SheetInfos[1];
                // Each table's DataLocationTemplateRowStart is turned into a zero-based sheet row
                // by subtracting one; for example, a start of 12 with j = 0 addresses sheet row
                // 11.
                List<HTKKCMCTableInfo> tables = ToKhaiSheetInfo.Tables;

                //Loi Ma so thue
                string msgMaSoThue = HTKKFile.GetMessage("0047");

                //Loi MTB
                string msg31 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_16"));

                //Xoa loi cu
                for (int i = 0; i < tables.Count; i++)
                {
                    // Clears earlier marks on the five checked columns (D, E, G, T, P) for every
                    // existing row, so that a row fixed since the last run loses its pink.
                    int iStart = tables[i].Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < tables[i].RowsValues.Count; j++)
                    {
                        HTKKFile.RemoveValidate(sheetView, iStart + j - 1, iColE);
                        HTKKFile.RemoveValidate(sheetView, iStart + j - 1, iColD);
                        HTKKFile.RemoveValidate(sheetView, iStart + j - 1, iColG);
                        HTKKFile.RemoveValidate(sheetView, iStart + j - 1, iColU);
                        HTKKFile.RemoveValidate(sheetView, iStart + j - 1, iColT);
                    }
                }

                //Kiem tra du lieu nhap vao
                int idx = -1;
                // ArrayCellId returns the column at index 0 and the row at index 1, hence the
                // swapped order when indexing Cells.
                int[] aArr = GeneralFunctions.ArrayCellId("AD_4");
                string a04 = sheetView.Cells[aArr[1], aArr[0]].Text.Trim();

                // Finds the first table that has any row whose column AD reads "1", scanning
                // tables in order and stopping at the first match.
                for (int i = 0; i < tables.Count; i++) //Bang
                {
                    HTKKCMCRowInfo rowInfo = tables[i].RowsInfo;
                    int iStartRow = tables[i].Location.DataLocationTemplateRowStart - 1;

                    for (int j = 0; j < tables[i].RowsValues.Count; j++)//Hàng
                    {
                        List<string> row = tables[i].RowsValues[j].RowValue;
                        string a04val = sheetView.Cells[iStartRow + j, aArr[0]].Text.Trim();
                        if (a04val == "1")
                        {
                            idx = i;
                            // The break only leaves the row loop; the check on idx below is what
                            // also stops the table loop.
                            break;
                        }
                    }

                    if (idx >= 0)
                    {
                        break;
                    }
                }

                //Neu khong co thong tin 04 -> tu nhap co thong bao loi
                if (idx == -1)
                {
                    // When no row anywhere is marked "1", every existing row of every table gets
                    // column D marked pink with the message from cell E_16, and the sheet becomes
                    // an error.
                    for (int i = 0; i < tables.Count; i++) //Bang
                    {
                        int iStartRow = tables[i].Location.DataLocationTemplateRowStart - 1;

                        for (int j = 0; j < tables[i].RowsValues.Count; j++)//Hàng
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, iStartRow + j, iColD, msg31, j + 1);
                            //Đổi tab color
                            iSheetLevelWarning = 2;
                        }
                    }
                }
                else {

                    //kiem tra du lieu nhap
                    int iStartRow = 0;
                    StringBuilder sb = new StringBuilder();
                    // All tables are checked here, not just the table idx found; rows whose AD
                    // cell is anything other than "1" are skipped silently.
                    for (int i = 0; i < tables.Count; i++)
                    {
                        iStartRow = tables[i].Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo rowInfo = tables[i].RowsInfo;
                        List<HTKKCMCRowValue> rowsValue = tables[i].RowsValues;

                        // rowdelta and rownew are created for each table but never filled in this
                        // loop.
                        List<string> rowdelta = new List<string>();
                        List<string> rownew = new List<string>();

                        for (int j = 0; j < rowsValue.Count; j++)//Hàng
                        {
                            List<string> row = tables[i].RowsValues[j].RowValue;
                            string a04val = sheetView.Cells[iStartRow + j, aArr[0]].Text.Trim();

                            if (a04val == "1")
                            {
                                string hoten = sheetView.Cells[iStartRow + j, iColD].Text;
                                string ms = sheetView.Cells[iStartRow + j, iColE].Text.Trim();
                                // The type code comes from column U and is compared to MA_CCCD
                                // further down.
                                string loai = sheetView.Cells[iStartRow + j, iColL].Text.Trim();
                                string cccd = sheetView.Cells[iStartRow + j, iColG].Text.Trim();
                                string cqtqlms = sheetView.Cells[iStartRow + j, iColU].Text.Trim();
                                string thoidiem = sheetView.Cells[iStartRow + j, iColT].Text.Trim();

                                //Kiem tra ho ten
                                if (string.IsNullOrEmpty(hoten))
                                {
                                    // Messages use j + 1, a one-based position within the current
                                    // table, not the sheet row.
                                    sb.Append("Lỗi Họ tên tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                    HTKKFile.SetNodeBackGroundPink(sheetView, iStartRow + j, iColD, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_15")), j + 1);
                                    iSheetLevelWarning = 2;
                                }

                                //-- Validation khi [08] với [09] thì cánh nhau ra + kiểm tra giá trị chỉ [08] hoặc [09]
                                if (!string.IsNullOrEmpty(ms) || !string.IsNullOrEmpty(cccd)) //Neu khong rong
                                {
                                    if (!(string.IsNullOrEmpty(ms)) && !(string.IsNullOrEmpty(cccd)))
                                    {
                                        sb.Append("Lỗi nhập cả [08] và [09] tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sheetView, iStartRow + j, iColE, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_17")), j + 1);

                                        sb.Append("Lỗi nhập cả [08] và [09] tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sheetView, iStartRow + j, iColG, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_17")), j + 1);
                                        iSheetLevelWarning = 2;
                                    }
                                }
                                else
                                {
                                    sb.Append("Lỗi thiếu [08] hoặc [09] tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                    HTKKFile.SetNodeBackGroundPink(sheetView, iStartRow + j, iColE, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_15")), j + 1);

                                    sb.Append("Lỗi thiếu [08] hoặc [09] tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                    HTKKFile.SetNodeBackGroundPink(sheetView, iStartRow + j, iColG, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_15")), j + 1);

                                    iSheetLevelWarning = 2;
                                }

                                //kiem tra ma so thue
                                if (!string.IsNullOrEmpty(ms))
                                {
                                    // A tax code is only checked for structure when present; an
                                    // empty E is already handled by the exclusivity rule above.
                                    if (!ValidateBase.CheckMaSoThue(ms))
                                    {
                                        sb.Append("Lỗi sai cấu trúc MST tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sheetView, iStartRow + j, iColE, msgMaSoThue, 0);
                                        iSheetLevelWarning = 2;
                                    }
                                }

                                //kiem tra cccd
                                if (loai.Equals(MA_CCCD) && !string.IsNullOrEmpty(cccd))
                                {
                                    if (!GeneralFunctions.checkCCCD(cccd))
                                    {
                                        sb.Append("Lỗi sai cấu trúc CCCD tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sheetView, iStartRow + j, iColG, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")), j + 1);
                                        iSheetLevelWarning = 2;
                                    }
                                }

                                // Only the third table (index 2) requires column T; rows in the
                                // other tables may leave it empty.
                                if (i == 2)
                                {

                                    //Thông tin cá nhân kiểm soát
                                    if (string.IsNullOrEmpty(cqtqlms))
                                    {
                                        sb.Append("Lỗi thiếu thông tin cá nhân kiểm soát tại dòng số " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sheetView, iStartRow + j, iColU, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_19")), j + 1);
                                        iSheetLevelWarning = 2;
                                    }
                                }

                                //validate thoidiem
                                if (!string.IsNullOrEmpty(thoidiem))
                                {
                                    if (!GeneralFunctions.IsValidDateTime(thoidiem))
                                    {
                                        sb.Append("Lỗi nhập thời điểm không hợp lệ " + (j + 1).ToString() + "\n" + Environment.NewLine);
                                        HTKKFile.SetNodeBackGroundPink(sheetView, iStartRow + j, iColT, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")), j + 1);
                                        iSheetLevelWarning = 2;
                                    }
                                }
                            }

                        }
                    }
                }

                // Uses the same color mapping as Validate_0, but on tab 1.
                if (iSheetLevelWarning == 2) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (iSheetLevelWarning == 1) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
             
            }
            catch (Exception ex)
            {
                // Failures here are logged but not rethrown, so an import finishes even if this
                // step throws.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
