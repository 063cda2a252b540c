/*
 * Sets up, recalculates and checks a two-sheet Spread declaration form: sheet 0 is the main return
 * and sheet 1 an appendix table whose data rows carry amounts in columns AO and AF. The currency
 * code that every method reads from BG_61 on sheet 0 decides the choice: "VND" selects one set of
 * number formats, formulas and tolerances, and any other code selects the other. The AutoBindData
 * methods prepare each sheet on load, the CellChange methods rebuild formats and formulas after
 * edits (above all after the currency cell Q_61 changes), and ButtonClick_0 keeps two checkboxes
 * exclusive. Validate_0 marks bad cells pink and colours sheet 0's tab, and isValidDuLieuTK turns
 * the tab colours into a pass or fail. Cell addresses are "letter_row" strings that
 * GeneralFunctions.ArrayCellId turns into zero-based [column, row] pairs, which is why every
 * access is written Cells[id[1], id[0]].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Windows.Forms;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state beyond cell-address strings and arrays, so each handler reads everything it
    /// needs from the sheets and info objects on every call.
    /// </summary>
    public class DkTainMisaren02TT80Nckt284
    {
        #region Cell Id
        /// <summary>
        /// Three checkboxes on row 30. AutoBindData_0 ticks exactly one of them for each known
        /// TieuMucHachToanVal and clears the other two.
        /// </summary>
        string cellId_ct01Val = "O_30";
        string cellId_ct02Val = "P_30";
        string cellId_ct03Val = "Q_30";
        /// <summary>
        /// Each address property re-parses its string on every access, so editing the string field
        /// is enough to move the cell.
        /// </summary>
        private int[] CellId_ct01Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct01Val); // O_30
            }
        }
        private int[] CellId_ct02Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct02Val); // P_30
            }
        }
        private int[] CellId_ct03Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct03Val); // Q_30
            }
        }
        /// <summary>
        /// The unit checkbox (Q_49) and the agent checkbox (Y_49) are kept mutually exclusive by
        /// ButtonClick_0 and checked by Validate_0.
        /// </summary>
        string cellId_ct16_donvi = "Q_49";
        private int[] CellId_ct16_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); // Q_49
            }
        }
        string cellId_ct16_daily = "Y_49";
        private int[] CellId_ct16_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_daily); // Y_49
            }
        }
        /// <summary>
        /// The currency input cell. CellChange_0 compares its one-based event coordinates against
        /// this zero-based pair plus one to detect currency edits.
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("Q_61");
            }
        }
        /// <summary>
        /// Name and code of the settlement unit. They are filled by AutoBindData_0 only when the
        /// period carries a non-empty MaQuyetToan.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");
        /// <summary>
        /// BG_61 holds the currency code text ("USD", "VND", ...), and every currency-dependent
        /// branch in this class reads it from here.
        /// </summary>
        private int[] CellId_MaLoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_61");
            }
        }
        /// <summary>
        /// Receives a fixed code text from AutoBindData_0, picked by which row-30 checkbox is
        /// ticked.
        /// </summary>
        private int[] CellId_X31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_31");
            }
        }
        /// <summary>
        /// "###"-separated list of the amount cells on sheet 0 that changFormatCell reformats for
        /// the current currency; AV_76 is not in it.
        /// </summary>
        string cellFormat = "AV_74###AV_75###AV_77###AV_78###AV_79";
        /// <summary>
        /// AV_75, AV_77 and AV_79 get their formulas rewritten in CellChange_0 and are compared
        /// against BG or BH of the same row in Validate_0.
        /// </summary>
        private int[] CellId_ct28
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_75");
            }
        }
        private int[] CellId_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_77");
            }
        }
        private int[] CellId_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_79");
            }
        }
        /// <summary>
        /// ColumnLettersToIndex minus one gives the zero-based column used by the Cells indexer.
        /// Event handlers add the one back before comparing with their one-based iCol.
        /// </summary>
        private int idxPL1_ColAO
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AO") - 1;
            }
        }
        private int idxPL1_ColY
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("Y") - 1;
            }
        }
        private int idxPL1_ColAF
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AF") - 1;
            }
        }
        private int idxPL1_ColBG
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("BG") - 1;
            }
        }
        private int idxPL1_ColBI
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("BI") - 1;
            }
        }
        /// <summary>
        /// Cells E13 to E33 hold message texts that Validate_0 reads with HTKKFile.GetMessage and
        /// attaches to pink cells.
        /// </summary>
        private int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_13");
            }
        }
        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_19");
            }
        }
        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_25");
            }
        }
        private int[] CellId_E26
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_26");
            }
        }
        private int[] CellId_E27
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_27");
            }
        }
        private int[] CellId_E28
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_28");
            }
        }
        private int[] CellId_E31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_31");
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
        #endregion
        #region AutoBinData
        /// <summary>
        /// Prepares sheet 0 on load. It first sets the defaults (accounting checkboxes, agent
        /// checkbox, settlement unit), then applies currency formatting, then locks the currency
        /// for type "B", and saves the cell types last so the changes above are captured.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                #region AutoFix
                // For "1", "2" and "3", exactly one of O_30, P_30 and Q_30 is ticked and X_31 is
                // given the matching code. Any other value, or null, leaves all four cells as they
                // are.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                            sheet.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                            sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3751";
                            break;
                        // "2" ticks Q_30 (ct03) and "3" ticks P_30 (ct02), so the value order does
                        // not follow the column order.
                        case "2":
                            sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sheet.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                            sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                            sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3801";
                            break;
                        case "3":
                            sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sheet.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = true;
                            sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3951";
                            break;
                        default: break;
                    }
                }
                // With no agent tax code, both checkboxes are cleared. When it is
                // present, the agent box is ticked only on a fresh return, so a choice loaded from
                // a data file is not overwritten.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {

                    if (!sheetInfo.IsReadDataFile)
                        sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }
                // An empty or null MaQuyetToan leaves H_30 and I_30 unchanged, which keeps
                // whatever a loaded file put there.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sheet.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheet.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
                #endregion

                #region ChangeFormat
                // The currency code is read before formatting because changFormatCell picks the
                // number format for every cell in cellFormat from it.
                string maTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheet, cellFormat, maTien);

                // AV_75 gets 6 decimal places for "USD" and 0 for every other code, "VND"
                // included. For example, a USD value 1.234567 keeps all six digits, while a VND
                // value shows as a whole number.
                int dp75 = 0;
                if (maTien.Equals("USD"))
                {
                    dp75 = 6;
                }
                else
                {
                    dp75 = 0;
                }
                int[] cord_75 = GeneralFunctions.ArrayCellId("AV_75");
                FarPoint.Win.Spread.CellType.NumberCellType cellType;
                // The cast requires AV_75 to carry a NumberCellType, or it throws
                // InvalidCastException. The changed cell type is assigned back so the sheet
                // applies the new DecimalPlaces.
                cellType = (FarPoint.Win.Spread.CellType.NumberCellType)sheet.Cells[cord_75[1], cord_75[0]].CellType;
                cellType.DecimalPlaces = dp75;
                sheet.Cells[cord_75[1], cord_75[0]].CellType = cellType;
                #endregion
                // On a type "B" return the currency cell Q_61 is locked, so the currency cannot be
                // changed there.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Each handler logs under its own method name and then rethrows. Because of "throw
                // ex", the rethrown exception's stack trace starts in this catch block.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Prepares sheet 1 on load with the currency taken from sheet 0. It formats AO and AF on
        /// every data row of every table, then the AO cell of the total row. Nothing happens when
        /// SheetInfos[1] is null.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView para = winFpSpread.Sheets[0];
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo != null)
                {
                    string cellWordList = "", cellWordListAF = "";

                    // Collects one "AO_n" and one "AF_n" address for each data row, starting at
                    // the table's template start row. For example, a table starting at row 20 with
                    // two rows adds "AO_20###AO_21###".
                    for (int k = 0; k < sheetInfo.Tables.Count; k++)
                    {
                        HTKKCMCTableInfo table = sheetInfo.Tables[k];
                        int index = 0;
                        index = table.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            cellWordList = cellWordList + "AO_" + (index + i) + "###";
                            cellWordListAF = cellWordListAF + "AF_" + (index + i) + "###";
                        }
                    }
                    // Removes the trailing "###". If no table has rows, the string is empty and
                    // is left as it is.
                    if (cellWordList.Length >= 3)
                        cellWordList = cellWordList.Substring(0, cellWordList.Length - 3);
                    if (cellWordListAF.Length >= 3)
                        cellWordListAF = cellWordListAF.Substring(0, cellWordListAF.Length - 3);
                    // The currency code always comes from sheet 0 (para), since sheet 1 has no
                    // currency cell of its own here.
                    string maTienTemp = para.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                    GeneralFunctions.changFormatCell(sheet, cellWordList, maTienTemp);
                    GeneralFunctions.changFormatCell(sheet, cellWordListAF, maTienTemp);
                    cellWordList = "";
                    // Looks up the total cell by its data path. If it is absent, Find returns
                    // null, the next line throws, and the catch logs and rethrows.
                    HTKKCMCCellInfo result = sheetInfo.StaticCells.Find(cell => (cell.Path == "PL02_1_TAIN_MISAREN/BangSLuongVaDThu/tongCot7"));
                    // Only the row of the total cell is used. Its AO column is formatted like the
                    // data rows.
                    cellWordList = "AO_" + result.CellTemplate.RowIndex;
                    GeneralFunctions.changFormatCell(sheet, cellWordList, maTienTemp);
                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region CellChange
        /// <summary>
        /// Reacts to edits on sheet 0. iRow and iCol are one-based, so each target is matched as
        /// zero-based id plus one. A currency change rebuilds sheet 0's formats and AV formulas and
        /// then sheet 1's formats and AO formulas, while edits in the AV column rows re-set the
        /// individual AV formulas. Sheet 0's cell types are saved on every call.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (activeSheetIndex == 0)
                {
                    SheetView para = winFpSpread.Sheets[0];
                    #region Load công thức AV_xx nếu thay đổi loại tiền ở tờ khai 02
                    // Default sources for the AV formulas are in column BG. "VND" switches AV_75
                    // and AV_77 to BH, while AV_79 keeps BG79 for both currencies.
                    string formulaAV74 = "BG75";
                    string formulaAV76 = "BG77";
                    string formulaAV78 = "BG79";
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string maTien = para.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(para, cellFormat, maTien);
                        // Same decimal rule as in AutoBindData_0: 6 places for "USD" and 0 for any
                        // other code.
                        int size = 0;
                        if (maTien.Equals("USD"))
                        {
                            size = 6;
                        }
                        else
                        {
                            size = 0;
                        }
                        int[] cord_75 = GeneralFunctions.ArrayCellId("AV_75");
                        FarPoint.Win.Spread.CellType.NumberCellType cellType;
                        cellType = (FarPoint.Win.Spread.CellType.NumberCellType)para.Cells[cord_75[1], cord_75[0]].CellType;
                        cellType.DecimalPlaces = size;
                        para.Cells[cord_75[1], cord_75[0]].CellType = cellType;
                        if (maTien == "VND")
                        {
                            formulaAV74 = "BH75";
                            formulaAV76 = "BH77";
                            formulaAV78 = "BG79";
                        }
                        para.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = formulaAV74;
                        para.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = formulaAV76;
                        para.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = formulaAV78;

                        // Sheet 1 is reformatted from here because a currency change on sheet 0
                        // fires no event on sheet 1.
                        FarPoint.Win.Spread.SheetView paraPL1 = winFpSpread.Sheets[1];
                        HTKKCMCSheetInfo sheetInfoPL1 = ToKhaiInfo.SheetInfos[1];
                        if (sheetInfoPL1 != null)
                        {
                            string cellWordList = "", cellWordListAF = "";

                            for (int k = 0; k < sheetInfoPL1.Tables.Count; k++)
                            {
                                HTKKCMCTableInfo table = sheetInfoPL1.Tables[k];
                                int index = 0;
                                index = table.Location.DataLocationTemplateRowStart;
                                for (int i = 0; i < table.RowsValues.Count; i++)
                                {
                                    cellWordList = cellWordList + "AO_" + (index + i) + "###";
                                    cellWordListAF = cellWordListAF + "AF_" + (index + i) + "###";
                                }
                            }
                            if (cellWordList.Length >= 3)
                                cellWordList = cellWordList.Substring(0, cellWordList.Length - 3);
                            if (cellWordListAF.Length >= 3)
                                cellWordListAF = cellWordListAF.Substring(0, cellWordListAF.Length - 3);
                            GeneralFunctions.changFormatCell(paraPL1, cellWordList, maTien);
                            GeneralFunctions.changFormatCell(paraPL1, cellWordListAF, maTien);

                            // Copies the formula kept in column BI (for "VND") or BG (for any
                            // other code) into AO on each data row. The row index is the one-based
                            // template row minus one.
                            for (int k = 0; k < sheetInfoPL1.Tables.Count; k++)
                            {
                                HTKKCMCTableInfo table = sheetInfoPL1.Tables[k];
                                int index = 0;
                                index = table.Location.DataLocationTemplateRowStart;
                                for (int i = 0; i < table.RowsValues.Count; i++)
                                {
                                    if (maTien == "VND")
                                    {
                                        paraPL1.Cells[index + i - 1, idxPL1_ColAO].Formula = paraPL1.Cells[index + i - 1, idxPL1_ColBI].Formula;
                                    }
                                    else
                                    {
                                        paraPL1.Cells[index + i - 1, idxPL1_ColAO].Formula = paraPL1.Cells[index + i - 1, idxPL1_ColBG].Formula;
                                    }
                                }
                            }

                            cellWordList = "";
                            // Same total-row lookup as AutoBindData_1, with the same throw if the
                            // path is not found.
                            HTKKCMCCellInfo result = sheetInfoPL1.StaticCells.Find(cell => (cell.Path == "PL02_1_TAIN_MISAREN/BangSLuongVaDThu/tongCot7"));
                            cellWordList = "AO_" + result.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(paraPL1, cellWordList, maTien);
                            GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                        }
                    }
                    // An edit in column AV at one-based rows 72 to 74 rewrites the AV_75 formula,
                    // to BH75 for "VND" and BG75 otherwise.
                    if (iRow >= 72 && iRow <= 74 && CellId_ct28[0] + 1 == iCol)
                    {
                        string maTien = para.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maTien == "VND")
                        {
                            formulaAV74 = "BH75";
                        }
                        para.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = formulaAV74;
                    }
                    // Rows 72 to 76 in column AV rewrite AV_77, to BH77 for "VND" and BG77
                    // otherwise.
                    if (iRow >= 72 && iRow <= 76 && CellId_ct30[0] + 1 == iCol)
                    {
                        string maTien = para.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maTien == "VND")
                        {
                            formulaAV76 = "BH77";
                        }
                        para.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = formulaAV76;
                    }
                    // Rows 72 to 78 in column AV rewrite AV_79, which gets BG79 whichever currency
                    // is set.
                    if (iRow >= 72 && iRow <= 78 && CellId_ct32[0] + 1 == iCol)
                    {
                        string maTien = para.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maTien == "VND")
                        {
                            formulaAV78 = "BG79";
                        }
                        para.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = formulaAV78;
                    }
                    #endregion
                }
                // Runs on every call, even when sheet 0 is not active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reacts to edits on sheet 1. A change in column Y or AF on a row resets that row's AO
        /// formula from column BI for "VND" or from BG otherwise. Sheet 1's cell types are saved on
        /// every call.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (activeSheetIndex == 1)
                {
                    FarPoint.Win.Spread.SheetView para = winFpSpread.Sheets[0];
                    FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[1];

                    string maTien = para.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                    if (idxPL1_ColY + 1 == iCol || idxPL1_ColAF + 1 == iCol)
                    {
                        if (maTien == "VND")
                        {
                            // iRow is one-based and is cast to int and reduced by one to index the
                            // edited row.
                            sheet.Cells[(int)iRow - 1, idxPL1_ColAO].Formula = sheet.Cells[(int)iRow - 1, idxPL1_ColBI].Formula;
                        }
                        else
                        {
                            sheet.Cells[(int)iRow - 1, idxPL1_ColAO].Formula = sheet.Cells[(int)iRow - 1, idxPL1_ColBG].Formula;
                        }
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
        /// idxRow and idxCol are zero-based here and are compared directly with the ids, without
        /// the +1 used in the CellChange handlers. Ticking one of the two boxes clears the other,
        /// while unticking one leaves the other as it is.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean reads a null cell value as false.
                        bool isValue = Convert.ToBoolean(sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (isValue)
                            sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool isValue = Convert.ToBoolean(sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (isValue)
                            sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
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
        #region AutoValidate
        /// <summary>
        /// Runs only Validate_0 and then fails if either tab is pink. Tab 1's colour is whatever
        /// was last set on it, for example by Validate_1.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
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
        /// Validates sheet 0. Each check first clears its cells' earlier marks and then re-marks
        /// failures pink. Any failure sets flag to 2, and the flag decides the tab colour at the
        /// end.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView para = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int flag = 0;
                // Message texts are read from the sheet's E cells, so the wording comes from the
                // form template.
                string message1 = HTKKFile.GetMessage(para, CellId_E19);
                string message3 = HTKKFile.GetMessage(para, CellId_E25);
                string message5 = HTKKFile.GetMessage(para, CellId_E31);
                string message6 = HTKKFile.GetMessage(para, CellId_E32);
                string message9 = HTKKFile.GetMessage(para, CellId_E13);

                bool isValueDVi = Convert.ToBoolean(para.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool isValueDLy = Convert.ToBoolean(para.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                // The two checkboxes are checked only when an agent tax code is present. In that
                // case exactly one must be ticked: both ticked uses the E25 message and neither
                // ticked uses E19. Without an agent tax code the marks are removed and nothing is
                // checked.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isValueDVi && isValueDLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(para, CellId_ct16_daily[1], CellId_ct16_daily[0], message3, 0);
                        HTKKFile.SetNodeBackGroundPink(para, CellId_ct16_donvi[1], CellId_ct16_donvi[0], message3, 0);
                        flag = 2;
                    }
                    else if (!isValueDVi && !isValueDLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(para, CellId_ct16_daily[1], CellId_ct16_daily[0], message1, 0);
                        HTKKFile.SetNodeBackGroundPink(para, CellId_ct16_donvi[1], CellId_ct16_donvi[0], message1, 0);
                        flag = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(para, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                        HTKKFile.RemoveValidate(para, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(para, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                    HTKKFile.RemoveValidate(para, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                }
                // The tax code in Y_47 is optional. Its mark is always cleared first, and a
                // non-empty value that fails CheckMaSoThue is marked with the E13 message.
                int[] paraMST = GeneralFunctions.ArrayCellId("Y_47");
                string mst = para.Cells[paraMST[1], paraMST[0]].Text;
                HTKKFile.RemoveValidate(para, paraMST[1], paraMST[0], false);
                if (!string.IsNullOrEmpty(mst))
                {
                    if (!ValidateBase.CheckMaSoThue(mst))
                    {
                        HTKKFile.SetNodeBackGroundPink(para, paraMST[1], paraMST[0], message9, 0);
                        flag = 2;
                    }
                }
                string maTienhangSo = para.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                /*== QUa trinh so sanh cac cot AV va BG ==*/
                int[] cord_AV = { 75, 77, 79 };
                // Compares AV_75, AV_77 and AV_79 with the same row in column BG, or BH for "VND",
                // using absolute values.
                for (int k = 0; k < cord_AV.Length; k++)
                {
                    int[] cord_75 = GeneralFunctions.ArrayCellId("AV_" + cord_AV[k]);
                    int[] cord_79 = GeneralFunctions.ArrayCellId("BG_" + cord_AV[k]);
                    if (maTienhangSo == "VND")
                    {
                        cord_79 = GeneralFunctions.ArrayCellId("BH_" + cord_AV[k]);
                    }
                    double tienDoanhThu = ConvertHelpers.ConvertToDouble(para.Cells[cord_79[1], cord_79[0]].Value);
                    double tienThue = ConvertHelpers.ConvertToDouble(para.Cells[cord_75[1], cord_75[0]].Value);
                    double checkSame = 0;

                    // Only the background is reset here, unlike RemoveValidate used elsewhere.
                    HTKKFile.RemoveValidateBackGround(para, cord_75[1], cord_75[0]);
                    if (maTienhangSo != "VND")
                    {
                        // The tolerance is 0.1% of the reference, capped at 5 for foreign currency
                        // and at 100000 for VND. For example, a USD reference of 2000 gives a
                        // tolerance of 2, so 1998 to 2002 pass, while 10000 gives 10, capped to 5.
                        // A VND reference of 500,000,000 gives 500,000, capped to 100000.
                        checkSame = Math.Abs(tienDoanhThu) * 0.001 < 5 ? Math.Abs(tienDoanhThu) * 0.001 : 5;
                    }
                    else
                    {
                        checkSame = Math.Abs(tienDoanhThu) * 0.001 < 100000 ? Math.Abs(tienDoanhThu) * 0.001 : 100000;
                    }
                    // Values outside reference ± tolerance are marked pink, with the E31 message
                    // for foreign currency and E32 for VND.
                    if (Math.Abs(tienThue) > Math.Abs(tienDoanhThu) + checkSame || Math.Abs(tienThue) < Math.Abs(tienDoanhThu) - checkSame)
                    {
                        if (maTienhangSo != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(para, cord_75[1], cord_75[0], message5, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(para, cord_75[1], cord_75[0], message6, 0);
                        }
                        flag = 2;
                    }
                }

                /*== Check an can ==*/
                int[] cord_anCan = { 71, 72, 73, 75, 76 };
                // Cells AN_71, AN_72, AN_73, AN_75 and AN_76 must not be empty text. Each empty
                // one is marked with the E19 message.
                for (int k = 0; k < cord_anCan.Length; k++)
                {
                    int[] cord_anCan1 = GeneralFunctions.ArrayCellId("AN_" + cord_anCan[k]);
                    HTKKFile.RemoveValidate(para, cord_anCan1[1], cord_anCan1[0], false);
                    string textAnCan1 = para.Cells[cord_anCan1[1], cord_anCan1[0]].Text;
                    if (string.IsNullOrEmpty(textAnCan1))
                    {

                        HTKKFile.SetNodeBackGroundPink(para, cord_anCan1[1], cord_anCan1[0], message1, 0);
                        flag = 2;
                    }
                }

                // Validate_0 assigns flag only the value 2, so here the tab becomes either pink or
                // white.
                if (flag == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (flag == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sets sheet 1's tab colour from flag, using the same pink, yellow and white mapping as
        /// Validate_0.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView para = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                int flag = 0;
                string message1 = HTKKFile.GetMessage(para, CellId_E19);
                string message9 = HTKKFile.GetMessage(para, CellId_E13);
                bool pass = false;
                for (int index1 = 0; index1 < sheetInfo.Tables.Count; ++index1)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[0];
                    int number = table.Location.DataLocationTemplateRowStart - 1;
                    string[] messageArray1 = new string[table.RowsInfo.Cells.Count];
                    int index3 = 0;
                    while (index3 < table.RowsValues.Count)
                    {
                        ++index3;
                    }
                }
                // The colour written here is the one isValidDuLieuTK reads from TabStrip[1].
                if (flag == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (flag == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
