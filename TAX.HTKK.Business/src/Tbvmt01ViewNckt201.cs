/*
 * Drives the per-row behaviour of a two-sheet FarPoint Spread form. It locks or unlocks column Q
 * per row against a fixed code list, writes a rounding formula into column U, and fills columns J
 * and Q from an XML catalogue chosen by period. It also validates both sheets by colouring cells
 * and sheet tabs. GetDMThueBVMT must run before CellEditchange_0, because it fills the
 * dicDMThueBVMT lookup that the edit handler reads. Both catalogue loaders cache their first
 * result in instance fields, so later calls return that map whatever period they are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using FarPoint.Win.Spread;
using System.Drawing;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public class Tbvmt01ViewNckt201
    {
        /// <summary>
        /// ColumnLettersToIndex gives a 1-based column number; subtracting 1 turns it into the
        /// 0-based index that sView.Cells expects.
        /// </summary>
        int idxCol_C { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        int idxCol_J { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        int idxCol_L { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        int idxCol_Q { get { return HTKKFile.ColumnLettersToIndex("Q") - 1; } }
        int idxCol_U { get { return HTKKFile.ColumnLettersToIndex("U") - 1; } }
        /// <summary>
        /// Despite its name, this property points at column AC, the column whose text is matched
        /// against the code list.
        /// </summary>
        int idxCol_AB { get { return HTKKFile.ColumnLettersToIndex("AC") - 1; } }
        /// <summary>
        /// Filled by GetDMThueBVMT; each key is the second "###" field of a catalogue item, and
        /// each value is all of that item's fields. CellEditchange_0 reads it.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache for GetDMThan; once it is non-empty, GetDMThan returns it without reading the file
        /// again.
        /// </summary>
        private Dictionary<string, string> dicDMThueBVMT4 = new Dictionary<string, string>();
        /// <summary>
        /// Cache for GetDMThueBVMT's returned map (first field to second field); once it is
        /// non-empty, GetDMThueBVMT returns it at once.
        /// </summary>
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();

        /// <summary>
        /// Auto bind data
        /// </summary>
        /// <param name="sView">SheetView</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        /// <param name="TTinChung">HTKKCMCTTinChungInfo</param>
        /// <param name="PeriodInfo">HTKKPeriodInfo</param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                // DataLocationTemplateRowStart is treated as 1-based here, so subtracting 1 gives
                // the 0-based first data row, used with rowIdx directly.
                int startRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                string val_Col_AB = "";
                // Wrapping the cell text in # before calling Contains means only a whole listed
                // code matches, not a fragment of one. This method only ever unlocks; rows whose
                // code is not listed keep whatever lock state they already have.
                string lstVale = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";
                for (int rowIdx = 0; rowIdx < tableInfo.RowsValues.Count; rowIdx++)
                {
                    val_Col_AB = sView.Cells[startRow + rowIdx, idxCol_AB].Text;
                    if (lstVale.Contains("#" + val_Col_AB + "#"))
                    {
                        sView.Cells[startRow + rowIdx, idxCol_Q].Locked = false;
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs after a cell change. iRow and iCol are compared directly with ColumnLettersToIndex
        /// results, so both are 1-based, and every cell access subtracts 1.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView view = winFpSpread.Sheets[0];
                int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
                int idxCol_L = HTKKFile.ColumnLettersToIndex("L");
                int idxCol_U = HTKKFile.ColumnLettersToIndex("U");
                int idxCol_Q = HTKKFile.ColumnLettersToIndex("Q");
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
                string val_Col_AB = "";
                string lstVale = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";

                // Reads column AC of the changed row before any range check, because both branches
                // below may need it.
                val_Col_AB = view.Cells[(int)iRow - 1, idxCol_AC - 1].Text;

                // ### is replaced by the 1-based row number, so a change on row 12 writes
                // ROUND((L12*Q12),0) into column U of that row.
                string formulaColL = "ROUND((L###*Q###),0)";

                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                int startRow = dataLocation.DataLocationTemplateRowStart;
                List<HTKKCMCRowValue> rows = tableInfo.RowsValues;
                // A change in column C or L within the table's row range rewrites the column U
                // formula. Because ### is the same row, the formula always refers to its own row.
                if (iRow >= startRow && iRow <= startRow + rows.Count && (iCol == idxCol_C || iCol == idxCol_L))
                {
                    view.Cells[(int)iRow - 1, idxCol_U - 1].Formula = formulaColL.Replace("###", iRow.ToString());
                }

                // A change in column C or Q recomputes the lock on Q. Unlike AutoBindData_0, this
                // both unlocks a listed code and relocks an unlisted one.
                if (iRow >= startRow && iRow <= startRow + rows.Count && (iCol == idxCol_C || iCol == idxCol_Q))
                {
                    if (lstVale.Contains("#" + val_Col_AB + "#"))
                    {
                        view.Cells[(int)iRow - 1, idxCol_Q - 1].Locked = false;
                    }
                    else
                    {
                        view.Cells[(int)iRow - 1, idxCol_Q - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs while a cell is being edited and acts only on column C. It uses the trimmed text of
        /// C as a key into dicDMThueBVMT. A key that is absent, or a map that GetDMThueBVMT has not
        /// yet filled, throws. The catch block logs that exception and leaves the row unchanged.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
                int idxCol_J = HTKKFile.ColumnLettersToIndex("J");
                int idxCol_Q = HTKKFile.ColumnLettersToIndex("Q");
                string lstVale = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";

                if (iCol == idxCol_C)
                {
                    string[] arr = dicDMThueBVMT[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];

                    // Only catalogue items with exactly four "###" fields carry values for J and
                    // Q. For "a###b###c###d", typing b into C sets J to c and Q to d.
                    if (arr.Length == 4)
                    {
                        sView.Cells[(int)iRow - 1, idxCol_J - 1].Text = arr[2];
                        sView.Cells[(int)iRow - 1, idxCol_Q - 1].Text = arr[3];
                    }

                    // The lock decision here uses the item's first field, while AutoBindData_0,
                    // CellChange_0 and FinishImportXML test the text of column AC.
                    if (lstVale.Contains("#" + arr[0] + "#"))
                    {
                        sView.Cells[(int)iRow - 1, idxCol_Q - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[(int)iRow - 1, idxCol_Q - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The try body only returns true, so this method returns true for any period.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Check dữ liệu trên tờ khai sheet 01 và sheet 02
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        /// <param name="TTinChung">HTKKCMCTTinChungInfo</param>
        /// <param name="PeriodInfo">HTKKPeriodInfo</param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Validate_0 rethrows its exceptions, so a failure there stops the call before
            // Validate_1 runs. When both calls complete, the method returns true whatever they
            // found; results appear only as cell marks and tab colours.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// Validate sheet 01
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Severity levels: 0 = clean (white tab), 1 = warning (yellow), 2 = error (pink). A
            // later warning never lowers an earlier error, because a warning hit takes the
            // maximum.
            int result = 0;
            // Seeds the level from key 0 of levelWarning when it is present; TryGetValue leaves 0
            // when it is absent.
            levelWarning.TryGetValue(0, out result);
            try
            {
                SheetView view = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int startRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rInfo = tableInfo.RowsInfo;
                string[] arrValue = new string[tableInfo.RowsInfo.Cells.Count];
                // One message, fetched once through E_17, is used for both the pink mark on C and
                // the yellow mark on L.
                string strMessageCore = HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_17"));
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // arrValue is filled in the order C, J, L, Q, U, which is the order
                    // HaveToValidateRow receives them in.
                    arrValue[0] = ConvertHelpers.ConvertToString(view.Cells[startRow + i, idxCol_C].Value);
                    arrValue[1] = ConvertHelpers.ConvertToString(view.Cells[startRow + i, idxCol_J].Value);
                    arrValue[2] = ConvertHelpers.ConvertToString(view.Cells[startRow + i, idxCol_L].Value);
                    arrValue[3] = ConvertHelpers.ConvertToString(view.Cells[startRow + i, idxCol_Q].Value);
                    arrValue[4] = ConvertHelpers.ConvertToString(view.Cells[startRow + i, idxCol_U].Value);
                    // Rows that HaveToValidateRow rejects, judged on the live cell values, have
                    // the mark on C cleared and are skipped. A mark left on L from an earlier run
                    // stays in place for them.
                    bool validate = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, arrValue);
                    if (!validate)
                    {
                        HTKKFile.RemoveValidate(view, startRow + i, idxCol_C, false);
                        continue;
                    }
                    // An empty C is an error (pink, level 2). A non-empty C clears that mark.
                    if (string.IsNullOrEmpty(arrValue[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(view, startRow + i, idxCol_C, strMessageCore, 0);
                        result = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(view, startRow + i, idxCol_C, false);
                    }
                    // When C is filled but L converts to 0, L gets a yellow warning, and Math.Max
                    // keeps level 2 if it was already set. When C is empty, the L mark is cleared,
                    // so only C is flagged.
                    if (!string.IsNullOrEmpty(arrValue[0]) && ConvertHelpers.ConvertToDouble(arrValue[2]) == 0)
                    {
                        HTKKFile.SetNodeBackGroundYellow(view, startRow + i, idxCol_L, strMessageCore);
                        result = Math.Max(result, 1);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(view, startRow + i, idxCol_L, false);
                    }
                }
                // The highest level reached on any row sets the colour of the first sheet's tab: 2
                // pink, 1 yellow, otherwise white.
                if (result == 2)
                    view.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (result == 1)
                    view.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else view.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Validate sheet 02
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int result = 0;
            levelWarning.TryGetValue(1, out result);
            try
            {
                // Messages are read from the text of column E on the last sheet, at 0-based rows
                // 21, 17, 20 and 16. strMessageColumnA and strMessageColumnA1 come from the same
                // cell.
                string strMessageColumnB3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strMessageColumnB = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strMessageColumnB2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strMessageColumnA = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strMessageColumnA1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // When the second sheet is hidden, the method returns at once, leaving its cells
                // and tab colour as they were.
                SheetView view = winFpSpread.Sheets[1].Visible ? winFpSpread.Sheets[1] : null;
                if (view == null) return;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                List<int> listLevelWarning = new List<int>();
                int idxCol_D = HTKKFile.ColumnLettersToIndex("D");
                int idxCol_F = HTKKFile.ColumnLettersToIndex("F");
                int idxCol_L = HTKKFile.ColumnLettersToIndex("L");
                int idxCol_M = HTKKFile.ColumnLettersToIndex("M");
                int idxCol_O = HTKKFile.ColumnLettersToIndex("O");
                int idxCol_S = HTKKFile.ColumnLettersToIndex("S");
                int idxCol_T = HTKKFile.ColumnLettersToIndex("T");
                int idxCol_U = HTKKFile.ColumnLettersToIndex("U");
                int idxCol_V = HTKKFile.ColumnLettersToIndex("V");
                int idxCol_W = HTKKFile.ColumnLettersToIndex("W");

                int idx = 0;
                decimal total = 0;
                bool cot4Empty = true;
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    HTKKCMCDataLocation dataLocation = tableInfo.Location;
                    // Here DataLocationTemplateRowStart is kept 1-based, so every cell access uses
                    // startRow + j - 1 and the column index minus 1.
                    int startRow = dataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rows = tableInfo.RowsValues;
                    HTKKCMCRowInfo rInfo = tableInfo.RowsInfo;
                    for (int j = 0; j < rows.Count; j++)
                    {
                        // idx keeps the 1-based row of the last row visited, even a skipped one.
                        // After the loops it anchors the total check.
                        idx = startRow + j;
                        string valueCot4, valueCot2 = "", valueCot3 = "", valueCot6, valueCot11, valueCot12, valueCot13, valueCot14, valueCot15, valueCot16;
                        valueCot2 = ConvertHelpers.ConvertToString(view.Cells[startRow + j - 1, idxCol_D - 1].Value);
                        valueCot3 = ConvertHelpers.ConvertToString(view.Cells[startRow + j - 1, idxCol_F - 1].Value);
                        valueCot4 = ConvertHelpers.ConvertToString(view.Cells[startRow + j - 1, idxCol_L - 1].Value);
                        valueCot6 = ConvertHelpers.ConvertToString(view.Cells[startRow + j - 1, idxCol_M - 1].Value);
                        valueCot11 = ConvertHelpers.ConvertToString(view.Cells[startRow + j - 1, idxCol_O - 1].Value);
                        valueCot12 = ConvertHelpers.ConvertToString(view.Cells[startRow + j - 1, idxCol_S - 1].Value);
                        valueCot13 = ConvertHelpers.ConvertToString(view.Cells[startRow + j - 1, idxCol_T - 1].Value);
                        valueCot14 = ConvertHelpers.ConvertToString(view.Cells[startRow + j - 1, idxCol_U - 1].Value);
                        valueCot15 = ConvertHelpers.ConvertToString(view.Cells[startRow + j - 1, idxCol_V - 1].Value);
                        valueCot16 = ConvertHelpers.ConvertToString(view.Cells[startRow + j - 1, idxCol_W - 1].Value);
                        // Unlike Validate_0, this decides from the row values stored in tableInfo,
                        // not from the live cells read just above.
                        bool validate = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rows[j].RowValue.ToArray());
                        if (!validate)
                        {
                            HTKKFile.RemoveValidate(view, startRow + j - 1, idxCol_F - 1, false);
                            HTKKFile.RemoveValidate(view, startRow + j - 1, idxCol_L - 1, false);
                            continue;
                        }
                        // Set once any row needs validating. While it stays true, the total check
                        // below is skipped and its mark cleared.
                        cot4Empty = false;

                        // An empty column F is an error; each checked cell adds 1 (error) or 0
                        // (clean) to listLevelWarning.
                        if (HTKKFormater.isNullString(valueCot3))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + j - 1, idxCol_F - 1, strMessageColumnA, 0);
                            listLevelWarning.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + j - 1, idxCol_F - 1, false);
                            listLevelWarning.Add(0);
                        }

                        // Counts the rows of this table whose stored field 3 equals the live text
                        // of L. The current row counts itself, so a count above 1 means another
                        // row shares the value.
                        IEnumerable<HTKKCMCRowValue> similarUpdate = from p in rows where p.RowValue[3].Equals(valueCot4) select p;
                        int countcheck = similarUpdate.Count();
                        // Column L is checked in order: empty, then ValidateBase.CheckMaSoThue,
                        // then duplicate. Only the first failing check marks the cell, each with
                        // its own message.
                        if (HTKKFormater.isNullString(valueCot4))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + j - 1, idxCol_L - 1, strMessageColumnA1, 0);
                            listLevelWarning.Add(1);
                        }
                        else if (!ValidateBase.CheckMaSoThue(valueCot4))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + j - 1, idxCol_L - 1, strMessageColumnB, 0);
                            listLevelWarning.Add(1);
                        }
                        else if (countcheck > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(view, startRow + j - 1, idxCol_L - 1, strMessageColumnB2, 0);
                            listLevelWarning.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(view, startRow + j - 1, idxCol_L - 1, false);
                            listLevelWarning.Add(0);
                        }

                        // Column U of every validated row, across all tables of the sheet, adds to
                        // one total. Non-numeric text adds whatever ConvertToDouble returns for
                        // it.
                        total += (decimal)ConvertHelpers.ConvertToDouble(valueCot14);
                    }
                }

                // The total must be exactly 100 when at least one row was validated. For example,
                // 60 and 40 pass, while 60 and 30 give 90 and mark column U pink.
                if (total != 100 && !cot4Empty)
                {
                    // idx is 1-based, so the 0-based row idx + 1 is two rows below the last
                    // visited data row.
                    HTKKFile.SetNodeBackGroundPink(view, idx + 2 - 1, idxCol_U - 1, strMessageColumnB3, 0);
                    result = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(view, idx + 2 - 1, idxCol_U -1);
                    result = 0;
                }

                // Any 1 in listLevelWarning raises the level to 2, overriding a total that passed.
                // The seed taken from levelWarning has already been overwritten at this point.
                for (int i = 0; i < listLevelWarning.Count; i++)
                    if (listLevelWarning[i] == 1)
                    {
                        result = 2;
                        break;
                    }

                if (result == 2)
                    view.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (result == 1)
                    view.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else view.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Loads the tax catalogue for the period. It returns a map from the first field to the
        /// second field, and also fills dicDMThueBVMT keyed by the second field for
        /// CellEditchange_0.
        /// </summary>
        public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Each label is MMYYYY: Substring(0,2) gives the month and Substring(2) the year
                // of the date the version starts.
                string sVersionLebel = "";
                string[] ds_version = new string[] { "112020", "092020", "012020", "012019", "012018",
                "052017", "052015", "092014", "092013", "022013", "011900" };

                DateTime dt_Temp;
                DateTime dt_File = new DateTime(1900, 01, 01);

                int period_Y = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int period_M = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // The cache is checked after the period fields are converted. A filled cache is
                // returned even when PeriodInfo names a different period.
                if (dicDMThueBVMTTmp.Count > 0) return dicDMThueBVMTTmp;
                string filePath = "";
                int i;
                // A version is chosen only for period types M and D.
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    // Taking the first of the month, adding one month and subtracting one day
                    // gives the last day of the period month. For March 2020 that is 31 March
                    // 2020.
                    dt_Temp = new DateTime(period_Y, period_M, 01);
                    dt_Temp = dt_Temp.AddMonths(1);
                    dt_Temp = dt_Temp.AddDays(-1);

                    // The version kept is the latest start date on or before that last day. For
                    // March 2020, "012020" (1 January 2020) beats every older label, and "092020"
                    // and "112020" are too late.
                    for (i = 0; i < ds_version.Length; i++)
                    {
                        DateTime temp = new DateTime(ConvertHelpers.ConvertToInt(ds_version[i].Substring(2), 0)
                            , ConvertHelpers.ConvertToInt(ds_version[i].Substring(0, 2), 0)
                            , 01);
                        if (DateTime.Compare(dt_Temp, temp) >= 0)
                        {
                            if (DateTime.Compare(temp, dt_File) >= 0)
                            {
                                dt_File = temp;
                                sVersionLebel = ds_version[i];
                            }
                        }
                    }
                }

                filePath = pathFile + "\\Catalogue_DM_thue_BVMT_" + sVersionLebel + ".xml";
                Dictionary<string, string[]> dic_Value = new Dictionary<string, string[]>();
                Dictionary<string, string> dic_Out = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                // Setting XmlResolver to null stops XmlDocument from resolving external resources,
                // such as DTDs or entities, while loading.
                doc.XmlResolver = null;

                // A missing file returns null without filling the cache, so the next call tries
                // again.
                if (!File.Exists(filePath)) return null;
                doc.Load(filePath);

                XmlNodeList itemList = doc.GetElementsByTagName("Item");
                foreach (XmlNode item in itemList)
                {
                    string value = item.Attributes["Value"].Value;
                    // Regex.Split with "###" treats the pattern literally, since # has no special
                    // meaning. An item with fewer than two fields throws at arr_value[1], and the
                    // catch block returns null.
                    string[] arr_value = System.Text.RegularExpressions.Regex.Split(value, "###");
                    string key = arr_value[0];
                    string hangThue = arr_value[1];
                    // Add throws on a repeated first or second field. That ends the load with
                    // null, and neither field is updated.
                    dic_Out.Add(key, hangThue);
                    dic_Value.Add(arr_value[1], arr_value);
                }
                // Both fields are replaced only after every item parses, so a failed load leaves
                // the earlier maps in place.
                dicDMThueBVMT = dic_Value;
                dicDMThueBVMTTmp = dic_Out;
                return dic_Out;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return null;
        }

        /// <summary>
        /// Uses the same version selection and file as GetDMThueBVMT, but keeps only items whose
        /// first field begins with 0102. It fills only dicDMThueBVMT4, not the lookup that
        /// CellEditchange_0 uses.
        /// </summary>
        public Dictionary<string, string> GetDMThan(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string sVersionLebel = "";
                string[] ds_version = new string[] { "112020", "092020", "012020", "012019", "012018",
                "052017", "052015", "092014", "092013", "022013", "011900" };

                DateTime dt_Temp;
                DateTime dt_File = new DateTime(1900, 01, 01);

                int period_Y = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int period_M = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // Returns the cached map for any period once it has been filled.
                if (dicDMThueBVMT4.Count > 0) return dicDMThueBVMT4;
                string filePath = "";
                int i;
                if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
                {
                    dt_Temp = new DateTime(period_Y, period_M, 01);
                    dt_Temp = dt_Temp.AddMonths(1);
                    dt_Temp = dt_Temp.AddDays(-1);

                    for (i = 0; i < ds_version.Length; i++)
                    {
                        DateTime temp = new DateTime(ConvertHelpers.ConvertToInt(ds_version[i].Substring(2), 0)
                            , ConvertHelpers.ConvertToInt(ds_version[i].Substring(0, 2), 0)
                            , 01);
                        if (DateTime.Compare(dt_Temp, temp) >= 0)
                        {
                            if (DateTime.Compare(temp, dt_File) >= 0)
                            {
                                dt_File = temp;
                                sVersionLebel = ds_version[i];
                            }
                        }
                    }
                }

                filePath = pathFile + "\\Catalogue_DM_thue_BVMT_" + sVersionLebel + ".xml";
                Dictionary<string, string[]> dic_Value = new Dictionary<string, string[]>();
                Dictionary<string, string> dic_Out = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                if (!File.Exists(filePath)) return null;
                doc.Load(filePath);

                XmlNodeList itemList = doc.GetElementsByTagName("Item");
                foreach (XmlNode item in itemList)
                {
                    string value = item.Attributes["Value"].Value;
                    string[] arr_value = System.Text.RegularExpressions.Regex.Split(value, "###");
                    string key = arr_value[0];
                    string hangThue = arr_value[1];
                    // Substring(0, 4) throws for a first field shorter than four characters, and
                    // the catch block turns that into a null result.
                    if (key.Substring(0, 4).Equals("0102")) dic_Out.Add(key, hangThue);
                }
                dicDMThueBVMT4 = dic_Out;
                return dic_Out;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return null;
        }

        /// <summary>
        /// Re-applies the column Q unlocking after an XML import, using the same code list and
        /// column AC test as AutoBindData_0. Unlike AutoBindData_0, it rethrows after logging.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView view = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // The 1-based template start minus 1 gives the 0-based row, matching rowIdx and
                // the idxCol_Q property, which is already 0-based.
                int startRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                string val_Col_AB = "";
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
                string lstVale = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";
                for (int rowIdx = 0; rowIdx < tableInfo.RowsValues.Count; rowIdx++)
                {
                    // The local idxCol_AC is 1-based, hence the - 1 here. idxCol_Q on the next
                    // cell access is the 0-based property and needs no adjustment.
                    val_Col_AB = view.Cells[startRow + rowIdx, idxCol_AC - 1].Text;
                    if (lstVale.Contains("#" + val_Col_AB + "#"))
                    {
                        view.Cells[startRow + rowIdx, idxCol_Q].Locked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

    }
}
