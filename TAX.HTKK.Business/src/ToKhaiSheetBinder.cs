/*
 * Binds a two-table tax declaration on the first sheet of a FarPoint spread. TongTheoLoaiTien
 * fills table 2 from table 1. The amount columns O, T and W of both tables get number cells whose
 * format argument is chosen per row from a currency code. AutoBindData_0 stores the declaration
 * that ClearData_0, Refresh_0 and the totalling step of CellChange_0 use later. Each edit passes
 * through CellChange_0, which copies values from helper columns, recomputes totals, reapplies
 * formats and saves cell types. Validate_0 marks empty or repeated entries of table 1 pink and
 * colours the sheet tab by the warning level; most methods log exceptions instead of passing them
 * on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public class ToKhaiSheetBinder
    {
        /// <summary>
        /// Pre lang du lieu to khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Fills the amount cells of both tables from RowsValues in the model, not from the
            // sheet, choosing each row's format argument from that row's own currency field.
            try
            {
                FarPoint.Win.Spread.SheetView fpSpTb1 = winFpSpread.Sheets[0];
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                // The row and column values passed to InsertNumberCell are
                // DataLocationTemplateRowStart plus the row offset and the unadjusted column
                // fields, the same form CapNhatLaiCellType passes.
                var TB2Position = tableInfo.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // Table 1 keeps the amounts for O, T and W at RowValue positions 4, 6 and 7
                    // and the currency code at 8; validation rules come from template cells with
                    // the same positions.
                    string R = tableInfo.RowsValues[i].RowValue[4];
                    string T = tableInfo.RowsValues[i].RowValue[6];
                    string W = tableInfo.RowsValues[i].RowValue[7];
                    string loaiTien = tableInfo.RowsValues[i].RowValue[8];
                    var R_Validate = tableInfo.RowsInfo.Cells[4].Validate;
                    var T_Validate = tableInfo.RowsInfo.Cells[6].Validate;
                    var W_Validate = tableInfo.RowsInfo.Cells[7].Validate;
                    // The format argument is "0,00" unless the code is "" or "VND", which give
                    // "0"; the code is compared untrimmed here, so "USD" gives "0,00".
                    GeneralFunctions.InsertNumberCell(fpSpTb1, TB2Position + i, col4_Tb1, R, R_Validate, !(loaiTien == "" || loaiTien == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                    GeneralFunctions.InsertNumberCell(fpSpTb1, TB2Position + i, col6_Tb1, T, T_Validate, !(loaiTien == "" || loaiTien == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                    GeneralFunctions.InsertNumberCell(fpSpTb1, TB2Position + i, col7_Tb1, W, W_Validate, !(loaiTien == "" || loaiTien == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                }

                // Table 2 rows are written to the same columns O, T and W, with amounts read from
                // RowValue positions 2, 3 and 4, the code from 5, and rules from template cells 2,
                // 4 and 5.
                var rowsInfoTb2 = ToKhaiInfo.SheetInfos[0].Tables[1];
                var tableInfoTb2 = rowsInfoTb2.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < rowsInfoTb2.RowsValues.Count; i++)
                {
                    string D = rowsInfoTb2.RowsValues[i].RowValue[2];
                    string F = rowsInfoTb2.RowsValues[i].RowValue[3];
                    string H = rowsInfoTb2.RowsValues[i].RowValue[4];
                    string loaiTien = rowsInfoTb2.RowsValues[i].RowValue[5];
                    var D_Validate = rowsInfoTb2.RowsInfo.Cells[2].Validate;
                    var F_Validate = rowsInfoTb2.RowsInfo.Cells[4].Validate;
                    var H_Validate = rowsInfoTb2.RowsInfo.Cells[5].Validate;
                    GeneralFunctions.InsertNumberCell(fpSpTb1, tableInfoTb2 + i, col4_Tb1, D, D_Validate, !(loaiTien == "" || loaiTien == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                    GeneralFunctions.InsertNumberCell(fpSpTb1, tableInfoTb2 + i, col6_Tb1, F, F_Validate, !(loaiTien == "" || loaiTien == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                    GeneralFunctions.InsertNumberCell(fpSpTb1, tableInfoTb2 + i, col7_Tb1, H, H_Validate, !(loaiTien == "" || loaiTien == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under the method name and not rethrown, so the sheet can
                // be left partly filled with no error reaching the caller.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Khoi tao to khai.
        /// </summary>
        /// <param name="sView">SheetView</param>
        /// <param name="ToKhaiInfo">To khai info</param>
        /// <param name="TTinChung">Thong tin chung info</param>
        /// <param name="PeriodInfo">Ky khai bao cao</param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The declaration is stored here for later use by CellChange_0, ClearData_0
                // and Refresh_0, so this method must run before any of them.
                _ToKhaiInfo = ToKhaiInfo;
                CapNhatLaiCellType(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Format argument for rows whose currency code is neither empty nor "VND".
        /// </summary>
        private string DEFAULT_LOAI_TIEN_KHAC = "0,00";
        /// <summary>
        /// Column indexes are used as 1-based: every direct Cells access subtracts one, while
        /// InsertNumberCell and the totalling call get them unchanged. Validate_0 checks C, L and
        /// R; O, T and W hold amounts; CellChange_0 copies AE into W and AF into I; AG holds the
        /// currency code.
        /// </summary>
        private int col2_Tb1 = HTKKFile.ColumnLettersToIndex("C");
        private int col2b_Tb1 = HTKKFile.ColumnLettersToIndex("I");
        private int col3_Tb1 = HTKKFile.ColumnLettersToIndex("L");
        private int col4_Tb1 = HTKKFile.ColumnLettersToIndex("O");
        private int col5_Tb1 = HTKKFile.ColumnLettersToIndex("R");
        private int col6_Tb1 = HTKKFile.ColumnLettersToIndex("T");
        private int col7_Tb1 = HTKKFile.ColumnLettersToIndex("W");
        private int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("AG");
        private int col7Formula_Tb1 = HTKKFile.ColumnLettersToIndex("AE");
        private int col2aMa_Tb1 = HTKKFile.ColumnLettersToIndex("AF");
        //copy loai tien khac
        private int colMaTien_Tb2 = HTKKFile.ColumnLettersToIndex("AG");
        private int colTien_Tb2 = HTKKFile.ColumnLettersToIndex("C");

        /// <summary>
        /// Tu dong tinh (su kien cell change).
        /// </summary>
        /// <param name="winFpSpread">FpSpread control</param>
        /// <param name="ToKhaiInfo">To khia info</param>
        /// <param name="TTinChung">Thong tin chung info</param>
        /// <param name="PeriodInfo">Ky khai bao cao</param>
        /// <param name="iRow">Row change</param>
        /// <param name="iCol">Col change</param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow and iCol are 1-based like the column fields, so an edit at row 12 of column
                // O writes Cells[11, col7_Tb1 - 1].
                var sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                // An edit in O or R copies the current value of AE into W on the same row.
                if (iCol == col4_Tb1 || iCol == col5_Tb1)
                {
                    sView.Cells[(int)iRow - 1, col7_Tb1 - 1].Value = sView.Cells[(int)iRow - 1, col7Formula_Tb1 - 1].Value;
                }

                if (iCol == col2_Tb1)
                {
                    sView.Cells[(int)iRow - 1, col2b_Tb1 - 1].Value = sView.Cells[(int)iRow - 1, col2aMa_Tb1 - 1].Value;
                }

                // Totals run before the cell types are reapplied, because totalling writes the
                // currency codes into column AG of the summary rows, and CapNhatLaiCellType reads
                // those codes to choose each row's number format. Totals use the declaration
                // stored by AutoBindData_0, not the ToKhaiInfo argument.
                TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
                CapNhatLaiCellType(sView, ToKhaiInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sheetInfo.Tables[0]);
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            
        }

        /// <summary>
        /// Kiem tra validate du lieu nhap.
        /// </summary>
        /// <param name="winFpSpread">FpSpread control</param>
        /// <param name="ToKhaiInfo">To khai info</param>
        /// <param name="TTinChung">Thong tin chung info</param>
        /// <param name="PeriodInfo">Ky khai bao cao</param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Returns true whenever Validate_0 returns; the findings appear only as pink cells and
            // the tab colour. An exception that escapes Validate_0 is logged and rethrown.
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiem tra va bao loi.
        /// </summary>
        /// <param name="winFpSpread">FpSpread control</param>
        /// <param name="ToKhaiInfo">To khai info</param>
        /// <param name="TTinChung">Thong tin chung info</param>
        /// <param name="PeriodInfo">Ky khai bao cao</param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Starts from the level stored under key 0, or 0 if that key is missing, and only
                // ever raises it to 2; the result is not written back to levelWarning.
                int warning = 0;
                levelWarning.TryGetValue(0, out warning);
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // Zero-based first data row of table 1; the number of sheet rows checked follows
                // the model's RowsValues count.
                int Tble1Pos = tableInfo.Location.DataLocationTemplateRowStart-1;
                int[] level2 = GeneralFunctions.ArrayCellId("E_22");
                // message2 is shown for an empty required cell and message for a repeated entry;
                // both come from the sheet through GetMessage.
                string message2 = HTKKFile.GetMessage(sView, level2);
                string message = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                List<string> ds_object = new List<string>();
                for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                {
                    // Earlier marks on C, L and R are cleared first, so a corrected cell loses its
                    // pink marking.
                    HTKKFile.RemoveValidate(sView, Tble1Pos + j, col2_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sView, Tble1Pos + j, col3_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sView, Tble1Pos + j, col5_Tb1 - 1, false);
                    var column2 = sView.Cells[Tble1Pos + j, col2_Tb1 - 1].Text;
                    var column3 = sView.Cells[Tble1Pos + j, col3_Tb1 - 1].Text;
                    var column5 = sView.Cells[Tble1Pos + j, col5_Tb1 - 1].Text;
                    // The key is the text of C joined to the text of R. The first row with a key
                    // passes, and each later row with that key is marked on both cells: two rows
                    // with C "X" and R "Y" both give "XY", and only the second is flagged. Rows
                    // with empty C and R share the key "".
                    string doiTuong = column2 + column5;
                    if (!ds_object.Contains(doiTuong)) ds_object.Add(doiTuong);
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Tble1Pos + j, col2_Tb1 - 1, message, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, Tble1Pos + j, col5_Tb1 - 1, message, 0);
                        warning = 2;
                    };
                    // Empty C or L is marked separately from the duplicate check.
                    if (string.IsNullOrEmpty(column2))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Tble1Pos + j, col2_Tb1 - 1, message2, 0);
                        warning = 2;
                    };
                    if (string.IsNullOrEmpty(column3))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Tble1Pos + j, col3_Tb1 - 1, message2, 0);
                        warning = 2;
                    }
                }
                // Level 2 turns the first tab pink, 1 turns it yellow, and anything else turns it
                // white; yellow appears only when key 0 already held 1.
                if (warning == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warning == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Update cong thuc trong Excel file.
        /// </summary>
        /// <param name="winFpSpread">FpSpread control</param>
        /// <param name="ToKhaiInfo">To khai info</param>
        /// <param name="TTinChung">Thong tin chung info</param>
        /// <param name="PeriodInfo">Ky khai bao cao</param>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Uses the declaration passed in, not the stored one, and returns true even if
            // totalling failed, because TongTheoLoaiTien logs its own errors.
            TongTheoLoaiTien(winFpSpread, ToKhaiInfo);
            return true;
        }

        /// <summary>
        /// Xoa du lieu (khi go to khai).
        /// </summary>
        /// <param name="winFpSpread">FpSpread control</param>
        /// <param name="ToKhaiInfo">To khai info</param>
        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Uses the declaration stored by AutoBindData_0; if that was never set, the null
                // fails inside TongTheoLoaiTien and is only logged there.
                TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refresh to khai.
        /// </summary>
        /// <param name="winFpSpread">FpSpread control</param>
        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Same recomputation as ClearData_0, whatever actionType is.
                TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Reapplies formats from the codes now on the sheet; unlike CellChange_0, totals are
            // not recomputed first.
            CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
        }

        /// <summary>
        /// Tinh tong theo loai tien.
        /// </summary>
        /// <param name="winFpSpread">FpSpread control</param>
        /// <param name="ToKhaiInfo">To khai info</param>
        public void TongTheoLoaiTien(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                var sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                Dictionary<int, int> dic = new Dictionary<int, int>();
                // Each of O, T and W maps to itself, so the amount columns of table 1 pair with
                // the same columns of table 2.
                dic.Add(col4_Tb1, col4_Tb1); dic.Add(col6_Tb1, col6_Tb1); dic.Add(col7_Tb1, col7_Tb1);
                GeneralFunctions.CopyPaseTableToTable(sheetInfo.Tables[0], sheetInfo.Tables[1], sView, sView, dic, col3Ma_Tb1, colMaTien_Tb2, col3_Tb1, colTien_Tb2, "", sheetInfo, -1, "", true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cap nhat lai cell type.
        /// </summary>
        /// <param name="sView">SheetView</param>
        /// <param name="ToKhaiInfo">To khai info</param>
        public void CapNhatLaiCellType(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Unlike PreBindData, values and codes are read back from the sheet and trimmed;
                // Convert.ToString turns an empty cell into "", so a table-1 row without a code
                // gets "0".
                HTKKCMCTableInfo table1 = ToKhaiInfo.SheetInfos[0].Tables[0];
                var tbl1pos = table1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table1.RowsValues.Count; i++)
                {
                    string R = Convert.ToString(sView.Cells[tbl1pos + i - 1, col4_Tb1 - 1].Value).Trim();
                    string T = Convert.ToString(sView.Cells[tbl1pos + i - 1, col6_Tb1 - 1].Value).Trim();
                    string W = Convert.ToString(sView.Cells[tbl1pos + i - 1, col7_Tb1 - 1].Value).Trim();
                    string loaiTien = Convert.ToString(sView.Cells[tbl1pos + i - 1, col3Ma_Tb1 - 1].Value).Trim();                    
                    var R_Validate = table1.RowsInfo.Cells[4].Validate;
                    var T_Validate = table1.RowsInfo.Cells[6].Validate;
                    var W_Validate = table1.RowsInfo.Cells[7].Validate;
                    GeneralFunctions.InsertNumberCell(sView, tbl1pos + i, col4_Tb1, R, R_Validate, !(loaiTien == "" || loaiTien == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                    GeneralFunctions.InsertNumberCell(sView, tbl1pos + i, col6_Tb1, T, T_Validate, !(loaiTien == "" || loaiTien == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                    GeneralFunctions.InsertNumberCell(sView, tbl1pos + i, col7_Tb1, W, W_Validate, !(loaiTien == "" || loaiTien == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                }

                HTKKCMCTableInfo table5 = ToKhaiInfo.SheetInfos[0].Tables[1];
                var tbl5pos = table5.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table5.RowsValues.Count; i++)
                {
                    string R = Convert.ToString(sView.Cells[tbl5pos + i - 1, col4_Tb1 - 1].Value).Trim();
                    string T = Convert.ToString(sView.Cells[tbl5pos + i - 1, col6_Tb1 - 1].Value).Trim();
                    string W = Convert.ToString(sView.Cells[tbl5pos + i - 1, col7_Tb1 - 1].Value).Trim();
                    object loaiTien = sView.Cells[tbl5pos + i - 1, col3Ma_Tb1 - 1].Value;
                    // A table-2 row whose AG cell is null is skipped and keeps its current cell
                    // types; a non-null code is trimmed before the "" and "VND" test.
                    if (loaiTien != null)
                    {
                        var R_Validate = table5.RowsInfo.Cells[2].Validate;
                        var T_Validate = table5.RowsInfo.Cells[4].Validate;
                        var W_Validate = table5.RowsInfo.Cells[5].Validate;
                        GeneralFunctions.InsertNumberCell(sView, tbl5pos + i, col4_Tb1, R, R_Validate, !(loaiTien.ToString().Trim() == "" || loaiTien.ToString().Trim() == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                        GeneralFunctions.InsertNumberCell(sView, tbl5pos + i, col6_Tb1, T, T_Validate, !(loaiTien.ToString().Trim() == "" || loaiTien.ToString().Trim() == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                        GeneralFunctions.InsertNumberCell(sView, tbl5pos + i, col7_Tb1, W, W_Validate, !(loaiTien.ToString().Trim() == "" || loaiTien.ToString().Trim() == "VND") ? DEFAULT_LOAI_TIEN_KHAC : "0");
                    }
                }
                // Cell types of sheet 0 are saved into the sheet info once both tables are done.
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        //luu to khai da nap
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
    }
}
