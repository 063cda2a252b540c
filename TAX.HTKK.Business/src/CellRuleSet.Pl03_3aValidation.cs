/*
 * Validates the PL03-3A sheet of a declaration spreadsheet, marking each failing cell pink with a
 * message and colouring the sheet's tab by the highest error level reached. Message texts are read
 * once, before any table is checked: some come from fixed cells on the spread's last sheet, others
 * from this sheet's message cells. For each table, header cells found by their Path are cleared
 * and checked first. Those checks cover keys repeated across tables, a missing code, and extra
 * rules when the code equals UU_DAI_KHAC_TINH. Then every data row has its columns cleared and
 * checked. The level starts from levelWarning's entry for this sheet, and any failure raises it to
 * 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using System.Drawing;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        /// <summary>
        /// kiểm tra phần PL3-3A
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_3A(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Any exception is logged in the catch and the tab colour is then left unchanged. One
            // example is a header cell whose Path is not found: List.Find returns null, and
            // reading its CellTemplate then throws.
            try
            {
                int error = 0;
                // TryGetValue sets error to 0 when levelWarning has no entry for this sheet, so
                // the start level is 0 unless one was stored. This method only ever raises it to 2
                // and does not write it back to the dictionary.
                levelWarning.TryGetValue(idxPL03_3a, out error);

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3a];
                // Returning here also skips the tab colouring at the end, so the tab keeps its
                // previous colour.
                if (sheetInfo == null) return;
                SheetView sheet = winFpSpread.Sheets[idxPL03_3a];
                // The last sheet of the spread that owns this sheet holds shared message texts at
                // fixed cell positions.
                SheetView sheet16 = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1];

                #region [ - GetMessage ]
                // ColumnLettersToIndex yields a one-based column, hence the - 1 for zero-based
                // cell access, while row 25 is used directly as a zero-based row. This text is
                // used for every required cell left empty.
                var empty = sheet16.Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                var Err_M05 = sheet16.Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                var Err_M07 = sheet16.Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // These texts are looked up by cell id through GetMessage. M205, M30, M65, M66 and
                // M74 serve the column F code checks, and M75 and M76 the column L project check.
                // Msg_Color marks repeated keys and TinhBatbuoc an empty AZ value.
                var M30 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_30"));
                var M205 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_205"));
                var M65 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_65"));

                var M66 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_66"));
                var M74 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_74"));
                var M75 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_75"));
                var M76 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_76"));
                var Msg_Color = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_213"));
                var MaBatBuoc = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_214"));
                var TinhBatbuoc = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_215"));
                #endregion



                #region [ - Column ]
                // All indexes here are one-based; cell reads and RemoveValidate subtract 1.
                // CheckKhongDuocLonHonNamHienTai instead receives indexUDATA/indexWDATA unchanged
                // and a row shifted by +1, so it works in one-based coordinates.
                int indexD = HTKKFile.ColumnLettersToIndex("D");
                int indexF = HTKKFile.ColumnLettersToIndex("F");
                int indexI = HTKKFile.ColumnLettersToIndex("I");
                int indexK = HTKKFile.ColumnLettersToIndex("K");
                int indexL = HTKKFile.ColumnLettersToIndex("L");
                // indexAZ and indexAZLast both resolve to column AZ, and indexUDATA/indexWDATA
                // resolve to the same columns as indexU/indexW.
                int indexAZ = HTKKFile.ColumnLettersToIndex("AZ");
                int indexQ = HTKKFile.ColumnLettersToIndex("Q");
                int indexU = HTKKFile.ColumnLettersToIndex("U");
                int indexW = HTKKFile.ColumnLettersToIndex("W");
                int indexAZLast = HTKKFile.ColumnLettersToIndex("AZ");
                int indexUDATA = HTKKFile.ColumnLettersToIndex("U");
                int indexWDATA = HTKKFile.ColumnLettersToIndex("W");
                #endregion

                if (sheetInfo != null)
                {
                    // The key list lives outside the table loop, so a repeated key is detected
                    // across all tables of the sheet, not only within one table.
                    List<string> listDuplicateUuDai = new List<string>();
                    //Bắt đầu kiểm tra 
                    for (int iTable = 0; iTable < sheetInfo.Tables.Count; iTable++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[iTable];
                        // The template row start is one-based; subtracting 1 gives the zero-based
                        // sheet row of the table's first data row.
                        int rowFrom = table.Location.DataLocationTemplateRowStart - 1;
                        string[] variableParseNewRows = new string[table.RowsInfo.Cells.Count];

                        // Each header cell is found by its Path and then used without a null
                        // check, so a missing Path ends the whole check in the catch.
                        HTKKCMCCellInfo cellUDKhac = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                        HTKKCMCCellInfo cellUDMa = table.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                        HTKKCMCCellInfo cellDuAn = table.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
                        HTKKCMCCellInfo cellCQTQL = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                        HTKKCMCCellInfo cellCQTQLMa = table.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
                        HTKKCMCCellInfo cellCoSo1 = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                        HTKKCMCCellInfo cellCoSo1Ma = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));
                        HTKKCMCCellInfo cellNam = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                        HTKKCMCCellInfo cellNamMa = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                        HTKKCMCCellInfo cellNM = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                        HTKKCMCCellInfo cellNMMa = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                        HTKKCMCCellInfo cellND = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                        HTKKCMCCellInfo cellNDMa = table.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                        //RULE: Xóa validate các ô cần kiểm tra
                        HTKKFile.RemoveValidate(sheet, cellUDKhac.CellTemplate.RowIndex - 1, cellUDKhac.CellTemplate.ColIndex - 1);
                        // Together with the call above, this clears the header cells before
                        // checking, so only failures found in this pass stay marked.
                        HTKKFile.RemoveValidate(sheet, cellDuAn.CellTemplate.RowIndex - 1, cellDuAn.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheet, cellCQTQL.CellTemplate.RowIndex - 1, cellCQTQL.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheet, cellCoSo1.CellTemplate.RowIndex - 1, cellCoSo1.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheet, cellNam.CellTemplate.RowIndex - 1, cellNam.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheet, cellNM.CellTemplate.RowIndex - 1, cellNM.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidate(sheet, cellND.CellTemplate.RowIndex - 1, cellND.CellTemplate.ColIndex - 1);

                        //RULE: Kiểm tra trùng ưu đãi
                        bool IsDuAn = ConvertHelpers.ConvertToBool(sheet.Cells[cellDuAn.CellTemplate.RowIndex - 1, cellDuAn.CellTemplate.ColIndex - 1].Value);
                        // The code, the tax office code and the facility code are read as display
                        // text, so an empty cell gives an empty string.
                        string _uudaiMa = sheet.Cells[cellUDMa.CellTemplate.RowIndex - 1, cellUDMa.CellTemplate.ColIndex - 1].Text;
                        string txtMa = sheet.Cells[cellCQTQLMa.CellTemplate.RowIndex - 1, cellCQTQLMa.CellTemplate.ColIndex - 1].Text;
                        string txtCoSoMa = sheet.Cells[cellCoSo1Ma.CellTemplate.RowIndex - 1, cellCoSo1Ma.CellTemplate.ColIndex - 1].Text;
                        // The key is a plain concatenation. For example, tax office code "A1",
                        // facility code "B2" and IsDuAn true give "A1B2True", and a later table
                        // with the same three values takes the Contains branch.
                        string duplicate = txtMa + txtCoSoMa + IsDuAn;
                        if (listDuplicateUuDai.Contains(duplicate))
                        {
                            // Only the second and later tables sharing a key are marked. The first
                            // one to use it only adds the key and stays unmarked.
                            HTKKFile.SetNodeBackGroundPink(sheet, cellCQTQL.CellTemplate.RowIndex - 1, cellCQTQL.CellTemplate.ColIndex - 1, Msg_Color);
                            HTKKFile.SetNodeBackGroundPink(sheet, cellCoSo1.CellTemplate.RowIndex - 1, cellCoSo1.CellTemplate.ColIndex - 1, Msg_Color);
                            HTKKFile.SetNodeBackGroundPink(sheet, cellDuAn.CellTemplate.RowIndex - 1, cellDuAn.CellTemplate.ColIndex - 1, Msg_Color);

                            error = 2;
                        }
                        else
                        {
                            listDuplicateUuDai.Add(duplicate);
                        }


                        // An empty code marks the name cell (uuDai_ten) rather than the code cell
                        // itself.
                        if (string.IsNullOrEmpty(_uudaiMa))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, cellUDKhac.CellTemplate.RowIndex - 1, cellUDKhac.CellTemplate.ColIndex - 1, empty);
                            error = 2;
                        }
                        // Both blocks run only when the code equals UU_DAI_KHAC_TINH, and each
                        // helper returns true when it found a failure. CheckCQTKhac_TSC compares
                        // the entered tax office against TTinChung.maCQTCapCuc.
                        if (_uudaiMa == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapCQT(sheet, cellCQTQL, cellCQTQLMa, cellCoSo1, cellCoSo1Ma)) error = 2;
                            if (CheckCQTKhac_TSC(sheet, TTinChung.maCQTCapCuc, cellCQTQL, cellCQTQLMa)) error = 2;
                        }
                        if (_uudaiMa == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapTinh(sheet, cellNam, cellNamMa, cellNM, cellNMMa, cellND, cellNDMa)) error = 2;
                        }

                        // There is one pass per entry in RowsValues. The sheet row is rowFrom +
                        // row, so rows are assumed to be contiguous from the template start.
                        for (int row = 0; row < table.RowsValues.Count; row++)
                        {
                            #region [ - RemoveValidate ]
                            // Each checked column of the row is cleared first, so a cell fixed
                            // since the last run loses its mark.
                            HTKKFile.RemoveValidate(sheet, rowFrom + row, indexD - 1);
                            HTKKFile.RemoveValidate(sheet, rowFrom + row, indexF - 1);
                            HTKKFile.RemoveValidate(sheet, rowFrom + row, indexI - 1);
                            HTKKFile.RemoveValidate(sheet, rowFrom + row, indexK - 1);
                            HTKKFile.RemoveValidate(sheet, rowFrom + row, indexL - 1);
                            HTKKFile.RemoveValidate(sheet, rowFrom + row, indexQ - 1);
                            HTKKFile.RemoveValidate(sheet, rowFrom + row, indexU - 1);
                            HTKKFile.RemoveValidate(sheet, rowFrom + row, indexW - 1);
                            #endregion

                            #region [ - getText]
                            // The txt names do not follow the column letters: D, F, I, K, L, AZ,
                            // Q, U and W are read in that order.
                            var txtC27 = sheet.Cells[rowFrom + row, indexD - 1].Text;
                            var txtC28 = sheet.Cells[rowFrom + row, indexF - 1].Text;
                            var txtC29 = sheet.Cells[rowFrom + row, indexI - 1].Text;
                            var txtC30 = sheet.Cells[rowFrom + row, indexK - 1].Text;
                            var txtC31 = sheet.Cells[rowFrom + row, indexL - 1].Text;
                            var txtAZ = sheet.Cells[rowFrom + row, indexAZ - 1].Text;
                            var txtC32 = sheet.Cells[rowFrom + row, indexQ - 1].Text;
                            var txtC34 = sheet.Cells[rowFrom + row, indexU - 1].Text;
                            var txtC35 = sheet.Cells[rowFrom + row, indexW - 1].Text;
                            var txtAZLast = sheet.Cells[rowFrom + row, indexAZLast - 1].Text;
                            #endregion

                            // The year columns U and W are each checked by the helper, which
                            // returns true when the value fails.
                            if (CheckKhongDuocLonHonNamHienTai(sheet, rowFrom + row + 1, indexUDATA)) error = 2;
                            if (CheckKhongDuocLonHonNamHienTai(sheet, rowFrom + row + 1, indexWDATA)) error = 2;

                            #region [ - C27]
                            // Column D is required on every row.
                            if (string.IsNullOrEmpty(txtC27))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexD - 1, empty); error = 2;
                            }
                            #endregion

                            #region [ - Theo Mẫu]
                            if (!string.IsNullOrEmpty(txtC28))
                            {
                                // When the code is not UU_DAI_KHAC_TINH, any non-empty F value
                                // must pass the full CheckMaSoThue, otherwise it gets M205. An
                                // empty F is accepted in every case.
                                if (!string.IsNullOrEmpty(txtC28) && _uudaiMa != UU_DAI_KHAC_TINH)
                                {
                                    if (!ValidateBase.CheckMaSoThue(txtC28))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexF - 1, M205); error = 2;
                                    }
                                }
                                else
                                {
                                    // Under UU_DAI_KHAC_TINH the length picks the rule. Five
                                    // characters are checked by CheckMaSoThue5So (M66), and 13 or
                                    // 14 by CheckMaSoThue (M30) and then a prefix match. Any other
                                    // length, e.g. 10, gets M65 without further checks.
                                    if (txtC28.Length == 5)
                                    {
                                        if (!ValidateBase.CheckMaSoThue5So(txtC28))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexF - 1, M66);
                                            error = 2;
                                        }
                                    }
                                    else
                                        if (txtC28.Length == 13 || txtC28.Length == 14)
                                    {
                                        if (!ValidateBase.CheckMaSoThue(txtC28))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexF - 1, M30);
                                            error = 2;
                                        }
                                        else
                                            if (txtC28.Substring(0, 10) != TTinChung.mst.Substring(0, 10))
                                        {
                                            // The first ten characters of F must equal the first
                                            // ten of TTinChung.mst. For example, a valid
                                            // 14-character value whose first ten characters differ
                                            // from the declarant's gets M74; F is at least 13
                                            // characters here, so its Substring is in range.
                                            HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexF - 1, M74);
                                            error = 2;
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexF - 1, M65);
                                        error = 2;
                                    }
                                }
                            }
                            #endregion

                            #region [ - C30]
                            // Column K is required on every row.
                            if (string.IsNullOrEmpty(txtC30))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexK - 1, empty); error = 2;
                            }
                            #endregion

                            #region [ - C31]                        
                            // Column L checks stop at the first failure. An empty L gets the empty
                            // message; otherwise an empty AZ gets TinhBatbuoc; otherwise the
                            // project flag is compared with AZ.
                            if (string.IsNullOrEmpty(txtC31))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexL - 1, empty); error = 2;
                            }
                            else
                                if (string.IsNullOrEmpty(txtAZ))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexL - 1, TinhBatbuoc); error = 2;
                            }
                            else
                            {
                                // When the header marks a project, AZ must equal "0117" or L gets
                                // M75. When it does not, AZ must differ from "0117" or L gets M76.
                                // For example, IsDuAn false with AZ "0117" gives M76.
                                if (IsDuAn == true)
                                {
                                    if (txtAZLast != "0117") // 0117
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexL - 1, M75);
                                        error = 2;
                                    }
                                }
                                else
                                {
                                    if (txtAZLast == "0117") // 0117
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexL - 1, M76);
                                        error = 2;
                                    }
                                }
                            }
                            #endregion

                            #region [ - Q]
                            // Column Q is required on every row.
                            if (string.IsNullOrEmpty(txtC32))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, rowFrom + row, indexQ - 1, empty); error = 2;
                            }
                            #endregion
                        }
                    }
                }

                #region [ - Color Tab]
                // Level 2 turns the tab pink, 1 turns it yellow and 0 turns it white. This method
                // only assigns 2, so yellow appears only when levelWarning supplied 1 and no check
                // here failed.
                if (error == 2)
                    winFpSpread.TabStrip[idxPL03_3a].BackColor = System.Drawing.Color.Pink;
                else if (error == 1)
                    winFpSpread.TabStrip[idxPL03_3a].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_3a].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                // Cells marked before the exception keep their marks, because the logging does not
                // undo them.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
