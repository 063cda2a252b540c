/*
 * Binds, recalculates and validates a three-tab FarPoint Spread declaration form. Tab 0 is the
 * main sheet, and tabs 1 and 2 hold tables whose amount cells take their formulas from column AV.
 * The AutoBindData methods fill header, period and currency cells when the form is opened. The
 * CellChange and ButtonClick handlers react to edits on the active tab by rewriting formulas,
 * reformatting amounts for the currency code and keeping an option pair consistent. Validate_0 and
 * Validate_2 paint bad cells pink and colour their tabs, and isValidDuLieuTK merges those colours
 * with caller-supplied levels into a pass or fail result. Every instance method logs a failure
 * under its own name and rethrows it, and the cellFormat field is the only field any method
 * assigns after construction.
 */
namespace TAX.HTKK.Business
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using FarPoint.Win.Spread;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;
    using FarPoint.Win.Spread.CellType;
    using System.Drawing;
    using TAX.HTKK.Utilities;

    /// <summary>
    /// Cell id strings give the column letters and a one-based row, as in "O_30". ArrayCellId turns
    /// them into zero-based indexes, so the CellChange handlers, which receive one-based iRow and
    /// iCol, add 1 before comparing. ButtonClick_0 compares its indexes directly.
    /// </summary>
    public class TaxFormSheetController2
    {
        /// <summary>
        /// Positions in the int[] returned by GeneralFunctions.ArrayCellId: column first, then row.
        /// </summary>
        private enum RowCol { COL = 0, ROW = 1 }
        /// <summary>
        /// Sheet-info indexes (ToKhaiInfo.SheetInfos) and tab indexes (winFpSpread.Sheets) of the form.
        /// </summary>
        private enum SheetObject { So_0 = 0, So_1 = 1, So_2 = 2 }
        /// <summary>
        /// Tab 1 is the table handled by CellChange_1. Tab 2 is the table handled by CellChange_2,
        /// tinhCt5 and Validate_2. Both SheetObject and TabValue index from the same 0, 1, 2 order,
        /// so the same number picks a tab and its sheet info.
        /// </summary>
        private enum TabValue { TAB_0 = 0, TAB_1 = 1, TAB_2 = 2 }
        /// <summary>
        /// Tab colour level: 0 white, 1 yellow, 2 pink, as in levelWarning.
        /// </summary>
        private enum WarningLevel { Không_Lỗi = 0, Cảnh_Báo = 1, Có_Lỗi = 2 }
        /// <summary>
        /// O_30, P_30 and Q_30 form a group of three Boolean cells. AutoBindData_0 sets them from
        /// the period's TieuMucHachToanVal, with one true per known value.
        /// </summary>
        private string cellId_O30 = "O_30";

        /// <summary>
        /// Each CellId_ property calls ArrayCellId on every read. Callers index the result as [1]
        /// for the row and [0] for the column, in that order, inside Cells[row, col].
        /// </summary>
        private int[] CellId_O30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O30); }
        }

        private string cellId_P30 = "P_30";

        private int[] CellId_P30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_P30); }
        }

        private string cellId_Q30 = "Q_30";

        private int[] CellId_Q30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_Q30); }
        }

        private string cellId_W31 = "W_31";

        private int[] CellId_W31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_W31); }
        }

        private string cellId_O31 = "O_31";

        private int[] CellId_O31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O31); }
        }

        /// <summary>
        /// Receives the text code that AutoBindData_0 writes together with the O_30, P_30 or Q_30
        /// choice.
        /// </summary>
        private int[] CellId_X31
        {
            get { return GeneralFunctions.ArrayCellId("X_31"); }
        }


        private string cellId_R30 = "R_30";

        private int[] CellId_R30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_R30); }
        }

        private string cellId_W30 = "W_30";

        private int[] CellId_W30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_W30); }
        }

        /// <summary>
        /// Unlike the properties, these two fields are parsed once, when the controller is
        /// constructed. AutoBindData_0 writes the settlement name to U_30 and the settlement code
        /// to T_30.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("U_30");

        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("T_30");

        /// <summary>
        /// - ChiTiet 16b (cbToChuc / cbDaiDien)
        /// </summary>
        private string cellId_ct16_donvi = "Q_54";

        /// <summary>
        /// Q_54 and Y_54 hold two Boolean choices. ButtonClick_0 stops both from being true at
        /// once. Validate_0 flags combinations that do not fit, depending on whether an agent tax
        /// code is present.
        /// </summary>
        private int[] CellId_ct16_donvi
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); }
        }

        private string cellId_ct16_daily = "Y_54";

        private int[] CellId_ct16_daily
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); }
        }

        /// <summary>
        /// Every CellId_ct property from here through CellId_ct42 lies in column AV. CellChange_0
        /// gives each of them a formula naming the same row in column BG, or in column BH when the
        /// currency code is "VND". For example, AV_75 gets BG75 or BH75.
        /// </summary>
        private string cellId_ct28 = "AV_75";
        private int[] CellId_ct28
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct28); }
        }

        private string cellId_ct29 = "AV_78";
        private int[] CellId_ct29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct29); }
        }

        private string cellId_ct30 = "AV_79";
        private int[] CellId_ct30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30); }
        }

        private string cellId_ct34 = "AV_84";
        private int[] CellId_ct34
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct34); }
        }

        private string cellId_ct35 = "AV_85";
        private int[] CellId_ct35
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct35); }
        }

        private string cellId_ct36 = "AV_86";
        private int[] CellId_ct36
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct36); }
        }

        private string cellId_ct37 = "AV_87";
        private int[] CellId_ct37
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct37); }
        }

        private string cellId_ct38 = "AV_88";
        private int[] CellId_ct38
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct38); }
        }

        private string cellId_ct39 = "AV_89";
        private int[] CellId_ct39
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct39); }
        }

        private string cellId_ct40 = "AV_90";
        private int[] CellId_ct40
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct40); }
        }

        private string cellId_ct42 = "AV_92";
        private int[] CellId_ct42
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct42); }
        }

        /// <summary>
        /// P_58 shows the currency name and is locked when the form is filled. BG_58 holds the
        /// currency code that CellChange_0, Validate_0 and Validate_2 read back and compare with
        /// "VND".
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("P_58"); }
        }

        private int[] CellId_MaLoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("BG_58"); }
        }

        /// <summary>
        /// Tab 0 cells to reformat for the currency, joined by the "###" separator that
        /// changFormatCell receives everywhere here. CellChange_0 overwrites this field while it
        /// reformats tabs 1 and 2 and restores it afterwards, so any read between those steps sees
        /// another tab's list.
        /// </summary>
        private string cellFormat = "AV_80###AV_88###AV_89###AV_90###AV_91###AV_92";

        /// <summary>
        /// K_19 on tab 2 is reformatted for the currency by AutoBindData_2 and CellChange_0.
        /// </summary>
        private string cellId_PL1_ct9 = "K_19";

        /// <summary>
        /// [I] Bảng 1: Bảng lương và đóng bảo hiểm cá nhân thuộc diện tính thuế TNCN
        /// Cột H2
        /// </summary>
        private int[] CellId_PL1_ct9
        {
            get { return GeneralFunctions.ArrayCellId(cellId_PL1_ct9); }
        }


        /// <summary>
        /// These column indexes are zero-based, for direct use in Cells[row, col]. The code
        /// subtracts 1 here and adds 1 back wherever it compares them with the one-based iCol of a
        /// CellChange handler.
        /// </summary>
        private int idxPL1_ColD
        {
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }

        private int idxPL1_ColL
        {
            get { return HTKKFile.ColumnLettersToIndex("L") - 1; }
        }

        private int idxPL1_ColU
        {
            get { return HTKKFile.ColumnLettersToIndex("U") - 1; }
        }

        private int idxPL1_ColAB
        {
            get { return HTKKFile.ColumnLettersToIndex("AB") - 1; }
        }

        private int idxPL1_ColAV
        {
            get { return HTKKFile.ColumnLettersToIndex("AV") - 1; }
        }

        private int idxPL1_ColY
        {
            get { return HTKKFile.ColumnLettersToIndex("Y") - 1; }
        }

        private int idxPL1_ColAD
        {
            get { return HTKKFile.ColumnLettersToIndex("AD") - 1; }
        }

        private int idxPL1_ColAJ
        {
            get { return HTKKFile.ColumnLettersToIndex("AJ") - 1; }
        }

        private int idxPL1_ColAL
        {
            get { return HTKKFile.ColumnLettersToIndex("AL") - 1; }
        }


        /// <summary>
        /// The E_ ids name tab cells from which HTKKFile.GetMessage reads the texts that the
        /// validators attach to pink cells.
        /// </summary>
        private int[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId("E_13"); }
        }

        private int[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId("E_19"); }
        }

        private int[] CellId_E22
        {
            get { return GeneralFunctions.ArrayCellId("E_22"); }
        }

        private int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId("E_25"); }
        }

        private int[] CellId_E28
        {
            get { return GeneralFunctions.ArrayCellId("E_28"); }
        }

        private int[] CellId_E29
        {
            get { return GeneralFunctions.ArrayCellId("E_29"); }
        }

        private int[] CellId_E30
        {
            get { return GeneralFunctions.ArrayCellId("E_30"); }
        }

        private int[] CellId_E31
        {
            get { return GeneralFunctions.ArrayCellId("E_31"); }
        }

        private int[] CellId_E32
        {
            get { return GeneralFunctions.ArrayCellId("E_32"); }
        }

        /// <summary>
        /// Fills tab 0 when the form is loaded. It sets the O/P/Q choice and its X_31 code, the
        /// Q_54/Y_54 defaults, and the settlement name and code. It then writes the currency cells,
        /// applies the currency format and saves the cell types, in that order.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                /**************BEGIN ***********/
                FarPoint.Win.Spread.SheetView spread = winFpSpread.Sheets[(int)TabValue.TAB_0];
                // Sheet info index 0 pairs with tab 0. Its IsReadDataFile flag decides below
                // whether the default agent choice may be written.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[(int)SheetObject.So_0];

                #region Lấy thông tin chung

                #region [A] - Tháng/Quý
                // A null value skips the block. A value other than "1", "2" or "3" matches no
                // case, which leaves the three boxes and X_31 as they were.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            spread.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            spread.Cells[CellId_P30[1], CellId_P30[0]].Value = false;
                            spread.Cells[CellId_Q30[1], CellId_Q30[0]].Value = false;
                            spread.Cells[CellId_X31[1], CellId_X31[0]].Text = "3751";
                            break;
                        // Note the pairing: "2" selects Q_30 and "3" selects P_30. Each case also
                        // clears the other two boxes, so exactly one of the three stays true.
                        case "2":
                            spread.Cells[CellId_O30[1], CellId_O30[0]].Value = false;
                            spread.Cells[CellId_P30[1], CellId_P30[0]].Value = false;
                            spread.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            spread.Cells[CellId_X31[1], CellId_X31[0]].Text = "3801";
                            break;
                        case "3":
                            spread.Cells[CellId_O30[1], CellId_O30[0]].Value = false;
                            spread.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            spread.Cells[CellId_Q30[1], CellId_Q30[0]].Value = false;
                            spread.Cells[CellId_X31[1], CellId_X31[0]].Text = "3951";
                            break;
                    } 
                }
                #endregion

                // Without an agent tax code, both option boxes are cleared
                // through ChangeValueCell.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(spread, CellId_ct16_donvi[(int)RowCol.ROW], CellId_ct16_donvi[(int)RowCol.COL], true, "", false);
                    GeneralFunctions.ChangeValueCell(spread, CellId_ct16_daily[(int)RowCol.ROW], CellId_ct16_daily[(int)RowCol.COL], true, "", false);
                }
                else
                {
                    // With an agent tax code, a new form defaults to Y_54 true and Q_54 false. A
                    // form read from a data file keeps the choice it was saved with.
                    if (!sheetInfo.IsReadDataFile)
                    {
                        spread.Cells[CellId_ct16_daily[(int)RowCol.ROW], CellId_ct16_daily[(int)RowCol.COL]].Value = true;
                        spread.Cells[CellId_ct16_donvi[(int)RowCol.ROW], CellId_ct16_donvi[(int)RowCol.COL]].Value = false;
                    }
                }

                
                
                // The settlement name and code are written only when a code exists. A form without
                // one keeps whatever T_30 and U_30 already hold.
                if (!string.IsNullOrEmpty((PeriodInfo.MaQuyetToan)))
                {
                    spread.Cells[cellTenTHQT_TK[(int)RowCol.ROW], cellTenTHQT_TK[(int)RowCol.COL]].Value = PeriodInfo.TenQuyetToan;
                    spread.Cells[cellMaTHQT_TK[(int)RowCol.ROW], cellMaTHQT_TK[(int)RowCol.COL]].Value = PeriodInfo.MaQuyetToan;
                }
                #endregion

                #region Loại tiền
                spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text = PeriodInfo.DonViTinhMa;
                spread.Cells[CellId_LoaiTien[(int)RowCol.ROW], CellId_LoaiTien[(int)RowCol.COL]].Text = PeriodInfo.DonViTinhTen;
                spread.Cells[CellId_LoaiTien[(int)RowCol.ROW], CellId_LoaiTien[(int)RowCol.COL]].Locked = true;

                // The code is read back from BG_58 rather than from PeriodInfo, so the formatting
                // keys on the cell's text. This is the same source that CellChange_0 and the
                // validators use.
                string maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                // Reformats AV_80 and AV_88 through AV_92, the cells listed in the cellFormat
                // field, for that currency code.
                GeneralFunctions.changFormatCell(spread, cellFormat, maLoaiTien);

                if (PeriodInfo.LoaiToKhai == "B")
                {
                    spread.Cells[CellId_LoaiTien[(int)RowCol.ROW], CellId_LoaiTien[(int)RowCol.COL]].Locked = true;
                }

                #endregion

                // Runs after every value, lock and format change above, so the saved cell types
                // include the currency formatting.
                GeneralFunctions.SaveAllCellTypeOfSheet(spread, sheetInfo, (int)SheetObject.So_0);

                /**************END ***********/
            }
            catch (Exception ex)
            {
                // Logs the failure under this method's name, then rethrows the same exception
                // object so the caller still sees it.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// [01] Bảng kê thu nhập chịu thuế và chi tiết các khoản từ thiện, nhân đạo, khuyến học từ tiền lương, tiền công khấu trừ thu nhập chịu thuế và thu nhập vãng lai được giảm trừ vào thuế TNCN phải nộp
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Formats tab 2's amounts for the currency: the AB cell of each data row, the AB cell
            // of the total row, and K_19. The currency code here comes from
            // PeriodInfo.DonViTinhMa, not from BG_58 on tab 0.
            try
            {
                /**************BEGIN ***********/
                FarPoint.Win.Spread.SheetView spread = winFpSpread.Sheets[(int)TabValue.TAB_0];

                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[(int)TabValue.TAB_2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[(int)SheetObject.So_2];

                // When sheet info index 2 is null, the method makes no change.
                if (sheetInfo != null)
                {
                    HTKKCMCTableInfo bang = sheetInfo.Tables[0];
                    int row_start = bang.Location.DataLocationTemplateRowStart;

                    //Tổng số dong của bảng 1
                    string cellFormat = "";
                    // Builds one id per table row from the first data row down. For example, a
                    // start row of 20 with 3 rows gives "AB_20###AB_21###AB_22###" before the trim
                    // below.
                    for (int i = 0; i < bang.RowsValues.Count; i++)
                    {
                        cellFormat += "AB_" + (row_start + i) + "###";
                    }

                    // Drops the trailing separator, so the example becomes
                    // "AB_20###AB_21###AB_22".
                    cellFormat = cellFormat.Substring(0, cellFormat.Length - 3);
                    string maLoaiTien = PeriodInfo.DonViTinhMa;
                    GeneralFunctions.changFormatCell(sheet, cellFormat, maLoaiTien);

                    //changeFormat row 1
                    cellFormat = "";
                    // The total row is found by its path in StaticCells and must be present, since
                    // its CellTemplate is read at once. Its RowIndex is used unchanged as the
                    // one-based row in the id string.
                    HTKKCMCCellInfo cellCT10 = sheetInfo.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                    cellFormat = "AB_" + cellCT10.CellTemplate.RowIndex;
                    GeneralFunctions.changFormatCell(sheet, cellFormat, maLoaiTien);

                    //Thay đổi loại tiền tại dòng 19
                    cellFormat = "K_19";
                    GeneralFunctions.changFormatCell(sheet, cellFormat, maLoaiTien);

                    // Saved only after all three formatting passes, so the stored cell types
                    // include them.
                    GeneralFunctions.SaveAllCellTypeOfSheet(sheet, sheetInfo, (int)SheetObject.So_1);
                }
                /**************END ***********/
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }



        /// <summary>
        /// Sự kiện thay đổi giá trị tế bào
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Reacts to an edit on tab 0 at one-based (iRow, iCol). A change of the currency name
            // at P_58 reformats all three tabs. An edit in column AV at one of the listed rows
            // resets the formulas of one or more AV result cells. Each region tests its own row
            // list, so a single edit can fire several regions.
            try
            {
                /***********BEGIN*************/

                int iSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[(int)SheetObject.So_0];

                // Edits on other tabs skip every recalculation below. The save after this block
                // still runs for tab 0.
                if (iSheet == (int)TabValue.TAB_0)
                {
                    FarPoint.Win.Spread.SheetView spread = winFpSpread.Sheets[(int)TabValue.TAB_0];

                    // Formula texts for the AV result cells, each naming the same row in column
                    // BG. They switch to BH when the currency is "VND". Because they are locals,
                    // every call starts again from BG.
                    string cell_ct33 = "BG75";
                    string cell_ct34 = "BG78";
                    string cell_ct35 = "BG79";


                    string cell_ct42 = "BG84";
                    string cell_ct43 = "BG85";
                    string cell_ct44 = "BG86";
                    string cell_ct45 = "BG87";
                    string cell_ct46 = "BG88";
                    string cell_ct47 = "BG89";
                    string cell_ct48 = "BG90";
                    string cell_ct49 = "BG92";

                    string maLoaiTien;

                    #region Thay đổi loại tiền
                    // Adding 1 turns P_58's zero-based indexes into the one-based coordinates of
                    // this handler. The branch therefore fires only for an edit of the currency
                    // name cell itself.
                    if (CellId_LoaiTien[(int)RowCol.ROW] + 1 == iRow && CellId_LoaiTien[(int)RowCol.COL] + 1 == iCol)
                    {
                        // The formatting in this branch follows whatever BG_58 holds at the moment
                        // the handler runs.
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;

                        GeneralFunctions.changFormatCell(spread, cellFormat, maLoaiTien);

                        // For VND the four formulas below point at column BH; for any other code
                        // they keep column BG. Only AV_88, AV_89, AV_90 and AV_92 are reset here.
                        // The other AV result cells keep their formulas until an edit in column AV
                        // reaches their regions.
                        if (maLoaiTien == "VND")
                        {
                            cell_ct46 = "BH88";
                            cell_ct47 = "BH89";
                            cell_ct48 = "BH90";
                            cell_ct49 = "BH92";
                        }

                        spread.Cells[CellId_ct38[(int)RowCol.ROW], CellId_ct38[(int)RowCol.COL]].Formula = cell_ct46;
                        spread.Cells[CellId_ct39[(int)RowCol.ROW], CellId_ct39[(int)RowCol.COL]].Formula = cell_ct47;
                        spread.Cells[CellId_ct40[(int)RowCol.ROW], CellId_ct40[(int)RowCol.COL]].Formula = cell_ct48;
                        spread.Cells[CellId_ct42[(int)RowCol.ROW], CellId_ct42[(int)RowCol.COL]].Formula = cell_ct49;

                        // Keeps the tab 0 list, because the cellFormat assignments below write to
                        // the field, not to a local. The saved value is put back after the tab 1
                        // pass.
                        string cellFormatToKhai = cellFormat;

                        // Tab 2 pass, using the same row-list construction as AutoBindData_2 but
                        // with the code just read from BG_58.
                        FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[(int)TabValue.TAB_2];
                        HTKKCMCSheetInfo sheetInfoPL_02_1 = ToKhaiInfo.SheetInfos[(int)SheetObject.So_2];

                        //doi dinh dang tuything theo loai tiền
                        if (sheetInfoPL_02_1 != null)
                        {
                            HTKKCMCTableInfo bang = sheetInfoPL_02_1.Tables[0];
                            int row_start = bang.Location.DataLocationTemplateRowStart;
                            //Tổng số dong của bảng 1
                            cellFormat = "";
                            for (int i = 0; i < bang.RowsValues.Count; i++)
                            {
                                cellFormat += "AB_" + (row_start + i) + "###";
                            }

                            // Strips the trailing "###" left by the loop. An empty table leaves the
                            // string empty.
                            if (cellFormat.Length >= 3)
                                cellFormat = cellFormat.Substring(0, cellFormat.Length - 3);

                            GeneralFunctions.changFormatCell(sheet, cellFormat, maLoaiTien);

                            //changeFormat row 1
                            cellFormat = "";
                            // Looked up by path as in AutoBindData_2. The cell must exist, because
                            // its CellTemplate is read directly.
                            HTKKCMCCellInfo cellCT10 = sheetInfoPL_02_1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                            cellFormat = "AB_" + cellCT10.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(sheet, cellFormat, maLoaiTien);

                            //Thứ doi loai tiền cel K_19
                            cellFormat = "K_19";
                            GeneralFunctions.changFormatCell(sheet, cellFormat, maLoaiTien);

                            // After reformatting, tinhCt5 copies each row's AV formula on tab 2
                            // into that row's AB cell.
                            tinhCt5(winFpSpread, ToKhaiInfo);
                        }

                        // Tab 1 pass: the same steps on column AJ and on the total found at its
                        // own path. No formula copy follows.
                        sheet = winFpSpread.Sheets[(int)TabValue.TAB_1];
                        sheetInfoPL_02_1 = ToKhaiInfo.SheetInfos[(int)SheetObject.So_1];

                        //doi dinh dang tuything theo loai tiền
                        if (sheetInfoPL_02_1 != null)
                        {
                            HTKKCMCTableInfo bang = sheetInfoPL_02_1.Tables[0];
                            int row_start = bang.Location.DataLocationTemplateRowStart;
                            //Tổng số dong của bảng 1
                            cellFormat = "";
                            for (int i = 0; i < bang.RowsValues.Count; i++)
                            {
                                cellFormat += "AJ_" + (row_start + i) + "###";
                            }

                            // Strips the trailing "###" from the AJ list. An empty table leaves
                            // the string empty.
                            if (cellFormat.Length >= 3)
                                cellFormat = cellFormat.Substring(0, cellFormat.Length - 3);

                            GeneralFunctions.changFormatCell(sheet, cellFormat, maLoaiTien);

                            //changeFormat row 1
                            cellFormat = "";
                            HTKKCMCCellInfo cellCT10 = sheetInfoPL_02_1.StaticCells.Find(cell => cell.Path == "PL02_1_PL_DK/BangSLuongVaDThu/tongCot8");
                            cellFormat = "AJ_" + cellCT10.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(sheet, cellFormat, maLoaiTien);

                        }

                        // Restores the tab 0 list saved at the start of this branch, so later
                        // calls again format AV_80 and AV_88 through AV_92.
                        cellFormat = cellFormatToKhai;
                    }
                    #endregion


                    #region Tính được giảm trừ vào thuế TNCN trong tháng phải nộp

                    // CellId_ct28 lies in column AV, so this region fires for an AV edit at
                    // one-based row 76 or 77. It resets AV_75 to BG75, or to BH75 for VND.
                    if (iRow >= 76 && iRow <= 77 && CellId_ct28[(int)RowCol.COL] + 1 == iCol)
                    {
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct33 = cell_ct33.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct28[(int)RowCol.ROW], CellId_ct28[(int)RowCol.COL]].Formula = cell_ct33;
                    }

                    #endregion

                    #region Trong đó số được giảm trừ chênh lệch phát sinh âm

                    // An AV edit at rows 73 to 77 resets AV_78 to BG78, or to BH78 for VND.
                    if (iRow >= 73 && iRow <= 77 && CellId_ct28[(int)RowCol.COL] + 1 == iCol)
                    {

                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct34 = cell_ct34.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct29[(int)RowCol.ROW], CellId_ct29[(int)RowCol.COL]].Formula = cell_ct34;
                    }

                    #endregion

                    #region Số chênh lệch phát sinh âm đã khấu trừ trong kỳ
                    // An AV edit at row 71 or 74 resets AV_79.
                    if ((iRow == 71 || iRow == 74) && CellId_ct30[(int)RowCol.COL] + 1 == iCol)
                    {
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct35 = cell_ct35.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct30[(int)RowCol.ROW], CellId_ct30[(int)RowCol.COL]].Formula = cell_ct35;
                    }
                    #endregion




                    #region  Chênh lệch phát sinh âm trong tháng sử dụng để được tính giảm trừ trong tháng này và số trích nộp quỹ mua mà doanh nghiệp đã chuyển vào TK tiền gửi được tính giảm trừ vào thuế TNCN phải nộp trong tháng
                    // An AV edit at row 74 or 81 resets AV_84.
                    if ((iRow == 74 || iRow == 81) && CellId_ct34[(int)RowCol.COL] + 1 == iCol)
                    {
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct42 = cell_ct42.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct34[(int)RowCol.ROW], CellId_ct34[(int)RowCol.COL]].Formula = cell_ct42;
                    }

                    #endregion

                    #region Số chênh lệch phát sinh trong kỳ và chưa được chuyển vào tài khoản tiền gửi và chưa sử dụng tính giảm trừ vào thuế TNCN phải nộp trong tháng này của doanh nghiệp
                    // From here on the column test uses CellId_ct35, which is also in column AV.
                    // This region resets AV_85 for edits at rows 73, 76, 77, 81 and 83.
                    if ((iRow == 73 || iRow == 81 || iRow == 83 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[(int)RowCol.COL] + 1 == iCol)
                    {
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct43 = cell_ct43.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct35[(int)RowCol.ROW], CellId_ct35[(int)RowCol.COL]].Formula = cell_ct43;
                    }
                    #endregion


                    #region Trích lập cac quỹ được mua nhưng chưa chuyển vào tài khoản tiền gửi chờ thanh toán
                    // Resets AV_86 through CellId_ct36, while the column test still uses
                    // CellId_ct35's column. Both lie in AV.
                    if ((iRow == 73 || iRow == 81 || iRow == 83 || iRow == 84 || iRow == 85 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[(int)RowCol.COL] + 1 == iCol)
                    {
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct44 = cell_ct44.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct36[(int)RowCol.ROW], CellId_ct36[(int)RowCol.COL]].Formula = cell_ct44;
                    }
                    #endregion

                    #region Số chênh lệch phát sinh xảy ra trong kỳ đến cuối tháng vẫn chưa sử dụng, chưa được chuyển vào tài khoản tiền gửi bằng thu nhập chịu thuế TNCN đã khấu trừ, cuối năm sẽ quyết toán giảm trừ thuế TNCN phải nộp phát sinh trong năm
                    // Resets AV_87 for edits at rows 75, 76, 77 and 80.
                    if ((iRow == 80 || iRow == 75 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[(int)RowCol.COL] + 1 == iCol)
                    {
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct45 = cell_ct45.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct37[(int)RowCol.ROW], CellId_ct37[(int)RowCol.COL]].Formula = cell_ct45;
                    }
                    #endregion

                    #region Thunhaj cú khoản chênh lệch stinh stm tróch lập quĩ được trừ vào thuế TNCN trong kì
                    // Resets AV_89. cell_ct47 may already be "BH89" from the currency branch, and
                    // Replace leaves an id without "BG" unchanged.
                    if ((iRow == 83 || iRow == 80 || iRow == 75 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[(int)RowCol.COL] + 1 == iCol)
                    {
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct47 = cell_ct47.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct39[(int)RowCol.ROW], CellId_ct39[(int)RowCol.COL]].Formula = cell_ct47;
                    }
                    #endregion

                    #region Được tính giảm trừ vào thuế TNCN
                    // Resets AV_90. This region has the widest trigger set: rows 73, 75, 76, 77,
                    // 80, 81, 83, 85 and 87.
                    if ((iRow == 83 || iRow == 80 || iRow == 75 || iRow == 73 || iRow == 81 || iRow == 85 || iRow == 87 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[(int)RowCol.COL] + 1 == iCol)
                    {
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct48 = cell_ct48.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct40[(int)RowCol.ROW], CellId_ct40[(int)RowCol.COL]].Formula = cell_ct48;
                    }
                    #endregion

                    #region chênh lệch phát sinh âm trong tháng sử dụng để được tính giảm trừ trong tháng này
                    // Resets AV_88 for edits at rows 75 to 77, 80, 83, 89 and 90.
                    if ((iRow == 89 || iRow == 90 || iRow == 83 || iRow == 80 || iRow == 75 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[(int)RowCol.COL] + 1 == iCol)
                    {
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct46 = cell_ct46.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct38[(int)RowCol.ROW], CellId_ct38[(int)RowCol.COL]].Formula = cell_ct46;
                    }
                    #endregion

                    #region số trích nộp quỹ mua mà doanh nghiệp đã chuyển vào tài khoản tiền gửi được tính giảm trừ vào thuế TNCN phải nộp trong tháng
                    // Resets AV_92. The trigger rows of the AV_88 region are included, together
                    // with rows 88 and 91.
                    if ((iRow == 88 || iRow == 91 || iRow == 89 || iRow == 90 || iRow == 83 || iRow == 80 || iRow == 75 || (iRow >= 76 && iRow <= 77)) && CellId_ct35[(int)RowCol.COL] + 1 == iCol)
                    {
                        maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cell_ct49 = cell_ct49.Replace("BG", "BH");
                        }

                        spread.Cells[CellId_ct42[(int)RowCol.ROW], CellId_ct42[(int)RowCol.COL]].Formula = cell_ct49;
                    }
                    #endregion


                    #region Tinh lai tổng cot AV

                    // These AV edits also copy tab 2's AV formulas into AB through tinhCt5. For
                    // example, an edit at AV row 76 fires the AV_75, AV_78, AV_85, AV_86, AV_87,
                    // AV_89, AV_90, AV_88 and AV_92 regions, and then this one.
                    if ((iRow == 89 || iRow == 90 || iRow == 83 || iRow == 80 || iRow == 75 || iRow == 88 || (iRow >= 76 && iRow <= 77)) && CellId_ct34[(int)RowCol.COL] + 1 == iCol)
                    {
                        tinhCt5(winFpSpread, ToKhaiInfo);
                    }
                    #endregion



                }
                /***********END*************/
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[(int)TabValue.TAB_0], sheetInfo, (int)SheetObject.So_0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// [01] Bảng lương và đóng bảo hiểm của cá nhân thuộc diện tính thuế TNCN
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Handles edits on tab 1. An edit in column Y or AD copies that row's AV formula into
            // its AJ cell. The -1 turns the one-based iRow into the zero-based row index.
            try
            {
                /***********BEGIN*************/
                int iSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[(int)SheetObject.So_0];

                if (iSheet == (int)TabValue.TAB_1)
                {
                    FarPoint.Win.Spread.SheetView spread = winFpSpread.Sheets[(int)TabValue.TAB_1];

                    if (iCol == idxPL1_ColY + 1 || iCol == idxPL1_ColAD + 1)
                    {
                        spread.Cells[(int)iRow - 1, idxPL1_ColAJ].Formula = spread.Cells[(int)iRow - 1, idxPL1_ColAV].Formula;
                    }

                }

                /***********END*************/
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[(int)TabValue.TAB_1], ToKhaiInfo.SheetInfos[(int)SheetObject.So_1], (int)SheetObject.So_1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// [01] Bảng kê thu nhập chịu thuế và chi tiết các khoản từ thiện, nhân đạo, khuyến học từ tiền lương, tiền công khấu trừ thu nhập chịu thuế và thu nhập vãng lai được giảm trừ vào thuế TNCN phải nộp
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Handles edits on tab 2. An edit in column U copies that row's AV formula into its AB
            // cell. This is the single-row form of what tinhCt5 does for the whole table.
            try
            {
                /***********BEGIN*************/
                int iSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[(int)SheetObject.So_0];

                if (iSheet == (int)TabValue.TAB_2)
                {
                    FarPoint.Win.Spread.SheetView spread = winFpSpread.Sheets[(int)TabValue.TAB_2];



                    if (iCol == idxPL1_ColU + 1)
                    {
                        spread.Cells[(int)iRow - 1, idxPL1_ColAB].Formula = spread.Cells[(int)iRow - 1, idxPL1_ColAV].Formula;
                    }

                }

                /***********END*************/
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[(int)TabValue.TAB_2], ToKhaiInfo.SheetInfos[(int)SheetObject.So_2], (int)SheetObject.So_1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        ///  Sự kiện click trên tế bào, button
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // The indexes here are zero-based and are compared with ArrayCellId's results without
            // the +1 the CellChange handlers use. Clicking Y_54 or Q_54 so that it ends up true
            // clears the other box, which keeps at most one of them ticked. Both may still be
            // false.
            try
            {
                /***********BEGIN*************/

                int iSheet = winFpSpread.ActiveSheetIndex;
                if (iSheet == (int)TabValue.TAB_0)
                {
                    FarPoint.Win.Spread.SheetView spread = winFpSpread.Sheets[(int)TabValue.TAB_0];

                    #region Trường hợp Người nộp thuế là đại diện hộ gia đình, cá nhân kinh doanh nộp thuế khoán

                    if (idxRow == CellId_ct16_daily[(int)RowCol.ROW] && idxCol == CellId_ct16_daily[(int)RowCol.COL])
                    {

                        // Convert.ToBoolean returns false for a null cell value, so an empty box
                        // counts as unticked.
                        bool val_16_b = Convert.ToBoolean(spread.Cells[CellId_ct16_daily[(int)RowCol.ROW], CellId_ct16_daily[(int)RowCol.COL]].Value);
                        if (val_16_b)
                            spread.Cells[CellId_ct16_donvi[(int)RowCol.ROW], CellId_ct16_donvi[(int)RowCol.COL]].Value = false;
                        return;
                    }

                    if (idxRow == CellId_ct16_donvi[(int)RowCol.ROW] && idxCol == CellId_ct16_donvi[(int)RowCol.COL])
                    {
                        bool val_16_b = Convert.ToBoolean(spread.Cells[CellId_ct16_donvi[(int)RowCol.ROW], CellId_ct16_donvi[(int)RowCol.COL]].Value);
                        if (val_16_b)
                            spread.Cells[CellId_ct16_daily[(int)RowCol.ROW], CellId_ct16_daily[(int)RowCol.COL]].Value = false;
                        return;
                    }

                    #endregion
                }

                /***********END*************/
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies, on tab 2, the AV formula of every data row into the AB cell of the same row.
        /// DataLocationTemplateRowStart is one-based, so subtracting 1 gives the zero-based first
        /// row. For example, a start of 20 with 3 rows touches zero-based rows 19, 20 and 21.
        /// Nothing changes if sheet info index 2 is null.
        /// </summary>
        private void tinhCt5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                /********************** BEGIN ************/

                FarPoint.Win.Spread.SheetView spread = winFpSpread.Sheets[(int)TabValue.TAB_2];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[(int)SheetObject.So_2];

                if (sheetInfo != null)
                {
                    HTKKCMCTableInfo Table = sheetInfo.Tables[0];
                    int DataLocationTemplateRowStart = Table.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < Table.RowsValues.Count; i++)
                    {
                        spread.Cells[DataLocationTemplateRowStart + i, idxPL1_ColAB].Formula = spread.Cells[DataLocationTemplateRowStart + i, idxPL1_ColAV].Formula;
                    }
                 
                }

                /************************ END **************/
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// [I] - CHỈ TIÊU THÔNG TIN CHUNG
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning">0: Không lỗi, 1: Có cảnh báo, 2: Có lỗi</param>
        /// <returns> true: validate ok, false: validate error</returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs Validate_0 before Validate_2, then applies levelWarning on top of the colours
            // they set. The return value depends only on the final colours of tabs 0 and 2.
            try
            {
                /**************BEGIN ***********/
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // When Validate_0 left tab 0 white, the caller's own entry for tab 0 is set to 0.
                // For example, {0: 1} becomes {0: 0}, so the loop below paints tab 0 white instead
                // of yellow.
                if (winFpSpread.TabStrip[0].BackColor == Color.White)
                {
                    if (levelWarning.ContainsKey(0))
                        levelWarning[0] = 0;
                }
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                int tabIdx, warningLevel;
                // Applies the caller's levels per tab: 2 makes the tab pink, and 1 makes it yellow
                // only if it is white. Any other level sets it to white, which can also overwrite a
                // colour set by Validate_0 or Validate_2.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    tabIdx = item.Key;
                    warningLevel = item.Value;
                    if (warningLevel == 2 && winFpSpread.TabStrip[tabIdx].BackColor != Color.Pink)
                        winFpSpread.TabStrip[tabIdx].BackColor = Color.Pink;
                    else if (warningLevel == 1 && winFpSpread.TabStrip[tabIdx].BackColor == Color.White)
                        winFpSpread.TabStrip[tabIdx].BackColor = Color.Yellow;
                    else if (warningLevel != 1 && warningLevel != 2)
                        winFpSpread.TabStrip[tabIdx].BackColor = Color.White;
                }

                // Pink on tab 0 or tab 2 fails the check; yellow passes, and tab 1's colour is not
                // consulted. For example, levelWarning {2: 2} turns tab 2 pink, and the method
                // returns false.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[2].BackColor == Color.Pink)
                    return false;

                /**************END ***********/
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Level validate
        /// isValidLoaiTien
        /// isValidDuLieuTK_B05_DNNN
        /// isValidThongTinCBiBienBanGiaoNhan
        /// isValidThongTinCBiHauKiemThue
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Checks tab 0 in three parts. It tests the Q_54/Y_54 pair against the agent tax code,
            // compares AV rows 87 through 92 with their BG values, and requires that the listed AN
            // cells are not blank. It then colours tab 0. Each check clears its old mark first, so
            // the result reflects only the current values.
            try
            {
                /**************BEGIN ***********/
                FarPoint.Win.Spread.SheetView spread = winFpSpread.Sheets[(int)TabValue.TAB_0];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[(int)SheetObject.So_0];

                int warningLevel = (int)WarningLevel.Không_Lỗi;
                // The error texts are read from E-column cells of tab 0 itself.
                string message_E19 = HTKKFile.GetMessage(spread, CellId_E19);
                string message_E25 = HTKKFile.GetMessage(spread, CellId_E25);
                string message_E29 = HTKKFile.GetMessage(spread, CellId_E29);
                string message_E31 = HTKKFile.GetMessage(spread, CellId_E31);
                string message_E32 = HTKKFile.GetMessage(spread, CellId_E32);

                #region [16 -Đại diện hộ gia đình, cá nhân kinh doanh]
                // val_16_b reads Q_54 and val_16_daily reads Y_54.
                bool val_16_b = Convert.ToBoolean(spread.Cells[CellId_ct16_donvi[(int)RowCol.ROW], CellId_ct16_donvi[(int)RowCol.COL]].Value);
                bool val_16_daily = Convert.ToBoolean(spread.Cells[CellId_ct16_daily[(int)RowCol.ROW], CellId_ct16_daily[(int)RowCol.COL]].Value);

                // Old marks on both boxes are removed before the new checks, so a pair that is now
                // valid is left unmarked.
                HTKKFile.RemoveValidate(spread, CellId_ct16_daily[(int)RowCol.ROW], CellId_ct16_daily[(int)RowCol.COL], false);
                HTKKFile.RemoveValidate(spread, CellId_ct16_donvi[(int)RowCol.ROW], CellId_ct16_donvi[(int)RowCol.COL], false);

                // With an agent tax code, exactly one of the two boxes must be true. Both true
                // attaches the E25 text, and neither true attaches the E19 text.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (val_16_b && val_16_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(spread, CellId_ct16_daily[(int)RowCol.ROW], CellId_ct16_daily[(int)RowCol.COL], message_E25, (int)SheetObject.So_0);
                        HTKKFile.SetNodeBackGroundPink(spread, CellId_ct16_donvi[(int)RowCol.ROW], CellId_ct16_donvi[(int)RowCol.COL], message_E25, (int)SheetObject.So_0);
                        warningLevel = (int)WarningLevel.Có_Lỗi;
                    }
                    else if (!val_16_b && !val_16_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(spread, CellId_ct16_daily[(int)RowCol.ROW], CellId_ct16_daily[(int)RowCol.COL], message_E19, (int)SheetObject.So_0);
                        HTKKFile.SetNodeBackGroundPink(spread, CellId_ct16_donvi[(int)RowCol.ROW], CellId_ct16_donvi[(int)RowCol.COL], message_E19, (int)SheetObject.So_0);
                        warningLevel = (int)WarningLevel.Có_Lỗi;
                    }
                }
                else
                {
                    // Without an agent code, only both-true is an error, with the E29 text.
                    // Leaving both false is accepted.
                    if (val_16_b && val_16_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(spread, CellId_ct16_daily[(int)RowCol.ROW], CellId_ct16_daily[(int)RowCol.COL], message_E29, (int)SheetObject.So_0);
                        HTKKFile.SetNodeBackGroundPink(spread, CellId_ct16_donvi[(int)RowCol.ROW], CellId_ct16_donvi[(int)RowCol.COL], message_E29, (int)SheetObject.So_0);
                        warningLevel = (int)WarningLevel.Có_Lỗi;
                    }
                }




                #endregion

                #region [A] - Tháng/quý

                #region Loại tiền
                // Read once here and used for every row of the tolerance loop below.
                string maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                #endregion

                #region  [I] - Bảng 1: Bảng lương và đóng bảo hiểm của cá nhân thuộc diện tính thuế TNCN
                int[] cellIds;
                // AV rows 87, 88, 89, 90 and 92 are each compared with the same row of column BG.
                // Row 91 is not in the list.
                int[] arr24 = { 87, 88, 89, 90, 92, };
                for( int i=0; i < arr24.Length; i++){
                    cellIds = GeneralFunctions.ArrayCellId("AV_" + arr24[i]);
                    int[] cellIdGoc = GeneralFunctions.ArrayCellId("BG_" + arr24[i]);
                    double valueCtGoc = ConvertHelpers.ConvertToDouble(spread.Cells[cellIdGoc[(int)RowCol.ROW], cellIdGoc[(int)RowCol.COL]].Value);
                   
                    double valueCt = ConvertHelpers.ConvertToDouble(spread.Cells[cellIds[(int)RowCol.ROW], cellIds[(int)RowCol.COL]].Value);
                    
                    double HaiMuoiNghin;//Sai lệch cho phép: 0,1% giá trị gốc, tối đa 5 nếu ngoại tệ hoặc 100.000 nếu VND
                    // Clears the pink background before the comparison, so a value that is now
                    // within tolerance loses its old mark.
                    HTKKFile.RemoveValidateBackGround(spread, cellIds[(int)RowCol.ROW], cellIds[(int)RowCol.COL]);

                    // Example for VND: BG = 50,000,000 gives 0.1% = 50,000, under the cap, so |AV|
                    // must lie between 49,950,000 and 50,050,000. BG = 500,000,000 reaches the cap
                    // and allows 100,000 either way. For another currency, BG = 10,000 gives 10,
                    // which is capped at 5.
                    if (maLoaiTien != "VND")
                        HaiMuoiNghin = (Math.Abs(valueCtGoc) * 0.001) < 5 ? (Math.Abs(valueCtGoc) * 0.001) : 5;
                    else
                        HaiMuoiNghin = (Math.Abs(valueCtGoc) * 0.001) < 100000 ? (Math.Abs(valueCtGoc) * 0.001) : 100000;
                    // Both sides are absolute values, so the sign is ignored: -50,000,000 against
                    // 50,000,000 passes. A BG of 0 gives a tolerance of 0, so AV must then also be
                    // 0.
                    if (Math.Abs(valueCt) > Math.Abs(valueCtGoc) + HaiMuoiNghin || Math.Abs(valueCt) < Math.Abs(valueCtGoc) - HaiMuoiNghin) //isValidDuLieuTK_HaiMuoiNghin
                    {
                        // The attached text depends on the currency: E31 for a code other than
                        // VND, E32 for VND.
                        if (maLoaiTien != "VND")
                            HTKKFile.SetNodeBackGroundPink(spread, cellIds[(int)RowCol.ROW], cellIds[(int)RowCol.COL], message_E31, (int)SheetObject.So_0);
                        else
                            HTKKFile.SetNodeBackGroundPink(spread, cellIds[(int)RowCol.ROW], cellIds[(int)RowCol.COL], message_E32, (int)SheetObject.So_0);
                        warningLevel = (int)WarningLevel.Có_Lỗi;
                    }
                }

                #endregion

                #region thông tin quyết toán

                // AN rows 73 to 79 and 83 to 87 must not be blank. Rows 80 to 82 are not in the
                // list.
                int[] arr7 = { 73, 74, 75, 76, 77, 78, 79, 83, 84, 85, 86,87 };
                for (int i = 0; i < arr7.Length; i++)
                {
                    int[] cellValueIds = GeneralFunctions.ArrayCellId("AN_" + arr7[i]);
                    // The old mark is removed first. A cell counts as filled when its displayed
                    // text is non-empty, whatever that text says.
                    HTKKFile.RemoveValidate(spread, cellValueIds[(int)RowCol.ROW], cellValueIds[(int)RowCol.COL], false);
                    string value17 = spread.Cells[cellValueIds[(int)RowCol.ROW], cellValueIds[(int)RowCol.COL]].Text;
                    if (string.IsNullOrEmpty(value17))
                    {
                        HTKKFile.SetNodeBackGroundPink(spread, cellValueIds[(int)RowCol.ROW], cellValueIds[(int)RowCol.COL], message_E19, (int)SheetObject.So_0);
                        warningLevel = (int)WarningLevel.Có_Lỗi;
                    }
                }

                #endregion
                
                #endregion

                /**************END ***********/
                if (warningLevel == (int)WarningLevel.Có_Lỗi)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink; 
                else if (warningLevel == (int)WarningLevel.Cảnh_Báo)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow; 
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White; 
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks each appendix row's tax code, its name, the AB against AV tolerance, and the
        /// 100-percent total. The result is shown as the colour of the appendix's tab.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Tab 2 and sheet info index 2 describe the appendix. Tab 0 supplies only the currency
            // code and the E31/E32 texts.
            try
            {
                /**************BEGIN ***********/
                FarPoint.Win.Spread.SheetView spread = winFpSpread.Sheets[(int)TabValue.TAB_0];
                FarPoint.Win.Spread.SheetView spread_sheet2 = winFpSpread.Sheets[(int)TabValue.TAB_2];

                HTKKCMCSheetInfo sheetInfo_sheet1 = ToKhaiInfo.SheetInfos[(int)SheetObject.So_2];

                if (sheetInfo_sheet1 != null)
                {
                    int warningLevel = (int)WarningLevel.Không_Lỗi;
                    // The E19, E13 and E36 texts are read from tab 2, and the E31 and E32 texts
                    // from tab 0.
                    string message_E2 = HTKKFile.GetMessage(spread_sheet2, CellId_E19);
                    string message_E4 = HTKKFile.GetMessage(spread_sheet2, CellId_E13);
                    string message_E12 = HTKKFile.GetMessage(spread_sheet2, GeneralFunctions.ArrayCellId("E_36"));
                    string message_E15 = HTKKFile.GetMessage(spread_sheet2, CellId_E30);
                    string message_E31 = HTKKFile.GetMessage(spread, CellId_E31);
                    string message_E32 = HTKKFile.GetMessage(spread, CellId_E32);

                    #region [D24 = Bảng chi tiết các khoản từ thiện, nhân đạo, khuyến học khấu trừ vào thu nhập chịu thuế TNCN phát sinh trong kỳ còn được tính khấu nguồn]
                    // bang is null when the sheet has no tables. In that case nothing is checked
                    // and tab 2 is painted white.
                    HTKKCMCTableInfo bang = (sheetInfo_sheet1 != null && sheetInfo_sheet1.Tables != null && sheetInfo_sheet1.Tables.Count > 0) ? sheetInfo_sheet1.Tables[0] : null;
                    // The pathU29 cell holds the percentage total checked after the loop. Its
                    // CellTemplate indexes are one-based, hence the -1 wherever it is addressed.
                    HTKKCMCCellInfo CellCT21 = sheetInfo_sheet1.StaticCells.Find(cell => cell.Path == "pathU29");
                    HTKKCMCCellInfo CellCT20 = sheetInfo_sheet1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                    bool check100percentRow = false;
                    if (bang != null)
                    {
                        // Converts the one-based template start row into a zero-based index for
                        // Cells[].
                        int rowStart = bang.Location.DataLocationTemplateRowStart - 1;
                        // The array is sized by the row template's cell count, and indexes 0, 1, 2
                        // and 4 are written, so the template needs at least five cells. Index 3 is
                        // never written and stays null for HaveToValidateRow.
                        string[] value = new string[bang.RowsInfo.Cells.Count];
                        for (int j = 0; j < bang.RowsValues.Count; j++)
                        {
                            value[0] = spread_sheet2.Cells[rowStart + j, idxPL1_ColD].Text;
                            value[1] = spread_sheet2.Cells[rowStart + j, idxPL1_ColL].Text;
                            value[2] = spread_sheet2.Cells[rowStart + j, idxPL1_ColU].Text;
                            value[4] = spread_sheet2.Cells[rowStart + j, idxPL1_ColAL].Text;

                            // Null entries concatenate as empty strings, so a row whose four cells
                            // are all blank yields an empty string.
                            string value_14 = value[0] + value[1] + value[2] + value[4];
                            if (string.IsNullOrEmpty(value_14) || value_14.Equals("0,0000"))
                            {
                                HTKKFile.RemoveValidate(spread_sheet2, rowStart + j, idxPL1_ColD, false);
                                HTKKFile.RemoveValidate(spread_sheet2, rowStart + j, idxPL1_ColL, false);
                                HTKKFile.RemoveValidateBackGround(spread_sheet2, CellCT21.CellTemplate.RowIndex - 1, CellCT21.CellTemplate.ColIndex - 1);
                                // A row whose combined text is empty or reads "0,0000" ends the
                                // row loop. The 100-percent rule and the tab colour still run.
                                break;
                            }

                            // HaveToValidateRow decides from the row template and the values
                            // whether the row is checked. Any checked row turns on the 100-percent
                            // rule.
                            bool HaveToValidateRow = GeneralFunctions.HaveToValidateRow(bang.RowsInfo, value);
                            if (HaveToValidateRow)
                                check100percentRow = true;
                            if (!HaveToValidateRow)
                            {
                                HTKKFile.RemoveValidate(spread_sheet2, rowStart + j, idxPL1_ColD, false);
                                HTKKFile.RemoveValidate(spread_sheet2, rowStart + j, idxPL1_ColL, false);
                                HTKKFile.RemoveValidateBackGround(spread_sheet2, CellCT21.CellTemplate.RowIndex - 1, CellCT21.CellTemplate.ColIndex - 1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(spread_sheet2, rowStart + j, idxPL1_ColD, false);
                                HTKKFile.RemoveValidate(spread_sheet2, rowStart + j, idxPL1_ColL, false);
                                // Column D must pass CheckMaSoThue, with the E13 text on failure.
                                // Column L must be non-empty, with the E19 text on failure.
                                if (!ValidateBase.CheckMaSoThue(value[0]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(spread_sheet2, rowStart + j, idxPL1_ColD, message_E4, (int)SheetObject.So_0);
                                    warningLevel = (int)WarningLevel.Có_Lỗi;
                                }
                                if (string.IsNullOrEmpty(value[1]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(spread_sheet2, rowStart + j, idxPL1_ColL, message_E2, (int)SheetObject.So_0);
                                    warningLevel = (int)WarningLevel.Có_Lỗi;
                                }

                                #region isValidDuLieuTK_HaiMuoiNghin
                                // The currency code is read again for each checked row, from BG_58
                                // on tab 0.
                                string maLoaiTien = spread.Cells[CellId_MaLoaiTien[(int)RowCol.ROW], CellId_MaLoaiTien[(int)RowCol.COL]].Text;
                                // rowStart + j is zero-based, so adding 1 gives the one-based row
                                // used in the id strings.
                                int[] cellIdsSheet1 = GeneralFunctions.ArrayCellId("AB_" + (rowStart + j + 1));
                                int[] cellIdsSheet2 = GeneralFunctions.ArrayCellId("AV_" + (rowStart + j + 1));

                                // Despite the names, valueSheet1 holds the AV value and is the
                                // base of the tolerance. valueSheet2 holds the AB value under
                                // test, and any mark goes on the AB cell.
                                double valueSheet1 = ConvertHelpers.ConvertToDouble(spread_sheet2.Cells[cellIdsSheet2[(int)RowCol.ROW], cellIdsSheet2[(int)RowCol.COL]].Value);
                                double valueSheet2 = ConvertHelpers.ConvertToDouble(spread_sheet2.Cells[cellIdsSheet1[(int)RowCol.ROW], cellIdsSheet1[(int)RowCol.COL]].Value);

                                double HaiMuoiNghin;//Sai lệch cho phép: 0,1% giá trị gốc, tối đa 5 nếu ngoại tệ hoặc 100.000 nếu VND
                                HTKKFile.RemoveValidateBackGround(spread_sheet2, cellIdsSheet1[(int)RowCol.ROW], cellIdsSheet1[(int)RowCol.COL]);
                                // Uses the same tolerance rule as Validate_0. For example, AV =
                                // 2,000 in a foreign currency gives 2, so AB must lie between
                                // 1,998 and 2,002.
                                if (maLoaiTien != "VND")
                                    HaiMuoiNghin = (Math.Abs(valueSheet1) * 0.001) < 5 ? (Math.Abs(valueSheet1) * 0.001) : 5;
                                else
                                    HaiMuoiNghin = (Math.Abs(valueSheet1) * 0.001) < 100000 ? (Math.Abs(valueSheet1) * 0.001) : 100000;
                                if (Math.Abs(valueSheet2) > Math.Abs(valueSheet1) + HaiMuoiNghin || Math.Abs(valueSheet2) < Math.Abs(valueSheet1) - HaiMuoiNghin) //isValidDuLieuTK_HaiMuoiNghin
                                {
                                    if (maLoaiTien != "VND")
                                        HTKKFile.SetNodeBackGroundPink(spread_sheet2, cellIdsSheet1[(int)RowCol.ROW], cellIdsSheet1[(int)RowCol.COL], message_E31, (int)SheetObject.So_0);
                                    else
                                        HTKKFile.SetNodeBackGroundPink(spread_sheet2, cellIdsSheet1[(int)RowCol.ROW], cellIdsSheet1[(int)RowCol.COL], message_E32, (int)SheetObject.So_0);
                                    warningLevel = (int)WarningLevel.Có_Lỗi;
                                }
                                #endregion
                            }
                        }
                        double val20 = Convert.ToDouble(spread_sheet2.Cells[CellCT21.CellTemplate.RowIndex - 1, CellCT21.CellTemplate.ColIndex - 1].Value);
                        double val9 = Convert.ToDouble(spread_sheet2.Cells[CellId_PL1_ct9[(int)RowCol.ROW], CellId_PL1_ct9[(int)RowCol.COL]].Value);
                        // The total must equal 100 exactly, with no tolerance, and only when at
                        // least one row was checked. For example, 99.99 fails. Otherwise any
                        // earlier mark on the total is removed.
                        if (val20 != 100 && check100percentRow)
                        {
                            HTKKFile.SetNodeBackGroundPink(spread_sheet2, CellCT21.CellTemplate.RowIndex - 1, CellCT21.CellTemplate.ColIndex - 1, message_E12, (int)SheetObject.So_0);
                            warningLevel = (int)WarningLevel.Có_Lỗi;
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround(spread_sheet2, CellCT21.CellTemplate.RowIndex - 1, CellCT21.CellTemplate.ColIndex - 1);
                        }
                    }

                    #endregion

                    // The result for the appendix sheet is shown on its own tab. Only "error" or
                    // "no error" is ever assigned above, so the yellow branch is not reached from
                    // this method.
                    if(warningLevel == (int)WarningLevel.Có_Lỗi)
                        winFpSpread.TabStrip[(int)TabValue.TAB_2].BackColor = Color.Pink; 
                    else if (warningLevel == (int)WarningLevel.Cảnh_Báo)
                        winFpSpread.TabStrip[(int)TabValue.TAB_2].BackColor = Color.Yellow; 
                    else
                        winFpSpread.TabStrip[(int)TabValue.TAB_2].BackColor = Color.White; 
                }
                /**************END ***********/
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Static, so it uses no instance fields. Unlike the instance methods, its catch logs the
        /// exception and does not rethrow it.
        /// </summary>
        public static void UpdateFormula_1(FpSpread winFpSpread)
        {
            try
            {
                /***********************BEGIN*************************/
                /***********************END*************************/
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Follows the same static log-and-continue pattern as UpdateFormula_1.
        /// </summary>
        public static void Refresh_1(FpSpread winFpSpread)
        {
            try
            {
                /***********************BEGIN*************************/
                /***********************END*************************/
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


    }
}
