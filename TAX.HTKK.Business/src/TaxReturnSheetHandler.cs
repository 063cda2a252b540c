/*
 * Fills in, recalculates and validates a two-sheet FarPoint Spread form, where sheet index 0 pairs
 * with ToKhaiInfo.SheetInfos[0] and sheet index 1 with SheetInfos[1]. AutoBindData_0 sets the
 * first values. CellChange_0 and ButtonClick_0 then react to edits and clicks on sheet 0.
 * isValidDuLieuTK runs ValidateSheetOne and ValidateSheetTwo: these mark bad cells pink and colour
 * their own tab, and the method then reads those tab colours. The currency code shown in BG_68 is
 * shared state: it picks column BG or BH for formulas and expected values, sets the number format
 * and sets the tolerance used when comparing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class TaxReturnSheetHandler
    {
        /// <summary>
        /// Each getter passes a text cell id such as "O_30" through GeneralFunctions.ArrayCellId on
        /// every access. Callers use element 1 as the row and element 0 as the column of Cells[row,
        /// column], and compare both directly with zero-based indexes in ButtonClick_0.
        /// </summary>
        private int[] CellId_O30 {
            get { return GeneralFunctions.ArrayCellId(cellId_O30); }
        }
        private int[] CellId_P30 {
            get { return GeneralFunctions.ArrayCellId(cellId_P30); }
        }
        private int[] CellId_Q30 {
            get { return GeneralFunctions.ArrayCellId(cellId_Q30); }
        }
        private int[] CellId_X30 {
            get { return GeneralFunctions.ArrayCellId("X_30"); }
        }
        private int[] CellId_AF2 {
            get { return GeneralFunctions.ArrayCellId("V_41"); }
        }
        private int[] CellId_ct20_donvi {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); }
        }
        private int[] CellId_ct20_daily {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); }
        }
        private int[] CellId_ct37 {
            get { return GeneralFunctions.ArrayCellId("AV_84"); }
        }
        private int[] CellId_ct39 {
            get { return GeneralFunctions.ArrayCellId("AV_86"); }
        }
        private int[] CellId_ct40 {
            get { return GeneralFunctions.ArrayCellId("AV_87"); }
        }
        private int[] CellId_ct42 {
            get { return GeneralFunctions.ArrayCellId("AV_89"); }
        }
        private int[] CellId_ct45 {
            get { return GeneralFunctions.ArrayCellId("AV_92"); }
        }
        private int[] CellId_ct46 {
            get { return GeneralFunctions.ArrayCellId("AV_93"); }
        }
        private int[] CellId_ct47 {
            get { return GeneralFunctions.ArrayCellId("AV_95"); }
        }
        private int[] CellId_ct50 {
            get { return GeneralFunctions.ArrayCellId("AV_100"); }
        }
        private int[] CellId_ct52 {
            get { return GeneralFunctions.ArrayCellId("AV_102"); }
        }
        private int[] CellId_ct55 {
            get { return GeneralFunctions.ArrayCellId("AV_105"); }
        }
        private int[] CellId_ct56 {
            get { return GeneralFunctions.ArrayCellId("AV_106"); }
        }
        private int[] CellId_ct57 {
            get { return GeneralFunctions.ArrayCellId("AV_107"); }
        }
        private int[] CellId_ct59 {
            get { return GeneralFunctions.ArrayCellId("AV_109"); }
        }
        private int[] CellId_LoaiTien {
            get { return GeneralFunctions.ArrayCellId("P_68"); }
        }
        private int[] CellId_MaLoaiTien {
            get { return GeneralFunctions.ArrayCellId("BG_68"); }
        }
        private int[] CellId_E13 {
            get { return GeneralFunctions.ArrayCellId(cellId_E13); }
        }
        private int[] CellId_E19 {
            get { return GeneralFunctions.ArrayCellId(cellId_E19); }
        }
        private int[] CellId_E25 {
            get { return GeneralFunctions.ArrayCellId(cellId_E25); }
        }
        private int[] CellId_E32 {
            get { return GeneralFunctions.ArrayCellId("E_32"); }
        }
        private int[] CellId_E33 {
            get { return GeneralFunctions.ArrayCellId("E_33"); }
        }
        private int[] CellId_E36 {
            get { return GeneralFunctions.ArrayCellId("E_36"); }
        }
        /// <summary>
        /// These text ids feed the getters above. Changing one moves every read and write made
        /// through its getter.
        /// </summary>
        private string cellId_O30 = "O_30";
        private string cellId_P30 = "P_30";
        private string cellId_Q30 = "Q_30";
        /// <summary>
        /// Unlike the getters, these two arrays are converted once, when the handler is
        /// constructed.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");
        private string cellId_ct20_donvi = "Q_54";
        private string cellId_ct20_daily = "Y_54";
        private string cellId_E13 = "E_13";
        private string cellId_E19 = "E_19";
        private string cellId_E25 = "E_25";

        /// <summary>
        /// Sets the starting state of sheet 0: the choice cells O_30/P_30/Q_30 with a matching code
        /// in X_30, the two ct20 choice cells, the settlement name and code, the number format of
        /// the AV amounts and the lock on P_68. It ends by saving the cell types of sheet 0. Any
        /// exception is logged and then rethrown.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo) {
            try {
                SheetView sheet1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                // Only "1", "2" and "3" change the sheet. For example "3" ticks P_30 and writes
                // "3954" into X_30, while any other value, or null, leaves O_30, P_30, Q_30 and
                // X_30 untouched.
                if (PeriodInfo.TieuMucHachToanVal != null) {
                    switch (PeriodInfo.TieuMucHachToanVal) {
                        case "1":
                            sheet1.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheet1.Cells[CellId_X30[1], CellId_X30[0]].Text = "3753";
                            break;
                        case "3":
                            sheet1.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheet1.Cells[CellId_X30[1], CellId_X30[0]].Text = "3954";
                            break;
                        case "2":
                            sheet1.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sheet1.Cells[CellId_X30[1], CellId_X30[0]].Text = "3804";
                            break;
                    }
                }
                // Without an agent tax code, both choice cells are reset
                // through ChangeValueCell.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue)) {
                    GeneralFunctions.ChangeValueCell(sheet1, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet1, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                } else {
                    // When data was read from a file, the saved choice is kept. Only a fresh form
                    // gets Y_54 ticked by default.
                    if (!SheetInfo.IsReadDataFile) sheet1.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }
                //ten ma TH quyet toan
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan)) {
                    sheet1.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheet1.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
                // Cell ids are joined with "###". This list of AV cells is repeated word for word
                // in CellChange_0, so both places must be changed together. The format applied
                // depends on the currency code text read from BG_68 on the next line.
                string idListCell1 = "AV_77###AV_78###AV_79###AV_80###AV_81###AV_82###AV_83###AV_84###AV_86###AV_87###AV_89###AV_92###AV_93###AV_95###AV_96###AV_97###AV_98###AV_99###AV_100###AV_102###AV_105###AV_106###AV_107###AV_108###AV_109";
                string vndCCy1 = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheet1, idListCell1, vndCCy1);
                // Only when LoaiToKhai is "B" is the currency cell P_68 locked. For other values
                // its lock state is left unchanged.
                if (PeriodInfo.LoaiToKhai == "B") {
                    sheet1.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            } catch (Exception exc) {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// Handles an edit on sheet 0. A change to the currency cell P_68 reformats the AV amounts,
        /// resets all thirteen total formulas and reformats the amount columns of sheet 1. An edit
        /// in column AV resets only the totals whose listed row ranges contain the edited row.
        /// Sheet 0's cell types are saved at the end even when the active sheet is not 0.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol) {
            try {
                //Tu dong tinh chi tieu
                int iSheetActive = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                // When another sheet is active, no formula changes; only the save after this block
                // runs.
                if (iSheetActive == 0) {
                    SheetView sheet1 = winFpSpread.Sheets[0];
                    // Each total in AV takes its formula from column BG of the same row by
                    // default, and from column BH when the currency code is "VND". For example,
                    // AV_84 gets "BG84", or "BH84" for VND.
                    string strFormula84 = "BG84";
                    string strFormula86 = "BG86";
                    string strFormula87 = "BG87";
                    string strFormula89 = "BG89";
                    string strFormula92 = "BG92";
                    string strFormula93 = "BG93";
                    string strFormula95 = "BG95";
                    string strFormula100 = "BG100";
                    string strFormula102 = "BG102";
                    string strFormula105 = "BG105";
                    string strFormula106 = "BG106";
                    string strFormula107 = "BG107";
                    string strFormula109 = "BG109";
                    string idListCCy, vndCCy;
                    // iRow and iCol arrive one-based here, hence the +1 on the zero-based cell
                    // ids. ButtonClick_0, by contrast, compares zero-based indexes directly.
                    if (((CellId_LoaiTien[1] + 1) == iRow) && (CellId_LoaiTien[0] + 1) == iCol) {
                        idListCCy = "AV_77###AV_78###AV_79###AV_80###AV_81###AV_82###AV_83###AV_84###AV_86###AV_87###AV_89###AV_92###AV_93###AV_95###AV_96###AV_97###AV_98###AV_99###AV_100###AV_102###AV_105###AV_106###AV_107###AV_108###AV_109";
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheet1, idListCCy, vndCCy);
                        // The comparison is exact and case-sensitive, so only the text "VND"
                        // selects column BH.
                        if (vndCCy == "VND") {
                            strFormula84 = "BH84";
                            strFormula86 = "BH86";
                            strFormula87 = "BH87";
                            strFormula89 = "BH89";
                            strFormula92 = "BH92";
                            strFormula93 = "BH93";
                            strFormula95 = "BH95";
                            strFormula100 = "BH100";
                            strFormula102 = "BH102";
                            strFormula105 = "BH105";
                            strFormula106 = "BH106";
                            strFormula107 = "BH107";
                            strFormula109 = "BH109";
                        }
                        // The target cells AV_84 … AV_109 are the same thirteen rows held in
                        // arrayIndexCell in ValidateSheetOne, which later compares each AV value
                        // with its BG/BH value.
                        sheet1.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = strFormula84;
                        sheet1.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strFormula86;
                        sheet1.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = strFormula87;
                        sheet1.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = strFormula89;
                        sheet1.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = strFormula92;
                        sheet1.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = strFormula93;
                        sheet1.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = strFormula95;
                        sheet1.Cells[CellId_ct50[1], CellId_ct50[0]].Formula = strFormula100;
                        sheet1.Cells[CellId_ct52[1], CellId_ct52[0]].Formula = strFormula102;
                        sheet1.Cells[CellId_ct55[1], CellId_ct55[0]].Formula = strFormula105;
                        sheet1.Cells[CellId_ct56[1], CellId_ct56[0]].Formula = strFormula106;
                        sheet1.Cells[CellId_ct57[1], CellId_ct57[0]].Formula = strFormula107;
                        sheet1.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = strFormula109;

                        // SheetInfos[1] is checked for null, but Sheets[1] is read before that
                        // check.
                        SheetView sheetPL1vbb = winFpSpread.Sheets[1];
                        HTKKCMCSheetInfo SheetInfoRef = ToKhaiInfo.SheetInfos[1];
                        if (SheetInfoRef != null) {
                            string rowListDate = "";
                            for (int i = 0; i < SheetInfoRef.Tables.Count; i++) {
                                HTKKCMCTableInfo tableInfo = SheetInfoRef.Tables[i];
                                int templateRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                                for(int j = 0; j < tableInfo.RowsValues.Count; j++) { 
                                    // For each data row this adds ten cell ids in columns Y, AE,
                                    // AJ, AO, AT, AU, AX, AZ, BA and BC, all ending with "###".
                                    // For example, one table with template row 20 and two rows
                                    // gives "Y_20###…###BC_20###Y_21###…###BC_21###". When several
                                    // tables share template rows, their ids can repeat.
                                    rowListDate = rowListDate + "Y_" + (templateRowStart + j) + "###AE_" + (templateRowStart + j) + "###AJ_" + (templateRowStart + j) + "###AO_" + (templateRowStart + j) + "###AT_" + (templateRowStart + j) + "###AU_" + (templateRowStart + j)
                                       + "###AX_" + (templateRowStart + j) + "###AZ_" + (templateRowStart + j) + "###BA_" + (templateRowStart + j) + "###BC_" + (templateRowStart + j) + "###";
                                }

                            }
                            // This removes the trailing "###". With no rows the string stays
                            // empty, so the reformat is skipped, but sheet 1's cell types are
                            // still saved. Sheet 1 is formatted with sheet 0's currency code.
                            if (rowListDate.Length >= 3) {
                                rowListDate = rowListDate.Substring(0, rowListDate.Length - 3);
                                GeneralFunctions.changFormatCell(sheetPL1vbb, rowListDate, vndCCy);
                            }
                            GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                        }
                    }
                    // P_68 is not in column AV, so a currency change never also enters these range
                    // checks. The range checks are not chained with else, so one edit can reset
                    // several totals. For example, an edit at one-based row 80 in AV resets the
                    // formulas of ct37, ct39, ct40, ct42, ct45, ct46, ct57 and ct59.
                    if (iRow >= 77 && iRow <= 83 && (CellId_ct37[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula84 = "BH84";
                        sheet1.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = strFormula84;
                    }
                    if (iRow >= 77 && iRow <= 85 && (CellId_ct39[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula86 = "BH86";
                        sheet1.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strFormula86;
                    }
                    if (iRow >= 77 && iRow <= 86 && (CellId_ct40[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula87 = "BH87";
                        sheet1.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = strFormula87;
                    }
                    if (iRow >= 77 && iRow <= 88 && (CellId_ct42[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula89 = "BH89";
                        sheet1.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = strFormula89;
                    }
                    if (iRow >= 77 && iRow <= 90 && (CellId_ct45[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula92 = "BH92";
                        sheet1.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = strFormula92;
                    }
                    // For ct46 the range skips row 90 and adds row 91. The ranges for ct56 and
                    // ct57 below also have gaps and single extra rows, so each range must be
                    // edited as written.
                    if ((iRow >= 77 && iRow <= 89 || iRow == 91) && (CellId_ct46[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula93 = "BH93";
                        sheet1.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = strFormula93;
                    }
                    // For ct47 only rows 96–97 count, while the later totals start from row 95.
                    if (iRow >= 96 && iRow <= 97 && (CellId_ct47[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula95 = "BH95";
                        sheet1.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = strFormula95;
                    }
                    if (iRow >= 95 && iRow <= 99 && (CellId_ct50[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula100 = "BH100";
                        sheet1.Cells[CellId_ct50[1], CellId_ct50[0]].Formula = strFormula100;
                    }
                    if (iRow >= 95 && iRow <= 101 && (CellId_ct52[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula102 = "BH102";
                        sheet1.Cells[CellId_ct52[1], CellId_ct52[0]].Formula = strFormula102;
                    }
                    if (iRow >= 95 && iRow <= 103 && (CellId_ct55[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula105 = "BH105";
                        sheet1.Cells[CellId_ct55[1], CellId_ct55[0]].Formula = strFormula105;
                    }
                    if ((iRow >= 95 && iRow <= 102 || iRow == 104) && (CellId_ct56[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula106 = "BH106";
                        sheet1.Cells[CellId_ct56[1], CellId_ct56[0]].Formula = strFormula106;
                    }
                    // ct57 and ct59 span both the 77–90 and 95–103 blocks, plus single rows. ct59
                    // also reacts to rows 107 and 108.
                    if (((iRow >= 77 && iRow <= 90) || (iRow >= 95 && iRow <= 103) || iRow == 92 || iRow == 105) && (CellId_ct57[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula107 = "BH107";
                        sheet1.Cells[CellId_ct57[1], CellId_ct57[0]].Formula = strFormula107;
                    }
                    if (((iRow >= 77 && iRow <= 90) || (iRow >= 95 && iRow <= 103) || iRow == 92 || iRow == 105 || iRow == 107 || iRow == 108) && (CellId_ct59[0] + 1) == iCol) {
                        vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (vndCCy == "VND") strFormula109 = "BH109";
                        sheet1.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = strFormula109;
                    }
                }
                // This save runs on every call, after any formula change above.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            } catch (Exception exc) {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// Makes the two ct20 choice cells on sheet 0 exclusive. Ticking Y_54 clears Q_54, and
        /// ticking Q_54 clears Y_54. Unticking either one leaves the other unchanged. idxRow and
        /// idxCol are compared as zero-based indexes, with no +1 as in CellChange_0.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol) {
            try {
                if (winFpSpread.ActiveSheetIndex == 0) {
                    SheetView sheet1 = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0]) {
                        // Convert.ToBoolean reads the cell value after the click. A null value
                        // converts to false, so nothing else is cleared.
                        bool ct20_daily = Convert.ToBoolean(sheet1.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (ct20_daily) sheet1.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0]) {
                        bool ct20_donvi = Convert.ToBoolean(sheet1.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (ct20_donvi) sheet1.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
                    }
                }
            } catch (Exception exc) {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// Returns false when either tab is pink after both sheet validations have run. Otherwise
        /// it applies the levelWarning map, keyed by tab index, and returns true. The map is
        /// applied only on that path, and its colours do not change the result.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning) {
            try {
                if (ToKhaiInfo.SheetInfos[0] != null) ValidateSheetOne(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) ValidateSheetTwo(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // Both sheets are validated first. If either tab is then pink, the method returns
                // false.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink) return false;
                foreach (KeyValuePair<int, int> item in levelWarning) {
                    int _key = item.Key;
                    int _value = item.Value;
                    // A value of 2 turns the tab pink. A value of 1 turns it yellow only if the
                    // tab is currently white, so pink is never lowered to yellow. Any other value
                    // resets the tab to white.
                    if (_value == 2 && winFpSpread.TabStrip[_key].BackColor != Color.Pink) winFpSpread.TabStrip[_key].BackColor = Color.Pink;
                    else if (_value == 1 && winFpSpread.TabStrip[_key].BackColor == Color.White) winFpSpread.TabStrip[_key].BackColor = Color.Yellow;
                    else if (_value != 1 && _value != 2) winFpSpread.TabStrip[_key].BackColor = Color.White;
                }
                return true;
            } catch (Exception exc) {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// Checks sheet 0 and colours tab 0: pink when any check failed, white otherwise. Each
        /// check first clears its old mark, then marks the cell pink with a message read from a
        /// cell in column E. A cell that passes on a later run is therefore unmarked again.
        /// </summary>
        public void ValidateSheetOne(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo) {
            try {
                SheetView sheet1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                // Every failing check sets this to 2. No check here sets it to 1.
                int levelWarning = 0;
                string mes0068 = HTKKFile.GetMessage(sheet1, CellId_E19);
                string mes0070 = HTKKFile.GetMessage(sheet1, CellId_E25);
                string mes0113 = HTKKFile.GetMessage(sheet1, CellId_E32);
                string mes0114 = HTKKFile.GetMessage(sheet1, CellId_E33);
                string mes0071 = HTKKFile.GetMessage(sheet1, CellId_E13);
                //Validate nha cung cap dich vu ke toan
                bool ct20donVi =  Convert.ToBoolean(sheet1.Cells[CellId_ct20_donvi[1],CellId_ct20_donvi[0]].Value);
                bool ct20CaNhan = Convert.ToBoolean(sheet1.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                // When TTinChung.mstDLyThue is filled in, exactly one of Q_54 and Y_54 must be
                // ticked. Both ticked gives the E_25 message on both cells, and neither ticked
                // gives the E_19 message. Without the code, both cells are simply cleared.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue)) {
                    if (ct20donVi && ct20CaNhan) {
                        HTKKFile.SetNodeBackGroundPink(sheet1, CellId_ct20_daily[1], CellId_ct20_daily[0], mes0070, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet1, CellId_ct20_donvi[1], CellId_ct20_donvi[0], mes0070, 0);
                        levelWarning = 2;
                    } else if (!ct20donVi && !ct20CaNhan) {
                        HTKKFile.SetNodeBackGroundPink(sheet1, CellId_ct20_daily[1], CellId_ct20_daily[0], mes0068, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet1, CellId_ct20_donvi[1], CellId_ct20_donvi[0], mes0068, 0);
                        levelWarning = 2;
                    } else {
                        HTKKFile.RemoveValidate(sheet1, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                        HTKKFile.RemoveValidate(sheet1, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                    }
                } else {
                    HTKKFile.RemoveValidate(sheet1, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                    HTKKFile.RemoveValidate(sheet1, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                }
                //validate MST nha cung cap dich vu ke toan
                int[] cellCt43 = GeneralFunctions.ArrayCellId("V_43");
                string mstNccDvkt = sheet1.Cells[cellCt43[1], cellCt43[0]].Text;
                // The old mark is cleared before the check, so an empty V_43 passes and ends up
                // unmarked.
                HTKKFile.RemoveValidate(sheet1, cellCt43[1], cellCt43[0]);
                if (!string.IsNullOrEmpty(mstNccDvkt)) {
                    if (!ValidateBase.CheckMaSoThue(mstNccDvkt)) {
                        HTKKFile.SetNodeBackGroundPink(sheet1, cellCt43[1], cellCt43[0], mes0071, 0);
                        levelWarning = 2;
                    }
                }
                //Validate chi tieu doanh thu, chi phi
                string vndCCy = sheet1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
      
                // These are the same thirteen rows whose AV formulas CellChange_0 sets from BG or
                // BH. Here the AV value is compared with the BG/BH value of the same row.
                int[] arrayIndexCell = { 84, 86, 87, 89, 92, 93, 95, 100, 102, 105, 106, 107, 109 };
                int j = 0;
                for (; j < arrayIndexCell.Length; j++) {
                    int[] cellChiTieu = GeneralFunctions.ArrayCellId("AV_" + arrayIndexCell[j]);
                    int[] cellChiTieuByCCy = GeneralFunctions.ArrayCellId("BG_" + arrayIndexCell[j]);
                    if (vndCCy == "VND") {
                        cellChiTieuByCCy = GeneralFunctions.ArrayCellId("BH_" + arrayIndexCell[j]);
                    }

                    // The expected value is read from column BG, or from BH when the currency code
                    // is "VND". This is the same column pair that CellChange_0 uses for the
                    // formulas in AV.
                    double ctTK = ConvertHelpers.ConvertToDouble(sheet1.Cells[cellChiTieuByCCy[1], cellChiTieuByCCy[0]].Value);
                    double ctPhuLuc = ConvertHelpers.ConvertToDouble(sheet1.Cells[cellChiTieu[1], cellChiTieu[0]].Value);
                    double rate = 0;
                    HTKKFile.RemoveValidateBackGround(sheet1, cellChiTieu[1], cellChiTieu[0]);
                    if (vndCCy != "VND") {
                        // The allowed difference is 0.1% of |ctTK|, capped at 5 for non-VND and at
                        // 100000 for VND. For example, non-VND ctTK = 2000 gives 2, so AV may be
                        // 1998–2002, and ctTK = 10000 gives 10, capped to 5. VND ctTK =
                        // 500,000,000 gives 500,000, capped to 100,000. For ctTK = 0 the tolerance
                        // is 0.
                        rate = Math.Abs(ctTK) * 0.001 < 5.0 ? Math.Abs(ctTK) * 0.001 : 5.0;
                    } else {
                        rate = Math.Abs(ctTK) * 0.001 < 100000.0 ? Math.Abs(ctTK) * 0.001 : 100000.0;
                    }
                    // Absolute values are compared, so a sign difference alone does not fail. For
                    // example, ctTK = 2000 and ctPhuLuc = -2000 passes.
                    if (Math.Abs(ctPhuLuc) > Math.Abs(ctTK) + rate || Math.Abs(ctPhuLuc) < Math.Abs(ctTK) - rate) {
                        if (vndCCy != "VND") {
                            HTKKFile.SetNodeBackGroundPink(sheet1, cellChiTieu[1], cellChiTieu[0], mes0113, 0);
                        } else {
                            HTKKFile.SetNodeBackGroundPink(sheet1, cellChiTieu[1], cellChiTieu[0], mes0114, 0);
                        }
                        levelWarning = 2;
                    }
                }

                // AN_73 to AN_76 must not be empty. An empty cell gets the same E_19 message as
                // the ct20 check.
                int[] arrayIndexCellByCCy = { 73, 74, 75, 76 };
                j = 0;
                for (; j < arrayIndexCellByCCy.Length; j++) {
                    int[] cellChiTieuByCCy = GeneralFunctions.ArrayCellId("AN_" + arrayIndexCellByCCy[j]);
                    HTKKFile.RemoveValidate(sheet1, cellChiTieuByCCy[1], cellChiTieuByCCy[0]);
                    string ctByCCy = sheet1.Cells[cellChiTieuByCCy[1], cellChiTieuByCCy[0]].Text;
                    if (string.IsNullOrEmpty(ctByCCy)) {
                        HTKKFile.SetNodeBackGroundPink(sheet1, cellChiTieuByCCy[1], cellChiTieuByCCy[0], mes0068, 0);
                        levelWarning = 2;
                    }
                }
                // Tab 0's colour is what isValidDuLieuTK reads, so this assignment decides the
                // sheet-0 part of its result.
                if (levelWarning == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarning == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            } catch (Exception exc) {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// Checks the date in column D of each data row of the first table on sheet 1. Empty cells
        /// pass. Text that does not parse as dd/MM/yyyy gets message "0071", and a date later than
        /// now gets the message read from E_36. Tab 1 ends pink when any row failed, white
        /// otherwise.
        /// </summary>
        public void ValidateSheetTwo(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo) {
            try {
                SheetView sheet1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];
                if (SheetInfo == null) return;
                int levelWarning = 0;
                string mes0072 = HTKKFile.GetMessage(sheet1, CellId_E36);
                // Without tables, or when the tables list is null, no row is checked and tab 1 is
                // set to white.
                HTKKCMCTableInfo tbVanBan = SheetInfo != null && SheetInfo.Tables != null && SheetInfo.Tables.Count > 0 ? SheetInfo.Tables[0] : null;
                string mes0071 = HTKKFile.GetMessage("0071");
                if (tbVanBan != null) {
                    int templateRowStart = tbVanBan.Location.DataLocationTemplateRowStart - 1;//Dòng template không để giá trị vì nó là dòng tạo tham chiếu dòng mẫu trên HTKK
                    for (int i = 0; i < tbVanBan.RowsValues.Count; i++) {
                        // Row DataLocationTemplateRowStart - 1 + i as a zero-based index is the
                        // same row as the one-based "Y_" + (DataLocationTemplateRowStart + i) ids
                        // built in CellChange_0.
                        string strColDate = sheet1.Cells[templateRowStart + i, idxPL1_ColD].Text;
                        HTKKFile.RemoveValidate(sheet1, templateRowStart + i, idxPL1_ColD);
                        if (!string.IsNullOrEmpty(strColDate)) {
                            DateTime ngayKy;
                            if (!HTKKFormater.IsDateTime(strColDate, "dd/MM/yyyy", out ngayKy)) {
                                HTKKFile.SetNodeBackGroundPink(sheet1, templateRowStart + i, idxPL1_ColD, mes0071, 0);
                                levelWarning = 2;
                                continue;
                            }
                            // The date is compared with DateTime.Now, including the time of day. A
                            // date of today passes, because midnight is not later than now.
                            if (ngayKy.CompareTo(DateTime.Now) > 0) {
                                HTKKFile.SetNodeBackGroundPink(sheet1, templateRowStart + i, idxPL1_ColD, mes0072, 0);
                                levelWarning = 2;
                                continue;
                            }
                        }
                    }
                }
                if (levelWarning == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (levelWarning == 1) winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = Color.White;
            } catch (Exception exc) {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// Subtracts one from the index that HTKKFile.ColumnLettersToIndex gives for column D.
        /// ValidateSheetTwo uses the result directly as the column argument of Cells[row, column].
        /// </summary>
        private int idxPL1_ColD {
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }
    }
}
