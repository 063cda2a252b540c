/*
 * Binds number cells on the first sheet of a declaration and checks its three tables, whose rows
 * are located from each table's one-based template start row in the HTKKCMCToKhaiInfo. PreBindData
 * and CapNhatLaiCellType write column O of every table row as a number cell whose default depends
 * on the row's currency code. PreBindData reads the model values, while CapNhatLaiCellType mostly
 * reads what the sheet holds, and AutoBindData_0 and FinishImportXML both run it. CellChange_0
 * reacts to one edited cell by flagging duplicate C+N pairs, rebuilding the O cell, calling
 * CongTheoLoaiTien and saving cell types. Validate_0, reached through isValidDuLieuTK, re-checks
 * tables 0 and 2, marks cells pink with messages and colours the sheet tab from the resulting
 * warning level.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using FarPointSpread = FarPoint.Win.Spread.SheetView;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;

namespace TAX.HTKK.Business
{
    public class DeclarationSheetBinder4
    {
        /// <summary>
        /// Passed to InsertNumberCell as the default whenever a row's currency code is neither
        /// blank nor "VND"; those two cases get "0" instead.
        /// </summary>
        private string DEFAULT_LOAI_TIEN_KHAC = "0,00";
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Column positions shared by the table 0 and table 2 code. Every Cells access subtracts
        /// one from them, while InsertNumberCell and the iCol of CellChange_0 take them unchanged,
        /// so they are one-based.
        /// </summary>
        private int col2_Tb1 = HTKKFile.ColumnLettersToIndex("C");
        private int col3_Tb1 = HTKKFile.ColumnLettersToIndex("N");
        private int col4_Tb1 = HTKKFile.ColumnLettersToIndex("O");
        private int col3Ma_Tb1 = HTKKFile.ColumnLettersToIndex("V");
        private int colMaTm_Tb1 = HTKKFile.ColumnLettersToIndex("K");

        /// <summary>
        /// Fills column O of all three tables from the model rather than the sheet, one number cell
        /// per stored row.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int colLoaiTien = HTKKFile.ColumnLettersToIndex("O");
                SheetView fpsView = winFpSpread.Sheets[0];

                HTKKCMCTableInfo AutoTable = ToKhaiInfo.SheetInfos[0].Tables[0];
                int dAutoTableRowStart = AutoTable.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < AutoTable.RowsValues.Count; i++)
                {
                    // Tables 0 and 2 keep the amount at value index 4 and the currency code at
                    // index 6; table 1 uses indexes 2 and 3 below.
                    string value = AutoTable.RowsValues[i].RowValue[4];
                    string value1 = AutoTable.RowsValues[i].RowValue[6];
                    HTKKCMCValidate val = AutoTable.RowsInfo.Cells[4].Validate;
                    // Row and column are passed one-based. The currency picks the default: "" or
                    // "VND" gives "0", and for example "USD" gives DEFAULT_LOAI_TIEN_KHAC.
                    GeneralFunctions.InsertNumberCell(fpsView, dAutoTableRowStart + i, colLoaiTien, value, val, (value1 == "" || value1 == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                HTKKCMCTableInfo AutoTable1 = ToKhaiInfo.SheetInfos[0].Tables[1];
                int dAutoTableRowStart1 = AutoTable1.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < AutoTable1.RowsValues.Count; i++)
                {
                    string value = AutoTable1.RowsValues[i].RowValue[2];
                    string value1 = AutoTable1.RowsValues[i].RowValue[3];
                    HTKKCMCValidate val = AutoTable1.RowsInfo.Cells[2].Validate;
                    GeneralFunctions.InsertNumberCell(fpsView, dAutoTableRowStart1 + i, colLoaiTien, value, val, (value1 == "" || value1 == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

                HTKKCMCTableInfo AutoTable2 = ToKhaiInfo.SheetInfos[0].Tables[2];
                int dAutoTableRowStart2 = AutoTable2.Location.DataLocationTemplateRowStart;
                for (int i = 0; i < AutoTable2.RowsValues.Count; i++)
                {
                    string value = AutoTable2.RowsValues[i].RowValue[4];
                    string value1 = AutoTable2.RowsValues[i].RowValue[6];
                    HTKKCMCValidate val = AutoTable2.RowsInfo.Cells[4].Validate;
                    GeneralFunctions.InsertNumberCell(fpsView, dAutoTableRowStart2 + i, colLoaiTien, value, val, (value1 == "" || value1 == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
                }

            }
            catch (Exception ex)
            {
                // A failure is only logged, so the tables after the failing one stay unbound and
                // the caller is not told.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Rebuilds column O from the sheet, then hides table 2 for periods outside the range
        /// checked below.
        /// </summary>
        public void AutoBindData_0(FarPointSpread sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                int colLoaiTien = HTKKFile.ColumnLettersToIndex("V");
                int colLoaiTienFix = HTKKFile.ColumnLettersToIndex("O");
                // Runs before any rows are hidden; if it throws, the catch below logs it and the
                // hiding step is skipped.
                CapNhatLaiCellType(sView, ToKhaiInfo);
                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);

                // The table is shown for 12/2023 through 12/2026. For example, 11/2023 and any
                // month of 2027 are hidden, while 12/2023 and 6/2026 are shown. An unparsable
                // month becomes 0, so a 2023 period with a bad month is hidden. The same condition
                // gates the Tables[2] checks in Validate_0, so both places must change
                // together.
                if (nam < 2023 || nam > 2026 || (nam == 2023 && thang < 12))
                {
                    HTKKCMCTableInfo Tb3 = ToKhaiInfo.SheetInfos[0].Tables[2];
                    int dTbRowStart = Tb3.Location.DataLocationTemplateRowStart;
                    // Rows is zero-based and the template start one-based, so dTbRowStart - 1 is
                    // the first data row and dTbRowStart - 3 is two rows above it. With a start of
                    // 20, index 17 and data indexes 19 onward are hidden.
                    sView.Rows[dTbRowStart - 3].Visible = false;
                    for (int i = 0; i < Tb3.RowsValues.Count; i++)
                    {
                        sView.Rows[dTbRowStart + i - 1].Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);

            }
        }

        /// <summary>
        /// Handles one edited cell; iRow and iCol are one-based, as the "- 1" on every Cells access
        /// shows.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // With F5 as the last key, none of the checks, the recomputation or the cell-type
                // save below runs.
                if (GeneralFunctions.KEY_PRESS == Keys.F5)
                {
                    return;
                }

                SheetView fpsView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo AutoTable = ToKhaiInfo.SheetInfos[0].Tables[0];
                int dAutoTableRowStart = AutoTable.Location.DataLocationTemplateRowStart;
                HTKKCMCSheetInfo dBaseSheetInfo = ToKhaiInfo.SheetInfos[0];
                int colLoaiTienTm = HTKKFile.ColumnLettersToIndex("C");
                int colLoaiTien = HTKKFile.ColumnLettersToIndex("O");

                if (iCol == col2_Tb1 || iCol == col3_Tb1)
                {
                    List<int> colsStruct = new List<int>();
                    colsStruct.Add(col2_Tb1);
                    colsStruct.Add(col3_Tb1);
                    List<string> itemsString = new List<string>();
                    itemsString.Add(fpsView.Cells[(int)iRow - 1, (col2_Tb1 - 1)].Text.Trim());
                    itemsString.Add(fpsView.Cells[(int)iRow - 1, (col3_Tb1 - 1)].Text.Trim());
                    // The edited row's trimmed C and N texts form the pair. A count above one
                    // means another row of table 0 holds the same pair, for example two rows both
                    // with C "X" and N "Y".
                    List<int> indexRepeated = GeneralFunctions.GetRowIndexInSViewByCompares(fpsView, AutoTable, colsStruct, itemsString);

                    // Only the edited row is marked or cleared here; the other row of a pair keeps
                    // its state until it is edited itself or Validate_0 runs.
                    if (indexRepeated.Count > 1)
                    {
                        string message = HTKKFile.GetMessage(fpsView, GeneralFunctions.ArrayCellId("E_24"));
                        HTKKFile.SetNodeBackGroundPink(fpsView, (int)iRow - 1, (col2_Tb1 - 1), message);
                        HTKKFile.SetNodeBackGroundPink(fpsView, (int)iRow - 1, (col3_Tb1 - 1), message);
                    }
                    else
                    {
                        // remove error
                        HTKKFile.RemoveValidate(fpsView, (int)iRow - 1, (col2_Tb1 - 1));
                        HTKKFile.RemoveValidate(fpsView, (int)iRow - 1, (col3_Tb1 - 1));
                    }
                }

                // Editing N re-creates the O cell of the same row with its current value, choosing
                // the default from the code in V as elsewhere.
                if (iCol == col3_Tb1)
                {
                    string value = Convert.ToString(fpsView.Cells[(int)iRow - 1, (col4_Tb1 - 1)].Value).Trim();
                    string value1 = Convert.ToString(fpsView.Cells[(int)iRow - 1, (col3Ma_Tb1 - 1)].Value).Trim();
                    HTKKCMCValidate val = AutoTable.RowsInfo.Cells[4].Validate;
                    string defaultString = (value1 == "" || value1 == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC;
                    GeneralFunctions.InsertNumberCell(fpsView, (int)iRow, col4_Tb1, value, val, defaultString);
                }

                // The upper bound is inclusive: with a start of 10 and 3 rows, edits on rows 10
                // through 13 trigger CongTheoLoaiTien.
                if (iRow >= dAutoTableRowStart && iRow <= (dAutoTableRowStart + AutoTable.RowsValues.Count))
                {
                    CongTheoLoaiTien(winFpSpread, ToKhaiInfo);
                }

                // Saves the sheet's cell types after the O cell may have been replaced and
                // CongTheoLoaiTien has run.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true whenever Validate_0 returns, whatever it marked, because Validate_0 logs
        /// its own exceptions; findings show only as pink cells and the tab colour. The catch here
        /// logs and then rethrows.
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
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Re-checks every row of table 0 and, for the in-range periods, every row of table 2, then
        /// colours the first tab.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int warningLevelPreview = 0;
                // TryGetValue leaves 0 when key 0 is absent. The level stays local and is shown
                // only through the tab colour; the dictionary is not written.
                levelWarning.TryGetValue(0, out warningLevelPreview);

                SheetView fpsView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo dBaseSheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo Tb1 = dBaseSheetInfo.Tables[0];
                // Made zero-based here, so the loop indexes Cells with dTb1RowStart + i directly.
                int dTb1RowStart = Tb1.Location.DataLocationTemplateRowStart - 1;
                int[] magn = GeneralFunctions.ArrayCellId("E_22");
                string messageTb1Dup = HTKKFile.GetMessage(fpsView, magn);
                string messageTb1Dup_dm = HTKKFile.GetMessage(fpsView, GeneralFunctions.ArrayCellId("E_24"));
                string messageTb1Dup_maNn = HTKKFile.GetMessage(fpsView, GeneralFunctions.ArrayCellId("E_25"));
                string messageTb1Dup_maTm = HTKKFile.GetMessage(fpsView, GeneralFunctions.ArrayCellId("E_26"));
                string messageTb1Dup_maNd = HTKKFile.GetMessage(fpsView, GeneralFunctions.ArrayCellId("E_27"));
                string messageTb1Dup_maNdErr = HTKKFile.GetMessage(fpsView, GeneralFunctions.ArrayCellId("E_28"));

                int tb1Col2Index = (HTKKFile.ColumnLettersToIndex("C") - 1);
                int tb1Col3Index = (HTKKFile.ColumnLettersToIndex("N") - 1);
                // Column AC, read only for table 2 rows.
                int tb1TTHieuCntcIndex = (HTKKFile.ColumnLettersToIndex("AC") - 1);
                // Distinct K codes of table 0, and distinct "K~V" pairs, both in first-seen order.
                List<string> dicMatm = new List<string>();
                List<string> dicMatmMaNt = new List<string>();
                // One entry per table 0 row, holding the K code, the V code and the O value as
                // text, used to build the per-pair sums.
                string[,] dataTb1 = new string[Tb1.RowsValues.Count, 3];

                for (int i = 0; i < Tb1.RowsValues.Count; i++)
                {
                    // Old marks are cleared first, so a cell ends up pink only if this run finds a
                    // problem in it.
                    HTKKFile.RemoveValidate(fpsView, (dTb1RowStart + i), tb1Col2Index);
                    HTKKFile.RemoveValidate(fpsView, (dTb1RowStart + i), tb1Col3Index);
                    HTKKFile.RemoveValidate(fpsView, (dTb1RowStart + i), (col2_Tb1 - 1));
                    HTKKFile.RemoveValidate(fpsView, (dTb1RowStart + i), (col3_Tb1 - 1));

                    string colTb1_Col2 = fpsView.Cells[(dTb1RowStart + i), tb1Col2Index].Text;
                    string colTb1_Col3 = fpsView.Cells[(dTb1RowStart + i), tb1Col3Index].Text;
                    string colTb1_Col3Ma = fpsView.Cells[(dTb1RowStart + i), (col3Ma_Tb1 - 1)].Text;
                    string colTb1_Col4 = ConvertHelpers.ConvertToString(fpsView.Cells[(dTb1RowStart + i), (col4_Tb1 - 1)].Value);
                    string colTb2_MaTm = fpsView.Cells[(dTb1RowStart + i), (colMaTm_Tb1 - 1)].Text;
                    string colTb1_MaTmMaNt = colTb2_MaTm + "~" + colTb1_Col3Ma;

                    // 1. Check blank
                    if (string.IsNullOrEmpty(colTb1_Col2))
                    {
                        // A blank C or N gets message E_22 and raises the level to 2.
                        HTKKFile.SetNodeBackGroundPink(fpsView, (dTb1RowStart + i), tb1Col2Index, messageTb1Dup);
                        warningLevelPreview = 2;
                    }
                    if (string.IsNullOrEmpty(colTb1_Col3))
                    {
                        HTKKFile.SetNodeBackGroundPink(fpsView, (dTb1RowStart + i), tb1Col3Index, messageTb1Dup);
                        warningLevelPreview = 2;
                    }

                    // 2. check dup
                    List<int> colsStruct = new List<int>();
                    colsStruct.Add(col2_Tb1);
                    colsStruct.Add(col3_Tb1);
                    List<string> itemsString = new List<string>();
                    itemsString.Add(fpsView.Cells[(dTb1RowStart + i), (col2_Tb1 - 1)].Text.Trim());
                    itemsString.Add(fpsView.Cells[(dTb1RowStart + i), (col3_Tb1 - 1)].Text.Trim());
                    List<int> indexRepeated = GeneralFunctions.GetRowIndexInSViewByCompares(fpsView, Tb1, colsStruct, itemsString);
                    // Duplicate pairs get E_24 but, unlike the blank check, leave
                    // warningLevelPreview unchanged, so by themselves they do not turn the tab
                    // pink.
                    if (indexRepeated.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpsView, (dTb1RowStart + i), (col2_Tb1 - 1), messageTb1Dup_dm);
                        HTKKFile.SetNodeBackGroundPink(fpsView, (dTb1RowStart + i), (col3_Tb1 - 1), messageTb1Dup_dm);
                    }

                    // The "~" joiner lets the pair be split back into K and V when the sums are
                    // built.
                    if (!(dicMatm.Contains(colTb2_MaTm)))
                        dicMatm.Add(colTb2_MaTm);
                    if (!(dicMatmMaNt.Contains(colTb1_MaTmMaNt)))
                        dicMatmMaNt.Add(colTb1_MaTmMaNt);

                    dataTb1[i, 0] = colTb2_MaTm;
                    dataTb1[i, 1] = colTb1_Col3Ma;
                    dataTb1[i, 2] = colTb1_Col4;
                }


                int nam = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                int thang = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
                // The table 2 checks run for the same periods in which AutoBindData_0 leaves table
                // 2 shown.
                if (!(nam < 2023 || nam > 2026 || (nam == 2023 && thang < 12)))
                {
                    Dictionary<string, double> dicTb2ToTb1 = new Dictionary<string, double>();
                    for (int i = 0; i < dicMatmMaNt.Count; i++)
                    {
                        // For each pair, sums O over table 0 rows with the same K and V. Rows (A,
                        // USD, 100), (A, USD, 50) and (A, VND, 10) give "A~USD" = 150 and "A~VND"
                        // = 10.
                        string[] arrKeys = dicMatmMaNt[i].Split('~');
                        double sum = 0;

                        // A key splits into exactly two parts unless K or V itself contains "~";
                        // then the sum stays 0 but the key is still added.
                        if (arrKeys != null && arrKeys.Length == 2)
                        {
                            for (int j = 0; j < dataTb1.GetLength(0); j++)
                            {
                                if (arrKeys[0] == dataTb1[j, 0] && arrKeys[1] == dataTb1[j, 1])
                                {
                                    sum = sum + ConvertHelpers.ConvertToDouble(dataTb1[j, 2]);
                                }
                            }
                        }
                        // Keys come from a list without repeats, so Add never meets an existing
                        // key.
                        dicTb2ToTb1.Add(dicMatmMaNt[i], sum);
                    }

                    HTKKCMCTableInfo Tb3 = dBaseSheetInfo.Tables[2];
                    int dTb3RowStart = Tb3.Location.DataLocationTemplateRowStart - 1;


                    List<string> tb3keys = new List<string>();

                    for (int i = 0; i < Tb3.RowsValues.Count; i++)
                    {
                        // Clears old marks on C, N and O of each table 2 row before checking it.
                        HTKKFile.RemoveValidate(fpsView, dTb3RowStart + i, (col2_Tb1 - 1));
                        HTKKFile.RemoveValidate(fpsView, dTb3RowStart + i, (col3_Tb1 - 1));
                        HTKKFile.RemoveValidate(fpsView, dTb3RowStart + i, (col4_Tb1 - 1));

                        string colTb3_Col2 = fpsView.Cells[(dTb3RowStart + i), (col2_Tb1 - 1)].Text;
                        string colTb3_Col3 = fpsView.Cells[(dTb3RowStart + i), (col3_Tb1 - 1)].Text;
                        string colTb3_Col3Ma = fpsView.Cells[(dTb3RowStart + i), (col3Ma_Tb1 - 1)].Text;

                        string colTb3_HighTechValue = fpsView.Cells[(dTb3RowStart + i), tb1TTHieuCntcIndex].Text;
                        string colTb3_MaTm = fpsView.Cells[(dTb3RowStart + i), (colMaTm_Tb1 - 1)].Text;
                        double tb3ValueThue = ConvertHelpers.ConvertToDouble(fpsView.Cells[(dTb3RowStart + i), (col4_Tb1 - 1)].Value);
                        // C and N are joined directly. The first row giving a key is accepted and
                        // later ones get E_25, including rows where C and N are both empty, whose
                        // key is the empty string.
                        string tb3key = colTb3_Col2 + colTb3_Col3;

                        if (!tb3keys.Contains(tb3key))
                            tb3keys.Add(tb3key);
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(fpsView, dTb3RowStart + i, (col2_Tb1 - 1), messageTb1Dup_maNn);
                            HTKKFile.SetNodeBackGroundPink(fpsView, dTb3RowStart + i, (col3_Tb1 - 1), messageTb1Dup_maNn);
                            warningLevelPreview = 2;
                        }

                        // Exactly one of C and N filled marks the empty one with E_22; both empty
                        // or both filled pass this check.
                        if (!string.IsNullOrEmpty(colTb3_Col2) && string.IsNullOrEmpty(colTb3_Col3))
                        {
                            HTKKFile.SetNodeBackGroundPink(fpsView, dTb3RowStart + i, (col3_Tb1 - 1), messageTb1Dup);
                            warningLevelPreview = 2;
                        }
                        if (string.IsNullOrEmpty(colTb3_Col2) && !string.IsNullOrEmpty(colTb3_Col3))
                        {
                            HTKKFile.SetNodeBackGroundPink(fpsView, dTb3RowStart + i, (col2_Tb1 - 1), messageTb1Dup);
                            warningLevelPreview = 2;
                        }

                        // Rows with an empty K skip both the lookup in table 0 and the amount
                        // limit.
                        if (!string.IsNullOrEmpty(colTb3_MaTm))
                        {
                            // A K code absent from every table 0 row gets E_26 on C.
                            if (!(dicMatm.Contains(colTb3_MaTm)))
                            {
                                HTKKFile.SetNodeBackGroundPink(fpsView, dTb3RowStart + i, (col2_Tb1 - 1), messageTb1Dup_maTm);
                                warningLevelPreview = 2;
                            }

                            string temp = colTb3_MaTm + "~" + colTb3_Col3Ma;
                            // The O amount may not exceed the table 0 sum for the same K and V.
                            // With "A~USD" = 150, 150 passes and 200 gets E_27; a V of "EUR" has
                            // no key and also gets E_27.
                            if (dicTb2ToTb1.ContainsKey(temp))
                            {
                                double dotm = dicTb2ToTb1[temp];
                                if (tb3ValueThue > dotm)
                                {
                                    HTKKFile.SetNodeBackGroundPink(fpsView, dTb3RowStart + i, (col4_Tb1 - 1), messageTb1Dup_maNd);
                                    warningLevelPreview = 2;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(fpsView, dTb3RowStart + i, (col4_Tb1 - 1), messageTb1Dup_maNd);
                                warningLevelPreview = 2;
                            }
                        }

                        // Only rows whose AC text equals this literal and whose V is "VND" must be
                        // multiples of 115000: 230000 passes and 200000 fails. Because % works on
                        // the double, 115000.5 fails too.
                        if (colTb3_HighTechValue == "63012853" && colTb3_Col3Ma == "VND")
                        {
                            if ((tb3ValueThue % 115000) != 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(fpsView, dTb3RowStart + i, (col4_Tb1 - 1), messageTb1Dup_maNdErr);
                                warningLevelPreview = 2;
                            }
                        }

                    }
                }

                // Level 1 can come only from the value read from levelWarning, since this method
                // sets nothing but 2.
                if (warningLevelPreview == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (warningLevelPreview == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                // A failure is only logged, and the tab colour is then left as it was before this
                // call.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);

            }
        }

        /// <summary>
        /// Runs CongTheoLoaiTien only when the last key was F6. It returns true in every case and
        /// has no exception handler of its own.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            if (GeneralFunctions.KEY_PRESS == Keys.F6)
            {
                CongTheoLoaiTien(winFpSpread, ToKhaiInfo);
            }

            return true;
        }

        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_0(FpSpread winFpSpread, int actionType)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the same column O rebuild that AutoBindData_0 performs, on the first sheet, without
        /// catching its exceptions.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            CapNhatLaiCellType(winFpSpread.Sheets[0], ToKhaiInfo);
        }


        /// <summary>
        /// Re-creates the column O number cells of all three tables and then saves the sheet's cell
        /// types. It has no handler, so failures reach the caller.
        /// </summary>
        public void CapNhatLaiCellType(FarPointSpread sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int colLoaiTien = HTKKFile.ColumnLettersToIndex("V");
            int colLoaiTienFix = HTKKFile.ColumnLettersToIndex("O");
            HTKKCMCTableInfo Tb_1 = ToKhaiInfo.SheetInfos[0].Tables[0];
            int dTb_1RowStart = Tb_1.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < Tb_1.RowsValues.Count; i++)
            {
                // Tables 0 and 2 keep the amount the sheet currently holds in O; the row is made
                // zero-based for Cells but passed one-based to InsertNumberCell.
                string value = ConvertHelpers.ConvertToString(sView.Cells[(dTb_1RowStart + i - 1), (colLoaiTienFix - 1)].Value);
                string value1 = ConvertHelpers.ConvertToString(sView.Cells[(dTb_1RowStart + i - 1), (colLoaiTien - 1)].Value);
                HTKKCMCValidate val = Tb_1.RowsInfo.Cells[4].Validate;
                string defaultString = (value1 == "" || value1 == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC;
                GeneralFunctions.InsertNumberCell(sView, dTb_1RowStart + i, colLoaiTienFix, value.ToString(), val, defaultString);
            }

            HTKKCMCTableInfo Tb_2 = ToKhaiInfo.SheetInfos[0].Tables[1];
            int dTb_2RowStart = Tb_2.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < Tb_2.RowsValues.Count; i++)
            {
                // Table 1 takes its amount from the model's value index 2 rather than the sheet,
                // while its currency still comes from V on the sheet.
                string value = Tb_2.RowsValues[i].RowValue[2];
                string value1 = ConvertHelpers.ConvertToString(sView.Cells[(dTb_2RowStart + i - 1), (colLoaiTien - 1)].Value);
                HTKKCMCValidate val = Tb_2.RowsInfo.Cells[2].Validate;
                GeneralFunctions.InsertNumberCell(sView, dTb_2RowStart + i, colLoaiTienFix, value, val, (value1 == "" || value1 == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC);
            }

            HTKKCMCTableInfo Tb_3 = ToKhaiInfo.SheetInfos[0].Tables[2];
            int dTb_3RowStart = Tb_3.Location.DataLocationTemplateRowStart;
            for (int i = 0; i < Tb_3.RowsValues.Count; i++)
            {
                string value = ConvertHelpers.ConvertToString(sView.Cells[(dTb_3RowStart + i - 1), (colLoaiTienFix - 1)].Value);
                string value1 = ConvertHelpers.ConvertToString(sView.Cells[(dTb_3RowStart + i - 1), (colLoaiTien - 1)].Value);
                HTKKCMCValidate val = Tb_3.RowsInfo.Cells[4].Validate;
                string defaultString = (value1 == "" || value1 == "VND") ? "0" : DEFAULT_LOAI_TIEN_KHAC;
                GeneralFunctions.InsertNumberCell(sView, dTb_3RowStart + i, colLoaiTienFix, value.ToString(), val, defaultString);
            }


            // Runs once, after all three tables have been rebuilt.
            GeneralFunctions.SaveAllCellTypeOfSheet(sView, ToKhaiInfo.SheetInfos[0], 0);
        }


        /// <summary>
        /// Called after edits in table 0 rows and on F6; it does no work itself beyond calling
        /// GeneralFunctions.CopyPaseTableToTable.
        /// </summary>
        public void CongTheoLoaiTien(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView fpsView = winFpSpread.Sheets[0];
            HTKKCMCTableInfo AutoTable = ToKhaiInfo.SheetInfos[0].Tables[0];
            int dAutoTableRowStart = AutoTable.Location.DataLocationTemplateRowStart;
            HTKKCMCSheetInfo dBaseSheetInfo = ToKhaiInfo.SheetInfos[0];
            int colLoaiTienTm = HTKKFile.ColumnLettersToIndex("N");
            int colLoaiTien = HTKKFile.ColumnLettersToIndex("O");
            int colLoaiTienNhap = HTKKFile.ColumnLettersToIndex("V");
            int colTb1Col2 = HTKKFile.ColumnLettersToIndex("C");
            int colTb1Col3 = HTKKFile.ColumnLettersToIndex("O");

            Dictionary<int, int> colTb1 = new Dictionary<int, int>();
            colTb1.Add(colLoaiTien, colLoaiTien);
            // Table 0 is the source and table 1 the target on the same sheet, with column O mapped
            // to column O; V, N and C are passed as further column arguments.
            GeneralFunctions.CopyPaseTableToTable(dBaseSheetInfo.Tables[0], dBaseSheetInfo.Tables[1], fpsView, fpsView, colTb1, colLoaiTienNhap, colLoaiTienNhap, colLoaiTienTm, colTb1Col2, "", dBaseSheetInfo, -1, "", true);
        }
    }
}
