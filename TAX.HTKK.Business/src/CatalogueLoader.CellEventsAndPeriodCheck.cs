/*
 * Handles spreadsheet events and checks for a two-sheet form held in a FarPoint spread, with
 * template cells looked up by slash-separated path in ToKhaiInfo.SheetInfos. CellChange_1 reacts
 * to edits on sheet 1. It copies values found under the PLuc_01_1_BK_CNKD paths into cells on
 * sheet 0, and writes Excel-style formulas whose rates depend on a category code. CellClick_0
 * locks or unlocks a sheet 0 cell depending on a neighbouring cell. ValidatePeriod_ALL compares
 * the chosen period with today, and isValidDuLieuTK runs three further validators in a fixed
 * order. CellChange_1, CellClick_0 and ValidatePeriod_ALL each catch and log their own exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Newtonsoft.Json;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Tác vụ liên quan đến Kỳ tính thuế
    /// </summary>
    public partial class CatalogueLoader
    {
        #region CellChange

        /// <summary>
        /// Runs after a cell on sheet 1 changes. iRow and iCol are 1-based, like the column numbers
        /// from ColumnLettersToIndex, so every Cells indexer below subtracts 1 to reach FarPoint's
        /// 0-based cells.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView spreadSheetView = winFpSpread.Sheets[1];

                // Column letters are turned into numbers in the same base as iCol, so they can be
                // compared with it directly and, less 1, used as Cells indices.
                Int32 input = HTKKFile.ColumnLettersToIndex("F");
                Int32 input2 = HTKKFile.ColumnLettersToIndex("E");
                Int32 input3 = HTKKFile.ColumnLettersToIndex("C");
                Int32 input26 = HTKKFile.ColumnLettersToIndex("G");
                Int32 input31 = HTKKFile.ColumnLettersToIndex("AC");
                Int32 input32 = HTKKFile.ColumnLettersToIndex("AB");
                Int32 input34 = HTKKFile.ColumnLettersToIndex("K");

                Int32 input35 = HTKKFile.ColumnLettersToIndex("M");

                Int32 input42 = HTKKFile.ColumnLettersToIndex("U");
                Int32 input36 = HTKKFile.ColumnLettersToIndex("H");
                Int32 input37 = HTKKFile.ColumnLettersToIndex("J");
                Int32 input38 = HTKKFile.ColumnLettersToIndex("N");
                Int32 input40 = HTKKFile.ColumnLettersToIndex("O");
                // && binds tighter than ||, so this runs for an edit in column K on any row, or in
                // column G only on row 18. An edit in G on row 18 still skips the per-row step at
                // the end, since 18 is not above 20.
                if (iCol == input34 || iCol == input26 && iRow == 18)
                {
                    // path0 names a cell on sheet 1; the rest name sheet 0 cells in GTGT/TNCN
                    // pairs for items ct30 to ct34.
                    string path0 = "PLuc_01_1_BK_CNKD/ct19";
                    string path1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct30";
                    string path2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct30";
                    string path3 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct31";
                    string path4 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct31";
                    string path5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct32";
                    string path6 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct32";
                    string path7 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct33";
                    string path8 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct33";
                    string path9 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34";
                    string path10 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueTNCNPhatSinh/ct34";

                    // Each Find matches one static cell by Path. CellTemplate.RowIndex and
                    // ColIndex are 1-based, hence the "- 1" at every use. If a path is absent, the
                    // first dereference below throws, the catch logs it, and every later write in
                    // this call is skipped.
                    HTKKCMCCellInfo appendixCt19Cell = ToKhaiInfo.SheetInfos[1].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path0);
                    HTKKCMCCellInfo gtgtCt30Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path1);
                    HTKKCMCCellInfo tncnCt30Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path2);
                    HTKKCMCCellInfo gtgtCt31Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path3);
                    HTKKCMCCellInfo tncnCt31Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path4);
                    HTKKCMCCellInfo gtgtCt32Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path5);
                    HTKKCMCCellInfo tncnCt32Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path6);
                    HTKKCMCCellInfo gtgtCt33Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path7);
                    HTKKCMCCellInfo tncnCt33Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path8);
                    HTKKCMCCellInfo gtgtCt34Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path9);
                    HTKKCMCCellInfo tncnCt34Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path10);
                    // The two ct34 cells get sums over rows 92 to 99 of columns P and X. They are
                    // rewritten on every qualifying edit, whatever the category code.
                    spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt34Cell.CellTemplate.RowIndex - 1, gtgtCt34Cell.CellTemplate.ColIndex - 1].Formula = "SUM(P92:P99)";
                    spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt34Cell.CellTemplate.RowIndex - 1, tncnCt34Cell.CellTemplate.ColIndex - 1].Formula = "SUM(X92:X99)";
                    // The ct19 value from sheet 1 is converted to a double. This single figure is
                    // copied into one ct30–ct33 pair below.
                    double estimatedIncome08B = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[1].Cells[appendixCt19Cell.CellTemplate.RowIndex - 1, appendixCt19Cell.CellTemplate.ColIndex - 1].Value);
                    // The category code is the text of row 18 (index 17), column U on sheet 1. The
                    // comparison is exact text, so "1" or " 01" matches no case.
                    string categoryCode = winFpSpread.Sheets[1].Cells[17, input42 - 1].Text;
                    // Each case puts the figure into exactly one ct30–ct33 pair and zeros the
                    // other three, so changing the code moves the figure rather than leaving it in
                    // two places. A code outside 01 to 04 leaves all four pairs and their formulas
                    // as they were.
                    switch (categoryCode)
                    {
                        case "01":
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt30Cell.CellTemplate.RowIndex - 1, gtgtCt30Cell.CellTemplate.ColIndex - 1].Value = estimatedIncome08B;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt30Cell.CellTemplate.RowIndex - 1, tncnCt30Cell.CellTemplate.ColIndex - 1].Value = estimatedIncome08B;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt31Cell.CellTemplate.RowIndex - 1, gtgtCt31Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt31Cell.CellTemplate.RowIndex - 1, tncnCt31Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt32Cell.CellTemplate.RowIndex - 1, gtgtCt32Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt32Cell.CellTemplate.RowIndex - 1, tncnCt32Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt33Cell.CellTemplate.RowIndex - 1, gtgtCt33Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt33Cell.CellTemplate.RowIndex - 1, tncnCt33Cell.CellTemplate.ColIndex - 1].Value = 0;
                            // col30b and its siblings hold the column at [0] and the row at [1].
                            // The row is built as 90 + 2, so the texts are ROUND(L92*0.01,0) and
                            // ROUND(T92*0.005,0); for example, 1,000,000 in L92 gives 10,000.
                            spreadSheetView.FpSpread.Sheets[0].Cells[col30b[1], col30b[0]].Formula = "ROUND(L" + (90 + 2) + "*0.01,0)";
                            spreadSheetView.FpSpread.Sheets[0].Cells[col30d[1], col30d[0]].Formula = "ROUND(T" + (90 + 2) + "*0.005,0)";
                            break;
                        case "02":
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt30Cell.CellTemplate.RowIndex - 1, gtgtCt30Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt30Cell.CellTemplate.RowIndex - 1, tncnCt30Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt31Cell.CellTemplate.RowIndex - 1, gtgtCt31Cell.CellTemplate.ColIndex - 1].Value = estimatedIncome08B;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt31Cell.CellTemplate.RowIndex - 1, tncnCt31Cell.CellTemplate.ColIndex - 1].Value = estimatedIncome08B;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt32Cell.CellTemplate.RowIndex - 1, gtgtCt32Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt32Cell.CellTemplate.RowIndex - 1, tncnCt32Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt33Cell.CellTemplate.RowIndex - 1, gtgtCt33Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt33Cell.CellTemplate.RowIndex - 1, tncnCt33Cell.CellTemplate.ColIndex - 1].Value = 0;
                            // Same pattern one step on: the formulas read row 94 at rates 0.05 and
                            // 0.02.
                            spreadSheetView.FpSpread.Sheets[0].Cells[col31b[1], col31b[0]].Formula = "ROUND(L" + (92 + 2) + "*0.05,0)";
                            spreadSheetView.FpSpread.Sheets[0].Cells[col31d[1], col31d[0]].Formula = "ROUND(T" + (92 + 2) + "*0.02,0)";
                            break;
                        case "03":
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt30Cell.CellTemplate.RowIndex - 1, gtgtCt30Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt30Cell.CellTemplate.RowIndex - 1, tncnCt30Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt31Cell.CellTemplate.RowIndex - 1, gtgtCt31Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt31Cell.CellTemplate.RowIndex - 1, tncnCt31Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt32Cell.CellTemplate.RowIndex - 1, gtgtCt32Cell.CellTemplate.ColIndex - 1].Value = estimatedIncome08B;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt32Cell.CellTemplate.RowIndex - 1, tncnCt32Cell.CellTemplate.ColIndex - 1].Value = estimatedIncome08B;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt33Cell.CellTemplate.RowIndex - 1, gtgtCt33Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt33Cell.CellTemplate.RowIndex - 1, tncnCt33Cell.CellTemplate.ColIndex - 1].Value = 0;
                            // The formulas read row 96 at rates 0.03 and 0.015.
                            spreadSheetView.FpSpread.Sheets[0].Cells[col32b[1], col32b[0]].Formula = "ROUND(L" + (94 + 2) + "*0.03,0)";
                            spreadSheetView.FpSpread.Sheets[0].Cells[col32d[1], col32d[0]].Formula = "ROUND(T" + (94 + 2) + "*0.015,0)";
                            break;
                        case "04":
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt30Cell.CellTemplate.RowIndex - 1, gtgtCt30Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt30Cell.CellTemplate.RowIndex - 1, tncnCt30Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt31Cell.CellTemplate.RowIndex - 1, gtgtCt31Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt31Cell.CellTemplate.RowIndex - 1, tncnCt31Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt32Cell.CellTemplate.RowIndex - 1, gtgtCt32Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt32Cell.CellTemplate.RowIndex - 1, tncnCt32Cell.CellTemplate.ColIndex - 1].Value = 0;
                            spreadSheetView.FpSpread.Sheets[0].Cells[gtgtCt33Cell.CellTemplate.RowIndex - 1, gtgtCt33Cell.CellTemplate.ColIndex - 1].Value = estimatedIncome08B;
                            spreadSheetView.FpSpread.Sheets[0].Cells[tncnCt33Cell.CellTemplate.RowIndex - 1, tncnCt33Cell.CellTemplate.ColIndex - 1].Value = estimatedIncome08B;
                            // The formulas read row 98 at rates 0.02 and 0.01.
                            spreadSheetView.FpSpread.Sheets[0].Cells[col33b[1], col33b[0]].Formula = "ROUND(L" + (96 + 2) + "*0.02,0)";
                            spreadSheetView.FpSpread.Sheets[0].Cells[col33d[1], col33d[0]].Formula = "ROUND(T" + (96 + 2) + "*0.01,0)";
                            break;
                    }

                    // The per-row calculation applies only to rows after 20, so edits in column K
                    // on rows 1 to 20 stop after the switch.
                    if (iRow > 18 + 2)
                    {
                        // As with col30b, the returned array has the row at index 1 and the column
                        // at index 0. The two cells named U_19 and U_20 supply the percentages
                        // used for every row.
                        int[] cellId = GeneralFunctions.ArrayCellId("U_" + (18 + 1));
                        int[] cellId2 = GeneralFunctions.ArrayCellId("U_" + (18 + 2));
                        double valTax = ConvertHelpers.ConvertToDouble(spreadSheetView.Cells[cellId[1], cellId[0]].Value);
                        double valDay = ConvertHelpers.ConvertToDouble(spreadSheetView.Cells[cellId2[1], cellId2[0]].Value);

                        // sumResult is the number in column K of the edited row, read through
                        // GetValueCustom with the NumberCellType hint.
                        double sumResult = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(spreadSheetView, (Int32)iRow, input34, "NumberCellType"));

                        // Columns N and O get K times each percentage, rounded to whole units. For
                        // example, K = 12,345,000, valTax = 1.5 and valDay = 0.5 give 185,175 and
                        // 61,725. Math.Round uses banker's rounding by default, so an exact .5
                        // goes to the even neighbour: 2.5 becomes 2.
                        spreadSheetView.Cells[(Int32)iRow - 1, input38 - 1].Value = Math.Round(sumResult * (valTax / 100), 0);
                        spreadSheetView.Cells[(Int32)iRow - 1, input40 - 1].Value = Math.Round(sumResult * (valDay / 100), 0);
                    }
                }
                // Edits in column M copy the sheet 1 ct20 value straight into ct35 on sheet 0,
                // with no rounding or category check. This branch runs independently of the K/G
                // branch above.
                if (iCol == input35)
                {
                    string path0 = "PLuc_01_1_BK_CNKD/ct20";

                    string path5 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35";

                    HTKKCMCCellInfo appendixCt20Cell = ToKhaiInfo.SheetInfos[1].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path0);
                    HTKKCMCCellInfo ct35Cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path == path5);


                    double estimatedIncome08B = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[1].Cells[appendixCt20Cell.CellTemplate.RowIndex - 1, appendixCt20Cell.CellTemplate.ColIndex - 1].Value);
                    spreadSheetView.FpSpread.Sheets[0].Cells[ct35Cell.CellTemplate.RowIndex - 1, ct35Cell.CellTemplate.ColIndex - 1].Value = estimatedIncome08B;

                }
            }
            catch (Exception e)
            {
                // Any exception, including one from a missing cell, is logged under the method
                // name and swallowed. The event caller sees no error, and writes made before the
                // failure remain.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region CellClick
        /// <summary>
        /// Runs on a click on sheet 0. A cell in column M of the clicked row is left unlocked only
        /// while column C of the same row has text; clicks in other columns change nothing.
        /// </summary>
        public void CellClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView spreadSheetView = winFpSpread.Sheets[0];

                int input3 = HTKKFile.ColumnLettersToIndex("C");
                int input6 = HTKKFile.ColumnLettersToIndex("F");
                int input7 = HTKKFile.ColumnLettersToIndex("G");
                int input17 = HTKKFile.ColumnLettersToIndex("P");
                int input14 = HTKKFile.ColumnLettersToIndex("M");

                if (iCol == input14)
                {
                    // The lock state is recomputed only when M itself is clicked, so clearing
                    // column C later does not relock M until M is clicked again.
                    if (HTKKFormater.isNullString(spreadSheetView.Cells[(Int32)iRow - 1, input3 - 1].Text))
                    {
                        spreadSheetView.Cells[(Int32)iRow - 1, (Int32)iCol - 1].Locked = true;
                    }
                    else spreadSheetView.Cells[(Int32)iRow - 1, (Int32)iCol - 1].Locked = false;
                }
            }
            catch (Exception objEx)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, objEx);
            }
        }
        #endregion

        #region ValidateKyTinhThue
        /// <summary>
        /// Kiểm tra tính hợp lệ của Kỳ tính thuế
        /// </summary>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <returns>TRUE nếu dữ liệu hợp lệ. FALSE nếu dữ liệu không hợp lệ.</returns>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            // Periods are counted from year 1 so each period compares as one integer. The month
            // count is (year − 1) × 12 + month, and the quarter count is (year − 1) × 4 + quarter.
            // For example, year 10, month 3 gives 111.
            try
            {
                int[] PERIOD_Month = { 1, 1 };
                int[] PERIOD_Quarter = { 1, 1 };

                // The limits come from the current clock, so the same input can pass or fail
                // depending on when it is checked. Element 0 is only an intermediate, and element
                // 1 is the limit, which overwrites the initial {1, 1}.
                PERIOD_Month[0] = (DateTime.Now.Year - 1) * 12;
                PERIOD_Month[1] = PERIOD_Month[0] + DateTime.Now.Month;
                PERIOD_Quarter[0] = (DateTime.Now.Year - 1) * 4;
                // Integer division gives the current quarter. In May, (5 + 2) / 3 = 2,
                // so the limit is Q2 of this year.
                PERIOD_Quarter[1] = PERIOD_Quarter[0] + ((DateTime.Now.Month + 2) / 3);
                // The year is parsed before the period kind is checked, so an unparsable Nam fails
                // even when KieuKy is neither M nor Q. Int32.Parse throws on null or non-numeric
                // text, and the catch turns that into false.
                int nam = Int32.Parse(PeriodInfo.Nam);

                // A kind other than "M" or "Q" passes with no further check once the year has
                // parsed.
                if (PeriodInfo.KieuKy == "M")
                {
                    int thangCapNhat = (nam - 1) * 12 + Int32.Parse(PeriodInfo.Thang);
                    if (thangCapNhat > 0)
                    {
                        // A month later than the current one shows message 0062 and fails; the
                        // current month itself is allowed.
                        if (thangCapNhat > PERIOD_Month[1])
                        {
                            frmMessage frm = new frmMessage("0062", "3", "", "Thông báo");
                            frm.ShowDialog();
                            return false;
                        }
                    }
                    else
                    {
                        // A count of zero or below fails without any message. Year 1 with month 0
                        // gives 0, and year 0 with month 5 gives −7.
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {

                    // The quarter branch has no zero-or-negative test; it checks only the future
                    // limit and the fixed floor below.
                    int quyCapNhat = (nam - 1) * 4 + Int32.Parse(PeriodInfo.Quy);

                    if (quyCapNhat > PERIOD_Quarter[1])
                    {
                        frmMessage frm = new frmMessage("0045", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;
                    }

                    // 8059 is a floor in the same quarter encoding. It is checked after the
                    // future-quarter test, so a period failing both shows only message 0045.
                    int quyCapNhatMin = 8059;

                    if (quyCapNhat < quyCapNhatMin)
                    {
                        frmMessage frm = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;
                    }
                }
                // Reached for any month or quarter within the limits, and for any other KieuKy
                // value.
                return true;
            }
            catch (Exception e)
            {
                // Parse failures and other errors are logged and reported as invalid, with no
                // message shown to the user.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);

                return false;
            }
        }
        #endregion        

        #region IsValideDuLieuTK
        /// <summary>
        /// Kiểm tra tính hợp lệ dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread">SpreadSheet</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <returns>TRUE nếu dữ liệu hợp lệ. FALSE nếu dữ liệu không hợp lệ.</returns>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs Validate_0, Validate_1 and Validate_2 in that order, each with the same
            // levelWarning dictionary instance. None of them is wrapped in a try block here, so an
            // exception from one skips the rest and reaches the caller.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // Returns true whatever the three calls find. The caller has to read their outcome
            // from what they change, such as levelWarning, rather than from this return value.
            return true;
        }
        #endregion
    }

}
