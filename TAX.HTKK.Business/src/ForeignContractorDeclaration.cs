/*
 * Keeps the foreign-contractor declaration grid on sheet 0 of a FarPoint spread consistent and
 * checks it before it is accepted. When the period type is "D", the period text is stamped into
 * column AD of every data row of the first table. Edits to a data row rebuild the Excel-style
 * formulas for columns AU and BM, and every processed edit refreshes cell S_33 from BF_33. The
 * validation pass colours invalid cells pink or yellow and records the worst level on the first
 * tab, which isValidDuLieuTK then reads back. After an Excel import, a simulated edit on every row
 * rebuilds the lost formulas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state of its own: every public method receives the spread and the declaration
    /// metadata on each call, so the caller decides the order of calls.
    /// </summary>
    public class ForeignContractorDeclaration
    {
        #region TẠO MỚI
        /// <summary>
        /// Fills column AD of each data row with the period text and locks it so the user cannot
        /// change it, for the first table of the first sheet only.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {

            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheets = ToKhaiInfo.SheetInfos[0];
                // Only the "D" period type is stamped; for any other value the sheet is left
                // untouched.
                if (PeriodInfo.KieuKy == "D")
                {
                    #region HORIZONTAL TABLE
                    #region
                        // DataLocationTemplateRowStart is 1-based and Cells is 0-based, hence the
                        // minus one; with a start of 20 and 3 rows, rows 19 to 21 are stamped, and
                        // an empty table writes nothing.
                        int startRow1 = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                        int rLuot = startRow1 + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                        for (int row = startRow1; row <= rLuot; row ++)
                        {
                            // ColumnLettersToIndex is 1-based here as well, so subtracting one
                            // gives the 0-based column of AD.
                            sView.Cells[row, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.kyKKhai;
                            sView.Cells[row, HTKKFile.ColumnLettersToIndex("AD") - 1].Locked = true;
                        }
                    #endregion
                    #endregion
                }               
            }            
            catch (Exception ex)
            {
                // Failures are only logged, so a broken template leaves the column partly filled
                // without stopping the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same stamping as AutoBindData_0, for use when the period is applied again.
        /// </summary>
        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheets = ToKhaiInfo.SheetInfos[0];

                if (PeriodInfo.KieuKy == "D")
                {
                    #region HORIZONTAL TABLE
                    #region
                        // Computes the same 0-based row range as AutoBindData_0; the two must stay
                        // in step or rows would differ between creation and update.
                        int startRow1 = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                        int rLuot = startRow1 + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                        for (int row = startRow1; row <= rLuot; row ++)
                        {
                            sView.Cells[row, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = PeriodInfo.kyKKhai;
                            sView.Cells[row, HTKKFile.ColumnLettersToIndex("AD") - 1].Locked = true;
                        }
                    #endregion
                    #endregion
                }               
            }
            catch (Exception ex)
            {
                // Like AutoBindData_0, this swallows the exception after logging it.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reacts to a button click on the sheet; only the cell at row index 5, column index 2 does
        /// anything, opening a copy of the Excel list template.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 5 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01NTNN.xls");
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Errors are logged and then passed on to the caller, but ShowBangKe handles its
                // own failures, so they rarely reach this point.
                throw ex;
            }
        }
        /// <summary>
        /// Copies an Excel template out of the installed templates folder into the temp folder and
        /// opens the copy, so the user never edits the template itself.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // GetTempPath returns a path that ends with a directory separator, so the file
                // name can be appended directly.
                string path = System.IO.Path.GetTempPath() + sFileName;
                // Overwrite is true, so opening the list again replaces the earlier temp copy
                // instead of failing because it already exists.
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, path, true);
                // Starting a document path hands it to whatever program the system has associated
                // with .xls files.
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure to copy or open the file is logged and reported to the user through
                // message 0433 rather than rethrown.
                frmMessage view0433 = new frmMessage("0433", "3", "", "Thông báo");
                view0433.ShowDialog();
            }
        }
        #endregion

        #region CELL CHANGED
        /// <summary>
        /// Entry point for a cell edit; iRow and iCol are 1-based, and edits inside the data rows
        /// go to XuLyCellChange while edits elsewhere only refresh S_33.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Stored as [column, row], both 0-based, which is the same order ArrayCellId
                // returns and XuLyCellChange compares against.
                int[] cellChangeID = { (int)iCol - 1, (int)iRow - 1 };
                // The seven cells of the edited row in a fixed order: AI, AM, AU, AY, BC, BG, BM;
                // XuLyCellChange relies on that order through its ct6 to ct12 parameters.
                List<int[]> arr = new List<int[]>() { GeneralFunctions.ArrayCellId("AI_" + iRow), GeneralFunctions.ArrayCellId("AM_" + iRow), GeneralFunctions.ArrayCellId("AU_" + iRow), GeneralFunctions.ArrayCellId("AY_" + iRow), GeneralFunctions.ArrayCellId("BC_" + iRow), GeneralFunctions.ArrayCellId("BG_" + iRow), GeneralFunctions.ArrayCellId("BM_" + iRow) };

                string nameTable = "01_NTNN";
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheets = ToKhaiInfo.SheetInfos[0];
                // The table must be named 01_NTNN; Find returns null when it is missing, and the
                // next line then throws, which is logged and rethrown.
                HTKKCMCTableInfo table = sheets.Tables.Find(delegate(HTKKCMCTableInfo tableInfo)
                {
                    return tableInfo.TableName == nameTable;
                });

                int startRow = table.Location.DataLocationTemplateRowStart;
                int endRow = startRow + table.RowsValues.Count - 1;
                // endRow is 1-based while the compared row is 0-based, so the test admits the last
                // data row and everything above it; with a start of 20 and 3 rows, 0-based rows up
                // to 21 pass and row 22 goes to the else branch.
                if (cellChangeID[1] < endRow)
                {
                    XuLyCellChange(winFpSpread.Sheets[0], cellChangeID, arr[0], arr[1], arr[2], arr[3], arr[4], arr[5], arr[6]);
                }
                else
                {

                    // Below the data rows only the S_33 text is refreshed, filled with what
                    // MoneyHelpers.MoneyToText returns for the value in BF_33.
                    string value = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "BF_33");
                    int[] cellSr = GeneralFunctions.ArrayCellId("S_33");
                    string value2 = MoneyHelpers.MoneyToText(value);
                    winFpSpread.Sheets[0].Cells[cellSr[1], cellSr[0]].Text = value2;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds the AU and BM formulas on the edited row; ct6 to ct12 are AI, AM, AU, AY, BC,
        /// BG, BM in that order, each as [column, row].
        /// </summary>
        private void XuLyCellChange(SheetView sView, int[] cellChangeID, int[] ct6, int[] ct7, int[] ct8, int[] ct9, int[] ct10, int[] ct11, int[] ct12)
        {
            try
            {
                // The 0-based row plus one gives the 1-based row used in formula text; for AI
                // 1,000,000 and AM 5, AU becomes ROUND(50,000,0) = 50,000.
                string strFormula = string.Format("ROUND(AI{0}*AM{0}/100,0)", (cellChangeID[1] + 1).ToString());
                // BM is the rounded AY×BC/100 less BG, floored at zero; AY 2,000,000, BC 10 and BG
                // 50,000 give 150,000, while BG 250,000 gives 0 instead of -50,000.
                string strFormula3 = string.Format("IF(ROUND(AY{0}*BC{0}/100,0)-BG{0} < 0,0,ROUND(AY{0}*BC{0}/100,0)-BG{0})", (cellChangeID[1] + 1).ToString());
                // Editing AI or AM puts the AU formula back; editing AU itself drops its formula
                // so the typed amount is not recalculated over.
                if (ct6[0] == cellChangeID[0] && ct6[1] == cellChangeID[1])
                {
                    sView.Cells[ct8[1], ct8[0]].Formula = strFormula;
                }
                else if (ct7[0] == cellChangeID[0] && ct7[1] == cellChangeID[1])
                {
                    sView.Cells[ct8[1], ct8[0]].Formula = strFormula;
                }
                else if (ct8[0] == cellChangeID[0] && ct8[1] == cellChangeID[1])
                {
                    sView.Cells[ct8[1], ct8[0]].Formula = "";
                }

                // A separate chain from the AU one, since an edited cell sits in only one column;
                // AY, BC and BG restore the BM formula, and a direct edit of BM drops it.
                if (ct9[0] == cellChangeID[0] && ct9[1] == cellChangeID[1])
                {
                    sView.Cells[ct12[1], ct12[0]].Formula = strFormula3;
                    #region
                    // A negative AY forces BG to zero and locks it; a later non-negative AY edit
                    // unlocks BG but leaves the zero in place.
                    if (ConvertHelpers.ConvertToDouble(sView.Cells[ct9[1], ct9[0]].Value) < 0)
                    {
                        sView.Cells[ct11[1], ct11[0]].Value = 0;
                        sView.Cells[ct11[1], ct11[0]].Locked = true;
                    }
                    else
                    {
                        sView.Cells[ct11[1], ct11[0]].Locked = false;
                    }
                    #endregion
                }
                else if (ct10[0] == cellChangeID[0] && ct10[1] == cellChangeID[1])
                {
                    sView.Cells[ct12[1], ct12[0]].Formula = strFormula3;
                }
                else if (ct11[0] == cellChangeID[0] && ct11[1] == cellChangeID[1])
                {
                    sView.Cells[ct12[1], ct12[0]].Formula = strFormula3;
                }
                else if (ct12[0] == cellChangeID[0] && ct12[1] == cellChangeID[1])
                {
                    sView.Cells[ct12[1], ct12[0]].Formula ="";
                }
                // Runs after every processed edit, so S_33 always follows BF_33 even when the
                // edited column is none of the seven.
                string value = GeneralFunctions.GetValue(sView, "BF_33");
                int[] cellSr = GeneralFunctions.ArrayCellId("S_33");
                string value2 = MoneyHelpers.MoneyToText(value);
                sView.Cells[cellSr[1], cellSr[0]].Text = value2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }       
        #endregion

        #region XU LY VALIDATE

        #region Kiểm tra Tờ khai chính
        /// <summary>
        /// Reports whether the declaration may be accepted; the answer comes from the tab colour
        /// that checkTKChinh leaves behind, so yellow warnings still return true.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // Pink means at least one error level 2 was found, or the starting level passed in for
            // sheet 0 was already 2.
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink) return false;
            return true;
        }
        /// <summary>
        /// Validates every data row of the first table and the totals row under it, marking cells
        /// pink for errors and yellow for warnings, and sets the first tab colour to the worst
        /// level.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iColor = 0;
                // The level starts from the entry for sheet 0, or 0 when there is none; 0 means
                // clean, 1 warning, 2 error, and a warning never lowers an error.
                levelWarning.TryGetValue(0, out iColor);
                HTKKCMCSheetInfo sheets = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table1 = sheets.Tables[0];
                // The 0-based row of the first data row; row j of the table is sheet row maxDole +
                // j.
                int maxDole = table1.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo1 = table1.RowsInfo;

                int colC = HTKKFormater.GetColunmIndexByColumName("C");
                int colL = HTKKFormater.GetColunmIndexByColumName("L");
                int colR = HTKKFormater.GetColunmIndexByColumName("R");
                int colX = HTKKFormater.GetColunmIndexByColumName("X");
                int colAD = HTKKFormater.GetColunmIndexByColumName("AD");

                int colAI = HTKKFormater.GetColunmIndexByColumName("AI");
                int colAM = HTKKFormater.GetColunmIndexByColumName("AM");
                int colAU = HTKKFormater.GetColunmIndexByColumName("AU");
                int colAY = HTKKFormater.GetColunmIndexByColumName("AY");
                int colBC = HTKKFormater.GetColunmIndexByColumName("BC");
                int colBG = HTKKFormater.GetColunmIndexByColumName("BG");
                int colBM = HTKKFormater.GetColunmIndexByColumName("BM");
                int colBQ = HTKKFormater.GetColunmIndexByColumName("BQ");

                // Positions follow the columns C, L, R, X, AD, AI, AM, AU, then a slot that is
                // always empty, then AY, BC, BG, BM, BQ, the layout that HaveToValidateRow is
                // given.
                string[] row = new string[14];
                List<string> listHT = new List<string>();
                List<string> listPT = new List<string>();
                bool existAU = false;
                bool existCM = false;

                for (int j = 0; j < table1.RowsValues.Count; j ++)
                {
                    row[0] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colC);
                    row[1] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colL);
                    row[2] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colR);
                    row[3] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colX);
                    row[4] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colAD);

                    row[5] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colAI);
                    row[6] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colAM);
                    row[7] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colAU);
                    row[8] = "";
                    row[9] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colAY);
                    row[10] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colBC);
                    row[11] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colBG);
                    row[12] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colBM);
                    row[13] = ConvertHelpers.ConvertCellValueToText(sView, maxDole +j, colBQ);

                    // A row that HaveToValidateRow does not select has all its marks cleared and
                    // is skipped, so it neither adds to the level nor counts towards the totals
                    // check.
                    bool flag = GeneralFunctions.HaveToValidateRow(rowInfo1, row);
                    if (!flag)
                    {                        
                        HTKKFile.RemoveValidate(sView, maxDole +j, colC);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colAU);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colBM);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colR);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colAD);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colL);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colX);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colAI);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colAM);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colAY);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colBC);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colBG);
                        HTKKFile.RemoveValidate(sView, maxDole +j, colBQ);
                        continue;
                    }
                    // Old marks are cleared before any check, so a cell fixed since the last run
                    // loses its colour even when no branch below clears it, such as the BG check.
                    HTKKFile.RemoveValidate(sView, maxDole +j, colC);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colAU);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colBM);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colR);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colAD);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colL);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colX);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colAI);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colAM);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colAY);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colBC);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colBG);
                    HTKKFile.RemoveValidate(sView, maxDole +j, colBQ);

                    // Remembers whether any checked row carries a non-zero AU or BM; the totals
                    // row is checked against these flags after the loop.
                    if (ConvertHelpers.ConvertToDouble(row[7]) != 0)
                    {
                        existAU = true;
                    }
                    if (ConvertHelpers.ConvertToDouble(row[12]) != 0)
                    {
                        existCM = true;
                    }

                    // An empty C or R is an error with message E_13.
                    if (String.IsNullOrEmpty(row[0]) && flag)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, maxDole + j, colC, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13").ToArray()), 0);
                        iColor = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, maxDole + j, colC);
                    }
                    if (string.IsNullOrEmpty(row[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, maxDole +j, colR, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13").ToArray()), 0);
                        iColor = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, maxDole +j, colR);
                    }
                    // A date is required in AD: an empty cell gives error E_25, and a date before
                    // TuNgay or after DenNgay of the period gives E_27.
                    if (!string.IsNullOrEmpty(row[4]))
                    {
                        // Text that cannot be read as dd/MM/yyyy is marked with E_27 like an
                        // out-of-range date.
                        DateTime d1 = DateTime.MinValue, d2 = DateTime.MinValue, d3 = DateTime.MinValue;
                        // The period bounds are parsed on each row; if either one cannot be read,
                        // okNgay is false and every dated row is marked E_27.
                        bool okNgay = TryParseNgay(row[4], out d1) && TryParseNgay(PeriodInfo.DenNgay, out d2) && TryParseNgay(PeriodInfo.TuNgay, out d3);

                        if (!okNgay || d1 > d2)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, maxDole +j, colAD,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27").ToArray()), 0);
                            iColor = 2;
                        }
                        else if (d1 < d3)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, maxDole + j, colAD,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27").ToArray()), 0);
                            iColor = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, maxDole + j, colAD);
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, maxDole + j, colAD,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25").ToArray()), 0);
                        iColor = 2;
                    }
                    // A tax code in L is checked only when present, so an empty L passes here,
                    // while a filled one that CheckMaSoThue rejects is error E_19.
                    if (!ValidateBase.CheckMaSoThue(row[1]) && !string.IsNullOrEmpty(row[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, maxDole + j, colL, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19").ToArray()), 0);
                        iColor = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, maxDole + j, colL);

                    double dA = ConvertHelpers.ConvertToDouble(row[7]);
                    // Recomputes what the AU and BM formulas would give, so a cell whose formula
                    // was replaced by a typed amount is compared with the computed one.
                    double d = Math.Round(ConvertHelpers.ConvertToDouble(row[5]) * ConvertHelpers.ConvertToDouble(row[6]) / 100, 0);
                    double dAB = ConvertHelpers.ConvertToDouble(row[12]);
                    double dB = Math.Round(ConvertHelpers.ConvertToDouble(row[9]) * ConvertHelpers.ConvertToDouble(row[10]) / 100, 0);
                    // Mirrors the floor at zero of the BM formula; AY 1,000,000, BC 10 and BG
                    // 120,000 give 100,000 − 120,000, so dB is 0.
                    if (dB - ConvertHelpers.ConvertToDouble(row[11]) > 0)
                    {
                        dB = dB - ConvertHelpers.ConvertToDouble(row[11]);
                    }
                    else dB = 0;
                    // A mismatch is only a warning with message E_26, since a typed amount is
                    // allowed to differ from the computed one.
                    if (dA != d)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, maxDole + j, colAU,
                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26").ToArray()));
                        if (iColor == 0) iColor = 1;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, maxDole + j, colAU);
                    }
                    if (dAB != dB)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, maxDole + j, colBM,
                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26").ToArray()));
                        if (iColor == 0) iColor = 1;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, maxDole + j, colBM);
                    }
                    double denhThueGTGT = ConvertHelpers.ConvertToDouble(row[10]);
                    double Tong_DS = ConvertHelpers.ConvertToDouble(row[9]);
                    double Tong_PT = ConvertHelpers.ConvertToDouble(row[11]);
                    // BG larger than the rounded AY×BC/100 is an error with message E_28; with AY
                    // 1,000,000 and BC 5 the limit is 50,000.
                    if (Tong_PT > Math.Round(Tong_DS * denhThueGTGT / 100, 0))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, maxDole + j, colBG,
                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28").ToArray()), 0);
                        iColor = 2;
                    }
                    // Removing every "0" makes empty text and text such as "0" or "000" both count
                    // as blank, and this case applies when R or AD is blank in that sense.
                    if (String.IsNullOrEmpty(row[2].Replace("0", ""))
                        || String.IsNullOrEmpty(row[4].Replace("0", "")))
                    {
                        if (String.IsNullOrEmpty(row[3].Replace("0", "")))
                        {
                            // Each blank amount column is then a warning with message E_29, so a
                            // row lacking R or AD can collect up to nine yellow cells.
                            HTKKFile.SetNodeBackGroundYellow(sView, (maxDole +j), colX, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29").ToArray()));
                            if (iColor == 0) iColor = 1;
                        }
                        if (String.IsNullOrEmpty(row[5].Replace("0", "")))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, (maxDole +j), colAI, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29").ToArray()));
                            if (iColor == 0) iColor = 1;
                        }
                        if (String.IsNullOrEmpty(row[6].Replace("0", "")))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, (maxDole +j), colAM, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29").ToArray()));
                            if (iColor == 0) iColor = 1;
                        }

                        if (String.IsNullOrEmpty(row[7].Replace("0", "")))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, (maxDole +j), colAU, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29").ToArray()));
                            if (iColor == 0) iColor = 1;
                        }
                        
                        if (String.IsNullOrEmpty(row[9].Replace("0", "")))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, (maxDole +j), colAY, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29").ToArray()));
                            if (iColor == 0) iColor = 1;
                        }
                        if (String.IsNullOrEmpty(row[10].Replace("0", "")))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, (maxDole +j), colBC, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29").ToArray()));
                            if (iColor == 0) iColor = 1;
                        }

                        if (String.IsNullOrEmpty(row[11].Replace("0", "")))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, (maxDole +j), colBG, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29").ToArray()));
                            if (iColor == 0) iColor = 1;
                        }

                        if (String.IsNullOrEmpty(row[12].Replace("0", "")))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, (maxDole +j), colBM, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29").ToArray()));
                            if (iColor == 0) iColor = 1;
                        }

                        if (String.IsNullOrEmpty(row[13].Replace("0", "")))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, (maxDole +j), colBQ, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29").ToArray()));
                            if (iColor == 0) iColor = 1;
                        }
                    }
                }

                // The totals row is read two rows below the last data row; with maxDole 19 and 3
                // rows, data occupies rows 19 to 21 and the totals sit in row 23.
                int startRow = maxDole + table1.RowsValues.Count + 1;

                double dAU = ConvertHelpers.ConvertToDouble(sView.Cells[startRow, colAU].Value);
                double dBM = ConvertHelpers.ConvertToDouble(sView.Cells[startRow, colBM].Value);
                // If any row has an AU amount but the AU total is zero, the total cell is error
                // E_24; without such rows its mark is cleared, and BM is handled the same way.
                if (existAU)
                {
                    if (dAU == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow, colAU,
                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24").ToArray()), 0);
                        iColor = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, startRow, colAU);
                }
                else HTKKFile.RemoveValidate(sView, startRow, colAU);
                if (existCM)
                {
                    if (dBM == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow, colBM,
                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24").ToArray()), 0);
                        iColor = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, startRow, colBM);
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, startRow, colBM);
                }

                // The tab colour is the only result of this method and the value that
                // isValidDuLieuTK tests.
                if (iColor == 2) sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (iColor == 1) sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reads dd/MM/yyyy first in the current culture and then in the invariant one, because "/"
        /// in a format stands for the culture's date separator and the invariant culture uses a
        /// literal slash.
        /// </summary>
        private static bool TryParseNgay(string s, out DateTime d)
        {
            return DateTime.TryParseExact(s, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out d)
                || DateTime.TryParseExact(s, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d);
        }
        #endregion
        #endregion

        #region FINISH IMPORT-EXCEL
        /// <summary>
        /// Replays an edit of AM and of BG on every imported row, so the AU and BM formulas are
        /// rebuilt for data that arrived without them. Rows are passed 1-based because
        /// CellChange_0 subtracts 1. Errors are logged only and not rethrown.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheets = ToKhaiInfo.SheetInfos[0];

                #region HORIZONTAL TABLE
                // Visits every table on the first sheet, though CellChange_0 always works with the
                // table named 01_NTNN.
                for (int j = 0; j < sheets.Tables.Count; j++)
                {
                    for (int i = 0; i < sheets.Tables[j].RowsValues.Count; i++)
                    {
                        // The 1-based row and column are what CellChange_0 expects; the AM call
                        // rebuilds the AU formula and the BG call rebuilds the BM formula on that
                        // row.
                        CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sheets.Tables[j].Location.DataLocationTemplateRowStart + i, HTKKFile.ColumnLettersToIndex("AM"));
                        CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sheets.Tables[j].Location.DataLocationTemplateRowStart + i, HTKKFile.ColumnLettersToIndex("BG"));
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // An exception rethrown by CellChange_0 ends the whole loop here, so rows after
                // the failing one keep whatever formulas they had.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
