/*
 * Applies currency-code formatting and rewires formulas on the spreadsheet sheets of a declaration
 * and its appendices. AutoBindData_5 formats nine columns on every data row of the
 * idxPL03_04GDLK_ND132 sheet with the period's unit code. CellChange_0 handles edits on sheet 0: a
 * change to the currency cell reformats cells on sheets 0 and 1 and switches the ct27–ct40
 * formulas between BG and BH column references, and edits to listed rows rewrite single formulas
 * or call tinhCt5. CellChange_1 copies a row's AV formula into AB when column U changes on sheet
 * 1. Each method ends by saving the sheet's cell types, and on an exception it logs the method
 * name and rethrows.
 */
using FarPoint.Win.Spread;
using System;
using System.IO;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public partial class CellChangeFormulaUpdater
    {
        #region Autobind init data

        #region Các bga_HamDung

        /// <summary>
        /// Builds one "###"-separated address list and formats it in a single changFormatCell call.
        /// For example, with rowStart 10 and two rows the list is
        /// "D_10###G_10###…###Y_10###D_11###…###Y_11###", which is 18 addresses before the trailing
        /// separator is cut.
        /// </summary>
        public void AutoBindData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {                
                SheetView sheet = winFpSpread.Sheets[idxPL03_04GDLK_ND132];
                var sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_04GDLK_ND132];
                // When the sheet has no sheet info, nothing is formatted and cell types are not
                // saved.
                if (sheetInfo != null)
                {
                    // Only the first table of the sheet is formatted.
                    var table = sheetInfo.Tables[0];
                    var rowStart = table.Location.DataLocationTemplateRowStart;
                    var templateId = new string[] { "D_", "G_", "J_", "M_", "O_", "Q_", "S_", "U_", "Y_" };
                    var formatRange = "";
                    // The loop is row-major, so all nine columns of a row come before the next
                    // row. Row numbers are built from the template start row plus the offset.
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        for (int j = 0; j < templateId.Length; j++)
                        {
                            formatRange += templateId[j] + (rowStart + i) + "###";
                        }
                    }
                    // This drops the trailing "###" separator. If RowsValues is empty, formatRange
                    // is still "" and no format is applied. The same holds for the appendix loop
                    // further down.
                    System.String formatCurrency = PeriodInfo.DonViTinhMa;
                    // The period's unit code (DonViTinhMa) is the format argument passed to
                    // changFormatCell.
                    if (formatRange.Length > 0)
                    {
                        formatRange = formatRange.Substring(0, formatRange.Length - 3);
                        GeneralFunctions.changFormatCell(sheet, formatRange, formatCurrency);
                    }

                    // Runs even when no rows were formatted, so the sheet info always gets the
                    // current cell types.
                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[idxPL03_04GDLK_ND132], ToKhaiInfo.SheetInfos[idxPL03_04GDLK_ND132], 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // The exception is logged first and then thrown again, so the caller still sees
                // the failure.
                throw ex;
            }
        }
        #endregion
        #endregion

        #region CellChange Column
        /// <summary>
        /// CellId_* arrays hold a zero-based column at [0] and row at [1]. iRow and iCol are
        /// one-based, hence the "+ 1" in every comparison and the [1],[0] order when indexing
        /// Cells.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var idxCurSheet = winFpSpread.ActiveSheetIndex;
                var thisSheetInfo = ToKhaiInfo.SheetInfos[0];
                #region Cell change tại Phụ lục 03-4/GDLK-ND 132
                // Edits on any other active sheet skip all formula work. Only the cell-type save
                // below runs.
                if (idxCurSheet == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    // These defaults are plain cell references, so each target cell mirrors its BG
                    // cell. They switch to the matching BH cell when the currency code is "VND".
                    var BG76 = "BG76";
                    var BG80 = "BG80";
                    var BG81 = "BG81";
                    var BG83 = "BG83";
                    var BG89 = "BG89";
                    var BG91 = "BG91";
                    var BG93 = "BG93";
                    string formatRange, sValue;
                    // LoaiTien
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        // There are 16 AV cells: rows 74–83, 86 and 89–93. All are reformatted
                        // with the selected currency code.
                        formatRange = "AV_74" + "###"
                                            + "AV_75" + "###"
                                            + "AV_76" + "###"
                                            + "AV_77" + "###"
                                            + "AV_78" + "###"
                                            + "AV_79" + "###"
                                            + "AV_80" + "###"
                                            + "AV_81" + "###"
                                            + "AV_82" + "###"
                                            + "AV_83" + "###"
                                            + "AV_86" + "###"
                                            + "AV_89" + "###"
                                            + "AV_90" + "###"
                                            + "AV_91" + "###"
                                            + "AV_92" + "###"
                                            + "AV_93";
                        // The currency code cell's text does two jobs: it is the format code and
                        // it is the value compared against "VND".
                        sValue = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheet, formatRange, sValue);
                        // The comparison is exact and case-sensitive. Any other text, including
                        // empty, keeps the BG references.
                        if (sValue == "VND")
                        {
                            BG76 = "BH76";
                            BG80 = "BH80";
                            BG81 = "BH81";
                            BG83 = "BH83";
                            BG89 = "BH89";
                            BG91 = "BH91";
                            BG93 = "BH93";
                        }
                        // All seven formulas are rewritten on every currency change. Switching
                        // from VND back to another code therefore restores the BG references.
                        sheet.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = BG76; //ct[27] = "BG76";
                        sheet.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = BG80; //ct[29] = "BG80";
                        sheet.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = BG81; //ct[30] = "BG81";
                        sheet.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = BG83; //ct[32] = "BG83";
                        sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = BG89; //ct[36] = "BG89";
                        sheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = BG91; //ct[38] = "BG91";
                        sheet.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = BG93; //ct[40] = "BG93";

                        /// format cell Loại tiền
                        SheetView sheetPL1 = winFpSpread.Sheets[1];
                        var sheetInfoPL1 = ToKhaiInfo.SheetInfos[1];
                        // Sheet 1 formatting and the tinhCt5 recalculation happen only when sheet
                        // 1 has sheet info.
                        if (sheetInfoPL1 != null)
                        {
                            var tablePL1 = sheetInfoPL1.Tables[0];
                            //Phụ lục 01/DKTNDN - Bảng kê trích khấu trừ trước khi chuyển đổi
                            var rowStart_Bang1 = tablePL1.Location.DataLocationTemplateRowStart;
                            formatRange = "";
                            // One AB address is added per data row of sheet 1's first table. An
                            // empty table leaves the list empty, so nothing is formatted.
                            for (int i = 0; i < tablePL1.RowsValues.Count; i++)
                            {
                                formatRange += "AB_" + (rowStart_Bang1 + i) + "###";
                            }
                            if (formatRange.Length > 0)
                            {
                                formatRange = formatRange.Substring(0, formatRange.Length - 3);
                                GeneralFunctions.changFormatCell(sheetPL1, formatRange, sValue);
                            }

                            //Mục I. Chênh lệch do chuyển đổi 
                            formatRange = "";
                            // Requires a static cell with path "PLuc_01_DK/tongCong". If none is
                            // found, tongCong is null, the next line throws, and the catch block
                            // logs and rethrows.
                            var tongCong = sheetInfoPL1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                            formatRange = "AB_" + tongCong.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(sheetPL1, formatRange, sValue);

                            // Mục IV. Chênh lệch do chuyển đổi 
                            formatRange = "K_19";
                            // K_19 is formatted as a fixed address, not through a lookup.
                            GeneralFunctions.changFormatCell(sheetPL1, formatRange, sValue);

                            /// tính toán
                            tinhCt5(winFpSpread, ToKhaiInfo);
                        }
                    }
                    // The blocks below are checked independently, so one edit can rewrite several
                    // formulas. For example, editing row 77 in ct27's column matches this block
                    // and the ct30, ct32, ct36, ct38 and ct40 blocks. Editing row 75 matches only
                    // the ct29 block. None of these blocks calls tinhCt5.
                    if (iRow >= 77 && iRow <= 78 && CellId_ct27[0] + 1 == iCol)
                    {
                        sValue = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        // Each block rereads the currency code and only replaces its own variable.
                        // Every variable starts as BG, so non-VND codes keep BG references.
                        if (sValue == "VND")
                        {
                            BG76 = "BH76";
                        }
                        sheet.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = BG76;
                    }
                    if ((iRow == 75 || iRow == 79) && CellId_ct27[0] + 1 == iCol)
                    {
                        sValue = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (sValue == "VND")
                        {
                            BG80 = "BH80";
                        }
                        sheet.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = BG80;
                    }
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78)) && CellId_ct27[0] + 1 == iCol)
                    {
                        sValue = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (sValue == "VND")
                        {
                            BG81 = "BH81";
                        }
                        sheet.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = BG81;
                    }
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78)
                        || iRow == 81 || iRow == 82)
                        && CellId_ct27[0] + 1 == iCol)
                    {
                        sValue = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (sValue == "VND")
                        {
                            BG83 = "BH83";
                        }
                        sheet.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = BG83;
                    }
                    // This row set grows block by block: ct36 adds rows 81–84 and 86–87 to ct32's
                    // set. ct38 then adds 89–90, and ct40 adds 91–92.
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78)
                        || (iRow >= 81 && iRow <= 84)
                        || iRow == 86 || iRow == 87)
                        && CellId_ct27[0] + 1 == iCol)
                    {
                        sValue = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (sValue == "VND")
                        {
                            BG89 = "BH89";
                        }
                        sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = BG89;
                    }
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78)
                        || (iRow >= 81 && iRow <= 84)
                        || iRow == 86 || iRow == 87 || iRow == 89 || iRow == 90)
                        && CellId_ct27[0] + 1 == iCol)
                    {
                        sValue = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (sValue == "VND")
                        {
                            BG91 = "BH91";
                        }
                        sheet.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = BG91;
                    }
                    if ((iRow == 74 || (iRow >= 76 && iRow <= 78)
                        || (iRow >= 81 && iRow <= 84)
                        || iRow == 86 || iRow == 87 || (iRow >= 89 && iRow <= 92))
                        && CellId_ct27[0] + 1 == iCol)
                    {
                        sValue = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (sValue == "VND")
                        {
                            BG93 = "BH93";
                        }
                        sheet.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = BG93;
                    }

                    // Thay đổi cột ct_27
                    if ((iRow == 74
                        || (iRow >= 76 && iRow <= 78)
                        || (iRow >= 81 && iRow <= 84)
                        || iRow == 86 || iRow == 87 || iRow == 89 || iRow == 90 || iRow == 91)
                        && CellId_ct29[0] + 1 == iCol)
                    {
                        // Triggered only by edits in ct29's column for rows 74, 76–78, 81–84,
                        // 86–87 and 89–91.
                        tinhCt5(winFpSpread, ToKhaiInfo);
                    }
                }
                #endregion

                // Sheet 0's cell types are saved after every call, whichever sheet is active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region CellChange Phụ lục 01
        /// <summary>
        /// On sheet 1, an edit in column U copies that row's AV formula into AB. iRow is one-based,
        /// so iRow 15 writes row index 14. The zero-based column index idxPL1_ColU is compared
        /// against the one-based iCol with "+ 1".
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var idxCurSheet = winFpSpread.ActiveSheetIndex;
                var thisSheetInfo = ToKhaiInfo.SheetInfos[0];
                #region Cell change tại Phụ lục 01 - Bảng kê trích khấu trừ trước khi chuyển đổi
                if (idxCurSheet == 1)
                {
                    SheetView sheet = winFpSpread.Sheets[1];
                    // Thay đổi cột kiemDinhGT
                    if (idxPL1_ColU + 1 == iCol)
                    {
                        sheet.Cells[(int)iRow - 1, idxPL1_ColAB].Formula = sheet.Cells[(int)iRow - 1, idxPL1_ColAV].Formula;
                    }
                }
                #endregion

                // Sheet 1's cell types are saved even when the active sheet is not sheet 1.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex)
            {
                // Logs the failing method's name with the exception and then rethrows, matching
                // the other handlers.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
