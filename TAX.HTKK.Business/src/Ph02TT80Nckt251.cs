/*
 * Formats, totals and checks a sheet holding two tables: detail rows in table 1 and summary rows
 * in table 2, both on sheet 0. PreBindData and CapNhatLaiCellType give the amount columns a number
 * cell type chosen by each row's currency code. PreBindData reads the codes from the stored row
 * values, and CapNhatLaiCellType reads them from what the sheet currently shows. AutoBindData_0
 * keeps the declaration object in _ToKhaiInfo, which CellChange_0, ClearData_0 and Refresh_0 later
 * pass to TongTheoLoaiTien to rebuild table 2 from table 1. Validate_0 marks duplicate or
 * incomplete detail rows pink and colours the sheet tab.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class Ph02TT80Nckt251
    {
        /// <summary>
        /// Pattern passed to InsertNumberCell for any currency code other than empty or "VND";
        /// those two get "0".
        /// </summary>
        string DEFAULT_LOAI_TIEN_KHAC = "0,00";

        /// <summary>
        /// Column numbers are one-based: every direct Cells access subtracts 1, while
        /// InsertNumberCell receives them unchanged together with one-based row numbers. AH holds
        /// the currency code that picks the pattern, and AE is the source that CellChange_0 copies
        /// into S.
        /// </summary>
        int col2_Tb1 = HTKKFile.ColumnLettersToIndex("C");
        int col3_Tb1 = HTKKFile.ColumnLettersToIndex("J");
        int col4_Tb1 = HTKKFile.ColumnLettersToIndex("L");
        int col5_Tb1 = HTKKFile.ColumnLettersToIndex("M");
        int col6_Tb1 = HTKKFile.ColumnLettersToIndex("P");
        int col7_Tb1 = HTKKFile.ColumnLettersToIndex("S");
        int col8_Tb1 = HTKKFile.ColumnLettersToIndex("V");
        int col9_Tb1 = HTKKFile.ColumnLettersToIndex("AB");
        int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("AH");
        int col7Formula_Tb1 = HTKKFile.ColumnLettersToIndex("AE");

        /// <summary>
        /// Table 2 shares column AH with table 1; AH and column C are both handed to
        /// CopyPaseTableToTable in TongTheoLoaiTien.
        /// </summary>
        int colMaTien_Tb2 = HTKKFile.ColumnLettersToIndex("AH");
        int colTien_Tb2 = HTKKFile.ColumnLettersToIndex("C");

        /// <summary>
        /// Set only by AutoBindData_0 and null until then; ClearData_0, Refresh_0 and CellChange_0
        /// read it for the totals rebuild.
        /// </summary>
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// Sheet row is template start plus index, one-based as InsertNumberCell takes it. Example:
        /// a row whose field 11 is "USD" gets "0,00" in L, P, S, V and AB, while "" or "VND" gets
        /// "0".
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo tb1 = ToKhaiInfo.SheetInfos[0].Tables[0];
                int startRowData = tb1.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tb1.RowsValues.Count; i++)
                {
                    var value_col4 = tb1.RowsValues[i].RowValue[4];
                    var value_col6 = tb1.RowsValues[i].RowValue[6];
                    var value_col7 = tb1.RowsValues[i].RowValue[7];
                    var value_col8 = tb1.RowsValues[i].RowValue[8];
                    var value_col9 = tb1.RowsValues[i].RowValue[9];
                    // Field 11 of a detail row holds the currency code that picks the pattern for
                    // all five amount columns of that row.
                    var loaiTien = tb1.RowsValues[i].RowValue[11];
                    HTKKCMCValidate col4Valid = tb1.RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate col6Valid = tb1.RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate col7Valid = tb1.RowsInfo.Cells[7].Validate;
                    HTKKCMCValidate col8Valid = tb1.RowsInfo.Cells[8].Validate;
                    HTKKCMCValidate col9Valid = tb1.RowsInfo.Cells[9].Validate;
                    GeneralFunctions.InsertNumberCell(sView, startRowData + i, col4_Tb1, value_col4, col4Valid, (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, startRowData + i, col6_Tb1, value_col6, col6Valid, (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, startRowData + i, col7_Tb1, value_col7, col7Valid, (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, startRowData + i, col8_Tb1, value_col8, col8Valid, (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, startRowData + i, col9_Tb1, value_col9, col9Valid, (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                // Only the amount of a summary row, field 2, is formatted, and it goes into column
                // AB, the same column as table 1's last amount.
                HTKKCMCTableInfo tb2 = ToKhaiInfo.SheetInfos[0].Tables[1];
                int trowStart = tb2.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tb2.RowsValues.Count; i++)
                {
                    var value_col9 = tb2.RowsValues[i].RowValue[2];
                    // The currency for each summary row is read from the summary row itself,
                    // field 3.
                    var loaiTien = tb2.RowsValues[i].RowValue[3];
                    HTKKCMCValidate col9Valid = tb2.RowsInfo.Cells[2].Validate;
                    GeneralFunctions.InsertNumberCell(sView, trowStart + i, col9_Tb1, value_col9, col9Valid, (loaiTien == "" || loaiTien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Must run before CellChange_0, ClearData_0 or Refresh_0, because it stores
        /// ToKhaiInfo for them.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Stored first, so it is set even when a later step throws and the exception is
                // only logged.
                _ToKhaiInfo = ToKhaiInfo;
                this.CapNhatLaiCellType(sView, ToKhaiInfo);

                // ArrayCellId yields the column at index 0 and the row at index 1, as the Cells
                // indexing below shows.
                int[] cellId = GeneralFunctions.ArrayCellId("D_36");
                int[] cellMa = GeneralFunctions.ArrayCellId("E_36");

                // When MaQuyetToan is null or empty both cells are left as they are, keeping any
                // earlier text.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellId[1], cellId[0]].Text = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMa[1], cellMa[0]].Text = PeriodInfo.MaQuyetToan;
                }
            }
            catch (Exception e) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e); }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                // iCol is compared with the one-based fields and iRow is lowered by 1 before
                // indexing, so both arrive one-based. An edit in L or M copies the value now in AE
                // of the same row into S.
                if (iCol == col4_Tb1 || iCol == col5_Tb1)
                {
                    sView.Cells[(int)(iRow - 1), col7_Tb1 - 1].Value = sView.Cells[(int)(iRow - 1), col7Formula_Tb1 - 1].Value;
                }

                // Totals are rebuilt from the instance captured in AutoBindData_0, not from the
                // ToKhaiInfo argument; if AutoBindData_0 has not run, _ToKhaiInfo is null and the
                // exception is only logged.
                this.TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);

                // Runs after the rebuild so the formatting reads the sheet as the rebuild left it;
                // this pass uses the argument, not _ToKhaiInfo.
                CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);

                GeneralFunctions.fpSpReindexingTableTemplate(sView, sheetInfo.Tables[0]);

                // Cell types are saved last, after table 1 is reindexed, so the saved state
                // includes every earlier change made by this handler.
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception e) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e); }
        }

        /// <summary>
        /// Returns true whenever Validate_0 returns; Validate_0 logs its own exceptions, so
        /// problems show only as cell and tab colours, not in the return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception e) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e); throw e; }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Starts at the caller's level for key 0, or 0 when the key is missing; any faulty
                // row raises it to 2, and it is never written back into levelWarning. Example:
                // {0:1} with no faulty rows leaves 1 and a yellow tab; one empty C cell gives 2
                // and pink.
                int lever = 0;
                levelWarning.TryGetValue(0, out lever);

                string sMaDTNP = "";
                string sMaTien = "";
                string sisValid = "";
                
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbInfo = sheetInfo.Tables[0];
                // Zero-based row of the first detail row, used directly as a Cells index.
                int iRowStart = tbInfo.Location.DataLocationTemplateRowStart - 1;
                int[] msgDTNP = GeneralFunctions.ArrayCellId("E_22");
                string msgDTNP_Dupli = HTKKFile.GetMessage(sView, msgDTNP);
                string msgMaSYNEVEL_Empty = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string msgMaTien_Empty = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));

                List<string> listMessage = new List<string>();

                for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                {
                    // Earlier marks on C, J and M are removed first, so a row corrected since the
                    // last run loses its pink state.
                    HTKKFile.RemoveValidate(sView, iRowStart + i, col2_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sView, iRowStart + i, col3_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sView, iRowStart + i, col5_Tb1 - 1, false);
                    sMaDTNP = sView.Cells[iRowStart + i, col2_Tb1 - 1].Text;
                    sMaTien = sView.Cells[iRowStart + i, col3_Tb1 - 1].Text;
                    sisValid = sView.Cells[iRowStart + i, col5_Tb1 - 1].Text;
                    string matien = sView.Cells[iRowStart + i, col3Ma_Tb1 - 1].Text;

                    // Rows are compared by the joined text of C, J and M. The first row with a
                    // given combination is kept and each later one is marked with the E_24
                    // message. Example: rows 1 and 3 both joining to "AUSDx" mark only row 3.
                    string Message = sMaDTNP + sMaTien + sisValid;
                    if (!listMessage.Contains(Message))
                    {
                        listMessage.Add(Message);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, col2_Tb1 - 1, msgMaSYNEVEL_Empty, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, col3_Tb1 - 1, msgMaSYNEVEL_Empty, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, col5_Tb1 - 1, msgMaSYNEVEL_Empty, 0);
                        lever = 2;
                    }

                    // Empty C or J is marked with the E_22 message; a cell already marked as a
                    // duplicate can be marked again here.
                    if (string.IsNullOrEmpty(sMaDTNP))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, col2_Tb1 - 1, msgDTNP_Dupli, 0);
                        lever = 2;
                    }
                    if (string.IsNullOrEmpty(sMaTien))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, col3_Tb1 - 1, msgDTNP_Dupli, 0);
                        lever = 2;
                    }
                    // J has text but AH, the row's currency code, is empty: J is marked with the
                    // E_25 message.
                    if (!string.IsNullOrEmpty(sMaTien) && string.IsNullOrEmpty(matien))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, col3_Tb1 - 1, msgMaTien_Empty, 0);
                        lever = 2;
                    }
                }

                if (lever == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (lever == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception e) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e); }
        }

        /// <summary>
        /// Uses the argument rather than _ToKhaiInfo, so unlike ClearData_0 and Refresh_0 it does
        /// not depend on AutoBindData_0 having run. It returns true regardless, since
        /// TongTheoLoaiTien logs its own failures.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            this.TongTheoLoaiTien(winFpSpread, ToKhaiInfo);
            return true;
        }

        /// <summary>
        /// The ToKhaiInfo argument is not read; table 2 is rebuilt from the instance stored by
        /// AutoBindData_0.
        /// </summary>
        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                this.TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);
            }
            catch (Exception e) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e); }
        }

        /// <summary>
        /// actionType is not read; every call rebuilds table 2 from _ToKhaiInfo.
        /// </summary>
        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.TongTheoLoaiTien(winFpSpread, _ToKhaiInfo);

            }
            catch (Exception e) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e); }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Reapplies number patterns after an XML import so they follow the currency codes the
            // import left in AH.
            this.CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
        }

        public void TongTheoLoaiTien(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];

                // The map holds one entry, AB to AB, the only amount column handed to the helper.
                Dictionary<int, int> f_D_FormulaCols = new Dictionary<int, int>();
                f_D_FormulaCols.Add(col9_Tb1, col9_Tb1);

                // Table 1 is the source and table 2 the target on the same sheet; the helper also
                // receives AH of both tables, column J of table 1 and column C of table 2.
                GeneralFunctions.CopyPaseTableToTable(sheetInfo.Tables[0], sheetInfo.Tables[1], sView, sView, f_D_FormulaCols,
                    col3Ma_Tb1, colMaTien_Tb2, col3_Tb1, colTien_Tb2, "", sheetInfo, -1, "", true);
            }
            catch (Exception e) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e); }
        }

        /// <summary>
        /// Same formatting as PreBindData, but amounts and currency codes are read from the sheet
        /// as it stands, so patterns follow edits in AH. Example: a row whose AH now reads "EUR"
        /// gets "0,00" in L, P, S, V and AB.
        /// </summary>
        public void CapNhatLaiCellType(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                HTKKCMCTableInfo tb1 = ToKhaiInfo.SheetInfos[0].Tables[0];
                int startRowData = tb1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tb1.RowsValues.Count; i++)
                {
                    // A null cell Value is read as an empty string.
                    var value_col4 = Convert.ToString(sView.Cells[(startRowData + i) - 1, col4_Tb1 - 1].Value).Trim();
                    var value_col6 = Convert.ToString(sView.Cells[(startRowData + i) - 1, col6_Tb1 - 1].Value).Trim();
                    var value_col7 = Convert.ToString(sView.Cells[(startRowData + i) - 1, col7_Tb1 - 1].Value).Trim();
                    var value_col8 = Convert.ToString(sView.Cells[(startRowData + i) - 1, col8_Tb1 - 1].Value).Trim();
                    var value_col9 = Convert.ToString(sView.Cells[(startRowData + i) - 1, col9_Tb1 - 1].Value).Trim();
                    var matien = Convert.ToString(sView.Cells[(startRowData + i) - 1, col3Ma_Tb1 - 1].Value).Trim();
                    HTKKCMCValidate col4Valid = tb1.RowsInfo.Cells[4].Validate;
                    HTKKCMCValidate col6Valid = tb1.RowsInfo.Cells[6].Validate;
                    HTKKCMCValidate col7Valid = tb1.RowsInfo.Cells[7].Validate;
                    HTKKCMCValidate col8Valid = tb1.RowsInfo.Cells[8].Validate;
                    HTKKCMCValidate col9Valid = tb1.RowsInfo.Cells[9].Validate;
                    GeneralFunctions.InsertNumberCell(sView, startRowData + i, col4_Tb1, value_col4, col4Valid, (matien == "" || matien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, startRowData + i, col6_Tb1, value_col6, col6Valid, (matien == "" || matien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, startRowData + i, col7_Tb1, value_col7, col7Valid, (matien == "" || matien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, startRowData + i, col8_Tb1, value_col8, col8Valid, (matien == "" || matien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    GeneralFunctions.InsertNumberCell(sView, startRowData + i, col9_Tb1, value_col9, col9Valid, (matien == "" || matien == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                HTKKCMCTableInfo tb2 = ToKhaiInfo.SheetInfos[0].Tables[1];
                int trowStart = tb2.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < tb2.RowsValues.Count; i++)
                {
                    // The amount is read from the summary row being formatted.
                    var value_col9 = sView.Cells[(trowStart + i) - 1, col9_Tb1 - 1].Value.ToString().Trim();
                    // A summary row whose AH value is null keeps its current cell type; an empty
                    // or "VND" code gets "0".
                    var matien = sView.Cells[(trowStart + i) - 1, col3Ma_Tb1 - 1].Value;
                    if(matien != null)
                    {
                        HTKKCMCValidate col9Valid = tb2.RowsInfo.Cells[2].Validate;
                        GeneralFunctions.InsertNumberCell(sView, trowStart + i, col9_Tb1, value_col9, col9Valid, (matien.ToString().Trim() == "" || matien.ToString().Trim() == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                    }
                }
                // Persists the cell types just applied to both tables of sheet 0.
                GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception e) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e); }
        }
    }
}
