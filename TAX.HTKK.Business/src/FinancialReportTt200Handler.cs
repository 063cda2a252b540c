/*
 * Drives three sheets of a FarPoint spreadsheet form and part of its XML export: it rewrites a
 * date node in exported XML, reacts to cell edits and button clicks, and checks sheet values
 * against older data files. A button click on a sheet's flag cell runs getSoKyTruoc. That method
 * asks getPathDataFileOld for three candidate file paths, reads the static cells of those files
 * and copies chosen columns into reference and editable columns of the sheet. Validation runs
 * through isValidDuLieuTK, which calls Validate_0 to Validate_2; each reads the same flag cell and
 * calls checkSoNamTruoc, which compares editable columns with those reference columns, marks
 * mismatches yellow and can turn the sheet tab yellow. Afterwards the caller's levelWarning map
 * can override those tab colors. Public methods log and rethrow exceptions, while the three
 * private helpers log and swallow them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FarPoint.Win.Spread.CellType;
using System.Xml;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using FarPoint.Win;
using System.Drawing;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Most methods come in variants suffixed _0, _1 and _2; those that name a sheet read
    /// winFpSpread.Sheets and ToKhaiInfo.SheetInfos at that same index.
    /// </summary>
    public class FinancialReportTt200Handler
    {
        #region XML
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The failure is logged under the current method's name and then rethrown to the
                // caller; every public method in this class ends the same way.
                throw ex;
            }
        }

        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The path is relative to xmlNode, so the caller must pass the node that contains
                // PL_KQHDSXKD; SelectSingleNode returns null when nothing matches, and then the
                // XML is left alone.
                var nodeNgayLap = xmlNode.SelectSingleNode("PL_KQHDSXKD/PhanKy/ngayLap");
                if (nodeNgayLap != null)
                {
                    var ngayLap = nodeNgayLap.InnerText;
                    // Example: "5/3/2023" has 8 characters and three parts, so it becomes
                    // "2023-03-05"; "5/3/23" has only 6 characters and stays as it is. The year
                    // part is copied without padding or checks.
                    if (ngayLap.Length >= 8 && ngayLap.Split('/').Length == 3)
                    {
                        // The day/month/year parts separated by '/' become year, month and day,
                        // the month and day padded to two digits and joined as year-month-day.
                        // Values shorter than 8 characters, or without three parts, are left as
                        // they are.
                        nodeNgayLap.InnerText = ngayLap.Split('/')[2] + "-" + ngayLap.Split('/')[1].PadLeft(2, '0') + "-" + ngayLap.Split('/')[0].PadLeft(2, '0');
                    }
                }
            }
            catch (Exception ex)
            {
                //Ghi log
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
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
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
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion XML

        #region Sự kiện trên spread
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //công thức tính toán
                var sheetInfo = ToKhaiInfo.SheetInfos[0];
                var sheetView = winFpSpread.Sheets[0];
                // The results of ColumnLettersToIndex are compared raw with template ColIndex
                // values elsewhere and reduced by one before indexing Cells, so they are 1-based
                // column numbers while the FarPoint Cells indexer is 0-based.
                int colR = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colW = HTKKFile.ColumnLettersToIndex("W") - 1;
                // Rows 152 and 153 in 1-based numbering; each is reduced by one for Cells, and the
                // row above the first, 151, is the one that may be unlocked.
                int[] arrRowCheck = { 152, 153 };
                // The cell values are converted with ConvertToDouble, so an empty cell counts as 0.
                double sumR = ConvertHelpers.ConvertToDouble(sheetView.Cells[arrRowCheck[0] - 1, colR].Value);
                // sumW reads column R of row 153, pairing with sumR from row 152 of the same
                // column; sumK and sumL below read column W.
                double sumW = ConvertHelpers.ConvertToDouble(sheetView.Cells[arrRowCheck[1] - 1, colR].Value);
                // Example: R152 = 0 and R153 = 0 unlock R151, and so do R152 = 100 and R153 =
                // -100, because only the sum is tested. A nonzero sum leaves the cell's Locked
                // state as it was, so a cell unlocked earlier is not locked again here.
                if (sumR + sumW == 0)
                {
                    sheetView.Cells[arrRowCheck[0] - 2, colR].Locked = false;
                }
                double sumK = ConvertHelpers.ConvertToDouble(sheetView.Cells[arrRowCheck[0] - 1, colW].Value);
                double sumL = ConvertHelpers.ConvertToDouble(sheetView.Cells[arrRowCheck[1] - 1, colW].Value);
                // Same test for column W: W151 is unlocked only when W152 + W153 equals 0.
                if (sumK + sumL == 0)
                {
                    sheetView.Cells[arrRowCheck[0] - 2, colW].Locked = false;
                }

                // Element 0 of the ArrayCellId result is used as the column and element 1 as the
                // row; GetValueCustom takes the row first, then the column, each shifted up by
                // one.
                int[] idCellArr = GeneralFunctions.ArrayCellId("D_52");  // thuyết minh ngày
                string valueDate145 = GeneralFunctions.GetValueCustom(sheetView, idCellArr[1] + 1, idCellArr[0] + 1, "2");
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //công thức tính toán
                var sheetInfo = ToKhaiInfo.SheetInfos[1];
                var sheetView = winFpSpread.Sheets[1];

                // B_17 is the cell that Validate_1 and ButtonClick_1 turn into a Boolean.
                int[] idCellArr = GeneralFunctions.ArrayCellId("B_17");  // thuyết minh ngày
                string valueDate145 = GeneralFunctions.GetValueCustom(sheetView, idCellArr[1] + 1, idCellArr[0] + 1, "2");
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //công thức tính toán
                var sheetInfo = ToKhaiInfo.SheetInfos[2];
                var sheetView = winFpSpread.Sheets[2];

                // C_38 is the cell that Validate_2 and ButtonClick_2 turn into a Boolean.
                int[] idCellArr = GeneralFunctions.ArrayCellId("C_38");
                string valueDate145 = GeneralFunctions.GetValueCustom(sheetView, idCellArr[1] + 1, idCellArr[0] + 1, "2");
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        /// <summary>
        /// Xử lý  sự kiên khi bấm nút thực hiện kiểm tra dữ liệu từ nút cấu hình tờ khai
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 always runs, while Validate_1 and Validate_2 run only when the
                // matching SheetInfos entry is not null. An exception rethrown by any of them ends
                // this method before the levelWarning loop, after it has been logged again here.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                // levelWarning maps a tab index to a level and is applied after the Validate_
                // calls, so it decides the final tab colors. Level 2 turns a tab pink, level 1
                // turns it yellow only if it is currently white, level 0 turns it white even if a
                // check above made it yellow, and other values leave it alone. Example: {0: 0, 1:
                // 1} on tabs that are yellow and white leaves tab 0 white and tab 1 yellow.
                foreach (var levelWarningAdd in levelWarning)
                {
                    int id = levelWarningAdd.Key;
                    var checkKey = levelWarningAdd.Value;
                    // A tab that is already pink with level 2 matches neither of the later
                    // branches, so it keeps its color.
                    if (checkKey == 2 && winFpSpread.TabStrip[id].BackColor != Color.Pink)
                        winFpSpread.TabStrip[id].BackColor = Color.Pink;
                    else
                        if (checkKey == 1 && winFpSpread.TabStrip[id].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[id].BackColor = Color.Yellow;
                    }
                    else
                        if (checkKey == 0)
                    {
                        winFpSpread.TabStrip[id].BackColor = Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //Khai bao cac gia tri
                int idxSheet = 0;
                var sheetView = winFpSpread.Sheets[idxSheet];
                // levelCheck is never raised in this method, so the closing tab block always takes
                // its last branch: any tab color other than yellow, pink included, becomes white,
                // while a yellow tab, such as one set by checkSoNamTruoc, stays yellow.
                int levelCheck = 0;
                int colAD = HTKKFile.ColumnLettersToIndex("AC");
                int colK = HTKKFile.ColumnLettersToIndex("W");
                int colJ = HTKKFile.ColumnLettersToIndex("O");
                int timeColIndex = 38; // Ngày
                string getValueA1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text; // Ngày kí tờ khai
                int[] idCellArr = GeneralFunctions.ArrayCellId("D_52");  // thuyết minh ngày
                // Convert.ToBoolean below returns false for null and accepts only "True" or
                // "False" in any case; other text throws FormatException, which is logged and
                // rethrown, so checkSoNamTruoc does not run for this sheet.
                string valueDate145 = GeneralFunctions.GetValueCustom(sheetView, idCellArr[1] + 1, idCellArr[0] + 1, "2");

                //Kiem tra so năm trước
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, idxSheet, Convert.ToBoolean(valueDate145));
                // levelCheck is still 0 at this point; a yellow tab set by checkSoNamTruoc stays.
                if (levelCheck == 2 && winFpSpread.TabStrip[idxSheet].BackColor != Color.Pink)
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.Pink;
                else
                    if (levelCheck == 1 && winFpSpread.TabStrip[idxSheet].BackColor == Color.White)
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.Yellow;
                else
                        if (levelCheck == 0 && winFpSpread.TabStrip[idxSheet].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[idxSheet].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //Khai bao cac gia tri
                int idxSheet = 1;
                var sheetView = winFpSpread.Sheets[idxSheet];
                int[] idCellArr = GeneralFunctions.ArrayCellId("B_17");  // thuyết minh ngày
                // Same Boolean conversion as in Validate_0, here for B_17; unlike Validate_0, this
                // method leaves tab colors to checkSoNamTruoc and never resets them to white.
                string valueDate145 = GeneralFunctions.GetValueCustom(sheetView, idCellArr[1] + 1, idCellArr[0] + 1, "2");

                //Kiem tra so năm trước
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, idxSheet, Convert.ToBoolean(valueDate145));
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                //Khai bao cac gia tri
                int idxSheet = 2;
                var sheetView = winFpSpread.Sheets[idxSheet];
                int[] idCellArr = GeneralFunctions.ArrayCellId("C_38");
                // Reads C_38 and, as in Validate_1, applies no tab reset after the check.
                string valueDate145 = GeneralFunctions.GetValueCustom(sheetView, idCellArr[1] + 1, idCellArr[0] + 1, "2");

                //Kiem tra so năm trước
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, idxSheet, Convert.ToBoolean(valueDate145));

            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        /// <summary>
        /// Xử lý sự kiện khi bấm nút
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                //Xử lý logic
                var sheetView = winFpSpread.Sheets[0];
                int[] idCellArr = GeneralFunctions.ArrayCellId("D_52");  // thuyết minh ngày
                string valueDate145 = GeneralFunctions.GetValueCustom(sheetView, idCellArr[1] + 1, idCellArr[0] + 1, "2");
                // idxRow and idxCol are compared raw with the ArrayCellId elements, without the +1
                // used for GetValueCustom, so the caller must pass indices in that same numbering;
                // a click on any other cell does nothing.
                if (idxCol == idCellArr[0] && idxRow == idCellArr[1])
                {
                    // isReadDataFile is false, so getSoKyTruoc also fills the editable columns,
                    // and the flag decides between copying from an older file and zeroing.
                    // Example: with flag "True" and an existing file, column R values from that
                    // file go to AI and W; with "False", W is set to 0 on each row whose template
                    // cell is in column R.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(valueDate145), true);
                }
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                //Xử lý logic
                var sheetView = winFpSpread.Sheets[1];
                int[] idCellArr = GeneralFunctions.ArrayCellId("B_17");  // thuyết minh ngày
                string valueDate145 = GeneralFunctions.GetValueCustom(sheetView, idCellArr[1] + 1, idCellArr[0] + 1, "2");
                if (idxCol == idCellArr[0] && idxRow == idCellArr[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(valueDate145), true);
                }
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                //Xử lý logic
                var sheetView = winFpSpread.Sheets[2];
                int[] idCellArr = GeneralFunctions.ArrayCellId("C_38");  // thuyết minh ngày
                string valueDate145 = GeneralFunctions.GetValueCustom(sheetView, idCellArr[1] + 1, idCellArr[0] + 1, "2");
                if (idxCol == idCellArr[0] && idxRow == idCellArr[1])
                {
                    // For sheet index 2, getSoKyTruoc reads file columns R and AB and writes to
                    // AM, W, AP and AG.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(valueDate145), true);
                }
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        /// <summary>
        /// Xử lý sự kiện khi được cell Change
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Khai bao su dung bien
                var sheetView = winFpSpread.Sheets[0];
                int colR = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colW = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] arrRowCheck = new int[2];

                //Xử lý logic
                var idxCell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                string stringCheck = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_157;W_157";
                string checkChange = "I_40;J_40;I_41;J_41";
                // Only edits on sheet 0 are handled; iRow and iCol are 1-based, as both the cell
                // id and the Cells indexer, which subtracts one, show.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // Builds an id such as "R_62" for the edited cell, in the same letter_row
                    // format as stringCheck.
                    var cellId = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
                    // Wrapping both the list and the id in semicolons makes the match exact, so
                    // "R_6" cannot match inside "R_62".
                    if ((";" + stringCheck + ";").IndexOf(";" + cellId + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        // Example: entering 500 in R62 stores -500; zero and negative entries are
                        // left as they are, so handling the same cell again does not flip it back.
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        /// <summary>
        /// Xử lý sự kiện khi được cell Change
        /// </summary>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Xử lý logic
                string formulas = "I###+O###";
                // iCol is compared with the 1-based number of column I; an edit in I20 sets K20 on
                // the active sheet to the formula "I20+O20", and edits in other columns are
                // ignored.
                if (iCol == HTKKFile.ColumnLettersToIndex("I"))
                {
                    winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Formula = formulas.Replace("###", iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        /// <summary>
        /// Xử lý sự kiện khi được cell Change
        /// </summary>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Xử lý logic
                string formulas = "R###+AN###";
                if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    // Example: an edit in R35 sets AB35 to "R35+AN35"; edits in other columns are
                    // ignored.
                    winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Formula = formulas.Replace("###", iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }

        /// <summary>
        /// Sử lý sự kiện khi có cell Text Chane
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private int rowBeginLT = 53;
        private int rowEndLT = 171;
        private int rowBeginKLT = 172;
        private int rowEndKLT = 249;
        private int rowBeginLTExp = 54;  // dong chay du lieu tu file excle
        private int rowEndLTExp = 171;
        private int rowBeginKLTExp = 172;
        private int rowEndKLTExp = 249;

        // tờ khai kì trước
        private TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo tKhaiInfoOld = new TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo();

        /// <summary>
        /// Fills one sheet from older data files. For each template cell after index 0 that lies in
        /// the sheet's source column, the file value goes to the reference column of the same row
        /// and, unless isReadDataFile is true, to the editable column as well; checkSoNamTruoc
        /// later compares those two columns.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            // Any exception is logged and not rethrown, so ButtonClick_ callers see no error and
            // the sheet may be only partly filled.
            try
            {
                // getPathDataFileOld returns the base path at index 0, the result of its quarter
                // search at index 1 and the result of its previous-year search at index 2.
                List<string> listPaths = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string fileName = listPaths[0];
                string fileNameOldPeriod = listPaths[1]; // ki truoc
                string fileNameOldYear = listPaths[2]; // nam truoc
                // Sheet 0 loads from index 2; sheets 1 and 2 switch to the base path below, so for
                // them both blocks read the same file.
                string pathNewXMC = fileNameOldYear; // file lay du lieu tu mem;
                string period = "";
                var sheetView = winFpSpread.Sheets[sheetIndex];

                int colR = 0;
                int colRead = 0;
                int notDetailRowIndex = 0;
                int colReadNgungGiamDaTinhKh = 0;
                int colCheckReadNgungGiamDaTinhKh = 0;
                int colReadTieuChi = 0;
                int colCheckReadTieuChi = 0;
                int rowDisplayCurrency = 0;
                string cellEditChange = "";

                if (sheetIndex == 0)
                {
                    colR = HTKKFile.ColumnLettersToIndex("R");
                    colRead = HTKKFile.ColumnLettersToIndex("W");
                    notDetailRowIndex = HTKKFile.ColumnLettersToIndex("AI");
                }
                if (sheetIndex == 1)
                {
                    pathNewXMC = fileName; // file lay du lieu tu mem;
                    colR = HTKKFile.ColumnLettersToIndex("I");
                    colRead = HTKKFile.ColumnLettersToIndex("J");
                    notDetailRowIndex = HTKKFile.ColumnLettersToIndex("N");
                    colReadNgungGiamDaTinhKh = HTKKFile.ColumnLettersToIndex("K");
                    colCheckReadNgungGiamDaTinhKh = HTKKFile.ColumnLettersToIndex("O");
                    colReadTieuChi = HTKKFile.ColumnLettersToIndex("P");
                    colCheckReadTieuChi = HTKKFile.ColumnLettersToIndex("L");
                    rowDisplayCurrency = HTKKFile.ColumnLettersToIndex("Q");
                    cellEditChange = "I###+O###";
                }
                if (sheetIndex == 2)
                {
                    pathNewXMC = fileName; // file lay du lieu tu mem;
                    colR = HTKKFile.ColumnLettersToIndex("R");
                    colRead = HTKKFile.ColumnLettersToIndex("W");
                    notDetailRowIndex = HTKKFile.ColumnLettersToIndex("AM");
                    colReadNgungGiamDaTinhKh = HTKKFile.ColumnLettersToIndex("AB");
                    colCheckReadNgungGiamDaTinhKh = HTKKFile.ColumnLettersToIndex("AN");
                    colReadTieuChi = HTKKFile.ColumnLettersToIndex("AO");
                    colCheckReadTieuChi = HTKKFile.ColumnLettersToIndex("AG");
                    rowDisplayCurrency = HTKKFile.ColumnLettersToIndex("AP");
                    cellEditChange = "R###+AN###";
                }
                // Them tu kì trước
                if (File.Exists(pathNewXMC) && isCheckLayDl)
                {
                    // The file is parsed into a new HTKKCMCSheetInfo, separate from ToKhaiInfo;
                    // the loop starts at 1, so static cell 0 is never copied.
                    HTKKCMCSheetInfo sheetInfo = new HTKKCMCSheetInfo();
                    sheetInfo.GetDetailSheetInfo(pathNewXMC);
                    int i = 1;
                    while (i < sheetInfo.StaticCells.Count)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == colR)
                        {
                            // Template RowIndex is 1-based, hence the -1; the value is stored as a
                            // double.
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, notDetailRowIndex - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfo.StaticCells[i].Value);
                            if (!isReadDataFile)
                            {
                                // Row 118 gets its reference value, but its editable cell is not
                                // written.
                                if (sheetInfo.StaticCells[i].CellTemplate.RowIndex == 118)
                                { }
                                else sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colRead - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfo.StaticCells[i].Value);
                            }
                        }
                        i++;
                    }
                }
                else
                {
                    // When the file is missing or isCheckLayDl is false, nothing is read: the
                    // editable column is set to 0 on each row of the current declaration's
                    // source-column template cells, and the reference column keeps whatever it
                    // held.
                    int i = 1;
                    for (; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colR)
                        {
                            if (!isReadDataFile)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colRead - 1].Value = 0;
                            }
                        }
                    }
                }


                // Second source, the base path: only sheets 1 and 2 take values from it, and for
                // sheet 0 the loop runs but copies nothing.
                if (File.Exists(fileName)) //Sổ cũ
                {
                    HTKKCMCSheetInfo sheetInfo = new HTKKCMCSheetInfo();
                    sheetInfo.GetDetailSheetInfo(fileName);
                    int i = 1;
                    for (; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetIndex == 1 || sheetIndex == 2)
                        {
                            if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == colReadNgungGiamDaTinhKh)
                            {
                                // Copies the file's K value (sheet 1) or AB value (sheet 2) into Q
                                // or AP, and also into L or AG when isReadDataFile is false.
                                sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, rowDisplayCurrency - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfo.StaticCells[i].Value);
                                if (!isReadDataFile)
                                {
                                    sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colCheckReadTieuChi - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfo.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without the base file, only sheet 1 zeroes L on rows whose template cell is
                    // in column K; sheets 0 and 2 are not changed.
                    int i = 1;
                    for (; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colReadNgungGiamDaTinhKh)
                            {
                                if (!isReadDataFile)
                                {
                                    sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colCheckReadTieuChi - 1].Value = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }
        }

        public void SetFPSpreadExp(FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKHeaderInfo HTKKHeaderInfo)
        {
            try
            {
                int i = 0;
                i = 0;
                // Every sheet except the last is visited, and sheetInfos is indexed in step with
                // them, but only sheet 0 is changed.
                for (; i < winFpExp.Sheets.Count - 1; i++)
                {
                    SheetView sheetView = winFpExp.Sheets[i];
                    HTKKCMCSheetInfo sheetInfo = sheetInfos[i];
                    if (i == 0)
                    {
                        // With unit code "VND", L38 and O38 of sheet 0 (row index 37) are cleared,
                        // O38 is painted grey on grey and locked, and O38 to R38 get grey lowered
                        // borders, so the area shows as blank and cannot be edited.
                        if (PeriodInfo.DonViTinhMa == "VND")
                        {
                            sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "";
                            sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Text = "";
                            Color color = new Color();
                            // The same RGB 240, 240, 240 is used for back color, fore color and
                            // both border colors, so any text left in O38 would not be visible.
                            color = Color.FromArgb(240, 240, 240);
                            sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].BackColor = color;
                            sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].ForeColor = color;

                            sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Border = new BevelBorder(BevelBorderType.Lowered, color, color);
                            sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("P") - 1].Border = new BevelBorder(BevelBorderType.Lowered, color, color); ;
                            sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("Q") - 1].Border = new BevelBorder(BevelBorderType.Lowered, color, color); ;
                            sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("R") - 1].Border = new BevelBorder(BevelBorderType.Lowered, color, color); ;

                            sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        }
                    }
                }
                // Sheet 0 is made active even when the loop changed nothing.
                winFpExp.ActiveSheetIndex = 0;
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns three paths in a fixed order: index 0 the base path (with a quarter suffix for
        /// sheets 1 and 2), index 1 the file found by the quarter search, index 2 the file found by
        /// the previous-year search. A search that finds nothing leaves its entry at the plain base
        /// path, which callers test with File.Exists.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> listPaths = new List<string>();
            try
            {
                // The base path uses TTinChung.mst, while the folder searched below uses
                // HeaderInfo.mst.
                StringBuilder sbfileName = new StringBuilder(HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile);
                // lay file ky truoc
                string fileNameKeep = sbfileName.ToString();
                string fileNameOldPeriod = sbfileName.ToString();
                string fileNameOldYear = sbfileName.ToString();

                string valueDateBegin = "";
                string valueDateEnd = "";
                // If either period bound is empty, all three entries hold the unsearched base path.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    listPaths.Add(sbfileName.ToString());
                    listPaths.Add(fileNameOldYear);
                    listPaths.Add(fileNameOldPeriod);
                    return listPaths;
                }
                // Joins day, month and year minus one with no separators: TuNgay "01/04/2023"
                // gives "01042022" and DenNgay "30/06/2023" gives "30062022". Both dates must
                // split on '/' into at least three parts.
                valueDateBegin = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                valueDateEnd = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();

                string folderPath = HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst;
                DirectoryInfo d = new DirectoryInfo(folderPath);

                // Sheet 0 removes "_DD" and "_TL" from DataFile and adds the previous year between
                // underscores; DataFile "X_DD" with Nam "2023" gives the search text "X_2022_".
                // The first matching name returned by GetFiles is used, and it ends up at index 2.
                if (sheetIndex == 0) // lay ki truoc
                {
                    string fileNameSearch = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_DD", "").Replace("_TL", "") + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_";
                    if (d.Exists)
                    {
                        FileInfo[] Files = d.GetFiles(); //Getting Text files
                        if (Files.Length > 0)
                        {
                            foreach (FileInfo file in Files)
                            {
                                if (file.Name.Contains(fileNameSearch))
                                {
                                    fileNameOldPeriod = folderPath + "\\" + file.Name;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (sheetIndex == 1 || sheetIndex == 2)
                {
                    // Sheets 1 and 2 extend the base path; with Quy "2", Nam "2023", VersionXML
                    // "2.0.1" and the dates above, "_Q022022_01042022_30062022_201.xml" is
                    // appended.
                    sbfileName.Append("_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + valueDateBegin + "_" + valueDateEnd + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml");

                    int month = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    int year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    DateTime dateEndStart = GeneralFunctions.GetNgayDauQuy(month, year, 1, 1);
                    int monthEnd = dateEndStart.Month;
                    Dictionary<string, string> arr = GeneralFunctions.GetQuyNamByThangNam(monthEnd, year, HeaderInfo.NgayBatDauNamTaiChinh);
                    // Steps back one quarter: quarter 1 becomes quarter 4 of the year before, and
                    // any other quarter becomes the one below it in the same year. Example: Quy
                    // "1", Nam "2023" gives month 4 and year 2022.
                    if (month == 1)
                    {
                        month = 4;
                        year = year - 1;
                    }
                    else
                    {
                        month = month - 1;
                    }
                    string enQua = "";
                    arr.TryGetValue(month.ToString(), out enQua);
                    // arr comes from GetQuyNamByThangNam and is looked up by the previous quarter
                    // number as text, and the search runs only when the stored value converts to
                    // the same year. Example: arr["4"] = "2022" in the case above searches for
                    // DataFile + "_Q042022" in a name that also contains "201.xml".
                    if (year == ConvertHelpers.ConvertToInt(enQua, 0))
                    {
                        string fileNameSearch = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + month.ToString() + enQua;
                        string extensionFileName = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                        if (d.Exists)
                        {
                            FileInfo[] Files = d.GetFiles(); //Getting Text files
                            if (Files.Length > 0)
                            {
                                foreach (FileInfo file in Files)
                                {
                                    if (file.Name.Contains(fileNameSearch) && file.Name.Contains(extensionFileName))
                                    {
                                        // The first match returned by GetFiles is used, and it
                                        // ends up at index 1.
                                        fileNameOldYear = folderPath + "\\" + file.Name;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                listPaths.Add(sbfileName.ToString());
                listPaths.Add(fileNameOldYear);
                listPaths.Add(fileNameOldPeriod);
                return listPaths;
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            // After an exception the list is returned as filled so far, possibly with fewer than
            // three entries; both callers index it inside their own try blocks.
            return listPaths;
        }

        /// <summary>
        /// Compares, row by row, editable columns with the reference columns that getSoKyTruoc
        /// filled, and marks mismatches yellow when isCheck is true. There are three checks, each
        /// run only if its file exists: the first uses listPaths[2] for sheet 0 or listPaths[0] for
        /// sheets 1 and 2, the second uses listPaths[0] and the third uses listPaths[1]. Exceptions
        /// are logged and not rethrown, so Validate_ callers carry on.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int levelCheck = 0;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                List<string> listPaths = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string filePath = listPaths[2];

                int colIndexBaoCao = 0;//Số báo cáo
                int colIndexNganHang = 0;//Số đăng kí với ngân hàng
                int notDetailRowIndex = 0;
                int idxColNew = 0;
                int idxColNganHangNew = 0;
                int idxColOld = 0;
                int idxColNganHangOld = 0;
                int colDisplayCurrency = 0;
                // Sheet 0 sets only the first check's columns; all the others stay 0 for it.
                if (sheetIndex == 0)
                {
                    colIndexBaoCao = HTKKFile.ColumnLettersToIndex("R");
                    colIndexNganHang = HTKKFile.ColumnLettersToIndex("W");
                    notDetailRowIndex = HTKKFile.ColumnLettersToIndex("AI");
                }
                if (sheetIndex == 1)
                {
                    filePath = listPaths[0];
                    colIndexBaoCao = HTKKFile.ColumnLettersToIndex("I");//Số báo cáo
                    colIndexNganHang = HTKKFile.ColumnLettersToIndex("J");//Số đăng kí với ngân hàng
                    notDetailRowIndex = HTKKFile.ColumnLettersToIndex("N");
                    idxColNew = HTKKFile.ColumnLettersToIndex("K");
                    idxColNganHangNew = HTKKFile.ColumnLettersToIndex("O");
                    idxColOld = HTKKFile.ColumnLettersToIndex("P");
                    idxColNganHangOld = HTKKFile.ColumnLettersToIndex("L");
                    colDisplayCurrency = HTKKFile.ColumnLettersToIndex("Q");
                }
                if (sheetIndex == 2)
                {
                    filePath = listPaths[0];
                    colIndexBaoCao = HTKKFile.ColumnLettersToIndex("R");//Số báo cáo
                    colIndexNganHang = HTKKFile.ColumnLettersToIndex("W");//Số đăng kí với ngân hàng
                    notDetailRowIndex = HTKKFile.ColumnLettersToIndex("AM");
                    idxColNew = HTKKFile.ColumnLettersToIndex("AB");
                    idxColNganHangNew = HTKKFile.ColumnLettersToIndex("AN");
                    idxColOld = HTKKFile.ColumnLettersToIndex("AO");
                    idxColNganHangOld = HTKKFile.ColumnLettersToIndex("AG");
                    colDisplayCurrency = HTKKFile.ColumnLettersToIndex("AP");
                }

                // Text of cells E27 and E28 of the last sheet, passed to SetNodeBackGroundYellow
                // with each mismatch it marks.
                string getValueA1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[26, HTKKFile.ColumnLettersToIndex("E") - 1].Text; // Ngày kí nghị định báo cáo tài chính doanh nghiệp                        
                string getValueB1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text; // Ngày kí thông tư số

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                // Template cells start at index 1, as in getSoKyTruoc, and the File.Exists tests
                // below are repeated for every template cell.
                for (int i = 1; i < sheetInfo.StaticCells.Count; i++)
                {
                    if (File.Exists(filePath)) //Nếu tồn tại sổ mới
                    {
                        // Locked cells are skipped entirely and keep any mark they already have.
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == colIndexNganHang && !sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colIndexNganHang - 1].Locked)// Du lieu sổ đăng kí với ngân hàng hợp lệ
                        {
                            string numberC = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, colIndexNganHang, "NumberCellType");
                            var vla = sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, notDetailRowIndex - 1].Value;
                            // Example on sheet 0: W60 shows 150 while AI60 holds 120 from the
                            // older file, so with isCheck true W60 turns yellow and levelCheck
                            // becomes 1, unless the cell is already pink, which it then stays.
                            // Equal values, or isCheck false, clear the mark through
                            // RemoveValidate.
                            if (!(ConvertHelpers.ConvertToDouble(numberC) == ConvertHelpers.ConvertToDouble(vla)) && isCheck)
                            {
                                if (sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colIndexNganHang - 1].BackColor != Color.Pink)
                                {
                                    levelCheck = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colIndexNganHang - 1, getValueA1);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colIndexNganHang - 1, false);
                            }
                        }
                    }
                    if (File.Exists(listPaths[0])) //Nếu tồn tại sổ cũ
                    {
                        // Sheets 1 and 2 only: L is compared with Q on sheet 1, and AG with AP on
                        // sheet 2.
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == idxColNganHangOld && !sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxColNganHangOld - 1].Locked)// Du lieu sổ cũ hợp lệ
                        {
                            string numberC = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, idxColNganHangOld, "NumberCellType");
                            var vla = sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colDisplayCurrency - 1].Value;
                            if (!(ConvertHelpers.ConvertToDouble(numberC) == ConvertHelpers.ConvertToDouble(vla)) && isCheck)
                            {
                                if (sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxColNganHangOld - 1].BackColor != Color.Pink)
                                {
                                    levelCheck = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxColNganHangOld - 1, getValueA1);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxColNganHangOld - 1, false);
                            }
                        }
                    }
                    if (File.Exists(listPaths[1])) //Nếu tồn tại kì trước
                    {
                        // Third check: K against P on sheet 1 and AB against AO on sheet 2,
                        // reported with the E28 text. The lock test here looks at the first
                        // check's column (J or W) of that row, not at K or AB.
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == idxColNew && !sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colIndexNganHang - 1].Locked)// Du lieu kì trước hợp lệ
                        {
                            string numberC = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex, idxColNew, "NumberCellType");
                            var vla = sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxColOld - 1].Value;
                            if (!(ConvertHelpers.ConvertToDouble(numberC) == ConvertHelpers.ConvertToDouble(vla)) && isCheck)
                            {
                                if (sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxColNew - 1].BackColor != Color.Pink)
                                {
                                    levelCheck = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxColNew - 1, getValueB1);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, idxColNew - 1, false);
                            }
                        }
                    }
                }
                // levelCheck only ever reaches 1 here, so the tab turns yellow only if it was
                // white, and this method never turns a tab back to white.
                if (levelCheck == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else
                    if (levelCheck == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
