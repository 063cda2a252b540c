/*
 * Binds, reacts to edits and clicks on, and validates a two-sheet FarPoint Spread declaration,
 * where sheet 0 is the main form and sheet 1 holds an appendix table. AutoBindData_0 and
 * AutoBindData_1 fill and format the sheets from the period and common info. CellChange_0,
 * CellChange_1 and ButtonClick_0 keep formulas, number formats and checkbox pairs consistent while
 * the user edits. isValidDuLieuTK runs Validate_0 and Validate_1, which mark bad cells pink and
 * color each sheet's tab. The currency code cell on sheet 0 drives formats and rounding on both
 * sheets, so a currency change in CellChange_0 also reformats sheet 1 and recopies its AB formulas
 * through tinhCt5.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The only fields are address strings that no method reassigns. Each method receives the
    /// spread and the declaration info it works on as parameters.
    /// </summary>
    public class CorporateTaxReturnBinder
    {
        /// <summary>
        /// Each address is a string plus a property that reparses it with
        /// GeneralFunctions.ArrayCellId on every read, so editing the string moves every use at
        /// once. Callers index the result as Cells[id[1], id[0]]: element 1 is the row and element
        /// 0 the column.
        /// </summary>
        string cellId_O30 = "O_30";
        int[] CellId_O30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O30); }
        }

        string cellId_P30 = "P_30";
        int[] CellId_P30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_P30); }
        }
        string cellId_Q30 = "Q_30";
        int[] CellId_Q30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_Q30); }
        }

        /// <summary>
        /// The same pattern without a backing field, with the address literal inside the getter.
        /// X31 receives the code chosen in AutoBindData_0's switch.
        /// </summary>
        private int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }

        string cellId_AF23 = "AF_23";
        int[] CellId_AF23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_AF23); }
        }


        /// <summary>
        /// ct08 and ct09 form a checkbox pair. ButtonClick_0 keeps them opposite, and Validate_0
        /// marks both pink when neither is ticked. ct10 is a date cell that is editable only while
        /// ct09 is ticked.
        /// </summary>
        string cellId_ct08 = "Y_28";
        int[] CellId_ct08
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct08); }
        }

        string cellId_ct09 = "AS_28";
        int[] CellId_ct09
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09); }
        }

        /// <summary>
        /// The two ct20 checkboxes. AutoBindData_0, ButtonClick_0 and Validate_0 treat them as a
        /// pair where exactly one must be ticked when the common info carries an agent tax code.
        /// </summary>
        string cellId_ct20_donvi = "S_49";
        int[] CellId_ct20_donvi
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); }
        }

        string cellId_ct20_daily = "AC_49";
        int[] CellId_ct20_daily
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); }
        }

        string cellId_ct10 = "AM_29";
        int[] CellId_ct10
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct10); }
        }

        /// <summary>
        /// ct35 and ct37 hold the formulas that CellChange_0 writes. The _CThuc cells hold the
        /// reference values that Validate_0 compares those results against, within a tolerance.
        /// </summary>
        private int[] CellId_ct35 { get { return GeneralFunctions.ArrayCellId("AV_66"); } }
        private int[] CellId_ct35_CThuc { get { return GeneralFunctions.ArrayCellId("BG_66"); } }

        private int[] CellId_ct37 { get { return GeneralFunctions.ArrayCellId("AV_68"); } }
        private int[] CellId_ct37_CThuc { get { return GeneralFunctions.ArrayCellId("BG_68"); } }

        string cellId_ct38 = "AV_69";
        private int[] CellId_ct38 { get { return GeneralFunctions.ArrayCellId(cellId_ct38); } }
        /// <summary>
        /// LoaiTien shows the currency name and is locked. MaLoaiTien holds the currency code,
        /// which is compared with "VND" to choose rounding and tolerance.
        /// </summary>
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_54"); } }
        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BG_54"); } }
        #region SheetBangKe
        /// <summary>
        /// K_19 on sheet 1 is reformatted for the currency. Validate_1 compares it with the table's
        /// tongCong total.
        /// </summary>
        string cellId_PL1_ct9 = "K_19";
        int[] CellId_PL1_ct9
        {
            get { return GeneralFunctions.ArrayCellId(cellId_PL1_ct9); }
        }

        /// <summary>
        /// Column indexes for sheet 1's table. The - 1 puts ColumnLettersToIndex's result on the
        /// base Cells[] takes, matching the - 1 applied to template row and column indexes in
        /// Validate_1 and tinhCt5.
        /// </summary>
        private int idxPL1_ColD { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        private int idxPL1_ColL { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        private int idxPL1_ColU { get { return HTKKFile.ColumnLettersToIndex("U") - 1; } }
        private int idxPL1_ColAB { get { return HTKKFile.ColumnLettersToIndex("AB") - 1; } }
        private int idxPL1_ColAV { get { return HTKKFile.ColumnLettersToIndex("AV") - 1; } }
        private int idxPL1_ColAL { get { return HTKKFile.ColumnLettersToIndex("AL") - 1; } }

        #endregion

        #region messages
        /// <summary>
        /// Cells whose text HTKKFile.GetMessage reads as validation messages from the sheet it is
        /// given. Validate_0 reads E19, E25, E31, E32 and E33 from sheet 0; Validate_1 reads E13,
        /// E19, E28 and E29 from sheet 1.
        /// </summary>
        string cellId_E13 = "E_13";
        int[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E13); }
        }

        string cellId_E19 = "E_19";
        int[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E19); }
        }

        string cellId_E25 = "E_25";
        int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E25); }
        }

        string cellId_E28 = "E_28";
        int[] CellId_E28
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E28); }
        }

        string cellId_E29 = "E_29";
        int[] CellId_E29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E29); }
        }

        string cellId_E31 = "E_31";
        int[] CellId_E31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E31); }
        }

        private int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        private int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }
        #endregion

        #region bind

        /// <summary>
        /// Fills sheet 0. It writes the period's LanXuatBan into AF23 and ticks one of O30, P30 or
        /// Q30 with its X31 code. It then sets ct10's lock from ct09, presets the ct20 pair and
        /// writes and applies the currency. It ends by saving the sheet's cell types, so that step
        /// sees every lock and format set above.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetDetail = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetDetailInfo = ToKhaiInfo.SheetInfos[0];
                sheetDetail.Cells[CellId_AF23[1], CellId_AF23[0]].Text = PeriodInfo.LanXuatBan;

                // Only "1", "3" and "2" tick a box and write a code into X31. A null or any other
                // value leaves O30, P30, Q30 and X31 as they were.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sheetDetail.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheetDetail.Cells[CellId_X31[1], CellId_X31[0]].Text = "3752";
                            break;
                        case "3":
                            sheetDetail.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheetDetail.Cells[CellId_X31[1], CellId_X31[0]].Text = "3952";
                            break;
                        case "2":
                            sheetDetail.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sheetDetail.Cells[CellId_X31[1], CellId_X31[0]].Text = "3802";
                            break;
                    }
                }

                // ct10 follows ct09 as ButtonClick_0 does, unlocked only while ct09 is ticked. Any
                // formula is cleared from ct10 before it is unlocked for typing.
                bool isSoThueDaoDong = Convert.ToBoolean(sheetDetail.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                if (isSoThueDaoDong)
                {
                    sheetDetail.Cells[CellId_ct10[1], CellId_ct10[0]].ResetFormula();
                    sheetDetail.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                }
                else
                    sheetDetail.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;

                // With no agent tax code, both ct20 checkboxes are cleared, so
                // neither choice is preselected.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheetDetail, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetDetail, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    // With an agent tax code, ct20_daily is ticked by default only when the sheet
                    // was not read from a data file, so a saved choice is kept as loaded.
                    if (!sheetDetailInfo.IsReadDataFile)
                        sheetDetail.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }

                #region don vi tinh

                // The currency code and name come from the period. The code cell is read back just
                // below and later by CellChange_0 and Validate_0.
                sheetDetail.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                sheetDetail.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                sheetDetail.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                // Cells are joined with "###" as the separator that changFormatCell takes. The
                // list here must match the one in the currency branch of
                // CellChange_0.
                string idx = "AV_62###AV_64###AV_66###AV_67###AV_68";
                string maLoaiTien = sheetDetail.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheetDetail, idx, maLoaiTien);


                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheetDetail.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                #endregion
                // Saves sheet 0's cell types into sheet info 0 after all the locks and formats
                // above. CellChange_0 repeats this after its own changes.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // The error is logged with the method name and rethrown, so the caller still sees
                // the failure. Every method in this class handles exceptions this way.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Formats sheet 1 for the period's currency: every data row's AB cell, the AB cell on the
        /// tongCong row, and K_19. It does nothing when sheet info 1 is null, and it saves sheet
        /// 1's cell types at the end.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region don vi tinh
                SheetView sheetPhuLuc = winFpSpread.Sheets[0];
                SheetView sheetDetailPL2 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetDetailInfoPL2 = ToKhaiInfo.SheetInfos[1];
                if (sheetDetailInfoPL2 != null)
                {
                    HTKKCMCTableInfo tblDetailInfoPL2 = sheetDetailInfoPL2.Tables[0];
                    // The template row start goes into the address string as it is. tinhCt5 and
                    // Validate_1 subtract 1 from it when they index Cells[] directly.
                    int rowBegin = tblDetailInfoPL2.Location.DataLocationTemplateRowStart;
                    string idx = "";
                    // Example: rowBegin 20 with three rows builds "AB_20###AB_21###AB_22###", and
                    // the Substring below drops the final "###".
                    for (int i = 0; i < tblDetailInfoPL2.RowsValues.Count; i++)
                    {
                        idx += "AB_" + (rowBegin + i) + "###";
                    }
                    idx = idx.Substring(0, idx.Length - 3);
                    string maLoaiTien = PeriodInfo.DonViTinhMa;
                    GeneralFunctions.changFormatCell(sheetDetailPL2, idx, maLoaiTien);
                    idx = "";
                    var staticCells = sheetDetailInfoPL2.StaticCells;
                    // The tongCong cell is found by its path among the static cells rather than by
                    // a fixed address, so its row follows the template.
                    HTKKCMCCellInfo cellTongcong = staticCells.Find(delegate (HTKKCMCCellInfo cell)
                    {
                        return cell.Path == "PLuc_01_DK/tongCong";
                    });
                    idx = "AB_" + cellTongcong.CellTemplate.RowIndex;
                    GeneralFunctions.changFormatCell(sheetDetailPL2, idx, maLoaiTien);
                    idx = "K_19";
                    GeneralFunctions.changFormatCell(sheetDetailPL2, idx, maLoaiTien);
                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        #endregion

        #region cellchange

        /// <summary>
        /// Handles an edit on sheet 0. iRow and iCol are one higher than the cell-id indexes, hence
        /// the + 1 in each comparison. A currency change reformats both sheets, rewrites the ct35
        /// and ct37 formulas with that currency's rounding, and recopies sheet 1's AB formulas.
        /// Edits in column AV rows 62 to 67 rebuild the formulas and recopy as the ranges below set
        /// out.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetDetailInfo = ToKhaiInfo.SheetInfos[0];

                if (sheetIndex == 0)
                {
                    SheetView sheetDetail = winFpSpread.Sheets[0];
                    // These defaults round to 2 decimals, and the VND branches replace them with
                    // rounding to 0. Example: AV62 = 1234.5 and AV63 = 10 give 123.45 by default
                    // but 123 for VND. The ct37 formula yields AV66 - AV67 when that is positive,
                    // else 0.
                    string formula = "ROUND(AV62*AV63/100,2) + ROUND(AV64*AV65/100,2)";
                    string formulaCt6 = "IF(AV66-AV67>0,ROUND(AV66-AV67,2),0)";
                    // An edit to the currency name cell triggers the full currency refresh across
                    // both sheets.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string idx = "AV_62###AV_64###AV_66###AV_67###AV_68";
                        string maLoaiTien = sheetDetail.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheetDetail, idx, maLoaiTien);

                        if (maLoaiTien == "VND")
                        {
                            formula = "ROUND(AV62*AV63/100,0) + ROUND(AV64*AV65/100,0)";
                            formulaCt6 = "IF(AV66-AV67>0,ROUND(AV66-AV67,0),0)";
                        }
                        sheetDetail.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = formula;
                        sheetDetail.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = formulaCt6;


                        //sheet phu luc
                        SheetView sheetDetailPL2 = winFpSpread.Sheets[1];
                        HTKKCMCSheetInfo sheetDetailInfoPL2 = ToKhaiInfo.SheetInfos[1];
                        if (sheetDetailInfoPL2 != null)
                        {
                            HTKKCMCTableInfo tblDetailInfoPL2 = sheetDetailInfoPL2.Tables[0];
                            int rowBegin = tblDetailInfoPL2.Location.DataLocationTemplateRowStart;
                            idx = "";
                            for (int i = 0; i < tblDetailInfoPL2.RowsValues.Count; i++)
                            {
                                idx += "AB_" + (rowBegin + i) + "###";
                            }
                            // Keeps the Substring from failing when the table has no rows and idx
                            // is still empty.
                            if (idx.Length >= 3)
                                idx = idx.Substring(0, idx.Length - 3);
                            GeneralFunctions.changFormatCell(sheetDetailPL2, idx, maLoaiTien);
                            idx = "";
                            var staticCells = sheetDetailInfoPL2.StaticCells;
                            HTKKCMCCellInfo cellTongcong = staticCells.Find(delegate (HTKKCMCCellInfo cell)
                            {
                                return cell.Path == "PLuc_01_DK/tongCong";
                            });
                            idx = "AB_" + cellTongcong.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(sheetDetailPL2, idx, maLoaiTien);
                            idx = "K_19";
                            GeneralFunctions.changFormatCell(sheetDetailPL2, idx, maLoaiTien);
                            // After reformatting, sheet 1's AB formulas are recopied from column
                            // AV for every data row.
                            tinhCt5(winFpSpread, ToKhaiInfo);
                        }
                    }



                    // ct35 and ct37 share column AV, so the column check is the same in all three
                    // blocks. An edit in rows 62 to 65 rewrites both formulas. Row 66 rewrites
                    // only ct37, and rows 62 to 67 also recopy sheet 1's AB formulas. formula
                    // still holds its 2-decimal default here unless the currency is VND.
                    if (iRow >= 62 && iRow <= 65 && CellId_ct35[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheetDetail.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            formula = "ROUND(AV62*AV63/100,0) + ROUND(AV64*AV65/100,0)";
                        }
                        sheetDetail.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = formula;
                    }
                    if (iRow >= 62 && iRow <= 66 && CellId_ct37[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheetDetail.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            formulaCt6 = "IF(AV66-AV67>0,ROUND(AV66-AV67,0),0)";
                        }
                        sheetDetail.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = formulaCt6;
                    }
                    if (iRow >= 62 && iRow <= 67 && CellId_ct37[0] + 1 == iCol)
                    {
                        tinhCt5(winFpSpread, ToKhaiInfo);
                    }
                }
                // This runs whatever sheet is active, although only sheet-0 edits change cells
                // above.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles edits on sheet 1. A change in column U copies that row's AV formula into AB.
        /// iRow - 1 turns the event's row into the Cells[] index, the reverse of the + 1
        /// comparisons in CellChange_0.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetDetailInfo = ToKhaiInfo.SheetInfos[0];

                if (sheetIndex == 1)
                {
                    //sheet phu luc
                    SheetView sheetDetailPL2 = winFpSpread.Sheets[1];
                    if (idxPL1_ColU + 1 == iCol)
                    {
                        // The formula text is copied, not the value, so AB keeps computing from
                        // its own row. tinhCt5 does the same for every row at once.
                        sheetDetailPL2.Cells[(int)iRow - 1, idxPL1_ColAB].Formula = sheetDetailPL2.Cells[(int)iRow - 1, idxPL1_ColAV].Formula;
                    }
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region ButtonClick
        /// <summary>
        /// Handles checkbox clicks on sheet 0. Clicking ct08 sets ct09 to the negation of ct08's
        /// current value, and clicking ct09 does the same to ct08. ct10 ends unlocked exactly when
        /// ct09 is ticked, and it is emptied whenever it is locked. Example: clicking ct08 while it
        /// reads false ticks ct09 and unlocks ct10.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheetDetail = winFpSpread.Sheets[0];

                    bool isSoThueAppKhau = Convert.ToBoolean(sheetDetail.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                    bool isSoThueDaoDong = Convert.ToBoolean(sheetDetail.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                    bool valueOld = isSoThueAppKhau || isSoThueDaoDong;

                    // Unlike CellChange_0, idxRow and idxCol are compared without + 1, so they are
                    // on the same base as the cell-id indexes.
                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        if (!isSoThueAppKhau)
                        {
                            sheetDetail.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                            sheetDetail.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                        else
                        {
                            sheetDetail.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;
                            sheetDetail.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                            sheetDetail.Cells[CellId_ct10[1], CellId_ct10[0]].Value = "";
                        }

                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {
                        if (!isSoThueDaoDong)
                        {
                            sheetDetail.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;
                            sheetDetail.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                            sheetDetail.Cells[CellId_ct10[1], CellId_ct10[0]].Value = "";
                        }
                        else
                        {
                            sheetDetail.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;
                            sheetDetail.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                    }
                    // Ticking either ct20 box clears the other. Unticking one leaves both clear,
                    // which Validate_0 then marks as required when an agent tax code
                    // exists.
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        bool isValue = Convert.ToBoolean(sheetDetail.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (isValue)
                            sheetDetail.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool isValue = Convert.ToBoolean(sheetDetail.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (isValue)
                            sheetDetail.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Copies column AV's formula into column AB for each data row of sheet 1. The template
        /// start minus 1 is the first Cells[] row. It skips when sheet info 1 is null. CellChange_0
        /// calls it after a currency change or an AV edit in rows 62 to 67.
        /// </summary>
        private void tinhCt5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                //sheet phu luc
                SheetView sheetDetailPL2 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetDetailInfoPL2 = ToKhaiInfo.SheetInfos[1];
                if (sheetDetailInfoPL2 != null)
                {
                    HTKKCMCTableInfo tblDetailInfoPL2 = sheetDetailInfoPL2.Tables[0];
                    int rowBegin = tblDetailInfoPL2.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < tblDetailInfoPL2.RowsValues.Count; i++)
                    {
                        sheetDetailPL2.Cells[rowBegin + i, idxPL1_ColAB].Formula = sheetDetailPL2.Cells[rowBegin + i, idxPL1_ColAV].Formula;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// validate form data
        /// </summary>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Validate_0 and Validate_1 mark cells and tab colors directly, and return nothing.
            // The tab colors are what this method reads back to decide its result.
            try
            {
                //Thong Tin Chung
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];
                if (sheetInfo0 != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                //Phu Luc (1)
                HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo1 != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                // A pink tab from either validator returns false before levelWarning is applied,
                // so levelWarning only recolors tabs when both sheets passed.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink
                        || winFpSpread.TabStrip[1].BackColor == Color.Pink
                        )
                    return false;

                // Each entry maps a tab index to a level. Level 2 turns the tab pink. Level 1
                // turns it yellow only when the tab is white; any other level resets it to white.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int key = item.Key;
                    int val = item.Value;
                    if (val == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (val == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    else if (val != 1 && val != 2)
                        winFpSpread.TabStrip[key].BackColor = Color.White;
                }


                return true;
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates sheet 0: at least one of ct08 and ct09 is ticked, and ct10 holds a dd/MM/yyyy
        /// date when ct09 is ticked. It also requires exactly one ct20 box when there is an agent
        /// tax code, ct35 and ct37 within tolerance of their _CThuc cells, and AN58 to AN61 filled.
        /// Each check clears its cells' marks before setting them or instead of setting them, so
        /// rerunning after a correction removes old pink.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetDetail = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetDetailInfo = ToKhaiInfo.SheetInfos[0];
                // st records the worst level found. Each failed check sets it to 2, and it decides
                // tab 0's color at the end.
                int st = 0;
                string errReqMessage = HTKKFile.GetMessage(sheetDetail, CellId_E19);
                string errMa_soThueMessage = HTKKFile.GetMessage(sheetDetail, CellId_E25);

                string errSoThueAppKhauMessage = HTKKFile.GetMessage(sheetDetail, CellId_E31);
                string errSoThueAppKhauMaxErrMessage = HTKKFile.GetMessage(sheetDetail, CellId_E32);
                string errSoThueAppKhauMaxErrMessageVND = HTKKFile.GetMessage(sheetDetail, CellId_E33);

                bool isSoThueAppKhau = Convert.ToBoolean(sheetDetail.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                bool isSoThueDaoDong = Convert.ToBoolean(sheetDetail.Cells[CellId_ct09[1], CellId_ct09[0]].Value);

                bool isTuNhapMST = Convert.ToBoolean(sheetDetail.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool isLayTheoNPT = Convert.ToBoolean(sheetDetail.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);

                if (isSoThueDaoDong == false && isSoThueAppKhau == false)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct08[1], CellId_ct08[0], errReqMessage);
                    HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct09[1], CellId_ct09[0], errReqMessage);
                    st = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetDetail, CellId_ct08[1], CellId_ct08[0]);
                    HTKKFile.RemoveValidate(sheetDetail, CellId_ct09[1], CellId_ct09[0]);
                }

                // ct10's mark is cleared on every run, so an error left from when ct09 was ticked
                // disappears once ct09 is unticked.
                HTKKFile.RemoveValidate(sheetDetail, CellId_ct10[1], CellId_ct10[0]);
                if (isSoThueDaoDong)
                {
                    var CT10_date = sheetDetail.Cells[CellId_ct10[1], CellId_ct10[0]].Text;
                    // Text equal to "../../...." counts as empty, the same as null or "".
                    if (string.IsNullOrEmpty(CT10_date) || CT10_date.Equals("../../...."))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct10[1], CellId_ct10[0], errReqMessage);
                        st = 2;
                    }
                    else
                    {
                        DateTime odt;
                        // Text that does not parse as dd/MM/yyyy gets message "0071" from
                        // HTKKFile.GetMessage instead of the required-field message.
                        var isDate = HTKKFormater.IsDateTime(CT10_date, "dd/MM/yyyy", out odt);
                        if (!isDate)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct10[1], CellId_ct10[0], HTKKFile.GetMessage("0071"));
                            st = 2;
                        }
                    }
                }


                //validate ma so thue
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // With an agent tax code, both ct20 boxes ticked gets the E25 message and
                    // neither ticked gets the required message. Exactly one ticked clears both
                    // marks. Without an agent code, both marks are cleared and no choice is
                    // needed.
                    if ((isTuNhapMST && isLayTheoNPT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct20_daily[1], CellId_ct20_daily[0], errMa_soThueMessage);
                        HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct20_donvi[1], CellId_ct20_donvi[0], errMa_soThueMessage);
                        st = 2;
                    }
                    else if (!isTuNhapMST && !isLayTheoNPT)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct20_daily[1], CellId_ct20_daily[0], errReqMessage);
                        HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct20_donvi[1], CellId_ct20_donvi[0], errReqMessage);
                        st = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetDetail, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                        HTKKFile.RemoveValidate(sheetDetail, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetDetail, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                    HTKKFile.RemoveValidate(sheetDetail, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                }

                string maLT = sheetDetail.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // The _CThuc cells are the reference values. ct35 and ct37 are the formula results
                // checked against them, and ConvertHelpers turns each cell value into a double.
                double CT5_CT6 = ConvertHelpers.ConvertToDouble(sheetDetail.Cells[CellId_ct35_CThuc[1], CellId_ct35_CThuc[0]].Value);
                double CT7 = ConvertHelpers.ConvertToDouble(sheetDetail.Cells[CellId_ct35[1], CellId_ct35[0]].Value);
                double sochenhlechCT5 = 0;
                double CT14 = ConvertHelpers.ConvertToDouble(sheetDetail.Cells[CellId_ct37_CThuc[1], CellId_ct37_CThuc[0]].Value);
                double CT23 = ConvertHelpers.ConvertToDouble(sheetDetail.Cells[CellId_ct37[1], CellId_ct37[0]].Value);
                double sochenhlechCT15 = 0;

                // The tolerance is 0.1% of the reference's absolute value, capped at 5 for other
                // currencies and 100000 for VND. Example: a VND reference of 2,000,000 gives
                // 2,000, so ct35 must lie between 1,998,000 and 2,002,000. A non-VND reference of
                // 10,000 gives 10, which is capped to 5.
                if (maLT != "VND")
                {
                    sochenhlechCT5 = Math.Abs(CT5_CT6) * 0.001 < 5 ? Math.Abs(CT5_CT6) * 0.001 : 5;
                    sochenhlechCT15 = Math.Abs(CT14) * 0.001 < 5 ? Math.Abs(CT14) * 0.001 : 5;

                }
                else
                {
                    sochenhlechCT5 = Math.Abs(CT5_CT6) * 0.001 < 100000 ? Math.Abs(CT5_CT6) * 0.001 : 100000;
                    sochenhlechCT15 = Math.Abs(CT14) * 0.001 < 100000 ? Math.Abs(CT14) * 0.001 : 100000;

                }

                // Only the background is cleared before the comparisons below, which set it again
                // when the result is out of tolerance.
                HTKKFile.RemoveValidateBackGround(sheetDetail, CellId_ct35[1], CellId_ct35[0]);
                HTKKFile.RemoveValidateBackGround(sheetDetail, CellId_ct37[1], CellId_ct37[0]);
                // Both sides are compared as absolute values, so a sign difference alone does not
                // fail. Example: ct35 of -1000 against a reference of 1000 passes. The message
                // shown depends on whether the currency is VND.
                if (Math.Abs(CT7) > Math.Abs(CT5_CT6) + sochenhlechCT5 || Math.Abs(CT7) < Math.Abs(CT5_CT6) - sochenhlechCT5)
                {
                    if (maLT != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct35[1], CellId_ct35[0], errSoThueAppKhauMaxErrMessage);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct35[1], CellId_ct35[0], errSoThueAppKhauMaxErrMessageVND);
                    }
                    st = 2;
                }
                if (Math.Abs(CT23) > Math.Abs(CT14) + sochenhlechCT15 || Math.Abs(CT23) < Math.Abs(CT14) - sochenhlechCT15)
                {
                    if (maLT != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct37[1], CellId_ct37[0], errSoThueAppKhauMaxErrMessage);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetDetail, CellId_ct37[1], CellId_ct37[0], errSoThueAppKhauMaxErrMessageVND);
                    }
                    st = 2;
                }

                // AN58 to AN61 are each cleared, then marked pink with the required message when
                // their text is empty.
                int[] listCheck58_61 = new int[] { 58, 59, 60, 61 };
                for (int k = 0; k < listCheck58_61.Length; k++)
                {
                    int[] cellId_58 = GeneralFunctions.ArrayCellId("AN_" + listCheck58_61[k]);
                    HTKKFile.RemoveValidate(sheetDetail, cellId_58[1], cellId_58[0]);
                    string value58 = sheetDetail.Cells[cellId_58[1], cellId_58[0]].Text;
                    if (string.IsNullOrEmpty(value58))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetDetail, cellId_58[1], cellId_58[0], errReqMessage);
                        st = 2;
                    }
                }



                // Tab 0's color is set from st alone, replacing whatever color it had before.
                if (st == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (st == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates sheet 1's table row by row, then two totals. A row is checked only when
        /// GeneralFunctions.HaveToValidateRow returns true for the values from columns D, L, U and
        /// AL. Such a row sets isDataRepeat, which also turns on the total checks after the loop.
        /// Tab 1 ends pink if any check failed and white otherwise.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

                SheetView sheetDetail = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetDetailInfo = ToKhaiInfo.SheetInfos[1];
                int st = 0;
                string errReqMessage = HTKKFile.GetMessage(sheetDetail, CellId_E19);
                string errMaST = HTKKFile.GetMessage(sheetDetail, CellId_E13);

                // rowBeginPhuLuc is the template start minus 1, the Cells[] index of the first
                // data row. arr is sized to the row template's cell count and reused across rows,
                // with slots 0, 1, 2 and 4 overwritten on each pass.
                HTKKCMCTableInfo tblDetailInfo = sheetDetailInfo.Tables[0];
                int rowBeginPhuLuc = tblDetailInfo.Location.DataLocationTemplateRowStart - 1;
                string[] arr = new string[tblDetailInfo.RowsInfo.Cells.Count];
                bool isDataRepeat = false;
                var sticCells = sheetDetailInfo.StaticCells;
                // Both static cells are found by path, and their template row and column indexes
                // take - 1 before they index Cells[].
                var cellCheckbox = sticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == "pathU29"; });
                var cellTongcong = sticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path == "PLuc_01_DK/tongCong";
                });


                //ct8
                for (int k = 0; k < tblDetailInfo.RowsValues.Count; k++)
                {
                    arr[0] = sheetDetail.Cells[rowBeginPhuLuc + k, idxPL1_ColD].Text;
                    arr[1] = sheetDetail.Cells[rowBeginPhuLuc + k, idxPL1_ColL].Text;
                    arr[2] = sheetDetail.Cells[rowBeginPhuLuc + k, idxPL1_ColU].Text;
                    arr[4] = sheetDetail.Cells[rowBeginPhuLuc + k, idxPL1_ColAL].Text;
                    bool isValidateRow = GeneralFunctions.HaveToValidateRow(tblDetailInfo.RowsInfo, arr);
                    if (isValidateRow)
                        isDataRepeat = true;

                    if (!isValidateRow)
                    {
                        HTKKFile.RemoveValidate(sheetDetail, rowBeginPhuLuc + k, idxPL1_ColD);
                        HTKKFile.RemoveValidate(sheetDetail, rowBeginPhuLuc + k, idxPL1_ColL);
                        continue;
                    }
                    else
                    {
                        //ct19
                        if (string.IsNullOrEmpty(arr[0]) && string.IsNullOrEmpty(arr[1]))
                        {
                            // A validated row with D and L both empty is accepted. Their marks and
                            // the pathU29 cell's background are cleared, and isDataRepeat stays
                            // set.
                            HTKKFile.RemoveValidate(sheetDetail, rowBeginPhuLuc + k, idxPL1_ColD);
                            HTKKFile.RemoveValidate(sheetDetail, rowBeginPhuLuc + k, idxPL1_ColL);
                            HTKKFile.RemoveValidateBackGround(sheetDetail, cellCheckbox.CellTemplate.RowIndex - 1, cellCheckbox.CellTemplate.ColIndex - 1);
                            continue;
                        }


                        // D must be filled and pass ValidateBase.CheckMaSoThue, and a failure
                        // there shows the E13 message. L must also be filled. Each cell is marked
                        // or cleared on its own, so both can be pink at once.
                        if (string.IsNullOrEmpty(arr[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetDetail, rowBeginPhuLuc + k, idxPL1_ColD, errReqMessage);
                            st = 2;
                        }
                        else if (!ValidateBase.CheckMaSoThue(arr[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetDetail, rowBeginPhuLuc + k, idxPL1_ColD, errMaST);
                            st = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sheetDetail, rowBeginPhuLuc + k, idxPL1_ColD);
                        if (string.IsNullOrEmpty(arr[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetDetail, rowBeginPhuLuc + k, idxPL1_ColL, errReqMessage);
                            st = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sheetDetail, rowBeginPhuLuc + k, idxPL1_ColL);
                    }

                }

                // After the loop, the pathU29 cell must hold exactly 100. The tongCong cell
                // rounded to 2 decimals must also equal K_19 rounded to 2. Both checks apply only
                // when at least one row was validated. Example: a tongCong of 1234.567 rounds to
                // 1234.57 and matches a K_19 of 1234.57.
                double valueCt4 = Convert.ToDouble(sheetDetail.Cells[cellCheckbox.CellTemplate.RowIndex - 1, cellCheckbox.CellTemplate.ColIndex - 1].Value);
                double valueTonCong = Math.Round(Convert.ToDouble(sheetDetail.Cells[cellTongcong.CellTemplate.RowIndex - 1, cellTongcong.CellTemplate.ColIndex - 1].Value), 2);
                double ct5 = Math.Round(Convert.ToDouble(sheetDetail.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Value), 2);

                if (valueCt4 != 100 && isDataRepeat)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetDetail, cellCheckbox.CellTemplate.RowIndex - 1, cellCheckbox.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetDetail, CellId_E28));
                    st = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetDetail, cellCheckbox.CellTemplate.RowIndex - 1, cellCheckbox.CellTemplate.ColIndex - 1);
                }
                if (valueTonCong != ct5 && isDataRepeat)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetDetail, cellTongcong.CellTemplate.RowIndex - 1, cellTongcong.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetDetail, CellId_E29));
                    st = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetDetail, cellTongcong.CellTemplate.RowIndex - 1, cellTongcong.CellTemplate.ColIndex - 1);
                }
                if (st == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (st == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
