/*
 * Sets up sheet 16 of a FarPoint spreadsheet so that its editable cells, formulas and visible rows
 * follow flag cells set on that sheet, read as booleans. Each row it touches is a fixed template
 * position shifted by offsets built from the row counts of the dynamic tables in the matching
 * HTKKCMCSheetInfo, so reads and writes stay aligned when tables above gain rows. The checks run
 * in a set order, and later ones overwrite earlier lock, value and formula choices on shared
 * cells, so the last matching rule decides a cell's state. An exception is logged and swallowed,
 * and changes already made stay in place.
 */
using System;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        /// <summary>
        /// Applies the sheet 16 rules in one pass. It hides or shows marked rows, then chooses
        /// locks and formulas for tables 1 to 11 and the fixed blocks between them, then zeroes or
        /// frees column N under three later flags. It reads only flag values already on the sheet
        /// and the table row counts in ToKhaiInfo. Both sides of each flag test write the lock
        /// state of the cells they cover, so running it again after a flag changes flips those
        /// locks. Values set to 0 are not restored by the opposite branch, which only clears
        /// formulas and unlocks.
        /// </summary>
        public void AutoBindData_16(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Any exception thrown while reading or writing cells jumps to the catch, so earlier
            // steps stay applied and later ones are skipped.
            try
            {
                // Sheet index 16 and SheetInfos[16] are paired: the table layout used for every
                // row offset below must describe the same sheet whose cells are edited.
                SheetView sheetView = winFpSpread.Sheets[16];

                //Sheet Info
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[16];

                // Table 0 adds its full row count, while each later table in the chain below adds
                // its count minus one, so the running totals measure how far each block of fixed
                // rows has moved down. Example: table 0 with 3 rows, table 1 with 2 rows and
                // tables 2 to 8 with 1 row each give nRowOflstSXKD 3, nRowOflstHDGCK 4 and
                // nRowsTNTT_BD 4; a table with 0 rows subtracts one. Rows near the top use
                // nRowOflstSXKD, rows 100 to 122 use nRowsTNTT_BD, rows 130 to 150 use nRowsCSH_BD
                // and rows 160 to 199 use nRowsNPT_BT_BD.
                int nRowOflstSXKD = sheetInfo.Tables[0].RowsValues.Count;

                //hoat dong giau co khac
                int nRowOflstHDGCK = nRowOflstSXKD + sheetInfo.Tables[1].RowsValues.Count - 1;
                //giao dich nhieu hon 500tr
                int nRowsOflstGDNH500TR = nRowOflstHDGCK + sheetInfo.Tables[2].RowsValues.Count - 1;

                //hang ton kho
                int nRowOflstMATHANG = nRowsOflstGDNH500TR + sheetInfo.Tables[3].RowsValues.Count - 1;

                //hang xuat nhap khau
                int nRowsOflstMATHANGXNK = nRowOflstMATHANG + sheetInfo.Tables[4].RowsValues.Count - 1;

                // dntm tên và mã số thuế
                int nRowsNgayLapNGUOI_NT = nRowsOflstMATHANGXNK + sheetInfo.Tables[5].RowsValues.Count - 1;

                // dn tham gia
                int nRowsDN_KBCGD_BD = nRowsNgayLapNGUOI_NT + sheetInfo.Tables[6].RowsValues.Count - 1;

                // kha nang bao chung giao dich
                int nRowsKBCGD_BD = nRowsDN_KBCGD_BD + sheetInfo.Tables[7].RowsValues.Count - 1;

                // thu nhap trung thuc
                int nRowsTNTT_BD = nRowsKBCGD_BD + sheetInfo.Tables[8].RowsValues.Count - 1;

                //dn cung so huu
                int nRowsCSH_BD = nRowsTNTT_BD + sheetInfo.Tables[9].RowsValues.Count - 1;

                //npt bt chung
                int nRowsNPT_BT_BD = nRowsCSH_BD + sheetInfo.Tables[10].RowsValues.Count - 1;

                // thong tin tu npt
                int nRowsTT_NPT_BD = nRowsNPT_BT_BD + sheetInfo.Tables[11].RowsValues.Count - 1;


                //diều kiện 1: số lao động
                if(ConvertHelpers.ConvertToBool(sheetView.Cells[38 + nRowOflstSXKD, GeneralFunctions.ArrayCellId("N_40")[0]].Value))
                {
                    // When the flag at row 38 plus nRowOflstSXKD is set (its column is the first
                    // element ArrayCellId returns for N_40), every row from 51 plus that offset
                    // down to the last non-empty row is scanned and the marked ones are hidden.
                    // NonEmptyRowCount bounds the scan, so marked rows below the last used row are
                    // not visited. Example: with nRowOflstSXKD 3 the flag is read at row 41 and
                    // the scan starts at row 54.
                    for (int i = 51 + nRowOflstSXKD; i < sheetView.NonEmptyRowCount; i++)
                    {
                        // Only cells whose text is exactly a lowercase x count; an uppercase X,
                        // added spaces or an empty cell leave the row alone. Column letters go
                        // through ColumnLettersToIndex and are shifted down by one before indexing
                        // the zero-based FarPoint grid, a pattern used for every column below.
                        if (sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                        {
                            // Only visibility changes; the row's cells keep their contents.
                            sheetView.Rows[i].Visible = false;
                        }
                    }
                }
                else
                {
                    // The unset case makes the same scan and shows the marked rows again, so
                    // clearing the flag and rerunning the method undoes the hiding.
                    for (int i = 51 + nRowOflstSXKD; i < sheetView.NonEmptyRowCount; i++)
                    {
                        if (sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text == "x")
                        {
                            sheetView.Rows[i].Visible = true;
                        }
                    }                    
                }

                //diều kiện 2:vốn
                //điều kiện loại hình dn
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + nRowOflstSXKD, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheetView.Cells[42 + nRowOflstSXKD, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                {

                    //mở bang thông tin giao dich
                    for (int j = 1; j < 9; j++)
                    {
                        // Entered when either the row-40 flag or the row-42 flag is set (rows 40
                        // and 42 plus nRowOflstSXKD, both in the column ArrayCellId gives for
                        // N_42). Tables 1 to 8 are walked row by row. DataLocationTemplateRowStart
                        // minus one gives the table's first zero-based row, and RowsValues.Count
                        // rows are visited, so a table with no rows is skipped. Each visited row
                        // gets the same fixed lock and formula pattern whichever of the two flags
                        // is set.
                        for (int i = sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[j].RowsValues.Count; i++)
                        {
                            // In this mode H, R and AF to AI stay open for entry, while J, N, V,
                            // AB and AJ are locked. M, Y and AE lose their formulas, so they no
                            // longer compute the J minus H, V minus R and absolute-sum values set
                            // in the branch where neither flag is set.
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = true;
                            // Assigning an empty formula removes a formula placed by an earlier
                            // run in the other mode; without it, M would keep recalculating from H
                            // and J.
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;
                            // AJ is locked here but unlocked when neither flag is set, so
                            // switching modes moves it both ways.
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = true;
                        }
                    }

                    //Trường hợp DN tham gia giao dịch này không phải là DN có kha nang bao chung hoặc DNcungsohuu dn thamgia thì không phải khai tại chỉ tiêu [136]
                    bool isChecked = ConvertHelpers.ConvertToBool(sheetView.Cells[100 + nRowsTNTT_BD, HTKKFile.ColumnLettersToIndex("U") - 1].Value); //checkbox kiểm tra DN tham gia giao dịch này không phải là DN có kha nang bao chung hoặc DNcungsohuu dn thamgia)
                    // Block for the row-40 flag. Rows 106 to 122 plus nRowsTNTT_BD form a fixed
                    // block in which each row gets a case chosen by its position; the cases differ
                    // only in which of M, N, R and V hold formulas and which accept typed values.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + nRowOflstSXKD, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) // Mẫu số 02
                    {
                        // The loop stops before 123 plus the offset, so the last row handled is
                        // 122 plus nRowsTNTT_BD. Rows not named by a case (106, 107, 108, 110, 112
                        // and 113 plus the offset) fall to the final else.
                        for (int i = 106 + nRowsTNTT_BD; i < 123 + nRowsTNTT_BD; i++)
                        {
                            // Formula strings are built by replacing placeholders with row
                            // numbers. Row numbers in formula text are one-based while i is
                            // zero-based, so the number i itself names the row just above the
                            // current one. Example with nRowsTNTT_BD 0: the cell at zero-based row
                            // 109 gets M107-M109, which subtracts the row one above from the row
                            // three above; N, R and V get the same pattern.
                            if (i == 109 + nRowsTNTT_BD) // 2e
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                // Each derived cell is locked right after its formula is set, so
                                // the user cannot type over the computed value.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 111 + nRowsTNTT_BD) // 3:ví dụ 5
                            {
                                // Example with nRowsTNTT_BD 0: the cell at zero-based row 111 gets
                                // M110-M111, the difference between the row-109 result two rows
                                // above and the row directly above.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i >= 114 + nRowsTNTT_BD & i < 119 + nRowsTNTT_BD) //4:ví dụ 6
                            {
                                // Rows 114 to 118 plus the offset keep M, N and R locked but open
                                // column V for typing. Any old formula is removed first, so the
                                // typed value is not recalculated away.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            else if (i == 119 + nRowsTNTT_BD) // 6:ví dụ 8 tại 8f nhap tay 8f =8f+8f-8f+8f-8f
                            {
                                // Row 119 plus the offset derives only column V; M, N and R are
                                // locked without a formula.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                // Example with nRowsTNTT_BD 0: the cell at zero-based row 119 gets
                                // V112-V113-V114+V115-V117, combining zero-based rows 111 to 114
                                // and 116 and skipping row 115. With an offset of 4, every
                                // reference moves down by four, giving V116-V117-V118+V119-V121.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 120 + nRowsTNTT_BD) //7: tong so le
                            {
                                // Example with nRowsTNTT_BD 0: the cell at zero-based row 120 gets
                                // M112-M113-M114, which is the row-111 result minus zero-based
                                // rows 112 and 113; N, R and V follow the same pattern.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 121 + nRowsTNTT_BD) //8: ví dụ 12
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                // Example with nRowsTNTT_BD 0: the cell at zero-based row 121 gets
                                // V120+V119+V118, the sum of zero-based rows 117 to 119. The
                                // row-120 result directly above is not part of it.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 122 + nRowsTNTT_BD)//9:ví dụ 14
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                // Replace swaps every [1] for the same number, so the divisor is
                                // the row-121 sum directly above. Example with nRowsTNTT_BD 0:
                                // IF(V122<>0,ROUND(V118/V122*100,3),0) gives the zero-based row
                                // 117 value as a percentage of that sum, rounded to three
                                // decimals, so 25 of 200 gives 12.5. A zero sum returns 0 instead
                                // of dividing by zero.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", i.ToString()).Replace("[2]", (i - 4).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                // The remaining rows in this block (106 to 108, 110, 112 and 113
                                // plus the offset) lock M, N and R and leave only V open for
                                // typing.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        // Table 9 rows are handled separately because their position comes from
                        // the table's own template start, not from the fixed block. For the row-40
                        // flag, D, M, N, R and V are all locked.
                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }

                    // Block for the row-42 flag. It is tested on its own, so when both flags are
                    // set it runs after the row-40 block and replaces the settings already written
                    // to the same cells.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[42 + nRowOflstSXKD, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) // Mẫu so 03
                    {
                        // Rows 106 to 122 plus the offset get the same formulas and locks as in
                        // the row-40 block; the two blocks differ only in the table 9 loop that
                        // follows.
                        for (int i = 106 + nRowsTNTT_BD; i < 123 + nRowsTNTT_BD; i++)
                        {
                            if (i == 109 + nRowsTNTT_BD) // 2e
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 111 + nRowsTNTT_BD) // 3:ví dụ 5
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i >= 114 + nRowsTNTT_BD & i < 119 + nRowsTNTT_BD) //4:ví dụ 6
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }

                            else if (i == 119 + nRowsTNTT_BD) // 6:ví dụ 8 tại 8f nhap tay 8f =8f+8f-8f+8f-8f
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 120 + nRowsTNTT_BD) //7: tong so le
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 121 + nRowsTNTT_BD) //8: ví dụ 12
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else if (i == 122 + nRowsTNTT_BD)//9:ví dụ 14
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", i.ToString()).Replace("[2]", (i - 4).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                            else
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        // Unlike the row-40 block, column V of table 9 stays open and column D is
                        // not touched. If both flags are set, D keeps the lock set earlier while V
                        // ends up unlocked.
                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                    }
                        

                    // Rows 166 to 199 plus nRowsNPT_BT_BD are chosen by the row-40 flag alone.
                    // Rows 166, 176, 186, 191 and 194 to 199 plus the offset fall into an empty
                    // branch and stay as they were; every other row locks M, N and R and frees V
                    // for typing.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + nRowOflstSXKD, GeneralFunctions.ArrayCellId("N_42")[0]].Value))//nếu loại hình DN la mẫu sô 02
                    {
                        for (int i = 166 + nRowsNPT_BT_BD; i < 200 + nRowsNPT_BT_BD; i++)
                        {
                            if (i == 166 + nRowsNPT_BT_BD 
                                || i == 176 + nRowsNPT_BT_BD
                                || i == 186 + nRowsNPT_BT_BD
                                || i == 191 + nRowsNPT_BT_BD
                                || i == 194 + nRowsNPT_BT_BD
                                || i == 195 + nRowsNPT_BT_BD
                                || i == 196 + nRowsNPT_BT_BD
                                || i == 197 + nRowsNPT_BT_BD
                                || i == 198 + nRowsNPT_BT_BD
                                || i == 199 + nRowsNPT_BT_BD) 
                            {
                            }
                            else
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }
                        }

                        // Table 11 rows, located from their template start, get D, M, N and R
                        // locked in this case, while V is not changed.
                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }
                    }
                    
                    // Reached inside the flagged branch only when the row-40 flag is off, which
                    // means the row-42 flag is the one set, so exactly one of this block and the
                    // previous one runs.
                    if (!ConvertHelpers.ConvertToBool(sheetView.Cells[40 + nRowOflstSXKD, GeneralFunctions.ArrayCellId("N_42")[0]].Value)) // nếu loại hình DN la mẫu số 03
                    {
                        for (int i = 166 + nRowsNPT_BT_BD; i < 200 + nRowsNPT_BT_BD; i++)
                        {
                            if (i == 166 + nRowsNPT_BT_BD
                                || i == 176 + nRowsNPT_BT_BD
                                || i == 186 + nRowsNPT_BT_BD
                                || i == 191 + nRowsNPT_BT_BD
                                || i == 194 + nRowsNPT_BT_BD
                                || i == 195 + nRowsNPT_BT_BD
                                || i == 196 + nRowsNPT_BT_BD
                                || i == 197 + nRowsNPT_BT_BD
                                || i == 198 + nRowsNPT_BT_BD
                                || i == 199 + nRowsNPT_BT_BD) 
                            {
                            }
                            else if (i == 179 + nRowsNPT_BT_BD || i == 182 + nRowsNPT_BT_BD || i == 187 + nRowsNPT_BT_BD || i == 188 + nRowsNPT_BT_BD)
                            {
                                // Rows 179, 182, 187 and 188 plus the offset keep M, N and R
                                // locked and leave only V open for typing.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            }                   
                            else
                            {
                                // All other rows in range drop their formulas in M, N and R and
                                // accept typed values there, and V becomes their sum on the same
                                // row.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                                // i plus one turns the zero-based index into the one-based formula
                                // row. Example: at zero-based row 170, V gets M171+N171+R171.
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                            }
                        }

                        // For the row-42 case, table 11 opens D, M and N and locks R.
                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        }                    
                    }
                }
                else
                {

                    // Neither flag is set: tables 1 to 8 get their input columns unlocked and
                    // three computed columns, replacing the locks used above.
                    for (int j = 1; j < 9; j++)
                    {
                        for (int i = sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[j].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[j].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("H") - 1].Locked = false ;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("J") - 1].Locked = false ;
                            // Example: at zero-based row 59, M gets J60-H60, Y gets V60-R60 and AE
                            // gets ABS(M60)+ABS(Y60). With H 100, J 80, R 50 and V 70, that gives
                            // M -20, Y 20 and AE 40.
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "J{0}-H{0}".Replace("{0}", (i+1).ToString());                        
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;                       
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked= false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("Y") - 1].Formula = "V{0}-R{0}".Replace("{0}", (i + 1).ToString());                        
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AB") - 1].Locked = false;                       
                            // AE uses absolute values, so a negative M and a positive Y both add
                            // to the total instead of cancelling.
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AE") - 1].Formula = "ABS(M{0})+ABS(Y{0})".Replace("{0}", (i + 1).ToString());                        
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AF") - 1].Locked = false;                       
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AG") - 1].Locked = false;                       
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AH") - 1].Locked = false;                       
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AI") - 1].Locked = false;                       
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Locked = false;                       
                        }
                    }
                    
                    // The fixed block at rows 106 to 122 plus nRowsTNTT_BD uses the same derived
                    // rows as in the flagged branch; only the catch-all rows differ.
                    for (int i = 106 + nRowsTNTT_BD; i < 123 + nRowsTNTT_BD; i++)
                    {
                        if (i == 109 + nRowsTNTT_BD) // 2e ví dụ 4
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 2).ToString()).Replace("@@@", i.ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 111 + nRowsTNTT_BD) // 3:ví dụ 5
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M###-M@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N###-N@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R###-R@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V###-V@@@".Replace("###", (i - 1).ToString()).Replace("@@@", i.ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i >= 114 + nRowsTNTT_BD & i < 119 + nRowsTNTT_BD) //4:ví dụ 6
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }

                        else if (i == 119 + nRowsTNTT_BD) // 6:ví dụ 8 tại 8f nhap tay 8f =8f+8f-8f+8f-8f
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]+V[4]-V[5]".Replace("[1]", (i - 7).ToString()).Replace("[2]", (i - 6).ToString()).Replace("[3]", (i - 5).ToString()).Replace("[4]", (i - 4).ToString()).Replace("[5]", (i - 2).ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 120 + nRowsTNTT_BD) //7: tong so le
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "M[1]-M[2]-M[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "N[1]-N[2]-N[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "R[1]-R[2]-R[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]-V[2]-V[3]".Replace("[1]", (i - 8).ToString()).Replace("[2]", (i - 7).ToString()).Replace("[3]", (i - 6).ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 121 + nRowsTNTT_BD) //8: ví dụ 12
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "V[1]+V[2]+V[3]".Replace("[1]", (i - 1).ToString()).Replace("[2]", (i - 2).ToString()).Replace("[3]", (i - 3).ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else if (i == 122 + nRowsTNTT_BD)//9:ví dụ 14
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "IF(V[1]<>0,ROUND(V[2]/V[1]*100,3),0)".Replace("[1]", (i).ToString()).Replace("[2]", (i - 4).ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        else
                        {
                            // Catch-all rows here open M, N and R for typed entry after dropping
                            // any formula, and V becomes their sum on the same row, for example
                            // M107+N107+R107 at zero-based row 106.
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        
                    }
                    
                    // In this mode, table 9 accepts D, M and N, while R and V stay locked.
                    for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                    }

                    // Rows 166 to 199 plus nRowsNPT_BT_BD follow the same three-way split as in
                    // the row-42 case: listed rows untouched, rows 179, 182, 187 and 188 with only
                    // V open, and the rest with typed M, N and R and a summing V.
                    for (int i = 166 + nRowsNPT_BT_BD; i < 200 + nRowsNPT_BT_BD; i++)
                    {
                        if (i == 166 + nRowsNPT_BT_BD
                                || i == 176 + nRowsNPT_BT_BD
                                || i == 186 + nRowsNPT_BT_BD
                                || i == 191 + nRowsNPT_BT_BD
                                || i == 194 + nRowsNPT_BT_BD
                                || i == 195 + nRowsNPT_BT_BD
                                || i == 196 + nRowsNPT_BT_BD
                                || i == 197 + nRowsNPT_BT_BD
                                || i == 198 + nRowsNPT_BT_BD
                                || i == 199 + nRowsNPT_BT_BD) 
                        {
                        }
                        else if (i == 179 + nRowsNPT_BT_BD || i == 182 + nRowsNPT_BT_BD || i == 187 + nRowsNPT_BT_BD || i == 188 + nRowsNPT_BT_BD)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }                   
                        else
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = false;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = "M###+N###+R###".Replace("###", (i + 1).ToString());
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                    }
                                        
                    // In this mode, table 11 unlocks D, M and N only; R keeps whatever lock state
                    // it already had.
                    for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                }
                


                // điều kiện 7
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[100 + nRowsTNTT_BD, GeneralFunctions.ArrayCellId("X_102")[0]].Value))
                {
                    // Condition 7: the flag at row 100 plus nRowsTNTT_BD, in the column
                    // ArrayCellId gives for X_102, forces column N to 0 and locks it in rows 106
                    // to 113 plus the offset. It runs after the layout above, so it overrides the
                    // N locks set there. Example: with nRowsTNTT_BD 4 the flag is read at row 104
                    // and rows 110 to 117 are affected.
                    for (int i = 106 + nRowsTNTT_BD; i < 114 + nRowsTNTT_BD; i++)
                    {
                        // Rows 109 and 111 plus the offset are skipped, so the difference formulas
                        // set above stay in place.
                        if (i == 109 + nRowsTNTT_BD || i == 111 + nRowsTNTT_BD) //ví dų 4,5
                        {
                        }
                        else
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    // Table 9 rows get the same zero and lock in column N.
                    for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // With condition 7 unset, column N is still zeroed when the row-40 cell in the
                    // N_42 column or the row-42 cell in the N_44 column reads as true.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + nRowOflstSXKD, GeneralFunctions.ArrayCellId("N_42")[0]].Value) || ConvertHelpers.ConvertToBool(sheetView.Cells[42 + nRowOflstSXKD, GeneralFunctions.ArrayCellId("N_44")[0]].Value))
                    {
                        for (int i = 106 + nRowsTNTT_BD; i < 114 + nRowsTNTT_BD; i++)
                        {
                            if (i == 109 + nRowsTNTT_BD || i == 111 + nRowsTNTT_BD) //ví dų 4,5
                            {
                            }
                            else
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // Only when none of these flags is set does column N become editable
                        // again: formulas are dropped and locks removed, but the cell values
                        // themselves are not reset here.
                        for (int i = 106 + nRowsTNTT_BD; i < 114 + nRowsTNTT_BD; i++)
                        {
                            if (i == 109 + nRowsTNTT_BD || i == 111 + nRowsTNTT_BD)
                            {
                            }
                            else
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                        // For table 9, only the lock is lifted; no formula is cleared and no value
                        // is changed.
                        for (int i = sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[9].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[9].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                    
                }


                // The flag at row 130 plus nRowsCSH_BD, in the column ArrayCellId gives for X_132,
                // controls column N in rows 136 to 150 plus that offset and in every table 10 row.
                // Rows 138, 141 and 147 plus the offset are left untouched by both branches.
                // Example: with nRowsCSH_BD 5 the flag is read at row 135 and rows 141 to 155 are
                // scanned.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[130 + nRowsCSH_BD, GeneralFunctions.ArrayCellId("X_132")[0]].Value))
                {
                    for (int i = 136 + nRowsCSH_BD; i < 151 + nRowsCSH_BD; i++)
                    {
                        if (i == 138 + nRowsCSH_BD || i == 141 + nRowsCSH_BD || i == 147 + nRowsCSH_BD) //vi du 17,22,27
                        {
                        }
                        else
                        {
                            // Set: N is given 0 and locked, so it cannot be typed into.
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    // Table 10 rows, found from their template start, get the same zero and lock.
                    for (int i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // Unset: the same rows have any N formula removed and are unlocked for typing,
                    // without resetting the value.
                    for (int i = 136 + nRowsCSH_BD; i < 151 + nRowsCSH_BD; i++)
                    {
                        if (i == 138 + nRowsCSH_BD || i == 141 + nRowsCSH_BD || i == 147 + nRowsCSH_BD) //vi du 17,22,27
                        {
                        }
                        else
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                    // Table 10 rows are unlocked the same way; an empty table 10 skips this loop.
                    for (int i = sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[10].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[10].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                    }
                    
                }

                // điều kiện 8:  điều kiện tích vào ˛có phát sinh DN với DN có cùng cổ phần trực tiếp hoặc gián tiếp từ 50% hoặc với n trở lên trong năm
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[160 + nRowsNPT_BT_BD, GeneralFunctions.ArrayCellId("X_162")[0]].Value))
                {
                    // Condition 8: the flag at row 160 plus nRowsNPT_BT_BD, in the column
                    // ArrayCellId gives for X_162, controls column N in rows 167 to 193 plus that
                    // offset and in every table 11 row. It runs last, so it overrides the N locks
                    // written by the 166-to-199 layout above. Row 166 and rows 194 to 199 lie
                    // outside its range and keep what that layout gave them.
                    for (int i = 167 + nRowsNPT_BT_BD; i < 194 + nRowsNPT_BT_BD; i++)
                    {
                        // Rows 176, 179, 182, 186, 187, 188 and 191 plus the offset are left
                        // untouched by every branch of this condition.
                        if (i == 176 + nRowsNPT_BT_BD
                                || i == 179 + nRowsNPT_BT_BD
                                || i == 182 + nRowsNPT_BT_BD
                                || i == 186 + nRowsNPT_BT_BD
                                || i == 187 + nRowsNPT_BT_BD
                                || i == 188 + nRowsNPT_BT_BD
                                || i == 191 + nRowsNPT_BT_BD) //vi du 18,19,20,25,26,27,30
                        {
                        }
                        else
                        {
                            // Set: N becomes 0 and is locked.
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    // Table 11 N cells are zeroed and locked as well.
                    for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                    {
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                        sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                    }
                }
                else
                {
                    // Unset: the row-40 flag alone still forces the zeroing; unlike condition 7,
                    // no row-42 cell is consulted here.
                    if (ConvertHelpers.ConvertToBool(sheetView.Cells[40 + nRowOflstSXKD, GeneralFunctions.ArrayCellId("N_42")[0]].Value))
                    {
                        for (int i = 167 + nRowsNPT_BT_BD; i < 194 + nRowsNPT_BT_BD; i++)
                        {
                            if (i == 176 + nRowsNPT_BT_BD
                                || i == 179 + nRowsNPT_BT_BD
                                || i == 182 + nRowsNPT_BT_BD
                                || i == 186 + nRowsNPT_BT_BD
                                || i == 187 + nRowsNPT_BT_BD
                                || i == 188 + nRowsNPT_BT_BD
                                || i == 191 + nRowsNPT_BT_BD) //vi du 18,19,20,25,26,27,30
                            {
                            }
                            else
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            }
                        }
                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Value = 0;
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        }
                    }
                    else
                    {
                        // With neither flag set, N is freed in the same rows and its formula is
                        // dropped.
                        for (int i = 167 + nRowsNPT_BT_BD; i < 194 + nRowsNPT_BT_BD; i++)
                        {

                            if (i == 176 + nRowsNPT_BT_BD
                                || i == 179 + nRowsNPT_BT_BD
                                || i == 182 + nRowsNPT_BT_BD
                                || i == 186 + nRowsNPT_BT_BD
                                || i == 187 + nRowsNPT_BT_BD
                                || i == 188 + nRowsNPT_BT_BD
                                || i == 191 + nRowsNPT_BT_BD) //vi du 18,19,20,25,26,27,30
                            {
                            }
                            else
                            {
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                                sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            }
                        }
                        // Table 11 N cells are freed the same way; their values are not reset.
                        for (int i = sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1; i < sheetInfo.Tables[11].Location.DataLocationTemplateRowStart - 1 + sheetInfo.Tables[11].RowsValues.Count; i++)
                        {

                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Formula = "";
                            sheetView.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        }
                    }
                    
                }





            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown, so the caller
                // sees a normal return. Cells changed before the failure keep their new state, and
                // the remaining rules are skipped.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }


    }
}
