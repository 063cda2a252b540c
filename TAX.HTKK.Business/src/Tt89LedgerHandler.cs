/*
 * Drives a declaration workbook in a FarPoint spread: sheet 0 holds two checkboxes that choose a
 * detail sheet, and sheets 1 and 2 hold the detail tables. The AutoBindData methods set the
 * checkboxes from which sheet infos exist, and fill sheet 2's header cells and a threshold value
 * from the period. CellChange_2 then calls LockUnLockCol on column N for each row by comparing
 * column L with the same kind of threshold. isValidDuLieuTK runs Validate_0, Validate_1 and
 * Validate_2 in that order; each marks bad cells pink and colours its own tab. The button handlers
 * copy a template workbook to the temp folder and open the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class Tt89LedgerHandler
    {
        /// <summary>
        /// Each cell id is an int pair used as [1] = row index and [0] = column index in
        /// sView.Cells[row, col], computed once per handler instance. AutoBindData_2 writes the
        /// threshold into cellThongTu. The hoptackd and chothuebds cells are the two sheet-0
        /// checkboxes, and the last four are the ward and province header cells.
        /// </summary>
        private int[] cellThongTu = GeneralFunctions.ArrayCellId("V_11");
        private int[] cell_hoptackd = GeneralFunctions.ArrayCellId("E_10");
        private int[] cell_chothuebds = GeneralFunctions.ArrayCellId("E_12");
        private int[] cell_xaphuongPl2 = GeneralFunctions.ArrayCellId("F_30");
        private int[] cell_maXaphuongPl2 = GeneralFunctions.ArrayCellId("W_30");
        private int[] cell_tinhPl2 = GeneralFunctions.ArrayCellId("E_32");
        private int[] cell_maTinhPl2 = GeneralFunctions.ArrayCellId("W_32");
        /// <summary>
        /// Reacts only to the button at row 8, column 1, opening the 01-1 template workbook; a
        /// click at any other position does nothing. Exceptions are logged and rethrown to the
        /// caller.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Hàm thuc thi khi bam vao button
                // idxRow, idxCol la vi tri button duoc bam

                if (idxRow==8&&idxCol==1)
                {
                    ShowBangKe("Bang_Ke_01_1_TCKT_TT89.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Works like ButtonClick_1 but opens the 01-2 template workbook for the button at row 8,
        /// column 1.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Hàm thuc thi khi bam vao button
                // idxRow, idxCol la vi tri button duoc bam

                if (idxRow==8&&idxCol==1)
                {
                    ShowBangKe("Bang_Ke_01_2_TCKT_TT89.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied into the temp folder and the copy is opened, so the file
                // under INTERFACE_TEMPLATES is not the one opened. Overwrite is true, so repeated
                // clicks replace the previous copy.
                string tempPath = System.IO.Path.GetTempPath() + sFileName;
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, tempPath, true);
                // Process.Start on a file path opens the file with the application associated with
                // its extension.
                System.Diagnostics.Process.Start(tempPath);
            }
            catch (Exception ex)
            {
                // A failure to copy or open is not rethrown. It is logged and message 0433 is
                // shown in a dialog, then the method returns normally.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                TAX.HTKK.Utilities.Control.frmMessage frm = new TAX.HTKK.Utilities.Control.frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
                return;
            }
        }

        /// <summary>
        /// Runs after a cell on sheet 2 changes; only edits in column L have an effect. iRow and
        /// iCol are treated as one-based: the value is read at iRow - 1 and iBangGOP - 1, while
        /// iCol is compared with the unadjusted column index.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = 2;
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                SheetView sView = winFpSpread.Sheets[sheetIndex];

                int iBangGOP = HTKKFile.ColumnLettersToIndex("L");
                int iBangRiengCaNhan = HTKKFile.ColumnLettersToIndex("N");

                // Convert.ToInt64 turns a null cell into 0, so clearing column L takes the "not
                // above threshold" branch. Non-numeric text throws and ends in the catch below.
                long iInput = Convert.ToInt64(sView.Cells[(int)iRow - 1, iBangGOP - 1].Value);

                // Two separate cut-offs: the first is used for KieuKy "D", the second for KieuKy
                // "M".
                DateTime dateSoSanh0526 = DateTime.ParseExact("13/05/2026", "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                DateTime dateSoSanh0526_02 = DateTime.ParseExact("01/05/2026", "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                string strNgayKe = "";
                // For "D", kyKKhai is parsed as a full day. For any other kind, "01/" is
                // prepended, so kyKKhai must then be in MM/yyyy form or ParseExact throws and the
                // change is only logged.
                if (PeriodInfo.KieuKy == "D") strNgayKe = PeriodInfo.kyKKhai;
                else strNgayKe = "01/" + PeriodInfo.kyKKhai;

                DateTime tempDate = DateTime.ParseExact(strNgayKe, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                // Worked example: a column L value of 700000000 in a period before the cut-off
                // exceeds 500000000, so LockUnLockCol gets both flags true. The same value on or
                // after the cut-off does not exceed 1000000000, so both flags are false. A value
                // equal to the threshold counts as not above it.
                if (iCol == iBangGOP)
                {
                    if (PeriodInfo.KieuKy == "D")
                    {
                        if(tempDate< dateSoSanh0526)
                        {
                            if (iInput > 500000000) GeneralFunctions.LockUnLockCol(sView, (int)iRow, iBangRiengCaNhan, true, true);
                            else GeneralFunctions.LockUnLockCol(sView, (int)iRow, iBangRiengCaNhan, false, false);
                        }
                        else
                        {
                            if (iInput > 1000000000) GeneralFunctions.LockUnLockCol(sView, (int)iRow, iBangRiengCaNhan, true, true);
                            else GeneralFunctions.LockUnLockCol(sView, (int)iRow, iBangRiengCaNhan, false, false);
                        }


                    }

                    // Applies the same rule for KieuKy "M" but compares the period's first day
                    // with the other cut-off. Other kinds reach neither block and leave column N
                    // untouched.
                    if (PeriodInfo.KieuKy == "M")
                    {
                        if (tempDate < dateSoSanh0526_02)
                        {
                            if (iInput > 500000000) GeneralFunctions.LockUnLockCol(sView, (int)iRow, iBangRiengCaNhan, true, true);
                            else GeneralFunctions.LockUnLockCol(sView, (int)iRow, iBangRiengCaNhan, false, false);
                        }
                        else
                        {
                            if (iInput > 1000000000) GeneralFunctions.LockUnLockCol(sView, (int)iRow, iBangRiengCaNhan, true, true);
                            else GeneralFunctions.LockUnLockCol(sView, (int)iRow, iBangRiengCaNhan, false, false);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors here are logged and not rethrown, so a bad edit does not propagate out of
                // the handler.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the three sheet validators in the order 0, 1, 2. Results are carried by pink cell
        /// highlights and tab colours. The method returns true whenever all three finish; any
        /// exception from them is logged and rethrown.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Hạn hàm kiem tra dư liệu
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the sheet-0 checkboxes against which detail sheets exist. level starts at this
        /// sheet's entry in levelWarning (0 when absent) and is only ever raised to 2 here, so a
        /// starting 1 survives only if no rule fires. The dictionary itself is not updated.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Ham kiem tra du lieu to khai
                int sheetIndex = 0;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                int level = 0;
                levelWarning.TryGetValue(sheetIndex, out level);

                string strRule_1 = "";
                bool hopNhat = ConvertHelpers.ToBoolOrDefault(sView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value, false);
                bool chothueBDS = ConvertHelpers.ToBoolOrDefault(sView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value, false);

                // Earlier highlights on both checkbox cells are cleared first, so a corrected
                // choice loses its pink marking on the next run.
                HTKKFile.RemoveValidateBackGround1(sView, cell_hoptackd[1], cell_hoptackd[0]);
                HTKKFile.RemoveValidateBackGround1(sView, cell_chothuebds[1], cell_chothuebds[0]);


                // Rules in this chain are checked in priority order: a wrong choice (E_15) hides
                // the missing-sheet checks E_16 and E_17. Example: hopNhat true, chothueBDS false
                // and SheetInfos[1] null gives E_16 only.
                if (!(hopNhat == true && chothueBDS == false || hopNhat == false && chothueBDS == true))
                {
                    // Điều kiện của if là hai checkbox cùng false hoặc cùng true
                    // Nếu không chọn đúng một loại, highlight lỗi tại ô checkbox
                    strRule_1 = "E_15"; // Rule 1 quy định về việc chọn loại khai báo
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId(strRule_1)), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cell_hoptackd[1], cell_hoptackd[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId(strRule_1)), 0);
                    level = 2; // Level 2 = báo lỗi nghiêm trọng
                }
                else if (hopNhat == true && ToKhaiInfo.SheetInfos[1] == null)
                {
                    //Sheet Hợp Tác Kinh Doanh được Checked nhưng dữ liệu nhận được bị NULL
                    strRule_1 = "E_16";
                    HTKKFile.SetNodeBackGroundPink(sView, cell_hoptackd[1], cell_hoptackd[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId(strRule_1)), 0);
                    level = 2;
                }
                else if (chothueBDS == true && ToKhaiInfo.SheetInfos[2] == null)
                {
                    //Sheet Cho thue BĐS được Checked nhưng dữ liệu nhận được bị NULL
                    strRule_1 = "E_17";
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId(strRule_1)), 0);
                    level = 2;
                }

                // Checked independently of the chain above: when ToKhaiPhatSinh is positive, sheet
                // 2 must exist. E_17 can therefore be set even if the checkbox choice already
                // failed.
                if (PeriodInfo.ToKhaiPhatSinh > 0 && ToKhaiInfo.SheetInfos[2] == null)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                    level = 2; 
                }

                // Having both detail sheets at once is flagged with E_31 on the second checkbox
                // cell.
                if(ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
                {
                    //Có cả 2 sheet Hợp Tác Kinh Doanh và Cho Thuê BĐS
                    HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")), 0);
                    level = 2;
                }

                // The tab colour reflects the final level: 2 gives pink, 1 gives yellow, anything
                // else gives white.
                if (level == 2) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates the table on sheet 1. It returns at once when that sheet info is null, leaving
        /// the sheet's cells and tab colour as they were.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Ham kiem tra du lieu Bảng 01-1/TCKT-TT89
                int sheetIndex = 1;
                //Kiểm tra dữ liệu tờ 2
                if (ToKhaiInfo.SheetInfos[sheetIndex] == null) return;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                int level = 0;
                levelWarning.TryGetValue(sheetIndex, out level);
                // Three messages are used: 0047 when the value in RowValue[1] fails the format
                // check, E_23 for duplicates and E_30 for a blank value. The last two are read
                // from cells of the sheet itself.
                string strRule_1 = HTKKFile.GetMessage("0047");
                string strRule_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string strRule_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                //Cột D (Tên người hợp tác)
                int iCot1 = HTKKFile.ColumnLettersToIndex("D") - 1;
                //Kiểm tra định dang MST cột E
                int iCot2 = HTKKFile.ColumnLettersToIndex("E") - 1;


                //Kiểm tra các dòng
                HTKKCMCTableInfo tableInfo = SheetInfo.Tables.First(t => t.TablePath == "PLuc_HKD_CNKD/CTietBKeHKD_CNKD");
                var rows = tableInfo.RowsValues;
                // DataLocationTemplateRowStart is used as one-based: row i of RowsValues maps to
                // spread row iRow + i - 1, and highlights for RowValue[1] go to column E.
                int iRow = tableInfo.Location.DataLocationTemplateRowStart;

                // All old marks in column E are removed before any new one is set. This clears
                // rows fixed since the last run, and it keeps the second loop from wiping marks it
                // has just set on earlier rows.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView, iRow + i - 1, iCot2, false);
                }
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    if (string.IsNullOrEmpty(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow + i - 1, iCot2, strRule_3, 0);
                        level = 2;
                    }

                    else if (!ValidateBase.CheckMaSoThueCCCD(rows[i].RowValue[1]) || rows[i].RowValue[1].Length >= 13)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow + i - 1, iCot2, strRule_1, 0);
                        level = 2;
                    }
                    // The duplicate check compares the pair RowValue[1] and RowValue[3] across all
                    // rows; the count includes the row itself, hence > 1. Example: rows 1 and 4
                    // with the same pair both get E_23, while the same RowValue[1] with a
                    // different RowValue[3] passes. Blank values also match each other, so two
                    // blank rows get both E_30 and E_23. The scan is quadratic in the row count.
                    if (rows.Count(r => r.RowValue[1] == rows[i].RowValue[1] && r.RowValue[3] == rows[i].RowValue[3]) > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow + i - 1, iCot2, strRule_2, 0);
                        level = 2;
                    }
 

                }
                if (level == 2) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Works like Validate_1 for the table on sheet 2, with highlights in column G.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Ham kiem tra du lieu Bảng 01-2/TCKT-TT89
                int sheetIndex = 2;
                //Kiểm tra dữ liệu tờ 3
                if (ToKhaiInfo.SheetInfos[sheetIndex] == null) return;
                SheetView sView = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                int level = 0;
                levelWarning.TryGetValue(sheetIndex, out level);
                string strRule_1 = HTKKFile.GetMessage("0047");
                string strRule_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string strRule_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                //Cột D
                int iCot1 = HTKKFile.ColumnLettersToIndex("D") - 1;
                //Kiểm tra định dang MST cột G
                int iCot2 = HTKKFile.ColumnLettersToIndex("G") - 1;


                //Kiểm tra các dòng
                HTKKCMCTableInfo tableInfo = SheetInfo.Tables.First(t => t.TablePath == "PLuc_CANHAN_TTS/CTietBKeCNTTS");
                var rows = tableInfo.RowsValues;
                int iRow = tableInfo.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView, iRow + i - 1, iCot2, false);
                }
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    if (string.IsNullOrEmpty(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow + i - 1, iCot2, strRule_3, 0);
                        level = 2;
                    }

                    else if (!ValidateBase.CheckMaSoThueCCCD(rows[i].RowValue[1]) || rows[i].RowValue[1].Length >= 13)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow + i - 1, iCot2, strRule_1, 0);
                        level = 2;
                    }
                    // Unlike sheet 1, duplicates here are judged by RowValue[1] alone: two rows
                    // with the same value are both flagged whatever their other columns hold.
                    if (rows.Count(r => r.RowValue[1] == rows[i].RowValue[1]) > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRow + i - 1, iCot2, strRule_2, 0);
                        level = 2;
                    }

                }
                if (level == 2) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sets each sheet-0 checkbox to whether the matching sheet info exists. Right after
        /// binding, the checkboxes therefore show exactly one choice whenever exactly one detail
        /// sheet is present.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

                if (ToKhaiInfo.SheetInfos[1] == null) sView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value = false;
                else sView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value = true;

                if (ToKhaiInfo.SheetInfos[2] == null) sView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value = false;
                else sView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value = true;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Ward and province names and codes are taken from PeriodInfo only while the cell
                // is still null, so values already entered are kept.
                if (sView.Cells[cell_xaphuongPl2[1], cell_xaphuongPl2[0]].Value == null) sView.Cells[cell_xaphuongPl2[1], cell_xaphuongPl2[0]].Value = PeriodInfo.TenXa;
                if (sView.Cells[cell_maXaphuongPl2[1], cell_maXaphuongPl2[0]].Value == null) sView.Cells[cell_maXaphuongPl2[1], cell_maXaphuongPl2[0]].Value = PeriodInfo.MaXa;
                if (sView.Cells[cell_tinhPl2[1], cell_tinhPl2[0]].Value == null) sView.Cells[cell_tinhPl2[1], cell_tinhPl2[0]].Value = PeriodInfo.TenTinh;
                if (sView.Cells[cell_maTinhPl2[1], cell_maTinhPl2[0]].Value == null) sView.Cells[cell_maTinhPl2[1], cell_maTinhPl2[0]].Value = PeriodInfo.MaTinh;
                
                // For KieuKy "D" and "M", the threshold depends on whether the period's first day
                // falls before this cut-off: before gives 500000000, on or after gives 1000000000.
                DateTime dateSoSanh0526 = DateTime.ParseExact("01/05/2026", "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                string strNgayKe = "";
                if (PeriodInfo.KieuKy == "D") strNgayKe = PeriodInfo.kyKKhai;
                // Other period kinds leave strNgayKe empty, which is why the parse below is
                // guarded by the kind check.
                if (PeriodInfo.KieuKy == "M") strNgayKe = "01/" + PeriodInfo.kyKKhai;
                if(PeriodInfo.KieuKy=="D"||PeriodInfo.KieuKy=="M")
                {
                    DateTime tempDate = DateTime.ParseExact(strNgayKe, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    if (tempDate < dateSoSanh0526) sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                    else sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                }
                
                // Quarterly periods use the year and quarter instead. In the year named in the
                // code, only Quy "1" gets 500000000; an earlier year gets 500000000 and a later
                // one 1000000000. Example: an earlier year with Quy "4" still gets 500000000.
                if(PeriodInfo.KieuKy=="Q")
                {
                    if(PeriodInfo.Nam=="2026")
                    {
                        if (PeriodInfo.Quy == "1") sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                        else sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                    }
                    else
                    {
                        // Convert.ToInt32 throws on a non-numeric Nam. Like a failed date parse,
                        // that is only logged, and the threshold cell keeps its previous value
                        // while the header cells filled above stay set.
                        if (Convert.ToInt32(PeriodInfo.Nam) < 2026) sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                        else sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                    }    
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
