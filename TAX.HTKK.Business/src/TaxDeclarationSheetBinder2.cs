/*
 * Binds, refreshes and checks the three tables on the first sheet of a FarPoint spread form.
 * Amount cells in column O are rebuilt through GeneralFunctions.InsertNumberCell, passing "0" when
 * the row's currency code in column V is empty or "VND" and DEFAULT_LOAI_TIEN_KHAC otherwise.
 * PreBindData takes those amounts from the declaration model. CapNhatLaiCellType reads most of
 * them back from the sheet and then saves the sheet's cell types. AutoBindData_0 and Validate_0
 * share one year/month window that decides whether table 3 is shown and checked. Edits inside
 * table 1 and the F6 key both lead to CongTheoLoaiTien, and Validate_0 marks bad cells pink and
 * colours the sheet tab from a status level.
 */
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public class TaxDeclarationSheetBinder2
    {
        /// <summary>
        /// Last argument given to InsertNumberCell for rows whose currency code is neither empty
        /// nor "VND"; rows with an empty or "VND" code get "0" instead, and every caller in this
        /// class makes that choice the same way.
        /// </summary>
        private string DEFAULT_LOAI_TIEN_KHAC = "0,00";
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Column positions used against table 1 and table 3 (C, N, O, V, K). The code treats them
        /// as one-based: it subtracts 1 before indexing SheetView.Cells and passes them unchanged
        /// to GeneralFunctions helpers.
        /// </summary>
        private int col2_Tb1 = HTKKFile.ColumnLettersToIndex("C");
        private int col3_Tb1 = HTKKFile.ColumnLettersToIndex("N");
        private int col4_Tb1 = HTKKFile.ColumnLettersToIndex("O");
        private int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("V");
        private int colMaTm_Tb1 = HTKKFile.ColumnLettersToIndex("K");

        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // One try wraps all three tables, so an exception in one, for example a RowValue with
            // fewer entries than the index read, is logged and the tables after it are left
            // unbound.
            try
            {
                int col14 = HTKKFile.ColumnLettersToIndex("O");
                SheetView sheetView1 = winFpSpread.Sheets[0];

                // Tables 1 and 3 hold the amount at RowValue index 4 and the currency code at
                // index 6; table 2 uses indexes 2 and 3. The validation rule is taken from
                // RowsInfo.Cells at the same index as the amount.
                HTKKCMCTableInfo table1 = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowStart1 = table1.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < table1.RowsValues.Count; i++)
                {
                    var valueCell = table1.RowsValues[i].RowValue[4];
                    var maTienCell = table1.RowsValues[i].RowValue[6];
                    var validate1 = table1.RowsInfo.Cells[4].Validate;
                    // The row is passed one-based (rowStart1 + i) into column O, which is the same
                    // column as col4_Tb1.
                    GeneralFunctions.InsertNumberCell(sheetView1, rowStart1 + i, col14, valueCell, validate1, maTienCell == "" || maTienCell == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                HTKKCMCTableInfo table2 = ToKhaiInfo.SheetInfos[0].Tables[1];
                int rowStart2 = table2.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table2.RowsValues.Count; i++)
                {
                    var valueCell = table2.RowsValues[i].RowValue[2];
                    var maTienCell = table2.RowsValues[i].RowValue[3];
                    var validate1 = table2.RowsInfo.Cells[2].Validate;
                    GeneralFunctions.InsertNumberCell(sheetView1, rowStart2 + i, col14, valueCell, validate1, maTienCell == "" || maTienCell == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                HTKKCMCTableInfo table3 = ToKhaiInfo.SheetInfos[0].Tables[2];
                int rowStart3 = table3.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < table3.RowsValues.Count; i++)
                {
                    var valueCell = table3.RowsValues[i].RowValue[4];
                    var maTienCell = table3.RowsValues[i].RowValue[6];
                    var validate1 = table3.RowsInfo.Cells[4].Validate;
                    GeneralFunctions.InsertNumberCell(sheetView1, rowStart3 + i, col14, valueCell, validate1, maTienCell == "" || maTienCell == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Auto bind data
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                int col22 = HTKKFile.ColumnLettersToIndex("V");
                int col14 = HTKKFile.ColumnLettersToIndex("O");
                // Cell types are rebuilt before any rows are hidden; CapNhatLaiCellType has no try
                // of its own, so its exceptions land in this catch and the hiding below is
                // skipped.
                CapNhatLaiCellType(sView, ToKhaiInfo);

                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // Unparsable year or month become 0. Worked cases: 2023/11 hides table 3, 2023/12
                // and 2026/5 keep it, and 2027 or a year of 0 hides it. Validate_0 tests the same
                // window.
                if(nam < 2023 || nam > 2026 || (nam == 2023 && thang < 12))
                {
                    HTKKCMCTableInfo table1 = ToKhaiInfo.SheetInfos[0].Tables[2];
                    int rowStart1 = table1.Location.DataLocationTemplateRowStart;
                    // rowStart1 is one-based, so rowStart1 - 1 is the first data row in zero-based
                    // terms and rowStart1 - 3 lies two rows above it; with rowStart1 = 20, row
                    // index 17 and the data rows from index 19 are hidden.
                    sView.Rows[rowStart1 - 3].Visible = false;//hàng tiêu đề bảng
                    for (int i = 0; i < table1.RowsValues.Count; i++)
                    {
                        // Rows are only set invisible here; this method never sets Visible back to
                        // true.
                        sView.Rows[rowStart1 + i - 1].Visible = false;//các hàng dữ liệu
                    }
                }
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
                // While F5 is the recorded key, the whole handler is skipped, including the
                // duplicate check, the totals and the cell-type save.
                if (GeneralFunctions.KEY_PRESS == Keys.F5) return;
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo table1 = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowStart1 = table1.Location.DataLocationTemplateRowStart;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int col3 = HTKKFile.ColumnLettersToIndex("C");
                int col14 = HTKKFile.ColumnLettersToIndex("O");
                // iRow and iCol arrive one-based, matching the column fields, so 1 is subtracted
                // before each Cells access.
                if (iCol == col2_Tb1 || iCol == col3_Tb1)
                {
                    List<int> listCol = new List<int>();
                    listCol.Add(col2_Tb1);
                    listCol.Add(col3_Tb1);
                    List<string> listValue = new List<string>();
                    listValue.Add(sheetView.Cells[(int)iRow - 1, col2_Tb1 - 1].Text.Trim());
                    listValue.Add(sheetView.Cells[(int)iRow - 1, col3_Tb1 - 1].Text.Trim());
                    List<int> listIndex = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, table1, listCol, listValue);
                    // More than one match means the same C/N pair occurs in at least two rows of
                    // table 1; both cells of the edited row are marked with message E_24.
                    if (listIndex.Count > 1)
                    {
                        string msg = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_24"));
                        HTKKFile.SetNodeBackGroundPink(sheetView, (int)iRow - 1, col2_Tb1 - 1, msg, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, (int)iRow - 1, col3_Tb1 - 1, msg, 0);
                    }
                    else
                    {
                        // Only the edited row is cleared; another row that was its duplicate stays
                        // pink until it is edited itself or Validate_0 runs.
                        HTKKFile.RemoveValidate(sheetView, (int)iRow - 1, col2_Tb1 - 1, false);
                        HTKKFile.RemoveValidate(sheetView, (int)iRow - 1, col3_Tb1 - 1, false);
                    }
                }
                // After an edit in column N, the O cell is rebuilt from its current value, with
                // the argument chosen from the V code as everywhere else.
                if (iCol == col3_Tb1)
                {
                    string value14 = Convert.ToString(sheetView.Cells[(int)iRow - 1, col4_Tb1 - 1].Value).Trim();
                    string value3Ma = Convert.ToString(sheetView.Cells[(int)iRow - 1, col3Ma_Tb1 - 1].Value).Trim();
                    HTKKCMCValidate validate = table1.RowsInfo.Cells[4].Validate;
                    string MaLoaiTien = value3Ma == "" || value3Ma == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC;
                    GeneralFunctions.InsertNumberCell(sheetView, (int)iRow, col4_Tb1, value14, validate, MaLoaiTien);
                }
                // The range runs from rowStart1 through rowStart1 + Count, one-based; with
                // rowStart1 = 10 and 3 rows, edits in rows 10 to 13 trigger CongTheoLoaiTien.
                if (iRow >= rowStart1 && iRow <= rowStart1 + table1.RowsValues.Count)
                {
                    CongTheoLoaiTien(winFpSpread, ToKhaiInfo);
                }
                // Runs on every handled edit, after any cell types were rebuilt above.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Returns true whenever Validate_0 returns. Validation errors are shown as pink
        /// cells and through the tab colour, not through this return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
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
                int statusLevel = 0; //0: ok, 1: vàng, 2: hồng
                // TryGetValue leaves 0 when key 0 is absent. This method only ever raises the
                // level to 2, so level 1 (yellow) can only come from the caller, and levelWarning
                // is never written back.
                levelWarning.TryGetValue(0, out statusLevel);

                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table1 = sheetInfo.Tables[0];
                // Converted to zero-based here, so the loops below index Cells without a further
                // -1 on the row.
                int startRow = table1.Location.DataLocationTemplateRowStart - 1;
                // Message texts are looked up once by cell id from the sheet and reused for every
                // row.
                int[] arrIdCellErr = GeneralFunctions.ArrayCellId("E_22");
                string msgRequiredCell = HTKKFile.GetMessage(sheetView, arrIdCellErr);
                string msgEmmty = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_24"));
                string msgCheckFeature = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_25"));
                string msgMaTmNotFound = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_26"));
                string msgWarning_SoTienLonHonSoTienDauTu = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_27"));
                string msgWarning_ChiaHet115000 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_28"));

                // In this method col14 and col23 are the zero-based C and N columns, the same
                // cells as col2_Tb1 - 1 and col3_Tb1 - 1, not column O as col14 means elsewhere in
                // the class.
                int col14 = HTKKFile.ColumnLettersToIndex("C") - 1;
                int col23 = HTKKFile.ColumnLettersToIndex("N") - 1;
                int col36 = HTKKFile.ColumnLettersToIndex("AC") - 1;

                List<string> listMaTm = new List<string>();
                List<string> listMaTM_MaTT = new List<string>();
                // One entry per table-1 row holding K code, V currency and O amount; rowCount
                // advances with i, so every slot is filled.
                string[,] dataMaTm_MaTT_DL = new string[table1.RowsValues.Count, 3];
                int rowCount = 0;

                for (int i = 0; i < table1.RowsValues.Count; i++)
                {
                    // Earlier marks are cleared first so each run shows only the errors found now.
                    HTKKFile.RemoveValidate(sheetView, startRow + i, col14, false);
                    HTKKFile.RemoveValidate(sheetView, startRow + i, col23, false);
                    HTKKFile.RemoveValidate(sheetView, startRow + i, col2_Tb1 - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startRow + i, col3_Tb1 - 1, false);
                    var cell1 = sheetView.Cells[startRow + i, col14].Text;
                    var cell2 = sheetView.Cells[startRow + i, col23].Text;
                    var maTT = sheetView.Cells[startRow + i, col3Ma_Tb1 - 1].Text;
                    var value14 = sheetView.Cells[startRow + i, col4_Tb1 - 1].Value.ConvertToString();
                    var maTm = sheetView.Cells[startRow + i, colMaTm_Tb1 - 1].Text;
                    // Combined key "K~V", for example "A~USD", used to total table 1 amounts per
                    // code and currency.
                    var horizontalKey = maTm + "~" + maTT;
                    if (string.IsNullOrEmpty(cell1))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, col14, msgRequiredCell, 0);
                        statusLevel = 2;
                    }
                    if (string.IsNullOrEmpty(cell2))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, col23, msgRequiredCell, 0);
                        statusLevel = 2;
                    }

                    List<int> listCol = new List<int>();
                    listCol.Add(col2_Tb1);
                    listCol.Add(col3_Tb1);
                    List<string> listValue = new List<string>();
                    listValue.Add(sheetView.Cells[startRow + i, col2_Tb1 - 1].Text.Trim());
                    listValue.Add(sheetView.Cells[startRow + i, col3_Tb1 - 1].Text.Trim());
                    List<int> listIndex = GeneralFunctions.GetRowIndexInSViewByCompares(sheetView, table1, listCol, listValue);
                    // A duplicate C/N pair colours both cells but leaves statusLevel unchanged, so
                    // on its own it does not turn the tab pink.
                    if (listIndex.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, col2_Tb1 - 1, msgEmmty, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, col3_Tb1 - 1, msgEmmty, 0);
                    }

                    // Distinct K codes and K~V keys are kept for the table 3 checks below.
                    if (!listMaTm.Contains(maTm)) listMaTm.Add(maTm);
                    if (!listMaTM_MaTT.Contains(horizontalKey)) listMaTM_MaTT.Add(horizontalKey);
                    dataMaTm_MaTT_DL[rowCount, 0] = maTm;
                    dataMaTm_MaTT_DL[rowCount, 1] = maTT;
                    dataMaTm_MaTT_DL[rowCount, 2] = value14;
                    rowCount++;
                }

                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // Uses the same period window as AutoBindData_0. Outside that window the
                // table 3 checks and the per-code totals are skipped entirely, so hidden rows
                // raise no errors.
                if (nam < 2023 || nam > 2026 || (nam == 2023 && thang < 12)) 
                {
                }
                else 
                {
                    // Totals per distinct key. Rows (A, USD, 100), (A, USD, 50) and (A, VND, 30)
                    // give "A~USD" = 150 and "A~VND" = 30.
                    Dictionary<string, double> dictMaTm_MaTT_TongDL = new Dictionary<string, double>();
                    for (int i = 0; i < listMaTM_MaTT.Count; i++)
                    {
                        var keyCharacters = listMaTM_MaTT[i].Split('~');
                        Double sum = 0;
                        // A K or V value that itself contains '~' splits into more than two parts,
                        // and its total stays 0.
                        if (keyCharacters != null && keyCharacters.Length == 2)
                        {
                            for (int j = 0; j < dataMaTm_MaTT_DL.GetLength(0); j++)
                            {
                                if (keyCharacters[0] == dataMaTm_MaTT_DL[j, 0] && keyCharacters[1] == dataMaTm_MaTT_DL[j, 1])
                                {
                                    sum += ConvertHelpers.ConvertToDouble(dataMaTm_MaTT_DL[j, 2]);
                                }
                            }
                        }
                        dictMaTm_MaTT_TongDL.Add(listMaTM_MaTT[i], sum);
                    }

                    // The local named table2 is Tables[2], the third table, the same one
                    // AutoBindData_0 hides outside the period window.
                    HTKKCMCTableInfo table2 = sheetInfo.Tables[2];
                    int row2 = table2.Location.DataLocationTemplateRowStart - 1;
                    List<string> listMST = new List<string>();
                    for (int i = 0; i < table2.RowsValues.Count; i++)
                    {
                        // Marks on C, N and O of this table are cleared before the row is checked
                        // again.
                        HTKKFile.RemoveValidate(sheetView, row2 + i, col2_Tb1 - 1, false);
                        HTKKFile.RemoveValidate(sheetView, row2 + i, col3_Tb1 - 1, false);
                        HTKKFile.RemoveValidate(sheetView, row2 + i, col4_Tb1 - 1, false);
                        var cell1 = sheetView.Cells[row2 + i, col2_Tb1 - 1].Text; //Phần MST phần chính
                        var cell2 = sheetView.Cells[row2 + i, col3_Tb1 - 1].Text;//Phần MST phụ
                        var maTT = sheetView.Cells[row2 + i, col3Ma_Tb1 - 1].Text;//Mã tiền tệ
                        // col36 is the zero-based AC column, read only for the divisibility check
                        // below.
                        var code36Value = sheetView.Cells[row2 + i, col36].Text;
                        var maTm = sheetView.Cells[row2 + i, colMaTm_Tb1 - 1].Text;
                        var value14 = ConvertHelpers.ConvertToDouble(sheetView.Cells[row2 + i, col4_Tb1 - 1].Value);

                        // The C and N texts are joined into one key; a key seen in an earlier row
                        // marks both cells with E_25 and sets the level to pink.
                        string verticalKeyMST = cell1 + cell2;
                        if (!listMST.Contains(verticalKeyMST)) listMST.Add(verticalKeyMST);
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, row2 + i, col2_Tb1 - 1, msgCheckFeature, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, row2 + i, col3_Tb1 - 1, msgCheckFeature, 0);
                            statusLevel = 2;
                        }
                        // Exactly one of the two parts filled marks the empty one as required; two
                        // empty parts pass this check.
                        if (!string.IsNullOrEmpty(cell1) && string.IsNullOrEmpty(cell2))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, row2 + i, col3_Tb1 - 1, msgRequiredCell, 0);
                            statusLevel = 2;
                        }
                        if (string.IsNullOrEmpty(cell1) && !string.IsNullOrEmpty(cell2))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, row2 + i, col2_Tb1 - 1, msgRequiredCell, 0);
                            statusLevel = 2;
                        }
                        // Rows with an empty K code skip the code and amount checks below.
                        if (!string.IsNullOrEmpty(maTm)) //bỏ maTM rỗng
                        {
                            // The K code must appear somewhere in table 1's K column; otherwise
                            // column C is marked with E_26.
                            if (!listMaTm.Contains(maTm))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, row2 + i, col2_Tb1 - 1, msgMaTmNotFound, 0);
                                statusLevel = 2;
                            }
                            string keyTm_MaTT = maTm + "~" + maTT;
                            // The amount may not exceed the table 1 total for the same code and
                            // currency. With "A~USD" = 150, an amount of 200 is flagged, and 150
                            // passes.
                            if (dictMaTm_MaTT_TongDL.ContainsKey(keyTm_MaTT))
                            {
                                Double sumDL = dictMaTm_MaTT_TongDL[keyTm_MaTT];
                                if (value14 > sumDL)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, row2 + i, col4_Tb1 - 1, msgWarning_SoTienLonHonSoTienDauTu, 0);
                                    statusLevel = 2;
                                }
                            }
                            else
                            {
                                // A code/currency pair with no table 1 rows is flagged with the
                                // same message, whatever the amount, even 0.
                                HTKKFile.SetNodeBackGroundPink(sheetView, row2 + i, col4_Tb1 - 1, msgWarning_SoTienLonHonSoTienDauTu, 0);
                                statusLevel = 2;
                            }
                        }

                        //Chia hết 115 000
                        if (code36Value == "63012853" && maTT == "VND")
                        {
                            // Applies only when AC holds this exact code and V is "VND". Example:
                            // 230000 passes (2 × 115000), while 200000 leaves 85000 and is
                            // flagged.
                            if (value14 % 115000 != 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, row2 + i, col4_Tb1 - 1, msgWarning_ChiaHet115000, 0);
                                statusLevel = 2;
                            }
                        }
                    }
                }
                // The tab shows the final level: 2 pink, 1 yellow, anything else white.
                if (statusLevel == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (statusLevel == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #region Cong don
        /// <summary>
        /// Cong don
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The totals are rebuilt only when the recorded key is F6; the method returns true
            // either way.
            if (GeneralFunctions.KEY_PRESS == Keys.F6)
            {
                CongTheoLoaiTien(winFpSpread, ToKhaiInfo);
            }
            return true;
        }
        #endregion
        #region Refresh
        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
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
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // After an XML import, amount cell types are rebuilt from what now sits on the sheet
            // and then saved; exceptions from CapNhatLaiCellType are not caught here.
            CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
        }
        #endregion
        /// <summary>
        /// Cap nhat CellType khi luu file, mo file nhieu lan
        /// </summary>
        public void CapNhatLaiCellType(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int col22 = HTKKFile.ColumnLettersToIndex("V");
            int col14 = HTKKFile.ColumnLettersToIndex("O");

            // Tables 1 and 3 read amount and currency back from the sheet, so values already on it
            // are kept. Table 2 takes its amount from the model but its currency from the sheet.
            HTKKCMCTableInfo table1 = ToKhaiInfo.SheetInfos[0].Tables[0];
            int rowStart1 = table1.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table1.RowsValues.Count; i++)
            {
                // Cells is zero-based, so both the one-based row start and the column positions
                // drop by 1 here; InsertNumberCell gets them one-based.
                var valueCell = sView.Cells[rowStart1 + i - 1, col14 - 1].Value.ConvertToString();
                var maTienCell = sView.Cells[rowStart1 + i - 1, col22 - 1].Value.ConvertToString();
                var validate1 = table1.RowsInfo.Cells[4].Validate;
                string MaLoaiTien = maTienCell == "" || maTienCell == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC;
                GeneralFunctions.InsertNumberCell(sView, rowStart1 + i, col14, valueCell.ToString(), validate1, MaLoaiTien);
            }
            HTKKCMCTableInfo table2 = ToKhaiInfo.SheetInfos[0].Tables[1];
            int rowStart2 = table2.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table2.RowsValues.Count; i++)
            {
                // Table 2's amount comes from RowValue index 2, as in PreBindData.
                var valueCell = table2.RowsValues[i].RowValue[2];
                var maTienCell = sView.Cells[rowStart2 + i - 1, col22 - 1].Value.ConvertToString();
                var validate2 = table2.RowsInfo.Cells[2].Validate;
                GeneralFunctions.InsertNumberCell(sView, rowStart2 + i, col14, valueCell, validate2, maTienCell == "" || maTienCell == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            }

            HTKKCMCTableInfo table3 = ToKhaiInfo.SheetInfos[0].Tables[2];
            int rowStart3 = table3.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < table3.RowsValues.Count; i++)
            {
                var valueCell = sView.Cells[rowStart3 + i - 1, col14 - 1].Value.ConvertToString();
                var maTienCell = sView.Cells[rowStart3 + i - 1, col22 - 1].Value.ConvertToString();
                var validate1 = table3.RowsInfo.Cells[4].Validate;
                string MaLoaiTien = maTienCell == "" || maTienCell == "VND" ? "0" : DEFAULT_LOAI_TIEN_KHAC;
                GeneralFunctions.InsertNumberCell(sView, rowStart3 + i, col14, valueCell.ToString(), validate1, MaLoaiTien);
            }
            // Saves the rebuilt cell types for the first sheet after all three tables are done, so
            // a later open or save finds them.
            GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
        }
        /// <summary>
        /// Called from CellChange_0 for edits inside table 1 and from UpdateFormula_0 on F6; it
        /// works on the first sheet only.
        /// </summary>
        public void CongTheoLoaiTien(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView sheetView = winFpSpread.Sheets[0];

            HTKKCMCTableInfo table1 = ToKhaiInfo.SheetInfos[0].Tables[0];
            int rowStart1 = table1.Location.DataLocationTemplateRowStart;
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

            int cot_FomulaValue = HTKKFile.ColumnLettersToIndex("N");
            int cot_TienTe = HTKKFile.ColumnLettersToIndex("O");
            int cot_MaTienTe = HTKKFile.ColumnLettersToIndex("V");
            int col3 = HTKKFile.ColumnLettersToIndex("C");
            int col14 = HTKKFile.ColumnLettersToIndex("O");
            // Column map handed to the helper, with column O as both key and value.
            Dictionary<int, int> listCol = new Dictionary<int, int>();
            listCol.Add(cot_TienTe, cot_TienTe);
            // Table 1 is the source and table 2 the target on the same sheet, with column V given
            // as the currency column for both and columns N and C as further column arguments.
            GeneralFunctions.CopyPaseTableToTable(sheetInfo.Tables[0], sheetInfo.Tables[1], sheetView, sheetView, listCol, cot_MaTienTe, cot_MaTienTe, cot_FomulaValue, col3, "", sheetInfo, -1, "", true);
        }
    }
}
