/*
 * Runs one spreadsheet declaration form: it binds the sheet when it loads, reacts to cell edits
 * and button clicks, validates the sheet and exports it. Three checkbox cells (cellDanhThue2Lan,
 * cellChuyenNhuongVonGop, cellChuyenNhuongChungKhoan) control most behaviour. They decide whether
 * the Ct42 and Ct46 cells are locked, whether header taxpayer details are copied into the form,
 * whether table 0 is locked and reset, and which validation message appears. AutoBindData_0 stores
 * header and declaration info in fields that ThayDoiHinhThucKhaiThay, ClearData_1 and Refresh_1
 * read later, so it has to run first. Cells below table 0 are found from their stored position
 * plus the table's extra row count. Exceptions are logged; most methods then swallow them, while
 * isValidDuLieuTK, ButtonClick_0 and ExportXML_0 rethrow.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;
using System.Drawing;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public class CapitalTransferForm
    {
        /// <summary>
        /// Each cell array is indexed as sView.Cells[x[1], x[0]], so index 1 holds the row and
        /// index 0 the column. The three checkbox cells here and on the next two lines are read as
        /// booleans throughout.
        /// </summary>
        private int[] cellDanhThue2Lan = GeneralFunctions.ArrayCellId("C_22");
        private int[] cellChuyenNhuongVonGop = GeneralFunctions.ArrayCellId("C_24");
        private int[] cellChuyenNhuongChungKhoan = GeneralFunctions.ArrayCellId("C_26");
        /// <summary>
        /// The taxpayer detail cells Ct12 to Ct19 are used without any row offset, so their
        /// position does not depend on how many rows table 0 holds.
        /// </summary>
        private int[] cellCt12 = GeneralFunctions.ArrayCellId("L_66");
        private int[] cellCt13 = GeneralFunctions.ArrayCellId("H_68");
        private int[] cellCt14 = GeneralFunctions.ArrayCellId("H_76");
        private int[] cellCt15 = GeneralFunctions.ArrayCellId("H_72");
        private int[] cellCt15_1 = GeneralFunctions.ArrayCellId("H_74");
        private int[] cellCt16 = GeneralFunctions.ArrayCellId("H_70");
        private int[] cellCt17 = GeneralFunctions.ArrayCellId("F_78");
        private int[] cellCt18 = GeneralFunctions.ArrayCellId("L_78");
        private int[] cellCt19 = GeneralFunctions.ArrayCellId("S_78");
        /// <summary>
        /// Cells from here down sit below table 0. Their stored rows are correct only while the
        /// table has one row, so callers add count (rows minus one) to reach the current position.
        /// </summary>
        private int[] cellCt42 = GeneralFunctions.ArrayCellId("U_135");
        private int[] cellCt44 = GeneralFunctions.ArrayCellId("U_138");
        private int[] cellCt45 = GeneralFunctions.ArrayCellId("U_139");
        /// <summary>
        /// Formular cells hold the values that CellChange_0 copies into Ct45 and Ct41 after related
        /// edits.
        /// </summary>
        private int[] cellCt45Formular = GeneralFunctions.ArrayCellId("AI_139");
        private int[] cellCt37 = GeneralFunctions.ArrayCellId("U_130");
        private int[] cellCt39 = GeneralFunctions.ArrayCellId("U_132");
        private int[] cellCt41 = GeneralFunctions.ArrayCellId("U_134");
        private int[] cellCt41Formular = GeneralFunctions.ArrayCellId("AI_134");
        private int[] cellCt46 = GeneralFunctions.ArrayCellId("U_140");
        /// <summary>
        /// Flag cell set to 1 when ToKhaiInfo.SheetInfos[1] exists and 0 otherwise; AutoBindData_0,
        /// ClearData_1 and Refresh_1 each rewrite it.
        /// </summary>
        private int[] cellTemPhuLuc = GeneralFunctions.ArrayCellId("AI_24");
        /// <summary>
        /// Both fields stay null until AutoBindData_0 stores them. Later calls read these fields
        /// instead of their own arguments.
        /// </summary>
        private HTKKHeaderInfo _HeaderInfo = null;
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // These are cached because ThayDoiHinhThucKhaiThay, ClearData_1 and Refresh_1 read
                // the fields rather than parameters.
                _HeaderInfo = HeaderInfo;
                _ToKhaiInfo = ToKhaiInfo;
                // These address the same cells as cellChuyenNhuongVonGop and
                // cellChuyenNhuongChungKhoan.
                var cellCt31ND = GeneralFunctions.ArrayCellId("C_24");
                var cellCt32ND = GeneralFunctions.ArrayCellId("C_26");

                LockUnlockDanhThue2Lan(sView, ToKhaiInfo);

                // Details are rewritten only when the period kind is not "D" and the Ct13 cell is
                // blank, so values already on the sheet survive a rebind. Otherwise isDefault is
                // false and the call changes nothing.
                ThayDoiHinhThucKhaiThay(sView, PeriodInfo, PeriodInfo.KieuKy != "D" && string.IsNullOrEmpty(sView.Cells[cellCt13[1], cellCt13[0]].Text.Trim()));

                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, sView.FpSpread, -1, -1);
                sView.Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = (ToKhaiInfo.SheetInfos[1] != null ? 1 : 0);

                var bCt30 = ConvertHelpers.ConvertToBool(sView.Cells[cellCt31ND[1], cellCt31ND[0]].Value);
                var bCt31 = ConvertHelpers.ConvertToBool(sView.Cells[cellCt32ND[1], cellCt32ND[0]].Value);
                // If either transfer box is ticked, table 0 is locked and cut down to one default
                // row; if neither is ticked, the table is unlocked and keeps its values.
                if (bCt30 || bCt31)
                {
                    LockTable(sView, ToKhaiInfo, true);
                }
                else
                {
                    LockTable(sView, ToKhaiInfo, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow is compared with the stored row plus one, so it is treated as 1-based here.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                // count is the number of table 0 rows beyond the first. For example, with 3 rows
                // count is 2, and every cell below the table sits two rows lower than its stored
                // row.
                var count = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                // Only an edit on the cellDanhThue2Lan row reruns the Ct42/Ct46 lock check in this
                // method.
                if (iRow == cellDanhThue2Lan[1] + 1)
                {
                    LockUnlockDanhThue2Lan(sView, ToKhaiInfo);
                }
                // The values are read before any clearing below, so each reflects the user's
                // latest edit.
                bool cnvg = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value);
                bool cnck = Convert.ToBoolean(sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value);
                bool cn2 = Convert.ToBoolean(sView.Cells[cellDanhThue2Lan[1], cellDanhThue2Lan[0]].Value);
                // Ticking one of the three boxes clears the other two, so a newly ticked box
                // becomes the only one set. Unticking a box leaves the others as they are.
                if (iRow == cellDanhThue2Lan[1] + 1 && cn2)
                {
                    sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value = false;
                    sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value = false;
                }
                if (iRow == cellChuyenNhuongVonGop[1] + 1 && cnvg)
                {
                    sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value = false;
                    sView.Cells[cellDanhThue2Lan[1], cellDanhThue2Lan[0]].Value = false;
                }
                if (iRow == cellChuyenNhuongChungKhoan[1] + 1 && cnck)
                {
                    sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value = false;
                    sView.Cells[cellDanhThue2Lan[1], cellDanhThue2Lan[0]].Value = false;
                }

                // A change on any of the three rows forces a fill or clear of the taxpayer details
                // (isDefault true) and reruns the shared lock check.
                if (iRow == cellDanhThue2Lan[1] + 1 || iRow == cellChuyenNhuongVonGop[1] + 1 || iRow == cellChuyenNhuongChungKhoan[1] + 1)
                {
                    ThayDoiHinhThucKhaiThay(sView, PeriodInfo, true);
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }

                // Example: with count 2, an edit on row cellCt44[1] + 3 copies the value of the
                // shifted AI_139 cell into the shifted Ct45 cell. The copy addresses rows 0-based,
                // without the + 1.
                if (iRow == cellCt44[1] + count + 1)
                {
                    sView.Cells[cellCt45[1] + count, cellCt45[0]].Value = sView.Cells[cellCt45Formular[1] + count, cellCt45Formular[0]].Value;
                }
                // The range is inclusive, so an edit on Ct37, on Ct39 or on any row between them
                // refreshes Ct41 from its formula cell.
                if (iRow >= (cellCt37[1] + count + 1) && iRow <= (cellCt39[1] + count + 1))
                {
                    sView.Cells[cellCt41[1] + count, cellCt41[0]].Value = sView.Cells[cellCt41Formular[1] + count, cellCt41Formular[0]].Value;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


        }

        /// <summary>
        /// Returns true whenever Validate_0 returns. The validation outcome appears only as cell
        /// marks and tab colours, and Validate_0 logs its own exceptions instead of throwing them.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks that the transfer boxes agree with whether a second sheet exists and with the
        /// period kind. It marks both box cells pink with the matching message and colours tab 0 by
        /// the resulting level.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView1 = winFpSpread.Sheets[0];
                var level = 0;

                // A missing key leaves level at 0. A level of 1 can only come from the caller,
                // since this method only ever sets 2.
                levelWarning.TryGetValue(0, out level);
                // The message texts are read from sheet cells, not written in code.
                string msgCnck = HTKKFile.GetMessage(sView1, GeneralFunctions.ArrayCellId("E_38"));
                string msgRongHexl = HTKKFile.GetMessage(sView1, GeneralFunctions.ArrayCellId("E_39"));
                string msgXmlHexl = HTKKFile.GetMessage(sView1, GeneralFunctions.ArrayCellId("E_60"));
                var isCnvg = Convert.ToBoolean(winFpSpread.Sheets[0].Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value);
                var isCnck = Convert.ToBoolean(winFpSpread.Sheets[0].Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value);
                // First case: a box is ticked but ToKhaiInfo.SheetInfos[1] is null.
                if ((isCnvg || isCnck) && ToKhaiInfo.SheetInfos[1] == null)
                {
                    HTKKFile.SetNodeBackGroundPink(sView1, cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0], msgXmlHexl, 0);
                    HTKKFile.SetNodeBackGroundPink(sView1, cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0], msgXmlHexl, 0);
                    level = 2;
                }
                else if (TTinChung.kieuKy != "D" && !isCnvg && !isCnck)
                {
                    // Second case: neither box is ticked for a period kind other than "D", whether
                    // or not a second sheet exists.
                    HTKKFile.SetNodeBackGroundPink(sView1, cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0], msgRongHexl, 0);
                    HTKKFile.SetNodeBackGroundPink(sView1, cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0], msgRongHexl, 0);
                    level = 2;
                }
                else if (!isCnvg && !isCnck && ToKhaiInfo.SheetInfos[1] != null)
                {
                    // This case is reached only for period kind "D", because any other kind with
                    // neither box ticked is caught above. It flags a second sheet that has no box
                    // ticked.
                    HTKKFile.SetNodeBackGroundPink(sView1, cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0], msgCnck, 0);
                    HTKKFile.SetNodeBackGroundPink(sView1, cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0], msgCnck, 0);
                    level = 2;
                }
                #region level Warning
                else
                {
                    // No rule failed, so earlier marks on both cells are removed; level keeps the
                    // value taken from levelWarning.
                    HTKKFile.RemoveValidate(sView1, cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0], false);
                    HTKKFile.RemoveValidate(sView1, cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0], false);
                }
                #endregion level Warning
                // Example: levelWarning[0] = 1 with no failing rule gives a yellow tab, and any
                // failing rule gives a pink one.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only colours tab 1 from levelWarning[1]; it performs no checks of its own.
        /// </summary>
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var level = 0;
                levelWarning.TryGetValue(1, out level);

                if (level == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Passes false to LockUnLockCol for the Ct42 and Ct46 cells when any of the three boxes is
        /// ticked. Otherwise it passes true and sets both cells to 0.
        /// </summary>
        public void LockUnlockDanhThue2Lan(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            var sheet = ToKhaiInfo.SheetInfos[0];
            // Both cells sit below table 0, so count shifts their rows. LockUnLockCol receives the
            // row and column plus one, while the zeroing writes use the shifted row and the stored
            // column directly.
            var count = sheet.Tables[0].RowsValues.Count - 1;
            var isCnvg = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value);
            var isCnck = Convert.ToBoolean(sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value);
            var isDanhThueChoDonVi2Lan = Convert.ToBoolean(sView.Cells[cellDanhThue2Lan[1], cellDanhThue2Lan[0]].Value);
            if (isDanhThueChoDonVi2Lan || isCnvg || isCnck)
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt42[1] + count + 1, cellCt42[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sView, cellCt46[1] + count + 1, cellCt46[0] + 1, false, false);
            }
            else
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt42[1] + count + 1, cellCt42[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sView, cellCt46[1] + count + 1, cellCt46[0] + 1, true, false);

                sView.Cells[cellCt42[1] + count, cellCt42[0]].Value = 0;
                sView.Cells[cellCt46[1] + count, cellCt46[0]].Value = 0;
            }
        }

        /// <summary>
        /// Does nothing when isDefault is false. When it is true, a ticked transfer box copies
        /// taxpayer details from the cached _HeaderInfo into Ct12 to Ct19, and with neither box
        /// ticked those cells are set to empty strings.
        /// </summary>
        public void ThayDoiHinhThucKhaiThay(FarPoint.Win.Spread.SheetView sView, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            var isCnvg = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value);
            var isCnck = Convert.ToBoolean(sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value);

            if (isCnvg || isCnck)
            {

                if (isDefault)
                {
                    // _HeaderInfo is set by AutoBindData_0, and this method has no null check of
                    // its own. cellCt15 is not written in this branch.
                    sView.Cells[cellCt12[1], cellCt12[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[cellCt13[1], cellCt13[0]].Value = _HeaderInfo.mst;
                    sView.Cells[cellCt14[1], cellCt14[0]].Value = _HeaderInfo.dchiNNT;
                    sView.Cells[cellCt15_1[1], cellCt15_1[0]].Value = _HeaderInfo.tenXaPhuongNNT;
                    sView.Cells[cellCt16[1], cellCt16[0]].Value = _HeaderInfo.tenTinhNNT;
                    sView.Cells[cellCt17[1], cellCt17[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[cellCt18[1], cellCt18[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[cellCt19[1], cellCt19[0]].Value = _HeaderInfo.emailNNT;
                }
            }
            else
            {
                if (isDefault)
                {
                    // This branch also clears cellCt15, which the fill branch leaves untouched.
                    sView.Cells[cellCt12[1], cellCt12[0]].Value = "";
                    sView.Cells[cellCt13[1], cellCt13[0]].Value = "";
                    sView.Cells[cellCt14[1], cellCt14[0]].Value = "";
                    sView.Cells[cellCt15[1], cellCt15[0]].Value = "";
                    sView.Cells[cellCt15_1[1], cellCt15_1[0]].Value = "";
                    sView.Cells[cellCt16[1], cellCt16[0]].Value = "";
                    sView.Cells[cellCt17[1], cellCt17[0]].Value = "";
                    sView.Cells[cellCt18[1], cellCt18[0]].Value = "";
                    sView.Cells[cellCt19[1], cellCt19[0]].Value = "";
                }
            }
        }

        /// <summary>
        /// Uses the ToKhaiInfo passed in for the flag, but the cached _ToKhaiInfo for locking. This
        /// depends on AutoBindData_0 having already run.
        /// </summary>
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = (ToKhaiInfo.SheetInfos[1] != null ? 1 : 0);
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Relies on _ToKhaiInfo set in AutoBindData_0. Before binding it is null, and the resulting
        /// exception is only logged.
        /// </summary>
        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = (_ToKhaiInfo.SheetInfos[1] != null ? 1 : 0);
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// When locking and the table holds extra rows, those rows are removed first, leaving only
        /// the template row. When locking, the template row is reset to its defaults; it is then locked or unlocked.
        /// The "stt" column is skipped so that the serial number is kept.
        /// </summary>
        private void LockTable(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock)
        {
            try
            {
                // Only table 0 of the first sheet is affected.
                var sheet = ToKhaiInfo.SheetInfos[0];
                var count = sheet.Tables[0].RowsValues.Count - 1;
                var rowstart = sheet.Tables[0].Location.DataLocationTemplateRowStart;
                // Example: with 4 rows, count is 3 and RemoveDataRows is called with template row
                // rowstart - 1 and 3. The remaining template row is then reset and locked.
                if (count > 0 && isLock)
                {
                    if (sheet.Tables[0].RowsValues.Count > 1)
                        GeneralFunctions.RemoveDataRows(sView, 0, rowstart - 1, sheet.Tables[0].RowsValues.Count - 1, sheet);
                    foreach (HTKKCMCTableCellInfo cell in sheet.Tables[0].RowsInfo.Cells)
                    {
                        if (cell.Path == "stt")
                        {
                            continue;
                        }
                        // The template row start and ColIndex are reduced by one to index Cells.
                        sView.Cells[rowstart - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                        sView.Cells[rowstart - 1, cell.CellTemplate.ColIndex - 1].Locked = isLock;
                    }
                }
                else
                {
                    // Reached when unlocking, or when locking a one-row table. Unlocking keeps the
                    // entered values and only clears Locked.
                    foreach (HTKKCMCTableCellInfo cell in sheet.Tables[0].RowsInfo.Cells)
                    {
                        if (cell.Path == "stt")
                        {
                            continue;
                        }
                        if (isLock)
                            sView.Cells[rowstart - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                        sView.Cells[rowstart - 1, cell.CellTemplate.ColIndex - 1].Locked = isLock;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                // Button clicks use the stored 0-based row and column directly, unlike the row + 1
                // comparison in CellChange_0.
                if ((idxRow == cellChuyenNhuongVonGop[1] && idxCol == cellChuyenNhuongVonGop[0])
                    || (idxRow == cellChuyenNhuongChungKhoan[1] && idxCol == cellChuyenNhuongChungKhoan[0]))
                {
                    // The clicked box's new value becomes the lock flag: ticking locks and resets
                    // table 0, and unticking unlocks it. Clicks on the cellDanhThue2Lan box do not
                    // reach this branch.
                    bool enbled = ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value);
                    LockTable(sView, ToKhaiInfo, enbled);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // This call is the whole export step. Failures are logged and rethrown so the
                // caller sees them.
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
