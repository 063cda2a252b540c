/*
 * Keeps two FarPoint sheets of a tax form in step: sheet 0 holds the declaration tables and sheet
 * 1 the appendix tables, and HTKKCMCToKhaiInfo supplies each table's stored row values and start
 * row. On load, PreBindData formats amount cells from the stored values, while AutoBindData_0/1,
 * FinishImportXML and FinishImportExcel format them from what is on the sheets; each row gets a
 * whole-number or two-decimal format according to its currency code. After an edit, CellChange_0/1
 * copy code columns into display columns, rebuild the derived tables with
 * GeneralFunctions.CopyTableToTable2 and save cell types back. Validate_0 and Validate_1
 * cross-check the declaration against the appendix's second table and colour cells and tabs.
 * AutoBindData_0 must run first, because it stores the form info that CellChange_0, ClearData_0
 * and both Refresh methods use.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public class ForeignCurrencyReportBinder
    {
        /// <summary>
        /// Format string passed to GeneralFunctions.InsertNumberCell for rows whose currency code
        /// is neither blank nor VND. Blank and VND rows get "0" instead, so only foreign-currency
        /// amounts get the format with two decimals.
        /// </summary>
        private string DEFAULT_LOAI_TIEN_KHAC = "0,00";

        /// <summary>
        /// Currency code compared with the currency cell. In the formatting methods it selects the
        /// whole-number format. In Validate_1 it decides that amounts are rounded to whole numbers
        /// before they are summed and compared. The comparison is exact and case-sensitive, so
        /// "vnd" counts as a foreign currency.
        /// </summary>
        private string DON_VI_TIEN_VND = "VND";

        /// <summary>
        /// ArrayCellId results are used with element 1 as the row and element 0 as the column, with
        /// no one subtracted. AutoBindData_0 writes the period name and code into these two cells.
        /// </summary>
        private int[] cellTenQuyetToan = GeneralFunctions.ArrayCellId("H_19");
        private int[] cellMaQuyetToan = GeneralFunctions.ArrayCellId("AF_19");

        /// <summary>
        /// Columns of the declaration tables on sheet 0, as returned by ColumnLettersToIndex. They
        /// are used as one-based positions: every Cells access below subtracts one. Some letters
        /// repeat across groups (C, AG), which matters where these fields become dictionary keys.
        /// </summary>
        private int col2a_Tb1 = HTKKFile.ColumnLettersToIndex("C");
        /// <summary>
        /// Column AF holds the code that CellChange_0 copies into column I (col2b_Tb1) whenever
        /// column C is edited.
        /// </summary>
        private int col2aMa_Tb1 = HTKKFile.ColumnLettersToIndex("AF");
        private int col2b_Tb1 = HTKKFile.ColumnLettersToIndex("I");
        private int col3_Tb1 = HTKKFile.ColumnLettersToIndex("L");
        private int col4_Tb1 = HTKKFile.ColumnLettersToIndex("O");
        private int col5_Tb1 = HTKKFile.ColumnLettersToIndex("R");
        private int col6_Tb1 = HTKKFile.ColumnLettersToIndex("T");
        private int col7_Tb1 = HTKKFile.ColumnLettersToIndex("W");
        /// <summary>
        /// Column AH. CellChange_0 copies its value into column W whenever column O or R of the
        /// same row is edited.
        /// </summary>
        private int col7Formula_Tb1 = HTKKFile.ColumnLettersToIndex("AH");
        private int col8_Tb1 = HTKKFile.ColumnLettersToIndex("AB");
        private int col9_Tb1 = HTKKFile.ColumnLettersToIndex("AC");
        private int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("AG");

        /// <summary>
        /// Target columns in the second declaration table. TongTheoLoaiTienToKhai fills them from
        /// columns L and AG of the first table.
        /// </summary>
        private int colMaTien_Tb2 = HTKKFile.ColumnLettersToIndex("AG");
        private int colTien_Tb2 = HTKKFile.ColumnLettersToIndex("C");

        /// <summary>
        /// Columns of the first appendix table on sheet 1. P, U and X are the three amount columns,
        /// and each row's currency code in AG sets their format. AF and AG are mapped alongside D
        /// and M when the derived tables are built.
        /// </summary>
        private int col2_Tb1_Pl = HTKKFile.ColumnLettersToIndex("C");
        private int col3a_Tb1_Pl = HTKKFile.ColumnLettersToIndex("D");

        private int col3b_Tb1_Pl = HTKKFile.ColumnLettersToIndex("J");

        private int col4_Tb1_Pl = HTKKFile.ColumnLettersToIndex("M");

        private int col4Ma_Tb1_Pl = HTKKFile.ColumnLettersToIndex("AG");

        private int col5_Tb1_Pl = HTKKFile.ColumnLettersToIndex("P");

        private int col6_Tb1_Pl = HTKKFile.ColumnLettersToIndex("S");

        private int col7_Tb1_Pl = HTKKFile.ColumnLettersToIndex("U");

        private int col8_Tb1_Pl = HTKKFile.ColumnLettersToIndex("X");
        /// <summary>
        /// When column D of a row is edited, or after an Excel import, the value of this column AF
        /// is copied into column J (col3b_Tb1_Pl).
        /// </summary>
        private int col3aMa_Tb1_Pl = HTKKFile.ColumnLettersToIndex("AF");
        private int col3bMa_Tb1_Pl = HTKKFile.ColumnLettersToIndex("AG");

        /// <summary>
        /// Target columns of the second appendix table, which TongTheoLoaiPhiPhuLuc fills.
        /// Validate_1 later reads this table's AF, AG and X cells.
        /// </summary>
        private int colTenLoaiPhi_Tb2_Pl = HTKKFile.ColumnLettersToIndex("C");
        private int colMaLoaiPhi_Tb2_Pl = HTKKFile.ColumnLettersToIndex("AF");
        private int colMaTien_Tb2_Pl = HTKKFile.ColumnLettersToIndex("AG");
        private int colTien_Tb2_Pl = HTKKFile.ColumnLettersToIndex("M");

        /// <summary>
        /// Target columns of the third appendix table, which TongTheoLoaiTienPhuLuc fills from
        /// columns M and AG of the first table.
        /// </summary>
        private int colMaTien_Tb3_Pl = HTKKFile.ColumnLettersToIndex("AG");
        private int colTien_Tb3_Pl = HTKKFile.ColumnLettersToIndex("C");

        /// <summary>
        /// Form info stored by AutoBindData_0. CellChange_0, ClearData_0, Refresh_0 and Refresh_1
        /// read it in place of their own argument, where they have one. It stays null until
        /// AutoBindData_0 runs.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Formats the amount cells on sheets 0 and 1 from the row values stored in ToKhaiInfo, not
        /// from the sheet. Any exception is logged and swallowed. Because the two inner methods
        /// have no try of their own, a failure on sheet 0 also skips sheet 1.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
           HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet order is fixed: index 0 is the declaration and index 1 the appendix. The
                // same index selects both the SheetView and the SheetInfos entry.
                CapNhatLaiCellTypeTuDataFileToKhai(winFpSpread, ToKhaiInfo, 0);
                CapNhatLaiCellTypeTuDataFilePL(winFpSpread, ToKhaiInfo, 1);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Runs when sheet 0 is bound. It fills the period name and code cells, stores the form
        /// info and then reformats sheet 0 from its current cell values.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // A null or empty period code leaves both cells untouched, so they keep whatever
                // the template or earlier data put there.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[this.cellTenQuyetToan[1], this.cellTenQuyetToan[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[this.cellMaQuyetToan[1], this.cellMaQuyetToan[0]].Value = PeriodInfo.MaQuyetToan;
                }

                // Stored before the formatting step, so it is kept even if that step throws.
                // Handlers that receive no form info depend on it.
                _ToKhaiInfo = ToKhaiInfo;
                CapNhatLaiCellTypeTuSViewToKhai(sView, ToKhaiInfo);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Reformats the appendix amount cells from the values already on sheet 1.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                CapNhatLaiCellTypeTuSViewPl(sView, ToKhaiInfo);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Handles an edit on sheet 0. iRow and iCol are compared with the one-based column fields,
        /// and each cell access subtracts one from them.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo Sheet1Info = ToKhaiInfo.SheetInfos[0];
                SheetView winFpSheet1 = winFpSpread.Sheets[0];

                // An edit in column O or R copies the current value of column AH into column W of
                // the same row. W therefore takes whatever AH holds at that moment.
                if (iCol == col4_Tb1 || iCol == col5_Tb1)
                {
                    winFpSheet1.Cells[(int)iRow - 1, col7_Tb1 - 1].Value = winFpSheet1.Cells[(int)iRow - 1, col7Formula_Tb1 - 1].Value;
                }
                if (iCol == col2a_Tb1)
                {
                    winFpSheet1.Cells[(int)iRow - 1, col2b_Tb1 - 1].Value = winFpSheet1.Cells[(int)iRow - 1, col2aMa_Tb1 - 1].Value;
                }
                //Tổng theo loai tien tờ khai
                TongTheoLoaiTienToKhai(winFpSpread, _ToKhaiInfo);
                // After the rebuild, formats are reapplied, table 0 is renumbered and all cell
                // types are saved into SheetInfos[0]. The rebuild above uses _ToKhaiInfo, while
                // these three steps use the ToKhaiInfo argument.
                CapNhatLaiCellTypeTuSViewToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(winFpSheet1, Sheet1Info.Tables[0]);
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSheet1, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Handles an edit on sheet 1 the same way CellChange_0 handles sheet 0, but it uses the
        /// ToKhaiInfo argument throughout.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo Sheet2Info = ToKhaiInfo.SheetInfos[1];
                SheetView winFpSheet2 = winFpSpread.Sheets[1];

                // Only column D triggers a copy: the code in AF is written into J of the edited
                // row.
                if (iCol == col3a_Tb1_Pl)
                {
                    winFpSheet2.Cells[(int)iRow - 1, col3b_Tb1_Pl - 1].Value = winFpSheet2.Cells[(int)iRow - 1, col3aMa_Tb1_Pl - 1].Value;
                }

                //Tổng theo loai tien phu luc
                TongTheoLoaiPhiPhuLuc(winFpSpread, ToKhaiInfo);
                // Both derived appendix tables are rebuilt from table 0 before formats are
                // reapplied, so rows they produce also get the currency-based format.
                TongTheoLoaiTienPhuLuc(winFpSpread, ToKhaiInfo);
                CapNhatLaiCellTypeTuSViewPl(winFpSpread.Sheets[1], ToKhaiInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(winFpSheet2, Sheet2Info.Tables[0]);
                // This saves against SheetInfos[1] with index 1, the appendix sheet being edited.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSheet2, ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Opens the list file when the clicked cell is row 6, column 1; any other click does
        /// nothing. Errors are logged and then rethrown to the caller.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 6 && idxCol == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_02_1_PHLPNG_TT80.xls");
                }
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }

        /// <summary>
        /// Runs both validations in order, and their findings appear only as pink cells and tab
        /// colours. Each validation logs and swallows its own exceptions, so this method returns
        /// true whenever it returns normally. An exception that reaches the catch here is logged
        /// and rethrown.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                return true;
            }

            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); throw ex; }
        }

        /// <summary>
        /// Checks every row of the first declaration table. It clears earlier marks on columns C,
        /// L, R and W, then marks duplicates, missing codes and rows that have no matching appendix
        /// row. Finally it colours tab 0.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                /**
                 * KẾT QUẢ TRẢ VỀ MÀU BACKGROUND CỦA TỜ KHAI 02-1/PHLPNG
                 * 1: MÀU VÀNG : THÔNG BÁO.
                 * 2: MÀU HỒNG : MÀU CẢNH BÁO.
                */
                int iResult = 0;
                // The level starts from levelWarning's entry for key 0, or from 0 when there is
                // none. This method can only raise it to 2 and never writes it back, so a 1 set
                // elsewhere still turns the tab yellow.
                levelWarning.TryGetValue(0, out iResult);

                SheetView winFpSheet1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo Sheet1Info = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tabSheet1Info_Tb1 = Sheet1Info.Tables[0];
                int indexRow_Tb1 = tabSheet1Info_Tb1.Location.DataLocationTemplateRowStart;

                SheetView winFpSheet2 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo Sheet2Info = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tabsView2Info_Tb1 = Sheet2Info.Tables[1];
                int indexRow_Phlpng_Tb1 = tabsView2Info_Tb1.Location.DataLocationTemplateRowStart;

                // Message texts are read from cells: E_22 and E_24 of sheet 0, and E_24 and E_25
                // of whichever sheet is last.
                int[] pos = GeneralFunctions.ArrayCellId("E_22");
                string mesTenTapTin = HTKKFile.GetMessage(winFpSheet1, pos);
                string mesKhongDuThongTin_L22 = HTKKFile.GetMessage(winFpSheet1, GeneralFunctions.ArrayCellId("E_24"));
                string mesKhongDuThongTin_PhuLucNetLoss = HTKKFile.GetMessage(winFpSpread.Sheets[winFpSpread.Sheets.Count - 1], GeneralFunctions.ArrayCellId("E_24"));
                string mesKhongDungKieuDuLieu_PhuLucNetLoss = HTKKFile.GetMessage(winFpSpread.Sheets[winFpSpread.Sheets.Count - 1], GeneralFunctions.ArrayCellId("E_25"));

                int colTableMa_Phlpng_Tb1 = HTKKFile.ColumnLettersToIndex("X");
                int colTableDonVi_Phlpng_Tb1 = HTKKFile.ColumnLettersToIndex("AG");

                int colTableLoaiPhi_Tb1 = HTKKFile.ColumnLettersToIndex("AF");
                int colTableTien_Phlpng_Tb1 = HTKKFile.ColumnLettersToIndex("W");
                int colTableDVTien_Tb1 = HTKKFile.ColumnLettersToIndex("AG");
                int colTableMaTieuMuc_Tb1 = HTKKFile.ColumnLettersToIndex("I");

                // Keys seen so far in this pass. Each key is the fee code from column C followed
                // directly by the currency from column R.
                List<string> distinctListKey = new List<string>();

                // Row r of the table sits at sheet row DataLocationTemplateRowStart + r, which is
                // one-based, so each Cells index subtracts one.
                for (int row = 0; row < tabSheet1Info_Tb1.RowsValues.Count; row++)
                {
                    HTKKFile.RemoveValidate(winFpSheet1, indexRow_Tb1 + row - 1, col2a_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(winFpSheet1, indexRow_Tb1 + row - 1, col3_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(winFpSheet1, indexRow_Tb1 + row - 1, col5_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(winFpSheet1, indexRow_Tb1 + row - 1, col7_Tb1 - 1, false);


                    string maPhi_Tb1 = winFpSheet1.Cells[indexRow_Tb1 + row - 1, col2a_Tb1 - 1].Text;
                    string maTM_Tb1 = winFpSheet1.Cells[indexRow_Tb1 + row - 1, col3_Tb1 - 1].Text;
                    string maTienGoc_Tb1 = winFpSheet1.Cells[indexRow_Tb1 + row - 1, col5_Tb1 - 1].Text;
                    string keyList = maPhi_Tb1 + maTienGoc_Tb1;

                    // Only the later row of a duplicate pair is marked. Example: rows 1 and 2 both
                    // hold code X with currency USD. Row 1 adds the key "XUSD", and row 2 finds it
                    // and turns its C and R cells pink. Two rows that are blank in both columns
                    // share the empty key and are caught the same way.
                    if (!distinctListKey.Contains(keyList))
                        distinctListKey.Add(keyList);
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(winFpSheet1, indexRow_Tb1 + row - 1, col2a_Tb1 - 1,
                          mesKhongDuThongTin_L22, 0);
                        HTKKFile.SetNodeBackGroundPink(winFpSheet1, indexRow_Tb1 + row - 1, col5_Tb1 - 1,
                            mesKhongDuThongTin_L22, 0);
                        iResult = 2;
                    }

                    // An empty code in column C or L is marked pink with the E_22 message. This
                    // check is separate from the duplicate check, so one row can carry several
                    // marks.
                    if (string.IsNullOrEmpty(maPhi_Tb1))
                    {
                        HTKKFile.SetNodeBackGroundPink(winFpSheet1, indexRow_Tb1 + row - 1, col2a_Tb1 - 1,
                          mesTenTapTin, 0);
                        iResult = 2;
                    }
                    if (string.IsNullOrEmpty(maTM_Tb1))
                    {
                        HTKKFile.SetNodeBackGroundPink(winFpSheet1, indexRow_Tb1 + row - 1, col3_Tb1 - 1,
                          mesTenTapTin, 0);
                        iResult = 2;
                    }

                    if (ToKhaiInfo.SheetInfos[1] != null)
                    {
                        double tien = Convert.ToDouble(winFpSheet1.Cells[indexRow_Tb1 + row - 1, col7_Tb1 - 1].Value);
                        string colTableDonVi_Phlpng = winFpSheet1.Cells[indexRow_Tb1 + row - 1, colTableDVTien_Tb1 - 1].Text.Trim();
                        string colTableMaTieuMuc = winFpSheet1.Cells[indexRow_Tb1 + row - 1, colTableMaTieuMuc_Tb1 - 1].Text.Trim();

                        List<int> cotKC = new List<int>();
                        cotKC.Add(colTableLoaiPhi_Tb1);
                        cotKC.Add(colTableDonVi_Phlpng_Tb1);

                        List<string> dieuKienSS = new List<string>();
                        dieuKienSS.Add(colTableMaTieuMuc);
                        dieuKienSS.Add(colTableDonVi_Phlpng);

                        // Rows with a blank currency are not looked up and never get the
                        // missing-row mark.
                        if (colTableDonVi_Phlpng != "")
                        {
                            // The column list and the value list are built in step: AF is paired
                            // with the item code from I, and AG with the currency.
                            List<int> rowIndexs = GeneralFunctions.GetRowIndexInSViewByCompares(winFpSheet2, tabsView2Info_Tb1, cotKC, dieuKienSS);

                            // When no appendix row matches, column W is marked pink with the E_25
                            // message from the last sheet, followed by the item code and the
                            // currency.
                            if (rowIndexs.Count <= 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(winFpSheet1, indexRow_Tb1 + row - 1, col7_Tb1 - 1,
                                    mesKhongDungKieuDuLieu_PhuLucNetLoss + " tiểu mục " + colTableMaTieuMuc +
                                    " loại tiền " + colTableDonVi_Phlpng
                                    , 0);
                                iResult = 2;
                            }
                        }
                    }
                }

                // The tab colour reflects the final level: 2 gives pink, 1 gives yellow and
                // anything else white. If a conversion fails earlier, the catch skips this step
                // and the tab keeps its previous colour.
                if (iResult == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iResult == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Checks the reverse direction. Each row of the appendix's second table must equal the sum
        /// of column W over all declaration rows with the same item code and currency. Appendix
        /// column AF is matched against declaration column I, and AG against AG.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                /**
                 * KẾT QUẢ TRẢ VỀ MÀU BACKGROUND CỦA TỜ PHỤ LỤC 02-1/PHLPNG
                 * 1: MÀU VÀNG : THÔNG BÁO.
                 * 2: MÀU HỒNG : MÀU CẢNH BÁO.
                */
                int iResult = 0;
                // Starts from levelWarning's entry for key 1, as Validate_0 does for key 0.
                levelWarning.TryGetValue(1, out iResult);

                SheetView winFpSheet1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo Sheet1Info = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tabSheet1Info_Tb1 = Sheet1Info.Tables[0];
                int indexRow_Tb1 = tabSheet1Info_Tb1.Location.DataLocationTemplateRowStart;

                SheetView winFpSheet2 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo Sheet2Info = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tabsView2Info_Tb1 = Sheet2Info.Tables[1];
                int indexRow_Phlpng_Tb1 = tabsView2Info_Tb1.Location.DataLocationTemplateRowStart;

                string mesKhongDuThongTin_L24 = HTKKFile.GetMessage(winFpSpread.Sheets[winFpSpread.Sheets.Count - 1], GeneralFunctions.ArrayCellId("E_24"));
                string mesKhongTimThayTrongPhuLuc = HTKKFile.GetMessage(winFpSpread.Sheets[winFpSpread.Sheets.Count - 1], GeneralFunctions.ArrayCellId("E_26"));

                int colTableMa_Phlpng_Tb1 = HTKKFile.ColumnLettersToIndex("X");
                int colTableDonVi_Phlpng_Tb1 = HTKKFile.ColumnLettersToIndex("AG");

                int colTableLoaiPhi_Tb1 = HTKKFile.ColumnLettersToIndex("AF");
                int colTableTien_Phlpng_Tb1 = HTKKFile.ColumnLettersToIndex("W");
                int colTableDVTien_Tb1 = HTKKFile.ColumnLettersToIndex("AG");
                int colTableMaTieuMuc_Tb1 = HTKKFile.ColumnLettersToIndex("I");


                // Only the background on column X is cleared here, because X is the only cell this
                // loop marks.
                for (int row = 0; row < tabsView2Info_Tb1.RowsValues.Count; row++)
                {
                    HTKKFile.RemoveValidateBackGround(winFpSheet2, indexRow_Phlpng_Tb1 + row - 1, colTableMa_Phlpng_Tb1 - 1);

                    string colTableDonVi_Phlpng = winFpSheet2.Cells[indexRow_Phlpng_Tb1 + row - 1, colTableDonVi_Phlpng_Tb1 - 1].Text.Trim();
                    double tien = Convert.ToDouble(winFpSheet2.Cells[indexRow_Phlpng_Tb1 + row - 1, colTableMa_Phlpng_Tb1 - 1].Value);
                    // For VND the appendix amount is rounded to a whole number. Math.Round rounds
                    // halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                    if (colTableDonVi_Phlpng.Equals(DON_VI_TIEN_VND))
                    {
                        tien = Math.Round(Convert.ToDouble(winFpSheet2.Cells[indexRow_Phlpng_Tb1 + row - 1, colTableMa_Phlpng_Tb1 - 1].Value), 0);
                    }

                    string colTableLoaiPhi_Phlpng = winFpSheet2.Cells[indexRow_Phlpng_Tb1 + row - 1, colTableLoaiPhi_Tb1 - 1].Text.Trim();
                    List<int> cotKC = new List<int>();
                    cotKC.Add(colTableMaTieuMuc_Tb1);
                    cotKC.Add(colTableDVTien_Tb1);

                    List<string> dieuKienSS = new List<string>();
                    dieuKienSS.Add(colTableLoaiPhi_Phlpng);
                    dieuKienSS.Add(colTableDonVi_Phlpng);

                    double tienSum = 0;
                    // Rows without a currency are skipped entirely and get no mark.
                    if (!string.IsNullOrEmpty(colTableDonVi_Phlpng))
                    {
                        List<int> rowIndexs = GeneralFunctions.GetRowIndexInSViewByCompares(winFpSheet1, tabSheet1Info_Tb1, cotKC, dieuKienSS);

                        if (rowIndexs.Count > 0)
                        {
                            // For VND, each matching declaration amount is rounded on its own. So
                            // 500.4 and 499.6 add up to 500 + 500 = 1000, which matches an
                            // appendix amount of 1000.4 after it is rounded. Returned row numbers
                            // are used as one-based, hence rowIndex - 1.
                            foreach (int rowIndex in rowIndexs)
                            {
                                if (colTableDonVi_Phlpng.Equals(DON_VI_TIEN_VND))
                                {
                                    tienSum = tienSum + Math.Round(Convert.ToDouble(winFpSheet1.Cells[rowIndex - 1, colTableTien_Phlpng_Tb1 - 1].Value), 0);
                                }
                                else
                                {
                                    tienSum = tienSum + Convert.ToDouble(winFpSheet1.Cells[rowIndex - 1, colTableTien_Phlpng_Tb1 - 1].Value);
                                }
                            }
                        }

                        // A mismatch gets the E_24 message, and no match at all gets E_26 plus the
                        // fee type and currency. For a non-VND row, 12.3 + 0.04 and 12.34 both
                        // round to 12.34, so the row passes.
                        if (rowIndexs.Count > 0)
                        {
                            // Both amounts are rounded to the two decimals of the
                            // foreign-currency format before comparing, so sums that differ
                            // only in the last binary digits are not marked pink.
                            if (Math.Round(tienSum, 2) != Math.Round(tien, 2))
                            {
                                HTKKFile.SetNodeBackGroundPink(winFpSheet2, indexRow_Phlpng_Tb1 + row - 1, colTableMa_Phlpng_Tb1 - 1,
                                    mesKhongDuThongTin_L24, 0);
                                iResult = 2;
                            }
                        }
                        else
                        {
                            // Khong tim thay trong to khai => bao loi pink
                            HTKKFile.SetNodeBackGroundPink(winFpSheet2, indexRow_Phlpng_Tb1 + row - 1, colTableMa_Phlpng_Tb1 - 1,
                              mesKhongTimThayTrongPhuLuc + colTableLoaiPhi_Phlpng + " loại tiền " + colTableDonVi_Phlpng
                              , 0);
                            iResult = 2;
                        }
                    }
                }

                // Same colour rule as in Validate_0, applied to tab 1.
                if (iResult == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (iResult == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Rebuilds the declaration's derived table. It returns true even when the rebuild fails,
        /// because TongTheoLoaiTienToKhai logs and swallows its own errors.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TongTheoLoaiTienToKhai(winFpSpread, ToKhaiInfo);
            return true;
        }

        /// <summary>
        /// Rebuilds both derived appendix tables in the same order as CellChange_1, and returns
        /// true whatever their outcome.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TongTheoLoaiPhiPhuLuc(winFpSpread, ToKhaiInfo);
            TongTheoLoaiTienPhuLuc(winFpSpread, ToKhaiInfo);
            return true;
        }

        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The ToKhaiInfo argument is ignored and the copy saved by AutoBindData_0 is
                // used instead, so AutoBindData_0 must have run before this; otherwise
                // _ToKhaiInfo is null and the error only shows up in the log.
                TongTheoLoaiTienToKhai(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Does the same rebuild as UpdateFormula_0, but with the stored form info.
        /// </summary>
        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            
            try
            {
                // This relies on _ToKhaiInfo, which is set only in AutoBindData_0.
                TongTheoLoaiTienToKhai(winFpSpread,_ToKhaiInfo);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Uses its ToKhaiInfo argument, unlike ClearData_0, so it does not depend on
        /// AutoBindData_0 having run.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                TongTheoLoaiPhiPhuLuc(winFpSpread, ToKhaiInfo);
                TongTheoLoaiTienPhuLuc(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Rebuilds both derived appendix tables in the same order as CellChange_1.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // This relies on _ToKhaiInfo, which is set only in AutoBindData_0; until then
                // both calls fail and the failure is only logged.
                TongTheoLoaiPhiPhuLuc(winFpSpread, _ToKhaiInfo);
                TongTheoLoaiTienPhuLuc(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// After an XML import, reformats both sheets from their current cell values. Each step
        /// catches its own errors, so a failure on sheet 0 does not stop sheet 1.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            CapNhatLaiCellTypeTuSViewToKhai(winFpSpread.Sheets[0], ToKhaiInfo);
            CapNhatLaiCellTypeTuSViewPl(winFpSpread.Sheets[1], ToKhaiInfo);
        }

        /// <summary>
        /// Rebuilds table 1 of sheet 0 from table 0 through GeneralFunctions.CopyTableToTable2,
        /// using a map from source columns to target columns, then renumbers table 1.
        /// </summary>
        public void TongTheoLoaiTienToKhai(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo tableInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                // Keys are source columns and values are target columns. Dictionary.Add throws on
                // a repeated key, so if two source fields ever named the same column, the
                // exception would be logged and nothing rebuilt. Here L goes to C, AG to AG, and
                // O, T and W keep their columns.
                Dictionary<int, int> mapCols = new Dictionary<int, int>();
                mapCols.Add(col3_Tb1, colTien_Tb2);
                mapCols.Add(col3Ma_Tb1, colMaTien_Tb2);

                mapCols.Add(col4_Tb1, col4_Tb1);
                mapCols.Add(col6_Tb1, col6_Tb1);
                mapCols.Add(col7_Tb1, col7_Tb1);

                Dictionary<string, int> LevelGroup = new Dictionary<string, int>();

                // The 1 passed here pairs with renumbering Tables[1] afterward, just as
                // TongTheoLoaiTienPhuLuc passes 2 and renumbers Tables[2]. LevelGroup is a new
                // empty dictionary on every call.
                GeneralFunctions.CopyTableToTable2(sView, tableInfo, tableInfo.Tables[0], 1,
                    mapCols, true, ref LevelGroup, true);

                GeneralFunctions.fpSpReindexingTableTemplate(sView, tableInfo.Tables[1]);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Rebuilds table 1 of sheet 1 from table 0. D goes to C, AF, AG and M keep their columns,
        /// and the amount columns P, U and X keep their positions. Validate_1 later reads column X
        /// of this target table.
        /// </summary>
        public void TongTheoLoaiPhiPhuLuc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo tableInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sView = winFpSpread.Sheets[1];

                // All seven keys are distinct columns (D, AF, M, AG, P, U, X), as Dictionary.Add
                // requires.
                Dictionary<int, int> mapCols = new Dictionary<int, int>();
                mapCols.Add(col3a_Tb1_Pl, colTenLoaiPhi_Tb2_Pl);
                mapCols.Add(col3aMa_Tb1_Pl, colMaLoaiPhi_Tb2_Pl);
                mapCols.Add(col4_Tb1_Pl, colTien_Tb2_Pl);
                mapCols.Add(col4Ma_Tb1_Pl, colMaTien_Tb2_Pl);

                mapCols.Add(col5_Tb1_Pl, col5_Tb1_Pl);
                mapCols.Add(col7_Tb1_Pl, col7_Tb1_Pl);
                mapCols.Add(col8_Tb1_Pl, col8_Tb1_Pl);

                Dictionary<string, int> LevelGroup = new Dictionary<string, int>();

                GeneralFunctions.CopyTableToTable2(sView, tableInfo, tableInfo.Tables[0], 1,
                    mapCols, true, ref LevelGroup, true);

                GeneralFunctions.fpSpReindexingTableTemplate(sView, tableInfo.Tables[1]);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Builds table 2 of sheet 1 from table 0. M goes to C, and AG, P, U and X keep their
        /// columns. Unlike TongTheoLoaiPhiPhuLuc, columns D and AF are not mapped.
        /// </summary>
        public void TongTheoLoaiTienPhuLuc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo tableInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sView = winFpSpread.Sheets[1];

                Dictionary<int, int> mapCols = new Dictionary<int, int>();

                mapCols.Add(col4_Tb1_Pl, colTien_Tb3_Pl);
                mapCols.Add(col4Ma_Tb1_Pl, colMaTien_Tb3_Pl);

                mapCols.Add(col5_Tb1_Pl, col5_Tb1_Pl);
                mapCols.Add(col7_Tb1_Pl, col7_Tb1_Pl);
                mapCols.Add(col8_Tb1_Pl, col8_Tb1_Pl);

                Dictionary<string, int> LevelGroup = new Dictionary<string, int>();

                // The target index 2 pairs with renumbering Tables[2] below.
                GeneralFunctions.CopyTableToTable2(sView, tableInfo, tableInfo.Tables[0], 2,
                    mapCols, true, ref LevelGroup, true);

                GeneralFunctions.fpSpReindexingTableTemplate(sView, tableInfo.Tables[2]);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Reapplies number formats on sheet 0 from what the cells currently hold, then saves all
        /// cell types into SheetInfos[0]. Each row's format depends on its currency code: blank or
        /// VND gives "0", and any other code gives the two-decimal format.
        /// </summary>
        public void CapNhatLaiCellTypeTuSViewToKhai(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                int drIndex = tableInfo.Location.DataLocationTemplateRowStart;

                // Table 0: the format is set on column O through InsertNumberCell, which receives
                // the one-based row and column. The Cells indexer here always gets them minus one.
                for (int rowIndex = 0; rowIndex < tableInfo.RowsValues.Count; rowIndex++)
                {
                    // A null cell value in column 4 is read as an empty string, so rows without an
                    // amount are still formatted.
                    string tien = Convert.ToString(sView.Cells[drIndex + rowIndex - 1, col4_Tb1 - 1].Value).Trim();
                    // Text is read here, so a cell with no currency counts as blank and gets the
                    // whole-number format.
                    string ngoaiTe = sView.Cells[drIndex + rowIndex - 1, col3Ma_Tb1 - 1].Text;

                    // The validation comes from the fourth entry of the row layout. This is the
                    // same position the stored amount takes in RowValue[3] in
                    // CapNhatLaiCellTypeTuDataFileToKhai.
                    HTKKCMCValidate col4_Validate = tableInfo.RowsInfo.Cells[3].Validate;
                    GeneralFunctions.InsertNumberCell(sView, drIndex + rowIndex, col4_Tb1, tien,
                        col4_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);

                    // The type just set on O is read back and given to W, AB and AC of the same
                    // row. Column R is not touched for this table.
                    ICellType cellTypeToCopy = sView.Cells[drIndex + rowIndex - 1, col4_Tb1 - 1].CellType;

                    sView.Cells[drIndex + rowIndex - 1, col7_Tb1 - 1].CellType = cellTypeToCopy;
                    sView.Cells[drIndex + rowIndex - 1, col8_Tb1 - 1].CellType = cellTypeToCopy;
                    sView.Cells[drIndex + rowIndex - 1, col9_Tb1 - 1].CellType = cellTypeToCopy;
                }

                //Co chitiet
                HTKKCMCTableInfo tableInfo_5_1 = ToKhaiInfo.SheetInfos[0].Tables[1];
                int drIndex_5_1 = tableInfo_5_1.Location.DataLocationTemplateRowStart;
                // Table 1 reads the currency as a Value. A null value skips the row and leaves its
                // formats as they were, while an empty or VND value still gets "0". Here the
                // format is also copied to R, besides W, AB and AC.
                for (int rowIndex = 0; rowIndex < tableInfo_5_1.RowsValues.Count; rowIndex++)
                {
                    string tien = Convert.ToString(sView.Cells[drIndex_5_1 + rowIndex - 1, col4_Tb1 - 1].Value).Trim();
                    object ngoaiTe = sView.Cells[drIndex_5_1 + rowIndex - 1, col3Ma_Tb1 - 1].Value;
                    if (ngoaiTe != null)
                    {
                        HTKKCMCValidate col4_Validate = tableInfo_5_1.RowsInfo.Cells[1].Validate;
                        GeneralFunctions.InsertNumberCell(sView, drIndex_5_1 + rowIndex, col4_Tb1, tien,
                        col4_Validate, ngoaiTe.ToString().Trim() == "" || ngoaiTe.ToString().Trim() == DON_VI_TIEN_VND ?
                                                            "0" : DEFAULT_LOAI_TIEN_KHAC);

                        ICellType cellTypeToCopy = sView.Cells[drIndex_5_1 + rowIndex - 1, col4_Tb1 - 1].CellType;

                        sView.Cells[drIndex_5_1 + rowIndex - 1, col5_Tb1 - 1].CellType = cellTypeToCopy;
                        sView.Cells[drIndex_5_1 + rowIndex - 1, col7_Tb1 - 1].CellType = cellTypeToCopy;
                        sView.Cells[drIndex_5_1 + rowIndex - 1, col8_Tb1 - 1].CellType = cellTypeToCopy;
                        sView.Cells[drIndex_5_1 + rowIndex - 1, col9_Tb1 - 1].CellType = cellTypeToCopy;
                    }
                }

                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Applies the same formatting as CapNhatLaiCellTypeTuSViewToKhai, but the amount and
        /// currency come from the stored row values of the given sheet index, and nothing is saved
        /// afterward. There is no try here, so errors go to the caller; PreBindData catches them.
        /// </summary>
        public void CapNhatLaiCellTypeTuDataFileToKhai(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetIndex)
        {
            SheetView sView = winFpSpread.Sheets[sheetIndex];

            HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[sheetIndex].Tables[0];
            int drIndex = tableInfo.Location.DataLocationTemplateRowStart;

            for (int rowIndex = 0; rowIndex < tableInfo.RowsValues.Count; rowIndex++)
            {
                // In table 0 the amount is RowValue[3] and the currency RowValue[10]. A null code
                // is neither blank nor VND, so it gets the two-decimal format, unlike the
                // sheet-based version, where empty text gives "0".
                string tien = tableInfo.RowsValues[rowIndex].RowValue[3];
                string ngoaiTe = tableInfo.RowsValues[rowIndex].RowValue[10];

                HTKKCMCValidate col4_Validate = tableInfo.RowsInfo.Cells[3].Validate;
                GeneralFunctions.InsertNumberCell(sView, drIndex + rowIndex, col4_Tb1, tien,
                    col4_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);

                // In both tables of this method, the format is copied to R, W, AB and AC.
                ICellType cellTypeToCopy = sView.Cells[drIndex + rowIndex - 1, col4_Tb1 - 1].CellType;

                sView.Cells[drIndex + rowIndex - 1, col5_Tb1 - 1].CellType = cellTypeToCopy;
                sView.Cells[drIndex + rowIndex - 1, col7_Tb1 - 1].CellType = cellTypeToCopy;
                sView.Cells[drIndex + rowIndex - 1, col8_Tb1 - 1].CellType = cellTypeToCopy;
                sView.Cells[drIndex + rowIndex - 1, col9_Tb1 - 1].CellType = cellTypeToCopy;
            }

            //Co chitiet
            HTKKCMCTableInfo tableInfo_5_1 = ToKhaiInfo.SheetInfos[sheetIndex].Tables[1];
            int drIndex_5_1 = tableInfo_5_1.Location.DataLocationTemplateRowStart;
            for (int rowIndex = 0; rowIndex < tableInfo_5_1.RowsValues.Count; rowIndex++)
            {
                // In table 1 the amount is RowValue[1] and the currency RowValue[4], matching
                // validation entry 1. Every row is formatted, even when its code is null.
                string tien = tableInfo_5_1.RowsValues[rowIndex].RowValue[1];
                string ngoaiTe = tableInfo_5_1.RowsValues[rowIndex].RowValue[4];

                HTKKCMCValidate col4_Validate = tableInfo_5_1.RowsInfo.Cells[1].Validate;
                GeneralFunctions.InsertNumberCell(sView, drIndex_5_1 + rowIndex, col4_Tb1, tien,
                    col4_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);

                ICellType cellTypeToCopy = sView.Cells[drIndex_5_1 + rowIndex - 1, col4_Tb1 - 1].CellType;

                sView.Cells[drIndex_5_1 + rowIndex - 1, col5_Tb1 - 1].CellType = cellTypeToCopy;
                sView.Cells[drIndex_5_1 + rowIndex - 1, col7_Tb1 - 1].CellType = cellTypeToCopy;
                sView.Cells[drIndex_5_1 + rowIndex - 1, col8_Tb1 - 1].CellType = cellTypeToCopy;
                sView.Cells[drIndex_5_1 + rowIndex - 1, col9_Tb1 - 1].CellType = cellTypeToCopy;
            }
        }

        /// <summary>
        /// Reformats the amount columns P, U and X in each of the three appendix tables from the
        /// sheet's current values, then saves all cell types into SheetInfos[1]. All three columns
        /// of a row get the same format, chosen by that row's currency code in AG.
        /// </summary>
        public void CapNhatLaiCellTypeTuSViewPl(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[1].Tables[0];
                int drIndex = tableInfo.Location.DataLocationTemplateRowStart;

                for (int rowIndex = 0; rowIndex < tableInfo.RowsValues.Count; rowIndex++)
                {
                    string tienVND = Convert.ToString(sView.Cells[drIndex + rowIndex - 1, col5_Tb1_Pl - 1].Value).Trim();
                    string tienNgoaiTe = Convert.ToString(sView.Cells[drIndex + rowIndex - 1, col7_Tb1_Pl - 1].Value).Trim();
                    string tienQuyDoi = Convert.ToString(sView.Cells[drIndex + rowIndex - 1, col8_Tb1_Pl - 1].Value).Trim();

                    // Table 0 reads the code as Text, so an empty cell gets "0". Its validations
                    // come from layout entries 4, 6 and 7.
                    string ngoaiTe = sView.Cells[drIndex + rowIndex - 1, col4Ma_Tb1_Pl - 1].Text;

                    HTKKCMCValidate col5_Validate = tableInfo.RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate col7_Validate = tableInfo.RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate col8_Validate = tableInfo.RowsInfo.Cells[7].Validate;

                    GeneralFunctions.InsertNumberCell(sView, drIndex + rowIndex, col5_Tb1_Pl, tienVND,
                        col5_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, drIndex + rowIndex, col7_Tb1_Pl, tienNgoaiTe,
                        col7_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, drIndex + rowIndex, col8_Tb1_Pl, tienQuyDoi,
                        col8_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                //Co chitiet
                HTKKCMCTableInfo tableInfo_2 = ToKhaiInfo.SheetInfos[1].Tables[1];
                int drIndex_2 = tableInfo_2.Location.DataLocationTemplateRowStart;
                // Tables 1 and 2 read the code as a Value and skip rows where it is null, so those
                // rows keep their previous formats. Their validation entries are 2, 3, 4 and 1, 2,
                // 3.
                for (int rowIndex = 0; rowIndex < tableInfo_2.RowsValues.Count; rowIndex++)
                {
                    string tienVND = Convert.ToString(sView.Cells[drIndex_2 + rowIndex - 1, col5_Tb1_Pl - 1].Value).Trim();
                    string tienNgoaiTe = Convert.ToString(sView.Cells[drIndex_2 + rowIndex - 1, col7_Tb1_Pl - 1].Value).Trim();
                    string tienQuyDoi = Convert.ToString(sView.Cells[drIndex_2 + rowIndex - 1, col8_Tb1_Pl - 1].Value).Trim();
                    object tenLoaiPhi = sView.Cells[drIndex_2 + rowIndex - 1, col4Ma_Tb1_Pl - 1].Value;
                    if (tenLoaiPhi != null)
                    {
                        HTKKCMCValidate col5_Validate = tableInfo_2.RowsInfo.Cells[2].Validate;
                        HTKKCMCValidate col7_Validate = tableInfo_2.RowsInfo.Cells[3].Validate;
                        HTKKCMCValidate col8_Validate = tableInfo_2.RowsInfo.Cells[4].Validate;

                        GeneralFunctions.InsertNumberCell(sView, drIndex_2 + rowIndex, col5_Tb1_Pl, tienVND,
                        col5_Validate, tenLoaiPhi.ToString().Trim() == "" || tenLoaiPhi.ToString().Trim() == DON_VI_TIEN_VND ?
                        "0" : DEFAULT_LOAI_TIEN_KHAC);
                        GeneralFunctions.InsertNumberCell(sView, drIndex_2 + rowIndex, col7_Tb1_Pl, tienNgoaiTe,
                        col7_Validate, tenLoaiPhi.ToString().Trim() == "" || tenLoaiPhi.ToString().Trim() == DON_VI_TIEN_VND ?
                        "0" : DEFAULT_LOAI_TIEN_KHAC);
                        GeneralFunctions.InsertNumberCell(sView, drIndex_2 + rowIndex, col8_Tb1_Pl, tienQuyDoi,
                        col8_Validate, tenLoaiPhi.ToString().Trim() == "" || tenLoaiPhi.ToString().Trim() == DON_VI_TIEN_VND ?
                        "0" : DEFAULT_LOAI_TIEN_KHAC);
                    }
                }

                //Co chitiet
                HTKKCMCTableInfo tableInfo_3 = ToKhaiInfo.SheetInfos[1].Tables[2];
                int drIndex_3 = tableInfo_3.Location.DataLocationTemplateRowStart;
                for (int rowIndex = 0; rowIndex < tableInfo_3.RowsValues.Count; rowIndex++)
                {
                    string tienVND = Convert.ToString(sView.Cells[drIndex_3 + rowIndex - 1, col5_Tb1_Pl - 1].Value).Trim();
                    string tienNgoaiTe = Convert.ToString(sView.Cells[drIndex_3 + rowIndex - 1, col7_Tb1_Pl - 1].Value).Trim();
                    string tienQuyDoi = Convert.ToString(sView.Cells[drIndex_3 + rowIndex - 1, col8_Tb1_Pl - 1].Value).Trim();
                    object tenLoaiPhi = sView.Cells[drIndex_3 + rowIndex - 1, col4Ma_Tb1_Pl - 1].Value;
                    if (tenLoaiPhi != null)
                    {
                        HTKKCMCValidate col5_Validate = tableInfo_3.RowsInfo.Cells[1].Validate;
                        HTKKCMCValidate col7_Validate = tableInfo_3.RowsInfo.Cells[2].Validate;
                        HTKKCMCValidate col8_Validate = tableInfo_3.RowsInfo.Cells[3].Validate;

                        GeneralFunctions.InsertNumberCell(sView, drIndex_3 + rowIndex, col5_Tb1_Pl, tienVND,
                        col5_Validate, tenLoaiPhi.ToString().Trim() == "" || tenLoaiPhi.ToString().Trim() == DON_VI_TIEN_VND ?
                        "0" : DEFAULT_LOAI_TIEN_KHAC);
                        GeneralFunctions.InsertNumberCell(sView, drIndex_3 + rowIndex, col7_Tb1_Pl, tienNgoaiTe,
                        col7_Validate, tenLoaiPhi.ToString().Trim() == "" || tenLoaiPhi.ToString().Trim() == DON_VI_TIEN_VND ?
                        "0" : DEFAULT_LOAI_TIEN_KHAC);
                        GeneralFunctions.InsertNumberCell(sView, drIndex_3 + rowIndex, col8_Tb1_Pl, tienQuyDoi,
                        col8_Validate, tenLoaiPhi.ToString().Trim() == "" || tenLoaiPhi.ToString().Trim() == DON_VI_TIEN_VND ?
                        "0" : DEFAULT_LOAI_TIEN_KHAC);
                    }
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// File-data counterpart of CapNhatLaiCellTypeTuSViewPl. Amounts and currency come from
        /// RowValue, every row is formatted even when its code is null, and no save follows.
        /// </summary>
        public void CapNhatLaiCellTypeTuDataFilePL(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int sheetIndex)
        {
            SheetView sView = winFpSpread.Sheets[sheetIndex];

            HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[sheetIndex].Tables[0];
            int drIndex = tableInfo.Location.DataLocationTemplateRowStart;

            for (int rowIndex = 0; rowIndex < tableInfo.RowsValues.Count; rowIndex++)
            {
                // RowValue positions differ per table. Table 0 uses 4, 6 and 7 for the amounts and
                // 10 for the currency, table 1 uses 2, 3, 4 and 6, and table 2 uses 1, 2, 3 and 4.
                string tienVND = tableInfo.RowsValues[rowIndex].RowValue[4];
                string tienNgoaiTe = tableInfo.RowsValues[rowIndex].RowValue[6];
                string tienQuyDoi = tableInfo.RowsValues[rowIndex].RowValue[7];

                string ngoaiTe = tableInfo.RowsValues[rowIndex].RowValue[10];

                HTKKCMCValidate col5_Validate = tableInfo.RowsInfo.Cells[4].Validate;
                HTKKCMCValidate col7_Validate = tableInfo.RowsInfo.Cells[6].Validate;
                HTKKCMCValidate col8_Validate = tableInfo.RowsInfo.Cells[7].Validate;

                GeneralFunctions.InsertNumberCell(sView, drIndex + rowIndex, col5_Tb1_Pl, tienVND,
                    col5_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, drIndex + rowIndex, col7_Tb1_Pl, tienNgoaiTe,
                    col7_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, drIndex + rowIndex, col8_Tb1_Pl, tienQuyDoi,
                    col8_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            }

            //Co chitiet
            HTKKCMCTableInfo tableInfo_2 = ToKhaiInfo.SheetInfos[sheetIndex].Tables[1];
            int drIndex_2 = tableInfo_2.Location.DataLocationTemplateRowStart;
            for (int rowIndex = 0; rowIndex < tableInfo_2.RowsValues.Count; rowIndex++)
            {
                string tienVND = tableInfo_2.RowsValues[rowIndex].RowValue[2];
                string tienNgoaiTe = tableInfo_2.RowsValues[rowIndex].RowValue[3];
                string tienQuyDoi = tableInfo_2.RowsValues[rowIndex].RowValue[4];

                string ngoaiTe = tableInfo_2.RowsValues[rowIndex].RowValue[6];

                HTKKCMCValidate col5_Validate = tableInfo_2.RowsInfo.Cells[2].Validate;
                HTKKCMCValidate col7_Validate = tableInfo_2.RowsInfo.Cells[3].Validate;
                HTKKCMCValidate col8_Validate = tableInfo_2.RowsInfo.Cells[4].Validate;

                GeneralFunctions.InsertNumberCell(sView, drIndex_2 + rowIndex, col5_Tb1_Pl, tienVND,
                    col5_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, drIndex_2 + rowIndex, col7_Tb1_Pl, tienNgoaiTe,
                    col7_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, drIndex_2 + rowIndex, col8_Tb1_Pl, tienQuyDoi,
                    col8_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            }

            //Co chitiet
            HTKKCMCTableInfo tableInfo_3 = ToKhaiInfo.SheetInfos[sheetIndex].Tables[2];
            int drIndex_3 = tableInfo_3.Location.DataLocationTemplateRowStart;
            for (int rowIndex = 0; rowIndex < tableInfo_3.RowsValues.Count; rowIndex++)
            {
                string tienVND = tableInfo_3.RowsValues[rowIndex].RowValue[1];
                string tienNgoaiTe = tableInfo_3.RowsValues[rowIndex].RowValue[2];
                string tienQuyDoi = tableInfo_3.RowsValues[rowIndex].RowValue[3];

                string ngoaiTe = tableInfo_3.RowsValues[rowIndex].RowValue[4];

                HTKKCMCValidate col5_Validate = tableInfo_3.RowsInfo.Cells[1].Validate;
                HTKKCMCValidate col7_Validate = tableInfo_3.RowsInfo.Cells[2].Validate;
                HTKKCMCValidate col8_Validate = tableInfo_3.RowsInfo.Cells[3].Validate;

                GeneralFunctions.InsertNumberCell(sView, drIndex_3 + rowIndex, col5_Tb1_Pl, tienVND,
                    col5_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, drIndex_3 + rowIndex, col7_Tb1_Pl, tienNgoaiTe,
                    col7_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                GeneralFunctions.InsertNumberCell(sView, drIndex_3 + rowIndex, col8_Tb1_Pl, tienQuyDoi,
                    col8_Validate, ngoaiTe == "" || ngoaiTe == DON_VI_TIEN_VND ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            }
        }

        /// <summary>
        /// Finishes an Excel import. It copies codes from AF into J for every row of appendix table
        /// 0, rebuilds the two derived tables, reformats the sheet and saves its cell types.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Control.Invoke runs the delegate on the thread that owns the spread and waits
                // for it to finish.
                winFpSpread.Invoke(new MethodInvoker(delegate()
                {
                    // Automatic calculation is switched off on the active sheet, which may not be
                    // sheet 1, while the copies and rebuilds run. It is switched back on at the
                    // end.
                    winFpSpread.ActiveSheet.AutoCalculation = false;
                    winFpSpread.SuspendLayout();

                    HTKKCMCSheetInfo tableInfo = ToKhaiInfo.SheetInfos[1];
                    SheetView sView = winFpSpread.Sheets[1];

                    HTKKCMCTableInfo Tb1 = tableInfo.Tables[0];
                    int indexRow_Tb1 = Tb1.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < Tb1.RowsValues.Count; i++)
                    {
                        // This is the same AF-to-J copy that CellChange_1 does for one edited row,
                        // done here for every row of table 0.
                        sView.Cells[indexRow_Tb1 + i - 1, col3b_Tb1_Pl - 1].Value = sView.Cells[indexRow_Tb1 + i - 1, col3aMa_Tb1_Pl - 1].Value;
                    }

                    // The copy must come first, so the derived tables are rebuilt from rows whose
                    // J values are already filled.
                    TongTheoLoaiPhiPhuLuc(winFpSpread, ToKhaiInfo);
                    TongTheoLoaiTienPhuLuc(winFpSpread, ToKhaiInfo);

                    CapNhatLaiCellTypeTuSViewPl(winFpSpread.Sheets[1], ToKhaiInfo);
                    GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[1], 1);

                    winFpSpread.ActiveSheet.AutoCalculation = true;
                }));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
