/*
 * Sets which cells on the PL03 appendix sheets of a FarPoint Spread workbook can be edited, based
 * on checkboxes, a preference code and flag cells. It also highlights empty required inputs and
 * removes validation marks. Cells are found in two ways: by matching paths among a table's static
 * cells, whose template indices are 1-based and have 1 subtracted before indexing Cells, or
 * through ArrayCellId, which gives a 0-based pair read as [column, row]. SetPhuLucND92 writes the
 * flag cells (AW_3, S_3) that the 3c and 3d lock methods later read to decide ct21 and ct23. Each
 * method catches and logs its own exceptions, so a failure ends that method's remaining work
 * without reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
         #region function LockUnlockMucBUuDaiCungTinh_PL03_3d
        /// <summary>
        /// For each table on the 3d sheet, sets the edit state of ct10 to ct18 from the two
        /// checkboxes, then sets ct23 to ct25 and the cucThue23 range from the preference code and
        /// the flag cell. Later calls override earlier ones where their cells overlap.
        /// </summary>
        public void LockUnlockMucBUuDaiCungTinh_PL03_3d(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null)
                    return;

                 // Flag cell that SetPhuLucND92 writes on the 3d sheet. It is used as [column,
                 // row] straight in the 0-based Cells indexer.
                 int[] celCungTinh = GeneralFunctions.ArrayCellId("AW_3");

                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[i];
                    int rowIndex = table.Location.DataLocationTemplateRowStart - 1;

                    // Find returns null when no cell has the path. A null that is dereferenced
                    // below throws, and the outer catch then ends processing for every remaining
                    // table.
                    HTKKCMCCellInfo uuDai_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    HTKKCMCCellInfo uuDai_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    HTKKCMCCellInfo cucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    HTKKCMCCellInfo ct09b_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    HTKKCMCCellInfo ct09a_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    HTKKCMCCellInfo ct09a_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                    //  mục b
                    HTKKCMCCellInfo ct23 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct23"));
                    // Unlike the 3c method, these ct23 to ct25 cells are looked up in the table
                    // footer rather than the header.
                    HTKKCMCCellInfo ct24 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct24"));
                    HTKKCMCCellInfo ct25 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct25"));
                    HTKKCMCCellInfo ct26 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct26"));
                    HTKKCMCCellInfo ct27 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct27"));

                    
                    // Checkbox cells whose values control the ct10 to ct18 block.
                    HTKKCMCCellInfo dn_chuyenGiao = table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_chuyenGiao"));
                    HTKKCMCCellInfo dn_khoaHocCN = table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_khoaHocCN"));


                    HTKKCMCCellInfo so_gcn = table.Header.StaticCells.Find(cell => cell.Path.Equals("so_gcn"));
                    HTKKCMCCellInfo ngayCap = table.Header.StaticCells.Find(cell => cell.Path.Equals("ngayCap"));
                    HTKKCMCCellInfo noiCap = table.Header.StaticCells.Find(cell => cell.Path.Equals("noiCap"));

                    HTKKCMCCellInfo ct10 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10"));
                    HTKKCMCCellInfo ct11 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct11"));
                    HTKKCMCCellInfo ct12 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct12"));
                    HTKKCMCCellInfo ct14 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct14"));

                    HTKKCMCCellInfo ct18 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct18"));

                    // Convert.ToBoolean treats a null value as false, so an unset checkbox counts
                    // as unchecked.
                    bool isCheck = Convert.ToBoolean(sView.Cells[dn_chuyenGiao.CellTemplate.RowIndex - 1, dn_chuyenGiao.CellTemplate.ColIndex - 1].Value);
                    bool isCheckall = Convert.ToBoolean(sView.Cells[dn_khoaHocCN.CellTemplate.RowIndex - 1, dn_khoaHocCN.CellTemplate.ColIndex - 1].Value);



                    // When checked, ct10 to ct12 and ct14 are unlocked with their values kept.
                    // When unchecked, they are locked with isDelete set.
                    if (isCheck)
                    {
                        LockUnlockTrong1Khoang(sView, table, ct10, ct12, null, false, false);

                        GeneralFunctions.LockUnLockCol(sView, ct14.CellTemplate.RowIndex, ct14.CellTemplate.ColIndex, false,false);
                    }
                    else
                    {
                        LockUnlockTrong1Khoang(sView, table, ct10, ct12, null, true, true);

                        GeneralFunctions.LockUnLockCol(sView, ct14.CellTemplate.RowIndex, ct14.CellTemplate.ColIndex, true, true);
                    }

                    // This range starts at ct10 like the one above but runs to ct18, so it
                    // overlaps ct10 to ct12. Because it runs second, its state wins there. With
                    // this box unchecked and dn_chuyenGiao checked, ct10 to ct12 and ct14 keep the
                    // state set above.
                    if (isCheckall)
                    {
                        // Unlocks the whole ct10 to ct18 span, overriding any lock placed on ct10
                        // to ct12 or ct14 just above.
                        LockUnlockTrong1Khoang(sView, table, ct10, ct18, null, false, false);                        
                    }
                    else
                    {
                        if (isCheck)
                        {
                            // Only rows strictly below ct12 and up to ct18 are locked, and the
                            // ct14 cell itself is skipped. This leaves ct10 to ct12 and ct14 as
                            // unlocked above. For example, with ct12 on row 12 and ct18 on row 18,
                            // rows 13 to 18 are locked, apart from ct14.
                            foreach (HTKKCMCCellInfo c in table.Header.StaticCells.Where(cell => cell.CellTemplate.RowIndex > ct12.CellTemplate.RowIndex && cell.CellTemplate.RowIndex <= ct18.CellTemplate.RowIndex && cell != ct14).ToList())
                                GeneralFunctions.LockUnLockCol(sView, c.CellTemplate.RowIndex, c.CellTemplate.ColIndex, true, true);
                        }
                        else
                            LockUnlockTrong1Khoang(sView, table, ct10, ct18, null, true, true);

                    }
                    // The code is compared by its displayed text after trimming, so padding spaces
                    // do not affect the match.
                    string uuDaiMa = sView.Cells[uuDai_ma.CellTemplate.RowIndex - 1, uuDai_ma.CellTemplate.ColIndex - 1].Text.Trim();


                    // Any code other than UU_DAI_KHAC_TINH, including an empty cell, locks ct23 to
                    // ct25 and the cucThue23 range with isDelete set.
                    if (uuDaiMa != UU_DAI_KHAC_TINH)
                    {
                        GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, true, true);

                        GeneralFunctions.LockUnLockCol(sView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, true, true);

                        GeneralFunctions.LockUnLockCol(sView, ct25.CellTemplate.RowIndex, ct25.CellTemplate.ColIndex, true, true);

                        // Covers header cells whose rows lie from cucThue23 to ct09a_ten, but only
                        // those with the same Loai as ct09b_ten.
                        LockUnlockTrong1Khoang(sView, table, cucThue23, ct09a_ten, ct09b_ten, true, true);
                    }
                    else
                    {
                        // A flag value of 1 unlocks ct23. Any other value, including a null that
                        // Convert.ToInt32 turns into 0, locks ct23 with isDelete false rather than
                        // true.
                        if (Convert.ToInt32(sView.Cells[celCungTinh[1], celCungTinh[0]].Value) == 1)
                            GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, false,false);                            
                        else
                            GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, true, false);

                        GeneralFunctions.LockUnLockCol(sView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, false, false);

                        GeneralFunctions.LockUnLockCol(sView, ct25.CellTemplate.RowIndex, ct25.CellTemplate.ColIndex, false, false);

                        LockUnlockTrong1Khoang(sView, table, cucThue23, ct09a_ten, ct09b_ten, false, false);
                    }                                        
                }
                
            }
            catch (Exception ex)
            {
                // Logs under this method's name. The sheet is left partly updated up to the point
                // of failure.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion


        #region function CheckTrong1KhoangGiaTriBatNhap
        /// <summary>
        /// Counts the unlocked cells in a row range that are still empty and paints each one with
        /// the workbook's error colour. Here fromRow and toRow are 0-based rows compared with
        /// RowIndex - 1, not cell infos.
        /// </summary>
        public int CheckTrong1KhoangGiaTriBatNhap(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table, int fromRow, int toRow)
        {
            int invalidCell = 0;
            try
            {
                // The error colour is read as text from the last sheet in the workbook, at 0-based
                // row 25 of column E.
                string _errBackgroudColor = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Only rows are tested, so every static header cell on rows fromRow to toRow is
                // checked, whatever its column.
                IEnumerable<HTKKCMCCellInfo> query = table.Header.StaticCells.Where(cell => cell.CellTemplate.RowIndex - 1 >= fromRow && cell.CellTemplate.RowIndex - 1 <= toRow);
                FarPoint.Win.Spread.CellType.NumberCellType numberCellType = new FarPoint.Win.Spread.CellType.NumberCellType();
                FarPoint.Win.Spread.CellType.CurrencyCellType currencyCellType = new FarPoint.Win.Spread.CellType.CurrencyCellType();

                foreach (HTKKCMCCellInfo c in query)
                {
                    try
                    {
                        bool isLocked = sView.Cells[c.CellTemplate.RowIndex - 1, c.CellTemplate.ColIndex - 1].Locked;
                        FarPoint.Win.Spread.CellType.ICellType cellType = sView.Cells[c.CellTemplate.RowIndex - 1, c.CellTemplate.ColIndex - 1].CellType;
                        object value = sView.Cells[c.CellTemplate.RowIndex - 1, c.CellTemplate.ColIndex - 1].Value;

                        // A Number or Currency cell fails when its value is null or converts to 0.
                        // For example, 0 is painted and counted, while 12.5 passes. The type test
                        // is an exact match, so subclasses of these cell types are not treated as
                        // numeric.
                        if (!isLocked && (cellType.GetType() == numberCellType.GetType() || cellType.GetType() == currencyCellType.GetType()) && !(value != null && Convert.ToDouble(value) != 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, c.CellTemplate.RowIndex - 1, c.CellTemplate.ColIndex - 1, _errBackgroudColor, 0);
                            invalidCell = invalidCell + 1;
                        }

                        // Any other cell type fails when its value is null or only whitespace. The
                        // two checks exclude each other by type, so a cell is counted at most
                        // once.
                        if (!isLocked && cellType.GetType() != numberCellType.GetType() && cellType.GetType() != currencyCellType.GetType() && (value == null || (value != null && value.ToString().Trim() == "")))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, c.CellTemplate.RowIndex - 1, c.CellTemplate.ColIndex - 1, _errBackgroudColor, 0);
                            invalidCell = invalidCell + 1;
                        }

                    }
                    catch (Exception ex)
                    {
                        HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                    }
                    

                }
                // The count lets callers tell whether any required input is missing. Zero means
                // every unlocked cell in the range has a value.
                return invalidCell;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Returns the count accumulated before the failure.
                return invalidCell;
            }
        }
        #endregion

        #region function Reset1KhoangLienTiep
        /// <summary>
        /// Calls RemoveValidate on every static header cell in the 0-based rows fromRow to toRow,
        /// with false as its last argument. The companion CheckTrong1KhoangGiaTriBatNhap uses the
        /// same row selection.
        /// </summary>
        public void Reset1KhoangLienTiep(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table, int fromRow, int toRow)
        {
            try
            {
                IEnumerable<HTKKCMCCellInfo> query = table.Header.StaticCells.Where(cell => cell.CellTemplate.RowIndex - 1 >= fromRow && cell.CellTemplate.RowIndex - 1 <= toRow);

                FarPoint.Win.Spread.CellType.NumberCellType numberCellType = new FarPoint.Win.Spread.CellType.NumberCellType();
                FarPoint.Win.Spread.CellType.CurrencyCellType currencyCellType = new FarPoint.Win.Spread.CellType.CurrencyCellType();

                foreach (HTKKCMCCellInfo c in query)
                {
                    HTKKFile.RemoveValidate(sView, c.CellTemplate.RowIndex - 1, c.CellTemplate.ColIndex - 1, false);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region function LockUnlockTrong1Khoang
        /// <summary>
        /// Applies one lock state and isDelete flag to every static header cell whose row lies
        /// between the rows of fromRow and toRow inclusive. When loaiCell is given, only cells with
        /// its Loai are included.
        /// </summary>
        public void LockUnlockTrong1Khoang(FarPoint.Win.Spread.SheetView sView, HTKKCMCTableInfo table, HTKKCMCCellInfo fromRow, HTKKCMCCellInfo toRow, HTKKCMCCellInfo loaiCell, bool isLock, bool isDelete)
        {
            try
            {
                List<HTKKCMCCellInfo> query = null;

                // Subtracting 1 on both sides cancels out, so the bounds are simply the template
                // rows. For example, from row 10 to row 12 selects every cell on rows 10, 11 and
                // 12 in any column. A start row below the end row selects nothing.
                if (loaiCell == null)
                    query = table.Header.StaticCells.Where(cell => cell.CellTemplate.RowIndex - 1 >= fromRow.CellTemplate.RowIndex - 1 && cell.CellTemplate.RowIndex - 1 <= toRow.CellTemplate.RowIndex - 1).ToList();
                else
                    query = table.Header.StaticCells.Where(cell => cell.CellTemplate.RowIndex - 1 >= fromRow.CellTemplate.RowIndex - 1 && cell.CellTemplate.RowIndex - 1 <= toRow.CellTemplate.RowIndex - 1 && cell.CellTemplate.Loai == loaiCell.CellTemplate.Loai).ToList();

                // The query is materialised first, so a null fromRow or toRow throws while the
                // list is built, before any cell is changed.
                foreach (HTKKCMCCellInfo c in query)
                {
                    // Template indices are passed as they are, since LockUnLockCol takes the
                    // 1-based positions.
                    GeneralFunctions.LockUnLockCol(sView, c.CellTemplate.RowIndex, c.CellTemplate.ColIndex, isLock, isDelete);

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        

        #region function LockCt17Ct19Section3c
        /// <summary>
        /// For each table on the 3c sheet, makes ct17 editable only while dn_sdld_nu is checked,
        /// and ct19 only while dn_sdld_dtoc is checked.
        /// </summary>
        public void LockCt17Ct19Section3c(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    HTKKCMCCellInfo ct17 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct17"));
                    HTKKCMCCellInfo ct19 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct19"));

                    HTKKCMCCellInfo dn_sdld_nu = table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_nu"));
                    HTKKCMCCellInfo dn_sdld_dtoc = table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_dtoc"));

                    // A null value reads as unchecked. A value that Convert.ToBoolean cannot parse
                    // throws, which ends the loop for the remaining tables.
                    bool isChecked = Convert.ToBoolean(sView.Cells[dn_sdld_nu.CellTemplate.RowIndex - 1, dn_sdld_nu.CellTemplate.ColIndex - 1].Value);
                    bool isCheckedSDLD = Convert.ToBoolean(sView.Cells[dn_sdld_dtoc.CellTemplate.RowIndex - 1, dn_sdld_dtoc.CellTemplate.ColIndex - 1].Value);

                    // Unchecking locks the target with isDelete set.
                    if (isChecked)
                        GeneralFunctions.LockUnLockCol(sView, ct17.CellTemplate.RowIndex, ct17.CellTemplate.ColIndex, false, false);
                    else
                        GeneralFunctions.LockUnLockCol(sView, ct17.CellTemplate.RowIndex, ct17.CellTemplate.ColIndex, true, true);

                    if (isCheckedSDLD)
                        GeneralFunctions.LockUnLockCol(sView, ct19.CellTemplate.RowIndex, ct19.CellTemplate.ColIndex, false, false);
                    else
                        GeneralFunctions.LockUnLockCol(sView, ct19.CellTemplate.RowIndex, ct19.CellTemplate.ColIndex, true, true);
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region function LockUnlockMucBUuDaiCungTinh_PL03_3c
        /// <summary>
        /// 3c counterpart of the 3d method. It gates ct21 to ct23 and the cucThue23 range on the
        /// preference code, and reads its flag at S_3.
        /// </summary>
        public void LockUnlockMucBUuDaiCungTinh_PL03_3c(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null)
                    return;

                 int[] celCungTinh = GeneralFunctions.ArrayCellId("S_3");

                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[i];
                    int rowIndex = table.Location.DataLocationTemplateRowStart - 1;

                    HTKKCMCCellInfo uuDai_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));

                    HTKKCMCCellInfo uuDai_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    HTKKCMCCellInfo cucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));

                    HTKKCMCCellInfo ct09b_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));

                    HTKKCMCCellInfo ct09a_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));

                    // FirstOrDefault yields null for a missing path. Dereferencing that null below
                    // throws and stops the remaining tables.
                    HTKKCMCCellInfo ct21 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct21");
                    HTKKCMCCellInfo ct22 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct22");
                    HTKKCMCCellInfo ct23 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct23");
                    HTKKCMCCellInfo ct24 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct24");
                    HTKKCMCCellInfo ct25 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct25");



                    string uuDaiMa = sView.Cells[uuDai_ma.CellTemplate.RowIndex - 1, uuDai_ma.CellTemplate.ColIndex - 1].Text.Trim();


                    // Any code other than UU_DAI_KHAC_TINH, blank included, locks ct21 to ct23 and
                    // the cucThue23 range with isDelete set.
                    if (uuDaiMa != UU_DAI_KHAC_TINH)
                    {
                        GeneralFunctions.LockUnLockCol(sView, ct21.CellTemplate.RowIndex, ct21.CellTemplate.ColIndex, true, true);

                        GeneralFunctions.LockUnLockCol(sView, ct22.CellTemplate.RowIndex, ct22.CellTemplate.ColIndex, true, true);

                        GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, true, true);

                        LockUnlockTrong1Khoang(sView, table, cucThue23, ct09a_ten, ct09b_ten, true, true);
                    }
                    else
                    {
                        // A flag value of 1, as written by SetPhuLucND92, unlocks ct21. Otherwise
                        // ct21 is locked with isDelete false.
                        if (Convert.ToInt32(sView.Cells[celCungTinh[1], celCungTinh[0]].Value) == 1)
                            GeneralFunctions.LockUnLockCol(sView, ct21.CellTemplate.RowIndex, ct21.CellTemplate.ColIndex, false,false);                            
                        else
                            GeneralFunctions.LockUnLockCol(sView, ct21.CellTemplate.RowIndex, ct21.CellTemplate.ColIndex, true, false);

                        GeneralFunctions.LockUnLockCol(sView, ct22.CellTemplate.RowIndex, ct22.CellTemplate.ColIndex, false, false);

                        GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, false, false);

                        LockUnlockTrong1Khoang(sView, table, cucThue23, ct09a_ten, ct09b_ten, false, false);
                    }                                        
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        /// <summary>
        /// Enables the O_61 cell only when the value at O_51 is negative and O_53 minus O_54 minus
        /// O_60 is positive. Otherwise O_61 is locked with isDelete set.
        /// </summary>
        public void LockUnLockC3bTK(FarPoint.Win.Spread.SheetView sView)
        {
            try
            {
                int[] vCTe = GeneralFunctions.ArrayCellId("O_51");
                int[] vCTg = GeneralFunctions.ArrayCellId("O_53");
                int[] vCTh = GeneralFunctions.ArrayCellId("O_54");
                int[] vCTj = GeneralFunctions.ArrayCellId("O_60");
                int[] vCTk = GeneralFunctions.ArrayCellId("O_61");

                double ctE = Convert.ToDouble(sView.Cells[vCTe[1], vCTe[0]].Value);
                double ctg = Convert.ToDouble(sView.Cells[vCTg[1], vCTg[0]].Value);
                double cth = Convert.ToDouble(sView.Cells[vCTh[1], vCTh[0]].Value);
                double ctj = Convert.ToDouble(sView.Cells[vCTj[1], vCTj[0]].Value);

                // For example, O_51 = -5, O_53 = 100, O_54 = 30 and O_60 = 20 give -5 < 0 and 100
                // - 30 - 20 = 50 > 0, so O_61 is unlocked. If O_51 is 0, O_61 is locked whatever
                // the other values are.
                if (ctE < 0 && ctg - cth - ctj > 0)
                {
                    // ArrayCellId positions are 0-based, while LockUnLockCol takes the 1-based
                    // indices used by cell templates, hence the + 1 on both.
                    GeneralFunctions.LockUnLockCol(sView, vCTk[1] + 1, vCTk[0] + 1, false,false);

                }                
                else
                    GeneralFunctions.LockUnLockCol(sView, vCTk[1] + 1, vCTk[0] + 1, true,true);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        #region function SetPhuLucND92
        /// <summary>
        /// Writes 1 to the flag cell of each visible 3a to 3d sheet when the ND92 sheet info
        /// exists, and 0 otherwise. The lock methods read this flag, so it needs to run before them
        /// for ct21 and ct23 to follow it.
        /// </summary>
        public void SetPhuLucND92(FarPoint.Win.Spread.FpSpread winFpSpread)
        {
            try
            {
                // Sheets 3a, 3b and 3d use AW_3 and sheet 3c uses S_3. These are the same cells
                // that the 3c and 3d lock methods read.
                int[] pos3a = GeneralFunctions.ArrayCellId("AW_3");
                int[] pos3b = GeneralFunctions.ArrayCellId("AW_3");

                int[] posSL35 = GeneralFunctions.ArrayCellId("S_3");
                int[] CT09 = GeneralFunctions.ArrayCellId("AW_3");


                // The flag depends only on whether the ND92 entry is null, not on anything it
                // contains.
                int useCalc = _ToKhaiInfo.SheetInfos[idxPL03_ND92] == null ? 0 : 1;

                // Hidden sheets are skipped and keep the flag value they already had.
                if (winFpSpread.Sheets[idxPL03_3a].Visible)
                    winFpSpread.Sheets[idxPL03_3a].Cells[pos3a[1], pos3a[0]].Value = useCalc;

                if (winFpSpread.Sheets[idxPL03_3b].Visible)
                    winFpSpread.Sheets[idxPL03_3b].Cells[pos3b[1], pos3b[0]].Value = useCalc;


                if (winFpSpread.Sheets[idxPL03_3c].Visible)
                    winFpSpread.Sheets[idxPL03_3c].Cells[posSL35[1], posSL35[0]].Value = useCalc;

                if (winFpSpread.Sheets[idxPL03_3d].Visible)
                    winFpSpread.Sheets[idxPL03_3d].Cells[CT09[1], CT09[0]].Value = useCalc;


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
