/*
 * Validates the PL03_3B appendix sheet of a declaration grid and colours its tab to show the
 * result. checkPL3_3B looks up the sheet's layout metadata and loads error texts from message ids.
 * For each table it checks the header cells: the incentive code, and a pair of tax authority codes
 * that must not repeat across tables. It then checks every data row's required and formatted
 * columns. Failing cells are marked pink with a message, and any failure raises a shared severity
 * level that decides the tab colour at the end.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win;
using Newtonsoft.Json;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Helper;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public partial class SynevelCellPredicateCache
    {
        /// <summary>
        /// Takes its starting severity from levelWarning for this sheet's index and then only
        /// raises it to 2. The tab is pink for 2, yellow for 1 and white otherwise, so a starting
        /// value of 1 survives as yellow when every check passes. Any exception is logged and stops
        /// the checks.
        /// </summary>
        private void checkPL3_3B(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int color = 0;
                // If the dictionary has no entry for this sheet, TryGetValue leaves color at 0, so
                // the tab ends white unless a check fails.
                levelWarning.TryGetValue(this.idxPL03_3b, out color);
                // Without metadata for this sheet there is nothing to check, and the tab colour is
                // left as it was.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[this.idxPL03_3b];
                if (sheetInfo == null)
                    return;
                SheetView sheet = winFpSpread.Sheets[this.idxPL03_3b];
                // Reads a message text from a fixed cell of the workbook's last sheet.
                // ColumnLettersToIndex gives a 1-based column, so subtracting one converts it to
                // the 0-based index that Cells expects.
                string emptyValRed = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string emptyValRedDG = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Each GetMessage call resolves a message id to the text shown on cells that fail
                // the matching check.
                string errNotCQTMB = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_205"));
                string emptyValRow64 = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errFormatMST = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_30"));
                string errFormatMSTQuan = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_65"));
                string errMST5So = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_66"));
                string errNoMatchMST = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_74"));
                string errFormatMSTDn = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_75"));
                string errNoMatchMSTMax10 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_76"));
                string messErr = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_214"));
                string messErr215 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_215"));
                // These are 1-based column numbers. Every Cells access below subtracts one, while
                // CheckKhongDuocLonHonNamHienTai receives them unchanged.
                int ct01 = HTKKFile.ColumnLettersToIndex("D");
                int ct02 = HTKKFile.ColumnLettersToIndex("F");
                int ct05 = HTKKFile.ColumnLettersToIndex("I");
                int ct06 = HTKKFile.ColumnLettersToIndex("K");
                int ct07 = HTKKFile.ColumnLettersToIndex("L");
                int ct12 = HTKKFile.ColumnLettersToIndex("Q");
                int ct13 = HTKKFile.ColumnLettersToIndex("R");
                int ct14 = HTKKFile.ColumnLettersToIndex("V");
                int ct14a = HTKKFile.ColumnLettersToIndex("X");
                int chiTieu15a = HTKKFile.ColumnLettersToIndex("BA");
                int ct14_nam = HTKKFile.ColumnLettersToIndex("V");
                int ct14a_nam = HTKKFile.ColumnLettersToIndex("X");
                if (sheetInfo != null)
                {
                    // Declared outside the table loop, so the duplicate check below compares tax
                    // authority code pairs across all tables of the sheet, not just within one.
                    List<string> lstBat = new List<string>();
                    for (int c = 0; c < sheetInfo.Tables.Count; c++)
                    {
                        HTKKCMCTableInfo mc = sheetInfo.Tables[c];
                        // The template start row is 1-based. Subtracting one gives the 0-based
                        // grid row of the first data line, and data row r sits at row + r.
                        int row = mc.Location.DataLocationTemplateRowStart - 1;

                        string[] AreaList = new string[mc.RowsInfo.Cells.Count];

                        // Header cells are located by their binding path. If a path is missing,
                        // Find returns null, the CellTemplate access below throws, and the outer
                        // catch logs it, skipping all later tables and the tab colouring.
                        HTKKCMCCellInfo UuDaiTen = mc.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                        HTKKCMCCellInfo BatMLL = mc.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                        HTKKCMCCellInfo BatTen = mc.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                        HTKKCMCCellInfo BatMa = mc.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));
                        HTKKCMCCellInfo TenCQT = mc.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                        HTKKCMCCellInfo MaCQT = mc.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));
                        HTKKCMCCellInfo ct09cTen = mc.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                        HTKKCMCCellInfo ct09cMa = mc.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                        HTKKCMCCellInfo ct09bTen = mc.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                        HTKKCMCCellInfo ct09bMa = mc.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                        HTKKCMCCellInfo ct09aTen = mc.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                        HTKKCMCCellInfo ct09aMa = mc.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                        // Validation on the name cells is removed before the checks below run, so
                        // only failures found in this pass mark them again.
                        HTKKFile.RemoveValidate(sheet, UuDaiTen.CellTemplate.RowIndex - 1, UuDaiTen.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, BatTen.CellTemplate.RowIndex - 1, BatTen.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, TenCQT.CellTemplate.RowIndex - 1, TenCQT.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, ct09cTen.CellTemplate.RowIndex - 1, ct09cTen.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, ct09bTen.CellTemplate.RowIndex - 1, ct09bTen.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, ct09aTen.CellTemplate.RowIndex - 1, ct09aTen.CellTemplate.ColIndex - 1, false);

                        string maUuDai = sheet.Cells[BatMLL.CellTemplate.RowIndex - 1, BatMLL.CellTemplate.ColIndex - 1].Text;
                        string val7Bat = sheet.Cells[BatMa.CellTemplate.RowIndex - 1, BatMa.CellTemplate.ColIndex - 1].Text;
                        string val8Bat = sheet.Cells[MaCQT.CellTemplate.RowIndex - 1, MaCQT.CellTemplate.ColIndex - 1].Text;
                        // The two code cells are joined into one key. If the first table yields
                        // "01"+"02", the key is "0102". A later table producing the same key marks
                        // both name cells pink with the E_214 message. An empty key is never
                        // reported as a duplicate.
                        string valCQT = val7Bat + val8Bat;
                        if (!string.IsNullOrEmpty(valCQT) && lstBat.Contains(valCQT))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, BatTen.CellTemplate.RowIndex - 1, BatTen.CellTemplate.ColIndex - 1, messErr, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet, TenCQT.CellTemplate.RowIndex - 1, TenCQT.CellTemplate.ColIndex - 1, messErr, 0);
                            color = 2;
                        }
                        else
                            lstBat.Add(valCQT);

                        if (string.IsNullOrEmpty(maUuDai))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, UuDaiTen.CellTemplate.RowIndex - 1, UuDaiTen.CellTemplate.ColIndex - 1, emptyValRed, 0);
                            color = 2;
                        }

                        // Only when the incentive code equals UU_DAI_KHAC_TINH are the tax
                        // authority inputs and the three ct09 code/name pairs checked. Any helper
                        // that reports a failure raises the level to 2.
                        if (maUuDai == UU_DAI_KHAC_TINH)
                        {
                            if (this.CheckBatNhapCQT(sheet, BatTen, BatMa, TenCQT, MaCQT))
                                color = 2;
                            if (this.CheckCQTKhac_TSC(sheet, TTinChung.maCQTCapCuc, BatTen, BatMa))
                                color = 2;
                        }
                        if (maUuDai == UU_DAI_KHAC_TINH)
                        {
                            if (this.CheckBatNhapTinh(sheet, ct09cTen, ct09cMa, ct09bTen, ct09bMa, ct09aTen, ct09aMa))
                                color = 2;
                        }
                        // Each data row in RowsValues is checked in turn. Its earlier validation
                        // marks in the checked columns are removed first, so a corrected cell is
                        // not left marked.
                        for (int r = 0; r < mc.RowsValues.Count; r++)
                        {
                            HTKKFile.RemoveValidate(sheet, row + r, ct01 - 1, false);
                            HTKKFile.RemoveValidate(sheet, row + r, ct02 - 1, false);
                            HTKKFile.RemoveValidate(sheet, row + r, ct05 - 1, false);
                            HTKKFile.RemoveValidate(sheet, row + r, ct06 - 1, false);
                            HTKKFile.RemoveValidate(sheet, row + r, ct07 - 1, false);
                            HTKKFile.RemoveValidate(sheet, row + r, ct12 - 1, false);
                            HTKKFile.RemoveValidate(sheet, row + r, ct13 - 1, false);
                            HTKKFile.RemoveValidate(sheet, row + r, ct14 - 1, false);
                            HTKKFile.RemoveValidate(sheet, row + r, ct14a - 1, false);

                            string val1 = sheet.Cells[row + r, ct01 - 1].Text;
                            string val2 = sheet.Cells[row + r, ct02 - 1].Text;
                            string val5 = sheet.Cells[row + r, ct05 - 1].Text;
                            string val6 = sheet.Cells[row + r, ct06 - 1].Text;
                            string val7 = sheet.Cells[row + r, ct07 - 1].Text;
                            string val12 = sheet.Cells[row + r, ct12 - 1].Text;
                            string val13 = sheet.Cells[row + r, ct13 - 1].Text;
                            string val14 = sheet.Cells[row + r, ct14 - 1].Text;
                            string val14a = sheet.Cells[row + r, ct14a - 1].Text;
                            string val15a = sheet.Cells[row + r, chiTieu15a - 1].Text;
                            // The year checks take a 1-based row (row + r + 1) and the 1-based
                            // column number, unlike the 0-based Cells indexing around them.
                            if (this.CheckKhongDuocLonHonNamHienTai(sheet, row + r + 1, ct14_nam))
                                color = 2;
                            if (this.CheckKhongDuocLonHonNamHienTai(sheet, row + r + 1, ct14a_nam))
                                color = 2;
                            if (string.IsNullOrEmpty(val1))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct01 - 1, emptyValRed, 0);
                                color = 2;
                            }
                            // The identifier in column F is optional, but when it is present its
                            // format depends on the incentive code.
                            if (!string.IsNullOrEmpty(val2))
                            {
                                // For any incentive code other than UU_DAI_KHAC_TINH, the value is
                                // checked with CheckMaSoThue and fails with the E_205 message.
                                if (!string.IsNullOrEmpty(val2) && maUuDai != UU_DAI_KHAC_TINH)
                                {
                                    if (!ValidateBase.CheckMaSoThue(val2))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct02 - 1, errNotCQTMB, 0);
                                        color = 2;
                                    }
                                }
                                else if (val2.Length == 5)
                                {
                                    if (!ValidateBase.CheckMaSoThue5So(val2))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct02 - 1, errMST5So, 0);
                                        color = 2;
                                    }
                                }
                                else if (val2.Length == 13 || val2.Length == 14)
                                {
                                    if (!ValidateBase.CheckMaSoThue(val2))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct02 - 1, errFormatMST, 0);
                                        color = 2;
                                    }
                                    else if (val2.Substring(0, 10) != TTinChung.mst.Substring(0, 10))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct02 - 1, errNoMatchMST, 0);
                                        color = 2;
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct02 - 1, errFormatMSTQuan, 0);
                                    color = 2;
                                }
                            }
                            if (string.IsNullOrEmpty(val6))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct06 - 1, emptyValRed, 0);
                                color = 2;
                            }
                            // The checks on column L are chained. An empty L is reported as
                            // required. A filled L with an empty column BA gets the E_215 message.
                            // A filled L with BA equal to the listed code gets the E_76 message.
                            // All of these marks go on column L, not on BA.
                            if (string.IsNullOrEmpty(val7))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct07 - 1, emptyValRed, 0);
                                color = 2;
                            }
                            else if (string.IsNullOrEmpty(val15a))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct07 - 1, messErr215, 0);
                                color = 2;
                            }
                            else
                            {
                                if (val15a == "0117")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct07 - 1, errNoMatchMSTMax10, 0);
                                    color = 2;
                                }
                            }
                            if (string.IsNullOrEmpty(val12))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct12 - 1, emptyValRed, 0);
                                color = 2;
                            }
                            if (string.IsNullOrEmpty(val13))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, row + r, ct13 - 1, emptyValRed, 0);
                                color = 2;
                            }
                        }
                    }
                }
                // The tab colour is applied after all tables are processed, so it reflects the
                // combined result of every check in this pass.
                if (color == 2)
                    winFpSpread.TabStrip[idxPL03_3b].BackColor = Color.Pink;
                else if (color == 1)
                    winFpSpread.TabStrip[idxPL03_3b].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[idxPL03_3b].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown. Because
                // colouring happens inside the try, a failure leaves the tab colour unchanged
                // while cells marked earlier in the pass stay marked.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
