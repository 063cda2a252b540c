/*
 * Runs the input logic for one multi-sheet FarPoint declaration: sheet 0 holds two checkboxes, and
 * sheets 1 and 2 are statement tables that count as absent when their SheetInfos entry is null.
 * The button handlers copy a template workbook to the temp folder and open it. CellChange_2 locks
 * or unlocks column N of sheet 2 by comparing the revenue in column L with a limit that depends on
 * the period. The AutoBindData methods prefill the checkboxes, the location cells and that limit.
 * isValidDuLieuTK runs Validate_0, Validate_1 and Validate_2 in order; each one clears its old
 * pink marks, marks the bad cells again and colors its sheet tab by the highest level reached.
 */
using FarPoint.Win.Spread;
using System.Diagnostics;
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
	/// <summary>
	/// CNKD chế độ kế toán hộ kinh doanh
	/// </summary>
	public class HouseholdBusinessSheetValidator
	{
        #region Khai báo biến
        /// <summary>
        /// Each field holds the result of ArrayCellId for one cell id, and every use reads index
        /// [1] as the row and [0] as the column of Cells[row, col]. cellThongTu receives the
        /// revenue limit in AutoBindData_2. The E_10 and E_12 cells are the sheet 0 checkboxes used
        /// by Validate_0 and AutoBindData_0. The four Pl2 cells receive location names and codes in
        /// AutoBindData_2.
        /// </summary>
        int[] cellThongTu = GeneralFunctions.ArrayCellId("V_11");
        int[] cell_hoptackd = GeneralFunctions.ArrayCellId("E_10");
        int[] cell_chothuebds = GeneralFunctions.ArrayCellId("E_12");
        int[] cell_xaphuongPl2 = GeneralFunctions.ArrayCellId("F_30");
        int[] cell_maXaphuongPl2 = GeneralFunctions.ArrayCellId("W_30");
        int[] cell_tinhPl2 = GeneralFunctions.ArrayCellId("E_32");
        int[] cell_maTinhPl2 = GeneralFunctions.ArrayCellId("W_32");
        #endregion Khai báo biến

        /// <summary>
        /// XL01 - Bang ke kem theo HTK01 - CAM 2025 - CNKD TCKT HKD
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Only a click on row 8, column 1 opens a workbook, and clicks on any other cell do
            // nothing. ShowBangKe catches its own failures, so this catch only sees exceptions
            // raised outside that call; it logs them and rethrows them to the caller.
            try
            {
                //Bảng kê kèm theo HTK01
                if (idxRow == 8 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_1_CNKD_TCKT_HKD.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// XL02 - Bang ke kem theo HTK01 Sheet 2 - CAM 2025 - CNKD TCKT HKD
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Same flow as ButtonClick_1, with the same trigger cell but a different template
            // name.
            try
            {
                // Bảng kê kèm theo HTK01
                if (idxRow == 8 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_2_CNKD_TCKT_HKD.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Show bảng kê
        /// </summary>
        /// <param name="sFileName"></param>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied into the temp folder and the copy is opened, so the file
                // under INTERFACE_TEMPLATES is left unchanged. Path.GetTempPath returns a path
                // ending in a directory separator, so plain concatenation builds a valid file
                // path.
                string sTempFile = Path.GetTempPath() + sFileName;
                // Overwrite is true, so each click replaces a copy left by an earlier click. If
                // that copy is still open and locked, Copy throws and the catch below handles it.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sTempFile, true);
                Process.Start(sTempFile);
            }
            catch (Exception ex)
            {
                // The failure is logged and shown to the user through the message with code 0433,
                // but it is not rethrown, so the calling button handler returns normally.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage frmMessage = new frmMessage("0433", "3", "", "Thông báo");
                frmMessage.ShowDialog();
            }
        }

        /// <summary>
        /// XL03 - Su kien cellchange cho bang ke 02 - CAM 2025 - CNKD TCKT HKD
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Handles edits on sheet index 2 only; iRow and iCol refer to cells on that sheet.
                int intSheetIndex = 2; 
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[intSheetIndex];
                SheetView sView = winFpSpread.Sheets[intSheetIndex];

                // Both columns are one-based letter positions: L gives 12 and N gives 14. iCol is
                // compared against the value for L.
                int Cot_GiaTri_CCCD = HTKKFile.ColumnLettersToIndex("L");
                int Cot_Auto_KhauTruThueTP = HTKKFile.ColumnLettersToIndex("N");

                // The grid's Cells indexer is zero-based, while the event row and
                // ColumnLettersToIndex are one-based, hence the -1 on both. A blank or non-numeric
                // cell reads as 0 revenue, which falls under either limit and so unlocks the
                // column.
                double doanhThu = ConvertHelpers.ConvertToDouble(sView.Cells[(int)iRow - 1, Cot_GiaTri_CCCD - 1].Value);
                // There are two cutoffs: D periods are compared with ngayXuatHD20Nam and M periods
                // with ThongTuMoi. A period before its cutoff uses a limit of 500,000,000; a
                // period on or after it uses 1,000,000,000.
                DateTime ngayXuatHD20Nam = DateTime.ParseExact("13/05/2026", "dd/MM/yyyy", null);
                DateTime ThongTuMoi = DateTime.ParseExact("01/05/2026", "dd/MM/yyyy", null);
                string dateStr;
                // For D, kyKKhai must already be a full dd/MM/yyyy date. For any other KieuKy it
                // is treated as MM/yyyy and given day 01. The parse runs before the column check,
                // so a kyKKhai that does not fit makes ParseExact throw on every cell change, and
                // the catch only logs it.
                if (PeriodInfo.KieuKy == "D") dateStr = PeriodInfo.kyKKhai;
                else dateStr = "01/" + PeriodInfo.kyKKhai;
                DateTime dateTime = DateTime.ParseExact(dateStr, "dd/MM/yyyy", null);
                // Only an edit in column L has an effect. Example: revenue of 700,000,000 in a
                // period before the cutoff is above 500,000,000, so column N on that row is locked
                // with (true, true). The same value after the cutoff is not above 1,000,000,000,
                // so the column is unlocked with (false, false). Exactly 500,000,000 is not
                // greater than the limit, so it also unlocks.
                if (iCol == Cot_GiaTri_CCCD)
                {
                    if (PeriodInfo.KieuKy == "D")
                    {
                        if (dateTime < ngayXuatHD20Nam)
                        {
                            if (doanhThu > 500000000) GeneralFunctions.LockUnLockCol(sView, (int)iRow, Cot_Auto_KhauTruThueTP, true, true);
                            else GeneralFunctions.LockUnLockCol(sView, (int)iRow, Cot_Auto_KhauTruThueTP, false, false);
                        }
                        else
                        {
                            if (doanhThu > 1000000000) GeneralFunctions.LockUnLockCol(sView, (int)iRow, Cot_Auto_KhauTruThueTP, true, true);
                            else GeneralFunctions.LockUnLockCol(sView, (int)iRow, Cot_Auto_KhauTruThueTP, false, false);
                        }
                    }
                    // A KieuKy other than D or M matches neither branch, so column N keeps its
                    // current state.
                    if (PeriodInfo.KieuKy == "M")
                    {
                        if (dateTime < ThongTuMoi)
                        {
                            if (doanhThu > 500000000) GeneralFunctions.LockUnLockCol(sView, (int)iRow, Cot_Auto_KhauTruThueTP, true, true);
                            else GeneralFunctions.LockUnLockCol(sView, (int)iRow, Cot_Auto_KhauTruThueTP, false, false);
                        }
                        else
                        {
                            if (doanhThu > 1000000000) GeneralFunctions.LockUnLockCol(sView, (int)iRow, Cot_Auto_KhauTruThueTP, true, true);
                            else GeneralFunctions.LockUnLockCol(sView, (int)iRow, Cot_Auto_KhauTruThueTP, false, false);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a failed parse or lookup never reaches
                // the grid event that called this handler.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// XL04 - Su kien cellchange - Sheet1 - CAM 2025 - CNKD TCKT HKD
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// V1 - Ham validate cac sheet - CAM 2025 - CNKD TCKT HKD
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Sheet 0 is checked first. Sheets 1 and 2 skip themselves when their SheetInfos entry
            // is null. The results appear as cell highlights and tab colors rather than as a
            // return value: the method returns true whenever no exception escapes, and any
            // exception from a check is logged and rethrown.
            try
            {
                // Tờ khai
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Bảng kê 01-1
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Bảng kê 01-2
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// V2 - Ham validate sheet 1 - CAM 2025 - CNKD TCKT HKD
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // levelWarningSheet starts at the level stored in levelWarning for sheet 0, or at
                // 0 if that key is absent. So a yellow tab can only come from this incoming value;
                // this method only ever raises the level to 2.
                int intSheetIndex = 0; SheetView sView = winFpSpread.Sheets[intSheetIndex]; HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[intSheetIndex]; int levelWarningSheet = 0; levelWarning.TryGetValue(intSheetIndex, out levelWarningSheet);
                // A blank or non-boolean checkbox value reads as false.
                bool chkhoptac = ConvertHelpers.ToBoolOrDefault(sView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value, false);
                bool chkchothuebds = ConvertHelpers.ToBoolOrDefault(sView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value, false);
                // Old marks on both checkboxes are cleared first, so a box that is now correct
                // loses its pink highlight before the checks below add new marks.
                HTKKFile.RemoveValidateBackGround1(sView, cell_hoptackd[1], cell_hoptackd[0]);
                HTKKFile.RemoveValidateBackGround1(sView, cell_chothuebds[1], cell_chothuebds[0]);

                // Exactly one box must be ticked; both or neither marks both boxes with the E_15
                // message. The else-if chain then requires the ticked box to have its sheet
                // attached: index 1 for the cooperation box (E_16) and index 2 for the rental box
                // (E_17).
                if (!chkhoptac && !chkchothuebds || (chkhoptac && chkchothuebds))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cell_hoptackd[1], cell_hoptackd[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                    levelWarningSheet = 2;
                }
                else if (chkhoptac && ToKhaiInfo.SheetInfos[1] is null)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell_hoptackd[1], cell_hoptackd[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")), 0);
                    levelWarningSheet = 2;
                }
                else if (chkchothuebds && ToKhaiInfo.SheetInfos[2] is null)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                    levelWarningSheet = 2;
                }
                // This check and the next one run whatever the chain above decided, so the rental
                // cell can be marked more than once. Whenever ToKhaiPhatSinh is above 0, sheet 2
                // must be attached.
                if (PeriodInfo.ToKhaiPhatSinh > 0 && ToKhaiInfo.SheetInfos[2] is null)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                    levelWarningSheet = 2;
                }
                // Sheets 1 and 2 may not both be attached; if they are, the rental cell gets the
                // E_31 message.
                if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")), 0);
                    levelWarningSheet = 2;
                }

                // The tab color follows the final level: 2 gives pink, 1 gives yellow, and
                // anything else gives white. Example: an incoming level of 1 with no error found
                // here leaves the tab yellow.
                if (levelWarningSheet == 2)
                    winFpSpread.TabStrip[intSheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (levelWarningSheet == 1)
                    winFpSpread.TabStrip[intSheetIndex].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[intSheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Returns at once when sheet 1 is not attached, which leaves its tab color and
                // marks untouched. Otherwise the level starts from levelWarning, as in Validate_0.
                int intSheetIndex = 1; if (ToKhaiInfo.SheetInfos[intSheetIndex] is null) return; SheetView sView = winFpSpread.Sheets[intSheetIndex]; HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[intSheetIndex]; int levelWarningSheet = 0; levelWarning.TryGetValue(intSheetIndex, out levelWarningSheet);
                string msgMaSoThue_Validate = HTKKFile.GetMessage("0047");
                string msgTrungMaCCCD_Validate = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgVuotMaxMaSoThue_Validate = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                int highestColIndex_Validate = HTKKFile.ColumnLettersToIndex("D") - 1;
                // ColumnLettersToIndex is one-based, so E (5) becomes grid column 4, where each
                // row's value is marked.
                int Validate_Position_Cot_CCCD = HTKKFile.ColumnLettersToIndex("E") - 1;

                // First throws if no table has this path; the catch logs the exception and
                // rethrows it to isValidDuLieuTK.
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[intSheetIndex].Tables.First(t => t.TablePath == "PLuc_HKD_CNKD/CTietBKeHKD_CNKD");
                List<HTKKCMCRowValue> rows = table.RowsValues;
                // Row i of RowsValues sits at grid row key + i - 1. Both loops use this same
                // mapping, so clearing and marking reach the same cells.
                int key = table.Location.DataLocationTemplateRowStart;
                // Every row's old mark is cleared first, so a row fixed since the last run is no
                // longer pink.
                for (int i = 0; i < table.RowsValues.Count; i++) // Xóa validate
                {
                    HTKKFile.RemoveValidate(sView, key + i - 1, Validate_Position_Cot_CCCD, false);
                }

                // RowValue[1] of each row is checked: an empty value gets the E_30 message, and
                // any other value that CheckMaSoThueCCCD rejects gets the message with code 0047.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // Check hợp lệ MST/CCCD
                    if (string.IsNullOrEmpty(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, key + i - 1, Validate_Position_Cot_CCCD, msgVuotMaxMaSoThue_Validate, 0);
                        levelWarningSheet = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThueCCCD(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, key + i - 1, Validate_Position_Cot_CCCD, msgMaSoThue_Validate, 0);
                        levelWarningSheet = 2;
                    }
                    // Lỗi MST/CCCD giống nhau giữa các dòng
                    if (rows.Count(r => r.RowValue[1] == rows[i].RowValue[1]) > 1)
                    {
                        // Reached when more than one row, this one included, holds the same value,
                        // so every row of a duplicate group is marked. Two empty rows also match
                        // each other, so they receive both the empty mark and the duplicate mark.
                        HTKKFile.SetNodeBackGroundPink(sView, key + i - 1, Validate_Position_Cot_CCCD, msgTrungMaCCCD_Validate, 0);
                        levelWarningSheet = 2;
                    }
                }

                // Same level-to-color mapping as in Validate_0.
                if (levelWarningSheet == 2)
                    winFpSpread.TabStrip[intSheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (levelWarningSheet == 1)
                    winFpSpread.TabStrip[intSheetIndex].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[intSheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Same rules as Validate_1, applied to the rental statement sheet, with
                // the identity number shown in column G.
                int intSheetIndex = 2; if (ToKhaiInfo.SheetInfos[intSheetIndex] is null) return; SheetView sView = winFpSpread.Sheets[intSheetIndex]; HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[intSheetIndex]; int levelWarningSheet = 0; levelWarning.TryGetValue(intSheetIndex, out levelWarningSheet);
                string msgMaSoThue_Validate = HTKKFile.GetMessage("0047");
                string msgTrungMaCCCD_Validate = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgVuotMaxMaSoThue_Validate = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                int highestColIndex_Validate = HTKKFile.ColumnLettersToIndex("D") - 1;
                // G is 7 in one-based terms, so marks go to grid column 6.
                int Validate_Position_Cot_CCCD = HTKKFile.ColumnLettersToIndex("G") - 1;

                // The table path differs from the one in Validate_1, and First throws if this
                // sheet has no such table.
                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[intSheetIndex].Tables.First(t => t.TablePath == "PLuc_CANHAN_TTS/CTietBKeCNTTS");
                List<HTKKCMCRowValue> rows = table.RowsValues;
                // Uses the same row mapping as Validate_1: row i of RowsValues is at grid row key
                // + i - 1.
                int key = table.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table.RowsValues.Count; i++) // Xóa validate
                {
                    HTKKFile.RemoveValidate(sView, key + i - 1, Validate_Position_Cot_CCCD, false);
                }

                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    // Check hợp lệ MST/CCCD
                    if (string.IsNullOrEmpty(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, key + i - 1, Validate_Position_Cot_CCCD, msgVuotMaxMaSoThue_Validate, 0);
                        levelWarningSheet = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThueCCCD(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, key + i - 1, Validate_Position_Cot_CCCD, msgMaSoThue_Validate, 0);
                        levelWarningSheet = 2;
                    }
                    // Lỗi MST/CCCD giống nhau giữa các dòng
                    if (rows.Count(r => r.RowValue[1] == rows[i].RowValue[1]) > 1)
                    {
                        // Every row of a duplicate group is marked here, including empty rows that
                        // match each other.
                        HTKKFile.SetNodeBackGroundPink(sView, key + i - 1, Validate_Position_Cot_CCCD, msgTrungMaCCCD_Validate, 0);
                        levelWarningSheet = 2;
                    }
                }

                if (levelWarningSheet == 2)
                    winFpSpread.TabStrip[intSheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (levelWarningSheet == 1)
                    winFpSpread.TabStrip[intSheetIndex].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[intSheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// XL05 - Autobind Sheet 1 - CAM 2025 - CNKD TCKT HKD
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The two boxes are derived from which statement sheets are attached. This is the
                // same pairing that Validate_0 checks, with index 1 for cooperation and
                // index 2 for rental.
                sView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value = ToKhaiInfo.SheetInfos[1] != null;
                sView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value = ToKhaiInfo.SheetInfos[2] != null;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// XL06 - Autobind Sheet 3 - CAM 2025 - CNKD TCKT HKD
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Location names and codes are copied from PeriodInfo into the four Pl2 cells of
                // the sheet that was passed in.
                sView.Cells[cell_xaphuongPl2[1], cell_xaphuongPl2[0]].Value = PeriodInfo.TenXa;
                sView.Cells[cell_maXaphuongPl2[1], cell_maXaphuongPl2[0]].Value = PeriodInfo.MaXa;
                sView.Cells[cell_tinhPl2[1], cell_tinhPl2[0]].Value = PeriodInfo.TenTinh;
                sView.Cells[cell_maTinhPl2[1], cell_maTinhPl2[0]].Value = PeriodInfo.MaTinh;

                // Nguong doanh thu theo thong tu moi
                DateTime ThongTuMoi = DateTime.ParseExact("01/05/2026", "dd/MM/yyyy", null);
                string dateStr = "";
                // Only D and M periods build a date string: D expects kyKKhai as a full dd/MM/yyyy
                // date, and M expects MM/yyyy, which gets day 01 added.
                if (PeriodInfo.KieuKy == "D") dateStr = PeriodInfo.kyKKhai;
                if (PeriodInfo.KieuKy == "M") dateStr = "01/" + PeriodInfo.kyKKhai;
                if (PeriodInfo.KieuKy == "D" || PeriodInfo.KieuKy == "M")
                {
                    DateTime dateTime = DateTime.ParseExact(dateStr, "dd/MM/yyyy", null);
                    // Before ThongTuMoi the limit cell gets 500,000,000, and from ThongTuMoi on it
                    // gets 1,000,000,000. These are the same limits CellChange_2 applies to M
                    // periods.
                    if (dateTime < ThongTuMoi) sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                    else sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                }
                // Quarterly periods use the year and quarter instead of a date. In the year named
                // in the code, only quarter 1 keeps the lower limit. For any other KieuKy that is
                // not D, M or Q, the limit cell is left unchanged.
                if (PeriodInfo.KieuKy == "Q")
                {
                    if (PeriodInfo.Nam == "2026")
                    {
                        if (PeriodInfo.Quy == "1") sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                        else sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                    }
                    else
                    {
                        // Earlier years get 500,000,000 and later years 1,000,000,000. If Nam is
                        // not numeric, Convert.ToInt32 throws and the catch below logs it without
                        // rethrowing, so the location cells already written stay filled and the
                        // limit cell keeps its old value.
                        if (Convert.ToInt32(PeriodInfo.Nam) < 2026) sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                        else sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
