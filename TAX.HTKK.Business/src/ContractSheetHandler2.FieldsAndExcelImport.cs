using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using FarPoint.Win;
using System.IO;
using Newtonsoft.Json;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler2
    {
        #region Internal variable

        #region Danh mục
        //Dictionary<hợp đồng, tên hợp đồng>
        Dictionary<string, string[]> dicDMHopDong = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMHopDongTmp = new Dictionary<string, string>();
        //Dictionary<mục đích, tên mục đích>
        Dictionary<string, string[]> dicDMMucDich = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMMucDichTmp = new Dictionary<string, string>();
        //Dictionary<tên tt hợp đồng, mã tt hợp đồng>
        Dictionary<string, string[]> dicDMTTHopDong = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMTTHopDongTmp = new Dictionary<string, string>();
        //Dictionary<công thức tính, giá trị>
        Dictionary<string, string> dicFormulaTK = new Dictionary<string, string>();
        //Tổng chỉ tiêu 20(a)
        Dictionary<string, double[]> dicTongCT20a = new Dictionary<string, double[]>();
        //Tổng chỉ tiêu 20
        Dictionary<string, double[]> dicTongCT20 = new Dictionary<string, double[]>();
        Dictionary<string, string> dicHDXoa = new Dictionary<string, string>();

        //Phường xã theo cqt
        Dictionary<string, string[]> dicDMPhuongXaTheoCQT = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMPhuongXaTheoCQTTmp = new Dictionary<string, string>();

        //Quoc tich
        Dictionary<string, string[]> dicDMQuocTich = new Dictionary<string, string[]>();
        Dictionary<string, string> dicQuocTichTmp = new Dictionary<string, string>();

        #endregion

        HTKKPeriodInfo _PeriodInfo = null;
        HTKKHeaderInfo _HeaderInfo = null;
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        HTKKCMCTTinChungInfo _TTinChung = null;
        long _iRowClick = -1;

        //mã hợp đồng khai 01/GTGT
        string MA_HOP_DONG = "01";

        //mã kỳ thanh toán tiếp theo
        string MA_KY_THANH_TOAN = "02";

        //mã kỳ thanh toán cuối cùng
        string MA_KY_THANH_TOAN_CUOI_CUNG = "03";

        //mã thanh toán cho cả hợp đồng
        string MA_TRA_TIEN_CHO_CA_HD = "04";

        //biến kiểm tra trường hợp khai thuế 01/GTGT lần đầu. = 1: khai lần đầu, = 0: khai các tờ khai tiếp theo;
        //Biến sử dụng cho trường hợp tích chọn chỉ tiêu 23 trên dòng Hợp đồng
        string MA_HOP_DONG_KHAI_LAN_DAU = "01";

        bool _nhapTuExcel = false;

        //trường hợp khai 01/GTGT cả 2 bên tchuc và ca nhan deu khai
        int[] khaiTheoPLuatDanSu = GeneralFunctions.ArrayCellId("Q_10");
        int[] khaiTheoPLuatDanThue = GeneralFunctions.ArrayCellId("Q_12");
        int[] cellCoPhuLuc_01_3 = GeneralFunctions.ArrayCellId("AG_42");
        int[] cellCoPhuLuc_01_4 = GeneralFunctions.ArrayCellId("AH_42");

        string _valueMstOld = "";
        /// <summary>
        /// The message file path is relative, so it is resolved against the process working
        /// directory and not the assembly location.
        /// </summary>
        XMLMessage _xmlMessage = new XMLMessage("../Project/Message.xml");
        #endregion
                         
        #region Publish method
        /// <summary>
        /// Sau khi import excel
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Any exception is logged and swallowed, so an import can end with only some rows
            // recalculated and the main form totals not copied.
            try
            {
                //Chi tiêu 56(XD)-01/GTGT
                if (winFpSpread.ActiveSheetIndex == 2)
                {
                    // Marks that the sheet is being filled from a spreadsheet import. Nothing in
                    // this method sets it back to false.
                    _nhapTuExcel = true;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                    FpSpread fpSpread = winFpSpread;
                    SheetView sheet = fpSpread.Sheets[2];
                    HTKKCMCTableInfo table = sheetInfo.Tables[0];
                    //Lấy các thông tin của bảng
                    int dLocationTrSRow = table.Location.DataLocationTemplateRowStart;
                    // RowsValues.Count sets how many rows from the template start row are
                    // recalculated. Zero rows means the loop does nothing and only the totals
                    // below run.
                    int rowsResultCount = table.RowsValues.Count;
                    //Lấy các chỉ tiêu theo cột trên bảng kê
                    int colTIN = HTKKFile.ColumnLettersToIndex("B");
                    int colCt23 = HTKKFile.ColumnLettersToIndex("F");
                    int colMaSoHopDong = HTKKFile.ColumnLettersToIndex("E");
                    int colSTT = HTKKFile.ColumnLettersToIndex("D");
                    int colCt25_TKhai = HTKKFile.ColumnLettersToIndex("AU");
                    int colCt20 = HTKKFile.ColumnLettersToIndex("AI");
                    int colTongDoanhThuKy = HTKKFile.ColumnLettersToIndex("AJ");
                    int colTongDoanhThuTrongKyTichHD = HTKKFile.ColumnLettersToIndex("AK");
                    int colTongSoThue = HTKKFile.ColumnLettersToIndex("AE");
                    int colCt22 = HTKKFile.ColumnLettersToIndex("AL");
                    int colCt24 = HTKKFile.ColumnLettersToIndex("AP");
                    int colHTGiauDT = HTKKFile.ColumnLettersToIndex("AB");
                    int colPPKKhaiThue = HTKKFile.ColumnLettersToIndex("AC");
                    int colTongGiaTriTheoHD = HTKKFile.ColumnLettersToIndex("AM");
                    int colCt25 = HTKKFile.ColumnLettersToIndex("AQ");
                    string pathCt23ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct23";
                    string pathCt24ToKhai = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanKeKhai/ct24";
                    // The lookup runs on the static cells of sheet 0 and returns null when no cell
                    // has the given path.
                    HTKKCMCCellInfo cellCt23ToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt24ToKhai));
                    HTKKCMCCellInfo cellCt24ToKhai = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt23ToKhai));

                    //Tính lại cột STT trên bảng kê
                    TinhLaiSTT(sheet, sheetInfo, colTIN, colMaSoHopDong);
                    //Lấy các HD có cùng MST trên bảng kê
                    Dictionary<string, List<int>> dicRowSameMST = LayCacHangCungHopDong(sheet, sheetInfo, colTIN);

                    //Dictionary<MST, co: lưu giá trị chỉ tiêu 23 ở dòng đầu tiên của MST đó>
                    Dictionary<string, bool> dicCheckCt23 = new Dictionary<string, bool>();

                    // Walk the rows from the last one up to the first. Because a taxpayer number
                    // is added only once, the stored check value for each one comes from its
                    // bottom-most parent row.
                    for (int i = rowsResultCount - 1; i >= 0; i--)
                    {
                        //Lưu giá trị chỉ tiêu 23. Key: MST, Value: Chỉ tiêu 23
                        string valueMst = sheet.Cells[dLocationTrSRow + i - 1, colTIN - 1].Text.Trim();
                        // Rows whose taxpayer number contains "." are child rows. Only parent rows
                        // record the check value. The key is the trimmed cell text.
                        if ((valueMst.IndexOf(".") < 0) && !dicCheckCt23.ContainsKey(valueMst))
                            dicCheckCt23.Add(valueMst, Convert.ToBoolean(sheet.Cells[dLocationTrSRow + i - 1, colCt24 - 1].Value));
                        //Tính lại từng chỉ tiêu trong sheet Bảng kê
                        CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, dLocationTrSRow + i, colCt23);
                        // Each row is recalculated twice, first for column F and then for AU, so
                        // the AU pass sees the values already updated by the F pass.
                        CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, dLocationTrSRow + i, colCt25_TKhai);
                    }

                    //Lấy lại danh sách các hàng có MST trùng nhau vì sau khi xử lý có thể thay đổi
                    dicRowSameMST = LayCacHangCungHopDong(sheet, sheetInfo, colTIN);

                    if (dicRowSameMST.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<int>> item in dicRowSameMST)
                        {
                            if (dicRowSameMST.ContainsKey(item.Key))
                            {
                                // The first entry of a group is the group's first row, one-based,
                                // so cells below are read with -1.
                                int iStartRow = dicRowSameMST[item.Key][0];
                                string MaHDong = sheet.Cells[iStartRow - 1, colCt22 - 1].Text.Trim();
                                //Trường hợp MST trùng nhau và chỉ tiêu 22 = 0(chấp nhận)
                                if (MaHDong == "0")
                                {
                                    // Only blank cells in AI, AJ and AK are set to 0. Cells that
                                    // already hold a value keep it before the tax column AE is
                                    // recalculated.
                                    foreach (int row in dicRowSameMST[item.Key])
                                    {
                                        //xoá cột 20
                                        if (sheet.Cells[row - 1, colCt20 - 1].Text.Trim() == "")
                                            sheet.Cells[row - 1, colCt20 - 1].Value = 0;
                                        //xoá cột 21
                                        if (sheet.Cells[row - 1, colTongDoanhThuKy - 1].Text.Trim() == "")
                                            sheet.Cells[row - 1, colTongDoanhThuKy - 1].Value = 0;
                                        //xoá cột 22
                                        if (sheet.Cells[row - 1, colTongDoanhThuTrongKyTichHD - 1].Text.Trim() == "")
                                            sheet.Cells[row - 1, colTongDoanhThuTrongKyTichHD - 1].Value = 0;
                                        //Tính lại chỉ tiêu 26
                                        CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, row, colTongSoThue);
                                    }
                                }

                                //Nếu chỉ tiêu 23 = 1(không chấp nhận)
                                //Nếu cùng MST và có chỉ tiêu 23 = 1(không chấp nhận) thì gán giá trị chỉ tiêu 23 ở dòng đầu tiên cho các giá trị đó
                                string valueMst = sheet.Cells[iStartRow - 1, colTIN - 1].Text.Trim();
                                // The stored check value is copied onto the first row only when
                                // that row is unchecked and the number has no "." part. An already
                                // checked first row is left as it is.
                                if ((valueMst.IndexOf(".") < 0) && dicCheckCt23.ContainsKey(valueMst) && !Convert.ToBoolean(sheet.Cells[iStartRow - 1, colCt24 - 1].Value))
                                {
                                    sheet.Cells[iStartRow - 1, colCt24 - 1].Value = dicCheckCt23[valueMst];
                                }

                                //Tính lại từng chỉ tiêu trong sheet Bảng kê
                                CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iStartRow, colCt24);
                            }
                        }
                    }

                    //Tổng doanh thu phát sinh trong kỳ tính thuế của tờ khai
                    TongDoanhThuPhatSinhTrongKyCuaToKhai(winFpSpread.Sheets[0], sheet, 
                        PeriodInfo, cellCt24ToKhai, dicRowSameMST, colCt20, colTongGiaTriTheoHD, colHTGiauDT, colPPKKhaiThue, colMaSoHopDong);
                    
                    //Tổng doanh thu đã tính thuế trong kỳ tính thuế của tờ khai
                    TongDoanhThuTinhThueCuaToKhai(winFpSpread.Sheets[0], sheet, 
                        PeriodInfo, cellCt23ToKhai, dicRowSameMST, colCt20, colCt25, colHTGiauDT, colPPKKhaiThue, colMaSoHopDong);
                }
            }
            catch (Exception e)
            {
                // The caller gets no error. Only the log records the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Xử lý khi click vào ô trên bảng kê
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long idxRow, long idxCol, Dictionary<string, int> DicSheet)
        {
            try
            {
                int activeIndexSheet = winFpSpread.ActiveSheetIndex;
                //Click hyperlink
                if (idxRow == 7 && idxCol == 1)
                {
                    // idxRow and idxCol are zero-based, so this is the cell in row 8, column B,
                    // which opens the spreadsheet template. Execution continues after the template
                    // is shown.
                    GeneralFunctions.ShowBangKe("BangKe_01_2_TTS_TT40.xls");
                }

                #region Variables
                SheetView Sheet = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];

                //Mảng lưu các chỉ tiêu
                int colCt25_TKhai = HTKKFile.ColumnLettersToIndex("AI");
                int colMaSoHopDong = HTKKFile.ColumnLettersToIndex("E");
                int colTIN = HTKKFile.ColumnLettersToIndex("B");
                int colCt7 = HTKKFile.ColumnLettersToIndex("J");
                int colDoanhThuTKhoanVaoNSNN = HTKKFile.ColumnLettersToIndex("AB");
                int colPPKKhauTru = HTKKFile.ColumnLettersToIndex("AC");
                int colCt23ToKhai = HTKKFile.ColumnLettersToIndex("AM");
                int colCt23Ngoai = HTKKFile.ColumnLettersToIndex("AO");
                int cellCt24Ngoai = HTKKFile.ColumnLettersToIndex("AP");
                int cellCt25Ngoai = HTKKFile.ColumnLettersToIndex("AQ");
                #endregion
                String MaHDong = "";
                if (String.IsNullOrEmpty(MaHDong))
                    MaHDong = Sheet.Cells[Convert.ToInt32(idxRow), colMaSoHopDong - 1].Text.Trim();
                var valueMST = Sheet.Cells[Convert.ToInt32(idxRow), colTIN - 1].Text.Trim();
                var valueMSTs = valueMST.Split('.');
                // Only the part before the first "." is used, so a child row is grouped under its
                // parent taxpayer number.
                var sMst1 = valueMSTs[0];

                Dictionary<string, List<int>> dicRowSameMST = LayCacHangCungHopDong(Sheet, sheetInfo, colTIN);
                // A click on a row whose taxpayer number has no group ends here, leaving the row
                // height unchanged.
                if (!dicRowSameMST.ContainsKey(sMst1)) return;
                int iStartRow = dicRowSameMST[sMst1][0];

                // iStartRow is one-based and idxRow is zero-based, hence the +1 on both the row
                // and the column. The whole group is processed only when the click is on the AP
                // checkbox of the group's first row.
                if (iStartRow == (Convert.ToInt32(idxRow) + 1) && (idxCol + 1) == cellCt24Ngoai)
                    CaNhanPhaiNopThueNeuTichHD(Sheet, dicRowSameMST[sMst1], colMaSoHopDong, colTIN, cellCt24Ngoai, colCt23Ngoai, colCt25_TKhai, colDoanhThuTKhoanVaoNSNN, colPPKKhauTru);

                // A click on AP in any row, first or not, also updates the rest of that taxpayer's
                // rows.
                if ((idxCol + 1) == cellCt24Ngoai)
                {
                    //Xử lý tự tích vào chỉ tiêu 25 trên các dòng còn lại
                    CheckDongConCaNhanPhaiNopThue(Sheet, colTIN, Convert.ToInt32(idxRow) + 1, cellCt24Ngoai, colCt25_TKhai, colDoanhThuTKhoanVaoNSNN, colPPKKhauTru, colCt23Ngoai);
                }

                //Lấy danh sách các dòng có cùng MST, Tên, Mã NTT, Ngày cấp, nơi cấp, Địa chỉ và cùng năm
                Dictionary<string, List<int>> dicDataSameTIN = new Dictionary<string, List<int>>();
                TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo table = sheetInfo.Tables[0];
                // The same-taxpayer, same-year search runs only for AP clicks, so for other
                // columns the dictionary stays empty and the step below is skipped.
                if ((idxCol + 1) == cellCt24Ngoai)
                    dicDataSameTIN = TimHopDongCungMSTCungNam(Sheet, table, Convert.ToInt32(idxRow) + 1, colTIN, colCt7, dicRowSameMST);

                //Trường hợp tích chỉ tiêu 23 - Doanh Thu tính thuế trong kỳ
                if (dicDataSameTIN.Count > 0 && (idxCol + 1) == cellCt24Ngoai)
                    DoanhThuTinhTheTrongKy(Sheet, dicDataSameTIN, colMaSoHopDong, colTIN, cellCt24Ngoai, cellCt25Ngoai, colCt23ToKhai, colDoanhThuTKhoanVaoNSNN, colPPKKhauTru);

                //Xử lý không cho tích vào chỉ tiêu 23 trên dòng các hợp đồng khi dòng hợp đồng đầu tiên trong mst đó không bị tích
                if ((idxCol + 1) == cellCt24Ngoai)
                {
                    // This runs after the steps above, so it acts on the check values they left.
                    // It keeps the contract rows of a taxpayer in line with the first contract
                    // row's AP checkbox.
                    CheckChiTieu23BoTichDongHD(Sheet, dicRowSameMST[sMst1], cellCt24Ngoai);
                }

                //Set lại chiều cao của excel theo giá trị rệp ở trên dataGrid
                GeneralFunctions.SetRowHeight(Sheet, Convert.ToInt32(idxRow) + 1);
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                // Unlike the other methods here, the exception is logged and then passed on to the
                // caller.
                throw e;
            }
        }

        /// <summary>
        /// Tính toán số liệu từ tờ Bảng kê 01-2/TTS-TT06 ra tờ 01
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void TinhChiTieu25_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // ArrayCellId returns the column at index 0 and the row at index 1, the order used
                // by every Cells access below.
                int[] idTotal = GeneralFunctions.ArrayCellId("U_212");
                int[] idCaNhanTCuNuoc = GeneralFunctions.ArrayCellId("AG_212");
                int[] idCaNhanTCuNuoc1 = GeneralFunctions.ArrayCellId("AH_212");
                int[] idCaNhan = GeneralFunctions.ArrayCellId("AI_212");
                SheetView sheet = winFpSpread.Sheets[0];
                //BẢNG KÊ CHI TIẾT CÁ NHÂN KINH DOANH, CÁ NHÂN KHÁC,PHULUC_01-2/TTS-TT40
                if (ToKhaiInfo.SheetInfos[3] != null && ToKhaiInfo.SheetInfos[4] == null)
                    sheet.Cells[idTotal[1], idTotal[0]].Value = sheet.Cells[idCaNhanTCuNuoc[1], idCaNhanTCuNuoc[0]].Value;

                //PHULUC_01-2-2/TTS-TT40
                if (ToKhaiInfo.SheetInfos[3] == null && ToKhaiInfo.SheetInfos[4] != null)
                    sheet.Cells[idTotal[1], idTotal[0]].Value = sheet.Cells[idCaNhanTCuNuoc1[1], idCaNhanTCuNuoc1[0]].Value;

                //2 tờ PHULUC_01-2/TTS-TT40 và 01-2-2/TTS-TT40 không phát sinh
                if (ToKhaiInfo.SheetInfos[3] == null && ToKhaiInfo.SheetInfos[4] == null)
                    sheet.Cells[idTotal[1], idTotal[0]].Value = sheet.Cells[idCaNhanTCuNuoc[1], idCaNhanTCuNuoc[0]].Value;

                //Cả 3 tờ PHULUC_01-2/TTS-TT40 và 01-2/TTS-TT40 và 01-2-2/TTS-TT40 đều phát sinh
                if (ToKhaiInfo.SheetInfos[3] != null && ToKhaiInfo.SheetInfos[4] != null)
                    sheet.Cells[idTotal[1], idTotal[0]].Value = sheet.Cells[idCaNhan[1], idCaNhan[0]].Value;
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, leaving the total cell at its previous value.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Tính toán số liệu từ tờ Bảng kê 05-2/TNCN-TT28 ra tờ 05-1/TNCN
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void TinhChiTieu26_TK(FpSpread winFpSpread)
        {
            try
            {
                // Row 213 holds this pair. Unlike TinhChiTieu25_TK, the AG value is copied to U
                // without checking which appendix sheets exist.
                int[] idTotal = GeneralFunctions.ArrayCellId("U_213");
                int[] idCaNhanTCuNuoc = GeneralFunctions.ArrayCellId("AG_213");

                SheetView sheet = winFpSpread.Sheets[0];
                //BẢNG KÊ CHI TIẾT CÁ NHÂN KINH DOANH, CÁ NHÂN KHÁC,PHULUC_01-2/TTS-TT40
                sheet.Cells[idTotal[1], idTotal[0]].Value = sheet.Cells[idCaNhanTCuNuoc[1], idCaNhanTCuNuoc[0]].Value;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion
    }
}
