/*
 * Validates one appendix sheet of a declaration grid. For each table on the sheet it clears
 * earlier marks, then checks the header codes and every data row. Header checks cover the
 * incentive code, the tax-office and ct10 codes, and the province cells. Row checks cover
 * mandatory columns, tax-ID formats and year limits. A failing cell is painted pink with a message
 * taken from the last sheet of the spread or from GetMessage. A local error level starts from the
 * caller's levelWarning entry, is raised to 2 on any failure, and in the end only sets the sheet
 * tab's color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        /// <summary>
        /// Runs the whole check for the sheet at idxPL03_3b, with the spread, the declaration data,
        /// the shared header info and the per-sheet warning levels as inputs. Nothing is returned:
        /// results appear only as cell marks and the tab color. levelWarning is read but never
        /// written back.
        /// </summary>
        private void checkPL3_3B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Any exception, including a null header cell or a short tax ID in TTinChung, jumps to
            // the catch below, so the tab color is not updated on that run.
            try
            {
                // If levelWarning has no entry for this sheet, TryGetValue sets hasError to 0, and
                // the tab turns white unless a check below fails.
                int hasError = 0;
                levelWarning.TryGetValue(idxPL03_3b, out hasError);
                // A null sheet entry returns early, before the tab-coloring step, so the tab keeps
                // whatever color it had.
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[idxPL03_3b];
                if (sheet == null) return;

                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[idxPL03_3b];
                // Reads text from row 25, column E of the spread's last sheet.
                // ColumnLettersToIndex gives a 1-based column, so minus one is needed for
                // FarPoint's zero-based Cells indexer.
                string lang_mandatory = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string lang_mandatory_2 = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // These messages are looked up through GetMessage by cell id rather than read
                // straight from a fixed cell.
                string lang_mst = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_205"));
                string lang_macqt = sheetView.FpSpread.Sheets[sheetView.FpSpread.Sheets.Count - 1].Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string lang_mst_error = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_30"));
                string lang_mst_not_num = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_65"));
                string lang_mst_not_five = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66"));
                string lang_mst_not_right = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_74"));
                string lang_mst_not_right_2 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_75"));
                string lang_mst_0117 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_76"));
                string lang_macqt_not_right = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_214"));
                string lang_macqt_not_right_2 = HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_215"));

                // All column indices here are 1-based. Cell reads subtract one, but the V/X copies
                // are passed unconverted to the year check, which therefore takes 1-based
                // coordinates.
                int colFrom_D = HTKKFile.ColumnLettersToIndex("D");
                int colFrom_F = HTKKFile.ColumnLettersToIndex("F");
                int colFrom_I = HTKKFile.ColumnLettersToIndex("I");
                int colFrom_K = HTKKFile.ColumnLettersToIndex("K");
                int colFrom_L = HTKKFile.ColumnLettersToIndex("L");
                int colFrom_Q = HTKKFile.ColumnLettersToIndex("Q");
                int colFrom_R = HTKKFile.ColumnLettersToIndex("R");
                int colFrom_V = HTKKFile.ColumnLettersToIndex("V");
                int colFrom_X = HTKKFile.ColumnLettersToIndex("X");
                int colFrom_BA = HTKKFile.ColumnLettersToIndex("BA");
                int colFrom_V_1 = HTKKFile.ColumnLettersToIndex("V");
                int colFrom_X_1 = HTKKFile.ColumnLettersToIndex("X");


                if (sheet != null)
                {

                    // Holds the joined tax-office and ct10 keys of the tables already seen in this
                    // call, so the duplicate check spans every table on the sheet.
                    List<string> lstUuDai = new List<string>();

                    // Each table carries its own header cells and data rows, so every check below
                    // runs once per table.
                    for (int t = 0; t < sheet.Tables.Count; t++)
                    {
                        HTKKCMCTableInfo tbl = sheet.Tables[t];

                        // DataLocationTemplateRowStart is 1-based. For example, a value of 10
                        // gives zero-based row 9, and data row r then sits at sheet row 9 + r.
                        int startTemplateRow = tbl.Location.DataLocationTemplateRowStart - 1;

                        string[] TT = new string[tbl.RowsInfo.Cells.Count];
                        // Find returns null when no header cell has that Path. The first
                        // dereference below would then throw and end the whole check via the
                        // catch.
                        HTKKCMCCellInfo cell_uuDai_ten = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                        HTKKCMCCellInfo cell_uuDai_ma = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));

                        HTKKCMCCellInfo cell_pathCucThue23 = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                        HTKKCMCCellInfo cell_pathMaCucThue23 = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));

                        HTKKCMCCellInfo cell_ct10_ten = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                        HTKKCMCCellInfo cell_ct10_ma = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));

                        HTKKCMCCellInfo cell_ct09c_ten = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                        HTKKCMCCellInfo cell_ct09c_ma = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                        HTKKCMCCellInfo cell_ct09b_ten = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                        HTKKCMCCellInfo cell_ct09b_ma = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                        HTKKCMCCellInfo cell_ct09a_ten = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                        HTKKCMCCellInfo cell_ct09a_ma = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                        // Each name cell has its earlier validation removed before being checked
                        // again. Only the name cells are reset, because marks are placed on name
                        // cells even though the codes are read from the neighbouring code cells.
                        HTKKFile.RemoveValidate(sheetView, cell_uuDai_ten.CellTemplate.RowIndex - 1, cell_uuDai_ten.CellTemplate.ColIndex - 1, false);

                        HTKKFile.RemoveValidate(sheetView, cell_pathCucThue23.CellTemplate.RowIndex - 1, cell_pathCucThue23.CellTemplate.ColIndex - 1, false);

                        HTKKFile.RemoveValidate(sheetView, cell_ct10_ten.CellTemplate.RowIndex - 1, cell_ct10_ten.CellTemplate.ColIndex - 1, false);

                        HTKKFile.RemoveValidate(sheetView, cell_ct09c_ten.CellTemplate.RowIndex - 1, cell_ct09c_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell_ct09b_ten.CellTemplate.RowIndex - 1, cell_ct09b_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheetView, cell_ct09a_ten.CellTemplate.RowIndex - 1, cell_ct09a_ten.CellTemplate.ColIndex - 1, false);

                        // The codes are read as the cells' displayed text, so an empty cell gives
                        // an empty string rather than null.
                        string maUuDai = sheetView.Cells[cell_uuDai_ma.CellTemplate.RowIndex - 1, cell_uuDai_ma.CellTemplate.ColIndex - 1].Text;
                        string maCucthue = sheetView.Cells[cell_pathMaCucThue23.CellTemplate.RowIndex - 1, cell_pathMaCucThue23.CellTemplate.ColIndex - 1].Text;
                        string maCuctt = sheetView.Cells[cell_ct10_ma.CellTemplate.RowIndex - 1, cell_ct10_ma.CellTemplate.ColIndex - 1].Text;
                        // The tax-office code and the ct10 code are joined into one key; the first
                        // table with a given key is accepted, and every later table with the same
                        // non-empty key is marked on both name cells.
                        string code = maCucthue + maCuctt;
                        if (!string.IsNullOrEmpty(code) && lstUuDai.Contains(code))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell_pathCucThue23.CellTemplate.RowIndex - 1, cell_pathCucThue23.CellTemplate.ColIndex - 1, lang_macqt_not_right, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell_ct10_ten.CellTemplate.RowIndex - 1, cell_ct10_ten.CellTemplate.ColIndex - 1, lang_macqt_not_right, 0);
                            hasError = 2;
                        }
                        else
                        {
                            // An empty key is also added here, but it can never trigger the
                            // duplicate branch because that branch needs a non-empty key.
                            lstUuDai.Add(code);
                        }

                        // A missing incentive code marks the incentive name cell with the
                        // mandatory message.
                        if (string.IsNullOrEmpty(maUuDai))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, cell_uuDai_ten.CellTemplate.RowIndex - 1, cell_uuDai_ten.CellTemplate.ColIndex - 1, lang_mandatory, 0);
                            hasError = 2;
                        }

                        // The tax-office checks apply only when the incentive code equals
                        // UU_DAI_KHAC_TINH. Each helper returns true when it has found and marked
                        // an error. The second helper compares the chosen office with
                        // TTinChung.maCQTCapCuc.
                        if (maUuDai == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapCQT(sheetView, cell_pathCucThue23, cell_pathMaCucThue23, cell_ct10_ten, cell_ct10_ma))
                                hasError = 2;

                            if (CheckCQTKhac_TSC(sheetView, TTinChung.maCQTCapCuc, cell_pathCucThue23, cell_pathMaCucThue23))
                                hasError = 2;
                        }

                        // The province cells (ct09a, ct09b, ct09c) are checked under the same
                        // incentive condition, as a separate step after the tax-office checks.
                        if (maUuDai == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapTinh(sheetView, cell_ct09c_ten, cell_ct09c_ma, cell_ct09b_ten,
                            cell_ct09b_ma, cell_ct09a_ten, cell_ct09a_ma))
                                hasError = 2;
                        }

                        // Rows are assumed contiguous from startTemplateRow, one per entry in
                        // RowsValues. A table with no rows still gets its header checks above.
                        for (int row = 0; row < tbl.RowsValues.Count; row++)
                        {
                            // Clears old marks on each column that this loop may mark. Column BA
                            // is read but never marked, because its errors are shown on column L.
                            HTKKFile.RemoveValidate(sheetView, startTemplateRow + row, colFrom_D - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startTemplateRow + row, colFrom_F - 1, false);

                            HTKKFile.RemoveValidate(sheetView, startTemplateRow + row, colFrom_I - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startTemplateRow + row, colFrom_K - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startTemplateRow + row, colFrom_L - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startTemplateRow + row, colFrom_Q - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startTemplateRow + row, colFrom_R - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startTemplateRow + row, colFrom_V - 1, false);
                            HTKKFile.RemoveValidate(sheetView, startTemplateRow + row, colFrom_X - 1, false);

                            string TT_D = sheetView.Cells[startTemplateRow + row, colFrom_D - 1].Text;
                            string TT_F = sheetView.Cells[startTemplateRow + row, colFrom_F - 1].Text;
                            string TT_I = sheetView.Cells[startTemplateRow + row, colFrom_I - 1].Text;
                            string TT_K = sheetView.Cells[startTemplateRow + row, colFrom_K - 1].Text;
                            string TT_L = sheetView.Cells[startTemplateRow + row, colFrom_L - 1].Text;
                            string TT_Q = sheetView.Cells[startTemplateRow + row, colFrom_Q - 1].Text;
                            string TT_R = sheetView.Cells[startTemplateRow + row, colFrom_R - 1].Text;
                            string TT_V = sheetView.Cells[startTemplateRow + row, colFrom_V - 1].Text;
                            string TT_X = sheetView.Cells[startTemplateRow + row, colFrom_X - 1].Text;
                            string TT_BA = sheetView.Cells[startTemplateRow + row, colFrom_BA - 1].Text;

                            // Passes row + 1 because this helper works in 1-based coordinates,
                            // like the 1-based V and X indices. With startTemplateRow 9 and row 0,
                            // the helper gets row 10.
                            if (CheckKhongDuocLonHonNamHienTai(sheetView, startTemplateRow + row + 1, colFrom_V_1))
                                hasError = 2;

                            if (CheckKhongDuocLonHonNamHienTai(sheetView, startTemplateRow + row + 1, colFrom_X_1))
                                hasError = 2;

                            // Column D is mandatory in every row.
                            if (string.IsNullOrEmpty(TT_D))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_D - 1, lang_mandatory, 0);
                                hasError = 2;
                            }
                            // Column F is optional. It is validated only when filled, and the rule
                            // depends on the incentive code.
                            if (!string.IsNullOrEmpty(TT_F))
                            {
                                if (!string.IsNullOrEmpty(TT_F) && maUuDai != UU_DAI_KHAC_TINH)
                                {
                                    // Outside UU_DAI_KHAC_TINH, any filled value must pass the
                                    // general tax-ID check, whatever its length.
                                    if (!ValidateBase.CheckMaSoThue(TT_F))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_F - 1, lang_mst, 0);
                                        hasError = 2;
                                    }
                                }
                                else
                                {
                                    // Under UU_DAI_KHAC_TINH the length picks the rule. For
                                    // example, "12345" (length 5) goes to the five-digit check. A
                                    // 13- or 14-character value goes to the full check plus a
                                    // prefix comparison. Any other length is marked with the E_65
                                    // message.
                                    if (TT_F.Length == 5)
                                    {
                                        if (!ValidateBase.CheckMaSoThue5So(TT_F))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_F - 1, lang_mst_not_five, 0);
                                            hasError = 2;
                                        }
                                    }
                                    else if (TT_F.Length == 13 || TT_F.Length == 14)
                                    {
                                        // A 13- or 14-character value is accepted only if it
                                        // passes CheckMaSoThue and its first ten characters equal
                                        // the first ten of TTinChung.mst. A declarant ID shorter
                                        // than ten characters makes Substring throw.
                                        if (!ValidateBase.CheckMaSoThue(TT_F))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_F - 1, lang_mst_error, 0);
                                            hasError = 2;
                                        }
                                        else if (TT_F.Substring(0, 10) != TTinChung.mst.Substring(0, 10))
                                        {
                                            // A valid ID that belongs to a different ten-character
                                            // base ID is marked with the E_74 message.
                                            HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_F - 1, lang_mst_not_right, 0);
                                            hasError = 2;
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_F - 1, lang_mst_not_num, 0);
                                        hasError = 2;
                                    }
                                }
                            }

                            // Column K is mandatory.
                            if (string.IsNullOrEmpty(TT_K))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_K - 1, lang_mandatory, 0);
                                hasError = 2;
                            }
                            // Column L is checked in order: empty L gives the mandatory message. A
                            // filled L with an empty BA cell gives the E_215 message. A BA value
                            // of exactly "0117" gives the E_76 message. All three marks go on L.
                            if (string.IsNullOrEmpty(TT_L))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_L - 1, lang_mandatory, 0);
                                hasError = 2;
                            }
                            else if (string.IsNullOrEmpty(TT_BA))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_L - 1, lang_macqt_not_right_2, 0);
                                hasError = 2;
                            }
                            else
                            {
                                if (TT_BA == "0117")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_L - 1, lang_mst_0117, 0);
                                    hasError = 2;
                                }
                            }

                            // Column Q is mandatory.
                            if (string.IsNullOrEmpty(TT_Q))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_Q - 1, lang_mandatory, 0);
                                hasError = 2;
                            }
                            // Column R is mandatory.
                            if (string.IsNullOrEmpty(TT_R))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startTemplateRow + row, colFrom_R - 1, lang_mandatory, 0);
                                hasError = 2;
                            }
                        }
                    }
                }

                // Level 2 paints the tab pink. Level 1 can only come from the incoming
                // levelWarning value, because the checks here only ever set 2, and it gives
                // yellow. Any other level gives white.
                if (hasError == 2)
                    winFpSpread.TabStrip[idxPL03_3b].BackColor = Color.Pink;
                else if (hasError == 1)
                    winFpSpread.TabStrip[idxPL03_3b].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_3b].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                // The exception is logged with this method's name and then swallowed, so the
                // caller carries on and any marks already set stay on the sheet.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
