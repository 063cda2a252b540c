/*
 * Holds handlers for a declaration whose sheet 1 lists rows with a tax code, a decision number, a
 * code column and a province. AutoBindData_0 stores the form object and writes two flag cells on
 * sheet 0: whether sheet 1 exists, and whether PeriodInfo.maCQTCapCuc equals the header's value.
 * ClearData_1 and Refresh_1 rewrite the first flag and rerun cell locking from the stored form, so
 * they rely on AutoBindData_0 having run. isValidDuLieuTK calls Validate_1, which clears and
 * re-marks cells row by row and sets tab 0's colour, then reads its result from that colour.
 * ExportXML_0 hands the output node to a shared helper.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxForm05Circular80
    {
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The stored form object is what ClearData_1 and Refresh_1 later use for locking.
                _ToKhaiInfo = ToKhaiInfo;
                // The flag is 1 when sheet 1 exists, else 0.
                sView.Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                // If the header lookup throws, _ToKhaiInfo and the first flag are already set, and
                // only the AG_5 flag stays unwritten.
                var HeaderInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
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
        /// Locking is recomputed for the whole form (-1, -1) only when the edited column equals the
        /// index of "C". There is no try here, so exceptions reach the caller.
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
        /// The result depends only on whether tab 0 ends up pink after Validate_1 runs.
        /// Warning levels from other sheets only recolour their own tabs and never change the
        /// returned value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var isValid = true;
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // When Validate_1 returns early because sheet 1 is missing, tab 0 is untouched and
                // its previous colour decides the result.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink)
                    isValid = false;               
                // Each key is used as a tab index. Level 2 forces pink, and level 1 turns a white
                // tab yellow but leaves pink or yellow tabs as they are.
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
        /// Checks every row of the first table on sheet 1 and marks bad cells pink with a message
        /// read from column E of that sheet. The checks are: tax codes against the 5-digit or CCCD
        /// rule, decision numbers in column Z that repeat, more than one row coded "01" in column
        /// V, and non-"01" rows whose province equals that of the last "01" row. Any mark raises
        /// the level to 2, and tab 0 is coloured by the final level.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            var sheetInfo = ToKhaiInfo.SheetInfos[1];
            if (sheetInfo == null)
                return;

            // ô tham chiếu
            int colMaSoThue = HTKKFile.ColumnLettersToIndex("E");
            // These are column indexes. Cells are read at index - 1, and the row is
            // DataLocationTemplateRowStart + i - 1; with a start of 10, table row i = 0 is sheet
            // row 9.
            int colToKhai = HTKKFile.ColumnLettersToIndex("H"); int colSoQD = HTKKFile.ColumnLettersToIndex("Z");
            int colCanhBaoTSC = HTKKFile.ColumnLettersToIndex("C");
            int colMaTSC = HTKKFile.ColumnLettersToIndex("V");
            int colTinh = HTKKFile.ColumnLettersToIndex("R");
            int colTSC = HTKKFile.ColumnLettersToIndex("F");

            //Lay data
            var sView = winFpSpread.Sheets[1];
            int levelError = 0;
            // The level starts from levelWarning[1], or 0 if that key is missing, and this method
            // only ever raises it to 2. A starting 1 with no new error therefore ends as yellow.
            levelWarning.TryGetValue(1, out levelError);
            string foreignName = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")); // Mã số thuế NNT
            string NNTName = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28")); // Số hiệu GPĐT/GPTL
            string tscName = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40")); // tsc
            string tenTSC = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41")); // ten tsc
            HTKKCMCTableInfo tableInfo1 = ToKhaiInfo.SheetInfos[1].Tables[0];
            int rowStartNoiDungToKhai = tableInfo1.Location.DataLocationTemplateRowStart;
            // The reset keeps a province found in an earlier call from being used when no "01" row
            // exists now.
            maTinhTSC = "";
            for (var i = 0; i < tableInfo1.RowsValues.Count; i++)
            {
                // The previous marks on the checked columns of this row are cleared here.
                HTKKFile.RemoveValidate(sView, rowStartNoiDungToKhai + i - 1, colMaSoThue - 1);
                HTKKFile.RemoveValidate(sView, rowStartNoiDungToKhai + i - 1, colToKhai - 1);
                HTKKFile.RemoveValidate(sView, rowStartNoiDungToKhai + i - 1, colCanhBaoTSC - 1);
                HTKKFile.RemoveValidate(sView, rowStartNoiDungToKhai + i - 1, colTSC - 1);
                // An empty tax code is not checked at all.
                string mstbt = sView.Cells[rowStartNoiDungToKhai + i - 1, colMaSoThue - 1].Text.Trim();
                if (!string.IsNullOrEmpty(mstbt))
                {
                    // The rule is chosen by length. "12345" goes to CheckMaSoThue5So, and any
                    // other length, such as ten characters, goes to CheckMaSoThueCCCD.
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

                // check trung số QĐ
                string soQD = sView.Cells[rowStartNoiDungToKhai + i - 1, colSoQD - 1].Text.Trim();
                if (!string.IsNullOrEmpty(soQD))
                {
                    // The helper takes the unadjusted column index, unlike the direct cell reads.
                    // A count above 1 means the number also appears on another row.
                    List<int> rowsInSView = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tableInfo1, colSoQD, soQD);
                    if (rowsInSView.Count > 1)
                    {
                        // The mark goes on column H, not on the decision column. Each row of a
                        // repeated pair gets its own mark in its own iteration.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartNoiDungToKhai + i - 1, colToKhai - 1, NNTName);
                        levelError = 2;
                    }
                }

                //Check trùng TSC
                string mastc = sView.Cells[rowStartNoiDungToKhai + i - 1, colMaTSC - 1].Text.Trim();
                // Only an exact "01" after trimming matches, so an empty code never does.
                if (mastc.Equals(maTSC))
                {
                    List<int> rowsInSView = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tableInfo1, colMaTSC, mastc);
                    // When several rows are coded "01", the last one's province is kept. With
                    // "01"/A followed by "01"/B, maTinhTSC ends as B.
                    maTinhTSC = sView.Cells[rowStartNoiDungToKhai + i - 1, colTinh - 1].Text.Trim();
                    if (rowsInSView.Count > 1)
                    {
                        // Two or more "01" rows mark column C on every one of them.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartNoiDungToKhai + i - 1, colCanhBaoTSC - 1, tscName);
                        levelError = 2;
                    }
                }
            }

            //Check giá trị tỉnh TSC
            for (var i = 0; i < tableInfo1.RowsValues.Count; i++)
            {
                // A second pass is needed so that rows placed before the "01" row are compared
                // with its province too.
                string tinh = sView.Cells[rowStartNoiDungToKhai + i - 1, colTinh - 1].Text.Trim();
                string mastc = sView.Cells[rowStartNoiDungToKhai + i - 1, colMaTSC - 1].Text.Trim();
                // maTinhTSC is reset on each call. If no "01" row with a province is found, it
                // stays "" and no row is compared.
                if (!mastc.Equals(maTSC) && !string.IsNullOrEmpty(maTinhTSC))
                {
                    // The comparison is exact after trimming, so a blank province on a non-"01"
                    // row never matches a non-empty maTinhTSC.
                    if (tinh.Equals(maTinhTSC))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStartNoiDungToKhai + i - 1, colTSC - 1, tenTSC);
                        levelError = 2;
                    }
                }
            }

            // Level 2 gives pink, 1 gives yellow and anything else gives white. isValidDuLieuTK
            // reads this pink.
            if (levelError == 2)
                sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
            else if (levelError == 1)
                sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
            else
                sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
        }

        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The flag uses the same rule as AutoBindData_0, but reads the form passed in.
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                // The locks are computed from the form stored by AutoBindData_0, not from the
                // ToKhaiInfo parameter.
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
                // _ToKhaiInfo is set only in AutoBindData_0. If this runs before AutoBindData_0, the
                // null access is caught and logged.
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
                // Locking for the whole form (-1, -1) is recomputed after the flag is written.
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Unlike the UI handlers, exceptions here are logged and then rethrown to the caller.
        /// </summary>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Only the XML node is handed to the helper.
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        //Ô tham chiếu thay mẫu
        private int[] cellTemPhuLuc = GeneralFunctions.ArrayCellId("AF_5");
        /// <summary>
        /// These are the sheet 0 flag cells, with [1] as the row and [0] as the column. AF_5
        /// records whether sheet 1 exists. AG_5 records whether PeriodInfo.maCQTCapCuc matched the
        /// header's value.
        /// </summary>
        private int[] cellTemTruSoChinh = GeneralFunctions.ArrayCellId("AG_5");

        //ket qua check mã tsc
        private string maTSC = "01";
        /// <summary>
        /// This is written by the first loop of Validate_1 and read by its second loop.
        /// </summary>
        private string maTinhTSC = "";

        //Khai dien
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
    }
}
