using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.XPath;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps the catalog maps in instance fields between calls, so the loaders and the cell
    /// handlers must run on the same instance for the lookups in CellEditchange_0 to find anything.
    /// </summary>
    public class SpecialConsumptionTaxForm3
    {
        /// <summary>
        /// Row-number argument of SetNodeBackGroundPink for errors of the second level (no row number).
        /// </summary>
        private static class XmlFlagLoi { public const int LOI_CAP_2 = 0; }

        #region private variables
        /// <summary>
        /// Names of the sheet 0 tables, matched against TableName with List.Find. Find returns null
        /// when no table has the name, and the next member access then throws, which the catch
        /// blocks log and rethrow.
        /// </summary>
        private string nameTable_01_TTDB_I = "01_TTDB_I";
        private string nameTable_01_TTDB_II = "01_TTDB_II";
        private string nameTable_01_TTDB_III_A = "01_TTDB_III_A";
        private string nameTable_01_TTDB_III_B = "01_TTDB_III_B";
        private string nameTable_01_TTDB_III_C = "01_TTDB_III_C";
        /// <summary>
        /// Display text to full field array of the goods catalog, filled by GetDMThueTieuThuDB or
        /// GetDMThueTieuThuDBNew. CellEditchange_0 indexes it with the text shown in column G, so
        /// the key must equal that text exactly, including the " (rate %)" suffix the loaders
        /// append.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Code to display text of the goods catalog. The loaders return this map and also use it
        /// as their cache: as soon as it holds an entry they return it without reading any file,
        /// whatever path is passed.
        /// </summary>
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Display text to field array of the services catalog (codes starting with "2"), read by
        /// CellEditchange_0 for table II rows and filled by GetDichVuThueTieuThuDB or
        /// GetDichVuThueTieuThuDBNew.
        /// </summary>
        private Dictionary<string, string[]> dicDichVuThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Code to service name map returned by the service loaders and used as their cache in the
        /// same way as dicDMThueDBTmp.
        /// </summary>
        private Dictionary<string, string> dicDichVuThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Unit list from GetDMTTDBDonVi, keyed "1", "2", ... in document order of the Item
        /// elements; it also serves as that method's cache.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        #endregion

        #region private variables
        // các cell ở sheet 01-1/TTDB/TNĐN ////
        private string cellId_TieuMuc = "L_14";
        private string cellId_N34 = "N_34";

        // Format công thức tính
        private string formatFormulaCt6 = "V{0}/(1+AD{0}/100)";
        /// <summary>
        /// Formula for AN: AA times AD percent, rounded to whole units, minus AG. CellChange_0
        /// swaps the AA reference for the number shown in AA before formatting. With AA = 100000 on
        /// row 5, the cell gets ROUND(100000*(AD5/100),0)-AG5, and AD = 10 with AG = 2000 shows
        /// 8000.
        /// </summary>
        private string formatFormulaCt9 = "ROUND(AA{0}*(AD{0}/100),0)-AG{0}";

        //Format công thức tính Plus_01_1_TTDB
        private string fmlCt10_PL1 = "H{0}-J{0}";

        #endregion        

        #region get variables
        private int[] CellId_TieuMuc
        {
            // The ArrayCellId result is used as [column, row]: element 0 picks the column and
            // element 1 the row when indexing Cells. Both compare directly with the zero-based
            // ActiveColumnIndex and ActiveRowIndex in ButtonClick_0.
            get { return GeneralFunctions.ArrayCellId(cellId_TieuMuc); }
        }
        private int[] CellId_N34
        {
            get { return GeneralFunctions.ArrayCellId(cellId_N34); }
        }
        // cột F
        private int idxCol_F
        {
            get
            {
                // ColumnLettersToIndex gives the same numbering as CellTemplate.ColIndex, which
                // the code shifts by 1 before indexing Cells. Subtracting 1 here makes these
                // properties direct Cells column indexes, and the event handlers compare them with
                // iCol - 1.
                return HTKKFile.ColumnLettersToIndex("F") - 1;
            }
        }
        // cột G
        private int idxCol_G
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("G") - 1;
            }
        }
        // cột P
        private int idxCol_P
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("P") - 1;
            }
        }
        // cột S
        private int idxCol_S
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("S") - 1;
            }
        }
        // Cột V
        private int idxCol_V
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("V") - 1;
            }
        }
        // Cột AA
        private int idxCol_AA
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AA") - 1;
            }
        }
        // Cột AD
        private int idxCol_AD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AD") - 1;
            }
        }
        // Cột AG
        private int idxCol_AG
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AG") - 1;
            }
        }
        // Cột AN
        private int idxCol_AN
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AN") - 1;
            }
        }

        //cột C - Plus_01_1_TTDB
        private int idxCol_C_PL1
        {
            get
            {
                // The _PL1 properties index columns of table 01_1_TTDB_I on sheet 1 and are used
                // only with sheet 1. idxCol_F_PL1 and idxCol_G_PL1 return the same numbers as
                // idxCol_F and idxCol_G.
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }
        //cột D - Plus_01_1_TTDB
        private int idxCol_D_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }
        //cột E - Plus_01_1_TTDB
        private int idxCol_E_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("E") - 1;
            }
        }
        //cột F - Plus_01_1_TTDB
        private int idxCol_F_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("F") - 1;
            }
        }
        //cột G - Plus_01_1_TTDB
        private int idxCol_G_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("G") - 1;
            }
        }
        //cột H - Plus_01_1_TTDB
        private int idxCol_H_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("H") - 1;
            }
        }
        //cột I - Plus_01_1_TTDB
        private int idxCol_I_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("I") - 1;
            }
        }
        //cột J - Plus_01_1_TTDB
        private int idxCol_J_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("J") - 1;
            }
        }
        //cột K - Plus_01_1_TTDB
        private int idxCol_K_PL1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("K") - 1;
            }
        }
        #endregion

        #region public function sheet 01TT-DB/TNĐN
        /// <summary>
        /// Prepares sheet 0 after data is bound. It writes the period's TieuMucHachToanVal into L14
        /// and sets the lock state of S, V and AA from N34 without resetting values, because
        /// isBindData is true. It then opens or locks column P row by row, depending on whether the
        /// bound goods value in column G is empty.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                // Cell Tiêu mục
                sViewTK.Cells[CellId_TieuMuc[1], CellId_TieuMuc[0]].Text = PeriodInfo.TieuMucHachToanVal;
                // N34 is read before ClearAndLockCellTK because it decides whether the amount
                // columns end up locked (true) or open (false).
                bool isCheckN34 = ConvertHelpers.ConvertToBool(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                // Xử lý clear và lock các cell thuế .
                ClearAndLockCellTK(sViewTK, sInfoTK, true, isCheckN34);

                // Khóa hoặc mở cột P theo hàng hóa dịch vụ đã chọn
                for (int idxTable = 0; idxTable < sInfoTK.Tables.Count; idxTable++)
                {
                    HTKKCMCTableInfo tableInfoTK = sInfoTK.Tables[idxTable];
                    // The template row start is 1-based; minus 1 gives the Cells row of the
                    // table's first data row, so model row idxRow sits at sheet row
                    // idxDataRowStart + idxRow.
                    int idxDataRowStart = tableInfoTK.Location.DataLocationTemplateRowStart - 1;
                    for (int idxRow = 0; idxRow < tableInfoTK.RowsValues.Count; idxRow++)
                    {
                        for (int idxCell = 0; idxCell < tableInfoTK.RowsInfo.Cells.Count; idxCell++)
                        {
                            HTKKCMCTableCellInfo cellInfoTK = tableInfoTK.RowsInfo.Cells[idxCell];
                            // ColIndex is compared with the unshifted letter index because both
                            // use the same 1-based numbering; only the cell whose template sits in
                            // column G controls P.
                            if (cellInfoTK.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex("G")) // cột Hàng hóa dịch vụ G
                            {
                                // The test uses the bound model value in RowsValues rather than
                                // the sheet text: a row with a goods value keeps P open, and an
                                // empty one has P locked.
                                if (!HTKKFormater.isNullString(tableInfoTK.RowsValues[idxRow].RowValue[idxCell]))
                                    sViewTK.Cells[idxDataRowStart + idxRow, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = false; // cột P(Thuế suất)
                                else
                                    sViewTK.Cells[idxDataRowStart + idxRow, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true; // cột P(Thuế suất)
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo tableInfoTKI = sInfoTK.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == nameTable_01_TTDB_I; });
                HTKKCMCTableInfo tableInfoTKII = sInfoTK.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == nameTable_01_TTDB_II; });
                HTKKCMCTableInfo tableInfoTIIIA = sInfoTK.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == nameTable_01_TTDB_III_A; });
                HTKKCMCTableInfo tableInfoTIIIB = sInfoTK.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == nameTable_01_TTDB_III_B; });
                HTKKCMCTableInfo tableInfoTIIIC = sInfoTK.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == nameTable_01_TTDB_III_C; });
                // Each table's 1-based data range runs from its template start row for
                // RowsValues.Count rows. A start of 20 with 5 rows covers rows 20 to 24; an empty
                // table gives end = start - 1, so no row matches.
                int idxDataRowStartTKI = tableInfoTKI.Location.DataLocationTemplateRowStart;
                int idxDataRowEndTKI = idxDataRowStartTKI + tableInfoTKI.RowsValues.Count - 1;
                int idxDataRowStartTKII = tableInfoTKII.Location.DataLocationTemplateRowStart;
                int idxDataRowEndTKII = idxDataRowStartTKII + tableInfoTKII.RowsValues.Count - 1;
                int idxDataRowStartTIIIA = tableInfoTIIIA.Location.DataLocationTemplateRowStart;
                int idxDataRowEndTIIIA = idxDataRowStartTIIIA + tableInfoTIIIA.RowsValues.Count - 1;
                int idxDataRowStartTIIIB = tableInfoTIIIB.Location.DataLocationTemplateRowStart;
                int idxDataRowEndTIIIB = idxDataRowStartTIIIB + tableInfoTIIIB.RowsValues.Count - 1;
                int idxDataRowStartTIIIC = tableInfoTIIIC.Location.DataLocationTemplateRowStart;
                int idxDataRowEndTIIIC = idxDataRowStartTIIIC + tableInfoTIIIC.RowsValues.Count - 1;

                // Bắt sự kiện cột Hàng hóa dịch vụ
                if (iCol - 1 == idxCol_G)
                {

                    if ((iRow >= idxDataRowStartTKI && iRow <= idxDataRowEndTKI)
                        || (iRow >= idxDataRowStartTIIIA && iRow <= idxDataRowEndTIIIA)
                        || (iRow >= idxDataRowStartTIIIB && iRow <= idxDataRowEndTIIIB)
                        || (iRow >= idxDataRowStartTIIIC && iRow <= idxDataRowEndTIIIC))// bảng I, III
                    {
                        // Xóa đơn vị tính nếu xóa giá trị tại cột G
                        string nameHH = sViewTK.Cells[(int)iRow - 1, idxCol_G].Text;
                        if (HTKKFormater.isNullString(nameHH))
                        {
                            // An emptied G clears the code in F and the value in P and locks P
                            // again, so the row keeps nothing in P.
                            sViewTK.Cells[(int)iRow - 1, idxCol_F].ResetValue();
                            sViewTK.Cells[(int)iRow - 1, idxCol_P].ResetValue();
                            sViewTK.Cells[(int)iRow - 1, idxCol_P].Locked = true;
                            if (iRow >= idxDataRowStartTKI && iRow <= idxDataRowEndTKI)
                                sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = 0;
                        }
                        else
                        {
                            // The lookup key is the full text shown in G, including any " (rate
                            // %)" suffix the loader appended. A text missing from dicDMThueDB
                            // throws KeyNotFoundException, which the catch logs and rethrows.
                            string[] arr = dicDMThueDB[nameHH];
                            sViewTK.Cells[(int)iRow - 1, idxCol_G].Text = nameHH;
                            sViewTK.Cells[(int)iRow - 1, idxCol_F].Text = arr[1];

                            // Set giá trị cột P(Thuế suất);
                            sViewTK.Cells[(int)iRow - 1, idxCol_P].Locked = false;
                            // Field layout of the catalog arrays: field 1 is the code (to F),
                            // field 3 goes to P and field 4 to AD. In arrays built by the New
                            // loaders these are ma, dvt and thuesuat.
                            sViewTK.Cells[(int)iRow - 1, idxCol_P].Value = arr[3];
                            if (iRow >= idxDataRowStartTKI && iRow <= idxDataRowEndTKI)
                            {
                                // ConvertToDouble turns the catalog text into a number, so AD
                                // holds a numeric value for the AA and AN formulas that reference
                                // it.
                                sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = ConvertHelpers.ConvertToDouble(arr[4]);
                            }
                        }
                    }
                    else if (iRow >= idxDataRowStartTKII && iRow <= idxDataRowEndTKII)// bảng II
                    {
                        // Xóa đơn vị tính nếu xóa giá trị tại cột G
                        string nameDVDV = sViewTK.Cells[(int)iRow - 1, idxCol_G].Text;
                        // Table II rows have no P handling; an empty G clears F and sets AD to 0.
                        if (HTKKFormater.isNullString(nameDVDV))
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_F].ResetValue();
                            sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = 0;
                        }
                        else
                        {
                            // Services are looked up in dicDichVuThueDB, whose keys carry no rate
                            // suffix. Here F gets the code through Value rather than Text, unlike
                            // the goods branch.
                            string[] arr = dicDichVuThueDB[nameDVDV];
                            sViewTK.Cells[(int)iRow - 1, idxCol_F].Value = arr[1];
                            sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = ConvertHelpers.ConvertToDouble(arr[4]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region public function sheet 01-1 TTDB/TNĐN (PLus_01_1_TTDB)

        #region Xử lý ô nhập trên sheet Plus_01_1_TTDB
        /// <summary>
        /// Handles an edit on sheet 1. Typing into column K removes the formula that CellChange_1
        /// placed there (H - J), so K is no longer computed from H and J for that row.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                SheetView sViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfoTK = sInfoPL1.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == "01_1_TTDB_I"; });
                int idxDataRowStart = tableInfoTK.Location.DataLocationTemplateRowStart;
                int idxDataRowEnd = idxDataRowStart + tableInfoTK.RowsValues.Count - 1;
                // Bắt sự kiện cột K
                if (iCol - 1 == idxCol_K_PL1)
                {
                    sViewPL1.Cells[(int)iRow - 1, idxCol_K_PL1].ResetFormula();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        #region Change sheet PL1
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int indSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                if (indSheet == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                    HTKKCMCTableInfo tableInfoTKI = sInfoTK.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == nameTable_01_TTDB_I; });
                    HTKKCMCTableInfo tableInfoTKII = sInfoTK.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == nameTable_01_TTDB_II; });

                    int idxDataRowStartTKI = tableInfoTKI.Location.DataLocationTemplateRowStart;
                    int idxDataRowEndTKI = idxDataRowStartTKI + tableInfoTKI.RowsValues.Count - 1;
                    int idxDataRowStartTKII = tableInfoTKII.Location.DataLocationTemplateRowStart;
                    int idxDataRowEndTKII = idxDataRowStartTKII + tableInfoTKII.RowsValues.Count - 1;
                    bool isCheckN34 = Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                    if (isCheckN34 == false)
                    {
                        // tmpFormula starts as the unmodified formatFormulaCt9 on each call, since
                        // string Replace returns a new string and never alters the field.
                        string tmpFormula = formatFormulaCt9;
                        if (iCol == idxCol_V + 1 && ((iRow >= idxDataRowStartTKI && iRow <= idxDataRowEndTKI) || (iRow >= idxDataRowStartTKII && iRow <= idxDataRowEndTKII)))
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_AA].Formula = string.Format(formatFormulaCt6, iRow);
                            // AA's displayed text is turned into a plain number: dots are removed
                            // first, then the comma becomes the decimal point, so "1.234,5"
                            // becomes "1234.5". Swapping the two Replace calls would drop the
                            // decimal point.
                            string tmp = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            // Only the AA reference is replaced by that number; AD and AG stay
                            // cell references. AN therefore follows later changes to AD and AG,
                            // but a new AA value reaches it only when one of these branches runs
                            // again.
                            tmpFormula = tmpFormula.Replace("AA{0}", tmp);
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(tmpFormula, iRow);
                        }
                        else if (iCol == idxCol_AA + 1 && ((iRow >= idxDataRowStartTKI && iRow <= idxDataRowEndTKI) || (iRow >= idxDataRowStartTKII && iRow <= idxDataRowEndTKII)))
                        {
                            // AA was typed by hand, so the formula the V branch put there is
                            // removed before its text is inlined into AN.
                            sViewTK.Cells[(int)iRow - 1, idxCol_AA].ResetFormula();
                            string tmp = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            tmpFormula = tmpFormula.Replace("AA{0}", tmp);
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(tmpFormula, iRow);
                        }
                        else if (iCol == idxCol_AG + 1 && ((iRow >= idxDataRowStartTKI && iRow <= idxDataRowEndTKI) || (iRow >= idxDataRowStartTKII && iRow <= idxDataRowEndTKII)))
                        {
                            string tmp = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            tmpFormula = tmpFormula.Replace("AA{0}", tmp);
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(tmpFormula, iRow);
                        }
                    }
                    else
                    {
                        // With N34 true the amounts are locked, so only an AG change triggers a
                        // new AN formula, built from AA's current text in the same way.
                        if (iCol == idxCol_AG + 1 && ((iRow >= idxDataRowStartTKI && iRow <= idxDataRowEndTKI) || (iRow >= idxDataRowStartTKII && iRow <= idxDataRowEndTKII)))
                        {
                            string tmpFormula = formatFormulaCt9;
                            string tmp = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");
                            tmpFormula = tmpFormula.Replace("AA{0}", tmp);
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(tmpFormula, iRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Xử lý cell ô nhập CellChange_1
        /// <summary>
        /// Sets K = H - J (fmlCt10_PL1) on sheet 1 whenever H or J changes on a row up to the last
        /// data row of 01_1_TTDB_I, so row 12 gets "H12-J12". FinishImportExcel calls this with
        /// column J to rebuild K on every imported row.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfoTK = sInfoPL1.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == "01_1_TTDB_I"; });
                int idxDataRowStart = tableInfoTK.Location.DataLocationTemplateRowStart;
                int idxDataRowEnd = idxDataRowStart + tableInfoTK.RowsValues.Count - 1;
                if ((iCol - 1 == idxCol_H_PL1 || iCol - 1 == idxCol_J_PL1) && iRow <= idxDataRowEnd)
                {
                    sViewPL1.Cells[(int)iRow - 1, idxCol_K_PL1].Formula = string.Format(fmlCt10_PL1, iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #endregion

        // Mở file bảng kê mẫu từ thư mục template
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied to the user's temp folder, overwriting any earlier copy
                // there, and the copy is opened with Process.Start, so the opened file is the copy
                // rather than the template itself.
                string pathTemp = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, pathTemp, true);
                Process.Start(pathTemp);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure in copying or opening is logged and reported with message "0433",
                // and is not rethrown to the click handler.
                frmMessage f = new frmMessage("0433", "3", "", "Thông báo");
                f.ShowDialog();
            }
        }

        #region Sự kiện click button trên Sheet 01 TT-DB/TNĐN thêm bảng kê khấu trừ
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int actColIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int actRowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                int indSheet = winFpSpread.ActiveSheetIndex;
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                // click vào link DownLoad bảng kê mẫu số 01-1/BKHTĐ
                if (actRowIndex == 2 && actColIndex == 1) // bảng kê 01-1 Bổ sung thuế TTĐB khấu trừ
                {
                    ShowBangKe("Bangkekhautru_01TTDB.xls");
                }
                //Sự kiện check trên sheet 01: thông báo sửa, xóa dữ liệu
                if (indSheet == 0 && actRowIndex == CellId_N34[1] && actColIndex == CellId_N34[0])
                {
                    bool isCheckN34 = Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                    if (isCheckN34)
                    {
                        // message sửa số liệu trên sheet sheet 01 TTDB
                        frmMessage f = new frmMessage("0394", "5", "1", "Thông báo");
                        f.ShowDialog();
                        // Confirming resets sheet 0: isBindData false with N34 true makes
                        // ClearAndLockCellTK write defaults and lock. If sheet 1's info exists,
                        // its number cells are reset too.
                        if (f.Yes)
                        {
                            ClearAndLockCellTK(sViewTK, sInfoTK, false, isCheckN34);
                            if (ToKhaiInfo.SheetInfos[1] != null)
                            {
                                SheetView sViewPL1 = winFpSpread.Sheets[1];
                                ClearCellNumberPL1(sViewPL1, ToKhaiInfo.SheetInfos[1]);
                            }
                        }
                        else
                        {
                            // Declining sets N34 back to false and leaves all amounts and lock
                            // states as they were.
                            sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value = false;
                        }
                    }
                    else
                    {
                        // With N34 false, ClearAndLockCellTK writes no defaults and only unlocks
                        // S, V and AA.
                        ClearAndLockCellTK(sViewTK, sInfoTK, false, isCheckN34);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Sự kiện click button trên Sheet 01-1 TT-DB/TNĐN thêm bảng kê khấu trừ PL1
        /// <summary>
        /// Sheet 1 click handler: only the link at row 2, column 1 of the active sheet is handled,
        /// opening the same deduction list template as sheet 0.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int actColIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int actRowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                int indSheet = winFpSpread.ActiveSheetIndex;

                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                // click vào link down load bản kê mẫu số 01/BKHTĐ
                if (actRowIndex == 2 && actColIndex == 1)
                {
                    ShowBangKe("Bangkekhautru_01TTDB.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #endregion

        #region Validate tờ khai trung ương & địa phương
        /// <summary>
        /// Runs both sheet validators, then folds in the per-tab warning levels in levelWarning
        /// (key = tab index), returning false if any check failed. Validate_0 and Validate_1 must
        /// run first: the result is read from the tab colours they set, and the level-1 branch
        /// depends on the colour they left.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {
                bool returnValue = true;
                // call function validate sheet 01
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // A pink tab 0 or tab 1 from Validate_0 and Validate_1 makes the result invalid.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                    returnValue = false;

                //Xử lý báo lỗi mức cấp 1 hoặc mức cấp 3
                foreach (var item in levelWarning)
                {
                    // Tabs are processed in dictionary order. A tab coloured pink by a validator
                    // and listed with level 0 turns white, but returnValue stays false because the
                    // pink test above already set it.
                    int tabIndex = item.Key;
                    int leverWarning = item.Value;
                    // Level 2 colours the tab pink and returns false. Level 1 on a white tab
                    // turns it yellow and returns false too. Level 1 on a coloured tab keeps its
                    // colour, and any other level resets the tab to white.
                    if (leverWarning == 2)
                    {
                        returnValue = false;
                        winFpSpread.TabStrip[tabIndex].BackColor = System.Drawing.Color.Pink;
                    }
                    else if (leverWarning == 1 && winFpSpread.TabStrip[tabIndex].BackColor == System.Drawing.Color.White)
                    {
                        returnValue = false;
                        winFpSpread.TabStrip[tabIndex].BackColor = System.Drawing.Color.Yellow;
                    }
                    else
                    {
                        if (leverWarning != 1) winFpSpread.TabStrip[tabIndex].BackColor = System.Drawing.Color.White;
                    }
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 0. First it compares the deduction total with CT43 and CT50, only when
        /// sheet 1 exists. Then it checks each model row of every table, marking cells pink with a
        /// message or clearing marks from cells that now pass. Any mark sets level 2, which colours
        /// tab 0 pink at the end; otherwise the tab turns white.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                int level = 0;
                bool flagCt17 = false;
                // Message texts are taken with HTKKFile.GetMessage from cells E_16, E_17, E_18,
                // E_20 and E_28 of sheet 0, each passed through ArrayCellId like the other cell
                // ids.
                string strDinhDangNhapDuLieu = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_16"));
                string strDinhDangNgayThang = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_17"));
                string strSoThueTTDB = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_18"));
                string strThueDuocKtruLonHon = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_20"));
                string strPhaiNhapThueTTDB = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_28"));

                bool isCheckN34 = Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);

                // The deduction total cell is found by its XML path. Its mark is cleared first, so
                // it is pink only when one of the two checks below fails on this run.
                HTKKCMCCellInfo scellCTONotNull = sInfoTK.StaticCells.Find(delegate (HTKKCMCCellInfo obj) { return obj.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietThueTTDB/tongThueKTru"); });
                HTKKFile.RemoveValidateBackGround(sViewTK, scellCTONotNull.CellTemplate.RowIndex - 1, scellCTONotNull.CellTemplate.ColIndex - 1);

                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    // CT43 and CT50 are read from fixed Cells rows 14 and 15 of column AI, not
                    // through the sheet model.
                    object cellCt43 = sViewTK.Cells[14, HTKKFile.ColumnLettersToIndex("AI") - 1].Value;
                    object cellCt50 = sViewTK.Cells[15, HTKKFile.ColumnLettersToIndex("AI") - 1].Value;
                    // CT 43 > 0 && CT50 = 0 
                    if (ConvertHelpers.ToNumber(cellCt43, ".") > 0 && ConvertHelpers.ToNumber(cellCt50, ".") <= 0)
                    {
                        // CT43 above 0 with CT50 at or below 0 gets message E_31; any other case
                        // where CT43 exceeds CT50 gets E_30. CT43 = 500 with CT50 = 0 gives E_31,
                        // CT43 = 500 with CT50 = 300 gives E_30, and CT43 = 300 with CT50 = 500
                        // leaves the cell clear.
                        HTKKFile.SetNodeBackGroundPink(sViewTK, scellCTONotNull.CellTemplate.RowIndex - 1, scellCTONotNull.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_31")), XmlFlagLoi.LOI_CAP_2);
                        level = 2;// << CHECK BIND ERROR COLOR
                    }
                    // CT 43 > CT50
                    else if (ConvertHelpers.ToNumber(cellCt43, ".") > ConvertHelpers.ToNumber(cellCt50, "."))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, scellCTONotNull.CellTemplate.RowIndex - 1, scellCTONotNull.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_30")), XmlFlagLoi.LOI_CAP_2);
                        level = 2;// << CHECK BIND ERROR COLOR
                    }
                }

                // The row count comes from RowsValues.Count of the model while values are read
                // from the sheet, so the sheet must show as many data rows as the model holds.
                for (int idxTable = 0; idxTable < sInfoTK.Tables.Count; idxTable++)
                {
                    HTKKCMCTableInfo tableInfo = sInfoTK.Tables[idxTable];
                    int idxDataRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string[] rowValue = new string[tableInfo.RowsInfo.Cells.Count];
                    for (int idxRow = 0; idxRow < tableInfo.RowsValues.Count; idxRow++)
                    {
                        if (sInfoTK.Tables[idxTable].TableName == nameTable_01_TTDB_I
                            || sInfoTK.Tables[idxTable].TableName == nameTable_01_TTDB_II)
                        {
                            #region get Value of Cell
                            rowValue[3] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_G].Value); // hàng hóa 
                            rowValue[5] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_P].Value); // thuế xuất thuế
                            rowValue[8] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_S].Value); // Số lượng hàng                      
                            rowValue[9] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_V].Value); // Thành tiền hàng                      
                            rowValue[10] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_AA].Value);// Số thuế TTĐB                   
                            rowValue[11] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_AD].Value);// Thuế suất thuế TTĐB                  
                            rowValue[12] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_AG].Value);// CT20                     
                            rowValue[14] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_AN].Value);// CT23 
                            #endregion
                            // GeneralFunctions.HaveToValidateRow decides from the row template and
                            // these values whether the row is checked. When it is not, the marks
                            // on V, AA and AG are removed.
                            bool isHaveToValidateRow = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rowValue);
                            if (!isHaveToValidateRow)
                            {
                                HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_V);
                                HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_AA);
                                HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_AG);
                            }
                            else
                            {
                                // CT3
                                if (string.IsNullOrEmpty(rowValue[3]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxDataRowStart + idxRow, idxCol_G, strPhaiNhapThueTTDB, XmlFlagLoi.LOI_CAP_2);
                                    level = 2;// << CHECK BIND ERROR COLOR
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_G);
                                }

                                if (sInfoTK.Tables[idxTable].TableName == nameTable_01_TTDB_I && !string.IsNullOrEmpty(rowValue[3]))
                                {
                                    string hhdv = rowValue[3] + rowValue[5];
                                    // Count is the LINQ extension with a predicate, so the whole
                                    // table is scanned for every row; the count includes the row
                                    // itself, hence the test against 1.
                                    int ctRep = tableInfo.RowsValues.Count(delegate (HTKKCMCRowValue p) { return (p.RowValue[3] + p.RowValue[5]) == hhdv; });
                                    if (ctRep > 1)
                                    {
                                        XMLMessage msg = new XMLMessage("../Project/Message.xml");
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, idxDataRowStart + idxRow, idxCol_G, msg.GetMessage("0261"), XmlFlagLoi.LOI_CAP_2);
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_G);
                                    }
                                }
                                // CT9
                                if (!isCheckN34)
                                {
                                    // A V value equal to the template default for slot 9 counts as
                                    // not entered; the row is marked with the E_16 message when
                                    // goods are chosen.
                                    if (!string.IsNullOrEmpty(rowValue[3]) && rowValue[9] == tableInfo.RowsInfo.Cells[9].DefaultValue)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, idxDataRowStart + idxRow, idxCol_V, strDinhDangNhapDuLieu, XmlFlagLoi.LOI_CAP_2);
                                        level = 2;// << CHECK BIND ERROR COLOR
                                    }
                                    else HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_V);
                                    // With N34 clear, an AA of "0" is flagged. flagCt17 then stops
                                    // the later AA>=V check from overwriting or clearing that
                                    // mark. The flag is reset for each row, so it only affects
                                    // the row where it was set.
                                    flagCt17 = false;
                                    if (!string.IsNullOrEmpty(rowValue[3]) && rowValue[10] == "0")
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, idxDataRowStart + idxRow, idxCol_AA, strDinhDangNgayThang, XmlFlagLoi.LOI_CAP_2);
                                        level = 2;
                                        flagCt17 = true;
                                    }
                                    else HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_AA);
                                }
                                else
                                {
                                    // With N34 set, V and AA are locked and reset, so their marks
                                    // are removed instead of checked.
                                    HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_V);
                                    HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_AA);
                                }
                                // CT20
                                double CT20 = Convert.ToDouble(rowValue[14]);
                                if (CT20 < 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxDataRowStart + idxRow, idxCol_AG, strThueDuocKtruLonHon, XmlFlagLoi.LOI_CAP_2);
                                    level = 2;// << CHECK BIND ERROR COLOR
                                }
                                else HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_AG);
                                // CT17 CT9
                                double ctS = Convert.ToDouble(rowValue[9]);
                                // V and AA are compared as numbers. With goods chosen and N34
                                // clear, AA >= V is an error (E_18): V = 100000 with AA = 100000
                                // is marked, while AA = 90909 passes.
                                double ctT = Convert.ToDouble(rowValue[10]);
                                // flagCt17 keeps the earlier "0" mark on AA: such a row skips both
                                // this check and the removal below.
                                if (!string.IsNullOrEmpty(rowValue[3]) && ctT >= ctS && !isCheckN34 && !flagCt17)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxDataRowStart + idxRow, idxCol_AA, strSoThueTTDB, XmlFlagLoi.LOI_CAP_2);
                                    level = 2;// << CHECK BIND ERROR COLOR
                                }
                                else if (!flagCt17) HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_AA);
                            }
                        }
                        else
                        {
                            #region get Value of Cell
                            rowValue[3] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_G].Value); // hàng hóa 
                            rowValue[5] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_P].Value); // thuế xuất thuế
                            rowValue[8] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_S].Value); // Số lượng hàng
                            rowValue[9] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxDataRowStart + idxRow, idxCol_V].Value); // Thành tiền hàng                                                               
                            #endregion
                            bool isHaveToValidateRow = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rowValue);
                            if (!isHaveToValidateRow)
                            {
                                HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_G);
                            }
                            else
                            {
                                // CT3
                                if (string.IsNullOrEmpty(rowValue[3]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxDataRowStart + idxRow, idxCol_G, strPhaiNhapThueTTDB, XmlFlagLoi.LOI_CAP_2);
                                    level = 2;// << CHECK BIND ERROR COLOR
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_G);
                                }
                                if (!string.IsNullOrEmpty(rowValue[3]))
                                {
                                    string hhdv = rowValue[3] + rowValue[5];
                                    int ctRep = tableInfo.RowsValues.Count(delegate (HTKKCMCRowValue p) { return (p.RowValue[3] + p.RowValue[5]) == hhdv; });
                                    if (ctRep > 1)
                                    {
                                        XMLMessage msg = new XMLMessage("../Project/Message.xml");
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, idxDataRowStart + idxRow, idxCol_G, msg.GetMessage("0261"), XmlFlagLoi.LOI_CAP_2);
                                        level = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sViewTK, idxDataRowStart + idxRow, idxCol_G);
                                    }
                                }
                            }
                        }
                    }
                }
                //Set màu cho tab
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 1: each row of table 01_1_TTDB_I for required fields and invoice date, then
        /// the tong_ct7 total against tong_ct10. Marks and level work as in Validate_0, and tab 1
        /// is coloured from the level. The row and total checks are skipped when sheet 1's info or
        /// table is missing, but Sheets[1] is still read.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int level = 0;
                SheetView sViewTK = winFpSpread.Sheets[0];
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];

                // Two messages come from codes "0071" and "0112"; the others come from cells E_21,
                // E_24, E_25 and E_26 of sheet 1.
                string strDinhDangNgayNhap = HTKKFile.GetMessage("0071");
                string strNhapHopLe = HTKKFile.GetMessage("0112");
                string checkNgaydiadanh = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_21"));
                string strCt10CkLonHon = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_24"));
                string strThueNLMuaOnLonHon = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_25"));
                string strUncheckPLS1 = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_26"));

                HTKKCMCTableInfo tableInfoPL1 = null;
                if (sInfoPL1 != null)
                    tableInfoPL1 = sInfoPL1.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == "01_1_TTDB_I"; });
                if (tableInfoPL1 != null)
                {

                    int idxDataRowStart = tableInfoPL1.Location.DataLocationTemplateRowStart - 1;
                    // The buffer is shared by all rows. Slots 1 to 6, 8 and 9 are overwritten on
                    // each row, and slot 7 is not filled here.
                    string[] rowValue = new string[tableInfoPL1.RowsInfo.Cells.Count];
                    for (int idxRow = 0; idxRow < tableInfoPL1.RowsValues.Count; idxRow++)
                    {
                        #region get Value of Cell
                        rowValue[1] = sViewPL1.Cells[idxDataRowStart + idxRow, idxCol_C_PL1].Text;// < SỐ CHỨNG TỪ
                        rowValue[2] = sViewPL1.Cells[idxDataRowStart + idxRow, idxCol_D_PL1].Text;// < KÝ HIỆU HÓA ĐƠN
                        rowValue[3] = sViewPL1.Cells[idxDataRowStart + idxRow, idxCol_E_PL1].Text; //Ngày phát hành hóa đơn
                        rowValue[4] = sViewPL1.Cells[idxDataRowStart + idxRow, idxCol_F_PL1].Text;//CỬA HÀNG, BÁN HÀNG 
                        rowValue[5] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxDataRowStart + idxRow, idxCol_G_PL1].Value);// CK10
                        rowValue[6] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxDataRowStart + idxRow, idxCol_H_PL1].Value);// CK11
                        rowValue[8] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxDataRowStart + idxRow, idxCol_J_PL1].Value);// CT9
                        rowValue[9] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxDataRowStart + idxRow, idxCol_K_PL1].Value);// CT10

                        #endregion
                        // Rows that HaveToValidateRow rejects lose the marks on E to H; C and D
                        // keep theirs.
                        bool isHaveToValidateRow = GeneralFunctions.HaveToValidateRow(tableInfoPL1.RowsInfo, rowValue);
                        if (!isHaveToValidateRow)
                        {
                            HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_E_PL1);
                            HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_F_PL1);
                            HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_G_PL1);
                            HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_H_PL1);
                        }
                        else
                        {
                            // Each of the eight values is stripped of commas, dots and zeros, and
                            // the remainders are joined. An empty result means the row holds only
                            // blanks and zeros: "0", "0,00" and "" all vanish, while "1.000"
                            // leaves "1".
                            string strKT = (rowValue[1].Replace(",", "").Replace(".", "").Replace("0", "") + rowValue[2].Replace(",", "").Replace(".", "").Replace("0", "")
                                + rowValue[3].Replace(",", "").Replace(".", "").Replace("0", "") + rowValue[4].Replace(",", "").Replace(".", "").Replace("0", "")
                                + rowValue[5].Replace(",", "").Replace(".", "").Replace("0", "") + rowValue[6].Replace(",", "").Replace(".", "").Replace("0", "")
                                + rowValue[8].Replace(",", "").Replace(".", "").Replace("0", "") + rowValue[9].Replace(",", "").Replace(".", "").Replace("0", ""));
                            if (string.IsNullOrEmpty(strKT))
                            {
                                HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_C_PL1);
                                HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_D_PL1);
                                HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_E_PL1);
                                HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_F_PL1);
                                HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_G_PL1);
                                HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_H_PL1);
                                // break ends the whole row loop, not just this row. After the
                                // marks on C to H are cleared here, later rows are not checked and
                                // keep whatever marks they had.
                                break;
                            }
                            // The first data row (idxRow 0) is exempt from every required-field
                            // check below; only its date, when filled, is checked.
                            if (HTKKFormater.isNullString(rowValue[1]) && idxRow > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxDataRowStart + idxRow, idxCol_C_PL1, checkNgaydiadanh, XmlFlagLoi.LOI_CAP_2);
                                level = 2;// << CHECK BIND ERROR COLOR
                            }
                            else HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_C_PL1);
                            if (HTKKFormater.isNullString(rowValue[2]) && idxRow > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxDataRowStart + idxRow, idxCol_D_PL1, checkNgaydiadanh, XmlFlagLoi.LOI_CAP_2);
                                level = 2;// << CHECK BIND ERROR COLOR
                            }
                            else HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_D_PL1);
                            if (!string.IsNullOrEmpty(rowValue[3]))// CT10
                            {
                                DateTime dt;
                                // The invoice date must match dd/MM/yyyy exactly under the
                                // invariant culture; any other form gets message "0071".
                                if (DateTime.TryParseExact(rowValue[3], "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                                {
                                    // Periods are compared as month counts, 12 * year + month.
                                    // With Nam Y and Thang 3 the period is 12Y + 3; an invoice in
                                    // month 4 of Y gives 12Y + 4, which is later and is marked
                                    // with "0112", while any month of Y - 1 passes.
                                    int timeKTru = 12 * ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) + ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);// CT3
                                    int timeHDon = 12 * dt.Year + dt.Month;// CT10
                                    if (timeHDon > timeKTru)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewPL1, idxDataRowStart + idxRow, idxCol_E_PL1, strNhapHopLe, XmlFlagLoi.LOI_CAP_2);
                                        level = 2;// << CHECK BIND ERROR COLOR
                                    }
                                    else HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_E_PL1);
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewPL1, idxDataRowStart + idxRow, idxCol_E_PL1, strDinhDangNgayNhap, XmlFlagLoi.LOI_CAP_2);
                                    level = 2;// << CHECK BIND ERROR COLOR
                                }
                            }
                            else
                            {
                                // An empty date is an error only after the first row; for row 0,
                                // no mark is set or removed here.
                                if (idxRow > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewPL1, idxDataRowStart + idxRow, idxCol_E_PL1, checkNgaydiadanh, XmlFlagLoi.LOI_CAP_2);
                                    level = 2;// << CHECK BIND ERROR COLOR
                                }
                            }
                            if (string.IsNullOrEmpty(rowValue[4]) && idxRow > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxDataRowStart + idxRow, idxCol_F_PL1, checkNgaydiadanh, XmlFlagLoi.LOI_CAP_2);
                                level = 2;// << CHECK BIND ERROR COLOR
                            }
                            else HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_F_PL1);
                            if ((string.IsNullOrEmpty(rowValue[5]) || Convert.ToDouble(rowValue[5]) == 0) && idxRow > 0)// CT1 CT11
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxDataRowStart + idxRow, idxCol_G_PL1, checkNgaydiadanh, XmlFlagLoi.LOI_CAP_2);
                                level = 2;// << CHECK BIND ERROR COLOR
                            }
                            else HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_G_PL1);
                            if ((string.IsNullOrEmpty(rowValue[6]) || Convert.ToDouble(rowValue[6]) == 0) && idxRow > 0)// CT2 CT11
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxDataRowStart + idxRow, idxCol_H_PL1, checkNgaydiadanh, XmlFlagLoi.LOI_CAP_2);
                                level = 2;// << CHECK BIND ERROR COLOR
                            }
                            else HTKKFile.RemoveValidate(sViewPL1, idxDataRowStart + idxRow, idxCol_H_PL1);
                        }
                    }
                }
                // The totals are found by XML path; a missing sheet info or cell leaves the value
                // at 0 through the null checks below.
                HTKKCMCCellInfo scell10_PL1 = (sInfoPL1 != null) ? sInfoPL1.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == "Pluc_01_1_TTDB/TTinThueNLMVao/tong_ct10"; }) : null;//CT37 PL1PL2
                HTKKCMCCellInfo scell7_PL1 = (sInfoPL1 != null) ? sInfoPL1.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == "Pluc_01_1_TTDB/TTinThueNLDuocKTru/tong_ct7"; }) : null;//CT120 PL1PL2
                HTKKCMCCellInfo scellCTONotNull = (sInfoTK != null) ? sInfoTK.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietThueTTDB/tongThueKTru"; }) : null;
                double ct10_PL1 = (scell10_PL1 != null) ? Convert.ToDouble(sViewPL1.Cells[scell10_PL1.CellTemplate.RowIndex - 1, scell10_PL1.CellTemplate.ColIndex - 1].Value) : 0;
                double ct7_PL1 = (scell7_PL1 != null) ? Convert.ToDouble(sViewPL1.Cells[scell7_PL1.CellTemplate.RowIndex - 1, scell7_PL1.CellTemplate.ColIndex - 1].Value) : 0;
                double ctONotNull = (scellCTONotNull != null) ? Convert.ToDouble(sViewTK.Cells[scellCTONotNull.CellTemplate.RowIndex - 1, scellCTONotNull.CellTemplate.ColIndex - 1].Value) : 0;
                if (scell7_PL1 != null)
                {
                    // A tong_ct7 above tong_ct10 is marked with E_24 on the ct7 cell: 50 against
                    // 40 fails, and 40 against 40 passes. The mark is set or removed only when the
                    // ct7 cell exists.
                    if (ct7_PL1 > ct10_PL1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL1, scell7_PL1.CellTemplate.RowIndex - 1, scell7_PL1.CellTemplate.ColIndex - 1, strCt10CkLonHon, XmlFlagLoi.LOI_CAP_2);
                        level = 2;// << CHECK BIND ERROR COLOR
                    }
                    else HTKKFile.RemoveValidateBackGround(sViewPL1, scell7_PL1.CellTemplate.RowIndex - 1, scell7_PL1.CellTemplate.ColIndex - 1);
                }
                //Set màu cho tab
                if (level == 2)
                    sViewPL1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sViewPL1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sViewPL1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Xử lý clear, lock các ô thuế Trung ương
        // Xử lý start up lock các cell trung ương
        private void ClearAndLockCellTK(SheetView sViewTK, HTKKCMCSheetInfo sInfoTK, bool isBindData, bool isCheckN34)
        {
            try
            {
                List<int> lstColTKI = new List<int>() { idxCol_S, idxCol_V, idxCol_AA, idxCol_AD };
                // bảng TKI
                HTKKCMCTableInfo tableInfoTKI = sInfoTK.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == "01_TTDB_I"; });
                int idxDataRowStartTKI = tableInfoTKI.Location.DataLocationTemplateRowStart - 1;
                // set default value
                for (int idxRow = 0; idxRow < tableInfoTKI.RowsValues.Count; idxRow++)
                {
                    for (int idxCell = 0; idxCell < tableInfoTKI.RowsInfo.Cells.Count; idxCell++)
                    {
                        HTKKCMCTableCellInfo cellInfo = tableInfoTKI.RowsInfo.Cells[idxCell];
                        // Columns are matched through the template's ColIndex - 1, the same
                        // zero-based numbers the idxCol properties return.
                        if (lstColTKI.Contains(cellInfo.CellTemplate.ColIndex - 1))
                        {
                            if (isBindData == false && isCheckN34 == true)
                            {
                                SetDefaultValueToTableCell(sViewTK, cellInfo, (idxDataRowStartTKI + idxRow));
                            }
                            // bảng TKI
                            if (idxCol_AD != (cellInfo.CellTemplate.ColIndex - 1))
                            {
                                // Skipping AD here leaves it locked after a reset, even when N34
                                // is later cleared.
                                sViewTK.Cells[idxDataRowStartTKI + idxRow, cellInfo.CellTemplate.ColIndex - 1].Locked = isCheckN34;
                            }

                        }
                    }
                }
                // bảng TKII 
                HTKKCMCTableInfo tableInfoTKII = sInfoTK.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == "01_TTDB_II"; });
                // Table II gets the same treatment with the same column list.
                int idxDataRowStartTKII = tableInfoTKII.Location.DataLocationTemplateRowStart - 1;
                // set default value
                for (int idxRow = 0; idxRow < tableInfoTKII.RowsValues.Count; idxRow++)
                {
                    for (int idxCell = 0; idxCell < tableInfoTKII.RowsInfo.Cells.Count; idxCell++)
                    {
                        HTKKCMCTableCellInfo cellInfo = tableInfoTKII.RowsInfo.Cells[idxCell];
                        if (lstColTKI.Contains(cellInfo.CellTemplate.ColIndex - 1))
                        {
                            if (isBindData == false && isCheckN34 == true)
                            {
                                SetDefaultValueToTableCell(sViewTK, cellInfo, (idxDataRowStartTKII + idxRow));
                            }
                            // bảng TKII
                            if (idxCol_AD != (cellInfo.CellTemplate.ColIndex - 1))
                            {
                                sViewTK.Cells[idxDataRowStartTKII + idxRow, cellInfo.CellTemplate.ColIndex - 1].Locked = isCheckN34;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
        #region Xử lý sự kiện thay đổi, nhập lại giá trị
        // Xóa cell giá trị PL1

        private void ClearCellNumberPL1(SheetView sViewPL1, HTKKCMCSheetInfo sInfoPL1)
        {
            try
            {
                // Writes default values into the number cells of every sheet 1 table that has
                // rows. Cells of control type "16", or of control type "0" whose cell type prints
                // as NumberCellType, get their DefaultValue or "0". Other cells and all lock
                // states are left unchanged.
                for (int idxTable = 0; idxTable < sInfoPL1.Tables.Count; idxTable++)
                {
                    HTKKCMCTableInfo tableInfo = sInfoPL1.Tables[idxTable];
                    int idxDataRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    if (tableInfo.RowsValues.Count > 0)
                    {
                        for (int idxRow = 0; idxRow < tableInfo.RowsValues.Count; idxRow++)
                        {
                            for (int idxCell = 0; idxCell < tableInfo.RowsInfo.Cells.Count; idxCell++)
                            {
                                HTKKCMCTableCellInfo cellInfo = tableInfo.RowsInfo.Cells[idxCell];
                                ICellType celltype = sViewPL1.Cells[idxDataRowStart + idxRow, cellInfo.CellTemplate.ColIndex - 1].CellType;
                                if (cellInfo.Controltype == "16" || (cellInfo.Controltype == "0" && celltype.ToString() == "NumberCellType"))//kiểu thuế đơn vị tiền or number cell
                                {
                                    string defaultValue = (cellInfo.DefaultValue != null) ? cellInfo.DefaultValue : "0";
                                    sViewPL1.Cells[idxDataRowStart + idxRow, cellInfo.CellTemplate.ColIndex - 1].Value = defaultValue;
                                }
                            }
                        }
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
        /// Picks a default for one cell, writes it as Text, then locks the cell. The template
        /// DefaultValue comes first. Without one, control type "16" gives "0" and any other control
        /// type gives "". With no control type, a NumberCellType cell gives "0", another type gives
        /// "", and a cell with no type gets "".
        /// </summary>
        private void SetDefaultValueToTableCell(SheetView sView, HTKKCMCTableCellInfo cellInfo, int idxRow)
        {
            try
            {
                string defaultValue = "";
                if (cellInfo.DefaultValue != null)
                {
                    defaultValue = cellInfo.DefaultValue;
                }
                else
                {
                    if (cellInfo.Controltype != null)
                    {
                        // cell kiểu thuế đơn vị tiền
                        if (cellInfo.Controltype == "16")
                            defaultValue = "0";
                        else
                            defaultValue = string.Empty;
                    }
                    else
                    {
                        ICellType celltype = sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].CellType;
                        if (celltype != null)
                        {
                            // cell kiểu NumberCell
                            if (celltype.ToString() == "NumberCellType")
                                defaultValue = "0";
                            else
                                defaultValue = string.Empty;
                        }
                    }
                }
                sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].Text = defaultValue;
                sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Applies the same default rule as SetDefaultValueToTableCell to every cell of a row
        /// template, writing Text only and leaving locks alone.
        /// </summary>
        private void SetDefaultValueToRow(SheetView sViewPL1, HTKKCMCRowInfo rowInfo, int idxRow)
        {
            try
            {
                foreach (HTKKCMCTableCellInfo cellInfo in rowInfo.Cells)
                {
                    string defaultValue = "";
                    int idxCell = cellInfo.CellTemplate.ColIndex - 1;
                    if (cellInfo.DefaultValue != null)
                        defaultValue = cellInfo.DefaultValue;
                    else
                    {
                        if (cellInfo.Controltype != null)
                        {
                            // cell kiểu thuế đơn vị tiền
                            if (cellInfo.Controltype == "16")
                                defaultValue = "0";
                            else
                                defaultValue = string.Empty;
                        }
                        else
                        {
                            ICellType celltype = sViewPL1.Cells[idxRow, idxCell].CellType;
                            // cell kiểu NumberCell
                            if (celltype.ToString() == "NumberCellType")
                                defaultValue = "0";
                            else
                                defaultValue = string.Empty;
                        }
                    }
                    sViewPL1.Cells[idxRow, idxCell].Text = defaultValue;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Danh mục
        /// <summary>
        /// Reads the goods catalog from an XML file of Cell elements and returns code to display
        /// text. The display text to field array map goes to dicDMThueDB for CellEditchange_0.
        /// Returns the cached map when it holds entries, and null when the file is missing or
        /// reading fails.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string path = pathFile;
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;

                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicReturn = new Dictionary<string, string>();
                XmlDocument dcc = new XmlDocument();
                // Setting XmlResolver to null keeps XmlDocument from resolving external references
                // such as DTDs while loading.
                dcc.XmlResolver = null;
                // The existence check comes before Load, so a missing file returns null and leaves
                // both caches untouched.
                if (!File.Exists(path))
                    return null;
                dcc.Load(path);

                XmlNodeList dxml = dcc.GetElementsByTagName("Cell");
                foreach (XmlNode item in dxml)
                {
                    string str = item.Attributes["Value"].Value;
                    // Each Value attribute holds fields separated by "###". Records are kept when
                    // field 1 starts with "1" and the last field is "1".
                    // "x###101###Name###kg###65###0###1" gives key "101" and display text "Name
                    // (65 %)".
                    string[] arrStr = Regex.Split(str, "###");
                    if (arrStr.Length > 2)
                    {
                        if (arrStr[1].StartsWith("1") && arrStr[arrStr.Length - 1] == "1")
                        {
                            string key = arrStr[1];
                            string value = arrStr[2].Trim();
                            // Field 4 is read for every kept record; a record with fewer than five
                            // fields throws here, and the catch logs it and returns null.
                            string thueSuat = arrStr[4].Trim();
                            if (!string.IsNullOrEmpty(thueSuat))
                            {
                                value = value + " (" + thueSuat + " %)";
                            }
                            // On duplicate codes or duplicate display texts, the first record wins
                            // in each map.
                            if (!dicReturn.ContainsKey(key))
                                dicReturn.Add(key, value);
                            if (!dic.ContainsKey(value))
                                dic.Add(value, arrStr);
                        }
                    }
                }
                // Both fields are replaced together, so the code map handed out and the lookup map
                // used by CellEditchange_0 come from the same load.
                dicDMThueDB = dic;
                dicDMThueDBTmp = dicReturn;
                return dicReturn;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the same two goods maps as GetDMThueTieuThuDB from a list of catalog sources,
        /// merged in list order with the first entry winning. New-format sources (dmNew) are text
        /// files deserialized by HTKKSerializer; the others are XML files read as in
        /// GetDMThueTieuThuDB. The cached map is returned when it holds entries.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            #region Đọc danh mục hàng hóa
            try
            {
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicReturn = new Dictionary<string, string>();


                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
                // A null or empty source list returns null without touching the caches.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (var pathDm in pathDms)
                {
                    if (pathDm == null)
                        continue;
                    if (pathDm.dmNew == true)
                    {
                        // A new-format source lacking either the data path or the pathSaveInt
                        // config path is skipped.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        // The config is read from pathSaveDataFile when that file exists,
                        // otherwise from pathSaveInt.
                        string pathCF = pathDm.pathSaveDataFile;
                        if (!File.Exists(pathCF))
                            pathCF = pathDm.pathSaveInt;

                        string dataCF = File.ReadAllText(pathCF);
                        HTKKDanhmuc.dmconfig dmconfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(dataCF);

                        //Get codemau
                        dataCF = File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc datadm = serializer.Deserialize<HTKKDanhmuc.danhmuc>(dataCF);
                        // Only a data file with items and a config with entries is used; otherwise
                        // this source adds nothing.
                        if (datadm != null && datadm.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0)
                        {
                            List<HTKKDanhmuc.CatalogItem> items = datadm.items;
                            HTKKDanhmuc.CatalogConfigEntry _dmcf = null;
                            // The first config entry whose type equals the data file's type
                            // applies.
                            foreach (var dmcf in dmconfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmcf.type) && dmcf.type.Equals(datadm.type))
                                {
                                    _dmcf = dmcf;
                                    break;
                                }
                            }
                            // No matching entry, or one without cells, ends the whole method with
                            // null. This drops entries collected from earlier sources and leaves
                            // the caches as they were.
                            if (_dmcf == null || _dmcf.cells == null || _dmcf.cells.Count == 0)
                                return null;

                            for (int i = 0; i < items.Count; i++)
                            {
                                var item = items[i];
                                string[] arrStr;
                                // Without an active list, items are taken when Convert.ToBoolean
                                // reads their check as true ("true" or "True") and their code
                                // starts with "1".
                                if (HTKKFormater.isNullString(_dmcf.active))
                                {
                                    if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                    {
                                        if (item.ma.StartsWith("1"))
                                        {
                                            // The array mirrors the XML field order (id, code,
                                            // name, unit, rate, "0", "1"), so CellEditchange_0
                                            // reads slots 1, 3 and 4 the same way for both
                                            // sources.
                                            arrStr = new string[]{
                                            item.id , item.ma , item.ten ,item.dvt ,item.thuesuat , "0" , "1"
                                        };
                                            string key = arrStr[1];
                                            string value = arrStr[2];
                                            if (!string.IsNullOrEmpty(item.thuesuat))
                                            {
                                                value = value + " (" + item.thuesuat + " %)";
                                            }
                                            if (!dicReturn.ContainsKey(key))
                                                dicReturn.Add(key, value);
                                            if (!dic.ContainsKey(value))
                                                dic.Add(value, arrStr);
                                        }
                                    }

                                }
                                else
                                {
                                    // With an active list, only items whose id appears between
                                    // tildes are taken: with active "~12~15~", id 15 matches and
                                    // id 1 does not. Their check must then be exactly "true".
                                    if (_dmcf.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        if (item.ma.StartsWith("1") && "true".Equals(item.check))
                                        {
                                            arrStr = new string[]{
                                            item.id , item.ma , item.ten ,item.dvt ,item.thuesuat , "0" , "1"
                                        };
                                            string key = arrStr[1];
                                            string value = arrStr[2];
                                            if (!string.IsNullOrEmpty(item.thuesuat))
                                            {
                                                value = value + " (" + item.thuesuat + " %)";
                                            }
                                            if (!dicReturn.ContainsKey(key))
                                                dicReturn.Add(key, value);
                                            if (!dic.ContainsKey(value))
                                                dic.Add(value, arrStr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old-format sources read pathSaveDataFileOld, or pathSaveIntOld when that
                        // file does not exist; a load failure reaches the catch, which returns
                        // null.
                        string pathOld = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathOld))
                            pathOld = pathDm.pathSaveIntOld;
                        XmlDocument dcc = new XmlDocument();
                        dcc.XmlResolver = null;
                        dcc.Load(pathOld);

                        XmlNodeList dxml = dcc.GetElementsByTagName("Cell");
                        foreach (XmlNode item in dxml)
                        {
                            string str = item.Attributes["Value"].Value;
                            string[] arrStr = Regex.Split(str, "###");
                            if (arrStr.Length > 2)
                            {
                                if (arrStr[1].StartsWith("1") && arrStr[arrStr.Length - 1] == "1")
                                {
                                    string key = arrStr[1];
                                    string value = arrStr[2].Trim();
                                    string thueSuat = arrStr[4].Trim();
                                    if (!string.IsNullOrEmpty(thueSuat))
                                    {
                                        value = value + " (" + thueSuat + " %)";
                                    }
                                    if (!dicReturn.ContainsKey(key))
                                        dicReturn.Add(key, value);
                                    if (!dic.ContainsKey(value))
                                        dic.Add(value, arrStr);
                                }
                            }
                        }
                    }
                }

                // The caches are set only after all sources have been merged.
                dicDMThueDB = dic;
                dicDMThueDBTmp = dicReturn;
                return dicReturn;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            #endregion
        }

        /// <summary>
        /// Services counterpart of GetDMThueTieuThuDB: it keeps records whose code starts with "2",
        /// uses the trimmed name without a rate suffix as display text, and stores the maps in
        /// dicDichVuThueDB and dicDichVuThueDBTmp.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDB(string pathFile)
        {
            try
            {
                string path = pathFile;
                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;

                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicReturn = new Dictionary<string, string>();
                XmlDocument dcc = new XmlDocument();
                dcc.XmlResolver = null;
                if (!File.Exists(path))
                    return null;
                dcc.Load(path);

                XmlNodeList dxml = dcc.GetElementsByTagName("Cell");
                foreach (XmlNode item in dxml)
                {
                    string str = item.Attributes["Value"].Value;
                    string[] arrStr = Regex.Split(str, "###");
                    if (arrStr.Length > 2)
                    {
                        // Field 4 is not read here, so records with three fields are enough.
                        if (arrStr[1].StartsWith("2") && arrStr[arrStr.Length - 1] == "1")
                        {
                            string key = arrStr[1];
                            string value = arrStr[2].Trim();
                            if (!dicReturn.ContainsKey(key))
                                dicReturn.Add(key, value);
                            if (!dic.ContainsKey(value))
                                dic.Add(value, arrStr);
                        }
                    }
                }
                dicDichVuThueDB = dic;
                dicDichVuThueDBTmp = dicReturn;
                return dicReturn;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Services counterpart of GetDMThueTieuThuDBNew, with the same source handling, fallbacks
        /// and early null returns. Items need a code starting with "2", and display texts carry no
        /// rate suffix.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            #region Đọc danh mục dịch vụ
            try
            {
                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicReturn = new Dictionary<string, string>();

                HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (var pathDm in pathDms)
                {
                    if (pathDm == null)
                        continue;
                    if (pathDm.dmNew == true)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        string pathCF = pathDm.pathSaveDataFile;
                        if (!File.Exists(pathCF))
                            pathCF = pathDm.pathSaveInt;
                        string dataCF = File.ReadAllText(pathCF);
                        HTKKDanhmuc.dmconfig dmconfig = serializer.Deserialize<HTKKDanhmuc.dmconfig>(dataCF);

                        //Get codemau
                        dataCF = File.ReadAllText(pathDm.pathDataDm);
                        HTKKDanhmuc.danhmuc datadm = serializer.Deserialize<HTKKDanhmuc.danhmuc>(dataCF);
                        if (datadm != null && datadm.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0)
                        {

                            List<HTKKDanhmuc.CatalogItem> items = datadm.items;
                            HTKKDanhmuc.CatalogConfigEntry _dmcf = null;
                            foreach (var dmcf in dmconfig.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(dmcf.type) && dmcf.type.Equals(datadm.type))
                                {
                                    _dmcf = dmcf;
                                    break;
                                }
                            }
                            if (_dmcf == null || _dmcf.cells == null || _dmcf.cells.Count == 0)
                                return null;

                            for (int i = 0; i < items.Count; i++)
                            {
                                var item = items[i];
                                string[] arrStr;
                                if (HTKKFormater.isNullString(_dmcf.active))
                                {
                                    if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                    {
                                        if (item.ma.StartsWith("2"))
                                        {
                                            arrStr = new string[]{
                                            item.id , item.ma , item.ten ,item.dvt ,item.thuesuat , "0" , "1"
                                        };
                                            string key = arrStr[1];
                                            string value = arrStr[2];
                                            if (!dicReturn.ContainsKey(key))
                                                dicReturn.Add(key, value);
                                            if (!dic.ContainsKey(value))
                                                dic.Add(value, arrStr);
                                        }
                                    }

                                }
                                else
                                {
                                    // Same active-list filter as the goods loader: the id must
                                    // appear between tildes, and check must be exactly "true".
                                    if (_dmcf.active.IndexOf("~" + item.id + "~") > -1)
                                    {
                                        if (item.ma.StartsWith("2") && "true".Equals(item.check))
                                        {
                                            arrStr = new string[]{
                                            item.id , item.ma , item.ten ,item.dvt ,item.thuesuat , "0" , "1"
                                        };
                                            string key = arrStr[1];
                                            string value = arrStr[2];
                                            if (!dicReturn.ContainsKey(key))
                                                dicReturn.Add(key, value);
                                            if (!dic.ContainsKey(value))
                                                dic.Add(value, arrStr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string pathOld = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(pathOld))
                            pathOld = pathDm.pathSaveIntOld;
                        XmlDocument dcc = new XmlDocument();
                        dcc.XmlResolver = null;
                        dcc.Load(pathOld);

                        XmlNodeList dxml = dcc.GetElementsByTagName("Cell");
                        foreach (XmlNode item in dxml)
                        {
                            string str = item.Attributes["Value"].Value;
                            string[] arrStr = Regex.Split(str, "###");
                            if (arrStr.Length > 2)
                            {
                                if (arrStr[1].StartsWith("2") && arrStr[arrStr.Length - 1] == "1")
                                {
                                    string key = arrStr[1];
                                    string value = arrStr[2].Trim();
                                    if (!dicReturn.ContainsKey(key))
                                        dicReturn.Add(key, value);
                                    if (!dic.ContainsKey(value))
                                        dic.Add(value, arrStr);
                                }
                            }
                        }
                    }
                }
                dicDichVuThueDB = dic;
                dicDichVuThueDBTmp = dicReturn;
                return dicReturn;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
            #endregion
        }

        /// <summary>
        /// Reads the unit list: each Item element's value attribute, keyed by its 1-based position
        /// as text. Returns the cached map when it holds entries; a missing or unreadable file is
        /// logged and gives null.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;

                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument dcc = new XmlDocument();
                dcc.XmlResolver = null;
                dcc.Load(pathFile);

                XmlNodeList dxml = dcc.GetElementsByTagName("Item");
                int key = 0;
                foreach (XmlNode item in dxml)
                {
                    string value = item.Attributes["value"].Value;
                    key++;
                    // Keys are counters, so duplicate values get separate keys and Dictionary.Add
                    // never meets an existing key.
                    dic.Add(key.ToString(), value);
                }
                dicDMDonVi = dic;
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        #endregion

        #region Import
        /// <summary>
        /// After an XML import, rewrites column G of the five sheet 0 tables with the goods name
        /// matching the code in column F. Names and codes come from the combo box editor on each
        /// table's first data row in G, with Items and ItemData read as parallel lists. Errors are
        /// logged and not rethrown.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                string[] arrTableId = { "01_TTDB_I", "01_TTDB_II", "01_TTDB_III_A", "01_TTDB_III_B","01_TTDB_III_C" };
                string[] itemsTN = null;
                string[] itemDataTN = null;
                foreach (string tableId in arrTableId)
                {
                    #region Bảng CK
                    HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfoTK = sInfoTK.Tables.Find(delegate (HTKKCMCTableInfo table) { return table.TableName == tableId; });
                    int idxDataRowStart = tableInfoTK.Location.DataLocationTemplateRowStart;
                    int idxRowTableEnd = idxDataRowStart + tableInfoTK.RowsValues.Count - 1;
                    // Get data combobox trên template
                    ComboBoxCellType item = new ComboBoxCellType();
                    // The cast requires the editor in G to be a ComboBoxCellType; otherwise it
                    // throws, and the catch ends the whole step for all remaining tables.
                    item = (ComboBoxCellType)sViewTK.Cells[idxDataRowStart - 1, HTKKFile.ColumnLettersToIndex("G") - 1].Editor;
                    // items tên HH
                    itemsTN = item.Items;
                    // Items_Data mã HH
                    itemDataTN = item.ItemData;

                    #endregion
                    // BEGIN VALIDATE DATA
                    #region validate
                    string hanghoa = string.Empty;
                    string maHH = string.Empty;
                    for (int ctRow = idxDataRowStart; ctRow <= idxRowTableEnd; ctRow++)
                    {
                        maHH = sViewTK.Cells[ctRow - 1, HTKKFile.ColumnLettersToIndex("F") - 1].Text;
                        ICellType celltype = sViewTK.Cells[ctRow - 1, HTKKFile.ColumnLettersToIndex("G") - 1].CellType;
                        // Only cells whose cell type prints as TaxComboBoxCellType are rewritten,
                        // and F codes missing from ItemData leave G unchanged. With ItemData
                        // ["101", "102"] and Items ["A", "B"], F = "102" puts "B" in G.
                        if (celltype.ToString() == "TaxComboBoxCellType")//kiểm tra CellType của ô tên hàng, nến là TaxComboBoxCellType:
                        {
                            List<string> searchIndex = new List<string>(itemDataTN);
                            if (searchIndex.Contains(maHH))// Search Mã HH
                            {
                                int index = searchIndex.IndexOf(maHH);
                                hanghoa = itemsTN[index];
                                sViewTK.Cells[ctRow - 1, HTKKFile.ColumnLettersToIndex("G") - 1].Text = hanghoa;
                            }
                        }
                    }
                    #endregion
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Xử lý check lại giá trị nhập vào trên plus_01_1_TTDB file Excel 
                SheetView sViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];
                // Replays CellChange_1 for each row of every sheet 1 table except the last one in
                // the list. It passes the 1-based row and column J, so K gets its H - J formula
                // after an Excel import. Errors are logged and not rethrown.
                for (int i = 0; i < sInfoPL1.Tables.Count - 1; i++)
                {
                    for (int j = 0; j < sInfoPL1.Tables[i].RowsValues.Count; j++)
                    {
                        // CellChange_1 bounds rows by 01_1_TTDB_I, whichever table is being
                        // replayed.
                        CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sInfoPL1.Tables[i].Location.DataLocationTemplateRowStart + j, idxCol_J_PL1 + 1);
                    }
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
