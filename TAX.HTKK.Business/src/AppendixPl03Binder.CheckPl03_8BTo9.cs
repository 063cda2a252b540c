/*
 * Validates three appendix sheets of a FarPoint spreadsheet form and marks each failing cell pink
 * with a message. Each check method starts from the warning level already stored for its sheet in
 * levelWarning. The first two methods clear old marks on the cells they re-check, then apply
 * header, per-row and whole-table rules to the cell text. Any rule that fails sets the local level
 * to 2. At the end the sheet's tab is coloured pink for 2, yellow for 1 and white otherwise, and
 * any exception is logged instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        #region check PL03
        /// <summary>
        /// Checks every table on the idxPL03_8b sheet. The header checks cover the tax code in the
        /// loai_GD static cell, an AI percentage total of exactly 100, and a link value in F that
        /// is present and not duplicated. The per-row checks cover E, T, R, V and AA, duplicate
        /// T/R/V/AA combinations, and more than one row with type "01" in AU. TTinChung and
        /// PeriodInfo are not read here.
        /// </summary>
        private void checkPL3_8b(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try//pl3
            {
                int levelWarningCurent = 0;
                // If the key is missing, TryGetValue sets levelWarningCurent to 0. This method can
                // only raise the level to 2 or leave the incoming value.
                levelWarning.TryGetValue(idxPL03_8b, out levelWarningCurent);

                // ToKhaiInfo.SheetInfos and winFpSpread.Sheets are indexed by the same idxPL03_8b,
                // so the model sheet and the view sheet must sit at the same position.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8b];
                if (sheetInfo == null)
                    return;
                SheetView SheetInfo = winFpSpread.Sheets[idxPL03_8b];
                // idxMST and loai_GD are positions in a header's StaticCells list, not column
                // numbers. StaticCells[1] locates the link cell and StaticCells[2] locates the
                // header tax-code cell.
                int idxMST = 1;
                int loai_GD = 2;
                // These error texts come from column E of the last sheet in the workbook, at
                // zero-based rows 25, 29, 79, 64 and 175. Every ColumnLettersToIndex result in
                // this file has 1 subtracted before it indexes Cells, so the code treats it as
                // one-based.
                string error_empty = SheetInfo.FpSpread.Sheets[SheetInfo.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string error_colE = SheetInfo.FpSpread.Sheets[SheetInfo.FpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string error_GDKT = SheetInfo.FpSpread.Sheets[SheetInfo.FpSpread.Sheets.Count - 1].Cells[79, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string error_pl3010901_1 = SheetInfo.FpSpread.Sheets[SheetInfo.FpSpread.Sheets.Count - 1].Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string error_exists = SheetInfo.FpSpread.Sheets[SheetInfo.FpSpread.Sheets.Count - 1].Cells[175, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // The other messages are looked up through HTKKFile.GetMessage with cell ids such
                // as "E_68". msg_0031_1, msg_0196, msg_0100 and msg_0109 are the ones later
                // attached to failing cells.
                string msg_0034_1 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_68"));
                string msg_0028 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_30"));

                string msg_0030_1 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_70"));
                string msg_0029_1 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_66"));
                string msg_0031_1 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_71"));
                string msg_0100 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_72"));

                string msg_0109 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_73"));

                string msg_0196 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_207"));
                int[] ct5_1 = GeneralFunctions.ArrayCellId("AU_7");
                int[] ct5_2 = GeneralFunctions.ArrayCellId("AU_8");
                int cols_e = HTKKFile.ColumnLettersToIndex("E"); int cols_f = HTKKFile.ColumnLettersToIndex("F"); int cols_p = HTKKFile.ColumnLettersToIndex("P");
                int cols_t = HTKKFile.ColumnLettersToIndex("T"); int cols_be = HTKKFile.ColumnLettersToIndex("BE"); int cols_r = HTKKFile.ColumnLettersToIndex("R");
                int cols_av = HTKKFile.ColumnLettersToIndex("AV"); int cols_v = HTKKFile.ColumnLettersToIndex("V"); int cols_ax = HTKKFile.ColumnLettersToIndex("AX");
                int cols_aa = HTKKFile.ColumnLettersToIndex("AA"); int cols_ay = HTKKFile.ColumnLettersToIndex("AY"); int cols_af = HTKKFile.ColumnLettersToIndex("AF");
                int cols_ai = HTKKFile.ColumnLettersToIndex("AI"); int cols_am = HTKKFile.ColumnLettersToIndex("AM"); int cols_au = HTKKFile.ColumnLettersToIndex("AU");
                if (sheetInfo != null)
                {
                    for (int indexT = 0; indexT < sheetInfo.Tables.Count; indexT++)
                    {
                        HTKKCMCTableInfo tableInfo = sheetInfo.Tables[indexT];
                        // DataLocationTemplateRowStart is treated as one-based. Subtracting 1
                        // gives the zero-based first data row, so RowsValues entry indexR is read
                        // from sheet row data_start_row + indexR.
                        int data_start_row = tableInfo.Location.DataLocationTemplateRowStart - 1;
                        string[] msg_mst = new string[tableInfo.RowsInfo.Cells.Count];
                        // Header row and column positions come from the StaticCells templates.
                        // They are also one-based, which is why each Cells and validation call
                        // below subtracts 1.
                        int mst_row = tableInfo.Header.StaticCells[0].CellTemplate.RowIndex;
                        int cbLink_row = tableInfo.Header.StaticCells[idxMST].CellTemplate.RowIndex;
                        int cbLink_column = tableInfo.Header.StaticCells[idxMST].CellTemplate.ColIndex;
                        int cbmst_row = tableInfo.Header.StaticCells[loai_GD].CellTemplate.RowIndex;
                        int cbmst_column = tableInfo.Header.StaticCells[loai_GD].CellTemplate.ColIndex;

                        // Old marks on the header cells are cleared before they are re-checked, so
                        // a value fixed since the last run loses its pink mark. Each check below
                        // marks the cell again only if it still fails.
                        HTKKFile.RemoveValidate(SheetInfo, mst_row - 1, cols_ai - 1);
                        HTKKFile.RemoveValidate(SheetInfo, mst_row - 1, cols_f - 1);
                        HTKKFile.RemoveValidate(SheetInfo, cbmst_row - 1, cbmst_column - 1);


                        string text_ddlink = SheetInfo.Cells[cbLink_row - 1, cbLink_column - 1].Text;
                        string text_cbmst = SheetInfo.Cells[cbmst_row - 1, cbmst_column - 1].Text;
                        string text_cbgd = SheetInfo.Cells[cbmst_row - 1, cols_au - 1].Text;
                        // An empty header tax code is accepted. Only a non-empty value is passed
                        // to ValidateBase.CheckMaSoThue, and a failure is marked with error_GDKT.
                        if (!string.IsNullOrEmpty(text_cbmst))
                        {
                            if (!ValidateBase.CheckMaSoThue(text_cbmst))
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, cbmst_row - 1, cbmst_column - 1, error_GDKT);
                                levelWarningCurent = 2;
                            }
                        }
                        double percentTotal = Convert.ToDouble(SheetInfo.Cells[mst_row - 1, cols_ai - 1].Value);
                        if (Math.Round(percentTotal, 6) != 100)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetInfo, mst_row - 1, cols_ai - 1, msg_0031_1);
                            levelWarningCurent = 2;
                        }
                        // This collects the rows in column F across all tables of this sheet that
                        // match the link text. A count above one is treated as the same link being
                        // used more than once.
                        List<int> listRowMST = GeneralFunctions.GetRowIndexInSViewByCompareHeader(SheetInfo, ToKhaiInfo.SheetInfos[idxPL03_8b].Tables, cols_f, text_ddlink);
                        // Only the first failing case in this else-if chain is marked on header
                        // cell F. For example, an empty link on a table with one data row shows
                        // error_empty only, not msg_0100.
                        if (string.IsNullOrEmpty(text_ddlink))
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetInfo, mst_row - 1, cols_f - 1, error_empty);
                            levelWarningCurent = 2;
                        }
                        else if (listRowMST.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetInfo, mst_row - 1, cols_f - 1, msg_0196);
                            levelWarningCurent = 2;
                        }
                        else if (tableInfo.RowsValues.Count < 2)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetInfo, mst_row - 1, cols_f - 1, msg_0100);
                            levelWarningCurent = 2;
                        }


                        // Each pass clears the old marks on this row's E, T, R, V and AA cells
                        // before re-reading them. The marks set later in the same pass therefore
                        // reflect only the current values.
                        for (int indexR = 0; indexR < tableInfo.RowsValues.Count; indexR++)
                        {
                            HTKKFile.RemoveValidate(SheetInfo, data_start_row + indexR, cols_e - 1);
                            HTKKFile.RemoveValidate(SheetInfo, data_start_row + indexR, cols_t - 1);
                            HTKKFile.RemoveValidate(SheetInfo, data_start_row + indexR, cols_r - 1);
                            HTKKFile.RemoveValidate(SheetInfo, data_start_row + indexR, cols_v - 1);
                            HTKKFile.RemoveValidate(SheetInfo, data_start_row + indexR, cols_aa - 1);
                            HTKKFile.RemoveValidate(SheetInfo, data_start_row + indexR, cols_e - 1);
                            string text_loaiGD = SheetInfo.Cells[data_start_row + indexR, cols_au - 1].Text;
                            string textE = SheetInfo.Cells[data_start_row + indexR, cols_e - 1].Text;
                            string textF = SheetInfo.Cells[data_start_row + indexR, cols_f - 1].Text;
                            string textP = SheetInfo.Cells[data_start_row + indexR, cols_p - 1].Text;
                            string textT = SheetInfo.Cells[data_start_row + indexR, cols_t - 1].Text;
                            string textBE = SheetInfo.Cells[data_start_row + indexR, cols_be - 1].Text;
                            string textR = SheetInfo.Cells[data_start_row + indexR, cols_r - 1].Text;
                            string textV = SheetInfo.Cells[data_start_row + indexR, cols_v - 1].Text;
                            string textAA = SheetInfo.Cells[data_start_row + indexR, cols_aa - 1].Text;

                            // ConvertHelpers.ConvertToDouble is used for AF and AI so that their
                            // numeric values can take part in the blank-row test below.
                            double amountAF = ConvertHelpers.ConvertToDouble(SheetInfo.Cells[data_start_row + indexR, cols_af - 1].Value);
                            double percentAI = ConvertHelpers.ConvertToDouble(SheetInfo.Cells[data_start_row + indexR, cols_ai - 1].Value);

                            // A row counts as filled if any text column listed, or the amount in
                            // AF or the percentage in AI, is non-zero. Column BE (textBE) and AA
                            // (textAA) are read but play no part in this test, so a row with only
                            // AA filled still counts as blank.
                            bool isBlankRow = true;
                            if (!string.IsNullOrEmpty(textE) || !string.IsNullOrEmpty(textF) || !string.IsNullOrEmpty(textP) || !string.IsNullOrEmpty(textT) || !string.IsNullOrEmpty(textR) || !string.IsNullOrEmpty(textV)
                                || amountAF != 0 || percentAI != 0)
                                isBlankRow = false;
                            if (!isBlankRow)
                            {



                                // Column E is required only on rows that are not blank, so a fully
                                // empty template row does not get an E error here.
                                if (string.IsNullOrEmpty(textE))
                                {
                                    HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + indexR, cols_e - 1, error_empty);
                                    levelWarningCurent = 2;
                                }
                            }

                            // A row is a duplicate candidate when T, R, V and AA all match another
                            // row. The match list is built from these four columns and their
                            // current texts.
                            List<int> listCols = new List<int>();
                            listCols.Add(cols_t);
                            listCols.Add(cols_r);
                            listCols.Add(cols_v);
                            listCols.Add(cols_aa);
                            List<string> listString = new List<string>();
                            listString.Add(textT);
                            listString.Add(textR);
                            listString.Add(textV);
                            listString.Add(textAA);
                            List<int> listRow = GeneralFunctions.GetRowIndexInSViewByCompares(SheetInfo, tableInfo, listCols, listString);
                            // A count above one is treated as a repeated combination. All four key
                            // cells of this row are marked with error_exists.
                            if (listRow.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + indexR, cols_t - 1, error_exists);
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + indexR, cols_r - 1, error_exists);
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + indexR, cols_v - 1, error_exists);
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + indexR, cols_aa - 1, error_exists);
                                levelWarningCurent = 2;
                            }
                            // These four required-field checks sit outside the isBlankRow test, so
                            // they also apply to blank rows. A locked cell is skipped even when it
                            // is empty.
                            if (string.IsNullOrEmpty(textT) && !SheetInfo.Cells[data_start_row + indexR, cols_t - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + indexR, cols_t - 1, error_empty);
                                levelWarningCurent = 2;
                            }
                            if (string.IsNullOrEmpty(textR) && !SheetInfo.Cells[data_start_row + indexR, cols_r - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + indexR, cols_r - 1, error_empty);
                                levelWarningCurent = 2;
                            }
                            if (string.IsNullOrEmpty(textV) && !SheetInfo.Cells[data_start_row + indexR, cols_v - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + indexR, cols_v - 1, error_empty);
                                levelWarningCurent = 2;
                            }
                            if (string.IsNullOrEmpty(textAA) && !SheetInfo.Cells[data_start_row + indexR, cols_aa - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + indexR, cols_aa - 1, error_empty);
                                levelWarningCurent = 2;
                            }
                            // This count looks only at column AU over the whole table. When it is
                            // above one, column E of every row holding "01" is marked and the
                            // warning level is raised, so this alone turns the tab pink.
                            List<int> type01Rows = GeneralFunctions.GetRowIndexInSViewByCompare(SheetInfo, tableInfo, cols_au, "01");
                            if (text_loaiGD == "01" && type01Rows.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + indexR, cols_e - 1, msg_0109);
                                levelWarningCurent = 2;
                            }

                        }
                    }

                }
                // This code never sets level 1 itself. Yellow appears only when the incoming
                // dictionary value was 1 and no rule here failed.
                if (levelWarningCurent == 2)
                    winFpSpread.TabStrip[idxPL03_8b].BackColor = System.Drawing.Color.Pink;
                else if (levelWarningCurent == 1)
                    winFpSpread.TabStrip[idxPL03_8b].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_8b].BackColor = System.Drawing.Color.White;
            }
            catch (Exception e)
            {
                // The exception is logged under the method name and then swallowed. If it is
                // thrown before the tab-colour step, the tab keeps its previous colour.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Checks the single table on the idxPL03_8c sheet, but only while that sheet is visible.
        /// Each row needs C and the transaction type in AP, plus M, Q, R and T. Types "01" to "03"
        /// also get an authority check and a unique M. Type "01" needs a valid 13- or 14-character
        /// code in J, and type "02" needs a valid 5-character code. Repeated AP/Q/M/R/T rows of
        /// type "01" or "02" are marked on C. PeriodInfo is not read.
        /// </summary>
        private void checkPL3_8c(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try//pl3
            {
                int levelWarningCurent = 0;
                // As in checkPL3_8b, a missing key starts the level at 0. The method can only
                // raise it to 2.
                levelWarning.TryGetValue(idxPL03_8c, out levelWarningCurent);

                SheetView SheetInfo = winFpSpread.Sheets[idxPL03_8c];
                // On a hidden sheet nothing is checked and the tab colour is left unchanged.
                if (SheetInfo.Visible)
                {
                    string msg_0029 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_26"));
                    string msg_0029_1 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_68"));
                    string msg_0066 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_196"));
                    string msg_0109 = HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_197"));

                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8c];
                    // Only Tables[0] is checked. Any further tables in the sheet model are not
                    // visited.
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int data_start_row = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    // These texts are declared outside the loop, but each one is reassigned at the
                    // start of every row. No value carries over from the previous row.
                    string transactionType = "";
                    string textE = "";
                    string taxCode = "";
                    string textQ = "";
                    string textM = "";
                    string textR = "";
                    string textT = "";
                    int cols_c = HTKKFile.ColumnLettersToIndex("C"); int cols_j = HTKKFile.ColumnLettersToIndex("J"); int cols_e = HTKKFile.ColumnLettersToIndex("E");
                    int cols_q = HTKKFile.ColumnLettersToIndex("Q"); int cols_m = HTKKFile.ColumnLettersToIndex("M"); int cols_r = HTKKFile.ColumnLettersToIndex("R");
                    int cols_ap = HTKKFile.ColumnLettersToIndex("AP"); int cols_t = HTKKFile.ColumnLettersToIndex("T"); int cols_as = HTKKFile.ColumnLettersToIndex("AS"); int cols_ai = HTKKFile.ColumnLettersToIndex("AI");

                    for (int row = 0; row < tableInfo.RowsValues.Count; row++)
                    {
                        string textC = SheetInfo.Cells[data_start_row + row, cols_c - 1].Text;
                        transactionType = SheetInfo.Cells[data_start_row + row, cols_ap - 1].Text;
                        textE = SheetInfo.Cells[data_start_row + row, cols_e - 1].Text;
                        taxCode = SheetInfo.Cells[data_start_row + row, cols_j - 1].Text;
                        textQ = SheetInfo.Cells[data_start_row + row, cols_q - 1].Text;
                        textM = SheetInfo.Cells[data_start_row + row, cols_m - 1].Text;
                        textR = SheetInfo.Cells[data_start_row + row, cols_r - 1].Text;
                        textT = SheetInfo.Cells[data_start_row + row, cols_t - 1].Text;
                        // Old marks are cleared on C, E, J, Q, M, R and T before the checks below
                        // re-mark whatever still fails. AP is read but not cleared here.
                        HTKKFile.RemoveValidate(SheetInfo, data_start_row + row, cols_c - 1);
                        HTKKFile.RemoveValidate(SheetInfo, data_start_row + row, cols_e - 1);
                        HTKKFile.RemoveValidate(SheetInfo, data_start_row + row, cols_j - 1);
                        HTKKFile.RemoveValidate(SheetInfo, data_start_row + row, cols_q - 1);
                        HTKKFile.RemoveValidate(SheetInfo, data_start_row + row, cols_m - 1);
                        HTKKFile.RemoveValidate(SheetInfo, data_start_row + row, cols_r - 1);
                        HTKKFile.RemoveValidate(SheetInfo, data_start_row + row, cols_t - 1);
                        // A missing transaction type in AP is reported on cell C, together with a
                        // missing C. Both use the "E_26" message.
                        if (string.IsNullOrEmpty(textC) || string.IsNullOrEmpty(transactionType))
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_c - 1, HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_26")));
                            levelWarningCurent = 2;
                        }




                        if (string.IsNullOrEmpty(textM) && !SheetInfo.Cells[data_start_row + row, cols_m - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_m - 1, msg_0029);
                            levelWarningCurent = 2;
                        }
                        if (string.IsNullOrEmpty(textQ) && !SheetInfo.Cells[data_start_row + row, cols_q - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_q - 1, msg_0029);
                            levelWarningCurent = 2;
                        }
                        // Unlike M, Q and T, column R is required even when its cell is locked.
                        if (string.IsNullOrEmpty(textR))
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_r - 1, msg_0029);
                            levelWarningCurent = 2;
                        }
                        if (string.IsNullOrEmpty(textT) && !SheetInfo.Cells[data_start_row + row, cols_t - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_t - 1, msg_0029);
                            levelWarningCurent = 2;
                        }




                        if (transactionType == "01" || transactionType == "02" || transactionType == "03")
                        {
                            // This helper gets the authority codes from TTinChung, the columns M,
                            // AI, Q and AS, three -1 arguments, and the row as a one-based number
                            // (hence + 1). A true result raises the level to 2.
                            if(GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(TTinChung.maCQTCapCuc, TTinChung.maCQTNoiNop, SheetInfo, cols_m, cols_ai, cols_q, cols_as, -1, -1, -1, data_start_row + row + 1))
                                levelWarningCurent = 2;
                            
                            // For types "01" to "03", the value in M must not appear in more than
                            // one row. A repeat is marked on M with msg_0029_1.
                            List<int> listRow = GeneralFunctions.GetRowIndexInSViewByCompare(SheetInfo, tableInfo, cols_m, textM);
                            if (listRow.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_m - 1, msg_0029_1);
                                levelWarningCurent = 2;
                            }
                        }
                        if (transactionType == "01")
                        {

                            // For type "01", an empty J is marked with "E_53". A value of another
                            // length is marked with "E_74" without running CheckMaSoThue. For
                            // example, a 10-character code gets "E_74", while a 13-character code
                            // that fails CheckMaSoThue gets "E_80".
                            if (string.IsNullOrEmpty(taxCode))
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_j - 1, HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_53")));
                                levelWarningCurent = 2;
                            }
                            else
                            {
                                if (taxCode.Length == 13 || taxCode.Length == 14)
                                {

                                    if (!ValidateBase.CheckMaSoThue(taxCode))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_j - 1, HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_80")));
                                        levelWarningCurent = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_j - 1, HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_74")));
                                    levelWarningCurent = 2;
                                }



                            }
                        }
                        else if (transactionType == "02")
                        {

                            // For type "02", both an empty J and a wrong length are marked with
                            // "E_66". Only a 5-character value reaches CheckMaSoThue5So, and a
                            // failure there is marked with "E_81". For example, "1234" gets
                            // "E_66".
                            if (string.IsNullOrEmpty(taxCode))
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_j - 1, HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_66")));
                                levelWarningCurent = 2;
                            }
                            else
                            {
                                if (taxCode.Length != 5)
                                {
                                    HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_j - 1, HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_66")));
                                    levelWarningCurent = 2;
                                }
                                if (taxCode.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(taxCode))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_j - 1, HTKKFile.GetMessage(SheetInfo, GeneralFunctions.ArrayCellId("E_81")));
                                        levelWarningCurent = 2;
                                    }
                                }
                            }
                        }
                        // A type "01" row is a duplicate when AP, Q, M, R and T all match another
                        // row. The mark goes on column C with msg_0066.
                        if (transactionType == "01")
                        {
                            List<int> listCols = new List<int>();
                            listCols.Add(cols_ap);
                            listCols.Add(cols_q);
                            listCols.Add(cols_m);
                            listCols.Add(cols_r);
                            listCols.Add(cols_t);
                            List<string> listString = new List<string>();
                            listString.Add(transactionType);
                            listString.Add(textQ);
                            listString.Add(textM);
                            listString.Add(textR);
                            listString.Add(textT);
                            List<int> listRow = GeneralFunctions.GetRowIndexInSViewByCompares(SheetInfo, tableInfo, listCols, listString);
                            if (listRow.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_c - 1, msg_0066);
                                levelWarningCurent = 2;
                            }
                        }
                        // Type "02" uses the same five-column key but marks C with msg_0109. Rows
                        // of type "03" get no whole-row duplicate check.
                        if (transactionType == "02")
                        {
                            List<int> listCols = new List<int>();
                            listCols.Add(cols_ap);
                            listCols.Add(cols_q);
                            listCols.Add(cols_m);
                            listCols.Add(cols_r);
                            listCols.Add(cols_t);
                            List<string> listString = new List<string>();
                            listString.Add(transactionType);
                            listString.Add(textQ);
                            listString.Add(textM);
                            listString.Add(textR);
                            listString.Add(textT);
                            List<int> listRow = GeneralFunctions.GetRowIndexInSViewByCompares(SheetInfo, tableInfo, listCols, listString);
                            if (listRow.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(SheetInfo, data_start_row + row, cols_c - 1, msg_0109);
                                levelWarningCurent = 2;
                            }
                        }
                    }
                    // The tab colour is set inside the Visible block, so a hidden sheet's tab
                    // keeps whatever colour it had before.
                    if (levelWarningCurent == 2)
                        winFpSpread.TabStrip[idxPL03_8c].BackColor = System.Drawing.Color.Pink;
                    else if (levelWarningCurent == 1)
                        winFpSpread.TabStrip[idxPL03_8c].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_8c].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception e)
            {
                // Failures are logged by method name and not rethrown, so the remaining rows are
                // left unchecked for this run.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Runs no cell rules for the idxPL03_9 sheet. While the sheet is visible it only colours
        /// its tab from the level already recorded in levelWarning, using the same pink, yellow and
        /// white mapping as the other checks.
        /// </summary>
        private void checkPL3_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningCurent = 0;
                // When idxPL03_9 has no entry, the level stays 0 and a visible tab turns white.
                levelWarning.TryGetValue(idxPL03_9, out levelWarningCurent);

                SheetView SheetInfo = winFpSpread.Sheets[idxPL03_9];
                if (SheetInfo.Visible)
                {
                    if (levelWarningCurent == 2)
                        winFpSpread.TabStrip[idxPL03_9].BackColor = System.Drawing.Color.Pink;
                    else if (levelWarningCurent == 1)
                        winFpSpread.TabStrip[idxPL03_9].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_9].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as one from reading Sheets or TabStrip at idxPL03_9, is
                // logged under the method name and then swallowed.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
            }
        }


        #endregion
    }
}
