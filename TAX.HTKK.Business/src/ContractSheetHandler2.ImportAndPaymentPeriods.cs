/*
 * Spreadsheet handlers for a contract declaration form built on FarPoint Spread: they react to
 * cell and button clicks, post-process sheets after an XML import, renumber contract rows, split a
 * contract into payment-period rows and check contract groups. Rows that belong to one contract
 * come from LayCacHangCungHopDong as 1-based row numbers keyed by a group string, which callers
 * match against the text before the first dot of a cell. Column positions come from letters via
 * HTKKFile.ColumnLettersToIndex and are 1-based too, while FarPoint cells are addressed
 * zero-based, hence the recurring "- 1". Most methods catch every exception, log it with the
 * method name and return, so a failing step can leave the sheet partly updated.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Control;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler2
    {
        /// <summary>
        /// Handles a click on the second sheet; idxRow and idxCol are zero-based, so they are
        /// compared with 1-based positions after adding 1. Only the checkbox column AM triggers
        /// recalculation; the row height is reset on every call.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            #region Define Variables
            // Exceptions are logged and swallowed here, so the grid never sees an error from this
            // handler.
            try
            {
                // Reads the second sheet, and its HTKKCMCSheetInfo is taken from the same index.
                SheetView winSheetView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                //Columns
                int iColSTT = HTKKFile.ColumnLettersToIndex("E");
                // Letter-to-index results are 1-based, e.g. "B" gives 2, which is why each cell
                // access subtracts 1.
                int iColMaHopDong = HTKKFile.ColumnLettersToIndex("B");
                int iColTienHang = HTKKFile.ColumnLettersToIndex("AB");
                int iColVAT = HTKKFile.ColumnLettersToIndex("AC");
                int iColDoanhThuKyDongY = HTKKFile.ColumnLettersToIndex("AJ");
                int iColCaNhanPhaiNopThue = HTKKFile.ColumnLettersToIndex("AL");
                int iColTemCaNhanPhaiNopThue = HTKKFile.ColumnLettersToIndex("AM");
                int iColLoaiHopDong = HTKKFile.ColumnLettersToIndex("AQ");
                int iColTongDoanhThuCuaToKhai = HTKKFile.ColumnLettersToIndex("AF");
                //Cells
                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                // Looks up the ct24 static cell on the first sheet by its XML path; it is passed
                // on to the declaration-total step and may be null if no cell has that path.
                HTKKCMCCellInfo TongDoanhThuToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(E => E.Path == pathCt24ToKhai);

                string strSTT = winSheetView.Cells[(int)idxRow, iColSTT - 1].Text.Trim();
                string maHopDongTmp = winSheetView.Cells[(int)idxRow, iColMaHopDong - 1].Text.Trim();
                // Only the part before the first dot is used as the group key, so a cell "3.2"
                // looks up group "3".
                string[] maHD = maHopDongTmp.Split('.');
                string tmp = maHD[0];

                // Rows are grouped by the column B passed here; each list holds the 1-based rows
                // of one contract.
                Dictionary<string, List<int>> dicHopDong = LayCacHangCungHopDong(winSheetView, sheetInfo, iColMaHopDong);
                // A clicked row whose key has no group ends the handler with no change, not even
                // the row-height update.
                if (!dicHopDong.ContainsKey(tmp)) return;
                // First row of the group, 1-based, which the next check compares with the clicked
                // row.
                int rowSttTmp = dicHopDong[tmp][0];

                // Only a click on the group's first row in the checkbox column copies the choice
                // to the rest of the group.
                if (rowSttTmp == (int)idxRow + 1 && idxCol + 1 == iColTemCaNhanPhaiNopThue) //Bat su kien khi thay doi gia tri
                    CaNhanPhaiNopThueNeuTichHD(winSheetView, dicHopDong[tmp], iColSTT, iColMaHopDong, iColTemCaNhanPhaiNopThue, iColCaNhanPhaiNopThue, iColTongDoanhThuCuaToKhai, iColTienHang, iColVAT);

                // Runs for any row of a group when the checkbox column is clicked, so sub-rows are
                // also handled.
                if (idxCol + 1 == iColTemCaNhanPhaiNopThue) CheckDongConCaNhanPhaiNopThue(winSheetView, iColMaHopDong, (int)idxRow + 1, iColTemCaNhanPhaiNopThue, iColTongDoanhThuCuaToKhai, iColTienHang, iColVAT, iColCaNhanPhaiNopThue);

                // The group was found above, so Count is at least 1 here and the column test
                // decides alone.
                if (dicHopDong.Count > 0 && idxCol + 1 == iColTemCaNhanPhaiNopThue)
                {
                    // Recomputes the per-period revenue before the declaration total below, which
                    // reads the rows this step writes.
                    DoanhThuTinhTheTrongKy(winSheetView, dicHopDong, iColSTT, iColMaHopDong, iColTemCaNhanPhaiNopThue, iColLoaiHopDong, iColDoanhThuKyDongY, iColTienHang, iColVAT);
                }

                if (dicHopDong.Count > 0 && idxCol + 1 == iColTemCaNhanPhaiNopThue)
                {
                    // Writes the total into the first sheet using the ct24 cell found above.
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], winSheetView, PeriodInfo, TongDoanhThuToKhai, dicHopDong, iColTongDoanhThuCuaToKhai, iColLoaiHopDong, iColTienHang, iColVAT, iColSTT);
                }
                // Takes a 1-based row, hence the + 1.
                GeneralFunctions.SetRowHeight(winSheetView, (int)idxRow + 1);
            }
            #endregion
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// Opens the first statement template when the cell at zero-based row 0, column 2 is
        /// clicked; clicks elsewhere do nothing.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // ShowBangKe handles its own failures, so this catch only sees errors from the
            // condition itself; it logs and rethrows to the caller.
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    // The file name is looked up under the templates' excel folder by ShowBangKe.
                    ShowBangKe("Bang_Ke_01_ND15_TTS_TT40.xls");
                    // end open bang ke
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same as ButtonClick_3 but opens the second statement template from the same cell
        /// position.
        /// </summary>
        public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    // The file name is looked up under the templates' excel folder by ShowBangKe.
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_23_24_TTS_TT40.xls");
                    // end open bang ke
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies a workbook template into the user's temp folder and opens the copy, so the
        /// shipped template is never edited in place.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // GetTempPath ends with a directory separator, so the name is appended without
                // one.
                string path = System.IO.Path.GetTempPath() + sFileName;
                // Overwrite is true, so a copy left open from an earlier click is replaced; if
                // that file is locked the copy fails and the message below is shown.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, path, true);
                // Opens the file through its shell association, so the program registered for .xls
                // files is used.
                Process.Start(path);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure to copy or open ends in this message dialog after logging; nothing
                // is rethrown.
                frmMessage xFrm = new frmMessage("0433", "3", "", "Thông báo");
                xFrm.ShowDialog();
            }
        }

        /// <summary>
        /// Post-processes sheets 1 and 2 after an XML import, rebuilding the group links between a
        /// contract row and its later rows, then rebinds both sheets.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Index 1 of both the spread and ToKhaiInfo.SheetInfos refers to the same sheet.
                SheetView winSheetView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // A missing sheet definition skips this sheet's pass but the code continues with
                // sheet 2 and the rebinding.
                if (sheetInfo != null)
                {
                    //Columns
                    int iColSTT = HTKKFile.ColumnLettersToIndex("B");
                    // These columns differ from ButtonClick_1, which reads STT from E and the code
                    // from B.
                    int iColMaHopDong = HTKKFile.ColumnLettersToIndex("D");
                    int iColMaSoThue = HTKKFile.ColumnLettersToIndex("E");
                    int iColTenChuHo = HTKKFile.ColumnLettersToIndex("F");
                    int iColTienHang = HTKKFile.ColumnLettersToIndex("AA");
                    int iColVAT = HTKKFile.ColumnLettersToIndex("AB");
                    int iColThanhTien = HTKKFile.ColumnLettersToIndex("AC");
                    int iColCaNhanPhaiNopThue = HTKKFile.ColumnLettersToIndex("AE");
                    int iColTemCaNhanPhaiNopThue = HTKKFile.ColumnLettersToIndex("AF");
                    int iColDoanhThuKyDongY = HTKKFile.ColumnLettersToIndex("AH");
                    int iColTemDoanhThuKyDongY = HTKKFile.ColumnLettersToIndex("AG");
                    int iColHopDongCungCaNhanPhaiNopThue = HTKKFile.ColumnLettersToIndex("BB");
                    // Grouping here is by the STT column, so rows "4", "4.1", "4.2" form one
                    // group.
                    Dictionary<string, List<int>> dicHopDong = LayCacHangCungHopDong(winSheetView, sheetInfo, iColSTT);
                    foreach (KeyValuePair<string, List<int>> group in dicHopDong)
                    {
                        KeyValuePair<string, List<int>> groupTemp = @group;
                        // First row of the group, 1-based; all reads below come from this row.
                        int rowStt = groupTemp.Value[0];
                        string strSTT = winSheetView.Cells[rowStt - 1, iColSTT - 1].Text.Trim();
                        string strMaSoThue = winSheetView.Cells[rowStt - 1, iColMaSoThue - 1].Text.Trim();
                        string strTenChuHo = winSheetView.Cells[rowStt - 1, iColTenChuHo - 1].Text.Trim();

                        double iTienHang = Convert.ToDouble(winSheetView.Cells[rowStt - 1, iColTienHang - 1].Value);
                        string iVAT = winSheetView.Cells[rowStt - 1, iColVAT - 1].Text.Trim();
                        string iThanhTien = winSheetView.Cells[rowStt - 1, iColThanhTien - 1].Text.Trim();
                        string iTemCanhanPhaiNopthue = winSheetView.Cells[rowStt - 1, iColCaNhanPhaiNopThue - 1].Text.Trim();

                        // Only when the first row carries an amount, VAT, total and the AE value
                        // is the group treated as one filled-in contract and its data spread to
                        // the other rows.
                        if (iTienHang > 0 && !string.IsNullOrEmpty(iVAT) && !string.IsNullOrEmpty(iThanhTien) && !string.IsNullOrEmpty(iTemCanhanPhaiNopthue)) //Du lieu tren 1 hop dong
                        {
                            // Drops the sub-number, e.g. "4.2" becomes "4", so the whole group is
                            // addressed.
                            if (strSTT.IndexOf(".") >= 0)
                                strSTT = strSTT.Substring(0, strSTT.IndexOf("."));
                            Set1RowHDToAllRowKy(winSheetView, groupTemp.Value, iColSTT, iColMaHopDong, "1", strSTT);
                        }
                        // A one-row group has no sub-rows to flag.
                        if (groupTemp.Value.Count > 1) //So luong hop dong lon hon 1
                        {
                            // Starts at 1 so the group's first row keeps its values.
                            for (int i = 1; i < groupTemp.Value.Count; i++)
                            {
                                int row = groupTemp.Value[i];
                                // Both flags are cleared first and set back to 1 only when the
                                // condition below holds, so each sub-row ends with 0 or 1.
                                winSheetView.Cells[row - 1, iColTemCaNhanPhaiNopThue - 1].Value = 0;
                                winSheetView.Cells[row - 1, iColMaHopDong - 1].Value = 0;
                                string strMaHD1 = winSheetView.Cells[row - 1, iColMaSoThue - 1].Text.Trim();
                                string strNgayKy1 = winSheetView.Cells[row - 1, iColTenChuHo - 1].Text.Trim();
                                // A sub-row is flagged when its column E text differs from
                                // MA_HOP_DONG and its column F is empty.
                                if (strMaHD1 != MA_HOP_DONG && string.IsNullOrEmpty(strNgayKy1))
                                {
                                    winSheetView.Cells[row - 1, iColTemCaNhanPhaiNopThue - 1].Value = 1;
                                    winSheetView.Cells[row - 1, iColMaHopDong - 1].Value = 1;
                                }
                            }
                        }
                    }
                }

                // Same pass for the third sheet, whose flag column is AI instead of AF.
                SheetView winSheetView1 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo1 != null)
                {
                    //Columns
                    int iColSTT = HTKKFile.ColumnLettersToIndex("B");
                    int iColMaHopDong = HTKKFile.ColumnLettersToIndex("D");
                    int iColMaSoThue = HTKKFile.ColumnLettersToIndex("E");
                    int iColTenChuHo = HTKKFile.ColumnLettersToIndex("F");
                    int iColTienHang = HTKKFile.ColumnLettersToIndex("AA");
                    int iColVAT = HTKKFile.ColumnLettersToIndex("AB");
                    int iColThanhTien = HTKKFile.ColumnLettersToIndex("AC");
                    int iColCaNhanPhaiNopThue = HTKKFile.ColumnLettersToIndex("AE");
                    int iColHopDongCungCaNhanPhaiNopThue = HTKKFile.ColumnLettersToIndex("AI");

                    // Grouped by STT as for sheet 1.
                    Dictionary<string, List<int>> dicHopDong1 = LayCacHangCungHopDong(winSheetView1, sheetInfo1, iColSTT);
                    foreach (KeyValuePair<string, List<int>> group in dicHopDong1)
                    {
                        KeyValuePair<string, List<int>> groupTemp = @group;
                        int rowStt = groupTemp.Value[0];
                        string strSTT = winSheetView1.Cells[rowStt - 1, iColSTT - 1].Text.Trim();
                        string strMaSoThue = winSheetView1.Cells[rowStt - 1, iColMaSoThue - 1].Text.Trim();
                        string strTenChuHo = winSheetView1.Cells[rowStt - 1, iColTenChuHo - 1].Text.Trim();

                        double iTienHang1 = Convert.ToDouble(winSheetView1.Cells[rowStt - 1, iColTienHang - 1].Value);
                        string iVAT1 = winSheetView1.Cells[rowStt - 1, iColVAT - 1].Text.Trim();
                        string iThanhTien1 = winSheetView1.Cells[rowStt - 1, iColThanhTien - 1].Text.Trim();
                        string iTemCanhanPhaiNopthue1 = winSheetView1.Cells[rowStt - 1, iColCaNhanPhaiNopThue - 1].Text.Trim();

                        // Same filled-contract test as for sheet 1.
                        if (iTienHang1 > 0 && !string.IsNullOrEmpty(iVAT1) && !string.IsNullOrEmpty(iThanhTien1) && !string.IsNullOrEmpty(iTemCanhanPhaiNopthue1)) //Du lieu tren 1 hop dong
                        {
                            if (strSTT.IndexOf(".") >= 0)
                                strSTT = strSTT.Substring(0, strSTT.IndexOf("."));
                            // Passes the STT prefix and "1" just as for sheet 1.
                            Set1RowHDToAllRowKy(winSheetView1, groupTemp.Value, iColSTT, iColMaHopDong, "1", strSTT);
                        }
                        if (groupTemp.Value.Count > 1) //So luong hop dong lon hon 1
                        {
                            for (int i = 1; i < groupTemp.Value.Count; i++)
                            {
                                int row = groupTemp.Value[i];
                                // Reset to 0, then set to 1 only if the condition below holds.
                                winSheetView1.Cells[row - 1, iColHopDongCungCaNhanPhaiNopThue - 1].Value = 0;
                                winSheetView1.Cells[row - 1, iColMaHopDong - 1].Value = 0;
                                string strMaHD1 = winSheetView1.Cells[row - 1, iColMaSoThue - 1].Text.Trim();
                                string strNgayKy1 = winSheetView1.Cells[row - 1, iColTenChuHo - 1].Text.Trim();
                                // Same column E and F test as for sheet 1.
                                if (strMaHD1 != MA_HOP_DONG && string.IsNullOrEmpty(strNgayKy1))
                                {
                                    winSheetView1.Cells[row - 1, iColHopDongCungCaNhanPhaiNopThue - 1].Value = 1;
                                    winSheetView1.Cells[row - 1, iColMaHopDong - 1].Value = 1;
                                }
                            }
                        }
                    }
                }
                // Rebinding runs after both flag passes so the bound data sees the final flag
                // values.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    // Passes the handler's own header info field rather than a parameter.
                    AutoBindData_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, this._HeaderInfo);
                }
                if (ToKhaiInfo.SheetInfos[2] != null)
                {
                    AutoBindData_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, _HeaderInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKHeaderInfo header)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }    

        /// <summary>
        /// Rewrites the STT column of every table: a contract row gets "n" and each following row
        /// gets "n.m". Example: codes HD, X, X, HD, X give 1, 1.1, 1.2, 2, 2.1.
        /// </summary>
        public void TinhLaiSTT(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD)
        {
            try
            {
                // Numbering restarts at 1 for each table, since both counters are declared inside
                // this loop.
                for (int count = 0; count < sheet.Tables.Count; count++)
                {
                    HTKKCMCTableInfo table = sheet.Tables[count];
                    HTKKCMCDataLocation location = table.Location;
                    // 1-based first data row of the table; one sheet row is read per entry in
                    // RowsValues.
                    int rowIndex = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowValues = table.RowsValues;
                    int contractNumber = 0;
                    int subNumber = 0;

                    for(int j = 0; j < rowValues.Count; j++)
                    {
                        string maHD = sView.Cells[rowIndex + j - 1, colMaHD - 1].Text.Trim();
                        // Rows with no code keep their STT and do not advance either counter.
                        if(string.IsNullOrEmpty(maHD)) { continue; }
                        else if(maHD == MA_HOP_DONG || j == 0)
                        {
                            // The table's first row starts a contract even when its code is not
                            // MA_HOP_DONG, provided the code is not empty.
                            contractNumber += 1;
                            subNumber = 0;
                            sView.Cells[rowIndex + j - 1, colSTT - 1].Text = contractNumber.ToString();
                        }
                        else
                        {
                            // A sub-row before any contract row cannot occur for non-empty codes,
                            // because j == 0 always starts contract 1.
                            subNumber += 1;
                            sView.Cells[rowIndex + j - 1, colSTT - 1].Text = contractNumber + "." + subNumber;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// When the code is MA_TRA_TIEN_CHO_CA_HD, fills the contract's date rows from the
        /// declaration period, one row per calendar year; other codes change nothing. row is
        /// 1-based.
        /// </summary>
        public void CheckNeuTichChonHDKyThanhToan1Lan(SheetView sView, HTKKCMCSheetInfo sheet, HTKKPeriodInfo PeriodInfo, string maHD, int row, int colTuNgay, int colDenNgay, int colNam, int colTemVatNam)
        {
            try
            {
                if (maHD == MA_TRA_TIEN_CHO_CA_HD)
                {
                    // Difference of the year parts only, so 31/12/2023 to 01/01/2024 counts as 1.
                    int deltaTime = checkVatNam(PeriodInfo.TuNgay, PeriodInfo.DenNgay);

                    // Period within one year: the single row gets the period dates and the year.
                    if (deltaTime == 0)
                    {
                        sView.Cells[row - 1, colTuNgay - 1].Text = PeriodInfo.TuNgay;
                        sView.Cells[row - 1, colDenNgay - 1].Text = PeriodInfo.DenNgay;
                        sView.Cells[row - 1, colNam - 1].Text = string.IsNullOrEmpty(PeriodInfo.TuNgay) ? "" : splitDay(PeriodInfo.TuNgay)[2];
                    }
                    else
                    {
                        // Example: 15/03/2023 to 10/02/2025 gives deltaTime 2 and rows
                        // 15/03/2023–31/12/2023, 01/01/2024–31/12/2024, 01/01/2025–10/02/2025. An
                        // end year before the start year gives a negative value and no rows.
                        for (int j = 0; j <= deltaTime; j++)
                        {
                            int year1 = Convert.ToInt32(splitDay(PeriodInfo.TuNgay)[2]);
                            string firstDay = firstDayOfYear(year1 + j).ToString("dd/MM/yyyy");
                            string lastDay = lastDayOfYear(year1 + j).ToString("dd/MM/yyyy");
                            // Only the first row keeps the real start date; later rows start on 1
                            // January.
                            sView.Cells[row + j - 1, colTuNgay - 1].Text = j == 0 ? PeriodInfo.TuNgay : firstDay;
                            // Compares year text; only the row in the period's final year takes
                            // the real end date, the others end on 31 December.
                            sView.Cells[row + j - 1, colDenNgay - 1].Text = (!string.IsNullOrEmpty(lastDay)
                                && !string.IsNullOrEmpty(PeriodInfo.DenNgay)
                                && splitDay(lastDay)[2] == splitDay(PeriodInfo.DenNgay)[2])
                                ? PeriodInfo.DenNgay : lastDay;
                            sView.Cells[row + j - 1, colNam - 1].Text = !string.IsNullOrEmpty(lastDay) ? splitDay(lastDay)[2] : "";
                            // Each row from this split gets "1" in the colTemVatNam column.
                            sView.Cells[row + j - 1, colTemVatNam - 1].Text = "1";
                            if (j < deltaTime)
                            {
                                // The inserted row is at the zero-based index the next iteration
                                // writes to; the last year inserts nothing, so deltaTime rows are
                                // added.
                                GeneralFunctions.InsertTableRow(sView, row + j, -1, row + j, -1, -1, sheet, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns the end year minus the start year from dd/MM/yyyy text, or 0 when either date is
        /// empty; year text that is not a number throws to the caller.
        /// </summary>
        public int checkVatNam(string tuNgay, string denNgay)
        {
            return (!string.IsNullOrEmpty(denNgay)
                    && !string.IsNullOrEmpty(tuNgay))
                    ? Convert.ToInt32(splitDay(denNgay)[2])
                    - Convert.ToInt32(splitDay(tuNgay)[2])
                    : 0;
        }

        /// <summary>
        /// Splits date text on '/'; callers take index 2 as the year of dd/MM/yyyy text. A null
        /// argument is logged and yields null.
        /// </summary>
        private string[] splitDay(string day)
        {
            try
            {
                string[] arrDay = day.Split(new char[] { '/' });
                return arrDay;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// 1 January of the next year minus one day, i.e. 31 December of year.
        /// </summary>
        private DateTime lastDayOfYear(int year)
        {
            var last = new DateTime(year + 1, 1, 1);
            return last.AddDays(-1);
        }

        private DateTime firstDayOfYear(int year)
        {
            return new DateTime(year, 1, 1);
        }

        /// <summary>
        /// Days in the month of time, e.g. 29 for any date in February 2024.
        /// </summary>
        public int DayOfMonth(DateTime time)
        {
            return DateTime.DaysInMonth(Convert.ToInt32(time.ToString("yyyy")), Convert.ToInt32(time.ToString("MM")));
        }

        /// <summary>
        /// Counts whole years, months and days by adding the span to 1 January of year 1 and
        /// reading the offsets, then adds the leftover days as a fraction of toDate's month.
        /// </summary>
        public double GetMonths(DateTime fromDate, DateTime toDate)
        {
            var zeroTime = new DateTime(1, 1, 1);
            var timeSpan = toDate - fromDate;

            // The calendar of year 1 is used for month lengths. Example: 01/01/2024 to 16/03/2024
            // is 75 days, landing on 17/03/0001, so 0 years, 2 months, 16 days.
            var years = (zeroTime + timeSpan).Year - 1;
            var months = (zeroTime + timeSpan).Month - 1;
            var days = (zeroTime + timeSpan).Day - 1;
            // Continuing the example, March 2024 has 31 days, giving 2 + 16/31 ≈ 2.52. A toDate
            // before fromDate throws, since year 1 cannot go lower.
            double totalMonths = (years * 12) + months + ((double)days / DayOfMonth(toDate));

            return totalMonths;
        }

        /// <summary>
        /// Returns false when, within a table, two MA_KY_THANH_TOAN_CUOI_CUNG rows share an STT
        /// prefix, i.e. a contract has two final payment periods.
        /// </summary>
        public bool CheckChonHopDongTrungKy(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD, int colTenHD, string errorMessager, bool tuDongXoaThongBao)
        {
            bool result = true;
            try
            {
                List<string> listKeyMaHD = new List<string>();
                for (int count = 0; count < sheet.Tables.Count; count++)
                {
                    // Keys are cleared per table, so the same contract number in two tables is not
                    // a duplicate.
                    listKeyMaHD.Clear();
                    HTKKCMCTableInfo table = sheet.Tables[count];
                    HTKKCMCDataLocation location = table.Location;
                    int rowIndex = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowValues = table.RowsValues;                   

                    for (int j = 0; j < rowValues.Count; j++)
                    {
                        string sSTT = sView.Cells[rowIndex + j - 1, colSTT - 1].Text.Trim();
                        string sMaHD = sView.Cells[rowIndex + j - 1, colMaHD - 1].Text.Trim();
                        // Only final-period rows are checked; other codes are ignored.
                        if (string.IsNullOrEmpty(sMaHD)) { continue; }                        
                        else if(sMaHD == MA_KY_THANH_TOAN_CUOI_CUNG)
                        {
                            string[] arrSTT = sSTT.Split('.');
                            // STT "2.3" gives key code + "_2", tying the row to contract 2.
                            string key = sMaHD + "_" + arrSTT[0];
                            if(listKeyMaHD.Contains(key))
                            {
                                result = false;
                                // Marks the name cell of the second occurrence with the message;
                                // the break stops this table while later tables are still checked,
                                // and result stays false.
                                HTKKFile.SetNodeBackGroundPink(sView, rowIndex + j - 1, colTenHD - 1, errorMessager);
                                break;
                            }
                            else
                            {
                                listKeyMaHD.Add(key);
                                // The first occurrence has its earlier message cleared only when
                                // the caller asks for it.
                                if (tuDongXoaThongBao)
                                {
                                    HTKKFile.RemoveValidate(sView, rowIndex + j - 1, colTenHD - 1, false);
                                }
                            }
                        }
                    }                       
                }
            }
            catch (Exception ex)
            {
                // On an exception the value reached so far is returned, true unless a duplicate
                // was already found.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }

        /// <summary>
        /// Checks that each contract group starts with the contract-code row, until the first
        /// group that fails.
        /// </summary>
        public bool CheckChonHopDongDauTien(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD, int colTenHD, string errorMessager, bool tuDongXoaThongBao)
        {
            bool result = true;
            try
            {
                // Groups by the STT column; each group's first row is the one that must hold the
                // contract code.
                Dictionary<string, List<int>> dicHopDong = LayCacHangCungHopDong(sView, sheet, colSTT);
                foreach (KeyValuePair<string, List<int>> group in dicHopDong)
                {
                    // 1-based first row of the group.
                    int rowStt = group.Value[0];
                    string sMaHD = sView.Cells[rowStt - 1, colMaHD - 1].Text.Trim();
                    if (sMaHD != MA_HOP_DONG)
                    {
                        // Marks the name cell of that first row with the message.
                        HTKKFile.SetNodeBackGroundPink(sView, rowStt - 1, colTenHD - 1, errorMessager);
                        result = false;
                        break;
                    }
                    else
                    {
                        if (tuDongXoaThongBao)
                        {
                            // Clears a previous message on passing groups only when the caller
                            // asks for it; groups after a failure keep whatever marks they had.
                            HTKKFile.RemoveValidate(sView, rowStt - 1, colTenHD - 1, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return result;
        }

        /// <summary>
        /// Splits one contract row into payment-period rows inserted below it and returns how many
        /// rows were inserted, 0 when any guard fails. iRow is 1-based.
        /// </summary>
        public int TinhKyThanhToanOnDinh(SheetView sView, HTKKCMCSheetInfo sheet, HTKKPeriodInfo PeriodInfo, int colKyThanhToanOnDinh, int iRow, int colMaHopDongKy, int colTenHopDongKy, int colTuNgay, int colDenNgay, int colNam, int colGiaChoThue1Thang, int colSTT, int colTemVatNam, List<int> colAnKyXoaData, List<int> colAnKyKhongXoa, int colTemDongTuSinh, int rowHD)
        {
            int deltaRows = 0;
            try
            {                
                // Empty or non-numeric text throws, which the catch logs and turns into a return
                // of 0.
                int kyThanhToanOnDinh = Convert.ToInt32(sView.Cells[iRow - 1, colKyThanhToanOnDinh - 1].Text);
                if (kyThanhToanOnDinh <= 0) return deltaRows;

                string sMaHopDongKy = sView.Cells[iRow - 1, colMaHopDongKy - 1].Text.Trim();
                // Only a row carrying the contract code MA_HOP_DONG is split.
                if (string.IsNullOrEmpty(sMaHopDongKy) || sMaHopDongKy != MA_HOP_DONG) return deltaRows;
                
                string sTuNgay = sView.Cells[iRow - 1, colTuNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(sTuNgay)) return deltaRows;

                string sDenNgay = sView.Cells[iRow - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(sDenNgay)) return deltaRows;

                // Dots are removed as thousand separators, e.g. "5.000.000" becomes 5000000; a
                // value above Int32.MaxValue throws and returns 0.
                int giaChoThue1Thang = Convert.ToInt32(sView.Cells[iRow - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".", ""));
                if (giaChoThue1Thang <= 0) return deltaRows;

                // The year column is filled only when both dates fall in the same year.
                if (!string.IsNullOrEmpty(sTuNgay) && !string.IsNullOrEmpty(sDenNgay) && splitDay(sTuNgay)[2] == splitDay(sDenNgay)[2])
                    sView.Cells[iRow - 1, colNam - 1].Text = splitDay(sTuNgay)[2];

                // Text not in dd/MM/yyyy form throws and ends the method with 0.
                DateTime tuNgay = DateTime.ParseExact(sTuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime denNgay = DateTime.ParseExact(sDenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                // A start date after the end date inserts nothing.
                if (DateTime.Compare(tuNgay, denNgay) > 0) return deltaRows;

                // Earlier period rows of this contract are removed first, so repeating the split
                // does not add a second set.
                XoaHangTheoHopDong(sView, sheet, colSTT, iRow);

                List<int> listRows = new List<int>();
                // Keys are period start dates and values their end dates; listRows is filled with
                // 1-based rows that later get the colTemVatNam flag.
                Dictionary<DateTime, DateTime> tuDongKyKeThanhToan = TuDongTachKy(Convert.ToInt32(kyThanhToanOnDinh), sTuNgay, sDenNgay, iRow, ref listRows);
                foreach (KeyValuePair<DateTime, DateTime> items in tuDongKyKeThanhToan)
                {
                    // Each insert sits directly under the previous one, so periods keep their
                    // order below the contract row.
                    GeneralFunctions.InsertTableRow(sView, iRow + deltaRows, -1, iRow + deltaRows, -1, -1, sheet, 0);
                    // Zero-based iRow + deltaRows is the 1-based row iRow + deltaRows + 1, the row
                    // just inserted.
                    sView.Cells[iRow + deltaRows, colTuNgay - 1].Text = items.Key.ToString("dd/MM/yyyy");
                    sView.Cells[iRow + deltaRows, colDenNgay - 1].Text = items.Value.ToString("dd/MM/yyyy");
                    // The year is written only when the period starts and ends in the same year,
                    // otherwise the cell is left empty.
                    sView.Cells[iRow + deltaRows, colNam - 1].Text = Convert.ToInt32(items.Key.ToString("yyyy")) == Convert.ToInt32(items.Value.ToString("yyyy"))
                                                                    ? items.Value.ToString("yyyy") : "";
                    // Copies the price from the row above, so the contract's monthly price
                    // cascades down every new row.
                    sView.Cells[iRow + deltaRows, colGiaChoThue1Thang - 1].Value = sView.Cells[iRow + deltaRows - 1, colGiaChoThue1Thang - 1].Value;

                    // Example with 3 periods: the rows get MA_KY_THANH_TOAN, MA_KY_THANH_TOAN,
                    // then MA_KY_THANH_TOAN_CUOI_CUNG, and the method returns 3.
                    if (deltaRows < tuDongKyKeThanhToan.Count - 1)
                    {
                        // The displayed name comes from dicDMHopDongTmp for the same code; a code
                        // missing from it throws.
                        sView.Cells[iRow + deltaRows, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN];
                        sView.Cells[iRow + deltaRows, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN;
                    }
                    else
                    {
                        sView.Cells[iRow + deltaRows, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN_CUOI_CUNG];
                        sView.Cells[iRow + deltaRows, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN_CUOI_CUNG;
                    }

                    // Marks the row as generated by this split.
                    sView.Cells[iRow + deltaRows, colTemDongTuSinh - 1].Text = "1";
                    GeneralFunctions.SetRowHeight(sView, iRow + deltaRows + 1);
                    // If an exception stops the loop, the rows counted so far are still returned.
                    deltaRows++;
                }

                int count = 0;
                foreach (int rowSetCheck in listRows)
                {
                    // listRows holds 1-based rows, hence the - 1.
                    sView.Cells[rowSetCheck - 1, colTemVatNam - 1].Text = "1";
                    count++;
                    if(count >= listRows.Count)
                    {
                        // Runs once, for the last row in listRows.
                        ResetDongThanhToanCuoiCung(sView, rowSetCheck, colTenHopDongKy, colMaHopDongKy, colTemVatNam, colTemDongTuSinh, colDenNgay, rowHD);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return deltaRows;
        }

        /// <summary>
        /// Removes the extra rows of the contract whose STT is at the 1-based startRow, keeping the
        /// contract's own row.
        /// </summary>
        public void XoaHangTheoHopDong(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int startRow)
        {
            try
            {
                // Groups by the STT column, keyed by the number before the dot.
                Dictionary<string, List<int>> dicHopDong = LayCacHangCungHopDong(sView, sheet, colSTT);
                foreach (KeyValuePair<string, List<int>> group in dicHopDong)
                {
                    string sTmpTemplate = sView.Cells[startRow - 1, colSTT - 1].Text.Trim();
                    if (string.IsNullOrEmpty(sTmpTemplate))
                    {

                    }
                    else
                    {
                        // Zero-based startRow is the row just below startRow.
                        string sTmpTemplateQue = sView.Cells[startRow, colSTT - 1].Text.Trim();
                        string[] arrTemplate = sTmpTemplate.Split('.');
                        string[] arrTemplateQue = sTmpTemplateQue.Split('.');
                        // If the next row belongs to another contract, there is nothing to remove.
                        // This test does not depend on the group, so it either ends the loop at
                        // once or never.
                        if (arrTemplate[0] != arrTemplateQue[0])
                        {
                            break;
                        }
                        // Example: group "4" with rows 10, 11, 12 calls RemoveDataRows with first
                        // row 10 and count 2.
                        if (group.Key == arrTemplate[0] && group.Value.Count > 1)
                        {
                            GeneralFunctions.RemoveDataRows(sView, 0, group.Value[0], group.Value.Count - 1, sheet);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
