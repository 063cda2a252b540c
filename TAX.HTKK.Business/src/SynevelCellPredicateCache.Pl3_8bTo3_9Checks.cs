/*
 * Validates three appendix sheets of a FarPoint spread, the ones at idxPL03_8b, idxPL03_8c and
 * idxPL03_9, inside the partial SynevelCellPredicateCache class. Each method starts from the level
 * already stored for its sheet in levelWarning. It marks each failing cell through
 * HTKKFile.SetNodeBackGroundPink with a message and sets its local level to 2 for every failure.
 * It then paints the sheet's tab pink, yellow or white from that level. The methods share nothing
 * but the spread, read levelWarning without writing to it, and can run in any order; an exception
 * is logged and swallowed, so one thrown before the last step leaves the tab color unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Drawing;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class SynevelCellPredicateCache
    {
        /// <summary>
        /// Checks every table of the 8b sheet: first the header cells of each table (tax code
        /// format, the column AI value, the header value in column F), then each data row (column E
        /// on non-blank rows, four required cells, duplicate keys, and a single "01" in column AU).
        /// </summary>
        private void checkPL3_8b(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                /*
                 * level = 0 -> không có lỗi nào
                 * level = 1 -> lỗi cảnh báo
                 * level = 2 -> lỗi không được lưu
                 */

                int level = 0;
                // TryGetValue leaves level at 0 when the dictionary has no entry for this sheet.
                // Below, level is only ever set to 2, so the tab ends up yellow only when the
                // stored level was 1 and this pass finds nothing.
                levelWarning.TryGetValue(idxPL03_8b, out level);

                // When the sheet info is null the method returns before touching the tab, so the
                // tab keeps whatever color it had; the spread sheet and the sheet info are both
                // looked up by the same idxPL03_8b.
                HTKKCMCSheetInfo ctSheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8b];
                if (ctSheetInfo == null)
                    return;

                SheetView sheetViewCTieu = winFpSpread.Sheets[idxPL03_8b];
                // Positions in each table's Header.StaticCells list; cell 0 is used directly below
                // for the header row.
                int tblIndexCol1 = 1;
                int tblIndexCol2 = 2;

                // These five message texts come from column E of the last sheet in the spread, at
                // zero-based rows 25, 29, 79, 64 and 175. The letter index is reduced by 1 here,
                // as in every Cells access in this file, to fit the zero-based Cells indexer.
                string NOT_InputColumnTKTS = sheetViewCTieu.FpSpread.Sheets[sheetViewCTieu.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string NOT_ColumnTKTS = sheetViewCTieu.FpSpread.Sheets[sheetViewCTieu.FpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string NOT_InputColumnTKTS_g_k = sheetViewCTieu.FpSpread.Sheets[sheetViewCTieu.FpSpread.Sheets.Count - 1].Cells[79, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string NOT_ColumnKT = sheetViewCTieu.FpSpread.Sheets[sheetViewCTieu.FpSpread.Sheets.Count - 1].Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string NOT_ValidateSame_Lt = sheetViewCTieu.FpSpread.Sheets[sheetViewCTieu.FpSpread.Sheets.Count - 1].Cells[175, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // The remaining messages are resolved by cell id once per call, before the table
                // loop, so every table and row reuses the same strings.
                string Msg_tktsiddt = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_68"));
                string Msg_dmthh = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_30"));
                string Msg_dv = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_70"));
                string Msg_tktslq = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_66"));
                string Msg_ctht = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_71"));
                string Msg_tlqs = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_72"));
                string Msg_nnn1 = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_73"));
                string Msg_LKttManhNghiCT = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_207"));

                int[] cCell_tktslq = GeneralFunctions.ArrayCellId("AU_7");
                int[] cCell_fromtkqh = GeneralFunctions.ArrayCellId("AU_8");

                // Column letters are turned into indexes once; each later Cells access and
                // RemoveValidate call subtracts 1 from them.
                int col_mstn = HTKKFile.ColumnLettersToIndex("E");
                int col_tktmhh = HTKKFile.ColumnLettersToIndex("F");
                int line_qhhv = HTKKFile.ColumnLettersToIndex("P");
                int col_ctkqh = HTKKFile.ColumnLettersToIndex("T");
                int col_LtTSCuaDN_Theo_At312 = HTKKFile.ColumnLettersToIndex("BE");
                int col_0102_mstcsdt = HTKKFile.ColumnLettersToIndex("R");
                int col_0102_dclhc = HTKKFile.ColumnLettersToIndex("AV");
                int col_0102_tcncu16_dv = HTKKFile.ColumnLettersToIndex("V");
                int col_0102_tcncu16_spc = HTKKFile.ColumnLettersToIndex("AX");
                int col_0102_som = HTKKFile.ColumnLettersToIndex("AA");
                int col_0102_tthh = HTKKFile.ColumnLettersToIndex("AY");
                int col_NgNhanUyNhiem_vgp = HTKKFile.ColumnLettersToIndex("AF");
                int col_NgNhanUyNhiem_Slpthh = HTKKFile.ColumnLettersToIndex("AI");
                int col_NgNhanUyNhiem_Bl = HTKKFile.ColumnLettersToIndex("AM");
                int col_fromtkqh = HTKKFile.ColumnLettersToIndex("AU");

                if (ctSheetInfo != null)
                {
                    // Each table is checked on its own, header first and then its rows, and all of
                    // them feed the one level variable, so one failing table is enough to make the
                    // tab pink.
                    for (int idxTable = 0; idxTable < ctSheetInfo.Tables.Count; idxTable++)
                    {
                        HTKKCMCTableInfo tblData = ctSheetInfo.Tables[idxTable];
                        // tblDataRow is the zero-based row of the table's first data row, and row
                        // idxRow of RowsValues sits at tblDataRow + idxRow. Example: a template
                        // start of 15 gives row 14 for the first data row and 16 for the third.
                        int tblDataRow = tblData.Location.DataLocationTemplateRowStart - 1;
                        string[] arrChecked = new string[tblData.RowsInfo.Cells.Count];
                        // The first three static header cells give template positions. Cell 0
                        // supplies the header row where the AI and F marks go. Cell 1 supplies the
                        // cell read into value_col12. Cell 2 supplies the cell read into
                        // value_col13 and the row for the column AU read.
                        int rowIndex = tblData.Header.StaticCells[0].CellTemplate.RowIndex;
                        int row_d_tkts = tblData.Header.StaticCells[tblIndexCol1].CellTemplate.RowIndex;
                        int col_d_tkts = tblData.Header.StaticCells[tblIndexCol1].CellTemplate.ColIndex;
                        int row_e_nnn = tblData.Header.StaticCells[tblIndexCol2].CellTemplate.RowIndex;
                        int col_e_nnn = tblData.Header.StaticCells[tblIndexCol2].CellTemplate.ColIndex;

                        //Xóa validate
                        HTKKFile.RemoveValidate(sheetViewCTieu, rowIndex - 1, col_NgNhanUyNhiem_Slpthh - 1, false);
                        // The header cells are cleared before any check below marks them, so no
                        // mark set in this pass is removed by this clearing.
                        HTKKFile.RemoveValidate(sheetViewCTieu, rowIndex - 1, col_tktmhh - 1, false);
                        HTKKFile.RemoveValidate(sheetViewCTieu, row_e_nnn - 1, col_e_nnn - 1, false);

                        //Gán giá trị
                        string value_col12 = sheetViewCTieu.Cells[row_d_tkts - 1, col_d_tkts - 1].Text;
                        string value_col13 = sheetViewCTieu.Cells[row_e_nnn - 1, col_e_nnn - 1].Text;
                        string value_col13_NAM = sheetViewCTieu.Cells[row_e_nnn - 1, col_fromtkqh - 1].Text;

                        //Kiểm tra định dạng mã số thuế
                        if (!string.IsNullOrEmpty(value_col13) && !ValidateBase.CheckMaSoThue(value_col13))
                        {
                            // Reached only for a non-empty value_col13 that CheckMaSoThue rejects;
                            // an empty cell passes this check without a mark.
                            HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, row_e_nnn - 1, col_e_nnn - 1, NOT_InputColumnTKTS_g_k, 0);
                            level = 2;
                        }

                        //Giá trị cột AI phải bằng 100
                        {
                            // A null cell converts to 0, so an empty percentage fails the "must be
                            // 100" rule the same way as any value other than 100. Rounding to 6
                            // decimals drops double leftovers of a sum such as 33.33 + 33.33 + 33.34.
                            double nguyenGia = Convert.ToDouble((object)sheetViewCTieu.Cells[rowIndex - 1, col_NgNhanUyNhiem_Slpthh - 1].Value);
                            // Example: 99.9999999 rounds to 100.000000 and passes, while 99.99 or
                            // an empty cell is marked with Msg_ctht.
                            if (Math.Round(nguyenGia, 6) != 100)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, rowIndex - 1, col_NgNhanUyNhiem_Slpthh - 1, Msg_ctht, 0);
                                level = 2;
                            }
                        }

                        //Giá trị tiêu đề phải khác rỗng, không lặp lại và bảng phải có tối thiểu 2 dòng
                        List<int> listRowIndex1 = GeneralFunctions.GetRowIndexInSViewByCompareHeader(sheetViewCTieu, ctSheetInfo.Tables, col_tktmhh, value_col12);
                        // The else-if chain puts at most one message on the header F cell, in this
                        // priority: empty, repeated in another table, fewer than two data rows.
                        // Example: a filled, unique header over a one-row table gets Msg_tlqs, but
                        // a repeated header over a one-row table gets only Msg_LKttManhNghiCT.
                        if (string.IsNullOrEmpty(value_col12))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, rowIndex - 1, col_tktmhh - 1, NOT_InputColumnTKTS, 0);
                            level = 2;
                        }
                        else if (listRowIndex1.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, rowIndex - 1, col_tktmhh - 1, Msg_LKttManhNghiCT, 0);
                            level = 2;
                        }
                        else if (tblData.RowsValues.Count < 2)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, rowIndex - 1, col_tktmhh - 1, Msg_tlqs, 0);
                            level = 2;
                        }

                        // Every row in RowsValues is visited, blank or not; the blank test below
                        // only gates the column E rule.
                        for (int idxRow = 0; idxRow < tblData.RowsValues.Count; idxRow++)
                        {
                            //Xóa validate
                            HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_mstn - 1, false);
                            HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_ctkqh - 1, false);
                            HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_0102_mstcsdt - 1, false);
                            HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_0102_tcncu16_dv - 1, false);
                            HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_0102_som - 1, false);
                            HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_mstn - 1, false);

                            //Gán giá trị
                            string value_S = sheetViewCTieu.Cells[tblDataRow + idxRow, col_fromtkqh - 1].Text;
                            // The names do not follow the columns: value_D is column E, value_E F,
                            // value_V P, value_AA T, value_S_A R, value_T V, value_U AA, value_S
                            // AU, value_AH BE, valueAC AF and valueAF AI.
                            string value_D = sheetViewCTieu.Cells[tblDataRow + idxRow, col_mstn - 1].Text;
                            string value_E = sheetViewCTieu.Cells[tblDataRow + idxRow, col_tktmhh - 1].Text;
                            string value_V = sheetViewCTieu.Cells[tblDataRow + idxRow, line_qhhv - 1].Text;
                            string value_AA = sheetViewCTieu.Cells[tblDataRow + idxRow, col_ctkqh - 1].Text;
                            string value_AH = sheetViewCTieu.Cells[tblDataRow + idxRow, col_LtTSCuaDN_Theo_At312 - 1].Text;
                            string value_S_A = sheetViewCTieu.Cells[tblDataRow + idxRow, col_0102_mstcsdt - 1].Text;
                            string value_T = sheetViewCTieu.Cells[tblDataRow + idxRow, col_0102_tcncu16_dv - 1].Text;
                            string value_U = sheetViewCTieu.Cells[tblDataRow + idxRow, col_0102_som - 1].Text;
                            double valueAC = ConvertHelpers.ConvertToDouble((object)sheetViewCTieu.Cells[tblDataRow + idxRow, col_NgNhanUyNhiem_vgp - 1].Value);
                            double valueAF = ConvertHelpers.ConvertToDouble((object)sheetViewCTieu.Cells[tblDataRow + idxRow, col_NgNhanUyNhiem_Slpthh - 1].Value);

                            // A row counts as blank only when the six listed text cells are empty
                            // and both AF and AI convert to 0. Columns AU, BE and AA play no part,
                            // so a row filled only in those columns still counts as blank.
                            bool isRow_tktsKh = true;
                            if (!String.IsNullOrEmpty(value_D) || !String.IsNullOrEmpty(value_E) || !String.IsNullOrEmpty(value_V) || !String.IsNullOrEmpty(value_AA) || !String.IsNullOrEmpty(value_S_A) || !String.IsNullOrEmpty(value_T)
                                || valueAC != 0 || valueAF != 0) isRow_tktsKh = false;
                            //Dòng có dữ liệu thì cột E phải khác rỗng
                            if (!isRow_tktsKh)
                            {
                                // Only a non-blank row needs column E. Example: a row holding just
                                // an AI value of 50 and an empty E is marked here.
                                if (String.IsNullOrEmpty(value_D))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mstn - 1, NOT_InputColumnTKTS, 0);
                                    level = 2;
                                }
                            }

                            //Kiểm tra trùng dữ liệu các cột T, R, V, AA
                            {
                                // The key is columns T, R, V and AA taken together, so rows are
                                // duplicates only when all four match. Two rows equal in T, R and
                                // V but different in AA are not marked. Count > 1 is read as this
                                // row plus at least one other, and each matching row gets the mark
                                // on all four cells when its own turn comes.
                                List<int> listCkCheck = new List<int>() { col_ctkqh, col_0102_mstcsdt, col_0102_tcncu16_dv, col_0102_som };
                                List<string> listValueCheck = new List<string>() { value_AA, value_S_A, value_T, value_U };

                                List<int> listRowIndex = GeneralFunctions.GetRowIndexInSViewByCompares(sheetViewCTieu, tblData, listCkCheck, listValueCheck);
                                if (listRowIndex.Count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_ctkqh - 1, NOT_ValidateSame_Lt, 0);
                                    HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_0102_mstcsdt - 1, NOT_ValidateSame_Lt, 0);
                                    HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_0102_tcncu16_dv - 1, NOT_ValidateSame_Lt, 0);
                                    HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_0102_som - 1, NOT_ValidateSame_Lt, 0);
                                    level = 2;
                                }
                            }

                            //Kiểm tra ô T phải nhập tối thiểu
                            if (string.IsNullOrEmpty(value_AA) && !sheetViewCTieu.Cells[tblDataRow + idxRow, col_ctkqh - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_ctkqh - 1, NOT_InputColumnTKTS, 0);
                                level = 2;
                            }
                            //Kiểm tra ô R phải nhập tối thiểu
                            if (string.IsNullOrEmpty(value_S_A) && !sheetViewCTieu.Cells[tblDataRow + idxRow, col_0102_mstcsdt - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_0102_mstcsdt - 1, NOT_InputColumnTKTS, 0);
                                level = 2;
                            }
                            //Kiểm tra ô V phải nhập tối thiểu
                            if (string.IsNullOrEmpty(value_T) && !sheetViewCTieu.Cells[tblDataRow + idxRow, col_0102_tcncu16_dv - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_0102_tcncu16_dv - 1, NOT_InputColumnTKTS, 0);
                                level = 2;
                            }
                            //Kiểm tra ô AA phải nhập tối thiểu
                            if (string.IsNullOrEmpty(value_U) && !sheetViewCTieu.Cells[tblDataRow + idxRow, col_0102_som - 1].Locked)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_0102_som - 1, NOT_InputColumnTKTS, 0);
                                level = 2;
                            }

                            //Giá trị "01" ở cột AU chỉ được xuất hiện một lần
                            List<int> listRowIndex2 = GeneralFunctions.GetRowIndexInSViewByCompare(sheetViewCTieu, tblData, col_fromtkqh, "01");
                            if (value_S == "01" && listRowIndex2.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mstn - 1, Msg_nnn1, 0);
                                level = 2;
                            }
                        }
                    }
                }

                // No table resets level, so the color shows the worst result across all tables of
                // the sheet, combined with the stored level.
                if (level == 2) 
                    winFpSpread.TabStrip[idxPL03_8b].BackColor = Color.Pink;
                else if (level == 1) 
                    winFpSpread.TabStrip[idxPL03_8b].BackColor = Color.Yellow;
                else 
                    winFpSpread.TabStrip[idxPL03_8b].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // An exception ends the method where it happened, so the remaining tables and the
                // tab color are skipped, and the caller is not told.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the first table of the 8c sheet row by row, only while the sheet is visible. The
        /// AP code of each row decides the rules: codes 01 to 03 trigger a CQT check and an
        /// M-column repeat check, 01 needs a 13 or 14 character tax code in J, 02 a five-character
        /// code in J, and 01 and 02 rows are checked for duplicates across AP, Q, M, R and T.
        /// </summary>
        private void checkPL3_8c(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                /*
                 * level = 0 -> không có lỗi nào
                 * level = 1 -> lỗi cảnh báo
                 * level = 2 -> lỗi không được lưu
                 */

                int level = 0;
                // As in the 8b check, a missing entry leaves level at 0, and only 2 is ever
                // assigned below.
                levelWarning.TryGetValue(idxPL03_8c, out level);
                SheetView sheetViewCTieu = winFpSpread.Sheets[idxPL03_8c];
                // A hidden sheet is skipped completely, its tab color included.
                if (sheetViewCTieu.Visible == true)
                {
                    string Msg_LKttLoaiTS = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_26"));
                    string Msg_LKttManhNghiCT = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_68"));
                    string Msg_VCCNUdThongTu1402014TTBTC = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_196"));
                    string Msg_VCCNUdThongTu1602014TTBTC = HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_197"));

                    HTKKCMCSheetInfo ctSheetInfo = ToKhaiInfo.SheetInfos[idxPL03_8c];
                    // Only the first table of the sheet is read; tblDataRow is zero-based as in
                    // the 8b check.
                    HTKKCMCTableInfo tblData = ctSheetInfo.Tables[0];
                    int tblDataRow = tblData.Location.DataLocationTemplateRowStart - 1;
                    string value_col2;
                    string value_G;
                    string value_D;
                    string value_E;
                    string value_H;
                    string value_I;
                    string value_K;                                        

                    int col_ccdc = HTKKFile.ColumnLettersToIndex("C");
                    int col_gtddc = HTKKFile.ColumnLettersToIndex("AP");
                    int col_tspn = HTKKFile.ColumnLettersToIndex("E");
                    int col_mstbt = HTKKFile.ColumnLettersToIndex("J");
                    int col_mctsddc = HTKKFile.ColumnLettersToIndex("Q");
                    int col_mshhdvt = HTKKFile.ColumnLettersToIndex("M");
                    int col_ngsgtc = HTKKFile.ColumnLettersToIndex("R");
                    int col_sltscd = HTKKFile.ColumnLettersToIndex("T");
                    int col_ntlkc = HTKKFile.ColumnLettersToIndex("AS");
                    int col_ngttt = HTKKFile.ColumnLettersToIndex("AI");

                    for (int idxRow = 0; idxRow < tblData.RowsValues.Count; idxRow++)
                    {
                        // value_col1 is column C, value_col2 AP, value_D E, value_E J, value_G Q,
                        // value_H M, value_I R and value_K T; the values are read before the cells
                        // are cleared.
                        string value_col1 = sheetViewCTieu.Cells[tblDataRow + idxRow, col_ccdc - 1].Text;
                        value_col2 = sheetViewCTieu.Cells[tblDataRow + idxRow, col_gtddc - 1].Text;
                        value_D = sheetViewCTieu.Cells[tblDataRow + idxRow, col_tspn - 1].Text;
                        value_E = sheetViewCTieu.Cells[tblDataRow + idxRow, col_mstbt - 1].Text;
                        value_G = sheetViewCTieu.Cells[tblDataRow + idxRow, col_mctsddc - 1].Text;
                        value_H = sheetViewCTieu.Cells[tblDataRow + idxRow, col_mshhdvt - 1].Text;
                        value_I = sheetViewCTieu.Cells[tblDataRow + idxRow, col_ngsgtc - 1].Text;
                        value_K = sheetViewCTieu.Cells[tblDataRow + idxRow, col_sltscd - 1].Text;

                        //Xóa validate
                        HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_ccdc - 1, false);
                        HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_tspn - 1, false);
                        HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_mstbt - 1, false);
                        HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_mshhdvt - 1, false);
                        HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_mctsddc - 1, false);
                        HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_ngsgtc - 1, false);
                        HTKKFile.RemoveValidate(sheetViewCTieu, tblDataRow + idxRow, col_sltscd - 1, false);

                        //Cột C và cột AP không được để trống
                        if (string.IsNullOrEmpty(value_col1) || string.IsNullOrEmpty(value_col2))
                        {
                            // Both C and AP are tested, but only the C cell is marked, so an empty
                            // AP shows its error on column C.
                            HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_ccdc - 1, HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_26")), 0);
                            level = 2;
                        }

                        //Kiểm tra ô M15 phải nhập tối thiểu
                        if (string.IsNullOrEmpty(value_H) && !sheetViewCTieu.Cells[tblDataRow + idxRow, col_mshhdvt - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mshhdvt - 1, Msg_LKttLoaiTS, 0);
                            level = 2;
                        }
                        //Kiểm tra ô Q15 phải nhập tối thiểu
                        if (string.IsNullOrEmpty(value_G) && !sheetViewCTieu.Cells[tblDataRow + idxRow, col_mctsddc - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mctsddc - 1, Msg_LKttLoaiTS, 0);
                            level = 2;
                        }
                        //Kiểm tra ô R15 phải nhập tối thiểu
                        if (string.IsNullOrEmpty(value_I))
                        {
                            // Unlike the M, Q and T checks, this one ignores Locked, so an empty R
                            // cell is marked even when locked.
                            HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_ngsgtc - 1, Msg_LKttLoaiTS, 0);
                            level = 2;
                        }
                        //Kiểm tra ô T15 phải nhập tối thiểu
                        if (string.IsNullOrEmpty(value_K) && !sheetViewCTieu.Cells[tblDataRow + idxRow, col_sltscd - 1].Locked)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_sltscd - 1, Msg_LKttLoaiTS, 0);
                            level = 2;
                        }

                        //Kiểm tra theo CQT và trùng giá trị cột M
                        if (value_col2 == "01" || value_col2 == "02" || value_col2 == "03")
                        {
                            // The helper gets the row as tblDataRow + idxRow + 1, one more than
                            // the zero-based Cells row. Example: 15 for the first row when the
                            // template start is 15. A true result raises level to 2 without any
                            // mark set here.
                            if (GeneralFunctions.CheckTinhTheoCQTDangBangKhac_TSC(TTinChung.maCQTCapCuc, TTinChung.maCQTNoiNop, sheetViewCTieu, col_mshhdvt, col_ngttt, col_mctsddc, col_ntlkc, -1, -1, -1, tblDataRow + idxRow + 1))
                                level = 2;
                            // This counts every row of the table with the same M value, whatever
                            // its AP code, but only rows coded 01, 02 or 03 reach this test.
                            // Example: if an 01 row and an 04 row share M, only the 01 row is
                            // marked.
                            List<int> listRowIndex = GeneralFunctions.GetRowIndexInSViewByCompare(sheetViewCTieu, tblData, col_mshhdvt, value_H);
                            if (listRowIndex.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mshhdvt - 1, Msg_LKttManhNghiCT, 0);
                                level = 2;
                            }
                        }

                        //Mã số thuế
                        if (value_col2 == "01")
                        {
                            //Kiểm tra ô J15 phải có giá trị nhập vào
                            if (string.IsNullOrEmpty(value_E))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mstbt - 1, HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_53")), 0);
                                level = 2;
                            }
                            else
                            {
                                //Mã số thuế phải có 13 hoặc 14 ký tự và đúng định dạng
                                if (value_E.Length == 13 || value_E.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(value_E))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mstbt - 1, HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_80")), 0);
                                        level = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mstbt - 1, HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_74")), 0);
                                    level = 2;
                                }
                            }
                        }
                        //Mã 5 ký tự
                        else if (value_col2 == "02")
                        {
                            //Ô J15 không được để trống
                            if (string.IsNullOrEmpty(value_E))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mstbt - 1, HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_66")), 0);
                                level = 2;
                            }
                            else
                            {
                                //Mã phải có 5 ký tự
                                if (value_E.Length != 5)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mstbt - 1, HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_66")), 0);
                                    level = 2;
                                }

                                //Mã 5 ký tự phải đúng định dạng
                                if (value_E.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(value_E))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_mstbt - 1, HTKKFile.GetMessage(sheetViewCTieu, GeneralFunctions.ArrayCellId("E_81")), 0);
                                        level = 2;
                                    }
                                }
                            }
                        }

                        //Kiểm tra trùng dữ liệu các cột AP, Q, M, R, T
                        if (value_col2 == "01")
                        {
                            // AP is part of the key, so an 01 row matches only other 01 rows with
                            // the same Q, M, R and T. Each matching row is marked on column C with
                            // the 01-specific message.
                            List<int> listCkCheck1 = new List<int>() { col_gtddc, col_mctsddc, col_mshhdvt, col_ngsgtc, col_sltscd };
                            List<string> listValueCheck1 = new List<string>() { value_col2, value_G, value_H, value_I, value_K };

                            List<int> listRowIndex = GeneralFunctions.GetRowIndexInSViewByCompares(sheetViewCTieu, tblData, listCkCheck1, listValueCheck1);
                            if (listRowIndex.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_ccdc - 1, Msg_VCCNUdThongTu1402014TTBTC, 0);
                                level = 2;
                            }
                        }
                        else if (value_col2 == "02")
                        {
                            // Same key as for 01 but with its own message. Rows coded 03 or
                            // anything else are never checked for this duplicate.
                            List<int> listCkCheck2 = new List<int>() { col_gtddc, col_mctsddc, col_mshhdvt, col_ngsgtc, col_sltscd };
                            List<string> listValueCheck2 = new List<string>() { value_col2, value_G, value_H, value_I, value_K };

                            List<int> listRowIndex = GeneralFunctions.GetRowIndexInSViewByCompares(sheetViewCTieu, tblData, listCkCheck2, listValueCheck2);
                            if (listRowIndex.Count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewCTieu, tblDataRow + idxRow, col_ccdc - 1, Msg_VCCNUdThongTu1602014TTBTC, 0);
                                level = 2;
                            }
                        }
                    }

                    // This is reached only for a visible sheet. Level 1 can come only from
                    // levelWarning, since the checks above assign only 2.
                    if (level == 2) winFpSpread.TabStrip[idxPL03_8c].BackColor = Color.Pink;
                    else if (level == 1) winFpSpread.TabStrip[idxPL03_8c].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[idxPL03_8c].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // As in the 8b check, an exception skips the remaining rows and the tab color, and
                // is only logged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks no cells. For a visible 9 sheet it paints the tab from the level already stored
        /// in levelWarning, white when there is no entry, and it leaves a hidden sheet's tab alone.
        /// </summary>
        private void checkPL3_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                /*
                 * level = 0 -> không có lỗi nào
                 * level = 1 -> lỗi cảnh báo
                 * level = 2 -> lỗi không được lưu
                 */

                int level = 0;
                levelWarning.TryGetValue(idxPL03_9, out level);
                SheetView sheetViewCTieu = winFpSpread.Sheets[idxPL03_9];
                if (sheetViewCTieu.Visible == true)
                {
                    if (level == 2) winFpSpread.TabStrip[idxPL03_9].BackColor = Color.Pink;
                    else if (level == 1) winFpSpread.TabStrip[idxPL03_9].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[idxPL03_9].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed like the other checks, so the tab keeps its previous color.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
