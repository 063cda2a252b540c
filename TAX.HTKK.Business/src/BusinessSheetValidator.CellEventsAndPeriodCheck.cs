/*
 * Updates the declaration grid when cells are edited or clicked, and checks a declaration period
 * against today's date. When column K or cell G18 changes on the second sheet, the edit handler
 * copies that sheet's ct19 value into one pair of revenue cells on the first sheet, chosen by the
 * code in U18. It zeroes the other pairs and rewrites the tax formulas; an edit in column M copies
 * ct20 into ct35 instead. First-sheet cells are found by matching a path among the declaration's
 * static cells, whose row and column indices the code treats as 1-based. Each handler logs and
 * swallows its own exceptions, so a failure partway keeps the writes made before it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class BusinessSheetValidator
    {
        #region Event
        /// <summary>
        /// Edit handler for the second sheet. iRow and iCol arrive 1-based, as the -1 applied
        /// whenever they index a cell shows.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only the rate-split step near the end goes through this variable; the revenue
                // copy and formula writes address the sheets by index directly.
                var sheetView = winFpSpread.Sheets[1];
                // Each column number is used with -1 when indexing cells, so these are 1-based,
                // matching iCol.
                var colF = HTKKFile.ColumnLettersToIndex("F");
                var colE = HTKKFile.ColumnLettersToIndex("E");
                var colC = HTKKFile.ColumnLettersToIndex("C");
                var colG = HTKKFile.ColumnLettersToIndex("G");
                var colAC = HTKKFile.ColumnLettersToIndex("AC");
                var colAB = HTKKFile.ColumnLettersToIndex("AB");
                var colK = HTKKFile.ColumnLettersToIndex("K");
                var colM = HTKKFile.ColumnLettersToIndex("M");
                var colU = HTKKFile.ColumnLettersToIndex("U");
                var colH = HTKKFile.ColumnLettersToIndex("H");
                var colJ = HTKKFile.ColumnLettersToIndex("J");
                var colN = HTKKFile.ColumnLettersToIndex("N");
                var colO = HTKKFile.ColumnLettersToIndex("O");

                // The revenue cells are rebuilt on any column K edit or an edit of G18, which is
                // where the code cell read below sits.
                if (iCol == colK || (iCol == colG && iRow == 18))
                {
                    string pathTong11 = "PLuc_01_1_BK_CNKD/ct19";
                    string path30a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct30";
                    string path30c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct30";
                    string path31a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct31";
                    string path31c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct31";
                    string path32a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct32";
                    string path32c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct32";
                    string path33a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct33";
                    string path33c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct33";
                    string path34b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34";
                    string path34d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueTNCNPhatSinh/ct34";
                    // Find returns null when no static cell has the path, and the dereference
                    // further down then throws. The catch stops the handler, so only the writes
                    // made before that point stay applied.
                    var cellct19 = ToKhaiInfo.SheetInfos[1].StaticCells.Find(x => x.Path == pathTong11);
                    var cell30a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == path30a);
                    var cell30c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == path30c);
                    var cell31a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == path31a);
                    var cell31c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == path31c);
                    var cell32a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == path32a);
                    var cell32c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == path32c);
                    var cell33a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == path33a);
                    var cell33c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == path33c);
                    var cell34b = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == path34b);
                    var cell34d = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == path34d);

                    // Both total formulas are rewritten on every pass, whatever code is selected.
                    winFpSpread.Sheets[0].Cells[cell34b.CellTemplate.RowIndex - 1, cell34b.CellTemplate.ColIndex - 1].Formula = "SUM(P92:P99)";
                    winFpSpread.Sheets[0].Cells[cell34d.CellTemplate.RowIndex - 1, cell34d.CellTemplate.ColIndex - 1].Formula = "SUM(X92:X99)";

                    // The ct19 cell value is converted to a number before it is copied;
                    // ConvertToDouble decides what a blank or non-numeric cell yields.
                    double ct19 = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[1].Cells[cellct19.CellTemplate.RowIndex - 1, cellct19.CellTemplate.ColIndex - 1].Value);
                    // Row index 17 is row 18 in the 1-based numbering, the same row as the G18
                    // trigger.
                    var maNganh = winFpSpread.Sheets[1].Cells[17, colU - 1].Text;
                    // Exactly one of the pairs 30, 31, 32, 33 receives ct19 in both its a and c
                    // cells, and the other three pairs are set to 0. For example, code "02" with
                    // ct19 = 1,000,000 puts 1,000,000 in ct31a and ct31c and zeros elsewhere. Any
                    // code other than "01" to "04" leaves all eight cells and the b/d formulas
                    // untouched.
                    switch (maNganh)
                    {
                        case "01":
                            winFpSpread.Sheets[0].Cells[cell30a.CellTemplate.RowIndex - 1, cell30a.CellTemplate.ColIndex - 1].Value = ct19;
                            winFpSpread.Sheets[0].Cells[cell30c.CellTemplate.RowIndex - 1, cell30c.CellTemplate.ColIndex - 1].Value = ct19;
                            winFpSpread.Sheets[0].Cells[cell31a.CellTemplate.RowIndex - 1, cell31a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell31c.CellTemplate.RowIndex - 1, cell31c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell32a.CellTemplate.RowIndex - 1, cell32a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell32c.CellTemplate.RowIndex - 1, cell32c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell33a.CellTemplate.RowIndex - 1, cell33a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell33c.CellTemplate.RowIndex - 1, cell33c.CellTemplate.ColIndex - 1].Value = 0;
                            // col30b and the similar arrays are read as [1] row and [0] column,
                            // the same layout used for the ArrayCellId results below. The rate
                            // pair differs per case, e.g. for "01" L92 = 2,000,000 gives
                            // ROUND(20000) = 20,000 in the b cell.
                            winFpSpread.Sheets[0].Cells[col30b[1], col30b[0]].Formula = "ROUND(L92*0.01,0)";
                            winFpSpread.Sheets[0].Cells[col30d[1], col30d[0]].Formula = "ROUND(T92*0.005,0)";
                            break;
                        case "02":
                            winFpSpread.Sheets[0].Cells[cell30a.CellTemplate.RowIndex - 1, cell30a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell30c.CellTemplate.RowIndex - 1, cell30c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell31a.CellTemplate.RowIndex - 1, cell31a.CellTemplate.ColIndex - 1].Value = ct19;
                            winFpSpread.Sheets[0].Cells[cell31c.CellTemplate.RowIndex - 1, cell31c.CellTemplate.ColIndex - 1].Value = ct19;
                            winFpSpread.Sheets[0].Cells[cell32a.CellTemplate.RowIndex - 1, cell32a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell32c.CellTemplate.RowIndex - 1, cell32c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell33a.CellTemplate.RowIndex - 1, cell33a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell33c.CellTemplate.RowIndex - 1, cell33c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[col31b[1], col31b[0]].Formula = "ROUND(L94*0.05,0)";
                            winFpSpread.Sheets[0].Cells[col31d[1], col31d[0]].Formula = "ROUND(T94*0.02,0)";
                            break;
                        case "03":
                            winFpSpread.Sheets[0].Cells[cell30a.CellTemplate.RowIndex - 1, cell30a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell30c.CellTemplate.RowIndex - 1, cell30c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell31a.CellTemplate.RowIndex - 1, cell31a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell31c.CellTemplate.RowIndex - 1, cell31c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell32a.CellTemplate.RowIndex - 1, cell32a.CellTemplate.ColIndex - 1].Value = ct19;
                            winFpSpread.Sheets[0].Cells[cell32c.CellTemplate.RowIndex - 1, cell32c.CellTemplate.ColIndex - 1].Value = ct19;
                            winFpSpread.Sheets[0].Cells[cell33a.CellTemplate.RowIndex - 1, cell33a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell33c.CellTemplate.RowIndex - 1, cell33c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[col32b[1], col32b[0]].Formula = "ROUND(L96*0.03,0)";
                            winFpSpread.Sheets[0].Cells[col32d[1], col32d[0]].Formula = "ROUND(T96*0.015,0)";
                            break;
                        case "04":
                            winFpSpread.Sheets[0].Cells[cell30a.CellTemplate.RowIndex - 1, cell30a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell30c.CellTemplate.RowIndex - 1, cell30c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell31a.CellTemplate.RowIndex - 1, cell31a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell31c.CellTemplate.RowIndex - 1, cell31c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell32a.CellTemplate.RowIndex - 1, cell32a.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell32c.CellTemplate.RowIndex - 1, cell32c.CellTemplate.ColIndex - 1].Value = 0;
                            winFpSpread.Sheets[0].Cells[cell33a.CellTemplate.RowIndex - 1, cell33a.CellTemplate.ColIndex - 1].Value = ct19;
                            winFpSpread.Sheets[0].Cells[cell33c.CellTemplate.RowIndex - 1, cell33c.CellTemplate.ColIndex - 1].Value = ct19;
                            winFpSpread.Sheets[0].Cells[col33b[1], col33b[0]].Formula = "ROUND(L98*0.02,0)";
                            winFpSpread.Sheets[0].Cells[col33d[1], col33d[0]].Formula = "ROUND(T98*0.01,0)";
                            break;
                    }
                    // Rows past 20 are data rows: the K value is split into N and O by the two
                    // percentage rates held in U19 and U20.
                    if (iRow > 20)
                    {
                        // ArrayCellId turns a cell id such as "U_19" into an array that the next
                        // lines index as [1] row, [0] column.
                        var arrCellIdU1 = GeneralFunctions.ArrayCellId("U_19");
                        var arrCellIdU2 = GeneralFunctions.ArrayCellId("U_20");
                        double tyle1 = ConvertHelpers.ConvertToDouble(sheetView.Cells[arrCellIdU1[1], arrCellIdU1[0]].Value);
                        double tyle2 = ConvertHelpers.ConvertToDouble(sheetView.Cells[arrCellIdU2[1], arrCellIdU2[0]].Value);
                        // K of the edited row is read through GetValueCustom with the number cell
                        // type instead of Value; unlike the direct cell accesses, the row is
                        // passed without -1.
                        double dtinh = ConvertHelpers.ConvertToDouble(GeneralFunctions.GetValueCustom(sheetView, (int)iRow, colK, "NumberCellType"));
                        // Example: dtinh = 2,000,000 and tyle1 = 1.5 gives 30,000. Math.Round with
                        // no mode rounds midpoints to even, so 2.5 becomes 2, unlike rounding half
                        // up.
                        sheetView.Cells[(int)iRow - 1, colN - 1].Value = Math.Round(dtinh * (tyle1 / 100), 0);
                        sheetView.Cells[(int)iRow - 1, colO - 1].Value = Math.Round(dtinh * (tyle2 / 100), 0);
                    }
                }
                // Checked separately from the block above, so it runs for column M edits on its
                // own.
                if (iCol == colM)
                {
                    string pathTong12 = "PLuc_01_1_BK_CNKD/ct20";
                    string pathTK35 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35";
                    var cellct20 = ToKhaiInfo.SheetInfos[1].StaticCells.Find(x => x.Path == pathTong12);
                    var cell35 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathTK35);

                    double ct20 = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[1].Cells[cellct20.CellTemplate.RowIndex - 1, cellct20.CellTemplate.ColIndex - 1].Value);
                    // ct20 is copied as a plain value, so ct35 keeps that number until the next
                    // column M edit.
                    winFpSpread.Sheets[0].Cells[cell35.CellTemplate.RowIndex - 1, cell35.CellTemplate.ColIndex - 1].Value = ct20;
                }

            }
            catch (Exception ex)
            {
                // Errors are logged under the method name only; the grid is left as it was when
                // the exception hit.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Click handler for the first sheet: a column M cell can be edited only when column C of
        /// the same row has text, and is locked otherwise. Each click recomputes the lock, so it
        /// follows the current C content.
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var sheetView1 = winFpSpread.Sheets[0];
                var colC = HTKKFile.ColumnLettersToIndex("C");
                var colF = HTKKFile.ColumnLettersToIndex("F");
                var colG = HTKKFile.ColumnLettersToIndex("G");
                var colP = HTKKFile.ColumnLettersToIndex("P");
                var colM = HTKKFile.ColumnLettersToIndex("M");

                if (iCol == colM)
                {
                    // isNullString decides what counts as empty; a row whose C is empty gets its M
                    // cell locked, any other row gets it unlocked.
                    if (HTKKFormater.isNullString(sheetView1.Cells[(int)iRow - 1, colC - 1].Text))
                    {
                        sheetView1.Cells[(int)iRow - 1, (int)iCol - 1].Locked = true;
                    }
                    else sheetView1.Cells[(int)iRow - 1, (int)iCol - 1].Locked = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Custom
        /// <summary>
        /// Rejects a period that lies after the current month or quarter, showing a message dialog.
        /// A quarterly period whose quarter count falls below a fixed lower bound is also rejected
        /// with a message.
        /// </summary>
        public Boolean ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Periods are turned into running counts so one comparison orders them. For
                // example, March 2024 gives 2023*12+3 = 24279 months and 2023*4+(2/3)+1 = 8093
                // quarters.
                int ngayHienTai = (DateTime.Now.Year - 1) * 12 + DateTime.Now.Month;
                int quyHienTai = (DateTime.Now.Year - 1) * 4 + (DateTime.Now.Month - 1) / 3 + 1;
                int namKy = int.Parse(PeriodInfo.Nam);
                if (PeriodInfo.KieuKy == "M")
                {
                    int ngayKy = (namKy - 1) * 12 + int.Parse(PeriodInfo.Thang);
                    // A month count of zero or less fails without any dialog, unlike the other
                    // rejections.
                    if (ngayKy > 0)
                    {
                        if (ngayKy > ngayHienTai)
                        {
                            frmMessage frmMessage = new frmMessage("0062", "3", "", "Thông báo");
                            frmMessage.ShowDialog();
                            return false;
                        }
                    } else
                    {
                        return false;
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Example: with the current count 8093 (March 2024), a Q2 2024 period gives
                    // 2023*4+2 = 8094 > 8093 and shows message 0045.
                    int quyKy = (namKy - 1) * 4 + int.Parse(PeriodInfo.Quy);
                    if (quyKy > quyHienTai)
                    {
                        frmMessage frmMessage = new frmMessage("0045", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return false;
                    }
                    else if (quyKy < 8059)
                    {
                        // Reached when the quarter count is below 8059, and only after the future
                        // check has passed.
                        frmMessage frmMessage = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        frmMessage.ShowDialog();
                        return false;
                    }
                }
                // Any KieuKy other than "M" or "Q" skips both checks and passes.
                return true;
            }
            catch (Exception ex)
            {
                // int.Parse throws on a non-numeric Nam, Thang or Quy, so malformed input ends
                // here as false with no dialog.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the three sheet validators in order 0, 1, 2, passing each the same levelWarning
        /// dictionary.
        /// </summary>
        public Boolean isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // The return value is true whatever the three calls did, so callers cannot read their
            // outcome from it.
            return true;
        }
        #endregion
    }
}
