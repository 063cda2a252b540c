/*
 * Holds handlers for a declaration whose sheet 1 lists rows with a tax code, a decision number, a
 * code column and a province. AutoBindData_0 stores the form object and sets two flag cells on
 * sheet 0 (AF_25, AG_25). ClearData_1 and Refresh_1 rewrite the first flag and relock cells from
 * that stored object, so AutoBindData_0 must run first. isValidDuLieuTK runs Validate_1, which
 * clears and re-marks sheet 1 cells and colours tab 1, then decides its result from tab 0's colour
 * and recolours tabs listed in levelWarning. Validate_1 here also rejects empty tax codes and
 * applies only the CCCD check to rows coded "01".
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxForm05Circular89
    {
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The stored form object is later used for locking by ClearData_1 and Refresh_1.
                _ToKhaiInfo = ToKhaiInfo;
                // The flag is 1 when sheet 1 exists, else 0.
                sView.Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                // If this lookup throws, the earlier steps stay done and only the AG_25 flag is
                // left unwritten.
                var HeaderInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // The flag is 1 only when the period's maCQTCapCuc equals the header's value for
                // TTinChung.mst.
                sView.Cells[cellTemTruSoChinh[1], cellTemTruSoChinh[0]].Value = PeriodInfo.maCQTCapCuc
                                                                                == HeaderInfo.maCQTCapCuc
                    ? 1
                    : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Edits on sheet 0 trigger nothing.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        /// <summary>
        /// Any edit in the column indexed by "C" relocks the whole form (-1, -1). This handler has
        /// no try, so exceptions propagate.
        /// </summary>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            var colMaSoThue = HTKKFile.ColumnLettersToIndex("C");
            if (iCol == colMaSoThue)
            {
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
        }

        /// <summary>
        /// Only the colour of tab 0 decides the result. Validate_1 in this class colours tab
        /// 1.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var isValid = true;
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink)
                    isValid = false;
                // Level 2 forces a tab pink, and level 1 turns only a white tab yellow, so a tab
                // Validate_1 already made pink stays pink.
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    int key = entry.Key, val = entry.Value;
                    if (val == 2)
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Pink;
                    else if (val == 1 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Yellow;
                }
                return isValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks every row of sheet 1's first table. Its checks are: a missing or badly formed tax
        /// code, decision numbers that repeat, more than one row coded "01", and non-"01" rows
        /// whose province equals the last "01" row's. Each failure marks a cell pink with a message
        /// read from column E and raises the level to 2.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // With no sheet 1 the method returns early and leaves tab 1's colour unchanged.
            var sheetInfo = ToKhaiInfo.SheetInfos[1];
            if (sheetInfo == null)
                return;

            // ô tham chiếu
            int colMaSoThue = HTKKFile.ColumnLettersToIndex("E");
            // Cells are read at column index - 1 and row DataLocationTemplateRowStart + i - 1;
            // with a start of 5, table row 2 is sheet row 6.
            int colToKhai = HTKKFile.ColumnLettersToIndex("H"); int colSoQD = HTKKFile.ColumnLettersToIndex("Z");
            int colCanhBaoTSC = HTKKFile.ColumnLettersToIndex("C");
            int colMaTSC = HTKKFile.ColumnLettersToIndex("V");
            int colTinh = HTKKFile.ColumnLettersToIndex("R");
            int colTSC = HTKKFile.ColumnLettersToIndex("F");

            //Lay data
            var sView = winFpSpread.Sheets[1];
            int levelError = 0;
            // TryGetValue yields 0 when key 1 is absent. A starting 1 with no new error ends as
            // yellow on tab 1.
            levelWarning.TryGetValue(1, out levelError);
            string foreignName = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")); // Mã số thuế NNT
            string NNTName = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28")); // Số hiệu GPĐT/GPTL
            string tscName = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40")); // tsc
            string tenTSC = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41")); // ten tsc
            string NhapMaSoThue = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43")); // Nhap MST
            HTKKCMCTableInfo tableInfo1 = ToKhaiInfo.SheetInfos[1].Tables[0];
            int rowStartNoiDungToKhai = tableInfo1.Location.DataLocationTemplateRowStart;
            // Clearing the province here keeps one from a previous call out of this call's second
            // loop.
            maTinhTSC = "";
            for (var i = 0; i < tableInfo1.RowsValues.Count; i++)
            {
                // The checked cells of the row are cleared before rechecking. Row and column are
                // reduced by 1 because both helpers are 1-based.
                HTKKFile.RemoveValidate(sView, rowStartNoiDungToKhai + i - 1, colMaSoThue - 1);
                HTKKFile.RemoveValidate(sView, rowStartNoiDungToKhai + i - 1, colToKhai - 1);
                HTKKFile.RemoveValidate(sView, rowStartNoiDungToKhai + i - 1, colCanhBaoTSC - 1);
                HTKKFile.RemoveValidate(sView, rowStartNoiDungToKhai + i - 1, colTSC - 1);
                // The code column is read first because the tax-code rule below depends on it.
                string mastc = sView.Cells[rowStartNoiDungToKhai + i - 1, colMaTSC - 1].Text.Trim();
                string mstbt = sView.Cells[rowStartNoiDungToKhai + i - 1, colMaSoThue - 1].Text.Trim();
                if (!string.IsNullOrEmpty(mstbt))
                {
                    // Rows coded "01" use only the CCCD check, whatever the length, so a
                    // 5-character code on such a row is checked by CheckMaSoThueCCCD.
                    if (mastc.Equals(maTSC))
                    {
                        if (!ValidateBase.CheckMaSoThueCCCD(mstbt))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartNoiDungToKhai + i - 1, colMaSoThue - 1, foreignName);
                            levelError = 2;
                        }
                    }
                    else
                    {
                        // Other rows choose by length: exactly 5 characters uses CheckMaSoThue5So,
                        // and any other length uses CheckMaSoThueCCCD.
                        if (mstbt.Length == 5 &&
                            !ValidateBase.CheckMaSoThue5So(mstbt))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartNoiDungToKhai + i - 1, colMaSoThue - 1, foreignName);
                            levelError = 2;
                        }
                        else if (mstbt.Length != 5 && !ValidateBase.CheckMaSoThueCCCD(mstbt))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStartNoiDungToKhai + i - 1, colMaSoThue - 1, foreignName);
                            levelError = 2;
                        }
                    } 
                }
                else
                {
                    // An empty tax code is an error on every row, so a table row left blank also
                    // raises the level to 2.
                    HTKKFile.SetNodeBackGroundPink(sView, rowStartNoiDungToKhai + i - 1, colMaSoThue - 1, NhapMaSoThue);
                    levelError = 2;
                }

                //Check trùng số QĐ
                string soQD = sView.Cells[rowStartNoiDungToKhai + i - 1, colSoQD - 1].Text.Trim();
                if (!string.IsNullOrEmpty(soQD))
                {
                    // The helper gets the unadjusted column index. A count above 1 means another
                    // row has the same decision number, and each such row is marked in column H on
                    // its own pass.
                    List<int> rowsInSView = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tableInfo1, colSoQD, soQD);
                    if (rowsInSView.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartNoiDungToKhai + i - 1, colToKhai - 1, NNTName);
                        levelError = 2;
                    }
                }
  
                //Check trùng TSC
                if (mastc.Equals(maTSC))
                {
                    // Only an exact "01" after trimming enters here, so an empty code is skipped.
                    List<int> rowsInSView = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tableInfo1, colMaTSC, mastc);
                    // The province of the last "01" row is stored for the next loop. It is reset
                    // on each call and stays "" if no "01" row is ever seen.
                    maTinhTSC = sView.Cells[rowStartNoiDungToKhai + i - 1, colTinh - 1].Text.Trim();
                    // With two or more "01" rows, each of them gets a mark in column C.
                    if (rowsInSView.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartNoiDungToKhai + i - 1, colCanhBaoTSC - 1, tscName);
                        levelError = 2;
                    }
                }
            }

            //Check giá trị tỉnh TSC
            for (var i = 0; i < tableInfo1.RowsValues.Count; i++)
            {
                // This pass runs after the first loop has finished, so rows listed before the "01"
                // row are also compared with its province.
                string tinh = sView.Cells[rowStartNoiDungToKhai + i - 1, colTinh - 1].Text.Trim();
                string mastc = sView.Cells[rowStartNoiDungToKhai + i - 1, colMaTSC - 1].Text.Trim();
                // Any branch row whose province equals the head-office province is marked. If
                // maTinhTSC is "", no row is compared.
                if (!mastc.Equals(maTSC) && !string.IsNullOrEmpty(maTinhTSC))
                {
                    // The match is exact after trimming. A blank province never equals a non-empty
                    // maTinhTSC.
                    if (tinh.Equals(maTinhTSC))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartNoiDungToKhai + i - 1, colTSC - 1, tenTSC);
                        levelError = 2;
                    }
                }
            }

            // Level 2 gives pink, 1 gives yellow, and anything else resets tab 1 to white.
            if (levelError == 2)
                sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
            else if (levelError == 1)
                sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
            else
                sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
        }

        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The flag is 0 when the passed form has no sheet 1, else 1.
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                // The locks use the form stored by AutoBindData_0, while the flag uses the
                // parameter.
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // If AutoBindData_0 has not run, _ToKhaiInfo is null and the failure is only logged.
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                // Locking for the whole form is recomputed after the flag is written.
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Exceptions are logged and rethrown, so export failures reach the caller.
        /// </summary>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Only the output node is passed to the helper.
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        //Ô tham chiếu thay mẫu
        private int[] cellTemPhuLuc = GeneralFunctions.ArrayCellId("AF_25");
        /// <summary>
        /// These are flag cells on sheet 0, with [1] as the row and [0] as the column. AF_25 marks
        /// whether sheet 1 exists. AG_25 marks whether maCQTCapCuc matched.
        /// </summary>
        private int[] cellTemTruSoChinh = GeneralFunctions.ArrayCellId("AG_25");

        //ket qua check mã tsc
        private string maTSC = "01";
        /// <summary>
        /// This is filled by Validate_1's first loop with the province of the last "01" row and
        /// read by its second loop.
        /// </summary>
        private string maTinhTSC = "";

        //Khai dien
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
    }
}
