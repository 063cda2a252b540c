/*
 * Drives sheet 0 of a tax-declaration form shown in a FarPoint spreadsheet: it fills defaults when
 * the form is bound, reacts to edits and checkbox clicks, and validates the sheet before it is
 * accepted. AutoBindData_0 writes period-dependent codes, sets the lock state of the date cell and
 * applies currency-dependent cell formats. CellChange_0 rewrites the formula text of cells AV69 to
 * AV73 so their rounding follows the currency code. ButtonClick_0 keeps two checkbox pairs
 * consistent. isValidDuLieuTK runs Validate_0, which marks failing cells pink and colours tab 0,
 * then reads the tab colours and applies the caller's warning levels.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Policy;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class TaxFormSheetController3
    {
        /// <summary>
        /// Each address string such as "O_30" names a column and a row. ArrayCellId turns it into
        /// an int array that every caller here reads as [0] = column index and [1] = row index, as
        /// in Cells[id[1], id[0]]. The properties rebuild the array on every access.
        /// </summary>
        private string cellId_O30 = "O_30";
        private int[] CellId_O30 { get { return GeneralFunctions.ArrayCellId(cellId_O30); } }

        private string cellId_P30 = "P_30";
        private int[] CellId_P30 { get { return GeneralFunctions.ArrayCellId(cellId_P30); } }

        private string cellId_Q30 = "Q_30";
        private int[] CellId_Q30 { get { return GeneralFunctions.ArrayCellId(cellId_Q30); } }

        /// <summary>
        /// X31 to AA31 receive the four codes that AutoBindData_0 writes for the chosen
        /// TieuMucHachToanVal.
        /// </summary>
        private int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }

        private int[] CellId_Y31 { get { return GeneralFunctions.ArrayCellId("Y_31"); } }

        private int[] CellId_Z31 { get { return GeneralFunctions.ArrayCellId("Z_31"); } }

        private int[] CellId_AA31 { get { return GeneralFunctions.ArrayCellId("AA_31"); } }

        private string cellId_AF23 = "AF_23";
        private int[] CellId_AF23 => GeneralFunctions.ArrayCellId(cellId_AF23);
                   
        /// <summary>
        /// ct08 (Y_28) and ct09 (AS_28) form a checkbox pair that ButtonClick_0 keeps opposite.
        /// ct10 (AM_29) is the date cell, which is editable while ct09 is ticked.
        /// </summary>
        private string cellId_ct08 = "Y_28";
        private int[] CellId_ct08 { get { return GeneralFunctions.ArrayCellId(cellId_ct08); } }
               
        private string cellId_ct09 = "AS_28";
        private int[] CellId_ct09 { get { return GeneralFunctions.ArrayCellId(cellId_ct09); } }
        
        /// <summary>
        /// ct20_donvi and ct20_daily form a second checkbox pair. ButtonClick_0 unticks one when
        /// the other is ticked, and Validate_0 requires exactly one tick when an agent tax ID is
        /// present.
        /// </summary>
        private string cellId_ct20_donvi = "Q_51";
        private int[] CellId_ct20_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); } }
                
        private string cellId_ct20_daily = "Y_51";
        private int[] CellId_ct20_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); } }
        
        private string cellId_ct10 = "AM_29";
        private int[] CellId_ct10 { get { return GeneralFunctions.ArrayCellId(cellId_ct10); } }

        /// <summary>
        /// ct38 to ct42 are the formula cells AV69 to AV73 whose formula text CellChange_0
        /// rewrites. Their formulas also refer to each other by address, for example ct38 reads
        /// AV70 and AV71.
        /// </summary>
        private int[] CellId_ct38 { get { return GeneralFunctions.ArrayCellId("AV_69"); } }

        private int[] CellId_ct38_CThuc { get { return GeneralFunctions.ArrayCellId("BG_69"); } }

        private int[] CellId_ct39 { get { return GeneralFunctions.ArrayCellId("AV_70"); } }

        private int[] CellId_ct39_CThuc { get { return GeneralFunctions.ArrayCellId("BG_70"); } }

        private int[] CellId_ct40 { get { return GeneralFunctions.ArrayCellId("AV_71"); } }

        private int[] CellId_ct40_CThuc { get { return GeneralFunctions.ArrayCellId("BG_71"); } }

        private int[] CellId_ct41 { get { return GeneralFunctions.ArrayCellId("AV_72"); } }

        private int[] CellId_ct41_CThuc { get { return GeneralFunctions.ArrayCellId("BG_72"); } }

        private int[] CellId_ct42 { get { return GeneralFunctions.ArrayCellId("AV_73"); } }

        private int[] CellId_ct42_CThuc { get { return GeneralFunctions.ArrayCellId("BG_73"); } }

        /// <summary>
        /// LoaiTien (P_55) is the cell whose edit triggers a formula rebuild. MaLoaiTien (BG_55)
        /// holds the currency code text, which is compared with "VND" and passed to
        /// changFormatCell.
        /// </summary>
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_55"); } }

        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BG_55"); } }

        /// <summary>
        /// The E-column cells hold the message texts that Validate_0 reads through
        /// HTKKFile.GetMessage and attaches to the cells it marks pink.
        /// </summary>
        private string cellId_E13 = "E_13";
        private int[] CellId_E13 => GeneralFunctions.ArrayCellId(cellId_E13);

        private string cellId_E19 = "E_19";
        private int[] CellId_E19 => GeneralFunctions.ArrayCellId(cellId_E19);

        private string cellId_E25 = "E_25";
        private int[] CellId_E25 => GeneralFunctions.ArrayCellId(cellId_E25);

        private string cellId_E28 = "E_28";
        private int[] CellId_E28 => GeneralFunctions.ArrayCellId(cellId_E28);

        private string cellId_E29 = "E_29";
        private int[] CellId_E29 => GeneralFunctions.ArrayCellId(cellId_E29);

        private string cellId_E31 = "E_31";
        private int[] CellId_E31 => GeneralFunctions.ArrayCellId(cellId_E31);
        
        private int[] CellId_E32 => GeneralFunctions.ArrayCellId("E_32");

        private int[] CellId_E33 => GeneralFunctions.ArrayCellId("E_33");

        /// <summary>
        /// Sets up sheet 0 after the declaration is loaded, using period and shared taxpayer data.
        /// The cell type snapshot is taken last, after every value, lock and format change in this
        /// method.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var sheet0 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // The release number from the period is shown in AF23.
                sheet0.Cells[CellId_AF23[1], CellId_AF23[0]].Text = PeriodInfo.LanXuatBan;

                // TieuMucHachToanVal selects one checkbox and a set of four codes for X31 to AA31.
                // Null or any value other than "1", "2" or "3" leaves these cells untouched. Value
                // "2" ticks Q30 and value "3" ticks P30.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sheet0.Cells[CellId_O30[1], CellId_O30[0]].Value = true;

                            sheet0.Cells[CellId_X31[1], CellId_X31[0]].Text = "3751";
                            sheet0.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3755";
                            sheet0.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3756";
                            sheet0.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3752";
                            break;
                        case "2":
                            sheet0.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;

                            sheet0.Cells[CellId_X31[1], CellId_X31[0]].Text = "3801";
                            sheet0.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3805";
                            sheet0.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3806";
                            sheet0.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3802";
                            break;
                        case "3":
                            sheet0.Cells[CellId_P30[1], CellId_P30[0]].Value = true;

                            sheet0.Cells[CellId_X31[1], CellId_X31[0]].Text = "3951";
                            sheet0.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3955";
                            sheet0.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3956";
                            sheet0.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3952";
                            break;
                        default:
                            break;
                    }
                }

                // Convert.ToBoolean gives false for a null cell value, so an empty ct09 locks
                // ct10. When ct09 is ticked, ct10's formula is removed and the cell is unlocked so
                // a date can be typed.
                bool isckNghi = Convert.ToBoolean(sheet0.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                if (isckNghi) // Neu co Checked
                {
                    sheet0.Cells[CellId_ct10[1], CellId_ct10[0]].ResetFormula();
                    sheet0.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                }
                else
                    sheet0.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;

                // With no agent tax ID, both ct20 boxes are cleared.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheet0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet0, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {

                    // With an agent tax ID, ct20_daily is ticked by default only when the sheet
                    // was not read from a data file. Ticks stored in a file are left as they are.
                    if (!sheetInfo.IsReadDataFile)
                        sheet0.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }
                // Addresses are joined with "###". The same list of AV66 to AV74 is reformatted in
                // CellChange_0 when the currency cell changes, so the two lists must stay in step.
                string listId_Value_DVT_lamTron = "AV_66###AV_67###AV_68###AV_69###AV_70###AV_71###AV_72###AV_73###AV_74";
                string formatCell_MaLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheet0, listId_Value_DVT_lamTron, formatCell_MaLoaiTien);

                // For declaration type "B", the currency cell is locked so it cannot be changed.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheet0.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Each method logs the exception under its own name and rethrows it to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// iRow and iCol are 1-based here: they are compared with a cell id plus 1. ButtonClick_0
        /// instead compares its indexes directly. The formulas are written only when sheet 0 is
        /// active.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetIndex == 0)
                {
                    var sheet0 = winFpSpread.Sheets[0];

                    string strcttk23, strcttk24, strcttk25, strcttk26, strcttk27;
                    // These defaults round to 2 decimals and apply to any currency code other than
                    // "VND". Example: AV63=2, AV64=130, AV65=100. Then 1.2*100=120 is less than
                    // 130 and 1.5*100=150 is at least 130, so ct39 = ROUND(0.5*(130-120)*2,2) =
                    // 10. ct40 and ct42 are 0 because 130 is not above 150.
                    strcttk23 = "IF(AV70>0,AV70,AV71)";
                    strcttk24 = "IF(AND(1.2*AV65<AV64,1.5*AV65>=AV64),ROUND(0.5*(AV64-1.2*AV65)*AV63,2),0)";
                    strcttk25 = "IF(AV64>AV65*1.5,AV72+AV73,0)";
                    strcttk26 = "IF(AV64>AV65*1.5,ROUND(0.5*(1.5*AV65-1.2*AV65)*AV63,2),0)";
                    strcttk27 = "IF(AV64>AV65*1.5,ROUND(0.6*(AV64-1.5*AV65)*AV63,2),0)";

                    string listId_Value_DVT_lamTron, valueCell_MaLoaiTien;

                    // A change to the currency cell reformats AV66 to AV74 and rebuilds all five
                    // formulas.
                    if ((CellId_LoaiTien[1] + 1 == iRow) && (CellId_LoaiTien[0] + 1 == iCol))
                    {
                        listId_Value_DVT_lamTron = "AV_66###AV_67###AV_68###AV_69###AV_70###AV_71###AV_72###AV_73###AV_74";
                        valueCell_MaLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheet0, listId_Value_DVT_lamTron, valueCell_MaLoaiTien);
                        // For VND the rounding drops to whole numbers (ROUND(...,0)). Every other
                        // code keeps the 2-decimal defaults.
                        if (valueCell_MaLoaiTien == "VND")
                        {
                            strcttk23 = "IF(AV70>0,AV70,AV71)";
                            strcttk24 = "IF(AND(1.2*AV65<AV64,1.5*AV65>=AV64),ROUND(0.5*(AV64-1.2*AV65)*AV63,0),0)";
                            strcttk25 = "IF(AV64>AV65*1.5,AV72+AV73,0)";
                            strcttk26 = "IF(AV64>AV65*1.5,ROUND(0.5*(1.5*AV65-1.2*AV65)*AV63,0),0)";
                            strcttk27 = "IF(AV64>AV65*1.5,ROUND(0.6*(AV64-1.5*AV65)*AV63,0),0)";
                        }
                        // All five cells are rewritten, so none of them keeps the rounding of the
                        // previous currency.
                        sheet0.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = strcttk23;
                        sheet0.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strcttk24;
                        sheet0.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = strcttk25;
                        sheet0.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = strcttk26;
                        sheet0.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = strcttk27;
                    }

                    // Edits to rows 63 to 65 in the AV column (ct39's column) rebuild ct39 and
                    // ct42. Both formulas compute from AV63, AV64 and AV65, using the rounding of
                    // the current currency code.
                    if (((iRow >= 63 && iRow <= 65)) && (CellId_ct39[0] + 1 == iCol))
                    {
                        valueCell_MaLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (valueCell_MaLoaiTien == "VND")
                        {
                            strcttk24 = "IF(AND(1.2*AV65<AV64,1.5*AV65>=AV64),ROUND(0.5*(AV64-1.2*AV65)*AV63,0),0)";
                            strcttk27 = "IF(AV64>AV65*1.5,ROUND(0.6*(AV64-1.5*AV65)*AV63,0),0)";
                        }
                        sheet0.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strcttk24;
                        sheet0.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = strcttk27;
                    }
                    // Rows 63 and 65 rebuild ct41. When AV64 exceeds 1.5*AV65, ct41 equals
                    // 0.5*(1.5-1.2)*AV65*AV63 = 0.15*AV65*AV63. For example, AV65=100 and AV63=2
                    // give 30.
                    if (((iRow == 63 || iRow == 65)) && (CellId_ct41[0] + 1 == iCol))
                    {

                        valueCell_MaLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (valueCell_MaLoaiTien == "VND")
                        {
                            strcttk26 = "IF(AV64>AV65*1.5,ROUND(0.5*(1.5*AV65-1.2*AV65)*AV63,0),0)";
                        }
                        sheet0.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = strcttk26;
                    }

                    // ct40 is AV72+AV73 (ct41 plus ct42) when AV64 exceeds 1.5*AV65, and 0
                    // otherwise. Edits to its inputs in rows 63 to 65 or 72 to 73 rebuild it.
                    if (((iRow >= 63 && iRow <= 65) || (iRow >= 72 && iRow <= 73)) && (CellId_ct39[0] + 1 == iCol))
                    {
                        valueCell_MaLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (valueCell_MaLoaiTien == "VND")
                        {
                            strcttk25 = "IF(AV64>AV65*1.5,AV72+AV73,0)";
                        }
                        sheet0.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = strcttk25;
                    }

                    // ct38 takes AV70 (ct39) when that is positive, and otherwise AV71 (ct40).
                    // With the example above, ct39=10 gives ct38=10. If ct39=0 and ct40=50,
                    // ct38=50. Edits to rows 63 to 65 or 71 to 73 rebuild it.
                    if (((iRow >= 63 && iRow <= 65) || (iRow >= 71 && iRow <= 73)) && (CellId_ct39[0] + 1 == iCol))
                    {

                        valueCell_MaLoaiTien = sheet0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (valueCell_MaLoaiTien == "VND")
                        {
                            strcttk23 = "IF(AV70>0,AV70,AV71)";
                        }
                        sheet0.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = strcttk23;
                    }
                }
                // The cell type snapshot is saved even when a sheet other than 0 is active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Handles checkbox clicks on sheet 0. idxRow and idxCol are 0-based and are compared
        /// directly with the cell ids.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    var sheet0 = winFpSpread.Sheets[0];

                    // Both boxes are read once, before any change. The branch below sets the other
                    // box to the opposite of the clicked box's read value.
                    bool isckCo = Convert.ToBoolean(sheet0.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                    bool isckNghi = Convert.ToBoolean(sheet0.Cells[CellId_ct09[1], CellId_ct09[0]].Value);

                    // Clicking ct08: if its read value is false, ct09 becomes true and ct10 is
                    // unlocked. Otherwise ct09 becomes false, and ct10 is locked and emptied.
                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        if (!isckCo)
                        {
                            sheet0.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                            sheet0.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                        else
                        {
                            sheet0.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;
                            sheet0.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                            sheet0.Cells[CellId_ct10[1], CellId_ct10[0]].Value = "";
                        }
                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {
                        // Clicking ct09: if its read value is false, ct08 becomes true and ct10 is
                        // locked. Otherwise ct08 becomes false and ct10 is unlocked. ct10's value
                        // is not emptied on this path.
                        if (!isckNghi)
                        {
                            sheet0.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;
                            sheet0.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                        }
                        else
                        {
                            sheet0.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;
                            sheet0.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                    }

                    // Ticking ct20_daily unticks ct20_donvi, while unticking it leaves ct20_donvi
                    // as it is. The early return skips the donvi check.
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        bool isHoTro = Convert.ToBoolean(sheet0.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (isHoTro)
                            sheet0.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    // This is the mirror of the daily rule: a ticked ct20_donvi unticks
                    // ct20_daily.
                    if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool isHoTro = Convert.ToBoolean(sheet0.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (isHoTro)
                            sheet0.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
                    }                 
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Kiểm tra dữ liệu hợp lệ
        /// </summary>
        /// <returns>false: có lỗi, true: không có lỗi</returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 recolours tab 0 before the pink test below. The test reads
                // TabStrip[0] and TabStrip[1], so at least two tabs must exist.
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);


                // The result is false when tab 0 or tab 1 is pink. This test runs before
                // levelWarning is applied, so pink set by the loop below does not change this
                // call's result.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink) return false;
                // int 1: vàng, 2: hồng
                int idx, level;
                // Each key must be a valid tab index. Level 1 turns only a white tab yellow and
                // leaves pink or yellow tabs as they are. Any level other than 1 or 2 resets the
                // tab to white, which also clears pink.
                foreach (var item in levelWarning)
                {
                    idx = item.Key; level = item.Value;
                    if (level == 2 && winFpSpread.TabStrip[idx].BackColor != Color.Pink) winFpSpread.TabStrip[idx].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[idx].BackColor == Color.White) winFpSpread.TabStrip[idx].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2) winFpSpread.TabStrip[idx].BackColor = Color.White;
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
        /// Validates sheet 0 and marks each failing cell pink with a message. Cells that pass have
        /// their old marks removed, so a rerun does not leave stale errors. The outcome is shown as
        /// the colour of tab 0.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                var sheet0 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Every failing check sets level to 2, so tab 0 ends pink after any failure and
                // white otherwise.
                int level = 0;

                // messageMua is used when both ct20 boxes are ticked, messageMST for an invalid
                // tax ID, and messageInfo for missing input.
                string messageInfo = HTKKFile.GetMessage(sheet0, CellId_E19);
                string messageMua = HTKKFile.GetMessage(sheet0, CellId_E25);
                string messageTien = HTKKFile.GetMessage(sheet0, CellId_E31);
                string messageQT = HTKKFile.GetMessage(sheet0, CellId_E32);
                string messageQC = HTKKFile.GetMessage(sheet0, CellId_E33);
                string messageMST = HTKKFile.GetMessage(sheet0, CellId_E13);

                bool isckCo = Convert.ToBoolean(sheet0.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                bool isckNghi = Convert.ToBoolean(sheet0.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                bool isDonVi = Convert.ToBoolean(sheet0.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool isDaiLy = Convert.ToBoolean(sheet0.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                #region Kiểm tra Thuộc đối tượng thuế
                // At least one of ct08 and ct09 must be ticked. If neither is, both cells are
                // marked.
                if (!isckCo && !isckNghi)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct08[1], CellId_ct08[0], messageInfo, 0);
                    HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct09[1], CellId_ct09[0], messageInfo, 0);
                    level = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet0, CellId_ct08[1], CellId_ct08[0]);
                    HTKKFile.RemoveValidate(sheet0, CellId_ct09[1], CellId_ct09[0]);
                }
                #endregion
                #region Kiểm tra Ngày bắt đầu hỗ trợ
                // ct10's old mark is removed first, so unticking ct09 also clears an earlier date
                // error.
                HTKKFile.RemoveValidate(sheet0, CellId_ct10[1], CellId_ct10[0]);
                if (isckNghi)
                {
                    string data = sheet0.Cells[CellId_ct10[1], CellId_ct10[0]].Text;
                    DateTime parsedDate;
                    // The text "../../...." is treated the same as an empty cell. Text that is not
                    // a valid dd/MM/yyyy date gets message "0071" instead.
                    if (string.IsNullOrEmpty(data) || data.Equals("../../...."))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct10[1], CellId_ct10[0], messageInfo, 0);
                        level = 2;
                    }
                    else if (!HTKKFormater.IsDateTime(data, "dd/MM/yyyy", out parsedDate))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct10[1], CellId_ct10[0], HTKKFile.GetMessage("0071"), 0);
                        level = 2;
                    }
                }
                #endregion
                #region Kiểm tra Bên làm dịch vụ kế toán
                // The ct20 pair is checked only when an agent tax ID is present. Exactly one tick
                // passes, while both or neither fail with different messages.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if ((isDonVi && isDaiLy))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct20_daily[1], CellId_ct20_daily[0], messageMua, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], messageMua, 0);
                        level = 2;
                    }
                    else if (!isDonVi && !isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct20_daily[1], CellId_ct20_daily[0], messageInfo, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], messageInfo, 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet0, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                        HTKKFile.RemoveValidate(sheet0, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet0, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                    HTKKFile.RemoveValidate(sheet0, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                }

                {
                    // Kiểm tra giá trị MST hợp lệ.
                    int[] position = GeneralFunctions.ArrayCellId("X_49");
                    // The tax ID in X49 is optional: an empty cell passes, and any other text must
                    // pass CheckMaSoThue.
                    string data = sheet0.Cells[position[1], position[0]].Text;
                    HTKKFile.RemoveValidate(sheet0, position[1], position[0]);

                    if (!string.IsNullOrEmpty(data))
                    {
                        bool valid = ValidateBase.CheckMaSoThue(data);
                        if (!valid)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet0, position[1], position[0], messageMST, 0);
                            level = 2;
                        }
                    }
                }
                #endregion 

                #region Kiểm tra thông tin người nộp thuế & đại lý nếu có

                // Rows 59, 60, 61 and 64 of column AN are required. Each empty one is marked with
                // messageInfo.
                int[] arrListCell = new int[] { 59, 60, 61, 64 };

                for (int i = 0; i < arrListCell.Length; i++)
                {
                    int[] cell = GeneralFunctions.ArrayCellId("AN_" + arrListCell[i]);
                    HTKKFile.RemoveValidate(sheet0, cell[1], cell[0]);
                    string data = sheet0.Cells[cell[1], cell[0]].Text;
                    if (string.IsNullOrEmpty(data))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet0, cell[1], cell[0], messageInfo, 0);
                        level = 2;
                    }
                }
                #endregion
                #region Kiểm tra tab
                // The tab colour is set last, from the level gathered across all the checks above.
                if (level == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
