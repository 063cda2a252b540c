/*
 * Runs a two-sheet FarPoint Spread form: binding and import passes fill lookup columns on sheet 0
 * and sheet 1, cell-change handlers keep a formula, lock state and lookups current, and validators
 * colour cells and sheet tabs. AutoBindData_0 stores the TTinChung and PeriodInfo that
 * AutoBindData_1 and FinishImportXML pass on, so it must run first on the same instance.
 * GetDMThueBVMT chooses a catalogue XML by period and fills the dictionary that CellEditchange_0
 * reads while column C is edited. Both catalogue loaders keep their first non-empty result for the
 * life of the object. Validation marks a cell pink for an error or yellow for a warning and, when
 * it completes, colours its sheet's tab pink, yellow or white from the level it reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;
using Newtonsoft.Json;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps state between calls: the catalogue dictionaries loaded by GetDMThueBVMT and GetDMThan,
    /// and the general and period info captured by AutoBindData_0, so later calls on the same
    /// instance use what earlier calls stored.
    /// </summary>
    public class Tbvmt01Nckt201
    {
        /// <summary>
        /// Maps the second "###" field of each catalogue item to the item's full field array.
        /// GetDMThueBVMT fills it and CellEditchange_0 reads it: index 0 goes through the lock-list
        /// test, and indexes 2 and 3 are written to columns J and Q.
        /// </summary>
        Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache of GetDMThan's filtered result. Once it holds any entry, later calls return it
        /// without reading the path or period again.
        /// </summary>
        Dictionary<string, string> dicDMThueBVMT4 = new Dictionary<string, string>();
        /// <summary>
        /// Cache of GetDMThueBVMT's key-to-value result. A non-empty cache makes later calls ignore
        /// their arguments.
        /// </summary>
        Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();
        /// <summary>
        /// Set only by AutoBindData_0 and passed on by AutoBindData_1 and FinishImportXML. Both
        /// stay null if those methods run first.
        /// </summary>
        HTKKCMCTTinChungInfo _TTinChung;
        HTKKPeriodInfo _PeriodInfo;

        //read-only
        int idxCol_C { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        /// <summary>
        /// Each property subtracts one from the helper's column number to get the zero-based index
        /// that Cells expects. The other methods do the same conversion inline.
        /// </summary>
        int idxCol_J { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        int idxCol_L { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        int idxCol_Q { get { return HTKKFile.ColumnLettersToIndex("Q") - 1; } }
        int idxCol_U { get { return HTKKFile.ColumnLettersToIndex("U") - 1; } }
        /// <summary>
        /// Resolves column AC despite its name. AutoBindData_0 reads the row code there, which is
        /// the same column CellChange_0 and FinishImportXML read through the letters "AC".
        /// </summary>
        int idxCol_AB { get { return HTKKFile.ColumnLettersToIndex("AC") - 1; } }

        #region Sự kiện

        /// <summary>
        /// This stores TTinChung and PeriodInfo in fields. AutoBindData_1 and FinishImportXML
        /// read those fields, so this must run first.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                _TTinChung = TTinChung;
                _PeriodInfo = PeriodInfo;
                // Only the first table of the first sheet is walked. iRow is zero-based because
                // DataLocationTemplateRowStart is one-based, as the "- 1" applied to it throughout
                // this class assumes.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int iRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                string sSign = "";
                // Codes are wrapped in '#' on both sides, so testing for "#" + code + "#" matches
                // whole codes only. An empty cell builds "##", which the string does not contain,
                // so blank rows are left as they were.
                string arrSignCheck = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    sSign = sView.Cells[iRow + i, idxCol_AB].Text;
                    if (arrSignCheck.Contains("#" + sSign + "#"))
                    {
                        // Column Q is only unlocked here and never locked. A row whose code is not
                        // listed keeps whatever lock it already had.
                        sView.Cells[iRow + i, idxCol_Q].Locked = false;
                    }
                    // The helper takes a one-based row, hence the extra + 1. For example, start
                    // row 10 and i = 2 give zero-based row 11 here, and 12 is passed on.
                    LayThemThongTinTieuMucTK(sView, iRow + i + 1, _TTinChung, _PeriodInfo);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. A failure on one row stops the remaining
                // rows without telling the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Walks the first table of the second sheet. The start row stays one-based because
                // both helpers subtract 1 themselves.
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[1].Tables[0];
                int iRow = tableInfo.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // Uses the stored fields rather than this method's TTinChung and PeriodInfo
                    // arguments, so AutoBindData_0 must already have run on this instance.
                    LayThemThongTinTieuMucPL01_1(sView, iRow + i, _TTinChung, _PeriodInfo);
                    LayThemThongTinTinhHuyen(sView, iRow + i);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Receives the one-based row and column of a changed cell on the first sheet. iCol is
        /// compared with the helper's column numbers before the - 1 conversion, and the Cells
        /// indexing below uses iRow - 1.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sv = winFpSpread.Sheets[0];
                int iCot = HTKKFile.ColumnLettersToIndex("C");
                int iMASOTHUE = HTKKFile.ColumnLettersToIndex("L");
                int iCot8 = HTKKFile.ColumnLettersToIndex("U");
                int iCotLoaiHH = HTKKFile.ColumnLettersToIndex("Q");
                int iColZ = HTKKFile.ColumnLettersToIndex("AC");

                string sSign = "";
                string arrSignCheck = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";
                // Reads the row code from column AC of the changed row. That code decides the lock
                // state of column Q further down.
                sSign = sv.Cells[(int)(iRow - 1), iColZ - 1].Text;

                // Each "###" becomes the changed row number. For example, a change on row 12
                // writes ROUND((L12*Q12),0) into column U.
                string sCongThucCot8 = "ROUND((L###*Q###),0)";
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                HTKKCMCDataLocation location = tableInfo.Location;
                int iRowBegin = location.DataLocationTemplateRowStart;

                List<HTKKCMCRowValue> arrRowValues = tableInfo.RowsValues;

                // The row test covers iRowBegin through iRowBegin + Count inclusive. Within that
                // range, the formula is rewritten whenever column C or L changes.
                if (iRow >= iRowBegin && iRow <= iRowBegin + arrRowValues.Count && (iCol == iCot || iCol == iMASOTHUE))
                {
                    sv.Cells[(int)(iRow - 1), iCot8 - 1].Formula = sCongThucCot8.Replace("###", iRow.ToString());
                }
                // An edit to C or Q re-evaluates the lock. Q is editable only for rows whose AC
                // code is in the list, and it is locked again otherwise.
                if (iRow >= iRowBegin && iRow <= iRowBegin + arrRowValues.Count && (iCol == iCot || iCol == iCotLoaiHH))
                {
                    if (arrSignCheck.Contains("#" + sSign + "#"))
                    {                        
                        sv.Cells[(int)(iRow - 1), iCotLoaiHH - 1].Locked = false;
                    }
                    else
                    {
                        sv.Cells[(int)(iRow - 1), iCotLoaiHH - 1].Locked = true;
                    }
                }
                // A new value in C refreshes the sub-item code in column AE and its name in column
                // AD from the code in AC.
                if (iCol == iCot)
                    LayThemThongTinTieuMucTK(sv, (int)iRow, TTinChung, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike most handlers in this class, this one logs the error and then rethrows it
                // to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Fires while column C is being edited. It reads the catalogue dictionary, so
        /// GetDMThueBVMT must already have filled it.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sv = winFpSpread.Sheets[0];
                int iCot = HTKKFile.ColumnLettersToIndex("C");
                int iCotTHTK = HTKKFile.ColumnLettersToIndex("J");
                int iCotLoaiHH = HTKKFile.ColumnLettersToIndex("Q");

                string arrSignCheck = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";
                if (iCol == iCot)
                {
                    // The trimmed C text is the key. A value missing from the catalogue throws
                    // KeyNotFoundException, which is logged and leaves J, Q and the lock
                    // untouched.
                    string[] arrData = dicDMThueBVMT[sv.Cells[(int)(iRow - 1), (int)(iCol - 1)].Text.Trim()];
                    // Only four-field catalogue entries fill J with field 2 and Q with field 3.
                    // Shorter entries change only the lock.
                    if (arrData.Length == 4)
                    {
                        sv.Cells[(int)(iRow - 1), iCotTHTK - 1].Text = arrData[2];
                        sv.Cells[(int)(iRow - 1), iCotLoaiHH - 1].Text = arrData[3];
                    }
                    // The lock follows field 0 of the catalogue entry, using the same list test
                    // that other methods apply to the AC text.
                    if (arrSignCheck.Contains("#" + arrData[0] + "#"))
                    {
                        sv.Cells[(int)(iRow - 1), iCotLoaiHH - 1].Locked = false;
                    }
                    else
                    {
                        sv.Cells[(int)(iRow - 1), iCotLoaiHH - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Works on the second sheet. A change in column D refreshes AA and AB from Z, and
                // a change in column M or O refreshes columns AC to AF from Q and R.
                SheetView sv = winFpSpread.Sheets[1];
                int iColMaTinh = HTKKFile.ColumnLettersToIndex("M");
                int iColQuan = HTKKFile.ColumnLettersToIndex("O");
                int iCot = HTKKFile.ColumnLettersToIndex("D");
                int iCotTMuc = HTKKFile.ColumnLettersToIndex("W");
                int iCotTenTMuc = HTKKFile.ColumnLettersToIndex("Z");

                if (iCol == iCot)
                    LayThemThongTinTieuMucPL01_1(sv, (int)iRow, TTinChung, PeriodInfo);
                if (iCol == iColMaTinh || iCol == iColQuan)
                    LayThemThongTinTinhHuyen(sv, (int)iRow);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Has no real period check: it returns true for any PeriodInfo.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Runs both sheet validators and returns true whatever they find. Results show only as
        /// cell and tab colours, and levelWarning is read but never written. An exception rethrown
        /// by Validate_0 propagates before Validate_1 runs.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// Checks every data row of the first sheet's first table, marking C and L, and then
        /// colours tab 0.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int valueTab = 0;
            // The stored level is only a starting value. The loop raises it whenever a row is
            // flagged.
            levelWarning.TryGetValue(0, out valueTab);
            try
            {
                SheetView sheetData = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int iRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo tableRowSetInfo = tableInfo.RowsInfo;
                // The array is sized from the row definition, but only indexes 0 to 4 are filled,
                // so the definition needs at least five cells. HaveToValidateRow receives the
                // values in the order C, J, L, Q, U.
                string[] arrValueCell = new string[tableInfo.RowsInfo.Cells.Count];
                string sMessError = HTKKFile.GetMessage(sheetData, GeneralFunctions.ArrayCellId("E_17"));
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    arrValueCell[0] = ConvertHelpers.ConvertToString(sheetData.Cells[iRow + i, idxCol_C].Value);
                    arrValueCell[1] = ConvertHelpers.ConvertToString(sheetData.Cells[iRow + i, idxCol_J].Value);
                    arrValueCell[2] = ConvertHelpers.ConvertToString(sheetData.Cells[iRow + i, idxCol_L].Value);
                    arrValueCell[3] = ConvertHelpers.ConvertToString(sheetData.Cells[iRow + i, idxCol_Q].Value);
                    arrValueCell[4] = ConvertHelpers.ConvertToString(sheetData.Cells[iRow + i, idxCol_U].Value);

                    // Rows that the helper says need no check, judged from these five values, only
                    // have column C cleared and skip both checks.
                    bool CheckValidate = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, arrValueCell);
                    if (!CheckValidate)
                    {
                        HTKKFile.RemoveValidate(sheetData, iRow + i, idxCol_C, false);
                        continue;
                    }

                    // An empty C is an error: the cell turns pink and the level becomes 2.
                    if (string.IsNullOrEmpty(arrValueCell[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetData, iRow + i, idxCol_C, sMessError, 0);
                        valueTab = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetData, iRow + i, idxCol_C, false);
                    }

                    // When C is filled, an L value that converts to 0 is a warning. Math.Max keeps
                    // an earlier 2 from being lowered to 1.
                    if (!string.IsNullOrEmpty(arrValueCell[0]) && ConvertHelpers.ConvertToDouble(arrValueCell[2]) == 0)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sheetData, iRow + i, idxCol_L, sMessError);
                        valueTab = Math.Max(valueTab, 1);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetData, iRow + i, idxCol_L, false);
                    }
                }

                // Level 2 wins over 1, and level 0 paints tab 0 white. Because valueTab starts at
                // the stored level, a stored 2 keeps the tab pink even when every row passes.
                if (valueTab == 2)
                    sheetData.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (valueTab == 1)
                    sheetData.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sheetData.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is rethrown after logging. Validate_1, by contrast,
                // swallows its errors.
                throw ex;
            }
        }

        /// <summary>
        /// Checks the second sheet's rows, the 100 total of column U, and whether the column X sums
        /// per Z code match column U on the first sheet, then colours tab 1.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int valueTab = 0;
            // On a visible second sheet, this starting value is overwritten, because the total
            // check further down assigns 1 or 0 outright.
            levelWarning.TryGetValue(1, out valueTab);
            try
            {
                // The message texts come from fixed cells in column E of the last sheet, at
                // zero-based rows 16, 17, 20, 21, 26 and 27. The strings that are used serve only
                // as messages attached to flagged cells.
                string sThuePhaiNop = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string sCot4TK2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string sDoanhThuTK2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string isNumberRequired = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string sMatinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string s44_CTQ33 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[26, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string s45_CTQ33 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // A hidden second sheet means nothing is checked and tab 1 keeps its colour. The
                // return comes after the message reads, so the last sheet must exist either way.
                SheetView sheetDataBoSung = winFpSpread.Sheets[1].Visible ? winFpSpread.Sheets[1] : null;
                SheetView sheetData = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetDataBoSung == null) return;
                HTKKCMCSheetInfo sheetInfoBoSung = ToKhaiInfo.SheetInfos[1];
                List<int> lstCheckMaThue = new List<int>();

                int icol_D = HTKKFile.ColumnLettersToIndex("D");
                int icol_F = HTKKFile.ColumnLettersToIndex("F");
                int icol_L = HTKKFile.ColumnLettersToIndex("L");

                int icol_M = HTKKFile.ColumnLettersToIndex("M");
                int icol_O = HTKKFile.ColumnLettersToIndex("O");
                int icol_S = HTKKFile.ColumnLettersToIndex("S");
                int icol_T = HTKKFile.ColumnLettersToIndex("T");
                int icol_U = HTKKFile.ColumnLettersToIndex("U");
                int icol_V = HTKKFile.ColumnLettersToIndex("V");
                int icol_W = HTKKFile.ColumnLettersToIndex("W");
                int icol_X = HTKKFile.ColumnLettersToIndex("X");
                int icol_Z = HTKKFile.ColumnLettersToIndex("Z");
                // Ends as the one-based row number of the last data row of the last table walked.
                // That number places the total warning below.
                var iColMaTmuc = 0;
                // Sum of column U over the rows that need checking. It must come to exactly 100.
                decimal dTongTLDT = 0;
                // Stays true only when no row on the sheet needs checking, which suppresses the
                // total warning for an empty sheet.
                bool bFlagCheckFormula = true;

                // Maps each column Z code to the sum of column X over validated rows that carry
                // it. These sums are later compared with column U of the first sheet.
                Dictionary<string, double> dicMaTmuc = new Dictionary<string, double>();
                for (int i = 0; i < sheetInfoBoSung.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfoBoSung.Tables[i];
                    HTKKCMCDataLocation location = tableInfo.Location;
                    int iRowBegin = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> arrRowValues = tableInfo.RowsValues;
                    HTKKCMCRowInfo arrRowInfo = tableInfo.RowsInfo;

                    for (int j = 0; j < arrRowValues.Count; j++)
                    {
                        iColMaTmuc = iRowBegin + j;

                        string sCot1 = ConvertHelpers.ConvertToString(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_D - 1].Value);
                        string sTMCha = ConvertHelpers.ConvertToString(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_F - 1].Value);
                        string sKQCot5 = ConvertHelpers.ConvertToString(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_L - 1].Value);
                        string sCot8_9 = ConvertHelpers.ConvertToString(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_M - 1].Value);
                        string sMst = ConvertHelpers.ConvertToString(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_O - 1].Value);
                        string sNamKhoan = ConvertHelpers.ConvertToString(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_S - 1].Value);
                        string sNoiDKyHD = ConvertHelpers.ConvertToString(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_T - 1].Value);
                        string sSoHD = ConvertHelpers.ConvertToString(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_U - 1].Value);
                        string sNgayKi = ConvertHelpers.ConvertToString(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_V - 1].Value);
                        string jLoaiTL = ConvertHelpers.ConvertToString(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_W - 1].Value);

                        // D and X are cleared on every row before the checks, so marks left by the
                        // cross-check below do not outlive a corrected value.
                        HTKKFile.RemoveValidate(sheetDataBoSung, iRowBegin + j - 1, icol_D - 1, false);
                        HTKKFile.RemoveValidate(sheetDataBoSung, iRowBegin + j - 1, icol_X - 1, false);

                        string sCot = sheetDataBoSung.Cells[iRowBegin + j - 1, icol_Z - 1].Text.Trim();
                        double dChill_Ct = Convert.ToDouble(sheetDataBoSung.Cells[iRowBegin + j - 1, icol_X - 1].Value);
                        string sMessage = "";
                        #region Group Validator

                        // The decision uses the row's stored RowValue list from the table model,
                        // not the cell values read above.
                        bool hasFormular = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, arrRowValues[j].RowValue.ToArray());
                        // Rows that need no check have F and L cleared and add nothing to the U
                        // total or the Z sums.
                        if (!hasFormular)
                        {
                            HTKKFile.RemoveValidate(sheetDataBoSung, iRowBegin + j - 1, icol_F - 1, false);
                            HTKKFile.RemoveValidate(sheetDataBoSung, iRowBegin + j - 1, icol_L - 1, false);
                        }
                        else
                        {
                            bFlagCheckFormula = false;

                            if (HTKKFormater.isNullString(sTMCha))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetDataBoSung, iRowBegin + j - 1, icol_F - 1, isNumberRequired, 0);
                                // lstCheckMaThue gets one entry per F check and one per L check,
                                // with 1 meaning an error. Any 1 later lifts the level to 2.
                                lstCheckMaThue.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetDataBoSung, iRowBegin + j - 1, icol_F - 1, false);
                                lstCheckMaThue.Add(0);
                            }

                            int count = arrRowValues.Count(p => p.RowValue[3].Equals(sKQCot5));
                            // L is checked in order: empty first, then ValidateBase.CheckMaSoThue.
                            // Each failure carries its own message, and only a value passing both
                            // is cleared.
                            if (HTKKFormater.isNullString(sKQCot5))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetDataBoSung, iRowBegin + j - 1, icol_L - 1, sMatinh, 0);
                                lstCheckMaThue.Add(1);
                            }
                            else if (!ValidateBase.CheckMaSoThue(sKQCot5))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetDataBoSung, iRowBegin + j - 1, icol_L - 1, sCot4TK2, 0);
                                lstCheckMaThue.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheetDataBoSung, iRowBegin + j - 1, icol_L - 1, false);
                                lstCheckMaThue.Add(0);
                            }

                            //Tổng TLDT
                            dTongTLDT += (decimal)ConvertHelpers.ConvertToDouble(sSoHD);
                            // Rows with a blank Z are left out of the sums, so they are never
                            // cross-checked against the first sheet.
                            if (!string.IsNullOrEmpty(sCot))
                            {
                                // For example, two rows with Z code K and X values of 300 and 200
                                // leave dicMaTmuc[K] at 500.
                                if (!dicMaTmuc.ContainsKey(sCot))
                                    dicMaTmuc.Add(sCot, dChill_Ct);
                                else
                                    dicMaTmuc[sCot] = (dicMaTmuc[sCot] + dChill_Ct);
                            }
                        }
                        #endregion
                    }
                }

                // For example, U values of 60 and 30 sum to 90, so a yellow warning is set; values
                // of 60 and 40 clear it. The comparison is exact, so 99.99 also warns.
                if (dTongTLDT != 100 && !bFlagCheckFormula)
                {
                    // The target is zero-based row iColMaTmuc + 1, which is the one-based row two
                    // below the last data row. With start 10 and three rows, iColMaTmuc is 12 and
                    // the flag lands on one-based row 14.
                    HTKKFile.SetNodeBackGroundYellow(sheetDataBoSung, iColMaTmuc + 2 - 1, icol_U - 1, sThuePhaiNop);
                    valueTab = 1;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetDataBoSung, iColMaTmuc + 2 - 1, icol_U - 1);
                    // Resetting to 0 here drops any starting level. Later steps can only raise it
                    // to 2.
                    valueTab = 0;
                }

                // Despite its name, this is the first sheet's table, the one searched for matching
                // AC codes.
                HTKKCMCTableInfo tableInfoBS = sheetInfo.Tables[0];
                HTKKCMCSheetInfo sheetInfoCT2 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfoCT2 = sheetInfoCT2.Tables[0];
                int iRowBeginCT2 = tableInfoCT2.Location.DataLocationTemplateRowStart;
                //Ma Chi Tieu
                int icol_AC = HTKKFile.ColumnLettersToIndex("AC");
                int icol_GTri = HTKKFile.ColumnLettersToIndex("U");

                // Only the first table of the second sheet is cross-checked, while the sums above
                // include rows from every table.
                for (int i = 0; i < tableInfoCT2.RowsValues.Count; i++)
                {
                    string strMa_Tmuc = sheetDataBoSung.Cells[iRowBeginCT2 + i - 1, icol_Z - 1].Text.Trim();

                    if (dicMaTmuc.ContainsKey(strMa_Tmuc))
                    {
                        // Finds first-sheet rows whose AC text equals the Z code. The returned
                        // indexes are treated as one-based, hence the - 1 below.
                        List<int> lstRowIndex_TMuc = GeneralFunctions.GetRowIndexInSViewByCompare(sheetData, tableInfoBS, icol_AC, strMa_Tmuc);
                        if (lstRowIndex_TMuc.Count > 0)
                        {
                            foreach (int rowIndex_Tmuc in lstRowIndex_TMuc)
                            {
                                double dGTri = Convert.ToDouble(sheetData.Cells[rowIndex_Tmuc - 1, icol_GTri - 1].Value);
                                // The comparison is an exact double comparison: the summed X must
                                // equal U on every matching first-sheet row, or the X cell of this
                                // row turns pink. Every row that shares the code is marked the
                                // same way.
                                if (dicMaTmuc[strMa_Tmuc] != dGTri)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetDataBoSung, iRowBeginCT2 + i - 1, icol_X - 1, s44_CTQ33, 0);
                                    valueTab = 2;
                                }
                            }
                        }
                        else
                        {
                            // A code with no matching first-sheet row marks column D of this row
                            // instead.
                            HTKKFile.SetNodeBackGroundPink(sheetDataBoSung, iRowBeginCT2 + i - 1, icol_D - 1, s45_CTQ33, 0);
                            valueTab = 2;
                        }

                    }
                }

                for (int i = 0; i < lstCheckMaThue.Count; i++)
                {
                    if (lstCheckMaThue[i] == 1)
                    {
                        valueTab = 2;
                        break;
                    }
                }

                // Level 2 turns tab 1 pink, level 1 yellow and level 0 white.
                if (valueTab == 2)
                    sheetDataBoSung.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (valueTab == 1)
                    sheetDataBoSung.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sheetDataBoSung.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Picks a catalogue file for the period, reads its Item elements, fills both catalogue
        /// dictionaries and returns the key-to-value map. Null means the file is missing or loading
        /// failed.
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

                #region Lay Catalog_DM_thue_BVMT
                string xmlDMThue;
                string sFileName = "";
                // Each entry is parsed below as a month from its first two characters and a year
                // from the rest. The chosen entry becomes part of the file name.
                xmlDMThue = "112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
                string[] arrDMThue = xmlDMThue.Split(new char[] { '#' });
                DateTime maxCatalogeDate;
                // Holds the best date so far. It starts equal to the list's final entry, which the
                // comparison below still accepts, so that entry is the fallback when no newer one
                // fits.
                DateTime today = new System.DateTime(1900, 1, 1);
                int iNam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int iThang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // A non-empty cache is returned even for a different pathFile or period.
                if (dicDMThueBVMTTmp.Count > 0) return dicDMThueBVMTTmp;
                string duongdanCat = "";
                // Only a KieuKy of "M" or "D" picks a file. Any other value leaves sFileName
                // empty, and the path ends in "Catalogue_DM_thue_BVMT_.xml".
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    // The cutoff is the last day of the period's month: the first day, plus one
                    // month, minus one day. A month of 0 or a year of 0 makes the DateTime
                    // constructor throw, and the method returns null.
                    maxCatalogeDate = new System.DateTime(iNam, iThang, 1);
                    maxCatalogeDate = maxCatalogeDate.AddMonths(1);
                    maxCatalogeDate = maxCatalogeDate.AddDays(-1);
                    for (int i = 0; i < arrDMThue.Length; i++)
                    {
                        DateTime itemDate = new System.DateTime(ConvertHelpers.ConvertToInt(arrDMThue[i].Substring(2), 0), ConvertHelpers.ConvertToInt(arrDMThue[i].Substring(0, 2), 0), 1);
                        // Entries after the cutoff are skipped, and among the rest the latest is
                        // kept whatever the list order. An equal date replaces the current choice.
                        int iresult = DateTime.Compare(maxCatalogeDate, itemDate);
                        if (iresult < 0) continue;
                        else
                        {
                            int result = DateTime.Compare(itemDate, today);
                            if (result < 0) continue;
                            else
                            {
                                today = itemDate;
                                sFileName = arrDMThue[i];
                            }
                        }
                    }
                }
                duongdanCat = pathFile + "\\Catalogue_DM_thue_BVMT_" + sFileName + ".xml";
                #endregion

                Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                XmlDocument docxml = new XmlDocument();
                // With no resolver, DTDs or external entities referenced by the file are not
                // fetched while it loads.
                docxml.XmlResolver = null;
                // A missing file returns null and leaves both fields untouched, so a later call
                // tries again.
                if (!File.Exists(duongdanCat)) return null;
                docxml.Load(duongdanCat);
                XmlNodeList arrnodes = docxml.GetElementsByTagName("Item");
                foreach (XmlNode node in arrnodes)
                {
                    string sValueItem = node.Attributes["Value"].Value;
                    // A Value must hold at least two "###"-separated fields, or indexing throws
                    // and the method returns null. A duplicate field 0 or field 1 makes Add throw
                    // in the same way, before any field of the class is assigned.
                    string[] arrData = Regex.Split(sValueItem, "###");
                    string strKey = arrData[0];
                    string strvalues = arrData[1];
                    dicResult.Add(strKey, strvalues);
                    //Data [0] - [1]thuế [2]TTHK [3]Loại HH
                    dicDMThueBVMT.Add(arrData[1], arrData);
                }
                // CellEditchange_0 looks rows up in this dictionary, so the catalogue must be
                // loaded before column C can be edited.
                this.dicDMThueBVMT = dicDMThueBVMT;
                // Assigned only after every item has loaded, so a failed load never leaves a
                // half-filled cache.
                dicDMThueBVMTTmp = dicResult;
                return dicResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lấy danh mục thành
        /// </summary>
        /// <param name="pathFile"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMThan(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            // Uses the same file choice and parsing as GetDMThueBVMT, but keeps only items whose
            // key starts with "0102". It does not touch the dictionary that CellEditchange_0
            // reads.
            try
            {

                #region Lay Catalog_DM_thue_BVMT
                string xmlDMThue;
                string sFileName = "";
                xmlDMThue = "112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
                string[] arrDMThue = xmlDMThue.Split(new char[] { '#' });
                DateTime maxCatalogeDate;
                DateTime today = new System.DateTime(1900, 1, 1);
                int iNam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int iThang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // This is cached separately from GetDMThueBVMT, so each of the two keeps its
                // own first result.
                if (dicDMThueBVMT4.Count > 0) return dicDMThueBVMT4;

                string duongdanCat = "";

                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    maxCatalogeDate = new System.DateTime(iNam, iThang, 1);
                    maxCatalogeDate = maxCatalogeDate.AddMonths(1);
                    maxCatalogeDate = maxCatalogeDate.AddDays(-1);
                    for (int i = 0; i < arrDMThue.Length; i++)
                    {
                        DateTime itemDate = new System.DateTime(ConvertHelpers.ConvertToInt(arrDMThue[i].Substring(2), 0), ConvertHelpers.ConvertToInt(arrDMThue[i].Substring(0, 2), 0), 1);
                        int iresult = DateTime.Compare(maxCatalogeDate, itemDate);
                        if (iresult < 0) continue;
                        else
                        {
                            int result = DateTime.Compare(itemDate, today);
                            if (result < 0) continue;
                            else
                            {
                                today = itemDate;
                                sFileName = arrDMThue[i];
                            }
                        }
                    }
                }
                duongdanCat = pathFile + "\\Catalogue_DM_thue_BVMT_" + sFileName + ".xml";
                #endregion

                Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                XmlDocument docxml = new XmlDocument();
                docxml.XmlResolver = null;
                if (!File.Exists(duongdanCat)) return null;
                docxml.Load(duongdanCat);
                XmlNodeList arrnodes = docxml.GetElementsByTagName("Item");
                foreach (XmlNode node in arrnodes)
                {
                    string sValueItem = node.Attributes["Value"].Value;
                    string[] arrData = Regex.Split(sValueItem, "###");
                    string strKey = arrData[0];
                    string strvalues = arrData[1];
                    // A key shorter than four characters throws in Substring, so the whole load
                    // returns null.
                    if (strKey.Substring(0, 4).Equals("0102"))
                        dicResult.Add(strKey, strvalues);
                }
                // An empty filtered result is stored but does not act as a cache, because the
                // check above needs Count > 0.
                this.dicDMThueBVMT4 = dicResult;
                return dicResult;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Dinh dang row khi khi xml xong
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Repeats the binding done by AutoBindData_0 and AutoBindData_1, using the stored
            // fields, so AutoBindData_0 must have run on this instance.
            try
            {
                #region ToKhai

                SheetView sheetData = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int iRow = tableInfo.Location.DataLocationTemplateRowStart - 1;

                string sSign = "";
                int iColZ = HTKKFile.ColumnLettersToIndex("AC");
                string arrSignCheck = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    sSign = sheetData.Cells[iRow + i, iColZ - 1].Text;
                    if (arrSignCheck.Contains("#" + sSign + "#"))
                    {
                        // Q is only unlocked here, so rows whose code is not listed keep the lock
                        // state they had before.
                        sheetData.Cells[iRow + i, idxCol_Q].Locked = false;
                    }
                    LayThemThongTinTieuMucTK(sheetData, iRow + i + 1, _TTinChung, _PeriodInfo);
                }
                #endregion

                #region Phu luc 01-1

                SheetView sheetDataBoSung = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoBoSung = ToKhaiInfo.SheetInfos[1];
                // Only the sheet info is null-checked. The spread must still have a second sheet,
                // because it is fetched above unconditionally.
                if (sheetInfoBoSung != null)
                {
                    HTKKCMCTableInfo tableInfoBS = sheetInfoBoSung.Tables[0];
                    int iRowBS = tableInfoBS.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tableInfoBS.RowsValues.Count; i++)
                    {
                        LayThemThongTinTieuMucPL01_1(sheetDataBoSung, iRowBS + i, _TTinChung, _PeriodInfo);
                        LayThemThongTinTinhHuyen(sheetDataBoSung, iRowBS + i);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Logged and then rethrown, like Validate_0 and CellChange_0.
                throw ex;
            }
        }

        /// <summary>
        /// Fills columns AB and AA of a second-sheet row from the code in Z, taking a one-based
        /// iRow. A blank Z leaves both columns as they were.
        /// </summary>
        public void LayThemThongTinTieuMucPL01_1(FarPoint.Win.Spread.SheetView sView, int iRow, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int colMaHH = HTKKFile.ColumnLettersToIndex("Z");
                int colTenTMuc = HTKKFile.ColumnLettersToIndex("AA");
                int colMaTMuc = HTKKFile.ColumnLettersToIndex("AB");

                string valueMaHH = sView.Cells[iRow - 1, colMaHH - 1].Text;
                if (!string.IsNullOrEmpty(valueMaHH))
                {
                    string maTMuc = GeneralFunctions.GetMaTieuMucByMaHH(valueMaHH, "BVMT");
                    sView.Cells[iRow - 1, colMaTMuc - 1].Text = maTMuc;

                    // The name is looked up as of the date that GetNgayDauKyKeKhai derives from
                    // TTinChung and PeriodInfo, so it depends on the info passed in.
                    DateTime ngayDauKyKeKhai = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                    string sTenTMuc = GeneralFunctions.GetTenTmByMaTm(maTMuc, ngayDauKyKeKhai);
                    sView.Cells[iRow - 1, colTenTMuc - 1].Text = sTenTMuc;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads Q and R of a one-based second-sheet row. When Q is filled, it has the shared
        /// helper write into columns AC to AF; a blank Q leaves those columns untouched.
        /// </summary>
        public void LayThemThongTinTinhHuyen(FarPoint.Win.Spread.SheetView sView, int iRow)
        {
            try
            {
                int colMaQH = HTKKFile.ColumnLettersToIndex("Q");
                int colMaTinh = HTKKFile.ColumnLettersToIndex("R");

                int colTenQH = HTKKFile.ColumnLettersToIndex("AC");
                int colChuongTMuc = HTKKFile.ColumnLettersToIndex("AD");
                int colLKT = HTKKFile.ColumnLettersToIndex("AE");
                int colTMuc = HTKKFile.ColumnLettersToIndex("AF");

                string valueMaQH = sView.Cells[iRow - 1, colMaQH - 1].Text;
                string valueMaTinh = sView.Cells[iRow - 1, colMaTinh - 1].Text;
                if (!string.IsNullOrEmpty(valueMaQH))
                {
                    GeneralFunctions.ThayDoiTinhTheoCQTDangBang2(valueMaQH, valueMaTinh, sView,
                        colTenQH, colChuongTMuc, colLKT, colTMuc, iRow, true);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet-0 counterpart of the method above: the code in AC gives the sub-item code written
        /// to AE and its name written to AD. A blank AC changes nothing.
        /// </summary>
        public void LayThemThongTinTieuMucTK(FarPoint.Win.Spread.SheetView sView, int iRow, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int icol = HTKKFile.ColumnLettersToIndex("AC");
                int iCot26 = HTKKFile.ColumnLettersToIndex("AD");
                int iCot27 = HTKKFile.ColumnLettersToIndex("AE");
                string valueCot = sView.Cells[iRow - 1, icol - 1].Text;
                if (!string.IsNullOrEmpty(valueCot))
                {
                    string sMaTm = GeneralFunctions.GetMaTieuMucByMaHH(valueCot, "BVMT");
                    sView.Cells[iRow - 1, iCot27 - 1].Text = sMaTm;

                    DateTime dNgayCapNhatDMTM = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                    string sTenTm = GeneralFunctions.GetTenTmByMaTm(sMaTm, dNgayCapNhatDMTM);
                    sView.Cells[iRow - 1, iCot26 - 1].Text = sTenTm;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

    }

}
