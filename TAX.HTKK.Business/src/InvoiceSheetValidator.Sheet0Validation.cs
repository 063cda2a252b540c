/*
 * Checks the invoice table on the first sheet of a FarPoint spreadsheet, along with the report's
 * static cells, and marks failing cells pink or yellow using message texts read from the last
 * sheet. For each table row it reads the cells and clears earlier marks. Unless the row is empty,
 * it then passes the values through GeneralFunctions helpers whose result codes decide which cells
 * get marked and with which text. Every outcome appends a code to one list, which is reduced after
 * the loop to a sheet level that sets the first tab's color. The checks also rely on fields from
 * the rest of the partial class and write the current C value into a static GeneralFunctions
 * field. They must run in order: clear, then the pink checks, then the yellow warning that leaves
 * pink cells alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Reflection;


namespace TAX.HTKK.Business
{
    public partial class InvoiceSheetValidator
    {
        /// <summary>
        /// Validates the first sheet and its first table, marks cells, then colors the first tab
        /// from the worst result found. levelWarning is only read, at key 0, to seed the starting
        /// level; the result is not written back to it. ToKhaiInfo supplies the sheet and table
        /// layout, and PeriodInfo supplies the period end date used by the report-date test. The
        /// method also reads fields set elsewhere in the partial class: invoiceCategoryMap,
        /// isExistsDlKyTruoc and the three static-cell paths.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
                HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // i is shared by the row loop and the later scan of listcheckValidate. The second loop
            // starts it again at 0, so nothing carries over between them.
            int levelSheetValidate = 0, i;

            try
            {
                #region show thong bao
                // When key 0 is absent, TryGetValue leaves levelSheetValidate at 0. A seed of 1 or
                // 2 survives to the end if nothing collected overrides it. For example, a seed of
                // 1 with only 0 entries collected still turns a white tab yellow.
                levelWarning.TryGetValue(0, out levelSheetValidate);
                // The -1 turns the column number from ColumnLettersToIndex into the 0-based index
                // the Cells indexer takes, the same pattern used for every column in this method.
                // Row numbers are passed unchanged, so each strMsgN reads 0-based row N of column
                // E on the last sheet. These texts are read once per call, before the loop, so
                // every row uses the same ones.
                String strMsg12 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg13 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[13, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg15 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg17 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg19 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg20 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg21 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg22 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg23 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg24 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg25 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg26 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[26, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg27 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // strMsg31 is the text shown when CheckMauSoHD returns code 1, and strMsg32 when
                // CheckSoHD returns code 1.
                String strMsg31 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg32 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                String strMsg40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // strMsg52 is the only one of these texts shown on a yellow mark, after
                // CheckSoLienHDDT returns 3. The other yellow mark in this method takes its text
                // from GetMessage instead.
                String strMsg52 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg53 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg54 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[54, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String strMsg55 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[55, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                //Lay du lieu sheetView[0] Table[0]
                FarPoint.Win.Spread.SheetView sheetView1 = winFpSpread.Sheets[0];
                // Only sheet info 0 and its table 0 are validated. They are taken at the same
                // index as sheetView1, so the layout and the sheet view describe the same sheet.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];

                HTKKCMCDataLocation dataLocation = table.Location;
                // DataLocationTemplateRowStart is 1-based. Subtracting 1 gives the 0-based sheet
                // row of the first data row, so data row i sits at sheet row dataLocationStart +
                // i. Example: a start of 10 puts data row 0 at 0-based row 9.
                int dataLocationStart = dataLocation.DataLocationTemplateRowStart - 1;
                // Only the count of rowsValues is used; it sets how many sheet rows the loop
                // reads. Every value checked comes from the cell text, not from these row objects.
                List<HTKKCMCRowValue> rowsValues = table.RowsValues;
                // Holds one code per recorded outcome: 1 goes with a pink mark, 2 with the yellow
                // carry-over warning, and 0 with a passed or neutral check. The scan after the
                // loop turns these codes into the sheet level.
                List<int> listcheckValidate = new List<int>();

                // These three flags are declared outside the row loop and are reset at the start
                // of each row, so a flag set by one row only skips the combined cross-column check
                // on that same row.
                bool isTrungHDOnCot = false;
                bool isTrungHDOnDic = false;
                bool isTrungHDOnDay = false;

                // Each checkTrung call gets the data start row, a pair of columns and the B, D, E
                // and F columns. Its entries are later matched against dataLocationStart + i, so
                // they stand for 0-based sheet rows. The three lists are built once, before any
                // row is marked, and cover the H/I, J/K and X/Y pairs respectively.
                String[] listsM5 = GeneralFunctions.checkTrung(winFpSpread, dataLocationStart, "H", "I", "B", "D", "E", "F", "", false, 1);
                String[] listsM6 = GeneralFunctions.checkTrung(winFpSpread, dataLocationStart, "J", "K", "B", "D", "E", "F", "", false, 1);
                String[] listsM7 = GeneralFunctions.checkTrung(winFpSpread, dataLocationStart, "X", "Y", "B", "D", "E", "F", "", false, 1);

                // The suffix letter of each colX variable is not its sheet column. colA is column
                // C, colB is D and so on, with O and W skipped: colL is N, colM is P, colS is V
                // and colT is X. Each value is a column number from ColumnLettersToIndex, so Cells
                // lookups subtract 1 while GetValueCustom calls pass it unchanged.
                int colA = HTKKFile.ColumnLettersToIndex("C");
                int colB = HTKKFile.ColumnLettersToIndex("D");
                int colC = HTKKFile.ColumnLettersToIndex("E");
                int colD = HTKKFile.ColumnLettersToIndex("F");
                int colE = HTKKFile.ColumnLettersToIndex("G");
                int colF = HTKKFile.ColumnLettersToIndex("H");
                int colG = HTKKFile.ColumnLettersToIndex("I");
                int colH = HTKKFile.ColumnLettersToIndex("J");
                int colI = HTKKFile.ColumnLettersToIndex("K");
                int colJ = HTKKFile.ColumnLettersToIndex("L");
                int colK = HTKKFile.ColumnLettersToIndex("M");
                int colL = HTKKFile.ColumnLettersToIndex("N");
                int colM = HTKKFile.ColumnLettersToIndex("P");
                int colN = HTKKFile.ColumnLettersToIndex("Q");
                int colO = HTKKFile.ColumnLettersToIndex("R");
                int colP = HTKKFile.ColumnLettersToIndex("S");
                int colQ = HTKKFile.ColumnLettersToIndex("T");
                int colR = HTKKFile.ColumnLettersToIndex("U");
                int colS = HTKKFile.ColumnLettersToIndex("V");
                int colT = HTKKFile.ColumnLettersToIndex("X");
                int colU = HTKKFile.ColumnLettersToIndex("Y");

                // One pass per table row, always in the same order: reset the flags, read the
                // cells, clear old marks, run the row checks, then run the static-cell checks at
                // the bottom of the loop body.
                for (i = 0; i < rowsValues.Count; i++)
                {
                    isTrungHDOnCot = false;
                    isTrungHDOnDic = false;
                    isTrungHDOnDay = false;
                    // Most columns are read through the Cells indexer with 0-based row and column.
                    // Columns G, N, P, Q, S and U go through GetValueCustom instead, which is
                    // given the row and column each one higher, without the -1 used here.
                    String strMauSoHD_01GTKT = sheetView1.Cells[dataLocationStart + i, colA - 1].Text;
                    String strKyHieuMauSoHD = sheetView1.Cells[dataLocationStart + i, colB - 1].Text;
                    String strKyHieuHoaDon = sheetView1.Cells[dataLocationStart + i, colC - 1].Text;
                    String strSoHD_01GTKT = sheetView1.Cells[dataLocationStart + i, colD - 1].Text;
                    // This column G value is later converted to an integer and used as the upper
                    // bound for the P value and for the numbers GetSoLuongHD derives from R, T and
                    // V; at that point it is named iSoTonDauKy.
                    String strNgayLapHoaDon = GeneralFunctions.GetValueCustom(sheetView1, dataLocationStart + i + 1, colE, "16");
                    String strTongSo = sheetView1.Cells[dataLocationStart + i, colF - 1].Text;
                    String strSoDaSuDung = sheetView1.Cells[dataLocationStart + i, colG - 1].Text;
                    String strSoHuy = sheetView1.Cells[dataLocationStart + i, colH - 1].Text;
                    String strTuSo = sheetView1.Cells[dataLocationStart + i, colI - 1].Text;
                    String strDenSo = sheetView1.Cells[dataLocationStart + i, colJ - 1].Text;
                    String strSoDuDauKy = sheetView1.Cells[dataLocationStart + i, colK - 1].Text;
                    String strSoDuCuoiKy = GeneralFunctions.GetValueCustom(sheetView1, dataLocationStart + i + 1, colL, "16");
                    String strTongSoTheoDoi = GeneralFunctions.GetValueCustom(sheetView1, dataLocationStart + i + 1, colM, "16");
                    String strChungTuThuHo = GeneralFunctions.GetValueCustom(sheetView1, dataLocationStart + i + 1, colN, "16");
                    String strSoPXKDieuChuyen = sheetView1.Cells[dataLocationStart + i, colO - 1].Text;
                    String strMaCQTCapMuaHD1 = GeneralFunctions.GetValueCustom(sheetView1, dataLocationStart + i + 1, colP, "16");
                    String strSoPXK1 = sheetView1.Cells[dataLocationStart + i, colQ - 1].Text;
                    String strMaCQTCapMuaHD2 = GeneralFunctions.GetValueCustom(sheetView1, dataLocationStart + i + 1, colR, "16");
                    String strSoPXK2 = sheetView1.Cells[dataLocationStart + i, colS - 1].Text;
                    // Columns X and Y are read only for the test against listsM7 near the end of
                    // the row.
                    String strMaCQTCapMuaHD3 = sheetView1.Cells[dataLocationStart + i, colT - 1].Text;
                    String strSoPXK3 = sheetView1.Cells[dataLocationStart + i, colU - 1].Text;

                    // strCheckMauHD is reused: first for the code from CheckMauSoHD, then for the
                    // code from CheckSoHD.
                    String strCheckMauHD = "";
                    String strDuLieuEdit;

                    // A row counts as empty when the C, E and F text cells are blank and every
                    // listed numeric column converts to 0, so a typed 0 is treated like a blank.
                    // Column D and several other columns are not part of this test. An empty row
                    // only has its marks removed and is not checked further, but the static-cell
                    // checks at the bottom of the loop still run.
                    if (HTKKFormater.isNullString(strMauSoHD_01GTKT) && HTKKFormater.isNullString(strKyHieuHoaDon)
                            && HTKKFormater.isNullString(strSoHD_01GTKT) && ConvertHelpers.ConvertToDouble(strTongSo) == 0
                            && ConvertHelpers.ConvertToDouble(strSoDaSuDung) == 0 && ConvertHelpers.ConvertToDouble(strSoHuy) == 0
                            && ConvertHelpers.ConvertToDouble(strTuSo) == 0 && ConvertHelpers.ConvertToDouble(strTongSoTheoDoi) == 0
                            && ConvertHelpers.ConvertToDouble(strSoPXKDieuChuyen) == 0 && ConvertHelpers.ConvertToDouble(strSoPXK1) == 0
                            && ConvertHelpers.ConvertToDouble(strSoPXK2) == 0)
                    {
                        // Clearing here means a row emptied since the last run loses the pink or
                        // yellow marks left from that run. RemoveValidate and
                        // RemoveValidateBackGround are applied to different sets of columns.
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colA - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colC - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colD - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colE - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colF - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colG - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colH - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colI - 1, false);
                        HTKKFile.RemoveValidateBackGround(sheetView1, dataLocationStart + i, colJ - 1);
                        HTKKFile.RemoveValidateBackGround(sheetView1, dataLocationStart + i, colK - 1);
                        HTKKFile.RemoveValidateBackGround(sheetView1, dataLocationStart + i, colL - 1);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colM - 1, false);
                        HTKKFile.RemoveValidateBackGround(sheetView1, dataLocationStart + i, colN - 1);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colO - 1, false);
                        HTKKFile.RemoveValidateBackGround(sheetView1, dataLocationStart + i, colP - 1);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colQ - 1, false);
                        HTKKFile.RemoveValidateBackGround(sheetView1, dataLocationStart + i, colR - 1);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colS - 1, false);
                        HTKKFile.RemoveValidateBackGround(sheetView1, dataLocationStart + i, colT - 1);
                        HTKKFile.RemoveValidateBackGround(sheetView1, dataLocationStart + i, colU - 1);
                    }
                    else
                    {
                        // Stores this row's C value in a static field on GeneralFunctions before
                        // the helper calls below run. Each non-empty row overwrites it, empty rows
                        // leave the previous row's value in place, and it stays set after this
                        // method returns.
                        GeneralFunctions.strMauSoHD_01GTKT = strMauSoHD_01GTKT;

                        // Marks from a previous run are cleared before the checks, so a cell ends
                        // up pink or yellow only if a check in this pass marks it again. The
                        // clearing must stay ahead of the checks; after them it would erase fresh
                        // marks.
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colA - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colB - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colC - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colD - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colF - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colG - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colH - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colI - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colM - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colO - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colQ - 1, false);
                        HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colS - 1, false);
                        HTKKFile.RemoveValidateBackGround(sheetView1, dataLocationStart + i, colT - 1);
                        HTKKFile.RemoveValidateBackGround(sheetView1, dataLocationStart + i, colU - 1);

                        // A blank C or D cell gets the strMsg12 text. Both tests run, so one row
                        // can mark both cells and record two 1 entries.
                        if (String.IsNullOrEmpty(strMauSoHD_01GTKT))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colA - 1, strMsg12, 0);
                            listcheckValidate.Add(1);
                        }
                        if (String.IsNullOrEmpty(strKyHieuMauSoHD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colB - 1, strMsg12, 0);
                            listcheckValidate.Add(1);
                        }
                        strDuLieuEdit = "";
                        // invoiceCategoryMap is consulted only when C is filled, and only the
                        // first element of the entry is used. When C is blank, strDuLieuEdit stays
                        // empty for the calls below.
                        if (!String.IsNullOrEmpty(strMauSoHD_01GTKT))
                            strDuLieuEdit = invoiceCategoryMap[strMauSoHD_01GTKT][0];

                        // E is first tested for blank, and only a filled value goes to
                        // CheckMauSoHD. The returned code picks the branch: 1 marks E pink with
                        // strMsg31, 2 requires the F value to end in E, and any other code only
                        // runs the optional CheckSoLienHDDT warning.
                        if (String.IsNullOrEmpty(strKyHieuHoaDon))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colC - 1, strMsg12, 0);
                            listcheckValidate.Add(1);
                        }
                        else
                        {
                            strCheckMauHD = GeneralFunctions.CheckMauSoHD(strKyHieuHoaDon, strDuLieuEdit, strMauSoHD_01GTKT);
                            if (strCheckMauHD.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colC - 1, strMsg31, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (strCheckMauHD.Equals("2"))
                            {
                                // Under code 2, the F value must be non-empty and end with the
                                // letter E, compared case-sensitively because String.Equals is
                                // ordinal. Otherwise E is marked pink with strMsg17. Example:
                                // 0000123E goes on to CheckSoLienHDDT, while 0000123 or an empty
                                // value is marked.
                                if (strSoHD_01GTKT.Length > 0)
                                {
                                    // The Length test above keeps Substring from throwing on an
                                    // empty string; Substring(Length - 1) yields just the last
                                    // character.
                                    if (strSoHD_01GTKT.Substring(strSoHD_01GTKT.Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienHDDT(strKyHieuHoaDon, strDuLieuEdit, strMauSoHD_01GTKT, strSoHD_01GTKT).Equals("3"))
                                        {
                                            // A result of 3 gives a yellow mark but records 0, so
                                            // this warning alone does not raise the sheet level.
                                            HTKKFile.SetNodeBackGroundYellow(sheetView1, dataLocationStart + i, colC - 1, strMsg52);
                                            listcheckValidate.Add(0);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colC - 1, strMsg17, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colC - 1, strMsg17, 0);
                                    listcheckValidate.Add(1);
                                }
                            }
                            else
                            {
                                // For codes other than 1 and 2, a missing E suffix is not marked;
                                // only the CheckSoLienHDDT warning can apply.
                                if (strSoHD_01GTKT.Length > 0)
                                {
                                    if (strSoHD_01GTKT.Substring(strSoHD_01GTKT.Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienHDDT(strKyHieuHoaDon, strDuLieuEdit, strMauSoHD_01GTKT, strSoHD_01GTKT).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sheetView1, dataLocationStart + i, colC - 1, strMsg52);
                                            listcheckValidate.Add(0);
                                        }
                                    }
                                }
                            }
                        }

                        // F is checked separately from the suffix rule above. Blank gives
                        // strMsg12, and CheckSoHD codes 1 and 2 give strMsg32 and strMsg19. F can
                        // therefore be pink from this block even when E passed.
                        if (String.IsNullOrEmpty(strSoHD_01GTKT))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colD - 1, strMsg12, 0);
                            listcheckValidate.Add(1);
                        }
                        else
                        {
                            strCheckMauHD = GeneralFunctions.CheckSoHD(strSoHD_01GTKT, strDuLieuEdit);
                            if (strCheckMauHD.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colD - 1, strMsg32, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (strCheckMauHD.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colD - 1, strMsg19, 0);
                                listcheckValidate.Add(1);
                            }
                        }

                        string[] resultMSgs = GeneralFunctions.checkSoTonSoPH(strTongSo, strSoDaSuDung, strSoHuy, strTuSo);
                        if (resultMSgs[0].Equals("1"))
                        {
                            if (resultMSgs[1].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colF - 1, strMsg12, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (resultMSgs[1].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colG - 1, strMsg12, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (resultMSgs[1].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colF - 1, strMsg15, 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colG - 1, strMsg15, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (resultMSgs[1].Equals("4"))
                            {
                                // isDuLieuHL is evaluated before the emptiness test, but its
                                // result is used only when R is filled. A filled value that fails
                                // it gets strMsg22. One that passes goes to checkHDXoa together
                                // with L and M, and only when both L and M are filled.
                                bool isValidated = GeneralFunctions.isDuLieuHL(strSoPXKDieuChuyen);
                                if (!HTKKFormater.isNullString(strSoPXKDieuChuyen))
                                {
                                    if (isValidated)
                                    {
                                        if (!HTKKFormater.isNullString(strDenSo) && !HTKKFormater.isNullString(strSoDuDauKy))
                                        {
                                            string check = GeneralFunctions.checkHDXoa(strDenSo, strSoDuDauKy, strSoPXKDieuChuyen);
                                            // A checkHDXoa result of -1 marks R with strMsg21 and
                                            // sets isTrungHDOnCot. That flag stops the combined
                                            // test below from running on this row.
                                            if (check.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                                listcheckValidate.Add(1);
                                                isTrungHDOnCot = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg22, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }

                                // The same pattern repeats for T, with strSoPXK1 and
                                // isTrungHDOnDic, and for V, with strSoPXK2 and isTrungHDOnDay.
                                // isValidated is reassigned each time, so it always belongs to the
                                // column being tested.
                                isValidated = GeneralFunctions.isDuLieuHL(strSoPXK1);
                                if (!HTKKFormater.isNullString(strSoPXK1))
                                {
                                    if (isValidated)
                                    {
                                        if (!HTKKFormater.isNullString(strDenSo) && !HTKKFormater.isNullString(strSoDuDauKy))
                                        {
                                            string check = GeneralFunctions.checkHDXoa(strDenSo, strSoDuDauKy, strSoPXK1);
                                            if (check.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                                listcheckValidate.Add(1);
                                                isTrungHDOnDic = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg22, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }

                                isValidated = GeneralFunctions.isDuLieuHL(strSoPXK2);
                                if (!HTKKFormater.isNullString(strSoPXK2))
                                {
                                    if (isValidated)
                                    {
                                        if (!HTKKFormater.isNullString(strDenSo) && !HTKKFormater.isNullString(strSoDuDauKy))
                                        {
                                            string check = GeneralFunctions.checkHDXoa(strDenSo, strSoDuDauKy, strSoPXK2);
                                            if (check.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                                listcheckValidate.Add(1);
                                                isTrungHDOnDay = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg22, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }

                                // The combined checkTrungXoa test runs when at least one of R, T
                                // and V is non-empty and none of the three per-column tests above
                                // returned -1. Its code names the cells to mark: 1 is R and T, 2
                                // is R and V, 3 is T and V, 4 is all three. Each code records a
                                // single 1, however many cells it marks.
                                if ((!String.IsNullOrEmpty(strSoPXKDieuChuyen) || !String.IsNullOrEmpty(strSoPXK1) || !String.IsNullOrEmpty(strSoPXK2)) && (!isTrungHDOnCot && !isTrungHDOnDic) && !isTrungHDOnDay)
                                {
                                    string check = GeneralFunctions.checkTrungXoa(strSoPXKDieuChuyen, strSoPXK1, strSoPXK2);
                                    if (check.Equals("1"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                    else if (check.Equals("2"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                    else if (check.Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                    else if (check.Equals("4"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }
                            }
                        }
                        else if (resultMSgs[0].Equals("2"))
                        {
                            // Branch 2 mirrors branch 1 on the J and K pair using resultMSgs[2],
                            // with the same code meanings and the same R, T and V tests under code
                            // 4.
                            if (resultMSgs[2].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colH - 1, strMsg12, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (resultMSgs[2].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colI - 1, strMsg12, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (resultMSgs[2].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colH - 1, strMsg15, 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colI - 1, strMsg15, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (resultMSgs[2].Equals("4"))
                            {
                                // This block repeats the R, T and V tests of branch 1 line for
                                // line, as does the copy under branch 3. The three copies stay in
                                // step only if they are edited together.
                                bool isValidated = GeneralFunctions.isDuLieuHL(strSoPXKDieuChuyen);
                                if (!HTKKFormater.isNullString(strSoPXKDieuChuyen))
                                {
                                    if (isValidated)
                                    {
                                        if (!HTKKFormater.isNullString(strDenSo) && !HTKKFormater.isNullString(strSoDuDauKy))
                                        {
                                            string check = GeneralFunctions.checkHDXoa(strDenSo, strSoDuDauKy, strSoPXKDieuChuyen);
                                            if (check.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                                listcheckValidate.Add(1);
                                                isTrungHDOnCot = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg22, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }

                                isValidated = GeneralFunctions.isDuLieuHL(strSoPXK1);
                                if (!HTKKFormater.isNullString(strSoPXK1))
                                {
                                    if (isValidated)
                                    {
                                        if (!HTKKFormater.isNullString(strDenSo) && !HTKKFormater.isNullString(strSoDuDauKy))
                                        {
                                            string check = GeneralFunctions.checkHDXoa(strDenSo, strSoDuDauKy, strSoPXK1);
                                            if (check.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                                listcheckValidate.Add(1);
                                                isTrungHDOnDic = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg22, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }

                                isValidated = GeneralFunctions.isDuLieuHL(strSoPXK2);
                                if (!HTKKFormater.isNullString(strSoPXK2))
                                {
                                    if (isValidated)
                                    {
                                        if (!HTKKFormater.isNullString(strDenSo) && !HTKKFormater.isNullString(strSoDuDauKy))
                                        {
                                            string check = GeneralFunctions.checkHDXoa(strDenSo, strSoDuDauKy, strSoPXK2);
                                            if (check.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                                listcheckValidate.Add(1);
                                                isTrungHDOnDay = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg22, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }

                                if ((!String.IsNullOrEmpty(strSoPXKDieuChuyen) || !String.IsNullOrEmpty(strSoPXK1) || !String.IsNullOrEmpty(strSoPXK2)) && (!isTrungHDOnCot && !isTrungHDOnDic) && !isTrungHDOnDay)
                                {
                                    string check = GeneralFunctions.checkTrungXoa(strSoPXKDieuChuyen, strSoPXK1, strSoPXK2);
                                    if (check.Equals("1"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                    else if (check.Equals("2"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                    else if (check.Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                    else if (check.Equals("4"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }
                            }
                        }
                        else if (resultMSgs[0].Equals("3"))
                        {
                            // Branch 3 runs both pair checks independently, so H/I and J/K can
                            // each be marked on the same row.
                            if (resultMSgs[1].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colF - 1, strMsg12, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (resultMSgs[1].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colG - 1, strMsg12, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (resultMSgs[1].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colF - 1, strMsg15, 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colG - 1, strMsg15, 0);
                                listcheckValidate.Add(1);
                            }

                            if (resultMSgs[2].Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colH - 1, strMsg12, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (resultMSgs[2].Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colI - 1, strMsg12, 0);
                                listcheckValidate.Add(1);
                            }
                            else if (resultMSgs[2].Equals("3"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colH - 1, strMsg15, 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colI - 1, strMsg15, 0);
                                listcheckValidate.Add(1);
                            }
                            if (resultMSgs[3].Equals("1") && !strSoDaSuDung.Equals("0000000"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colG - 1, strMsg20, 0);
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colH - 1, strMsg20, 0);
                                listcheckValidate.Add(1);
                            }
                            // Here the R, T and V tests run only when both pair codes are 4. If
                            // either pair reported a code from 1 to 3, they are skipped for this
                            // row.
                            if (resultMSgs[2].Equals("4") && resultMSgs[1].Equals("4"))
                            {
                                bool isValidated = GeneralFunctions.isDuLieuHL(strSoPXKDieuChuyen);
                                if (!HTKKFormater.isNullString(strSoPXKDieuChuyen))
                                {
                                    if (isValidated)
                                    {
                                        if (!HTKKFormater.isNullString(strDenSo) && !HTKKFormater.isNullString(strSoDuDauKy))
                                        {
                                            string check = GeneralFunctions.checkHDXoa(strDenSo, strSoDuDauKy, strSoPXKDieuChuyen);
                                            if (check.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                                listcheckValidate.Add(1);
                                                isTrungHDOnCot = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg22, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }

                                isValidated = GeneralFunctions.isDuLieuHL(strSoPXK1);
                                if (!HTKKFormater.isNullString(strSoPXK1))
                                {
                                    if (isValidated)
                                    {
                                        if (!HTKKFormater.isNullString(strDenSo) && !HTKKFormater.isNullString(strSoDuDauKy))
                                        {
                                            string check = GeneralFunctions.checkHDXoa(strDenSo, strSoDuDauKy, strSoPXK1);
                                            if (check.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                                listcheckValidate.Add(1);
                                                isTrungHDOnDic = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg22, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }

                                isValidated = GeneralFunctions.isDuLieuHL(strSoPXK2);
                                if (!HTKKFormater.isNullString(strSoPXK2))
                                {
                                    if (isValidated)
                                    {
                                        if (!HTKKFormater.isNullString(strDenSo) && !HTKKFormater.isNullString(strSoDuDauKy))
                                        {
                                            string check = GeneralFunctions.checkHDXoa(strDenSo, strSoDuDauKy, strSoPXK2);
                                            if (check.Equals("-1"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                                listcheckValidate.Add(1);
                                                isTrungHDOnDay = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg22, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }

                                if ((!String.IsNullOrEmpty(strSoPXKDieuChuyen) || !String.IsNullOrEmpty(strSoPXK1) || !String.IsNullOrEmpty(strSoPXK2)) && (!isTrungHDOnCot && !isTrungHDOnDic) && !isTrungHDOnDay)
                                {
                                    string check = GeneralFunctions.checkTrungXoa(strSoPXKDieuChuyen, strSoPXK1, strSoPXK2);
                                    if (check.Equals("1"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                    else if (check.Equals("2"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                    else if (check.Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                    else if (check.Equals("4"))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg21, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg21, 0);
                                        listcheckValidate.Add(1);
                                    }
                                }
                            }
                        }

                        //Hien canh bao khi chung tu thu den ko bang so PXK ky truoc
                        String strMCQTTruoc1 = sheetView1.Cells[dataLocationStart + i, HTKKFile.ColumnLettersToIndex("AA") - 1].Text;
                        // AA, AC and AD are read with fixed letters rather than colX variables.
                        // The warning below needs H, I, C and all three of these filled, plus the
                        // isExistsDlKyTruoc field set true elsewhere in the class.
                        String strMCQTTruoc2 = sheetView1.Cells[dataLocationStart + i, HTKKFile.ColumnLettersToIndex("AC") - 1].Text;
                        String strMCQTTruoc3 = sheetView1.Cells[dataLocationStart + i, HTKKFile.ColumnLettersToIndex("AD") - 1].Text;
                        if ((!HTKKFormater.isNullString(strTongSo)) && (!HTKKFormater.isNullString(strSoDaSuDung))
                            && (!HTKKFormater.isNullString(strMCQTTruoc2)) && (!HTKKFormater.isNullString(strMCQTTruoc3))
                            && (!HTKKFormater.isNullString(strMauSoHD_01GTKT)) && (!HTKKFormater.isNullString(strMCQTTruoc1)) && isExistsDlKyTruoc)
                        {
                            if ((strMauSoHD_01GTKT == strMCQTTruoc1) && ((!strTongSo.Equals(strMCQTTruoc2)) || (!strSoDaSuDung.Equals(strMCQTTruoc3))))
                            {
                                // Yellow is applied only to cells not already pink, so a pink mark
                                // set earlier in this row keeps its color; this is why the warning
                                // runs after the pink checks. The 2 is recorded whether or not any
                                // cell was recolored.
                                if (sheetView1.Cells[dataLocationStart + i, colF - 1].BackColor != Color.Pink)
                                {
                                    HTKKFile.SetNodeBackGroundYellow(sheetView1, dataLocationStart + i, colF - 1, HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_49")));
                                }
                                if (sheetView1.Cells[dataLocationStart + i, colG - 1].BackColor != Color.Pink)
                                {
                                    HTKKFile.SetNodeBackGroundYellow(sheetView1, dataLocationStart + i, colG - 1, HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_49")));
                                }
                                listcheckValidate.Add(2);
                            }
                        }

                        // P is marked when its integer value exceeds that of G and P is not empty;
                        // ConvertToInt is given 0 as its fallback. Example: P = 120 and G = 100
                        // gives strMsg23. Otherwise P's mark is cleared and a 0 recorded, so the
                        // later strMsg24 test on P must stay after this one.
                        if (ConvertHelpers.ConvertToInt(strTongSoTheoDoi, 0) > ConvertHelpers.ConvertToInt(strNgayLapHoaDon, 0) && !strTongSoTheoDoi.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colM - 1, strMsg23, 0);
                            listcheckValidate.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView1, dataLocationStart + i, colM - 1, false);
                            listcheckValidate.Add(0);
                        }

                        // The G value as an integer is the bound each following test compares
                        // against. GetSoLuongHD first turns each R, T and V text into a number.
                        int iSoTonDauKy = ConvertHelpers.ConvertToInt(strNgayLapHoaDon, 0);

                        // These Trim tests skip a whitespace-only R, T or V cell. A number above
                        // the bound marks the cell pink with strMsg25, strMsg26 or strMsg27
                        // respectively. The same cell may already carry a mark from the tests
                        // above, and this call comes after them.
                        if (!strSoPXKDieuChuyen.Trim().Equals(""))
                        {
                            int j1 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetSoLuongHD(strSoPXKDieuChuyen), 0);
                            if (j1 > iSoTonDauKy)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg25, 0);
                                listcheckValidate.Add(1);
                            }
                        }
                        if (!strSoPXK1.Trim().Equals(""))
                        {
                            int j1 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetSoLuongHD(strSoPXK1), 0);
                            if (j1 > iSoTonDauKy)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg26, 0);
                                listcheckValidate.Add(1);
                            }
                        }
                        if (!strSoPXK2.Trim().Equals(""))
                        {
                            int j1 = ConvertHelpers.ConvertToInt(GeneralFunctions.GetSoLuongHD(strSoPXK2), 0);
                            if (j1 > iSoTonDauKy)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg27, 0);
                                listcheckValidate.Add(1);
                            }
                        }
                        // The N value is compared with the same G bound. When N is larger, P is
                        // marked only if it is non-zero, and each of R, T and V only if its text
                        // is not empty. These tests do not trim, so a cell holding only spaces is
                        // marked here though skipped above. Example: N = 30, G = 25, P = 0 and R
                        // filled marks only R with strMsg24.
                        int iSoDaSuDung = ConvertHelpers.ConvertToInt(strSoDuCuoiKy, 0);
                        if (iSoDaSuDung > iSoTonDauKy)
                        {
                            if (ConvertHelpers.ConvertToInt(strTongSoTheoDoi, 0) != 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colM - 1, strMsg24, 0);
                                listcheckValidate.Add(1);
                            }
                            if (!strSoPXKDieuChuyen.Equals(""))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colO - 1, strMsg24, 0);
                                listcheckValidate.Add(1);
                            }
                            if (!strSoPXK1.Equals(""))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colQ - 1, strMsg24, 0);
                                listcheckValidate.Add(1);
                            }
                            if (!strSoPXK2.Equals(""))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colS - 1, strMsg24, 0);
                                listcheckValidate.Add(1);
                            }
                        }

                        if ((!HTKKFormater.isNullString(strTongSo)) && (!HTKKFormater.isNullString(strSoDaSuDung)))
                        {
                            if (listsM5.Length > 1)
                            {
                                for (int i1 = 0; i1 < listsM5.Length; i1++)
                                {
                                    // Convert.ToInt32 parses each entry as it is scanned. The
                                    // break stops at the first match, so each list records at most
                                    // one 1 per row.
                                    if ((dataLocationStart + i) == Convert.ToInt32(listsM5[i1]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colF - 1, strMsg13, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colG - 1, strMsg13, 0);
                                        listcheckValidate.Add(1);
                                        break;
                                    }
                                }
                            }
                        }

                        // listsM6 is matched only when J and K are filled, and its hits mark J and
                        // K with strMsg13.
                        if ((!HTKKFormater.isNullString(strSoHuy)) && (!HTKKFormater.isNullString(strTuSo)))
                        {
                            if (listsM6.Length > 1)
                            {
                                for (int i1 = 0; i1 < listsM6.Length; i1++)
                                {
                                    if ((dataLocationStart + i) == Convert.ToInt32(listsM6[i1]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colH - 1, strMsg13, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colI - 1, strMsg13, 0);
                                        listcheckValidate.Add(1);
                                        break;
                                    }
                                }
                            }
                        }

                        // listsM7 uses the X and Y values read at the top of the row; no other
                        // test in this method reads them.
                        if ((!HTKKFormater.isNullString(strMaCQTCapMuaHD3)) && (!HTKKFormater.isNullString(strSoPXK3)))
                        {
                            if (listsM7.Length > 1)
                            {
                                for (int i1 = 0; i1 < listsM7.Length; i1++)
                                {
                                    if ((dataLocationStart + i) == Convert.ToInt32(listsM7[i1]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colT - 1, strMsg13, 0);
                                        HTKKFile.SetNodeBackGroundPink(sheetView1, dataLocationStart + i, colU - 1, strMsg13, 0);
                                        listcheckValidate.Add(1);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // These static-cell checks sit inside the row loop. They repeat once per data
                    // row, add their entries again each time, and do not run at all when the table
                    // has no rows. The report-date cell found by pathCellNgayBaoCao is used
                    // without a null test, so it must be present in StaticCells. A missing entry
                    // raises an exception that the catch logs and rethrows.
                    HTKKCMCCellInfo cellNgayBaoCao = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell) {
                        return cell.Path.Equals(pathCellNgayBaoCao);
                    });
                    // The CellTemplate row and column are converted with -1 for the Cells indexer,
                    // the same way the template data row start is.
                    String strNgayBaoCao = sheetView1.Cells[cellNgayBaoCao.CellTemplate.RowIndex - 1, cellNgayBaoCao.CellTemplate.ColIndex - 1].Text.Trim();
                    if (String.IsNullOrEmpty(strNgayBaoCao))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, cellNgayBaoCao.CellTemplate.RowIndex - 1, cellNgayBaoCao.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_13")), 0);
                        listcheckValidate.Add(1);
                    }
                    else
                    {
                        DateTime dateNgayBaoCao;
                        // The cell text is parsed as dd/MM/yyyy. A date later than the current
                        // moment gives E_19, and one earlier than the period end DenNgay gives
                        // E_52; otherwise the mark is cleared. Example: a report date one day
                        // before DenNgay is marked, while DenNgay itself passes because it is not
                        // earlier.
                        HTKKFormater.IsDateTime(strNgayBaoCao, "dd/MM/yyyy", out dateNgayBaoCao);
                        // DateTime.Now includes the time of day, while the parsed date sits at
                        // midnight, so today's date is never later than now and passes this test.
                        if (DateTime.Compare(dateNgayBaoCao, DateTime.Now) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, cellNgayBaoCao.CellTemplate.RowIndex - 1, cellNgayBaoCao.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_19")), 0);
                            listcheckValidate.Add(1);
                        }
                        else if (DateTime.Compare(dateNgayBaoCao, DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture)) < 0)
                        {
                            // The ParseExact in the condition above throws FormatException when
                            // PeriodInfo.DenNgay is not in dd/MM/yyyy form; the catch then logs
                            // and rethrows it.
                            HTKKFile.SetNodeBackGroundPink(sheetView1, cellNgayBaoCao.CellTemplate.RowIndex - 1, cellNgayBaoCao.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_52")), 0);
                            listcheckValidate.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheetView1, cellNgayBaoCao.CellTemplate.RowIndex - 1, cellNgayBaoCao.CellTemplate.ColIndex - 1, false);
                        }
                    }
                    // The two signer cells are looked up the same way but are optional, and a null
                    // result skips the test. A blank value marks the cell pink with E_13 and sets
                    // levelSheetValidate to 2 directly, without adding to listcheckValidate. The
                    // scan after the loop never lowers a 2, so this result stands.
                    HTKKCMCCellInfo cellNguoiDaiDien = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell) {
                        return cell.Path.Equals(pathCellNguoiDaiDien);
                    });
                    if (cellNguoiDaiDien != null)
                    {
                        String strNguoiDaiDien = sheetView1.Cells[cellNguoiDaiDien.CellTemplate.RowIndex - 1, cellNguoiDaiDien.CellTemplate.ColIndex - 1].Text.Trim();
                        if (HTKKFormater.isNullString(strNguoiDaiDien))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, cellNguoiDaiDien.CellTemplate.RowIndex - 1, cellNguoiDaiDien.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_13")), 0);
                            levelSheetValidate = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sheetView1, cellNguoiDaiDien.CellTemplate.RowIndex - 1, cellNguoiDaiDien.CellTemplate.ColIndex - 1, false);
                    }

                    // Same optional lookup and blank rule as the cell above, for the cell found by
                    // pathCellNguoiLapBieu.
                    HTKKCMCCellInfo cellNguoiLapBieu = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell) {
                        return cell.Path.Equals(pathCellNguoiLapBieu);
                    });
                    if (cellNguoiLapBieu != null)
                    {
                        String strNguoiLapBieu = sheetView1.Cells[cellNguoiLapBieu.CellTemplate.RowIndex - 1, cellNguoiLapBieu.CellTemplate.ColIndex - 1].Text.Trim();
                        if (HTKKFormater.isNullString(strNguoiLapBieu))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, cellNguoiLapBieu.CellTemplate.RowIndex - 1, cellNguoiLapBieu.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_13")), 0);
                            levelSheetValidate = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sheetView1, cellNguoiLapBieu.CellTemplate.RowIndex - 1, cellNguoiLapBieu.CellTemplate.ColIndex - 1, false);
                    }
                }
                #endregion Ket thuc show thong bao

                // Turns the collected codes into the level: the first 1 sets 2 and stops the scan,
                // and a 2 sets 1 unless the level is already 2. Entries of 0 change nothing, so an
                // empty or all-zero list keeps the seed or a 2 set directly above. Example: {0, 2,
                // 0} with seed 0 gives 1; {2, 1} gives 1, then 2.
                for (i = 0; i < listcheckValidate.Count; i++)
                {
                    if (listcheckValidate[i] == 1)
                    {
                        levelSheetValidate = 2;
                        break;
                    }
                    if (listcheckValidate[i] == 2 && levelSheetValidate != 2)
                    {
                        levelSheetValidate = 1;
                    }
                }

                // Only the first tab is colored, matching Sheets[0]. Level 2 turns it pink. Level
                // 1 turns it yellow only from white, so a tab already pink stays pink. Level 0
                // resets it to white, and any other level leaves it unchanged.
                if (levelSheetValidate == 2 && winFpSpread.TabStrip[0].BackColor != Color.Pink)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelSheetValidate == 1 && winFpSpread.TabStrip[0].BackColor == Color.White)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else if (levelSheetValidate == 0)
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Logs the failure under this method's name, then passes the exception on to the
                // caller. A failing step ends the whole validation, and the marks made so far stay
                // in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
