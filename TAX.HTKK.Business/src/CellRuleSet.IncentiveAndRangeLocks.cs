/*
 * Sets which input cells on the PL03-3 sheets are locked or open, and checks or resets ranges of
 * them, based on check boxes, a code cell and computed values on the sheet. Each rule finds cells
 * by path in a table's Header or Footer StaticCells. It then calls GeneralFunctions.LockUnLockCol
 * with the 1-based row and column that the templates store. LockUnlockTrong1Khoang applies that
 * call to every Header cell whose row lies between the rows of two given cells. SetPhuLucND92
 * writes 1 or 0 into the AW_3 or S_3 cell of each visible PL03-3 sheet, and the PL03-3c and
 * PL03-3d methods read that cell, so it must run before them for them to see the current flag.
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
    public partial class CellRuleSet
    {
        /// <summary>
        /// Set Khoa/Mo Muc B Uu Dai Cung Tinh cua PL03-3d
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public void LockUnlockMucBUuDaiCungTinh_PL03_3d(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // With no sheet info the sheet is left as it is.
                if (sInfo == null)
                    return;
                // ArrayCellId gives a zero-based pair, column first and row second, which is why
                // it is read as Cells[cell_13[1], cell_13[0]]. SetPhuLucND92 writes 1 or 0 into
                // this same AW_3 cell.
                int[] cell_13 = GeneralFunctions.ArrayCellId("AW_3");

                for (int ti = 0; ti < sInfo.Tables.Count; ti++)
                {
                    // Each table is handled on its own with the same rules, using the cells found
                    // in that table.
                    HTKKCMCTableInfo table = sInfo.Tables[ti];
                    int index = table.Location.DataLocationTemplateRowStart - 1;

                    // Find returns null when no cell has the path. The later dereference then
                    // throws, and the outer catch logs it, which also skips every table after this
                    // one.
                    HTKKCMCCellInfo uuDaiten = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    HTKKCMCCellInfo uuDaima = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    HTKKCMCCellInfo pathCucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    HTKKCMCCellInfo ct09b_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    HTKKCMCCellInfo ct09a_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                    HTKKCMCCellInfo ct09a_ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                    //thueTNDN_phaiNop/ct23
                    HTKKCMCCellInfo ct23 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct23"));
                    // The ct23 to ct27 cells come from the Footer, and LockUnlockTrong1Khoang only
                    // scans Header cells. That is why they are locked and opened one by one below.
                    HTKKCMCCellInfo ct24 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct24"));
                    HTKKCMCCellInfo ct25 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct25"));
                    HTKKCMCCellInfo ct26 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct26"));
                    HTKKCMCCellInfo ct27 = table.Footer.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_phaiNop/ct27"));

                    //[dnCoChuyenGiao]
                    HTKKCMCCellInfo dn_chuyenGiao = table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_chuyenGiao"));
                    HTKKCMCCellInfo dn_khoaHocCN = table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_khoaHocCN"));
                    HTKKCMCCellInfo so_gcn = table.Header.StaticCells.Find(cell => cell.Path.Equals("so_gcn"));
                    HTKKCMCCellInfo ngayCap = table.Header.StaticCells.Find(cell => cell.Path.Equals("ngayCap"));
                    HTKKCMCCellInfo noiCap = table.Header.StaticCells.Find(cell => cell.Path.Equals("noiCap"));

                    //ct10 -> ct18
                    HTKKCMCCellInfo ct10 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10"));
                    HTKKCMCCellInfo ct11 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct11"));
                    HTKKCMCCellInfo ct12 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct12"));
                    HTKKCMCCellInfo ct14 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct14"));
                    HTKKCMCCellInfo ct18 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct18"));

                    // Template indices are 1-based, hence the -1 for Cells. Convert.ToBoolean
                    // gives false for a null value, so a check box that was never set counts as
                    // unchecked.
                    bool add = Convert.ToBoolean(sView.Cells[dn_chuyenGiao.CellTemplate.RowIndex - 1, dn_chuyenGiao.CellTemplate.ColIndex - 1].Value);
                    bool all = Convert.ToBoolean(sView.Cells[dn_khoaHocCN.CellTemplate.RowIndex - 1, dn_khoaHocCN.CellTemplate.ColIndex - 1].Value);

                    // When checked, ct10 to ct12 and ct14 are opened with their values kept
                    // (isDelete false). Otherwise they are locked and their values cleared.
                    if (add)
                    {
                        LockUnlockTrong1Khoang(sView, table, ct10, ct12, null, false, false);
                        GeneralFunctions.LockUnLockCol(sView, ct14.CellTemplate.RowIndex, ct14.CellTemplate.ColIndex, false, false);
                    }
                    else
                    {
                        LockUnlockTrong1Khoang(sView, table, ct10, ct12, null, true, true);
                        GeneralFunctions.LockUnLockCol(sView, ct14.CellTemplate.RowIndex, ct14.CellTemplate.ColIndex, true, true);
                    }

                    // This call runs second. If "all" is false and "add" is true, ct10 through
                    // ct12 and ct14 keep the state set above. The row holding dn_khoaHocCN itself
                    // is skipped, so that check box stays editable.
                    if (all)
                    {
                        // This opens every Header row from ct10 to ct18 without clearing. For
                        // example, with add false and all true, ct10 to ct12 are first locked and
                        // cleared above and then opened again here, so their old values are
                        // already gone.
                        LockUnlockTrong1Khoang(sView, table, ct10, ct18, dn_khoaHocCN, false, false);
                    }
                    else if (add)
                    {
                        // The lower bound is strictly after ct12's row. ct14 is left out by
                        // reference, not by row, so other cells sharing ct14's row are still
                        // locked and cleared.
                        foreach (HTKKCMCCellInfo c in table.Header.StaticCells.Where(cell => cell.CellTemplate.RowIndex > ct12.CellTemplate.RowIndex && cell.CellTemplate.RowIndex <= ct18.CellTemplate.RowIndex && cell.CellTemplate.RowIndex != dn_khoaHocCN.CellTemplate.RowIndex && cell != ct14).ToList())
                            GeneralFunctions.LockUnLockCol(sView, c.CellTemplate.RowIndex, c.CellTemplate.ColIndex, true, true);
                    }
                    else
                    {
                        // With both boxes unchecked, the whole ct10 to ct18 range is locked and
                        // cleared, apart from the row of the dn_khoaHocCN check box.
                        LockUnlockTrong1Khoang(sView, table, ct10, ct18, dn_khoaHocCN, true, true);
                    }

                    // The displayed text is trimmed and compared exactly, case included, with
                    // UU_DAI_KHAC_TINH.
                    string uuDaiMa = sView.Cells[uuDaima.CellTemplate.RowIndex - 1, uuDaima.CellTemplate.ColIndex - 1].Text.Trim();

                    // For any other code, ct23 to ct25 and every Header row from pathCucThue23 to
                    // ct09a_ten are locked and cleared.
                    if (uuDaiMa != UU_DAI_KHAC_TINH)
                    {
                        GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, ct25.CellTemplate.RowIndex, ct25.CellTemplate.ColIndex, true, true);

                        LockUnlockTrong1Khoang(sView, table, pathCucThue23, ct09a_ten, null, true, true);
                    }
                    else
                    {
                        // Convert.ToInt32 gives 0 for a null value. Only the value 1 opens ct23;
                        // otherwise ct23 is locked but keeps its value, because isDelete is false.
                        int chiSoSo6 = Convert.ToInt32(sView.Cells[cell_13[1], cell_13[0]].Value);
                        if (chiSoSo6 == 1)
                            GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, false, false);
                        else
                            GeneralFunctions.LockUnLockCol(sView, ct23.CellTemplate.RowIndex, ct23.CellTemplate.ColIndex, true, false);

                        // In this case ct24, ct25 and the pathCucThue23 to ct09a_ten rows are
                        // opened, whatever the AW_3 value is.
                        GeneralFunctions.LockUnLockCol(sView, ct24.CellTemplate.RowIndex, ct24.CellTemplate.ColIndex, false, false);
                        GeneralFunctions.LockUnLockCol(sView, ct25.CellTemplate.RowIndex, ct25.CellTemplate.ColIndex, false, false);

                        LockUnlockTrong1Khoang(sView, table, pathCucThue23, ct09a_ten, null, false, false);
                    }
                    // ct09b_ten ends up locked and cleared in both branches.
                    GeneralFunctions.LockUnLockCol(sView, ct09b_ten.CellTemplate.RowIndex, ct09b_ten.CellTemplate.ColIndex, true, true);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and not thrown. The sheet keeps
                // whatever changes were made before the failure.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Check Trong 1 khoảng xem co bat nhap so nao bi bo trong hay khong
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="table"></param>
        /// <param name="fromRow">Index HTKKCMCCellInfo bat dau</param>
        /// <param name="toRow">Index HTKKCMCCellInfo ket thuc</param>
        /// <returns>Trả vê Số Lỗi</returns>
        public int CheckTrong1KhoangGiaTriBatNhap(SheetView sView, HTKKCMCTableInfo table, int fromRow, int toRow)
        {
            //Đếm số lỗi
            int iCountError = 0;
            // The returned count is the number of open cells in the range that have no usable
            // value. Each of them is also painted pink.
            try
            {
                // The code is taken from the last sheet of the spread, at zero-based row 25 and
                // column E, and passed to SetNodeBackGroundPink with each flagged cell.
                string uuDaiMa = sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[25,
                                                                                               HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // fromRow and toRow are 1-based template rows, and both ends are included. Every
                // Header cell on those rows is checked, whatever its column.
                IEnumerable<HTKKCMCCellInfo> initials = from cell in table.Header.StaticCells
                                                        where cell.CellTemplate.RowIndex >= fromRow && cell.CellTemplate.RowIndex <= toRow
                                                        select cell;

                 // These instances serve only for GetType comparisons. The match is on the exact
                 // type, so a type derived from either one falls under the text rule.
                 NumberCellType ctrlNumberCellType = new NumberCellType();
                 CurrencyCellType ctrlCurrencyCellType = new CurrencyCellType();

                 //Phu luc PL03-3c va PL03-3d
                 if (initials != null && initials.Count() > 0)
                 {
                     foreach (HTKKCMCCellInfo intial in initials)
                     {
                         try
                         {

                             bool locked = sView.Cells[intial.CellTemplate.RowIndex - 1, intial.CellTemplate.ColIndex - 1].Locked;
                             var cellControlType1 = sView.Cells[intial.CellTemplate.RowIndex - 1, intial.CellTemplate.ColIndex - 1].CellType;
                             object objection = sView.Cells[intial.CellTemplate.RowIndex - 1, intial.CellTemplate.ColIndex - 1].Value;

                             // A cell counts as missing only when it is unlocked. A number or
                             // currency cell is missing when its value is null or 0. Any other
                             // cell is missing when its value is null or its text is blank.
                             // Example: open cells holding 0 (number), 1500 (currency) and ""
                             // (text) give a count of 2.
                             if (
                                 (
                                     (!locked)
                                     && ((cellControlType1.GetType() == ctrlNumberCellType.GetType()) || (cellControlType1.GetType() == ctrlCurrencyCellType.GetType()))
                                     && !(objection != null && Convert.ToDouble(objection) != 0)
                                 )
                                ||
                                (
                                    !locked
                                    && (cellControlType1.GetType() != ctrlNumberCellType.GetType())
                                    && (cellControlType1.GetType() != ctrlCurrencyCellType.GetType())
                                    && (objection == null || (objection != null && objection.ToString().Trim() == ""))
                                ))
                             {
                                 // The row and column are converted to zero-based, the form
                                 // SetNodeBackGroundPink is given here.
                                 HTKKFile.SetNodeBackGroundPink(sView, intial.CellTemplate.RowIndex - 1, intial.CellTemplate.ColIndex - 1,
                                        uuDaiMa,
                                        0);
                                 // Each flagged cell adds one, so the result is the number of
                                 // missing inputs.
                                 iCountError++;
                             }
                         }
                         catch (Exception ex)
                         {
                             HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                         }
                     }
                     // An empty range gives 0.
                     return iCountError;
                 }
                 return iCountError;
            }
            catch (Exception ex)
            {
                // A failure before or during the selection is logged, and the count reached so far
                // is returned.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return iCountError;
        }

        /// <summary>
        /// Reset 1 khoang
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="table"></param>
        /// <param name="fromRow">Index HTKKCMCCellInfo bat dau</param>
        /// <param name="toRow">Index HTKKCMCCellInfo ket thuc</param>
        public void Reset1KhoangLienTiep(SheetView sView, HTKKCMCTableInfo table, int fromRow, int toRow)
        {
            try
            {
                // The selection rule is the same as in CheckTrong1KhoangGiaTriBatNhap: Header
                // cells whose 1-based row lies between fromRow and toRow, both included.
                IEnumerable<HTKKCMCCellInfo> initials = from cell in table.Header.StaticCells
                                                        where cell.CellTemplate.RowIndex >= fromRow && cell.CellTemplate.RowIndex <= toRow
                                                        select cell;

                NumberCellType ctrlNumberCellType = new NumberCellType();
                CurrencyCellType ctrlCurrencyCellType = new CurrencyCellType();

                // When no rows match, nothing is changed.
                if (initials != null && initials.Count() > 0)
                {
                    foreach (HTKKCMCCellInfo intial in initials)
                    {
                        // RemoveValidate is called with zero-based positions and false for each
                        // cell in the range.
                        HTKKFile.RemoveValidate(sView, intial.CellTemplate.RowIndex - 1, intial.CellTemplate.ColIndex - 1, false);
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Lock Unlock trong 1 khoang Cua PL 03-3c va PL 03-3d
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="table"></param>
        /// <param name="fromRow">Index HTKKCMCCellInfo bat dau</param>
        /// <param name="toRow">Index HTKKCMCCellInfo ket thuc</param>
        /// <param name="loaiCell">Loai khong lock</param>
        /// <param name="isLock">true se khoa lai, false se mo ra</param>
        /// <param name="isDelete">nhap vào mac dinh set value =0</param>
        public void LockUnlockTrong1Khoang(SheetView sView, HTKKCMCTableInfo table,
                HTKKCMCCellInfo fromRow, HTKKCMCCellInfo toRow,
                HTKKCMCCellInfo loaiCell, bool isLock, bool isDelete)
        {
            try
            {
                // ToList fixes the selection before any cell is locked or opened, so changes made
                // in the loop cannot affect which cells are chosen.
                List<HTKKCMCCellInfo> initials = null;
                // With no loaiCell, every Header cell on the rows from fromRow's row to toRow's
                // row is taken, both included. If fromRow's row is after toRow's row, the list is
                // empty and nothing changes.
                if (loaiCell == null)
                {
                    initials = table.Header.StaticCells.Where(cell =>
                                                                        cell.CellTemplate.RowIndex >= fromRow.CellTemplate.RowIndex
                                                                        && cell.CellTemplate.RowIndex <= toRow.CellTemplate.RowIndex
                                                                        ).ToList();
                }
                else
                {
                    // Every cell on loaiCell's row is excluded, not just loaiCell itself, so
                    // anything else on that row keeps its current state.
                    initials = table.Header.StaticCells.Where(cell =>
                                                                        cell.CellTemplate.RowIndex >= fromRow.CellTemplate.RowIndex
                                                                        && cell.CellTemplate.RowIndex <= toRow.CellTemplate.RowIndex
                                                                        && (cell.CellTemplate.RowIndex != loaiCell.CellTemplate.RowIndex)
                                                                        ).ToList();
                }


                foreach (HTKKCMCCellInfo initial in initials)
                {
                    // isLock chooses locking or opening. isDelete is passed unchanged; the callers
                    // here pair locking with true and opening with false.
                    GeneralFunctions.LockUnLockCol(sView, initial.CellTemplate.RowIndex, initial.CellTemplate.ColIndex, isLock, isDelete);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Lock Ct17 Va Ct19 Lai Phu Luc PL-03_3c
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public void LockCt17Ct19PL03_3c(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // There is no null check on sInfo. A null value throws and is logged by the catch
                // below.
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    HTKKCMCCellInfo ct17 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct17"));
                    HTKKCMCCellInfo ct19 = table.Header.StaticCells.Find(cell => cell.Path.Equals("thueTNDN_uuDai/ct19"));

                    HTKKCMCCellInfo dn_sdld_nu = table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_nu"));
                    HTKKCMCCellInfo dn_sdld_dtoc = table.Header.StaticCells.Find(cell => cell.Path.Equals("dn_sdld_dtoc"));

                    // Convert.ToBoolean gives false for a null value, so an unset check box locks
                    // its matching cell.
                    bool ct17Check = Convert.ToBoolean(sView.Cells[dn_sdld_nu.CellTemplate.RowIndex - 1, dn_sdld_nu.CellTemplate.ColIndex - 1].Value);
                    bool ct19Check = Convert.ToBoolean(sView.Cells[dn_sdld_dtoc.CellTemplate.RowIndex - 1, dn_sdld_dtoc.CellTemplate.ColIndex - 1].Value);

                    // Checked opens ct17 and keeps its value. Unchecked locks ct17 and clears it.
                    // The same rule follows for ct19 with dn_sdld_dtoc.
                    if (ct17Check)
                        GeneralFunctions.LockUnLockCol(sView, ct17.CellTemplate.RowIndex, ct17.CellTemplate.ColIndex, false, false);
                    else
                        GeneralFunctions.LockUnLockCol(sView, ct17.CellTemplate.RowIndex, ct17.CellTemplate.ColIndex, true, true);

                    if (ct19Check)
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

        /// <summary>
        /// Set Khoa/Mo Muc B Uu Dai Cung Tinh cua PL03-3c
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public void LockUnlockMucBUuDaiCungTinh_PL03_3c(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (sInfo == null)
                    return;

                // This is the S_3 cell of this sheet, the one SetPhuLucND92 fills with 1 or 0.
                int[] cell_10 = GeneralFunctions.ArrayCellId("S_3");

                for (int ti = 0; ti < sInfo.Tables.Count; ti++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[ti];
                    int index = table.Location.DataLocationTemplateRowStart - 1;

                    HTKKCMCCellInfo uuDaiten = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                    HTKKCMCCellInfo uuDaima = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                    HTKKCMCCellInfo pathCucThue23 = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                    HTKKCMCCellInfo ct09b_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                    HTKKCMCCellInfo ct09a_ten = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));

                    //thueTNDN_phaiNop/ct21 -> ct25
                    HTKKCMCCellInfo thueTNDN_phaiNop_ct21 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct21");
                    // Here ct21 to ct25 are Header cells. FirstOrDefault returns null for a
                    // missing path, just as Find does.
                    HTKKCMCCellInfo thueTNDN_phaiNop_ct22 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct22");
                    HTKKCMCCellInfo thueTNDN_phaiNop_ct23 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct23");
                    HTKKCMCCellInfo thueTNDN_phaiNop_ct24 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct24");
                    HTKKCMCCellInfo thueTNDN_phaiNop_ct25 = table.Header.StaticCells.FirstOrDefault(x => x.Path == "thueTNDN_phaiNop/ct25");

                    // Trimmed text compared exactly with UU_DAI_KHAC_TINH, as in the PL03-3d
                    // method.
                    string uuDaiMa = sView.Cells[uuDaima.CellTemplate.RowIndex - 1, uuDaima.CellTemplate.ColIndex - 1].Text.Trim();

                    // For any other code, ct21 to ct23 and the pathCucThue23 to ct09a_ten rows are
                    // locked and cleared.
                    if (uuDaiMa != UU_DAI_KHAC_TINH)
                    {
                        GeneralFunctions.LockUnLockCol(sView, thueTNDN_phaiNop_ct21.CellTemplate.RowIndex, thueTNDN_phaiNop_ct21.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, thueTNDN_phaiNop_ct22.CellTemplate.RowIndex, thueTNDN_phaiNop_ct22.CellTemplate.ColIndex, true, true);
                        GeneralFunctions.LockUnLockCol(sView, thueTNDN_phaiNop_ct23.CellTemplate.RowIndex, thueTNDN_phaiNop_ct23.CellTemplate.ColIndex, true, true);
                        LockUnlockTrong1Khoang(sView, table, pathCucThue23, ct09a_ten, null, true, true);
                    }
                    else
                    {
                        // A null value reads as 0. Only 1 opens ct21; otherwise ct21 is locked and
                        // keeps its value.
                        int chiSoCell_10 = Convert.ToInt32(sView.Cells[cell_10[1], cell_10[0]].Value);
                        if (chiSoCell_10 == 1)
                            GeneralFunctions.LockUnLockCol(sView, thueTNDN_phaiNop_ct21.CellTemplate.RowIndex, thueTNDN_phaiNop_ct21.CellTemplate.ColIndex, false, false);
                        else
                            GeneralFunctions.LockUnLockCol(sView, thueTNDN_phaiNop_ct21.CellTemplate.RowIndex, thueTNDN_phaiNop_ct21.CellTemplate.ColIndex, true, false);

                        // ct22, ct23 and the pathCucThue23 to ct09a_ten rows are opened in this
                        // case, whatever the S_3 value is.
                        GeneralFunctions.LockUnLockCol(sView, thueTNDN_phaiNop_ct22.CellTemplate.RowIndex, thueTNDN_phaiNop_ct22.CellTemplate.ColIndex, false, false);
                        GeneralFunctions.LockUnLockCol(sView, thueTNDN_phaiNop_ct23.CellTemplate.RowIndex, thueTNDN_phaiNop_ct23.CellTemplate.ColIndex, false, false);
                        LockUnlockTrong1Khoang(sView, table, pathCucThue23, ct09a_ten, null, false, false);
                    }
                    // ct09b_ten is locked and cleared in both branches.
                    GeneralFunctions.LockUnLockCol(sView, ct09b_ten.CellTemplate.RowIndex, ct09b_ten.CellTemplate.ColIndex, true, true);
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged, and the remaining tables are left in their
                // current state.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Lock Unlock C3b
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        public void LockUnLockC3bTK(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // These are zero-based column and row pairs on this sheet.
                int[] oldCell3_4 = GeneralFunctions.ArrayCellId("O_51");
                int[] cell_15 = GeneralFunctions.ArrayCellId("O_53");
                int[] cell_16 = GeneralFunctions.ArrayCellId("O_54");

                //To Khai Chính
                int[] pathC3a = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC3a");
                // ConvertPathToCellId is used the same way as ArrayCellId, with column first and
                // row second.
                int[] pathC3b = ConvertPathToCellId(sInfo, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC3b");

                double oldCell = Convert.ToDouble(sView.Cells[oldCell3_4[1], oldCell3_4[0]].Value);
                double cell_15Value = Convert.ToDouble(sView.Cells[cell_15[1], cell_15[0]].Value);
                double cell_16Value = Convert.ToDouble(sView.Cells[cell_16[1], cell_16[0]].Value);
                double cellpathC3aValue = Convert.ToDouble(sView.Cells[pathC3a[1], pathC3a[0]].Value);

                // C3b opens only when O_51 is negative and O_53 minus O_54 minus C3a is above
                // zero. Example: O_51 = -5, O_53 = 100, O_54 = 30, C3a = 50 gives 20, so C3b
                // opens. With C3a = 70 the result is 0, so C3b is locked and cleared.
                if (oldCell < 0 && (cell_15Value - cell_16Value - cellpathC3aValue) > 0)
                {
                    // One is added to each index because LockUnLockCol takes 1-based positions.
                    GeneralFunctions.LockUnLockCol(sView, pathC3b[1] + 1, pathC3b[0] + 1, false, false);
                }
                else
                    GeneralFunctions.LockUnLockCol(sView, pathC3b[1] + 1, pathC3b[0] + 1, true, true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// PL03_ND92
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void SetPhuLucND92(FpSpread winFpSpread)
        {
            try
            {

                //Vi tri tich.
                int[] a_13 = GeneralFunctions.ArrayCellId("AW_3");
                // Sheets PL03-3a, PL03-3b and PL03-3d use the same AW_3 position; PL03-3c uses
                // S_3.
                int[] b_13 = GeneralFunctions.ArrayCellId("AW_3");
                int[] c_10 = GeneralFunctions.ArrayCellId("S_3");
                int[] d_13 = GeneralFunctions.ArrayCellId("AW_3");

                // The flag is 1 when sheet info exists at the ND92 index and 0 otherwise.
                int indexND = _ToKhaiInfo.SheetInfos[idxPL03_ND92] != null ? 1 : 0;

                // Only visible sheets are written, so a hidden sheet keeps its earlier value. The
                // lock rules of PL03-3c and PL03-3d then read the value written here.
                if (winFpSpread.Sheets[idxPL03_3a].Visible)
                    winFpSpread.Sheets[idxPL03_3a].Cells[a_13[1], a_13[0]].Value = indexND;
                if (winFpSpread.Sheets[idxPL03_3b].Visible)
                    winFpSpread.Sheets[idxPL03_3b].Cells[b_13[1], b_13[0]].Value = indexND;
                if (winFpSpread.Sheets[idxPL03_3c].Visible)
                    winFpSpread.Sheets[idxPL03_3c].Cells[c_10[1], c_10[0]].Value = indexND;
                if (winFpSpread.Sheets[idxPL03_3d].Visible)
                    winFpSpread.Sheets[idxPL03_3d].Cells[d_13[1], d_13[0]].Value = indexND;
            }
            catch (Exception ex)
            {
                // Any failure, such as an index outside SheetInfos, is logged. Sheets not yet
                // written keep their old values.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
