/*
 * Handles grid events, validation and default values for a four-sheet FarPoint Spread form whose
 * rows on sheets 1 and 2 feed sheet 3. An edit on sheet 1 or 2 runs anHienNutTichGiamThue, which
 * sets lock flags on a row's giam thue column according to whether a value column is above zero.
 * It then runs daySangPLGiamThue_PL01_1 or _PL01_2, which copy mapped columns into sheet 3 through
 * GeneralFunctions.CopyTableToTable5. isValidDuLieuTK runs Validate_0, Validate_1 and Validate_2
 * in that order; each marks bad cells pink and colours its tab from a level seeded by
 * levelWarning. The column index fields are shared by all these paths, and most handlers log their
 * own exceptions instead of passing them on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Core = TAX.HTKK.Utilities.Core;
using Control = TAX.HTKK.Utilities.Control;
using Entity = TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.Linq;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Sheet indices are fixed throughout: sheet 0 holds the two ticks checked by Validate_0,
    /// sheets 1 and 2 hold the source tables, and sheet 3 receives rows copied from them. A null
    /// entry in ToKhaiInfo.SheetInfos marks a sheet that is absent.
    /// </summary>
    public class Tckt01TT89Nckt310
    {
        #region Utility Variables
        /// <summary>
        /// Cell ids are computed once per instance. Every use indexes them as Cells[id[1], id[0]],
        /// so element 1 is the row and element 0 the column, both used with no -1 adjustment.
        /// </summary>
        int[] cellThongTu = GeneralFunctions.ArrayCellId("V_11");
        int[] cell_hoptackd = GeneralFunctions.ArrayCellId("E_10");
        int[] cell_chothuebds = GeneralFunctions.ArrayCellId("E_12");
        int[] cell_xaphuongPl2 = GeneralFunctions.ArrayCellId("F_30");
        int[] cell_maXaphuongPl2 = GeneralFunctions.ArrayCellId("W_30");
        int[] cell_tinhPl2 = GeneralFunctions.ArrayCellId("E_32");
        int[] cell_maTinhPl2 = GeneralFunctions.ArrayCellId("W_32");

        // Sheet 1 columns
        int ct04_PL01_1 = Core.HTKKFile.ColumnLettersToIndex("D");
        /// <summary>
        /// Sheet 1 columns. The code subtracts 1 before indexing Cells but passes these unchanged
        /// to LockUnLockCol, so they are 1-based. daySangPLGiamThue_PL01_1 pairs D, E, F, J and AD
        /// with sheet 3 columns D, E, F, U and I.
        /// </summary>
        int ct05_PL01_1 = Core.HTKKFile.ColumnLettersToIndex("E");
        int ct9_PL01_1 = Core.HTKKFile.ColumnLettersToIndex("I");
        int ct9_CongThuc_PL01_1 = Core.HTKKFile.ColumnLettersToIndex("AD");
        int tenDanhMuc_PL01_1 = Core.HTKKFile.ColumnLettersToIndex("F");
        int maDanhMuc_PL01_1 = Core.HTKKFile.ColumnLettersToIndex("J");
        int colGiamThue_PL01_1 = Core.HTKKFile.ColumnLettersToIndex("X");
        int ct7_PL01_1 = Core.HTKKFile.ColumnLettersToIndex("G");

        // Sheet 2 columns
        int ct05_PL01_2 = Core.HTKKFile.ColumnLettersToIndex("C");
        /// <summary>
        /// Sheet 2 columns, also 1-based. S holds the tick that Validate_2 reads, P decides that
        /// tick's lock in anHienNutTichGiamThue, and M is the rightmost column whose edit triggers
        /// a copy to sheet 3.
        /// </summary>
        int ct06_PL01_2 = Core.HTKKFile.ColumnLettersToIndex("G");
        int ct12_CongThuc_PL01_2 = Core.HTKKFile.ColumnLettersToIndex("AB");
        int colGiamThue_PL01_2 = Core.HTKKFile.ColumnLettersToIndex("S");
        int ct09_PL01_2 = Core.HTKKFile.ColumnLettersToIndex("M");
        int ct12_PL01_2 = Core.HTKKFile.ColumnLettersToIndex("P");
        int colCt8_PL01_2 = Core.HTKKFile.ColumnLettersToIndex("L");
        int tenDanhMuc_PL01_2 = Core.HTKKFile.ColumnLettersToIndex("AD");
        int maDanhMuc_PL01_2 = Core.HTKKFile.ColumnLettersToIndex("AE");

        // Sheet 3 columns
        int ct07_PL01_3 = Core.HTKKFile.ColumnLettersToIndex("D");
        /// <summary>
        /// Sheet 3 target columns. Both copy methods write into these same five columns.
        /// </summary>
        int ct08_PL01_3 = Core.HTKKFile.ColumnLettersToIndex("E");
        int ct10_PL01_3 = Core.HTKKFile.ColumnLettersToIndex("I");
        int tenDanhMuc_PL01_3 = Core.HTKKFile.ColumnLettersToIndex("F");
        int maDanhMuc_PL01_3 = Core.HTKKFile.ColumnLettersToIndex("U");
        #endregion

        #region Events

        /// <summary>
        /// Opens the sheet 1 template only for the button at row 8, column 1. Every click this
        /// handler receives, on that button or any other, re-pushes sheet 1 into sheet 3.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 8 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_1_TCKT_TT89.xls");
                }
                daySangPLGiamThue_PL01_1(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Same as ButtonClick_1 for sheet 2, with its own template and push.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 8 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_2_TCKT_TT89.xls");
                }
                daySangPLGiamThue_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Copies the named workbook from the templates excel folder into the temp folder and opens
        /// the copy with the shell's default handler, so the template itself is not opened. A
        /// missing template, or no program registered for .xls, ends in the catch, which logs the
        /// error and shows message 0433.
        /// </summary>
        void ShowBangKe(string sFileName)
        {
            try
            {
                string fileTam = System.IO.Path.GetTempPath() + sFileName;
                // The overwrite flag lets a second click replace the copy left by the first;
                // without it File.Copy throws when the temp file already exists.
                System.IO.File.Copy(Core.HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, fileTam, true);
                System.Diagnostics.Process.Start(fileTam);
            }
            catch (Exception ex)
            {
                Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                var msgBox = new Control.frmMessage("0433", "3", "", "Thông báo");
                msgBox.ShowDialog();
            }
        }

        /// <summary>
        /// Handles an edit on sheet 2. When column L changes, the lock on column N of that row is
        /// set by comparing the L value with a limit picked from the period. Daily periods use
        /// 500000000 before one fixed cut-off date and 1000000000 from it on; monthly periods use
        /// the same amounts around a second fixed date. iRow is 1-based, since Cells is read at
        /// iRow - 1.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idx = 2;
                Entity.HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idx];
                SheetView sView = winFpSpread.Sheets[idx];
                int colCt07 = Core.HTKKFile.ColumnLettersToIndex("L");
                int colGiamThue = Core.HTKKFile.ColumnLettersToIndex("N");
                // Convert.ToInt64 turns an empty cell into 0, which falls into the unlocked
                // branch. Text that is not a number throws, and the catch logs it and skips the
                // rest of the handler.
                long ct07_PL01_2 = Convert.ToInt64(sView.Cells[(int)(iRow - 1), colCt07 - 1].Value);
                // Two fixed cut-off dates are parsed with an exact format. Daily periods are
                // compared with the first and monthly periods with the second.
                DateTime daySangCurrentPeriod = DateTime.ParseExact("13/05/2026", "dd/MM/yyyy", null);
                DateTime dateTT89 = DateTime.ParseExact("01/05/2026", "dd/MM/yyyy", null);
                string kyKhai = "";
                // For period type "D", kyKhai is already a full day string. For type "M" it is
                // taken as "MM/yyyy" and day 01 is added in front so that ParseExact can read it.
                // Other types are not parsed, as no threshold applies to them here.
                if (PeriodInfo.KieuKy == "D")
                    kyKhai = PeriodInfo.kyKKhai;
                else
                    kyKhai = "01/" + PeriodInfo.kyKKhai;
                // MinValue stays for period types other than D and M. The lock block below acts
                // only for D and M, so that value is never compared.
                DateTime dateKyKhai = DateTime.MinValue;
                if (PeriodInfo.KieuKy == "D" || PeriodInfo.KieuKy == "M")
                    dateKyKhai = DateTime.ParseExact(kyKhai, "dd/MM/yyyy", null);

                // Only an edit in column L changes the lock on N; edits elsewhere go straight to
                // the shared steps after this block.
                if (iCol == colCt07)
                {
                    if (PeriodInfo.KieuKy == "D")
                    {
                        // Worked case: a daily period before the cut-off with L = 600000000
                        // exceeds 500000000 and gets true, true. From the cut-off on, the same
                        // value is below 1000000000 and gets false, false. A value equal to the
                        // limit is not greater, so it also takes false, false.
                        if (dateKyKhai < daySangCurrentPeriod)
                        {
                            if (ct07_PL01_2 > 500000000)
                                GeneralFunctions.LockUnLockCol(sView, (int)iRow, colGiamThue, true, true);
                            else
                                GeneralFunctions.LockUnLockCol(sView, (int)iRow, colGiamThue, false, false);
                        }
                        else
                        {
                            if (ct07_PL01_2 > 1000000000)
                                GeneralFunctions.LockUnLockCol(sView, (int)iRow, colGiamThue, true, true);
                            else
                                GeneralFunctions.LockUnLockCol(sView, (int)iRow, colGiamThue, false, false);
                        }
                    }
                    // kyKKhai was turned into day 01 of its month above, so every month that
                    // starts before dateTT89 uses the 500000000 limit.
                    if (PeriodInfo.KieuKy == "M")
                    {
                        if (dateKyKhai < dateTT89)
                        {
                            if (ct07_PL01_2 > 500000000)
                                GeneralFunctions.LockUnLockCol(sView, (int)iRow, colGiamThue, true, true);
                            else
                                GeneralFunctions.LockUnLockCol(sView, (int)iRow, colGiamThue, false, false);
                        }
                        else
                        {
                            if (ct07_PL01_2 > 1000000000)
                                GeneralFunctions.LockUnLockCol(sView, (int)iRow, colGiamThue, true, true);
                            else
                                GeneralFunctions.LockUnLockCol(sView, (int)iRow, colGiamThue, false, false);
                        }
                    }
                }
                // Runs for every edit, not only for column L. When sheet 3 exists, it sets the
                // lock on column S of this row from column P, separately from the N column handled
                // above.
                anHienNutTichGiamThue(sView.FpSpread, ToKhaiInfo, 2, 3, (int)iRow, ct12_PL01_2, colGiamThue_PL01_2);
                // The comparison is 1-based, so only edits in column M or to its left refresh
                // sheet 3.
                if (iCol <= ct09_PL01_2)
                    daySangPLGiamThue_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Handles an edit on sheet 1. It first sets the lock on this row's X column from column I.
        /// It then pushes sheet 1 into sheet 3 only when the edited column lies left of X, so edits
        /// in X or beyond do not copy.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 1, 3, (int)iRow, ct9_PL01_1, colGiamThue_PL01_1);
                if (iCol < colGiamThue_PL01_1)
                    daySangPLGiamThue_PL01_1(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        public void CellEditchange_0(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try { }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Passes the edited row of sheet 3, with -1 as the column argument, to
        /// UpdateFromSViewToSInfo together with the first table's RowsInfo. When sheet 3 is absent,
        /// SheetInfos[3] is null and the catch logs the failure.
        /// </summary>
        public void CellChange_3(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                Entity.HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[3].Tables[0];
                GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[3], (int)iRow, -1, tableInfo.RowsInfo, tableInfo);
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Runs the three sheet checks in a fixed order. The result does not report what they
        /// found: problems appear only as pink cells and tab colours, and levelWarning is read,
        /// never written. Each Validate_ method catches its own exceptions, so false comes back
        /// only if an exception escapes those handlers.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, Entity.HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Checks the two ticks on sheet 0 against each other and against which appendix sheets
        /// exist. The two checks after the else-if chain run independently, so one cell can be
        /// marked more than once in a pass; any mark raises the level to 2.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idxSheet = 0;
                SheetView sView = winFpSpread.Sheets[idxSheet];
                Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxSheet];
                int tabLevel = 0;
                // TryGetValue leaves tabLevel at 0 when the dictionary has no entry for this
                // sheet, so such a sheet ends white when nothing is marked.
                levelWarning.TryGetValue(idxSheet, out tabLevel);
                bool hopTacKD = false, choThueDTBDS = false;
                // ToBoolOrDefault is given false as its default, so a cell with no value counts as
                // unticked.
                hopTacKD = Core.ConvertHelpers.ToBoolOrDefault(sView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value, false);
                choThueDTBDS = Core.ConvertHelpers.ToBoolOrDefault(sView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value, false);
                // Marks from an earlier run are cleared first, so a pair that is now valid loses
                // its pink background.
                Core.HTKKFile.RemoveValidateBackGround1(sView, cell_hoptackd[1], cell_hoptackd[0]);
                Core.HTKKFile.RemoveValidateBackGround1(sView, cell_chothuebds[1], cell_chothuebds[0]);
                // Exactly one of the two ticks must be set. Both set, or both clear, marks both
                // cells with the E_15 message and skips the two else-if checks.
                if ((hopTacKD && choThueDTBDS) || !(hopTacKD || choThueDTBDS))
                {
                    Core.HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                    Core.HTKKFile.SetNodeBackGroundPink(sView, cell_hoptackd[1], cell_hoptackd[0], Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                    tabLevel = 2;
                }
                else if ((hopTacKD && ToKhaiInfo.SheetInfos[1] == null))
                {
                    Core.HTKKFile.SetNodeBackGroundPink(sView, cell_hoptackd[1], cell_hoptackd[0], Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                    tabLevel = 2;
                }
                else if ((choThueDTBDS && ToKhaiInfo.SheetInfos[2] == null))
                {
                    Core.HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                    tabLevel = 2;
                }
                // This check does not depend on the ticks: a positive ToKhaiPhatSinh requires
                // sheet 2, and its E_17 mark can repeat the one placed just above.
                if (PeriodInfo.ToKhaiPhatSinh > 0 && ToKhaiInfo.SheetInfos[2] == null)
                {
                    Core.HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                    tabLevel = 2;
                }
                // Having both appendix sheets at once is marked with E_31 on the second tick,
                // whatever the ticks say.
                if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
                {
                    Core.HTKKFile.SetNodeBackGroundPink(sView, cell_chothuebds[1], cell_chothuebds[0], Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                    tabLevel = 2;
                }
                // Level 2 gives pink, a seeded 1 with no marks gives yellow, and any other value
                // gives white.
                if (tabLevel == 2)
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.Pink;
                else if (tabLevel == 1)
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.White;
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Validates each row of the PLuc_HKD_CNKD/CTietBKeHKD_CNKD table on sheet 1. It returns at
        /// once, leaving the tab colour as it was, when sheet 1 is absent.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idxSheet = 1;
                if (ToKhaiInfo.SheetInfos[idxSheet] == null) return;

                SheetView sView = winFpSpread.Sheets[idxSheet];
                Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxSheet];
                int tabLevel = 0;
                levelWarning.TryGetValue(idxSheet, out tabLevel);

                string msgInvalid = Core.HTKKFile.GetMessage("0047");
                string msgExistNgoaiTru = Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgRequireExistNgoaiTru = Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));

                int colMst = Core.HTKKFile.ColumnLettersToIndex("D") - 1;
                int colTen = Core.HTKKFile.ColumnLettersToIndex("E") - 1;

                // First throws when no table has this path; the catch logs it and no row is
                // checked.
                var tableInfo = ToKhaiInfo.SheetInfos[idxSheet].Tables.First(t => t.TablePath == "PLuc_HKD_CNKD/CTietBKeHKD_CNKD");
                var rows = tableInfo.RowsValues;
                // For list item i the code uses grid row startRow + i - 1.
                int startRow = tableInfo.Location.DataLocationTemplateRowStart;

                // Marks in both checked columns are cleared before any row is tested. This way a
                // duplicate found later in the pass cannot be wiped by the clearing of a row that
                // comes after it.
                for (int i = 0; i < rows.Count; i++)
                {
                    Core.HTKKFile.RemoveValidate(sView, startRow + i - 1, colTen, false);
                    Core.HTKKFile.RemoveValidate(sView, startRow + i - 1, ct7_PL01_1 - 1, false);
                }

                for (int i = 0; i < rows.Count; i++)
                {
                    // RowValue[1] is the value under test. Empty gives the E_30 message; otherwise
                    // the value must pass CheckMaSoThueCCCD and be at most 12 characters, so a
                    // 13-character value fails even if that check accepts it.
                    if (string.IsNullOrEmpty(rows[i].RowValue[1]))
                    {
                        Core.HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colTen, msgRequireExistNgoaiTru);
                        tabLevel = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThueCCCD(rows[i].RowValue[1]) || rows[i].RowValue[1].Length >= 13)
                    {
                        Core.HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colTen, msgInvalid);
                        tabLevel = 2;
                    }
                    // A row counts itself, so more than one match means a duplicate. All rows
                    // sharing both RowValue[1] and RowValue[3] are marked: two such rows out of
                    // five both get E_23. Each row rescans the whole list.
                    if (rows.Count(r => r.RowValue[1] == rows[i].RowValue[1] && r.RowValue[3] == rows[i].RowValue[3]) > 1)
                    {
                        Core.HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colTen, msgExistNgoaiTru);
                        tabLevel = 2;
                    }

                    string valueMst = rows[i].RowValue[1];
                    string msgKKTL0407 = $"Tổng chỉ tiêu [07] cùng 1 mã số thuế {valueMst} của tất cả các ngành nghề trên bảng kê >10 tỷ không được giảm thuế";
                    double ct07Sum = 0;
                    // The positions of ct05, ct07 and ct09a are found from the table's paths
                    // rather than fixed indices.
                    int ct5Index = GeneralFunctions.GetIndexColFromPath_Dinamic(tableInfo, "ct05");
                    int ct7Index = GeneralFunctions.GetIndexColFromPath_Dinamic(tableInfo, "ct07");
                    int ct9aIndex = GeneralFunctions.GetIndexColFromPath_Dinamic(tableInfo, "ct09a");

                    // Gathers every row whose ct05 value equals this row's RowValue[1], then sums
                    // ct07 only where ct09a is true. Example: two rows with ct07 of 6000000000 and
                    // 5000000000, both with ct09a true, sum to 11000000000.
                    var listMst = tableInfo.RowsValues.FindAll(x => x.RowValue[ct5Index] == valueMst);
                    foreach (var item in listMst)
                    {
                        // Convert.ToBoolean accepts True or False in any case and treats a null
                        // string as false. Any other text throws; the catch logs it, and the
                        // remaining rows and the tab colour are skipped.
                        bool checkCT09a = Convert.ToBoolean(item.RowValue[ct9aIndex]);
                        if (checkCT09a)
                        {
                            // A null ct07 string converts to 0 and adds nothing.
                            ct07Sum = ct07Sum + Convert.ToDouble(item.RowValue[ct7Index]);
                        }
                    }
                    bool giamThue = Convert.ToBoolean(sView.Cells[startRow + i - 1, colGiamThue_PL01_1 - 1].Value);
                    // Only this row's own X tick decides the mark. In the 11000000000 example
                    // every row in the group with X ticked is marked on its G column; rows without
                    // the tick are not.
                    if (ct07Sum > 10000000000 && giamThue)
                    {
                        Core.HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, ct7_PL01_1 - 1, msgKKTL0407);
                        tabLevel = 2;
                    }
                }

                if (tabLevel == 2)
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.Pink;
                else if (tabLevel == 1)
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.White;
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Follows the same pattern as Validate_1 for the PLuc_CANHAN_TTS/CTietBKeCNTTS table on
        /// sheet 2. The duplicate test uses RowValue[1] alone, and a giam thue rule depends on
        /// sheet 3.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idxSheet = 2;
                if (ToKhaiInfo.SheetInfos[idxSheet] == null) return;

                SheetView sView = winFpSpread.Sheets[idxSheet];
                Entity.HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxSheet];
                int tabLevel = 0;
                levelWarning.TryGetValue(idxSheet, out tabLevel);

                string msgInvalid = Core.HTKKFile.GetMessage("0047");
                string msgExistNgoaiTru = Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string msgRequireExists = Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
                string msgInvalidDKCTGiamThueTT89 = Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));
                string msgInvalidCt06 = Core.HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));

                int colMst = Core.HTKKFile.ColumnLettersToIndex("D") - 1;
                int colTen = Core.HTKKFile.ColumnLettersToIndex("G") - 1;

                var tableInfo = ToKhaiInfo.SheetInfos[idxSheet].Tables.First(t => t.TablePath == "PLuc_CANHAN_TTS/CTietBKeCNTTS");
                var rows = tableInfo.RowsValues;
                int startRow = tableInfo.Location.DataLocationTemplateRowStart;

                // Marks in columns G and L are cleared up front, for the same reason as in
                // Validate_1.
                for (int i = 0; i < rows.Count; i++)
                {
                    Core.HTKKFile.RemoveValidate(sView, startRow + i - 1, colTen, false);
                    Core.HTKKFile.RemoveValidate(sView, startRow + i - 1, colCt8_PL01_2 - 1, false);
                }

                for (int i = 0; i < rows.Count; i++)
                {
                    if (string.IsNullOrEmpty(rows[i].RowValue[1]))
                    {
                        Core.HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colTen, msgRequireExists);
                        tabLevel = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThueCCCD(rows[i].RowValue[1]) || rows[i].RowValue[1].Length >= 13)
                    {
                        Core.HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colTen, msgInvalid);
                        tabLevel = 2;
                    }
                    // Two rows with the same RowValue[1] are both marked even if their other
                    // fields differ.
                    if (rows.Count(r => r.RowValue[1] == rows[i].RowValue[1]) > 1)
                    {
                        Core.HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colTen, msgExistNgoaiTru);
                        tabLevel = 2;
                    }

                    string valueMst = rows[i].RowValue[1];
                    bool giamThue = Convert.ToBoolean(sView.Cells[startRow + i - 1, colGiamThue_PL01_2 - 1].Value);
                    Entity.HTKKCMCSheetInfo sInfo2 = ToKhaiInfo.SheetInfos[3];
                    // With the S tick set, the row needs sheet 3 and at least one row in sheet 3's
                    // first table whose RowValue[2] equals this row's value; otherwise E_33 is
                    // marked on column G. The continue then skips the L check for that row, so a
                    // row gets at most one of the E_33 and E_34 marks.
                    if (giamThue)
                    {
                        if (sInfo2 == null)
                        {
                            Core.HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colTen, msgInvalidDKCTGiamThueTT89);
                            tabLevel = 2;
                            continue;
                        }
                        var tableInfo2 = sInfo2.Tables[0];
                        var values = tableInfo2.RowsValues.FindAll(x => x.RowValue[2] == valueMst);
                        if (values.Count == 0)
                        {
                            Core.HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colTen, msgInvalidDKCTGiamThueTT89);
                            tabLevel = 2;
                            continue;
                        }
                    }
                    double ct8Value = Convert.ToDouble(sView.Cells[startRow + i - 1, colCt8_PL01_2 - 1].Value);
                    if (ct8Value > 10000000000 && giamThue)
                    {
                        Core.HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colCt8_PL01_2 - 1, msgInvalidCt06);
                        tabLevel = 2;
                    }
                }

                if (tabLevel == 2)
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.Pink;
                else if (tabLevel == 1)
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.White;
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }
        #endregion

        #region Autobind

        /// <summary>
        /// Sets the two activity ticks to match which appendices exist, so a newly loaded form
        /// agrees with the rules Validate_0 enforces.
        /// </summary>
        public void AutoBindData_0(SheetView sView, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, Entity.HTKKHeaderInfo HeaderInfo)
        {
            // Each tick is set to true exactly when the matching SheetInfos entry is non-null.
            // When both appendices exist, or neither does, Validate_0 will still report E_15.
            try
            {
                sView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value = !(ToKhaiInfo.SheetInfos[1] == null);
                sView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value = !(ToKhaiInfo.SheetInfos[2] == null);
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Fills four place cells on sheet 2 from PeriodInfo only when they are empty, so values
        /// already loaded or typed are kept. It then writes a limit into cell V_11 based on the
        /// period, and finally runs the lock pass over every row's S column.
        /// </summary>
        public void AutoBindData_2(SheetView sView, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, Entity.HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (sView.Cells[cell_xaphuongPl2[1], cell_xaphuongPl2[0]].Value == null)
                    sView.Cells[cell_xaphuongPl2[1], cell_xaphuongPl2[0]].Value = PeriodInfo.TenXa;
                if (sView.Cells[cell_maXaphuongPl2[1], cell_maXaphuongPl2[0]].Value == null)
                    sView.Cells[cell_maXaphuongPl2[1], cell_maXaphuongPl2[0]].Value = PeriodInfo.MaXa;
                if (sView.Cells[cell_tinhPl2[1], cell_tinhPl2[0]].Value == null)
                    sView.Cells[cell_tinhPl2[1], cell_tinhPl2[0]].Value = PeriodInfo.TenTinh;
                if (sView.Cells[cell_maTinhPl2[1], cell_maTinhPl2[0]].Value == null)
                    sView.Cells[cell_maTinhPl2[1], cell_maTinhPl2[0]].Value = PeriodInfo.MaTinh;

                // Daily and monthly periods are compared with dateTT89, monthly ones as day 01 of
                // their month. Earlier periods get 500000000 and later ones 1000000000.
                DateTime dateTT89 = DateTime.ParseExact("01/05/2026", "dd/MM/yyyy", null);
                string kyKhai = "";
                if (PeriodInfo.KieuKy == "D")
                    kyKhai = PeriodInfo.kyKKhai;
                if (PeriodInfo.KieuKy == "M")
                    kyKhai = "01/" + PeriodInfo.kyKKhai;
                if (PeriodInfo.KieuKy == "D" || PeriodInfo.KieuKy == "M")
                {
                    DateTime dateKyKhai = DateTime.ParseExact(kyKhai, "dd/MM/yyyy", null);
                    if (dateKyKhai < dateTT89)
                        sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                    else
                        sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                }
                // Quarterly periods are compared by year and quarter rather than by date. In the
                // year written in the code, only quarter 1 gets 500000000; an earlier year gets
                // 500000000 and a later one 1000000000. A non-numeric Nam makes Convert.ToInt32
                // throw, and the catch then skips the lock pass. Period types other than D, M and
                // Q leave V_11 unchanged.
                if (PeriodInfo.KieuKy == "Q")
                {
                    if(PeriodInfo.Nam == "2026")
                    {
                        if(PeriodInfo.Quy == "1")
                            sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                        else
                            sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                    }
                    else
                    {
                        if (Convert.ToInt32(PeriodInfo.Nam) < 2026)
                        {
                            sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                        }
                        else
                        {
                            sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                        }
                    }
                }    
                // An iRow of -1 requests the full pass over all rows of sheet 2.
                anHienNutTichGiamThue(sView.FpSpread, ToKhaiInfo, 2, 3,-1, ct12_PL01_2, colGiamThue_PL01_2);
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }
        /// <summary>
        /// Sheet 1 gets only the full lock pass over column X, driven by column I.
        /// </summary>
        public void AutoBindData_1(SheetView sView, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, Entity.HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                anHienNutTichGiamThue(sView.FpSpread, ToKhaiInfo, 1, 3, -1, ct9_PL01_1, colGiamThue_PL01_1);
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        #endregion

        #region Custom Event

        // description: load data sheet phụ lục
        public void FinishImportExcel(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo)
        {
            // Any active sheet other than 1, including sheets 0 and 3, leads to the sheet 2 push.
            try
            {
                if (winFpSpread.ActiveSheetIndex == 1)
                    daySangPLGiamThue_PL01_1(winFpSpread, ToKhaiInfo);
                else
                    daySangPLGiamThue_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Copies sheet 1 rows into sheet 3 with CopyTableToTable5. It passes every table of sheet
        /// 1, the column map below, the X column and the string "true". If sheet 1 or sheet 3 is
        /// absent, the Tables access throws a NullReferenceException, which is logged, and nothing
        /// is copied.
        /// </summary>
        public void daySangPLGiamThue_PL01_1(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[1], sViewGiamThue = winFpSpread.Sheets[3];
                Entity.HTKKCMCSheetInfo sheetInfoPL = ToKhaiInfo.SheetInfos[1], sheetInfoGiamThue = ToKhaiInfo.SheetInfos[3];
                Entity.HTKKCMCTableInfo tableInfoGiamThue = sheetInfoGiamThue.Tables[0];

                // Keys are sheet 1 source columns and values are the sheet 3 columns they go to,
                // both 1-based: D to D, E to E, F to F, J to U and AD to I.
                Dictionary<int, int> columnInfoPL = new Dictionary<int, int>()
                {
                    { ct04_PL01_1, ct07_PL01_3 },
                    { ct05_PL01_1, ct08_PL01_3 },
                    { tenDanhMuc_PL01_1, tenDanhMuc_PL01_3 },
                    { maDanhMuc_PL01_1, maDanhMuc_PL01_3 },
                    { ct9_CongThuc_PL01_1,  ct10_PL01_3 },//AD                
                };

                Dictionary<string, int> colFormulas = new Dictionary<string, int>();
                GeneralFunctions.CopyTableToTable5(sViewPL, sViewGiamThue, sheetInfoGiamThue, sheetInfoPL.Tables.ToList(), 0, columnInfoPL, true, ref colFormulas, false, colGiamThue_PL01_1, "true");
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Performs the same copy for sheet 2 into the same sheet 3 columns, keyed by the S column.
        /// </summary>
        public void daySangPLGiamThue_PL01_2(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sViewPL = winFpSpread.Sheets[2], sViewGiamThue = winFpSpread.Sheets[3];
                Entity.HTKKCMCSheetInfo sheetInfoPL = ToKhaiInfo.SheetInfos[2], sheetInfoGiamThue = ToKhaiInfo.SheetInfos[3];
                Entity.HTKKCMCTableInfo tableInfoGiamThue = sheetInfoGiamThue.Tables[0];

                // C goes to D, G to E, AD to F, AE to U and AB to I.
                Dictionary<int, int> columnInfoPL = new Dictionary<int, int>()
                {
                    { ct05_PL01_2, ct07_PL01_3 },
                    { ct06_PL01_2, ct08_PL01_3 },
                    { tenDanhMuc_PL01_2, tenDanhMuc_PL01_3 },
                    { maDanhMuc_PL01_2, maDanhMuc_PL01_3 },
                    { ct12_CongThuc_PL01_2,  ct10_PL01_3 },//AB                
                };

                Dictionary<string, int> colFormulas = new Dictionary<string, int>();
                GeneralFunctions.CopyTableToTable5(sViewPL, sViewGiamThue, sheetInfoGiamThue, sheetInfoPL.Tables.ToList(), 0, columnInfoPL, true, ref colFormulas, false, colGiamThue_PL01_2, "true");
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }
        #endregion

        #region UpdateFormula
        /// <summary>
        /// The sheet 2 formula refresh re-runs the copy. It returns true whatever happens, because
        /// the copy logs its own errors.
        /// </summary>
        public bool UpdateFormula_2(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo)
        {
            daySangPLGiamThue_PL01_2(winFpSpread, ToKhaiInfo);
            return true;
        }
        /// <summary>
        /// Does the same for sheet 1.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo)
        {
            daySangPLGiamThue_PL01_1(winFpSpread, ToKhaiInfo);
            return true;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Sets the lock state of the colGiamThue column on sheet sheetPLChinh from whether
        /// colColSoThueDaKhauTru is above zero. An iRow of 0 or more handles that one 1-based row;
        /// a negative iRow walks every row of every table. Tables named 01_1_XSBHDC_3 are left
        /// untouched in both modes.
        /// </summary>
        public void anHienNutTichGiamThue(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, int sheetPLChinh, int sheetPLGiamThue, int iRow, int colColSoThueDaKhauTru, int colGiamThue)
        {
            try
            {
                SheetView sViewChinh = winFpSpread.Sheets[sheetPLChinh];
                Entity.HTKKCMCSheetInfo sInfoChinh = ToKhaiInfo.SheetInfos[sheetPLChinh];
                Entity.HTKKCMCSheetInfo sInfoGiamThue = ToKhaiInfo.SheetInfos[sheetPLGiamThue];

                // Without the sheet 3 entry, a full pass passes true, true for every row whatever
                // its value, and a single-row call changes nothing.
                if (sInfoGiamThue == null)
                {
                    if (iRow < 0)
                    {
                        foreach (Entity.HTKKCMCTableInfo tableInfo in sInfoChinh.Tables)
                        {
                            if (tableInfo.TableName == "01_1_XSBHDC_3")
                                continue;
                            int startRow = tableInfo.Location.DataLocationTemplateRowStart;
                            for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                            {
                                GeneralFunctions.LockUnLockCol(sViewChinh, startRow + i, colGiamThue, true, true);
                            }
                        }
                    }
                    return;
                }
                if (iRow >= 0)
                {
                    // DetectIndexOfTable finds which table the row belongs to, so rows in the
                    // excluded table keep their state.
                    int idxTable = GeneralFunctions.DetectIndexOfTable(sInfoChinh, iRow);
                    if (sInfoChinh.Tables[idxTable].TableName == "01_1_XSBHDC_3")
                        return;
                    // Zero, a negative number or an empty cell (converted to 0) gives true, true,
                    // while a positive value such as 250000 gives false, false. Text that is not a
                    // number throws and is logged.
                    double ct09 = Convert.ToDouble(sViewChinh.Cells[iRow - 1, colColSoThueDaKhauTru - 1].Value);
                    GeneralFunctions.LockUnLockCol(sViewChinh, iRow, colGiamThue, (!(ct09 > 0)? true:false), (!(ct09 > 0) ? true : false));
                }
                else
                {
                    foreach (Entity.HTKKCMCTableInfo tableInfo in sInfoChinh.Tables)
                    {
                        if (tableInfo.TableName == "01_1_XSBHDC_3")
                            continue;
                        // Rows run from startRow to startRow + count - 1. Cells is read at row - 1
                        // while LockUnLockCol gets the 1-based row, matching the single-row
                        // branch.
                        int startRow = tableInfo.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            double ct09 = Convert.ToDouble(sViewChinh.Cells[startRow + i - 1, colColSoThueDaKhauTru - 1].Value);
                            GeneralFunctions.LockUnLockCol(sViewChinh, startRow + i, colGiamThue, (!(ct09 > 0)? true:false), (!(ct09 > 0) ? true : false));
                        }
                    }
                }
            }
            catch (Exception ex) { Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }
        /// <summary>
        /// Runs the full lock pass on sheets 1 and 2. Whether sheet 3 currently exists decides
        /// between value-based locks and locking every row, so the result follows the current sheet
        /// 3 state.
        /// </summary>
        public void Refresh_3(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 1, 3,-1, ct9_PL01_1, colGiamThue_PL01_1);
            anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 2, 3,-1, ct12_PL01_2, colGiamThue_PL01_2);
        }
        #endregion
    }
}
