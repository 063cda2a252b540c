/*
 * Checks which filing-type boxes are ticked on the main declaration sheet against which appendix
 * sheets are present, and marks the offending boxes pink with a message from _xmlMessage.
 * ToKhaiInfo.SheetInfos is indexed by sheet number, and a null slot means that sheet is absent;
 * several methods branch on slots 1 to 5. Cell fields are [column,row] pairs used directly as
 * zero-based indexes, while letter columns and template row starts are reduced by one first. Other
 * methods lock or reset rate rows and right-hand tables, open Excel list templates from buttons,
 * and after an import run recalculation steps in a fixed order, copying formula-column values into
 * the Cell28b–Cell31d cells.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class BusinessForm01Tt40
    {
        #region Check Business
        /// <summary>
        /// CheckChonPhuLucVaHinhThucKhongThoaMan
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="ToKhaiInfo"></param>
        public bool CheckChonPhuLucVaHinhThucKhongThoaMan(FarPoint.Win.Spread.SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Stays empty unless a rule fails; each failing rule loads its own message code and
            // returns at once, so only the first broken rule is reported.
            string message = string.Empty;
            // Each flag is read as Cells[pair[1], pair[0]], that is row then column.
            // Convert.ToBoolean turns a null cell value into false, so a box never touched counts
            // as unticked.
            bool HKD_CNKDNopThueKhoan = Convert.ToBoolean(sView.Cells[this.HKD_CNKDNopThueKhoan[1], this.HKD_CNKDNopThueKhoan[0]].Value);
            bool CNKDNopPs = Convert.ToBoolean(sView.Cells[this.CNKDNopPs[1], this.CNKDNopPs[0]].Value);
            bool TCCNKhaiNopThay = Convert.ToBoolean(sView.Cells[this.TCCNKhaiNopThay[1], this.TCCNKhaiNopThay[0]].Value);
            bool HKD_CNKDNopKeKhai = Convert.ToBoolean(sView.Cells[householdFilingCell[1], householdFilingCell[0]].Value);
            bool HKD_CNKD_NNXDDoanhThu = Convert.ToBoolean(sView.Cells[householdRevenueCell[1], householdRevenueCell[0]].Value);
            bool HKDChuyenDoiPpTinhThue = Convert.ToBoolean(sView.Cells[this.HKDChuyenDoiPpTinhThue[1], this.HKDChuyenDoiPpTinhThue[0]].Value);

            // Old pink marks on the filing-type cells are removed first, so only the current
            // check's result stays visible.
            HTKKFile.RemoveValidate(sView, this.HKD_CNKDNopThueKhoan[1], this.HKD_CNKDNopThueKhoan[0]);
            HTKKFile.RemoveValidate(sView, this.CNKDNopPs[1], this.CNKDNopPs[0]);
            HTKKFile.RemoveValidate(sView, this.TCCNKhaiNopThay[1], this.TCCNKhaiNopThay[0]);
            HTKKFile.RemoveValidate(sView, householdFilingCell[1], householdFilingCell[0]);
            HTKKFile.RemoveValidate(sView, householdRevenueCell[1], householdRevenueCell[0]);
            HTKKFile.RemoveValidate(sView, this.HKDChuyenDoiPpTinhThue[1], this.HKDChuyenDoiPpTinhThue[0]);
            // Appendix slots 1 and 2 together are rejected before any box is looked at, so this
            // message wins whatever is ticked. With all=true, every ticked box is marked, or every
            // unlocked box if none is ticked.
            if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
            {
                message = _xmlMessage.GetMessage("0532");
                ThongBaoVeChonHinhThuc(sView, message, false, false, false, false, false, false, true);
                return false;
            }
            // Nothing ticked: ThongBaoVeChonHinhThuc then finds no ticked box and falls back to
            // marking every unlocked filing-type cell.
            if (!(HKD_CNKDNopThueKhoan || CNKDNopPs || TCCNKhaiNopThay || HKD_CNKDNopKeKhai || HKD_CNKD_NNXDDoanhThu || HKDChuyenDoiPpTinhThue))
            {
                // Neu chon khong thoa man 1 trong cac hinh thuc
                message = _xmlMessage.GetMessage("0565");
                ThongBaoVeChonHinhThuc(sView, message, false, false, false, false, false, false, true);
                return false;
            }
            // The revenue-determination box alone is not a valid choice; it must come with at
            // least one other type, and only its own cell is marked.
            if (HKD_CNKD_NNXDDoanhThu && !(HKD_CNKDNopThueKhoan || CNKDNopPs || TCCNKhaiNopThay || HKD_CNKDNopKeKhai || HKDChuyenDoiPpTinhThue))
            {
                message = _xmlMessage.GetMessage("0560");
                ThongBaoVeChonHinhThuc(sView, message, false, false, false, false, true, false, false);
                return false;
            }
            // Same rule for the calculation-method change box: ticked on its own it fails and only
            // that cell is marked.
            if ((HKDChuyenDoiPpTinhThue) && !(HKD_CNKDNopThueKhoan || CNKDNopPs || TCCNKhaiNopThay || HKD_CNKDNopKeKhai || HKD_CNKD_NNXDDoanhThu))
            {
                message = _xmlMessage.GetMessage("0561");
                ThongBaoVeChonHinhThuc(sView, message, false, false, false, false, false, true, false);
                return false;
            }

            // With the pay-on-behalf box ticked, appendix 1 must be present and appendices 4 and 5
            // must both be absent. Checks run in that order and only the pay-on-behalf cell is
            // marked.
            if (TCCNKhaiNopThay == true)
            {
                if (ToKhaiInfo.SheetInfos[1] == null)
                {
                    message = _xmlMessage.GetMessage("0562");
                    ThongBaoVeChonHinhThuc(sView, message, false, false, true, false, false, false, false);
                    return false;
                }
                if (ToKhaiInfo.SheetInfos[4] != null)
                {
                    message = _xmlMessage.GetMessage("0636");
                    ThongBaoVeChonHinhThuc(sView, message, false, false, true, false, false, false, false);
                    return false;
                }
                if (ToKhaiInfo.SheetInfos[5] != null)
                {
                    message = _xmlMessage.GetMessage("0648");
                    ThongBaoVeChonHinhThuc(sView, message, false, false, true, false, false, false, false);
                    return false;
                }
            }
            else
            {
                // Here the pay-on-behalf box is known to be unticked. The filing box ticked on its
                // own requires appendix 2. For example, appendix 1 open with appendix 2 absent
                // fails with 0563, while appendix 2 alone passes.
                if (!HKD_CNKDNopThueKhoan && !CNKDNopPs && HKD_CNKDNopKeKhai && !HKD_CNKD_NNXDDoanhThu && !HKDChuyenDoiPpTinhThue)
                {
                    // Chi chon ke khai thi phai co phu luc tuong ung
                    if (ToKhaiInfo.SheetInfos[2] == null)
                    {
                        message = _xmlMessage.GetMessage("0563");
                        ThongBaoVeChonHinhThuc(sView, message, false, false, false, true, false, false, false);
                        return false;
                    }
                }
                else
                {
                    // Only the exact pair filing box plus revenue box may keep appendix 1 or 2.
                    // Any other mix must have neither. Example: lump-sum plus filing with appendix
                    // 2 open fails with 0564, while filing plus revenue with appendix 2 open
                    // passes.
                    if (!(!HKD_CNKDNopThueKhoan && !CNKDNopPs && HKD_CNKDNopKeKhai && HKD_CNKD_NNXDDoanhThu && !HKDChuyenDoiPpTinhThue))
                    {
                        if (ToKhaiInfo.SheetInfos[1] != null || ToKhaiInfo.SheetInfos[2] != null)
                        {
                            message = _xmlMessage.GetMessage("0564");
                            ThongBaoVeChonHinhThuc(sView, message, false, false, false, false, false, false, true);
                            return false;
                        }
                    }
                }
            }

            // Reached only when no rule failed; the cells were cleared at the start, so no pink
            // marks from this check remain.
            return true;
        }

        /// <summary>
        /// ThongBaoVeChonHinhThuc
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="message"></param>
        /// <param name="HKD_CNKDNopThueKhoanShow"></param>
        /// <param name="CNKDNopPsShow"></param>
        /// <param name="TCCNKhaiNopThayShow"></param>
        /// <param name="HKD_CNKDNopKeKhaiShow"></param>
        /// <param name="HKD_CNKD_NNXDDoanhThuShow"></param>
        /// <param name="HKDChuyenDoiPpTinhThueShow"></param>
        /// <param name="all"></param>
        public void ThongBaoVeChonHinhThuc(FarPoint.Win.Spread.SheetView sView, string message
            , bool HKD_CNKDNopThueKhoanShow, bool CNKDNopPsShow, bool TCCNKhaiNopThayShow, bool HKD_CNKDNopKeKhaiShow, bool HKD_CNKD_NNXDDoanhThuShow, bool HKDChuyenDoiPpTinhThueShow, bool all)
        {
            // True when at least one filing-type box is ticked. This decides what all=true means
            // below: mark the ticked boxes, or, when none is ticked, mark the boxes the user can
            // still edit.
            bool ok = false;
            if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value)
                    || Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value)
                    || Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value)
                    || Convert.ToBoolean(sView.Cells[householdFilingCell[1], householdFilingCell[0]].Value)
                    || Convert.ToBoolean(sView.Cells[householdRevenueCell[1], householdRevenueCell[0]].Value)
                    || Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value))
                ok = true;


            if (ok)
            {
                // A cell is marked when the caller names it explicitly, or when all is set and
                // that box is ticked. The && binds tighter than ||, so an explicit flag marks the
                // cell even when it is unticked.
                if (HKD_CNKDNopThueKhoanShow
                    || all && Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], message);


                if (CNKDNopPsShow || all && Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, CNKDNopPs[1], CNKDNopPs[0], message);


                if (TCCNKhaiNopThayShow || all && Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], message);


                if (HKD_CNKDNopKeKhaiShow || all && Convert.ToBoolean(sView.Cells[householdFilingCell[1], householdFilingCell[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, householdFilingCell[1], householdFilingCell[0], message);


                if (HKD_CNKD_NNXDDoanhThuShow
                    || all && Convert.ToBoolean(sView.Cells[householdRevenueCell[1], householdRevenueCell[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, householdRevenueCell[1], householdRevenueCell[0], message);

                if (HKDChuyenDoiPpTinhThueShow
                    || all && Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value))
                    HTKKFile.SetNodeBackGroundPink(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], message);
            }
            else
            {
                // No box is ticked here, so all=true marks every cell that is not locked. Locked
                // cells, presumably unavailable for this period, are left plain unless named
                // explicitly.
                if (HKD_CNKDNopThueKhoanShow
                    || all && !sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Locked)
                    HTKKFile.SetNodeBackGroundPink(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], message);

                if (CNKDNopPsShow || all && !sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Locked)
                    HTKKFile.SetNodeBackGroundPink(sView, CNKDNopPs[1], CNKDNopPs[0], message);

                if (TCCNKhaiNopThayShow || all && !sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Locked)
                    HTKKFile.SetNodeBackGroundPink(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], message);

                if (HKD_CNKDNopKeKhaiShow || all && !sView.Cells[householdFilingCell[1], householdFilingCell[0]].Locked)
                    HTKKFile.SetNodeBackGroundPink(sView, householdFilingCell[1], householdFilingCell[0], message);

                if (HKD_CNKD_NNXDDoanhThuShow
                    || all && !sView.Cells[householdRevenueCell[1], householdRevenueCell[0]].Locked)
                    HTKKFile.SetNodeBackGroundPink(sView, householdRevenueCell[1], householdRevenueCell[0], message);

                if (HKDChuyenDoiPpTinhThueShow
                    || all && !sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Locked)
                    HTKKFile.SetNodeBackGroundPink(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], message);
            }
        }

        /// <summary>
        /// LockAndDeleteNN
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="isLock"></param>
        /// <param name="isDelete"></param>
        public void LockAndDeleteNN(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock, bool isDelete)
        {
            // Works on table 0 of sheet 0. With isDelete it trims the table to one row, blanks
            // columns F and colAC there and locks F. It then sets the lock on column F for every
            // counted row.
            int colF = HTKKFile.ColumnLettersToIndex("F");
            HTKKCMCTableInfo ntPL01_2_ngay = ToKhaiInfo.SheetInfos[0].Tables[0];
            int rowStart = ntPL01_2_ngay.Location.DataLocationTemplateRowStart;
            if (isDelete)
            {
                // Only rows beyond the first are removed, starting at the template row, so the
                // template row itself is always kept and reset in place.
                if (ntPL01_2_ngay.RowsValues.Count > 1)
                {
                    GeneralFunctions.RemoveDataRows(sView, SheetColIndex.CharPropertiesOfTran, rowStart - 1
                         , ntPL01_2_ngay.RowsValues.Count - 1, ToKhaiInfo.SheetInfos[0]);
                }
                sView.Cells[rowStart - 1, colF - 1].Value = "";
                sView.Cells[rowStart - 1, colAC - 1].Value = "";
                // When isDelete is true but isLock is false, the unlock loop below reaches this
                // same first row whenever RowsValues has entries, and makes column F editable
                // again.
                sView.Cells[rowStart - 1, colF - 1].Locked = true;
            }
            if (isLock)
            {
                // Rows are addressed as rowStart + i - 1 because the template row start is reduced
                // by one for the zero-based sheet index, as with the letter-based column.
                for (int i = 0; i < ntPL01_2_ngay.RowsValues.Count; i++)
                {
                    sView.Cells[rowStart + i - 1, colF - 1].Locked = true;
                }
            }
            else
            {
                for (int i = 0; i < ntPL01_2_ngay.RowsValues.Count; i++)
                {
                    sView.Cells[rowStart + i - 1, colF - 1].Locked = false;
                }
            }
        }

        /// <summary>
        /// LockAndDeleteABC
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="isLock"></param>
        /// <param name="isDelete"></param>
        public void LockAndDeleteABC(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock, bool isDelete)
        {
            // Letter columns are turned into indexes once. The code subtracts one from them before
            // indexing, as it does with the template row starts.
            int colC = HTKKFile.ColumnLettersToIndex("C");
            int colM = HTKKFile.ColumnLettersToIndex("M");
            int colP = HTKKFile.ColumnLettersToIndex("P");
            int colQ = HTKKFile.ColumnLettersToIndex("Q");
            int colX = HTKKFile.ColumnLettersToIndex("X");

            #region Set phan Hang hoa dich vu chiu thue suat 0%

            // The rate-row cells sit below table 0, so they move down as that table grows. With 3
            // rows, i = 2 and each Cell28a…Cell31c row is shifted by 2. An empty table would give
            // -1.
            int i = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            #region Lock hay nhap cot 28 -> cot 31 phan a
            // Sets the lock on the a and c cells of columns 28 to 31 to the value of isLock.
            sView.Cells[Cell28a[1] + i, Cell28a[0]].Locked = isLock ? true : false;

            sView.Cells[Cell29a[1] + i, Cell29a[0]].Locked = isLock ? true : false;

            sView.Cells[Cell30a[1] + i, Cell30a[0]].Locked = isLock ? true : false;

            sView.Cells[Cell31a[1] + i, Cell31a[0]].Locked = isLock ? true : false;

            sView.Cells[Cell28c[1] + i, Cell28c[0]].Locked = isLock ? true : false;

            sView.Cells[Cell29c[1] + i, Cell29c[0]].Locked = isLock ? true : false;

            sView.Cells[Cell30c[1] + i, Cell30c[0]].Locked = isLock ? true : false;

            sView.Cells[Cell31c[1] + i, Cell31c[0]].Locked = isLock ? true : false;
            #endregion

            // A cell that is now locked is forced to 0, so a value the user can no longer edit
            // does not survive into the totals.
            if (sView.Cells[Cell28a[1] + i, Cell28a[0]].Locked) sView.Cells[Cell28a[1] + i, Cell28a[0]].Value = 0;

            if (sView.Cells[Cell29a[1] + i, Cell29a[0]].Locked) sView.Cells[Cell29a[1] + i, Cell29a[0]].Value = 0;

            if (sView.Cells[Cell30a[1] + i, Cell30a[0]].Locked) sView.Cells[Cell30a[1] + i, Cell30a[0]].Value = 0;

            if (sView.Cells[Cell31a[1] + i, Cell31a[0]].Locked) sView.Cells[Cell31a[1] + i, Cell31a[0]].Value = 0;

            if (sView.Cells[Cell28c[1] + i, Cell28c[0]].Locked) sView.Cells[Cell28c[1] + i, Cell28c[0]].Value = 0;

            if (sView.Cells[Cell29c[1] + i, Cell29c[0]].Locked) sView.Cells[Cell29c[1] + i, Cell29c[0]].Value = 0;

            if (sView.Cells[Cell30c[1] + i, Cell30c[0]].Locked) sView.Cells[Cell30c[1] + i, Cell30c[0]].Value = 0;

            if (sView.Cells[Cell31c[1] + i, Cell31c[0]].Locked) sView.Cells[Cell31c[1] + i, Cell31c[0]].Value = 0;
            #endregion

            #region Xu ly phan xoa, hay lock (Hang hoa dich vu chiu thue suat 0%)
            // Deletion zeroes the same eight cells even when they stay unlocked, in addition to
            // the zeroing of locked cells above.
            if (isDelete)
            {
                sView.Cells[Cell28a[1] + i, Cell28a[0]].Value = 0;

                sView.Cells[Cell29a[1] + i, Cell29a[0]].Value = 0;

                sView.Cells[Cell30a[1] + i, Cell30a[0]].Value = 0;

                sView.Cells[Cell31a[1] + i, Cell31a[0]].Value = 0;

                sView.Cells[Cell28c[1] + i, Cell28c[0]].Value = 0;

                sView.Cells[Cell29c[1] + i, Cell29c[0]].Value = 0;

                sView.Cells[Cell30c[1] + i, Cell30c[0]].Value = 0;

                sView.Cells[Cell31c[1] + i, Cell31c[0]].Value = 0;
            }
            #endregion

            #region Xu ly phan XoaMau de xoa cac sheet ke phai
            // Tables 1 and up of sheet 0 are trimmed to their first row, and that row is reset to
            // each cell template's default value.
            if (isDelete)
            {
                //Sheet ke phai
                for (int k = 1; k < ToKhaiInfo.SheetInfos[0].Tables.Count; k++)
                {
                    HTKKCMCTableInfo ntPL01_2_ngay = ToKhaiInfo.SheetInfos[0].Tables[k];
                    int rowStart = ntPL01_2_ngay.Location.DataLocationTemplateRowStart;
                    if (ntPL01_2_ngay.RowsValues.Count > 1)
                    {
                        GeneralFunctions.RemoveDataRows(sView, SheetColIndex.CharPropertiesOfTran, rowStart - 1
                             , ntPL01_2_ngay.RowsValues.Count - 1, ToKhaiInfo.SheetInfos[0]);
                    }

                    // Writes every template column's default into the surviving first row, so a
                    // deleted table keeps one row in its starting state.
                    foreach (HTKKCMCTableCellInfo cell in ntPL01_2_ngay.RowsInfo.Cells)
                    {
                        sView.Cells[rowStart - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                    }
                }
            }
            #endregion

            #region Xu ly phan Lock hang hoa dich vu chiu thue khac (Lock hoac xoa mau)
            //Sheet ke phai
            for (int k = 1; k < ToKhaiInfo.SheetInfos[0].Tables.Count; k++)
            {
                // This pass runs on every call, not only on delete, and covers every counted row
                // of each right-hand table.
                HTKKCMCTableInfo ntPL01_2_ngay = ToKhaiInfo.SheetInfos[0].Tables[k];
                int rowStart = ntPL01_2_ngay.Location.DataLocationTemplateRowStart;
                for (int j = 0; j < ntPL01_2_ngay.RowsValues.Count; j++)
                {
                    foreach (HTKKCMCTableCellInfo cell in ntPL01_2_ngay.RowsInfo.Cells)
                    {
                        // Locking covers every template column. Unlocking opens only columns C, M,
                        // P and Q, so the other columns keep whatever lock state they had.
                        if (isLock)
                            sView.Cells[rowStart + j - 1, cell.CellTemplate.ColIndex - 1].Locked = true;
                        else
                        {
                            sView.Cells[rowStart + j - 1, colC - 1].Locked = false;
                            sView.Cells[rowStart + j - 1, colM - 1].Locked = false;
                            sView.Cells[rowStart + j - 1, colP - 1].Locked = false;
                            sView.Cells[rowStart + j - 1, colQ - 1].Locked = false;
                        }

                        // On delete, each row in RowsValues is also reset to the template
                        // defaults.
                        if (isDelete)
                            sView.Cells[rowStart + j - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// CheckPhuLuc
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void CheckPhuLuc(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Writes "1" when appendix slot 1 exists and "0" when it does not; the flag cell
            // always matches the current sheet set.
            winFpSpread.Sheets[0].Cells[cellCoPhuLuc[1], cellCoPhuLuc[0]].Text = ((ToKhaiInfo.SheetInfos[1] == null) ? "0" : "1");
        }

        /// <summary>
        /// ButtonClick_1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void ButtonClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Only the active cell of the active sheet decides whether this button was hit;
                // the other values read here play no part.
                int idxCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int idxSheet = winFpSpread.ActiveSheetIndex;

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Zero-based position row 7, column 1 opens list template 01. Any other cell does
                // nothing.
                if (idxRow == 7 && idxCol == 1)
                {
                    ShowBangKe("BangKe_01_CNKD_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                // ShowBangKe handles its own failures, so this only sees errors from reading the
                // spread state. Those are logged and then thrown again to the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// ButtonClick_2
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void ButtonClick_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int idxCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int idxSheet = winFpSpread.ActiveSheetIndex;

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Zero-based row 1, column 2 of the active sheet opens list template 01-2.
                if (idxRow == 1 && idxCol == 2)
                {
                    ShowBangKe("BangKe_01_2_CNKD_TT40.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// ButtonClick_3
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The caller supplies the clicked position here. Row 0, column 2 opens the ND15
                // list template.
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_ND15_CNKD_TT40.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// ButtonClick_4
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_4(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Row 0, column 3 opens the 23/24 VAT-reduction list. ButtonClick_5 uses the same
                // position for a different file, so the caller decides which of the two runs.
                if (idxRow == 0 && idxCol == 3)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_23_24_CNKD_TT40.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// ButtonClick_5
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_5(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Same position as ButtonClick_4 but opens the NQ142 VAT-reduction list.
                if (idxRow == 0 && idxCol == 3)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_NQ142_CNKD_TT40.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// ShowBangKe
        /// </summary>
        /// <param name="sFileName"></param>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath ends in a directory separator, so plain concatenation gives a
                // valid file path in the user's temp folder.
                string sUserFile = Path.GetTempPath() + sFileName;
                // Copies the shipped template from the excel folder under
                // HTKKConfig.INTERFACE_TEMPLATES, overwriting any earlier copy, so the user always
                // opens a fresh template and never edits the original.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName,
                        sUserFile, true);
                // Process.Start with a file path opens it in the application registered for .xls
                // files.
                Process.Start(sUserFile);
            }
            catch (Exception ex)
            {
                // Any failure, from the copy or from starting the program, is logged and shown as
                // message 0433. Nothing is rethrown, so callers never see these errors.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage dlg = new frmMessage("0433", "3", "", "Thông báo");
                dlg.ShowDialog();
                return;
            }
        }
        #endregion

        /// <summary>
        /// TinhBenToKhaiCot28Den31_b_d
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void TinhBenToKhaiCot28Den31_b_d(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int colW = HTKKFile.ColumnLettersToIndex("W");

                SheetView sView = winFpSpread.Sheets[0];
                SheetView sViewPL = winFpSpread.Sheets[1];
                // The b and d cells sit below table 0 of sheet 0, shifted by its row count minus
                // one, the same offset LockAndDeleteABC uses.
                int rowIndex = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                // The blocks run in order 3, 4, 5, and each present slot overwrites the last.
                // Priority is therefore 5 over 4 over 3. Example: with slots 3 and 5 present, the
                // b cells end up with the PL01_5 formula-column values.
                if (ToKhaiInfo.SheetInfos[3] != null)
                {
                    sView.Cells[Cell28b[1] + rowIndex, Cell28b[0]].Value = sView.Cells[Cell28b[1] + rowIndex, colCongThucCot28_31_b - 1].Value;
                    sView.Cells[Cell29b[1] + rowIndex, Cell29b[0]].Value = sView.Cells[Cell29b[1] + rowIndex, colCongThucCot28_31_b - 1].Value;
                    sView.Cells[Cell30b[1] + rowIndex, Cell30b[0]].Value = sView.Cells[Cell30b[1] + rowIndex, colCongThucCot28_31_b - 1].Value;
                    sView.Cells[Cell31b[1] + rowIndex, Cell31b[0]].Value = sView.Cells[Cell31b[1] + rowIndex, colCongThucCot28_31_b - 1].Value;
                }

                if (ToKhaiInfo.SheetInfos[4] != null)
                {
                    sView.Cells[Cell28b[1] + rowIndex, Cell28b[0]].Value = sView.Cells[Cell28b[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    sView.Cells[Cell29b[1] + rowIndex, Cell29b[0]].Value = sView.Cells[Cell29b[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    sView.Cells[Cell30b[1] + rowIndex, Cell30b[0]].Value = sView.Cells[Cell30b[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    sView.Cells[Cell31b[1] + rowIndex, Cell31b[0]].Value = sView.Cells[Cell31b[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                }

                if (ToKhaiInfo.SheetInfos[5] != null)
                {
                    sView.Cells[Cell28b[1] + rowIndex, Cell28b[0]].Value = sView.Cells[Cell28b[1] + rowIndex, colCongThucCot28_31_b_PL01_5 - 1].Value;
                    sView.Cells[Cell29b[1] + rowIndex, Cell29b[0]].Value = sView.Cells[Cell29b[1] + rowIndex, colCongThucCot28_31_b_PL01_5 - 1].Value;
                    sView.Cells[Cell30b[1] + rowIndex, Cell30b[0]].Value = sView.Cells[Cell30b[1] + rowIndex, colCongThucCot28_31_b_PL01_5 - 1].Value;
                    sView.Cells[Cell31b[1] + rowIndex, Cell31b[0]].Value = sView.Cells[Cell31b[1] + rowIndex, colCongThucCot28_31_b_PL01_5 - 1].Value;
                }

                // With none of slots 3, 4 or 5 present, the b cells still take the PL01_4 formula
                // column.
                if (ToKhaiInfo.SheetInfos[3] == null && ToKhaiInfo.SheetInfos[4] == null && ToKhaiInfo.SheetInfos[5] == null)
                {
                    sView.Cells[Cell28b[1] + rowIndex, Cell28b[0]].Value = sView.Cells[Cell28b[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    sView.Cells[Cell29b[1] + rowIndex, Cell29b[0]].Value = sView.Cells[Cell29b[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    sView.Cells[Cell30b[1] + rowIndex, Cell30b[0]].Value = sView.Cells[Cell30b[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                    sView.Cells[Cell31b[1] + rowIndex, Cell31b[0]].Value = sView.Cells[Cell31b[1] + rowIndex, colCongThucCot28_31_b_PL01_4 - 1].Value;
                }

                // Each d cell copies the value from the colCongThucCot28_31_d column on the row of
                // its matching c cell, not its own row.
                sView.Cells[Cell28d[1] + rowIndex, Cell28d[0]].Value = sView.Cells[Cell28c[1] + rowIndex, colCongThucCot28_31_d - 1].Value;
                sView.Cells[Cell29d[1] + rowIndex, Cell29d[0]].Value = sView.Cells[Cell29c[1] + rowIndex, colCongThucCot28_31_d - 1].Value;
                sView.Cells[Cell30d[1] + rowIndex, Cell30d[0]].Value = sView.Cells[Cell30c[1] + rowIndex, colCongThucCot28_31_d - 1].Value;
                sView.Cells[Cell31d[1] + rowIndex, Cell31d[0]].Value = sView.Cells[Cell31c[1] + rowIndex, colCongThucCot28_31_d - 1].Value;

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed copy leaves the b and d cells
                // partly updated without telling the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// FinishImportExcel
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportExcel(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Post-import steps run in this order. Sheet 4's column J is filled before the b/d
                // copy reads the formula columns. The spread must hold sheets 4 and 5 because they
                // are indexed directly.
                ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);

                TinhLaiThueSuatPL01_4(winFpSpread.Sheets[4], ToKhaiInfo);

                TinhLaiThueSuatPL01_5(winFpSpread.Sheets[5], ToKhaiInfo);

                ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);

                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);

                SheetView sViewPL = winFpSpread.Sheets[3];
                HTKKCMCSheetInfo sInfoPL = ToKhaiInfo.SheetInfos[3];
                if (sInfoPL != null)
                {
                    // When appendix slot 3 exists, the b/d copy runs a second time with the same
                    // inputs.
                    TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining steps and is only logged, so the import is not
                // reported as failed here.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// TinhLaiThueSuatPL01_4
        /// </summary>
        /// <param name="sViewPL"></param>
        /// <param name="ToKhaiInfo"></param>
        public void TinhLaiThueSuatPL01_4(FarPoint.Win.Spread.SheetView sViewPL, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Does nothing unless appendix slot 4 exists.
                HTKKCMCSheetInfo sInfoPL = ToKhaiInfo.SheetInfos[4];
                if (sInfoPL == null)
                    return;

                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colJ = HTKKFile.ColumnLettersToIndex("J");

                HTKKCMCTableInfo tableInfo = sInfoPL.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;

                // Runs over every counted row of the appendix's first table, from the template row
                // start, reduced by one.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    string value = sViewPL.Cells[rowStart + i - 1, colJ - 1].Text.Trim();
                    // Column J counts as empty when its trimmed text is blank or exactly "0". Text
                    // such as "0.0" is kept as it is.
                    if (string.IsNullOrEmpty(value) || value == "0")
                    {
                        string valueF = sViewPL.Cells[rowStart + i - 1, colF - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(valueF))
                        {
                            // Copies F's text into J only when F has something. Example: J "" and
                            // F "5" gives J "5"; J "0" and F "" leaves "0"; J "10" is never
                            // touched.
                            sViewPL.Cells[rowStart + i - 1, colJ - 1].Text = valueF;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Table indexes of sheet 0 passed to GeneralFunctions.RemoveDataRows.
        /// </summary>
        private static class SheetColIndex
        {
            /// <summary>
            /// Both RemoveDataRows calls in this file pass this value.
            /// </summary>
            public const int CharPropertiesOfTran = 0;
        }
    }
}
