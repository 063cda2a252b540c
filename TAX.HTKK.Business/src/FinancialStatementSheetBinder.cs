/*
 * Drives a three-sheet form held in a FarPoint spreadsheet: it writes the period onto the first
 * sheet, colors sheet tabs by warning level, sets row formulas when certain columns are edited,
 * and on button clicks copies figures from earlier saved data files into comparison columns. A
 * button handler reads a flag from the clicked cell and calls getSoKyTruoc_Tk for sheet 0 or
 * getSoKyTruoc for sheets 1 and 2. Those helpers get candidate paths under HTKKConfig.DATAFILES
 * and the mst folder from getPathDataFileOldNam or getPathDataFileOld, load a file into a
 * HTKKCMCSheetInfo and write its StaticCells values, row by row, into fixed columns.
 * checkSoNamTruoc compares those copied values with the neighbouring columns and marks differences
 * yellow. Template rows and columns and ColumnLettersToIndex results are treated as 1-based and
 * lowered by one before indexing Cells. Public methods log and rethrow errors, while the private
 * helpers log and carry on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using Newtonsoft.Json;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// The only state kept between calls is held in the fields below; every handler takes the
    /// spreadsheet and the form data as arguments on each call.
    /// </summary>
    public class FinancialStatementSheetBinder
    {
        /// <summary>
        /// Inclusive 1-based template row window on sheet 0 that getSoKyTruoc_Tk zeroes or fills in
        /// column W; the old file itself is scanned over the wider rows set in that method.
        /// </summary>
        private int rowStart_Tk = 54;
        private int rowEnd_Tk = 77;
        /// <summary>
        /// ArrayCellId results are used as [column, row] pairs of zero-based indexes, so index 1 is
        /// the row and index 0 the column when indexing Cells; these two cells receive the period
        /// type and the period label.
        /// </summary>
        private int[] cellKieuKy = GeneralFunctions.ArrayCellId("AK_8");
        private int[] cellKyKKhai = GeneralFunctions.ArrayCellId("AL_8");
        HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();


        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Reading SheetInfos[0] first means a ToKhaiInfo with no sheet entries fails
                // before any cell is written.
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];


                #region bind period
                sheet.Cells[cellKieuKy[1], cellKieuKy[0]].Text = PeriodInfo.KieuKy;
                // KieuKy "Q" shows "Quý " followed by the quarter, so Quy "3" gives "Quý 3"; any
                // other period type gets one of the two half-year labels below.
                if (PeriodInfo.KieuKy == "Q")
                    sheet.Cells[cellKyKKhai[1], cellKyKKhai[0]].Text = "Quý " + PeriodInfo.Quy;
                else
                {
                    // kyKKhai "1" selects "6 tháng cuối kỳ"; every other value, including empty or
                    // null, selects "6 tháng đầu kỳ".
                    sheet.Cells[cellKyKKhai[1], cellKyKKhai[0]].Text = PeriodInfo.kyKKhai == "1" ? "6 tháng cuối kỳ" : "6 tháng đầu kỳ";
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logs under this method's name and rethrows, so the caller still sees the
                // failure; the other public methods follow the same pattern.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void AutoBindData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void AutoBindData_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[2];
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the per-sheet validators, then recolors tabs from levelWarning, whose keys are
        /// sheet indexes and whose values are warning levels; because this loop runs after the
        /// validators, its colors take precedence over the ones they set.
        /// </summary>
        public void isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 always runs; indexes 1 and 2 of SheetInfos are then read, so the list
                // must hold at least three entries, and a null entry only skips that sheet's
                // validator.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                foreach (var sheetProblem in levelWarning)
                {
                    int sheetIndex = sheetProblem.Key;
                    int levelProblem = sheetProblem.Value;

                    // Level 2 turns the tab pink, level 1 turns it yellow only while it is still
                    // white so a pink tab is never lowered, and level 0 resets it to white; any
                    // other level leaves the tab unchanged. For example an entry {0, 1} with tab 0
                    // already pink keeps it pink.
                    if (levelProblem == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                    else if (levelProblem == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White)
                    {
                        winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                    }
                    else if (levelProblem == 0)
                    {
                        winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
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
        /// Recolors the tab of sheet 0 with the same level rules as isValidDuLieuTK; currentLevel
        /// starts at 0 and is not raised in this body, so the tab ends white.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Xử lý cho tờ khai chính
                int sheetIndex = 0;
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int currentLevel = 0;

                int colNVKH = HTKKFile.ColumnLettersToIndex("AC");
                int colPS = HTKKFile.ColumnLettersToIndex("W");

                string tenDVTNoiDung1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                if (currentLevel == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (currentLevel == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else if (currentLevel == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 1;
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int[] cell17 = GeneralFunctions.ArrayCellId("B_17");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void Validate_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 2;
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int[] cell38 = GeneralFunctions.ArrayCellId("C_38");
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Acts only when the clicked position equals the cell ArrayCellId returns for "D_52";
        /// clicks elsewhere read the flag and return without changes.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                int[] cellLayDLKyTruoc = GeneralFunctions.ArrayCellId("D_52");
                // The flag is read before the position check, with row and column raised by one as
                // GetValueCustom is given 1-based positions elsewhere in this class, while idxRow
                // and idxCol are compared with the unshifted zero-based values.
                string isChang = GeneralFunctions.GetValueCustom(sheet, cellLayDLKyTruoc[1] + 1, cellLayDLKyTruoc[0] + 1, "2");
                if (idxCol == cellLayDLKyTruoc[0] && idxRow == cellLayDLKyTruoc[1])
                {
                    // Convert.ToBoolean accepts "True" or "False" in any case, maps null to false
                    // and throws FormatException on other text; the result is negated, so a true
                    // flag loads the prior-year figures and a false flag zeroes column W instead.
                    getSoKyTruoc_Tk(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, !Convert.ToBoolean(isChang));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void ButtonClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];
                int[] cellLayDLKyTruoc = GeneralFunctions.ArrayCellId("B_17");
                string isChang = GeneralFunctions.GetValueCustom(sheet, cellLayDLKyTruoc[1] + 1, cellLayDLKyTruoc[0] + 1, "2");
                if (idxCol == cellLayDLKyTruoc[0] && idxRow == cellLayDLKyTruoc[1])
                {
                    // Sheets 1 and 2 pass the flag unchanged as isCheckLayDl and always pass
                    // isReadDataFile false, so both the reference columns and the second column of
                    // each group are written; ButtonClick_2 does the same for the "C_38" cell of
                    // sheet 2.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(isChang), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void ButtonClick_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[2];
                int[] cellLayDLKyTruoc = GeneralFunctions.ArrayCellId("C_38");
                string isChang = GeneralFunctions.GetValueCustom(sheet, cellLayDLKyTruoc[1] + 1, cellLayDLKyTruoc[0] + 1, "2");
                if (idxCol == cellLayDLKyTruoc[0] && idxRow == cellLayDLKyTruoc[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(isChang), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public static void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                int colR = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colW = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] index = new int[2];
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public static void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string formulaK = "I###+O###";
                if (iCol == HTKKFile.ColumnLettersToIndex("I"))
                {
                    // The formula goes to ActiveSheet, so this relies on the edited sheet being
                    // the active one when it is called.
                    winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Formula = formulaK.Replace("###", iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same pattern for column R: an edit in R at row 7 sets column AB of that row to "R7+AN7".
        /// </summary>
        public static void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string formulaAB = "R###+AN###";
                if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    winFpSpread.ActiveSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Formula = formulaAB.Replace("###", iRow.ToString());
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void CellEditchange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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

        /// <summary>
        /// Fills comparison columns of sheet 1 or 2 (or 0) from files located by
        /// getPathDataFileOld. Each file read has its StaticCells scanned, and a cell whose
        /// template column is the group's first column has its value written to the same row in a
        /// reference column and, unless isReadDataFile is true, in a second column; when a file is
        /// missing or not requested, that second column is zeroed instead.
        /// </summary>
        private void getSoKyTruoc(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                List<string> datafileReturn = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                string datafileCr = datafileReturn[0];
                string datafileOld = datafileReturn[1];
                // Positions from getPathDataFileOld: [0] the name built for sheets 1 and 2, [1]
                // the previous-quarter file found on disk, [2] the sheet's own file or, for sheet
                // 0, a prior-year match.
                string datafile6Thang = datafileReturn[2];

                // Sheet 0 reads the [2] path; sheets 1 and 2 switch to the [0] path below.
                string trueFile = datafile6Thang;


                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colSoNamNay_Tu = 0;
                int colSoNamNay_Den = 0;
                int colsSoNamNay_CuaSoNamCr = 0;
                int colSoNamCu_Tu = 0;
                int colSoNamCu_Den = 0;
                int colSoNamCu_CuaSoNamCu = 0;

                int colSoNamSau_Tu = 0;
                int colSoNamCSau_CuaSoNamCu = 0;
                // Each group has a column matched against the template column of the file and
                // columns that receive values; for sheet 0 only the first group is set, and the
                // second block below does not run for it because of its sheetIndex check.
                if (sheetIndex == 0)
                {
                    colSoNamNay_Tu = HTKKFile.ColumnLettersToIndex("R");
                    colSoNamNay_Den = HTKKFile.ColumnLettersToIndex("W");
                    colsSoNamNay_CuaSoNamCr = HTKKFile.ColumnLettersToIndex("AI");

                }
                if (sheetIndex == 1)
                {
                    trueFile = datafileCr;
                    colSoNamNay_Tu = HTKKFile.ColumnLettersToIndex("I");
                    colSoNamNay_Den = HTKKFile.ColumnLettersToIndex("J");
                    colsSoNamNay_CuaSoNamCr = HTKKFile.ColumnLettersToIndex("N");
                    colSoNamCu_Tu = HTKKFile.ColumnLettersToIndex("K");
                    colSoNamCu_Den = HTKKFile.ColumnLettersToIndex("O");
                    colSoNamCu_CuaSoNamCu = HTKKFile.ColumnLettersToIndex("P");
                    colSoNamSau_Tu = HTKKFile.ColumnLettersToIndex("L");
                    colSoNamCSau_CuaSoNamCu = HTKKFile.ColumnLettersToIndex("Q");
                }
                if (sheetIndex == 2)
                {
                    trueFile = datafileCr;
                    colSoNamNay_Tu = HTKKFile.ColumnLettersToIndex("R");
                    colSoNamNay_Den = HTKKFile.ColumnLettersToIndex("W");
                    colsSoNamNay_CuaSoNamCr = HTKKFile.ColumnLettersToIndex("AM");
                    colSoNamCu_Tu = HTKKFile.ColumnLettersToIndex("AB");
                    colSoNamCu_Den = HTKKFile.ColumnLettersToIndex("AN");
                    colSoNamCu_CuaSoNamCu = HTKKFile.ColumnLettersToIndex("AO");
                    colSoNamSau_Tu = HTKKFile.ColumnLettersToIndex("AG");
                    colSoNamCSau_CuaSoNamCu = HTKKFile.ColumnLettersToIndex("AP");
                }

                // The earlier file is read only when it exists and isCheckLayDl is true; otherwise
                // the else branch zeroes colSoNamNay_Den for the same template rows and leaves the
                // reference column as it was.
                if (File.Exists(trueFile) && isCheckLayDl == true)
                {
                    #region
                    HTKKCMCSheetInfo SheetInfoHTKKReadOld = new HTKKCMCSheetInfo();
                    SheetInfoHTKKReadOld.GetDetailSheetInfo(trueFile);
                    // The loop starts at 1, so StaticCells[0] is never copied; every StaticCells
                    // loop in this method does the same.
                    for (int i = 1; i < SheetInfoHTKKReadOld.StaticCells.Count; i++)
                    {
                        if (SheetInfoHTKKReadOld.StaticCells[i].CellTemplate.ColIndex == colSoNamNay_Tu)
                        {
                            // Each template cell carries its own 1-based row, so a value lands in
                            // the row it had in the saved file; ConvertToDouble turns the stored
                            // text into a number before writing.
                            sheet.Cells[SheetInfoHTKKReadOld.StaticCells[i].CellTemplate.RowIndex - 1, colsSoNamNay_CuaSoNamCr - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoHTKKReadOld.StaticCells[i].Value);
                            if (isReadDataFile == false)
                            {
                                // Row 118 keeps its value in colSoNamNay_Den, while its reference
                                // column has already been written above.
                                if (SheetInfoHTKKReadOld.StaticCells[i].CellTemplate.RowIndex == 118)
                                    continue;
                                sheet.Cells[SheetInfoHTKKReadOld.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamNay_Den - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoHTKKReadOld.StaticCells[i].Value);
                            }

                        }
                    }
                    #endregion
                }
                else
                {
                    #region
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colSoNamNay_Tu)
                        {

                            if (isReadDataFile == false)
                            {
                                sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colSoNamNay_Den - 1].Value = 0;
                            }
                        }
                    }
                    #endregion
                }

                // Second source: for sheets 1 and 2 this is the same [0] file as above, now
                // matched on colSoNamCu_Tu, with values copied into colSoNamCSau_CuaSoNamCu and,
                // unless isReadDataFile, into colSoNamSau_Tu.
                if (File.Exists(datafileCr))
                {
                    #region
                    HTKKCMCSheetInfo SheetInfoHTKKReadCr = new HTKKCMCSheetInfo();
                    SheetInfoHTKKReadCr.GetDetailSheetInfo(datafileCr);
                    for (int i = 1; i < SheetInfoHTKKReadCr.StaticCells.Count; i++)
                    {
                        if (sheetIndex == 1 || sheetIndex == 2)
                        {
                            if (SheetInfoHTKKReadCr.StaticCells[i].CellTemplate.ColIndex == colSoNamCu_Tu)
                            {
                                sheet.Cells[SheetInfoHTKKReadCr.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamCSau_CuaSoNamCu - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoHTKKReadCr.StaticCells[i].Value);
                                if (isReadDataFile == false)
                                {
                                    sheet.Cells[SheetInfoHTKKReadCr.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamSau_Tu - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoHTKKReadCr.StaticCells[i].Value);
                                }
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    #region
                    // Without the file only sheet 1 zeroes colSoNamSau_Tu; sheet 2 keeps its
                    // current values.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (sheetIndex == 1)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colSoNamCu_Tu)
                            {

                                if (isReadDataFile == false)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colSoNamSau_Tu - 1].Value = 0;
                                }

                            }
                        }
                    }
                    #endregion
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the button handler returns normally and
                // cells written before the failure keep their new values.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Returns three candidate paths as [pattern, dataFileOld, currFile], all starting as the
        /// sheet's DataFile inside the DATAFILES folder for TTinChung.mst. With both period dates
        /// present, sheet 0 may swap currFile for a prior-year file found on disk, and sheets 1 and
        /// 2 build pattern from the period and search for a previous-quarter file to use as
        /// dataFileOld.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> returns = new List<string>();
            try
            {
                string currFile = HTKKConfig.DATAFILES + @"\" + TTinChung.mst + @"\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string dataFileOld = currFile;
                string pattern = currFile;

                string jan_1, dec_31;
                jan_1 = dec_31 = "";
                // With either date empty, all three entries are currFile.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    returns.Add(currFile);
                    returns.Add(dataFileOld);
                    returns.Add(currFile);
                    return returns;
                }
                else
                {
                    // Each date is split on '/' as day, month, year and rebuilt without separators
                    // with the year lowered by one, so a year part of 2025 yields the day and
                    // month digits followed by 2024; a date with fewer than three parts throws and
                    // the catch returns the still empty list.
                    jan_1 = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                    dec_31 = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();
                }
                #region Check using path3
                if (sheetIndex == 0)
                {
                    // For Nam "2025" the search text is DataFile without "_DD" and "_TL", then
                    // "_2024_"; the first file in GetFiles order whose name contains it replaces
                    // currFile. This folder is built from HeaderInfo.mst, not TTinChung.mst.
                    string founds = ToKhaiInfo.SheetInfos[sheetIndex].DataFile.Replace("_DD", "").Replace("_TL", "") + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_";

                    string pathA = HTKKConfig.DATAFILES + @"\" + HeaderInfo.mst;
                    DirectoryInfo d = new DirectoryInfo(pathA);
                    if (d.Exists)
                    {
                        FileInfo[] infos = d.GetFiles();
                        if (infos.Length > 0)
                        {
                            foreach (FileInfo f in infos)
                            {
                                if (f.Name.Contains(founds))
                                {
                                    currFile = pathA + @"\" + f.Name;
                                    break;
                                }
                            }
                        }
                    }
                }
                #endregion
                if (sheetIndex == 1 || sheetIndex == 2)
                {
                    // pattern is the current path plus "_Q0", the quarter, the year before Nam,
                    // both shifted dates and VersionXML stripped of dots and underscores, then
                    // ".xml"; Quy "2" with Nam "2025" puts "_Q022024_" in the name. The "_Q0"
                    // prefix fits single-digit quarters only.
                    pattern = pattern + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + jan_1 + "_" + dec_31 + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                    int quyCrr = ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0);
                    int namCrr = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                    int thangNamTaiChinhBD = GeneralFunctions.GetNgayDauQuy(quyCrr, namCrr, 1, 1).Month;
                    // dic comes from GetQuyNamByThangNam for the first month of the current
                    // quarter and the header's NgayBatDauNamTaiChinh, and is looked up below by
                    // the quarter number as text.
                    Dictionary<string, string> dic = GeneralFunctions.GetQuyNamByThangNam(thangNamTaiChinhBD, namCrr, HeaderInfo.NgayBatDauNamTaiChinh);
                    // Steps back one quarter, wrapping quarter 1 to quarter 4 of the year before:
                    // Quy 1 with Nam 2025 gives quarter 4 of 2024.
                    if (quyCrr == 1)
                    {
                        quyCrr = 4;
                        namCrr = namCrr - 1;
                    }
                    else
                    {
                        quyCrr = quyCrr - 1;
                    }
                    string namRefQuar = "";
                    dic.TryGetValue(quyCrr.ToString(), out namRefQuar);
                    // The folder is searched only when the year stored in dic for that quarter
                    // equals the computed year; a missing key leaves namRefQuar null.
                    if (namCrr == ConvertHelpers.ConvertToInt(namRefQuar, 0))
                    {
                        string foundDf = ToKhaiInfo.SheetInfos[sheetIndex].DataFile + "_Q0" + quyCrr.ToString() + namRefQuar;
                        string foundDf1 = ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                        string pathA = HTKKConfig.DATAFILES + @"\" + HeaderInfo.mst;
                        DirectoryInfo d = new DirectoryInfo(pathA);
                        if (d.Exists)
                        {
                            FileInfo[] fs = d.GetFiles();
                            if (fs.Length > 0)
                            {
                                foreach (FileInfo f in fs)
                                {
                                    // A name must contain DataFile plus "_Q0", the quarter and the
                                    // dic year, and also the stripped version followed by ".xml";
                                    // the first such file becomes dataFileOld, and without one
                                    // dataFileOld stays the current file path.
                                    if (f.Name.Contains(foundDf) && f.Name.Contains(foundDf1))
                                    {
                                        dataFileOld = pathA + @"\" + f.Name;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Callers read this list by position, so the order of these three adds must be
                // kept.
                returns.Add(pattern);
                returns.Add(dataFileOld);
                returns.Add(currFile);
            }
            catch (Exception ex)
            {
                // On an exception the list holds only the entries added before it, possibly none,
                // and callers that read positions 0 to 2 then fail inside their own try blocks.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return returns;
        }
        /// <summary>
        /// Compares values in unlocked cells with the reference copies written by getSoKyTruoc and
        /// marks mismatches yellow. It uses the [2] path for sheet 0 and the [0] path for sheets 1
        /// and 2, and for each template cell runs up to three checks, each only when its file
        /// exists and its target cell is not Locked.
        /// </summary>
        private void checkSoNamTruoc(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int currentLevel = 0;
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[sheetIndex];
                List<string> rsDfs = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string dfileOld = rsDfs[2];

                int colSoNamNay_Tu = 0;
                int colSoNamNay_Den = 0;
                int colsSoNamNay_CuaSoNamCr = 0;
                int colSoNamCu_Tu = 0;
                int colSoNamCu_Den = 0;
                int colSoNamCu_CuaSoNamCu = 0;

                int colSoNamSau_Tu = 0;
                int colSoNamCSau_CuaSoNamCu = 0;
                if (sheetIndex == 0)
                {
                    colSoNamNay_Tu = HTKKFile.ColumnLettersToIndex("R");
                    colSoNamNay_Den = HTKKFile.ColumnLettersToIndex("W");
                    colsSoNamNay_CuaSoNamCr = HTKKFile.ColumnLettersToIndex("AI");
                }
                if (sheetIndex == 1)
                {
                    dfileOld = rsDfs[0];
                    colSoNamNay_Tu = HTKKFile.ColumnLettersToIndex("I");
                    colSoNamNay_Den = HTKKFile.ColumnLettersToIndex("J");
                    colsSoNamNay_CuaSoNamCr = HTKKFile.ColumnLettersToIndex("N");
                    colSoNamCu_Tu = HTKKFile.ColumnLettersToIndex("K");
                    colSoNamCu_Den = HTKKFile.ColumnLettersToIndex("O");
                    colSoNamCu_CuaSoNamCu = HTKKFile.ColumnLettersToIndex("P");
                    colSoNamSau_Tu = HTKKFile.ColumnLettersToIndex("L");
                    colSoNamCSau_CuaSoNamCu = HTKKFile.ColumnLettersToIndex("Q");
                }
                if (sheetIndex == 2)
                {
                    dfileOld = rsDfs[0];
                    colSoNamNay_Tu = HTKKFile.ColumnLettersToIndex("R");
                    colSoNamNay_Den = HTKKFile.ColumnLettersToIndex("W");
                    colsSoNamNay_CuaSoNamCr = HTKKFile.ColumnLettersToIndex("AM");
                    colSoNamCu_Tu = HTKKFile.ColumnLettersToIndex("AB");
                    colSoNamCu_Den = HTKKFile.ColumnLettersToIndex("AN");
                    colSoNamCu_CuaSoNamCu = HTKKFile.ColumnLettersToIndex("AO");
                    colSoNamSau_Tu = HTKKFile.ColumnLettersToIndex("AG");
                    colSoNamCSau_CuaSoNamCu = HTKKFile.ColumnLettersToIndex("AP");
                }
                // Marker texts come from column E of the last sheet at zero-based rows 26 and 27;
                // the first serves the colSoNamNay_Den and colSoNamSau_Tu checks, the second the
                // colSoNamCu_Tu check.
                string tenDVTNoiDung1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[26, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string tenDVTNoiDung2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                HTKKCMCSheetInfo SheetInfoHTKKRead = ToKhaiInfo.SheetInfos[sheetIndex];

                for (int i = 1; i < SheetInfoHTKKRead.StaticCells.Count; i++)
                {
                    if (File.Exists(dfileOld))
                    {
                        if (SheetInfoHTKKRead.StaticCells[i].CellTemplate.ColIndex == colSoNamNay_Den && sheet.Cells[SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamNay_Den - 1].Locked == false)
                        {
                            var valueSNay = GeneralFunctions.GetValueCustom(sheet, SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex, colSoNamNay_Den, "NumberCellType");
                            var valueSKy = sheet.Cells[SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colsSoNamNay_CuaSoNamCr - 1].Value;
                            // Both values go through ConvertToDouble before comparing; a
                            // difference with isCheck true marks the cell yellow unless it is
                            // already pink, while equality or isCheck false removes the marker, so
                            // a call with isCheck false clears every checked cell.
                            if (ConvertHelpers.ConvertToDouble(valueSNay) != ConvertHelpers.ConvertToDouble(valueSKy) && isCheck)
                            {
                                if (sheet.Cells[SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamNay_Den - 1].BackColor != System.Drawing.Color.Pink)
                                {
                                    // currentLevel is raised only when a new marker is set; a
                                    // mismatch on a pink cell neither recolors the cell nor raises
                                    // the level.
                                    currentLevel = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamNay_Den - 1, tenDVTNoiDung1);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamNay_Den - 1, false);
                            }
                        }
                    }
                    if (File.Exists(rsDfs[0]))
                    {
                        if (SheetInfoHTKKRead.StaticCells[i].CellTemplate.ColIndex == colSoNamSau_Tu && sheet.Cells[SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamSau_Tu - 1].Locked == false)
                        {
                            var valueSNay = GeneralFunctions.GetValueCustom(sheet, SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex, colSoNamSau_Tu, "NumberCellType");
                            var valueSKy = sheet.Cells[SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamCSau_CuaSoNamCu - 1].Value;

                            if (ConvertHelpers.ConvertToDouble(valueSNay) != ConvertHelpers.ConvertToDouble(valueSKy) && isCheck)
                            {
                                if (sheet.Cells[SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamSau_Tu - 1].BackColor != System.Drawing.Color.Pink)
                                {
                                    currentLevel = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamSau_Tu - 1, tenDVTNoiDung1);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamSau_Tu - 1, false);
                            }
                        }
                    }
                    if (File.Exists(rsDfs[1]))
                    {
                        if (SheetInfoHTKKRead.StaticCells[i].CellTemplate.ColIndex == colSoNamCu_Tu && sheet.Cells[SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamNay_Den - 1].Locked == false)
                        {

                            var valueSNay = GeneralFunctions.GetValueCustom(sheet, SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex, colSoNamCu_Tu, "NumberCellType");
                            var valueSKy = sheet.Cells[SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamCu_CuaSoNamCu - 1].Value;

                            if (ConvertHelpers.ConvertToDouble(valueSNay) != ConvertHelpers.ConvertToDouble(valueSKy) && isCheck)
                            {
                                if (sheet.Cells[SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamCu_Tu - 1].BackColor != System.Drawing.Color.Pink)
                                {
                                    currentLevel = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamCu_Tu - 1, tenDVTNoiDung2);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, SheetInfoHTKKRead.StaticCells[i].CellTemplate.RowIndex - 1, colSoNamCu_Tu - 1, false);
                            }
                        }
                    }
                }
                // currentLevel never exceeds 1 in this method, so the tab can only go from white
                // to yellow; a pink or yellow tab is left alone and nothing here resets it to
                // white.
                if (currentLevel == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (currentLevel == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Handles sheet 0: with resetValue true it zeroes column W for template cells in column V
        /// within rows rowStart_Tk to rowEnd_Tk; otherwise it reads the prior-year file named by
        /// getPathDataFileOldNam and copies its column V values into column W of matching rows.
        /// </summary>
        private void getSoKyTruoc_Tk(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool resetValue)
        {
            try
            {

                #region

                // The old file is scanned over rows 50 to 259 inclusive, wider than the 54 to 77
                // window the values land in, so rows are paired by the number in Path rather than
                // by row position.
                int rowStart = 50;
                int rowEnd = 259;

                int colFrom_15 = HTKKFile.ColumnLettersToIndex("V");
                int colTo_16 = HTKKFile.ColumnLettersToIndex("W");

                int colFrom_16 = HTKKFile.ColumnLettersToIndex("R");
                int colTo_17 = HTKKFile.ColumnLettersToIndex("W");

                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[sheetIndex];
                HTKKCMCSheetInfo SheetInfoHTKKRead = ToKhaiInfo.SheetInfos[sheetIndex];
                if (resetValue)
                {
                    // This loop starts at 0, unlike those in getSoKyTruoc, so the first
                    // StaticCells entry is included.
                    for (int i = 0; i < SheetInfoHTKKRead.StaticCells.Count; i++)
                    {
                        HTKKCMCCellInfo cellInfo = SheetInfoHTKKRead.StaticCells[i];
                        if (cellInfo.CellTemplate.RowIndex >= rowStart_Tk && cellInfo.CellTemplate.RowIndex <= rowEnd_Tk)
                        {
                            if (cellInfo.CellTemplate.ColIndex == colFrom_15)
                            {
                                sheet.Cells[cellInfo.CellTemplate.RowIndex - 1, colTo_16 - 1].Value = 0;
                            }
                        }
                    }
                }
                else
                {
                    List<string> rsDfs = getPathDataFileOldNam(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                    string dfileOld = rsDfs[0];
                    // "_TL" is removed from the built name before the existence check; when no
                    // such file exists, column W is left untouched.
                    dfileOld = dfileOld.Replace("_TL", "");
                    if (File.Exists(dfileOld))
                    {
                        HTKKCMCSheetInfo SheetInfoHTKKReadOld = new HTKKCMCSheetInfo();

                        SheetInfoHTKKReadOld.GetDetailSheetInfo(dfileOld);
                        for (int i = 0; i < SheetInfoHTKKReadOld.StaticCells.Count; i++)
                        {
                            HTKKCMCCellInfo cellInfo = SheetInfoHTKKReadOld.StaticCells[i];
                            if (cellInfo.CellTemplate.RowIndex >= rowStart && cellInfo.CellTemplate.RowIndex <= rowEnd)
                            {
                                if (cellInfo.CellTemplate.ColIndex == colFrom_15)
                                {
                                    // An old cell is matched to a new one whose Path holds the
                                    // same number and lies in the target rows. Find returns the
                                    // first such cell, and when nothing matches the value is
                                    // dropped.
                                    var ctOld = GeneralFunctions.GetNumberInString(cellInfo.Path);
                                    var cellNew = SheetInfoHTKKRead.StaticCells.Find(cellItem => GeneralFunctions.GetNumberInString(cellItem.Path) == ctOld && cellItem.CellTemplate.RowIndex >= rowStart_Tk && cellItem.CellTemplate.RowIndex <= rowEnd_Tk);
                                    if (cellNew != null)
                                        sheet.Cells[cellNew.CellTemplate.RowIndex - 1, colTo_16 - 1].Value = ConvertHelpers.ConvertToDouble(cellInfo.Value);

                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, as in getSoKyTruoc, so ButtonClick_0 completes
                // normally.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Builds a single path for the year before the period: the sheet's DataFile path plus "_",
        /// Nam minus one, the shifted start date, an end date one year later less a day, the money
        /// unit and VersionXML stripped of dots and underscores, ending in ".xml".
        /// </summary>
        private List<string> getPathDataFileOldNam(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> Result = new List<string>();
            try
            {
                string currFile = HTKKConfig.DATAFILES + @"\" + TTinChung.mst + @"\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string jan_1, dec_31, tuNgay;
                jan_1 = dec_31 = tuNgay = "";
                string donViTien = "";
                // DonViTinhMa "NT" puts "NT" in the name; every other value, including null, puts
                // "VND".
                if (PeriodInfo.DonViTinhMa == "NT")
                    donViTien = "NT";
                else donViTien = "VND";
                // With no TuNgay the result is the bare DataFile path with no suffix.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay))
                {
                    Result.Add(currFile);
                    return Result;
                }
                jan_1 = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                // jan_1 is read back as dd/MM/yyyy, which needs a two-digit day and month and a
                // four-digit year; shorter text throws from Substring or ParseExact, and the catch
                // then returns a list holding an empty string.
                tuNgay = jan_1.Substring(0, 2) + "/" + jan_1.Substring(2, 2) + "/" + jan_1.Substring(4, 4);
                DateTime ngayTuNgay = DateTime.ParseExact(tuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                // Adding 12 months and removing one day gives the last day of the twelve-month
                // span, so a start on the first of a month ends on the last day of the month
                // before, one year later, written as ddMMyyyy without separators.
                DateTime ngayDenNgay = ngayTuNgay.AddMonths(12);
                ngayDenNgay = ngayDenNgay.AddDays(-1);
                dec_31 = ngayDenNgay.ToString("ddMMyyyy");
                currFile = currFile + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + jan_1 + "_" + dec_31 + "_" + donViTien + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                Result.Add(currFile);
            }
            catch (Exception ex)
            {
                // The empty entry keeps position 0 readable for getSoKyTruoc_Tk, where File.Exists
                // on an empty string returns false and no cell is changed.
                Result.Add("");
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return Result;
        }
    }
}
