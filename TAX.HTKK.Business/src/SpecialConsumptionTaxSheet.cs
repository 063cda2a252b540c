/*
 * Runs the grid logic of a tax return on sheet 0 and two appendix sheets: binding saved data,
 * reacting to cell edits, clicks and imports, validating before export, and loading goods,
 * services and unit catalogs. The catalog loaders fill cached dictionaries that CellEditchange_0
 * reads when a name is picked in column G, so they must run before any such edit. The value of the
 * N34 cell decides, in ClearAndLockCellTK and CellChange_0, whether S, V and AA are locked and how
 * the AN formula is rebuilt. Validate_0 to Validate_2 colour their own tabs, which isValidDuLieuTK
 * reads together with levelWarning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Handles the main return sheet (index 0) and its appendices: sheet 1 holds table 01_1_TTDB_I
    /// and sheet 2 holds the revenue summary. All row and column numbers taken from template info
    /// are 1-based. Spread cells are 0-based, which is why "- 1" appears throughout.
    /// </summary>
    public class SpecialConsumptionTaxSheet
    {
        #region ThuocTinh
        //Ds Dạng danh mục Thuế TTĐB
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Caches the goods catalog as code → display text. When it is non-empty, the catalog
        /// loaders return it without reading files again.
        /// </summary>
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        //Ds Dạng danh mục dịch vụ chịu thuế TTĐB
        private Dictionary<string, string[]> dicDichVuThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Caches the services catalog as code → display text, the same way as the goods cache.
        /// </summary>
        private Dictionary<string, string> dicDichVuThueDBTmp = new Dictionary<string, string>();
        //Ds Dạng danh mục đơn vị
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();

        /// <summary>
        /// Tables.Find matches these names exactly against TableName. CellEditchange_0 resolves all
        /// five names and reads Location from each result, so every one of these tables has to
        /// exist on sheet 0 for that handler to get past its setup.
        /// </summary>
        private string nameTable_01_TTDB_I = "01_TTDB_I";
        private string nameTable_01_TTDB_II = "01_TTDB_II";
        private string nameTable_01_TTDB_III_A = "01_TTDB_III_A";
        private string nameTable_01_TTDB_III_B = "01_TTDB_III_B";
        private string nameTable_01_TTDB_III_C = "01_TTDB_III_C";
        /// <summary>
        /// Goods code whose value in column V is compared with the total on sheet 2 in
        /// Validate_2.
        /// </summary>
        private string maCaSiNo = "20200";

        //cellid
        private string cellId_TieuMuc = "L_14";
        /// <summary>
        /// ArrayCellId turns this id into a {column, row} pair. The cell it names holds the value
        /// that several handlers convert to bool, choosing between normal mode and the mode where
        /// S, V and AA are locked.
        /// </summary>
        private string cellId_N34 = "N_34";

        //công thức
        private string formatFormulaCt6 = "V{0}/(1+AD{0}/100)";
        /// <summary>
        /// The literal "AA{0}" is swapped for the current text of AA before string.Format runs. The
        /// resulting formula therefore holds a fixed number rather than a reference to AA. Example:
        /// AA = 100000, AD = 10, AG = 2000 gives ROUND(100000*0.1,0)-2000 = 8000.
        /// </summary>
        private string formatFormulaCt9 = "ROUND(AA{0}*(AD{0}/100),0)-AG{0}";
        /// <summary>
        /// Column 10 of appendix 1 is H minus J. Example: H = 50000, J = 20000 gives 30000.
        /// </summary>
        private string fmlCt10_PL1 = "H{0}-J{0}";

        /// <summary>
        /// Returned as {column, row}, both 0-based; callers index it as [1] for the row and [0] for
        /// the column.
        /// </summary>
        private int[] CellId_TieuMuc
        {
            // The getter calls ArrayCellId on every access instead of keeping the result, so each
            // use such as CellId_TieuMuc[1] parses the id again. AutoBindData_0 writes the
            // period's sub-item value into this cell before it does anything else.
            get { return GeneralFunctions.ArrayCellId(this.cellId_TieuMuc); }
        }
        /// <summary>
        /// Read as [1] for the row and [0] for the column, both 0-based. ButtonClick_0 compares the
        /// active cell against this pair to tell a click on the check cell apart from any other
        /// click.
        /// </summary>
        private int[] CellId_N34
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_N34); }
        }

        //bảng chi tiết
        private int idxCol_F
        {
            get
            {            
                // ColumnLettersToIndex is 1-based ("G" → 7), so subtracting 1 gives the spread
                // column index (6).
                return HTKKFile.ColumnLettersToIndex("F") - 1;
            }
        }
        /// <summary>
        /// Each column getter recomputes its 0-based index from the letter on every read. Handlers
        /// compare these with 1-based event columns either by adding 1 to the getter or by
        /// subtracting 1 from the event value; mixing the two forms would shift the test by one
        /// column.
        /// </summary>
        private int idxCol_G
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("G") - 1;
            }
        }
        /// <summary>
        /// P holds the unit. CellEditchange_0 unlocks it and copies the catalog unit in when a
        /// goods name is picked, and resets and locks it when the name is cleared; AutoBindData_0
        /// sets the same lock from the stored name.
        /// </summary>
        private int idxCol_P
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("P") - 1;
            }
        }
        /// <summary>
        /// S is one of the four columns ClearAndLockCellTK handles together with V, AA and AD.
        /// Validate_0 reads it into slot 8 of the row array so that HaveToValidateRow sees it.
        /// </summary>
        private int idxCol_S
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("S") - 1;
            }
        }
        /// <summary>
        /// V is the amount that formula Ct6 divides by (1 + AD/100) to give AA. Example: V = 165000
        /// and AD = 65 give AA = 165000 / 1.65 = 100000. A change in V therefore rewrites both AA
        /// and AN in CellChange_0.
        /// </summary>
        private int idxCol_V
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("V") - 1;
            }
        }
        /// <summary>
        /// AA carries either the Ct6 formula or a value typed by the user. CellChange_0 reads its
        /// displayed text and writes that number into the AN formula, so AN depends on AA's value
        /// at the moment of the change.
        /// </summary>
        private int idxCol_AA
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AA") - 1;
            }
        }
        private int idxCol_AD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AD") - 1;
            }
        }
        /// <summary>
        /// AG is subtracted in the Ct9 formula for AN. Editing it rebuilds AN in both N34 modes,
        /// and Validate_0 places its mark for a negative AN on this column.
        /// </summary>
        private int idxCol_AG
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AG") - 1;
            }
        }
        private int idxCol_AN
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AN") - 1;
            }
        }

        //bảng chi tiết PL1
        private int idxCol_C_PL1
        {
            // The _PL1 getters address appendix 1 on sheet 1. idxCol_F_PL1 and idxCol_G_PL1 return
            // the same indices as idxCol_F and idxCol_G; the suffix only shows which sheet the
            // calling code works on.
            get
            {
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }
        /// <summary>
        /// In Validate_1, columns C and D are the invoice number and invoice symbol fields. They
        /// are required on every row of table "01_1_TTDB_I" after the first.
        /// </summary>
        private int idxCol_D_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }
        /// <summary>
        /// Column E holds a date written as dd/MM/yyyy. Validate_1 parses it exactly and rejects
        /// any month later than the declaration period.
        /// </summary>
        private int idxCol_E_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("E") - 1;
            }
        }
        /// <summary>
        /// Column F is the seller name in Validate_1. An empty F is marked on any row after the
        /// first.
        /// </summary>
        private int idxCol_F_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("F") - 1;
            }
        }
        /// <summary>
        /// Column G must be non-empty and non-zero from the second row on; an empty or zero value
        /// is marked with the E_21 text.
        /// </summary>
        private int idxCol_G_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("G") - 1;
            }
        }
        /// <summary>
        /// H is checked like G and is also the first term of K = H − J, so editing it makes
        /// CellChange_1 rewrite the K formula on that row.
        /// </summary>
        private int idxCol_H_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("H") - 1;
            }
        }
        private int idxCol_I_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("I") - 1;
            }
        }
        /// <summary>
        /// J is subtracted from H to give K. FinishImportExcel passes J's 1-based column number to
        /// CellChange_1 so that each call takes the H-or-J branch and rewrites K.
        /// </summary>
        private int idxCol_J_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("J") - 1;
            }
        }
        /// <summary>
        /// Validate_1 reads K into slot 9, where it takes part in the blank-row test along with
        /// columns C to J.
        /// </summary>
        private int idxCol_K_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("K") - 1;
            }
        }
        #endregion

        #region AutoBindData
        // Bind dữ liệu
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Binding runs in this order: the sub-item cell is written, N34 is read, S, V and AA
            // get their locks from N34 without their values being touched, P's lock is set from
            // each stored name, and finally AR is filled for the first two tables. Any exception
            // is logged and rethrown to the caller.
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                //Ghi ngầm mã tiểu mục
                sViewTK.Cells[CellId_TieuMuc[1], CellId_TieuMuc[0]].Text = PeriodInfo.TieuMucHachToanVal;

                // Read before the clear step, because ClearAndLockCellTK locks according to this
                // flag. With isBindData true, it does not overwrite values that were loaded.
                bool isN34 = ConvertHelpers.ConvertToBool(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                //Clear dữ liệu bảng tờ khai chính
                ClearAndLockCellTK(sViewTK, sInfoTK, true, isN34);

                //lock ô nhập cơ sở tính thuế theo giá tính thuế tuyệt đối + dịch vụ không chịu thuế TTĐB
                #region xử lý bảng I, II + bảng III.B + bảng III.C
                for (int iTable = 0; iTable < sInfoTK.Tables.Count; iTable++)
                {
                    // All tables on sheet 0 are scanned, part-III tables included. Only the
                    // template cell whose ColIndex equals G leads to a lock decision for P in that
                    // row.
                    HTKKCMCTableInfo table = sInfoTK.Tables[iTable];
                    // RowsValues holds the stored data, so whether P is editable follows the saved
                    // G value, not the text currently shown.
                    int idxRowBegin = table.Location.DataLocationTemplateRowStart - 1;
                    // Spread row idxRowBegin + iRow is paired with stored row iRow, so stored rows
                    // are taken to sit one per line from the template start row. Example: start
                    // row 20 and three stored rows lock or unlock P on 0-based spread rows 19, 20
                    // and 21.
                    for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                    {
                        for (int iCol = 0; iCol < table.RowsInfo.Cells.Count; iCol++)
                        {
                            HTKKCMCTableCellInfo cell = table.RowsInfo.Cells[iCol];
                            int col = cell.CellTemplate.ColIndex;
                            // ColIndex is 1-based, so it is compared with the 1-based column
                            // number of "G".
                            if (col == HTKKFile.ColumnLettersToIndex("G"))
                            {
                                // Column P can be edited only when a goods or service name is
                                // present. An empty name keeps it locked.
                                if (!HTKKFormater.isNullString(table.RowsValues[iRow].RowValue[iCol]))
                                    sViewTK.Cells[idxRowBegin + iRow, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = false;
                                else
                                    sViewTK.Cells[idxRowBegin + iRow, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                            }
                        }
                    }
                }
                #endregion

                #region SetMaTieuMuc
                // Tables are taken by position here, not by name. Only Tables[0] and Tables[1] get
                // AR filled, and part-III rows keep whatever AR already holds.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                for (int i = 0; i < 2; i++)
                {
                    HTKKCMCTableInfo table = sInfo.Tables[i];
                    // SetMaTieuMuc takes a 1-based row, so here the start row is used without "-
                    // 1".
                    int idxRowBegin = table.Location.DataLocationTemplateRowStart;
                    for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                    {
                        // SetMaTieuMuc reads F, so AR reflects the code that binding put in F. It
                        // logs and swallows its own exceptions, so a failing row does not stop the
                        // remaining rows.
                        SetMaTieuMuc(sViewTK, idxRowBegin + iRow);
                    }
                }
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        #endregion

        //Khi thay đổi dữ liệu trên ô
        #region sự kiện Change, EditChange
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Runs on EditChange in column G of sheet 0. It fills the code (F), the unit (P) and,
            // for some tables, the rate (AD) from the catalogs loaded earlier. iRow and iCol are
            // 1-based.
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                // Find returns null for a name it does not find, and Location is read from every
                // result below, so all five tables must be present. If one is absent, the handler
                // throws, and the exception is logged and rethrown.
                HTKKCMCTableInfo table_1 = sInfoTK.Tables.Find(table => table.TableName == this.nameTable_01_TTDB_I);
                HTKKCMCTableInfo table_2 = sInfoTK.Tables.Find(table => table.TableName == this.nameTable_01_TTDB_II);
                HTKKCMCTableInfo table_3a = sInfoTK.Tables.Find(table => table.TableName == this.nameTable_01_TTDB_III_A);
                HTKKCMCTableInfo table_3b = sInfoTK.Tables.Find(table => table.TableName == this.nameTable_01_TTDB_III_B);
                HTKKCMCTableInfo table_3c = sInfoTK.Tables.Find(table => table.TableName == this.nameTable_01_TTDB_III_C);
                int start_row_table_1 = table_1.Location.DataLocationTemplateRowStart;
                // Row ranges are inclusive and 1-based, like iRow. Example: a table starting at
                // row 20 with three stored rows covers rows 20 to 22. A table with no stored rows
                // gives an end below its start, so no row falls inside it.
                int end_row_table_1 = start_row_table_1 + table_1.RowsValues.Count - 1;
                int start_row_table_2 = table_2.Location.DataLocationTemplateRowStart;
                int end_row_table_2 = start_row_table_2 + table_2.RowsValues.Count - 1;
                int start_row_table_3a = table_3a.Location.DataLocationTemplateRowStart;
                int end_row_table_3a = start_row_table_3a + table_3a.RowsValues.Count - 1;
                int start_row_table_3b = table_3b.Location.DataLocationTemplateRowStart;
                int end_row_table_3b = start_row_table_3b + table_3b.RowsValues.Count - 1;
                int start_row_table_3c = table_3c.Location.DataLocationTemplateRowStart;
                int end_row_table_3c = start_row_table_3c + table_3c.RowsValues.Count - 1;
                
                #region thay đổi trên các ô có TT
                // iCol is 1-based, so 1 is subtracted before comparing with the 0-based column
                // index.
                if (iCol - 1 == this.idxCol_G)
                {
                    //Bảng 01_TTDB_I
                    if ((iRow >= start_row_table_1 && iRow <= end_row_table_1)
                        || (iRow >= start_row_table_3a && iRow <= end_row_table_3a)
                        || (iRow >= start_row_table_3b && iRow <= end_row_table_3b)
                        || (iRow >= start_row_table_3c && iRow <= end_row_table_3c))
                    {
                        //xử lý thay đổi với cột [7]. Tên hàng hóa - Dịch vụ
                        string iValue = sViewTK.Cells[(int)iRow - 1, this.idxCol_G].Text;
                        if (HTKKFormater.isNullString(iValue))
                        {
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_F].ResetValue();
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_P].ResetValue();
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_P].Locked = true;
                            if(iRow >= start_row_table_1 && iRow <= end_row_table_1)
                                sViewTK.Cells[(int)iRow - 1, this.idxCol_AD].Value = 0;
                        }
                        else
                        {
                            // The lookup key is the full display text, including any " (rate %)"
                            // suffix, because that is how the loaders key dicDMThueDB. Text not
                            // found in the catalog throws KeyNotFoundException, which is logged
                            // and rethrown. Array layout: [1] = code, [3] = unit, [4] = rate.
                            string[] obj = this.dicDMThueDB[iValue];
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_G].Text = iValue;
                            // Field [1] is the catalog code. SetMaTieuMuc reads this F text to
                            // fill AR when CellChange_0 handles the change in G.
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_F].Text = obj[1];
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_P].Locked = false;
                            // Field [3] is the unit. P stays unlocked after it receives the unit,
                            // so a typed unit can replace the catalog one.
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_P].Value = obj[3];
                            //auto set thuế suất tại cột 13
                            if (iRow >= start_row_table_1 && iRow <= end_row_table_1)
                            {
                                // ConvertHelpers.ConvertToDouble turns the rate text into a
                                // number. A field of "65" puts 65 in AD, which formula Ct6 then
                                // applies as V / 1.65 and formula Ct9 as AA × 0.65.
                                sViewTK.Cells[(int)iRow - 1, this.idxCol_AD].Value = ConvertHelpers.ConvertToDouble(obj[4]);
                            }
                        }
                    }
                    else
                    {
                        //Bảng 01_TTDB_II
                        if (iRow >= start_row_table_2 && iRow <= end_row_table_2)
                        {
                            // Table II uses the services catalog and leaves P untouched, so its
                            // unit cell keeps its template lock. An empty name resets F and sets
                            // AD to 0.
                            string iValue = sViewTK.Cells[(int)iRow - 1, this.idxCol_G].Text;
                            if (HTKKFormater.isNullString(iValue))
                            {
                                sViewTK.Cells[(int)iRow - 1, this.idxCol_F].ResetValue();
                                sViewTK.Cells[(int)iRow - 1, this.idxCol_AD].Value = 0;
                            }
                            else
                            {
                                // The services catalog has the same array layout: [1] = code, [4]
                                // = rate.
                                string[] obj = this.dicDichVuThueDB[iValue];
                                // F is written through Value here, while the goods branch uses
                                // Text. A name that dicDichVuThueDB does not contain throws
                                // KeyNotFoundException, which is logged and rethrown.
                                sViewTK.Cells[(int)iRow - 1, this.idxCol_F].Value = obj[1];
                                sViewTK.Cells[(int)iRow - 1, this.idxCol_AD].Value = ConvertHelpers.ConvertToDouble(obj[4]);
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        /// <summary>
        /// Typing in column K of appendix 1 clears its formula, so a value the user enters stands
        /// instead of the computed H − J.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];
                // If sheet 1 has no table named "01_1_TTDB_I", reading its Location throws before
                // the column test is reached, and the exception is logged and rethrown.
                HTKKCMCTableInfo tableInfo = sInfoPL1.Tables.Find(table => table.TableName == "01_1_TTDB_I");
                int idxRow = tableInfo.Location.DataLocationTemplateRowStart;
                int idxRowEnd = idxRow + tableInfo.RowsValues.Count - 1;

                // The test looks only at the column. A value typed in K on any row of sheet 1
                // therefore loses its formula, whatever table the row belongs to.
                if (iCol - 1 == this.idxCol_K_PL1)
                {
                    // After ResetFormula the typed value stays and no longer follows H and J.
                    // CellChange_1 puts the formula back the next time H or J changes on that row,
                    // and that overwrites the typed value.
                    sViewPL1.Cells[(int)iRow - 1, this.idxCol_K_PL1].ResetFormula();
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Work happens only while sheet 0 is active; the sheet the event came from is not
                // checked. iRow and iCol arrive 1-based, so each test below either adds 1 to a
                // 0-based getter or compares with a 1-based column number.
                int idxCurSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                if (idxCurSheet == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                    HTKKCMCTableInfo table_1 = sInfoTK.Tables.Find(table => table.TableName == this.nameTable_01_TTDB_I);
                    HTKKCMCTableInfo table_2 = sInfoTK.Tables.Find(table => table.TableName == this.nameTable_01_TTDB_II);
                    int start_row_table_1 = table_1.Location.DataLocationTemplateRowStart;
                    int end_row_table_1 = start_row_table_1 + table_1.RowsValues.Count - 1;
                    int start_row_table_2 = table_2.Location.DataLocationTemplateRowStart;
                    int end_row_table_2 = start_row_table_2 + table_2.RowsValues.Count - 1;
                    // Uses System.Convert here, unlike ConvertHelpers in AutoBindData_0. The cell
                    // must hold something convertible to bool.
                    bool isN34 = System.Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                    //TH Không chọn N34
                    if (!isN34)
                    {
                        // Each branch starts from the unchanged pattern. string.Replace returns a
                        // new string, so formatFormulaCt9 itself keeps its "AA{0}" placeholder for
                        // the next call.
                        string iFormulaCt9 = this.formatFormulaCt9;
                        #region Thay đổi trên cột 13
                        // Changing V puts back the taxable-value formula in AA. The tax formula in
                        // AN is then rebuilt using the AA value just shown.
                        if (iCol == this.idxCol_V + 1 && ((iRow >= start_row_table_1 && iRow <= end_row_table_1) || (iRow >= start_row_table_2 && iRow <= end_row_table_2)))
                        {
                            //gán công thức cho cột 14
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_AA].Formula = string.Format(this.formatFormulaCt6, (int)iRow);
                            // Converts the displayed number to invariant form by removing "."
                            // thousands separators and turning the "," decimal into ".". Example:
                            // "1.234,5" becomes "1234.5". It must come before string.Format, which
                            // fills the remaining {0} with the row number.
                            string iValue = sViewTK.Cells[(int)iRow - 1, this.idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            // Example for row 12 with AA shown as "100.000": iValue is "100000",
                            // the pattern becomes ROUND(100000*(AD{0}/100),0)-AG{0}, and
                            // string.Format gives ROUND(100000*(AD12/100),0)-AG12.
                            iFormulaCt9 = iFormulaCt9.Replace("AA{0}", iValue);
                            // AA's value is written into the formula text, so AN follows later
                            // edits of AD and AG through its references. It picks up a new AA only
                            // when one of these branches runs again.
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_AN].Formula = string.Format(iFormulaCt9, (int)iRow);
                        }
                        else if (iCol == this.idxCol_AA + 1 && ((iRow >= start_row_table_1 && iRow <= end_row_table_1) || (iRow >= start_row_table_2 && iRow <= end_row_table_2)))
                        {
                            // Entering AA by hand removes its formula so the typed value is kept.
                            // AN is then rebuilt from it.
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_AA].ResetFormula();
                            // ResetFormula runs before the text is read, so the number written
                            // into AN is the user's typed AA and not the Ct6 result.
                            string iValue = sViewTK.Cells[(int)iRow - 1, this.idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            iFormulaCt9 = iFormulaCt9.Replace("AA{0}", iValue);
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_AN].Formula = string.Format(iFormulaCt9, (int)iRow);
                        }
                        #endregion

                        #region Thay đổi trên cột 15
                        else if (iCol == this.idxCol_AG + 1 && ((iRow >= start_row_table_1 && iRow <= end_row_table_1) || (iRow >= start_row_table_2 && iRow <= end_row_table_2)))
                        {
                            // A change in AG needs no new AA formula. AN is rebuilt from the
                            // current AA text, so it also picks up any AA change made since AN was
                            // last built.
                            string iValue = sViewTK.Cells[(int)iRow - 1, this.idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            iFormulaCt9 = iFormulaCt9.Replace("AA{0}", iValue);
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_AN].Formula = string.Format(iFormulaCt9, (int)iRow);
                        }
                        #endregion
                    }
                    else
                    {
                        //TH có chọn N34
                        if (iCol == this.idxCol_AG + 1 && ((iRow >= start_row_table_1 && iRow <= end_row_table_1) || (iRow >= start_row_table_2 && iRow <= end_row_table_2)))
                        {
                            // With N34 ticked, only a change in AG rebuilds AN; changes in V or AA
                            // leave both formulas as they are.
                            string iFormulaCt9 = this.formatFormulaCt9;
                            string iValue = sViewTK.Cells[(int)iRow - 1, this.idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            iFormulaCt9 = iFormulaCt9.Replace("AA{0}", iValue);
                            sViewTK.Cells[(int)iRow - 1, this.idxCol_AN].Formula = string.Format(iFormulaCt9, (int)iRow);
                        }
                    }
                    #region mã tiểu mục

                    int idxMessCheck = 0;
                    // This local hides the 0-based property of the same name for the rest of the
                    // method.
                    int idxCol_G = HTKKFile.ColumnLettersToIndex("G");
                    // idxCol_G here is the 1-based column number, so it is compared with iCol
                    // directly. The cell is then addressed with "- 1".
                    if (iCol == idxCol_G)
                    {
                        // The message text comes from cell E_43 on sheet 0, the same cell
                        // Validate_0 uses for its dash-prefix check, so both report the same
                        // wording.
                        string erorDichVuKhong = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43"));

                        string strGan = sViewTK.Cells[(int)iRow - 1, idxCol_G - 1].Text.Trim();

                        // Catalog entries whose text starts with dashes are flagged pink. The
                        // "---" test also covers "-----".
                        if (strGan.StartsWith("-----") || strGan.StartsWith("---"))
                        {
                            // The mark and its removal take the 0-based row and column, hence "-
                            // 1" on both.
                            HTKKFile.SetNodeBackGroundPink(sViewTK, (int)iRow - 1, idxCol_G - 1, erorDichVuKhong, 0);
                            idxMessCheck = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sViewTK, (int)iRow - 1, idxCol_G - 1, false);

                        // This colours the tab from this one cell alone, which can overwrite the
                        // colour left by Validate_0.
                        if (idxMessCheck == 2)
                            winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                        else
                            winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                    }
                    // This runs for a change in G in any table and in both N34 modes. SetMaTieuMuc
                    // reads the row's current F text, so AR follows whatever code F holds at that
                    // moment.
                    if (iCol == idxCol_G)
                        SetMaTieuMuc(sViewTK, (int)iRow);
                    #endregion
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }
        /// <summary>
        /// Editing H or J in appendix 1 writes K = H − J back into that row. Only an upper bound on
        /// the row is checked.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfo = sInfoPL1.Tables.Find(table => table.TableName == "01_1_TTDB_I");

                int idxRow = tableInfo.Location.DataLocationTemplateRowStart;
                int idxRowEnd = idxRow + tableInfo.RowsValues.Count - 1;
                // Example: start row 12 with five stored rows gives idxRowEnd 16. An edit in H or
                // J on row 17 or later is ignored, while rows above 12 still get a K formula.
                if ((iCol - 1 == this.idxCol_H_PL1 || iCol - 1 == this.idxCol_J_PL1) && iRow <= idxRowEnd)
                {
                    // iRow is 1-based, which matches spreadsheet row numbers in the formula.
                    // Example: row 12 gives "H12-J12".
                    sViewPL1.Cells[(int)iRow - 1, this.idxCol_K_PL1].Formula = string.Format(this.fmlCt10_PL1, iRow.ToString());
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        #endregion

        #region Hiển thị các form và dialog khác
        /// <summary>
        /// The template is copied to the temp folder (overwriting any earlier copy) and opened with
        /// the shell, so the template itself is not edited. Any failure shows message 0433 instead
        /// of being rethrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath returns a path ending in a separator, so plain concatenation
                // forms the full name. The copy keeps the template's file name.
                string sTempFile = System.IO.Path.GetTempPath() + sFileName;
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sTempFile, true);
                // Process.Start on a file path opens the file with the program the system
                // associates with its extension.
                System.Diagnostics.Process.Start(sTempFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }
        #endregion

        //khi click nút
        #region Khi click nút
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // The active row and column are 0-based spread indices, matching the 0-based pair
                // from CellId_N34 used below.
                int idxSelectedCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxSelectedRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int idxCurSheet = winFpSpread.ActiveSheetIndex;
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                //Mở bảng kê TTĐB (Khoản 2 mục khấu trừ)
                if (idxSelectedRow == 2 && idxSelectedCol == 1)
                {
                    // This test does not look at the active sheet, so row 2, column 1 opens the
                    // deduction list template on any sheet whose click reaches this handler.
                    ShowBangKe("Bangkekhautru_01TTDB.xls");
                }
                // Toggling N34. Ticking it asks for confirmation with message 0394. Yes resets and
                // locks the columns and clears appendix 1 numbers. No unticks the box again.
                // Unticking unlocks the columns without resetting them.
                if (idxCurSheet == 0 && idxSelectedRow == CellId_N34[1] && idxSelectedCol == CellId_N34[0])
                {
                    // System.Convert.ToBoolean reads a null value as false and throws on a value
                    // it cannot convert; such an exception is logged and rethrown.
                    bool n34 = System.Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                    if (n34)
                    {
                        frmMessage frm = new frmMessage("0394", "5", "1", "Thông báo");
                        frm.ShowDialog();
                        // Only an explicit Yes clears data. Any other way of closing the dialog
                        // falls to the else branch.
                        if (frm.Yes == true)
                        {
                            //Clear dữ liệu bảng tờ khai chính
                            ClearAndLockCellTK(sViewTK, sInfoTK, false, n34);

                            // When SheetInfos[1] is null, sheet 1 is left alone and only sheet 0
                            // is reset.
                            if ((ToKhaiInfo.SheetInfos[1] != null))
                            {
                                SheetView sViewPL1 = winFpSpread.Sheets[1];
                                // Text cells of appendix 1, such as invoice numbers and names,
                                // keep their contents; only cells treated as numeric are reset.
                                ClearCellNumberPL1(sViewPL1, ToKhaiInfo.SheetInfos[1]);
                            }
                        }
                        else
                        {
                            // Setting the box back to false does not call ClearAndLockCellTK, so
                            // the lock states stay as they were before the click.
                            sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value = false;
                        }
                    }
                    else
                    {
                        // isBindData false together with n34 false unlocks S, V and AA and leaves
                        // their values unchanged.
                        ClearAndLockCellTK(sViewTK, sInfoTK, false, n34);
                    }
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        /// <summary>
        /// Sheet 1's click handler opens the same deduction list template as ButtonClick_0 when row
        /// 2, column 1 of the active sheet is selected. It has no N34 handling.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int idxSelectedCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxSelectedRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int idxCurSheet = winFpSpread.ActiveSheetIndex;
             
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                if (idxSelectedRow == 2 && idxSelectedCol == 1)
                {
                    ShowBangKe("Bangkekhautru_01TTDB.xls");
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        #endregion

        #region Kiểm tra tính hợp lệ dữ liệu tờ khai
        //Kiểm tra dữ liệu tờ khai trước khi kết xuất
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // The three validators must run before the tab colours are read, because each one sets
            // the colour of its own tab. Validate_2 also starts from levelWarning's entry for
            // sheet 2.
            try
            {
                bool isValid = true;
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // A pink tab 0 or 1 marks the declaration as not valid.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                {
                    isValid = false;
                }
                // levelWarning maps a sheet index to a level. Level 2 makes the result false and
                // the tab pink. Level 1 makes the result false and the tab yellow, but only when
                // the tab is white. Any other level sets the tab white.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int idxSheet = item.Key;
                    int level = item.Value;
                    if (level == 2)
                    {
                        isValid = false;
                        winFpSpread.TabStrip[idxSheet].BackColor = System.Drawing.Color.Pink;
                    }
                    else
                    {
                        if (level == 1)
                        {
                            if (winFpSpread.TabStrip[idxSheet].BackColor == System.Drawing.Color.White)
                            {
                                isValid = false;
                                winFpSpread.TabStrip[idxSheet].BackColor = System.Drawing.Color.Yellow;
                                // continue skips the white reset below, so the yellow just set is
                                // kept.
                                continue;
                            }
                        }
                        // For level 1 on a tab that is not white, nothing changes. For levels
                        // other than 1 and 2 the tab becomes white, which can replace a pink set
                        // by a validator, while isValid keeps the false it already took from that
                        // pink.
                        if (level != 1) winFpSpread.TabStrip[idxSheet].BackColor = System.Drawing.Color.White;
                    }
                }
                // Example: tab 0 pink from Validate_0, tab 1 white, and levelWarning {1: 1} give
                // false, tab 0 still pink and tab 1 yellow.
                return isValid;
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        //Validate các ô trên bảng tờ khai chính
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Every table on sheet 0 is walked row by row. Each check sets or removes a mark on
            // its cell, and idxMessCheck records whether any mark was set, so tab 0 can be
            // coloured at the end.
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                int idxMessCheck = 0;

                bool flagCheckSp = false;
                // The message texts come from cells on sheet 0 named by these ids. They are read
                // once, before the loops.
                string errorN34 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_16"));
                string error_emptyN34 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_17"));
                string error_nonCheckTk = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_18"));
                string erorTongCong = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_20"));
                string errorDmThue = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_28"));
                string erorDichVuKhong = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43"));


                bool isN34 = System.Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);

                #region Validate ô 13a - Tăng số thuế phát sinh
                // Find returns the first static cell with this exact path. Its row and column are
                // used right away, so the template must define it.
                HTKKCMCCellInfo cell13a = sInfoTK.StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietThueTTDB/tongThueKTru"));
                // The mark on 13a is cleared first, so a mark from an earlier run does not remain
                // when the totals now pass or when appendix 1 is absent.
                HTKKFile.RemoveValidateBackGround(sViewTK, cell13a.CellTemplate.RowIndex - 1, cell13a.CellTemplate.ColIndex - 1);
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    // Fixed 0-based rows 14 and 15 of column AI hold the two totals compared for
                    // 13a. Any amount in row 14 needs a positive amount in row 15 that is not
                    // smaller.
                    object ct14 = sViewTK.Cells[14, HTKKFile.ColumnLettersToIndex("AI") - 1].Value;
                    object ct15 = sViewTK.Cells[15, HTKKFile.ColumnLettersToIndex("AI") - 1].Value;
                    // Example: row 14 = 5000 with row 15 = 0 gets message E_31; row 14 = 5000 with
                    // row 15 = 3000 gets E_30; row 14 = 0 with row 15 at 0 or more passes both
                    // tests.
                    if (ConvertHelpers.ToNumber(ct14, ".") > 0 && ConvertHelpers.ToNumber(ct15, ".") <= 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, cell13a.CellTemplate.RowIndex - 1, cell13a.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_31")), 0);
                        idxMessCheck = 2;
                    }
                    else if (ConvertHelpers.ToNumber(ct14, ".") > ConvertHelpers.ToNumber(ct15, "."))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, cell13a.CellTemplate.RowIndex - 1, cell13a.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_30")), 0);
                        idxMessCheck = 2;
                    }
                }
                #endregion

                #region Validate các bảng chi tiết
                for (int iTable = 0; iTable < sInfoTK.Tables.Count; iTable++)
                {
                    HTKKCMCTableInfo table = sInfoTK.Tables[iTable];
                    // idxRow is the 0-based spread row of the first stored row, and spread row
                    // idxRow + iRow holds stored row iRow.
                    int idxRow = table.Location.DataLocationTemplateRowStart - 1;
                    // The positions in valueRow follow RowsInfo.Cells, so HaveToValidateRow reads
                    // the same slots. Slots that are not filled stay null, or keep the previous
                    // row's value.
                    string[] valueRow = new string[table.RowsInfo.Cells.Count];
                    // Rows are counted from the stored data, so only the stored rows are checked,
                    // however many lines the sheet shows.
                    for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                    {
                        #region các bảng 01_TTDB_I, 01_TTDB_II
                        if (sInfoTK.Tables[iTable].TableName == this.nameTable_01_TTDB_I
                            || sInfoTK.Tables[iTable].TableName == this.nameTable_01_TTDB_II)
                        {
                            // Slots 3, 5, 8 to 12 and 14 hold G, P, S, V, AA, AD, AG and AN, taken
                            // from each cell's Value rather than its displayed text.
                            valueRow[3] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_G].Value);
                            valueRow[5] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_P].Value);
                            valueRow[8] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_S].Value);
                            valueRow[9] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_V].Value);
                            valueRow[10] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_AA].Value);
                            valueRow[11] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_AD].Value);
                            valueRow[12] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_AG].Value);
                            valueRow[14] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_AN].Value);

                            // Rows that HaveToValidateRow reports as not needing checks have their
                            // old marks removed and are skipped.
                            bool haveToValidateRow = GeneralFunctions.HaveToValidateRow(table.RowsInfo, valueRow);

                            if (!haveToValidateRow)
                            {
                                // Marks on G are not removed for these rows; only V, AA and AG are
                                // cleared.
                                HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_V, false);
                                HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_AA, false);
                                HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_AG, false);
                                continue;
                            }

                            // Cột 7 - Tên hàng hóa, dịch vụ - bắt buộc nhập 
                            if (string.IsNullOrEmpty(valueRow[3]))
                            {
                                // The duplicate check below runs only for a non-empty name, so the
                                // mark set here for an empty name stays in place.
                                HTKKFile.SetNodeBackGroundPink(sViewTK, idxRow + iRow, this.idxCol_G, errorDmThue, 0);
                                idxMessCheck = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_G, false);
                            }
                            if (sInfoTK.Tables[iTable].TableName == this.nameTable_01_TTDB_I
                            && !string.IsNullOrEmpty(valueRow[3]))
                            {
                                // Duplicates are counted from the stored RowsValues (name and unit
                                // concatenated), not from the sheet. A row counts only if its
                                // combination occurs more than once.
                                int cntHHDVTruocHDon = table.RowsValues.Count(p => p.RowValue[3] + p.RowValue[5] == valueRow[3] + valueRow[5]);
                                // Example: two stored rows with name "X" and unit "kg" count 2, so
                                // both rows are marked. Name "X" with "kg" and name "X" with "l"
                                // count 1 each and pass.
                                if (cntHHDVTruocHDon > 1)
                                {
                                    // The message comes from message code 0261 in the project
                                    // message file, not from the sheet.
                                    XMLMessage XMLMess = new XMLMessage("../Project/Message.xml");
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxRow + iRow, this.idxCol_G, XMLMess.GetMessage("0261"), 0);
                                    idxMessCheck = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_G, false);
                                }
                            }
                            #region không áp dụng N34
                            if (!isN34)
                            {
                                // 13. Số thuế TTĐB phải nộp hoặc hoàn trả (11-12)
                                if (!string.IsNullOrEmpty(valueRow[3]) && valueRow[9] == table.RowsInfo.Cells[9].DefaultValue)
                                {
                                    // Reached when a named row's V text equals the default of
                                    // template cell 9, meaning V still holds its template default.
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxRow + iRow, this.idxCol_V, errorN34, 0);
                                    idxMessCheck = 2;
                                }
                                else HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_V, false);

                                // 14. Số thuế GTGT được khấu trừ kỳ này
                                if (!string.IsNullOrEmpty(valueRow[3]) && valueRow[10] == "0")
                                {
                                    // Reached only for the exact string "0".
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxRow + iRow, this.idxCol_AA, error_emptyN34, 0);
                                    idxMessCheck = 2;
                                    // Once AA is flagged for zero, flagCheckSp stops the later
                                    // comparison of V and AA from replacing or clearing that mark.
                                    // The flag is not reset between rows.
                                    flagCheckSp = true;
                                }
                                else HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_AA, false);
                            }
                            #endregion
                            else
                            {
                                // With N34 ticked, V and AA are locked and reset by
                                // ClearAndLockCellTK, so their marks are simply removed.
                                HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_V, false);
                                HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_AA, false);
                            }


                            // 15. Số thuế TTĐB kê khai thêm theo quyết định của cơ quan có thẩm quyền
                            double iVal15 = Convert.ToDouble(valueRow[14]);
                            if (iVal15 < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, idxRow + iRow, this.idxCol_AG, erorTongCong, 0);
                                idxMessCheck = 2;
                            }
                            else HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_AG, false);
                            //kiem tra thue phai nop lon hon duoc khau tru let hon 14 tren 13
                            //không kiểm tra ô 14 khi tick N34
                            double iVal13 = Convert.ToDouble(valueRow[9]);
                            double iVal14 = Convert.ToDouble(valueRow[10]);
                            // In normal mode, AA (taxable value) must be less than V. Example: V =
                            // 110000 with AA = 110000 is flagged.
                            if (!string.IsNullOrEmpty(valueRow[3]) && iVal14 >= iVal13 && !isN34 && !flagCheckSp)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, idxRow + iRow, this.idxCol_AA, error_nonCheckTk, 0);
                                idxMessCheck = 2;
                            }
                            else if (!flagCheckSp)
                                HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_AA, false);
                        }
                        #endregion

                        #region các bảng III.B (01_TTDB_III_B), III.C (01_TTDB_III_C)
                        else
                        {
                            // The III tables only check the name, duplicates and the dash prefix.
                            // There are no amount checks.
                            valueRow[3] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_G].Value);
                            valueRow[5] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_P].Value);
                            valueRow[8] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_S].Value);
                            valueRow[9] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRow + iRow, this.idxCol_V].Value);

                            //xử lý hợp lệ dữ liệu
                            bool haveToValidateRow = GeneralFunctions.HaveToValidateRow(table.RowsInfo, valueRow);
                            // Rows that need no checks have only their G mark removed.
                            if (!haveToValidateRow)
                            {
                                HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_G, false);
                                continue;
                            }

                            // Cột 7 - Tên hàng hóa, dịch vụ - bắt buộc nhập 
                            if (string.IsNullOrEmpty(valueRow[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, idxRow + iRow, this.idxCol_G, errorDmThue, 0);
                                idxMessCheck = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_G, false);
                            }
                            if (!string.IsNullOrEmpty(valueRow[3]))
                            {
                                // This is the same duplicate rule as for table I, applied to each
                                // table separately, because the count covers only that table's
                                // stored rows.
                                int cntHHDVTruocHDon = table.RowsValues.Count(p => p.RowValue[3] + p.RowValue[5] == valueRow[3] + valueRow[5]);
                                if (cntHHDVTruocHDon > 1)
                                {
                                    XMLMessage XMLMess = new XMLMessage("../Project/Message.xml");
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxRow + iRow, this.idxCol_G, XMLMess.GetMessage("0261"), 0);
                                    idxMessCheck = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sViewTK, idxRow + iRow, this.idxCol_G, false);
                                }
                            }
                        }
                        #endregion
                        // Applies to every table, after the table-specific checks.
                        string tenHHDV = sViewTK.Cells[idxRow + iRow, this.idxCol_G].Text.Trim();
                        // Cột 7 - Tên hàng hóa, dịch vụ - không được phép chọn ở mức sau
                        if (tenHHDV.StartsWith("-----") || tenHHDV.StartsWith("---"))
                        {
                            // Rows skipped by continue never reach this test. It runs after the
                            // RemoveValidate calls above, so a dash-prefixed name keeps its mark
                            // even when the name and duplicate checks pass.
                            HTKKFile.SetNodeBackGroundPink(sViewTK, idxRow + iRow, this.idxCol_G, erorDichVuKhong, 0);
                            idxMessCheck = 2;
                        }
                    }
                }
                // idxMessCheck is only ever set to 2 in this method, so tab 0 ends either pink or
                // white.
                if (idxMessCheck == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (idxMessCheck == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        //Validate các ô trên bảng tờ khai phụ lục 1
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int idxMessCheck = 0;

                // sViewTK and sInfoTK belong to sheet 0. The totals section below reads the 13a
                // cell of sheet 0 through them.
                SheetView sViewTK = winFpSpread.Sheets[0];
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];

                // Two texts come from the shared message store by code, and four from cells on
                // sheet 1 named by ids.
                string message = HTKKFile.GetMessage("0071");
                string messageLessDate = HTKKFile.GetMessage("0112");
                string erorcheckCt10 = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_21"));
                string errorTongSoThuePhaiKet = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_24"));
                string error_CopyCell = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_25"));
                string error_tn07 = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_26"));

                // When appendix 1 is absent, no check runs and tab 1 is set white.
                if (sInfoPL1 != null)
                {
                    HTKKCMCTableInfo table = null;
                    if (sInfoPL1 != null)
                        table = sInfoPL1.Tables.Find(table2 => table2.TableName == "01_1_TTDB_I");
                    if (table != null)
                    {
                        #region // Thuế đầu vào phân bổ trong kỳ được khấu trừ trong tờ khai 01/GTGT
                        // idxRow is 0-based, and spread row idxRow + iRow holds stored row iRow.
                        int idxRow = table.Location.DataLocationTemplateRowStart - 1;
                        string[] valueRow = new string[table.RowsInfo.Cells.Count];
                        for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                        {
                            // Columns C to F are read as displayed text and G to K through Value.
                            // Slot 7, which would be column I, is left unset.
                            valueRow[1] = sViewPL1.Cells[idxRow + iRow, this.idxCol_C_PL1].Text;
                            valueRow[2] = sViewPL1.Cells[idxRow + iRow, this.idxCol_D_PL1].Text;
                            valueRow[3] = sViewPL1.Cells[idxRow + iRow, this.idxCol_E_PL1].Text;
                            valueRow[4] = sViewPL1.Cells[idxRow + iRow, this.idxCol_F_PL1].Text;
                            valueRow[5] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxRow + iRow, this.idxCol_G_PL1].Value);
                            valueRow[6] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxRow + iRow, this.idxCol_H_PL1].Value);
                            valueRow[8] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxRow + iRow, this.idxCol_J_PL1].Value);
                            valueRow[9] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxRow + iRow, this.idxCol_K_PL1].Value);
                            bool haveToValidateRow = GeneralFunctions.HaveToValidateRow(table.RowsInfo, valueRow);
                            if (!haveToValidateRow)
                            {
                                // Rows that need no checks lose their marks on E to H, while marks
                                // on C and D are kept.
                                HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_E_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_F_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_G_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_H_PL1, false);
                                continue;
                            }
                            // Removes separators and zeros. If nothing is left, the row holds only
                            // blanks or zeros. Example: "0,00" becomes "".
                            string checkRow = valueRow[1].Replace(",", "").Replace(".", "").Replace("0", "")
                                + valueRow[2].Replace(",", "").Replace(".", "").Replace("0", "")
                                + valueRow[3].Replace(",", "").Replace(".", "").Replace("0", "")
                                + valueRow[4].Replace(",", "").Replace(".", "").Replace("0", "")
                                + valueRow[5].Replace(",", "").Replace(".", "").Replace("0", "")
                                + valueRow[6].Replace(",", "").Replace(".", "").Replace("0", "")
                                + valueRow[8].Replace(",", "").Replace(".", "").Replace("0", "")
                                + valueRow[9].Replace(",", "").Replace(".", "").Replace("0", "");
                            if (string.IsNullOrEmpty(checkRow))
                            {
                                // A blank row clears marks on C to H before the scan stops.
                                HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_C_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_D_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_E_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_F_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_G_PL1, false);
                                HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_H_PL1, false);
                                // The first row made only of zeros or blanks ends the scan, so
                                // rows after it are not validated.
                                break;
                            }
                            //Số hóa đơn
                            if (HTKKFormater.isNullString(valueRow[1]) && iRow > 0)
                            {
                                // Row 0, the first stored row, is exempt from the required-field
                                // checks on C, D, E, F, G and H; every later row must fill them.
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRow + iRow, this.idxCol_C_PL1, erorcheckCt10, 0);
                                idxMessCheck = 2;
                            }
                            else HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_C_PL1, false);
                            //Ký hiệu hóa đơn
                            if (HTKKFormater.isNullString(valueRow[2]) && iRow > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRow + iRow, this.idxCol_D_PL1, erorcheckCt10, 0);
                                idxMessCheck = 2;
                            }
                            else HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_D_PL1, false);
                            //Ngày ...
                            if (!string.IsNullOrEmpty(valueRow[3]))
                            {
                                DateTime dateOut;
                                // TryParseExact with InvariantCulture and "dd/MM/yyyy" needs a
                                // two-digit day and month and a four-digit year, so "05/03/2023"
                                // parses and "5/3/2023" does not.
                                if (DateTime.TryParseExact(valueRow[3], "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateOut))
                                {
                                    // Dates are compared by month number: year × 12 + month.
                                    // Example: period 5/2023 gives 24281, and any date in May 2023
                                    // or earlier passes.
                                    int monthCurr = 12 * ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) + ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                                    int monthSelect = 12 * dateOut.Year + dateOut.Month;
                                    // Example: period 5/2023 gives 24281. A date of 31/05/2023
                                    // gives 24281 and passes, while 01/06/2023 gives 24282 and is
                                    // marked with message 0112.
                                    if (monthSelect > monthCurr)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRow + iRow, this.idxCol_E_PL1, messageLessDate, 0);
                                        idxMessCheck = 2;
                                    }
                                    else HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_E_PL1, false);
                                }
                                else
                                {
                                    // Text that does not match dd/MM/yyyy exactly is flagged with
                                    // message 0071.
                                    HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRow + iRow, this.idxCol_E_PL1, message, 0);
                                    idxMessCheck = 2;
                                }
                            }
                            else
                            {
                                // An empty date on row 0 sets no mark and removes none, so a mark
                                // left on E from an earlier run stays.
                                if (iRow > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRow + iRow, this.idxCol_E_PL1, erorcheckCt10, 0);
                                    idxMessCheck = 2;
                                }
                            }
                            //Tên người bán
                            if (string.IsNullOrEmpty(valueRow[4]) && iRow > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRow + iRow, this.idxCol_F_PL1, erorcheckCt10, 0);
                                idxMessCheck = 2;
                            }
                            else HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_F_PL1, false);
                            //Tổng doanh thu Ct8
                            if ((string.IsNullOrEmpty(valueRow[5]) || Convert.ToDouble(valueRow[5]) == 0) && iRow > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRow + iRow, this.idxCol_G_PL1, erorcheckCt10, 0);
                                idxMessCheck = 2;
                            }
                            else HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_G_PL1, false);
                            //Tổng tiền thuế GTGT trên hóa đơn Ct9
                            if ((string.IsNullOrEmpty(valueRow[6]) || Convert.ToDouble(valueRow[6]) == 0) && iRow > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRow + iRow, this.idxCol_H_PL1, erorcheckCt10, 0);
                                idxMessCheck = 2;
                            }
                            else HTKKFile.RemoveValidate(sViewPL1, idxRow + iRow, this.idxCol_H_PL1, false);
                        }
                        #endregion
                    }
                    #region Tong so thue gia tri gia tang duoc khau tru
                    //Tong so thue PL1
                    HTKKCMCCellInfo tmpCellPL1_Tongso10 = (sInfoPL1 != null) ? sInfoPL1.StaticCells.Find(cell => cell.Path == "Pluc_01_1_TTDB/TTinThueNLMVao/tong_ct10") : null;
                    // The static cells are found by exact path. If one is not found, its total
                    // counts as 0 below.
                    HTKKCMCCellInfo tmpCellPL1_Tongso7 = (sInfoPL1 != null) ? sInfoPL1.StaticCells.Find(cell => cell.Path == "Pluc_01_1_TTDB/TTinThueNLDuocKTru/tong_ct7") : null;
                    HTKKCMCCellInfo tmpCellTogKhau = (sInfoTK != null) ? sInfoTK.StaticCells.Find(cell => cell.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietThueTTDB/tongThueKTru") : null;
                    double cptTHDVLonho10 = (tmpCellPL1_Tongso10 != null) ? Convert.ToDouble(sViewPL1.Cells[tmpCellPL1_Tongso10.CellTemplate.RowIndex - 1, tmpCellPL1_Tongso10.CellTemplate.ColIndex - 1].Value) : 0;
                    double cptTHDVLonho7 = (tmpCellPL1_Tongso7 != null) ? Convert.ToDouble(sViewPL1.Cells[tmpCellPL1_Tongso7.CellTemplate.RowIndex - 1, tmpCellPL1_Tongso7.CellTemplate.ColIndex - 1].Value) : 0;
                    double tongkt = (tmpCellTogKhau != null) ? Convert.ToDouble(sViewTK.Cells[tmpCellTogKhau.CellTemplate.RowIndex - 1, tmpCellTogKhau.CellTemplate.ColIndex - 1].Value) : 0;
                    // The comparison runs only when the column-7 total cell exists. If the
                    // column-10 cell is absent, its total stays at 0.
                    if (tmpCellPL1_Tongso7 != null)
                    {
                        // Total column 7 must not exceed total column 10 on appendix 1.
                        if (cptTHDVLonho7 > cptTHDVLonho10)
                        {
                            // Example: total 7 = 12000 and total 10 = 10000 marks total 7. Equal
                            // totals pass and clear the mark.
                            HTKKFile.SetNodeBackGroundPink(sViewPL1, tmpCellPL1_Tongso7.CellTemplate.RowIndex - 1, tmpCellPL1_Tongso7.CellTemplate.ColIndex - 1, errorTongSoThuePhaiKet, 0);
                            idxMessCheck = 2;
                        }
                        else HTKKFile.RemoveValidateBackGround(sViewPL1, tmpCellPL1_Tongso7.CellTemplate.RowIndex - 1, tmpCellPL1_Tongso7.CellTemplate.ColIndex - 1);
                    }
                    #endregion
                }
                // idxMessCheck is only ever set to 2 here, so tab 1 ends pink or white. The tab is
                // reached through sViewPL1.FpSpread, the control that owns sheet 1.
                if (idxMessCheck == 2)
                    sViewPL1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (idxMessCheck == 1)
                    sViewPL1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sViewPL1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        //Validate các ô trên tờ khai phụ lục 2
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iWarning = 0;
                // TryGetValue leaves iWarning at 0 when sheet 2 has no entry. Because idxMessCheck
                // starts from it, a stored warning keeps tab 2 yellow or pink even when every
                // check below passes.
                levelWarning.TryGetValue(2, out iWarning);
                int idxMessCheck = iWarning;

                SheetView sViewPL2 = winFpSpread.Sheets[2];
                int idxCol_B7 = HTKKFile.ColumnLettersToIndex("B");
                int idxCol_F7 = HTKKFile.ColumnLettersToIndex("F");
                int idxCol_L7 = HTKKFile.ColumnLettersToIndex("L");
                int idxCol_ValPL3 = HTKKFile.ColumnLettersToIndex("O");
                // With SheetInfos[2] null, no check runs and tab 2 takes its colour from the
                // starting level alone.
                HTKKCMCSheetInfo sInfoPL2 = ToKhaiInfo.SheetInfos[2];
                if (sInfoPL2 != null)
                {
                    #region Validate ngay kê khai nop hoac gui cho doi tac
                    // Rows 39–41 of column E on the last sheet supply the message texts used
                    // below.
                    string dvThietLap = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                    string dvNhan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                    string dvKB = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                    // The ArrayCellId result is 0-based; GetValueCustom is given the 1-based row
                    // and column.
                    string dateNop = GeneralFunctions.GetValueCustom(sViewPL2, GeneralFunctions.ArrayCellId("J_21")[1] + 1, GeneralFunctions.ArrayCellId("J_21")[0] + 1, "14");
                    // An empty date is marked with the text from 0-based row 41 of the last sheet.
                    if (string.IsNullOrEmpty(dateNop))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL2, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("j_21")[0], dvNhan, 0);
                        idxMessCheck = 2;
                    }
                    else
                    {
                        DateTime dateNopNgay;
                        HTKKFormater.IsDateTime(dateNop, "dd/MM/yyyy", out dateNopNgay);
                        HTKKFormater.IsDateTime(dateNop, "dd/MM/yyyy", out dateNopNgay);
                        // A date that does not parse leaves DateTime.MinValue, which is never
                        // later than now, so only future dates are flagged.
                        if (DateTime.Compare(dateNopNgay, DateTime.Now) > 0)
                        {
                            // Reached only for a date after the current moment. DateTime.Now
                            // includes the time of day, so today's date, parsed as midnight, is
                            // never later than now and passes, while tomorrow's date is marked.
                            HTKKFile.SetNodeBackGroundPink(sViewPL2, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("J_21")[0], dvThietLap, 0);
                            idxMessCheck = 2;
                        }
                    }
                    #endregion

                    #region Validate tong 14
                    string pathTongCong = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/tongCong";
                    // FirstOrDefault returns null when no cell has this path. Its row and column
                    // are used right away, so the template must define this cell.
                    HTKKCMCCellInfo tmpPL2_tongCong = sInfoPL2.StaticCells.FirstOrDefault(x => x.Path == pathTongCong);
                    // The mark is cleared first, so a warning from an earlier run does not remain
                    // once the totals match.
                    HTKKFile.RemoveValidateBackGround(sViewPL2, tmpPL2_tongCong.CellTemplate.RowIndex - 1, tmpPL2_tongCong.CellTemplate.ColIndex - 1);
                    double tongCongPL2 = Convert.ToDouble(sViewPL2.Cells[tmpPL2_tongCong.CellTemplate.RowIndex - 1, tmpPL2_tongCong.CellTemplate.ColIndex - 1].Value);
                    //Tổng cộng đã bao gồm thuế TTDB
                    //Lay ds tu ToKhaiInfo.SheetInfos[0].Tables.names = [ 01_TTDB_I, 01_TTDB_II, 01_TTDB_III_A , 01_TTDB_III_B, 01_TTDB_III_C ]
                    HTKKCMCTableInfo tableToKhaiInfo = ToKhaiInfo.SheetInfos[0].Tables[1];
                    // The start row stays 1-based, hence "- 1" on each cell access below.
                    int idxRow = tableToKhaiInfo.Location.DataLocationTemplateRowStart;
                    int idxColF = HTKKFile.ColumnLettersToIndex("F");
                    int idxColV = HTKKFile.ColumnLettersToIndex("V");
                    // When no row carries the maCaSiNo code, totalCaS stays 0, so a sheet 2 total
                    // of 0 passes and a sizeable total raises the warning.
                    double totalCaS = 0;
                    for (int iRow = 0; iRow < tableToKhaiInfo.RowsValues.Count; iRow++)
                    {
                        // F holds the code. The first row whose code equals maCaSiNo supplies V,
                        // and break ends the search there.
                        string iNameHangHoa = winFpSpread.Sheets[0].Cells[idxRow + iRow - 1, idxColF - 1].Text;
                        double itotal = Convert.ToDouble(winFpSpread.Sheets[0].Cells[idxRow + iRow - 1, idxColV - 1].Value);
                        if (iNameHangHoa == maCaSiNo)
                        {
                            totalCaS = itotal;
                            break;
                        }
                    }
                    // The sheet 2 total includes 10% tax. Example: 110000 / 1.1 = 100000 must
                    // equal the rounded V of that row. A mismatch is only a yellow warning (level
                    // 1).
                    if (Math.Round(totalCaS, 0) != Math.Round(tongCongPL2 / 1.1, 0))
                    {
                        // The message is the text from 0-based row 39 of the last sheet.
                        HTKKFile.SetNodeBackGroundYellow(sViewPL2, tmpPL2_tongCong.CellTemplate.RowIndex - 1, tmpPL2_tongCong.CellTemplate.ColIndex - 1, dvKB);
                        // A pink level from the date checks or from levelWarning is never lowered
                        // to yellow.
                        if (idxMessCheck != 2)
                            idxMessCheck = 1;
                    }
                    #endregion
                }
                if (idxMessCheck == 2)
                    sViewPL2.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                else if (idxMessCheck == 1)
                    sViewPL2.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow;
                else
                    sViewPL2.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }
        #endregion

        #region ClearAndLockCellTK
        private void ClearAndLockCellTK(SheetView sViewTK, HTKKCMCSheetInfo sInfoTK, bool isBindData, bool isCheckN34)
        {
            // Callers pass (true, N34) when binding and (false, N34) when the box is clicked.
            // Values are reset only for (false, true), while the lock of S, V and AA follows
            // isCheckN34 in every call.
            try
            {
                // These indices are 0-based and are compared with ColIndex - 1. Example: a
                // template cell for AA has ColIndex 27, which gives 26 and matches idxCol_AA.
                List<int> listIdxClearCell = new List<int>() { this.idxCol_S, this.idxCol_V, this.idxCol_AA, this.idxCol_AD };
                #region Bảng I
                // Tables are found by literal names equal to nameTable_01_TTDB_I and
                // nameTable_01_TTDB_II, so the part-III tables are never touched here.
                HTKKCMCTableInfo table_1 = sInfoTK.Tables.Find(table => table.TableName == "01_TTDB_I");
                int idxRowBegin = table_1.Location.DataLocationTemplateRowStart - 1;
                // As in AutoBindData_0, spread row idxRowBegin + iRow is paired with stored row
                // iRow.
                for (int iRow = 0; iRow < table_1.RowsValues.Count; iRow++)
                {
                    for (int iCol = 0; iCol < table_1.RowsInfo.Cells.Count; iCol++)
                    {
                        HTKKCMCTableCellInfo cell = table_1.RowsInfo.Cells[iCol];
                        //chỉXử lý các cột đặc biệt: 11, 13, 14, 15.
                        if (listIdxClearCell.Contains(cell.CellTemplate.ColIndex - 1))
                        {
                            if (!isBindData && isCheckN34)
                            {
                                // SetDefaultValueToTableCell also locks the cell. AD therefore
                                // ends up locked after a reset, even though the branch below skips
                                // it.
                                SetDefaultValueToTableCell(sViewTK, cell, idxRowBegin + iRow);
                            }
                            //cột AD không khóa theo N34
                            if (idxCol_AD != cell.CellTemplate.ColIndex - 1)
                            {
                                // Example: isCheckN34 true locks S, V and AA, and false unlocks
                                // them, whatever values they hold.
                                sViewTK.Cells[idxRowBegin + iRow, cell.CellTemplate.ColIndex - 1].Locked = isCheckN34;
                            }
                            
                        }
                    }
                }
                #endregion

                #region Bảng II
                // Table II goes through the same steps as table I.
                HTKKCMCTableInfo table_2 = sInfoTK.Tables.Find(table => table.TableName == "01_TTDB_II");
                int idxRowBegin_2 = table_2.Location.DataLocationTemplateRowStart - 1;
                for (int iRow = 0; iRow < table_2.RowsValues.Count; iRow++)
                {
                    for (int iCol = 0; iCol < table_2.RowsInfo.Cells.Count; iCol++)
                    {
                        HTKKCMCTableCellInfo cell = table_2.RowsInfo.Cells[iCol];
                        if (listIdxClearCell.Contains(cell.CellTemplate.ColIndex - 1))
                        {
                            if (!isBindData && isCheckN34)
                            {
                                SetDefaultValueToTableCell(sViewTK, cell, idxRowBegin_2 + iRow);
                            }
                            //cột AD không khóa theo N34
                            if (idxCol_AD != cell.CellTemplate.ColIndex - 1)
                            {
                                sViewTK.Cells[idxRowBegin_2 + iRow, cell.CellTemplate.ColIndex - 1].Locked = isCheckN34;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        /// <summary>
        /// Resets numeric cells of every appendix-1 table to their default, or "0" when there is
        /// none. Text cells are left unchanged.
        /// </summary>
        private void ClearCellNumberPL1(SheetView sViewPL1, HTKKCMCSheetInfo sInfoPL1)
        {
            try
            {
                // Every table of appendix 1 is covered, not only "01_1_TTDB_I".
                for (int iTable = 0; iTable < sInfoPL1.Tables.Count; iTable++)
                {
                    HTKKCMCTableInfo table = sInfoPL1.Tables[iTable];
                    //Lấy điểm bắt đầu của dòng
                    int idxBegin = table.Location.DataLocationTemplateRowStart - 1;
                    if (table.RowsValues.Count > 0)
                    {
                        for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                        {
                            for (int iCol = 0; iCol < table.RowsInfo.Cells.Count; iCol++)
                            {
                                HTKKCMCTableCellInfo cellInfo = table.RowsInfo.Cells[iCol];
                                // CellType is read for every template cell, but because of the
                                // short-circuit in the test below, ToString is called on it only
                                // when Controltype is "0".
                                FarPoint.Win.Spread.CellType.ICellType iType = sViewPL1.Cells[idxBegin + iRow, cellInfo.CellTemplate.ColIndex - 1].CellType;
                                // Controltype "16" is treated as numeric. Controltype "0" counts
                                // as numeric only when the cell's spread type is NumberCellType.
                                if (cellInfo.Controltype == "16" || (cellInfo.Controltype == "0" && iType.ToString() == "NumberCellType"))
                                {
                                    // A null default gives "0". An empty-string default is written
                                    // as it is.
                                    string iValue = (cellInfo.DefaultValue != null) ? cellInfo.DefaultValue : "0";
                                    sViewPL1.Cells[idxBegin + iRow, cellInfo.CellTemplate.ColIndex - 1].Value = iValue;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        /// <summary>
        /// Order of precedence: the template default first, then Controltype ("16" → "0", otherwise
        /// empty), then the spread cell type. The cell is always locked afterwards.
        /// </summary>
        private void SetDefaultValueToTableCell(SheetView sView, HTKKCMCTableCellInfo cellInfo, int idxRow)
        {
            try
            {
                // Example: no default and Controltype "16" give "0"; no default and any other
                // Controltype give ""; no default, no Controltype and a NumberCellType cell give
                // "0".
                string iValue = "";
                if (cellInfo.DefaultValue != null)
                {
                    iValue = cellInfo.DefaultValue;
                }
                else
                {
                    //ko có defaultValue xài default là 0
                    if (cellInfo.Controltype != null)
                    {
                        if (cellInfo.Controltype == "16")
                            iValue = "0";
                        else
                            iValue = "";
                    }
                    //Xài default theo cấu hình lưới
                    else
                    {
                        // Reached only when both DefaultValue and Controltype are null.
                        FarPoint.Win.Spread.CellType.ICellType iType = sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].CellType;
                        // A null cell type leaves the value empty.
                        if (iType != null)
                        {
                            if (iType.ToString() == "NumberCellType")
                                iValue = "0";
                            else
                                iValue = "";
                        }
                    }
                }
                // The value goes in through Text, unlike ClearCellNumberPL1, which writes Value.
                sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].Text = iValue;
                sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].Locked = true;
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        /// <summary>
        /// Applies the same choice of default as SetDefaultValueToTableCell to every template cell
        /// of one row, but writes only the text and leaves lock states as they are.
        /// </summary>
        private void SetDefaultValueToRow(SheetView sViewPL1, HTKKCMCRowInfo rowInfo, int idxRow)
        {
            try
            {
                foreach (HTKKCMCTableCellInfo cells in rowInfo.Cells)
                {
                    string iValue = "";
                    int idxCell = cells.CellTemplate.ColIndex - 1;
                    if (cells.DefaultValue != null) iValue = cells.DefaultValue;
                    else
                    {
                        if (cells.Controltype != null)
                        {
                            if (cells.Controltype == "16") iValue = "0";
                            else iValue = "";
                        }
                        else
                        {
                            FarPoint.Win.Spread.CellType.ICellType iType = sViewPL1.Cells[idxRow, idxCell].CellType;
                            if (iType.ToString() == "NumberCellType") iValue = "0";
                            else iValue = "";
                        }
                    }
                    sViewPL1.Cells[idxRow, idxCell].Text = iValue;
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        #endregion

        #region Xử lý combobox
        /// <summary>
        /// Loads goods (codes starting with "1", last field "1") from the "###"-separated XML
        /// catalog. The result is cached, and later calls return the first result whatever pathFile
        /// is.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string fileName = pathFile;
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;
                Dictionary<string, string[]> dicReturn = new Dictionary<string, string[]>();
                Dictionary<string, string> dicObj = new Dictionary<string, string>();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With XmlResolver set to null, Load does not fetch external DTDs or entities
                // referenced by the file.
                doc.XmlResolver = null;
                // A missing file returns null and leaves the caches empty, so the next call tries
                // again.
                if (!System.IO.File.Exists(fileName)) return null;
                doc.Load(fileName);
                // GetElementsByTagName finds "Cell" elements at any depth in document order, so
                // earlier cells win when codes or texts repeat.
                System.Xml.XmlNodeList xmlnll = doc.GetElementsByTagName("Cell");
                foreach (System.Xml.XmlNode xmnode in xmlnll)
                {
                    // A Cell without a "Value" attribute throws here. The catch logs it, and the
                    // method returns null with the caches unchanged.
                    string value = xmnode.Attributes["Value"].Value;
                    // "###" contains no regex metacharacters, so this is a plain split. Example:
                    // "a###1010###Name###u###65###1" gives six fields; code "1010" starts with "1"
                    // and the last field is "1", so key "1010" maps to "Name (65 %)".
                    string[] arrData = System.Text.RegularExpressions.Regex.Split(value, "###");
                    // The layout expected is [1] code, [2] name, [4] rate, with the last field as
                    // the active flag. Index 4 is read, so active rows need at least five fields.
                    if (arrData.Length > 2)
                    {
                        if (arrData[1].StartsWith("1") && arrData[arrData.Length - 1] == "1")
                        {
                            string key = arrData[1];
                            string value_1 = arrData[2].Trim();
                            string valueThueSuat = arrData[4].Trim();
                            if (!string.IsNullOrEmpty(valueThueSuat))
                            {
                                // The display text gets the rate appended. Example: "Beer" with
                                // rate 65 becomes "Beer (65 %)". That text is the key in
                                // dicDMThueDB, which the G-cell lookup uses.
                                value_1 = value_1 + " (" + valueThueSuat + " %)";
                            }
                            // dicObj maps code to text for the combo, and a repeated code keeps
                            // its first text.
                            if (!dicObj.ContainsKey(key)) dicObj.Add(key, value_1);
                            // When two codes share the same display text, the first one is kept as
                            // the lookup entry.
                            if (!dicReturn.ContainsKey(value_1)) dicReturn.Add(value_1, arrData);
                        }
                    }
                }
                // Both caches are replaced together, so the lookup table and the code list come
                // from the same read.
                this.dicDMThueDB = dicReturn;
                dicDMThueDBTmp = dicObj;
                return dicObj;
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); return null; }
        }
        /// <summary>
        /// Same goods catalog, built from one or more catalog sources. New-format sources are
        /// serialized config and data files; the others use the old XML layout. The first non-empty
        /// result is cached.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                // This shares dicDMThueDBTmp with GetDMThueTieuThuDB, so whichever goods loader
                // fills it first serves both.
                if (dicDMThueDBTmp.Count > 0) return dicDMThueDBTmp;
                HTKKDanhmuc.CatalogItem item;
                Dictionary<string, string[]> dicReturn = new Dictionary<string, string[]>();
                Dictionary<string, string> dicObj = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();

                // A null or empty list returns null and leaves the caches empty.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                // All sources add to the same two dictionaries, so across sources the first code
                // and the first display text win.
                foreach (var pathDm in pathDms)
                {
                    if (pathDm == null)
                        continue;
                    else if (pathDm.dmNew)
                    {
                        // A new-format source without a data path or an install path is skipped.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        // The saved data file is preferred and the install copy is used when it is
                        // missing. The old-format branch does the same.
                        var sPath = pathDm.pathSaveDataFile;
                        if (!System.IO.File.Exists(sPath))
                            sPath = pathDm.pathSaveInt;
                        // The config comes from sPath and the items from pathDataDm, and both are
                        // deserialized with HTKKSerializer. If the data file does not exist,
                        // ReadAllText throws and the call returns null.
                        string strConfig = System.IO.File.ReadAllText(sPath);
                        HTKKDanhmuc.dmconfig dm = serializer.Deserialize<HTKKDanhmuc.dmconfig>(strConfig);
                        string strDatadm = System.IO.File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc dmData = serializer.Deserialize<HTKKDanhmuc.danhmuc>(strDatadm);

                        // A source with no items or no config entries adds nothing, and the loop
                        // moves on to the next source.
                        if (dmData != null && dmData.items.Count > 0 && dm != null && dm.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> items = dmData.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                            // The first config entry whose type equals the data's type is used.
                            foreach (var item_1 in dm.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item_1.type) && item_1.type.Equals(dmData.type))
                                {
                                    dmcf = item_1;
                                    break;
                                }
                            }
                            // A source with no config entry matching its type stops the whole load
                            // and returns null, so the cache stays empty.
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0)
                                return null;
                            for (int i = 0; i < items.Count; i++)
                            {
                                item = items[i];
                                HTKKDanhmuc.CatalogItem item_data = item;
                                string[] arrData;
                                // An empty active list means every checked item is taken.
                                // Otherwise only ids listed as "~id~" are included.
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    // System.Convert.ToBoolean(string) accepts "true" or "false"
                                    // in any letter case and throws on other text. The outer catch
                                    // turns that into a null result for the whole load.
                                    if (!HTKKFormater.isNullString(item.check) && System.Convert.ToBoolean(item.check))
                                    {
                                        if(item.ma.StartsWith("1"))
                                        {
                                            // Built to match the old XML layout ([1] code, [2]
                                            // name, [3] unit, [4] rate, last field "1") so
                                            // CellEditchange_0 reads both formats the
                                            // same way.
                                            arrData = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            string key = arrData[1];
                                            string value_1 = arrData[2];
                                            if(!string.IsNullOrEmpty(item.thuesuat))
                                            {
                                                value_1 = value_1 + " (" + item.thuesuat + " %)";
                                            }
                                            // Parent entries are added before the item itself, so
                                            // the combo lists the parent first.
                                            GeneralFunctions.GetParentDanhMuc(ref dicObj, ref dicReturn, item.macha, dmData.items);
                                            if (!dicObj.ContainsKey(key)) dicObj.Add(key, value_1);
                                            if (!dicReturn.ContainsKey(value_1)) dicReturn.Add(value_1, arrData);
                                        }                                        
                                    }
                                }
                                else
                                {
                                    // The tildes keep ids whole. Example: active "~3~12~" contains
                                    // "~12~" but neither "~1~" nor "~2~".
                                    if (dmcf.active.IndexOf("~" + item.id + "~") > -1)
                                    {

                                        // This branch needs item.check to equal exactly "true".
                                        // The branch above accepts any value that parses as a
                                        // bool.
                                        if (item.ma.StartsWith("1") && "true".Equals(item.check))
                                        {
                                            arrData = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            string key = arrData[1];
                                            string value_1 = arrData[2];
                                            if (!string.IsNullOrEmpty(item.thuesuat))
                                            {
                                                value_1 = value_1 + " (" + item.thuesuat + " %)";
                                            }
                                            GeneralFunctions.GetParentDanhMuc(ref dicObj, ref dicReturn, item.macha, dmData.items);
                                            if (!dicObj.ContainsKey(key)) dicObj.Add(key, value_1);
                                            if (!dicReturn.ContainsKey(value_1)) dicReturn.Add(value_1, arrData);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old-format sources are read the same way as in GetDMThueTieuThuDB,
                        // preferring the saved file over the install copy.
                        var sPath = pathDm.pathSaveDataFileOld;
                        if (!System.IO.File.Exists(sPath))
                            sPath = pathDm.pathSaveIntOld;
                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        doc.XmlResolver = null;
                        // If neither old-format file exists, Load throws and the whole call
                        // returns null without filling the caches.
                        doc.Load(sPath);
                        System.Xml.XmlNodeList xmlnll = doc.GetElementsByTagName("Cell");
                        foreach (System.Xml.XmlNode xmnode in xmlnll)
                        {
                            string value = xmnode.Attributes["Value"].Value;
                            string[] arrData = System.Text.RegularExpressions.Regex.Split(value, "###");
                            if (arrData.Length > 2)
                            {
                                if (arrData[1].StartsWith("1") && arrData[arrData.Length - 1] == "1")
                                {
                                    string key = arrData[1];
                                    string value_1 = arrData[2].Trim();
                                    string valueThueSuat = arrData[4].Trim();
                                    if (!string.IsNullOrEmpty(valueThueSuat))
                                    {
                                        value_1 = value_1 + " (" + valueThueSuat + " %)";
                                    }
                                    if (!dicObj.ContainsKey(key)) dicObj.Add(key, value_1);
                                    if (!dicReturn.ContainsKey(value_1)) dicReturn.Add(value_1, arrData);
                                }
                            }
                        }
                    }
                }
                {
                    // The caches are set even when nothing was added. An empty result leaves Count
                    // at 0, so the next call loads again.
                    this.dicDMThueDB = dicReturn;
                    dicDMThueDBTmp = dicObj;
                }
                return dicObj;
            }
            catch (Exception ex) 
            { 
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); 
                return null; 
            }
        }
        /// <summary>
        /// Services catalog: codes start with "2". The display text has no rate suffix. It is
        /// cached the same way as the goods catalog.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDB(string pathFile)
        {
            try
            {
                string fileName = pathFile;
                // This follows the same cache rule as the goods loader but uses the separate
                // services caches.
                if (dicDichVuThueDBTmp.Count > 0) return dicDichVuThueDBTmp;
                Dictionary<string, string[]> dicReturn = new Dictionary<string, string[]>();
                Dictionary<string, string> dicObj = new Dictionary<string, string>();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                if (!System.IO.File.Exists(fileName)) return null;
                doc.Load(fileName);
                System.Xml.XmlNodeList xmlnll = doc.GetElementsByTagName("Cell");
                foreach (System.Xml.XmlNode xmnode in xmlnll)
                {
                    string value = xmnode.Attributes["Value"].Value;
                    string[] arrData = System.Text.RegularExpressions.Regex.Split(value, "###");
                    if (arrData.Length > 2)
                    {
                        // Services are the entries whose code starts with "2", and the same
                        // active-flag test applies.
                        if (arrData[1].StartsWith("2") && arrData[arrData.Length - 1] == "1")
                        {
                            string key = arrData[1];
                            // No rate suffix is added, so dicDichVuThueDB is keyed by the plain
                            // name that CellEditchange_0 looks up for table II.
                            string value_1 = arrData[2].Trim();

                            if (!dicObj.ContainsKey(key)) dicObj.Add(key, value_1);
                            if (!dicReturn.ContainsKey(value_1)) dicReturn.Add(value_1, arrData);
                        }
                    }
                }
                this.dicDichVuThueDB = dicReturn;
                this.dicDichVuThueDBTmp = dicObj;
                return dicObj;
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); return null; }
        }
        /// <summary>
        /// Services version of GetDMThueTieuThuDBNew. It follows the same rules, but keeps codes
        /// starting with "2" and adds no rate suffix.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                // This shares dicDichVuThueDBTmp with GetDichVuThueTieuThuDB, so whichever
                // services loader fills it first serves both.
                if (dicDichVuThueDBTmp.Count > 0) return dicDichVuThueDBTmp;
                HTKKDanhmuc.CatalogItem item;
                Dictionary<string, string[]> dicReturn = new Dictionary<string, string[]>();
                Dictionary<string, string> dicObj = new Dictionary<string, string>();
                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (var pathDm in pathDms)
                {
                    if (pathDm == null)
                        continue;
                    else if (pathDm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        var sPath = pathDm.pathSaveDataFile;
                        if (!System.IO.File.Exists(sPath))
                            sPath = pathDm.pathSaveInt;
                        string strConfig = System.IO.File.ReadAllText(sPath);
                        HTKKDanhmuc.dmconfig dm = serializer.Deserialize<HTKKDanhmuc.dmconfig>(strConfig);
                        string strDatadm = System.IO.File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc dmData = serializer.Deserialize<HTKKDanhmuc.danhmuc>(strDatadm);

                        if (dmData != null && dmData.items.Count > 0 && dm != null && dm.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> items = dmData.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                            foreach (var item_1 in dm.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item_1.type) && item_1.type.Equals(dmData.type))
                                {
                                    dmcf = item_1;
                                    break;
                                }
                            }
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0)
                                return null;
                            for (int i = 0; i < items.Count; i++)
                            {
                                item = items[i];
                                HTKKDanhmuc.CatalogItem item_data = item;
                                string[] arrData;
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    if (!HTKKFormater.isNullString(item.check) && System.Convert.ToBoolean(item.check))
                                    {
                                        if (item.ma.StartsWith("2"))
                                        {
                                            // The rate stays in field [4] even though the text has
                                            // no suffix, so CellEditchange_0 can still copy it to
                                            // AD for table II.
                                            arrData = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            string key = arrData[1];
                                            string value_1 = arrData[2];
                                            GeneralFunctions.GetParentDanhMuc(ref dicObj, ref dicReturn, item.macha, dmData.items);
                                            if (!dicObj.ContainsKey(key)) dicObj.Add(key, value_1);
                                            if (!dicReturn.ContainsKey(value_1)) dicReturn.Add(value_1, arrData);
                                        }
                                    }
                                }
                                else
                                {
                                    if (dmcf.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        if (item.ma.StartsWith("2") && "true".Equals(item.check))
                                        {
                                            arrData = new string[] { item.id, item.ma, item.ten, item.dvt, item.thuesuat, "0", "1" };
                                            string key = arrData[1];
                                            string value_1 = arrData[2];
                                            GeneralFunctions.GetParentDanhMuc(ref dicObj, ref dicReturn, item.macha, dmData.items);
                                            if (!dicObj.ContainsKey(key)) dicObj.Add(key, value_1);
                                            if (!dicReturn.ContainsKey(value_1)) dicReturn.Add(value_1, arrData);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        var sPath = pathDm.pathSaveDataFileOld;
                        if (!System.IO.File.Exists(sPath))
                            sPath = pathDm.pathSaveIntOld;
                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(sPath);
                        System.Xml.XmlNodeList xmlnll = doc.GetElementsByTagName("Cell");
                        foreach (System.Xml.XmlNode xmnode in xmlnll)
                        {
                            string value = xmnode.Attributes["Value"].Value;
                            string[] arrData = System.Text.RegularExpressions.Regex.Split(value, "###");
                            if (arrData.Length > 2)
                            {
                                if (arrData[1].StartsWith("2") && arrData[arrData.Length - 1] == "1")
                                {
                                    string key = arrData[1];
                                    string value_1 = arrData[2].Trim();
                                    if (!dicObj.ContainsKey(key)) dicObj.Add(key, value_1);
                                    if (!dicReturn.ContainsKey(value_1)) dicReturn.Add(value_1, arrData);
                                }
                            }
                        }
                    }
                }
                {
                    this.dicDichVuThueDB = dicReturn;
                    this.dicDichVuThueDBTmp = dicObj;
                }
                return dicObj;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Units keyed by their 1-based position in the file ("1", "2", ...). It is cached once
        /// loaded. A duplicate key cannot occur, but any load error returns null.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                // Once the cache is filled, it is returned whatever pathFile is.
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string> dicObj = new Dictionary<string, string>();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                // There is no existence check here. A file that does not exist makes Load throw,
                // and the catch returns null.
                doc.Load(pathFile);
                System.Xml.XmlNodeList xmlnll = doc.GetElementsByTagName("Item");
                int idx = 0;
                foreach (System.Xml.XmlNode xmnode in xmlnll)
                {
                    // The attribute name here is lowercase "value", unlike the "Value" read by the
                    // catalog loaders.
                    string value = xmnode.Attributes["value"].Value;
                    idx = idx + 1;
                    // Example: three Item nodes give keys "1", "2" and "3" in document order.
                    dicObj.Add(idx.ToString(), value);
                }
                this.dicDMDonVi = dicObj;
                return dicObj;
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); return null; }
        }
        #endregion

        #region Sau khi import dữ liệu
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // After an XML import, column G is set back to the display text for each imported code
            // in F, and then AR is refilled for the first two tables. Errors are logged and not
            // rethrown.
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                // The five names cover every table on sheet 0.
                string[] nameTable = new string[] { this.nameTable_01_TTDB_I, 
                    this.nameTable_01_TTDB_II, this.nameTable_01_TTDB_III_A, this.nameTable_01_TTDB_III_B,
                    this.nameTable_01_TTDB_III_C };
                string[] arrTextHangHoa = null;
                string[] arrValueHangHoa = null;
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                for (int idxName = 0; idxName < nameTable.Length; idxName++)
                {
                    // If a table is not found, tableInfo is null, reading Location throws, and the
                    // whole method ends through the catch.
                    HTKKCMCTableInfo tableInfo = sInfoTK.Tables.Find(table => table.TableName == nameTable[idxName]);
                    int idxBegin = tableInfo.Location.DataLocationTemplateRowStart;
                    int idxEnd = idxBegin + tableInfo.RowsValues.Count - 1;
                    FarPoint.Win.Spread.CellType.ComboBoxCellType ComboBoxCell = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                    // The editor of each table's first row supplies the item and value lists used
                    // for every row in that table.
                    ComboBoxCell = (FarPoint.Win.Spread.CellType.ComboBoxCellType)sViewTK.Cells[idxBegin - 1, HTKKFile.ColumnLettersToIndex("G") - 1].Editor;
                    // Items holds the display texts and ItemData the codes, at matching positions.
                    arrTextHangHoa = ComboBoxCell.Items;
                    arrValueHangHoa = ComboBoxCell.ItemData;
                    string textHHDV = string.Empty;
                    string valueHHDV = string.Empty;
                    Dictionary<string, string> dicHHDV = new Dictionary<string, string>();
                    // iRow is 1-based here and runs from the start row to the last stored row,
                    // hence "- 1" on each access.
                    for (int iRow = idxBegin; iRow <= idxEnd; iRow++)
                    {
                        valueHHDV = sViewTK.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("F") - 1].Text;
                        // Only cells whose type name is TaxComboBoxCellType get their G text
                        // rewritten.
                        FarPoint.Win.Spread.CellType.ICellType iType = sViewTK.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("G") - 1].CellType;
                        //Xử lý bỏ các ký tự giống nhau trùng trong combobox
                        if (iType.ToString() == "TaxComboBoxCellType")
                        {
                            // Example: ItemData ["A", "B", "C"] with F = "B" gives index 1, and G
                            // receives Items[1]. A code that is not in the list leaves G as
                            // imported.
                            List<string> listValueHHDV = new List<string>(arrValueHangHoa);
                            if (listValueHHDV.Contains(valueHHDV))
                            {
                                // IndexOf returns the first match, so a code listed twice takes
                                // its first text.
                                int iIndex = listValueHHDV.IndexOf(valueHHDV);
                                textHHDV = arrTextHangHoa[iIndex];
                                sViewTK.Cells[iRow - 1, HTKKFile.ColumnLettersToIndex("G") - 1].Text = textHHDV;
                            }
                        }
                    }
                }
                // This is the same AR refill as in AutoBindData_0, taken by position over the
                // first two tables.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                for (int i = 0; i < 2; i++)
                {
                   HTKKCMCTableInfo table = sInfo.Tables[i];
                      int idxRowBegin = table.Location.DataLocationTemplateRowStart;
                      for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                      {
                         SetMaTieuMuc(sViewTK, idxRowBegin + iRow);
                      }
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }
        /// <summary>
        /// After an Excel import, K = H − J is rebuilt for every row by calling the column J change
        /// handler. The loop stops before the last table.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];

                // Without appendix 1 nothing runs.
                if (sInfoPL1 != null)
                {
                    // xử lý riêng cho bảng index 0
                    for (int iTable = 0; iTable < sInfoPL1.Tables.Count - 1; iTable++)
                    {
                        // Each call writes K only when the row is at or above the last row of
                        // "01_1_TTDB_I", whichever table the row came from. An exception from
                        // CellChange_1 ends the whole loop, since the catch is outside it.
                        for (int iRow = 0; iRow < sInfoPL1.Tables[iTable].RowsValues.Count; iRow++)
                        {
                            // The row is passed 1-based (start + offset) and the column as the
                            // 1-based J, matching what a real cell event supplies.
                            CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sInfoPL1.Tables[iTable].Location.DataLocationTemplateRowStart + iRow, this.idxCol_J_PL1 + 1);
                        }
                    }

                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }
        #endregion

        #region Set mã tiểu mục chính
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // The active indices are 0-based, and the active sheet is not checked, so this
                // cell opens the template from any sheet whose click reaches here.
                int idxSelectedCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxSelectedRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int idxCurSheet = winFpSpread.ActiveSheetIndex;
                // Row 5, column 1 (0-based) is the cell that opens the revenue summary template.
                if (idxSelectedRow == 5 && idxSelectedCol == 1)
                {
                    ShowBangKe("BangKe_THDT_TTDB.xls");
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }
        /// <summary>
        /// Writes the sub-item code for the goods code in F into column AR. iRow is 1-based.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public void SetMaTieuMuc(FarPoint.Win.Spread.SheetView sView, int iRow)
        {
            try
            {
                int idxCol_F = HTKKFile.ColumnLettersToIndex("F");
                int idxCol_AR = HTKKFile.ColumnLettersToIndex("AR");
                // F's text is trimmed before the lookup, and an empty F is still passed on.
                string value = sView.Cells[iRow - 1, idxCol_F - 1].Text.Trim();
                // The lookup receives the trimmed code together with the fixed string "TTDB", and
                // whatever it returns is written into AR as the cell's Value.
                string maTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(value, "TTDB");
                sView.Cells[iRow - 1, idxCol_AR - 1].Value = maTieuMuc;
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }
        #endregion
    }
}
