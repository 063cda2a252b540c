/*
 * Drives two sheets of a tax return grid: sheet 0 holds the return tables and sheet 1 holds the
 * appendix table 01_1_TTDB_I. The XML catalog loaders fill caption-keyed dictionaries that
 * CellEditchange_0 reads, so a loader must run before a code is picked in column G. The edit and
 * change handlers keep F, P and AD in step with the picked item, and they rebuild or drop the AN
 * and K formulas as values are typed. ButtonClick_0 reacts to the N34 checkbox, which locks and
 * may reset columns S, V, AA and AD. isValidDuLieuTK runs Validate_0 and Validate_1, which mark
 * bad cells pink and colour the tabs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Each handler takes the grid and the return metadata as arguments and finds its tables by
    /// name on every call. The only state kept between calls is the catalog caches. Most handlers
    /// log any exception and rethrow it. FinishImportXML and the catalog loaders do not rethrow.
    /// </summary>
    public class SpecialConsumptionTaxForm2
    {
        #region alias column index
        /// <summary>
        /// Each property turns a column letter into a 0-based sheet column by subtracting 1 from
        /// ColumnLettersToIndex. The event handlers receive 1-based iRow and iCol, so they compare
        /// iCol - 1 (or index + 1) with these values and subtract 1 from iRow before indexing
        /// Cells.
        /// </summary>
        private int idxCol_F { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        private int idxCol_G { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        private int idxCol_P { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
        private int idxCol_S { get { return HTKKFile.ColumnLettersToIndex("S") - 1; } }
        private int idxCol_V { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } }
        private int idxCol_AA { get { return HTKKFile.ColumnLettersToIndex("AA") - 1; } }
        private int idxCol_AD { get { return HTKKFile.ColumnLettersToIndex("AD") - 1; } }
        private int idxCol_AG { get { return HTKKFile.ColumnLettersToIndex("AG") - 1; } }
        private int idxCol_AN { get { return HTKKFile.ColumnLettersToIndex("AN") - 1; } }

        /// <summary>
        /// These properties give the same letter-to-column mapping for the appendix sheet.
        /// idxCol_F_PL1 and idxCol_G_PL1 return the same numbers as idxCol_F and idxCol_G. The
        /// suffix only marks which sheet the index is used on.
        /// </summary>
        private int idxCol_C_PL1 { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        private int idxCol_D_PL1 { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        private int idxCol_E_PL1 { get { return HTKKFile.ColumnLettersToIndex("E") - 1; } }
        private int idxCol_F_PL1 { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        private int idxCol_G_PL1 { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        private int idxCol_H_PL1 { get { return HTKKFile.ColumnLettersToIndex("H") - 1; } }
        private int idxCol_I_PL1 { get { return HTKKFile.ColumnLettersToIndex("I") - 1; } }
        private int idxCol_J_PL1 { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private int idxCol_K_PL1 { get { return HTKKFile.ColumnLettersToIndex("K") - 1; } }

        /// <summary>
        /// Both arrays come from ArrayCellId. Everywhere they are used, element [0] is the column
        /// and element [1] is the row, passed to Cells[row, col] without any further offset.
        /// </summary>
        private int[] CellId_TieuMuc { get { return GeneralFunctions.ArrayCellId(cellId_TieuMuc); } }
        private int[] CellId_N34 { get { return GeneralFunctions.ArrayCellId(cellId_N34); } }

        #endregion

        #region khai bao bien
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps an item code to its caption. It is what GetDMThueTieuThuDB returns, and its Count
        /// is also the test for whether the goods catalog has already been loaded.
        /// </summary>
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// These are the services counterparts, filled by GetDichVuThueTieuThuDB. CellEditchange_0
        /// reads the caption-keyed map only for table II.
        /// </summary>
        private Dictionary<string, string[]> dicDichVuThueDB = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDichVuThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Unit names keyed by their 1-based position in the units file. GetDMTTDBDonVi fills it
        /// once.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();

        /// <summary>
        /// These names must equal a TableName in the sheet template. Otherwise List.Find returns
        /// null, the next property access throws, and the handler's catch logs the error and
        /// rethrows it.
        /// </summary>
        private string nameTable_01_TTDB_I = "01_TTDB_I";
        private string nameTable_01_TTDB_II = "01_TTDB_II";
        private string nameTable_01_TTDB_III_A = "01_TTDB_III_A";
        private string nameTable_01_TTDB_III_B = "01_TTDB_III_B";
        private string nameTable_01_TTDB_III_C = "01_TTDB_III_C";
        /// <summary>
        /// These ids locate the tax item cell written on bind and the N34 checkbox that switches
        /// the lock mode.
        /// </summary>
        private string cellId_TieuMuc = "L_14";
        private string cellId_N34 = "N_34";

        /// <summary>
        /// In these format strings {0} is the 1-based row number. For example, row 21 turns
        /// formatFormulaCt6 into V21/(1+AD21/100). formatFormulaCt9 is never formatted as it
        /// stands: AA{0} is first replaced by a numeric literal.
        /// </summary>
        private string formatFormulaCt6 = "V{0}/(1+AD{0}/100)";
        private string formatFormulaCt9 = "ROUND(AA{0}*(AD{0}/100),0)-AG{0}";
        /// <summary>
        /// This is the appendix formula for column K. For example, row 12 gives H12-J12.
        /// </summary>
        private string fmlCt10_PL1 = "H{0}-J{0}";
        #endregion

        #region Public Methods
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                sViewTK.Cells[CellId_TieuMuc[1], CellId_TieuMuc[0]].Text = PeriodInfo.TieuMucHachToanVal;

                // An unchecked or empty checkbox reads as false here, which leaves the four
                // columns editable.
                bool isCheckN34 = ConvertHelpers.ConvertToBool(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                ClearAndLockCellTK(sViewTK, sInfoTK, true, isCheckN34);
            }

            catch (Exception ex)
            {
                // Every handler of this class logs under the method's own name before rethrowing.
                // The host therefore sees the failure and the log names its source.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo tblDefinition_G = sInfoTK.Tables.Find(table => table.TableName == nameTable_01_TTDB_I);
                HTKKCMCTableInfo tblDefinition_G1 = sInfoTK.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);
                HTKKCMCTableInfo tblDefinition_G2 = sInfoTK.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_A);
                HTKKCMCTableInfo tblDefinition_G3 = sInfoTK.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_B);
                HTKKCMCTableInfo tblDefinition_G4 = sInfoTK.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_C);

                // The template start row is 1-based, like iRow. A table starting at row 20 with 3
                // rows covers 20 to 22, and a table with 0 rows gives an empty range whose last
                // row is one less than its first.
                int firstRowTablet_G = tblDefinition_G.Location.DataLocationTemplateRowStart;
                int lastRowTablet_G = firstRowTablet_G + tblDefinition_G.RowsValues.Count - 1;

                int firstRowTablet_G1 = tblDefinition_G1.Location.DataLocationTemplateRowStart;
                int lastRowTablet_G1 = firstRowTablet_G1 + tblDefinition_G1.RowsValues.Count - 1;

                int firstRowTablet_G2 = tblDefinition_G2.Location.DataLocationTemplateRowStart;
                int lastRowTablet_G2 = firstRowTablet_G2 + tblDefinition_G2.RowsValues.Count - 1;

                int firstRowTablet_G3 = tblDefinition_G3.Location.DataLocationTemplateRowStart;
                int lastRowTablet_G3 = firstRowTablet_G3 + tblDefinition_G3.RowsValues.Count - 1;

                int firstRowTablet_G4 = tblDefinition_G4.Location.DataLocationTemplateRowStart;
                int lastRowTablet_G4 = firstRowTablet_G4 + tblDefinition_G4.RowsValues.Count - 1;

                // Table II is left out of this condition on purpose of layout: its G edits fall to
                // the else-if branch below, which uses the services catalog and has no P column
                // handling.
                if (iCol - 1 == idxCol_G
                    && ((iRow >= firstRowTablet_G && iRow <= lastRowTablet_G)
                    || ((iRow >= firstRowTablet_G2 && iRow <= lastRowTablet_G2))
                    || ((iRow >= firstRowTablet_G3 && iRow <= lastRowTablet_G3))
                    || ((iRow >= firstRowTablet_G4 && iRow <= lastRowTablet_G4)))
                    )
                {
                    // The text read here is the combo caption, not the code. The caption is the
                    // key of dicDMThueDB.
                    string keystring_G = sViewTK.Cells[(int)iRow - 1, idxCol_G].Text;
                    if (HTKKFormater.isNullString(keystring_G))
                    {
                        sViewTK.Cells[(int)iRow - 1, idxCol_F].ResetValue();
                        sViewTK.Cells[(int)iRow - 1, idxCol_P].ResetValue();
                        // With no item picked, P is emptied and locked so no value can be entered
                        // for a blank row.
                        sViewTK.Cells[(int)iRow - 1, idxCol_P].Locked = true;

                        if (iRow >= firstRowTablet_G && iRow <= lastRowTablet_G)
                            sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = 0;
                    }
                    else
                    {
                        string[] TieuMuc_G;
                        // The combo text in G is the key. It throws KeyNotFoundException if the
                        // text is not a caption loaded by GetDMThueTieuThuDB, and the catch
                        // rethrows it.
                        TieuMuc_G = dicDMThueDB[keystring_G];//Tra cứu lựa chọn tiêu mục tại cột G

                        // The same caption text is written back into G before F is filled.
                        sViewTK.Cells[(int)iRow - 1, idxCol_G].Text = keystring_G;
                        // Index 1 of the catalog row is the item code and index 4 is the rate. The
                        // index 3 value goes to P.
                        sViewTK.Cells[(int)iRow - 1, idxCol_F].Text = TieuMuc_G[1];//đặt giá trị tiêu mục vào cột F                        

                        // Choosing an item unlocks P again after a previous clear locked it, and
                        // the catalog's value becomes its starting content.
                        sViewTK.Cells[(int)iRow - 1, idxCol_P].Locked = false;
                        sViewTK.Cells[(int)iRow - 1, idxCol_P].Value = TieuMuc_G[3];

                        //biểu 01/TTĐB chỉ có thuế suất trong bản kê chi tiết (bảng I)
                        if (iRow >= firstRowTablet_G && iRow <= lastRowTablet_G)
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_AD].Locked = true;
                            sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = TieuMuc_G[4];
                        }
                    }
                }
                else if (iCol - 1 == idxCol_G
                    && iRow >= firstRowTablet_G1 && iRow <= lastRowTablet_G1)
                {
                    // This is the table II path. Unlike the goods path it never touches P and does
                    // not lock AD.
                    string keystring_G = sViewTK.Cells[(int)iRow - 1, idxCol_G].Text;
                    if (HTKKFormater.isNullString(keystring_G))
                    {
                        sViewTK.Cells[(int)iRow - 1, idxCol_F].ResetValue();
                        // Clearing G in table II resets F and sets AD back to 0 in the same way as
                        // table I.
                        sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = 0;
                    }
                    else
                    {
                        // This uses the services catalog filled by GetDichVuThueTieuThuDB. It
                        // throws the same way if G is not one of its captions.
                        string[] TieuMuc_G = dicDichVuThueDB[keystring_G];//Tra cứu lựa chọn tiêu mục tại cột G
                        sViewTK.Cells[(int)iRow - 1, idxCol_F].Value = TieuMuc_G[1];//đặt giá trị tiêu mục vào cột F

                        // The services rate at index 4 is written without locking AD. A catalog
                        // entry with fewer than five fields throws here, and the catch logs it and
                        // rethrows.
                        sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = TieuMuc_G[4];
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
        /// Handles an edit on the appendix sheet. Only the column of the edit is tested, so an edit
        /// of K on any row drops that row's formula.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Sheet 1 and SheetInfos[1] are taken as the appendix. When either is absent, the
                // lookups below throw into the catch.
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];

                HTKKCMCTableInfo tblDefinition_I = sInfoPL1.Tables.Find(table => table.TableName == "01_1_TTDB_I");

                int firstRowTablet_I = tblDefinition_I.Location.DataLocationTemplateRowStart;
                int lastRowTablet_I = firstRowTablet_I + tblDefinition_I.RowsValues.Count - 1;

                if (iCol - 1 == idxCol_K_PL1)
                {
                    // When the user types into K, its H - J formula is dropped so the typed value
                    // is kept. CellChange_1 puts the formula back after the next
                    // edit of H or J.
                    sViewPL1.Cells[(int)iRow - 1, idxCol_K_PL1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // An edit made while sheet 1 is active falls through without any work here.
                // CellChange_1 deals with that sheet.
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                if(activeSheetIndex == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                    HTKKCMCTableInfo tblDefinition_G = sInfoTK.Tables.Find(table => table.TableName == nameTable_01_TTDB_I);
                    HTKKCMCTableInfo tblDefinition_G1 = sInfoTK.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);
                    int firstRowTablet_G = tblDefinition_G.Location.DataLocationTemplateRowStart;
                    int lastRowTablet_G = firstRowTablet_G + tblDefinition_G.RowsValues.Count - 1;
                    int firstRowTablet_G1 = tblDefinition_G1.Location.DataLocationTemplateRowStart;
                    int lastRowTablet_G1 = firstRowTablet_G1 + tblDefinition_G1.RowsValues.Count - 1;
                    // Convert.ToBoolean returns false for a null cell value, so an untouched
                    // checkbox counts as off.
                    bool isCheckN34 = Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                    // When the N34 flag is off, an edit to V, AA or AG rebuilds AN. When it is on,
                    // V and AA stay locked at their defaults, and only an AG edit rebuilds AN.
                    if (isCheckN34 == false)
                    {
                        // Each branch starts from a fresh copy of the format, so a literal
                        // inserted for one edit never leaks into the template field.
                        string formula_CT9 = formatFormulaCt9;
                        if (iCol == idxCol_V + 1 && ((iRow >= firstRowTablet_G && iRow <= lastRowTablet_G) || (iRow >= firstRowTablet_G1 && iRow <= lastRowTablet_G1)))
                        {
                            // This is the taxable price backed out of the sale price V at rate AD.
                            // For example, V = 1,100,000 at AD = 10 gives AA = 1,100,000 / 1.1 =
                            // 1,000,000.
                            sViewTK.Cells[(int)iRow - 1, idxCol_AA].Formula = string.Format(formatFormulaCt6, iRow);

                            // AA now holds the formula result, so its displayed text is read back
                            // and turned into an invariant literal: "." thousands separators are
                            // dropped and "," becomes the decimal point. For example "1.234.567,5"
                            // becomes "1234567.5". The literal then replaces AA{0} in the tax
                            // formula.
                            string ct6 = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            // Only the AA{0} placeholder is replaced here. The AD{0} and AG{0}
                            // placeholders stay for string.Format to fill with the row, so AN
                            // depends on the live AD and AG cells but on a fixed AA value.
                            formula_CT9 = formula_CT9.Replace("AA{0}", ct6);
                            // AN = ROUND(AA * AD / 100, 0) - AG. With AA = 1,000,000, AD = 10 and
                            // AG = 20,000, this gives 100,000 - 20,000 = 80,000.
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(formula_CT9, iRow);
                        }
                        else if (iCol == idxCol_AA + 1
                            && ((iRow >= firstRowTablet_G && iRow <= lastRowTablet_G) || (iRow >= firstRowTablet_G1 && iRow <= lastRowTablet_G1))
                            )
                        {
                            // A hand edit of AA drops its derived formula, so the typed value
                            // stays and is not overwritten by V/(1+AD/100).
                            sViewTK.Cells[(int)iRow - 1, idxCol_AA].ResetFormula();
                            // The AA text read here is whatever the cell shows after its formula
                            // is dropped. It is turned into a literal in the same way as in the V
                            // branch.
                            string ct6 = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            formula_CT9 = formula_CT9.Replace("AA{0}", ct6);
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(formula_CT9, iRow);
                        }
                        else if (iCol == idxCol_AG + 1
                            && ((iRow >= firstRowTablet_G && iRow <= lastRowTablet_G) || (iRow >= firstRowTablet_G1 && iRow <= lastRowTablet_G1)))
                        {
                            // An AG edit leaves AA as it is and only re-inlines its current
                            // displayed value, so AN picks up the new AG at once.
                            string ct6 = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            formula_CT9 = formula_CT9.Replace("AA{0}", ct6);
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(formula_CT9, iRow);
                        }
                    }
                    else
                    {
                        // With N34 on, V and AA are locked by ClearAndLockCellTK, so only AG can
                        // change and only that edit rebuilds AN from the AA value shown.
                        if (iCol == idxCol_AG + 1
                            && ((iRow >= firstRowTablet_G && iRow <= lastRowTablet_G) || (iRow >= firstRowTablet_G1 && iRow <= lastRowTablet_G1)))
                        {
                            string formula_CT9 = formatFormulaCt9;
                            string ct6 = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            formula_CT9 = formula_CT9.Replace("AA{0}", ct6);

                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(formula_CT9, iRow);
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
        /// Runs after a change on the appendix sheet and puts back the K formula that
        /// CellEditchange_1 removes. For example, changing H on row 12 writes H12-J12 into K12, so
        /// a hand-typed K lasts only until H or J is next edited.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];

                HTKKCMCTableInfo tblDefinition_I = sInfoPL1.Tables.Find(table => table.TableName == "01_1_TTDB_I");

                // The first row is worked out but is not part of the condition below. Only the
                // last row bounds which rows get the formula.
                int firstRowTablet_I = tblDefinition_I.Location.DataLocationTemplateRowStart;
                int lastRowTablet_I = firstRowTablet_I + tblDefinition_I.RowsValues.Count - 1;

                // This only restores K = H - J when H or J changes. No lower bound is checked, so
                // rows above the table that are edited in H or J also get the formula.
                if ((iCol - 1 == idxCol_H_PL1 || iCol - 1 == idxCol_J_PL1) && iRow <= lastRowTablet_I)
                    sViewPL1.Cells[(int)iRow - 1, idxCol_K_PL1].Formula = string.Format(fmlCt10_PL1, iRow.ToString());
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // The active indexes are 0-based and are compared with CellId_N34 directly, which
                // matches the way the id is used as a cell index elsewhere.
                int iColTK = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRowTK = winFpSpread.ActiveSheet.ActiveRowIndex;
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                // This only reacts when the active cell is the N34 checkbox on the return sheet.
                // CellId_N34 holds the column at [0] and the row at [1].
                if (activeSheetIndex == 0 && iRowTK == CellId_N34[1] && iColTK == CellId_N34[0])
                {
                    // The value is read after the click, so true means the box has just been
                    // checked.
                    bool isCheckN34 = Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                    if (isCheckN34 == true)
                    {
                        // Turning N34 on wipes data, so the user must confirm first. Declining
                        // unchecks the box again so the flag and the cells stay consistent.
                        frmMessage msg = new frmMessage("0394", "5", "1", "Thông báo");
                        // ShowDialog blocks until the user answers, and msg.Yes then tells whether
                        // the change was confirmed.
                        msg.ShowDialog();

                        if (msg.Yes == true)
                        {
                            ClearAndLockCellTK(sViewTK, sInfoTK, false, isCheckN34);
                            // When the return has no appendix sheet info, only the return sheet is
                            // reset.
                            if (ToKhaiInfo.SheetInfos[1] != null)
                            {
                                SheetView sViewPL1 = winFpSpread.Sheets[1];

                                // Every numeric cell in each appendix table is set back to its
                                // default or to "0", not only the table checked by Validate_1.
                                ClearCellNumberPL1(sViewPL1, ToKhaiInfo.SheetInfos[1]);
                            }

                        }
                        else
                        {
                            sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value = false;
                        }
                    }
                    else
                    {
                        // With N34 off, the same columns are only unlocked. The values are kept.
                        ClearAndLockCellTK(sViewTK, sInfoTK, false, isCheckN34);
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
        /// Applies the warning levels supplied per sheet index to the tab colours, and then runs
        /// both validators. Validate_0 and Validate_1 set tabs 0 and 1 outright, so for those two
        /// tabs the supplied level is replaced and only other tabs keep it.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool dataIsValid = true;
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int sheetIndex = item.Key;
                    int warning = item.Value;
                    // The levels are 2 = error (pink), 1 = warning (yellow) and anything else =
                    // clear (white). Yellow is only applied to a tab that is still white, so an
                    // existing pink is never downgraded here.
                    if (warning == 2)
                    {
                        if (winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                            winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    }
                    else if (warning == 1)
                    {
                        //Tab đang là mặc định
                        if (winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                            winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    }//Hủy cảnh báo
                    else
                    {
                        // Any level other than 1 or 2, including 0, resets the tab to white.
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                    }
                }
                //kt
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                //PL1
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);


                // The return is invalid only when tab 0 or tab 1 ends up pink. A yellow warning
                // still counts as valid.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    dataIsValid = false;
                // An exception raised inside either validator reaches the catch below and is
                // rethrown, and no result is returned.
                return dataIsValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
           , HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                int warning = 0;
                bool isError_H_max = false;

                // Each message text is read from a fixed cell on the sheet through GetMessage, so
                // the wording lives in the sheet template.
                string msg_VLDG = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_16"));
                string msg_AAKhongHopLe = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_17"));
                string msg_AAMax = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_18"));
                string msg_du_lieu_khong_hop_le = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_20"));
                bool isCheckN34 = Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                for (int index = 0; index < sInfoTK.Tables.Count; index++)
                {
                    #region Bang I và II
                    if (sInfoTK.Tables[index].TableName != nameTable_01_TTDB_I && sInfoTK.Tables[index].TableName != nameTable_01_TTDB_II)
                        continue;
                    HTKKCMCTableInfo tbl = sInfoTK.Tables[index];
                    // This row index is 0-based, unlike the 1-based start row used by the edit
                    // handlers.
                    int firstRow = tbl.Location.DataLocationTemplateRowStart - 1;
                    // rowValues follows the template column order, and only the slots needed for
                    // HaveToValidateRow and the checks are filled. The slots left out stay null.
                    string[] rowValues = new string[tbl.RowsInfo.Cells.Count];
                    for (int jRow = 0; jRow < tbl.RowsValues.Count; jRow++)
                    {
                        // This is reset per row. When AA is already flagged as 0, it stops the
                        // later AA < V check from clearing or replacing that message.
                        isError_H_max = false;
                        //set giá trị cho check null
                        rowValues[3] = ConvertHelpers.ConvertToString(sViewTK.Cells[firstRow + jRow, idxCol_G].Value);
                        rowValues[5] = ConvertHelpers.ConvertToString(sViewTK.Cells[firstRow + jRow, idxCol_P].Value);
                        rowValues[8] = ConvertHelpers.ConvertToString(sViewTK.Cells[firstRow + jRow, idxCol_S].Value);
                        rowValues[9] = ConvertHelpers.ConvertToString(sViewTK.Cells[firstRow + jRow, idxCol_V].Value);
                        rowValues[10] = ConvertHelpers.ConvertToString(sViewTK.Cells[firstRow + jRow, idxCol_AA].Value);
                        rowValues[11] = ConvertHelpers.ConvertToString(sViewTK.Cells[firstRow + jRow, idxCol_AD].Value);
                        rowValues[12] = ConvertHelpers.ConvertToString(sViewTK.Cells[firstRow + jRow, idxCol_AG].Value);
                        rowValues[14] = ConvertHelpers.ConvertToString(sViewTK.Cells[firstRow + jRow, idxCol_AN].Value);
                        // HaveToValidateRow decides from the row template and these slots whether
                        // the row is checked. When it is not, earlier marks on V, AA and AG are
                        // cleared so a row that has been emptied shows no stale error.
                        bool isValidateRow = GeneralFunctions.HaveToValidateRow(tbl.RowsInfo, rowValues);
                        if (!isValidateRow)
                        {
                            //không validate

                            HTKKFile.RemoveValidate(sViewTK, firstRow + jRow, idxCol_V, false);
                            HTKKFile.RemoveValidate(sViewTK, firstRow + jRow, idxCol_AA, false);
                            HTKKFile.RemoveValidate(sViewTK, firstRow + jRow, idxCol_AG, false);
                            continue;
                        }
                        else
                        {
                            //Cột V    <> 0
                            if (isCheckN34 == false)
                            {
                                // The V check compares strings. V counts as unfilled only when its
                                // text equals the template default exactly, for example "0"
                                // against a default of "0".
                                if (!string.IsNullOrEmpty(rowValues[3])
                                    && rowValues[9] == tbl.RowsInfo.Cells[9].DefaultValue)//(idxCol_V)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, firstRow + jRow, idxCol_V, msg_VLDG, 0);
                                    warning = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sViewTK, firstRow + jRow, idxCol_V, false);
                                //Cột AA = 0
                                if (!string.IsNullOrEmpty(rowValues[3]) && rowValues[10] == "0")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, firstRow + jRow, idxCol_AA, msg_AAKhongHopLe, 0);
                                    warning = 2;
                                    isError_H_max = true;
                                }
                                else
                                    HTKKFile.RemoveValidate(sViewTK, firstRow + jRow, idxCol_AA, false);
                            }
                            else
                            {
                                // When N34 is on, V and AA are locked at their defaults and are
                                // not checked, so any earlier marks on them are removed.
                                HTKKFile.RemoveValidate(sViewTK, firstRow + jRow, idxCol_V, false);
                                HTKKFile.RemoveValidate(sViewTK, firstRow + jRow, idxCol_AA, false);
                            }


                            //cột AG, thuế giá trị gia tăng không được âm
                            double ag = Convert.ToDouble(rowValues[14]);
                            if (ag < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, firstRow + jRow, idxCol_AG, msg_du_lieu_khong_hop_le, 0);
                                warning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sViewTK, firstRow + jRow, idxCol_AG, false);

                            // For example, V = 1,100,000 with AA = 1,000,000 passes, while AA
                            // equal to V is marked. An empty G row skips this check, and so does
                            // an N34-on row or an AA already marked as 0.
                            double ctV = Convert.ToDouble(rowValues[9]);
                            double ctAA = Convert.ToDouble(rowValues[10]);
                            //cột AA   <  V
                            if (!string.IsNullOrEmpty(rowValues[3]) && ctAA >= ctV && isCheckN34 == false && !isError_H_max)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, firstRow + jRow, idxCol_AA, msg_AAMax, 0);
                                warning = 2;
                            }
                            else if(!isError_H_max)
                                HTKKFile.RemoveValidate(sViewTK, firstRow + jRow, idxCol_AA, false);
                        }
                    }
                    #endregion
                }

                // warning only ever takes the values 0 or 2 in this method, so the tab ends up
                // pink or white.
                if (warning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;

            }

            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the appendix table row by row, then checks the appendix totals against each other
        /// and against the return's deduction total, and sets tab 1 from the outcome. Sheet 0 is
        /// read only for that return total.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int warning = 0;
                SheetView sViewTk = winFpSpread.Sheets[0];
                SheetView sViewPL1 = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo sInfoTk = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];

                // These two messages are fetched by code. The others come from cells on the
                // appendix sheet.
                string msgKhongHopLe = HTKKFile.GetMessage("0071");
                string msgLonHonNgayHienTai = HTKKFile.GetMessage("0112");
                string msg_VLDG = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_21"));
                string msg_CT10khongdungctdinh = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_24"));
                string msg_CT10lonhontongct7 = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_25"));
                string msg_tongQuaKhongKhop = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_26"));
                HTKKCMCTableInfo tblDefinition_I = null;
                // Without appendix sheet info the row checks are skipped. Each total then counts
                // as 0 and the total check is skipped too, so tab 1 ends white.
                if (sInfoPL1 != null)
                    tblDefinition_I = sInfoPL1.Tables.Find(table => table.TableName == "01_1_TTDB_I");

                
                #region kiểm tra Biểu 01-1/TTĐB
                if (tblDefinition_I != null)
                {
                    int firstRow = tblDefinition_I.Location.DataLocationTemplateRowStart - 1;
                    // Slots 1 to 9 line up with columns C to K. Slot 7 (column I) is never read.
                    string[] rowValues = new string[tblDefinition_I.RowsInfo.Cells.Count];
                    for (int jRow = 0; jRow < tblDefinition_I.RowsValues.Count; jRow++)
                    {
                        // Columns C to F are read as displayed text and the numeric columns G to K
                        // through their values.
                        rowValues[1] = sViewPL1.Cells[firstRow + jRow, idxCol_C_PL1].Text;
                        rowValues[2] = sViewPL1.Cells[firstRow + jRow, idxCol_D_PL1].Text;
                        rowValues[3] = sViewPL1.Cells[firstRow + jRow, idxCol_E_PL1].Text;
                        rowValues[4] = sViewPL1.Cells[firstRow + jRow, idxCol_F_PL1].Text;
                        rowValues[5] = ConvertHelpers.ConvertToString(sViewPL1.Cells[firstRow + jRow, idxCol_G_PL1].Value);
                        rowValues[6] = ConvertHelpers.ConvertToString(sViewPL1.Cells[firstRow + jRow, idxCol_H_PL1].Value);
                        rowValues[8] = ConvertHelpers.ConvertToString(sViewPL1.Cells[firstRow + jRow, idxCol_J_PL1].Value);
                        rowValues[9] = ConvertHelpers.ConvertToString(sViewPL1.Cells[firstRow + jRow, idxCol_K_PL1].Value);

                        bool isValidateRow = GeneralFunctions.HaveToValidateRow(tblDefinition_I.RowsInfo, rowValues);
                        if (!isValidateRow)
                        {
                            // A row that is not validated has the marks on E to H removed.
                            HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_E_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_F_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_G_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_H_PL1, false);
                            continue;
                        }
                        else
                        {
                            // All zeros, commas and dots are stripped from the filled columns. If
                            // nothing is left, the row counts as empty: for example "0", "0,00"
                            // and "" all vanish. Such a row is skipped and the later rows of the
                            // table are still checked.
                            if (rowValues[1].Replace(",", "").Replace(".", "").Replace("0", "") + rowValues[2].Replace(",", "").Replace(".", "").Replace("0", "")
                                + rowValues[3].Replace(",", "").Replace(".", "").Replace("0", "") + rowValues[4].Replace(",", "").Replace(".", "").Replace("0", "")
                                + rowValues[5].Replace(",", "").Replace(".", "").Replace("0", "") + rowValues[6].Replace(",", "").Replace(".", "").Replace("0", "")
                                + rowValues[8].Replace(",", "").Replace(".", "").Replace("0", "") + rowValues[9].Replace(",", "").Replace(".", "").Replace("0", "") == "")
                            {
                                // An all-zero row has its marks cleared on columns C to H.
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_C_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_D_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_E_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_F_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_G_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_H_PL1, false);
                                continue;
                             }
                            //không được để trống
                            if (HTKKFormater.isNullString(rowValues[1]))
                            {
                                // C and D count as empty through isNullString, while E and F use
                                // string.IsNullOrEmpty.
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, firstRow + jRow, idxCol_C_PL1, msg_VLDG, 0);
                                warning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_C_PL1, false);
                            //không được để trống
                            if (HTKKFormater.isNullString(rowValues[2]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, firstRow + jRow, idxCol_D_PL1, msg_VLDG, 0);
                                warning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_D_PL1, false);
                            //kiểm tra định dạng ngày
                            //không được để trống
                            if (!string.IsNullOrEmpty(rowValues[3]))
                            {
                                DateTime TestDate;
                                // The invoice date must be exactly dd/MM/yyyy. For example,
                                // "5/3/2014" fails, while "05/03/2014" passes.
                                if (DateTime.TryParseExact(rowValues[3], "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out TestDate))
                                {
                                    // Both dates are turned into a month count (year * 12 +
                                    // month), so only the month and year are compared. For
                                    // example, 2014/03 gives 24171, and any invoice dated in April
                                    // 2014 or later is flagged.
                                    int monthKt = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) * 12 + ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                                    int monthnow = TestDate.Year * 12 + TestDate.Month;
                                    if (monthnow > monthKt)
                                    {
                                        //lớn hơn ngày tháng năm của kỳ kê khai
                                        HTKKFile.SetNodeBackGroundPink(sViewPL1, firstRow + jRow, idxCol_E_PL1, msgLonHonNgayHienTai, 0);
                                        warning = 2;
                                    }
                                    else
                                        HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_E_PL1, false);
                                }
                                else
                                {
                                    //ngày xuất hóa đơn chưa đúng định dạng
                                    HTKKFile.SetNodeBackGroundPink(sViewPL1, firstRow + jRow, idxCol_E_PL1, msgKhongHopLe, 0);
                                    warning = 2;
                                }
                            }
                            else
                            {
                                // An empty date is marked with the same message as the other
                                // missing fields.
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, firstRow + jRow, idxCol_E_PL1, msg_VLDG, 0);
                                warning = 2;
                            }
                            //không được để trống
                            if (string.IsNullOrEmpty(rowValues[4]))
                            {
                                // F is only checked for being empty. Unlike G and H, a zero in F
                                // is accepted.
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, firstRow + jRow, idxCol_F_PL1, msg_VLDG, 0);
                                warning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_F_PL1, false);
                            //không được để trống hoặc bằng 0
                            if (string.IsNullOrEmpty(rowValues[5]) || Convert.ToDouble(rowValues[5]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, firstRow + jRow, idxCol_G_PL1, msg_VLDG, 0);
                                warning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_G_PL1, false);
                            //không được để trống hoặc bằng 0
                            if (string.IsNullOrEmpty(rowValues[6]) || Convert.ToDouble(rowValues[6]) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, firstRow + jRow, idxCol_H_PL1, msg_VLDG, 0);
                                warning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sViewPL1, firstRow + jRow, idxCol_H_PL1, false);

                        }
                    }
                }
                #endregion Biểu 01-1/TTĐB
                // The totals are found by their XML path among the static cells. Each one is null
                // when its path is absent or the sheet info is missing.
                HTKKCMCCellInfo fieldDBKCT10 = sInfoPL1 != null ? sInfoPL1.StaticCells.Find(cell => cell.Path == "Pluc_01_1_TTDB/TTinThueNLMVao/tong_ct10") : null;
                HTKKCMCCellInfo fieldDBKCT7 = sInfoPL1 != null ? sInfoPL1.StaticCells.Find(cell => cell.Path == "Pluc_01_1_TTDB/TTinThueNLDuocKTru/tong_ct7") : null;
                HTKKCMCCellInfo fieldCT16 = sInfoTk != null ? sInfoTk.StaticCells.Find(cell => cell.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietThueTTDB/tongThueKTru") : null;

                // A total cell that is missing counts as 0 in the comparisons below.
                double gtriCTieu_DBK_CT10 = fieldDBKCT10 != null ? Convert.ToDouble(sViewPL1.Cells[fieldDBKCT10.CellTemplate.RowIndex - 1, fieldDBKCT10.CellTemplate.ColIndex - 1].Value) : 0;
                double gtriCTieu_DBK_CT7 = fieldDBKCT7 != null ? Convert.ToDouble(sViewPL1.Cells[fieldDBKCT7.CellTemplate.RowIndex - 1, fieldDBKCT7.CellTemplate.ColIndex - 1].Value) : 0;
                
                
                // CellTemplate indexes are 1-based, so both are reduced by 1 before the cell is
                // read.
                double gtriCTieu_KetCau_CT16 = fieldCT16 != null ? Convert.ToDouble(sViewTk.Cells[fieldCT16.CellTemplate.RowIndex - 1, fieldCT16.CellTemplate.ColIndex - 1].Value) : 0;
                // The appendix total CT7 must not exceed its total CT10, and it must equal the
                // deduction total on the return. The first rule to fail decides the message shown
                // on the CT7 cell.
                if (fieldDBKCT7 != null)
                {
                    //Kiem tra CT7 <= CT10
                    if (gtriCTieu_DBK_CT7 > gtriCTieu_DBK_CT10)
                    {
                        // For example, CT7 = 500 with CT10 = 400 is marked here, and the
                        // comparison with the return total is then skipped.
                        HTKKFile.SetNodeBackGroundPink(sViewPL1, fieldDBKCT7.CellTemplate.RowIndex - 1, fieldDBKCT7.CellTemplate.ColIndex - 1, msg_CT10khongdungctdinh, 0);
                        warning = 2;
                    }
                    else if (gtriCTieu_KetCau_CT16 != gtriCTieu_DBK_CT7)
                    {
                        // This branch is reached only when CT7 is within CT10 but differs from the
                        // return's deduction total. For example, 400 against 350 is marked.
                        HTKKFile.SetNodeBackGroundPink(sViewPL1, fieldDBKCT7.CellTemplate.RowIndex - 1, fieldDBKCT7.CellTemplate.ColIndex - 1, msg_CT10lonhontongct7, 0);
                        warning = 2;
                    }
                    else
                        HTKKFile.RemoveValidateBackGround(sViewPL1, fieldDBKCT7.CellTemplate.RowIndex - 1, fieldDBKCT7.CellTemplate.ColIndex - 1);
                }

                // warning is only ever set to 2 here, so tab 1 ends pink or white.
                if (warning == 2)
                    sViewPL1.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (warning == 1)
                    sViewPL1.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sViewPL1.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Xóa, khóa cột S, V, AA, AD
        /// </summary>
        private void ClearAndLockCellTK(SheetView sViewTK, HTKKCMCSheetInfo sInfoTK, bool isBindData, bool isCheckN34)
        {
            try
            {
                //[9]V,[10]AA,[11]AD
                List<int> cellIndex = new List<int>() { idxCol_S, idxCol_V, idxCol_AA, idxCol_AD };
              
                HTKKCMCTableInfo tblDefinition_G = sInfoTK.Tables.Find(table => table.TableName == "01_TTDB_I");
                // Unlike the edit handlers, this start row is 0-based and is used directly as a
                // Cells row.
                int firstRowTablet_G = tblDefinition_G.Location.DataLocationTemplateRowStart - 1;
                for (int index = 0; index < tblDefinition_G.RowsValues.Count; index++)
                {
                    for (int jCol = 0; jCol < tblDefinition_G.RowsInfo.Cells.Count; jCol++)
                    {
                        HTKKCMCTableCellInfo cell = tblDefinition_G.RowsInfo.Cells[jCol];
                        // Template columns are 1-based and sheet columns are 0-based, hence the -
                        // 1.
                        if (cellIndex.Contains(cell.CellTemplate.ColIndex - 1))
                        {
                            // Values are reset only on a user toggle to N34 on. On bind, only the
                            // lock state is copied from the flag, so loaded data is kept.
                            if (!isBindData && isCheckN34)
                            {
                                SetDefaultValueToTableCell(sViewTK, cell, firstRowTablet_G + index);
                            }
                            // With N34 on these columns become read-only, and with it off they
                            // become editable.
                            sViewTK.Cells[firstRowTablet_G + index, cell.CellTemplate.ColIndex - 1].Locked = isCheckN34;
                        }
                    }
                }



                // Table II goes through the same column filter, reset rule and lock rule as table
                // I.
                HTKKCMCTableInfo tblDefinition_G1 = sInfoTK.Tables.Find(table => table.TableName == "01_TTDB_II");
                int firstRowTablet_G1 = tblDefinition_G1.Location.DataLocationTemplateRowStart - 1;

                for (int index = 0; index < tblDefinition_G1.RowsValues.Count; index++)
                {
                    for (int jCol = 0; jCol < tblDefinition_G1.RowsInfo.Cells.Count; jCol++)
                    {
                        HTKKCMCTableCellInfo cell = tblDefinition_G1.RowsInfo.Cells[jCol];
                        if (cellIndex.Contains(cell.CellTemplate.ColIndex - 1))
                        {
                            if (!isBindData && isCheckN34)
                            {
                                SetDefaultValueToTableCell(sViewTK, cell, firstRowTablet_G1 + index);
                            }
                            sViewTK.Cells[firstRowTablet_G1 + index, cell.CellTemplate.ColIndex - 1].Locked = isCheckN34;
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
        /// Resets the numeric cells of every row in every appendix table to their default value, or
        /// to "0" when there is none. Text cells are left alone, and lock states do not change.
        /// </summary>
        private void ClearCellNumberPL1(SheetView sViewPL1, HTKKCMCSheetInfo sInfoPL1)
        {
            try
            {
                for (int i = 0; i < sInfoPL1.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tblDefinition = sInfoPL1.Tables[i];
                    int firstRow = tblDefinition.Location.DataLocationTemplateRowStart - 1;
                    // A table without rows is skipped, and its start row is not used.
                    if (tblDefinition.RowsValues.Count > 0)
                    {
                        for (int index = 0; index < tblDefinition.RowsValues.Count; index++)
                        {
                            for (int jCol = 0; jCol < tblDefinition.RowsInfo.Cells.Count; jCol++)
                            {
                                HTKKCMCTableCellInfo cell = tblDefinition.RowsInfo.Cells[jCol];
                                // The cell type is read for each cell, though only type "0" cells
                                // use it. When such a cell has no type, ToString on null throws
                                // into the catch.
                                ICellType cellType = sViewPL1.Cells[firstRow + index, cell.CellTemplate.ColIndex - 1].CellType;

                                // Controltype "16" marks a numeric cell stored as text. Type "0"
                                // cells are reset only when their editor is a NumberCellType.
                                // Other cells keep their contents.
                                if (cell.Controltype == "16" || (cell.Controltype == "0" && cellType.ToString() == "NumberCellType"))
                                {
                                    // The reset writes Value as a string, so "0" is stored as text
                                    // and not as a number.
                                    string str = cell.DefaultValue != null ? cell.DefaultValue : "0";
                                    sViewPL1.Cells[firstRow + index, cell.CellTemplate.ColIndex - 1].Value = str;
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
        /// Picks a reset value for one cell in this order: the template default, then "0" or "" by
        /// Controltype, then "0" or "" by the cell's runtime type. It writes the value as Text and
        /// locks the cell.
        /// </summary>
        private void SetDefaultValueToTableCell(SheetView sView, HTKKCMCTableCellInfo cellInfo, int idxRow)
        {
            try
            {
                string result = "";
                if (cellInfo.DefaultValue != null)
                {
                    result = cellInfo.DefaultValue;
                }
                else
                {
                    if (cellInfo.Controltype != null)
                    {
                        // A cell with no default value gets "0" when it is numeric and an empty
                        // string otherwise.
                        if (cellInfo.Controltype == "16")//String là NumberCellType
                            result = "0";
                        else
                            result = "";
                    }
                    else
                    {
                        ICellType cellType = sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].CellType;

                        // A cell with no Controltype and no cell type keeps the empty string
                        // result.
                        if (cellType != null)
                        {
                            if (cellType.ToString() == "NumberCellType")
                                result = "0";
                            else
                                result = "";
                        }
                    }
                }
                sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].Text = result;
                // The reset cell is always left locked, whatever its state was before.
                sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Applies the same default rules as SetDefaultValueToTableCell to every cell of a row, but
        /// leaves lock states as they are.
        /// </summary>
        private void SetDefaultValueToRow(SheetView sViewPL1, HTKKCMCRowInfo rowInfo, int idxRow)
        {
            try
            {
                foreach (HTKKCMCTableCellInfo cell in rowInfo.Cells)
                {
                    string result = "";
                    // Template columns are 1-based, so 1 is taken off to get the sheet column.
                    int colIdx = cell.CellTemplate.ColIndex - 1;
                    if (cell.DefaultValue != null)
                        result = cell.DefaultValue;
                    else
                    {
                        if (cell.Controltype != null)
                        {
                            if (cell.Controltype == "16")//String là NumberCellType
                                result = "0";
                            else
                                result = "";
                        }
                        else
                        {
                            ICellType cellType = sViewPL1.Cells[idxRow, colIdx].CellType;
                            // This throws when the cell has no cell type.
                            // SetDefaultValueToTableCell guards against that case.
                            if (cellType.ToString() == "NumberCellType")
                                result = "0";
                            else
                                result = "";
                        }
                    }
                    sViewPL1.Cells[idxRow, colIdx].Text = result;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Lây dữ liệu
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string path = pathFile;

                // The catalog is parsed once per instance. Later calls return the cached caption
                // map and ignore pathFile. A missing file returns null and leaves the cache empty.
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                Dictionary<string, string[]> values = new Dictionary<string, string[]>();
                Dictionary<string, string> captions = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                // With no resolver, references to outside resources in the file are not fetched
                // during Load.
                doc.XmlResolver = null;
                if (!File.Exists(path))
                    return null;
                doc.Load(path);
                // GetElementsByTagName finds Cell elements at any depth, in document order. A Cell
                // without a Value attribute throws, and the method returns null.
                XmlNodeList itemList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode item in itemList)
                {
                    string text = item.Attributes["Value"].Value;
                    string[] arrayValue = Regex.Split(text, "###");
                    // Entries are split on "###". Goods entries are those whose code at [1] starts
                    // with "1" and whose last field is "1". The [4] access assumes at least five
                    // fields, and a shorter entry lands in the catch, which returns null.
                    if (arrayValue.Length > 2)
                        if (arrayValue[1].StartsWith("1") && arrayValue[arrayValue.Length - 1] == "1")
                        {
                            // When codes or captions repeat, the first entry wins. A second entry
                            // with the same code keeps the first caption, and one with the same
                            // caption keeps the first array.
                            string key = arrayValue[1];
                            string caption = arrayValue[2].Trim();
                            string suat = arrayValue[4].Trim();
                            if (!string.IsNullOrEmpty(suat))
                            {
                                // The rate is appended to the caption, so the same code at another
                                // rate gives a distinct caption and so a distinct lookup key.
                                caption = caption + " (" + suat + " %)";
                            }
                            //key la mã tiểu mục
                            if (!captions.ContainsKey(key))
                                captions.Add(key, caption);
                            //caption la caption
                            if (!values.ContainsKey(caption))
                                values.Add(caption, arrayValue);
                        }
                }
                // The caches are replaced only after a full pass. When no entry matches, the
                // caption map stays empty, so the next call parses the file again.
                dicDMThueDB = values;
                dicDMThueDBTmp = captions;
                return captions;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the services catalog in the same way and with the same caching. Entries are taken
        /// when the code at [1] starts with "2". There is no last-field filter and no rate suffix,
        /// so captions are the trimmed names.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDB(string pathFile)
        {
            try
            {
                string path = pathFile;

                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;

                Dictionary<string, string[]> values = new Dictionary<string, string[]>();
                Dictionary<string, string> captions = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (!File.Exists(path))
                    return null;
                doc.Load(path);
                XmlNodeList itemList = doc.GetElementsByTagName("Cell");
                foreach (XmlNode item in itemList)
                {
                    string text = item.Attributes["Value"].Value;
                    // Splitting on "###" with Regex.Split keeps empty fields. For example,
                    // "a######b" gives three parts with an empty middle one.
                    string[] arrayValue = Regex.Split(text, "###");
                    if (arrayValue.Length > 2)
                        if (arrayValue[1].StartsWith("2"))
                        {
                            string key = arrayValue[1];
                            string caption = arrayValue[2].Trim();

                            //key la mã tiểu mục
                            if (!captions.ContainsKey(key))
                                captions.Add(key, caption);
                            //caption la caption
                            if (!values.ContainsKey(caption))
                                values.Add(caption, arrayValue);
                        }
                }
                dicDichVuThueDB = values;
                dicDichVuThueDBTmp = captions;
                return captions;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads unit names from the Item elements of the file. Unlike the catalog loaders it does
        /// not check File.Exists, so a missing file throws in Load, and the catch returns null.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                // Units are keyed "1", "2", … in document order. After the first successful load,
                // pathFile is ignored.
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string> values = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList itemList = doc.GetElementsByTagName("Item");
                int idx = 0;
                foreach (XmlNode item in itemList)
                {
                    // An Item without a value attribute throws, and nothing is cached, so the next
                    // call tries again.
                    string text = item.Attributes["value"].Value;
                    idx++;
                    values.Add(idx.ToString(), text);
                }
                dicDMDonVi = values;
                return values;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Runs after an XML import. For each of the five return tables it turns the item code in F
        /// back into the combo caption in G, using the item list held by the G editor of that
        /// table's first row.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                string[] arrTable = new string[] { "01_TTDB_I", "01_TTDB_II", "01_TTDB_III_A", "01_TTDB_III_B", "01_TTDB_III_C" };
                string[] tieuMuc = null;
                string[] arrKeyString = null;
                foreach (string tableName in arrTable)
                {
                    // The same return sheet info is fetched on each pass. Only the table changes
                    // between passes.
                    HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tblDefinition_G = sInfoTK.Tables.Find(table => table.TableName == tableName);
                    int firstRowTablet_G = tblDefinition_G.Location.DataLocationTemplateRowStart;
                    int lastRowTablet_G = firstRowTablet_G + tblDefinition_G.RowsValues.Count - 1;

                    // The new instance is replaced at once by the cast below. If the editor is not
                    // a ComboBoxCellType, the cast throws, the catch ends the whole loop, and the
                    // later tables are not mapped.
                    ComboBoxCellType combo = new ComboBoxCellType();
                    // The G editor of the table's first row supplies the item list, with captions
                    // in Items and codes in ItemData at matching indexes.
                    combo = (ComboBoxCellType)sViewTK.Cells[firstRowTablet_G - 1, HTKKFile.ColumnLettersToIndex("G") - 1].Editor;

                    tieuMuc = combo.Items;
                    arrKeyString = combo.ItemData;
                    string str_OUT = string.Empty;
                    string keystring = string.Empty;
                    Dictionary<string, string> dicFind = new Dictionary<string, string>();
                    //Find keyString
                    for (int row = firstRowTablet_G; row <= lastRowTablet_G; row++)
                    {
                        // After an import only the code in F is present. It is mapped back to its
                        // caption so the G combo shows the matching entry.
                        keystring = sViewTK.Cells[row - 1, HTKKFile.ColumnLettersToIndex("F") - 1].Text;
                        ICellType cell = sViewTK.Cells[row - 1, HTKKFile.ColumnLettersToIndex("G") - 1].CellType;
                        // Only cells whose type prints as TaxComboBoxCellType are mapped, and
                        // other G cells keep their text. A G cell with no type throws on ToString.
                        if (cell.ToString() == "TaxComboBoxCellType")
                        {
                            // The code is looked up by index in ItemData, and the caption at the
                            // same index in Items is used. For example, ItemData ["A", "B"] with
                            // Items ["Alpha", "Beta"] maps F = "B" to G = "Beta". A code that is
                            // not listed leaves G unchanged.
                            List<string> lstStr = new List<string>(arrKeyString);
                            if (lstStr.Contains(keystring))
                            {
                                int indexStr = lstStr.IndexOf(keystring);
                                str_OUT = tieuMuc[indexStr];
                                //Gán value cho cột G
                                sViewTK.Cells[row - 1, HTKKFile.ColumnLettersToIndex("G") - 1].Text = str_OUT;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here, unlike in the other handlers, so a failed
                // caption mapping does not stop the import.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
