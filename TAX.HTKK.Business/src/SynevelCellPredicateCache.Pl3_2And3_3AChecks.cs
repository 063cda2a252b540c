/*
 * Validates two appendix sheets of a FarPoint spreadsheet declaration. Failing cells are marked
 * pink through HTKKFile.SetNodeBackGroundPink, and each sheet's tab is coloured by the worst level
 * found. Both methods start from the level stored in levelWarning for their sheet index. They
 * clear earlier marks with HTKKFile.RemoveValidate before re-checking a cell, raise the level to 2
 * on any failure, then paint the tab pink for 2, yellow for 1, or white otherwise. checkPL3_2
 * checks fixed cells addressed by column letter and row number, while checkPL3_3A walks the tables
 * in the sheet metadata, checking header fields per table and then every data row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.ObjectMappings;
using FarPoint.Win.Spread;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using System.Drawing;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class SynevelCellPredicateCache
    {
        /// <summary>
        /// Checks the PL03_2 sheet: each D cell in the listed rows must be at least H plus M of the
        /// same row, and at least one of those D cells must be non-zero.
        /// </summary>
        private void checkPL3_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {
                int result = 0;
                // TryGetValue leaves result at 0 when no level is stored for this sheet, so the
                // tab ends white unless a check fails; a stored 1 with no new failure keeps it
                // yellow.
                levelWarning.TryGetValue(idxPL03_2, out result);
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[idxPL03_2];
                // A hidden sheet is not checked at all, and its tab colour is left as it was.
                if (sheet.Visible == true)
                {
                    // These are sheet row numbers (rows 32 to 34 are skipped), joined with the
                    // letters D, H and M to form cell ids such as "D_27".
                    int[] cols = { 27, 28, 29, 30, 31, 35, 36, 37, 38, 39 };

                    // Trường hợp có dòng nào đó trong kỳ trước hoặc kỳ này hoặc luỹ kế > 0
                    bool checkAny = false;
                    for (int i = 0; i < cols.Length; i++)
                    {
                        // ArrayCellId's result is used with index 1 as the row and index 0 as the
                        // column when addressing sheet.Cells.
                        int[] arrD = GeneralFunctions.ArrayCellId("D_" + cols[i]);
                        int[] arrH = GeneralFunctions.ArrayCellId("H_" + cols[i]);
                        int[] arrM = GeneralFunctions.ArrayCellId("M_" + cols[i]);

                        // Only the D cell is cleared, because every mark this method sets lands on
                        // a D cell; clearing first keeps a mark from a previous pass from
                        // lingering once the value is corrected.
                        HTKKFile.RemoveValidate(sheet, arrD[1], arrD[0], false);
                        double d = ConvertHelpers.ConvertToDouble(sheet.Cells[arrD[1], arrD[0]].Value);
                        double h = ConvertHelpers.ConvertToDouble(sheet.Cells[arrH[1], arrH[0]].Value);
                        double m = ConvertHelpers.ConvertToDouble(sheet.Cells[arrM[1], arrM[0]].Value);

                        // Example: D = 100, H = 60, M = 50 gives 100 < 110, so D is flagged with
                        // the E_56 message; D = 110 would pass.
                        if (d < h + m)
                        {
                            // Khởi tạo và cập nhật thông báo cho cột D
                            HTKKFile.SetNodeBackGroundPink(sheet, arrD[1], arrD[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_56")), 0);
                            result = 2;
                        }

                        // Any single non-zero D in the ten rows is enough to satisfy the second
                        // rule.
                        if (d != 0)
                        {
                            checkAny = true;
                        }
                    }

                    // This loop runs after the first so the clearing above has already happened;
                    // when every D is zero, all ten D cells get the E_29 message.
                    for (int i = 0; i < cols.Length; i++)
                    {
                        if (checkAny == false)
                        {
                            int[] arrD = GeneralFunctions.ArrayCellId("D_" + cols[i]);
                            // Khởi tạo và cập nhật thông báo cho cột D
                            HTKKFile.SetNodeBackGroundPink(sheet, arrD[1], arrD[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            result = 2;
                        }
                    }

                    // The level 1 branch is reached only through a value already stored in
                    // levelWarning, since this method sets nothing but 2.
                    if (result == 2) winFpSpread.TabStrip[idxPL03_2].BackColor = System.Drawing.Color.Pink;
                    else if (result == 1) winFpSpread.TabStrip[idxPL03_2].BackColor = System.Drawing.Color.Yellow;
                    else winFpSpread.TabStrip[idxPL03_2].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the method before the tab is coloured; it is only logged under
                // this method's name.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Checks the PL03_3a sheet table by table. Header fields are checked once per table,
        /// including a rule that no two tables repeat the same combination of agency text and
        /// project flag. Each data row is checked for required cells, the tax-code format and the
        /// AZ code rule, with messages taken from cells of the sheet via HTKKFile.GetMessage.
        /// </summary>
        private void checkPL3_3A(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {
                int result = 0;
                // As in checkPL3_2, a missing entry leaves result at 0, and a stored level can
                // only be raised by this pass.
                levelWarning.TryGetValue(idxPL03_3a, out result);
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxPL03_3a];
                // Without sheet metadata there are no tables to walk, so the method returns before
                // touching the tab colour.
                if (sheetInfo == null) return;
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[idxPL03_3a];

                // Lấy mã và tên cơ quan thuế cấp trên của cơ quan thuế quản lý
                string valCQTCapTrenQuanLyTen = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // These read the last sheet of the spread in column E. ColumnLettersToIndex is
                // 1-based, hence the -1. The row-25 text read just above is used throughout as the
                // message for empty required cells.
                string valCQTCapTrenQuanLyMa = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string valNdm0 = sheet.FpSpread.Sheets[sheet.FpSpread.Sheets.Count - 1].Cells[64, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // Messages are fetched once here rather than per row; each argument is a cell id
                // whose text GetMessage returns.
                string msg30 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_30"));
                string msg205 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_205"));
                string msg65 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_65"));
                string msg66 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_66"));
                string msg74 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_74"));
                string msg75 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_75"));
                string msg76 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_76"));
                string msg213 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_213"));
                string msg214 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_214"));
                string msg215 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_215"));


                // All these column numbers are 1-based: they are reduced by 1 for sheet.Cells and
                // RemoveValidate, but passed unchanged to CheckKhongDuocLonHonNamHienTai.
                int colUudaitenS1 = HTKKFile.ColumnLettersToIndex("D");
                int colUudaimasoS1 = HTKKFile.ColumnLettersToIndex("F");
                int colsggcnhtnS1 = HTKKFile.ColumnLettersToIndex("I");
                int colsdtS1 = HTKKFile.ColumnLettersToIndex("K");
                int colpcucs1 = HTKKFile.ColumnLettersToIndex("L");
                int colsoloaicnhtns1 = HTKKFile.ColumnLettersToIndex("AZ");
                int colndpt1 = HTKKFile.ColumnLettersToIndex("Q");
                int colsphat1 = HTKKFile.ColumnLettersToIndex("U");
                int colsdiachihtns1 = HTKKFile.ColumnLettersToIndex("W");
                // This is the same AZ column as colsoloaicnhtns1, so both AZ reads below see the
                // same text.
                int coluulsoloaicnhtns1 = HTKKFile.ColumnLettersToIndex("AZ");
                int coluulsphat1 = HTKKFile.ColumnLettersToIndex("U");
                int coluulsdiachihtns1 = HTKKFile.ColumnLettersToIndex("W");

                if (sheetInfo != null)
                {
                    // Declared outside the table loop so a key repeated in a later table is caught
                    // against every earlier table.
                    List<string> _allUuDaiText = new List<string>();
                    for (int idx = 0; idx < sheetInfo.Tables.Count; idx++)
                    {
                        HTKKCMCTableInfo tbl = sheetInfo.Tables[idx];
                        // The template start row is 1-based; subtracting 1 gives the sheet row of
                        // the table's first data row.
                        int firstRowIdxS1 = tbl.Location.DataLocationTemplateRowStart - 1;

                        // Kiểm tra tổng trong phụ lục
                        string[] sumStrings = new string[tbl.RowsInfo.Cells.Count];

                        // Header cells are located by their Path. If a path is absent, Find
                        // returns null and the dereference below throws, which the catch only
                        // logs, leaving the tab colour unchanged.
                        HTKKCMCCellInfo uuDaiTen = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ten"));
                        HTKKCMCCellInfo uuDaiMa = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("uuDai_ma"));
                        HTKKCMCCellInfo duAnCheck = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("duAn"));
                        HTKKCMCCellInfo pathCucThue23 = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("pathCucThue23"));
                        HTKKCMCCellInfo pathMaCucThue23 = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("pathMaCucThue23"));

                        HTKKCMCCellInfo ct10_ten = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ten"));
                        HTKKCMCCellInfo ct10_ma = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct10_ma"));
                        HTKKCMCCellInfo ct09c_ten = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ten"));
                        HTKKCMCCellInfo ct09c_ma = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09c_ma"));
                        HTKKCMCCellInfo ct09b_ten = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ten"));
                        HTKKCMCCellInfo ct09b_ma = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09b_ma"));
                        HTKKCMCCellInfo ct09a_ten = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ten"));
                        HTKKCMCCellInfo ct09a_ma = tbl.Header.StaticCells.Find(cell => cell.Path.Equals("ct09a_ma"));

                        // Clears previous marks on the header cells this table can flag, so the
                        // results reflect only the current pass.
                        HTKKFile.RemoveValidate(sheet, uuDaiTen.CellTemplate.RowIndex - 1, uuDaiTen.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, duAnCheck.CellTemplate.RowIndex - 1, duAnCheck.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, pathCucThue23.CellTemplate.RowIndex - 1, pathCucThue23.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, ct10_ten.CellTemplate.RowIndex - 1, ct10_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, ct09c_ten.CellTemplate.RowIndex - 1, ct09c_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, ct09b_ten.CellTemplate.RowIndex - 1, ct09b_ten.CellTemplate.ColIndex - 1, false);
                        HTKKFile.RemoveValidate(sheet, ct09a_ten.CellTemplate.RowIndex - 1, ct09a_ten.CellTemplate.ColIndex - 1, false);

                        // The duAn cell value is converted to a bool; it selects which side of the
                        // "0247" rule applies to every row of this table.
                        bool valUuDaiDuAn = ConvertHelpers.ConvertToBool(sheet.Cells[duAnCheck.CellTemplate.RowIndex - 1, duAnCheck.CellTemplate.ColIndex - 1].Value);
                        string valUuDaiText = sheet.Cells[uuDaiMa.CellTemplate.RowIndex - 1, uuDaiMa.CellTemplate.ColIndex - 1].Text;
                        string valCQTQuanLyTen = sheet.Cells[pathMaCucThue23.CellTemplate.RowIndex - 1, pathMaCucThue23.CellTemplate.ColIndex - 1].Text;
                        string valCQTQuanLyMa = sheet.Cells[ct10_ma.CellTemplate.RowIndex - 1, ct10_ma.CellTemplate.ColIndex - 1].Text;
                        // The duplicate key joins the pathMaCucThue23 text, the ct10_ma text and
                        // the bool's text, e.g. "A" + "B" + true gives "ABTrue"; two tables with
                        // that same combination collide.
                        string valNam = string.Concat(valCQTQuanLyTen, valCQTQuanLyMa, valUuDaiDuAn);

                        // Only the second and later occurrences are flagged, on the pathCucThue23,
                        // ct10_ten and duAn cells, because the first occurrence is what gets added
                        // to the list.
                        if (_allUuDaiText.Contains(valNam))
                        {
                            // thông báo lỗi
                            HTKKFile.SetNodeBackGroundPink(sheet, pathCucThue23.CellTemplate.RowIndex - 1, pathCucThue23.CellTemplate.ColIndex - 1, msg213, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet, ct10_ten.CellTemplate.RowIndex - 1, ct10_ten.CellTemplate.ColIndex - 1, msg213, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet, duAnCheck.CellTemplate.RowIndex - 1, duAnCheck.CellTemplate.ColIndex - 1, msg213, 0);
                            result = 2;
                        }
                        else _allUuDaiText.Add(valNam);

                        // The code is read from the uuDai_ma cell, but an empty value is flagged
                        // on the uuDai_ten cell.
                        if (string.IsNullOrEmpty(valUuDaiText))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, uuDaiTen.CellTemplate.RowIndex - 1, uuDaiTen.CellTemplate.ColIndex - 1, valCQTCapTrenQuanLyTen, 0);
                            result = 2;
                        }
                        // For the UU_DAI_KHAC_TINH case, the helpers each return true when they
                        // found an error; only the returned flag is used here to raise the level.
                        if (valUuDaiText == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapCQT(sheet, pathCucThue23, pathMaCucThue23, ct10_ten, ct10_ma)) result = 2;
                            if (CheckCQTKhac_TSC(sheet, TTinChung.maCQTCapCuc, pathCucThue23, pathMaCucThue23)) result = 2;
                        }
                        if (valUuDaiText == UU_DAI_KHAC_TINH)
                        {
                            if (CheckBatNhapTinh(sheet, ct09c_ten, ct09c_ma, ct09b_ten, ct09b_ma, ct09a_ten, ct09a_ma)) result = 2;
                        }

                        // One iteration per data row, addressed as firstRowIdxS1 + row;
                        // RowsValues.Count sets how many rows are checked.
                        for (int row = 0; row < tbl.RowsValues.Count; row++)
                        {
                            //3. Mã số thuế
                            //3. Ngày bắt đầu
                            //3. Số dự án đầu tư
                            HTKKFile.RemoveValidate(sheet, firstRowIdxS1 + row, colUudaitenS1 - 1, false);
                            // Only the columns this loop can mark are cleared; AZ is read but
                            // never marked, since AZ failures are reported on column L.
                            HTKKFile.RemoveValidate(sheet, firstRowIdxS1 + row, colUudaimasoS1 - 1, false);
                            HTKKFile.RemoveValidate(sheet, firstRowIdxS1 + row, colsggcnhtnS1 - 1, false);
                            HTKKFile.RemoveValidate(sheet, firstRowIdxS1 + row, colsdtS1 - 1, false);
                            HTKKFile.RemoveValidate(sheet, firstRowIdxS1 + row, colpcucs1 - 1, false);
                            HTKKFile.RemoveValidate(sheet, firstRowIdxS1 + row, colndpt1 - 1, false);
                            HTKKFile.RemoveValidate(sheet, firstRowIdxS1 + row, colsphat1 - 1, false);
                            HTKKFile.RemoveValidate(sheet, firstRowIdxS1 + row, colsdiachihtns1 - 1, false);

                            string valUudaitenS1 = sheet.Cells[firstRowIdxS1 + row, colUudaitenS1 - 1].Text;
                            string valUudaimasoS1 = sheet.Cells[firstRowIdxS1 + row, colUudaimasoS1 - 1].Text;
                            string valsggcnhtnS1 = sheet.Cells[firstRowIdxS1 + row, colsggcnhtnS1 - 1].Text;
                            string valsdtS1 = sheet.Cells[firstRowIdxS1 + row, colsdtS1 - 1].Text;
                            string valpcucS1 = sheet.Cells[firstRowIdxS1 + row, colpcucs1 - 1].Text;
                            string valsoloaicnhtnS1 = sheet.Cells[firstRowIdxS1 + row, colsoloaicnhtns1 - 1].Text;
                            string valndptS1 = sheet.Cells[firstRowIdxS1 + row, colndpt1 - 1].Text;
                            string valsphatS1 = sheet.Cells[firstRowIdxS1 + row, colsphat1 - 1].Text;
                            string valsdiachihtnsS1 = sheet.Cells[firstRowIdxS1 + row, colsdiachihtns1 - 1].Text;
                            string uulsoloaicnhtnS1 = sheet.Cells[firstRowIdxS1 + row, coluulsoloaicnhtns1 - 1].Text;

                            // This helper takes the 1-based row (hence the + 1) and the 1-based U
                            // and W columns. It runs after U and W were cleared, so its marks
                            // survive this pass.
                            if (CheckKhongDuocLonHonNamHienTai(sheet, firstRowIdxS1 + row + 1, coluulsphat1)) result = 2;
                            if (CheckKhongDuocLonHonNamHienTai(sheet, firstRowIdxS1 + row + 1, coluulsdiachihtns1)) result = 2;




                            //3. Cột 3: Tên doanh nghiệp, cột 4: mã số thuế, cột 5: ngày bắt đầu, cột 6 số dự án đầu tư
                            if (string.IsNullOrEmpty(valUudaitenS1))
                            {
                                // Khởi tạo và cập nhật thông báo
                                HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colUudaitenS1 - 1, valCQTCapTrenQuanLyTen, 0);
                                result = 2;
                            }

                            // An empty column F raises nothing. A non-empty one is checked by
                            // format, and the rule depends on whether the header code equals
                            // UU_DAI_KHAC_TINH.
                            if (!string.IsNullOrEmpty(valUudaimasoS1))
                            {
                                if (!string.IsNullOrEmpty(valUudaimasoS1) && valUuDaiText != UU_DAI_KHAC_TINH)
                                {
                                    // Outside the UU_DAI_KHAC_TINH case, any length is passed
                                    // straight to CheckMaSoThue, and a failure uses msg205.
                                    if (!ValidateBase.CheckMaSoThue(valUudaimasoS1))
                                    {
                                        // Khởi tạo và cập nhật thông báo
                                        HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colUudaimasoS1 - 1, msg205, 0);
                                        result = 2;
                                    }
                                }
                                else
                                {
                                    // In the UU_DAI_KHAC_TINH case, the length picks the rule: 5
                                    // characters use CheckMaSoThue5So (msg66), 13 or 14 use
                                    // CheckMaSoThue (msg30), and any other length, e.g. 10, is
                                    // rejected with msg65.
                                    if (valUudaimasoS1.Length == 5)
                                    {
                                        if (!ValidateBase.CheckMaSoThue5So(valUudaimasoS1))
                                        {
                                            // Khởi tạo và cập nhật thông báo
                                            HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colUudaimasoS1 - 1, msg66, 0);
                                            result = 2;
                                        }
                                    }
                                    else if (valUudaimasoS1.Length == 13 || valUudaimasoS1.Length == 14)
                                    {
                                        if (!ValidateBase.CheckMaSoThue(valUudaimasoS1))
                                        {
                                            // Khởi tạo và cập nhật thông báo
                                            HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colUudaimasoS1 - 1, msg30, 0);
                                            result = 2;
                                        }
                                        else if (valUudaimasoS1.Substring(0, 10) != TTinChung.mst.Substring(0, 10))
                                        {
                                            // Reached for a valid 13 or 14 character code whose
                                            // first ten characters differ from the first ten of
                                            // TTinChung.mst. That Substring needs mst to hold at
                                            // least ten characters; a shorter one throws into the
                                            // catch.
                                            HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colUudaimasoS1 - 1, msg74, 0);
                                            result = 2;
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colUudaimasoS1 - 1, msg65, 0);
                                        result = 2;
                                    }
                                }
                            }

                            // Column K must be filled; like every empty required cell here, it is
                            // flagged with the text read from the last sheet.
                            if (string.IsNullOrEmpty(valsdtS1))
                            {
                                // Khởi tạo và cập nhật thông báo cho cột dự án đầu tư
                                HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colsdtS1 - 1, valCQTCapTrenQuanLyTen, 0);
                                result = 2;
                            }
                            // The L, AZ and duAn rules form one chain and all report on column L,
                            // so only the first failing link is shown for a row.
                            if (string.IsNullOrEmpty(valpcucS1))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colpcucs1 - 1, valCQTCapTrenQuanLyTen, 0);
                                result = 2;
                            }
                            else if (string.IsNullOrEmpty(valsoloaicnhtnS1))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colpcucs1 - 1, msg215, 0);
                                result = 2;
                            }
                            else
                            {

                                // With duAn checked, AZ must read exactly "0247" (msg75); with it
                                // unchecked, AZ must be anything but "0247" (msg76).
                                if (valUuDaiDuAn)
                                {
                                    if (uulsoloaicnhtnS1 != "0247")
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colpcucs1 - 1, msg75, 0);
                                        result = 2;
                                    }
                                }
                                else
                                {
                                    if (uulsoloaicnhtnS1 == "0247")
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colpcucs1 - 1, msg76, 0);
                                        result = 2;
                                    }
                                }

                            }
                            // Column Q is required regardless of the other row checks.
                            if (string.IsNullOrEmpty(valndptS1))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, firstRowIdxS1 + row, colndpt1 - 1, valCQTCapTrenQuanLyTen, 0);
                                result = 2;
                            }
                        }
                    }
                }
                // This is reached only when no exception occurred; the level combines the stored
                // value with any failure found in this pass.
                if (result == 2) winFpSpread.TabStrip[idxPL03_3a].BackColor = System.Drawing.Color.Pink;
                else if (result == 1) winFpSpread.TabStrip[idxPL03_3a].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[idxPL03_3a].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Logging is the only handling, so a failure partway leaves earlier marks in place
                // and the tab colour as it was.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
