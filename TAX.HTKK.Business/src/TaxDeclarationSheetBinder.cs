/*
 * Fills, recalculates and validates a two-sheet FarPoint Spread declaration form. AutoBindData_0
 * and AutoBindData_1 fill sheet 0 from HTKKPeriodInfo and HTKKCMCTTinChungInfo and format the
 * amount cells of both sheets. CellChange_0 and ButtonClick_0 react to edits on sheet 0: they
 * rewrite formulas, reformat after a currency change and keep the two signer checkboxes from both
 * being ticked. isValidDuLieuTK runs Validate_0 and Validate_1, then decides its result from the
 * tab colours they set. Cells are named by "COLUMN_ROW" strings that GeneralFunctions.ArrayCellId
 * turns into arrays used as [1] row and [0] column, and the currency code in BG61 decides format,
 * rounding digits and validation tolerance.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;


namespace TAX.HTKK.Business
{
    /// <summary>
    /// Every field holds a fixed cell coordinate and none is written after construction, so each
    /// call works only on the spread and info objects passed to it.
    /// </summary>
    public class TaxDeclarationSheetBinder
    {
        /// <summary>
        /// Address strings in the "COLUMN_ROW" form. The properties below parse them again on each
        /// read, while the int[] fields further down are parsed once per instance.
        /// </summary>
        string cellId_O30 = "O_30";
        string cellId_P30 = "P_30";
        string cellId_Q30 = "Q_30";
        /// <summary>
        /// S57 and AC57 are the two signer checkboxes. ButtonClick_0 clears one when the other is
        /// ticked, and Validate_0 requires exactly one to be ticked when an agent tax id is
        /// present.
        /// </summary>
        string cellId_ct20_donvi = "S_57";
        string cellId_ct20_daily = "AC_57";
        /// <summary>
        /// Callers index these as Cells[id[1], id[0]], so [1] is the row and [0] the column.
        /// </summary>
        int[] CellId_O30 { get { return GeneralFunctions.ArrayCellId(cellId_O30); } }
        int[] CellId_P30 { get { return GeneralFunctions.ArrayCellId(cellId_P30); } }
        int[] CellId_Q30 { get { return GeneralFunctions.ArrayCellId(cellId_Q30); } }
        /// <summary>
        /// X30 receives a code that matches whichever of O30, P30 or Q30 AutoBindData_0 ticks.
        /// </summary>
        int[] CellId_X30 { get { return GeneralFunctions.ArrayCellId("X_30"); } }
        /// <summary>
        /// AF2 must not be empty; Validate_0 marks it pink otherwise.
        /// </summary>
        int[] CellId_AF2 { get { return GeneralFunctions.ArrayCellId("AF_2"); } }

        int[] CellId_ct20_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); } }
        int[] CellId_ct20_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); } }

        /// <summary>
        /// AV cells holding formulas ct36 to ct49, which CellChange_0 rewrites. Their rows (75 to
        /// 88) are also the rows Validate_0 compares against column BG.
        /// </summary>
        int[] CellId_ct36 { get { return GeneralFunctions.ArrayCellId("AV_75"); } }
        int[] CellId_ct38 { get { return GeneralFunctions.ArrayCellId("AV_77"); } }
        int[] CellId_ct39 { get { return GeneralFunctions.ArrayCellId("AV_78"); } }
        int[] CellId_ct41 { get { return GeneralFunctions.ArrayCellId("AV_80"); } }
        int[] CellId_ct42 { get { return GeneralFunctions.ArrayCellId("AV_81"); } }
        int[] CellId_ct43 { get { return GeneralFunctions.ArrayCellId("AV_82"); } }
        int[] CellId_ct46 { get { return GeneralFunctions.ArrayCellId("AV_85"); } }
        int[] CellId_ct47 { get { return GeneralFunctions.ArrayCellId("AV_86"); } }
        int[] CellId_ct49 { get { return GeneralFunctions.ArrayCellId("AV_88"); } }
        /// <summary>
        /// H30 and I30 are filled from PeriodInfo only when MaQuyetToan is set.
        /// </summary>
        int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");


        /// <summary>
        /// O61 shows the currency name and is locked, and BG61 holds its code. The code text
        /// chooses the cell format, whether formulas round to 0 or 2 decimals, and the tolerance
        /// used in Validate_0.
        /// </summary>
        int[] CellId_LoaiTien = GeneralFunctions.ArrayCellId("O_61");
        int[] CellId_MaLoaiTien = GeneralFunctions.ArrayCellId("BG_61");

        string cellId_E13 = "E_13";
        string cellId_E19 = "E_19";
        string cellId_E25 = "E_25";

        /// <summary>
        /// Cells passed to HTKKFile.GetMessage to fetch the texts attached to pink marks.
        /// Validate_1 reads E13 and E19 at the same coordinates from sheet 1.
        /// </summary>
        int[] CellId_E13 = GeneralFunctions.ArrayCellId("E_13");
        int[] CellId_E19 = GeneralFunctions.ArrayCellId("E_19");
        int[] CellId_E25 = GeneralFunctions.ArrayCellId("E_25");
        int[] CellId_E32 = GeneralFunctions.ArrayCellId("E_32");
        int[] CellId_E33 = GeneralFunctions.ArrayCellId("E_33");
        int[] CellId_E34 = GeneralFunctions.ArrayCellId("E_34");
        int[] CellId_E35 = GeneralFunctions.ArrayCellId("E_35");
        int[] CellId_E36 = GeneralFunctions.ArrayCellId("E_36");
        int[] CellId_E37 = GeneralFunctions.ArrayCellId("E_37");
        int[] CellId_E38 = GeneralFunctions.ArrayCellId("E_38");
        int[] CellId_E39 = GeneralFunctions.ArrayCellId("E_39");
        int[] CellId_E40 = GeneralFunctions.ArrayCellId("E_40");

        /// <summary>
        /// Sets sheet 0's starting values: the account choice, the signer checkbox, the settlement
        /// name and code, and the currency. It then formats the AV amounts by currency code and
        /// finishes with SaveAllCellTypeOfSheet for sheet 0.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
             
                //Trường hợp nhiều DLYT
                if (PeriodInfo.TieuMucHachToanVal!=null)
                {
                    // Each of the three known values ticks one of O30, P30 or Q30 and writes its
                    // own code into X30. Any other value changes nothing, and boxes that are
                    // already ticked are not cleared.
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sheet.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheet.Cells[CellId_X30[1], CellId_X30[0]].Text = "3754";
                            break;
                        case "3":
                            sheet.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheet.Cells[CellId_X30[1], CellId_X30[0]].Text = "3953";
                            break;
                        case "2":
                            sheet.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sheet.Cells[CellId_X30[1], CellId_X30[0]].Text = "3803";
                            break;
                    }
                }
                // If the agent's tax id is missing, both signer checkboxes are reset to
                // unchecked.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    // With an agent tax id, AC57 is ticked by default. When
                    // sheetInfo.IsReadDataFile is set, the cell keeps its current value instead.
                    if (!sheetInfo.IsReadDataFile)
                        sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }

                //thông tin từ bất kỳ TH
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    // When MaQuyetToan is empty, H30 and I30 keep whatever they already hold.
                    sheet.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheet.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }

                // The code is written to BG61 before being read back below, so the format follows
                // PeriodInfo.DonViTinhMa as it is stored in the cell.
                sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;

                // These are the AV amount cells of sheet 0 whose format follows the currency. This
                // list must stay the same as the one in CellChange_0.
                string arrId = "AV_69###AV_70###AV_71###AV_72###AV_73###AV_74###AV_75###AV_77###AV_78###AV_80###AV_81###AV_82###AV_85###AV_86";
                string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // changFormatCell takes the ids as one string joined by "###".
                GeneralFunctions.changFormatCell(sheet, arrId, DonViTinh);
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                // Runs only after every cell above has been set and formatted.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);

            }
            catch (Exception ex)
            {
                // Any exception is logged under the method name and rethrown to the caller.
                Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Formats the amount columns of every data row on sheet 1 using the period's currency
        /// code. When SheetInfos[1] is null, nothing is formatted or saved.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetHC = winFpSpread.Sheets[0];
                SheetView sheet = winFpSpread.Sheets[1];                

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo != null)
                {
                    string arrId = "";

                    // Each table's rows start at its template row, one per entry of RowsValues.
                    // For template row 10 with two rows this adds
                    // "Y_10###AE_10###…###BC_10###Y_11###…###BC_11###". These ten columns must
                    // match the list CellChange_0 builds for sheet 1.
                    for (int i = 0; i < sheetInfo.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[i];
                        int tableRowTemplate = table.Location.DataLocationTemplateRowStart;
                        for (int j = 0; j < table.RowsValues.Count; j++)
                        {
                            arrId += "Y_" + (tableRowTemplate + j) + "###AE_" + (tableRowTemplate + j) + "###AJ_" + (tableRowTemplate + j) + "###AO_" + (tableRowTemplate + j) + "###AT_" + (tableRowTemplate + j) + "###AU_" + (tableRowTemplate + j) + "###AX_" + (tableRowTemplate + j) + "###AZ_" + (tableRowTemplate + j) + "###BA_" + (tableRowTemplate + j) + "###BC_" + (tableRowTemplate + j) + "###";
                        }
                    }
                    // Strips the trailing "###". If there are no tables or no rows, arrId is empty
                    // and no format is applied.
                    if (arrId.Length > 0)
                    {
                        arrId = arrId.Substring(0, arrId.Length - 3);
                        // This uses PeriodInfo.DonViTinhMa directly, whereas CellChange_0 formats
                        // sheet 1 with the text read from BG61.
                        string col = PeriodInfo.DonViTinhMa;
                        GeneralFunctions.changFormatCell(sheet, arrId, col);
                    }
                    

                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);

                }

            }
            catch (Exception ex)
            {
                Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #region Event Cell_Change
        /// <summary>
        /// Handles an edit on sheet 0 at iRow and iCol, which are compared with the ids plus one. A
        /// currency change reformats both sheets and rewrites all nine formulas, and an edit in
        /// column AV rewrites each formula whose trigger range includes iRow. The handlers are
        /// separate ifs, so an edit at AV77 rewrites ct39, ct41, ct42, ct43, ct46, ct47 and ct49.
        /// SaveAllCellTypeOfSheet for sheet 0 runs even when another sheet is active.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetIndex == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];



                    // Default formulas round to 2 decimals, and the VND branches below switch the
                    // ROUND ones to 0. Example for ct36: AV69 = 100 with AV70 to AV74 summing to
                    // 30 gives 70; if they sum to 120, the IF gives 0 instead of -20.
                    string ct36Formula = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                    string ct38Formula = "ROUND(AV75*AV76/100,2)";

                    string ct39Formula = "IF(AV75-AV77>0,AV75-AV77,0)";
                    string ct41Formula = "ROUND(AV78*AV79/100,2)";

                    // ct42 uses the fixed factor 1.5 rather than a rate cell: AV80 = 2345 gives
                    // 35.175, shown as 35.18, or 35 under VND.
                    string ct42Formula = "ROUND(AV80*1.5/100,2)";
                    string ct43Formula = "IF(AV80-AV81>0,AV80-AV81,0)";
                    string ct46Formula = "ROUND(AV82*AV83/100,2)";
                    string ct47Formula = "ROUND(AV82*AV84/100,2)";
                    string ct49Formula = "AV85-AV87";

                    // A change of currency reformats the amounts on both sheets and rewrites all
                    // formulas. Inside this block the VND branch rounds to 0 decimals, as the
                    // per-cell handlers do.
                    if (CellId_LoaiTien[1]+1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        // Same list as in AutoBindData_0. The code is read from BG61, not from the
                        // O61 cell that was edited.
                        string arrId = "AV_69###AV_70###AV_71###AV_72###AV_73###AV_74###AV_75###AV_77###AV_78###AV_80###AV_81###AV_82###AV_85###AV_86";
                        string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheet, arrId, DonViTinh);

                        if (DonViTinh == "VND")
                        {
                            
                            ct36Formula = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                            ct38Formula = "ROUND(AV75*AV76/100,0)";

                            ct39Formula = "IF(AV75-AV77>0,AV75-AV77,0)";
                            ct41Formula = "ROUND(AV78*AV79/100,0)";

                            ct42Formula = "ROUND(AV80*1.5/100,0)";
                            ct43Formula = "IF(AV80-AV81>0,AV80-AV81,0)";
                            ct46Formula = "ROUND(AV82*AV83/100,0)";
                            ct47Formula = "ROUND(AV82*AV84/100,0)";
                            ct49Formula = "AV85-AV87";

                        }

                        // Formulas are rewritten for every currency, so switching away from VND
                        // restores the 2-decimal versions.
                        sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct36Formula;

                        sheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = ct38Formula;
                        sheet.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = ct39Formula;

                        sheet.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = ct41Formula;
                        sheet.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = ct42Formula;
                        sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43Formula;

                        sheet.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = ct46Formula;
                        sheet.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = ct47Formula;
                        sheet.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = ct49Formula;
                        

                        // Sheet 1 is reformatted with the same ten columns and row walk as
                        // AutoBindData_1, but using the BG61 code.
                        SheetView sheet2 = winFpSpread.Sheets[1];
                        HTKKCMCSheetInfo sheetInfo2 = ToKhaiInfo.SheetInfos[1];
                        if (sheetInfo2 != null)
                        {
                            string arrIdSheet2 = "";

                            for (int i = 0; i < sheetInfo2.Tables.Count; i++)
                            {
                                HTKKCMCTableInfo table = sheetInfo2.Tables[i];
                                int tableRowTemplate = table.Location.DataLocationTemplateRowStart;
                                for (int j = 0; j < table.RowsValues.Count; j++)
                                {
                                    arrIdSheet2 += "Y_" + (tableRowTemplate + j) + "###AE_" + (tableRowTemplate + j) + "###AJ_" + (tableRowTemplate + j) + "###AO_" + (tableRowTemplate + j) + "###AT_" + (tableRowTemplate + j) + "###AU_" + (tableRowTemplate + j) + "###AX_" + (tableRowTemplate + j) + "###AZ_" + (tableRowTemplate + j) + "###BA_" + (tableRowTemplate + j) + "###BC_" + (tableRowTemplate + j) + "###";
                                }
                            }
                            // Drops the final "###". With no rows on sheet 1 the string is empty
                            // and no format is applied.
                            if (arrIdSheet2.Length > 0)
                            {
                                arrIdSheet2 = arrIdSheet2.Substring(0, arrIdSheet2.Length - 3);
                                GeneralFunctions.changFormatCell(sheet2, arrIdSheet2, DonViTinh);
                            }
                            GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                        }

                    }
                    // Edits in AV69 to AV74 feed ct36. For ct36 the VND text matches the default,
                    // so only the ROUND formulas actually differ by currency.
                    if (iRow >= 69 && iRow <= 74 && CellId_ct36[0] + 1 == iCol)
                    {
                        string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (DonViTinh == "VND")
                        {
                            ct36Formula = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                        }

                        sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct36Formula;
                    }
                    // Each range starts at 69 and ends at the formula's last input row. Example:
                    // AV75 = 1234.5 and AV76 = 10 give 123.45, or 123 under VND.
                    if (iRow >= 69 && iRow <= 76 && CellId_ct38[0] + 1 == iCol)
                    {
                        string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (DonViTinh == "VND")
                        {
                            ct38Formula = "ROUND(AV75*AV76/100,0)";
                        }

                        sheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = ct38Formula;
                    }
                    if (iRow >= 69 && iRow <= 77 && CellId_ct39[0] + 1 == iCol)
                    {
                        string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (DonViTinh == "VND")
                        {
                            ct39Formula = "IF(AV75-AV77>0,AV75-AV77,0)";
                        }

                        sheet.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = ct39Formula;
                    }
                    // ct41 rounds AV78 times the AV79 rate; rows up to 79 trigger it.
                    if (iRow >= 69 && iRow <= 79 && CellId_ct41[0] + 1 == iCol)
                    {
                        string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (DonViTinh == "VND")
                        {
                            ct41Formula = "ROUND(AV78*AV79/100,0)";
                        }

                        sheet.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = ct41Formula;
                    }
                    if (iRow >= 69 && iRow <= 80 && CellId_ct42[0] + 1 == iCol)
                    {
                        string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (DonViTinh == "VND")
                        {
                            ct42Formula = "ROUND(AV80*1.5/100,0)";
                        }

                        sheet.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = ct42Formula;
                    }
                    if (iRow >= 69 && iRow <= 81 && CellId_ct43[0] + 1 == iCol)
                    {
                        string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (DonViTinh == "VND")
                        {
                            ct43Formula = "IF(AV80-AV81>0,AV80-AV81,0)";
                        }

                        sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43Formula;
                    }
                    if (iRow >= 69 && iRow <= 83 && CellId_ct46[0] + 1 == iCol)
                    {
                        string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (DonViTinh == "VND")
                        {
                            ct46Formula = "ROUND(AV82*AV83/100,0)";
                        }

                        sheet.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = ct46Formula;
                    }
                    // ct47's inputs are AV82 and AV84, so row 83 is skipped and row 84 added. An
                    // edit at AV84 rewrites only ct47.
                    if ((iRow >= 69 && iRow <= 82 || iRow == 84) && CellId_ct47[0] + 1 == iCol)
                    {
                        string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (DonViTinh == "VND")
                        {
                            ct47Formula = "ROUND(AV82*AV84/100,0)";
                        }

                        sheet.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = ct47Formula;
                    }
                    // Row 87 is subtracted from AV85 in ct49. An edit at AV87 rewrites only ct49.
                    if ((iRow >= 69 && iRow <= 83 || iRow == 87) && CellId_ct49[0] + 1 == iCol)
                    {
                        string DonViTinh = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (DonViTinh == "VND")
                        {
                            ct49Formula = "AV85-AV87";
                        }

                        sheet.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = ct49Formula;
                    }

				}
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Event Button_Click
        /// <summary>
        /// Stops the checkboxes at S57 and AC57 from both being ticked: ticking one clears the
        /// other, while unticking leaves the other as it is. idxRow and idxCol are compared with
        /// the ids directly, without the +1 that CellChange_0 adds.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        // Convert.ToBoolean reads a null cell value as false, so an empty box
                        // counts as unticked.
                        bool value = Convert.ToBoolean(sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (value)
                            sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool value = Convert.ToBoolean(sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (value)
                            sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
                    }

                }
            }
            catch (Exception ex)
            {
                Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Event Validate Data
        /// <summary>
        /// Hàm kiểm tra dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Utilities.Entity.HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each Validate_ call sets its own tab's colour, and the check below reads those
                // colours, so these calls must run first. A null SheetInfos entry skips its check
                // and leaves that tab's colour unchanged.
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                // Pink on either tab returns false before levelWarning is applied. Entries applied
                // afterwards can still turn a tab pink without changing this call's result.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink) return false;

                foreach (KeyValuePair<int, int> k in levelWarning)
                {
                    // Keys are tab indices. Level 2 turns a tab pink unless it already is.
                    int sheetindex = k.Key;
                    int level = k.Value;
                    // Level 1 turns a tab yellow only if it is currently white; a tab already
                    // yellow or pink keeps its colour. Any other level resets it to white.
                    if (level == 2 && winFpSpread.TabStrip[sheetindex].BackColor != System.Drawing.Color.Pink) winFpSpread.TabStrip[sheetindex].BackColor = System.Drawing.Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheetindex].BackColor == System.Drawing.Color.White) winFpSpread.TabStrip[sheetindex].BackColor = System.Drawing.Color.Yellow;
                    else if (level != 1 && level != 2) winFpSpread.TabStrip[sheetindex].BackColor = System.Drawing.Color.White;
                }
                return true;
            }
            catch (Exception ex)
            {
                Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm kiểm tra lỗi sheet 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Clears and sets pink marks on sheet 0 for the signer boxes, the tax code at V49,
                // AF2, the AV amounts against BG, the BI flags and AN65 to AN68. The local
                // levelWarning gathers level 2 from some of these checks and sets tab 0's colour
                // at the end.
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // SheetInfos[1] is only tested for null; the BI flag checks run only when it
                // exists.
                HTKKCMCSheetInfo sheetInfo2 = ToKhaiInfo.SheetInfos[1];
                int levelWarning = 0;

                // Texts come from sheet cells: E19 for empty required cells, E25 for both boxes
                // ticked, E32 and E33 for amount mismatches (non-VND and VND), E13 for a bad tax
                // code, and E34 to E40 for the BI flags.
                string message100 = HTKKFile.GetMessage(sheet, CellId_E19);

                string ct024 = HTKKFile.GetMessage(sheet, CellId_E25);

                string ct33Kh2 = HTKKFile.GetMessage(sheet, CellId_E32);
                string ct34Kh2 = HTKKFile.GetMessage(sheet, CellId_E33);


                string messageMst = HTKKFile.GetMessage(sheet, CellId_E13);

                string ct4 = HTKKFile.GetMessage(sheet, CellId_E34);
                string ct5 = HTKKFile.GetMessage(sheet, CellId_E35);
                string ct6 = HTKKFile.GetMessage(sheet, CellId_E36);
                string ct7 = HTKKFile.GetMessage(sheet, CellId_E37);
                string ct8 = HTKKFile.GetMessage(sheet, CellId_E38);
                string ct9 = HTKKFile.GetMessage(sheet, CellId_E39);
                string ct10 = HTKKFile.GetMessage(sheet, CellId_E40);


                bool ct20_donvi = Convert.ToBoolean(sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool ct20_daily = Convert.ToBoolean(sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);

                // The checkbox rule applies only when isNullString reports an agent tax id. Both
                // ticked gets the E25 text, none ticked gets the E19 text, and exactly one ticked
                // clears both marks. Without an id, both marks are cleared whatever the boxes
                // hold.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (ct20_donvi && ct20_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], ct024, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], ct024, 0);
                        levelWarning = 2;
                    }
                    else if (!ct20_donvi && !ct20_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], message100, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], message100, 0);
                        levelWarning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                        HTKKFile.RemoveValidate(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                    HTKKFile.RemoveValidate(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                }

                int[] ArrId = GeneralFunctions.ArrayCellId("V_49");
                string mst = sheet.Cells[ArrId[1], ArrId[0]].Text;
                // The mark is cleared before the test, so a corrected or emptied V49 loses its old
                // mark. An empty value passes.
                HTKKFile.RemoveValidate(sheet, ArrId[1], ArrId[0]);
                if (!string.IsNullOrEmpty(mst))
                {
                    if (!ValidateBase.CheckMaSoThue(mst))
                    {                        
                        HTKKFile.SetNodeBackGroundPink(sheet, ArrId[1], ArrId[0], messageMst, 0);
                        levelWarning = 2;
                    }
                }
                //MÃ SỐ THUẾ CHUYỂN ĐẾN
                string mstCQT = sheet.Cells[CellId_AF2[1], CellId_AF2[0]].Text;
                HTKKFile.RemoveValidate(sheet, CellId_AF2[1], CellId_AF2[0]);
                // AF2 is required; an empty value gets the E19 text and level 2.
                if (string.IsNullOrEmpty(mstCQT))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_AF2[1], CellId_AF2[0], message100, 0);
                    levelWarning = 2;
                }

                //Kiểm tra excel
                string DonViTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // These are the rows of the ct36 to ct49 formula cells. Each AV value must lie
                // within a tolerance of the BG value in the same row.
                int[] idxRows = new int[] { 75, 77, 78, 80, 81, 82, 85, 86, 88 };
                for (int i = 0; i < idxRows.Length; i++)
                {
                    int[] cot = GeneralFunctions.ArrayCellId("AV_" + idxRows[i]);

                    int[] cotDonViTinh = GeneralFunctions.ArrayCellId("BG_" + idxRows[i]);
                    double donViTinh = ConvertHelpers.ConvertToDouble(sheet.Cells[cotDonViTinh[1], cotDonViTinh[0]].Value);
                    double giaTri = ConvertHelpers.ConvertToDouble(sheet.Cells[cot[1], cot[0]].Value);

                    double giaTriChenh = 0;
                    //Xóa hết mã lỗi
                    HTKKFile.RemoveValidateBackGround(sheet, cot[1], cot[0]);
                    if (DonViTien != "VND")
                    {
                        // The tolerance is 0.1 percent of |BG|, capped at 5 for non-VND and 100000
                        // for VND. Under VND, BG = 2,000,000 gives 2000, so AV must be between
                        // 1,998,000 and 2,002,000. Under another currency, BG = 10,000 gives 10,
                        // which is capped to 5.
                        giaTriChenh = Math.Abs(donViTinh) * 0.001 < 5 ? Math.Abs(donViTinh) * 0.001 : 5;
                    }
                    else
                    {
                        giaTriChenh = Math.Abs(donViTinh) * 0.001 < 100000 ? Math.Abs(donViTinh) * 0.001 : 100000;
                    }
                    // Only absolute values are compared, so AV = -100 against BG = 100 passes.
                    // With BG = 0 the tolerance is 0 and any nonzero AV is marked; a value exactly
                    // on a bound passes.
                    if (Math.Abs(giaTri) > Math.Abs(donViTinh) + giaTriChenh || Math.Abs(giaTri) < Math.Abs(donViTinh) - giaTriChenh)
                    {
                        if (DonViTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, cot[1], cot[0],ct33Kh2, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, cot[1], cot[0],ct34Kh2, 0);
                        }
                        levelWarning = 2;
                    }
                    if (sheetInfo2 != null)
                    {
                        // A BI cell whose text is "0" marks AV rows 77, 80, 85 and 86 with the E37
                        // to E40 texts; the other rows in the list get no such mark. These marks
                        // leave levelWarning unchanged, so they do not affect the tab colour.
                        int[] cotDiff = GeneralFunctions.ArrayCellId("BI_" + idxRows[i]);
                        string diff = sheet.Cells[cotDiff[1], cotDiff[0]].Text;
                        if (diff == "0")
                        {
                            if (idxRows[i] == 77)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, cot[1], cot[0],ct7, 0);
                            }
                            if (idxRows[i] == 80)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, cot[1], cot[0],ct8, 0);
                            }
                            if (idxRows[i] == 85)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, cot[1], cot[0],ct9, 0);
                            }
                            if (idxRows[i] == 86)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, cot[1], cot[0],ct10, 0);
                            }
                        }
                    }
                }
                if (sheetInfo2 != null)
                {
                    // Rows 70, 71 and 74 get the same BI test with the E34, E35 and E36 texts.
                    // Each mark is cleared first, and as in the loop above, levelWarning is left
                    // unchanged.
                    int[] cotDiffS = GeneralFunctions.ArrayCellId("BI_70");
                    int[] cot = GeneralFunctions.ArrayCellId("AV_70");
                    string diff = sheet.Cells[cotDiffS[1], cotDiffS[0]].Text;
                    HTKKFile.RemoveValidate(sheet, cot[1], cot[0]);
                    if (diff == "0")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cot[1], cot[0],ct4, 0);
                    }

                    cotDiffS = GeneralFunctions.ArrayCellId("BI_71");
                    cot = GeneralFunctions.ArrayCellId("AV_71");
                    diff = sheet.Cells[cotDiffS[1], cotDiffS[0]].Text;
                    HTKKFile.RemoveValidate(sheet, cot[1], cot[0]);
                    if (diff == "0")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cot[1], cot[0],ct5, 0);
                    }

                    cotDiffS = GeneralFunctions.ArrayCellId("BI_74");
                    cot = GeneralFunctions.ArrayCellId("AV_74");
                    diff = sheet.Cells[cotDiffS[1], cotDiffS[0]].Text;
                    HTKKFile.RemoveValidate(sheet, cot[1], cot[0]);
                    if (diff == "0")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cot[1], cot[0],ct6, 0);
                    }

                }

                // AN65 to AN68 are required; each empty one gets the E19 text and level 2.
                int[] idxRowsNT = new int[] { 65, 66, 67, 68 };
                for (int i = 0; i < idxRowsNT.Length; i++)
                {
                    int[] end = GeneralFunctions.ArrayCellId("AN_" + idxRowsNT[i]);
                    HTKKFile.RemoveValidate(sheet, end[1], end[0]);
                    string days = sheet.Cells[end[1], end[0]].Text;
                    if (string.IsNullOrEmpty(days))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, end[1], end[0], message100, 0);
                        levelWarning = 2;
                    }
                }


                // isValidDuLieuTK reads this colour to decide its result.
                if (levelWarning == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelWarning == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Hàm kiểm tra lỗi sheet 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet 1 reuses the E13 and E19 coordinates for its message texts and finishes by
                // setting tab 1's colour from the local levelWarning.
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                int levelWarning = 0;
                string message100 = HTKKFile.GetMessage(sheet, CellId_E19);
                string messageMst = HTKKFile.GetMessage(sheet, CellId_E13);

                // Requires SheetInfos[1] to have at least one table. isValidDuLieuTK only
                // guarantees that the entry is non-null.
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                int tableRowTemplate = table.Location.DataLocationTemplateRowStart-1;
                string[] mst2 = new string[table.RowsInfo.Cells.Count];

                if (levelWarning == 2) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (levelWarning == 1) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
