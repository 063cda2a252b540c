/*
 * Drives the spreadsheet form of an excise tax declaration: a main sheet (index 0) and two
 * optional appendix sheets (indexes 1 and 2), each described by the matching entry of
 * ToKhaiInfo.SheetInfos. Catalogue loaders read goods, service, lottery and unit lists from XML
 * files into dictionaries kept on the instance. The combobox handler, the import finisher and the
 * lottery setup look up the label in column G in those dictionaries to fill codes, units, rates
 * and sub-item codes, so a loader must run before them. Cell-change handlers copy helper columns
 * into value columns, refresh comboboxes and re-run the per-province aggregation on sheet 2. The
 * three Validate methods mark bad cells pink and colour their sheet's tab.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Drawing;

using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    public class ExciseTaxDeclarationSheet
    {
        /// <summary>
        /// Goods catalogue keyed by display label. Each value holds the split record: index 1 is
        /// the code, 3 the unit and 4 the rate, which are the positions UpdateTaxComboboxes and
        /// FinishImportXML read. Both goods loaders replace it as a whole after a load that
        /// completes.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Goods code to display label, the map the goods loaders return. A non-empty count makes
        /// both goods loaders return early. Whichever loader fills it first therefore serves every
        /// later call to either of them.
        /// </summary>
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Service catalogue keyed by display label, with the same part positions as the goods
        /// catalogue. It is consulted for labels that are not goods labels.
        /// </summary>
        private Dictionary<string, string[]> dicDichVuThueDB = new Dictionary<string, string[]>();
        /// <summary>
        /// Service code to label. A non-empty count means loaded, so both service loaders return it
        /// without reading files again.
        /// </summary>
        private Dictionary<string, string> dicDichVuThueDBTmp = new Dictionary<string, string>();
        /// <summary>
        /// Lottery catalogue keyed by part 0 of each record, holding every split part. Lookups
        /// search it by part 1, the label, so they scan all entries rather than using the key.
        /// </summary>
        private Dictionary<string, string[]> dicDanhMucSoXoDienToan = new Dictionary<string, string[]>();
        /// <summary>
        /// Lottery part 0 to trimmed part 1. NeuChonXoSoDienToan uses it as the combobox list for
        /// column G, and its count is the loaded flag checked by GetDMSoXoDienToan.
        /// </summary>
        private Dictionary<string, string> dicDanhMucSoXoDienToanTmp = new Dictionary<string, string>();
        /// <summary>
        /// Unit list keyed by position, "1" for the first entry, filled once by GetDMTTDBDonVi.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Relative path, so the lottery catalogue file is resolved against the process's current
        /// directory when it is loaded.
        /// </summary>
        private string FOLDER_DM = "..\\InterfaceIni";

        /// <summary>
        /// Table names matched against HTKKCMCTableInfo.TableName, so tables on sheet 0 are found
        /// by name whatever their order in SheetInfo.Tables.
        /// </summary>
        private string nameTable_01_TTDB_I_1 = "01_TTDB_I_1";
        private string nameTable_01_TTDB_I_2 = "01_TTDB_I_2";
        private string nameTable_01_TTDB_II = "01_TTDB_II";
        private string nameTable_01_TTDB_III_A = "01_TTDB_III_A";
        private string nameTable_01_TTDB_III_B = "01_TTDB_III_B";
        private string nameTable_01_TTDB_III_C = "01_TTDB_III_C";
        
        #region Khai bao vi tri cac o tren phu luc

        /// <summary>
        /// Each ArrayCellId result is read as [1] row and [0] column when indexing Cells. The same
        /// values are passed with one added to both when handed to LockUnLockCol.
        /// </summary>
        private int[] cellNopTruSoChinh = GeneralFunctions.ArrayCellId("AT_13");
        /// <summary>
        /// These cells receive 1 when the matching appendix sheet exists and 0 when it does not.
        /// AutoBindData_0, ClearData_1 and Refresh_1 keep them in step.
        /// </summary>
        private int[] cellPhuLuc1 = GeneralFunctions.ArrayCellId("AT_15");
        private int[] cellPhuLuc2 = GeneralFunctions.ArrayCellId("AT_16");
        /// <summary>
        /// Cells for items 11c, 11b and 11a, each with a code cell in column AT, and cellCt09 and
        /// cellCt10. AutoBindData_0 locks or unlocks them as one group. They are also passed as one
        /// set to ThayDoiTinhTheoCQT and CheckTinhTheoCQT.
        /// </summary>
        private int[] cellCt11c = GeneralFunctions.ArrayCellId("M_33");
        private int[] cellCt11cMa = GeneralFunctions.ArrayCellId("AT_33");
        private int[] cellCt11b = GeneralFunctions.ArrayCellId("M_35");
        private int[] cellCt11bMa = GeneralFunctions.ArrayCellId("AT_35");
        private int[] cellCt11a = GeneralFunctions.ArrayCellId("M_37");
        private int[] cellCt11aMa = GeneralFunctions.ArrayCellId("AT_37");
        private int[] cellCt09 = GeneralFunctions.ArrayCellId("AC_27");
        private int[] cellCt10 = GeneralFunctions.ArrayCellId("S_29");

        private int[] CellId_TieuMuc => GeneralFunctions.ArrayCellId(cellId_TieuMuc);
        private string cellId_TieuMuc = "L_14";
        private int[] CellId_N47 => GeneralFunctions.ArrayCellId(cellId_N47);
        private string cellId_N47 = "N_47";
        #endregion
        /// <summary>
        /// Declaration model captured by AutoBindData_0 and null until then. If ClearData_1 or
        /// Refresh_1 runs first, the null access is caught and only logged.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #region "Index Colums of Spread"
        /// <summary>
        /// Column indexes passed straight to Cells, made by subtracting one from
        /// ColumnLettersToIndex. Methods that use local idx_ values compare the raw number with the
        /// event's iCol and subtract one at each Cells access instead.
        /// </summary>
        int idxCol_F => HTKKFile.ColumnLettersToIndex("F") - 1;
        int idxCol_G => HTKKFile.ColumnLettersToIndex("G") - 1;
        int idxCol_P => HTKKFile.ColumnLettersToIndex("P") - 1;
        int idxCol_S => HTKKFile.ColumnLettersToIndex("S") - 1;
        int idxCol_V => HTKKFile.ColumnLettersToIndex("V") - 1;
        int idxCol_AA => HTKKFile.ColumnLettersToIndex("AA") - 1;
        int idxCol_AD => HTKKFile.ColumnLettersToIndex("AD") - 1;
        int idxCol_AG => HTKKFile.ColumnLettersToIndex("AG") - 1;
        int idxCol_AN => HTKKFile.ColumnLettersToIndex("AN") - 1;

        /// <summary>
        /// The _PL1 set indexes columns of appendix sheet 1, such as column E with the due dates
        /// Validate_1 checks.
        /// </summary>
        int idxCol_C_PL1=> HTKKFile.ColumnLettersToIndex("C") - 1;
        int idxCol_D_PL1=> HTKKFile.ColumnLettersToIndex("D") - 1;
        int idxCol_E_PL1=> HTKKFile.ColumnLettersToIndex("E") - 1;
        int idxCol_F_PL1=> HTKKFile.ColumnLettersToIndex("F") - 1;
        int idxCol_G_PL1=> HTKKFile.ColumnLettersToIndex("G") - 1;
        int idxCol_H_PL1=> HTKKFile.ColumnLettersToIndex("H") - 1;
        #endregion
        /// <summary>
        /// Tự động điền dữ liệu vào form
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Any failure is logged under this method's name and rethrown to the caller, the same
            // pattern most event handlers here follow.
            try
            {
                // Kept for Refresh_1 and ClearData_1, which read this field
                // instead of taking a parameter. AutoBindData_0 must therefore run before either of
                // them.
                _ToKhaiInfo = ToKhaiInfo;

                SheetView shChinh = winFpSpread.Sheets[0];//Sheet tờ khai chính

                // M_41 and N_41 are filled from the period only while M_41 is blank, so a value
                // already placed there by the user or an import is kept. N_41 is overwritten
                // together with M_41 or not at all.
                var cellTM = GeneralFunctions.ArrayCellId("M_41");
                var cellN = GeneralFunctions.ArrayCellId("N_41");
                if(string.IsNullOrEmpty(shChinh.Cells[cellTM[1], cellTM[0]].Text.Trim()))
                {
                    shChinh.Cells[cellTM[1], cellTM[0]].Text = PeriodInfo.TieuMucHachToanVal;//Để mặc định tiểu mục hạch toán theo kỳ kê khai
                    shChinh.Cells[cellN[1], cellN[0]].Text = PeriodInfo.NganhNgheKinhDoanh;
                }
                //Xử lý cho hiển thị các dấu cộng ở sheet Ngoài ra ở sheet tờ khai chính
                shChinh.Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                shChinh.Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = _ToKhaiInfo.SheetInfos[2] != null ? 1 : 0;
                // The header is fetched again by taxpayer code. Its department-level tax office is
                // compared with the period's to decide how items 09 to 11 are handled.
                HTKKCMCTTinChungInfo HeaderInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                bool isCompare = PeriodInfo.maCQTCapCuc == HeaderInfo.maCQTCapCuc;
                // On a match the five cells get LockUnLockCol with true, true. Otherwise they get
                // false, false, the branch the existing note marks as allowing entry.
                if (isCompare)
                {
                    GeneralFunctions.LockUnLockCol(shChinh, cellCt09[1] + 1, cellCt09[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(shChinh, cellCt10[1] + 1, cellCt10[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(shChinh, cellCt11a[1] + 1, cellCt11a[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(shChinh, cellCt11b[1] + 1, cellCt11b[0] + 1, true, true);
                    GeneralFunctions.LockUnLockCol(shChinh, cellCt11c[1] + 1, cellCt11c[0] + 1, true, true);
                }
                else
                {
                    //cho phep nhap trong truong hop khong cung co quan thue cap cuc
                    GeneralFunctions.LockUnLockCol(shChinh, cellCt09[1] + 1, cellCt09[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(shChinh, cellCt10[1] + 1, cellCt10[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(shChinh, cellCt11a[1] + 1, cellCt11a[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(shChinh, cellCt11b[1] + 1, cellCt11b[0] + 1, false, false);
                    GeneralFunctions.LockUnLockCol(shChinh, cellCt11c[1] + 1, cellCt11c[0] + 1, false, false);
                    // Only the unmatched branch refills those cells from the header's offices and
                    // the period. With matching offices their current contents stay as they are.
                    GeneralFunctions.ThayDoiTinhTheoCQT(HeaderInfo.maCQTCapCuc, HeaderInfo.maCQTNoiNop, shChinh,PeriodInfo, cellCt11c, cellCt11cMa, cellCt11b, cellCt11bMa, cellCt11a, cellCt11aMa, null, cellCt09, cellCt10, true);
                }
                // Runs after M_41 has been settled, but it decides from
                // PeriodInfo.TieuMucHachToanVal, not from that cell.
                NeuChonXoSoDienToan(shChinh, ToKhaiInfo, PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sự kiện ButtonClik
        /// </summary>
        /// <param name="winFpSpread"></param>              
        /// <param name="ToKhaiInfo"></param>       
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="DicSheet"></param>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Active cell of whichever sheet is active, not necessarily sheet 0.
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int ActiveSheetIdx = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                // The test ignores which sheet is active. The same row 2, column 1 position on any
                // sheet copies and opens the Bangkekhautru_01TTDB_TT80.xls template.
                if (iRow == 2 && iCol == 1)
                {
                    ShowBangKe("Bangkekhautru_01TTDB_TT80.xls");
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
        }

        /// <summary>
        /// Handles an edit on sheet 0. iRow and iCol are one-based here, since cells are read at
        /// iRow - 1 and idx - 1.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Runs first and returns at once unless the edit is in column G. It can clear G, P, AD
            // and AY before the copy below runs.
            UpdateTaxComboboxes(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);

            int idx_G = HTKKFile.ColumnLettersToIndex("G");
            int idx_P = HTKKFile.ColumnLettersToIndex("P");
            int idx_S = HTKKFile.ColumnLettersToIndex("S");
            int idx_V = HTKKFile.ColumnLettersToIndex("V");
            int idx_AA = HTKKFile.ColumnLettersToIndex("AA");
            int idx_AW = HTKKFile.ColumnLettersToIndex("AW");
            HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
            // This handler has no try block, so a missing table or any other exception reaches the
            // caller directly.
            HTKKCMCTableInfo tableInfo = SheetInfo.Tables.Find(table => table.TableName == nameTable_01_TTDB_II);
            int startRowIndex = tableInfo.Location.DataLocationTemplateRowStart;
            // One-based, inclusive last data row of table II. For example, a start of 30 with 3
            // rows gives 32.
            int endIndex = startRowIndex + tableInfo.RowsValues.Count - 1;
            // Only the upper bound is tested, so rows above table II also qualify. An edit in G,
            // P, S or V copies the value in AW into AA on the same row.
            if (iRow <= endIndex && (iCol == idx_G || iCol == idx_P || iCol == idx_S || iCol == idx_V))
                winFpSpread.Sheets[0].Cells[(int)iRow - 1, idx_AA - 1].Value = winFpSpread.Sheets[0].Cells[(int)iRow - 1, idx_AW - 1].Value;

            // Recomputed after every edit on sheet 0, whatever the cell. It returns early when
            // appendix 2 is absent.
            TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];

                var cotA = HTKKFile.ColumnLettersToIndex("H");
                var cotB = HTKKFile.ColumnLettersToIndex("I");
                var cotC = HTKKFile.ColumnLettersToIndex("J");
                var cotD = HTKKFile.ColumnLettersToIndex("K");
                var cotE = HTKKFile.ColumnLettersToIndex("Q");
                var cotF = HTKKFile.ColumnLettersToIndex("L");
                var cotG = HTKKFile.ColumnLettersToIndex("Q");
                var cotH = HTKKFile.ColumnLettersToIndex("N");
                var cotI = HTKKFile.ColumnLettersToIndex("R");
                var cotJ = HTKKFile.ColumnLettersToIndex("O");
                var cotK = HTKKFile.ColumnLettersToIndex("S");
                var cotL = HTKKFile.ColumnLettersToIndex("M");
                var cotX = HTKKFile.ColumnLettersToIndex("R");
                var cotY = HTKKFile.ColumnLettersToIndex("N");
                var cotZ = HTKKFile.ColumnLettersToIndex("S");


                // Tables[1] of sheet 1 supplies the first data row of the second table. Rows above
                // it, the first table and any header rows, fall under the first test below.
                HTKKCMCTableInfo ToKhaiInfoTable = ToKhaiInfo.SheetInfos[1].Tables[1];
                int startRowIndex = ToKhaiInfoTable.Location.DataLocationTemplateRowStart;
                // Maps the edited row to the position of its table in SheetInfo.Tables. The tests
                // below act only on positions 0 and 1.
                int indexOfTable = GeneralFunctions.DetectIndexOfTable(SheetInfo, (int)iRow);
                if (iRow < startRowIndex && (iCol == cotB || iCol == cotA))
                {
                    sView.Cells[(int)iRow - 1, cotF - 1].Value = sView.Cells[(int)iRow - 1, cotG - 1].Value;
                }
                // In the first table, an edit in J, K or L copies R into N. This runs before the O
                // copy, so an edit in these columns refreshes N and then O.
                if (indexOfTable == 0 && (iCol == cotC || iCol == cotD || iCol == cotF))
                {
                    sView.Cells[(int)iRow - 1, cotH - 1].Value = sView.Cells[(int)iRow - 1, cotI - 1].Value;
                }
                // In the first table, an edit in any column from H to N copies S into O.
                if (indexOfTable == 0 && (iCol == cotA || iCol == cotB || iCol == cotC || iCol == cotD || iCol == cotF || iCol == cotL || iCol == cotH))
                {
                    sView.Cells[(int)iRow - 1, cotJ - 1].Value = sView.Cells[(int)iRow - 1, cotK - 1].Value;
                }
                if (indexOfTable == 1 && (iCol == cotB || iCol == cotA))
                {
                    sView.Cells[(int)iRow - 1, cotD - 1].Value = sView.Cells[(int)iRow - 1, cotG - 1].Value;
                }
                // In the second table, an edit in H, I, J or K copies R into M.
                if (indexOfTable == 1 && (iCol == cotA || iCol == cotB || iCol == cotC || iCol == cotD))
                {
                    sView.Cells[(int)iRow - 1, cotL - 1].Value = sView.Cells[(int)iRow - 1, cotX - 1].Value;
                }
                if (indexOfTable == 1 && (iCol == cotA || iCol == cotB || iCol == cotC || iCol == cotD))
                {
                    sView.Cells[(int)iRow - 1, cotL - 1].Value = sView.Cells[(int)iRow - 1, cotX - 1].Value;
                }
                // In the second table, an edit in H to M copies S into N, after M has been
                // refreshed by the blocks above.
                if (indexOfTable == 1 && (iCol == cotA || iCol == cotB || iCol == cotC || iCol == cotD || iCol == cotF || iCol == cotL))
                {
                    sView.Cells[(int)iRow - 1, cotY - 1].Value = sView.Cells[(int)iRow - 1, cotZ - 1].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // One-based columns by letter: A=F, B and M=G, C=J, D=K, E=S, F=M, G=U, H=N, I=V,
                // K=Q, L=O.
                var cotA = HTKKFile.ColumnLettersToIndex("F");
                var cotB = HTKKFile.ColumnLettersToIndex("G");
                var cotC = HTKKFile.ColumnLettersToIndex("J");
                var cotD = HTKKFile.ColumnLettersToIndex("K");
                var cotE = HTKKFile.ColumnLettersToIndex("S");
                var cotF = HTKKFile.ColumnLettersToIndex("M");
                var cotG = HTKKFile.ColumnLettersToIndex("U");
                var cotH = HTKKFile.ColumnLettersToIndex("N");
                var cotI = HTKKFile.ColumnLettersToIndex("V");
                var cotK = HTKKFile.ColumnLettersToIndex("Q");
                var cotL = HTKKFile.ColumnLettersToIndex("O");
                var cotM = HTKKFile.ColumnLettersToIndex("G");

                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sView = winFpSpread.Sheets[2];
                // An edit in F re-runs the lock logic for the whole form, with row and column -1.
                // ClearData_1 and Refresh_1 make the same call.
                if (iCol == cotA)
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1,-1);
                // An edit in K reads the province text from S on that row.
                // ThayDoiCQTTheoTinhDynamic then updates columns M, U, N and V from it.
                if (iCol == cotD)
                {
                    var Tinh = sView.Cells[(int)iRow - 1, cotE - 1].Text.Trim();
                    GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, Tinh, (int)iRow, cotF, cotG, cotH, cotI, false);
                }
                // The per-province figures are recomputed after an edit in K or O, or after any
                // edit on one-based row 21 whatever the column.
                if (cotD == iCol || iCol == cotL||iRow==21)
                {
                    TinhTongTheoTungTinh(winFpSpread, ToKhaiInfo);
                }

                // Runs after every edit, so the second table is reindexed even when none of the
                // tests above applied.
                GeneralFunctions.fpSpReindexingTableTemplate(sView, SheetInfo.Tables[1]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The result is true whenever the three checks finish without an exception. Their
                // findings exist only on the sheets as pink cells and tab colours, and
                // levelWarning is read, never updated.
                var isValidate = true;
                // Sheets are checked in order 0, 1, 2. Each check colours only its own tab, and
                // checks 1 and 2 return without touching their tab when that appendix is absent.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return isValidate;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idx_G = HTKKFile.ColumnLettersToIndex("G");
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView psView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo pSheetInfo = ToKhaiInfo.SheetInfos[1];

                // Starts from the level stored for sheet 0, or 0 when the key is missing. Level 2
                // gives pink, 1 yellow and anything else white.
                int valLevelWarning = 0;
                levelWarning.TryGetValue(0, out valLevelWarning);
                bool notBlank = false;
                string errormsg1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string errormsg2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                string errormsg3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string errormsg4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
                string errormsg5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string errormsg7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string errormsg8 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));
                string errormsg10 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                HTKKCMCTTinChungInfo HeaderInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                // Whenever CheckTinhTheoCQT returns true for the office cells, the level becomes
                // 2, though this method marks no cell for it.
                if (GeneralFunctions.CheckTinhTheoCQT(HeaderInfo.maCQTCapCuc, HeaderInfo.maCQTNoiNop, sView, PeriodInfo, cellCt11c, cellCt11cMa, cellCt11b, cellCt11bMa, cellCt11a, cellCt11aMa, null, cellCt09, cellCt10, true, false)) valLevelWarning = 2;
                //Lấy ra sheet chính
                foreach (HTKKCMCTableInfo tableInfo in SheetInfo.Tables)
                {
                    // The start row is treated as one-based, hence the - 1 when reading Cells.
                    var startRow = tableInfo.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string value_G = sView.Cells[startRow + i - 1, idx_G - 1].Text.Trim();
                        // Blank labels are skipped, so empty rows never count as duplicates.
                        if (string.IsNullOrEmpty(value_G))
                        {
                            continue;
                        }

                        // The helper returns the rows of this table whose G text equals this
                        // label. More than one means the item appears twice, and each such row is
                        // marked as the loop reaches it.
                        List<int> rowsIdx = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tableInfo, idx_G, value_G);
                        if (rowsIdx.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, idx_G - 1, errormsg10, 0);
                            valLevelWarning = 2;
                        }
                    }
                }
                // Level 1 is reached only when the stored starting level was 1, since this method
                // raises the level only to 2.
                if (valLevelWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (valLevelWarning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int valLevelWarning = 0;
                // Key 1 of levelWarning gives the starting level for sheet 1.
                levelWarning.TryGetValue(1, out valLevelWarning);
                SheetView sView = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];
                // No sheet info means appendix 1 is not part of the declaration. The method
                // returns and the tab keeps its colour.
                if (SheetInfo == null)
                    return;
                string errormsg1 = HTKKFile.GetMessage("0071");
                string errormsg2 = HTKKFile.GetMessage("0112");
                string errormsg3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
                string errormsg6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string errormsg7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string errormsg8 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                HTKKCMCTableInfo tableInfo = null;
                foreach (HTKKCMCTableInfo TableInfo in SheetInfo.Tables)
                {
                    if (TableInfo != null)
                    {
                        // Zero-based first data row, so Cells are read at startRowIndex + i
                        // directly.
                        int startRowIndex = TableInfo.Location.DataLocationTemplateRowStart - 1;
                        // Row values sized to the template's cell count, with only slot 3 set,
                        // from column E, before HaveToValidateRow decides whether the row needs
                        // checking. A template with fewer than four cells makes that write throw,
                        // and the exception is rethrown.
                        var value_J = new string[TableInfo.RowsInfo.Cells.Count];

                        for (var i = 0; i < TableInfo.RowsValues.Count; i++)
                        {
                            value_J[3] = sView.Cells[startRowIndex + i, idxCol_E_PL1].Text;//Cột E

                            bool isValidate = GeneralFunctions.HaveToValidateRow(TableInfo.RowsInfo, value_J);
                            // Rows the helper excludes have any earlier mark on E removed and are
                            // not checked further.
                            if (!isValidate)
                            {
                                HTKKFile.RemoveValidate(sView, startRowIndex + i, idxCol_E_PL1, false);
                                continue;
                            }

                            if (!string.IsNullOrEmpty(value_J[3]))
                            {
                                //Nếu kê khai năm này, thì kỳ năm sau chưa đến hạn
                                DateTime dteDateHan;
                                // Only the exact day/month/year form with slashes is accepted. Any
                                // other non-empty text is marked with message 0071.
                                if (DateTime.TryParseExact(value_J[3], "dd/MM/yyyy",
                                            CultureInfo.InvariantCulture, DateTimeStyles.None, out dteDateHan))
                                {
                                    // Both sides become month counts, 12 × year + month, so the
                                    // day is ignored. A period in month 3 gives 12 × Nam + 3; a
                                    // due date in month 4 of the same year is one greater and is
                                    // marked with message 0112, while month 3 or earlier clears
                                    // the mark. If Nam or Thang fails to convert it becomes 0,
                                    // which pushes every valid date past the period.
                                    int kyTruoc = 12 * ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) + ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                                    int kyHan = 12 * dteDateHan.Year + dteDateHan.Month;

                                    if (kyHan > kyTruoc)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + i, idxCol_E_PL1, errormsg2, 0);
                                        valLevelWarning = 2;
                                    }
                                    else
                                        HTKKFile.RemoveValidate(sView, startRowIndex + i, idxCol_E_PL1, false);
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + i, idxCol_E_PL1, errormsg1, 0);
                                    valLevelWarning = 2;
                                }
                            }
                            else
                            {
                                // An empty E is accepted on the first row of each table, when i is
                                // 0, and marked with the E_21 message on later rows.
                                if (i > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + i, idxCol_E_PL1, errormsg3, 0);
                                    valLevelWarning = 2;
                                }
                            }
                        }
                    }
                }
                if (valLevelWarning == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (valLevelWarning == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int valLevelWarning = 0;
                // Key 2 of levelWarning gives the starting level for sheet 2.
                levelWarning.TryGetValue(2, out valLevelWarning);
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                // Returns without colouring tab 2 when appendix 2 is absent.
                if (SheetInfo == null)
                    return;
                var idx_W = HTKKFile.ColumnLettersToIndex("W");
                var idx_G = HTKKFile.ColumnLettersToIndex("G");
                var idx_J = HTKKFile.ColumnLettersToIndex("J");
                var idx_K = HTKKFile.ColumnLettersToIndex("K");
                var idx_S = HTKKFile.ColumnLettersToIndex("S");//TỈNH
                var idx_M = HTKKFile.ColumnLettersToIndex("M");
                var idx_U = HTKKFile.ColumnLettersToIndex("U");
                var idx_N = HTKKFile.ColumnLettersToIndex("N");
                var idx_V = HTKKFile.ColumnLettersToIndex("V");

                string errormsg1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_84"));
                string errormsg2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string errormsg3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_78"));
                string errormsg4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_76"));
                string errormsg5 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_79"));
                string errormsg6 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82"));
                // Only the first table of sheet 2 is checked. Its start row is one-based, so Cells
                // are read at startRowIndex + j - 1.
                HTKKCMCTableInfo tableInTable = SheetInfo.Tables[0];
                int startRowIndex = tableInTable.Location.DataLocationTemplateRowStart;

                HTKKCMCTTinChungInfo HeaderInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                int j = 0;
                for (; j < tableInTable.RowsValues.Count; j++)
                {
                    string valueW = sView.Cells[startRowIndex + j - 1, idx_W - 1].Text.Trim();
                    string valueJ = sView.Cells[startRowIndex + j - 1, idx_J - 1].Text.Trim();
                    // Column W selects how J is checked. "1" runs CheckMaSoThue plus a duplicate
                    // search within the table, "2" runs CheckMaSoThue5So, and any other value
                    // leaves J unchecked.
                    if (valueW == "1")
                    {
                        if(!string.IsNullOrEmpty(valueJ))
                        {
                            if (!ValidateBase.CheckMaSoThue(valueJ))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + j - 1, idx_J - 1, errormsg4, 0);
                                valLevelWarning = 2;
                            }
                        }    
                        // Runs even when J is blank, comparing the table's J cells with this row's
                        // text. More than one match marks this row with the E_79 message.
                        List<int> rowsIdx = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tableInTable, idx_J, valueJ);
                        if (rowsIdx.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + j - 1, idx_J - 1, errormsg5, 0);
                            valLevelWarning = 2;
                        }
                    }
                    if (valueW == "2")
                    {
                        if (!string.IsNullOrEmpty(valueJ))
                        {
                            if (!ValidateBase.CheckMaSoThue5So(valueJ))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + j - 1, idx_J - 1, errormsg6, 0);
                                valLevelWarning = 2;
                            }
                        }

                    }
                    // Province code from S. cangiu appends "00", so a code P becomes P00 for
                    // comparison with the period's department-level office code.
                    string valueS = sView.Cells[startRowIndex + j - 1, idx_S - 1].Text.Trim();
                    var cangiu = valueS + "00";

                    // A set PeriodInfo.MaTinh takes precedence: a row whose S equals it is marked
                    // on K with E_84. Only when MaTinh is empty and maCQTQuanLy is set is the P00
                    // form compared with maCQTCapCuc, marking K with E_38.
                    if (!string.IsNullOrEmpty(PeriodInfo.MaTinh))
                    {
                        if (valueS == PeriodInfo.MaTinh)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + j - 1, idx_K - 1, errormsg1, 0);
                            valLevelWarning = 2;
                        }
                    }
                    else if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                    {//Không cho chọn cơ quan thuế cấp cục nếu cơ quan thuế quản lý là cấp cục
                        if (cangiu == PeriodInfo.maCQTCapCuc)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + j - 1, idx_K - 1, errormsg2, 0);
                            valLevelWarning = 2;
                        }
                    }

                    // Searches column K of the table for this row's S text. More than one matching
                    // row marks K here with the E_78 message.
                    List<int> rowsDups = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tableInTable, idx_K, valueS);
                    if (rowsDups.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRowIndex + j - 1, idx_K - 1, errormsg3, 0);
                        valLevelWarning = 2;
                    }

                }
                // Colours tab 2 by the level reached, the same rule Validate_0 uses for tab 0.
                if (valLevelWarning == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (valLevelWarning == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Loads the goods catalogue from one old-style file of Cell elements and fills both goods
        /// caches.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
        {
            try
            {
                string Path = pathFile;
                // A non-empty code map from an earlier load, by this method or
                // GetDMThueTieuThuDBNew, is returned without reading pathFile. A different path on
                // a later call therefore has no effect.
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                Dictionary<string, string[]> kq = new Dictionary<string, string[]>();
                Dictionary<string, string> kqDic = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                // A missing file returns null and leaves the caches empty, so the next call tries
                // again.
                if (!File.Exists(Path))
                    return null;

                xmlDoc.Load(Path);
                // Each Cell element carries one record in its Value attribute, with parts
                // separated by ###. An element without that attribute throws, and the catch
                // returns null for the whole load.
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    var name = node.Attributes["Value"].Value;
                    var cutName = Regex.Split(name, "###");
                    // Records need at least three parts. Goods are those whose part 1, the code,
                    // starts with 1 and whose last part is exactly 1.
                    if (cutName.Length > 2)
                    {
                        if (cutName[1].StartsWith("1") && cutName[cutName.Length - 1] == "1")
                        {
                            var key = cutName[1];
                            var value = cutName[2].Trim();
                            // Part 4 is the rate. A record that passed the test with only three or
                            // four parts throws here, and the whole load returns null.
                            var tsuatTagName = cutName[4].Trim();
                            if (!string.IsNullOrEmpty(tsuatTagName))
                            {
                                // The rate is appended to the label, so name X with rate 10 gives
                                // "X (10 %)". This text is what column G shows and what the
                                // label-keyed map uses as its key.
                                value = value + " (" + tsuatTagName + " %)";
                            }

                            // The first occurrence wins in both maps. A repeated code keeps its
                            // first label, and two codes giving the same label share the first
                            // record's parts.
                            if (!kqDic.ContainsKey(key))
                                kqDic.Add(key, value);
                            if (!kq.ContainsKey(value))
                                kq.Add(value, cutName);
                        }
                    }
                }
                // Both caches are replaced only after the whole file has been read, so a failed
                // load leaves their earlier contents.
                dicDMThueDB = kq;
                dicDMThueDBTmp = kqDic;
                return kqDic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the same two goods maps as GetDMThueTieuThuDB from several sources. Each source
        /// is either a serialized catalogue with a config file or an old-style Cell file. Records
        /// from all sources are merged, with the first occurrence of a code or label winning.
        /// </summary>
        public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                if (dicDMThueDBTmp.Count > 0)
                    return dicDMThueDBTmp;
                HTKKDanhmuc.CatalogItem itemElement;
                Dictionary<string, string[]> kq = new Dictionary<string, string[]>();
                Dictionary<string, string> kqDic = new Dictionary<string, string>();
                HTKKSerializer.Serializer ser = new HTKKSerializer.Serializer();
                // A null or empty list returns null without touching the caches.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (var itemPath in pathDms)
                {
                    if (itemPath == null)
                    {
                        continue;
                    }

                    if (itemPath.dmNew)
                    {
                        // New-style sources need both the data path and the config fallback path.
                        // Without either, the source is skipped.
                        if (HTKKFormater.isNullString(itemPath.pathDataDm) || HTKKFormater.isNullString(itemPath.pathSaveInt)) continue;
                        string path;

                        // The saved config is preferred. When it is not on disk, the file at
                        // pathSaveInt is read instead.
                        path = itemPath.pathSaveDataFile;
                        if (!File.Exists(path)) path = itemPath.pathSaveInt;
                        string xml = File.ReadAllText(path);
                        var dmconf = ser.Deserialize<HTKKDanhmuc.dmconfig>(xml);
                        xml = File.ReadAllText(itemPath.pathDataDm);
                        var dm = ser.Deserialize<HTKKDanhmuc.danhmuc>(xml);
                        // An empty catalogue or config makes this source contribute nothing, and
                        // the loop moves to the next one.
                        if (dm != null && dm.items.Count > 0 && dmconf != null && dmconf.dmcfs.Count > 0)
                        {
                            var lst = dm.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                            // The first config entry whose type equals the catalogue's type
                            // governs which items count.
                            foreach (HTKKDanhmuc.CatalogConfigEntry item in dmconf.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item.type) && item.type.Equals(dm.type))
                                {
                                    dmcf = item;
                                    break;
                                }
                            }
                            // No matching entry, or one without cells, ends the whole call with
                            // null. Records already gathered from earlier sources are discarded.
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0) return null;
                            for (var i = 0; i < lst.Count; i++)
                            {
                                var Element = lst[i];
                                itemElement = Element;
                                // With no active list, an item counts when check converts to true
                                // and its code starts with 1. Convert.ToBoolean accepts "true" or
                                // "false" in any letter case; other text throws and the catch
                                // returns null.
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    if (!HTKKFormater.isNullString(Element.check) && Convert.ToBoolean(Element.check))
                                    {
                                        if (Element.ma.StartsWith("1"))
                                        {
                                            // The record follows the split old-style layout: id,
                                            // code, name, unit, rate, "0", "1". Readers of indexes
                                            // 1, 3 and 4 then work without knowing which format a
                                            // record came from.
                                            var cutName = new string[] { Element.id, Element.ma, Element.ten, Element.dvt, Element.thuesuat, "0", "1" };

                                            var key = cutName[1];
                                            var value = cutName[2];
                                            // Unlike the old-format branch, the name is not
                                            // trimmed before the rate suffix is added.
                                            if (!string.IsNullOrEmpty(Element.thuesuat))
                                            {
                                                value = value + " (" + Element.thuesuat + " %)";
                                            }

                                            if (!kqDic.ContainsKey(key))
                                                kqDic.Add(key, value);
                                            if (!kq.ContainsKey(value))
                                                kq.Add(value, cutName);
                                        }
                                    }

                                }
                                else
                                {
                                    // With an active list, only items whose id appears between
                                    // tildes are taken; "~5~9~" admits ids 5 and 9. Here check
                                    // must be exactly lowercase "true".
                                    if (dmcf.active.IndexOf("~" + Element.id + "~") > -1)
                                    {
                                        if (Element.ma.StartsWith("1") && "true".Equals(Element.check))
                                        {
                                            var cutName = new string[] { Element.id, Element.ma, Element.ten, Element.dvt, Element.thuesuat, "0", "1" };

                                            var key = cutName[1];
                                            var value = cutName[2];
                                            if (!string.IsNullOrEmpty(Element.thuesuat))
                                            {
                                                value = value + " (" + Element.thuesuat + " %)";
                                            }

                                            if (!kqDic.ContainsKey(key))
                                                kqDic.Add(key, value);
                                            if (!kq.ContainsKey(value))
                                                kq.Add(value, cutName);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string Path;
                        Path = itemPath.pathSaveDataFileOld;
                        // Old-style source: the saved file, or pathSaveIntOld when that is
                        // missing. If neither exists, Load throws and the call returns null.
                        if (!File.Exists(Path)) Path = itemPath.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(Path);
                        XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodeList)
                        {
                            var name = node.Attributes["Value"].Value;
                            var cutName = Regex.Split(name, "###");
                            if (cutName.Length > 2)
                            {
                                if (cutName[1].StartsWith("1") && cutName[cutName.Length - 1] == "1")
                                {
                                    var key = cutName[1];
                                    var value = cutName[2].Trim();
                                    var tsuatTagName = cutName[4].Trim();
                                    if (!string.IsNullOrEmpty(tsuatTagName))
                                    {
                                        value = value + " (" + tsuatTagName + " %)";
                                    }

                                    if (!kqDic.ContainsKey(key))
                                        kqDic.Add(key, value);
                                    if (!kq.ContainsKey(value))
                                        kq.Add(value, cutName);
                                }
                            }
                        }
                    }

                }
                // The caches are replaced only when every source was processed without an early
                // return or exception.
                dicDMThueDB = kq;
                dicDMThueDBTmp = kqDic;
                return kqDic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Counterpart of GetDMThueTieuThuDB for services. It selects codes starting with 2, keeps
        /// the bare trimmed name as the label with no rate suffix, and fills the service caches.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDB(string pathFile)
        {
            try
            {
                string Path = pathFile;
                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;
                Dictionary<string, string[]> kq = new Dictionary<string, string[]>();
                Dictionary<string, string> kqDic = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                // A missing file returns null with the caches untouched, so a later call retries.
                if (!File.Exists(Path))
                    return null;

                xmlDoc.Load(Path);
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in nodeList)
                {
                    var name = node.Attributes["Value"].Value;
                    var cutName = Regex.Split(name, "###");
                    if (cutName.Length > 2)
                    {
                        // Only parts 1, 2 and the last part are read, so three-part records are
                        // accepted here.
                        if (cutName[1].StartsWith("2") && cutName[cutName.Length - 1] == "1")
                        {
                            var key = cutName[1];
                            var value = cutName[2].Trim();
                            if (!kqDic.ContainsKey(key))
                                kqDic.Add(key, value);
                            if (!kq.ContainsKey(value))
                                kq.Add(value, cutName);
                        }
                    }
                }
                // The service caches are replaced only after the whole file was read.
                dicDichVuThueDB = kq;
                dicDichVuThueDBTmp = kqDic;
                return kqDic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Service counterpart of GetDMThueTieuThuDBNew: codes starting with 2 and labels without a
        /// rate. Source handling, the early null returns and first-occurrence merging are the same.
        /// </summary>
        public Dictionary<string, string> GetDichVuThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
        {
            try
            {
                if (dicDichVuThueDBTmp.Count > 0)
                    return dicDichVuThueDBTmp;
                HTKKDanhmuc.CatalogItem itemElement;
                Dictionary<string, string[]> kq = new Dictionary<string, string[]>();
                Dictionary<string, string> kqDic = new Dictionary<string, string>();
                HTKKSerializer.Serializer ser = new HTKKSerializer.Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }

                foreach (var itemPath in pathDms)
                {
                    if (itemPath == null)
                    {
                        continue;
                    }

                    if (itemPath.dmNew)
                    {
                        if (HTKKFormater.isNullString(itemPath.pathDataDm) || HTKKFormater.isNullString(itemPath.pathSaveInt)) continue;
                        string path;

                        path = itemPath.pathSaveDataFile;
                        if (!File.Exists(path)) path = itemPath.pathSaveInt;
                        string xml = File.ReadAllText(path);
                        var dmconf = ser.Deserialize<HTKKDanhmuc.dmconfig>(xml);
                        xml = File.ReadAllText(itemPath.pathDataDm);
                        var dm = ser.Deserialize<HTKKDanhmuc.danhmuc>(xml);
                        if (dm != null && dm.items.Count > 0 && dmconf != null && dmconf.dmcfs.Count > 0)
                        {
                            var lst = dm.items;
                            HTKKDanhmuc.CatalogConfigEntry dmcf = null;
                            foreach (HTKKDanhmuc.CatalogConfigEntry item in dmconf.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item.type) && item.type.Equals(dm.type))
                                {
                                    dmcf = item;
                                    break;
                                }
                            }
                            // A source whose type has no usable config entry ends the call with
                            // null, dropping records from earlier sources.
                            if (dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0) return null;
                            for (var i = 0; i < lst.Count; i++)
                            {
                                var Element = lst[i];
                                itemElement = Element;
                                if (HTKKFormater.isNullString(dmcf.active))
                                {
                                    if (!HTKKFormater.isNullString(Element.check) && Convert.ToBoolean(Element.check))
                                    {
                                        if (Element.ma.StartsWith("2"))
                                        {
                                            // Same seven-part layout as the goods records, so
                                            // UpdateTaxComboboxes still finds the rate at index 4.
                                            string[] cutName = new string[] { Element.id, Element.ma, Element.ten, Element.dvt, Element.thuesuat, "0", "1" };

                                            var key = cutName[1];
                                            var value = cutName[2];
                                            if (!kqDic.ContainsKey(key))
                                                kqDic.Add(key, value);
                                            if (!kq.ContainsKey(value))
                                                kq.Add(value, cutName);
                                        }
                                    }

                                }
                                else
                                {
                                    // Same active-list filter as for goods. check must be exactly
                                    // "true".
                                    if (dmcf.active.IndexOf("~" + Element.id + "~") > -1)
                                    {
                                        if (Element.ma.StartsWith("2") && "true".Equals(Element.check))
                                        {
                                            string[] cutName = new string[] { Element.id, Element.ma, Element.ten, Element.dvt, Element.thuesuat, "0", "1" };

                                            var key = cutName[1];
                                            var value = cutName[2];

                                            if (!kqDic.ContainsKey(key))
                                                kqDic.Add(key, value);
                                            if (!kq.ContainsKey(value))
                                                kq.Add(value, cutName);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string Path;
                        Path = itemPath.pathSaveDataFileOld;
                        // Falls back to pathSaveIntOld when the saved file is missing. If neither
                        // exists, Load throws and the call returns null.
                        if (!File.Exists(Path)) Path = itemPath.pathSaveIntOld;
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(Path);
                        XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in nodeList)
                        {
                            var name = node.Attributes["Value"].Value;
                            var cutName = Regex.Split(name, "###");
                            if (cutName.Length > 2)
                            {
                                if (cutName[1].StartsWith("2") && cutName[cutName.Length - 1] == "1")
                                {
                                    var key = cutName[1];
                                    var value = cutName[2].Trim();
                                    if (!kqDic.ContainsKey(key))
                                        kqDic.Add(key, value);
                                    if (!kq.ContainsKey(value))
                                        kq.Add(value, cutName);
                                }
                            }
                        }
                    }

                }
                // The caches are replaced only when every source was processed.
                dicDichVuThueDB = kq;
                dicDichVuThueDBTmp = kqDic;
                return kqDic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Reads a unit list from pathFile once and caches it.
        /// </summary>
        public Dictionary<string, string> GetDMTTDBDonVi(string pathFile)
        {
            try
            {
                // Cached after the first non-empty load. pathFile is ignored on later calls.
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string> kq = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(pathFile);
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Item");

                var i = 0;
                foreach (XmlNode node in nodeList)
                {
                    // The attribute name here is lowercase value. An Item without it throws, and
                    // the call returns null with nothing cached.
                    var name = node.Attributes["value"].Value;

                    // Keys are positions, "1" for the first Item and "2" for the second, so
                    // repeated unit names are kept as separate entries.
                    i++;
                    kq.Add(i.ToString(), name);
                }
                dicDMDonVi = kq;
                return kq;
            }

            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the lottery catalogue from a fixed file under FOLDER_DM into both lottery
        /// dictionaries. It adds to the fields directly rather than through temporary maps.
        /// </summary>
        public Dictionary<string, string> GetDMSoXoDienToan()
        {
            try
            {
                // Counts as loaded once any entry has been added.
                if (dicDanhMucSoXoDienToanTmp.Count > 0) return dicDanhMucSoXoDienToanTmp;
                string FilePath = FOLDER_DM + "\\Catalogue_DM_XoSoDienToan.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(FilePath);
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode node in nodeList)
                {
                    // Each Item's Value holds parts separated by ###. With more than two parts,
                    // part 0 is the key and trimmed part 1 the label, while every part is kept in
                    // the full record.
                    var name = node.Attributes["Value"].Value;
                    var cutName = Regex.Split(name, "###");
                    if (cutName.Length > 2)
                    {
                        string key = cutName[0];
                        string value = cutName[1].Trim();
                        List<string> values = new List<string>();
                        for (int i = 0; i < cutName.Count(); i++)
                        {
                            values.Add(cutName[i]);
                        }
                        // Add throws on a repeated key, and the catch then returns null. Entries
                        // added before it stay in both dictionaries, so the next call returns them
                        // from the cache.
                        dicDanhMucSoXoDienToan.Add(key, values.ToArray());
                        if (!dicDanhMucSoXoDienToanTmp.ContainsKey(key))
                            dicDanhMucSoXoDienToanTmp.Add(key, value);
                    }
                }
                return dicDanhMucSoXoDienToanTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Tinh nang hoan tat import XML cac chi tiet sheet
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Recomputes derived columns after an XML import in two independent steps, each with
            // its own catch. A failure in the first step is logged and the second still runs;
            // nothing is rethrown.
            try
            {
                int idx_G = HTKKFile.ColumnLettersToIndex("G");
                int idx_AY = HTKKFile.ColumnLettersToIndex("AY");

                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                for (int i = 0; i < SheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = SheetInfo.Tables[i];
                    // Zero-based start row, used with idxCol_G and idx_AY - 1.
                    int startRowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    var value_J = new string[tableInfo.RowsInfo.Cells.Count];

                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        // Column G holds the catalogue label. It is matched against goods, then
                        // services, then lottery records, and the first match supplies the code
                        // passed to GetMaTieuMucByMaHH.
                        string valueG = sView.Cells[startRowIndex + j, idxCol_G].Text;
                        // A label missing from the goods, service and lottery caches clears AY. The
                        // catalogues must therefore be loaded before this runs.
                        if (!string.IsNullOrEmpty(valueG) && dicDMThueDB.ContainsKey(valueG))
                        {
                            string[] values = dicDMThueDB[valueG];
                            // Goods and service records keep their code at index 1.
                            string valueBC = GeneralFunctions.GetMaTieuMucByMaHH(values[1], "TTDB");
                            sView.Cells[startRowIndex + j, idx_AY - 1].Text = valueBC;
                        }
                        else if (!string.IsNullOrEmpty(valueG) && dicDichVuThueDB.ContainsKey(valueG))
                        {
                            string[] values = dicDichVuThueDB[valueG];
                            sView.Cells[startRowIndex + j, idx_AY - 1].Text = GeneralFunctions.GetMaTieuMucByMaHH(values[1], "TTDB");
                        }
                        else if (!string.IsNullOrEmpty(valueG) && dicDanhMucSoXoDienToan.Any(x => x.Value[1] == valueG))
                        {
                            // Lottery records are found by their label at index 1 and keep their
                            // code at index 0.
                            string[] values = dicDanhMucSoXoDienToan.First(x => x.Value[1] == valueG).Value;
                            sView.Cells[startRowIndex + j, idx_AY - 1].Text = GeneralFunctions.GetMaTieuMucByMaHH(values[0], "TTDB");
                        }
                        else
                            sView.Cells[startRowIndex + j, idx_AY - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            try
            {
                var idx_F = HTKKFile.ColumnLettersToIndex("F");
                var idx_W = HTKKFile.ColumnLettersToIndex("W");

                // Second step: on sheet 2, column F's displayed text is rebuilt from the key
                // stored in W. The key-to-text pairs come from GetDMFromCombobox, which reads the
                // combobox in F at the first data row.
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                if (SheetInfo != null)
                {
                    SheetView sView = winFpSpread.Sheets[2];
                    HTKKCMCTableInfo tableInTable = SheetInfo.Tables[0];
                    int startRowIndex = tableInTable.Location.DataLocationTemplateRowStart;

                    //Lưu danh mục trọn bộ combobox
                    var danhMucTraCuu = GeneralFunctions.GetDMFromCombobox(sView, startRowIndex, idx_F);
                    int j = 0;
                    for (; j < tableInTable.RowsValues.Count; j++)
                    {
                        string valueX = sView.Cells[startRowIndex + j - 1, idx_W - 1].Text.Trim();

                        // A key the combobox does not contain, blank included, clears F.
                        if (danhMucTraCuu.ContainsKey(valueX))
                        {
                            sView.Cells[startRowIndex + j - 1, idx_F - 1].Text = danhMucTraCuu[valueX];
                        }
                        else
                            sView.Cells[startRowIndex + j - 1, idx_F - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reads _ToKhaiInfo rather than the ToKhaiInfo argument, so the field must already be set
        /// by AutoBindData_0.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Sets each flag cell to 1 or 0 by whether that appendix sheet exists in the
                // stored declaration. The lock states are then recomputed for the whole form, with
                // row and column -1.
                winFpSpread.Sheets[0].Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                winFpSpread.Sheets[0].Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = _ToKhaiInfo.SheetInfos[2] != null ? 1 : 0;
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1,-1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The same as ClearData_1. actionType is not used.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellPhuLuc1[1], cellPhuLuc1[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                winFpSpread.Sheets[0].Cells[cellPhuLuc2[1], cellPhuLuc2[0]].Value = _ToKhaiInfo.SheetInfos[2] != null ? 1 : 0;
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1,-1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hands the per-province work to TongCongTheoTungTinh with the same arguments as
        /// TinhTongTheoTungTinh and always returns true. Those arguments are source table 0 keyed
        /// on S and K, and target table 1 from offset 1 keyed on S and column G (idx_BC). It reads
        /// SheetInfos[2].Tables directly, so appendix 2 must be present, and this method has no
        /// catch.
        /// </summary>
        public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            int idx_F = HTKKFile.ColumnLettersToIndex("F");
            int idx_G = HTKKFile.ColumnLettersToIndex("G");
            int idx_J = HTKKFile.ColumnLettersToIndex("J");
            int idx_K = HTKKFile.ColumnLettersToIndex("K");
            int idx_S = HTKKFile.ColumnLettersToIndex("S");
            int idx_M = HTKKFile.ColumnLettersToIndex("M");
            int idx_U = HTKKFile.ColumnLettersToIndex("U");
            int idx_N = HTKKFile.ColumnLettersToIndex("N");
            int idx_V = HTKKFile.ColumnLettersToIndex("V");
            int idx_Q = HTKKFile.ColumnLettersToIndex("Q");
            int idx_O = HTKKFile.ColumnLettersToIndex("O");
            int idx_BC = HTKKFile.ColumnLettersToIndex("G");

            HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
            SheetView sview = winFpSpread.Sheets[2];
            // Maps source column to target column for the copied values; here Q maps to itself.
            Dictionary<int, int> dicCellCopyValues = new Dictionary<int, int>();
            dicCellCopyValues.Add(idx_Q, idx_Q);
            GeneralFunctions.TongCongTheoTungTinh(SheetInfo, sview, SheetInfo.Tables[0], idx_S, idx_K, sview, SheetInfo.Tables[1],
                1, idx_S, idx_BC, dicCellCopyValues);
            return true;
        }

        /// <summary>
        /// Thay đổi datasource của các cột combobox
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void UpdateTaxComboboxes(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Any exception, including a table name not found, is logged and not rethrown. The row
            // is left as far as it had been updated.
            try
            {
                var sView = winFpSpread.Sheets[0];
                int idx_G = HTKKFile.ColumnLettersToIndex("G");
                // Only an edit in column G of sheet 0 is handled. iCol is compared with the raw
                // ColumnLettersToIndex number.
                if (iCol != idx_G)
                    return;

                int idx_AT = HTKKFile.ColumnLettersToIndex("AT");
                int idx_P = HTKKFile.ColumnLettersToIndex("P");
                int idx_AD = HTKKFile.ColumnLettersToIndex("AD");
                int idx_AY = HTKKFile.ColumnLettersToIndex("AY");
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                List<HTKKCMCTableInfo> table = SheetInfo.Tables;//Định nghĩa bảng
                HTKKCMCTableInfo tableFPPLShhdvTNTT = table.Find(table_TNLN => table_TNLN.TableName == nameTable_01_TTDB_I_1);
                HTKKCMCTableInfo tableFPPLShhdvXNK = table.Find(table_TNLN => table_TNLN.TableName == nameTable_01_TTDB_I_2);
                HTKKCMCTableInfo tableFPPLShhdvTNTT_Ngoai = table.Find(table_TNLN => table_TNLN.TableName == nameTable_01_TTDB_II);
                HTKKCMCTableInfo tableFPPLShhdvNT = table.Find(table_TNLN => table_TNLN.TableName == nameTable_01_TTDB_III_A);
                HTKKCMCTableInfo tableFPPLShhdvNN = table.Find(table_TNLN => table_TNLN.TableName == nameTable_01_TTDB_III_B);
                HTKKCMCTableInfo tableFPPLShhdvNN_Ngoai = table.Find(table_TNLN => table_TNLN.TableName == nameTable_01_TTDB_III_C);



                // Each start and end pair is one-based and inclusive; a start of 20 with 4 rows
                // ends at 23.
                int startRowIndex = tableFPPLShhdvTNTT.Location.DataLocationTemplateRowStart;
                int endIndex = startRowIndex + tableFPPLShhdvTNTT.RowsValues.Count - 1;

                int startRowIndex1 = tableFPPLShhdvXNK.Location.DataLocationTemplateRowStart;
                int endIndex1 = startRowIndex1 + tableFPPLShhdvXNK.RowsValues.Count - 1;


                int startRowIndex2 = tableFPPLShhdvTNTT_Ngoai.Location.DataLocationTemplateRowStart;
                int endRowIndex2 = startRowIndex2 + tableFPPLShhdvTNTT_Ngoai.RowsValues.Count - 1;


                int startRowIndex3 = tableFPPLShhdvNT.Location.DataLocationTemplateRowStart;
                int endIndex3 = startRowIndex3 + tableFPPLShhdvNT.RowsValues.Count - 1;


                int startRowIndex4 = tableFPPLShhdvNN.Location.DataLocationTemplateRowStart;
                int endIndex4 = startRowIndex4 + tableFPPLShhdvNN.RowsValues.Count - 1;

                int startRowIndex5 = tableFPPLShhdvNN_Ngoai.Location.DataLocationTemplateRowStart;
                int endRowIndex5 = startRowIndex5 + tableFPPLShhdvNN_Ngoai.RowsValues.Count - 1;

                // This range runs from the first row of 01_TTDB_I_1 to the last of 01_TTDB_I_2,
                // covering both tables and any rows between them.
                if (iRow >= startRowIndex && iRow <= endIndex1)
                {
                    var value = sView.Cells[(int)iRow - 1, idx_G - 1].Text.Trim();
                    // AT is blanked before the lookup, so a row never keeps the code of its
                    // previous label.
                    sView.Cells[(int)iRow - 1, idx_AT - 1].Text = "";
                    // An emptied label resets AT and P, locks P and sets the rate in AD to 0.
                    if (HTKKFormater.isNullString(value))
                    {
                        sView.Cells[(int)iRow - 1, idx_AT - 1].ResetValue();//Cột AT
                        sView.Cells[(int)iRow - 1, idx_P - 1].ResetValue();//Reset đơn vị tính
                        sView.Cells[(int)iRow - 1, idx_P - 1].Locked = true;
                        sView.Cells[(int)iRow - 1, idx_AD - 1].Value = 0;
                    }
                    else
                    {
                        // A label not in the goods cache, including when the cache was never
                        // loaded, clears G, P, AD and AY and stops. AT stays blank.
                        if (!dicDMThueDB.ContainsKey(value))
                        {
                            sView.Cells[(int)iRow - 1, idx_G - 1].Text = "";
                            sView.Cells[(int)iRow - 1, idx_P - 1].Text = "";
                            sView.Cells[(int)iRow - 1, idx_AD - 1].Value = 0;
                            sView.Cells[(int)iRow - 1, idx_AY - 1].Value = "";
                            return;
                        }
                        // Record parts used here: code 1 into AT, unit 3 into P after unlocking
                        // it, and rate 4 into AD as a number. The sub-item for the code, from
                        // GetMaTieuMucByMaHH, goes into AY.
                        var datasource = dicDMThueDB[value];
                        //Cột AT
                        sView.Cells[(int)iRow - 1, idx_AT - 1].Text = datasource[1];//Điền MÃ
                        sView.Cells[(int)iRow - 1, idx_P - 1].Locked = false;//Điền ĐVT
                        sView.Cells[(int)iRow - 1, idx_P - 1].Value = datasource[3];
                        sView.Cells[(int)iRow - 1, idx_AD - 1].Value = ConvertHelpers.ConvertToDouble(datasource[4]);//Điền thuế suất
                        var idxMaTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(datasource[1], "TTDB");
                        sView.Cells[(int)iRow - 1, idx_AY - 1].Value = idxMaTieuMuc;// Điền mã tiểu mục
                    }
                }
                else if (iRow >= startRowIndex2 && iRow <= endRowIndex2)
                {
                    // Table 01_TTDB_II holds a service label, or a lottery product when the
                    // period's sub-item is "03".
                    var dic = new { tenDV = sView.Cells[(int)iRow - 1, idx_G - 1].Text };
                    sView.Cells[(int)iRow - 1, idx_AT - 1].Value = "";
                    // An empty label resets AT and sets the rate to 0. P and AY keep their values
                    // in this branch.
                    if (HTKKFormater.isNullString(dic.tenDV))
                    {
                        sView.Cells[(int)iRow - 1, idx_AT - 1].ResetValue();
                        sView.Cells[(int)iRow - 1, idx_AD - 1].Value = 0;
                    }
                    else
                    {
                        string tieuMucHachToanVal = PeriodInfo.TieuMucHachToanVal;//Nếu tiểu mục hạch toán là 03 thì lấy theo danh mục xổ số điện toán
                        // The period's sub-item, not cell M_41, picks the catalogue. Any value
                        // other than "03" looks in the services.
                        if (tieuMucHachToanVal != "03")
                        {
                            // An unknown service clears G, sets the rate to 0 and blanks AY. P is
                            // left as it is.
                            if (!dicDichVuThueDB.ContainsKey(dic.tenDV))
                            {
                                sView.Cells[(int)iRow - 1, idx_G - 1].Text = "";
                                sView.Cells[(int)iRow - 1, idx_AD - 1].Value = 0;
                                sView.Cells[(int)iRow - 1, idx_AY - 1].Value = "";
                                return;
                            }
                            var datasource = dicDichVuThueDB[dic.tenDV];
                            sView.Cells[(int)iRow - 1, idx_AT - 1].Value = datasource[1];
                            sView.Cells[(int)iRow - 1, idx_AD - 1].Value = ConvertHelpers.ConvertToDouble(datasource[4]);
                            var idxMaTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(datasource[1], "TTDB");
                            sView.Cells[(int)iRow - 1, idx_AY - 1].Value = idxMaTieuMuc;
                        }
                        else
                        {
                            // Lottery records are searched by label in part 1. FirstOrDefault
                            // yields a pair with a null Value when nothing matches, which the next
                            // test catches.
                            var found = dicDanhMucSoXoDienToan.FirstOrDefault(x => x.Value[1] == dic.tenDV);
                            // No match keeps G but clears P, AD and AY.
                            if (found.Value == null || found.Value.Count() == 0)
                            {
                                sView.Cells[(int)iRow - 1, idx_P - 1].Value = "";//Xóa ĐVT
                                sView.Cells[(int)iRow - 1, idx_AD - 1].Value = 0;//Xóa thuế suất
                                sView.Cells[(int)iRow - 1, idx_AY - 1].Value = "";//Xóa mã tiểu mục
                                return;
                            }

                            var datasource = found.Value;
                            // The lottery layout differs from goods: code at 0, rate at 2, unit at
                            // 3.
                            sView.Cells[(int)iRow - 1, idx_AT - 1].Value = datasource[0];
                            sView.Cells[(int)iRow - 1, idx_P - 1].Value = datasource[3];
                            sView.Cells[(int)iRow - 1, idx_AD - 1].Value = ConvertHelpers.ConvertToDouble(datasource[2]);
                            var idxMaTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(datasource[0], "TTDB");
                            sView.Cells[(int)iRow - 1, idx_AY - 1].Value = idxMaTieuMuc;
                        }
                    }
                }
                else if (iRow >= startRowIndex3 && iRow <= endRowIndex5)
                {
                    // From the first row of 01_TTDB_III_A to the last of 01_TTDB_III_C the goods
                    // cache is used again. Only AT and P are filled here; AD and AY are not
                    // touched.
                    var value = sView.Cells[(int)iRow - 1, idx_G - 1].Text.Trim();
                    sView.Cells[(int)iRow - 1, idx_AT - 1].Text = "";
                    if (HTKKFormater.isNullString(value))
                    {
                        sView.Cells[(int)iRow - 1, idx_AT - 1].ResetValue();
                    }
                    else
                    {
                        // An unknown label clears G and P and stops, leaving AT blank.
                        if (!dicDMThueDB.ContainsKey(value))
                        {
                            sView.Cells[(int)iRow - 1, idx_G - 1].Text = "";
                            sView.Cells[(int)iRow - 1, idx_P - 1].Value = "";
                            return;
                        }
                        var datasource = dicDMThueDB[value];
                        sView.Cells[(int)iRow - 1, idx_AT - 1].Text = datasource[1];
                        sView.Cells[(int)iRow - 1, idx_P - 1].Value = datasource[3];

                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied into the temp folder, overwriting any earlier copy there.
                // The file under INTERFACE_TEMPLATES is opened only as the copy source.
                var strExcelFileName = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, strExcelFileName, true);
                System.Diagnostics.Process.Start(strExcelFileName);
            }
            catch (Exception ex)
            {
                // Any failure, a missing template included, is logged and reported with message
                // 0433 in a dialog instead of being rethrown.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage f = new frmMessage("0433", "3", "", "Thông báo");
                f.ShowDialog();
            }
        }

        /// <summary>
        /// Neu chon loai to khai la 03 thi lay dsanh dmuc bang ke so xo dien toan 2,1 -> fill vao combo 
        /// nham giup nguoi su dung giam cong viec tra cuu
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="PeriodInfo"></param>
        public void NeuChonXoSoDienToan(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            var idx_G = HTKKFile.ColumnLettersToIndex("G");
            List<HTKKCMCTableInfo> lstTable = ToKhaiInfo.SheetInfos[0].Tables;
            string TieuMucHachToanVal = PeriodInfo.TieuMucHachToanVal;
            // Does nothing unless the period's sub-item is "03".
            if (TieuMucHachToanVal == "03")
            {
                // Called for its effect on dicDanhMucSoXoDienToanTmp, and the return value is
                // ignored. That field is never null, so after a failed load the combobox gets
                // whatever entries were added, possibly none.
                GetDMSoXoDienToan();
                // FirstOrDefault yields null if the table is missing. The next line then throws to
                // the caller, since this method has no catch.
                HTKKCMCTableInfo tableinfo = lstTable.FirstOrDefault(x => x.TableName == nameTable_01_TTDB_II);
                int startRowIndex = tableinfo.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tableinfo.RowsValues.Count; i++)
                {
                    // Every data row of table II gets the code-to-label lottery list in column G.
                    // The one-based row and column are passed as they are.
                    GeneralFunctions.InsertCombobox(sView, startRowIndex + i, idx_G, dicDanhMucSoXoDienToanTmp, false);
                }

                //Khóa các bảng còn lại
                foreach (HTKKCMCTableInfo Table in lstTable)
                {
                    // Every template cell of every other table on sheet 0 is locked, so with
                    // sub-item "03" entry is confined to table II.
                    if (Table.TableName == nameTable_01_TTDB_II)
                        continue;
                    int startRow = Table.Location.DataLocationTemplateRowStart;
                    for (int i = 0; i < Table.RowsValues.Count; i++)
                    {
                        foreach (var cellItem in Table.RowsInfo.Cells)
                        {
                            GeneralFunctions.LockUnLockCol(sView, startRow + i, cellItem.CellTemplate.ColIndex, true, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the per-province part of appendix 2 through TongCongTheoTungTinh. Data flows
        /// from table 0 (columns S and K) into table 1 from offset 1 (columns S and G), with column
        /// Q copied to Q. CellChange_0 and CellChange_2 call it after edits.
        /// </summary>
        public void TinhTongTheoTungTinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
            // Returning here when appendix 2 is absent lets CellChange_0 call this method whether
            // or not that sheet exists.
            if (SheetInfo == null)
                return;
            SheetView sview = winFpSpread.Sheets[2];
            var cotK = HTKKFile.ColumnLettersToIndex("K");
            var cotS = HTKKFile.ColumnLettersToIndex("S");
            var cotQ = HTKKFile.ColumnLettersToIndex("Q");
            var cotO = HTKKFile.ColumnLettersToIndex("O");
            // cotBC is column G, the same letter UpdateFormula_2 passes as idx_BC.
            var cotBC = HTKKFile.ColumnLettersToIndex("G");
            Dictionary<int, int> dicCellCopyValues = new Dictionary<int, int>();
            dicCellCopyValues.Add(cotQ, cotQ);
            GeneralFunctions.TongCongTheoTungTinh(SheetInfo, sview, SheetInfo.Tables[0], cotS, cotK,
                                                    sview, SheetInfo.Tables[1],
                                                    1, cotS, cotBC, dicCellCopyValues);
        }
    }

}
