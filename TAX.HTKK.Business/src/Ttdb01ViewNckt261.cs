using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using HTKKSerializer;
using HTKKDanhmuc;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The catalog dictionaries are instance state: the loaders fill them and CellEditchange_0
    /// reads them, so both must be called on the same instance.
    /// </summary>
    public class Ttdb01ViewNckt261
    {
        /// <summary>
        /// Maps a goods description (the text shown in column G) to its field array.
        /// CellEditchange_0 reads index 1 as the code, 3 as the unit and 4 as the rate.
        /// GetDMThueTieuThuDB or GetDMThueTieuThuDBNew fills it.
        /// </summary>
        Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps a goods code to its description. When this map is not empty, both goods loaders
        /// return it at once without reading any file.
        /// </summary>
        Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Same as dicDMThueDB, but for services (codes starting with 2); CellEditchange_0 reads it
        /// for table II rows.
        /// </summary>
        Dictionary<string, string[]> dicDichVuThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps a service code to its description. When this map is not empty, the service loaders
        /// return it unchanged.
        /// </summary>
        Dictionary<string, string> dicDichVuThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Unit list cache filled by GetDMTTDBDonVi, keyed "1", "2", "3" and so on in file order.
        /// </summary>
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Table names as they appear in the sheet metadata. The handlers find tables by exact
        /// name, and a missing table leaves a null that throws as soon as its location is read.
        /// </summary>
        private string nameTable_01_TTDB_I = "01_TTDB_I";
        private string nameTable_01_TTDB_II = "01_TTDB_II";
        private string nameTable_01_TTDB_III_A = "01_TTDB_III_A";
        private string nameTable_01_TTDB_III_B = "01_TTDB_III_B";
        private string nameTable_01_TTDB_III_C = "01_TTDB_III_C";

        /// <summary>
        /// Code compared with the column F text of the declaration's second table in Validate_2.
        /// The first row that matches supplies the V value that is checked against sheet 2's total.
        /// </summary>
        string maCaSiNo = "20200";

        /// <summary>
        /// Cell that receives PeriodInfo.TieuMucHachToanVal when data is bound.
        /// </summary>
        string cellId_TieuMuc = "L_14";
        /// <summary>
        /// Throughout this class, element 1 of the returned array is used as the row and element 0
        /// as the column.
        /// </summary>
        int[] CellId_TieuMuc { get { return GeneralFunctions.ArrayCellId(cellId_TieuMuc); } }

        private string cellId_N34 = "N_34";
        int[] CellId_N34 { get { return GeneralFunctions.ArrayCellId(cellId_N34); } }

        #region Get idx columns by col index letters
        /// <summary>
        /// Zero-based sheet column indexes: one is subtracted from HTKKFile.ColumnLettersToIndex so
        /// the values index Cells directly. Handler arguments arrive one higher and are compared as
        /// iCol - 1 or against index + 1.
        /// </summary>
        int idxCol_F { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        int idxCol_G { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        int idxCol_P { get { return HTKKFile.ColumnLettersToIndex("P") - 1; } }
        int idxCol_S { get { return HTKKFile.ColumnLettersToIndex("S") - 1; } }
        int idxCol_V { get { return HTKKFile.ColumnLettersToIndex("V") - 1; } }
        int idxCol_AA { get { return HTKKFile.ColumnLettersToIndex("AA") - 1; } }
        int idxCol_AD { get { return HTKKFile.ColumnLettersToIndex("AD") - 1; } }
        int idxCol_AG { get { return HTKKFile.ColumnLettersToIndex("AG") - 1; } }
        int idxCol_AN { get { return HTKKFile.ColumnLettersToIndex("AN") - 1; } }

        /// <summary>
        /// The same conversion for the appendix sheet. Columns C to K are the ones that Validate_1
        /// reads and CellChange_1 writes.
        /// </summary>
        int idxCol_C_PL1 { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
        int idxCol_D_PL1 { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        int idxCol_E_PL1 { get { return HTKKFile.ColumnLettersToIndex("E") - 1; } }
        int idxCol_F_PL1 { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        int idxCol_G_PL1 { get { return HTKKFile.ColumnLettersToIndex("G") - 1; } }
        int idxCol_H_PL1 { get { return HTKKFile.ColumnLettersToIndex("H") - 1; } }
        int idxCol_I_PL1 { get { return HTKKFile.ColumnLettersToIndex("I") - 1; } }
        int idxCol_J_PL1 { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        int idxCol_K_PL1 { get { return HTKKFile.ColumnLettersToIndex("K") - 1; } }
        #endregion

        #region FormatFormulaCell
        /// <summary>
        /// Formula for AA when V changes: V divided by one plus the AD rate. With V = 1,100,000 and
        /// AD = 10, AA = 1,000,000. {0} is the one-based row number.
        /// </summary>
        string formatFormulaCt6 = "V{0}/(1+AD{0}/100)";
        /// <summary>
        /// Formula for AN: AA times the AD rate, rounded, less AG. The handlers replace the AA
        /// reference with AA's current literal value before formatting, so AN does not follow later
        /// AA changes. With AA 1,000,000, AD 10 and AG 20,000, AN is 80,000.
        /// </summary>
        string formatFormulaCt9 = "ROUND(AA{0}*(AD{0}/100),0)-AG{0}";

        /// <summary>
        /// Formula for appendix column K: H minus J on the same row. CellEditchange_1 removes it
        /// when the user types into K.
        /// </summary>
        string fmlCt10_PL1 = "H{0}-J{0}";
        #endregion

        /// <summary>
        /// Runs on bind. It writes the period value to L14, applies the N34 lock state without
        /// clearing values, then sets column P for every table row from the stored model value of
        /// the G cell: a non-empty G unlocks P and an empty G locks it.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
           HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo toKhaiSheetInfo = ToKhaiInfo.SheetInfos[0];

                sViewTK.Cells[CellId_TieuMuc[1], CellId_TieuMuc[0]].Text = PeriodInfo.TieuMucHachToanVal;


                bool isCheckN34 = ConvertHelpers.ConvertToBool(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);

                // Passing true as isBindData keeps the loaded S, V, AA and AD values; only the
                // Locked flags follow N34.
                ClearAndLockCellTK(sViewTK, toKhaiSheetInfo, true, isCheckN34);

                for (int i = 0; i < toKhaiSheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = toKhaiSheetInfo.Tables[i];

                    // DataLocationTemplateRowStart is one-based, so minus one gives the sheet row
                    // of the table's first data row; row k of RowsValues sits k rows below it.
                    int idxRowSheetStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                    {
                        for (int j = 0; j < tableInfo.RowsInfo.Cells.Count; j++)
                        {
                            HTKKCMCTableCellInfo cellInfo = tableInfo.RowsInfo.Cells[j];

                            // CellTemplate.ColIndex is compared with the unadjusted letter index,
                            // so it is one-based like the other template indexes in this class.
                            if (cellInfo.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex("G"))
                            {
                                // This reads RowsValues, the loaded model value, not the sheet
                                // cell, so the lock reflects the data at bind time.
                                if (!HTKKFormater.isNullString(tableInfo.RowsValues[k].RowValue[j]))
                                    sViewTK.Cells[idxRowSheetStart + k, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = false;
                                else sViewTK.Cells[idxRowSheetStart + k, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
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
        /// Handles an edit in column G on sheet 0. iRow and iCol are one-based. A row belongs to a
        /// table when iRow lies between the table's one-based start and start plus row count minus
        /// one. All five tables must exist; otherwise the null table throws, and the exception is
        /// logged and rethrown.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo _toKhaiSheetInfo = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo _tableI = _toKhaiSheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_I);
                HTKKCMCTableInfo _tableII = _toKhaiSheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);
                HTKKCMCTableInfo _tableIIIA = _toKhaiSheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_A);
                HTKKCMCTableInfo _tableIIIB = _toKhaiSheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_B);
                HTKKCMCTableInfo _tableIIIC = _toKhaiSheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_III_C);

                // Example: a start of 20 with 3 rows gives the range 20 to 22.
                int rowStart_TableI = _tableI.Location.DataLocationTemplateRowStart;
                int rowEnd_TableI = rowStart_TableI + _tableI.RowsValues.Count - 1;

                int rowStart_TableII = _tableII.Location.DataLocationTemplateRowStart;
                int rowEnd_TableII = rowStart_TableII + _tableII.RowsValues.Count - 1;

                int rowStart_TableIIIA = _tableIIIA.Location.DataLocationTemplateRowStart;
                int rowEnd_TableIIIA = rowStart_TableIIIA + _tableIIIA.RowsValues.Count - 1;

                int rowStart_TableIIIB = _tableIIIB.Location.DataLocationTemplateRowStart;
                int rowEnd_TableIIIB = rowStart_TableIIIB + _tableIIIB.RowsValues.Count - 1;

                int rowStart_TableIIIC = _tableIIIC.Location.DataLocationTemplateRowStart;
                int rowEnd_TableIIIC = rowStart_TableIIIC + _tableIIIC.RowsValues.Count - 1;

                // Only column G triggers autofill; edits in any other column change nothing here.
                if (iCol - 1 == idxCol_G)
                {
                    //Table 01_TTDB I, III A, III B, III C
                    // G : Hàng hóa, dịch vụ (mã, tên)
                    // F : Số ký hiệu hàng hóa, dịch vụ
                    // P : Đơn vị tính
                    if (((iRow >= rowStart_TableI && iRow <= rowEnd_TableI)
                        || (iRow >= rowStart_TableIIIA && iRow <= rowEnd_TableIIIA)
                        || (iRow >= rowStart_TableIIIB && iRow <= rowEnd_TableIIIB)
                        || (iRow >= rowStart_TableIIIC && iRow <= rowEnd_TableIIIC)))
                    {
                        string maHangHoa = sViewTK.Cells[(int)iRow - 1, idxCol_G].Text;
                        // Clearing the item empties F and P and locks P. AD is reset to 0 only in
                        // table I; in tables III A to C, AD is left as it is.
                        if (HTKKFormater.isNullString(maHangHoa))
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_F].ResetValue();
                            sViewTK.Cells[(int)iRow - 1, idxCol_P].ResetValue();
                            sViewTK.Cells[(int)iRow - 1, idxCol_P].Locked = true;
                            if (iRow >= rowStart_TableI && iRow <= rowEnd_TableI)
                                sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = 0; 
                        }
                        else
                        {
                            //Hàng hóa, dịch vụ(Mã và tên (%)):
                            //Số ký hiệu hàng hóa, dịch vụ;
                            //Đơn vị tính sẽ unlock
                            //Thuế suất (%): autobind dựa vào giá trị từ file PL
                            string[] dataCells = dicDMThueDB[maHangHoa];
                            sViewTK.Cells[(int)iRow - 1, idxCol_G].Text = maHangHoa;
                            sViewTK.Cells[(int)iRow - 1, idxCol_F].Text = dataCells[1];
                            // P is unlocked so the user can change the unit that was filled in.
                            sViewTK.Cells[(int)iRow - 1, idxCol_P].Locked = false;
                            sViewTK.Cells[(int)iRow - 1, idxCol_P].Value = dataCells[3];
                            if (iRow >= rowStart_TableI && iRow <= rowEnd_TableI)
                            {
                                // The rate text, for example "10", becomes the numeric AD value
                                // that the AA and AN formulas use.
                                sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = ConvertHelpers.ConvertToDouble(dataCells[4]);
                            }
                        }
                    }
                    else if (iRow >= rowStart_TableII && iRow <= rowEnd_TableII)
                    {
                        // G : Dịch vụ(Mã và tên (%) )
                        // F: Số ký hiệu hàng hóa, dịch vụ
                        string maDVu = sViewTK.Cells[(int)iRow - 1, idxCol_G].Text;
                        // Table II uses the service map. Clearing the item empties F and sets AD
                        // to 0; column P is not touched for services.
                        if (HTKKFormater.isNullString(maDVu))
                        {
                            sViewTK.Cells[(int)iRow - 1, idxCol_F].ResetValue();
                            sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = 0;
                        }
                        else
                        {
                            //Hàng hóa, dịch vụ(Mã và tên (%)):
                            //Số ký hiệu hàng hóa, dịch vụ
                            //Thuế suất (%) autobind dựa vào giá trị từ file PL
                            string[] dataCells = dicDichVuThueDB[maDVu];
                            // Services fill only F and AD; the description in G stays as picked.
                            sViewTK.Cells[(int)iRow - 1, idxCol_F].Value = dataCells[1];
                            sViewTK.Cells[(int)iRow - 1, idxCol_AD].Value = ConvertHelpers.ConvertToDouble(dataCells[4]);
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
        /// Hàm thực hiện thay đổi cho Phụ lục 01_1_TTĐB
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sViewPL1 = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo _PLSheetInfo = ToKhaiInfo.SheetInfos[1];

                HTKKCMCTableInfo _tablePLI = _PLSheetInfo.Tables.Find(table => table.TableName == "01_1_TTDB_I");

                int rowStart_TablePLI = _tablePLI.Location.DataLocationTemplateRowStart;

                int rowEnd_TablePLI = rowStart_TablePLI + _tablePLI.RowsValues.Count - 1;

                // Typing into K on the appendix removes K's formula, so the typed number is kept
                // instead of H minus J. CellChange_1 puts the formula back the next time H or J is
                // edited on that row.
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

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;

                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                if (sheetIndex == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];

                    HTKKCMCTableInfo tableI = sInfoTK.Tables.Find(table => table.TableName == nameTable_01_TTDB_I);
                    HTKKCMCTableInfo tableII = sInfoTK.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);

                    int rowStart_TableI = tableI.Location.DataLocationTemplateRowStart;
                    int rowEnd_TableI = rowStart_TableI + tableI.RowsValues.Count - 1;

                    int rowStart_TableII = tableII.Location.DataLocationTemplateRowStart;
                    int rowEnd_TableII = rowStart_TableII + tableII.RowsValues.Count - 1;

                    // N34 decides the path. When it is unticked, edits to V, AA or AG rebuild the
                    // formulas; when it is ticked, only an AG edit rebuilds AN.
                    bool isCheckN34 = Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);

                    if (!isCheckN34)
                    {
                        string formatFormulaCT = formatFormulaCt9;

                        // iCol is one-based, hence the +1 on the zero-based index.
                        if (iCol == idxCol_V + 1
                            && ((iRow >= rowStart_TableI && iRow <= rowEnd_TableI)
                            || (iRow >= rowStart_TableII && iRow <= rowEnd_TableII)))
                        {
                            //Trường hợp sửa cột V tính lại cột AA
                            sViewTK.Cells[(int)iRow - 1, idxCol_AA].Formula = String.Format(formatFormulaCt6, iRow);

                            // AA's displayed text is read as using dots for grouping and a comma
                            // for decimals. For example, "1.234.567,5" becomes "1234567.5", which
                            // is then written into the AN formula as a literal.
                            string aaValue = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");

                            // Only the AA reference is replaced; AD{0} and AG{0} stay as
                            // references and get the row number from String.Format. For row 15 and
                            // AA text "1.000.000", the result is ROUND(1000000*(AD15/100),0)-AG15.
                            formatFormulaCT = formatFormulaCT.Replace("AA{0}", aaValue);
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = String.Format(formatFormulaCT, iRow);
                        }
                        else if (iCol == idxCol_AA + 1 
                            && ((iRow >= rowStart_TableI && iRow <= rowEnd_TableI)
                            || (iRow >= rowStart_TableII && iRow <= rowEnd_TableII)))
                        {
                            //Trường hợp sửa cột aa xóa công thức cột AA                            
                            sViewTK.Cells[(int)iRow - 1, idxCol_AA].ResetFormula();

                            // After ResetFormula, the user's own AA value stays in the cell and AN
                            // is rebuilt from it.
                            string aaValue = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");

                            formatFormulaCT = formatFormulaCT.Replace("AA{0}", aaValue);
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = String.Format(formatFormulaCT, iRow);
                        }
                        else if (iCol == idxCol_AG + 1
                            && ((iRow >= rowStart_TableI && iRow <= rowEnd_TableI)
                            || (iRow >= rowStart_TableII && iRow <= rowEnd_TableII)))
                        {
                            //Trường hợp sửa cột ag và aa còn giá trị tính công thức cột an                      

                            string aaValue = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");

                            // An AG edit leaves AA as it is and only rebuilds AN with AA's current
                            // value.
                            formatFormulaCT = formatFormulaCT.Replace("AA{0}", aaValue);
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(formatFormulaCT, iRow);
                        }
                    }
                    else
                    {
                        // Nếu trường hợp kiểm tra ô N34 phát sinh sự kiện thay đổi giá trị AG, AA
                        if (iCol == idxCol_AG + 1
                            && ((iRow >= rowStart_TableI && iRow <= rowEnd_TableI)
                            || (iRow >= rowStart_TableII && iRow <= rowEnd_TableII)))
                        {                            
                            // With N34 ticked, AA is locked, but AN is still rebuilt from AA's
                            // current value when AG changes.
                            string formatFormulaCT = formatFormulaCt9;
                            string aaValue = sViewTK.Cells[(int)iRow - 1, idxCol_AA].Text.Replace(".", "").Replace(",", ".");                            
                            formatFormulaCT = formatFormulaCT.Replace("AA{0}", aaValue);                                                  
                            sViewTK.Cells[(int)iRow - 1, idxCol_AN].Formula = string.Format(formatFormulaCT, iRow);
                        }
                    }

                    //validate mã ngã ba vạch ngang trước khi ấn kiểm tra                                    
                    int check_Nga_3_Vach_Ngang = 0;
                    // idxColValidate is the one-based G index: it is compared with iCol directly
                    // and reduced by one for cell access.
                    int idxColValidate = HTKKFile.ColumnLettersToIndex("G");
                    if (iCol == idxColValidate)
                    {
                        // The message text is read from cell E43 of the declaration sheet.
                        string forTemplateRegex = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43"));
                        string strGetHangHoaSua = sViewTK.Cells[(int)iRow - 1, idxColValidate - 1].Text.Trim();
                        // G text that starts with at least three dashes is marked pink and turns
                        // tab 0 pink. Any other text has its mark removed and sets tab 0 to white.
                        if (strGetHangHoaSua.StartsWith("-----") || strGetHangHoaSua.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, (int)iRow - 1, idxColValidate - 1, forTemplateRegex, 0);
                            check_Nga_3_Vach_Ngang = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sViewTK, (int)iRow - 1, idxColValidate - 1, false);

                        if (check_Nga_3_Vach_Ngang == 2)
                            winFpSpread.TabStrip[0].BackColor = Color.Pink;
                        else winFpSpread.TabStrip[0].BackColor = Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so a failed recalculation does not interrupt the
                // edit.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm thực hiện thay đổi cho Bảng kê chi tiết
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {                
                SheetView sViewPL1 = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo _PLSheetInfo = ToKhaiInfo.SheetInfos[1];

                HTKKCMCTableInfo _tablePLI = _PLSheetInfo.Tables.Find(table => table.TableName == "01_1_TTDB_I");                

                int rowStart_TablePLI = _tablePLI.Location.DataLocationTemplateRowStart;
                int rowEnd_TablePLI = rowStart_TablePLI + _tablePLI.RowsValues.Count - 1;

                // Fires for edits in H or J on any row up to the table's last one-based row, and
                // sets K on that row to H minus J; for example, K12 gets H12-J12.
                if( (iCol - 1 == idxCol_H_PL1 || iCol - 1 == idxCol_J_PL1) && iRow <= rowEnd_TablePLI)
                {
                    sViewPL1.Cells[(int)iRow - 1, idxCol_K_PL1].Formula = String.Format(fmlCt10_PL1, iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies a template workbook from the excel folder under HTKKConfig.INTERFACE_TEMPLATES
        /// into the temp folder, overwriting any earlier copy, and opens it with the program
        /// associated with its file type. Failures are logged and shown as message 0433 instead of
        /// being thrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string sDestFile = System.IO.Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sDestFile, true);
                Process.Start(sDestFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage f = new frmMessage("0433", "3", "", "Thông báo");
                f.ShowDialog();
            }
        }

        /// <summary>
        /// Button handler for sheet 0. The active row and column are zero-based here, unlike the
        /// one-based arguments of the change handlers.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int icol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int irow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int idxSheet = winFpSpread.ActiveSheetIndex;

                SheetView sViewTK = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                // Cell B3 (row 2, column 1) opens the deduction list template; this test does not
                // check which sheet is active.
                if (irow == 2 && icol == 1)
                {
                    ShowBangKe("Bangkekhautru_01TTDB.xls");
                }
                if (idxSheet == 0 && irow == CellId_N34[1] && icol == CellId_N34[0])
                {
                    bool isCheckN34 = Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                    if (isCheckN34)
                    {
                        frmMessage frmMessageCheck_NCT1 = new frmMessage("0394", "5", "1", "Thông báo");
                        frmMessageCheck_NCT1.ShowDialog();
                        if (frmMessageCheck_NCT1.Yes)
                        {
                            ClearAndLockCellTK(sViewTK, sInfoTK, false, isCheckN34);
                            // SheetInfos[1] is null when there is no appendix, in which case only
                            // the main sheet is cleared.
                            if (ToKhaiInfo.SheetInfos[1] != null)
                            {
                                SheetView sViewPL1 = winFpSpread.Sheets[1];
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

        /// <summary>
        /// Sheet 1 button handler: the same B3 position opens the same template.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int icol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int irow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int idxSheet = winFpSpread.ActiveSheetIndex;

               

                SheetView sViewTK = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                if (irow == 2 && icol == 1)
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

        /// <summary>
        /// Runs the three validators, which colour cells and tabs, and then applies the
        /// levelWarning map (sheet index to level) to the tabs. In the map, 2 means pink and 1
        /// means yellow only if the tab is still white; any other level turns the tab white.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning) 
        {
            try
            {
                // Order matters here: the validators set the tab colours first, then the pink test
                // and the levelWarning loop read and adjust them.
                bool isvalid = true;

                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // Nếu đang màu hồng tức là đang tìm thấy lỗi trên tờ khai
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink 
                    || winFpSpread.TabStrip[1].BackColor == Color.Pink )
                    isvalid = false;

                // Only tabs 0 and 1 are tested for pink above; tab 2 affects the result only
                // through this loop. Example: {2: 1} with tab 2 white gives a yellow tab and a
                // false result; with tab 2 already yellow, that entry leaves the result as it was.
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    // đổi màu tab nếu có lỗi
                    int idx = kvp.Key;
                    int numError = kvp.Value;
                    if (numError == 2) // lỗi nặng -> tô hồng
                    {
                        isvalid = false;
                        winFpSpread.TabStrip[idx].BackColor = Color.Pink;
                    }
                    else if (numError == 1 && winFpSpread.TabStrip[idx].BackColor == Color.White)
                    {
                        isvalid = false;
                        winFpSpread.TabStrip[idx].BackColor = Color.Yellow;   // lỗi nhẹ
                    }
                    else
                    {
                        // Level 1 on a tab that is not white keeps the tab's colour and does not
                        // change the result.
                        if (numError != 1) winFpSpread.TabStrip[idx].BackColor = Color.White;
                    }
                }

                return isvalid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm validate Tờ khai chính 01 TTDB
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                // Level for tab 0: any failed check sets it to 2, and only 0 and 2 are ever
                // assigned in this method.
                int check_Mua_Uy_Thac = 0;
                // Set when a row's AA text is exactly "0". It is not reset between rows or tables,
                // so for the rest of this call the AA ≥ V check is skipped and no AA mark is
                // cleared by it.
                bool haveLoggedErrorMuaUyThac = false;

                // Message texts are read from cells in column E of the declaration sheet and
                // attached to the pink cells.
                string forTemplateRegex_0 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_16"));
                string forTemplateRegex_1 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_17"));
                string forTemplateRegex_2 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_18"));
                string forTemplateRegex_3 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_20"));
                string forTemplateRegex_4 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_28"));
                string forTemplateRegex_5 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_43"));

                bool isCheckN34 = Convert.ToBoolean(sViewTK.Cells[CellId_N34[1], CellId_N34[0]].Value);
                HTKKCMCCellInfo cellInfoTong = sInfoTK.StaticCells.Find(obj => obj.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietThueTTDB/tongThueKTru"));
                // The total cell's mark is cleared first, so only the comparison below can set it.
                HTKKFile.RemoveValidateBackGround(sViewTK, cellInfoTong.CellTemplate.RowIndex - 1, cellInfoTong.CellTemplate.ColIndex - 1);

                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    // Reads AI15 and AI16 (zero-based rows 14 and 15). If the first is positive
                    // and the second is zero or less, the text of E31 applies; otherwise, if the
                    // first exceeds the second, the text of E30 applies. Example: 500 and 0 gives
                    // E31, 500 and 300 gives E30, and 300 and 500 passes.
                    object tongSePhatSinhTrongKy = sViewTK.Cells[14, HTKKFile.ColumnLettersToIndex("AI") - 1].Value;
                    object tongTongThueKhauTruKyNay = sViewTK.Cells[15, HTKKFile.ColumnLettersToIndex("AI") - 1].Value;

                    if (ConvertHelpers.ToNumber(tongSePhatSinhTrongKy, ".") > 0 && ConvertHelpers.ToNumber(tongTongThueKhauTruKyNay, ".") <= 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, cellInfoTong.CellTemplate.RowIndex - 1, cellInfoTong.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_31")), 0);
                        check_Mua_Uy_Thac = 2;
                    }
                    else if (ConvertHelpers.ToNumber(tongSePhatSinhTrongKy, ".") > ConvertHelpers.ToNumber(tongTongThueKhauTruKyNay, "."))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, cellInfoTong.CellTemplate.RowIndex - 1, cellInfoTong.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_30")), 0);
                        check_Mua_Uy_Thac = 2;
                    }
                }

                for (int i = 0; i < sInfoTK.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sInfoTK.Tables[i];

                    int idxRowSheetStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    // One array serves each table and is reused for every row; only the indexes
                    // written below are refreshed, so the others keep null or earlier values.
                    string[] rowValues = new string[tableInfo.RowsInfo.Cells.Count];

                    for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                    {
                        //TABLE I, TABLE II
                        if (((ToKhaiInfo.SheetInfos[0].Tables[i].TableName == nameTable_01_TTDB_I)
                            || (ToKhaiInfo.SheetInfos[0].Tables[i].TableName == nameTable_01_TTDB_II)))
                        {
                            // Positions follow the table's row layout: 3 is G, 5 is P, 8 is S, 9
                            // is V, 10 is AA, 11 is AD, 12 is AG and 14 is AN.
                            rowValues[3] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_G].Value);
                            rowValues[5] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_P].Value);
                            rowValues[8] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_S].Value);
                            rowValues[9] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_V].Value);
                            rowValues[10] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_AA].Value);
                            rowValues[11] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_AD].Value);
                            rowValues[12] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_AG].Value);
                         
                            rowValues[14] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_AN].Value);

                            // GeneralFunctions.HaveToValidateRow decides from the row layout and
                            // these values whether the row is checked. Rows it skips have their V,
                            // AA and AG marks removed.
                            bool haveToValidateRow = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rowValues);

                            if (!haveToValidateRow)
                            {
                                // xóa hiển thị lỗi và không validate nếu dòng không cần kiểm tra
                                HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_V, false);
                                HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_AA, false);
                                HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_AG, false);

                                continue;
                            }

                            // An empty G means no item was picked; the cell gets the text of E28.
                            if (string.IsNullOrEmpty(rowValues[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, idxRowSheetStart + k, idxCol_G, forTemplateRegex_4, 0);
                                check_Mua_Uy_Thac = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_G, false);
                            }

                            if (ToKhaiInfo.SheetInfos[0].Tables[i].TableName == nameTable_01_TTDB_I
                                && !string.IsNullOrEmpty(rowValues[3]))
                            {
                                // Duplicate test for table I. The key is the G text joined with
                                // the P text, counted over the stored RowsValues rather than the
                                // sheet. Two rows with item A and unit kg therefore both get
                                // message 0261 from ../Project/Message.xml.
                                string maHangHoaHangHoa = rowValues[3] + rowValues[5];
                                if (tableInfo.RowsValues.Count(p => p.RowValue[3] + p.RowValue[5] == maHangHoaHangHoa) > 1)
                                {
                                    XMLMessage m = new XMLMessage("../Project/Message.xml");
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxRowSheetStart + k, idxCol_G, m.GetMessage("0261"), 0);
                                    check_Mua_Uy_Thac = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_G, false);
                                }
                            }

                            // Bỏ rule khi chọn N34 (check ủy thác)
                            if (!isCheckN34)
                            {
                                // A V value equal to the template default of cell 9 counts as not
                                // entered and gets the text of E16.
                                if (!string.IsNullOrEmpty(rowValues[3])
                                    && rowValues[9] == tableInfo.RowsInfo.Cells[9].DefaultValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxRowSheetStart + k, idxCol_V, forTemplateRegex_0, 0);
                                    check_Mua_Uy_Thac = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_V, false);

                                // AA is compared as text with "0". A match gets the text of E17
                                // and sets the flag that suppresses the later AA ≥ V check.
                                if (!string.IsNullOrEmpty(rowValues[3])
                                    && rowValues[10] == "0")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxRowSheetStart + k, idxCol_AA, forTemplateRegex_1, 0);
                                    check_Mua_Uy_Thac = 2;
                                    haveLoggedErrorMuaUyThac = true;
                                }
                                else
                                    HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_AA, false);

                            }
                            else
                            {
                                // Neu co check n34 remove background pink
                                HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_V, false);
                                // With N34 ticked, both marks are cleared, since those columns are
                                // locked and are not checked.
                                HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_AA, false);
                            }

                            // A negative AN is shown on the AG cell with the text of E20, as AG is
                            // the amount subtracted in the AN formula.
                            double oValue = Convert.ToDouble(rowValues[14]);
                            if (oValue < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, idxRowSheetStart + k, idxCol_AG, forTemplateRegex_3, 0);
                                check_Mua_Uy_Thac = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_AG, false);

                            // These conversions run whatever the state of N34; the comparison
                            // below counts only when N34 is unticked.
                            double vValue = Convert.ToDouble(rowValues[9]);
                            double aaValue = Convert.ToDouble(rowValues[10]);

                            // AA must be below V. With V at 1,000, an AA of 1,000 is flagged with
                            // the text of E18 and an AA of 900 passes, which matches the AA
                            // formula dividing V by more than one for a positive rate.
                            if (!string.IsNullOrEmpty(rowValues[3])
                                && aaValue >= vValue
                                && !isCheckN34
                                && !haveLoggedErrorMuaUyThac)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, idxRowSheetStart + k, idxCol_AA, forTemplateRegex_2, 0);
                                check_Mua_Uy_Thac = 2;
                            }
                            else if(!haveLoggedErrorMuaUyThac)
                                HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_AA, false);
                        }
                        //TABLE III_A,III_B,III_C
                        else
                        {
                            // Tables III A to C use only G, P, S and V and have no value rules.
                            rowValues[3] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_G].Value);
                            rowValues[5] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_P].Value);                           
                            rowValues[8] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_S].Value);
                            rowValues[9] = ConvertHelpers.ConvertToString(sViewTK.Cells[idxRowSheetStart + k, idxCol_V].Value);

                            bool haveToValidateRow = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rowValues);

                            if (!haveToValidateRow)
                            {
                                HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_G, false);
                                continue;
                            }

                            if (string.IsNullOrEmpty(rowValues[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, idxRowSheetStart + k, idxCol_G, forTemplateRegex_4, 0);
                                check_Mua_Uy_Thac = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_G, false);
                            }

                            if (!string.IsNullOrEmpty(rowValues[3]))
                            {
                                // The same G-plus-P duplicate rule as in table I, applied to each
                                // of these tables separately.
                                string maHangHoaHangHoa = rowValues[3] + rowValues[5];
                                if (tableInfo.RowsValues.Count(p => p.RowValue[3] + p.RowValue[5] == maHangHoaHangHoa) > 1)
                                {
                                    XMLMessage m = new XMLMessage("../Project/Message.xml");
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, idxRowSheetStart + k, idxCol_G, m.GetMessage("0261"), 0);
                                    check_Mua_Uy_Thac = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sViewTK, idxRowSheetStart + k, idxCol_G, false);
                                }
                            }                            
                        }

                        // Kiểm tra mã ngã ba vạch ngang
                        string strGetHangHoa = sViewTK.Cells[idxRowSheetStart + k, idxCol_G].Text.Trim();
                        // Runs for every checked row of every table, after the table-specific
                        // checks. It may add a pink mark on G but never removes one.
                        if (strGetHangHoa.StartsWith("-----") || strGetHangHoa.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, idxRowSheetStart + k, idxCol_G, forTemplateRegex_5, 0);
                            check_Mua_Uy_Thac = 2;
                        }
                    }
                }

                // Tab 0 becomes pink when any check failed and white otherwise.
                if (check_Mua_Uy_Thac == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (check_Mua_Uy_Thac == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm validate Bảng kê chi tiết tiêu thụ đặc biệt
        /// Phụ lục 01_1_TTĐB
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int check_Mua_Uy_Thac = 0;

                SheetView sViewTK = winFpSpread.Sheets[0];
                SheetView sViewPL1 = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo sInfoPL1 = ToKhaiInfo.SheetInfos[1];


                // Messages 0071 and 0112 come from HTKKFile.GetMessage by code; the others come
                // from cells in column E of the appendix sheet.
                string emptyRegex = HTKKFile.GetMessage("0071");
                string forTemplateRegex_0 = HTKKFile.GetMessage("0112");
                string forTemplateRegex_1 = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_21"));
                string forTemplateRegex_2 = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_24"));
                string forTemplateRegex_3 = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_25"));
                string forTemplateRegex_4 = HTKKFile.GetMessage(sViewPL1, GeneralFunctions.ArrayCellId("E_26"));

                //table_1
                HTKKCMCTableInfo tableInfoPL1 = null;
                // Without appendix sheet info, the row checks are skipped and the static-cell
                // lookups below yield nulls, which makes those totals 0.
                if (sInfoPL1 != null)
                    tableInfoPL1 = sInfoPL1.Tables.Find(table => table.TableName == "01_1_TTDB_I");
                if (tableInfoPL1 != null)
                {
                    int idxRowSheetStart = tableInfoPL1.Location.DataLocationTemplateRowStart - 1;

                    string[] rowValues = new string[tableInfoPL1.RowsInfo.Cells.Count];

                    for (int k = 0; k < tableInfoPL1.RowsValues.Count; k++)
                    {
                        // C to F are read as displayed text and G to K as values turned into
                        // strings; index 7 is not filled.
                        rowValues[1] = sViewPL1.Cells[idxRowSheetStart + k, idxCol_C_PL1].Text;
                        rowValues[2] = sViewPL1.Cells[idxRowSheetStart + k, idxCol_D_PL1].Text;
                        rowValues[3] = sViewPL1.Cells[idxRowSheetStart + k, idxCol_E_PL1].Text;
                        rowValues[4] = sViewPL1.Cells[idxRowSheetStart + k, idxCol_F_PL1].Text;
                        rowValues[5] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxRowSheetStart + k, idxCol_G_PL1].Value);
                        rowValues[6] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxRowSheetStart + k, idxCol_H_PL1].Value);
                        rowValues[8] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxRowSheetStart + k, idxCol_J_PL1].Value);
                        rowValues[9] = ConvertHelpers.ConvertToString(sViewPL1.Cells[idxRowSheetStart + k, idxCol_K_PL1].Value);

                        bool haveToValidateRow = GeneralFunctions.HaveToValidateRow(tableInfoPL1.RowsInfo, rowValues);

                        if (!haveToValidateRow)
                        {
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_E_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_F_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_G_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_H_PL1, false);
                            continue;
                        }
                        //kiểm tra dòng có trống ko
                        string s = rowValues[1].Replace(",", "").Replace(".", "").Replace("0", "")
                                    + rowValues[2].Replace(",", "").Replace(".", "").Replace("0", "")
                                    + rowValues[3].Replace(",", "").Replace(".", "").Replace("0", "")
                                    + rowValues[4].Replace(",", "").Replace(".", "").Replace("0", "")
                                    + rowValues[5].Replace(",", "").Replace(".", "").Replace("0", "")
                                    + rowValues[6].Replace(",", "").Replace(".", "").Replace("0", "")
                                    + rowValues[8].Replace(",", "").Replace(".", "").Replace("0", "")
                                    + rowValues[9].Replace(",", "").Replace(".", "").Replace("0", "");
                        // A row whose fields hold only dots, commas and zeros counts as blank:
                        // "0,00" reduces to nothing, while "10" reduces to "1". The first blank
                        // row clears its marks and ends the loop, so no later row is checked.
                        if (string.IsNullOrEmpty(s))
                        {
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_C_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_D_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_E_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_F_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_G_PL1, false);
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_H_PL1, false);                            
                            break;
                        }
                        // The first row (k = 0) is exempt from the required-field checks on C, D,
                        // E, F, G and H. From the second row on, an empty value gets the text of
                        // E21.
                        if (HTKKFormater.isNullString(rowValues[1]) && k > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRowSheetStart + k, idxCol_C_PL1, forTemplateRegex_1, 0);
                            check_Mua_Uy_Thac = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_C_PL1, false);

                        if (HTKKFormater.isNullString(rowValues[2]) && k > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRowSheetStart + k, idxCol_D_PL1, forTemplateRegex_1, 0);
                            check_Mua_Uy_Thac = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_D_PL1, false);

                        if (!String.IsNullOrEmpty(rowValues[3]))
                        {
                            DateTime _NgayThueCổHieuLuc;
                            // Dates must be in dd/MM/yyyy form; text that does not parse gets
                            // message 0071.
                            if (DateTime.TryParseExact(rowValues[3], "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _NgayThueCổHieuLuc))
                            {
                                // Both sides become month counts, 12 × year + month, with a
                                // missing Nam or Thang counting as 0. A date in the month after
                                // the period's month is flagged with message 0112; any date in the
                                // period's month or earlier passes, and the day is ignored.
                                int idxNgayThueCoHL = 12 * ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) + ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                                int NgayThueCoHL = 12 * _NgayThueCổHieuLuc.Year + _NgayThueCổHieuLuc.Month;
                                if (NgayThueCoHL > idxNgayThueCoHL)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRowSheetStart + k, idxCol_E_PL1, forTemplateRegex_0, 0);
                                    check_Mua_Uy_Thac = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_E_PL1, false);
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRowSheetStart + k, idxCol_E_PL1, emptyRegex, 0);
                                check_Mua_Uy_Thac = 2;
                            }
                        }
                        else
                        {
                            if (k > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRowSheetStart + k, idxCol_E_PL1, forTemplateRegex_1, 0);
                                check_Mua_Uy_Thac = 2;
                            }
                        }

                        if (string.IsNullOrEmpty(rowValues[4]) && k > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRowSheetStart + k, idxCol_F_PL1, forTemplateRegex_1, 0);
                            check_Mua_Uy_Thac = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_F_PL1, false);

                        // G and H must also be non-zero; "0" counts as missing, just like an empty
                        // value.
                        if ((string.IsNullOrEmpty(rowValues[5]) || Convert.ToDouble(rowValues[5]) == 0) && k > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRowSheetStart + k, idxCol_G_PL1, forTemplateRegex_1, 0);
                            check_Mua_Uy_Thac = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_G_PL1, false);

                        if ((string.IsNullOrEmpty(rowValues[6]) || Convert.ToDouble(rowValues[6]) == 0) && k > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewPL1, idxRowSheetStart + k, idxCol_H_PL1, forTemplateRegex_1, 0);
                            check_Mua_Uy_Thac = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sViewPL1, idxRowSheetStart + k, idxCol_H_PL1, false);
                    }
                }

                #region validate ct10tn > ct10 tk
                // The static totals are found by their XML path; the ?. keeps them null when the
                // sheet info is missing.
                HTKKCMCCellInfo cellInfo_thuDaKhau_Pl1 = sInfoPL1?.StaticCells.Find(cell => cell.Path == "Pluc_01_1_TTDB/TTinThueNLMVao/tong_ct10");
                HTKKCMCCellInfo cellInfo_thuDaKhautru_PL = sInfoPL1?.StaticCells.Find(cell => cell.Path == "Pluc_01_1_TTDB/TTinThueNLDuocKTru/tong_ct7"); 
                HTKKCMCCellInfo cellInfo_thuDaKhautru_TK = sInfoTK?.StaticCells.Find(cell => cell.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietThueTTDB/tongThueKTru");
                
                double val_thuDaKhau_Pl1 = cellInfo_thuDaKhau_Pl1 != null ? Convert.ToDouble(sViewPL1.Cells[cellInfo_thuDaKhau_Pl1.CellTemplate.RowIndex - 1, cellInfo_thuDaKhau_Pl1.CellTemplate.ColIndex - 1].Value) : 0;

                double val_thuDaKhautru_Pl1 = cellInfo_thuDaKhautru_PL != null ? Convert.ToDouble(sViewPL1.Cells[cellInfo_thuDaKhautru_PL.CellTemplate.RowIndex - 1, cellInfo_thuDaKhautru_PL.CellTemplate.ColIndex - 1].Value) : 0;

                double val_thuDaKhautru_Tk = cellInfo_thuDaKhautru_TK != null ? Convert.ToDouble(sViewTK.Cells[cellInfo_thuDaKhautru_TK.CellTemplate.RowIndex - 1, cellInfo_thuDaKhautru_TK.CellTemplate.ColIndex - 1].Value) : 0;

                // tong_ct7 may not exceed tong_ct10. If it does, tong_ct7 is marked with the text
                // of E24; otherwise its mark is cleared.
                if (cellInfo_thuDaKhautru_PL != null)
                {
                    if (val_thuDaKhautru_Pl1 > val_thuDaKhau_Pl1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL1, cellInfo_thuDaKhautru_PL.CellTemplate.RowIndex - 1, cellInfo_thuDaKhautru_PL.CellTemplate.ColIndex - 1, forTemplateRegex_2, 0);
                        check_Mua_Uy_Thac = 2;
                    }
                    else
                        HTKKFile.RemoveValidateBackGround(sViewPL1, cellInfo_thuDaKhautru_PL.CellTemplate.RowIndex - 1, cellInfo_thuDaKhautru_PL.CellTemplate.ColIndex - 1);
                }

                // Tab 1 becomes pink when any check failed and white otherwise. The colour is set
                // through the appendix sheet's own FpSpread reference.
                if (check_Mua_Uy_Thac == 2)
                    sViewPL1.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (check_Mua_Uy_Thac == 1)
                    sViewPL1.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else sViewPL1.FpSpread.TabStrip[1].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm validate Bảng kê của Trung tâm thể dục thể thao, Trung tâm văn hóa, Nhà hát, Nhà khiêu vũ, Karaoke
        /// Phụ lục 01_TT146 - BK01
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The level starts from levelWarning[2], or 0 when that key is absent, so a level
                // passed in can keep the tab yellow or pink even when these checks pass.
                int nError = 0;
                levelWarning.TryGetValue(2, out nError);

                SheetView sViewTSN = winFpSpread.Sheets[2];                

                int numberColumnA = HTKKFile.ColumnLettersToIndex("B");
                int numberColumnF = HTKKFile.ColumnLettersToIndex("F");
                int numberColumnL = HTKKFile.ColumnLettersToIndex("L");
                int numberCOlumnO = HTKKFile.ColumnLettersToIndex("O");

                HTKKCMCSheetInfo _ScheetInfoPL_Bk01 = ToKhaiInfo.SheetInfos[2];

                // The texts in column E of the last sheet, rows 40 to 42, serve as messages for
                // the checks below.
                string nguoiLap = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string ngayLap = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string trungTuongMuaHang = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // The date in J21 is read through GeneralFunctions.GetValueCustom, which takes a
                // one-based row and column.
                string strNgayLapBk = GeneralFunctions.GetValueCustom(sViewTSN, GeneralFunctions.ArrayCellId("J_21")[1] + 1, GeneralFunctions.ArrayCellId("J_21")[0] + 1, "14");
                if (String.IsNullOrEmpty(strNgayLapBk))
                {
                    // An empty date is marked with the text of the last sheet's E42 and sets the
                    // level to 2.
                    HTKKFile.SetNodeBackGroundPink(sViewTSN, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("j_21")[0], ngayLap, 0);
                    nError = 2;
                }
                else
                {
                    DateTime ngayLapBaoCao;
                    HTKKFormater.IsDateTime(strNgayLapBk, "dd/MM/yyyy", out ngayLapBaoCao);
                    // A date later than the current moment is marked with the text of E41 and sets
                    // the level to 2.
                    if (DateTime.Compare(ngayLapBaoCao, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTSN, GeneralFunctions.ArrayCellId("J_21")[1], GeneralFunctions.ArrayCellId("J_21")[0], nguoiLap, 0);
                        nError = 2;
                    }
                }
                                
                // Kiểm tra so khớp với mã ca sin 20200 trên tờ khai 01 TTDB
                string pathTongCong = "Pluc_01_TT146/PLPhieuTHDoanhThu/BKDoanhThu/tongCong";
                // The sum cell's mark is cleared before its value is compared.
                HTKKCMCCellInfo cellInfoTongCong = _ScheetInfoPL_Bk01.StaticCells.FirstOrDefault(x => x.Path == pathTongCong);
                HTKKFile.RemoveValidateBackGround(sViewTSN, cellInfoTongCong.CellTemplate.RowIndex - 1, cellInfoTongCong.CellTemplate.ColIndex - 1);
                double tongCong = Convert.ToDouble(sViewTSN.Cells[cellInfoTongCong.CellTemplate.RowIndex - 1, cellInfoTongCong.CellTemplate.ColIndex - 1].Value);

                // đi tìm item 20200
                var _TableTk1 = ToKhaiInfo.SheetInfos[0].Tables[1];

                // Scans the second table of sheet 0 (index 1) for the first row whose F text
                // equals maCaSiNo and takes its V value. Without a match, doanhThu stays 0.
                int rowStartTableTk112 = _TableTk1.Location.DataLocationTemplateRowStart;
                int numberColumnVTk101 = HTKKFile.ColumnLettersToIndex("V");
                int numberColumnFTk101 = HTKKFile.ColumnLettersToIndex("F");

                double doanhThu = 0;
                
                for (int i_rowInd = 0; i_rowInd < _TableTk1.RowsValues.Count; i_rowInd++)
                {
                    string maHang = winFpSpread.Sheets[0].Cells[rowStartTableTk112 + i_rowInd - 1, numberColumnFTk101 - 1].Text;
                    double dtChiuThueGtgt = Convert.ToDouble(winFpSpread.Sheets[0].Cells[rowStartTableTk112 + i_rowInd - 1, numberColumnVTk101 - 1].Value);
                    if (maHang == maCaSiNo)
                    {
                        doanhThu = dtChiuThueGtgt;
                        break;
                    }
                }

                // The sum divided by 1.1 and rounded must equal the rounded V value. Example: a
                // sum of 11,000,000 gives 10,000,000, so V = 10,000,000 passes, while V =
                // 9,999,000 makes the sum cell yellow with the text of E40. A mismatch raises the
                // level to 1 unless it is already 2.
                if ( Math.Round(doanhThu, 0) != Math.Round((tongCong / 1.1), 0))
                {                    
                    HTKKFile.SetNodeBackGroundYellow(sViewTSN, cellInfoTongCong.CellTemplate.RowIndex - 1, cellInfoTongCong.CellTemplate.ColIndex - 1, trungTuongMuaHang);                  
                    if (nError != 2) nError = 1;
                }

                // The level chooses tab 2's colour; exceptions in this method are only logged.
                if (nError == 2)
                    sViewTSN.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (nError == 1)
                    sViewTSN.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else sViewTSN.FpSpread.TabStrip[2].BackColor = Color.White;

            }catch(Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void ClearAndLockCellTK(SheetView sViewTK, HTKKCMCSheetInfo sInfoTK, bool isBindData, bool isCheckN34)
        {
            try
            {
                List<int> idxExceptThue = new List<int> { idxCol_S, idxCol_V, idxCol_AA, idxCol_AD };

                HTKKCMCTableInfo _tableI = sInfoTK.Tables.Find(table => table.TableName == "01_TTDB_I");

                int idxRowSheetStart = _tableI.Location.DataLocationTemplateRowStart - 1;
                for (int k = 0; k < _tableI.RowsValues.Count; k++)
                {
                    for (int j = 0; j < _tableI.RowsInfo.Cells.Count; j++)
                    {
                        HTKKCMCTableCellInfo cellInfo = _tableI.RowsInfo.Cells[j];
                        if (idxExceptThue.Contains(cellInfo.CellTemplate.ColIndex - 1))
                        {
                            // Equivalent to !isBindData && isCheckN34: on bind, or with N34
                            // unticked, the values are kept.
                            if (!(isBindData || !isCheckN34))
                            {
                                SetDefaultValueToTableCell(sViewTK, cellInfo, idxRowSheetStart + k);
                            }
                            if (idxCol_AD != cellInfo.CellTemplate.ColIndex - 1)
                            {
                                sViewTK.Cells[idxRowSheetStart + k, cellInfo.CellTemplate.ColIndex - 1].Locked = isCheckN34;
                            }
                        }
                    }
                }

                // The same steps for table II.
                HTKKCMCTableInfo _tableII = sInfoTK.Tables.Find(table => table.TableName == "01_TTDB_II");

                int idxRowSheetStart_4_1 = _tableII.Location.DataLocationTemplateRowStart - 1;
                for (int k = 0; k < _tableII.RowsValues.Count; k++)
                {
                    for (int j = 0; j < _tableII.RowsInfo.Cells.Count; j++)
                    {
                        HTKKCMCTableCellInfo cellInfo = _tableII.RowsInfo.Cells[j];
                        if (idxExceptThue.Contains(cellInfo.CellTemplate.ColIndex - 1))
                        {
                            if (!(isBindData || !isCheckN34))
                            {
                                SetDefaultValueToTableCell(sViewTK, cellInfo, idxRowSheetStart_4_1 + k);
                            }
                            if (idxCol_AD != cellInfo.CellTemplate.ColIndex - 1)
                            {
                                sViewTK.Cells[idxRowSheetStart_4_1 + k, cellInfo.CellTemplate.ColIndex - 1].Locked = isCheckN34;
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
        /// Resets numeric cells in every row of every appendix table. A cell with control type 16,
        /// or with control type 0 and a cell type named NumberCellType, gets its DefaultValue, or
        /// "0" when none is set. All other cells keep their values.
        /// </summary>
        private void ClearCellNumberPL1(SheetView sViewPL1, HTKKCMCSheetInfo sInfoPL1)
        {
            try
            {
                for (int i = 0; i < sInfoPL1.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sInfoPL1.Tables[i];

                    int idxRowSheetStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    if (tableInfo.RowsValues.Count > 0)
                    {
                        for (int k = 0; k < tableInfo.RowsValues.Count; k++)
                        {
                            for (int j = 0; j < tableInfo.RowsInfo.Cells.Count; j++)
                            {
                                HTKKCMCTableCellInfo cellInfo = tableInfo.RowsInfo.Cells[j];
                                ICellType type = sViewPL1.Cells[idxRowSheetStart + k, cellInfo.CellTemplate.ColIndex - 1].CellType;
                                if (cellInfo.Controltype == "16" || (cellInfo.Controltype == "0" && type.ToString() == "NumberCellType"))
                                {
                                    string ov = cellInfo.DefaultValue != null ? cellInfo.DefaultValue : "0";
                                    sViewPL1.Cells[idxRowSheetStart + k, cellInfo.CellTemplate.ColIndex - 1].Value = ov;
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
        /// Hàm set giá trị cho các cell trong một table
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="cellInfo"></param>
        private void SetDefaultValueToTableCell(SheetView sView, HTKKCMCTableCellInfo cellInfo, int idxRow)
        {
            try
            {
                // Chooses the value in this order: the template's DefaultValue; otherwise "0" for
                // control type 16 and empty for any other control type; otherwise, with no control
                // type, "0" for a number cell and empty for anything else, including a cell with
                // no type.
                string defaultValue = "";
                if (cellInfo.DefaultValue != null)
                {
                    defaultValue = cellInfo.DefaultValue;
                }
                else
                {
                    if (cellInfo.Controltype != null)
                    {
                        if (cellInfo.Controltype == "16")
                            defaultValue = "0";
                        else defaultValue = "";
                    }
                    else
                    {
                        ICellType type = sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].CellType;
                        if (type != null)
                        {
                            if (type.ToString() == "NumberCellType")
                                defaultValue = "0";
                            else defaultValue = "";
                        }
                    }
                }
                sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].Text = defaultValue;
                // The reset cell is locked too, which is how AD becomes locked when
                // ClearAndLockCellTK clears it.
                sView.Cells[idxRow, cellInfo.CellTemplate.ColIndex - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm thực hiện set giá trị cho một dòng
        /// </summary>
        /// <param name="sViewPL1"></param>
        /// <param name="rowInfo"></param>
        /// <param name="idxRow"></param>
        private void SetDefaultValueToRow(SheetView sViewPL1, HTKKCMCRowInfo rowInfo, int idxRow)
        {
            try
            {                
                // Uses the same choice of default as SetDefaultValueToTableCell for every cell of
                // the row, but leaves the Locked flags unchanged.
                foreach (HTKKCMCTableCellInfo cellInfo in rowInfo.Cells)
                {
                    string defaultValue = "";
                    int j = cellInfo.CellTemplate.ColIndex - 1;
                    if (cellInfo.DefaultValue != null)
                        defaultValue = cellInfo.DefaultValue;
                    else
                    {
                        if (cellInfo.Controltype != null)
                        {
                            if (cellInfo.Controltype == "16")
                                defaultValue = "0";
                            else defaultValue = "";
                        }
                        else
                        {
                            ICellType type = sViewPL1.Cells[idxRow, j].CellType;
                            if (type.ToString() == "NumberCellType")
                                defaultValue = "0";
                            else defaultValue = "";
                        }
                    }
                    sViewPL1.Cells[idxRow, j].Text = defaultValue;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm thực hiện đọc danh mục hàng hóa chịu thuế tiêu thụ đặc biệt
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {

                string pathDmTtbDb = pathFile;

                // Cached: once the code map is filled, later calls return it at once, whatever
                // path is given.
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                Dictionary<string, string[]> dmThueTieuThuDBData = new Dictionary<string, string[]>();
                Dictionary<string, string> dmThueTieuThuDBDesc = new Dictionary<string, string>();
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;

                // A missing file returns null and leaves both maps unchanged.
                if (!File.Exists(pathDmTtbDb))
                    return null;

                xmldoc.Load(pathDmTtbDb);
                XmlNodeList xmlnodelist = xmldoc.GetElementsByTagName("Cell");

                foreach (XmlNode xmlnode in xmlnodelist)
                {
                    // Each Cell element's Value attribute is split on the literal "###". Field 1
                    // is the code, 2 the name and 4 the rate, and the last field must be "1" for
                    // the entry to count.
                    string value = xmlnode.Attributes["Value"].Value;
                    string[] data = Regex.Split(value, "###");
                    if (data.Length > 2)
                    {
                        // Goods codes start with 1. Example: the fields
                        // "a###101###Name###kg###10###0###1" give key "101" and description "Name
                        // (10 %)". Accepted entries need at least five fields; otherwise reading
                        // field 4 throws, and the method logs the error and returns null.
                        if (data[1].StartsWith("1") && data[data.Length - 1] == "1")
                        {
                            string key = data[1];

                            string desc = data[2].Trim();
                            string ts = data[4].Trim();
                            if (!String.IsNullOrEmpty(ts))
                            {
                                desc = desc + " (" + ts + " %)";
                            }
                            // The first occurrence wins. A repeated code keeps its first
                            // description, and a repeated description keeps its first field array,
                            // so two codes with the same description share one array.
                            if (!dmThueTieuThuDBDesc.ContainsKey(key))
                                dmThueTieuThuDBDesc.Add(key, desc);

                            if (!dmThueTieuThuDBData.ContainsKey(desc))
                                dmThueTieuThuDBData.Add(desc, data);
                        }
                    }
                }

                // Both maps are replaced only after the whole file has been read, so a failure
                // leaves the previous maps in place.
                dicDMThueDB = dmThueTieuThuDBData;
                dicDMThueDBTmp = dmThueTieuThuDBDesc;

                return dmThueTieuThuDBDesc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the same two goods maps from several catalog sources, adding them in list order
        /// with the first occurrence winning. Each PathDm is read either as a new-format pair (a
        /// config and an item list, deserialized with HTKKSerializer) or as an old-format XML file
        /// parsed like GetDMThueTieuThuDB. A null or empty list returns null.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                CatalogItem item;
                Dictionary<string, string[]> dmThueTieuThuDBData = new Dictionary<string, string[]>();
                Dictionary<string, string> dmThueTieuThuDBDesc = new Dictionary<string, string>();
                Serializer s = new Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                    {
                        continue;
                    }
                    else
                    if (pathDm.dmNew)
                    {
                        // New-format sources without a data path or an initial save path are
                        // skipped.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        // The saved config file is preferred; pathSaveInt is the fallback when
                        // that file does not exist.
                        string dataPath = pathDm.pathSaveDataFile;

                        if (!File.Exists(dataPath))
                            dataPath = pathDm.pathSaveInt;

                        string xmlread = File.ReadAllText(dataPath);
                        dmconfig dmcfData = s.Deserialize<dmconfig>(xmlread);

                        xmlread = File.ReadAllText(pathDm.pathDataDm);
                        danhmuc dmData = s.Deserialize<danhmuc>(xmlread);
                        if (dmData == null || dmData.items.Count <= 0 || dmcfData == null || dmcfData.dmcfs.Count <= 0)
                        {
                            continue;
                        }

                        List<CatalogItem> items = dmData.items;

                        CatalogConfigEntry dmcfSelect = null;
                        // The first config entry whose type equals the catalog's type is used.
                        foreach (CatalogConfigEntry _dmcf in dmcfData.dmcfs)
                        {
                            if (!HTKKFormater.isNullString(_dmcf.type) && _dmcf.type.Equals(dmData.type))
                            {
                                dmcfSelect = _dmcf;
                                break;
                            }
                        }
                        // No matching config entry, or one without cells, returns null for the
                        // whole call: entries gathered from earlier sources are dropped and
                        // nothing is cached.
                        if (dmcfSelect == null || dmcfSelect.cells == null || dmcfSelect.cells.Count == 0)
                            return null;

                        for (int i = 0; i < items.Count; i++)
                        {
                            CatalogItem _item = items[i];
                            item = _item;
                            // With an empty active list, every goods item whose check value parses
                            // as true is taken. Otherwise, only items whose id appears as ~id~ in
                            // active and whose check is exactly "true" are taken.
                            if (HTKKFormater.isNullString(dmcfSelect.active))
                            {
                                if (!HTKKFormater.isNullString(_item.check) && Convert.ToBoolean(_item.check))
                                {
                                    if (_item.ma.StartsWith("1"))
                                    {
                                        // The field array follows the old file layout, so
                                        // CellEditchange_0 reads index 1 as the code, 3 as the
                                        // unit and 4 as the rate; the last two fields are fixed as
                                        // "0" and "1".
                                        string[] data = { _item.id, _item.ma, _item.ten, _item.dvt, _item.thuesuat, "0", "1" };
                                        string key = data[1];
                                        string desc = data[2];
                                        if (!String.IsNullOrEmpty(_item.thuesuat))
                                        {
                                            desc = desc + " (" + _item.thuesuat + " %)";
                                        }
                                        // GeneralFunctions.GetParentDanhMuc gets both maps by ref,
                                        // together with the item's macha, and runs before the item
                                        // itself is added. Anything it adds for that parent
                                        // therefore comes first and wins on duplicates.
                                        GeneralFunctions.GetParentDanhMuc(ref dmThueTieuThuDBDesc, ref dmThueTieuThuDBData, _item.macha, dmData.items);
                                        if (!dmThueTieuThuDBDesc.ContainsKey(key))
                                            dmThueTieuThuDBDesc.Add(key, desc);

                                        if (!dmThueTieuThuDBData.ContainsKey(desc))
                                            dmThueTieuThuDBData.Add(desc, data);
                                    }
                                }
                            }
                            else
                            {
                                if (dmcfSelect.active.IndexOf("~" + _item.id + "~") > -1)
                                {
                                    if (_item.ma.StartsWith("1") && "true".Equals(_item.check))
                                    {
                                        string[] data = { _item.id, _item.ma, _item.ten, _item.dvt, _item.thuesuat, "0", "1" };
                                        string key = data[1];
                                        string desc = data[2];
                                        if (!String.IsNullOrEmpty(_item.thuesuat))
                                        {
                                            desc = desc + " (" + _item.thuesuat + " %)";
                                        }
                                        GeneralFunctions.GetParentDanhMuc(ref dmThueTieuThuDBDesc, ref dmThueTieuThuDBData, _item.macha, dmData.items);
                                        if (!dmThueTieuThuDBDesc.ContainsKey(key))
                                            dmThueTieuThuDBDesc.Add(key, desc);

                                        if (!dmThueTieuThuDBData.ContainsKey(desc))
                                            dmThueTieuThuDBData.Add(desc, data);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {

                        // Old-format sources use pathSaveDataFileOld, falling back to
                        // pathSaveIntOld.
                        string fileSave = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(fileSave))
                            fileSave = pathDm.pathSaveIntOld;

                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.XmlResolver = null;
                        xmldoc.Load(fileSave);
                        XmlNodeList xmlnodelist = xmldoc.GetElementsByTagName("Cell");

                        foreach (XmlNode xmlnode in xmlnodelist)
                        {
                            string value = xmlnode.Attributes["Value"].Value;
                            string[] data = Regex.Split(value, "###");
                            if (data.Length > 2)
                            {
                                if (data[1].StartsWith("1") && data[data.Length - 1] == "1")
                                {
                                    string key = data[1];
                                    string desc = data[2].Trim();
                                    string ts = data[4].Trim();
                                    if (!String.IsNullOrEmpty(ts))
                                    {
                                        desc = desc + " (" + ts + " %)";
                                    }
                                    if (!dmThueTieuThuDBDesc.ContainsKey(key))
                                        dmThueTieuThuDBDesc.Add(key, desc);

                                    if (!dmThueTieuThuDBData.ContainsKey(desc))
                                        dmThueTieuThuDBData.Add(desc, data);
                                }
                            }
                        }
                    }
                }



                dicDMThueDB = dmThueTieuThuDBData;
                dicDMThueDBTmp = dmThueTieuThuDBDesc;

                return dmThueTieuThuDBDesc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Hàm thực hiện đọc danh mục dịch vụ chịu thuế tiêu thụ đặc biệt
        ///  Tờ khai chính 01_TTĐB
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDichVuThueTieuThuDB(string pathFile)
        {
            try
            {
                string pathDmTtbDb = pathFile;

                // Cached on dicDichVuThueDBTmp, independently of the goods cache.
                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;

                Dictionary<string, string[]> dmThueTieuThuDBData = new Dictionary<string, string[]>();
                Dictionary<string, string> dmThueTieuThuDBDesc = new Dictionary<string, string>();
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;

                if (!File.Exists(pathDmTtbDb))
                    return null;

                xmldoc.Load(pathDmTtbDb);
                XmlNodeList xmlnodelist = xmldoc.GetElementsByTagName("Cell");

                foreach (XmlNode xmlnode in xmlnodelist)
                {
                    string value = xmlnode.Attributes["Value"].Value;
                    string[] data = Regex.Split(value, "###");
                    if (data.Length > 2)
                    {
                        // Service codes start with 2. Unlike goods, the rate is not added to the
                        // description, so the G text of a table II row is the plain name.
                        if (data[1].StartsWith("2")
                            && data[data.Length - 1] == "1")
                        {
                            string key = data[1];
                            string desc = data[2].Trim();
                            if (!dmThueTieuThuDBDesc.ContainsKey(key))
                                dmThueTieuThuDBDesc.Add(key, desc);

                            if (!dmThueTieuThuDBData.ContainsKey(desc))
                                dmThueTieuThuDBData.Add(desc, data);
                        }
                    }
                }

                dicDichVuThueDB = dmThueTieuThuDBData;
                dicDichVuThueDBTmp = dmThueTieuThuDBDesc;

                return dmThueTieuThuDBDesc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Service version of GetDMThueTieuThuDBNew: the same sources and rules, but it keeps codes
        /// that start with 2 and uses the plain names as descriptions.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDBNew(List<PathDm> pathDms)
        {
            try
            {
                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;
                CatalogItem item;
                Dictionary<string, string[]> dmThueTieuThuDBData = new Dictionary<string, string[]>();
                Dictionary<string, string> dmThueTieuThuDBDesc = new Dictionary<string, string>();
                Serializer s = new Serializer();

                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (PathDm pathDm in pathDms)
                {
                    if (pathDm == null)
                    {
                        continue;
                    }
                    else
                    if (pathDm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        string dataPath = pathDm.pathSaveDataFile;

                        if (!File.Exists(dataPath))
                            dataPath = pathDm.pathSaveInt;

                        string xmlread = File.ReadAllText(dataPath);
                        dmconfig dmcfData = s.Deserialize<dmconfig>(xmlread);

                        xmlread = File.ReadAllText(pathDm.pathDataDm);
                        danhmuc dmData = s.Deserialize<danhmuc>(xmlread);
                        if (dmData == null || dmData.items.Count <= 0 || dmcfData == null || dmcfData.dmcfs.Count <= 0)
                        {
                            continue;
                        }

                        List<CatalogItem> items = dmData.items;

                        CatalogConfigEntry dmcfSelect = null;
                        foreach (CatalogConfigEntry _dmcf in dmcfData.dmcfs)
                        {
                            if (!HTKKFormater.isNullString(_dmcf.type) && _dmcf.type.Equals(dmData.type))
                            {
                                dmcfSelect = _dmcf;
                                break;
                            }
                        }
                        // As with goods, a source without a usable config entry ends the whole
                        // call with null.
                        if (dmcfSelect == null || dmcfSelect.cells == null || dmcfSelect.cells.Count == 0)
                            return null;
                        for (int i = 0; i < items.Count; i++)
                        {
                            CatalogItem _item = items[i];
                            item = _item;
                            if (HTKKFormater.isNullString(dmcfSelect.active))
                            {
                                if (!HTKKFormater.isNullString(_item.check) && Convert.ToBoolean(_item.check))
                                {
                                    if (_item.ma.StartsWith("2"))
                                    {
                                        string[] data = { _item.id, _item.ma, _item.ten, _item.dvt, _item.thuesuat, "0", "1" };
                                        string key = data[1];
                                        string desc = data[2];
                                        GeneralFunctions.GetParentDanhMuc(ref dmThueTieuThuDBDesc, ref dmThueTieuThuDBData, _item.macha, dmData.items);
                                        if (!dmThueTieuThuDBDesc.ContainsKey(key))
                                            dmThueTieuThuDBDesc.Add(key, desc);

                                        if (!dmThueTieuThuDBData.ContainsKey(desc))
                                            dmThueTieuThuDBData.Add(desc, data);
                                    }
                                }
                            }
                            else
                            {
                                if (dmcfSelect.active.IndexOf("~" + _item.id + "~") > -1)
                                {
                                    if (_item.ma.StartsWith("2") && "true".Equals(_item.check))
                                    {
                                        string[] data = { _item.id, _item.ma, _item.ten, _item.dvt, _item.thuesuat, "0", "1" };
                                        string key = data[1];
                                        string desc = data[2];
                                        GeneralFunctions.GetParentDanhMuc(ref dmThueTieuThuDBDesc, ref dmThueTieuThuDBData, _item.macha, dmData.items);
                                        if (!dmThueTieuThuDBDesc.ContainsKey(key))
                                            dmThueTieuThuDBDesc.Add(key, desc);

                                        if (!dmThueTieuThuDBData.ContainsKey(desc))
                                            dmThueTieuThuDBData.Add(desc, data);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string fileSave = pathDm.pathSaveDataFileOld;
                        if (!File.Exists(fileSave))
                            fileSave = pathDm.pathSaveIntOld;
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.XmlResolver = null;
                        xmldoc.Load(fileSave);
                        XmlNodeList xmlnodelist = xmldoc.GetElementsByTagName("Cell");

                        foreach (XmlNode xmlnode in xmlnodelist)
                        {
                            string value = xmlnode.Attributes["Value"].Value;
                            string[] data = Regex.Split(value, "###");
                            if (data.Length > 2)
                            {
                                if (data[1].StartsWith("2") && data[data.Length - 1] == "1")
                                {
                                    string key = data[1];
                                    string desc = data[2].Trim();
                                    if (!dmThueTieuThuDBDesc.ContainsKey(key))
                                        dmThueTieuThuDBDesc.Add(key, desc);

                                    if (!dmThueTieuThuDBData.ContainsKey(desc))
                                        dmThueTieuThuDBData.Add(desc, data);
                                }
                            }
                        }
                    }
                }

                dicDichVuThueDB = dmThueTieuThuDBData;
                dicDichVuThueDBTmp = dmThueTieuThuDBDesc;

                return dmThueTieuThuDBDesc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Loads unit names from the value attributes of Item elements and numbers them from "1" in
        /// document order; the map is cached after the first successful load. A missing file or
        /// attribute is logged and gives null.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                Dictionary<string, string> dmDonViDesc = new Dictionary<string, string>();
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(pathFile);
                XmlNodeList xmlnodelist = xmldoc.GetElementsByTagName("Item");

                int k = 0;
                foreach (XmlNode xmlnode in xmlnodelist)
                {
                    string value = xmlnode.Attributes["value"].Value;
                    k++;
                    dmDonViDesc.Add(k.ToString(), value);
                }
                dicDMDonVi = dmDonViDesc;
                return dmDonViDesc;
            }
            catch(Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// After an XML import, turns the codes left in column F into the descriptions shown in
        /// column G. For each of the five sheet-0 tables, the G combo editor of the first data row
        /// supplies the parallel Items and ItemData lists. Each row whose G cell type is named
        /// TaxComboBoxCellType and whose F text is found in ItemData gets the Items entry at the
        /// same position. Errors are only logged.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
           HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];

                #region Khởi tạo đối tượng
                string[] tables = { "01_TTDB_I", "01_TTDB_II", "01_TTDB_III_A", "01_TTDB_III_B", "01_TTDB_III_C" };
                string[] itemsDescription = null;
                string[] itemsData = null;
                #endregion

                for (int i = 0; i < tables.Length; i++)
                {
                    string tableName = tables[i];

                    #region Lấy table hàng hóa
                    HTKKCMCSheetInfo toKhai = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table = toKhai.Tables.Find(_table => _table.TableName == tableName);
                    int rowStart = table.Location.DataLocationTemplateRowStart;
                    int rowEnd = rowStart + table.RowsValues.Count - 1;
                    #endregion

                    ComboBoxCellType ct_hhdv = new ComboBoxCellType();
                    // All rows of a table use the lists from the editor of the table's first row.
                    // If that editor is not a ComboBoxCellType, the cast throws and the error is
                    // logged.
                    ct_hhdv = (ComboBoxCellType)sViewTK.Cells[rowStart - 1, HTKKFile.ColumnLettersToIndex("G") - 1].Editor;
                    itemsDescription = ct_hhdv.Items;
                    itemsData = ct_hhdv.ItemData;
                    string val_maHangHoa = string.Empty;
                    string val_nhapTay = string.Empty;
                    Dictionary<string, string> dictHHDV = new Dictionary<string, string>();
                    for (int rowInd = rowStart; rowInd <= rowEnd; rowInd++)
                    {
                        val_nhapTay = sViewTK.Cells[rowInd - 1, HTKKFile.ColumnLettersToIndex("F") - 1].Text;
                        ICellType cellType = sViewTK.Cells[rowInd - 1, HTKKFile.ColumnLettersToIndex("G") - 1].CellType;
                        if (cellType.ToString() == "TaxComboBoxCellType")
                        {
                            List<string> lstItemData = new List<string>(itemsData);
                            // Example: with ItemData ["101", "102"] and Items ["A", "B"], an F
                            // text of "102" sets G to "B"; an F text not in the list leaves G as
                            // it is.
                            if (lstItemData.Contains(val_nhapTay))
                            {
                                int indexInItemData = lstItemData.IndexOf(val_nhapTay);
                                val_maHangHoa = itemsDescription[indexInItemData];
                                sViewTK.Cells[rowInd - 1, HTKKFile.ColumnLettersToIndex("G") - 1].Text = val_maHangHoa;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an Excel import, replays CellChange_1 as a column J edit for each row, so the
        /// appendix K cells get the H minus J formula again. The loop stops one short of the table
        /// count, so the last table in the list is left out; with two tables, only the first is
        /// processed. Errors are only logged.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {  
                SheetView sViewPL1 = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo _PLSheetInfo = ToKhaiInfo.SheetInfos[1];

                if(_PLSheetInfo != null) { 
                    for (int i = 0; i < _PLSheetInfo.Tables.Count-1; i++)
                    {
                        for (int j = 0; j < _PLSheetInfo.Tables[i].RowsValues.Count; j++)
                        {                            
                            // Row numbers are one-based (template start plus j), and idxCol_J_PL1
                            // + 1 makes CellChange_1 treat the call as a J edit.
                            CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, _PLSheetInfo.Tables[i].Location.DataLocationTemplateRowStart + j, idxCol_J_PL1 + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Button handler for sheet 2: the active cell B6 (zero-based row 5, column 1) opens the
        /// revenue list template.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int icol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int irow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int idxSheet = winFpSpread.ActiveSheetIndex;

                if (irow == 5 && icol == 1)
                {
                    ShowBangKe("BangKe_THDT_TTDB.xls");
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
