/*
 * Applies the input and checking rules for a two-sheet declaration workbook shown in a FarPoint
 * spread: sheet 0 is a fixed form and sheet 1 holds a repeating data table. AutoBindData_0 and
 * AutoBindData_1 fill in defaults and set which row blocks are locked when the workbook opens.
 * CellChange_0, CellChange_1 and ButtonClick_0 react to edits and clicks by copying computed
 * values or keeping check-box pairs consistent. isValidDuLieuTK runs Validate_0 and Validate_1,
 * which mark faulty cells pink with texts read from column E and then colour each sheet tab. It
 * reads those tab colours afterwards, so the validators must run first. Cell positions come from
 * ids such as "Y_25", and every method except checkData logs any exception under its own name and
 * rethrows it.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using System.Drawing;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using System.Windows.Forms;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Luật file excel cho tờ khai
    /// </summary>
    public class TaxDeclarationSheetHandler
    {
        #region - CACH DOI SANG MANG CellId
        /// <summary>
        /// Each CellId_ property parses its id string again on every read through
        /// GeneralFunctions.ArrayCellId. Callers use element [1] as the row and element [0] as the
        /// column when they index sheet.Cells.
        /// </summary>
        private int[] CellId_O30
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_O30); }
        }
        private int[] CellId_P30
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_P30); }
        }
        private int[] CellId_Q30
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_Q30); }
        }
        private int[] CellId_O35
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_O35); }
        }
        private int[] CellId_P35
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_P35); }
        }
        private int[] CellId_Q35
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_Q35); }
        }
        private int[] CellId_Y30
        {
            // Y_30 and Z_30 are passed as literals rather than through a field. AutoBindData_0
            // writes the same code string into both of them and into AA_30..AC_30.
            get { return GeneralFunctions.ArrayCellId("Y_30"); }
        }
        private int[] CellId_Z30
        {
            get { return GeneralFunctions.ArrayCellId("Z_30"); }
        }
        private int[] CellId_ct15
        {
            // Y_25 and AP_25, returned by CellId_ct15 and CellId_ct16, form a pair. ButtonClick_0
            // keeps them opposite to each other, and Validate_0 fails when neither one is ticked.
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct15); }
        }
        private int[] CellId_ct16
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct16); }
        }
        private int[] CellId_ct17
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct17); }
        }
        /// <summary>
        /// AX_59 (donvi) and AG_59 (daily) form a second pair of boxes. AutoBindData_0 presets
        /// them, ButtonClick_0 clears one when the other is ticked, and Validate_0 checks them only
        /// when an agent tax code is present.
        /// </summary>
        private int[] CellId_ct26_donvi
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct26_donvi); }
        }
        private int[] CellId_ct26_daily
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct26_daily); }
        }
        /// <summary>
        /// The sheet-1 column properties turn a column letter into a number and subtract one,
        /// giving the zero-based index that Cells takes. For example, "H" gives the index for
        /// column H minus one. CellChange_1 adds the one back to compare with its 1-based iCol.
        /// </summary>
        private int idxPL1_ColCt1
        {
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }
        private int idxPL1_ColCt2
        {
            get { return HTKKFile.ColumnLettersToIndex("E") - 1; }
        }
        private int idxPL1_ColKyQt
        {
            get { return HTKKFile.ColumnLettersToIndex("F") - 1; }
        }
        private int idxPL1_ColCt5
        {
            get { return HTKKFile.ColumnLettersToIndex("H") - 1; }
        }
        private int idxPL1_ColCt7
        {
            get { return HTKKFile.ColumnLettersToIndex("J") - 1; }
        }
        private int idxPL1_ColCt8
        {
            get { return HTKKFile.ColumnLettersToIndex("K") - 1; }
        }
        private int idxPL1_ColCt8_congthuc
        {
            // Column L holds the value that CellChange_1 copies into column K (Ct8). Validate_1
            // checks K against it within a tolerance.
            get { return HTKKFile.ColumnLettersToIndex("L") - 1; }
        }
        /// <summary>
        /// The E-column cells hold message texts. The validators read them with HTKKFile.GetMessage
        /// and attach them to the cells they mark pink.
        /// </summary>
        private int[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_E13); }
        }
        private int[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_E19); }
        }
        private int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_E25); }
        }
        private int[] CellId_E28
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_E28); }
        }
        private int[] CellId_E29
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_E29); }
        }
        private int[] CellId_E31
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_E31); }
        }
        /// <summary>
        /// E_32's text is used by both validators: Validate_0 uses it for column-AV mismatches and
        /// Validate_1 for column-K mismatches.
        /// </summary>
        private int[] CellId_E32
        {
            get { return GeneralFunctions.ArrayCellId("E_32"); }
        }
        private int[] CellId_E33
        {
            get { return GeneralFunctions.ArrayCellId("E_33"); }
        }
        private int[] CellId_E34
        {
            get { return GeneralFunctions.ArrayCellId("E_34"); }
        }
        private int[] CellId_E44
        {
            get { return GeneralFunctions.ArrayCellId("E_44"); }
        }
        private int[] CellId_E45
        {
            get { return GeneralFunctions.ArrayCellId("E_45"); }
        }
        private int[] CellId_E46
        {
            get { return GeneralFunctions.ArrayCellId("E_46"); }
        }
        #endregion

        /// <summary>
        /// Hàm bind dữ liệu mặc định vào file excel
        /// </summary>
        /// <param name="winFpSpread">Spread Excel</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ nộp tờ khai</param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Lay sheet to khai
                SheetView sheetTK = winFpSpread.Sheets[0];
                // The sheet info supplies IsReadDataFile, which decides whether a default tick is
                // written below. It is also handed to formatLo91 and formatLoKhac.
                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[0];

                //Lay toa do nganh nghe chinh trong sheet To khai
                int[] cellId_H_30 = GeneralFunctions.ArrayCellId("H_30");
                // H_30..P_30 are nine boxes in three groups of three: H–J, K–M and N–P. The switch
                // below ticks one of them.
                int[] cellId_I_30 = GeneralFunctions.ArrayCellId("I_30");
                int[] cellId_J_30 = GeneralFunctions.ArrayCellId("J_30");

                //Lay toa do nganh nghe so 1 trong sheet To khai
                int[] cellId_K_30 = GeneralFunctions.ArrayCellId("K_30");
                int[] cellId_L_30 = GeneralFunctions.ArrayCellId("L_30");
                int[] cellId_M_30 = GeneralFunctions.ArrayCellId("M_30");

                //Lay toa do nganh nghe so 2
                int[] cellId_N_30 = GeneralFunctions.ArrayCellId("N_30");
                int[] cellId_O_30 = GeneralFunctions.ArrayCellId("O_30");
                int[] cellId_P_30 = GeneralFunctions.ArrayCellId("P_30");

                // Y_30..AC_30 all receive the same code string chosen by the switch.
                int[] cellId_Y_30 = GeneralFunctions.ArrayCellId("Y_30");
                int[] cellId_Z_30 = GeneralFunctions.ArrayCellId("Z_30");
                int[] cellId_AA_30 = GeneralFunctions.ArrayCellId("AA_30");
                int[] cellId_AB_30 = GeneralFunctions.ArrayCellId("AB_30");
                int[] cellId_AC_30 = GeneralFunctions.ArrayCellId("AC_30");
                #region Tiểu mục

                // When the value is null, the whole block is skipped, so no box is ticked and the
                // five code cells keep what they hold.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    string strVal = "";
                    // The code string depends only on a box's position within its group. The first
                    // box of each group gets "3753", the second "3954" and the third "3804". For
                    // example, "4" ticks K_30 and writes "3753", the same as "1" (H_30) and "7"
                    // (N_30). Only the matched box is set to true here; boxes ticked earlier are
                    // not reset.
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                        sheetTK.Cells[cellId_H_30[1], cellId_H_30[0]].Value = true;
                        strVal = "3753";
                        break;

                        case "3":
                        sheetTK.Cells[cellId_I_30[1], cellId_I_30[0]].Value = true;
                        strVal = "3954";
                        break;

                        case "2":
                        sheetTK.Cells[cellId_J_30[1], cellId_J_30[0]].Value = true;
                        strVal = "3804";
                        break;

                        case "4":
                        sheetTK.Cells[cellId_K_30[1], cellId_K_30[0]].Value = true;
                        strVal = "3753";
                        break;

                        case "6":
                        sheetTK.Cells[cellId_L_30[1], cellId_L_30[0]].Value = true;
                        strVal = "3954";
                        break;

                        case "5":
                        sheetTK.Cells[cellId_M_30[1], cellId_M_30[0]].Value = true;
                        strVal = "3804";
                        break;

                        case "7":
                        sheetTK.Cells[cellId_N_30[1], cellId_N_30[0]].Value = true;
                        strVal = "3753";
                        break;

                        case "8":
                        sheetTK.Cells[cellId_O_30[1], cellId_O_30[0]].Value = true;
                        strVal = "3954";
                        break;

                        case "9":
                        sheetTK.Cells[cellId_P_30[1], cellId_P_30[0]].Value = true;
                        strVal = "3804";
                        break;
                    }

                    // A non-null value that matches no case leaves strVal as "", so the five cells
                    // are written with an empty string and no box is ticked.
                    sheetTK.Cells[CellId_Y30[1], CellId_Y30[0]].Text = strVal;
                    sheetTK.Cells[CellId_Z30[1], CellId_Z30[0]].Text = strVal;
                    sheetTK.Cells[cellId_AA_30[1], cellId_AA_30[0]].Text = strVal;
                    sheetTK.Cells[cellId_AB_30[1], cellId_AB_30[0]].Text = strVal;
                    sheetTK.Cells[cellId_AC_30[1], cellId_AC_30[0]].Text = strVal;

                }
                #endregion

                #region Cơ sở sản xuất
                // A value of 1 ticks F_30, 2 ticks G_30, and any other value ticks neither.
                // formatLo91 reads F_30 and formatLoKhac reads G_30 at the end of this method.
                int[] cellId_F_30 = GeneralFunctions.ArrayCellId("F_30");
                int[] cellId_G_30 = GeneralFunctions.ArrayCellId("G_30");
                if (PeriodInfo.ToChucCNDNVonChuyenNhuong == 1) sheetTK.Cells[cellId_F_30[1], cellId_F_30[0]].Value = true;
                else if (PeriodInfo.ToChucCNDNVonChuyenNhuong == 2) sheetTK.Cells[cellId_G_30[1], cellId_G_30[0]].Value = true;
                #endregion

                // Without an agent code, both signer-type boxes are cleared. With one
                // present, the agent box is ticked by default only for a new
                // declaration, so a value loaded from file is kept.
                if (String.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheetTK, this.CellId_ct26_donvi[1], this.CellId_ct26_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetTK, this.CellId_ct26_daily[1], this.CellId_ct26_daily[0], true, "", false);
                }
                else
                {
                    // When the sheet is not loaded from a data file, AG_59 is ticked. A loaded
                    // file keeps its stored choice.
                    if (!sheetInfoTK.IsReadDataFile) sheetTK.Cells[this.CellId_ct26_daily[1], this.CellId_ct26_daily[0]].Value = true; //Mac dinh
                }
                // This applies only to declaration type "B". Rows 95 and 128 are also the rows
                // whose column-AV template defaults Validate_0 compares through checkData.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    //Khoa cac dong
                    int[] cellId_AN_95 = GeneralFunctions.ArrayCellId("AN_95");
                    sheetTK.Cells[cellId_AN_95[1], cellId_AN_95[0]].Locked = true;
                    int[] cellId_AN_128 = GeneralFunctions.ArrayCellId("AN_128");
                    sheetTK.Cells[cellId_AN_128[1], cellId_AN_128[0]].Locked = true;
                }

                // These calls must come after the F_30, G_30 and H_30..P_30 ticks above, because
                // both helpers read those boxes to decide what to pass for each row block. False
                // is given for isDeleteData on this initial bind.
                this.formatLo91(sheetTK, sheetInfoTK, false);

                this.formatLoKhac(sheetTK, sheetInfoTK, false);
            }
            catch (Exception ex)
            {
                // GetCurrentMethod supplies this method's name to the log entry, and the exception
                // is then passed on to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Hàm bind dữ liệu mặc định vào file excel
        /// </summary>
        /// <param name="winFpSpread">Spread Excel</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ nộp tờ khai</param>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Lay sheet to khai
                SheetView sheetTK = winFpSpread.Sheets[1];
                // Sheet 1 is always taken by fixed index here, whichever sheet is active.
                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[1];
                #region Mở khóa mặc định
                // For type "B", every column of the sheet's first table is passed to
                // LockUnLockColsInTable with the flags true, false, false. Other types leave the
                // table as it is.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    GeneralFunctions.LockUnLockColsInTable(sheetTK, sheetInfoTK.Tables[0], GeneralFunctions.getAllColumnsInTable(sheetInfoTK.Tables[0]), true, false, false);
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sets three row blocks of sheet 0 from the F_30 tick and the H_30..M_30 ticks. It must be
        /// re-run after those boxes change so the blocks follow them.
        /// </summary>
        private void formatLo91(SheetView sViewTK, HTKKCMCSheetInfo sheetInfoTK, bool isDeleteData)
        {
            try
            {
                int[] cellId_F_30 = GeneralFunctions.ArrayCellId("F_30");

                // Rows 51–57 receive F_30's tick as the flag. ToBoolOrDefault is given false as
                // its fallback for a cell that holds no usable boolean.
                GeneralFunctions.lockUnlockMultiCellsStatic(sViewTK, sheetInfoTK, 51, 57,
                    ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_F_30[1], cellId_F_30[0]].Value, false),
                    isDeleteData);

                int[] cellId_H_30 = GeneralFunctions.ArrayCellId("H_30");
                int[] cellId_I_30 = GeneralFunctions.ArrayCellId("I_30");
                int[] cellId_J_30 = GeneralFunctions.ArrayCellId("J_30");
                bool enabled_Lo91_1 = (
                     (ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_H_30[1], cellId_H_30[0]].Value, false)
                    || ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_I_30[1], cellId_I_30[0]].Value, false)
                    || ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_J_30[1], cellId_J_30[0]].Value, false))
                     && ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_F_30[1], cellId_F_30[0]].Value, false));
                GeneralFunctions.lockUnlockMultiCellsStatic(sViewTK, sheetInfoTK, 73, 101,
                    !enabled_Lo91_1,
                    isDeleteData);

                int[] cellId_K_30 = GeneralFunctions.ArrayCellId("K_30");
                int[] cellId_L_30 = GeneralFunctions.ArrayCellId("L_30");
                int[] cellId_M_30 = GeneralFunctions.ArrayCellId("M_30");
                // The same rule with K_30..M_30 drives rows 102–114. A declaration with F_30 and
                // K_30 ticked therefore passes false for rows 102–114 and true for rows 51–57.
                bool enabled_Lo91_2 = (
                     (ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_K_30[1], cellId_K_30[0]].Value, false)
                    || ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_L_30[1], cellId_L_30[0]].Value, false)
                    || ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_M_30[1], cellId_M_30[0]].Value, false))
                     && ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_F_30[1], cellId_F_30[0]].Value, false));
                GeneralFunctions.lockUnlockMultiCellsStatic(sViewTK, sheetInfoTK, 102, 114,
                    !enabled_Lo91_2,
                    isDeleteData);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sets two row blocks of sheet 0 from G_30 alone. The two blocks always receive opposite
        /// flags.
        /// </summary>
        private void formatLoKhac(SheetView sViewTK, HTKKCMCSheetInfo sheetInfoTK, bool isDeleteData)
        {
            try
            {
                int[] cellId_G_30 = GeneralFunctions.ArrayCellId("G_30");
                // Rows 36–50 receive G_30's tick directly, with false used when the cell holds
                // nothing usable.
                GeneralFunctions.lockUnlockMultiCellsStatic(sViewTK, sheetInfoTK, 36, 50,
                    ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_G_30[1], cellId_G_30[0]].Value, false),
                    isDeleteData);

                int[] cellId_N_30 = GeneralFunctions.ArrayCellId("N_30");
                int[] cellId_O_30 = GeneralFunctions.ArrayCellId("O_30");
                int[] cellId_P_30 = GeneralFunctions.ArrayCellId("P_30");
                // Rows 115–133 get the opposite of G_30. For example, with G_30 ticked, rows 36–50
                // receive true and rows 115–133 receive false.
                bool enabled_LoKhac = !ConvertHelpers.ToBoolOrDefault(sViewTK.Cells[cellId_G_30[1], cellId_G_30[0]].Value, false);
                GeneralFunctions.lockUnlockMultiCellsStatic(sViewTK, sheetInfoTK, 115, 133,
                    enabled_LoKhac,
                    isDeleteData);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// hàm xử lý sự kiện khi thay đổi thông tin trên file excel
        /// </summary>
        /// <param name="winFpSpread">Spread Excel</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ nộp tờ khai</param>
        /// <param name="iRow">Dòng thay đổi</param>
        /// <param name="iCol">Cột thay đổi</param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Works on whichever sheet is active, and takes the sheet info from the same
                // index. iRow and iCol are 1-based numbers.
                int SheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[SheetIndex];

                SheetView sheetTK = winFpSpread.Sheets[SheetIndex];

                #region SheetTK
                //Chi tiêu 25
                int colCT25 = HTKKFile.ColumnLettersToIndex("BG");
                int colCT24 = HTKKFile.ColumnLettersToIndex("AV");
                // dongCT25 and colTR25 are parallel arrays. Entry i of colTR25 lists the rows
                // whose AV cell is refreshed from BG when row dongCT25[i] changes. dongCT25 runs
                // through rows 74..133 without gaps, so colTR25 must keep exactly 60 entries in
                // the same order.
                int[] dongCT25 = { 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 91, 92, 93, 94, 95, 96, 97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 112, 113, 114, 115, 116, 117, 118, 119, 120, 121, 122, 123, 124, 125, 126, 127, 128, 129, 130, 131, 132, 133 };

                int[][] colTR25 =
                {
                    new int[]{75, 78, 84, 86, 87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{},
                    new int[]{75},
                    new int[]{78, 84, 86, 87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{84, 86, 87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{84, 86, 87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{84, 86, 87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{84, 86, 87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{84, 86, 87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{84, 86, 87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{86, 87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{86, 87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{87, 89, 93, 94, 96, 97, 98, 99},
                    new int[]{89, 93, 94, 96, 97, 98, 99},
                    new int[]{89, 93, 94, 96, 97, 98, 99},
                    new int[]{93, 94, 96, 97, 98, 99},
                    new int[]{93, 96, 97, 98, 99},
                    new int[]{93, 96, 97, 98, 99},
                    new int[]{94},
                    new int[]{96, 97, 98, 99},
                    new int[]{},
                    new int[]{96, 97, 98, 99},
                    new int[]{97, 98, 99},
                    new int[]{98, 99},
                    new int[]{99},
                    new int[]{},
                    new int[]{97, 98, 99},
                    new int[]{98, 99},
                    new int[]{},
                    new int[]{108, 110, 113, 114},
                    new int[]{},
                    new int[]{},
                    new int[]{108, 110, 113, 114},
                    new int[]{108, 110, 113, 114},
                    new int[]{110, 113, 114},
                    new int[]{110, 113, 114},
                    new int[]{113, 114},
                    new int[]{113},
                    new int[]{114},
                    new int[]{},
                    new int[]{},
                    new int[]{},
                    new int[]{118,122},
                    new int[]{118,122},
                    new int[]{122},
                    new int[]{122},
                    new int[]{122},
                    new int[]{122},
                    new int[]{},
                    new int[]{},
                    new int[]{},
                    new int[]{},
                    new int[]{},
                    new int[]{129},
                    new int[]{129},
                    new int[]{},
                    new int[]{},
                    new int[]{132},
                    new int[]{},
                    new int[]{132}
                };

                // This is a linear search for the edited row; iCol is not consulted, so an edit in
                // any column of the row triggers the copy. For example, an edit on row 76 finds i
                // = 2 and the list {75}, so cell [74, AV-1] takes the value of [74, BG-1]. Row 75
                // maps to an empty list and copies nothing.
                for (int i = 0; i < dongCT25.Length; i++)
                {
                    if (iRow == dongCT25[i])
                    {
                        int[] arr = colTR25[i];
                        for (int j = 0; j < arr.Length; j++)
                        {
                            int v = arr[j];
                            // The Value object is copied as is, so AV ends up holding exactly what
                            // BG holds. Validate_0 later checks AV against BG for most of these
                            // rows.
                            sheetTK.Cells[v - 1, colCT24 - 1].Value = sheetTK.Cells[v - 1, colCT25 - 1].Value;
                        }
                        // Each row appears once in dongCT25, so the search stops at the first
                        // match.
                        break;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// hàm xử lý sự kiện khi thay đổi thông tin trên file excel
        /// </summary>
        /// <param name="winFpSpread">Spread Excel</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ nộp tờ khai</param>
        /// <param name="iRow">Dòng thay đổi</param>
        /// <param name="iCol">Cột thay đổi</param>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int SheetIndex = winFpSpread.ActiveSheetIndex;
                // The sheet view follows the active sheet, while the sheet info is fixed at index
                // 1.
                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[1];

                SheetView sheetTK = winFpSpread.Sheets[SheetIndex];

                #region Sheet PL1
                // Adding one converts the zero-based H and J indexes to the 1-based numbering of
                // iCol. For example, an edit in H on row 12 copies L12 into K12 through row index
                // 11. Edits in any other column, K included, change nothing.
                if (iCol == this.idxPL1_ColCt5 + 1 || iCol == this.idxPL1_ColCt7 + 1)
                {
                    //Khi thay đổi cột Cột 5, 7 thì Cột 8 ngược lại cột 8 thì ko làm gì cả
                    sheetTK.Cells[(int)iRow - 1, this.idxPL1_ColCt8].Value = sheetTK.Cells[(int)iRow - 1, this.idxPL1_ColCt8_congthuc].Value;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm xử lý sự kiện khi bấm vào Button trên file excel
        /// </summary>
        /// <param name="winFpSpread">Spread Excel</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ nộp tờ khai</param>
        /// <param name="idxRow">Index of the row</param>
        /// <param name="idxCol">Index of the column</param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                #region - SheetTK
                // Clicks on sheets other than 0 are ignored.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    //Lay sheet to khai
                    SheetView sheetTK = winFpSpread.Sheets[0];

                    //Chong chon check box
                    bool kyTuTrenToKhai0 = Convert.ToBoolean(sheetTK.Cells[this.CellId_ct15[1], this.CellId_ct15[0]].Value);
                    // The ct15 and ct16 values are read as they stand when the handler runs, and
                    // Convert.ToBoolean turns a null cell into false.
                    bool kyTuTrenToKhai1 = Convert.ToBoolean(sheetTK.Cells[this.CellId_ct16[1], this.CellId_ct16[0]].Value);
                    bool kyTuTrenToKhai = kyTuTrenToKhai0 || kyTuTrenToKhai1;

                    //Lãnh đạo ký tên, đóng dấu
                    if (idxRow == CellId_ct15[1] && idxCol == CellId_ct15[0])
                    {
                        //Neu sau khi click vao ma kyTuTrenToKhai(data=false)
                        //Ngoai ra kyTuTrenToKhai = true (data = true)
                        //Khi do radio se duoc chon
                        if (kyTuTrenToKhai0 == false)
                        {
                            // The other box is always set to the opposite of the clicked one.
                            // After a click on either box, exactly one of Y_25 and AP_25 is
                            // ticked. For example, if Y_25 reads false after the click, AP_25 is
                            // ticked.
                            sheetTK.Cells[this.CellId_ct16[1], this.CellId_ct16[0]].Value = true;
                        }
                        else
                        {
                            sheetTK.Cells[this.CellId_ct16[1], this.CellId_ct16[0]].Value = false;
                        }
                    }
                    else if (idxRow == CellId_ct16[1] && idxCol == CellId_ct16[0])
                    {
                        //Neu sau khi click vao ma kyTuTrenToKhai(data=true)
                        //Khi do radio se duoc chon
                        if (kyTuTrenToKhai1 == false)
                        {
                            // This mirrors the branch above: AP_25 reading false ticks Y_25, and
                            // true clears it.
                            sheetTK.Cells[this.CellId_ct15[1], this.CellId_ct15[0]].Value = true;
                        }
                        else
                        {
                            sheetTK.Cells[this.CellId_ct15[1], this.CellId_ct15[0]].Value = false;
                        }
                    }

                    //Trường hợp ký tính điện tử
                    if (idxRow == CellId_ct26_daily[1] && idxCol == CellId_ct26_daily[0])
                    {
                        // Ticking AG_59 clears AX_59, but unticking it leaves AX_59 alone. Both
                        // boxes can therefore end up empty, which Validate_0 reports when an agent
                        // tax code is present.
                        bool data = Convert.ToBoolean(sheetTK.Cells[this.CellId_ct26_daily[1], this.CellId_ct26_daily[0]].Value);
                        if (data == true)
                            sheetTK.Cells[this.CellId_ct26_donvi[1], this.CellId_ct26_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct26_donvi[1] && idxCol == CellId_ct26_donvi[0])
                    {
                        // This mirrors the branch above: a ticked AX_59 clears AG_59.
                        bool data = Convert.ToBoolean(sheetTK.Cells[this.CellId_ct26_donvi[1], this.CellId_ct26_donvi[0]].Value);
                        if (data == true)
                            sheetTK.Cells[this.CellId_ct26_daily[1], this.CellId_ct26_daily[0]].Value = false;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Hàm kiểm tra dữ liệu tờ khai trước khi tạo bảng kê
        /// </summary>
        /// <param name="winFpSpread">Spread Excel</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ nộp tờ khai</param>
        /// <returns>true - Có thể xuất file; false - Không thể xuất file</returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheet 1 is checked even when sheet 0 is skipped, because Validate_1
                // returns early by itself when its sheet info is null.
                if (ToKhaiInfo.SheetInfos[0] != null) this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // Validate_1 also reads levelWarning[1] as its starting level, so a caller's
                // warning can colour tab 1 before the pink test below runs.
                this.Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                //Kiem tra toan bo sheet
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink
                    || winFpSpread.TabStrip[1].BackColor == Color.Pink
                    )
                    return false;

                // This point is reached only when neither tab is pink, so true is returned. The
                // loop below only recolours tabs. For example, {1: 1} turns a white tab 1 yellow
                // and leaves a pink or yellow tab unchanged.
                int sheetIndx;
                int sheetValid;
                // Level 2 forces pink. Level 1 turns a white tab yellow, and a tab already yellow
                // stays yellow. Any other level resets the tab to white.
                foreach (var item in levelWarning)
                {
                    sheetIndx = item.Key;
                    sheetValid = item.Value;
                    if (sheetValid == 2 && winFpSpread.TabStrip[sheetIndx].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndx].BackColor = Color.Pink;
                    else if (sheetValid == 1 && winFpSpread.TabStrip[sheetIndx].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndx].BackColor = Color.Yellow;
                    else if (sheetValid != 1 && sheetValid != 2)
                        winFpSpread.TabStrip[sheetIndx].BackColor = Color.White;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 0 and colours tab 0. Each failed check marks its cells pink and sets valid
        /// to 2. Because valid is only ever set to 2 here, the tab ends pink or white.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Biến dùng chung trong kiểm tra dữ liệu
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int valid = 0;

                #region Dóng thông baos chung
                // Message texts are read from column E of sheet 0 itself. E_13's text is later
                // shown for the V_49 tax code check.
                string strMessage = HTKKFile.GetMessage(sView, this.CellId_E19);
                string strMessageCheckBox = HTKKFile.GetMessage(sView, this.CellId_E25);
                string strMess31 = HTKKFile.GetMessage(sView, this.CellId_E31);
                string strMess32 = HTKKFile.GetMessage(sView, this.CellId_E32);
                string strMess33 = HTKKFile.GetMessage(sView, this.CellId_E33);
                string strMessDateformat = HTKKFile.GetMessage(sView, this.CellId_E13);

                #endregion

                #region Cac kiem tra khac
                // checkData reports whether any template cell in column AV of row 95 or row 128 no
                // longer shows its default text. If one has changed and there is no sheet-1 info,
                // message "0707" is shown modally and the sheet fails.
                if ((checkData(sView, sInfo, 95, 95)
                    || checkData(sView, sInfo, 128, 128)) && ToKhaiInfo.SheetInfos[1] == null)
                {
                    frmMessage frmMess = new frmMessage("0707", "3", "", "Thông báo");
                    frmMess.ShowDialog();
                    valid = 2;
                }
                #endregion

                #region Ký tên trên tờ khai
                bool kyTuTrenToKhai0 = Convert.ToBoolean(sView.Cells[this.CellId_ct15[1], this.CellId_ct15[0]].Value);
                bool kyTuTrenToKhai1 = Convert.ToBoolean(sView.Cells[this.CellId_ct16[1], this.CellId_ct16[0]].Value);
                // The check fails only when both Y_25 and AP_25 are unticked. When at least one is
                // ticked, any earlier pink on either box is removed.
                if (kyTuTrenToKhai0 == false && kyTuTrenToKhai1 == false)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, this.CellId_ct15[1], this.CellId_ct15[0], strMessage, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, this.CellId_ct16[1], this.CellId_ct16[0], strMessage, 0);
                    valid = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, this.CellId_ct15[1], this.CellId_ct15[0], false);
                    HTKKFile.RemoveValidate(sView, this.CellId_ct16[1], this.CellId_ct16[0], false);
                }
                #endregion

                #region Check bắt buộc điền ngày lập tờ khai (tại phương lập tờ khai)
                // The date cell's mark is cleared first, so a date corrected since the last run is
                // no longer shown pink.
                HTKKFile.RemoveValidate(sView, this.CellId_ct17[1], this.CellId_ct17[0], false);
                string ngayLapToKhai_CCCD = sView.Cells[this.CellId_ct17[1], this.CellId_ct17[0]].Text;
                DateTime dNgayLapToKhai_CCCD;
                // An empty cell and the placeholder "../../...." both count as missing. Any other
                // text must be accepted by HTKKFormater.IsDateTime with the dd/MM/yyyy format, or
                // the cell gets message 0071.
                if (string.IsNullOrEmpty(ngayLapToKhai_CCCD) || ngayLapToKhai_CCCD.Equals("../../...."))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, this.CellId_ct17[1], this.CellId_ct17[0], strMessage, 0);
                    valid = 2;
                }
                else if (!HTKKFormater.IsDateTime(ngayLapToKhai_CCCD, "dd/MM/yyyy", out dNgayLapToKhai_CCCD))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, this.CellId_ct17[1], this.CellId_ct17[0], HTKKFile.GetMessage("0071"), 0);
                    valid = 2;
                }
                #endregion

                #region Click vào tích Đại lý thuế/Đơn vị
                // Both marks are cleared before the test. With no agent tax code, neither box is
                // checked. With a code, exactly one box must be ticked: both ticked gives E_25's
                // text, and neither gives E_19's.
                HTKKFile.RemoveValidate(sView, this.CellId_ct26_daily[1], this.CellId_ct26_daily[0], false);
                HTKKFile.RemoveValidate(sView, this.CellId_ct26_donvi[1], this.CellId_ct26_donvi[0], false);
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    bool ctyDaLyThue = Convert.ToBoolean(sView.Cells[this.CellId_ct26_donvi[1], this.CellId_ct26_donvi[0]].Value);
                    bool daiLyKyThue = Convert.ToBoolean(sView.Cells[this.CellId_ct26_daily[1], this.CellId_ct26_daily[0]].Value);
                    if (ctyDaLyThue && daiLyKyThue)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, this.CellId_ct26_daily[1], this.CellId_ct26_daily[0], strMessageCheckBox, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, this.CellId_ct26_donvi[1], this.CellId_ct26_donvi[0], strMessageCheckBox, 0);
                        valid = 2;
                    }
                    else if (ctyDaLyThue == false && daiLyKyThue == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, this.CellId_ct26_daily[1], this.CellId_ct26_daily[0], strMessage, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, this.CellId_ct26_donvi[1], this.CellId_ct26_donvi[0], strMessage, 0);
                        valid = 2;
                    }
                }
                #endregion Click vào tích Đại lý thuế/Đơn vị

                #region Ma số thuế người nhận
                // V_49 is optional. When it holds text, ValidateBase.CheckMaSoThue must accept
                // that text or the cell is marked pink.
                int[] cellIdV_nguoinhan = GeneralFunctions.ArrayCellId("V_49");
                string maSoThueNguoiDuocUyQuyen = sView.Cells[cellIdV_nguoinhan[1], cellIdV_nguoinhan[0]].Text;
                HTKKFile.RemoveValidate(sView, cellIdV_nguoinhan[1], cellIdV_nguoinhan[0], false);
                if (!string.IsNullOrEmpty(maSoThueNguoiDuocUyQuyen))
                {
                    if (!ValidateBase.CheckMaSoThue(maSoThueNguoiDuocUyQuyen))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellIdV_nguoinhan[1], cellIdV_nguoinhan[0], strMessDateformat, 0);
                        valid = 2;
                    }
                }
                #endregion

                #region Kiem tra tung o trong tung dong
                // These rows are the ones CellChange_0 fills from BG, minus row 75. Each AV value
                // must match BG within a tolerance.
                int[] dongCT25 = {
                                    78,84,86,87,89,
                                    93,94,96,97,98,
                                    99,108,110,113,114,
                                    118,122,129,132
                                  };

                for (int i = 0; i < dongCT25.Length; i++)
                {
                    int[] CellId_AV_C = GeneralFunctions.ArrayCellId("AV_" + dongCT25[i]);

                    int[] CellId_BG_C = GeneralFunctions.ArrayCellId("BG_" + dongCT25[i]);

                    // The values are read as numbers with ConvertHelpers.ConvertToDouble. dC1 is
                    // BG and dC0 is AV.
                    double dC1 = ConvertHelpers.ConvertToDouble(sView.Cells[CellId_BG_C[1], CellId_BG_C[0]].Value);
                    double dC0 = ConvertHelpers.ConvertToDouble(sView.Cells[CellId_AV_C[1], CellId_AV_C[0]].Value);
                    double saiSoChoPhep = 0;   //Nhan 0.1%

                    // Only the background is reset here, so an earlier pink mark disappears once
                    // the values agree.
                    HTKKFile.RemoveValidateBackGround(sView, CellId_AV_C[1], CellId_AV_C[0]);
                    // The tolerance is 0.1% of |BG|. It is capped at 100000 for row 98 and at 5
                    // for every other row. For example, BG = 2000 gives 2; BG = 1,000,000 gives
                    // 1000, capped to 5; and for row 98, BG = 1e9 gives 1e6, capped to 100000.
                    if (dongCT25[i] == 98)
                    {
                        //Cho phep sai khac 0.1% cot 25, toi da 100.000
                        saiSoChoPhep = Math.Abs(dC1) * 0.001 < 100000 ? Math.Abs(dC1) * 0.001 : 100000;
                    }
                    else
                    {
                        //Cho phep sai khac 0.1% cot 25, toi da 5
                        saiSoChoPhep = Math.Abs(dC1) * 0.001 < 5 ? Math.Abs(dC1) * 0.001 : 5;
                    }
                    // Absolute values are compared, so AV = -2000 against BG = 2000 passes. For
                    // example, BG = 2000 with AV = 2001.5 lies inside 1998..2002 and passes, while
                    // AV = 2003 fails.
                    if (Math.Abs(dC0) > Math.Abs(dC1) + saiSoChoPhep
                        || Math.Abs(dC0) < Math.Abs(dC1) - saiSoChoPhep)
                    {
                        // Row 98 gets E_33's text and every other row gets E_32's, matching the
                        // two tolerance caps.
                        if (dongCT25[i] == 98)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, CellId_AV_C[1], CellId_AV_C[0], strMess33, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, CellId_AV_C[1], CellId_AV_C[0], strMess32, 0);
                        }
                        valid = 2;
                    }
                }
                #endregion Kiem tra tung o trong tung dong

                #region Kiem tra thong hop tung o trong tung dong
                //Cot 25 bang cot 24 cac dong sau:
                int[] colOKyKeKhaivaNopThue = GeneralFunctions.ArrayCellId("F_30");
                // F_30's tick decides which AN cells are required. When it is ticked, rows 74–77
                // must be non-empty and rows 116–117 are not tested. When it is unticked, only
                // rows 116–117 are required. Each cell's mark is cleared before its test either
                // way.
                bool checkboxKyKeKhaivaNopThue = ConvertHelpers.ToBoolOrDefault(sView.Cells[colOKyKeKhaivaNopThue[1], colOKyKeKhaivaNopThue[0]].Value, false);
                int[] cot25BangCot24 = {
                                       74,75,76,77,
                                       116,117
                                   };
                for (int i = 0; i < cot25BangCot24.Length; i++)
                {
                    int[] CellId_AN_C = GeneralFunctions.ArrayCellId("AN_" + cot25BangCot24[i]);
                    HTKKFile.RemoveValidate(sView, CellId_AN_C[1], CellId_AN_C[0], false);
                    string strCot25BangCot24 = sView.Cells[CellId_AN_C[1], CellId_AN_C[0]].Text;
                    if (checkboxKyKeKhaivaNopThue)
                    {
                        if (cot25BangCot24[i] != 116 && cot25BangCot24[i] != 117)
                        {
                            if (string.IsNullOrEmpty(strCot25BangCot24))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, CellId_AN_C[1], CellId_AN_C[0], strMessage, 0);
                                valid = 2;
                            }
                        }
                    }
                    else
                    {
                        if (cot25BangCot24[i] == 116 || cot25BangCot24[i] == 117)
                        {
                            if (string.IsNullOrEmpty(strCot25BangCot24))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, CellId_AN_C[1], CellId_AN_C[0], strMessage, 0);
                                valid = 2;
                            }
                        }
                    }
                }

                #endregion Kiem tra thong hop tung o trong tung dong

                #region Nếu có lỗi thì đánh giấu vàng hoặc đỏ
                // Since valid is only 0 or 2 here, tab 0 becomes pink or white. isValidDuLieuTK
                // reads this colour afterwards.
                if (valid == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (valid == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks every data row of the first table on sheet 1 and colours tab 1. It returns early,
        /// leaving the tab colour untouched, when sheet 1 has no info.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //Biến dùng chung trong kiểm tra dữ liệu
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                if (sInfo == null) return;
                //Valid default
                int valid = 0;
                // TryGetValue sets valid to 0 when key 1 is absent. Otherwise the caller's level
                // becomes the floor: a 1 passed in turns the tab yellow even when every row
                // passes.
                levelWarning.TryGetValue(1, out valid);
                #region Dóng thông baos chung
                string strMessage = HTKKFile.GetMessage(sView, this.CellId_E19);
                string messages0 = HTKKFile.GetMessage(sView, this.CellId_E34);
                string messages1 = HTKKFile.GetMessage(sView, this.CellId_E44);
                string messages2 = HTKKFile.GetMessage(sView, this.CellId_E46);
                string messages3 = HTKKFile.GetMessage(sView, this.CellId_E45);
                string messages4 = HTKKFile.GetMessage(sView, this.CellId_E32);
                #endregion

                #region Ngoại trừ return sớm
                List<string> notCheckCTs = new List<string> { "[50]", "[81]" };
                Dictionary<string, decimal> _map = new Dictionary<string, decimal>();
                //Kiem tra tung o trong tung dong
                HTKKCMCTableInfo lCTables_TK_1 = sInfo != null && sInfo.Tables != null && sInfo.Tables.Count > 0 ? sInfo.Tables[0] : null;
                #endregion

                #region Kiem tra tung o trong bẳng dữ liệu 1
                if (lCTables_TK_1 != null)
                {
                    //Chỉ số(index) dòng
                    int rowFirst = lCTables_TK_1.Location.DataLocationTemplateRowStart - 1;
                    // DataLocationTemplateRowStart is 1-based, so rowFirst is the zero-based index
                    // of the first data row. One sheet row is checked for each entry in
                    // RowsValues.
                    for (int i = 0; i < lCTables_TK_1.RowsValues.Count; i++)
                    {
                        string strValueCol0 = sView.Cells[rowFirst + i, this.idxPL1_ColCt1].Text;
                        string strValueCol1 = sView.Cells[rowFirst + i, this.idxPL1_ColCt2].Text;
                        string strValueCol2 = sView.Cells[rowFirst + i, this.idxPL1_ColKyQt].Text;
                        double strValueCol4 = ConvertHelpers.ConvertToDouble(sView.Cells[rowFirst + i, this.idxPL1_ColCt5].Value);
                        double strValueCol6 = ConvertHelpers.ConvertToDouble(sView.Cells[rowFirst + i, this.idxPL1_ColCt7].Value);
                        double strValueCol7 = ConvertHelpers.ConvertToDouble(sView.Cells[rowFirst + i, this.idxPL1_ColCt8].Value);
                        // Column L is the reference value. The tolerance used for column K is 0.1%
                        // of |L|, capped at 5.
                        double strValueCol8 = ConvertHelpers.ConvertToDouble(sView.Cells[rowFirst + i, this.idxPL1_ColCt8_congthuc].Value);
                        //Mầu sai phép sai số
                        double saiSoChoPhep = Math.Abs(strValueCol8) * 0.001 < 5 ? Math.Abs(strValueCol8) * 0.001 : 5;

                        //Remove mầu
                        HTKKFile.RemoveValidate(sView, rowFirst + i, this.idxPL1_ColCt1, false);
                        // Marks on D, E, H, K and F are cleared before any test, so each run shows
                        // only the current faults.
                        HTKKFile.RemoveValidate(sView, rowFirst + i, this.idxPL1_ColCt2, false);
                        HTKKFile.RemoveValidate(sView, rowFirst + i, this.idxPL1_ColCt5, false);
                        HTKKFile.RemoveValidate(sView, rowFirst + i, this.idxPL1_ColCt8, false);
                        HTKKFile.RemoveValidate(sView, rowFirst + i, this.idxPL1_ColKyQt, false);

                        //Check CT
                        if (string.IsNullOrEmpty(strValueCol0))
                        {
                            // Columns D and E must both be non-empty. E's text is also compared
                            // with "[81]" in the period check below.
                            HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i, this.idxPL1_ColCt1, strMessage, 0);
                            valid = 2;
                        }
                        //KH
                        if (string.IsNullOrEmpty(strValueCol1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i, this.idxPL1_ColCt2, strMessage, 0);
                            valid = 2;
                        }
                        //Kỳ quyết toán
                        if (!string.IsNullOrEmpty(strValueCol2))
                        {
                            // Column F must be present and numeric. When E is "[81]", F must be at
                            // least 2026 (E_46's text); otherwise it must be at least 2021 (E_44's
                            // text). The "[81]" test comes first, so "[81]" with 2020 gets E_46's
                            // text, not E_44's.
                            if (!GeneralFunctions.IsNumeric(strValueCol2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i, this.idxPL1_ColKyQt, messages3, 0);
                                valid = 2;
                            }
                            else if (ConvertHelpers.ConvertToInt(strValueCol2, 0) < 2026 && strValueCol1.Equals("[81]"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i, this.idxPL1_ColKyQt, messages2, 0);
                                valid = 2;
                            }
                            else if (ConvertHelpers.ConvertToInt(strValueCol2, 0) < 2021)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i, this.idxPL1_ColKyQt, messages1, 0);
                                valid = 2;
                            }
                        }
                        else
                        {
                            //Để trống kỳ quyết toán không hợp lệ
                            HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i, this.idxPL1_ColKyQt, strMessage, 0);
                            valid = 2;
                        }

                        //Col05 < Col07
                        if (strValueCol4 < strValueCol6)
                        {
                            // H smaller than J fails with E_34's text, and equal values pass. For
                            // example, H = 100 with J = 150 fails.
                            HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i, this.idxPL1_ColCt5, messages0, 0);
                            valid = 2;
                        }

                        //Col08 = Col09
                        if (Math.Abs(strValueCol7) > Math.Abs(strValueCol8) + saiSoChoPhep || Math.Abs(strValueCol7) < Math.Abs(strValueCol8) - saiSoChoPhep)
                        {
                            // Absolute values are compared, as on sheet 0. For example, L = 1000
                            // gives a tolerance of 1, so K = 1001 passes and K = 1002 fails.
                            HTKKFile.SetNodeBackGroundPink(sView, rowFirst + i, this.idxPL1_ColCt8, messages4, 0);
                            valid = 2;
                        }
                    }
                }
                #endregion

                #region Nếu có lỗi thì đánh giấu vàng hoặc đỏ
                // Unlike Validate_0, valid can be 1 here when it comes from levelWarning, so tab 1
                // can turn yellow.
                if (valid == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (valid == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #region private char
        /// <summary>
        /// Kiểm tra xem dữ liệu mặc định trên Tờ khai có bị thay đổi không
        /// </summary>
        /// <param name="sView">Sheet xử lý</param>
        /// <param name="sInfo">Thông tin sheet</param>
        /// <param name="startRow">Dòng bắt đầu kiểm tra</param>
        /// <param name="endRow">Dòng kết thúc kiểm tra</param>
        private bool checkData(SheetView sView, HTKKCMCSheetInfo sInfo, int startRow, int endRow)
        {
            // Returns true at the first static template cell that sits in column AV, lies in rows
            // startRow..endRow, and no longer shows its default text. It returns false when no
            // such cell differs or none match. Template indexes are 1-based, hence the -1 when
            // indexing Cells.
            int iCol = HTKKFile.ColumnLettersToIndex("AV");
            foreach (var tb in sInfo.StaticCells)
            {
                if (tb.CellTemplate.ColIndex == iCol && tb.CellTemplate.RowIndex >= startRow && tb.CellTemplate.RowIndex <= endRow)
                {
                    // The comparison is a plain string inequality against the cell's displayed
                    // text. Any difference in formatting, case or spacing counts as a change.
                    if (sView.Cells[tb.CellTemplate.RowIndex - 1, tb.CellTemplate.ColIndex - 1].Text.ToString() != tb.DefaultValue)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region - Toa do CellId
        /// <summary>
        /// Each id is a column in letters, an underscore and a row number. The CellId_ properties
        /// parse these ids for use as [column, row] pairs.
        /// </summary>
        private string cellId_O30 = "H_30";
        private string cellId_P30 = "P_30";
        private string cellId_Q30 = "Q_30";
        private string cellId_O35 = "O_35";
        private string cellId_P35 = "P_35";
        private string cellId_Q35 = "Q_35";
        /// <summary>
        /// The Y_25/AP_25 and AG_59/AX_59 check-box pairs are the ones ButtonClick_0 keeps
        /// consistent and Validate_0 checks.
        /// </summary>
        private string cellId_ct15 = "Y_25";
        private string cellId_ct16 = "AP_25";
        /// <summary>
        /// AH_27 holds the date that Validate_0 requires in dd/MM/yyyy form.
        /// </summary>
        private string cellId_ct17 = "AH_27";
        private string cellId_ct26_donvi = "AX_59";
        private string cellId_ct26_daily = "AG_59";
        /// <summary>
        /// The E-column cells supply the message texts that the validators read with
        /// HTKKFile.GetMessage.
        /// </summary>
        private string cellId_E13 = "E_13";
        private string cellId_E19 = "E_19";
        private string cellId_E25 = "E_25";
        private string cellId_E28 = "E_28";
        private string cellId_E29 = "E_29";
        private string cellId_E31 = "E_31";
        #endregion
    }
}
