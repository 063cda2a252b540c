/*
 * Formats, checks and copies the amount columns of two tables on the first sheet of a spreadsheet
 * form. Column O holds number cells whose default text depends on the row's currency code. That
 * code comes from the model in PreBindData and from column V in the other methods: "0" when the
 * code is empty or "VND", "0,00" otherwise. AutoBindData_0 stores the form info in _ToKhaiInfo,
 * which is the only place it is set. CellChange_0, UpdateFormula_0, ClearData_0 and Refresh_0 read
 * that field to run CongTheoLoaiTien, which copies table one into table two. CellChange_0 and
 * Validate_0 mark repeated C/N pairs, and Validate_0 also marks empty cells and colours the tab.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class CurrencyTableBinder
    {
        #region Variables

        /// <summary>
        /// Default text handed to InsertNumberCell for column O when the row's currency code is
        /// neither empty nor "VND". For example, code "EUR" gets "0,00" while code "" gets "0".
        /// </summary>
        private String DEFAULT_LOAI_TIEN_KHAC = "0,00";
        /// <summary>
        /// Stays null until AutoBindData_0 runs and is never cleared. Later calls keep using the
        /// last stored info even when they are passed a different ToKhaiInfo.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// These indexes are used as one-based: every sView.Cells access subtracts one, while
        /// InsertNumberCell and GetRowIndexInSViewByCompares receive them unchanged. C and N form
        /// the pair checked for repeats, O holds the amount and V the currency code.
        /// </summary>
        private int col2_Tb1 = HTKKFile.ColumnLettersToIndex("C");
        private int col3_Tb1 = HTKKFile.ColumnLettersToIndex("N");
        private int col4_Tb1 = HTKKFile.ColumnLettersToIndex("O");
        private int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("V");

        #endregion

        /// <summary>
        /// Writes the column O number cells from model values. Table one takes the amount from
        /// position 4 and the code from position 6 of each row, and table two takes them from
        /// positions 2 and 3. Rows go to template start plus i, one-based, so InsertNumberCell gets
        /// them without the minus one used for sView.Cells.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int col4 = HTKKFile.ColumnLettersToIndex("O");
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo tbl1Info = ToKhaiInfo.SheetInfos[0].Tables[0];
                int tbl1RowStart = tbl1Info.Location.DataLocationTemplateRowStart;

                for (var i = 0; i < tbl1Info.RowsValues.Count; i++)
                {
                    string cellValue = tbl1Info.RowsValues[i].RowValue[4];
                    string loaiTien = tbl1Info.RowsValues[i].RowValue[6];
                    HTKKCMCValidate validate = tbl1Info.RowsInfo.Cells[4].Validate;
                    GeneralFunctions.InsertNumberCell(sView, tbl1RowStart + i, col4, cellValue, validate, (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                // Table two writes into the same column O as table one, starting from its own
                // template row.
                HTKKCMCTableInfo tbl2Info = ToKhaiInfo.SheetInfos[0].Tables[1];
                int rowStart = tbl2Info.Location.DataLocationTemplateRowStart;
                for (var i = 0; i < tbl2Info.RowsValues.Count; i++)
                {
                    string cellValue = tbl2Info.RowsValues[i].RowValue[2];
                    string loaiTien = tbl2Info.RowsValues[i].RowValue[3];
                    HTKKCMCValidate validate = tbl2Info.RowsInfo.Cells[2].Validate;
                    GeneralFunctions.InsertNumberCell(sView, rowStart + i, col4, cellValue, validate, (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failure on one row leaves that row and all later
                // rows unformatted.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// It is the only method that stores the info which UpdateFormula_0, ClearData_0, Refresh_0
        /// and CellChange_0 pass to CongTheoLoaiTien. It then rebuilds the column O cells from the
        /// sheet.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Stored before CapNhatLaiCellType, so the info is kept even if that call throws.
                _ToKhaiInfo = ToKhaiInfo;

                int col5 = HTKKFile.ColumnLettersToIndex("V");
                int col4 = HTKKFile.ColumnLettersToIndex("O");

                CapNhatLaiCellType(sView, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow and iCol are one-based: each sView access subtracts one, while InsertNumberCell
        /// gets iRow as it is.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo tbl1Info = ToKhaiInfo.SheetInfos[0].Tables[0];
                int tbl1RowStart = tbl1Info.Location.DataLocationTemplateRowStart;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int outCol = HTKKFile.ColumnLettersToIndex("C");

                int col4 = HTKKFile.ColumnLettersToIndex("O");

                // The pair is read from the edited row itself, and a count above one is taken as a
                // repeat of that pair in table one. Only the edited row is marked with E_24 or
                // cleared; other matching rows keep their marks until they are edited or
                // Validate_0 runs.
                if (iCol == col2_Tb1 || iCol == col3_Tb1)
                {
                    List<int> listCol = new List<int>();
                    listCol.Add(col2_Tb1);
                    listCol.Add(col3_Tb1);
                    List<string> listValidate = new List<string>();
                    listValidate.Add(sView.Cells[(int)iRow - 1, col2_Tb1 - 1].Text.Trim());
                    listValidate.Add(sView.Cells[(int)iRow - 1, col3_Tb1 - 1].Text.Trim());
                    List<int> listRowIndexInSView = GeneralFunctions.GetRowIndexInSViewByCompares(sView, tbl1Info, listCol, listValidate);
                    if (listRowIndexInSView.Count > 1)
                    {
                        string messageStr = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, col2_Tb1 - 1, messageStr, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, col3_Tb1 - 1, messageStr, 0);
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, col2_Tb1 - 1, false);
                        HTKKFile.RemoveValidate(sView, (int)iRow - 1, col3_Tb1 - 1, false);
                    }
                }
                // Only an edit to N rebuilds the O cell. It rereads the current O value and the V
                // code from the sheet so the default follows the row's code.
                if (iCol == col3_Tb1)
                {
                    string value = sView.Cells[(int)iRow - 1, col4_Tb1 - 1].Value == null ? "" : sView.Cells[(int)iRow - 1, col4_Tb1 - 1].Value.ToString().Trim();
                    string loaiTien = sView.Cells[(int)iRow - 1, col3Ma_Tb1 - 1].Value == null ? "" : sView.Cells[(int)iRow - 1, col3Ma_Tb1 - 1].Value.ToString().Trim();
                    HTKKCMCValidate validate = tbl1Info.RowsInfo.Cells[4].Validate;
                    string defaultLoaiTien = (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC;
                    GeneralFunctions.InsertNumberCell(sView, (int)iRow, col4_Tb1, value, validate, defaultLoaiTien);
                }

                // This uses the info stored by AutoBindData_0, not the ToKhaiInfo parameter, so
                // AutoBindData_0 must run before any edit. Until it has, the field is null, and
                // the error is only logged.
                CongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
                // Runs last, after the O cell and the copy into table two have changed the sheet.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true whenever Validate_0 returns. The marks and the tab colour, not this value,
        /// carry the outcome.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// For every table-one model row, clears earlier marks on C and N, marks an empty C or N
        /// with E_22, and marks a repeated C/N pair with E_24. The severity starts from
        /// levelWarning[0], or 0 when that key is absent, and sets the first tab's colour.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int result;
                levelWarning.TryGetValue(0, out result);
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbl1Info = sheetInfo.Tables[0];
                // Minus one turns the one-based template start into the zero-based row that
                // sView.Cells needs, so tbl1RowStart + i is used directly below.
                int tbl1RowStart = tbl1Info.Location.DataLocationTemplateRowStart - 1;
                int[] messageStrId = GeneralFunctions.ArrayCellId("E_22");
                string messageStr1 = HTKKFile.GetMessage(sView, messageStrId);
                string messageStr2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                int col2 = HTKKFile.ColumnLettersToIndex("C") - 1;
                int col3 = HTKKFile.ColumnLettersToIndex("N") - 1;

                for (int i = 0; i < tbl1Info.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sView, tbl1RowStart + i, col2, false);
                    HTKKFile.RemoveValidate(sView, tbl1RowStart + i, col3, false);
                    HTKKFile.RemoveValidate(sView, tbl1RowStart + i, col2_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sView, tbl1RowStart + i, col3_Tb1 - 1, false);
                    string cellValue1 = sView.Cells[tbl1RowStart + i, col2].Text;
                    string cellValue2 = sView.Cells[tbl1RowStart + i, col3].Text;
                    // Only empty cells raise the severity to 2; repeated pairs are marked but
                    // leave it unchanged.
                    if (string.IsNullOrEmpty(cellValue1))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tbl1RowStart + i, col2, messageStr1, 0);
                        result = 2;
                    }
                    if (string.IsNullOrEmpty(cellValue2))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tbl1RowStart + i, col3, messageStr1, 0);
                        result = 2;
                    }
                    List<int> listCol = new List<int>();
                    listCol.Add(col2_Tb1);
                    listCol.Add(col3_Tb1);
                    List<string> listValidate = new List<string>();
                    listValidate.Add(sView.Cells[tbl1RowStart + i, col2_Tb1 - 1].Text.Trim());
                    listValidate.Add(sView.Cells[tbl1RowStart + i, col3_Tb1 - 1].Text.Trim());
                    List<int> listRowIndexInSView = GeneralFunctions.GetRowIndexInSViewByCompares(sView, tbl1Info, listCol, listValidate);
                    if (listRowIndexInSView.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, tbl1RowStart + i, col2_Tb1 - 1, messageStr2, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, tbl1RowStart + i, col3_Tb1 - 1, messageStr2, 0);
                    }
                }

                // A value of 1 can come only from levelWarning. For example, {0:1} with no empty
                // cell gives yellow, any empty C or N gives pink, and an absent key with nothing
                // empty gives white.
                if (result == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (result == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // A failure is only logged, and the tab keeps its previous colour if the failure
                // happens before this point.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true whenever the copy does not throw.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // This uses the same stored info as CellChange_0. There is no try block here, so a
            // missing AutoBindData_0 call or a failure in the copy reaches the caller.
            CongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
            return true;
        }

        /// <summary>
        /// Ignores its ToKhaiInfo argument and reruns the copy from the stored info; failures are
        /// only logged.
        /// </summary>
        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                CongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reruns the copy from the stored info; failures are only logged.
        /// </summary>
        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            try
            {
                CongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the given ToKhaiInfo rather than the stored field, so it works before
        /// AutoBindData_0 but does not store the info. Exceptions reach the caller.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
        }

        /// <summary>
        /// Rebuilds the column O cells. Table one takes both the amount and the code from the
        /// sheet, while table two takes the amount from model position 2 but the code from sheet
        /// column V. It has no handler, so AutoBindData_0 logs its failures while FinishImportXML
        /// passes them on.
        /// </summary>
        public void CapNhatLaiCellType(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int col5 = HTKKFile.ColumnLettersToIndex("V");
            int col4 = HTKKFile.ColumnLettersToIndex("O");
            HTKKCMCTableInfo tbl1Info = ToKhaiInfo.SheetInfos[0].Tables[0];
            int tbl1RowStart = tbl1Info.Location.DataLocationTemplateRowStart;
            for (var i = 0; i < tbl1Info.RowsValues.Count; i++)
            {
                // The template start is one-based here: with start 10 and i 0, the code reads
                // zero-based row 9 and passes row 10 to InsertNumberCell.
                string value = sView.Cells[tbl1RowStart + i - 1, col4 - 1].Value == null ? "" : sView.Cells[tbl1RowStart + i - 1, col4 - 1].Value.ToString().Trim();
                string loaiTien = sView.Cells[tbl1RowStart + i - 1, col5 - 1].Value == null ? "" : sView.Cells[tbl1RowStart + i - 1, col5 - 1].Value.ToString().Trim();
                HTKKCMCValidate validate = tbl1Info.RowsInfo.Cells[4].Validate;
                string defaultLoaiTien = (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC;
                GeneralFunctions.InsertNumberCell(sView, tbl1RowStart + i, col4, value.ToString(), validate, defaultLoaiTien);
            }

            HTKKCMCTableInfo tbl2Info = ToKhaiInfo.SheetInfos[0].Tables[1];
            int tbl2RowStart = tbl2Info.Location.DataLocationTemplateRowStart;
            for (var i = 0; i < tbl2Info.RowsValues.Count; i++)
            {
                // The amount comes from the model rather than the sheet, unlike the table-one loop
                // above.
                var cellValue = tbl2Info.RowsValues[i].RowValue[2];
                string loaiTien = sView.Cells[tbl2RowStart + i - 1, col5 - 1].Value == null ? "" : sView.Cells[tbl2RowStart + i - 1, col5 - 1].Value.ToString().Trim();
                HTKKCMCValidate validate = tbl2Info.RowsInfo.Cells[2].Validate;
                GeneralFunctions.InsertNumberCell(sView, tbl2RowStart + i, col4, cellValue, validate, (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            }
            // Runs after both loops so the cell types of both tables are saved.
            GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
        }

        /// <summary>
        /// Calls CopyPaseTableToTable from table one to table two on the same sheet, with O to O as
        /// the only column mapping. V is passed as the key column on both sides, and N and C as
        /// further column arguments. It has no handler, so each caller decides whether errors are
        /// logged or passed on.
        /// </summary>
        public void CongTheoLoaiTien(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView sView = winFpSpread.Sheets[0];
            HTKKCMCTableInfo tbl1Info = ToKhaiInfo.SheetInfos[0].Tables[0];
            int tbl1RowStart = tbl1Info.Location.DataLocationTemplateRowStart;
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
            int outTyGia = HTKKFile.ColumnLettersToIndex("N");
            int outThanhTien = HTKKFile.ColumnLettersToIndex("O");
            int inMaTien = HTKKFile.ColumnLettersToIndex("V");
            int outCol = HTKKFile.ColumnLettersToIndex("C");

            int col4 = HTKKFile.ColumnLettersToIndex("O");
            // Maps source column to target column for the copy.
            Dictionary<int, int> listSToSTable = new Dictionary<int, int>();
            listSToSTable.Add(outThanhTien, outThanhTien);
            GeneralFunctions.CopyPaseTableToTable(sheetInfo.Tables[0], sheetInfo.Tables[1], sView, sView, listSToSTable, inMaTien, inMaTien, outTyGia, outCol, "", sheetInfo, -1, "", true);
        }
    }
}
