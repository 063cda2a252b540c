using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245
    {
        /// <summary>
        /// Xác định số thu nhập nhận được trong kỳ từ đầu tư vốn (306/QĐ-BTC) ngày 28/04/2014 (Phụ lục PL 03-1A)
        /// Tờ khai số 06: Phần U50 = tổ  U52, U53, U54, U55, U56 (đơn vị tiền tệ)
        /// </summary>
        public static void CellChange_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView shParent = winFpSpread.Sheets[6];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[6];
                string[] locFind = { "U50", "U49", "U47", "Q37" };
                List<int> staticIds = new List<int>();

                // Map each wanted address to its position in the static-cell list of table 0.
                // Addresses not found add nothing, so later positions shift. Indexing such as
                // staticIds[4] assumes every address was found.
                for (int k = 0; k < locFind.Length; k++)
                {
                    // When the address is missing, nothing is added for it.
                    for (int i = 0; i < sheetInfo.Tables[0].Header.StaticCells.Count; i++)
                    {
                        // The address is built as column letters plus 1-based row. For example
                        // ColIndex 21 and RowIndex 50 give "U50".
                        if (locFind[k] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.RowIndex)
                        {
                            staticIds.Add(i);
                            break;
                        }
                    }
                }


                bool condition1 = false;
                for (int m = 0; m < sheetInfo.Tables.Count; m++)
                {
                    for (int k = 0; k < staticIds.Count; k++)
                    {
                        // ActiveCell indexes are 0-based and the template indexes are 1-based,
                        // hence the +1 on both.
                        if (shParent.ActiveCell.Column.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.ColIndex
                            && shParent.ActiveCell.Row.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.RowIndex)
                        {
                            condition1 = true;
                            break;
                        }
                    }
                    if (condition1)
                    {
                        // staticIds[0] is the U50 entry, because it is searched for first.
                        double columSum = SumChiTieuCellTable(shParent, sheetInfo, staticIds[0]);
                        // Row index 3 is the 0-based form of U4. The formula is dropped before the
                        // value is written, so the stored sum stays in place rather than a formula
                        // replacing it.
                        shParent.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        shParent.Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Value = columSum;
                        // Row index 60 is the 0-based form of O61 on the main declaration. It is
                        // rebuilt from sheet 6 U4 plus sheet 7 U7. CellChange_7 writes the
                        // same formula, so both appendices feed one total.
                        FarPoint.Win.Spread.Cell youCell = winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1];
                        // Sheet names are quoted so that names containing spaces still parse as
                        // references.
                        youCell.Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";

                        break;
                    }
                }


                string[] locFind2 = { "U52", "U53", "U54", "U55", "U56" };
                // The index list is reused for the second group, so it must be cleared first.
                // Otherwise the old positions would still match.
                staticIds.Clear();
                for (int k = 0; k < locFind2.Length; k++)
                {
                    for (int i = 0; i < sheetInfo.Tables[0].Header.StaticCells.Count; i++)
                    {
                        if (locFind2[k] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.RowIndex)
                        {
                            staticIds.Add(i);
                            break;
                        }
                    }
                }


                condition1 = false;
                for (int m = 0; m < sheetInfo.Tables.Count; m++)
                {
                    for (int k = 0; k < staticIds.Count; k++)
                    {
                        if (shParent.ActiveCell.Column.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.ColIndex
                            && shParent.ActiveCell.Row.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.RowIndex)
                        {
                            condition1 = true;
                            break;
                        }
                    }
                    if (condition1)
                    {
                        // staticIds[4] is U56 only when all five addresses were found.
                        double columSum = SumChiTieuCellTable(shParent, sheetInfo, staticIds[4]);
                        // Row index 8 is the 0-based form of U9, the cell that O62 reads from this
                        // sheet.
                        shParent.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        shParent.Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Value = columSum;
                        FarPoint.Win.Spread.Cell pCell = winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1];
                        // O62 sums sheet 6 U9, sheet 7 U11, sheet 8 X4, and sheet 25 K45 and K46.
                        // Sheet 7, sheet 8 and both branches of sheet 25 write this identical
                        // string, so any change must be made in all of them.
                        pCell.Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                        break;
                    }
                }



                string[] locFind3 = { "U52", "U53", "U54" };
                staticIds.Clear();
                for (int k = 0; k < locFind3.Length; k++)
                {
                    for (int i = 0; i < sheetInfo.Tables[0].Header.StaticCells.Count; i++)
                    {
                        if (locFind3[k] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.RowIndex)
                        {
                            staticIds.Add(i);
                            break;
                        }
                    }
                }


                condition1 = false;
                for (int m = 0; m < sheetInfo.Tables.Count; m++)
                {
                    // Count - 1 excludes the last address (U54). Editing U54 therefore does not
                    // rebuild its own formula.
                    for (int k = 0; k < staticIds.Count - 1; k++)
                    {
                        if (shParent.ActiveCell.Column.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.ColIndex
                            && shParent.ActiveCell.Row.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.RowIndex)
                        {
                            condition1 = true;
                            break;
                        }
                    }

                    if (condition1)
                    {
                        // The target row is that of the last address found, normally U54.
                        int StartRow = sheetInfo.Tables[m].Header.StaticCells[staticIds[staticIds.Count - 1]].CellTemplate.RowIndex;
                        int StartColumn = HTKKFile.ColumnLettersToIndex("U");
                        Cell cell = winFpSpread.Sheets[6].Cells[StartRow - 1, StartColumn - 1];
                        // For example, rows 52 and 53 give "ROUND(U52*U53/100,0)", which is a
                        // percentage rounded to whole units.
                        cell.Formula = "ROUND(U" + sheetInfo.Tables[m].Header.StaticCells[staticIds[0]].CellTemplate.RowIndex + "*U" + sheetInfo.Tables[m].Header.StaticCells[staticIds[1]].CellTemplate.RowIndex + "/100,0)";
                        break;
                    }
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xác định số thu nhập nhận được trong kỳ từ đầu tư vốn (306/QĐ-BTC) ngày 28/04/2014 (Phụ lục PL 03-1B)
        /// Tờ khai số 07: Phần U60 = tổ (U58, U59) + U56 (đơn vị tiền tệ)
        ///</summary>
        public void CellChange_7(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView shParent = winFpSpread.Sheets[7];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[7];
                // "U53" appears twice. The duplicate adds the same position again, which only
                // repeats a match test.
                string[] locFind = { "U60", "U58", "U59", "U56", "Q43", "U53" , "U54", "U53" , "U55"};
                List<int> staticIds = new List<int>();


                for (int k = 0; k < locFind.Length; k++)
                {
                    for (int i = 0; i < sheetInfo.Tables[0].Header.StaticCells.Count; i++)
                    {
                        if (locFind[k] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.RowIndex)
                        {
                            staticIds.Add(i);
                            break;
                        }
                    }
                }


                bool condition1 = false;
                for (int m = 0; m < sheetInfo.Tables.Count; m++)
                {
                    for (int k = 0; k < staticIds.Count; k++)
                    {
                        if (shParent.ActiveCell.Column.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.ColIndex
                            && shParent.ActiveCell.Row.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.RowIndex)
                        {
                            condition1 = true;
                            break;
                        }
                    }
                    if (condition1)
                    {
                        // staticIds[0] is the U60 entry when it is found.
                        double columSum = SumChiTieuCellTable(shParent, sheetInfo, staticIds[0]);
                        // Row index 6 is the 0-based form of U7, the cell that O61 reads from
                        // sheet 7.
                        shParent.Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        shParent.Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Value = columSum;
                        FarPoint.Win.Spread.Cell youCell = winFpSpread.Sheets[0].Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1];
                        // This must stay identical to the O61 formula written by
                        // CellChange_6.
                        youCell.Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4+'" + winFpSpread.Sheets[7].SheetName + "'!U7";

                        break;
                    }
                }

                // The sum for U11 is taken from staticIds[0], the U65 entry.
                string[] locFind2 = { "U65", "U64", "U63", "U62", "U56", "U53", "U54", "U53", "U55" };
                staticIds.Clear();
                for (int k = 0; k < locFind2.Length; k++)
                {
                    for (int i = 0; i < sheetInfo.Tables[0].Header.StaticCells.Count; i++)
                    {
                        if (locFind2[k] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.RowIndex)
                        {
                            staticIds.Add(i);
                            break;
                        }
                    }
                }


                condition1 = false;
                for (int m = 0; m < sheetInfo.Tables.Count; m++)
                {
                    for (int k = 0; k < staticIds.Count; k++)
                    {
                        if (shParent.ActiveCell.Column.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.ColIndex
                            && shParent.ActiveCell.Row.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.RowIndex)
                        {
                            condition1 = true;
                            break;
                        }
                    }
                    if (condition1)
                    {
                        double columSum = SumChiTieuCellTable(shParent, sheetInfo, staticIds[0]);
                        // Row index 10 is the 0-based form of U11, the sheet 7 term in the O62
                        // formula.
                        shParent.Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        shParent.Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Value = columSum;
                        FarPoint.Win.Spread.Cell pCell = winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1];
                        pCell.Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";
                        break;
                    }
                }

                // {0} is the divisor row, {1} the numerator row and {2} the multiplier row. A zero
                // divisor yields 0 instead of a division error.
                string formatFormula = "ROUND(IF(U{0} = 0, 0, (U{1} / U{0}) *U{2}), 0)";

                string[] locFind3 = { "U53", "U54", "U55" };
                staticIds.Clear();
                for (int k = 0; k < locFind3.Length; k++)
                {
                    for (int i = 0; i < sheetInfo.Tables[0].Header.StaticCells.Count; i++)
                    {
                        if (locFind3[k] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.RowIndex)
                        {
                            staticIds.Add(i);
                            break;
                        }
                    }
                }


                condition1 = false;
                for (int m = 0; m < sheetInfo.Tables.Count; m++)
                {
                    for (int k = 0; k < staticIds.Count; k++)
                    {
                        if (shParent.ActiveCell.Column.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.ColIndex
                            && shParent.ActiveCell.Row.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.RowIndex)
                        {
                            condition1 = true;
                            break;
                        }
                    }
                    if (condition1)
                    {
                        // The static cell at position 21 fixes the target row R. The formula
                        // refers to rows and is written into 0-based row R-1,
                        // which is row R itself. For example, R=55 gives "ROUND(IF(U52 = 0, 0,
                        // (U53 / U52) *U54), 0)" placed in U55.
                        shParent.Cells[sheetInfo.Tables[m].Header.StaticCells[21].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        shParent.Cells[sheetInfo.Tables[m].Header.StaticCells[21].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = string.Format(formatFormula,
                                                                                                                                                                                    sheetInfo.Tables[m].Header.StaticCells[21].CellTemplate.RowIndex - 3,
                                                                                                                                                                                    sheetInfo.Tables[m].Header.StaticCells[21].CellTemplate.RowIndex - 2,
                                                                                                                                                                                    sheetInfo.Tables[m].Header.StaticCells[21].CellTemplate.RowIndex - 1);

                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xác định số thu nhập nhận được trong kỳ từ đầu tư vốn (306/QĐ-BTC) ngày 28/04/2014 (Phụ lục PL 03-1C)
        /// Tờ khai số 08: Phần X43 = X44 + X45 + X46 (đơn vị tiền tệ)
        /// </summary>
        public void CellChange_8(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string[] locFind = { "X43" };
                List<int> staticIds = new List<int>();
                SheetView shParent = winFpSpread.Sheets[8];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[8];
                for (int k = 0; k < locFind.Length; k++)
                {
                    for (int i = 0; i < sheetInfo.Tables[0].Header.StaticCells.Count; i++)
                    {
                        if (locFind[k] == HTKKFile.ColumnIndexToLetters(sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.ColIndex) + sheetInfo.Tables[0].Header.StaticCells[i].CellTemplate.RowIndex)
                        {
                            staticIds.Add(i);
                            break;
                        }
                    }
                }
                bool condition1 = false;
                for (int m = 0; m < sheetInfo.Tables.Count; m++)
                {
                    for (int k = 0; k < staticIds.Count; k++)
                    {
                        if (shParent.ActiveCell.Column.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.ColIndex
                            && shParent.ActiveCell.Row.Index + 1 == sheetInfo.Tables[m].Header.StaticCells[staticIds[k]].CellTemplate.RowIndex)
                        {
                            condition1 = true;
                            break;
                        }
                    }
                    if (condition1)
                    {
                        double columSum = SumChiTieuCellTable(shParent, sheetInfo, staticIds[0]);
                        shParent.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].ResetFormula();
                        shParent.Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Value = columSum;
                        FarPoint.Win.Spread.Cell youCell = winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1];
                        youCell.Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";

                        // Sheet 13 is only rebuilt when its sheet info exists.
                        if (ToKhaiInfo.SheetInfos[13] != null)
                        {
                            var rowList = ToKhaiInfo.SheetInfos[13].Tables[0].RowsValues;
                            for (int i = 0; i < rowList.Count; i++)
                            {
                                // Each data row of sheet 13 gets its own formula, counted from the
                                // template start row.
                                var rowStart = ToKhaiInfo.SheetInfos[13].Tables[0].Location.DataLocationTemplateRowStart + i;
                                // $K$29 is absolute so that every row multiplies its own L value
                                // by the same rate cell.
                                winFpSpread.Sheets[13].Cells[rowStart - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = string.Format("ROUND($K$29*L{0}/100,0)", rowStart);

                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xác định số thu nhập nhận được trong kỳ từ đầu tư vốn (306/QĐ-BTC) ngày 28/04/2014 (Phụ lục PL 03-3A)
        /// Tờ khai số 09
        ///</summary>
        public void CellChange_9(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only edits in column Z re-link O37 and O54, and only when the edited row lies
                // inside the data rows of the sheet 9 table.
                if (HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) == "Z")
                {
                    HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[9].Tables[0];
                    long id = long.Parse(winFpSpread.ActiveSheet.ActiveCell.Row.Index.ToString()) + 1;
                    // The range runs from the template start row through start + count - 1. For
                    // example, a start of 10 with 5 rows accepts rows 10 to 14.
                    if (tableInfo.Location.DataLocationTemplateRowStart <= id && id <= tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count - 1)
                    {
                        winFpSpread.Sheets[0].Cells[36, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!Z19";
                        // O54 adds sheet 11 R18 to the same Z19 total used by O37.
                        winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!Z19" + "+'" + winFpSpread.Sheets[11].SheetName + "'!R18";
                    }
                }
                if (HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) == "AR")
                {
                    // Any edit in column AR re-links O65, with no check on the row.
                    winFpSpread.Sheets[0].Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xác định số thu nhập nhận được trong kỳ từ đầu tư vốn (306/QĐ-BTC) ngày 28/04/2014 (Phụ lục PL 03-5)
        /// Tờ khai số 25
        ///</summary>
        public void CellChange_25(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                double paramLanA = 0d;
                double paramLanB = 0d;
                string pathCT_B2 = "PL_TT03/ctB2";
                string pathCT_B3 = "PL_TT03/ctB3";

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[25];
                FarPoint.Win.Spread.SheetView shParent = winFpSpread.Sheets[25];
                // Both cells are located by 1-based column 23 (W), at rows 34 and 36. If either is
                // missing, the Find returns null and the failure is logged by the catch.
                HTKKCMCCellInfo cellLanP = sheetInfo.StaticCells.Find(c => c.CellTemplate.ColIndex == 23 && c.CellTemplate.RowIndex == 34);
                HTKKCMCCellInfo cellLanQ = sheetInfo.StaticCells.Find(c => c.CellTemplate.ColIndex == 23 && c.CellTemplate.RowIndex == 36);

                // Lần P
                if (iCol == cellLanP.CellTemplate.ColIndex && iRow == cellLanP.CellTemplate.RowIndex)
                {
                    paramLanA = ConvertHelpers.ConvertToDouble(shParent.Cells[cellLanP.CellTemplate.RowIndex - 1, cellLanP.CellTemplate.ColIndex - 1].Value);

                    // DT A  > 0  => DT B = 0, khóa B 
                    if (paramLanA > 0)
                    {
                        shParent.Cells[cellLanQ.CellTemplate.RowIndex - 1, cellLanQ.CellTemplate.ColIndex - 1].Locked = true;
                        shParent.Cells[cellLanQ.CellTemplate.RowIndex - 1, cellLanQ.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        shParent.Cells[cellLanQ.CellTemplate.RowIndex - 1, cellLanQ.CellTemplate.ColIndex - 1].Locked = false;
                    }


                    // O62 is rebuilt after the lock step, so it also picks up the zeroed cell.
                    FarPoint.Win.Spread.Cell youCell = winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1];
                    youCell.Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";


                }

                // Lần Q
                if (iCol == cellLanQ.CellTemplate.ColIndex && iRow == cellLanQ.CellTemplate.RowIndex)
                {
                    paramLanB = ConvertHelpers.ConvertToDouble(shParent.Cells[cellLanQ.CellTemplate.RowIndex - 1, cellLanQ.CellTemplate.ColIndex - 1].Value);
                    // DT B  > 0  => DT A = 0, khóa A 
                    if (paramLanB > 0)
                    {
                        shParent.Cells[cellLanP.CellTemplate.RowIndex - 1, cellLanP.CellTemplate.ColIndex - 1].Locked = true;
                        shParent.Cells[cellLanP.CellTemplate.RowIndex - 1, cellLanP.CellTemplate.ColIndex - 1].Value = 0;
                    }
                    else
                    {
                        shParent.Cells[cellLanP.CellTemplate.RowIndex - 1, cellLanP.CellTemplate.ColIndex - 1].Locked = false;
                    }


                    FarPoint.Win.Spread.Cell youCell = winFpSpread.Sheets[0].Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1];
                    youCell.Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9+'" + winFpSpread.Sheets[7].SheetName + "'!U11+'" + winFpSpread.Sheets[8].SheetName + "'!X4+'" + winFpSpread.Sheets[25].SheetName + "'!K45+'" + winFpSpread.Sheets[25].SheetName + "'!K46";

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Xác định số thu nhập nhận được trong kỳ từ đầu tư vốn (306/QĐ-BTC) ngày 28/04/2014 (Phụ lục PL 03-6A)
        /// Tờ khai số 10
        ///</summary>
        public void CellChange_10(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The 0-based cell [29,4] is E30. A negative E29 forces E30 to 0 and locks it.
                var parmE29 = Utilities.Core.ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_29"));
                if (parmE29 < 0)
                {
                    winFpSpread.Sheets[10].Cells[29, 4].Value = 0;
                    winFpSpread.Sheets[10].Cells[29, 4].Locked = true;
                }
                else
                {
                    winFpSpread.Sheets[10].Cells[29, 4].Locked = false;
                }

                // E31 is converted the same way as E29, so any cell content gives a number and
                // the later steps still run.
                var parmE31 = Utilities.Core.ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_31"));
                if (parmE31 > 0)
                {
                    // Locked only takes effect while the sheet is protected, so protection is set
                    // before every lock change. This acts on the active sheet, not explicitly on
                    // sheet 10.
                    winFpSpread.ActiveSheet.Protect = true;
                    // [31,4] is E32. It is locked when E31 is positive and unlocked otherwise.
                    winFpSpread.Sheets[10].Cells[31, 4].Locked = true;
                }
                else
                {
                    if (parmE31 <= 0)
                    {
                        winFpSpread.ActiveSheet.Protect = true;
                        winFpSpread.Sheets[10].Cells[31, 4].Locked = false;
                    }

                }


                if (parmE31 < 0)
                {
                    winFpSpread.ActiveSheet.Protect = true;
                    // [32,4] is E33. It is zeroed and locked when E31 is negative.
                    winFpSpread.Sheets[10].Cells[32, 4].Value = 0; 
                    winFpSpread.Sheets[10].Cells[32, 4].Locked = true;
                }
                else
                {
                    winFpSpread.ActiveSheet.Protect = true;
                    winFpSpread.Sheets[10].Cells[32, 4].Locked = false;
                }



                var parmE32 = Utilities.Core.ConvertHelpers.ConvertToDouble(GeneralFunctions.GetObjectValue(winFpSpread.Sheets[10], "E_32"));
                // [33,4] is E34. It is cleared only when E31 is negative and E32 is positive at
                // the same time.
                if ((parmE31 < 0) && (parmE32 > 0))
                {
                    winFpSpread.ActiveSheet.Protect = true;
                    winFpSpread.Sheets[10].Cells[33, 4].Value = 0;
                    winFpSpread.Sheets[10].Cells[33, 4].Locked = true;
                }
                else
                {
                    winFpSpread.ActiveSheet.Protect = true;
                    winFpSpread.Sheets[10].Cells[33, 4].Locked = false;
                }


                string[] locFind = { "E21", "E22", "E23", "E24", "E25", "E26", "E27", "E28" };
                // This builds an address such as "E21" from the 0-based active cell.
                var locCell = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                for (int i = 0, eTmp = locFind.Length - 1; i <= eTmp; i++)
                {
                    if (locCell == locFind[i])
                    {
                        winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E29";
                        // This writes a formula into O45 that refers to O44 minus O46.
                        winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                        break;
                    }

                }

                string[] locFind2 = { "E31", "E33", "E34", "E35", "E36", "E29", "E30", "E21", "E22", "E23", "E24", "E25", "E26", "E27", "E28" };


                // The result is indexed [0] as the column and [1] as the row in the cell access
                // below.
                var posE36 = GeneralFunctions.ArrayCellId("E_36");
                // A negative product is floored at 0. For example, E34=1000 and E35=-20 give 0,
                // while E35=20 gives 200.
                var formulaE36 = "IF(ROUND(E34*E35/100,0)>=0,ROUND(E34*E35/100,0),0)";


                for (int i = 0, eTmp = locFind2.Length - 1; i <= eTmp; i++)
                {
                    if (locCell == locFind2[i])
                    {
                        winFpSpread.Sheets[0].Cells[68, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E36";
                        // When the edit is in E36 itself, its formula is left alone so the user's
                        // entry is not overwritten. Any other listed cell restores it.
                        if (locCell != "E36")
                        {
                            winFpSpread.Sheets[10].Cells[posE36[1], posE36[0]].ResetFormula();
                            winFpSpread.Sheets[10].Cells[posE36[1], posE36[0]].Formula = formulaE36;
                        }
                        break;
                    }

                }

                // O52 is only re-linked when E32 is the edited cell.
                if (locCell == "E32")
                {
                    winFpSpread.Sheets[0].Cells[51, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E32";
                }

            }
            catch (Exception ex)
            {
                Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
