/*
 * Handles the events of the first sheet of a FarPoint Spread form, whose table 0 rows span columns
 * C to AE and whose table 1 is refreshed from table 0 by TongTheoLoaiTien. PreBindData,
 * AutoBindData_0 and FinishImportXML insert the number cells of columns L, Q and T. They pass "0"
 * as the last InsertNumberCell argument for an empty or VND currency, and DEFAULT_LOAI_TIEN_KHAC
 * otherwise. AutoBindData_0 also stores the declaration in _ToKhaiInfo, which CellChange_0,
 * ClearData_0 and Refresh_0 later pass to TongTheoLoaiTien, so it must run before them. Validate_0
 * colours invalid cells and the sheet tab. Several handlers log and swallow exceptions, while
 * UpdateFormula_0 and FinishImportXML let them reach the caller.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Instances keep state between calls in _ToKhaiInfo, so the instance that ran AutoBindData_0
    /// must also serve the later handlers.
    /// </summary>
    public class CurrencyDeclarationForm
    {
        #region Khai bao bien
        /// <summary>
        /// Passed as the last InsertNumberCell argument for any row whose currency is neither empty
        /// nor "VND"; those two cases pass "0" instead.
        /// </summary>
        private string DEFAULT_LOAI_TIEN_KHAC = "0,00";
        //bảng Các loại ngoại tệ quy đổi
        private int col2_Tb1 = HTKKFile.ColumnLettersToIndex("C");    // c02 Ma
        private int col3_Tb1 = HTKKFile.ColumnLettersToIndex("K");    // c03 Ten
        private int col4_Tb1 = HTKKFile.ColumnLettersToIndex("L");    // c04 TyGia
        private int col5_Tb1 = HTKKFile.ColumnLettersToIndex("O");    // c05 NgayTiepNhan
        private int col6_Tb1 = HTKKFile.ColumnLettersToIndex("Q");    // c06 NgayCapNhat
        private int col7_Tb1 = HTKKFile.ColumnLettersToIndex("T");    // c07 ThanhTienQuyDoi
        /// <summary>
        /// Column AE is read as the currency that picks the InsertNumberCell argument in
        /// CapNhatLaiCellType, and in Validate_0 as the value a row with a name must have.
        /// </summary>
        private int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("AE"); // LoaiTien


        /// <summary>
        /// Set only by AutoBindData_0 and read by CellChange_0, ClearData_0 and Refresh_0.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        #endregion

        #region Duyet tờ khai
        /// <summary>
        /// Takes the currency from the model (RowValue[3]) rather than from the sheet, unlike
        /// CapNhatLaiCellType, and writes model values 4, 6 and 7 into columns L, Q and T of each
        /// table 0 row.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];//Sheet hien tai
                                                        //Bindd dữ liệu default từ node info
                HTKKCMCTableInfo table_1 = ToKhaiInfo.SheetInfos[0].Tables[0];
                // 1-based sheet row of the first table 0 row, as InsertNumberCell takes it; model
                // row i goes to rowLocationStart + i.
                int rowLocationStart = table_1.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < table_1.RowsValues.Count; i++)
                {
                    string tValueP4 = table_1.RowsValues[i].RowValue[4];
                    string tValueP6 = table_1.RowsValues[i].RowValue[6];
                    string tValueP7 = table_1.RowsValues[i].RowValue[7];
                    string tienTe = table_1.RowsValues[i].RowValue[3];
                    HTKKCMCValidate validateP4 = table_1.RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate validateP6 = table_1.RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate validateP7 = table_1.RowsInfo.Cells[7].Validate;
                    // Example: RowValue[3] "VND" or "" passes "0", and "USD" passes
                    // DEFAULT_LOAI_TIEN_KHAC. The comparison is exact, so " VND" with a space
                    // counts as another currency here, whereas CapNhatLaiCellType trims first.
                    GeneralFunctions.InsertNumberCell(sView, rowLocationStart + i, col4_Tb1, tValueP4, validateP4, tienTe == "" || tienTe == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);//CELL_TYPE_DEFAULT 
                    GeneralFunctions.InsertNumberCell(sView, rowLocationStart + i, col6_Tb1, tValueP6, validateP6, tienTe == "" || tienTe == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);//CELL_TYPE_DEFAULT
                    GeneralFunctions.InsertNumberCell(sView, rowLocationStart + i, col7_Tb1, tValueP7, validateP7, tienTe == "" || tienTe == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);//CELL_TYPE_DEFAULT 
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Keeps the declaration for the handlers that receive no ToKhaiInfo (Refresh) or
                // do not use it (ClearData_0, CellChange_0 totals).
                _ToKhaiInfo = ToKhaiInfo;

                // Any failure here is logged, but _ToKhaiInfo has already been set by then.
                CapNhatLaiCellType(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int col23IndexNN = HTKKFile.ColumnLettersToIndex("AB");
                int col26IndexNN = HTKKFile.ColumnLettersToIndex("AE");
                int colCodeA1 = HTKKFile.ColumnLettersToIndex("C");// A
                int colCodeA2 = HTKKFile.ColumnLettersToIndex("T");
                int colCompareIndex = HTKKFile.ColumnLettersToIndex("AE");
                SheetView sView = winFpSpread.Sheets[0];
                // All values are read before any cell is rewritten. iRow and iCol are 1-based, so
                // Cells[iRow - 1, ...] is the edited row. A null cell value converts to 0, and
                // text that is not a number throws, which the catch logs, so the totals below are
                // skipped.
                double ThanhTienQuyDoi1 = Convert.ToDouble(sView.Cells[(int)iRow - 1, col4_Tb1 - 1].Value);
                double ThanhTienQuyDoi2 = Convert.ToDouble(sView.Cells[(int)iRow - 1, col5_Tb1 - 1].Value);
                double ThanhTienQuyDoi3 = Convert.ToDouble(sView.Cells[(int)iRow - 1, col6_Tb1 - 1].Value);
                double ThanhTienQuyDoi4 = Convert.ToDouble(sView.Cells[(int)iRow - 1, col7_Tb1 - 1].Value);
                double ThanhTienQuyDoi = Convert.ToDouble(sView.Cells[(int)iRow - 1, col23IndexNN - 1].Value);
                // An edit in column K re-inserts L, Q and T with their current values and uses the
                // trimmed K text as the currency: "VND" or empty gives "0", and any other text
                // gives DEFAULT_LOAI_TIEN_KHAC.
                if (iCol == col3_Tb1)
                {
                    //Insert Giá trị
                    string tprofit = Convert.ToString(sView.Cells[(int)iRow - 1, col3_Tb1 - 1].Value).Trim();
                    HTKKCMCValidate validate4 = sheetInfo.Tables[0].RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate validate6 = sheetInfo.Tables[0].RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate validate7 = sheetInfo.Tables[0].RowsInfo.Cells[7].Validate;
                    GeneralFunctions.InsertNumberCell(sView, (int)iRow, col4_Tb1, ThanhTienQuyDoi1.ToString(), validate4, tprofit == "" || tprofit == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);//CELL_TYPE_DEFAULT 
                    GeneralFunctions.InsertNumberCell(sView, (int)iRow, col6_Tb1, ThanhTienQuyDoi3.ToString(), validate6, tprofit == "" || tprofit == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);//CELL_TYPE_DEFAULT   
                    GeneralFunctions.InsertNumberCell(sView, (int)iRow, col7_Tb1, ThanhTienQuyDoi4.ToString(), validate7, tprofit == "" || tprofit == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);//CELL_TYPE_DEFAULT
                }
                // Editing L or O copies into T the AB value read when this handler started, so T
                // follows AB only after such an edit.
                if ((iCol == col4_Tb1) || (iCol == col5_Tb1))
                {
                    sView.Cells[(int)iRow - 1, col7_Tb1 - 1].Value = ThanhTienQuyDoi;
                }

                // Totals use _ToKhaiInfo, which AutoBindData_0 sets, rather than the ToKhaiInfo
                // argument. Before AutoBindData_0 has run, this call throws and the catch below logs
                // the error.
                TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
                // For every edit, whatever the column, the totals are refreshed first, then the
                // table 0 rows are reindexed, then the sheet's cell types are saved.
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sheetInfo.Tables[0]);
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// levelWarning is read by Validate_0 but never updated, so callers learn the outcome only
        /// from the cell and tab colours.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Errors show up as cell and tab colours. This method returns true whenever
                // Validate_0 returns.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int l = 0;
                // l starts at the caller's level for key 0, or 0 if that key is absent; rows can
                // only raise it to 2, so an incoming 1 survives only when no row fails.
                levelWarning.TryGetValue(0, out l);
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table_1 = sheetInfo.Tables[0];
                // 0-based row for sView.Cells, one less than the 1-based template start.
                int tRowStart = table_1.Location.DataLocationTemplateRowStart - 1;

                // E_22 is shown for an empty code or name, E_24 for a repeated code and date key,
                // and E_25 for a name without an AE value.
                int[] cellID = GeneralFunctions.ArrayCellId("E_22");
                string tMessage = HTKKFile.GetMessage(sView, cellID);
                string tMessage2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string tMessage3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));

                List<string> lstCodeExist = new List<string>();

                for (int i = 0; i < table_1.RowsValues.Count; i++)
                {
                    //Xóa messageBox
                    HTKKFile.RemoveValidate(sView, tRowStart + i, col2_Tb1 - 1, false);//ma
                    HTKKFile.RemoveValidate(sView, tRowStart + i, col3_Tb1 - 1, false);//Ten
                    HTKKFile.RemoveValidate(sView, tRowStart + i, col5_Tb1 - 1, false);//Ngay
                    string code = sView.Cells[tRowStart + i, col2_Tb1 - 1].Text;
                    string ten = sView.Cells[tRowStart + i, col3_Tb1 - 1].Text;
                    string ngayNhanYC = sView.Cells[tRowStart + i, col3Ma_Tb1 - 1].Text;
                    string NgayTiepNhan = sView.Cells[tRowStart + i, col5_Tb1 - 1].Text;
                    // The key joins the code with the O text. The first row with a key is
                    // accepted, and each later row with the same key has C and O marked; e.g. if
                    // rows 1 and 3 share code and O text, only row 3 is marked.
                    string strExist = code +   NgayTiepNhan;
                    //Mã và ngày tiếp nhận phải là duy nhất
                    if (!lstCodeExist.Contains(strExist))
                        lstCodeExist.Add(strExist);
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tRowStart + i, col2_Tb1 - 1, tMessage2, 0);
                      
                        HTKKFile.SetNodeBackGroundPink(sView, tRowStart + i, col5_Tb1 - 1, tMessage2, 0);
                        l = 2;
                    }
                    // A row can collect several marks. An empty code still takes part in the
                    // duplicate check, so two rows with empty C and equal O text are marked on C
                    // by both checks.
                    if (string.IsNullOrEmpty(code))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tRowStart + i, col2_Tb1 - 1, tMessage, 0);
                        l = 2;
                    }
                        
                    if (string.IsNullOrEmpty(ten))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tRowStart + i, col3_Tb1 - 1, tMessage, 0);
                        l = 2;
                    }
                        
                    // Only rows that have a name need AE; a row with no name gets the E_22 mark
                    // from the check above instead.
                    if (!string.IsNullOrEmpty(ten) && string.IsNullOrEmpty(ngayNhanYC))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tRowStart + i, col3_Tb1 - 1, tMessage3, 0);
                        l = 2;
                    }
                    
                }

                // Pink for level 2, yellow for 1, and white otherwise, which includes any other
                // value passed in through levelWarning.
                if (l == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else
                    if (l == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the ToKhaiInfo argument, not _ToKhaiInfo, and has no catch, so errors from
        /// TongTheoLoaiTien reach the caller; otherwise it returns true.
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
                // Like Refresh, this uses the ToKhaiInfo kept by AutoBindData_0, so AutoBindData_0
                // must have run first.
                TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Exceptions, including the one a null _ToKhaiInfo causes, are logged and not
                // passed on.
                TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {

            // Re-applies and saves cell types after an XML import, with no catch of its own; it
            // neither recomputes totals nor sets _ToKhaiInfo.
            CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
        }

        #region Tính tổng theo loại tiền
        /// <summary>
        /// Hands tables 0 and 1 of the first sheet, both on the same sheet view, to
        /// CopyPaseTableToTable with a one-entry map pairing column T with itself, AE as the sixth
        /// and seventh arguments, and K and C after them. It has no catch, so a null ToKhaiInfo or
        /// a missing table throws to the caller.
        /// </summary>
        public void TongTheoLoaiTien(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
            int col23IndexNN = HTKKFile.ColumnLettersToIndex("AB");
            int col26IndexNN = HTKKFile.ColumnLettersToIndex("AE");
            int colCodeA1 = HTKKFile.ColumnLettersToIndex("C");//A
            int colCodeA2 = HTKKFile.ColumnLettersToIndex("T");
            int colCompareIndex = HTKKFile.ColumnLettersToIndex("AE");
            SheetView sView = winFpSpread.Sheets[0];
           
            
            Dictionary<int, int> dicParentChildColumns = new Dictionary<int, int>();
            dicParentChildColumns.Add(col7_Tb1, col7_Tb1);//CE0136CSV13Khac
            GeneralFunctions.CopyPaseTableToTable(sheetInfo.Tables[0], sheetInfo.Tables[1], sView,
                sView, dicParentChildColumns, col26IndexNN, colCompareIndex,
                col3_Tb1, colCodeA1, "", sheetInfo, -1, "", true);
        }

        //Cố định lại CellType chỉ chỉnh sửa cho phép.
        public void CapNhatLaiCellType(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Unlike PreBindData, the currency comes from the sheet's AE cell in the same row
            // (0-based rowStart + i - 1 is 1-based rowStart + i) and is trimmed, so " VND " passes
            // "0"; the values themselves still come from the model.
            HTKKCMCTableInfo tNCKT = ToKhaiInfo.SheetInfos[0].Tables[0];
            int rowStart = tNCKT.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < tNCKT.RowsValues.Count; i++)
            {
                string tValueP4 = tNCKT.RowsValues[i].RowValue[4];
                string tValueP6 = tNCKT.RowsValues[i].RowValue[6];
                string tValueP7 = tNCKT.RowsValues[i].RowValue[7];
                string tienTe = Convert.ToString(sView.Cells[rowStart + i - 1, col3Ma_Tb1 - 1].Value).Trim();
                HTKKCMCValidate validateP4 = tNCKT.RowsInfo.Cells[4].Validate;
                HTKKCMCValidate validateP6 = tNCKT.RowsInfo.Cells[6].Validate;
                HTKKCMCValidate validateP7 = tNCKT.RowsInfo.Cells[7].Validate;
                GeneralFunctions.InsertNumberCell(sView, rowStart + i, col4_Tb1, tValueP4, validateP4, tienTe == "" || tienTe == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);//CELL_TYPE_DEFAULT 
                GeneralFunctions.InsertNumberCell(sView, rowStart + i, col6_Tb1, tValueP6, validateP6, tienTe == "" || tienTe == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);//CELL_TYPE_DEFAULT
                GeneralFunctions.InsertNumberCell(sView, rowStart + i, col7_Tb1, tValueP7, validateP7, tienTe == "" || tienTe == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);//CELL_TYPE_DEFAULT
            }
            // Table 1 rows get only column T, filled from RowValue[2], with the currency read from
            // AE in their own row.
            HTKKCMCTableInfo tDTBRA = ToKhaiInfo.SheetInfos[0].Tables[1];
            int rowStart1 = tDTBRA.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < tDTBRA.RowsValues.Count; i++)
            {
                string tValueP7 = tDTBRA.RowsValues[i].RowValue[2];
                string tienTe = Convert.ToString(sView.Cells[rowStart1 + i - 1, col3Ma_Tb1 - 1].Value).Trim();
                HTKKCMCValidate validateP7 = tDTBRA.RowsInfo.Cells[2].Validate;
                GeneralFunctions.InsertNumberCell(sView, rowStart1 + i, col7_Tb1, tValueP7, validateP7, tienTe == "" || tienTe == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);//CELL_TYPE_DEFAULT
            }
            // Cell types are saved once, after both tables have been updated.
            GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);

        }
        #endregion
        #endregion
    }
}
