using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Drives the special consumption tax return: the main sheet (index 0), appendix 1 (index 1)
    /// and the revenue appendix (index 2). It fills catalogue codes and rates, rebuilds row
    /// formulas, validates each sheet, and colours tabs pink for errors, yellow for warnings and
    /// white when clean.
    /// </summary>
    public class ExciseTaxSheetController
    {
        /// <summary>
        /// Maps the goods display text (name plus " (rate %)") to the raw catalogue fields.
        /// CellEditchange_0 looks rows up here by the text in column G, so the key format
        /// must match what the combo shows.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps the goods code to its display text. A non-empty map also serves as the cache flag:
        /// the loaders return it as soon as it holds anything.
        /// </summary>
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Maps the service name to its raw catalogue fields. Services carry no rate suffix, so the
        /// key is the bare name.
        /// </summary>
        private Dictionary<string, string[]> dicDichVuThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps the service code to its name. Like dicDMThueDBTmp, a non-empty map is the cache
        /// flag for GetDichVuThueTieuThuDB and GetDichVuThueTieuThuDBNew, and it is replaced
        /// together with dicDichVuThueDB.
        /// </summary>
        private Dictionary<string, string> dicDichVuThueDBTmp = new Dictionary<string, string>();

        /// <summary>
        /// Unit list from GetDMTTDBDonVi, keyed "1", "2" and so on in document order. Later calls
        /// return a non-empty list as it is.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();

        // Table
        string nameTable_01_TTDB_I = "01_TTDB_I";
        /// <summary>
        /// Table II rows are resolved against the service catalogue in CellEditchange_0. In
        /// CellChange_0, Validate_0 and ClearAndLockCellTK they share the V, AA, AD, AG and AN
        /// price columns with table I.
        /// </summary>
        string nameTable_01_TTDB_II = "01_TTDB_II";
        /// <summary>
        /// Tables III_A, III_B and III_C get a code and unit from the goods catalogue but no rate.
        /// Validate_0 checks only their name, duplicates and heading entries.
        /// </summary>
        string nameTable_01_TTDB_III_A = "01_TTDB_III_A";
        string nameTable_01_TTDB_III_B = "01_TTDB_III_B";
        string nameTable_01_TTDB_III_C = "01_TTDB_III_C";

        /// <summary>
        /// Goods code whose column V amount Validate_2 compares against the revenue appendix
        /// total.
        /// </summary>
        string maCaSiNo = "20200";

        /// <summary>
        /// GeneralFunctions.ArrayCellId turns a cell id string into an int pair, which callers
        /// index with [1] as the sheet row and [0] as the sheet column. AutoBindData_0 writes the
        /// period's sub-item value into this cell.
        /// </summary>
        string cellId_TieuMuc = "L_14";
        string cellId_N34 = "N_34";

        /// <summary>
        /// Rebuilds the pre-tax price from the tax-inclusive amount. For example, V=1100 and AD=10
        /// give 1100/(1+0.1)=1000.
        /// </summary>
        string formatFormulaCt6 = "V{0}/(1+AD{0}/100)";
        /// <summary>
        /// Tax due is the rounded price times the rate, minus the deductible in AG. For example,
        /// AA=1000, AD=10 and AG=20 give 100-20=80. Callers replace "AA{0}" with a literal number
        /// before formatting.
        /// </summary>
        string formatFormulaCt9 = "ROUND(AA{0}*(AD{0}/100),0)-AG{0}";
        /// <summary>
        /// Appendix 1 column K is H minus J on the same row.
        /// </summary>
        string fmlCt10_PL1 = "H{0}-J{0}";

        // Convert
        private int[] CellId_TieuMuc
        {
            // Parsed again on every read, so a change to cellId_TieuMuc moves the target cell for
            // all later reads.
            get { return GeneralFunctions.ArrayCellId(cellId_TieuMuc); }
        }

        private int[] CellId_N34
        {
            get { return GeneralFunctions.ArrayCellId(cellId_N34); }
        }

        // index cot tren sheet ToKhai01
        private int idxCol_F { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        /// <summary>
        /// The idxCol_ properties are zero-based sheet columns. ColumnLettersToIndex is 1-based, as
        /// its direct comparison with the 1-based CellTemplate.ColIndex in AutoBindData_0 shows, so
        /// each property subtracts 1. Event handlers receive a 1-based iCol, which is why they
        /// compare iCol - 1 or idxCol + 1.
        /// </summary>
        private int idxCol_G { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        private int idxCol_P { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
        private int idxCol_S { get { return HTKKFile.ColumnLettersToIndex("S") - 1; } }
        private int idxCol_V { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } }
        private int idxCol_AA { get { return HTKKFile.ColumnLettersToIndex("AA") - 1; } }
        private int idxCol_AD { get { return HTKKFile.ColumnLettersToIndex("AD") - 1; } }
        private int idxCol_AG { get { return HTKKFile.ColumnLettersToIndex("AG") - 1; } }
        private int idxCol_AN { get { return HTKKFile.ColumnLettersToIndex("AN") - 1; } }

        #region index cot tren sheet PL1
        //index cot tren sheet PL1
        private int idxCol_C_PL1 { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        /// <summary>
        /// On appendix 1, Validate_1 checks C to H as required fields. K holds the H-J formula that
        /// CellChange_1 rebuilds and CellEditchange_1 removes.
        /// </summary>
        private int idxCol_D_PL1 { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        private int idxCol_E_PL1 { get { return HTKKFile.ColumnLettersToIndex("E") - 1; } }
        private int idxCol_F_PL1 { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        private int idxCol_G_PL1 { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        private int idxCol_H_PL1 { get { return HTKKFile.ColumnLettersToIndex("H") - 1; } }
        private int idxCol_I_PL1 { get { return HTKKFile.ColumnLettersToIndex("I") - 1; } }
        private int idxCol_J_PL1 { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private int idxCol_K_PL1 { get { return HTKKFile.ColumnLettersToIndex("K") - 1; } }
        #endregion

        #region Bind data cu
        /// <summary>
        /// Runs when saved data is bound. It re-applies the N34 lock state, then opens column P
        /// (unit) only on rows whose stored column G value is non-empty.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                // The sub-item cell is always overwritten from the period, whatever was stored.
                sViewTK.Cells[CellId_TieuMuc[1], CellId_TieuMuc[0]].Text = PeriodInfo.TieuMucHachToanVal;

                // ClearAndLockCellTK is given isBindData true, so it only sets the S, V and AA
                // locks from this tick and leaves the loaded values as they are.
                bool isCheckN34 = ConvertHelpers.ConvertToBool(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);

                // Clear cell and lock cell
                ClearAndLockCellTK(sViewTK, sInfoTK, true, isCheckN34);

                // Every table of the main sheet is walked, so the unit lock follows column G in
                // tables I, II and III alike.
                for (int i = 0; i < sInfoTK.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tbInfo = sInfoTK.Tables[i];
                    // DataLocationTemplateRowStart is 1-based, so subtract 1 for a sheet row
                    // index.
                    int idxStartCell = tbInfo.Location.DataLocationTemplateRowStart - 1;

                    // Row positions come from the stored RowsValues count. The sheet row is the
                    // table's zero-based start row plus the row offset.
                    for (int idxRow = 0; idxRow < tbInfo.RowsValues.Count; idxRow++)
                    {
                        // idxCellInRow indexes both the template cells and each stored RowValue,
                        // so stored values are in template cell order.
                        for (int idxCellInRow = 0; idxCellInRow < tbInfo.RowsInfo.Cells.Count; idxCellInRow++)
                        {
                            HTKKCMCTableCellInfo tbCellInfo = tbInfo.RowsInfo.Cells[idxCellInRow];
                            // CellTemplate.ColIndex is 1-based, so it is compared with the raw
                            // letter index without subtracting 1.
                            if (tbCellInfo.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex("G"))
                            {
                                // A row with a stored name may edit its unit and an empty one may
                                // not, which matches what CellEditchange_0 does on later edits.
                                // For example, with a template start row of 10 (index 9), a
                                // non-empty G in stored row 2 unlocks P on sheet row index 11.
                                if (!HTKKFormater.isNullString(tbInfo.RowsValues[idxRow].RowValue[idxCellInRow]))
                                    sViewTK.Cells[(idxStartCell + idxRow), (HTKKFile.ColumnLettersToIndex("P") - 1)].Locked = false;
                                else
                                    sViewTK.Cells[(idxStartCell + idxRow), (HTKKFile.ColumnLettersToIndex("P") - 1)].Locked = true;
                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the method name and passed on to the caller. The other
                // rethrowing handlers follow the same pattern.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView activeSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo activeSheetInfo = ToKhaiInfo.SheetInfos[0];
                // All five tables must be present. List.Find returns null for an unknown name, and
                // reading its Location would then throw into the catch.
                HTKKCMCTableInfo tbInfo_I = activeSheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_I);
                HTKKCMCTableInfo tbInfo_II = activeSheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);
                HTKKCMCTableInfo tbInfo_III_A = activeSheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_A);
                HTKKCMCTableInfo tbInfo_III_B = activeSheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_B);
                HTKKCMCTableInfo tbInfo_III_C = activeSheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_C);

                int startIndex_I = tbInfo_I.Location.DataLocationTemplateRowStart;
                // End row is inclusive and 1-based. For example, a start of 10 with 3 rows gives
                // rows 10 to 12.
                int endIndex_I = startIndex_I + tbInfo_I.RowsValues.Count - 1;

                int startIndex_II = tbInfo_II.Location.DataLocationTemplateRowStart;
                int endIndex_II = startIndex_II + tbInfo_II.RowsValues.Count - 1;

                int startIndex_III_A = tbInfo_III_A.Location.DataLocationTemplateRowStart;
                int endIndex_III_A = startIndex_III_A + tbInfo_III_A.RowsValues.Count - 1;

                int startIndex_III_B = tbInfo_III_B.Location.DataLocationTemplateRowStart;
                int endIndex_III_B = startIndex_III_B + tbInfo_III_B.RowsValues.Count - 1;

                int startIndex_III_C = tbInfo_III_C.Location.DataLocationTemplateRowStart;
                int endIndex_III_C = startIndex_III_C + tbInfo_III_C.RowsValues.Count - 1;

                // Only edits in column G act; an edit in any other column leaves the row alone.
                if (iCol - 1 == idxCol_G)
                {
                    // && binds tighter than ||, so this is the union of the row ranges of tables
                    // I, III_A, III_B and III_C.
                    bool check_I_III = iRow >= startIndex_I && iRow <= endIndex_I || iRow >= startIndex_III_A && iRow <= endIndex_III_A || iRow >= startIndex_III_B && iRow <= endIndex_III_B || iRow >= startIndex_III_C && iRow <= endIndex_III_C;
                    if (check_I_III)
                    {
                        // Text is the displayed combo text, which is the form the catalogue
                        // dictionaries are keyed on.
                        string tenHang_DV = activeSheet.Cells[(int)iRow - 1, idxCol_G].Text;
                        if (HTKKFormater.isNullString(tenHang_DV))
                        {
                            // Clearing the name resets the code and unit and locks the unit again,
                            // so an empty row cannot keep a stray unit.
                            activeSheet.Cells[(int)iRow - 1, idxCol_F].ResetValue();
                            activeSheet.Cells[(int)iRow - 1, idxCol_P].ResetValue();
                            activeSheet.Cells[(int)iRow - 1, idxCol_P].Locked = true;
                            if (iRow >= startIndex_I && iRow <= endIndex_I)
                                activeSheet.Cells[(int)iRow - 1, idxCol_AD].Value = 0;
                        }
                        else
                        {
                            // The indexer throws KeyNotFoundException when the G text is not a key
                            // of dicDMThueDB. Such a row therefore depends on GetDMThueTieuThuDB*
                            // having loaded the same display text. The exception is logged and
                            // rethrown.
                            string[] result = dicDMThueDB[tenHang_DV];
                            activeSheet.Cells[(int)iRow - 1, idxCol_G].Text = tenHang_DV;
                            // Field layout is { id, code, name, unit, rate, ... }: [1] goes to the
                            // code in F, [3] to the unit in P, [4] to the rate in AD.
                            activeSheet.Cells[(int)iRow - 1, idxCol_F].Text = result[1];

                            // The catalogue unit is a starting value; unlocking P lets the user
                            // change it.
                            activeSheet.Cells[(int)iRow - 1, idxCol_P].Locked = false;
                            activeSheet.Cells[(int)iRow - 1, idxCol_P].Value = result[3];
                            // Tables III_A to III_C get a code and unit only, and their AD is left
                            // untouched.
                            if (iRow >= startIndex_I && iRow <= endIndex_I)
                            {
                                activeSheet.Cells[(int)iRow - 1, idxCol_AD].Value = ConvertHelpers.ConvertToDouble(result[4]);
                            }
                        }

                    }
                    else
                    {
                        // Table II is tested only when the row lies outside all the goods ranges.
                        bool check_II = iRow >= startIndex_II && iRow <= endIndex_II;
                        if (check_II)
                        {
                            string tenHang_DV = activeSheet.Cells[(int)iRow - 1, idxCol_G].Text;
                            if (HTKKFormater.isNullString(tenHang_DV))
                            {
                                // A cleared service row loses its code and rate. Table II has no
                                // unit handling here.
                                activeSheet.Cells[(int)iRow - 1, idxCol_F].ResetValue();
                                activeSheet.Cells[(int)iRow - 1, idxCol_AD].Value = 0;
                            }
                            else
                            {
                                // Service rows in table II use the service catalogue instead,
                                // keyed by bare name.
                                string[] result = dicDichVuThueDB[tenHang_DV];
                                // Services get a code and rate but no unit. The code is written
                                // through Value here, while goods use Text.
                                activeSheet.Cells[(int)iRow - 1, idxCol_F].Value = result[1];
                                activeSheet.Cells[(int)iRow - 1, idxCol_AD].Value = ConvertHelpers.ConvertToDouble(result[4]);
                            }
                        }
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
        /// Handles an edit on appendix 1 and acts only when the 1-based iCol, less 1, is column K.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView activeSheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo activeSheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tbInfo = activeSheetInfo.Tables.Find(table => table.TableName == "01_1_TTDB_I");
                // Despite the names, lastIndex is the first data row and firstIndex is the last
                // (both 1-based).
                int lastIndex = tbInfo.Location.DataLocationTemplateRowStart;
                int firstIndex = lastIndex + tbInfo.RowsValues.Count - 1;

                if (iCol - 1 == idxCol_K_PL1)
                {
                    // Editing column K by hand drops its H-J formula so the typed value stays.
                    activeSheet.Cells[(int)iRow - 1, idxCol_K_PL1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        #endregion

        #region Cell change
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo_0 = ToKhaiInfo.SheetInfos[0];
                // Changes reported while another sheet is active are ignored.
                if (activeSheetIndex == 0)
                {
                    SheetView activeSheet = winFpSpread.Sheets[0];
                    HTKKCMCTableInfo tbInfo_I = sheetInfo_0.Tables.Find(table => table.TableName == nameTable_01_TTDB_I);
                    HTKKCMCTableInfo tbInfo_II = sheetInfo_0.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);

                    int startIndex_I = tbInfo_I.Location.DataLocationTemplateRowStart;
                    int endIndex_I = startIndex_I + tbInfo_I.RowsValues.Count - 1;

                    int startIndex_II = tbInfo_II.Location.DataLocationTemplateRowStart;
                    int endIndex_II = startIndex_II + tbInfo_II.RowsValues.Count - 1;

                    // Convert.ToBoolean returns false for a null value, so an unset checkbox
                    // counts as unticked.
                    bool isCheckN34 = Convert.ToBoolean(activeSheet.Cells[CellId_N34[1], CellId_N34[0]].Value);

                    // A working copy of the tax formula template; each branch replaces its AA
                    // placeholder.
                    string nameFormula_F9 = formatFormulaCt9;
                    string ct6Text;
                    bool check_I_II = iRow >= startIndex_I && iRow <= endIndex_I || iRow >= startIndex_II && iRow <= endIndex_II;
                    // While N34 is ticked, V and AA are locked and cleared by ClearAndLockCellTK.
                    // Only an AG edit then rebuilds AN.
                    if (!isCheckN34)
                    {
                        // iCol is 1-based, so 1 is added to the zero-based column index.
                        if (iCol == idxCol_V + 1 && check_I_II)
                        {
                            // Set AA's formula first so the following Text read returns the
                            // freshly computed price.
                            activeSheet.Cells[(int)iRow - 1, idxCol_AA].Formula = string.Format(formatFormulaCt6, iRow);
                            // Turns the displayed number into a formula literal by dropping "."
                            // group separators and making "," the decimal point. For example,
                            // "1.234,5" becomes "1234.5". AN then embeds this literal instead of
                            // referencing AA, so AN does not follow later AA changes until one of
                            // these branches runs again.
                            ct6Text = activeSheet.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            // AA{0} is replaced before string.Format, so the remaining {0}
                            // placeholders for AD and AG still take the row number. For example,
                            // AA showing "1.000" on row 12 gives ROUND(1000*(AD12/100),0)-AG12.
                            nameFormula_F9 = nameFormula_F9.Replace("AA{0}", ct6Text);
                            // The 1-based iRow is the row number in spreadsheet formula notation,
                            // so AD and AG refer to the edited row.
                            activeSheet.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(nameFormula_F9, iRow);
                        }
                        else if (iCol == idxCol_AA + 1 && check_I_II)
                        {
                            // A typed AA value replaces the computed one, so its formula is
                            // removed before the value is read.
                            activeSheet.Cells[(int)iRow - 1, idxCol_AA].ResetFormula();
                            ct6Text = activeSheet.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            nameFormula_F9 = nameFormula_F9.Replace("AA{0}", ct6Text);
                            activeSheet.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(nameFormula_F9, iRow);
                        }
                        else if (iCol == idxCol_AG + 1 && check_I_II)
                        {
                            // An AG edit keeps AA as it is and only embeds its current text into
                            // AN again.
                            ct6Text = activeSheet.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            nameFormula_F9 = nameFormula_F9.Replace("AA{0}", ct6Text);
                            activeSheet.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(nameFormula_F9, iRow);
                        }
                    }
                    else
                    {
                        if (iCol == idxCol_AG + 1 && check_I_II)
                        {
                            nameFormula_F9 = formatFormulaCt9;
                            ct6Text = activeSheet.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            nameFormula_F9 = nameFormula_F9.Replace("AA{0}", ct6Text);
                            activeSheet.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(nameFormula_F9, iRow);
                        }
                    }

                    #region Valid hang hoa dich vu
                    // level is only ever 0 or 2 here, and it decides the tab colour for this
                    // single-cell check.
                    int level = 0;
                    // iColValid is 1-based: it is compared with iCol directly and reduced by 1 for
                    // the cell index.
                    int iColValid = HTKKFile.ColumnLettersToIndex("G");

                    if (iCol == iColValid)
                    {
                        // The error text comes from cell E_43 of the main sheet, the same message
                        // Validate_0 uses for heading entries.
                        string message = HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_43"));
                        string tenHHDV = activeSheet.Cells[(int)iRow - 1, iColValid - 1].Text.Trim();
                        // Catalogue entries beginning with dashes are headings, not selectable
                        // goods. The "---" test also covers "-----".
                        if (tenHHDV.StartsWith("-----") || tenHHDV.StartsWith("---"))
                        {
                            // A heading entry is marked pink on the G cell itself; any other text
                            // clears that cell's mark.
                            HTKKFile.SetNodeBackGroundPink(activeSheet, (int)iRow - 1, iColValid - 1, message, 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(activeSheet, (int)iRow - 1, iColValid - 1, false);

                        // The tab colour reflects only this one cell check; Validate_0
                        // recomputes it over the whole sheet.
                        if (level == 2)
                            winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                        else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                    }
                    #endregion

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets K = H - J again on appendix 1 when H or J changes, replacing a typed K value. Rows
        /// are accepted on the upper bound of table 01_1_TTDB_I. For example, a change in J on row
        /// 20 sets K20 to H20-J20.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView activeSheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo activeSheetInfo = ToKhaiInfo.SheetInfos[1];
                // The table must exist in the appendix sheet info; a null result throws into the
                // catch.
                HTKKCMCTableInfo tbInfo = activeSheetInfo.Tables.Find(table => table.TableName == "01_1_TTDB_I");
                int lastIndex = tbInfo.Location.DataLocationTemplateRowStart;
                int firstIndex = lastIndex + tbInfo.RowsValues.Count - 1;

                if ((iCol - 1 == idxCol_H_PL1 || iCol - 1 == idxCol_J_PL1) && iRow <= firstIndex)
                {
                    // iRow.ToString() gives the 1-based row, so the formula refers to the edited
                    // row.
                    activeSheet.Cells[(int)iRow - 1, idxCol_K_PL1].Formula = string.Format(fmlCt10_PL1, iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Button Click
        /// <summary>
        /// Copies the template to the temp folder, overwriting any earlier copy, and opens that
        /// copy with its associated program, so the installed template is never edited. Any failure
        /// shows message 0433 instead of throwing.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath ends with a directory separator, so appending the file name
                // gives a path directly in the temp folder.
                string path = Path.GetTempPath() + sFileName;
                // The source is the excel subfolder of HTKKConfig.INTERFACE_TEMPLATES.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, path, true);
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // ShowDialog is modal, so the click handler waits until the message is closed.
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Handles a click on a button-type cell. The position is taken from the active cell of the
        /// active sheet. Two targets are recognised: the cell that opens the deduction-list
        /// template and the N34 checkbox.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int colID = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rID = winFpSpread.ActiveSheet.ActiveRowIndex;
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView activeSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo activeSheetInfo = ToKhaiInfo.SheetInfos[0];

                // Row 2, column 1 (zero-based) holds the button that opens the deduction list
                // template.
                if (rID == 2 && colID == 1)
                {
                    ShowBangKe("Bangkekhautru_01TTDB.xls");

                }

                // The branch follows the checkbox's current value.
                if (sheetIndex == 0 && rID == CellId_N34[1] && colID == CellId_N34[0])
                {
                    bool isCheckN34 = Convert.ToBoolean(activeSheet.Cells[CellId_N34[1], CellId_N34[0]].Value);
                    if (isCheckN34)
                    {
                        frmMessage frm = new frmMessage("0394", "5", "1", "Thông báo");
                        frm.ShowDialog();
                        if (frm.Yes)
                        {
                            // isBindData false with a ticked box makes ClearAndLockCellTK write
                            // template defaults as well as set locks.
                            ClearAndLockCellTK(activeSheet, activeSheetInfo, false, isCheckN34);
                            // Appendix 1 may have no sheet info, and its number cells are reset
                            // only when it has.
                            if (ToKhaiInfo.SheetInfos[1] != null)
                            {
                                SheetView sViewPL1 = winFpSpread.Sheets[1];
                                ClearCellNumberPL1(sViewPL1, ToKhaiInfo.SheetInfos[1]);
                            }
                        }
                        else
                        {
                            // The tick is reset without calling ClearAndLockCellTK, so locks and
                            // values stay as they were before the click.
                            activeSheet.Cells[CellId_N34[1], CellId_N34[0]].Value = false;
                        }
                    }
                    else
                    {
                        // Unticking unlocks S, V and AA without changing their values; AD keeps
                        // whatever lock it has.
                        ClearAndLockCellTK(activeSheet, activeSheetInfo, false, isCheckN34);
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
        /// Appendix 1 counterpart of the template button: the same cell position opens the same
        /// deduction-list template.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int colID = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rID = winFpSpread.ActiveSheet.ActiveRowIndex;
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView activeSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo activeSheetInfo = ToKhaiInfo.SheetInfos[0];

                if (rID == 2 && colID == 1)
                {
                    ShowBangKe("Bangkekhautru_01TTDB.xls");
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
        /// Runs all three sheet checks, then lets the levelWarning entries (tab index mapped to
        /// level) override tab colours: 2 gives pink, 1 gives yellow only on a tab still white.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool result = true;

                // The order matters. Validate_0 and Validate_1 set the colours of tabs 0 and 1,
                // which are read next, and Validate_2 starts from the level stored in levelWarning
                // for tab 2.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Only tabs 0 and 1 are read here; tab 2 affects the result only through
                // levelWarning.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                    result = false;
                // Each entry maps a tab index to a level. For example, {1: 1} on a white tab 1
                // turns it yellow and fails the check. On a pink tab 1 the same entry changes
                // nothing, because the pink has already failed the check.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int key = item.Key;
                    int value = item.Value;
                    if (value == 2)
                    {
                        result = false;
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Pink;
                    }
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.White)
                    {
                        result = false;
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Yellow;
                    }
                    else
                    {
                        // Levels other than 1 and 2 paint the tab white, even over a pink set by a
                        // Validate_ method. For example, {0: 0} after Validate_0 marked tab 0 pink
                        // turns it white, but the result stays false from the earlier test.
                        if (value != 1) winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.White;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
         }

        #region Validate
        /// <summary>
        /// Validates the main sheet row by row. Any error sets level 2 and the tab turns pink.
        /// Messages come from the E_* cells of this sheet.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Works on the main sheet only; all messages are read from its E_ cells before any
                // row is checked.
                SheetView activeSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo activeSheetInfo = ToKhaiInfo.SheetInfos[0];

                int level = 0;

                string message_E0016 = HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_16"));
                string message_E0017 = HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_17"));
                string message_E0018 = HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_18"));
                string message_E0020 = HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20"));
                string message_E0028 = HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_28"));
                string message_43 = HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_43"));
                // Read once for the whole pass; a tick switches off the V and AA checks on every
                // row.
                bool isCheckN34 = Convert.ToBoolean(activeSheet.Cells[CellId_N34[1], CellId_N34[0]].Value);

                // The deductible-total static cell must exist; a null result would make the next
                // line throw into the catch.
                HTKKCMCCellInfo tongThueTTDB = activeSheetInfo.StaticCells.Find(obj => obj.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietThueTTDB/tongThueKTru"));
                // Clear the earlier mark on the deductible total before re-evaluating it.
                HTKKFile.RemoveValidateBackGround(activeSheet, tongThueTTDB.CellTemplate.RowIndex - 1, tongThueTTDB.CellTemplate.ColIndex - 1);

                //tong so thue nhỏ hơn tong so thue k đucợ khau trừ
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    // Fixed cells in column AI, zero-based rows 14 and 15, hold the two totals
                    // compared here.
                    object sumSTFX = activeSheet.Cells[14, HTKKFile.ColumnLettersToIndex("AI") - 1].Value;
                    // Both totals are read as raw cell values and converted by ToNumber with "."
                    // as its separator argument.
                    object sumPSTHH_0 = activeSheet.Cells[15, HTKKFile.ColumnLettersToIndex("AI") - 1].Value;
                    // A positive first total with a zero or negative second one gets its own
                    // message (E_31). Otherwise the first total may not exceed the second (E_30).
                    if (ConvertHelpers.ToNumber(sumSTFX, ".") > 0 && ConvertHelpers.ToNumber(sumPSTHH_0, ".") <= 0)
                    {
                        // Both total checks mark the deductible-total cell, not the AI cells that
                        // were compared. For example, 500 against 0 gives E_31, and 500 against
                        // 300 gives E_30.
                        HTKKFile.SetNodeBackGroundPink(activeSheet, tongThueTTDB.CellTemplate.RowIndex - 1, tongThueTTDB.CellTemplate.ColIndex - 1,
                            HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_31")), 0);
                        level = 2;
                    }
                    else if (ConvertHelpers.ToNumber(sumSTFX, ".") > ConvertHelpers.ToNumber(sumPSTHH_0, "."))
                    {
                        HTKKFile.SetNodeBackGroundPink(activeSheet, tongThueTTDB.CellTemplate.RowIndex - 1, tongThueTTDB.CellTemplate.ColIndex - 1,
                            HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_30")), 0);
                        level = 2;
                    }
                }

                for (int i = 0; i < activeSheetInfo.Tables.Count; i++) //kiem tra tung table
                {
                    HTKKCMCTableInfo tbInfo = activeSheetInfo.Tables[i];

                    // The table's zero-based start row on the sheet.
                    int idxStartCell = tbInfo.Location.DataLocationTemplateRowStart - 1;
                    // One buffer is reused for every row. Slots not rebound below keep values from
                    // earlier rows or tables when HaveToValidateRow reads them.
                    string[] rowDatas = new string[tbInfo.RowsInfo.Cells.Count];

                    for (int idxRow = 0; idxRow < tbInfo.RowsValues.Count; idxRow++)//kiem tra tung row
                    {
                        bool isValidateRow;
                        if (activeSheetInfo.Tables[i].TableName == nameTable_01_TTDB_I || activeSheetInfo.Tables[i].TableName == nameTable_01_TTDB_II)
                        {
                            #region Bind du lieu
                            // Slots follow template cell positions: 3 is G (name), 5 is P (unit),
                            // 8 is S, 9 is V, 10 is AA, 11 is AD, 12 is AG and 14 is AN. Values
                            // pass through ConvertToString, so the checks below compare strings or
                            // parse them again.
                            rowDatas[3] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_G].Value);
                            rowDatas[5] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_P].Value);
                            rowDatas[8] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_S].Value);
                            rowDatas[9] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_V].Value);
                            rowDatas[10] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_AA].Value);
                            rowDatas[11] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_AD].Value);
                            rowDatas[12] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_AG].Value);
                            rowDatas[14] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_AN].Value);
                            #endregion
                            #region Check hang trong de bo qua valid
                            // Rows that HaveToValidateRow rejects get their marks removed and are
                            // skipped.
                            isValidateRow = GeneralFunctions.HaveToValidateRow(tbInfo.RowsInfo, rowDatas);

                            // Skipped rows drop their marks on V, AA and AG; any mark on G stays.
                            if (!isValidateRow)
                            {
                                HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_V, false);
                                HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_AA, false);
                                HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_AG, false);
                                continue;
                            }

                            #endregion
                            // Set when AA is flagged as zero, so that the AA-versus-V test cannot
                            // replace that message.
                            bool isEmptyThanhTien = false;
                            // A row that passed HaveToValidateRow but has no name is flagged with
                            // E_28 on G.
                            if (string.IsNullOrEmpty(rowDatas[3]))//kiem tra rong ten hang
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, idxStartCell + idxRow, idxCol_G,
                                    message_E0028, 0);
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_G, false);
                            }
                            if(activeSheetInfo.Tables[i].TableName == nameTable_01_TTDB_I && !string.IsNullOrEmpty(rowDatas[3])){
                                // Duplicates are detected on name plus unit, counted over the
                                // stored RowsValues rather than the sheet cells. The same name
                                // with another unit is allowed.
                                string hhdv = rowDatas[3] + rowDatas[5];
                                // For example, two stored rows both holding name N and unit kg
                                // give a count of 2, so the current row is flagged with message
                                // 0261. If either unit differs, the count is 1 and the mark is
                                // cleared.
                                if(tbInfo.RowsValues.Count(p => p.RowValue[3] + p.RowValue[5] == hhdv) > 1){
                                    // A new XMLMessage is created each time a duplicate is found,
                                    // and message 0261 is read from it.
                                    XMLMessage mess = new XMLMessage("../Project/Message.xml");
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, idxStartCell + idxRow, idxCol_G,
                                    mess.GetMessage("0261"), 0);
                                    level = 2;
                                }else{
                                    HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_G, false);
                                }
                            }
                            if (!isCheckN34)//neu khong check tick 
                            {
                                // Rate is missing when it still equals the template default for
                                // that cell.
                                if (!string.IsNullOrEmpty(rowDatas[3]) && rowDatas[9] == tbInfo.RowsInfo.Cells[9].DefaultValue)//kiem tra rong thue suat
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, idxStartCell + idxRow, idxCol_V,
                                            message_E0016, 0);
                                    level = 2;
                                }
                                else HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_V, false);

                                // Only the exact string "0" counts as an empty AA.
                                if (!string.IsNullOrEmpty(rowDatas[3]) && rowDatas[10] == "0")//kiem tra rong thanh tien
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, idxStartCell + idxRow, idxCol_AA,
                                            message_E0017, 0);
                                    level = 2;
                                    // Remembered so the price-versus-amount check below does not
                                    // overwrite this mark.
                                    isEmptyThanhTien = true;
                                }
                                else HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_AA, false);
                            }
                            else
                            {
                                // With N34 ticked, V and AA hold template defaults, so their marks
                                // are removed instead of checked.
                                HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_V, false);
                                HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_AA, false);
                            }
                            if (Convert.ToDouble(rowDatas[14]) < 0)//kiem tra so thue phai nop phair >= 0 
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, idxStartCell + idxRow, idxCol_AG,
                                        message_E0020, 0);
                                level = 2;
                            }
                            else HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_AG, false);

                            //kiem tra thue GTGT lon hon
                            double value_V = Convert.ToDouble(rowDatas[9]);
                            // V and AA are parsed even when N34 is ticked. For example, AA=1000
                            // with V=1100 passes the test below, while AA=1100 with V=1100 fails
                            // with E_18.
                            double value_AA = Convert.ToDouble(rowDatas[10]);
                            // The pre-tax price AA must stay below the tax-inclusive amount V. The
                            // check is skipped when N34 is ticked or AA was already flagged as
                            // empty.
                            if (!string.IsNullOrEmpty(rowDatas[3]) && value_AA >= value_V && !isCheckN34 && !isEmptyThanhTien)
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, idxStartCell + idxRow, idxCol_AA,
                                                message_E0018, 0);
                                level = 2;
                            }
                            else if (!isEmptyThanhTien)
                            {
                                HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_AA, false);
                            }

                        }
                        else
                        {
                            #region Bind du lieu
                            // Other tables bind only the name, unit, S and V before
                            // HaveToValidateRow decides whether the row counts.
                            rowDatas[3] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_G].Value);
                            rowDatas[5] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_P].Value);
                            rowDatas[8] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_S].Value);
                            rowDatas[9] = ConvertHelpers.ConvertToString(activeSheet.Cells[idxStartCell + idxRow, idxCol_V].Value);
                            #endregion
                            #region Check hang trong de bo qua valid
                            isValidateRow = GeneralFunctions.HaveToValidateRow(tbInfo.RowsInfo, rowDatas);

                            if (!isValidateRow)
                            {
                                // Only the G mark is cleared on skipped rows of these tables.
                                HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_G, false);
                                continue;
                            }

                            #endregion
                            if (string.IsNullOrEmpty(rowDatas[3]))//kiem tra rong ten hang
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, idxStartCell + idxRow, idxCol_G,
                                    message_E0028, 0);
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_G, false);
                            }
                            if (!string.IsNullOrEmpty(rowDatas[3]))//kiem tra trung ten hang
                            {
                                string hhdv = rowDatas[3] + rowDatas[5];
                                if (tbInfo.RowsValues.Count(p => p.RowValue[3] + p.RowValue[5] == hhdv) > 1)
                                {
                                    XMLMessage mess = new XMLMessage("../Project/Message.xml");
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, idxStartCell + idxRow, idxCol_G,
                                    mess.GetMessage("0261"), 0);
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(activeSheet, idxStartCell + idxRow, idxCol_G, false);
                                }
                            }
                            
                        }

                        //kiem tra ten hang, dich vu
                        string tenHHDV = activeSheet.Cells[idxStartCell + idxRow, (idxCol_G)].Text.Trim();
                        // Repeated here for every table, with the same dash forms as the edit
                        // handler, so heading entries are caught even when no cell change fired.
                        if(tenHHDV.StartsWith("-----") || tenHHDV.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, idxStartCell + idxRow, idxCol_G,
                            message_43, 0);
                            level = 2;
                        }

                    }
                }

                // The tab colour is rebuilt from this pass alone and replaces whatever colour
                // CellChange_0 set.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates appendix 1 table 01_1_TTDB_I and then its total against the deductible line.
        /// When the appendix sheet info is null, only the tab colour is reset.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int level = 0;
                // Sheet 1 is read even when appendix 1 has no sheet info, because its tab colour
                // is set at the end.
                SheetView activeSheet_0 = winFpSpread.Sheets[0];
                SheetView activeSheet_1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo ToKhaiInfo_0 = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo ToKhaiInfo_1 = ToKhaiInfo.SheetInfos[1];

                // Messages 0071 and 0112 come from the general message store; the E_ messages come
                // from cells of the appendix sheet.
                string message_D0071 = HTKKFile.GetMessage("0071");
                string message_D0112 = HTKKFile.GetMessage("0112");
                string message_E0021 = HTKKFile.GetMessage(activeSheet_1, GeneralFunctions.ArrayCellId("E_21"));
                string message_E0024 = HTKKFile.GetMessage(activeSheet_1, GeneralFunctions.ArrayCellId("E_24"));
                string message_E0025 = HTKKFile.GetMessage(activeSheet_1, GeneralFunctions.ArrayCellId("E_25"));
                string message_E0026 = HTKKFile.GetMessage(activeSheet_1, GeneralFunctions.ArrayCellId("E_26"));
                HTKKCMCTableInfo tbInfo_1_1_TTDB_I = null;
                if (ToKhaiInfo_1 != null)
                    tbInfo_1_1_TTDB_I = ToKhaiInfo_1.Tables.Find(table => table.TableName == "01_1_TTDB_I");
                // Without the appendix table the row loop is skipped, and only the totals check
                // below runs.
                if (tbInfo_1_1_TTDB_I != null)
                {
                    int idxStartCell = tbInfo_1_1_TTDB_I.Location.DataLocationTemplateRowStart - 1;
                    // Slots are 1 C, 2 D, 3 E (invoice date), 4 F, 5 G, 6 H, 8 J and 9 K. Slot 7
                    // and any higher slots are never bound.
                    string[] rowDatas = new string[tbInfo_1_1_TTDB_I.RowsInfo.Cells.Count];

                    for (int idxRow = 0; idxRow < tbInfo_1_1_TTDB_I.RowsValues.Count; idxRow++)
                    {
                        #region Bind du lieu
                        // C to F are read as displayed text; G to K are read as values converted
                        // to strings.
                        rowDatas[1] = activeSheet_1.Cells[idxStartCell + idxRow, idxCol_C_PL1].Text;
                        rowDatas[2] = activeSheet_1.Cells[idxStartCell + idxRow, idxCol_D_PL1].Text;
                        rowDatas[3] = activeSheet_1.Cells[idxStartCell + idxRow, idxCol_E_PL1].Text;
                        rowDatas[4] = activeSheet_1.Cells[idxStartCell + idxRow, idxCol_F_PL1].Text;
                        rowDatas[5] = ConvertHelpers.ConvertToString(activeSheet_1.Cells[idxStartCell + idxRow, idxCol_G_PL1].Value);
                        rowDatas[6] = ConvertHelpers.ConvertToString(activeSheet_1.Cells[idxStartCell + idxRow, idxCol_H_PL1].Value);
                        rowDatas[8] = ConvertHelpers.ConvertToString(activeSheet_1.Cells[idxStartCell + idxRow, idxCol_J_PL1].Value);
                        rowDatas[9] = ConvertHelpers.ConvertToString(activeSheet_1.Cells[idxStartCell + idxRow, idxCol_K_PL1].Value);
                        #endregion
                        #region Check hang trong de bo qua valid
                        // HaveToValidateRow decides from the bound slots whether the row takes
                        // part in the return at all.
                        bool isValidateRow = GeneralFunctions.HaveToValidateRow(tbInfo_1_1_TTDB_I.RowsInfo, rowDatas);

                        if (!isValidateRow)
                        {
                            // Skipped rows clear the marks on E to H but keep any on C and D.
                            HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_E_PL1, false);
                            HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_F_PL1, false);
                            HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_G_PL1, false);
                            HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_H_PL1, false);
                            continue;
                        }
                        // Strips separators and zeros from every bound cell. An empty result means
                        // the row holds only blanks and zeros. For example, "0,00" becomes "".
                        string str_Concat = rowDatas[1].Replace(",", "").Replace(".", "").Replace("0", "")
                                          + rowDatas[2].Replace(",", "").Replace(".", "").Replace("0", "")
                                          + rowDatas[3].Replace(",", "").Replace(".", "").Replace("0", "")
                                          + rowDatas[4].Replace(",", "").Replace(".", "").Replace("0", "")
                                          + rowDatas[5].Replace(",", "").Replace(".", "").Replace("0", "")
                                          + rowDatas[6].Replace(",", "").Replace(".", "").Replace("0", "")
                                          + rowDatas[8].Replace(",", "").Replace(".", "").Replace("0", "")
                                          + rowDatas[9].Replace(",", "").Replace(".", "").Replace("0", "");
                        if (string.IsNullOrEmpty(str_Concat))
                        {
                            HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_C_PL1, false);
                            HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_D_PL1, false);
                            HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_E_PL1, false);
                            HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_F_PL1, false);
                            HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_G_PL1, false);
                            HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_H_PL1, false);
                            // The first all-zero row ends validation, so rows below it are not
                            // checked.
                            break;
                        }

                        #endregion
                        // The first data row is exempt from required-field checks; every later row
                        // must have C, D, E, F, G and H.
                        if (HTKKFormater.isNullString(rowDatas[1]) && idxRow > 0)
                        {
                            // All required-field errors use E_21. For example, the second row
                            // (idxRow 1) with an empty C is flagged, while the first row with an
                            // empty C is not.
                            HTKKFile.SetNodeBackGroundPink(activeSheet_1, idxStartCell + idxRow, idxCol_C_PL1, message_E0021, 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_C_PL1, false);
                        if (HTKKFormater.isNullString(rowDatas[2]) && idxRow > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet_1, idxStartCell + idxRow, idxCol_D_PL1, message_E0021, 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_D_PL1, false);
                        if (!string.IsNullOrEmpty(rowDatas[3]))//kiểm tra ngay hoa don GTGT
                        {
                            DateTime value_121 = new DateTime();
                            //tính số tháng ngày hóa đơn GTGT
                            if (DateTime.TryParseExact(rowDatas[3], "dd/MM/yyyy",
                                            CultureInfo.InvariantCulture, DateTimeStyles.None, out value_121))
                            {
                                // Periods are compared as month counts. For example, period 5/2023
                                // gives 12*2023+5=24281, and an invoice dated 03/06/2023 gives
                                // 24282, which is later and flagged with 0112. A missing year or
                                // month counts as 0.
                                int value_Kytinhthue = 12 * ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) + ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);

                                int value_121_thangNam = 12 * value_121.Year + value_121.Month;
                                //so sanh neu ngay lon hon ngay ky tinh thue
                                if (value_121_thangNam > value_Kytinhthue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet_1, idxStartCell + idxRow, idxCol_E_PL1, message_D0112, 0);
                                    level = 2;
                                }
                                else HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_E_PL1, false);

                            }
                            else
                            {
                                // A date not in dd/MM/yyyy form gets message 0071.
                                HTKKFile.SetNodeBackGroundPink(activeSheet_1, idxStartCell + idxRow, idxCol_E_PL1, message_D0071, 0);
                                level = 2;
                            }
                        }
                        else
                        {
                            // An empty date is an error only from the second row on.
                            if(idxRow > 0){
                                HTKKFile.SetNodeBackGroundPink(activeSheet_1, idxStartCell + idxRow, idxCol_E_PL1, message_E0021, 0);
                                level = 2;
                            }
                        }
                        if (string.IsNullOrEmpty(rowDatas[4]) && idxRow > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet_1, idxStartCell + idxRow, idxCol_F_PL1, message_E0021, 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_F_PL1, false);
                        if ((string.IsNullOrEmpty(rowDatas[5]) || Convert.ToDouble(rowDatas[5]) == 0) && idxRow > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet_1, idxStartCell + idxRow, idxCol_G_PL1, message_E0021, 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_G_PL1, false);
                        if ((string.IsNullOrEmpty(rowDatas[6]) || Convert.ToDouble(rowDatas[6]) == 0) && idxRow > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet_1, idxStartCell + idxRow, idxCol_H_PL1, message_E0021, 0);
                            level = 2;
                        }
                        else HTKKFile.RemoveValidate(activeSheet_1, idxStartCell + idxRow, idxCol_H_PL1, false);
                    }
                }

                //check CT16 PL1
                HTKKCMCCellInfo tongPhuLuc = ToKhaiInfo_1 != null ? ToKhaiInfo_1.StaticCells.Find(
                        cell => cell.Path == "Pluc_01_1_TTDB/TTinThueNLMVao/tong_ct10") : null;

                // Static cells are looked up by XML path. An absent appendix or cell gives null,
                // which becomes the value 0 below.
                HTKKCMCCellInfo CT14PL1 = ToKhaiInfo_1 != null ? ToKhaiInfo_1.StaticCells.Find(
                        cell => cell.Path == "Pluc_01_1_TTDB/TTinThueNLDuocKTru/tong_ct7") : null;

                HTKKCMCCellInfo CT14Info = ToKhaiInfo_0 != null ? ToKhaiInfo_0.StaticCells.Find(
                        cell => cell.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietThueTTDB/tongThueKTru") : null;

                double value_TongPhuLuc1 = tongPhuLuc != null ? Convert.ToDouble(activeSheet_1.Cells[tongPhuLuc.CellTemplate.RowIndex - 1, tongPhuLuc.CellTemplate.ColIndex - 1].Value) : 0;
                double value_CT14PL1 = CT14PL1 != null ? Convert.ToDouble(activeSheet_1.Cells[CT14PL1.CellTemplate.RowIndex - 1, CT14PL1.CellTemplate.ColIndex - 1].Value) : 0;
                double value_CT14Info = CT14Info != null ? Convert.ToDouble(activeSheet_0.Cells[CT14Info.CellTemplate.RowIndex - 1, CT14Info.CellTemplate.ColIndex - 1].Value) : 0;

                // Without the tong_ct7 cell the comparison is skipped, and the tab colour depends
                // only on the row checks. For example, tong_ct7 of 120 against tong_ct10 of 100 is
                // flagged with E_24.
                if (CT14PL1 != null)
                {
                    // The deducted total (tong_ct7) may not exceed the appendix total (tong_ct10).
                    if (value_CT14PL1 > value_TongPhuLuc1)
                    {
                        HTKKFile.SetNodeBackGroundPink(activeSheet_1, CT14PL1.CellTemplate.RowIndex - 1, CT14PL1.CellTemplate.ColIndex - 1, message_E0024, 0);
                        level = 2;
                    }
                    else HTKKFile.RemoveValidateBackGround(activeSheet_1, CT14PL1.CellTemplate.RowIndex - 1, CT14PL1.CellTemplate.ColIndex - 1);
                }

                // The spread is reached through the sheet's FpSpread; tab 1 is the appendix tab.
                if (level == 2)
                    activeSheet_1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    activeSheet_1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else activeSheet_1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Validates the revenue appendix. It starts from the level already stored for tab 2, so an
        /// earlier level 2 keeps the tab pink.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // TryGetValue sets level to 0 when tab 2 has no entry, so the check then starts
                // clean.
                int level = 0;
                levelWarning.TryGetValue(2, out level);

                // Sheet 2 is the revenue appendix. The messages below are read from the last sheet
                // of the spread, whichever that is.
                SheetView activeSheet_2 = winFpSpread.Sheets[2];
                int ColIndex_F = HTKKFile.ColumnLettersToIndex("B");
                int ColIndex_H = HTKKFile.ColumnLettersToIndex("F");
                int ColIndex_J = HTKKFile.ColumnLettersToIndex("L");
                int ColIndex_O = HTKKFile.ColumnLettersToIndex("O");

                // The revenue appendix must have sheet info, because its total cell is looked up
                // below.
                HTKKCMCSheetInfo ToKhaiInfo_2 = ToKhaiInfo.SheetInfos[2];

                // Messages are read from fixed cells in column E of the last sheet, zero-based
                // rows 39 to 41.
                string message_N0001 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text;  // thông báo
                string message_N0003 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;   // mã CT3 trong TT146/2017
                string message_N0006 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text;   // Chú ý

                // GetValueCustom is given the J_21 position shifted by +1 on each axis.
                string day = GeneralFunctions.GetValueCustom(activeSheet_2, GeneralFunctions.ArrayCellId("J_21")[1] + 1, GeneralFunctions.ArrayCellId("J_21")[0] + 1, "14");
                // Ngay HD kiem ke
                if (string.IsNullOrEmpty(day))
                {
                    // An empty inventory date marks the J_21 cell with the N0003 message.
                    HTKKFile.SetNodeBackGroundPink(activeSheet_2, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("j_21")[0], message_N0003, 0);
                    level = 2;
                }
                else
                {
                    DateTime Value_N9_D024 = new DateTime();
                    HTKKFormater.IsDateTime(day, "dd/MM/yyyy", out Value_N9_D024);

                    HTKKFormater.IsDateTime(day, "dd/MM/yyyy", out Value_N9_D024);
                    // An inventory date later than the current moment is an error. An unparsable
                    // date leaves the DateTime default, which never triggers this.
                    if (DateTime.Compare(Value_N9_D024, DateTime.Now) > 0)
                    {
                        // For example, a date one day after today is flagged with N0001. Today's
                        // date is not flagged, because it parses as midnight and DateTime.Now
                        // includes the time of day.
                        HTKKFile.SetNodeBackGroundPink(activeSheet_2, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("J_21")[0], message_N0001, 0);
                        level = 2;
                    }

                }

                //check CT9 PL2
                string pathTongCong = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/tongCong";
                // FirstOrDefault returns null when the path is absent, and the next line would
                // then throw into the catch.
                HTKKCMCCellInfo ct9PL2 = ToKhaiInfo_2.StaticCells.FirstOrDefault(x => x.Path == pathTongCong);
                // The earlier mark on the total is removed first, so a mismatch found below sets a
                // fresh yellow mark.
                HTKKFile.RemoveValidateBackGround(activeSheet_2, ct9PL2.CellTemplate.RowIndex - 1, ct9PL2.CellTemplate.ColIndex - 1);
                double value_Ct9PL2 = Convert.ToDouble(activeSheet_2.Cells[ct9PL2.CellTemplate.RowIndex - 1, ct9PL2.CellTemplate.ColIndex - 1].Value);
                // gia tri ct6 PL2 khac gia tri thanh tien ct19 mau st 
                HTKKCMCTableInfo table01_TTDB_IForSheet01 = ToKhaiInfo.SheetInfos[0].Tables[1];
                // The second table of the main sheet, taken by position and not by name, supplies
                // the rows searched for maCaSiNo. Its start row is 1-based.
                int startIndex = table01_TTDB_IForSheet01.Location.DataLocationTemplateRowStart;
                int col_N = HTKKFile.ColumnLettersToIndex("V"); //thanh tien
                int col_F = HTKKFile.ColumnLettersToIndex("F"); //ma hhdv

                // Stays 0 when no row carries the code. In that case any total whose value divided
                // by 1.1 rounds to a nonzero number raises the warning, and a total of 0 does not.
                double value_ct19_cacsi = 0;
                for (int idxRow = 0; idxRow < table01_TTDB_IForSheet01.RowsValues.Count; idxRow++)
                {
                    // startIndex is 1-based and col_F/col_N are 1-based letter indexes, so both
                    // get -1 here.
                    string maHHdv = winFpSpread.Sheets[0].Cells[startIndex + idxRow - 1, col_F - 1].Text;
                    double thanhTien = Convert.ToDouble(winFpSpread.Sheets[0].Cells[startIndex + idxRow - 1, col_N - 1].Value);

                    // The displayed code text must match exactly, and the first matching row wins.
                    if (maHHdv == maCaSiNo)
                    {
                        value_ct19_cacsi = thanhTien;
                        break;
                    }

                }

                // The appendix total is taken as tax-inclusive at 10%. For example, 1,100,000 /
                // 1.1 = 1,000,000 must equal the rounded V amount. A mismatch is only a yellow
                // warning and never downgrades level 2.
                if (Math.Round(value_ct19_cacsi, 0) != Math.Round((value_Ct9PL2) / 1.1, 0))
                {
                    HTKKFile.SetNodeBackGroundYellow(activeSheet_2, ct9PL2.CellTemplate.RowIndex - 1, ct9PL2.CellTemplate.ColIndex - 1, message_N0006);
                    if (level != 2)
                        level = 1;
                }

                // The final level comes from levelWarning, the date check and the total check, and
                // it sets tab 2's colour. It is not written back to levelWarning.
                if (level == 2)
                    activeSheet_2.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    activeSheet_2.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else activeSheet_2.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so isValidDuLieuTK goes on to read tab colours and
                // levelWarning even when this check stops midway.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #endregion

        #region Clear and Lock Cell from templates
        private void ClearAndLockCellTK(SheetView sViewTK, HTKKCMCSheetInfo sInfoTK, bool isBindData, bool isCheckN34)
        {
            try
            {
                // Zero-based sheet columns, compared with the template's 1-based ColIndex minus 1.
                List<int> cIndex = new List<int>() { idxCol_S, idxCol_V, idxCol_AA, idxCol_AD };

                // The names are the same literals as nameTable_01_TTDB_I and nameTable_01_TTDB_II.
                // Both tables must exist, or the Location access throws into the catch.
                HTKKCMCTableInfo tbInfo_1 = sInfoTK.Tables.Find(table => table.TableName == "01_TTDB_I");
                int idxStartCell_1 = tbInfo_1.Location.DataLocationTemplateRowStart - 1;
                for (int idxRow = 0; idxRow < tbInfo_1.RowsValues.Count; idxRow++)
                {
                    for (int idxCellInRow = 0; idxCellInRow < tbInfo_1.RowsInfo.Cells.Count; idxCellInRow++)
                    {
                        HTKKCMCTableCellInfo tbCellInfo = tbInfo_1.RowsInfo.Cells[idxCellInRow];
                        // Only template cells in the four listed columns are touched; cells in
                        // other columns keep their values and locks.
                        if (cIndex.Contains(tbCellInfo.CellTemplate.ColIndex - 1))
                        {
                            if (!isBindData && isCheckN34)
                            {
                                // SetDefaultValueToTableCell also locks the cell. For AD that lock
                                // stays, because the unlock below skips AD.
                                SetDefaultValueToTableCell(sViewTK, tbCellInfo, idxStartCell_1 + idxRow);
                            }
                            //don gia thue khong duoc khoa
                            if (idxCol_AD != tbCellInfo.CellTemplate.ColIndex - 1)
                                {
                                    sViewTK.Cells[idxStartCell_1 + idxRow, tbCellInfo.CellTemplate.ColIndex - 1].Locked = isCheckN34;
                                }

                        }
                    }
                }

                // Table II gets exactly the same treatment as table I.
                HTKKCMCTableInfo tbInfo_2 = sInfoTK.Tables.Find(table => table.TableName == "01_TTDB_II");
                int idxStartCell_2 = tbInfo_2.Location.DataLocationTemplateRowStart - 1;
                for (int idxRow = 0; idxRow < tbInfo_2.RowsValues.Count; idxRow++)
                {
                    for (int idxCellInRow = 0; idxCellInRow < tbInfo_2.RowsInfo.Cells.Count; idxCellInRow++)
                    {
                        HTKKCMCTableCellInfo tbCellInfo = tbInfo_2.RowsInfo.Cells[idxCellInRow];
                        if (cIndex.Contains(tbCellInfo.CellTemplate.ColIndex - 1))
                        {
                            if (!isBindData && isCheckN34)
                            {
                                SetDefaultValueToTableCell(sViewTK, tbCellInfo, idxStartCell_2 + idxRow);
                            }
                            //don gia thue khong duoc khoa
                            if (idxCol_AD != tbCellInfo.CellTemplate.ColIndex - 1)
                            {
                                sViewTK.Cells[idxStartCell_2 + idxRow, tbCellInfo.CellTemplate.ColIndex - 1].Locked = isCheckN34;
                            }
                                
                        }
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
        /// Resets appendix 1 number cells (Controltype "16", or "0" with a NumberCellType) to the
        /// template default, or "0" when there is none. Text and date cells are kept.
        /// </summary>
        private void ClearCellNumberPL1(SheetView sViewPL1, HTKKCMCSheetInfo sInfoPL1)
        {
            try
            {
                // Walks every table of appendix 1. Tables with no stored rows are passed over by
                // the count test.
                for (int i = 0; i < sInfoPL1.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tbInfo = sInfoPL1.Tables[i];
                    int idxStartCell = tbInfo.Location.DataLocationTemplateRowStart - 1;

                    if (tbInfo.RowsValues.Count > 0)
                    {
                        for (int idxRow = 0; idxRow < tbInfo.RowsValues.Count; idxRow++)
                        {
                            for (int idxCell = 0; idxCell < tbInfo.RowsInfo.Cells.Count; idxCell++)
                            {
                                HTKKCMCTableCellInfo cellInfo = tbInfo.RowsInfo.Cells[idxCell];
                                // The cell type is read for every cell but inspected only for
                                // Controltype "0": || stops after a "16" match, and && stops on
                                // any other control type.
                                ICellType cellType = sViewPL1.Cells[idxStartCell + idxRow, cellInfo.CellTemplate.ColIndex - 1].CellType;
                                if (cellInfo.Controltype == "16" || (cellInfo.Controltype == "0" && cellType.ToString() == "NumberCellType"))
                                {
                                    // Only a null template default falls back to "0"; any other
                                    // default is used as it is.
                                    var vDefaultValue = cellInfo.DefaultValue != null ? cellInfo.DefaultValue : "0";
                                    // Written through Value, while SetDefaultValueToTableCell
                                    // writes through Text.
                                    sViewPL1.Cells[idxStartCell + idxRow, cellInfo.CellTemplate.ColIndex - 1].Value = vDefaultValue;
                                }
                            }
                        }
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
        /// Default priority: template DefaultValue first, then "0" for Controltype "16", "" for
        /// other control types, and finally "0" only if the cell type is NumberCellType. The cell
        /// is always locked afterwards.
        /// </summary>
        private void SetDefaultValueToTableCell(SheetView sView, HTKKCMCTableCellInfo cellInfo, int idxRow)
        {
            try
            {
                string value = "";
                // Any non-null template default wins over the other rules.
                if (cellInfo.DefaultValue != null)
                {
                    value = cellInfo.DefaultValue;
                }
                else
                {
                    // A known control type decides without looking at the cell: "16" gives "0",
                    // and any other gives "".
                    if (cellInfo.Controltype != null)
                    {
                        if (cellInfo.Controltype == "16") value = "0";
                        else value = "";
                    }
                    else
                    {
                        ICellType cellType = sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].CellType;
                        // A cell with no cell type keeps the empty value.
                        if (cellType != null)
                        {
                            if (cellType.ToString() == "NumberCellType") value = "0";
                            else value = "";
                        }
                    }
                }
                sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].Text = value;
                // Every cell passed in ends locked, whatever value it was given.
                sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes default values to every cell of one row with the same priority as
        /// SetDefaultValueToTableCell, but leaves the locks unchanged.
        /// </summary>
        private void SetDefaultValueToRow(SheetView sViewPL1, HTKKCMCRowInfo rowInfo, int idxRow)
        {
            try
            {
                string value = "";
                foreach (HTKKCMCTableCellInfo cellInfo in rowInfo.Cells)
                {
                    // Reset for each cell so that a default from one column does not carry into
                    // the next.
                    value = "";
                    // Zero-based column from the template's 1-based index.
                    int c = cellInfo.CellTemplate.ColIndex - 1;
                    if (cellInfo.DefaultValue != null) value = cellInfo.DefaultValue;
                    else
                    {
                        if (cellInfo.Controltype != null)
                        {
                            if (cellInfo.Controltype == "16") value = "0";
                            else value = "";
                        }
                        else
                        {
                            ICellType cellType = sViewPL1.Cells[idxRow, c].CellType;
                            if (cellType.ToString() == "NumberCellType") value = "0";
                            else value = "";
                        }
                    }
                    // Written through Text, as in SetDefaultValueToTableCell.
                    sViewPL1.Cells[idxRow, c].Text = value;

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Import Danh muc
        /// <summary>
        /// Loads goods from a legacy "Cell" XML. After the first successful load, the cached map is
        /// returned whatever path is passed. A missing file or any exception returns null.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string path = pathFile;
                // An empty map does not count as cached, so a file that yields no goods entries is
                // read again on the next call.
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;
                Dictionary<string, string[]> dicTempDB = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTempDB_1 = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                // No resolver, so external entities and DTDs are not fetched while loading.
                xmlDoc.XmlResolver = null;
                // The existence test comes after the cache test, so once the catalogue is loaded,
                // a missing path still returns the cached map.
                if (!File.Exists(path)) return null;
                xmlDoc.Load(path);
                XmlNodeList TieuMucNodeList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode item in TieuMucNodeList)
                {
                    // XmlAttributeCollection returns null for a missing attribute, so a Cell
                    // without Value throws here and the whole load returns null.
                    string Value = item.Attributes["Value"].Value;
                    // Value holds fields joined by "###": [1] code, [2] name, [4] rate, and the
                    // last field "1" marks an active entry. Goods codes start with "1". A value
                    // with fewer than five fields has an empty rate.
                    string[] items = System.Text.RegularExpressions.Regex.Split(Value, "###");
                    // Values with fewer than three fields are skipped, because the code and name
                    // need indexes 1 and 2.
                    if (items.Length > 2)
                    {
                        if (items[1].StartsWith("1") && items[items.Length - 1] == "1")
                        {
                            string key = items[1];
                            string value = items[2].Trim();
                            string thuesuat = items.Length > 4 ? items[4].Trim() : "";
                            if (!string.IsNullOrEmpty(thuesuat))
                            {
                                // The rate is appended to the displayed name. For example, "Beer"
                                // with rate 65 becomes "Beer (65 %)". This text is the key of
                                // dicDMThueDB.
                                value = value + " (" + thuesuat + " %)";
                            }
                            // On a duplicate code or display text the first entry is kept.
                            if (!dicTempDB_1.ContainsKey(key)) dicTempDB_1.Add(key, value);
                            if (!dicTempDB.ContainsKey(value)) dicTempDB.Add(value, items);
                        }
                    }
                }
                // Both caches are replaced together only after the whole file parsed, so a failure
                // leaves the earlier caches intact.
                dicDMThueDB = dicTempDB;
                dicDMThueDBTmp = dicTempDB_1;
                // The caller receives the code-to-text map; the text-to-fields map is kept for
                // CellEditchange_0.
                return dicTempDB_1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same result as GetDMThueTieuThuDB, built from several catalogue sources. New-format
        /// sources read a config plus a data file; old-format ones read the legacy XML. All entries
        /// are merged, and the first key wins.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                // As in GetDMThueTieuThuDB, a non-empty cache is returned before the arguments are
                // looked at.
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;
                HTKKDanhmuc.CatalogItem item;
                Dictionary<string, string[]> dicTempDB = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTempDB_1 = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
                // A null or empty source list returns null without touching the caches.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (HTKKDanhmuc.PathDm pathDm in pathDms)
                {
                    // Null entries in the list are skipped.
                    if (pathDm == null)
                        continue;
                    if (pathDm.dmNew == true)
                    {
                        // A new-format source without a data path or an installed config path is
                        // skipped, not treated as an error.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                            continue;
                        var dmPath2 = pathDm.pathSaveDataFile;
                        // Falls back to the installed config when no saved copy exists.
                        if (!System.IO.File.Exists(dmPath2))
                            dmPath2 = pathDm.pathSaveInt;
                        // The config and data files are each read whole and deserialized with
                        // HTKKSerializer. A missing data file makes ReadAllText throw, and the
                        // whole load returns null.
                        string dmXML2 = System.IO.File.ReadAllText(dmPath2);
                        HTKKDanhmuc.dmconfig dmConfig2 = serializer.Deserialize<HTKKDanhmuc.dmconfig>(dmXML2);
                        dmXML2 = System.IO.File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc listDm2 = serializer.Deserialize<HTKKDanhmuc.danhmuc>(dmXML2);

                        // A source with no items or no config entries adds nothing, and the loop
                        // moves on to the next source.
                        if (listDm2 != null && listDm2.items.Count > 0 && dmConfig2 != null && dmConfig2.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> items2 = listDm2.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                            // The first config entry whose type equals the catalogue's type is
                            // used.
                            foreach (HTKKDanhmuc.CatalogConfigEntry config in dmConfig2.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(config.type) && config.type.Equals(listDm2.type))
                                {
                                    dmcf = config;
                                    break;
                                }
                            }
                            // A new-format source without a matching config entry, or with one
                            // that has no cells, aborts the whole load with null and leaves the
                            // caches unchanged.
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0)
                                return null;
                            for (int i = 0; i < items2.Count; i++)
                            {
                                item = items2[i];
                                // With no active list, every checked item is taken. Otherwise only
                                // items whose id appears as "~id~" in the active list, with check
                                // exactly "true".
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    // Convert.ToBoolean accepts "true" or "false" in any letter
                                    // case and throws on other text, which ends the whole load
                                    // with null. For example, "True" passes here but not in the
                                    // active-list branch.
                                    if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                    {
                                        // Goods codes start with "1"; other codes are left to the
                                        // service loaders.
                                        if (item.ma.StartsWith("1"))
                                        {
                                            // Built in the legacy field order so callers can index
                                            // [1] code, [3] unit and [4] rate the same way for
                                            // both formats.
                                            var result = new[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            var key = result[1];
                                            var value = result[2];
                                            if (!string.IsNullOrEmpty(item.thuesuat))
                                            {
                                                // Same display form as the legacy loader, so both
                                                // formats produce the keys that CellEditchange_0
                                                // looks up.
                                                value = value + " (" + item.thuesuat + " %)";
                                            }
                                            // Both maps are passed before this item is added, so
                                            // any key the call inserts first takes precedence over
                                            // this item's entry.
                                            GeneralFunctions.GetParentDanhMuc(ref dicTempDB_1, ref dicTempDB, item.macha, listDm2.items);
                                            if (!dicTempDB_1.ContainsKey(key)) dicTempDB_1.Add(key, value);
                                            if (!dicTempDB.ContainsKey(value)) dicTempDB.Add(value, result);
                                        }
                                    }
                                }
                                else
                                {
                                    // Ids are matched with tilde delimiters so that one id cannot
                                    // match inside another. For example, an active list "~5~12~"
                                    // matches id 12 but not id 2.
                                    if (dmcf.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        // In this branch check must be exactly "true" in lower
                                        // case.
                                        if (item.ma.StartsWith("1") && "true".Equals(item.check))
                                        {
                                            var result = new[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            var key = result[1];
                                            var value = result[2];
                                            if (!string.IsNullOrEmpty(item.thuesuat))
                                            {
                                                value = value + " (" + item.thuesuat + " %)";
                                            }
                                            GeneralFunctions.GetParentDanhMuc(ref dicTempDB_1, ref dicTempDB, item.macha, listDm2.items);
                                            if (!dicTempDB_1.ContainsKey(key)) dicTempDB_1.Add(key, value);
                                            if (!dicTempDB.ContainsKey(value)) dicTempDB.Add(value, result);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old-format sources read the saved legacy file, or the installed one when
                        // no saved copy exists.
                        var dmPath1 = pathDm.pathSaveDataFileOld;
                        if (!System.IO.File.Exists(dmPath1))
                            dmPath1 = pathDm.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        // Load throws when neither file exists, which ends the whole load with
                        // null.
                        xmlDoc.Load(dmPath1);
                        XmlNodeList TieuMucNodeList = xmlDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode cellNode in TieuMucNodeList)
                        {
                            string Value = cellNode.Attributes["Value"].Value;
                            string[] items = System.Text.RegularExpressions.Regex.Split(Value, "###");
                            if (items.Length > 2)
                            {
                                // Same field rules as GetDMThueTieuThuDB: the code starts with "1"
                                // and the last field is "1".
                                if (items[1].StartsWith("1") && items[items.Length - 1] == "1")
                                {
                                    string key = items[1];
                                    string value = items[2].Trim();
                                    string thuesuat = items.Length > 4 ? items[4].Trim() : "";
                                    if (!string.IsNullOrEmpty(thuesuat))
                                    {
                                        value = value + " (" + thuesuat + " %)";
                                    }
                                    if (!dicTempDB_1.ContainsKey(key)) dicTempDB_1.Add(key, value);
                                    if (!dicTempDB.ContainsKey(value)) dicTempDB.Add(value, items);
                                }
                            }
                        }
                    }
                }
                // Entries from all sources end up in one pair of maps; a key seen in an earlier
                // source is not replaced by a later one.
                dicDMThueDB = dicTempDB;
                dicDMThueDBTmp = dicTempDB_1;
                return dicTempDB_1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Service counterpart of GetDMThueTieuThuDB. It keeps codes starting with "2" and does not
        /// append the rate to the name.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDB(string pathFile)
        {
            try
            {
                string path = pathFile;
                // Same caching rule as the goods loader, applied to the service maps.
                if (dicDichVuThueDBTmp.Count > 0) return dicDichVuThueDBTmp;
                Dictionary<string, string[]> dicTempDB = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTempDB_1 = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                if (!File.Exists(path)) return null;
                xmlDoc.Load(path);
                XmlNodeList TieuMucNodeList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode item in TieuMucNodeList)
                {
                    string Value = item.Attributes["Value"].Value;
                    string[] items = System.Text.RegularExpressions.Regex.Split(Value, "###");
                    if (items.Length > 2)
                    {
                        // Service codes start with "2", and the active flag is the last field, as
                        // for goods.
                        if (items[1].StartsWith("2") && items[items.Length - 1] == "1")
                        {
                            string key = items[1];
                            string value = items[2].Trim();
                            if (!dicTempDB_1.ContainsKey(key)) dicTempDB_1.Add(key, value);
                            if (!dicTempDB.ContainsKey(value)) dicTempDB.Add(value, items);
                        }

                    }
                }
                // Only the service maps are replaced; the goods caches are untouched.
                dicDichVuThueDB = dicTempDB;
                dicDichVuThueDBTmp = dicTempDB_1;
                return dicTempDB_1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Service counterpart of GetDMThueTieuThuDBNew, with the same rules for new and old
        /// sources and codes starting with "2".
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                if (dicDichVuThueDBTmp.Count > 0) return dicDichVuThueDBTmp;
                HTKKDanhmuc.CatalogItem item;
                Dictionary<string, string[]> dicTempDB = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTempDB_1 = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (HTKKDanhmuc.PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                        continue;
                    if (pathDm.dmNew == true)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                            continue;
                        var dmPath2 = pathDm.pathSaveDataFile;
                        if (!System.IO.File.Exists(dmPath2))
                            dmPath2 = pathDm.pathSaveInt;
                        string dmXML2 = System.IO.File.ReadAllText(dmPath2);
                        HTKKDanhmuc.dmconfig dmConfig2 = serializer.Deserialize<HTKKDanhmuc.dmconfig>(dmXML2);
                        dmXML2 = System.IO.File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc listDm2 = serializer.Deserialize<HTKKDanhmuc.danhmuc>(dmXML2);

                        if (listDm2 != null && listDm2.items.Count > 0 && dmConfig2 != null && dmConfig2.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> items2 = listDm2.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry config in dmConfig2.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(config.type) && config.type.Equals(listDm2.type))
                                {
                                    dmcf = config;
                                    break;
                                }
                            }
                            // As for goods, a source without a usable config entry ends the load
                            // with null.
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0)
                                return null;

                            for (int i = 0; i < items2.Count; i++)
                            {
                                item = items2[i];
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                    {
                                        // Only codes starting with "2" are taken. The rate stays
                                        // in the fields but is not added to the name.
                                        if (item.ma.StartsWith("2"))
                                        {
                                            var result = new[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            var key = result[1];
                                            var value = result[2];
                                            // Parent entries are added through GetParentDanhMuc
                                            // before the item itself, as in the goods loader.
                                            GeneralFunctions.GetParentDanhMuc(ref dicTempDB_1, ref dicTempDB, item.macha, listDm2.items);
                                            if (!dicTempDB_1.ContainsKey(key)) dicTempDB_1.Add(key, value);
                                            if (!dicTempDB.ContainsKey(value)) dicTempDB.Add(value, result);
                                        }
                                    }
                                }
                                else
                                {
                                    if (dmcf.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        // Items from the active list need check to be exactly
                                        // "true".
                                        if (item.ma.StartsWith("2") && "true".Equals(item.check))
                                        {
                                            var result = new[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            var key = result[1];
                                            var value = result[2];
                                            GeneralFunctions.GetParentDanhMuc(ref dicTempDB_1, ref dicTempDB, item.macha, listDm2.items);
                                            if (!dicTempDB_1.ContainsKey(key)) dicTempDB_1.Add(key, value);
                                            if (!dicTempDB.ContainsKey(value)) dicTempDB.Add(value, result);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old-format service sources use the same legacy file fallback as goods.
                        var dmPath1 = pathDm.pathSaveDataFileOld;
                        if (!System.IO.File.Exists(dmPath1))
                            dmPath1 = pathDm.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(dmPath1);
                        XmlNodeList TieuMucNodeList = xmlDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode cellNode in TieuMucNodeList)
                        {
                            string Value = cellNode.Attributes["Value"].Value;
                            string[] items = System.Text.RegularExpressions.Regex.Split(Value, "###");
                            if (items.Length > 2)
                            {
                                if (items[1].StartsWith("2") && items[items.Length - 1] == "1")
                                {
                                    string key = items[1];
                                    string value = items[2].Trim();
                                    if (!dicTempDB_1.ContainsKey(key)) dicTempDB_1.Add(key, value);
                                    if (!dicTempDB.ContainsKey(value)) dicTempDB.Add(value, items);
                                }

                            }
                        }
                    }
                }

                dicDichVuThueDB = dicTempDB;
                dicDichVuThueDBTmp = dicTempDB_1;
                return dicTempDB_1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Reads "Item" nodes in document order and keys them "1", "2", and so on. A node without a
        /// "value" attribute makes the whole load return null. The result is cached after the first
        /// success.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                // A non-empty list is returned as it is; an empty one is loaded again.
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string> dicTemp = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // There is no existence test: Load throws on a missing file, and the method
                // returns null.
                xmlDoc.Load(pathFile);
                XmlNodeList TieuMucNodeList = xmlDoc.GetElementsByTagName("Item");
                // Keys count up from 1 in document order. For example, three Item nodes give "1",
                // "2" and "3", so Add never meets a duplicate.
                int key = 0;
                foreach (XmlNode item in TieuMucNodeList)
                {
                    var value = item.Attributes["value"].Value;
                    key++;
                    dicTemp.Add(key.ToString(), value);

                }
                // Stored only after every node was read, so a failed load leaves the earlier list
                // in place.
                dicDMDonVi = dicTemp;
                return dicTemp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        #region Import XML and Excel
        /// <summary>
        /// After an XML import only codes are present in F. This restores the G display text by
        /// finding the code in the combo's ItemData and taking the item at the same position.
        /// Unknown codes leave G unchanged.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                // The same names as the nameTable_ fields, in the order the tables appear on the
                // sheet.
                string[] tableName = { "01_TTDB_I", "01_TTDB_II", "01_TTDB_III_A", "01_TTDB_III_B", "01_TTDB_III_C" };
                string[] items = null;
                string[] data = null;
                foreach (string table in tableName)
                {
                    HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                    // Each table must exist. A null result throws into the catch, which logs the
                    // error and skips the remaining tables.
                    HTKKCMCTableInfo tbInfo = sInfoTK.Tables.Find(delegate(HTKKCMCTableInfo p) { return p.TableName == table; });
                    // As in CellEditchange_1, lastIndex is the first data row and firstIndex is
                    // the last, both 1-based.
                    int lastIndex = tbInfo.Location.DataLocationTemplateRowStart;
                    int firstIndex = lastIndex + tbInfo.RowsValues.Count - 1;

                    ComboBoxCellType myComboCellType = new ComboBoxCellType();
                    // The editor of the table's first data row supplies the item lists for every
                    // row of that table.
                    myComboCellType = (ComboBoxCellType)sViewTK.Cells[lastIndex - 1, HTKKFile.ColumnLettersToIndex("G") - 1].Editor;
                    items = myComboCellType.Items;
                    // Items and ItemData are parallel: the code at a position in ItemData belongs
                    // to the display text at the same position in Items. For example, with
                    // ItemData ["101", "102"] and Items ["A (10 %)", "B"], a code of 102 in F sets
                    // G to B.
                    data = myComboCellType.ItemData;
                    string value = string.Empty;
                    string key = string.Empty;
                    Dictionary<string, string> lstData = new Dictionary<string, string>();

                    for (int iRow = lastIndex; iRow <= firstIndex; iRow++)
                    {
                        ICellType cType;
                        // The displayed text of F is the code written by the XML import.
                        key = sViewTK.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("F") - 1].Text;
                        cType = sViewTK.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("G") - 1].CellType;
                        // Only cells whose cell type reports the name TaxComboBoxCellType are
                        // filled; other cells keep their text.
                        if (cType.ToString() == "TaxComboBoxCellType")
                        {
                            List<string> lstItemsData = new List<string>(data);
                            if (lstItemsData.Contains(key.ToString()))
                            {
                                int currentIndex = lstItemsData.IndexOf(key.ToString());
                                value = items[currentIndex];
                                sViewTK.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("G") - 1].Text = value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not passed on to the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewPL1 = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo ToKhaiInfo_1 = ToKhaiInfo.SheetInfos[1];

                // Without appendix 1 sheet info, nothing is rebuilt.
                if (ToKhaiInfo_1 != null)
                {
                    // Count - 1 leaves the last table of appendix 1 out of the formula rebuild.
                    for (int i = 0; i < ToKhaiInfo_1.Tables.Count - 1; i++)
                    {
                        // For example, a table starting at row 10 gives calls for rows 10, 11, 12
                        // and so on, each with iCol 10, which CellChange_1 reads as column J.
                        for (int idxRow = 0; idxRow < ToKhaiInfo_1.Tables[i].RowsValues.Count; idxRow++)
                        {
                            // Simulates an edit in column J (1-based) on each row so
                            // CellChange_1 restores K = H - J after the import.
                            CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, ToKhaiInfo_1.Tables[i].Location.DataLocationTemplateRowStart + idxRow, idxCol_J_PL1 + 1);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and not passed on to the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion




        /// <summary>
        /// Handles a click on a button-type cell of the revenue appendix. The position is taken
        /// from the active cell of the active sheet.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int colID = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rID = winFpSpread.ActiveSheet.ActiveRowIndex;
                int sheetIndex = winFpSpread.ActiveSheetIndex;

                // Row 5, column 1 (zero-based) holds the button that opens the revenue summary
                // template.
                if (rID == 5 && colID == 1)
                {
                    ShowBangKe("BangKe_THDT_TTDB.xls");
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
