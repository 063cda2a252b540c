/*
 * Reacts to user actions on the spread sheets of a tax declaration whose appendices list rental
 * contracts. Each contract is a group of rows: a header row numbered like "3" and period rows
 * numbered "3.1", "3.2". LayCacHangCungHopDong maps the part of the number before the dot to that
 * group's 1-based row numbers, and most methods here read that map. ButtonClick_1 reruns the
 * contract calculations after the start-date column is edited, and FinishImportXML sets per-row
 * flags after an XML import before the sheets are bound. Other methods renumber the STT column,
 * split a contract into one row per calendar year or per payment period, and check that each
 * group's row codes are valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Xml;
using Newtonsoft.Json;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities;
using System.Linq.Expressions;
using System.Diagnostics;
using System.IO;
using System.Globalization;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler
    {
        #region Sự kiện, phương thức trên totorr khai

        /// <summary>
        /// Runs after an edit on sheet 1; idxRow and idxCol are zero-based, which is why they are
        /// compared against the 1-based column numbers with "+ 1". Nothing is recalculated unless
        /// the edited column is AM (colTuNgay).
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                // Spread sheet 1 and SheetInfos[1] must describe the same sheet, since rows found
                // through one are written through the other.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[1];

                // These numbers are treated as 1-based: every Cells access below subtracts 1 from
                // them.
                int colMST = HTKKFile.ColumnLettersToIndex("E");
                int colSTT = HTKKFile.ColumnLettersToIndex("B");
                int colMaHopDong = HTKKFile.ColumnLettersToIndex("AB");
                int colTenHopDong = HTKKFile.ColumnLettersToIndex("AC");

                int colKyThanhToanOnDinh = HTKKFile.ColumnLettersToIndex("AJ");
                int colGiaChoThue1Thang = HTKKFile.ColumnLettersToIndex("AL");
                int colTuNgay = HTKKFile.ColumnLettersToIndex("AM");
                int colDoanhThuThang = HTKKFile.ColumnLettersToIndex("AQ");
                int colMaHDChung = HTKKFile.ColumnLettersToIndex("AF");

                string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";

                // Find returns null when no static cell on sheet 0 has this path, and that null is
                // passed on unchanged to TongDoanhThuTinhThueCuaToKhai.
                HTKKCMCCellInfo colTongDoanhThuToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(x => x.Path == pathCt24ToKhai);
                string MST = "";
                if (string.IsNullOrEmpty(MST)) MST = sView.Cells[(int)idxRow, colMST - 1].Text.Trim();
                // Column B holds the contract numbering, so "3.2" splits to stt "3", and a header
                // row "3" also gives "3".
                string maHopDong = sView.Cells[(int)idxRow, colSTT - 1].Text.Trim();
                string[] sttHD = maHopDong.Split('.');
                string stt = sttHD[0];
                // The map is rebuilt from the sheet on every call, so it reflects rows inserted or
                // removed by earlier edits.
                Dictionary<string, List<int>> htHopDong = LayCacHangCungHopDong(sView, sheet, colSTT);

                // A row whose number prefix matches no group, such as one with a blank STT, stops
                // the handler without recalculating.
                if (!htHopDong.ContainsKey(stt)) return;
                // The first row of the group is its header; it is compared with idxRow + 1 because
                // the stored rows are 1-based.
                int rowHDStart = htHopDong[stt][0];

                // Loại hàng tính toán từ hàng phụ lục hợp đồng
                if (rowHDStart == (int)idxRow + 1 && idxCol + 1 == colTuNgay)
                    CaNhanPhaiNopThueNeuTichHD(sView, htHopDong[stt], colMST, colSTT, colTuNgay, colGiaChoThue1Thang, colMaHDChung, colMaHopDong, colTenHopDong);

                // Unlike the step above, this one runs for any row of the group once the
                // start-date column was edited.
                if (idxCol + 1 == colTuNgay)
                    CheckDongConCaNhanPhaiNopThue(sView, colSTT, (int)idxRow + 1, colTuNgay, colMaHDChung, colMaHopDong, colTenHopDong, colGiaChoThue1Thang);

                // Tự động tính doanh thu tình thuế trong kỳ
                if (htHopDong.Count > 0 && idxCol + 1 == colTuNgay)
                    DoanhThuTinhTheTrongKy(sView, htHopDong, colMST, colSTT, colTuNgay, colDoanhThuThang, colKyThanhToanOnDinh, colMaHopDong, colTenHopDong);
                // Cộng tổng dòng tổng doanh thu phải nộp vào tờ khai
                if (htHopDong.Count > 0 && idxCol + 1 == colTuNgay)
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sView, PeriodInfo, colTongDoanhThuToKhai, htHopDong, colMaHDChung, colDoanhThuThang, colMaHopDong, colTenHopDong, colMST);

                // SetRowHeight receives the 1-based number of the edited row.
                GeneralFunctions.SetRowHeight(sView, (int)idxRow + 1);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so any steps that already wrote to the
                // sheet keep their results.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only a click on cell (0, 2) opens a template; any other cell does nothing.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_ND15_TTS_TT40.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // The error is logged and then passed on to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Same as ButtonClick_3, but it opens a different template workbook.
        /// </summary>
        public void ButtonClick_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
        HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_23_24_TTS_TT40.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same as ButtonClick_3, but it opens a different template workbook.
        /// </summary>
        public void ButtonClick_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
        HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_GiamThue_GTGT_NQ142_TTS_TT40.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Copies the named workbook from the templates folder into the user's temp folder and
        /// opens the copy, so the template itself is never edited.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Copy file mau bang ke vao thu muc TMP
                string path = System.IO.Path.GetTempPath() + sFileName;
                // GetTempPath returns a path that ends in a separator, so plain concatenation is
                // enough. The overwrite flag replaces a copy left by an earlier click. If the
                // template is absent or the old copy is locked, the catch below logs the error and
                // shows a message box.
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, path, true);

                // Mo ket qua tra cuu
                System.Diagnostics.Process.Start(path);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Shows message code "0433" in a modal dialog; nothing is rethrown.
                frmMessage frmMessage = new frmMessage("0433", "3", "", "Thông báo");
                frmMessage.ShowDialog();

            }
        }
        #region Hàm tác động đến file excel

        /// <summary>
        /// Hàm sẽ được gọi đến sau khi hàm AutoBindXmlHTKK thực thi xong
        /// Dữ liệu của sheet đã được bind lên Spread
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Runs after the imported XML is bound to the spread. The same pass is applied to
            // sheets 1 and 2, and AutoBindData_1 and AutoBindData_2 are called only after both
            // passes.
            try
            {
                #region Sheet "01-1/BK-CT-ĐK24"
                // A null SheetInfo skips this section; it does not stop the method.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[1];
                if (sheet != null)
                {
                    int colMST = HTKKFile.ColumnLettersToIndex("B");
                    int colMauSo = HTKKFile.ColumnLettersToIndex("D");
                    int colMHD = HTKKFile.ColumnLettersToIndex("E");
                    int colTHD = HTKKFile.ColumnLettersToIndex("F");

                    int colDTPhatSinh = HTKKFile.ColumnLettersToIndex("AA");
                    int colKyThanhToan = HTKKFile.ColumnLettersToIndex("AB");
                    int colMaHDCT = HTKKFile.ColumnLettersToIndex("AC");
                    int colTemDieuChinh = HTKKFile.ColumnLettersToIndex("AE");
                    int colTemCopyHD = HTKKFile.ColumnLettersToIndex("AF");
                    int colTemLoaiGiaoDich = HTKKFile.ColumnLettersToIndex("AH");
                    int colTemTaoBang = HTKKFile.ColumnLettersToIndex("AG");
                    int colTruyenMST = HTKKFile.ColumnLettersToIndex("BB");

                    // colMST here is column B, the same column other methods pass as colSTT, so
                    // the groups match the ones ButtonClick_1 builds.
                    Dictionary<string, List<int>> htHopDong = LayCacHangCungHopDong(sView, sheet, colMST);
                    foreach (var item in htHopDong)
                    {
                        int row;
                        row = item.Value[0];
                        string raw_mauSo = sView.Cells[row - 1, colMST - 1].Text.Trim();
                        string raw_mauHD = sView.Cells[row - 1, colMHD - 1].Text.Trim();
                        string raw_tenHD = sView.Cells[row - 1, colTHD - 1].Text.Trim();
                        double raw_soTienGiao1Ky = Convert.ToDouble(sView.Cells[row - 1, colDTPhatSinh - 1].Value);

                        string raw_kyThanhToan = sView.Cells[row - 1, colKyThanhToan - 1].Text.Trim();
                        string raw_motaBosung = sView.Cells[row - 1, colMaHDCT - 1].Text.Trim();
                        string raw_motaDC = sView.Cells[row - 1, colTemDieuChinh - 1].Text.Trim();
                        // Set1RowHDToAllRowKy is called only when the amount is positive and
                        // columns AB, AC and AE of the header row are all filled.
                        if (raw_soTienGiao1Ky > 0 && !string.IsNullOrEmpty(raw_kyThanhToan) && !string.IsNullOrEmpty(raw_motaBosung) && !string.IsNullOrEmpty(raw_motaDC))
                        {
                            // Keeps the text before the first dot, so "4.1" becomes "4"; text
                            // without a dot is left as it is.
                            if (raw_mauSo.IndexOf(".") >= 0) raw_mauSo = raw_mauSo.Substring(0, raw_mauSo.IndexOf("."));
                            Set1RowHDToAllRowKy(sView, item.Value, colMST, colMauSo, "1", raw_mauSo);
                        }
                        if (item.Value.Count > 1)
                        {
                            // Starts at index 1, so the header row never gets these flags.
                            for (int i = 1; i < item.Value.Count; i++)
                            {
                                int rowKy = item.Value[i];

                                // Both flags are first reset to 0, so a re-import does not keep a
                                // 1 left from an earlier pass.
                                sView.Cells[rowKy - 1, colTemCopyHD - 1].Value = 0;
                                sView.Cells[rowKy - 1, colMauSo - 1].Value = 0;
                                string mauHDTmp = sView.Cells[rowKy - 1, colMHD - 1].Text.Trim();
                                string loaigiaodich = sView.Cells[rowKy - 1, colTHD - 1].Text.Trim();
                                // A period row gets flag 1 only when its code in column E is not
                                // MA_HOP_DONG and column F is empty.
                                if (mauHDTmp != MA_HOP_DONG && string.IsNullOrEmpty(loaigiaodich))
                                {
                                    sView.Cells[rowKy - 1, colTemCopyHD - 1].Value = 1;
                                    sView.Cells[rowKy - 1, colMauSo - 1].Value = 1;
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Sheet "01-1/BK-CT24"
                // Mirrors the sheet 1 pass, with two differences: the fourth filled-in condition
                // reads column AE, and the flag column is AI instead of AF.
                FarPoint.Win.Spread.SheetView sView_2 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheet_2 = ToKhaiInfo.SheetInfos[2];
                if (sheet_2 != null)
                {
                    int colMST = HTKKFile.ColumnLettersToIndex("B");
                    int colMauSo = HTKKFile.ColumnLettersToIndex("D");
                    int colMHD = HTKKFile.ColumnLettersToIndex("E");
                    int colTHD = HTKKFile.ColumnLettersToIndex("F");

                    int colDTPhatSinh = HTKKFile.ColumnLettersToIndex("AA");
                    int colKyThanhToan = HTKKFile.ColumnLettersToIndex("AB");
                    int colMaHDCT = HTKKFile.ColumnLettersToIndex("AC");
                    int colLoaiGD = HTKKFile.ColumnLettersToIndex("AE");
                    int colTruyenMST = HTKKFile.ColumnLettersToIndex("AI");

                    Dictionary<string, List<int>> htHopDong = LayCacHangCungHopDong(sView_2, sheet_2, colMST);
                    foreach (var item in htHopDong)
                    {
                        int row;
                        row = item.Value[0];

                        string raw_mauSo = sView_2.Cells[row - 1, colMST - 1].Text.Trim();
                        string raw_mauHD = sView_2.Cells[row - 1, colMHD - 1].Text.Trim();
                        string raw_tenHD = sView_2.Cells[row - 1, colTHD - 1].Text.Trim();
                        double raw_soTienGiao1Ky = Convert.ToDouble(sView_2.Cells[row - 1, colDTPhatSinh - 1].Value);

                        string raw_kyThanhToan = sView_2.Cells[row - 1, colKyThanhToan - 1].Text.Trim();
                        string raw_motaBosung = sView_2.Cells[row - 1, colMaHDCT - 1].Text.Trim();
                        string raw_loaiPNKBS = sView_2.Cells[row - 1, colLoaiGD - 1].Text.Trim();
                        if (raw_soTienGiao1Ky > 0 && !string.IsNullOrEmpty(raw_kyThanhToan) && !string.IsNullOrEmpty(raw_motaBosung) && !string.IsNullOrEmpty(raw_loaiPNKBS))
                        {
                            if (raw_mauSo.IndexOf(".") >= 0) raw_mauSo = raw_mauSo.Substring(0, raw_mauSo.IndexOf("."));
                            Set1RowHDToAllRowKy(sView_2, item.Value, colMST, colMauSo, "1", raw_mauSo);
                        }
                        if (item.Value.Count > 1)
                        {
                            for (int i = 1; i < item.Value.Count; i++)
                            {
                                int rowKy = item.Value[i];
                                // Reset to 0 first, as on sheet 1, before the condition below may
                                // set it to 1.
                                sView_2.Cells[rowKy - 1, colTruyenMST - 1].Value = 0;
                                sView_2.Cells[rowKy - 1, colMauSo - 1].Value = 0;
                                string mauHDTmp = sView_2.Cells[rowKy - 1, colMHD - 1].Text.Trim();
                                string loaigiaodich = sView_2.Cells[rowKy - 1, colTHD - 1].Text.Trim();
                                if (mauHDTmp != MA_HOP_DONG && string.IsNullOrEmpty(loaigiaodich))
                                {
                                    sView_2.Cells[rowKy - 1, colTruyenMST - 1].Value = 1;
                                    sView_2.Cells[rowKy - 1, colMauSo - 1].Value = 1;
                                }
                            }
                        }
                    }
                }
                #endregion


                // Binding comes after both passes, so the flag values written above are already in
                // the cells when it is called. _HeaderInfo is a class field, not a parameter.
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    AutoBindData_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, _HeaderInfo);
                }

                if (ToKhaiInfo.SheetInfos[2] != null)
                {
                    AutoBindData_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, _HeaderInfo);
                }
            }
            catch (Exception ex)
            {
                // An exception in the sheet 1 section also skips sheet 2 and both binding calls.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKHeaderInfo header)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Tinh lai cot stt ở trên bảng 
        /// </summary>
        public void TinhLaiSTT(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD)
        {
            // The counters are declared inside the table loop, so each table is numbered from 1
            // again.
            try
            {
                for (int j = 0; j < sheet.Tables.Count; j++)
                {
                    HTKKCMCTableInfo table = sheet.Tables[j];
                    HTKKCMCDataLocation location = table.Location;
                    int startRow = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rows = table.RowsValues;
                    int index = 0;
                    int indexDong = 0;
                    // Walks as many sheet rows as the table has stored rows, starting at the
                    // 1-based template start row, hence the "- 1".
                    for (int i = 0; i < rows.Count; i++)
                    {
                        // Example: codes [HD, X, X, HD, X], where HD is MA_HOP_DONG, become 1,
                        // 1.1, 1.2, 2, 2.1. Rows with an empty code keep their old STT and do not
                        // advance either counter.
                        string textMHD = sView.Cells[startRow + i - 1, colMaHD - 1].Text.Trim();
                        if (string.IsNullOrEmpty(textMHD)) continue;
                        // The table's first row always starts a group when its code is filled. If
                        // that code is empty it is skipped above, and a following non-HD row is
                        // numbered "0.1".
                        if (textMHD == MA_HOP_DONG || i == 0)
                        {
                            index++;
                            indexDong = 0;
                            sView.Cells[startRow + i - 1, colSTT - 1].Text = index.ToString();
                            continue;
                        }
                        indexDong++;
                        sView.Cells[startRow + i - 1, colSTT - 1].Text = ($"{index}.{indexDong}");
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tự động tức là chỉ áp dụng cho hợp đồng dc thanh toán trọn 1 lần đầu kỳ hkd vào cơ quan thuế
        /// 1. insert cho colTuNgay = ngay đầu kỳ khai thuế PeriodInfo.tungay
        /// 2. insert cho colDenNgay = ngay cuối năm dương lịch hiện tại PeriodInfo.Denngay
        /// 3. tách kỳ thanh toán trọn 1 lần cho tất cả các năm dương lịch trong kỳ khai thuế (ví dụ kỳ thuế từ 05/2023 - 01/2025)
        ///     được tách thành: 05/2023-12/2023 ; 01/2024-12/2024 ; 01/2025 - 01/2025
        /// </summary>
        public void CheckNeuTichChonHDKyThanhToan1Lan(SheetView sView, HTKKCMCSheetInfo sheet, HTKKPeriodInfo PeriodInfo, string maHD, int row, int colTuNgay, int colDenNgay, int colNam, int colTemVatNam)
        {
            // Only the code MA_TRA_TIEN_CHO_CA_HD triggers filling. Any other code returns without
            // changing the sheet.
            try
            {
                if (maHD == MA_TRA_TIEN_CHO_CA_HD)
                {
                    // kyMoi is the number of calendar years the period crosses. When it is
                    // negative the loop below never runs and nothing is written.
                    int kyMoi = checkVatNam(PeriodInfo.TuNgay, PeriodInfo.DenNgay);
                    if (kyMoi == 0)
                    {
                        // A period within one year fills a single row and does not set the
                        // colTemVatNam flag.
                        sView.Cells[row - 1, colTuNgay - 1].Text = PeriodInfo.TuNgay;
                        sView.Cells[row - 1, colDenNgay - 1].Text = PeriodInfo.DenNgay;
                        sView.Cells[row - 1, colNam - 1].Text = string.IsNullOrEmpty(PeriodInfo.TuNgay) ? "" : splitDay(PeriodInfo.TuNgay)[2];
                    }
                    else
                    {
                        // Example: 15/03/2023 to 31/08/2024 gives kyMoi 1. Pass 0 writes
                        // 15/03/2023–31/12/2023, year 2023, and inserts a row. Pass 1 writes
                        // 01/01/2024 and, because the year matches DenNgay, ends at 31/08/2024
                        // instead of 31/12/2024.
                        for (int i = 0; i <= kyMoi; i++)
                        {
                            // The year is parsed from TuNgay on every pass; non-numeric text
                            // throws and is logged by the catch below.
                            int year = Convert.ToInt32(splitDay(PeriodInfo.TuNgay)[2]);
                            var firstDayOfYearResult = firstDayOfYear(year + i).ToString("dd/MM/yyyy");
                            var lastDayOfYearResult = lastDayOfYear(year + i).ToString("dd/MM/yyyy");
                            sView.Cells[row + i - 1, colTuNgay - 1].Text = i == 0 ? PeriodInfo.TuNgay : firstDayOfYearResult;
                            sView.Cells[row + i - 1, colDenNgay - 1].Text = (
                                !string.IsNullOrEmpty(lastDayOfYearResult) && !string.IsNullOrEmpty(PeriodInfo.DenNgay)
                                    && splitDay(lastDayOfYearResult)[2] == splitDay(PeriodInfo.DenNgay)[2]
                                ) ? PeriodInfo.DenNgay : lastDayOfYearResult;
                            sView.Cells[row + i - 1, colNam - 1].Text = !string.IsNullOrEmpty(lastDayOfYearResult) ? splitDay(lastDayOfYearResult)[2] : "";
                            //  Gan tem kieng ngay hết năm tự sinh
                            sView.Cells[row + i - 1, colTemVatNam - 1].Text = "1";

                            // insert dong moi
                            if (i < kyMoi)
                            {
                                // Called with row + i, the zero-based row the next pass writes to,
                                // so no row is added after the last year.
                                GeneralFunctions.InsertTableRow(sView, row + i, -1, row + i, -1, -1, sheet);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Check xem có kỳ khai doanh thu kéo dài qua năm sau không
        /// </summary>
        public int checkVatNam(string tuNgay, string denNgay)
        {
            // Only the year parts are compared, so 05/2023 to 01/2025 gives 2. An empty input
            // gives 0. A date with fewer than two slashes makes [2] throw, and this method has no
            // catch of its own.
            if (string.IsNullOrEmpty(denNgay) || string.IsNullOrEmpty(tuNgay)) return 0;
            var yearNext = Convert.ToInt32(splitDay(denNgay)[2]) - Convert.ToInt32(splitDay(tuNgay)[2]);
            return yearNext;
        }

        /// <summary>
        /// Hàm tách chuỗi ngày dd/MM/yyyy thành mảng ngày/tháng/năm
        /// </summary>
        private static string[] splitDay(string day)
        {
            // Splitting a null string throws and is caught here, so the method returns null;
            // callers that index [2] then throw in turn.
            try
            {
                string[] datetime = day.Split('/');
                return datetime;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Hàm return ngày cuối năm
        /// </summary>
        private DateTime lastDayOfYear(int year)
        {
            // The first day of the next year minus one day, so 2024 gives 31/12/2024. Year 9999
            // throws because 10000 is out of DateTime's range.
            DateTime d = new DateTime(year + 1, 1, 1);
            return d.AddDays(-1);
        }
        /// <summary>
        /// Hàm return ngày đầu năm
        /// </summary>
        private DateTime firstDayOfYear(int year)
        {
            return new System.DateTime(year, 1, 1);
        }

        /// <summary>
        /// Hàm return số ngày trong tháng 
        /// </summary>
        public int DayOfMonth(DateTime time)
        {
            // The year and month are read back from formatted strings, so February 2024 gives 29.
            var totalDay = DateTime.DaysInMonth(Convert.ToInt32(time.ToString("yyyy")), Convert.ToInt32(time.ToString("MM")));
            return totalDay;
        }

        /// <summary>
        /// Hàm tính khoảng thời gian từ tuNgay - denNgay theo tháng và phần tháng
        /// </summary>
        public double GetMonths(DateTime fromDate, DateTime toDate)
        {
            // The span is added to 01/01/0001 and the calendar fields are read back. Example:
            // 01/01/2024 to 16/02/2024 is 46 days, giving 0001-02-16, so 0 years, 1 month and 15
            // days. The days are divided by February 2024's 29, giving about 1.517. If toDate is
            // before fromDate, the addition throws.
            DateTime zroTime = new DateTime(1, 1, 1);

            TimeSpan span = toDate - fromDate;

            double years = (zroTime + span).Year - 1;
            double months = (zroTime + span).Month - 1;
            double days = (zroTime + span).Day - 1;

            return (years * 12) + months + days / DayOfMonth(toDate);
        }

        public bool CheckChonHopDongTrungKy(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD, int colTenHD, string errorMessager, bool tuDongXoaThongBao)
        {
            // Within one table, a group may hold only one row coded MA_KY_THANH_TOAN_CUOI_CUNG.
            // Returns false after marking the first repeat found.
            bool isOK = true;
            try
            {
                List<string> listHd = new List<string>();
                for (int j = 0; j < sheet.Tables.Count; j++)
                {
                    // Cleared for each table, so the same group number in two different tables
                    // does not count as a repeat.
                    listHd.Clear();
                    HTKKCMCTableInfo table = sheet.Tables[j];
                    HTKKCMCDataLocation location = table.Location;
                    int startRow = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rows = table.RowsValues;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        string masHD = sView.Cells[startRow + i - 1, colSTT - 1].Text.Trim();
                        string textMHD = sView.Cells[startRow + i - 1, colMaHD - 1].Text.Trim();

                        if (string.IsNullOrEmpty(textMHD)) { continue; }
                        if (textMHD == MA_KY_THANH_TOAN_CUOI_CUNG)
                        {
                            string[] masHD_partial = masHD.Split('.');
                            // The key joins the code with the group number, e.g. rows "2.3" and
                            // "2.5" both give "<code>_2", so the second of them is marked.
                            string masHDChange = textMHD + "_" + masHD_partial[0];
                            if (listHd.Contains(masHDChange))
                            {
                                isOK = false;
                                HTKKFile.SetNodeBackGroundPink(sView, startRow + i - 1, colTenHD - 1, errorMessager, 0);
                                // Leaves only this table's row loop; later tables are still
                                // checked and can be marked too.
                                break;
                            }
                            listHd.Add(masHDChange);
                            // The old warning is cleared only on rows that passed, and only when
                            // tuDongXoaThongBao is set.
                            if (tuDongXoaThongBao) HTKKFile.RemoveValidate(sView, startRow + i - 1, colTenHD - 1, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the method still returns the isOK value reached so far, which
                // may be true.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return isOK;
        }


        /// <summary>
        /// Kiểm tra dòng đầu tiên của hợp đồng phải có mã hợp đồng
        /// </summary>
        public bool CheckChonHopDongDauTien(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int colMaHD, int colTenHD, string errorMessager, bool tuDongXoaThongBao)
        {
            bool isOK = true;
            try
            {
                Dictionary<string, List<int>> htHopDong = LayCacHangCungHopDong(sView, sheet, colSTT);
                // Every contract group is checked until the first one that fails.
                foreach (var item in htHopDong)
                {
                    // The header row of each group must carry MA_HOP_DONG; a failure marks the
                    // name column of that header row.
                    int rowHD = item.Value[0];
                    string mauHD = sView.Cells[rowHD - 1, colMaHD - 1].Text.Trim();
                    if (mauHD != MA_HOP_DONG)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowHD - 1, colTenHD - 1, errorMessager, 0);
                        isOK = false;
                        break;
                    }

                    // Groups after the failing one are neither checked nor cleared of an older
                    // warning.
                    if (tuDongXoaThongBao) HTKKFile.RemoveValidate(sView, rowHD - 1, colTenHD - 1, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return isOK;
        }


        /// <summary>
        /// Hàm tự động tách kỳ không thanh toán theo định kỳ giao dịch ổn định theo số tháng
        /// </summary>
        public int TinhKyThanhToanOnDinh(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sheet, HTKKPeriodInfo PeriodInfo,
            int colKyThanhToanOnDinh, int iRow, int colMaHopDongKy, int colTenHopDongKy, int colTuNgay, int colDenNgay,
            int colNam, int colGiaChoThue1Thang, int colSTT, int colTemVatNam, List<int> colAnKyXoaData, List<int> colAnKyKhongXoa,
            int colTemDongTuSinh, int rowHD)
        {
            // Returns the number of period rows inserted; every early exit returns 0.
            int index = 0;
            try
            {
                // Empty or non-numeric text throws here, and the catch turns that into a return of
                // 0.
                int kyThanhToanOnDinh = Convert.ToInt32(sView.Cells[iRow - 1, colKyThanhToanOnDinh - 1].Text);
                if (!(kyThanhToanOnDinh > 0)) return index;

                string maHopDong = sView.Cells[iRow - 1, colMaHopDongKy - 1].Text.Trim();
                if (string.IsNullOrEmpty(maHopDong) || maHopDong != MA_HOP_DONG) return index;

                string textTuNgay = sView.Cells[iRow - 1, colTuNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(textTuNgay)) return index;

                string textDenNgay = sView.Cells[iRow - 1, colDenNgay - 1].Text.Trim();
                if (string.IsNullOrEmpty(textDenNgay)) return index;

                // Dots are removed as thousand separators, so "5.000.000" becomes 5000000. Values
                // above int.MaxValue throw and end in the catch.
                int giaThue1Thang = Convert.ToInt32(sView.Cells[iRow - 1, colGiaChoThue1Thang - 1].Text.Trim().Replace(".", ""));
                if (!(giaThue1Thang > 0)) return index;

                // The year column is filled only when both dates fall in the same year.
                if (!string.IsNullOrEmpty(textTuNgay) && !string.IsNullOrEmpty(textDenNgay) && (splitDay(textDenNgay)[2] == splitDay(textTuNgay)[2]))
                    sView.Cells[iRow - 1, colNam - 1].Text =
                   splitDay(textTuNgay)[2];


                // Dates must match dd/MM/yyyy exactly. The "/" in the pattern stands for
                // CurrentCulture's date separator.
                var tuNgay = DateTime.ParseExact(textTuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                var denNgay = DateTime.ParseExact(textDenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                // A start date after the end date exits before any rows are deleted.
                if (DateTime.Compare(tuNgay, denNgay) > 0) return index;



                // Xóa các hàng có tách kỳ đi
                XoaHangTheoHopDong(sView, sheet, colSTT, iRow);

                // The group's existing period rows were removed just above, so the new rows start
                // right below iRow.
                List<Int32> colHasFill = new List<Int32>();
                // colHasFill is filled through ref with 1-based row numbers, as the "- 1" used
                // below shows.
                Dictionary<DateTime, DateTime> lstKyThanhToan = TuDongTachKy(Convert.ToInt32(kyThanhToanOnDinh), textTuNgay, textDenNgay, iRow, ref colHasFill);
                foreach (var item in lstKyThanhToan)
                {
                    // Example: a header at 1-based row 10 has its first period inserted and
                    // written at zero-based row 10, which is row 11; each later period goes one
                    // row lower.
                    GeneralFunctions.InsertTableRow(sView, iRow + index, -1, iRow + index, -1, -1, sheet);
                    sView.Cells[iRow + index, colTuNgay - 1].Text = item.Key.ToString("dd/MM/yyyy");
                    sView.Cells[iRow + index, colDenNgay - 1].Text = item.Value.ToString("dd/MM/yyyy");
                    // The year is written only when the period lies within a single calendar year.
                    sView.Cells[iRow + index, colNam - 1].Text = (Convert.ToInt32(item.Key.ToString("yyyy")) == Convert.ToInt32(item.Value.ToString("yyyy"))) ? item.Value.ToString("yyyy") : "";
                    // Copies the monthly price from the row above, so every new row inherits the
                    // header's value through the chain.
                    sView.Cells[iRow + index, colGiaChoThue1Thang - 1].Value = sView.Cells[iRow + index - 1, colGiaChoThue1Thang - 1].Value;

                    // Set ten va ma hd thanh toan
                    if (index < lstKyThanhToan.Count - 1)
                    {
                        // Every period but the last gets MA_KY_THANH_TOAN, and the last gets
                        // MA_KY_THANH_TOAN_CUOI_CUNG. A code missing from dicDMHopDongTmp throws,
                        // and rows already inserted stay in the sheet.
                        sView.Cells[iRow + index, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN];
                        sView.Cells[iRow + index, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN;
                    }
                    else
                    {
                        sView.Cells[iRow + index, colTenHopDongKy - 1].Text = dicDMHopDongTmp[MA_KY_THANH_TOAN_CUOI_CUNG];
                        sView.Cells[iRow + index, colMaHopDongKy - 1].Text = MA_KY_THANH_TOAN_CUOI_CUNG;
                    }
                    // Flags the row as one generated by this split.
                    sView.Cells[iRow + index, colTemDongTuSinh - 1].Text = "1";

                    // SetRowHeight takes the 1-based number of the row just written.
                    GeneralFunctions.SetRowHeight(sView, iRow + index + 1);
                    index++;

                }
                // Every row in colHasFill gets the colTemVatNam flag, but only the last one is
                // passed to ResetDongThanhToanCuoiCung.
                int ik = 0;
                foreach (var hasFillItem in colHasFill)
                {
                    sView.Cells[hasFillItem - 1, colTemVatNam - 1].Text = "1";
                    ik++;
                    if (ik >= colHasFill.Count) ResetDongThanhToanCuoiCung(sView, hasFillItem, colTenHopDongKy, colMaHopDongKy, colTemVatNam, colTemDongTuSinh, colDenNgay, rowHD);
                }
            }
            catch (Exception ex)
            {
                // An exception after some inserts leaves those rows in place, and the count
                // returned below includes them.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return index;
        }

        #endregion

        /// <summary>
        /// Xóa các dòng kỳ của hợp đồng tại dòng startRow
        /// </summary>
        public void XoaHangTheoHopDong(SheetView sView, HTKKCMCSheetInfo sheet, int colSTT, int startRow)
        {
            // Removes every row of the group headed at startRow except the header, but only when
            // the row right after it belongs to the same group.
            try
            {
                Dictionary<string, List<int>> htHopDong = LayCacHangCungHopDong(sView, sheet, colSTT);
                foreach (var item in htHopDong)
                {
                    // These reads do not depend on item, so they give the same values on every
                    // pass. Cells[startRow] is zero-based and so reads the 1-based row after
                    // startRow.
                    var textTisinh = sView.Cells[startRow - 1, colSTT - 1].Text.Trim();
                    if (string.IsNullOrEmpty(textTisinh)) continue;
                    var textTisinhAfter = sView.Cells[startRow, colSTT - 1].Text.Trim();
                    var tiSinhPartital = textTisinh.Split('.');
                    var tiSinhAfterPartital = textTisinhAfter.Split('.');

                    // Example: row 10 is "3" and row 11 is "4", so the header has no period rows
                    // and the loop stops at once.
                    if (tiSinhPartital[0] != tiSinhAfterPartital[0]) { break; }

                    if (item.Key == tiSinhPartital[0] && item.Value.Count > 1)
                    {
                        // Example: header "3" with rows [10, 11, 12] is called with start row 10
                        // and a count of 2, the rows after the header.
                        GeneralFunctions.RemoveDataRows(sView, 0, item.Value[0], item.Value.Count - 1, sheet);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged only, so the caller goes on inserting new rows after a failed
                // removal.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
