/*
 * Formats and totals a sheet of amounts keyed by currency code, made of a detail table (Tables[0])
 * and a total table (Tables[1]). For rows in both tables, columns O, T and W become number cells.
 * InsertNumberCell's last argument is "0" when the row's code is empty or "VND", and
 * DEFAULT_LOAI_TIEN_KHAC otherwise. PreBindData builds these cells from stored row values, and
 * CapNhatLaiCellType rebuilds them from the current cell contents. TongTheoLoaiTien passes both
 * tables to GeneralFunctions.CopyPaseTableToTable, and the cell-change, clear, refresh and update
 * handlers rerun it. Validate_0 marks empty and repeated detail rows pink and colours the sheet
 * tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Drawing;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    public class CurrencyTotalsSheetHandler
    {
        /// <summary>
        /// Passed as the last InsertNumberCell argument for rows whose currency code is neither
        /// empty nor "VND"; such rows get "0" instead.
        /// </summary>
        string DEFAULT_LOAI_TIEN_KHAC = "0,00";
        /// <summary>
        /// Column positions come from letters. Every direct sView.Cells access subtracts 1 from
        /// them, while InsertNumberCell receives them unchanged, so here they are used as
        /// one-based. The O, T, W and AG columns are also used for the total table's rows.
        /// </summary>
        int col2_Tb1 = HTKKFile.ColumnLettersToIndex("C");
        int col2b_Tb1 = HTKKFile.ColumnLettersToIndex("I");
        int col3_Tb1 = HTKKFile.ColumnLettersToIndex("L");
        int col4_Tb1 = HTKKFile.ColumnLettersToIndex("O");
        int col5_Tb1 = HTKKFile.ColumnLettersToIndex("R");
        int col6_Tb1 = HTKKFile.ColumnLettersToIndex("T");
        int col7_Tb1 = HTKKFile.ColumnLettersToIndex("W");
        /// <summary>
        /// Holds each row's currency code; CapNhatLaiCellType reads it for both tables and compares
        /// it with "VND".
        /// </summary>
        int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("AG");
        /// <summary>
        /// CellChange_0 copies this column's value into column W when O or R changes.
        /// </summary>
        int col7Formula_Tb1 = HTKKFile.ColumnLettersToIndex("AE");
        int col2aMa_Tb1 = HTKKFile.ColumnLettersToIndex("AF");

        /// <summary>
        /// These use the same letters as col3Ma_Tb1 and col2_Tb1; TongTheoLoaiTien passes them as
        /// the total table's currency code and name columns.
        /// </summary>
        int colMaTien_Tb2 = HTKKFile.ColumnLettersToIndex("AG");
        int colTien_Tb2 = HTKKFile.ColumnLettersToIndex("C");

        /// <summary>
        /// This is set only by AutoBindData_0. CellChange_0, ClearData_0 and Refresh_0 total
        /// with it, so AutoBindData_0 must run before them.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;


        /// <summary>
        /// Bind ko dau ko 1 chu so thap phan
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo Table = ToKhaiInfo.SheetInfos[0].Tables[0];
                // InsertNumberCell is given start + i, whereas the direct Cells reads in
                // CapNhatLaiCellType use start + i - 1, so it takes one-based rows.
                int iRow = Table.Location.DataLocationTemplateRowStart;

                // Reads the stored row values of the detail table, not the sheet. RowValue
                // positions 4, 6 and 7 feed columns O, T and W, and position 8 is the currency
                // code.
                for (int iRowData = 0; iRowData < Table.RowsValues.Count; iRowData++)
                {
                    string col4 = Table.RowsValues[iRowData].RowValue[4];
                    string col6 = Table.RowsValues[iRowData].RowValue[6];
                    string col7 = Table.RowsValues[iRowData].RowValue[7];
                    string col3Ma = Table.RowsValues[iRowData].RowValue[8];
                    HTKKCMCValidate col4Validate = Table.RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate col6Validate = Table.RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate col7Validate = Table.RowsInfo.Cells[7].Validate;
                    // The code is not trimmed here, so it must equal "" or "VND" exactly to get
                    // "0"; any other code, such as "USD", gets "0,00".
                    GeneralFunctions.InsertNumberCell(sView, iRow + iRowData, col4_Tb1, col4, col4Validate, col3Ma == "" || col3Ma == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, iRow + iRowData, col6_Tb1, col6, col6Validate, col3Ma == "" || col3Ma == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, iRow + iRowData, col7_Tb1, col7, col7Validate, col3Ma == "" || col3Ma == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                HTKKCMCTableInfo TableTong = ToKhaiInfo.SheetInfos[0].Tables[1];
                int iRowTong = TableTong.Location.DataLocationTemplateRowStart;

                for (int iRowData = 0; iRowData < TableTong.RowsValues.Count; iRowData++)
                {
                    // In the total table the values sit at RowValue positions 2, 3 and 4, with the
                    // code at 5. The validation rules come from RowsInfo cells 2, 4 and 5, and the
                    // cells are written to the same O, T and W columns at the total table's rows.
                    string col4 = TableTong.RowsValues[iRowData].RowValue[2];
                    string col6 = TableTong.RowsValues[iRowData].RowValue[3];
                    string col7 = TableTong.RowsValues[iRowData].RowValue[4];
                    string col3Ma = TableTong.RowsValues[iRowData].RowValue[5];
                    HTKKCMCValidate col4Validate = TableTong.RowsInfo.Cells[2].Validate;
                    HTKKCMCValidate col6Validate = TableTong.RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate col7Validate = TableTong.RowsInfo.Cells[5].Validate;
                    GeneralFunctions.InsertNumberCell(sView, iRowTong + iRowData, col4_Tb1, col4, col4Validate, col3Ma == "" || col3Ma == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, iRowTong + iRowData, col6_Tb1, col6, col6Validate, col3Ma == "" || col3Ma == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, iRowTong + iRowData, col7_Tb1, col7, col7Validate, col3Ma == "" || col3Ma == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the sheet can be left partly formatted.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Binding entry point: stores the declaration, then formats O, T and W from the values
        /// already in the cells.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;             
                CapNhatLaiCellType(sView, ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow and iCol arrive one-based. They are reduced by 1 for Cells access but compared
        /// directly with the column fields.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo TableInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                // A change in O or R makes W take the value now in AE; for example, a change in
                // row 10 copies Cells[9, AE] into Cells[9, W].
                if (iCol == col4_Tb1 || iCol == col5_Tb1)
                {
                    sView.Cells[(int)iRow - 1, col7_Tb1 - 1].Value = sView.Cells[(int)iRow - 1, col7Formula_Tb1 - 1].Value;
                }

                #region Soạn 301

                if (iCol == col2_Tb1)
                {
                    sView.Cells[(int)iRow - 1, col2b_Tb1 - 1].Value = sView.Cells[(int)iRow - 1, col2aMa_Tb1 - 1].Value;
                }

                #endregion

                // Totals are computed with the stored _ToKhaiInfo before retyping, so the retyped
                // cells and the saved cell types include the new total values. The retyping and
                // saving below use the passed ToKhaiInfo.
                TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
                CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, TableInfo.Tables[0]);
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Chuc nang kiem tra du lieu to khai
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Returns true whenever Validate_0 returns. Validate_0 reports problems only by
                // colouring cells and the tab and logs its own exceptions, so the result does not
                // reflect what it found.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiem tra du lieu phu luc
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //level validate: 1: warning ; 2: error
                int levelV = 0;
                // TryGetValue leaves levelV at 0 when key 0 is missing, so the level starts from
                // the caller's value for sheet 0 or from none; this method never writes back to
                // levelWarning.
                levelWarning.TryGetValue(0, out levelV);
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo TableInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo Table = TableInfo.Tables[0];//Ten table tren mau


                // Converted to a zero-based row for Cells access.
                int iRowStart = Table.Location.DataLocationTemplateRowStart - 1;
                int[] cellIds = TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_22");  

                // The E_22 message marks an empty C or L cell; the E_24 message marks a repeated C
                // and R pair.
                string MessageC3 = HTKKFile.GetMessage(sView, cellIds);//C3
                string MessageAny = HTKKFile.GetMessage(sView, TAX.HTKK.Business.GeneralFunctions.ArrayCellId("E_24")); //C2 va C5 ngoai le
                List<string> ListC2C5 = new List<string>();
                for (int iRow = 0; iRow < Table.RowsValues.Count; iRow++)
                {
                    // Earlier marks on C, L and R are removed first, so each run reflects only the
                    // current data.
                    HTKKFile.RemoveValidate(sView, iRowStart + iRow, col2_Tb1 - 1,false);
                    HTKKFile.RemoveValidate(sView, iRowStart + iRow, col3_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sView, iRowStart + iRow, col5_Tb1 - 1, false);

                    string txt_C2 = sView.Cells[iRowStart + iRow, col2_Tb1 - 1].Text;
                    string txt_C3 = sView.Cells[iRowStart + iRow, col3_Tb1 - 1].Text;
                    string txt_C5 = sView.Cells[iRowStart + iRow, col5_Tb1 - 1].Text;
                    // The key is the plain concatenation of the C and R texts. The first row with
                    // a key is left unmarked, and each later row with the same key has both cells
                    // marked. For example, if rows 0 and 3 both have C "A" and R "X", only row 3
                    // is marked.
                    string C2C5 = txt_C2 + txt_C5;
                    if (!ListC2C5.Contains(C2C5))
                        ListC2C5.Add(C2C5);
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + iRow, col2_Tb1 - 1, MessageAny, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + iRow, col5_Tb1 - 1, MessageAny, 0);
                        levelV = 2;
                    }
                    // An empty C gets MessageC3 as well, so a repeated row with an empty C is
                    // marked twice on that cell.
                    if (string.IsNullOrEmpty(txt_C2))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + iRow, col2_Tb1 - 1, MessageC3, 0);
                        levelV = 2;
                    }
                    if (string.IsNullOrEmpty(txt_C3))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + iRow, col3_Tb1 - 1, MessageC3, 0);
                        levelV = 2;
                    }
                }

                // This method only ever raises the level to 2, so yellow appears only when the
                // caller passed 1 and no row was marked.
                if (levelV == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelV == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // An exception here leaves the tab colour unchanged and reaches the caller only
                // through the log.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Unlike ClearData_0 and Refresh_0, this totals with the declaration passed in, so it does
        /// not depend on AutoBindData_0 having run; it always returns true.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            TongTheoLoaiTien(winFpSpread, ToKhaiInfo);
            return true;
        }

        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Uses the stored declaration. If AutoBindData_0 has not run, it is null, the
                // access in TongTheoLoaiTien throws, the error is logged there, and no totals are
                // made.
                TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Depends on the stored declaration in the same way as ClearData_0.
                TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
               
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // An XML import changes the cell values, so the number cells are rebuilt from them;
            // CapNhatLaiCellType logs its own errors.
            CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
        }

        /// <summary>
        /// Hands both tables of sheet info 0, which lie on sheet 0, to
        /// GeneralFunctions.CopyPaseTableToTable with currency code columns AG/AG and name columns
        /// L/C; that helper decides how the totals are formed.
        /// </summary>
        public void TongTheoLoaiTien(FpSpread winFpSpread,HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo TableInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                // Each key is a detail column, and its value is the total-table column it maps to.
                // O, T and W map to themselves, so the totals land in the same columns. The keys
                // must be distinct or Add throws.
                Dictionary<int, int> list = new Dictionary<int, int>();
                
                list.Add(col4_Tb1, col4_Tb1); // So ke khai
                list.Add(col6_Tb1, col6_Tb1);//Qua HM
                list.Add(col7_Tb1, col7_Tb1);
                
                
                GeneralFunctions.CopyPaseTableToTable(TableInfo.Tables[0], TableInfo.Tables[1], sView, sView, list,
                   col3Ma_Tb1, colMaTien_Tb2,//cot loại tiền chi tiết/cột loại tiền tổng
                   col3_Tb1, colTien_Tb2,//Cột hiển thị tên loại tiền
                   "", TableInfo, -1, "", true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds the O, T and W number cells of both tables from what the sheet currently holds,
        /// then saves the cell types; callers run it after steps that rewrite those cells.
        /// </summary>
        public void CapNhatLaiCellType(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCTableInfo Table = ToKhaiInfo.SheetInfos[0].Tables[0];
                int iRow = Table.Location.DataLocationTemplateRowStart;

                // Rows are read at start + i - 1 (zero-based Cells) but rewritten through
                // InsertNumberCell at start + i.
                for (int iRowData = 0; iRowData < Table.RowsValues.Count; iRowData++)
                {
                    // These reads go through Convert.ToString(), so an empty cell reads as "".
                    string col4 = Convert.ToString(sView.Cells[iRow + iRowData - 1, col4_Tb1 - 1].Value).Trim();
                    string col6 = Convert.ToString(sView.Cells[iRow + iRowData - 1, col6_Tb1 - 1].Value).Trim();
                    string col7 = Convert.ToString(sView.Cells[iRow + iRowData - 1, col7_Tb1 - 1].Value).Trim();
                    string col3Ma = Convert.ToString(sView.Cells[iRow + iRowData - 1, col3Ma_Tb1 - 1].Value).Trim();
                    HTKKCMCValidate col4Validate = Table.RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate col6Validate = Table.RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate col7Validate = Table.RowsInfo.Cells[7].Validate;
                    // After trimming, a code of "" (an empty cell included) or "VND" gives "0"; "
                    // USD " trims to "USD" and gives "0,00".
                    GeneralFunctions.InsertNumberCell(sView, iRow + iRowData, col4_Tb1, col4, col4Validate, col3Ma == "" || col3Ma == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, iRow + iRowData, col6_Tb1, col6, col6Validate, col3Ma == "" || col3Ma == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, iRow + iRowData, col7_Tb1, col7, col7Validate, col3Ma == "" || col3Ma == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                HTKKCMCTableInfo TableTong = ToKhaiInfo.SheetInfos[0].Tables[1];
                int iRowTong = TableTong.Location.DataLocationTemplateRowStart;

                for (int iRowTongData = 0; iRowTongData < TableTong.RowsValues.Count; iRowTongData++)
                {
                    string col4 = Convert.ToString(sView.Cells[iRowTong + iRowTongData - 1, col4_Tb1 - 1].Value).Trim();
                    string col6 = Convert.ToString(sView.Cells[iRowTong + iRowTongData - 1, col6_Tb1 - 1].Value).Trim();
                    string col7 = Convert.ToString(sView.Cells[iRowTong + iRowTongData - 1, col7_Tb1 - 1].Value).Trim();
                    // Here the code is kept as an object. A total row whose AG cell is null is
                    // skipped and keeps its current cell type, whereas a null code in the detail
                    // loop is read as "" and gets "0".
                    object col3Ma = sView.Cells[iRowTong + iRowTongData - 1, col3Ma_Tb1 - 1].Value;
                    if (col3Ma != null)
                    {
                        // The validation rules come from the total table's RowsInfo cells 2, 4 and
                        // 5, as in PreBindData.
                        HTKKCMCValidate col4Validate = TableTong.RowsInfo.Cells[2].Validate;
                        HTKKCMCValidate col6Validate = TableTong.RowsInfo.Cells[4].Validate;
                        HTKKCMCValidate col7Validate = TableTong.RowsInfo.Cells[5].Validate;
                        GeneralFunctions.InsertNumberCell(sView, iRowTong + iRowTongData, col4_Tb1, col4, col4Validate, col3Ma.ToString().Trim() == "" || col3Ma.ToString().Trim() == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                        GeneralFunctions.InsertNumberCell(sView, iRowTong + iRowTongData, col6_Tb1, col6, col6Validate, col3Ma.ToString().Trim() == "" || col3Ma.ToString().Trim() == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                        GeneralFunctions.InsertNumberCell(sView, iRowTong + iRowTongData, col7_Tb1, col7, col7Validate, col3Ma.ToString().Trim() == "" || col3Ma.ToString().Trim() == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);

                    }
                }

                // Saved after both loops so the stored cell types include every row reformatted
                // above; an exception in either loop skips this save.
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
