/*
 * Drives a multi-sheet FarPoint spreadsheet form for a financial report. Its hooks rewrite
 * exported XML, react to cell edits and button clicks, and check entered figures against values
 * saved in earlier data files. Button handlers call getSoKyTruoc, which loads saved sheets and
 * copies their values into reference and entry columns. Validators call checkSoNamTruoc, which
 * compares those columns cell by cell and marks differences yellow. Both get a three-entry path
 * list from getPathDataFileOld, built under HTKKConfig.DATAFILES from the period info and matched
 * against file names on disk. Yellow is only applied to a white tab, so it does not replace pink.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
    public class FinancialReportTt200Form
    {
        private int rowBeginLT = 53; // the first row has data
        private int rowEndLT = 171; // the last row
        private int rowBeginKLT = 172; // the first row has data
        private int rowEndKLT = 249; // the last row

        private int rowBeginLTExp = 54; // the first row has data
        private int rowEndLTExp = 171; // the last row
        private int rowBeginKLTExp = 172; // the first row has data
        private int rowEndKLTExp = 249; // the last row
        #region Private Variables
        HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
        #endregion

        #region Methods: Exports data from storage file to XML
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex)
            {
                // Public methods in this class log through HTKKFile.Log under their own method
                // name and then rethrow. The private helpers getSoKyTruoc, getPathDataFileOld and
                // checkSoNamTruoc only log, so their callers carry on after a failure.
                HTKKFile
                    .Log(MethodBase
                        .GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Converts the ngayLap value under PL_KQHDSXKD/PhanKy in the export tree in place, from
        /// slash-separated day/month/year text to year-month-day. No other node is touched.
        /// </summary>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
            {
                try
                {
                //update ngay thang nam
                // get node
                XmlNode ngayLapNode = xmlNode.SelectSingleNode("PL_KQHDSXKD/PhanKy/ngayLap");
                // SelectSingleNode returns null when the path has no match, so a tree without this
                // node passes through unchanged.
                if (ngayLapNode != null)
                {
                    string ngayLap = ngayLapNode.InnerText;
                    // Values shorter than 8 characters, or without three '/'-separated parts, are
                    // written out unchanged.
                    string[] parts = ngayLap.Split('/');
                    // Both tests must hold. "5/6/21" splits into three parts but is only 6
                    // characters long, so it is kept. Text already in year-month-day form has no
                    // '/' and fails the part count.
                    if (ngayLap.Length >= 8 && parts.Length == 3)
                    {
                        // The stored date is split on '/': the third part becomes the year,
                        // the second the month and the first the day, each padded to two
                        // digits. For example "1/3/2024" becomes "2024-03-01". Shorter text is
                        // left as it is.
                        ngayLapNode.InnerText = parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0');
                    }
                }
            }
            catch (Exception ex)
                {
                    HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                    throw ex;
                }
            }
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile
                    .Log(MethodBase
                        .GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void ExportXML_3(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile
                    .Log(MethodBase
                        .GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Methods: Autobind data

        /// <summary>
        /// Prepares sheet 0 after binding. It unlocks the row-151 cells in columns R and W when
        /// rows 152 and 153 add up to zero in that column, and it reads the D_52 flag cell.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];
                SheetView sheetAsset = winFpSpread.Sheets[0];
                // These row numbers are 1-based. Subtracting 1 gives the 0-based index the sheet
                // uses, and subtracting 2 addresses the row just above the first checked row.
                int[] checkRows = new int[2] { 152, 153 };

                /** Unlock the cell above when both rows are zero */
                double firstR =
                    ConvertHelpers.ConvertToDouble(sheetAsset.Cells[checkRows[0] - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value);
                double secondR = ConvertHelpers.ConvertToDouble(sheetAsset.Cells[checkRows[1] - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value);
                // The test is on the sum, not on each value, so 300 and -300 also add up to 0 and
                // unlock the cell. A nonzero sum does not relock it; this method only ever
                // unlocks.
                if ((firstR + secondR) == 0.0)
                {
                    sheetAsset.Cells[checkRows[0] - 2, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                }

                double firstW =
                    ConvertHelpers.ConvertToDouble(sheetAsset.Cells[checkRows[0] - 1, HTKKFile.ColumnLettersToIndex("W") - 1].Value);
                double secondW = ConvertHelpers.ConvertToDouble(sheetAsset.Cells[checkRows[1] - 1, HTKKFile.ColumnLettersToIndex("W") - 1].Value);
                if ((firstW + secondW) == 0.0)
                {
                    sheetAsset.Cells[checkRows[0] - 2, HTKKFile.ColumnLettersToIndex("W") - 1].Locked = false;
                }

                #region Auto bind data
                // ArrayCellId yields the 0-based column in ID[0] and the 0-based row in ID[1].
                // GetValueCustom takes a 1-based row then a 1-based column, hence the +1 on each,
                // matching checkSoNamTruoc where it receives a 1-based RowIndex.
                int[] ID = GeneralFunctions.ArrayCellId("D_52");
                string CellDK = GeneralFunctions.GetValueCustom(sheetAsset, ID[1] + 1, ID[0] + 1, "2");
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same pattern as AutoBindData_0 for sheet 1: it reads flag cell B_17 and changes nothing
        /// on the sheet.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[1];
                SheetView sheetAsset = winFpSpread.Sheets[1];

                #region Auto checkbox

                int[] ID = GeneralFunctions.ArrayCellId("B_17");
                string CellDK = GeneralFunctions.GetValueCustom(sheetAsset, ID[1] + 1, ID[0] + 1, "2");
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sheet 2 version: it reads flag cell C_38 without changing the sheet.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[2];
                SheetView sheetAsset = winFpSpread.Sheets[2];

                #region Auto checkbox

                int[] ID = GeneralFunctions.ArrayCellId("C_38");
                string CellDK = GeneralFunctions.GetValueCustom(sheetAsset, ID[1] + 1, ID[0] + 1, "2");

                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Methods: Valdiate cancel action

        /// <summary>
        /// Runs the per-sheet validators, then applies the caller's levelWarning map, keyed by tab
        /// index, to the tab colors. Because the map is applied last, a level 0 entry resets a tab
        /// to white even after a validator has marked it.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                // Sheet 0 is validated unconditionally; sheets 1 and 2 only when their sheet info
                // entry is not null.
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                /** Color the tab */
                int So_Sheet, level;

                // Level 2 turns the tab pink. Level 1 turns it yellow only if it is still white,
                // so a pink tab stays pink. Level 0 forces white, and any other level leaves the
                // tab as it is.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    So_Sheet = item.Key;
                    level = item.Value;
                    if (level == 2 && winFpSpread.TabStrip[So_Sheet].BackColor != Color.Pink)
                        winFpSpread.TabStrip[So_Sheet].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[So_Sheet].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[So_Sheet].BackColor = Color.Yellow;
                    }

                    else if (level == 0)
                    {
                        winFpSpread.TabStrip[So_Sheet].BackColor = Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates sheet 0 against the saved prior-year figures, then normalises its tab color.
        /// After checkSoNamTruoc, a yellow tab stays yellow and any other color, pink included, is
        /// set back to white.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
          HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int So_Sheet = 0; int Back_Sheet = 0;
                SheetView sheetAsset = winFpSpread.Sheets[So_Sheet];

                #region Auto check box
                /** So lieu ky truoc */
                int column_ChitieuCK = HTKKFile.ColumnLettersToIndex("AC");
                int column_DN_soChiTietTieuthuDacbiet = HTKKFile.ColumnLettersToIndex("W");
                int column_DN_soChiTietBaoHiemThatNghiep = HTKKFile.ColumnLettersToIndex("O");

                int indexRow = 38;
                string nameUnit = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[indexRow + 6, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                int[] ID = GeneralFunctions.ArrayCellId("D_52");
                // Convert.ToBoolean accepts only "True" or "False" text, in any case and with
                // surrounding spaces allowed, and returns false for null. Any other text throws
                // FormatException, which the catch below logs and rethrows.
                string CellDK = GeneralFunctions.GetValueCustom(sheetAsset, ID[1] + 1, ID[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, So_Sheet, Convert.ToBoolean(CellDK));
                // checkSoNamTruoc turns a white tab yellow when it marks a mismatch, so the tab
                // color is read back here as its result.
                if (winFpSpread.TabStrip[So_Sheet].BackColor == Color.Yellow)
                    Back_Sheet = 1;
                #endregion

                /** Check legal */
                if (Back_Sheet == 2 && winFpSpread.TabStrip[So_Sheet].BackColor != Color.Pink)
                    winFpSpread.TabStrip[So_Sheet].BackColor = Color.Pink;
                else if (Back_Sheet == 1 && winFpSpread.TabStrip[So_Sheet].BackColor == Color.White)
                    winFpSpread.TabStrip[So_Sheet].BackColor = Color.Yellow;
                else if (Back_Sheet == 0)
                {
                    winFpSpread.TabStrip[So_Sheet].BackColor = Color.White;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates sheet 1 against the saved figures. Unlike Validate_0 it does not reset the tab
        /// to white afterwards, so a color set earlier stays.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
          HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int So_Sheet = 1;
                SheetView sheetAsset = winFpSpread.Sheets[So_Sheet];
                int[] ID = GeneralFunctions.ArrayCellId("B_17");
                // The flag is read before the check, so an unset flag makes checkSoNamTruoc remove
                // highlights on the compared cells instead of adding them.
                string CellDK = GeneralFunctions.GetValueCustom(sheetAsset, ID[1] + 1, ID[0] + 1, "2");
                #region Auto check box

                /** Validate*/
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, So_Sheet, Convert.ToBoolean(CellDK));

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates sheet 2 the same way, using flag cell C_38.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int So_Sheet = 2;
                SheetView sheetAsset = winFpSpread.Sheets[So_Sheet];

                #region Auto check box

                int[] ID = GeneralFunctions.ArrayCellId("C_38");
                string CellDK = GeneralFunctions.GetValueCustom(sheetAsset, ID[1] + 1, ID[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, So_Sheet, Convert.ToBoolean(CellDK));

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Methods: Custom event button click

        /// <summary>
        /// Reacts to a click on sheet 0's flag cell D_52 by reloading prior-period figures; clicks
        /// on any other cell do nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetAsset = winFpSpread.Sheets[0];
                int[] ID = GeneralFunctions.ArrayCellId("D_52");
                string CellDK = GeneralFunctions.GetValueCustom(sheetAsset, ID[1] + 1, ID[0] + 1, "2");
                // idxRow and idxCol are compared with ArrayCellId's 0-based values, so the caller
                // must pass 0-based indices.
                if (idxCol == ID[0] && idxRow == ID[1])
                {
                    // isReadDataFile is false, so getSoKyTruoc fills the editable prior column as
                    // well as the reference column. When the flag is set and the file exists,
                    // values are copied; otherwise the editable column is zeroed.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0,
                        false, Convert.ToBoolean(CellDK), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same click handling for sheet 1 and its flag cell B_17.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetAsset = winFpSpread.Sheets[1];
                int[] ID = GeneralFunctions.ArrayCellId("B_17");
                string CellDK = GeneralFunctions.GetValueCustom(sheetAsset, ID[1] + 1, ID[0] + 1, "2");
                if (idxCol == ID[0] && idxRow == ID[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1,
                        false, Convert.ToBoolean(CellDK), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same click handling for sheet 2 and its flag cell C_38.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetAsset = winFpSpread.Sheets[2];
                int[] ID = GeneralFunctions.ArrayCellId("C_38");
                string CellDK = GeneralFunctions.GetValueCustom(sheetAsset, ID[1] + 1, ID[0] + 1, "2");
                if (idxCol == ID[0] && idxRow == ID[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2,
                        false, Convert.ToBoolean(CellDK), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Methods: Cell change

        /// <summary>
        /// Forces the listed sheet 0 cells to hold non-positive numbers: after an edit, a positive
        /// value in one of them is multiplied by -1.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetAsset = winFpSpread.Sheets[0];
                int column_ThuyetMinh = HTKKFile.ColumnLettersToIndex("R") - 1;
                int column_LuyKe = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] sheetXuat = new int[2];
                string activeCell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                /** Auto change to negative */
                string id = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_157;W_157";
                string id1 = "I_40;J_40;I_41;J_41";
                // The change applies only while sheet 0 is active, and the cell is read and
                // written through ActiveSheet.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // iCol and iRow are 1-based here, and the key has the same letter_row shape as
                    // the entries in id. For example, column 18, row 62 gives "R_62".
                    string nowActiveCell = HTKKFile.ColumnIndexToLetters((Int32)iCol) + "_" + iRow;
                    // Wrapping both the list and the key in ';' makes the match whole-token, so
                    // ";R_6;" is not found inside ";R_62;". Entering 500 in R_62 stores -500;
                    // entering -500 or 0 leaves the value as typed.
                    if ((";" + id + ";").IndexOf(";" + nowActiveCell + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(Int32)iRow - 1, (Int32)iCol - 1].Value) > 0)
                        winFpSpread.ActiveSheet.Cells[(Int32)iRow - 1, (Int32)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(Int32)iRow - 1, (Int32)iCol - 1].Value) * -1;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The ### placeholder is replaced with the 1-based row number, so row 20 gets
                // "I20+O20". This is also why the formula cell is addressed at iRow - 1.
                string tongChiTieu = "I###+O###";
                // Cong dong
                if ((int)iCol == HTKKFile.ColumnLettersToIndex("I"))
                {
                    winFpSpread.ActiveSheet.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Formula = tongChiTieu.Replace("###", iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Column R edits set that row's column AB formula to R plus AN, e.g. "R15+AN15" for row
        /// 15. These are the columns getSoKyTruoc assigns for sheet 2.
        /// </summary>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string tongChiTieu = "R###+AN###";
                // Cong dong
                if ((int)iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    winFpSpread.ActiveSheet.Cells[(Int32)iRow - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Formula = tongChiTieu.Replace("###", iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Methods: Cell EditChange

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
          HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {



            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Methods: Lấy dữ liệu quý trước
        /// <summary>
        /// Copies figures saved for an earlier period into sheet sheetIndex. Saved cells in the
        /// current-year column are selected, and each value goes to the reference column and,
        /// unless isReadDataFile is set, to the editable prior column of the same row. A second
        /// pass fills columns L/Q or AG/AP of sheets 1 and 2 from the prior-quarter file. Where a
        /// file is missing, or for the first pass the flag is unset, editable columns are set to 0
        /// instead.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex,
            bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // Entries are [0] the data path, [1] the prior-quarter file and [2] the prior-year
                // file. If getPathDataFileOld failed and returned fewer entries, this indexing
                // throws and is only logged below.
                List<string> pathDataFileOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string pathDataOld1 = pathDataFileOld[0];
                string pathDataOld2 = pathDataFileOld[1];
                string path = pathDataFileOld[2];
                /** Ke khai thue */
                string pathFilePrevious = path;
                string currMonth = "";
                SheetView sheet = winFpSpread.Sheets[sheetIndex];

                int column_ThuyetMinh = 0;

                int column_ThuyetMinhOld = 0;
                int column_ChiTieuTdTruoc = 0;
                int column_LuyKeDN = 0;
                int column_LuyKeTnCn = 0;
                int column_LyKeDau = 0;
                int column_LyKeCuoi = 0;
                int column_ChitieuNamNay = 0;
                string tongChiTieu = "";
                // Columns are 1-based indices. Sheet 0 reads from the prior-year file, while
                // sheets 1 and 2 read from the prior-quarter file. Columns left at 0 are not
                // reached for that sheet.
                if (sheetIndex == 0)
                {
                    column_ChitieuNamNay = HTKKFile.ColumnLettersToIndex("R");
                    column_ChiTieuTdTruoc = HTKKFile.ColumnLettersToIndex("W");
                    column_ThuyetMinh = HTKKFile.ColumnLettersToIndex("AI");
                }
                if (sheetIndex == 1)
                {
                    pathFilePrevious = pathDataOld1;
                    /** BCTT NCVaKTTC */
                    column_ChitieuNamNay = HTKKFile.ColumnLettersToIndex("I");
                    column_ChiTieuTdTruoc = HTKKFile.ColumnLettersToIndex("J");
                    column_ThuyetMinh = HTKKFile.ColumnLettersToIndex("N");
                    column_ThuyetMinhOld = HTKKFile.ColumnLettersToIndex("P");

                    column_LuyKeDN = HTKKFile.ColumnLettersToIndex("K");
                    column_LuyKeTnCn = HTKKFile.ColumnLettersToIndex("O");
                    column_LyKeDau = HTKKFile.ColumnLettersToIndex("L");
                    column_LyKeCuoi = HTKKFile.ColumnLettersToIndex("Q");
                    tongChiTieu = "I###+O###";
                }
                if (sheetIndex == 2)
                {
                    pathFilePrevious = pathDataOld1;
                    /** BCLCT truc tiep */
                    column_ChitieuNamNay = HTKKFile.ColumnLettersToIndex("R");
                    column_ChiTieuTdTruoc = HTKKFile.ColumnLettersToIndex("W");
                    column_ThuyetMinh = HTKKFile.ColumnLettersToIndex("AM");
                    column_ThuyetMinhOld = HTKKFile.ColumnLettersToIndex("AO");

                    column_LuyKeDN = HTKKFile.ColumnLettersToIndex("AB");
                    column_LuyKeTnCn = HTKKFile.ColumnLettersToIndex("AN");
                    column_LyKeDau = HTKKFile.ColumnLettersToIndex("AG");
                    column_LyKeCuoi = HTKKFile.ColumnLettersToIndex("AP");
                    tongChiTieu = "R###+AN###";
                }
                HTKKCMCSheetInfo infor;
                int oldMonth;
                /** Ke khai thue - Ky ke khai */
                if (File.Exists(pathFilePrevious) && isCheckLayDl)
                {
                    infor = new HTKKCMCSheetInfo();
                    infor.GetDetailSheetInfo(pathFilePrevious);

                    // The loop starts at index 1, so the first static cell is skipped; every
                    // StaticCells loop in this class starts the same way.
                    for (oldMonth = 1; oldMonth < infor.StaticCells.Count; oldMonth++)
                    {
                        if (infor.StaticCells[oldMonth].CellTemplate.ColIndex == column_ChitieuNamNay)
                        {
                            sheet.Cells[infor.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_ThuyetMinh - 1].Value
                            = ConvertHelpers.ConvertToDouble(infor.StaticCells[oldMonth].Value);
                            if (!isReadDataFile)
                            {
                                // Row 118 still gets its reference value above, but its editable
                                // prior cell is left as it is.
                                if (infor.StaticCells[oldMonth].CellTemplate.RowIndex == 118)
                                {
                                    continue;
                                }
                                sheet.Cells[infor.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_ChiTieuTdTruoc - 1].Value
                                    = ConvertHelpers.ConvertToDouble(infor.StaticCells[oldMonth].Value);
                            }
                        }
                    }
                }

                else
                {
                    // With no file or with the flag unset, the editable prior column is zeroed on
                    // every row whose template cell sits in the current-year column. Turning the
                    // flag off therefore clears loaded figures, while the reference column keeps
                    // its old values.
                    for (oldMonth = 1; oldMonth < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; oldMonth++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[oldMonth].CellTemplate.ColIndex == column_ChitieuNamNay)
                        {
                            if (!isReadDataFile)
                            {
                                sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_ChiTieuTdTruoc - 1].Value = 0;
                            }
                        }
                    }
                }

                /** Ke khai Luy ke */
                if (File.Exists(pathDataOld1))
                {
                    infor = new HTKKCMCSheetInfo();
                    infor.GetDetailSheetInfo(pathDataOld1);

                    for (oldMonth = 1; oldMonth < infor.StaticCells.Count; oldMonth++)
                    {
                        // For sheet 0 the file is loaded but nothing is written in this pass.
                        if ((sheetIndex == 1) || (sheetIndex == 2))
                        {
                            if (infor.StaticCells[oldMonth].CellTemplate.ColIndex == column_LuyKeDN)
                            {
                                // The saved value from column K on sheet 1, or AB on sheet 2, goes
                                // to reference column Q or AP. When filling, it also goes to
                                // editable column L or AG.
                                sheet.Cells[infor.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LyKeCuoi - 1].Value
                                    = ConvertHelpers.ConvertToDouble(infor.StaticCells[oldMonth].Value);
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[infor.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LyKeDau - 1].Value
                                        = ConvertHelpers.ConvertToDouble(infor.StaticCells[oldMonth].Value);
                                }
                            }
                        }
                    }
                }
                else
                {
                    for (oldMonth = 1; oldMonth < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; oldMonth++)
                    {
                        // Only sheet 1's column L is zeroed when the prior-quarter file is
                        // missing; sheet 2 keeps what it holds.
                        if (sheetIndex == 1)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[oldMonth].CellTemplate.ColIndex == column_LuyKeDN)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LyKeDau - 1].Value = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged and swallowed, so a sheet may be left partly filled.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Methods: SetFpSpreadExp color, font,...
        /// <summary>
        /// Styles the export spreadsheet. The loop skips the last sheet, and only sheet 0 changes:
        /// when the unit code is "VND", row 38 cells are cleared and cell O38 is greyed out and
        /// locked. Sheet 0 is made active at the end.
        /// </summary>
        public void SetFPSpreadExp(FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos, HTKKPeriodInfo PeriodInfo,
          HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKHeaderInfo HTKKHeaderInfo)
        {
            try
            {
                int sheetIndex = 0;

                // sheetInfos is indexed alongside the sheets, so it needs at least Sheets.Count -
                // 1 entries.
                for (sheetIndex = 0; sheetIndex < winFpExp.Sheets.Count - 1; sheetIndex++)
                {
                    SheetView sheetAsset = winFpExp.Sheets[sheetIndex];
                    HTKKCMCSheetInfo sheetInfo = sheetInfos[sheetIndex];
                    if (sheetIndex == 0)
                    {
                        if (PeriodInfo.DonViTinhMa == "VND")
                        {
                            // Row index 37 is row 38 on screen. Clearing L and O removes their
                            // text before O is hidden.
                            sheetAsset.Cells[37, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "";
                            sheetAsset.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Text = "";

                            Color CircleColor;
                            CircleColor = new Color();
                            // One light grey for background, text and bevel edges makes O38 blend
                            // into the sheet, and locking it stops edits. P, Q and R get only the
                            // matching border.
                            CircleColor = Color.FromArgb(240, 240, 240);
                            sheetAsset.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].BackColor = CircleColor;
                            sheetAsset.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].ForeColor = CircleColor;
                            sheetAsset.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Border = new FarPoint.Win.BevelBorder(FarPoint.Win.BevelBorderType.Lowered, CircleColor, CircleColor);
                            sheetAsset.Cells[37, HTKKFile.ColumnLettersToIndex("P") - 1].Border = new FarPoint.Win.BevelBorder(FarPoint.Win.BevelBorderType.Lowered, CircleColor, CircleColor);
                            sheetAsset.Cells[37, HTKKFile.ColumnLettersToIndex("Q") - 1].Border = new FarPoint.Win.BevelBorder(FarPoint.Win.BevelBorderType.Lowered, CircleColor, CircleColor);
                            sheetAsset.Cells[37, HTKKFile.ColumnLettersToIndex("R") - 1].Border = new FarPoint.Win.BevelBorder(FarPoint.Win.BevelBorderType.Lowered, CircleColor, CircleColor);

                            sheetAsset.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;

                        }
                    }
                }

                winFpExp.ActiveSheetIndex = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Private/Public Functions
        /// <summary>
        /// Builds the three paths used to find earlier figures. [0] is the current data path, with
        /// a prior-year quarter suffix appended for sheets 1 and 2. [1] is the matching
        /// prior-quarter file and [2] the matching prior-year file. Entries [1] and [2] stay the
        /// plain data path when no file is found.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<String> result = new List<string>();
            try
            {
                // The base path uses TTinChung.mst, while the directory searched below uses
                // HeaderInfo.mst.
                string pathData = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string pathDataOld1 = pathData;
                string pathDataOld2 = pathData;
                string currQuy = "";
                string currMonth = "";
                string lastMonth = "";

                // If either period date is empty, all three entries hold the current data path.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    result.Add(pathData);
                    result.Add(pathDataOld1);
                    result.Add(pathDataOld2);
                    return result;
                }
                /* Tìm thư mục lưu trữ kỳ trước */
                currMonth = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                lastMonth = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();

                string pathDatafile = HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst;
                DirectoryInfo dir = new DirectoryInfo(pathDatafile);

                // For sheet 0, the prior-year file is the first file whose name contains the data
                // file name without "_DD" and "_TL", then "_", the previous year and "_". For
                // example, "ABC_DD" with Nam 2021 looks for "ABC_2020_". GetFiles gives no
                // guaranteed order, so with several matches any one may be picked.
                if (sheetIndex == 0)
                {
                    string lastKy = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_DD", "").Replace("_TL", "") + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString()
                        + "_";
                    if (dir.Exists)
                    {
                        FileInfo[] dFiles = dir.GetFiles();
                        if (dFiles.Length > 0)
                        {
                            foreach (FileInfo fileTemp in dFiles)
                            {
                                if (fileTemp.Name.Contains(lastKy))
                                {
                                    pathDataOld2 = pathDatafile + "\\" + fileTemp.Name;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (sheetIndex == 1 || sheetIndex == 2)
                {
                    // For quarter 2 of 2021 and version "2.0.1", the appended text is "_Q022020_"
                    // + currMonth + "_" + lastMonth + "_201.xml".
                    pathData = pathData
                   + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString()
                   + "_" + currMonth + "_" + lastMonth + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                    // The previous quarter wraps at the year boundary: quarter 1 of 2021 becomes
                    // quarter 4 of 2020, and quarter 3 becomes quarter 2 of the same year.
                    int quyBC = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    int namBC = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);

                    Int32 dauQuyBC = GeneralFunctions.GetNgayDauQuy(quyBC, namBC, 1, 1).Month;
                    // The map is keyed by quarter number text and looked up for the previous
                    // quarter. It is built from the report quarter's first month, the report year
                    // and the fiscal year start.
                    Dictionary<string, string> dicQuyTheoThangField = GeneralFunctions.GetQuyNamByThangNam(dauQuyBC, namBC, HeaderInfo.NgayBatDauNamTaiChinh);

                    if (quyBC == 1)
                    {
                        quyBC = 4;
                        namBC -= 1;
                    }
                    else
                    {
                        quyBC -= 1;
                    }

                    string lastNam = "";
                    // If the previous quarter is not a key, TryGetValue leaves lastNam null.
                    dicQuyTheoThangField.TryGetValue(quyBC.ToString(), out lastNam);

                    #region Kiem tra ma no xem co phai la ky truoc hay khong

                    // A file is searched only when the map's value for the previous quarter equals
                    // the computed previous-quarter year; otherwise [1] stays the plain data path.
                    if (namBC == ConvertHelpers.ConvertToInt(lastNam, 0))
                    {
                        // The name must contain both "<DataFile>_Q0<quarter><year>" and the
                        // version without '.' and '_' plus ".xml". For quarter 4 of 2020 the first
                        // part ends in "_Q042020", and the first such file listed wins.
                        string lastKy = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + quyBC.ToString() + lastNam;
                        string lastZip2 = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                        if (dir.Exists)
                        {
                            FileInfo[] dFiles = dir.GetFiles();
                            if (dFiles.Length > 0)
                            {
                                foreach (FileInfo fileTemp in dFiles)
                                {
                                    if (fileTemp.Name.Contains(lastKy) && fileTemp.Name.Contains(lastZip2))
                                    {
                                        pathDataOld1 = pathDatafile + "\\" + fileTemp.Name;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    #endregion
                }

                result.Add(pathData);
                result.Add(pathDataOld1);
                result.Add(pathDataOld2);

            }
            catch (Exception ex)
            {
                // On failure the list holds only the entries added before the error, often none,
                // and callers index it directly.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }

        /// <summary>
        /// Compares entered figures on sheet sheetIndex with the reference values loaded by
        /// getSoKyTruoc. Each static cell gets up to three checks, each only when its file exists
        /// and the checked cell is unlocked. With isCheck set, a mismatch marks the cell yellow
        /// unless it is pink; otherwise the highlight is removed. Any new yellow mark turns a white
        /// tab yellow.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
          int sheetIndex, bool isCheck)
        {
            try
            {
                int So_Sheet = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                // Sheet 0 checks its prior column when the prior-year entry [2] exists. Sheets 1
                // and 2 use entry [0], the data path with the quarter suffix.
                List<String> pathDataFileOld = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string pathFilePrevious = pathDataFileOld[2];

                int column_ChitieuNamNay = 0;
                int column_ChitieuTdTruoc = 0;
                int column_ThuyetMinh = 0;
                int column_LuyKeDN = 0;
                int column_LuyKeTnCn = 0;
                int column_ThuyetMinhOld = 0;
                int column_LyKeDau = 0;
                int column_LyKeCuoi = 0;

                if (sheetIndex == 0)
                {
                    column_ChitieuNamNay = HTKKFile.ColumnLettersToIndex("R");
                    column_ChitieuTdTruoc = HTKKFile.ColumnLettersToIndex("W");
                    column_ThuyetMinh = HTKKFile.ColumnLettersToIndex("AI");
                }
                if (sheetIndex == 1)
                {
                    pathFilePrevious = pathDataFileOld[0];
                    /** BCTT NCVaKTTC */
                    column_ChitieuNamNay = HTKKFile.ColumnLettersToIndex("I");
                    column_ChitieuTdTruoc = HTKKFile.ColumnLettersToIndex("J");
                    column_ThuyetMinh = HTKKFile.ColumnLettersToIndex("N");
                    column_LuyKeDN = HTKKFile.ColumnLettersToIndex("K");
                    column_LuyKeTnCn = HTKKFile.ColumnLettersToIndex("O");
                    column_ThuyetMinhOld = HTKKFile.ColumnLettersToIndex("P");
                    column_LyKeDau = HTKKFile.ColumnLettersToIndex("L");
                    column_LyKeCuoi = HTKKFile.ColumnLettersToIndex("Q");
                }
                if (sheetIndex == 2)
                {
                    pathFilePrevious = pathDataFileOld[0];
                    /** BCLCT truc tiep */
                    column_ChitieuNamNay = HTKKFile.ColumnLettersToIndex("R");
                    column_ChitieuTdTruoc = HTKKFile.ColumnLettersToIndex("W");
                    column_ThuyetMinh = HTKKFile.ColumnLettersToIndex("AM");
                    column_LuyKeDN = HTKKFile.ColumnLettersToIndex("AB");
                    column_LuyKeTnCn = HTKKFile.ColumnLettersToIndex("AN");
                    column_ThuyetMinhOld = HTKKFile.ColumnLettersToIndex("AO");
                    column_LyKeDau = HTKKFile.ColumnLettersToIndex("AG");
                    column_LyKeCuoi = HTKKFile.ColumnLettersToIndex("AP");
                }
                /** CheckBox 1 and 2: Yellow - validate number*/
                string currQuaterMonth = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[26, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string currMonth = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int oldMonth = 1; oldMonth < info.StaticCells.Count; oldMonth++)
                {
                    if (File.Exists(pathFilePrevious))
                    {

                        // The entered prior value is read through GetValueCustom with a 1-based
                        // row and column and compared with the reference column of the same row.
                        // For example, 1000 entered against a reference of 1200 differs and is
                        // marked when isCheck is true.
                        if ((info.StaticCells[oldMonth].CellTemplate.ColIndex == column_ChitieuTdTruoc) &&
                            (sheet.Cells[info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_ChitieuTdTruoc - 1].Locked == false))
                        {
                            object oldSoCurr = GeneralFunctions.GetValueCustom(sheet, info.StaticCells[oldMonth].CellTemplate.RowIndex, column_ChitieuTdTruoc,
                               "NumberCellType");
                            object curSo = sheet.Cells[info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_ThuyetMinh - 1].Value;
                            if ((ConvertHelpers.ConvertToDouble(oldSoCurr) != ConvertHelpers.ConvertToDouble(curSo)) == true && (isCheck))

                            {
                                // A pink cell keeps its color and does not count toward the tab
                                // mark. A match, or a mismatch with isCheck false, goes to the
                                // else branch and clears the highlight.
                                if (sheet.Cells[info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_ChitieuTdTruoc - 1].BackColor != Color.Pink)
                                {
                                    So_Sheet = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_ChitieuTdTruoc - 1, currQuaterMonth);
                                }
                            }
                            else
                                HTKKFile.RemoveValidate(sheet, info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_ChitieuTdTruoc - 1, false);
                        }
                    }
                    // This check depends on entry [0] existing and compares column L or AG with
                    // column Q or AP of the same row.
                    if (File.Exists(pathDataFileOld[0]))
                    {

                        if ((info.StaticCells[oldMonth].CellTemplate.ColIndex == column_LyKeDau) &&
                            (sheet.Cells[info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LyKeDau - 1].Locked == false))
                        {
                            object oldSoCurr = GeneralFunctions.GetValueCustom(sheet, info.StaticCells[oldMonth].CellTemplate.RowIndex, column_LyKeDau,
                               "NumberCellType");
                            object curSo = sheet.Cells[info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LyKeCuoi - 1].Value;
                            if ((ConvertHelpers.ConvertToDouble(oldSoCurr) != ConvertHelpers.ConvertToDouble(curSo)) == true && (isCheck))
                            {
                                if (sheet.Cells[info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LyKeDau - 1].BackColor != Color.Pink)
                                {
                                    So_Sheet = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LyKeDau - 1, currQuaterMonth);
                                }
                            }
                            else
                                HTKKFile.RemoveValidate(sheet, info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LyKeDau - 1, false);
                        }
                    }
                    // This check depends on the prior-quarter entry [1]. It compares column K or
                    // AB with column P or AO and passes the row-28 text instead of the row-27 one.
                    if (File.Exists(pathDataFileOld[1]))
                    {

                        if ((info.StaticCells[oldMonth].CellTemplate.ColIndex == column_LuyKeDN) &&
                            (sheet.Cells[info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_ChitieuTdTruoc - 1].Locked == false))
                        {
                            object oldSoCurr = GeneralFunctions.GetValueCustom(sheet, info.StaticCells[oldMonth].CellTemplate.RowIndex, column_LuyKeDN,
                               "NumberCellType");
                            object curSo = sheet.Cells[info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_ThuyetMinhOld - 1].Value;
                            if ((ConvertHelpers.ConvertToDouble(oldSoCurr) != ConvertHelpers.ConvertToDouble(curSo)) == true && (isCheck))
                            {
                                if (sheet.Cells[info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LuyKeDN - 1].BackColor != Color.Pink)
                                {
                                    So_Sheet = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LuyKeDN - 1, currMonth);
                                }
                            }
                            else
                                HTKKFile.RemoveValidate(sheet, info.StaticCells[oldMonth].CellTemplate.RowIndex - 1, column_LuyKeDN - 1, false);
                        }
                    }



                }
                // After any new yellow mark, a white tab turns yellow while a pink or yellow tab
                // keeps its color. With no marks the tab is not touched.
                if ((So_Sheet == 2) && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if ((So_Sheet == 1) && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed check keeps the marks made so
                // far and the calling validator carries on.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
