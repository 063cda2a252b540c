/*
 * Checks the rows of a dependants table on a FarPoint Spread sheet, and keeps that sheet's
 * checkboxes, locked columns and address cells in step with user edits and imports.
 * isValidDuLieuTK reads each row of the first table by position and resets the marks on a fixed
 * set of columns. It then applies one of two rule sets, chosen by the G8 checkbox, painting each
 * failing cell pink with a message from GetMessage and coloring the first tab pink, yellow or
 * white. ButtonClick_0 reacts to clicks on G8 and P8 by setting the other box and emptying and
 * locking or unlocking columns C and D on every data row; FinishImportExcel later empties C or D
 * according to P8. CellEditchange_0 sets isChangeByForm, CellChange_0 reads it to decide whether
 * to call reloadDiaChi before passing the event to PersonalTaxDeclaration05Handler, and
 * reloadDiaChi clears the flag when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using System.IO;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using System.Diagnostics;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using System.Linq.Expressions;

namespace TAX.HTKK.Business
{
    public partial class PersonalTaxDependentSheet
    {
        /// <summary>
        /// Cell id of the G8 checkbox that picks the rule set in isValidDuLieuTK and the C/D layout
        /// in ButtonClick_0. Its parsed form is used as [column, row]: element 1 is passed to Cells
        /// as the row and element 0 as the column.
        /// </summary>
        private string CellID_G8 = "G_8";
        /// <summary>
        /// Shared between three handlers: CellEditchange_0 sets it, CellChange_0 reads it to decide
        /// whether reloadDiaChi runs, and reloadDiaChi sets it back to false at its end. It starts
        /// false, so before any edit through the form, CellChange_0 never clears addresses.
        /// </summary>
        private bool isChangeByForm = false;
        /// <summary>
        /// Cell id of the P8 checkbox, the partner of G8 in ButtonClick_0; FinishImportExcel reads
        /// it to choose whether C or D is emptied after an import.
        /// </summary>
        private string CellID_P8 = "P_8";
        private string CellID_G35 = "G_35";
        private string CellID_T35 = "T_35";
        private string CellID_G10 = "G_10";
        private string CellID_G12 = "G_12";
        /// <summary>
        /// Compared in reloadDiaChi with the displayed text of column L. The comparison is exact
        /// and case-sensitive, so any other non-empty text counts as foreign and clears the address
        /// cells.
        /// </summary>
        private const string VIETNAM = "VN";
        /// <summary>
        /// Document-type codes matched exactly against the Q value, rowVal[9]. Only these three
        /// codes are accepted in Q. The length and digit rules on T apply to CMND and CCCD, and the
        /// foreign-country rule on AF rejects those two.
        /// </summary>
        private const string CMND = "1010";
        private const string CCCD = "2080";
        private const string ho_chieu = "1020";
        /// <summary>
        /// Placeholder choice that several address rules reject with message E_20 when it is picked
        /// as an address part.
        /// </summary>
        private const string KHAC = "Khác";
        /// <summary>
        /// Country text that sends the first address to the domestic rules, which need province,
        /// district, commune and street parts. Any other text, or no text, goes to the foreign or
        /// empty path.
        /// </summary>
        private const string TEN_VN = "Việt Nam";

        /// <summary>
        /// Each read calls GeneralFunctions.ArrayCellId again and caches nothing, so ButtonClick_0
        /// computes CellId_G8 and CellId_P8 anew at every comparison and cell access.
        /// </summary>
        private int[] CellId_G8
        {
            get
            {
                return GeneralFunctions.ArrayCellId(CellID_G8);
            }
        }
        private int[] CellId_P8
        {
            get
            {
                return GeneralFunctions.ArrayCellId(CellID_P8);
            }
        }
        private int[] CellId_G35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(CellID_G35);
            }
        }
        private int[] CellId_T35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(CellID_T35);
            }
        }
        private int[] CellId_G10
        {
            get
            {
                return GeneralFunctions.ArrayCellId(CellID_G10);
            }
        }
        private int[] CellId_G12
        {
            get
            {
                return GeneralFunctions.ArrayCellId(CellID_G12);
            }
        }

        /// <summary>
        /// Marks each row of the first table on sheet 0 and colors the first tab. The results are
        /// only visual: cells get a pink mark with a message or have their mark removed, nothing is
        /// returned, and levelWarning is only read. The caller's level at key 0 is the starting
        /// point, and any failed rule raises it to 2.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning) 
        {
            try
            {
                int levelCel = 0;
                // TryGetValue sets levelCel to 0 when key 0 is absent, so a missing entry behaves
                // like no earlier warning, and the tab ends white if every row passes.
                levelWarning.TryGetValue(0, out levelCel);
                // Only sheet index 0 and SheetInfos[0] are used, so other sheets of the
                // declaration keep whatever marks they had.
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int[] cellIdTruoc = GeneralFunctions.ArrayCellId("G_8");
                int[] cellIdSau = GeneralFunctions.ArrayCellId("P_8");
                int[] cellIdTong = GeneralFunctions.ArrayCellId("G_35");
                int[] cellIdTongSant = GeneralFunctions.ArrayCellId("U_35");
                // When the G8 box is unchecked (or its value is not a boolean), the first branch
                // below runs; when it is checked, only the second runs, so every row gets exactly
                // one rule set.
                Boolean isCheckTruoc = ConvertHelpers.ToBoolOrDefault(sheetView.Cells[GeneralFunctions.ArrayCellId("G_8")[1], GeneralFunctions.ArrayCellId("G_8")[0]].Value, false);
                string masoThue = TTinChung.mst;
                // All rows come from the first table of that sheet info. Its Location tells where
                // the data rows start on the grid, and its RowsValues list holds the values the
                // rules read.
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                HTKKCMCDataLocation tableLocate = tableInfo.Location;
                // DataLocationTemplateRowStart is one-based while sheet rows are zero-based, so a
                // template start of 12 puts data row i at sheet row 11 + i.
                int startRow = tableLocate.DataLocationTemplateRowStart - 1;
                // The rules read values from this list by position, while the marks go to grid row
                // startRow + i. The list order and the grid row order must therefore match, or
                // marks land on the wrong row.
                List<HTKKCMCRowValue> rowValues = tableInfo.RowsValues;
              

                // With no rows the loop is skipped and only the tab color is set, from the
                // caller's level alone: a seed of 1 gives yellow, anything but 1 or 2 gives white.
                if (rowValues.Count > 0)
                {
                    // Row i is both rowValues[i] and sheet row startRow + i. With a template start
                    // of 12, row 0 is marked on sheet row 11 and row 4 on sheet row 15.
                    for (int i = 0; i < rowValues.Count; i++)
                    {
                        // Rows are read by position in RowValue, not by column letter: index 0 is
                        // the tax code in C, 1 is D, 2 is the date in G, 7 is the dependant flag,
                        // 9 is the document type in Q, 10 is the document number in T, 11 and 12
                        // are issue date and place, 13 to 21 are one address, and 22 to 28 are a
                        // second address. Any row shorter than 29 entries throws and skips all
                        // remaining validation.
                        string[] rowVal = rowValues[i].RowValue.ToArray();
                        #region Xóa validate
                        //xóa validate cột 3
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1, false);
                        // This reset runs for every row before either rule set. A cell stays pink
                        // only if a rule flags it again in this run, so a mark fixed since the
                        // last run disappears. ColumnLettersToIndex is one-based, hence the - 1
                        // for the zero-based column. O is not in the list, so each rule set clears
                        // or flags it itself.
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("G") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                        #endregion
                        // The lenient rule set. C is required here, while G, the document group
                        // Q/T/U/V and both addresses are checked only when something in them is
                        // filled. D and M are not looked at and stay cleared from the reset.
                        if (!isCheckTruoc)
                        {
                            string ngayCam = rowVal[2];
                            // ConvertToDateTime is relied on to return DateTime.MinValue for
                            // unparsable text, which is why MinValue is tested below as the
                            // invalid-date case.
                            DateTime ngayCamThuc = ConvertHelpers.ConvertToDateTime(ngayCam, "dd/MM/yyyy");
                            // In this mode an empty date in G is allowed; it is only flagged when
                            // it is present and bad or in the future.
                            if (string.IsNullOrEmpty(ngayCam))
                            {
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("G") - 1, false);
                            }
                            else if (ngayCamThuc == DateTime.MinValue)
                            {
                                // Text that ConvertToDateTime cannot read as dd/MM/yyyy, for
                                // example 2020-05-10 or 31/02/2020, gets message E_39 on G.
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("G") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_39")));
                                // levelCel is only ever assigned 2 inside the loop and is never
                                // lowered. One failed cell anywhere, in any row, therefore makes
                                // the tab pink whatever the other rows hold.
                                levelCel = 2;
                            }
                            else if (ngayCamThuc > DateTime.Now)
                            {
                                // The comparison is with the current date and time. If the parsed
                                // value has no time part, today's date is not later than Now and
                                // passes, while tomorrow's gets E_40.
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("G") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_40")));
                                levelCel = 2;
                            }
                            else
                            {
                                // A readable date that is not in the future clears G. No lower
                                // bound is applied here; the only other date rule is the order
                                // check on U further down.
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("G") - 1, false);
                            }

                            // dt is the dependant flag from rowVal[7] and typeTNCN is the document
                            // type in Q. maxa, soCmt and cap are the T, U and V values of the same
                            // document group; the empty tests below join all four.
                            string dt = rowVal[7];
                            string typeTNCN = rowVal[9];
                            string soCmt = rowVal[11];
                            string cap = rowVal[12];
                            string maxa = rowVal[10];

                            // Anything but "True" or "False" (case-insensitive) counts as false.
                            // When the flag is true, the document
                            // type must be CMND, so a CCCD or passport value is flagged here too.
                            bool laPhuThuoc;
                            // Worked cases: dt "True" with Q "2080" gets E_66 on Q, and so does dt
                            // "True" with Q empty. dt "False" with Q "1020" skips this test and is
                            // accepted by the code check below.
                            if (bool.TryParse(dt, out laPhuThuoc) && laPhuThuoc == true && (string.IsNullOrEmpty(typeTNCN) || !typeTNCN.Equals(CMND)))
                            {
                                // E_66 is placed on Q, the document-type cell, although the flag
                                // itself sits in O, which this rule set never marks.
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Q") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_66")));
                                levelCel = 2;
                            }
                            else if (string.IsNullOrEmpty(typeTNCN))
                            {
                                // String concatenation treats null as empty, so this is true as
                                // soon as any of T, U or V holds text. Example: Q empty with T
                                // "012345678" gives E_43 on Q; with all four empty, Q is cleared.
                                if (!string.IsNullOrEmpty(typeTNCN + maxa + soCmt + cap))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Q") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_43")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                                }
                            }
                            else
                            {
                                // The match is exact and case-sensitive, so a code with a stray
                                // space such as "1010 " is not one of the three and gets E_27.
                                if (typeTNCN.Equals(CMND) || typeTNCN.Equals(CCCD) || typeTNCN.Equals(ho_chieu))
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Q") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_27")));
                                    levelCel = 2;
                                }
                            }
                            // If Q is empty, typeTNCN may be null, and Equals would throw into the
                            // catch. The length rules only apply to CMND (9 or 12 characters) and
                            // CCCD (exactly 12); for a passport any non-empty number passes.
                            if (!string.IsNullOrEmpty(maxa))
                            {
                                if (typeTNCN.Equals(CMND))
                                {
                                    // For CMND, a number of 8 characters gets E_45, while 9 or 12
                                    // characters go on to the digit test.
                                    if (maxa.Length != 9 && maxa.Length != 12)
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_45")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        // The digit test is reached only after the length passes.
                                        // "ABCDEFGHI" (9 characters) gets E_65, but "1234567" gets
                                        // E_45 and is never tested for digits.
                                        if (!HTKKFormater.IsNumber(maxa))
                                        {
                                            Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_65")));
                                            levelCel = 2;
                                        }
                                        else Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, false);
                                    }
                                }
                                else
                                    if (typeTNCN.Equals(CCCD))
                                    {
                                        // For CCCD, a 9-character number that CMND would accept
                                        // gets E_46.
                                        if (maxa.Length != 12)
                                        {
                                            Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_46")));
                                            levelCel = 2;
                                        }
                                        else
                                        {
                                            if (!HTKKFormater.IsNumber(maxa))
                                            {
                                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_65")));
                                                levelCel = 2;
                                            }
                                            else Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        // Any other document type, such as ho_chieu, clears T
                                        // whatever its length or characters.
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, false);
                                    }
                            }
                            else
                            {
                                // The document number is only required once any other part of the
                                // document group is filled. The same "any field in the group" test
                                // is reused for issue date and issue place below.
                                if (!string.IsNullOrEmpty(typeTNCN + maxa + soCmt + cap))
                                {
                                    // Example: Q "1010" with T empty gets E_44 on T. Q, T, U and V
                                    // all empty clears T.
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_44")));
                                    levelCel = 2;
                                }
                                else Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, false);
                            }

                            // Tax code order of checks: empty, then format, then equal to the
                            // declarant's own code, then duplicate. Only the first rule that fails
                            // is shown.
                            string mst = rowVal[0];
                            // Unlike the G8-checked rules, this set needs C: an empty tax code
                            // gets E_61, and no other test runs on it.
                            if (string.IsNullOrEmpty(mst))
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_61")));
                                levelCel = 2;
                            }
                            else if (!ValidateBase.CheckMaSoThue(mst))
                            {
                                // A code that ValidateBase.CheckMaSoThue rejects gets E_16, and
                                // the own-code and duplicate tests are skipped for it.
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_16")));
                                levelCel = 2;
                            }
                            else
                            {
                                // rowValuesTemp is the same list as rowValues, so the count covers
                                // every row of the table, including rows after this one, and it is
                                // computed again for each row.
                                List<HTKKCMCRowValue> rowValuesTemp = tableInfo.RowsValues;
                                // The count includes this row, so a code is a duplicate only when
                                // it appears 2 or more times. Each of the duplicate rows is
                                // marked.
                                int countDuplicateRows = rowValuesTemp.Count(p => p.RowValue[0].Equals(mst));
                                // The own-code test comes first, so a row repeating TTinChung.mst
                                // shows E_17 even if it also appears twice. Example with codes A,
                                // B, A, where A is not the declarant's code: rows 0 and 2 each
                                // count 2 and get E_18, and row 1 counts 1 and is cleared.
                                if (mst.Equals(TTinChung.mst))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_17")));
                                    levelCel = 2;
                                }
                                else if(countDuplicateRows > 1)
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                                    // E_18 goes on every row that holds the repeated code, so
                                    // after one copy is changed, the other row is cleared at the
                                    // next validation.
                                    levelCel = 2;
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1, false);
                                }
                            }

                            // cb, rowVal[3], is the value tested against "1" and "2"; tp,
                            // rowVal[4], decides whether that test runs at all. Both results show
                            // on K, not on a cell of their own.
                            string cb = rowVal[3];
                            string tp = rowVal[4];
                            // An empty tp clears K whatever cb holds. With tp filled, a cb of "3"
                            // gets E_27 on K, the same message used for an unknown document type.
                            if (string.IsNullOrEmpty(tp))
                            {
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1, false);
                            }
                            else
                            {
                                // K is only checked when E has a value, and then column D must be
                                // exactly "1" or "2". The mode with G8 checked also flags an empty
                                // E.
                                if (cb.Equals("1") || cb.Equals("2"))
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1, false);
                                }
                                else
                                {
                                    // levelCel is raised here as well, so a bad cb alone is enough
                                    // to turn the tab pink.
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_27")));
                                    levelCel = 2;
                                }
                            }

                            // O is always cleared in this mode; only the mode with G8 checked
                            // flags the dependant box.
                            Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("O") - 1, false);//IsNguoiPhuThuoc

                            // rowVal[11] is read both as soCmt above and as ngayCap here, so the
                            // "any field filled" test already counts the issue date.
                            string ngayCap = rowVal[11];
                            string noiCap = rowVal[12];
                            // Parsed before the empty test so that the order check against G
                            // further down can use it.
                            DateTime ngayCapThuc = ConvertHelpers.ConvertToDateTime(ngayCap, "dd/MM/yyyy");
                            if (string.IsNullOrEmpty(ngayCap))//ngay cap
                            {
                                if (!string.IsNullOrEmpty(typeTNCN + maxa + soCmt + cap))//dieukien
                                {
                                    // U is needed here only because T, Q or V holds text. soCmt is
                                    // this same U value, so it adds nothing to the test when U is
                                    // empty.
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_47")));
                                    levelCel = 2;
                                }
                                else
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, false);
                            }
                            else if (ngayCapThuc == DateTime.MinValue)
                            {
                                // A non-empty issue date that does not parse as dd/MM/yyyy gets
                                // E_49, and the future and order tests are skipped.
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_49")));
                                levelCel = 2;
                            }
                            else if (ngayCapThuc > DateTime.Now)
                            {
                                // A readable issue date later than now gets E_48, and the order
                                // test against G is skipped.
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_48")));
                                levelCel = 2;
                            }
                            else
                            {
                                // Example: G "10/05/2020" with U "10/05/2020" gets E_63, while U
                                // "11/05/2020" clears U. With G empty or unreadable, U is cleared.
                                if (!string.IsNullOrEmpty(ngayCam))//ngaycap < ngaycam
                                {
                                    if (ngayCamThuc != DateTime.MinValue)
                                    {
                                        // The issue date must be strictly after the date in G;
                                        // equal dates are flagged. If the date in G is missing or
                                        // invalid, no order is required.
                                        if (ngayCamThuc >= ngayCapThuc)
                                        {
                                            Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_63")));
                                            levelCel = 2;
                                        }
                                        else
                                        {
                                            Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, false);
                                    }
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, false);
                                }
                            }
                            // V follows the group rule: empty is flagged with E_50 only when Q, T
                            // or U holds text, and any non-empty text passes.
                            if (string.IsNullOrEmpty(noiCap))//noi cap
                            {
                                if (!string.IsNullOrEmpty(typeTNCN + maxa + soCmt + cap))//dieu kien
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_50")));
                                    // Like the other group checks, this runs even when Q already
                                    // carries a mark, so one missing field can leave several cells
                                    // of the row pink.
                                    levelCel = 2;
                                }
                                else Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1, false);
                            }
                            else 
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1, false);
                            // Fields of the first address, rowVal[13] to rowVal[21]. Each rule's
                            // mark lands on one of X, Z, AB, AD or AF, so most of those cells
                            // carry the result of two fields.
                            string tinh = rowVal[13];
                            string huyen = rowVal[14];
                            string xa = rowVal[15];
                            string soNha = rowVal[16];
                            string thon = rowVal[17];
                            string sumaTinh = rowVal[18];
                            string sumaHuyen = rowVal[19];
                            string sumaxa = rowVal[20];
                            // The emptiness test below reads only tinh, xa, thon, sumaHuyen and
                            // quocGia. A row whose only address text is in huyen, soNha, sumaTinh
                            // or sumaxa is treated as having no address.
                            string quocGia = rowVal[21];
                            // This path needs quocGia to be exactly TEN_VN. Any other non-empty
                            // address goes to the foreign path below, and a fully empty address
                            // clears X only.
                            if (!string.IsNullOrEmpty(tinh + xa + thon + sumaHuyen + quocGia) && quocGia == TEN_VN)
                            {
                                // In this path the province is required: an empty tinh gets E_51
                                // on X. Unlike the G8-checked rules, this path does not reject
                                // KHAC in xa, thon or sumaHuyen.
                                if (string.IsNullOrEmpty(tinh))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_51")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1, false);
                                }
                                // Under the district code "5050307" an empty commune in Z is
                                // accepted. If huyen is null and xa is empty, Equals throws.
                                if (string.IsNullOrEmpty(xa) && !huyen.Equals("5050307"))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_54")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    // Z carries two rules. An empty xa gets E_54 unless huyen is
                                    // "5050307"; once that passes, an empty huyen gets E_32.
                                    // Example: xa filled and huyen empty gives E_32 on Z.
                                    if (string.IsNullOrEmpty(huyen))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_32")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                                    }
                                }
                                // AB carries thon and soNha. An empty thon gets E_53, and only
                                // with thon filled is an empty soNha tested, with E_33.
                                if (string.IsNullOrEmpty(thon))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_53")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(soNha))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_33")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    }
                                }
                                // AD carries sumaHuyen and then sumaTinh: an empty sumaHuyen gets
                                // E_52, and with it filled, an empty sumaTinh gets E_34.
                                if (string.IsNullOrEmpty(sumaHuyen))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_52")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(sumaTinh))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_34")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                                    }
                                }
                                if (string.IsNullOrEmpty(quocGia))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_55")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    // With quocGia set, AF shows a missing sumaxa with E_35.
                                    if (string.IsNullOrEmpty(sumaxa))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_35")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                                    }
                                }

                            }
                            else
                            {
                                // For a non-VN address only province and country are required, and
                                // CMND or CCCD with a foreign country is flagged in AF.
                                if (!string.IsNullOrEmpty(tinh + xa + thon + sumaHuyen + quocGia) && quocGia != "Việt Nam")
                                {
                                    // X, Z, AB, AD and AF are cleared, and only X and AF can be
                                    // flagged again, so the district, commune and street parts are
                                    // never required for a foreign address.
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1, false);
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                                    if (string.IsNullOrEmpty(tinh))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_51")));
                                        levelCel = 2;
                                    }
                                    // An empty quocGia reaches this branch when tinh, xa, thon or
                                    // sumaHuyen holds text, and it gets E_55 on AF. Example: tinh
                                    // filled with quocGia empty gives E_55.
                                    if (string.IsNullOrEmpty(quocGia))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_55")));
                                        levelCel = 2;
                                    }
                                    else if (typeTNCN.Equals(CMND) || typeTNCN.Equals(CCCD))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_62")));
                                        levelCel = 2;
                                    }
                                    else if (string.IsNullOrEmpty(sumaxa))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_35")));
                                        levelCel = 2;
                                    }
                                }
                                else
                                {
                                    // Reached when tinh, xa, thon, sumaHuyen and quocGia are all
                                    // empty. Each of X, Z, AB, AD and AF ends up cleared.
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1, false);
                                    if (quocGia == TEN_VN && xa.Equals(KHAC))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                        levelCel = 2;
                                    }
                                    else
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                                    if (quocGia == TEN_VN && thon.Equals(KHAC))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                        levelCel = 2;
                                    }
                                    else
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                    if (quocGia == TEN_VN && sumaHuyen.Equals(KHAC))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                        levelCel = 2;
                                    }
                                    else
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                                    
                                }
                            }

                            // Fields of the second address, rowVal[22] to rowVal[28], marked on
                            // AG, AI, AK and AM. Unlike the first address, no country decides
                            // which rules apply.
                            string tinhPL = rowVal[22];
                            string huyenPL = rowVal[23];
                            string xaPL = rowVal[24];
                            string thonPL = rowVal[25];
                            string suMat = rowVal[26];
                            string suMaxa = rowVal[27];
                            string quocGiaPL = rowVal[28];
                            // The second address is optional in this mode: if province, commune,
                            // street and country are all empty, its four cells are cleared and
                            // nothing is required.
                            if (!string.IsNullOrEmpty(tinhPL + xaPL + suMat + quocGiaPL))
                            {
                                // The emptiness test above reads only tinhPL, xaPL, suMat and
                                // quocGiaPL, so text in huyenPL, thonPL or suMaxa alone does not
                                // make the group count as filled. An empty tinhPL then gets E_56
                                // on AG.
                                if (string.IsNullOrEmpty(tinhPL))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_56")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                                }
                                // AI: an empty xaPL gets E_59 unless huyenPL is "5050307", xaPL
                                // equal to KHAC gets E_20, and otherwise an empty huyenPL gets
                                // E_32. Unlike the first address in this mode, KHAC is rejected
                                // here.
                                if (string.IsNullOrEmpty(xaPL) && !huyenPL.Equals("5050307"))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_59")));
                                    levelCel = 2;
                                }
                                else if (xaPL.Equals(KHAC))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(huyenPL))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_32")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                                    }
                                }
                                // AK: an empty suMat gets E_58, KHAC gets E_20, and otherwise an
                                // empty thonPL gets E_33.
                                if (string.IsNullOrEmpty(suMat))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_58")));
                                    levelCel = 2;
                                }
                                else if (suMat.Equals(KHAC))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(thonPL))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_33")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                                    }
                                }
                                // AM: an empty quocGiaPL gets E_57, KHAC gets E_20, and otherwise
                                // an empty suMaxa gets E_34.
                                if(string.IsNullOrEmpty(quocGiaPL))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_57")));
                                    levelCel = 2;
                                }
                                else if (quocGiaPL.Equals(KHAC))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(suMaxa))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_34")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                                    }
                                }
                            }
                            else
                            {
                                // With the group empty, all four cells are cleared; under the
                                // G8-checked rules the same case marks all four.
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                            }
                        }
                        // This is the stricter rule set: most fields become mandatory whatever
                        // else is filled, and the dependant box O must be unchecked.
                        if (isCheckTruoc)
                        {
                            #region Validate cũ
                            // D, rowVal[1], is required in this set and gets E_37 when empty; the
                            // lenient set leaves D cleared.
                            string maSoThue = rowVal[1];
                            if (string.IsNullOrEmpty(maSoThue))
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                                levelCel = 2;
                            }
                            else
                            {
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1, false);
                            }
                            string maTNCN = rowVal[0];
                            // In this mode an empty C is allowed and a valid code is not checked
                            // for duplicates or against the declarant's own code; only its format
                            // is checked.
                            if (string.IsNullOrEmpty(maTNCN))
                            {
                            }
                            else if (!ValidateBase.CheckMaSoThue(maTNCN))
                            {
                                // Only a non-empty C that ValidateBase.CheckMaSoThue rejects is
                                // marked, with E_16; a valid or empty C keeps the mark removed by
                                // the reset.
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_16")));
                                levelCel = 2;
                            }
                            string isPhuthuoc = rowVal[7];
                            // ToUpper makes "true" and "True" both count. A null rowVal[7] would
                            // throw into the outer catch.
                            if ("TRUE".Equals(isPhuthuoc.ToUpper()))
                            {
                                // A dependant flag of true is rejected here with E_64 on O. Any
                                // other text, including "False" or an empty string, clears O.
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("O") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_64")));
                                levelCel = 2;
                            }
                            else
                            {
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("O") - 1, false);
                            }
                            // G is required in this set: an empty date gets E_38, where the
                            // lenient set accepts it.
                            string ngayCam = rowVal[2];
                            DateTime ngayCamThuc = ConvertHelpers.ConvertToDateTime(ngayCam, "dd/MM/yyyy");
                            if (string.IsNullOrEmpty(ngayCam))
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("G") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_38")));
                                levelCel = 2;
                            }
                            else if (ngayCamThuc == DateTime.MinValue)
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("G") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_39")));
                                levelCel = 2;
                            }
                            else if (ngayCamThuc > DateTime.Now)
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("G") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_40")));
                                levelCel = 2;
                            }
                            else
                            {
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("G") - 1, false);
                            }
                            string cb = rowVal[3];
                            string tp = rowVal[4];
                            // K is required here: an empty tp gets E_41, and a filled tp still
                            // needs cb to be "1" or "2".
                            if (string.IsNullOrEmpty(tp))
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_41")));
                                levelCel = 2;
                            }
                            else
                            {
                                if (cb.Equals("1") || cb.Equals("2"))
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1, false);
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_27")));
                                    levelCel = 2;
                                }
                            }
                            // M is checked only in this set. soHd, rowVal[6], must be non-empty,
                            // any text passes, and E_42 marks an empty one.
                            string soHd = rowVal[6];
                            if (string.IsNullOrEmpty(soHd))
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_42")));
                                levelCel = 2;
                            }
                            else
                            {
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1, false);
                            }

                            // Q must hold one of the three codes whatever else is filled. An empty
                            // Q gets E_43, and unlike the lenient set the dependant flag plays no
                            // part in Q.
                            string typeTNCN = rowVal[9];
                            if (string.IsNullOrEmpty(typeTNCN))
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Q") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_43")));
                                levelCel = 2;
                            }
                            else
                            {
                                if (typeTNCN.Equals(CMND) || typeTNCN.Equals(CCCD) || typeTNCN.Equals(ho_chieu))
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Q") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_27")));
                                    levelCel = 2;
                                }
                            }
                            // The length and digit rules on T are the same as in the lenient set;
                            // the difference is that an empty T gets E_44 whatever else is filled.
                            string maxa = rowVal[10];
                            if (!string.IsNullOrEmpty(maxa))
                            {
                                // If Q is empty, typeTNCN is null here and Equals throws into the
                                // outer catch, skipping all later rows.
                                if (typeTNCN.Equals(CMND))
                                {
                                    if (maxa.Length != 9 && maxa.Length != 12)
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_45")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        if (!HTKKFormater.IsNumber(maxa))
                                        {
                                            Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_65")));
                                            levelCel = 2;
                                        }
                                        else Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, false);
                                    }
                                }
                                else
                                    if (typeTNCN.Equals(CCCD))
                                    {
                                        if (maxa.Length != 12)
                                        {
                                            Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_46")));
                                            levelCel = 2;
                                        }
                                        else
                                        {
                                            if (!HTKKFormater.IsNumber(maxa))
                                            {
                                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_65")));
                                                levelCel = 2;
                                            }
                                            else Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, false);
                                    }
                            }
                            else
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("T") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_44")));
                                levelCel = 2;
                            }
                            // U is required here: empty gets E_47, unreadable gets E_49, future
                            // gets E_48, and a date not after G gets E_63.
                            string ngayCap = rowVal[11];
                            DateTime ngayCapThuc = ConvertHelpers.ConvertToDateTime(ngayCap, "dd/MM/yyyy");
                            if (string.IsNullOrEmpty(ngayCap))
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_47")));
                                levelCel = 2;
                            }
                            else if (ngayCapThuc == DateTime.MinValue)
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_49")));
                                levelCel = 2;
                            }
                            else if (ngayCapThuc > DateTime.Now)
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_48")));
                                levelCel = 2;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(ngayCam))
                                {
                                    if (ngayCamThuc != DateTime.MinValue)
                                    {
                                        if (ngayCamThuc >= ngayCapThuc)
                                        {
                                            Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_63")));
                                            levelCel = 2;
                                        }
                                        else
                                        {
                                            Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, false);
                                        }
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, false);
                                    }
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("U") - 1, false);
                                }
                            }
                            string noiCap = rowVal[12];
                            // V is required in this set: any non-empty text passes, and an empty V
                            // gets E_50.
                            if (string.IsNullOrEmpty(noiCap))
                            {
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_50")));
                                levelCel = 2;
                            }
                            else
                            {
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1, false);
                            }

                            // Same positions as the first address in the lenient set. The
                            // difference is that no part has to be filled before the rules apply.
                            string tinh = rowVal[13];
                            string huyen = rowVal[14];
                            string xa = rowVal[15];
                            string soNha = rowVal[16];
                            string thon = rowVal[17];
                            string sumaTinh = rowVal[18];
                            string sumaHuyen = rowVal[19];
                            string sumaxa = rowVal[20];
                            string quocGia = rowVal[21];
                            // A null or empty country goes to the else branch, which does not mark
                            // AF, so the empty-country test inside it is the only place an empty
                            // value is caught.
                            if (quocGia == TEN_VN)
                            {
                                // Compared with the lenient domestic path, this one also rejects
                                // KHAC in xa (Z), thon (AB) and sumaHuyen (AD) with E_20. An empty
                                // tinh still gets E_51 on X.
                                if (string.IsNullOrEmpty(tinh))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_51")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1, false);
                                }
                                // Example: xa equal to KHAC gives E_20 on Z, and xa empty with
                                // huyen "5050307" clears Z because huyen is filled.
                                if (string.IsNullOrEmpty(xa) && !huyen.Equals("5050307"))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_54")));
                                    levelCel = 2;
                                }
                                else if (xa.Equals(KHAC))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(huyen))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_32")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                                    }
                                }
                                if (string.IsNullOrEmpty(thon))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_53")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    // thon equal to KHAC is tested before soNha, so E_20 hides a
                                    // missing soNha until thon is changed.
                                    if (thon.Equals(KHAC))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                        levelCel = 2;
                                    }
                                    else if (string.IsNullOrEmpty(soNha))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_33")));
                                        levelCel = 2;
                                    }
                                    else
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, false);

                                }
                                if (string.IsNullOrEmpty(sumaHuyen))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_52")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    // The same order holds on AD: KHAC in sumaHuyen gives E_20
                                    // before sumaTinh is tested for E_34.
                                    if (sumaHuyen.Equals(KHAC))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                        levelCel = 2;
                                    }
                                    else if (string.IsNullOrEmpty(sumaTinh))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_34")));
                                        levelCel = 2;
                                    }
                                    else
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                                }
                                if (string.IsNullOrEmpty(quocGia))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_55")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    // With quocGia set, an empty sumaxa gets E_35 on AF.
                                    if (string.IsNullOrEmpty(sumaxa))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_35")));
                                        levelCel = 2;
                                    }
                                    else
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                                }
                            }
                            else if(quocGia != TEN_VN)
                            {
                                // Any quocGia other than TEN_VN lands here, including an empty
                                // one. The five cells are cleared, and then X and AF may be
                                // flagged again.
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1, false);
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                                Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                                if (string.IsNullOrEmpty(tinh))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_51")));
                                    levelCel = 2;
                                }
                                if (string.IsNullOrEmpty(quocGia))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_55")));
                                    levelCel = 2;
                                }
                                else if (typeTNCN.Equals(CMND) || typeTNCN.Equals(CCCD))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_62")));
                                    levelCel = 2;
                                }
                                else if (string.IsNullOrEmpty(sumaxa))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_35")));
                                    levelCel = 2;
                                }
                            }

                            string tinhPL = rowVal[22];
                            string huyenPL = rowVal[23];
                            string xaPL = rowVal[24];
                            string thonPL = rowVal[25];
                            string suMat = rowVal[26];
                            string suMaxa = rowVal[27];
                            string quocGiaPL = rowVal[28];
                            // The second address rules match the lenient set cell for cell; only
                            // the empty case differs.
                            if (!string.IsNullOrEmpty(tinhPL + xaPL + suMat + quocGiaPL))
                            {
                                if (string.IsNullOrEmpty(tinhPL))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_56")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                                }
                                if (string.IsNullOrEmpty(xaPL) && !huyenPL.Equals("5050307"))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_59")));
                                    levelCel = 2;
                                }
                                else if (xaPL.Equals(KHAC))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(huyenPL))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_32")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                                    }
                                }
                                if (string.IsNullOrEmpty(suMat))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_58")));
                                    levelCel = 2;
                                }
                                else if (suMat.Equals(KHAC))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(thonPL))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_33")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                                    }
                                }
                                if (string.IsNullOrEmpty(quocGiaPL))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_57")));
                                    levelCel = 2;
                                }
                                else if (quocGiaPL.Equals(KHAC))
                                {
                                    Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_20")));
                                    levelCel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(suMaxa))
                                    {
                                        Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_34")));
                                        levelCel = 2;
                                    }
                                    else
                                    {
                                        Utilities.Core.HTKKFile.RemoveValidate(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                                    }
                                }
                            }
                            else                            {
                                // An empty second address marks AG, AI, AK and AM at once with
                                // E_56, E_59, E_58 and E_57, so this set needs a second address on
                                // every row.
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_56")));
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_59")));
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_58")));
                                Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheetView, startRow + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1, Utilities.Core.HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_57")));
                                // One assignment covers all four marks, since they come from the
                                // same empty group.
                                levelCel = 2;
                            }
                            #endregion
                        }
                    }
                }

                // levelCel is only raised to 2 in this method, so the tab is yellow only when the
                // caller passed 1 in levelWarning[0] and no cell failed.
                if (levelCel == 2)
                    sheetView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelCel == 1)
                    sheetView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sheetView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception oEx)
            {
                // Any exception, including a short row, ends validation
                // here and leaves the tab color unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, oEx);
            }
        }

        /// <summary>
        /// G8 and P8 act as a pair of radio buttons: clicking one sets the other to the opposite
        /// state. The state read below is the value before the click, so "!isCheckTruoc" is the
        /// case where G8 is being checked.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // This test runs before the active-sheet test, so that cell opens the template
                // from any sheet. idxRow and idxCol are compared with the CellId values used as
                // zero-based Cells indexes below, so they follow the same indexing.
                if (idxRow == 3 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_05DK_TH.xls");
                }
                else
                {
                    // Checkbox handling applies only while sheet 0 is active; clicks on other
                    // sheets do nothing more.
                    if (winFpSpread.ActiveSheetIndex == 0)
                    {
                        SheetView sheetView = winFpSpread.Sheets[0];
                        // Convert.ToBoolean gives false for a null value and throws
                        // FormatException for text other than True or False. That exception is
                        // logged and rethrown by the catch below.
                        bool isCheckTruoc = Convert.ToBoolean(sheetView.Cells[CellId_G8[1], CellId_G8[0]].Value);
                        bool isCheckSau = Convert.ToBoolean(sheetView.Cells[CellId_P8[1], CellId_P8[0]].Value);

                        bool isCheck = isCheckTruoc || isCheckSau;
                        // G8 is tested first and P8 second. A click on any other cell of sheet 0
                        // changes no checkbox and no column.
                        if (idxRow == CellId_G8[1] && idxCol == CellId_G8[0])
                        {
                            if (!isCheckTruoc)
                            {
                                // When G8 is being checked, C is unlocked and D is locked. Both
                                // columns are cleared so a value entered under the other mode
                                // cannot remain.
                                sheetView.Cells[CellId_P8[1], CellId_P8[0]].Value = true;
                                //giam tru gia canh
                                for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                                {
                                    // The loop runs from DataLocationTemplateRowStart for
                                    // RowsValues.Count rows and subtracts 1 for the zero-based
                                    // sheet row. Example: start 12 with 3 rows touches sheet rows
                                    // 11, 12 and 13 only.
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1].Locked = false;
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                }
                            }
                            else
                            {
                                // G8 clicked while checked: P8 is set to false, and on every data
                                // row C is emptied and locked while D is emptied and unlocked.
                                sheetView.Cells[CellId_P8[1], CellId_P8[0]].Value = false;
                                //giam tru gia canh
                                for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                                {
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                }
                            }
                        }
                        else if (idxRow == CellId_P8[1] && idxCol == CellId_P8[0])
                        {
                            // P8 clicked while unchecked: G8 is set to true, and C is emptied and
                            // locked while D is emptied and unlocked, the same layout as the
                            // G8-checked branch above.
                            if (!isCheckSau)
                            {
                                sheetView.Cells[CellId_G8[1], CellId_G8[0]].Value = true;
                                //giam tru gia canh
                                for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                                {
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                }
                            }
                            else
                            {
                                // P8 clicked while checked: G8 is set to false and the layout with
                                // C unlocked and D locked is applied, both emptied.
                                sheetView.Cells[CellId_G8[1], CellId_G8[0]].Value = false;
                                //giam tru gia canh
                                for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                                {
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1].Locked = false;
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                    sheetView.Cells[i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                }
                            }
                        }

                        // This repeats the check at the top of the method, so it can only run when
                        // ActiveSheetIndex is 0 and is never reached, because the first branch
                        // already handled row 3, column 2.
                        if (idxRow == 3 && idxCol == 2)
                        {
                            ShowBangKe("Bang_Ke_05DK_TH.xls");
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                // The error is logged before it is rethrown, so the caller receives the exception
                // after the log entry exists.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // "throw ex" resets the stack trace to this method after logging.
                throw ex;
            }
        }

        /// <summary>
        /// Opens the workbook named by sFileName from the excel subfolder of the templates folder.
        /// Failures are logged and reported in a dialog rather than passed to the caller.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied to the temp folder and opened from there, so the user
                // edits a copy. Copy overwrites an earlier copy, which fails if that file is still
                // open; the error dialog below then appears.
                string xsFileTemp = Path.GetTempPath() + sFileName;
                // Path.GetTempPath ends with a directory separator, so plain concatenation gives a
                // full file path. The overwrite flag true lets a second click replace the earlier
                // copy.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, xsFileTemp, true);
                // Process.Start is given the copied document, not an executable, so opening it
                // depends on a program being associated with that file type.
                Process.Start(xsFileTemp);
            }
            catch (Exception oEx)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, oEx);
                // ShowDialog is modal, so the click handler that called ShowBangKe does not return
                // until the user closes the message.
                frmMessage oMessage = new frmMessage("0433",
                    "3",
                    "",
                    "Thông báo");
                oMessage.ShowDialog();
            }
        }
        /// <summary>
        /// Its body is empty, so calling it before binding changes nothing on the sheet or in
        /// ToKhaiInfo.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
        }

        /// <summary>
        /// This only records that a cell was edited through the form; reloadDiaChi resets the flag
        /// when it ends.
        /// </summary>
        public void CellEditchange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The flag stays true until reloadDiaChi runs. CellChange_0 calls reloadDiaChi
                // only for rows from 43 in column M or AF, so edits elsewhere leave the flag set
                // for a later change.
                isChangeByForm = true;
            }
            catch (Exception oEx)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, oEx);
            }
        }

        /// <summary>
        /// Empties the address cells of one row when the nationality in L is foreign. CellChange_0
        /// also calls it for column AF; then nothing is cleared, and only isChangeByForm is reset.
        /// </summary>
        public void reloadDiaChi(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                // iCol is one-based here and compared with the letter index directly, while iRow
                // is one-based and reduced by 1.
                if (iCol == Utilities.Core.HTKKFile.ColumnLettersToIndex("M"))
                {
                    // L is read through Text. Worked cases: L "VN" keeps the address, "US" clears
                    // X to AO, and a lower-case "vn" is not equal to VIETNAM and clears it too.
                    string strQuocTich = sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                    // Only a non-empty nationality other than "VN" in L clears X through AO. A
                    // blank value leaves the address as it is.
                    if (!Utilities.Core.HTKKFormater.isNullString(strQuocTich) && strQuocTich != VIETNAM)
                    {
                        // Each of the 18 cells X through AO gets an empty string, not null. The
                        // range covers both address groups that isValidDuLieuTK marks: X to AF and
                        // AG to AM.
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("X") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("Y") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("Z") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AA") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AC") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AE") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AF") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AG") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AH") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AI") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AK") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AL") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AM") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AN") - 1].Value = "";
                        sheetView.Cells[(int)iRow - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("AO") - 1].Value = "";
                    }
                }
            }
            catch (Exception oEx)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, oEx);
            }
            // This reset runs after the catch, so it happens even when the address clear fails.
            isChangeByForm = false;
        }

        /// <summary>
        /// Runs after an Excel import. For each table row it replays the identity-paper reload and
        /// the cell-change handler for Q and V, then empties C or D so that the imported values fit
        /// the layout P8 selects.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                SheetView sheetView = winFpSpread.Sheets[0];

                // The columns follow P8 after import: when P8 is checked, D is cleared; otherwise
                // C is cleared. This matches which column each mode locks in ButtonClick_0.
                bool isCheckSau = Convert.ToBoolean(sheetView.Cells[Convert.ToInt32(CellId_P8[1]), Convert.ToInt32(CellId_P8[0])].Value);

                // Example: template start 12 and 3 rows call the handlers with one-based rows 12,
                // 13 and 14, and empty cells on sheet rows 11, 12 and 13.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // The row passed here and to CellChange_0 is one-based, and the column is the
                    // one-based letter index, in the same convention as reloadDiaChi.
                    reloadGiayToTuyThan(winFpSpread, Utilities.Core.HTKKFile.ColumnLettersToIndex("M"), tableInfo.Location.DataLocationTemplateRowStart + i);

                    // Q and V are neither M nor AF, so these calls never reach reloadDiaChi. Each
                    // one still goes on to PersonalTaxDeclaration05Handler.CellChange_0 for that
                    // row.
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("Q"));
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + i, Utilities.Core.HTKKFile.ColumnLettersToIndex("V"));

                    // Example: start 12, i = 2 and P8 checked empties D on sheet row 13; with P8
                    // unchecked, C on that row is emptied instead.
                    if (isCheckSau)
                    {
                        sheetView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                    }
                    else
                    {
                        sheetView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                    }
                }
            }
            catch (Exception oEx)
            {
                // A failure on any row ends the loop, so later rows keep their imported C and D
                // values. The error is logged and not rethrown.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, oEx);
            }
        }
    }

    /// <summary>
    /// The part of the class that the split lost: the cell-change handler and the identity-paper
    /// reload that FinishImportExcel and the button handler call. The cell-change handler is that
    /// of the same form (05/ĐK-TH-TNCN) in PersonalTaxDeclaration05Handler.
    /// </summary>
    public partial class PersonalTaxDependentSheet
    {
        /// <summary>
        /// The address reset follows this sheet's own edits (isChangeByForm, reloadDiaChi); the
        /// rest is PersonalTaxDeclaration05Handler's handler.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The address reset needs all three conditions: an edit made through the form, a row
            // of at least 43, and column M or AF. When they fail, only the delegated handler below
            // runs.
            if (isChangeByForm && iRow >= 43 &&
                (iCol == HTKKFile.ColumnLettersToIndex("M")
                || iCol == HTKKFile.ColumnLettersToIndex("AF")))
            {
                // reloadDiaChi runs before the delegated handler, so that handler sees any emptied
                // address cells, with isChangeByForm already back to false.
                reloadDiaChi(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
            }
            // A new handler instance is created on every call, so any instance fields it has start
            // fresh each time and nothing is kept between cell changes through this object.
            new PersonalTaxDeclaration05Handler().CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
        }
        /// <summary>
        /// Takes the column before the row, the reverse of CellChange_0, and FinishImportExcel
        /// passes them in that order. The body is empty, so its calls there have no effect.
        /// </summary>
        public void reloadGiayToTuyThan(FpSpread winFpSpread, long iCol, long iRow)
        {

        }
    }
}
