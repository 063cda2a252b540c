/*
 * Binds, recalculates and checks a two-sheet FarPoint Spread workbook: sheet 0 holds an entry
 * table and a summary table, and sheet 1 holds an entry table and two derived tables. The host
 * calls the public entry points for bind, cell change, button click, validate, formula update,
 * clear, refresh and import finish. Most of them rebuild the derived tables from the entry table
 * through GeneralFunctions.CopyTableToTable2 with a source-to-destination column map, then reapply
 * number cell types whose format depends on each row's currency code ("0" for empty or VND, "0,00"
 * otherwise), and then save those types. The column fields hold 1-based positions, so every grid
 * read subtracts 1. The _ToKhaiInfo field, set by AutoBindData_0, is shared with later edit and
 * refresh calls, and the validation pair cross-checks the two sheets by item code and currency,
 * marking cells pink and colouring each sheet's tab.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using FarPoint.Win.Spread;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Besides the column positions below, the only state is _ToKhaiInfo. Every public method
    /// addresses sheets 0 and 1 of the passed FpSpread by position, so the workbook must have at
    /// least two sheets laid out as these column letters describe.
    /// </summary>
    public class Ke02Tt80SheetBinder 
    {
        /// <summary>
        /// Passed as the last argument of InsertNumberCell whenever a row's currency code is
        /// neither empty nor equal to DON_VI_TIEN_VND; for empty or VND the literal "0" is passed
        /// instead, so a row with code "USD" gets "0,00".
        /// </summary>
        string DEFAULT_LOAI_TIEN_KHAC = "0,00";
        /// <summary>
        /// Compared with plain string equality, so case must match; where a code is read through
        /// .Text without Trim, surrounding spaces make it count as another currency and take the
        /// "0,00" branch.
        /// </summary>
        string DON_VI_TIEN_VND = "VND";
        // CẤU HÌNH TÊN CHUẨN

        int[] cellTenQuyetToan = GeneralFunctions.ArrayCellId("H_19");
        /// <summary>
        /// ArrayCellId turns a cell id into an int pair; AutoBindData_0 uses element 1 as the row
        /// and element 0 as the column, with no -1 adjustment, unlike the column fields below.
        /// </summary>
        int[] cellMaQuyetToan = GeneralFunctions.ArrayCellId("AF_19");

        /// <summary>
        /// Columns of sheet 0. Its entry and summary tables share the sheet, so the same positions
        /// serve both tables. The code treats these positions as 1-based: every Cells[...] access
        /// subtracts 1, while InsertNumberCell receives them unchanged.
        /// </summary>
        int col2a_Tb1 = HTKKFile.ColumnLettersToIndex("C");
        private int col2aMa_Tb1 = HTKKFile.ColumnLettersToIndex("AF");
        int col2b_Tb1 = HTKKFile.ColumnLettersToIndex("I");
        int col3_Tb1 = HTKKFile.ColumnLettersToIndex("L");
        int col4_Tb1 = HTKKFile.ColumnLettersToIndex("O");
        int col5_Tb1 = HTKKFile.ColumnLettersToIndex("R");
        int col6_Tb1 = HTKKFile.ColumnLettersToIndex("T");
        int col7_Tb1 = HTKKFile.ColumnLettersToIndex("W");
        int col8_Tb1 = HTKKFile.ColumnLettersToIndex("AB");
        int col9_Tb1 = HTKKFile.ColumnLettersToIndex("AC");
        int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("AG");
        /// <summary>
        /// Holds the value that CellChange_0 copies into column W; this class only reads AH, it
        /// never writes it.
        /// </summary>
        int col7Formula_Tb1 = HTKKFile.ColumnLettersToIndex("AH");

        /// <summary>
        /// Destination columns in sheet 0's summary table, used as map values in
        /// TongTheoLoaiTienToKhai.
        /// </summary>
        int colMaTien_Tb2 = HTKKFile.ColumnLettersToIndex("AG");
        int colTien_Tb2 = HTKKFile.ColumnLettersToIndex("C");

        /// <summary>
        /// Columns of sheet 1. The cell-type loops reuse P, U, X and AG for all three tables, and
        /// the copy maps send entry-table columns to C, AF, AG and M of the second and third
        /// tables.
        /// </summary>
        int col2_Tb1_Pl = HTKKFile.ColumnLettersToIndex("C");
        int col3a_Tb1_Pl = HTKKFile.ColumnLettersToIndex("D");
        int col3b_Tb1_Pl = HTKKFile.ColumnLettersToIndex("J");
        int col4_Tb1_Pl = HTKKFile.ColumnLettersToIndex("M");
        int col4Ma_Tb1_Pl = HTKKFile.ColumnLettersToIndex("AG");
        int col5_Tb1_Pl = HTKKFile.ColumnLettersToIndex("P");
        int col6_Tb1_Pl = HTKKFile.ColumnLettersToIndex("S");
        int col7_Tb1_Pl = HTKKFile.ColumnLettersToIndex("U");
        int col8_Tb1_Pl = HTKKFile.ColumnLettersToIndex("X");
        int col3aMa_Tb1_Pl = HTKKFile.ColumnLettersToIndex("AF");
        int col3bMa_Tb1_Pl = HTKKFile.ColumnLettersToIndex("AG");
        int colTenLoaiPhi_Tb2_Pl = HTKKFile.ColumnLettersToIndex("C");
        int colMaLoaiPhi_Tb2_Pl = HTKKFile.ColumnLettersToIndex("AF");
        int colMaTien_Tb2_Pl = HTKKFile.ColumnLettersToIndex("AG");
        int colTien_Tb2_Pl = HTKKFile.ColumnLettersToIndex("M");

        /// <summary>
        /// Destinations for TongTheoLoaiTienPhuLuc: the amount in M of table 0 lands in C of table
        /// 2, and the currency code in AG stays in AG.
        /// </summary>
        int colMaTien_Tb3_Pl = HTKKFile.ColumnLettersToIndex("AG");
        int colTien_Tb3_Pl = HTKKFile.ColumnLettersToIndex("C");

        /// <summary>
        /// Set only by AutoBindData_0. CellChange_0, ClearData_0, Refresh_0 and Refresh_1 pass this
        /// field to the aggregation methods. Until it has been set they pass null, and the
        /// aggregation's catch logs the resulting exception before any cell changes.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// Formats number cells from stored row values rather than from the grid, sheet 0 first and
        /// then sheet 1. Neither helper has its own try block, so a failure in the sheet 0 pass
        /// skips the sheet 1 pass and is logged here.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Bang 1

                CapNhatLaiCellTypeTuDataFileToKhai(winFpSpread, ToKhaiInfo, 0);

                #endregion

                #region Phu luc 1

                CapNhatLaiCellTypeTuDataFilePL(winFpSpread, ToKhaiInfo, 1);

                #endregion Phu luc 1
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes the period name and code into the two header cells, records ToKhaiInfo for later
        /// calls, then reformats sheet 0 from its current cell values.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Bang 1

                #region Thong tin chung

                // With a null or empty MaQuyetToan both header cells keep what they held; the name
                // is written only together with the code.
                if (!String.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellTenQuyetToan[1], cellTenQuyetToan[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaQuyetToan[1], cellMaQuyetToan[0]].Value = PeriodInfo.MaQuyetToan;
                }

                #endregion Thong tin chung
                // An exception in the header block, such as a null PeriodInfo, jumps to the catch
                // before this assignment and leaves _ToKhaiInfo as it was.
                _ToKhaiInfo = ToKhaiInfo;
                CapNhatLaiCellTypeTuSViewToKhai(sView, ToKhaiInfo);

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only reformats sheet 1 from its cells. It does not set _ToKhaiInfo, so Refresh_1 still
        /// depends on AutoBindData_0 having run.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

                #region Phu luc 1

                CapNhatLaiCellTypeTuSViewPl(sView, ToKhaiInfo);

                #endregion Phu luc 1
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region Cell change

        #region Cell chang 0 - Bảng 1

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                    #region Bang1 

                    HTKKCMCSheetInfo sheetInfoTemplate = ToKhaiInfo.SheetInfos[0];
                    SheetView sViewTemplate = winFpSpread.Sheets[0];

                    if (iCol == col4_Tb1 || iCol == col5_Tb1)
                    {
                        // Editing O or R copies whatever AH holds into W of the same row. W
                        // follows AH only after such an edit, not continuously.
                        sViewTemplate.Cells[(int)iRow - 1, col7_Tb1 - 1].Value = sViewTemplate.Cells[(int)iRow - 1, col7Formula_Tb1 - 1].Value;
                    }
                    if (iCol == col2a_Tb1)
                    {
                        // Editing C copies the code in AF of that row into I, the column that both
                        // validation methods match against sheet 1.
                        sViewTemplate.Cells[(int)iRow - 1, col2b_Tb1 - 1].Value = sViewTemplate.Cells[(int)iRow - 1, col2aMa_Tb1 - 1].Value;
                    }

                    // Uses the stored _ToKhaiInfo, not the ToKhaiInfo argument used on the
                    // following lines.
                    TongTheoLoaiTienToKhai(winFpSpread, _ToKhaiInfo);

                    CapNhatLaiCellTypeTuSViewToKhai(winFpSpread.Sheets[0], ToKhaiInfo);

                    // Only Tables[0] is reindexed here; the summary table was already reindexed
                    // inside TongTheoLoaiTienToKhai.
                    GeneralFunctions.fpSpReindexingTableTemplate(sViewTemplate, sheetInfoTemplate.Tables[0]);

                    GeneralFunctions.SaveAllCellTypeOfSheet(sViewTemplate, ToKhaiInfo.SheetInfos[0], 0);

                    #endregion Bang1 
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Cell change 1 - Phu luc 1

        /// <summary>
        /// Same sequence for sheet 1: one column copy, then both aggregations (into tables 1 and
        /// 2), a reformat of all three tables, a reindex of table 0, and a save.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                    #region Bang 1

                    HTKKCMCSheetInfo sheetInfoTemplate = ToKhaiInfo.SheetInfos[1];
                    SheetView sViewTemplate = winFpSpread.Sheets[1];

                    if (iCol == col3a_Tb1_Pl)
                    {
                        // Editing D copies AF into J of that row; FinishImportExcel does the same
                        // for every row after an Excel import.
                        sViewTemplate.Cells[(int)iRow - 1, col3b_Tb1_Pl - 1].Value = sViewTemplate.Cells[(int)iRow - 1, col3aMa_Tb1_Pl - 1].Value;
                    }

                    TongTheoLoaiPhiPhuLuc(winFpSpread, ToKhaiInfo);
                    TongTheoLoaiTienPhuLuc(winFpSpread, ToKhaiInfo);

                    CapNhatLaiCellTypeTuSViewPl(winFpSpread.Sheets[1], ToKhaiInfo);

                    GeneralFunctions.fpSpReindexingTableTemplate(sViewTemplate, sheetInfoTemplate.Tables[0]);

                    GeneralFunctions.SaveAllCellTypeOfSheet(sViewTemplate, ToKhaiInfo.SheetInfos[1], 1);
                    #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #endregion

        #region Button click

        /// <summary>
        /// Opens the named workbook file only for the cell at idxRow 6, idxCol 1, and other clicks
        /// do nothing. Unlike the other handlers, a failure here is logged and then rethrown to the
        /// caller.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 6 && idxCol == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_02_1_PHLPNG_TT80.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion Button click

        #region IsValid

        /// <summary>
        /// Runs the sheet 0 check, then the sheet 1 check. Each catches and logs its own
        /// exceptions, so this method returns true whenever it returns, and the findings exist only
        /// as pink cells and tab colours. levelWarning supplies a starting level under keys 0 and
        /// 1.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                Validate_0(winFpSpread,ToKhaiInfo,TTinChung,PeriodInfo,levelWarning);

                Validate_1(winFpSpread,ToKhaiInfo,TTinChung,PeriodInfo,levelWarning);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks each row of sheet 0's entry table for a repeated key, an empty C or an empty L.
        /// For rows with a currency in AG, it also checks that sheet 1's second table has a row
        /// with the same item in AF and the same currency in AG. Any finding raises the level to 2,
        /// and the tab colour comes from the final level.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                int isWarning = 0;
                // TryGetValue writes 0 into isWarning when key 0 is missing, so a missing entry
                // counts as no prior warning. A level of 1 can only arrive this way, because this
                // method itself sets only 2.
                levelWarning.TryGetValue(0, out isWarning);

                SheetView sViewTemplate = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfoTemplate = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfoTemplate = sheetInfoTemplate.Tables[0];
                int dataStartRow = tableInfoTemplate.Location.DataLocationTemplateRowStart;

                #region PhuLuc

                SheetView sViewPl = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPl = ToKhaiInfo.SheetInfos[1];
                // Tables[1] of sheet 1 is the table searched by the lookup below, not sheet 1's
                // entry table.
                HTKKCMCTableInfo tableInfoPl = sheetInfoPl.Tables[1];
                int dataStartRowPl = tableInfoPl.Location.DataLocationTemplateRowStart;

                #endregion

                #region Message

                int[] cellKyKhaiTruoc = GeneralFunctions.ArrayCellId("E_22");
                string strMessage = HTKKFile.GetMessage(sViewTemplate, cellKyKhaiTruoc);
                string StrMsg_NoExits_Dupli = HTKKFile.GetMessage(sViewTemplate, GeneralFunctions.ArrayCellId("E_24"));
                // These two messages come from cells of the last sheet, whatever its index; the
                // two above come from sheet 0's own cells.
                string StrMsg2_NoExits = HTKKFile.GetMessage(winFpSpread.Sheets[winFpSpread.Sheets.Count - 1], GeneralFunctions.ArrayCellId("E_24"));
                string StrMsg1_Square_Msg2 = HTKKFile.GetMessage(winFpSpread.Sheets[winFpSpread.Sheets.Count - 1], GeneralFunctions.ArrayCellId("E_25"));

                #endregion

                // These locals name columns differently from the fields: col_Ma_Tb2 is AG, the
                // currency column on both sheets, and col_TieuMuc_Tb1 is I, the item code compared
                // with AF on sheet 1.
                int col_LoaiTien_Tb1 = HTKKFile.ColumnLettersToIndex("X");
                int col_LoaiTien_Tb2 = HTKKFile.ColumnLettersToIndex("AG");
                int col2aMa_Tb2 = HTKKFile.ColumnLettersToIndex("AF");
                int col_Ma_Tb1 = HTKKFile.ColumnLettersToIndex("W");
                int col_Ma_Tb2 = HTKKFile.ColumnLettersToIndex("AG");
                int col_TieuMuc_Tb1 = HTKKFile.ColumnLettersToIndex("I");

                #region Bang 1

                List<string> lstStrCheck1 = new List<string>();

                // The sheet row is dataStartRow + i, and subtracting 1 gives Spread's 0-based row
                // index.
                for (int i = 0; i < tableInfoTemplate.RowsValues.Count; i++)
                {

                    #region Xoa Validate

                    // Earlier marks on the four checked columns are cleared first, so a row
                    // corrected since the last run no longer shows pink.
                    HTKKFile.RemoveValidate(sViewTemplate, dataStartRow + i - 1, col2a_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sViewTemplate, dataStartRow + i - 1, col3_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sViewTemplate, dataStartRow + i - 1, col5_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sViewTemplate, dataStartRow + i - 1, col7_Tb1 - 1, false);

                    #endregion

                    string CTu = sViewTemplate.Cells[dataStartRow + i - 1, col2a_Tb1 - 1].Text;
                    string CToKhai = sViewTemplate.Cells[dataStartRow + i - 1, col3_Tb1 - 1].Text;
                    string Tiendo = sViewTemplate.Cells[dataStartRow + i - 1, col5_Tb1 - 1].Text;

                    // The key is the two texts joined with no separator, so C = "A1" with R = "5"
                    // gives "A15". The first row with a given key is recorded and stays unmarked;
                    // every later row with that key gets both C and R marked.
                    string str_Check = CTu + Tiendo;

                    if (!lstStrCheck1.Contains(str_Check))
                        lstStrCheck1.Add(str_Check);
                    else
                    {
                        #region Exits
                        HTKKFile.SetNodeBackGroundPink(sViewTemplate, dataStartRow + i - 1, col2a_Tb1 - 1, StrMsg_NoExits_Dupli, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewTemplate, dataStartRow + i - 1, col5_Tb1 - 1, StrMsg_NoExits_Dupli, 0);
                        isWarning = 2;
                        #endregion
                    }

                    // Checked independently of the repeat test, so C can be marked by both checks;
                    // this empty check runs second.
                    if (String.IsNullOrEmpty(CTu))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTemplate, dataStartRow + i - 1, col2a_Tb1 - 1, strMessage, 0);
                        isWarning = 2;
                    }

                    if (String.IsNullOrEmpty(CToKhai))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTemplate, dataStartRow + i - 1, col3_Tb1 - 1, strMessage, 0);
                        isWarning = 2;
                    }

                    #region Kiem tra rang buoc giua To khai va Ra soat

                    // The lookup runs only when sheet 1's info exists and the row has a non-empty
                    // trimmed currency code; rows without a code are never cross-checked.
                    if (ToKhaiInfo.SheetInfos[1] != null)
                    {
                        double Tien_Tb1 = Convert.ToDouble(sViewTemplate.Cells[dataStartRow + i - 1, col7_Tb1 - 1].Value);
                        string LoaiTien_Tb1 = sViewTemplate.Cells[dataStartRow + i - 1, col_Ma_Tb2 - 1].Text.Trim();
                        string So_Tb1 = sViewTemplate.Cells[dataStartRow + i - 1, col_TieuMuc_Tb1 - 1].Text.Trim();

                        List<int> lstColCheckTb2 = new List<int>();
                        lstColCheckTb2.Add(col2aMa_Tb2);
                        lstColCheckTb2.Add(col_LoaiTien_Tb2);

                        List<string> lstValueCheckTb2 = new List<string>();
                        lstValueCheckTb2.Add(So_Tb1);
                        lstValueCheckTb2.Add(LoaiTien_Tb1);

                        if (!string.IsNullOrEmpty(LoaiTien_Tb1))
                        {
                            // Matches the two columns against the two values, pairing them by list
                            // position (AF with the item, AG with the currency). An empty result
                            // means sheet 1 has no row with this item and currency pair, so W is
                            // marked.
                            List<int> lstRowIndexTb2AfterCompare = GeneralFunctions.GetRowIndexInSViewByCompares(sViewPl, tableInfoPl, lstColCheckTb2, lstValueCheckTb2);
                            if (lstRowIndexTb2AfterCompare.Count <= 0)
                            {
                                // The item and currency are appended to the message, so item 1234
                                // with USD adds " tiểu mục 1234 loại tiền USD".
                                HTKKFile.SetNodeBackGroundPink(sViewTemplate, dataStartRow + i - 1, col7_Tb1 - 1, StrMsg1_Square_Msg2 + " tiểu mục " + So_Tb1 + " loại tiền " + LoaiTien_Tb1, 0);
                                isWarning = 2;                                
                            }
                        }
                    }
                    #endregion

                }

                // Level 2 gives pink and level 1 gives yellow; any other level gives white.
                // TabStrip[0] is sheet 0's tab.
                if (isWarning == 2)
                {
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                }
                else if (isWarning == 1)
                {
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                }
                else
                {
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                }

                #endregion Bang 1
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                int isWarning = 0;
                // Starts from levelWarning[1], which is 0 when the key is absent.
                levelWarning.TryGetValue(1, out isWarning);

                SheetView sViewTemplate = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfoTemplate = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfoTemplate = sheetInfoTemplate.Tables[0];
                int dataStartRow = tableInfoTemplate.Location.DataLocationTemplateRowStart;

                #region PhuLuc

                SheetView sViewPl = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPl = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfoPl = sheetInfoPl.Tables[1];
                int dataStartRowPl = tableInfoPl.Location.DataLocationTemplateRowStart;

                #endregion

                #region Message

                string StrMsg1 = HTKKFile.GetMessage(winFpSpread.Sheets[winFpSpread.Sheets.Count - 1], GeneralFunctions.ArrayCellId("E_24"));
                string StrMsg2 = HTKKFile.GetMessage(winFpSpread.Sheets[winFpSpread.Sheets.Count - 1], GeneralFunctions.ArrayCellId("E_26"));

                #endregion

                int col_Thanhtien_Tb1 = HTKKFile.ColumnLettersToIndex("X");
                int col_LoaiTien_Tb2 = HTKKFile.ColumnLettersToIndex("AG");
                // Here AF is the item code on sheet 1, AG is the currency column on both sheets,
                // and col6 is I, the item code on sheet 0.
                int col_Ma_Tb2 = HTKKFile.ColumnLettersToIndex("AF");
                int col_Ma_Tb1 = HTKKFile.ColumnLettersToIndex("W");
                int col_LoaiTien_Tb1 = HTKKFile.ColumnLettersToIndex("AG");
                int col6 = HTKKFile.ColumnLettersToIndex("I");

                #region Phu Luc 1

                List<string> lstSoCode = new List<string>();
                for (int i = 0; i < tableInfoPl.RowsValues.Count; i++)
                {

                    // Only X has its background reset, since X is the only cell this method marks.
                    HTKKFile.RemoveValidateBackGround(sViewPl, dataStartRowPl + i - 1, col_Thanhtien_Tb1 - 1);

                    string LoaiTien_Tb2 = sViewPl.Cells[dataStartRowPl + i - 1, col_LoaiTien_Tb2 - 1].Text.Trim();
                    // A null X counts as 0; non-numeric content throws and ends the whole check in
                    // the catch.
                    double ThanhTien_Tb2 = Convert.ToDouble(sViewPl.Cells[dataStartRowPl + i - 1, col_Thanhtien_Tb1 - 1].Value);

                    // For VND both sides are compared as whole numbers, so an X of 301.2 becomes
                    // 301 here.
                    if (LoaiTien_Tb2.Equals(DON_VI_TIEN_VND))
                    {
                        ThanhTien_Tb2 = Math.Round(Convert.ToDouble(sViewPl.Cells[dataStartRowPl + i - 1, col_Thanhtien_Tb1 - 1].Value), 0);
                    }
                    string So_Tb2 = sViewPl.Cells[dataStartRowPl + i - 1, col_Ma_Tb2 - 1].Text.Trim();

                    List<int> lstColCheckTb1 = new List<int>();
                    lstColCheckTb1.Add(col6);
                    lstColCheckTb1.Add(col_LoaiTien_Tb1);

                    List<string> lstValueCheckTb1 = new List<string>();
                    lstValueCheckTb1.Add(So_Tb2);
                    lstValueCheckTb1.Add(LoaiTien_Tb2);

                    double ThanhTien_Tb1 = 0;
                    // Rows with an empty currency code are skipped entirely, so their X is never
                    // marked.
                    if (!string.IsNullOrEmpty(LoaiTien_Tb2))
                    {
                        List<int> lstRowIndexTb1AfterCompare = GeneralFunctions.GetRowIndexInSViewByCompares(sViewTemplate, tableInfoTemplate, lstColCheckTb1, lstValueCheckTb1);

                        if (lstRowIndexTb1AfterCompare.Count > 0)
                        {
                            // The returned indices are 1-based sheet rows, hence the -1. For VND
                            // each matched W is rounded before it is added: 100.4 and 200.6 give
                            // 100 + 201 = 301, which matches an X of 301.2. Math.Round without a
                            // mode rounds halves to even, so 100.5 gives 100 and 101.5 gives 102.
                            foreach (int rowIndexTb2 in lstRowIndexTb1AfterCompare)
                            {
                                if (LoaiTien_Tb2.Equals(DON_VI_TIEN_VND))
                                {
                                    ThanhTien_Tb1 += Math.Round(Convert.ToDouble(sViewTemplate.Cells[rowIndexTb2 - 1, col_Ma_Tb1 - 1].Value), 0);
                                }
                                else
                                {
                                    ThanhTien_Tb1 += Convert.ToDouble(sViewTemplate.Cells[rowIndexTb2 - 1, col_Ma_Tb1 - 1].Value);
                                }
                            }
                        }

                        if (lstRowIndexTb1AfterCompare.Count > 0)
                        {
                            // The difference is compared at the two decimal places shown for
                            // non-VND currencies, so leftovers from summing doubles are ignored.
                            if (Math.Round(ThanhTien_Tb1 - ThanhTien_Tb2, 2) != 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPl, dataStartRowPl + i - 1, col_Thanhtien_Tb1 - 1, StrMsg1, 0);
                                isWarning = 2;
                            }
                        }
                        else
                        {
                            // StrMsg2 is followed directly by the item code, with no space
                            // inserted before it.
                            HTKKFile.SetNodeBackGroundPink(sViewPl, dataStartRowPl + i - 1, col_Thanhtien_Tb1 - 1, StrMsg2 + So_Tb2 + " loại tiền " + LoaiTien_Tb2, 0);
                            isWarning = 2;
                        }

                    }
                }
                // TabStrip[1] is sheet 1's tab and follows the same level-to-colour rule as in
                // Validate_0.
                if (isWarning == 2)
                {
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                }
                else if (isWarning == 1)
                {
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                }
                else
                {
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                }

                #endregion Phu Luc 1
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region UpdateFormula

        /// <summary>
        /// Rebuilds sheet 0's summary table. It returns true in every case, because the aggregation
        /// method catches its own errors.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TongTheoLoaiTienToKhai(winFpSpread, ToKhaiInfo);
            return true;
        }

        /// <summary>
        /// Rebuilds sheet 1's tables 1 and 2 from table 0, in that order, and returns true in every
        /// case.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TongTheoLoaiPhiPhuLuc(winFpSpread, ToKhaiInfo);
            TongTheoLoaiTienPhuLuc(winFpSpread, ToKhaiInfo);
            return true;
        }

        #endregion

        #region Clear data AND refresh

        /// <summary>
        /// Rebuilds sheet 0's summary from _ToKhaiInfo; the ToKhaiInfo argument is not passed on.
        /// </summary>
        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                TongTheoLoaiTienToKhai(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Rebuilds sheet 0's summary from _ToKhaiInfo for every actionType.
        /// </summary>
        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            try
            {
                TongTheoLoaiTienToKhai(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Unlike ClearData_0, this passes the ToKhaiInfo argument through to both aggregations.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                TongTheoLoaiPhiPhuLuc(winFpSpread, ToKhaiInfo);
                TongTheoLoaiTienPhuLuc(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Works on sheet 1 but takes its table info from _ToKhaiInfo, which only AutoBindData_0
        /// sets.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                TongTheoLoaiPhiPhuLuc(winFpSpread, _ToKhaiInfo);
                TongTheoLoaiTienPhuLuc(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        #endregion

        #region Import XML

        /// <summary>
        /// Reformats both sheets from their imported cell values. Unlike FinishImportExcel, it
        /// copies no column and rebuilds no derived table. There is no try block, but each called
        /// method catches its own errors.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            CapNhatLaiCellTypeTuSViewToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            CapNhatLaiCellTypeTuSViewPl(winFpSpread.Sheets[1], ToKhaiInfo);
        }

        #endregion

        #region Tổng theo loại tiền tờ khai

        /// <summary>
        /// Passes sheet 0's entry table as the source and table index 1 as the destination to
        /// CopyTableToTable2, with a map whose keys are source columns and whose values are
        /// destination columns; the summary table is then reindexed.
        /// </summary>
        public void TongTheoLoaiTienToKhai(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfoTemplateTb1 = ToKhaiInfo.SheetInfos[0];
                SheetView sViewTb1 = winFpSpread.Sheets[0];

                Dictionary<int, int> colMapperTb1ToTb2 = new Dictionary<int, int>();
                // The amount in L goes to C, the currency code stays in AG, and O, T and W map to
                // themselves. Dictionary.Add throws on a repeated key, so adding a second entry
                // for a source column already present ends the method in the catch before anything
                // is copied.
                colMapperTb1ToTb2.Add(col3_Tb1, colTien_Tb2);
                colMapperTb1ToTb2.Add(col3Ma_Tb1, colMaTien_Tb2);
                colMapperTb1ToTb2.Add(col4_Tb1, col4_Tb1);
                colMapperTb1ToTb2.Add(col6_Tb1, col6_Tb1);
                colMapperTb1ToTb2.Add(col7_Tb1, col7_Tb1);

                Dictionary<string, int> outputParam = new Dictionary<string, int>();

                // The destination index 1 passed here must name the same table that is reindexed
                // on the next line.
                GeneralFunctions.CopyTableToTable2(sViewTb1, sheetInfoTemplateTb1, sheetInfoTemplateTb1.Tables[0], 1, colMapperTb1ToTb2, true, ref outputParam, true);

                GeneralFunctions.fpSpReindexingTableTemplate(sViewTb1, sheetInfoTemplateTb1.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Tổng theo loại tiền tờ khai

        #region Tong theo loai phi PHU LUC

        /// <summary>
        /// Follows the same pattern on sheet 1, copying from table 0 into table 1 and then
        /// reindexing table 1.
        /// </summary>
        public void TongTheoLoaiPhiPhuLuc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfoTemplateTb1 = ToKhaiInfo.SheetInfos[1];
                SheetView sViewTb1 = winFpSpread.Sheets[1];

                Dictionary<int, int> colMapperTb1ToTb2 = new Dictionary<int, int>();
                // The name in D goes to C and the code in AF stays in AF; the amount in M, the
                // currency in AG, and P, U and X all map to themselves.
                colMapperTb1ToTb2.Add(col3a_Tb1_Pl, colTenLoaiPhi_Tb2_Pl);
                colMapperTb1ToTb2.Add(col3aMa_Tb1_Pl, colMaLoaiPhi_Tb2_Pl);
                colMapperTb1ToTb2.Add(col4_Tb1_Pl, colTien_Tb2_Pl);
                colMapperTb1ToTb2.Add(col4Ma_Tb1_Pl, colMaTien_Tb2_Pl);
                colMapperTb1ToTb2.Add(col5_Tb1_Pl, col5_Tb1_Pl);
                colMapperTb1ToTb2.Add(col7_Tb1_Pl, col7_Tb1_Pl);
                colMapperTb1ToTb2.Add(col8_Tb1_Pl, col8_Tb1_Pl);

                Dictionary<string, int> outputParam = new Dictionary<string, int>();

                GeneralFunctions.CopyTableToTable2(sViewTb1, sheetInfoTemplateTb1, sheetInfoTemplateTb1.Tables[0], 1, colMapperTb1ToTb2, true, ref outputParam, true);

                GeneralFunctions.fpSpReindexingTableTemplate(sViewTb1, sheetInfoTemplateTb1.Tables[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Tong theo loai phi PHU LUC

        #region Tổng theo loại tiền PHU LUC

        /// <summary>
        /// Copies sheet 1's table 0 into table 2 and reindexes table 2. Unlike the table 1 map, D
        /// and AF are left out and the amount in M lands in C.
        /// </summary>
        public void TongTheoLoaiTienPhuLuc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfoTemplateTb1 = ToKhaiInfo.SheetInfos[1];
                SheetView sViewTb1 = winFpSpread.Sheets[1];

                Dictionary<int, int> colMapperTb1ToTb2 = new Dictionary<int, int>();
                colMapperTb1ToTb2.Add(col4_Tb1_Pl, colTien_Tb3_Pl);
                colMapperTb1ToTb2.Add(col4Ma_Tb1_Pl, colMaTien_Tb3_Pl);
                colMapperTb1ToTb2.Add(col5_Tb1_Pl, col5_Tb1_Pl);
                colMapperTb1ToTb2.Add(col7_Tb1_Pl, col7_Tb1_Pl);
                colMapperTb1ToTb2.Add(col8_Tb1_Pl, col8_Tb1_Pl);

                Dictionary<string, int> outputParam = new Dictionary<string, int>();

                GeneralFunctions.CopyTableToTable2(sViewTb1, sheetInfoTemplateTb1, sheetInfoTemplateTb1.Tables[0], 2, colMapperTb1ToTb2, true, ref outputParam, true);

                GeneralFunctions.fpSpReindexingTableTemplate(sViewTb1, sheetInfoTemplateTb1.Tables[2]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Tổng theo loại tiền PHU LUC

        #region Cap nhat lai cell type

        #region To khai

        /// <summary>
        /// Reformats sheet 0 from the values now in its cells. Each row's O cell is rebuilt by
        /// InsertNumberCell with a format picked by the row's currency code, and the resulting cell
        /// type is copied onto the other amount columns. Cell types are saved only if both loops
        /// finish.
        /// </summary>
        public void CapNhatLaiCellTypeTuSViewToKhai(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCTableInfo tableInfoTemPlateTb1 = ToKhaiInfo.SheetInfos[0].Tables[0];
                int dataStartRowTb1 = tableInfoTemPlateTb1.Location.DataLocationTemplateRowStart;

                // Tờ khai 1
                for (int i = 0; i < tableInfoTemPlateTb1.RowsValues.Count; i++)
                {
                    // An empty cell is read as "".
                    string str_col4 = Convert.ToString(sView.Cells[dataStartRowTb1 + i - 1, col4_Tb1 - 1].Value).Trim();
                    string LoaiTien_Tb1 = sView.Cells[dataStartRowTb1 + i - 1, col3Ma_Tb1 - 1].Text;
                    HTKKCMCValidate val4 = tableInfoTemPlateTb1.RowsInfo.Cells[3].Validate;
                    // InsertNumberCell receives the 1-based row and column, while the following
                    // read uses the same cell's 0-based indices. A currency of "" or "VND" selects
                    // "0", and "EUR" selects "0,00".
                    GeneralFunctions.InsertNumberCell(sView, dataStartRowTb1 + i, col4_Tb1, str_col4, val4, LoaiTien_Tb1 == "" || LoaiTien_Tb1 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);

                    FarPoint.Win.Spread.CellType.ICellType cellTyp4 = sView.Cells[dataStartRowTb1 + i - 1, col4_Tb1 - 1].CellType;

                    // In the entry table, O's type is copied to W, AB and AC. The summary loop
                    // below and the data-file variant also copy it to R.
                    sView.Cells[dataStartRowTb1 + i - 1, col7_Tb1 - 1].CellType = cellTyp4;

                    sView.Cells[dataStartRowTb1 + i - 1, col8_Tb1 - 1].CellType = cellTyp4;

                    sView.Cells[dataStartRowTb1 + i - 1, col9_Tb1 - 1].CellType = cellTyp4;
                }

                #region Bang tong hop

                HTKKCMCTableInfo tableInfoTemPlateTb2 = ToKhaiInfo.SheetInfos[0].Tables[1];
                int dataStartRowTb2 = tableInfoTemPlateTb2.Location.DataLocationTemplateRowStart;

                // Bang tong hop
                for (int i = 0; i < tableInfoTemPlateTb2.RowsValues.Count; i++)
                {
                    // Value.ToString() is used here, so an O cell with a null Value throws. The
                    // catch logs it, and the remaining rows and the save are skipped.
                    string str_col2 = sView.Cells[dataStartRowTb2 + i - 1, col4_Tb1 - 1].Value.ToString().Trim();
                    object loaiTien_Tb2 = sView.Cells[dataStartRowTb2 + i - 1, col3Ma_Tb1 - 1].Value;

                    // Summary rows whose AG Value is null keep their current cell types; an empty
                    // string still takes the "0" branch.
                    if (loaiTien_Tb2 != null)
                    {
                        HTKKCMCValidate val1 = tableInfoTemPlateTb2.RowsInfo.Cells[1].Validate;
                        // The validate comes from RowsInfo.Cells[1], the same position the
                        // data-file variant reads the amount from (RowValue[1]).
                        GeneralFunctions.InsertNumberCell(sView, dataStartRowTb2 + i, col4_Tb1, str_col2, val1, loaiTien_Tb2.ToString().Trim() == "" || loaiTien_Tb2.ToString().Trim() == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                        FarPoint.Win.Spread.CellType.ICellType cellTyp2_1 = sView.Cells[dataStartRowTb2 + i - 1, col4_Tb1 - 1].CellType;
                        sView.Cells[dataStartRowTb2 + i - 1, col5_Tb1 - 1].CellType = cellTyp2_1;
                        sView.Cells[dataStartRowTb2 + i - 1, col7_Tb1 - 1].CellType = cellTyp2_1;
                        sView.Cells[dataStartRowTb2 + i - 1, col8_Tb1 - 1].CellType = cellTyp2_1;
                        sView.Cells[dataStartRowTb2 + i - 1, col9_Tb1 - 1].CellType = cellTyp2_1;
                    }

                }

                #endregion

                // Saves the types just applied, under sheet index 0.
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Applies the same formatting as the grid-based version, but reads the amount and currency
        /// from the stored RowsValues of the given sheet. It can therefore run before the cells
        /// hold data. It has no try block and saves no cell types.
        /// </summary>
        public void CapNhatLaiCellTypeTuDataFileToKhai(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetIndex)
        {
            SheetView sView = winFpSpread.Sheets[sheetIndex];

            HTKKCMCTableInfo tableInfoTemPlateTb1 = ToKhaiInfo.SheetInfos[sheetIndex].Tables[0];
            int dataStartRowTb1 = tableInfoTemPlateTb1.Location.DataLocationTemplateRowStart;

            // Tờ khai 1
            for (int i = 0; i < tableInfoTemPlateTb1.RowsValues.Count; i++)
            {
                // RowValue[3] is the amount formatted into O and RowValue[10] is the currency
                // code; the validate at Cells[3] uses the amount's position.
                string val_col4 = tableInfoTemPlateTb1.RowsValues[i].RowValue[3];
                string LoaiTien_Tb1 = tableInfoTemPlateTb1.RowsValues[i].RowValue[10];
                HTKKCMCValidate val4 = tableInfoTemPlateTb1.RowsInfo.Cells[3].Validate;
                // A null currency string matches neither "" nor "VND", so it takes the "0,00"
                // branch.
                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb1 + i, col4_Tb1, val_col4, val4, LoaiTien_Tb1 == "" || LoaiTien_Tb1 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);

                FarPoint.Win.Spread.CellType.ICellType cellTyp4 = sView.Cells[dataStartRowTb1 + i - 1, col4_Tb1 - 1].CellType;

                sView.Cells[dataStartRowTb1 + i - 1, col5_Tb1 - 1].CellType = cellTyp4;

                sView.Cells[dataStartRowTb1 + i - 1, col7_Tb1 - 1].CellType = cellTyp4;

                sView.Cells[dataStartRowTb1 + i - 1, col8_Tb1 - 1].CellType = cellTyp4;

                sView.Cells[dataStartRowTb1 + i - 1, col9_Tb1 - 1].CellType = cellTyp4;
            }

            #region Bang tong hop

            HTKKCMCTableInfo tableInfoTemPlateTb2 = ToKhaiInfo.SheetInfos[sheetIndex].Tables[1];
            int dataStartRowTb2 = tableInfoTemPlateTb2.Location.DataLocationTemplateRowStart;

            // Bang tong hop
            for (int i = 0; i < tableInfoTemPlateTb2.RowsValues.Count; i++)
            {
                // In the summary table the amount is RowValue[1] and the currency is RowValue[4].
                // Every row is formatted here; the grid version's null-currency skip does not
                // apply.
                string val_col2 = tableInfoTemPlateTb2.RowsValues[i].RowValue[1];
                string LoaiTien_Tb2 = tableInfoTemPlateTb2.RowsValues[i].RowValue[4];

                HTKKCMCValidate val1 = tableInfoTemPlateTb2.RowsInfo.Cells[1].Validate;
                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb2 + i, col4_Tb1, val_col2, val1, LoaiTien_Tb2 == "" || LoaiTien_Tb2 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                FarPoint.Win.Spread.CellType.ICellType cellTyp2_1 = sView.Cells[dataStartRowTb2 + i - 1, col4_Tb1 - 1].CellType;
                sView.Cells[dataStartRowTb2 + i - 1, col5_Tb1 - 1].CellType = cellTyp2_1;
                sView.Cells[dataStartRowTb2 + i - 1, col7_Tb1 - 1].CellType = cellTyp2_1;
                sView.Cells[dataStartRowTb2 + i - 1, col8_Tb1 - 1].CellType = cellTyp2_1;
                sView.Cells[dataStartRowTb2 + i - 1, col9_Tb1 - 1].CellType = cellTyp2_1;
            }

            #endregion Bang tong hop
        }

        #endregion

        #region Phu luc

        /// <summary>
        /// Reformats the amount columns P, U and X in all three tables of sheet 1 from their
        /// current cell values, choosing each row's format by its AG currency code, then saves the
        /// types under sheet index 1.
        /// </summary>
        public void CapNhatLaiCellTypeTuSViewPl(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCTableInfo tableInfoTemPlateTb1 = ToKhaiInfo.SheetInfos[1].Tables[0];
                int dataStartRowTb1 = tableInfoTemPlateTb1.Location.DataLocationTemplateRowStart;

                string str_col5, str_col7, str_col8, LoaiTien_Tb1;

                HTKKCMCValidate val5, val7, val8;

                for (int i = 0; i < tableInfoTemPlateTb1.RowsValues.Count; i++)
                {
                    // These reads call ToString on Value, so a null in P, U or X throws, and the
                    // rest is skipped, including the save.
                    str_col5 = sView.Cells[dataStartRowTb1 + i - 1, col5_Tb1_Pl - 1].Value.ToString().Trim();
                    str_col7 = sView.Cells[dataStartRowTb1 + i - 1, col7_Tb1_Pl - 1].Value.ToString().Trim();
                    str_col8 = sView.Cells[dataStartRowTb1 + i - 1, col8_Tb1_Pl - 1].Value.ToString().Trim();
                    LoaiTien_Tb1 = sView.Cells[dataStartRowTb1 + i - 1, col4Ma_Tb1_Pl - 1].Text;

                    // Validate positions 4, 6 and 7 correspond to P, U and X in table 0; tables 1
                    // and 2 use positions 2, 3, 4 and 1, 2, 3 for the same three columns.
                    val5 = tableInfoTemPlateTb1.RowsInfo.Cells[4].Validate;
                    val7 = tableInfoTemPlateTb1.RowsInfo.Cells[6].Validate;
                    val8 = tableInfoTemPlateTb1.RowsInfo.Cells[7].Validate;

                    GeneralFunctions.InsertNumberCell(sView, dataStartRowTb1 + i, col5_Tb1_Pl, str_col5, val5, LoaiTien_Tb1 == "" || LoaiTien_Tb1 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, dataStartRowTb1 + i, col7_Tb1_Pl, str_col7, val7, LoaiTien_Tb1 == "" || LoaiTien_Tb1 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, dataStartRowTb1 + i, col8_Tb1_Pl, str_col8, val8, LoaiTien_Tb1 == "" || LoaiTien_Tb1 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                #region Bang 2

                HTKKCMCTableInfo tableInfoTemPlateTb2 = ToKhaiInfo.SheetInfos[1].Tables[1];
                int dataStartRowTb2 = tableInfoTemPlateTb2.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tableInfoTemPlateTb2.RowsValues.Count; i++)
                {
                    str_col5 = sView.Cells[dataStartRowTb2 + i - 1, col5_Tb1_Pl - 1].Value.ToString().Trim();
                    str_col7 = sView.Cells[dataStartRowTb2 + i - 1, col7_Tb1_Pl - 1].Value.ToString().Trim();
                    str_col8 = sView.Cells[dataStartRowTb2 + i - 1, col8_Tb1_Pl - 1].Value.ToString().Trim();
                    // Rows with a null AG value are left unformatted, although the three value
                    // reads above still run for them.
                    object objLoaiTien_Tb2 = sView.Cells[dataStartRowTb2 + i - 1, col4Ma_Tb1_Pl - 1].Value;

                    if (objLoaiTien_Tb2 != null)
                    {
                        val5 = tableInfoTemPlateTb2.RowsInfo.Cells[2].Validate;
                        val7 = tableInfoTemPlateTb2.RowsInfo.Cells[3].Validate;
                        val8 = tableInfoTemPlateTb2.RowsInfo.Cells[4].Validate;

                        GeneralFunctions.InsertNumberCell(sView, dataStartRowTb2 + i, col5_Tb1_Pl, str_col5, val5, objLoaiTien_Tb2.ToString().Trim() == "" || objLoaiTien_Tb2.ToString().Trim() == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                        GeneralFunctions.InsertNumberCell(sView, dataStartRowTb2 + i, col7_Tb1_Pl, str_col7, val7, objLoaiTien_Tb2.ToString().Trim() == "" || objLoaiTien_Tb2.ToString().Trim() == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                        GeneralFunctions.InsertNumberCell(sView, dataStartRowTb2 + i, col8_Tb1_Pl, str_col8, val8, objLoaiTien_Tb2.ToString().Trim() == "" || objLoaiTien_Tb2.ToString().Trim() == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    }
                }

                #endregion

                #region Bang 3

                HTKKCMCTableInfo tableInfoTemPlateTb3 = ToKhaiInfo.SheetInfos[1].Tables[2];
                int dataStartRowTb3 = tableInfoTemPlateTb3.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tableInfoTemPlateTb3.RowsValues.Count; i++)
                {
                    str_col5 = sView.Cells[dataStartRowTb3 + i - 1, col5_Tb1_Pl - 1].Value.ToString().Trim();
                    str_col7 = sView.Cells[dataStartRowTb3 + i - 1, col7_Tb1_Pl - 1].Value.ToString().Trim();
                    str_col8 = sView.Cells[dataStartRowTb3 + i - 1, col8_Tb1_Pl - 1].Value.ToString().Trim();
                    object objLoaiTien_Tb3 = sView.Cells[dataStartRowTb3 + i - 1, col4Ma_Tb1_Pl - 1].Value;

                    if (objLoaiTien_Tb3 != null)
                    {
                        val5 = tableInfoTemPlateTb3.RowsInfo.Cells[1].Validate;
                        val7 = tableInfoTemPlateTb3.RowsInfo.Cells[2].Validate;
                        val8 = tableInfoTemPlateTb3.RowsInfo.Cells[3].Validate;

                        GeneralFunctions.InsertNumberCell(sView, dataStartRowTb3 + i, col5_Tb1_Pl, str_col5, val5, objLoaiTien_Tb3.ToString().Trim() == "" || objLoaiTien_Tb3.ToString().Trim() == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                        GeneralFunctions.InsertNumberCell(sView, dataStartRowTb3 + i, col7_Tb1_Pl, str_col7, val7, objLoaiTien_Tb3.ToString().Trim() == "" || objLoaiTien_Tb3.ToString().Trim() == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                        GeneralFunctions.InsertNumberCell(sView, dataStartRowTb3 + i, col8_Tb1_Pl, str_col8, val8, objLoaiTien_Tb3.ToString().Trim() == "" || objLoaiTien_Tb3.ToString().Trim() == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    }

                }

                #endregion

                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Stored-value counterpart of CapNhatLaiCellTypeTuSViewPl for the given sheet index. Each
        /// RowValue index matches its RowsInfo.Cells validate index, and the currency is at
        /// RowValue[10], [6] and [4] for tables 0, 1 and 2. There is no try block and no save.
        /// </summary>
        public void CapNhatLaiCellTypeTuDataFilePL(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetIndex)
        {

            SheetView sView = winFpSpread.Sheets[sheetIndex];

            HTKKCMCTableInfo tableInfoTemPlateTb1 = ToKhaiInfo.SheetInfos[sheetIndex].Tables[0];
            int dataStartRowTb1 = tableInfoTemPlateTb1.Location.DataLocationTemplateRowStart;

            string val_col5, val_col7, val_col8, LoaiTien_Tb1;

            HTKKCMCValidate val5, val7, val8;

            for (int i = 0; i < tableInfoTemPlateTb1.RowsValues.Count; i++)
            {
                val_col5 = tableInfoTemPlateTb1.RowsValues[i].RowValue[4];
                val_col7 = tableInfoTemPlateTb1.RowsValues[i].RowValue[6];
                val_col8 = tableInfoTemPlateTb1.RowsValues[i].RowValue[7];
                LoaiTien_Tb1 = tableInfoTemPlateTb1.RowsValues[i].RowValue[10];

                val5 = tableInfoTemPlateTb1.RowsInfo.Cells[4].Validate;
                val7 = tableInfoTemPlateTb1.RowsInfo.Cells[6].Validate;
                val8 = tableInfoTemPlateTb1.RowsInfo.Cells[7].Validate;

                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb1 + i, col5_Tb1_Pl, val_col5, val5, LoaiTien_Tb1 == "" || LoaiTien_Tb1 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb1 + i, col7_Tb1_Pl, val_col7, val7, LoaiTien_Tb1 == "" || LoaiTien_Tb1 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb1 + i, col8_Tb1_Pl, val_col8, val8, LoaiTien_Tb1 == "" || LoaiTien_Tb1 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            }

            #region Bang 2

            HTKKCMCTableInfo tableInfoTemPlateTb2 = ToKhaiInfo.SheetInfos[sheetIndex].Tables[1];
            int dataStartRowTb2 = tableInfoTemPlateTb2.Location.DataLocationTemplateRowStart;

            for (int i = 0; i < tableInfoTemPlateTb2.RowsValues.Count; i++)
            {
                val_col5 = tableInfoTemPlateTb2.RowsValues[i].RowValue[2];
                val_col7 = tableInfoTemPlateTb2.RowsValues[i].RowValue[3];
                val_col8 = tableInfoTemPlateTb2.RowsValues[i].RowValue[4];
                string LoaiTien_Tb2 = tableInfoTemPlateTb2.RowsValues[i].RowValue[6];

                val5 = tableInfoTemPlateTb2.RowsInfo.Cells[2].Validate;
                val7 = tableInfoTemPlateTb2.RowsInfo.Cells[3].Validate;
                val8 = tableInfoTemPlateTb2.RowsInfo.Cells[4].Validate;

                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb2 + i, col5_Tb1_Pl, val_col5, val5, LoaiTien_Tb2 == "" || LoaiTien_Tb2 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb2 + i, col7_Tb1_Pl, val_col7, val7, LoaiTien_Tb2 == "" || LoaiTien_Tb2 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb2 + i, col8_Tb1_Pl, val_col8, val8, LoaiTien_Tb2 == "" || LoaiTien_Tb2 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            }

            #endregion

            #region Bang 3

            HTKKCMCTableInfo tableInfoTemPlateTb3 = ToKhaiInfo.SheetInfos[sheetIndex].Tables[2];
            int dataStartRowTb3 = tableInfoTemPlateTb3.Location.DataLocationTemplateRowStart;

            for (int i = 0; i < tableInfoTemPlateTb3.RowsValues.Count; i++)
            {
                val_col5 = tableInfoTemPlateTb3.RowsValues[i].RowValue[1];
                val_col7 = tableInfoTemPlateTb3.RowsValues[i].RowValue[2];
                val_col8 = tableInfoTemPlateTb3.RowsValues[i].RowValue[3];
                string LoaiTien_Tb3 = tableInfoTemPlateTb3.RowsValues[i].RowValue[4];

                val5 = tableInfoTemPlateTb3.RowsInfo.Cells[1].Validate;
                val7 = tableInfoTemPlateTb3.RowsInfo.Cells[2].Validate;
                val8 = tableInfoTemPlateTb3.RowsInfo.Cells[3].Validate;

                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb3 + i, col5_Tb1_Pl, val_col5, val5, LoaiTien_Tb3 == "" || LoaiTien_Tb3 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb3 + i, col7_Tb1_Pl, val_col7, val7, LoaiTien_Tb3 == "" || LoaiTien_Tb3 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, dataStartRowTb3 + i, col8_Tb1_Pl, val_col8, val8, LoaiTien_Tb3 == "" || LoaiTien_Tb3 == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            }

            #endregion

        }
        #endregion Phu luc

        #endregion Cap nhat lai cell type

        #region Finish import 

        /// <summary>
        /// Sau khi import file 
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The work runs through Control.Invoke, which executes the delegate on the thread that
            // owns the spread control and waits for it to finish, so the method can be called from
            // a non-UI import thread.
            MethodInvoker del = null;

            try
            {
                winFpSpread.Invoke(del = delegate
                {
                    // Automatic calculation is switched off on whichever sheet is active while
                    // many cells are written, and switched back on at the end. If the delegate
                    // throws, Invoke passes the exception to the catch below and calculation stays
                    // off.
                    winFpSpread.ActiveSheet.AutoCalculation = false;
                    winFpSpread.SuspendLayout();

                    // Cập nhật lại dữ liệu cho phụ lục 1 
                    HTKKCMCSheetInfo sheetInfoPl = ToKhaiInfo.SheetInfos[1];
                    SheetView sViewPl = winFpSpread.Sheets[1];
                    HTKKCMCTableInfo tableInfoPl = sheetInfoPl.Tables[0];
                    int dataStartRowPl = tableInfoPl.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < tableInfoPl.RowsValues.Count; i++)
                    {
                        // Copies AF into J for every entry row, as CellChange_1 does for a single
                        // edited row, so the imported codes are in J before the derived tables are
                        // rebuilt.
                        sViewPl.Cells[dataStartRowPl + i - 1, col3b_Tb1_Pl - 1].Value = sViewPl.Cells[dataStartRowPl + i - 1, col3aMa_Tb1_Pl - 1].Value;
                    }

                    // Rebuilds tables 1 and 2 from table 0, then reformats all three tables and
                    // saves the cell types.
                    TongTheoLoaiPhiPhuLuc(winFpSpread, ToKhaiInfo);
                    TongTheoLoaiTienPhuLuc(winFpSpread, ToKhaiInfo);
                    CapNhatLaiCellTypeTuSViewPl(winFpSpread.Sheets[1], ToKhaiInfo);
                    GeneralFunctions.SaveAllCellTypeOfSheet(sViewPl, ToKhaiInfo.SheetInfos[1], 1);

                    winFpSpread.ActiveSheet.AutoCalculation = true;
                });
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Finish import
    }
}
