/*
 * Runs a five-sheet spreadsheet form through its life cycle. On load it resets checkboxes, locks
 * input columns and may pull in prior-period figures; on clicks it unlocks columns or loads or
 * zeroes those figures; on edits it flips signs and writes row formulas; on validation it colours
 * cells and tab headers. The prior-period figures come from an XML data file. getPathDataFileOld
 * builds its path from DATAFILES, TTinChung.mst, the sheet's DataFile and the period moved back
 * one year. getSoKyTruoc copies that file's values into comparison columns, and checkSoNamTruoc
 * compares entered values with those copies. Cell marks and tab colours (white, yellow, pink) are
 * shared state that several methods set in turn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no fields. Every method works on the FpSpread it is passed, indexing sheets 0 to 4
    /// directly and, for message text, the workbook's last sheet. Each numbered AutoBindData,
    /// CellChange, ValidateSheet and ButtonClick method targets the sheet with its number.
    /// isValidDuLieuTK runs the five validators and then applies the caller's per-sheet warning
    /// levels over the tab colours they leave.
    /// </summary>
    public class TaxFormSheetBinder
    {
        #region AutoBindData

        /// <summary>
        /// Tu dong load tung sheet
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // On load, the input cells start locked. They are unlocked only later, from
                // ButtonClick_0, when the matching checkbox is clicked.
                var sheet = winFpSpread.Sheets[0];
                // ArrayCellId gives a zero-based column at [0] and a zero-based row at [1], as the
                // Cells[row, col] indexing below shows. GetValueCustom takes a 1-based row and
                // then a column, hence the +1 on each.
                var Point = GeneralFunctions.ArrayCellId("D_12");
                // D_12 is read as a checkbox value. Column R of row 12 (zero-based row 11) is
                // editable only while it is ticked, the same rule ButtonClick_0 applies
                // on click.
                var KiemTraDuLieu = GeneralFunctions.GetValueCustom(sheet, Point[1] + 1, Point[0] + 1, "2");
                sheet.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(KiemTraDuLieu);
                // D_20 is unticked on every load whatever value was saved. That matches the loop
                // below, which locks column P, and ButtonClick_0 unlocks the column again when
                // D_20 is ticked.
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_20")[1], GeneralFunctions.ArrayCellId("D_20")[0]].Value = false;
                // i is zero-based, so the cells locked are P40 to P216 in 1-based sheet rows.
                for (int i = 39; i < 216; i++)
                {
                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }
                var Point_1 = GeneralFunctions.ArrayCellId("D_14");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                // When D_14 is ticked at load, getSoKyTruoc runs with isReadDataFile and
                // callIsCheck both true. It fills only the comparison column AC from the
                // prior-period file and leaves the input column W untouched. If that file does not
                // exist, it writes nothing at all.
                if (Convert.ToBoolean(ChonSoKyTruoc))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, true, true, true);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and rethrown to the caller.
                // getSoKyTruoc catches and logs its own errors, so a missing or unreadable
                // prior-period file does not reach this catch.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_12")[1], GeneralFunctions.ArrayCellId("D_12")[0]].Value = false;
                var sheet = winFpSpread.Sheets[1];
                for (int i = 22; i < 90; i++)
                {
                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = true;
                }
                var Point_1 = GeneralFunctions.ArrayCellId("D_10");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                // D_10 is this sheet's prior-period checkbox. When it is ticked, getSoKyTruoc
                // copies the old file's column J values into column M only, because the load-time
                // flags keep column K as entered.
                if (Convert.ToBoolean(ChonSoKyTruoc))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, true, true,true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheets 2 and 3 share the same cell ids: D_35 controls the lock on column P and
                // D_34 pulls the prior period. On this sheet the locked P range is rows 40 to 116
                // in 1-based terms.
                winFpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
                var sheet = winFpSpread.Sheets[2];
                for (int i = 39; i < 116; i++)
                {
                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }
                var Point_1 = GeneralFunctions.ArrayCellId("D_34");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                if (Convert.ToBoolean(ChonSoKyTruoc))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, true, true,true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Same scheme as sheet 2, but the locked P range runs further, to 1-based row 150.
                winFpSpread.Sheets[3].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
                var sheet = winFpSpread.Sheets[3];
                for (int i = 39; i < 150; i++)
                {
                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }
                var Point_1 = GeneralFunctions.ArrayCellId("D_34");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                if (Convert.ToBoolean(ChonSoKyTruoc))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, true, true,true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // On sheet 4 the checkbox ids move to column C. C_34 controls the lock on column N
                // rows 42 to 63, and C_32 pulls the prior period.
                winFpSpread.Sheets[4].Cells[GeneralFunctions.ArrayCellId("C_34")[1], GeneralFunctions.ArrayCellId("C_34")[0]].Value = false;
                var sheet = winFpSpread.Sheets[4];
                for (int i = 41; i < 63; i++)
                {
                    sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                }
                var Point_1 = GeneralFunctions.ArrayCellId("C_32");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                // When C_32 is ticked, getSoKyTruoc fills the five comparison columns AX, AY, BA,
                // BB and BC from the old file. It leaves the input columns P, T, X, AB and AN as
                // they were.
                if (Convert.ToBoolean(ChonSoKyTruoc))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 4, true, true,true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion AutoBindData

        #region CellChange
        /// <summary>
        /// Turns a positive entry negative when the edited cell's key is in the semicolon-separated
        /// list soAmDuong. The key is the column letters, an underscore and the 1-based row.
        /// Example: 250 typed into R49 on sheet 0 builds "R_49", matches, and is stored as -250.
        /// Zero and negative values are not changed, so the method firing again on -250 leaves it
        /// at -250. iRow and iCol are 1-based, hence the -1 when indexing Cells.
        /// </summary>
        public static void NhapAmDuong(string soAmDuong, FpSpread winFpSpread, long iRow, long iCol)
        {
            // Builds the key in the same form as the list entries, such as "R_49" for column R,
            // row 49.
            string timkiem_sheet1 = HTKKFile.ColumnIndexToLetters((int)(iCol)) + "_" + iRow;
            // Only a whole key in the list matches: "R_10" does not match "R_104".
            if (Regex.IsMatch(soAmDuong, "(?<![A-Za-z0-9_])" + Regex.Escape(timkiem_sheet1) + "(?![A-Za-z0-9_])") && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[((int)iRow) - 1, ((int)iCol) - 1].Value) > 0)
            {
                // Reads and writes the active sheet, not a fixed index, so each caller checks
                // ActiveSheetIndex before calling.
                winFpSpread.ActiveSheet.Cells[((int)iRow) - 1, ((int)iCol) - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[((int)iRow) - 1, ((int)iCol) - 1].Value) * -1;
            }
        }

        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Each row appears twice, once for column R and once for column W, so a positive value
            // entered in either column on these rows is stored negated.
            string arrType = "R_49;W_49;R_60;W_60;R_70;W_70;R_79;W_79;R_83;W_83;R_87;W_87;R_91;W_91;R_95;W_95;R_104;W_104;R_157;W_157";
            // The sign rule applies only while sheet 0 is active, because NhapAmDuong works on
            // ActiveSheet and these keys name cells on sheet 0.
            if (winFpSpread.ActiveSheetIndex == 0)
            {
                NhapAmDuong(arrType, winFpSpread, iRow, iCol);
            }
        }


        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The first part ends with ';' so the appended part starts a new key. Without it the
            // join would read "W_71R_88", and the whole-key match would then find neither W_71 nor
            // R_88.
            string arrType = "R_40;W_40;R_42;W_42;R_45;W_45;R_47;W_47;R_48;W_48;R_51;W_51;R_54;W_54;R_56;W_56;R_62;W_62;R_67;W_67;R_68;W_68;R_69;W_69;R_70;W_70;R_71;W_71;";
            arrType += "R_88;W_88;R_90;W_90;R_92;W_92;R_95;W_95;R_97;W_97;R_99;W_99";
            if (winFpSpread.ActiveSheetIndex == 2)
            {
                NhapAmDuong(arrType, winFpSpread, iRow, iCol);
            }
        }

        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Same R and W pairing as sheet 2, over sheet 3's own rows.
            string arrType = "R_47;W_47;R_74;W_74;R_75;W_75;R_83;W_83;R_86;W_86;R_88;W_88;R_94;W_94;R_99;W_99;R_100;W_100;R_101;W_101;R_102;W_102;R_103;W_103;R_120;W_120;R_122;W_122;R_124;W_124;R_126;W_126;R_128;W_128;R_129;W_129;R_131;W_131;R_133;W_133";
            if (winFpSpread.ActiveSheetIndex == 3)
            {
                NhapAmDuong(arrType, winFpSpread, iRow, iCol);
            }
        }

        public static void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // On sheet 4 the sign rule covers only 1-based row 48, across eight columns from P to
            // AS.
            string arrType = "P_48;T_48;X_48;AB_48;AF_48;AJ_48;AN_48;AS_48";
            if (winFpSpread.ActiveSheetIndex == 4)
            {
                NhapAmDuong(arrType, winFpSpread, iRow, iCol);
            }
            // This part runs whatever sheet is active, and treats iRow and iCol as coordinates on
            // sheet 4.
            SheetView sheet = winFpSpread.Sheets[4];
            int column_Ptax = HTKKFile.ColumnLettersToIndex("AN");
            int column_Ntax = HTKKFile.ColumnLettersToIndex("AS");
            int column_pCl = HTKKFile.ColumnLettersToIndex("P");
            int column_pTaxPrY = HTKKFile.ColumnLettersToIndex("X");
            int column_Ntax_pTaxPrY = HTKKFile.ColumnLettersToIndex("AB");
            int column_pCl2 = HTKKFile.ColumnLettersToIndex("T");
            int column_nTaxPrY = HTKKFile.ColumnLettersToIndex("AF");
            int column_Ntax_nTaxPrY = HTKKFile.ColumnLettersToIndex("AJ");
            // '###' is replaced with the edited 1-based row. Example: a change in X48 gives AN48
            // the formula "P48+X48-AB48", and a change in AF48 gives AS48 "T48+AF48-AJ48". Each
            // edit in these columns writes the formula again, replacing whatever AN or AS held,
            // including a value getSoKyTruoc copied into AN.
            string strFromula = "P###+X###-AB###";
            string strFromula_1 = "T###+AF###-AJ###";
            // Only edits in P, X or AB rewrite AN, and only edits in T, AF or AJ rewrite AS. Edits
            // in other columns leave both as they are.
            if (iCol == column_pCl || iCol == column_pTaxPrY || iCol == column_Ntax_pTaxPrY)
            {
                sheet.Cells[((int)iRow) - 1, column_Ptax - 1].Formula = strFromula.Replace("###", iRow.ToString());
            }
            if (iCol == column_pCl2 || iCol == column_nTaxPrY || iCol == column_Ntax_nTaxPrY)
            {
                sheet.Cells[((int)iRow) - 1, column_Ntax - 1].Formula = strFromula_1.Replace("###", iRow.ToString());
            }
        }
        #endregion CellChange

        #region Validate
        /// <summary>
        /// Kiem tra va to mau sheet khi khong hop le
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Each sheet's own validator runs first and sets cell marks and its tab colour.
            // levelWarning is then applied on top of the colours they leave.
            try
            {
                // A null SheetInfos entry skips that sheet's validation entirely, including its
                // prior-period comparison.
                if (ToKhaiInfo.SheetInfos[0] != null) ValidateSheet0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) ValidateSheet1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null) ValidateSheet2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[3] != null) ValidateSheet3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[4] != null) ValidateSheet4(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                Int32 KeepSheetIndex;
                Int32 KeepIsValid;
                // levelWarning maps a sheet index to a level. Example: {4: 1} turns tab 4 yellow
                // only if it is white, so a pink tab stays pink. {4: 2} makes it pink, and {4: 0}
                // makes it white even over yellow or pink. Any other level changes nothing.
                foreach (KeyValuePair<Int32, Int32> row in levelWarning)
                {
                    KeepSheetIndex = row.Key;
                    KeepIsValid = row.Value;

                    if (KeepIsValid == 2 && winFpSpread.TabStrip[KeepSheetIndex].BackColor == Color.Pink)
                        continue;
                    if (KeepIsValid == 1 && winFpSpread.TabStrip[KeepSheetIndex].BackColor == Color.Yellow)
                        continue;

                    if (KeepIsValid == 2 && winFpSpread.TabStrip[KeepSheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[KeepSheetIndex].BackColor = Color.Pink;
                    else if (KeepIsValid == 1 && winFpSpread.TabStrip[KeepSheetIndex].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[KeepSheetIndex].BackColor = Color.Yellow;
                    }
                    else if (KeepIsValid == 0)
                    {
                        winFpSpread.TabStrip[KeepSheetIndex].BackColor = Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiem tra Validate form Sheet 1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        public void ValidateSheet0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // KeepIsValid is this sheet's own result: 0 when its checks pass and 2 when the
                // required R12 entry is missing.
                Int32 KeepSheetIndex = 0;//0
                Int32 KeepIsValid = 0;
                var sheet = winFpSpread.Sheets[0];

                // rowIndex_17 is the 1-based row 12, so the cells checked are D12, the checkbox,
                // and R12, the cell that checkbox unlocks in AutoBindData_0 and ButtonClick_0.
                var rowIndex_17 = 12;
                var colIndex_17 = HTKKFile.ColumnLettersToIndex("R");
                var colIndex_4 = HTKKFile.ColumnLettersToIndex("D");
                // R12 is required only while D12 is ticked. Ticked and blank, R12 is marked pink
                // with the message from the cell named by E_17. Ticked and filled, or unticked,
                // any mark on R12 is cleared.
                if (ConvertHelpers.ConvertToBool(sheet.Cells[rowIndex_17 - 1, colIndex_4 - 1].Value))
                {
                    if (string.IsNullOrEmpty(sheet.Cells[rowIndex_17 - 1, colIndex_17 - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, rowIndex_17 - 1, colIndex_17 - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_17")));
                        KeepIsValid = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, rowIndex_17 - 1, colIndex_17 - 1, false);
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, rowIndex_17 - 1, colIndex_17 - 1, false);
                }
                // D_14 decides whether checkSoNamTruoc flags mismatches. When it is unticked and
                // the prior-period file exists, that call only clears earlier marks on the
                // unlocked compared cells.
                var Point = GeneralFunctions.ArrayCellId("D_14");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point[1] + 1, Point[0] + 1, "2");
                // The prior-year comparison may set this tab yellow or white. The code below can
                // then raise that to pink using this method's own KeepIsValid.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, KeepSheetIndex, Convert.ToBoolean(ChonSoKyTruoc));

                // KeepIsValid is only ever 0 or 2 here. A value of 0 sets the tab back to white,
                // except a yellow tab that checkSoNamTruoc has just set.
                if (KeepIsValid == 2 && winFpSpread.TabStrip[KeepSheetIndex].BackColor == Color.Pink)
                    return;
                if (KeepIsValid == 1 && winFpSpread.TabStrip[KeepSheetIndex].BackColor == Color.Yellow)
                    return;

                if (KeepIsValid == 2 && winFpSpread.TabStrip[KeepSheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[KeepSheetIndex].BackColor = Color.Pink;
                else if (KeepIsValid == 1 && winFpSpread.TabStrip[KeepSheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[KeepSheetIndex].BackColor = Color.Yellow;
                else if (KeepIsValid == 0 && winFpSpread.TabStrip[KeepSheetIndex].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[KeepSheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiem tra Validate form Sheet 2
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        public void ValidateSheet1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 1 has no checks of its own. Within this method its tab colour comes only
                // from comparing column K with the stored copy in M.
                var sheet = winFpSpread.Sheets[1];
                Int32 KeepSheetIndex = 1;
                var Point_1 = GeneralFunctions.ArrayCellId("D_10");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, KeepSheetIndex, Convert.ToBoolean(ChonSoKyTruoc));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Kiem tra Validate form Sheet 3
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        public void ValidateSheet2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Compares column W with the stored copy in AC, the same pair used on sheets 0 and
                // 3. The D_34 checkbox supplies isCheck.
                var sheet = winFpSpread.Sheets[2];
                Int32 KeepSheetIndex = 2;
                var Point_1 = GeneralFunctions.ArrayCellId("D_34");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, KeepSheetIndex, Convert.ToBoolean(ChonSoKyTruoc));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiem tra Validate form Sheet 4
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        public void ValidateSheet3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Same comparison as sheet 2. The D_34 cell here is read from sheet 3 itself.
                var sheet = winFpSpread.Sheets[3];
                Int32 KeepSheetIndex = 3;
                var Point_1 = GeneralFunctions.ArrayCellId("D_34");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, KeepSheetIndex, Convert.ToBoolean(ChonSoKyTruoc));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiem tra Validate form Sheet 5
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        public void ValidateSheet4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The five-column comparison runs first and sets the tab colour. A second pass
                // over AN and AS follows, and its yellow marks do not change the tab.
                var sheet = winFpSpread.Sheets[4];
                Int32 KeepSheetIndex = 4;
                var Point_1 = GeneralFunctions.ArrayCellId("C_32");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, KeepSheetIndex, Convert.ToBoolean(ChonSoKyTruoc));
                int column_Ptax = HTKKFile.ColumnLettersToIndex("AN");
                int column_Ntax = HTKKFile.ColumnLettersToIndex("AS");
                int Cells_PTax2021 = HTKKFile.ColumnLettersToIndex("BD");
                int Cells_PTax2020 = HTKKFile.ColumnLettersToIndex("BE");
                // The message text comes from column E of the workbook's last sheet: E31 for AN
                // and E32 for AS. checkSoNamTruoc uses E30 from the same sheet.
                string sChiTieu1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string sChiTieu2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // index is the 1-based row: it goes as is to GetValueCustom and minus one to
                // Cells. Rows 43 to 62 are checked, and rows 54, 57 and 58 are skipped.
                for (int index = 43; index < 63; index++)
                {
                    if (index == 54 || index == 57 || index == 58)
                        continue;
                    // The entered value is read through GetValueCustom with the "NumberCellType"
                    // hint, and the reference value straight from Cells. ConvertToDouble turns
                    // both into numbers before they are compared.
                    string so_cong_truoc = GeneralFunctions.GetValueCustom(sheet, index, column_Ptax,
               "NumberCellType");
                    object so_cuoi_ky = sheet.Cells[index - 1, Cells_PTax2021 - 1].Value;

                    // AN is compared with BD, and AS with BE. A mismatch marks the cell yellow
                    // unless it is already pink, so an existing pink mark outranks this warning.
                    // Equal values clear any mark. Unlike checkSoNamTruoc, this pass runs whether
                    // or not C_32 is ticked and whether or not the cell is locked.
                    if (ConvertHelpers.ConvertToDouble(so_cong_truoc) != ConvertHelpers.ConvertToDouble(so_cuoi_ky))
                    {
                        if (sheet.Cells[index - 1, column_Ptax - 1].BackColor != Color.Pink)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, index - 1, column_Ptax - 1, sChiTieu1);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, index - 1, column_Ptax - 1, false);
                    }

                    string so_cong_truoc2 = GeneralFunctions.GetValueCustom(sheet, index, column_Ntax,
               "NumberCellType");
                    object so_cuoi_ky2 = sheet.Cells[index - 1, Cells_PTax2020 - 1].Value;
                    if (ConvertHelpers.ConvertToDouble(so_cong_truoc2) != ConvertHelpers.ConvertToDouble(so_cuoi_ky2))
                    {
                        if (sheet.Cells[index - 1, column_Ntax - 1].BackColor != Color.Pink)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sheet, index - 1, column_Ntax - 1, sChiTieu2);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, index - 1, column_Ntax - 1, false);
                    }
                    

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion Validate

        #region ButtonClick
        /// <summary>
        /// idxRow and idxCol are the zero-based clicked cell. Each block below acts only when they
        /// match that block's checkbox, and reads the box's value at the time of the call.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                var sheet = winFpSpread.Sheets[0];
                var Point = GeneralFunctions.ArrayCellId("D_12");
                var KiemTraDuLieu = GeneralFunctions.GetValueCustom(sheet, Point[1] + 1, Point[0] + 1, "2");
                // A click on D12 locks or unlocks R12 to follow the box. Unticking also blanks R12
                // and AC12, so no value is left in R12 once it is locked again.
                if (idxCol == Point[0] && idxRow == Point[1])
                {
                    sheet.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(KiemTraDuLieu);
                    if (!Convert.ToBoolean(KiemTraDuLieu)) sheet.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                    if (!Convert.ToBoolean(KiemTraDuLieu)) sheet.Cells[11, HTKKFile.ColumnLettersToIndex("AC") - 1].Text = "";
                }
                var Point_1 = GeneralFunctions.ArrayCellId("D_20");
                var ChonDoanhThu0 = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                // A click on D_20 sets the lock on P40 to P216 to the inverse of the box's value.
                // AutoBindData_0 locked the whole range at load.
                if (idxCol == Point_1[0] && idxRow == Point_1[1])
                {
                    for (int i = 39; i < 216; i++)
                    {
                        // The 1-based rows 168, 170, 171, 172 and 186 are skipped, so their lock
                        // state does not follow the D_20 checkbox. They stay locked from
                        // AutoBindData_0.
                        List<int> lisRows = new List<int>() { 168, 170, 171, 172, 186 };
                        if (lisRows.Contains(i + 1))
                            continue;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(ChonDoanhThu0);
                    }
                }
                var Point_11 = GeneralFunctions.ArrayCellId("D_14");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_11[1] + 1, Point_11[0] + 1, "2");
                // A click on D_14 calls getSoKyTruoc with isReadDataFile and callIsCheck false. If
                // the box is ticked and the file exists, old R values are written to both AC and
                // W. Otherwise W is set to 0 on the template rows. Either way, earlier W entries
                // on those rows are overwritten.
                if (idxCol == Point_11[0] && idxRow == Point_11[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(ChonSoKyTruoc),false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                var sheet = winFpSpread.Sheets[1];
                var Point_1 = GeneralFunctions.ArrayCellId("D_12");
                var TinhThue = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                // A click on D_12 changes the lock on I23 to I90 to follow the box. The 1-based
                // rows 38, 55, 61, 71 and 88 are skipped and keep the locked state AutoBindData_1
                // gave them.
                if (idxCol == Point_1[0] && idxRow == Point_1[1])
                {
                    for (int i = 22; i < 90; i++)
                    {
                        List<int> lisRows = new List<int>() { 38, 55, 61, 71, 88 };
                        if (lisRows.Contains(i + 1))
                            continue;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(TinhThue);
                    }
                }
                var Point_2 = GeneralFunctions.ArrayCellId("D_10");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_2[1] + 1, Point_2[0] + 1, "2");
                // A click on D_10 copies old J values into M and K when the box is ticked and the
                // file exists. Otherwise it sets K to 0 on the template rows.
                if (idxCol == Point_2[0] && idxRow == Point_2[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(ChonSoKyTruoc),false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                var sheet = winFpSpread.Sheets[2];
                var Point_1 = GeneralFunctions.ArrayCellId("D_35");
                var CKh = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                // D_35 controls the lock on P40 to P116. The 1-based rows 53, 60, 82, 84, 85 and
                // 86 are skipped and stay locked from load.
                if (idxCol == Point_1[0] && idxRow == Point_1[1])
                {
                    for (int i = 39; i < 116; i++)
                    {
                        List<int> lisRows = new List<int>() { 53, 60, 82, 84, 85, 86 };
                        if (lisRows.Contains(i + 1))
                            continue;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(CKh);
                    }
                }
                var Point_2 = GeneralFunctions.ArrayCellId("D_34");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_2[1] + 1, Point_2[0] + 1, "2");
                // A click on D_34 overwrites W with old R values, or with 0 when the box is
                // unticked or the file is absent.
                if (idxCol == Point_2[0] && idxRow == Point_2[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(ChonSoKyTruoc),false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                var sheet = winFpSpread.Sheets[3];
                var Point_1 = GeneralFunctions.ArrayCellId("D_35");
                var ChonCKh = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                // Same as sheet 2, over P40 to P150. The rows left out are 85, 92, 114, 116, 117
                // and 118.
                if (idxCol == Point_1[0] && idxRow == Point_1[1])
                {
                    for (int i = 39; i < 150; i++)
                    {
                        List<int> lisRows = new List<int>() { 85, 92, 114, 116, 117, 118 };
                        if (lisRows.Contains(i + 1))
                            continue;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(ChonCKh);
                    }
                }
                var Point_2 = GeneralFunctions.ArrayCellId("D_34");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_2[1] + 1, Point_2[0] + 1, "2");
                if (idxCol == Point_2[0] && idxRow == Point_2[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, Convert.ToBoolean(ChonSoKyTruoc),false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                var sheet = winFpSpread.Sheets[4];
                var Point_1 = GeneralFunctions.ArrayCellId("C_34");
                var Tangso = GeneralFunctions.GetValueCustom(sheet, Point_1[1] + 1, Point_1[0] + 1, "2");
                // C_34 controls the lock on N42 to N63. The skip list is empty, so every row in
                // the range follows the box.
                if (idxCol == Point_1[0] && idxRow == Point_1[1])
                {
                    for (int i = 41; i < 63; i++)
                    {
                        List<int> lisRows = new List<int>() {  };
                        if (lisRows.Contains(i + 1))
                            continue;
                        sheet.Cells[i, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = !Convert.ToBoolean(Tangso);
                    }
                }
                var Point_2 = GeneralFunctions.ArrayCellId("C_32");
                var ChonSoKyTruoc = GeneralFunctions.GetValueCustom(sheet, Point_2[1] + 1, Point_2[0] + 1, "2");
                if (idxCol == Point_2[0] && idxRow == Point_2[1])
                {
                    // Ticked with the file present, old values go into P, T, X, AB and AN and
                    // their comparison columns. Otherwise P, T, X, AB and AN are set to 0 on the
                    // template rows.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 4, false, Convert.ToBoolean(ChonSoKyTruoc), false);
                }
                // Runs on every click on this sheet, not only on the checkboxes, with isCheck
                // false. Where the prior-period file exists, the unlocked compared cells lose
                // their marks. The tab is set to white in every case, because no mismatch is
                // recorded.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 4, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Common

        /// <summary>
        /// Ham thuc hien lay ra duong dan cua file du lieu dua vao ngay thang truyen vao
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        /// <returns></returns>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Int32 sheetIndex)
        {
            // On success the list holds exactly one path, and callers read element 0.
            List<string> lstpath = new List<string>();
            try
            {
                // The base path is DATAFILES, then a folder named by TTinChung.mst, then the
                // sheet's DataFile name.
                var path = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string day_start = "";
                string day_end = "";
                string month_start = "";
                // If either period date is missing, the bare base path is returned, with no year,
                // dates, version or ".xml" appended.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay)
                    || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    lstpath.Add(path);
                    return lstpath;
                }
                // Each date is split on '/'. The first two parts are kept as text, the third is
                // lowered by one, and the three are joined without separators. Example:
                // "dd/mm/yyyy" gives "dd" + "mm" + (yyyy - 1). A date with fewer than three parts
                // throws here and is caught below.
                day_start = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                day_end = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();
                // The full name is base + "_" + (Nam - 1) + "_" + start + "_" + end + "_" +
                // version + ".xml". The version is VersionXML with '.' and '_' removed, so "a.b_c"
                // contributes "abc".
                path = path + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + day_start + "_" + day_end + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                lstpath.Add(path);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. Every step that can throw comes before
                // the first Add, so on failure the list comes back empty.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return lstpath;
        }
        /// <summary>
        /// Kiểm tra đối chiếu số liệu với năm trước
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Int32 sheetIndex, bool isCheck)
        {
            // Compares each unlocked input cell in this sheet's StaticCells templates with the
            // copy getSoKyTruoc stored beside it. When isCheck is true, mismatches are marked
            // yellow; the tab colour is then set from the result. Nothing is compared when the
            // prior-period file does not exist, but the tab is still set to white. Exceptions are
            // logged and swallowed, so the validators that call this go on to their own steps.
            try
            {
                // This only ever becomes 0 or 1 here, so this method can turn a tab yellow or
                // white but never pink.
                Int32 KeepIsValid = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                List<string> lstFile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                int _index = 0, _index2 = 0, _index3 = 0, Cells8_Old = 0, Cells10_Old = 0, Cells8_Current = 0, Cells10_Current = 0, Cells_Ptax = 0, Cells_Ntax = 0, Cells_Ptax2021 = 0, Cells_Ntax2020 = 0, Cells_pTax = 0, Cells_nTax = 0,
                    Cells_pTaxOldPrY = 0, Cells_nTaxOldPrY = 0, Cells_Ntax_pTaxPrY = 0, Cells_Ntax_nTaxPrY = 0;
                string sChiTieu = "";
                // Sheets 0, 2 and 3 compare W with AC, and sheet 1 compares K with M. R and J are
                // the columns getSoKyTruoc reads from the old file for these sheets.
                if (sheetIndex == 0)
                {
                    Cells8_Old = HTKKFile.ColumnLettersToIndex("R");
                    Cells10_Old = HTKKFile.ColumnLettersToIndex("W");
                    Cells10_Current = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    Cells8_Old = HTKKFile.ColumnLettersToIndex("R");
                    Cells10_Old = HTKKFile.ColumnLettersToIndex("W");
                    Cells10_Current = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    Cells8_Old = HTKKFile.ColumnLettersToIndex("J");
                    Cells10_Old = HTKKFile.ColumnLettersToIndex("K");
                    Cells10_Current = HTKKFile.ColumnLettersToIndex("M");
                }
                else
                {
                    // Sheet 4 pairs each input column with its stored copy: P with AX, T with AY,
                    // X with BA, AB with BB and AN with BC. getSoKyTruoc makes the same column
                    // assignments, and the two lists must stay in step.
                    Cells_pTax = HTKKFile.ColumnLettersToIndex("T");
                    Cells_nTax = HTKKFile.ColumnLettersToIndex("P");
                    Cells_Ptax = HTKKFile.ColumnLettersToIndex("AX");
                    Cells_Ntax = HTKKFile.ColumnLettersToIndex("AN");
                    Cells_pTax = HTKKFile.ColumnLettersToIndex("T");
                    Cells_Ptax2021 = HTKKFile.ColumnLettersToIndex("AY");
                    Cells_nTaxOldPrY = HTKKFile.ColumnLettersToIndex("AF");
                    Cells10_Old = HTKKFile.ColumnLettersToIndex("X");
                    Cells10_Current = HTKKFile.ColumnLettersToIndex("BA");
                    Cells8_Old = HTKKFile.ColumnLettersToIndex("AJ");
                    Cells_pTaxOldPrY = HTKKFile.ColumnLettersToIndex("AB");
                    Cells_Ntax2020 = HTKKFile.ColumnLettersToIndex("BB");
                    Cells_Ntax_pTaxPrY = HTKKFile.ColumnLettersToIndex("AS");
                    Cells_Ntax = HTKKFile.ColumnLettersToIndex("AN");
                    Cells_Ntax_nTaxPrY = HTKKFile.ColumnLettersToIndex("BC");
                }
                // The mismatch message comes from E30 of the workbook's last sheet.
                string sChiTieu1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Row positions and columns come from the current form's templates, not from the
                // old file.
                HTKKCMCSheetInfo SheetTKInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                if (sheetIndex == 4)
                {
                    // The loop starts at 1, so StaticCells[0] is never compared; getSoKyTruoc
                    // skips it too.
                    for (_index2 = 1; _index2 < SheetTKInfo.StaticCells.Count; _index2++)
                    {
                        // File.Exists is checked on each pass, so with no old file the loop does
                        // nothing and KeepIsValid stays 0.
                        if (File.Exists(lstFile[0]))
                        {
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells_nTax)
                            {
                                // Locked cells are skipped entirely, so their marks are neither
                                // set nor cleared.
                                if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_nTax - 1].Locked == false)
                                {
                                    var so_cong_truoc = GeneralFunctions.GetValueCustom(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex, Cells_nTax,
                             "NumberCellType");
                                    object so_cuoi_ky = sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ptax - 1].Value;

                                    // Example: P45 holds 120, AX45 holds 100 and isCheck is true,
                                    // so P45 is marked yellow unless it is already pink. With
                                    // isCheck false the else branch runs and clears P45's mark
                                    // even though the values differ.
                                    if (ConvertHelpers.ConvertToDouble(so_cong_truoc) != ConvertHelpers.ConvertToDouble(so_cuoi_ky) && isCheck)
                                    {
                                        if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_nTax - 1].BackColor != Color.Pink)
                                        {
                                            KeepIsValid = 1;
                                            HTKKFile.SetNodeBackGroundYellow(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_nTax - 1, sChiTieu1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_nTax - 1, false);
                                    }

                                }
                            }
                            // T is checked against AY, which getSoKyTruoc fills from the old
                            // file's AN.
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells_pTax)
                            {
                                if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTax - 1].Locked == false)
                                {
                                    var so_cong_truoc = GeneralFunctions.GetValueCustom(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex, Cells_pTax,
                             "NumberCellType");
                                    object so_cuoi_ky = sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ptax2021 - 1].Value;

                                    if (ConvertHelpers.ConvertToDouble(so_cong_truoc) != ConvertHelpers.ConvertToDouble(so_cuoi_ky) && isCheck)
                                    {
                                        if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTax - 1].BackColor != Color.Pink)
                                        {
                                            KeepIsValid = 1;
                                            HTKKFile.SetNodeBackGroundYellow(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTax - 1, sChiTieu1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTax - 1, false);
                                    }

                                }
                            }
                            // X is checked against BA, filled from the old AF.
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells10_Old)
                            {
                                if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1].Locked == false)
                                {
                                    var so_cong_truoc = GeneralFunctions.GetValueCustom(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex, Cells10_Old,
                             "NumberCellType");
                                    object so_cuoi_ky = sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Current - 1].Value;

                                    if (ConvertHelpers.ConvertToDouble(so_cong_truoc) != ConvertHelpers.ConvertToDouble(so_cuoi_ky) && isCheck)
                                    {
                                        if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1].BackColor != Color.Pink)
                                        {
                                            KeepIsValid = 1;
                                            HTKKFile.SetNodeBackGroundYellow(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1, sChiTieu1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1, false);
                                    }

                                }
                            }
                            // AB is checked against BB, filled from the old AJ.
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells_pTaxOldPrY)
                            {
                                if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTaxOldPrY - 1].Locked == false)
                                {
                                    var so_cong_truoc = GeneralFunctions.GetValueCustom(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex, Cells_pTaxOldPrY,
                             "NumberCellType");
                                    object so_cuoi_ky = sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ntax2020 - 1].Value;

                                    if (ConvertHelpers.ConvertToDouble(so_cong_truoc) != ConvertHelpers.ConvertToDouble(so_cuoi_ky) && isCheck)
                                    {
                                        if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTaxOldPrY - 1].BackColor != Color.Pink)
                                        {
                                            KeepIsValid = 1;
                                            HTKKFile.SetNodeBackGroundYellow(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTaxOldPrY - 1, sChiTieu1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTaxOldPrY - 1, false);
                                    }

                                }
                            }
                            // AN is checked against BC, filled from the old AS. AN can also hold
                            // the row formula that CellChange_4 writes.
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells_Ntax)
                            {
                                if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ntax - 1].Locked == false)
                                {
                                    var so_cong_truoc = GeneralFunctions.GetValueCustom(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex, Cells_Ntax,
                             "NumberCellType");
                                    object so_cuoi_ky = sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ntax_nTaxPrY - 1].Value;

                                    if (ConvertHelpers.ConvertToDouble(so_cong_truoc) != ConvertHelpers.ConvertToDouble(so_cuoi_ky) && isCheck)
                                    {
                                        if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ntax - 1].BackColor != Color.Pink)
                                        {
                                            KeepIsValid = 1;
                                            HTKKFile.SetNodeBackGroundYellow(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ntax - 1, sChiTieu1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ntax - 1, false);
                                    }

                                }
                            }
                        }
                    }
                }
                else
                {
                    // Sheets 0 to 3 run a single comparison, on the column Cells10_Old names.
                    for (_index2 = 1; _index2 < SheetTKInfo.StaticCells.Count; _index2++)
                    {
                        if (File.Exists(lstFile[0]))
                        {
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells10_Old)
                            {
                                if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1].Locked == false)
                                {
                                    var so_cong_truoc = GeneralFunctions.GetValueCustom(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex, Cells10_Old,
                             "NumberCellType");
                                    object so_cuoi_ky = sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Current - 1].Value;

                                    // GetValueCustom reads the input with the "NumberCellType"
                                    // hint. Both sides go through ConvertToDouble, so the
                                    // comparison is numeric and not textual.
                                    if (ConvertHelpers.ConvertToDouble(so_cong_truoc) != ConvertHelpers.ConvertToDouble(so_cuoi_ky) && isCheck)
                                    {
                                        if (sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1].BackColor != Color.Pink)
                                        {
                                            KeepIsValid = 1;
                                            HTKKFile.SetNodeBackGroundYellow(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1, sChiTieu1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sheet, SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1, false);
                                    }

                                }
                            }
                        }
                    }
                }
                // Level 1 turns only a white tab yellow, so a pink tab stays pink. Level 0 sets
                // white even over pink, and ValidateSheet0 then sets it back to pink if R12 is
                // missing.
                if (KeepIsValid == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                if (KeepIsValid == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;

                if (KeepIsValid == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (KeepIsValid == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else if (KeepIsValid == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Copies values from the prior-period data file into the sheet. isCheckLayDl is the
        /// checkbox state. isReadDataFile and callIsCheck are both true from AutoBindData and both
        /// false from ButtonClick. When the file exists and the box is ticked, each old value goes
        /// into its comparison column, and into the input column too when both flags are false.
        /// Otherwise the input columns are set to 0, unless isReadDataFile is true.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Int32 sheetIndex,
            bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            try
            {
                // Reading pathNew[0] throws if getPathDataFileOld returned an empty list, and this
                // method's catch then logs the exception.
                List<string> pathNew = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                var path = pathNew[0];
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int _index = 0, _index2 = 0, _index3 = 0, Cells8_Old = 0, Cells10_Old = 0, Cells8_Current = 0, Cells10_Current = 0, Cells_Ptax = 0, Cells_Ntax = 0, Cells_Ptax2021 = 0, Cells_Ntax2020 = 0, Cells_pTax = 0, Cells_nTax = 0,
                    Cells_pTaxOldPrY = 0, Cells_nTaxOldPrY = 0, Cells_Ntax_pTaxPrY = 0, Cells_Ntax_nTaxPrY = 0;
                string sChiTieu = "";
                // The column set mirrors checkSoNamTruoc, so a change to one pairing here needs
                // the same change there.
                if (sheetIndex == 0)
                {
                    Cells8_Old = HTKKFile.ColumnLettersToIndex("R");
                    Cells10_Old = HTKKFile.ColumnLettersToIndex("W");
                    Cells10_Current = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    Cells8_Old = HTKKFile.ColumnLettersToIndex("R");
                    Cells10_Old = HTKKFile.ColumnLettersToIndex("W");
                    Cells10_Current = HTKKFile.ColumnLettersToIndex("AC");
                }
                else if (sheetIndex == 1)
                {
                    Cells8_Old = HTKKFile.ColumnLettersToIndex("J");
                    Cells10_Old = HTKKFile.ColumnLettersToIndex("K");
                    Cells10_Current = HTKKFile.ColumnLettersToIndex("M");
                }
                else
                {
                    // Old-file column to comparison column and input column: T to AX and P, AN to
                    // AY and T, AF to BA and X, AJ to BB and AB, AS to BC and AN.
                    Cells_pTax = HTKKFile.ColumnLettersToIndex("T");
                    Cells_nTax = HTKKFile.ColumnLettersToIndex("P");
                    Cells_Ptax = HTKKFile.ColumnLettersToIndex("AX");
                    Cells_Ntax = HTKKFile.ColumnLettersToIndex("AN");
                    Cells_pTax = HTKKFile.ColumnLettersToIndex("T");
                    Cells_Ptax2021 = HTKKFile.ColumnLettersToIndex("AY");
                    Cells_nTaxOldPrY = HTKKFile.ColumnLettersToIndex("AF");
                    Cells10_Old = HTKKFile.ColumnLettersToIndex("X");
                    Cells10_Current = HTKKFile.ColumnLettersToIndex("BA");
                    Cells8_Old = HTKKFile.ColumnLettersToIndex("AJ");
                    Cells_pTaxOldPrY = HTKKFile.ColumnLettersToIndex("AB");
                    Cells_Ntax2020 = HTKKFile.ColumnLettersToIndex("BB");
                    Cells_Ntax_pTaxPrY = HTKKFile.ColumnLettersToIndex("AS");
                    Cells_Ntax = HTKKFile.ColumnLettersToIndex("AN");
                    Cells_Ntax_nTaxPrY = HTKKFile.ColumnLettersToIndex("BC");
                }
                // Copying needs both the file and a ticked box. In any other case the else branch
                // runs.
                if (File.Exists(path) && isCheckLayDl)
                {
                    // The old file is read into a new sheet info. Its StaticCells give both the
                    // source column (ColIndex) and the target row, so only cells present in the
                    // old file are written.
                    HTKKCMCSheetInfo SheetTKInfo = new HTKKCMCSheetInfo();
                    SheetTKInfo.GetDetailSheetInfo(path);
                    if (sheetIndex == 4)
                    {
                        for (_index2 = 1; _index2 < SheetTKInfo.StaticCells.Count; _index2++)
                        {
                            // Example: an old cell in column T at row 45 with value 300 sets AX45
                            // to 300. From a button click it also sets P45 to 300.
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells_pTax)
                            {
                                sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ptax - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                // Both flags are false only from ButtonClick. The AutoBindData
                                // calls refresh the comparison column without overwriting what was
                                // entered in the input column.
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_nTax - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                }
                            }
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells_Ntax)
                            {
                                sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ptax2021 - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTax - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                }
                            }
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells_nTaxOldPrY)
                            {
                                sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Current - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                }
                            }
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells8_Old)
                            {
                                sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ntax2020 - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTaxOldPrY - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                }
                            }
                            // The old AS value feeds AN and is stored in BC. AN is also the target
                            // of the row formula that CellChange_4 builds.
                            if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells_Ntax_pTaxPrY)
                            {
                                sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ntax_nTaxPrY - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                if (!isReadDataFile && !callIsCheck)
                                {
                                    sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ntax - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                }
                            }

                        }
                    }
                    else
                    { 
                        // For sheets 0 to 3 only the old Cells8_Old column is read (R, or J on
                        // sheet 1). It feeds the comparison column (AC or M) and the input column
                        // (W or K).
                        for (_index2 = 1; _index2 < SheetTKInfo.StaticCells.Count; _index2++)
                            {
                                if (SheetTKInfo.StaticCells[_index2].CellTemplate.ColIndex == Cells8_Old)
                                {
                                    sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Current - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                    if (!isReadDataFile && !callIsCheck)
                                    {
                                        sheet.Cells[SheetTKInfo.StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1].Value = ConvertHelpers.ConvertToDouble(SheetTKInfo.StaticCells[_index2].Value);
                                    }
                                }
                            }
                        
                        }
                    }
                else
                {
                    // Without a file, or with the box unticked, the input columns are set to 0 on
                    // the rows of the current form's templates. The comparison columns keep
                    // whatever they held before.
                    if (sheetIndex == 4)
                    {
                        for (_index2 = 1; _index2 < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; _index2++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.ColIndex == Cells_pTax)
                            {
                                // Only isReadDataFile guards these resets; callIsCheck plays no
                                // part in this branch.
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_nTax - 1].Value = 0;
                                }
                            }
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.ColIndex == Cells_Ntax)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTax - 1].Value = 0;
                                }
                            }
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.ColIndex == Cells_nTaxOldPrY)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1].Value = 0;
                                }
                            }
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.ColIndex == Cells8_Old)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_pTaxOldPrY - 1].Value = 0;
                                }
                            }
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.ColIndex == Cells_Ntax_pTaxPrY)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.RowIndex - 1, Cells_Ntax - 1].Value = 0;
                                }
                            }

                        }
                    }
                    else
                    {
                        // Sets W (K on sheet 1) to 0 wherever the template lists a cell in R (J on
                        // sheet 1).
                        for (_index2 = 1; _index2 < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; _index2++)
                        {
                            if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.ColIndex == Cells8_Old)
                            {
                                if (!isReadDataFile)
                                {
                                    sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[_index2].CellTemplate.RowIndex - 1, Cells10_Old - 1].Value = 0;
                                }
                            }
                        }
                    }
                }
    }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so cells written before the failing step
                // keep their new values and the caller goes on normally.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion Common
    }
}
