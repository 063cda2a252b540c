/*
 * Binds and checks a two-sheet FarPoint spreadsheet form: sheet 0 is a single main form and sheet
 * 1 holds repeating table rows. AutoBindData_0 and AutoBindData_1 set the starting checkbox
 * values, number formats and decimal places from the code read at BG_61. CellChange_0 and
 * CellChange_1 redo that formatting and reassign formulas when the user edits watched cells, and
 * ButtonClick_0 stops two checkbox cells from being ticked together. Validate_0 marks failing
 * cells pink and colours tab 0, Validate_1 colours tab 1, and isValidDuLieuTK turns the tab
 * colours into a pass or fail result. Most cell positions come from "column_row" strings turned
 * into arrays whose [0] is the column index and [1] the row index.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state besides fixed cell positions, so every method works only on the spreadsheet
    /// and info objects passed in. Each method logs any exception under its own method name and
    /// then rethrows it.
    /// </summary>
    public class DkTainMisaren02TT80Nckt251
    {
        //Tờ khai 
        private string cellId_ct01Val = "O_30";
        /// <summary>
        /// O_30, P_30 and Q_30 are three checkbox cells, and AutoBindData_0 ticks exactly one of
        /// them when the period value is "1", "2" or "3".
        /// </summary>
        private string cellId_ct02Val = "P_30";
        private string cellId_ct03Val = "Q_30";
        /// <summary>
        /// These properties parse their string on every access, unlike cellTenTHQT_TK and
        /// cellMaTHQT_TK, which are parsed once when the object is created.
        /// </summary>
        private int[] CellId_ct01Val { get { return GeneralFunctions.ArrayCellId(cellId_ct01Val); } }//Sửa bổ sung
        private int[] CellId_ct02Val { get { return GeneralFunctions.ArrayCellId(cellId_ct02Val); } }//Sửa bổ sung
        private int[] CellId_ct03Val { get { return GeneralFunctions.ArrayCellId(cellId_ct03Val); } }//Sửa bổ sung
        /// <summary>
        /// Q_49 and Y_49 are a checkbox pair. ButtonClick_0 keeps them from both being ticked, and
        /// Validate_0 requires exactly one to be ticked when TTinChung.mstDLyThue has a value.
        /// </summary>
        private string cellId_ct16_donvi = "Q_49";
        private string cellId_ct16_daily = "Y_49";
        private int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); } }
        private int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); } }
        /// <summary>
        /// An edit to Q_61 triggers reformatting in CellChange_0, but the code that drives the
        /// formatting is always read from BG_61, never from Q_61 itself.
        /// </summary>
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("Q_61"); } }
        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BG_61"); } }
        /// <summary>
        /// Receives a fixed text that AutoBindData_0 picks from the period value.
        /// </summary>
        private int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");
        /// <summary>
        /// A "###"-separated list of cell paths, the same form AutoBindData_1 builds for sheet 1
        /// rows; it is passed to changFormatCell together with the BG_61 code.
        /// </summary>
        private string cellFormat = "AV_74###AV_75###AV_77###AV_78###AV_79";
        /// <summary>
        /// The three total cells AV_75, AV_77 and AV_79, whose formulas CellChange_0 switches
        /// between the BG and BH columns of the same row.
        /// </summary>
        private int[] CellId_ct28 { get { return GeneralFunctions.ArrayCellId("AV_75"); } }
        private int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId("AV_77"); } }
        private int[] CellId_ct32 { get { return GeneralFunctions.ArrayCellId("AV_79"); } }

        /// <summary>
        /// Zero-based column indexes on sheet 1; the event handlers add one before comparing them
        /// with the one-based iCol they receive.
        /// </summary>
        private int idxPL1_ColAO { get { return HTKKFile.ColumnLettersToIndex("AO") - 1; } }
        private int idxPL1_ColY { get { return HTKKFile.ColumnLettersToIndex("Y") - 1; } }
        private int idxPL1_ColAF { get { return HTKKFile.ColumnLettersToIndex("AF") - 1; } }
        private int idxPL1_ColBG { get { return HTKKFile.ColumnLettersToIndex("BG") - 1; } }
        private int idxPL1_ColBI { get { return HTKKFile.ColumnLettersToIndex("BI") - 1; } }

        /// <summary>
        /// Validate_0 and Validate_1 pass some of these column E cells to HTKKFile.GetMessage to
        /// get the texts they attach to pink cells.
        /// </summary>
        private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
        private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
        private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        private int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }//Sửa bổ sung
        private int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }//Sửa bổ sung
        private int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }//Sửa bổ sung
        private int[] CellId_E31 { get { return GeneralFunctions.ArrayCellId("E_31"); } }
        private int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        private int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }//Sửa bổ sung

        /// <summary>
        /// Prepares sheet 0. It ticks one of three checkboxes from the period, presets the Q_49 and
        /// Y_49 pair, and copies TenQuyetToan and MaQuyetToan into H_30 and I_30. It then formats
        /// the amount cells by the BG_61 code and sets the decimal places of AV_75.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sht = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Value "1" ticks O_30, "2" ticks Q_30 and "3" ticks P_30; each case clears the
                // other two and writes a matching text to X_31. Any other value, null included,
                // falls to default and leaves all four cells as they are.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "1":
                        sht.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                        sht.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                        sht.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        sht.Cells[CellId_X31[1], CellId_X31[0]].Text = "3751";
                        break;
                    case "2":
                        sht.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        sht.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                        sht.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                        sht.Cells[CellId_X31[1], CellId_X31[0]].Text = "3801";
                        break;
                    case "3":
                        sht.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        sht.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = true;
                        sht.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        sht.Cells[CellId_X31[1], CellId_X31[0]].Text = "3951";
                        break;
                    default:
                        break;
                }

            //lấy đơn vị hạch toán hoặc đại lý  
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // When mstDLyThue is null or empty, both checkbox cells go through
                    // ChangeValueCell with the same arguments.
                    GeneralFunctions.ChangeValueCell(sht, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sht, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    // The Y_49 tick is preset only when IsReadDataFile is false; when that flag is
                    // true the cell keeps its current value. Q_49 is left alone in both cases.
                    if (!sheetInfo.IsReadDataFile)
                        sht.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                #region Cơ quan thuế quản lý
                // The name and code are written together, and only when the code is non-empty;
                // otherwise H_30 and I_30 keep their current values.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sht.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sht.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
                #endregion

                // The code is read as cell text, so the "USD" test below must match exactly, case
                // included.
                string maLoaiTienVal = sht.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sht, cellFormat, maLoaiTienVal);

                // "USD" gives AV_75 six decimal places; any other code, an empty one included,
                // gives zero.
                int dec_count = 0;
                if (maLoaiTienVal.Equals("USD"))
                {
                    dec_count = 6;
                }
                else
                {
                    dec_count = 0;
                }
                int[] celltongAV_75 = GeneralFunctions.ArrayCellId("AV_75");
                // The cast throws if AV_75 does not hold a number cell type, which ends in the
                // catch below. Otherwise the type object is changed and then assigned back to the
                // cell.
                NumberCellType numberCellTypeTongAV75 = (NumberCellType)sht.Cells[celltongAV_75[1], celltongAV_75[0]].CellType;
                numberCellTypeTongAV75.DecimalPlaces = dec_count;
                sht.Cells[celltongAV_75[1], celltongAV_75[0]].CellType = numberCellTypeTongAV75;
                // Only LoaiToKhai "B" sets Q_61 as locked; for other values the lock state is left
                // as it was.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sht.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;//CTQ 02207
                }
                // Runs after every type and format change above, so those changes are already in
                // place when it is called.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;           
            }
        }
        /// <summary>
        /// Formats the AO and AF cells of every data row on sheet 1, plus the tongCot7 total row,
        /// by the BG_61 code read from sheet 0. Nothing happens when SheetInfos[1] is null.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)//CTQ 02442
        {
            try
            {
                SheetView sht = winFpSpread.Sheets[0];
                SheetView shtPL = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];


                if (sheetInfo != null)
                {
                    string xmlCellPathAO = "";
                    string xmlCellPathAF = "";
                    // Each table adds one path per stored row, numbered from its template start
                    // row. For example, a table starting at 20 with three rows adds
                    // "AO_20###AO_21###AO_22###".
                    for (int k = 0; k < sheetInfo.Tables.Count; k++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[k];
                        int tableRowStart = table.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            xmlCellPathAO = xmlCellPathAO + "AO_" + (tableRowStart + i) + "###";
                            xmlCellPathAF = xmlCellPathAF + "AF_" + (tableRowStart + i) + "###";
                        }
                    }
                    // These lines drop the trailing "###" separator. With no data rows the string
                    // is empty and is left as it is.
                    if (xmlCellPathAO.Length >= 3)
                        xmlCellPathAO = xmlCellPathAO.Substring(0, xmlCellPathAO.Length - 3);
                    if (xmlCellPathAF.Length >= 3)
                        xmlCellPathAF = xmlCellPathAF.Substring(0, xmlCellPathAF.Length - 3);
                    // The code comes from sheet 0, so sheet 1's format follows whatever BG_61
                    // holds at bind time.
                    string maLoaiTienVal = sht.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                    GeneralFunctions.changFormatCell(shtPL, xmlCellPathAO, maLoaiTienVal);
                    GeneralFunctions.changFormatCell(shtPL, xmlCellPathAF, maLoaiTienVal);

                    xmlCellPathAO = "";
                    // The total cell is found by its path and only its row is used, so its AO cell
                    // gets the same format as the data rows.
                    HTKKCMCCellInfo cellTongCot7Bang1 = sheetInfo.StaticCells.Find(cell => cell.Path == "PL02_1_TAIN_MISAREN/BangSLuongVaDThu/tongCot7");
                    xmlCellPathAO = "AO_" + cellTongCot7Bang1.CellTemplate.RowIndex;
                    GeneralFunctions.changFormatCell(shtPL, xmlCellPathAO, maLoaiTienVal);

                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                }
            }
            #region
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            #endregion

        }
        /// <summary>
        /// Handles edits on sheet 0, where iRow and iCol are one-based. An edit to Q_61 reformats
        /// both sheets and resets the total formulas. Edits in the AV column from iRow 72 onward
        /// reset the formula of each total they affect.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Unless sheet 0 is active, only the final save runs.
                int sheetActive = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetActive == 0)
                {
                    SheetView sht = winFpSpread.Sheets[0];
                    // These are the defaults for codes other than "VND". They are locals, so each
                    // call rebuilds them and a "VND" switch from an earlier call does not carry
                    // over.
                    string formula_75 = "BG75";
                    string formula_77 = "BG77";
                    string formula_79 = "BG79";
                    // Adding one turns the zero-based stored indexes into the one-based iRow and
                    // iCol.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string maLoaiTienVal = sht.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sht, cellFormat, maLoaiTienVal);

                        int dec_count = 0;
                        if (maLoaiTienVal.Equals("USD"))
                        {
                            dec_count = 6;
                        }
                        else
                        {
                            dec_count = 0;
                        }
                        int[] celltongAV_75 = GeneralFunctions.ArrayCellId("AV_75");
                        NumberCellType numberCellTypeTongAV75 = (NumberCellType)sht.Cells[celltongAV_75[1], celltongAV_75[0]].CellType;
                        numberCellTypeTongAV75.DecimalPlaces = dec_count;
                        sht.Cells[celltongAV_75[1], celltongAV_75[0]].CellType = numberCellTypeTongAV75;

                        // For example, code "VND" gives AV_75 = BH75, AV_77 = BH77 and AV_79 =
                        // BG79, while any other code gives BG75, BG77 and BG79.
                        if (maLoaiTienVal == "VND")
                        {
                            formula_75 = "BH75";
                            formula_77 = "BH77";
                            formula_79 = "BG79";
                        }
                        sht.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = formula_75;
                        sht.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = formula_77;
                        sht.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = formula_79;
                        #region changeTypeCell
                        SheetView shtPL = winFpSpread.Sheets[1];
                        HTKKCMCSheetInfo sheetInfoPL = ToKhaiInfo.SheetInfos[1];

                        // This does the same path building and formatting as AutoBindData_1, then
                        // swaps the AO formulas on every data row. If SheetInfos[1] is null, sheet
                        // 1 is skipped, but sheet 0's formulas above are already set.
                        if (sheetInfoPL != null)
                        {
                            string xmlCellPathAO = "";
                            string xmlCellPathAF = "";
                            for (int k = 0; k < sheetInfoPL.Tables.Count; k++)
                            {
                                HTKKCMCTableInfo table = sheetInfoPL.Tables[k];
                                int tableRowStart = table.Location.DataLocationTemplateRowStart;
                                for (int i = 0; i < table.RowsValues.Count; i++)
                                {
                                    xmlCellPathAO = xmlCellPathAO + "AO_" + (tableRowStart + i) + "###";
                                    xmlCellPathAF = xmlCellPathAF + "AF_" + (tableRowStart + i) + "###";
                                }
                            }
                            if (xmlCellPathAO.Length >= 3)
                                xmlCellPathAO = xmlCellPathAO.Substring(0, xmlCellPathAO.Length - 3);
                            if (xmlCellPathAF.Length >= 3)
                                xmlCellPathAF = xmlCellPathAF.Substring(0, xmlCellPathAF.Length - 3);
                           
                            GeneralFunctions.changFormatCell(shtPL, xmlCellPathAO, maLoaiTienVal);
                            GeneralFunctions.changFormatCell(shtPL, xmlCellPathAF, maLoaiTienVal);

                            // Path rows are one-based, so direct cell indexing subtracts one. Each
                            // AO formula is copied from column BI of the same row for "VND", or
                            // from column BG for any other code.
                            for (int k = 0; k < sheetInfoPL.Tables.Count; k++)
                            {
                                HTKKCMCTableInfo table = sheetInfoPL.Tables[k];
                                int tableRowStart = table.Location.DataLocationTemplateRowStart;
                                for (int i = 0; i < table.RowsValues.Count; i++)
                                {
                                    if (maLoaiTienVal == "VND")
                                    {
                                        shtPL.Cells[tableRowStart + i - 1, idxPL1_ColAO].Formula = shtPL.Cells[tableRowStart + i - 1, idxPL1_ColBI].Formula;
                                    }
                                    else
                                    {
                                        shtPL.Cells[tableRowStart + i - 1, idxPL1_ColAO].Formula = shtPL.Cells[tableRowStart + i - 1, idxPL1_ColBG].Formula;
                                    }
                                }
                            }
                            // The tongCot7 row gets the same format as in AutoBindData_1, and then
                            // sheet 1's cell types are saved.
                            xmlCellPathAO = "";
                            HTKKCMCCellInfo cellTongCot7Bang1 = sheetInfoPL.StaticCells.Find(cell => cell.Path == "PL02_1_TAIN_MISAREN/BangSLuongVaDThu/tongCot7");
                            xmlCellPathAO = "AO_" + cellTongCot7Bang1.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(shtPL, xmlCellPathAO, maLoaiTienVal);
                            GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                        }
                        #endregion
                    }
                    #region CTQ 02417
                    // An edit in AV's column resets AV_75's formula for iRow 72 to 74, AV_77's for
                    // 72 to 76 and AV_79's for 72 to 78. An edit at 72 therefore resets all three,
                    // and each block reads the code again.
                    if (72 <= iRow && iRow <= 74 && CellId_ct28[0] + 1 == iCol)
                    {
                        string maLoaiTien = sht.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            formula_75 = "BH75";
                        }
                        sht.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = formula_75;
                    }
                    if (72 <= iRow && iRow <= 76 && CellId_ct30[0] + 1 == iCol)
                    {
                        string maLoaiTien = sht.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            formula_77 = "BH77";
                        }
                        sht.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = formula_77;
                    }
                    if (72 <= iRow && iRow <= 78 && CellId_ct32[0] + 1 == iCol)
                    {
                        string maLoaiTien = sht.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            formula_79 = "BG79";
                        }
                        sht.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = formula_79;
                    }
                    #endregion
                }
                // Sheet 0's cell types are saved on every call, even when sheet 0 is not active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;                
            }
        }

        /// <summary>
        /// When sheet 1 is active, an edit in column Y or AF copies the BI formula (code "VND") or
        /// the BG formula (any other code) into column AO of the edited row. This way AO follows
        /// the code read from sheet 0.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)//CTQ 02442
        {
            try
            {
                int sheetActive = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetActive == 1)
                {
                    SheetView sht = winFpSpread.Sheets[0];
                    SheetView shtPL = winFpSpread.Sheets[1];
                    string maLoaiTienVal = sht.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                    // The cast of iRow - 1 turns the one-based long row into a zero-based index;
                    // for example, iRow 20 writes row index 19.
                    if (idxPL1_ColY + 1 == iCol || idxPL1_ColAF + 1 == iCol)
                    {
                        if(maLoaiTienVal=="VND"){
                            shtPL.Cells[(int)(iRow - 1), idxPL1_ColAO].Formula =shtPL.Cells[(int)(iRow - 1), idxPL1_ColBI].Formula;
                        }else{
                            shtPL.Cells[(int)(iRow - 1), idxPL1_ColAO].Formula =shtPL.Cells[(int)(iRow - 1), idxPL1_ColBG].Formula;
                        }
                    }
                }
                // Sheet 1's cell types are saved whichever sheet is active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex) {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Ticking Q_49 or Y_49 clears the other, while unticking one leaves the other alone. Both
        /// can therefore end up clear, which Validate_0 flags when mstDLyThue is set.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sht = winFpSpread.Sheets[0];
                    // Unlike the CellChange handlers, idxRow and idxCol are compared with the
                    // stored indexes directly, without adding one.
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean gives false for a null cell value, so an empty
                        // checkbox counts as unticked.
                        bool check_daily = Convert.ToBoolean(sht.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (check_daily)
                            sht.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;

                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool check_donvi = Convert.ToBoolean(sht.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (check_donvi)
                            sht.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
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
        /// Reruns Validate_0 so tab 0's colour is current, then fails only if either tab is pink; a
        /// yellow tab still passes.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // The result depends only on tab colours. Sheet 1's colour is whatever the last
                // Validate_1 left, because only sheet 0 is revalidated here.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;                
            }
        }
        /// <summary>
        /// Checks sheet 0 and sets its tab colour. Every failing check marks its cell pink with a
        /// message and raises sheetStatus to 2. Each checked cell is otherwise cleared of an
        /// earlier mark, so a corrected cell loses its pink on the next run.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sht = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // 0 means white, 1 yellow and 2 pink; this method only ever sets 2.
                int sheetStatus = 0;
                string errThongTinKTThue = HTKKFile.GetMessage(sht, CellId_E19);
                string errThue = HTKKFile.GetMessage(sht, CellId_E25);
                string errTGThue = HTKKFile.GetMessage(sht, CellId_E31);
                string errSTThue = HTKKFile.GetMessage(sht, CellId_E32);
                string errThongTinChung = HTKKFile.GetMessage(sht, CellId_E13);
                bool ct16_donvi = Convert.ToBoolean(sht.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool ct16_daily = Convert.ToBoolean(sht.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                // Kiểm tra CT16 : Đại lý thuế
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // With mstDLyThue set, exactly one of Q_49 and Y_49 must be ticked: both
                    // ticked gets E25's message and neither ticked gets E19's. Without mstDLyThue,
                    // both cells are just cleared.
                    if (ct16_donvi && ct16_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sht, CellId_ct16_daily[1], CellId_ct16_daily[0], errThue, 0);
                        HTKKFile.SetNodeBackGroundPink(sht, CellId_ct16_donvi[1], CellId_ct16_donvi[0], errThue, 0);
                        sheetStatus = 2;
                    }
                    else if (!ct16_donvi && !ct16_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sht, CellId_ct16_daily[1], CellId_ct16_daily[0], errThongTinKTThue, 0);
                        HTKKFile.SetNodeBackGroundPink(sht, CellId_ct16_donvi[1], CellId_ct16_donvi[0], errThongTinKTThue, 0);
                        sheetStatus = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sht, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                        HTKKFile.RemoveValidate(sht, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sht, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                    HTKKFile.RemoveValidate(sht, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                }
                //ctq_02406 - kiểm tra mst hợp lệ or không
                int[] cellMSdonvi_thue = GeneralFunctions.ArrayCellId("Y_47");
                string mst_donvi_thue = sht.Cells[cellMSdonvi_thue[1], cellMSdonvi_thue[0]].Text;
                // The mark is removed first, so an empty Y_47 passes; only a non-empty value that
                // fails ValidateBase.CheckMaSoThue turns pink.
                HTKKFile.RemoveValidate(sht, cellMSdonvi_thue[1], cellMSdonvi_thue[0], false);
                if (!string.IsNullOrEmpty(mst_donvi_thue))
                {
                    if (!ValidateBase.CheckMaSoThue(mst_donvi_thue))
                    {
                        HTKKFile.SetNodeBackGroundPink(sht, cellMSdonvi_thue[1], cellMSdonvi_thue[0], errThongTinChung, 0);
                        sheetStatus = 2;
                    }
                }
                //CTQ 02447
                string loaiTienVal = sht.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;//CTQ 02447 01
                // Each total at AV_75, AV_77 and AV_79 is compared with the reference value in
                // column BG of its row, or column BH when the code is "VND".
                int[] cell_row = { 75, 77, 79 };
                for (int i = 0; i < cell_row.Length; i++)
                {
                    int[] cellTN = GeneralFunctions.ArrayCellId("AV_" + cell_row[i]);
                    int[] cellTyGia = GeneralFunctions.ArrayCellId("BG_" + cell_row[i]);
                    if (loaiTienVal == "VND"){
                        cellTyGia = GeneralFunctions.ArrayCellId("BH_" + cell_row[i]);
                    }
                    double valueTyGia = ConvertHelpers.ConvertToDouble(sht.Cells[cellTyGia[1], cellTyGia[0]].Value);
                    double valueTN = ConvertHelpers.ConvertToDouble(sht.Cells[cellTN[1], cellTN[0]].Value);
                    #region CTQ 02447
                    double ptyGiaPham_VND = 0;
                    HTKKFile.RemoveValidateBackGround(sht, cellTN[1], cellTN[0]);
                    if (loaiTienVal != "VND")
                    {
                        // The tolerance is 0.1% of the reference value, capped at 5 for codes
                        // other than "VND". For example, reference 25000 gives min(25, 5) = 5, so
                        // the total must lie from 24995 to 25005; reference 1000 gives a tolerance
                        // of 1.
                        ptyGiaPham_VND = Math.Abs(valueTyGia) * 0.001 < 5 ? Math.Abs(valueTyGia) * 0.001 : 5;
                    }
                    else{
                        // For "VND" the cap is 100000, reached only from a reference of 100000000
                        // upward. A reference of 5000000 gives 5000, so totals from 4995000 to
                        // 5005000 pass.
                        ptyGiaPham_VND = Math.Abs(valueTyGia) * 0.001 < 100000 ? Math.Abs(valueTyGia) * 0.001 : 100000;
                    }

                    // Absolute values are compared, so the sign of either cell is ignored. A zero
                    // reference gives zero tolerance, and then only a zero total passes.
                    if (Math.Abs(valueTN) > Math.Abs(valueTyGia) + ptyGiaPham_VND
                        || Math.Abs(valueTN) < Math.Abs(valueTyGia) - ptyGiaPham_VND)
                    {
                        // The message depends on the code: E31's text for codes other than "VND",
                        // and E32's for "VND".
                        if (loaiTienVal != "VND"){
                            HTKKFile.SetNodeBackGroundPink(sht, cellTN[1], cellTN[0], errTGThue, 0);
                        }else{
                            HTKKFile.SetNodeBackGroundPink(sht, cellTN[1], cellTN[0], errSTThue, 0);
                        }
                        sheetStatus = 2;
                    }
                    #endregion
                }
                //Tiền thuế được xác nhận
                    int[] cell_rows_inNhom = { 71, 72, 73, 75, 76 };
                    // Column AN must hold text on rows 71, 72, 73, 75 and 76; row 74 is not in the
                    // list. Each cell is cleared before it is checked.
                    for (int i = 0; i < cell_rows_inNhom.Length; i++)
                    {
                        int[] cellAN = GeneralFunctions.ArrayCellId("AN_" + cell_rows_inNhom[i]);
                        HTKKFile.RemoveValidate(sht, cellAN[1], cellAN[0], false);
                        string ANVal = sht.Cells[cellAN[1], cellAN[0]].Text;
                        if (string.IsNullOrEmpty(ANVal))
                        {
                            HTKKFile.SetNodeBackGroundPink(sht, cellAN[1], cellAN[0], errThongTinKTThue, 0);
                            sheetStatus = 2;
                        }
                    }

                // The tab colour is this method's only overall result, and isValidDuLieuTK reads
                // it right after calling here.
                if (sheetStatus == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (sheetStatus == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;           
            }
        }
        /// <summary>
        /// Sets tab 1's colour from its own sheetStatus, using the messages held in sheet 1's E13
        /// and E19 cells.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)//CTQ 02442
        {
            try
            {
                SheetView shtPL = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPL = ToKhaiInfo.SheetInfos[1];
                // Same scale as in Validate_0: 2 gives pink, 1 yellow and 0 white.
                int sheetStatus = 0;
                string errThongTinKTThue = HTKKFile.GetMessage(shtPL, CellId_E19);
                string errThongTinChung = HTKKFile.GetMessage(shtPL, CellId_E13);
                bool errNoRowData = false;
                //CTQ 02442----------
                for (int i = 0; i < sheetInfoPL.Tables.Count; i++)
                {
                    HTKKCMCTableInfo table = sheetInfoPL.Tables[0];
                    int tableRowStart = table.Location.DataLocationTemplateRowStart - 1;
                    string[] arrCellsName = new string[table.RowsInfo.Cells.Count];
                    int k = 0;
                    while (k < table.RowsValues.Count)
                    {
                        k++;
                    }
                }
                //End CTQ 02442----------

                if (sheetStatus == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (sheetStatus == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;           
            }
        }
    }
}
