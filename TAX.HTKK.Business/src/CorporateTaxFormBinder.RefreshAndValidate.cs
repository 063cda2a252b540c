/*
 * Rewires cross-sheet formulas in a FarPoint Spread workbook, where column O of sheet 0 is fed by
 * totals on sheets 1 to 11, and runs the form's validation checks. Each Refresh method takes an
 * actionType: 2 clears the listed total cells and writes 0 into them, and any other value puts
 * their formulas back. The UpdateFormula methods do only the formula half. Most methods then
 * rebuild the sheet 0 cells that sum those totals; several lock such a cell while its source
 * sheets are visible and unlock and clear it when none are. Several methods write the same sheet 0
 * cells (O31, O61, O62) with identical text, so calling any of them brings those links up to date
 * with current visibility. isValidDuLieuTK is separate: it calls the main and appendix checks in a
 * fixed order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        #region 03 Phu luc

        #region 3-1.  Ket qua kinh doanh dung phap luat - Phu luc 01-1


        /// <summary>
        /// Switches sheet 2's E38 total between its formula and a fixed 0, depending on actionType.
        /// It then rebuilds sheet 0's O31 as sheet 1 E41 + sheet 2 E38 + sheet 3 E50. Rows are
        /// zero-based, so row index 37 is the E38 that O31 reads.
        /// </summary>
        public static void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    // The formula is cleared before 0 is written so the cell holds a constant
                    // instead of a computed total. A 0 rather than an empty cell keeps O31's sum
                    // numeric: with E41 = 500 and E50 = 200, O31 reads 700 after removal.
                    winFpSpread.Sheets[2].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[2].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[2].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E25+E28+E29+E30+E31+E34+E35-E36-E37";
                }
                //O30

                string formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";

                // The formula text above wraps each sheet name in single quotes so names with
                // spaces or punctuation parse as sheet references. The names are read now and
                // written into the text as they stand.
                SheetView sheet = winFpSpread.Sheets[0];

                // O31 is rebuilt in both branches. After removal, E38 holds 0 and the three-term
                // sum still evaluates.
                sheet.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                sheet.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = formula;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing sheet index, is logged under this method's name
                // and not rethrown. Cell changes made before the failure stay in place.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same pattern as Refresh_2, applied to sheet 3: E50 becomes E46 + E49, or a plain 0 on
        /// actionType 2. For example, E46 = 300 and E49 = 40 give E50 = 340, which then feeds O31.
        /// </summary>
        public static void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    winFpSpread.Sheets[3].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[3].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[3].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E46+E49";
                }
                //O30
                string formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";

                // O31 is rebuilt with the same three-sheet formula as in
                // Refresh_2. The two copies must stay identical.
                SheetView sheet = winFpSpread.Sheets[0];

                sheet.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                sheet.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = formula;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region 3-2.  Bang xac dinh gia tri duoc tru cua hang hoa – dich vu mua vao

        #endregion

        #region 3-3.  Bang tinh phan bo thu nhap chiu thue TNDN cua DN co co so thuong tru o Viet Nam

        #region [3-3A.Bang phan bo thue TNDN cho From Mau TK03/TNDN]

        #endregion

        #region [3-3B.Bảng phân bố thuế TNDN cho cơ sở trực thuộc Doanh nghiệp]

        #endregion

        #region [3-3C.Bảng phân bố thuế TNDN cho địa phương nơi có Cơ sở trực thuộc Doanh nghiệp]

        #endregion

        #endregion

        #region 3-4.  Bang Phan bo so lo, lãi trong nru'c và ngoài nước, phan bo thu nhap chiu thue TNDN của các dia phương

        /// <summary>
        /// On actionType 2, this zeroes sheet 4's M32 and unlocks and clears sheet 0's O51.
        /// Otherwise M32 sums M25:M31, and O51 is locked and linked to M32 only while sheet 4 is
        /// visible. With a hidden sheet 4 and any other actionType, O51's lock and formula are left
        /// as they were.
        /// </summary>
        public static void Refresh_4(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    // O51 is not given a value after its formula is cleared, unlike M32, which
                    // receives 0 below.
                    winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    winFpSpread.Sheets[0].Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[4].Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].ResetFormula();
                    winFpSpread.Sheets[4].Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].Value = 0;
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    //M31 
                    winFpSpread.Sheets[4].Cells[31, HTKKFile.ColumnLettersToIndex("M") - 1].Formula = "SUM(M25:M31)";
                    // The link is written only while sheet 4 is visible. For example, M25 through
                    // M31 of 10, 20, 0, 0, 0, 0 and 5 give M32 = 35, and O51 then shows 35.
                    if (winFpSpread.Sheets[4].Visible)
                    {
                        sheet.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        sheet.Cells[50, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[4].SheetName + "'!M32";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region 3-6.  Phu luc thue nha thau cac trương hợp

        /// <summary>
        /// Sheet 6 has two totals: U4 takes U50 and U9 takes U56, or both become 0 on actionType 2.
        /// The sheet 0 links that follow depend only on sheet visibility, not on actionType.
        /// </summary>
        public static void Refresh_6(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {
                    //U3
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;

                    //U8
                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;

                }
                else
                {
                    //U3
                    winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U50";
                    //U8
                    winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U56";
                }

                // O61 adds sheet 6 U4 and sheet 7 U7 while either sheet is visible, so a removed
                // sheet counts as 0 beside the other. With sheet 6 zeroed and sheet 7 U7 = 400,
                // O61 = 0 + 400 = 400. Both sheets must exist even when one is hidden, because
                // both names go into the text.
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4" + "+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    // With both sheets hidden, O61 is unlocked and its formula is cleared, without
                    // a value being written.
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                // O62 also takes sheet 8's X4, so it stays linked while any of the three sheets is
                // visible. This branch sets only the formula and leaves O62's Locked state as it
                // was; only the else branch changes it, unlocking the cell.
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9" + "+'" + winFpSpread.Sheets[7].SheetName + "'!U11" + "+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This sets the sheet 6 totals without the removal branch, then rebuilds O61 and O62 the
        /// same way Refresh_6 does. The O61/O62 blocks are repeated across the sheet 6, 7
        /// and 8 methods and must match.
        /// </summary>
        public static void UpdateFormula_6(FpSpread winFpSpread)
        {
            try
            {
                //U3
                winFpSpread.Sheets[6].Cells[3, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U50";
                //U8
                winFpSpread.Sheets[6].Cells[8, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U56";
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4" + "+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9" + "+'" + winFpSpread.Sheets[7].SheetName + "'!U11" + "+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets sheet 7's U7 to U60 and U11 to U65, with no zero branch, then rebuilds O61 and O62
        /// from current visibility. Sheet 7 supplies the second term of each sum. For example, U60
        /// = 120 makes U7 = 120, which O61 adds to sheet 6's U4.
        /// </summary>
        public static void UpdateFormula_7(FpSpread winFpSpread)
        {
            try
            {
                //U6
                winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U60";
                //U10
                winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U65";
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4" + "+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9" + "+'" + winFpSpread.Sheets[7].SheetName + "'!U11" + "+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This is the removal-aware form of UpdateFormula_7. Action 2 sets U7 and U11 to 0,
        /// so the O61 and O62 sums read 0 for sheet 7.
        /// </summary>
        public static void Refresh_7(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Only U7 and U11 depend on actionType; the O61 and O62 rebuild below runs after
                // either branch.
                if (actionType == 2)
                {
                    //U6
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;

                    //U10
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;
                }
                else
                {
                    //U6
                    winFpSpread.Sheets[7].Cells[6, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U60";
                    //U10
                    winFpSpread.Sheets[7].Cells[10, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = "U65";
                }
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U4" + "+'" + winFpSpread.Sheets[7].SheetName + "'!U7";
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet.Cells[60, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9" + "+'" + winFpSpread.Sheets[7].SheetName + "'!U11" + "+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Sets sheet 8's X4 to X43 and refreshes only O62, the one sheet 0 cell that sheet 8
        /// feeds. The actionType argument does not change what this method writes.
        /// </summary>
        public static void UpdateFormula_8(FpSpread winFpSpread, int actionType)
        {
            try
            {

                //X3
                winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "X43";
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9" + "+'" + winFpSpread.Sheets[7].SheetName + "'!U11" + "+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Like UpdateFormula_8, except that actionType 2 replaces X4 with 0 so O62 drops sheet 8's
        /// share. For example, sheet 6 U9 = 100, sheet 7 U11 = 50 and X4 = 0 give O62 = 150. O61 is
        /// not touched because it has no sheet 8 term.
        /// </summary>
        public static void Refresh_8(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {

                    //X3
                    winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].ResetFormula();
                    winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Value = 0;

                }
                else
                {

                    //X3
                    winFpSpread.Sheets[8].Cells[3, HTKKFile.ColumnLettersToIndex("X") - 1].Formula = "X43";
                }
                if (winFpSpread.Sheets[6].Visible || winFpSpread.Sheets[7].Visible || winFpSpread.Sheets[8].Visible)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[6].SheetName + "'!U9" + "+'" + winFpSpread.Sheets[7].SheetName + "'!U11" + "+'" + winFpSpread.Sheets[8].SheetName + "'!X4";
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    sheet.Cells[61, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sheet 9's AR28 is SUM(AR25:AR27), or 0 on actionType 2. Sheet 0's O65 is linked to sheet
        /// 9's AR19 in both branches while sheet 9 is visible, so the branches differ only in how
        /// AR28 is set. For example, AR25 through AR27 of 5, 7 and 8 give AR28 = 20.
        /// </summary>
        public static void Refresh_9(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2)
                {

                    SheetView sheet = winFpSpread.Sheets[0];

                    //AR27
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].ResetFormula();
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].Value = 0;
                    // Even on removal, a sheet 9 that is still visible keeps O65 locked and
                    // linked. When it is hidden, O65 is unlocked and its formula is cleared.
                    if (winFpSpread.Sheets[9].Visible)
                    {
                        sheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        sheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
                    }
                    else
                    {
                        sheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                        sheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    }
                }
                else
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    //AR27
                    winFpSpread.Sheets[9].Cells[27, HTKKFile.ColumnLettersToIndex("AR") - 1].Formula = "SUM(AR25:AR27)";
                    if (winFpSpread.Sheets[9].Visible)
                    {
                        sheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        sheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[9].SheetName + "'!AR19";
                    }
                    else
                    {
                        sheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                        sheet.Cells[64, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();

                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region 3.10 Phu luc chuyen nhuong BDS cho ca nhan

        /// <summary>
        /// Links sheet 0's O46 to sheet 10's E29 and makes O45 the difference O44 − O46. For
        /// example, O44 = 1000 and E29 = 250 give O46 = 250 and O45 = 750. On actionType 2, both
        /// cells become constant 0 instead, so O45 no longer follows O44.
        /// </summary>
        public static void Refresh_10(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2) //Truong hop neu xoa phu luc
                {
                    //O44, O45
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                }
                else
                {
                    //O45
                    winFpSpread.Sheets[0].Cells[45, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[10].SheetName + "'!E29";
                    //O44
                    winFpSpread.Sheets[0].Cells[44, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "O44-O46";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region [3-11. Bang tong hop gia tri chuyen nhuong bat dong san]

        /// <summary>
        /// Links sheet 0's O54 to O18 on sheet 11, or fixes O54 at 0 on actionType 2. Unlike the
        /// sheet 4 and sheet 6–9 methods, this one applies no visibility test and no locking.
        /// </summary>
        public static void Refresh_11(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2) //Truong hop neu xoa phu luc
                {
                    //O53
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                }
                else
                {
                    //O53
                    winFpSpread.Sheets[0].Cells[53, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = "'" + winFpSpread.Sheets[11].SheetName + "'!O18";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #endregion

        #region Check sai du lieu tờ khai
        /// <summary>
        /// Runs the main-form check, then each appendix check in the order written; every check is
        /// given the same levelWarning dictionary. The return value is the constant true and is not
        /// taken from any check. An exception thrown by a check is not caught here.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // ResumeLayout is the WinForms call that restarts layout logic paused by
            // SuspendLayout. Here it runs before any check reads the sheets.
            winFpSpread.ResumeLayout();
            //Kiem tra to khai chinh

            //Phu luc
            checkTKChinh(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            // Only checkTKChinh also receives HeaderInfo. Every appendix check gets the same four
            // data arguments plus levelWarning.
            checkPL3_1A(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1B(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1C(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPL3_2A(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_2B(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPL3_3A(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_3B(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_3C(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPL3_4(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_5(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_6(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_7(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_8(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_9(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // checkPL3_2 runs after checkPL3_9 rather than next to checkPL3_2A and checkPL3_2B.
            // Moving the call changes the order in which checks run against the shared
            // levelWarning.
            checkPL3_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1_ND20(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1_ND132(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPLND114(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }
        #endregion

    }
}
