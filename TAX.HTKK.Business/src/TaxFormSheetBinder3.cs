/*
 * Sets up, recalculates and checks the first sheet of a tax form shown in a FarPoint spreadsheet,
 * with every cell named by a letter-and-row id such as "AV_77". AutoBindData_0 fills the sheet
 * when it is loaded: a category checkbox and a code pair chosen from the period, the two filer
 * checkboxes, the currency format, and a lock on the currency cell. CellChange_0 rewrites the
 * derived-amount formulas when the currency or an input amount changes, and ButtonClick_0 keeps
 * the two filer checkboxes exclusive. Validate_0 marks bad cells pink and colours the first tab,
 * and isValidDuLieuTK runs it and turns the tab colours into a pass or fail result. Both loading
 * and editing end by calling SaveAllCellTypeOfSheet on sheet 0.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

using FarPoint.Win.Spread;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state beyond the constant cell ids below, so one instance can serve any number of
    /// calls. Each public method is given the spreadsheet and the form's info objects and works on
    /// sheet 0 and SheetInfos[0].
    /// </summary>
    public class TaxFormSheetBinder3
    {
        /// <summary>
        /// Each CellId_ property turns a cell id string into an index pair through ArrayCellId,
        /// computed again on every read. Every caller uses element [1] as the row and element [0]
        /// as the column of sheet.Cells, so a new property must follow the same order.
        /// </summary>
        string cellId_O30 = "O_30";
        private int[] CellId_O30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O30); }
        }
        string cellId_P30 = "P_30";
        private int[] CellId_P30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_P30); }
        }
        string cellId_Q30 = "Q_30";
        private int[] CellId_Q30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_Q30); }
        }
        string cellId_O35 = "O_35";
        private int[] CellId_O35
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O35); }
        }
        string cellId_P35 = "P_35";
        private int[] CellId_P35
        {
            get { return GeneralFunctions.ArrayCellId(cellId_P35); }
        }
        string cellId_Q35 = "Q_35";
        private int[] CellId_Q35
        {
            get { return GeneralFunctions.ArrayCellId(cellId_Q35); }
        }
        /// <summary>
        /// Y30 and Z30 always receive the same code text in AutoBindData_0.
        /// </summary>
        private int[] CellId_Y30
        {
            get { return GeneralFunctions.ArrayCellId("Y_30"); }
        }
        private int[] CellId_Z30
        {
            get { return GeneralFunctions.ArrayCellId("Z_30"); }
        }
        /// <summary>
        /// The unit (S57) and agent (AC57) checkboxes, which are set on load, kept exclusive in
        /// ButtonClick_0 and checked as a pair in Validate_0.
        /// </summary>
        string cellId_ct20_donvi = "S_57";
        private int[] CellId_ct20_donvi
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); }
        }
        string cellId_ct20_daily = "AC_57";
        private int[] CellId_ct20_daily
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); }
        }
        /// <summary>
        /// Targets of the ten formulas in CellChange_0, all in column AV. The same rows (77, 79,
        /// 80, 82, 85, 86, 94, 96, 99, 100) are compared against column BG in Validate_0.
        /// </summary>
        private int[] CellId_ct40
        {
            get { return GeneralFunctions.ArrayCellId("AV_77"); }
        }
        private int[] CellId_ct42
        {
            get { return GeneralFunctions.ArrayCellId("AV_79"); }
        }
        private int[] CellId_ct43
        {
            get { return GeneralFunctions.ArrayCellId("AV_80"); }
        }
        private int[] CellId_ct45
        {
            get { return GeneralFunctions.ArrayCellId("AV_82"); }
        }
        private int[] CellId_ct48
        {
            get { return GeneralFunctions.ArrayCellId("AV_85"); }
        }
        private int[] CellId_ct49
        {
            get { return GeneralFunctions.ArrayCellId("AV_86"); }
        }
        private int[] CellId_ct54
        {
            get { return GeneralFunctions.ArrayCellId("AV_94"); }
        }
        private int[] CellId_ct56
        {
            get { return GeneralFunctions.ArrayCellId("AV_96"); }
        }
        private int[] CellId_ct59
        {
            get { return GeneralFunctions.ArrayCellId("AV_99"); }
        }
        private int[] CellId_ct60
        {
            get { return GeneralFunctions.ArrayCellId("AV_100"); }
        }
        /// <summary>
        /// An edit to O61 triggers the full formula reset in CellChange_0. BG61 is read as text and
        /// compared with "VND" to choose the rounding and the tolerance.
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("O_61"); }
        }
        private int[] CellId_MaLoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("BG_61"); }
        }
        /// <summary>
        /// Cells whose text HTKKFile.GetMessage reads in Validate_0 to supply the message attached
        /// to each pink cell.
        /// </summary>
        string cellId_E13 = "E_13";
        private int[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E13); }
        }
        string cellId_E19 = "E_19";
        private int[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E19); }
        }
        string cellId_E25 = "E_25";
        private int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E25); }
        }
        string cellId_E28 = "E_28";
        private int[] CellId_E28
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E28); }
        }
        string cellId_E29 = "E_29";
        private int[] CellId_E29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E29); }
        }
        string cellId_E31 = "E_31";
        private int[] CellId_E31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E31); }
        }
        private int[] CellId_E32
        {
            get { return GeneralFunctions.ArrayCellId("E_32"); }
        }
        private int[] CellId_E33
        {
            get { return GeneralFunctions.ArrayCellId("E_33"); }
        }

        #region Autobind

        /// <summary>
        /// Runs once when sheet 0 is bound, before any edits. It works in a fixed order: category
        /// checkbox, filer boxes, currency format, lock, and finally SaveAllCellTypeOfSheet. The
        /// save comes last so it sees the sheet after every change above.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Each of the six known values ticks a single checkbox and writes one code into
                // both Y30 and Z30. Values 1 and 4 write the same code, as do 3 and 6, and 2 and
                // 5; they differ only in whether the box is in row 30 or row 35. Any other value,
                // or null, leaves these cells as they are.
                if (PeriodInfo.TieuMucHachToanVal != null)
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sheet.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3753";
                            sheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3753";
                            break;
                        case "3":
                            sheet.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3954";
                            sheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3954";
                            break;
                        case "2":
                            sheet.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3804";
                            sheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3804";
                            break;

                        case "4":
                            sheet.Cells[CellId_O35[1], CellId_O35[0]].Value = true;
                            sheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3753";
                            sheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3753";
                            break;
                        case "6":
                            sheet.Cells[CellId_P35[1], CellId_P35[0]].Value = true;
                            sheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3954";
                            sheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3954";
                            break;
                        case "5":
                            sheet.Cells[CellId_Q35[1], CellId_Q35[0]].Value = true;
                            sheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3804";
                            sheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3804";
                            break;
                    }

                // When the agent's tax ID is missing, both filer checkboxes are cleared.
                // Otherwise the agent box is ticked, but only for a new form, so a value loaded
                // from a data file is not overwritten.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    if (!sheetInfo.IsReadDataFile)
                        sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }

                // Twenty-two AV cells, the input amounts together with the formula targets, joined
                // with "###" for changFormatCell. The list is repeated in CellChange_0.
                string array = "AV_70###AV_71###AV_72###AV_73###AV_74###AV_75###AV_76###AV_77###AV_79###AV_80###AV_82###AV_85###AV_86###AV_89###AV_90###AV_91";
                array += "###AV_92###AV_93###AV_94###AV_96###AV_99###AV_100";
                // The code is read from BG61 on every call, so the format follows whatever
                // currency the loaded sheet already holds.
                string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheet, array, Ma);

                // On a "B" declaration the currency cell is locked, so the formulas set for the
                // loaded currency are not switched by CellChange_0.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and then thrown again, so the
                // caller still sees the failure. The same pattern ends every method in this class.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion Autobind

        #region Cell Change

        /// <summary>
        /// Called after a cell on the form changes. iRow and iCol are one-based, which is why every
        /// sheet index below is compared with 1 added. Only edits on the active sheet 0 are
        /// handled. Either the currency cell resets all ten formulas, or an edit in column AV
        /// rewrites only the formulas that depend on that row.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idxSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (idxSheet == 0)
                {
                    #region Sheet 0

                    SheetView sheet = winFpSpread.Sheets[0];

                    // The defaults round to 2 decimals and apply to any currency other than VND.
                    // The IF formulas for ct40, ct43 and ct54 contain no ROUND, so they are the
                    // same for both currencies.
                    string ct40 = "IF(AV70-AV71-AV72-AV73-AV74-AV75-AV76 >0,AV70-AV71-AV72-AV73-AV74-AV75-AV76,0)";
                    string ct42 = "ROUND(AV77*AV78/100,2)";
                    string ct43 = "IF(AV77-AV79>0,AV77-AV79,0)";
                    string ct45 = "ROUND(AV80*AV81/100,2)";
                    string ct48 = "ROUND(AV82*AV83/100,2)";
                    string ct49 = "ROUND(AV82*AV84/100,2)";
                    string ct54 = "IF(AV89-AV92-AV93>0,AV89-AV92-AV93,0)";
                    string ct56 = "ROUND(AV94*AV95/100,2)";
                    string ct59 = "ROUND(AV96*AV97/100,2)";
                    string ct60 = "ROUND(AV96*AV98/100,2)";



                    // This matches only the currency cell O61. In one-based terms that is row
                    // CellId_LoaiTien[1]+1 and column CellId_LoaiTien[0]+1, so an edit there
                    // reformats the cells and resets every formula.
                    if ((CellId_LoaiTien[1] + 1) == iRow && (CellId_LoaiTien[0] + 1) == iCol)
                    {
                        // The list must match the one in AutoBindData_0, so the same cells get
                        // the currency format on load and when the currency changes.
                        string array = "AV_70###AV_71###AV_72###AV_73###AV_74###AV_75###AV_76###AV_77###AV_79###AV_80###AV_82###AV_85###AV_86###AV_89###AV_90###AV_91";
                        array += "###AV_92###AV_93###AV_94###AV_96###AV_99###AV_100";
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheet, array, Ma);

                        // For VND each ROUND keeps 0 decimals. For example, AV77=1234.5 and
                        // AV78=10 give ROUND(123.45,0)=123 in AV79, but 123.45 for any other
                        // currency.
                        if (Ma == "VND")
                        {
                            ct40 = "IF(AV70-AV71-AV72-AV73-AV74-AV75-AV76 >0,AV70-AV71-AV72-AV73-AV74-AV75-AV76,0)";
                            ct42 = "ROUND(AV77*AV78/100,0)";
                            ct43 = "IF(AV77-AV79>0,AV77-AV79,0)";
                            ct45 = "ROUND(AV80*AV81/100,0)";
                            ct48 = "ROUND(AV82*AV83/100,0)";
                            ct49 = "ROUND(AV82*AV84/100,0)";
                            ct54 = "IF(AV89-AV92-AV93>0,AV89-AV92-AV93,0)";
                            ct56 = "ROUND(AV94*AV95/100,0)";
                            ct59 = "ROUND(AV96*AV97/100,0)";
                            ct60 = "ROUND(AV96*AV98/100,0)";
                        }
                        // All ten formulas are written whether or not the code is VND, so
                        // switching back from VND also restores the 2-decimal versions.
                        sheet.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = ct40;
                        sheet.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = ct42;
                        sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43;
                        sheet.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = ct45;
                        sheet.Cells[CellId_ct48[1], CellId_ct48[0]].Formula = ct48;
                        sheet.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = ct49;
                        sheet.Cells[CellId_ct54[1], CellId_ct54[0]].Formula = ct54;
                        sheet.Cells[CellId_ct56[1], CellId_ct56[0]].Formula = ct56;
                        sheet.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = ct59;
                        sheet.Cells[CellId_ct60[1], CellId_ct60[0]].Formula = ct60;
                    }

                    // CellId_ct40[0]+1 is the one-based AV column, so this and every block below
                    // reacts only to edits in column AV. Rows 70 to 76 are the terms of the ct40
                    // formula in AV77.
                    if (iRow >= 70 && iRow <= 76 && CellId_ct40[0] + 1 == iCol)
                    {
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (Ma == "VND")
                        {
                            ct40 = "IF(AV70-AV71-AV72-AV73-AV74-AV75-AV76 >0,AV70-AV71-AV72-AV73-AV74-AV75-AV76,0)";
                        }
                        sheet.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = ct40;
                    }

                    // Each range covers a formula's own inputs together with the rows that feed
                    // those inputs. ct42 uses AV77, which is derived from rows 70 to 76, and AV78,
                    // so rows 70 to 78 apply. An edit to AV72 therefore rewrites six formulas,
                    // ct40 through ct49.
                    if (iRow >= 70 && iRow <= 78 && CellId_ct40[0] + 1 == iCol)
                    {
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (Ma == "VND")
                        {
                            ct42 = "ROUND(AV77*AV78/100,0)";
                        }
                        sheet.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = ct42;
                    }

                    if (iRow >= 70 && iRow <= 79 && CellId_ct40[0] + 1 == iCol)
                    {
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (Ma == "VND")
                        {
                            ct43 = "IF(AV77-AV79>0,AV77-AV79,0)";
                        }
                        sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43;
                    }

                    if (iRow >= 70 && iRow <= 81 && CellId_ct40[0] + 1 == iCol)
                    {
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (Ma == "VND")
                        {
                            ct45 = "ROUND(AV80*AV81/100,0)";
                        }
                        sheet.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = ct45;
                    }

                    if (iRow >= 70 && iRow <= 83 && CellId_ct40[0] + 1 == iCol)
                    {
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (Ma == "VND")
                        {
                            ct48 = "ROUND(AV82*AV83/100,0)";
                        }
                        sheet.Cells[CellId_ct48[1], CellId_ct48[0]].Formula = ct48;
                    }

                    // ct49 uses AV82 (fed by rows 70 to 81) and AV84 but not AV83, which is why
                    // row 83 is skipped. An edit to AV84 rewrites only this formula.
                    if (((iRow >= 70 && iRow <= 82) || iRow == 84) && CellId_ct40[0] + 1 == iCol)
                    {
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (Ma == "VND")
                        {
                            ct49 = "ROUND(AV82*AV84/100,0)";
                        }
                        sheet.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = ct49;
                    }

                    // The second group starts at AV89. AV89, AV92 and AV93 feed ct54 in AV94, and
                    // from there AV94 feeds ct56 in AV96, which in turn feeds ct59 and ct60.
                    if (((iRow >= 92 && iRow <= 93) || iRow == 89) && CellId_ct40[0] + 1 == iCol)
                    {
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (Ma == "VND")
                        {
                            ct54 = "IF(AV89-AV92-AV93>0,AV89-AV92-AV93,0)";
                        }
                        sheet.Cells[CellId_ct54[1], CellId_ct54[0]].Formula = ct54;
                    }

                    if (((iRow >= 92 && iRow <= 95) || iRow == 89) && CellId_ct40[0] + 1 == iCol)
                    {
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (Ma == "VND")
                        {
                            ct56 = "ROUND(AV94*AV95/100,0)";
                        }
                        sheet.Cells[CellId_ct56[1], CellId_ct56[0]].Formula = ct56;
                    }

                    if (((iRow >= 92 && iRow <= 97) || iRow == 89) && CellId_ct40[0] + 1 == iCol)
                    {
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (Ma == "VND")
                        {
                            ct59 = "ROUND(AV96*AV97/100,0)";
                        }
                        sheet.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = ct59;
                    }

                    // ct60 takes AV98 but not AV97. AV97 therefore rewrites only ct59, and AV98
                    // rewrites only ct60.
                    if (((iRow >= 92 && iRow <= 96) || iRow == 89 || iRow == 98) && CellId_ct40[0] + 1 == iCol)
                    {
                        string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (Ma == "VND")
                        {
                            ct60 = "ROUND(AV96*AV98/100,0)";
                        }
                        sheet.Cells[CellId_ct60[1], CellId_ct60[0]].Formula = ct60;
                    }
                    #endregion Sheet 0
                }
                // The save runs even when the active sheet is not 0. It always saves sheet 0 after
                // any formula has been rewritten.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion Cell Change

        #region Button Click Event

        /// <summary>
        /// Keeps the unit and agent checkboxes exclusive. Ticking one clears the other, while
        /// unticking one changes nothing, so both may end up clear. Unlike CellChange_0, idxRow and
        /// idxCol are compared with the zero-based ids directly.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                SheetView sheet;
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    sheet = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so an empty
                        // checkbox counts as unticked.
                        bool dongy = Convert.ToBoolean(sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (dongy)
                            sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        // The return leaves after the clicked box is handled, so the second check
                        // is not reached for the same click.
                        return;
                    }

                    if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool dongy = Convert.ToBoolean(sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (dongy)
                            sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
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

        #endregion Button Click Event

        #region Validate

        /// <summary>
        /// Returns false when tab 0 or tab 1 is pink after Validate_0 has refreshed tab 0, and
        /// returns true otherwise. The levelWarning colours are applied only after that test. They
        /// change the tabs for later calls but do not affect this call's result. TabStrip must have
        /// at least two entries.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 recolours tab 0 as it finishes, so the pink test below sees the
                // current state of sheet 0. Tab 1 keeps whatever colour it already had.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                #region background warning

                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;



                int sheetIndex;
                int level;
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    sheetIndex = item.Key;
                    level = item.Value;
                    // Level 2 turns a tab pink. Level 1 turns it yellow only if it is currently
                    // white, and any other level resets it to white. TabStrip must have an entry
                    // for every key in levelWarning.
                    if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }

                #endregion background warning

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 0 and marks each failing cell pink with a message read from the E cells.
        /// Before each cell is tested, its earlier mark is removed, so a corrected cell loses its
        /// pink colour on the next run. Tab 0 is then coloured from Level.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Level stays 0 unless a check fails. Every failure sets it to 2.
                int Level = 0;

                // The messages are read once, before the checks. E19 serves both "neither box
                // ticked" and the empty AN cells, E25 "both ticked", E13 a bad tax ID, and E32 and
                // E33 a BG mismatch outside or in VND.
                string str1 = HTKKFile.GetMessage(sheet, CellId_E19);
                string str2 = HTKKFile.GetMessage(sheet, CellId_E25);
                string str3 = HTKKFile.GetMessage(sheet, CellId_E31);
                string str4 = HTKKFile.GetMessage(sheet, CellId_E32);
                string str5 = HTKKFile.GetMessage(sheet, CellId_E33);
                string str6 = HTKKFile.GetMessage(sheet, CellId_E13);

                bool ctiet_donvi = Convert.ToBoolean(sheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool ctiet_daily = Convert.ToBoolean(sheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                // When an agent tax ID exists, exactly one filer box must be ticked. Ticking both
                // or neither marks both boxes. With no agent tax ID, any earlier mark on the boxes
                // is simply removed.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (ctiet_donvi && ctiet_daily)
                    {
                        #region End 1.0

                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], str2, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], str2, 0);

                        Level = 2;

                        #endregion End 1.0
                    }
                    else if (!ctiet_donvi && !ctiet_daily)
                    {
                        #region End 2.0

                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], str1, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], str1, 0);

                        Level = 2;

                        #endregion End 2.0
                    }
                    else
                    {
                        #region remove validate

                        HTKKFile.RemoveValidate(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        HTKKFile.RemoveValidate(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);

                        #endregion remove validate
                    }
                }
                else
                {
                    #region remove validate

                    HTKKFile.RemoveValidate(sheet, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                    HTKKFile.RemoveValidate(sheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);

                    #endregion remove validate
                }



                // V49 is cleared first and marked again only when its text is non-empty and fails
                // ValidateBase.CheckMaSoThue. An empty V49 passes.
                int[] CTIdMSTDLTT = GeneralFunctions.ArrayCellId("V_49");
                string MSTDLTT = sheet.Cells[CTIdMSTDLTT[1], CTIdMSTDLTT[0]].Text;
                HTKKFile.RemoveValidate(sheet, CTIdMSTDLTT[1], CTIdMSTDLTT[0], false);

                if (!string.IsNullOrEmpty(MSTDLTT))
                {
                    if (!ValidateBase.CheckMaSoThue(MSTDLTT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CTIdMSTDLTT[1], CTIdMSTDLTT[0], str6, 0);
                        Level = 2;
                    }
                }
                string Ma = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // These are the formula target rows. Each AV value must agree in magnitude with
                // the BG cell on the same row, within a tolerance.
                int[] cellIndex = new int[] { 77, 79, 80, 82, 85, 86, 94, 96, 99, 100 };
                for (int i = 0; i < cellIndex.Length; i++)
                {
                    int[] CellId_Value1 = GeneralFunctions.ArrayCellId("AV_" + cellIndex[i]);
                    int[] CellId_Value2 = GeneralFunctions.ArrayCellId("BG_" + cellIndex[i]);
                    // Despite the names, cellValue1 is the BG value, which is the reference, and
                    // cellValue2 is the AV value being checked.
                    double cellValue1 = ConvertHelpers.ConvertToDouble(sheet.Cells[CellId_Value2[1], CellId_Value2[0]].Value);
                    double cellValue2 = ConvertHelpers.ConvertToDouble(sheet.Cells[CellId_Value1[1], CellId_Value1[0]].Value);
                    double phep_tru = 0;
                    HTKKFile.RemoveValidateBackGround(sheet, CellId_Value1[1], CellId_Value1[0]);
                    if (Ma != "VND")
                    {
                        // The tolerance is 0.1% of |BG|, capped at 5 for other currencies and at
                        // 100000 for VND. For example, a VND BG of 2,000,000 gives 2,000, so AV
                        // must lie between 1,998,000 and 2,002,000. A non-VND BG of 10,000 gives
                        // 10, so the cap of 5 applies.
                        phep_tru = Math.Abs(cellValue1) * 0.001 < 5 ? Math.Abs(cellValue1) * 0.001 : 5;
                    }
                    else
                    {
                        phep_tru = Math.Abs(cellValue1) * 0.001 < 100000 ? Math.Abs(cellValue1) * 0.001 : 100000;
                    }

                    // The test uses absolute values on both sides, so only the magnitudes are
                    // compared. With BG at 0 the tolerance is 0, and AV must then be 0 too.
                    if (Math.Abs(cellValue2) > Math.Abs(cellValue1) + phep_tru || Math.Abs(cellValue2) < Math.Abs(cellValue1) - phep_tru)
                    {
                        if (Ma != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_Value1[1], CellId_Value1[0], str4, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_Value1[1], CellId_Value1[0], str5, 0);
                        }

                        Level = 2;
                    }
                }

                // AN66 to AN69 must not be empty. Text is tested rather than the value, so any
                // displayed content passes.
                int[] cellIndex1 = new int[] { 66, 67, 68, 69 };
                for (int i = 0; i < cellIndex1.Length; i++)
                {
                    int[] CellId_Value1 = GeneralFunctions.ArrayCellId("AN_" + cellIndex1[i]);
                    HTKKFile.RemoveValidate(sheet, CellId_Value1[1], CellId_Value1[0], false);
                    string cell = sheet.Cells[CellId_Value1[1], CellId_Value1[0]].Text;
                    if (string.IsNullOrEmpty(cell))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_Value1[1], CellId_Value1[0], str1, 0);
                        Level = 2;
                    }
                }

                // The colour of tab 0 is replaced on every run, so a sheet that now passes turns
                // white again. isValidDuLieuTK then reads this colour.
                if (Level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (Level == 1)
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

        #endregion Validate
    }
}
