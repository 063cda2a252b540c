/*
 * Drives a one-sheet spreadsheet form whose rows sit in the first table of sheet 0 and are shown a
 * page at a time through GeneralFunctions' shared static paging state. Binding, both imports, page
 * changes, formula refresh and validation each render a page with showPageLargeData1 and then call
 * setLaiGiaTriKhoiTao, which writes four header values from the period and common info into both
 * the model and the visible sheet. Cell edits push sheet values back into the model. Validation
 * checks four columns of every row, appends error markers to failing rows, puts failing rows
 * first, re-renders the page and colours the sheet tab by severity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
namespace TAX.HTKK.Business
{
    public class CcttDlvc01Nckt305
    {
        /// <summary>
        /// Last column name handed to every showPageLargeData1 call in this class.
        /// </summary>
        string nameColEnd = "BQ";
        int[] cellLoaiToKhai = GeneralFunctions.ArrayCellId("BJ_25");
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int SheetId = 0;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[SheetId];
                // SoLan is filled from LanXuatBan only when SoLan is empty and LanXuatBan is not,
                // so an existing SoLan is kept; TTinChung.soLan is kept in step with it.
                if (string.IsNullOrEmpty(PeriodInfo.SoLan) && !string.IsNullOrEmpty(PeriodInfo.LanXuatBan))
                {
                    PeriodInfo.SoLan = PeriodInfo.LanXuatBan;
                    TTinChung.soLan = PeriodInfo.SoLan;
                }
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo tbInfo = sInfo.Tables[0];
                // The paging state is static and shared, so it is reset here before the first page
                // is drawn; otherwise a page index or cached data left over from another form
                // would carry into this one.
                GeneralFunctions._page = 0;
                GeneralFunctions.dataInfoOld = null;
                GeneralFunctions.showPageLargeData1(winFpSpread, SheetId, sInfo, GeneralFunctions._page, nameColEnd, "U8");
                // The header cells are rewritten after the render, so they are set on whatever the
                // render has put in the sheet.
                setLaiGiaTriKhoiTao(winFpSpread.Sheets[SheetId],sInfo,PeriodInfo,TTinChung);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Marks the instance as edited; the import handlers set the same flag.
                dataChange = true;
                int SheetId = 0;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                // The row update is tried first with column -1; when it reports false, the edit is
                // written through the static-cell path, using the edited column.
                bool check = GeneralFunctions.UpdateFromSViewToSInfoLarge(sView, (int)iRow, -1, sInfo.Tables[0].RowsInfo, sInfo, 0);
                if (!check)
                    GeneralFunctions.UpdateFromSViewToSInfoStaticLarge(sView, (int)iRow, (int)iCol, sInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The decision uses the sheet's active cell rather than idxRow and idxCol.
                int colIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;
                // Zero-based indices, so this is the fifth row, second column; a click anywhere
                // else does nothing.
                if ( rowIndex == 4 && colIndex == 1)
                {
                    GeneralFunctions.ShowBangKe("BangKe_01_CCTT_DLVC_305.xlsx");
                }
            }
            catch (Exception exx)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
            }
        }
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The big-data error log is cleared first, so it holds only the errors found by
                // this run of Validate_0.
                HTKKFile.deleteLogErrorBigData(); // Khoi tao filelog
                bool check = true;
                // Đẩy dữ liệu vào toKhaiInfo để validate
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                int sheetId; int levelCheck;
                // Validate_0 has already stored the level for sheet 0 in levelWarning; each entry
                // is turned into a tab colour here.
                foreach (var item in levelWarning)
                {
                    sheetId = item.Key;
                    levelCheck = item.Value;
                    // Level 2 always turns the tab pink. Level 1 turns it yellow only when the tab
                    // is still white, so a pink tab is never lowered to yellow.
                    if (levelCheck == 2)
                        winFpSpread.TabStrip[sheetId].BackColor = System.Drawing.Color.Pink;
                    else if (levelCheck == 1 && winFpSpread.TabStrip[sheetId].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[sheetId].BackColor = System.Drawing.Color.Yellow;
                }
                return check;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int sheetId = 0;
                int level = 0;
                // TryGetValue leaves level at 0 when key 0 is absent. When the caller passes in 2
                // for sheet 0, level stays 2 even if no row fails below.
                levelWarning.TryGetValue(0, out level);
                SheetView sView = winFpSpread.Sheets[sheetId];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetId];
                if (sInfo == null) return;

                // Message texts come from sheet cells E_12 and E_13: the first is used for empty
                // values and the second for a non-numeric CT10.
                string strMessage01 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
                string strMessage02 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                var tbInfo = sInfo.Tables[0];
                StringBuilder star = new StringBuilder();
                var iStart = tbInfo.Location.DataLocationTemplateRowStart;
                var cells = tbInfo.RowsInfo.Cells;
                // FindIndex returns -1 for a missing path; reading a row at -1 then throws, and
                // the catch below logs the failure.
                var indexCT02 = cells.FindIndex(x => x.Path == "CT02");
                var indexCT04 = cells.FindIndex(x => x.Path == "CT04");
                var indexCT06_ma = cells.FindIndex(x => x.Path == "CT06_ma");
                var indexCT06_ten = cells.FindIndex(x => x.Path == "CT06_ten");
                var indexCT07 = cells.FindIndex(x => x.Path == "CT07");
                var indexCT10 = cells.FindIndex(x => x.Path == "CT10");
                var indexCT08 = cells.FindIndex(x => x.Path == "CT08"); 
                string chiTieu = "01_CCTT_DVVC";
                string propertyCap = "Chỉ tiêu ";
                for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                {
                    var list = tbInfo.RowsValues;
                    var item = list[i];
                    // Cutting each row back to the table's cell count drops the error entries
                    // appended by an earlier run, so validating twice does not stack markers. A
                    // row shorter than the cell count makes GetRange throw.
                    item.RowValue = item.RowValue.GetRange(0, cells.Count);
                    var items = item.RowValue.Take(tbInfo.RowsInfo.Cells.Count).ToList();
                    string CT02 = list[i].RowValue[indexCT02];
                    if (string.IsNullOrEmpty(CT02))
                    {
                        // Each failure appends four entries after the data values: "error", the
                        // column index, the message and the level. Two failures in one row append
                        // eight, and only the first group sits at a fixed offset.
                        item.RowValue.Add("error");
                        item.RowValue.Add(cells[indexCT02].CellTemplate.ColIndex.ToString());
                        string msm = propertyCap + "(2) " + strMessage01;
                        item.RowValue.Add(msm);
                        level = 2;
                        item.RowValue.Add(level.ToString());
                        // The row's first value is passed as the row key of the logged error.
                        GeneralFunctions.LogErrorBigData(sView.SheetName, chiTieu, msm, item.RowValue[0]);
                    }
                    string CT04 = list[i].RowValue[indexCT04];
                    if (string.IsNullOrEmpty(CT04))
                    {
                        item.RowValue.Add("error");
                        item.RowValue.Add(cells[indexCT04].CellTemplate.ColIndex.ToString());
                        string msm = propertyCap + "(4) " + strMessage01;
                        item.RowValue.Add(msm);
                        level = 2;
                        item.RowValue.Add(level.ToString());
                        GeneralFunctions.LogErrorBigData(sView.SheetName, chiTieu, msm, item.RowValue[0]);
                    }
                    string CT07 = list[i].RowValue[indexCT07];
                    if (string.IsNullOrEmpty(CT07))//CT07
                    {
                        item.RowValue.Add("error");
                        item.RowValue.Add(cells[indexCT07].CellTemplate.ColIndex.ToString());
                        string msm = propertyCap + "(7) " + strMessage01;
                        item.RowValue.Add(msm);
                        level = 2;
                        item.RowValue.Add(level.ToString());
                        GeneralFunctions.LogErrorBigData(sView.SheetName, chiTieu, msm, item.RowValue[0]);
                    }

                    // An empty CT10 is reported as empty only; the numeric check runs just when a
                    // value is present, so one row never gets both CT10 messages.
                    string CT10 = list[i].RowValue[indexCT10];
                    if (string.IsNullOrEmpty(CT10))
                    {
                        item.RowValue.Add("error");
                        item.RowValue.Add(cells[indexCT10].CellTemplate.ColIndex.ToString());
                        string msm = propertyCap + "(10) " + strMessage01;
                        item.RowValue.Add(msm);
                        level = 2;
                        item.RowValue.Add(level.ToString());
                        GeneralFunctions.LogErrorBigData(sView.SheetName, chiTieu, msm, item.RowValue[0]);
                    }
                    else
                    {
                        if (!GeneralFunctions.IsNumeric(CT10))
                        {
                            item.RowValue.Add("error");
                            item.RowValue.Add(cells[indexCT10].CellTemplate.ColIndex.ToString());
                            string msm = propertyCap + "(10) " + strMessage02;
                            item.RowValue.Add(msm);
                            level = 2;
                            item.RowValue.Add(level.ToString());
                            GeneralFunctions.LogErrorBigData(sView.SheetName, chiTieu, msm, item.RowValue[0]);
                        }
                    }
                }
                // The accumulated level for sheet 0 is written back so isValidDuLieuTK can colour
                // the tab from it.
                levelWarning[0] = level;
                if (level == 2)
                {
                    // The key is true when a row's first marker group is a level-2 error;
                    // descending order puts those rows first. LINQ ordering is stable, so rows
                    // keep their relative order inside each group.
                    tbInfo.RowsValues = tbInfo.RowsValues.OrderByDescending(col => col.RowValue.Count > cells.Count && col.RowValue[cells.Count] == "error" && col.RowValue[cells.Count + 3] == 2.ToString()).ToList();
                }
                else tbInfo.RowsValues = tbInfo.RowsValues.OrderBy(x => int.Parse(x.RowValue[0])).ToList();
                var iStop = tbInfo.Location.DataLocationTemplateRowStart;
                // The page is the template start row divided by the page size, rounded and less
                // one. Math.Round on a decimal rounds halves to even: with 300 and a page size of
                // 100 it gives 3, so page 2; with 250 it gives 2, so page 1.
                GeneralFunctions._page = (int)Math.Round((decimal)(iStop)/GeneralFunctions._pageSize,0) - 1;
                GeneralFunctions.showPageLargeData1(winFpSpread, sheetId, sInfo, GeneralFunctions._page, nameColEnd, "U8");
                setLaiGiaTriKhoiTao(winFpSpread.Sheets[sheetId], sInfo, PeriodInfo, TTinChung);
                // Error rows are highlighted only when a level-2 error was found; the tab colour
                // then follows the level, with white for 0.
                if (level == 2) GeneralFunctions.showRowsErrorLarge(sView);
                if (level == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Unlike the other handlers, this one has no try block, so any exception reaches the
        /// caller.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            int sheetId = 0;
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetId];
            dataChange = true;
            // Layout is suspended and sheet calculation switched off while the page is drawn and
            // the header cells are written; both come back after setLaiGiaTriKhoiTao.
            winFpSpread.SuspendLayout();
            // AutoCalculation is turned off here and back on once the page has been shown, as
            // the XML import does.
            winFpSpread.ActiveSheet.AutoCalculation = false;
            SheetView sView = winFpSpread.ActiveSheet;

            // Imported data is always shown from the first page. Unlike AutoBindData_0,
            // dataInfoOld is not cleared here.
            GeneralFunctions._page = 0;
            GeneralFunctions.showPageLargeData1(winFpSpread, sheetId, sInfo, GeneralFunctions._page, nameColEnd, "U8");
            setLaiGiaTriKhoiTao(winFpSpread.Sheets[sheetId], sInfo, PeriodInfo, TTinChung);
            sView.AutoCalculation = true;
            winFpSpread.ResumeLayout();
        }
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int sheetId = 0;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetId];
                dataChange = true;
                winFpSpread.SuspendLayout();
                winFpSpread.ActiveSheet.AutoCalculation = false;

                // The page is reset to the first one before drawing, as in the Excel import.
                GeneralFunctions._page = 0;
                GeneralFunctions.showPageLargeData1(winFpSpread, sheetId, sInfo, GeneralFunctions._page, nameColEnd, "U8");
                setLaiGiaTriKhoiTao(winFpSpread.Sheets[sheetId], sInfo, PeriodInfo, TTinChung);
                winFpSpread.ActiveSheet.AutoCalculation = true;
                winFpSpread.ResumeLayout();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void UpadatePage_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int page)
        {
            try
            {
                int sheetId = 0;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetId];
                var tbInfo = sInfo.Tables[0];
                // The requested page is drawn without storing it in GeneralFunctions._page. Error
                // rows are highlighted again after every page change.
                GeneralFunctions.showPageLargeData1(winFpSpread, sheetId, sInfo, page, nameColEnd, "U8");
                setLaiGiaTriKhoiTao(winFpSpread.Sheets[sheetId], sInfo, PeriodInfo, TTinChung);
                GeneralFunctions.showRowsErrorLarge(winFpSpread.Sheets[sheetId]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Redraws the page held in GeneralFunctions._page and restores the header cells; the
        /// result is true on every path that returns.
        /// </summary>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            int sheetId = 0;
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[sheetId];
            GeneralFunctions.showPageLargeData1(winFpSpread, sheetId, ToKhaiInfo.SheetInfos[sheetId], GeneralFunctions._page, nameColEnd, "U8");
            setLaiGiaTriKhoiTao(winFpSpread.Sheets[sheetId], sInfo, PeriodInfo, TTinChung);

            return true;
        }
        /// <summary>
        /// Looks up four static cells by XML path, sets each model value and writes the same text
        /// into the sheet. A path that is not found leaves null, and the assignment then throws;
        /// callers inside a try block log that.
        /// </summary>
        public void setLaiGiaTriKhoiTao(SheetView sView,HTKKCMCSheetInfo sInfo,HTKKPeriodInfo PeriodInfo, HTKKCMCTTinChungInfo TTinChung)
        {
            HTKKCMCCellInfo c01 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KinhGui/File");
            HTKKCMCCellInfo c02 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KinhGui/maCQT");
            HTKKCMCCellInfo c03 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KinhGui/tenCQT");
            HTKKCMCCellInfo c04 = sInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KinhGui/Loaitokhai");
            c01.Value = PeriodInfo.LanXuatBan;
            c02.Value = TTinChung.maCQTNoiNop;
            c03.Value = TTinChung.tenCQTNoiNop;
            // LoaiToKhai "T" gives "04"; any other value, null included, gives "01".
            c04.Value = PeriodInfo.LoaiToKhai == "T" ? "04" : "01";
            // Template positions are one greater than the sheet's zero-based indices, so one is
            // subtracted from both the row and the column.
            sView.Cells[c04.CellTemplate.RowIndex - 1, c04.CellTemplate.ColIndex - 1].Text = PeriodInfo.LoaiToKhai == "T" ? "04" : "01";
            sView.Cells[c01.CellTemplate.RowIndex - 1, c01.CellTemplate.ColIndex - 1].Text = PeriodInfo.LanXuatBan;
            sView.Cells[c02.CellTemplate.RowIndex - 1, c02.CellTemplate.ColIndex - 1].Text = TTinChung.maCQTNoiNop;
            sView.Cells[c03.CellTemplate.RowIndex - 1, c03.CellTemplate.ColIndex - 1].Text = TTinChung.tenCQTNoiNop;
        }
        /// <summary>
        /// Set to true by CellChange_0, FinishImportExcel and FinishImportXML.
        /// </summary>
        private bool dataChange = false;
    }
}
