/*
 * Supports a four-sheet financial statement form shown in a FarPoint spread. On export it rewrites
 * a period date node to year-month-day. When a sheet's check cell is clicked it copies figures
 * from an earlier saved XML data file into comparison columns. On validation it compares the
 * user's figures with those columns, flags cells that differ and colours the sheet tabs. A click
 * runs getSoKyTruoc, which asks getPathDataFileOld for candidate paths and writes values into the
 * sheet; Validate_0 to Validate_3 later call checkSoNamTruoc, which reads those same cells back,
 * so the copy has to happen first for the comparison to mean anything. Tab back colours carry the
 * warning state between steps, with levels 0, 1 and 2 shown as white, yellow and pink, and each
 * later step tests and overwrites what earlier ones set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Method families are numbered by sheet index 0 to 3, and each method indexes both
    /// winFpSpread.Sheets and ToKhaiInfo.SheetInfos with that number. State passes only through the
    /// parameters and the spread's cells, locks, formulas and tab colours. Most methods log a
    /// failure under their own name and rethrow it; CellClick_0, getSoKyTruoc, getPathDataFileOld
    /// and checkSoNamTruoc log and carry on instead.
    /// </summary>
    public class FinancialStatementForm4
    {
        #region ExportXML
        /// <summary>
        /// Changes nothing in the node and only keeps the same signature as ExportXML_1 to
        /// ExportXML_3.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites, in place, the ngayLap text found under PL_KQHDXSKD/PhanKy. A missing node is
        /// ignored, and so is a text shorter than eight characters. Any other failure is logged
        /// under the method name and rethrown to the caller.
        /// </summary>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {                
                // Ngay
                XmlNode ngay = xmlNode.SelectSingleNode("PL_KQHDXSKD/PhanKy/ngayLap");
                if (ngay != null)
                {
                    string dates = ngay.InnerText;
                    if (dates.Length >= 8)
                    {
                        // A day/month/year text is split on '/'. Otherwise characters 4 to 7 are
                        // the year, 2 and 3 the month, and 0 and 1 the day, and anything after the
                        // eighth character is dropped.
                        string[] parts = dates.Split('/');
                        // Example: "D/M/YYYY" with one-digit day and month splits into D, M and
                        // YYYY and becomes "YYYY-0M-0D"; the year part is never padded. An
                        // eight-digit "DDMMYYYY" becomes "YYYY-MM-DD", and there the PadLeft calls
                        // change nothing because each substring already has two characters.
                        ngay.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : dates.Substring(4, 4) + "-" + dates.Substring(2, 2).PadLeft(2, '0') + "-" + dates.Substring(0, 2).PadLeft(2, '0');
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same rewrite as ExportXML_1, applied to ngayLap under PL_LCTTTT/PhanKy.
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Ngay
                XmlNode ngay = xmlNode.SelectSingleNode("PL_LCTTTT/PhanKy/ngayLap");
                if (ngay != null)
                {
                    string dates = ngay.InnerText;
                    if (dates.Length >= 8)
                    {
                        string[] parts = dates.Split('/');
                        // A slashed text with one-digit day and month, "D/M/YYYY", is exactly
                        // eight characters, the shortest that passes the length test; something
                        // like "D/M/YY" is left as it was.
                        ngay.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : dates.Substring(4, 4) + "-" + dates.Substring(2, 2).PadLeft(2, '0') + "-" + dates.Substring(0, 2).PadLeft(2, '0');
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same rewrite as ExportXML_1, applied to ngayLap under PL_LCTTGT/PhanKy.
        /// </summary>
        public void ExportXML_3(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Ngay
                XmlNode ngay = xmlNode.SelectSingleNode("PL_LCTTGT/PhanKy/ngayLap");
                if (ngay != null)
                {
                    string dates = ngay.InnerText;
                    if (dates.Length >= 8)
                    {
                        string[] parts = dates.Split('/');
                        // Running the rewrite twice on the same node changes it again: a converted
                        // "YYYY-MM-DD" has no '/' and ten characters, so it goes through the
                        // substring branch.
                        ngay.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : dates.Substring(4, 4) + "-" + dates.Substring(2, 2).PadLeft(2, '0') + "-" + dates.Substring(0, 2).PadLeft(2, '0');
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region AutoBindData
        /// <summary>
        /// Reads the sheet-0 check cell B_10 through GetValueCustom. ArrayCellId gives a zero-based
        /// column at index 0 and a zero-based row at index 1. One is added to each because in this
        /// file GetValueCustom is always given a one-based row and then a one-based column. Errors
        /// are logged and rethrown.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet n of the spread is paired with entry n of SheetInfos, so both collections
                // must hold at least this many entries.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sheet = winFpSpread.Sheets[0];
                int[] arrCellId;
                string id;

                arrCellId = GeneralFunctions.ArrayCellId("B_10");
                id = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same read as AutoBindData_0, for sheet 1, whose check cell is B_7.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sheet = winFpSpread.Sheets[1];
                int[] arrCellId;
                string id;

                arrCellId = GeneralFunctions.ArrayCellId("B_7");
                id = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same read for sheet 2. Sheets 2 and 3 both keep their check cell at B_35.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sheet = winFpSpread.Sheets[2];

                int[] arrCellId;
                string id;

                arrCellId = GeneralFunctions.ArrayCellId("B_35");
                id = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same read for sheet 3, also from B_35.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[3];
                SheetView sheet = winFpSpread.Sheets[3];
                int[] arrCellId;
                string id;

                arrCellId = GeneralFunctions.ArrayCellId("B_35");
                id = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region isValidDuLieuTK
        /// <summary>
        /// Runs the per-sheet checks, then applies the visibility rule for sheets 2 and 3, then
        /// applies the caller's warning levels on top. Because the steps run in this order, the
        /// final tab colours come from levelWarning wherever it has an entry.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo
            , Dictionary<int, int> levelWarning
            )
        {
            try
            {
                // Sheet 0 is checked unconditionally. Sheets 1 to 3 are checked only when their
                // SheetInfos entry is not null, but SheetInfos still needs at least four entries
                // for these index reads to succeed.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[3] != null)
                    Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                // Having sheet 2 and sheet 3 visible together is treated as an error: both tabs
                // turn pink and message 0395 is shown with ShowDialog, so validation waits until
                // the user closes it.
                if (winFpSpread.Sheets[2].Visible && winFpSpread.Sheets[3].Visible)
                {
                    winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    winFpSpread.TabStrip[3].BackColor = Color.Pink;
                    frmMessage f = new frmMessage("0395", "3", "1", "Thông báo");
                    f.ShowDialog();
                }

                // levelWarning maps a tab index to a level. Level 2 makes the tab pink. Level 1
                // turns only a white tab yellow, leaving pink or any other colour as it is. Level
                // 0 makes the tab white even if it was pink. For example, the entry {2: 0} turns
                // tab 2 white right after the visibility rule above has made it pink. Levels other
                // than 0, 1 and 2 change nothing.
                foreach (var item in levelWarning)
                {
                    int sheetIndex = item.Key;
                    int level = item.Value;
                    // These two tests skip entries whose tab already shows the colour for their
                    // level, before the assignments below are reached.
                    if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                        continue;
                    if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                        continue;
                    if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    }
                    else if (level == 0)
                    {
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Validate
        /// <summary>
        /// Checks sheet 0 against its earlier data file, using the flag held in the check cell
        /// B_10, and then settles the sheet-0 tab colour. Errors are logged and rethrown.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int idx = 0;
                int[] arrCellId;
                string chkBaoCaoNamTruoc;

                #region Su so cho Bao cao nam truoc
                // The check cell's text goes through Convert.ToBoolean. "True" or "False" in any
                // letter case works, and a null string gives false. Any other text, such as "1",
                // throws FormatException, which the catch below logs and rethrows.
                arrCellId = GeneralFunctions.ArrayCellId("B_10");
                chkBaoCaoNamTruoc = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(chkBaoCaoNamTruoc));
                #endregion

                // idx stays 0 in this method, so only the last branch can apply. The tab colour
                // set inside checkSoNamTruoc is then reset to white, except yellow.
                if (idx == 2 && winFpSpread.TabStrip[0].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (idx == 1 && winFpSpread.TabStrip[0].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (idx == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 1 against its earlier data files, using the flag in B_7. Unlike Validate_0,
        /// it leaves the tab colour to whatever checkSoNamTruoc set.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 1;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colIndex1 = HTKKFile.ColumnLettersToIndex("B") - 1;
                int rowIndex1 = 6;
                int[] arrCellId;
                string chkBaoCaoNamTruoc;

                #region Check So cho Bao cao nam truoc
                arrCellId = GeneralFunctions.ArrayCellId("B_7");
                chkBaoCaoNamTruoc = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
                // Passing false here makes checkSoNamTruoc call RemoveValidate on every compared
                // cell instead of flagging differences.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(chkBaoCaoNamTruoc));
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 2 against its earlier data file, using the flag in B_35. The tab colour
        /// stays as checkSoNamTruoc set it.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 2;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colIndex1 = HTKKFile.ColumnLettersToIndex("B") - 1;
                int rowIndex1 = 34;
                int[] arrCellId;
                string chkBaoCaoNamTruoc;

                #region Check So cho Bao cao nam truoc
                arrCellId = GeneralFunctions.ArrayCellId("B_35");
                chkBaoCaoNamTruoc = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(chkBaoCaoNamTruoc));
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 3 the same way as Validate_2, with the flag also read from B_35.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 3;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colIndex1 = HTKKFile.ColumnLettersToIndex("B") - 1;
                int rowIndex1 = 34;
                int[] arrCellId;
                string chkBaoCaoNamTruoc;
                #region Check So cho Bao cao nam truoc
                arrCellId = GeneralFunctions.ArrayCellId("B_35");
                chkBaoCaoNamTruoc = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(chkBaoCaoNamTruoc));
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion


        #region ButtonClick
        /// <summary>
        /// Handles a button click on sheet 0. idxRow and idxCol are compared directly with the
        /// zero-based ArrayCellId result, so they are zero-based here. The iRow and iCol of the
        /// CellClick and CellChange handlers are one-based.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int[] arrCellId;
                string chkBaoCaoNamTruoc;
                arrCellId = GeneralFunctions.ArrayCellId("B_10");
                chkBaoCaoNamTruoc = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
                if (idxCol == arrCellId[0] && idxRow == arrCellId[1])
                {
                    // The B_10 flag becomes isCheckLayDl. isReadDataFile is false, so column W is
                    // overwritten together with column AC when the earlier file is loaded, and W
                    // is zeroed when the file is absent or the flag is false.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(chkBaoCaoNamTruoc), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same click handling as ButtonClick_0, for sheet 1 and its check cell B_7. On this sheet
        /// getSoKyTruoc writes J and P, and also N and S.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                int[] arrCellId;
                string chkBaoCaoNamTruoc;
                arrCellId = GeneralFunctions.ArrayCellId("B_7");
                chkBaoCaoNamTruoc = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
                if (idxCol == arrCellId[0] && idxRow == arrCellId[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(chkBaoCaoNamTruoc), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same click handling for sheet 2, whose check cell is B_35.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                int[] arrCellId;
                string chkBaoCaoNamTruoc;
                arrCellId = GeneralFunctions.ArrayCellId("B_35");
                chkBaoCaoNamTruoc = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
                if (idxCol == arrCellId[0] && idxRow == arrCellId[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(chkBaoCaoNamTruoc), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same click handling for sheet 3, whose check cell is also B_35.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[3];
                int[] arrCellId;
                string chkBaoCaoNamTruoc;
                arrCellId = GeneralFunctions.ArrayCellId("B_35");
                chkBaoCaoNamTruoc = GeneralFunctions.GetValueCustom(sheet, arrCellId[1] + 1, arrCellId[0] + 1, "2");
                if (idxCol == arrCellId[0] && idxRow == arrCellId[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, Convert.ToBoolean(chkBaoCaoNamTruoc), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CellClick

        /// <summary>
        /// Static handler that keeps R113 and W113 either editable or formula-driven, depending on
        /// the rows below them. Errors are logged but not rethrown, so a failure here does not
        /// interrupt the click.
        /// </summary>
        public static void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int[] arrCellId = GeneralFunctions.ArrayCellId("R_113");
                int[] rqCellId = GeneralFunctions.ArrayCellId("W_113");
                int[] over_0_Rq = GeneralFunctions.ArrayCellId("R_114");
                int[] over_1Month_Rq = GeneralFunctions.ArrayCellId("R_115");
                int[] over_0_W = GeneralFunctions.ArrayCellId("W_114");
                int[] over_1Month_W = GeneralFunctions.ArrayCellId("W_115");

                // iRow and iCol are one-based, hence the minus one. The block runs only for a
                // click on R113, and it then updates W113 as well.
                if (iRow - 1 == arrCellId[1] && iCol - 1 == arrCellId[0])
                {
                    double over_0_Value_Rq = ConvertHelpers.ConvertToDouble(sheet.Cells[over_0_Rq[1], over_0_Rq[0]].Value);
                    double over_1Month_Value_Rq = ConvertHelpers.ConvertToDouble(sheet.Cells[over_1Month_Rq[1], over_1Month_Rq[0]].Value);
                    double over_0_Value_W = ConvertHelpers.ConvertToDouble(sheet.Cells[over_0_W[1], over_0_W[0]].Value);
                    double over_1Month_Value_W = ConvertHelpers.ConvertToDouble(sheet.Cells[over_1Month_W[1], over_1Month_W[0]].Value);
                    // R113 stays unlocked with no formula only while R114 and R115 both convert to
                    // zero. Otherwise it is locked and given their sum. Example: R114 = 0 and R115
                    // = 5 lock R113 under the formula R114+R115. R114 = 0 and R115 = 0 unlock it
                    // and remove any formula.
                    if (over_0_Value_Rq == 0 && over_1Month_Value_Rq == 0)
                    {
                        sheet.Cells[arrCellId[1], arrCellId[0]].Locked = false;
                        sheet.Cells[arrCellId[1], arrCellId[0]].ResetFormula();
                    }
                    else
                    {
                        sheet.Cells[arrCellId[1], arrCellId[0]].Locked = true;
                        sheet.Cells[arrCellId[1], arrCellId[0]].Formula = "R114+R115";
                    }

                    // W113 follows the same rule, based on W114 and W115.
                    if (over_0_Value_W == 0 && over_1Month_Value_W == 0)
                    {
                        sheet.Cells[rqCellId[1], rqCellId[0]].Locked = false;
                        sheet.Cells[rqCellId[1], rqCellId[0]].ResetFormula();
                    }
                    else
                    {
                        sheet.Cells[rqCellId[1], rqCellId[0]].Locked = true;
                        sheet.Cells[rqCellId[1], rqCellId[0]].Formula = "W114+W115";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);

            }
        }

        #endregion
        #region CellChange
        /// <summary>
        /// Static handler for a changed cell. It applies the R113/W113 lock rule and then forces a
        /// negative sign on a fixed set of sheet-0 cells. Errors are logged and rethrown.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {

            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int colR = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colW = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] colCheckDauKy = new int[2] { 152, 153 };

                int[] arrCellId = GeneralFunctions.ArrayCellId("R_113");
                int[] rqCellId = GeneralFunctions.ArrayCellId("W_113");
                int[] over_0_Rq = GeneralFunctions.ArrayCellId("R_114");
                int[] over_1Month_Rq = GeneralFunctions.ArrayCellId("R_115");
                int[] over_0_W = GeneralFunctions.ArrayCellId("W_114");
                int[] over_1Month_W = GeneralFunctions.ArrayCellId("W_115");

                // Same lock and formula rule as CellClick_0, triggered when R113 itself changes.
                if (iRow - 1 == arrCellId[1] && iCol - 1 == arrCellId[0])
                {
                    double over_0_Value_Rq = ConvertHelpers.ConvertToDouble(sheet.Cells[over_0_Rq[1], over_0_Rq[0]].Value);
                    double over_1Month_Value_Rq = ConvertHelpers.ConvertToDouble(sheet.Cells[over_1Month_Rq[1], over_1Month_Rq[0]].Value);
                    double over_0_Value_W = ConvertHelpers.ConvertToDouble(sheet.Cells[over_0_W[1], over_0_W[0]].Value);
                    double over_1Month_Value_W = ConvertHelpers.ConvertToDouble(sheet.Cells[over_1Month_W[1], over_1Month_W[0]].Value);
                    if (over_0_Value_Rq == 0 && over_1Month_Value_Rq == 0)
                    {
                        sheet.Cells[arrCellId[1], arrCellId[0]].Locked = false;
                        sheet.Cells[arrCellId[1], arrCellId[0]].ResetFormula();
                    }
                    else
                    {
                        sheet.Cells[arrCellId[1], arrCellId[0]].Locked = true;
                        sheet.Cells[arrCellId[1], arrCellId[0]].Formula = "R114+R115";
                    }

                    if (over_0_Value_W == 0 && over_1Month_Value_W == 0)
                    {
                        sheet.Cells[rqCellId[1], rqCellId[0]].Locked = false;
                        sheet.Cells[rqCellId[1], rqCellId[0]].ResetFormula();
                    }
                    else
                    {
                        sheet.Cells[rqCellId[1], rqCellId[0]].Locked = true;
                        sheet.Cells[rqCellId[1], rqCellId[0]].Formula = "W114+W115";
                    }
                }


                // Builds the active cell's name as column letters followed directly by the
                // one-based row, with no underscore.
                string spreadColRow = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                if (spreadColRow == "R" + colCheckDauKy[0] || spreadColRow == "R" + colCheckDauKy[1])
                {
                }
                //Cot bien dong luon so duong cac the hien so am dang ngoac
                string idListAutoNegative = "R_45;W_45;R_48;W_48;R_52;W_52;R_55;W_55;R_59;W_59;R_65;W_65;R_69;W_69;R_72;W_72;R_75;W_75;R_78;W_78;R_85;W_85;R_107;W_107";
                // Cells are read and written through ActiveSheet, so the sign rule applies only
                // while sheet 0 is the active sheet.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // The id has the form letters, underscore, one-based row, like the ids in the
                    // list. The test is a substring search in the semicolon-separated text. Only a
                    // positive value is flipped: 500 becomes -500, while -500 and 0 are left
                    // unchanged.
                    string strId = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                    if (idListAutoNegative.IndexOf(strId) >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value =
                            ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string dbValue = "I###+R###";

                if (iCol == HTKKFile.ColumnLettersToIndex("I"))
                {
                    winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = dbValue.Replace("###", iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion
        #region CellEditchange
        /// <summary>
        /// Leaves the sheet as it is; a failure would be logged and rethrown.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion

        #region getSoKyTruoc
        /// <summary>
        /// Lay bao cao nam truoc
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo
            HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            // Copies figures from an earlier saved data file into one sheet. When isCheckLayDl is
            // true and the chosen file exists, values from the source column go to the total
            // column and, unless isReadDataFile is true, also to the editable column. Otherwise
            // only the editable column is zeroed. For sheet 1 alone, a second pass does the same
            // from datafile[0] into columns S and N. Failures are logged and swallowed, so the
            // calling click handler carries on.
            try
            {
                // The list holds the built name, the same-period match and the prior-year match,
                // in that order.
                List<string> datafile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string psQuy = datafile[0];
                string psQuyCungKy = datafile[1];
                string keTruocPath = datafile[2];
                // Sheet 0 reads datafile[2]. Sheets 1 to 3 switch to datafile[0] below.
                string path = keTruocPath;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colIndexPsNoCkQuyTruoc = 0;
                int colIndexPsNoNayNamTruoc = 0;
                int colIndexPsNoLuyKe = 0;
                int colIndexPsCoCkQuyTruoc = 0;
                int colIndexPsCoCkNayQuyTruoc = 0;
                int colIndexPsCoLuyKe = 0;
                int colIndexPsCoCkQuyNayNamTruocThanhNo = 0;
                int colIndexPsCoCkQuyNayNamTruocThanhNo2 = 0;

                string msgDifferent = "";

                //Bang BCTCDN_49_DN_NCKT | BCTC_NH_49_DN_NCNH | BCTC_CTCK_49_DN_CTCK
                if (sheetIndex == 0)
                {
                    // ColumnLettersToIndex is one-based here: template ColIndex values are
                    // compared with it as it is, and every cell write subtracts one. R is read
                    // from the old file, and AC and W are written.
                    colIndexPsNoCkQuyTruoc = HTKKFile.ColumnLettersToIndex("R");
                    colIndexPsNoNayNamTruoc = HTKKFile.ColumnLettersToIndex("W");
                    colIndexPsNoLuyKe = HTKKFile.ColumnLettersToIndex("AC");
                }
                if (sheetIndex == 2 || sheetIndex == 3)
                {
                    path = psQuy;
                    colIndexPsNoCkQuyTruoc = HTKKFile.ColumnLettersToIndex("R");
                    colIndexPsNoNayNamTruoc = HTKKFile.ColumnLettersToIndex("W");
                    colIndexPsNoLuyKe = HTKKFile.ColumnLettersToIndex("AC");
                }
                //Bang PHU LUC 01-2 BCTCDN_49_01-2_DN_NCKT | PHU LUC 01-5 BCTCDN_49_01-5_DN_NCKT
                if (sheetIndex == 1)
                {
                    path = psQuy;

                    colIndexPsNoCkQuyTruoc = HTKKFile.ColumnLettersToIndex("I");
                    colIndexPsNoNayNamTruoc = HTKKFile.ColumnLettersToIndex("J");
                    colIndexPsNoLuyKe = HTKKFile.ColumnLettersToIndex("P");

                    colIndexPsCoCkQuyTruoc = HTKKFile.ColumnLettersToIndex("M");
                    colIndexPsCoCkQuyNayNamTruocThanhNo = HTKKFile.ColumnLettersToIndex("R");

                    colIndexPsCoCkNayQuyTruoc = HTKKFile.ColumnLettersToIndex("N");
                    colIndexPsCoLuyKe = HTKKFile.ColumnLettersToIndex("S");
                    msgDifferent = "I###+R###";
                }

                HTKKCMCSheetInfo sheetInfoOld;
                #region No CK QT | No Luy Ke
                // When the flag is false, the file is not read even if it exists, and the else
                // branch zeroes the editable column instead.
                if (File.Exists(path) && isCheckLayDl)
                {
                    sheetInfoOld = new HTKKCMCSheetInfo();
                    sheetInfoOld.GetDetailSheetInfo(path);
                    // The loop starts at 1, so entry 0 of StaticCells is never copied.
                    for (int i = 1; i < sheetInfoOld.StaticCells.Count; i++)
                    {
                        if (sheetInfoOld.StaticCells[i].CellTemplate.ColIndex == colIndexPsNoCkQuyTruoc)
                        {
                            int rowIndex = sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1;
                            // Entries after position 221 of the old file's StaticCells are written
                            // two rows below their template row. For example, position 230 with
                            // RowIndex 180 goes to zero-based row 181, which is row 182 on screen.
                            if (i > 221)
                            {
                                rowIndex = sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1 + 2;
                            }
                            sheet.Cells[rowIndex, colIndexPsNoLuyKe - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[i].Value);
                            if (!isReadDataFile)
                            {
                                sheet.Cells[rowIndex, colIndexPsNoNayNamTruoc - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[i].Value);
                            }
                        }
                    }
                }
                else
                {
                    // Rows come from the current declaration's own template. Only the editable
                    // column is zeroed; the total column keeps whatever it held before.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colIndexPsNoCkQuyTruoc)
                        {
                            if (!isReadDataFile)
                            {
                                sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colIndexPsNoNayNamTruoc - 1].Value = 0;
                            }
                        }
                    }
                }
                #endregion

                #region Co CK QN | Co Luy Ke
                // This pass does not depend on isCheckLayDl, and its loops touch cells only when
                // sheetIndex is 1.
                if (File.Exists(psQuy))
                {
                    sheetInfoOld = new HTKKCMCSheetInfo();
                    sheetInfoOld.GetDetailSheetInfo(psQuy);
                    for (int i = 1; i < sheetInfoOld.StaticCells.Count; i++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (sheetInfoOld.StaticCells[i].CellTemplate.ColIndex == colIndexPsCoCkQuyTruoc)
                            {
                                sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colIndexPsCoLuyKe - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colIndexPsCoCkNayQuyTruoc - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no file at datafile[0], N is zeroed on each template row whose column
                    // is M, again only for sheet 1 and only when isReadDataFile is false.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colIndexPsCoCkQuyTruoc)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colIndexPsCoCkNayQuyTruoc - 1].Value = 0;
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region getPathDataFileOld
        /// <summary>
        /// Builds three candidate paths for one sheet's earlier data file. Entry [0] is a
        /// constructed name. Entry [1] is filled by the search for sheets 1 to 3. Entry [2] is
        /// filled by the search for sheet 0. Any entry whose search finds nothing keeps the base
        /// path. If an exception occurs it is logged and the list comes back empty, so the callers'
        /// indexing throws inside their own catch blocks.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> res = new List<string>();
            try
            {
                // The base path joins DATAFILES, TTinChung.mst and the sheet's DataFile with
                // backslashes. The search directory below uses HeaderInfo.mst instead.
                string psExists = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string psQuy = psExists;
                string psQuyCungKy = psExists;
                string peroidBefore = "";
                string perForBefore = "";
                // Without both period dates, all three entries are the plain current path.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay)
                    || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    res.Add(psExists);
                    res.Add(psQuyCungKy);
                    res.Add(psQuy);
                    return res;
                }
                else
                {
                    // Joins the day text and the month text exactly as written with the year minus
                    // one, with no separators: "DD/MM/YYYY" gives "DDMM" followed by the previous
                    // year. TuNgay needs at least three slash parts, or the index throws and an
                    // empty list is returned.
                    peroidBefore = PeriodInfo.TuNgay.Split('/')[0]
                        + PeriodInfo.TuNgay.Split('/')[1]
                        + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) -
                             1);

                    perForBefore = PeriodInfo.DenNgay.Split('/')[0]
                        + PeriodInfo.DenNgay.Split('/')[1]
                        + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) -
                             1);
                }

                string dirPath = HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst;
                DirectoryInfo di = new DirectoryInfo(dirPath);
                if (sheetIndex == 0)
                {
                    // The constructed name appends _Q0, the quarter, the previous year, both
                    // period texts and the XML version with dots and underscores removed, then
                    // .xml. With Quy 2 it starts _Q02, followed by Nam minus one.
                    psExists = psExists + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1)
                       + "_" + peroidBefore + "_" + perForBefore + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    // Sheet 0 looks for a file name that contains DataFile without _DD and _TL,
                    // followed by an underscore, the previous year and another underscore. The
                    // first such name in GetFiles order becomes entry [2].
                    string idxDataFile = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_DD", "").Replace("_TL", "")
                                        + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_";
                    if (di.Exists)
                    {
                        FileInfo[] files = di.GetFiles();
                        if (files.Length > 0)
                        {
                            foreach (FileInfo s in files)
                            {
                                //Kiem tra cung ten khai bao XML
                                if (s.Name.Contains(idxDataFile))
                                {
                                    psQuy = dirPath + "\\" + s.Name;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (sheetIndex == 1 || sheetIndex == 2 || sheetIndex == 3)
                {
                    psExists = psExists + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1)
                               + "_" + peroidBefore + "_" + perForBefore + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    // Steps back one quarter: quarter 1 of year N becomes quarter 4 of N-1, and
                    // any other quarter q becomes q-1 of the same year.
                    int quy = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    int namTaiChinh = GeneralFunctions.GetNgayDauQuy(quy, nam, 1, 1).Month;

                    // listQuyNam is looked up by the stepped-back quarter as a string. A missing
                    // key leaves namCu null.
                    Dictionary<string, string> listQuyNam = GeneralFunctions.GetQuyNamByThangNam(namTaiChinh, nam, HeaderInfo.NgayBatDauNamTaiChinh);
                    if (quy == 1)
                    {
                        quy = 4;
                        nam--;
                    }
                    else
                    {
                        quy--;
                    }

                    string namCu = "";
                    listQuyNam.TryGetValue(quy.ToString(), out namCu);
                    // The search runs only when the year stored for that quarter equals the
                    // stepped-back year. The first file whose name contains DataFile, _Q0, the
                    // quarter and namCu, and also the version tail, becomes entry [1].
                    if (nam == ConvertHelpers.ConvertToInt(namCu, 0))
                    {
                        string thueTndn = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + (quy) + namCu;
                        string tail = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                        if (di.Exists)
                        {
                            FileInfo[] files = di.GetFiles();
                            if (files.Length > 0)
                            {
                                foreach (FileInfo s in files)
                                {
                                    //Kiem tra cung ten khai bao XML
                                    if (s.Name.Contains(thueTndn) && s.Name.Contains(tail))
                                    {
                                        psQuyCungKy = dirPath + "\\" + s.Name;
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }


                // Entries are added in the same order as the early return above, so callers can
                // index them the same way on either path.
                res.Add(psExists);
                res.Add(psQuyCungKy);
                res.Add(psQuy);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            return res;
        }
        #endregion
        #region checkSoNamTruoc
        /// <summary>
        /// Kiểm tra Báo cáo năm trước Đúng - Sai
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo
            HeaderInfo, int sheetIndex, bool isCheck)
        {
            // Compares each unlocked editable cell with the value getSoKyTruoc left in the
            // matching column of the same row, then flags it or calls RemoveValidate. Only sheet
            // cells are read, so the comparison columns must already hold the copied figures. With
            // isCheck false every compared cell is cleared. idx records whether any cell was
            // flagged and decides the tab colour at the end. Errors are logged and not rethrown.
            try
            {
                int idx = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                List<string> datafile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string keTruocPath = datafile[2];
                int colIndexPsNoCkQuyTruoc = 0;
                int colIndexPsNoNayNamTruoc = 0;
                int colIndexPsNoLuyKe = 0;
                int colIndexPsCoCkQuyTruoc = 0;
                int colIndexPsCoCkQuyNayNamTruoc = 0;
                int colIndexPsCoCkQuyNayNamTruoc2 = 0;
                int colIndexPsCoCkNayQuyTruoc = 0;
                int colIndexPsCoLuyKe = 0;
                //Bang BCTCDN_49_DN_NCKT | BCTC_NH_49_DN_NCNH | BCTC_CTCK_49_DN_CTCK
                if (sheetIndex == 0)
                {
                    colIndexPsNoCkQuyTruoc = HTKKFile.ColumnLettersToIndex("R");
                    colIndexPsNoNayNamTruoc = HTKKFile.ColumnLettersToIndex("W");
                    colIndexPsNoLuyKe = HTKKFile.ColumnLettersToIndex("AC");
                }
                if (sheetIndex == 2 || sheetIndex == 3)
                {
                    colIndexPsNoCkQuyTruoc = HTKKFile.ColumnLettersToIndex("R");
                    colIndexPsNoNayNamTruoc = HTKKFile.ColumnLettersToIndex("W");
                    colIndexPsNoLuyKe = HTKKFile.ColumnLettersToIndex("AC");
                }
                //Bang PHU LUC 01-2 BCTCDN_49_01-2_DN_NCKT | PHU LUC 01-5 BCTCDN_49_01-5_DN_NCKT
                if (sheetIndex == 1)
                {
                    // Sheet 1 compares against datafile[0], the same file getSoKyTruoc reads for
                    // it. The other sheets use datafile[2].
                    keTruocPath = datafile[0];
                    colIndexPsNoCkQuyTruoc = HTKKFile.ColumnLettersToIndex("I");
                    colIndexPsNoNayNamTruoc = HTKKFile.ColumnLettersToIndex("J");
                    colIndexPsNoLuyKe = HTKKFile.ColumnLettersToIndex("P");

                    colIndexPsCoCkQuyTruoc = HTKKFile.ColumnLettersToIndex("M");
                    colIndexPsCoCkQuyNayNamTruoc = HTKKFile.ColumnLettersToIndex("Q");

                    colIndexPsCoCkQuyNayNamTruoc2 = HTKKFile.ColumnLettersToIndex("R");
                    colIndexPsCoCkNayQuyTruoc = HTKKFile.ColumnLettersToIndex("N");
                    colIndexPsCoLuyKe = HTKKFile.ColumnLettersToIndex("S");
                }

                #region Set Background for ChiSo
                // Two texts from column E of the last sheet, at zero-based rows 47 and 52, are
                // passed unchanged to SetNodeBackGroundYellow: the first for the W and N checks,
                // the second for the M check.
                string checkVon = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string hankCheSoDu = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                #endregion

                HTKKCMCSheetInfo sheetInfoOld = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int i = 1; i < sheetInfoOld.StaticCells.Count; i++)
                {
                    #region No CK QT | No Luy Ke | Co CK QN | Co Luy Ke

                    // First check: W (J on sheet 1) against AC (P), only while the earlier file
                    // exists. A difference with isCheck true flags the cell and sets idx to 1,
                    // unless the cell is already pink, in which case it is neither flagged nor
                    // cleared. Equal values, or isCheck false, call RemoveValidate. Example: W =
                    // 100 and AC = 90 flags W; W = 90 clears it.
                    if (File.Exists(keTruocPath))
                    {
                        if (sheetInfoOld.StaticCells[i].CellTemplate.ColIndex == colIndexPsNoNayNamTruoc
                            && !sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1
                                , colIndexPsNoNayNamTruoc - 1].Locked)
                        {
                            // GetValueCustom takes a one-based row and column, so RowIndex and the
                            // column index are passed without the minus one used for Cells.
                            string currValue = GeneralFunctions.GetValueCustom(sheet, sheetInfoOld.StaticCells[i].CellTemplate.RowIndex, colIndexPsNoNayNamTruoc, "NumberCellType");
                            object oldValue = sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colIndexPsNoLuyKe - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(currValue) != ConvertHelpers.ConvertToDouble(oldValue) && isCheck)
                            {
                                if (sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colIndexPsNoNayNamTruoc - 1].BackColor != Color.Pink)
                                {
                                    idx = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1
                                        , colIndexPsNoNayNamTruoc - 1, checkVon);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1
                                        , colIndexPsNoNayNamTruoc - 1, false);
                            }
                        }
                    }
                    // Second check: N against S, while datafile[0] exists. On sheets 0, 2 and 3
                    // this column index stays 0, so only a template cell with ColIndex 0 could
                    // match.
                    if (File.Exists(datafile[0]))
                    {
                        if (sheetInfoOld.StaticCells[i].CellTemplate.ColIndex == colIndexPsCoCkNayQuyTruoc
                            && !sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1
                                , colIndexPsCoCkNayQuyTruoc - 1].Locked)
                        {

                            string currValue = GeneralFunctions.GetValueCustom(sheet, sheetInfoOld.StaticCells[i].CellTemplate.RowIndex, colIndexPsCoCkNayQuyTruoc, "NumberCellType");
                            object oldValue = sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colIndexPsCoLuyKe - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(currValue) != ConvertHelpers.ConvertToDouble(oldValue) && isCheck)
                            {
                                if (sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colIndexPsCoCkNayQuyTruoc - 1].BackColor != Color.Pink)
                                {
                                    idx = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1
                                        , colIndexPsCoCkNayQuyTruoc - 1, checkVon);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1
                                        , colIndexPsCoCkNayQuyTruoc - 1, false);
                            }
                        }
                    }

                    // Third check, sheet 1 only: M against R, while datafile[1] exists. Flagged
                    // cells receive the second text taken from the last sheet.
                    if (File.Exists(datafile[1]) && sheetIndex == 1)
                    {
                        if (sheetInfoOld.StaticCells[i].CellTemplate.ColIndex == colIndexPsCoCkQuyTruoc
                            && !sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1
                                , colIndexPsNoNayNamTruoc - 1].Locked)
                        {

                            string currValue = GeneralFunctions.GetValueCustom(sheet, sheetInfoOld.StaticCells[i].CellTemplate.RowIndex, colIndexPsCoCkQuyTruoc, "NumberCellType");
                            object oldValue = sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colIndexPsCoCkQuyNayNamTruoc2 - 1].Value;
                            if (ConvertHelpers.ConvertToDouble(currValue) != ConvertHelpers.ConvertToDouble(oldValue) && isCheck)
                            {
                                if (sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colIndexPsCoCkQuyTruoc - 1].BackColor != Color.Pink)
                                {
                                    idx = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1
                                        , colIndexPsCoCkQuyTruoc - 1, hankCheSoDu);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1
                                        , colIndexPsCoCkQuyTruoc - 1, false);
                            }
                        }
                    }
                    #endregion
                }
                // idx is set only to 0 or 1 in this method, so the pink tests never apply. With
                // idx 1 a yellow tab stays yellow, a white tab turns yellow, and pink or any other
                // colour stays. With idx 0 the tab turns white whatever colour it had.
                if (idx == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                if (idx == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;
                if (idx == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (idx == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                {
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                }
                else if (idx == 0)
                {
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region FinishImportXML
        /// <summary>
        /// After an XML import, copies the declaration period start and end from TTinChung into S30
        /// and U30 of sheet 0 unchanged. As elsewhere, index 1 of ArrayCellId is the row and index
        /// 0 is the column. Errors are logged and rethrown.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];

                //Ky khai bao cao (Tu ngay - Den ngay)
                sheet.Cells[GeneralFunctions.ArrayCellId("S_30")[1], GeneralFunctions.ArrayCellId("S_30")[0]].Value = TTinChung.kyKKhaiTuNgay;
                sheet.Cells[GeneralFunctions.ArrayCellId("U_30")[1], GeneralFunctions.ArrayCellId("U_30")[0]].Value = TTinChung.kyKKhaiDenNgay;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Begin and end rows of two adjacent ranges, 53 to 171 and 172 to 249; the ranges meet
        /// with no gap and no overlap.
        /// </summary>
        private int rowBeginLT = 53;
        private int rowEndLT = 171;

        private int rowBeginKLT = 172;
        private int rowEndKLT = 249;

        /// <summary>
        /// The same two ranges, except that the first one starts one row later, at 54.
        /// </summary>
        private int rowBeginLTExp = 54;
        private int rowEndLTExp = 171;

        private int rowBeginKLTExp = 172;
        private int rowEndKLTExp = 249;

        /// <summary>
        /// A separate HTKKCMCToKhaiInfo is created with the parameterless constructor for each
        /// instance of this class.
        /// </summary>
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
    }
}
