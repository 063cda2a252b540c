/*
 * Drives one sheet with two checkboxes that exclude each other, L5 and T5, and a set of amount
 * cells in column U. AutoBindData_0 copies PeriodInfo.MaHSDuAnDT into I9 and, for LoaiToKhai "B",
 * leaves only the first filled amount cell editable. ButtonClick_0 unticks one box when the other
 * is ticked, and isValidDuLieuTK marks both boxes pink unless exactly one is ticked. Cells are
 * addressed with element 1 as the row and element 0 as the column.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class EnterpriseStatusSheetHandler
    {
        int[] cellMst = GeneralFunctions.ArrayCellId("I_9");
        int[] cellDoanhNghiep = GeneralFunctions.ArrayCellId("L_5");
        int[] cellDonViCongLap = GeneralFunctions.ArrayCellId("T_5");

        HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Errors here are logged and swallowed, while the other two methods rethrow them.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                sView.Cells[cellMst[1], cellMst[0]].Value = PeriodInfo.MaHSDuAnDT;
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // The list skips row 54, so U54 is never locked here. Rows are scanned in list
                    // order, and the first one with a value above zero locks every other listed
                    // cell, then the scan stops. For example, with U50 = 100 the cells U48, U49,
                    // U51 to U53 and U55 to U57 get locked. When no value is above zero, nothing
                    // is locked.
                    string rowSpread = "48~49~50~51~52~53~55~56~57";
                    string[] rows = rowSpread.Split('~');
                    for (int i = 0; i < rows.Length; i++)
                    {
                        int[] cellInput = GeneralFunctions.ArrayCellId("U_" + rows[i]);
                        double giaTriInput = ConvertHelpers.ConvertToDouble(sView.Cells[cellInput[1], cellInput[0]].Value);
                        if (giaTriInput > 0)
                        {
                            for (int j = 0; j < rows.Length; j++)
                            {
                                if (rows[j] != rows[i])
                                {
                                    int[] cellInputOther = GeneralFunctions.ArrayCellId("U_" + rows[j]);
                                    sView.Cells[cellInputOther[1], cellInputOther[0]].Locked = true;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Intentionally empty. Checkbox reactions are handled in ButtonClick_0.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {

        }

        /// <summary>
        /// Returns true unless an exception occurs; the outcome shows only as pink marks and the
        /// tab colour. The starting level is the value under key 0 of levelWarning, or 0 if that
        /// key is absent, and it is kept only in a local.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iBackgroudLevelWarning = 0;
                levelWarning.TryGetValue(iBackgroudLevelWarning, out iBackgroudLevelWarning);

                SheetView sheetView = winFpSpread.Sheets[0];

                bool checkDoanhNghiep = Convert.ToBoolean(sheetView.Cells[cellDoanhNghiep[1], cellDoanhNghiep[0]].Value);
                bool checkDonViCongLap = Convert.ToBoolean(sheetView.Cells[cellDonViCongLap[1], cellDonViCongLap[0]].Value);
                // The text passed to SetNodeBackGroundPink comes from the last sheet, column E, at
                // zero-based row 16.
                string nodeNameOther1Level = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                HTKKFile.RemoveValidate(sheetView, cellDoanhNghiep[1], cellDoanhNghiep[0], false);
                HTKKFile.RemoveValidate(sheetView, cellDonViCongLap[1], cellDonViCongLap[0], false);

                // True when both boxes are ticked or neither is. For example, only L5 ticked gives
                // (true && true), negated to false, so no mark.
                if (!((!checkDoanhNghiep || !checkDonViCongLap) && (checkDoanhNghiep || checkDonViCongLap)))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cellDoanhNghiep[1], cellDoanhNghiep[0], nodeNameOther1Level, 0);
                    HTKKFile.SetNodeBackGroundPink(sheetView, cellDonViCongLap[1], cellDonViCongLap[0], nodeNameOther1Level, 0);
                    iBackgroudLevelWarning = 2;
                }

                if (iBackgroudLevelWarning == 2) sheetView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iBackgroudLevelWarning == 1) sheetView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sheetView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];

                    // Ticking one box unticks the other. Unticking leaves both clear, which
                    // isValidDuLieuTK then flags.
                    if (idxRow == cellDoanhNghiep[1] && idxCol == cellDoanhNghiep[0])
                    {
                        bool checkDoanhNghiep = Convert.ToBoolean(sView.Cells[cellDoanhNghiep[1], cellDoanhNghiep[0]].Value);
                        if (checkDoanhNghiep) sView.Cells[cellDonViCongLap[1], cellDonViCongLap[0]].Value = false;
                    }
                    else if (idxRow == cellDonViCongLap[1] && idxCol == cellDonViCongLap[0])
                    {
                        bool checkDonViCongLap = Convert.ToBoolean(sView.Cells[cellDonViCongLap[1], cellDonViCongLap[0]].Value);
                        if (checkDonViCongLap) sView.Cells[cellDoanhNghiep[1], cellDoanhNghiep[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
