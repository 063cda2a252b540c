/*
 * Drives one FarPoint Spread tax form sheet and its tables through a set of hooks. AutoBindData_0
 * pre-fills header cells, CellChange_0 reacts to edits, Validate_0 and isValidDuLieuTK mark bad
 * rows pink and color the tabs, FinishImportExcel writes fixed codes into imported rows, and
 * ExportXML_0 overwrites two fields of the exported XML. The code held in the O66 cell decides,
 * through lockUnclockCt06TheoCt05, which period and date cells are locked and which mask the
 * period cell uses. Cell positions are kept as [column, row] zero-based arrays, and the code adds
 * 1 wherever CellChange_0 or LockUnLockCol work with one-based numbers. Every hook except
 * lockUnclockCt06TheoCt05 catches and logs its own exceptions.
 */
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Linq;
using System.Xml;
using FarPoint.Win.Spread;
using System.Collections.Generic;

namespace TAX.HTKK.Business
{
    public class EcommerceTaxFormSheet
    {
        /// <summary>
        /// FinishImportExcel writes these four values into the data rows of the first, second,
        /// third and fourth table, in that order.
        /// </summary>
        private string tieuMuc1 = "1749";
        private string tieuMuc2 = "1099";
        private string tieuMuc3 = "1701";
        private string tieuMuc4 = "1003";

        /// <summary>
        /// Validate_0 compares these two codes with the column P code of table_3 and table_4 rows
        /// to choose how the column D value is checked.
        /// </summary>
        private string LOAI_MST = "1000";
        private string LOAI_MA_DDCN = "2080";


        /// <summary>
        /// lockUnclockCt06TheoCt05 compares each of these three codes with the text of the O66
        /// cell. Each code unlocks its own cell, and any other text, including empty, takes the
        /// locking branch of all three checks.
        /// </summary>
        private const string So_TK = "1";
        private const string So_QD = "2";
        private const string So_TB = "3";

        /// <summary>
        /// ArrayCellId turns a cell name into an array with the zero-based column at [0] and the
        /// zero-based row at [1], so the code reads cells as Cells[x[1], x[0]].
        /// </summary>
        int[] cellLoaiKyTen = GeneralFunctions.ArrayCellId("D_75");
        int[] cellLoaiKyMa = GeneralFunctions.ArrayCellId("O_75");
        int[] cellCt05Ten = GeneralFunctions.ArrayCellId("F_66");
        int[] cellCt05Ma = GeneralFunctions.ArrayCellId("O_66");
        int[] cellkyThue = GeneralFunctions.ArrayCellId("F_75");
        int[] cellNgayQD = GeneralFunctions.ArrayCellId("D_77");
        int[] cellNgayTB = GeneralFunctions.ArrayCellId("D_79");
        /// <summary>
        /// Set only by AutoBindData_0. FinishImportExcel declares a local with the same name.
        /// </summary>
        SheetView _sView = null;

        /// <summary>
        /// Fills the O50 and E38 cells from PeriodInfo, then applies the O66-driven locking to the
        /// sheet.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                _sView = sView;

                //pre fill code here
                int[] cellIdLanXuatBan = GeneralFunctions.ArrayCellId("O_50");
                sView.Cells[cellIdLanXuatBan[1], cellIdLanXuatBan[0]].Text = PeriodInfo.LanXuatBan;

                int[] cellIdMaHS = GeneralFunctions.ArrayCellId("E_38");
                sView.Cells[cellIdMaHS[1], cellIdMaHS[0]].Text = PeriodInfo.MaHSDuAnDT;
                // lockUnclockCt06TheoCt05 clears the period cell (F75) when O66 holds So_TK.
                // Saving the text first and writing it back afterwards keeps a period that was
                // already entered when the form is bound again.
                string kyThueDaLuu = sView.Cells[cellkyThue[1], cellkyThue[0]].Text;
                lockUnclockCt06TheoCt05(sView);
                sView.Cells[cellkyThue[1], cellkyThue[0]].Text = kyThueDaLuu;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow and iCol are one-based, so each check adds 1 to the zero-based field indices. For
        /// example, the D75 period-type cell matches iRow 76 and iCol 4.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sViewTK = winFpSpread.Sheets[0];
                // A change to the F66 cell re-runs the locking, because the code in O66 depends on
                // it.
                if (iRow == cellCt05Ten[1] + 1 && iCol == cellCt05Ten[0] + 1)
                {
                    lockUnclockCt06TheoCt05(sViewTK);
                }
                // A change to the period-type name cell (D75) rebuilds the mask of the F75 period
                // cell from the code in O75.
                if (iRow == cellLoaiKyTen[1] + 1 && iCol == cellLoaiKyTen[0] + 1)
                {
                    string maKy = sViewTK.Cells[cellLoaiKyMa[1], cellLoaiKyMa[0]].Text;
                    FarPoint.Win.Spread.CellType.MaskCellType maskType = new FarPoint.Win.Spread.CellType.MaskCellType();
                    maskType.MaskChar = '.';
                    // Each code gets its own mask pattern with '.' as the placeholder. Any other
                    // code, including empty, leaves Mask unset on the new cell type.
                    switch (maKy)
                    {
                        case "Y":
                            maskType.Mask = "0000";
                            break;

                        case "Q":
                            maskType.Mask = "0/0000";
                            break;

                        case "M":
                            maskType.Mask = "00/0000";
                            break;

                        case "D":
                            maskType.Mask = "00/00/0000";
                            break;
                    }
                    // The old text is cleared before the cell type is reset, so a value typed for
                    // one period type is not kept under another mask.
                    sViewTK.Cells[cellkyThue[1], cellkyThue[0]].Text = "";
                    sViewTK.Cells[cellkyThue[1], cellkyThue[0]].ResetCellType();
                    sViewTK.Cells[cellkyThue[1], cellkyThue[0]].CellType = maskType;
                }
                // Only edits that fall inside one of the sheet's tables are copied back into
                // sInfo. A negative index means the row is outside every table.
                int table_index = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                if (table_index >= 0)
                    GeneralFunctions.UpdateFromSViewToSInfoStaticLarge(sViewTK, (int)iRow, (int)iCol, sInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The starting level is the entry under key 0 of levelWarning, or 0 if there is none. Any
        /// failed check raises it to 2, and the final level sets the color of tab 0. The local
        /// level is never written back to levelWarning.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevel = 0;
                levelWarning.TryGetValue(0, out warningLevel);
                
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Messages come from the last sheet, column E, zero-based rows 11, 12, 19 and 20,
                // which are sheet rows 12, 13, 20 and 21.
                string msgValidate = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[11, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgValidate_1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgGroupError = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgValidate_MST_DDCN = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                bool IsNoData = true;
                foreach (HTKKCMCTableInfo info in sInfo.Tables)
                {
                    HTKKCMCTableInfo _table = info;
                    //clear focus
                    for (int r = 0; r < _table.RowsValues.Count; r++)
                    {
                        // DataLocationTemplateRowStart is one-based, so data row r of a table sits
                        // at zero-based sheet row start + r - 1. SetNodeBackGroundPink also
                        // receives r + 1, the row's one-based position in its table.
                        int dataRow_0 = _table.Location.DataLocationTemplateRowStart;
                        foreach (HTKKCMCTableCellInfo cell in _table.RowsInfo.Cells)
                        {
                            HTKKFile.RemoveValidate(sViewTK, dataRow_0 + r - 1, cell.CellTemplate.ColIndex - 1, false);
                        }
                        bool may_have_data = false;
                        // Rows that HaveToValidateRow rejects are skipped without checks. If no
                        // row in any table passes, IsNoData stays true.
                        may_have_data = GeneralFunctions.HaveToValidateRow(_table.RowsInfo, _table.RowsValues[r].RowValue.ToArray());
                        if (!may_have_data) continue;
                        IsNoData = false;
                        //validate vao day
                        if (_table.TableName == "table_1" || _table.TableName == "table_2")
                        {
                            int col_Ct2 = HTKKFile.ColumnLettersToIndex("B");
                            int colCt2 = HTKKFile.ColumnLettersToIndex("C");
                            int colCt3 = HTKKFile.ColumnLettersToIndex("D");
                            int colCt4 = HTKKFile.ColumnLettersToIndex("E");
                            int colCt5 = HTKKFile.ColumnLettersToIndex("F");
                            int idx_ct2 = _table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt2);
                            int idx_ct3 = _table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt3);
                            int idx_ct4 = _table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt4);
                            int idx_ct5 = _table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt5);
                            string ct2 = _table.RowsValues[r].RowValue[idx_ct2];
                            string ct3 = _table.RowsValues[r].RowValue[idx_ct3];
                            string ct4 = _table.RowsValues[r].RowValue[idx_ct4];
                            string ct5 = _table.RowsValues[r].RowValue[idx_ct5];
                            if (String.IsNullOrEmpty(ct3))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt3 - 1, msgValidate, r + 1);
                                warningLevel = 2;
                            }
                            if (String.IsNullOrEmpty(ct4))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt4 - 1, msgValidate, r + 1);
                                warningLevel = 2;
                            }
                            // Column F fails only on the exact text "0". An empty F value passes
                            // this check.
                            if (ct5 == "0")
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt5 - 1, msgValidate, r + 1);
                                warningLevel = 2;
                            }

                            // An empty column C value gets the general message. A non-empty value
                            // that CheckMaSoThueCCCD rejects gets the second message,
                            // msgValidate_1.
                            if (String.IsNullOrEmpty(ct2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt2 - 1, msgValidate, r + 1);
                                warningLevel = 2;
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThueCCCD(ct2))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt2 - 1, msgValidate_1, r + 1);
                                    warningLevel = 2;
                                }
                            }
                        }

                        // Check go Bang KE 01
                        if (_table.TableName == "table_3" || _table.TableName == "table_4")
                        {
                            int col_Ct2 = HTKKFile.ColumnLettersToIndex("B");
                            int colTenLoaiGiayTo = HTKKFile.ColumnLettersToIndex("C");
                            int ct8MaLoaiDdCdn = HTKKFile.ColumnLettersToIndex("P");
                            int colCt2 = HTKKFile.ColumnLettersToIndex("D");
                            int colCt3 = HTKKFile.ColumnLettersToIndex("E");
                            int colCt4 = HTKKFile.ColumnLettersToIndex("F");
                            int colCt5 = HTKKFile.ColumnLettersToIndex("G");

                            int idx_ct2 = _table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt2);
                            int idx_tenloaigiayto = _table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colTenLoaiGiayTo);
                            int idx_ct8 = _table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == ct8MaLoaiDdCdn);
                            int idx_ct3 = _table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt3);
                            int idx_ct4 = _table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt4);
                            int idx_ct5 = _table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt5);

                            string loaiGiayToHK = _table.RowsValues[r].RowValue[idx_tenloaigiayto];

                            string ct8 = _table.RowsValues[r].RowValue[idx_ct8];
                            string ct2 = _table.RowsValues[r].RowValue[idx_ct2];
                            string ct3 = _table.RowsValues[r].RowValue[idx_ct3];
                            string ct4 = _table.RowsValues[r].RowValue[idx_ct4];
                            string ct5 = _table.RowsValues[r].RowValue[idx_ct5];
                            if (String.IsNullOrEmpty(ct3))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt3 - 1, msgValidate, r + 1);
                                warningLevel = 2;
                            }
                            if (String.IsNullOrEmpty(ct4))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt4 - 1, msgValidate, r + 1);
                                warningLevel = 2;
                            }
                            if (ct5 == "0")
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt5 - 1, msgValidate, r + 1);
                                warningLevel = 2;
                            }

                            // A missing column P code is marked on the name cell in column C, the
                            // column next to the other fields, rather than on column P itself.
                            if (String.IsNullOrEmpty(ct8))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colTenLoaiGiayTo - 1, msgValidate, r + 1);
                                warningLevel = 2;
                            }

                            if (String.IsNullOrEmpty(ct2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt2 - 1, msgValidate, r + 1);
                                warningLevel = 2;
                            }
                            else
                            {
                                // How column D is checked depends on the code. LOAI_MST runs
                                // CheckMaSoThueCCCD, LOAI_MA_DDCN needs exactly 12 characters, and
                                // any other code only needs a non-empty value. For example, an
                                // 11-character value under LOAI_MA_DDCN gets msgValidate_MST_DDCN.
                                if (!String.IsNullOrEmpty(ct8) && ct8 == LOAI_MST)
                                {
                                    if (!ValidateBase.CheckMaSoThueCCCD(ct2))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt2 - 1, msgValidate_1, r + 1);
                                        warningLevel = 2;
                                    }
                                }

                                if (!String.IsNullOrEmpty(ct8) && ct8 == LOAI_MA_DDCN)
                                {
                                    if (ct2.Length != 12)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt2 - 1, msgValidate_MST_DDCN, r + 1);
                                        warningLevel = 2;
                                    }

                                }
                            }
                        }
                    }
                    

                }
                // When no row anywhere passed HaveToValidateRow, every row of every table is
                // marked in column C with the group message, and the level becomes 2.
                if (IsNoData)
                {
                    foreach (HTKKCMCTableInfo info in sInfo.Tables)
                    {
                        HTKKCMCTableInfo _table = info;
                        for (int r = 0; r < _table.RowsValues.Count; r++)
                        {
                            int dataRow_0 = _table.Location.DataLocationTemplateRowStart;
                            int colCt3 = HTKKFile.ColumnLettersToIndex("C");
                            HTKKFile.SetNodeBackGroundPink(sViewTK, dataRow_0 + r - 1, colCt3 - 1, msgGroupError, r + 1);
                            warningLevel = 2;
                        }
                    }
                }
                // Level 2 turns tab 0 pink, level 1 turns it yellow, and any other level turns it
                // white.
                if (warningLevel == 2) sViewTK.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (warningLevel == 1) sViewTK.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sViewTK.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clears the error log, runs Validate_0, then colors each tab listed in levelWarning.
        /// check is never changed, so the method returns true unless an exception is caught, in
        /// which case it returns false.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                HTKKFile.deleteLogErrorBigData();
                bool check = true;
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                foreach (var warningInfo in levelWarning)
                {
                    int id = warningInfo.Key;
                    int warningLevel = warningInfo.Value;
                    // Level 2 always turns a tab pink. Level 1 turns a tab yellow only while it is
                    // still white, so a pink tab set by Validate_0 stays pink.
                    if (warningLevel == 2) winFpSpread.TabStrip[id].BackColor = System.Drawing.Color.Pink;
                    else if (warningLevel == 1 && winFpSpread.TabStrip[id].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[id].BackColor = System.Drawing.Color.Yellow;
                }
                return check;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // The active indices are zero-based, so row 30 and column 2 is cell C31. Clicks
                // anywhere else do nothing.
                int column = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (row == 30 && column == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_BKNT_TMDT.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Runs after an Excel import. Each data row with content gets a fixed value in column E
        /// for table_1 and table_2, and in column F for every other table.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // This local hides the _sView field, so the field keeps the sheet set in
                // AutoBindData_0.
                SheetView _sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // loop_row counts tables, not rows, and goes up once per table. All rows of the
                // first table get tieuMuc1, and so on up to the fourth table. Rows of a fifth or
                // later table are cleared.
                int loop_row = 0;
                int dataRow_0;
                int col;
                bool may_have_data_row;
                foreach (HTKKCMCTableInfo info in sInfo.Tables)
                {
                    dataRow_0 = info.Location.DataLocationTemplateRowStart;
                    col = (info.TableName == "table_1" || info.TableName == "table_2") ? HTKKFile.ColumnLettersToIndex("E") : HTKKFile.ColumnLettersToIndex("F");
                    
                    for (int r = 0; r < info.RowsValues.Count; r++)
                    {
                        // Rows that HaveToValidateRow rejects keep their sheet text unchanged. The
                        // value is written only to the sheet cell, not to info.RowsValues.
                        may_have_data_row = GeneralFunctions.HaveToValidateRow(info.RowsInfo, info.RowsValues[r].RowValue.ToArray());//force value
                        if (may_have_data_row)
                        {
                            Cell cellCt5 = _sView.Cells[dataRow_0 + r - 1, col - 1];
                            switch (loop_row)
                            {
                                case 0:
                                    cellCt5.Text = tieuMuc1;
                                    break;
                                case 1:
                                    cellCt5.Text = tieuMuc2;
                                    break;
                                case 2:
                                    cellCt5.Text = tieuMuc3;
                                    break;
                                case 3:
                                    cellCt5.Text = tieuMuc4;
                                    break;
                                default:
                                    cellCt5.Text = "";
                                    break;
                            }
                        }
                    }
                    loop_row++;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads the code in O66. So_TK fixes the period type to "M", gives the period cell the
        /// "00/0000" mask used for "M" in CellChange_0, and clears it. Any other code clears the
        /// period-type code and calls LockUnLockCol with (true, true) on both cells. Callers must
        /// save F75 beforehand if it has to survive.
        /// </summary>
        public void lockUnclockCt06TheoCt05(SheetView sViewTK)
        {
            string ct05ma = sViewTK.Cells[cellCt05Ma[1], cellCt05Ma[0]].Text;
            if (ct05ma == So_TK)
            {
                sViewTK.Cells[cellLoaiKyMa[1], cellLoaiKyMa[0]].Text = "M";
                sViewTK.Cells[cellLoaiKyTen[1], cellLoaiKyTen[0]].Text = "Tháng";
                // The flag pairs differ per cell here: (true, false) for the period-type name cell
                // and (false, true) for the period cell. The else branch passes (true, true) to
                // both.
                GeneralFunctions.LockUnLockCol(sViewTK, cellLoaiKyTen[1] + 1, cellLoaiKyTen[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sViewTK, cellkyThue[1] + 1, cellkyThue[0] + 1, false, true);
                FarPoint.Win.Spread.CellType.MaskCellType kyThueMask = new FarPoint.Win.Spread.CellType.MaskCellType();
                kyThueMask.MaskChar = '.';
                kyThueMask.Mask = "00/0000";
                sViewTK.Cells[cellkyThue[1], cellkyThue[0]].Text = "";
                sViewTK.Cells[cellkyThue[1], cellkyThue[0]].ResetCellType();
                sViewTK.Cells[cellkyThue[1], cellkyThue[0]].CellType = kyThueMask;
            }
            else
            {
                // khoa Loai ky
                sViewTK.Cells[cellLoaiKyMa[1], cellLoaiKyMa[0]].Text = "";
                GeneralFunctions.LockUnLockCol(sViewTK, cellLoaiKyTen[1] + 1, cellLoaiKyTen[0] + 1, true, true);
                GeneralFunctions.LockUnLockCol(sViewTK, cellkyThue[1] + 1, cellkyThue[0] + 1, true, true);
            }
            // The D77 and D79 date cells each get (false, true) only when the code is their own
            // constant, So_QD or So_TB. Otherwise they get (true, true). At most one of the two
            // gets the (false, true) flags.
            if (ct05ma == So_QD)
            {
                GeneralFunctions.LockUnLockCol(sViewTK, cellNgayQD[1] + 1, cellNgayQD[0] + 1, false, true);
            }
            else
            {
                GeneralFunctions.LockUnLockCol(sViewTK, cellNgayQD[1] + 1, cellNgayQD[0] + 1, true, true);
            }
            if (ct05ma == So_TB)
            {
                GeneralFunctions.LockUnLockCol(sViewTK, cellNgayTB[1] + 1, cellNgayTB[0] + 1, false, true);
            }
            else
            {
                GeneralFunctions.LockUnLockCol(sViewTK, cellNgayTB[1] + 1, cellNgayTB[0] + 1, true, true);
            }
        }

        /// <summary>
        /// Both XPath queries are relative to xmlNode. Every matching node gets the fixed text as
        /// its InnerText, and if nothing matches, the document is left as it was.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                string path = "HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/tenCQTNoiNop";
                XmlNodeList lstXmlNodeTaxOfficeApprove = xmlNode.SelectNodes(path);
                foreach (XmlNode xmlNodeTaxOfficeApprove in lstXmlNodeTaxOfficeApprove)
                {
                    xmlNodeTaxOfficeApprove.InnerText = "Chi cục Thuế Thương mại điện tử";
                }
                
                string path1 = "HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/maCQTNoiNop";
                XmlNodeList lstXmlNodeTaxOfficeApprove1 = xmlNode.SelectNodes(path1);
                foreach (XmlNode xmlNodeTaxOfficeApprove1 in lstXmlNodeTaxOfficeApprove1)
                {
                    xmlNodeTaxOfficeApprove1.InnerText = "82700";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
