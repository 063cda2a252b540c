/*
 * Validates the invoice rows on sheet index 1 of a FarPoint spreadsheet. Invalid cells are marked
 * pink and warnings yellow, each with a note whose text is read from column E of the workbook's
 * last sheet. For each row of every table in sheet info 1, it first clears earlier marks and skips
 * rows that are wholly blank. It then checks columns C, D, O, S, V and Y through GeneralFunctions
 * helpers, flags the rows returned by GeneralFunctions.checkTrung_01, and looks up the row's O and
 * S values in the first table of sheet 0. Each pink branch adds 1 to a status list and each yellow
 * branch adds 0; afterwards, any 1 in that list colors sheet 1's tab pink.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class InvoiceSheetValidator
    {
        /// <summary>
        /// The entry of levelWarning under key 1 sets the starting severity. Rows are read from
        /// winFpSpread sheet 1 and described by ToKhaiInfo.SheetInfos[1], so the two must refer to
        /// the same sheet.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int level = 0;
            // TryGetValue leaves level at 0 when key 1 is absent. This starting value decides the
            // tab color unless a pink mark later raises level to 2.
            levelWarning.TryGetValue(1, out level);
            // The note texts are read from column E of the last sheet at fixed zero-based row
            // indices. Each call below passes one of them as the text of the cell it marks.
            string mshdCLTuD = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string kyHieuCLTuD = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            string khacDauNhoNguyenNgoaiTe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string khacDauNhoKyHieu = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ytDinhDangKyHieu = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string khacDauNhoSoHD = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[35, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ytDinhDangSoHD = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[36, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ytDuLieuSoVoiQuy = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ytDuLieuSln = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ytSoLienHddtKiemTra1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ytSoLienHddtKiemTra2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[54, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ytSoLienHddtKiemTra3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[55, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ytThieuThongTinQuaKham = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string ytDuLieuSoHDuQuaKham = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

            try
            {
                // When there is no sheet info, the method returns before any cell or tab color is
                // touched, so marks from an earlier run stay as they are.
                SheetView winSheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo == null)
                    return;

                List<int> listStatus = new List<int>();

                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                HTKKCMCDataLocation location = table.Location;
                // lastRow is the row just above the first table's template start.
                int lastRow = location.DataLocationTemplateRowStart - 1;

                // The result is an array of row-index strings. They are later parsed and compared
                // with each row's zero-based index to raise the ytDuLieuSln mark.
                string[] arrLoc = GeneralFunctions.checkTrung_01(winFpSpread, lastRow, "V", "Y", "B", "C", "O", "S", "", false, 2, "bb");

                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    table = sheetInfo.Tables[i];
                    location = table.Location;
                    // start is the one-based row of the table's first data row, so (start + j) - 1
                    // is the zero-based row that the Cells indexer needs for row j.
                    int start = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lstRowValues = table.RowsValues;

                    for (int j = 0; j < lstRowValues.Count; j++)
                    {
                        // Every use of these column indices subtracts one, in the same way as "E"
                        // - 1 above, to address the zero-based Cells collection.
                        int cotCLTuB = HTKKFile.ColumnLettersToIndex("C");
                        int cotCLTuD = HTKKFile.ColumnLettersToIndex("D");
                        int cotMauSoHD = HTKKFile.ColumnLettersToIndex("O");
                        int cotKyHieuHD = HTKKFile.ColumnLettersToIndex("S");

                        int cotSoLienHDDTValid = HTKKFile.ColumnLettersToIndex("V");
                        int cotSoLienHDDT = HTKKFile.ColumnLettersToIndex("Y");

                        string valueClTuB = winSheet.Cells[(start + j) - 1, cotCLTuB - 1].Text;
                        string valueClTuD = winSheet.Cells[(start + j) - 1, cotCLTuD - 1].Text;
                        string valueMauSoHD = winSheet.Cells[(start + j) - 1, cotMauSoHD - 1].Text;
                        string valueKyHieuHD = winSheet.Cells[(start + j) - 1, cotKyHieuHD - 1].Text;

                        string valueSoLienDTValid = winSheet.Cells[(start + j) - 1, cotSoLienHDDTValid - 1].Text;
                        string valueSoLienDT = winSheet.Cells[(start + j) - 1, cotSoLienHDDT - 1].Text;

                        string msg = "";
                        string mst = "";

                        // A row counts as blank when columns C, D, O and S are empty and V and Y
                        // both convert to 0. Such rows have their marks cleared and skip every
                        // check, so they add no status entries.
                        if (HTKKFormater.isNullString(valueClTuB) && HTKKFormater.isNullString(valueMauSoHD) && HTKKFormater.isNullString(valueClTuD) && HTKKFormater.isNullString(valueKyHieuHD) && (ConvertHelpers.ConvertToDouble(valueSoLienDTValid) == 0) && (ConvertHelpers.ConvertToDouble(valueSoLienDT) == 0))
                        {
                            HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotCLTuB - 1, false);
                            HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotMauSoHD - 1, false);
                            HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotKyHieuHD - 1, false);
                            HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotSoLienHDDTValid - 1, false);
                            HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotSoLienHDDT - 1, false);
                            continue;
                        }

                        // All six cells are cleared before being checked again, so a value
                        // corrected since the last pass does not keep its old pink or yellow mark.
                        HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotCLTuB - 1, false);
                        HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotCLTuD - 1, false);
                        HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotMauSoHD - 1, false);
                        HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotKyHieuHD - 1, false);
                        HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotSoLienHDDTValid - 1, false);
                        HTKKFile.RemoveValidate(winSheet, (start + j) - 1, cotSoLienHDDT - 1, false);

                        // This row's column C text is stored in a static field of
                        // GeneralFunctions. It is overwritten for each non-blank row, so after the
                        // loop it holds the last such row's value.
                        GeneralFunctions.strMauSoHD_01GTKT = valueClTuB;

                        if (string.IsNullOrEmpty(valueClTuB))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotCLTuB - 1, ytDuLieuSoVoiQuy, 0);
                            listStatus.Add(1);
                        }

                        if (string.IsNullOrEmpty(valueClTuD))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotCLTuD - 1, ytDuLieuSoVoiQuy, 0);
                            listStatus.Add(1);
                        }

                        if (string.IsNullOrEmpty(valueMauSoHD))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotMauSoHD - 1, ytDuLieuSoVoiQuy, 0);
                            listStatus.Add(1);
                        }
                        else
                        {
                            // mst stays empty when column C is empty. It is then passed as empty
                            // to both CheckMauSoHD and CheckSoHD.
                            if (!string.IsNullOrEmpty(valueClTuB))
                                mst = invoiceCategoryMap[valueClTuB][0];

                            // The helper returns a code string. "1" marks column O pink with the
                            // khacDauNhoNguyenNgoaiTe note, "2" needs the symbol check below, and
                            // any other value falls to the last branch.
                            msg = GeneralFunctions.CheckMauSoHD(valueMauSoHD, mst, valueClTuB);
                            if (msg.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotMauSoHD - 1, khacDauNhoNguyenNgoaiTe, 0);
                                listStatus.Add(1);
                            }
                            else
                            {
                                if (msg.Equals("2"))
                                {
                                    // Under code "2", the symbol in column S must be non-empty and
                                    // end in "E". If it does, the CheckSoLienHDDT check runs; a
                                    // symbol that is empty or has any other last character marks
                                    // column O pink with the mshdCLTuD note.
                                    if (valueKyHieuHD.Length > 0)
                                    {
                                        if (valueKyHieuHD.Substring(valueKyHieuHD.Length - 1).Equals("E"))
                                        {
                                            // A result of "3" only marks column O yellow and adds
                                            // status 0, so it is a warning that never raises
                                            // severity to 2.
                                            msg = GeneralFunctions.CheckSoLienHDDT(valueMauSoHD, mst, valueClTuB, valueKyHieuHD);
                                            if (msg.Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundYellow(winSheet, (start + j) - 1, cotMauSoHD - 1, ytSoLienHddtKiemTra1);
                                                listStatus.Add(0);
                                            }
                                        }
                                        else
                                        {
                                            HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotMauSoHD - 1, mshdCLTuD, 0);
                                            listStatus.Add(1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotMauSoHD - 1, mshdCLTuD, 0);
                                        listStatus.Add(1);
                                    }
                                }
                                else
                                {
                                    // For codes other than "1" and "2", a symbol ending in "E"
                                    // gets the same CheckSoLienHDDT warning check. A symbol
                                    // without the "E" is accepted here with no mark.
                                    if (valueKyHieuHD.Length > 0)
                                    {
                                        if (valueKyHieuHD.Substring(valueKyHieuHD.Length - 1).Equals("E"))
                                        {
                                            msg = GeneralFunctions.CheckSoLienHDDT(valueMauSoHD, mst, valueClTuB, valueKyHieuHD);
                                            if (msg.Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundYellow(winSheet, (start + j) - 1, cotMauSoHD - 1, ytSoLienHddtKiemTra1);
                                                listStatus.Add(0);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(valueKyHieuHD))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotKyHieuHD - 1, ytDuLieuSoVoiQuy, 0);
                            listStatus.Add(1);
                        }
                        else
                        {
                            // CheckSoHD returns "1" or "2" for the two failures marked below. Any
                            // other result leaves column S unmarked.
                            msg = GeneralFunctions.CheckSoHD(valueKyHieuHD, mst);
                            if (msg.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotKyHieuHD - 1, khacDauNhoKyHieu, 0);
                                listStatus.Add(1);
                            }
                            else
                            {
                                if (msg.Equals("2"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotKyHieuHD - 1, khacDauNhoSoHD, 0);
                                    listStatus.Add(1);
                                }
                            }
                        }

                        // Columns V and Y hold the start and end of a number range. Both empty
                        // marks both cells; only V empty marks V; only Y empty marks Y; both
                        // filled runs the range check.
                        if (string.IsNullOrEmpty(valueSoLienDTValid) && string.IsNullOrEmpty(valueSoLienDT))
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDTValid - 1, ytDuLieuSoVoiQuy, 0);
                            HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDT - 1, ytDuLieuSoVoiQuy, 0);
                            listStatus.Add(1);
                        }
                        else
                        {
                            // This branch runs when V is empty (Y must then be filled, since both
                            // empty was handled above) or Y is filled. Its else branch is V filled
                            // with Y empty.
                            if (string.IsNullOrEmpty(valueSoLienDTValid) || !string.IsNullOrEmpty(valueSoLienDT))
                            {
                                if (string.IsNullOrEmpty(valueSoLienDTValid) && !string.IsNullOrEmpty(valueSoLienDT))
                                {
                                    HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDTValid - 1, ytDuLieuSoVoiQuy, 0);
                                    listStatus.Add(1);
                                }
                                else
                                {
                                    // The pair is accepted when Y is at least V and above 0, or
                                    // when both convert to 0. For example, V=1, Y=10 passes; V=5,
                                    // Y=3 is marked with ytDinhDangSoHD; V=0, Y=0 passes.
                                    if (!((ConvertHelpers.ConvertToInt(valueSoLienDT, 0) >= ConvertHelpers.ConvertToInt(valueSoLienDTValid, 0) && ConvertHelpers.ConvertToInt(valueSoLienDT, 0) > 0) || (ConvertHelpers.ConvertToInt(valueSoLienDT, 0) == 0 && ConvertHelpers.ConvertToInt(valueSoLienDTValid, 0) == 0)))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDTValid - 1, ytDinhDangSoHD, 0);
                                        HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDT - 1, ytDinhDangSoHD, 0);
                                        listStatus.Add(1);
                                    }
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDT - 1, ytDuLieuSoVoiQuy, 0);
                                listStatus.Add(1);
                            }
                        }

                        // This mark needs both V and Y to be filled. It is applied only when
                        // arrLoc has more than one entry, so a single-entry result never marks any
                        // row.
                        if (!(HTKKFormater.isNullString(valueSoLienDTValid) || HTKKFormater.isNullString(valueSoLienDT)))
                        {
                            if (arrLoc.Length > 1)
                            {
                                for (int l = 0; l < arrLoc.Length; l++)
                                {
                                    if ((start + j) - 1 == Convert.ToInt32(arrLoc[l]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDTValid - 1, ytDuLieuSln, 0);
                                        HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDT - 1, ytDuLieuSln, 0);
                                        listStatus.Add(1);
                                        break;
                                    }
                                }
                            }
                        }

                        // The row is cross-checked against the rows of sheet 0's first table. The
                        // filter carries this row's O and S values into MatchesInvoiceSeries,
                        // which selects the candidate rows.
                        List<HTKKCMCRowValue> lstRowPL16 = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues;
                        InvoiceRowFilter rowFilter = new InvoiceRowFilter();
                        rowFilter.valueMauSoHD = valueMauSoHD;
                        rowFilter.valueKyHieuHD = valueKyHieuHD;
                        List<HTKKCMCRowValue> list0Rows = lstRowPL16.Where(rowFilter.MatchesInvoiceSeries).ToList();
                        // When no sheet 0 row matches, both V and Y are marked with
                        // ytThieuThongTinQuaKham. This check applies to rows in every table.
                        if (list0Rows.Count == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDTValid - 1, ytThieuThongTinQuaKham, 0);
                            HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDT - 1, ytThieuThongTinQuaKham, 0);
                            listStatus.Add(1);
                        }
                        else
                        {
                            bool check = false;
                            for (int k = 0; k < list0Rows.Count; k++)
                            {
                                // A matching row accepts the range when its element 21 is at most
                                // V and its element 22 is at least Y, so V..Y lies inside it. For
                                // example, 1..100 contains V=10, Y=50 but not V=90, Y=120.
                                if ((ConvertHelpers.ConvertToDouble(list0Rows[k].RowValue[21]) <= ConvertHelpers.ConvertToDouble(valueSoLienDTValid)) && (ConvertHelpers.ConvertToDouble(list0Rows[k].RowValue[22]) >= ConvertHelpers.ConvertToDouble(valueSoLienDT)))
                                {
                                    check = true;
                                    break;
                                }
                            }

                            // A range not contained in any matching row is marked only in the
                            // first table (i == 0). Rows in later tables pass this check whatever
                            // their range.
                            if (!(check || (i != 0)))
                            {
                                HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDTValid - 1, ytDuLieuSoHDuQuaKham, 0);
                                HTKKFile.SetNodeBackGroundPink(winSheet, (start + j) - 1, cotSoLienHDDT - 1, ytDuLieuSoHDuQuaKham, 0);
                                listStatus.Add(1);
                            }
                        }
                    }
                }

                // Only status 1 entries change level, setting it to 2. Status 0 warnings leave
                // level at the value taken from levelWarning, so the tab turns yellow only when
                // that starting value was 1.
                for (int m = 0; m < listStatus.Count; m++)
                {
                    if (listStatus[m] == 1)
                    {
                        level = 2;
                        break;
                    }
                }

                // level is a local copy, so the result is not written back into levelWarning. Only
                // the tab color of sheet 1 shows it.
                if (level == 2)
                    winSheet.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else
                {
                    if (level == 1)
                        winSheet.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                    else
                        winSheet.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and then rethrown, so callers
                // still receive the failure after logging.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
