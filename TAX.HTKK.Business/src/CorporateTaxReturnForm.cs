/*
 * Drives a two-sheet FarPoint Spread tax form. Sheet 0 is the main return and sheet 1 is an
 * appendix built around one dynamic table. AutoBindData_0 and AutoBindData_1 fill and format the
 * sheets. CellChange_0, CellChange_1 and ButtonClick_0 react to edits. isValidDuLieuTK runs the
 * Validate methods, which mark bad cells pink and colour each sheet tab, and then judges the
 * result from those tab colours. The currency code kept in BG_69 is shared state that most steps
 * read. It chooses the number format of the AV and AB amount cells, and whether each AV total
 * takes its formula from column BG or, for VND, from BH. Every public method logs a failure under
 * its own name and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds nothing but cell addresses. All working data lives in the spread and in the info
    /// objects passed into each method, so the same instance can serve any number of calls.
    /// </summary>
    public class CorporateTaxReturnForm
    {
        /// <summary>
        /// String ids take the form "column_row" with a one-based row: AutoBindData_1 builds "AB_"
        /// + DataLocationTemplateRowStart, while tinhCt5 addresses the same row as
        /// DataLocationTemplateRowStart - 1.
        /// </summary>
        private string cellId_O30 = "O_30";
        private string cellId_P30 = "P_30";
        private string cellId_Q30 = "Q_30";
        /// <summary>
        /// Like the other int[] properties, this parses its id again on every read. ArrayCellId
        /// returns {column, row} as indexes into Cells, which is why callers write Cells[id[1],
        /// id[0]] and CellChange_0 adds one before comparing with iRow and iCol.
        /// </summary>
        private int[] CellId_O30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_O30); ;
            }
        }
        private int[] CellId_P30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_P30); ;
            }
        }
        private int[] CellId_Q30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_Q30); ;
            }
        }
        /// <summary>
        /// AutoBindData_0 writes the code that matches the ticked O_30, P_30 or Q_30 box into this
        /// cell.
        /// </summary>
        private int[] CellId_X31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_31");
            }
        }
        /// <summary>
        /// Parsed once, when the instance is created, unlike the property-based ids. AutoBindData_0
        /// fills these two cells only when a settlement code is present.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("U_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("T_30");
        /// <summary>
        /// The two item 16 checkboxes. ButtonClick_0 keeps them from both being ticked. When an
        /// agent tax code exists, Validate_0 requires exactly one of them.
        /// </summary>
        private string cellId_ct16_donvi = "Q_55";
        private string cellId_ct16_daily = "Y_55";
        private int[] CellId_ct16_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); ;
            }
        }
        private int[] CellId_ct16_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_daily); ;
            }
        }
        /// <summary>
        /// Each ctNN id names a total in column AV. The matching _CThuc id names the BG cell in the
        /// same row. CellChange_0 sets the AV formula to that BG cell, or to the BH cell beside it
        /// when the currency is VND. Validate_0 checks the same seven rows.
        /// </summary>
        private int[] CellId_ct27
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_76");
            }
        }
        private int[] CellId_ct27_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_76");
            }
        }
        private int[] CellId_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_80");
            }
        }
        private int[] CellId_ct29_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_80");
            }
        }
        private int[] CellId_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_81");
            }
        }
        private int[] CellId_ct30_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_81");
            }
        }
        private int[] CellId_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_83");
            }
        }
        private int[] CellId_ct32_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_83");
            }
        }
        private int[] CellId_ct36
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_89");
            }
        }
        private int[] CellId_ct36_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_89");
            }
        }
        private int[] CellId_ct38
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_91");
            }
        }
        private int[] CellId_ct38_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_91");
            }
        }
        private int[] CellId_ct40
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_93");
            }
        }
        private int[] CellId_ct40_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_93");
            }
        }
        private string cellId_ct41 = "AV_94";
        private int[] CellId_ct41
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct41);
            }
        }
        /// <summary>
        /// P_69 shows the currency name. BG_69 holds the currency code that every
        /// currency-dependent step reads.
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("P_69");
            }
        }
        private int[] CellId_MaLoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_69");
            }
        }
        /// <summary>
        /// K_19 on the appendix sheet is formatted by currency. In Validate_1, a non-zero value
        /// makes every validated row's AB amount required.
        /// </summary>
        private string cellId_PL1_ct9 = "K_19";
        private int[] CellId_PL1_ct9
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_PL1_ct9);
            }
        }

        /// <summary>
        /// Column indexes for the appendix table. Subtracting one gives the index used by Cells, so
        /// CellChange_1 adds it back before comparing with iCol. Validate_1 reads D, L, U, AB and
        /// AL on each row. CellChange_1 and tinhCt5 copy AV formulas into AB.
        /// </summary>
        private int idxPL1_ColD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }
        private int idxPL1_ColL
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("L") - 1;
            }
        }
        private int idxPL1_ColU
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("U") - 1;
            }
        }

        private int idxPL1_ColAB
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AB") - 1;
            }
        }
        private int idxPL1_ColAV
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AV") - 1;
            }
        }
        private int idxPL1_ColAL
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AL") - 1;
            }
        }

        /// <summary>
        /// These E cells hold message texts that the Validate methods fetch with
        /// HTKKFile.GetMessage. The same address is read on whichever sheet is being validated, so
        /// E19 on sheet 1 is a different cell from E19 on sheet 0.
        /// </summary>
        private string cellId_E13 = "E_13";
        private string cellId_E19 = "E_19";
        private string cellId_E25 = "E_25";
        private string cellId_E28 = "E_28";
        private string cellId_E29 = "E_29";
        private string cellId_E31 = "E_31";
        private int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E13); ;
            }
        }
        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E19); ;
            }
        }
        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E25); ;
            }
        }
        private int[] CellId_E28
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E28); ;
            }
        }
        private int[] CellId_E29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E29);
            }
        }
        private int[] CellId_E31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E31);
            }
        }
        private int[] CellId_E32
        {
            get
            {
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

        #region "AUTOBIND DATA"
        /// <summary>
        /// Hàm tự động bind dữ liệu: tờ khai chính
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Works only on sheet 0 and its sheet info. The appendix is handled separately by
                // AutoBindData_1.
                SheetView mainSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo mainSheetInfo = ToKhaiInfo.SheetInfos[0];

                // Ticks one of three boxes and writes the matching code into X_31. "3" selects
                // P_30 and "2" selects Q_30, so the box order does not follow the numbers. Any
                // other value leaves all three boxes and X_31 unchanged.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "1":
                        mainSheet.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                        mainSheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3752";
                        break;
                    case "3":
                        mainSheet.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                        mainSheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3952";
                        break;
                    case "2":
                        mainSheet.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                        mainSheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3802";
                        break;
                }
                // With no agent tax code, both items 16 boxes are cleared. Otherwise
                // the agent box is ticked, but only for a fresh form. Data read from a file keeps
                // its saved choice.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(mainSheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(mainSheet, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    if (!mainSheetInfo.IsReadDataFile)
                        mainSheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                // The code goes into BG_69 before it is read back below, so the AV formats match
                // the period's currency from the first display. P_69 is locked, so the currency
                // name cannot be edited here.
                mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                mainSheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                mainSheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                // The amount cells of the main sheet, joined by the "###" separator that
                // changFormatCell takes. CellChange_0 uses the same list when the currency
                // changes.
                string cellIds = "AV_74###AV_75###AV_76###AV_77###AV_78###AV_79###AV_80###AV_81###AV_82###AV_83###AV_86###AV_89###AV_90###AV_91###AV_92###AV_93";
                string maLoaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(mainSheet, cellIds, maLoaiTien);

                if (PeriodInfo.LoaiToKhai == "B")
                {
                    mainSheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                // Without a settlement code, U_30 and T_30 keep whatever they already hold.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    mainSheet.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    mainSheet.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;    
                }

                // Runs after every change above, so it sees the sheet in its final bound state.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs the failure under the current method's name and then rethrows it to the
                // caller. Every method in this class follows this pattern.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm tự động bind dữ liệu: phụ lục 01
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView mainSheet = winFpSpread.Sheets[0];
                SheetView dynamicSheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo dynamicSheetInfo = ToKhaiInfo.SheetInfos[1];
                // With no appendix sheet info, the sheet is not reformatted and its cell types are
                // not saved.
                if (dynamicSheetInfo != null)
                {
                    HTKKCMCTableInfo tableInfo = dynamicSheetInfo.Tables[0];
                    // Used as the one-based row in string ids. Example: a start of 24 with three
                    // rows gives "AB_24###AB_25###AB_26###", and the trailing "###" is removed
                    // before formatting.
                    int rowBase = tableInfo.Location.DataLocationTemplateRowStart;
                    string cellIds = "";
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        cellIds += "AB_" + (rowBase + i) + "###";
                    }
                    cellIds = cellIds.Substring(0, cellIds.Length - 3);
                    string maLoaiTien = PeriodInfo.DonViTinhMa;
                    GeneralFunctions.changFormatCell(dynamicSheet, cellIds, maLoaiTien);
                    cellIds = "";
                    // The appendix total row is found by its path, not by a fixed address, and its
                    // AB cell gets the same currency format as the data rows.
                    HTKKCMCCellInfo cellInfo_pathA15 = dynamicSheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                    {
                        return cell.Path == "PLuc_01_DK/tongCong";
                    });
                    cellIds = "AB_" + cellInfo_pathA15.CellTemplate.RowIndex;
                    GeneralFunctions.changFormatCell(dynamicSheet, cellIds, maLoaiTien);
                    // K_19 is formatted as well, so every appendix amount follows the currency in
                    // PeriodInfo.
                    cellIds = "K_19";
                    GeneralFunctions.changFormatCell(dynamicSheet, cellIds, maLoaiTien);

                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "Indicator change cell"
        /// <summary>
        /// Xu ly su kien change cell tren to khai chinh
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Acts only while the main sheet is active, but it still saves sheet 0's cell
                // types afterwards in every case.
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetIndex == 0)
                {
                    SheetView mainSheet = winFpSpread.Sheets[0];
                    // Default A1 formula targets for the seven AV totals. Each one switches to
                    // column BH when the currency code is VND.
                    string ct27 = "BG76";
                    string ct29 = "BG80";
                    string ct30 = "BG81";
                    string ct32 = "BG83";
                    string ct36 = "BG89";
                    string ct38 = "BG91";
                    string ct40 = "BG93";
                    // iRow and iCol are one-based, so the zero-based P_69 indexes are raised by
                    // one before the comparison.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        //LOẠI TIỀN TRÊN TỜ KHAI
                        string cellIds = "AV_74###AV_75###AV_76###AV_77###AV_78###AV_79###AV_80###AV_81###AV_82###AV_83###AV_86###AV_89###AV_90###AV_91###AV_92###AV_93";
                        // The code is read from BG_69, not from the edited P_69 cell, so it is the
                        // value the sheet holds after the edit.
                        string maLoaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(mainSheet, cellIds, maLoaiTien);

                        //THAY CÔNG THỨC CÁC DÒNG
                        if (maLoaiTien == "VND"){
                            ct27 = "BH76";
                            ct29 = "BH80";
                            ct30 = "BH81";
                            ct32 = "BH83";
                            ct36 = "BH89";
                            ct38 = "BH91";
                            ct40 = "BH93";
                        }
                        // All seven totals are repointed together, so none is left following the
                        // other currency's column.
                        mainSheet.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = ct27;
                        mainSheet.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = ct29;
                        mainSheet.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = ct30;
                        mainSheet.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = ct32;
                        mainSheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct36;
                        mainSheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = ct38;
                        mainSheet.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = ct40;  

                        //TỜ KHAI PHỤ LỤC 1
                        SheetView dynamicSheet = winFpSpread.Sheets[1];
                        HTKKCMCSheetInfo dynamicSheetInfo = ToKhaiInfo.SheetInfos[1];
                        if (dynamicSheetInfo != null)
                        {

                            HTKKCMCTableInfo tableInfo = dynamicSheetInfo.Tables[0];
                            int rowBase = tableInfo.Location.DataLocationTemplateRowStart;
                            cellIds = "";
                            for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                            {
                                cellIds += "AB_" + (rowBase + i) + "###";
                            }
                            // With zero table rows, cellIds stays empty. Skipping the trim avoids
                            // a negative Substring length.
                            if (cellIds.Length >= 3)
                                cellIds = cellIds.Substring(0, cellIds.Length - 3);
                            GeneralFunctions.changFormatCell(dynamicSheet, cellIds, maLoaiTien);
                            cellIds = "";
                            HTKKCMCCellInfo cellInfo_pathA15 = dynamicSheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                            {
                                return cell.Path == "PLuc_01_DK/tongCong";
                            });
                            cellIds = "AB_" + cellInfo_pathA15.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(dynamicSheet, cellIds, maLoaiTien);	
                            cellIds = "K_19";
                            GeneralFunctions.changFormatCell(dynamicSheet, cellIds, maLoaiTien);

                            tinhCt5(winFpSpread, ToKhaiInfo);
                        }  
                    }
                    //CHỈ TIÊU 27
                    if (iRow >= 77 && iRow <= 78 && CellId_ct27[0] + 1 == iCol)
                    {
                        string maLoaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct27 = "BH76";
                        }
                        mainSheet.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = ct27;
                    }
                    //CHỈ TIÊU 29
                    if ((iRow == 75 || iRow == 79) && CellId_ct27[0] + 1 == iCol)
                    {
                        string maLoaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct29 = "BH80";
                        }
                        mainSheet.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = ct29;
                    }
                    //CHỈ TIÊU 31
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78)) && CellId_ct27[0] + 1 == iCol)
                    {
                        string maLoaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct30 = "BH81";
                        }
                        mainSheet.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = ct30;
                    }
                    //CHỈ TIÊU 35
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78) || (iRow == 81 || iRow == 82)) && CellId_ct27[0] + 1 == iCol)
                    {
                        string maLoaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct32 = "BH83";
                        }
                        mainSheet.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = ct32;
                    }
                    //CHỈ TIÊU 41
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78) || (iRow >= 81 && iRow <= 84) || (iRow == 86 || iRow == 87)) && CellId_ct27[0] + 1 == iCol)
                    {
                        string maLoaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct36 = "BH89";
                        }
                        mainSheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct36;
                    }
                    //CHỈ TIÊU 45
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78) || (iRow >= 81 && iRow <= 84) || (iRow == 86 || iRow == 87) || (iRow == 89 || iRow == 90)) && CellId_ct27[0] + 1 == iCol)
                    {
                        string maLoaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct38 = "BH91";
                        }
                        mainSheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = ct38;
                    }
                    //CHỈ TIÊU 47
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78) || (iRow >= 81 && iRow <= 84) || (iRow == 86 || iRow == 87) || (iRow >= 89 && iRow <= 92)) && CellId_ct27[0] + 1 == iCol)
                    {
                        string maLoaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct40 = "BH93";
                        }
                        mainSheet.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = ct40;
                    }
                    //CHỈ TIÊU 43
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78) || (iRow >= 81 && iRow <= 84) || (iRow == 86 || iRow == 87) || (iRow == 89 || iRow == 90 || iRow == 91)) && CellId_ct29[0] + 1 == iCol)
                    {
                        //trigger update Ct5
                        tinhCt5(winFpSpread, ToKhaiInfo);
                    }
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], sheetInfo, 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Xu ly su kien change cell tren phu luc 01
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Only acts while the appendix is the active sheet.
                if (sheetIndex == 1)
                {
                    SheetView dynamicSheet = winFpSpread.Sheets[1];
                    if (idxPL1_ColU + 1 == iCol)
                    {
                        // Editing column U copies that row's AV formula into its AB cell. iRow - 1
                        // turns the one-based event row into a Cells index.
                        dynamicSheet.Cells[(int)iRow - 1, idxPL1_ColAB].Formula = dynamicSheet.Cells[(int)iRow - 1, idxPL1_ColAV].Formula;
                    }   
                }   
                // Sheet 1's cell types are saved even when nothing above changed.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region "Button Click"
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // idxRow and idxCol are compared with the parsed indexes directly, without the +1
                // that CellChange_0 applies.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    //TỜ KHAI CHÍNH
                    SheetView sheetMain = winFpSpread.Sheets[0];
                    // Ticking the agent box clears the unit box, and the reverse branch does the
                    // opposite. Unticking a box leaves the other one alone, so both can end up
                    // empty. Validate_0 then flags that when an agent tax code exists.
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        bool temp1 = Convert.ToBoolean(sheetMain.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (temp1) sheetMain.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                        return; 
                    }
                    if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool temp2 = Convert.ToBoolean(sheetMain.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (temp2) sheetMain.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                        return;
                    }    
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion    

        /// <summary>
        /// Copies the AV formula into the AB cell of every row in the appendix table, using
        /// DataLocationTemplateRowStart - 1 as the first row index. With no appendix sheet info, or
        /// no rows, nothing is changed.
        /// </summary>
        private void tinhCt5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView dynamicSheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo dynamicSheetInfo = ToKhaiInfo.SheetInfos[1];
                //TỜ KHAI PHỤC LỤC 1
                if (dynamicSheetInfo != null)
                {
                    HTKKCMCTableInfo tableInfo = dynamicSheetInfo.Tables[0];
                    int rowBase = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        dynamicSheet.Cells[rowBase + i, idxPL1_ColAB].Formula = dynamicSheet.Cells[rowBase + i, idxPL1_ColAV].Formula;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region Validate
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The Validate methods report only through the tab colours they set, so those
                // colours are read right after they run.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // A pink tab on either sheet fails the check at once, before levelWarning is
                // applied.
                if ((winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink) ||
                    (winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink))
                    return false;

                // levelWarning maps a tab index to a level: 2 means error (pink) and 1 means
                // warning. Yellow is applied only to a tab that is currently white. Any other value
                // sets the tab to white.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int key = item.Key;
                    int value = item.Value;
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Yellow;
                    else if (value != 1 && value != 2) winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.White;
                }
                // A yellow tab still counts as valid.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView mainSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo mainSheetInfo = ToKhaiInfo.SheetInfos[0];
                int valiCounter = 0;

                // Message texts are read from E19, E25, E31 and E32 on the main sheet.
                string messageRequired = HTKKFile.GetMessage(mainSheet, CellId_E19);
                string messagePink = HTKKFile.GetMessage(mainSheet, CellId_E25);
                string messagePinkCT31 = HTKKFile.GetMessage(mainSheet, CellId_E31);
                string messagePinkCT34 = HTKKFile.GetMessage(mainSheet, CellId_E32);

                bool isDonVi = Convert.ToBoolean(mainSheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool isDaiLy = Convert.ToBoolean(mainSheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                // Old marks are cleared first, so a case that now passes no longer shows pink.
                HTKKFile.RemoveValidate(mainSheet, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                HTKKFile.RemoveValidate(mainSheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                // The item 16 rule applies only when an agent tax code exists. Both boxes ticked
                // gets one message, neither ticked gets the required-field message.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isDonVi && isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(mainSheet, CellId_ct16_daily[1], CellId_ct16_daily[0], messagePink, 0);
                        HTKKFile.SetNodeBackGroundPink(mainSheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], messagePink, 0);
                        valiCounter = 2;
                    }
                    else if (!isDonVi && !isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(mainSheet, CellId_ct16_daily[1], CellId_ct16_daily[0], messageRequired, 0);
                        HTKKFile.SetNodeBackGroundPink(mainSheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], messageRequired, 0);
                        valiCounter = 2;
                    }

                }

                
                string loaiTien = mainSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // These are the rows of the seven totals. Each entered AV value is compared with
                // the value the sheet computes in BG (BH for VND) for the same row.
                int[] arrayRowIds = { 76, 80, 81, 83, 89, 91, 93 };
                for (int k = 0; k < arrayRowIds.Length; k++)
                {
                    int[] cellId_AV = GeneralFunctions.ArrayCellId("AV_" + arrayRowIds[k]);
                    int[] cellId_BH = GeneralFunctions.ArrayCellId((loaiTien == "VND" ? "BH_" : "BG_") + arrayRowIds[k]);
                    double valueBH = ConvertHelpers.ConvertToDouble(mainSheet.Cells[cellId_BH[1], cellId_BH[0]].Value);
                    double valueAV = ConvertHelpers.ConvertToDouble(mainSheet.Cells[cellId_AV[1], cellId_AV[0]].Value);
                    // The allowed gap is 0.1% of the computed value, capped by currency.
                    double deltaValue = 0;

                    // Clearing first means an AV total that is back in range loses its earlier
                    // pink mark.
                    HTKKFile.RemoveValidateBackGround(mainSheet, cellId_AV[1], cellId_AV[0]);
                    if (loaiTien != "VND")
                    {
                        // Example: computed 1,000 gives a gap of 1, while computed 10,000 gives
                        // 10, which is capped to 5.
                        deltaValue = (Math.Abs(valueBH) * 0.001 < 5.0 ? Math.Abs(valueBH) * 0.001 : 5.0);
                    }
                    else
                    {
                        // Example: computed 50,000,000 gives a gap of 50,000, so an entry of
                        // 50,040,000 passes and 50,060,000 fails. Computed 200,000,000,000 is
                        // capped to 100,000.
                        deltaValue = (Math.Abs(valueBH) * 0.001 < 100000.0 ? Math.Abs(valueBH) * 0.001 : 100000.0);
                    }          
                    // Absolute values are compared, so an entry of -100 against a computed 100
                    // passes.
                    if (Math.Abs(valueAV) > Math.Abs(valueBH) + deltaValue || Math.Abs(valueAV) < Math.Abs(valueBH) - deltaValue)
                    {
                        if (loaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(mainSheet, cellId_AV[1], cellId_AV[0], messagePinkCT31, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(mainSheet, cellId_AV[1], cellId_AV[0], messagePinkCT34, 0);
                        }
                        valiCounter = 2;
                    }
                }

                // The tab colour shows the worst result found. Pink makes isValidDuLieuTK return
                // false.
                if (valiCounter == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (valiCounter == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView mainSheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo mainSheetInfo = ToKhaiInfo.SheetInfos[1];
                int valiCounter = 0;
                // Messages come from E19 and E13 on the appendix sheet.
                string messageRequired = HTKKFile.GetMessage(mainSheet, CellId_E19);
                string messageSlgChuaXh = HTKKFile.GetMessage(mainSheet, CellId_E13);

                HTKKCMCTableInfo tableInfo = mainSheetInfo.Tables[0];
                // Subtracting one turns the one-based template row into a Cells index for the
                // first data row.
                int rowBase = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // Sized from RowsInfo. Only positions 0 to 4 are filled on each row, in the column
                // order D, L, U, AB, AL.
                string[] values = new string[tableInfo.RowsInfo.Cells.Count];
                bool slgChuaXHet = false;
                HTKKCMCCellInfo cellInfo_pathU29 = mainSheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path == "pathU29";
                });
                HTKKCMCCellInfo cellInfo_pathA15 = mainSheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path == "PLuc_01_DK/tongCong";
                });
                int[] arrayCellId_U33 = GeneralFunctions.ArrayCellId("K_19");
                // The K_19 value decides below whether AB amounts are required.
                double valueA15 = ConvertHelpers.ConvertToDouble(mainSheet.Cells[arrayCellId_U33[1], arrayCellId_U33[0]].Value);
                for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                {
                    values[0] = mainSheet.Cells[rowBase + j, idxPL1_ColD].Text;
                    values[1] = mainSheet.Cells[rowBase + j, idxPL1_ColL].Text;
                    values[2] = ConvertHelpers.ConvertToString(mainSheet.Cells[rowBase + j, idxPL1_ColU].Value);
                    values[3] = ConvertHelpers.ConvertToString(mainSheet.Cells[rowBase + j, idxPL1_ColAB].Value);
                    values[4] = mainSheet.Cells[rowBase + j, idxPL1_ColAL].Text;

                    // Marks whether this row must be checked. Any such row also makes the pathU29
                    // check below apply.
                    bool checkValidate = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, values);
                    if (checkValidate) slgChuaXHet = true;
                    // Marks are cleared before the skip, so rows that no longer need checking lose
                    // old pink marks.
                    HTKKFile.RemoveValidate(mainSheet, rowBase + j, idxPL1_ColD, false);
                    HTKKFile.RemoveValidate(mainSheet, rowBase + j, idxPL1_ColL, false);
                    HTKKFile.RemoveValidate(mainSheet, rowBase + j, idxPL1_ColU, false);
                    HTKKFile.RemoveValidateBackGround(mainSheet, rowBase + j, idxPL1_ColAB);
                    if (!checkValidate) continue;

                    // The D cell may be empty, but when it is filled it must pass CheckMaSoThue.
                    if (!string.IsNullOrEmpty(values[0]) && !ValidateBase.CheckMaSoThue(values[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(mainSheet, rowBase + j, idxPL1_ColD, messageSlgChuaXh, 0);
                        valiCounter = 2;
                    }
                    if (string.IsNullOrEmpty(values[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(mainSheet, rowBase + j, idxPL1_ColL, messageRequired, 0);
                        valiCounter = 2;
                    }
                    // The U amount must convert to a non-zero number.
                    if (ConvertHelpers.ConvertToDouble(values[2]) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(mainSheet, rowBase + j, idxPL1_ColU, messageRequired, 0);
                        valiCounter = 2;
                    }
                    // AB may be zero only when K_19 is zero.
                    if ((ConvertHelpers.ConvertToDouble(values[3]) == 0) && (valueA15 != 0))
                    {
                        HTKKFile.SetNodeBackGroundPink(mainSheet, rowBase + j, idxPL1_ColAB, messageRequired, 0);
                        valiCounter = 2;
                    }
                }
                // The static cells' template indexes are one-based, so each is lowered by one to
                // address Cells.
                double valueU29 = Convert.ToDouble(mainSheet.Cells[cellInfo_pathU29.CellTemplate.RowIndex - 1, cellInfo_pathU29.CellTemplate.ColIndex - 1].Value);
                double valueA15_A = Convert.ToDouble(mainSheet.Cells[cellInfo_pathA15.CellTemplate.RowIndex - 1, cellInfo_pathA15.CellTemplate.ColIndex - 1].Value);
                double valueK19 = Convert.ToDouble(mainSheet.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Value);

                // When any row was checked, the pathU29 cell must equal exactly 100, so 99.5
                // fails. When no row was checked, its mark is cleared whatever the value.
                if (valueU29 != 100 && slgChuaXHet)
                {
                    HTKKFile.SetNodeBackGroundPink(mainSheet, cellInfo_pathU29.CellTemplate.RowIndex - 1, cellInfo_pathU29.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(mainSheet, CellId_E28), 0);
                    valiCounter = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(mainSheet, cellInfo_pathU29.CellTemplate.RowIndex - 1, cellInfo_pathU29.CellTemplate.ColIndex - 1);
                }

                // The appendix tab colour shows the worst result found on this sheet.
                if (valiCounter == 2) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (valiCounter == 1) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion Validate
    }
}
