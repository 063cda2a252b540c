/*
 * Fills, recalculates and checks a two-sheet FarPoint Spread tax form, where sheet 0 is the main
 * form and sheet 1 the detail sheet. AutoBindData_0 and AutoBindData_1 write period and shared
 * info into the sheets, apply the currency number format to the money cells, and then store cell
 * types through GeneralFunctions.SaveAllCellTypeOfSheet. CellChange_0 and ButtonClick_0 respond to
 * edits and clicks on sheet 0. A currency change rewrites the AV formulas and reformats both
 * sheets, while an edit in the AV column rewrites only the formulas that depend on it.
 * isValidDuLieuTK runs ValidateMainSheet and ValidateDetailSheet, which mark cells pink and colour
 * each sheet tab, and it then judges the result from the tab colours. Cell positions come from
 * GeneralFunctions.ArrayCellId, whose element 1 is used as the row and element 0 as the column.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Windows.Forms;
using FarPoint.Win;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using System.Drawing;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no state other than cell names and ids. Every method takes the spread and the form
    /// objects as arguments and works on them directly.
    /// </summary>
    public class TaxFormSheetBinder2
    {
        /// <summary>
        /// O30, P30 and Q30 are the three tick boxes for the budget sub-item choice.
        /// AutoBindData_0 ticks exactly one of them.
        /// </summary>
        private int[] CellId_O30
        {
            get
            {
                // Each read of these properties parses the cell name again through
                // GeneralFunctions.ArrayCellId. Callers index the result as [1] for the row and
                // [0] for the column.
                return GeneralFunctions.ArrayCellId(cellId_O30);
            }
        }
        private int[] CellId_P30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_P30);
            }
        }
        private int[] CellId_Q30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_Q30);
            }
        }
        private int[] CellId_X30
        {
            get
            {
                // X_30 receives the text code that AutoBindData_0 pairs with whichever of O30, P30
                // or Q30 it ticks.
                return GeneralFunctions.ArrayCellId("X_30");
            }
        }
        private int[] CellId_AF2
        {
            get
            {
                // AF_2 must not be empty. If it is, ValidateMainSheet marks it pink with the E_19
                // message and sets the tab pink.
                return GeneralFunctions.ArrayCellId("AF_2");
            }
        }
        /// <summary>
        /// The pair ct20_donvi and ct20_daily forms the filer-or-agent choice. ButtonClick_0
        /// keeps at most one of them ticked, and ValidateMainSheet requires exactly one when an
        /// agent tax ID is present.
        /// </summary>
        private int[] CellId_ct20_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct20_donvi);
            }
        }
        private int[] CellId_ct20_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct20_daily);
            }
        }
        /// <summary>
        /// The ct36 to ct49 ids point at the AV cells that receive the formulas in
        /// CellChange_0. Their row numbers must match the rows named inside those formula
        /// strings.
        /// </summary>
        private int[] CellId_ct36
        {
            get
            {
                // The ct number in each property name is not the AV row it points at. For example,
                // ct36 is AV_75, which holds the result computed from rows 69 to 74.
                return GeneralFunctions.ArrayCellId("AV_75");
            }
        }
        private int[] CellId_ct38
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_77");
            }
        }
        private int[] CellId_ct39
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_78");
            }
        }
        private int[] CellId_ct41
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_80");
            }
        }
        private int[] CellId_ct42
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_81");
            }
        }
        private int[] CellId_ct43
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_82");
            }
        }
        private int[] CellId_ct46
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_85");
            }
        }
        private int[] CellId_ct47
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_86");
            }
        }
        private int[] CellId_ct49
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_88");
            }
        }

        private int[] CellId_LoaiTien
        {
            get
            {
                // O_61 shows the currency name. CellChange_0 treats an edit at this cell as a
                // currency change by comparing its one-based iRow and iCol with these zero-based
                // ids plus one.
                return GeneralFunctions.ArrayCellId("O_61");
            }
        }

        private int[] CellId_MaLoaiTien
        {
            get
            {
                // BG_61 holds the currency code that drives formatting and rounding. The code
                // "VND" selects whole-number rounding in CellChange_0 and the larger tolerance cap
                // in ValidateMainSheet.
                return GeneralFunctions.ArrayCellId("BG_61");
            }
        }

        private int[] CellId_E13
        {
            get
            {
                // E_13, E_19 and E_25 are read through HTKKFile.GetMessage as message texts. E_13
                // is used for an invalid tax ID at V_49, E_19 for a missing entry or choice, and
                // E_25 for both filer and agent being ticked.
                return GeneralFunctions.ArrayCellId(cellId_E13);
            }
        }

        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E19);
            }
        }

        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E25);
            }
        }

        private int[] CellId_E32
        {
            get
            {
                // E_32 to E_40 supply the messages that ValidateMainSheet attaches to AV cells.
                // E_32 and E_33 cover an amount outside tolerance (non-VND and VND). E_34 to E_36
                // cover AV_70, AV_71 and AV_74, and E_37 to E_40 cover AV_77, AV_80, AV_85 and
                // AV_86.
                return GeneralFunctions.ArrayCellId("E_32");
            }
        }
        private int[] CellId_E33
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_33");
            }
        }
        private int[] CellId_E34
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_34");
            }
        }
        private int[] CellId_E35
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_35");
            }
        }
        private int[] CellId_E36
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_36");
            }
        }
        private int[] CellId_E37
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_37");
            }
        }
        private int[] CellId_E38
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_38");
            }
        }
        private int[] CellId_E39
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_39");
            }
        }
        private int[] CellId_E40
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_40");
            }
        }

        #region "Public function"

        /// <summary>
        /// Fills sheet 0 from PeriodInfo and TTinChung when the form is bound. The currency code
        /// must be in BG_61 before it is read back to format the AV money cells. Cell types are
        /// saved last so they reflect every change made here.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView RightNow_Sheet = winFpSpread.Sheets[0];
                // The SheetInfo of sheet 0 is needed only for its IsReadDataFile flag in the agent
                // section below.
                HTKKCMCSheetInfo RightNow_SheetInfo = ToKhaiInfo.SheetInfos[0];

                #region Thông tin loại tờ khai quyết toán
                // Only the values "1", "3" and "2" tick a box and set X_30. Any other value, or
                // null, leaves O30, P30, Q30 and X_30 untouched. Note that "3" maps to P30 and "2"
                // maps to Q30.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            RightNow_Sheet.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            RightNow_Sheet.Cells[CellId_X30[1], CellId_X30[0]].Text = "3754";
                            break;
                        case "3":
                            RightNow_Sheet.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            RightNow_Sheet.Cells[CellId_X30[1], CellId_X30[0]].Text = "3953";
                            break;
                        case "2":
                            RightNow_Sheet.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            RightNow_Sheet.Cells[CellId_X30[1], CellId_X30[0]].Text = "3803";
                            break;
                    }
                }
                #endregion

                #region Thông tin đại lý thuế
                // With no agent tax ID, both choice boxes are cleared. A
                // non-empty agent only pre-ticks the agent box for a new form, so a form read from
                // a data file keeps its saved choice.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(RightNow_Sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(RightNow_Sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    if (!RightNow_SheetInfo.IsReadDataFile)
                        RightNow_Sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }

                #endregion

                #region "Tên, mã thông tin tổ hợp quyết toán"
                // The name and code go to H_30 and I_30 only when MaQuyetToan is non-empty. An
                // empty code leaves both cells as they were.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    RightNow_Sheet.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    RightNow_Sheet.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
                #endregion


                #region // Thông tin loại tiền
                // The code is written here and read back from the cell a few lines below, so
                // formatting uses whatever text the cell holds after the write.
                RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                RightNow_Sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                RightNow_Sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;

                // This is the "###"-separated list of money cells on sheet 0 whose number format
                // follows the currency. The list must be kept the same as the copy in
                // CellChange_0.
                string setMaDataCol = "AV_69" + "###" + "AV_70" + "###" + "AV_71" + "###" + "AV_72" + "###" + "" +
                                                     "AV_73" + "###" + "AV_74" + "###" + "AV_75" + "###" + "AV_77" + "###" + "" +
                                                     "AV_78" + "###" + "AV_80" + "###" + "AV_81" + "###" + "AV_82" + "###" + "" +
                                                     "AV_85" + "###" + "AV_86";
                string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                // changFormatCell gets the list and the code. CellChange_0 applies the same list
                // with the code from BG_61 again whenever the currency cell is edited.
                GeneralFunctions.changFormatCell(RightNow_Sheet, setMaDataCol, maloai);
                // Thông tin loại tiền
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    RightNow_Sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                #endregion

                //Sau khi bindata -> luu kiểu cell vào ToKhaiInfo-> Phục vụ viecj ghi ra file
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and then passed on to the caller.
                // Writes already made to the sheet stay in place.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Applies the currency format to the data rows of sheet 1. Unlike AutoBindData_0, it takes
        /// the code straight from PeriodInfo.DonViTinhMa rather than from the BG_61 cell. It does
        /// nothing when SheetInfos[1] is null.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView RightNow_Sheet = winFpSpread.Sheets[0];
                FarPoint.Win.Spread.SheetView Sheet1 = winFpSpread.Sheets[1];
                // The SheetInfo of sheet 1 supplies the table layout, and Sheet1 is the view that
                // gets formatted.
                HTKKCMCSheetInfo RightNow_SheetInfo = ToKhaiInfo.SheetInfos[1];


                #region // Thông tin loại tiền
                if (RightNow_SheetInfo != null)
                {
                    string setMaDataCol = "";
                    // Tables are walked in list order and all their rows go into one list, so
                    // every table on sheet 1 is formatted in a single changFormatCell call.
                    for (int i = 0; i < RightNow_SheetInfo.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo theTable = RightNow_SheetInfo.Tables[i];
                        // Each table's data rows start at DataLocationTemplateRowStart and run for
                        // RowsValues.Count rows, and each row adds ten cells from Y to BC. For
                        // example, a table starting at row 20 with two rows adds Y_20 through
                        // BC_20, then Y_21 through BC_21, each id followed by "###".
                        int rowIdx = theTable.Location.DataLocationTemplateRowStart;
                        for (int j = 0; j < theTable.RowsValues.Count; j++)
                        {
                            setMaDataCol = setMaDataCol + "Y_" + (rowIdx + j) + "###" + "AE_" + (rowIdx + j) +
                                            "###" + "AJ_" + (rowIdx + j) + "###" + "AO_" + (rowIdx + j) +    
                                            "###" + "AT_" + (rowIdx + j) + "###" + "AU_" + (rowIdx + j) +    
                                            "###" + "AX_" + (rowIdx + j) + "###" + "AZ_" + (rowIdx + j) +    
                                            "###" + "BA_" + (rowIdx + j) + "###" + "BC_" + (rowIdx + j) + "###";
                        }
                    }
                    // Cuts the final "###". With no row in total the list is empty and is left as
                    // it is.
                    if (setMaDataCol.Length >= 3)
                        setMaDataCol = setMaDataCol.Substring(0, setMaDataCol.Length - 3);
                    string maloai = PeriodInfo.DonViTinhMa;
                    GeneralFunctions.changFormatCell(Sheet1, setMaDataCol, maloai);
                    // Cell types of sheet 1 are stored after formatting, so the saved types
                    // include the new format.
                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                }
                #endregion

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles an edit at a one-based iRow and iCol; only an edit while sheet 0 is active
        /// changes formulas. The row bounds tested below, such as 69 to 74, are the rows named in
        /// the matching formula strings.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idxSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo RightNow_SheetInfo = ToKhaiInfo.SheetInfos[0];
                if (idxSheet == 0)
                {
                    FarPoint.Win.Spread.SheetView RightNow_Sheet = winFpSpread.Sheets[0];

                    #region ///Kiểm tra công thức đối với cột đơn vị tính VND
                    // These defaults round to two decimals and are used for any code other than
                    // VND. For example, AV75 = 1234.567 and AV76 = 10 give ROUND(123.4567,2) =
                    // 123.46 in AV77, while under VND the same inputs give 123. ct36 is floored at
                    // zero: AV69 = 500 with AV70 to AV74 summing to 600 gives 0, not -100.
                    string ct36 = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                    string ct38 = "ROUND(AV75*AV76/100,2)";
                    string ct39 = "IF(AV75-AV77>0,AV75-AV77,0)";
                    string ct41 = "ROUND(AV78*AV79/100,2)";
                    string ct42 = "ROUND(AV80*1.5/100,2)";
                    string ct43 = "IF(AV80-AV81>0,AV80-AV81,0)";
                    string ct46 = "ROUND(AV82*AV83/100,2)";
                    string ct47 = "ROUND(AV82*AV84/100,2)";
                    string ct49 = "AV85-AV87";

                    // A change at the currency cell rewrites all nine formulas at once and
                    // reformats the money cells of both sheets with the new code, so amounts and
                    // rounding switch together.
                    if (((CellId_LoaiTien[1] + 1) == iRow && (CellId_LoaiTien[0] + 1) == iCol))
                    {
                        string setMaDataCol = "AV_69" + "###" + "AV_70" + "###" + "AV_71" + "###" + "AV_72" + "###" + "" +
                                                     "AV_73" + "###" + "AV_74" + "###" + "AV_75" + "###" + "AV_77" + "###" + "" +
                                                     "AV_78" + "###" + "AV_80" + "###" + "AV_81" + "###" + "AV_82" + "###" + "" +
                                                     "AV_85" + "###" + "AV_86";
                        // The new code is read from BG_61, not from the edited O_61 cell.
                        string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                        GeneralFunctions.changFormatCell(RightNow_Sheet, setMaDataCol, maloai);


                        // Only the ROUND formulas differ under VND, where they round to zero
                        // decimals. The IF and subtraction formulas have the same text for every
                        // currency.
                        if (maloai == "VND")
                        {
                            ct36 = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                            ct38 = "ROUND(AV75*AV76/100,0)";
                            ct39 = "IF(AV75-AV77>0,AV75-AV77,0)";
                            ct41 = "ROUND(AV78*AV79/100,0)";
                            ct42 = "ROUND(AV80*1.5/100,0)";
                            ct43 = "IF(AV80-AV81>0,AV80-AV81,0)";
                            ct46 = "ROUND(AV82*AV83/100,0)";
                            ct47 = "ROUND(AV82*AV84/100,0)";
                            ct49 = "AV85-AV87";
                        }



                        RightNow_Sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct36;
                        RightNow_Sheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = ct38;
                        RightNow_Sheet.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = ct39;
                        RightNow_Sheet.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = ct41;
                        RightNow_Sheet.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = ct42;
                        RightNow_Sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43;
                        RightNow_Sheet.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = ct46;
                        RightNow_Sheet.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = ct47;
                        RightNow_Sheet.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = ct49;



                        // Sheet 1 is reformatted with the code read from BG_61, using the same
                        // ten-column row list as AutoBindData_1, and its cell types are saved
                        // again.
                        FarPoint.Win.Spread.SheetView Sheet2 = winFpSpread.Sheets[1];
                        HTKKCMCSheetInfo Sheet2_SheetInfo = ToKhaiInfo.SheetInfos[1];
                        if (Sheet2_SheetInfo != null)
                        {
                            string setMaDataCol2 = "";
                            for (int i = 0; i < Sheet2_SheetInfo.Tables.Count; i++)
                            {
                                HTKKCMCTableInfo theTable = Sheet2_SheetInfo.Tables[i];
                                int rowIdx = theTable.Location.DataLocationTemplateRowStart;
                                for (int j = 0; j < theTable.RowsValues.Count; j++)
                                {
                                    setMaDataCol2 = setMaDataCol2 + "Y_" + (rowIdx + j) + "###" + "AE_" + (rowIdx + j) + 
                                                                    "###" + "AJ_" + (rowIdx + j) + "###" + "AO_" + (rowIdx + j) +
                                                                    "###" + "AT_" + (rowIdx + j) + "###" + "AU_" + (rowIdx + j) +
                                                                    "###" + "AX_" + (rowIdx + j) + "###" + "AZ_" + (rowIdx + j) +
                                                                    "###" + "BA_" + (rowIdx + j) + "###" + "BC_" + (rowIdx + j) + "###";
                                }
                            }
                            // With no row on sheet 1 the list is empty and is left as it is.
                            if (setMaDataCol2.Length >= 3)
                                setMaDataCol2 = setMaDataCol2.Substring(0, setMaDataCol2.Length - 3);
                            GeneralFunctions.changFormatCell(Sheet2, setMaDataCol2, maloai);
                            GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                        }
                    }

                    // An edit in the AV column rewrites only the formulas whose inputs may have
                    // changed. Each range runs from row 69 to the last input row of that formula.
                    // So editing AV76 rewrites ct38 in AV77, and editing AV70 rewrites all nine
                    // formulas.
                    if (iRow >= 69 && iRow <= 74 && CellId_ct36[0] + 1 == iCol)
                    {
                        // The currency code is read again inside each matching branch, so every
                        // rewrite uses the code the sheet holds at the time of the edit.
                        string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maloai == "VND")
                        {
                            ct36 = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                        }
                        RightNow_Sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct36;
                    }
                    if (iRow >= 69 && iRow <= 76 && CellId_ct38[0] + 1 == iCol)
                    {
                        string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maloai == "VND")
                        {
                            ct38 = "ROUND(AV75*AV76/100,0)";
                        }
                        RightNow_Sheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = ct38;
                    }
                    if (iRow >= 69 && iRow <= 77 && CellId_ct39[0] + 1 == iCol)
                    {
                        string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maloai == "VND")
                        {
                            ct39 = "IF(AV75-AV77>0,AV75-AV77,0)";
                        }
                        RightNow_Sheet.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = ct39;
                    }
                    if (iRow >= 69 && iRow <= 79 && CellId_ct41[0] + 1 == iCol)
                    {
                        string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maloai == "VND")
                        {
                            ct41 = "ROUND(AV78*AV79/100,0)";
                        }
                        RightNow_Sheet.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = ct41;
                    }
                    if (iRow >= 69 && iRow <= 80 && CellId_ct42[0] + 1 == iCol)
                    {
                        string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maloai == "VND")
                        {
                            ct42 = "ROUND(AV80*1.5/100,0)";
                        }
                        RightNow_Sheet.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = ct42;
                    }
                    if (iRow >= 69 && iRow <= 81 && CellId_ct43[0] + 1 == iCol)
                    {
                        string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maloai == "VND")
                        {
                            ct43 = "IF(AV80-AV81>0,AV80-AV81,0)";
                        }
                        RightNow_Sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43;
                    }
                    if (iRow >= 69 && iRow <= 83 && CellId_ct46[0] + 1 == iCol)
                    {
                        string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maloai == "VND")
                        {
                            ct46 = "ROUND(AV82*AV83/100,0)";
                        }
                        RightNow_Sheet.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = ct46;
                    }
                    // This range skips row 83 and adds row 84, and the formula written reads AV82
                    // and AV84.
                    if ((iRow >= 69 && iRow <= 82 || iRow == 84) && CellId_ct47[0] + 1 == iCol)
                    {
                        string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maloai == "VND")
                        {
                            ct47 = "ROUND(AV82*AV84/100,0)";
                        }
                        RightNow_Sheet.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = ct47;
                    }
                    // Rows 69 to 83 and row 87 trigger ct49, which subtracts AV87 from AV85. Rows
                    // 84 to 86 do not trigger it.
                    if ((iRow >= 69 && iRow <= 83 || iRow == 87) && CellId_ct49[0] + 1 == iCol)
                    {
                        string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maloai == "VND")
                        {
                            ct49 = "AV85-AV87";
                        }
                        RightNow_Sheet.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = ct49;
                    }
                    #endregion
                }
                // Runs on every call, whichever sheet is active, so the stored cell types of sheet
                // 0 follow each edit.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Row and column here are zero-based, unlike in CellChange_0. Ticking one box of the
        /// filer-or-agent pair clears the other. Unticking one leaves the other as it is, so both
        /// may end up clear.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {

                    FarPoint.Win.Spread.SheetView RightNow_Sheet = winFpSpread.Sheets[0];
                    #region Ấn chọn đơn vị hoặc đại lý thuế
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        // Convert.ToBoolean returns false for a null Value, so a box that was
                        // never touched counts as clear.
                        bool ischecked = Convert.ToBoolean(RightNow_Sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (ischecked) RightNow_Sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        // The same rule applies in the other direction: ticking the filer box
                        // clears the agent box. The returns keep a click from passing through both
                        // checks.
                        bool ischecked = Convert.ToBoolean(RightNow_Sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (ischecked) RightNow_Sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
                    }
                    #endregion

                }

            }

            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns false when either sheet's tab is pink after the two validators run, and true
        /// otherwise. Each validator runs only when its SheetInfo is present, so a sheet without
        /// one keeps its earlier tab colour. The levelWarning colours are applied after that test.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheet 0 is validated before sheet 1, and each validator sets only its own tab
                // colour.
                if (ToKhaiInfo.SheetInfos[0] != null) ValidateMainSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) ValidateDetailSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                // TabStrip indexes 0 and 1 are read directly, so the spread must have at least two
                // sheets here.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                foreach (var item in levelWarning)
                {
                    int sheetIndex = item.Key;
                    int level = item.Value;

                    // A level 2 entry turns the tab pink. A level 1 entry turns it yellow only
                    // when it is white; a yellow tab stays yellow. Every other level sets it to
                    // white. Pink set here does not change the value
                    // returned.
                    if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
        #region data validate
        #region ValidateMainSheet
        /// <summary>
        /// Checks sheet 0 in a fixed order: the filer-or-agent pair, the tax ID at V_49, the code
        /// at AF_2, the AV totals against the BG column, the BI flags, and the required AN cells.
        /// Each check clears its own marks before testing, so a corrected cell loses its pink on
        /// the next run.
        /// </summary>
        public void ValidateMainSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView RightNow_Sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo RightNow_SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCSheetInfo Sheet1_SheetInfo = ToKhaiInfo.SheetInfos[1];

                int warningLevel = 0;//0 -> no warning, 1 ->yellow, 2->red

                // Message texts come from the E cells of sheet 0 and are read again on every call.
                string messErr = HTKKFile.GetMessage(RightNow_Sheet, CellId_E19);
                string messErr_Sau = HTKKFile.GetMessage(RightNow_Sheet, CellId_E25);
                string messErr_ZZ = HTKKFile.GetMessage(RightNow_Sheet, CellId_E32);
                string messErr_vnd = HTKKFile.GetMessage(RightNow_Sheet, CellId_E33);
                string messErr_Mst = HTKKFile.GetMessage(RightNow_Sheet, CellId_E13);
                string messErr_ct71 = HTKKFile.GetMessage(RightNow_Sheet, CellId_E34);
                string messErr_ct72 = HTKKFile.GetMessage(RightNow_Sheet, CellId_E35);
                string messErr_ct75 = HTKKFile.GetMessage(RightNow_Sheet, CellId_E36);
                string messErr_ct77 = HTKKFile.GetMessage(RightNow_Sheet, CellId_E37);
                string messErr_ct80 = HTKKFile.GetMessage(RightNow_Sheet, CellId_E38);
                string messErr_ct85 = HTKKFile.GetMessage(RightNow_Sheet, CellId_E39);
                string messErr_ct86 = HTKKFile.GetMessage(RightNow_Sheet, CellId_E40);

                #region kiểm tra chọn đơn vị hoặc đại lý thuế
                // Unset boxes read as false through Convert.ToBoolean, so an empty pair counts as
                // no choice.
                bool ischeckeds = Convert.ToBoolean(RightNow_Sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);//kiểm tra cell này có được chọn
                bool ischecked = Convert.ToBoolean(RightNow_Sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);//kiểm tra cell này có được chọn

                // With an agent ID present, having both boxes ticked gets the E_25 message and
                // having neither ticked gets E_19, each marking both cells. Exactly one ticked box
                // clears the marks. Without an agent ID the pair is never an error.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (ischeckeds == true && ischecked == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], messErr_Sau, 0);
                        HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], messErr_Sau, 0);
                        warningLevel = 2;
                    }
                    else
                        if (ischeckeds == false && ischecked == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], messErr, 0);
                            HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], messErr, 0);
                            warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(RightNow_Sheet, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                            HTKKFile.RemoveValidate(RightNow_Sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                        }
                }
                else
                {
                    HTKKFile.RemoveValidate(RightNow_Sheet, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                    HTKKFile.RemoveValidate(RightNow_Sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                }
                #endregion



                #region Kiểm tra đối với cột mã số thuế của người nộp thuế
                // V_49 has its mark cleared first and is checked only when filled, so an empty
                // V_49 is accepted.
                var CellMst = GeneralFunctions.ArrayCellId("V_49");

                string mst = RightNow_Sheet.Cells[CellMst[1], CellMst[0]].Text;
                HTKKFile.RemoveValidate(RightNow_Sheet, CellMst[1], CellMst[0]);
                if (!string.IsNullOrEmpty(mst))
                {
                    if (!ValidateBase.CheckMaSoThue(mst))
                    {
                        // ValidateBase.CheckMaSoThue decides whether the ID is valid. A failure
                        // marks V_49 with the E_13 message and makes the tab pink.
                        HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, CellMst[1], CellMst[0], messErr_Mst, 0);
                        warningLevel = 2;
                    }
                }
                #endregion


                #region Validate phần mã tổ hợp quyết toán
                string MaThQt = RightNow_Sheet.Cells[CellId_AF2[1], CellId_AF2[0]].Text;
                HTKKFile.RemoveValidate(RightNow_Sheet, CellId_AF2[1], CellId_AF2[0]);
                if (string.IsNullOrEmpty(MaThQt))
                {
                    HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, CellId_AF2[1], CellId_AF2[0], messErr, 0);
                    warningLevel = 2;
                }
                #endregion

                #region Validate phần Giá trị có kiểm tra theo đơn vị tính VND
                string maloai = RightNow_Sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Each listed row compares the AV amount with the BG amount on the same row, for
                // example AV_75 against BG_75.
                int[] cellV = { 75, 77, 78, 80, 81, 82, 85, 86, 88 };//Danh sách các cell phải kiểm tra
                for (int c = 0; c < cellV.Length; c++)//Kiểm tra tất cả các điều kiện  
                {
                    int[] cot = GeneralFunctions.ArrayCellId("AV_" + cellV[c]);
                    int[] otherCurrent = GeneralFunctions.ArrayCellId("BG_" + cellV[c]);

                    double ProposedAmt = ConvertHelpers.ConvertToDouble(RightNow_Sheet.Cells[otherCurrent[1], otherCurrent[0]].Value);
                    double AvailableAmt = ConvertHelpers.ConvertToDouble(RightNow_Sheet.Cells[cot[1], cot[0]].Value);
                    double diff = 0;

                    // The background mark is cleared first, so a row that now matches loses its
                    // pink.
                    HTKKFile.RemoveValidateBackGround(RightNow_Sheet, cot[1], cot[0]);

                    if (maloai != "VND")//Lấy sai số là 0.1%
                    {
                        // The tolerance is 0.1 percent of the BG amount, capped at 5 for codes
                        // other than VND. For example, BG = 2000 gives 2, so AV from 1998 to 2002
                        // passes. BG = 10000 gives 10, which is capped to 5.
                        diff = Math.Abs(ProposedAmt) * 0.001 < 5 ? Math.Abs(ProposedAmt) * 0.001 : 5;
                    }
                    else
                    {
                        // Under VND the cap is 100000. BG = 50000000 gives 50000, while BG =
                        // 500000000 gives 500000, which is capped to 100000.
                        diff = Math.Abs(ProposedAmt) * 0.001 < 100000 ? Math.Abs(ProposedAmt) * 0.001 : 100000;
                    }
                    // Only absolute values are compared, so AV = -2000 against BG = 2000 passes. A
                    // zero BG gives zero tolerance, so AV must then be zero too.
                    if (Math.Abs(AvailableAmt) > Math.Abs(ProposedAmt) + diff || Math.Abs(AvailableAmt) < Math.Abs(ProposedAmt) - diff)
                    {
                        if (maloai != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, cot[1], cot[0], messErr_ZZ, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, cot[1], cot[0], messErr_vnd, 0);
                        }
                        warningLevel = 2;
                    }
                    #region các cột BBB
                    // When sheet 1 exists, a BI cell whose text is "0" on row 77, 80, 85 or 86
                    // marks that row's AV cell with its own message from E_37 to E_40. These marks
                    // leave warningLevel unchanged, so on their own they do not turn the tab pink.
                    if (Sheet1_SheetInfo != null)
                    {
                        int[] cot1 = GeneralFunctions.ArrayCellId("BI_" + cellV[c]);
                        if (RightNow_Sheet.Cells[cot1[1], cot1[0]].Text == "0")
                        {
                            if (cellV[c] == 77)
                            {
                                HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, cot[1], cot[0], messErr_ct77, 0);
                            }
                            if (cellV[c] == 80)
                            {
                                HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, cot[1], cot[0], messErr_ct80, 0);
                            }
                            if (cellV[c] == 85)
                            {
                                HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, cot[1], cot[0], messErr_ct85, 0);
                            }
                            if (cellV[c] == 86)
                            {
                                HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, cot[1], cot[0], messErr_ct86, 0);
                            }
                        }

                    }
                    #endregion

                }
                #endregion

                #region Phần BBB trên bảng tình hình thực hiện theo dự án hoặc hợp đồng
                // AV_70, AV_71 and AV_74 get the same BI "0" test with the E_34 to E_36 messages.
                // Their marks are cleared first and, as above, leave warningLevel unchanged.
                if (Sheet1_SheetInfo != null)
                {
                    int[] cot2 = GeneralFunctions.ArrayCellId("BI_70");
                    int[] cot1 = GeneralFunctions.ArrayCellId("AV_70");
                    string clk2 = RightNow_Sheet.Cells[cot2[1], cot2[0]].Text;
                    HTKKFile.RemoveValidate(RightNow_Sheet, cot1[1], cot1[0]);
                    if (clk2 == "0")
                    {
                        HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, cot1[1], cot1[0], messErr_ct71, 0);
                    }

                    cot2 = GeneralFunctions.ArrayCellId("BI_71");
                    cot1 = GeneralFunctions.ArrayCellId("AV_71");
                    clk2 = RightNow_Sheet.Cells[cot2[1], cot2[0]].Text;
                    HTKKFile.RemoveValidate(RightNow_Sheet, cot1[1], cot1[0]);
                    if (clk2 == "0")
                    {
                        HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, cot1[1], cot1[0], messErr_ct72, 0);
                    }

                    cot2 = GeneralFunctions.ArrayCellId("BI_74");
                    cot1 = GeneralFunctions.ArrayCellId("AV_74");
                    clk2 = RightNow_Sheet.Cells[cot2[1], cot2[0]].Text;
                    HTKKFile.RemoveValidate(RightNow_Sheet, cot1[1], cot1[0]);
                    if (clk2 == "0")
                    {
                        HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, cot1[1], cot1[0], messErr_ct75, 0);
                    }
                }
                #endregion

                #region Phần 3. 
                // AN_65 to AN_68 must all be filled. Each empty one is marked with the E_19
                // message and makes the tab pink.
                int[] dic = {65,66,67,68};//Danh sách các ô bắt buộc nhập
                for (int c = 0; c < dic.Length; c++)//Kiểm tra tất cả các điều kiện  
                {
                    int[] cot = GeneralFunctions.ArrayCellId("AN_" + dic[c]);
                    HTKKFile.RemoveValidate(RightNow_Sheet, cot[1], cot[0]);
                    string clk = RightNow_Sheet.Cells[cot[1], cot[0]].Text;
                    if (string.IsNullOrEmpty(clk))
                    {
                        HTKKFile.SetNodeBackGroundPink(RightNow_Sheet, cot[1], cot[0], messErr, 0);
                        warningLevel = 2;
                    }

                }
                #endregion
                // isValidDuLieuTK reads the tab colour set here to decide its result.
                if (warningLevel == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warningLevel == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }

            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region ValidateDetailSheet
        /// <summary>
        /// Checks sheet 1, reading its messages from the E cells of sheet 1 rather than sheet 0. It
        /// marks no cell and warningLevel stays 0, so it always ends by setting tab 1 to white.
        /// Tables[0] must exist; otherwise the error is logged and passed on.
        /// </summary>
        public void ValidateDetailSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView RightNow_Sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo RightNow_SheetInfo = ToKhaiInfo.SheetInfos[1];

                int warningLevel = 0;//0 -> no warning, 1 ->yellow, 2->red
                string messErr = HTKKFile.GetMessage(RightNow_Sheet, CellId_E19);
                string messErr_Mst = HTKKFile.GetMessage(RightNow_Sheet, CellId_E13);
                #region Phần i

                // Only the first table of sheet 1 is read. rowStart is one less than its template
                // start row, and cotBB has one slot per cell of the row layout.
                HTKKCMCTableInfo theTable = RightNow_SheetInfo.Tables[0];
                int rowStart = theTable.Location.DataLocationTemplateRowStart - 1;
                string[] cotBB = new string[theTable.RowsInfo.Cells.Count];
                #endregion

                if (warningLevel == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (warningLevel == 1) winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// These are the cell names for the tick boxes and message cells. The CellId properties
        /// above turn them into ids on each read.
        /// </summary>
        private string cellId_O30 = "O_30";
        private string cellId_P30 = "P_30";
        private string cellId_Q30 = "Q_30";
        /// <summary>
        /// S_57 and AC_57 form the filer-or-agent pair that ButtonClick_0 and ValidateMainSheet
        /// compare against.
        /// </summary>
        private string cellId_ct20_donvi = "S_57";
        private string cellId_ct20_daily = "AC_57";
        /// <summary>
        /// Unlike the string fields, these two ids are parsed once when the instance is created.
        /// AutoBindData_0 writes the name to H_30 and the code to I_30.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");
        private string cellId_E13 = "E_13";
        private string cellId_E19 = "E_19";
        private string cellId_E25 = "E_25";
    }
}
