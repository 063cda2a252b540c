/*
 * Drives a four-sheet tax declaration in a FarPoint spreadsheet. Sheet 0 holds two checkboxes that
 * choose which detail sheet applies, sheets 1 and 2 hold per-taxpayer detail tables, and sheet 3
 * holds reduction rows keyed by MST. Cell-change, button, import, bind and formula entry points
 * keep sheet 3 in step with sheet 2 by copying mapped columns across. They also lock or unlock
 * each detail row's reduction tick depending on whether that row shows withheld tax. Validation
 * runs four sheet checks in a fixed order, marking bad cells pink with a message and colouring
 * each tab pink, yellow or white. Sheets are reached by fixed index, and a null entry in
 * ToKhaiInfo.SheetInfos means that sheet is absent.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Apart from fixed column and cell positions computed at construction, the class holds no
    /// state, and the shown code only reads those fields. Every method reaches its sheets by fixed
    /// index into both the FpSpread and ToKhaiInfo.SheetInfos.
    /// </summary>
    public class BusinessTaxDeclarationSheet01
    {
        //Excel Col
        int colCt5_PL01_1 = HTKKFile.ColumnLettersToIndex("E");
        /// <summary>
        /// Sheet 1 columns as returned by ColumnLettersToIndex. Every use subtracts 1 when indexing
        /// Cells and passes the value unchanged to LockUnLockCol, so these are treated as
        /// one-based. H holds the withheld tax that decides the tick lock, and W holds the
        /// reduction tick.
        /// </summary>
        int colCt6_PL01_1 = HTKKFile.ColumnLettersToIndex("F");
        int colCt7_PL01_1 = HTKKFile.ColumnLettersToIndex("H");
        int colGiamThue_PL01_1 = HTKKFile.ColumnLettersToIndex("W");

        //Excel Col
        int ct05_PL01_2 = HTKKFile.ColumnLettersToIndex("C");
        /// <summary>
        /// Sheet 2 columns, using the same one-based convention. C, G, Z, AB and AC are the sources
        /// copied to sheet 3, P decides the tick lock in S, M bounds which edits trigger a copy,
        /// and L carries the amount limited to 10,000,000,000 when the row is ticked.
        /// </summary>
        int ct06_PL01_2 = HTKKFile.ColumnLettersToIndex("G");
        int ct12_CongThuc_PL01_2 = HTKKFile.ColumnLettersToIndex("Z");
        int colGiamThue_PL01_2 = HTKKFile.ColumnLettersToIndex("S");
        int colCt9_PL01_2 = HTKKFile.ColumnLettersToIndex("M");
        int ct12_PL01_2 = HTKKFile.ColumnLettersToIndex("P");
        int colCt8_PL01_2 = HTKKFile.ColumnLettersToIndex("L");
        int tenDanhMuc_PL01_2 = HTKKFile.ColumnLettersToIndex("AB");
        int maDanhMuc_PL01_2 = HTKKFile.ColumnLettersToIndex("AC");
        //Excel Col
        int ct07_PL01_3 = HTKKFile.ColumnLettersToIndex("D");
        int ct08_PL01_3 = HTKKFile.ColumnLettersToIndex("E");
        int ct10_PL01_3 = HTKKFile.ColumnLettersToIndex("I");
        int tenDanhMuc_PL01_3 = HTKKFile.ColumnLettersToIndex("F");
        int maDanhMuc_PL01_3 = HTKKFile.ColumnLettersToIndex("U");


        /// <summary>
        /// Positions from ArrayCellId are read as [column, row], since every use indexes
        /// Cells[pos[1], pos[0]]. The V_11 cell receives the threshold amount in AutoBindData_2.
        /// E_10 and E_12 are the two sheet 0 checkboxes that Validate_0 requires to differ.
        /// </summary>
        int[] cellThongTu = GeneralFunctions.ArrayCellId("V_11");
        int[] cell_hoptackd = GeneralFunctions.ArrayCellId("E_10");
        int[] cell_chothuebds = GeneralFunctions.ArrayCellId("E_12");

        //Thuê TNCN
        int[] cell_xaphuongPl2 = GeneralFunctions.ArrayCellId("F_30");
        /// <summary>
        /// Sheet 2 cells that AutoBindData_2 fills from the PeriodInfo location names and codes.
        /// </summary>
        int[] cell_maXaphuongPl2 = GeneralFunctions.ArrayCellId("W_30");
        int[] cell_tinhPl2 = GeneralFunctions.ArrayCellId("E_32");
        int[] cell_maTinhPl2 = GeneralFunctions.ArrayCellId("W_32");
        /// <summary>
        /// Only the button at row 8, column 1 acts, opening the sheet 1 template workbook; other
        /// clicks do nothing. Errors are logged and rethrown to the caller.
        /// </summary>
        public void ButtonClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 8 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_1_CNKD_TCKT_HKD.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Unlike ButtonClick_1, every call recopies sheet 2 rows into sheet 3, whether or not the
        /// click was on the template button at row 8, column 1.
        /// </summary>
        public void ButtonClick_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 8 && idxCol == 1)
                {
                    ShowBangKe("Bang_Ke_01_2_CNKD_TCKT_HKD.xls");
                }

                daySangPLGiamThue_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Copies the named workbook from the excel folder under INTERFACE_TEMPLATES into the
        /// user's temp folder, overwriting any earlier copy, then opens that copy through the
        /// shell's default handler, so the template itself is never opened. Any failure, such as a
        /// missing template or no program registered for the file type, is logged and shown as
        /// message 0433 instead of reaching the caller.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string fileNamedest = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, fileNamedest, true);
                Process.Start(fileNamedest);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage f = new frmMessage("0433", "3", "", "Thông báo");
                f.ShowDialog();
                return;
            }
        }
        /// <summary>
        /// Any edit on sheet 1 re-evaluates the reduction tick of every row, not just the edited
        /// one, because -1 is passed as the row. Errors are only logged, so the edit is not
        /// interrupted.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 1, 3, -1, colCt7_PL01_1, colGiamThue_PL01_1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idxPlThue = 2;
                HTKKCMCSheetInfo plthueInfo = ToKhaiInfo.SheetInfos[idxPlThue];
                SheetView plthueview = winFpSpread.Sheets[idxPlThue];
                // colMST and colSoTienThue are one-based like the fields. Column L is read at
                // colMST - 1 but compared to iCol unchanged, so iRow and iCol arrive one-based
                // here too.
                int colMST = HTKKFile.ColumnLettersToIndex("L");
                int colSoTienThue = HTKKFile.ColumnLettersToIndex("N");
                double mst;
                // The TryParse result is ignored, so an empty or non-numeric cell leaves mst at 0.
                double.TryParse(Convert.ToString(plthueview.Cells[(int)iRow - 1, colMST - 1].Value), out mst);
                // Two separate cutover constants are used: startOLD applies to daily periods and
                // newKKOLDM to monthly ones.
                DateTime startOLD = DateTime.ParseExact("13/05/2026", "dd/MM/yyyy", null);
                DateTime newKKOLDM = DateTime.ParseExact("01/05/2026", "dd/MM/yyyy", null);
                string kieuKyValue = "";
                // A monthly kyKKhai is prefixed with day 01 so that both period types parse with
                // one pattern. A malformed value throws; the catch below only logs it, which skips
                // both the tick refresh and the copy to sheet 3.
                if (PeriodInfo.KieuKy == "D")
                    kieuKyValue = PeriodInfo.kyKKhai;
                else
                    kieuKyValue = "01/" + PeriodInfo.kyKKhai;
                // A daily period is expected as "dd/MM/yyyy" and a monthly one as "MM/yyyy". Any
                // other period type is not parsed, as no threshold applies to it here.
                DateTime kyKhaiValue = DateTime.MinValue;
                if (PeriodInfo.KieuKy == "D" || PeriodInfo.KieuKy == "M")
                    kyKhaiValue = DateTime.ParseExact(kieuKyValue, "dd/MM/yyyy", null);
                // The lock reacts only to edits in column L; edits to other columns go straight to
                // the tick refresh.
                if (iCol == colMST)
                {
                    if (PeriodInfo.KieuKy == "D")
                    {
                        if (kyKhaiValue < startOLD)
                        {
                            // The locking rule depends on the declaration period. Daily periods
                            // before 13/05/2026 use a 500,000,000 limit and later ones use
                            // 1,000,000,000. The value in column L is parsed as a number, and any
                            // unparsable value becomes 0, which leaves the cell unlocked.
                            if (mst <= 500000000)
                                GeneralFunctions.LockUnLockCol(plthueview, (int)iRow, colSoTienThue, false, false);
                            else //Khóa ô, không cho nhập liệu
                                GeneralFunctions.LockUnLockCol(plthueview, (int)iRow, colSoTienThue, true, true);
                        }
                        else
                        {
                            // Worked example: a value of 600,000,000 in a daily period exceeds the
                            // lower limit, so before startOLD column N is locked. From startOLD
                            // on, the same value stays under 1,000,000,000 and the cell is left
                            // open.
                            if (mst <= 1000000000)
                                GeneralFunctions.LockUnLockCol(plthueview, (int)iRow, colSoTienThue, false, false);
                            else //Khóa ô, không cho nhập liệu
                                GeneralFunctions.LockUnLockCol(plthueview, (int)iRow, colSoTienThue, true, true);
                        }
                    }
                    // Monthly periods apply the same two limits but switch at newKKOLDM. Quarterly
                    // and other period types fall through with no change to column N.
                    if (PeriodInfo.KieuKy == "M")
                    {
                        if (kyKhaiValue < newKKOLDM)
                        {
                            if (mst <= 500000000)
                                GeneralFunctions.LockUnLockCol(plthueview, (int)iRow, colSoTienThue, false, false);
                            else //Khóa ô, không cho nhập liệu
                                GeneralFunctions.LockUnLockCol(plthueview, (int)iRow, colSoTienThue, true, true);
                        }
                        else
                        {
                            if (mst <= 1000000000)
                                GeneralFunctions.LockUnLockCol(plthueview, (int)iRow, colSoTienThue, false, false);
                            else //Khóa ô, không cho nhập liệu
                                GeneralFunctions.LockUnLockCol(plthueview, (int)iRow, colSoTienThue, true, true);
                        }
                    }
                }

                // This runs after the lock step and re-evaluates every sheet 2 row's reduction
                // tick against its column P value.
                anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 2, 3, -1, ct12_PL01_2, colGiamThue_PL01_2);
                // Because column M is one-based and the comparison is less than or equal, edits in
                // columns A through M push rows to sheet 3, while later columns do not.
                if (iCol <= colCt9_PL01_2) //k update PL03 khi thay đổi doanh thu
                    daySangPLGiamThue_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Passes the edited sheet 3 row, with -1 as the column, and table 0's row list to
        /// UpdateFromSViewToSInfo, tying the grid to the model that Validate_1 and Validate_3 read.
        /// If sheet 3 is absent, indexing its tables throws and the error is only logged.
        /// </summary>
        public void CellChange_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[3].Tables[0];
                GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[3], (int)iRow, -1, tableInfo.RowsInfo, tableInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Runs the four sheet checks in order and returns true whenever none throws. Findings are
        /// reported only as pink cells and tab colours, never through the return value. Order
        /// matters: Validate_1 may turn the sheet 3 tab pink, and Validate_3 runs last and leaves a
        /// pink tab pink. levelWarning supplies each sheet's starting level by sheet index and is
        /// only read.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #region ValidateData Screen
        /// <summary>
        /// Checks the sheet 0 checkboxes against which detail sheets exist. Exactly one box must be
        /// ticked, the ticked box's sheet must exist, a positive ToKhaiPhatSinh needs sheet 2, and
        /// sheets 1 and 2 must not both exist. Each failure marks a box pink with a message read
        /// from a sheet cell.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)//PL01-1
        {
            try
            {
                int idxPl = 0;
                SheetView plView = winFpSpread.Sheets[idxPl];
                HTKKCMCSheetInfo plInfo = ToKhaiInfo.SheetInfos[idxPl];
                int passValidate = 0;
                // The starting level comes from levelWarning for this sheet, and a missing key
                // leaves 0. Any failure below raises the level to 2, which overrides a supplied 1.
                levelWarning.TryGetValue(idxPl, out passValidate);

                bool hoatDongKD = ConvertHelpers.ToBoolOrDefault(plView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value, false);
                bool chothueDS = ConvertHelpers.ToBoolOrDefault(plView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value, false);

                // Earlier marks on both boxes are cleared first, so a corrected choice turns white
                // on the next run.
                HTKKFile.RemoveValidateBackGround1(plView, cell_hoptackd[1], cell_hoptackd[0]);
                HTKKFile.RemoveValidateBackGround1(plView, cell_chothuebds[1], cell_chothuebds[0]);

                // Both-ticked and both-clear fail together. Because of the else-if chain, the
                // sheet-existence checks run only when exactly one box is ticked.
                if ((hoatDongKD && chothueDS) || (!hoatDongKD && !chothueDS))
                {
                    HTKKFile.SetNodeBackGroundPink(plView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_15")), 0);
                    HTKKFile.SetNodeBackGroundPink(plView, cell_hoptackd[1], cell_hoptackd[0], HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_15")), 0);
                    passValidate = 2;
                }
                else if (hoatDongKD && ToKhaiInfo.SheetInfos[1] == null)
                {
                    HTKKFile.SetNodeBackGroundPink(plView, cell_hoptackd[1], cell_hoptackd[0], HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_16")), 0);
                    passValidate = 2;
                }
                else if (chothueDS && ToKhaiInfo.SheetInfos[2] == null)
                {
                    HTKKFile.SetNodeBackGroundPink(plView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_17")), 0);
                    passValidate = 2;
                }

                // This check sits outside the chain, so a positive ToKhaiPhatSinh without sheet 2
                // is flagged even when the boxes are already wrong.
                if (PeriodInfo.ToKhaiPhatSinh > 0 && ToKhaiInfo.SheetInfos[2] == null)
                {
                    HTKKFile.SetNodeBackGroundPink(plView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_17")), 0);
                    passValidate = 2;
                }

                // Having both detail sheets is flagged on the E_12 box regardless of which boxes
                // are ticked.
                if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
                {
                    HTKKFile.SetNodeBackGroundPink(plView, cell_chothuebds[1], cell_chothuebds[0], HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_31")), 0);
                    passValidate = 2;
                }


                // Level 2 paints the tab pink, 1 paints it yellow, and anything else paints it
                // white; the same mapping closes Validate_1 and Validate_2.
                if (passValidate == 2)
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.Pink;
                else if (passValidate == 1)
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates sheet 1's detail table row by row, finding the table by its TablePath. The MST
        /// in RowValue[1] must be present, pass CheckMaSoThueCCCD and be unique. A ticked reduction
        /// must be backed by sheet 3 rows whose totals reconcile with column H. Returns at once
        /// when sheet 1 is absent.
        /// </summary>
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idxPl = 1;
                if (ToKhaiInfo.SheetInfos[idxPl] == null)
                    return;
                SheetView plView = winFpSpread.Sheets[idxPl];
                HTKKCMCSheetInfo plInfo = ToKhaiInfo.SheetInfos[idxPl];
                int passValidate = 0;
                levelWarning.TryGetValue(idxPl, out passValidate);

                string MLDenghi = HTKKFile.GetMessage("0047");
                string MLDenghiB1 = HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_23"));
                string MLDenghiB2 = HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_30"));
                string MLDenghiB3 = HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_32"));
                string MLDenghiB4 = HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_33"));
                string MLDenghiB5 = HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_35"));
                int colInd_pl01_1 = HTKKFile.ColumnLettersToIndex("D") - 1;
                int colIndMST_pl01_1 = HTKKFile.ColumnLettersToIndex("E") - 1;
                // First throws if no table has this path; the exception is logged and rethrown
                // like any other.
                var tabl = ToKhaiInfo.SheetInfos[idxPl].Tables.First(t => t.TablePath == "PLuc_HKD_CNKD/CTietBKeHKD_CNKD");

                var rows = tabl.RowsValues;
                int rowTable_0 = tabl.Location.DataLocationTemplateRowStart;
                // Grid rows are DataLocationTemplateRowStart + r - 1 when indexing Cells, so the
                // start is one-based. Marks from a previous run on columns E and F are cleared
                // before any new ones are set.
                for (int r = 0; r < tabl.RowsValues.Count; r++)
                {
                    HTKKFile.RemoveValidate(plView, rowTable_0 + r - 1, colIndMST_pl01_1, false);
                    HTKKFile.RemoveValidate(plView, rowTable_0 + r - 1, colCt6_PL01_1 - 1, false);
                }
                HTKKCMCSheetInfo pl3Info = ToKhaiInfo.SheetInfos[3];
                HTKKCMCTableInfo pl3Table_0 = pl3Info != null ? pl3Info.Tables[0] : null;
                FarPoint.Win.Spread.SheetView winSpread3 = winFpSpread.Sheets[3];
                int rowTable3_0 = pl3Table_0 != null ? pl3Table_0.Location.DataLocationTemplateRowStart : 0;
                if (pl3Table_0 != null)
                {
                    for (int r = 0; r < pl3Table_0.RowsValues.Count; r++)
                    {
                        HTKKFile.RemoveValidate(winSpread3, rowTable3_0 + r - 1, ct10_PL01_3 - 1, false);
                    }
                }
                for (int i = 0; i < tabl.RowsValues.Count; i++)
                {
                    //Check MST người lao động
                    if (string.IsNullOrEmpty(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colIndMST_pl01_1, MLDenghiB2, 0);
                        passValidate = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThueCCCD(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colIndMST_pl01_1, MLDenghi, 0);
                        passValidate = 2;
                    }
                    // The count includes row i itself, so more than one match means another row
                    // repeats the value. Empty values are compared too, so two empty rows each get
                    // both the empty-value check and the duplicate check.
                    var duplicate = tabl.RowsValues.Where(r => r.RowValue[1] == rows[i].RowValue[1]).ToList();
                    if (duplicate.Count() > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colIndMST_pl01_1, MLDenghiB1, 0);//MST bị trùng lặp
                        passValidate = 2;
                    }

                    //Check PL01-3
                    var valueMst = rows[i].RowValue[1];

                    // Convert turns a null cell into false or 0. A non-boolean or non-numeric cell
                    // value throws instead, which aborts the whole validation.
                    bool giamThue = Convert.ToBoolean(plView.Cells[rowTable_0 + i - 1, colGiamThue_PL01_1 - 1].Value);
                    double valueCt7 = Convert.ToDouble(plView.Cells[rowTable_0 + i - 1, colCt7_PL01_1 - 1].Value);
                    if (giamThue)
                    {
                        if (pl3Info == null)
                        {
                            HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colIndMST_pl01_1, MLDenghiB4, 0);
                            passValidate = 2;
                            // This continue skips the 10,000,000,000 check for the row, and so
                            // does the not-found case below.
                            continue;
                        }
                        // Sheet 3 holds the MST in RowValue[2]. All rows for this MST are
                        // collected, since one MST may have several sheet 3 rows.
                        var golscright = pl3Table_0.RowsValues.FindAll(x => x.RowValue[2] == valueMst);
                        if (golscright.Count == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colIndMST_pl01_1, MLDenghiB4, 0);//k tìm thấy mst này bên phụ lục giảm thuế
                            passValidate = 2;
                            continue;
                        }

                        //Check số thuế đã khấu trừ không đã qua bảng giảm thuế
                        var giamthue = golscright.Sum(x => Convert.ToDouble(x.RowValue[4]));
                        var giamthueTrue = golscright.Sum(x => Convert.ToDouble(x.RowValue[5]));
                        // The sheet 3 rows reconcile when the sum of RowValue[4] equals the sum of
                        // RowValue[5] plus column H. Example: RowValue[4] of 100 and 50,
                        // RowValue[5] of 30 and 20, and column H of 90 give 150 against 140, so
                        // every matching sheet 3 row is marked in column I.
                        if (giamthue != giamthueTrue + valueCt7)
                        {
                            foreach (var itemGiamThue in golscright)
                            {
                                // Each row is located by its MST and RowValue[3] pair, and
                                // FindIndex returns the first hit, so rows repeating both values
                                // mark the same cell. The sheet 3 tab is set pink here directly,
                                // and Validate_3 keeps that colour.
                                int indexInPlGiamThue = pl3Table_0.RowsValues.FindIndex(x => x.RowValue[2] == itemGiamThue.RowValue[2] && x.RowValue[3] == itemGiamThue.RowValue[3]);
                                if (indexInPlGiamThue >= 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[3], rowTable3_0 + indexInPlGiamThue - 1, ct10_PL01_3 - 1, MLDenghiB3, 0);
                                    passValidate = 2;
                                    winFpSpread.TabStrip[3].BackColor = System.Drawing.Color.Pink;
                                }
                            }
                        }
                    }
                    double soThueDKTru = Convert.ToDouble(plView.Cells[rowTable_0 + i - 1, colCt6_PL01_1 - 1].Value);
                    // The amount limit applies only to ticked rows; a column F value above
                    // 10,000,000,000 then marks that cell.
                    if (soThueDKTru > 10000000000 && giamThue)//10tỷ
                    {
                        HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colCt6_PL01_1 - 1, MLDenghiB5, 0);
                        passValidate = 2;
                    }
                }
                if (passValidate == 2)
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.Pink;
                else if (passValidate == 1)
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Applies the same MST presence, format and uniqueness checks to sheet 2's table, with the
        /// MST shown in column G. Ticked rows need at least one sheet 3 row with the same MST;
        /// unlike Validate_1, amounts are not reconciled. Returns at once when sheet 2 is absent.
        /// </summary>
        public void Validate_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idxPl = 2;
                if (ToKhaiInfo.SheetInfos[idxPl] == null)
                    return;
                SheetView plView = winFpSpread.Sheets[idxPl];
                HTKKCMCSheetInfo plInfo = ToKhaiInfo.SheetInfos[idxPl];
                int passValidate = 0;
                levelWarning.TryGetValue(idxPl, out passValidate);

                string MLDenghi = HTKKFile.GetMessage("0047");
                string MLDenghiB1 = HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_23"));
                string MLDenghiB2 = HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_30"));
                string MLDenghiB3 = HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_33"));
                string MLDenghiB4 = HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_36"));

                int colInd_pl01_2 = HTKKFile.ColumnLettersToIndex("D") - 1;
                int colIndMST_pl01_2 = HTKKFile.ColumnLettersToIndex("G") - 1;
                var tabl = ToKhaiInfo.SheetInfos[idxPl].Tables.First(t => t.TablePath == "PLuc_CANHAN_TTS/CTietBKeCNTTS");
                var rows = tabl.RowsValues;
                int rowTable_0 = tabl.Location.DataLocationTemplateRowStart;
                for (int r = 0; r < tabl.RowsValues.Count; r++)
                {
                    HTKKFile.RemoveValidate(plView, rowTable_0 + r - 1, colIndMST_pl01_2, false);
                    HTKKFile.RemoveValidate(plView, rowTable_0 + r - 1, colCt8_PL01_2 - 1, false);
                }
                int i = 0;
                // Because this is a while loop, each early continue below must advance i first, or
                // the same row would be checked forever.
                while (i < tabl.RowsValues.Count)
                {
                    //Check MST người lao động
                    if (string.IsNullOrEmpty(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colIndMST_pl01_2, MLDenghiB2, 0);
                        passValidate = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThueCCCD(rows[i].RowValue[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colIndMST_pl01_2, MLDenghi, 0);
                        passValidate = 2;
                    }
                    var duplicate = tabl.RowsValues.Where(r => r.RowValue[1] == rows[i].RowValue[1]).ToList();
                    if (duplicate.Count() > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colIndMST_pl01_2, MLDenghiB1, 0);
                        passValidate = 2;
                    }

                    //Check PL01-3
                    var valueMst = rows[i].RowValue[1];

                    bool giamThue = Convert.ToBoolean(plView.Cells[rowTable_0 + i - 1, colGiamThue_PL01_2 - 1].Value);
                    if (giamThue)
                    {
                        //Check tồn tại PL01-3 không
                        HTKKCMCSheetInfo pl3Info = ToKhaiInfo.SheetInfos[3];
                        // A missing sheet 3 and a missing MST in sheet 3 both get the same message
                        // on column G.
                        if (pl3Info == null)//không tồn tại Bảng PL01-3
                        {
                            HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colIndMST_pl01_2, MLDenghiB3, 0);
                            passValidate = 2;
                            i++;
                            continue;
                        }
                        else
                        {
                            HTKKCMCTableInfo pl3Table_0 = pl3Info.Tables[0];

                            //Check tồn tại MST không
                            //bên tờ khai phụ lục
                            var golscright = pl3Table_0.RowsValues.FindAll(x => x.RowValue[2] == valueMst);
                            if (golscright.Count == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colIndMST_pl01_2, MLDenghiB3, 0);
                                passValidate = 2;
                                i++;
                                continue;
                            }
                        }
                    }

                    // The column L limit is reached only when a ticked row has passed the sheet 3
                    // checks above.
                    double soThueDKTru = Convert.ToDouble(plView.Cells[rowTable_0 + i - 1, colCt8_PL01_2 - 1].Value);
                    if (soThueDKTru > 10000000000 && giamThue)//10tỷ
                    {
                        HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, colCt8_PL01_2 - 1, MLDenghiB4, 0);
                        passValidate = 2;
                    }
                    i++;
                }
                if (passValidate == 2)
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.Pink;
                else if (passValidate == 1)
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Requires every sheet 3 row's MST in RowValue[2] to appear as RowValue[1] in the detail
        /// sheet, marking column E otherwise. Returns early without touching the tab when sheet 3
        /// is absent or neither detail sheet exists.
        /// </summary>
        public void Validate_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idxPl = 3;
                if (ToKhaiInfo.SheetInfos[idxPl] == null)
                    return;
                SheetView plView = winFpSpread.Sheets[idxPl];
                HTKKCMCSheetInfo plInfo = ToKhaiInfo.SheetInfos[idxPl];
                if (plInfo == null)
                    return;
                int passValidate = 0;
                levelWarning.TryGetValue(idxPl, out passValidate);

                string MLDenghiB1 = HTKKFile.GetMessage(plView, GeneralFunctions.ArrayCellId("E_37"));
                HTKKCMCSheetInfo plInfoKhac = null;
                // When both detail sheets exist, sheet 2 replaces sheet 1 as the lookup source;
                // Validate_0 flags that case separately.
                if (ToKhaiInfo.SheetInfos[1] != null)
                    plInfoKhac = ToKhaiInfo.SheetInfos[1];
                if (ToKhaiInfo.SheetInfos[2] != null)
                    plInfoKhac = ToKhaiInfo.SheetInfos[2];

                if (plInfoKhac == null)
                    return;


                // Only table 0 of the chosen detail sheet is searched.
                HTKKCMCTableInfo pl3Table_0 = plInfo.Tables[0];
                HTKKCMCTableInfo table_0 = plInfoKhac.Tables[0];

                int rowTable_0 = pl3Table_0.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < pl3Table_0.RowsValues.Count; i++)
                {
                    var valueMst = pl3Table_0.RowsValues[i].RowValue[2];
                    var golscright = table_0.RowsValues.FindAll(x => x.RowValue[1] == valueMst);
                    if (golscright.Count == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(plView, rowTable_0 + i - 1, ct08_PL01_3 - 1, MLDenghiB1, 0);
                        passValidate = 2;
                    }
                }

                if (passValidate == 2)
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.Pink;
                else if (passValidate == 1)
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.Yellow;
                else if (winFpSpread.TabStrip[idxPl].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[idxPl].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion



        #region AutoBind
        /// <summary>
        /// Ticks each sheet 0 checkbox exactly when its detail sheet exists. A freshly bound form
        /// therefore passes the box checks in Validate_0 unless both detail sheets or neither of
        /// them exist.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                sView.Cells[cell_hoptackd[1], cell_hoptackd[0]].Value = (ToKhaiInfo.SheetInfos[1] != null);
                sView.Cells[cell_chothuebds[1], cell_chothuebds[0]].Value = (ToKhaiInfo.SheetInfos[2] != null);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Fills sheet 2's location cells from PeriodInfo and writes a threshold of 500,000,000 or
        /// 1,000,000,000 into cell V_11 according to the period, then refreshes the reduction ticks
        /// and the sheet 3 column locks. Errors are only logged.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)//Thue TNCN-PL
        {
            try
            {
                sView.Cells[cell_xaphuongPl2[1], cell_xaphuongPl2[0]].Value = PeriodInfo.TenXa;
                sView.Cells[cell_maXaphuongPl2[1], cell_maXaphuongPl2[0]].Value = PeriodInfo.MaXa;
                sView.Cells[cell_tinhPl2[1], cell_tinhPl2[0]].Value = PeriodInfo.TenTinh;
                sView.Cells[cell_maTinhPl2[1], cell_maTinhPl2[0]].Value = PeriodInfo.MaTinh;
                // Daily and monthly periods share this single cutover here, whereas CellChange_2
                // uses a separate one for daily periods.
                DateTime startOLD = DateTime.ParseExact("01/05/2026", "dd/MM/yyyy", null);
                string kieuKyValue = "";
                if (PeriodInfo.KieuKy == "D")
                    kieuKyValue = PeriodInfo.kyKKhai;
                if (PeriodInfo.KieuKy == "M")
                    kieuKyValue = "01/" + PeriodInfo.kyKKhai;
                if (PeriodInfo.KieuKy == "D" || PeriodInfo.KieuKy == "M")
                {
                    DateTime kyKhaiValue = DateTime.ParseExact(kieuKyValue, "dd/MM/yyyy", null);
                    if (kyKhaiValue < startOLD)
                        sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                    else
                        sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                }
                // Quarterly periods first compare the year as a string: in the year named here,
                // quarter 1 gets the lower amount and other quarters the higher. Other years are
                // compared numerically, with earlier years lower and later years higher. A
                // non-numeric Nam throws in Convert.ToInt32, which is logged and skips the refresh
                // calls below.
                if (PeriodInfo.KieuKy == "Q")
                {
                    if (PeriodInfo.Nam == "2026")
                    {
                        if (PeriodInfo.Quy == "1")
                            sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                        else
                            sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                    }
                    else
                    {
                        if (Convert.ToInt32(PeriodInfo.Nam) < 2026)
                            sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 500000000;
                        else
                            sView.Cells[cellThongTu[1], cellThongTu[0]].Value = 1000000000;
                    }
                }

                // Every sheet 2 row's tick is re-evaluated against column P. The next call throws
                // when sheet 3 is absent, and the catch below only logs it.
                anHienNutTichGiamThue(sView.FpSpread, ToKhaiInfo, 2, 3, -1, ct12_PL01_2, colGiamThue_PL01_2);
                moChoSuaNhomNganhNghe_PL_GiamThue(sView.FpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After binding, every sheet 1 row's reduction tick is re-evaluated against column H.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                anHienNutTichGiamThue(sView.FpSpread, ToKhaiInfo, 1, 3, -1, colCt7_PL01_1, colGiamThue_PL01_1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Dây sang PL 01-2 chuyển thuế
        /// <summary>
        /// Pushes sheet 2 rows into sheet 3 only when sheet 2 is the active sheet after the import;
        /// imports into other sheets leave sheet 3 alone.
        /// </summary>
        public void FinishImportExcel(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)//Thue thuê
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 2)//Thue TNCN
                    daySangPLGiamThue_PL01_2(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Copies sheet 2's rows into sheet 3 table 0 through CopyTableToTable5, using a one-based
        /// map from sheet 2 columns to sheet 3 columns, then reapplies the sheet 3 column locks.
        /// When sheet 3 is absent, reading its tables throws and the error is only logged, so
        /// nothing is copied.
        /// </summary>
        public void daySangPLGiamThue_PL01_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView plthueTNCNview = winFpSpread.Sheets[2];
                SheetView plthueTNCNGiamthueview = winFpSpread.Sheets[3];

                HTKKCMCSheetInfo plthueTNCNInfo = ToKhaiInfo.SheetInfos[2];
                HTKKCMCSheetInfo plthueTNCNGTInfo = ToKhaiInfo.SheetInfos[3];
                HTKKCMCTableInfo table_pl01_3 = plthueTNCNGTInfo.Tables[0];

                //Map index col (sView1 -> sView2, -1: ko ton tai map) MST - MST
                Dictionary<int, int> indexColMatchs = new Dictionary<int, int>();
                // Keys are sheet 2 columns and values are sheet 3 columns. Add throws on a
                // repeated key, so each source column can be mapped only once.
                indexColMatchs.Add(ct05_PL01_2, ct07_PL01_3);
                indexColMatchs.Add(ct06_PL01_2, ct08_PL01_3);
                indexColMatchs.Add(tenDanhMuc_PL01_2, tenDanhMuc_PL01_3);
                indexColMatchs.Add(maDanhMuc_PL01_2, maDanhMuc_PL01_3);
                indexColMatchs.Add(ct12_CongThuc_PL01_2, ct10_PL01_3);
                Dictionary<string, int> addColNames = new Dictionary<string, int>();
                //Tại ct12 PL01-2 tính là Tổng số thuế TNCN đã khấu trừ (Tổng TNCN được giảm)
                //Tại ct10 PL01_3 tính là Số thuế TNCN dã khấu trừ
                GeneralFunctions.CopyTableToTable5(plthueTNCNview, plthueTNCNGiamthueview, plthueTNCNGTInfo, plthueTNCNInfo.Tables.ToList(), 0, indexColMatchs, true, ref addColNames,false, colGiamThue_PL01_2, "true");
                // This runs after the copy, so the lock setting covers the sheet 3 table as it
                // stands once the rows are copied.
                moChoSuaNhomNganhNghe_PL_GiamThue(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Applies LockUnLockColsInTable to sheet 3 table 0 for columns D, E, F and I, the
        /// destinations of the copied sheet 2 values. The method has no error handling, so an
        /// absent sheet 3 throws into the caller; both callers here catch and log it.
        /// </summary>
        public void moChoSuaNhomNganhNghe_PL_GiamThue(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView plView = winFpSpread.Sheets[3];
            HTKKCMCSheetInfo plInfo = ToKhaiInfo.SheetInfos[3];
            HTKKCMCTableInfo tableInfo = plInfo.Tables[0];

            List<int> listcol = new List<int>();
            listcol.Add(HTKKFile.ColumnLettersToIndex("D"));
            listcol.Add(HTKKFile.ColumnLettersToIndex("E"));
            listcol.Add(HTKKFile.ColumnLettersToIndex("F"));
            listcol.Add(HTKKFile.ColumnLettersToIndex("I"));
            GeneralFunctions.LockUnLockColsInTable(plView, tableInfo, listcol, true, false, false);
        }

        #endregion
        #region Update công thức

        /// <summary>
        /// Recalculation for sheet 2 amounts to a fresh push into sheet 3. It always returns true,
        /// because daySangPLGiamThue_PL01_2 catches and logs its own errors.
        /// </summary>
        public bool UpdateFormula_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)//Thue TNCN-PL
        {
            daySangPLGiamThue_PL01_2(winFpSpread, ToKhaiInfo);
            return true;
        }
        #endregion

        #region Deport

        /// <summary>
        /// Sets the lock state of the reduction tick in column colGiamThue on sheet sheetPLChinh.
        /// With the reduction sheet absent and iRow negative, every row's tick is locked. With it
        /// present, a tick is locked when the row's withheld tax in colColSoThueDaKhauTru is 0,
        /// null or negative, and unlocked otherwise. Tables named 01_1_XSBHDC_3 are always skipped,
        /// and every caller here passes -1.
        /// </summary>
        public void anHienNutTichGiamThue(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetPLChinh, int sheetPLGiamThue, int iRow, int colColSoThueDaKhauTru, int colGiamThue)
        {
            try
            {
                SheetView plSpread = winFpSpread.Sheets[sheetPLChinh];
                HTKKCMCSheetInfo plInfo = ToKhaiInfo.SheetInfos[sheetPLChinh];
                HTKKCMCSheetInfo plGiamThueInfo = ToKhaiInfo.SheetInfos[sheetPLGiamThue];
                if (plGiamThueInfo == null)
                {
                    // With no reduction sheet and a single row requested, nothing is changed.
                    if (iRow < 0)
                    {
                        foreach (var tab in plInfo.Tables)
                        {
                            var tabl = tab;
                            if (tabl.TableName == "01_1_XSBHDC_3")
                                continue;
                            int rowTable = tabl.Location.DataLocationTemplateRowStart;
                            for (int i = 0; i < tabl.RowsValues.Count; i++)
                            {
                                GeneralFunctions.LockUnLockCol(plSpread, rowTable + i, colGiamThue, true, true);
                            }
                        }
                    }
                    return;
                }
                #region OK
                if (iRow >= 0)
                {
                    // The one-based row is mapped to its table so that the skipped table can be
                    // recognised.
                    int indexTable = GeneralFunctions.DetectIndexOfTable(plInfo, iRow);
                    if (plInfo.Tables[indexTable].TableName == "01_1_XSBHDC_3")
                        return;
                    double soThueDKTru = Convert.ToDouble(plSpread.Cells[iRow - 1, colColSoThueDaKhauTru - 1].Value);
                    GeneralFunctions.LockUnLockCol(plSpread, iRow, colGiamThue, (soThueDKTru <= 0) ? true : false, (soThueDKTru <= 0) ? true : false);
                }
                else//Đồng loạt
                {
                    foreach (var tab in plInfo.Tables)
                    {
                        var tabl = tab;
                        if (tabl.TableName == "01_1_XSBHDC_3")
                            continue;
                        int rowTable = tabl.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < tabl.RowsValues.Count; i++)
                        {
                            // Example: a cell value of 1,500,000 gives false, false and unlocks
                            // the tick, while 0 or a null cell read as 0 gives true, true and
                            // locks it. The Cells read is zero-based, but LockUnLockCol receives
                            // the one-based row.
                            var soThueDKTruCol = Convert.ToDouble(plSpread.Cells[rowTable + i - 1, colColSoThueDaKhauTru - 1].Value);
                            GeneralFunctions.LockUnLockCol(plSpread, rowTable + i, colGiamThue, (soThueDKTruCol <= 0) ? true : false, (soThueDKTruCol <= 0) ? true : false);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Re-evaluates the reduction ticks on both detail sheets together: sheet 1 against column
        /// H and sheet 2 against column P.
        /// </summary>
        public void Refresh_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)//PL giảm thuế
        {
            anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 1, 3, -1, colCt7_PL01_1, colGiamThue_PL01_1);
            anHienNutTichGiamThue(winFpSpread, ToKhaiInfo, 2, 3, -1, ct12_PL01_2, colGiamThue_PL01_2);
        }
        #endregion
    }
}
